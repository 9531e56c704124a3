/*
 * Rebuilds the RaldalinExtractOrderOriginal and RaldalinExtractOrderItemsOriginal staging tables
 * from sales bills whose billdate falls in the last 95 days and whose billstate is 1. DoWhileOrder
 * checks and records the sync state through ETLSyncTimesHelper, then empties both tables. It then
 * calls GetOriginalSaleOrder once per page until the page index passes the page count that each
 * call reports. Each page call reads the bill headers, then their lines, and resolves warehouse
 * code and name from B_WareHouse. It writes everything as batched parameterised INSERT statements,
 * with one parameter name suffix per row.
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

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.XiaoGuanJiaSMT
{
	/// <summary>
	/// Copies recent confirmed sales bills and their lines from the sales database into the local
	/// RaldalinExtractOrder staging tables, one page of bills per call.
	/// </summary>
	public class ExtractOrder : Base.ExtractOrder
	{

        /// <summary>
        /// Drives one complete extraction for pageParam.shopId and advances pageParam.pageIndex as
        /// it goes. The bill sync state moves from start to finished, or to error on failure.
        /// </summary>
        public override void DoWhileOrder(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // When the helper reports that bill extraction is not wanted for this shop, the method
            // returns without recording a status or touching any table.
            if (!ETLSyncTimesHelper.getSyncExtractState(pageParam.shopId, EnumETLSyncTimesType.bill))
            {
                return;
            }
            try
            {
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.start);

                // Both staging tables are emptied up front, so each run replaces earlier rows and
                // does not add to them. Lines are deleted before headers.
                db.ExecSQL(@"delete from RaldalinExtractOrderItemsOriginal;delete from RaldalinExtractOrderOriginal;");

                PageResult<object> orderList = new PageResult<object>();

                // A do-while is used because the page count is known only after the first call.
                // With pageIndex starting at 1 and a page count of 3, pages 1, 2 and 3 are read,
                // and the loop stops when pageIndex reaches 4. With no bills the page count is 0,
                // so the loop makes one call and exits.
                do
                {
                    orderList = GetOriginalSaleOrder(db, pageParam);

                    pageParam.pageIndex = pageParam.pageIndex + 1;
                    System.Threading.Thread.Sleep(10);

                } while (pageParam.pageIndex <= orderList.pageCount);

                // clearBillChange is reached only when every page has been read without an
                // exception.
                clearBillChange(db);

                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.finshed);
            }
            catch(Exception ex)
            {
                // The exception is not rethrown. The caller only sees the error status and stack
                // trace, and both clearBillChange and the finished status are skipped.
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.error, ex.StackTrace);
            }
           
        }
		
        /// <summary>
        /// Builds the header query. The cutoff is local now minus 95 days, written as a
        /// #MM/dd/yyyy# date literal. OrderTypeCode is a fixed literal here, so every header maps
        /// to the same bill type.
        /// </summary>
        public string GetSaleIndexOriginalSql()
        {
            DateTime timestamp = DateTime.Now.AddDays(-95);//时间

            string strSql = "                \r\n                         select  \r\n                        a.`billid` as ErpOrderId,\r\n                        a.`code` as ErpOrderNo,\r\n                        '销售单' as OrderTypeCode,\r\n                        '销售单' as OrderType,\r\n                        a.`traderid` as ErpUserId,\r\n                        b.`clicode` as ErpUserCode,\r\n                        b.`sname` as ErpUserName,\r\n                        a.`billdate` as BillDate,\r\n                        a.`billdate` as BillCreateTime,\r\n                        a.`updatetime` as BillUpdateTime\r\n                        from `s_sale` a LEFT JOIN B_Client b ON a.`traderid` =b.`cliid` \r\n                        where a.billstate = 1 and a.`billdate` >= #{0:MM/dd/yyyy}# "
                .FormatWith(timestamp);
            return strSql;
        }

        /// <summary>
        /// The ids are joined unquoted into an IN list. GetOriginalSaleOrder calls this only after
        /// the header page has at least one row, so the list is never empty.
        /// </summary>
        private string GetDetailOriginalSql(List<string> ids)
        {
            string strSql = @"
                       select 
                            a.`billid` as ErpOrderId,
                            '' as ErpOrderNo,
                            '销售单' as OrderTypeCode,
                            a.`goodid` as  ErpProductId,
                            b.`code` as ErpProductNo,
                            b.`name` as ErpProductName,
                            '' as ErpProductCategoryId,
                            b.`unit` as UnitName,
                            0 as UnitId,
                            b.`barcode` as SaleUnitBarCode,
                            a.`aquantity` as qty,
                            a.aquantity as Saleqty,
                            1 as UnitRate,
                            0 as SaleUnitId,
                            b.`unit` as SaleUnitName,
                            a.`price` as Price,
                            a.`sumamount` as [Money],
                            a.`storeid` as WarehouseId,
                            '' as WarehouseNo,
                            '' as WarehouseName,
                            1 as UsedType,
                            '' as JobNumber,
                            '' as OutFactoryDate,
                            '' as UsefulEndDate
                            from  s_salepart as a INNER JOIN `B_goods` as b on a.`goodid` = b.`id` 
                            where  a.`billid` IN ({0}) "
                .FormatWith(string.Join(",", ids));
            return strSql;
        }

        /// <summary>
        /// Reads one page of headers and inserts those headers and their lines into the staging
        /// tables. It returns only the page size and page count; the data property is left unset.
        /// </summary>
        public virtual PageResult<object> GetOriginalSaleOrder(IDataBase db, ExtractQueryPageParam pageParam)
        {
            db.MultiDb.DB.AddInParam("pageIndex", pageParam.pageIndex);
            db.MultiDb.DB.AddInParam("pageSize", 50);
            var result = new PageResult<object>
            {
                pageSize = pageParam.pageSize,
                pageCount = 0
            };
            // The warehouse table is read once per page. It is used to turn a whid into a code and
            // name for both headers and lines.
            DataTable dtWH = db.MultiDb.DB.GetDataTable("SELECT * FROM B_WareHouse");
            db.MultiDb.DB.PageSize = pageParam.pageSize;
            db.MultiDb.DB.AddSelect("(" + GetSaleIndexOriginalSql() + ")y", "y.ErpOrderId");
            int rowCount; int pageCount;
            //获取订单list
            var dt = db.MultiDb.DB.GetResultToTable(pageParam.pageIndex, out rowCount, out pageCount);
            // This page count is what ends the loop in DoWhileOrder.
            result.pageCount = pageCount;
            var orderLst = dt.ToEntitiyList<RaldalinUploadExtractOrder>();
            // An empty page returns before any line query or insert is run.
            if (dt.Rows.Count == 0)
            {
                return result;
            }
            //获取订单详情list
            var detailList = db.MultiDb.DB.GetDataTable(GetDetailOriginalSql(orderLst.Select(p => p.ErpOrderId).Distinct().ToList()));
            //拼订单sql
            string sql = "";
            // Each header row adds one INSERT whose 18 placeholders all carry the suffix _i. For
            // example, row 2 binds @ErpOrderId_2 and @AddTime_2, so every statement can share one
            // command's parameter set.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                sql += "INSERT INTO RaldalinExtractOrderOriginal " +
                    "(ErpOrderId, ErpOrderNo, OrderTypeCode, OrderType, ErpUserId, ErpUserCode, ErpUserName, BillDate, BillCreateTime, BillUpdateTime, RedWord, OrderTradeTotal, OrderTotal, OrderTaxTotal, WarehouseId, WarehouseNo, WarehouseName, AddTime) " +
                "VALUES " +
                "(@ErpOrderId_{0},@ErpOrderNo_{1},@OrderTypeCode_{2},@OrderType_{3},@ErpUserId_{4},@ErpUserCode_{5},@ErpUserName_{6},@BillDate_{7},@BillCreateTime_{8},@BillUpdateTime_{9},@RedWord_{10},@OrderTradeTotal_{11},@OrderTotal_{12},@OrderTaxTotal_{13},@WarehouseId_{14},@WarehouseNo_{15},@WarehouseName_{16},@AddTime_{17});"
                    .FormatWith(i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i);
                // With the header query's fixed type text, getBillTypeCode yields SaleOrder. The
                // enum's int value and description fill OrderTypeCode and OrderType.
                var orderTypeCode = this.getBillTypeCode(dt.Rows[i]["OrderTypeCode"].ToString());
                var erpOrderId = dt.Rows[i]["ErpOrderId"].ToString();
                db.AddInParam("ErpOrderId_{0}".FormatWith(i),erpOrderId);
                db.AddInParam("ErpOrderNo_{0}".FormatWith(i),dt.Rows[i]["ErpOrderNo"]);
                db.AddInParam("OrderTypeCode_{0}".FormatWith(i), (int)orderTypeCode);
                db.AddInParam("OrderType_{0}".FormatWith(i), orderTypeCode.ToDescription());
                db.AddInParam("ErpUserId_{0}".FormatWith(i),dt.Rows[i]["ErpUserId"]);
                db.AddInParam("ErpUserCode_{0}".FormatWith(i),dt.Rows[i]["ErpUserCode"]);
                db.AddInParam("ErpUserName_{0}".FormatWith(i),dt.Rows[i]["ErpUserName"]);
                // The dates are stored as strings; the update time keeps milliseconds through
                // ToDateTimeStrMiniseconds.
                db.AddInParam("BillDate_{0}".FormatWith(i), dt.Rows[i]["BillDate"].ToDateTimeStr());
                db.AddInParam("BillCreateTime_{0}".FormatWith(i), dt.Rows[i]["BillCreateTime"].ToDateTimeStr());
                db.AddInParam("BillUpdateTime_{0}".FormatWith(i), dt.Rows[i]["BillUpdateTime"].ToDateTimeStrMiniseconds());
                // No return bills or totals come from this source, so RedWord is always "F" and
                // the three totals are always "0".
                db.AddInParam("RedWord_{0}".FormatWith(i), "F");
                db.AddInParam("OrderTradeTotal_{0}".FormatWith(i), "0");
                db.AddInParam("OrderTotal_{0}".FormatWith(i), "0");
                db.AddInParam("OrderTaxTotal_{0}".FormatWith(i), "0");
                //根据当前订单查出详情的仓库
                var details = detailList.Select(" ErpOrderId='" + erpOrderId + "' ");
                string wCode = "";
                string whCode = "";
                string whName = "";
                // When a bill has no lines, the three warehouse fields stay empty strings.
                if (details.Length > 0)
                {
                    var dataRows = dtWH.Select("whid={0}".FormatWith(details[0]["WarehouseId"]));

                    wCode = details[0]["WarehouseId"].ToString();
                    whCode = dataRows[0]["code"].ToString();
                    whName = dataRows[0]["name"].ToString();
                }


                db.AddInParam("WarehouseId_{0}".FormatWith(i),wCode);
                db.AddInParam("WarehouseNo_{0}".FormatWith(i),whCode);
                db.AddInParam("WarehouseName_{0}".FormatWith(i),whName);
                db.AddInParam("AddTime_{0}".FormatWith(i), DateTime.Now.ToDateTimeStr());
            }
            // All headers of the page go to the database in a single ExecSQL call.
            if (!sql.IsNullOrEmpty())
            {
                db.ExecSQL(sql);
            }

            //插入详细实例
            sql = "";
            // Each line resolves its own warehouse from its WarehouseId. It takes the bill number
            // from the header table dt, because the line query returns an empty ErpOrderNo.
            for (int i = 0; i < detailList.Rows.Count; i++)
            {

                var wh = dtWH.Select("whid={0}".FormatWith(detailList.Rows[i]["WarehouseId"]));
                string wCode = wh[0]["whid"].ToString();
                string whCode = wh[0]["code"].ToString();
                string whName = wh[0]["name"].ToString();
                var orderNo = dt.Select("ErpOrderId='{0}'".FormatWith(detailList.Rows[i]["ErpOrderId"]));
                sql += "INSERT INTO RaldalinExtractOrderItemsOriginal " +
                    @"(ErpOrderId, ErpOrderNo, ErpProductId, ErpProductNo, ErpProductName, ErpProductBrandName, UnitId, UnitName, UnitBarCode, SaleUnitId, SaleUnitName, SaleUnitBarCode, Qty, SaleQty, UnitRate, Price, Money, Discount, DisPrice, DisMoney, TaxRate, Tax, TaxedPrice, TaxMoney, WarehouseId, WarehouseNo, WarehouseName, ProductType, RedWord, Standard, Model, JobNumber, OutFactoryDate, UsefulEndDate, UsedType, AddTime) 
                        VALUES (@ErpOrderId_{0},@ErpOrderNo_{1},@ErpProductId_{2},@ErpProductNo_{3},@ErpProductName_{4},@ErpProductBrandName_{5},@UnitId_{6},@UnitName_{7},@UnitBarCode_{8},@SaleUnitId_{9},@SaleUnitName_{10},@SaleUnitBarCode_{11},@Qty_{12},@SaleQty_{13},@UnitRate_{14},@Price_{15},@Money_{16},@Discount_{17},@DisPrice_{18},@DisMoney_{19},@TaxRate_{20},@Tax_{21},@TaxedPrice_{22},@TaxMoney_{23},@WarehouseId_{24},@WarehouseNo_{25},@WarehouseName_{26},@ProductType_{27},@RedWord_{28},@Standard_{29},@Model_{30},@JobNumber_{31},@OutFactoryDate_{32},@UsefulEndDate_{33},@UsedType_{34},@AddTime_{35});".FormatWith(i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i);
                db.AddInParam("ErpOrderId_{0}".FormatWith(i), detailList.Rows[i]["ErpOrderId"]);
                db.AddInParam("ErpOrderNo_{0}".FormatWith(i),orderNo[0]["ErpOrderNo"]);
                db.AddInParam("ErpProductId_{0}".FormatWith(i),detailList.Rows[i]["ErpProductId"]);
                db.AddInParam("ErpProductNo_{0}".FormatWith(i),detailList.Rows[i]["ErpProductNo"]);
                db.AddInParam("ErpProductName_{0}".FormatWith(i),detailList.Rows[i]["ErpProductName"]);
                db.AddInParam("ErpProductBrandName_{0}".FormatWith(i), "");
                db.AddInParam("UnitId_{0}".FormatWith(i),detailList.Rows[i]["UnitId"]);
                db.AddInParam("UnitName_{0}".FormatWith(i),detailList.Rows[i]["UnitName"]);
                // UnitBarCode receives the goods barcode from the SaleUnitBarCode column, while
                // SaleUnitBarCode itself is stored empty.
                db.AddInParam("UnitBarCode_{0}".FormatWith(i),detailList.Rows[i]["SaleUnitBarCode"]);
                db.AddInParam("SaleUnitId_{0}".FormatWith(i),detailList.Rows[i]["SaleUnitId"]);
                db.AddInParam("SaleUnitName_{0}".FormatWith(i),detailList.Rows[i]["SaleUnitName"]);
                db.AddInParam("SaleUnitBarCode_{0}".FormatWith(i), "");
                db.AddInParam("Qty_{0}".FormatWith(i),detailList.Rows[i]["Qty"]);
                db.AddInParam("SaleQty_{0}".FormatWith(i),detailList.Rows[i]["SaleQty"]);
                db.AddInParam("UnitRate_{0}".FormatWith(i),detailList.Rows[i]["UnitRate"]);

                // Price and money are converted to decimals with ToDecimalIfNull, and each value
                // is reused for the discounted and taxed columns below.
                var price = detailList.Rows[i]["Price"].ToString().ToDecimalIfNull();
                var money = detailList.Rows[i]["Money"].ToString().ToDecimalIfNull();

                db.AddInParam("Price_{0}".FormatWith(i),price);
                db.AddInParam("Money_{0}".FormatWith(i),money);
                // The source has no discount or tax, so the discount is 1 and the tax is 0. That
                // makes DisPrice, TaxedPrice, DisMoney and TaxMoney equal to price and money.
                db.AddInParam("Discount_{0}".FormatWith(i), 1);
                db.AddInParam("DisPrice_{0}".FormatWith(i),price);
                db.AddInParam("DisMoney_{0}".FormatWith(i),money);
                db.AddInParam("TaxRate_{0}".FormatWith(i), 0);
                db.AddInParam("Tax_{0}".FormatWith(i), 0);
                db.AddInParam("TaxedPrice_{0}".FormatWith(i),price);
                db.AddInParam("TaxMoney_{0}".FormatWith(i),money);
                db.AddInParam("WarehouseId_{0}".FormatWith(i),wCode);
                db.AddInParam("WarehouseNo_{0}".FormatWith(i),whCode);
                db.AddInParam("WarehouseName_{0}".FormatWith(i),whName);
                db.AddInParam("ProductType_{0}".FormatWith(i), "");
                db.AddInParam("RedWord_{0}".FormatWith(i), "F");
                db.AddInParam("Standard_{0}".FormatWith(i), "");
                db.AddInParam("Model_{0}".FormatWith(i), "");
                db.AddInParam("JobNumber_{0}".FormatWith(i),detailList.Rows[i]["JobNumber"]);
                db.AddInParam("OutFactoryDate_{0}".FormatWith(i),detailList.Rows[i]["OutFactoryDate"]);
                db.AddInParam("UsefulEndDate_{0}".FormatWith(i),detailList.Rows[i]["UsefulEndDate"]);
                db.AddInParam("UsedType_{0}".FormatWith(i),detailList.Rows[i]["UsedType"]);
                db.AddInParam("AddTime_{0}".FormatWith(i), DateTime.Now.ToDateTimeStr());

                // The lines are flushed when i is a positive multiple of 20. The first batch
                // therefore holds 21 statements (i = 0 to 20), and later batches hold 20 each (for
                // example, 21 to 40).
                if (i > 0 && i % 20 == 0)
                {
                    db.ExecSQL(sql);
                    sql = "";
                }
            }

            // This sends whatever lines are left after the last full batch.
            if (!sql.IsNullOrEmpty())
            {
                db.ExecSQL(sql);
            }

            return result;
        }



        /// <summary>
        /// ERP单据类型转换成上传订单类型
        /// </summary>
        private EnumUpOrderType getBillTypeCode(string erpBillType)
        {
            // Maps the ERP bill type text to an upload type. Any text not listed falls back to
            // SaleOrder.
            switch (erpBillType)
            {
                case "销售单":
                    return EnumUpOrderType.SaleOrder;
                case "销售退货单":
                    return EnumUpOrderType.RefundOrder;
                    
            }
            return EnumUpOrderType.SaleOrder;
        }
    }
}
