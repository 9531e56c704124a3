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
        [Theory]
        [InlineData(1, 100.00, 13.00, 113.00)]
        [InlineData(2, 88.50, 11.50, 100.00)]
        [InlineData(0, 100.00, 0.00, 100.00)]
        public void OrderLineTaxFollowsTheShopsTaxType(int orderTaxType, decimal untaxed, decimal taxMoney, decimal taxed)
        {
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
    }
}
