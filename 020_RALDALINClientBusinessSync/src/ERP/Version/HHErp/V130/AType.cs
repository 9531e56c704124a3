/*
 * HHErp V130 AType reuses the HH V130 AType implementation without changes.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.V130
{
    public class AType : ERP.Version.HH.V130.AType
    {

    }
}
