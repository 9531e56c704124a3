using System;

namespace RALDALIN.Client.Infrastructure
{
    /// <summary>
    /// Unix 时间戳辅助类（从 1970-01-01 UTC 起算）
    /// </summary>
    public static class DateTimeHelper
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// 转换为毫秒时间戳；未标明时区的时间按本地时间处理
        /// </summary>
        public static long ToMilliTimeStamp(DateTime time)
        {
            return (long)(ToUtc(time) - Epoch).TotalMilliseconds;
        }

        /// <summary>
        /// 转换为时间戳
        /// </summary>
        /// <param name="time"></param>
        /// <param name="isMilliseconds">true 为毫秒，false 为秒</param>
        public static long ToTimeStamp(this DateTime time, bool isMilliseconds)
        {
            return isMilliseconds ? ToMilliTimeStamp(time) : (long)(ToUtc(time) - Epoch).TotalSeconds;
        }

        /// <summary>
        /// 时间戳转为本地时间
        /// </summary>
        /// <param name="timeStamp"></param>
        /// <param name="isMilliseconds">true 为毫秒，false 为秒</param>
        public static DateTime ToDateTime(this long timeStamp, bool isMilliseconds)
        {
            DateTime utc = isMilliseconds ? Epoch.AddMilliseconds(timeStamp) : Epoch.AddSeconds(timeStamp);
            return utc.ToLocalTime();
        }

        private static DateTime ToUtc(DateTime time)
        {
            return time.Kind == DateTimeKind.Utc ? time : time.ToUniversalTime();
        }
    }
}
