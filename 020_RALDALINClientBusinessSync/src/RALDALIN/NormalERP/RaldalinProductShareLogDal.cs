/*
 * Declares no members, so splitChar and every method come from IRaldalinProductShareLogDal as
 * written there, unlike the Oracle class that overrides them.
 */
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.ErpProductShare;

namespace RALDALIN.Client.Business.Sync.RALDALIN.NormalERP
{
    public class RaldalinProductShareLogDal : IRaldalinProductShareLogDal
    {
    }
}
