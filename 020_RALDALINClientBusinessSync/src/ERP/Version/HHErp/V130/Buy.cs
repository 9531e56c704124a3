/*
 * HHErp V130 Buy inherits all HH V130 Buy behaviour as is.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.V130
{
    public class Buy : ERP.Version.HH.V130.Buy
    {

    }
}
