/*
 * HHErp V130 WLZ inherits the HH V130 WLZ implementation unchanged.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.V130
{
    public class WLZ : ERP.Version.HH.V130.WLZ
    {

    }
}
