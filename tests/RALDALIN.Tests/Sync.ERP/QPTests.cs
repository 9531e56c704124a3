using System.Collections.Generic;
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
    }
}
