/*
 * Turns one platform order line into an ERP sales line's quantities, unit prices, discount ratio
 * and tax figures. It can also rebuild those figures from an existing ERP row when a callback asks
 * for another quantity or unit. The main constructor runs InitData to pick the unit and seed every
 * figure, applies one discount mode when the config has extended settings, adds or backs out tax
 * by OrderTaxType, then calls checkAmount. All steps share the instance's properties, so each
 * reads what the previous one left, and unit prices are re-derived from totals.
 */
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using System;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM
{
    /// <summary>
    /// Holds one sales line's figures in mutable properties; figures prefixed with M are per
    /// matched big unit and the others per base unit, and tax is a percentage such as 13 for 13%.
    /// </summary>
    public class CMOrderTaxHelper
    {
        /// <summary>
        /// Leaves every figure at its default; GetBackTaxHelper uses it and fills the properties
        /// itself.
        /// </summary>
        public CMOrderTaxHelper()
        {
        }

        /// <summary>
        /// Order matters: InitData must run first because the discount and tax steps overwrite what
        /// it seeds, and checkAmount runs last so unit prices agree with the final totals.
        /// </summary>
        public CMOrderTaxHelper(OrderDetailResult item, PtypeInfo ptype, RaldalinConfig cfg, RaldalinProductRelations ptypeInfo)
        {
            InitData(item, ptype, cfg, ptypeInfo);

            // pricetracesign is raised only here, when the promo-price option is on and the line
            // has a fee total above zero or discountType "2".
            if (OrderImportUtil.IsMarkPromoPrice(cfg))
            {
                if (item.feeTotal.ToDecimalIfNull(0) > 0 || item.discountType == "2")
                {
                    pricetracesign = 1; //做促销
                }
            }

            // With no extended settings neither the discount step nor the OrderTaxType switch
            // runs, so tax keeps any product rate InitData copied; since TaxedMoney still equals
            // disMoney, checkAmount leaves TaxMoney at 0.
            if (cfg.ExtInfo == null || cfg.ExtInfo.Count == 0)
            {
                checkAmount(); return;
            }

            CalculationProductDiscount(item, ptype, cfg);

            // Mode 1 treats the discounted amounts as tax-exclusive and adds tax, mode 2 treats
            // them as tax-inclusive and splits the tax out, and any other value sets tax to 0 so
            // checkAmount copies the taxed figures from the discounted ones.
            switch (cfg.OrderTaxType)
            {
                case 1:
                    // Reassigned from the product even when it is 0, in which case the calculation
                    // below returns without changing anything.
                    tax = ptype.tax;
                    PositiveCalc();//税额在下方加
                    break;
                case 2:
                    tax = ptype.tax;
                    CounterCalc();//税额已订单明细反算
                    break;
                default:
                    tax = 0;
                    break;
            }
            checkAmount();
        }

        /// <summary>
        /// 商品优惠价计算
        /// </summary>
        /// <param name="item"></param>
        /// <param name="ptype"></param>
        /// <param name="cfg"></param>
        private void CalculationProductDiscount(OrderDetailResult item, PtypeInfo ptype, RaldalinConfig cfg)
        {
            // Lines with productType "1" keep the prices InitData copied from the order.
            if (item.productType == "1")
                return;

            var calculationDiscountType = GetCalculationDiscountType(cfg);

            // True when GetUnitID picked big unit 2 or 3.
            bool UseMaxPrice = unitId != 1;
            // None leaves every price as InitData set it; any value not listed falls through to
            // the market-price method.
            switch (calculationDiscountType)
            {
                case CalculationDiscountType.FromProdSalePrice:
                    ERPTraceSalePrice(item, ptype, UseMaxPrice); break;
                case CalculationDiscountType.Normal:
                    PreferentialPrice(item, UseMaxPrice); break; //普通计算模式为优惠价
                case CalculationDiscountType.None:
                    break;
                case CalculationDiscountType.FromMktPrice:
                default:
                    RetailPrice(item, UseMaxPrice); break;
            }
        }

        /// <summary>
        /// 获取商品优惠价计算类型 未启用时不计算，启用但未设置方式时按市场价
        /// </summary>
        public static CalculationDiscountType GetCalculationDiscountType(RaldalinConfig cfg)
        {
            // Reads two ExtInfo entries keyed by the enum member names: unless the enable flag
            // parses as true the result is None; once enabled, a missing mode entry gives
            // FromMktPrice, which is also the fallback handed to ToEnum. A non-null cfg must have
            // a non-null ExtInfo.
            var calculationDiscountType = CalculationDiscountType.None;
            if (cfg == null)
                return calculationDiscountType;

            var ext = cfg.ExtInfo.Find(x => x.KeyWord == (EnumIdentification.是否启用商品优惠计算).ToString());
            if (ext != null && ext.KeyValue.ToBoolean(false))
            {
                var extK2 = cfg.ExtInfo.Find(x => x.KeyWord == (EnumIdentification.商品优惠价计算方式).ToString());
                calculationDiscountType = extK2 == null ? CalculationDiscountType.FromMktPrice : extK2.KeyValue.ToEnum(CalculationDiscountType.FromMktPrice);
            }
            return calculationDiscountType;
        }

        /// <summary>
        /// Sets unitId, unitRate and isMatchUnit through GetUnitID, builds the line remark, then
        /// seeds all prices and totals so that, before any discount or tax step, the discounted and
        /// taxed figures equal the plain ones.
        /// </summary>
        public void InitData(OrderDetailResult item, PtypeInfo ptype, RaldalinConfig cfg, RaldalinProductRelations ptypeInfo)
        {
            // Reset first because GetUnitID only ever sets it to true, and the same instance may
            // be initialised again.
            isMatchUnit = false;
            unitId = GetUnitID(cfg, ptypeInfo, item.maxUnit, item.maxUnitRate.ToDecimalIfNull(0));
            var isAddFeeInfo = OrderImportUtil.isDownRowFeeInfo(cfg); // 是否回传费用信息,明细行插入 减少抵扣 减少优惠 50 51
            // Each enabled part is appended with a leading space, so the remark can begin with a
            // space when the buyer memo is off or empty.
            string buyerMemo = "";
            if (!item.buyerMemo.IsNullOrEmpty() && OrderImportUtil.isDownRowRemark(cfg))
            {
                buyerMemo = item.buyerMemo;
            }
            //下传商家编码
            if (OrderImportUtil.isDownRowSKuNo(cfg))
            {
                buyerMemo += " " + item.skuNo;
            }
            if (OrderImportUtil.isDownRowSkuName(cfg))
            {
                buyerMemo += " " + item.productName;
            }
            if (OrderImportUtil.isDownRowSkuSpec(cfg))
            {
                buyerMemo += " " + item.props;
            }

            if (item.couponFaceValue.ToDecimalIfNull(0) > 0 && isAddFeeInfo)
            {
                // Per-unit coupon value times quantity, e.g. 2 off per unit with qty 3 puts a
                // total of 6 in the remark.
                decimal discountTotal = item.couponFaceValue.ToDecimalIfNull(0) * item.qty.ToDecimalIfNull(0);
                buyerMemo += string.Format(" 抵扣:{0}(单品),{1}(合计)", item.couponFaceValue.ToFormattedDecimal(false), discountTotal.ToFormattedDecimal(false));
            }

            if (item.pmtFee.ToDecimalIfNull(0) > 0 && isAddFeeInfo)
            {
                decimal discountTotal = item.pmtFee.ToDecimalIfNull(0) * item.qty.ToDecimalIfNull(0);
                buyerMemo += string.Format(" 优惠:{0}(单品),{1}(合计)", item.pmtFee.ToFormattedDecimal(false), discountTotal.ToFormattedDecimal(false));
            }

            //下传平台活动名称
            if (OrderImportUtil.isDownRowFeeNameInfo(cfg) && !string.IsNullOrWhiteSpace(item.discountDesc))
            {
                buyerMemo += " 活动：" + item.discountDesc;
            }

            comment = buyerMemo;

            // qty is the base-unit count and MQty the count in the platform's big unit.
            qty = item.qty.ToDecimalIfNull(0);
            MQty = item.maxQty.ToDecimalIfNull(0);
            // No product, or a product rate of 0, leaves tax at its current value; the
            // constructor's OrderTaxType switch may still replace it.
            if (ptype != null && ptype.tax > 0)
            {
                tax = ptype.tax;
            }
            // On a unit match the big-unit price and quantity are taken as given and base figures
            // derived from them: maxQty 2 at maxPrice 120 with unitRate 12 gives qty 24 and Price
            // 10. unitRate must be non-zero here.
            if (isMatchUnit)
            {
                MPrice = item.maxPrice.ToDecimalIfNull(0);
                MdisPrice = MPrice;
                MTaxedPrice = MPrice;
                qty = MQty * unitRate;
                Price = MPrice / unitRate;
                disPrice = Price;
                TaxedPrice = Price;
            }
            else
            {
                // Without a match base and big units are treated as one, so every M figure mirrors
                // its base figure and MQty equals qty.
                Price = item.price.ToDecimalIfNull(0);
                disPrice = Price;
                TaxedPrice = Price;
                MPrice = Price;
                MdisPrice = Price;
                MTaxedPrice = Price;
                MQty = qty;
            }
            // The line total seeds every total: discount ratio 1, no tax, and a taxed total equal
            // to it.
            Money = item.total.ToDecimalIfNull(0);
            disCount = 1;
            disMoney = Money;
            TaxMoney = 0;
            TaxedMoney = Money;
        }

        /// <summary>
        /// Matches the platform's big unit against the product's units only when the match-unit
        /// option is on; otherwise the base unit ID 1 with rate 1 is used.
        /// </summary>
        public int GetUnitID(RaldalinConfig cfg, RaldalinProductRelations ptype, string MaxUnitName, decimal rate)
        {
            if (OrderImportUtil.isMatchUnit(cfg))
            {
                return GetUnitID(ptype, MaxUnitName, rate);
            }
            unitRate = 1;
            return 1;
        }

        /// <summary>
        /// Returns 1 for the base unit, 2 for bigUnit1 and 3 for bigUnit2, and sets unitRate to the
        /// chosen unit's rate. Checks run from strongest to weakest: name and rate together, name
        /// alone, base unit name, then rate alone, with bigUnit2 tried before bigUnit1 at each
        /// level. E.g. name "case" with rate 12 against bigUnit1 "case" at 12 returns 2 and
        /// unitRate 12. A null or empty name, or no match, returns 1 with isMatchUnit unchanged.
        /// </summary>
        public int GetUnitID(RaldalinProductRelations ptype, string MaxUnitName, decimal rate)
        {
            // Preset so every return without a match leaves a rate of 1.
            unitRate = 1;
            if (string.IsNullOrEmpty(MaxUnitName))
            { return 1; }
            if (ptype.bigUnit2 == MaxUnitName.Trim() && ptype.UnitRate2.ToDecimalIfNull(0) == rate)
            {
                unitRate = ptype.UnitRate2; isMatchUnit = true; return 3;
            }

            if (ptype.bigUnit1 == MaxUnitName.Trim() && ptype.UnitRate1.ToDecimalIfNull(0) == rate)
            {
                unitRate = ptype.UnitRate1; isMatchUnit = true; return 2;
            }
            if (ptype.bigUnit2 == MaxUnitName.Trim())
            {
                unitRate = ptype.UnitRate2; isMatchUnit = true; return 3;
            }
            if (ptype.bigUnit1 == MaxUnitName.Trim())
            {
                unitRate = ptype.UnitRate1; isMatchUnit = true; return 2;
            }
            // A match on the base unit still sets isMatchUnit, so InitData takes the big-unit
            // price and quantity path with a rate of 1.
            if (ptype.unit == MaxUnitName.Trim())
            {
                unitRate = 1; isMatchUnit = true; return 1;
            }
            // The name matched nothing, so the conversion rate alone decides, provided that big
            // unit is defined.
            if (!string.IsNullOrWhiteSpace(ptype.bigUnit2) && ptype.UnitRate2.ToDecimalIfNull(0) == rate)
            {
                unitRate = ptype.UnitRate2; isMatchUnit = true; return 3;
            }

            if (!string.IsNullOrWhiteSpace(ptype.bigUnit1) && ptype.UnitRate1.ToDecimalIfNull(0) == rate)
            {
                unitRate = ptype.UnitRate1; isMatchUnit = true; return 2;
            }


            return 1;
        }



        /// <summary>
        /// Treats the discounted figures as tax-exclusive and adds tax on top: with tax 13 and
        /// disMoney 100, TaxedMoney becomes 113 and TaxMoney 13. Quantities and pre-discount prices
        /// are untouched.
        /// </summary>
        public void PositiveCalc()
        {
            if (tax == 0) { return; }
            TaxedPrice = disPrice + disPrice * (tax / 100);
            MTaxedPrice = MdisPrice + MdisPrice * (tax / 100);
            TaxedMoney = disMoney + disMoney * (tax / 100);
            TaxMoney = disMoney * (tax / 100);
        }

        /// <summary>
        /// Treats TaxedMoney as tax-inclusive and backs the tax out: with tax 13 and TaxedMoney
        /// 113, disMoney becomes 100 and TaxMoney 13, and with qty 10 disPrice becomes 10.
        /// </summary>
        public void CounterCalc()
        {
            if (tax == 0) { return; }
            decimal tmpTax = tax / 100;
            // Taken before disPrice is recomputed, so the taxed unit price keeps the tax-inclusive
            // value the discount step left.
            TaxedPrice = disPrice;
            disMoney = TaxedMoney / (1 + tmpTax);
            // Rounded to 2 places before TaxMoney is taken, so net and tax amounts add back
            // exactly to TaxedMoney.
            disMoney = disMoney.ToKeepDecimalPlaces(2, false);
            TaxMoney = TaxedMoney - disMoney;
            // Both divisions need non-zero qty and MQty.
            disPrice = disMoney / qty;
            disPrice = disPrice.ToKeepDecimalPlaces(6, false);
            MdisPrice = disMoney / MQty;
            MdisPrice = MdisPrice.ToKeepDecimalPlaces(6, false);
            // Undoes the discount ratio to recover the pre-discount total, e.g. disMoney 100 at
            // disCount 0.8 gives Money 125; a disCount of 0 leaves Money and Price as they were.
            if (disCount != 1 && disCount != 0)
            {
                Money = disMoney / disCount;
                Price = Money / qty;
                Price = Price.ToKeepDecimalPlaces(6, false);
                MPrice = Money / MQty;
                MPrice = MPrice.ToKeepDecimalPlaces(6, false);
            }
            else if (disCount == 1)
            {
                Money = disMoney;
                Price = disPrice;
                MPrice = MdisPrice;
            }
        }

        /// <summary>
        /// 用商品资料优惠价
        /// </summary>
        /// <param name="item"></param>
        /// <param name="UseMaxPrice">大单位价格</param>
        private void ERPTraceSalePrice(OrderDetailResult item, PtypeInfo ptype, bool UseMaxPrice)
        {
            // The net total is the line total minus per-unit coupon and promotion fees times
            // quantity; the list price is the product's traceSalePrice, or the order price when
            // that is 0. E.g. total 100, coupon 5, qty 10 gives disMoney 50 and disPrice 5, and
            // traceSalePrice 8 gives Money 80 and disCount 0.625.
            disMoney = item.total.ToDecimalIfNull(0) - (item.couponFaceValue.ToDecimalIfNull(0) +
                item.pmtFee.ToDecimalIfNull(0)) *
                item.qty.ToDecimalIfNull(0);

            disPrice = disMoney / qty;
            Price = ptype.traceSalePrice == 0 ? Price : ptype.traceSalePrice;
            Price = Price.ToKeepDecimalPlaces(6, false);
            MPrice = (Price * unitRate).ToKeepDecimalPlaces(6, false);
            Money = Price * qty;

            // A zero list price leaves no ratio to take, so the line counts as undiscounted.
            if (Price != 0)
            { disCount = disPrice / Price; }
            else
            { disCount = 1; }
            // Because disCount is kept to 4 places, MdisPrice can differ slightly from disPrice
            // times unitRate.
            disCount = disCount.ToKeepDecimalPlaces(4, false);
            MdisPrice = MPrice * disCount;
            // Taxed figures start equal to the discounted ones so the tax step has a base:
            // PositiveCalc adds tax to them and CounterCalc reads TaxedMoney as tax-inclusive.
            TaxedMoney = disMoney;
            TaxedPrice = disPrice;
            MTaxedPrice = MdisPrice;
        }


        /// <summary>
        /// 用优惠价
        /// </summary>
        /// <param name="item"></param>
        private void PreferentialPrice(OrderDetailResult item, bool UseMaxPrice)
        {
            // Keeps the order price as list price and takes the ratio from totals: total 100 with
            // 2 per unit in fees and qty 5 gives FeeTotal 10, disMoney 90 and disCount 0.9, so
            // Price 20 becomes disPrice 18.
            FeePrice = item.couponFaceValue.ToDecimalIfNull(0) + item.pmtFee.ToDecimalIfNull(0);
            FeeTotal = FeePrice * item.qty.ToDecimalIfNull(0);
            disMoney = item.total.ToDecimalIfNull(0) - FeeTotal;
            Money = item.total.ToDecimalIfNull(0);
            // A zero total gives ratio 1 instead of dividing by zero.
            if (Money != 0)
            { disCount = disMoney / Money; }
            else
            { disCount = 1; }
            disCount = disCount.ToKeepDecimalPlaces(4, false);
            disPrice = Price * disCount;
            MdisPrice = MPrice * disCount;
            TaxedMoney = disMoney;
            TaxedPrice = disPrice;
            MTaxedPrice = MdisPrice;
        }

        /// <summary>
        /// 用市场价
        /// </summary>
        /// <param name="item"></param>
        private void RetailPrice(OrderDetailResult item, bool UseMaxPrice)
        {
            // Same steps as ERPTraceSalePrice, but the list price is the order line's mktPrice,
            // falling back to the order price when that is 0.
            disMoney = item.total.ToDecimalIfNull(0) - (item.couponFaceValue.ToDecimalIfNull(0) +
                item.pmtFee.ToDecimalIfNull(0)) *
                item.qty.ToDecimalIfNull(0);

            disPrice = disMoney / qty;
            Price = item.mktPrice.ToDecimalIfNull(0) == 0 ? Price : item.mktPrice.ToDecimalIfNull(0);
            Price = Price.ToKeepDecimalPlaces(6, false);
            MPrice = (Price * unitRate).ToKeepDecimalPlaces(6, false);
            Money = Price * qty;

            if (Price != 0)
            { disCount = disPrice / Price; }
            else
            { disCount = 1; }
            disCount = disCount.ToKeepDecimalPlaces(4, false);
            MdisPrice = MPrice * disCount;
            TaxedMoney = disMoney;
            TaxedPrice = disPrice;
            MTaxedPrice = MdisPrice;
        }

        /// <summary>
        /// Totals win over unit prices: each unit price whose product with qty no longer equals its
        /// total is recomputed from that total and kept to 6 places, e.g. Money 10 with qty 3 gives
        /// Price 3.333333. A non-zero total that disagrees needs a non-zero qty.
        /// </summary>
        protected void checkAmount()
        {
            decimal tmpAmount = Price * qty;
            if (Money != tmpAmount)
            {
                Price = Money / qty;
                Price = Price.ToKeepDecimalPlaces(6, false);
            }
            tmpAmount = disPrice * qty;
            if (disMoney != tmpAmount)
            {
                disPrice = disMoney / qty;
                disPrice = disPrice.ToKeepDecimalPlaces(6, false);
            }
            tmpAmount = TaxedPrice * qty;
            if (TaxedMoney != tmpAmount)
            {
                TaxedPrice = TaxedMoney / qty;
                TaxedPrice = TaxedPrice.ToKeepDecimalPlaces(6, false);
            }
            // Without tax the taxed figures repeat the discounted ones and TaxMoney is left as it
            // stands.
            if (tax == 0)
            {
                TaxedMoney = disMoney;
                TaxedPrice = disPrice;
                return;
            }
            else
            {
                // A taxed total below the net total is not accepted: tax is dropped and the two
                // are made equal, which makes TaxMoney 0 below.
                if (TaxedMoney < disMoney)
                {
                    tax = 0;
                    TaxedMoney = disMoney;
                }
                tmpAmount = TaxedMoney - disMoney;
                if (TaxMoney != tmpAmount)
                {
                    TaxMoney = tmpAmount;
                }
            }
        }

        /// <summary>
        /// Rebuilds the figures of an existing ERP detail row instead of an order line: row gives
        /// the saved prices, totals, discount and tax, unitRow the unit and its UnitRate, and param
        /// the requested quantity. When quantity or unit differ, totals are recomputed from the
        /// saved Price and disCount; isCheckAmount also runs checkAmount.
        /// </summary>
        public static CMOrderTaxHelper GetBackTaxHelper(ParamCallBackDetail param, DataRow row, DataRow unitRow, bool isCheckAmount = false)
        {
            CMOrderTaxHelper taxHelper = new CMOrderTaxHelper();
            taxHelper.qty = row["qty"].ToDecimalIfNull(0);
            taxHelper.unit = row["SaleUnitName"].ToString();
            taxHelper.unitId = row["SaleUnitId"].ToInt32IfNull(0);
            taxHelper.Price = row["Price"].ToDecimalIfNull(0);
            taxHelper.Money = row["Total"].ToDecimalIfNull(0);
            taxHelper.disCount = row["Discount"].ToDecimalIfNull(0);
            taxHelper.disPrice = row["DiscountPrice"].ToDecimalIfNull(0);
            taxHelper.disMoney = row["DiscountTotal"].ToDecimalIfNull(0);
            taxHelper.tax = row["Tax"].ToDecimalIfNull(0);

            // Without tax the row's tax columns are ignored and the taxed figures mirror the
            // discounted ones; in this method TaxTotal carries the tax amount.
            if (taxHelper.tax == 0)
            {
                taxHelper.TaxedPrice = taxHelper.disPrice;
                taxHelper.TaxTotal = 0;
                taxHelper.TaxedMoney = taxHelper.disMoney;
            }
            else
            {
                taxHelper.TaxedPrice = row["TaxPrice"].ToDecimalIfNull(0);
                taxHelper.TaxTotal = row["TaxTotal"].ToDecimalIfNull(0);
                taxHelper.TaxedMoney = row["Tax_Total"].ToDecimalIfNull(0);
            }
            // Big-unit prices are base prices times unitRow's UnitRate, kept to 6 places.
            taxHelper.MPrice = (taxHelper.Price * unitRow["UnitRate"].ToDecimalIfNull(0)).ToKeepDecimalPlaces(6, false);
            taxHelper.MdisPrice = (taxHelper.disPrice * unitRow["UnitRate"].ToDecimalIfNull(0)).ToKeepDecimalPlaces(6, false);
            taxHelper.MTaxedPrice = (taxHelper.TaxedPrice * unitRow["UnitRate"].ToDecimalIfNull(0)).ToKeepDecimalPlaces(6, false);

            // Recomputes from the saved Price, disCount and tax: qty 3 at Price 10, disCount 0.9
            // and tax 13 gives Money 30, disMoney 27, disPrice 9, TaxedMoney 30.51 and TaxTotal
            // 3.51.
            if (taxHelper.qty != param.qty.ToDecimal(0) || taxHelper.unit != unitRow["UnitName"].ToString())
            {
                taxHelper.qty = param.qty.ToDecimal(0);
                taxHelper.unitId = unitRow["nUnit"].ToInt32IfNull(0);
                taxHelper.unit = unitRow["UnitName"].ToString();

                taxHelper.Money = taxHelper.qty * taxHelper.Price;
                taxHelper.Money = taxHelper.Money.ToKeepDecimalPlaces(2, false);
                taxHelper.disMoney = taxHelper.Money * taxHelper.disCount;
                taxHelper.disMoney = taxHelper.disMoney.ToKeepDecimalPlaces(2, false);
                // The unit prices are not recomputed for qty 0, so no division by zero occurs and
                // they keep their earlier values.
                if (taxHelper.qty != 0)
                    taxHelper.disPrice = taxHelper.disMoney / taxHelper.qty;
                taxHelper.TaxedMoney = taxHelper.disMoney * (1 + taxHelper.tax / 100);
                taxHelper.TaxedMoney = taxHelper.TaxedMoney.ToKeepDecimalPlaces(2, false);
                if (taxHelper.qty != 0)
                    taxHelper.TaxedPrice = taxHelper.TaxedMoney / taxHelper.qty;
                taxHelper.TaxTotal = taxHelper.TaxedMoney - taxHelper.disMoney;
                taxHelper.MdisPrice = (taxHelper.disPrice * unitRow["UnitRate"].ToDecimalIfNull(0)).ToKeepDecimalPlaces(6, false);
                taxHelper.MTaxedPrice = (taxHelper.TaxedPrice * unitRow["UnitRate"].ToDecimalIfNull(0)).ToKeepDecimalPlaces(6, false);
            }
            if (isCheckAmount) { taxHelper.checkAmount(); }
            return taxHelper;
        }

        /// <summary>
        /// 单位匹配处理
        /// </summary>
        /// <param name="assQty">辅助数量</param>
        /// <param name="assUnit">辅助单位</param>
        /// <param name="row">商品relation</param>
        /// <param name="taxHelper"></param>
        private void checkUnit(decimal assQty, string assUnit, DataRow row, CMOrderTaxHelper taxHelper)
        {
            // Converts an auxiliary quantity into base units on the given helper, not on this
            // instance. If the helper's unit is the auxiliary unit, the row's SaleUnitRate is the
            // factor; otherwise a big unit's rate is used only when the helper's current qty is a
            // whole multiple of it, else the unit switches to the base unit with factor 1. E.g.
            // UnitRate1 12 with qty 24 uses 12, with qty 25 uses 1.
            if (taxHelper.unit == assUnit)
            {
                taxHelper.qty = assQty * (row["SaleUnitRate"].ToDecimalIfNull(0));
                return;
            }
            decimal rate = 1;
            if (taxHelper.unit == row["BigUnit1"].ToString())
            {
                rate = (row["UnitRate1"].ToDecimalIfNull(0));
                if (taxHelper.qty % (row["UnitRate1"].ToDecimalIfNull(0)) != 0)
                {
                    taxHelper.unit = row["baseUnitName"].ToString();
                    rate = 1;
                }
            }
            // Runs after the BigUnit1 check, so a unit just switched to the base name is compared
            // here under that new name.
            if (taxHelper.unit == row["BigUnit2"].ToString())
            {
                rate = (row["UnitRate2"].ToDecimalIfNull(0));
                if (taxHelper.qty % (row["UnitRate2"].ToDecimalIfNull(0)) != 0)
                {
                    taxHelper.unit = row["baseUnitName"].ToString();
                    rate = 1;
                }
            }
            // With no big-unit match the factor stays 1, so the auxiliary quantity is taken as
            // base units.
            taxHelper.qty = assQty * rate;
        }


        /// <summary>
        /// 数量
        /// </summary>
        public decimal qty { get; set; }

        /// <summary>
        /// 大单位数量
        /// </summary>
        public decimal MQty { get; set; }

        /// <summary>
        /// 单位ID
        /// </summary>
        public int unitId { get; set; }

        /// <summary>
        /// 税率
        /// </summary>
        public decimal tax { get; set; }

        /// <summary>
        /// 单价
        /// </summary>
        public decimal Price { get; set; }

        /// <summary>
        /// 单位转换率
        /// </summary>
        public decimal unitRate { get; set; }

        /// <summary>
        /// 大单位单价
        /// </summary>
        public decimal MPrice { get; set; }

        /// <summary>
        /// 金额
        /// </summary>
        public decimal Money { get; set; }

        /// <summary>
        /// 大单位金额
        /// </summary>
        public decimal MMoney { get; set; }

        /// <summary>
        /// 优惠后不含税金额
        /// </summary>
        public decimal disMoney { get; set; }

        /// <summary>
        /// 费用合计
        /// </summary>
        public decimal FeeTotal { get; set; }

        /// <summary>
        /// 费用单价合计
        /// </summary>
        public decimal FeePrice { get; set; }

        /// <summary>
        /// 大单位优惠后不含税金额
        /// </summary>
        public decimal MdisMoney { get; set; }

        /// <summary>
        /// 折扣
        /// </summary>
        public decimal disCount { get; set; }

        /// <summary>
        /// 优惠金额
        /// </summary>
        public decimal disAmount { get; set; }

        /// <summary>
        /// 优惠后不含税单价
        /// </summary>
        public decimal disPrice { get; set; }

        /// <summary>
        /// 大单位优惠后不含税单价
        /// </summary>
        public decimal MdisPrice { get; set; }

        /// <summary>
        /// 税额
        /// </summary>
        public decimal TaxMoney { get; set; }

        /// <summary>
        /// 含税单价
        /// </summary>
        public decimal TaxedPrice { get; set; }

        /// <summary>
        /// 大单位含税单价
        /// </summary>
        public decimal MTaxedPrice { get; set; }

        /// <summary>
        /// 大单位税额
        /// </summary>
        public decimal TaxTotal { get; set; }

        /// <summary>
        /// 含税金额
        /// </summary>
        public decimal TaxedMoney { get; set; }

        /// <summary>
        /// 是否大单位或中间单位
        /// </summary>
        public bool isMatchUnit { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string comment { get; set; }

        /// <summary>
        /// 商品单位
        /// </summary>
        public string unit { get; set; }

        /// <summary>
        /// 价格优惠标记 0不优惠 1优惠
        /// </summary>
        public int pricetracesign { get; set; }
    }
}
