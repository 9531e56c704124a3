/*
 * Derives bill header figures from an order header. The discount is the promotion fee plus the
 * coupon face value. The total is the goods amount minus that discount, and quantity is the item
 * count. The receivable and settlement balance both equal the final total. Config switches can
 * zero the stored discount or add a positive delivery fee to both total and quantity.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.ZYJS;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;


namespace RALDALIN.Client.Business.Sync.ERP.Version.ZYJS
{
    public class ZYJSOrderIndexHelper
    {
        public ZYJSOrderIndexHelper(RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index)
        {
            fee = index.pmtFee.ToDecimalIfNull(0) + index.couponFaceValue.ToDecimalIfNull(0);
            //订单额要减优惠
            total = index.itemsFee.ToDecimalIfNull(0);
            total -= fee;

            quantity = index.itemsQty.ToDecimalIfNull(0);

            // The discount has already been taken off total, so zeroing fee here only clears the
            // separate discount figure and leaves total unchanged.
            if (OrderImportUtil.isCalculationDiscount(cfg))
            {
                //抛单额时计算出折扣
                fee = 0;
            }

            // For example, itemsFee 100, pmtFee 5, coupon 5 and dlyFee 8 give total 100 - 10 + 8 =
            // 98, and the freight counts as one more item.
            if (OrderImportUtil.isDlyFeePrec(cfg) && index.dlyFee.ToDecimalIfNull(0) > 0)
            {
                //抛运费至货款单金额
                quantity += 1;
                total += index.dlyFee.ToDecimalIfNull(0);
            }
            // Both balances are set after any freight has been added, so they match the final
            // total.
            ysmoney = total;
            jsye = total;

            #region 备注只截取100字
            note = OrderImportUtil.GetCommentStr(index, cfg, 100);
            #endregion
        }

        /// <summary>
        /// 优惠金额
        /// </summary>
        public decimal fee { get; set; }
        /// <summary>
        /// 表头总金额 商品数量
        /// 总金额要减优惠
        /// </summary>
        public decimal total { get; set; }

        /// <summary>
        /// 总件数
        /// </summary>
        public decimal quantity { get; set; }

        /// <summary>
        /// 应收
        /// </summary>
        public decimal ysmoney { get; set; }

        /// <summary>
        /// 结算余额
        /// </summary>
        public decimal jsye { get; set; }


        /// <summary>
        /// 单据备注
        /// </summary>
        public string note { get; set; }
    }
}
