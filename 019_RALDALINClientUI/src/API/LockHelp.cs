/*
 * Keeps two in-memory throttles in static dictionaries shared by the whole process, each guarded
 * by its own lock. For a shop, setStart records a deadline, and isEnable reports whether the
 * configured qpsLock interval in milliseconds has passed; a missing or zero setting turns the shop
 * check off. String keys mark operations: isOperation claims a free key, deleteBillWMS releases
 * it, and setBillWMS restamps it with the current time.
 */
using System;
using System.Collections.Concurrent;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.UI.API
{
    public static class LockHelp
    {
        static object _lockBackObj = new object();

        static ConcurrentDictionary<int, DateTime> timeCache = new ConcurrentDictionary<int, DateTime>();

        public static void setStart(int shopId)
        {
            lock (_lockBackObj)
            {
                var price = WebConfigHelper.GetappSettings($"{shopId}", "qpsLock");
                // setStart falls back to 50 ms when qpsLock is unset, but isEnable treats unset as
                // 0 and returns true. The stored deadline therefore only matters once qpsLock is
                // configured.
                var time = price.IsNullOrEmpty() ? 50 : price.ToInt32IfNull(0);
                timeCache[shopId] = DateTime.Now.AddMilliseconds(time);
            }
        }

        public static bool isEnable(int shopId)
        {
            var price = WebConfigHelper.GetappSettings($"{shopId}", "qpsLock");
            var time = price.IsNullOrEmpty() ? 0 : price.ToInt32IfNull(0);
            if (time == 0)
            {
                return true;
            }

            lock (_lockBackObj)
            {
                if (!timeCache.ContainsKey(shopId))
                {
                    return true;
                }

                // For example, with qpsLock 200, setStart at 10:00:00.000 stores 10:00:00.200, and
                // isEnable returns false until then.
                if (DateTime.Now >= timeCache[shopId])
                {
                    return true;
                }

                return false;
            }
        }



        static object queue = new object();

        static ConcurrentDictionary<string, DateTime> billWMSQueue = new ConcurrentDictionary<string, DateTime>();

        public static void setBillWMS(string key)
        {
            lock (queue)
            {
                billWMSQueue[key] = DateTime.Now;
            }
        }

        public static void deleteBillWMS(string key)
        {
            lock (queue)
            {
                // Removing a key that is absent does nothing.
                if (billWMSQueue.ContainsKey(key))
                {
                    DateTime time;
                    billWMSQueue.TryRemove(key, out time);
                }
            }
        }

        public static bool isOperation(string key)
        {
            lock (queue)
            {
                if (!billWMSQueue.ContainsKey(key))
                {
                    // Claiming a free key stamps it now, so the next isOperation call for it
                    // returns false.
                    billWMSQueue[key] = DateTime.Now;
                    return true;
                }
                var time = billWMSQueue[key];
                // A key stamped within the last 80000 seconds blocks. An older stamp returns true
                // without being renewed.
                if (time.AddSeconds(80000) >= DateTime.Now)
                {
                    return false;
                }

                return true;
            }
        }
    }
}
