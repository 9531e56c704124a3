/*
 * Uses the HH Base ExtractOrder behaviour unchanged for V133, not a V132 class.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V133
{
    public class ExtractOrder : ERP.Version.HH.Base.ExtractOrder
    {
    }
}
