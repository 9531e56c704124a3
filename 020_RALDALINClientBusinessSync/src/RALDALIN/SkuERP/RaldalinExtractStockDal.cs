/*
 * Declares no members of its own, so everything it offers comes from
 * InterFace.RaldalinExtractStockDal.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.RALDALIN.SkuERP
{
    public class RaldalinExtractStockDal : InterFace.RaldalinExtractStockDal
    {
    }
}
