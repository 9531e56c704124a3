using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.ERP.Version.GM;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using Xunit;

namespace RALDALIN.Tests.Sync.ERP
{
    /// <summary>
    /// A GM order line's amounts: the shop's OrderTaxType decides whether the product's tax is put
    /// on top of the paid amount (1), taken out of it (2), or left off (any other).
    /// </summary>
    public class GMTests
    {
        /// <summary>
        /// Type 1: 100 paid + 13% = 113. Type 2: the 113 paid holds 13 of tax, leaving 100. Any
        /// other type: no tax, so 100 throughout.
        /// </summary>
        [Theory]
        [InlineData(1, "100", 113, 13, 100)]
        [InlineData(2, "113", 113, 13, 100)]
        [InlineData(0, "100", 100, 0, 100)]
        public void OrderLineTaxFollowsTheShopsTaxType(int orderTaxType, string paid, decimal taxedMoney, decimal taxMoney, decimal disMoney)
        {
            var cfg = new RaldalinConfig
            {
                OrderTaxType = orderTaxType,
                ExtInfo = new List<RaldalinExtConfig> { new RaldalinExtConfig { KeyWord = "none", KeyValue = "" } }
            };
            var item = new OrderDetailResult { qty = "1", price = paid, total = paid };

            var line = new GMOrderTaxHelper(item, new PtypeInfo { tax = 13m }, cfg, new RaldalinProductRelations());

            Assert.Equal(taxedMoney, line.TaxedMoney);
            Assert.Equal(taxMoney, line.TaxMoney);
            Assert.Equal(disMoney, line.disMoney);
        }

        [Fact]
        public void RetailPricedLineWithoutUnitMatchKeepsItsBigUnitPrices()
        {
            // Only IsERPPriceValid is switched on. With no unit match, MPrice stays at 10 and
            // MTaxedPrice is 10 × 1.13 = 11.3.
            var cfg = new RaldalinConfig
            {
                OrderTaxType = 1,
                ExtInfo = new List<RaldalinExtConfig> { new RaldalinExtConfig { KeyWord = EnumIdentification.IsERPPriceValid.ToString(), KeyValue = "true" } }
            };
            var item = new OrderDetailResult { qty = "2", price = "10", total = "20" };

            var line = new GMOrderTaxHelper(item, new PtypeInfo { tax = 13m }, cfg, new RaldalinProductRelations());

            Assert.Equal(10m, line.MPrice);
            Assert.Equal(11.3m, line.MTaxedPrice);
        }
    }
}
