/*
 * Builds SQL Server and MySQL connection strings and opens data-layer objects through DataFactory.
 * It uses them to check logins, read the SQL Server major version and create databases. GetDB
 * looks up a shop's connection strings and database type in configuration. When multi-database
 * mode is on for that shop, it also fills the database list and picks the requested or master
 * entry. The check and version methods connect with a 5-second timeout and log query exceptions
 * instead of throwing, returning false or 0. Both GetDB overloads log any failure and return null,
 * so callers must check for null.
 */
using System;
using System.Data;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.DataBase.Param;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.Utils;

namespace RALDALIN.Client.Business.Sync.MyDBHelper
{
    /// <summary>
    /// 数据库辅助 帮助类
    /// </summary>
    public static class DateBaseHelper
    {
        /// <summary>
        /// 2008最小sql版本
        /// </summary>
        public static float SqlServer2008VersionCode = (float)10.0;
        /// <summary>
        /// 2005最小sql版本
        /// </summary>
        public static float SqlServer2005VersionCode = (float)9.0;

        /// <summary>
        /// 2000最小sql版本
        /// </summary>
        public static float SqlServer2000VersionCode = (float)8.0;

        /// <summary>
        /// 检查数据库服务器是否支持最小版本
        /// </summary>
        /// <param name="dbtype"></param>
        /// <param name="dbServer"></param>
        /// <param name="dbUser"></param>
        /// <param name="dbPsw"></param>
        /// <returns></returns>
        public static bool checkSupportDBServerVersion(FactoryDBType dbtype, string dbServer, string dbUser, string dbPsw)
        {
            // MySQL and SQLite skip the version probe entirely, so only other database types reach
            // the SQL Server query below.
            if (dbtype == FactoryDBType.MySQL)
                return true;
            if (dbtype == FactoryDBType.SQLite)
                return true;
            // The threshold is 9.0, so a major version of 9 or higher passes. GetSqlServerVersion
            // returns 0 when the query fails, so an unreachable server or a bad login is also
            // reported as unsupported.
            if (GetSqlServerVersion(dbServer, dbUser, dbPsw) < SqlServer2005VersionCode)
                return false;
            return true;
        }

        /// <summary>
        /// 获取数据层接口
        /// </summary>
        /// <returns></returns>
        public static IDataBase GetDB(RaldalinConfig raldalinConfig)
        {
            try
            {
                // The shop id is looked up by its string form. This overload passes no read
                // connection string and no database type to the factory.
                int aID = raldalinConfig.shopID;
                return GetDataBase(WebConfigHelper.GetConnectionString(aID.ToString()));
            }
            catch (Exception ex)
            {
                // The failure is written to the database log type and null is returned instead of
                // rethrowing.
                ILog iLog = LogHelper.GetLogger();
                iLog.Caption = "=数据库连接不正确=";
                iLog.Content.AppendNewLine(ex.Message);
                iLog.WriteLog(LogType.DataBase);

                return null;
            }
        }

        /// <summary>
        /// 获取数据层接口
        /// </summary>
        /// <returns></returns>
        public static IDataBase GetDB(string shopID)
        {
            try
            {
                string conStr = WebConfigHelper.GetConnectionString(shopID);
                // The erpDBType setting is converted to FactoryDBType, with SQLServer passed as
                // the default argument.
                var dbType = WebConfigHelper.GetappSettings(shopID, "erpDBType").ToEnum(FactoryDBType.SQLServer);
                // A second connection string, SyncToolDB_r, is read for the same shop and handed
                // to the factory along with the main one.
                string conStr_r = WebConfigHelper.GetConnectionString(shopID, "SyncToolDB_r");
                var db = GetDataBase(conStr, conStr_r, dbType);
                // The shop id is converted to an integer with 0 given as the fallback argument,
                // and that integer is used for the multi-database lookups.
                var nShopID = shopID.ToInt32IfNullOrEmpty(0);
                if (MultiHelper.IsOpenMultiByShopId(nShopID))
                {
                    // The list is assigned first because the master lookups on the following lines
                    // search it.
                    db.MultiDbList = RaldalinMultiXMLHelper.Instance.GetMultiDBInfoList(nShopID);
                    // A multiDbId request parameter selects a specific database. When ToInt32
                    // yields null, the first entry with IsMaster greater than 0 is used instead.
                    var reqDb = WebHelper.GetRequestParam("multiDbId").ToInt32();
                    if (reqDb != null)
                        db.MultiDb = db.GetMultiDb(reqDb.Value);
                    else
                        db.MultiDb = db.MultiDbList.FirstOrDefault(i => i.IsMaster > 0);

                    // CurrentDbInfoId is set to the master entry's ID even when the request chose
                    // another database as MultiDb.
                    db.CurrentDbInfoId = db.MultiDbList.Find(i => i.IsMaster > 0).ID;
                }
                return db;
            }
            catch (Exception ex)
            {
                // Same handling as the other overload: log the message and return null.
                ILog iLog = LogHelper.GetLogger();
                iLog.Caption = "=数据库连接不正确=";
                iLog.Content.AppendNewLine(ex.Message);
                iLog.WriteLog(LogType.DataBase);

                return null;
            }
        }

        /// <summary>
        /// 获得数据层接口
        /// </summary>
        /// <param name="conStr"></param>
        /// <returns></returns>
        public static IDataBase GetDataBase(string conStr)
        {
            // The factory receives an empty string as its second argument.
            return DataFactory.CreateDataBase(conStr, "");
        }

        /// <summary>
        /// 获得数据层接口
        /// </summary>
        /// <param name="conStr"></param>
        /// <param name="dbType"></param>
        /// <returns></returns>
        public static IDataBase GetDataBase(string conStr, string conStr_r, FactoryDBType dbType)
        {
            // conStr_r may be empty, as the MySQL callers below pass "".
            return DataFactory.CreateDataBase(conStr, conStr_r, dbType);
        }


        /// <summary>
        ///     获取连接字符串
        /// </summary>
        /// <param name="dbServer">服务器</param>
        /// <param name="username">用户名</param>
        /// <param name="userpsw">密码</param>
        /// <param name="dbType">数据库类型</param>
        /// <returns>连接字符串</returns>
        public static string GetConnStr(string dbServer, string username, string userpsw, FactoryDBType dbType)
        {
            // With no database name given, SQL Server connections target master and MySQL
            // connections target the mysql system database, both with a 30-second timeout.
            if (dbType == FactoryDBType.MySQL)
            {
                return GetMysqlConnStr(dbServer, username, userpsw, "mysql", 30);
            }
            return GetConnStr(dbServer, username, userpsw, "master", 30);
        }

        /// <summary>
        ///     获取连接字符串
        /// </summary>
        /// <param name="dbServer">服务器</param>
        /// <param name="username">用户名</param>
        /// <param name="userpsw">密码</param>
        /// <param name="dbName">数据库名称</param>
        /// <param name="dbType">数据库类型</param>
        /// <returns>连接字符串</returns>
        public static string GetConnStr(string dbServer, string username, string userpsw, string dbName, FactoryDBType dbType)
        {
            if (dbType == FactoryDBType.MySQL)
            {
                return GetMysqlConnStr(dbServer, username, userpsw, dbName, 30);
            }
            return GetConnStr(dbServer, username, userpsw, dbName, 30);
        }
        /// <summary>
        ///     获取连接字符串
        /// </summary>
        /// <param name="dbServer">服务器</param>
        /// <param name="username">用户名</param>
        /// <param name="userpsw">密码</param>
        /// <param name="dbName">数据库名称</param>
        /// <param name="timeOut">等待连接最大时长</param>
        /// <returns>连接字符串</returns>
        public static string GetConnStr(string dbServer, string username, string userpsw, string dbName = "master", int timeOut = 30)
        {
            // A null or empty username switches to Windows integrated authentication (SSPI), so no
            // user or password is written into the string.
            if (String.IsNullOrEmpty(username))
                return string.Format("Data Source={0};Integrated Security=SSPI;Persist Security Info=True;" +
                                     "Initial Catalog={1};Connect Timeout={2};Application Name=RALDALIN;",
                    dbServer, dbName, timeOut);
            // The placeholders are out of order: {4} is the timeout, {2} the user and {3} the
            // password. For example, ("srv","sa","p","db",5) gives "Data Source=srv;Initial
            // Catalog=db;Connect Timeout=5;User Id=sa;Password=p;Application Name=RALDALIN;".
            return string.Format("Data Source={0};Initial Catalog={1};" +
                                 "Connect Timeout={4};User Id={2};Password={3};Application Name=RALDALIN;",
                dbServer, dbName, username, userpsw, timeOut);
        }

        /// <summary>
        ///     获取mysql的连接字符串
        /// </summary>
        /// <param name="dbServer">服务器</param>
        /// <param name="username">用户名</param>
        /// <param name="userpsw">密码</param>
        /// <param name="dbName">数据库名称</param>
        /// <param name="timeOut">等待连接最大时长</param>
        /// <returns>连接字符串</returns>
        public static string GetMysqlConnStr(string dbServer, string username, string userpsw, string dbName = "mysql", int timeOut = 30)
        {
            // A host:port value becomes host;port=port. For example, "dbhost:3307" produces
            // "Server=dbhost;port=3307;...".
            dbServer = dbServer.Replace(":", ";port=");
            // The string sets a utf8 character set and enables pooling with a large maximum pool
            // size.
            return "Server=" + dbServer + ";User ID=" + username + ";Password=" + userpsw + ";Database=" + dbName + ";Character Set=utf8;Pooling=true;Max Pool Size=100000;";
        }

        /// <summary>
        ///     数据库验证-SQL Server
        /// </summary>
        /// <param name="dbServer">服务器</param>
        /// <param name="username">用户名</param>
        /// <param name="userpsw">密码</param>
        /// <param name="dbName">数据库名称</param>
        /// <returns></returns>
        public static bool ValidateConn(string dbServer, string username, string userpsw, string dbName)
        {
            // The 5-second connect timeout keeps a failed check short.
            var db = GetDataBase(GetConnStr(dbServer, username, userpsw, dbName, 5));
            // sysobjects holds system objects in every SQL Server database, so any returned row
            // shows that the login and database access worked.
            string sql = "select COUNT(0) from sysobjects";

            try
            {
                // Only exceptions from the query are caught here; the GetDataBase call above sits
                // outside the try.
                DataTable table = db.GetDataTable(sql);
                return table != null && table.Rows.Count > 0;
            }
            catch (Exception ex)
            {
                LogHelper.GetLogger().WriteTraceLog(ex);
                return false;
            }
        }

        /// <summary>
        ///     数据库验证-MySQL
        /// </summary>
        /// <param name="dbServer">服务器</param>
        /// <param name="username">用户名</param>
        /// <param name="userpsw">密码</param>
        /// <param name="dbName">数据库名称</param>
        /// <returns></returns>
        public static bool ValidateMysqlConn(string dbServer, string username, string userpsw, string dbName)
        {
            // Uses the MySQL factory path with an empty read connection string.
            var db = GetDataBase(GetMysqlConnStr(dbServer, username, userpsw, dbName, 5), "", FactoryDBType.MySQL);
            // VERSION() returns one row on any working MySQL connection, which is all the check
            // needs.
            const string sql = " SELECT VERSION();";
            try
            {
                DataTable table = db.GetDataTable(sql);
                return table != null && table.Rows.Count > 0;
            }
            catch (Exception ex)
            {
                LogHelper.GetLogger().WriteTraceLog(ex);
                return false;
            }
        }

        /// <summary>
        ///     数据库验证，知道数据库名称
        /// </summary>
        /// <param name="dbServer"></param>
        /// <param name="username"></param>
        /// <param name="userpsw"></param>
        /// <param name="dbName"></param>
        /// <param name="dbType"></param>
        /// <returns></returns>
        public static bool ValidateConn(string dbServer, string username, string userpsw, string dbName, FactoryDBType dbType)
        {
            // Any type other than MySQL, including SQLite, goes through the SQL Server check.
            if (dbType == FactoryDBType.MySQL)
            {
                return ValidateMysqlConn(dbServer, username, userpsw, dbName);
            }
            return ValidateConn(dbServer, username, userpsw, dbName);
        }

        /// <summary>
        ///     数据库验证
        /// </summary>
        /// <param name="dbServer">服务器</param>
        /// <param name="username">用户名</param>
        /// <param name="userpsw">密码</param>
        /// <param name="dbType">数据库类型</param>
        /// <returns></returns>
        public static bool ValidateConn(string dbServer, string username, string userpsw, FactoryDBType dbType)
        {
            // Without a database name, each engine's system database is checked: mysql for MySQL,
            // master otherwise.
            if (dbType == FactoryDBType.MySQL)
            {
                return ValidateMysqlConn(dbServer, username, userpsw, "mysql");
            }
            return ValidateConn(dbServer, username, userpsw, "master");
        }

        /// <summary>
        ///     数据库验证
        /// </summary>
        /// <param name="dbServer">服务器</param>
        /// <param name="username">用户名</param>
        /// <param name="userpsw">密码</param>
        /// <returns></returns>
        public static bool ValidateConn(string dbServer, string username, string userpsw)
        {
            // This three-argument form always checks SQL Server against master.
            return ValidateConn(dbServer, username, userpsw, FactoryDBType.SQLServer);
        }

        /// <summary>
        /// 返回服务器sqlserver版本
        /// </summary>
        /// <param name="dbServer">服务器</param>
        /// <param name="username">用户名</param>
        /// <param name="userpsw">密码</param>
        /// <returns>服务器主版本号</returns>
        public static float GetSqlServerVersion(string dbServer, string username, string userpsw)
        {
            // Connects to master, the default dbName, with a 5-second timeout.
            var db = GetDataBase(GetConnStr(dbServer, username, userpsw, timeOut: 5));
            // productversion returns text such as "15.0.2000.5". Only the part before the first
            // dot is parsed, which gives 15.
            string sql = "SELECT SERVERPROPERTY('productversion')";
            try
            {
                DataTable table = db.GetDataTable(sql);
                float versionVal = (float)0.0;
                // An empty result yields 0, which checkSupportDBServerVersion treats as below the
                // 2005 threshold.
                if (table == null || table.Rows.Count == 0)
                    return versionVal;
                //版本结构主版本.次要版本.内部版本号，只取主版本的值

                versionVal = float.Parse(table.Rows[0][0].ToString().Split('.')[0]);

                return versionVal;
            }
            catch (Exception ex)
            {
                // Parse failures on the version text also end here and return 0.
                LogHelper.GetLogger().WriteTraceLog(ex);
                return 0f;
            }
        }

        /// <summary>
        /// 查询数据库是否存在
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dbName"></param>
        /// <returns></returns>
        public static bool IsDBExist(IDataBase db, string dbName)
        {
            // Single quotes are doubled so the name stays inside the string literal; for example,
            // O'Neil becomes 'O''Neil'. A null name becomes an empty string.
            string sql = " select * from master.dbo.sysdatabases where name = '" + (dbName ?? "").Replace("'", "''") + "'";
            // Any matching row in sysdatabases means the database exists.
            if (db.GetDataTable(sql).Rows.Count == 0)
                return false;
            return true;
        }

        /// <summary>
        /// 创建数据库
        /// </summary>
        /// <param name="connStr"></param>
        /// <param name="dbName"></param>
        /// <returns></returns>
        public static bool CreateDataBase(string connStr, string dbName)
        {
            // Returns early if the database already exists. The batch below also rechecks
            // existence before creating it.
            var db = GetDataBase(connStr);
            if (IsDBExist(db, dbName))
                return true;

            // The name appears twice in the batch: as a literal with ' doubled, and as a bracketed
            // identifier with ] doubled. For example, a]b becomes [a]]b].
            string nameLiteral = (dbName ?? "").Replace("'", "''");
            string nameIdentifier = "[" + (dbName ?? "").Replace("]", "]]") + "]";
            string sql = string.Format(@"if not exists(select * From master.dbo.sysdatabases where name='{0}')
                  begin
                   create database {1};
                  end", nameLiteral, nameIdentifier);

            // Returns true once ExecSQL returns, without reading any result from it.
            db.ExecSQL(sql);
            return true;
        }

        /// <summary>
        /// 创建mysql数据库
        /// </summary>
        /// <param name="connStr"></param>
        /// <param name="dbName"></param>
        /// <returns></returns>
        public static bool CreateMySqlDataBase(string connStr, string dbName)
        {
            // The {1} token is filled with string.Replace rather than string.Format, so only that
            // token changes.
            const string sql_mysql = "CREATE  DATABASE IF NOT EXISTS  {1} CHARACTER SET utf8 COLLATE utf8_general_ci;";

            var db = GetDataBase(connStr, "", FactoryDBType.MySQL);

            // The name is wrapped in backticks with embedded backticks doubled; for example, my`db
            // becomes `my``db`. IF NOT EXISTS leaves an existing database as it is on repeat
            // calls.
            string strSql = sql_mysql.Replace("{1}", "`" + (dbName ?? "").Replace("`", "``") + "`");
            db.ExecSQL(strSql);

            return true;
        }
    }
}
