/*
 * Stores CM push messages in a separate SQLite file by overriding only the file name. The tables
 * and all reads and writes are inherited from NoticeSQLiteHelper.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.SDK.HH
{
    /// <summary>
    /// CM推送消息存储
    /// </summary>
    public class RENMETRALiteHelper : NoticeSQLiteHelper
    {
        public override string dbName
        {
            get
            {
                return "cm_notice.db";
            }
        }
    }
}
