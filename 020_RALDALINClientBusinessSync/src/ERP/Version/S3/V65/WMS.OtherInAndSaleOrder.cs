/*
 * Turns warehouse callback data into S3 ERP bills: an other-inbound bill, and a sales outbound
 * bill drawn from an existing sales order. Both builders read the bill header from the first row
 * of an index table and load unit data for every product in the detail table. They then walk
 * param.detail, match each callback line to a detail row, and let IxsaVanS3PriceHelper derive
 * quantities and prices. SaleOrderCallBack drives the sales path: it loads the order, resolves the
 * ERP warehouse config into param.raldalinConfigErp, builds the bill with AddSaleBillByOrder,
 * posts it through ToS3APISaleBill and records the outcome on raldalinUpOrder. ToS3APIOtherInBill
 * posts a bill built by AddOtherInBill.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.SDK.FxS3.ModelResult;
using RALDALIN.SDK.FxS3.ModelParam;
using RALDALIN.SDK.FxS3;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System.Data.SqlClient;
using RALDALIN.SDK.RENMETRA.ModelResult;
using RALDALIN.SDK.RENMETRA.ModelParam;
using RALDALIN.SDK.RENMETRA;
using RALDALIN.SDK.JalveVan;
using RALDALIN.Client.Model.Enum;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V65
{
    public partial class WMS : IWMS
    {
        #region 入库
        /// <summary>
        /// 其他入库单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="dtIndex"></param>
        /// <param name="dtDetail"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public FxERPS3OtherBillIndex AddOtherInBill(IDataBase db, int shopID, DataTable dtIndex, DataTable dtDetail, ParamCallBack param)
        {
            // Collects the distinct product IDs across all detail rows, so the unit query runs
            // once for the whole bill. First-appearance order is kept: rows with PIDs 7, 9, 7 give
            // [7, 9].
            List<string> PIDList = new List<string>();
            foreach (DataRow rowdetail in dtDetail.Select())
            {
                if (!PIDList.Contains(rowdetail["PID"].ToString()))
                {
                    PIDList.Add(rowdetail["PID"].ToString());
                }
            }
            // The product interface is chosen per shop. Its unit table is searched later by
            // GetUnit and GetAddRow for each callback line. A null or empty result stops the bill
            // with a shop-data error before any header work is done.
            IProduct productInfo = SyncFactory.GetProduct(shopID + "");
            DataTable productunit = productInfo.GetProductUnitByPtypeId(db, PIDList.ToJoinSqlString());
            if (productunit == null || productunit.Rows.Count == 0)
            {
                throw new WMSException((int)ExceptionTypeEnum.ShopDataError, "未找到商品的单位信息");
            }
            #region 主数据赋值
            FxERPS3OtherBillIndex dataIndex = new FxERPS3OtherBillIndex();
            // Header fields come only from the first row of dtIndex and any further rows are
            // ignored. An empty index table throws on Rows[0].
            dataIndex.BillNumberId = dtIndex.Rows[0]["BillNumberId"].ToStringIfNull();
            // GetBillDate derives the date from the config extension info, the callback date and
            // the order date. The result is written back into the DataTable row, so the next line
            // and any later reader of that row see the adjusted value.
            dtIndex.Rows[0]["BillDate"] = GetBillDate(param.RaldalinConfig.ExtInfo, param.billDate, dtIndex.Rows[0]["BillDate"].ToString(), "yyyy-MM-dd HH:mm:ss");
            dataIndex.BillDate = dtIndex.Rows[0]["BillDate"].ToStringIfNull();
            dataIndex.BillCode = dtIndex.Rows[0]["BillCode"].ToStringIfNull();
            dataIndex.BillType = dtIndex.Rows[0]["BillType"].ToStringIfNull();
            dataIndex.BID = dtIndex.Rows[0]["BID"].ToStringIfNull();
            dataIndex.BFullName = dtIndex.Rows[0]["BFullName"].ToStringIfNull();
            dataIndex.DealBID = dtIndex.Rows[0]["DealBID"].ToStringIfNull();
            dataIndex.DealBName = dtIndex.Rows[0]["DealBName"].ToStringIfNull();
            dataIndex.EID = dtIndex.Rows[0]["EID"].ToStringIfNull();
            dataIndex.EFullName = dtIndex.Rows[0]["EFullName"].ToStringIfNull();
            dataIndex.KInID = dtIndex.Rows[0]["KInID"].ToStringIfNull();
            dataIndex.KInFullName = dtIndex.Rows[0]["KInFullName"].ToStringIfNull();
            dataIndex.KOutID = dtIndex.Rows[0]["KOutID"].ToStringIfNull();
            dataIndex.KOutFullName = dtIndex.Rows[0]["KOutFullName"].ToStringIfNull();
            dataIndex.DID = dtIndex.Rows[0]["DID"].ToStringIfNull();
            dataIndex.DFullName = dtIndex.Rows[0]["DFullName"].ToStringIfNull();
            dataIndex.SID = dtIndex.Rows[0]["SID"].ToStringIfNull();
            dataIndex.SFullName = dtIndex.Rows[0]["SFullName"].ToStringIfNull();
            dataIndex.Maker = dtIndex.Rows[0]["Maker"].ToStringIfNull();
            dataIndex.MakerName = dtIndex.Rows[0]["MakerName"].ToStringIfNull();
            // The TotalMoney and TotalQty copied here are provisional; both are overwritten from
            // the built details after the loop.
            dataIndex.TotalMoney = dtIndex.Rows[0]["TotalMoney"].ToStringIfNull();
            dataIndex.TotalQty = dtIndex.Rows[0]["TotalQty"].ToStringIfNull();
            dataIndex.Explain = dtIndex.Rows[0]["Explain"].ToStringIfNull();
            dataIndex.Comment = dtIndex.Rows[0]["Comment"].ToStringIfNull();
            dataIndex.Draft = dtIndex.Rows[0]["Draft"].ToBoolean();
            dataIndex.OtherInOutType = dtIndex.Rows[0]["OtherInOutType"].ToStringIfNull();
            dataIndex.MultAType = dtIndex.Rows[0]["MultAType"].ToStringIfNull();
            dataIndex.Details = new List<FxERPS3OtherBillDetail>();
            // Row indexes sent to the API start at 1 for this bill.
            int i = 1;
            // recordId holds the detail-row Ids already claimed by an earlier callback line.
            // setDate says whether dates are sent for products that do not track batches.
            var recordId = new List<string>();
            var setDate = IsSetDate(param.RaldalinConfig.ExtInfo);
            #endregion
            //明细
            foreach (ParamCallBackDetail item in param.detail)
            {
                // First tries the exact order line by detail Id plus product code. Single quotes
                // in the code are doubled because DataTable.Select expressions use them as string
                // delimiters, and a null skuNo becomes an empty code. erpdetailId is inserted
                // unquoted, as a number. With no exact hit, the first row with the same product
                // code is used instead.
                var detailitem = dtDetail.Select("Id=" + item.erpdetailId + " and UserCode='" + (item.skuNo ?? "").Replace("'", "''") + "'").FirstOrDefault();
                if (detailitem == null)
                {
                    detailitem = dtDetail.Select("UserCode='" + (item.skuNo ?? "").Replace("'", "''") + "'").FirstOrDefault();
                }
                DataRow unitRow;
                if (detailitem == null)
                {
                    // With no matching row at all, GetAddRow supplies a new detail row and its
                    // unit row. The bill is then flagged as containing an added product, with a
                    // message for the caller.
                    GetAddRow(db, shopID, dtDetail, param, productInfo, productunit, item, out detailitem, out unitRow);
                    //是否有更新商品
                    dataIndex.productIsUpdate = true;
                    dataIndex.productUpdateMessage = "有新增商品";
                }
                else
                {
                    // For a matched row, the unit is looked up in the preloaded unit table by
                    // product ID and this callback line.
                    unitRow = GetUnit(detailitem["PID"].ToString(), productunit, new List<ParamCallBackDetail> { item });//查询商品单位
                }
                // When two callback lines land on the same detail row, only the first keeps the
                // row Id and later ones set it to 0 on the shared DataRow, which is what
                // dataItem.ID reads below. Example: two lines both match row Id 15; the first
                // records "15", the second finds "15" present and sends ID "0". After that, a
                // Select by Id 15 no longer finds the row and falls back to code matching.
                if (recordId.Contains(detailitem["Id"].ToString()))
                {
                    detailitem["Id"] = 0;
                }
                else
                {
                    recordId.Add(detailitem["Id"].ToString());
                }
                FxERPS3OtherBillDetail dataItem = new FxERPS3OtherBillDetail();
                // The price helper works out quantity, units, unit rate, price and total from the
                // callback line, the detail row and its unit row. Every quantity and money field
                // below comes from it rather than from the order row.
                var priceHelper = new IxsaVanS3PriceHelper(db, shopID).GetBuyBillPrice(item, detailitem, unitRow);
                dataItem.__RowIndex = i;
                i++;
                dataItem.BillNumberID = dataIndex.BillNumberId;
                dataItem.PID = detailitem["PID"].ToString();
                dataItem.CostingMethod = detailitem["CostingMethod"].ToString();
                dataItem.UserCode = detailitem["UserCode"].ToString();
                dataItem.FullName = detailitem["FullName"].ToString();
                dataItem.KID = detailitem["KID"].ToString();
                dataItem.KFullName = detailitem["KFullName"].ToString();
                dataItem.Remarks = detailitem["Remarks"].ToString();
                dataItem.ID = detailitem["ID"].ToString();
                dataItem.InputCostPrice = detailitem["InputCostPrice"].ToDecimalIfNull().ToString();
                // Batch-tracked products take the batch number and both dates from the callback.
                // Other products send an empty batch number and send the dates only when setDate
                // is true.
                if (detailitem["IfUseGoodsNum"].ToBoolean())
                {
                    dataItem.GoodsNumber = item.batchNumber;
                    dataItem.ProduceDate = item.manufactureDate;
                    dataItem.ValidDate = item.validityDate;
                }
                else
                {
                    dataItem.GoodsNumber = "";
                    dataItem.ProduceDate = setDate ? item.manufactureDate : "";
                    dataItem.ValidDate = setDate ? item.validityDate : "";
                }
                dataItem.GoodsCostPrice = detailitem["GoodsCostPrice"].ToDecimalIfNull().ToString();
                dataItem.IsInputCostPrice = detailitem["IsInputCostPrice"].ToString();
                dataItem.SID = detailitem["SID"].ToString();
                // Qty and Total set from the helper are the values summed into the header totals
                // after the loop.
                dataItem.Qty = priceHelper.Qty;
                
                dataItem.Price = priceHelper.Price;
                dataItem.IsBaseUnitID = priceHelper.IsBaseUnitID.ToString();
                dataItem.UID = priceHelper.UID;
                dataItem.MUID = priceHelper.MUID;
                dataItem.MQty = priceHelper.MQty;
                dataItem.Total = priceHelper.Total;
                dataItem.MUnitRate = priceHelper.MUnitRate;
                dataItem.MUnitMsg = detailitem["MUnitMsg"].ToString();
                dataItem.MPrice = priceHelper.MPrice;
                dataItem.FloatUID = detailitem["FloatUID"].ToString();
                dataItem.FloatUnitRate = detailitem["FloatUnitRate"].ToString();
                dataItem.FloatUnitMsg = detailitem["FloatUnitMsg"].ToString();
                dataItem.FloatUnit = detailitem["FloatUnit"].ToString();
                // FloatQty comes from the helper's nQty, while the other float-unit fields are
                // copied from the detail row.
                dataItem.FloatQty = priceHelper.nQty.ToString();
                dataItem.CargoID = detailitem["CargoID"].ToString();
                dataItem.CargoFullName = detailitem["CargoFullName"].ToString();
                dataItem.ItemID = detailitem["ItemID"].ToString();
                // Each detail carries the header's draft flag as read from the order.
                dataItem.Draft = dataIndex.Draft;
                dataItem.IsIni = detailitem["IsIni"].ToBoolean().ToString();
                dataItem.Serial = detailitem["Serial"].ToString();
                dataItem.IfSerial = detailitem["IfSerial"].ToInt32IfNull().ToString();
                dataItem.SerialLength = detailitem["SerialLength"].ToString();
                dataItem.Remarks1 = detailitem["Remarks1"].ToString();
                dataItem.Remarks2 = detailitem["Remarks2"].ToString();
                dataIndex.Details.Add(dataItem);
            }
            // Header totals are rebuilt from the details so they reflect the callback quantities,
            // not the order's totals. With no callback lines both become 0.
            dataIndex.TotalQty = dataIndex.Details.Sum(x => x.Qty).ToString();
            dataIndex.TotalMoney = dataIndex.Details.Sum(x => x.Total).ToString();
            return dataIndex;
        }
        /// <summary>
        /// 保存其他入库单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="fxs3Index"></param>
        /// <param name="isPass"></param>
        /// <returns></returns>
        protected FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> ToS3APIOtherInBill(IDataBase db, int shopID, FxERPS3OtherBillIndex fxs3Index, bool isPass)
        {
            // SDK settings are read per shop for API version "2.0". isPass is passed to
            // OtherInBillSave unchanged, and the API result is returned unchecked for the caller
            // to inspect.
            IxsaVanS3Helper helper = new IxsaVanS3Helper();
            IxsaVanS3SDKV2 SDK = new IxsaVanS3SDKV2(helper.GetFxSDKCfgInfo(db, shopID, "2.0"));
            FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> result = SDK.OtherInBillSave(fxs3Index, isPass);
            return result;
        }
        #endregion

        #region 出库
        /// <summary>
        /// 创建销售出库单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dtIndex"></param>
        /// <param name="dtDetail"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public FxERPS3SaleIndex AddSaleBillByOrder(IDataBase db, int shopID, DataTable dtIndex, DataTable dtDetail, ParamCallBack param)
        {
            List<ParamCallBackDetail> parallback = param.detail;
            #region 主数据赋值
            FxERPS3SaleIndex dataIndex = new FxERPS3SaleIndex();
            dataIndex.BillNumberId = "-1";    //必须
            // The order's bill type and number are kept on the header so the saved sale bill links
            // back to the order. Each detail repeats this link with the order row's BillNumberID
            // and ID.
            dataIndex.OrderBillType = dtIndex.Rows[0]["BillType"].ToString();
            dataIndex.OrderBillNumberID = dtIndex.Rows[0]["BillNumberID"].ToString();
            // The new bill code is derived from the warehouse bill number and the shop.
            // SaleOrderCallBack returns this code on success.
            dataIndex.BillCode = OrderImportUtil.getErpNumber(param.WMSBillNo, shopID);
            dataIndex.EID = dtIndex.Rows[0]["EID"].ToString();
            dataIndex.EFullName = dtIndex.Rows[0]["EFullName"].ToString();
            dataIndex.IsIni = false;
            dataIndex.BillType = SaleBilltype;
            dataIndex.SID = dtIndex.Rows[0]["SID"].ToString();
            dataIndex.SFullName = dtIndex.Rows[0]["SFullName"].ToString();
            // The outbound warehouse comes from the ERP config resolved for this storage, not from
            // the order. SaleOrderCallBack must set raldalinConfigErp before this method runs.
            dataIndex.KOutID = param.raldalinConfigErp.KtypeInfo.Krec;
            dataIndex.KOutFullName = param.raldalinConfigErp.KtypeInfo.KFullName;
            // The adjusted date is written back as in AddOtherInBill. GetAlertday below receives
            // this adjusted dataIndex.BillDate.
            dtIndex.Rows[0]["BillDate"] = GetBillDate(param.RaldalinConfig.ExtInfo, param.billDate, dtIndex.Rows[0]["BillDate"].ToString(), "yyyy-MM-dd HH:mm:ss");
            dataIndex.BillDate = dtIndex.Rows[0]["BillDate"].ToString();
            dataIndex.Maker = dtIndex.Rows[0]["Maker"].ToString();
            dataIndex.MakerName = dtIndex.Rows[0]["MakerName"].ToString();
            dataIndex.DID = dtIndex.Rows[0]["DID"].ToString();
            dataIndex.DFullName = dtIndex.Rows[0]["DFullName"].ToString();
            // The text starts with the ERP order number and a fixed marker, then the callback
            // remark. GetSummaryOrComment combines it with the order's Comment and Explain
            // according to config and returns a map read by its "Comment" and "Summary" keys.
            var defaultComment = "原单:" + param.ERPBillNo + " 第三方回写生成 ";
            var mremark = GetSummaryOrComment(param.RaldalinConfig.SummaryOrComment, defaultComment + param.remark, dtIndex.Rows[0]["Comment"].ToString(), dtIndex.Rows[0]["Explain"].ToString());
            dataIndex.Explain = mremark["Comment"];
            dataIndex.Comment = mremark["Summary"];
            dataIndex.CheckIndex = dtIndex.Rows[0]["CheckIndex"].ToInt32IfNull();//批发订单
            // The bill is built as a draft here. SaleOrderCallBack sets Draft to false when
            // IsBackToPass allows posting.
            dataIndex.Draft = true;                             //false 正式单据 true草稿单据
            dataIndex.BID = dtIndex.Rows[0]["BID"].ToString();
            dataIndex.BFullName = dtIndex.Rows[0]["BFullName"].ToString();
            dataIndex.DealBID = dtIndex.Rows[0]["DealBID"].ToString();
            dataIndex.DealBName = dtIndex.Rows[0]["DealBName"].ToString();
            dataIndex.AID = dtIndex.Rows[0]["AID"].ToString();   //银行账号ID
            dataIndex.CID = dtIndex.Rows[0]["CID"].ToString();
            dataIndex.CFullName = dtIndex.Rows[0]["CFullName"].ToString();
            // Money and quantity totals start at zero and are summed over the details in the loop.
            // Preference, tax and discount amounts are taken from the order as they are.
            dataIndex.TotalInMoney = 0;                                       //合计实收金额
            dataIndex.NTotalInMoney = 0;                                //金额不含折扣
            dataIndex.IniCompleteTotal = 0;
            dataIndex.IniNCompleteTotal = 0;
            dataIndex.TotalMoney = 0;                                        //合计金额                                      
            dataIndex.NTotalMoney = 0;                                       //金额(不含折扣)
            dataIndex.PreferenceMoney = dtIndex.Rows[0]["PreferenceMoney"].ToDecimalIfNull();     //合计优惠金额
            dataIndex.NPreferenceMoney = dtIndex.Rows[0]["NPreferenceMoney"].ToDecimalIfNull();    //优惠金额(不含折扣)
            dataIndex.Tax = dtIndex.Rows[0]["Tax"].ToDecimalIfNull();                 //合计税额
            dataIndex.Discount = dtIndex.Rows[0]["Discount"].ToDecimalIfNull();              //单据折扣
            dataIndex.Rate = "1";                 //汇率
            dataIndex.TotalQty = 0;                                   //合计数量
            dataIndex.IfMulAccount = dtIndex.Rows[0]["IfMulAccount"].ToString();           //是否分期收款单
            dataIndex.MultAType = dtIndex.Rows[0]["MultAType"].ToString();

            dataIndex.IsStockAlarmCheckPass = false;    //是否预警
            dataIndex.VipId = "0";                                       //vipId
            dataIndex.DiscountMoney = 0;
            dataIndex.NDiscountMoney = 0;
            dataIndex.ServiceDiscountMoney = 0;
            dataIndex.NServiceDiscountMoney = 0;
            dataIndex.TaxMoney = 0;
            dataIndex.NTaxMoney = 0;
            dataIndex.CostSale = false;
            // The alert-day value is computed from the order's BID and the adjusted bill date.
            dataIndex.AlertDay = GetAlertday(db, dtIndex.Rows[0]["BID"].ToString(), dataIndex.BillDate).ToString();
            dataIndex.PrePriceNum = dtIndex.Rows[0]["PrePriceNum"].ToString();
            #endregion

            dataIndex.Details = new List<FxERPS3SaleDetail>();
            dataIndex.SkipVirtualStock = false;
            dataIndex.SkipCostPrice = false;
            // As in AddOtherInBill, the unit query covers every product in the order's detail
            // rows, not only those named in the callback.
            List<string> PIDList = new List<string>();
            foreach (DataRow rowdetail in dtDetail.Select())
            {
                if (!PIDList.Contains(rowdetail["PID"].ToString()))
                {
                    PIDList.Add(rowdetail["PID"].ToString());
                }
            }
            IProduct productInfo = SyncFactory.GetProduct(shopID + "");
            DataTable productunit = productInfo.GetProductUnitByPtypeId(db, PIDList.ToJoinSqlString());
            if (productunit == null || productunit.Rows.Count == 0)
            {
                throw new WMSException((int)ExceptionTypeEnum.ShopDataError, "未找到商品的单位信息");
            }
            var product = SyncFactory.GetProduct(shopID.ToString());
            int i = 0;
            var setDate = IsSetDate(param.RaldalinConfig.ExtInfo);
            //明细
            foreach (ParamCallBackDetail item in parallback)
            {
                // Unlike the inbound bill, there is no fallback. A callback line must match an
                // order row by both detail Id and PUserCode, or the whole bill fails, reporting
                // that the referenced order line was deleted or changed.
                var detailitem = dtDetail.Select("Id=" + item.erpdetailId + " and PUserCode='" + (item.skuNo ?? "").Replace("'", "''") + "'").FirstOrDefault();
                if (detailitem == null)
                {
                    throw new WMSException((int)ExceptionTypeEnum.ShopDataError, "商品[" + item.skuNo + "]引用的订单记录已被删除或修改，请确认后重试");
                }
                //明细赋值
                DataRow unitRow = GetUnit(detailitem["PID"].ToString(), productunit, new List<ParamCallBackDetail> { item });//查询商品单位
                // Batch checking runs only when the product tracks batches and the batch number,
                // production date or expiry date differs from the order line.
                if (detailitem["IfUseGoodsNum"].ToBoolean() && (item.batchNumber != detailitem["GoodsNumber"].ToString() || item.manufactureDate != detailitem["ProduceDate"].ToString() || item.validityDate != detailitem["ValidDate"].ToString()))
                {
                    // CheckBatch receives the order header, the matched order row and the callback
                    // line, and can stop the bill by throwing.
                    CheckBatch(db, dtIndex, detailitem, item);
                }
                // The same price helper as the inbound bill produces every quantity, price,
                // discount and tax figure copied below.
                var priceHelper = new IxsaVanS3PriceHelper(db, shopID).GetBuyBillPrice(item, detailitem, unitRow);
                FxERPS3SaleDetail dataDetail = new FxERPS3SaleDetail();
                // Row indexes for the sale bill start at 0 and are sent as strings.
                dataDetail.__RowIndex = i.ToString();
                i++;
                dataDetail.BillNumberId = "-1";
                dataDetail.Id = "-1";
                dataDetail.OrderBillNumberID = detailitem["BillNumberID"].ToInt32IfNull();
                dataDetail.OrderBillID = detailitem["ID"].ToInt32IfNull();
                dataDetail.OrderBillType = dtIndex.Rows[0]["BillType"].ToString().ToInt();
                // Every line ships from the warehouse resolved in SaleOrderCallBack, whatever
                // warehouse the order row named.
                dataDetail.KID = param.raldalinConfigErp.KtypeInfo.Krec;
                dataDetail.KFullName = param.raldalinConfigErp.KtypeInfo.KFullName;
                dataDetail.CargoID = detailitem["CargoID"].ToString();
                dataDetail.CargoFullName = detailitem["CargoFullName"].ToString();
                dataDetail.PID = detailitem["PID"].ToString();
                dataDetail.CostingMethod = detailitem["CostingMethod"].ToString();
                dataDetail.UserCode = detailitem["PUserCode"].ToString();
                dataDetail.FullName = detailitem["PFullName"].ToString();
                dataDetail.IsService = detailitem["IsService"].ToString();
                dataDetail.Qty = priceHelper.Qty;
                dataDetail.MQty = priceHelper.MQty;
                dataDetail.Tax = priceHelper.Tax;
                dataDetail.Discount = detailitem["Discount"].ToString();
                dataDetail.DiscountTotal = priceHelper.DiscountTotal;
                dataDetail.NDiscountTotal = priceHelper.NDiscountTotal;
                dataDetail.TaxTotal = priceHelper.TaxTotal;
                dataDetail.NTaxTotal = priceHelper.NTaxTotal;
                dataDetail.Total = priceHelper.Total;
                dataDetail.NTotal = priceHelper.NTotal;
                dataDetail.TaxMoney = priceHelper.TaxMoney;
                dataDetail.NTaxMoney = priceHelper.NTaxMoney;
                dataDetail.Price = priceHelper.Price;
                dataDetail.NPrice = priceHelper.NPrice;
                dataDetail.MPrice = priceHelper.MPrice;
                dataDetail.NMPrice = priceHelper.NMPrice;
                dataDetail.DiscountPrice = priceHelper.DiscountPrice;
                dataDetail.MDiscountPrice = priceHelper.MDiscountPrice;
                dataDetail.NDiscountPrice = priceHelper.NDiscountPrice;
                dataDetail.NMDiscountPrice = priceHelper.NMDiscountPrice;
                dataDetail.TaxPrice = priceHelper.TaxPrice;
                dataDetail.MTaxPrice = priceHelper.MTaxPrice;
                dataDetail.NTaxPrice = priceHelper.NTaxPrice;
                dataDetail.NMTaxPrice = priceHelper.NMTaxPrice;
                dataDetail.MUID = priceHelper.MUID;
                dataDetail.MUnitRate = priceHelper.MUnitRate;
                dataDetail.MUnitMsg = detailitem["MUnitMsg"].ToString();
                dataDetail.ItemId = detailitem["ItemId"].ToString();
                // Batch-tracked products take the callback batch data. Others send an empty batch
                // number, and send dates only when setDate is true.
                if (detailitem["IfUseGoodsNum"].ToBoolean())
                {
                    dataDetail.GoodsNumber = item.batchNumber;
                    dataDetail.ProduceDate = item.manufactureDate;
                    dataDetail.ValidDate = item.validityDate;
                }
                else
                {
                    dataDetail.GoodsNumber = "";
                    dataDetail.ProduceDate = setDate ? item.manufactureDate : "";
                    dataDetail.ValidDate = setDate ? item.validityDate : "";
                }

                dataDetail.Remarks = detailitem["Remarks"].ToString();
                dataDetail.UID = detailitem["UID"].ToString();
                dataDetail.FloatUID = detailitem["FloatUID"].ToString();
                dataDetail.FloatUnitMsg = detailitem["FloatUnitMsg"].ToString();
                dataDetail.FloatUnit = detailitem["FloatUnit"].ToString();
                dataDetail.FloatQty = priceHelper.nQty.ToString();
                dataDetail.FloatUnitRate = detailitem["FloatUnitRate"].ToString();
                dataDetail.IsInputCostPrice = detailitem["IsInputCostPrice"].ToBoolean();
                dataDetail.InputCostPrice = detailitem["InputCostPrice"].ToDecimalIfNull().ToString();
                dataDetail.GoodsCostPrice = detailitem["GoodsCostPrice"].ToDecimalIfNull().ToString();
                // Gift status comes from the callback's goodsStatus, not from the order row.
                dataDetail.IsGift = GoodsIsGift(item.goodsStatus);
                dataDetail.PriceSource = detailitem["PriceSource"].ToString();
                dataDetail.EntryCode = detailitem["EntryCode"].ToString();
                // Promotion, price-rule, reference-cost and serial data are reset on every line.
                dataDetail.PromotionIDs = "";
                dataDetail.IfPromotion = false;
                dataDetail.ReferCostPrice = 0;
                dataDetail.PriceRuleID = 0;
                dataDetail.PriceDetailID = "0";
                dataDetail.IfSerial = 0;
                dataIndex.Details.Add(dataDetail);

                //合计金额和数量
                dataIndex.TotalMoney = dataIndex.TotalMoney + dataDetail.TaxTotal;
                // Totals accumulate per line. TotalMoney adds each TaxTotal and NTotalMoney adds
                // each NTaxTotal, so lines with TaxTotal 100 and 50 give TotalMoney 150. Discount
                // and tax money follow the same pattern, and TotalQty sums the helper quantities.
                dataIndex.NTotalMoney = dataIndex.NTotalMoney + dataDetail.NTaxTotal;
                dataIndex.DiscountMoney = dataIndex.DiscountMoney + dataDetail.DiscountTotal;
                dataIndex.NDiscountMoney = dataIndex.NDiscountMoney + dataDetail.NDiscountTotal;
                dataIndex.TaxMoney = dataIndex.TaxMoney + dataDetail.TaxMoney;
                dataIndex.NTaxMoney = dataIndex.NTaxMoney + dataDetail.NTaxMoney;
                dataIndex.TotalQty = dataIndex.TotalQty + dataDetail.Qty;
            }
            return dataIndex;
        }

        /// <summary>
        /// 保存销售出库单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="fxs3Index"></param>
        /// <param name="isPass"></param>
        /// <returns></returns>
        protected FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> ToS3APISaleBill(IDataBase db, int shopID, FxERPS3SaleIndex fxs3Index, bool isPass)
        {
            // Uses the same per-shop "2.0" SDK setup as the inbound save. The SaleBillSave result
            // is returned unchecked; SaleOrderCallBack inspects it.
            IxsaVanS3Helper helper = new IxsaVanS3Helper();
            IxsaVanS3SDK sdk = new IxsaVanS3SDKV2(helper.GetFxSDKCfgInfo(db, shopID, "2.0"));
            return sdk.SaleBillSave(fxs3Index, isPass);
        }
        #endregion

        #region 送货/提货回传
        /// <summary>
        /// 订单回传
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="raldalinUpOrder"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override string SaleOrderCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            // Every failure path below leaves raldalinUpOrder marked FailSync with a message
            // before the exception leaves this method.
            try
            {
                string orderBillCode = "";
                // GetOrderInfo must return exactly two tables, the order header and its details.
                // Any other count is treated as order not found and raised with the StopCallBack
                // code.
                DataSet dsOrderInfo = GetOrderInfo(db, param, out orderBillCode);
                if (dsOrderInfo == null || dsOrderInfo.Tables.Count != 2)
                {
                    throw new WMSException(StopCallBack, "ERP订单号：" + param.ERPBillNo + ",未找到订单信息");
                }
                #region 数据校验
                DataTable dtIndex = dsOrderInfo.Tables[0];
                if (dtIndex == null || dtIndex.Rows.Count == 0)
                {
                    throw new WMSException((int)ExceptionTypeEnum.OtherException, "ERP单据编号不正确!");
                }
                // A draft value of "0" returns the ERP order number without building or posting
                // any bill.
                if (dtIndex.Rows[0]["draft"].ToString() == "0")
                {
                    return param.ERPBillNo;
                }
                DataTable dtDetail = dsOrderInfo.Tables[1];
                if (dtDetail == null || dtDetail.Rows.Count == 0)
                {
                    throw new WMSException((int)ExceptionTypeEnum.OtherException, "ERP单据明细不存在!");
                }
                // The ERP config is resolved, through a fresh WMS instance, for the callback's
                // storage number and the order's outbound warehouse. It is stored on param because
                // AddSaleBillByOrder reads its warehouse.
                ParamConfig paramDB = new ParamConfig();
                paramDB.shopId = shopID;
                paramDB.storageNo = param.storageNo;
                paramDB.erpBillKtypeId = dtIndex.Rows[0]["KOutID"].ToString();
                param.raldalinConfigErp = new WMS().GetErpConfig(db, paramDB, param.RaldalinConfig);
                #endregion

                FxERPS3SaleIndex fxIn = AddSaleBillByOrder(db, shopID, dtIndex, dtDetail, param);

                // IsBackToPass decides from the callback draft flag, the shop and the sales-order
                // bill type whether the bill is saved as formal. The same decision sets Draft and
                // is passed to the save call.
                var isPass = IsBackToPass(db, param.isDraft, shopID, SaleOrderBilltype.ToInt(0, int.MinValue, int.MaxValue), 2);
                if (isPass)
                {
                    fxIn.Draft = false;
                }
                // The bill is posted under raldalinUpOrder.ShopId, while every earlier lookup used
                // shopID.
                FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> outResult = ToS3APISaleBill(db, raldalinUpOrder.ShopId, fxIn, isPass);
                // There are two failure forms. One is an error list. The other is a success result
                // with BillNumberid 0. Both record the message on raldalinUpOrder and throw.
                if (outResult.Errors != null && outResult.Errors.Count > 0)
                {
                    raldalinUpOrder.Message = outResult.Errors[0].ErrorMessage;
                    raldalinUpOrder.IsSync = (int)EnumUpOrderStatus.FailSync;
                    throw new WMSException(outResult.Code, "单据回调失败。" + outResult.Errors[0].ErrorMessage);
                }
                if (outResult.Result.BillNumberid == 0)
                {
                    raldalinUpOrder.Message = outResult.Result.Message;
                    raldalinUpOrder.IsSync = (int)EnumUpOrderStatus.FailSync;
                    throw new WMSException(outResult.Code, "单据回调失败。" + outResult.Result.Message);
                }
                //销售订单增加自定义字段ERP单据ID
                AddCustomField(db, outResult.Result.BillNumberid, dtIndex.Rows[0]["BillNumberid"].ToInt32IfNull(), SaleBilltype.ToInt32IfNull(), SaleOrderBilltype.ToInt32IfNull());
                // On success, the warehouse bill number, the new ERP bill code and the API message
                // are stored on raldalinUpOrder. IsSync is not changed on this path.
                raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                raldalinUpOrder.CallBackErpNewOrderNo = fxIn.BillCode;
                raldalinUpOrder.Message = outResult.Result.Message;
                return fxIn.BillCode;
            }
            catch (WMSException ex)
            {
                // WMSExceptions thrown inside the try, including the two above, arrive here. The
                // message is recorded again from the exception, and the same exception is
                // rethrown.
                raldalinUpOrder.Message = ex.Message;
                raldalinUpOrder.IsSync = (int)EnumUpOrderStatus.FailSync;
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception is recorded and wrapped in a WMSException with the
                // OtherException code, so failures leave this method only as WMSException.
                raldalinUpOrder.Message = ex.Message;
                raldalinUpOrder.IsSync = (int)EnumUpOrderStatus.FailSync;
                throw new WMSException((int)ExceptionTypeEnum.OtherException, "单据回调失败。" + ex.Message);
            }
        }
        #endregion
    }
}
