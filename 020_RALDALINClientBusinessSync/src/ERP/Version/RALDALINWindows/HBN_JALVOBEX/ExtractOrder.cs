/*
 * Copies recent sales orders from the source view into the local RaldalinExtractOrderOriginal
 * header table and the RaldalinExtractOrderItemsOriginal line table. DoWhileOrder checks that bill
 * extraction is enabled, records the start status, empties both tables, then calls
 * GetOriginalSaleOrder once per page until the reported page count is passed. Each page reads
 * header rows with GetSaleIndexOriginalSql and collects their order ids. It then fetches all
 * matching lines in one query built by GetDetailOriginalSql, writes the headers, then the lines.
 * Paging advances on the caller's own parameter object, and any exception after the enabled check
 * is stored as the shop's error status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extension;
using System.Data;
using RALDALIN.Client.Infrastructure.Log;


namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.HBN_JALVOBEX
{
    public class ExtractOrder : global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.BRARIVEL.ExtractOrder 
    {




        /// <summary>
        /// Unlike the stock extraction, paging starts at the caller's pageIndex. On normal
        /// completion, pageParam.pageIndex is left one past the last page read.
        /// </summary>
        public override void DoWhileOrder(IDataBase db, ExtractQueryPageParam pageParam)
        {
            if (!ETLSyncTimesHelper.getSyncExtractState(pageParam.shopId, EnumETLSyncTimesType.bill))
            {
                return;
            }
            try
            {
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.start);
                // Lines are deleted before headers in one statement, so both tables start empty
                // for this run.
                db.ExecSQL("delete from RaldalinExtractOrderItemsOriginal;delete from RaldalinExtractOrderOriginal;");


                PageResult<object> result = new PageResult<object>();
                // The do-while reads at least one page. For example, if paging starts at 1 and the
                // count comes back as 2, pages 1 and 2 are read and the index ends at 3.
                do
                {
                    result = GetOriginalSaleOrder(db, pageParam);
                    pageParam.pageIndex += 1;
                    System.Threading.Thread.Sleep(10);
                } while (pageParam.pageIndex <= result.pageCount);
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.finshed);
            }
            catch (Exception ex)
            {
                // Only the message is recorded, and the exception is not rethrown.
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.error, ex.Message);
            }
        }

        /// <summary>
        /// Header query for orders whose business_date is later than the date 95 days before now.
        /// That date is formatted yyyy-MM-dd and placed in the SQL as a literal. DISTINCT keeps one
        /// row per distinct set of header columns, because the same view also supplies the lines in
        /// GetDetailOriginalSql.
        /// </summary>
        public string GetSaleIndexOriginalSql()
        {
            DateTime billDateRimemberDate = System.DateTime.Now.AddDays(-95);
            // The view name here is fixed in the SQL and is not built from the WELLEVANHelper
            // suffix.
            return @"
                  select DISTINCT
                       Id as ErpOrderId,
                       bill_no as ErpOrderNo,
                       order_type as OrderTypeCode,
                       order_type as OrderType,
                       customer_id as ErpUserId,
                       customer_code as ErpUserCode,
                       customer_name as ErpUserName,
                       business_date as BillDate,
                       business_date as BillCreateTime,
                       business_date as BillUpdateTime
                       from ""invoicing"".""vdj_sales_MSJP""
                    where business_date>'" + billDateRimemberDate.ToString("yyyy-MM-dd") + @"'
                      ";
        }


        /// <summary>
        /// 明细
        /// </summary>

        private string GetDetailOriginalSql(List<string> ids)
        {
            // Line query for one page: every view row whose id is in the page's id list, with
            // UnitRate and UsedType as constant text and the sale unit taken from main_unit. ids
            // is never empty here, because the caller returns early for an empty list.
            return @"
                         select 
                                id as ErpOrderId,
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
                                storage_code as WarehouseId,
                                storage_code as WarehouseNo,
                                storage_name as WarehouseName,
                                '1' as UsedType,
                                batch_no as JobNumber,
                                produced_date as OutFactoryDate,
                                '' as UsefulEndDate
                 from ""invoicing"".""vdj_sales_MSJP""
                  where  id IN (" + ids.ToJoinSqlString() + ")";
        }


        /// <summary>
        /// Copies one page of headers and their lines and returns the page count for the loop in
        /// DoWhileOrder; pageSize in the result echoes the caller's value.
        /// </summary>
        public virtual PageResult<object> GetOriginalSaleOrder(IDataBase db, ExtractQueryPageParam pageParam)
        {
            db.MultiDb.DB.AddInParam("pageIndex", pageParam.pageIndex);
            db.MultiDb.DB.AddInParam("pageSize", 50);
            PageResult<object> resulHt = new PageResult<object>();
     
            resulHt.pageSize = pageParam.pageSize;
            resulHt.pageCount = 0;
            string selectOstrContidtion = GetSaleIndexOriginalSql();
            db.MultiDb.DB.PageSize = pageParam.pageSize;
            // Headers are wrapped as derived table y and ordered by ErpOrderId for paging.
            db.MultiDb.DB.AddSelect("(" + selectOstrContidtion + ")y", "y.ErpOrderId");
            int pageIndex;
            int pageCoung;
            var dtResult = db.MultiDb.DB.GetResultToTable(pageParam.pageIndex, out pageIndex, out pageCoung);
            resulHt.pageCount = pageCoung;
            // Header rows are mapped to RaldalinUploadExtractOrder only to gather the distinct
            // order ids for the line query.
            var ids = dtResult.ToEntitiyList<RaldalinUploadExtractOrder>()
                      .Select(p => p.ErpOrderId)
                      .Distinct()
                      .ToList();

            // An empty page returns before any insert, but it still carries the page count set
            // above.
            if (ids.Count == 0)
            {
                return resulHt;
            }

            // All lines for the page come back in a single query and are used twice: for each
            // header's warehouse and for the line inserts.
            var dtDetailResult = db.MultiDb.DB.GetDataTable(GetDetailOriginalSql(ids));
         

            string strSql = "";
            EnumUpOrderType orderTypeCode = EnumUpOrderType.Sale;
            // Headers are not split into batches; all their INSERTs for the page go out in one
            // ExecSQL after the loop.
            for (int i = 0; i < dtResult.Rows.Count; i++)
            {
                strSql += string.Format(@"INSERT INTO RaldalinExtractOrderOriginal (ErpOrderId, ErpOrderNo, OrderTypeCode, OrderType, ErpUserId, ErpUserCode, ErpUserName, BillDate, BillCreateTime, BillUpdateTime, RedWord, OrderTradeTotal, OrderTotal, OrderTaxTotal, WarehouseId, WarehouseNo, WarehouseName, AddTime) VALUES (@ErpOrderId_{0},@ErpOrderNo_{1},@OrderTypeCode_{2},@OrderType_{3},@ErpUserId_{4},@ErpUserCode_{5},@ErpUserName_{6},@BillDate_{7},@BillCreateTime_{8},@BillUpdateTime_{9},@RedWord_{10},@OrderTradeTotal_{11},@OrderTotal_{12},@OrderTaxTotal_{13},@WarehouseId_{14},@WarehouseNo_{15},@WarehouseName_{16},@AddTime_{17});", i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i);

                string erpOrderId = dtResult.Rows[i]["ErpOrderId"].ToString();
                db.AddInParam(string.Format("ErpOrderId_{0}", i), erpOrderId);
                db.AddInParam(string.Format("ErpOrderNo_{0}", i), dtResult.Rows[i]["ErpOrderNo"]);
                // Every header is stored as EnumUpOrderType.Sale with its description, whatever
                // order_type the view returned.
                db.AddInParam(string.Format("OrderTypeCode_{0}", i), (int)orderTypeCode);
                db.AddInParam(string.Format("OrderType_{0}", i), orderTypeCode.ToDescription());
                db.AddInParam(string.Format("ErpUserId_{0}", i), dtResult.Rows[i]["ErpUserId"]);
                db.AddInParam(string.Format("ErpUserCode_{0}", i), dtResult.Rows[i]["ErpUserCode"]);
                db.AddInParam(string.Format("ErpUserName_{0}", i), dtResult.Rows[i]["ErpUserName"]);
                db.AddInParam(string.Format("BillDate_{0}", i), dtResult.Rows[i]["BillDate"]);
                db.AddInParam(string.Format("BillCreateTime_{0}", i), dtResult.Rows[i]["BillCreateTime"]);
                // Only BillUpdateTime goes through the ToDateTimeStrMiniseconds extension;
                // BillDate and BillCreateTime are passed as read.
                db.AddInParam(string.Format("BillUpdateTime_{0}", i), dtResult.Rows[i]["BillUpdateTime"].ToDateTimeStrMiniseconds());
                // Headers get fixed values: RedWord "F" and all three totals "0".
                db.AddInParam(string.Format("RedWord_{0}", i), "F");
                db.AddInParam(string.Format("OrderTradeTotal_{0}", i), "0");
                db.AddInParam(string.Format("OrderTotal_{0}", i), "0");
                db.AddInParam(string.Format("OrderTaxTotal_{0}", i), "0");
               // Finds this order's lines with a DataTable filter. Single quotes in the id are
               // doubled so the filter expression stays well formed; for example, O'1 becomes
               // 'O''1'.
               var resuaRows=dtDetailResult.Select(" ErpOrderId='"+erpOrderId.Replace("'", "''")+@"' ");
               // The header's warehouse comes from its first matching line. An order with no line
               // row leaves resuaRows empty, the index throws, and DoWhileOrder records the error.
               string WarehouseId=resuaRows[0]["WarehouseId"].ToString();
               string WarehouseNo = resuaRows[0]["WarehouseNo"].ToString();
               string WarehouseName = resuaRows[0]["WarehouseName"].ToString();

                db.AddInParam(string.Format("WarehouseId_{0}", i), WarehouseId);
                db.AddInParam(string.Format("WarehouseNo_{0}", i), WarehouseNo);
                db.AddInParam(string.Format("WarehouseName_{0}", i), WarehouseName);
                db.AddInParam(string.Format("AddTime_{0}", i), System.DateTime.Now.ToString());
            }
            if (!string.IsNullOrEmpty(strSql))      
            {
                db.ExecSQL(strSql);
            }
            // strSql is reset so the line inserts start a new batch after the headers were sent.
            strSql = "";
            for (int i = 0; i < dtDetailResult.Rows.Count; i++)
            {
                // Line parameter names use the same row-index suffix scheme as the headers; for
                // example, row 3 binds @ErpOrderId_3 through @AddTime_3.
                strSql += string.Format(@"INSERT INTO RaldalinExtractOrderItemsOriginal (ErpOrderId, ErpOrderNo, ErpProductId, ErpProductNo, ErpProductName, ErpProductBrandName, UnitId, UnitName, UnitBarCode, SaleUnitId, SaleUnitName, SaleUnitBarCode, Qty, SaleQty, UnitRate, Price, Money, Discount, DisPrice, DisMoney, TaxRate, Tax, TaxedPrice, TaxMoney, WarehouseId, WarehouseNo, WarehouseName, ProductType, RedWord, Standard, Model, JobNumber, OutFactoryDate, UsefulEndDate, UsedType, AddTime) 
                        VALUES (@ErpOrderId_{0},@ErpOrderNo_{1},@ErpProductId_{2},@ErpProductNo_{3},@ErpProductName_{4},@ErpProductBrandName_{5},@UnitId_{6},@UnitName_{7},@UnitBarCode_{8},@SaleUnitId_{9},@SaleUnitName_{10},@SaleUnitBarCode_{11},@Qty_{12},@SaleQty_{13},@UnitRate_{14},@Price_{15},@Money_{16},@Discount_{17},@DisPrice_{18},@DisMoney_{19},@TaxRate_{20},@Tax_{21},@TaxedPrice_{22},@TaxMoney_{23},@WarehouseId_{24},@WarehouseNo_{25},@WarehouseName_{26},@ProductType_{27},@RedWord_{28},@Standard_{29},@Model_{30},@JobNumber_{31},@OutFactoryDate_{32},@UsefulEndDate_{33},@UsedType_{34},@AddTime_{35});", i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i);

                db.AddInParam(string.Format("ErpOrderId_{0}", i), dtDetailResult.Rows[i]["ErpOrderId"]);
                db.AddInParam(string.Format("ErpOrderNo_{0}", i), dtDetailResult.Rows[i]["ErpOrderNo"]);
                db.AddInParam(string.Format("ErpProductId_{0}", i), dtDetailResult.Rows[i]["ErpProductId"]);
                db.AddInParam(string.Format("ErpProductNo_{0}", i), dtDetailResult.Rows[i]["ErpProductNo"]);
                db.AddInParam(string.Format("ErpProductName_{0}", i), dtDetailResult.Rows[i]["ErpProductName"]);
                db.AddInParam(string.Format("ErpProductBrandName_{0}", i), "");

                db.AddInParam(string.Format("UnitId_{0}", i), dtDetailResult.Rows[i]["UnitId"]);
                db.AddInParam(string.Format("UnitName_{0}", i), dtDetailResult.Rows[i]["UnitName"]);
                db.AddInParam(string.Format("UnitBarCode_{0}", i), "");

                db.AddInParam(string.Format("SaleUnitId_{0}", i), dtDetailResult.Rows[i]["SaleUnitId"]);
                db.AddInParam(string.Format("SaleUnitName_{0}", i), dtDetailResult.Rows[i]["SaleUnitName"]);
                db.AddInParam(string.Format("SaleUnitBarCode_{0}", i), "");

                // UsedType is computed here and replaces the constant selected in the query: 1
                // when Qty parses above zero, otherwise 2. So Qty 5 gives 1, and Qty 0 or -2 gives
                // 2. "Qty" also matches the lower-case qty alias through the case-insensitive
                // column lookup.
                int isProent = (dtDetailResult.Rows[i]["Qty"].ToString().ToDecimal() > 0 ? 1 : 2);
                db.AddInParam(string.Format("Qty_{0}", i), dtDetailResult.Rows[i]["Qty"]);
                db.AddInParam(string.Format("SaleQty_{0}", i), dtDetailResult.Rows[i]["SaleQty"]);
                db.AddInParam(string.Format("UnitRate_{0}", i), dtDetailResult.Rows[i]["UnitRate"]);
                // Price and Money are parsed once and reused. With Discount fixed at 1 and TaxRate
                // and Tax at 0, DisPrice and TaxedPrice repeat Price, and DisMoney and TaxMoney
                // repeat Money. For example, 12.5 and 25 are each stored three times.
                var price = dtDetailResult.Rows[i]["Price"].ToString().ToDecimalIfNull(0);
                var money = dtDetailResult.Rows[i]["Money"].ToString().ToDecimalIfNull(0);
                db.AddInParam(string.Format("Price_{0}", i), price);
                db.AddInParam(string.Format("Money_{0}", i), money);
                db.AddInParam(string.Format("Discount_{0}", i), 1);
                db.AddInParam(string.Format("DisPrice_{0}", i), price);
                db.AddInParam(string.Format("DisMoney_{0}", i), money);
                db.AddInParam(string.Format("TaxRate_{0}", i), 0);
                db.AddInParam(string.Format("Tax_{0}", i), 0);
                db.AddInParam(string.Format("TaxedPrice_{0}", i),price);
                db.AddInParam(string.Format("TaxMoney_{0}", i),money);

                // Warehouse, JobNumber and date fields are copied from the line row as read.
                db.AddInParam(string.Format("WarehouseId_{0}", i), dtDetailResult.Rows[i]["WarehouseId"]);
                db.AddInParam(string.Format("WarehouseNo_{0}", i), dtDetailResult.Rows[i]["WarehouseNo"]);
                db.AddInParam(string.Format("WarehouseName_{0}", i), dtDetailResult.Rows[i]["WarehouseName"]);
                db.AddInParam(string.Format("ProductType_{0}", i), "");
                db.AddInParam(string.Format("RedWord_{0}", i), "F");
                db.AddInParam(string.Format("Standard_{0}", i), "");
                db.AddInParam(string.Format("Model_{0}", i), "");
                db.AddInParam(string.Format("JobNumber_{0}", i), dtDetailResult.Rows[i]["JobNumber"]);
                db.AddInParam(string.Format("OutFactoryDate_{0}", i), dtDetailResult.Rows[i]["OutFactoryDate"]);
                db.AddInParam(string.Format("UsefulEndDate_{0}", i), dtDetailResult.Rows[i]["UsefulEndDate"]);
                db.AddInParam(string.Format("UsedType_{0}", i), isProent);
                db.AddInParam(string.Format("AddTime_{0}", i), System.DateTime.Now.ToString());


                // Same batching as the stock copy: the first flush is at i = 20 with 21
                // statements, then one every 20 rows. For example, 45 lines flush after rows 0–20
                // and 21–40, leaving rows 41–44 for the call below.
                if (i > 0 && i % 20 == 0)
                {
                   db.ExecSQL(strSql);
                    strSql = "";
                }
            }

            // Sends any lines left after the last flush; it is skipped when the page had no lines.
            if (!string.IsNullOrEmpty(strSql))
            {
                db.ExecSQL(strSql);
            }
            return resulHt;
        }


    }
}
