/*
 * Maps a version string to an implementation name using XML lists of CodeImplementedMapper. Each
 * list is read from App_Data/Mapper/<text before the first dot of version>/<ClassName>.xml. Parsed
 * lists are cached in a static Hashtable keyed by version and class name, under one shared lock.
 * If the file is missing, or no entry's VersionCode equals the version, the version comes back
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version
{
    /// <summary>
    /// 版本对照表
    /// </summary>
    public class SyncFactoryHelper
    {
        private static object _lck = new object();

        private static System.Collections.Hashtable versionLink = null;

        /// <summary>
        /// 获取版本信息
        /// </summary>
        /// <param name="name"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        public static string GetVersionMapper(SyncFactory.ClassName name, string version)
        {
            version = GetCahche(name, version);
            return version;
        }

        /// <summary>
        /// 获得项目目录
        /// </summary>
        public static string GetAppDataConfigPath()
        {
            // App_Data is looked for first under the directory GetParent returns for the base
            // directory, then under that directory's parent. The second path is returned even if
            // it does not exist either.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            string rootpath = System.IO.Path.Combine(System.IO.Directory.GetParent(dir).FullName, "App_Data");
            if (!System.IO.Directory.Exists(rootpath))
            {
                rootpath = System.IO.Path.Combine(System.IO.Directory.GetParent(dir).Parent.FullName, "App_Data");
            }
            return rootpath;
        }

        /// <summary>
        /// 缓存对照表
        /// </summary>
        /// <param name="name"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        private static string GetCahche(SyncFactory.ClassName name, string version)
        {
            // The lock serialises both creating the table and the check-then-add step, so two
            // threads cannot add the same key twice.
            lock (_lck)
            {
                if (versionLink == null)
                {
                    versionLink = new System.Collections.Hashtable();
                }
                // The cache key joins version and class name, for example "1.2" and X give
                // "1.2.X".
                var enumName = version + "." + name.ToString();
                System.Collections.Generic.List<CodeImplementedMapper> m = null;

                if (!versionLink.ContainsKey(enumName))
                {
                    m = GetXml(name, version);
                    // A null result for a missing file is cached too, so that file is not checked
                    // again while the process runs.
                    versionLink.Add(enumName, m);
                }
                else
                {
                    m = (List<CodeImplementedMapper>)versionLink[enumName];
                }

                if (m != null)
                {
                    // Matching compares the full version string with VersionCode, while the file
                    // was chosen only by the text before the first dot.
                    var data = m.Find(x => x.VersionCode == version);
                    version = data != null ? data.Implemented : version;
                }

                return version;

            }
        }

        public static List<CodeImplementedMapper> GetXml(SyncFactory.ClassName name, string version)
        {
            // The lock is re-entrant, so calling this from inside GetCahche while the lock is held
            // does not deadlock.
            lock (_lck)
            {
                // With no dot, temp[0] is the whole version string. A null version throws here.
                string[] temp = version.Split('.');
                var dataPath = GetAppDataConfigPath();
                dataPath = dataPath + "/Mapper/" + temp[0] + "/" + name.ToString() + ".xml";
                if (!File.Exists(dataPath))
                {
                    return null;
                }
                var result = dataPath.PareFormXMLByPath<System.Collections.Generic.List<CodeImplementedMapper>>(true);
                return result;
            }
        }
    }
}
