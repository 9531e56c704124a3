/*
 * Builds dashboard figures for a shop: a set of total and failed-sync counts read in one
 * multi-statement batch, and a per-month comparison of ERP order counts against counts from
 * RaldalinNewOrder. Pre-sale price columns are found at run time by probing RaldalinProductPrice
 * for numbered columns, and only those that exist enter the count query. ERP counts come from an
 * order interface chosen through SyncFactory by the config's download type, while shop counts come
 * from a grouped SQL query. GetOrderSource merges both by month key into parallel series.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Report;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    public abstract class RaldalinReportDal
    {
        /// <summary>
        /// Table probed for numbered pre-sale price columns.
        /// </summary>
        public const string RALDALIN_PRODUCCT_PRICE = "RaldalinProductPrice";

        protected List<string> GetPreSalePriceColumnNameList(IDataBase db, int shopId)
        {
            IPrice priceIface = SyncFactory.GetPrice(shopId.ToString());
            var priceColumnName = new List<string>();
            // Tries suffixes 1 through 10 on the column prefix from the shop's price interface;
            // with prefix X it checks X1 to X10 and keeps those present, issuing one probe query
            // each.
            for (int i = 1; i < 11; i++)
            {
                string preSaleColumnName = string.Format("{0}{1}", priceIface.GetPreSalePriceColName(), i);
                if (IsExistColumn(db, RALDALIN_PRODUCCT_PRICE, preSaleColumnName))
                {
                    priceColumnName.Add(preSaleColumnName);
                }
            }
            return priceColumnName;
        }

        /// <summary>
        /// 检查某一表中是否存在某一列
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="colName">列名</param>
        public virtual bool IsExistColumn(IDataBase db, String tableName, String colName)
        {
            db.AddInParam("tableName", tableName);
            db.AddInParam("colName", colName);
            // Counts sysCOLUMNs rows for the table's object id and the column name; an unknown
            // table gives a null object id, so the count is 0 and the result false.
            var sql = @"select count(1) from sysCOLUMNs where id=object_id(@tableName) and name=@colName;";
            return db.ExecSQLReturnObj(sql).ToInt32IfNull(0) > 0;
        }

        public virtual RaldalinGetTodoStatisticResult GetTodoStatistic(IDataBase db, int shopId)
        {
            List<string> priceColumnName = GetPreSalePriceColumnNameList(db, shopId);

            StringBuilder sbSql = new StringBuilder();
            db.AddInParam("ShopId", shopId);
            // The batch holds ten SELECTs, each returning one row with one count; their order
            // fixes which Tables[n] fills which result field, so adding or moving a statement
            // shifts every later index.
            sbSql.Append(@"select count(1) from RaldalinNewOrder a
                            inner join RaldalinOrderLog b on a.orderID=b.orderId and a.erpOrderNo=b.erpOrderId
                            where a.ShopId=@ShopId and a.isCancel!=1 and b.status=1;");
            sbSql.Append(@"select count(1) from RaldalinOrderLog where ShopId=@ShopId and status!=1;");
            sbSql.Append(@"select count(1) from RaldalinNewOrder where ShopId=@ShopId and IsCancel=-1 and IsSync=0;");
            sbSql.Append(@"select count(1) from RaldalinProductRelations where ShopId=@ShopId;");
            sbSql.Append(@"select count(1) from RaldalinProductFail where ShopId=@ShopId;");
            sbSql.Append(@"select count(1) from RaldalinProductBasePrice where ShopId=@ShopId and state=0;");
            if (priceColumnName.Any())
            {
                // A row counts when any found pre-sale column is below zero, e.g. columns X1 and
                // X3 give "(X1<0 or X3<0)".
                sbSql.Append(@"select count(1) from RaldalinProductPrice where ShopId=@ShopId 
                           and (" + string.Join(" or ", priceColumnName.Select(i => i + "<0")) + ");");
            }
            else
            {
                // select 0 keeps a result set at position 6 when no pre-sale column exists, so the
                // later indexes still line up.
                sbSql.Append(@"select 0;");
            }
            sbSql.Append(@"select count(1) from RaldalinPriceTrace where ShopId=@ShopId and Price<0;");
            sbSql.Append(@"select count(1) from RaldalinCustomerRelations where ShopId=@ShopId;");
            sbSql.Append(@"select count(1) from RaldalinCustomerFail where ShopId=@ShopId;");


            var result = new RaldalinGetTodoStatisticResult();
            DataSet ds = db.GetDataSet(sbSql.ToString());
            // With no data set or no tables, the result keeps its default values.
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
                return result;

            result.OrderTotal = ds.Tables[0].Rows[0][0].ToInt32IfNull(0);
            result.OrderSyncFailedCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            result.OrderSendGoodsFailedCount = ds.Tables[2].Rows[0][0].ToInt32IfNull(0);
            result.ProductTotal = ds.Tables[3].Rows[0][0].ToInt32IfNull(0);
            result.ProductSyncFailedCount = ds.Tables[4].Rows[0][0].ToInt32IfNull(0);
            result.BasePriceSyncFailedCount = ds.Tables[5].Rows[0][0].ToInt32IfNull(0);
            result.PreSalePriceSyncFailedCount = ds.Tables[6].Rows[0][0].ToInt32IfNull(0);
            result.PriceTraceSyncFailedCount = ds.Tables[7].Rows[0][0].ToInt32IfNull(0);
            result.CustomerTotal = ds.Tables[8].Rows[0][0].ToInt32IfNull(0);
            result.CustomerSyncFailedCount = ds.Tables[9].Rows[0][0].ToInt32IfNull(0);
            return result;
        }
        /// <summary>
        /// 获取订单来源统计
        /// </summary>
        public virtual RaldalinGetOrderSourceResult GetOrderSource(IDataBase db, RaldalinConfig cfg, DateTime start, DateTime end)
        {
            var result = new RaldalinGetOrderSourceResult();
            // The range is widened to whole months: start moves to the first day of its month at
            // midnight, and end to the last second of its month.
            var queryStartDate = new DateTime(start.Year, start.Month, 1);
            var queryEndDate = new DateTime(end.Year, end.Month, 1).AddMonths(1).AddSeconds(-1);

            var erpCountInfo = GetErpOrderCount(db, cfg, queryStartDate, queryEndDate);
            var ecshopCountInfo = GetECShopOrderCount(db, cfg.shopID, queryStartDate, queryEndDate);
            // When both sources return null, the result is empty with no titles.
            if (erpCountInfo == null && ecshopCountInfo == null)
                return result;

            List<string> titleList = null;
            if (erpCountInfo != null)
            {
                titleList = erpCountInfo.Keys.ToList();
            }
            if (ecshopCountInfo != null)
            {
                titleList = titleList == null ? ecshopCountInfo.Keys.ToList() : titleList.Union(ecshopCountInfo.Keys).ToList();
            }
            // Month keys from both sources are merged and sorted by date through
            // Convert.ToDateTime, so every key must parse as a date.
            titleList = titleList.Distinct().OrderBy(i => Convert.ToDateTime(i)).ToList();
            result.Title = titleList;

            List<int> ecShopDataList = new List<int>();
            List<int> erpDataList = new List<int>();
            foreach (var title in titleList)
            {
                // TryGetValue leaves 0 for a month missing from one source, so both series hold
                // one entry per title, in title order.
                int count = 0;
                if (erpCountInfo != null)
                    erpCountInfo.TryGetValue(title, out count);

                int ecCount = 0;
                if (ecshopCountInfo != null)
                    ecshopCountInfo.TryGetValue(title, out ecCount);

                erpDataList.Add(count);
                ecShopDataList.Add(ecCount);
            }

            result.ErpData = erpDataList;
            result.EcShopData = ecShopDataList;

            return result;
        }
        /// <summary>
        /// 获取ERP订单数量
        /// </summary>
        public virtual Dictionary<string, int> GetErpOrderCount(IDataBase db, RaldalinConfig cfg, DateTime start, DateTime end)
        {
            Dictionary<string, int> result = null;
            // Interface1 uses GetOrderM3, Interface2 uses GetOrderM2, and any other value uses
            // GetOrder, each given the shop id as a string.
            switch (cfg.DownLoadOrderType)
            {
                case DownLoadOrderTypeEnum.Interface1:
                    result = SyncFactory.GetOrderM3(cfg.shopID.ToString()).GetAllOrderCountByDateTime(db, start, end);
                    break;
                case DownLoadOrderTypeEnum.Interface2:
                    result = SyncFactory.GetOrderM2(cfg.shopID.ToString()).GetAllOrderCountByDateTime(db, start, end);
                    break;
                default:
                    result = SyncFactory.GetOrder(cfg.shopID.ToString()).GetAllOrderCountByDateTime(db, start, end);
                    break;
            }
            return result;
        }
        /// <summary>
        /// 获取ECShop订单数量
        /// </summary>
        public virtual Dictionary<string, int> GetECShopOrderCount(IDataBase db, int shopId, DateTime start, DateTime end)
        {
            // Both bounds are inclusive and written as yyyy-MM-dd HH:mm:ss literals; CONVERT style
            // 23 cut to varchar(7) gives a yyyy-mm month key, so each month yields one row.
            String sql = String.Format(@"select CONVERT(varchar(7),createTime, 23) as [date],COUNT(1) as [count] 
                            from RaldalinNewOrder 
                            where ShopId={0} and createTime>='{1}' and createTime<='{2}'
                            group by CONVERT(varchar(7),createTime, 23);", shopId, start.ToString("yyyy-MM-dd HH:mm:ss"), end.ToString("yyyy-MM-dd HH:mm:ss"));

            // Each row becomes a month-to-count entry, with a null count read as 0; the GROUP BY
            // keeps the keys unique.
            var result = db.GetDataTable(sql).ToDictionary(k => k["date"].ToString(), v => v["count"].ToInt32IfNull(0));
            return result;
        }
    }
}
