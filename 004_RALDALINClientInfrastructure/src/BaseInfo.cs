/*
 * Exposes site settings as static properties. Most come from a base-info XML file that the static
 * constructor loads once into `_baseInfoXML`. A few come from the web configuration: connection
 * strings, the SMTP sender and SQL cache dependency databases. Most getters query `_baseInfoXML`
 * by path and fall back to a built-in default when the value is empty. Logging settings are parsed
 * from the `logs` node by a chain of private builders (log, writers, traces, emails and SMS) and
 * cached under a fixed key. URL-rewrite and domain-resolve rules are loaded from two further XML
 * files under one shared lock and cached the same way.
 */
using System;
using System.Net.Configuration;
using System.Web.Configuration;
using System.Collections.Generic;

using System.Text;

using System.Xml;

using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Struct;
using RALDALIN.Client.Infrastructure.Config;

using RALDALIN.Client.Infrastructure.Web;

namespace RALDALIN.Client.Infrastructure
{
    /// <summary>
    /// 基本信息
    /// </summary>
    public class BaseInfo
    {
        #region 属性

        /// <summary>
        /// 站点基本信息的XML对象
        /// </summary>
        private static XmlHelper _baseInfoXML = null;

        /// <summary>
        /// Runs once, before the first use of any member, and builds the shared XmlHelper that
        /// nearly every getter depends on. An exception thrown here reaches callers wrapped in a
        /// TypeInitializationException, and the runtime then keeps the whole type unusable for the
        /// life of the application domain.
        /// </summary>
        static BaseInfo()
        {
            try
            {
                // BaseInfoFilePath is read only once here, so a later change to the path that
                // WebConfigHelper reports does not reload `_baseInfoXML`.
                _baseInfoXML = new XmlHelper(BaseInfoFilePath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 文件路径
        /// </summary>
        public static string BaseInfoFilePath
        {
            get
            {
                // Not cached: every read asks WebConfigHelper again. Logs also passes this path to
                // CacheHelper.SetCache when it caches the parsed log settings.
                return WebConfigHelper.GetBaseInfoXMLPath();
            }
        }

        /// <summary>
        /// 默认的编码
        /// </summary>
        public static System.Text.Encoding DefaultEncoding
        {
            get
            {
                // Looks up appSettings/add[@key='DefaultEncoding'] in the base-info XML and falls
                // back to UTF-8 when the value is empty. The lookup runs a second time below to
                // get the name.
                if (ValidationHelper.IsNullOrEmpty(GetBaseInfoAppSection("DefaultEncoding")))
                {
                    return System.Text.Encoding.UTF8;
                }
                else
                {
                    // Encoding.GetEncoding throws for a name it does not recognise, so a
                    // misspelled value fails on read instead of falling back to UTF-8.
                    return System.Text.Encoding.GetEncoding(GetBaseInfoAppSection("DefaultEncoding"));
                }
            }
        }

        /// <summary>
        /// 加密解密的密钥
        /// </summary>
        public static string DESKey
        {
            get
            {
                // Unlike the other app settings, this one has no default: an empty or missing
                // value throws ConfigurationErrorsException on every read.
                if (ValidationHelper.IsNullOrEmpty(GetBaseInfoAppSection("DESKey")))
                {
                    throw new System.Configuration.ConfigurationErrorsException("DESKey is not configured.");
                }
                else
                {
                    return GetBaseInfoAppSection("DESKey");
                }
            }
        }

        /// <summary>
        /// 拼音对照表
        /// </summary>
        public static string PinYinFilePath
        {
            // A fixed virtual path under app_data, mapped to a physical path by SysHelper. It is
            // not read from the XML, so it cannot be changed by configuration.
            get { return SysHelper.GetPhysicalPath("~/app_data/PinYin.txt"); }
        }

        /// <summary>
        /// 上传文件的物理地址基地址
        /// </summary>
        public static string FileUploadBasePath
        {
            get
            {
                // The default is the virtual path "~/FileUpload/". A configured value is returned
                // exactly as written, so whether it is virtual or physical depends on the file.
                if (ValidationHelper.IsNullOrEmpty(GetBaseInfoAppSection("FileUploadBasePath")))
                {
                    return "~/FileUpload/";
                }
                else
                {
                    return GetBaseInfoAppSection("FileUploadBasePath");
                }
            }
        }

        /// <summary>
        /// 连接字符串键名，默认连本地
        /// </summary>
        public static string ConnectionStringKey
        {
            get
            {
                // This key selects the connection string for the whole application: both
                // ConnectionString and ProviderName are resolved through it.
                if (ValidationHelper.IsNullOrEmpty(GetBaseInfoAppSection("ConnectionStringKey")))
                {
                    return "SyncToolDB"; ;
                }
                else
                {
                    return GetBaseInfoAppSection("ConnectionStringKey");
                }
            }
        }

        /// <summary>
        /// 连接字符串
        /// </summary>
        public static string ConnectionString
        {
            get
            {
                // Looks the key up through WebConfigHelper. For example, with no
                // ConnectionStringKey configured, this resolves the entry named "SyncToolDB".
                return GetConnectionString(ConnectionStringKey);
            }
        }

        /// <summary>
        /// 提供者名称
        /// </summary>
        public static string ProviderName
        {
            get
            {
                // GetProviderName returns "System.Data.SqlClient" whatever key it receives, so
                // with the code shown, this property yields that name for any configuration.
                string providerName = GetProviderName(ConnectionStringKey);
                if (ValidationHelper.IsNullOrEmpty(providerName))
                    return "System.Data.SqlClient";
                return providerName;
            }
        }

        /// <summary>
        /// 数据辅助类的类名称
        /// </summary>
        public static string DbHelperName
        {
            get
            {
                // Only the class name is returned, as text. It is "SQLHelper" when the setting is
                // empty.
                if (ValidationHelper.IsNullOrEmpty(GetBaseInfoAppSection("DbHelperName")))
                {
                    return "SQLHelper";
                }
                else
                {
                    return GetBaseInfoAppSection("DbHelperName");
                }
            }
        }
        /// <summary>
        /// 后台查询的业务数据库KEY(为空时默认和前台业务数据库一样)
        /// </summary>
        public static string UpdateConnectionStringKey
        {
            // No default is applied here. The caller gets whatever GetBaseInfoAppSection returns,
            // which is an empty string when the lookup throws.
            get { return GetBaseInfoAppSection("UpdateConnectionStringKey"); }
        }
        /// <summary>
        /// Reads the From address of the SMTP mail settings in the web configuration, not in the
        /// base-info XML.
        /// </summary>
        public static string SendEmailAddress
        {
            get
            {
                // GetConfiguration swallows its own exceptions and returns null in that case, so
                // this section lookup depends on the web configuration having loaded.
                System.Net.Configuration.NetSectionGroup sectionGroup = System.Net.Configuration.NetSectionGroup.GetSectionGroup(GetConfiguration());
                return sectionGroup.MailSettings.Smtp.From;
            }
        }
        #region 日志

        /// <summary>
        /// 日志配置集合
        /// </summary>
        public static LogConfigCollection Logs
        {
            get
            {
                try
                {
                    // Once built, the log collection is served from CacheHelper without touching
                    // the XML again. The tree is re-parsed only when the cache no longer holds the
                    // fixed key.
                    if (CacheHelper.Contains("BaseInfo_LogConfigCollection"))
                        return CacheHelper.GetCache<LogConfigCollection>("BaseInfo_LogConfigCollection");

                    LogConfigCollection logs = new LogConfigCollection();

                    // Walks the children of the logs node. Comments and any element not named log
                    // are skipped.
                    foreach (XmlNode node in _baseInfoXML.GetNode("logs").ChildNodes)
                    {
                        if (node.NodeType == XmlNodeType.Comment)
                            continue;

                        // Names are lowercased and trimmed before comparison, so Log or LOG is
                        // accepted as well.
                        if (node.Name.ToLower().Trim() != "log")
                            continue;

                        LogConfig log = GetLogConfig(node);
                        logs.Add(log);
                    }

                    // Stores the result under the fixed key, passing BaseInfoFilePath to SetCache
                    // along with the collection. Parse errors are rethrown before this line runs,
                    // so a failed parse is never cached.
                    CacheHelper.SetCache<LogConfigCollection>("BaseInfo_LogConfigCollection", logs, BaseInfo.BaseInfoFilePath);
                    return logs;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// 获取日志配置
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private static LogConfig GetLogConfig(XmlNode node)
        {
            // Builds one LogConfig from a log element: the element's name attribute, plus a writer
            // list from a writeLog child and another from a writeTraceLog child.
            LogConfig log = new LogConfig();
            WriterConfigCollection writerLogCollection = new WriterConfigCollection();
            WriterConfigCollection writerTraceLogCollection = new WriterConfigCollection();
            // The name is stored lowercased and trimmed, so anything that matches logs by name has
            // to use the lowercase form.
            log.Name = XmlHelper.GetAttributeValue(node, "name").ToLower().Trim();

            // If a child appears more than once, each occurrence replaces the previous list, so
            // the last one wins. If a child is absent, its property keeps whatever LogConfig sets
            // itself, because the local collections created above are only assigned inside the
            // matching branch.
            foreach (XmlNode child in node)
            {
                if (child.NodeType == XmlNodeType.Comment)
                    continue;

                if (child.Name.ToLower().Trim() == "writelog")
                {
                    // The writer list comes from a writers element nested inside writeLog. The
                    // same helper handles writeTraceLog below.
                    writerLogCollection = GetWriterConfigCollection(XmlHelper.GetChildNode(child, "writers"));
                    log.WriteLogConfig = writerLogCollection;
                }
                else if (child.Name.ToLower().Trim() == "writetracelog")
                {
                    writerTraceLogCollection = GetWriterConfigCollection(XmlHelper.GetChildNode(child, "writers"));
                    log.WriteTraceLogConfig = writerTraceLogCollection;
                }
            }

            return log;
        }

        /// <summary>
        /// 获取写日志配置集合
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private static WriterConfigCollection GetWriterConfigCollection(XmlNode node)
        {
            // Collects one WriterConfig for each writer child, skipping comments and elements with
            // any other name.
            WriterConfigCollection writerCollection = new WriterConfigCollection();

            foreach (XmlNode child in node)
            {
                if (child.NodeType == XmlNodeType.Comment)
                    continue;

                if (child.Name.ToLower().Trim() != "writer")
                    continue;

                WriterConfig writer = GetWriterConfig(child);
                writerCollection.Add(writer);
            }

            return writerCollection;
        }

        /// <summary>
        /// 获取写日志配置
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private static WriterConfig GetWriterConfig(XmlNode node)
        {
            // The name is lowercased and trimmed, but the type attribute is kept exactly as
            // written, case included.
            WriterConfig logConfig = new WriterConfig();
            logConfig.Name = XmlHelper.GetAttributeValue(node, "name").ToLower().Trim();
            logConfig.Type = XmlHelper.GetAttributeValue(node, "type");

            foreach (XmlNode child in node)
            {
                if (child.NodeType == XmlNodeType.Comment)
                    continue;

                // Only a traces child is read. With several, the last one wins; with none, Traces
                // keeps WriterConfig's own initial value.
                if (child.Name.ToLower().Trim() == "traces")
                {
                    logConfig.Traces = GetTraceConfigCollection(child);
                }
            }

            return logConfig;
        }

        /// <summary>
        /// 获取跟踪日志配置集合
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private static TraceConfigCollection GetTraceConfigCollection(XmlNode node)
        {
            // Reads the traceLevel attribute, then adds one TraceConfig for each trace child,
            // typed by that child's logType attribute.
            TraceConfigCollection traceCollection = new TraceConfigCollection();
            // Text that GetLogTraceLevel does not recognise maps to Information, so a misspelled
            // level still yields a usable collection.
            traceCollection.TraceLevel = GetLogTraceLevel(XmlHelper.GetAttributeValue(node, "traceLevel"));

            // Ends up holding the last trace element seen. The block below uses it as the template
            // for every log type that was not configured.
            XmlNode traceNode = null;
            foreach (XmlNode child in node)
            {
                if (child.NodeType == System.Xml.XmlNodeType.Comment)
                    continue;

                if (child.Name.ToLower().Trim() != "trace")
                    continue;

                traceNode = child;
                // Unknown logType text becomes Information, so two trace elements with
                // unrecognised types both produce Information entries.
                TraceConfig trace = GetTraceConfig(child, GetLogType(XmlHelper.GetAttributeValue(child, "logType")));
                traceCollection.Add(trace);
            }

            // Missing types are filled in only when at least one trace element was found, which
            // also guarantees traceNode is set. Example: a single trace with logType="error"
            // yields seven entries: Error from that element, plus Framework, Trace, Debug,
            // Information, Warning and Importance, all copied from the same element's attributes.
            // With no trace elements, the collection stays empty.
            if (traceCollection.Count != 0)
            {
                // Each of the seven log types is checked and, if absent, added in this fixed
                // order: Framework, Trace, Debug, Information, Warning, Error, Importance.
                if (!traceCollection.Contains(LogType.Framework))
                {
                    TraceConfig frameworkLog = GetTraceConfig(traceNode, LogType.Framework);
                    traceCollection.Add(frameworkLog);
                }

                if (!traceCollection.Contains(LogType.Trace))
                {
                    TraceConfig traceLog = GetTraceConfig(traceNode, LogType.Trace);
                    traceCollection.Add(traceLog);
                }

                if (!traceCollection.Contains(LogType.Debug))
                {
                    TraceConfig debugLog = GetTraceConfig(traceNode, LogType.Debug);
                    traceCollection.Add(debugLog);
                }

                if (!traceCollection.Contains(LogType.Information))
                {
                    TraceConfig infoLog = GetTraceConfig(traceNode, LogType.Information);
                    traceCollection.Add(infoLog);
                }

                if (!traceCollection.Contains(LogType.Warning))
                {
                    TraceConfig warningLog = GetTraceConfig(traceNode, LogType.Warning);
                    traceCollection.Add(warningLog);
                }

                if (!traceCollection.Contains(LogType.Error))
                {
                    TraceConfig errorLog = GetTraceConfig(traceNode, LogType.Error);
                    traceCollection.Add(errorLog);
                }

                if (!traceCollection.Contains(LogType.Importance))
                {
                    TraceConfig impLog = GetTraceConfig(traceNode, LogType.Importance);
                    traceCollection.Add(impLog);
                }
            }

            return traceCollection;
        }

        /// <summary>
        /// 获取日志跟踪级别
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        private static LogTraceLevel GetLogTraceLevel(string level)
        {
            // Accepts either a digit 0–7 or the level name, ignoring case and surrounding spaces;
            // anything else becomes Information. Examples: " Warning " and "3" both give Warning,
            // while "9" gives Information.
            switch (level.ToLower().Trim())
            {
                case @"0":
                case @"none":
                    return LogTraceLevel.None;
                case @"1":
                case "importance":
                    return LogTraceLevel.Importance;
                case @"2":
                case "error":
                    return LogTraceLevel.Error;
                case @"3":
                case "warning":
                    return LogTraceLevel.Warning;
                case @"4":
                case "information":
                    return LogTraceLevel.Information;
                case @"5":
                case "debug":
                    return LogTraceLevel.Debug;
                case @"6":
                case "trace":
                    return LogTraceLevel.Trace;
                case @"7":
                case "framework":
                    return LogTraceLevel.Framework;
                default:
                    return LogTraceLevel.Information;
            }
        }

        /// <summary>
        /// 获取日志类型
        /// </summary>
        /// <param name="logType"></param>
        /// <returns></returns>
        private static LogType GetLogType(string logType)
        {
            // Uses the same scheme as GetLogTraceLevel but has no None case, so "0" or "none"
            // falls through to the default, Information.
            switch (logType.ToLower().Trim())
            {
                case @"1":
                case "importance":
                    return LogType.Importance;
                case @"2":
                case "error":
                    return LogType.Error;
                case @"3":
                case "warning":
                    return LogType.Warning;
                case @"4":
                case "information":
                    return LogType.Information;
                case @"5":
                case "debug":
                    return LogType.Debug;
                case @"6":
                case "trace":
                    return LogType.Trace;
                case @"7":
                case "framework":
                    return LogType.Framework;
                default:
                    return LogType.Information;
            }
        }

        /// <summary>
        /// 获取跟踪日志配置
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private static TraceConfig GetTraceConfig(XmlNode node, LogType type)
        {
            // The log type comes from the caller, not from the element. This is what lets
            // GetTraceConfigCollection reuse one trace element for several types.
            TraceConfig traceLog = new TraceConfig();
            traceLog.LogType = type;
            // How empty or non-numeric maxSize text, and empty isRelative text, are converted is
            // decided by ConvertHelper.
            traceLog.MaxSize = ConvertHelper.ToDouble(XmlHelper.GetAttributeValue(node, "maxSize"));
            traceLog.FilePath = XmlHelper.GetAttributeValue(node, "filePath");
            traceLog.IsRelative = ConvertHelper.ToBoolean(XmlHelper.GetAttributeValue(node, "isRelative"));
            traceLog.ConnectionStringKey = XmlHelper.GetAttributeValue(node, "connectionStringKey");
            traceLog.ClientEndpointName = XmlHelper.GetAttributeValue(node, "clientEndpointName");

            // The emails and sms children are tested with two separate ifs, so one element can
            // supply both. A repeated child overwrites the earlier result.
            foreach (XmlNode child in node)
            {
                if (child.NodeType == System.Xml.XmlNodeType.Comment)
                    continue;
                if (child.Name.ToLower().Trim() == "emails")
                {
                    traceLog.Emails = GetEmails(child);
                }

                if (child.Name.ToLower().Trim() == "sms")
                {
                    traceLog.SMS = GetSMS(child);
                }
            }

            return traceLog;
        }

        /// <summary>
        /// 获取邮件收件人集合配置
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private static EmailConfigCollection GetEmails(XmlNode node)
        {
            // Produces one EmailConfig for each email child, holding that element's email
            // attribute; comments and other elements are skipped.
            EmailConfigCollection emails = new EmailConfigCollection();
            foreach (XmlNode child in node)
            {
                if (child.NodeType == XmlNodeType.Comment)
                    continue;

                if (child.Name.ToLower().Trim() != "email")
                    continue;

                EmailConfig email = GetEmail(child);
                emails.Add(email);
            }

            return emails;
        }

        /// <summary>
        /// 获取邮件收件人配置
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private static EmailConfig GetEmail(XmlNode node)
        {
            EmailConfig email = new EmailConfig();
            email.Email = XmlHelper.GetAttributeValue(node, "email");
            return email;
        }

        /// <summary>
        /// 获取短信接收者集合配置
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private static SMSConfigCollection GetSMS(XmlNode node)
        {
            // The account attributes (userName, password, type) sit on the sms element itself. The
            // recipients are its tel children, each read by GetSMSConfig.
            SMSConfigCollection smsList = new SMSConfigCollection();
            smsList.UserName = XmlHelper.GetAttributeValue(node, "userName");
            smsList.Password = XmlHelper.GetAttributeValue(node, "password");
            smsList.Type = XmlHelper.GetAttributeValue(node, "type");
            foreach (XmlNode child in node)
            {
                if (child.NodeType == XmlNodeType.Comment)
                    continue;

                if (child.Name.ToLower().Trim() != "tel")
                    continue;

                SMSConfig sms = GetSMSConfig(child);
                smsList.Add(sms);
            }

            return smsList;
        }

        /// <summary>
        /// 获取短信接收者
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private static SMSConfig GetSMSConfig(XmlNode node)
        {
            SMSConfig sms = new SMSConfig();
            sms.Tel = XmlHelper.GetAttributeValue(node, "tel");
            return sms;
        }

        #endregion

        #endregion

        #region 获取配置文件的方法

        /// <summary>
        /// 获取配置文件
        /// </summary>
        /// <returns></returns>
        public static System.Configuration.Configuration GetConfiguration()
        {
            // Any exception from GetWebConfig is swallowed and null is returned, so callers
            // receive null instead of the original error.
            try
            {
                return WebConfigHelper.GetWebConfig();
            }
            catch
            {
                return null;
            }
        }

        #region 获取信息的方法

        /// <summary>
        /// 获取连接字符串
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetConnectionString(string key)
        {
            // Every connection string, including those for SQL cache dependency databases, is
            // resolved by name through WebConfigHelper.
            return WebConfigHelper.GetConnectionStringByKey(key);
        }

        /// <summary>
        /// 获取连接字符串提供者的名称
        /// </summary>
        /// <param name="conStringKey"></param>
        /// <returns></returns>
        public static string GetProviderName(string conStringKey)
        {
            // The argument is not read: the same provider name comes back for any key.
            return "System.Data.SqlClient";
        }

        /// <summary>
        /// 获取BaseInfo补充节点的值。   
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetBaseInfoAppSection(string key)
        {
            try
            {
                // Returns the value attribute of appSettings/add[@key='…'] in the base-info XML.
                // Because any exception is turned into an empty string, callers cannot tell a
                // failed lookup from an empty setting.
                return _baseInfoXML.GetAttributeValue(string.Format("appSettings/add[@key='{0}']", key), "value");
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// 获取BaseInfo补充节点的值。   
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetBusinessLogic(string key)
        {
            try
            {
                // The same lookup as GetBaseInfoAppSection, but under the businessLogic section.
                return _baseInfoXML.GetAttributeValue(string.Format("businessLogic/add[@key='{0}']", key), "value");
            }
            catch
            {
                return string.Empty;
            }
        }
        #endregion

        #endregion
        
        #region 缓存功能

        /// <returns>返回数据缓存的数据库名称</returns>
        public static string GetDefaultSqlCacheDependencyDatabaseName()
        {
            // An empty name makes GetSqlCacheDependencyDatabase return the first configured
            // database, so this yields the first database's name, or an empty string when none
            // exists.
            SqlCacheDependencyDatabase database = GetSqlCacheDependencyDatabase(string.Empty);

            if (!ValidationHelper.IsNullOrEmpty(database))
            {
                return database.Name;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// 获取缓存依赖的数据库定义字符串
        /// </summary>
        /// <param name="sqlCacheDependencyDatabaseName"></param>
        /// <returns>返回数据缓存的数据库链接字符串</returns>
        public static string GetSqlCacheDependencyDatabaseConString(string sqlCacheDependencyDatabaseName)
        {
            // Resolves the named entry (or the first one when the name is empty), then maps its
            // connectionStringName through GetConnectionString.
            SqlCacheDependencyDatabase database = GetSqlCacheDependencyDatabase(sqlCacheDependencyDatabaseName);
            if (!ValidationHelper.IsNullOrEmpty(database))
            {
                return GetConnectionString(database.ConnectionStringName);
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// 获取缓存依赖的数据库定义
        /// </summary>
        /// <param name="sqlCacheDependencyDatabaseName"></param>
        /// <returns></returns>
        public static SqlCacheDependencyDatabase GetSqlCacheDependencyDatabase(string sqlCacheDependencyDatabaseName)
        {
            // Reads the sqlCacheDependency section from the web configuration obtained through
            // GetConfiguration.
            System.Configuration.Configuration config = GetConfiguration();

            string strConfigSection = "system.web/caching/sqlCacheDependency";
            System.Web.Configuration.SqlCacheDependencySection section =
                    (System.Web.Configuration.SqlCacheDependencySection)config.GetSection(strConfigSection);

            // Returns null when no databases are configured. Otherwise, an empty name selects
            // index 0 and any other name is looked up through the collection's string indexer.
            if (section.Databases.Count > 0)
            {
                if (ValidationHelper.IsNullOrEmpty(sqlCacheDependencyDatabaseName))
                {
                    return section.Databases[0];
                }
                else
                {
                    return section.Databases[sqlCacheDependencyDatabaseName];
                }
            }

            return null;
        }

        #endregion

        #region 登录配置

        /// <summary>
        /// 是否启用默认管理员
        /// </summary>
        public static bool EnabledDefaultAdmin
        {
            get
            {
                // Empty or missing means false; any other text is converted by
                // ConvertHelper.ToBoolean.
                string enabled = _baseInfoXML.GetAttributeValue("login/enabledDefaultAdmin", "value");

                if (ValidationHelper.IsNullOrEmpty(enabled))
                    return false;

                return ConvertHelper.ToBoolean(enabled);
            }
        }

        /// <summary>
        /// 最大登录失败次数
        /// </summary>
        public static int MaxLoginFailCount
        {
            get
            {
                // Empty or missing gives 0; any other text is converted by ConvertHelper.ToInt32.
                string maxLoginFailCount = _baseInfoXML.GetAttributeValue("login/maxLoginFailCount", "value");

                if (ValidationHelper.IsNullOrEmpty(maxLoginFailCount))
                    return 0;

                return ConvertHelper.ToInt32(maxLoginFailCount);
            }
        }

        /// <summary>
        /// 帐户锁定时间
        /// </summary>
        public static int LockedInterval
        {
            get
            {
                // Read the same way as MaxLoginFailCount: empty gives 0. The unit is not stated in
                // the XML path.
                string lockedInterval = _baseInfoXML.GetAttributeValue("login/lockedInterval", "value");

                if (ValidationHelper.IsNullOrEmpty(lockedInterval))
                    return 0;

                return ConvertHelper.ToInt32(lockedInterval);
            }
        }

        /// <summary>
        /// 后台登录帐户的验证地址
        /// </summary>
        public static string AdminLoginURL
        {
            get
            {
                // The login and logout URLs are read raw, with no default; callers get exactly
                // what XmlHelper returns for the path.
                return _baseInfoXML.GetAttributeValue("login/adminLogin/loginUrl", "url");
            }
        }

        /// <summary>
        /// 管理后台登录成功的跳转页面
        /// </summary>
        public static string AdminLoginSuccessURL
        {
            get
            {
                return _baseInfoXML.GetAttributeValue("login/adminLogin/success", "url");
            }
        }

        /// <summary>
        /// 管理后台登录成功的跳转页面，以框架的方式显示
        /// </summary>
        public static string AdminLoginSuccessContentURL
        {
            get
            {
                // Reads the same success element as AdminLoginSuccessURL, but its contentUrl
                // attribute.
                return _baseInfoXML.GetAttributeValue("login/adminLogin/success", "contentUrl");
            }
        }

        /// <summary>
        /// 后台退出地址
        /// </summary>
        public static string AdminLogoutURL
        {
            get
            {
                return _baseInfoXML.GetAttributeValue("login/adminLogin/logoutUrl", "url");
            }
        }

        /// <summary>
        /// 前台登录帐户的验证地址
        /// </summary>
        public static string ClientLoginURL
        {
            get
            {
                // The client (member) URLs mirror the admin ones, under login/clientLogin.
                return _baseInfoXML.GetAttributeValue("login/clientLogin/loginUrl", "url");
            }
        }

        /// <summary>
        /// 会员登录成功的跳转页面
        /// </summary>
        public static string ClientLoginSuccessURL
        {
            get
            {
                return _baseInfoXML.GetAttributeValue("login/clientLogin/success", "url");
            }
        }

        /// <summary>
        /// 会员登录成功的跳转页面，以框架的方式显示
        /// </summary>
        public static string ClientLoginSuccessContentURL
        {
            get
            {
                return _baseInfoXML.GetAttributeValue("login/clientLogin/success", "contentUrl");
            }
        }

        /// <summary>
        /// 会员退出地址
        /// </summary>
        public static string ClientLogoutURL
        {
            get
            {
                return _baseInfoXML.GetAttributeValue("login/clientLogin/logoutUrl", "url");
            }
        }
        #endregion

        #region Url重写和域名

        /// <summary>
        /// 配置文件的保存路径
        /// </summary>
        private static string _urlRewriterFilePath = string.Empty;
        
        /// <summary>
        /// 配置文件的保存路径
        /// </summary>
        public static string UrlRewriterFilePath
        {
            get
            {
                // Resolved lazily and kept in a static field. Once the field holds a non-empty
                // path, it is returned for the rest of the process without reading the setting
                // again.
                if (!ValidationHelper.IsNullOrEmpty(_urlRewriterFilePath))
                    return _urlRewriterFilePath;

                _urlRewriterFilePath = GetBaseInfoAppSection("UrlRewriterFilePath");

                // If a file exists at the configured value, the value is treated as already
                // physical. Otherwise it is mapped as a virtual path through
                // SysHelper.GetPhysicalPath.
                if (FileHelper.ExistFile(_urlRewriterFilePath))
                    return _urlRewriterFilePath;

                _urlRewriterFilePath = SysHelper.GetPhysicalPath(_urlRewriterFilePath);

                return _urlRewriterFilePath;
            }
        }
        /// <summary>
        /// 配置文件的XML帮助类
        /// </summary>
        private static XmlHelper _urlRewriterXML = null;

        /// <summary>
        /// 域名解析配置文件的路径
        /// </summary>
        private static string _domainResolveFilePath = string.Empty;

        /// <summary>
        /// 域名解析配置文件的路径
        /// </summary>
        public static string DomainResolveFilePath
        {
            get
            {
                if (!ValidationHelper.IsNullOrEmpty(_domainResolveFilePath))
                    return _domainResolveFilePath;

                // Resolved the same way as UrlRewriterFilePath: the configured value is used as is
                // if a file exists there, and mapped as a virtual path otherwise.
                _domainResolveFilePath = GetBaseInfoAppSection("DomainResolveFilePath");

                if (FileHelper.ExistFile(_domainResolveFilePath))
                    return _domainResolveFilePath;

                _domainResolveFilePath = SysHelper.GetPhysicalPath(_domainResolveFilePath);

                return _domainResolveFilePath;
            }
        }

        /// <summary>
        /// 域名解析配置文件的帮助类
        /// </summary>
        private static XmlHelper _domainResolveXML = null;

        /// <summary>
        /// One lock shared by both rule loaders. Building the URL-rewrite rules and building the
        /// domain rules never run at the same time, and the lock also covers the reassignment of
        /// their XmlHelper fields.
        /// </summary>
        private static readonly Object _sync = new Object();

        /// <summary>
        /// 获取Url重写规则的集合
        /// </summary>
        /// <returns></returns>
        public static UrlRewriterRuleCollection UrlRewriterRules
        {
            get
            {
                try
                {
                    // A cache hit returns without taking the lock. Threads that miss at the same
                    // moment each rebuild the collection in turn, because the cache is not checked
                    // again inside the lock.
                    if (CacheHelper.Contains("BaseInfo_UrlRewriterRules"))
                        return CacheHelper.GetCache<UrlRewriterRuleCollection>("BaseInfo_UrlRewriterRules");

                    lock (_sync)
                    {
                        // Reloads the rewrite file on every cache miss, replacing the shared
                        // `_urlRewriterXML`.
                        _urlRewriterXML = new XmlHelper(UrlRewriterFilePath);

                        UrlRewriterRuleCollection ruleCollection = new UrlRewriterRuleCollection();
                        XmlNode ruleNodes = _urlRewriterXML.GetNode("rules");
                        // A missing rules node returns null without caching anything, so every
                        // later read tries the file again.
                        if (ValidationHelper.IsNullOrEmpty(ruleNodes))
                            return null;

                        //获取规则列表
                        foreach (XmlNode node in ruleNodes.ChildNodes)
                        {
                            if (node.NodeType == XmlNodeType.Comment)
                                continue;

                            // XmlAttributeCollection's indexer gives null for an absent attribute,
                            // so a child without url (or without to) makes .Value throw. The catch
                            // below logs and rethrows that exception.
                            string urlName = node.Attributes["url"].Value;
                            // Entries with an empty url are skipped; for example, a rule with
                            // url="" and to="/x" adds nothing.
                            if (!string.IsNullOrEmpty(urlName))
                            {
                                string to = node.Attributes["to"].Value;
                                ruleCollection.Add(urlName, to);
                            }
                        }

                        // The collection is stored with UrlRewriterFilePath passed to SetCache.
                        CacheHelper.SetCache<UrlRewriterRuleCollection>("BaseInfo_UrlRewriterRules", ruleCollection, UrlRewriterFilePath);

                        return ruleCollection;
                    }
                }
                catch (Exception ex)
                {
                    // Logs the failure as an Error trace, with a fixed caption and the exception
                    // message, before rethrowing it to the caller.
                    ILog log = LogHelper.GetLogger();
                    log.Caption = "获取Url重写规则的集合失败";
                    log.Content.AppendNewLine("原因：");
                    log.Content.AppendNewLine(ex.Message);
                    log.WriteTraceLog(LogType.Error);

                    throw ex;
                }
            }
        }

        /// <summary>
        /// 获取域名解析规则集合
        /// </summary>
        /// <returns></returns>
        public static DomainResolveRuleCollection DomainResolveRules
        {
            get
            {
                try
                {
                    if (CacheHelper.Contains("BaseInfo_DomainResolveRules"))
                        return CacheHelper.GetCache<DomainResolveRuleCollection>("BaseInfo_DomainResolveRules");

                    lock (_sync)
                    {
                        // Reloads the domain file on every cache miss, replacing the shared
                        // `_domainResolveXML`.
                        _domainResolveXML = new XmlHelper(DomainResolveFilePath);

                        DomainResolveRuleCollection resolveCollection = new DomainResolveRuleCollection();
                        XmlNode resolveNodes = _domainResolveXML.GetNode("domains");
                        // A missing domains node returns null uncached, exactly as a missing rules
                        // node does for the rewrite rules.
                        if (ValidationHelper.IsNullOrEmpty(resolveNodes))
                            return null;

                        //获取规则列表
                        foreach (XmlNode node in resolveNodes.ChildNodes)
                        {
                            if (node.NodeType == XmlNodeType.Comment)
                                continue;

                            // Each child must carry both domainName and value attributes. If
                            // either is absent, .Value throws into the catch below.
                            string domainName = node.Attributes["domainName"].Value;
                            if (!string.IsNullOrEmpty(domainName))
                            {
                                string to = node.Attributes["value"].Value;
                                resolveCollection.Add(domainName, to);
                            }
                        }

                        // Cached with DomainResolveFilePath passed to SetCache, just as the
                        // rewrite rules are.
                        CacheHelper.SetCache<DomainResolveRuleCollection>("BaseInfo_DomainResolveRules", resolveCollection, DomainResolveFilePath);

                        return resolveCollection;
                    }
                }
                catch (Exception ex)
                {
                    // Writes the same kind of Error log as UrlRewriterRules, with its own caption,
                    // then rethrows.
                    ILog log = LogHelper.GetLogger();
                    log.Caption = "获取域名解析规则集合失败";
                    log.Content.AppendNewLine("原因：");
                    log.Content.AppendNewLine(ex.Message);
                    log.WriteTraceLog(LogType.Error);

                    throw ex;
                }
            }
        }
        #endregion

        #region 网站信息配置

        /// <summary>
        /// 启用查询缓存
        /// </summary>
        public static bool EnabledCache
        {
            get
            {
                // This is the only siteInfo flag that defaults to true when empty. The other three
                // default to false.
                string enabled = _baseInfoXML.GetAttributeValue("siteInfo/enableCache", "enabled");

                if (ValidationHelper.IsNullOrEmpty(enabled))
                    return true;

                return ConvertHelper.ToBoolean(enabled);
            }
        }

        /// <summary>
        /// 启用后台编辑信息更新页面缓存
        /// </summary>
        public static bool EnableUpdateRefreshTicket
        {
            get
            {
                // Empty or missing means false; any other text is converted by
                // ConvertHelper.ToBoolean.
                string enabled = _baseInfoXML.GetAttributeValue("siteInfo/enableUpdateRefreshTicket", "enabled");

                if (ValidationHelper.IsNullOrEmpty(enabled))
                    return false;

                return ConvertHelper.ToBoolean(enabled);
            }
        }

        /// <summary>
        /// 启用皮肤编辑页
        /// </summary>
        public static bool EnableSkin
        {
            get
            {
                string enabled = _baseInfoXML.GetAttributeValue("siteInfo/enableSkin", "enabled");

                if (ValidationHelper.IsNullOrEmpty(enabled))
                    return false;

                return ConvertHelper.ToBoolean(enabled);
            }
        }

        /// <summary>
        /// 启用数据库访问跟踪日志
        /// </summary>
        public static bool EnableSqlTraceLog
        {
            get
            {
                string enabled = _baseInfoXML.GetAttributeValue("siteInfo/enableSqlTraceLog", "enabled");

                if (ValidationHelper.IsNullOrEmpty(enabled))
                    return false;

                return ConvertHelper.ToBoolean(enabled);
            }
        }
        #endregion

        #region 图片配置

        /// <summary>
        /// 编辑器图片站点服务器IP地址
        /// </summary>
        public static string FCKEditorImageSiteServer
        {
            get
            {
                // string.Format with no placeholders returns the path unchanged. The same
                // imageSite element also supplies serverPath, directoryBasePath and domain below.
                string fckImageSite = string.Format("imageConfig/fckEditor/imageSite");
                return _baseInfoXML.GetAttributeValue(fckImageSite, "server");
            }
        }

        /// <summary>
        /// 编辑器图片站点服务器存储路径
        /// </summary>
        public static string FCKEditorServerPath
        {
            get
            {
                string fckImageSite = string.Format("imageConfig/fckEditor/imageSite");
                return _baseInfoXML.GetAttributeValue(fckImageSite, "serverPath");
            }
        }

        /// <summary>
        /// 编辑器图片目录根目录
        /// </summary>
        public static string FCKEditorDirectoryBasePath
        {
            get
            {
                string fckImageSite = string.Format("imageConfig/fckEditor/imageSite");
                string basePath = _baseInfoXML.GetAttributeValue(fckImageSite, "directoryBasePath");
                // The default "FileUpload" has no "~/" prefix and no slashes, unlike the default
                // of FileUploadBasePath.
                if (ValidationHelper.IsNullOrEmpty(basePath))
                    return "FileUpload";

                return basePath;
            }
        }

        /// <summary>
        /// 编辑器图片站点域名
        /// </summary>
        public static string FCKEditorImageSiteDomain
        {
            get
            {
                string fckImageSite = string.Format("imageConfig/fckEditor/imageSite");
                return _baseInfoXML.GetAttributeValue(fckImageSite, "domain");
            }
        }

        /// <summary>
        /// 编辑器上传图片文件的最大值
        /// 默认值：200KB
        /// </summary>
        public static double FCKEditorMaxFileSize
        {
            get
            {
                string fckMaxFileSize = string.Format("imageConfig/fckEditor/maxFileSize");
                // An empty value gives 200, which the summary calls 200KB. A configured number is
                // returned without unit conversion, so it has to be written in the same unit.
                string value = _baseInfoXML.GetAttributeValue(fckMaxFileSize, "value");
                if (ValidationHelper.IsNullOrEmpty(value))
                    return 200;

                return ConvertHelper.ToDouble(value);
            }
        }

        /// <summary>
        /// 根据图片服务器获取图片域名
        /// </summary>
        /// <param name="imgServer">图片服务器</param>
        /// <returns>对应的图片域名</returns>
        public static string GetImageSiteDomain(string imgServer)
        {
            // Selects the imageSite element whose server attribute equals imgServer. For example,
            // "img1" queries imageConfig/imageSiteMapping/imageSite[@server='img1'] and returns
            // that element's domain attribute.
            string domain = string.Format("imageConfig/imageSiteMapping/imageSite[@server='{0}']", imgServer);
            return _baseInfoXML.GetAttributeValue(domain, "domain");
        }

        /// <summary>
        /// 图片移动里 来源网站的文件路径
        /// </summary>
        public static string WebSitePathByMove
        {
            get
            {
                string webSite = string.Format("imageConfig/imageMove/webSite");
                // The source-site path and the target server and path below are each read from a
                // separate element under imageConfig/imageMove.
                return _baseInfoXML.GetAttributeValue(webSite, "path");
            }
        }

        /// <summary>
        /// 图片移动里 要移动到的站点对应的图片服务器IP
        /// </summary>
        public static string ImageSiteServerByMove
        {
            get
            {
                string imageSite = string.Format("imageConfig/imageMove/imageSite");
                return _baseInfoXML.GetAttributeValue(imageSite, "server");
            }
        }

        /// <summary>
        /// 图片移动里 要移动到的图片服务器对应的主目录
        /// </summary>
        public static string ImageSitePathByMove
        {
            get
            {
                string imageSite = string.Format("imageConfig/imageMove/imageSite");
                return _baseInfoXML.GetAttributeValue(imageSite, "path");
            }
        }

        /// <summary>
        /// 图片移动里 移动缩略图配置
        /// </summary>
        public static bool EnabledThumbMoveSizeList
        {
            get
            {
                string thumbSizes = string.Format("imageConfig/imageMove/thumbSizeList");
                // This flag only reports the enabled attribute. ThumbMoveSizeList reads the sizes
                // whether or not the flag is set.
                string enabled = _baseInfoXML.GetAttributeValue(thumbSizes, "enabled");

                if (ValidationHelper.IsNullOrEmpty(enabled))
                    return false;

                return ConvertHelper.ToBoolean(enabled);
            }
        }

        /// <summary>
        /// 图片移动里 移动缩略图配置
        /// </summary>
        public static Size[] ThumbMoveSizeList
        {
            get
            {
                string thumbSizes = string.Format("imageConfig/imageMove/thumbSizeList");
                // Each non-comment child of thumbSizeList becomes a Size; child element names are
                // not checked. Example: a child with width="100" and height="80" gives Size(100,
                // 80).
                XmlNode xml = _baseInfoXML.GetNode(thumbSizes);

                List<Size> sizes = new List<Size>();
                foreach (XmlNode node in xml.ChildNodes)
                {
                    if (node.NodeType == XmlNodeType.Comment)
                        continue;

                    // A child without a width or height attribute makes .Value throw, and this
                    // getter does not catch it.
                    Size s = new Size(ConvertHelper.ToDouble(node.Attributes["width"].Value),
                        ConvertHelper.ToDouble(node.Attributes["height"].Value));
                    sizes.Add(s);
                }

                return sizes.ToArray();
            }
        }

        /// <summary>
        /// 图片移动里 是否转化为拼音
        /// </summary>
        public static bool IsTranslationToPinYin
        {
            get
            {
                string isPinYin = string.Format("imageConfig/imageMove/isTranslationToPinYin");
                // Empty or missing means false; any other text goes through
                // ConvertHelper.ToBoolean.
                string value = _baseInfoXML.GetAttributeValue(isPinYin, "value");
                if (ValidationHelper.IsNullOrEmpty(value))
                    return false;

                return ConvertHelper.ToBoolean(value);
            }
        }

        /// <summary>
        /// 图片移动里 每次移动数量
        /// </summary>
        public static int MoveImageCount
        {
            get
            {
                string moveCount = string.Format("imageConfig/imageMove/moveCount");
                // Empty or missing gives 0; any other text goes through ConvertHelper.ToInt32.
                string value = _baseInfoXML.GetAttributeValue(moveCount, "value");
                if (ValidationHelper.IsNullOrEmpty(value))
                    return 0;

                return ConvertHelper.ToInt32(value);
            }
        }

        /// <summary>
        /// 清理删除图片 图片服务器
        /// </summary>
        public static string ImageServerByClear
        {
            get
            {
                string clearImages = string.Format("imageConfig/clearDeletedImage");
                // Returns the server attribute of imageConfig/clearDeletedImage as written, with
                // no default.
                return _baseInfoXML.GetAttributeValue(clearImages, "server");
            }
        }

        #endregion
    }
}
