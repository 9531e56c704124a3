/*
 * Recomputes a purchase line's unit prices and its discounted, tax-inclusive and tax amounts from
 * a buyItemResult, so that they agree with one another. The constructor does all the work: it
 * loads the item's values, derives each unit price from its total and quantity, then rebuilds the
 * totals in a chain from Total. Callers only read the properties afterwards.
 */
using System;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business;
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM
{
    /// <summary>
    /// 采购价计算类
    /// </summary>
    public class CMBuyPriceHelper
    {
        /// <summary>
        /// 商品数量
        /// </summary>
        public decimal Qty { set; get; }
        /// <summary>
        /// 折扣
        /// </summary>
        public decimal Discount { set; get; }
        /// <summary>
        /// 税率
        /// </summary>
        public decimal Tax { set; get; }
        /// <summary>
        /// 进价
        /// </summary>
        public decimal Price { set; get; }
        /// <summary>
        /// 折扣价
        /// </summary>
        public decimal DiscountPrice { set; get; }
        /// <summary>
        /// 含税价
        /// </summary>
        public decimal TaxPrice { set; get; }
        /// <summary>
        /// 含税金额
        /// </summary>
        public decimal TaxTotal { set; get; }
        /// <summary>
        /// 金额
        /// </summary>
        public decimal Total { set; get; }
        /// <summary>
        /// 折扣金额
        /// </summary>
        public decimal DiscountTotal { set; get; }
        /// <summary>
        /// 折价后金额
        /// </summary>
        public decimal Tax_total { set; get; }

        public CMBuyPriceHelper(buyItemResult item)
        {
            initData(item);
        }

        private void initData(buyItemResult item)
        {
            Qty = item.qty.ToDecimalIfNull(0);
            Price = item.price.ToDecimalIfNull(0).ToKeepDecimalPlaces(6);
            Total = item.total.ToDecimalIfNull(0);
            // A missing discount defaults to 1 (full price), so Total * Discount below leaves the
            // amount unchanged.
            Discount = item.discount.ToDecimalIfNull(1);
            DiscountPrice = item.discountPrice.ToDecimalIfNull(0).ToKeepDecimalPlaces(6);
            DiscountTotal = item.discountTotal.ToDecimalIfNull(0);
            Tax = item.tax.ToDecimalIfNull(0);
            TaxPrice = item.taxedPrice.ToDecimalIfNull(0).ToKeepDecimalPlaces(6);
            TaxTotal = item.taxMoney.ToDecimalIfNull(0);
            Tax_total = item.taxedMoney.ToDecimalIfNull(0);
            //实收=数量*折扣后的没含税单价
            //tax_total=qty*discountPrice(含税)
            //price(不含税)=tax_total/(1+tax/100)
            //discounttotal=qty*price*discount
            //taxtotal=tax_total-discountTotal;
            //discountTotal=tax_total/(1+tax/100)
            if (Price * Qty != Total)
            {
                // Each unit price is replaced only when price times quantity does not exactly
                // equal its total, e.g. Qty 3 and Total 10 give Price 3.333333. These use the
                // incoming totals, before DiscountTotal and Tax_total are rebuilt below, so a
                // rebuilt total does not flow back into DiscountPrice or TaxPrice.
                Price = (Total / Qty).ToKeepDecimalPlaces(6);
            }
            if (DiscountPrice * Qty != DiscountTotal)
            {
                DiscountPrice = (DiscountTotal / Qty).ToKeepDecimalPlaces(6);
            }
            if (TaxPrice * Qty != Tax_total)
            {
                TaxPrice = (Tax_total / Qty).ToKeepDecimalPlaces(6);
            }
            if (DiscountTotal != Total * Discount)//如果折扣金额=明细金额*折扣率则使用计算的折扣金额，如果没有折扣使用不含税金额
            {
                // The next three steps must run in this order because each reads the previous
                // result, with Tax as a percentage: Total 100, Discount 0.9 and Tax 13 give
                // DiscountTotal 90.00, Tax_total 101.70 and TaxTotal 11.70, each rounded to 2
                // places.
                DiscountTotal = (Total * Discount).ToKeepDecimalPlaces(2);
            }
            if (Tax_total != DiscountTotal * (1 + Tax / 100))
            {
                Tax_total = (DiscountTotal * (1 + Tax / 100)).ToKeepDecimalPlaces(2);
            }
            if (TaxTotal != Tax_total - DiscountTotal)
            {
                TaxTotal = (Tax_total - DiscountTotal).ToKeepDecimalPlaces(2);
            }

        }


    }
}
