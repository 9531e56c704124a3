/*
 * Stores, reads and removes objects in the ASP.NET cache. It uses the current request's cache when
 * there is one, and HttpRuntime.Cache otherwise. Every key is trimmed and lower-cased before use,
 * so differently spaced or cased spellings reach one entry. Entries expire either after a number
 * of seconds, or only when a dependency fires: a file, or one or more SQL tables whose change
 * notifications are switched on just before insertion. Failures are written to the log rather than
 * thrown, so callers see a missing entry instead of an exception.
 */
namespace RALDALIN.Client.Infrastructure
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Web;
    using System.Web.Caching;

    /// <summary>
    /// CacheHelper 相关操作类
    /// </summary>
    public sealed class CacheHelper
    {

        /// <summary>
        /// 设置缓存对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key">缓存键</param>
        /// <param name="target">缓存对象</param>
        /// <param name="time">过期时间，单位：秒</param>
        public static void SetCacheBySeconds<T>(string key, T target, double time)
        {
            // Nothing is stored when the key or target counts as empty by ValidationHelper.
            if (ValidationHelper.IsNullOrEmpty(key) || ValidationHelper.IsNullOrEmpty(target))
            {
                return;
            }

            try
            {
                if (HttpContext.Current != null)
                {
                    // Absolute expiry is now plus time seconds, so time 60 drops the entry a
                    // minute after insertion; Insert replaces any item already stored under the
                    // same normalised key.
                    HttpContext.Current.Cache.Insert(key.Trim().ToLower(), target, null, DateTime.Now.AddSeconds(time), System.Web.Caching.Cache.NoSlidingExpiration);
                }
                else if (HttpRuntime.Cache != null)
                {
                    HttpRuntime.Cache.Insert(key.Trim().ToLower(), target, null, DateTime.Now.AddSeconds(time), System.Web.Caching.Cache.NoSlidingExpiration);
                }
            }
            catch (Exception ex)
            {
                // The error is logged with the key and not rethrown, so the caller cannot tell
                // that storing failed.
                ILog log = LogHelper.GetLogger();
                log.Caption = "设置缓存对象失败";
                log.Content.AppendNewLine("key:{0}", key);
                log.WriteTraceLog(ex);
            }
        }

        /// <summary>
        /// 设置文件依赖缓存
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key">缓存键</param>
        /// <param name="target">缓存对象</param>
        /// <param name="dependencyFilePath">文件依赖路径</param>
        public static void SetCache<T>(string key, T target, string dependencyFilePath)
        {
            // The entry is removed from the cache when the file at dependencyFilePath changes.
            CacheDependency dependency = new CacheDependency(dependencyFilePath);

            SetCache(key, target, dependency);
        }

        /// <summary>
        /// 设置文件依赖缓存
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key">缓存键</param>
        /// <param name="target">缓存对象</param>
        /// <param name="dependency">文件依赖</param>
        private static void SetCache<T>(string key, T target, CacheDependency dependency)
        {
            // Key and target are checked here for all dependency-based inserts, including the SQL
            // ones.
            if (ValidationHelper.IsNullOrEmpty(key) || ValidationHelper.IsNullOrEmpty(target))
            {
                return;
            }

            try
            {
                if (HttpContext.Current != null)
                {
                    // With no absolute or sliding expiration, the entry stays until its dependency
                    // fires or the cache evicts it under memory pressure.
                    HttpContext.Current.Cache.Insert(key.Trim().ToLower(), target, dependency, System.Web.Caching.Cache.NoAbsoluteExpiration, System.Web.Caching.Cache.NoSlidingExpiration, CacheItemPriority.Normal, null);
                }
                else if (HttpRuntime.Cache != null)
                {
                    HttpRuntime.Cache.Insert(key.Trim().ToLower(), target, dependency, System.Web.Caching.Cache.NoAbsoluteExpiration, System.Web.Caching.Cache.NoSlidingExpiration, CacheItemPriority.Normal, null);
                }
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "设置缓存对象失败";
                log.Content.AppendNewLine("key:{0}", key);
                log.WriteTraceLog(ex);
            }
        }

        /// <summary>
        /// 设置基于指定数据连接字符串名称和数据表名称的Sql缓存依赖缓存
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key">缓存键</param>
        /// <param name="target">缓存对象</param>
        /// <param name="sqlCacheDependencyDatabaseName">Sql缓存依赖的数据库名称</param>
        /// <param name="tableNames">表名称</param>
        public static void SetCacheBySql<T>(string key, T target, string sqlCacheDependencyDatabaseName, string[] tableNames)
        {
            // Returns without caching when the database name or table list is empty; the key and
            // target are checked later in SetCache.
            if (ValidationHelper.IsNullOrEmpty(sqlCacheDependencyDatabaseName) || ValidationHelper.IsNullOrEmpty(tableNames) || tableNames.Length == 0)
            {
                return;
            }

            //1. 开启数据库缓存依赖 不用在app启动的时候统一开启 防止频繁读数据库
            //2. 设置缓存对象，设置缓存过期时间为永不过期
            //3. 设置基于数据表的依赖缓存
            
            EnableSqlCacheDependency(sqlCacheDependencyDatabaseName, tableNames);

            // One table uses a single SqlCacheDependency; several tables, such as Orders and
            // Users, are combined so that a change to any of them invalidates the entry.
            if (tableNames.Length == 1)
            {
                var dependency = new SqlCacheDependency(sqlCacheDependencyDatabaseName, tableNames[0]);

                SetCache(key, target, dependency);
            }
            else
            {
                //依赖多个表
                AggregateCacheDependency acd = new AggregateCacheDependency();

                foreach (var tableName in tableNames)
                {
                    acd.Add(new CacheDependency[]{new SqlCacheDependency(sqlCacheDependencyDatabaseName, tableName)});
                }

                SetCache(key, target, acd);
            }
        }

        /// <summary>
        /// 设置基于默认数据连接字符串名称和数据表名称的Sql缓存依赖缓存
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key">缓存键</param>
        /// <param name="target">缓存对象</param>
        /// <param name="tableNames">表名称</param>
        public static void SetCacheBySql<T>(string key, T target, string[] tableNames)
        {
            // The database name comes from BaseInfo's default, then flows into the array overload.
            string sqlCacheDependencyDatabaseName = BaseInfo.GetDefaultSqlCacheDependencyDatabaseName();

            SetCacheBySql(key, target, sqlCacheDependencyDatabaseName, tableNames);
        }

        /// <summary>
        /// 设置基于指定数据连接字符串名称和数据表名称的Sql缓存依赖缓存
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key">缓存键</param>
        /// <param name="target">缓存对象</param>
        /// <param name="sqlCacheDependencyDatabaseName">Sql缓存依赖的数据库名称</param>
        /// <param name="tableName">表名称</param>
        public static void SetCacheBySql<T>(string key, T target, string sqlCacheDependencyDatabaseName, string tableName)
        {
            // The single table is wrapped in a one-element array so the array overload does all
            // the work.
            SetCacheBySql(key, target, sqlCacheDependencyDatabaseName, new string[] { tableName });
        }

        /// <summary>
        /// 设置基于默认数据连接字符串名称和数据表名称的Sql缓存依赖缓存
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key">缓存键</param>
        /// <param name="target">缓存对象</param>
        /// <param name="tableName">表名称</param>
        public static void SetCacheBySql<T>(string key, T target, string tableName)
        {
            // Wraps the table in an array and falls through to the default-database overload.
            SetCacheBySql(key, target, new string[] { tableName });
        }

        /// <summary>
        /// 获取缓存对象
        /// </summary>
        /// <typeparam name="T">类</typeparam>
        /// <param name="key">缓存键</param>
        /// <returns>T:类</returns>
        public static T GetCache<T>(string key) where T : class
        {
            // A null or empty key returns null without touching the cache.
            if (ValidationHelper.IsNullOrEmpty(key))
            {
                return null;
            }

            try
            {
                if (HttpContext.Current != null)
                {
                    // The stored object is passed through ConvertHelper.ConvertTo to produce a T.
                    return ConvertHelper.ConvertTo<T>(HttpContext.Current.Cache.Get(key.Trim().ToLower()));
                }
                else if (HttpRuntime.Cache != null)
                {
                    return ConvertHelper.ConvertTo<T>(HttpRuntime.Cache.Get(key.Trim().ToLower()));
                }

                // With neither cache available, the result is null.
                return null;
            }
            catch (Exception ex)
            {
                // Errors are logged and turned into null, so null means either missing or failed.
                ILog log = LogHelper.GetLogger();
                log.Caption = "获取缓存对象失败";
                log.Content.AppendNewLine("key:{0}", key);
                log.WriteTraceLog(ex);

                return null;
            }
        }

        /// <summary>
        /// 判断缓存是否存在
        /// </summary>
        /// <param name="key">缓存键</param>
        /// <returns>true:存在，false：不存在</returns>
        public static bool Contains(string key)
        {
            if (ValidationHelper.IsNullOrEmpty(key))
            {
                return false;
            }

            try
            {
                if (HttpContext.Current != null)
                {
                    // An entry counts as present only when its stored value is non-empty by
                    // ValidationHelper; any exception gives false.
                    return !ValidationHelper.IsNullOrEmpty(HttpContext.Current.Cache.Get(key.Trim().ToLower()));
                }
                else if (HttpRuntime.Cache != null)
                {
                    return !ValidationHelper.IsNullOrEmpty(HttpRuntime.Cache.Get(key.Trim().ToLower()));
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 移除指定缓存
        /// </summary>
        /// <param name="key">缓存键</param>
        public static void RemoveCache(string key)
        {
            if (ValidationHelper.IsNullOrEmpty(key))
            {
                return;
            }

            try
            {
                // The key is checked through Contains, which also trims; removal happens only when
                // an entry was found.
                if (Contains(key.ToLower()))
                {
                    if (HttpContext.Current != null)
                    {
                        HttpContext.Current.Cache.Remove(key.ToLower());
                    }
                    else if (HttpRuntime.Cache != null)
                    {
                        HttpRuntime.Cache.Remove(key.ToLower());
                    }
                }
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "移除缓存对象失败";
                log.Content.AppendNewLine("key:{0}", key);
                log.WriteTraceLog(ex);
            }
        }

        /// <summary>
        /// 清空缓存
        /// </summary>
        public static void ClearCaches()
        {
            try
            {
                // The enumerator is taken from the same cache that the removals below are made
                // against.
                IDictionaryEnumerator IDE = HttpContext.Current != null ? HttpContext.Current.Cache.GetEnumerator() : HttpRuntime.Cache.GetEnumerator();

                while (IDE.MoveNext())
                {
                    if (HttpContext.Current != null)
                    {
                        HttpContext.Current.Cache.Remove(IDE.Key.ToString());
                    }
                    else if (HttpRuntime.Cache != null)
                    {
                        HttpRuntime.Cache.Remove(IDE.Key.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "清空全部缓存对象失败";
                // Clearing stops at the first failure, and the failure is only logged.
                log.WriteTraceLog(ex);
            }
        }

        /// <summary>
        /// 为指定数据库中的表开启数据库缓存依赖支持
        /// </summary>
        /// <param name="sqlCacheDependencyDatabaseName">Sql缓存依赖数据库名称</param>
        /// <param name="tableNames">表名集合</param>
        private static void EnableSqlCacheDependency(string sqlCacheDependencyDatabaseName, string[] tableNames)
        {
            try
            {
                // The connection string is looked up by the dependency's database name; when none
                // is configured, no tables are enabled and the method returns.
                string connectionString = BaseInfo.GetSqlCacheDependencyDatabaseConString(sqlCacheDependencyDatabaseName);
                if (ValidationHelper.IsNullOrEmpty(connectionString))
                {
                    return;
                }

                //已配置SQL缓存依赖的数据表
                var oldNameList = new List<string>(SqlCacheDependencyAdmin.GetTablesEnabledForNotifications(connectionString));
                var newNameList = new List<string>();

                foreach (var name in tableNames)
                {
                    // Only tables not yet enabled are passed on; with Orders already enabled and
                    // Orders and Users requested, only Users is enabled.
                    if (!oldNameList.Contains(name))
                    {
                        newNameList.Add(name);
                    }
                }

                if (newNameList.Count > 0)
                {
                    SqlCacheDependencyAdmin.EnableTableForNotifications(connectionString, newNameList.ToArray());
                }
            }
            catch (Exception ex)
            {
                // A failure here is only logged, and SetCacheBySql still goes on to insert the
                // entry with its SQL dependency.
                ILog log = LogHelper.GetLogger();
                log.Caption = "为表开启数据库缓存依赖失败";
                log.Content.AppendNewLine("Sql缓存依赖名:{0}", sqlCacheDependencyDatabaseName);
                log.WriteTraceLog(ex);
            }
        }
    }
}
