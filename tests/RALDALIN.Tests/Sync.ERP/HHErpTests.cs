using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.ERP.Version.HHErp;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using Xunit;

namespace RALDALIN.Tests.Sync.ERP
{
    /// <summary>
    /// The HHErp multi-account adapters write each order line's note from the shop's row summary
    /// setting (a comma list of RowSummaryInformationTypeEnum names).
    /// </summary>
    public class HHErpTests
    {
        /// <summary>
        /// An empty setting gives an empty note. Fee amounts print with two decimals, per unit and
        /// per line: coupon 2.5 × 4 = 10.00 and pmtFee 1 × 4 = 4.00.
        /// </summary>
        [Theory]
        [InlineData("", "")]
        [InlineData("Remark,SKUNO", "gift wrap S001")]
        [InlineData("SkuName,ShowFee", " Tea 抵扣:2.50(单品),10.00(合计) 优惠:1.00(单品),4.00(合计)")]
        [InlineData("SkuSpec,ShowName", " 500g 活动：Autumn sale")]
        public void RowNoteHasThePartsTheShopSwitchedOn(string setting, string expected)
        {
            var cfg = new RaldalinConfig
            {
                ExtInfo = new List<RaldalinExtConfig>
                {
                    new RaldalinExtConfig { KeyWord = EnumIdentification.OrderImportRowSummaryInformationTypeEnum.ToString(), KeyValue = setting }
                }
            };
            // One item fills every field, so each setting shows only the parts it names.
            var item = new OrderDetailResult
            {
                buyerMemo = "gift wrap", skuNo = "S001", productName = "Tea", props = "500g",
                couponFaceValue = "2.5", pmtFee = "1", qty = "4", discountDesc = "Autumn sale"
            };

            Assert.Equal(expected, HHMultiRowSummaryHelper.GetRowSummaryInformation(item, cfg));
        }
    }
}
