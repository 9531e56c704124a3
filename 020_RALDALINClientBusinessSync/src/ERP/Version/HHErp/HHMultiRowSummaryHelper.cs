/*
 * Builds the remark text for one order detail row from switches in RaldalinConfig. The buyer memo,
 * SKU number, product name, spec, coupon and discount amounts, and promotion description are each
 * added only when their switch is on. The joined text is passed to SubOrderCommentLength with a
 * limit of 255.
 */
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp
{
    public class HHMultiRowSummaryHelper
    {
        public static string GetRowSummaryInformation(OrderDetailResult item, RaldalinConfig cfg)
        {
            string name = "";
            //商品备注  
            if (!item.buyerMemo.IsNullOrEmpty() && OrderImportUtil.isDownRowRemark(cfg))
            {
                name = item.buyerMemo;
            }
            // Every later part is prefixed with a space, so when the memo is off or empty the
            // result begins with one.
            if (OrderImportUtil.isDownRowSKuNo(cfg))
            {
                name = name + " " + item.skuNo;
            }
            if (OrderImportUtil.isDownRowSkuName(cfg))
            {
                name = name + " " + item.productName;
            }
            if (OrderImportUtil.isDownRowSkuSpec(cfg))
            {
                name = name + " " + item.props;
            }
            //费用开关
            bool isDownRowFeeInfo = OrderImportUtil.isDownRowFeeInfo(cfg);
            //优惠券
            if (isDownRowFeeInfo && item.couponFaceValue.ToDecimalIfNull() > decimal.Zero)
            {
                var total = item.couponFaceValue.ToDecimalIfNull() * item.qty.ToDecimalIfNull();
                name += string.Format(" 抵扣:{0}(单品),{1}(合计)", item.couponFaceValue.ToFormattedDecimal(),
                           total.ToFormattedDecimal());
            }
            //优惠金额
            if (isDownRowFeeInfo && item.pmtFee.ToDecimalIfNull() > decimal.Zero)
            {
                var total = item.pmtFee.ToDecimalIfNull() * item.qty.ToDecimalIfNull();
                name += string.Format(" 优惠:{0}(单品),{1}(合计)", item.pmtFee.ToFormattedDecimal(),
                        total.ToFormattedDecimal());
            }

            // The promotion text has its own switch, separate from the fee switch, and is skipped
            // when blank.
            if (OrderImportUtil.isDownRowFeeNameInfo(cfg) &&
                !string.IsNullOrWhiteSpace(item.discountDesc))
            {
                name += string.Format(" 活动：{0}", item.discountDesc);
            }

            return OrderImportUtil.SubOrderCommentLength(name,255);
        }
    }
}
