using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Infrastructure.Extension;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH
{
    /// <summary>
    /// Builds one order line's quantities, prices, discount, tax and remark for import, and
    /// rebuilds them when an imported line is edited.
    /// </summary>
    public class HHOrderTaxHelper : HHOrderDetailHelper
    {
        public HHOrderTaxHelper()
        {
        }

        /// <summary>
        /// 用于反写进销明细表价格处理
        /// </summary>
        public Dictionary<string, int> DitDefFomat { get; set; }

        /// <summary>
        /// 用于反写进销明细表价格处理
        /// </summary>
        public HHOrderTaxHelper(IDataBase db, int shopId)
        {
            //初始化用于计算的价格等小数位置
            DitDefFomat = CacheManager.GetCache<Dictionary<string, int>>("DitDefFomat_" + shopId);
            if (DitDefFomat == null || DitDefFomat.Count == 0)
            {
                // Defaults of 6 places for prices and 2 for totals stay in force when the table
                // has no matching rows; in that case nothing is cached and the table is read again
                // next time.
                DitDefFomat = new Dictionary<string, int>()
                    {
                        { "DitPrice",6 },
                        { "DitTotal",2 },
                    };
                var dt = db.GetDataTable(@"select * from DitDefFomat where DitDefName in ('DitPrice','DitTotal')");
                if (dt == null || dt.Rows.Count == 0)
                {
                    return;
                }

                var row = dt.Select("DitDefName='DitPrice'").FirstOrDefault();
                if (row != null)
                {
                    // Remove before Add, because Add throws on a key that is already present.
                    DitDefFomat.Remove("DitPrice");
                    DitDefFomat.Add("DitPrice", row["DitDefValue"].ToInt32IfNull());
                }
                row = dt.Select("DitDefName='DitTotal'").FirstOrDefault();
                if (row != null)
                {
                    DitDefFomat.Remove("DitTotal");
                    DitDefFomat.Add("DitTotal", row["DitDefValue"].ToInt32IfNull());
                }
                CacheManager.SetCache("DitDefFomat_" + shopId, DitDefFomat, 600);
            }
        }

        /// <summary>
        /// Every step reads and overwrites the same fields, so the order matters: unit match, then
        /// price and money, then remark, then discount, then unit prices, then tax.
        /// </summary>
        public HHOrderTaxHelper(string ptypeid, OrderDetailResult item, decimal tax, RaldalinConfig cfg, DataTable ptypeUnits)
        {
            var IsMarkPromoP = OrderImportUtil.IsMarkPromoPrice(cfg);

            // Status 1 marks a gift line, meaning product type "1" or a zero price; status 2 marks
            // a manually flagged promotion price and replaces the gift status.
            nPstatus = (item.productType == "1" || item.price.ToDecimal(0) == 0) ? 1 : 0;
            if (IsMarkPromoP)
            {
                //判断是否已经手工标记促销价
                if ((item.feeTotal.ToDecimalIfNull(0) > 0 || item.discountType == "2"))
                {
                    nPstatus = 2;
                }
            }

            // The product id is pasted into the filter text unescaped; GetPtypeUnit escapes its
            // own values, but this one is not escaped.
            var dtMunit = ptypeUnits.FilterDataTable("ptypeid='" + ptypeid + "'");

            var unitResult = GetPtypeUnit(cfg, dtMunit, ptypeid, item);

            qty = item.qty.ToDecimalIfNull(0);
            MQty = item.maxQty.ToDecimalIfNull(0);
            unitRate = unitResult.Rate;
            unitId = unitResult.unitId;

            // Convert.ToDecimal throws when ext1 is null; the second GetPtypeUnit overload always
            // sets ext1 to at least 0.
            RetailPrice = Convert.ToDecimal(unitResult.ext1);
            UBarCode = unitResult.ext2.ToStringIfNull("");

            if (tax > 0)
            {
                this.tax = tax;
            }

            // Discounted and taxed values start equal to the listed ones, so with no discount and
            // no tax they pass through unchanged.
            Price = item.price.ToDecimalIfNull(0);
            disPrice = Price;
            TaxedPrice = Price;
            Money = item.total.ToDecimalIfNull(0);
            disMoney = Money;
            TaxedMoney = disMoney;
            var comment = "";
            if (!item.buyerMemo.IsNullOrEmpty() && OrderImportUtil.isDownRowRemark(cfg))
            {
                comment = item.buyerMemo;
            }


            // Each optional part is joined with a leading space, so the remark can begin with a
            // space when no buyer memo is used.
            if (OrderImportUtil.isDownRowSKuNo(cfg))
            {
                comment = comment + " " + item.skuNo;
            }

            if (OrderImportUtil.isDownRowSkuName(cfg))
            {
                comment = comment + " " + item.productName;
            }

            if (OrderImportUtil.isDownRowSkuSpec(cfg))
            {
                comment = comment + " " + item.props;
            }

            if (OrderImportUtil.isDownRowFeeInfo(cfg) && item.couponFaceValue.ToDecimalIfNull(0) > 0)
            {
                // Coupon and promotion amounts are per unit; the total shown is the per-unit
                // amount times quantity, for example 2.5 × 4 = 10.
                var couponTotal = item.couponFaceValue.ToDecimalIfNull(0) * item.qty.ToDecimalIfNull(0);
                comment += string.Format(" 抵扣:{0}(单品),{1}(合计)", item.couponFaceValue.ToFormattedDecimal(), couponTotal.ToFormattedDecimal());
            }
            if (OrderImportUtil.isDownRowFeeInfo(cfg) && item.pmtFee.ToDecimalIfNull(0) > 0)
            {
                var pmtFeeTotal = item.pmtFee.ToDecimalIfNull(0) * item.qty.ToDecimalIfNull(0);
                comment += string.Format(" 优惠:{0}(单品),{1}(合计)", item.pmtFee.ToFormattedDecimal(), pmtFeeTotal.ToFormattedDecimal());
            }
            if (OrderImportUtil.isDownRowFeeNameInfo(cfg) && !string.IsNullOrWhiteSpace(item.discountDesc))
            {
                // The word 活动 is added only when earlier text exists, so a remark holding only the
                // activity text has no prefix.
                comment += string.IsNullOrWhiteSpace(comment) ? "" : " 活动：";
                comment += item.discountDesc;
            }
            disCount = 1M;


            var shouldSubStd = cfg.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.IsSubStandardPriceFromFee.ToString());
            var couponSum = item.couponFaceValue.ToDecimalIfNull(0) + item.pmtFee.ToDecimalIfNull(0);
            if (shouldSubStd != null && shouldSubStd.KeyValue.ToBoolean(false) && couponSum != 0)
            {
                // Coupon and promotion amounts are taken out of the line total. Example: total
                // 100, qty 4, coupon sum 2.5 gives disMoney 90, disPrice 22.5, and with price 25 a
                // discount of 0.9. A qty of 0 throws DivideByZeroException.
                disMoney = item.total.ToDecimalIfNull(0) - (couponSum * item.qty.ToDecimalIfNull(0));
                disPrice = disMoney / qty;
                if (Price != 0)
                {
                    disCount = disPrice / Price;
                    disCount = disCount.ToKeepDecimalPlaces(6);
                }
                else
                {
                    disCount = 1;
                }

                if (OrderImportUtil.isDownRowFeeInfo(cfg))
                {
                    var subFeeStr = disCount != 1 ? string.Format(" 折扣：{0}", disCount.ToKeepDecimalPlaces(6)) : "";
                    comment += subFeeStr;
                }
            }
            // Trimmed to 255 characters after all parts are added, so later parts are cut first.
            this.comment = OrderImportUtil.SubOrderCommentLength(comment, 255);

            // MatchedUnit is set only by the unit-matching overload. When it is true, the
            // auxiliary price drives the base price; for example a max price of 120 at rate 12
            // gives 10, and qty becomes MQty × rate.
            if (MatchedUnit)
            {
                MPrice = item.maxPrice.ToDecimalIfNull(0);
                MdisPrice = MPrice * disCount;
                MTaxedPrice = MdisPrice;
                Price = MPrice / unitRate;
                disPrice = Price * disCount;
                TaxedPrice = disPrice;

                //跟进辅助数量计算出数量
                qty = MQty * unitRate;
            }
            else
            {
                MPrice = Price.ToDecimalIfNull(0);
                MdisPrice = disPrice;
                MTaxedPrice = disPrice;
                MQty = qty;
            }

            // Totals are reset to before-tax values so that each tax mode starts from the
            // discounted amounts.
            TaxMoney = 0;
            TaxedPrice = disPrice;
            TaxedMoney = disMoney;

            TaxMoney = 0;
            TaxedMoney = disMoney;

            // Tax type 1 adds tax on top of the price; type 2 treats the total as tax-inclusive
            // and splits the tax out; any other value clears the tax.
            switch (cfg.OrderTaxType)
            {
                case 1:
                    PositiveCalc();
                    break;
                case 2:
                    CounterCalc();
                    break;
                default:
                    this.tax = 0;
                    checkAmount();
                    break;
            }
        }




        /// <summary>
        /// The base unit with rate 1 is used unless unit matching is on and the shop is not limited
        /// to syncing the main unit.
        /// </summary>
        public PtypeUnitAdpterResult GetPtypeUnit(RaldalinConfig cfg, DataTable dtMunit, string ptypeid, OrderDetailResult detailItemInfo)
        {
            //商品匹配开启且未开启只同步主单位
            if (OrderImportUtil.isMatchUnit(cfg) && !cfg.IsProductOnlySyncSideUnit)
            {
                return GetPtypeUnit(dtMunit, ptypeid, detailItemInfo);
            }

            var row = dtMunit.Select($" IsBase='1' ");
            decimal retailPrice = 0;
            string barCode = "";
            if (row != null && row.Length > 0)
            {
                retailPrice = row[0]["RetailPrice"].ToString().ToDecimalIfNull(0);
                barCode = row[0]["BarCode"].ToString();
            }
            return new PtypeUnitAdpterResult()
            {
                unit = ""
                ,
                unitId = "0"
                ,
                Rate = 1
                ,
                qty = detailItemInfo.qty.ToDecimalIfNull(0)
                ,
                ext1 = retailPrice
                ,
                ext2 = barCode
            };

        }

        /// <summary>
        /// Match order is unit name with rate, then unit name only, then rate only, then the base
        /// unit. Only the first three set MatchedUnit, and the first matching row wins.
        /// </summary>
        public PtypeUnitAdpterResult GetPtypeUnit(DataTable dtMunit, string ptypeid, OrderDetailResult detailItemInfo)
        {
            var dt = dtMunit;

            var reSult = new PtypeUnitAdpterResult()
            {
                unit = ""
                ,
                unitId = "0"
                ,
                Rate = 1
                ,
                qty = detailItemInfo.qty.ToDecimalIfNull(0)
                ,
                ext1 = 0
            };
            if (dt == null || dt.Rows.Count == 0)
            {
                return reSult;
            }

            // Single quotes are doubled because the values are written into DataTable.Select
            // filter text.
            var maxUnit = (detailItemInfo.maxUnit ?? "").Replace("'", "''");
            var maxRate = (detailItemInfo.maxUnitRate ?? "").Replace("'", "''");
            //优先匹配单位和换算率
            var row = dt.Select($" Unit1='{ maxUnit }' and   URate='{ maxRate }' ");
            if (row != null && row.Length > 0)
            {
                reSult.unit = row[0]["Unit1"].ToString();
                reSult.unitId = row[0]["Ordid"].ToString();
                // A rate that does not parse becomes 0, and the constructor's later division by
                // unitRate would then throw.
                reSult.Rate = row[0]["URate"].ToString().ToDecimalIfNull(0);
                reSult.ext1 = row[0]["RetailPrice"].ToString().ToDecimalIfNull(0);
                reSult.ext2 = row[0]["BarCode"].ToString();
                MatchedUnit = true;
                return reSult;
            }
            //优先匹配单位
            row = dt.Select($"  Unit1='{ maxUnit }' ");
            if (row != null && row.Length > 0)
            {
                reSult.unit = row[0]["Unit1"].ToString();
                reSult.unitId = row[0]["Ordid"].ToString();
                reSult.Rate = row[0]["URate"].ToString().ToDecimalIfNull(0);
                reSult.ext1 = row[0]["RetailPrice"].ToString().ToDecimalIfNull(0);
                reSult.ext2 = row[0]["BarCode"].ToString();
                MatchedUnit = true;
                return reSult;
            }
            //优先匹配换算率
            row = dt.Select($" URate='{ maxRate }' ");
            if (row != null && row.Length > 0)
            {
                reSult.unit = row[0]["Unit1"].ToString();
                reSult.unitId = row[0]["Ordid"].ToString();
                reSult.Rate = row[0]["URate"].ToString().ToDecimalIfNull(0);
                reSult.ext1 = row[0]["RetailPrice"].ToString().ToDecimalIfNull(0);
                reSult.ext2 = row[0]["BarCode"].ToString();
                MatchedUnit = true;
                return reSult;
            }
            //默认使用主单位
            row = dt.Select($" IsBase='1' ");
            if (row != null && row.Length > 0)
            {
                reSult.unit = row[0]["Unit1"].ToString();
                reSult.unitId = row[0]["Ordid"].ToString();
                reSult.Rate = row[0]["URate"].ToString().ToDecimalIfNull(0);
                reSult.ext1 = row[0]["RetailPrice"].ToString().ToDecimalIfNull(0);
                reSult.ext2 = row[0]["BarCode"].ToString();
                return reSult;
            }
            return reSult;
        }

        /// <summary>
        /// 价内税
        /// </summary>
        public void PositiveCalc()
        {
            // A zero tax returns early, so tax is not scaled to a fraction on that path.
            if (tax == 0)
            {
                return;
            }

            // Example: disPrice 10 at tax 13 gives a taxed price of 11.3, and tax is stored
            // afterwards as 0.13.
            TaxedPrice = disPrice + disPrice * (tax / 100);
            MTaxedPrice = MdisPrice + MdisPrice * (tax / 100);
            TaxedMoney = disMoney + disMoney * (tax / 100);
            TaxMoney = disMoney * (tax / 100);
            checkAmount();
            tax = tax / 100;
        }

        /// <summary>
        /// 价外税
        /// </summary>
        public void CounterCalc()
        {
            if (tax == 0)
            {
                return;
            }

            var rate = tax / 100;
            TaxedPrice = disPrice;
            // Tax is split out of the taxed total. Example: 113 at 13% gives disMoney 100.00 and
            // TaxMoney 13.00. Qty or MQty of 0 makes the divisions below throw.
            disMoney = TaxedMoney / (1M + rate);
            disMoney = disMoney.ToKeepDecimalPlaces(2);
            TaxMoney = TaxedMoney - disMoney;
            disPrice = disMoney / qty;
            disPrice = disPrice.ToKeepDecimalPlaces(6);

            MdisPrice = disMoney / MQty;
            MdisPrice = MdisPrice.ToKeepDecimalPlaces(6);

            tax = tax / 100;

            if (disCount != 1 && disCount != 0)
            {
                // The listed total is recovered by dividing out the discount; for example 90 at a
                // discount of 0.9 gives 100.
                Money = disMoney / disCount;
                Price = Money / qty;
                Price = Price.ToKeepDecimalPlaces(6);

                MPrice = Money / MQty;
                MPrice = MPrice.ToKeepDecimalPlaces(6);
            }
            else if (disCount == 1)
            {
                Money = disMoney;
                Price = disPrice;
                MPrice = MdisPrice;
            }
            checkAmount();
        }

        protected void checkAmount()
        {
        }

        /// <summary>
        /// Loads a saved line from the database, and when the auxiliary quantity or the unit was
        /// edited, recalculates the amounts using the shop's total decimal places.
        /// </summary>
        public static HHOrderTaxHelper GetBackTaxHelper(IDataBase db, int shopId, global::RALDALIN.Client.Model.APIParam.ParamCallBackDetail param, DataRow row, DataRow unitRow, int PStutas = 0)
        {
            var helper = new HHOrderTaxHelper(db, shopId);
            helper.qty = row["Qty"].ToDecimalIfNull(0);
            helper.MQty = row["AssQty"].ToDecimalIfNull(0);

            helper.unitId = row["unit"].ToString();
            helper.Price = row["Price"].ToDecimalIfNull(0);
            helper.Money = row["Total"].ToDecimalIfNull(0);
            helper.RetailPrice = row["RetailPrice"].ToDecimalIfNull(0);
            helper.unitRate = row["UnitRate"].ToDecimalIfNull(0);

            helper.disCount = row["Discount"].ToDecimalIfNull(0);
            helper.disPrice = row["DiscountPrice"].ToDecimalIfNull(0);
            helper.disMoney = row["DiscountTotal"].ToDecimalIfNull(0);

            helper.MPrice = row["AssPrice"].ToDecimalIfNull(0);
            helper.MdisPrice = row["AssDiscountPrice"].ToDecimalIfNull(0);
            helper.MTaxedPrice = row["AssTaxPrice"].ToDecimalIfNull(0);

            helper.tax = row["Tax"].ToDecimalIfNull(0);
            helper.TaxedPrice = row["TaxPrice"].ToDecimalIfNull(0);
            helper.TaxMoney = row["TaxTotal"].ToDecimalIfNull(0);
            helper.TaxedMoney = row["Tax_Total"].ToDecimalIfNull(0);
            helper.RetailPrice = helper.RetailPrice == 0 ? unitRow["RetailPrice"].ToDecimalIfNull(0) : helper.RetailPrice;

            //检查是否是否只修改了辅单位
            var assQty = param.assQty.ToDecimalIfNull(0);
            if (helper.MQty != assQty || unitRow["Ordid"].ToString() != helper.unitId)
            {
                var totalDecimal = helper.DitDefFomat["DitTotal"];
                helper.IsUpdate = true;
                helper.MQty = assQty;
                helper.qty = param.qty.ToDecimalIfNull(0);
                // For the base unit, unit prices equal base prices. When the rate changed,
                // auxiliary prices are base price × new rate. When the rate is the same, money
                // comes from auxiliary qty × auxiliary price.
                if (unitRow["IsBase"].ToString() == "1")
                {
                    helper.Money = helper.qty * helper.Price;
                    helper.MPrice = helper.Price;
                    helper.MdisPrice = helper.disPrice;
                    helper.MTaxedPrice = helper.TaxedPrice;
                }
                else if (helper.unitRate != unitRow["URate"].ToDecimalIfNull(0))
                {

                    helper.Money = helper.qty * helper.Price;
                    helper.MPrice = helper.Price * unitRow["URate"].ToDecimalIfNull(0);
                    helper.MdisPrice = helper.disPrice * unitRow["URate"].ToDecimalIfNull(0);
                    helper.MTaxedPrice = helper.TaxedPrice * unitRow["URate"].ToDecimalIfNull(0);
                }
                else
                {
                    helper.Money = helper.MQty * helper.MPrice;
                }
                helper.Money = helper.Money.ToKeepDecimalPlaces(totalDecimal);

                helper.disMoney = helper.Money * helper.disCount;
                helper.disMoney = helper.disMoney.ToKeepDecimalPlaces(totalDecimal);

                if (helper.TaxedPrice > 0)
                {
                    // Tax may be stored as a percent such as 13 or as a fraction such as 0.13;
                    // values of 1 or more are treated as percent. A real rate of exactly 1% stored
                    // as 0.01 stays as it is.
                    helper.tax = helper.tax >= 1 ? helper.tax / 100 : helper.tax;
                    helper.TaxedMoney = helper.disMoney * (1 + helper.tax);
                    helper.TaxedMoney = helper.TaxedMoney.ToKeepDecimalPlaces(totalDecimal);
                    helper.TaxMoney = helper.TaxedMoney - helper.disMoney;
                }
                helper.unitId = unitRow["Ordid"].ToString();
                helper.unitRate = unitRow["URate"].ToDecimalIfNull(0);
            }
            // Gift lines (status 1) have every amount and price zeroed, but quantities are kept.
            if (PStutas == 1)
            {
                helper.Money = 0;
                helper.disMoney = 0;
                helper.disPrice = 0;
                helper.TaxedMoney = 0;
                helper.TaxedPrice = 0;
                helper.TaxMoney = 0;
                helper.MPrice = 0;
                helper.MdisPrice = 0;
                helper.MTaxedPrice = 0;
            }
            return helper;
        }
    }

    public class HHReturnedOrderDetailHelper : HHOrderDetailHelper
    {
        /// <summary>
        /// Adds the SKU number and name to the remark only when multi-goods matching is on, leaving
        /// out blank values.
        /// </summary>
        public string GetCommentStr(RaldalinConfig cfg, returnedItemsResult item)
        {
            string sComment = "";

            if (cfg.IsOpenMatchMutiGoods && !string.IsNullOrWhiteSpace(item.skuNo))
            {
                sComment += " sku编号：" + item.skuNo;
            }
            if (cfg.IsOpenMatchMutiGoods && !string.IsNullOrWhiteSpace(item.skuName))
            {
                sComment += " sku名称：" + item.skuName;
            }
            return sComment;
        }
    }
}
