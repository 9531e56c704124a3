/*
 * Adds nothing of its own: the multi-account ABill reuses the H7V150 ABill behaviour unchanged.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H7V150Multi
{
    public class ABill : ERP.Version.HHErp.H7V150.ABill
    {
    }
}
