/*
 * HHErp V130 Price3 inherits all HH V130 Price3 behaviour as is.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.V130
{
    public class Price3 : ERP.Version.HH.V130.Price3
    {

    }
}
