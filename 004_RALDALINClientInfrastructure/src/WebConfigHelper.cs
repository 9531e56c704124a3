/*
 * Finds the site's Web.config and each shop's Web.config relative to the application's base
 * directory, and reads or writes their appSettings and connectionStrings. Most lookups try the
 * outer directory first and fall back to the inner one. GetBaseInfoXMLPath and
 * GetAppDataConfigPath look nearer first. Each call opens the file again through
 * OpenMappedExeConfiguration, so nothing is cached and a Save is seen by the next read.
 * appSettings lookups all go through FindSetting, and the site-level getters end in
 * GetSiteAppSetting, which turns any failure into an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Configuration;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Infrastructure
{
    public class WebConfigHelper
    {
        /// <summary>
        /// 基础数据xml存放路径
        /// </summary>
        /// <returns></returns>
        public static string GetBaseInfoXMLPath()
        {
            // BaseInfo.xml is looked for in app_data under the base directory, then under its
            // parent. The fallback path is returned even if that file is missing too.
            string basePath = AppDomain.CurrentDomain.BaseDirectory;
            string dataPath = System.IO.Path.Combine(basePath, "app_data", "BaseInfo.xml");
            if (!System.IO.File.Exists(dataPath))
            {
                // The trailing separator is removed first, otherwise GetParent would return the
                // same directory instead of its parent.
                basePath = basePath.TrimEnd('\\', '/');
                basePath = System.IO.Directory.GetParent(basePath).FullName;
                dataPath = System.IO.Path.Combine(basePath, "app_data", "BaseInfo.xml");
            }
            return dataPath;
        }

        public static Configuration GetWebConfig()
        {
            string webPath = AppDomain.CurrentDomain.BaseDirectory;
            // For a base directory such as X\bin\ that ends in a separator, GetParent yields X\bin
            // and .Parent yields X. So X\Web.config is tried before X\bin\Web.config, and the
            // fallback is not checked for existence.
            string configPath = System.IO.Path.Combine(System.IO.Directory.GetParent(webPath).Parent.FullName, "Web.config");
            //判断一级目录不存在情况
            if (!System.IO.File.Exists(configPath))
            {
                configPath = System.IO.Path.Combine(System.IO.Directory.GetParent(webPath).FullName, "Web.config");
            }
            ExeConfigurationFileMap configMap = new ExeConfigurationFileMap();
            configMap.ExeConfigFilename = configPath;
            // Mapping ExeConfigFilename lets any path be opened as a standalone Configuration
            // whose Save writes back to that same file.
            return ConfigurationManager.OpenMappedExeConfiguration(configMap, ConfigurationUserLevel.None);
        }

        private static AppSettingsSection GetAppSettingsSection(Configuration configuration)
        {
            string sectionName = "appSettings";
            // Every reader and writer in this class reaches the appSettings section of the opened
            // file through this cast.
            return (AppSettingsSection)configuration.GetSection(sectionName);
        }

        public static string GetAppSetting(string attrName)
        {
            // Site-level read, so it follows GetSiteAppSetting's rule: an empty string for a
            // missing key or for any error.
            return GetSiteAppSetting(attrName);
        }

        public static string GetAppSetting(string cfgpath, string attrName)
        {
            // Errors while opening cfgpath are not caught here, unlike the site-level read; only a
            // missing key becomes an empty string.
            AppSettingsSection section = GetAppSettingsSection(GetWebConfigByPath(cfgpath));
            KeyValueConfigurationElement setting = FindSetting(section, attrName);
            if (setting == null)
            {
                return "";
            }
            return setting.Value;
        }

        /// <summary>
        /// The setting by its name, ignoring case as .NET's settings collection does (Mono's
        /// matches the case exactly, and the programs read some names in several spellings).
        /// </summary>
        private static KeyValueConfigurationElement FindSetting(AppSettingsSection section, string attrName)
        {
            // The exact-name lookup comes first, and the scan over AllKeys runs only when it
            // misses. If several spellings exist, the first key that matches ignoring case wins. A
            // null attrName skips the scan.
            KeyValueConfigurationElement setting = section.Settings[attrName];
            if (setting == null && attrName != null)
            {
                string key = section.Settings.AllKeys.FirstOrDefault(k => string.Equals(k, attrName, StringComparison.OrdinalIgnoreCase));
                setting = key == null ? null : section.Settings[key];
            }
            return setting;
        }

        public static string GetVersion()
        {
            return GetAppSetting("Version");
        }

        public static void SetAppSetting(string key, string value)
        {
            Configuration config = GetWebConfig();
            AppSettingsSection section = GetAppSettingsSection(config);
            KeyValueConfigurationElement setting = FindSetting(section, key);
            // A found key keeps its stored spelling and only its value changes; a missing key is
            // added under the spelling given here.
            if (setting != null)
            {
                setting.Value = value;
                config.Save(ConfigurationSaveMode.Minimal);
            }
            else
            {
                section.Settings.Add(key, value);
                config.Save(ConfigurationSaveMode.Modified);
            }
        }

        public static void SetAppSetting(string cfgpath, string key, string value)
        {
            // Same update-or-add rule as the site overload, applied to the file at cfgpath.
            Configuration config = GetWebConfigByPath(cfgpath);
            AppSettingsSection section = GetAppSettingsSection(config);
            KeyValueConfigurationElement setting = FindSetting(section, key);
            if (setting != null)
            {
                setting.Value = value;
                config.Save(ConfigurationSaveMode.Minimal);
            }
            else
            {
                section.Settings.Add(key, value);
                config.Save(ConfigurationSaveMode.Modified);
            }
        }

        public static void SetConnectionString(string connection)
        {
            Configuration config = GetWebConfig();
            // The SyncToolDB entry must already exist in the site Web.config. This overload only
            // changes it, while the three-argument overload adds a missing entry.
            config.ConnectionStrings.ConnectionStrings["SyncToolDB"].ConnectionString = connection;
            config.Save(ConfigurationSaveMode.Minimal);
        }

        public static void SetConnectionString(string cfgPath, string connection)
        {
            SetConnectionString(cfgPath, connection, "SyncToolDB");
        }

        public static void SetConnectionString(string cfgPath, string connection, string key)
        {
            Configuration config = GetWebConfigByPath(cfgPath);
            // A missing entry is created under key and saved; an existing one only has its
            // connection string replaced.
            if (config.ConnectionStrings.ConnectionStrings[key] == null)
            {
                ConnectionStringSettings conn = new ConnectionStringSettings();
                conn.Name = key;
                conn.ConnectionString = connection;
                config.ConnectionStrings.ConnectionStrings.Add(conn);
                config.Save(ConfigurationSaveMode.Modified);
            }
            else
            {
                config.ConnectionStrings.ConnectionStrings[key].ConnectionString = connection;
                config.Save(ConfigurationSaveMode.Minimal);
            }
        }

        public static string GetConnectionString()
        {
            return GetConnectionStringByKey("SyncToolDB");
        }

        public static string GetConnectionStringByKey(string key)
        {
            Configuration config = GetWebConfig();
            // The key must exist in the site Web.config. Unlike GetConnectionString(shopID, key),
            // there is no empty-string fallback.
            return config.ConnectionStrings.ConnectionStrings[key].ConnectionString;
        }

        /// <summary>
        /// 获取站点web.config配置文件
        /// </summary>
        /// <returns></returns>
        public static Configuration GetWebConfig(string shopID)
        {
            // shopID is used directly as a folder name under App_Data\User.
            string configPath = GetWebConfigPath(shopID);
            ExeConfigurationFileMap configMap = new ExeConfigurationFileMap();
            configMap.ExeConfigFilename = configPath;
            return ConfigurationManager.OpenMappedExeConfiguration(configMap, ConfigurationUserLevel.None);
        }

        public static string GetWebConfigPath(string shopID)
        {
            string webPath = AppDomain.CurrentDomain.BaseDirectory;
            // The outer directory is tried first, then the inner one, and the fallback is returned
            // without an existence check. For example, shop 12 resolves to a path ending in
            // App_Data\User\12\Web.config.
            string configPath = System.IO.Path.Combine(new string[] { System.IO.Directory.GetParent(webPath).Parent.FullName, "App_Data", "User", shopID, "Web.config" });
            //判断一级目录不存在情况
            if (!System.IO.File.Exists(configPath))
            {
                configPath = System.IO.Path.Combine(new string[] { System.IO.Directory.GetParent(webPath).FullName, "App_Data", "User", shopID, "Web.config" });
            }
            return configPath;
        }

        /// <summary>
        /// 获取WebSite目录路径
        /// </summary>
        /// <returns></returns>
        public static string GetAppDataConfigPath()
        {
            string webPath = AppDomain.CurrentDomain.BaseDirectory;
            // The order is the reverse of the Web.config lookups: GetParent(webPath) is tried
            // first, and its Parent is used only if that App_Data folder is missing.
            string configPath = System.IO.Path.Combine(System.IO.Directory.GetParent(webPath).FullName, "App_Data");
            //判断三级目录不存在情况
            if (!System.IO.Directory.Exists(configPath))
            {
                configPath = System.IO.Path.Combine(System.IO.Directory.GetParent(webPath).Parent.FullName, "App_Data");
            }
            return configPath;
        }

        /// <summary>
        /// 获取指定路径站点Web.config配置文件
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static Configuration GetWebConfigByPath(string path)
        {
            ExeConfigurationFileMap configMap = new ExeConfigurationFileMap();
            configMap.ExeConfigFilename = path;
            return ConfigurationManager.OpenMappedExeConfiguration(configMap, ConfigurationUserLevel.None);
        }

        public static List<Configuration> GetWebConfigList()
        {
            string webPath = AppDomain.CurrentDomain.BaseDirectory;
            // Stores are listed from App_Data\User two levels up, falling back to one level up.
            string userPath = System.IO.Path.Combine(new string[] { System.IO.Directory.GetParent(webPath).Parent.FullName, "App_Data", "User" });
            if (!System.IO.Directory.Exists(userPath))
            {
                userPath = System.IO.Path.Combine(new string[] { System.IO.Directory.GetParent(webPath).FullName, "App_Data", "User" });
            }
            // One Configuration is opened for each entry returned by FileHelper.GetDirectories, in
            // that order, with no check that its Web.config exists.
            string[] userDirList = FileHelper.GetDirectories(userPath);
            List<Configuration> configs = new List<Configuration>();
            var length = userDirList.Length;
            for (int i = 0; i < length; i++)
            {
                string configPath = System.IO.Path.Combine(userPath, userDirList[i], "Web.config");
                ExeConfigurationFileMap configMap = new ExeConfigurationFileMap();
                configMap.ExeConfigFilename = configPath;
                configs.Add(ConfigurationManager.OpenMappedExeConfiguration(configMap, ConfigurationUserLevel.None));
            }
            return configs;
        }

        public static string GetConnectionString(string shopID)
        {
            return GetConnectionString(shopID, "SyncToolDB");
        }

        public static string GetConnectionString(string shopID, string key)
        {
            Configuration config = GetWebConfig(shopID);
            // A missing key gives an empty string, so callers test for "" instead of catching a
            // failure.
            if (config == null)
            {
                return "";
            }
            if (config.ConnectionStrings.ConnectionStrings[key] == null)
            {
                return "";
            }
            return config.ConnectionStrings.ConnectionStrings[key].ConnectionString;
        }

        public static List<string> GetConnectionStringList()
        {
            List<string> connections = new List<string>();
            List<Configuration> configs = GetWebConfigList();
            if (configs != null)
            {
                foreach (Configuration config in configs)
                {
                    // Every shop's config must hold a SyncToolDB entry. The list follows
                    // GetWebConfigList's order, one string per shop folder.
                    connections.Add(config.ConnectionStrings.ConnectionStrings["SyncToolDB"].ConnectionString);
                }
            }
            return connections;
        }

        public static string GetappSettings(string shopID, string attrName)
        {
            // Same result as GetShopAppSettings for the same arguments.
            return GetShopAppSettings(shopID, attrName);
        }

        public static string GetShopAppSettings(string shopID, string attrName)
        {
            // Returns an empty string when the key is absent; errors while opening the shop file
            // are not caught.
            AppSettingsSection section = GetAppSettingsSection(GetWebConfig(shopID));
            KeyValueConfigurationElement setting = FindSetting(section, attrName);
            if (setting == null)
            {
                return "";
            }
            return setting.Value;
        }

        public static void SetShopAppSetting(int shopID, string key, string value)
        {
            // The numeric shop ID becomes the folder name through ToString, so 7 gives folder 7.
            // After that, the same update-or-add rule as SetAppSetting applies.
            Configuration config = GetWebConfig(shopID.ToString());
            AppSettingsSection section = GetAppSettingsSection(config);
            KeyValueConfigurationElement setting = FindSetting(section, key);
            if (setting != null)
            {
                setting.Value = value;
                config.Save(ConfigurationSaveMode.Minimal);
            }
            else
            {
                section.Settings.Add(key, value);
                config.Save(ConfigurationSaveMode.Modified);
            }
        }

        /// <summary>
        /// 通过App-data下配置文件
        /// </summary>
        /// <param name="shopID"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string GetShopAppOtherConfigFlie(int shopID, string fileName)
        {
            string webPath = AppDomain.CurrentDomain.BaseDirectory;
            // Same outer-then-inner search as GetWebConfigPath, for any file in the shop folder.
            // An empty string means neither copy exists.
            string configPath = System.IO.Path.Combine(new string[] { System.IO.Directory.GetParent(webPath).Parent.FullName, "App_Data", "User", shopID.ToString(), fileName });
            if (!System.IO.File.Exists(configPath))
            {
                configPath = System.IO.Path.Combine(new string[] { System.IO.Directory.GetParent(webPath).FullName, "App_Data", "User", shopID.ToString(), fileName });
            }
            if (!System.IO.File.Exists(configPath))
            {
                return "";
            }
            return FileHelper.GetString(configPath, false);
        }

        public static T GetShopAppOtherConfigFlie<T>(int shopID, System.Text.Encoding encoding, string fileName)
        {
            string webPath = AppDomain.CurrentDomain.BaseDirectory;
            string configPath = System.IO.Path.Combine(new string[] { System.IO.Directory.GetParent(webPath).Parent.FullName, "App_Data", "User", shopID.ToString(), fileName });
            if (!System.IO.File.Exists(configPath))
            {
                configPath = System.IO.Path.Combine(new string[] { System.IO.Directory.GetParent(webPath).FullName, "App_Data", "User", shopID.ToString(), fileName });
            }
            if (!System.IO.File.Exists(configPath))
            {
                return default(T);
            }
            // The file is read with the given encoding and turned into T from JSON by
            // ParseFormJson. default(T), such as null for a class, means neither copy exists.
            return FileHelper.GetString(configPath, encoding, false).ParseFormJson<T>();
        }
        /// <summary>
        /// 返回一个同步工具的配置选项(仅展示端)
        /// </summary>
        /// <param name="attrName"></param>
        /// <returns></returns>
        public static string GetSiteAppSetting(string attrName)
        {
            // Every exception, whether from opening or parsing the file or from the lookup, ends
            // in the catch as an empty string. So "" can mean either an absent key or a failed
            // read.
            try
            {
                Configuration config = GetWebConfig();
                if (config == null)
                {
                    return "";
                }
                AppSettingsSection section = GetAppSettingsSection(config);
                KeyValueConfigurationElement setting = FindSetting(section, attrName);
                if (setting == null)
                {
                    return "";
                }
                return setting.Value;
            }
            catch
            {
                return "";
            }
        }

    }
}
