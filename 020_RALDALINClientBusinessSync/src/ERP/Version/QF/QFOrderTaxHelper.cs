/*
 * Computes an order line's quantities, unit prices, discount and tax amounts in two directions.
 * The constructor turns a downloaded order detail into import values: it picks the unit through
 * GetPtypeUnit, starts every price and total at the untaxed, undiscounted figure, builds the row
 * remark, may derive a discount from fees, rescales to the matched unit, then applies the
 * configured tax mode. GetBackTaxHelper instead rebuilds the values from a stored row for the
 * callback, recomputing them when the returned assist quantity or unit differs. MatchedUnit is the
 * state shared between the unit lookup and the constructor, and disCount is a ratio while
 * computing but a percentage once the constructor ends.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.QF.Common;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using System;
using System.Data;
using RALDALIN.Client.Model.MethodResult;
namespace RALDALIN.Client.Business.Sync.ERP.Version.QF
{
    public class QFOrderTaxHelper : QFOrderDetailHelper
    {
        public QFOrderTaxHelper()
        { }

        /// <summary>
        /// 回填
        /// </summary>
        /// <param name="param"></param>
        /// <param name="row"></param>
        /// <returns></returns>
        public static QFOrderTaxHelper GetBackTaxHelper(ParamCallBackDetail param, DataRow row, DataRow unitRow)
        {
            // Each value falls back when its column is absent: Discount to 100 (percent),
            // discounted price and money to the undiscounted ones, taxed values to the discounted
            // ones, and tax to 0.
            QFOrderTaxHelper item = new QFOrderTaxHelper();
            item.qty = row["Qty"].ToDecimalIfNull(0M);
            item.MQty = row["AssQty"].ToDecimalIfNull(0M);
            item.Price = row.Table.Columns.Contains("Price") ? row["Price"].ToDecimalIfNull(0M) : row["SalePrice"].ToDecimalIfNull(0M);
            item.Money = row["Total"].ToDecimalIfNull(0M);
            item.disCount = row.Table.Columns.Contains("Discount") ? row["Discount"].ToDecimalIfNull(0M) : 100M;
            item.disPrice = row.Table.Columns.Contains("DiscountPrice") ? row["DiscountPrice"].ToDecimalIfNull(0M) : item.Price;
            item.disMoney = row.Table.Columns.Contains("DiscountTotal") ? row["DiscountTotal"].ToDecimalIfNull(0M) : row["Total"].ToDecimalIfNull(0M);
            item.MPrice = row.Table.Columns.Contains("AssPrice") ? row["AssPrice"].ToDecimalIfNull(0M) : row["AssSalePrice"].ToDecimalIfNull(0M);
            // Converts the base-unit discount price to the row's unit, e.g. 2.5 × rate 12 = 30.
            item.MdisPrice = row.Table.Columns.Contains("DiscountPrice") ? row["DiscountPrice"].ToDecimalIfNull(0M) * unitRow["UnitRate"].ToDecimalIfNull(0M) : item.MPrice;
            item.tax = row.Table.Columns.Contains("Tax") ? row["Tax"].ToDecimalIfNull(0M) : 0;
            item.TaxedPrice = row.Table.Columns.Contains("TaxPrice") ? row["TaxPrice"].ToDecimalIfNull(0M) : item.disPrice;
            item.MTaxedPrice = row.Table.Columns.Contains("AssTaxPrice") ? row["AssTaxPrice"].ToDecimalIfNull(0M) : item.MdisPrice;
            item.TaxedMoney = row.Table.Columns.Contains("TaxTotal") ? row["TaxTotal"].ToDecimalIfNull(0M) : item.disMoney;

            item.unitId = unitRow["UnitId"].ToString();
            item.unitRate = unitRow["UnitRate"].ToDecimalIfNull(0M); ;
            item.RetailPrice = row["RetailPrice"].ToDecimalIfNull(0M) * unitRow["UnitRate"].ToDecimalIfNull(0M);
            var tAssQty = param.assQty.ToDecimalIfNull(0M);
            // Recomputes from the returned assist quantity. Example: tAssQty 2, rate 12, Price 3,
            // disCount 90, tax 13 gives qty 24, Money 72, disMoney 64.80, disPrice 2.7, TaxedMoney
            // 73.22, MPrice 36, MdisPrice 32.4, MTaxedPrice 36.61.
            if (item.MQty != tAssQty || item.unitId != row["Unit"].ToString())
            {
                item.MQty = tAssQty;
                item.qty = tAssQty * item.unitRate;
                item.Money = item.qty * item.Price;
                item.Money = item.Money.ToKeepDecimalPlaces(2, false);
                item.disMoney = item.Money * (item.disCount / 100);
                item.disMoney = item.disMoney.ToKeepDecimalPlaces(2, false);
                // A zero returned quantity keeps the stored unit prices.
                if (item.qty != 0)
                    item.disPrice = item.disMoney / item.qty;
                item.TaxedMoney = item.disMoney * (item.tax / 100 + 1);
                item.TaxedMoney = item.TaxedMoney.ToKeepDecimalPlaces(2, false);
                if (item.qty != 0)
                    item.TaxedPrice = item.TaxedMoney / item.qty;
                // A zero assist quantity keeps the stored assist prices; the rounding to 6 places
                // still runs.
                if (tAssQty != 0)
                    item.MPrice = item.Money / tAssQty;
                item.MPrice = item.MPrice.ToKeepDecimalPlaces(6, false);
                if (tAssQty != 0)
                    item.MdisPrice = item.disMoney / tAssQty;
                item.MdisPrice = item.MdisPrice.ToKeepDecimalPlaces(6, false);
                if (tAssQty != 0)
                    item.MTaxedPrice = item.TaxedMoney / tAssQty;
                item.MTaxedPrice = item.MTaxedPrice.ToKeepDecimalPlaces(6, false);
            }
            // TaxMoney is derived as a difference on both paths, so it always equals TaxedMoney
            // minus disMoney.
            item.TaxMoney = item.TaxedMoney - item.disMoney;
            return item;
        }

        public QFOrderTaxHelper(string ptypeid, OrderDetailResult item, decimal tax, RaldalinConfig cfg, QFPtypeInfo unit)
        {
            // nPstatus is 1 for a product type of "1" or a zero price; with promo marking on, a
            // positive fee or discount type "2" overrides it to 2.
            bool isMarkPromo = OrderImportUtil.IsMarkPromoPrice(cfg);
            this.nPstatus = (item.productType == "1" || item.price.ToDecimal(0m) == 0m) ? 1 : 0; //促销
            if (isMarkPromo)
            {
                if (item.feeTotal.ToDecimalIfNull(0m) > 0 || item.discountType == "2")
                {
                    this.nPstatus = 2;
                }
            }
            // The unit is resolved first because it decides MatchedUnit, which later chooses how
            // prices and quantities are rescaled.
            PtypeUnitAdpterResult matchUnit = GetPtypeUnit(cfg, unit, ptypeid, item);
            this.qty = item.qty.ToDecimalIfNull(0);
            this.MQty = item.maxQty.ToDecimalIfNull(0);
            this.unitRate = matchUnit.Rate;
            this.unitId = matchUnit.unitId;
            this.RetailPrice = Convert.ToDecimal(matchUnit.ext1);
            UBarCode = matchUnit.ext2.ToStringIfNull("");

            // A zero or negative tax leaves the tax field as the base class set it.
            if (tax > 0)
            {
                this.tax = tax;
            }
            // All price and money fields start equal to the entered price and total; the discount,
            // unit and tax steps below overwrite them.
            this.Price = item.price.ToDecimalIfNull(0);
            this.disPrice = Price;
            this.TaxedPrice = Price;
            this.Money = item.total.ToDecimalIfNull(0);
            this.disMoney = Money;
            this.TaxedMoney = this.disMoney;

            // Each optional part is appended with a leading space, so the remark can start with a
            // space when the buyer memo is not used.
            var remark = "";
            if (!item.buyerMemo.IsNullOrEmpty() && OrderImportUtil.isDownRowRemark(cfg))
            {
                remark = item.buyerMemo;
            }
            if (OrderImportUtil.isDownRowSKuNo(cfg))
            {
                remark = remark + " " + item.skuNo;
            }
            if (OrderImportUtil.isDownRowSkuName(cfg))
            {
                remark = remark + " " + item.productName;
            }
            if (OrderImportUtil.isDownRowSkuSpec(cfg))
            {
                remark = remark + " " + item.props;
            }
            bool isDownRowFeeInfo = OrderImportUtil.isDownRowFeeInfo(cfg);
            if (isDownRowFeeInfo && item.couponFaceValue.ToDecimalIfNull(0m) > 0)
            {
                // The coupon total is face value times quantity, e.g. 5 × 3 = 15.
                decimal val = item.couponFaceValue.ToDecimalIfNull(0m) * item.qty.ToDecimalIfNull(0m);
                remark += string.Format(" 抵扣:{0}(单品),{1}(合计)", item.couponFaceValue.ToFormattedDecimal(false), val.ToFormattedDecimal(false));
            }
            if (isDownRowFeeInfo && item.pmtFee.ToDecimalIfNull(0m) > 0)
            {
                decimal val = item.pmtFee.ToDecimalIfNull(0m) * item.qty.ToDecimalIfNull(0m);
                remark += string.Format(" 优惠:{0}(单品),{1}(合计)", item.pmtFee.ToFormattedDecimal(false), val.ToFormattedDecimal(false));
            }
            if (OrderImportUtil.isDownRowFeeNameInfo(cfg) && !string.IsNullOrWhiteSpace(item.discountDesc))
            {
                remark += " 活动：" + item.discountDesc;
            }
            // Held as a ratio (1 = no discount) until the end of the constructor, where it becomes
            // a percentage.
            this.disCount = 1;
            var feeTypeCfg = cfg.ExtInfo?.Find(e => e.KeyWord == EnumIdentification.不计算折扣.ToString());
            decimal totalFee = item.couponFaceValue.ToDecimalIfNull(0m) + item.pmtFee.ToDecimalIfNull(0m);
            // With the 不计算折扣 option on and fees present, fees are taken off the total. Example:
            // total 300, qty 3, coupon 5 + fee 5 gives disMoney 270, disPrice 90 and, at price
            // 100, disCount 0.9.
            if (feeTypeCfg != null && feeTypeCfg.KeyValue.ToBoolean() && totalFee != 0)
            {
                this.disMoney = item.total.ToDecimalIfNull(0m) - (totalFee * item.qty.ToDecimalIfNull(0m));
                this.disPrice = this.disMoney / qty;
                if (this.Price != 0)
                {
                    this.disCount = this.disPrice / this.Price;
                    this.disCount = disCount.ToKeepDecimalPlaces(6, false);
                }
                else
                {
                    this.disCount = 1;
                }

                if (isDownRowFeeInfo)
                {
                    // The discount note is added only when the ratio differs from 1.
                    remark += this.disCount != 1 ? string.Format(" 折扣：{0}", this.disCount.ToKeepDecimalPlaces(6, false)) : "";
                }
            }
            // The remark is passed through SubOrderCommentLength with a limit of 255.
            this.comment = OrderImportUtil.SubOrderCommentLength(remark, 255);

            // A matched unit switches the line to the assist unit: its price comes from maxPrice
            // with the discount ratio applied and qty becomes MQty, while Money and disMoney stay
            // as computed.
            if (this.MatchedUnit) //如果匹配单位
            {
                this.MPrice = item.maxPrice.ToDecimalIfNull(0m);
                this.MdisPrice = this.MPrice * this.disCount;
                this.MTaxedPrice = this.MdisPrice;
                this.Price = this.MPrice;
                this.disPrice = this.Price * this.disCount;
                this.TaxedPrice = this.disPrice;
                this.qty = this.MQty;
            }
            else
            {
                this.MPrice = this.Price.ToDecimalIfNull(0m);//这个回传的金额一直是基准单位，再一次出现！
                this.MdisPrice = this.disPrice;
                this.MTaxedPrice = this.disPrice;
                this.MQty = this.qty;
            }

            // Taxed values are reset to the untaxed ones so each tax mode starts from disPrice and
            // disMoney.
            this.TaxMoney = 0;
            TaxedPrice = disPrice;
            TaxedMoney = disMoney;
            TaxMoney = 0;
            TaxedMoney = disMoney;

            // Mode 1 adds tax on top, mode 2 treats the amount as tax-inclusive, and any other
            // value clears the tax.
            switch (cfg.OrderTaxType)
            {
                case 1:
                    this.PositiveCalc();
                    break;
                case 2:
                    this.CounterCalc();
                    break;
                default:
                    this.tax = decimal.Zero;
                    checkAmount();
                    break;
            }
            // Converts the ratio to the percentage form GetBackTaxHelper expects, e.g. 0.9 becomes
            // 90.
            this.disCount = this.disCount * 100;
        }

        /// <summary>
        /// 正算
        /// </summary>
        public void PositiveCalc()
        {
            // With zero tax the taxed values stay equal to the untaxed ones set by the
            // constructor.
            if (this.tax == 0)
            {
                return;
            }
            // Tax is a percentage added on top, e.g. disMoney 270 at 13 gives TaxedMoney 305.1 and
            // TaxMoney 35.1; nothing is rounded here.
            this.TaxedPrice = this.disPrice + this.disPrice * (this.tax / 100);
            this.MTaxedPrice = this.MdisPrice + this.MdisPrice * (this.tax / 100);
            this.TaxedMoney = this.disMoney + this.disMoney * (this.tax / 100);
            this.TaxMoney = this.disMoney * (this.tax / 100);
            checkAmount();
        }
        /// <summary>
        /// 反算
        /// </summary>
        public void CounterCalc()
        {
            if (this.tax == 0)
            {
                return;
            }
            // Treats TaxedMoney as tax-inclusive and strips the tax, e.g. 113 at 13 gives disMoney
            // 100 and TaxMoney 13, and with qty 2 a disPrice of 50.
            var taxNo = this.tax / 100;
            // Set before disPrice is reduced, so the taxed price stays the entered price.
            this.TaxedPrice = this.disPrice;
            this.disMoney = this.TaxedMoney / (1 + taxNo);
            this.disMoney = this.disMoney.ToKeepDecimalPlaces(2, false);
            this.TaxMoney = this.TaxedMoney - this.disMoney;
            this.disPrice = this.disMoney / this.qty;
            this.disPrice = this.disPrice.ToKeepDecimalPlaces(6, false);
            this.MdisPrice = this.disMoney / this.MQty;
            this.MdisPrice = this.MdisPrice.ToKeepDecimalPlaces(6, false);
            // disCount is still a ratio here, so dividing undoes the discount, e.g. disMoney 90
            // with ratio 0.9 gives Money 100.
            if (this.disCount != 1)
            {
                this.Money = this.disMoney / this.disCount;
                this.Price = this.Money / this.qty;
                this.Price = this.Price.ToKeepDecimalPlaces(6, false);
                this.MPrice = this.Money / this.MQty;
                this.MPrice = this.MPrice.ToKeepDecimalPlaces(6, false);
            }
            else
            {
                this.Money = this.disMoney;
                this.Price = this.disPrice;
                this.MPrice = this.MdisPrice;
            }

            checkAmount();
        }

        protected void checkAmount()
        {

        }

        /// <summary>
        /// 获取产品单位（根据配置）
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="unit"></param>
        /// <param name="ptypeid"></param>
        /// <param name="detailItemInfo"></param>
        /// <returns></returns>
        public PtypeUnitAdpterResult GetPtypeUnit(RaldalinConfig cfg, QFPtypeInfo unit, string ptypeid, OrderDetailResult detailItemInfo)
        {
            // With unit matching off, the base unit is returned and MatchedUnit is not set, so the
            // constructor takes the base-unit branch.
            if (OrderImportUtil.isMatchUnit(cfg))
            {
                return GetPtypeUnit(unit, ptypeid, detailItemInfo);
            }
            return new PtypeUnitAdpterResult
            {
                unit = unit.Unit1,
                unitId = "1",
                Rate = 1M,
                qty = detailItemInfo.qty.ToDecimalIfNull(0),
                ext1 = 0,
                ext2 = "",
            };
        }
        public PtypeUnitAdpterResult GetPtypeUnit(QFPtypeInfo ptype, OrderDetailResult detailItemInfo, int index, Func<QFPtypeInfo, bool> func)
        {
            // The default is the base unit at rate 1, with quantity taken from maxQty.
            PtypeUnitAdpterResult item = new PtypeUnitAdpterResult
            {
                unit = ptype.Unit1,
                unitId = "1",
                Rate = 1M,
                qty = detailItemInfo.maxQty.ToDecimalIfNull(0),
                ext1 = 0,
                ext2 = "",
            };
            // A false predicate returns the default and leaves MatchedUnit unchanged; a true one
            // sets it even for an index other than 1 to 3, which keeps the default unit.
            if (func(ptype))
            {
                this.MatchedUnit = true;
                if (index == 1)
                {
                    item.unit = ptype.Unit1;
                    item.unitId = "1";
                    item.Rate = 1M;

                }
                if (index == 2)
                {
                    item.unit = ptype.Unit2;
                    item.unitId = "2";
                    // The second unit uses UnitRate1 and the third uses UnitRate2.
                    item.Rate = ptype.UnitRate1;

                }
                if (index == 3)
                {
                    item.unit = ptype.Unit3;
                    item.unitId = "3";
                    item.Rate = ptype.UnitRate2;
                }
            }
            return item;
        }

        /// <summary>   
        /// 获取产品单位
        /// </summary>
        /// <param name="ptype"></param>
        /// <param name="detailItemInfo"></param>
        /// <returns></returns>
        public PtypeUnitAdpterResult GetPtypeUnit(QFPtypeInfo ptype, string ptypeid, OrderDetailResult detailItemInfo)
        {
            PtypeUnitAdpterResult item = new PtypeUnitAdpterResult
            {
                unit = ptype.Unit1,
                unitId = "1",
                Rate = 1M,
                qty = detailItemInfo.qty.ToDecimalIfNull(0),
                ext1 = 0,
                ext2 = "",
            };
            // The order line's assist unit name and rate are matched against the product's units.
            string unit = detailItemInfo.maxUnit;
            decimal URate = detailItemInfo.maxUnitRate.ToDecimalIfNull(0);
            // Attempts run from strictest to loosest: name and rate, then name only, then rate
            // only, each over units 1 to 3; the first success stops the chain because MatchedUnit
            // becomes true. Example: maxUnit "box" at rate 12 with Unit2 "box" and UnitRate1 12
            // matches on the second attempt as unit "2" at rate 12.
            item = GetPtypeUnit(ptype, detailItemInfo, 1, p => p.Unit1 == unit && URate == 1);
            if (!this.MatchedUnit)
            {
                item = GetPtypeUnit(ptype, detailItemInfo, 2, p => p.Unit2 == unit && p.UnitRate1 == URate);
            }
            if (!this.MatchedUnit)
            {
                item = GetPtypeUnit(ptype, detailItemInfo, 3, p => p.Unit3 == unit && p.UnitRate2 == URate);
            }
            if (!this.MatchedUnit)
            {
                item = GetPtypeUnit(ptype, detailItemInfo, 1, p => p.Unit1 == unit);

            }
            if (!this.MatchedUnit)
            {
                item = GetPtypeUnit(ptype, detailItemInfo, 2, p => p.Unit2 == unit);
            }
            if (!this.MatchedUnit)
            {
                item = GetPtypeUnit(ptype, detailItemInfo, 3, p => p.Unit3 == unit);
            }
            if (!this.MatchedUnit)
            {
                // Rate-only matching for the base unit needs only a rate of 1, whatever the unit
                // name.
                item = GetPtypeUnit(ptype, detailItemInfo, 1, p => URate == 1);
            }

            if (!this.MatchedUnit)
            {
                item = GetPtypeUnit(ptype, detailItemInfo, 2, p => p.UnitRate1 == URate);
            }
            if (!this.MatchedUnit)
            {
                item = GetPtypeUnit(ptype, detailItemInfo, 3, p => p.UnitRate2 == URate);
            }
            // When nothing matches, the result is the base-unit default and MatchedUnit is left
            // unchanged.
            return item;
        }
    }
}
