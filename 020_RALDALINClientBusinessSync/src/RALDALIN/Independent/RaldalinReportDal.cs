/*
 * Builds report figures for one shop from the tables of the raldalin_sys_data database.
 * GetOrderSource widens the requested range to whole months and gets per-month order counts from
 * the ERP side and from the shop order table. It merges the month keys of both into one sorted
 * title list and lines up both counts against it, using 0 for months a side lacks. IsExistColumn
 * checks one column through the system column catalogue. GetTodoStatistic sends one batch of count
 * queries and reads each result set back by its position.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using RALDALIN.Client.Model.Report;
using RALDALIN.Client.Infrastructure.Extends;
namespace RALDALIN.Client.Business.Sync.RALDALIN.Independent
{
    public class RaldalinReportDal : InterFace.RaldalinReportDal
    {
        /// <summary>
        /// 独立系统库(raldalin_sys_data)的表名前缀
        /// </summary>
        private static string dbPrefix => MyDBHelper.DBConst.QCTDBFullName;

        /// <summary>
        /// 订单来源对比(ERP与天猫)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public override RaldalinGetOrderSourceResult GetOrderSource(IDataBase db, RaldalinConfig cfg, DateTime start, DateTime end)
        {
            RaldalinGetOrderSourceResult result = new RaldalinGetOrderSourceResult();

            // The range is widened to whole months: a start on any day of month M becomes day 1 of
            // M at midnight.
            DateTime monthFirstDayStart = new DateTime(start.Year, start.Month, 1);

            // An end in month M becomes 23:59:59 on the last day of M, computed as the first of
            // M+1 minus one second, so month lengths never need to be known.
            DateTime monthLastDayEnd = new DateTime(end.Year, end.Month, 1).AddMonths(1).AddSeconds(-1);

            Dictionary<string, int> dictErp = GetErpOrderCount(db, cfg, monthFirstDayStart, monthLastDayEnd);

            Dictionary<string, int> dictEC = GetECShopOrderCount(db, cfg.shopID, monthFirstDayStart, monthLastDayEnd);

            // When both sources return null, the result goes back as it was constructed, with no
            // titles or data set by this method.
            if (dictErp == null && dictEC == null)
            {
                return result;
            }

            List<string> titleList = null;

            if (dictErp != null)
            {
                titleList = dictErp.Keys.ToList();
            }
            else
            {
                // A null ERP result is replaced by an empty dictionary, so the lookups in the loop
                // below give 0 for every month instead of failing.
                dictErp = new Dictionary<string, int>();
                titleList = new List<string>();
            }

            if (dictEC != null)
            {
                // If the ERP side returned null but the shop side did not, titleList is still empty
                // here.
                titleList = titleList.Union(dictEC.Keys).ToList();
            }

            // Sorting parses each key as a date, so months come out in time order rather than
            // string order.
            titleList = titleList.Distinct().OrderBy(i => Convert.ToDateTime(i)).ToList();

            result.Title = titleList;
            List<int> ecList = new List<int>();
            List<int> erpList = new List<int>();
            // TryGetValue leaves its out value at 0 when a month is missing, so both lists keep
            // the same length as Title. Example: titles [M1, M2] with ERP counts {M1: 5} give
            // ErpData [5, 0].
            foreach (string day in titleList)
            {
                int dictErpOut;
                dictErp.TryGetValue(day, out dictErpOut);
                int dictECOut;
                dictEC.TryGetValue(day, out dictECOut);
                erpList.Add(dictErpOut);
                ecList.Add(dictECOut);
            }
            result.ErpData = erpList;
            result.EcShopData = ecList;
            return result;

        }

        /// <summary>
        /// 获取电商平台订单数
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public override Dictionary<string, int> GetECShopOrderCount(IDataBase db, int shopId, DateTime start, DateTime end)
        {

            // SQL Server style 23 formats a date as yyyy-mm-dd, and varchar(7) keeps only its
            // year-month part, so orders are grouped and keyed per month. The shop id and both
            // bounds are written straight into the text, and the end bound is inclusive.
            string query = string.Format(
@"select CONVERT(varchar(7),createTime, 23) as [date],COUNT(1) as [count] 
                            from {0}RaldalinNewOrder 
                            where ShopId={1} and createTime>='{2}' and createTime<='{3}'
                            group by CONVERT(varchar(7),createTime, 23);", dbPrefix, shopId, start.ToString("yyyy-MM-dd HH:mm:ss"), end.ToString("yyyy-MM-dd HH:mm:ss"));
            // Each grouped month is one row, so the keys are unique. The count is converted with 0
            // as the fallback.
            return db.GetDataTable(query).ToDictionary(k => k["date"].ToString(), v => v["count"].ToInt32IfNull(0));
        }
        /// <summary>
        /// 判断数据表是否存在该字段
        /// </summary>
        /// <param name="db"></param>
        /// <param name="tableName"></param>
        /// <param name="colName"></param>
        /// <returns></returns>
        public override bool IsExistColumn(IDataBase db, string tableName, string colName)
        {
            db.AddInParam("tableName", tableName);
            db.AddInParam("colName", colName);
            // The check runs against the raldalin_sys_data database, which the batch switches to
            // with "use".
            string sql = "use raldalin_sys_data;select count(1) from " + dbPrefix + "sysCOLUMNs where id=object_id(@tableName) and name=@colName;";
            // Any count above zero means the column exists.
            return db.ExecSQLReturnObj(sql).ToInt32IfNull(0) > 0;
        }
        /// <summary>
        /// 待处理量统计
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override RaldalinGetTodoStatisticResult GetTodoStatistic(IDataBase db, int shopId)
        {
            //检测是否存在PrePrice字段
            var lstPrePriceCol = GetPreSalePriceColumnNameList(db, shopId);
            // All queries share the single @ShopId parameter and go in one batch, so the result
            // sets come back in the order they are appended here.
            StringBuilder sb = new StringBuilder();
            db.AddInParam("ShopId", shopId);
            sb.Append(string.Format(@"select count(1) from {0}RaldalinNewOrder a
                            inner join {0}RaldalinOrderLog b on a.orderID=b.orderId and a.erpOrderNo=b.erpOrderId
                            where a.ShopId=@ShopId and a.isCancel!=1 and b.status=1;", dbPrefix));
            sb.Append(string.Format(@"select count(1) from {0}RaldalinOrderLog where ShopId=@ShopId and status!=1;", dbPrefix));
            sb.Append(string.Format(@"select count(1) from {0}RaldalinNewOrder where ShopId=@ShopId and IsCancel=-1 and IsSync=0;", dbPrefix));
            sb.Append(string.Format(@"select count(1) from {0}RaldalinProductRelations where ShopId=@ShopId;", dbPrefix));
            sb.Append(string.Format(@"select count(1) from {0}RaldalinProductFail where ShopId=@ShopId;", dbPrefix));
            sb.Append(string.Format(@"select count(1) from {0}RaldalinProductBasePrice where ShopId=@ShopId and state=0;", dbPrefix));
            // The "select 0" fallback keeps the batch at exactly ten result sets, so Tables[7] to
            // Tables[9] still line up when no pre-sale price columns are found. Example: columns
            // [A, B] give the condition "(A<0 or B<0)".
            if (lstPrePriceCol.Any())
            {
                sb.Append(string.Format(@"select count(1) from {0}RaldalinProductPrice where ShopId=@ShopId 
                           and (" + string.Join(" or ", lstPrePriceCol.Select(i => i + "<0")) + ");", dbPrefix));
            }
            else
            {
                sb.Append("select 0;");
            }
            sb.Append(string.Format(@"select count(1) from {0}RaldalinPriceTrace where ShopId=@ShopId and Price<0;", dbPrefix));
            sb.Append(string.Format(@"select count(1) from {0}RaldalinCustomerRelations where ShopId=@ShopId;", dbPrefix));
            sb.Append(string.Format(@"select count(1) from {0}RaldalinCustomerFail where ShopId=@ShopId;", dbPrefix));
            DataSet ds = db.GetDataSet(sb.ToString());

            // Each table holds one row with one count, and every index must match the append order
            // above.
            return new RaldalinGetTodoStatisticResult()
            {
                OrderTotal = ds.Tables[0].Rows[0][0].ToInt32IfNull(0),
                OrderSyncFailedCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0),
                OrderSendGoodsFailedCount = ds.Tables[2].Rows[0][0].ToInt32IfNull(0),
                ProductTotal = ds.Tables[3].Rows[0][0].ToInt32IfNull(0),
                ProductSyncFailedCount = ds.Tables[4].Rows[0][0].ToInt32IfNull(0),
                BasePriceSyncFailedCount = ds.Tables[5].Rows[0][0].ToInt32IfNull(0),
                PreSalePriceSyncFailedCount = ds.Tables[6].Rows[0][0].ToInt32IfNull(0),
                PriceTraceSyncFailedCount = ds.Tables[7].Rows[0][0].ToInt32IfNull(0),
                CustomerTotal = ds.Tables[8].Rows[0][0].ToInt32IfNull(0),
                CustomerSyncFailedCount = ds.Tables[9].Rows[0][0].ToInt32IfNull(0)
            };
        }
    }
}
