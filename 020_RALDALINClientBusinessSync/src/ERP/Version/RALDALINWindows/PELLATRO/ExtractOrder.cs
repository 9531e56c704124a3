/*
 * Copies recent posted sale documents from the PELLATRO ERP tables into the local
 * RaldalinExtractOrderOriginal and RaldalinExtractOrderItemsOriginal tables, one page of headers
 * at a time. DoWhileOrder controls the run: it checks and records sync state through
 * ETLSyncTimesHelper, empties both local tables, then calls GetOriginalSaleOrder repeatedly while
 * advancing pageParam.pageIndex. Each call pages the header query from GetSaleIndexOriginalSql and
 * loads all detail rows for that page's order ids with one GetDetailOriginalSql query. It then
 * writes both sets with ETLSQLiteHelper batch inserts and returns the page count that decides
 * whether the loop goes on.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.PELLATRO
{
    public class ExtractOrder : Base.ExtractOrder
    {
        #region 生成订单

        /// <summary>
        /// Runs one full order sync for pageParam.shopId, starting at whatever pageIndex the caller
        /// set; it returns at once, touching no table, when getSyncExtractState reports false for
        /// the bill type.
        /// </summary>
        public override void DoWhileOrder(IDataBase db, ExtractQueryPageParam pageParam)
        {
            ///数据正在同步中
            if (!ETLSyncTimesHelper.getSyncExtractState(pageParam.shopId, EnumETLSyncTimesType.bill))
            {
                return;
            }
            try
            {
                // The started status is recorded before the delete, so a failure anywhere below
                // still ends in the error status set in the catch.
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.start);
                ///先清空原始单的数据
                db.ExecSQL("delete from RaldalinExtractOrderItemsOriginal;delete from RaldalinExtractOrderOriginal;");
                //开如拉取数据
                PageResult<object> ptypeBill = new PageResult<object>();

                // A do-while always reads the first page before any page count is known. Example:
                // a reported pageCount of 3 reads pages 1, 2 and 3, then pageIndex 4 > 3 stops;
                // pageCount 0 ends the loop after one call.
                do
                {
                    ptypeBill = GetOriginalSaleOrder(db, pageParam);
                    pageParam.pageIndex++;
                    Thread.Sleep(10);
                }
                while (pageParam.pageIndex <= ptypeBill.pageCount);
                //清理掉订单修改标记有变化问题
                clearBillChange(db);
                // Finished is recorded only after every page and clearBillChange have completed
                // without throwing.
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.finshed);

            }
            catch (Exception ex)
            {
                // Any exception stops paging, and rows already inserted for earlier pages stay in
                // the local tables; only the message is kept in the sync status.
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.error, ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Builds the header query over SALE_STOCK_M joined to the customer table, keeping only
        /// documents with both POST_FLAG and ACK_CONFIRM_FLAG equal to 'Y'; the ERP holds dates as
        /// text, so TO_DATE converts them for the output columns and for the cutoff comparison.
        /// </summary>
        public string GetSaleIndexOriginalSql()
        {
            // Only documents entered in the 95 days before this call are selected; the cutoff is
            // rendered as yyyyMMddHHmmss to match the 'yyyyMMddHH24MISS' mask on the SQL side.
            var billDate = DateTime.Now.AddDays(-95);
            var sql = $@"
                  select 
                      a.UKID as ErpOrderId,
                      a.DOC_CODE as ErpOrderNo,
                      a.DOC_FLAG as OrderTypeCode,
                      b.UKID as ErpUserId,
                      b.Code as ErpUserCode,
                      b.NAME as ErpUserName,	                  
	                  TO_DATE(a.DOC_DATE,'yyyyMMdd') as BillDate,
	                    TO_DATE(a.ENTER_DATETIME,'yyyyMMddHH24MISS') as BillCreateTime,
	                    TO_DATE(a.POST_DATETIME,'yyyyMMddHH24MISS') as BillUpdateTime
	
                     from SALE_STOCK_M a
                     LEFT join  CUSTVENDOR b on a.ORDER_CUST_UKID=b.UKID 
	
	                    where a.CORP_UKID ='5-' and a.ACBK_UKID in ('5-02-') 
	                    and a.POST_FLAG='Y' and A.ACK_CONFIRM_FLAG='Y'
	                    and TO_DATE(a.ENTER_DATETIME,'yyyyMMddHH24MISS') > TO_DATE('{billDate.ToString("yyyyMMddHHmmss")}','yyyyMMddHH24MISS')
                      ";
            return sql;
        }

        /// <summary>
        /// Builds the detail query for the given header ids: each SALE_STOCK_D line with its order
        /// number, goods, brand, unit and warehouse. qty is the base-unit quantity and saleQty the
        /// quantity in the document's unit, with UnitRate taken from GOODS_UNIT.baseqty.
        /// </summary>
        private string GetDetailOriginalSql(List<string> ids)
        {
            // ids is joined by ToJoinSqlString into the IN list, so one query fetches the lines of
            // every order on the page; the caller returns before reaching here when ids is empty.
            var sql = $@"
                    select 
                        a.M_UKID as ErpOrderId,
                        m.DOC_CODE ErpOrderNo,
                        a.GOODS_UKID as ErpProductId,
                        p.code as ErpProductNo,
                        p.name as ErpProductName,
                        p2.name as ErpProductBrandName,
                        a.DOC_QTY as saleQty,
                        a.DOC_BASE_QTY as qty,
                        p.UNIT as UnitName,
                        p.UNIT as UnitId,
                        p1.baseqty as UNitRate,
                        p1.name as SaleUnitId,
                        p1.name as SaleUnitName,
                        a.DOC_PRICE as price,
                        a.DOC_AMOUNT as money,
                        b.UKID as WarehouseId,
                        b.code as WarehouseNo,
                        b.name as WarehouseName

                        from SALE_STOCK_D a 
                        inner join SALE_STOCK_M m on a.M_UKID = m.UKID 
                        left JOIN STOREHOUSE b on a.STORE_UKID=b.UKID
                        left join GOODS p on a.GOODS_UKID=p.UKID
                        left join GOODS_UNIT p1 on a.UNIT_UKID=p1.UKID
                        left join BRAND_CT p2 on p.BRAND_CT_UKID=p2.UKID

                    where a.M_UKID IN ({ids.ToJoinSqlString() })";

            return sql;
        }

        /// <summary>
        /// Reads one page of headers, fetches their lines, and inserts both into the local original
        /// tables. The returned PageResult carries only pageSize and pageCount and no data, because
        /// its role is to drive the loop in DoWhileOrder.
        /// </summary>
        public virtual PageResult<object> GetOriginalSaleOrder(IDataBase db, ExtractQueryPageParam pageParam)
        {
            db.MultiDb.DB.AddInParam("pageIndex", pageParam.pageIndex);
            db.MultiDb.DB.AddInParam("pageSize", 50);

            var poageObj = new PageResult<object>
            {
                pageSize = pageParam.pageSize,
                pageCount = 0
            };

            db.MultiDb.DB.PageSize = (pageParam.pageSize);
            // The header query is wrapped as derived table y and paged on y.ErpOrderId.
            db.MultiDb.DB.AddSelect("(" + GetSaleIndexOriginalSql() + ")y", "y.ErpOrderId");

            int rowCount;
            int pageCount;

            var dt = db.MultiDb.DB.GetResultToTable(pageParam.pageIndex, out rowCount, out pageCount);

            // pageCount is set before the empty check, so even an empty page reports the page
            // count back to the loop.
            poageObj.pageCount = pageCount;

            var entityMs = dt.ToEntitiyList<RaldalinUploadExtractOrder>();
            ///订单数据
            List<string> ids = entityMs.Select(p => p.ErpOrderId).Distinct().ToList();
            //构建动态的sql
            if (ids.Count == 0) { return poageObj; }
            // Detail rows for all orders on this page, split per order below with
            // DataTable.Select.
            var odt = db.MultiDb.DB.GetDataTable(GetDetailOriginalSql(ids));
            ////订单主表
            string sqlHead =
            @"INSERT INTO RaldalinExtractOrderOriginal (ErpOrderId, ErpOrderNo, OrderTypeCode, OrderType,
                            ErpUserId, ErpUserCode, ErpUserName, BillDate, BillCreateTime, BillUpdateTime, RedWord, OrderTradeTotal,
                            OrderTotal, OrderTaxTotal, WarehouseId, WarehouseNo, WarehouseName, AddTime) 
                        VALUES (
                           ?,?,?,?,
                           ?,?,?,
                           ?,?,?,
                           ?,?,?,?,
                          ?,?,?,?);";

            var orderPost = new List<object[]>();
            var orderType = EnumUpOrderType.oSellJKCK;
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Header fields come straight from the paged row; the order type is always
                // oSellJKCK because getBillTypeCode ignores its argument.
                var erpOrderID = dt.Rows[i]["ErpOrderId"].ToString();
                //取出订单类型
                orderType = getBillTypeCode();
                //取出订单详细信息里面所对应的订单的子类
                DataRow[] drs = odt.Select($" ErpOrderId='{erpOrderID}' ");
                // The header's warehouse is taken from the order's first detail row, and is
                // left empty when the order has no detail rows.
                var spWarehouseId = drs.Length > 0 ? drs[0]["WarehouseId"].ToString() : "";
                var spWarehouseNo = drs.Length > 0 ? drs[0]["WarehouseNo"].ToString() : "";
                var spWarehouseName = drs.Length > 0 ? drs[0]["WarehouseName"].ToString() : "";

                // Values follow the INSERT column order exactly: RedWord is "F" and the three
                // total columns are 0 on every header.
                orderPost.Add(new object[]
                {
                    erpOrderID,
                    dt.Rows[i]["ErpOrderNo"],
                    (int)orderType,
                    orderType.ToDescription(),
                    dt.Rows[i]["ErpUserId"],
                    dt.Rows[i]["ErpUserCode"],
                    dt.Rows[i]["ErpUserName"],
                    dt.Rows[i]["BillDate"].ToString().ToDateTimeStr(),
                    dt.Rows[i]["BillCreateTime"].ToString().ToDateTimeStr(),
                    dt.Rows[i]["BillUpdateTime"].ToString().ToDateTimeStrMiniseconds(),
                    "F",
                    0,
                    0,
                    0,
                    spWarehouseId,
                    spWarehouseNo,
                    spWarehouseName,
                    DateTime.Now.ToDateTimeStr()  });
            }
            var eltDb = new ETLSQLiteHelper(db);
            // All header rows of the page are submitted in one batch call before any detail row is
            // built.
            eltDb.SubmitSqliteListDataFast(sqlHead, orderPost);

            ///明细表
            string sqlDetail =
            @"INSERT INTO RaldalinExtractOrderItemsOriginal (ErpOrderId, ErpOrderNo, ErpProductId, ErpProductNo, 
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
                            ?,?,?,
                            ?,?,?,
                            ?,?,?,
                            ?,?,?,
                            ?,?,?);";
            // The same list is reused for the detail batch, so it must be cleared after the header
            // submit.
            orderPost.Clear();
            for (int i = 0; i < odt.Rows.Count; i++)
            {
                orderType = getBillTypeCode();
                // An empty or non-numeric quantity becomes 0 and, like a real zero, drops the line
                // entirely.
                var qty = odt.Rows[i]["Qty"].ToString().ToDecimalIfNull(0);
                if (qty == 0)
                {
                    continue;
                }
                db.AddInParam($"Qty_{i}", qty);
                var moneys = odt.Rows[i]["Money"].ToString().ToDecimalIfNull(0);
                var price = odt.Rows[i]["price"].ToString().ToDecimalIfNull(0);
                // The sign picks the record kind: qty 5 gives SaleOrRece and qty -2 gives
                // SaleOrReceRed. By position this value lands in the UsedType column, while
                // RedWord receives "F".
                var redWord = qty >= 0 ? (int)RecordType.SaleOrRece : (int)RecordType.SaleOrReceRed;
                // Discount is fixed at 1 and tax at 0, so the discounted and taxed figures repeat
                // price and money. Example: price 12.5 and money 25 put 12.5 in Price, DisPrice
                // and TaxedPrice and 25 in Money, DisMoney and TaxMoney.
                orderPost.Add(new object[]
                {
                    odt.Rows[i]["ErpOrderId"],
                    odt.Rows[i]["ErpOrderNo"],
                    odt.Rows[i]["ErpProductId"],
                    odt.Rows[i]["ErpProductNo"],
                    odt.Rows[i]["ErpProductName"],
                    odt.Rows[i]["ErpProductBrandName"],
                    odt.Rows[i]["UnitId"],
                    odt.Rows[i]["UnitName"],
                    "",
                    odt.Rows[i]["SaleUnitId"],
                    odt.Rows[i]["SaleUnitName"],
                    "",
                    qty,
                    odt.Rows[i]["SaleQty"],
                    odt.Rows[i]["UnitRate"],
                    price,
                    moneys,
                    1,
                    price,
                    moneys,
                    0,
                    0,
                    price,
                    moneys,
                    odt.Rows[i]["WarehouseId"],
                    odt.Rows[i]["WarehouseNo"],
                    odt.Rows[i]["WarehouseName"],
                    "",
                    "F",
                    "",
                    "",
                    "",
                    "",
                    "",
                    redWord,
                    DateTime.Now.ToDateTimeStr()  });
            }
            eltDb.SubmitSqliteListDataFast(sqlDetail, orderPost);

            return poageObj;
        }

        /// <summary>
        /// Returns oSellJKCK for any input, so every PELLATRO order gets the same type.
        /// </summary>
        private EnumUpOrderType getBillTypeCode(string erpBillType = "")
        {
            return EnumUpOrderType.oSellJKCK;
        }
    }
}
