using System.Collections.Generic;
using System.Data;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Infrastructure.Extends
{
    /// <summary>
    /// DataTable 和字符串的扩展方法
    /// </summary>
    public static class DataTableExtends
    {
        /// <summary>
        /// 按 DataTable.Select 的筛选表达式取出匹配的行，放进一个结构相同的新表。
        /// 表为 null 或没有匹配的行时返回 null。
        /// </summary>
        /// <param name="dt">源表</param>
        /// <param name="filter">筛选表达式，如 "ptypeid='00001'"</param>
        public static DataTable FilterDataTable(this DataTable dt, string filter)
        {
            if (dt == null)
                return null;

            DataRow[] rows = dt.Select(filter);
            if (rows.Length == 0)
                return null;

            DataTable result = dt.Clone();
            foreach (DataRow row in rows)
            {
                result.ImportRow(row);
            }
            return result;
        }

        /// <summary>
        /// DataTable转为实体列表（同 ToEntitiyList）
        /// </summary>
        /// <param name="dt">源表</param>
        /// <param name="isFromDescription">按属性的 Description（大写）而不是属性名对应列</param>
        public static List<T> ToList<T>(this DataTable dt, bool isFromDescription = false) where T : class, new()
        {
            return dt.ToEntitiyList<T>(isFromDescription);
        }

        /// <summary>
        /// 字符串的MD5（同 SignHelper.GetMD5）
        /// </summary>
        public static string GetMD5(this string text)
        {
            return SignHelper.GetMD5(text);
        }

        /// <summary>
        /// null 转为空字符串
        /// </summary>
        public static string GetNullToStr(this string text)
        {
            return text ?? string.Empty;
        }
    }
}
