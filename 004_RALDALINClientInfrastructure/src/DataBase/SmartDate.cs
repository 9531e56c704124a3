using System;

namespace RALDALIN.Client.Infrastructure
{
    /// <summary>
    /// 可为空的日期：空值按构造时的约定当作最小日期或最大日期
    /// </summary>
    [Serializable]
    public struct SmartDate
    {
        private DateTime _date;
        private bool _emptyIsMin;

        /// <summary>
        /// 创建空日期
        /// </summary>
        /// <param name="emptyIsMin">空值是否当作最小日期（否则当作最大日期）</param>
        public SmartDate(bool emptyIsMin)
        {
            _emptyIsMin = emptyIsMin;
            _date = emptyIsMin ? DateTime.MinValue : DateTime.MaxValue;
        }

        /// <summary>
        /// 由日期创建（空值当作最小日期）
        /// </summary>
        public SmartDate(DateTime value)
        {
            // A date-based SmartDate is empty only when the date equals DateTime.MinValue.
            // DateTime.MaxValue here stays non-empty.
            _emptyIsMin = true;
            _date = value;
        }

        /// <summary>
        /// 日期值
        /// </summary>
        public DateTime Date
        {
            get { return _date; }
        }

        /// <summary>
        /// 是否为空
        /// </summary>
        public bool IsEmpty
        {
            // default(SmartDate) has emptyIsMin false and date MinValue, so it reports not empty.
            get { return _emptyIsMin ? _date == DateTime.MinValue : _date == DateTime.MaxValue; }
        }

        /// <summary>
        /// 空日期返回空字符串
        /// </summary>
        public override string ToString()
        {
            return IsEmpty ? string.Empty : _date.ToString();
        }
    }
}
