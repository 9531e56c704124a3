using System.Text;

namespace RALDALIN.Client.Business.Sync.Utils
{
    /// <summary>
    /// 拼音辅助类：汉字按GB2312一级字库的读音区间取拼音首字母，字母和数字原样保留，其余字符忽略。
    /// </summary>
    public static class PinyinHelper
    {
        // First GB2312 code of each initial's range, A to Z (I, U and V start no syllable).
        private static readonly int[] Starts = { 0xB0A1, 0xB0C5, 0xB2C1, 0xB4EE, 0xB6EA, 0xB7A2, 0xB8C1, 0xB9FE, 0xBBF7, 0xBBF7, 0xBFA6, 0xC0AC, 0xC2E8, 0xC4C3, 0xC5B6, 0xC5BE, 0xC6DA, 0xC8BB, 0xC8F6, 0xCBFA, 0xCDDA, 0xCDDA, 0xCDDA, 0xCEF4, 0xD1B9, 0xD4D1 };
        /// <summary>
        /// Letters[i] pairs with Starts[i]. The repeated letters sit where I, U and V would be and
        /// share the next start value, so those three letters are never produced.
        /// </summary>
        private const string Letters = "ABCDEFGHJJKLMNOPQRSTWWWXYZ";

        /// <summary>
        /// 拼音首字母串（大写），如 "张三" 为 "ZS"
        /// </summary>
        public static string GetPYString(this string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            // On .NET Core and later, gb2312 needs CodePagesEncodingProvider registered; .NET
            // Framework has it built in.
            Encoding gb2312 = Encoding.GetEncoding("gb2312");
            StringBuilder sb = new StringBuilder();
            foreach (char c in text)
            {
                // ASCII letters and digits are uppercased and kept, while spaces and punctuation
                // are dropped.
                if (c < 0x80)
                {
                    if (char.IsLetterOrDigit(c))
                        sb.Append(char.ToUpper(c));
                    continue;
                }

                byte[] bytes = gb2312.GetBytes(c.ToString());
                // Characters outside GB2312 encode to a single '?' byte and are skipped.
                if (bytes.Length != 2)
                    continue;

                int code = bytes[0] * 256 + bytes[1];
                // Codes before the first start or after the last level-one code have no initial
                // and are skipped.
                if (code < Starts[0] || code > 0xD7F9)
                    continue;

                for (int i = Starts.Length - 1; i >= 0; i--)
                {
                    if (code >= Starts[i])
                    {
                        sb.Append(Letters[i]);
                        break;
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 拼音串：没有拼音对照表时与 GetPYString 相同
        /// </summary>
        public static string GetPinYinString(string text)
        {
            return GetPYString(text);
        }
    }
}
