/*
 * Declares no members; what it offers comes from InterFace.IRaldalinExtractProduct.
 */
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.Business.Sync.RALDALIN.SkuERP
{
    public class RaldalinExtractProduct : InterFace.IRaldalinExtractProduct
    {
    }
}
