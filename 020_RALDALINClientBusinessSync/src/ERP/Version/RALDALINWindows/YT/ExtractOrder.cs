/*
 * Rebuilds the order staging tables from spreadsheet data loaded through YTDataHelper.
 * DoWhileOrder checks that a bill extract is due for the shop, empties
 * RaldalinExtractOrderItemsOriginal and RaldalinExtractOrderOriginal, records status, then calls
 * addSaleInfo and clearBillChange. addSaleInfo reads the sale sheet and the return sheet and keeps
 * only the rows whose BillType matches each sheet's expected text. It groups the lines by trimmed
 * BillCode into one header per bill, then writes the headers and the lines through ETLSQLiteHelper
 * in two bulk submissions. Exceptions are stored as an error status with both message and stack
 * trace.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.YT
{
    public class ExtractOrder:Base.ExtractOrder
    {
        public override void DoWhileOrder(IDataBase db, ExtractQueryPageParam pageParam)
        {
            if (!ETLSyncTimesHelper.getSyncExtractState(pageParam.shopId, EnumETLSyncTimesType.bill))
            {
                return;
            }
            try
            {
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.start);
                // The line items are deleted before the headers, and both deletes go in one
                // ExecSQL call.
                db.ExecSQL("delete from RaldalinExtractOrderItemsOriginal;delete from RaldalinExtractOrderOriginal;");

              
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.finshed);

                addSaleInfo(db, pageParam);
                clearBillChange(db);
            }
            catch (Exception ex)
            {
                // The message and the stack trace are joined with --- so the stored status also
                // shows where the failure happened.
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.error, ex.Message+"---"+ex.StackTrace);
            }
        }




        public void addSaleInfo(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // Each source is filtered to its own BillType value, so rows of any other type in the
            // same sheet are dropped. Both getters return the list built by getOBJ, so Where is
            // given a list even when no workbook matched.
            List<YTSaleBill> allBillItem = YTDataHelper.getSaleBill(pageParam.shopId).Where(s => s.BillType == "销售开单").ToList();//销售开单
            List<YTSaleBill> allBillItem2 = YTDataHelper.getSaleReturnBill(pageParam.shopId).Where(s => s.BillType == "销售退货").ToList();//销售退货

            if (allBillItem == null)
            {
                allBillItem = new List<YTSaleBill>();
            }
            // Return lines are appended after the sale lines. They carry the Type "IN" set by
            // getSaleReturnBill, which getUseType later turns into 2.
            if (allBillItem2 != null && allBillItem2.Any())
            {
                allBillItem.AddRange(allBillItem2);
            }
            // Bills are keyed by trimmed code only, so " A1" and "A1 " form one header, and a sale
            // and a return sharing a code also form one header.
            var allBillHead = allBillItem.GroupBy(x => new
            {
                BillCode = x.BillCode?.Trim(),
            });




            //RaldalinExtractOrderOriginal
            ETLSQLiteHelper helper = new ETLSQLiteHelper(db);
            string sqliteSqlOrder = $"INSERT INTO RaldalinExtractOrderOriginal (ErpOrderId, ErpOrderNo, OrderTypeCode, OrderType, ErpUserId, ErpUserCode, ErpUserName, BillDate, BillCreateTime, BillUpdateTime, RedWord, OrderTradeTotal, OrderTotal, OrderTaxTotal, WarehouseId, WarehouseNo, WarehouseName, AddTime) " +
                $"VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?);";
            List<object[]> intoListOrder = new List<object[]>();

            foreach (var it in allBillHead)
            {
                // Header fields come from the first line of the bill in list order. Sale lines
                // come before return lines, so a code shared by both takes the sale line's values.
                YTSaleBill firstBill = allBillItem.FirstOrDefault(x => x.BillCode?.Trim() == it.Key.BillCode?.Trim());

                string BillDate = firstBill.BillDate;
                // DateTime.MinValue is passed to ToDateTimeIfNull as the fallback value, and
                // format "s" writes the sortable yyyy-MM-ddTHH:mm:ss form.
                var datetime = BillDate.ToDateTimeIfNull(DateTime.MinValue).ToString("s");
                var billTypeCode = getBillTypeCode(firstBill.BillType);
                // The bill code fills both the id and the number, the store code fills the user id
                // and code, and StockType fills all three warehouse columns. The totals are set to
                // 0 and RedWord to "F".
                intoListOrder.Add(new object[] {
                    it.Key.BillCode?.Trim(),//ErpOrderId
                    it.Key.BillCode?.Trim(),//ErpOrderNo
                    (int)(billTypeCode),//OrderTypeCode
                    billTypeCode.ToDescription(),//OrderType
                    firstBill.StoreCode?.Trim(),//ErpUserId
                    firstBill.StoreCode?.Trim(),//ErpUserCode
                    firstBill.StoreName?.Trim(),//ErpUserName
                    datetime,//BillDate
                    datetime,//BillCreateTime
                    datetime,//BillUpdateTime
                    "F",//RedWord
                    0,//OrderTradeTotal
                    0,//OrderTotal
                    0,//OrderTaxTotal
                    firstBill.StockType?.Trim(),//WarehouseId
                    firstBill.StockType?.Trim(),//WarehouseNo
                    firstBill.StockType?.Trim(),//WarehouseName
                    DateTime.Now.ToString("s"),//AddTime
                });
            }
            // All headers are submitted in one call before any line item is built.
            helper.SubmitSqliteListDataFast(sqliteSqlOrder, intoListOrder);



            //RaldalinExtractOrderItemsOriginal
            intoListOrder = new List<object[]>();
            // There are 36 columns with one ? placeholder each, so every object array below must
            // list its values in exactly this column order.
            string sqliteSql = $"INSERT INTO RaldalinExtractOrderItemsOriginal (ErpOrderId, ErpOrderNo, ErpProductId, ErpProductNo, ErpProductName, ErpProductBrandName, UnitId, UnitName, UnitBarCode, SaleUnitId, SaleUnitName, SaleUnitBarCode, Qty, SaleQty, UnitRate, Price, Money, Discount, DisPrice, DisMoney, TaxRate, Tax, TaxedPrice, TaxMoney, WarehouseId, WarehouseNo, WarehouseName, ProductType, RedWord, Standard, Model, JobNumber, OutFactoryDate, UsefulEndDate, UsedType, AddTime) " +
                                 $"VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?);";
            for (var i = 0; i < allBillItem.Count; i++)
            {
                YTSaleBill aBill = allBillItem[i];
                var produnit = aBill.ProdUnit?.Trim();
                // Quantity, price and amount texts are converted to decimal, with decimal.Zero
                // given as the fallback.
                var ProdQuantity = aBill.ProdQuantity.ToDecimalIfNull(decimal.Zero);
                var ProdPrice = aBill.ProdPrice.ToDecimalIfNull(decimal.Zero);
                var ProdAmount = aBill.ProdAmount.ToDecimalIfNull(decimal.Zero);



                // Every line uses unit rate 1, discount 1 and no tax. As a result, Price, DisPrice
                // and TaxedPrice all equal ProdPrice, and Money, DisMoney and TaxMoney all equal
                // ProdAmount.
                intoListOrder.Add(new object[] {
                    aBill.BillCode?.Trim(),//ErpOrderId
                    aBill.BillCode?.Trim(),//ErpOrderNo
                    aBill.ProdCode?.Trim(),//ErpProductId
                    aBill.ProdCode?.Trim(),//ErpProductNo
                    aBill.ProdName?.Trim(),//ErpProductName
                    "",//ErpProductBrandName
                    produnit,//UnitId
                    produnit,//UnitName
                    "",//UnitBarCode
                    produnit,//SaleUnitId
                    produnit,//SaleUnitName
                    "",//SaleUnitBarCode
                    ProdQuantity,//Qty
                    ProdQuantity,//SaleQty
                    1,//UnitRate
                    ProdPrice,//Price
                    ProdAmount,//Money
                    1,//Discount
                    ProdPrice,//DisPrice
                    ProdAmount,//DisMoney
                    0,//TaxRate
                    0,//Tax
                    ProdPrice,//TaxedPrice
                    ProdAmount,//TaxMoney
                    aBill.StockType?.Trim(),//WarehouseId
                    aBill.StockType?.Trim(),//WarehouseNo
                    aBill.StockType?.Trim(),//WarehouseName
                    "0",//ProductType
                    "F",//RedWord
                    aBill.ProdSpec,//Standard
                    "",//Model
                    "",//JobNumber
                    "",//OutFactoryDate
                    "",//UsefulEndDate
                    getUseType(ProdQuantity, aBill.Type),//UsedType
                    DateTime.Now.ToString("s"),//AddTime
                });
            }
            helper.SubmitSqliteListDataFast(sqliteSql, intoListOrder);
        }



        /// <summary>
        /// Returns 2 for a negative quantity or for a line from the return sheet (Type "IN"), and 1
        /// otherwise. For example, a sale line with quantity 5 gives 1, a sale line with quantity
        /// -2 gives 2, and a return line with quantity 3 gives 2.
        /// </summary>
        private int getUseType(decimal qty, string type)
        {
            if (qty < decimal.Zero || type == "IN")
            {
                return 2;
            }
            return 1;
        }

        /// <summary>
        /// Maps the sheet's bill-type text to an order type, and any unlisted text counts as Sale.
        /// Each enum value also accepts further spellings besides the two values that addSaleInfo's
        /// filters let through.
        /// </summary>
        private EnumUpOrderType getBillTypeCode(string erpBillType)
        {
            switch (erpBillType)
            {
                case "01-销售发货":
                case "未发货冲单":
                case "销售开单":
                    return EnumUpOrderType.Sale;
                case "02-销售退货":
                case "销售退货":
                    return EnumUpOrderType.SaleReturn;
                default:
                    return EnumUpOrderType.Sale;
            }
        }
        /// <summary>
        /// Picks 1 or 2 from substrings of the bill type. When neither substring is present it uses
        /// the sign of qty, where a positive value gives 1 and zero or negative gives 2.
        /// </summary>
        private int GetUserType(string bILLTYPE, decimal qty)
        {
            if (bILLTYPE.Contains("退货销售单"))
                return 2;
            else if (bILLTYPE.Contains("正常销售单"))
                return 1;
            else
            {
                if (qty > 0)
                    return 1;
                else
                    return 2;
            }
        }
    }
}
