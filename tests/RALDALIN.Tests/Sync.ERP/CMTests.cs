using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.ERP.Version.CM;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using Xunit;

namespace RALDALIN.Tests.Sync.ERP
{
    /// <summary>
    /// The CM adapters price an order line through CMOrderTaxHelper: with OrderTaxType 1 the tax is
    /// added on top of the line total, with 2 the total is taken as tax-included and split back, and
    /// with any other type the line carries no tax.
    /// </summary>
    public class CMTests
    {
        /// <summary>
        /// Type 1: 100 + 13% = 113. Type 2: the 100 already holds tax, so 100 / 1.13 = 88.50 and
        /// the tax is 11.50. Type 0: no tax.
        /// </summary>
        [Theory]
        [InlineData(1, 100.00, 13.00, 113.00)]
        [InlineData(2, 88.50, 11.50, 100.00)]
        [InlineData(0, 100.00, 0.00, 100.00)]
        public void OrderLineTaxFollowsTheShopsTaxType(int orderTaxType, decimal untaxed, decimal taxMoney, decimal taxed)
        {
            // A single entry under an unused key keeps ExtInfo non-empty without switching on any
            // option.
            var cfg = new RaldalinConfig
            {
                OrderTaxType = orderTaxType,
                ExtInfo = new List<RaldalinExtConfig> { new RaldalinExtConfig { KeyWord = "none", KeyValue = "" } }
            };
            var item = new OrderDetailResult { qty = "2", price = "50", total = "100" };

            var line = new CMOrderTaxHelper(item, new PtypeInfo { tax = 13 }, cfg, new RaldalinProductRelations());

            Assert.Equal(untaxed, line.disMoney);
            Assert.Equal(taxMoney, line.TaxMoney);
            Assert.Equal(taxed, line.TaxedMoney);
        }

        private static RaldalinConfig DiscountConfig(int orderTaxType, string discountMode)
        {
            // Discount calculation is always on; the mode entry is added only when a mode is
            // given.
            var ext = new List<RaldalinExtConfig> { new RaldalinExtConfig { KeyWord = EnumIdentification.是否启用商品优惠计算.ToString(), KeyValue = "true" } };
            if (discountMode != null)
            {
                ext.Add(new RaldalinExtConfig { KeyWord = EnumIdentification.商品优惠价计算方式.ToString(), KeyValue = discountMode });
            }
            return new RaldalinConfig { OrderTaxType = orderTaxType, ExtInfo = ext };
        }

        [Fact]
        public void DiscountedLineWithoutUnitMatchingKeepsItsBigUnitPrices()
        {
            var item = new OrderDetailResult { qty = "2", price = "50", total = "100" };

            // With no unit matching, MPrice stays at the order price 50 and MTaxedPrice is 50 ×
            // 1.13 = 56.5.
            var line = new CMOrderTaxHelper(item, new PtypeInfo { tax = 13 }, DiscountConfig(1, null), new RaldalinProductRelations());

            Assert.Equal(50m, line.MPrice);
            Assert.Equal(56.5m, line.MTaxedPrice);
        }

        [Fact]
        public void TaxIncludedLinePaidWhollyByCouponsImports()
        {
            var item = new OrderDetailResult { qty = "2", price = "50", total = "100", couponFaceValue = "50" };

            // Tax-included type 2 with mode Normal: Money stays at the 100 total while disMoney
            // drops to 0.
            var line = new CMOrderTaxHelper(item, new PtypeInfo { tax = 13 }, DiscountConfig(2, "Normal"), new RaldalinProductRelations());

            Assert.Equal(100m, line.Money);
            Assert.Equal(0m, line.disMoney);
        }

        [Fact]
        public void PurchaseLineWithoutDiscountKeepsItsTotals()
        {
            // tax 13 on a 100 total: TaxTotal 13 and Tax_total 113, with no discount taken off.
            var item = new buyItemResult { qty = "2", price = "50", total = "100", tax = "13" };

            var line = new CMBuyPriceHelper(item);

            Assert.Equal(100m, line.DiscountTotal);
            Assert.Equal(113m, line.Tax_total);
            Assert.Equal(13m, line.TaxTotal);
        }
    }
}
