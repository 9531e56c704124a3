/*
 * HHErp V130 Member inherits the HH V130 Member implementation unchanged.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.V130
{
    public class Member : ERP.Version.HH.V130.Member
    {

    }
}
