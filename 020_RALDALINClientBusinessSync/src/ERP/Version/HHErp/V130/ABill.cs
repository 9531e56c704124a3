/*
 * HHErp V130 ABill inherits the HH V130 ABill implementation unchanged.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.V130
{
    public class ABill : ERP.Version.HH.V130.ABill
    {

    }
}
