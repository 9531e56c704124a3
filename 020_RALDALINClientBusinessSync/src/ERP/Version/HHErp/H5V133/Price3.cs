/*
 * Reuses V133 Price3 behaviour under the H5V133 namespace, with no added members.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H5V133
{
    public class Price3 : HH.V133.Price3
    {
    }
}
