/*
 * Wraps per-shop database access for the sync client. It reads each shop's connection strings and
 * settings through WebConfigHelper and decrypts them with a key derived from this namespace when
 * the shop's dbEncrypt flag is set. It writes them back into that shop's Web.config, encrypted the
 * same way. GetDB turns those settings into an IDataBase and attaches either a multi-database list
 * or a secondary database. Other helpers build connection strings through DataFactory, create SQL
 * Server or MySQL databases, test connections and read the SQL Server major version. GetDB, the
 * dbName-only ValidateConn and GetSqlServerVersion log their failures and return null, false or 0
 * instead of throwing.
 */
namespace RALDALIN.Client.Business.Sync.MyDBHelper
{
    using global::RALDALIN.Client.Business.Sync.Utils;
    using global::RALDALIN.Client.Infrastructure;
    using global::RALDALIN.Client.Infrastructure.DataBase;
    using global::RALDALIN.Client.Infrastructure.DataBase.Param;
    using global::RALDALIN.Client.Infrastructure.Extension;
    using global::RALDALIN.Client.Model;
    using System;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Web;

    public static class DataBaseHelper
    {
        /// <summary>
        /// Major-version thresholds compared against GetSqlServerVersion's result;
        /// checkSupportDBServerVersion uses the 2005 value as its minimum.
        /// </summary>
        public static float SqlServer2000VersionCode = 8f;
        public static float SqlServer2005VersionCode = 9f;
        public static float SqlServer2008VersionCode = 10f;

        public static bool checkSupportDBServerVersion(FactoryDBType dbtype, string dbServer, string dbUser, string dbPsw)
        {
            // Engine types whose enum value lies from MySql through 8 are accepted without
            // contacting the server. Everything else is treated as SQL Server and must report
            // major version 9 or higher. Because GetSqlServerVersion returns 0 on any failure, an
            // unreachable server counts as unsupported.
            if ((dbtype >= FactoryDBType.MySql) && ((int)dbtype <= 8))
            {
                return true;
            }
            if (GetSqlServerVersion(dbServer, dbUser, dbPsw) < SqlServer2005VersionCode)
            {
                return false;
            }
            return true;
        }

        public static bool ConnStrIsEncrypt(int shopId)
        {
            // The false argument is the fallback, so without a usable dbEncrypt setting, values
            // are stored and read as plain text.
            return WebConfigHelper.GetShopAppSettings(shopId.ToString(), "dbEncrypt").ToBoolean(false);
        }

        public static bool CreateDataBase(string connStr, string dbName)
        {
            IDataBase dataBase = GetDataBase(connStr);
            // The existence check runs first, so an existing database returns true without issuing
            // DDL; the script below repeats the check on the server side before creating.
            if (IsDBExist(dataBase, dbName))
            {
                return true;
            }
            // The name is escaped twice: quotes are doubled for the string literal and ']' is
            // doubled for the bracketed identifier. For a'b]c this gives name='a''b]c' and create
            // database [a'b]]c]. A null name is treated as empty.
            string strSql = string.Format("if not exists(select * From master.dbo.sysdatabases where name='{0}')\r\n                  begin\r\n                   create database [{1}];\r\n                  end", (dbName ?? "").Replace("'", "''"), (dbName ?? "").Replace("]", "]]"));
            dataBase.ExecSQL(strSql);
            return true;
        }

        public static bool CreateMySqlDataBase(string connStr, string dbName)
        {
            IDataBase dataBase = GetDataBase(connStr, "", FactoryDBType.MySql);
            // Backticks in the name are doubled so it stays one quoted identifier; IF NOT EXISTS
            // makes repeated calls harmless, and true is returned once ExecSQL returns.
            string strSql = "CREATE  DATABASE IF NOT EXISTS  `" + (dbName ?? "").Replace("`", "``") + "` CHARACTER SET utf8 COLLATE utf8_general_ci;";
            dataBase.ExecSQL(strSql);
            return true;
        }

        public static string EncodeDBConnStr(string connStr)
        {
            // Inverse of GetDecodeConnStr; both use getEncrypKey, so values written here can be
            // read back only while that key stays the same.
            return EncryptHelper.EncodeDES(connStr, getEncrypKey);
        }

        public static IDataBase GetDataBase(string conStr)
        {
            return DataFactory.CreateDataBase(conStr, "");
        }

        public static IDataBase GetDataBase(string conStr, string conStr_r, FactoryDBType dbType)
        {
            return GetDataBase(conStr, conStr_r, dbType, 0);
        }

        public static IDataBase GetDataBase(string conStr, string conStr_r, FactoryDBType dbType, int shopId)
        {
            return DataFactory.CreateDataBaseByShopId(conStr, conStr_r, dbType, shopId);
        }

        public static IDataBase GetDB(RaldalinConfig raldalinConfig)
        {
            try
            {
                // Any exception is logged and turned into null, so callers must check the result.
                return GetDataBase(GetDecodeConnStrByShopId(raldalinConfig.shopID));
            }
            catch (Exception ex)
            {
                ILog logger = LogHelper.GetLogger();
                logger.Caption = "=数据库连接不正确=";
                logger.Content.AppendNewLine(ex.Message);
                logger.WriteLog(LogType.Error);
                return null;
            }
        }

        public static IDataBase GetDB(string strShopID)
        {
            try
            {
                int shopId = strShopID.ToInt32IfNullOrEmpty(0);
                string conStr = GetDecodeConnStrByShopId(strShopID.ToInt32IfNull(0));
                // The engine type defaults to SQL Server when erpDBType does not convert to a
                // FactoryDBType; the second connection string SyncToolDB_r is passed along with
                // the main one.
                FactoryDBType enumValueIfNull = WebConfigHelper.GetappSettings(strShopID, "erpDBType").ToEnum<FactoryDBType>(FactoryDBType.SqlServer);
                string conStr_r = WebConfigHelper.GetConnectionString(strShopID, "SyncToolDB_r");
                IDataBase dataBase = GetDataBase(conStr, conStr_r, enumValueIfNull, shopId);
                // In multi-database mode the selected database comes from the multiDbId request
                // parameter when it is a positive number; otherwise the first entry with IsMaster
                // above zero is used.
                if (MultiHelper.IsOpenMultiByShopId(shopId))
                {
                    dataBase.MultiDbList = RaldalinMultiXMLHelper.Instance.GetMultiDBInfoList(shopId);
                    int? multiDbId = WebHelper.GetRequestParam("multiDbId").ToInt32();
                    if ((multiDbId != null) && (multiDbId > 0))
                    {
                        dataBase.MultiDb = dataBase.GetMultiDb(multiDbId.Value);
                    }
                    else
                    {
                        dataBase.MultiDb = dataBase.MultiDbList.FirstOrDefault<MultiDBInfo>(i => (i.IsMaster > 0));
                    }
                    // CurrentDbInfoId points to the master entry even when multiDbId selected
                    // another one. With no master in the list, Find yields null, the ID access
                    // throws, and the catch below returns null.
                    dataBase.CurrentDbInfoId = dataBase.MultiDbList.Find(i => (i.IsMaster > 0)).ID;
                }
                else
                {
                    // Without multi mode, an optional SyncToolDB2 connection becomes a secondary
                    // database with its own engine type from erpDBType2; if that string is empty,
                    // MultiDb is left unset.
                    string str4 = GetDecodeConn2StrByShopId(shopId);
                    if (!str4.IsNullOrEmpty())
                    {
                        enumValueIfNull = WebConfigHelper.GetappSettings(strShopID, "erpDBType2").ToEnum<FactoryDBType>(FactoryDBType.SqlServer);
                        IDataBase dataBase2 = GetDataBase(str4, conStr_r, enumValueIfNull, shopId);
                        dataBase.MultiDb = new MultiDBInfo
                        {
                            shopId = strShopID.ToInt(0, int.MinValue, int.MaxValue),
                            DB = dataBase2
                        };
                    }
                }
                return dataBase;
            }
            catch (Exception ex)
            {
                ILog logger = LogHelper.GetLogger();
                logger.Caption = "=数据库连接不正确=";
                logger.Content.AppendNewLine(ex.Message);
                logger.WriteLog(LogType.Error);
                return null;
            }
        }

        public static string GetConnStr(string dbServer, string username, string userpsw, FactoryDBType dbType)
        {
            return GetConnStr(dbServer, username, userpsw, "", dbType);
        }

        public static string GetConnStr(string dbServer, string username, string userpsw, string dbName, FactoryDBType dbType)
        {
            return DataFactory.GetConnStr(dbServer, username, userpsw, dbName, dbType);
        }

        /// <summary>
        /// Defaults target the master database with a 30-second timeout; ValidateConn and
        /// GetSqlServerVersion call this overload with shorter timeouts.
        /// </summary>
        public static string GetConnStr(string dbServer, string username, string userpsw, string dbName = "master", int timeOut = 30)
        {
            return DataFactory.GetConnStr(dbServer, username, userpsw, dbName, timeOut);
        }

        public static string GetDecodeConn2StrByShopId(int shopId)
        {
            string connectionString = WebConfigHelper.GetConnectionString(shopId.ToString(), "SyncToolDB2");
            // Decryption is applied only when the shop's dbEncrypt flag is on; otherwise the raw
            // configured value is returned.
            if (!ConnStrIsEncrypt(shopId))
            {
                return connectionString;
            }
            return GetDecodeConnStr(connectionString);
        }

        public static string GetDecodeConnStr(string connStr)
        {
            return EncryptHelper.DecodeDES(connStr, getEncrypKey);
        }

        public static string GetDecodeConnStrByShopId(int shopId)
        {
            string connectionString = WebConfigHelper.GetConnectionString(shopId.ToString());
            if (!ConnStrIsEncrypt(shopId))
            {
                return connectionString;
            }
            return GetDecodeConnStr(connectionString);
        }

        public static string GetDecodeStrByShopId(int shopId, string key)
        {
            // Same flag-driven decryption, applied to an arbitrary shop app setting instead of a
            // connection string.
            string shopAppSettings = WebConfigHelper.GetShopAppSettings(shopId.ToString(), key);
            if (ConnStrIsEncrypt(shopId))
            {
                shopAppSettings = GetDecodeConnStr(shopAppSettings);
            }
            return shopAppSettings;
        }

        public static string GetFullDbName(string shopID)
        {
            WebConfigHelper.GetConnectionString(shopID).ToLower();
            // Returns the prefix for qualifying table names on the shop's engine. With dbname
            // shop, SQL Server gives shop.dbo., MySQL gives shop., PostgreSQL and SqlLite give an
            // empty string, and any other type returns the bare dbname.
            FactoryDBType enumValueIfNull = WebConfigHelper.GetappSettings(shopID, "erpDBType").ToEnum<FactoryDBType>(FactoryDBType.SqlServer);
            string str2 = WebConfigHelper.GetappSettings(shopID, "dbname");
            switch (enumValueIfNull)
            {
                case FactoryDBType.MySql:
                    str2 = str2 + ".";
                    break;

                case FactoryDBType.PostgreSql:
                case FactoryDBType.SqlLite:
                    str2 = "";
                    break;

                case FactoryDBType.SqlServer:
                    str2 = str2 + ".dbo.";
                    break;
            }
            return str2;
        }

        public static bool IsDBExist(IDataBase db, string dbName)
        {
            bool flag;
            // Reads master.dbo.sysdatabases, so db must be a SQL Server connection that can see
            // master; any returned row means the name exists.
            string strSql = " select * from master.dbo.sysdatabases where name = '" + (dbName ?? "").Replace("'", "''") + "'";
            if (db.GetDataTable(strSql).Rows.Count == 0)
            {
                flag = false;
            }
            else
            {
                flag = true;
            }
            return flag;
        }

        public static void SetConnectionString(int shopId, string connStr)
        {
            // Encrypts with the same flag and key that GetDecodeConnStrByShopId uses, then writes
            // to the shop's own Web.config under App_Data/User/{shopId}. MapPath goes through
            // HttpContext.Current, so this works only during a web request.
            if (ConnStrIsEncrypt(shopId))
            {
                connStr = EncodeDBConnStr(connStr);
            }
            WebConfigHelper.SetConnectionString(HttpContext.Current.Server.MapPath("~/App_Data/User/" + shopId.ToString() + "/Web.config"), connStr);
        }

        public static void SetDecodeConn2StrByShopId(int shopId, string conStr)
        {
            if (ConnStrIsEncrypt(shopId))
            {
                conStr = EncodeDBConnStr(conStr);
            }
            // Stores under the SyncToolDB2 name that GetDecodeConn2StrByShopId reads back.
            WebConfigHelper.SetConnectionString(HttpContext.Current.Server.MapPath("~/App_Data/User/" + shopId.ToString() + "/Web.config"), conStr, "SyncToolDB2");
        }

        public static void SetEncodeStrByShopId(int shopId, string connStr, string key)
        {
            if (ConnStrIsEncrypt(shopId))
            {
                connStr = EncodeDBConnStr(connStr);
            }
            // Counterpart of GetDecodeStrByShopId, storing the value as an app setting under key.
            WebConfigHelper.SetAppSetting(HttpContext.Current.Server.MapPath("~/App_Data/User/" + shopId.ToString() + "/Web.config"), key, connStr);
        }

        public static bool ValidateConn(string dbServer, string username, string userpsw)
        {
            // Defaults the engine to SQL Server and delegates the check to DataFactory.
            return ValidateConn(dbServer, username, userpsw, FactoryDBType.SqlServer);
        }

        public static bool ValidateConn(string dbServer, string username, string userpsw, string dbName)
        {
            // Uses a 10-second timeout and succeeds only if sysobjects returns at least one row;
            // any exception is logged and reported as false.
            IDataBase dataBase = GetDataBase(GetConnStr(dbServer, username, userpsw, dbName, 10));
            string strSql = "select top 1 * from sysobjects";
            try
            {
                DataTable dataTable = dataBase.GetDataTable(strSql);
                return ((dataTable != null) && (dataTable.Rows.Count > 0));
            }
            catch (Exception ex)
            {
                LogHelper.GetLogger().WriteTraceLog(ex);
                return false;
            }
        }

        public static bool ValidateConn(string dbServer, string username, string userpsw, FactoryDBType dbType)
        {
            return DataFactory.ValidateConn(dbServer, username, userpsw, dbType);
        }

        public static bool ValidateConn(string dbServer, string username, string userpsw, string dbName, FactoryDBType dbType)
        {
            return DataFactory.ValidateConn(dbServer, username, userpsw, dbName, dbType);
        }

        private static bool ValidateSqliteConn(string dbPath)
        {
            return File.Exists(dbPath);
        }

        public static float GetSqlServerVersion(string dbServer, string username, string userpsw)
        {
            // Connects to master with a 5-second timeout, so a slow or missing server fails
            // quickly.
            IDataBase dataBase = GetDataBase(GetConnStr(dbServer, username, userpsw, "master", 5));
            string strSql = "SELECT SERVERPROPERTY('productversion')";
            try
            {
                DataTable dataTable = dataBase.GetDataTable(strSql);
                float num = 0f;
                if ((dataTable == null) || (dataTable.Rows.Count == 0))
                {
                    return num;
                }
                // Keeps only the major part of productversion: 10.50.1600.1 becomes 10. No rows,
                // or any exception including a parse failure, yields 0.
                return float.Parse(dataTable.Rows[0][0].ToString().Split(new char[] { '.' })[0]);
            }
            catch (Exception ex)
            {
                LogHelper.GetLogger().WriteTraceLog(ex);
                return 0f;
            }
        }

        public static string getEncrypKey
        {
            get
            {
                // Takes the MD5By32 hash of a string built around this class's namespace and uses
                // 24 characters starting at offset 5 as the key. Renaming the namespace changes
                // the key and makes values already encrypted in Web.config undecodable.
                return EncryptHelper.MD5By32("YOUR_KEY_SALT_PREFIX_" + typeof(DataBaseHelper).Namespace + "_YOUR_KEY_SALT_SUFFIX").Substring(5, 0x18);
            }
        }
    }
}
