/*
 * Uses the V133 Order unchanged, without the H3V133 addOrderIndex override.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H5V133
{
    public class Order : HH.V133.Order
    {
    }
}
