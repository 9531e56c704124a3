/*
 * Reuses V133 Buy behaviour under the H5V133 namespace, with no added members.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H5V133
{
    public class Buy : HH.V133.Buy
    {
    }
}
