/*
 * Rebuilds the local original-order tables for one shop from exported stock-ledger spreadsheets.
 * DoWhileOrder checks the bill sync state, marks it started, empties the order item and order
 * header tables, then runs addSaleInfo, which reads spreadsheet rows through
 * ReadDataHelper.GetOrderList and passes them to Insert. Insert keeps only rows whose bill type is
 * a key of _dicBillTypeMapper, groups them by bill code into one order per code, and writes
 * headers and then items with two batch SQLite inserts. An exception at any step is caught in
 * DoWhileOrder and stored as an error status for the shop instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.GRASP_ZENTALIX.Model;
using RALDALIN.Client.Infrastructure.Excel;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.HSYPT.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.Enum;
using NPOI.SS.Formula;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.GRASP_ZENTALIX
{
    public class ExtractOrder : RALDALINWindows.Base.ExtractOrder
    {
        /// <summary>
        /// Maps the seven spreadsheet bill-type labels to upload order types, with two labels
        /// sharing the sales order type. Its keys act as the filter in Insert and are the same
        /// labels BillReportDetailItem.TradeMoney and Qty switch on, which is what lets a kept row
        /// have a non-zero quantity and money.
        /// </summary>
        protected Dictionary<string, EnumUpOrderType> _dicBillTypeMapper { get; private set; } = new Dictionary<string, EnumUpOrderType>() {
            { "进货单",EnumUpOrderType.采购订单},
            { "零售单",EnumUpOrderType.销售订单},
            { "其它入库单",EnumUpOrderType.其他入库},
            { "其它出库单",EnumUpOrderType.其他出库},
            { "销售退货",EnumUpOrderType.销售退货},
            { "销售单",EnumUpOrderType.销售订单},
            { "进货退货",EnumUpOrderType.采购退货},
        };

        public override void DoWhileOrder(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // Skips the whole run when bill sync is not enabled for this shop, so the existing
            // tables stay untouched.
            if (!ETLSyncTimesHelper.getSyncExtractState(pageParam.shopId, EnumETLSyncTimesType.bill))
            {
                return;
            }
            try
            {
                // Status is set to start before any work and to finished only after every step
                // succeeds; the item table is emptied before the header table, so a failure after
                // the delete leaves only the rows inserted before it.
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.start);
                //清理订单数据
                db.ExecSQL("delete from RaldalinExtractOrderItemsOriginal;delete from RaldalinExtractOrderOriginal;");

                // Reading and inserting happen in this one call; an exception such as no matching
                // workbook being found ends in the error status below.
                addSaleInfo(db, pageParam);
                // Runs after the new rows are in place, using the base class implementation.
                clearBillChange(db);
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.finshed);
            }
            catch (Exception ex)
            {
                // Stores the message and stack trace joined by three dashes; the exception is not
                // rethrown, so the caller sees a normal return.
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.error, ex.Message + "---" + ex.StackTrace);
            }
        }

        /*添加销售信息*/
        public void addSaleInfo(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // Throws when no workbook with the ledger prefix exists under the shop's configured
            // folder.
            var dataList = ReadDataHelper.GetOrderList(pageParam.shopId.ToString());
            Insert(db, pageParam.shopId, dataList);
        }



        /// <summary>
        /// Turns flat spreadsheet rows into orders with line items and writes them in two batches.
        /// Example: three rows with bill code A and one row with code B give two orders, A with up
        /// to three lines and B with one.
        /// </summary>
        protected void Insert(IDataBase db, int shopId, List<BillReportDetailItem> data)
        {
            List<RaldalinUploadExtractOrder> ordersList = new List<RaldalinUploadExtractOrder>();
            // Rows whose bill type is not a mapper key are dropped here, so the dictionary indexer
            // below never sees an unknown type; with nothing left, the method returns without
            // writing.
            data = data.Where(n => _dicBillTypeMapper.Keys.Contains(n.BillType)).ToList();
            if (data == null || !data.Any())
            {
                return;
            }

            // One order per bill code; rows from different files that share a code merge into a
            // single order.
            foreach (var group in data.GroupBy(d => d.BillCode))
            {
                // The first row of the group supplies every header field (date, bill type, party
                // name, warehouse); those values on later rows are not read.
                var fs = group.FirstOrDefault();
                // Sum of row TradeMoney, including rows later skipped for zero quantity; e.g. rows
                // worth 50 and 70 give 120, which fills trade, tax and order total alike.
                var OrderTradeTotal = group.Sum(s => s.TradeMoney);/*交易总额*/
                // The party name fills user id, code and name, with empty text when it is missing.
                var ErpUserId = fs.ErpUserName ?? "";
                var ErpUserCode = fs.ErpUserName ?? "";
                var billTypeEnum = _dicBillTypeMapper[fs.BillType];
                // OrderItems counts every row in the group, including ones dropped below;
                // OrderType is the enum description and OrderTypeCode the enum hash code as text.
                var model = new RaldalinUploadExtractOrder()
                {
                    //单头
                    BillCreateTime = fs.BillDateString,/*单据创建时间*/
                    BillUpdateTime = fs.BillDateString,/*单据更新时间*/
                    BillDate = fs.BillDateString,/*单据日期*/
                    EcOrderNo = "",/*商城单号*/
                    EcUserCode = "",/*商城人员编码*/
                    EcUserId = "",/*商城人员主键*/
                    EcUserName = "",/*商城人员全*/
                    ErpOrderId = fs.BillCode,/*erp单号*/
                    ErpOrderNo = fs.BillCode,/*erp单号*/
                    ErpUserCode = ErpUserCode,/*erp人员编码*/
                    ErpUserId = ErpUserId,/*erp人员主键*/
                    ErpUserName = ErpUserCode,/*erp人员名*/
                    OrderDetail = new List<RaldalinUploadExtractOrderItem>(),
                    OrderFreight = 0,/*运费*/
                    OrderItems = group.Count(),/*单据商品项*/
                    OrderPreferentialTotal = 0,/*优惠总额*/
                    OrderTaxTotal = OrderTradeTotal,/*税额*/
                    OrderTotal = OrderTradeTotal,/*合计额*/
                    OrderTradeTotal = OrderTradeTotal,/*交易总额*/
                    OrderType = billTypeEnum.ToDescription(),/*订单类型*/
                    OrderTypeCode = billTypeEnum.GetHashCode().ToString(),/*订单类型编码*/
                    RedWord = "F",/*是否红单*/
                    WarehouseId = fs.warehouseName ?? "",/*单头主仓库*/
                    WarehouseName = fs.warehouseName ?? "",/*单头主仓库*/
                    WarehouseNo = fs.warehouseName ?? "",/*单头主仓库*/
                    WarehouseId2 = "",/*单头调入仓*/
                    WarehouseName2 = "",/*单头调入仓*/
                    WarehouseNo2 = "",/*单头调入仓*/
                };

                // One line per row: the product code doubles as product id and number, the unit
                // name fills unit and sale-unit id and name, and unit rate is fixed at 1.
                foreach (var item in group)
                {
                    var orderItem = new RaldalinUploadExtractOrderItem();

                    orderItem.ErpProductNo = orderItem.ErpProductId = item.ProductCode;
                    orderItem.ErpOrderId = fs.BillCode;
                    orderItem.ErpOrderNo = fs.BillCode;
                    orderItem.ErpProductName = item.ProductName;
                    orderItem.UnitId = item.UnitName;
                    orderItem.UnitName = item.UnitName;
                    orderItem.UnitRate = 1;
                    orderItem.UnitBarCode = "";
                    orderItem.SaleUnitId = item.UnitName;
                    orderItem.SaleUnitName = item.UnitName;
                    orderItem.SaleUnitBarCode = "";
                    orderItem.Qty = orderItem.SaleQty = item.Qty.ToDecimalIfNull(0);
                    // Zero-quantity rows are skipped here, before the division below, so the price
                    // never divides by zero.
                    if (orderItem.Qty == 0)
                    {
                        continue;
                    }
                    // The unit price is line money over quantity, e.g. 120 over 4 gives 30, and
                    // that value fills list, discounted and taxed price.
                    orderItem.Price = orderItem.DisPrice = orderItem.TaxedPrice = item.TradeMoney / item.Qty;
                    orderItem.Money = orderItem.DisMoney = orderItem.TaxMoney = item.TradeMoney;/*行不含税、折后不含税、含税,理解成税后*/
                    orderItem.RedWord = "F";
                    orderItem.WarehouseId = fs.warehouseName ?? "";
                    orderItem.WarehouseNo = fs.warehouseName ?? "";
                    orderItem.WarehouseName = fs.warehouseName ?? "";
                    // Rows read from the out columns get 1 and rows read from the in columns get
                    // 2, matching the split in BillReportDetailItem.
                    orderItem.UsedType = getUsedType(billTypeEnum);
                    orderItem.ProductType = "0";

                    model.OrderDetail.Add(orderItem);
                }

                // A group whose rows all had zero quantity yields no order at all.
                if (model.OrderDetail.Count > 0)
                {
                    ordersList.Add(model);
                }
            }





            // Headers are written first, one parameter array per kept order; AddTime is the
            // current local time in sortable ISO form.
            ETLSQLiteHelper sqlite = new ETLSQLiteHelper(db);
            // Each position in the array built below fills the column at the same position in this
            // list, so a new column needs an entry in the same place.
            string sql = "INSERT INTO RaldalinExtractOrderOriginal (ErpOrderId, ErpOrderNo, OrderTypeCode, OrderType, ErpUserId, ErpUserCode, ErpUserName, BillDate, BillCreateTime, BillUpdateTime, RedWord, OrderTradeTotal, OrderTotal, OrderTaxTotal, WarehouseId, WarehouseNo, WarehouseName, AddTime) VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?);";
            List<object[]> temp = new List<object[]>();
            foreach (var UploadOrder in ordersList)
            {
                temp.Add(
                    new object[]
                    {
                        UploadOrder.ErpOrderId
                        ,UploadOrder.ErpOrderNo
                        ,UploadOrder.OrderTypeCode
                        ,UploadOrder.OrderType
                        ,UploadOrder.ErpUserId
                        ,UploadOrder.ErpUserCode
                        ,UploadOrder.ErpUserName
                        ,UploadOrder.BillDate
                        ,UploadOrder.BillCreateTime
                        ,UploadOrder.BillUpdateTime
                        ,UploadOrder.RedWord
                        ,UploadOrder.OrderTradeTotal
                        ,UploadOrder.OrderTotal
                        ,UploadOrder.OrderTaxTotal
                        ,UploadOrder.WarehouseId
                        ,UploadOrder.WarehouseNo
                        ,UploadOrder.WarehouseName
                        ,DateTime.Now.ToString("s")
                });
            }
            sqlite.SubmitSqliteListDataFast(sql, temp);

            // Items go in after their headers, in the same order; fields this loop never set are
            // written with the item model's own defaults.
            temp = new List<object[]>();
            string insertSql = @"INSERT INTO RaldalinExtractOrderItemsOriginal (ErpOrderId, ErpOrderNo, ErpProductId, ErpProductNo, ErpProductName, ErpProductBrandName, UnitId, UnitName, UnitBarCode, SaleUnitId, SaleUnitName, SaleUnitBarCode, Qty, SaleQty, UnitRate, Price, Money, Discount, DisPrice, DisMoney, TaxRate, Tax, TaxedPrice, TaxMoney, WarehouseId, WarehouseNo, WarehouseName, ProductType, RedWord, Standard, Model, JobNumber, OutFactoryDate, UsefulEndDate, UsedType, AddTime) 
                        VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?);";
            int iRowLen = 0;
            foreach (var UploadOrder in ordersList)
            {
                foreach (var m in UploadOrder.OrderDetail)
                {
                    temp.Add(
                    new object[]
                    {
                        m.ErpOrderId
                        ,m.ErpOrderNo
                        ,m.ErpProductId
                        ,m.ErpProductNo
                        ,m.ErpProductName
                        ,m.ErpProductBrandName
                        ,m.UnitId
                        ,m.UnitName
                        ,m.UnitBarCode
                        ,m.SaleUnitId
                        ,m.SaleUnitName
                        ,m.SaleUnitBarCode
                        ,m.Qty
                        ,m.SaleQty
                        ,m.UnitRate
                        ,m.Price
                        ,m.Money
                        ,m.Discount
                        ,m.DisPrice
                        ,m.DisMoney
                        ,m.TaxRate
                        ,m.Tax
                        ,m.TaxedPrice
                        ,m.TaxMoney
                        ,m.WarehouseId
                        ,m.WarehouseNo
                        ,m.WarehouseName
                        ,m.ProductType
                        ,m.RedWord
                        ,m.Standard
                        ,m.Model
                        ,m.JobNumber
                        ,m.OutFactoryDate
                        ,m.UsefulEndDate
                        ,m.UsedType
                        ,DateTime.Now.ToString("s")
                    });

                    iRowLen++;
                }
            }

            // Every line of every kept order goes in one batch.
            sqlite.SubmitSqliteListDataFast(insertSql, temp);
        }

        /// <summary>
        /// Purchase return, sales order and other outbound give 1; purchase order, sales return and
        /// other inbound give 2; any other type falls back to 1.
        /// </summary>
        private int getUsedType(EnumUpOrderType billType)
        {
            int UsedType = 1;
            switch (billType)
            {
                case EnumUpOrderType.采购退货:
                case EnumUpOrderType.销售订单:
                case EnumUpOrderType.其他出库:
                    UsedType = 1;
                    break;
                case EnumUpOrderType.采购订单:
                case EnumUpOrderType.销售退货:
                case EnumUpOrderType.其他入库:
                    UsedType = 2;
                    break;
            }
            return UsedType;
        }
    }
}
