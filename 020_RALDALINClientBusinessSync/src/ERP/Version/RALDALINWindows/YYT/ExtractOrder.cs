/*
 * Loads one shop's sales bills into the RaldalinExtractOrderOriginal and
 * RaldalinExtractOrderItemsOriginal staging tables, at most once per time slot of the day.
 * DoWhileOrder asks ETLSyncTimesHelper about the bill type and records start. It then empties both
 * tables and calls addSaleInfo, which writes one header row per distinct bill code and one item
 * row per sale line. Finally it marks the slot finished or error.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.YYT
{
    public class ExtractOrder : RALDALINWindows.Base.ExtractOrder
    {
        public override void DoWhileOrder(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // Skips the whole run when the current slot is already recorded as finished.
            if (!ETLSyncTimesHelper.getSyncExtractState(pageParam.shopId, EnumETLSyncTimesType.bill))
            {
                return;
            }
            try
            {
                // The start, finished or error status covers clearing the staging tables and
                // loading. If the delete fails, the inserts below are not reached.
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.start);
                //清空临时表
                db.ExecSQL("delete from RaldalinExtractOrderItemsOriginal;delete from RaldalinExtractOrderOriginal;");
                // Loading runs before the slot is marked finished, so a failure while loading
                // is recorded as an error.
                addSaleInfo(db, pageParam);
                clearBillChange(db);
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.finshed);
            }
            catch (Exception ex)
            {
                // setInfo with the error status writes the record and then throws a new Exception
                // holding ex.Message, so the failure still leaves this method, without the
                // original exception attached.
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.error, ex.Message);
            }
        }

        /// <summary>
        /// Header rows come from grouping sale lines by trimmed BillCode; the first line of each
        /// bill supplies the store, date, type and warehouse. Totals are written as 0 and RedWord
        /// as 'F'. Item rows are then built from every line in the same list.
        /// </summary>
        public void addSaleInfo(IDataBase db, ExtractQueryPageParam pageParam)
        {
            List<YYTSaleBill> listSaleBill = YYTDataHelper.getSaleBill(pageParam.shopId);
            List<YYTProduct> listProduct = YYTDataHelper.getProduct(pageParam.shopId);
            List<YYTStore> listStore = YYTDataHelper.getStore(pageParam.shopId);
            var tempList_Sale = listSaleBill.GroupBy(x => new { BillCode = x.BillCode.Trim() }).ToList();
            string insertOrder = "";
            foreach (var x in tempList_Sale)
            {
                //取
                var item = listSaleBill.FirstOrDefault(x1 => x1.BillCode.Trim() == x.Key.BillCode.Trim());
                // When no store matches, ErpUserId falls back to the line's own store code.
                var store = listStore.FirstOrDefault(x1 => x1.StoreCode.Trim() == item.StoreCode.Trim());
                insertOrder = @"INSERT INTO RaldalinExtractOrderOriginal (ErpOrderId, ErpOrderNo, OrderTypeCode, OrderType, ErpUserId, ErpUserCode, ErpUserName, BillDate, BillCreateTime, BillUpdateTime, RedWord, OrderTradeTotal, OrderTotal, OrderTaxTotal, WarehouseId, WarehouseNo, WarehouseName, AddTime) VALUES (@ErpOrderId,@ErpOrderNo,@OrderTypeCode,@OrderType,@ErpUserId,@ErpUserCode,@ErpUserName,@BillDate,@BillCreateTime,@BillUpdateTime,@RedWord,@OrderTradeTotal,@OrderTotal,@OrderTaxTotal,@WarehouseId,@WarehouseNo,@WarehouseName,@AddTime);";
                db.AddInParam("ErpOrderId", item.BillCode.Trim());
                db.AddInParam("ErpOrderNo", item.BillCode.Trim());
                var billTypeCode = getBillTypeCode(item.BillType);
                db.AddInParam("OrderTypeCode", (int)billTypeCode);
                db.AddInParam("OrderType", billTypeCode.ToDescription());
                db.AddInParam("ErpUserId", store == null ? item.StoreCode.Trim() : store.Id.Trim());
                db.AddInParam("ErpUserCode", item.StoreCode.Trim());
                db.AddInParam("ErpUserName", item.StoreName.Trim());
                // An unparsable BillDate becomes DateTime's default, so all three bill times would
                // read '0001-01-01 00:00:00'.
                var billDateStr = item.BillDate.ToDateTimeIfNull(new DateTime()).ToString("yyyy-MM-dd HH:mm:ss");
                db.AddInParam("BillDate", billDateStr);
                db.AddInParam("BillCreateTime", billDateStr);
                db.AddInParam("BillUpdateTime", billDateStr);
                db.AddInParam("RedWord", "F");
                db.AddInParam("OrderTradeTotal", 0);
                db.AddInParam("OrderTotal", 0);
                db.AddInParam("OrderTaxTotal", 0);
                db.AddInParam("WarehouseId", item.StockType.Trim());
                db.AddInParam("WarehouseNo", item.StockType.Trim());
                db.AddInParam("WarehouseName", item.StockType.Trim());
                db.AddInParam("AddTime", DateTime.Now.ToString());
                db.ExecSQL(insertOrder);
            }

            insertOrder = "";
            for (var i = 0; i < listSaleBill.Count; i++)
            {
                //取
                var item = listSaleBill[i];
                var saleProduct = listProduct.FirstOrDefault(x1 => x1.ProdCode.Trim() == item.ProdCode.Trim());

                // Statements are appended to one batch. Each parameter name carries the line index
                // i, so names stay unique within a batch and never repeat across batches.
                insertOrder += $"INSERT INTO RaldalinExtractOrderItemsOriginal (ErpOrderId, ErpOrderNo, ErpProductId, ErpProductNo, ErpProductName, ErpProductBrandName, UnitId, UnitName, UnitBarCode, SaleUnitId, SaleUnitName, SaleUnitBarCode, Qty, SaleQty, UnitRate, Price, Money, Discount, DisPrice, DisMoney, TaxRate, Tax, TaxedPrice, TaxMoney, WarehouseId, WarehouseNo, WarehouseName, ProductType, RedWord, Standard, Model, JobNumber, OutFactoryDate, UsefulEndDate, UsedType, AddTime) \r\n" +
                       $"                        VALUES (@ErpOrderId_{i},@ErpOrderNo_{i},@ErpProductId_{i},@ErpProductNo_{i},@ErpProductName_{i},@ErpProductBrandName_{i},@UnitId_{i},@UnitName_{i},@UnitBarCode_{i},@SaleUnitId_{i},@SaleUnitName_{i},@SaleUnitBarCode_{i},@Qty_{i},@SaleQty_{i},@UnitRate_{i},@Price_{i},@Money_{i},@Discount_{i},@DisPrice_{i},@DisMoney_{i},@TaxRate_{i},@Tax_{i},@TaxedPrice_{i},@TaxMoney_{i},@WarehouseId_{i},@WarehouseNo_{i},@WarehouseName_{i},@ProductType_{i},@RedWord_{i},@Standard_{i},@Model_{i},@JobNumber_{i},@OutFactoryDate_{i},@UsefulEndDate_{i},@UsedType_{i},@AddTime_{i});";
                db.AddInParam($"ErpOrderId_{i}", item.BillCode.Trim());
                db.AddInParam($"ErpOrderNo_{i}", item.BillCode.Trim());
                // Without a matching product, the line's own code fills the id and number, and the
                // name and spec stay empty.
                db.AddInParam($"ErpProductId_{i}", saleProduct == null ? item.ProdCode.Trim() : saleProduct.Id);
                db.AddInParam($"ErpProductNo_{i}", saleProduct == null ? item.ProdCode.Trim() : saleProduct.Id.Trim());
                db.AddInParam($"ErpProductName_{i}", saleProduct == null ? "" : saleProduct.ProdName.Trim());
                db.AddInParam($"ErpProductBrandName_{i}", "");
                // The sale unit equals the base unit, so UnitRate is 1. With discount 1 and tax 0,
                // price and amount are copied into the discounted and taxed columns.
                var unit = item.ProdUnit.Trim();
                db.AddInParam($"UnitId_{i}", unit);
                db.AddInParam($"UnitName_{i}", unit);
                db.AddInParam($"UnitBarCode_{i}", "");
                db.AddInParam($"SaleUnitId_{i}", unit);
                db.AddInParam($"SaleUnitName_{i}", unit);
                db.AddInParam($"SaleUnitBarCode_{i}", "");
                var qty = item.ProdQuantity.ToDecimalIfNull(0);
                db.AddInParam($"Qty_{i}", qty);
                db.AddInParam($"SaleQty_{i}", qty);
                db.AddInParam($"UnitRate_{i}", 1);
                var price = item.ProdPrice.ToDecimalIfNull(0);
                db.AddInParam($"Price_{i}", price);
                var prodAmount = item.ProdAmount.ToDecimalIfNull(0);
                db.AddInParam($"Money_{i}", prodAmount);
                db.AddInParam($"Discount_{i}", 1);
                db.AddInParam($"DisPrice_{i}", price);
                db.AddInParam($"DisMoney_{i}", prodAmount);
                db.AddInParam($"TaxRate_{i}", 0);
                db.AddInParam($"Tax_{i}", 0);
                db.AddInParam($"TaxedPrice_{i}", price);
                db.AddInParam($"TaxMoney_{i}", prodAmount);
                db.AddInParam($"WarehouseId_{i}", item.StockType.Trim());
                db.AddInParam($"WarehouseNo_{i}", item.StockType.Trim());
                db.AddInParam($"WarehouseName_{i}", item.StockType.Trim());
                db.AddInParam($"ProductType_{i}", "1");
                db.AddInParam($"RedWord_{i}", "F");
                db.AddInParam($"Standard_{i}", saleProduct == null ? "" : saleProduct.ProdSpec);
                db.AddInParam($"Model_{i}", "");
                db.AddInParam($"JobNumber_{i}", "");
                db.AddInParam($"OutFactoryDate_{i}", "");
                db.AddInParam($"UsefulEndDate_{i}", "");
                db.AddInParam($"UsedType_{i}", getUseType(qty, item.Type));
                db.AddInParam($"AddTime_{i}", DateTime.Now.ToString());
                if (i > 0 && i % 20 == 0)
                {
                    db.ExecSQL(insertOrder);
                    insertOrder = "";
                }
            }
            if (!insertOrder.IsNullOrEmpty())
            {
                db.ExecSQL(insertOrder);
                insertOrder = "";
            }
        }

        /// <summary>
        /// Returns 2 for a negative quantity or an 'IN' line type and 1 otherwise. For example,
        /// quantity -3 with type 'OUT' gives 2, and quantity 5 with 'OUT' gives 1.
        /// </summary>
        private int getUseType(decimal qty, string type)
        {
            if (qty < 0 || type == "IN")
            {
                return 2;
            }
            else
            {
                return 1;
            }
        }
        /// <summary>
        /// Only the exact text '02-销售退货' maps to 销售退单. '01-销售发货', any other text and null all map
        /// to 销售出库.
        /// </summary>
        private EnumUpOrderType getBillTypeCode(string erpBillType)
        {
            switch (erpBillType)
            {
                case "01-销售发货":
                    return EnumUpOrderType.销售出库;
                case "02-销售退货":
                    return EnumUpOrderType.销售退单;
                default:
                    return EnumUpOrderType.销售出库;
            }
        }
    }
}
