/*
 * Works out the price, discount and tax figures for one order detail line and stores them in
 * public properties for callers to read. Each pricing constructor fills quantity, prices and
 * amounts from the row and sets disCount to 1. It then makes the taxed figures equal to the
 * untaxed ones and switches on a tax type. Type 1 calls PositiveCalc to add tax on top, type 2
 * calls CounterCalc to split tax out of the taxed amount, and any other value sets tax to 0. Some
 * constructors then read a SuZhouSR flag from the config's ExtInfo and fill the M-prefixed fields
 * with large-unit prices.
 */
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version
{
    public class OrderTaxHelper
    {

        #region 构造函数

        public OrderTaxHelper()
        {
        }

        /// <summary>
        /// 订单计算方式：销项计税,反向计税
        /// </summary>
        /// <param name="item"></param>
        /// <param name="ptype"></param>
        /// <param name="cfg"></param>
        /// <param name="UseMaxPrice"></param>
        public OrderTaxHelper(OrderDetailResult item, PtypeInfo ptype, RaldalinConfig cfg, bool UseMaxPrice)
            : this(item, ptype, cfg.OrderTaxType, UseMaxPrice)
        {
            // With no ExtInfo entries, the values set by the chained int-type constructor are kept
            // as they are.
            if (cfg.ExtInfo == null || cfg.ExtInfo.Count == 0) return;
            var result = cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.SuZhouSR.ToString());
            if (result != null && StringExtension.ToBoolean(result.KeyValue, false))
            {
                // When maxMktPrice is null or 0, the large-unit retail price is the retail price
                // times maxUnitRate, for example 5 * 12 = 60.
                decimal marktPrice = 0;
                if (UseMaxPrice)
                {
                    marktPrice = ObjectExtensions.ToDecimalIfNull(item.maxMktPrice, 0);
                    if (marktPrice == 0)
                    {
                        marktPrice = ObjectExtensions.ToDecimalIfNull(item.mktPrice, 0) * ObjectExtensions.ToDecimalIfNull(item.maxUnitRate, 0);
                    }
                }
                else
                {
                    marktPrice = ObjectExtensions.ToDecimalIfNull(item.mktPrice, 0);
                }
                var marktQty = UseMaxPrice ? ObjectExtensions.ToDecimalIfNull(item.maxQty, 0) : ObjectExtensions.ToDecimalIfNull(item.qty, 0);//条码数量

                // Without a retail price, every figure from the chained constructor stays
                // unchanged.
                if (marktPrice == 0) { return; }//无零售价不需处理
                // This runs after the chained tax step, so TaxedPrice, TaxedMoney and TaxMoney
                // keep the values worked out from the order price. disCount becomes the earlier
                // disPrice over the retail price, for example 9 / 10 = 0.9.
                Price = marktPrice;//零售价作为商品单价  
                Money = marktPrice * marktQty; //成交金额=零售价*条码数量
                                               //计算整单折扣率
                disCount = disPrice / marktPrice;
            }
        }

        /// <summary>
        /// 订单计算方式：销项计税,反向计税,条码转换
        /// 在 计算价格 时 需要明确单位信息
        /// </summary>
        /// <param name="item"></param>
        /// <param name="ptype"></param>
        /// <param name="cfg"></param>
        public OrderTaxHelper(OrderDetailResult item, PtypeInfo ptype, RaldalinConfig cfg, PtypeUnitAdpterResult unitInfo)
        {
            var type = cfg.OrderTaxType;
            if (ptype != null && ptype.tax > 0)
            {
                tax = ptype.tax;
            }
            decimal marktPrice = 0;
            // The barcode's large-unit price is used only when unit matching is on, maxPrice is
            // present, and the row's maxUnitRate and maxUnit both equal unitInfo's Rate and unit.
            var isMaxType = OrderImportUtil.isMatchUnit(cfg);
            var isMaxInfo = isMaxType && !string.IsNullOrEmpty(item.maxPrice) && item.maxUnitRate.ToDecimalIfNull(0) == unitInfo.Rate && item.maxUnit == unitInfo.unit;//需要判断是否用条码原始价格计算

            if (isMaxInfo)
            {
                Price = item.maxPrice.ToDecimalIfNull(0);//条码单价
                disPrice = Price;
                Money = item.total.ToDecimalIfNull(0);//成交金额  
                disMoney = item.total.ToDecimalIfNull(0);//成交金额 
                qty = item.maxQty.ToDecimalIfNull(0);//条码数量
                marktPrice = item.maxMktPrice.ToDecimalIfNull(0);
                if (marktPrice == 0)
                {
                    // With no large-unit retail price, it falls back to mktPrice times
                    // maxUnitRate. This value only decides whether the SuZhouSR discount below
                    // applies.
                    marktPrice = item.mktPrice.ToDecimalIfNull(0) * item.maxUnitRate.ToDecimalIfNull(0);
                }
            }
            else
            {
                Price = item.price.ToDecimalIfNull(0);//商品单价   
                disPrice = Price;
                Money = item.total.ToDecimalIfNull(0);//成交金额   
                qty = item.qty.ToDecimalIfNull(0);//条码数量
                disMoney = item.total.ToDecimalIfNull(0);//成交金额 
                marktPrice = item.mktPrice.ToDecimalIfNull(0);
            }
            disCount = 1;
            // A missing ExtInfo leaves result null, as in the other constructor.
            var result = cfg.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.SuZhouSR.ToString());
            if (result != null && StringExtension.ToBoolean(result.KeyValue, false)
                && marktPrice > 0)
            {
                // The discounted amount takes coupon face value and pmtFee off the total for each
                // unit of item.qty. For example, 100 - (2 + 1) * 10 = 70. disPrice then divides by
                // the qty field, which is maxQty in the large-unit branch, and a zero qty throws
                // DivideByZeroException.
                disMoney = item.total.ToDecimalIfNull(0) - ((item.couponFaceValue.ToDecimalIfNull(0) + item.pmtFee.ToDecimalIfNull(0)) * item.qty.ToDecimalIfNull(0)); //成交金额
                disPrice = disMoney / qty;
                // disCount is the discounted price over the list price, for example 7 / 10 = 0.7.
                disCount = disPrice / Price;
            }
            // The taxed figures start equal to the discounted ones, so an unknown tax type leaves
            // them untaxed.
            TaxMoney = decimal.Zero;
            TaxedPrice = disPrice;
            TaxedMoney = disMoney;
            switch (type)
            {
                case 1:
                    //销项
                    PositiveCalc();
                    break;
                case 2:
                    //反向
                    CounterCalc();
                    break;
                default:
                    tax = 0;
                    break;
            }

            // The unit conversion runs only for productType "0" with a positive Rate and maxQty.
            // If it is skipped, the M-prefixed fields stay 0.
            if (item.productType == "0" && unitInfo.Rate > 0 && unitInfo.maxQty > 0)
            {
                // Here the prices are per large unit. The M-prefixed fields keep them, and Price,
                // disPrice and TaxedPrice are divided down to the base unit, for example 120 / 12
                // = 10.
                if (isMaxInfo)
                {
                    MPrice = Price;
                    MdisPrice = disPrice;
                    MTaxedPrice = TaxedPrice;
                    Price = MPrice / unitInfo.Rate;
                    disPrice = MdisPrice / unitInfo.Rate;
                    TaxedPrice = MTaxedPrice / unitInfo.Rate;
                }
                else
                {
                    // Here the prices are per base unit, so the large-unit prices are the line
                    // amounts divided by unitInfo.maxQty.
                    MPrice = Money / unitInfo.maxQty;
                    MdisPrice = disMoney / unitInfo.maxQty;
                    MTaxedPrice = TaxedMoney / unitInfo.maxQty;
                }
            }
        }

        /// <summary>
        /// 订单计算方式：销项计税,反向计税
        /// </summary>
        /// <param name="item"></param>
        /// <param name="ptype"></param>
        /// <param name="type"></param>
        /// <param name="UseMaxPrice"></param>
        public OrderTaxHelper(OrderDetailResult item, PtypeInfo ptype, int type, bool UseMaxPrice)
        {


            // qty always comes from item.qty, even when UseMaxPrice picks maxPrice as the unit
            // price.
            qty = item.qty.ToDecimalIfNull(0);
            if (ptype != null && ptype.tax > 0)
            {
                tax = ptype.tax;
            }

            if (UseMaxPrice)
            {
                Price = item.maxPrice.ToDecimalIfNull(0);
            }
            else
            {
                Price = item.price.ToDecimalIfNull(0);
            }

            // Money is the row total as given. It is not recomputed from Price and qty.
            Money = item.total.ToDecimalIfNull(0);//成交金额
            //无整单折扣 进销存无折扣字段
            disCount = 1;
            disPrice = Price;
            //订单明细的成交总价
            disMoney = Money;
            TaxMoney = decimal.Zero;
            TaxedPrice = Price;//含税单价
            TaxedMoney = Money;//含税成交金额
            switch (type)
            {
                case 1:
                    //销项
                    PositiveCalc();
                    break;
                case 2:
                    //反向
                    CounterCalc();
                    break;
                default:
                    tax = 0;
                    break;
            }
            // Both branches copy the final prices, after the tax step, into the M-prefixed fields.
            if (UseMaxPrice)
            {
                MPrice = Price;
                MdisPrice = disPrice;
                MTaxedPrice = TaxedPrice;
            }
            else
            {
                MPrice = Price;
                MdisPrice = disPrice;
                MTaxedPrice = TaxedPrice;


            }

        }


        #endregion

        #region 项目


        /// <summary>
        /// 条码数量
        /// </summary>
        public decimal qty { get; set; }

        /// <summary>
        /// 税率
        /// </summary>
        public decimal tax { get; set; }

        /// <summary>
        /// 商品单价
        /// </summary>
        public decimal Price { get; set; }


        /// <summary>
        /// 条码单价
        /// </summary>
        public decimal MPrice { get; set; }

        /// <summary>
        /// 成交金额
        /// </summary>
        public decimal Money { get; set; }

        /// <summary>
        /// 记录条码成交金额
        /// </summary>
        public decimal MMoney { get; set; }

        /// <summary>
        /// 折后成交金额
        /// </summary>
        public decimal disMoney { get; set; }

        /// <summary>
        /// 记录条码折后成交金额
        /// </summary>
        public decimal MdisMoney { get; set; }

        /// <summary>
        /// 整单折扣
        /// </summary>
        public decimal disCount { get; set; }

        /// <summary>
        /// 折后金额
        /// </summary>
        public decimal disAmount { get; set; }

        /// <summary>
        /// 折后单价
        /// </summary>
        public decimal disPrice { get; set; }

        /// <summary>
        /// 条码折后单价
        /// </summary>
        public decimal MdisPrice { get; set; }

        /// <summary>
        /// 条码含税单价
        /// </summary>
        public decimal MTaxedPrice { get; set; }


        /// <summary>
        /// 税额
        /// </summary>
        public decimal TaxMoney { get; set; }

        /// <summary>
        /// 含税单价
        /// </summary>
        public decimal TaxedPrice { get; set; }

        /// <summary>
        /// 含税成交金额
        /// </summary>
        public decimal TaxedMoney { get; set; }

        #endregion

        #region 函数

        /// <summary>
        /// 销项计算
        /// </summary>
        public void PositiveCalc()
        {
            //无税率 不计算
            if (tax == 0) return;

            // Tax is added on top of the discounted figures, which are left unchanged. For
            // example, tax 13 with disPrice 10 and disMoney 100 gives TaxedPrice 11.3, TaxedMoney
            // 113 and TaxMoney 13.
            TaxedPrice = disPrice + disPrice * (tax / 100);//含税单价
            TaxedMoney = disMoney + disMoney * (tax / 100);
            TaxMoney = disMoney * (tax / 100);

        }
        /// <summary>
        /// 反向计算
        /// </summary>
        public void CounterCalc()
        {
            //无税率 不计算
            if (tax == 0) return;

            // tax is a percentage and is turned into a fraction here.
            decimal Taxtemp = tax / 100;
            // The incoming disPrice is treated as tax-inclusive, so TaxedPrice keeps it before
            // disPrice is recalculated below.
            TaxedPrice = disPrice;
            // The tax-exclusive amount is split out of TaxedMoney. For example, 113 / 1.13 = 100,
            // which leaves TaxMoney at 13.
            disMoney = TaxedMoney / (1 + Taxtemp);
            TaxMoney = TaxedMoney - disMoney;
            // A zero qty throws DivideByZeroException. Price and Money are then overwritten with
            // the tax-exclusive figures.
            disPrice = disMoney / qty;
            Price = disPrice;
            Money = disMoney;
        }

        #endregion
    }
}
