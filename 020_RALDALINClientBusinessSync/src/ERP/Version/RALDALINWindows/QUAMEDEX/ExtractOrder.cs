/*
 * Copies recent wholesale bills and their lines from xd_wholesalecost_002 into the staging tables
 * RaldalinExtractOrderOriginal and RaldalinExtractOrderItemsOriginal. DoWhileOrder drives the run:
 * it checks the sync state, empties both staging tables, then calls GetOriginalSaleOrder page by
 * page until it passes the page count reported by the paging query. Each page reads distinct bill
 * headers and fetches all lines for those bill ids in one query. It then inserts headers and lines
 * as batched parameterised INSERT statements. getBillTypeCode maps each ERP sheet type to XOUT or
 * XRTN, and that result also feeds GetUsedType for every line.
 */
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

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.QUAMEDEX
{
    /// <summary>
    /// Stages wholesale bills from the back-office database into RaldalinExtractOrderOriginal and
    /// RaldalinExtractOrderItemsOriginal, one page per pass, and records sync state as start,
    /// finished or error.
    /// </summary>
    public class ExtractOrder : Base.ExtractOrder
    {
        public override void DoWhileOrder(IDataBase db, ExtractQueryPageParam pageParam)
        {

            // When the bill sync state check is false the method returns without touching any
            // table, so neither start nor error is recorded.
            if (!ETLSyncTimesHelper.getSyncExtractState(pageParam.shopId, EnumETLSyncTimesType.bill))
                return;
            try
            {
                // Start is recorded before the staging tables are cleared. Any exception after
                // this point records error with the stack trace instead of finished.
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.start);

                //清除中间表数据
                string clearSql = @"delete from RaldalinExtractOrderItemsOriginal;delete from RaldalinExtractOrderOriginal;";
                // Every run empties both staging tables, so they hold only the pages read in this
                // pass. Lines are deleted before headers.
                db.ExecSQL(clearSql);
                PageResult<object> result = new PageResult<object>();
                // The do-while always reads at least one page and advances the caller's
                // pageParam.pageIndex. With pageIndex starting at 1 and a returned pageCount of 3,
                // pages 1, 2 and 3 are read and the loop stops at 4. With pageCount 0, one empty
                // pass is made.
                do
                {
                    result = GetOriginalSaleOrder(db, pageParam);
                    pageParam.pageIndex += 1;
                    Thread.Sleep(10);//避免服务器压力
                } while (pageParam.pageIndex <= result.pageCount);//总页数

                // clearBillChange runs only after every page has been staged. It is skipped if any
                // page throws.
                clearBillChange(db);
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.finshed);
            }
            catch (Exception ex) {
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.error, ex.StackTrace);

            }
        }

        public string GetSaleIndexOriginalSql()
        {
            // The window starts 95 days before the current local time, cut to a date, so only rows
            // with sdate later than midnight of that date are read.
            DateTime before = DateTime.Now.AddDays(-95);
            // DISTINCT collapses the per-line rows of xd_wholesalecost_002 to one row per sheet
            // and customer, since GetDetailOriginalSql reads the same table per product. Only
            // sheet types 8832 and 8855 are read, which getBillTypeCode maps to XOUT and XRTN.
            return $@"
                  select DISTINCT
                    a.SHEETID as ErpOrderId,
                    a.SHEETID as ErpOrderNo,
                    SHEETTYPE as OrderTypeCode,
                    SHEETTYPE as OrderType,
                    b.CUSTOMERID as ErpUserId,
                    b.CUSTOMERID as ErpUserCode,
                    b.NAME as ErpUserName,
                    sdate as BillDate,
                    sdate as BillCreateTime,
                    sdate as BillUpdateTime
                    from  xd_wholesalecost_002 a
                    left join customersite_002 b on a.SITEID=b.SITEID
                    where sdate > TO_DATE('{before.ToString("yyyy-MM-dd")}','yyyy-MM-dd') and a.SHEETTYPE in (8832,8855) 
                      ";
        }

        private string GetDetailOriginalSql(List<string> ids)
        {
            // Returns one row per line of the given sheets. PlaceId 1 gives '正品库' and any other
            // value gives '残品库', used for warehouse id, number and name alike. Unit rate is fixed
            // at '1', and the sale unit equals the base unit.
            return $@"
                    select 
			                    a.SHEETID as ErpOrderId,
			                    a.SHEETID as ErpOrderNo,
			                    SHEETTYPE as OrderTypeCode,
			                    a.VGNO as  ErpProductId,
			                    b.VGNO as ErpProductNo,
			                    b.GNAME as ErpProductName,
			                    b.UNAME as UnitName,
			                    b.UNAME as UnitId,
			                    '' as SaleUnitBarCode,
			                    a.QTY as qty,
			                    a.qty as Saleqty,
			                    '1' as UnitRate,
			                    b.UNAME as SaleUnitId,
			                    b.UNAME as SaleUnitName,
			                    a.SALEVALUE as Money,
			                    Case When a.PlaceId=1 Then '正品库' Else '残品库' End  as WarehouseId,
			                    Case When a.PlaceId=1 Then '正品库' Else '残品库' End as WarehouseNo,
			                    Case When a.PlaceId=1 Then '正品库' Else '残品库' End as WarehouseName
                    from  xd_wholesalecost_002 a
                    left join goods_002 b on a.VGNO=b.VGNO
                  where  a.SHEETID IN ({ids.ToJoinSqlString()})";
        }

        public virtual PageResult<object> GetOriginalSaleOrder(IDataBase db, ExtractQueryPageParam pageParam)
        {
            db.MultiDb.DB.AddInParam("pageIndex", pageParam.pageIndex);
            db.MultiDb.DB.AddInParam("pageSize", 50);
            var result = new PageResult<object>
            {
                pageSize = pageParam.pageSize,
                pageCount = 0
            };
            // The header query is wrapped as subquery y and paged on y.ErpOrderId.
            // GetResultToTable returns the requested page, and its out parameters give the total
            // rows and total pages.
            db.MultiDb.DB.PageSize = pageParam.pageSize;
            db.MultiDb.DB.AddSelect("(" + GetSaleIndexOriginalSql() + ")y", "y.ErpOrderId");
            int p_count; int p_pageCount;
            DataTable dtOrder = db.MultiDb.DB.GetResultToTable(pageParam.pageIndex, out p_count, out p_pageCount);//分页获取单据数据

            // pageCount is set before the empty check, so DoWhileOrder still gets the page total
            // when the page holds no bills.
            result.pageCount = p_pageCount;

            List<string> orderIds = dtOrder.ToEntitiyList<RaldalinUploadExtractOrder>().Select(p => p.ErpOrderId).Distinct().ToList();
            if (orderIds.Count == 0) { return result; }
            // One query fetches all lines for the page's bills, and they are filtered per bill in
            // memory later.
            DataTable dtDetail = db.MultiDb.DB.GetDataTable(GetDetailOriginalSql(orderIds));

            string insertOrderSql = "";
            EnumUpOrderType optType = EnumUpOrderType.XOUT;
            //单据
            for (int i = 0; i < dtOrder.Rows.Count; i++)
            {
                // Each row appends its own INSERT with parameter names suffixed by the row index,
                // so several statements can share one ExecSQL call without names clashing.
                insertOrderSql += $@"INSERT INTO RaldalinExtractOrderOriginal (ErpOrderId, ErpOrderNo, OrderTypeCode, OrderType,
                ErpUserId, ErpUserCode, ErpUserName, BillDate, BillCreateTime, BillUpdateTime, 
                RedWord, OrderTradeTotal, OrderTotal, OrderTaxTotal, 
                WarehouseId, WarehouseNo, WarehouseName, AddTime) 
                VALUES 
                (@ErpOrderId_{i},@ErpOrderNo_{i},@OrderTypeCode_{i},@OrderType_{i},
                @ErpUserId_{i},@ErpUserCode_{i},@ErpUserName_{i},@BillDate_{i},@BillCreateTime_{i},@BillUpdateTime_{i},
                @RedWord_{i},@OrderTradeTotal_{i},@OrderTotal_{i},@OrderTaxTotal_{i},
                @WarehouseId_{i},@WarehouseNo_{i},@WarehouseName_{i},@AddTime_{i});";
                string ErpOrderId = dtOrder.Rows[i]["ErpOrderId"].ToString();
                db.AddInParam($"ErpOrderId_{i}", ErpOrderId);
                db.AddInParam($"ErpOrderNo_{i}", dtOrder.Rows[i]["ErpOrderNo"]);

                // OrderTypeCode stores the mapped enum value as an int, and OrderType stores its
                // description, in place of the raw ERP sheet type.
                optType = getBillTypeCode(dtOrder.Rows[i]["OrderTypeCode"].ToString());

                db.AddInParam($"OrderTypeCode_{i}", (int)optType);
                db.AddInParam($"OrderType_{i}", optType.ToDescription());
                db.AddInParam($"ErpUserId_{i}", dtOrder.Rows[i]["ErpUserId"]);
                db.AddInParam($"ErpUserCode_{i}", dtOrder.Rows[i]["ErpUserCode"]);
                db.AddInParam($"ErpUserName_{i}", dtOrder.Rows[i]["ErpUserName"]);
                db.AddInParam($"BillDate_{i}", dtOrder.Rows[i]["BillDate"]);
                db.AddInParam($"BillCreateTime_{i}", dtOrder.Rows[i]["BillCreateTime"]);

                // Only BillUpdateTime goes through ToDateTimeStrMiniseconds; BillDate and
                // BillCreateTime are passed as read.
                db.AddInParam($"BillUpdateTime_{i}", dtOrder.Rows[i]["BillUpdateTime"].ToString().ToDateTimeStrMiniseconds()); //时间改为毫秒
                db.AddInParam($"RedWord_{i}", "F");
                db.AddInParam($"OrderTradeTotal_{i}", "0");
                db.AddInParam($"OrderTotal_{i}", "0");
                db.AddInParam($"OrderTaxTotal_{i}", "0");
                //在细单中找一条给仓库赋值
                var detailRows = dtDetail.Select($" ErpOrderId='{ErpOrderId.Replace("'", "''")}' ");

                string WarehouseId = detailRows[0]["WarehouseId"].ToString();
                string WarehouseNo = detailRows[0]["WarehouseNo"].ToString();
                string WarehouseName = detailRows[0]["WarehouseName"].ToString();
                db.AddInParam($"WarehouseId_{i}", WarehouseId); //在细单中找一条给仓库赋值
                db.AddInParam($"WarehouseNo_{i}", WarehouseNo);
                db.AddInParam($"WarehouseName_{i}", WarehouseName);
                db.AddInParam($"AddTime_{i}", DateTime.Now.ToDateTimeStr());
                // Because 0 % 10 is 0, the first flush carries only row 0. After that, rows 1 to
                // 10, 11 to 20 and so on are sent together, and any remainder is sent after the
                // loop.
                if (i % 10 == 0)//10条数据批量提交一次
                {
                    db.ExecSQL(insertOrderSql);
                    insertOrderSql = "";
                }
            }

            if (!insertOrderSql.IsNullOrEmpty())
                db.ExecSQL(insertOrderSql);

            // Clearing the buffer makes the line inserts start a fresh batch.
            insertOrderSql = "";

            //一条详情单据,插入detail
            for (int n = 0; n < dtDetail.Rows.Count; n++)
            {
                optType = getBillTypeCode(dtDetail.Rows[n]["OrderTypeCode"].ToString());

                decimal qty = dtDetail.Rows[n]["Qty"].ToString().ToDecimalIfNull();

                // Zero-quantity lines are not staged, which also keeps the price division below
                // from dividing by zero.
                if (qty == 0)
                    continue;

                insertOrderSql += $@"INSERT INTO RaldalinExtractOrderItemsOriginal (
                        ErpOrderId, ErpOrderNo, ErpProductId, ErpProductNo, ErpProductName, ErpProductBrandName, 
                    UnitId, UnitName, UnitBarCode, SaleUnitId, SaleUnitName, SaleUnitBarCode,
                    Qty, SaleQty, UnitRate, Price, Money, Discount, DisPrice, DisMoney, TaxRate, Tax,
                    TaxedPrice, TaxMoney, WarehouseId, WarehouseNo, WarehouseName, ProductType, RedWord, Standard,
                        Model, JobNumber, OutFactoryDate, UsefulEndDate, UsedType, AddTime) 
                        VALUES 
                    (@ErpOrderId_{n},@ErpOrderNo_{n},@ErpProductId_{n},@ErpProductNo_{n},@ErpProductName_{n},@ErpProductBrandName_{n},
                    @UnitId_{n},@UnitName_{n},@UnitBarCode_{n},@SaleUnitId_{n},@SaleUnitName_{n},@SaleUnitBarCode_{n},
                    @Qty_{n},@SaleQty_{n},@UnitRate_{n},@Price_{n},@Money_{n},@Discount_{n},@DisPrice_{n},@DisMoney_{n},@TaxRate_{n},@Tax_{n},
                    @TaxedPrice_{n},@TaxMoney_{n},@WarehouseId_{n},@WarehouseNo_{n},@WarehouseName_{n},@ProductType_{n},@RedWord_{n},@Standard_{n},
                    @Model_{n},@JobNumber_{n},@OutFactoryDate_{n},@UsefulEndDate_{n},@UsedType_{n},@AddTime_{n});";
                db.AddInParam($"ErpOrderId_{n}", dtDetail.Rows[n]["ErpOrderId"]);
                db.AddInParam($"ErpOrderNo_{n}", dtDetail.Rows[n]["ErpOrderNo"]);
                db.AddInParam($"ErpProductId_{n}", dtDetail.Rows[n]["ErpProductId"]);
                db.AddInParam($"ErpProductNo_{n}", dtDetail.Rows[n]["ErpProductNo"]);
                db.AddInParam($"ErpProductName_{n}", dtDetail.Rows[n]["ErpProductName"]);
                db.AddInParam($"ErpProductBrandName_{n}", "");
                db.AddInParam($"UnitId_{n}", dtDetail.Rows[n]["UnitId"]);
                db.AddInParam($"UnitName_{n}", dtDetail.Rows[n]["UnitName"]);
                db.AddInParam($"UnitBarCode_{n}", "");
                db.AddInParam($"SaleUnitId_{n}", dtDetail.Rows[n]["SaleUnitId"]);
                db.AddInParam($"SaleUnitName_{n}", dtDetail.Rows[n]["SaleUnitName"]);
                db.AddInParam($"SaleUnitBarCode_{n}", "");

                db.AddInParam($"Qty_{n}", qty);
                db.AddInParam($"SaleQty_{n}", dtDetail.Rows[n]["SaleQty"]);
                db.AddInParam($"UnitRate_{n}", dtDetail.Rows[n]["UnitRate"]);

                decimal _Money = dtDetail.Rows[n]["Money"].ToString().ToDecimalIfNull();
                // Price is derived from the line total: money 120 with qty 4 gives 30, and a
                // return line with money -60 and qty -2 also gives 30. Because discount is 1 and
                // tax is 0, the discounted and taxed price and money equal the plain ones.
                decimal _Price = _Money / qty;
                db.AddInParam($"Price_{n}", _Price);
                db.AddInParam($"Money_{n}", _Money);
                db.AddInParam($"Discount_{n}", 1);
                db.AddInParam($"DisPrice_{n}", _Price);
                db.AddInParam($"DisMoney_{n}", _Money);
                db.AddInParam($"TaxRate_{n}", 0);
                db.AddInParam($"Tax_{n}", 0);
                db.AddInParam($"TaxedPrice_{n}", _Price);
                db.AddInParam($"TaxMoney_{n}", _Money);
                db.AddInParam($"WarehouseId_{n}", dtDetail.Rows[n]["WarehouseId"]);
                db.AddInParam($"WarehouseNo_{n}", dtDetail.Rows[n]["WarehouseNo"]);
                db.AddInParam($"WarehouseName_{n}", dtDetail.Rows[n]["WarehouseName"]);
                db.AddInParam($"ProductType_{n}", "");
                db.AddInParam($"RedWord_{n}", "F");
                db.AddInParam($"Standard_{n}", "");
                db.AddInParam($"Model_{n}", "");
                db.AddInParam($"JobNumber_{n}", "");
                db.AddInParam($"OutFactoryDate_{n}", "");
                db.AddInParam($"UsefulEndDate_{n}", "");
                int usedType = GetUsedType(optType, qty);
                db.AddInParam($"UsedType_{n}", usedType);
                db.AddInParam($"AddTime_{n}", DateTime.Now.ToDateTimeStr());
                // Unlike the header loop, n > 0 holds back the first flush, so rows 0 to 10 go
                // together, then 11 to 20. Skipped zero-quantity rows add no statement but still
                // advance n.
                if (n > 0 && n % 10 == 0)//10条数据批量提交一次
                {
                    db.ExecSQL(insertOrderSql);
                    insertOrderSql = "";
                }
            }
            if (!insertOrderSql.IsNullOrEmpty())
            {
                db.ExecSQL(insertOrderSql);
            }
            return result;
        }

        /// <summary>
        /// Returns 1 or 2 from the bill type and the sign of the quantity: XOUT gives 1 unless qty
        /// is negative, and XRTN gives 2 unless qty is positive. For example, an XRTN line with qty
        /// 5 gives 1 and with qty -5 gives 2. A zero quantity keeps the type default.
        /// </summary>
        public int GetUsedType(EnumUpOrderType type, decimal qty)
        {
            int usedType = type == EnumUpOrderType.XOUT ? 1 : 2;

            if (type == EnumUpOrderType.XOUT && qty < 0)
                return 2;
            if (type == EnumUpOrderType.XRTN && qty > 0)
                return 1;
            return usedType;
        }


        /// <summary>
        /// 获取单据类型
        /// </summary>
        /// <param name="erpBillType"></param>
        /// <returns></returns>
        private EnumUpOrderType getBillTypeCode(string erpBillType)
        {
            // Any code other than 8832 and 8855, including an empty string, is treated as XOUT.
            switch (erpBillType)
            {
                case "8832": return EnumUpOrderType.XOUT;
                case "8855": return EnumUpOrderType.XRTN;
                default: return EnumUpOrderType.XOUT;
            }
        }
    }
}
