/*
 * Reuses V133 Product behaviour under the H3V133 namespace, with no added members.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H3V133
{
    public class Product : HH.V133.Product
    {
    }
}
