/*
 * Loads bills read from the ERP files into the staging tables RaldalinExtractOrderOriginal and
 * RaldalinExtractOrderItemsOriginal as a full refresh. DoWhileOrder checks the per-shop sync
 * state, records a start status and empties both tables. It then calls addSaleInfo, which reads
 * three bill sets through TORVITORDataHelper and passes each one to Insert. Insert groups the rows
 * by bill code into one header with its lines, drops empty bills and lines, bulk-inserts headers
 * and then lines, and returns the number of line rows written. Those counts are summed and written
 * back into pageParam.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.TORVITOR
{
    public class ExtractOrder : Base.ExtractOrder
    { 
        public override void DoWhileOrder(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // When the sync state check fails, the method returns before any status is recorded or
            // any table is touched.
            if(!ETLSyncTimesHelper.getSyncExtractState(pageParam.shopId, EnumETLSyncTimesType.bill))
            { return; }

                try
                {
                    ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill,  EnumETLSyncTimesStatus.start);


                    // Both tables are emptied before every run, so each run replaces the previous
                    // extract entirely instead of adding to it.
                    db.ExecSQL("delete from RaldalinExtractOrderItemsOriginal;delete from RaldalinExtractOrderOriginal;");

                   this.addSaleInfo(db, pageParam);


                    ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.finshed);

                }
                catch (Exception ex)
                {
                    // The exception is recorded as an error status with its message and is not
                    // rethrown. The caller returns normally, and the tables may be left partly
                    // filled.
                    ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.error, ex.Message);
                }
                
        }

        public void addSaleInfo(IDataBase db, ExtractQueryPageParam pageParam)
        {

            // The file location comes from the per-shop app setting "erpFilPath". All three reads
            // below use this one helper.
            var dbhelper = new TORVITORDataHelper(WebConfigHelper.GetappSettings(pageParam.shopId.ToString(), "erpFilPath"));

            var sales = dbhelper.ClawsCg();
            var sales1 = dbhelper.ClawsXs();
            var sales2 = dbhelper.ClawsQt();
            int index = 0;
            index += Insert(db, pageParam.shopId, sales);
            index += Insert(db, pageParam.shopId, sales1);
            index += Insert(db, pageParam.shopId, sales2);
            // pageSize becomes ten times the number of line rows inserted across all three sets,
            // and the page is reset to 1. For example, 3 + 4 + 0 lines gives a pageSize of 70.
            pageParam.pageSize = index * 10;
            pageParam.pageIndex = 1;
        }


        protected int Insert(IDataBase db, int shopId, List<TORVITOROrder> data)
        {
            // Rows that share a BILLSCODE form one bill. The first row of each group supplies
            // every header field.
            var groupData = data.GroupBy(d => d.BILLSCODE);
            var orders = new List<RaldalinUploadExtractOrder>();
            string pattern = @"(?<date>\d{6})";
            foreach (var orderGr in groupData)
            {
                TORVITOROrder order = orderGr.FirstOrDefault();
                // The header total sums PRODAMOUNT over every row in the group, including rows
                // that are dropped later for zero quantity.
                decimal sumtaxtotal = orderGr.Sum(s => s.PRODAMOUNT.ToDecimalIfNull(0));
                // Store code and name take priority. The supplier fields are used only when the
                // store value is blank, and a null result becomes an empty string.
                string supplierCode = order.STORECODE.IsNullOrWhiteSpace() ? order.SUPPLIERCO : order.STORECODE;
                string supplierName = order.STORERNAME.IsNullOrWhiteSpace() ? order.SUPPLIERNA : order.STORERNAME;
                supplierCode = supplierCode ?? "";
                supplierName = supplierName ?? "";


                var sumqty = orderGr.Sum(s => s.PRODQUANTI.ToDecimalIfNull(0));
                var sumqty2 = orderGr.Sum(s => s.PRODQUANTITY.ToDecimalIfNull(0));

                // The bill is skipped when both quantity columns sum to zero. Positive and
                // negative rows that cancel out (for example +2 and -2) also skip it.
                if (sumqty == 0 && sumqty2 == 0) { continue; }

                // The first run of six digits in the bill code is read as yyMMdd and rewritten as
                // 20yy-MM-dd for the bill and create dates. Without such a run, BILLDATE is used.
                Match m = Regex.Match(order.BILLSCODE, pattern);
                var dt = order.BILLDATE.ToDateTimeIfNullOrEmpty().ToDateTimeStr();
                if (m.Success)
                {
                    var datestr = m.Groups["date"].Value;
                    var year = ("20" + datestr.Substring(0, 2));
                    var month = datestr.Substring(2, 2);
                    var day = datestr.Substring(4, 2);
                    dt = (year + "-" + month + "-" + day).ToDateTimeIfNullOrEmpty().ToDateTimeStr();
                }

                // The create time and bill date use the derived date, but the update time keeps
                // the raw BILLDATE. All three totals equal the summed amount, and OrderItems is
                // fixed at 1.
                RaldalinUploadExtractOrder raldalinUploadExtractOrder = new RaldalinUploadExtractOrder()
                {
                    BillCreateTime = dt,
                    BillUpdateTime = order.BILLDATE.ToDateTimeIfNullOrEmpty().ToDateTimeStr(),
                    BillDate = dt,
                    EcOrderNo = "",
                    EcUserCode = "",
                    EcUserId = "",
                    EcUserName = "",
                    ErpOrderId = order.BILLSCODE,
                    ErpOrderNo = order.BILLSCODE,
                    ErpUserCode = supplierCode,
                    ErpUserId = "",
                    ErpUserName = supplierName,
                    OrderDetail = new List<RaldalinUploadExtractOrderItem>(),
                    OrderFreight = 0,
                    OrderItems = 1,
                    OrderPreferentialTotal = 0,
                    OrderTaxTotal = sumtaxtotal,
                    OrderTotal = sumtaxtotal,
                    OrderTradeTotal = sumtaxtotal,
                    OrderType = OrderIndexHelper.UpOrderName(order.BILLTYPE),
                    OrderTypeCode = OrderIndexHelper.UpOrderCode(order.BILLTYPE),
                    RedWord = "F",

                    WarehouseId = order.STOCKTYPE,
                    WarehouseName = order.STOCKTYPE ?? "",
                    WarehouseNo = order.STOCKTYPE ?? "",
                    WarehouseId2 = "",
                    WarehouseName2 = "",
                    WarehouseNo2 = "",
                    
                };

                raldalinUploadExtractOrder.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                foreach (var d in orderGr.ToList())
                {
                    // PRODPRICE fills all three price fields, PRODAMOUNT fills all three money
                    // fields, and the unit rate is fixed at 1.
                    var orderItem = new RaldalinUploadExtractOrderItem()
                    {
                        ErpProductNo = d.PRODCODE,
                        ErpProductId = d.PRODCODE,
                        ErpOrderId = order.BILLSCODE,
                        ErpOrderNo = order.BILLSCODE,
                        ErpProductName = d.PRODNAME,
                        UnitId = d.PRODUNIT,
                        UnitName = d.PRODUNIT, 
                        UnitRate = 1,
                        UnitBarCode = "",
                        SaleUnitId = d.PRODUNIT,
                        SaleUnitName = d.PRODUNIT,
                        SaleUnitBarCode  ="",
                         Qty = d.PRODQUANTITY.ToDecimalIfNull(0) ,
                         SaleQty = d.PRODQUANTITY.ToDecimalIfNull(0),
                         Price = d.PRODPRICE.ToDecimalIfNull(0),
                         DisPrice = d.PRODPRICE.ToDecimalIfNull(0),
                         
                         TaxedPrice = d.PRODPRICE.ToDecimalIfNull(0),
                         Money =  d.PRODAMOUNT.ToDecimalIfNull(0),
                         DisMoney = d.PRODAMOUNT.ToDecimalIfNull(0),
                         TaxMoney = d.PRODAMOUNT.ToDecimalIfNull(0),
                         RedWord = "F",
                         WarehouseId = order.STOCKTYPE,
                         WarehouseNo = order.STOCKTYPE,
                         WarehouseName = order.STOCKTYPE,
                        ProductType = "0", 
                        
                    };
                    // PRODQUANTITY is tried first. When it is zero, PRODQUANTI fills both Qty and
                    // SaleQty.
                    if (orderItem.Qty == 0)
                    {
                        orderItem.Qty = orderItem.SaleQty = d.PRODQUANTI.ToDecimalIfNull(0);
                    }
                    // A line whose quantity is still zero after the fallback is left out of the
                    // bill.
                    if (orderItem.Qty == 0) { continue; }

                    // The direction code depends on the bill type, or on the quantity's sign when
                    // no known type matches.
                    orderItem.UsedType = GetUserType(d.BILLTYPE, orderItem.Qty);
                    raldalinUploadExtractOrder.OrderDetail.Add(orderItem);
                }

                    // A bill is kept only if at least one line survived. Otherwise its header is
                    // never written.
                    if (raldalinUploadExtractOrder.OrderDetail.Count > 0)
                    {
                        orders.Add(raldalinUploadExtractOrder);
                }
            }
            ETLSQLiteHelper sqliteHelper = new ETLSQLiteHelper(db);
            int resultIndex = 0; 
            var sqlListData = orders;
            // The parameter arrays below must list values in the same order as these 18 columns.
            // AddTime is the time of insertion.
            string sql = "INSERT INTO RaldalinExtractOrderOriginal (ErpOrderId, ErpOrderNo, OrderTypeCode, OrderType, ErpUserId, ErpUserCode, ErpUserName, BillDate, BillCreateTime, BillUpdateTime, RedWord, OrderTradeTotal, OrderTotal, OrderTaxTotal, WarehouseId, WarehouseNo, WarehouseName, AddTime) VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?);";
            List<object[]> param = new List<object[]>();
            foreach (var item in sqlListData)
            {
                param.Add(new object[] {item.ErpOrderId
                , item.ErpOrderNo
                , item.OrderTypeCode
                , item.OrderType
                , item.ErpUserId
                , item.ErpUserCode

                , item.ErpUserName
                , item.BillDate
                , item.BillCreateTime
                , item.BillUpdateTime
                , item.RedWord

                , item.OrderTradeTotal
                , item.OrderTotal
                , item.OrderTaxTotal
                , item.WarehouseId
                , item.WarehouseNo
                , item.WarehouseName

                , DateTime.Now.ToDateTimeStr() });
            }
            // All headers are submitted in one batch before the lines.
            sqliteHelper.SubmitSqliteListDataFast(sql, param);

            param = new List<object[]>();
            // This statement has 36 columns. Fields never set when the items were built (brand,
            // discount, tax rate, batch and date fields and others) are passed with their default
            // values.
            string productSql = "INSERT INTO RaldalinExtractOrderItemsOriginal (ErpOrderId, ErpOrderNo, ErpProductId, ErpProductNo, ErpProductName, ErpProductBrandName, UnitId, UnitName, UnitBarCode, SaleUnitId, SaleUnitName, SaleUnitBarCode, Qty, SaleQty, UnitRate, Price, Money, Discount, DisPrice, TaxRate, Tax, TaxedPrice, TaxMoney, WarehouseId, WarehouseNo, WarehouseName, ProductType, RedWord, Standard, Model, JobNumber, OutFactoryDate, UsefulEndDate, UsedType, AddTime,DisMoney) VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?);";
            foreach (var order in sqlListData)
            {
                foreach (var d in order.OrderDetail)
                {
                    param.Add(new object[] { d.ErpOrderId
                    , d.ErpOrderNo
                    , d.ErpProductId
                    , d.ErpProductNo
                    , d.ErpProductName
                    , d.ErpProductBrandName
                    , d.UnitId
                    , d.UnitName
                    , d.UnitBarCode
                    , d.SaleUnitId
                    , d.SaleUnitName
                    , d.SaleUnitBarCode
                    , d.Qty
                    , d.SaleQty
                    , d.UnitRate
                    , d.Price
                    , d.Money
                    , d.Discount
                    , d.DisPrice
                    , d.TaxRate
                    , d.Tax
                    , d.TaxedPrice
                    , d.TaxMoney
                    , d.WarehouseId
                    , d.WarehouseNo
                    , d.WarehouseName
                    , d.ProductType
                    , d.RedWord
                    , d.Standard
                    , d.Model
                    , d.JobNumber
                    , d.OutFactoryDate
                    , d.UsefulEndDate
                    , d.UsedType
                    , DateTime.Now.ToDateTimeStr()
                    ,d.DisMoney});
                    // The count is of line rows, not bills. It is the value addSaleInfo scales
                    // into pageSize.
                    resultIndex++;
                }
            }

            sqliteHelper.SubmitSqliteListDataFast(productSql, param); 

            return resultIndex;
        }
        /// <summary>
        /// The four bill-type substrings are checked in order. The purchase-receipt and
        /// sales-return types give 2, and the purchase-return and sales-out types give 1. Any other
        /// type falls back to the quantity: positive gives 1, while zero or negative gives 2.
        /// </summary>
        private int GetUserType(string bILLTYPE,decimal qty)
        {
            if (bILLTYPE.Contains("采购入库")) return 2;
            if (bILLTYPE.Contains("采购退货")) return 1;
            if (bILLTYPE.Contains("销售退货")) return 2;
            if (bILLTYPE.Contains("销售出库")) return 1;
                
            if (qty > 0)
            {
                return 1;
            }
            else
            {
                return 2;
            }
        }
    }
}
