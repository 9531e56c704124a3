/*
 * Gives the inherited product share log data access raldalin_sys_data.. as its dbName, a database
 * prefix in the same two-dot form used elsewhere here.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;

namespace RALDALIN.Client.Business.Sync.RALDALIN.Independent
{
    public class RaldalinProductShareLogDal : IRaldalinProductShareLogDal
    {
        protected override string dbName
        {
            get { return "raldalin_sys_data.."; }
        }
    }
}
