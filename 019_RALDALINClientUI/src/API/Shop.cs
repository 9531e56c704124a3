/*
 * Manages a shop's ERP connection settings. Config checks the requested ERP type and version
 * against the supported list, decodes and tests the database credentials, then writes them into a
 * per-shop Web.config copied from the site's own and into encoded per-shop storage.
 * GetErpConnectInfo and GetSupportErp read those settings back; the former returns them
 * AES-encrypted with the caller's appsercet and appId. Delete removes the shop's settings
 * directory. Every method keys on this.shop.ID, so the read methods only see ERP settings after
 * Config has written the per-shop Web.config.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Business.Sync.ERP;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using System.Web;

namespace RALDALIN.Client.UI.API
{
    /// <summary>
    /// API handler for the per-shop ERP settings kept under ~/App_Data/User/{shopId}.
    /// </summary>
    public class Shop : APIBase
    {

        /// <summary>
        /// 设置本地配置。保存QCT连接账号信息到本地
        /// </summary>
        /// <returns></returns>
        public object Config()
        {
            string data = WebHelper.GetRequestParam("data");
            if (string.IsNullOrEmpty(data))
            {
                throw new ApiException("请提供API接入参数");
            }
            ShopConfigParam param = data.ParseFormJson<ShopConfigParam>();
            if (param == null)
            {
                throw new ApiException("输入参数格式错误");
            }
            string erpType = param.ErpType;
            // The type is trimmed before matching, but the version below must equal a versionCode
            // of that type exactly.
            SupportErp erpInfo = SuppportErpHelper.SuppportErp.Find(x => x.erpType == erpType.Trim());
            if (erpInfo == null)
            {
                throw new ApiException("传入的erp类型有误！");
            }
            string Version = param.erpVersion;
            SupportErpVersion erpVersionInfo = erpInfo.version.Find(x => x.versionCode == Version);
            if (erpVersionInfo == null)
            {
                throw new ApiException("不支持该Erp！");
            }
            // MYSQL is passed to ToEnum as the fallback database type for this ERP.
            FactoryDBType erpDBType = erpInfo.erpDBType.ToEnum<FactoryDBType>(FactoryDBType.MYSQL);

            IConfig configVersion = SyncFactory.GetConfigByVersion(param.erpVersion);

            DBServerInfo dbInfo;
            // In the Json encoding, DBAddr is AES-CBC ciphertext keyed with the caller's appsercet
            // and appId and holds a JSON host description. Any decrypt or parse exception sets
            // dbInfo to null, which is reported below as bad connection info.
            if (param.EncodeType.ToEnum(EShopConfigDBAddrEncodeType.Default) == EShopConfigDBAddrEncodeType.Json)
            {
                try {
                    var apiLogDbInfo = EncryptHelper.DecryptAES(param.DBAddr, User.appsercet, User.appId, CipherMode.CBC)
                        .ParseFormJson<EcshopAutoConfigApiLogDBInfoDbInfo>();
                    dbInfo = new DBServerInfo {
                        DBType = FactoryDBType.MYSQL.ToString(),
                        DBName = apiLogDbInfo.DbName,
                        DBServer = apiLogDbInfo.OuterAddress,
                        DBUser = apiLogDbInfo.DbUser,
                        DBPsw = apiLogDbInfo.Password,
                        Port = apiLogDbInfo.OuterPort
                    };
                } catch (Exception e) {
                    dbInfo = null;
                }
            }
            else
            {
                // Other encodings are decoded by the configuration object for the requested ERP
                // version.
                dbInfo = configVersion.GetDBInfoByEncodeStr(param.DBAddr);
            }
            
            if (dbInfo == null)
            {
                throw new ApiException("传入错误的ERP数据库连接信息");
            }
            // The database name always comes from param.DBName, replacing whatever the decoded
            // address held.
            dbInfo.DBName = param.DBName;
            string dbServer = dbInfo.DBServer;
            string dbUser = dbInfo.DBUser;
            string dbPsw = dbInfo.DBPsw;
            string dbName = dbInfo.DBName;
            // The connection is tested before anything is written, so a failed test leaves the
            // shop's stored settings as they were.
            if (!DataBaseHelper.ValidateConn(dbServer, dbUser, dbPsw,  dbName, erpDBType))
            {
                throw new ApiException("数据库连接错误！请联系账套提供方");
            }
            string shopWebConfigPath = HttpContext.Current.Server.MapPath("~/App_Data/User/" + this.shop.ID + "/Web.config");
            var basePath = HttpContext.Current.Server.MapPath("~/App_Data/User/");
            int dirCount = FileHelper.GetDirectoryCount(basePath);
            string defaultWebConfig = HttpContext.Current.Server.MapPath("~/Web.config");
            // The first Config for a shop seeds its Web.config from the site's Web.config; later
            // calls only overwrite the keys below.
            if (!File.Exists(shopWebConfigPath))
                FileHelper.CopyTo(defaultWebConfig, shopWebConfigPath);
            WebConfigHelper.SetAppSetting(shopWebConfigPath, "sid", this.shop.ID.ToString());
            WebConfigHelper.SetAppSetting(shopWebConfigPath, "uid", this.shop.UserID.ToString());
            WebConfigHelper.SetAppSetting(shopWebConfigPath, "appid", User.appId);
            WebConfigHelper.SetAppSetting(shopWebConfigPath, "appsercet", User.appsercet);
            WebConfigHelper.SetAppSetting(shopWebConfigPath, "erptype", erpType);
            WebConfigHelper.SetAppSetting(shopWebConfigPath, "erpdbtype", erpDBType.ToString());
            // Server, user and password go through SetEncodeStrByShopId; the database name is kept
            // as a plain app setting.
            DataBaseHelper.SetEncodeStrByShopId(this.shop.ID, dbServer, "dbserver");
            DataBaseHelper.SetEncodeStrByShopId(this.shop.ID, dbUser, "dbuser");
            DataBaseHelper.SetEncodeStrByShopId(this.shop.ID, dbPsw, "dbpsw");

            WebConfigHelper.SetAppSetting(shopWebConfigPath, "Version", erpVersionInfo.versionCode);
            WebConfigHelper.SetAppSetting(shopWebConfigPath, "VersionName", erpVersionInfo.versionName);
            WebConfigHelper.SetAppSetting(shopWebConfigPath, "erptype", erpInfo.erpType);
            WebConfigHelper.SetAppSetting(shopWebConfigPath, "erpdbtype", erpDBType.ToString());
            WebConfigHelper.SetAppSetting(shopWebConfigPath, "dbname", dbName);
            string conn = DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw,  dbName, erpDBType);
            // The connection string is rebuilt from the tested values and stored for the shop.
            DataBaseHelper.SetConnectionString(this.shop.ID, conn);

            return "配置成功";
        }


        /// <summary>
        /// 删除店铺配置信息
        /// </summary>
        /// <returns></returns>
        public object Delete()
        {
            string data = WebHelper.GetRequestParam("data");
            if (string.IsNullOrEmpty(data))
            {
                throw new ApiException("请提供API接入参数");
            }
            ShopDeleteParam param = data.ParseFormJson<ShopDeleteParam>();
            // param.ShopId is only checked to be positive; the directory removed is the one for
            // this.shop.ID.
            if (param == null||param.ShopId<=0)
            {
                throw new ApiException("输入参数格式错误");
            }
            string dir = HttpContext.Current.Server.MapPath(string.Format("~/App_Data/User/{0}", this.shop.ID));

            if (Directory.Exists(dir))
            {
                // Recursive delete removes the Web.config and everything else stored for the shop;
                // when the directory is absent, success is still returned.
                Directory.Delete(dir, true);
            }
            return "卸载成功";
        }

        public object GetErpConnectInfo()
        {
            string shopWebConfigPath = System.Web.HttpContext.Current.Server.MapPath("~/App_Data/User/" + this.shop.ID + "/Web.config");
            if (!System.IO.File.Exists(shopWebConfigPath))
            {
                // Unlike GetSupportErp, this method throws when the shop has never been
                // configured.
                throw new ApiException(string.Format("{0}不存在", shop.ID));
            }
            string erpdbtype = WebConfigHelper.GetAppSetting(shopWebConfigPath, "erpdbtype");
            string erpdbtype2 = WebConfigHelper.GetAppSetting(shopWebConfigPath, "erpDBType2");

            string erpconn = DataBaseHelper.GetDecodeStrByShopId(this.shop.ID, "dbUser");

            var erptype = WebConfigHelper.GetAppSetting(shopWebConfigPath, "erptype");
            var Version = WebConfigHelper.GetAppSetting(shopWebConfigPath, "Version");
            var VersionName = WebConfigHelper.GetAppSetting(shopWebConfigPath, "VersionName");
            var dbServer = DataBaseHelper.GetDecodeStrByShopId(this.shop.ID, "dbServer");

            //多数据库连接信息
            string dbConn2Str = string.Empty;
            if (!string.IsNullOrEmpty(erpdbtype2)) {
                dbConn2Str = DataBaseHelper.GetDecodeConn2StrByShopId(this.shop.ID);
            }
            // When a second database type is set and its decoded connection text is non-empty,
            // that text is returned as dbUser in place of the stored user.
            var dbUser = dbConn2Str != "" ? dbConn2Str : erpconn;
            var dbPsw = DataBaseHelper.GetDecodeStrByShopId(shop.ID, "dbPsw");
            var dbname = RALDALIN.Client.Infrastructure.WebConfigHelper.GetAppSetting(shopWebConfigPath, "dbname");

            // Reports both database types when a second is set, so "X" and "Y" give "X + Y".
            var erpdbtypestr = string.IsNullOrEmpty(erpdbtype2) ? erpdbtype : erpdbtype + " + "+erpdbtype2;

            //增加服务版本
            IDataBase raldalinIdb = DataBaseHelper.GetDB(this.shop.ID.ToString());
            string enabledServiceVersion = "";
            // Any failure reading the extended config leaves enabledServiceVersion as ""; a
            // missing ENABLED_SERVICE_VERSION entry also gives "".
            try {
                List<RaldalinExtConfig> lstRaldalinExtConfigInfo = FactoryQCTDB.GetRaldalinDal(this.shop.ID).GetRaldalinExtConfigList(raldalinIdb, this.shop.ID);
                if (lstRaldalinExtConfigInfo != null && lstRaldalinExtConfigInfo.Count > 0)
                {
                    enabledServiceVersion = lstRaldalinExtConfigInfo.Where(p => p.KeyWord == EnumIdentification.ENABLED_SERVICE_VERSION.ToString()).FirstOrDefault()?.KeyValue ?? "";
                }
            
            }
            catch (Exception ex) {
            }

            // The JSON is encrypted with the same appsercet, appId and CBC mode that Config uses
            // to decrypt a Json-encoded DBAddr.
            return EncryptHelper.EncryptAES(new { erptype = erptype, Version = Version, VersionName = VersionName, dbServer = dbServer, dbUser = dbUser, dbPsw = dbPsw, dbname = dbname, erpdbtype = erpdbtypestr, enabledServiceVersion = enabledServiceVersion }.GetJsonByObj(), User.appsercet, User.appId, CipherMode.CBC);
        }

        public object GetSupportErp()
        {
            ClientShopConfig config = new ClientShopConfig();
            config.SupportErpList = SuppportErpHelper.SuppportErp;
            string shopWebConfigPath = HttpContext.Current.Server.MapPath("~/App_Data/User/" + this.shop.ID + "/Web.config");

            // The supported ERP list is always returned; the shop's current selection is filled in
            // only once Config has created its Web.config.
            if (!File.Exists(shopWebConfigPath))
            {
                return config;
            }
            config.Erptype = WebConfigHelper.GetAppSetting(shopWebConfigPath, "erptype");
            config.Version = WebConfigHelper.GetAppSetting(shopWebConfigPath, "Version");
            config.VersionName = WebConfigHelper.GetAppSetting(shopWebConfigPath, "VersionName");
            config.Erpdbtype = WebConfigHelper.GetAppSetting(shopWebConfigPath, "erpdbtype");

            return config;
        }
    }
}
