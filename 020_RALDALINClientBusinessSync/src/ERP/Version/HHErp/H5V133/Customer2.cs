/*
 * Reuses V133 Customer2 behaviour under the H5V133 namespace, with no added members.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H5V133
{
    public class Customer2 : HH.V133.Customer2
    {
    }
}
