/*
 * Fixes DBName to raldalin_sys_data. with a single dot, the MySQL database.table form, and adds
 * nothing else to its base class.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.RALDALIN.IndependentMySql
{
    public class QCTAPILogDal :InterFace.QCTAPILogDal
    {
        protected override string DBName
        {
            get { return "raldalin_sys_data."; }
        }
    }
}
