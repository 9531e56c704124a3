/*
 * Reuses V133 WLZ behaviour under the H3V133 namespace, with no added members.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H3V133
{
    public class WLZ : HH.V133.WLZ
    {
    }
}
