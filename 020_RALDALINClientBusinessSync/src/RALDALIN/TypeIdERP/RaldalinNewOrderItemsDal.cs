/*
 * Adds nothing to InterFace.RaldalinNewOrderItemsDal; every member is inherited unchanged.
 */
namespace RALDALIN.Client.Business.Sync.RALDALIN.TypeIdERP
{
    public class RaldalinNewOrderItemsDal : InterFace.RaldalinNewOrderItemsDal
    {
    }
}
