/*
 * Adds no members of its own and uses InterFace.RaldalinExtractStockDal unchanged.
 */
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;

namespace RALDALIN.Client.Business.Sync.RALDALIN.NormalERP
{
    public class RaldalinExtractStockDal : InterFace.RaldalinExtractStockDal
    {
    }
}
