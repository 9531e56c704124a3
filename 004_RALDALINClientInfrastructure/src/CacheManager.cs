/*
 * Wraps CacheHelper behind the BaseInfo.EnabledCache switch: when caching is off, reads return
 * null and writes and removals do nothing.
 */
namespace RALDALIN.Client.Infrastructure
{
    /// <summary>
    /// 缓存管理器
    /// </summary>
    public class CacheManager 
    {
        /// <summary>
        /// 获取缓存对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheKey">缓存键</param>
        /// <returns></returns>
        public static T GetCache<T>(string cacheKey) where T : class
        {
            // A disabled cache or empty key returns null, just as a missing entry would.
            if (!BaseInfo.EnabledCache || ValidationHelper.IsNullOrEmpty(cacheKey))
            {
                return null;
            }

            return CacheHelper.GetCache<T>(cacheKey);
        }

        /// <summary>
        /// 设置缓存对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheKey">缓存键</param>
        /// <param name="target">缓存对象</param>
        /// <param name="time">过期时间，单位：秒</param>
        public static void SetCache<T>(string cacheKey, T target, double time)
        {
            if (!BaseInfo.EnabledCache || ValidationHelper.IsNullOrEmpty(cacheKey) || ValidationHelper.IsNullOrEmpty(target))
            {
                return;
            }

            // Any existing entry is removed first, so the new value starts a fresh timed expiry.
            if (CacheHelper.Contains(cacheKey))
            {
                CacheHelper.RemoveCache(cacheKey);
            }

            // The expiry is absolute, so time is counted in seconds from this insert.
            CacheHelper.SetCacheBySeconds(cacheKey, target, time);
        }

        /// <summary>
        /// 移除缓存
        /// </summary>
        /// <param name="cacheKey"></param>
        public static void RemoveCache<T>(string cacheKey)
        {
            if (!BaseInfo.EnabledCache || ValidationHelper.IsNullOrEmpty(cacheKey))
            {
                return;
            }

            CacheHelper.RemoveCache(cacheKey);
        }
    }
}
