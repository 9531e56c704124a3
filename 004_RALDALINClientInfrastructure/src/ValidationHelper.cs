using System;
using System.Collections;
using System.Text;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Infrastructure
{
    /// <summary>
    /// 验证辅助类
    /// </summary>
    public static class ValidationHelper
    {
        /// <summary>
        /// 判断对象是否为空：null、DBNull、空字符串、没有内容的 StringHelper 或 StringBuilder、
        /// 没有元素的数组或集合。其他对象（如 DataTable、XmlNode）只要不为 null 就不为空。
        /// </summary>
        /// <param name="value">要判断的对象</param>
        public static bool IsNullOrEmpty(object value)
        {
            if (value == null || value == DBNull.Value)
                return true;

            if (value is string)
                return ((string)value).Length == 0;

            if (value is StringHelper || value is StringBuilder)
                return value.ToString().Length == 0;

            // Covers arrays, lists and dictionaries. A type that implements only ICollection<T>,
            // such as HashSet<T>, returns false even when empty.
            if (value is ICollection)
                return ((ICollection)value).Count == 0;

            return false;
        }

        /// <summary>
        /// 过滤无效输入：含SQL关键字时无效；有效时把单引号转义为两个单引号
        /// </summary>
        /// <param name="value">输入的值</param>
        public static bool IsValidInput(ref string value)
        {
            // For null or empty input, value is left unchanged.
            if (IsNullOrEmpty(value))
                return false;

            if (ObjectExtensions.HasSqlKeywords(value))
                return false;

            // Quotes are doubled only after the keyword check passes. For example, it's becomes
            // it''s.
            value = value.Replace("'", "''");
            return true;
        }
    }
}
