using System.Collections.Generic;
using System.Data;
using RALDALIN.Client.Business.Sync.ERP.Version.S3;
using RALDALIN.Client.Model.APIParam;
using Xunit;

namespace RALDALIN.Tests.Sync.ERP
{
    /// <summary>
    /// The S3 WMS callbacks price a returned line with IxsaVanS3PriceHelper.GetBuyBillPrice: the ERP
    /// bill row, the unit the WMS posted and the posted quantities give the unit price, totals,
    /// discount and tax of the line sent back to the ERP.
    /// </summary>
    public class S3Tests
    {
        private static DataRow BillRow(string uid, decimal mqty)
        {
            var t = new DataTable();
            foreach (var c in new[] { "UID", "Qty", "Price", "Total", "Discount", "Tax", "MUID", "IsBaseUnitID", "MQty", "MUnitRate", "MUnitMsg", "MPrice", "FloatQty", "FloatUnitRate" })
                t.Columns.Add(c);
            t.Rows.Add(uid, 12, 2.5m, 30, 0.9m, 17, uid, false, mqty, 12, "", 30, 2, 6);
            return t.Rows[0];
        }

        private static DataRow UnitRow(string unitsId, bool isBase, decimal rate)
        {
            var t = new DataTable();
            t.Columns.Add("UnitsId"); t.Columns.Add("IsBaseUnit"); t.Columns.Add("UnitRate");
            t.Rows.Add(unitsId, isBase, rate);
            return t.Rows[0];
        }

        private static IxsaVanS3PriceHelper Price(DataRow row, DataRow unit, string qty, string assQty)
        {
            var helper = new IxsaVanS3PriceHelper { DitDefFomat = new Dictionary<string, object> { { "qty", 4 }, { "price", 4 }, { "total", 2 } } };
            return helper.GetBuyBillPrice(new ParamCallBackDetail { qty = qty, assQty = assQty }, row, unit);
        }

        [Fact]
        public void AnotherUnitIsPricedByItsRateThenDiscountedAndTaxed()
        {
            var m = Price(BillRow("U1", 1), UnitRow("U2", false, 12), "36", "3");

            Assert.Equal(30m, m.MPrice);          // 2.5 x 12
            Assert.Equal(90m, m.Total);           // 30 x 3
            Assert.Equal(81m, m.DiscountTotal);   // x 0.9
            Assert.Equal(94.77m, m.TaxTotal);     // tax 17 read as 17 %
            Assert.Equal(13.77m, m.TaxMoney);
            Assert.Equal(6m, m.nQty);             // 36 / 6
        }

        [Fact]
        public void TheBaseUnitTakesTheBasePrice()
        {
            var m = Price(BillRow("U1", 1), UnitRow("U0", true, 1), "4", "4");

            Assert.Equal(2.5m, m.MPrice);
            Assert.Equal(10m, m.Total);
        }

        [Fact]
        public void UnchangedUnitAndQuantityKeepTheBillsValues()
        {
            var m = Price(BillRow("U1", 3), UnitRow("U1", false, 12), "36", "3");

            Assert.Equal(30m, m.Total);
            Assert.Equal(2m, m.nQty);
        }
    }
}
