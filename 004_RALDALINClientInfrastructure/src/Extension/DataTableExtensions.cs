/*
 * Maps DataTable and DataRow contents onto objects by reflection, and into lists, dictionaries and
 * JSON. There are two mapping families. The callback family matches public properties to columns
 * by property name and can hand reference-type properties to a DataTableColumnCallback. The bool
 * family (isFromDescription, isSplit) can match by DescriptionAttribute text and routes each
 * property through setValue or setValueS. Passing null as the second argument selects the callback
 * family, because null cannot convert to bool. Both families try conversions in the same order:
 * Nullable underlying type, then enum parsing, then Convert.ChangeType.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Newtonsoft.Json;
using System.Linq;
using System.Reflection;
using RALDALIN.Client.Infrastructure.DataBase.Result;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Infrastructure.Extension
{
    public static class DataTableExtensions
    {
        /// <summary>
        /// 指定 DataTable 转换为实体对象，默认取第一行
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dtSource"></param>
        /// <returns></returns>
        public static T ToEntity<T>(this DataTable dtSource) where T : class ,new()
        {
            // A null or empty table gives null rather than an empty object. Only the first row is
            // mapped and any further rows are ignored.
            if (dtSource == null || dtSource.Rows.Count == 0)
                return null;

            // With one argument this binds to ToEntity<T>(DataRow), which forwards a null
            // callback.
            return ToEntity<T>(dtSource.Rows[0]);
        }

		/// <summary>
		/// 指定 DataTable 转换为实体对象，默认取第一行
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="dtSource"></param>
		/// <returns></returns>
		public static T ToEntity<T>(this DataTable dtSource, DataTableColumnCallback call) where T : class, new()
		{
			if (dtSource == null || dtSource.Rows.Count == 0)
				return null;

			return ToEntity<T>(dtSource.Rows[0], call);
		}

        /// <summary>
        /// 指定数据集转换为实体对象数集
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="drSources"></param>
        /// <returns></returns>
        public static List<T> ToEntityList<T>(this DataRow[] drSources) where T : class ,new()
        {
            List<T> list = new List<T>();

            if (drSources == null || drSources.Length == 0)
                return list;

            // Each row maps on its own; a null element in the array adds a null entry, since
            // ToEntity returns null for a null row.
            foreach (DataRow row in drSources)
                list.Add(ToEntity<T>(row));

            return list;
        }

        /// <summary>
        /// 指定 DataRow 转换为实体对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="drSource"></param>
        /// <returns></returns>
        public static T ToEntity<T>(this DataRow drSource) where T : class ,new()
        {
            // Null here is typed as the callback, so this reaches the callback overload and not
            // the bool overload.
            return ToEntity<T>(drSource, null);
        }

        /// <summary>
        /// 指定 DataRow 转换为实体对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="drSource"></param>
        /// <returns></returns>
        public static T ToEntity<T>(this DataRow drSource, DataTableColumnCallback call) where T : class, new()
        {
            if (drSource == null)
                return null;

            // Properties with no matching column, a DBNull value or no setter at all keep whatever
            // the T constructor assigned.
            T result = new T();
            PropertyInfo[] pis = result.GetType().GetProperties();
            foreach (PropertyInfo pi in pis)
            {
                // GetSetMethod(true) also returns private setters, so properties with a private
                // set accessor are filled too.
                if (drSource.Table.Columns.Contains(pi.Name) == true && drSource[pi.Name] != DBNull.Value && pi.GetSetMethod(true) != null)
                {
                    // Only non-string reference-type properties go to the callback. It receives
                    // the column name and the value's ToString text and returns the object to
                    // assign; value types and strings always use the conversions below.
                    if (null != call && !pi.PropertyType.IsValueType && pi.PropertyType != typeof(String))
                    {
                        pi.SetValue(result, call(pi.Name, drSource[pi.Name].ToString()), null);
                    }
                    else
                    {
                        // For Nullable<X> the value is converted to X, e.g. an int column into an
                        // int? property. Enum nullables are parsed from the value's text, so both
                        // a member name and a numeric string work.
                        Type type = Nullable.GetUnderlyingType(pi.PropertyType);
                        if (type != null)
                        {
                            pi.SetValue(result, type.IsEnum ? Enum.Parse(type, drSource[pi.Name].ToString()) : Convert.ChangeType(drSource[pi.Name], type), null);
                        }
                        else if (pi.PropertyType == typeof(string))
                        {
                            pi.SetValue(result, drSource[pi.Name].ToString(), null);
                        }
                        else if (typeof(System.Enum).IsAssignableFrom(pi.PropertyType))
                        {
                            pi.SetValue(result, Enum.Parse(pi.PropertyType, drSource[pi.Name].ToString()), null);
                        }
                        else
                        {
                            // Convert.ChangeType throws if the value cannot become the property
                            // type, e.g. a Guid column into an int property, and the exception
                            // ends the whole mapping.
                            pi.SetValue(result, Convert.ChangeType(drSource[pi.Name], pi.PropertyType), null);
                        }
                    }
                }
            }
            return result;
        }

		/// <summary>
		/// 指定数据集转换为实体对象数集
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="dtSource"></param>
		/// <returns></returns>
		public static List<T> ToEntitiyList<T>(this DataTable dtSource, DataTableColumnCallback call) where T : class, new()
		{
			// Returns an empty list, never null, for a null or row-less table.
			List<T> list = new List<T>();

			if (dtSource != null && dtSource.Rows.Count > 0)
			{
				foreach (DataRow row in dtSource.Rows)
					list.Add(ToEntity<T>(row, call));
			}

			return list;
		}

        /// <summary>
        /// 指定数据集转换为实体对象数集
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dtSource"></param>
        /// <returns></returns>
        public static List<T> ToEntitiyList<T>(this DataTable dtSource) where T : class ,new()
        {
            // Null binds to the callback overload. A call with only the table also lands here
            // rather than on the bool overload, because the overload without optional parameters
            // is preferred.
            return ToEntitiyList<T>(dtSource, null);
        }

        /// <summary>
        /// 指定数据集转换为实体对象数集
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dtSource"></param>
        /// <returns></returns>
        public static List<T> ToEntitiyListForPgSql<T>(this DataTable dtSource, out int totalCount) where T : class, new()
        {
            // Reads rows with a data_json column: every row but the last holds one T as JSON, and
            // the last row's data_json holds the total count. Example: 3 rows give 2 entities and
            // totalCount from row 3; a single row gives totalCount and an empty list.
            totalCount = 0;
            var lt = ToEntitiyList<PGSqlResultModel>(dtSource, null);
            if (lt != null && lt.Count > 0)
            {
                // Both branches read the last row, since with one row lt[0] is the last one.
                if (lt.Count == 1)
                {
                    totalCount = lt[0].data_json.ToInt32IfNullOrEmpty();
                }
                else
                {
                    totalCount = lt.LastOrDefault().data_json.ToInt32IfNullOrEmpty();
                }
                // Dropping the count row before deserializing keeps it out of the entity list.
                lt.RemoveAt(lt.Count - 1);
            }
            return lt.Select(i => i.data_json.ParseFormJsonNullIgnore<T>()).ToList();
        }

        /// <summary>
        /// DataTable转为List
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="tb"></param>
        /// <param name="isFromDescription"></param>
        /// <returns></returns>
        public static List<T> ToEntitiyList<T>(this DataTable tb, bool isFromDescription = false, bool isSplit = false) where T : class, new()
        {
            List<T> result = new List<T>();

            if (tb == null || tb.Rows.Count <= 0)
                return result;

            foreach (DataRow drSource in tb.Rows)
            {
                // Binds to the bool ToEntity overload, so isFromDescription and isSplit reach each
                // row.
                result.Add(ToEntity<T>(drSource, isFromDescription, isSplit));
            }

            return result;
        }

        /// <summary>
        /// DataRow转为实体泛型
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="drSource"></param>
        /// <param name="isFromDescription"></param>
        /// <returns></returns>
        public static T ToEntity<T>(this DataRow drSource, bool isFromDescription = false, bool isSplit = false) where T : class, new()
        {
            T result = new T();
            PropertyInfo[] pis = result.GetType().GetProperties();
            foreach (PropertyInfo pi in pis)
            {
                // By default the column is looked up by property name. With isFromDescription the
                // first DescriptionAttribute's text, upper-cased, replaces it; properties without
                // that attribute keep their name.
                string comparePiName = pi.Name;
                if (isFromDescription)
                {
                    object[] dattrs = pi.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
                    if (dattrs != null && dattrs.Length > 0)
                    {
                        comparePiName = ((System.ComponentModel.DescriptionAttribute)dattrs[0]).Description.ToUpper();
                    }
                }

                // With isSplit the name is treated as a comma-separated list, so a Description of
                // "code,usercode" tries the columns CODE and USERCODE.
                if (!isSplit)
                    setValue(drSource, result, pi, comparePiName);
                else
                    setValueS(drSource, result, pi, comparePiName);
            }
            return result;

        }

        /// <summary>
        /// DataRow转为实体泛型
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="drSource"></param>
        /// <param name="pi"></param>
        /// <param name="comparePiName"></param>
        /// <returns></returns>
        private static void setValueS<T>(DataRow drSource, T result, PropertyInfo pi, string comparePiName) where T : class, new()
        {
            // Pieces are not trimmed, so "A, B" looks for " B". Every listed column that exists
            // and is not DBNull is assigned in turn, so the last matching one wins.
            var splitNames = comparePiName.Split(',').ToList();
            foreach (var compareName in splitNames)
            {
                setValue<T>(drSource, result, pi, compareName);
            }
        }


        /// <summary>
        /// DataRow转为实体泛型
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="drSource"></param>
        /// <param name="pi"></param>
        /// <param name="comparePiName"></param>
        /// <returns></returns>
        private static void setValue<T>(DataRow drSource, T result, PropertyInfo pi, string comparePiName) where T : class, new()
        {
            // Missing columns and DBNull values leave the property untouched, so with several
            // split names an absent column does not clear an earlier hit.
            if (!drSource.Table.Columns.Contains(comparePiName))
                return;
            if (drSource[comparePiName] != DBNull.Value)
            {
                // Uses the same conversion order as the callback family, except that strings go
                // through Convert.ChangeType rather than ToString.
                Type type = Nullable.GetUnderlyingType(pi.PropertyType);
                if (type != null)
                {
                    pi.SetValue(result, type.IsEnum ? Enum.Parse(type, drSource[comparePiName].ToString()) : Convert.ChangeType(drSource[comparePiName], type), null);
                }
                else if (typeof(System.Enum).IsAssignableFrom(pi.PropertyType))
                {
                    pi.SetValue(result, Enum.Parse(pi.PropertyType, drSource[comparePiName].ToString()), null);
                }
                else
                {
                    pi.SetValue(result, Convert.ChangeType(drSource[comparePiName], pi.PropertyType), null);
                }
            }

        }
        /// <summary>
        /// DataTable取出指定列
        /// </summary>
        /// <param name="dtSource"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public static List<string> ToStringList(this DataTable dtSource, string columnName, bool removeEmpty = false)
        {
            List<string> userList = new List<string>();
            if (dtSource == null || dtSource.Rows == null)
                return userList;
            foreach (DataRow row in dtSource.Rows)
            {
                // row[columnName] throws when the table has no such column. Each cell goes through
                // StringExtension.ToString before the empty check.
                string str = StringExtension.ToString(row[columnName], "", "", 0);
                // Without removeEmpty every row yields an entry, so the list keeps the table's row
                // order and count.
                if (!removeEmpty || !string.IsNullOrEmpty(str))
                    userList.Add(str);
            }
            return userList;
        }
        /// <summary>
        /// 转int类型的集合
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static List<int> ToIntList(this DataTable dt)
        {
            // Returns null for a null table, not an empty list as ToStringList does.
            if (dt == null || dt.Rows == null)
                return null;

            var result = new List<int>();

            foreach (DataRow item in dt.Rows)
            {
                // Only the first column is read; other columns are ignored.
                int val = item[0].ToInt32IfNull();
                result.Add(val);
            }
            return result;
        }
        /// <summary>
        /// 转long类型的集合
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static List<long> ToLongList(this DataTable dt)
        {
            if (dt == null || dt.Rows == null)
                return null;

            var result = new List<long>();

            foreach (DataRow item in dt.Rows)
            {
                // Same shape as ToIntList, reading column 0 as a 64-bit value.
                long val = item[0].ToInt64IfNull();
                result.Add(val);
            }
            return result;
        }

        /// <summary>
        /// 将数据表解析成json【重载方法，加大小写判断】
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static string ToJsonEx(this DataTable dt, bool isToLower = false)
        {
            // Each row becomes one dictionary, so the JSON is an array of objects keyed by column
            // name, lower-cased on request.
            var lt = ToDictionaryList(dt, isToLower);
            return lt.GetJsonByObj();
        }

        /// <summary>
        /// DataSet 为空：null、没有表，或第一张表没有行
        /// </summary>
        public static bool IsEmpty(this DataSet ds)
        {
            return ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0;
        }

        public static List<Dictionary<string, object>> ToDictionaryList(this DataTable dt, bool isToLower = false)
        {
             List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();
            if (dt == null || dt.Rows == null || dt.Rows.Count == 0)
                return result;

            foreach (DataRow item in dt.Rows)
            {
                Dictionary<string, object> jsonParams = new Dictionary<string, object>();
                foreach (DataColumn column in dt.Columns) //添加表的字段和字段属性
                {

                    if (isToLower)
                    {
                        jsonParams.Add(column.ColumnName.ToLower(), item[column]);
                    }
                    else
                    {
                        jsonParams.Add(column.ColumnName, item[column]);
                    }
                }
                result.Add(jsonParams);
            }
            return result;
        }

        /// <summary>
        /// With valueToString each cell passes through ToStringIfNull, so DBNull cells become
        /// whatever that helper yields instead of DBNull.Value.
        /// </summary>
        public static List<Dictionary<string, object>> ToDictionaryList(this DataTable dt, bool valueToString, bool isToLower)
        {
            List<Dictionary<string, object>> data = new List<Dictionary<string, object>>();

            foreach (DataRow item in dt.Rows)
            {
                Dictionary<string, object> jsonParams = new Dictionary<string, object>();
                foreach (DataColumn column in dt.Columns) //添加表的字段和字段属性
                {
                    var key = isToLower ? column.ColumnName.ToLower() : column.ColumnName;
                    var val = valueToString ? item[column].ToStringIfNull() : item[column];
                    jsonParams.Add(key, val);

                }
                data.Add(jsonParams);
            }
            return data;
        }

        public static Dictionary<k,v> ToDictionary<k,v>(this DataTable dt, Func<DataRow, k> funcKey, Func<DataRow, v> funcVal)
        {
            // Builds one entry per row from the two selectors. A null or empty table, or a missing
            // selector, gives an empty dictionary.
            Dictionary<k, v> result = new Dictionary<k, v>();
            if (dt == null || dt.Rows == null || dt.Rows.Count == 0 || funcKey == null || funcVal == null)
                return result;

            foreach (DataRow item in dt.Rows)
            {
                // Any exception for a row is swallowed, including Dictionary.Add's duplicate-key
                // error or a selector failure. So the first row for a key wins and failing rows
                // are skipped without notice.
                try
                {
                    result.Add(funcKey(item), funcVal(item));
                }
                catch
                {
                }
            }
            return result;
        }
    }
}
