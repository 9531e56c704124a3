/*
 * Builds bills for the S3 ERP from WMS callback data, one for purchase returns and one for other
 * outbound orders. Each assembler reads header fields from the first row of a header table and
 * walks the callback lines. It matches each line to an ERP detail row by detail id and SKU code,
 * falling back to SKU code alone. When nothing matches, it adds a product row through GetAddRow
 * and flags the bill as having new products. Per-line quantities and prices come from
 * IxsaVanS3PriceHelper. OtherOutOrderCallBack loads the ERP bill, resolves warehouse configuration
 * into param, assembles the bill, decides whether it may post, saves it through the SDK client and
 * records the outcome on the upload order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RALDALIN.SDK.FxS3;
using RALDALIN.SDK.FxS3.ModelParam;
using RALDALIN.SDK.FxS3.ModelResult;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using System.Linq;
using RALDALIN.Client.Business.Sync.CustomEx;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V65
{
    /// <summary>
    /// 富基S3 V65版本的接口实现
    /// </summary>
    public partial class WMS : Interface.IWMS
    {
        #region 退货

        /// <summary>
        /// 组装富基购进退货单数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="dtIndex"></param>
        /// <param name="dtDetail"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public FxERPS3BuyBackIndex AddBuyBackBill(IDataBase db, int shopID, DataTable dtIndex, DataTable dtDetail, ParamCallBack param)
        {
            // The callback lines drive the detail loop, so ERP detail rows that no callback line
            // matches produce no detail in the returned bill.
            List<ParamCallBackDetail> listParam = param.detail;
            var index = new FxERPS3BuyBackIndex();


            #region 单据
            // Header fields come from row 0 only; an empty header table throws
            // IndexOutOfRangeException here.
            index.BillNumberId = dtIndex.Rows[0]["BillNumberId"].ToString();
            // The adjusted date is written back into the header row before being read, so later
            // readers of dtIndex see the same value as index.BillDate.
            dtIndex.Rows[0]["BillDate"] = GetBillDate(param.RaldalinConfig.ExtInfo, param.billDate, dtIndex.Rows[0]["BillDate"].ToString(), "yyyy-MM-dd HH:mm:ss");
            index.BillDate = dtIndex.Rows[0]["BillDate"].ToString();
            index.BillCode = dtIndex.Rows[0]["BillCode"].ToString();
            index.BillType = dtIndex.Rows[0]["BillType"].ToString();
            index.IfMulAccount = dtIndex.Rows[0]["IfMulAccount"].ToString();
            index.MultAType = dtIndex.Rows[0]["MultAType"].ToString();
            index.AID = dtIndex.Rows[0]["AID"].ToString();
            index.DealBID = dtIndex.Rows[0]["DealBID"].ToString();
            index.DealBName = dtIndex.Rows[0]["DealBName"].ToString();
            index.BID = dtIndex.Rows[0]["BID"].ToString();
            index.BFullName = dtIndex.Rows[0]["BFullName"].ToString();
            index.EID = dtIndex.Rows[0]["EID"].ToString();
            index.EFullName = dtIndex.Rows[0]["EFullName"].ToString();
            index.KInID = dtIndex.Rows[0]["KInID"].ToString();
            index.KInFullName = dtIndex.Rows[0]["KInFullName"].ToString();
            // The outgoing warehouse comes from the resolved ERP configuration rather than the
            // header row, so param.raldalinConfigErp and its KtypeInfo must already be set when
            // this method is called.
            index.KOutID = param.raldalinConfigErp.KtypeInfo.Krec;
            index.KFullName = param.raldalinConfigErp.KtypeInfo.KFullName;
            index.DID = dtIndex.Rows[0]["DID"].ToString();
            index.DFullName = dtIndex.Rows[0]["DFullName"].ToString();
            index.SID = dtIndex.Rows[0]["SID"].ToString();
            index.SFullName = dtIndex.Rows[0]["SFullName"].ToString();
            index.CID = dtIndex.Rows[0]["CID"].ToString();
            index.CFullName = dtIndex.Rows[0]["CFullName"].ToString();
            index.Rate = dtIndex.Rows[0]["Rate"].ToString();
            index.Maker = dtIndex.Rows[0]["Maker"].ToString();
            index.MakerName = dtIndex.Rows[0]["MakerName"].ToString();
            index.CheckIndex = dtIndex.Rows[0]["CheckIndex"].ToInt32IfNull();
            // Money, tax and quantity totals start at zero and are built up line by line at the
            // end of the detail loop; the preference, service and settlement amounts are copied
            // from the header row.
            index.TotalMoney = 0;
            index.NTotalMoney = 0;
            index.DiscountMoney = 0;
            index.NDiscountMoney = 0;
            index.TaxMoney = 0;
            index.NTaxMoney = 0;
            index.PreferenceMoney = dtIndex.Rows[0]["PreferenceMoney"].ToDecimalIfNull();
            index.NPreferenceMoney = dtIndex.Rows[0]["NPreferenceMoney"].ToDecimalIfNull();
            index.TotalQty = 0;
            index.ServiceDiscountMoney = dtIndex.Rows[0]["ServiceDiscountMoney"].ToString();
            index.NServiceDiscountMoney = dtIndex.Rows[0]["NServiceDiscountMoney"].ToString();
            index.TotalInMoney = dtIndex.Rows[0]["TotalInMoney"].ToString();
            index.NTotalInMoney = dtIndex.Rows[0]["NTotalInMoney"].ToString();
            index.IniCompleteTotal = dtIndex.Rows[0]["IniCompleteTotal"].ToString();
            index.IniNCompleteTotal = dtIndex.Rows[0]["IniNCompleteTotal"].ToString();
            index.CompleteTotal = dtIndex.Rows[0]["CompleteTotal"].ToString();
            index.NCompleteTotal = dtIndex.Rows[0]["NCompleteTotal"].ToString();
            index.Discount = dtIndex.Rows[0]["Discount"].ToString();
            index.Tax = dtIndex.Rows[0]["Tax"].ToString();

            #region 摘要、备注处理

            // The callback remark is prefixed with strBackRemark before being combined with the
            // ERP comment and explanation. The dictionary's "Comment" entry goes to Explain and
            // its "Summary" entry goes to Comment. Both keys must be present, or the indexer
            // throws KeyNotFoundException.
            var dicSummaryOrComment = GetSummaryOrComment(param.RaldalinConfig.SummaryOrComment, strBackRemark + param.remark, dtIndex.Rows[0]["Comment"].ToString(), dtIndex.Rows[0]["Explain"].ToString());
            index.Explain = dicSummaryOrComment["Comment"];
            index.Comment = dicSummaryOrComment["Summary"];

            #endregion

            index.IsIni = false;
            index.PrePriceNum = dtIndex.Rows[0]["PrePriceNum"].ToString();
            index.AlertDay = dtIndex.Rows[0]["AlertDay"].ToString();
            // Only Details is filled below; DetailsIn and DetailsOut are left as empty lists.
            index.DetailsIn = new List<FxERPS3BuyBackDetail>();
            index.DetailsOut = new List<FxERPS3BuyBackDetail>();
            index.Details = new List<FxERPS3BuyBackDetail>();

            #endregion

            #region 货品

            // Product ids from the detail rows are gathered so the units for all of them can be
            // fetched in one query through ToJoinSqlString.
            var ptypeIdList = new List<string>();
            foreach (DataRow dr in dtDetail.Select())
            {
                if (!ptypeIdList.Contains(dr["PID"]))
                {
                    ptypeIdList.Add(dr["PID"].ToString());
                }
            }
            var product = SyncFactory.GetProduct(shopID.ToString());
            var dtUnitOfkey = product.GetProductUnitByPtypeId(db, ptypeIdList.ToJoinSqlString());
            // The check covers the whole unit table, not each product, so one product with units
            // is enough to continue past it.
            if (dtUnitOfkey == null || dtUnitOfkey.Rows.Count == 0)
            {
                throw new Sync.CustomEx.WMSException(-2, "未找到商品的单位信息");
            }
            // Read once so every line applies the same date rule when the product is not batch
            // tracked.
            var isSetDate = IsSetDate(param.RaldalinConfig.ExtInfo);

            // i numbers the detail rows from 0, and exList records ERP detail Ids already claimed
            // by an earlier callback line.
            int i = 0;
            List<string> exList = new List<string>();
            foreach (var det in listParam)
            {
                // The SKU is escaped before it goes inside the quoted filter literal. An exact
                // id-and-SKU match wins; otherwise the first row with the same SKU is taken.
                DataRow drDetailChild = dtDetail.Select("Id=" + det.erpdetailId + " and UserCode='" + EscapeFilterLiteral(det.skuNo) + "'").FirstOrDefault();
                if (drDetailChild == null)
                {
                    drDetailChild = dtDetail.Select("UserCode='" + EscapeFilterLiteral(det.skuNo) + "'").FirstOrDefault();
                }
                DataRow drUnit, drUnitOfDetail;
                // No ERP row has this SKU, so GetAddRow creates the row and its unit row, and the
                // bill is marked as changed so the caller can keep it unposted.
                if (drDetailChild == null)
                {
                    //添加货品
                    GetAddRow(db, shopID, dtDetail, param, product, dtUnitOfkey,
                        det, out drDetailChild, out drUnitOfDetail);

                    index.productIsUpdate = true;
                    index.productUpdateMessage = "有新增商品";
                }
                else
                {
                    // Only the current callback line is passed, so the unit is chosen for this
                    // line alone.
                    drUnitOfDetail = GetUnit(drDetailChild["PID"].ToString(), dtUnitOfkey,
                        new List<ParamCallBackDetail>() { det });
                }
                drUnit = drUnitOfDetail;
                // Example: a single ERP row Id 7 with SKU "A", and callback lines (7,"A") then
                // (9,"A"). The first line matches and records "7". The second falls back to the
                // same row, finds "7" already recorded, and overwrites the row's Id with 0. Later
                // reads of that row therefore see 0.
                if (exList.Contains(drDetailChild["Id"].ToString()))
                {
                    drDetailChild["Id"] = 0;    //说明是第二次调用，如果第二次调用使用详情id加产品id也能一样，则忽略该明细
                }
                else
                {
                    exList.Add(drDetailChild["Id"].ToString());
                }
                //检查批次、效期
                if (drDetailChild["IfUseGoodsNum"].ToBoolean() && (det.batchNumber != drDetailChild["GoodsNumber"].ToString()
                || det.manufactureDate != drDetailChild["ProduceDate"].ToString() || det.validityDate != drDetailChild["ValidDate"].ToString()))
                {
                    CheckBatch(db, dtIndex, drDetailChild, det);
                }

                // A new price helper is built per line; it derives quantity, unit and price values
                // from the callback line, the ERP row and the chosen unit row.
                var result = new IxsaVanS3PriceHelper(db, shopID).GetBuyBillPrice(det, drDetailChild, drUnit);

                FxERPS3BuyBackDetail fxd = new FxERPS3BuyBackDetail();
                // Zero-based row index stored as a string.
                fxd.__RowIndex = i.ToString(); i++;

                //2、明细的表头的BillNumberId为该单据的PK
                fxd.BillNumberId = drDetailChild["BillNumberId"].ToString();
                // This rewrites the header row's date on every pass, but fxd.BillDate below takes
                // index.BillDate, which was fixed before the loop.
                dtIndex.Rows[0]["BillDate"] = GetBillDate(param.RaldalinConfig.ExtInfo, param.billDate, dtIndex.Rows[0]["BillDate"].ToString(), "yyyy-MM-dd HH:mm:ss");
                fxd.BillDate = index.BillDate;
                // Every line is written with InOrOut "1" and CostingMethod "0", whatever the ERP
                // row holds.
                fxd.InOrOut = "1";
                fxd.PID = drDetailChild["PID"].ToString();
                fxd.CostingMethod = "0";
                fxd.UserCode = drDetailChild["UserCode"].ToString();
                fxd.FullName = drDetailChild["FullName"].ToString();
                fxd.IsService = drDetailChild["IsService"].ToString();
                fxd.Remarks = drDetailChild["Remarks"].ToString();
                fxd.ID = drDetailChild["ID"].ToString();
                fxd.InputCostPrice = drDetailChild["InputCostPrice"].ToDecimalIfNull().ToString();
                // For batch-tracked products, the batch number and dates come from the WMS
                // callback. Otherwise the batch number is blank, and the dates are sent only when
                // isSetDate is true.
                if (drDetailChild["IfUseGoodsNum"].ToBoolean())
                {
                    fxd.GoodsNumber = det.batchNumber;
                    fxd.ProduceDate = det.manufactureDate;
                    fxd.ValidDate = det.validityDate;
                }
                else
                {
                    fxd.GoodsNumber = "";
                    fxd.ProduceDate = isSetDate ? det.manufactureDate : "";
                    fxd.ValidDate = isSetDate ? det.validityDate : "";
                }
                fxd.GoodsCostPrice = drDetailChild["GoodsCostPrice"].ToDecimalIfNull().ToString();
                fxd.IsInputCostPrice = drDetailChild["IsInputCostPrice"].ToString();
                // The line warehouse uses the same configured warehouse as the header's KOutID.
                fxd.KID = param.raldalinConfigErp.KtypeInfo.Krec;
                fxd.KFullName = param.raldalinConfigErp.KtypeInfo.KFullName;
                fxd.SID = drDetailChild["SID"].ToString();
                fxd.CostPrice = drDetailChild["CostPrice"].ToString();
                fxd.UID = drDetailChild["UID"].ToString();
                fxd.Qty = result.Qty;
                fxd.Price = result.Price;
                // NPrice takes the same value as Price.
                fxd.NPrice = result.Price;
                fxd.Total = result.Total;
                fxd.NTotal = result.NTotal;
                // An empty discount cell becomes 1; the other discount and tax prices default to
                // 0.
                fxd.Discount = drDetailChild["Discount"].ToDecimalIfNull(1).ToString();
                fxd.DiscountPrice = drDetailChild["DiscountPrice"].ToDecimalIfNull().ToString();
                fxd.NDiscountPrice = drDetailChild["NDiscountPrice"].ToDecimalIfNull().ToString();
                fxd.DiscountTotal = result.DiscountTotal;
                fxd.NDiscountTotal = result.NDiscountTotal;
                fxd.Tax = drDetailChild["Tax"].ToDecimalIfNull().ToString();
                fxd.TaxPrice = drDetailChild["TaxPrice"].ToDecimalIfNull().ToString();
                fxd.NTaxPrice = drDetailChild["NTaxPrice"].ToDecimalIfNull().ToString();
                fxd.TaxTotal = result.TaxTotal.ToString();
                fxd.NTaxTotal = result.NTaxTotal.ToString();
                fxd.TaxMoney = result.TaxMoney;
                fxd.NTaxMoney = result.NTaxMoney;
                fxd.MUID = result.MUID;
                fxd.IsBaseUnitID = result.IsBaseUnitID;
                fxd.MQty = result.MQty;
                fxd.MUnitRate = result.MUnitRate;
                fxd.MUnitMsg = drDetailChild["MUnitMsg"].ToString();
                fxd.MPrice = result.MPrice;
                fxd.NMPrice = result.NMPrice;
                fxd.MDiscountPrice = result.MDiscountPrice;
                fxd.NMDiscountPrice = result.NMDiscountPrice;
                fxd.MTaxPrice = result.MTaxPrice;
                fxd.NMTaxPrice = result.NMTaxPrice;
                fxd.FloatUID = drDetailChild["FloatUID"].ToString();
                fxd.FloatUnitRate = drDetailChild["FloatUnitRate"].ToString();
                fxd.FloatUnitMsg = drDetailChild["FloatUnitMsg"].ToString();
                fxd.FloatUnit = drDetailChild["FloatUnit"].ToString();
                fxd.FloatQty = result.nQty.ToString();
                fxd.CargoID = drDetailChild["CargoID"].ToString();
                fxd.CargoFullName = drDetailChild["CargoFullName"].ToString();
                fxd.ItemID = drDetailChild["ItemID"].ToString();
                // The gift flag is derived from the callback goods status.
                fxd.IsGift = GoodsIsGift(det.goodsStatus);
                fxd.Draft = drDetailChild["Draft"].ToBoolean();
                fxd.IsIni = false;
                fxd.PriceSource = drDetailChild["PriceSource"].ToString();
                fxd.Serial = "";
                fxd.Remarks1 = "";
                fxd.Remarks2 = "";

                index.Details.Add(fxd);

                // TotalMoney sums the tax-inclusive line totals, not Total. For example, lines
                // with TaxTotal 10 and 20 and Qty 2 and 3 give TotalMoney 30 and TotalQty 5.
                index.TotalMoney += result.TaxTotal;//总计=单价*数量
                index.NTotalMoney += result.NTaxTotal;//总金额=单价*数量
                index.DiscountMoney += fxd.DiscountTotal;//折后总额=含税折后价*数量，结算总额=折后总额
                index.NDiscountMoney += fxd.NDiscountTotal;//折后总额=含税折后价*数量，结算总额=折后总额
                index.TaxMoney += fxd.TaxMoney;//税额=税额单价*数量
                index.NTaxMoney += fxd.NTaxMoney;//税额=税额单价*数量
                index.TotalQty += fxd.Qty;//总计数量
            }
            #endregion

            // The bill is returned without being saved; sending it is left to the caller.
            return index;
        }
        #endregion

        #region 其他出库单

        /// <summary>
        /// 其他出库单据回调
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="raldalinUpOrder"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override string OtherOutOrderCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            // Any failure inside sets IsSync to 3 and stores the error text on raldalinUpOrder
            // before the exception leaves the method.
            try
            {
                // Table 0 holds the bill header and table 1 its details.
                var dataSet = GetBillDataSet(db, param, OtherOutOrderVchtype);
                var dtIndex = dataSet.Tables[0];
                // A header whose draft flag reads "False" returns the existing ERP bill number at
                // once. Nothing is resent, and raldalinUpOrder is left unchanged.
                if (dtIndex.Rows[0]["draft"].ToString() == "False")
                {
                    return param.ERPBillNo;
                }
                var dtDetail = dataSet.Tables[1];
                // An empty detail table stops the callback with code -1.
                if (dtDetail == null || dtDetail.Rows.Count == 0)
                {
                    throw new Sync.CustomEx.WMSException(-1, "ERP单据明细不存在!");
                }
                //获取ERP仓库配置
                var paramConfig = new ParamConfig();
                // The warehouse configuration is looked up by shop, WMS storage number and the
                // bill's incoming warehouse id.
                paramConfig.shopId = shopID;
                paramConfig.storageNo = param.storageNo;
                paramConfig.erpBillKtypeId = dtIndex.Rows[0]["KInID"].ToString();

                // The configuration is stored on param before assembly, so everything that
                // receives param afterwards can read it.
                param.raldalinConfigErp = new WMS().GetErpConfig(db, paramConfig, param.RaldalinConfig);
                var fxs3Index = AddOtherOutBill(db, shopID, dtIndex, dtDetail, param);

                // IsBackToPass decides whether the saved bill is posted; the voucher type is
                // converted to int, defaulting to 0.
                var isPass = IsBackToPass(db, param.isDraft, shopID, ObjectExtensions.ToInt32IfNull(OtherOutOrderVchtype, 0), 2);
                if (isPass)
                {
                    // Example: if any callback line needed GetAddRow, productIsUpdate is true. The
                    // header and every detail are then set to draft, posting is cancelled, and
                    // "未过账。" is appended to the message.
                    fxs3Index.Draft = fxs3Index.productIsUpdate ? true : false;
                    for (int i = 0; i < fxs3Index.Details.Count; i++)
                    {
                        fxs3Index.Details[i].Draft = fxs3Index.Draft;
                    }
                    //如果有新增货品，则表头明细都不过账
                    if (fxs3Index.Draft)
                    {
                        isPass = false;
                        fxs3Index.productUpdateMessage += "未过账。";
                    }
                }
                // The SDK configuration is loaded with the upload order's ShopId rather than the
                // shopID parameter.
                var sduApi = ToS3APIOtherOutBill(db, raldalinUpOrder.ShopId, fxs3Index, isPass);//其他出库单保存
                // Any API error fails the callback with the API code and its first error message.
                if (sduApi.Errors != null && sduApi.Errors.Count > 0)
                {
                    raldalinUpOrder.Message = sduApi.Errors[0].ErrorMessage;
                    raldalinUpOrder.IsSync = 3;
                    throw new Sync.CustomEx.WMSException(sduApi.Code, "单据回调失败。" + sduApi.Errors[0].ErrorMessage);
                }
                // A returned bill id of 0 is treated as a failed save, even when no errors were
                // reported.
                if (sduApi.Result.BillNumberid == 0)
                {
                    raldalinUpOrder.Message = sduApi.Result.Message;
                    raldalinUpOrder.IsSync = 3;
                    throw new Sync.CustomEx.WMSException(sduApi.Code, "单据回调失败。" + sduApi.Result.Message);
                }
                // On success, the upload order records the WMS and ERP bill numbers. Its message
                // combines the new-product notice with the API message.
                raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
                raldalinUpOrder.Message = fxs3Index.productUpdateMessage + sduApi.Result.Message;
                return param.ERPBillNo;
            }
            catch (Sync.CustomEx.WMSException ex)
            {
                // WMS exceptions thrown above also arrive here, so their message replaces whatever
                // was set before the throw. The rethrow keeps the original exception and code.
                raldalinUpOrder.Message = ex.Message;
                raldalinUpOrder.IsSync = 3;
                throw;
            }
            catch (Exception ex)
            {
                // Other exceptions are wrapped with code -1. For example, an empty header table's
                // IndexOutOfRangeException surfaces as a failed callback.
                raldalinUpOrder.Message = ex.Message;
                raldalinUpOrder.IsSync = 3;
                throw new Sync.CustomEx.WMSException(-1, "单据回调失败。" + ex.Message);
            }
        }

        /// <summary>
        /// 组装富基其他出库单数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="dtIndex"></param>
        /// <param name="dtDetail"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public FxERPS3OtherBillIndex AddOtherOutBill(IDataBase db, int shopID, DataTable dtIndex, DataTable dtDetail, ParamCallBack param)
        {
            // Units for every product on the bill are fetched up front, as for purchase returns;
            // no units at all stops the bill with code -2.
            var ptypeIdList = new List<string>();
            foreach (DataRow dr in dtDetail.Select())
            {
                if (!ptypeIdList.Contains(dr["PID"]))
                {
                    ptypeIdList.Add(dr["PID"].ToString());
                }
            }
            var product = SyncFactory.GetProduct(shopID.ToString());
            var dtUnitOfkey = product.GetProductUnitByPtypeId(db, ptypeIdList.ToJoinSqlString());
            if (dtUnitOfkey == null || dtUnitOfkey.Rows.Count == 0)
            {
                throw new Sync.CustomEx.WMSException(-2, "未找到商品的单位信息");
            }

            var fxs3 = new FxERPS3OtherBillIndex();

            #region 单据
            // Header fields are read from row 0 with empty-string defaults. Here both warehouses
            // come from the row, unlike the purchase return.
            fxs3.BillNumberId = dtIndex.Rows[0]["BillNumberId"].ToStringIfNull("");
            dtIndex.Rows[0]["BillDate"] = GetBillDate(param.RaldalinConfig.ExtInfo, param.billDate, dtIndex.Rows[0]["BillDate"].ToString(), "yyyy-MM-dd HH:mm:ss");
            fxs3.BillDate = dtIndex.Rows[0]["BillDate"].ToStringIfNull("");
            fxs3.BillCode = dtIndex.Rows[0]["BillCode"].ToStringIfNull("");
            fxs3.BillType = dtIndex.Rows[0]["BillType"].ToStringIfNull("");
            fxs3.BID = dtIndex.Rows[0]["BID"].ToStringIfNull("");
            fxs3.BFullName = dtIndex.Rows[0]["BFullName"].ToStringIfNull("");
            fxs3.DealBID = dtIndex.Rows[0]["DealBID"].ToStringIfNull("");
            fxs3.DealBName = dtIndex.Rows[0]["DealBName"].ToStringIfNull("");
            fxs3.EID = dtIndex.Rows[0]["EID"].ToStringIfNull("");
            fxs3.EFullName = dtIndex.Rows[0]["EFullName"].ToStringIfNull("");
            fxs3.KInID = dtIndex.Rows[0]["KInID"].ToStringIfNull("");
            fxs3.KInFullName = dtIndex.Rows[0]["KInFullName"].ToStringIfNull("");
            fxs3.KOutID = dtIndex.Rows[0]["KOutID"].ToStringIfNull("");
            fxs3.KOutFullName = dtIndex.Rows[0]["KOutFullName"].ToStringIfNull("");
            fxs3.DID = dtIndex.Rows[0]["DID"].ToStringIfNull("");
            fxs3.DFullName = dtIndex.Rows[0]["DFullName"].ToStringIfNull("");
            fxs3.SID = dtIndex.Rows[0]["SID"].ToStringIfNull("");
            fxs3.SFullName = dtIndex.Rows[0]["SFullName"].ToStringIfNull("");
            fxs3.Maker = dtIndex.Rows[0]["Maker"].ToStringIfNull("");
            fxs3.MakerName = dtIndex.Rows[0]["MakerName"].ToStringIfNull("");
            // These copied totals are overwritten by sums of the built details just before return.
            fxs3.TotalMoney = dtIndex.Rows[0]["TotalMoney"].ToStringIfNull("");
            fxs3.TotalQty = dtIndex.Rows[0]["TotalQty"].ToStringIfNull("");

            #region 摘要、备注处理
            // Explain and Comment are copied unchanged; the callback remark is not merged in here.
            fxs3.Explain = dtIndex.Rows[0]["Explain"].ToStringIfNull("");
            fxs3.Comment = dtIndex.Rows[0]["Comment"].ToStringIfNull("");
            #endregion

            // The header draft flag comes from the ERP row, and each detail takes this value when
            // it is built.
            fxs3.Draft = dtIndex.Rows[0]["Draft"].ToBoolean();
            fxs3.OtherInOutType = dtIndex.Rows[0]["OtherInOutType"].ToStringIfNull("");
            fxs3.MultAType = dtIndex.Rows[0]["MultAType"].ToStringIfNull("");
            fxs3.Details = new List<FxERPS3OtherBillDetail>();
            #endregion

            var isSetDate = IsSetDate(param.RaldalinConfig.ExtInfo);

            // Row indexes here start at 1.
            int i = 1;
            var exList = new List<string>();
            foreach (var det in param.detail)
            {
                // The lookup uses the same order as the purchase return: id and SKU first, then
                // SKU alone, then GetAddRow.
                DataRow drDetailChild = dtDetail.Select("Id=" + det.erpdetailId + " and UserCode='" + EscapeFilterLiteral(det.skuNo) + "'").FirstOrDefault();
                if (drDetailChild == null)
                {
                    drDetailChild = dtDetail.Select("UserCode='" + EscapeFilterLiteral(det.skuNo) + "'").FirstOrDefault();
                }
                DataRow drUnit, drUnitOfDetail;
                if (drDetailChild == null)
                {
                    //添加货品
                    GetAddRow(db, shopID, dtDetail, param, product, dtUnitOfkey,
                        det, out drDetailChild, out drUnitOfDetail);

                    fxs3.productIsUpdate = true;
                    fxs3.productUpdateMessage = "有新增商品";
                }
                else
                {
                    drUnitOfDetail = GetUnit(drDetailChild["PID"].ToString(), dtUnitOfkey,
                        new List<ParamCallBackDetail>() { det });
                }
                drUnit = drUnitOfDetail;

                // A second callback line landing on an already used ERP row overwrites that row's
                // Id with 0.
                if (exList.Contains(drDetailChild["Id"].ToString()))
                {
                    drDetailChild["Id"] = 0;    //说明是第二次调用，如果第二次调用使用详情id加产品id也能一样，则忽略该明细
                }
                else
                {
                    exList.Add(drDetailChild["Id"].ToString());
                }

                var fxd = new FxERPS3OtherBillDetail();
                // No batch check runs for this bill type; the price helper still supplies
                // quantities and units.
                var result = new IxsaVanS3PriceHelper(db, shopID).GetBuyBillPrice(det, drDetailChild, drUnit);

                fxd.__RowIndex = i; i++;
                // Each detail carries the header's bill id rather than the detail row's own.
                fxd.BillNumberID = fxs3.BillNumberId;
                fxd.PID = drDetailChild["PID"].ToString();
                // An empty costing method becomes the result of ToInt32IfNull, then a string.
                fxd.CostingMethod = drDetailChild["CostingMethod"].ToInt32IfNull().ToString();
                fxd.UserCode = drDetailChild["UserCode"].ToString();
                fxd.FullName = drDetailChild["FullName"].ToString();
                // The line warehouse comes from the ERP detail row, not from the resolved
                // configuration.
                fxd.KID = drDetailChild["KID"].ToString();
                fxd.KFullName = drDetailChild["KFullName"].ToString();
                fxd.Remarks = drDetailChild["Remarks"].ToString();
                fxd.ID = drDetailChild["ID"].ToString();
                fxd.InputCostPrice = drDetailChild["InputCostPrice"].ToDecimalIfNull().ToString();

                if (drDetailChild["IfUseGoodsNum"].ToBoolean())
                {
                    fxd.GoodsNumber = det.batchNumber;
                    fxd.ProduceDate = det.manufactureDate;
                    fxd.ValidDate = det.validityDate;
                }
                else
                {
                    fxd.GoodsNumber = "";
                    fxd.ProduceDate = isSetDate ? det.manufactureDate : "";
                    fxd.ValidDate = isSetDate ? det.validityDate : "";
                }
                fxd.GoodsCostPrice = drDetailChild["GoodsCostPrice"].ToDecimalIfNull().ToString();
                fxd.IsInputCostPrice = drDetailChild["IsInputCostPrice"].ToString();
                fxd.SID = drDetailChild["SID"].ToString();
                fxd.Qty = result.Qty;
                fxd.Price = result.Price;
                fxd.Total = result.Total;
                // The unit id comes from the price helper's result, while the float unit fields
                // come from the ERP row.
                fxd.IsBaseUnitID = result.IsBaseUnitID.ToString();
                fxd.UID = result.UID;
                fxd.MUID = result.MUID;
                fxd.MQty = result.MQty;
                fxd.MUnitRate = result.MUnitRate;
                fxd.MUnitMsg = drDetailChild["MUnitMsg"].ToString();
                fxd.MPrice = result.MPrice;
                fxd.FloatUID = drDetailChild["FloatUID"].ToString();
                fxd.FloatUnitRate = drDetailChild["FloatUnitRate"].ToString();
                fxd.FloatUnitMsg = drDetailChild["FloatUnitMsg"].ToString();
                fxd.FloatUnit = drDetailChild["FloatUnit"].ToString();
                fxd.FloatQty = result.nQty.ToString();
                fxd.CargoID = drDetailChild["CargoID"].ToString();
                fxd.CargoFullName = drDetailChild["CargoFullName"].ToString();
                fxd.ItemID = drDetailChild["ItemID"].ToString();
                // This draft value can later be overwritten by OtherOutOrderCallBack when posting
                // is decided.
                fxd.Draft = fxs3.Draft;
                // Stored as the text of a boolean, "True" or "False".
                fxd.IsIni = drDetailChild["IsIni"].ToBoolean().ToString();
                fxd.Serial = drDetailChild["Serial"].ToString();
                fxd.IfSerial = drDetailChild["IfSerial"].ToInt32IfNull().ToString();
                fxd.SerialLength = drDetailChild["SerialLength"].ToInt32IfNull().ToString();
                fxd.Remarks1 = drDetailChild["Remarks1"].ToString();
                fxd.Remarks2 = drDetailChild["Remarks2"].ToString();

                fxs3.Details.Add(fxd);
            }

            // Totals are recomputed from the details, using Total rather than a tax total. Lines
            // with Qty 2 and 3 and Total 10 and 15 give "5" and "25"; with no lines both become
            // "0".
            fxs3.TotalQty = fxs3.Details.Sum(x => x.Qty).ToString();
            fxs3.TotalMoney = fxs3.Details.Sum(x => x.Total).ToString();
            return fxs3;
        }

        /// <summary>
        /// 将参数转成s3的单据接口，用于单据回调
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="fxs3Index"></param>
        /// <param name="isPass"></param>
        /// <returns></returns>
        protected FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> ToS3APIOtherOutBill(IDataBase db, int shopID, FxERPS3OtherBillIndex fxs3Index, bool isPass)
        {
            // The helper only supplies the SDK connection settings for the shop.
            var cfg = new IxsaVanS3Helper();

            // A new client is built on every call from the shop's stored settings, requested with
            // "2.0".
            IxsaVanS3SDKV2 client = new IxsaVanS3SDKV2(cfg.GetFxSDKCfgInfo(db, shopID, "2.0"));
            // isPass tells the save call whether to post. The API response is returned unchanged,
            // and the caller inspects its errors and bill id.
            return client.OtherOutBillSave(fxs3Index, isPass);
        }

        #endregion
    }
}
