/*
 * Builds the unit price, amount, discount and tax figures for a Kingdee KIS order line from an
 * order detail, a line tax rate and the shop config. The constructor seeds the inherited fields,
 * lets the base class's PositiveCalc or CounterCalc fill the taxed values according to
 * OrderTaxType, then swaps in the list price and the total and rounds.
 */
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeKIS
{
    public class KDKISOrderTaxHelper : OrderTaxHelper
    {
        public KDKISOrderTaxHelper(OrderDetailResult item, decimal _tax, RaldalinConfig cfg)
        {
            var type = cfg.OrderTaxType;
            qty = item.qty.ToDecimalIfNull(0M);
            if (_tax > 0) { tax = _tax; }
            var configItem = cfg.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.OrderTaxInclude.ToString());
            // isUseTax is true only when the OrderTaxInclude entry exists and its value does not
            // read as true, so a missing entry takes the second branch.
            var isUseTax = configItem != null && !configItem.KeyValue.ToBoolean(false);
            if (isUseTax)
            {
                Money = item.payables.ToDecimalIfNull(0);
                Price = Money / qty;
            }
            else
            {
                Money = item.payables.ToDecimalIfNull(0);
                Price = Money / qty;
                disAmount = item.couponFaceValue.ToDecimalIfNull(0) + item.pmtFee.ToDecimalIfNull(0);
                if (disAmount > 0)
                {
                    // The discount percent is the paid unit price over the list price, with a zero
                    // list price treated as 1; for example, payables 90, qty 1 and price 100 give
                    // 0.9, which then becomes 90.
                    disCount = Price / (item.price.ToDecimalIfNull(0) == 0 ? 1 : item.price.ToDecimalIfNull(0));
                    disCount = disCount * 100;   //功能相当于将点移动小数点后面的2为  一般情况下Price小于price disCount
                }
            }
            disPrice = Price;
            disMoney = Money;
            #region 是否计算总额（一般在老版本中不会用到；非不含税的）先判断
            TaxMoney = decimal.Zero;
            TaxedPrice = Price;
            TaxedMoney = Money;
            switch (type)
            {
                case 1: { PositiveCalc(); };
                    break;
                case 2: { CounterCalc(); };
                    break;
                default: tax = decimal.Zero;//这两种情况不计算总额处理
                    break;
            }
            #endregion 
            // This runs after the tax calculation, so disPrice and disMoney keep the
            // payables-based values while Price and Money become the list price and the order
            // total.
            if (!isUseTax)
            {
                Money = item.total.ToDecimalIfNull(0);
                Price = item.price.ToDecimalIfNull(0);
            }
            disPrice = isUseTax ? Price : disPrice;
            disMoney = Math.Round(disMoney, 2);
            Money = Math.Round(Money, 2);
            TaxMoney = Math.Round(TaxMoney, 2);
            // No discount reads as 100 percent.
            if (disAmount == 0)
                disCount = 100;
        }
    }
}
