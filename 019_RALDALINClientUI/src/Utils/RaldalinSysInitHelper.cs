/*
 * Creates the local SQLite schema on demand: the constructor opens the database through GetDB, and
 * init creates the user, mutex, UserNoticeInfo and user_cfg tables and their indexes when they are
 * missing. Every CREATE uses IF NOT EXISTS, so init can run against an existing database. An older
 * user table that lacks a CreateTime column gets it added in place.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using System;
using System.Data;
using System.Linq;
using System.Web;

namespace RALDALIN.Client.UI.Utils
{
    /// <summary>
    /// init数据库
    /// </summary>
    public class RaldalinSysInitHelper
    {
        /// <summary>
        /// Every table lives in one local raldalin.db file under the app data config path, not in a
        /// per-shop database.
        /// </summary>
        private SQLiteHelper db;
        public static SQLiteHelper GetDB()
        {
            return SQLiteHelper.instance(DataFactory.GetConnStr($"{Infrastructure.WebConfigHelper.GetAppDataConfigPath()}/raldalin.db", "", "", "", FactoryDBType.SQLite));
        }
        public RaldalinSysInitHelper()
        {
            db = GetDB();
        }
        public void init() {
            var sql = @"CREATE TABLE IF NOT EXISTS [user[ (
	                [Id[ INTEGER NOT NULL,
	                [token[ VARCHAR(200) NOT NULL,
	                [userId[ INTEGER NOT NULL,
	                [shopId[ INTEGER NOT NULL,
	                [loginInfo[ TEXT NOT NULL,
	                [IsAdmin[ INTEGER NOT NULL,
	                PRIMARY KEY ([Id[));

	            CREATE INDEX  IF NOT EXISTS IDX_USER_Token ON user (Token);
	            CREATE INDEX  IF NOT EXISTS IDX_USER_UserId ON user (UserId);";

            // The verbatim SQL writes [ where a double quote is meant, so no escaping is needed;
            // the replace turns [user[ into "user" before the SQL runs.
            sql = sql.Replace("[", "\"");
            db.ExecSQLWithOpen(sql);
            try {
                // Whether CreateTime exists is judged from the stored CREATE text in
                // sqlite_master. When no row matches, the column is added with default 0. Any
                // failure is swallowed so the remaining tables are still created.
                DataTable dt = db.GetDataTable($@"SELECT * FROM sqlite_master  WHERE TYPE='table' AND name='user' AND sql LIKE '%CreateTime%'");
                if (dt != null && dt.Rows.Count == 0) {
                    sql = string.Concat(
                        $@"ALTER TABLE ""user"" ADD COLUMN ""CreateTime"" BIGINT NULL DEFAULT 0; ");
                    db.ExecSQLWithOpen(sql);
                }
            } catch { }

            sql = @"CREATE TABLE IF NOT EXISTS [mutex[ (
	            [Id[ INTEGER NOT NULL,
	            [ShopId[ INTEGER NOT NULL,
	            [Keyword[ VARCHAR(200) NOT NULL,
	            [KeyValue[ VARCHAR(2000) NOT NULL,
	            [Desc[ TEXT NULL,
	            PRIMARY KEY ([Id[));

                CREATE INDEX  IF NOT EXISTS IDX_MUTEX_CACHE_ShopId_Keyword ON mutex (ShopId,Keyword);";

            sql = sql.Replace("[", "\"");
            db.ExecSQLWithOpen(sql);

            sql = @"CREATE TABLE IF NOT EXISTS [UserNoticeInfo[ (
	            [Id[ INTEGER NOT NULL,
	            [ShopId[ INTEGER NOT NULL,
	            [ErpBillNo[ VARCHAR(100) NOT NULL,
                [ThirdBillNo[ VARCHAR(100) NOT NULL,
                [NoticeUrl[ VARCHAR(500) NOT NULL,
                [NoticeType[ VARCHAR(50) NOT NULL,
	            [NoticeInfo[ VARCHAR(500) NOT NULL,
	            [ErrorMessage[ VARCHAR(2000) NULL,
                [AddTime[ datetime NOT NULL,
                [NoticeCount[ INTEGER NOT NULL,
	            PRIMARY KEY ([Id[));

                CREATE INDEX  IF NOT EXISTS IDX_MUTEX_CACHE_ShopId_Keyword ON mutex (ShopId,ErpBillNo,NoticeType);";

            sql = sql.Replace("[", "\"");
            db.ExecSQLWithOpen(sql);


            // This statement has no placeholders, so no replace is needed. An INTEGER PRIMARY KEY
            // column aliases SQLite's rowid, so Id is assigned when an insert omits it.
            sql = @"CREATE TABLE IF NOT EXISTS user_cfg(Id integer primary KEY, userid integer, keyword varchar(200), keyvalue varchar(200));
              CREATE INDEX  IF NOT EXISTS IDX_user_cfg_userid ON user_cfg (userid);
              CREATE INDEX  IF NOT EXISTS IDX_user_cfg_keyword ON user_cfg (keyword);
            ";
            db.ExecSQLWithOpen(sql);
        }
    }
}
