/*
 * Builds the quantities, prices, discount, remark and tax amounts of one imported order line,
 * storing them in fields inherited from ZYJSOrderDetailHelper. The constructor reads the product
 * row and unit table, picks the unit through GetPtypeUnit, takes base-unit values from the line,
 * applies platform discounts when the actual-amount option is on, converts larger-unit values to
 * base-unit ones when a unit matched, then applies tax by the configured mode. GetPtypeUnit sets
 * MatchedUnit, which the constructor reads afterwards, so that call must come first. PositiveCalc
 * adds tax on top of the discounted amounts, while CounterCalc treats them as tax-inclusive and
 * splits the tax out.
 */
using System;
using System.Linq;

using System.Data;

using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Infrastructure.Extension;

namespace  RALDALIN.Client.Business.Sync.ERP.Version.ZYJS
{
    /// <summary>
    /// qty, MQty, tax, MatchedUnit and the other amount fields used here are inherited from
    /// ZYJSOrderDetailHelper.
    /// </summary>
    public class ZYSJOrderTaxHelper: ZYJSOrderDetailHelper
    {
        /// <summary>
        /// dtPtype must hold at least one row, since Rows[0] is read without a check.
        /// </summary>
        public ZYSJOrderTaxHelper(DataTable dtPtype, OrderDetailResult item, RaldalinConfig cfg, DataTable dtMunit)
        {
             //商品编码

            string ptypeid = dtPtype.Rows[0]["ptypeid"].ToString();
            // taxRate stays a percentage here (13 for 13%); the calc methods divide tax by 100.
            decimal taxRate = dtPtype.Rows[0]["TaxRate"].ToDecimalIfNull(0);

            //商品、单位、单价
            PtypeUnitAdpterResult ptypeUnit = this.GetPtypeUnit(cfg, dtMunit, dtPtype, item);

            //数量
            this.qty = item.qty.ToDecimalIfNull(0);
            this.MQty = item.maxQty.ToDecimalIfNull(0);
            this.unitName = ptypeUnit.unit;
            this.unitRate = ptypeUnit.Rate;
            this.unitId = ptypeUnit.unitId;



            this.RetailPrice = Convert.ToDecimal(ptypeUnit.ext1);
            this.UBarCode = (ptypeUnit.ext2).ToStringIfNull("");

            this.isGift = item.productType.ToInt32IfNull(0) == 1;

                // tax is overwritten only for a positive rate; otherwise it keeps whatever value
                // it already had.
                if ((taxRate) > 0)
                {
                    tax = (taxRate);
                }



            // Start from undiscounted base-unit values taken straight from the line: disPrice and
            // TaxedPrice equal Price, and disMoney and TaxedMoney equal Money.
            this.Price = item.price.ToDecimalIfNull(0);
            this.disPrice = this.Price;

            this.TaxedPrice = this.Price;

            this.Money =item.total.ToDecimalIfNull(0);
            this.disMoney = this.Money;
            this.TaxedMoney = this.disMoney;


            // 备注

             
            string comment = (item.buyerMemo ?? "");


            // The remark gathers the buyer memo, the spec text and notes on the coupon and the
            // platform discount, each shown per unit and multiplied by qty.
            comment += this.GetSpecValue(cfg, item);

            decimal couponFaceValue = item.couponFaceValue.ToDecimalIfNull(0);
            if(couponFaceValue > 0)
            {
                // For example, a face value of 5 on qty 3 shows 5 per unit and 15 in total.
                decimal couponFaceValueTotal = item.couponFaceValue.ToDecimalIfNull(0) * item.qty.ToDecimalIfNull(0);
                comment +=  String.Format(" 抵扣:{0}(单品),{1}(合计)", item.couponFaceValue.ToFormattedDecimal(), couponFaceValueTotal.ToFormattedDecimal());
            }

            decimal pmtFee = item.pmtFee.ToDecimalIfNull(0);
            if (pmtFee > 0)
            {
                decimal pmtFeeTotal = pmtFee * item.qty.ToDecimalIfNull(0);
                comment += String.Format(" 优惠:{0}(单品),{1}(合计)", item.pmtFee.ToFormattedDecimal(), pmtFeeTotal.ToFormattedDecimal());
            }
            // disCount stays 1 unless the actual-amount option is on; it later scales the
            // larger-unit prices.
            disCount = 1;
            RaldalinExtConfig raldalinExtCfg = cfg.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.IS_USE_ACTUAL_AMOUNT.ToString());
            if (raldalinExtCfg != null && raldalinExtCfg.KeyValue.ToBoolean())
            {
                //去掉优惠券和平台优惠价格【针对单品】
                disMoney = item.total.ToDecimalIfNull(0) - (item.couponFaceValue.ToDecimalIfNull(0) + item.pmtFee.ToDecimalIfNull(0)) * item.qty.ToDecimalIfNull(0);
                // The coupon and platform discount are per unit, so both are multiplied by qty;
                // total 100, qty 2, coupon 5 and discount 5 leave disMoney 80 and disPrice 40. A
                // qty of 0 makes this decimal division throw.
                disPrice = disMoney / qty;

                if (this.Price != 0)
                {

                    // With Price 50 this gives disCount 0.8, which is added to the remark; a zero
                    // Price keeps disCount at 1.
                    disCount = disPrice / Price;
                    disCount = disCount.ToKeepDecimalPlaces(6);
                }
                else
                {
                    disCount = 1;
                }
      
                comment += (disCount != 1) ?   String.Format(" 折扣：{0}", disCount.ToKeepDecimalPlaces(6)) : "";

            }

            this.comment = comment; 

            // In the code here, MatchedUnit is set only by the matching overload of GetPtypeUnit,
            // when maxUnit names a unit held in one of the product's four unit slots.
            if (MatchedUnit)
            {
                this.MPrice = item.maxPrice.ToDecimalIfNull(0);
                this.MdisPrice = this.MPrice * disCount;
                this.MTaxedPrice = MdisPrice;

                // Base-unit values are derived from the larger unit: maxPrice 120, rate 12 and
                // MQty 2 give Price 10 and qty 24, and unitNote records MQty followed by the unit
                // name.
                this.Price = this.MPrice / unitRate;
                this.disPrice = this.Price * disCount;
                this.TaxedPrice = disPrice;

                this.qty = this.MQty * unitRate;

                this.unitNote = String.Format("{0}{1}", this.MQty, this.unitName);

            }
            else
            {
                // Without a matched unit, the larger-unit fields simply mirror the base-unit ones.
                this.MPrice = this.Price.ToDecimalIfNull(0);
                this.MdisPrice = this.disPrice ;
                this.MTaxedPrice = this.disPrice ;

                this.MQty = this.qty;
            }

            // These untaxed values stand when the tax mode is neither Positive nor Counter, or
            // when tax is 0.
            this.TaxMoney = 0;
            this.TaxedPrice = this.disPrice ;
            this.TaxedMoney = this.disMoney;


            this.TaxMoney = 0;
            this.TaxedMoney = this.disMoney;

            // Positive and Counter return straight after their calculation; any other mode sets
            // tax to 0 and keeps the untaxed amounts.
            switch (cfg.OrderTaxType)
            {
                //正算的方式：采购单价【不含税价】*（数量-赠品）*（1+税点）
                case (int)OrderTaxType.Positive:
                    this.PositiveCalc();
                    return;
                //反算的方式：采购金额【含税价】/（1+税点）*数量=不含税金额 
                case (int)OrderTaxType.Counter:
                    this.CounterCalc();
                    return;

            }
            tax = 0;


            this.checkAmount();
        }


        /// <summary>
        /// When unit matching is on for the config, the line's maxUnit picks the unit. Otherwise
        /// the base unit row (unittype 1) is used with rate 1, and without such a row the unit
        /// stays empty with id 0. This path never sets MatchedUnit.
        /// </summary>
        public virtual PtypeUnitAdpterResult GetPtypeUnit(RaldalinConfig cfg, DataTable dtMunit, DataTable dtPtype, OrderDetailResult detailItemInfo)
        {
            if (OrderImportUtil.isMatchUnit(cfg))
            {
                return this.GetPtypeUnit(dtMunit, dtPtype, detailItemInfo);
            }

            PtypeUnitAdpterResult result = new PtypeUnitAdpterResult();
            result.unit = "";
            result.unitId = "0";
            result.Rate = 1;
            result.qty = detailItemInfo.qty.ToDecimalIfNull(0);
            result.ext1 = 0;
            result.ext2 = "";

            DataRow[] rows = dtMunit.Select(" unittype=1 ");
            if (rows != null && rows.Length > 0)
            {
                result.unit = rows[0]["unitName"].ToString();
                result.unitId = rows[0]["unit_id"].ToString();

                result.ext1 = rows[0]["retailprice"].ToString().ToDecimalIfNull(0);
                result.ext2 = rows[0]["barCode"].ToString();
            }
            return result;
        }

        /// <summary>
        /// Finds the unit named by the line's maxUnit, then takes its rate from whichever of the
        /// product's unit1 to unit4 slots holds that unit id, checked in that order: unit1 gives
        /// rate 1, unit2 gives rate2, and so on.
        /// </summary>
        public virtual PtypeUnitAdpterResult GetPtypeUnit(DataTable dtMunit, DataTable dtPtype, OrderDetailResult detailItemInfo)
        {
            DataTable dt = dtMunit;
            PtypeUnitAdpterResult result = new PtypeUnitAdpterResult();
            result.unit = "";
            result.unitId = "0";
            result.Rate = 1;
            result.qty = detailItemInfo.qty.ToDecimalIfNull(0);
            result.ext1 = 0;

            // An empty or missing unit table returns the defaults: no unit, id 0, rate 1.
            if (dt == null || dt.Rows.Count == 0)
            {
                return result;
            }
            string unitwx_id = detailItemInfo.maxUnit;


            DataRow[] dr = dt.Select(" unitName='" + unitwx_id + "' ");

            if (dr != null && dr.Length > 0)
            {
                string unit_id = dr[0]["unit_id"].ToString();
                // -1 means no slot has matched yet, so each later slot is checked only while no
                // earlier one has matched.
                decimal rate = -1;


                DataRow[] dr1_1 = dtPtype.Select("unit1_id=" + unit_id);
                DataRow[] dr1_2 = dtPtype.Select("unit2_id=" + unit_id);
                DataRow[] dr1_3 = dtPtype.Select("unit3_id=" + unit_id);
                DataRow[] dr1_4 = dtPtype.Select("unit4_id=" + unit_id);


                if (dr1_1 != null && dr1_1.Any())
                {
                    rate = 1;
                    MatchedUnit = true;
                }
          




                if (rate == -1 && dr1_2 != null && dr1_2.Any())
                {
                    rate = dr1_2[0]["rate2"].ToDecimalIfNull(0);
                    MatchedUnit = true;
                }
                if (rate == -1 && dr1_3 != null && dr1_3.Any())
                {
                    rate = dr1_3[0]["rate3"].ToDecimalIfNull(0);
                    MatchedUnit = true;
                }
                if (rate == -1 && dr1_4 != null && dr1_4.Any())
                {
                    rate = dr1_4[0]["rate4"].ToDecimalIfNull(0);
                    MatchedUnit = true;
                }

                // The name matched a unit that none of the product's slots hold, so the default
                // result is returned.
                if (rate == -1)
                {
                    return result;
                }

                result.unit = dr[0]["unitName"].ToString();
                result.unitId = unit_id;
                result.Rate = rate;

                result.ext1 = dr[0]["RetailPrice"].ToString().ToDecimalIfNull(0);
                result.ext2 = dr[0]["BarCode"].ToString();

                return result;
            }

            // maxUnit named no unit, so the base unit is used with rate 1 and MatchedUnit is not
            // set.
            dr = dt.Select(" unittype=1 ");
            if (dr != null && dr.Length > 0)
            {
                result.unit = dr[0]["unitName"].ToString();
                result.unitId = dr[0]["unit_id"].ToString();
                result.Rate = 1;

                result.ext1 = dr[0]["RetailPrice"].ToString().ToDecimalIfNull(0);
                result.ext2 = dr[0]["BarCode"].ToString();

                return result;
            }

            return result;
        }

        /// <summary>
        /// 正算的方式：采购单价【不含税价】*（数量-赠品）*（1+税点）
        /// </summary>
        public void PositiveCalc()
        {
            // With tax 0 the untaxed amounts set by the constructor remain the taxed ones;
            // otherwise tax 13 on disMoney 100 gives TaxedMoney 113 and TaxMoney 13, and
            // MTaxedPrice is left unchanged.
            if (tax == 0)
            {
                return;
            }
            //采购单价【含税价】=采购单价【不含税价】*（数量-赠品）*（1+税点）
            this.TaxedPrice = this.disPrice + this.disPrice * (this.tax / 100);

            //采购金额【含税价】=采购金额【不含税价】*（数量-赠品）*（1+税点）
            this.TaxedMoney = this.disMoney + this.disMoney * (this.tax / 100);

            //税额 = 采购金额 * 税率
            this.TaxMoney = this.disMoney * (this.tax / 100);

            this.checkAmount();
        }

        /// <summary>
        /// 反算的方式：采购金额【含税价】/（1+税点）*数量=不含税金额 
        /// 9.5/1.13*(5-1)
        /// </summary>
        public void CounterCalc()
        {
            // With tax 0 the amounts are left as the constructor set them.
            if (tax == 0)
            {
                return;
            }

            // tax is a percentage, so 13 becomes 0.13.
            decimal taxrate = tax / 100;

            //反算的方式：采购金额【含税价】/（1+税点）
            this.TaxedPrice = this.disPrice;

            //反算的方式：采购金额【含税价】/（1+税点）  *数量

            this.disMoney = this.TaxedMoney / (1 + taxrate);

            // TaxedMoney 113 at 0.13 gives disMoney 100 and TaxMoney 13; with qty and MQty both 4,
            // disPrice and MdisPrice become 25, while TaxedPrice keeps the incoming price, now
            // read as tax-inclusive.
            this.disMoney = this.disMoney.ToKeepDecimalPlaces(2);
            //税额 = 采购金额 - 采购金额不含税
            this.TaxMoney = this.TaxedMoney - this.disMoney;

            // A qty or MQty of 0 makes these decimal divisions throw.
            this.disPrice = this.disMoney / this.qty;
            this.disPrice = this.disPrice.ToKeepDecimalPlaces(6);

            this.MdisPrice = this.disMoney / this.MQty;
            this.MdisPrice = this.MdisPrice.ToKeepDecimalPlaces(6);

            this.checkAmount();
            // Price, MPrice and Money are overwritten with the net values, so after this call they
            // no longer hold the line's original prices.
            this.Price = disPrice;
            this.MPrice = MdisPrice;

            this.Money = disMoney;
        }
        protected void checkAmount()
        {

        }
    }
}
