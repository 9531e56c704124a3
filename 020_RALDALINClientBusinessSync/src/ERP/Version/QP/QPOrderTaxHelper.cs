/*
 * Computes one order line's quantities, unit prices, discounted amounts and tax for a QP bill,
 * using the order detail, the matched ERP product and the shop config. The constructor first
 * chooses base-unit or larger-unit pricing. It then applies the optional coupon and promotion
 * discount and sets TaxedMoney to the discounted amount. Last, it runs PositiveCalc or CounterCalc
 * according to OrderTaxType. Both calculations read and overwrite fields the constructor fills, so
 * they depend on running after it.
 */
using System;

using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QP
{
    /// <summary>
    /// 计算QP单身里面金额用的helper
    /// </summary>
    public class QPOrderTaxHelper
    {
        public QPOrderTaxHelper()
        {

        }
        /// <summary>
        /// Calculates a line's quantity, prices, discount and tax. A null erpPtype leaves the unit
        /// fields at their defaults.
        /// </summary>
        public QPOrderTaxHelper(OrderDetailResult item, PtypeInfo erpPtype, RaldalinConfig cfg)
            {
                var erpPtypeID = erpPtype?.PtypeID;
                this.baseUnitId = erpPtype?.Unit1;
                this.MUnitID = erpPtype?.Unit2;
                // Without a product, unitRate is 0 and both unit IDs are null.
                this.unitRate = erpPtype?.UnitRate ?? 0;


                int orderTaxType = cfg.OrderTaxType;
                // Only a positive product tax rate is taken. Otherwise tax stays 0, and both tax
                // calculations return at once.
                if (erpPtype != null && erpPtype.tax > 0) {
                    tax = erpPtype.tax;
                }

                string remark = item.buyerMemo;
                // Each discount appends to the buyer memo its per-unit value and that value times
                // qty. For example, a coupon of 2 on qty 3 adds 2 and 6.
                if (item.couponFaceValue.ToDecimalIfNull() > 0)
                {
                    var fee = item.couponFaceValue.ToDecimalIfNull() * item.qty.ToDecimalIfNull();
                    remark += string.Format(" 抵扣:{0}(单品),{1}(合计)", item.couponFaceValue.ToFormattedDecimal(), fee.ToFormattedDecimal());
                }
                if (item.pmtFee.ToDecimalIfNull() > 0)
                {
                    var fee = item.pmtFee.ToDecimalIfNull() * item.qty.ToDecimalIfNull();
                    remark += string.Format(" 优惠:{0}(单品),{1}(合计)", item.pmtFee.ToFormattedDecimal(), fee.ToFormattedDecimal());
                }
                this.remark = remark;
                //默认使用的数量和价格
                this.qty = item.qty.ToDecimalIfNull();
                this.nUnitID = 0;
                this.nUnitRate = 0;
                this.nQty = 0;
                //匹配单位并且有最大值
                if (OrderImportUtil.isMatchUnit(cfg)
                    && !string.IsNullOrEmpty(item.maxPrice)
                    && item.maxUnitRate.ToDecimalIfNull() == this.unitRate
                    && item.maxUnit.ToStringIfNull() == this.MUnitID.ToStringIfNull())
                {

                    this.MPrice = item.maxPrice.ToDecimalIfNull();
                    this.MdisPrice = this.MPrice;
                    this.MTaxedPrice = this.MPrice;
                    // Base figures are derived from the larger unit: maxPrice 24 with unitRate 12
                    // gives Price 2, and maxQty 3 gives qty 36.
                    this.Price = this.MPrice / this.unitRate;
                    this.disPrice = this.Price;
                    this.TaxedPrice = this.Price;

                    this.Money = item.total.ToDecimalIfNull();
                    this.disMoney = this.Money;
                    this.TaxedMoney = this.Money;

                    this.MQty = item.maxQty.ToDecimalIfNull();
                    this.qty = this.MQty * unitRate;
                    if (item.maxMktPrice.ToDecimalIfNull() == 0) { 
                        var mktPrice= item.mktPrice.ToDecimalIfNull()* item.maxUnitRate.ToDecimalIfNull();
                    }
                }
                else {
                    // Otherwise the base and larger-unit prices both equal the item price, and
                    // MQty equals qty.
                    this.Price = item.price.ToDecimalIfNull(); ;
                    this.disPrice = this.Price;
                    this.TaxedPrice = this.disPrice;
                
                    this.MPrice = this.Price;
                    this.MdisPrice = this.Price;
                    this.MTaxedPrice = this.Price;


                    this.Money = item.total.ToDecimalIfNull(); ;

                    this.MQty =  item.qty.ToDecimalIfNull();;
                    this.disMoney = item.total.ToDecimalIfNull();
                    var mktPrice= item.mktPrice.ToDecimalIfNull(); ;
                }
                this.disCount = 1;
                if(OrderImportUtil.isCalculationDiscount(cfg)){
                // Discounted money is the line total minus per-unit coupon and promotion times
                // qty, capped at payables when any discount exists. For example, total 100, coupon
                // 2, promotion 3 and qty 4 give 80; payables of 78 caps that at 78, so disPrice is
                // 19.5.
                this.disMoney = item.total.ToDecimalIfNull() - (item.couponFaceValue.ToDecimalIfNull()+item.pmtFee.ToDecimalIfNull()) * item.qty.ToDecimalIfNull();
                if ((item.couponFaceValue.ToDecimalIfNull()+item.pmtFee.ToDecimalIfNull())>0 && this.disMoney > item.payables.ToDecimalIfNull()) {
                    this.disMoney = item.payables.ToDecimalIfNull();
                }
                // qty and MQty must be non-zero here, because decimal division by zero throws.
                this.disPrice = this.disMoney / this.qty;
                this.MdisPrice = this.disMoney / this.MQty;
                // With Price 25, a disPrice of 19.5 gives disCount 0.78; a zero Price leaves
                // disCount at 1.
                this.disCount = this.Price != 0 ? this.disPrice / this.Price : 1;


                this.TaxedMoney =this.disMoney;
                this.TaxedPrice = this.disPrice;
                this.MTaxedPrice = this.MdisPrice;

                }
               
                // Every path starts TaxedMoney at the discounted amount. CounterCalc treats it as
                // tax-inclusive, while PositiveCalc replaces it.
                this.TaxedMoney = this.disMoney;


                // Type 1 adds tax on top and type 2 extracts tax already included. Type 0 or any
                // other value sets tax to 0, so the taxed figures stay equal to the discounted
                // ones.
                switch (orderTaxType)
                {
                    case 1:
                        {
                            this.PositiveCalc();
                            break;
                        }
                    case 2:
                        {
                            this.CounterCalc();
                            break;
                        }
                    case 0:
                    default:
                        {
                            tax = 0;
                            break;
                        }
                }
            }
            /// <summary>
            /// Adds tax to the discounted figures: disMoney 100 at tax 13 gives TaxedMoney 113 and
            /// TaxMoney 13.
            /// </summary>
            public void PositiveCalc()
            {
                // 含税单价=不含税单价+不含税单价*(税率/100)
                // 含税金额=不含税金额+不含税金额*(税率/100)
                // 税额=不含税金额*(税率/100)
                if (tax == 0)
                {
                    return;
                }
                this.TaxedPrice = this.disPrice + (this.disPrice * (tax / 100));
                this.TaxedMoney = this.disMoney + (this.disMoney * (tax / 100));
                this.TaxMoney = (this.disMoney) * (tax / 100);
            }

            /// <summary>
            /// Splits a tax-inclusive TaxedMoney: 113 at tax 13 gives disMoney 100 and TaxMoney 13.
            /// disPrice then becomes 100 divided by qty, and Price and Money are overwritten with
            /// these net values.
            /// </summary>
            public void CounterCalc()
            {
                // 含税单价=不含税单价(不变)
                // 不含税金额=不含税金额+不含税金额*(税率/100)
                // 不含税单价=不含税金额/数量
                // 税额=含税金额-不含税金额
                if (tax == 0)
                {
                    return;
                }
                decimal taxRate = tax / 100;
                this.TaxedPrice = this.disPrice;
                this.disMoney = this.TaxedMoney / (1 + taxRate);
                this.TaxMoney = this.TaxedMoney - this.disMoney;
                this.disPrice = this.disMoney / this.qty;
                this.Price = this.disPrice;
                this.Money = this.disMoney;
            }
            /// <summary>
            /// Quantity in base units; after unit matching it is MQty times unitRate.
            /// </summary>
            public decimal qty { get; set; }
            public string baseUnitId { get; set; }
            public string MUnitID { get; set; }
            public decimal unitRate { get; set; }
            public decimal MQty { get; set; }

            /// <summary>
            /// Tax rate as a percentage, so 13 means 13%; both calculations divide it by 100.
            /// </summary>
            public decimal tax { get; set; }
            public decimal Price { get; set; }
            public decimal MPrice { get; set; }
            public decimal Money { get; set; }
            public decimal MMoney { get; set; }

            public decimal disMoney { get; set; }
            public decimal MdisMoney { get; set; }
            public decimal disCount { get; set; }
            public decimal disAmount { get; set; }
            public decimal disPrice { get; set; }
            public decimal MdisPrice { get; set; }

            public decimal TaxMoney { get; set; }
            public decimal TaxedPrice { get; set; }
            public decimal MTaxedPrice { get; set; }
            public decimal TaxedMoney { get; set; }

            /// <summary>
            /// The data constructor always resets the n-unit fields to 0.
            /// </summary>
            public int nUnitID { get; set; }
            public decimal nQty { get; set; }
            public decimal nUnitRate { get; set; }
            public string remark { get; set; }
    }
}
