/*
 * HHErp V130 Config inherits the HH V130 Config implementation unchanged.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.V130
{
    public class Config : ERP.Version.HH.V130.Config
    {

    }
}
