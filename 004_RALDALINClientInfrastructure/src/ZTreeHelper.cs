/*
 * Turns the rows of a self-referencing DataTable into nested JSON for a tree view. Each method
 * selects the rows whose parent column equals a given value and writes one object per row. It then
 * recurses with that row's key as the next parent value and appends the child list as a "children"
 * property inside the object. DtToJson1 builds the first level, with isParent taken from a column,
 * and hands deeper levels to DtToJson, whose objects carry fixed extra properties. The output
 * begins with a comma, so callers append it after an object's other properties.
 */
using System.Data;
using System.Text;
using System.Collections.Generic;


namespace RALDALIN.Client.Infrastructure
{
    public class ZTreeHelper
    {
        public static string DtToJson1(DataTable dt, string pField, string pValue, string kField, string TextField, string isParent)
        {
            StringBuilder str = new StringBuilder();
            
            //查询出所有字段值等于pValue的所有数据
            string where = string.Format(" {0}='{1}' ", pField, (pValue ?? string.Empty).Replace("'", "''"));
            // Select takes a DataTable filter expression: the column name goes in unquoted and
            // single quotes in the value are doubled, so "a'b" becomes pid='a''b' for a column
            // named pid.
            DataRow[] row = dt.Select(where);
            

            // A row with no children yields an empty string, so no "children" property is written
            // for a leaf.
            if (row.Length < 1)
                return "";

            str.Append(",\"children\":[");
            foreach (DataRow dr in row)
            {
                string kValue = dr[kField].ToString();
               
                str.Append("{");
                // Values are JSON-escaped, so quotes or backslashes in names or
                // ids keep the output valid.
                str.AppendFormat("\"name\":\"{0}\",", JsonEscape(dr[TextField].ToString()));
                str.AppendFormat("\"id\":\"{0}\",", JsonEscape(dr[kField].ToString()));
                str.AppendFormat("\"isParent\":\"{0}\"", JsonEscape(dr[isParent].ToString()));
       
                
                // Recursion stops only at rows with no children, so the parent links must form a
                // tree; a row whose key equals its own parent value would recurse without end.
                str.Append(DtToJson(dt, pField, kValue, kField, TextField).TrimEnd(','));
                str.Append("},");
            }
            // The comma after the last object is dropped before the list is closed.
            if (str.ToString().EndsWith(","))
                str.Remove(str.Length - 1, 1);

            str.Append("]");

            return str.ToString();
        }
        public static string DtToJson(DataTable dt, string pField, string pValue, string kField, string TextField)
        {
            StringBuilder str = new StringBuilder();

            //查询出所有字段值等于pValue的所有数据
            string where = string.Format(" {0}='{1}' ", pField, (pValue ?? string.Empty).Replace("'", "''"));
            DataRow[] row = dt.Select(where);

            if (row.Length < 1)
                return "";

            str.Append(",\"children\":[");
            foreach (DataRow dr in row)
            {
                string kValue = dr[kField].ToString();

                str.Append("{");

                str.AppendFormat("\"name\":\"{0}\",", JsonEscape(dr[TextField].ToString()));
                str.AppendFormat("\"id\":\"{0}\",", JsonEscape(dr[kField].ToString()));
                str.AppendFormat("\"pId\":\"{0}\",", JsonEscape(dr[kField].ToString()));
                str.AppendFormat("\"url\":\"{0}\",", "http://www.baidu.com");
                str.AppendFormat("\"icon\":\"{0}\",", "");
                // AppendFormat writes these booleans as the quoted strings "True" and "False", not
                // as JSON booleans.
                str.AppendFormat("\"open\":\"{0}\",", true);
                str.AppendFormat("\"checked\":\"{0}\"", false);
                str.Append(DtToJson(dt, pField, kValue, kField, TextField).TrimEnd(','));

                
                str.Append("},");
            }
            if (str.ToString().EndsWith(","))
                str.Remove(str.Length - 1, 1);

            str.Append("]");

            return str.ToString();
        }

        private static string JsonEscape(string s)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in s)
            {
                if (c == '"' || c == '\\')
                    sb.Append('\\').Append(c);
                else if (c < ' ')
                    sb.AppendFormat("\\u{0:x4}", (int)c);
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
