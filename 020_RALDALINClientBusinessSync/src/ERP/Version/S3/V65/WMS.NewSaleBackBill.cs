/*
 * Builds S3 ERP sales-return bills and purchase bills from warehouse callback data. The first
 * AddSaleBackBill overload resolves each callback line to an ERP product by its external code and
 * takes prices straight from the callback through setHelper. The second matches each line against
 * the rows of a DataSet describing an original sale bill, with the header in table 0 and the
 * details in table 1, and links the return line back to that sale line. Both overloads read the
 * header identities from param.raldalinConfigErp, so that object must be filled before they run.
 * AddBuyBill rejects duplicate bill numbers, loads that configuration, builds and submits the
 * bill, and records the outcome on the upload record.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Msg.Push;
using RALDALIN.SDK;
using RALDALIN.SDK.FxS3.ModelParam;
using RALDALIN.SDK.FxS3.ModelResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V65
{
    public partial class WMS : Interface.IWMS
    {
        /// <summary>
        /// 新增销售退货单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="erpNumber"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public virtual FxERPS3SaleBackIndex AddSaleBackBill(IDataBase db, int shopID, string erpNumber, ParamAddCallBack param)
        {
            // Each callback detail becomes one return line; an empty list yields a bill with no
            // details and all totals left at zero.
            var details = param.detail;
            FxERPS3SaleBackIndex saleBack = new FxERPS3SaleBackIndex();
            saleBack.BillCode = erpNumber;
            // The employee record id fills both EID and Maker, and the department full name is
            // reused for the employee, maker and department names.
            saleBack.EID = param.raldalinConfigErp.EtypeInfo.Erec.ToInt32IfNull();
            saleBack.EFullName = param.raldalinConfigErp.EtypeInfo.DFullName;
            saleBack.IsIni = false;
            // BillType comes from the class's SaleOrderReturnBilltype value, converted to an
            // integer.
            saleBack.BillType = SaleOrderReturnBilltype.ToInt32IfNull();
            saleBack.SID = param.raldalinConfigErp.KtypeInfo.SId.ToInt32IfNull();
            saleBack.SFullName = param.raldalinConfigErp.KtypeInfo.StypeName;
            saleBack.KInID = param.raldalinConfigErp.KtypeInfo.Krec.ToInt32IfNull();
            saleBack.KInFullName = param.raldalinConfigErp.KtypeInfo.KFullName;
            saleBack.BillDate = param.billDate;
            saleBack.Maker = param.raldalinConfigErp.EtypeInfo.Erec.ToInt32IfNull();
            saleBack.MakerName = param.raldalinConfigErp.EtypeInfo.DFullName;
            saleBack.DID = param.raldalinConfigErp.EtypeInfo.Did.ToInt32IfNull();
            saleBack.DFullName = param.raldalinConfigErp.EtypeInfo.DFullName;
            //备注规则
            var summaryOrComment = GetSummaryOrComment(param.RaldalinConfig.SummaryOrComment,
                strBackRemark + param.remark);
            // The two are mapped crosswise: Explain takes the "Comment" entry and Comment takes
            // the "Summary" entry. The text split by the remark rule is strBackRemark followed by
            // param.remark.
            saleBack.Explain = summaryOrComment["Comment"];
            saleBack.Comment = summaryOrComment["Summary"];
            //检查方式
            saleBack.CheckIndex = 1;
            // The same business-unit record supplies both the billing unit (BID) and the dealing
            // unit (DealBID).
            saleBack.BID = param.raldalinConfigErp.BtypeInfo.Brec.ToInt32IfNull();
            saleBack.BFullName = param.raldalinConfigErp.BtypeInfo.BFullName;
            saleBack.DealBID = param.raldalinConfigErp.BtypeInfo.Brec.ToInt32IfNull();
            saleBack.DealBName = param.raldalinConfigErp.BtypeInfo.BFullName;
            saleBack.AID = 0;
            saleBack.CID = param.raldalinConfigErp.BtypeInfo.CID.ToInt32IfNull();
            saleBack.CFullName = "";
            // Money and quantity totals start at zero and are accumulated once per line at the end
            // of the loop, while the header Discount and Rate start at 1.
            saleBack.TotalInMoney = 0;
            saleBack.NTotalInMoney = 0;
            saleBack.TotalMoney = 0;
            saleBack.NTotalMoney = 0;
            saleBack.PreferenceMoney = 0;
            saleBack.NPreferenceMoney = 0;
            saleBack.Tax = 0;
            saleBack.Discount = 1;
            saleBack.Rate = 1;
            saleBack.TotalQty = 0;
            saleBack.MultAType = new List<MultATypeItem>();
            saleBack.IsStockAlarmCheckPass = false;
            saleBack.VipId = 0;
            saleBack.DiscountMoney = 0;
            saleBack.NDiscountMoney = 0;
            saleBack.ServiceDiscountMoney = "0";
            saleBack.NServiceDiscountMoney = "0";
            saleBack.TaxMoney = 0;
            saleBack.NTaxMoney = 0;
            saleBack.CostSale = false;
            // BID and BillDate must already be set here, because GetAlertday is called with both
            // of them.
            saleBack.AlertDay = GetAlertday(db, saleBack.BID.ToString(), saleBack.BillDate);
            saleBack.PrePriceNum = 0;
            saleBack.Details = new List<FxERPS3SaleBackDetailsItem>();
            saleBack.SkipCostPrice = false;
            //启用生产日期
            var IsSetDate = this.IsSetDate(param.RaldalinConfig.ExtInfo);
            var product = SyncFactory.GetProduct(shopID.ToString());
            // The counter gives each detail a 1-based __RowIndex in callback order.
            var index = 1;
            foreach (var item in details)
            {
                // Only the first ERP product matched by the external code is used; if there is no
                // match, the whole bill fails with code -2.
                var skus = product.GetErpProductByEcNo(db, shopID, new List<string> { item.skuNo });
                var sku = skus?.FirstOrDefault();
                if (sku == null)
                    throw new CustomEx.WMSException(-2, "ERP中找不到商品编号:" + item.skuNo);
                // The product id is wrapped in single quotes before the unit lookup, and GetUnit
                // then picks the unit row for this line, which supplies UnitsId and UnitRate.
                var unitlist = product.GetProductUnitByPtypeId(db, "'" + sku.ERPType + "'");
                var unitrow = GetUnit(sku.ERPType, unitlist, new List<ParamCallBackDetail> { item });
                //设置的默认单位
                IxsaVanS3PriceHelper helper = new IxsaVanS3PriceHelper();
                // setHelper fills every price, total and quantity from the callback line,
                // including the fallbacks for discount and tax figures that are missing.
                setHelper(item, helper);
                helper.MUID = unitrow["UnitsId"].ToString();
                helper.MUnitRate = unitrow["UnitRate"].ToDecimalIfNull(1);
                //辅助单位转换
                var subunit = unitlist.Select("RateType=1").FirstOrDefault();
                if (subunit != null)
                {
                    helper.nUnitRate = subunit["UnitRate"].ToDecimalIfNull();
                    if (helper.nUnitRate > 0)
                    {
                        helper.nQty = helper.Qty / helper.nUnitRate;
                        helper.nUnitID = subunit["UnitsId"].ToInt32IfNull();
                    }
                }
                var money = new FxERPS3SaleBackDetailsItem();
                money.__RowIndex = index;
                index++;
                money.KID = param.raldalinConfigErp.KtypeInfo.Krec.ToInt32IfNull();
                money.KFullName = param.raldalinConfigErp.KtypeInfo.KFullName;
                money.CargoID = param.raldalinConfigErp.KtypeInfo.CargoId.ToInt32IfNull();
                money.CargofullName = "";
                money.PID = sku.ERPType.ToInt32IfNull();
                money.CostingMethod = 0;
                money.UserCode = sku.ErpProductNo;
                money.FullName = sku.ErpProductName;
                money.IsService = sku.IsService.ToBoolean(false);
                money.Qty = helper.Qty;
                money.MQty = helper.MQty;
                money.Tax = helper.Tax;
                money.Discount = helper.Discount;
                money.DiscountTotal = helper.DiscountTotal;
                money.NDiscountTotal = helper.NDiscountTotal;
                money.TaxTotal = helper.TaxTotal;
                money.NTaxTotal = helper.NTaxTotal;
                money.Total = helper.Total;
                money.NTotal = helper.NTotal;
                money.TaxMoney = helper.TaxMoney;
                money.NTaxMoney = helper.NTaxMoney;
                money.Price = helper.Price;
                money.NPrice = helper.NPrice;
                money.MPrice = helper.MPrice;
                money.NMPrice = helper.NMPrice;
                money.DiscountPrice = helper.DiscountPrice;
                money.MDiscountPrice = helper.MDiscountPrice;
                money.NDiscountPrice = helper.NDiscountPrice;
                money.NMDiscountPrice = helper.NMDiscountPrice;
                money.TaxPrice = helper.TaxPrice;
                money.MTaxPrice = helper.MTaxPrice;
                money.NTaxPrice = helper.NTaxPrice;
                money.NMTaxPrice = helper.NMTaxPrice;
                money.MUID = helper.MUID.ToInt32IfNull();
                money.MUnitRate = helper.MUnitRate;
                money.MUnitMsg = "";
                // Batch-tracked products (IsJobNumber == 1) always take the batch number and
                // dates. Other products get an empty batch number and take dates only when
                // IsSetDate is on.
                if (sku.IsJobNumber == 1)
                {
                    money.GoodsNumber = item.batchNumber;
                    money.ProduceDate = item.manufactureDate;
                    money.ValidDate = item.validityDate;
                }
                else
                {
                    money.GoodsNumber = "";
                    money.ProduceDate = IsSetDate ? item.manufactureDate : "";
                    money.ValidDate = IsSetDate ? item.validityDate : "";
                }
                // The line remark is passed through SubOrderCommentLength with a limit of 255.
                money.Remarks = OrderImportUtil.SubOrderCommentLength(item.remark, 255);
                money.UID = sku.unitId.ToInt32IfNull();
                money.FloatUID = helper.nUnitID;
                money.FloatUnitMsg = "";
                money.FloatUnit = "";
                money.FloatQty = helper.nQty;
                money.FloatUnitRate = helper.nUnitRate.ToInt32IfNull();
                money.IsInputCostPrice = true;
                money.InputCostPrice = "0";
                money.GoodsCostPrice = 0;
                // The gift flag is derived from the callback line's goodsStatus.
                money.IsGift = GoodsIsGift(item.goodsStatus);
                money.PriceSource = "";
                money.PromotionIDs = "";
                money.IfPromotion = false;
                money.ReferCostPrice = 0;
                money.PriceRuleID = 0;
                money.PriceDetailID = "0";
                money.PriceStyle = "0";
                saleBack.Details.Add(money);
                // Header totals are plain sums of the line values. For example, lines with Qty 3
                // and Qty 5 give TotalQty 8, and TotalMoney adds each line's Total in the same
                // way.
                saleBack.TotalMoney += money.Total;
                saleBack.NTotalMoney += money.NTotal;
                saleBack.DiscountMoney += money.DiscountTotal;
                saleBack.NDiscountMoney += money.NDiscountTotal;
                saleBack.TaxMoney += money.TaxMoney;
                saleBack.NTaxMoney += money.NTaxMoney;
                saleBack.TotalQty = saleBack.TotalQty + money.Qty;
            }
            return saleBack;
        }
        /// <summary>
        /// Copies callback values into the helper, setting each N-prefixed field equal to its plain
        /// counterpart. Values that are missing or unparsable become 0, except Discount, which
        /// becomes 1. A discount or taxed figure of 0 falls back to the figure one step earlier.
        /// For example, price 10 with no disPrice and no taxedPrice gives DiscountPrice 10 and
        /// TaxPrice 10.
        /// </summary>
        private static void setHelper(ParamCallBackDetail item, IxsaVanS3PriceHelper helper)
        {
            helper.Price = helper.NPrice = item.price.ToDecimalIfNull(0);
            helper.MPrice = helper.NMPrice = item.assPrice.ToDecimalIfNull(0);
            helper.Total = helper.NTotal = item.total.ToDecimalIfNull(0);
            helper.MQty = item.assQty.ToDecimalIfNull(0);
            helper.Qty = item.qty.ToDecimalIfNull(0);
            helper.Discount = item.discount.ToDecimalIfNull(1);
            // This must run before the TaxPrice line, because that line falls back to the
            // DiscountPrice set here.
            helper.DiscountPrice = helper.NDiscountPrice = item.disPrice.ToDecimalIfNull(0) == 0 ? helper.Price : item.disPrice.ToDecimalIfNull(0);
            // A zero or missing disMoney falls back to Total, and TaxTotal below falls back to
            // this value in turn.
            helper.DiscountTotal = helper.NDiscountTotal = item.disMoney.ToDecimalIfNull(0) == 0 ? helper.Total : item.disMoney.ToDecimalIfNull(0);
            // The auxiliary discount price has no fallback, so it stays 0 when mDisPrice is
            // absent. In that case MTaxPrice also ends up 0 unless mTaxedPrice is given.
            helper.MDiscountPrice = helper.NMDiscountPrice = item.mDisPrice.ToDecimalIfNull(0);
            helper.Tax = item.tax.ToDecimalIfNull(0);
            helper.TaxPrice = helper.NTaxPrice = item.taxedPrice.ToDecimalIfNull(0) == 0 ? helper.DiscountPrice : item.taxedPrice.ToDecimalIfNull(0);
            helper.TaxMoney = helper.NTaxMoney = item.taxMoney.ToDecimalIfNull(0);
            helper.TaxTotal = helper.NTaxTotal = item.taxedMoney.ToDecimalIfNull(0) == 0 ? helper.DiscountTotal : item.taxedMoney.ToDecimalIfNull(0);
            helper.MTaxPrice = helper.NMTaxPrice = item.mTaxedPrice.ToDecimalIfNull(0) == 0 ? helper.MDiscountPrice : item.mTaxedPrice.ToDecimalIfNull(0);
        }

        /// <summary>
        /// 新增销售退货单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="erpNumber"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public FxERPS3SaleBackIndex AddSaleBackBill(IDataBase db, int shopID, string erpNumber, DataSet ds, ParamCallBack param)
        {
            // Table 0 is read as the source bill's header and table 1 as its detail rows; both
            // tables must exist.
            var details = param.detail;
            var headerTable = ds.Tables[0];
            var detailTable = ds.Tables[1];

            FxERPS3SaleBackIndex saleBack = new FxERPS3SaleBackIndex();
            saleBack.BillCode = erpNumber;
            saleBack.EID = param.raldalinConfigErp.EtypeInfo.Erec.ToInt32IfNull();
            saleBack.EFullName = param.raldalinConfigErp.EtypeInfo.DFullName;
            saleBack.IsIni = false;
            saleBack.BillType = SaleOrderReturnBilltype.ToInt32IfNull();
            saleBack.SID = param.raldalinConfigErp.KtypeInfo.SId.ToInt32IfNull();
            saleBack.SFullName = param.raldalinConfigErp.KtypeInfo.StypeName;
            saleBack.KInID = param.raldalinConfigErp.KtypeInfo.Krec.ToInt32IfNull();
            saleBack.KInFullName = param.raldalinConfigErp.KtypeInfo.KFullName;
            saleBack.BillDate = param.billDate;
            saleBack.Maker = param.raldalinConfigErp.EtypeInfo.Erec.ToInt32IfNull();
            saleBack.MakerName = param.raldalinConfigErp.EtypeInfo.DFullName;
            saleBack.DID = param.raldalinConfigErp.EtypeInfo.Did.ToInt32IfNull();
            saleBack.DFullName = param.raldalinConfigErp.EtypeInfo.DFullName;
            //备注规则
            var summaryOrComment = GetSummaryOrComment(param.RaldalinConfig.SummaryOrComment,
                strBackRemark + param.remark);
            saleBack.Explain = summaryOrComment["Comment"];
            saleBack.Comment = summaryOrComment["Summary"];
            //检查方式
            saleBack.CheckIndex = 1;
            //草稿单
            saleBack.Draft = false;
            saleBack.BID = param.raldalinConfigErp.BtypeInfo.Brec.ToInt32IfNull();
            saleBack.BFullName = param.raldalinConfigErp.BtypeInfo.BFullName;
            saleBack.DealBID = param.raldalinConfigErp.BtypeInfo.Brec.ToInt32IfNull();
            saleBack.DealBName = param.raldalinConfigErp.BtypeInfo.BFullName;
            saleBack.AID = 0;
            // Unlike the first overload, CID comes from the first header row, so the header table
            // must contain at least one row.
            saleBack.CID = headerTable.Rows[0]["CID"].ToInt32IfNull();
            saleBack.CFullName = "";
            saleBack.TotalInMoney = 0;
            saleBack.NTotalInMoney = 0;
            saleBack.TotalMoney = 0;
            saleBack.NTotalMoney = 0;
            saleBack.PreferenceMoney = 0;
            saleBack.NPreferenceMoney = 0;
            saleBack.Tax = 0;
            saleBack.Discount = 1;
            saleBack.Rate = 1;
            saleBack.TotalQty = 0;
            saleBack.MultAType = new List<MultATypeItem>();
            saleBack.IsStockAlarmCheckPass = false;
            saleBack.VipId = 0;
            saleBack.DiscountMoney = 0;
            saleBack.NDiscountMoney = 0;
            saleBack.ServiceDiscountMoney = "0";
            saleBack.NServiceDiscountMoney = "0";
            saleBack.TaxMoney = 0;
            saleBack.NTaxMoney = 0;
            saleBack.CostSale = false;
            saleBack.AlertDay = GetAlertday(db, saleBack.BID.ToString(), saleBack.BillDate);
            saleBack.PrePriceNum = 0;
            saleBack.Details = new List<FxERPS3SaleBackDetailsItem>();
            saleBack.SkipCostPrice = false;

            var product = SyncFactory.GetProduct(shopID.ToString());
            DataRow[] drs = null;
            var index = 1;
            foreach (var item in details)
            {
                // The match result is cleared on every pass so that rows matched for one item are
                // never reused for the next.
                drs = null;
                // When the callback carries an ERP detail id, the match is first tried on both Id
                // and UserCode. It falls back to UserCode alone when the id is absent or matches
                // nothing. An item with no match at all fails the bill with code -2.
                if (!item.erpdetailId.IsNullOrWhiteSpace())
                {
                    drs = detailTable.Select("Id='" + item.erpdetailId + "' and UserCode='" + EscapeFilterLiteral(item.skuNo) + "'");
                }
                if (drs == null || drs.Count() <= 0)
                {
                    drs = detailTable.Select("UserCode='" + EscapeFilterLiteral(item.skuNo) + "'");
                }
                if (drs == null || drs.Count() <= 0)
                    throw new CustomEx.WMSException(-2, "ERP中找不到商品编号:" + item.skuNo);
                // Units are looked up for the product of the first matching row, and GetUnit picks
                // the unit row for this item.
                var unitlist = product.GetProductUnitByPtypeId(db, "'" + drs[0]["PID"].ToString() + "'");
                var unitRow = GetUnit(drs[0]["PID"].ToString(), unitlist, new List<ParamCallBackDetail> { item });

                // Among several matching rows, the one whose SaleUnitName equals the chosen unit's
                // name is preferred; otherwise the first row is used.
                var dr = drs.Where(p => p["SaleUnitName"].ToString() == unitRow["UnitName"].ToString()).FirstOrDefault();
                if (dr == null)
                {
                    dr = drs[0];
                }
                //设置的默认单位
                IxsaVanS3PriceHelper helper = new IxsaVanS3PriceHelper(db, shopID).GetBuyBillPrice(item, dr, unitRow);

                var money = new FxERPS3SaleBackDetailsItem();
                money.__RowIndex = index;
                index++;
                money.KID = param.raldalinConfigErp.KtypeInfo.Krec.ToInt32IfNull();
                money.KFullName = param.raldalinConfigErp.KtypeInfo.KFullName;
                money.CargoID = param.raldalinConfigErp.KtypeInfo.CargoId.ToInt32IfNull();
                money.CargofullName = "";
                // Product id, code, name, service flag and base unit are taken from the matched
                // source row, not from a product lookup.
                money.PID = dr["PID"].ToInt32IfNull();
                money.CostingMethod = 0;
                money.UserCode = dr["UserCode"].ToString();
                money.FullName = dr["FullName"].ToString();
                money.IsService = dr["IsService"].ToBoolean(false);
                money.Qty = helper.Qty;
                money.MQty = helper.MQty;
                money.Tax = helper.Tax;
                money.Discount = helper.Discount;
                money.DiscountTotal = helper.DiscountTotal;
                money.NDiscountTotal = helper.NDiscountTotal;
                money.TaxTotal = helper.TaxTotal;
                money.NTaxTotal = helper.TaxTotal;
                money.Total = helper.Total;
                money.NTotal = helper.NTotal;
                money.TaxMoney = helper.TaxMoney;
                money.NTaxMoney = helper.NTaxMoney;
                money.Price = helper.Price;
                money.NPrice = helper.NPrice;
                money.MPrice = helper.MPrice;
                money.NMPrice = helper.NMPrice;
                money.DiscountPrice = helper.DiscountPrice;
                money.MDiscountPrice = helper.MDiscountPrice;
                money.NDiscountPrice = helper.NDiscountPrice;
                money.NMDiscountPrice = helper.NMDiscountPrice;
                money.TaxPrice = helper.TaxPrice;
                money.MTaxPrice = helper.MTaxPrice;
                money.NTaxPrice = helper.NTaxPrice;
                money.NMTaxPrice = helper.NMTaxPrice;
                money.MUID = helper.MUID.ToInt32IfNull();
                money.MUnitRate = helper.MUnitRate;
                money.MUnitMsg = "";
                // Batch number and dates are copied only when the source row's IfUseGoodsNum is
                // "1"; otherwise they are not set in this method.
                if (dr["IfUseGoodsNum"].ToString() == "1")
                {
                    money.GoodsNumber = item.batchNumber;
                    money.ProduceDate = item.manufactureDate;
                    money.ValidDate = item.validityDate;
                }
                money.Remarks = OrderImportUtil.SubOrderCommentLength(item.remark, 255);
                money.UID = dr["UID"].ToInt32IfNull();
                money.FloatUID = helper.nUnitID;
                money.FloatUnitMsg = "";
                money.FloatUnit = "";
                money.FloatQty = helper.nQty;
                money.FloatUnitRate = helper.nUnitRate.ToInt32IfNull();
                money.IsInputCostPrice = true;
                money.InputCostPrice = "0";
                money.GoodsCostPrice = 0;
                money.IsGift = GoodsIsGift(item.goodsStatus);
                money.PriceSource = "";
                money.PromotionIDs = "";
                money.IfPromotion = false;
                money.ReferCostPrice = 0;
                money.PriceRuleID = 0;
                money.PriceDetailID = "0";
                money.PriceStyle = "0";

                // The original sale line is looked up again by Id alone. When found, the return
                // line is linked to it through OldBillID, OldBillNumberID and OldBillType
                // (SaleBilltype), and the default PriceStyle "0" is replaced by the source line's
                // value. Items without an ERP detail id stay unlinked.
                dr = item.erpdetailId.IsNullOrWhiteSpace() ? null : detailTable.Select("Id=" + item.erpdetailId).FirstOrDefault();
                if (dr != null)
                {
                    money.OldBillID = dr["Id"].ToInt32IfNull();
                    money.OldBillNumberID = dr["BillNumberID"].ToInt32IfNull();
                    money.OldBillType = SaleBilltype.ToInt32IfNull();
                    money.PriceStyle = dr["PriceStyle"].ToString();
                }
                saleBack.Details.Add(money);
                // The header totals accumulate exactly as in the first overload.
                saleBack.TotalMoney += money.Total;
                saleBack.NTotalMoney += money.NTotal;
                saleBack.DiscountMoney += money.DiscountTotal;
                saleBack.NDiscountMoney += money.NDiscountTotal;
                saleBack.TaxMoney += money.TaxMoney;
                saleBack.NTaxMoney += money.NTaxMoney;
                saleBack.TotalQty = saleBack.TotalQty + money.Qty;
            }
            return saleBack;
        }

        /// <summary>
        /// 购货单创建(退款单)
        /// </summary>
        /// <returns></returns>
        public override string AddBuyBill(IDataBase db, int shopId, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {
            // A bill number supplied by the caller is used as is; otherwise one is derived from
            // the WMS bill number by GetBillNumber.
            var erpBillNo = param.ERPBillNo;
            if (erpBillNo.IsNullOrEmpty()) erpBillNo = GetBillNumber(db, shopId, param.WMSBillNo);
            // If any purchase-bill index row already exists under this number, the call stops with
            // the StopCallBack code and carries the existing number in the exception.
            var resultCount = GetBillIndex(db, erpBillNo, BuyBilltype);
            if (resultCount != null && resultCount.Tables.Count > 0 && resultCount.Tables[0].Rows.Count > 0)
                throw new CustomEx.WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + erpBillNo, erpBillNo);
            // The ERP configuration is resolved from the caller's store, employee and user and
            // stored on param. This has to happen before the bill is built, because the builder
            // reads param.raldalinConfigErp.
            var ptype = new ParamConfig();
            ptype.shopId = shopId;
            ptype.storageNo = param.storageNo;
            ptype.empNo = param.empNo;
            ptype.userNo = param.userNo;
            ptype.userName = param.userName;
            param.raldalinConfigErp = GetErpConfig(db, ptype, param.RaldalinConfig);
            try
            {
                var ixsaVanBuyIndex = AddBuyBill(db, shopId, erpBillNo, param);
                // Only an isDraft value of "2" counts as a draft. In that case the string "false"
                // is written to Draft on the header and on every detail, and the flag is passed on
                // to ToS3APIBuyBill.
                var isDraft = param.isDraft == "2";
                if (isDraft)
                {
                    ixsaVanBuyIndex.Draft = "false";
                    ixsaVanBuyIndex.Details.ForEach(p => { p.Draft = "false"; });
                }
                var callBackResult = ToS3APIBuyBill(db, raldalinUpOrder.ShopId, ixsaVanBuyIndex, isDraft);
                // A submission fails when it returns any error or when it returns a BillNumberid
                // of 0. In either case the message is stored on the upload record, IsSync is set
                // to 3, and a WMSException carrying the result's code is thrown.
                if (callBackResult.Errors != null && callBackResult.Errors.Count > 0)
                {
                    raldalinUpOrder.Message = callBackResult.Errors[0].ErrorMessage;
                    raldalinUpOrder.IsSync = 3;
                    throw new CustomEx.WMSException(callBackResult.Code,
                        "单据回调失败。" + callBackResult.Errors[0].ErrorMessage);
                }
                if (callBackResult.Result.BillNumberid == 0)
                {
                    raldalinUpOrder.Message = callBackResult.Result.Message;
                    raldalinUpOrder.IsSync = 3;
                    throw new CustomEx.WMSException(callBackResult.Code,
                        "单据回调失败。" + callBackResult.Result.Message);
                }
            }
            catch (CustomEx.WMSException wex)
            {
                // Both catch blocks rethrow, so every failure reaches the caller and the callback
                // numbers below are never written.
                throw wex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // These fields are set only after a successful submission, and they record both the
            // WMS bill number and the ERP bill number that was used.
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = erpBillNo;
            return erpBillNo;
        }
    }
}
