/*
 * Extension helpers that turn arbitrary objects into strings, numbers, dates, booleans and enums
 * with fallback defaults, join sequences into delimited or quoted SQL-style lists, and convert
 * objects to JSON, XML, dictionaries and DataTables via reflection. The scalar conversions test
 * for null, render the value with ToString and pass that text, with the default, to string
 * extension methods defined elsewhere in the namespace, so an object's text form decides the
 * result. The reflection helpers read public instance properties that have a public getter and no
 * index parameters. ToDictionaryByObj recurses into nested objects and collections, and
 * SetFiledValue converts incoming values to the property's type before assigning.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Xml.Serialization;
using Newtonsoft.Json;
using System.Reflection;
using System.Linq;
using System.IO;
using System.Web.Script.Serialization;
namespace RALDALIN.Client.Infrastructure.Extension
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Returns the default, which is the empty string unless given, for null; anything else,
        /// including an empty string, goes through ToString.
        /// </summary>
        public static string ToStringIfNull(this object obj, string @default = "")
        {
            return obj == null ? @default : obj.ToString();
        }

        public static bool IsNull(this object obj)
        {
            return obj == null;
        }

        public static bool IsNotTimeNull(this DateTime obj)
        {
            // A boxed DateTime is never null, so the real test is that the year is not 1, which
            // rejects default(DateTime) and any other value in year 1.
            return !obj.IsNull() && obj.Year != 1;
        }

        public static bool IsNotNull(this object obj)
        {
            return !obj.IsNull();
        }

        public static int ToInt32IfNull(this object obj, int @default = 0)
        {
            // Null yields the default directly; otherwise the text form goes to the string
            // overload together with the same default.
            return obj == null ? @default : obj.ToString().ToInt32IfNullOrEmpty(@default);
        }

        public static long ToInt64IfNull(this object obj, long @default = 0)
        {
            return obj == null ? @default : obj.ToString().ToInt64IfNullOrEmpty(@default);
        }

        public static DateTime ToDateTimeIfNull(this object obj, DateTime @default = new DateTime())
        {
            // The default parameter is new DateTime(), midnight in year 1, so the string helpers
            // below format a null value as that moment unless a default is passed.
            return obj == null ? @default : obj.ToString().ToDateTimeIfNullOrEmpty(@default);
        }

        public static string ToDateStr(this object obj, DateTime @default = new DateTime())
        {
            // Keeps only the date part in year-month-day order, zero-padded to "yyyy-MM-dd".
            return ToDateTimeIfNull(obj, @default).ToString("yyyy-MM-dd");
        }

        public static string ToDateTimeStr(this object obj, DateTime @default = new DateTime())
        {
            // HH is the 24-hour clock, so afternoon hours appear as 13 to 23 and no AM/PM marker
            // is written.
            return ToDateTimeIfNull(obj, @default).ToString("yyyy-MM-dd HH:mm:ss");
        }

        public static string ToDateTimeStrMiniseconds(this object obj, DateTime @default = default(DateTime))
        {
            // fff appends milliseconds as three zero-padded digits after a dot.
            return ToDateTimeIfNull(obj, @default).ToString("yyyy-MM-dd HH:mm:ss.fff");
        }

        public static bool IsToday(this DateTime time)
        {
            // The DateTime is boxed and routed through ToDateTimeIfNull, which turns it into text
            // and hands that to the string parser; only the date parts are compared, against the
            // local clock.
            return DateTime.Now.Date == ToDateTimeIfNull(time).Date;
        }

        public static bool ToBoolean(this object value, bool @default = false)
        {
            // Null becomes the empty string first, so null and empty both reach the string
            // ToBoolean with the same default.
            return ToStringIfNull(value).ToBoolean(@default);
        }

        public static int ToIntByBoolean(this object value)
        {
            // Returns 1 only when ToBoolean with default false yields true, otherwise 0.
            return value.ToBoolean(false) ? 1 : 0;
        }

        public static decimal ToDecimalIfNull(this object obj, decimal @default = 0)
        {
            return obj == null ? @default : obj.ToString().ToDecimal(@default);
        }

        public static TEnum ToEnum<TEnum>(this object value, TEnum @default = default(TEnum)) where TEnum : struct
        {
            // Null becomes the empty string, so the string ToEnum overload decides how empty text
            // maps to the default.
            var objValue = ToStringIfNull(value);
            return objValue.ToEnum(@default);
        }

        #region IEnumerable
        public static string ToJoinString<T>(this IEnumerable<T> source, char splitChar = ',')
        {
            // A null or empty sequence gives the empty string.
            if (source == null || source.Count() == 0)
            {
                return "";
            }
            var str = "";
            foreach (var item in source)
            {
                // Every item is prefixed with the separator, so the string starts with one extra
                // separator; for [1,2,3] and ',' the loop builds ",1,2,3".
                str = $"{str}{splitChar}{item}";
            }
            if (str.Length > 0)
            {
                // Drops that leading separator, giving "1,2,3"; null items render as nothing, so
                // [a,null,b] gives "a,,b".
                str = str.Substring(1);
            }
            return str;
        }

        /// <summary>
        /// Builds a comma-separated list of single-quoted literals in the form 'a','b' from the
        /// items' text.
        /// </summary>
        public static string ToJoinSqlString<T>(this IEnumerable<T> source)
        {
            if (source == null || source.Count() == 0)
            {
                return "";
            }
            var lists = new List<T>();
            var str = "";
            foreach (var item in source)
            {               
                // Null items and items whose text matches HasSqlKeywords are silently dropped, so
                // the output can hold fewer values than the input.
                if (item != null && !HasSqlKeywords(item.ToString()))
                {
                    lists.Add(item);
                }               
            }
            if (lists == null || lists.Count == 0)
            {
                // When every item was dropped the result is the empty string, not a pair of
                // quotes.
                return str;
            }
            // Embedded single quotes are doubled before wrapping; e.g. the items it's and 7 become
            // 'it''s','7'.
            str = string.Format("'{0}'", string.Join("','", lists.Select(x => x.ToString().Replace("'", "''"))));          
            return str;
        }

        /// <summary>
        /// 检查输入字符串中是否包含SQL关键字
        /// </summary>
        /// <param name="input">输入的字符串</param>
        /// <returns>如果包含SQL关键字返回true,否则返回false</returns>
        public static bool HasSqlKeywords(string input)
        {
            // 如果输入为空或null，返回false
            if (string.IsNullOrWhiteSpace(input))
                return false;

            // 定义一个包含常见SQL关键字的正则表达式
            string pattern = @"\b(select|insert|delete|update|drop|truncate|exec|declare|master|xp_cmdshell)\b";
            // The \b anchors match whole words only, so "updated" or "selection" pass while
            // "Select" or "DROP" in any case match; whitespace-only input returned false above.
            return System.Text.RegularExpressions.Regex.IsMatch(input, pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }

        #endregion

        #region JsonHelper
        public static string GetJsonByObj(this object obj)
        {
            // Uses Json.NET's default settings, so null input serializes to the text null.
            return JsonConvert.SerializeObject(obj);
        }

        public static T Copy<T>(this object obj)
        {
            // Serializes to JSON and hands it to ParseFormJson<T>, so only what the serializer
            // writes reaches T, and T may differ from the source type.
            return obj.GetJsonByObj().ParseFormJson<T>();
        }

        public static Dictionary<string, string> ToDictionary(this object obj)
        {
            var dictionary = new Dictionary<string, string>();
            if (obj == null)
            {
                return dictionary;
            }
            var typeOfObj = obj.GetType();
            var p = typeOfObj.GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach (var item in p)
            {
                var method = item.GetGetMethod();
                // Skips properties without a public getter and indexers, since neither can be read
                // with a null argument list.
                if (method == null || !method.IsPublic || item.GetIndexParameters().Length > 0)
                {
                    continue;
                }

                // Value types and strings use ToString; every other property, collections
                // included, is stored as its JSON text.
                var val = item.PropertyType.IsValueType || item.PropertyType == typeof(string) ? method.Invoke(obj, null)?.ToString() : method.Invoke(obj, null)?.GetJsonByObj();
                // A null value from either path becomes the empty string, so null and "" end up
                // the same.
                val = val == null ? "" : val;
                dictionary.Add(item.Name, val);
            }
            return dictionary;
        }

        public static Dictionary<string, object> ToDictionaryByObj(this object obj)
        {
            var dictionary = new Dictionary<string, object>();
            if (obj == null)
            {
                return dictionary;
            }
            var typeOfObj = obj.GetType();
            var p = typeOfObj.GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach (var item in p)
            {
                var method = item.GetGetMethod();
                if (method == null || !method.IsPublic || item.GetIndexParameters().Length > 0)
                {
                    continue;
                }

                object val;
                // Value types and strings are stored as their string form, so a number becomes
                // text here too.
                if (item.PropertyType.IsValueType || item.PropertyType == typeof(string))
                {
                    val = method.Invoke(obj, null)?.ToString();
                }
                else if (item.PropertyType.IsArray || typeof(IEnumerable).IsAssignableFrom(item.PropertyType))
                {
                    var listObj = method.Invoke(obj, null) as IEnumerable;
                    if (listObj == null)
                    {
                        val = null;
                    }
                    else
                    {
                        // A string-to-string dictionary is copied into a new string-to-object
                        // dictionary, while one that already is string-to-object is stored as the
                        // same instance, not copied.
                        if (typeof(IDictionary<string, string>).IsAssignableFrom(listObj.GetType()))
                        {
                            var resultDic = listObj as IDictionary<string, string>;
                            var resultObjDic = new Dictionary<string, object>();
                            foreach (var dicItem in resultDic.Keys)
                            {
                                resultObjDic.Add(dicItem, resultDic[dicItem]);
                            }
                            val = resultObjDic;
                        }
                        else if (typeof(IDictionary<string, object>).IsAssignableFrom(listObj.GetType()))
                        {
                            val = listObj;
                        }
                        else
                        {
                            // Any other collection becomes a list with one dictionary per non-null
                            // element, built by recursion; a string element gives a dictionary
                            // holding only its Length, since the Chars indexer is skipped.
                            var resultList = new List<Dictionary<string, object>>();
                            foreach (var lstItem in listObj)
                            {
                                if (lstItem != null)
                                {
                                    resultList.Add(lstItem.ToDictionaryByObj());
                                }
                            }
                            val = resultList;
                        }
                    }
                }
                else
                {
                    // Any other reference type is recursed into, and a null property stays null.
                    val = method.Invoke(obj, null)?.ToDictionaryByObj();
                }
                dictionary.Add(item.Name, val);
            }
            return dictionary;
        }
        #endregion

        public static DataTable JsonToDataTable(this string obj)
        {           
            // The JSON must be an array of objects; MaxJsonLength is raised to int.MaxValue so
            // large payloads are accepted, and each element is cast to Dictionary<string, object>,
            // the shape JavaScriptSerializer gives a JSON object.
            ArrayList arrayList = new JavaScriptSerializer() { MaxJsonLength = int.MaxValue }.Deserialize<ArrayList>(obj);
            DataTable dataTable = new DataTable();               
            if (arrayList.Count > 0)
            {
                foreach (Dictionary<string, object> dictionary in arrayList)
                {
                    if (dictionary.Keys.Count() == 0)
                    {
                        // An object with no keys ends the whole conversion, returning the rows
                        // built so far and ignoring all later elements.
                        return dataTable;
                    }
                    foreach (string current in dictionary.Keys)
                    {
                        if (!dataTable.Columns.Contains(current))
                        {
                            // A column is created the first time its key appears and typed from
                            // that first value, or string when it is null; keys first seen in
                            // later objects add columns that stay DBNull in earlier rows.
                            dataTable.Columns.Add(current, (dictionary[current] != null) ? dictionary[current].GetType() : typeof(string));
                        }
                    }
                    DataRow dataRow = dataTable.NewRow();
                    foreach (string current2 in dictionary.Keys)
                    {
                        // Keys missing from this object leave their cells as DBNull.
                        dataRow[current2] = dictionary[current2];
                    }
                    dataTable.Rows.Add(dataRow);
                }
            }
            return dataTable;
        }

        public static DataTable ToDataTable<T>(this List<T> list) where T : class, new()
        {
            DataTable tb = new DataTable(typeof(T).Name);

            // 获取model类型的属性数组
            PropertyInfo[] pArry = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (PropertyInfo pInfo in pArry)
            {
                // 取得属性类型(为了取得传入的List中属性值对应类型，以应用于DateTable中)
                Type colType = GetCoreType(pInfo.PropertyType); 
                // DataColumn does not accept Nullable<T>, so int? becomes an int column; a null
                // value in a row is stored as DBNull.
                tb.Columns.Add(pInfo.Name, colType);
            }
            foreach (T t in list)
            {              
                var values = new object[pArry.Length];
                for (var i = 0; i < pArry.Length; i++)
                {                  
                    // Values are written in column order, since both columns and values come from
                    // the same property array.
                    values[i] = pArry[i].GetValue(t, null);
                }
                tb.Rows.Add(values);
            }
            return tb;
        }

        /// <summary>
        /// 判断是否为NULL
        /// </summary>
        private static bool IsNullable(Type t)
        {
            // True for every reference type and for Nullable<T>, false for plain value types.
            return !t.IsValueType || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>);
        }

        /// <summary>
        /// 获取可空类型的基础类型
        /// </summary>
        private static Type GetCoreType(Type t)
        {
            // Reference types and plain value types come back unchanged; only Nullable<T> is
            // unwrapped to T.
            if (t != null && IsNullable(t))
            {
                if (!t.IsValueType)
                {
                    return t;
                }
                return Nullable.GetUnderlyingType(t);
            }
            return t;
        }

        /// <summary>
        /// Unlike the List overload this is a plain static method, has no class constraint and
        /// leaves the table unnamed; LoadDataRow with true accepts changes on each row it adds.
        /// </summary>
        public static DataTable ToDataTable<T>(IEnumerable<T> collection)
        {
            var props = typeof(T).GetProperties();
            var dt = new DataTable();

            // 将属性信息添加到DataTable的列中
            dt.Columns.AddRange(props.Select(p => new DataColumn(p.Name, GetCoreType(p.PropertyType))).ToArray());

            // 将对象的属性值添加到DataTable的行中
            if (collection.Count() > 0)
            {
                // Count() and ElementAt(i) are evaluated for each row, so a sequence that is not a
                // list is enumerated again from the start each time.
                for (int i = 0; i < collection.Count(); i++)
                {
                    ArrayList tempList = new ArrayList();
                    foreach (PropertyInfo pi in props)
                    {
                        object obj = pi.GetValue(collection.ElementAt(i), null);
                        tempList.Add(obj);
                    }
                    object[] array = tempList.ToArray();
                    dt.LoadDataRow(array, true);
                }
            }
            return dt;
        }


        public static object GetFiledValue(this object obj, string filedName, bool isIgnoreLowerCloase = false)
        {
            // Looks up a property, not a field, by name; an empty name or an unknown property
            // gives null.
            if (string.IsNullOrEmpty(filedName))
            {
                return null;
            }
            PropertyInfo propertyInfo = null;
            if (isIgnoreLowerCloase)
            {
                // IgnoreCase lets "name" match a property called Name.
                var flag = BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetField | BindingFlags.SetField | BindingFlags.GetProperty | BindingFlags.SetProperty;
                propertyInfo = obj.GetType().GetProperty(filedName, flag);
            }
            else
            {
                // Without flags the lookup is case-sensitive over public instance and static
                // properties.
                propertyInfo = obj.GetType().GetProperty(filedName);
            }
            return propertyInfo != null ? propertyInfo.GetValue(obj, null) : null;
        }

        public static void SetFiledValue(this object obj, string filedName, object value, bool isIgnoreLowerCloase = false)
        {
            if (string.IsNullOrEmpty(filedName) || obj == null)
            {
                return;
            }
            PropertyInfo propertyInfo = null;
            if (isIgnoreLowerCloase)
            {
                var flag = BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetField | BindingFlags.SetField | BindingFlags.GetProperty | BindingFlags.SetProperty;
                propertyInfo = obj.GetType().GetProperty(filedName, flag);
            }
            else
            {
                propertyInfo = obj.GetType().GetProperty(filedName);
            }
            if (propertyInfo == null)
            {
                return;
            }

            // Reference-type properties other than string receive the value as given, without
            // conversion.
            if (!propertyInfo.PropertyType.IsValueType && propertyInfo.PropertyType != typeof(string))
            {
                propertyInfo.SetValue(obj, value, null);
                return;
            }
            var ut = Nullable.GetUnderlyingType(propertyInfo.PropertyType);
            if(ut != null)
            {
                // For Nullable<T>, a null value is assigned as is; otherwise the value is converted
                // to T (enums are parsed from text) before it is assigned.
                if (value == null)
                {
                    propertyInfo.SetValue(obj, null, null);
                    return;
                }
                propertyInfo.SetValue(obj, ut.IsEnum ? Enum.Parse(ut, value.ToString()) : Convert.ChangeType(value, ut), null);
                return;
            }
            // Plain enum properties parse the value's text, so both member names and numeric text
            // such as "2" are accepted.
            if (typeof(Enum).IsAssignableFrom(propertyInfo.PropertyType))
            {
                propertyInfo.SetValue(obj, Enum.Parse(propertyInfo.PropertyType, value.ToString()), null);
                return;
            }
            // Other value types and strings go through Convert.ChangeType; e.g. the string "42"
            // assigned to an int property becomes 42.
            propertyInfo.SetValue(obj, Convert.ChangeType(value, propertyInfo.PropertyType), null);
        }

        /// <summary> 
        /// 返回对应的XML文本格式。 
        /// </summary> 
        public static string GetXMLByObj(this object obj)
        {
            var ms = new MemoryStream();
            // The serializer is built for the runtime type, so that type needs a public
            // parameterless constructor; the catch rethrows the error unchanged.
            var xs = new XmlSerializer(obj.GetType());
            try
            {
                xs.Serialize(ms, obj);
            }
            catch (InvalidOperationException){
                throw;
            }
            // Rewinds the stream after writing, otherwise ReadToEnd would start at the end and
            // return nothing.
            ms.Position = 0;
            var sr = new StreamReader(ms);
            var xmlStr = sr.ReadToEnd();
            sr.Dispose();
            ms.Dispose();
            return xmlStr;
        }
    }
}
