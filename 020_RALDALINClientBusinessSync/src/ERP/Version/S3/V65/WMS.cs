/*
 * Turns a warehouse system's purchase-receipt callback into an ERP purchase-in bill and submits
 * it. BuyWarehouseCallBack reloads an existing ERP bill (an index table and a detail table) by its
 * number. BuyOrderCallBack instead derives a new bill number from the WMS number, refuses it if
 * that bill already exists, and loads the source purchase order. Both store the ERP config in
 * param.raldalinConfigErp before building the bill, because the builders read the warehouse from
 * it; then they decide whether to post and send the bill through ToS3APIBuyBill. On failure they
 * set IsSync to 3 and the message on raldalinUpOrder, then throw WMSException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.SDK.FxS3.ModelParam;
using RALDALIN.SDK.FxS3.ModelResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V65
{
    /// <summary>
    /// 响应ERP提供的API接口
    /// 
    /// 29	采购入库/ WMS采购入库
    /// </summary>
    public partial class WMS : IWMS
    {
        #region 常量
        /// <summary>
        /// 采购单 单据号
        /// </summary>
        public const string BuyBilltype = "34";
        /// <summary>
        /// 采购单 单据号
        /// </summary>
        public const string BuyOrderBilltype = "301";
        /// <summary>
        /// 采购退货订单 单据号
        /// </summary>
        public const string BuyOrderReturnBilltype = "6";
        /// <summary>
        /// 销售发货单 单据号
        /// </summary>
        public const string SaleBilltype = "11";
        /// <summary>
        /// 销售订单 单据号
        /// </summary>
        protected const string SaleOrderBilltype = "300";
        /// <summary>
        /// 销售订单 退货 单据号
        /// </summary>
        protected const string SaleOrderReturnBilltype = "45";
        /// <summary>
        /// 调拨出库单 单据号
        /// </summary>
        protected const string TransferOrderBilltype = "17";
        /// <summary>
        /// 调拨入库单 单据号
        /// </summary>
        protected const string TransferOrderBilltype2 = "21";
        /// <summary>
        /// 其他入库单
        /// </summary>
        public const string OtherInOrderVchtype = "201";
        /// <summary>
        /// 其他入库单
        /// </summary>
        public const string OtherOutOrderVchtype = "202";
        /// <summary>
        /// 委外领用单
        /// </summary>
        public const string SelfMadeMaterial = "703";
        /// <summary>
        /// 委外退料单
        /// </summary>
        public const string SelfMadeMaterialBack = "704";
        /// <summary>
        /// 委外入库单
        /// </summary>
        public const string SelfMadeReceive = "705";
        #endregion 常量

        #region IERP对象

        #region 采购 回仓
        /// <summary>
        /// IERP
        /// 55	采购入库/WMS采购入库
        /// 回仓
        /// </summary>
        /// <returns></returns>
        public override string BuyWarehouseCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            // Every failure below, including checks on the loaded bill, passes through the catch
            // blocks, so raldalinUpOrder always gets IsSync 3 and a message before the exception
            // leaves.
            try
            {
                #region 查原单
                // Here the ERP bill number itself is the lookup key; the bill is expected to exist
                // already as a purchase-in bill (type 34).
                string vchcode = param.ERPBillNo;
                //查询ERP单据Index及Details
                DataSet ds = GetBillIndex(db, vchcode, BuyBilltype);
                DataTable dtIndex = ds.Tables[0];
                // The DataSet holds the index in table 0 and the details in table 1; a missing or
                // empty index means the number did not match.
                if (dtIndex == null || dtIndex.Rows.Count == 0)
                {
                    throw new WMSException(-1, "ERP单据编号不正确!");
                }
                dtIndex.Rows[0]["BillNumberId"].ToString();
                // When the index row's draft column converts to the text "False", the ERP number
                // is returned at once and nothing is built or sent; this happens before the detail
                // check.
                if (dtIndex.Rows[0]["draft"].ToString() == "False")//草稿
                {
                    return param.ERPBillNo;
                }
                DataTable dtDetail = ds.Tables[1];
                if (dtDetail == null || dtDetail.Rows.Count == 0)
                {
                    throw new WMSException(-1, "ERP单据明细不存在!");
                }
                #endregion

                // The warehouse of the ERP bill (KInID) goes into the config request together with
                // the storage number; AddBuyBill later reads KtypeInfo from the result, so this
                // must run first.
                Model.APIParam.ParamConfig paramConfig = new Model.APIParam.ParamConfig();
                paramConfig.shopId = shopID;
                paramConfig.storageNo = param.storageNo;
                paramConfig.erpBillKtypeId = dtIndex.Rows[0]["KInID"].ToString();
                param.raldalinConfigErp = new WMS().GetErpConfig(db, paramConfig, param.RaldalinConfig);
                //组织ERP参数, 自动记账, 返回 响应内容
                FxERPS3BuyIndex wmsIndex = AddBuyBill(db, shopID, dtIndex, dtDetail, param);

                //回写门店单据
                bool IsPass = IsBackToPass(db,param.isDraft, shopID, StringExtension.ToInt(BuyBilltype), 1);

                // Even when posting is allowed, a bill that needed new product data is sent as a
                // draft and left unposted.
                if (IsPass)
                {
                    // Example: if any WMS line had no matching ERP detail, productIsUpdate is
                    // true, so the header and every detail get Draft "true" and IsPass becomes
                    // false.
                    wmsIndex.Draft = wmsIndex.productIsUpdate ? "true" : "false";//设置商品更新的单据为草稿
                    for (int i = 0; i < wmsIndex.Details.Count; i++)
                    {
                        wmsIndex.Details[i].Draft = wmsIndex.Draft;//设置商品更新的单据为草稿
                    }
                    if (wmsIndex.productIsUpdate)//如果商品有更新，禁止过账
                    {
                        IsPass = false;
                        wmsIndex.productUpdateMessage += "未过账。";
                    }
                }

                // The shop ID used for the API call comes from raldalinUpOrder, not from the
                // shopID argument.
                FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> wmsRReturnstatus = ToS3APIBuyBill(db,raldalinUpOrder.ShopId, wmsIndex, IsPass);
                // Only the first error's message is kept and reported.
                if (wmsRReturnstatus.Errors != null && wmsRReturnstatus.Errors.Count > 0)
                {
                    raldalinUpOrder.Message = wmsRReturnstatus.Errors[0].ErrorMessage;
                    raldalinUpOrder.IsSync = 3;
                    throw new WMSException(wmsRReturnstatus.Code, "单据回调失败。" + wmsRReturnstatus.Errors[0].ErrorMessage);
                }
                // A result without errors but with bill ID 0 is still treated as a failure, and
                // the API's own message is reported.
                if (wmsRReturnstatus.Result.BillNumberid == 0)
                {
                    raldalinUpOrder.Message = wmsRReturnstatus.Result.Message;
                    raldalinUpOrder.IsSync = 3;
                    throw new WMSException(wmsRReturnstatus.Code, "单据回调失败。" + wmsRReturnstatus.Result.Message);
                }

                // This path updates an existing bill, so the ERP number passed in doubles as the
                // new ERP order number.
                raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
                raldalinUpOrder.Message = wmsIndex.productUpdateMessage + wmsRReturnstatus.Result.Message;
                return param.ERPBillNo;
            }
            catch (WMSException ex)
            {
                // Rethrowing keeps the original error code and stack; only the tracking record is
                // updated here.
                raldalinUpOrder.Message = ex.Message;
                raldalinUpOrder.IsSync = 3;
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure inside the callback ends here with the error code -1.
                raldalinUpOrder.Message = ex.Message;
                raldalinUpOrder.IsSync = 3;
                throw new WMSException(-1, "单据回调失败。" + ex.Message);
            }
        }


        /// <summary>
        /// WMS对象创建ERP对象
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dtIndex"></param>
        /// <param name="dtDetail"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public FxERPS3BuyIndex AddBuyBill(IDataBase db, int shopID, DataTable dtIndex, DataTable dtDetail, ParamCallBack param)
        {
            // The WMS lines, not the ERP detail rows, drive the loop below: one ERP detail is
            // built for each WMS line.
            List<ParamCallBackDetail> paramCallBackDetail=param.detail;

            FxERPS3BuyIndex wmsIndex = new FxERPS3BuyIndex();
            wmsIndex.BillNumberId = dtIndex.Rows[0]["BillNumberId"].ToString();//单据ID
            wmsIndex.OrderBillType = dtIndex.Rows[0]["BillType"].ToString();//来源单据类型
            wmsIndex.OrderBillNumberID = dtIndex.Rows[0]["BillNumberID"].ToString();//单据订单ID
            // The chosen bill date is written back into the index row, so any later reader of
            // dtIndex sees the adjusted value, not the ERP original.
            dtIndex.Rows[0]["BillDate"] = GetBillDate(param.RaldalinConfig.ExtInfo, param.billDate, dtIndex.Rows[0]["BillDate"].ToString(), "yyyy-MM-dd HH:mm:ss");
            wmsIndex.BillDate = dtIndex.Rows[0]["BillDate"].ToString();
            wmsIndex.BillCode = dtIndex.Rows[0]["BillCode"].ToString();
            wmsIndex.BillType = BuyBilltype;
            wmsIndex.IfMulAccount = dtIndex.Rows[0]["IfMulAccount"].ToString();
            wmsIndex.AID = dtIndex.Rows[0]["AID"].ToString();
            wmsIndex.AFullName = dtIndex.Rows[0]["AFullName"].ToString();
            wmsIndex.DealBID = dtIndex.Rows[0]["DealBID"].ToString();
            wmsIndex.DealBName = dtIndex.Rows[0]["DealBName"].ToString();
            wmsIndex.BID = dtIndex.Rows[0]["BID"].ToString();
            wmsIndex.BFullName = dtIndex.Rows[0]["BFullName"].ToString();
            wmsIndex.EID = dtIndex.Rows[0]["EID"].ToString();
            wmsIndex.EFullName = dtIndex.Rows[0]["EFullName"].ToString();

            // The warehouse comes from the resolved ERP config, not from the ERP bill, and every
            // detail line copies it.
            wmsIndex.KInID = param.raldalinConfigErp.KtypeInfo.Krec;//仓库ID
            wmsIndex.KInFullName = param.raldalinConfigErp.KtypeInfo.KFullName;//仓库名

            wmsIndex.DID = dtIndex.Rows[0]["DID"].ToString();
            wmsIndex.DFullName = dtIndex.Rows[0]["DFullName"].ToString();
            wmsIndex.SID = dtIndex.Rows[0]["SID"].ToString();
            wmsIndex.SFullName = dtIndex.Rows[0]["SFullName"].ToString();
            wmsIndex.CID = dtIndex.Rows[0]["CID"].ToString();
            wmsIndex.CFullName = dtIndex.Rows[0]["CFullName"].ToString();
            wmsIndex.Rate = dtIndex.Rows[0]["Rate"].ToString();
            wmsIndex.Maker = dtIndex.Rows[0]["Maker"].ToString();
            wmsIndex.MakerName = dtIndex.Rows[0]["MakerName"].ToString();

            // The money and quantity totals start at zero and are rebuilt from the detail lines in
            // the loop; only the preference amounts come from the ERP index.
            wmsIndex.TotalMoney = 0;
            wmsIndex.NTotalMoney = 0;
            wmsIndex.DiscountMoney = 0;
            wmsIndex.NDiscountMoney = 0;
            wmsIndex.ServiceDiscountMoney = 0;
            wmsIndex.NServiceDiscountMoney = 0;
            wmsIndex.TaxMoney = 0;
            wmsIndex.NTaxMoney = 0;
            wmsIndex.TotalInMoney = 0;
            wmsIndex.NTotalInMoney = 0;
            wmsIndex.IniCompleteTotal = 0;
            wmsIndex.IniNCompleteTotal = 0;
            wmsIndex.CompleteTotal = 0;
            wmsIndex.NCompleteTotal = 0;
            wmsIndex.PreferenceMoney = dtIndex.Rows[0]["PreferenceMoney"].ToDecimalIfNull();//优惠金額
            wmsIndex.NPreferenceMoney = dtIndex.Rows[0]["NPreferenceMoney"].ToDecimalIfNull();
            wmsIndex.TotalQty = 0;
            wmsIndex.Discount = dtIndex.Rows[0]["Discount"].ToString();
            wmsIndex.Tax = dtIndex.Rows[0]["Tax"].ToString();
            wmsIndex.Draft = dtIndex.Rows[0]["Draft"].ToBoolean(false).ToString();
            wmsIndex.IsIni = dtIndex.Rows[0]["IsIni"].ToBoolean(false).ToString();
            wmsIndex.PrePriceNum = dtIndex.Rows[0]["PrePriceNum"].ToString();
            wmsIndex.AlertDay = dtIndex.Rows[0]["AlertDay"].ToString();
            // The check state is fixed at -1 for every bill built here.
            wmsIndex.CheckIndex = "-1";//审核状态
            wmsIndex.MultAType = dtIndex.Rows[0]["MultAType"].ToString();


            wmsIndex.Details = new List<FxERPS3BuyDetail>();
            wmsIndex.FeeAccount = new List<string>();
            wmsIndex.FeeDetails = new List<string>();
            wmsIndex.FeeTotalInMoney = 0;

            // The WMS remark is prefixed with strBackRemark; note the mapping: the dictionary's
            // Comment entry becomes Explain, and its Summary entry becomes Comment.
            Dictionary<string, string> remark = GetSummaryOrComment(param.RaldalinConfig.SummaryOrComment, strBackRemark + param.remark, dtIndex.Rows[0]["Comment"].ToString(), dtIndex.Rows[0]["Explain"].ToString());
            wmsIndex.Explain = remark["Comment"];
            wmsIndex.Comment = remark["Summary"];

            //商品ID集合
            List<string> list = new List<string>();

            // Gathers the distinct product IDs of the ERP details so their units can be fetched in
            // one query instead of once per line.
            foreach (DataRow dataRow in dtDetail.Select())
            {
                if (!list.Contains(dataRow["PID"]))
                {
                    list.Add(dataRow["PID"].ToString());
                }
            }
            var prodSync = SyncFactory.GetProduct(shopID.ToString());
            var dtunits = prodSync.GetProductUnitByPtypeId(db, list.ToJoinSqlString());
            // A bill with no unit data for any product is rejected with code -2 before any line is
            // built.
            if (dtunits == null || dtunits.Rows.Count == 0)
            {
                throw new WMSException(-2, "未找到商品的单位信息");
            }

            // rowIndex numbers the built details 0, 1, 2 … in WMS line order, regardless of which
            // ERP row each line matched.
            int rowIndex = 0;
            List<string> glistdata = new List<string>();
            // Read once for the loop; it decides whether production and validity dates are kept
            // for products without batch tracking.
            bool six = IsSetDate(param.RaldalinConfig.ExtInfo);
            foreach (ParamCallBackDetail detail in paramCallBackDetail)
            {

                //是否匹配到ERP商品,如果匹配到ERP商品,则使用ERP商品信息.否则通过ERP前置编码查询是否已经存在该商品
                string skuNo = (detail.skuNo ?? "").Replace("'", "''");
                // Matching prefers both the ERP detail ID and the SKU code; the SKU has single
                // quotes doubled, so O'Neil becomes O''Neil inside the filter expression.
                DataRow dataRow = dtDetail.Select("Id=" + detail.erpdetailId + " and UserCode='" + skuNo + "'").FirstOrDefault();
                if (dataRow == null)
                {
                    // Falls back to the first ERP detail with the same SKU code when the ID does
                    // not match, for example a WMS line without a usable erpdetailId.
                    dataRow = dtDetail.Select("UserCode='" + skuNo + "'").FirstOrDefault();
                }
                DataRow dr1;
                // With no matching row, GetAddRow creates the ERP base data and returns both a
                // detail row and its unit row; the bill is flagged so it is not posted.
                if (dataRow == null)//不存在 创建ERP基础数据并创建一条记录
                {
                    GetAddRow(db, shopID, dtDetail, param, prodSync, dtunits, detail, out dataRow, out dr1);
                    wmsIndex.productIsUpdate = true;
                    wmsIndex.productUpdateMessage = "有新增商品。";
                }
                else
                {
                    // For a matched row, the unit row is chosen from the already loaded unit
                    // table, using this single WMS line.
                    dr1 = GetUnit(dataRow["PID"].ToString(), dtunits, new List<ParamCallBackDetail>() { detail });
                }
                // Keeps any nonzero ERP detail ID on one built line at most; a second WMS line
                // that resolves to the same row gets ID 0. Because this writes to the shared row,
                // later lookups by that ID no longer match it.
                if (glistdata.Contains(dataRow["Id"].ToString()))
                {
                    dataRow["Id"] = 0;
                }
                else
                {
                    glistdata.Add(dataRow["Id"].ToString());
                }
                //价格和数量
                var priceDetail = new IxsaVanS3PriceHelper(db, shopID).GetBuyBillPrice(detail, dataRow, dr1);

                FxERPS3BuyDetail fxdetail = new FxERPS3BuyDetail();
                fxdetail.ID = dataRow["ID"].ToString();
                fxdetail.BillNumberId = dataRow["BillNumberId"].ToString();
                fxdetail.__RowIndex = rowIndex.ToString();
                rowIndex++;
                fxdetail.OrderBillNumberID = dataRow["OrderBillNumberID"].ToString();//单据订单ID
                fxdetail.OrderBillID = dataRow["OrderBillID"].ToString();//单据订单id
                fxdetail.OrderBillType = dataRow["OrderBillType"].ToString();
                fxdetail.PID = dataRow["PID"].ToString();
                fxdetail.CostingMethod = "0";//成本模式 0加权平均价,1移动平均价,2先进先出,3后进先出,4标准成本,5手动成本(下值 默认默认0)
                fxdetail.UserCode = dataRow["UserCode"].ToString();
                fxdetail.FullName = dataRow["FullName"].ToString();


                fxdetail.IsService = dataRow["IsService"].ToString();
                fxdetail.Remarks = dataRow["Remarks"].ToString();
                fxdetail.InputCostPrice = dataRow["InputCostPrice"].ToDecimalIfNull().ToString();
                //如果基础档案启用批号就开启有效期和生成日期
                if (dataRow["IfUseGoodsNum"].ToBoolean(false))
                {
                    // With batch tracking enabled, batch number and both dates come straight from
                    // the WMS line.
                    fxdetail.GoodsNumber = detail.batchNumber;//商品批号
                    //产品有效期开始日期、产品生产日期
                    fxdetail.ProduceDate = detail.manufactureDate;
                    fxdetail.ValidDate = detail.validityDate;
                }
                else
                {
                    // Without batch tracking the batch number is always blank, and the dates are
                    // kept only when the ExtInfo setting is on.
                    fxdetail.GoodsNumber = "";//商品批号
                    //产品有效期开始日期、产品生产日期
                    fxdetail.ProduceDate = six ? detail.manufactureDate : "";
                    fxdetail.ValidDate = six ? detail.validityDate : "";
                }
                fxdetail.GoodsCostPrice = dataRow["GoodsCostPrice"].ToDecimalIfNull().ToString();
                fxdetail.IsInputCostPrice = dataRow["IsInputCostPrice"].ToBoolean(false).ToString();
                fxdetail.KID = wmsIndex.KInID;
                fxdetail.KFullName = wmsIndex.KInFullName;
                fxdetail.SID = dataRow["SID"].ToString();
                fxdetail.UID = dataRow["UID"].ToString();

                // Quantities, prices, discounts and taxes all come from the price helper, which
                // combines the WMS line with the ERP row and the unit row, not from the ERP row
                // directly.
                fxdetail.Qty = priceDetail.Qty;// 数量平台Index选择的单位数据
                fxdetail.Price = priceDetail.Price;
                fxdetail.NPrice = priceDetail.NPrice;
                fxdetail.Total = priceDetail.Total;
                fxdetail.NTotal = priceDetail.NTotal;
                fxdetail.Discount = priceDetail.Discount;
                fxdetail.DiscountPrice = priceDetail.DiscountPrice;
                fxdetail.NDiscountPrice = priceDetail.NDiscountPrice;
                fxdetail.DiscountTotal = priceDetail.DiscountTotal;
                fxdetail.NDiscountTotal = priceDetail.NDiscountTotal;
                fxdetail.Tax = priceDetail.Tax;
                fxdetail.TaxPrice = priceDetail.TaxPrice;
                fxdetail.NTaxPrice = priceDetail.NTaxPrice;
                fxdetail.TaxTotal = priceDetail.TaxTotal;
                fxdetail.NTaxTotal = priceDetail.NTaxTotal;
                fxdetail.TaxMoney = priceDetail.TaxMoney;
                fxdetail.NTaxMoney = priceDetail.NTaxMoney;
                fxdetail.MUID = priceDetail.MUID;
                fxdetail.IsBaseUnitID = priceDetail.IsBaseUnitID;
                fxdetail.MQty = priceDetail.MQty;
                fxdetail.MUnitRate = priceDetail.MUnitRate;
                fxdetail.MUnitMsg = priceDetail.MUnitMsg;
                fxdetail.MPrice = priceDetail.MPrice;
                fxdetail.NMPrice = priceDetail.NMPrice;
                fxdetail.MDiscountPrice = priceDetail.MDiscountPrice;
                fxdetail.NMDiscountPrice = priceDetail.NMDiscountPrice;
                fxdetail.MTaxPrice = priceDetail.MTaxPrice;
                fxdetail.NMTaxPrice = priceDetail.NMTaxPrice;

                fxdetail.FloatUID = dataRow["FloatUID"].ToString();//辅助单位
                fxdetail.FloatUnitRate = dataRow["FloatUnitRate"].ToString();
                fxdetail.FloatUnitMsg = dataRow["FloatUnitMsg"].ToString();
                fxdetail.FloatUnit = dataRow["FloatUnit"].ToString();
                // The auxiliary-unit quantity comes from the helper's nQty, while the auxiliary
                // unit's ID and rate stay as on the ERP row.
                fxdetail.FloatQty = priceDetail.nQty.ToString();
                fxdetail.CargoID = dataRow["CargoID"].ToString();//货位ID
                fxdetail.CargoFullName = dataRow["CargoFullName"].ToString();//货位名称
                fxdetail.ItemID = dataRow["ItemID"].ToString();
                // The gift flag is derived from the WMS goods status, not from the ERP row.
                fxdetail.IsGift = IWMS.GoodsIsGift(detail.goodsStatus);
                // Each detail starts with its ERP row's draft flag; the callers may overwrite it
                // afterwards.
                fxdetail.Draft = dataRow["Draft"].ToBoolean(false).ToString();
                fxdetail.IsIni = dataRow["IsIni"].ToBoolean(false).ToString();
                fxdetail.PriceSource = dataRow["PriceSource"].ToString();
                fxdetail.Serial = "";//"序列号";
                fxdetail.Remarks1 = "";//备注1";
                fxdetail.Remarks2 = "";//备注2

                wmsIndex.Details.Add(fxdetail);
                // Header totals are sums over lines: two lines with TaxTotal 113 and 226 give
                // TotalMoney 339; TotalQty adds the helper's Qty values.
                wmsIndex.TotalMoney += fxdetail.TaxTotal;
                wmsIndex.NTotalMoney += fxdetail.NTaxTotal;
                wmsIndex.DiscountMoney += fxdetail.DiscountTotal;
                wmsIndex.NDiscountMoney += fxdetail.NDiscountTotal;
                wmsIndex.TaxMoney += fxdetail.TaxMoney;
                wmsIndex.NTaxMoney += fxdetail.NTaxMoney;
                wmsIndex.TotalQty += fxdetail.Qty;
            }

            return wmsIndex;
        }


        #endregion 采购 回仓

        #region 采购预约 回仓
        /// <summary>
        /// IERP
        /// 55	采购入库/WMS采购入库
        /// 回仓
        /// </summary>
        /// <returns></returns>
        public override string BuyOrderCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            #region 查原单
            // The ERP bill number is derived from the WMS number and the shop, so repeating the
            // same callback gives the same number.
            string vchcode = OrderImportUtil.getErpNumber(param.WMSBillNo, shopID);
            // A purchase-in bill that already has this number stops the callback with StopCallBack
            // and returns the existing number inside the exception.
            DataTable dtflag = ExistsBill(db, vchcode, BuyBilltype);
            // These checks sit outside the try block, so their exceptions leave without this
            // method touching raldalinUpOrder.
            if (dtflag != null && dtflag.Rows.Count > 0)
            {
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + vchcode, vchcode);
            }

            string id;
            // GetOrderInfo loads the source purchase order and must return exactly two tables,
            // index and details.
            DataSet ds = GetOrderInfo(db, param, out id);
            if (ds == null || ds.Tables.Count != 2)
            {
                throw new WMSException(StopCallBack, "ERP订单号：" + param.ERPBillNo + ",未找到订单信息");
            }
            DataTable dtIndex = ds.Tables[0];
            if (dtIndex == null || dtIndex.Rows.Count < 1)
            {
                throw new WMSException(-2, "未找到采购订单相关信息！");
            }

            DataTable dtDetail = ds.Tables[1];
            if (dtDetail == null || dtDetail.Rows.Count < 1)
            {
                throw new WMSException(-2, "未找到采购订单明细相关信息！");
            }
            #endregion

            try
            {
                Model.APIParam.ParamConfig paramConfig = new Model.APIParam.ParamConfig();
                paramConfig.shopId = shopID;
                paramConfig.storageNo = param.storageNo;
                // As in the direct callback, the warehouse of the order selects the ERP config,
                // which AddBuyBillByOrder then reads.
                paramConfig.erpBillKtypeId = dtIndex.Rows[0]["KInID"].ToString();
                param.raldalinConfigErp = new WMS().GetErpConfig(db, paramConfig, param.RaldalinConfig);
                //组织ERP参数, 自动记账, 返回 响应内容
                FxERPS3BuyIndex wmsIndex = AddBuyBillByOrder(db, shopID, dtIndex, dtDetail, param);

                //回写门店单据
                bool IsPass = IsBackToPass(db,param.isDraft, shopID, StringExtension.ToInt(BuyOrderBilltype), 1);
                // On this path the draft flag is cleared for header and details whenever posting
                // is allowed; there is no product-update check.
                if (IsPass)
                {
                    wmsIndex.Draft = "false";
                    for (int i = 0; i < wmsIndex.Details.Count; i++)
                    {
                        wmsIndex.Details[i].Draft = wmsIndex.Draft;
                    }
                }

                FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> wmsRReturnstatus = ToS3APIBuyBill(db,raldalinUpOrder.ShopId, wmsIndex, IsPass);
                if (wmsRReturnstatus.Errors != null && wmsRReturnstatus.Errors.Count > 0)
                {
                    raldalinUpOrder.Message = wmsRReturnstatus.Errors[0].ErrorMessage;
                    raldalinUpOrder.IsSync = 3;
                    throw new WMSException(wmsRReturnstatus.Code, "单据回调失败。" + wmsRReturnstatus.Errors[0].ErrorMessage);
                }
                // Bill ID 0 without errors is reported as a failure, the same as in
                // BuyWarehouseCallBack.
                if (wmsRReturnstatus.Result.BillNumberid == 0)
                {
                    raldalinUpOrder.Message = wmsRReturnstatus.Result.Message;
                    raldalinUpOrder.IsSync = 3;
                    throw new WMSException(wmsRReturnstatus.Code, "单据回调失败。" + wmsRReturnstatus.Result.Message);
                }

                #region 采购预约单操作“关联ERP单号采购预约单号”字段
                //业务处理
                //自定义字段内容格式：ERP前缀+预约单单号 多条记录逗号（,）分隔
                AddCustomField(db, wmsRReturnstatus.Result.BillNumberid, dtIndex.Rows[0]["BillNumberid"].ToInt32IfNull(), BuyBilltype.ToInt32IfNull(), BuyOrderBilltype.ToInt32IfNull());
                #endregion

                // Here the new ERP bill's code, not param.ERPBillNo, is recorded as the new ERP
                // order number, and the derived number is returned.
                raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                raldalinUpOrder.CallBackErpNewOrderNo = wmsIndex.BillCode;
                raldalinUpOrder.Message = wmsRReturnstatus.Result.Message;
                return vchcode;
            }
            catch (WMSException wex)
            {
                // Only WMSException is caught here; it is rethrown with the same error code and a
                // prefixed message. Other exceptions propagate without setting IsSync.
                raldalinUpOrder.Message = wex.Message;
                raldalinUpOrder.IsSync = 3;
                throw new WMSException(wex.ErrorCode, "单据回调失败。" + wex.Message);
            }
        }
        #endregion 采购预约 回仓

        #endregion IERP对象

    }
}
