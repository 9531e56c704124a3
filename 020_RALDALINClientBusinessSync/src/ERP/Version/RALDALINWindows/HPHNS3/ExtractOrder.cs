/*
 * Copies recent sales orders and their line items from the ERP's DBA tables into the local
 * RaldalinExtractOrderOriginal and RaldalinExtractOrderItemsOriginal tables, one page at a time.
 * DoWhileOrder checks the shop's bill sync state and marks it started. It then clears both local
 * tables and runs two paging loops: GetIndexInfo fills the headers and GetDetailsInfo fills the
 * items. Both methods query from the 95-day start of getStartBillTime and map the ERP's type text
 * through getBillTypeCode, and for items also through getUseType. The one pageParam object is
 * shared and changed by both loops, with pageIndex moving forward and pageSize forced to 1000.
 * After loading, headers with no items are deleted and clearBillChange runs; any exception is
 * stored as an error status with its message and is not rethrown.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.HPHNS3
{
    public class ExtractOrder : Base.ExtractOrder
    {
        public override void DoWhileOrder(IDataBase db, ExtractQueryPageParam pageParam)
        {
            //检查是否可以进行抽取数据
            if (!ETLSyncTimesHelper.getSyncExtractState(pageParam.shopId, EnumETLSyncTimesType.bill))
                return;

            try
            {
                // The start status is written before the tables are cleared, so a failure from
                // this point on leaves an error status rather than a stale one.
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.start);
                //清空原始表
                db.ExecSQL("delete from RaldalinExtractOrderItemsOriginal;delete from RaldalinExtractOrderOriginal;");
                //抽取订单主表
                var pageIndex = new PageResult<object>();
                // The loop always runs at least once, and the page count comes from the first
                // call's result; for example, with pageCount 3 it reads pages 1, 2 and 3, then
                // pageIndex becomes 4 and it stops, while an empty result (pageCount 0) still
                // makes exactly one call.
                do
                {
                    pageIndex = GetIndexInfo(db, pageParam); //抽取数据
                    pageParam.pageIndex++;
                    // Pauses 10 ms between page requests to the ERP database.
                    System.Threading.Thread.Sleep(10);
                } while (pageParam.pageIndex <= pageIndex.pageCount);
                //抽取订单明细表
                pageIndex = new PageResult<object>();
                // The header loop leaves pageIndex one past its last page, so it must be reset to
                // 1 here or the item loop would begin partway through the item pages.
                pageParam.pageIndex = 1;
                pageParam.pageCount = 0;
                do
                {
                    // GetDetailsInfo reads the same 95-day window, so the later cleanup can match
                    // items to headers by ErpOrderId.
                    pageIndex = GetDetailsInfo(db, pageParam); //抽取数据
                    pageParam.pageIndex++;
                    System.Threading.Thread.Sleep(10);
                } while (pageParam.pageIndex <= pageIndex.pageCount);
                //删除没有明细信息的
                db.ExecSQL(@"DELETE from RaldalinExtractOrderOriginal 
                            where NOT EXISTS(select * from RaldalinExtractOrderItemsOriginal b where b.ErpOrderId=RaldalinExtractOrderOriginal.ErpOrderId);");
                //清空连接库
                clearBillChange(db);

                // Finished is recorded only after the orphan-header delete and clearBillChange
                // both succeed.
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.finshed);
            }catch(Exception e)
            {
                // Logs the exception message in the sync status instead of propagating it, so the
                // caller cannot tell that this run failed.
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.error, e.Message);
            }
        }

        /// <summary>
        /// 抽取开始日期
        /// </summary>
        /// <returns></returns>
        DateTime getStartBillTime()
        {
            // Uses local time 95 days back. Each SQL builder calls this on its own, so the header
            // and item cutoffs can differ by the time between the two calls.
            return DateTime.Now.AddDays(-95);
        }

        /// <summary>
        /// 原始数据临时表SQL
        /// </summary>
        /// <returns></returns>
        public string GetSaleIndexOriginalSql()
        {
            DateTime startAddTime = getStartBillTime();
            // Keeps only sales with [CHECK]='1' dated after the cutoff. The LEFT JOIN keeps sales
            // with no matching customer, and for those ErpUserId and ErpUserCode come back null.
            var sql = $@"
                    select 
                      salnum as ErpOrderId,
                      salenumber as ErpOrderNo,
                      chukutype as OrderTypeCode,
                      b.Id as ErpUserId,
                      b.customernumber as ErpUserCode,
                      a.customer as ErpUserName,
                      saledate as BillDate,
                      saledate as BillCreateTime,
                      saledate as BillUpdateTime,
                      a.store AS wareHouseId
                      from DBA.asale a
                      LEFT JOIN DBA.customer b ON a.customer=b.customer
                      where saledate>'{startAddTime.ToDateStr()}' AND a.[CHECK]='1'
                      ";
            return sql;
        }

        /// <summary>
        /// 明细表查询SQL
        /// </summary>
        /// <returns></returns>
        string GetDetailOriginalSql()
        {
            DateTime startAddTime = getStartBillTime();
            // Inner joins keep only items whose product and sale exist, and only for the two
            // listed sptype values. Unlike the header query it has no [CHECK] condition, and its
            // hard-coded UnitRate column is not read by GetDetailsInfo.
            var sql = $@"
                   SELECT 
                        a.salnum AS erpOrderId,
                        c.salenumber AS erpOrderNo,
                        c.chukutype AS OrderTypeCode,
                        a.spnumber as  ErpProductId,
                        a.spnumber as ErpProductNo,
                        b.spname as ErpProductName,
                        a.unit as UnitName,
                        a.qty as qty,
                        '1' as UnitRate,
                        a.price as Price,
                        c.store as WarehouseId

                        FROM DBA.asalesummary a 
                        INNER JOIN DBA.spname b ON a.spnumber=b.spnumber 
                        INNER JOIN DBA.asale c ON a.salnum=c.salnum
                        WHERE c.saledate>'{startAddTime.ToDateStr()}'
                        AND (b.sptype='玛氏' or b.sptype='箭牌') ";
            return sql;
        }

        /// <summary>
        /// 抽取数据并保存到QctExtractOrderOriginal表
        /// </summary>
        /// <param name="pageParam">抽取条件</param>
        /// <returns></returns>
        public virtual PageResult<Object> GetIndexInfo(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // Overrides whatever page size the caller passed, so the caller's pageCount loop
            // always works in pages of 1000.
            pageParam.pageSize = 1000;
            PageResult<object> pageResult = new PageResult<object>
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,
            };

            //查询主表
            db.MultiDb.DB.PageSize = pageParam.pageSize;
            // Wraps the header SQL as derived table y, paged on y.ErpOrderId, and GetResultToTable
            // returns only the requested page.
            db.MultiDb.DB.AddSelect("(" + GetSaleIndexOriginalSql() + ")y", "y.ErpOrderId");
            var indexOriginalTable = db.MultiDb.DB.GetResultToTable(pageParam.pageIndex, out int rowCount, out int pageCount);
            // This page count is the loop bound used in DoWhileOrder.
            pageResult.pageCount = pageCount;
            //插入原始表
            string mainSql = @"INSERT INTO RaldalinExtractOrderOriginal (ErpOrderId, ErpOrderNo, OrderTypeCode, OrderType, ErpUserId,
                    ErpUserCode, ErpUserName, BillDate, BillCreateTime, BillUpdateTime, RedWord, OrderTradeTotal, OrderTotal,
                        OrderTaxTotal, WarehouseId, WarehouseNo, WarehouseName, AddTime) 
                        VALUES (
                           ?,?,?,?,
                           ?,?,?,
                           ?,?,?,
                           ?,?,?,?,
                          ?,?,?,?);";

            // Placeholder only; each row replaces it with its own mapped type.
            EnumUpOrderType billTypeCode = EnumUpOrderType.销售出库;
            ETLSQLiteHelper sqlite = new ETLSQLiteHelper(db);
            List<object[]> orderInfoIndexSqlParam = new List<object[]>();
            //插入数据库
            for (int i = 0; i < indexOriginalTable.Rows.Count; i++)
            {
                
                string erpOrderId = indexOriginalTable.Rows[i]["ErpOrderId"].ToString();
                billTypeCode = getBillTypeCode(indexOriginalTable.Rows[i]["OrderTypeCode"].ToString());
                string warehouseId = indexOriginalTable.Rows[i]["WarehouseId"].ToString();
                
                // Each row supplies 18 values in column order. The mapped type is stored both as
                // its int and as its description, RedWord is "F", the three totals are 0, and the
                // warehouse id fills WarehouseId, WarehouseNo and WarehouseName.
                orderInfoIndexSqlParam.Add(new object[]
                {
                    erpOrderId, indexOriginalTable.Rows[i]["ErpOrderNo"], (int)billTypeCode, billTypeCode.ToDescription(),indexOriginalTable.Rows[i]["ErpUserId"],
                    indexOriginalTable.Rows[i]["ErpUserCode"],indexOriginalTable.Rows[i]["ErpUserName"],indexOriginalTable.Rows[i]["BillDate"].ToDateTimeStr(),
                    indexOriginalTable.Rows[i]["BillCreateTime"].ToDateTimeStr(),indexOriginalTable.Rows[i]["BillUpdateTime"].ToString().ToDateTimeStrMiniseconds(),
                    "F",0,0,0,
                    warehouseId,warehouseId,warehouseId,DateTime.Now.ToDateTimeStr()
                });
            }

            // The whole page is inserted in one batch call after all rows are built.
            sqlite.SubmitSqliteListDataFast(mainSql, orderInfoIndexSqlParam);
            return pageResult;
        }

        /// <summary>
        /// 抽取明细数据并保存到QctExtractOrderItemsOriginal表
        /// </summary>
        /// <param name="pageParam">抽取条件</param>
        /// <returns></returns>
        public virtual PageResult<Object> GetDetailsInfo(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // As for headers, the item page size is fixed at 1000 whatever the caller passed.
            pageParam.pageSize = 1000;
            PageResult<object> pageResult = new PageResult<object>
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,
            };
            //查询明细表
            db.MultiDb.DB.PageSize = pageParam.pageSize;
            db.MultiDb.DB.AddSelect("(" + GetDetailOriginalSql() + ")y", "y.ErpOrderId");
            //将数据拼装到专属表
            var orderItemsTable = db.MultiDb.DB.GetResultToTable(pageParam.pageIndex, out int rowCount, out int pageCount);
            pageResult.pageCount = pageCount;

            EnumUpOrderType billTypeCode = EnumUpOrderType.销售出库;
            ETLSQLiteHelper sqlite = new ETLSQLiteHelper(db);

            // Insert with 37 columns and 37 placeholders; the object array built below must keep
            // this exact column order.
            string itemsSql = @"INSERT INTO RaldalinExtractOrderItemsOriginal (OrderTypeCode,ErpOrderId, ErpOrderNo, ErpProductId, ErpProductNo, 
                    ErpProductName, ErpProductBrandName, UnitId, UnitName, UnitBarCode, SaleUnitId, SaleUnitName, SaleUnitBarCode, Qty, SaleQty,
                    UnitRate, Price, Money, Discount, DisPrice, DisMoney, TaxRate, Tax, TaxedPrice, TaxMoney, WarehouseId, WarehouseNo, WarehouseName, 
                    ProductType, RedWord, Standard, Model, JobNumber, OutFactoryDate, UsefulEndDate, UsedType, AddTime) 
                        VALUES (
                            ?,?,?,
                            ?,?,?,
                            ?,?,?,
                            ?,?,?,
                            ?,?,?,
                            ?,?,?,
                            ?,?,?,
                            ?,?,?,?,
                            ?,?,?,
                            ?,?,?,?,
                            ?,?,?,
                            ?,?);";
            List<object[]> RaldalinOrderItemsSqlParam = new List<object[]>();
            for (int i = 0; i < orderItemsTable.Rows.Count; i++)
            {
                // OrderTypeCode holds the ERP's raw chukutype text, which is mapped here to the
                // enum value stored in the first column.
                billTypeCode = getBillTypeCode(orderItemsTable.Rows[i]["OrderTypeCode"].ToString());

                string unitName = orderItemsTable.Rows[i]["UnitName"].ToString();
                decimal qty = orderItemsTable.Rows[i]["Qty"].ToDecimalIfNull();
                decimal price = orderItemsTable.Rows[i]["Price"].ToString().ToDecimalIfNull();
                // Line amount is price times quantity, e.g. 2.5 × 4 = 10; a negative quantity
                // gives a negative amount.
                decimal money = price * qty;
                // The use type is worked out from the raw ERP type text and the sign of the
                // quantity, not from the mapped enum.
                int bUseType = getUseType(orderItemsTable.Rows[i]["OrderTypeCode"].ToString(), qty); //订单使用类型
                // The unit name also fills UnitId, SaleUnitId and SaleUnitName. Qty and SaleQty
                // are equal, Discount is 1 with DisPrice and DisMoney equal to price and money,
                // tax is 0 with TaxedPrice and TaxMoney equal to price and money, and the
                // warehouse id fills all three warehouse columns.
                RaldalinOrderItemsSqlParam.Add(new object[]
                {
                    (int)billTypeCode, orderItemsTable.Rows[i]["ErpOrderId"],orderItemsTable.Rows[i]["ErpOrderNo"],
                    orderItemsTable.Rows[i]["ErpProductId"],orderItemsTable.Rows[i]["ErpProductNo"],orderItemsTable.Rows[i]["ErpProductName"],
                    "", unitName, unitName,
                    "", unitName, unitName,
                    "", qty, qty,
                    1, price, money,
                    1, price, money,
                    0, 0, price, money, orderItemsTable.Rows[i]["WarehouseId"],
                    orderItemsTable.Rows[i]["WarehouseId"], orderItemsTable.Rows[i]["WarehouseId"], "",
                    "F", "", "", "",
                    "","", bUseType, DateTime.Now.ToDateTimeStr()
                });
            }
            
            sqlite.SubmitSqliteListDataFast(itemsSql, RaldalinOrderItemsSqlParam);
            
            return pageResult;
        }

        //销售类型对照
        int getUseType(string erpBillType, decimal qty)
        {
            // For outbound-like types, a negative quantity gives 使用中 and zero or positive gives
            // 可使用. For 退货, 调价 and 盘点 only a positive quantity gives 可使用, so qty 0 gives 使用中 there
            // but 可使用 for 销售出库. Unknown text gives 使用中.
            switch (erpBillType)
            {
                case "销售出库":
                case "赠品":
                case "赠品出库":
                case "库存调整":
                    return qty < 0 ? (int)EnumSphBillUserType.使用中 : (int)EnumSphBillUserType.可使用;
                case "退货":
                    return qty > 0 ? (int)EnumSphBillUserType.可使用 : (int)EnumSphBillUserType.使用中;
                case "调价":
                    return qty > 0 ? (int)EnumSphBillUserType.可使用 : (int)EnumSphBillUserType.使用中;
                case "盘点":
                    return qty > 0 ? (int)EnumSphBillUserType.可使用 : (int)EnumSphBillUserType.使用中;
                default:
                    return (int)EnumSphBillUserType.使用中;
            }
        }

        //订单类型对照
        EnumUpOrderType getBillTypeCode(string erpBillType)
        {
            // 调价 and 库存调整 are grouped with the sales types as 销售出库. Unrecognised text does not
            // throw; it yields 9999999 cast to the enum.
            switch (erpBillType)
            {
                case "销售出库":
                case "赠品":
                case "赠品出库":
                case "调价":
                    return EnumUpOrderType.销售出库;
                case "退货":
                    return EnumUpOrderType.销售退货;
                case "盘点":
                    return EnumUpOrderType.盘点;
                case "库存调整":
                    return EnumUpOrderType.销售出库;
                default:
                    return (EnumUpOrderType)9999999;
            }
        }

    }
}
