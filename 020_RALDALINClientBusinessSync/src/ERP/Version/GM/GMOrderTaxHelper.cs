/*
 * Turns one online-order line into ERP sale-line amounts. The constructor first copies quantity,
 * prices, totals and a row remark from the order line, optionally converting them into a matched
 * ERP unit. It then reworks list price and discount by the configured pricing mode, and finally
 * adds tax on top or splits tax out. Every path ends in checkAmount, which treats the totals as
 * fixed and rederives each unit price as total divided by qty. GetBackTaxHelper instead builds a
 * helper from an existing ERP bill row and rescales it when the callback quantity or unit differs.
 * The instance properties are the shared state: each step overwrites some of them, and later steps
 * read what earlier ones left.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.GM.Base;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using System.Data;
using System;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM
{
    /// <summary>
    /// Order税务计算工具
    /// </summary>
    public class GMOrderTaxHelper
    {
        /// <summary>
        /// Leaves every amount at zero; GetBackTaxHelper uses it and then fills the properties from
        /// a data row.
        /// </summary>
        public GMOrderTaxHelper()
        {
        }

        /// <summary>
        /// 商品明细数据进行赋值，并进行价格和隐税计算
        /// </summary>
        /// <param name="item">原始订单中商品明细信息</param>
        /// <param name="ptype">Erp商品主数据</param>
        /// <param name="cfg">当前店铺配置信息</param>
        /// <param name="ptypeInfo">关联关系中的商品主数据</param>
        public GMOrderTaxHelper(OrderDetailResult item, PtypeInfo ptype, RaldalinConfig cfg,RaldalinProductRelations ptypeInfo)
        {
            // Must run first, because it sets unitId, unitRate, qty and the starting Price and
            // Money values that the pricing and tax steps below read and overwrite.
            InitData(item, ptype, cfg, ptypeInfo);
            //立即使用标识按照优惠价下载价格
            if (OrderImportUtil.IsMarkPromoPrice(cfg))
            {
                //正常均有优惠或者折让下载优惠价
                if (item.feeTotal.ToDecimalIfNull(0m) > 0 || item.discountType == "2")
                {
                    // The flag depends only on the raw order line, not on whether any pricing or
                    // tax mode runs afterwards.
                    pricetracesign = 1;
                }
            }
            // Without extension settings no pricing or tax mode applies: amounts stay as the order
            // line gave them, tax keeps whatever InitData took from the product, and only
            // checkAmount aligns unit prices to totals.
            if (cfg.ExtInfo == null || cfg.ExtInfo.Count == 0)
            {
                checkAmount();
                return;
            }
            // GetCalculationDiscountType reads ExtInfo directly, so it is reached only after
            // ExtInfo is known to hold entries.
            CalculationDiscountType CalcType = GetCalculationDiscountType(cfg);
            // True whenever GetUnitID chose a big unit (2 or 3) rather than the base unit 1.
            var useMaxPrice = (unitId != 1);
            //GM的千米价格预定按照ERP盒价格, 存在千米单位小于盒单位的情况感觉不合理
            switch (CalcType)
            {
                case CalculationDiscountType.ERPTraceSalePrice:
                    ERPTraceSalePrice(item, ptype, useMaxPrice);
                    break;
                case CalculationDiscountType.CurPreferentialPrice:
                    PreferentialPrice(item, useMaxPrice);
                    break;
                case CalculationDiscountType.CurRetailPrice:
                    RetailPrice(item, useMaxPrice);
                    break;
                // Keeps the order line's own price and total, with the discount factor of 1 set by
                // InitData.
                case CalculationDiscountType.Nothing:
                    break;
                // Any other enum value is priced like CurRetailPrice.
                default:
                    RetailPrice(item, useMaxPrice);
                    break;
            }
            // Type 1 treats the discounted amount as tax-exclusive and adds tax on top. Type 2
            // treats it as tax-inclusive and splits tax out. Any other value sets tax to zero, so
            // checkAmount makes the taxed figures equal the discounted ones.
            switch (cfg.OrderTaxType)
            {
                case 1:
                    tax = ptype.tax;
                    PositiveCalc();
                    break;
                case 2:
                    tax = ptype.tax;
                    CounterCalc();
                    break;
                default:
                    tax = 0m;
                    break;
            }
            
            // Runs last so that unit prices are recomputed from the totals the pricing and tax
            // steps produced.
            checkAmount();
        }

        /// <summary>
        /// 获取价格计算方式
        /// </summary>
        /// <returns></returns>
        public static CalculationDiscountType GetCalculationDiscountType(RaldalinConfig cfg)
        {
            // This default is returned when cfg is null or when ERP pricing is not switched on in
            // ExtInfo.
            var CalcType = CalculationDiscountType.Nothing;   
            if (cfg == null)
                return CalcType;
            var erpPriceCfg = cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.IsERPPriceValid.ToString());
            //ERP价格配置
            if (erpPriceCfg != null && erpPriceCfg.KeyValue.ToBoolean())
            {
                var CalcTypeCfg = cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.CalculationDiscountType.ToString());
                // If ERP pricing is on but there is no CalculationDiscountType entry, the result
                // is CurRetailPrice, which is also passed as the ToEnum fallback.
                CalcType = CalcTypeCfg == null ? CalculationDiscountType.CurRetailPrice : CalcTypeCfg.KeyValue.ToEnum(CalculationDiscountType.CurRetailPrice);
            }
            return CalcType;
        }

        public void InitData(OrderDetailResult item, PtypeInfo ptype, RaldalinConfig cfg, RaldalinProductRelations ptypeInfo)
        {
            // Reset here; GetUnitID sets it to true only on a unit match, so the price branch
            // below depends on this call order.
            isMatchUnit = false;
            unitId = GetUnitID(cfg, ptypeInfo, item.maxUnit, item.maxUnitRate.ToDecimalIfNull());
            // 是否下载行备注
            bool downRowFeeInfo = OrderImportUtil.isDownRowFeeInfo(cfg);
            // 下载其余费用
            string comment = "";
            // Pieces are appended in the order memo, SKU number, name, spec, each with a leading
            // space, so the remark starts with a space when the memo is not used.
            if (!item.buyerMemo.IsNullOrEmpty() && OrderImportUtil.isDownRowRemark(cfg))
            {
                comment = item.buyerMemo;
            }
            if (OrderImportUtil.isDownRowSKuNo(cfg))
            {
                comment = comment + " " + item.skuNo;
            }
            if (OrderImportUtil.isDownRowSkuName(cfg))
            {
                comment = comment + " " + item.productName;
            }
            if (OrderImportUtil.isDownRowSkuSpec(cfg))
            {
                comment = comment + " " + item.props;
            }
            if (item.couponFaceValue.ToDecimalIfNull() > 0m & downRowFeeInfo)
            {
                // Coupon and promotion fees are per unit, and the total is that value times the
                // order quantity: 2 off per unit at qty 5 shows 2 and 10.
                decimal num = item.couponFaceValue.ToDecimalIfNull() * item.qty.ToDecimalIfNull();
                comment += string.Format(" 抵扣:{0}(单品),{1}(合计)", item.couponFaceValue.ToFormattedDecimal(), num.ToFormattedDecimal());
            } 
            if (item.pmtFee.ToDecimalIfNull() > 0m & downRowFeeInfo)
            {
                decimal num2 = item.pmtFee.ToDecimalIfNull() * item.qty.ToDecimalIfNull();
                comment += string.Format(" 优惠:{0}(单品),{1}(合计)", item.pmtFee.ToFormattedDecimal(), num2.ToFormattedDecimal());
            }
            // 下载促销摘要
            if (OrderImportUtil.isDownRowFeeNameInfo(cfg) && !string.IsNullOrWhiteSpace(item.discountDesc))
            {
                comment += " 活动：" + item.discountDesc;
            }
            this.comment = comment;
            this.qty = item.qty.ToDecimalIfNull();
            this.MQty = item.maxQty.ToDecimalIfNull();
            // Tax is taken from the product only when it is positive; otherwise it keeps its
            // current value, which is zero on a fresh instance.
            if (ptype != null && ptype.tax > 0)
            {
                this.tax = ptype.tax;
            }
            // With a matched unit the line is expressed in base units: maxQty 2 at maxPrice 24
            // with unitRate 12 gives qty 24 and Price 2, while MPrice stays 24.
            if (isMatchUnit)
            {
                this.MPrice = item.maxPrice.ToDecimalIfNull();
                this.MdisPrice = this.MPrice;
                this.MTaxedPrice = this.MPrice;
                this.qty = this.MQty * this.unitRate;
                this.Price = this.MPrice / this.unitRate;
                this.disPrice = this.Price;
                this.TaxedPrice = this.Price;
            }
            else
            {
                // Without a unit match, the order line's own price and quantity serve for both the
                // base fields and the M fields.
                this.Price = item.price.ToDecimalIfNull();
                this.disPrice = this.Price;
                this.TaxedPrice = this.Price;
                this.MPrice = this.Price;
                this.MdisPrice = this.Price;
                this.MTaxedPrice = this.Price;
                this.MQty = this.qty;
            }
            // Starts with no discount (factor 1) and no tax, so the discounted and taxed totals
            // both equal the order total; later steps rework these.
            this.Money = item.total.ToDecimalIfNull();
            this.disCount = 1m;
            this.disMoney = this.Money;
            this.TaxMoney = 0m;
            this.TaxedMoney = this.Money;
        }

        /// <summary>
        /// Matching runs only when the configuration enables it; otherwise the base unit 1 at rate
        /// 1 is used and isMatchUnit stays false.
        /// </summary>
        public int GetUnitID(RaldalinConfig cfg, RaldalinProductRelations ptype, string MaxUnitName, decimal rate)
        {
            if (OrderImportUtil.isMatchUnit(cfg))
            {
                return GetUnitID(ptype, MaxUnitName, rate);
            }
            unitRate = 1m;
            return 1;
        }
        /// <summary>
        /// The first hit wins, in this order: name and rate on bigUnit2 (3), name and rate on
        /// bigUnit1 (2), name alone on bigUnit2, then on bigUnit1, then on the base unit (1), then
        /// rate alone on a non-blank bigUnit2, then on bigUnit1. Example: name matches bigUnit1 and
        /// rate 12 equals UnitRate1, giving 2 with unitRate 12.
        /// </summary>
        public int GetUnitID(RaldalinProductRelations ptype, string MaxUnitName,decimal rate)
        {
            // Reset before any early return, so an empty unit name yields the base unit at rate 1.
            unitRate = 1m;
            if (string.IsNullOrEmpty(MaxUnitName))
            {
                return 1;
            }
            // Only MaxUnitName is trimmed; the product's unit names are compared as stored.
            if (ptype.bigUnit2 == MaxUnitName.Trim()
                && ptype.UnitRate2.ToDecimalIfNull() == rate)
            {
                unitRate = ptype.UnitRate2;
                isMatchUnit = true;
                return 3;//ERP大单位
            }
            if (ptype.bigUnit1 == MaxUnitName.Trim()
                && ptype.UnitRate1.ToDecimalIfNull() == rate)
            {
                unitRate = ptype.UnitRate1;
                isMatchUnit = true;
                return 2;//ERP大单位
            }
            if (ptype.bigUnit2 == MaxUnitName.Trim())
            {
                unitRate = ptype.UnitRate2;
                isMatchUnit = true;
                return 3;//ERP大单位
            }

            if (ptype.bigUnit1 == MaxUnitName.Trim())
            {
                unitRate = ptype.UnitRate1;
                isMatchUnit = true;
                return 2;//ERP大单位
            }
            // A base-unit match still sets isMatchUnit, so InitData takes the max-price branch at
            // rate 1.
            if (ptype.unit == MaxUnitName.Trim())
            {
                unitRate = 1m;
                isMatchUnit = true;
                return 1;//基础单位
            }

            // These are fallbacks for when no unit name matches but the conversion rate equals
            // that of a configured big unit.
            if (!string.IsNullOrWhiteSpace(ptype.bigUnit2)
                && ptype.UnitRate2.ToDecimalIfNull() == rate)
            {
                unitRate = ptype.UnitRate2;
                isMatchUnit = true;
                return 3;//ERP大单位
            }
            if (!string.IsNullOrWhiteSpace(ptype.bigUnit1)
                 && ptype.UnitRate1.ToDecimalIfNull() == rate)
            {
                unitRate = ptype.UnitRate1;
                isMatchUnit = true;
                return 2;//ERP大单位
            }
            // Nothing matched, so the base unit is used with unitRate 1 and isMatchUnit left
            // false.
            return 1;
        }
        /// <summary>
        /// 含税价反算方式  单价=总价/数量
        /// </summary>
        public void PositiveCalc()
        {
            // Zero tax leaves every amount untouched.
            if (tax == 0m)
            {
                return;
            }
            // Example: disPrice 10, disMoney 100 and tax 13 give TaxedPrice 11.3, TaxedMoney 113
            // and TaxMoney 13; Price and Money are not changed.
            TaxedPrice = disPrice + (disPrice * (tax / 100));
            MTaxedPrice = MdisPrice + (MdisPrice * (tax / 100));
            TaxedMoney = disMoney + (disMoney * (tax / 100));
            TaxMoney = disMoney * (tax / 100);
        }

        /// <summary>
        /// 不含税价反算方式  总价=单价*数量
        /// 单价=总价/数量
        /// </summary>
        public void CounterCalc()
        {
            // Zero tax leaves every amount untouched.
            if (tax == 0m)
            {
                return;
            }
            var t = tax / 100;
            // Set before disPrice is recomputed below, so the incoming discounted price is taken
            // as the tax-inclusive price.
            TaxedPrice = disPrice;
            // Example: TaxedMoney 113 with tax 13 gives disMoney 100.00 and TaxMoney 13; at qty
            // 10, disPrice becomes 10.
            disMoney = TaxedMoney / (1 + t);
            disMoney = disMoney.ToKeepDecimalPlaces(2);
            TaxMoney = TaxedMoney - disMoney;
            disPrice = disMoney / qty;
            disPrice = disPrice.ToKeepDecimalPlaces(6);
            MdisPrice = disMoney / MQty;
            MdisPrice = MdisPrice.ToKeepDecimalPlaces(6);
            // The pre-discount total is rebuilt from the net total: disCount 0.8 and disMoney 100
            // give Money 125. If disCount is 0, neither branch runs and Money, Price and MPrice
            // keep their earlier values.
            if (disCount != 1m && disCount != 0m)
            {
                Money = disMoney / disCount;
                Price = Money / qty;
                Price = Price.ToKeepDecimalPlaces(6);
                MPrice = Money / MQty;
                MPrice = MPrice.ToKeepDecimalPlaces(6);
            }
            else if (disCount == 1m)
            {
                Money = disMoney;
                Price = disPrice;
                MPrice = MdisPrice;
            }
        }


        /// <summary>
        /// ERP商品资料基础售价计算
        /// </summary>
        private void ERPTraceSalePrice(OrderDetailResult item, PtypeInfo ptype, bool UseMaxPrice)
        {
            // The order total less per-unit fees times the order-line quantity, e.g. 100 - (1 + 1)
            // * 10 = 80. Dividing by qty, which is in base units after a unit match, gives
            // disPrice 8.
            disMoney = item.total.ToDecimalIfNull() - (item.couponFaceValue.ToDecimalIfNull() + item.pmtFee.ToDecimalIfNull()) * item.qty.ToDecimalIfNull();
            disPrice = disMoney / qty;
            //千米单位更稳定，一般小单位小于大单位
            Price = ptype.traceSalePrice == 0 ? Price : ptype.traceSalePrice;
            Price = Price.ToKeepDecimalPlaces(6);
            MPrice = (Price*unitRate).ToKeepDecimalPlaces(6);
            // Money is rebuilt from the new list price, so it can differ from the order total.
            Money = Price * qty;
            if (Price != 0)
            {
                // Continuing the example, traceSalePrice 10 gives Money 100 and disCount 0.8; a
                // zero price leaves the discount at 1.
                disCount = disPrice / Price;
            }
            else
            {
                disCount = 1m;
            }
            disCount = disCount.ToKeepDecimalPlaces(4);
            MdisPrice = MPrice * disCount;
            // The taxed fields start equal to the discounted ones, giving the tax step a base:
            // PositiveCalc reads disMoney and CounterCalc reads TaxedMoney.
            TaxedMoney = disMoney;
            TaxedPrice = disPrice;
            MTaxedPrice = MdisPrice;
        }

        private void PreferentialPrice(OrderDetailResult item,bool UseMaxPrice)
        {
            // Per-unit and total fees are stored on the instance.
            FeePrice = item.couponFaceValue.ToDecimalIfNull() + item.pmtFee.ToDecimalIfNull();
            FeeTotal = FeePrice * item.qty.ToDecimalIfNull();
            disMoney = item.total.ToDecimalIfNull() - FeeTotal;
            // Unlike the other modes, list price and Money keep the order line's values and only
            // the discount factor is derived: total 100 with fees 20 gives disMoney 80, disCount
            // 0.8 and disPrice = Price * 0.8.
            Money = item.total.ToDecimalIfNull();
            if (Money != 0)
            {
                disCount = disMoney / Money;
            }
            else
            {
                disCount = 1m;
            }
            disCount = disCount.ToKeepDecimalPlaces(4);
            disPrice = Price * disCount;
            MdisPrice = MPrice * disCount;
            TaxedMoney = disMoney;
            TaxedPrice = disPrice;
            MTaxedPrice = MdisPrice;
        }

        /// <summary>
        /// 商品零售价计算
        /// </summary>
        private void RetailPrice(OrderDetailResult item, bool UseMaxPrice)
        {
            // Same calculation as ERPTraceSalePrice, except the list price comes from the order's
            // mktPrice.
            disMoney = item.total.ToDecimalIfNull() - (item.couponFaceValue.ToDecimalIfNull() + item.pmtFee.ToDecimalIfNull()) * item.qty.ToDecimalIfNull();
            disPrice = disMoney / qty;
            //千米单位更稳定，一般小单位小于大单位
            Price = item.mktPrice.ToDecimalIfNull() == 0 ? Price : item.mktPrice.ToDecimalIfNull();
            Price = Price.ToKeepDecimalPlaces(6);
            MPrice = (Price * unitRate).ToKeepDecimalPlaces(6);
            Money = Price * qty;
            if (Price != 0)
            {
                disCount = disPrice / Price;
            }
            else
            {
                disCount = 1m;
            }
            disCount = disCount.ToKeepDecimalPlaces(4);
            MdisPrice = MPrice * disCount;
            TaxedMoney = disMoney;
            TaxedPrice = disPrice;
            MTaxedPrice = MdisPrice;
        }

        /// <summary>
        /// Totals are authoritative: any unit price whose product with qty does not reproduce its
        /// total is replaced by total / qty, e.g. Money 100 at qty 4 gives Price 25.
        /// </summary>
        protected void checkAmount()
        {
            var amount = Price * qty;
            if (Money != amount)
            {
                Price = Money / qty;
                Price = Price.ToKeepDecimalPlaces(6);
            }
            amount = disPrice * qty;
            if (disMoney != amount)
            {
                disPrice = disMoney / qty;
                disPrice = disPrice.ToKeepDecimalPlaces(6);
            }
            amount = TaxedPrice * qty;
            if (TaxedMoney != amount)
            {
                TaxedPrice = TaxedMoney / qty;
                TaxedPrice = TaxedPrice.ToKeepDecimalPlaces(6);
            }
            // Without tax, the taxed figures are forced equal to the discounted ones.
            if (tax == 0m)
            {
                TaxedMoney = disMoney;
                TaxedPrice = disPrice;
            }
            else
            {
                // A taxed total below the net total cannot carry a positive tax, so tax is set to
                // zero and TaxedMoney is raised to disMoney, which makes TaxMoney 0.
                if (TaxedMoney < disMoney)
                {
                    tax = 0m;
                    TaxedMoney = disMoney;
                }
                // In the taxed branch, TaxMoney always ends as TaxedMoney minus disMoney.
                amount = TaxedMoney - disMoney;
                if (TaxMoney != amount)
                {
                    TaxMoney = amount;
                }
            }
        }        

        /// <summary>
        /// unitRow supplies the target unit's name, id and rate; each M price is the row's base
        /// price times that rate.
        /// </summary>
        public static GMOrderTaxHelper GetBackTaxHelper(ParamCallBackDetail param, DataRow row, DataRow unitRow)
        {
            GMOrderTaxHelper result = new GMOrderTaxHelper();
            result.qty = row["qty"].ToDecimalIfNull();
            result.unit = row["SaleUnitName"].ToString();
            result.unitId = row["SaleUnitId"].ToInt32IfNull();
            result.Price = row["Price"].ToDecimalIfNull();
            result.Money = row["Total"].ToDecimalIfNull();
            result.disCount = row["Discount"].ToDecimalIfNull();
            result.disPrice = row["DiscountPrice"].ToDecimalIfNull();
            result.disMoney = row["DiscountTotal"].ToDecimalIfNull();
            result.tax = row["Tax"].ToDecimalIfNull();
            result.TaxedPrice = row["TaxPrice"].ToDecimalIfNull();
            // TaxTotal holds the row's tax amount; TaxMoney is filled separately by checkAmount.
            result.TaxTotal = row["TaxTotal"].ToDecimalIfNull();
            result.TaxedMoney = row["Tax_Total"].ToDecimalIfNull();
            result.MPrice = (result.Price * unitRow["UnitRate"].ToDecimalIfNull()).ToKeepDecimalPlaces(6);
            result.MdisPrice = (result.disPrice * unitRow["UnitRate"].ToDecimalIfNull()).ToKeepDecimalPlaces(6);
            result.MTaxedPrice = (result.TaxedPrice * unitRow["UnitRate"].ToDecimalIfNull()).ToKeepDecimalPlaces(6);
            // When the callback quantity or unit differs, the line is recomputed in unitRow's unit
            // using param.qty, keeping Price, disCount and tax. Example: Price 5, qty 4, disCount
            // 0.9 and tax 13 give Money 20, disMoney 18, TaxedMoney 20.34 and TaxTotal 2.34.
            if (result.qty != param.qty.ToDecimal() || result.unit != unitRow["UnitName"].ToString())
            {
                result.qty = param.qty.ToDecimal(0);
                result.unitId = unitRow["nUnit"].ToInt32IfNull();
                result.unit = unitRow["UnitName"].ToString();
                result.Money = result.qty * result.Price;
                result.Money = result.Money.ToKeepDecimalPlaces(2);
                result.disMoney = result.Money * result.disCount;
                result.disMoney = result.disMoney.ToKeepDecimalPlaces(2);
                // At zero quantity the row's unit prices are kept rather than divided.
                if (result.qty != 0)
                    result.disPrice = result.disMoney / result.qty;
                result.TaxedMoney = result.disMoney * (1 + result.tax / 100);
                result.TaxedMoney = result.TaxedMoney.ToKeepDecimalPlaces(2);
                if (result.qty != 0)
                    result.TaxedPrice = result.TaxedMoney / result.qty;
                result.TaxTotal = result.TaxedMoney - result.disMoney;
                result.MdisPrice = (result.disPrice * unitRow["UnitRate"].ToDecimalIfNull()).ToKeepDecimalPlaces(6);
                result.MTaxedPrice = (result.TaxedPrice * unitRow["UnitRate"].ToDecimalIfNull()).ToKeepDecimalPlaces(6);
            }
            // Final realignment, which also sets TaxMoney to TaxedMoney minus disMoney when tax is
            // non-zero.
            result.checkAmount();
            return result;
        }

        /// <summary>
        /// If the helper's unit equals assUnit, qty is assQty times SaleUnitRate. For BigUnit1 or
        /// BigUnit2, an assQty that is not a whole multiple of that rate falls back to the base
        /// unit at rate 1: assQty 25 with UnitRate1 12 stays 25 in the base unit. Otherwise qty is
        /// assQty times that rate.
        /// </summary>
        private void checkUnit(decimal assQty, string assUnit, DataRow row, GMOrderTaxHelper taxHelper)
        {
            if (taxHelper.unit == assUnit)
            {
                taxHelper.qty = assQty * row["SaleUnitRate"].ToDecimalIfNull();
                return;
            }
            decimal rate = 1m;
            if (taxHelper.unit == row["BigUnit1"].ToString())
            {
                rate = row["UnitRate1"].ToDecimalIfNull();
                if (assQty % row["UnitRate1"].ToDecimalIfNull() != 0)
                {
                    taxHelper.unit = row["baseUnitName"].ToString();
                    rate = 1m;
                }

            }
            // Checked after BigUnit1, so when both names match, BigUnit2's rate wins.
            if (taxHelper.unit == row["BigUnit2"].ToString())
            {
                rate = row["UnitRate2"].ToDecimalIfNull();
                if (assQty % row["UnitRate2"].ToDecimalIfNull() != 0)
                {
                    taxHelper.unit = row["baseUnitName"].ToString();
                    rate = 1m;
                }
            }
            taxHelper.qty = assQty * rate;
        }

        /// <summary>
        /// In base units after a unit match; MQty holds the quantity in the matched unit.
        /// </summary>
        public decimal qty { get; set; }
        public decimal MQty { get; set; }
        /// <summary>
        /// 1 is the base unit, 2 is bigUnit1 and 3 is bigUnit2 when set by GetUnitID;
        /// GetBackTaxHelper takes the ERP row's id.
        /// </summary>
        public int unitId { get; set; }
        public decimal tax { get; set; }
        public decimal Price { get; set; }
        //最主要单位的价格，当不为0，且可以匹配到商品对应使用该价格归一计算
        public decimal unitRate { get; set; }
        /// <summary>
        /// M-prefixed prices are per matched unit, i.e. the base price times unitRate.
        /// </summary>
        public decimal MPrice { get; set; }
        public decimal Money { get; set; }
        public decimal MMoney { get; set; }
        public decimal disMoney { get; set; }
        public decimal FeeTotal { get; set; }
        public decimal FeePrice { get; set; }
        public decimal MdisMoney { get; set; }
        /// <summary>
        /// Discounted price divided by list price; 1 means no discount.
        /// </summary>
        public decimal disCount { get; set; }
        public decimal disAmount { get; set; }
        public decimal disPrice { get; set; }
        public decimal MdisPrice { get; set; }
        /// <summary>
        /// checkAmount maintains TaxMoney; TaxTotal is filled only by GetBackTaxHelper.
        /// </summary>
        public decimal TaxMoney { get; set; }
        public decimal TaxTotal { get; set; }
        public decimal TaxedPrice { get; set; }
        public decimal MTaxedPrice { get; set; }
        public decimal TaxedMoney { get; set; }
        /// <summary>
        /// Set by GetUnitID and read by InitData to choose between max-unit and plain pricing.
        /// </summary>
        public bool isMatchUnit { get; set; }
        public String comment { get; set; }
        public String unit { get; set; }
        /// <summary>
        /// 下载价格标识1下载优惠价格
        /// </summary>
        public int pricetracesign { get; set; }
    }
}
