/*
 * Copies recent sales and sales-return documents, with their line items, from the source ERP
 * tables into the RaldalinExtractOrderOriginal and RaldalinExtractOrderItemsOriginal staging
 * tables. DoWhileOrder runs only when the sync-state helper allows a bill extraction, marks the
 * run as started, empties both staging tables, and then asks GetOriginalSaleOrder for one page at
 * a time. Each page call reads distinct order headers, loads their lines with a single IN query,
 * and writes both as batched parameterised INSERT statements. The page count each call returns
 * ends the loop, and the outcome is recorded as finished or error.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.XGJJXC
{
    /// <summary>
    /// 单据提取 
    /// </summary>
    public class ExtractOrder : Client.Business.Sync.ERP.Version.RALDALINWindows.Base.ExtractOrder
    {

        /// <summary>
        /// Every step shares the one db object, and pageParam.pageIndex is advanced in place, so
        /// the caller's parameter object is left pointing past the last page. Any exception is
        /// recorded with its stack trace and not rethrown.
        /// </summary>
        public override void DoWhileOrder(IDataBase db, Client.Model.QueryParam.ExtractQueryPageParam pageParam)
        {

            //是否满足拉取条件
            if (!(ETLSyncTimesHelper.getSyncExtractState(pageParam.shopId, EnumETLSyncTimesType.bill)))
                return;
            //以下才允许调用
            try
            {
                // The state is set to start before any deletion, so a failure anywhere afterwards
                // is still reported as error for this shop.
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.start);
                //清空
                db.ExecSQL("delete from RaldalinExtractOrderItemsOriginal;delete from RaldalinExtractOrderOriginal;");

                // The do-while makes at least one call even when there is no data. An empty first
                // page returns pageCount 0, and pageIndex, now past 0, stops the loop.
                var res = new PageResult<object>();
                //进入页面循环
                do
                {

                    res = GetOriginalSaleOrder(db, pageParam);
                    // Example: starting at page 1 with pageCount 3, pages 1, 2 and 3 are fetched,
                    // and the loop ends when pageIndex becomes 4.
                    pageParam.pageIndex++;
                    System.Threading.Thread.Sleep(10);
                } while (pageParam.pageIndex <= res.pageCount);

                //清空上传更新
                clearBillChange(db);
                // Finished is written only after every page and clearBillChange have completed
                // without throwing.
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.finshed);
            }
            catch (Exception ex)
            {
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.error, ex.StackTrace);
            }

        }

        /// <summary>
        /// Produces one header row per order number and date window. DISTINCT collapses the
        /// per-line rows of 商品销售 into one row, as long as their header columns agree. The functions
        /// iif, format and CDate are Access/Jet SQL. Date and time are joined as "yyyy-MM-dd
        /// HH:mm:ss" text.
        /// </summary>
        public string GetSaleIndexOriginalSql()
        {
            // Only documents dated after a rolling cutoff 250 days before now are extracted. The
            // cutoff is inlined as a date literal, not passed as a parameter.
            DateTime date = DateTime.Now.AddDays(-250);
            return $@"
                 select DISTINCT
                a.出库单号 as ErpOrderId,
                a.出库单号 as ErpOrderNo,
                iif(a.出库类别=0,'销售单','销售退货单') as OrderTypeCode,
                iif(a.出库类别=0,'销售单','销售退货单') as OrderType,
                a.购货单位 as ErpUserId,
                b.编号 as ErpUserCode,
                b.单位名称 as ErpUserName,
                (format(a.发生日期,'yyyy-MM-dd') + ' ' + format(a.发生时间,'HH:mm:ss')) as BillDate,
                (format(a.发生日期,'yyyy-MM-dd') + ' ' + format(a.发生时间,'HH:mm:ss')) as BillCreateTime,
                (format(a.发生日期,'yyyy-MM-dd') + ' ' + format(a.发生时间,'HH:mm:ss')) as BillUpdateTime
                from 商品销售 as a LEFT JOIN 客户档案 as b ON a.购货单位=b.编号
                where 发生日期 > CDate('{date.ToString("yyyy-MM-dd")}')
                      ";
        }


        /// <summary>
        /// Fetches every line for the given order numbers in a single query. The INNER JOIN drops
        /// lines whose product code has no 商品档案 row. Unit rate, unit ids and the batch or date
        /// fields are fixed constants. Warehouse name comes from a correlated lookup.
        /// </summary>
        private string GetDetailOriginalSql(List<string> ids)
        {
            return $@"
                     select 
                        a.出库单号 as ErpOrderId,
                        a.出库单号 as ErpOrderNo,
                        iif(a.出库类别=0,'销售单','销售退货单') as OrderTypeCode,
                        a.商品编码 as  ErpProductId,
                        b.商品编码 as ErpProductNo,
                        b.商品名称 as ErpProductName,
                        '' as ErpProductCategoryId,
                        b.单位 as UnitName,
                        0 as UnitId,
                        b.商品条码 as SaleUnitBarCode,
                        a.数量 as qty,
                        a.数量 as Saleqty,
                        1 as UnitRate,
                        0 as SaleUnitId,
                        b.单位 as SaleUnitName,
                        a.售价 as Price,
                        a.总价 as [Money],
                        a.发货仓库 as WarehouseId,
                        a.发货仓库 as WarehouseNo,
                        (SELECT 仓库名称 FROM 仓库档案 WHERE 编号=a.发货仓库) as WarehouseName,
                        iif(a.出库类别=0,1,2) as UsedType,
                        '' as JobNumber,
                        '' as OutFactoryDate,
                        '' as UsefulEndDate
                        from  商品销售 as a INNER JOIN 商品档案 as b on a.商品编码 = b.商品编码
                        where  a.出库单号 IN ({ids.ToJoinSqlString() })";
        }



        /// <summary>
        /// 获取原始的销售单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        public virtual PageResult<object> GetOriginalSaleOrder(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // Paging comes from PageSize and the page index passed to GetResultToTable below.
            db.MultiDb.DB.AddInParam("pageIndex", pageParam.pageIndex);
            db.MultiDb.DB.AddInParam("pageSize", 50);

            // Starts with pageCount 0, so an empty page returns a result that ends the caller's
            // loop.
            Client.Model.PageResult<object> res = new Model.PageResult<object>() { pageSize = pageParam.pageSize, pageCount = 0 };

            db.MultiDb.DB.PageSize = pageParam.pageSize;
            // Wraps the header query as derived table y, paged on y.ErpOrderId.
            db.MultiDb.DB.AddSelect($"({GetSaleIndexOriginalSql()})y", "y.ErpOrderId");

            var ds = db.MultiDb.DB.GetResultToTable(pageParam.pageIndex, out int total, out int pageCount);
            if (ds == null || ds.Rows.Count <= 0)
            {
                return res;
            }
            res.pageCount = pageCount;
            // The distinct order numbers from this page alone bound the detail query, so lines are
            // loaded only for orders written on this page.
            var ids = ds.ToEntitiyList<RaldalinUploadExtractOrder>().Select(p => p.ErpOrderId).Distinct().ToList();
            var dsItems = db.MultiDb.DB.GetDataTable(GetDetailOriginalSql(ids)); ;
            var sql = "";
            //开始写入
            for (int i = 0; i < ds.Rows.Count; i++)
            {
                // Each row gets its own suffix _i on every parameter name. This lets the whole
                // page travel as one multi-statement batch without name clashes.
                sql += $"INSERT INTO RaldalinExtractOrderOriginal (ErpOrderId, ErpOrderNo, OrderTypeCode, OrderType, ErpUserId, ErpUserCode, ErpUserName, BillDate, BillCreateTime, BillUpdateTime, RedWord, OrderTradeTotal, OrderTotal, OrderTaxTotal, WarehouseId, WarehouseNo, WarehouseName, AddTime) VALUES (@ErpOrderId_{i},@ErpOrderNo_{i},@OrderTypeCode_{i},@OrderType_{i},@ErpUserId_{i},@ErpUserCode_{i},@ErpUserName_{i},@BillDate_{i},@BillCreateTime_{i},@BillUpdateTime_{i},@RedWord_{i},@OrderTradeTotal_{i},@OrderTotal_{i},@OrderTaxTotal_{i},@WarehouseId_{i},@WarehouseNo_{i},@WarehouseName_{i},@AddTime_{i});";

                // The SQL text "销售单" or "销售退货单" is turned into the enum. Its integer value and
                // description are stored instead of the raw text.
                var erpBillTypeNo = getBillTypeCode(ds.Rows[i]["OrderTypeCode"].ToString());
                var billId = ds.Rows[i]["ErpOrderId"].ToString();
                db.AddInParam($"ErpOrderId_{i}", billId);
                db.AddInParam($"ErpOrderNo_{i}", ds.Rows[i]["ErpOrderNo"]);
                db.AddInParam($"OrderTypeCode_{i}", (int)erpBillTypeNo);
                db.AddInParam($"OrderType_{i}", erpBillTypeNo.ToDescription());
                db.AddInParam($"ErpUserId_{i}", ds.Rows[i]["ErpUserId"]);
                db.AddInParam($"ErpUserCode_{i}", ds.Rows[i]["ErpUserCode"]);
                db.AddInParam($"ErpUserName_{i}", ds.Rows[i]["ErpUserName"]);
                db.AddInParam($"BillDate_{i}", ds.Rows[i]["BillDate"].ToDateTimeStr());
                db.AddInParam($"BillCreateTime_{i}", ds.Rows[i]["BillCreateTime"].ToDateTimeStr());
                db.AddInParam($"BillUpdateTime_{i}", ds.Rows[i]["BillUpdateTime"].ToDateTimeStrMiniseconds());
                // The header is written with fixed defaults: not red-word ("F") and zero totals.
                // Only the warehouse comes from the lines.
                db.AddInParam($"RedWord_{i}", "F");
                db.AddInParam($"OrderTradeTotal_{i}", "0");
                db.AddInParam($"OrderTotal_{i}", "0");
                db.AddInParam($"OrderTaxTotal_{i}", "0");
                //提取首条记录的仓库
                var dr = dsItems.Select($@" ErpOrderId='{billId}' ");
                // The warehouse comes from the first matching line. If the join dropped all of an
                // order's lines, all three values become empty strings.
                var warehouseId = dr.Length > 0 ? dr[0]["WarehouseId"].ToString() : "";
                var warehouseNo = dr.Length > 0 ? dr[0]["WarehouseNo"].ToString() : "";
                var warehouseName = dr.Length > 0 ? dr[0]["WarehouseName"].ToString() : "";
                db.AddInParam($"WarehouseId_{i}", warehouseId);
                db.AddInParam($"WarehouseNo_{i}", warehouseNo);
                db.AddInParam($"WarehouseName_{i}", warehouseName);
                db.AddInParam($"AddTime_{i}", DateTime.Now.ToDateTimeStr());

            }
            //批量写入原始数据
            if (!sql.IsNullOrEmpty())
            {
                // All headers of the page are inserted in one call. Header and line batches run
                // separately, with no transaction shown.
                db.ExecSQL(sql);
            }



            //开始写入
            sql = "";
            for (int p = 0; p < dsItems.Rows.Count; p++)
            {
                // FormatWith receives p thirty-six times to fill placeholders {0}..{35}. Every
                // parameter of row 7, for example, becomes @Name_7.
                sql += @"INSERT INTO RaldalinExtractOrderItemsOriginal (
                        ErpOrderId, ErpOrderNo, ErpProductId, ErpProductNo, ErpProductName, ErpProductBrandName, 
                        UnitId, UnitName, UnitBarCode, SaleUnitId, SaleUnitName, SaleUnitBarCode, Qty, SaleQty, UnitRate, 
                        Price, Money, Discount, DisPrice, DisMoney, TaxRate, Tax, TaxedPrice, TaxMoney, 
                        WarehouseId, WarehouseNo, WarehouseName, ProductType, RedWord, Standard, Model, JobNumber, OutFactoryDate, UsefulEndDate,
                        UsedType,AddTime) 
                        VALUES (@ErpOrderId_{0},@ErpOrderNo_{1},@ErpProductId_{2},@ErpProductNo_{3},@ErpProductName_{4},@ErpProductBrandName_{5},@UnitId_{6},@UnitName_{7},@UnitBarCode_{8},@SaleUnitId_{9},@SaleUnitName_{10},@SaleUnitBarCode_{11},@Qty_{12},@SaleQty_{13},@UnitRate_{14},@Price_{15},@Money_{16},@Discount_{17},@DisPrice_{18},@DisMoney_{19},@TaxRate_{20},@Tax_{21},@TaxedPrice_{22},@TaxMoney_{23},@WarehouseId_{24},@WarehouseNo_{25},@WarehouseName_{26},@ProductType_{27},@RedWord_{28},@Standard_{29},@Model_{30},@JobNumber_{31},@OutFactoryDate_{32},@UsefulEndDate_{33},@UsedType_{34},@AddTime_{35});".FormatWith(p, p, p, p, p, p, p, p, p, p, p, p, p, p, p, p, p, p, p, p, p, p, p, p, p, p, p, p, p, p, p, p, p, p, p, p);
                db.AddInParam($"ErpOrderId_{p}", dsItems.Rows[p]["ErpOrderId"]);
                db.AddInParam($"ErpOrderNo_{p}", dsItems.Rows[p]["ErpOrderNo"]);
                db.AddInParam($"ErpProductId_{p}", dsItems.Rows[p]["ErpProductId"]);
                db.AddInParam($"ErpProductNo_{p}", dsItems.Rows[p]["ErpProductNo"]);
                db.AddInParam($"ErpProductName_{p}", dsItems.Rows[p]["ErpProductName"]);
                db.AddInParam($"ErpProductBrandName_{p}", "");
                db.AddInParam($"UnitId_{p}", dsItems.Rows[p]["UnitId"]);
                db.AddInParam($"UnitName_{p}", dsItems.Rows[p]["UnitName"]);
                db.AddInParam($"UnitBarCode_{p}", "");
                db.AddInParam($"SaleUnitId_{p}", dsItems.Rows[p]["SaleUnitId"]);
                db.AddInParam($"SaleUnitName_{p}", dsItems.Rows[p]["SaleUnitName"]);
                db.AddInParam($"SaleUnitBarCode_{p}", "");
                // UsedType is derived from the sign of Qty: above 0 gives 1, while zero or
                // negative gives 2. The UsedType column selected in SQL is not used.
                var typeQty = dsItems.Rows[p]["Qty"].ToString().ToDecimal() > 0 ? 1 : 2;
                db.AddInParam($"Qty_{p}", dsItems.Rows[p]["Qty"]);
                db.AddInParam($"SaleQty_{p}", dsItems.Rows[p]["SaleQty"]);
                db.AddInParam($"UnitRate_{p}", dsItems.Rows[p]["UnitRate"]);
                // Price and money default to 0 when blank. The discounted and taxed fields copy
                // them unchanged, with discount 1 and tax 0.
                var price = dsItems.Rows[p]["Price"].ToString().ToDecimalIfNull(0M);
                var money = dsItems.Rows[p]["Money"].ToString().ToDecimalIfNull(0M);
                db.AddInParam($"Price_{p}", price);
                db.AddInParam($"Money_{p}", money);
                db.AddInParam($"Discount_{p}", 1);
                db.AddInParam($"DisPrice_{p}", price);
                db.AddInParam($"DisMoney_{p}", money);
                db.AddInParam($"TaxRate_{p}", 0);
                db.AddInParam($"Tax_{p}", 0);
                db.AddInParam($"TaxedPrice_{p}", price);
                db.AddInParam($"TaxMoney_{p}", money);
                db.AddInParam($"WarehouseId_{p}", dsItems.Rows[p]["WarehouseId"]);
                db.AddInParam($"WarehouseNo_{p}", dsItems.Rows[p]["WarehouseNo"]);
                db.AddInParam($"WarehouseName_{p}", dsItems.Rows[p]["WarehouseName"]);
                db.AddInParam($"ProductType_{p}", "");
                db.AddInParam($"RedWord_{p}", "F");
                db.AddInParam($"Standard_{p}", "");
                db.AddInParam($"Model_{p}", "");
                db.AddInParam($"JobNumber_{p}", dsItems.Rows[p]["JobNumber"]);
                db.AddInParam($"OutFactoryDate_{p}", dsItems.Rows[p]["OutFactoryDate"]);
                db.AddInParam($"UsefulEndDate_{p}", dsItems.Rows[p]["UsefulEndDate"]);
                db.AddInParam($"UsedType_{p}", typeQty);
                db.AddInParam($"AddTime_{p}", DateTime.Now.ToDateTimeStr());

                // The batch is flushed after row 20, then after rows 40, 60 and so on. With 45
                // lines, rows 0–20 go first, then 21–40, and rows 41–44 are sent by the final
                // flush below.
                if (p > 0 && p % 20 == 0)
                {
                    db.ExecSQL(sql);
                    sql = "";
                }
            }
            //批量写入原始数据
            if (!sql.IsNullOrEmpty())
            {
                db.ExecSQL(sql);
            }
            // Holds this page's pageCount, or 0 when empty. data is left unset.
            return res;
        }

        /// <summary>
        /// 获取对应单据类型
        /// </summary>
        /// <param name="erpBillType"></param>
        /// <returns></returns>
        private EnumUpOrderType getBillTypeCode(string erpBillType)
        {
            // Any text other than the two known labels falls back to the sales type.
            switch (erpBillType)
            {
                case "销售单":
                    return EnumUpOrderType.销售单;
                case "销售退货单":
                    return EnumUpOrderType.销售退货单;
                default:
                    return EnumUpOrderType.销售单;
            }
        }
    }

}
