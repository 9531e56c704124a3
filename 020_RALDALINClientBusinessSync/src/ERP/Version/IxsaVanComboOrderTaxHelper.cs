/*
 * Works out the price, discount and tax figures for one component of a combo product. The
 * constructor scales the component by the parent line's quantity and copies the parent's tax rate
 * and discount. It then applies the discount and, when tax is above zero, runs CounterCalc to
 * split tax out of the discounted amount. Money amounts are rounded last. PositiveCalc is the
 * opposite calculation, adding tax on top, and the constructor does not call it.
 */
using System;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version
{
    public class IxsaVanComboOrderTaxHelper
    {
        public IxsaVanComboOrderTaxHelper(ComboPtypeInfo item, IxsaVanOrderTaxHelper taxInfo)
        {
            this.baseUnitId = item.Unit.ToString();
            this.unitRate = 1M;
            this.tax = taxInfo.tax;
            this.disCount = taxInfo.disCount;

            // Component totals are per parent unit, so both money and quantity are multiplied by
            // the parent qty. For example, 2 pieces at a total of 10 with a parent qty of 3 give
            // qty 6 and Money 30.
            this.Money = item.Total * taxInfo.qty;
            this.qty = item.Qty * taxInfo.qty;
            this.Price = item.Price;

            this.disPrice = this.Price;
            this.TaxedPrice = this.disPrice;

            // With unitRate fixed at 1, the M-prefixed quantity and prices equal the base ones.
            this.MQty = qty.ToDecimalIfNull(0M) / this.unitRate;
            this.MPrice = this.Price * this.unitRate;
            this.MdisPrice = this.MPrice;
            this.MTaxedPrice = this.MPrice;

            this.disMoney = this.Money;
            this.TaxedMoney = this.disMoney;
            // disCount is a multiplier, where 1 means no discount. The discounted unit prices
            // divide by qty and MQty, so a zero quantity with a discount throws.
            if (this.disCount != 1M)
            {
                this.disMoney = this.Money * this.disCount;
                this.disPrice = this.disMoney / this.qty;
                this.MdisPrice = this.disMoney / this.MQty;

                this.TaxedMoney = this.disMoney;
                this.TaxedPrice = this.disPrice;
                this.MTaxedPrice = this.MdisPrice;
            }
            #region 金额计算
            // The constructor treats the discounted amount as already including tax, so tax is
            // split out of it rather than added.
            if (this.tax > 0) //获取税率
            {
                //逆向计算（核心应用逻辑）
                CounterCalc();
            }
            // Rounding runs after the tax split and covers money fields only. Unit prices keep
            // full precision.
            MoneyKeep2Places(); //2位货币精度
            #endregion

        }

        /// <summary>
        /// 正向计算
        /// </summary>
        public void PositiveCalc()
        {
            // tax is a percentage. For example, disMoney 100 with tax 13 gives TaxedMoney 113 and
            // TaxMoney 13.
            if (this.tax == 0) return;
            //已优惠税后单价=已优惠不含税单价+已优惠不含税单价*tax/100
            this.TaxedPrice = this.disPrice + this.disPrice * (this.tax / 100);
            //已优惠税后金额=已优惠金额+已优惠金额*tax/100
            this.TaxedMoney = this.disMoney + this.disMoney * (this.tax / 100);
            //税额=已优惠金额*tax/100
            this.TaxMoney = this.disMoney * (this.tax / 100);

        }

        /// <summary>
        /// 逆向计算
        /// </summary>
        public void CounterCalc()
        {
            if (this.tax == 0) return;

            // For example, TaxedMoney 113, tax 13 and qty 2 give disMoney 100, TaxMoney 13 and
            // disPrice 50. TaxedPrice keeps the earlier disPrice of 56.5 because it is assigned
            // before disPrice is recomputed.
            decimal taxRate = this.tax / 100;
            //逆向计算后，相关单价
            this.TaxedPrice = this.disPrice;//税后
                                         //逆向计算后，相关金额
            this.disMoney = this.TaxedMoney / (1 + taxRate);

            //计算后剩余部分
            this.TaxMoney = this.TaxedMoney - this.disMoney;
            //逆向计算后，相关单价
            this.disPrice = this.disMoney / this.qty;
            this.MdisPrice = this.disMoney / this.MQty;

            //赋值给返回值参数
            this.Price = this.disPrice;
            // The net, tax-exclusive figures overwrite Price, MPrice and Money, so after this call
            // those fields no longer hold the pre-tax-split values.
            this.MPrice = this.MdisPrice;
            this.Money = this.disMoney;
        }

        /// <summary>
        /// 保留2位小数，四舍五入
        /// </summary>
        private void MoneyKeep2Places()
        {
            this.Money = this.Money.ToKeepDecimalPlaces(2);
            this.MMoney = this.MMoney.ToKeepDecimalPlaces(2);
            this.disMoney = this.disMoney.ToKeepDecimalPlaces(2);
            this.MdisMoney = this.MdisMoney.ToKeepDecimalPlaces(2);
            this.TaxedMoney = this.TaxedMoney.ToKeepDecimalPlaces(2);
            this.TaxMoney = this.TaxMoney.ToKeepDecimalPlaces(2);
        }

        public string baseUnitId { get; set; }
        public decimal unitRate { get; set; } = 1M;
        public decimal qty { get; set; }

        public string MUnitID { get; set; }
        public decimal MUnitRate { get; set; } = 1M;
        public decimal MQty { get; set; }

        /// <summary>
        /// Tax rate as a percentage, so 13 means 13%.
        /// </summary>
        public decimal tax { get; set; }

        public decimal Price { get; set; }
        public decimal MPrice { get; set; }
        public decimal Money { get; set; }
        public decimal MMoney { get; set; }

        public decimal disCount { get; set; } = 1M;
        public decimal disMoney { get; set; }
        public decimal MdisMoney { get; set; }
        public decimal disAmount { get; set; }
        public decimal disPrice { get; set; }
        public decimal MdisPrice { get; set; }

        public decimal TaxMoney { get; set; }
        public decimal TaxedPrice { get; set; }
        public decimal MTaxedPrice { get; set; }
        public decimal TaxedMoney { get; set; }

        public int nUnitID { get; set; }
        public decimal nQty { get; set; }
        public decimal nUnitRate { get; set; }

        public decimal NSalePrice { get; set; }
        public decimal NSaleTotal { get; set; }
        public decimal SaleTotal { get; set; }
        public decimal NDiscountPrice { get; set; }
        public decimal NTotal { get; set; }
        public decimal NTaxPrice { get; set; }
        public decimal NTaxTotal { get; set; }
        public decimal NTaxMoney { get; set; }
        public decimal CurMSalePrice { get; set; }
        public decimal CurMDiscountPrice { get; set; }
        public decimal CurMTaxPrice { get; set; }
        public string remark { get; set; }
        public bool isMatchedUnit { get; set; }
    }
}
