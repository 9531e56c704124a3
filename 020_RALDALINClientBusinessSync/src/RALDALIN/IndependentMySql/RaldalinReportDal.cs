/*
 * Reads counts for a shop's dashboard: per-day order counts over a time range and a set of pending
 * and failed totals across the order, product, price and customer tables. IsExistColumn checks the
 * MySQL information_schema for a column by name. GetTodoStatistic sends ten count queries in one
 * batch through a single GetDataSet call and reads each result set by its position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Report;
using RALDALIN.SDK.JalveVan;

namespace RALDALIN.Client.Business.Sync.RALDALIN.IndependentMySql
{
    public class RaldalinReportDal : InterFace.RaldalinReportDal
    {
        #region 接口数据统计
        public override bool IsExistColumn(IDataBase db, string tableName, string colName)
        {
            // The query does not filter on TABLE_SCHEMA, so a column with this name in a table of
            // this name in any visible schema counts as existing.
            string sql = $@"select count(1) from information_schema.columns where table_name=@tableName and column_name=@colName;";
            db.AddInParam("tableName", tableName);
            db.AddInParam("colName", colName);
            return db.ExecSQLReturnObj(sql).ToInt32IfNull(0) > 0;
        }
        #endregion

        #region 订单数量
        /// <summary>
        /// 获取电商订单数量统计
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns>Key：时间;Value：数量</returns>
        public override Dictionary<string, int> GetECShopOrderCount(IDataBase db, int shopId, DateTime start, DateTime end)
        {
            // Both bounds are inclusive. Rows are grouped by calendar day, so two orders on one
            // day give a single key in yyyy-MM-dd form with value 2, and days with no orders have
            // no key at all.
            string sql = $@"select date_format(createTime, '%Y-%m-%d') as `date`,COUNT(1) as `count` 
                            from {RaldalinTableName.RaldalinSysDatabase}RaldalinNewOrder 
                            where ShopId={shopId} and createTime>='{start.ToString("yyyy-MM-dd HH:mm:ss")}' and createTime<='{end.ToString("yyyy-MM-dd HH:mm:ss")}'
                            group by date_format(createTime, '%Y-%m-%d');";
            // Keys are unique because the query already groups by the same date string, so
            // ToDictionary does not meet a duplicate key.
            return db.GetDataTable(sql).ToDictionary(k => k["date"].ToString(), v => v["count"].ToInt32IfNull(0));
        }
        #endregion
        #region 待办统计

        /// <summary>
        /// 获取待办统计
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override RaldalinGetTodoStatisticResult GetTodoStatistic(IDataBase db, int shopId)
        {
            // The list of price column names decides below whether the price list failure count
            // can be queried.
            List<string> priceColNameList = GetPreSalePriceColumnNameList(db, shopId);

            StringBuilder sb = new StringBuilder();
            // One ShopId parameter is added once and shared by every statement in the batch.
            db.AddInParam("ShopId", shopId);
            sb.Append(@"select count(1) from raldalin_sys_data.RaldalinNewOrder a
                            inner join raldalin_sys_data.RaldalinOrderLog b on a.orderID=b.orderId and a.erpOrderNo=b.erpOrderId
                            where a.ShopId=@ShopId and a.isCancel!=1 and b.status=1;");
            sb.Append(@"select count(1) from raldalin_sys_data.RaldalinOrderLog where ShopId=@ShopId and status!=1;");
            sb.Append(@"select count(1) from raldalin_sys_data.RaldalinNewOrder where ShopId=@ShopId and IsCancel=-1 and IsSync=0;");
            sb.Append(@"select count(1) from raldalin_sys_data.RaldalinProductRelations where ShopId=@ShopId;");
            sb.Append(@"select count(1) from raldalin_sys_data.RaldalinProductFail where ShopId=@ShopId;");
            sb.Append(@"select count(1) from raldalin_sys_data.RaldalinProductBasePrice where ShopId=@ShopId and state=0;");
            // Each listed column becomes a "<0" test joined by OR, so a row counts when any of its
            // price columns is negative.
            if (priceColNameList.Any())
            {
                sb.Append($@"select count(1) from raldalin_sys_data.RaldalinProductPrice where ShopId=@ShopId 
                           and (" + string.Join(" or ", priceColNameList.Select(i => $"{i}<0")) + ");");
            }
            else
            {
                // With no price columns, a constant select 0 keeps ten result sets in the batch,
                // so every later count stays at the table index the mapping below reads.
                sb.Append($@"select 0;");
            }
            sb.Append(@"select count(1) from raldalin_sys_data.RaldalinPriceTrace where ShopId=@ShopId and Price<0;");
            sb.Append(@"select count(1) from raldalin_sys_data.RaldalinCustomerRelations where ShopId=@ShopId;");
            sb.Append(@"select count(1) from raldalin_sys_data.RaldalinCustomerFail where ShopId=@ShopId;");
            // Table positions follow the order of the appended statements; adding, removing or
            // reordering a statement shifts every later index in the mapping.
            var resultData = db.GetDataSet(sb.ToString());
            return new RaldalinGetTodoStatisticResult
            {
                OrderTotal = resultData.Tables[0].Rows[0][0].ToInt32IfNull(),
                OrderSyncFailedCount = resultData.Tables[1].Rows[0][0].ToInt32IfNull(),
                OrderSendGoodsFailedCount = resultData.Tables[2].Rows[0][0].ToInt32IfNull(),
                ProductTotal = resultData.Tables[3].Rows[0][0].ToInt32IfNull(),
                ProductSyncFailedCount = resultData.Tables[4].Rows[0][0].ToInt32IfNull(),
                BasePriceSyncFailedCount = resultData.Tables[5].Rows[0][0].ToInt32IfNull(),
                PreSalePriceSyncFailedCount = resultData.Tables[6].Rows[0][0].ToInt32IfNull(),
                PriceTraceSyncFailedCount = resultData.Tables[7].Rows[0][0].ToInt32IfNull(),
                CustomerTotal = resultData.Tables[8].Rows[0][0].ToInt32IfNull(),
                CustomerSyncFailedCount = resultData.Tables[9].Rows[0][0].ToInt32IfNull(),
            };
        }


        #endregion
    }
}
