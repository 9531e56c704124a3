using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.ERP.Version.KingdeeKIS;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using Xunit;

namespace RALDALIN.Tests.Sync.ERP
{
    /// <summary>
    /// KingdeeKIS prices an order line with KDKISOrderTaxHelper from the paid amount: tax goes on
    /// top (type 1) or is split out (type 2); unless OrderTaxInclude is set off, the line keeps
    /// its list price and total and shows the paid share as a discount rate.
    /// </summary>
    public class KingdeeKISTests
    {
        [Theory]
        [InlineData(1, null, 100, 90, 11.70, 90)]
        [InlineData(2, null, 100, 79.65, 10.35, 90)]
        [InlineData(0, "false", 90, 90, 0, 100)]
        public void OrderLineTaxFollowsTheShopsTaxType(int taxType, string taxInclude, double money, double disMoney, double taxMoney, double disCount)
        {
            var ext = new List<RaldalinExtConfig>();
            if (taxInclude != null)
                ext.Add(new RaldalinExtConfig { KeyWord = EnumIdentification.OrderTaxInclude.ToString(), KeyValue = taxInclude });
            var cfg = new RaldalinConfig { OrderTaxType = taxType, ExtInfo = ext };
            var item = new OrderDetailResult { qty = "2", price = "50", total = "100", payables = "90", couponFaceValue = "10" };

            var line = new KDKISOrderTaxHelper(item, 13, cfg);

            Assert.Equal((decimal)money, line.Money);
            Assert.Equal((decimal)disMoney, line.disMoney);
            Assert.Equal((decimal)taxMoney, line.TaxMoney);
            Assert.Equal((decimal)disCount, line.disCount);
        }

        [Fact]
        public void OrderLineOfAShopWithoutExtensionOptionsKeepsItsListPrice()
        {
            // A shop with no extension options is loaded with ExtInfo null.
            var cfg = new RaldalinConfig { OrderTaxType = 1, ExtInfo = null };
            var item = new OrderDetailResult { qty = "2", price = "50", total = "100", payables = "90", couponFaceValue = "10" };

            var line = new KDKISOrderTaxHelper(item, 13, cfg);

            Assert.Equal(100m, line.Money);
            Assert.Equal(90m, line.disMoney);
            Assert.Equal(90m, line.disCount);
        }
    }
}
