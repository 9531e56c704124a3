/*
 * HHErp V130 Stock inherits all HH V130 Stock behaviour as is.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.V130
{
    public class Stock : ERP.Version.HH.V130.Stock
    {

    }
}
