/*
 * Prepares a shop's ERP database for sync. It runs bundled SQL scripts, then writes configuration
 * rows and local notice settings. SetDB is the entry point: it checks the connection and server
 * version, then runs the config, base, multi-account, WMS, extract and ERP-specific scripts in a
 * fixed order before saving the database name, the notice API keys and the SQLite mappings. Each
 * script is split on GO lines and run chunk by chunk; on a failure it either rethrows or logs,
 * depending on isSkipInitSqlError. The authority JSON passed to the constructor is parsed lazily,
 * and through isOnlyExtract and havaExtract it decides which scripts are skipped.
 */
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.SDK.HH;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace RALDALIN.Client.Business.Sync.MyDBHelper
{
    /// <summary>
    /// Holds one shop id and one authority JSON string for its lifetime. Callers see progress and
    /// connection failures only through ExecSqlEvent; script exceptions propagate out of SetDB
    /// unless skipping is configured.
    /// </summary>
    public class DBScriptInitHelper
    {
        /// <summary>
        /// Raised with a message and a success flag. Validation failures send false, and SetDB
        /// sends an empty message with true when it finishes. With no subscriber, every message is
        /// dropped.
        /// </summary>
        public event DBScriptHandler ExecSqlEvent;
        /// <summary>
        /// Cache behind the authory property. It stays null until the first read and is then
        /// reused, so a later change to authorityJSON is not picked up.
        /// </summary>
        private List<RaldalinExtConfig> _authory = null;
        public int shopId;
        private string authorityJSON;
        private string AppDataPath = "";
        /// <summary>
        /// Parses authorityJSON into keyword/value pairs on first access. Each JSON value is stored
        /// through ToString, so a JSON true becomes text that ToBoolean must recognise later.
        /// Callers check that authorityJSON is non-empty first and wrap access in try/catch,
        /// because the parse runs here.
        /// </summary>
        private List<RaldalinExtConfig> authory
        {
            get
            {
                if (_authory != null)
                {
                    return _authory;
                }
                _authory = new List<RaldalinExtConfig>();
                // Each dictionary entry becomes one config item, so the JSON object
                // {"isExtractOrder":true} yields a single item with KeyWord isExtractOrder.
                var authoryJSONJarry = authorityJSON.getJsonDicStr();
                foreach (var item in authoryJSONJarry)
                {
                    _authory.Add(new RaldalinExtConfig() {  KeyWord=item.Key, KeyValue=item.Value.ToString()});
                }
                return _authory;
            }
        }


        /// <summary>
        /// Case-insensitive file-name marker that isExecSqlFile uses to tell extract-only scripts
        /// from the rest.
        /// </summary>
        private string extractFile = "RALDALIN_Extract_";
        /// <summary>
        /// AppDataPath is read once here. Every script path in this class is built under it, so a
        /// change in configuration needs a new instance.
        /// </summary>
        public DBScriptInitHelper(int _shopId, string _authorityobj)
        {

            shopId = _shopId;
            authorityJSON = _authorityobj;
            AppDataPath= WebConfigHelper.GetAppDataConfigPath();
        }
        /// <summary>
        /// Convenience overload. It decodes the server, user and password stored for shopId, asks
        /// FactoryQCTDB for the database name, and runs the full initialisation as the master
        /// database.
        /// </summary>
        public void SetDB()
        {        
            var configPath = WebConfigHelper.GetWebConfigPath(shopId.ToString());
            var version = WebConfigHelper.GetAppSetting(configPath, "Version");
            var erpType = WebConfigHelper.GetAppSetting(configPath, "erptype");

            // Credentials are read per shop through DataBaseHelper, not passed in, so this
            // overload works only for a shop whose settings are already stored.
            var server = DataBaseHelper.GetDecodeStrByShopId(shopId, "dbserver");
            var userId = DataBaseHelper.GetDecodeStrByShopId(shopId, "dbUser");
            var password = DataBaseHelper.GetDecodeStrByShopId(shopId, "dbpsw");

            // The database name comes from FactoryQCTDB rather than from the shop's web config.
            var db = FactoryQCTDB.getDBName(shopId);
            SetDB(true, server, userId, password, db);


          
        }
        /// <summary>
        /// Full initialisation. isMasterDB decides whether the multi-account scripts and master
        /// record are written. A connection or version failure is reported through writeInfo with
        /// false and the method returns without throwing. Script failures throw unless
        /// isSkipInitSqlError is true.
        /// </summary>
        public void SetDB(bool isMasterDB, string dbServer, string dbUser, string dbpsw, string dbName)
        {
            var configPath = WebConfigHelper.GetWebConfigPath(shopId.ToString());
            var version = WebConfigHelper.GetAppSetting(configPath, "Version");
            var erpType = WebConfigHelper.GetAppSetting(configPath, "erptype");
            // Missing or unparsable settings fall back to false and SqlServer, so a shop with no
            // dialect setting is treated as SQL Server.
            var isSkipInitSqlError = WebConfigHelper.GetAppSetting(configPath, "isSkipInitSqlError").ToBoolean(false);
            var erpdbType = WebConfigHelper.GetAppSetting(configPath, "erpdbType").ToEnum(FactoryDBType.SqlServer);

            // Checks the server login before anything runs. No database name is passed here, so an
            // existing server with a missing database still passes this check.
            if (!DataBaseHelper.ValidateConn(dbServer, dbUser, dbpsw,erpdbType))
            {
                writeInfo("数据库连接错误！", false);
                return;
            }
            // Reported as a failure with an HTML line break in the message, so subscribers are
            // expected to render it as markup.
            if(!DataBaseHelper.checkSupportDBServerVersion(erpdbType,dbServer, dbUser, dbpsw))
            {
                writeInfo("当前的SqlServer数据库版本过低！<br/>请升级SqlServer数据库到SqlServer2008后重新配置.", false);
                return;
            }

           

            //中间层连接数据库
            writeInfo("初始化全程通对接数据关系库中...");
            // The server-level connection string (no database name) goes to FactoryQCTDB. The next
            // line builds the database-level handle that every later step uses.
            FactoryQCTDB.initDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbpsw, erpdbType), shopId);
            // myDb is the single handle shared by every later step. Parameters added with
            // AddInParam are attached to it just before each parameterised ExecSQL.
            var myDb = DataFactory.CreateDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbpsw,dbName, erpdbType), "", erpdbType);
            writeInfo("初始化数据基本信息中...");
            //初始化系统配置数据表结构
            initCfgTableSql(myDb, shopId, isSkipInitSqlError);
            //初始化基本信息
            initTableSql(myDb, shopId, isSkipInitSqlError);

            string appId = WebConfigHelper.GetAppSetting(configPath, "appid");
            string appSecret = WebConfigHelper.GetAppSetting(configPath, "appsercet");

            // Runs only for the master database with multi-account enabled for this version. The
            // multi tables must exist before the master record is saved, and that record must
            // exist before the XML snapshot is taken.
            if (isMasterDB && MultiHelper.IsOpenMulti(version))
            {
                //初始化多账套基本信息
                initMultiSql(myDb, shopId, erpType, version, isSkipInitSqlError);
                // The stored password is the AES-encrypted dbpsw, keyed with appSecret and appId.
                // addMasterRaldalinMultiDBInfo receives this ciphertext in its dbpsw parameter, not
                // the plain password.
                string appSecretEnStr = EncryptHelper.EncryptAES(dbpsw, appSecret, appId);
                //设置多账套的主账套
                addMasterRaldalinMultiDBInfo(myDb, shopId, dbServer, dbUser, appSecretEnStr, dbName, erpdbType);

                //初始化默认条件标识
                addDefaultRaldalinExtConfig(myDb, shopId);
                //保存多账套数据库配置数据为本地XML
                saveMultiXMLInfo(myDb, shopId);

            }

            // WMS and extract scripts run after the multi step and before the ERP-specific
            // scripts. Each of them checks the authority flags itself.
            initWMSSql(myDb, shopId, erpType, version, isSkipInitSqlError);
            //初始化抽数相关基础数据
            initExtractSql(myDb, shopId, erpType, version, isSkipInitSqlError);
            writeInfo("初始化数据版本信息中...");

            // ERP scripts run last among the SQL steps, so they can rely on every table created
            // above.
            initErpSql(myDb, shopId, erpType, version, isSkipInitSqlError);

            setDBName(myDb, dbName);

            setNoticeAPI(myDb, appId, appSecret);

            initSqlite(myDb, dbName, erpType);
            // Empty message with true marks completion for subscribers. It is not sent on the
            // early-return failure paths.
            writeInfo("", true);

        }


        /// <summary>
        /// 初始化默认情况下才会分开发货方式，追帐类型
        /// </summary>
        /// <param name="myDb"></param>
        /// <param name="shopId"></param>
        private void addDefaultRaldalinExtConfig(IDataBase myDb, int shopId)
        {
            RaldalinDal _dal = new RaldalinDal();
            // The null-conditional treats a missing config row the same as an empty value.
            var KeyValue = _dal.GetRaldalinExtConfig(myDb, shopId, EnumIdentification.IsMulti2Delivery.ToString())?.KeyValue;
            //如果是空值或者是0 则添加默认合并类型
            if (string.IsNullOrWhiteSpace(KeyValue) || KeyValue.ToEnum(EnumMultiBillSplitType.Unknown)==EnumMultiBillSplitType.Unknown )
            {
                RaldalinExtConfig model = new RaldalinExtConfig() { KeyWord = EnumIdentification.IsMulti2Delivery.ToString(), KeyValue = EnumMultiBillSplitType.splitType2.ToString(), KeyDesc = EnumHelper.GetMemberDescription<EnumIdentification>(EnumIdentification.IsMulti2Delivery), ShopId = shopId };
                // An existing value that parses to a known split type is left untouched, so
                // re-running initialisation keeps a previously chosen mode.
                _dal.SaveExtConfig(myDb, model);
            }
        }


        /// <summary>
        /// 保存多账套数据库配置数据为本地XML
        /// </summary>
        /// <param name="myDb"></param>
        /// <param name="shopId"></param>
        private void saveMultiXMLInfo(IDataBase myDb, int shopId)
        {
            RaldalinMultiDBInfoDal _dal = new RaldalinMultiDBInfoDal();
            // Reads only page 1 with a page size of 1000, so at most 1000 account rows reach the
            // local XML.
            BasePageRequest req = new BasePageRequest() { shopId = shopId, pageIndex = 1, pageSize = 1000 };
            var pageResult = _dal.GetRaldalinMultiDBInfoList(myDb, req);
            // Must run after addMasterRaldalinMultiDBInfo so the master row written just before is
            // included in the saved list.
            RaldalinMultiXMLHelper.Instance.SaveMultiDbList(shopId, pageResult.data);
        }

        /// <summary>
        /// 保存数据库名称
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dbName"></param>
        /// <returns></returns>
        private bool setDBName(IDataBase db, string dbName)
        {
            // Stored under the helper's own shopId; the DAL result is returned, but SetDB ignores
            // it.
            var sid = shopId;
            RaldalinDal _dal = new RaldalinDal();
            RaldalinExtConfig model = new RaldalinExtConfig() { KeyValue = dbName, KeyWord = "dbname", KeyDesc = "", ShopId = sid };
            return _dal.SaveExtConfig(db, model);
        }

        /// <summary>
        /// 保存消息推送API配置
        /// </summary>
        /// <param name="db"></param>
        /// <param name="appId"></param>
        /// <param name="appSecret"></param>
        private void setNoticeAPI(IDataBase db, string appId, string appSecret)
        {
            // Any of the three values blank skips the notice config entirely, leaving any earlier
            // rows in place.
            if (string.IsNullOrWhiteSpace(WebHelper.URL) || string.IsNullOrWhiteSpace(appId) || string.IsNullOrWhiteSpace(appSecret))
            {
                return;
            }
            var uri = new Uri(WebHelper.URL);
            var noticeUrl = string.Format("{0}://{1}:{2}/notice/v1", uri.Scheme, uri.Host, uri.Port);
            RaldalinDal _dal = new RaldalinDal();
            var list = new List<RaldalinExtConfig>();
            list.Add(new RaldalinExtConfig() { KeyValue = noticeUrl, KeyWord = "noticeAPIUrl", KeyDesc = "第三方对接全程通消息推送API地址", ShopId = 0 });
            // Needs appSecret to have at least 16 characters; shorter values make Substring throw.
            // The key is the first 16 characters, lower-cased, and the IV is appId lower-cased.
            list.Add(new RaldalinExtConfig() { KeyValue = appSecret.Substring(0, 16).ToLower(), KeyWord = "noticeKey", KeyDesc = "第三方对接全程通消息推送AES密钥", ShopId = 0 });
            list.Add(new RaldalinExtConfig() { KeyValue = appId.ToLower(), KeyWord = "noticeIV", KeyDesc = "第三方对接全程通消息推送AES向量", ShopId = 0 });
            // These three rows use ShopId 0 rather than this shop's id, so they are shared entries
            // and are overwritten by whichever shop initialises last.
            _dal.SaveExtConfig(db, list);
        }

        /// <summary>
        /// 初始化消息通知的本地配置
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dbName"></param>
        /// <param name="erpType"></param>
        /// <returns></returns>
        private bool initSqlite(IDataBase db, string dbName, string erpType)
        {
            var result = false;
            // Matches erpType exactly, so case matters, and any type not listed gets no local
            // notice setup.
            switch (erpType)
            {
                case "ixsaVanA8":
                case "ixsaVanV3":
                case "ixsaVanV1":
                    ixsaVanNoticeInit(db, dbName);
                    break;
                case "HH":
                case "HHErp":
                case "SymeVia":
                    hhNoticeInit(db, dbName);
                    break;
                case "GM":
                case "CM":
                    cmNoticeInit(db, dbName);
                    break;
            }
            // result is never assigned inside the switch, so the method returns false on every
            // path.
            return result;
        }

        private void ixsaVanNoticeInit(IDataBase db, string dbName)
        {
            // Records the shop id to database name mapping through the ixsaVan-specific SQLite
            // helper. No callback URL is written for these types.
            NoticeSQLiteHelper helper = new IxsaVanSQLiteHelper();
            helper.SaveNoticeShopIdDatabaseName(new HH_Notice_ShopId_DatabaseName() { ShopId = shopId, DatabaseName = dbName });
        }

        private void cmNoticeInit(IDataBase db, string dbName)
        {
            NoticeSQLiteHelper helper = new RENMETRALiteHelper();
            helper.SaveNoticeShopIdDatabaseName(new HH_Notice_ShopId_DatabaseName() { ShopId = shopId, DatabaseName = dbName });
            // Without a site URL, only the SQLite mapping is saved and the ERP table is not
            // touched.
            if (string.IsNullOrWhiteSpace(WebHelper.URL))
            {
                return;
            }
            var uri = new Uri(WebHelper.URL);
            var apiAddress = string.Format("{0}://{1}:{2}/notice/cm.ashx?s={3}", uri.Scheme, uri.Host, uri.Port, shopId);
            // A configured mq_api_url replaces the default callback with a queue endpoint that
            // lists every shop id. For example, shops 3 and 7 give
            // <mq_api_url>/gjp/cmerp/message/receive/3-7.
            var mqApiUrl = WebConfigHelper.GetSiteAppSetting("mq_api_url");
            if (!string.IsNullOrWhiteSpace(mqApiUrl))
            {
                var shops = getShopsStr(db);
                apiAddress = mqApiUrl + "/gjp/cmerp/message/receive/" + shops;
            }
            // Runs only when the target table exists. It deletes both push-URL rows and reinserts
            // them with the same address, so repeated runs leave exactly one row per subname.
            var sql = @"IF EXISTS ( SELECT * FROM sysobjects WHERE id = OBJECT_ID('T_Api_ApiSysSetting')) 
                            BEGIN
                                 delete FROM T_Api_ApiSysSetting where subname = 'BaseInfoPushUrl'
                                delete FROM T_Api_ApiSysSetting where subname = 'GoodsStocksPushUrl'
                                INSERT INTO T_Api_ApiSysSetting
                                SELECT 'BaseInfoPushUrl',@apiaddress,'' union all
                                SELECT 'GoodsStocksPushUrl',@apiaddress,''
                            END";
            // The parameter is bound on the shared db handle immediately before ExecSQL, which
            // consumes it for this statement.
            db.AddInParam("apiaddress", apiAddress);
            db.ExecSQL(sql);
        }

        /// <summary>
        /// 获取所有店铺ID，以-连接
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public string getShopsStr(IDataBase db)
        {
            // Reads every shop id in qctconfig, not only those on the current database's server.
            DataTable dt = db.GetDataTable("select shopId from qctconfig");
            var shopIds = new List<int>();
            foreach (DataRow row in dt.Rows)
            {
                // A null or unconvertible value becomes 0 and is kept in the list.
                shopIds.Add(row["shopId"].ToInt32IfNull(0));
            }
            // Ensures the current shop is included even before its qctconfig row exists.
            // Duplicates already in the table are not removed.
            if (!shopIds.Contains(shopId))
            {
                shopIds.Add(shopId);
            }
            // For example, rows 3 and 7 with shopId 9 give "3-7-9"; if 9 is already present the
            // result is "3-7-9" as read.
            return shopIds.ToJoinString('-');
        }

        private void hhNoticeInit(IDataBase db, string dbName)
        {
            // Same pattern as the CM variant, but it writes to syncdataset with an upsert instead
            // of the delete-and-insert.
            NoticeSQLiteHelper helper = new HHSQLiteHelper();
            helper.SaveNoticeShopIdDatabaseName(new HH_Notice_ShopId_DatabaseName() { ShopId = shopId, DatabaseName = dbName });
            if (string.IsNullOrWhiteSpace(WebHelper.URL))
            {
                return;
            }
            var uri = new Uri(WebHelper.URL);
            var apiAddress = string.Format("{0}://{1}:{2}/notice/hh.ashx?s={3}", uri.Scheme, uri.Host, uri.Port, shopId);
            var mqApiUrl = WebConfigHelper.GetSiteAppSetting("mq_api_url");
            if (!string.IsNullOrWhiteSpace(mqApiUrl))
            {
                var shops = getShopsStr(db);
                apiAddress = mqApiUrl + "/gjp/hherp/message/receive/" + shops;
            }
            // The upsert is keyed on protype, so one row per protype is kept. It runs only when
            // syncdataset exists as a user table.
            var sql = @"IF EXISTS ( SELECT * FROM sysobjects WHERE id = OBJECT_ID('syncdataset') AND OBJECTPROPERTY(id, 'IsUserTable') = 1 ) 
                            BEGIN
                                if not exists(select 1 from syncdataset where protype=@protype)
		                            insert into syncdataset(protype,apiaddress,addtime) select @protype,@apiaddress,@addtime
	                            else
		                            update syncdataset set protype=@protype,apiaddress=@apiaddress,addtime=@addtime where protype=@protype;
                            END";
            // The protype key is fixed, so every shop initialised on this database overwrites the
            // same row.
            db.AddInParam("protype", "km");
            db.AddInParam("apiaddress", apiAddress);
            // The timestamp is passed as formatted text using the project's ToDateTimeStr
            // extension.
            db.AddInParam("addtime", DateTime.Now.ToDateTimeStr(default(DateTime)));
            db.ExecSQL(sql);
        }

        /// <summary>
        /// 初始化系统配置数据表结构
        /// </summary>
        /// <param name="myDb"></param>
        /// <param name="sid"></param>
        /// <param name="isSkipInitSqlError"></param>
        /// <returns></returns>
        private bool initCfgTableSql(IDataBase myDb, int sid, bool isSkipInitSqlError)
        {
            // SQL Server and any dialect not listed fall back to the default table-cfg.sql.
            var sqlFile = Path.Combine(AppDataPath, "table-cfg.sql");
            var splitPattern = @"^\s*GO\s*$";
            // The dialect is read through GetappSettings by shop id, a different accessor from the
            // one SetDB uses for erpdbType.
            var dbType = WebConfigHelper.GetappSettings(sid.ToString(), "erpdbtype").ToEnum(FactoryDBType.SqlServer);
            switch (dbType)
            {
                case FactoryDBType.MySql:
                    sqlFile = Path.Combine(AppDataPath, "table-cfg-MySql.sql");
                    break;
                case FactoryDBType.SqlServer2000:
                    sqlFile = Path.Combine(AppDataPath, "table-cfg-SqlServer2000.sql");
                    break;
                case FactoryDBType.Oracle:
                    sqlFile = Path.Combine(AppDataPath, "table-cfg-oracle.sql");
                    break;
                case FactoryDBType.FireBird:
                    sqlFile = Path.Combine(AppDataPath, "table-cfg-FireBird.sql");
                    break;
                case FactoryDBType.Sqlite:
                    sqlFile = Path.Combine(AppDataPath, "table-cfg-Sqlite.sql");
                    break;
                case FactoryDBType.PostgreSQL:
                    sqlFile = Path.Combine(AppDataPath, "table-cfg-PostgreSQL.sql");
                    break;
            }
            // Splits on lines holding only GO, in any case and with surrounding whitespace. A line
            // such as "GO 5" does not split.
            var sqlArr = Regex.Split(FileHelper.GetString(sqlFile, true), splitPattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);
            // allCount includes blank chunks, so the progress total can exceed the number of
            // statements actually run.
            var allCount = sqlArr.Length;
            var index = 0;
            foreach (var sql in sqlArr)
            {
                index++;
                // Blank chunks are skipped but still advance index. For example, a file ending in
                // GO gives three chunks, where the third is empty: chunk 2 still sleeps because
                // index 2 is not 3, and no message is reported for 3.
                if (sql.Trim() != "")
                {
                    try
                    {
                        myDb.ExecSQL(sql);
                        // Pauses 5 ms between chunks, but not after the final chunk index.
                        if (index != allCount)
                        {
                            Thread.Sleep(5);
                        }
                        writeInfo(string.Format("初始化数据基础信息，子任务总数：{0},当前第{1}", allCount, index));
                    }
                    catch (Exception ex)
                    {
                        // With skipping off, the first failing chunk aborts this file and the rest
                        // of SetDB. With skipping on, the error is logged and the next chunk runs.
                        if (!isSkipInitSqlError)
                        {
                            throw ex;
                        }
                        writeLog(ex, "脚本初始化异常【SKIP ERROR】");
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 初始化基本信息
        /// </summary>
        /// <param name="myDb"></param>
        /// <param name="sid"></param>
        /// <param name="isSkipInitSqlError"></param>
        /// <returns></returns>
        private bool initTableSql(IDataBase myDb, int sid, bool isSkipInitSqlError)
        {
            // Extract-only shops skip the base tables entirely. That includes a non-empty
            // authority JSON with no enabled flags, which isOnlyExtract treats as extract-only.
            if (isOnlyExtract())
            {
                return true;
            }
            var sqlFile = Path.Combine(AppDataPath, "table.sql");
            var splitPattern = @"^\s*GO\s*$";
            var dbType = WebConfigHelper.GetappSettings(sid.ToString(), "erpdbtype").ToEnum(FactoryDBType.SqlServer);
            switch (dbType)
            {
                case FactoryDBType.MySql:
                    sqlFile = Path.Combine(AppDataPath, "table-MySql.sql");
                    break;
                case FactoryDBType.SqlServer2000:
                    sqlFile = Path.Combine(AppDataPath, "table-SqlServer2000.sql");
                    break;
                case FactoryDBType.Oracle:
                    sqlFile = Path.Combine(AppDataPath, "table-oracle.sql");
                    break;
                case FactoryDBType.FireBird:
                    sqlFile = Path.Combine(AppDataPath, "table-FireBird.sql");
                    break;
                case FactoryDBType.Sqlite:
                    sqlFile = Path.Combine(AppDataPath, "table-Sqlite.sql");
                    break;
                case FactoryDBType.PostgreSQL:
                    sqlFile = Path.Combine(AppDataPath, "table-PostgreSQL.sql");
                    break;
            }
            // Same split-and-run loop as initCfgTableSql, with the same progress and error rules.
            var sqlArr = Regex.Split(FileHelper.GetString(sqlFile, true), splitPattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);
            var allCount = sqlArr.Length;
            var index = 0;
            foreach (var sql in sqlArr)
            {
                index++;
                if (sql.Trim() != "")
                {
                    try
                    {
                        myDb.ExecSQL(sql);
                        if (index != allCount)
                        {
                            Thread.Sleep(5);
                        }
                        writeInfo(string.Format("初始化数据基础信息，子任务总数：{0},当前第{1}", allCount, index));
                    }
                    catch (Exception ex)
                    {
                        if (!isSkipInitSqlError)
                        {
                            throw ex;
                        }
                        writeLog(ex, "脚本初始化异常【SKIP ERROR】");
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 初始化多账套基本信息
        /// </summary>
        /// <param name="myDb"></param>
        /// <param name="sid"></param>
        /// <param name="erpType"></param>
        /// <param name="versionCode"></param>
        /// <param name="isSkipInitSqlError"></param>
        /// <returns></returns>
        private bool initMultiSql(IDataBase myDb, int sid, string erpType, string versionCode, bool isSkipInitSqlError)
        {
            // Repeats the caller's multi-account check, so the method is also a no-op when called
            // directly for a version without multi-account.
            if (!MultiHelper.IsOpenMulti(versionCode))
            {
                return true;
            }
            writeInfo("初始化多账套数据基本信息中...");
            var sqlFile = Path.Combine(AppDataPath, "table-Multi.sql");
            var splitPattern = @"^\s*GO\s*$";
            // Only MySql has its own multi script; every other dialect, Oracle and PostgreSQL
            // included, runs table-Multi.sql.
            if (WebConfigHelper.GetappSettings(sid.ToString(), "erpdbtype").ToEnum(FactoryDBType.SqlServer) == FactoryDBType.MySql)
            {
                sqlFile = Path.Combine(AppDataPath, "table-Multi-MySql.sql");
            }
            var sqlArr = Regex.Split(FileHelper.GetString(sqlFile, true), splitPattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);
            var allCount = sqlArr.Length;
            var index = 0;
            foreach (var sql in sqlArr)
            {
                index++;
                if (sql.Trim() != "")
                {
                    try
                    {
                        myDb.ExecSQL(sql);
                        if (index != allCount)
                        {
                            Thread.Sleep(5);
                        }
                        writeInfo(string.Format("初始化多账套数据基础信息，子任务总数：{0},当前第{1}", allCount, index));
                    }
                    catch (Exception ex)
                    {
                        if (!isSkipInitSqlError)
                        {
                            throw ex;
                        }
                        writeLog(ex, "脚本初始化异常【SKIP ERROR】");
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 初始化抽数相关基础数据
        /// </summary>
        /// <param name="myDb"></param>
        /// <param name="sid"></param>
        /// <param name="erpType"></param>
        /// <param name="versionCode"></param>
        /// <param name="isSkipInitSqlError"></param>
        /// <returns></returns>
        private bool initExtractSql(IDataBase myDb, int sid, string erpType, string versionCode, bool isSkipInitSqlError)
        {
            // Runs only when havaExtract is true; an empty authority JSON counts as needing
            // extract.
            if (!havaExtract())
            {
                return true;
            }
            writeInfo("初始化基本信息2中...");
            var sqlFile = Path.Combine(AppDataPath, "table-Extract.sql");
            var splitPattern = @"^\s*GO\s*$";
            var dbType = WebConfigHelper.GetappSettings(sid.ToString(), "erpdbtype").ToEnum(FactoryDBType.SqlServer);
            // Only MySql, Oracle and Sqlite have their own extract scripts; the rest use
            // table-Extract.sql.
            switch (dbType)
            {
                case FactoryDBType.MySql:
                    sqlFile = Path.Combine(AppDataPath, "table-Extract-MySql.sql");
                    break;
                case FactoryDBType.Oracle:
                    sqlFile = Path.Combine(AppDataPath, "table-Extract-Oracle.sql");
                    break;
                case FactoryDBType.Sqlite:
                    sqlFile = Path.Combine(AppDataPath, "table-Extract-Sqlite.sql");
                    break;
            }
            var sqlArr = Regex.Split(FileHelper.GetString(sqlFile, true), splitPattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);
            var allCount = sqlArr.Length;
            var index = 0;
            foreach (var sql in sqlArr)
            {
                index++;
                if (sql.Trim() != "")
                {
                    try
                    {
                        myDb.ExecSQL(sql);
                        if (index != allCount)
                        {
                            Thread.Sleep(5);
                        }
                        writeInfo(string.Format("初始化抽数基础信息，子任务总数：{0},当前第{1}", allCount, index));
                    }
                    catch (Exception ex)
                    {
                        if (!isSkipInitSqlError)
                        {
                            throw ex;
                        }
                        writeLog(ex, "脚本初始化异常【SKIP ERROR】");
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 初始化仓储相关基础数据
        /// </summary>
        /// <param name="myDb"></param>
        /// <param name="sid"></param>
        /// <param name="erpType"></param>
        /// <param name="versionCode"></param>
        /// <param name="isSkipInitSqlError"></param>
        /// <returns></returns>
        private bool initWMSSql(IDataBase myDb, int sid, string erpType, string versionCode, bool isSkipInitSqlError)
        {
            // Skipped for extract-only shops, under the same rule as initTableSql.
            if (isOnlyExtract())
            {
                return true;
            }
            writeInfo("初始化基本信息3中...");
            var sqlFile = Path.Combine(AppDataPath, "table-wms.sql");
            var splitPattern = @"^\s*GO\s*$";
            var dbType = WebConfigHelper.GetappSettings(sid.ToString(), "erpdbtype").ToEnum(FactoryDBType.SqlServer);
            // Only MySql and PostgreSQL have their own WMS scripts; the rest use table-wms.sql.
            switch (dbType)
            {
                case FactoryDBType.MySql:
                    sqlFile = Path.Combine(AppDataPath, "table-wms-MySql.sql");
                    break;
                case FactoryDBType.PostgreSQL:
                    sqlFile = Path.Combine(AppDataPath, "table-wms-PostgreSQL.sql");
                    break;
            }
            var sqlArr = Regex.Split(FileHelper.GetString(sqlFile, true), splitPattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);
            var allCount = sqlArr.Length;
            var index = 0;
            foreach (var sql in sqlArr)
            {
                index++;
                if (sql.Trim() != "")
                {
                    try
                    {
                        myDb.ExecSQL(sql);
                        if (index != allCount)
                        {
                            Thread.Sleep(5);
                        }
                        writeInfo(string.Format("初始化多账套数据基础信息，子任务总数：{0},当前第{1}", allCount, index));
                    }
                    catch (Exception ex)
                    {
                        if (!isSkipInitSqlError)
                        {
                            throw ex;
                        }
                        writeLog(ex, "脚本初始化异常【SKIP ERROR】");
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 设置多账套的主账套
        /// </summary>
        /// <param name="myDb"></param>
        /// <param name="shopId"></param>
        /// <param name="dbServer"></param>
        /// <param name="dbUser"></param>
        /// <param name="dbpsw"></param>
        /// <param name="dbName"></param>
        /// <param name="erpdbType"></param>
        /// <returns></returns>
        private bool addMasterRaldalinMultiDBInfo(IDataBase myDb, int shopId, string dbServer, string dbUser, string dbpsw, string dbName, FactoryDBType erpdbType)
        {
            RaldalinMultiDBInfoDal _dal = new RaldalinMultiDBInfoDal();
            // Looks up an existing row for the same shop, server and database name. Its ID is
            // carried into the model, and is null when no row exists.
            var oldModel = _dal.GetRaldalinMultiDBInfo(myDb, shopId, dbServer, dbName);
            // dbpsw here holds the encrypted text built by SetDB. The port is fixed at 3306 for
            // MySql and 1433 for every other dialect, whatever the server actually uses.
            RaldalinMultiDBInfo model = new RaldalinMultiDBInfo()
            {
                ID = oldModel?.ID,
                shopId = shopId,
                dbServer = dbServer,
                dbUser = dbUser,
                dbPsw = dbpsw,
                dbName = dbName,
                dbShowName = "主账套",
                dbType = erpdbType.ToString(),
                IsMaster = 1,
                port = erpdbType == FactoryDBType.MySql ? 3306 : 1433
            };
            // The save result is returned, but SetDB does not check it.
            return _dal.SaveRaldalinMultiDBInfo(myDb, model);
        }


        /// <summary>
        /// 执行SQL
        /// </summary>
        /// <param name="myDb"></param>
        /// <param name="shopId"></param>
        /// <param name="erpType"></param>
        /// <param name="versionCode"></param>
        /// <param name="isSkipInitSqlError"></param>
        /// <returns></returns>
        private bool initErpSql(IDataBase myDb, int shopId, string erpType, string versionCode, bool isSkipInitSqlError)
        {
            //特殊处理A8
            switch (erpType)
            {
                // Aliases collapse to one script family. For example, HHErp, SYREREX, YZKD and
                // SymeVia all load HH.sql and the InitSql/HH folders.
                case "ixsaVanA8":
                case "ixsaVanV3":
                case "ixsaVanV1":
                    erpType = "ixsaVan";
                    break;
                case "SYREREX":
                case "HHErp":
                case "YZKD":
                case "SymeVia":
                    erpType = "HH";
                    break;
                case "GMPRO":
                    erpType = "GM";
                    break;
            }
            //通用SQLSERVER ERP对接数据配置脚本 适合于2008及以上的版本
            //特殊的ERP 则再通过版本数据进行细分
            if (versionCode == "A8.Base" || versionCode == "V3.V395")
            {
                // These two version codes override the family chosen above, whatever the ERP type,
                // and select ixsaVan95 scripts and folders.
                erpType = "ixsaVan95";
            }


            // The base script <erpType>.sql is always read. It is not filtered by isExecSqlFile,
            // so it runs even for extract-only shops.
            var sqlCtx = FileHelper.GetString(Path.Combine(AppDataPath, erpType + ".sql"), true);
            ExecSql(myDb, sqlCtx, "初始化系列特性数据任务1", isSkipInitSqlError);
            // Common scripts run before the version scripts, so the version scripts can rely on
            // what they create.
            initErpCommonProcSql(myDb, erpType, isSkipInitSqlError);
            // For example, erpType HH with version code X.Y runs InitSql/HH/default and then
            // InitSql/HH/Y.
            initErpVersionProcSql(myDb, erpType, versionCode, isSkipInitSqlError);

            return true;
        }

        private bool initErpCommonProcSql(IDataBase myDb, string erpType, bool isSkipInitSqlError)
        {
            // A missing folder is not an error: the step returns true and nothing runs.
            var erpcommonInitSql = Path.Combine(AppDataPath, "InitSql", erpType);
            if (!Directory.Exists(erpcommonInitSql))
            {
                return true;
            }
            // GetFiles reads only the top level here, so the default and version subfolders are
            // left to initErpVersionProcSql. The file order follows whatever the file system
            // returns.
            var versionInitSqlFiles = Directory.GetFiles(erpcommonInitSql, "*.sql");
            for (int i = 0, max = versionInitSqlFiles.Count(); i < max; i++)
            {
                if (isExecSqlFile(versionInitSqlFiles[i]))
                {
                    var sqlCtx = FileHelper.GetString(versionInitSqlFiles[i], true);
                    // The task number counts files skipped by the filter, so the numbers shown can
                    // have gaps.
                    ExecSql(myDb, sqlCtx, "初始化版本特性数据任务" + (i + 1).ToString(), isSkipInitSqlError);
                }
            }

            return true;
        }

        private bool initErpVersionProcSql(IDataBase myDb, string erpType, string versionCode, bool isSkipInitSqlError)
        {
            // Takes the segment after the first dot; "A8.Base" gives "Base" and "V3.V395.1" gives
            // "V395". A code without a dot makes the index throw.
            var version = versionCode.Split('.')[1];

            //默认执行init\${erp}\default下的脚本
            var erpVersionInitDefaultSql = Path.Combine(AppDataPath, "InitSql", erpType, "default");
            // The default folder always runs before the version-specific folder, so version
            // scripts can override what default created.
            if (Directory.Exists(erpVersionInitDefaultSql))
            {
                execSqlFile(myDb, isSkipInitSqlError, version, erpVersionInitDefaultSql);
            }
            //其次特殊的特性需要针对具体版本特殊处理
            var erpVersionInitSql = Path.Combine(AppDataPath, "InitSql", erpType, version);
            // The folder name must equal the version segment exactly.
            if (Directory.Exists(erpVersionInitSql))
            {
                execSqlFile(myDb, isSkipInitSqlError, version, erpVersionInitSql);
            }

            return true;
        }

        /// <summary>
        /// Runs every top-level .sql file in the folder that passes isExecSqlFile, each split on GO
        /// lines through ExecSql.
        /// </summary>
        private void execSqlFile(IDataBase myDb, bool isSkipInitSqlError, string version, string path)
        {
            var versionInitSqlFiles = Directory.GetFiles(path, "*.sql");
            for (int i = 0, max = versionInitSqlFiles.Count(); i < max; i++)
            {
                if (isExecSqlFile(versionInitSqlFiles[i]))
                {
                    var sqlCtx = FileHelper.GetString(versionInitSqlFiles[i], true);
                    ExecSql(myDb, sqlCtx, "初始化版本【" + version + "】特性数据任务" + (i + 1).ToString(), isSkipInitSqlError);
                }
            }
        }

        private bool ExecSql(IDataBase myDb, string sqlCtx, string title, bool isSkipInitSqlError)
        {
            // Uses the same GO splitting as the table loops, but without the 5 ms pause between
            // chunks.
            var sqlArr = GetSplitSql(sqlCtx);
            var allCount = sqlArr.Length;
            // Counts only successful chunks, starting at 1, while allCount includes blank and
            // failed chunks. For example, 4 chunks with one blank report 1 to 3 of 4.
            var title1 = 1;
            foreach (var sql in sqlArr)
            {
                if (sql.Trim() != "")
                {
                    try
                    {
                        myDb.ExecSQL(sql);
                        writeInfo(string.Format("{0}，子任务总数：{1},当前第{2}", title, allCount, title1));
                        title1++;
                    }
                    catch (Exception ex)
                    {
                        // Follows the same skip-or-rethrow rule as the table loops; with skipping
                        // on, a failed chunk does not advance the counter.
                        if (!isSkipInitSqlError)
                        {
                            throw ex;
                        }
                        writeLog(ex, "脚本初始化异常【SKIP ERROR】");
                    }
                }
            }
            return true;
        }
        private string[] GetSplitSql(string sqlCtx)
        {
            // Multiline makes ^ and $ match at each line, so GO is recognised only on its own
            // line; IgnoreCase also accepts go or Go.
            return Regex.Split(sqlCtx, @"^\s*GO\s*$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
        }

        /// <summary>
        /// Synchronous: subscribers run on the caller's thread, between script chunks.
        /// </summary>
        public void writeInfo(string msg, bool isSuccess)
        {
            // The null check lets the helper run with no listener attached.
            if (ExecSqlEvent != null)
            {

                ExecSqlEvent.Invoke(msg, isSuccess);
            }
        }
        public void writeInfo(string msg)
        {
            writeInfo(msg, true);
        }
        /// <summary>
        /// The lock on this instance keeps setting Caption and writing the log together for calls
        /// made through this helper.
        /// </summary>
        public void writeLog(Exception ex, string desc)
        {
            lock (this)
            {
                var log = LogHelper.GetLogger();
                log.Caption = desc;
                log.WriteTraceLog(ex);
                log.WriteLog(LogType.Exception);
            }
        }

        /// <summary>
        /// 是否加了仅仅抽数的标识
        /// </summary>
        /// <returns></returns>
        public bool isOnlyExtract()
        {

            try
            {
                // No authority JSON means not extract-only, so the full table scripts run.
                if (string.IsNullOrEmpty(authorityJSON) || authory == null)
                {
                    return false;
                }
                // Only enabled flags count; a keyword whose value does not read as true is
                // ignored.
                var list = authory.FindAll(x => x.KeyValue.ToBoolean(false));
                // Starts as true, so a JSON with no enabled flags yields true and the base and WMS
                // scripts are skipped.
                var isOnlyExtract = true;
                //如果开通的所有模块都是仅仅抽数，则表示仅仅抽数
                foreach (var item in list)
                {
                    // For example, enabled isExtractOrder and isExtractStock give true; adding any
                    // other enabled keyword gives false. Keyword comparison ignores case.
                    if (item.KeyWord.ToLower() != "isExtractOrder".ToLower() && item.KeyWord.ToLower() != "isExtractStock".ToLower())
                    {
                        isOnlyExtract = false;
                    }
                }

                return isOnlyExtract;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// This filters script files by name. A file whose name contains "RALDALIN_Extract_" (any
        /// case) runs only when extract is needed. Any other file is skipped when the shop is
        /// extract-only.
        /// </summary>
        public bool isExecSqlFile(string filePath)
        {
            // The marker can appear anywhere in the file name, in any case.
            var isExtractFile = Path.GetFileName(filePath).ToLower().Contains(extractFile.ToLower());
            if (isOnlyExtract() && !isExtractFile)
            {
                return false;
            }

            // A JSON with no enabled flags makes isOnlyExtract true and havaExtract false, so
            // every file is rejected: non-extract files fail the first check and extract files
            // fail this one.
            if (!havaExtract() && isExtractFile)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 是否需要抽数
        /// </summary>
        /// <returns></returns>
        public bool havaExtract()
        {
            try
            {
                // No authority JSON means extract is assumed, so the extract scripts and files
                // run.
                if (string.IsNullOrEmpty(authorityJSON) || authory == null)
                {
                    return true;
                }
                // True when at least one of the two extract keywords is enabled. For example, a
                // JSON that enables only isExtractStock gives true, and one that enables only
                // other keywords gives false.
                return authory.FindAll(x => x.KeyValue.ToBoolean(false) && (x.KeyWord.ToLower() == "isExtractOrder".ToLower() || x.KeyWord.ToLower() == "isExtractStock".ToLower())).Any();

            }
            catch
            {
                // A parse or lookup failure falls back to running extract, the opposite of
                // isOnlyExtract, which returns false on failure.
                return true;
            }
        }
    }
}
