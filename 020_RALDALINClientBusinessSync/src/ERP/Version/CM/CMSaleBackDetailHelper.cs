/*
 * Builds one ERP detail line for a returned item of an online sales return. It finds the product
 * mapping by SKU, copies the configured type ids, resolves the return unit and fills in
 * quantities, prices and amounts. checkAmount then rederives unit prices from the totals and
 * reconciles the tax amounts. PositiveCalc adds tax on top of the discounted price once a caller
 * has set a tax rate.
 */
using System;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Business.Sync.CustomEx;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM
{
    public class CMSaleBackDetailHelper
    {
        public CMSaleBackDetailHelper(RaldalinConfig cfg, RaldalinConfigErp erpcfg, returnedItemsResult item, PtypeQuery ptypeInfos)
        {
            // The mapping is found by comparing EcShopSkuID as text with the item's skuId; a
            // missing mapping or an empty ERPType stops the line with a BusinessException.
            var ptype = ptypeInfos.ptype.ToEntitiyList<RaldalinProductRelations>().Find(x => x.EcShopSkuID.ToString() == item.skuId);
            if (ptype == null || string.IsNullOrEmpty(ptype.ERPType))
            {
                throw new BusinessException("商品：【" + item.skuName + "】未设置商品对应关系");
            }
            this.ptypeid = ptype.ERPType;
            this.ptypeInfo = ptype;
            this.DtypeId = erpcfg.DTypeId;
            this.Ktypeid = erpcfg.KTypeId;
            this.BtypeId = erpcfg.BTypeId;
            this.EtypeId = erpcfg.ETypeId;
            // A zero returned price marks the line with DetailSign 1; otherwise it is 0.
            this.DetailSign = item.returnedPrice.ToDecimal() == 0 ? 1 : 0;

            // This is reset before GetUnitID, which sets it to true when a unit name or rate
            // matches.
            this.isMatchUnit = false;
            this.unitId = GetUnitID(cfg, ptype, item.returnedMaxUnit, item.returnedUnitRate.ToDecimalIfNull());
            this.comment = "";
            this.qty = item.returnedQty.ToDecimalIfNull();
            this.MQty = item.returnedMaxQty.ToDecimalIfNull();
            if (this.isMatchUnit)
            {
                this.MPrice = item.returnedMaxPrice.ToDecimalIfNull();
                this.MdisPrice = this.MPrice;
                this.MTaxedPrice = this.MPrice;
                // Big-unit figures are converted to base units: 2 boxes at 120 with a unitRate of
                // 12 give qty 24 and Price 10.
                qty = MQty * unitRate;
                Price =  MPrice / unitRate;
                disPrice = Price;
                TaxedPrice = Price;
            }
            else
            {
                // Without a unit match, the base quantity and price fill both the base fields and
                // the M fields.
                this.Price = (item.returnedPrice).ToDecimalIfNull();
                this.disPrice = Price;
                this.TaxedPrice = Price;
                this.MPrice = Price;
                this.MdisPrice = Price;
                this.MTaxedPrice = Price;
                this.MQty = qty;
            }
            // Returns carry no discount or tax here: the discount rate is 1, the discounted and
            // taxed totals equal Money, and the tax money is 0.
            this.Money = (item.returnedTotal).ToDecimalIfNull();
            this.disCount = 1;
            this.disMoney = Money;
            this.TaxMoney = 0;
            this.TaxedMoney = Money;
            // Prices are rederived from the totals so that price times quantity matches each
            // total.
            checkAmount();
        }

        /// <summary>
        /// 返回单位
        /// </summary>
        public int GetUnitID(RaldalinConfig cfg, RaldalinProductRelations ptype, string MaxUnitName, decimal rate)
        {
            // Unit matching applies only when the config enables it; otherwise base unit 1 is used
            // and unitRate is left as it was.
            if (OrderImportUtil.isMatchUnit(cfg))
            {
                return GetUnitID(ptype, MaxUnitName, rate);
            }
            return 1;
        }

        /// <summary>
        /// Checks run in this order: name and rate on the second big unit, then on the first; name
        /// alone on the second, the first, then the base unit; rate alone on the second, then the
        /// first. The result is 1 for base, 2 for the first big unit and 3 for the second. For
        /// example, box at 12 and case at 48 with an incoming carton at 48 match by rate only,
        /// returning 3 with unitRate 48.
        /// </summary>
        public int GetUnitID(RaldalinProductRelations ptype, string MaxUnitName, decimal rate)
        {
            unitRate = 1m;
            // An empty unit name keeps the base unit and leaves isMatchUnit unchanged.
            if (string.IsNullOrEmpty(MaxUnitName))
            {
                return 1; //基本单位
            }
            if (ptype.bigUnit2 == MaxUnitName.Trim() && ptype.UnitRate2.ToDecimalIfNull() == rate)
            {
                this.unitRate = ptype.UnitRate2;
                this.isMatchUnit = true;
                return 3; //辅助单位
            }
            if (ptype.bigUnit1 == MaxUnitName.Trim() && ptype.UnitRate1.ToDecimalIfNull() == rate)
            {
                this.unitRate = ptype.UnitRate1;
                this.isMatchUnit = true;
                return 2; //辅助单位
            }

            if (ptype.bigUnit2 == MaxUnitName.Trim())
            {
                this.unitRate = ptype.UnitRate2;
                this.isMatchUnit = true;
                return 3; //辅助单位
            }
            if (ptype.bigUnit1 == MaxUnitName.Trim())
            {
                this.unitRate = ptype.UnitRate1;
                this.isMatchUnit = true;
                return 2; //辅助单位
            }
            if (ptype.unit == MaxUnitName.Trim())
            {
                this.unitRate = 1;
                this.isMatchUnit = true;
                return 1; //基本单位
            }

            if (!string.IsNullOrWhiteSpace(ptype.bigUnit2) && ptype.UnitRate2.ToDecimalIfNull() == rate)
            {
                unitRate = ptype.UnitRate2;
                isMatchUnit = true;
                return 3; //辅助单位
            }

            if (!string.IsNullOrWhiteSpace(ptype.bigUnit1) && ptype.UnitRate1.ToDecimalIfNull() == rate)
            {
                unitRate = ptype.UnitRate1;
                isMatchUnit = true;
                return 2; //辅助单位
            }
            return 1;
        }
         
        /// <summary>
        /// 计算正价
        /// </summary>
        public void PositiveCalc()
        {
            //在税的情况下，计算正价（计算公式：去税价 + 去税价*税）
            if (tax == 0)
            {
                return;
            }
            // Tax is a percentage: disPrice 10 and disMoney 100 at a tax of 13 give TaxedPrice
            // 11.3, TaxedMoney 113 and TaxMoney 13.
            TaxedPrice = disPrice + disPrice * (tax / 100);
            TaxedMoney = disMoney + disMoney * (tax / 100);
            TaxMoney = disMoney * (tax / 100);

            checkAmount();
        }

        /// <summary>
        /// Each price is recomputed from its total when price times qty differs, then rounded to 6
        /// decimals. For example, Money 10, qty 3 and Price 3.33 give 9.99, so Price becomes
        /// 3.333333.
        /// </summary>
        protected void checkAmount()
        {
            decimal newMoney = Price * qty;

            if (Money != newMoney)
            {//数量不能为0【否则该公式无法求算，会报错】
                Price = Money / qty;
                Price = Price.ToKeepDecimalPlaces(6);//ERP采购修改中基本单元价格限制是小于等于6位小数
            }
            newMoney = disPrice * qty;
            if (disMoney != newMoney)
            {//数量不能为0【否则该公式无法求算，会报错】
                disPrice = disMoney / qty;
                disPrice = disPrice.ToKeepDecimalPlaces(6);//ERP采购修改中基本单元价格限制是小于等于6位小数
            }
            newMoney = TaxedPrice * qty;
            if (TaxedMoney != newMoney)
            {//数量不能为0【否则该公式无法求算，会报错】
                TaxedPrice = TaxedMoney / qty;
                TaxedPrice = TaxedPrice.ToKeepDecimalPlaces(6);//ERP采购修改中基本单元价格限制是小于等于6位小数
            }
            //当设置税率为0
            if (tax == 0)
            {
                // With no tax, the taxed figures mirror the discounted ones.
                TaxedMoney = disMoney;
                TaxedPrice = disPrice;
            }
            else
            {
                // A taxed total below the discounted total resets tax to 0 and raises TaxedMoney
                // to disMoney, so TaxMoney then becomes 0.
                if (TaxedMoney < disMoney)
                {
                    tax = 0;
                    TaxedMoney = disMoney;
                }

                // In this branch TaxMoney is kept equal to the taxed total minus the discounted
                // total.
                newMoney = TaxedMoney - disMoney;
                if (TaxMoney != newMoney)
                {
                    TaxMoney = newMoney;
                }
            }
        }

        /// <summary>
        /// 商品ID
        /// </summary>
        public string ptypeid { get; set; }

        public RaldalinProductRelations ptypeInfo { get; set; }

        /// <summary>
        /// 退换货仓库
        /// </summary>
        public string Ktypeid { get; set; }
        /// <summary>
        /// 客户ID
        /// </summary>
        public string BtypeId { get; set; }
        /// <summary>
        /// 客服员ID
        /// </summary>
        public string EtypeId { get; set; }
        public string DtypeId { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public decimal qty { get; set; }
        /// <summary>
        /// 辅助单位数量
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
        /// Base units per chosen unit, set by GetUnitID; it is 1 for the base unit.
        /// </summary>
        public decimal unitRate { get; set; }
        /// <summary>
        /// 辅助单位单价
        /// </summary>
        public decimal MPrice { get; set; }

        public decimal Money { get; set; }
        public decimal MMoney { get; set; }

        public decimal disMoney { get; set; }
        public decimal MdisMoney { get; set; }
        /// <summary>
        /// 折扣
        /// </summary>
        public decimal disCount { get; set; }
        /// <summary>
        /// 折扣金额
        /// </summary>
        public decimal disAmount { get; set; }
        /// <summary>
        /// 单价
        /// </summary>
        public decimal disPrice { get; set; }
        /// <summary>
        /// 辅助单位折扣单价
        /// </summary>
        public decimal MdisPrice { get; set; }
        /// <summary>
        /// 税金
        /// </summary>
        public decimal TaxMoney { get; set; }
        public decimal TaxedPrice { get; set; }
        public decimal MTaxedPrice { get; set; }
        public decimal TaxedMoney { get; set; }
        /// <summary>
        /// True when GetUnitID matched the incoming unit; it switches the constructor to big-unit
        /// pricing.
        /// </summary>
        public bool isMatchUnit { get; set; }

        /// <summary>
        /// 备注
        /// </summary> 
        public string comment { get; set; }
        /// <summary>
        /// 1 when the returned price was zero, otherwise 0.
        /// </summary>
        public int DetailSign { get; set; }
    }
}
