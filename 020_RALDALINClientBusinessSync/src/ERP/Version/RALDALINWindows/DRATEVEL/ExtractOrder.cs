/*
 * Copies recent sales bills from the ERP database into two local staging tables, one for bill
 * headers and one for bill lines. DoWhileOrder checks that the bill extract is active for the
 * shop, records start, clears both tables once, then calls GetOriginalSaleOrder page by page until
 * the reported page count is passed, and records finished or the error message. Each page reads
 * headers through the paging helper on db.MultiDb.DB, fetches all lines of those bills in one
 * detail query, and writes both through db with index-numbered parameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK.JalveVan;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.DRATEVEL
{
    public class ExtractOrder : global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.BRARIVEL.ExtractOrder
    {

        /// <summary>
        /// Runs one full extract for pageParam.shopId; an exception from any page stops the paging,
        /// leaves rows already inserted in place and is recorded with its message through the
        /// status helper instead of reaching the caller.
        /// </summary>
        public override void DoWhileOrder(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // When the bill extract is not active for this shop, nothing is cleared or read.
            if (!ETLSyncTimesHelper.getSyncExtractState(pageParam.shopId, EnumETLSyncTimesType.bill))
            {
                return;
            }
            try
            {
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.start);
                // Clearing happens once before the first page, so each run replaces the previous
                // staging contents; lines are deleted before their headers.
                db.ExecSQL("delete from RaldalinExtractOrderItemsOriginal;delete from RaldalinExtractOrderOriginal;");
                PageResult<object> result = new PageResult<object>();
                // The body runs at least once, starting from the caller's pageIndex, and stops
                // when pageIndex passes the page count from the last call: with 3 pages and a
                // start of 1, pages 1, 2 and 3 are read; with a reported count of 0 only the first
                // call is made.
                do
                {
                    result = this.GetOriginalSaleOrder(db, pageParam);
                    pageParam.pageIndex++;
                    System.Threading.Thread.Sleep(10);
                }
                while (pageParam.pageIndex <= result.pageCount);
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.finshed);
            }
            catch (Exception ex)
            {
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.error, ex.Message);
            }
        }

        /// <summary>
        /// 订单表
        /// </summary>
        public string GetSaleIndexOriginalSql()
        {
            // The cutoff is the current local date minus 95 days, written as a yyyy-MM-dd literal
            // into the SQL, so the window moves with every run.
            var time = DateTime.Now.AddDays(-95);
            // DISTINCT merges rows of the table that agree on all selected header columns, so a
            // bill stored on several rows yields one header when those columns match; the billtype
            // values are overwritten when headers are written.
            return @"
                  select DISTINCT
                    bill_id as ErpOrderId,
                    bill_no as ErpOrderNo,
                    billtype as OrderTypeCode,
                    billtype as OrderType,
                    customer_id as ErpUserId,
                    customer_code as ErpUserCode,
                    customer_name as ErpUserName,
                    business_date as BillDate,
                    business_date as BillCreateTime,
                    business_date as BillUpdateTime
                    from invoicing.sales_s1054_2025
                    where business_date>'" + time.ToString("yyyy-MM-dd") + @"'
                      ";

        }
        /// <summary>
        /// 订单详情
        /// </summary>
        private string GetDetailOriginalSql(List<string> ids)
        {
            // Returns every row of the same table whose bill_id is in ids, which ToJoinSqlString
            // turns into the IN list. The main unit serves as both unit and sale unit with a fixed
            // rate of '1', unit_num fills both quantities, and category, barcode and useful end
            // date are empty strings; the '1' for UsedType is replaced by the quantity rule when
            // lines are written.
            return @"
                     select 
                                 bill_id as ErpOrderId,
                                 bill_no as ErpOrderNo,
                                 billtype as OrderTypeCode,
                                 goods_id as  ErpProductId,
                                 goods_code as ErpProductNo,
                                 goods_name as ErpProductName,
                                 '' as ErpProductCategoryId,
                                 main_unit as UnitName,
                                 main_unit as UnitId,
                                 '' as SaleUnitBarCode,
                                 unit_num as qty,
                                 unit_num as Saleqty,
                                 '1' as UnitRate,
                                 main_unit as SaleUnitId,
                                 main_unit as SaleUnitName,
                                 tax_price as Price,
                                 tax_amount as Money,
                                 storage_Id as WarehouseId,
                                 storage_name as WarehouseNo,
                                 storage_name as WarehouseName,
                                 '1' as UsedType,
                                 batch_no as JobNumber,
                                 produced_date as OutFactoryDate,
                                 '' as UsefulEndDate
                     from  invoicing.sales_s1054_2025 
                  where  bill_id IN (" + ids.ToJoinSqlString() + ")";

        }
        /// <summary>
        /// 获取明细
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public virtual PageResult<object> GetOriginalSaleOrder(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // Paging parameters go to db.MultiDb.DB, the side used for reading, while the inserts
            // below go to db itself.
            db.MultiDb.DB.AddInParam("pageIndex", pageParam.pageIndex);
            db.MultiDb.DB.AddInParam("pageSize", 50);
            PageResult<object> result = new PageResult<object>
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,//默认为0
            };
            db.MultiDb.DB.PageSize = pageParam.pageSize;

            // The header query is wrapped as derived table y and paged in y.ErpOrderId order.
            db.MultiDb.DB.AddSelect("(" + this.GetSaleIndexOriginalSql() + ")y", "y.ErpOrderId");
            var dt = db.MultiDb.DB.GetResultToTable(pageParam.pageIndex, out int recordCount, out int pageCount);
            // The page count is stored before the empty check so DoWhileOrder still learns how
            // many pages exist.
            result.pageCount = pageCount;


            string detailSql = "";
            // Header rows are mapped to entities only to collect their distinct bill ids, which
            // drive one detail query for the whole page.
            List<string> ids = dt.ToEntitiyList<RaldalinUploadExtractOrder>().Select(p => p.ErpOrderId).Distinct().ToList();
            // An empty page returns without running the detail query or any insert.
            if (ids.Count == 0)
            {
                return result;
            }
            var dtDetail = db.MultiDb.DB.GetDataTable(this.GetDetailOriginalSql(ids));


            // Every header is written as a sales delivery: the enum's numeric value becomes
            // OrderTypeCode and its description OrderType.
            EnumUpOrderType m_orderType = EnumUpOrderType.salesDelivery;

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Each header appends one INSERT whose parameters carry the row index as suffix,
                // so all headers of the page fit in one batch without name clashes; row 2 uses
                // @ErpOrderId_2, @ErpOrderNo_2 and so on.
                detailSql += string.Format(@"INSERT INTO RaldalinExtractOrderOriginal (ErpOrderId, ErpOrderNo, OrderTypeCode, OrderType, ErpUserId, ErpUserCode, ErpUserName, BillDate, BillCreateTime, BillUpdateTime, RedWord, OrderTradeTotal, OrderTotal, OrderTaxTotal, WarehouseId, WarehouseNo, WarehouseName, AddTime) VALUES (@ErpOrderId_{0},@ErpOrderNo_{1},@OrderTypeCode_{2},@OrderType_{3},@ErpUserId_{4},@ErpUserCode_{5},@ErpUserName_{6},@BillDate_{7},@BillCreateTime_{8},@BillUpdateTime_{9},@RedWord_{10},@OrderTradeTotal_{11},@OrderTotal_{12},@OrderTaxTotal_{13},@WarehouseId_{14},@WarehouseNo_{15},@WarehouseName_{16},@AddTime_{17});", i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i);


                string ErpOrderId = dt.Rows[i]["ErpOrderId"].ToString();
                db.AddInParam(string.Format("ErpOrderId_{0}", i), ErpOrderId);
                db.AddInParam(string.Format("ErpOrderNo_{0}", i), dt.Rows[i]["ErpOrderNo"]);
                db.AddInParam(string.Format("OrderTypeCode_{0}", i), (int)m_orderType);
                db.AddInParam(string.Format("OrderType_{0}", i), m_orderType.ToDescription());
                db.AddInParam(string.Format("ErpUserId_{0}", i), dt.Rows[i]["ErpUserId"]);
                db.AddInParam(string.Format("ErpUserCode_{0}", i), dt.Rows[i]["ErpUserCode"]);
                db.AddInParam(string.Format("ErpUserName_{0}", i), dt.Rows[i]["ErpUserName"]);

                db.AddInParam(string.Format("BillDate_{0}", i), dt.Rows[i]["BillDate"]);
                db.AddInParam(string.Format("BillCreateTime_{0}", i), dt.Rows[i]["BillCreateTime"]);
                // Only BillUpdateTime passes through ToDateTimeStrMiniseconds; BillDate and
                // BillCreateTime are passed as read.
                db.AddInParam(string.Format("BillUpdateTime_{0}", i), dt.Rows[i]["BillUpdateTime"].ToDateTimeStrMiniseconds());

                // Headers always get RedWord F and 0 for all three totals.
                db.AddInParam(string.Format("RedWord_{0}", i), "F");
                db.AddInParam(string.Format("OrderTradeTotal_{0}", i), "0");
                db.AddInParam(string.Format("OrderTotal_{0}", i), "0");
                db.AddInParam(string.Format("OrderTaxTotal_{0}", i), "0");

                // The header warehouse comes from the first line of the same bill, found with a
                // DataTable filter on ErpOrderId; a bill with no matching line makes
                // WarehouseRows[0] throw, which ends the run through DoWhileOrder's catch.
                var WarehouseRows = dtDetail.Select(" ErpOrderId='" + ErpOrderId + "' ");
                string WarehouseId = WarehouseRows[0]["WarehouseId"].ToString();
                string WarehouseNo = WarehouseRows[0]["WarehouseNo"].ToString();
                string WarehouseName = WarehouseRows[0]["WarehouseName"].ToString();

                db.AddInParam(string.Format("WarehouseId_{0}", i), WarehouseId);
                db.AddInParam(string.Format("WarehouseNo_{0}", i), WarehouseNo);
                db.AddInParam(string.Format("WarehouseName_{0}", i), WarehouseName);
                // AddTime is the current local time in the culture's default format.
                db.AddInParam(string.Format("AddTime_{0}", i), DateTime.Now.ToString());

            }



            // All headers of the page are inserted in one statement before any line.
            if (!detailSql.IsNullOrEmpty())
            {
                db.ExecSQL(detailSql);
            }

            // Line parameters reuse the same name pattern, indexed by the line's position in
            // dtDetail.
            detailSql = "";
            for (int i = 0; i < dtDetail.Rows.Count; i++)
            {
                detailSql += string.Format(@"INSERT INTO RaldalinExtractOrderItemsOriginal (ErpOrderId, ErpOrderNo, ErpProductId, ErpProductNo, ErpProductName, ErpProductBrandName, UnitId, UnitName, UnitBarCode, SaleUnitId, SaleUnitName, SaleUnitBarCode, Qty, SaleQty, UnitRate, Price, Money, Discount, DisPrice, DisMoney, TaxRate, Tax, TaxedPrice, TaxMoney, WarehouseId, WarehouseNo, WarehouseName, ProductType, RedWord, Standard, Model, JobNumber, OutFactoryDate, UsefulEndDate, UsedType, AddTime) 
                        VALUES (@ErpOrderId_{0},@ErpOrderNo_{1},@ErpProductId_{2},@ErpProductNo_{3},@ErpProductName_{4},@ErpProductBrandName_{5},@UnitId_{6},@UnitName_{7},@UnitBarCode_{8},@SaleUnitId_{9},@SaleUnitName_{10},@SaleUnitBarCode_{11},@Qty_{12},@SaleQty_{13},@UnitRate_{14},@Price_{15},@Money_{16},@Discount_{17},@DisPrice_{18},@DisMoney_{19},@TaxRate_{20},@Tax_{21},@TaxedPrice_{22},@TaxMoney_{23},@WarehouseId_{24},@WarehouseNo_{25},@WarehouseName_{26},@ProductType_{27},@RedWord_{28},@Standard_{29},@Model_{30},@JobNumber_{31},@OutFactoryDate_{32},@UsefulEndDate_{33},@UsedType_{34},@AddTime_{35});", i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i);

                db.AddInParam(string.Format("ErpOrderId_{0}", i), dtDetail.Rows[i]["ErpOrderId"]);
                db.AddInParam(string.Format("ErpOrderNo_{0}", i), dtDetail.Rows[i]["ErpOrderNo"]);
                db.AddInParam(string.Format("ErpProductId_{0}", i), dtDetail.Rows[i]["ErpProductId"]);
                db.AddInParam(string.Format("ErpProductNo_{0}", i), dtDetail.Rows[i]["ErpProductNo"]);
                db.AddInParam(string.Format("ErpProductName_{0}", i), dtDetail.Rows[i]["ErpProductName"]);
                db.AddInParam(string.Format("ErpProductBrandName_{0}", i), "");
                db.AddInParam(string.Format("UnitId_{0}", i), dtDetail.Rows[i]["UnitId"]);
                db.AddInParam(string.Format("UnitName_{0}", i), dtDetail.Rows[i]["UnitName"]);
                db.AddInParam(string.Format("UnitBarCode_{0}", i), "");
                db.AddInParam(string.Format("SaleUnitId_{0}", i), dtDetail.Rows[i]["SaleUnitId"]);
                db.AddInParam(string.Format("SaleUnitName_{0}", i), dtDetail.Rows[i]["SaleUnitName"]);
                db.AddInParam(string.Format("SaleUnitBarCode_{0}", i), "");

                // UsedType follows the quantity sign: 1 when Qty is above 0, otherwise 2, so a
                // line of 3 gives 1 and a line of 0 or -2 gives 2. The SQL alias is qty, and
                // DataRow lookup by name falls back to a case-insensitive match, so Qty finds it.
                int ArhiveMode = 2;
                if (dtDetail.Rows[i]["Qty"].ToString().ToDecimal() > 0)
                {
                    ArhiveMode = 1;
                }
                // Price and Money go through ToDecimalIfNull(0) and are reused for the discounted
                // and taxed columns, with discount 1 and tax rate and tax 0, so all three price
                // pairs carry the same values.
                decimal Price = dtDetail.Rows[i]["Price"].ToString().ToDecimalIfNull(0);
                decimal Money = dtDetail.Rows[i]["Money"].ToString().ToDecimalIfNull(0);

                db.AddInParam(string.Format("Qty_{0}", i), dtDetail.Rows[i]["Qty"]);
                db.AddInParam(string.Format("SaleQty_{0}", i), dtDetail.Rows[i]["SaleQty"]);
                db.AddInParam(string.Format("UnitRate_{0}", i), dtDetail.Rows[i]["UnitRate"]);

                db.AddInParam(string.Format("Price_{0}", i), Price);
                db.AddInParam(string.Format("Money_{0}", i), Money);

                db.AddInParam(string.Format("Discount_{0}", i), 1);
                db.AddInParam(string.Format("DisPrice_{0}", i), Price);
                db.AddInParam(string.Format("DisMoney_{0}", i), Money);

                db.AddInParam(string.Format("TaxRate_{0}", i), 0);
                db.AddInParam(string.Format("Tax_{0}", i), 0);
                db.AddInParam(string.Format("TaxedPrice_{0}", i), Price);
                db.AddInParam(string.Format("TaxMoney_{0}", i), Money);

                db.AddInParam(string.Format("WarehouseId_{0}", i), dtDetail.Rows[i]["WarehouseId"]);
                db.AddInParam(string.Format("WarehouseNo_{0}", i), dtDetail.Rows[i]["WarehouseNo"]);
                db.AddInParam(string.Format("WarehouseName_{0}", i), dtDetail.Rows[i]["WarehouseName"]);

                db.AddInParam(string.Format("ProductType_{0}", i), "");
                db.AddInParam(string.Format("RedWord_{0}", i), "F");
                db.AddInParam(string.Format("Standard_{0}", i), "");
                db.AddInParam(string.Format("Model_{0}", i), "");

                db.AddInParam(string.Format("JobNumber_{0}", i), dtDetail.Rows[i]["JobNumber"]);
                db.AddInParam(string.Format("OutFactoryDate_{0}", i), dtDetail.Rows[i]["OutFactoryDate"]);
                db.AddInParam(string.Format("UsefulEndDate_{0}", i), dtDetail.Rows[i]["UsefulEndDate"]);

                db.AddInParam(string.Format("UsedType_{0}", i), ArhiveMode);
                db.AddInParam(string.Format("AddTime_{0}", i), DateTime.Now.ToString());
                // Lines are flushed in batches: the first flush comes at i = 20 with 21
                // statements, later ones every 20 rows, so 45 lines go out as 21, 20 and 4, the
                // last through the check after the loop.
                if (i > 0 && i % 20 == 0)
                {
                    db.ExecSQL(detailSql);
                    detailSql = "";
                }
            }
            if (!detailSql.IsNullOrEmpty())
            {
                db.ExecSQL(detailSql);
            }


            // The result carries only paging information; the rows themselves stay in the staging
            // tables.
            return result;
        }
    }
}
