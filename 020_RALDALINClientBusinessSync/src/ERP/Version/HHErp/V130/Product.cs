/*
 * HHErp V130 Product inherits the HH V130 Product implementation unchanged.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.V130
{
    public class Product : ERP.Version.HH.V130.Product
    {

    }
}
