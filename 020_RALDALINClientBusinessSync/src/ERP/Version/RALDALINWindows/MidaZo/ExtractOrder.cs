/*
 * Copies recent wholesale orders and their lines from the ERP's WHOLEORDER and WHOLEORDERDTL
 * tables into the local staging tables RaldalinExtractOrderOriginal and
 * RaldalinExtractOrderItemsOriginal. DoWhileOrder clears both tables and then calls
 * GetOriginalSaleOrder page by page until the page count reported by the paged header query is
 * passed. Each page reads its headers, then reads all of their lines in one IN query, and writes
 * both through batches of index-suffixed named parameters. getBillTypeCode maps the ERP order flag
 * to sale or sales return, which sets the header type and each line's UsedType.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using System;
using PageResult = RALDALIN.Client.Model.PageResult<object>;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.MidaZo
{
    public class ExtractOrder : Base.ExtractOrder
    {
        /// <summary>
        /// Runs one full order extraction. It reports start, then finished, or an error with the
        /// exception message; exceptions are not rethrown.
        /// </summary>
        public override void DoWhileOrder(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // Returns without any status change when the helper reports that bill extraction
            // should not run for this shop.
            if (!ETLSyncTimesHelper.getSyncExtractState(pageParam.shopId, EnumETLSyncTimesType.bill)) return;
            try
            {
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.start);
                // Lines are deleted before headers, in one batch, so the staging tables are
                // rebuilt from scratch on each run.
                db.ExecSQL("delete from RaldalinExtractOrderItemsOriginal;" + "delete from RaldalinExtractOrderOriginal;");
                var result = new PageResult();
                // pageParam is the caller's object and its pageIndex is advanced in place. The
                // loop stops once pageIndex exceeds the pageCount of the last page read. For
                // example, pageCount 3 gives calls with pageIndex 1, 2 and 3.
                do
                {
                    result = GetOriginalSaleOrder(db, pageParam);
                    pageParam.pageIndex += 1;
                    System.Threading.Thread.Sleep(10);
                } while (pageParam.pageIndex <= result.pageCount);
                // clearBillChange runs only after every page has been written, and before finished
                // is reported.
                clearBillChange(db);
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.finshed);
            }
            catch (Exception ex)
            {
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.error, ex.Message);
            }

        }

        /// <summary>
        /// 获取订单主表SQL
        /// </summary>
        /// <returns></returns>
        public string GetSaleIndexOriginalSql()
        {
           
               // The cutoff is recomputed on every call as 95 days before now, and is embedded as
               // a quoted literal formatted by ToDateTimeStr.
               return @"
                    SELECT 
	                    ordernoID as ErpOrderId,
	                    orderno as ErpOrderNo,
	                    orderflag as OrderTypeCode,
	                    ordertypename as OrderType,
	                    wholesalercodeID as ErpUserId,
	                    wholesalercode as ErpUserCode,
	                    wholesalername as ErpUserName,
	                    stockoutdate as BillDate,
	                    recordDate as BillCreateTime,
	                    modifydate as BillUpdateTime,
	                    wholesalemoney as total
                    FROM WHOLEORDER 
                    where  recordDate>'" + DateTime.Now.AddDays(-95).ToDateTimeStr()+ @"'
                      ";

        }


        /// <summary>
        /// 获取订单详情SQL
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        private string GetDetailOriginalSql(List<string> ids)
        {
            // The line query is limited to the order ids of the current header page, joined into
            // an IN list by ToJoinSqlString.
            return @"
                   SELECT 
	                    ordernoID as ErpOrderId,
	                    orderno as ErpOrderNo,
	                    orderflag as OrderTypeCode,
	                    ordertypename as OrderType,
	                    gdsincodeID as ErpProductId,
	                    gdsincode as ErpProductNo,
	                    gdsname as ErpProductName,
	                    brand as ErpProductBrandName,
	                    baseunit as UnitId,
	                    baseunit as UnitName,
	                    amount as qty,
	                    wholesaleprice as price,
	                    wholesalemoney as saleTotal,
	                    deptcodeID as WarehouseId,
	                    deptcode as WarehouseNo,
	                    deptname as WarehouseName,
	                    productdate as OutFactoryDate,
	                    qualitydate as UsefulEndDate,
	                    batchno as JobNumber
                FROM WHOLEORDERDTL
                  where  ordernoID IN (" + ids.ToJoinSqlString() + ")";
        }
        

        /// <summary>
        /// 获取原始订单数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        public virtual PageResult GetOriginalSaleOrder(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // These two parameters are added on the ERP-side database object. The page size used
            // for paging is set separately below from pageParam.pageSize.
            db.MultiDb.DB.AddInParam("pageIndex", pageParam.pageIndex);
            db.MultiDb.DB.AddInParam("pageSize", 50);
            var result = new PageResult()
            {
                pageSize = pageParam.pageSize,
                pageCount = 0
            };
            db.MultiDb.DB.PageSize = pageParam.pageSize;
            // The header query is wrapped as derived table y, and y.ErpOrderId is passed to
            // AddSelect together with it.
            db.MultiDb.DB.AddSelect("(" + GetSaleIndexOriginalSql() + ")y", "y.ErpOrderId");
            int recordCount;
            int pageCount;
            // Returns one page of headers along with the total record and page counts. pageCount
            // decides when DoWhileOrder stops.
            var dataTable = db.MultiDb.DB.GetResultToTable(pageParam.pageIndex, out recordCount, out pageCount);
            result.pageCount = pageCount;

            //去除主表ID
            List<string> orderIds =
               dataTable.ToEntitiyList<Model.RaldalinUploadExtractOrder>().Select(p => p.ErpOrderId.Trim()).Distinct().ToList();
            // An empty page returns at once, with the page count already set and nothing written.
            if (orderIds.Count == 0)
            {
                return result;
            }
            var detailData = db.MultiDb.DB.GetDataTable(GetDetailOriginalSql(orderIds));

            string executeSql = "";
            EnumUpOrderType orderTypeCode = EnumUpOrderType.销售单;
            // Each header row adds one INSERT whose parameter names carry the row index i, for
            // example @ErpOrderNo_0 and @ErpOrderNo_1. This keeps the names unique inside the
            // single batch run after the loop.
            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                executeSql += string.Format(@"INSERT INTO RaldalinExtractOrderOriginal (ErpOrderId, ErpOrderNo, OrderTypeCode, OrderType, ErpUserId, ErpUserCode, ErpUserName, BillDate, BillCreateTime, BillUpdateTime, RedWord, OrderTradeTotal, OrderTotal, OrderTaxTotal, WarehouseId, WarehouseNo, WarehouseName, AddTime) VALUES (@ErpOrderId_{0},@ErpOrderNo_{1},@OrderTypeCode_{2},@OrderType_{3},@ErpUserId_{4},@ErpUserCode_{5},@ErpUserName_{6},@BillDate_{7},@BillCreateTime_{8},@BillUpdateTime_{9},@RedWord_{10},@OrderTradeTotal_{11},@OrderTotal_{12},@OrderTaxTotal_{13},@WarehouseId_{14},@WarehouseNo_{15},@WarehouseName_{16},@AddTime_{17});", i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i);
                string orderId = dataTable.Rows[i]["ErpOrderId"].ToString();
                db.AddInParam(string.Format("ErpOrderId_{0}", i), orderId.Trim());
                db.AddInParam(string.Format("ErpOrderNo_{0}", i), dataTable.Rows[i]["ErpOrderNo"].ToString().Trim());
                // The ERP flag is mapped through getBillTypeCode. The stored type text comes from
                // the enum description, not from the ERP's ordertypename.
                orderTypeCode = this.getBillTypeCode(dataTable.Rows[i]["OrderTypeCode"].ToString());
                db.AddInParam(string.Format("OrderTypeCode_{0}", i), (int)orderTypeCode);
                db.AddInParam(string.Format("OrderType_{0}", i), orderTypeCode.ToDescription());
                db.AddInParam(string.Format("ErpUserId_{0}", i), dataTable.Rows[i]["ErpUserId"]);
                db.AddInParam(string.Format("ErpUserCode_{0}", i), dataTable.Rows[i]["ErpUserCode"]);
                db.AddInParam(string.Format("ErpUserName_{0}", i), dataTable.Rows[i]["ErpUserName"]);
                db.AddInParam(string.Format("BillDate_{0}", i), dataTable.Rows[i]["BillDate"]);
                db.AddInParam(string.Format("BillCreateTime_{0}", i), dataTable.Rows[i]["BillCreateTime"]);
                db.AddInParam(string.Format("BillUpdateTime_{0}", i), dataTable.Rows[i]["BillUpdateTime"].ToString().ToDateTimeStrMiniseconds());
                // Headers are stored as not red-word, with all three totals set to "0"; the ERP's
                // wholesalemoney is not written to the header.
                db.AddInParam(string.Format("RedWord_{0}", i), "F");
                db.AddInParam(string.Format("OrderTradeTotal_{0}", i), "0");
                db.AddInParam(string.Format("OrderTotal_{0}", i), "0");
                db.AddInParam(string.Format("OrderTaxTotal_{0}", i), "0");
                // Single quotes are doubled inside the DataTable filter. The header takes its
                // warehouse from the first line of the order; an order with no lines gets an
                // empty warehouse.
                DataRow[] rows = detailData.Select(" ErpOrderId='" + orderId.Replace("'", "''") + "' ");
                string WarehouseId = rows.Length > 0 ? rows[0]["WarehouseId"].ToString() : "";
                string WarehouseNo = rows.Length > 0 ? rows[0]["WarehouseNo"].ToString() : "";
                string WarehouseName = rows.Length > 0 ? rows[0]["WarehouseName"].ToString() : "";
                db.AddInParam(string.Format("WarehouseId_{0}", i), WarehouseId);
                db.AddInParam(string.Format("WarehouseNo_{0}", i), WarehouseNo);
                db.AddInParam(string.Format("WarehouseName_{0}", i), WarehouseName);
                db.AddInParam(string.Format("AddTime_{0}", i), DateTime.Now.ToDateTimeStr());
            }
            if (!executeSql.IsNullOrEmpty())
            {
                // All headers of the page are written in one call; an empty batch is skipped.
                db.ExecSQL(executeSql);
            }

            executeSql = "";
            // Line inserts are built the same way, but are flushed during the loop instead of once
            // at the end.
            for (int i = 0; i < detailData.Rows.Count; i++)
            {
                executeSql += string.Format(@"INSERT INTO RaldalinExtractOrderItemsOriginal (ErpOrderId, ErpOrderNo, ErpProductId, ErpProductNo, ErpProductName, ErpProductBrandName, UnitId, UnitName, UnitBarCode, SaleUnitId, SaleUnitName, SaleUnitBarCode, Qty, SaleQty, UnitRate, Price, Money, Discount, DisPrice, DisMoney, TaxRate, Tax, TaxedPrice, TaxMoney, WarehouseId, WarehouseNo, WarehouseName, ProductType, RedWord, Standard, Model, JobNumber, OutFactoryDate, UsefulEndDate, UsedType, AddTime) 
                        VALUES (@ErpOrderId_{0},@ErpOrderNo_{1},@ErpProductId_{2},@ErpProductNo_{3},@ErpProductName_{4},@ErpProductBrandName_{5},@UnitId_{6},@UnitName_{7},@UnitBarCode_{8},@SaleUnitId_{9},@SaleUnitName_{10},@SaleUnitBarCode_{11},@Qty_{12},@SaleQty_{13},@UnitRate_{14},@Price_{15},@Money_{16},@Discount_{17},@DisPrice_{18},@DisMoney_{19},@TaxRate_{20},@Tax_{21},@TaxedPrice_{22},@TaxMoney_{23},@WarehouseId_{24},@WarehouseNo_{25},@WarehouseName_{26},@ProductType_{27},@RedWord_{28},@Standard_{29},@Model_{30},@JobNumber_{31},@OutFactoryDate_{32},@UsefulEndDate_{33},@UsedType_{34},@AddTime_{35});", i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i);
                db.AddInParam(string.Format("ErpOrderId_{0}", i), detailData.Rows[i]["ErpOrderId"].ToString().Trim());
                db.AddInParam(string.Format("ErpOrderNo_{0}", i), detailData.Rows[i]["ErpOrderNo"].ToString().Trim());
                db.AddInParam(string.Format("ErpProductId_{0}", i), detailData.Rows[i]["ErpProductId"]);
                db.AddInParam(string.Format("ErpProductNo_{0}", i), detailData.Rows[i]["ErpProductNo"]);
                db.AddInParam(string.Format("ErpProductName_{0}", i), detailData.Rows[i]["ErpProductName"]);
                // Brand and barcodes are written empty, even though the line query selects a brand
                // column.
                db.AddInParam(string.Format("ErpProductBrandName_{0}", i), "");
                db.AddInParam(string.Format("UnitId_{0}", i), detailData.Rows[i]["UnitId"]);
                db.AddInParam(string.Format("UnitName_{0}", i), detailData.Rows[i]["UnitName"]);
                db.AddInParam(string.Format("UnitBarCode_{0}", i), "");
                db.AddInParam(string.Format("SaleUnitId_{0}", i), detailData.Rows[i]["UnitId"]);
                db.AddInParam(string.Format("SaleUnitName_{0}", i), detailData.Rows[i]["UnitName"]);
                db.AddInParam(string.Format("SaleUnitBarCode_{0}", i), "");
                // The type comes from the header row with the same order id. Indexing [0] expects
                // that header to be on this page, which the IN query over this page's ids is meant
                // to ensure; if no header matches, the resulting exception reaches DoWhileOrder's
                // error status.
                orderTypeCode = this.getBillTypeCode(dataTable.Select(string.Format("ErpOrderId = '{0}'", detailData.Rows[i]["ErpOrderId"].ToString().Replace("'", "''")))[0]["OrderTypeCode"].ToString());
                // Quantity, money and price are parsed from text with 0 passed as the fallback,
                // and the same values fill both the base and the sale units.
                decimal qty = detailData.Rows[i]["Qty"].ToString().ToDecimalIfNull(0);
                db.AddInParam(string.Format("Qty_{0}", i), qty);
                db.AddInParam(string.Format("SaleQty_{0}", i), qty);
                db.AddInParam(string.Format("UnitRate_{0}", i), 1);
                decimal Money = detailData.Rows[i]["saleTotal"].ToString().ToDecimalIfNull(0);
                decimal Price = detailData.Rows[i]["price"].ToString().ToDecimalIfNull(0);
                db.AddInParam(string.Format("Price_{0}", i), Price);
                db.AddInParam(string.Format("Money_{0}", i), Money);
                // No discount or tax is modelled: discount is 1, tax rate and tax are 0, and the
                // discounted and taxed values repeat price and money.
                db.AddInParam(string.Format("Discount_{0}", i), 1);
                db.AddInParam(string.Format("DisPrice_{0}", i), Price);
                db.AddInParam(string.Format("DisMoney_{0}", i), Money);
                db.AddInParam(string.Format("TaxRate_{0}", i), 0);
                db.AddInParam(string.Format("Tax_{0}", i), 0);
                db.AddInParam(string.Format("TaxedPrice_{0}", i), Price);
                db.AddInParam(string.Format("TaxMoney_{0}", i), Money);
                db.AddInParam(string.Format("WarehouseId_{0}", i), detailData.Rows[i]["WarehouseId"]);
                db.AddInParam(string.Format("WarehouseNo_{0}", i), detailData.Rows[i]["WarehouseNo"]);
                db.AddInParam(string.Format("WarehouseName_{0}", i), detailData.Rows[i]["WarehouseName"]);
                db.AddInParam(string.Format("ProductType_{0}", i), "");
                db.AddInParam(string.Format("RedWord_{0}", i), "F");
                db.AddInParam(string.Format("Standard_{0}", i), "");
                db.AddInParam(string.Format("Model_{0}", i), "");
                db.AddInParam(string.Format("JobNumber_{0}", i), detailData.Rows[i]["JobNumber"]);
                db.AddInParam(string.Format("OutFactoryDate_{0}", i), detailData.Rows[i]["OutFactoryDate"]);
                db.AddInParam(string.Format("UsefulEndDate_{0}", i), detailData.Rows[i]["UsefulEndDate"]);
                // Sales returns get UsedType 2; sales and any unmapped flag get 1.
                int UsedType = orderTypeCode == EnumUpOrderType.销售单 ? 1 : 2;
                db.AddInParam(string.Format("UsedType_{0}", i), UsedType);
                db.AddInParam(string.Format("AddTime_{0}", i), DateTime.Now.ToDateTimeStr());
                if (i > 0 &&  i % 20==0 )
                {
                    db.ExecSQL(executeSql);
                    executeSql = "";

                }
            }
            if (!executeSql.IsNullOrEmpty())
            {
                db.ExecSQL(executeSql);
            }            



            return result;
        }

        /// <summary>
        /// "3" maps to sales return. "2", and any other value including an empty one, map to sale.
        /// </summary>
        private EnumUpOrderType getBillTypeCode(string erpBillType)
        {
            switch (erpBillType)
            {
                case "2":
                    return EnumUpOrderType.销售单;
                case "3":
                    return EnumUpOrderType.销售退货单;
                default:
                    return EnumUpOrderType.销售单;
            }
        }
    }
}
