/*
 * Works out one order line's units, prices, discounts and tax for an ERP import, and rebuilds
 * those figures from a saved detail row. The db/shopId constructor fills DitDefFomat with
 * decimal-place and header tax/discount settings, taken from a per-shop cache or from the
 * DigitConfiguration and UserConfig tables. The order-line constructor first calls GetPtypeUnit,
 * which picks the ERP unit and sets isMatchedUnit. It then derives base-unit and large-unit prices
 * and amounts, applies the configured discount, runs PositiveCalc or CounterCalc as
 * cfg.OrderTaxType says, and keeps the money fields to two places. GetBackTaxHelper reads a detail
 * row into a new instance and uses the calling instance's DitDefFomat, so the caller must come
 * from the db/shopId constructor.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.QueryResult;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version
{
    /// <summary>
    /// Each instance holds the figures for a single order line; the properties are filled by a
    /// constructor or by GetBackTaxHelper, and nothing in the class checks them for consistency.
    /// </summary>
    public class IxsaVanOrderTaxHelper
    {
        #region 单位转换成和 表格属性
        /// <summary>
        /// 库存单位ID
        /// </summary>
        public string baseUnitId { get; set; }
        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal qty { get; set; }
        /// <summary>
        /// 商品当前使用的单位ID
        /// </summary>
        public string MUnitID { get; set; }
        /// <summary>
        /// 商品当前使用的数量
        /// </summary>
        public decimal MQty { get; set; }
        /// <summary>
        /// 当前商品的税率
        /// </summary>
        public decimal tax { get; set; }
        /// <summary>
        /// 成交价
        /// </summary>
        public decimal Price { get; set; }
        /// <summary>
        /// 大成交价
        /// </summary>
        public decimal MPrice { get; set; }
        /// <summary>
        /// 成交金额
        /// </summary>
        public decimal Money { get; set; }
        /// <summary>
        /// 成交金额
        /// </summary>
        public decimal MMoney { get; set; }
        /// <summary>
        /// 折后金额（优惠/折扣）
        /// </summary>
        public decimal disMoney { get; set; }
        /// <summary>
        /// 折后金额（优惠/折扣）
        /// </summary>
        public decimal MdisMoney { get; set; }
        /// <summary>
        /// 折后金额（优惠）
        /// </summary>
        public decimal disAmount { get; set; }
        /// <summary>
        /// 折后单价（优惠/折扣）
        /// </summary>
        public decimal disPrice { get; set; }
        /// <summary>
        /// 折后单价（优惠/折扣）
        /// </summary>
        public decimal MdisPrice { get; set; }
        /// <summary>
        /// 税额
        /// </summary>
        public decimal TaxMoney { get; set; }
        /// <summary>
        /// 含税价
        /// </summary>
        public decimal TaxedPrice { get; set; }
        /// <summary>
        /// 大含税价
        /// </summary>
        public decimal MTaxedPrice { get; set; }
        /// <summary>
        /// 含税金额
        /// </summary>
        public decimal TaxedMoney { get; set; }
        /// <summary>
        /// 辅助单位ID
        /// </summary>
        public int nUnitID { get; set; }
        /// <summary>
        /// 大辅助数量
        /// </summary>
        public decimal nQty { get; set; }

        /// <summary>
        /// 辅助单位转换率
        /// </summary>
        public decimal nUnitRate { get; set; }

        /// <summary>
        /// 辅助价格
        /// </summary>
        public decimal NSalePrice { get; set; }
        /// <summary>
        /// The N-prefixed totals and prices are filled only in GetBackTaxHelper, from their own
        /// columns or from the matching line values when the columns are absent.
        /// </summary>
        public decimal NSaleTotal { get; set; }
        public decimal SaleTotal { get; set; }
        public decimal NDiscountPrice { get; set; }
        public decimal NTotal { get; set; }
        public decimal NTaxPrice { get; set; }
        public decimal NTaxTotal { get; set; }
        public decimal NTaxMoney { get; set; }

        #endregion

        /// <summary>
        /// A default of 1 means the line unit equals the base unit until GetPtypeUnit or a detail
        /// row supplies another rate.
        /// </summary>
        public decimal unitRate { get; set; } = 1;

        /// <summary>
        /// GetBackTaxHelper overwrites this with the row's MUnitRate, or with the chosen unit's
        /// UnitRate when the unit changes.
        /// </summary>
        public decimal MUnitRate { get; set; } = 1;

        /// <summary>
        /// The ratio of discounted price to price, where 1 means no discount; the order-line
        /// constructor resets it to 1 before any discount calculation.
        /// </summary>
        public decimal disCount { get; set; } = 1;
        
        
        /// <summary>
        /// These are copies of the large-unit sale, discount and tax prices, filled only by
        /// GetBackTaxHelper.
        /// </summary>
        public decimal CurMSalePrice { get; set; }
        public decimal CurMDiscountPrice { get; set; }
        public decimal CurMTaxPrice { get; set; }

        public string remark { get; set; }


        public IxsaVanOrderTaxHelper()
        {

        }

        /// <summary>
        /// This is set to 1 only when IsMarkPromoPrice is on and the line has a fee total above 0
        /// or discount type "2"; otherwise it stays 0.
        /// </summary>
        public int promoType { get; set; }

        /// <summary>
        /// The keys are "price", "total", "discountPlaces", "Tax" and "disCount". Each holds an int
        /// except "disCount", which holds a decimal. Within this class only "total" is read, by
        /// GetBackTaxHelper.
        /// </summary>
        public Dictionary<string, object> DitDefFomat
        {
            get;
            set;
        }

        public IxsaVanOrderTaxHelper(IDataBase db, int shopId)
        {
            // 01 获取小数位数

            DitDefFomat = CacheManager.GetCache<Dictionary<string, object>>("DitDefFomat_" + shopId);


            // The cache key is per shop, so each shop keeps its own settings, and an empty cached
            // dictionary counts as a miss.
            if (DitDefFomat == null || DitDefFomat.Count == 0)
            {
                // These defaults stay in force for any setting whose row is absent from the tables
                // read below.
                DitDefFomat = new Dictionary<string, object>() { { "price", 4 }, { "total", 2 }, { "discountPlaces", 4 }, { "Tax", 0 }, { "disCount", 1 } };


                // Each found row replaces its default by Remove followed by Add; Remove does
                // nothing when the key is missing, so Add never meets a duplicate.
                DataTable dt = db.GetDataTable("select * from DigitConfiguration");

                // 设置默认值: 单价小数位数
                // 设置默认值： 金额小数位数
                // 设置默认值： 优惠小数位数
                if (dt != null && dt.Rows.Count > 0)
                {
                    // Only the first row per ItemName is used, and an empty DecimalDigit becomes 0
                    // places.
                    DataRow row = dt.Select("ItemName='price'").FirstOrDefault();
                    if (row != null)
                    {
                        DitDefFomat.Remove("price");
                        DitDefFomat.Add("price", row["DecimalDigit"].ToInt32IfNull(0));
                    }
                    row = dt.Select("ItemName='total'").FirstOrDefault();
                    if (row != null)
                    {
                        DitDefFomat.Remove("total");
                        DitDefFomat.Add("total", row["DecimalDigit"].ToInt32IfNull(0));
                    }
                    // The "discount" item is stored under the key "discountPlaces", not
                    // "discount".
                    row = dt.Select("ItemName='discount'").FirstOrDefault();
                    if (row != null)
                    {
                        DitDefFomat.Remove("discountPlaces");
                        DitDefFomat.Add("discountPlaces", row["DecimalDigit"].ToInt32IfNull(0));
                    }
                }
                // 批发页面 账单明细整单(税率/折扣)
                // AllTaxRate 对应 单头税率
                // ZekouValue 对应 单头折扣
                dt = db.GetDataTable("SELECT * FROM UserConfig WHERE ConfigName in ('AllTaxRate','ZekouValue')");
                // AllTaxRate is read as an int, so a fractional header tax rate loses its
                // fraction, while ZekouValue is read as a decimal.
                if (dt != null && dt.Rows.Count > 0)
                {
                    DataRow row = dt.Select("ConfigName='AllTaxRate'").FirstOrDefault();
                    if (row != null)
                    {
                        DitDefFomat.Remove("Tax");
                        DitDefFomat.Add("Tax", row["Value"].ToInt32IfNull(0));
                    }
                    row = dt.Select("ConfigName='ZekouValue'").FirstOrDefault();
                    if (row != null)
                    {
                        DitDefFomat.Remove("disCount");
                        DitDefFomat.Add("disCount", row["Value"].ToDecimalIfNull(0));
                    }
                }
                // 加载  -end
                if (dt == null || dt.Rows.Count==0)
                    return;

                // The dictionary is cached for 10 minutes, so changes to the settings tables reach
                // a shop only after the entry expires.
                CacheManager.SetCache<Dictionary<string,object>>("DitDefFomat_" + shopId, DitDefFomat, 10 * 60);// 10分钟
            }
        }

        /// <summary>
        /// 获取默认价格细节的值
        /// </summary>
        /// <param name="item"></param>
        /// <param name="ptypeInfo"></param>
        /// <param name="erpPtype"></param>
        /// <param name="cfg"></param>
        /// <param name="baseUnitId">取资料的库存的单位ID</param>

        public IxsaVanOrderTaxHelper(OrderDetailResult item, PtypeQuery ptypeInfo, PtypeInfo erpPtype, RaldalinConfig cfg, string baseUnitId)
        {
            // The unit tables hold every product, so both are filtered down to this product's rows
            // by PtypeID.
            string ptypeId = erpPtype.PtypeID;

            DataTable dtMUnit = ptypeInfo.ptypeUnits.FilterDataTable("ptypeid='" + ptypeId + "'");
            DataTable dtAss = ptypeInfo.Ext2.FilterDataTable("ptypeid='" + ptypeId + "'");
            // This must run before the isMatchedUnit test below, because the three-argument
            // GetPtypeUnit sets that flag. The config-only path leaves the flag at false.
            PtypeUnitAdpterResult ptypeUnit = GetPtypeUnit(cfg, dtMUnit, baseUnitId, item);
            // 取  辅助单位的参数
            if (dtAss != null && dtAss.Rows.Count > 0)
            {
                // When the auxiliary table has rows, only its first row gives the auxiliary unit
                // ID and rate, and these override whatever GetPtypeUnit returned.
                ptypeUnit.nUnitId = dtAss.Rows[0]["UnitsId"].ToString();
                ptypeUnit.nUnitRate = dtAss.Rows[0]["Rate"].ToString().ToDecimalIfNull(0);
            }
            // 取 库存单位
            this.baseUnitId = ptypeUnit.baseUnitId;
            // 取单位
            this.MUnitID = ptypeUnit.unitId;
            // 转化率
            this.unitRate = ptypeUnit.Rate;
            // 增加 授权的税率取值
            int orderTaxType = cfg.OrderTaxType;// 0：默认使用erp的税率 ；1：正算  2：反算
            // The ERP tax rate is taken only when it is above 0; otherwise tax stays 0, and both
            // PositiveCalc and CounterCalc return at once on a zero rate.
            if (erpPtype != null)
            {
                if (erpPtype.tax > 0)
                {
                    tax = erpPtype.tax;
                }
            }

            // This flag gates both the coupon/promotion text and the discount-ratio text that are
            // added to the remark.
            bool useRowFee = OrderImportUtil.isDownRowFeeInfo(cfg);
            // This local shadows the remark property. It collects memo, SKU number, name and spec,
            // each behind its own config switch, and it is copied to the property only after
            // truncation.
            string remark = "";
            if (!string.IsNullOrEmpty(item.buyerMemo) && OrderImportUtil.isDownRowRemark(cfg))
            {
                remark = item.buyerMemo;
            }
            if (OrderImportUtil.isDownRowSKuNo(cfg))
            {
                remark = remark + " " + item.skuNo;
            }
            if (OrderImportUtil.isDownRowSkuName(cfg))
            {
                remark = remark + " " + item.skuName;
            }
            if (OrderImportUtil.isDownRowSkuSpec(cfg))
            {
                remark = remark + " " + item.props;
            }

            // The fee is shown per unit and per line. For example, a coupon of 0.5 on item
            // quantity 36 gives a line total of 18.
            if (item.couponFaceValue.ToDecimalIfNull(0) > 0 && useRowFee)
            {
                decimal rowTt = item.couponFaceValue.ToDecimalIfNull(0) * item.qty.ToDecimalIfNull(0);
                remark += string.Format(" 抵扣:{0}(单品),{1}(合计)", item.couponFaceValue.ToFormattedDecimal(),rowTt.ToFormattedDecimal());
            }
            if (item.pmtFee.ToDecimalIfNull(0) > 0 && useRowFee)
            {
                decimal rowTt = item.pmtFee.ToDecimalIfNull(0) * item.qty.ToDecimalIfNull(0);
                remark += string.Format(" 优惠:{0}(单品),{1}(合计)", item.pmtFee.ToFormattedDecimal(),rowTt.ToFormattedDecimal());
            }


            if (!string.IsNullOrWhiteSpace(item.discountDesc) && OrderImportUtil.isDownRowFeeNameInfo(cfg))
            {
                remark = remark + " 活动：" + item.discountDesc.Replace("[", "").Replace("]", "");
            }


            // 计算合计价格 
            qty = item.qty.ToDecimalIfNull(0);
            // An empty or unparsable auxiliary unit ID gives 0, and 0 selects the branch that
            // clears all the auxiliary fields.
            nUnitID = string.IsNullOrEmpty(ptypeUnit.nUnitId) ? 0 : ptypeUnit.nUnitId.ToInt32IfNull(0);
            if (nUnitID > 0)
            {
                // erp 配置了 核算单位，则进行商品辅助单位价格的转换
                nUnitRate = ptypeUnit.nUnitRate;
                // 大辅助数量
                nQty = qty / nUnitRate;

            }
            else
            {
                // Zeroing all three fields makes a missing auxiliary unit read as "none"
                // downstream, rather than as stale values.
                nUnitID = 0;
                nUnitRate = 0;
                nQty = 0;
            }
            #region 1. 同步平台大单位
            // When the platform's large unit matched an ERP unit, the platform's large-unit price
            // and quantity are the source. For example, maxPrice 24 at unitRate 12 gives Price 2,
            // and maxQty 3 gives qty 36.
            if (isMatchedUnit)
            {
                // 成交价
                MPrice = item.maxPrice.ToDecimalIfNull(0);
                // 成交折扣单价
                MdisPrice = this.MPrice;
                // 成交含税单价
                MTaxedPrice = this.MPrice;
                // 换算为小单位 
                Price = this.MPrice / this.unitRate;
                // At this point discount and tax-included prices equal the plain price; the
                // discount step and the tax calculation below may change them.
                disPrice = Price;
                TaxedPrice = Price;
                // 成交金额
                Money = item.total.ToDecimalIfNull(0);
                // 换算为小单位
                disMoney = Money;
                // 换算为小单位
                TaxedMoney = Money;
                // 成交金额，
                MQty = item.maxQty.ToDecimalIfNull(0);

                // qty is recomputed from the large quantity, so the base quantity follows the
                // matched unit and not item.qty.
                qty = MQty * unitRate;
            }
            #endregion
            #region 2. 不同步平台单位
            else
            {
                // 不同步,则 小单位价格 成交价
                Price = item.price.ToDecimalIfNull(0);
                disPrice = Price;
                TaxedPrice = disPrice;

                // Without a unit match, the platform's base price and quantity are the source,
                // scaled up. For example, price 2 and qty 36 at unitRate 12 give MQty 3 and MPrice
                // 24.
                MQty = item.qty.ToDecimalIfNull(0) / unitRate;
                MPrice = Price * unitRate;
                MdisPrice = MPrice;
                MTaxedPrice = MPrice;


                // 小单位成交金额 成交单价* 数量
                Money = item.total.ToDecimalIfNull(0);


                // 小单位折后单片
                disMoney = item.total.ToDecimalIfNull(0);
            }
            #endregion
            //折扣
            disCount = 1;
            // 整单折扣的算法
            // 如果是正算，则小拆优惠后的 总金额，调整到抵扣后的金额，
            // 如果是反算，则按照 正算规则，和折扣值计算总的 单头的含税的总金额
            // 如果是手动输入的折扣，则忽略这个问题，进行处理

            if (OrderImportUtil.isCalculationDiscount(cfg))
            {
                // Coupon and promotion per unit are taken off the line total using item.qty. For
                // example, total 72 with coupon 0.5 and qty 36 gives 54. The unit prices then
                // divide by the local qty and MQty.
                disMoney = item.total.ToDecimalIfNull(0) - (item.couponFaceValue.ToDecimalIfNull(0) + item.pmtFee.ToDecimalIfNull(0)) * item.qty.ToDecimalIfNull(0);

                disPrice = disMoney / qty;
                MdisPrice = disMoney / MQty;

                // Continuing the example, disPrice 54/36 = 1.5 over Price 2 gives disCount 0.75. A
                // zero Price leaves disCount at 1 and avoids a division by zero.
                disCount = Price !=0 ? (disPrice / Price) : 1;

                TaxedMoney = disMoney;
                TaxedPrice = disPrice;
                MTaxedPrice = MdisPrice;
                if (useRowFee)
                {
                    // The ratio goes into the remark only when it differs from 1, kept to 6
                    // places.
                    remark += disCount != 1 ? string.Format(" 折扣：{0}", disCount.ToKeepDecimalPlaces(6)) : "";
                }
            }

            // 明细的实际优惠作为单价的优惠价格 
            // 如果有优惠，则作为促销价格 处理
            if (OrderImportUtil.IsMarkPromoPrice(cfg))
            {
                // Either condition marks the line as a promotion price.
                if (item.feeTotal.ToDecimalIfNull(0) > 0 || item.discountType == "2")
                {
                    this.promoType = 1;
                }
            }
          
            // The built remark is cut to 255 characters before it is stored on the instance.
            this.remark = OrderImportUtil.SubOrderCommentLength(remark, 255);
                // 设置税后金额
                TaxedMoney = disMoney;
            // 含税金额(如果没传默认当前行折扣,折扣单价和数量默认金额)
            switch (orderTaxType)
            {
                // Both tax paths start from TaxedMoney equal to disMoney, as set just above.
                // Forward calculation adds tax on top of the discounted amounts.
                case 1:
                    PositiveCalc();
                    break;
                // Backward calculation treats disMoney as tax-included and splits the tax out of
                // it.
                case 2:
                    CounterCalc();
                    break;
                // With the default setting the tax rate is cleared, so the tax-included amounts
                // stay equal to the discounted ones.
                default:
                    tax = (decimal)0.0;
                    break;
            }
            // Money fields are kept to a fixed 2 places here, not to DitDefFomat's "total"
            // setting.
            MoneyKeep2Places();

        }

        /// <summary>
        /// 根据下载单位的配置，获取目前流水账指导是用大单位还是小单位，
        /// </summary>
        /// <returns></returns>
        public PtypeUnitAdpterResult GetPtypeUnit(RaldalinConfig cfg, DataTable dtMUnit, string baseUnitId, OrderDetailResult orderDetail)
        {
            // When unit matching is on, the platform's large unit is looked up and may set
            // isMatchedUnit. Otherwise the ERP default unit is used and the flag is left alone.
            if (OrderImportUtil.isMatchUnit(cfg))
            {
              
                return GetPtypeUnit(dtMUnit, baseUnitId, orderDetail);
            }
            else
            {
                // This path ignores the platform's unit entirely: it returns the product's default
                // unit, or the base unit at rate 1 when there are no unit rows or no row is marked
                // default.
                var dtUnit = dtMUnit;
                // 以基础单位为单位
                PtypeUnitAdpterResult ptypeUnit = new PtypeUnitAdpterResult()
                {
                    unit = "",
                    unitId = baseUnitId,
                    Rate = 1m,
                    qty = orderDetail.qty.ToDecimalIfNull(0),
                    baseUnitId = baseUnitId,
                };

                if (dtUnit == null || dtUnit.Rows.Count == 0)
                {
                    return ptypeUnit;
                }

                DataRow[] rows = dtUnit.Select(" IsDefaultUnit='1' ");
                if (rows != null && rows.Length > 0)
                {
                    ptypeUnit.unit = rows[0]["unit"].ToString();
                    ptypeUnit.unitId = rows[0]["UnitsId"].ToString();
                    // An empty Rate becomes 0, and 0 would later be used as a divisor in the
                    // order-line constructor.
                    ptypeUnit.Rate = rows[0]["Rate"].ToString().ToDecimalIfNull(0);
                    return ptypeUnit;
                }
                else
                {
                    return ptypeUnit;
                }
            }

        }

        /// <summary>
        /// 获取商品单位
        /// </summary>
        public PtypeUnitAdpterResult GetPtypeUnit(DataTable dtMUnit, string baseUnitId, OrderDetailResult orderDetail)
        {
            // The flag is cleared first, so a reused instance cannot keep a match from an earlier
            // line.
            this.isMatchedUnit = false;
            string maxUnitId = orderDetail.maxUnit; //获取这个对象的大单位 
            var dtUnit = dtMUnit;
            // 以基础单位为单位
            PtypeUnitAdpterResult ptypeUnit = new PtypeUnitAdpterResult()
            {
                unit = "",
                unitId = baseUnitId,
                Rate = 1m,
                qty = orderDetail.qty.ToDecimalIfNull(0),
                baseUnitId = baseUnitId,
            };

            if (dtUnit == null || dtUnit.Rows.Count == 0)
            {
                return ptypeUnit;
            }

            // 匹配的条件1：单位相同，转换率相等
            //匹配的条件2： 单位相同
            //匹配的条件3： 转换率相等
            //默认使用 ：IsDefaultUnit

            // 条件1
            DataRow[] rows = dtUnit.Select(string.Format(" unit='{0}' and  Rate={1} ", maxUnitId, orderDetail.maxUnitRate.ToDecimalIfNull(0)));
            // The first matching row must agree on both name and rate. For example, a platform
            // "box" at 12 matches an ERP row "box" with Rate 12. The post-checks compare the row
            // values again after the string-built filter.
            if (rows != null && rows.Length > 0 &&
                rows[0]["Rate"].ToString().ToDecimalIfNull(0) == orderDetail.maxUnitRate.ToDecimalIfNull(0) && rows[0]["unit"].ToString() == orderDetail.maxUnit)
            {
                ptypeUnit.unit = rows[0]["unit"].ToString();
                ptypeUnit.unitId = rows[0]["UnitsId"].ToString();
                ptypeUnit.Rate = rows[0]["Rate"].ToString().ToDecimalIfNull(0);
                this.isMatchedUnit = true;
                return ptypeUnit;
            }
            // 条件2
            rows = dtUnit.Select(" unit='" + maxUnitId + "' ");

            // A name match alone still counts as matched, and the ERP row's own rate replaces the
            // platform's rate.
            if (rows != null && rows.Length > 0 && rows[0]["unit"].ToString() == orderDetail.maxUnit)
            {
                ptypeUnit.unit = rows[0]["unit"].ToString();
                ptypeUnit.unitId = rows[0]["UnitsId"].ToString();
                ptypeUnit.Rate = rows[0]["Rate"].ToString().ToDecimalIfNull(0);
                this.isMatchedUnit = true;
                return ptypeUnit;
            }
            // 条件3
            rows = dtUnit.Select(string.Format("  Rate={0} ", orderDetail.maxUnitRate.ToDecimalIfNull(0)));

            // A rate match alone also counts as matched, even when the unit names differ.
            if (rows != null && rows.Length > 0 &&
                rows[0]["Rate"].ToString().ToDecimalIfNull(0) == orderDetail.maxUnitRate.ToDecimalIfNull(0))
            {
                ptypeUnit.unit = rows[0]["unit"].ToString();
                ptypeUnit.unitId = rows[0]["UnitsId"].ToString();
                ptypeUnit.Rate = rows[0]["Rate"].ToString().ToDecimalIfNull(0);
                this.isMatchedUnit = true;
                return ptypeUnit;
            }

            // Falling back to the ERP default unit does not count as a match, so the constructor
            // then prices from the platform's base unit.
            rows = dtUnit.Select(" IsDefaultUnit='1' ");
            if (rows != null && rows.Length > 0)
            {
                ptypeUnit.unit = rows[0]["unit"].ToString();
                ptypeUnit.unitId = rows[0]["UnitsId"].ToString();
                ptypeUnit.Rate = rows[0]["Rate"].ToString().ToDecimalIfNull(0);
                return ptypeUnit;
            }
            else
            {
                // With no default row, the base unit at rate 1 is returned.
                return ptypeUnit;
            }

        }

        #region  获取含税和反算



        /// <summary>
        /// 算法1
        ///  1、如果是正算：含税=金额x(1+税率) 
        ///  2、如果是反算：无税金额=包含金额/(1+税率)  // 先得到 不包含税的金额 明显大于 含税的金额
        ///   优惠 不含税 和含税的金额的增值部分 = 不含税的金额 -含税的金额
        /// </summary>
        public void PositiveCalc()
        {
            // A zero rate leaves TaxedPrice, TaxedMoney and TaxMoney as the constructor set them.
            if (this.tax == 0)
            {
                return;
            }
            // Tax is added on top of the discounted figures. For example, disPrice 1.5 at 13%
            // gives 1.695, and disMoney 54 gives TaxedMoney 61.02 and TaxMoney 7.02.
            TaxedPrice = this.disPrice + disPrice * (tax / 100);
            TaxedMoney = this.disMoney + (disMoney * (tax / 100));
            TaxMoney = (disMoney) * (tax / 100);
        }

        /// <summary>
        /// 算法2，
        ///  金额 是总的含税金额
        ///  数量不变
        ///  反推回 总的未含税的金额，单价也跟随着， 总金额和单价都发生的变化
        ///  
        /// </summary>
        public void CounterCalc()
        {
            // A zero rate returns early, before the division by (1 + rate).
            if (this.tax == 0) return;

            decimal TAXRate = tax / 100;
            // TaxedPrice takes disPrice before disPrice is replaced by the net discounted price
            // below, so this order matters.
            this.TaxedPrice = disPrice; //无税的价格
            
            // This relies on TaxedMoney having been set to disMoney before the call. For example,
            // 113 at 13% gives disMoney 100 and TaxMoney 13.
            this.disMoney = this.TaxedMoney/ (1 + TAXRate);
            TaxMoney = TaxedMoney - disMoney;
            
            // The net unit prices come from the net amount. For example, 100 over qty 50 gives 2.
            // MTaxedPrice is not changed here.
            this.disPrice =disMoney / qty;
            this.MdisPrice = disMoney / MQty;
            // Price and MPrice become the net discounted prices, so the line no longer shows a
            // separate pre-discount price.
            this.Price = disPrice;
            this.MPrice = MdisPrice;
            
            // Money is set to the net amount; MMoney is left as it was.
            this.Money = this.disMoney;
        }



        #endregion

        /// <summary>
        /// 构造返回参数
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public IxsaVanOrderTaxHelper GetBackTaxHelper(ParamCallBackDetail param, DataRow row, DataRow unitRow)
        {
            #region 基本参数转换

            // The values go into a new instance built with the empty constructor, so its
            // DitDefFomat is null, and this method reads the caller's settings instead.
            IxsaVanOrderTaxHelper orderUpload = new IxsaVanOrderTaxHelper();
            orderUpload.qty = row["qty"].ToDecimalIfNull(0);
            // GetRowValue converts a present column to a decimal, so the unit ID comes back as the
            // decimal's text form.
            orderUpload.baseUnitId = GetRowValue(row, "UnitID", "").ToString();
            orderUpload.unitRate = row["UnitRate"].ToDecimalIfNull(0); // 基本单位和商品单位的比例
            orderUpload.MUnitID = row["MUnitID"].ToString();
            orderUpload.MUnitRate = row["MUnitRate"].ToDecimalIfNull(0);
            orderUpload.MQty = row["MQty"].ToDecimalIfNull(0);
            orderUpload.tax = GetRowValue(row, "Tax", 0).ToDecimalIfNull(0);//税率%
            // Each fallback is used only when the column before it is absent, in the order Price,
            // SalePrice, costprice, then 0. A present column wins whatever its value.
            orderUpload.Price = GetRowValue(row,"Price", GetRowValue(row, "SalePrice", GetRowValue(row, "costprice", 0))).ToDecimalIfNull(0);
            // When none of the three large-unit price columns exists, the base Price is used,
            // unscaled.
            orderUpload.MPrice = GetRowValue(row, "MPrice", GetRowValue(row, "MSalePrice", GetRowValue(row, "CurMSalePrice", orderUpload.Price))).ToDecimalIfNull(0);
            orderUpload.SaleTotal= GetRowValue(row, "SaleTotal", GetRowValue(row, "Total", 0)).ToDecimalIfNull(0);
            orderUpload.Money = GetRowValue(row,  "Total",0).ToDecimalIfNull(0);
            orderUpload.MMoney = GetRowValue(row, "Total", 0).ToDecimalIfNull(0);
            orderUpload.disPrice = GetRowValue(row, "DiscountPrice", orderUpload.Price).ToDecimalIfNull(0);
            orderUpload.MdisPrice = GetRowValue(row, "MDiscountPrice", orderUpload.MPrice).ToDecimalIfNull(0);
            // The discount ratio falls back to 1, meaning no discount, when the Discount column is
            // absent.
            orderUpload.disCount = GetRowValue(row, "Discount", 1).ToDecimalIfNull(0);
            orderUpload.disMoney = GetRowValue(row,"Total", orderUpload.SaleTotal).ToDecimalIfNull(0);
            orderUpload.MdisMoney = GetRowValue(row, "Total", orderUpload.SaleTotal).ToDecimalIfNull(0);
            // This is the amount taken off by the discount ratio. For example, Price 2, qty 36 and
            // discount 0.75 give 18.
            orderUpload.disAmount = orderUpload.Price * orderUpload.qty * (1 - orderUpload.disCount);
            orderUpload.TaxMoney = GetRowValue(row, "TaxMoney", 0).ToDecimalIfNull(0);
            orderUpload.TaxedPrice = GetRowValue(row, "TaxPrice", orderUpload.disPrice).ToDecimalIfNull(0);
            orderUpload.MTaxedPrice = GetRowValue(row, "MTaxPrice", orderUpload.MdisPrice).ToDecimalIfNull(0);
            // Without a TaxTotal column, the tax-included amount falls back to the discounted
            // amount.
            orderUpload.TaxedMoney = GetRowValue(row, "TaxTotal", orderUpload.MdisMoney).ToDecimalIfNull(0);
            orderUpload.nUnitID = GetRowValue(row, "NUnitID", 0).ToInt32IfNull(0);
            // Unlike the columns read through GetRowValue, NQty, qty, UnitRate, MUnitID,
            // MUnitRate, MQty and comment are indexed directly, so the row must contain them.
            orderUpload.nQty = row["NQty"].ToDecimalIfNull(0);
            orderUpload.NDiscountPrice = GetRowValue(row, "NDiscountPrice", orderUpload.disPrice).ToDecimalIfNull(0);
            orderUpload.NSalePrice= GetRowValue(row, "NSalePrice", orderUpload.Price).ToDecimalIfNull(0);
            orderUpload.NSaleTotal = GetRowValue(row, "NSaleTotal", orderUpload.SaleTotal).ToDecimalIfNull(0);
            orderUpload.NTaxMoney = GetRowValue(row, "NTaxMoney",0).ToDecimalIfNull(0);
            orderUpload.NTaxPrice = GetRowValue(row, "NTaxPrice", orderUpload.disPrice).ToDecimalIfNull(0);
            orderUpload.NTaxTotal = GetRowValue(row, "NTaxTotal", orderUpload.disMoney).ToDecimalIfNull(0);
            orderUpload.NTotal = GetRowValue(row, "NTotal", orderUpload.disMoney).ToDecimalIfNull(0);


            // These start as copies of the large-unit prices unless the row has its own values;
            // the recompute block below overwrites them.
            orderUpload.CurMSalePrice = GetRowValue(row, "CurMSalePrice", orderUpload.MPrice).ToDecimalIfNull(0);
            orderUpload.CurMDiscountPrice = GetRowValue(row, "CurMDiscountPrice", orderUpload.MdisPrice).ToDecimalIfNull(0);
            orderUpload.CurMTaxPrice = GetRowValue(row, "CurMTaxPrice", orderUpload.MTaxedPrice).ToDecimalIfNull(0);
            orderUpload.remark = row["comment"].ToString();
          
            #endregion

            #region 大数量换算

            // This is the large quantity requested in param, compared against the saved row.
            decimal mQty = param.assQty.ToDecimalIfNull(0);

            // Amounts are recomputed only when the large quantity or the unit ID differs from the
            // saved row. Otherwise the row's stored figures are returned as they are.
            if (mQty != orderUpload.MQty || unitRow["UnitsId"].ToString() != orderUpload.MUnitID)
            {
                // 折扣后金额
                int placesTotalPlaces = DitDefFomat["total"].ToInt32IfNull(0);

                // Both quantities are taken from param, so the base quantity is not derived from
                // MQty here.
                orderUpload.MQty = mQty;
                orderUpload.qty = param.qty.ToDecimalIfNull(0);
                // 单位一样不换算 

                if (unitRow["IsDefaultUnit"].ToString()=="1")
                {
                    // For the default unit, the large-unit prices are the base prices, unscaled.
                    orderUpload.MPrice = orderUpload.Price;
                    orderUpload.MdisPrice = orderUpload.disPrice;
                    orderUpload.MTaxedPrice = orderUpload.TaxedPrice;
                    orderUpload.MUnitID = unitRow["UnitsId"].ToString();
                    orderUpload.MUnitRate = unitRow["UnitRate"].ToDecimalIfNull(0);
                }
                else
                {
                    // A non-default unit is rescaled only when its ID changed. When only the
                    // quantity changed, the saved large-unit prices are kept.
                    if (unitRow["UnitsId"].ToString() != orderUpload.MUnitID)
                    {
                        orderUpload.MUnitID = unitRow["UnitsId"].ToString();
                        orderUpload.MUnitRate = unitRow["UnitRate"].ToDecimalIfNull(0);
                        // Line-unit prices are scaled by the unit rate, 1 for the base unit. For example,
                        // Price 1.5 at rate 12 gives 18.
                        orderUpload.MPrice = orderUpload.Price * orderUpload.MUnitRate;
                        orderUpload.MdisPrice = orderUpload.disPrice * orderUpload.MUnitRate;
                        orderUpload.MTaxedPrice = orderUpload.TaxedPrice * orderUpload.MUnitRate;
                    }
                }
            
                // The auxiliary quantity is recomputed only when it was already set and the rate
                // is positive; otherwise it keeps its saved value.
                orderUpload.nQty = orderUpload.nQty > 0 && orderUpload.unitRate > 0 ? orderUpload.qty / orderUpload.unitRate : orderUpload.nQty; // 拼多多
                // 因为 系统会计算一遍  总金额， 这个有可能会 会丢失 N 分，而导致 反推算出来的小单位数量 和大单位数量 一样
                // 由于修改了数量和单位之后保存之后还是原来的数量,现在修改这里的数量为复数
                orderUpload.Money = orderUpload.MQty * orderUpload.MPrice;
                orderUpload.Money = orderUpload.Money.ToKeepDecimalPlaces(placesTotalPlaces);
                orderUpload.disMoney = orderUpload.MdisPrice * orderUpload.MQty;
                orderUpload.disMoney = orderUpload.disMoney.ToKeepDecimalPlaces(placesTotalPlaces);

                // For example, MQty 4 with MTaxedPrice 27.12 gives 108.48, and MdisPrice 24 gives
                // disMoney 96.
                orderUpload.TaxedMoney = orderUpload.MTaxedPrice * orderUpload.MQty;

                orderUpload.TaxedMoney = orderUpload.TaxedMoney.ToKeepDecimalPlaces(placesTotalPlaces);

                // Tax is the difference of the two rounded amounts, 12.48 in the example, so the
                // three amounts stay consistent.
                orderUpload.TaxMoney = orderUpload.TaxedMoney - orderUpload.disMoney;

                // The sale and N-prefixed totals are overwritten with the recomputed values, so
                // none of them keeps its saved column value.
                orderUpload.SaleTotal = orderUpload.Money;

                orderUpload.NSaleTotal = orderUpload.Money;
                orderUpload.NTaxMoney = orderUpload.TaxMoney;
                orderUpload.NTaxPrice = orderUpload.TaxedPrice;
                orderUpload.NTaxTotal = orderUpload.TaxedMoney;
                orderUpload.NTotal = orderUpload.disMoney;

                // The CurM prices follow the recomputed large-unit prices.
                orderUpload.CurMSalePrice = orderUpload.MPrice;
                orderUpload.CurMDiscountPrice = orderUpload.MdisPrice;
                orderUpload.CurMTaxPrice = orderUpload.MTaxedPrice;
            }

            #endregion

            // The instance returned is the new one; the calling instance is not changed.
            return orderUpload;

        }

        /// <summary>
        /// A present column is always converted to a decimal, and that boxed value is returned. An
        /// absent column returns defaultValue unchanged, which lets callers nest calls to build
        /// fallback chains.
        /// </summary>
        private object GetRowValue(DataRow row, string collName, object defaultValue)
        {
            if (row.Table.Columns.Contains(collName))
            {
                return row[collName].ToDecimalIfNull(0);
            }
            return defaultValue;
        }

        /// <summary>
        /// Only the amounts are kept to 2 places; unit prices keep their full precision.
        /// </summary>
        void MoneyKeep2Places()
        {
            
            Money = Money.ToKeepDecimalPlaces(2);
            MMoney = MMoney.ToKeepDecimalPlaces(2);
            disMoney = disMoney.ToKeepDecimalPlaces(2);
            MdisMoney = MdisMoney.ToKeepDecimalPlaces(2);
            TaxedMoney = TaxedMoney.ToKeepDecimalPlaces(2);
            TaxMoney = TaxMoney.ToKeepDecimalPlaces(2);
        }

        /// <summary>
        /// Only the three-argument GetPtypeUnit sets this, and the order-line constructor reads it
        /// to choose between large-unit and base-unit pricing.
        /// </summary>
        public bool isMatchedUnit { get; set; }
    }
}
