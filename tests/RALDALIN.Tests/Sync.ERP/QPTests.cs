using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using Xunit;
using QP = RALDALIN.Client.Business.Sync.ERP.Version.QP;

namespace RALDALIN.Tests.Sync.ERP
{
    /// <summary>
    /// QP's bill header: promotion plus coupon is the fee; with discounting on it comes off the item total,
    /// and a freight line adds to the total and counts as one more item.
    /// </summary>
    public class QPTests
    {
        [Theory]
        [InlineData(false, "5", "10", 108, 15, 4)]
        [InlineData(true, "5", "10", 93, 0, 4)]
        [InlineData(false, "", null, 108, 0, 4)]
        public void HeaderTotalsFoldDiscountAndFreight(bool discount, string pmtFee, string coupon, decimal total, decimal fee, decimal qty)
        {
            var cfg = new RaldalinConfig
            {
                ExtInfo = new List<RaldalinExtConfig> { new RaldalinExtConfig { KeyWord = EnumIdentification.PlaceOrder_CalculationDiscount.ToString(), KeyValue = discount ? "true" : "false" } },
                extCfg = new RaldalinConfigExtcfg { dlyFeePrec = "2" },
            };
            var index = new OrderIndexResult { itemsFee = "100", itemsQty = "3", pmtFee = pmtFee, couponFaceValue = coupon, dlyFee = "8" };

            var helper = new QP.QPOrderIndexHelper(cfg, new RaldalinConfigErp(), index);

            Assert.Equal(total, helper.totalmoney);
            Assert.Equal(fee, helper.fee);
            Assert.Equal(qty, helper.itemsQty);
        }

        private static RaldalinConfig Cfg(int taxType, params EnumIdentification[] on) => new RaldalinConfig
        {
            OrderTaxType = taxType,
            ExtInfo = on.Select(k => new RaldalinExtConfig { KeyWord = k.ToString(), KeyValue = "true" }).ToList(),
        };

        /// <summary>A line sold in the product's second unit (box of 10) is priced from the box price.</summary>
        [Fact]
        public void LineInTheSecondUnitTakesTheBoxPrice()
        {
            var ptype = new PtypeInfo { PtypeID = "1", Unit1 = "piece", Unit2 = "box", UnitRate = 10 };
            var item = new OrderDetailResult { qty = "20", price = "5", total = "100", maxUnit = "box", maxUnitRate = "10", maxPrice = "50", maxQty = "2" };

            var helper = new QP.QPOrderTaxHelper(item, ptype, Cfg(0, EnumIdentification.CommonConfig_IsMatchUnit));

            Assert.Equal(50, helper.MPrice);
            Assert.Equal(2, helper.MQty);
            Assert.Equal(5, helper.Price);
        }

        /// <summary>Tax included, discount on: the taxed unit price is the discounted one (100 less 5 a piece over 4 is 80, 20 a piece).</summary>
        [Fact]
        public void TaxIncludedDiscountedLineKeepsTheDiscountedTaxedPrice()
        {
            var ptype = new PtypeInfo { PtypeID = "1", Unit1 = "piece", tax = 13 };
            var item = new OrderDetailResult { qty = "4", price = "25", total = "100", couponFaceValue = "2", pmtFee = "3", payables = "80" };

            var helper = new QP.QPOrderTaxHelper(item, ptype, Cfg(2, EnumIdentification.PlaceOrder_CalculationDiscount));

            Assert.Equal(20, helper.TaxedPrice);
            Assert.Equal(80, helper.TaxedMoney);
        }
    }
}
