/*
 * Reuses V133 Report behaviour under the H3V133 namespace, with no added members.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H3V133
{
    public class Report : HH.V133.Report
    {

    }
}
