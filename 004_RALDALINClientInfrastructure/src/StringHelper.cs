/*
 * Wraps a StringBuilder with an indentation level for building multi-line text, and also carries
 * static string utilities: comma-separated lists, URL and path joining, initial letters by a code
 * table or a lookup file, HTML stripping, search snippets and signatures computed by
 * EncryptHelper.HMAC32. The instance methods share _str and _indentLevel. BeginGroup, EndGroup,
 * IncreaseIndent and DecreaseIndent move the level, and each AppendNewLine first writes that many
 * copies of _indentStr, while Append adds text without indentation. Several static helpers build
 * their output through a fresh instance and its RemoveLastComma.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;

using System.Text.RegularExpressions;

namespace RALDALIN.Client.Infrastructure
{
    /// <summary>
    /// 字符串操作。
    /// </summary>
    public sealed class StringHelper
    {
        /// <summary>
        /// Holds all text written by the instance methods; ToString, Length and SaveToFile read it.
        /// </summary>
        private StringBuilder _str;
        /// <summary>
        /// 缩进级别
        /// </summary>
        private int _indentLevel;
        /// <summary>
        /// One indent step is three spaces; RemoveEmptyLine strips one copy of it.
        /// </summary>
        private string _indentStr = "   ";

        // Creates a StringBuilder
        public StringHelper()
        {
            _str = new StringBuilder();
        }

        /// <summary>
        /// 在现有内容后添加一个字符串
        /// </summary>
        /// <param name="text">The text to append.</param>
        /// <param name="parameters"></param>
        public void Append(string text, params object[] parameters)
        {
            // With no arguments the text is appended as it is, so braces need no escaping. With
            // arguments it is a format string, so Append("{0},", 5) adds "5,".
            if (parameters.Length == 0)
            {
                _str.Append(text);
            }
            else
            {
                _str.AppendFormat(text, parameters);
            }
        }
        /// <summary>
        /// 增加新行
        /// </summary>
        /// <param name="text"></param>
        /// <param name="parameters"></param>
        public void AppendNewLine(string text, params object[] parameters)
        {
            // Indentation comes first, then the text and SysHelper.NewLine. At level 2 a line
            // starts with six spaces.
            AppendIndentString();
            if (parameters.Length == 0)
            {
                _str.Append(text + SysHelper.NewLine);
            }
            else
            {
                _str.AppendFormat(text + SysHelper.NewLine, parameters);
            }
        }
        /// <summary>
        /// 增加当前缩进级别数量的缩进字符串
        /// </summary>
        public void AppendIndentString()
        {
            // The level is not bounded below; at zero or less this loop adds nothing.
            for (int i = 0; i < _indentLevel; i++)
            {
                _str.Append(_indentStr);
            }
        }
        /// <summary>
        /// 增加新空行
        /// </summary>
        public void AppendEmptyLine()
        {
            // An empty line still receives the current indentation before its line break.
            AppendNewLine(string.Empty);
        }
        /// <summary>
        /// 增加指定数量的空行
        /// </summary>
        /// <param name="lineCount"></param>
        public void AppendEmptyLine(int lineCount)
        {
            for (int i = 0; i < lineCount; i++)
            {
                AppendNewLine(string.Empty);
            }
        }
        /// <summary>
        /// 开始一个组，该方法先插入一行（输入开始组标识字符串），然后增加缩进级别
        /// </summary>
        /// <param name="startText">Start text.</param>
        public void BeginGroup(string startText)
        {
            // startText is written at the current level before the level rises, so the group body
            // is indented one step deeper. For example, BeginGroup("{") at level 0 puts "{" flush
            // left and the body at three spaces.
            AppendNewLine(startText);
            this._indentLevel += 1;//缩进级别+1
        }
        /// <summary>
        /// 结束当前组，缩进级别-1
        /// </summary>
        public void EndGroup()
        {
            this._indentLevel -= 1;
        }
        /// <summary>
        /// 结束当前组，缩进级别-1,用指定字符串结束.
        /// </summary>
        /// <param name="endText">End text.</param>
        public void EndGroup(string endText)
        {
            // The level drops before the line is written, so endText lines up with the matching
            // startText.
            this._indentLevel -= 1;//缩进级别先-1
            AppendNewLine(endText);
        }

        #region 常用代码
        /// <summary>
        /// 增加Region开始部分
        /// </summary>
        /// <param name="text"></param>
        public void AppendBeginRegion(string text)
        {
            AppendNewLine("#region {0}", text);
        }
        /// <summary>
        /// 增加Region结束部分
        /// </summary>
        public void AppendEndRegion()
        {
            AppendNewLine("#endregion");
        }
        public void AppendSummary(string text)
        {
            // An empty text writes no summary block at all.
            if (ValidationHelper.IsNullOrEmpty(text))
            {
                return;
            }
            AppendNewLine("/// <summary>");
            AppendNewLine("/// {0}", text);
            AppendNewLine("/// </summary>");
        }
        #endregion

        /// <summary>
        /// 清除StringBuilder的内容
        /// </summary>
        public void Clear()
        {
            // Only the text is cleared; the indent level stays where it was.
            Clear(_str);
        }
        /// <summary>
        /// 获取StringBuilder的长度
        /// </summary>
        public int Length
        {
            get { return _str.Length; }
        }
        /// <summary>
        /// 提高缩进的级别 每次缩进索引+1
        /// </summary>
        public void IncreaseIndent()
        {
            _indentLevel++;
        }
        /// <summary>
        /// 提高缩进的级别 每次缩进索引+step
        /// </summary>
        /// <param name="step"></param>
        public void IncreaseIndent(int step)
        {
            _indentLevel += step;
        }
        /// <summary>
        /// 降低缩进级别 每次缩进索引-1
        /// </summary>
        public void DecreaseIndent()
        {
            _indentLevel--;
        }
        /// <summary>
        /// 将StringBuilder文本写入指定的文件
        /// </summary>
        /// <param name="filePath"></param>
        public void SaveToFile(string filePath)
        {
            FileHelper.WriteText(filePath,_str.ToString());
        }
        /// <summary>
        /// 在StringBuilder末尾移除指定的字符串
        /// </summary>
        /// <param name="removeString">The remove string.</param>
        /// <returns></returns>
        public string RemoveEnd(string removeString)
        {
            // Changes the builder only when the content ends with removeString; the last
            // occurrence is then that suffix. "a,b," becomes "a,b", and the builder's new content
            // is returned.
            string str = _str.ToString();
            if (str.EndsWith(removeString))
            {
                int startChar = str.LastIndexOf(removeString);
                return _str.Remove(startChar, removeString.Length).ToString();
            }
            else
            {
                return str;
            }
        }
        /// <summary>
        /// 移除字符串中的最后一个逗号
        /// </summary>
        /// <returns></returns>
        public string RemoveLastComma()
        {
            return RemoveEnd(",");
        }
        /// <summary>
        /// 删除StringBuilder尾行
        /// </summary>
        public void RemoveEmptyLine()
        {
            // Removes the trailing line break and then one indent copy if the text now ends with
            // it. An empty line written at level 1 vanishes completely, while at level 2 three
            // spaces remain.
            RemoveEnd(SysHelper.NewLine);
            RemoveEnd(this._indentStr);
        }
        /// <summary>
        /// Replaces all occurrences of a specified Unicode character in the current string object,with the specified replacement characters.
        /// </summary>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        public void Replace(string oldValue, string newValue)
        {
            // StringBuilder.Replace edits and returns the same builder, so the assignment keeps
            // _str pointing at it.
            this._str = this._str.Replace(oldValue, newValue);
        }
        /// <summary>
        /// 获取客户端有效的脚本提示消息内容
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static string GetValidScriptMsg(string msg)
        {
            StringBuilder sb = new StringBuilder(msg);
            // Backslashes are doubled first so the backslashes added by the later replacements are
            // not doubled again. A newline ends up as the two characters backslash and n, and a
            // single quote as backslash and quote.
            sb.Replace("\\", "\\\\");//把反斜杠替换为两个反斜杠，因为脚本中的\转义后无法正确弹出消息框
            sb.Replace("\n", "\\n");//把回车符替换为\n
            sb.Replace("\t", "\\t");
            sb.Replace("\r", "\\r");
            sb.Replace("'", "\\'");//把单引号替换为\'
            return sb.ToString();
        }
        /// <summary>
        /// 过滤掉字符串结尾的逗号
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string RemoveLastComma(string text)
        {
            // Trims whitespace first and then every trailing comma, so "a,b,, " becomes "a,b". The
            // instance RemoveLastComma removes only one comma and no whitespace.
            text = text.Trim().TrimEnd(',');
            return text;
        }
        /// <summary>
        /// 过滤掉字符串结尾的逗号
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string RemoveLastComma(StringBuilder text)
        {
            string result = text.ToString().Trim().TrimEnd(',');
            return result;
        }
        /// <summary>
        /// 过滤掉字符串结尾的逗号
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string RemoveLastComma(StringHelper text)
        {
            // Reads the text through the ToString override, so it works on the wrapped builder's
            // content.
            string result = text.ToString().Trim().TrimEnd(',');
            return result;
        }
        /// <summary>
        /// 清空字符串
        /// </summary>
        /// <param name="text"></param>
        public static void Clear(StringBuilder text)
        {
            text.Remove(0, text.Length);
        }
        /// <summary>
        /// 获取字符串的最后一个字符
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string GetLastChar(string text)
        {
            if (ValidationHelper.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            // Returns the last character as a one-character string; null or empty input gives an
            // empty string.
            return text.Substring(text.Length - 1, 1);
        }
        /// <summary>
        /// 获取集合内容的逗号分隔字符串
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="array"></param>
        /// <returns></returns>
        public static string GetCommaString<T>(List<T> array)
        {
            return GetCommaString<T>(array, false);
        }
        /// <summary>
        /// 获取集合中的内容，并用逗号分隔字符串
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="array"></param>
        /// <param name="isAddQuotationMarks">是否为每个字符添加单引号</param>
        /// <returns></returns>
        public static string GetCommaString<T>(List<T> array, bool isAddQuotationMarks)
        {
            return GetCommaString<T>(isAddQuotationMarks, array.ToArray());
        }

        /// <summary>
        /// 获取数组内容的逗号分隔字符串
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="array"></param>
        /// <returns></returns>
        public static string GetCommaString<T>(params T[] array)
        {
            return GetCommaString<T>(false, array);
        }
        /// <summary>
        /// 获取数组中的内容，并用逗号分隔字符串
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="isAddQuotationMarks">是否为每个字符添加单引号</param>
        /// <param name="array"></param>
        /// <returns></returns>
        public static string GetCommaString<T>(bool isAddQuotationMarks, params T[] array)
        {
            // A null or empty array yields an empty string. Each item is formatted with a trailing
            // comma, and the last comma is removed, so (1, 2, 3) gives "1,2,3" and, with quotation
            // marks, "'1','2','3'".
            if (ValidationHelper.IsNullOrEmpty(array))
            {
                return string.Empty;
            }

            StringHelper str = new StringHelper();
            foreach (T item in array)
            {
                if (isAddQuotationMarks)
                {
                    str.Append("'{0}',", item);
                }
                else
                {
                    str.Append("{0},", item);
                }
            }

            return str.RemoveLastComma();
        }
        /// <summary>
        /// 获取表格中指定列的内容，并用逗号隔开
        /// </summary>
        /// <param name="table"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public static string GetCommaString(DataTable table, string columnName)
        {
            return GetCommaString(table, columnName, false);
        }


        /// <summary>
        /// 获取表格中指定列的内容，并用逗号隔开
        /// </summary>
        /// <param name="table"></param>
        /// <param name="columnName">列名</param>
        /// <param name="isAddQuotationMarks">是否用单引号把每个值包起来</param>
        /// <returns></returns>
        public static string GetCommaString(DataTable table, string columnName, bool isAddQuotationMarks)
        {
            // A missing table or column name gives an empty string. Each cell is converted with
            // ToString, so a DBNull cell adds an empty value, giving "a,,c".
            if (ValidationHelper.IsNullOrEmpty(table) || ValidationHelper.IsNullOrEmpty(columnName))
            {
                return string.Empty;
            }

            StringHelper str = new StringHelper();
            foreach (DataRow item in table.Rows)
            {
                if (isAddQuotationMarks)
                {
                    str.Append("'{0}',", item[columnName].ToString());
                }
                else
                {
                    str.Append("{0},", item[columnName].ToString());
                }
            }

            return str.RemoveLastComma();
        }
        /// <summary>
        /// 获取Feed官方下唯一的一个消息标识
        /// 使用一个日期字符串，再随机一个较大的数字（Datetime+随机数）
        /// </summary>
        public static string DateTimeRandomString
        {
            get
            {
                // Produces "yyyy-MM-dd-HH-mm-ss" followed by "-" and the number from
                // RandomHelper.GetRandomInt(1, 9999999).
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("{0}", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss").Replace(" ", "-").Replace(":", "-"));
                sb.AppendFormat("-{0}", new RandomHelper().GetRandomInt(1, 9999999));
                return sb.ToString();
            }
        }
        /// <summary>
        /// 按照现在的时间生成一个数字字符串。
        /// 例如：8/31/2007 10:19:54 AM--->83120071019540
        /// </summary>
        /// <returns></returns>
        public static string GetNumberByNowDate()
        {
            // The "g" pattern comes from the current culture, and only '-', ':' and spaces are
            // removed, so the result's shape depends on that culture's separators.
            return System.DateTime.Now.ToString("g").Replace("-", "").Replace(":", "").Replace(" ", "");
        }
        /// <summary>
        /// 生成一个GUID的MD5(16位)值，长度为16(或16的倍数)
        /// </summary>
        /// <returns></returns>
        public static string GenerateCodeBy16()
        {
            // Hashes the text of a new GUID with EncryptHelper.MD5By16 and lowercases the result.
            return EncryptHelper.MD5By16(SysHelper.NewGUID.ToString()).ToLower();
        }
        /// <summary>
        /// 使字符串第一个字母大写
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string FirstCharUpper(string text)
        {
            // Changes only the first character and keeps the rest as it is; the text must have at
            // least one character for Substring(0, 1).
            return text.Substring(0, 1).ToUpper() + text.Substring(1, text.Length - 1);
        }
        /// <summary>
        /// 使字符串第一个字母小写
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string FirstCharLower(string text)
        {
            return text.Substring(0, 1).ToLower() + text.Substring(1, text.Length - 1);
        }
        /// <summary>
        /// 返回百分比
        /// </summary>
        /// <param name="percent"></param>
        /// <returns></returns>
        public static string GetPercentage(int percent)
        {
            return percent.ToString() + "%";
        }
        /// <summary>
        /// 得到正则匹配字符串
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string GetPattern(string text)
        {
            // The text is inserted without escaping, so any regex metacharacters in it keep their
            // meaning between the anchors.
            return "^" + text + "$";
        }
        /// <summary>
        /// 分解url
        /// </summary>
        /// <param name="url"></param>
        /// <param name="hostUrl"></param>
        /// <param name="queryString"></param>
        public static void DecomposeUrl(string url, out string hostUrl, out string queryString)
        {
            // Splits at the first '?': "a.aspx?id=1&x=2" gives host "a.aspx" and query "id=1&x=2".
            // Without '?', the query is empty.
            if (url.IndexOf("?") != -1)
            {
                hostUrl = url.Substring(0, url.IndexOf('?'));
                queryString = url.Substring(url.IndexOf('?') + 1);
            }
            else
            {
                hostUrl = url;
                queryString = string.Empty;
            }
        }
        /// <summary>
        /// 得到路径
        /// </summary>
        /// <param name="directoryPath"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string GetFilePath(string directoryPath, string fileName)
        {
            // Trailing separators on the directory and leading ones on the file name are trimmed,
            // then the two are joined with one backslash, so "C:\data\" and "/a.txt" give
            // "C:\data\a.txt".
            directoryPath = directoryPath.EndsWith("/") ? directoryPath.TrimEnd('/') : directoryPath;
            directoryPath = directoryPath.EndsWith("\\") ? directoryPath.TrimEnd('\\') : directoryPath;

            fileName = fileName.StartsWith("/") ? fileName.TrimStart('/') : fileName;
            fileName = fileName.StartsWith("\\") ? fileName.TrimStart('\\') : fileName;



            return directoryPath + "\\" + fileName;
        }
        /// <summary>
        /// 一般是用来把"~/Admin/add.aspx"转换为"/Admin/add.aspx"
        /// </summary>
        /// <param name="relativePath"></param>
        /// <returns></returns>
        public static string RemovePiaoChar(string relativePath)
        {
            // "~/Admin/add.aspx" loses only the tilde and becomes "/Admin/add.aspx".
            // "Admin/add.aspx" gets a leading "/", and "~Admin" becomes "Admin" with no slash
            // added.
            if (relativePath.StartsWith("~"))
            {
                return relativePath.Substring(1, relativePath.Length - 1);
            }
            if (relativePath.StartsWith("/") || relativePath.StartsWith("\\"))
            {
                return relativePath;
            }
            return "/" + relativePath;
        }

        #region 处理感应域专用函数


        /// <summary>
        /// 分解多行数据为数组.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns></returns>
        public static string[] ResolveMultiLineText(string text)
        {
            List<string> arrResult = new List<string>();
            string split = "\r\n";
            // Split treats '\r' and '\n' as separate separators, so each "\r\n" leaves an empty
            // piece, which the check below drops; "a\r\nb" gives ["a", "b"].
            foreach (string item in text.Trim().Split(split.ToCharArray()))
            {
                if (!ValidationHelper.IsNullOrEmpty(item))
                {
                    arrResult.Add(item);
                }
            }
            return arrResult.ToArray();
        }
        /// <summary>
        /// 解析汉语拼音（全部）
        /// </summary>
        /// <param name="chineseText"></param>
        public static string ResolvePinYin(string chineseText)
        {
            if (ValidationHelper.IsNullOrEmpty(chineseText))
            {
                return string.Empty;
            }

            StringHelper pinyin = new StringHelper();

            //将字符串分解为字符
            string text = chineseText;
            // Each character is resolved on its own, and the whole result is lowercased at the
            // end, so "ab1" comes back as "ab1".
            for (int i = 0; i < text.Length; i++)
            {
                char txtchar = text[i];
                pinyin.Append("{0}", ResolvePinYin(txtchar));
            }

            return pinyin.ToString().ToLower();
        }
        /// <summary>
        /// 解析中文拼音(单字)
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private static string ResolvePinYin(char text)
        {
            //1）先根据unicode编码的字符集范围来获取对应的拼音首字母
            byte[] array = new byte[2];
            // The character is encoded with Encoding.Default; a first byte of 127 or less is
            // treated as a single-byte character and returned unchanged.
            array = System.Text.Encoding.Default.GetBytes(text.ToString());
            //非汉字直接返回原字符
            if (array[0] <= 127)
            {
                return text.ToString();
            }

            // The first two bytes are combined as first * 256 + second; bytes 200 and 10 give
            // 51210, which falls in the range that returns "Q". When the table finds nothing, the
            // lookup file is tried next.
            string result = ResolvePinYinByCode(((ushort)(array[0] * 256 + array[1])), text.ToString());
            if (!ValidationHelper.IsNullOrEmpty(result))
            {
                return result;
            }
            //2）如果不在汉字处理范围之内,从拼音文件中查找
            return ResolvePinYinByFile(text.ToString());
        }
        /// <summary>
        /// 解析中文拼音(单字)
        /// </summary>
        /// <param name="unicode"></param>
        /// <param name="text"></param>
        /// <returns></returns>
        private static string ResolvePinYinByCode(ushort unicode, string text)
        {
            // Ranges are tested in order and the first match wins. The value 45464 is excluded
            // from the "B" range, and values in the gaps (such as 53641 to 53688) or outside all
            // ranges return an empty string. The table holds no range for I, U or V.
            if (unicode >= 45217 && unicode <= 45252)
            {
                return "A";
            }
            else if (unicode >= 45253 && unicode <= 45760 && unicode != 45464)
            {
                return "B";
            }
            else if (unicode >= 45761 && unicode <= 46317)
            {
                return "C";
            }
            else if (unicode >= 46318 && unicode <= 46825)
            {
                return "D";
            }
            else if (unicode >= 46826 && unicode <= 47009)
            {
                return "E";
            }
            else if (unicode >= 47010 && unicode <= 47296)
            {
                return "F";
            }
            else if (unicode >= 47297 && unicode <= 47613)
            {
                return "G";
            }
            else if (unicode >= 47614 && unicode <= 48118)
            {
                return "H";
            }
            else if (unicode >= 48119 && unicode <= 49061)
            {
                return "J";
            }
            else if (unicode >= 49062 && unicode <= 49323)
            {
                return "K";
            }
            else if (unicode >= 49324 && unicode <= 49895)
            {
                return "L";
            }
            else if (unicode >= 49896 && unicode <= 50370)
            {
                return "M";
            }
            else if (unicode >= 50371 && unicode <= 50613)
            {
                return "N";
            }
            else if (unicode >= 50614 && unicode <= 50621)
            {
                return "O";
            }
            else if (unicode >= 50622 && unicode <= 50905)
            {
                return "P";
            }
            else if (unicode >= 50906 && unicode <= 51386)
            {
                return "Q";
            }
            else if (unicode >= 51387 && unicode <= 51445)
            {
                return "R";
            }
            else if (unicode >= 51446 && unicode <= 52217)
            {
                return "S";
            }
            else if (unicode >= 52218 && unicode <= 52697)
            {
                return "T";
            }
            else if (unicode >= 52698 && unicode <= 52979)
            {
                return "W";
            }
            else if (unicode >= 52980 && unicode <= 53640)
            {
                return "X";
            }
            else if (unicode >= 53689 && unicode <= 54480)
            {
                return "Y";
            }
            else if (unicode >= 54481 && unicode <= 55289)
            {
                return "Z";
            }
            return string.Empty;
        }
        /// <summary>
        /// 解析中文拼音
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private static string ResolvePinYinByFile(string text)
        {
            // The whole file at BaseInfo.PinYinFilePath is read as gb2312 on every call. The
            // result is the single character that follows the first occurrence of text in that
            // file, or an empty string when text is not found.
            string str = FileHelper.FileToString(BaseInfo.PinYinFilePath, Encoding.GetEncoding("gb2312"));
            int charpos = str.IndexOf(text);
            if (charpos < 0)
            {
                return string.Empty;
            }
            return str.Substring(charpos + 1, 1);
        }
        /// <summary>
        /// 繁体中文转换为简体中文
        /// </summary>
        /// <param name="txt"></param>
        /// <returns></returns>
        public static string ConvertToSimplifiedChinese(string txt)
        {
            // Uses Visual Basic StrConv with locale id 0; ConvertToTraditionalChinese below does
            // the reverse conversion the same way.
            return Microsoft.VisualBasic.Strings.StrConv(txt, Microsoft.VisualBasic.VbStrConv.SimplifiedChinese, 0);
        }
        /// <summary>
        /// 简体中文转换为繁体中文
        /// </summary>
        /// <param name="txt"></param>
        /// <returns></returns>
        public static string ConvertToTraditionalChinese(string txt)
        {
            return Microsoft.VisualBasic.Strings.StrConv(txt, Microsoft.VisualBasic.VbStrConv.TraditionalChinese, 0);
        }
        /// <summary>
        /// 过滤html标记
        /// </summary>
        /// <param name="html"></param>
        /// <returns></returns>
        public static string FilterHTMLTag(string html)
        {
            /* 去除以下无关标记： 样式/脚本/注释/指定标记/空格 */
            if (ValidationHelper.IsNullOrEmpty(html))
            {
                return string.Empty;
            }
            // Named entities are decoded before tags are stripped; &nbsp; is removed, not replaced
            // by a space.
            html = html.Replace("&nbsp;", "").Replace("&mdash;", "—").Replace("&ldquo;", "“").Replace("&rdquo;", "”").Replace("&quot;", "\"").Replace("&middot;", "·").Replace("&hellip;", "...").Replace("&lsquo;", "‘").Replace("&rsquo;", "’");

            // Script blocks are removed before the general tag pattern runs, so their contents go
            // as well as the tags.
            html = RegexHelper.Replace(html, "<script[^>]*?>.*?</script>", "");
            // Any remaining "<...>" sequence is removed, whatever its name.
            html = RegexHelper.Replace(html, "<(.[^>]*)>", "");
            // A line break together with the whitespace that follows it is removed.
            html = RegexHelper.Replace(html, "([\\r\\n])[\\s]+", "");
            html = RegexHelper.Replace(html, "-->", "");
            html = RegexHelper.Replace(html, "<!--.*", "");

            // Listed entities are decoded by name or number. Any other numeric entity, such as
            // "&#8212;", is then deleted entirely by the last pattern.
            html = RegexHelper.Replace(html, "&(quot|#34);", "\"");
            html = RegexHelper.Replace(html, "&(amp|#38);", "&");
            html = RegexHelper.Replace(html, "&(lt|#60);", "<");
            html = RegexHelper.Replace(html, "&(gt|#62);", ">");
            html = RegexHelper.Replace(html, "&(iexcl|#161);", "¡");
            html = RegexHelper.Replace(html, "&(cent|#162);", "¢");
            html = RegexHelper.Replace(html, "&(pound|#163);", "£");
            html = RegexHelper.Replace(html, "&(copy|#169);", "©");
            html = RegexHelper.Replace(html, "&#(\\d+);", "");

            // Stray angle brackets are removed, including any just produced by decoding &lt; and
            // &gt;.
            html = RegexHelper.Replace(html, "<", "");
            html = RegexHelper.Replace(html, ">", "");
            // Removes "\r\n" pairs that remain, joining the lines.
            html = RegexHelper.Replace(html, "\\r\\n", "");

            return html;
        }
        /// <summary>
        /// 获取搜索的内容说明
        /// </summary>
        /// <param name="content"></param>
        /// <param name="keyword"></param>
        /// <returns></returns>
        public static string GetSearchDescription(string content, string keyword)
        {
            content = FilterHTMLTag(content);

            // Text shorter than 200 characters after stripping is returned whole, without any
            // keyword matching.
            if (content.Length < 200)
            {
                return content;
            }

            // Quotes and angle brackets are dropped, and runs of whitespace become "|", so "foo
            // bar" splits into ["foo", "bar"].
            keyword = keyword.Trim().Replace("'", "").Replace("\"", "").Replace("<", "").Replace(">", "");
            keyword = RegexHelper.Replace(keyword, @"(\s)+", "|");
            string[] arrWord = keyword.Split('|');

            string result = string.Empty;
            if (arrWord.Length == 1)//只要一个关键词
            {
                // A single keyword yields up to three snippets, each followed by " ... ".
                result = GetDescriptionBy1Word(content, arrWord[0], 3);
            }
            else//关键词不止一个
            {
                result = GetDescriptionBy2Word(content, keyword, arrWord);
            }
            // The result is capped at 200 characters plus " ...". When nothing matched, it is an
            // empty string.
            if (result.Length > 200)
            {
                result = result.Substring(0, 200) + " ...";
            }
            return result;
        }
        /// <summary>
        /// 通过一个关键词
        /// </summary>
        /// <param name="content"></param>
        /// <param name="keyword"></param>
        /// <param name="matchNumber"></param>
        /// <returns></returns>
        private static string GetDescriptionBy1Word(string content, string keyword, int matchNumber)
        {
            StringHelper result = new StringHelper();
            // A snippet is up to 15 characters before the keyword that contain no comma or period
            // (ASCII or full-width) and no closing quote, then the keyword taken literally, then
            // up to 30 more characters. In "Price, new foo item here", the keyword "foo" matches "
            // new foo item here".
            Regex strandreg = new Regex("[^,.，。”]{0,15}" + Regex.Escape(keyword) + ".{0,30}");
            Match mat = strandreg.Match(content, 0);
            if (!mat.Success)
            {
                return string.Empty;
            }
            result.Append("{0} ... ", mat.Value);
            // Continues from the previous match and stops early when no further match exists.
            for (int i = 0; i < (matchNumber - 1); i++)
            {
                mat = mat.NextMatch();
                if (!mat.Success)
                {
                    return result.ToString();
                }
                result.Append("{0} ... ", mat.Value);
            }
            return result.ToString();
        }
        /// <summary>
        /// 通过两个及两个以上关键词获取
        /// </summary>
        /// <param name="content"></param>
        /// <param name="keyword"></param>
        /// <param name="words"></param>
        /// <returns></returns>
        private static string GetDescriptionBy2Word(string content, string keyword, string[] words)
        {
            StringHelper result = new StringHelper();

            string[] escapedWords = new string[words.Length];
            for (int i = 0; i < words.Length; i++)
            {
                escapedWords[i] = Regex.Escape(words[i]);
            }
            // Words are escaped and joined into one alternation, so each word is matched
            // literally.
            string alternation = string.Join("|", escapedWords);

            StringHelper reg = new StringHelper();
            reg.Append("[^,.，。”]{0,15}");
            // The alternation appears once per word, with gaps of up to 100 characters between
            // them. For two words this matches any two occurrences of either word in any order,
            // including the same word twice, followed by up to 25 characters.
            for (int i = 0; i < words.Length; i++)
            {
                if (i == (words.Length - 1))
                {
                    reg.Append("({0})", alternation);
                }
                else
                {
                    reg.Append("({0})", alternation);
                    reg.Append(".{0,100}");
                }
            }
            reg.Append(".{0,25}");
            Regex strandreg = new Regex(reg.ToString());

            Match mat = strandreg.Match(content, 0);
            if (mat.Success)
            {
                result.Append(mat.Value + " ...");
                return result.ToString();
            }
            // If no combined match exists, up to two single-word snippets per word are
            // concatenated instead.
            foreach (string item in words)
            {
                result.Append(GetDescriptionBy1Word(content, item, 2));
            }
            return result.ToString();
        }
        /// <summary>
        /// 组合baseURL和path，形成一个绝对地址
        /// </summary>
        /// <param name="baseURL"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string JoinURL(string baseURL, string path)
        {
            baseURL = baseURL.EndsWith("/") ? baseURL.TrimEnd('/') : baseURL;
            baseURL = baseURL.EndsWith("\\") ? baseURL.TrimEnd('\\') : baseURL;
            path = path.StartsWith("/") ? path.TrimStart('/') : path;
            path = path.StartsWith("\\") ? path.TrimStart('\\') : path;

            return string.Concat(baseURL, "/", path).Replace(@"\", @"/").ToLower();
        }
        #endregion

        #region 重写系统方法

        /// <summary>
        /// 把 StringBuilder 中的字符串作为字符串返回
        /// </summary>
        /// <returns> 表示当前 StringBuilder 对象的字符串。此字符串与 StringBuilder 对象的值相同。</returns>
        /// <filterpriority>2</filterpriority>
        public override string ToString()
        {
            return this._str.ToString();
        }
        #endregion

        #region 生成及验证消息签名

        /// <summary>
        /// 生成参数字符串的签名
        /// </summary>
        /// <param name="msg">被签名的报文</param>
        /// <param name="secret">密钥</param>
        /// <returns></returns>
        public static string GenerateSign(string msg, string secret)
        {
            // The signature is whatever EncryptHelper.HMAC32 returns for the message and secret.
            string cs = EncryptHelper.HMAC32(msg, secret);
            return cs;
        }
        /// <summary>
        /// 验证消息的来源是否正确
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="secret"></param>
        /// <param name="sign"></param>
        /// <returns></returns>
        public static bool ValidateSign(string msg, string secret, string sign)
        {
            // Recomputes the signature and compares it with ordinal string equality, so a
            // difference in letter case fails validation.
            string cs = EncryptHelper.HMAC32(msg, secret);
            if (cs != sign)
            {
                return false;
            }
            return true;
        }


        #endregion
        /// <summary>
        /// 去除如Str中有尾字符
        /// </summary>
        /// <param name="Input">输入的字符串</param>
        /// <param name="flg">要去除的尾字符</param>
        /// <returns></returns>
        public static string LostStr(string Input, string flg)
        {
            // Null or empty input comes back unchanged. Only the last single character is compared
            // with flg, so ("a,b,", ",") gives "a,b", while a flg of two or more characters never
            // matches.
            if(string.IsNullOrEmpty(Input)||Input=="")
            {
                return Input;
            }
            if (Input.Substring(Input.Length - 1, 1) == flg)//以 flg结尾 判断后要去掉 flg 否则直接返回 Input
            {
                return Input.Substring(0, Input.Length - 1);
            }
            return Input;
        }
    }
}
