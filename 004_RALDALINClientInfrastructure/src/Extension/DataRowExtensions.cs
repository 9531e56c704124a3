/*
 * Flattens one DataRow into a dictionary keyed by column name, in column order, and serializes it
 * to JSON through GetJsonByObj. Keys can be lower-cased and values turned to strings, and one
 * overload adds an extra "child" entry.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace RALDALIN.Client.Infrastructure.Extension
{
    public static class DataRowExtensions
    {
        public static Dictionary<string, object> ToDictionary(this DataRow dr,bool isToLower=false, bool valueToString=false)
        {
            var jsonParams = new Dictionary<string, object>();
            foreach (DataColumn column in dr.Table.Columns) //添加表的字段和字段属性
            {
                var key = isToLower ? column.ColumnName.ToLower() : column.ColumnName;
                var val = valueToString ? dr[column].ToStringIfNull() : dr[column];
                jsonParams.Add(key, val);
            }
            return jsonParams;
        }

        public static string ToJsonEx(this DataRow dr,bool isToLower=false)
        {
            var dic = dr.ToDictionary(isToLower);
            return dic.GetJsonByObj();
        }

        public static string ToJsonEx(this DataRow dr ,object child,bool isToLower = false)
        {
            var dic = dr.ToDictionary(isToLower);
            // Dictionary.Add throws ArgumentException if the row already yields a "child" key, for
            // example from a column of that name.
            dic.Add("child", child);
            return dic.GetJsonByObj();
        }
    }
}
