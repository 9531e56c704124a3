/*
 * Uses the HH Base ExtractStock behaviour unchanged for V133, not a V132 class.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V133
{
    public class ExtractStock : ERP.Version.HH.Base.ExtractStock
    {
    }
}
