/*
 * Converts strings into numbers, dates, enums, lists, JSON or XML objects and data tables, and
 * offers helpers for trimming, masking, splitting and padding text, plus a few StringBuilder and
 * List<string> operations. Most conversions swallow parse failures and return null, a
 * caller-supplied default or an empty collection instead of throwing. Many methods build on one
 * another: the splitters route through ToStringList or the generic ToValueList, ToBool relies on
 * the object ToString and ToInt overloads, and the StringBuilder trimming helpers rely on
 * StartWith and EndWith, which rely on Sub. The class keeps no fields, so calls need no ordering
 * and share no state.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using System.Xml.Serialization;

namespace RALDALIN.Client.Infrastructure.Extension
{
    /// <summary>
    /// Several overloads share a name (ToDecimal, ToString, ToStringList, ToIntList, Replace), so
    /// which one C# binds depends on the receiver type and on how many arguments are passed. For
    /// example, s.ToDecimal() binds to the nullable overload, because C# prefers a candidate that
    /// needs no optional parameter filled.
    /// </summary>
    public static class StringExtension
    {
        /// <summary>
        /// 字符串 转 decimal 可空类型
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static decimal? ToDecimal(this string source)
        {
            // The value stays unused when TryParse fails. A null, empty or non-numeric string,
            // checked under the current culture, therefore yields null rather than 0.
            decimal result;
            if (Decimal.TryParse(source, out result))
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// 字符串分割，并转换为long?数组，以指定的字符串分割字符串，并转换为int?数组
        /// </summary>
        /// <param name="source">子Id</param>
        /// <param name="splitChar">分割符</param>
        /// <returns>int型数组</returns>
        public static long?[] ToInt64Array(this string source, char splitChar)
        {
            // Stays null for null, empty or whitespace input, so callers get null rather than an
            // empty array.
            long?[] arrStr = null;
            if (!string.IsNullOrWhiteSpace(source))
            {
                // Split keeps empty pieces, so "1,,3" split on ',' yields three slots and the
                // array length always equals the piece count.
                string[] arry = source.Split(splitChar);
                arrStr = new long?[arry.Length];
                for (int i = 0; i < arry.Length; i++)
                {
                    // ToLong with default 0 turns any piece that is not a whole long, such as ""
                    // or "2.5", into 0 rather than null. So "1,,3" gives [1, 0, 3] even though the
                    // element type is nullable.
                    arrStr[i] = arry[i].ToLong(0);
                }
            }
            return arrStr;
        }

        /// <summary>
        /// 转换为金额字符串
        /// </summary>
        /// <returns></returns>
        public static string ToCurrencyString(this decimal? source)
        {
            if (source.HasValue)
            {
                // The "C" format takes the currency symbol, separators and digit count from the
                // current culture, so output varies by machine. The null branch below returns the
                // same fixed literal whatever the culture.
                return source.Value.ToString("C");
            }
            return "¥0.00";
        }

        /// <summary>
        /// 根据小数点后小数点后不为零输出原来的数值，如果为零则输出2位小数的数值
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static string ToCurrencyStringOrFour(this decimal? source)
        {
            if (source.HasValue)
            {
                // The value goes through ToFormattedDecimal before the "C" format is applied. "C"
                // without a precision uses the culture's default currency digit count.
                return source.Value.ToFormattedDecimal().ToString("C");
            }
            return "¥0.00";
        }

        /// <summary>
        /// 转换为金额字符串
        /// </summary>
        /// <returns></returns>
        public static string ToCurrencyString(this decimal source)
        {
            return source.ToString("C");
        }

        /// <summary>
        /// decimal 格式化字符串
        /// </summary>
        /// <param name="source"></param>
        /// <param name="formate"></param>
        /// <returns></returns>
        public static string ToDString(this decimal? source, string formate)
        {
            // Null gives an empty string rather than a formatted zero. Otherwise the pattern goes
            // straight to decimal.ToString under the current culture.
            if (source.HasValue)
            {
                return source.Value.ToString(formate);
            }
            return "";
        }

        /// <summary>
        /// 数组转换为long类型的集合
        /// </summary>
        /// <param name="sourceList"></param>
        /// <returns></returns>
        public static IList<long> ToLongList(this IList<string> sourceList)
        {
            // A null or empty input gives a new empty list, never null.
            List<long> result = new List<long>();
            if (sourceList != null && sourceList.Any())
            {
                result.AddRange(sourceList.Select(source =>
                {
                    // ToInt64 parses only the text before the first '.', so "12.9" becomes 12.
                    // Anything unparseable becomes 0 through GetValueOrDefault, so the output
                    // keeps one entry per input element.
                    return source.ToInt64().GetValueOrDefault();
                }));
            }
            return result;
        }

        /// <summary>
        /// 数组转换为Int32类型的集合
        /// </summary>
        /// <param name="sourceList"></param>
        /// <returns></returns>
        public static IList<int?> ToIntList(this IList<string> sourceList)
        {
            // A null or empty input gives a new empty list, never null.
            List<int?> result = new List<int?>();
            if (sourceList != null && sourceList.Any())
            {
                result.AddRange(sourceList.Select(source =>
                {
                    // Elements that ToInt32 rejects become null entries, so the output keeps the
                    // input's length and positions.
                    return source.ToInt32();
                }));
            }
            return result;
        }

        /// <summary>
        /// 字符串字节长度
        /// </summary>
        /// <param name="value">字符串</param>
        /// <returns>
        /// 大于0的值，字符串的长度
        /// 0时，包含非法字符或字符串为空
        /// </returns>
        public static int ByteLength(this string value)
        {
            // Only null or empty returns 0. Every other string, whatever its characters, goes to
            // the encoder.
            if (!string.IsNullOrEmpty(value))
            {
                // On .NET Framework, Encoding.Default is the system's ANSI code page, so the same
                // string can count differently on machines with different regional settings.
                return Encoding.Default.GetByteCount(value);
            }
            return 0;
        }

        /// <summary>
        /// 包含
        /// </summary>
        /// <param name="strA">源字符串</param>
        /// <param name="strB">是否包含的字符串</param>
        /// <param name="ignoreCase">是否忽略大小写</param>
        /// <returns>如果strA包含strB则为true，否则为false</returns>
        public static bool Contains(this string strA, string strB, bool ignoreCase)
        {
            // Null on either side returns false instead of throwing.
            if (strA == null || strB == null) return false;

            if (!ignoreCase)
                return strA.Contains(strB);

            // ToLower uses the current culture, so case folding follows the machine's culture
            // rules rather than an ordinal comparison.
            return strA.ToLower().Contains(strB.ToLower());
        }

        /// <summary>
        /// 格式化字符串
        /// </summary>
        /// <param name="str">源字符串</param>
        /// <param name="args">格式化参数</param>
        /// <returns>格式化后的字符串</returns>
        public static string Format(this string str, params object[] args)
        {
            // Works by plain text replacement of "{0}", "{1}" and so on, not by string.Format.
            // Format items such as "{0:N2}" stay untouched, braces need no escaping, and a token
            // that never appears is ignored. "{0} of {1}".Format(3, 5) gives "3 of 5".
            StringBuilder sb = new StringBuilder(str);

            // Replacements run in index order on the text built so far. If args[0] is the text
            // "{1}", that text is itself replaced in the next pass. A null argument makes its
            // ToString call throw.
            for (int i = 0; i < args.Length; i++)
                sb.Replace("{" + i.ToString() + "}", args[i].ToString());

            return sb.ToString();
        }

        /// <summary>
        /// 格式化字符串（string.Format，支持"{0:MM/dd/yyyy}"这样的格式项；与区域设置无关，用于拼 SQL 文本）
        /// </summary>
        /// <param name="format">格式字符串</param>
        /// <param name="args">格式化参数</param>
        /// <returns>格式化后的字符串</returns>
        public static string FormatWith(this string format, params object[] args)
        {
            // Unlike Format above, this is real composite formatting: literal braces must be
            // doubled, and an index with no argument throws FormatException. InvariantCulture
            // fixes '.' as the decimal point and uses invariant date and number patterns whatever
            // the machine culture.
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, format, args);
        }

        /// <summary>
        /// 获取UTF8编码下的字节数
        /// </summary>
        /// <param name="s">源字符串</param>
        /// <returns>UTF8编码下的字节数(8位=1字节)</returns>
        public static int GetUTF8ByteCount(this string s)
        {
            // A null string throws ArgumentNullException here, whereas ByteLength returns 0.
            return Encoding.UTF8.GetByteCount(s);
        }

        /// <summary>
        /// 当前字符串为Null时返回指定的值
        /// </summary>
        /// <param name="s">string实例</param>
        /// <param name="default">需要返回的指定值</param>
        /// <returns>如果当前字符串为Null或空字符串时返回指定的值</returns>
        public static string IfNull(this string s, string @default = "")
        {
            // Only null is replaced. "" passes through unchanged, which is what separates this
            // method from IfNullOrEmpty.
            return null == s ? @default : s;
        }

        /// <summary>
        /// 当前字符串为NullOrEmpty时返回指定的值
        /// </summary>
        /// <param name="s">string实例</param>
        /// <param name="default">需要返回的指定值</param>
        /// <returns>如果当前字符串为Null或空字符串时返回指定的值</returns>
        public static string IfNullOrEmpty(this string s, string @default = "")
        {
            // Calls the IsNullOrEmpty extension defined further down. That call works on a null
            // receiver because an extension call is a static call.
            return s.IsNullOrEmpty() ? @default : s;
        }

        /// <summary>
        /// 当前字符串是 null，空，或者有空格的字符串时返回指定的值
        /// </summary>
        /// <param name="value">string实例</param>
        /// <param name="default">需要返回的指定值</param>
        /// <returns>如果当前字符串为Null或空字符串时返回指定的值</returns>
        public static string IfNullOrWhiteSpace(this string value, string @default = "")
        {
            // Whitespace-only input such as " " also falls back to the default.
            return !string.IsNullOrWhiteSpace(value) ? value : @default;
        }

        /// <summary>
        /// 替换字符
        /// </summary>
        /// <param name="str">原字符串</param>
        /// <param name="start">开始替换的索引位置</param>
        /// <param name="count">替换字符数</param>
        /// <param name="ch">用来替换的字符</param>
        /// <returns>将指定的从开始位置到指定字符数替换成指定字符的新字符串</returns>
        public static string Replace(this string str, int start, int count, char ch)
        {
            // start must index an existing character, so an empty string throws for any start.
            if (start < 0 || start > str.Length - 1)
                throw new ArgumentOutOfRangeException("start");
            if (count < 0 || count > str.Length)
                throw new ArgumentOutOfRangeException("count");
            // Together with the checks above, start + count may not pass the end. Count 0 is
            // allowed and returns an unchanged copy. "abcdefghijk".Replace(3, 4, '*') gives
            // "abc****hijk".
            if (start + count > str.Length)
                throw new ArgumentOutOfRangeException("count");

            char[] cs = str.ToCharArray();
            for (int i = start; i < start + count; i++)
                cs[i] = ch;
            // Joining the char array with an empty separator rebuilds the string with the
            // overwritten characters.
            return string.Join("", cs);
        }

        /// <summary>
        /// 字符串转bool,当匹配出现异常时返回false
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static bool ToBool(this string source)
        {
            // ToString(object, ...) maps null, DBNull and "" to "0", so missing input ends up
            // false. ToLower makes "True" and "TRUE" match as well.
            var str = ToString(source, "0", "", 0).ToLower();
            if (str == "true")
            {
                return true;
            }
            // Any text that parses as a positive int counts as true: "5" gives true, while "0",
            // "-1", "yes" or "false" give false. ToInt's default of 0 for unparseable text keeps
            // such text out of this branch.
            if (ToInt(str, 0, Int32.MinValue, Int32.MaxValue) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 将字符串中1,true转为 true,将0,false转为 false,其余的字符串和null都返回传入的默认值
        /// </summary>
        /// <param name="value">需要转换的字符串</param>
        /// <param name="default">null或无法转换时返回的默认值</param>
        /// <returns>将当前字符串值为1或true时返回true,当前字符串值为0或false返回false,否则返回传入的默认值</returns>
        public static bool ToBoolean(this string value, bool @default = false)
        {
            // Null, empty or whitespace returns the default. Any other text goes to ToBool, so
            // non-numeric text other than "true" yields false rather than the default.
            return !string.IsNullOrWhiteSpace(value) ? value.ToBool() : @default;
        }

        /// <summary>
        /// 字符串分割替换，例如将字符串"AABBCC" 分割成每5个字符"AABBC&lt;br&gt;C"
        /// </summary>
        /// <param name="source">字符串</param>
        /// <param name="breakLength">分割间隔</param>
        /// <param name="breakStr">分割替换字符</param>
        /// <returns>每5个字符分割替换字符串</returns>
        public static string ToBreakString(this string source, int breakLength, string breakStr)
        {
            // A running width count decides where breakStr goes. Each character with a code above
            // 127 counts as 2 and every other character counts as 1.
            StringBuilder sbRet = new StringBuilder();
            int nLength = 0;
            for (int i = 0, len = source.Length; i < len; i++)
            {
                sbRet.Append(source[i]);
                nLength += source[i] > 127 ? 2 : 1;
                // Once the count reaches breakLength, breakStr is appended and the count restarts.
                // A wide character can overshoot: with breakLength 3, "a中b" counts 1 and then 3,
                // so the break lands after 中. A break is also appended after the last character
                // when the count lands exactly on the limit, so "AABBC" with 5 ends with breakStr.
                if (nLength >= breakLength)
                {
                    sbRet.Append(breakStr);
                    nLength = 0;
                }
            }
            return sbRet.ToString();
        }

        /// <summary>
        /// 字符串转换为日期
        /// </summary>
        /// <param name="s">字符串</param>
        /// <param name="default">当前字符串为null或无法转换为日期时返回的默认日期值</param>
        /// <returns>将当前字符串转换为日期,当前字符串值为null或无法转换为日期时返回传入的默认日期值</returns>
        public static DateTime ToDateTimeIfNullOrEmpty(this string s, DateTime @default = default(DateTime))
        {
            // TryParse follows the current culture. The dt > MinValue test also sends text that
            // parses to DateTime.MinValue itself to the default, so a caller passing MinValue as
            // the default cannot tell the two apart.
            return DateTime.TryParse(s, out DateTime dt) && dt > DateTime.MinValue ? dt : @default;
        }

        /// <summary>
        /// 字符串转换为日期
        /// </summary>
        /// <param name="s">字符串</param>
        /// <param name="default">当前字符串为null或无法转换为日期时返回的默认日期值</param>
        /// <returns>将当前字符串转换为日期,当前字符串值为null或无法转换为日期时返回传入的默认日期值</returns>
        public static DateTime? ToDateTimeNullable(this string s, DateTime? @default = null)
        {
            // Same rule as the method above, but the default is nullable, so callers can tell "no
            // date" apart from DateTime.MinValue. Whitespace is rejected before any parsing.
            return !string.IsNullOrWhiteSpace(s) && DateTime.TryParse(s, out DateTime dt) && dt > DateTime.MinValue
                ? dt
                : @default;
        }

        /// <summary>
        /// 将当前字符串转换为精确日期,日期字符串支持以下格式:
        /// "yyyy-MM-dd",
        /// "yyyy/MM/dd",
        /// "yyyyMMdd",
        /// "yyyy-MM-dd HH:mm",
        /// "yyyy-MM-dd HH:mm:ss",
        /// "yyyy-MM-dd HH:mm:ss.fff",
        /// "yyyy/MM/dd HH:mm",
        /// "yyyy/MM/dd HH:mm:ss",
        /// "yyyy/MM/dd HH:mm:ss.fff",
        /// "yyyyMMddHHmm",
        /// "yyyyMMddHHmmss",
        /// 跟"yyyyMMddHHmmssfff"
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static DateTime ToDateTimeExactIfNullOrWhiteSpace(this string s, DateTime @default = default(DateTime))
        {
            if (string.IsNullOrWhiteSpace(s))
            {
                return @default;
            }
            // The list also accepts "dd/MM/yyyy", which the summary does not name. Each pattern
            // fixes its field widths and separators, so "yyyyMMdd" text and "yyyyMMddHHmm" text
            // are told apart only by their length.
            string[] formats = {
                "yyyy-MM-dd",
                "yyyy/MM/dd",
                "dd/MM/yyyy",
                "yyyyMMdd",
                "yyyy-MM-dd HH:mm",
                "yyyy-MM-dd HH:mm:ss",
                "yyyy-MM-dd HH:mm:ss.fff",
                "yyyy/MM/dd HH:mm",
                "yyyy/MM/dd HH:mm:ss",
                "yyyy/MM/dd HH:mm:ss.fff",
                "yyyyMMddHHmm",
                "yyyyMMddHHmmss",
                "yyyyMMddHHmmssfff" };
            // With InvariantCulture and DateTimeStyles.None, the whole input must match one
            // pattern exactly. Surrounding spaces or single-digit months and days make the parse
            // fail and return the default.
            if (!DateTime.TryParseExact(s, formats,
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None, out DateTime dt))
            {
                return @default;
            }
            return dt;
        }

        /// <summary>
        /// 转换为decimal,转换失败则返回传入的默认值
        /// </summary>
        /// <param name="source"></param>
        /// <param name="defaultValue">nul或无法转换时返回的默认值</param>
        /// <returns></returns>
        public static decimal ToDecimal(this string source, decimal defaultValue = 0)
        {
            decimal result;
            // Unlike the parameterless ToDecimal overload, a failure (including null) yields
            // defaultValue instead of null. Callers must pass a default explicitly to reach this
            // overload.
            if (!decimal.TryParse(source, out result))
            {
                result = defaultValue;
            }
            return result;
        }

        /// <summary>
        /// 字符串转列挙类型
        /// </summary>
        /// <typeparam name="TEnum">指定的列挙類型</typeparam>
        /// <param name="strValue">字符串</param>
        /// <param name="default">null或无法转换时返回的默认值</param>
        /// <returns>将当前字符串按照指定的列挙类型转换</returns>
        public static TEnum ToEnum<TEnum>(this string strValue, TEnum @default = default(TEnum))
            where TEnum : struct
        {
            // Parsing ignores case and, as Enum.TryParse does, also accepts numeric text. So "5"
            // returns (TEnum)5 even when no member has that value. TEnum is only constrained to
            // struct, and a non-enum struct makes Enum.TryParse throw ArgumentException instead of
            // returning the default.
            return Enum.TryParse(strValue, true, out TEnum result) ? result : @default;
        }

        /// <summary>
        /// 字符串转换为对应的描述值
        /// </summary>
        /// <typeparam name="T">指定的枚举</typeparam>
        /// <param name="value">需要转换枚举类型值的字符串</param>
        /// <returns>将当前字符串按照指定的枚举类型转换并返回对应的描述值</returns>
        public static string ToEnumDescription<T>(this string value)
            where T : struct
        {
            // Null or empty returns string.Empty without attempting a parse.
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            // Unlike ToEnum, this TryParse is case-sensitive. Unparseable text yields
            // string.Empty, and a successful parse goes to ToDescription for the returned text.
            var isEnum = Enum.TryParse(value, out T result);
            return !isEnum ? string.Empty : result.ToDescription();
        }

        /// <summary>
        /// 根据枚举的描述获取枚举值，
        /// </summary>
        /// <typeparam name="T">枚举类型</typeparam>
        /// <param name="description">要获取值的描述</param>
        /// <returns>t枚举类型</returns>
        public static T ToEnumByDescription<T>(this string description)
            where T : Enum
        {
            // GetFields also returns the enum's public value__ instance field. That field carries
            // no DescriptionAttribute, so the length check below skips it together with the
            // undecorated members.
            foreach (var field in typeof(T).GetFields())
            {
                var attributes = field.GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attributes.Length == 0)
                {
                    continue;
                }

                // The comparison is ordinal and case-sensitive. The first field returned by
                // GetFields whose description matches wins, so duplicate descriptions resolve to
                // one member only.
                if (attributes[0] is DescriptionAttribute descriptionAttribute && descriptionAttribute.Description == description)
                {
                    return (T)field.GetValue(null);
                }
            }
            // No match yields default(T), the enum's zero value, whether or not a member is named
            // for it.
            return default(T);
        }

        /// <summary>
        /// 字符串转换为Int
        /// </summary>
        /// <param name="source">字符串</param>
        /// <returns>Int类型</returns>
        public static int ToInt(this string source, int defaultValue = 0, int minValue = Int32.MinValue, int maxValue = Int32.MaxValue)
        {
            int result = 0;
            if (!int.TryParse(source, out result))
            {
                result = defaultValue;
            }
            // The range check runs after parsing, so parsed values outside [minValue, maxValue]
            // also fall back: "150".ToInt(0, 0, 100) returns 0. The default itself is not
            // range-checked.
            if (result < minValue || result > maxValue)
            {
                result = defaultValue;
            }
            return result;
        }

        /// <summary>
        /// 字符串转换为32位有符号整型以及null
        /// </summary>
        /// <param name="source">需要转换为整型的字符串</param>
        /// <returns>将字符串转换为整型,对于无法转换成功的字符串或null返回null</returns>
        public static int? ToInt32(this string source)
        {
            // Parses through decimal, so fractional text and thousands separators are accepted:
            // "1,234" gives 1234. The cast truncates toward zero, so "12.7" gives 12 and "-3.9"
            // gives -3. Non-numeric or out-of-range text takes the int.MaxValue path of the first
            // test and comes back as null. The second TryParse repeats the parse only to produce
            // the returned value.
            return source.IsNullOrWhiteSpace()
                ? null
                : (int?)(decimal.TryParse(source, out decimal result) && result > int.MinValue - 1m && result < int.MaxValue + 1m ? (int)result : int.MaxValue) == int.MaxValue
                    ? null
                    : decimal.TryParse(source, out result) ? (int)result : int.MaxValue;
        }

        /// <summary>
        /// 将当前字符串转换为整型(Int32.MaxValue,Int32.MinValue分别为最大值和最小值,默认值为0)
        /// </summary>
        /// <param name="s">string实例</param>
        /// <param name="default">传入默认的int值</param>
        /// <returns>返回值为null或无法转换时返回的默认值</returns>
        public static int ToInt32IfNullOrEmpty(this string s, int @default = 0)
        {
            // This is a strict int.TryParse: "12.5" or out-of-range text gives the default,
            // whereas ToInt32 truncates decimals.
            return int.TryParse(s, out int result) ? result : @default;
        }

        /// <summary>
        /// 将字符串按指定的分割符转换成整数集合
        /// </summary>
        /// <param name="value">源字符串</param>
        /// <param name="separator">分割符(支持多个)</param>
        /// <returns>整数集合</returns>
        public static List<int> ToInt32List(this string value, char[] separator = null)
        {
            var ret = new List<int>();
            if (string.IsNullOrEmpty(value))
                return ret;
            // When no separators are given, ',', '?' and '@' all split the text.
            if (separator == null || separator.Length == 0)
                separator = new char[] { ',', '?', '@' };

            // Empty pieces are dropped and pieces that are not ints are skipped silently, so
            // "1,,x,3" gives [1, 3] and the result may be shorter than the piece count.
            foreach (string id in value.Split(separator, StringSplitOptions.RemoveEmptyEntries))
            {
                if (int.TryParse(id, out int tmp))
                    ret.Add(tmp);
            }
            return ret;
        }

        /// <summary>
        /// 将字符串按单个分割符转换成整数集合
        /// </summary>
        public static List<int> ToInt32List(this string value, char separator)
        {
            // Wraps the single char in an array so both overloads share the same splitting and
            // skipping rules.
            return value.ToInt32List(new[] { separator });
        }

        /// <summary>
        /// 将当前字符串转换为整型(Int64.MaxValue,Int64.MinValue分别为最大值和最小值,默认值为0)
        /// </summary>
        /// <param name="s">string实例</param>
        /// <param name="default">传入默认的int值</param>
        /// <returns>返回值为null或无法转换时返回的默认值</returns>
        public static long ToInt64IfNullOrEmpty(this string s, long @default = 0)
        {
            // Same rule as ToInt32IfNullOrEmpty for long: a strict parse that returns the default
            // on any failure.
            return long.TryParse(s, out long result) ? result : @default;
        }

        /// <summary>
        /// 将字符串按指定的分割符转换成长整数集合
        /// </summary>
        /// <param name="value">源字符串</param>
        /// <param name="separator">分割符(支持多个)</param>
        /// <returns>长整数集合</returns>
        public static List<long> ToInt64List(this string value, char[] separator = null)
        {
            var ret = new List<long>();
            if (string.IsNullOrEmpty(value))
                return ret;
            // Same default separators and skipping rules as ToInt32List, but parsed as long.
            if (separator == null || separator.Length == 0)
                separator = new char[] { ',', '?', '@' };

            foreach (string id in value.Split(separator, StringSplitOptions.RemoveEmptyEntries))
            {
                if (long.TryParse(id, out long tmp))
                    ret.Add(tmp);
            }
            return ret;
        }

        /// <summary>
        /// 移除字符串左侧指定的字符串，如果没有则返回原字符串
        /// </summary>
        /// <param name="source">字符串</param>
        /// <param name="removeString">需要移除的字符串</param>
        /// <returns>移除字符串左侧的字符串，或者返回原字符串</returns>
        public static string TrimLeftString(this string source, string removeString)
        {
            // Removes only one leading occurrence: "aab".TrimLeftString("a") gives "ab".
            // StartsWith with a string argument compares culture-sensitively.
            if (!string.IsNullOrEmpty(source) && !string.IsNullOrEmpty(removeString) && source.StartsWith(removeString))
            {
                source = source.Remove(0, removeString.Length);
            }
            return source;
        }

        /// <summary>
        /// 移除字符串右侧指定的字符串，如果没有则返回原字符串
        /// </summary>
        /// <param name="source">字符串</param>
        /// <param name="removeString">需要移除的字符串</param>
        /// <returns>移除字符串右侧的字符串，或者返回原字符串</returns>
        public static string TrimRightString(this string source, string removeString)
        {
            if (!string.IsNullOrEmpty(source) && !string.IsNullOrEmpty(removeString) && source.EndsWith(removeString))
            {
                // Cuts exactly removeString.Length characters from the end, and only once:
                // "abb".TrimRightString("b") gives "ab".
                source = source.Remove(source.Length - removeString.Length);
            }
            return source;
        }

        /// <summary>
        /// 链接字符串，如果source为空则返回空字符串
        /// </summary>
        /// <param name="source"></param>
        /// <param name="splitChar"></param>
        /// <returns>以splitChar连接后的字符串</returns>
        public static string ToJoinString(this string[] source, char splitChar)
        {
            // A null or empty array gives string.Empty.
            if (source == null || source.Count() == 0)
            {
                return string.Empty;
            }
            var importPointsJoin = string.Empty;
            foreach (var item in source)
            {
                // Each pass prefixes the separator, so ["a","b"] with ',' builds ",a,b". A null
                // element becomes empty text between separators.
                importPointsJoin = string.Format("{0}{1}{2}", importPointsJoin, splitChar, item);
            }
            if (importPointsJoin.Length > 0)
                importPointsJoin = importPointsJoin.Substring(1);
            return importPointsJoin;
        }

        /// <summary>
        /// 字符串转换为Int64
        /// </summary>
        /// <param name="source">字符串</param>
        /// <returns>Int64类型</returns>
        public static long ToLong(this string source, long defaultValue = 0)
        {
            long result = 0;
            // This is a strict long parse: "1.5" fails and returns defaultValue, whereas ToInt64
            // keeps the integer part.
            if (!long.TryParse(source, out result))
            {
                return defaultValue;
            }
            return result;
        }

        /// <summary>
        /// 字符串分割，并转换为int?数组，以指定的字符串分割字符串，并转换为Int32数组，如果splitStr为string.Empty，则默认使用逗号(,)拆分
        /// </summary>
        /// <param name="source">子Id</param>
        /// <param name="splitChar">默认以","</param>
        /// <returns>int?型数组</returns>
        public static List<int> ToIntList(this string source, char splitChar, bool removeZero = false)
        {
            // With removeZero, the ToValueList default is 0 and RemoveType.Default drops every
            // value equal to 0, so unparseable pieces and literal zeros both vanish: "1,x,0,2"
            // gives [1,2]. Without it, they stay as 0: [1,0,0,2].
            return source.ToValueList(splitChar, int.TryParse, removeZero ? 0 : default, removeZero ? RemoveType.Default : RemoveType.None);
        }

        /// <summary>
        /// 字符串分割，并转换为long?数组，以指定的字符串分割字符串，并转换为long?数组，如果splitStr为string.Empty，则默认使用逗号(,)拆分
        /// </summary>
        /// <param name="source">子Id</param>
        /// <param name="splitStr">默认以","</param>
        /// <returns>long数组</returns>
        public static long[] ToLongArray(this string source, char splitChar, bool removeZero = false)
        {
            // Converts the list from ToLongList, so the same zero-removal rule applies.
            return source.ToLongList(splitChar, removeZero).ToArray();
        }

        /// <summary>
        /// 字符串分割，并转换为int?数组，以指定的字符串分割字符串，并转换为Int64数组，如果splitStr为string.Empty，则默认使用逗号(,)拆分
        /// </summary>
        /// <param name="source">子Id</param>
        /// <param name="splitStr">默认以","</param>
        /// <returns>int?型数组</returns>
        public static List<long> ToLongList(this string source, char splitChar, bool removeZero = false)
        {
            // Long version of ToIntList. The 0L literal keeps the default typed as long so that T
            // is inferred as long.
            return source.ToValueList(splitChar, long.TryParse, removeZero ? 0L : default, removeZero ? RemoveType.Default : RemoveType.None);
        }

        /// <summary>
        /// 转换为数值列表
        /// </summary>
        /// <typeparam name="T">由调用方法指定类型</typeparam>
        /// <param name="source">需要转换的字符串</param>
        /// <param name="tryParseHandler">委托</param>
        /// <param name="splitChar">拆分使用的字符</param>
        /// <param name="defautValue">转换失败后设置的默认值</param>
        /// <param name="removeType">移除类型</param>
        /// <returns>列表</returns>
        public static List<T> ToValueList<T>(this string source, char splitChar, TryParseHandler<T> tryParseHandler, T defautValue = default, RemoveType removeType = RemoveType.None)
             where T : struct, IComparable<T>
        {
            var result = new List<T>();
            // Null or empty source returns an empty list rather than null.
            if (string.IsNullOrEmpty(source))
            {
                return result;
            }
            var array = source.Split(splitChar);
            if (array == null || array.Length == 0)
            {
                return result;
            }
            foreach (var item in array)
            {
                // Split keeps empty pieces, so consecutive or trailing separators are skipped here
                // and never reach the parser.
                if (string.IsNullOrEmpty(item))
                {
                    continue;
                }
                // A failed parse substitutes defautValue, which then goes through the same removal
                // tests as a parsed value.
                if (!tryParseHandler.Invoke(item, out T parseResult))
                {
                    parseResult = defautValue;
                }
                // Each flag is tested with a bitwise AND, Duplicate first and then Default. The
                // duplicate test uses List.Contains, a linear scan per item.
                if ((removeType & RemoveType.Duplicate) == RemoveType.Duplicate && result.Contains(parseResult))
                {
                    continue;
                }
                // With Default set, any piece equal to defautValue by CompareTo is dropped,
                // whether it parsed to that value or fell back to it.
                if ((removeType & RemoveType.Default) == RemoveType.Default && parseResult.CompareTo(defautValue) == 0)
                {
                    continue;
                }
                result.Add(parseResult);
            }
            return result;
        }

        /// <summary>
        /// object转换为string 类型
        /// </summary>
        /// <param name="source">可能为空的对象</param>
        /// <param name="defaultStr">字符串为空是，返回的默认字符串</param>
        /// <param name="appendStr">一个字符串，该字符串的内容追加到最后一个加s</param>
        /// <param name="maxLenth">字符串最大的长度，为0则无限制</param>
        /// <returns>字符串</returns>
        public static string ToString(this object source, string defaultStr, string appendStr = "", int maxLength = 0)
        {
            // This overload is reached only when a defaultStr is passed, since the parameterless
            // instance ToString always wins over an extension method. Null, DBNull and objects
            // whose ToString is empty all count as empty.
            string result = source == null || source is DBNull ? "" : source.ToString();
            // An empty result takes defaultStr without appendStr. Otherwise appendStr is added
            // before the length cut, so it counts toward maxLength.
            result = string.IsNullOrEmpty(result) ? defaultStr : string.Format("{0}{1}", result, appendStr);
            // "..." is added beyond maxLength, so "abcdef" with maxLength 3 gives "abc...". A
            // defaultStr longer than maxLength is cut the same way.
            if (maxLength > 0 && result.Length > maxLength)
                result = result.Substring(0, maxLength) + "...";
            return result;
        }

        /// <summary>
        /// 转换为最大字符串，超过指定长度显示"..."
        /// </summary>
        /// <param name="source"></param>
        /// <param name="maxLength"></param>
        /// <returns></returns>
        public static string ToMaxLengthString(this object source, int maxLength, string appendString = "...")
        {
            string result = source == null || source is DBNull ? "" : source.ToString();
            // appendString is added only when cutting happens, so the result can be up to
            // maxLength plus the suffix length.
            if (maxLength > 0 && result.Length > maxLength)
                result = result.Substring(0, maxLength) + appendString;
            return result;
        }

        /// <summary>
        /// 转换为字符串的列表
        /// </summary>
        /// <param name="source">字符串</param>
        /// <param name="splitChar">分割字符</param>
        /// <returns></returns>
        public static List<string> ToStringList(this string source, char splitChar)
        {
            List<string> listString = new List<string>();
            if (string.IsNullOrEmpty(source))
            {
                return listString;
            }
            string[] array = source.Split(splitChar);
            if (array == null || array.Length == 0)
            {
                return listString;
            }
            // Empty pieces are dropped, so "a,,b," gives ["a","b"]. Whitespace pieces such as " "
            // are kept.
            foreach (string item in array)
            {
                if (!string.IsNullOrEmpty(item))
                {
                    listString.Add(item);
                }
            }
            return listString;
        }

        /// <summary>
        /// 转换为字符串的列表
        /// </summary>
        /// <param name="source">字符串</param>
        /// <param name="splitString">分割字符串</param>
        /// <returns></returns>
        public static List<string> ToStringList(this string source, string splitString)
        {
            List<string> listString = new List<string>();
            if (string.IsNullOrEmpty(source)) { return listString; }
            // Text with no separator at all returns the whole string as a single item.
            if (!source.Contains(splitString)) { listString.Add(source); return listString; }
            // Walks the string by cutting it. A separator at the front is stripped, otherwise the
            // text before it is taken and the remainder restarts at the separator. "a--b" with
            // "--" goes from "a--b" (adding "a") to "--b" to "b", giving ["a","b"]. Leading or
            // repeated separators produce no empty items.
            int spIndex = source.IndexOf(splitString);
            while (spIndex >= 0)
            {
                if (spIndex == 0)
                {
                    source = source.Substring(splitString.Length);
                }
                else
                {
                    listString.Add(source.Substring(0, spIndex));
                    source = source.Substring(spIndex);
                }
                spIndex = source.IndexOf(splitString);
            }
            // Whatever follows the last separator becomes the final item unless it is empty.
            if (!string.IsNullOrEmpty(source))
            {
                listString.Add(source);
            }

            return listString;
        }

        /// <summary>
        /// Converts to stringarray.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="splitChar">The split char.</param>
        /// <returns></returns>
        public static string[] ToStringArray(this string source, char splitChar)
        {
            // Uses the same empty-piece dropping as the char ToStringList.
            return source.ToStringList(splitChar).ToArray();
        }

        /// <summary>
        /// Converts to stringarray.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="splitStr">The split string.</param>
        /// <returns></returns>
        public static string[] ToStringArray(this string source, string splitStr)
        {
            List<string> listString = new List<string>();
            if (string.IsNullOrEmpty(source))
            {
                return listString.ToArray();
            }
            // Unlike the string ToStringList, splitStr is a regular-expression pattern, not
            // literal text. For example, "a.b" split with "." matches every character, leaves only
            // empty pieces and returns an empty array. Literal separators with special characters
            // need Regex.Escape.
            string[] array = Regex.Split(source, splitStr);
            if (array == null || array.Length == 0)
            {
                return listString.ToArray();
            }
            foreach (string item in array)
            {
                if (!string.IsNullOrEmpty(item))
                {
                    listString.Add(item);
                }
            }
            return listString.ToArray();
        }

        /// <summary>
        /// 每隔指定间隔插入一个字符串
        /// </summary>
        /// <param name="source">字符串</param>
        /// <param name="intervel">间隔</param>
        /// <param name="insertString">插入字符串</param>
        /// <returns></returns>
        public static string InsertString(this string source, int intervel, string insertString)
        {
            // Null or empty returns "", not null. A non-positive interval, or one longer than the
            // text, returns the text unchanged.
            if (string.IsNullOrEmpty(source)) { return ""; }
            if (intervel <= 0) { return source; }
            if (intervel > source.Length) { return source; }
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < source.Length; i++)
            {
                sb.Append(source[i]);
                // Inserts after every intervel-th character but never after the last one: "123456"
                // with 2 and "-" gives "12-34-56", and "12345" gives "12-34-5".
                if (i % intervel == intervel - 1 && i != source.Length - 1)
                {
                    sb.Append(insertString);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 有效的整型字符串
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ToValidInt32String(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            // Binds to the char[] overload with no separators, so ',', '?' and '@' all split and
            // invalid pieces vanish. The result is rejoined with commas only: "3?x@4" gives "3,4".
            var list = value.ToInt32List();
            return string.Join(",", list);
        }

        /// <summary>
        /// 有效的长整型字符串
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ToValidInt64String(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            // Same normalisation for long values: "3?x@4" gives "3,4".
            var list = value.ToInt64List();
            return string.Join(",", list);
        }

        /// <summary>
        /// 移除所有字符
        /// </summary>
        /// <param name="value"></param>
        /// <param name="toBeTrimed">需移除字符</param>
        /// <returns></returns>
        public static string TrimAll(this string value, string toBeTrimed)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;

            var sb = new StringBuilder(value);
            // Removes every ordinal occurrence, not just those at the ends. A null toBeTrimed
            // makes Replace throw ArgumentNullException, and an empty one makes it throw
            // ArgumentException.
            sb.Replace(toBeTrimed, string.Empty);

            return sb.ToString();
        }

        /// <summary>
        /// 截取字符串
        /// </summary>
        /// <param name="value"></param>
        /// <param name="length"></param>
        /// <param name="postfix"></param>
        /// <returns></returns>
        public static string Truncate(this string value, int length, string postfix = "")
        {
            // Whitespace-only input returns "".
            if (string.IsNullOrWhiteSpace(value)) return "";
            value = value.Trim();
            // Length counts the trimmed text, and postfix is appended even when nothing was cut: "
            // ab ".Truncate(5, "...") gives "ab...". A negative length throws from Substring.
            return length >= value.Length ? value + postfix : value.Substring(0, length) + postfix;
        }

        /// <summary>
        /// 指示字符串是否是null或者空字符串
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsNullOrEmpty(this string source)
        {
            return string.IsNullOrEmpty(source);
        }

        /// <summary>
        /// 指示当前字符串是否是null或者只包含空格
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static bool IsNullOrWhiteSpace(this string source)
        {
            return string.IsNullOrWhiteSpace(source);
        }

        /// <summary>
        /// 是否为全数字
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static bool IsNumericOnly(this string source)
        {
            if (string.IsNullOrEmpty(source)) return false;

            // char.IsDigit accepts any Unicode decimal digit, such as full-width digits, not only
            // 0-9. A sign or decimal point makes the result false.
            return (source.ToCharArray().All(char.IsDigit));
        }

        /// <summary>
        /// 格式化为商品属性
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static string FormatGoodsProps(this string source)
        {
            if (string.IsNullOrEmpty(source))
                return "";
            // Input is a ';'-separated list of ':'-separated entries. The fourth field (index 3)
            // of each non-empty entry is collected: "a:b:c:X;a:b:c:Y" gives "(X 、 Y)". An entry
            // with fewer than four fields throws IndexOutOfRangeException.
            string[] specArray = source.Split(';');
            var sb = new StringBuilder();
            foreach (var item in specArray)
            {
                if (string.IsNullOrEmpty(item))
                    continue;
                string[] items = item.Split(':');

                // Checks whether anything has been written yet, so the separator goes only between
                // items and never before the first.
                if (sb.ToString() != "")
                {
                    sb.Append(" 、 ");
                }
                sb.Append(items[3]);
            }
            // When no entries are collected, the result is "" rather than "()".
            return string.IsNullOrEmpty(sb.ToString()) ? "" : "(" + sb + ")";
        }
        /// <summary>
        /// 字符串数组，去除空字符串
        /// </summary>
        /// <param name="source"></param>
        /// <param name="cmdParms"></param>
        /// <returns></returns>
        public static string[] SplitArray(this string source, char cmdParms)
        {
            // Null or empty gives null, not an empty array.
            if (string.IsNullOrEmpty(source))
                return null;
            // The separator is trimmed from both ends first, then empty or whitespace pieces are
            // dropped. Kept pieces are not trimmed: ", a ,,b," with ',' gives [" a ","b"].
            return source.Trim(cmdParms).Split(cmdParms)
                .Where(o => !string.IsNullOrEmpty(o.Trim()))
                .ToArray();
        }

        /// <summary>
        /// 指定的字符串从起始位置开始替换为指定的字符串
        /// </summary>
        /// <param name="source"></param>
        /// <param name="preLen"></param>
        /// <param name="lastLen"></param>
        /// <param name="middleStr"></param>
        /// <returns></returns>
        public static string MiddleReplace(this string source, int preLen, int lastLen, string middleStr)
        {
            int len = source.Length;
            // Three cases depend on length. Text shorter than preLen gets middleStr appended, and
            // text of up to preLen + lastLen characters gets middleStr inserted after preLen
            // characters. "abcdefg" with 3, 4 and "****" gives "abc****defg".
            if (len < preLen)
            {
                return source + middleStr;
            }
            else if (len <= preLen + lastLen)
            {
                return source.Insert(preLen, middleStr);
            }
            else
            {
                // Longer text keeps the first preLen and last lastLen characters around middleStr,
                // dropping the middle: "abcdefghijk" with 3, 4 and "****" gives "abc****hijk".
                return source.Substring(0, preLen) + middleStr + source.Substring(len - lastLen, lastLen);
            }
        }

        #region StringBuilder扩展方法
        /// <summary>
        /// 获取子字符串
        /// </summary>
        /// <param name="source"></param>
        /// <param name="startIndex"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static StringBuilder Sub(this StringBuilder source, int startIndex, int count)
        {
            if (source == null)
                throw new ArgumentNullException();
            // Unlike String.Substring, a count of 0 throws here.
            if (startIndex < 0 || count <= 0)
                throw new IndexOutOfRangeException();
            // The range is checked up front, so the copy loop below never reads past the end of
            // the builder.
            if (startIndex + count > source.Length)
                throw new IndexOutOfRangeException();

            StringBuilder result = new StringBuilder();
            for (int i = startIndex; i < startIndex + count; i++)
            {
                result.Append(source[i]);
            }
            return result;
        }

        /// <summary>
        /// 判断是否以指定的字符串开始
        /// </summary>
        /// <param name="source"></param>
        /// <param name="value"></param>
        /// <param name="ignoreCase"></param>
        /// <returns></returns>
        public static bool StartWith(this StringBuilder source, string value, bool ignoreCase = false)
        {
            if (source == null)
                throw new ArgumentNullException();
            // An empty value returns false rather than true.
            if (string.IsNullOrEmpty(value))
                return false;
            if (value.Length > source.Length)
                return false;
            // The prefix is copied through Sub and compared with string.Compare, which uses the
            // current culture.
            return string.Compare(source.Sub(0, value.Length).ToString(), value, ignoreCase) == 0;
        }

        /// <summary>
        /// 判断是否以指定的字符串结尾
        /// </summary>
        /// <param name="source"></param>
        /// <param name="value"></param>
        /// <param name="ignoreCase"></param>
        /// <returns></returns>
        public static bool EndWith(this StringBuilder source, string value, bool ignoreCase = false)
        {
            if (source == null)
                throw new ArgumentNullException();
            if (string.IsNullOrEmpty(value))
                return false;
            if (value.Length > source.Length)
                return false;
            // The suffix window starts at Length - value.Length, and the length check above keeps
            // that index non-negative.
            return string.Compare(source.Sub(source.Length - value.Length, value.Length).ToString(), value, ignoreCase) == 0;
        }

        /// <summary>
        /// 移除开始处的字符串
        /// </summary>
        /// <param name="source"></param>
        /// <param name="value"></param>
        /// <param name="startIndex"></param>
        /// <returns></returns>
        public static StringBuilder TrimStart(this StringBuilder source, string value, bool ignoreCase = false)
        {
            // The ignoreCase parameter is passed on to the prefix comparison.
            if (source.StartWith(value, ignoreCase))
            {
                // StringBuilder.Remove works in place and returns the same builder, so the
                // caller's instance is changed as well.
                source = source.Remove(0, value.Length);
            }
            return source;
        }

        /// <summary>
        /// 移除结束处的字符串
        /// </summary>
        /// <param name="source"></param>
        /// <param name="value"></param>
        /// <param name="startIndex"></param>
        /// <returns></returns>
        public static StringBuilder TrimEnd(this StringBuilder source, string value)
        {
            // Compares case-sensitively, because no ignoreCase argument is passed to EndWith.
            if (source.EndWith(value))
            {
                source = source.Remove(source.Length - value.Length, value.Length);
            }
            return source;
        }
        #endregion

        #region 获取重复最大字符串方法集合
        /// <summary>
        ///  获取重复的最大字符串，
        /// </summary>
        /// <param name="source">原始的字符串</param>
        /// <param name="compare">比较的字符串</param>
        /// <returns>返回重复的最大字符串,如果没有则返回""</returns>
        public static string GetMaxSubString(this string source, string compare)
        {
            List<string> listString = GetMaxSubStrings(source, compare);
            // Returns the first of possibly several equally long common substrings, in the order
            // the scan of source positions finds them, or "" when no character is shared.
            return listString.Count > 0 ? listString[0] : "";
        }

        /// <summary>
        /// 获取重复的最大字符串
        /// </summary>
        /// <param name="source">原始的字符串</param>
        /// <param name="compare">比较的字符串</param>
        /// <returns>返回重复的最大字符串,如果没有则返回""</returns>
        public static List<string> GetMaxSubStrings(this string source, string compare)
        {
            List<string> listString = new List<string>();
            if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(compare))
                return listString;
            int _sourceLen = source.Length;
            int _compareLen = compare.Length;
            // mapArray[i, j] holds the length of the common run ending at source[i] and
            // compare[j]. The table needs source.Length × compare.Length cells.
            int[,] mapArray = new int[source.Length, compare.Length];
            for (int i = 0; i < source.Length; i++)
            {
                for (int j = 0; j < compare.Length; j++)
                {
                    if (source[i] == compare[j])
                    {
                        // Equal characters extend the diagonal run by one. Cells of unequal
                        // characters stay 0, which ends a run.
                        mapArray[i, j] = (i > 0 && j > 0 ? mapArray[i - 1, j - 1] : 0) + 1;
                    }
                }
            }
            List<KeyValuePair<int, int>> list = new List<KeyValuePair<int, int>>();
            // max starts at 1, so only cells with at least one match are collected. A cell that
            // ties max is added, and a longer one clears the list first.
            int max = 1;
            for (int i = 0; i < source.Length; i++)
            {
                for (int j = 0; j < compare.Length; j++)
                {
                    if (mapArray[i, j] >= max)
                    {
                        if (mapArray[i, j] > max)
                        {
                            max = mapArray[i, j];
                            list.Clear();
                        }
                        list.Add(new KeyValuePair<int, int>(i, j));
                    }
                }
            }

            foreach (KeyValuePair<int, int> item in list)
            {
                StringBuilder sb = new StringBuilder();
                // Walks diagonally back from each end cell until a zero cell, prepending
                // characters. For "abcx" against "zbcy", the cell (2,2) holds 2, and the walk
                // yields "c" and then "b", giving "bc".
                for (int i = item.Key, j = item.Value; i >= 0 && j >= 0 && mapArray[i, j] > 0; i--, j--)
                {
                    sb.Insert(0, source[i]);
                }
                if (sb.Length > 0)
                    listString.Add(sb.ToString());
            }
            // Distinct removes the same substring when it is found at several positions.
            return listString.Distinct().ToList();
        }
        #endregion

        #region List<String>的扩展方法,方便对List的操作
        /// <summary>
        /// 替换字符串list中的所有字符串
        /// </summary>
        /// <param name="source"></param>
        /// <param name="targetString">需要替换的字符串</param>
        /// <param name="replaceString">替换字符串</param>
        /// <param name="removeEmpty">是否移除空的元素</param>
        public static void Replace(this List<string> source, string targetString, string replaceString, bool removeEmpty = true)
        {
            if (source == null || source.Count == 0)
            {
                return;
            }
            for (int i = 0; i < source.Count; i++)
            {
                // Rewrites each element in place with an ordinal replace of every occurrence. A
                // null element or a null targetString throws.
                source[i] = source[i].Replace(targetString, replaceString);
            }
        }

        /// <summary>
        /// 对字符串List进行拆分，并返回List
        /// </summary>
        /// <param name="source">原始字符串</param>
        /// <param name="splitString">拆分的字符串格式</param>
        /// <returns></returns>
        public static List<string> Split(this List<string> source, string splitString, bool removeDuplicate = false)
        {
            // Null or empty input returns the same reference rather than a new list, so callers
            // can get null back.
            if (source == null || source.Count == 0)
                return source;
            List<string> list = new List<string>();
            foreach (string item in source)
            {
                // Each element is cut with the string-separator ToStringList, so its pieces come
                // out in order and without empty items.
                item.ToStringList(splitString).ForEach(strItem => { list.Add(strItem); });
            }
            return removeDuplicate ? list.Distinct().ToList() : list;
        }
        #endregion

        /// <summary>
        /// 字符串转换为Int64
        /// </summary>
        /// <param name="source">字符串</param>
        /// <returns>可空Init64类型</returns>
        public static Int64? ToInt64(this string source)
        {
            Int64 result;
            // Only the text before the first '.' is parsed, so "12.99" gives 12, "-12.5" gives -12
            // and ".5" gives null because "" fails. The fraction is dropped, never rounded. A null
            // source throws in Split.
            string[] strArray = source.Split('.');//source://如小数点
            if (Int64.TryParse(strArray[0], out result))
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// string 转换成double，失败:返回null
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static double? ToDouble(this string source)
        {
            double result;
            // Parses under the current culture, so the decimal separator depends on the machine.
            // Failure, including null, yields null.
            if (double.TryParse(source, out result))
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// string 转换成float，失败:返回null
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static float? ToFloat(this string source)
        {
            float result;
            if (float.TryParse(source, out result))
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// szJson是Json的字符串
        /// T是一个类的名字，用于动态生成对象，使用JSON官方的类, 需要在项目下导入Newtonsoft.Json.dll 这个DLL
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="szJson"></param>
        /// <returns></returns>
        public static T ParseFormJson<T>(this string szJson)
        {
            try
            {
                // Null or empty returns default(T), as does any deserialization exception below.
                // Callers therefore cannot tell malformed JSON from missing input.
                if (string.IsNullOrEmpty(szJson))
                    return default(T);

                return JsonConvert.DeserializeObject<T>(szJson);
            }
            catch (Exception ex)
            {
                return default(T);
            }
        }

        /// <summary>
        /// 过滤掉空值的数据重新生成对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="szJson"></param>
        /// <returns></returns>
        public static T ParseFormJsonNullIgnore<T>(this string szJson)
        {
            try
            {
                // Null or empty returns default(T) before any settings are built.
                if (string.IsNullOrEmpty(szJson))
                    return default(T);
                //过滤掉空值数据重新生成对象
                JsonSerializerSettings jsonSerializerSetting = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,  //忽略空值
                    MissingMemberHandling = MissingMemberHandling.Ignore  //忽略丢失成员
                };
                //使用JSON官方的类, 需要在项目下导入Newtonsoft.Json.dll 这个DLL
                return JsonConvert.DeserializeObject<T>(szJson, jsonSerializerSetting);
            }
            catch (Exception ex)
            {
                return default(T);
            }
        }

        /// <summary>
        /// 将Json字符串转DataTabl
        /// </summary>
        /// <param name="strJson">Json字符串</param>
        /// <returns>golaDataTable对象</returns>
        public static DataTable ParseFormTable(this string strJson)
        {
            try
            {
                if (string.IsNullOrEmpty(strJson))
                    return new DataTable();
                //获取json字符串对象
                JArray jsonArray = JArray.Parse(strJson);
                //创建datatable
                DataTable table = new DataTable();
                //获取table字段
                foreach (JProperty currProperty in jsonArray[0])
                {
                    // Columns are first taken from the first element's properties. An empty array
                    // makes jsonArray[0] throw, which the catch turns into an empty DataTable, the
                    // same result as invalid JSON.
                    table.Columns.Add(currProperty.Name);
                }
                //获取table内容
                foreach (JObject currJrow in jsonArray)
                {
                    foreach (JProperty currProperty in currJrow.Properties())
                    {
                        // Later rows add any new property name as a column. Rows lacking a
                        // property leave that cell DBNull.
                        if (!table.Columns.Contains(currProperty.Name))
                            table.Columns.Add(currProperty.Name);
                    }
                    DataRow currRow = table.NewRow();
                    foreach (JProperty currProperty in currJrow.Properties())
                    {
                        // Every value is stored as text via JToken.ToString, so all columns are
                        // string-typed and nested objects or arrays become their JSON text.
                        currRow[currProperty.Name] = currProperty.Value.ToString();
                    }
                    table.Rows.Add(currRow);
                }
                return table; ;
            }
            catch (Exception ex)
            {
                return new DataTable();
            }
        }
        /// <summary>
        /// xmlStr是XML的字符串, T是一个类的名字，用于动态生成对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="fromXMLStr"></param>
        /// <returns></returns>
        public static T PareFormXML<T>(this string xmlStr)
        {
            try
            {
                // Any failure, including a null xmlStr rejected by StringReader, yields
                // default(T).
                using (System.IO.StringReader sr = new System.IO.StringReader(xmlStr))
                {
                    // The XmlSerializer(Type) constructor is cached by the framework, so repeated
                    // calls for the same T reuse the generated serializer.
                    XmlSerializer xmldes = new XmlSerializer(typeof(T));
                    return (T)xmldes.Deserialize(sr);
                }
            }
            catch (Exception ex)
            {
                return default(T);
            }
        }

        /// <summary>
        /// 此方法可以将指定的XML文件，使用反射的方法将其生成实例
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="fromXMLStr"></param>
        /// <returns></returns>
        public static T PareFormXMLByPath<T>(this string path, bool isAbsolute = false)
        {
            try
            {
                // The XML text is the OuterXml of what XmlHelper.CreateRootElement returns for
                // path and isAbsolute. Any exception from that call or from deserialization
                // becomes default(T).
                using (System.IO.StringReader sr = new System.IO.StringReader(XmlHelper.CreateRootElement(path, isAbsolute).OuterXml))
                {
                    XmlSerializer xmldes = new XmlSerializer(typeof(T));
                    return (T)xmldes.Deserialize(sr);
                }
            }
            catch (Exception ex)
            {
                return default(T);
            }
        }

        /// <summary>
        /// Unlike the Json.NET helpers above, this one uses JavaScriptSerializer and lets
        /// exceptions escape, so invalid JSON or a top-level array throws. MaxJsonLength is raised
        /// to int.MaxValue so that long inputs are not rejected by the serializer's default limit.
        /// </summary>
        public static Dictionary<String, Object> getJsonDicStr(this string jsonString)
        {
            //实例化JavaScriptSerializer类的新实例
            JavaScriptSerializer jss = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue };
            //将指定的 JSON 字符串转换为 Dictionary<string, object> 类型的对象
            return jss.Deserialize<Dictionary<string, object>>(jsonString);
        }

        public static string RemoveInvalid0(this string str)
        {
            string result = "";
            // Text without a '.' is returned unchanged, so integer zeros such as those in "120"
            // survive.
            if (str.IndexOf('.') < 0)
            {
                return str;
            }
            // Scans from the end and stops at the first character that is not '0'. "12.500"
            // collects two zeros, and "12.00" also collects two zeros before stopping at '.'.
            for (int i = str.Length - 1; i > -1; i--)
            {
                if (str[i].ToString() != "0")
                {
                    break;
                }
                if (str[i].ToString() == ".")
                {
                    break;
                }
                // result only counts the zeros seen. Its characters are never used, only its
                // length.
                result += str[i].ToString();
            }
            str = str.Substring(0, str.Length - result.Length);
            // A point left dangling at the end is removed, so "12.00" becomes "12." and then "12",
            // while "12.500" becomes "12.5".
            if (str.LastIndexOf('.') == str.Length - 1)
            {
                str = str.Replace(".", "");
            }
            return str;
        }

        /// <summary>
        /// 地址解析
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public static string AddressResolution(this string address)
        {
            // Null or whitespace gives string.Empty.
            if (address.IsNullOrWhiteSpace())
            {
                return string.Empty;
            }

            // Every group is optional and village takes the rest with .*, so the pattern can match
            // empty. Match therefore always succeeds at position 0, and no failure case needs
            // handling. Each level group tries its alternatives in order, matching text up to an
            // administrative suffix such as 省, 市, 县, 区 or 镇.
            var regex = @"(?<province>[^省]+自治区|.*?省|.*?行政区|.*?市)?(?<city>[^市]+自治州|.*?地区|.*?行政单位|.+盟|市辖区|.*?市|.*?县)?(?<county>[^县]+县|.+区|.+市|.+旗|.+海域|.+岛)?(?<town>[^区]+区|.+镇|.+乡|.+街道|.+场)?(?<village>.*)";

            var matches = Regex.Match(address, regex, RegexOptions.IgnoreCase);
            var provinceValue = matches.Groups["province"].Value;
            var cityValue = matches.Groups["city"].Value;
            var countyValue = matches.Groups["county"].Value;
            var townValue = matches.Groups["town"].Value;
            var villageValue = matches.Groups["village"].Value;

            // Each non-empty level is followed by '|'. A level the pattern did not find adds
            // nothing, so the number of '|' separators varies with the input.
            var provinceString = provinceValue.IsNullOrEmpty() ? "" : provinceValue + "|";
            var cityString = cityValue.IsNullOrEmpty() ? "" : cityValue + "|";
            var countyString = countyValue.IsNullOrEmpty() ? "" : countyValue + "|";
            var townString = townValue.IsNullOrEmpty() ? "" : townValue + "|";

            // The village part is appended last without a trailing '|', and may be empty.
            var result = provinceString + cityString + countyString + townString + villageValue;
            return result;
        }

        /// <summary>
        /// 用于tryparse 的委托方法
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public delegate bool TryParseHandler<T>(string value, out T result);

        /// <summary>
        /// 转换为字符串的列表 (comma separated, empty items dropped)
        /// </summary>
        public static List<string> ToStringList(this string source)
        {
            // Comma is the only separator here, unlike the parameterless ToInt32List, which also
            // splits on '?' and '@'.
            return source.ToStringList(',');
        }
    }

}
