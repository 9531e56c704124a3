/*
 * Builds IDataBase helpers for many database engines, assembles each engine's connection string,
 * and tests connections by running a small probe query. Several CreateDataBase and GetDataBase
 * overloads lead into CreateDataBaseByShopId. That method picks the helper class from
 * FactoryDBType and, when the shop id is positive, reads SSH tunnel settings from configuration.
 * The GetXxxConnStr builders turn a server, user, password and database name into the string each
 * helper expects. Each Validate method chains a builder, a factory call and a probe, so the caller
 * only gets true or false back. Most creation paths log failures and return a default SQLHelper
 * instead of throwing; CreateSQLServer throws on missing input.
 */
using System;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Infrastructure.DataBase
{
    /// <summary>
    /// Every member is static and no fields exist, so each call builds a fresh helper and nothing
    /// is shared between calls.
    /// </summary>
    public sealed class DataFactory
    {
        /// <summary>
        /// 根据默认配置数据库类型创建不同的数据库操作类实例
        /// </summary>
        /// <param name="conStr">链接字符串</param>
        /// <param name="conStr_r">读链接字符串</param>
        /// <returns></returns>
        public static IDataBase CreateDataBase(string conStr, string conStr_r)
        {
            // Defaults to SQL Server with shop id 0, so no SSH settings are read and both strings
            // go to SQLHelper.
            return CreateDataBaseByShopId(conStr, conStr_r, FactoryDBType.SqlServer, 0);
        }


        /// <summary>
        /// 根据默认配置数据库类型创建不同的数据库操作类实例
        /// </summary>
        /// <param name="conStr">链接字符串</param>
        /// <param name="conStr_r">读链接字符串</param>
        /// <returns></returns>
        public static IDataBase CreateDataBase(string conStr, string conStr_r, FactoryDBType dbtype)
        {
            // Shop id 0 skips the SSH configuration lookup; only the engine choice differs from
            // the two-argument overload.
            return CreateDataBaseByShopId(conStr, conStr_r, dbtype, 0);
        }
       

        /// <summary>
        /// 根据默认配置数据库类型创建不同的数据库操作类实例
        /// </summary>
        /// <param name="conStr"></param>
        /// <param name="conStr_r"></param>
        /// <param name="dbtype"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public static IDataBase CreateDataBaseByShopId(string conStr, string conStr_r, FactoryDBType dbtype, int shopId)
        {
            // Any exception from a settings lookup or a helper constructor lands in the catch
            // below. The caller then gets a SQLHelper instead of an exception, whatever dbtype was
            // asked for.
            try
            {

                string port = "";
                string sshUserName = "";
                string sshPassword = "";

                // SSH settings are looked up with the shop id as a string, so shopId 12 reads
                // sshHost with "12" as the first argument. For shopId 0 or below no lookup happens
                // and host stays blank.
                string host = shopId > 0 ? WebConfigHelper.GetappSettings(shopId.ToString(), "sshHost") : "";

                //如果存在SSH配置
                if (!string.IsNullOrWhiteSpace(host))
                {
                    // Port, user name and password are only read when a host is configured.
                    port = WebConfigHelper.GetappSettings(shopId.ToString(), "sshPort");
                    sshUserName = WebConfigHelper.GetappSettings(shopId.ToString(), "sshUserName");
                    sshPassword = WebConfigHelper.GetappSettings(shopId.ToString(), "sshPassword");
                }

                // Each enum value maps to one helper class. SqlServer is the only case that
                // receives conStr_r; every other engine gets conStr alone. A value not listed here
                // returns null, not the SQLHelper fallback, so callers passing such a type must
                // handle null.
                switch (dbtype)
                {
                    case FactoryDBType.MySql://开启数据库
                        return new MySqlHelper(conStr);
                    case FactoryDBType.SqlServer://sql server                               
                        return new SQLHelper(conStr, conStr_r);
                    case FactoryDBType.SqlServer2000://sql server 2000
                        return new SQL2000Helper(conStr);
                    case FactoryDBType.Oracle://开启Oracle
                        return new OracleHelper(conStr);
                    case FactoryDBType.FireBird://开启firebird
                        return new FireBirdHelper(conStr);
                    case FactoryDBType.Sqlite://开启Sqlite
                        return new SQLiteHelper(conStr);
                    case FactoryDBType.PostgreSQL://开启PostgreSQL
                        PostgreSQLHelper pgsql = new PostgreSQLHelper(conStr);
                        // The SSH values gathered above are applied only to PostgreSQL; other
                        // engines ignore them even when a host is configured.
                        if (!string.IsNullOrWhiteSpace(host))
                        {
                            pgsql.SetSSH(host, port, sshUserName, sshPassword);
                        }
                        return pgsql;
                    case FactoryDBType.Access:
                        return new AccessDBHelper(conStr);
                    case FactoryDBType.SyBase:
                        return new SyBaseDBHelper(conStr);
                    case FactoryDBType.ODBC:
                        return new ODBCHelper(conStr);                  
                    case FactoryDBType.FoxBase:
                        return new FoxbaseHelper(conStr);
                    default:
                        return null;

                }


            }
            catch (Exception ex)
            {
                // Logs under a fixed caption and returns a parameterless SQLHelper, which is not
                // built from conStr.
                ILog log = LogHelper.GetLogger();
                log.Caption = "创建数据库公共操作类的实例失败";
                log.WriteTraceLog(ex);

                return new SQLHelper();
            }
        }

        /// <summary>
        /// 根据项目默认配置数据库类型创建不同的数据库操作类实例
        /// </summary>
        /// <param name="issql2000">是否是Sql Server 2000</param>
        public static IDataBase CreateDataBase(bool issql2000)
        {
            // The catch block calls the same constructor again after logging, so if that
            // constructor fails a second time the second exception reaches the caller.
            try
            {
                if (issql2000)
                {
                    return new SQL2000Helper();
                }
                else
                {
                    return new SQLHelper();  
                }
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "创建数据库公共操作类的实例失败";
                log.WriteTraceLog(ex);
                if (issql2000)
                {
                    return new SQL2000Helper();
                }
                else
                {
                    return new SQLHelper();
                }
            }
        }

        /// <summary>
        /// 根据连接字符串键名（配置文件connectionStrings中的name）创建数据库操作类实例
        /// </summary>
        /// <param name="conStringKey">连接字符串键名</param>
        public static IDataBase CreateDataBase(string conStringKey)
        {
            // Resolves the name from connectionStrings first, then treats the result as a SQL
            // Server connection string with no separate read string.
            return CreateDataBase(WebConfigHelper.GetConnectionStringByKey(conStringKey), "");
        }

        /// <summary>
        /// 根据项目默认配置数据库类型创建不同的数据库操作类实例
        /// </summary>
        public static IDataBase CreateDataBase()
        {
            try
            {
                // The helper class is chosen by name at run time. A DbHelperName of "SQLHelper"
                // creates RALDALIN.Client.Infrastructure.DataBase.SQLHelper, and the created type
                // must implement IDataBase.
                string dbHelperName = BaseInfo.DbHelperName;
                return ReflectionHelper.CreateInstance<IDataBase>("RALDALIN.Client.Infrastructure.DataBase." + dbHelperName);
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "创建数据库公共操作类的实例失败";
                log.WriteTraceLog(ex);
                // Any reflection failure, such as an unknown type name, is logged and replaced by
                // a default SQLHelper.
                return new SQLHelper();
            }
        }


        /// <summary>
        /// 创建数据库操作类实例
        /// </summary>
        /// <param name="server">SQL server 服务器名</param>
        /// <param name="database">数据库名</param>
        /// <param name="userName">用户名</param>
        /// <param name="password">密码</param>
        /// <returns></returns>
        public static IDataBase CreateSQLServer(string server, string database, string userName, string password)
        {
            return CreateSQLServer(server, database, userName, password, false);
        }
        /// <summary>
        /// 创建数据库操作类实例
        /// </summary>
        /// <param name="server">服务器名</param>
        /// <param name="database">数据库名</param>
        /// <param name="userName">用户名</param>
        /// <param name="password">密码</param>
        /// <param name="isSql2000">是否是SQLSERVER 2000</param>
        /// <returns></returns>
        public static IDataBase CreateSQLServer(string server, string database, string userName, string password, bool isSql2000)
        {
            // Server, database and user name are required, and each missing value throws with its
            // own message. The password is not required.
            if (ValidationHelper.IsNullOrEmpty(server))
            {
                throw new Exception("创建数据库公共操作类实例失败，原因：服务器名不能为空！");
            }

            if (ValidationHelper.IsNullOrEmpty(database))
            {
                throw new Exception("创建数据库公共操作类实例失败，原因：数据库名不能为空！");
            }

            if (ValidationHelper.IsNullOrEmpty(userName))
            {
                throw new Exception("创建数据库公共操作类实例失败，原因：用户名不能为空！");
            }

            ValidationHelper.IsNullOrEmpty(password);

            // Builds a SQL login string: server "dbhost", database "shop", user "app" and password
            // "pw" give "server=dbhost;database=shop;uid=app;pwd=pw".
            StringHelper conStr = new StringHelper();
            conStr.Append("server={0};database={1};", server, database);
            conStr.Append("uid={0};pwd={1}", userName, password);

            if (isSql2000)
            {
                return new SQL2000Helper(conStr.ToString());
            }
            else
            {
                return new SQLHelper(conStr.ToString());
            }
        }

        /// <summary>
        /// 创建查询类实例
        /// </summary>
        /// <returns></returns>
        public static IQuery CreateQuery()
        {
            // The IDataBase result is returned as IQuery, so the query object is the same default
            // helper that CreateDataBase() produces.
            return CreateDataBase();
        }

        /// <summary>
        /// 创建查询类实例
        /// </summary>
        /// <param name="conStringKey">连接字符串名</param>
        /// <returns></returns>
        public static IQuery CreateQuery(string conStringKey)
        {
            return CreateDataBase(conStringKey, "");
        }

        #region GetConnStr 根据链接类型，取得相应的链接字符串如果dbType没有设置的话，就默认取SS
        /// <summary>
        /// SqlServer, SqlServer2000, SyBase and any other unlisted type fall to the SQL Server
        /// format with a 300-second timeout. Oracle ignores dbName, and Sqlite and FoxBase use
        /// dbServer as the data source path.
        /// </summary>
        public static string GetConnStr(string dbServer, string username, string userpsw, string dbName, FactoryDBType dbType)
        {
            switch (dbType)
            {
                case FactoryDBType.MySql:
                    return GetMysqlConnStr(dbServer, username, userpsw, dbName);
                case FactoryDBType.FireBird:
                    return GetFireBirdConnStr(dbServer, username, userpsw, dbName);
                case FactoryDBType.Oracle:
                    return GetOracalConnStr(dbServer, username, userpsw);
                case FactoryDBType.Sqlite:
                    return GetSqliteConnStr(dbServer);
                case FactoryDBType.PostgreSQL:
                    return GetPGSQLConnStr(dbServer, username, userpsw, dbName);
                case FactoryDBType.FoxBase:
                    return GetFoxBaseConnStr(dbServer);
                case FactoryDBType.Access:
                    return GetAccessConnStr(dbServer, userpsw);
                case FactoryDBType.ODBC:
                    return GetODBCStr(dbServer, username, userpsw);
                default:
                    return GetConnStr(dbServer, username, userpsw, dbName, 300);

            }
        }

        /// <summary>
        /// A blank database name becomes master, whether it was passed explicitly or left at its
        /// default.
        /// </summary>
        public static string GetConnStr(string dbServer, string username, string userpsw, string dbName = "master", int timeOut = 300)
        {
            if (string.IsNullOrWhiteSpace(dbName))
                dbName = "master";
            // With no user name the string uses Windows integrated security (SSPI); otherwise it
            // carries User Id and Password.
            if (string.IsNullOrWhiteSpace(username))
            {
                return string.Format("Data Source={0};Integrated Security=SSPI;Persist Security Info=True;Initial Catalog={1};Connect Timeout={2};Application Name=RALDALIN;",
                    dbServer, dbName, timeOut);
            }
            else
            {
                // The placeholders are not in argument order: {4} is the timeout, {2} the user and
                // {3} the password, so any new argument must keep these indexes in step.
                return string.Format("Data Source={0};Initial Catalog={1};Connect Timeout={4};User Id={2};Password={3};Application Name=RALDALIN;",
                      dbServer, dbName, username, userpsw, timeOut);
            }
        }

        private static string GetSqliteConnStr(string dbPath)
        {
            // dbPath is used verbatim as the SQLite data source; WAL journaling and pooling are
            // fixed.
            return @"Data Source=" + dbPath + ";Version=3;Pooling=true;Journal Mode=WAL;";
        }

        public static string GetOracalConnStr(string dbServer, string username, string userpsw)
        {
            // A server string without a slash throws before any connection is tried, so
            // "host/service" passes and a bare host name does not.
            if (!dbServer.Contains("/"))
            {
                throw new Exception("oracle 数据库中必须包含 服务器名称");
            }
            else
            {
                return "Data Source=" + dbServer + "; User Id=" + username + "; Password=" + userpsw + ";";
            }
        }

        private static string GetFoxBaseConnStr(string dbPath)
        {
            return "provider=VFPOLEDB.1;data source=" + dbPath + ";user id=admin;password=";
        }

        public static string GetPGSQLConnStr(string dbServer, string username, string userpsw, string dbName = "postgres")
        {
            if (string.IsNullOrWhiteSpace(dbName))
                dbName = "postgres";
            // Accepts "host,port": "dbhost,5433" becomes "Host=dbhost;Port=5433;...". Without a
            // comma no Port appears in the string, so Port=5432 is appended at the end.
            dbServer = dbServer.Replace(",", ";Port=");//替换端口符，兼容两种格式
            string connStr = "Host=" + dbServer + @";Username=" + username + @";Password=" + userpsw + @";Database=" + dbName + ";";
            if (connStr.IndexOf("Port") < 0)
            {
                connStr = connStr + @"Port=5432;";
            }
            return connStr;
        }

        public static string GetMysqlConnStr(string dbServer, string username, string userpsw, string dbName = "mysql", int timeOut = 30)
        {
            if (string.IsNullOrWhiteSpace(dbName))
                dbName = "mysql";
            // Accepts "host:port": "dbhost:3307" becomes "Server=dbhost;port=3307;...". A blank
            // dbName becomes mysql, and the utf8 charset and pooling are fixed.
            dbServer = dbServer.Replace(":", ";port=");//替换端口符，兼容两种格式
            return @"Server=" + dbServer + @";User ID=" + username + @";Password=" + userpsw + @";Database=" + dbName + @";Character Set=utf8;Pooling=true;Max Pool Size=100000;";
        }

        public static string GetAccessConnStr(string dbServer, string userpsw)
        {
            // Uses the Jet 4.0 OLE DB provider, with dbServer as the file and userpsw as the
            // database password; no user name is sent.
            return "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + dbServer + ";Database Password=" + userpsw + ";";
        }

        public static string GetODBCStr(string dbServer, string uid, string userpsw)
        {
            // dbServer is taken as a DSN name, not a host.
            return "DSN=" + dbServer + ";uid=" + uid + ";Pwd=" + userpsw + ";";
        }

        public static string GetFireBirdConnStr(string dbServer, string username, string userpsw, string dbName, int timeOut = 30)
        {

            // As in the MySQL builder, "host:port" is split into DataSource and Port. timeOut
            // becomes Connection lifetime, and the pool allows up to 500 connections.
            dbServer = dbServer.Replace(":", ";Port=");
            return string.Format("User={0};Password={1};Database={2};DataSource={3};Dialect=3;Charset=NONE;Role=;Connection lifetime={4};Pooling=true;MinPoolSize=0;MaxPoolSize=500;Packet Size=8192;ServerType=0;",
                  username, userpsw, dbName, dbServer, timeOut);
        }
        #endregion

        #region GetDataBase 取得数据库操作对象
        public static IDataBase GetDataBase(string conStr)
        {
            // Goes through the two-string CreateDataBase overload, so the result is always a SQL
            // Server helper.
            return CreateDataBase(conStr, "");
        }


        public static IDataBase GetDataBase(string conStr, string conStr_r, FactoryDBType dbType)
        {
            return CreateDataBase(conStr, conStr_r, dbType);
        }
        #endregion

        #region ValidateMysqlConn 测试Mysql数据库链接是否成功！
        /// <summary>
        /// 测试Mysql数据库链接是否成功！
        /// </summary>
        /// <param name="dbServer"></param>
        /// <param name="username"></param>
        /// <param name="userpsw"></param>
        /// <param name="dbName"></param>
        /// <returns></returns>
        public static bool ValidateMysqlConn(string dbServer, string username, string userpsw, string dbName)
        {
            // The helper is created before the try. CreateDataBaseByShopId already catches
            // constructor errors, but an exception from the string builder, such as a null
            // dbServer, reaches the caller.
            IDataBase dataBase = DataFactory.GetDataBase(GetMysqlConnStr(dbServer, username, userpsw, dbName, 5), "", FactoryDBType.MySql);
            string sql = " SELECT VERSION();";
            try
            {
                DataTable dt = dataBase.GetDataTable(sql);
                // Success means the probe returned at least one row. A null table or an empty
                // result counts as failure, the same as a thrown exception.
                return dt != null && dt.Rows.Count > 0;
            }
            catch (Exception ex)
            {
                LogHelper.GetLogger().WriteTraceLog(ex); return false;
            }
        }
        #endregion

        #region ValidatePGSQLConn 测试 PostgreSQL 数据库链接是否成功！
        /// <summary>
        /// 测试 PostgreSQL 数据库链接是否成功
        /// </summary>
        /// <param name="dbServer"></param>
        /// <param name="username"></param>
        /// <param name="userpsw"></param>
        /// <param name="dbName"></param>
        /// <returns></returns>
        public static bool ValidatePGSQLConn(string dbServer, string username, string userpsw, string dbName)
        {
            // The builder fills in database postgres and port 5432 when they are missing, so a
            // bare host name is enough.
            IDataBase dataBase = DataFactory.GetDataBase(DataFactory.GetPGSQLConnStr(dbServer, username, userpsw, dbName), "", FactoryDBType.PostgreSQL);
            string sql = " SELECT VERSION();";
            try
            {
                DataTable dt = dataBase.GetDataTable(sql);
                return dt != null && dt.Rows.Count > 0;
            }
            catch (Exception ex)
            {
                LogHelper.GetLogger().WriteTraceLog(ex); return false;
            }
        }
        #endregion

        #region
        /// <summary>
        /// 测试 Access数据库链接是否成功！
        /// </summary>
        /// <param name="dbServer"></param>
        /// <param name="userpsw"></param>
        /// <returns></returns>
        public static bool ValidateAccessConn(string dbServer, string userpsw)
        {
            IDataBase dataBase = DataFactory.GetDataBase(DataFactory.GetAccessConnStr(dbServer, userpsw), "", FactoryDBType.Access);
            // Success needs a table named bxd in the file holding at least one row; an empty or
            // absent table reports the connection as failed.
            string sql = " SELECT * from bxd;";
            try
            {
                DataTable dt = dataBase.GetDataTable(sql);
                return dt != null && dt.Rows.Count > 0;
            }
            catch (Exception ex)
            {
                LogHelper.GetLogger().WriteTraceLog(ex); return false;
            }
        }
        #endregion

        #region ODBC
        /// <summary>
        /// 测试 ODBC 数据库链接是否成功！
        /// </summary>
        /// <param name="dbServer"></param>
        /// <param name="uid"></param>
        /// <param name="userpsw"></param>
        /// <returns></returns>
        public static bool ValidateODBCConn(string dbServer, string uid, string userpsw)
        {
            IDataBase dataBase = DataFactory.GetDataBase(GetODBCStr(dbServer, uid, userpsw), "", FactoryDBType.ODBC);
            // SELECT 1 without FROM must be accepted by the driver behind the DSN, otherwise the
            // check returns false.
            string sql = " SELECT 1;";
            try
            {
                DataTable dt = dataBase.GetDataTable(sql);
                return dt != null && dt.Rows.Count > 0;
            }
            catch (Exception ex)
            {
                LogHelper.GetLogger().WriteTraceLog(ex); return false;
            }
        }
        #endregion

        #region ValidateOraclConn  测试Oracle数据库链接是否成功！
        /// <summary>
        /// 测试Oracle数据库链接是否成功！
        /// </summary>
        /// <param name="dbServer"></param>
        /// <param name="username"></param>
        /// <param name="userpsw"></param>
        /// <returns></returns>
        public static bool ValidateOraclConn(string dbServer, string username, string userpsw)
        {
            // GetOracalConnStr runs outside the try, so a server string without a slash throws to
            // the caller instead of returning false.
            IDataBase dataBase = DataFactory.GetDataBase(GetOracalConnStr(dbServer, username, userpsw), "", FactoryDBType.Oracle);
            // DUAL always has exactly one row in Oracle, so any successful query returns true.
            string sql = " SELECT * from dual";
            try
            {
                DataTable dt = dataBase.GetDataTable(sql);
                return dt != null && dt.Rows.Count > 0;
            }
            catch (Exception ex)
            {
                LogHelper.GetLogger().WriteTraceLog(ex); return false;
            }
        }
        #endregion

        #region ValidateFireBirdConn 测试FireBird数据库链接是否成功！
        /// <summary>
        /// 测试FireBird数据库链接是否成功！
        /// </summary>
        /// <param name="dbServer"></param>
        /// <param name="username"></param>
        /// <param name="userpsw"></param>
        /// <returns></returns>
        public static bool ValidateFireBirdConn(string dbServer, string username, string userpsw, string dbName)
        {
            // A null or empty database name returns true without connecting. The four-argument
            // ValidateConn passes an empty name here, so that path never contacts a FireBird
            // server.
            if (string.IsNullOrEmpty(dbName))
                return true;
            // The 5 is passed as timeOut, which the builder writes as Connection lifetime.
            IDataBase dataBase = DataFactory.GetDataBase(GetFireBirdConnStr(dbServer, username, userpsw, dbName, 5), "", FactoryDBType.FireBird);
            // rdb$database is Firebird's one-row system table, so any reachable database yields a
            // row.
            string sql = "SELECT FIRST 1 1  FROM rdb$database;";
            try
            {
                DataTable dt = dataBase.GetDataTable(sql);
                return dt != null && dt.Rows.Count > 0;
            }
            catch (Exception ex)
            {
                LogHelper.GetLogger().WriteTraceLog(ex); return false;
            }
        }

        #endregion

        private static bool ValidateSqliteConn(string dbPath)
        {
            // SQLite is checked only by whether the file exists; the file is never opened.
            return System.IO.File.Exists(dbPath);
        }

        #region ValidateConn 测试数据库链接是否成功！
        /// <summary>
        /// 测试数据库链接是否成功
        /// </summary>
        /// <param name="dbServer"></param>
        /// <param name="username"></param>
        /// <param name="userpsw"></param>
        /// <param name="dbName"></param>
        /// <returns></returns>
        public static bool ValidateConn(string dbServer, string username, string userpsw, string dbName)
        {
            // Uses a 10-second connect timeout and the SQL Server helper from GetDataBase; a blank
            // dbName falls back to master inside GetConnStr.
            IDataBase dataBase = DataFactory.GetDataBase(GetConnStr(dbServer, username, userpsw, dbName, 10));
            // sysobjects exists in every SQL Server database, so any reachable database returns a
            // row.
            string sql = "select top 1 * from sysobjects";
            try
            {
                DataTable dt = dataBase.GetDataTable(sql);
                return dt != null && dt.Rows.Count > 0;
            }
            catch (Exception ex)
            {
                LogHelper.GetLogger().WriteTraceLog(ex); return false;
            }
        }
        /// <summary>
        /// 测试数据库链接是否成功
        /// </summary>
        /// <param name="dbServer"></param>
        /// <param name="username"></param>
        /// <param name="userpsw"></param>
        /// <param name="dbName"></param>
        /// <returns></returns>
        public static bool ValidateConn(string dbServer, string username, string userpsw, string dbName, FactoryDBType dbType)
        {
            // Access and ODBC are not listed here, so they go through the SQL Server check; the
            // four-argument overload below does route them to their own checks.
            switch (dbType)
            {
                case FactoryDBType.MySql:
                    return ValidateMysqlConn(dbServer, username, userpsw, dbName);
                case FactoryDBType.Oracle:
                    return ValidateOraclConn(dbServer, username, userpsw);
                case FactoryDBType.FireBird:
                    return ValidateFireBirdConn(dbServer, username, userpsw, dbName);
                case FactoryDBType.Sqlite:
                    return ValidateSqliteConn(dbServer);
                case FactoryDBType.PostgreSQL:
                    return ValidatePGSQLConn(dbServer, username, userpsw, dbName);
                default:
                    return ValidateConn(dbServer, username, userpsw, dbName);
            }

        }

        /// <summary>
        /// No database name is passed in, so each engine gets a default: mysql, postgres or master,
        /// and an empty name for FireBird, which makes that check return true at once.
        /// </summary>
        public static bool ValidateConn(string dbServer, string username, string userpsw, FactoryDBType dbType)
        {
            switch (dbType)
            {
                case FactoryDBType.MySql:
                    //Mysql数据库默认数据
                    return ValidateMysqlConn(dbServer, username, userpsw, "mysql");
                case FactoryDBType.Oracle:
                    return ValidateOraclConn(dbServer, username, userpsw);
                case FactoryDBType.FireBird:
                    return ValidateFireBirdConn(dbServer, username, userpsw, "");
                case FactoryDBType.Sqlite:
                    return ValidateSqliteConn(dbServer);
                case FactoryDBType.Access:
                    return ValidateAccessConn(dbServer, userpsw);
                case FactoryDBType.ODBC:
                    return ValidateODBCConn(dbServer, username, userpsw);
                case FactoryDBType.PostgreSQL:
                    return ValidatePGSQLConn(dbServer, username, userpsw, "postgres");
                default:
                    return ValidateConn(dbServer, username, userpsw, "master");
            }
        }

        #endregion
    }
}
