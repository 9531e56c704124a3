using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.Business.Sync.Utils
{
    /// <summary>
    /// 表值参数(SQL Server)：把一组值作为表参数 @RaldalinTableParam 传给查询，
    /// SQL 中以 "select ecId from @RaldalinTableParam" 或 join 使用。
    /// </summary>
    public static class RaldalinTableParamHelper
    {
        /// <summary>
        /// 表类型名
        /// </summary>
        public const string tableTypeName = "RaldalinTableParamType";
        public const string defaultParamName = "RaldalinTableParam";
        public const string defaultParamNamePrefix = "@" + defaultParamName;
        public const string defaultParamFieldName = "ecId";

        public static string getDefaultInSql()
        {
            // Always uses the default column and parameter names, so a table added with another
            // fieldName or paramName needs its own SQL.
            return "select " + defaultParamFieldName + " from " + defaultParamNamePrefix;
        }

        public static void addRaldalinParamTable(this IDataBase db, IEnumerable<string> values, string fieldName = defaultParamFieldName, string paramName = defaultParamName)
        {
            DataTable table = new DataTable();
            table.Columns.Add(fieldName, typeof(string));
            // Duplicates are dropped, so each value is one row; null values give an empty table,
            // which is still passed as the parameter.
            foreach (var value in (values ?? Enumerable.Empty<string>()).Distinct())
            {
                table.Rows.Add(value);
            }
            // SQL Server needs a user-defined table type with this name whose columns match the
            // DataTable.
            db.AddInParam(paramName, SqlDbType.Structured, tableTypeName, table);
        }

        /// <summary>
        /// fieldMapping: 对象属性名 -> 表参数列名
        /// </summary>
        public static void addRaldalinParamTable<T>(this IDataBase db, IEnumerable<T> items, Dictionary<string, string> fieldMapping, string paramName = defaultParamName)
        {
            DataTable table = new DataTable();
            // A key with no matching public property gives null here, and its column is filled
            // with null for every item.
            var props = fieldMapping.Keys.Select(k => typeof(T).GetProperty(k)).ToList();
            // Keys and Values of one Dictionary enumerate in the same order, so the columns line
            // up with props; unlike the other overload, rows are not de-duplicated.
            foreach (var column in fieldMapping.Values)
            {
                table.Columns.Add(column, typeof(string));
            }
            foreach (var item in items ?? Enumerable.Empty<T>())
            {
                table.Rows.Add(props.Select(p => p == null ? null : p.GetValue(item, null)?.ToString()).ToArray<object>());
            }
            db.AddInParam(paramName, SqlDbType.Structured, tableTypeName, table);
        }
    }
}
