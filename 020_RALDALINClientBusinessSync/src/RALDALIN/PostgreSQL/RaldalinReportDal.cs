/*
 * Answers two schema and reporting questions against PostgreSQL: whether a table has a given
 * column, and how many orders a shop created in each month of a time range.
 */
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.DataBase; 
using System;

using RALDALIN.Client.Infrastructure.Extension;
namespace RALDALIN.Client.Business.Sync.RALDALIN.PostgreSQL
{
   public class RaldalinReportDal : InterFace.RaldalinReportDal
   {
        public override bool IsExistColumn(IDataBase db,string tableName,string colName)
        {
            db.AddInParam("tableName", tableName);
            db.AddInParam("colName", colName);
            // Names are compared as stored in information_schema. PostgreSQL keeps unquoted
            // identifiers there in lower case, so tables created unquoted must be queried with
            // lower-case names.
            string sql = @"select 1 from information_schema.columns where table_name=@tableName and column_name=@colName;";
            return db.ExecSQLReturnObj(sql).ToInt32IfNull(0) > 0;
        }

        public override Dictionary<string, int> GetECShopOrderCount( IDataBase db, int shopId, DateTime start, DateTime end)
        {
            // Both ends of the range are inclusive. Orders are grouped by their YYYY-MM month, and
            // months without orders are absent from the result.
            string sql = string.Format(
                            @"select to_char(createTime, 'YYYY-MM') as ""date"",COUNT(1) as ""count""
                            from RaldalinNewOrder 
                            where ShopId={0} and createTime>='{1}' and createTime<='{2}'
                            group by to_char(createTime, 'YYYY-MM');",shopId, start.ToString("yyyy-MM-dd HH:mm:ss"),end.ToString("yyyy-MM-dd HH:mm:ss"));

            var dt = db.GetDataTable(sql);
            // Each row becomes one dictionary entry, mapping the month text to its order count.
            return dt.ToDictionary(k => k["date"].ToString(),v => v["count"].ToInt32IfNull(0));
        }
   }

}
