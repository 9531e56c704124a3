/*
 * Gives the distribution-ERP push messages their own SQLite file. The schema and every operation
 * come unchanged from NoticeSQLiteHelper.
 */
using System.Web;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;

namespace RALDALIN.SDK.HH
{
    /// <summary>
    /// 分销推送本地存储
    /// </summary>
    public class IxsaVanSQLiteHelper: NoticeSQLiteHelper
    {
        public override string dbName
        {
            get
            {
                return "ixsavan_notice.db";
            }
        }
    }

}
