using System;
using System.Globalization;
using System.Text;
using Newtonsoft.Json;

namespace RALDALIN.Client.Infrastructure
{
    /// <summary>
    /// 类型转换辅助类：null、DBNull 和无法转换的值给出目标类型的默认值，不抛出异常
    /// </summary>
    public static class ConvertHelper
    {
        #region 字符串

        /// <summary>
        /// 转换为字符串，null 和 DBNull 为空字符串
        /// </summary>
        public static string ToString(object value)
        {
            if (ValidationHelper.IsNullOrEmpty(value))
                return string.Empty;

            return value.ToString();
        }

        /// <summary>
        /// 转换为字符串
        /// </summary>
        /// <param name="value"></param>
        /// <param name="isFormatNumber">数字是否去掉小数部分末尾的0，如 12.500 为 "12.5"</param>
        public static string ToString(object value, bool isFormatNumber)
        {
            if (!isFormatNumber)
                return ToString(value);

            // Only floating types are reformatted, through decimal. 28 places is decimal's maximum
            // scale, so 12.500m gives "12.5" and integers keep their ordinary text.
            if (value is decimal || value is double || value is float)
                return ToDecimal(value).ToString("0.############################", CultureInfo.InvariantCulture);

            return ToString(value);
        }

        /// <summary>
        /// 按编码把字符串转为字节数组，编码为空时用UTF-8
        /// </summary>
        public static byte[] StringToBytes(string text, Encoding encoding)
        {
            // Null text encodes as an empty array rather than throwing.
            return (encoding ?? Encoding.UTF8).GetBytes(text ?? string.Empty);
        }

        #endregion

        #region 数值

        /// <summary>
        /// 转换为整数，小数部分截去；无法转换时为0
        /// </summary>
        public static int ToInt32(object value)
        {
            // bool and enum are handled before the numeric path. Enums convert through their
            // underlying value.
            if (value is bool)
                return (bool)value ? 1 : 0;

            if (value is Enum)
                return Convert.ToInt32(value);

            decimal d;
            // Out-of-range values give 0 instead of overflowing the cast, e.g. 3000000000 gives 0.
            // Truncation turns 2.9 into 2 and -2.9 into -2.
            if (!TryDecimal(value, out d) || d > int.MaxValue || d < int.MinValue)
                return 0;

            return (int)decimal.Truncate(d);
        }

        /// <summary>
        /// 转换为整数，同 ToInt32
        /// </summary>
        public static int ToInt(object value)
        {
            return ToInt32(value);
        }

        /// <summary>
        /// 转换为可空整数，无法转换时为 null
        /// </summary>
        public static int? ToIntOrNull(object value)
        {
            // Same range rule as ToInt32, but failure is null, so a real 0 stays distinguishable
            // from "not a number".
            decimal d;
            if (!TryDecimal(value, out d) || d > int.MaxValue || d < int.MinValue)
                return null;

            return (int)decimal.Truncate(d);
        }

        /// <summary>
        /// 转换为长整数，无法转换时为0
        /// </summary>
        public static long ToInt64(object value)
        {
            decimal d;
            if (!TryDecimal(value, out d) || d > long.MaxValue || d < long.MinValue)
                return 0;

            return (long)decimal.Truncate(d);
        }

        /// <summary>
        /// 转换为双精度数，无法转换时为0
        /// </summary>
        public static double ToDouble(object value)
        {
            // double and float return as they are, including NaN and infinities, before any empty
            // check.
            if (value is double)
                return (double)value;
            if (value is float)
                return (float)value;

            double d;
            if (ValidationHelper.IsNullOrEmpty(value))
                return 0;

            // Non-string convertibles go through Convert. Chars and dates throw there and give 0.
            if (value is IConvertible && !(value is string))
            {
                try { return Convert.ToDouble(value, CultureInfo.InvariantCulture); }
                catch { return 0; }
            }

            string s = value.ToString().Trim();
            // Invariant culture is tried first, so "1,5" reads as 15 (comma as thousands
            // separator). The current culture is reached only when invariant parsing fails.
            if (double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out d)
                || double.TryParse(s, NumberStyles.Any, CultureInfo.CurrentCulture, out d))
                return d;

            return 0;
        }

        /// <summary>
        /// 转换为双精度数，并四舍五入到指定的小数位数
        /// </summary>
        public static double ToDouble(object value, int decimals)
        {
            // AwayFromZero rounds 2.5 to 3, not to banker's 2. Math.Round accepts only 0 to 15
            // decimals for double.
            return Math.Round(ToDouble(value), decimals, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// 转换为十进制数，无法转换时为0
        /// </summary>
        public static decimal ToDecimal(object value)
        {
            decimal d;
            return TryDecimal(value, out d) ? d : 0m;
        }

        /// <summary>
        /// 转换为十进制数，并四舍五入到指定的小数位数
        /// </summary>
        public static decimal ToDecimal(object value, int decimals)
        {
            // Same midpoint rule, and decimals must be 0 to 28.
            return Math.Round(ToDecimal(value), decimals, MidpointRounding.AwayFromZero);
        }

        private static bool TryDecimal(object value, out decimal result)
        {
            // result is 0 on every false return.
            result = 0m;
            if (ValidationHelper.IsNullOrEmpty(value))
                return false;

            if (value is decimal)
            {
                result = (decimal)value;
                return true;
            }

            if (value is bool)
            {
                result = (bool)value ? 1m : 0m;
                return true;
            }

            // char and DateTime are kept out of Convert.ToDecimal, which throws for them. They
            // fall to text parsing, so '7' still gives 7.
            if (value is IConvertible && !(value is string) && !(value is char) && !(value is DateTime))
            {
                try
                {
                    // Overflow, such as a double above decimal's range, lands in the catch and
                    // returns false.
                    result = Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                    return true;
                }
                catch
                {
                    return false;
                }
            }

            // NumberStyles.Any also accepts thousands separators, parentheses and exponents, e.g.
            // "(1,200)" is -1200.
            string s = value.ToString().Trim();
            return decimal.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out result)
                || decimal.TryParse(s, NumberStyles.Any, CultureInfo.CurrentCulture, out result);
        }

        #endregion

        #region 逻辑

        /// <summary>
        /// 转换为逻辑值："true"、"1"、"yes"、"on"、"是"（不分大小写）和非0数字为真，其余为假
        /// </summary>
        public static bool ToBoolean(object value)
        {
            if (ValidationHelper.IsNullOrEmpty(value))
                return false;

            if (value is bool)
                return (bool)value;

            // Listed words are matched before numbers, so "1" and "-3" reach TryDecimal and count
            // as true, and "0" counts as false. ToLower uses the current culture.
            string s = value.ToString().Trim().ToLower();
            switch (s)
            {
                case "true":
                case "yes":
                case "on":
                case "y":
                case "是":
                    return true;
                case "false":
                case "no":
                case "off":
                case "n":
                case "否":
                    return false;
            }

            decimal d;
            // Text that is neither a listed word nor a number is false.
            return TryDecimal(value, out d) && d != 0;
        }

        #endregion

        #region 日期和标识

        /// <summary>
        /// 转换为日期，无法转换时为 DateTime.MinValue
        /// </summary>
        public static DateTime ToDateTime(object value)
        {
            DateTime? d = ToDateTimeOrNull(value);
            return d.HasValue ? d.Value : DateTime.MinValue;
        }

        /// <summary>
        /// 转换为可空日期，无法转换时为 null
        /// </summary>
        public static DateTime? ToDateTimeOrNull(object value)
        {
            if (ValidationHelper.IsNullOrEmpty(value))
                return null;

            if (value is DateTime)
                return (DateTime)value;

            // An empty SmartDate yields its stored MinValue or MaxValue as a real date, not null.
            if (value is SmartDate)
                return ((SmartDate)value).Date;

            DateTime d;
            // This parses with the current culture, so the same text can read differently on
            // another machine.
            if (DateTime.TryParse(value.ToString().Trim(), out d))
                return d;

            return null;
        }

        /// <summary>
        /// 转换为 SmartDate，空值或无法转换时为空日期
        /// </summary>
        public static SmartDate ToSmartDate(object value)
        {
            DateTime? d = ToDateTimeOrNull(value);
            // Unconvertible input gives an empty SmartDate whose empty value counts as the minimum
            // date.
            return d.HasValue ? new SmartDate(d.Value) : new SmartDate(true);
        }

        /// <summary>
        /// 转换为 Guid，无法转换时为 Guid.Empty
        /// </summary>
        public static Guid ToGuid(object value)
        {
            Guid? g = ToGuidOrNull(value);
            return g.HasValue ? g.Value : Guid.Empty;
        }

        /// <summary>
        /// 转换为可空 Guid，无法转换时为 null
        /// </summary>
        public static Guid? ToGuidOrNull(object value)
        {
            if (ValidationHelper.IsNullOrEmpty(value))
                return null;

            if (value is Guid)
                return (Guid)value;

            // Exactly 16 bytes are taken as raw Guid bytes. Other arrays fall through to text
            // parsing and give null.
            if (value is byte[] && ((byte[])value).Length == 16)
                return new Guid((byte[])value);

            Guid g;
            if (Guid.TryParse(value.ToString().Trim(), out g))
                return g;

            return null;
        }

        #endregion

        #region 通用转换

        /// <summary>
        /// 转换为指定类型：已是该类型的原样返回，null 和 DBNull 为默认值，其余按 ConvertTo(object, Type) 转换
        /// </summary>
        public static T ConvertTo<T>(object value)
        {
            // This check comes first so a value already of type T, including a boxed int for int?,
            // is returned without conversion.
            if (value is T)
                return (T)value;

            if (value == null || value == DBNull.Value)
                return default(T);

            return (T)ConvertTo(value, typeof(T));
        }

        /// <summary>
        /// 转换为指定类型，支持可空类型、枚举、Guid 和 IConvertible 类型
        /// </summary>
        public static object ConvertTo(object value, Type type)
        {
            // For Nullable<T>, Activator.CreateInstance yields null; for other value types it
            // yields their zero value.
            if (value == null || value == DBNull.Value)
                return type.IsValueType ? Activator.CreateInstance(type) : null;

            if (type.IsInstanceOfType(value))
                return value;

            Type target = Nullable.GetUnderlyingType(type) ?? type;

            if (target.IsEnum)
            {
                // Names match case-insensitively, and an unknown name throws from Enum.Parse.
                if (value is string)
                    return Enum.Parse(target, (string)value, true);
                return Enum.ToObject(target, Convert.ChangeType(value, Enum.GetUnderlyingType(target), CultureInfo.InvariantCulture));
            }

            // Guid and bool use the lenient helpers, so bad text gives Guid.Empty and "yes"
            // becomes true instead of throwing.
            if (target == typeof(Guid))
                return ToGuid(value);

            if (target == typeof(string))
                return value.ToString();

            if (target == typeof(bool))
                return ToBoolean(value);

            // An enum source is reduced to its underlying number before the general conversion.
            if (value is Enum)
                value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()), CultureInfo.InvariantCulture);

            // This can throw InvalidCast, Format or Overflow exceptions. ConvertToValue is the
            // non-throwing wrapper.
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 转换为值类型：null、DBNull 和无法转换的值给出默认值
        /// </summary>
        public static T ConvertToValue<T>(object value)
        {
            if (value == null || value == DBNull.Value)
                return default(T);

            // Any conversion exception is swallowed and replaced by default(T).
            try
            {
                return ConvertTo<T>(value);
            }
            catch
            {
                return default(T);
            }
        }

        /// <summary>
        /// 把JSON字符串反序列化为指定类型的对象，空字符串为 null
        /// </summary>
        public static object JsonToObject(string json, Type type)
        {
            if (ValidationHelper.IsNullOrEmpty(json))
                return null;

            return JsonConvert.DeserializeObject(json, type);
        }

        #endregion

        #region SQL Server 时间戳

        /// <summary>
        /// 把SQL Server的rowversion（timestamp）数值转为同步查询中可用的十六进制字面量，
        /// 如 2001 为 "0x00000000000007D1"
        /// </summary>
        public static string LongToMSSqlTimeSpan(this long value)
        {
            // X16 always gives 16 upper-case hex digits, matching an 8-byte rowversion. Negative
            // values show their two's-complement bits.
            return "0x" + value.ToString("X16");
        }

        #endregion
    }
}
