/*
 * Rounds, truncates and formats decimal values for display. Most methods format the value to a
 * string with a pattern and parse it back, so the resulting decimal keeps the chosen number of
 * places. ToDecimalPlaces picks by a one-letter mode between the format-rounding, truncating and
 * round-away helpers.
 */
using System;

namespace RALDALIN.Client.Infrastructure.Extension
{
    public static class DecimalExtensions
    {
        public static decimal ToFormattedDecimal(this decimal value, bool isFix = false)
        {
            //保留4位小数
            value = Math.Round(value, 4);

            //0.0460元，显示0.046 【这种情况】
            //0.0050元，显示0.005【这种情况】

            //0.0405元，显示0.04 【这种情况】
            //0.0605元，显示0.06【这种情况】
            string s = value.ToString("0.0000");
            // isFix looks at the last four digits, otherwise at the last two. Example: 1.23
            // becomes "1.2300", p is "00" and the result is 1.23; 0.046 keeps "0.0460" because p
            // is "60".
            string ss = isFix ? "0000" : "00";
            string p = s.Substring(s.Length - ss.Length, ss.Length);
            // With isFix the result is either a whole number, when all four places are zero
            // (5.0000 gives 5), or the four-place value. Parsing the text keeps its trailing zeros
            // in the decimal's scale.
            return decimal.Parse((isFix && p == "0000")? value.ToString("0") : p== "00" ? value.ToString("0.00") : s);
        }

        public static decimal ToFormattedDecimal(this string value, bool isFix = false)
        {
            decimal val = 0;
            // Text that fails to parse is treated as 0.
            decimal.TryParse(value,out val);
            return val.ToFormattedDecimal(isFix);
        }

        /// <summary>
        /// 格式化数据（最大是小数2位）
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static decimal ToFormatDecimalMaxTwoPlace(this decimal value)
        {
            string result = "";
            // Any fractional part gives two places, e.g. 3.5 gives 3.50; whole numbers such as
            // 4.00 drop to 4.
            if (value - Math.Floor(value) > 0)
            {
                result = value.ToString("0.00");
            }
            else
            {
                result = value.ToString("0");
            }
            return decimal.Parse(result);
        }

        /// <summary>
        /// 转换为保留两位小数
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static string ToTwoDecimalPlaces(this decimal? source)
        {
            if (source.HasValue == false)
                return 0.0f.ToString("0.00");

            return source.Value.ToString("0.00");
        }

        public static string ToTwoDecimalPlaces(this decimal value)
        {
            // Floors rather than rounds: 1.239 gives "1.23" and -1.231 gives "-1.24".
            return (Math.Floor(value * 100) / 100).ToString("0.00");
        }

        /// <summary>
        /// 保留N位小数
        /// </summary>
        /// <param name="source"></param>
        /// <param name="decimalPlaces">保留N位小数</param>
        /// <returns></returns>
        public static decimal ToKeepDecimalPlaces(this decimal source, int decimalPlaces = 2, bool isIgnoreEndZero = false)
        {
            if (source == decimal.Zero) { return decimal.Zero; }
            decimal resultMoney;
            if (decimalPlaces <= 0)
            {
                resultMoney = source.ToString("0").ToDecimalIfNull(decimal.Zero);
            }
            else
            {
                // Builds a "0.00" style pattern, or "0.##" when trailing zeros are dropped, e.g.
                // 2.50 with two places gives 2.5. Formatting rounds, so 3.146 gives 3.15.
                var s = "0.";
                for (int i = 0; i < decimalPlaces; i++)
                {
                    if (isIgnoreEndZero)
                        s += "#";
                    else
                        s += "0";
                }
                resultMoney = source.ToString(s).ToDecimalIfNull(decimal.Zero);
            }

            return resultMoney;
        }
        /// <summary>
        /// 设置小数点保留（不进位【进位，只有大于当前小数位数才进位】）
        /// </summary>
        /// <param name="source">数据源</param>
        /// <param name="decimalPlaces">保留n位小数</param>
        /// <param name="decimalType">操作方式</param>
        /// <returns></returns>
        public static decimal ToDecimalPlaces(this decimal source, int decimalPlaces = 2, string decimalType = "A", bool isIgnoreEndZero = false)
        {
            if (source == decimal.Zero) { return decimal.Zero; }
            decimal resultMoney = decimal.Zero;
            if (decimalPlaces <= 0)
            {
                resultMoney = source.ToString("0").ToDecimalIfNull(decimal.Zero);
            }

            // Any other mode returns the whole-number value computed above when decimalPlaces <=
            // 0, and zero otherwise.
            if (decimalType == "A")
            {
                return ToKeepDecimalPlaces(source, decimalPlaces,isIgnoreEndZero);
            }
            else if (decimalType == "S")
            {
                return ToSDecimalPlaces(source, decimalPlaces);
            }
            else if (decimalType == "R")
            {
                return ToRDecimalPlaces(source, decimalPlaces);
            }
            return resultMoney;
        }

        /// <summary>
        /// 舍弃指定位数之后的数值
        /// 如:传入32.566 精度(2位)  
        /// 显示：32.56
        /// </summary>
        /// <param name="source"></param>
        /// <param name="decimalPlaces"></param>
        /// <returns></returns>
        public static decimal ToSDecimalPlaces(this decimal source, int decimalPlaces = 2)
        {
            if (source == decimal.Zero) { return decimal.Zero; }
            // 32.566 with 2 places becomes 3256.6, which truncates toward zero to 3256 and gives
            // 32.56. Negative values also move toward zero.
            decimal keepPrecision = ((decimal)Math.Pow(10, decimalPlaces));
            return Math.Truncate(source * keepPrecision) / keepPrecision;
        }
        /// <summary>
        /// 舍弃指定位数之后，舍去的位数进位
        /// 如:传入32.536 精度(2位)  显示：32.54
        /// </summary>
        /// <param name="source"></param>
        /// <param name="decimalPlaces"></param>
        /// <returns></returns>
        public static decimal ToRDecimalPlaces(this decimal source, int decimalPlaces = 2)
        {
            if (source == decimal.Zero) { return decimal.Zero; }
            decimal keepPrecision = ((decimal)Math.Pow(10, decimalPlaces));
            decimal sourcePrecision = source * keepPrecision;
            // Rounds away from zero: 32.531 gives 32.54 and -32.531 gives -32.54. A value already
            // at the precision stays unchanged.
            return (source >= 0 ? Math.Ceiling(sourcePrecision) : Math.Floor(sourcePrecision)) / keepPrecision;
        }
    }
}
