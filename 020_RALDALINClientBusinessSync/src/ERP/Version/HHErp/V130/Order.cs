/*
 * HHErp V130 Order inherits all HH V130 Order behaviour as is.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.V130
{
    public class Order : ERP.Version.HH.V130.Order
    {

    }
}
