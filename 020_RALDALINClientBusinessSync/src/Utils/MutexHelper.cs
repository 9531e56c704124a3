using System.Threading;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.Utils
{
    /// <summary>
    /// 单据锁：同一个单号的导入在本机同一时间只运行一个，其余等它结束后再运行
    /// （随后的运行会查到已存在的单据）。返回导入方法的结果。
    /// </summary>
    public static class MutexHelper
    {
        /// <summary>
        /// 按订单号加锁导入订单
        /// </summary>
        public static string GetMutexExec(string orderId, MutexHelperAction action, RaldalinConfig cfg, int JobbatchId, OrderIndexResult order)
        {
            // Named mutexes are system-wide, so the lock holds across processes on this machine
            // but not across machines. The Order, Bill and Pay prefixes keep equal numbers of
            // different kinds from blocking each other.
            return Exec("RALDALIN_Order_" + orderId, () => action(cfg, JobbatchId, order));
        }

        /// <summary>
        /// 按订单号加锁导入订单，配置为 RaldalinConfig 的子类
        /// </summary>
        public static string GetMutexExec<T>(string orderId, MutexHelperAction action, T cfg, int JobbatchId, OrderIndexResult order) where T : RaldalinConfig
        {
            return Exec("RALDALIN_Order_" + orderId, () => action(cfg, JobbatchId, order));
        }

        /// <summary>
        /// 按单号加锁导入其他单据（如退款单）
        /// </summary>
        public static string GetMutexExec<T>(string billNo, MutexHelperAction<T> action, RaldalinConfig cfg, int JobbatchId, T bill)
        {
            return Exec("RALDALIN_Bill_" + billNo, () => action(cfg, JobbatchId, bill));
        }

        /// <summary>
        /// 按收款单号加锁导入收款单
        /// </summary>
        public static string GetPayMutexExec(string payNo, MutexHelperPayAction action, RaldalinConfig cfg, int JobbatchId, PayListItemResult pay)
        {
            return Exec("RALDALIN_Pay_" + payNo, () => action(cfg, JobbatchId, pay));
        }

        private static string Exec(string name, System.Func<string> action)
        {
            // Backslash is reserved in mutex names as a namespace separator, so it is replaced by
            // '_'.
            using (Mutex mutex = new Mutex(false, name.Replace('\\', '_')))
            {
                try
                {
                    // Waits with no timeout until the current holder releases the lock.
                    mutex.WaitOne();
                }
                catch (AbandonedMutexException)
                {
                    // The previous holder ended without releasing; the lock is now ours.
                }

                try
                {
                    return action();
                }
                finally
                {
                    // Mutex must be released by the thread that acquired it, which holds here
                    // because acquire, action and release run on one thread.
                    mutex.ReleaseMutex();
                }
            }
        }
    }
}
