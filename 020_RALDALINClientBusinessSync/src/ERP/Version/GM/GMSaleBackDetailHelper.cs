/*
 * Turns one returned item of a shop order into an ERP detail line with base-unit and main-unit
 * quantities, prices and money. The constructor maps the item's SKU to a product relation and
 * chooses the unit with GetUnitID, which also sets isMatchUnit and unitRate for the constructor to
 * read next. It then fills prices from either the main-unit or the base-unit figures and finishes
 * with checkAmount to make the prices agree with the totals. PositiveCalc can later add tax from
 * the tax percentage and reconciles the figures again through checkAmount.
 */
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryResult;
using System;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.SDK.FxS3;
using RALDALIN.SDK.JalveVan;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM
{
    public class GMSaleBackDetailHelper
    {

        /// <summary>
        /// 退货商品明细
        /// </summary>
        /// <param name="ptypeInfos"></param>
        public GMSaleBackDetailHelper(RaldalinConfig cfg, RaldalinConfigErp erpcfg, returnedItemsResult item, PtypeQuery ptypeInfos)
        {
            // The SKU match compares EcShopSkuID as text with item.skuId, and the first match
            // wins.
            var prodRelat = ptypeInfos.ptype.ToEntitiyList<RaldalinProductRelations>().Find((RaldalinProductRelations x) => x.EcShopSkuID.ToString() == item.skuId);
            // A missing relation or an empty ERP product ID stops the line with a
            // BusinessException carrying code -1.
            if (prodRelat == null || string.IsNullOrEmpty(prodRelat.ERPType))
            {
                throw new CustomEx.BusinessException("商品：【" + item.skuName + "】未设置商品对应关系", -1);
            }
            this.ptypeid = prodRelat.ERPType;
            this.ptypeInfo = prodRelat;
            this.DtypeId = erpcfg.DTypeId;
            this.Ktypeid = erpcfg.KTypeId;
            this.BtypeId = erpcfg.BTypeId;
            this.EtypeId = erpcfg.ETypeId;
            // A zero returned price marks the line as a gift (1); any other price gives 0.
            this.DetailSign = (item.returnedPrice.ToDecimal(0) == 0 ? 1 : 0);//1赠品
            // Must be reset before GetUnitID, which turns it on when a unit matches; the branch
            // below depends on it.
            this.isMatchUnit = false;
            this.unitId = GetUnitID(cfg, prodRelat, item.returnedMaxUnit, item.returnedUnitRate.ToDecimalIfNull(0));
            string comment = "";
            this.comment = comment;
            this.qty = item.returnedQty.ToDecimalIfNull(0);
            this.MQty = item.returnedMaxQty.ToDecimalIfNull(0);
            // With a matched unit, the shop's main-unit figures drive the line; e.g. MQty 2,
            // unitRate 12 and MPrice 24 give qty 24 and Price 2.
            if (this.isMatchUnit)
            {
                MPrice = item.returnedMaxPrice.ToDecimalIfNull(0);
                MdisPrice = MPrice;
                MTaxedPrice = MPrice;

                qty = MQty * unitRate;
                Price = MPrice / unitRate;
                disPrice = Price;
                TaxedPrice = Price;
            }
            else
            {
                // Otherwise the base-unit figures are used, and the main-unit fields simply mirror
                // them.
                Price = item.returnedPrice.ToDecimalIfNull(0);
                disPrice = Price;
                TaxedPrice = Price;

                MPrice = Price;
                MdisPrice = Price;
                MTaxedPrice = Price;
                MQty = qty;
            }
            // Money comes from the shop total with no discount and no tax, so disMoney and
            // TaxedMoney equal it.
            Money = item.returnedTotal.ToDecimalIfNull(0);
            disCount = 1;
            disMoney = Money;
            TaxMoney = 0;
            TaxedMoney = Money;

            // Recomputes the unit prices from these totals wherever price times qty does not
            // match.
            checkAmount();
        }


        /// <summary>
        /// 获取ERP单位id
        /// </summary>
        /// <param name="MaxUnitName"></param>
        /// <returns></returns>
        public int GetUnitID(RaldalinConfig cfg, RaldalinProductRelations ptype, string MaxUnitName, decimal rate)
        {
            // Unit matching runs only when OrderImportUtil.isMatchUnit allows it for this config;
            // otherwise base unit 1 is returned and unitRate and isMatchUnit are left untouched.
            if (OrderImportUtil.isMatchUnit(cfg))
            {
                return GetUnitID(ptype, MaxUnitName, rate);
            }
            return 1;
        }

        /// <summary>
        /// Returns 3 for bigUnit2, 2 for bigUnit1 and 1 for the base unit, setting unitRate to that
        /// unit's rate. Tiers are tried in this order: trimmed name plus rate, name only, base unit
        /// name, then rate only among named larger units; within each tier bigUnit2 beats bigUnit1.
        /// E.g. bigUnit1 box with rate 12 and input ' box ' with rate 12 gives 2 and unitRate 12.
        /// </summary>
        public int GetUnitID(RaldalinProductRelations ptype, string MaxUnitName, decimal rate)
        {
            unitRate = 1;
            if (MaxUnitName == string.Empty || MaxUnitName == null)
            {
                return 1;
            }
            if (ptype.bigUnit2 == MaxUnitName.Trim() && ptype.UnitRate2.ToDecimalIfNull(0) == rate)
            {
                unitRate = ptype.UnitRate2;
                isMatchUnit = true;
                return 3;
            }
            if (ptype.bigUnit1 == MaxUnitName.Trim() && ptype.UnitRate1.ToDecimalIfNull(0) == rate)
            {
                unitRate = ptype.UnitRate1;
                isMatchUnit = true;
                return 2;
            }

            if (ptype.bigUnit2 == MaxUnitName.Trim())
            {
                unitRate = ptype.UnitRate2;
                isMatchUnit = true;
                return 3;
            }
            if (ptype.bigUnit1 == MaxUnitName.Trim())
            {
                unitRate = ptype.UnitRate1;
                isMatchUnit = true;
                return 2;
            }
            if (ptype.unit == MaxUnitName.Trim())
            {
                unitRate = 1;
                isMatchUnit = true;
                return 1;
            }

            if (!string.IsNullOrWhiteSpace(ptype.bigUnit2) && ptype.UnitRate2.ToDecimalIfNull(0) == rate)
            {
                unitRate = ptype.UnitRate2;
                isMatchUnit = true;
                return 3;
            }
            if (!string.IsNullOrWhiteSpace(ptype.bigUnit1) && ptype.UnitRate1.ToDecimalIfNull(0) == rate)
            {
                unitRate = ptype.UnitRate1;
                isMatchUnit = true;
                return 2;
            }

            // With no match, the base unit is returned with unitRate 1, and isMatchUnit keeps its
            // current value.
            return 1;
        }


        /// <summary>
        /// Applies tax as a percentage on top of the discounted figures: disPrice 10, disMoney 100
        /// and tax 13 give TaxedPrice 11.3, TaxedMoney 113 and TaxMoney 13.
        /// </summary>
        public void PositiveCalc() //正向计算     
        {
            if (tax == 0) return;
            TaxedPrice = disPrice + disPrice * (tax / 100);
            TaxedMoney = disMoney + disMoney * (tax / 100);
            TaxMoney = disMoney * (tax / 100);
            checkAmount();
        }
        /// <summary>
        /// Keeps each unit price consistent with its total: when price times qty differs, the price
        /// becomes total / qty kept to 6 decimal places, e.g. Money 10 and qty 3 give Price
        /// 3.333333.
        /// </summary>
        protected void checkAmount()
        {
            decimal Amount = Price * qty;
            if (Money != Amount)
            {
                Price = Money / qty;
                Price = Price.ToKeepDecimalPlaces(6, false);
            }
            Amount = disPrice * qty;
            if (disMoney != Amount)
            {
                disPrice = disMoney / qty;
                disPrice = disPrice.ToKeepDecimalPlaces(6, false);
            }
            Amount = TaxedPrice * qty;
            if (TaxedMoney != Amount)
            {
                TaxedPrice = TaxedMoney / qty;
                TaxedPrice = TaxedPrice.ToKeepDecimalPlaces(6, false);
            }

            // Without tax, the taxed figures must equal the discounted ones.
            if (tax == 0)
            {
                TaxedMoney = disMoney;
                TaxedPrice = disPrice;
                return;
            }
            // A taxed total below the discounted total is treated as no tax.
            if (TaxedMoney < disMoney)
            {
                tax = 0;
                TaxedMoney = disMoney;
            }
            // In the taxed path, TaxMoney ends as the difference between the taxed and discounted
            // totals.
            Amount = TaxedMoney - disMoney;
            if (TaxMoney != Amount)
            {
                TaxMoney = Amount;
            }
        }




        #region  属性/字段       


        public string ptypeid { get; set; }
        public RaldalinProductRelations ptypeInfo { get; set; }
        public string Ktypeid { get; set; }
        public String BtypeId { get; set; }
        public String EtypeId { get; set; }
        public String DtypeId { get; set; }
        public decimal qty { get; set; }//发货数量  基本单位
        public decimal MQty { get; set; }//主计量单位
        public int unitId { get; set; }//计量单位ID        
        /// <summary>
        /// Tax rate in percent, e.g. 13 for 13%; the constructor does not set it.
        /// </summary>
        public decimal tax { get; set; }
        public decimal Price { get; set; }
        /// <summary>
        /// Base units per one unit of unitId; set only by GetUnitID and used to convert main-unit
        /// quantity and price.
        /// </summary>
        public decimal unitRate { get; set; }

        public decimal MPrice { get; set; }

        public decimal Money { get; set; }
        public decimal MMoney { get; set; }
        public decimal disMoney { get; set; }
        public decimal MdisMoney { get; set; }
        public decimal disCount { get; set; } //优惠系数
        public decimal disAmount { get; set; } //优惠差额
        public decimal disPrice { get; set; }
        public decimal MdisPrice { get; set; }


        public decimal TaxMoney { get; set; }


        public decimal TaxedPrice { get; set; }
        public decimal MTaxedPrice { get; set; }

        public decimal TaxedMoney { get; set; }

        #endregion

        public bool isMatchUnit { get; set; }

        public string comment { get; set; }
        /// <summary>
        /// 赠品标记 0非赠品 1赠品 
        /// </summary>
        public int DetailSign { get; set; }

    }

}
