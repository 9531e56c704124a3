/*
 * Opens a dBASE table file and returns its rows either as a DataTable or as a list of T built from
 * that DataTable, disposing the table handle before returning.
 */
using NDbfReaderEx;
using RALDALIN.Client.Infrastructure.Extends;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Infrastructure.DBF
{
    public class DBFHelper
    {
        public static List<T> GetData<T>(string path, Encoding encoding = null) where T : class, new()
        {
            List<T> result = new List<T>();
            // A missing encoding falls back to Encoding.Default; GetTable below passes its
            // argument on unchanged.
            encoding = encoding ?? Encoding.Default;
            using (DbfTable dbf = DbfTable.Open(path, encoding))
            {
                result = dbf.AsDataTable().ToList<T>();
            }
            return result;
        }

        public static DataTable GetTable(string path, Encoding encoding = null)
        {
            using (DbfTable dbf = DbfTable.Open(path, encoding))
            {
                return dbf.AsDataTable();
            }
        }
    }
}
