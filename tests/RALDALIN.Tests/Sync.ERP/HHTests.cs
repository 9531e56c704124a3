using System.Collections.Generic;
using System.Data;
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
        [Theory]
        [InlineData(1, 22.6, 2.6, 20, 0.13)]
        [InlineData(2, 20, 2.30, 17.70, 0.13)]
        [InlineData(0, 20, 0, 20, 0)]
        public void OrderLineTaxFollowsTheShopsTaxType(int taxType, double taxedMoney, double taxMoney, double disMoney, double tax)
        {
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
    }
}
