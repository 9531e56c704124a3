using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Version.HH;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using Xunit;

namespace RALDALIN.Tests.Sync.ERP
{
    /// <summary>
    /// The HH adapters price an order line through HHOrderTaxHelper: the shop's OrderTaxType picks
    /// tax on top of the price (1), tax split out of a tax-inclusive total (2), or no tax.
    /// </summary>
    public class HHTests
    {
        /// <summary>
        /// Tax is passed as 13 and kept as the fraction 0.13. Type 1: 20 + 13% = 22.6. Type 2: 20 /
        /// 1.13 = 17.70, leaving 2.30 of tax. Type 0: no tax and a rate of 0.
        /// </summary>
        [Theory]
        [InlineData(1, 22.6, 2.6, 20, 0.13)]
        [InlineData(2, 20, 2.30, 17.70, 0.13)]
        [InlineData(0, 20, 0, 20, 0)]
        public void OrderLineTaxFollowsTheShopsTaxType(int taxType, double taxedMoney, double taxMoney, double disMoney, double tax)
        {
            // The base unit row supplies RetailPrice 12.
            var units = new DataTable();
            foreach (var c in new[] { "ptypeid", "IsBase", "RetailPrice", "BarCode" }) units.Columns.Add(c);
            units.Rows.Add("P1", "1", "12", "690");
            var cfg = new RaldalinConfig { OrderTaxType = taxType, ExtInfo = new List<RaldalinExtConfig>() };
            var item = new OrderDetailResult { price = "10", qty = "2", total = "20", maxQty = "2" };

            var line = new HHOrderTaxHelper("P1", item, 13, cfg, units);

            Assert.Equal((decimal)taxedMoney, line.TaxedMoney);
            Assert.Equal((decimal)taxMoney, line.TaxMoney);
            Assert.Equal((decimal)disMoney, line.disMoney);
            Assert.Equal((decimal)tax, line.tax);
            Assert.Equal(12m, line.RetailPrice);
        }

        [Fact]
        public void OrderLineOfAShopWithoutExtensionOptionsIsPriced()
        {
            var units = new DataTable();
            foreach (var c in new[] { "ptypeid", "IsBase", "RetailPrice", "BarCode" }) units.Columns.Add(c);
            units.Rows.Add("P1", "1", "12", "690");
            var item = new OrderDetailResult { price = "10", qty = "2", total = "20", maxQty = "2", pmtFee = "1" };

            // With ExtInfo null the line is still priced, and pmtFee 1 does not lower disMoney
            // from 20.
            var line = new HHOrderTaxHelper("P1", item, 13, new RaldalinConfig { ExtInfo = null }, units);

            Assert.Equal(20m, line.disMoney);
        }

        /// <summary>
        /// Freight spreading over the lines of a WMS callback, and the taxed unit prices of an
        /// order line.
        /// </summary>
        public class FreightAndTaxedPrice
        {
            static List<RaldalinExtConfig> Spread(string how) => new List<RaldalinExtConfig>
            {
                new RaldalinExtConfig { KeyWord = EnumIdentification.FreightApportionment.ToString(), KeyValue = how }
            };

            [Fact]
            public void AmountSpreadGoesOnlyOverTheLinesThatShareIt()
            {
                // Spread "2" goes by amount. The PStutas 2 line takes no share, so 10 is split
                // 60:40, giving 6 and 4.
                var lines = new List<ErpBakdly>
                {
                    new ErpBakdly { AssQty = 1, discounttotal = 60 },
                    new ErpBakdly { AssQty = 1, discounttotal = 40, PStutas = 2 },
                    new ErpBakdly { AssQty = 1, discounttotal = 40 },
                };

                HHOrderDetailHelper.GetFreightPrice(10, Spread("2"), lines);

                Assert.Equal(new[] { 6m, 0m, 4m }, lines.Select(l => l.FeeTotal));
            }

            [Fact]
            public void AmountSpreadOverGiftLinesOnlyLeavesThemAlone()
            {
                // Only a gift line, so there is nothing to spread over and FeeTotal stays 0.
                var lines = new List<ErpBakdly> { new ErpBakdly { AssQty = 1, PStutas = 1 } };

                HHOrderDetailHelper.GetFreightPrice(10, Spread("2"), lines);

                Assert.Equal(0m, lines[0].FeeTotal);
            }

            [Fact]
            public void QuantitySpreadCountsRowsOfEveryAccount()
            {
                // Spread "1" goes by quantity over rows of both atypeids: 5 units in all, so 10 ×
                // 2/5 = 4, 4, and 10 × 1/5 = 2.
                var rows = new DataTable();
                foreach (var c in new[] { "AssQty", "discounttotal", "Tax_total", "PStutas", "FeeTotal", "InTotal", "InPrice" }) rows.Columns.Add(c, typeof(decimal));
                rows.Columns.Add("atypeid");
                rows.Rows.Add(2, 0, 0, 0, 0, 0, 0, "0000100001");
                rows.Rows.Add(2, 0, 0, 0, 0, 0, 0, "0000100002");
                rows.Rows.Add(1, 0, 0, 0, 0, 0, 0, "0000100001");

                HHOrderDetailHelper.GetFreightPrice(10, Spread("1"), rows);

                Assert.Equal(new[] { 4m, 4m, 2m }, rows.Rows.Cast<DataRow>().Select(r => (decimal)r["FeeTotal"]));
            }

            /// <summary>
            /// Type 1 with no coupon: 10 × 1.13 = 11.3. Type 2: 10 less the coupon of 1 gives 9,
            /// which already includes tax.
            /// </summary>
            [Theory]
            [InlineData(1, "0", 11.3, 11.3)]
            [InlineData(2, "1", 9, 9)]
            public void TaxedPricesFollowTheDiscountedPrice(int taxType, string coupon, double taxedPrice, double mTaxedPrice)
            {
                var units = new DataTable();
                foreach (var c in new[] { "ptypeid", "IsBase", "RetailPrice", "BarCode" }) units.Columns.Add(c);
                units.Rows.Add("P1", "1", "12", "690");
                var cfg = new RaldalinConfig
                {
                    OrderTaxType = taxType,
                    ExtInfo = new List<RaldalinExtConfig> { new RaldalinExtConfig { KeyWord = EnumIdentification.IsSubStandardPriceFromFee.ToString(), KeyValue = "true" } }
                };
                var item = new OrderDetailResult { price = "10", qty = "2", total = "20", maxQty = "2", couponFaceValue = coupon };

                var line = new HHOrderTaxHelper("P1", item, 13, cfg, units);

                Assert.Equal((decimal)taxedPrice, line.TaxedPrice);
                Assert.Equal((decimal)mTaxedPrice, line.MTaxedPrice);
            }
        }
    }
}
