/*
 * HHErp V130 Customer reuses the HH V130 Customer implementation without changes.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.V130
{
    public class Customer : ERP.Version.HH.V130.Customer
    {

    }
}
