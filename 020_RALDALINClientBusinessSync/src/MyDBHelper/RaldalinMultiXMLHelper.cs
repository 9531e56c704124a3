/*
 * Stores each shop's list of database account records in an XML file and turns those records into
 * open database objects. Reads and writes share one static lock, and each resolves the file path
 * through GetXMLPath, which creates the file with an empty root element when it is missing.
 * GetMultiDBInfoList, GetMultiDb and GetMasterDb read the list and pass the chosen records to
 * GetDataBase. GetDataBase decrypts the stored password with two settings of the record's shop,
 * builds a connection string and tags the database with the record's ID. Any failure in
 * GetDataBase is logged and gives null, so callers must check for null.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.DataBase.Param;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Version;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;

namespace RALDALIN.Client.Business.Sync.MyDBHelper
{
    public class RaldalinMultiXMLHelper
    {
        /// <summary>
        /// Static, so saves and loads for every shop run one at a time, not just those for the same
        /// file.
        /// </summary>
        private static object lockObj = new object();

        private static RaldalinMultiXMLHelper _Instance;

        /// <summary>
        /// Inside a web request the path is mapped under ~/App_Data. Elsewhere it is built under
        /// the configured app-data path. Both paths end in User/{shopId}/multi.xml, the shop's folder.
        /// </summary>
        private string _GetPhysicalPath(int shopId)
        {
            string result;
            if (HttpContext.Current != null)
            {
                result = HttpContext.Current.Server.MapPath(string.Format("~/App_Data/User/{0}/multi.xml", shopId));
            }
            else if (System.AppDomain.CurrentDomain != null)
            {
                // For example, shopId 7 gives the configured app-data path combined with User, 7
                // and multi.xml.
                result = Path.Combine(SyncFactoryHelper.GetAppDataConfigPath(), "User", shopId.ToString(), "multi.xml");
            }
            else
            {
                throw new System.Exception("无法获取multi.xml目录");
            }
            return result;
        }

        private string GetXMLPath(int shopId)
        {
            string xmlPath = _GetPhysicalPath(shopId);

            // A new shop gets a file with only the root element, so the first read has something
            // to deserialize.
            if (!File.Exists(xmlPath))
            {
                XmlHelper.CreateXMLFile(xmlPath, "ArrayOfRaldalinUserEcshopMultidb", new string[0]);
            }
            return xmlPath;
        }

        public static RaldalinMultiXMLHelper Instance
        {
            get
            {
                // Created lazily on first access and reused after that.
                if (_Instance == null)
                {
                    _Instance = new RaldalinMultiXMLHelper();
                }
                return _Instance;
            }
        }

        public void SaveMultiDbList(int shopId, List<RaldalinMultiDBInfo> list)
        {
            // A null or empty list is not written, so saving an empty list leaves the existing
            // file and its records unchanged.
            if (list == null || !list.Any())
            {
                return;
            }
            lock (lockObj)
            {
                SerializeHelper.SerializeToXML<List<RaldalinMultiDBInfo>>(list, GetXMLPath(shopId));
            }
        }

        public List<RaldalinMultiDBInfo> GetMultiDbList(int shopId)
        {
            lock (lockObj)
            {
                return SerializeHelper.DeSerializeFromXML<List<RaldalinMultiDBInfo>>(GetXMLPath(shopId));
            }
        }

        public List<MultiDBInfo> GetMultiDBInfoList(int shopId)
        {
            List<RaldalinMultiDBInfo> list = GetMultiDbList(shopId);
            // An empty list stops the caller with BusinessException code -1, whose message asks
            // the user to configure accounts first.
            if (list == null || list.Count == 0)
            {
                throw new BusinessException("多账套列表为空，请在“设置->账套管理”中配置多账套后重试", -1);
            }
            return list.Select(delegate (RaldalinMultiDBInfo i)
            {
                // Fields are copied one by one, with shopId taken from the argument. DB is opened
                // per record, so a record whose connection fails gets a null DB but stays in the
                // result.
                return new MultiDBInfo
                {
                    dbName = i.dbName,
                    dbServer = i.dbServer,
                    dbType = i.dbType,
                    port = i.port,
                    dbUser = i.dbUser,
                    dbPsw = i.dbPsw,
                    IsMaster = i.IsMaster,
                    shopId = shopId,
                    ID = i.ID.Value,
                    DB = GetDataBase(i)
                };
            }).ToList();
        }

        public IDataBase GetDataBase(RaldalinMultiDBInfo dbInfo)
        {
            try
            {
                // This throw is caught below, so a missing record or ID ends as a logged null.
                if (dbInfo == null || !dbInfo.ID.HasValue)
                {
                    throw new System.ArgumentNullException("dbInfo");
                }
                // A dbType text that does not match an enum name falls back to
                // FactoryDBType.Undefined.
                FactoryDBType factoryDBType = dbInfo.dbType.ToEnum<FactoryDBType>(FactoryDBType.Undefined);
                // The stored password is AES-encrypted. Its two decryption inputs are read from
                // the settings of the record's own shopId.
                string dbPsw = EncryptHelper.DecryptAES(dbInfo.dbPsw, WebConfigHelper.GetShopAppSettings(dbInfo.shopId.ToString(), "appsercet"), WebConfigHelper.GetShopAppSettings(dbInfo.shopId.ToString(), "appid"));
                var db = DataFactory.CreateDataBase(DataBaseHelper.GetConnStr(dbInfo.dbServer, dbInfo.dbUser, dbPsw, dbInfo.dbName, factoryDBType), "", factoryDBType);
                // Marks which account record this connection came from.
                db.CurrentDbInfoId = dbInfo.ID.Value;
                return db;
            }
            catch (System.Exception e)
            {
                // The error message and the record as JSON are logged, and null is returned
                // instead of rethrowing.
                var log = LogHelper.GetLogger();
                log.Caption = "=多账套数据库连接不正确=";
                log.Content.AppendNewLine(e.Message);
                log.Content.AppendNewLine("RaldalinMultiDBInfo=" + dbInfo?.GetJsonByObj());
                log.WriteLog(LogType.Exception);
                return null;
            }
        }

        public IDataBase GetMultiDb(int shopId, int multiDbId)
        {
            List<RaldalinMultiDBInfo> list = GetMultiDbList(shopId);
            if (list == null || !list.Any())
            {
                return null;
            }
            // Find gives null when no ID matches, and GetDataBase turns that into a logged null.
            RaldalinMultiDBInfo dbInfo = list.Find((RaldalinMultiDBInfo i) => i.ID == multiDbId);
            return GetDataBase(dbInfo);
        }

        public IDataBase GetMasterDb(int shopId)
        {
            List<RaldalinMultiDBInfo> list = GetMultiDbList(shopId);
            if (list == null || !list.Any())
            {
                return null;
            }
            // The first record with IsMaster above zero wins; no match leads to a logged null.
            RaldalinMultiDBInfo dbInfo = list?.Find((RaldalinMultiDBInfo i) => i.IsMaster > 0);
            return GetDataBase(dbInfo);
        }
    }
}
