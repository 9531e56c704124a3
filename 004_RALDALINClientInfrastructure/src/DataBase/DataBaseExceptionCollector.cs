using System;
using System.Collections.Concurrent;

namespace RALDALIN.Client.Infrastructure.DataBase
{
    /// <summary>
    /// 功能：数据库异常收集
    /// 数据库操作类出错时按实例标识(DataBaseKey)把异常放入队列；同步服务登记每个库所属的店铺信息，
    /// 再从队列中取出异常，按登记的店铺信息上传。
    /// </summary>
    public static class DataBaseExceptionCollector
    {
        /// <summary>
        /// 待上传的异常队列
        /// </summary>
        public static ConcurrentQueue<DbExcepitonParam> exceptionQueue = new ConcurrentQueue<DbExcepitonParam>();

        /// <summary>
        /// 已登记的店铺信息（键为数据库实例标识）
        /// </summary>
        private static readonly ConcurrentDictionary<string, ExcepitonShopInfo> _shopInfos = new ConcurrentDictionary<string, ExcepitonShopInfo>();

        /// <summary>
        /// 登记数据库所属的店铺信息，同一个库再次登记时覆盖
        /// </summary>
        /// <param name="db">数据库操作类实例</param>
        /// <param name="shopInfo">店铺信息</param>
        public static void RegistorEcShopInfo(IDataBase db, ExcepitonShopInfo shopInfo)
        {
            // Entries are keyed by DataBaseKey, so each database instance holds one shop entry and
            // re-registering replaces it. A null key throws.
            _shopInfos[db.DataBaseKey] = shopInfo;
        }

        /// <summary>
        /// 收集异常（放入待上传队列）
        /// </summary>
        /// <param name="dataBaseKey">数据库实例标识</param>
        /// <param name="error">异常</param>
        public static void UploadExcepiton(string dataBaseKey, Exception error)
        {
            // There is no de-duplication: each call queues a separate entry. The shop lookup
            // happens only when the entry is read, so registering afterwards still applies.
            exceptionQueue.Enqueue(new DbExcepitonParam { dataBaseKey = dataBaseKey, error = error });
        }

        /// <summary>
        /// 取得异常所属库登记的店铺信息，未登记时返回null
        /// </summary>
        public static ExcepitonShopInfo GetExcepitonShopInfo(DbExcepitonParam param)
        {
            ExcepitonShopInfo shopInfo;
            // TryGetValue leaves shopInfo null for an unregistered key, and a null dataBaseKey
            // throws ArgumentNullException.
            _shopInfos.TryGetValue(param.dataBaseKey, out shopInfo);
            return shopInfo;
        }
    }

    /// <summary>
    /// 队列中的一条数据库异常
    /// </summary>
    public class DbExcepitonParam
    {
        /// <summary>
        /// 数据库实例标识
        /// </summary>
        public string dataBaseKey { get; set; }
        /// <summary>
        /// 异常
        /// </summary>
        public Exception error { get; set; }
    }

    /// <summary>
    /// 上传异常时使用的店铺信息
    /// </summary>
    public class ExcepitonShopInfo
    {
        public int ShopId { get; set; }
        public string appId { get; set; }
        public string secret { get; set; }
        public string token { get; set; }
        /// <summary>
        /// ERP版本
        /// </summary>
        public string version { get; set; }
    }
}
