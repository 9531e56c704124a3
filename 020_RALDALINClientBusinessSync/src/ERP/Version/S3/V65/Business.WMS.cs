/*
 * Turns a warehouse callback into ERP S3 bills and submits them. AddBuyBillByOrder builds a
 * purchase inbound bill from an order's header and detail tables plus the callback's detail lines:
 * it resolves units and prices per line and adds each line's amounts to the header totals.
 * ToS3APIBuyBill and ToS3APISaleBackBill submit a finished bill through the 2.0 SDK, passing on a
 * flag that says whether to pass it. SaleOrderReturnCallBack loads a sale return order and stops
 * early unless it is a draft. It then builds the ERP config and a sale back bill, decides the pass
 * flag, submits the bill and writes the outcome or the failure onto the upload-order record.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.SDK.FxS3;
using RALDALIN.SDK.FxS3.ModelParam;
using RALDALIN.SDK.FxS3.ModelResult;
using RALDALIN.Client.Model.Enum;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V65
{
    public partial class WMS : global::RALDALIN.Client.Business.Sync.ERP.Interface.IWMS
    {
        #region 20160328修改
        /// <summary>
        /// 生成单据【普通采购入库单】。
        /// </summary>
        /// <param name="shopID">店铺ID</param>
        /// <param name="dtIndex">订单表头</param>
        /// <param name="dtDetail">订单表体</param>
        /// <returns>返回待提交的采购入库单。</returns>
        public FxERPS3BuyIndex AddBuyBillByOrder(IDataBase db, int shopID, DataTable dtIndex, DataTable dtDetail, ParamCallBack param)
        {
            // The callback's detail lines drive the loop below, so each callback line becomes
            // exactly one bill detail. Rows of dtDetail that no callback line refers to are left
            // out.
            var cbDtls = param.detail;
            var fxs3Index = new FxERPS3BuyIndex();
            // Every header field read from the order comes from dtIndex.Rows[0] only, so an empty
            // header table fails here with an index exception rather than a WMSException.
            fxs3Index.BillNumberId = "-1";
            fxs3Index.OrderBillType = dtIndex.Rows[0]["BillType"].ToString();
            fxs3Index.OrderBillNumberID = dtIndex.Rows[0]["BillNumberID"].ToString();
            // GetBillDate picks the date from the config's ext info, the callback date and the
            // order's own date. The result is written back into the header row, and the bill then
            // reads it from there.
            dtIndex.Rows[0]["BillDate"] = GetBillDate(param.RaldalinConfig.ExtInfo, param.billDate, dtIndex.Rows[0]["BillDate"].ToString());
            fxs3Index.BillDate = dtIndex.Rows[0]["BillDate"].ToString();
            // The bill code is derived from the WMS bill number and the shop id, not copied from
            // the order.
            fxs3Index.BillCode = OrderImportUtil.getErpNumber(param.WMSBillNo, shopID);
            fxs3Index.BillType = BuyBilltype;
            fxs3Index.IfMulAccount = dtIndex.Rows[0]["IfMulAccount"].ToString();
            fxs3Index.AID = dtIndex.Rows[0]["AID"].ToString();
            fxs3Index.AFullName = dtIndex.Rows[0]["AFullName"].ToString();
            fxs3Index.DealBID = dtIndex.Rows[0]["DealBID"].ToString();
            fxs3Index.DealBName = dtIndex.Rows[0]["DealBName"].ToString();
            fxs3Index.BID = dtIndex.Rows[0]["BID"].ToString();
            fxs3Index.BFullName = dtIndex.Rows[0]["BFullName"].ToString();
            fxs3Index.EID = dtIndex.Rows[0]["EID"].ToString();
            fxs3Index.EFullName = dtIndex.Rows[0]["EFullName"].ToString();
            // The inbound warehouse comes from the ERP config, not from the order, so
            // param.raldalinConfigErp and its KtypeInfo must be filled before this method runs.
            fxs3Index.KInID = param.raldalinConfigErp.KtypeInfo.Krec;//入库仓库
            fxs3Index.KInFullName = param.raldalinConfigErp.KtypeInfo.KFullName;
            fxs3Index.DID = dtIndex.Rows[0]["DID"].ToString();
            fxs3Index.DFullName = dtIndex.Rows[0]["DFullName"].ToString();
            fxs3Index.SID = dtIndex.Rows[0]["SID"].ToString();
            fxs3Index.SFullName = dtIndex.Rows[0]["SFullName"].ToString();
            fxs3Index.CID = dtIndex.Rows[0]["CID"].ToString();
            fxs3Index.CFullName = dtIndex.Rows[0]["CFullName"].ToString();
            fxs3Index.Rate = dtIndex.Rows[0]["Rate"].ToString();
            fxs3Index.Maker = dtIndex.Rows[0]["Maker"].ToString();
            fxs3Index.MakerName = dtIndex.Rows[0]["MakerName"].ToString();
            // Money and quantity totals start at zero and are built up per detail at the end of
            // the loop. The preference amounts are the exception and are carried over from the
            // order.
            fxs3Index.TotalMoney = 0;
            fxs3Index.NTotalMoney = 0;
            fxs3Index.DiscountMoney = 0;
            fxs3Index.NDiscountMoney = 0;
            fxs3Index.ServiceDiscountMoney = 0;
            fxs3Index.NServiceDiscountMoney = 0;
            fxs3Index.TaxMoney = 0;
            fxs3Index.NTaxMoney = 0;
            fxs3Index.TotalInMoney = 0;
            fxs3Index.NTotalInMoney = 0;
            fxs3Index.IniCompleteTotal = 0;
            fxs3Index.IniNCompleteTotal = 0;
            fxs3Index.CompleteTotal = 0;
            fxs3Index.NCompleteTotal = 0;
            fxs3Index.PreferenceMoney = dtIndex.Rows[0]["PreferenceMoney"].ToDecimalIfNull();
            fxs3Index.NPreferenceMoney = dtIndex.Rows[0]["NPreferenceMoney"].ToDecimalIfNull();
            fxs3Index.TotalQty = 0;
            fxs3Index.Discount = dtIndex.Rows[0]["Discount"].ToString();
            fxs3Index.Tax = dtIndex.Rows[0]["Tax"].ToString();

            // The summary text names the original ERP bill number, and the callback remark is
            // appended to it before the configured summary/comment rule is applied.
            var csBillSummary = "原单:" + param.ERPBillNo + " 第三方回写生成 ";
            var summaryDic = GetSummaryOrComment(param.RaldalinConfig.SummaryOrComment, csBillSummary + param.remark,
              dtIndex.Rows[0]["Comment"].ToString(), dtIndex.Rows[0]["Explain"].ToString());
            // The dictionary's "Comment" entry goes to Explain and its "Summary" entry goes to
            // Comment.
            fxs3Index.Explain = summaryDic["Comment"];
            fxs3Index.Comment = summaryDic["Summary"];
            fxs3Index.Draft = dtIndex.Rows[0]["Draft"].ToBoolean(false).ToString();
            fxs3Index.IsIni = dtIndex.Rows[0]["IsIni"].ToBoolean(false).ToString();
            fxs3Index.PrePriceNum = dtIndex.Rows[0]["PrePriceNum"].ToString();
            // The alert day is computed from the order's BID and the bill date resolved above.
            fxs3Index.AlertDay = GetAlertday(db, dtIndex.Rows[0]["BID"].ToString(), fxs3Index.BillDate).ToString();
            fxs3Index.CheckIndex = "-1";
            fxs3Index.MultAType = dtIndex.Rows[0]["MultAType"].ToString();

            // The bill carries no fee lines: both fee lists stay empty and the fee total stays
            // zero.
            fxs3Index.Details = new List<FxERPS3BuyDetail>();
            fxs3Index.FeeAccount = new List<string>();
            fxs3Index.FeeDetails = new List<string>();
            fxs3Index.FeeTotalInMoney = 0;

            // Collects the product ids of all order detail rows, so that unit data for every
            // product is fetched in a single query instead of once per line.
            var prePids = new List<string>();

            foreach (DataRow row in dtDetail.Select())
            {
                if (!prePids.Contains(row["PID"]))
                {
                    prePids.Add(row["PID"].ToString());
                }
            }
            var dtGoodsUnit =
              SyncFactory.GetProduct(shopID.ToString()).GetProductUnitByPtypeId(db,
                prePids.ToJoinSqlString());
            // If no unit rows come back for any of the products, the whole bill is rejected with
            // code -2 before any detail is built.
            if (dtGoodsUnit == null || dtGoodsUnit.Rows.Count == 0)
            {
                throw new WMSException(-2, "未找到商品的单位信息");
            }
            var product = SyncFactory.GetProduct(shopID.ToString());
            var fxI = 0;
            foreach (var itemDtl in cbDtls)
            {
                // Each callback line is matched to its order row by detail id and SKU code. A line
                // whose row is missing, for example because the order changed since the push,
                // aborts the whole bill.
                var row =
                  dtDetail.Select("Id=" + itemDtl.erpdetailId + " and PUserCode='" + itemDtl.skuNo + "'").FirstOrDefault();
                if (row == null)
                {
                    throw new WMSException(-2, "商品[" + itemDtl.skuNo + "]引用的订单记录已被删除或修改，请确认后重试");
                }
                // The unit row for this product is chosen with only the current callback line in
                // view, so each line resolves its unit on its own.
                DataRow drGoodsUnit = GetUnit(row["PID"].ToString(), dtGoodsUnit, new List<ParamCallBackDetail>() { itemDtl });
                // The price helper returns the line's quantity, prices, discount and tax figures,
                // multi-unit values and float quantity. All of these are copied onto the detail
                // below.
                var fxPrice = new IxsaVanS3PriceHelper(db, shopID).GetBuyBillPrice(itemDtl, row, drGoodsUnit);
                FxERPS3BuyDetail fxs3Detail = new FxERPS3BuyDetail();
                fxs3Detail.ID = "-1";
                // Row indexes are numbered from 0 in callback order, so the first callback line
                // gets "0" and the third gets "2".
                fxs3Detail.__RowIndex = fxI.ToString();
                fxI++;

                fxs3Detail.OrderBillNumberID = row["BillNumberId"].ToString();
                fxs3Detail.OrderBillID = row["Id"].ToString();
                fxs3Detail.OrderBillType = dtIndex.Rows[0]["BillType"].ToString();
                fxs3Detail.PID = row["PID"].ToString();
                fxs3Detail.CostingMethod = row["CostingMethod"].ToString();
                fxs3Detail.UserCode = row["PUserCode"].ToString();
                fxs3Detail.FullName = row["PFullName"].ToString();
                fxs3Detail.IsService = row["IsService"].ToString();
                fxs3Detail.Remarks = row["Remarks"].ToString();
                fxs3Detail.InputCostPrice = row["InputCostPrice"].ToDecimalIfNull().ToString();
                //这个商品是否填写了批号保质期日期、生产日期
                if (row["IfUseGoodsNum"].ToBoolean(false))
                {
                    // Batch number, production date and validity date are filled only for products
                    // flagged IfUseGoodsNum. For other products they keep their defaults, whatever
                    // the callback sent.
                    fxs3Detail.GoodsNumber = itemDtl.batchNumber;
                    fxs3Detail.ProduceDate = itemDtl.manufactureDate;
                    fxs3Detail.ValidDate = itemDtl.validityDate;
                }
                fxs3Detail.GoodsCostPrice = row["GoodsCostPrice"].ToDecimalIfNull().ToString();
                fxs3Detail.IsInputCostPrice = row["IsInputCostPrice"].ToBoolean(false).ToString();
                // Every detail takes the same warehouse as the header, from the ERP config.
                fxs3Detail.KID = param.raldalinConfigErp.KtypeInfo.Krec;
                fxs3Detail.KFullName = param.raldalinConfigErp.KtypeInfo.KFullName;
                fxs3Detail.SID = row["SID"].ToString();
                fxs3Detail.UID = row["UID"].ToString();
                fxs3Detail.Qty = fxPrice.Qty;
                fxs3Detail.Price = fxPrice.Price;
                fxs3Detail.NPrice = fxPrice.NPrice;
                fxs3Detail.Total = fxPrice.Total;
                fxs3Detail.NTotal = fxPrice.NTotal;
                fxs3Detail.Discount = fxPrice.Discount;
                fxs3Detail.DiscountPrice = fxPrice.DiscountPrice;
                fxs3Detail.NDiscountPrice = fxPrice.NDiscountPrice;
                fxs3Detail.DiscountTotal = fxPrice.DiscountTotal;
                fxs3Detail.NDiscountTotal = fxPrice.NDiscountTotal;
                fxs3Detail.Tax = fxPrice.Tax;
                fxs3Detail.TaxPrice = fxPrice.TaxPrice;
                fxs3Detail.NTaxPrice = fxPrice.NTaxPrice;
                fxs3Detail.TaxTotal = fxPrice.TaxTotal;
                fxs3Detail.NTaxTotal = fxPrice.NTaxTotal;
                fxs3Detail.TaxMoney = fxPrice.TaxMoney;
                fxs3Detail.NTaxMoney = fxPrice.NTaxMoney;
                fxs3Detail.MUID = fxPrice.MUID;
                fxs3Detail.IsBaseUnitID = fxPrice.IsBaseUnitID;
                fxs3Detail.MQty = fxPrice.MQty;
                fxs3Detail.MUnitRate = fxPrice.MUnitRate;
                fxs3Detail.MUnitMsg = fxPrice.MUnitMsg;
                fxs3Detail.MPrice = fxPrice.MPrice;
                fxs3Detail.NMPrice = fxPrice.NMPrice;
                fxs3Detail.MDiscountPrice = fxPrice.MDiscountPrice;
                fxs3Detail.NMDiscountPrice = fxPrice.NMDiscountPrice;
                fxs3Detail.MTaxPrice = fxPrice.MTaxPrice;
                fxs3Detail.NMTaxPrice = fxPrice.NMTaxPrice;

                fxs3Detail.FloatUID = row["FloatUID"].ToString();
                fxs3Detail.FloatUnitRate = row["FloatUnitRate"].ToString();
                fxs3Detail.FloatUnitMsg = row["FloatUnitMsg"].ToString();
                fxs3Detail.FloatUnit = row["FloatUnit"].ToString();
                // The float quantity comes from the price helper's nQty, while the float unit
                // fields come from the order row.
                fxs3Detail.FloatQty = fxPrice.nQty.ToString();
                fxs3Detail.CargoID = row["CargoID"].ToString();
                fxs3Detail.CargoFullName = row["CargoFullName"].ToString();
                fxs3Detail.ItemID = row["ItemID"].ToString();
                // The gift flag is derived from the callback line's goods status, not from the
                // order.
                fxs3Detail.IsGift = GoodsIsGift(itemDtl.goodsStatus);
                fxs3Detail.Draft = row["Draft"].ToBoolean(false).ToString();
                fxs3Detail.IsIni = row["IsIni"].ToBoolean(false).ToString();
                fxs3Detail.PriceSource = row["PriceSource"].ToString();
                fxs3Detail.Serial = "";
                fxs3Detail.Remarks1 = "";
                fxs3Detail.Remarks2 = "";

                // The header total sums each detail's TaxTotal, not its Total. For example, two
                // lines with TaxTotal 113 and 56.5 and Qty 3 and 2 give TotalMoney 169.5 and
                // TotalQty 5, while TotalInMoney and the complete totals stay 0.
                fxs3Index.Details.Add(fxs3Detail);
                fxs3Index.TotalMoney += fxs3Detail.TaxTotal;
                fxs3Index.NTotalMoney += fxs3Detail.NTaxTotal;
                fxs3Index.DiscountMoney += fxs3Detail.DiscountTotal;
                fxs3Index.NDiscountMoney += fxs3Detail.NDiscountTotal;
                fxs3Index.TaxMoney += fxs3Detail.TaxMoney;
                fxs3Index.NTaxMoney += fxs3Detail.NTaxMoney;
                fxs3Index.TotalQty += fxs3Detail.Qty;
            }

            return fxs3Index;
        }

        /// <summary>
        /// 添加采购单(正常，RestPlatform2.0)
        /// </summary>
        /// <param name="shopID">店铺ID</param>
        /// <param name="fxs3Index">fxERPS3BuyIndex</param>
        /// <returns></returns>
        protected FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> ToS3APIBuyBill(IDataBase db, int shopID, FxERPS3BuyIndex fxs3Index, bool isPass)
        {
            // SDK settings are loaded for the shop on every call with version "2.0". The V2 client
            // is used through the base SDK type, and isPass is forwarded unchanged.
            var ent = new IxsaVanS3Helper().GetFxSDKCfgInfo(db, shopID, "2.0");
            var ixsaVanS3SDK = (IxsaVanS3SDK)new IxsaVanS3SDKV2(ent);
            var result = ixsaVanS3SDK.BuyBillSave(fxs3Index, isPass);
            return result;
        }


        /// <summary>
        /// 销售退货单(RestPlatform2.0)
        /// </summary>
        /// <param name="shopID">店铺ID</param>
        /// <param name="fxs3Index">返回fxERPS3APIBaseResult</param>
        /// <returns></returns>
        protected FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> ToS3APISaleBackBill(IDataBase db, int shopID, FxERPS3SaleBackIndex fxs3Index, bool isPass)
        {
            // This follows the same pattern as ToS3APIBuyBill, but saves a sale back bill.
            var ent = new IxsaVanS3Helper().GetFxSDKCfgInfo(db, shopID, "2.0");
            var ixsaVanS3SDK = (IxsaVanS3SDK)new IxsaVanS3SDKV2(ent);
            var result = ixsaVanS3SDK.SaleBackBillSave(fxs3Index, isPass);
            return result;
        }
        #endregion

        public override string SaleOrderReturnCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            try
            {
                var csBillNo = param.ERPBillNo;    
                // The returned set holds the header in table 0 and the details in table 1.
                var dsOrder = GetBillIndex(db, csBillNo, SaleOrderReturnBilltype);
                var dtIndex = dsOrder.Tables[0];
                if (dtIndex == null || dtIndex.Rows.Count == 0)
                {
                    throw new WMSException(-1, "ERP单据编号不正确!");
                }
                var cnBillNumberid = dtIndex.Rows[0]["BillNumberId"].ToString();
                // When the header's draft column reads exactly "False", the method returns the ERP
                // bill number without building or submitting anything. A null draft value becomes
                // an empty string and carries on.
                if (dtIndex.Rows[0]["draft"].ToString() == "False")
                {
                    return param.ERPBillNo;
                }
                // The detail check comes after the draft check, so a non-draft order with no
                // details still returns normally.
                var dtDetail = dsOrder.Tables[1];
                if (dtDetail == null || dtDetail.Rows.Count == 0)
                {
                    throw new WMSException(-1, "ERP单据明细不存在!");
                }
                // The ERP config is built from the storage number and the order's inbound
                // warehouse, then stored on param, because AddSaleBackBill reads it from there.
                ParamConfig paramCnf = new ParamConfig();
                paramCnf.shopId = shopID;
                paramCnf.storageNo = param.storageNo;
                paramCnf.erpBillKtypeId = dtIndex.Rows[0]["KInID"].ToString();
                param.raldalinConfigErp = new WMS().GetErpConfig(db, paramCnf, param.RaldalinConfig);

                var fxs3Index = AddSaleBackBill(db, shopID, dtIndex, dtDetail, param);
                // IsBackToPass decides from the requested draft state and the shop's settings for
                // this bill type whether the bill may be passed on save.
                var ispass = IsBackToPass(db, param.isDraft, shopID, SaleOrderReturnBilltype.ToInt(), 1);

                if (ispass)
                {
                    // Even when passing is allowed, a bill whose products were updated while it
                    // was built is forced to draft on the header and on every detail. Passing is
                    // then cancelled and "未过账。" is appended to the message. With productIsUpdate
                    // false, the header and all details are set to non-draft.
                    fxs3Index.Draft = fxs3Index.productIsUpdate ? true : false;
                    for (int i = 0; i < fxs3Index.Details.Count; i++)
                    {
                        fxs3Index.Details[i].Draft = fxs3Index.Draft;
                    }
                    if (fxs3Index.Draft)
                    {
                        ispass = false;
                        fxs3Index.productUpdateMessage += "未过账。";
                    }
                }

                // The bill is submitted with the upload order's ShopId rather than the shopID
                // argument.
                var backresult = ToS3APISaleBackBill(db, raldalinUpOrder.ShopId, fxs3Index, ispass);
                // The API reports failure in two ways, a non-empty Errors list or a result whose
                // BillNumberid is 0. Either one marks the upload order FailSync with the API's
                // message and throws with the API's code.
                if (backresult.Errors != null && backresult.Errors.Count > 0)
                {
                    raldalinUpOrder.Message = backresult.Errors[0].ErrorMessage;
                    raldalinUpOrder.IsSync = (int)EnumUpOrderStatus.FailSync;
                    throw new WMSException(backresult.Code, "单据回调失败。" + backresult.Errors[0].ErrorMessage);
                }

                if (backresult.Result.BillNumberid == 0)
                {
                    raldalinUpOrder.Message = backresult.Result.Message;
                    raldalinUpOrder.IsSync = (int)EnumUpOrderStatus.FailSync;
                    throw new WMSException(backresult.Code, "单据回调失败。" + backresult.Result.Message);
                }
                // On success, IsSync is left as the caller set it. The message joins any
                // product-update note with the API's result message.
                raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
                raldalinUpOrder.Message = fxs3Index.productUpdateMessage + backresult.Result.Message;
                return param.ERPBillNo;
            }
            catch (WMSException ex)
            {
                // A WMSException is rethrown as it is after the upload order is marked failed. Any
                // other exception is wrapped in a WMSException with code -1 and a callback-failure
                // prefix.
                raldalinUpOrder.Message = ex.Message;
                raldalinUpOrder.IsSync = (int)EnumUpOrderStatus.FailSync;
                throw;
            }
            catch (Exception ex)
            {
                raldalinUpOrder.Message = ex.Message;
                raldalinUpOrder.IsSync = (int)EnumUpOrderStatus.FailSync;
                throw new WMSException(-1, "单据回调失败。" + ex.Message);
            }
        }
    }
}
