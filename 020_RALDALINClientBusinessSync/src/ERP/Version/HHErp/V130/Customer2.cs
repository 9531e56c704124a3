/*
 * HHErp V130 Customer2 inherits all HH V130 Customer2 behaviour as is.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.V130
{
    public class Customer2 : ERP.Version.HH.V130.Customer2
    {

    }
}
