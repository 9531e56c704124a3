/*
 * Declares no members of its own, so everything it offers comes from
 * InterFace.RaldalinNewOrderItemsDal.
 */
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.RALDALIN.SkuERP
{
    public class RaldalinNewOrderItemsDal : InterFace.RaldalinNewOrderItemsDal
    {
    }
}
