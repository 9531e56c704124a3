/*
 * Multi-account AType that inherits every H7V150 AType behaviour without change.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H7V150Multi
{
    public class AType : ERP.Version.HHErp.H7V150.AType
    {

    }
}
