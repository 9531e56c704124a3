/*
 * Date helpers that compute day, week, month and quarter boundaries, convert between dates and a
 * seconds count from an offset 1970 epoch, and give a day span in seconds. GetTime combines the
 * boundary helpers into a start and end pair of yyyy-MM-dd strings for a preset range. Weeks run
 * from Monday to Sunday. Boundary methods built on AddDays or AddMonths keep the input's time of
 * day, while those that build a new DateTime reset it to midnight.
 */
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Infrastructure
{
    public class TimeHelper
    {
        /// <summary>
        /// 根据日期范围类型获取日期范围
        /// 1:本日,2:最近三日,3:本周,4:本月,5:最近三月,6:今年
        /// </summary>
        /// <param name="timeType"></param>
        /// <returns></returns>
        public static List<string> GetTime(int timeType)
        {
            // The result holds exactly two entries, start then end. A timeType outside 1 to 6
            // matches no case and yields two empty strings.
            List<string> list = new List<string>();
            string startTime = "";
            string endTime = "";
            switch (timeType)
            {
                case 1:
                    startTime = DateTime.Now.ToString("yyyy-MM-dd");
                    endTime = startTime;
                    break;
                case 2:
                    // Today and the two days before it, three calendar days in all.
                    startTime = DateTime.Now.AddDays(-2).ToString("yyyy-MM-dd");
                    endTime = DateTime.Now.ToString("yyyy-MM-dd");
                    break;
                case 3:
                    startTime = GetWeekFirstDay(DateTime.Now).ToString("yyyy-MM-dd");
                    endTime = GetWeekEndDay(DateTime.Now).ToString("yyyy-MM-dd");
                    break;
                case 4:
                    // The format string writes a literal 01 as the day, giving the first of the
                    // current month.
                    startTime = DateTime.Now.ToString("yyyy-MM-01");
                    endTime = GetMonthEndDay(DateTime.Now).ToString("yyyy-MM-dd");
                    break;
                case 5:
                    // This starts on day 1 of the month two months back, e.g. on
                    // 15 May it starts 1 Mar.
                    startTime = GetMonthFirstDay(DateTime.Now.AddMonths(-2)).ToString("yyyy-MM-dd");
                    endTime = DateTime.Now.ToString("yyyy-MM-dd");
                    break;
                case 6:
                    // The whole current year, built as text with no DateTime arithmetic.
                    startTime = string.Format("{0}-01-01", DateTime.Now.Year);
                    endTime = string.Format("{0}-12-31", DateTime.Now.Year);
                    break;
            }
            list.Add(startTime);
            list.Add(endTime);
            return list;
        }

        /// <summary>
        /// 取传入时间所在周的第一天
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public static DateTime GetWeekFirstDay(DateTime time)
        {
            // DayOfWeek counts Sunday as 0, so Monday is taken as the week start and Sunday moves
            // back six days. For example, a Wednesday moves back two days to Monday.
            switch ((int)time.DayOfWeek)
            {
                case 1:
                    {
                        break;
                    }
                case 2:
                    {
                        time = time.AddDays(-1);
                        break;
                    }
                case 3:
                    {
                        time = time.AddDays(-2);
                        break;
                    }
                case 4:
                    {
                        time = time.AddDays(-3);
                        break;
                    }
                case 5:
                    {
                        time = time.AddDays(-4);
                        break;
                    }
                case 6:
                    {
                        time = time.AddDays(-5);
                        break;
                    }
                case 0:
                    {
                        time = time.AddDays(-6);
                        break;
                    }
            }
            return time;
        }

        /// <summary>
        /// 取传入时间所在周的最后一天
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public static DateTime GetWeekEndDay(DateTime time)
        {
            // Sunday (0) has no case and is returned unchanged as the week end. Monday moves
            // forward six days to the following Sunday.
            switch ((int)time.DayOfWeek)
            {
                case 1:
                    {
                        time = time.AddDays(6);
                        break;
                    }
                case 2:
                    {
                        time = time.AddDays(5);
                        break;
                    }
                case 3:
                    {
                        time = time.AddDays(4);
                        break;
                    }
                case 4:
                    {
                        time = time.AddDays(3);
                        break;
                    }
                case 5:
                    {
                        time = time.AddDays(2);
                        break;
                    }
                case 6:
                    {
                        time = time.AddDays(1);
                        break;
                    }
            }
            return time;
        }

        /// <summary>
        /// 取传入时间所在月最后一天
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public static DateTime GetMonthEndDay(DateTime time)
        {
            // Formats the following month as yyyy-MM, parses its first day and steps back one day.
            // For example, any date in a 30-day month gives day 30 at midnight, so the input's
            // time of day is lost.
            DateTime dt = DateTime.Parse(time.AddMonths(1).ToString("yyyy-MM") + "-01");
            time = dt.AddDays(-1);
            return time;
        }

        /// <summary>
        /// 取传入时间所在月第一天
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public static DateTime GetMonthFirstDay(DateTime time)
        {
            time = new DateTime(time.Year, time.Month, 1);
            return time;
        }

        /// <summary>
        /// 取得季度的第一天
        /// </summary>
        /// <param name="now"></param>
        /// <returns></returns>
        public static DateTime GetSeasonFirstDay(DateTime now)
        {
            // (Month - 1) % 3 is the month's position within its quarter, 0 to 2. Month 5 gives 1,
            // so the date moves back to month 4. AddDays then sets day 1 while keeping the time of
            // day.
            DateTime first = now.AddMonths(0 - (now.Month - 1) % 3);
            return first.AddDays(1 - first.Day);
        }

        /// <summary>
        /// 取得季度的最后一天
        /// </summary>
        /// <param name="now"></param>
        /// <returns></returns>
        public static DateTime GetSeasonEndDay(DateTime now)
        {
            // Moves forward to the quarter's last month; for month 5 that is 3 - 1 - 1 = 1 month,
            // reaching month 6. It then goes to day 1 of the next month and steps back one day,
            // giving day 30 of month 6 with the time kept.
            DateTime last = now.AddMonths(3 - (now.Month - 1) % 3 - 1);
            DateTime temp = last.AddMonths(1);
            temp = temp.AddDays(1 - last.AddMonths(1).Day);
            return temp.AddDays(-1);
        }

        /// <summary>
        /// 获取某一天的0点0分
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public static DateTime GetDateTimeZero(DateTime time)
        {
            // The constructor without a kind gives DateTimeKind.Unspecified, so a Utc or Local
            // input loses its kind here and in GetDateTimeDayMax.
            time = new DateTime(time.Year, time.Month, time.Day, 0, 0, 0);
            return time;
        }

        /// <summary>
        /// 获取某一天的23时59分59秒
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public static DateTime GetDateTimeDayMax(DateTime time)
        {
            time = new DateTime(time.Year, time.Month, time.Day, 23, 59, 59);
            return time;
        }

        /// <summary>
        /// 一天的ticks
        /// </summary>
        public static long OneDayTicks
        {
            // 24 * 3600 = 86400, which is in seconds, the same unit MilliTimeStamp returns.
            get { return 24 * 3600; }
        }

        /// <summary>
        /// 获取多少天的ticks
        /// </summary>
        /// <param name="day"></param>
        /// <param name="isLess"></param>
        /// <returns></returns>
        public static long GetDayTicks(int day, bool isLess)
        {
            // day is widened to long by the multiplication, so large day counts do not overflow.
            // For example, day 2 gives 172800, or 172799 when isLess is set.
            long ticks = day * OneDayTicks;
            if (isLess)
            {
                ticks = ticks - 1;
            }
            return ticks;
        }

        /// <summary>
        /// 获取多少天的ticks
        /// </summary>
        /// <param name="day"></param>
        /// <returns></returns>
        public static long GetDayTicks(int day)
        {
            // Defaults isLess to true, so GetDayTicks(1) returns 86399.
            return GetDayTicks(day, true);
        }

        /// <summary>
        /// 计算时间戳
        /// </summary>
        public static long MilliTimeStamp(DateTime time, bool iszero)
        {
            // With iszero the time is cut to midnight first, which also makes its kind
            // Unspecified.
            if (iszero)
            {
                time = new DateTime(time.Year, time.Month, time.Day, 0, 0, 0);
            }
            // The result is the seconds between time and 08:00 on the epoch day, rounded to a
            // whole number by Convert.ToInt64. For example, a time exactly one day after that
            // epoch gives 86400.
            DateTime dt = new DateTime(1970, 1, 1, 8, 0, 0, time.Kind);//这里是使用东八时区时间计算，否则计算不准确
            return Convert.ToInt64((time - dt).TotalSeconds);
        }

        /// <summary>
        /// 计算时间戳
        /// </summary>
        public static long MilliTimeStamp(DateTime time)
        {
            return MilliTimeStamp(time, false);
        }

        /// <summary>
        /// 计算时间戳
        /// </summary>
        public static long MilliTimeStamp(string time)
        {
            // DateTime.Parse reads the text using the current culture and throws on text it cannot
            // parse.
            return MilliTimeStamp(DateTime.Parse(time));//这里是使用东八时区时间计算，否则计算不准确
        }

        /// <summary>
        /// 计算当前时间戳
        /// </summary>
        public static long MilliTimeStamp()
        {
            return MilliTimeStamp(DateTime.Now);//这里是使用东八时区时间计算，否则计算不准确
        }

        //时间戳转为C#格式时间    
        public static DateTime StampToDateTime(string timeStamp)
        {
            // Appending seven zeros multiplies the seconds by 10,000,000, the ticks in one second,
            // so "86400" adds one day to the epoch; non-numeric text makes long.Parse throw. The
            // epoch here is midnight run through the current time zone's ToLocalTime, unlike the
            // 08:00 epoch in MilliTimeStamp.
            DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1, 0, 0, 0));
            long lTime = long.Parse(timeStamp + "0000000");
            TimeSpan toNow = new TimeSpan(lTime);
            return dtStart.Add(toNow);
        }
    }
}
