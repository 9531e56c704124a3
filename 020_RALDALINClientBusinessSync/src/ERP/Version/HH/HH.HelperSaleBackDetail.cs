/*
 * Builds one sale-return detail line from a returned item. It finds the ERP product by the item's
 * SKU, picks a unit for it, and then fills quantities, prices, amounts and a comment. GetPtypeUnit
 * sets MatchedUnit as it runs, and the constructor then uses that flag to decide the price source.
 * When a unit matched, prices come from the larger-unit price divided by the unit rate; otherwise
 * they come straight from the item. The config-driven GetPtypeUnit overload either delegates to
 * name/rate matching or returns a default unit that carries the base unit's retail price and
 * barcode.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.Base;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.QueryResult;
using System;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH
{
    public class HHSaleBackDetailHelper : HHOrderDetailHelper
    {
        public HHSaleBackDetailHelper(RaldalinConfig cfg, RaldalinConfigErp erpcfg, returnedItemsResult item, PtypeQuery ptypeInfos)
        {
            // The product row is chosen by EcShopSkuID equal to the item's skuId; if several rows
            // match, the first one is used.
            var tmp = ptypeInfos.ptype.FilterDataTable("EcShopSkuID='" + item.skuId + "'");
            ptypeId = tmp == null || tmp.Rows.Count == 0 ? "" : tmp.Rows[0]["ptypeid"].ToString();
            // An empty id, "-1" or "-2" all count as an unmapped product and stop the build with a
            // BusinessException. As a result, the row read just below is always present.
            if (string.IsNullOrEmpty(ptypeId) || ptypeId == "-1" || ptypeId == "-2")
            {
                throw new BusinessException("商品：【" + item.skuName + "】未设置商品对应关系", -1);
            }
            PjobManCode = tmp.Rows[0]["PjobManCode"].ToString();
            // nPstatus becomes 1 for a zero returned price and 0 otherwise.
            nPstatus = item.returnedPrice.ToDecimal(decimal.Zero) == 0 ? 1 : 0;

            //商品单位
            var dtMunit = ptypeInfos.ptypeUnits.FilterDataTable("ptypeid='" + ptypeId + "'");
            // This call has to come before the MatchedUnit check further down, because it is the
            // step that sets that flag.
            var unitInfo = GetPtypeUnit(cfg, dtMunit, ptypeId, item);

            qty = item.returnedQty.ToDecimalIfNull(decimal.Zero);
            // MQty falls back to the base quantity when returnedMaxQty is missing.
            MQty = item.returnedMaxQty.ToDecimalIfNull(qty);
            unitRate = unitInfo.Rate;
            unitId = unitInfo.unitId;
            RetailPrice = Convert.ToDecimal(unitInfo.ext1);
            UBarCode = unitInfo.ext2.ToStringIfNull("");
            Price = item.returnedPrice.ToDecimalIfNull(decimal.Zero);
            // Until unit matching adjusts them, the discounted and taxed prices all equal the
            // returned price, and the amounts all equal returnedTotal.
            disPrice = Price;
            TaxedPrice = Price;
            Money = item.returnedTotal.ToDecimalIfNull(decimal.Zero);
            disMoney = Money;
            TaxedMoney = disMoney;

            //折扣比
            disCount = 1;

            //备注信息
            comment = new HHReturnedOrderDetailHelper().GetCommentStr(cfg, item);
            var orderComment = item.buyerMemo.IsNullOrEmpty() ? "" : item.buyerMemo;
            // The buyer memo goes in front of the generated comment, and the combined text is cut
            // to a length of 255.
            comment = OrderImportUtil.SubOrderCommentLength(orderComment + comment, 255);

            //设置匹配上单位，需要根据匹配上的单位来计算成本价格
            if (MatchedUnit)
            {
                MPrice = item.returnedMaxPrice.ToDecimalIfNull(decimal.Zero);
                MdisPrice = MPrice * disCount;
                MTaxedPrice = MdisPrice;

                // The base price and quantity are rebuilt from the larger-unit figures. For
                // example, returnedMaxPrice 120 with rate 12 gives Price 10, and MQty 2 gives qty
                // 24.
                Price = MPrice / unitRate;
                disPrice = Price * disCount;
                TaxedPrice = disPrice;

                qty = MQty * unitRate;
            }
            else
            {
                // Without a matched unit, the larger-unit fields simply copy the base price and
                // quantity.
                MPrice = Price.ToDecimalIfNull(decimal.Zero);
                MdisPrice = disPrice;
                MTaxedPrice = disPrice;

                MQty = qty;
            }
            // No tax is applied, so the taxed price and amount equal the discounted ones.
            TaxMoney = decimal.Zero;
            TaxedPrice = disPrice;
            TaxedMoney = disMoney;
        }

        public PtypeUnitAdpterResult GetPtypeUnit(RaldalinConfig cfg, DataTable dtMunit, string ptypeid, returnedItemsResult item)
        {
            // Unit matching runs only when the match switch is on and IsProductOnlySyncSideUnit is
            // false. In every other case the result has unitId "0" and rate 1, and MatchedUnit is
            // left unchanged.
            if (OrderImportUtil.isMatchUnit(cfg) && !cfg.IsProductOnlySyncSideUnit)
            {
                //单位匹配
                return GetPtypeUnit(dtMunit, ptypeid, item);
            }
            DataRow[] isbaseRow = dtMunit.Select(" IsBase='1' ");
            decimal retailPrice = 0;
            string barcode = "";
            if (isbaseRow != null && isbaseRow.Length > 0)
            {
                // If no row is flagged IsBase='1', the retail price stays 0 and the barcode stays
                // empty.
                retailPrice = isbaseRow[0]["RetailPrice"].ToString().ToDecimalIfNull(decimal.Zero);
                barcode = isbaseRow[0]["BarCode"].ToString();
            }
            PtypeUnitAdpterResult pResult = new PtypeUnitAdpterResult
            {
                unit = "",
                unitId = "0",
                Rate = 1,
                qty = item.returnedQty.ToDecimalIfNull(decimal.Zero),
                ext1 = retailPrice,
                ext2 = barcode
            };
            return pResult;
        }

        public PtypeUnitAdpterResult GetPtypeUnit(DataTable dtMunit, string ptypeid, returnedItemsResult item)
        {
            DataTable dt = dtMunit;
            PtypeUnitAdpterResult pResult = new PtypeUnitAdpterResult()
            {
                unit = "",
                unitId = "0",
                Rate = 1,
                qty = item.returnedQty.ToDecimalIfNull(decimal.Zero),
                ext1 = 0
            };
            //如果没有查询到该商品的相关单位属性,返回默认
            if (dt == null || dt.Rows.Count == 0)
            {
                return pResult;
            }

            string orderUnit = item.returnedMaxUnit;
            string orderUnitRate = item.returnedUnitRate;
            //1,单位名称
            DataRow[] drs = dt.Select(" Unit1='" + orderUnit + "' and   URate='" + orderUnitRate + "' ");
            if (drs != null && drs.Length > 0)
            {
                //完全匹配
                pResult.unit = drs[0]["Unit1"].ToString();
                pResult.unitId = drs[0]["Ordid"].ToString();
                pResult.Rate = drs[0]["URate"].ToString().ToDecimalIfNull(decimal.Zero);
                pResult.ext1 = drs[0]["RetailPrice"].ToString().ToDecimalIfNull(decimal.Zero);
                pResult.ext2 = drs[0]["BarCode"].ToString();
                this.MatchedUnit = true;
                return pResult;
            }

            // The item's rate is ignored at this step, so the returned Rate comes from the ERP row
            // and can differ from returnedUnitRate.
            drs = dt.Select(" " + " Unit1='" + orderUnit + "' ");

            if (drs != null && drs.Length > 0)
            {
                //单位存在
                pResult.unit = drs[0]["Unit1"].ToString();
                pResult.unitId = drs[0]["Ordid"].ToString();
                pResult.Rate = drs[0]["URate"].ToString().ToDecimalIfNull(decimal.Zero);
                pResult.ext1 = drs[0]["RetailPrice"].ToString().ToDecimalIfNull(decimal.Zero);
                pResult.ext2 = drs[0]["BarCode"].ToString();
                this.MatchedUnit = true;
                return pResult;
            }

            drs = dt.Select(" URate='" + orderUnitRate + "' ");

            if (drs != null && drs.Length > 0)
            {
                //URate存在
                pResult.unit = drs[0]["Unit1"].ToString();
                pResult.unitId = drs[0]["Ordid"].ToString();
                pResult.Rate = drs[0]["URate"].ToString().ToDecimalIfNull(decimal.Zero);
                pResult.ext1 = drs[0]["RetailPrice"].ToString().ToDecimalIfNull(decimal.Zero);
                pResult.ext2 = drs[0]["BarCode"].ToString();
                this.MatchedUnit = true;
                return pResult;
            }
            // The base-unit fallback does not set MatchedUnit. The constructor therefore keeps the
            // item's own price and quantity even though unitId and Rate come from the base unit.
            drs = dt.Select(" IsBase='1' ");
            if (drs != null && drs.Length > 0)
            {
                //基本单位存在
                pResult.unit = drs[0]["Unit1"].ToString();
                pResult.unitId = drs[0]["Ordid"].ToString();
                pResult.Rate = drs[0]["URate"].ToString().ToDecimalIfNull(decimal.Zero);
                pResult.ext1 = drs[0]["RetailPrice"].ToString().ToDecimalIfNull(decimal.Zero);
                pResult.ext2 = drs[0]["BarCode"].ToString();
                return pResult;
            }
            // When nothing matches, the defaults are returned with ext2 never assigned.
            return pResult;
        }

        public String PjobManCode { get; set; }

        public String ptypeId { get; set; }
    }
}
