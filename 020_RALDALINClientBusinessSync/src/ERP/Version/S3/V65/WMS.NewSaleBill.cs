/*
 * Turns warehouse callback data into ERP sale bills and sale-return bills and submits them through
 * the S3 API helpers. Each entry point checks that the target ERP bill number is not already
 * taken, then resolves base-data IDs into param.raldalinConfigErp. It then builds an
 * FxERPS3SaleIndex or FxERPS3SaleBackIndex, with one detail per callback line. It sends the bill
 * and records the outcome on the RaldalinUpOrderBase passed in. GetUnit picks the unit row used
 * for each detail line. GetErpTableNameInfo maps bill type codes to index and detail table names,
 * and AddCustomField copies user-defined columns between bill tables.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.Enum;
using RALDALIN.SDK.FxS3;
using RALDALIN.SDK.FxS3.ModelParam;
using RALDALIN.SDK.FxS3.ModelResult;

#endregion

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V65
{
    public partial class WMS : IWMS
    {
        /// <summary>
        /// Picks the unit row for a product from unitTable, keeping only rows whose ptypeid
        /// matches. For a detail it tries three matches in order: name and rate together, then rate
        /// alone, then name alone. Example: assUnit "box", unitRate 12, with rows (pcs, 1) and
        /// (carton, 12). The first match fails, so the rate-only match returns the carton row. A
        /// null table or no rows for the product throws -2.
        /// </summary>
        public override DataRow GetUnit(string ptypeid, DataTable unitTable, List<ParamCallBackDetail> listBackDetail)
        {
            var units = unitTable?.Select("ptypeid = '" + ptypeid + "'");
            if (units == null || units.Count() == 0)
            {
                throw new WMSException(-2, "未找到商品[" + listBackDetail[0].skuName + "]相关单位信息！");
            }
            DataRow tempResult = null;
            foreach (var detail in listBackDetail)
            {
                tempResult = units.Where(p => p["UnitName"].ToString() == detail.assUnit &&
                                              p["UnitRate"].ToDecimalIfNull(0) == detail.unitRate.ToDecimalIfNull(0)).
                    FirstOrDefault();
                // A row found but holding a null UnitName counts as no match, so the next, looser
                // match is tried.
                if (tempResult == null || tempResult["UnitName"].IsNull())
                {
                    tempResult = units.Where(p => p["UnitRate"].ToDecimalIfNull(0) == detail.unitRate.ToDecimalIfNull(0))
                        .
                        FirstOrDefault();
                }
                if (tempResult == null || tempResult["UnitName"].IsNull())
                {
                    tempResult = units.Where(p => p["UnitName"].ToString() == detail.assUnit).
                        FirstOrDefault();
                }

                // No match left for this detail: the whole call fails with the product and unit
                // names in the message.
                if (tempResult == null || tempResult["UnitName"].IsNull())
                {
                    throw new WMSException(-2, "未找到商品[" + detail.skuName + "]相关单位[" + detail.assUnit + "]！");
                }

                if (tempResult != null && tempResult["UnitName"].IsNotNull())
                {
                    return tempResult;
                }
            }

            // Reached only when listBackDetail is empty, in which case tempResult is still null.
            return tempResult;
        }

        /// <summary>
        /// Copies UD1 to UD50 from the Bill_OrderIndex_UserDefine row keyed by orderBillId and
        /// orderBillType. The copy goes into a new Bill_BuyIndex_UserDefine row keyed by
        /// billNumberId and billtype. If no source row exists, the select yields nothing, no row is
        /// inserted, and the method still returns true.
        /// </summary>
        public bool AddCustomField(IDataBase db, int billNumberId, int orderBillId, int billtype, int orderBillType)
        {
            try
            {
                // The inner Format fills {0} to {3} with the new bill ID, the new bill type, the
                // source bill ID and the source bill type. The result is joined to the column list
                // of the insert.
                var sql =
                    string.Format(
                        "insert into Bill_BuyIndex_UserDefine([BillNumberID], [BillType], [UD1], [UD2], [UD3], [UD4], [UD5], [UD6], [UD7], [UD8], [UD9], [UD10], [UD11], [UD12], [UD13], [UD14], [UD15], [UD16], [UD17], [UD18], [UD19],\r\n                                    [UD20], [UD21], [UD22], [UD23], [UD24], [UD25], [UD26], [UD27], [UD28], [UD29], [UD30], [UD31], [UD32], [UD33], [UD34], [UD35], [UD36], [UD37], [UD38], [UD39], [UD40], [UD41], [UD42], [UD43], [UD44], \r\n                                    [UD45], [UD46],[UD47]," +
                        String.Format(
                            " [UD48], [UD49], [UD50])    select {0}, {1}, [UD1], [UD2], [UD3], [UD4], [UD5], [UD6], [UD7], [UD8], [UD9], [UD10], [UD11], [UD12], [UD13], [UD14], [UD15], [UD16], [UD17], [UD18], [UD19], [UD20], [UD21], [UD22], [UD23], [UD24],[UD25], [UD26], [UD27],[UD28], [UD29], [UD30], [UD31], [UD32], [UD33], [UD34], [UD35], [UD36], [UD37], [UD38], [UD39], [UD40], [UD41], [UD42], [UD43], [UD44], [UD45], [UD46], [UD47], [UD48], [UD49], [UD50]  from Bill_OrderIndex_UserDefine where BillNumberID = {2} and BillType = {3}",
                            billNumberId, billtype, orderBillId, orderBillType));
                db.ExecSQL(sql);
                return true;
            }
            catch (Exception ex)
            {
                // Any database error is rethrown as WMSException -2 carrying the original message.
                throw new WMSException(-2, "处理自定义字段出错：" + ex.Message);
            }
        }

        #region 新增销售出库表头明细等相关字段

        public override string GetErpBillType(EnumUpOrderType upOrderType)
        {
            // Delegates to the shared S3 helper, so the mapping from upload order type to ERP bill
            // type code lives in one place.
            return IxsaVanS3Helper.GetErpBillType(upOrderType);
        }

        /// <summary>
        /// Returns the index and detail table names for a bill type code; every mapped type keys
        /// its rows by BillNumberID. A code with no case returns an ErpTableInfo whose properties
        /// are left unset.
        /// </summary>
        public override ErpTableInfo GetErpTableNameInfo(string upOrderCode)
        {
            ErpTableInfo info = new ErpTableInfo();
            switch (upOrderCode)
            {
                case BuyOrderBilltype:
                case SaleOrderBilltype:
                    info.TableIndexName = "Bill_OrderIndex";
                    info.TableDetialName = "Bill_OrderBill";
                    info.IdTo = "BillNumberID";
                    break;
                case BuyBilltype:
                    info.TableIndexName = "Bill_BuyIndex";
                    info.TableDetialName = "Bill_BuyBill";
                    info.IdTo = "BillNumberID";
                    break;
                // Code "6" is a literal rather than a named constant; it shares the buy index
                // table but uses the buy-back detail table.
                case "6":
                    info.TableIndexName = "Bill_BuyIndex";
                    info.TableDetialName = "Bill_BuyBackBill";
                    info.IdTo = "BillNumberID";
                    break;
                case SaleBilltype:
                    info.TableIndexName = "Bill_SaleIndex";
                    info.TableDetialName = "Bill_SaleBill";
                    info.IdTo = "BillNumberID";
                    break;
                case SaleOrderReturnBilltype:
                    info.TableIndexName = "Bill_SaleIndex";
                    info.TableDetialName = "Bill_SaleBackBill";
                    info.IdTo = "BillNumberID";
                    break;
                case TransferOrderBilltype:
                    info.TableIndexName = "Bill_StockIndex";
                    info.TableDetialName = "Bill_MoveBill";
                    info.IdTo = "BillNumberID";
                    break;
                case TransferOrderBilltype2:
                    info.TableIndexName = "Bill_StockIndex";
                    info.TableDetialName = "Bill_MovebjBill";
                    info.IdTo = "BillNumberID";
                    break;
                case OtherInOrderVchtype:
                case OtherOutOrderVchtype:
                    info.TableIndexName = "Bill_StockIndex";
                    info.TableDetialName = "Bill_OtherInOutBill";
                    info.IdTo = "BillNumberID";
                    break;
                case SelfMadeMaterial:
                    info.TableIndexName = "Bill_SelfMadeIndex";
                    info.TableDetialName = "Bill_SelfMadeMaterialBill";
                    info.IdTo = "BillNumberID";
                    break;
                case SelfMadeMaterialBack:
                    info.TableIndexName = "Bill_SelfMadeIndex";
                    info.TableDetialName = "Bill_SelfMadeMaterialBackBill";
                    info.IdTo = "BillNumberID";
                    break;
                case SelfMadeReceive:
                    info.TableIndexName = "Bill_SelfMadeIndex";
                    info.TableDetialName = "Bill_SelfMadeReceiveBill";
                    info.IdTo = "BillNumberID";
                    break;
            }
            return info;
        }

        /// <summary>
        /// 新增销售单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="param"></param>
        /// <param name="raldalinUpOrder"></param>
        /// <returns></returns>
        public override string AddSaleBill(IDataBase db, int shopId, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {
            // An ERP number supplied in the callback is used as is; otherwise a number is
            // generated from the WMS bill number.
            string erpBillNumber = param.ERPBillNo;
            if (erpBillNumber.IsNullOrEmpty())
            {
                erpBillNumber = GetBillNumber(db, shopId, param.WMSBillNo);
            }
            // If a sale bill with this number already exists, the method throws StopCallBack with
            // the existing number. A repeated callback therefore stops here and creates no second
            // bill.
            var tempResult = GetBillIndex(db, erpBillNumber, SaleBilltype);
            if (tempResult != null && tempResult.Tables.Count > 0 && tempResult.Tables[0].Rows.Count > 0)
            {
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + erpBillNumber, erpBillNumber);
            }

            // Carries shop, warehouse, employee and user keys into GetErpConfig, which turns them
            // into ERP IDs.
            ParamConfig tempParamConfig = new ParamConfig();
            tempParamConfig.shopId = shopId;
            tempParamConfig.storageNo = param.storageNo;
            tempParamConfig.empNo = param.empNo;
            tempParamConfig.userNo = param.userNo;
            tempParamConfig.userName = param.userName;

            // Resolves employee, warehouse, customer and department IDs once. The builder below
            // reads them from param.raldalinConfigErp, so this must run first.
            param.raldalinConfigErp = GetErpConfig(db, tempParamConfig, param.RaldalinConfig); //通过公共方法读取基础资料的ID 信息
            try
            {
                FxERPS3SaleIndex requestParam = AddSaleBill(db, shopId, erpBillNumber, param);
                // When isDraft is "2", the request's Draft flag is cleared and true is passed to
                // ToS3APISaleBill.
                var isDraft = param.isDraft == "2";
                if (isDraft) requestParam.Draft = false;

                var callRes = ToS3APISaleBill(db, shopId, requestParam, isDraft);


                // A non-empty error list marks the order as failed: the first error message is
                // stored, IsSync is set to 3, and the call throws with the API's code.
                if (callRes.Errors != null && callRes.Errors.Count > 0)
                {
                    raldalinUpOrder.Message = callRes.Errors[0].ErrorMessage;
                    raldalinUpOrder.IsSync = 3;
                    throw new WMSException(callRes.Code, "单据回调失败。" + callRes.Errors[0].ErrorMessage);
                }

                // A returned BillNumberid of 0 is also treated as failure, using the result's own
                // message.
                if (callRes.Result.BillNumberid == 0)
                {
                    raldalinUpOrder.Message = callRes.Result.Message;
                    raldalinUpOrder.IsSync = 3;
                    throw new WMSException(callRes.Code, "单据回调失败。" + callRes.Result.Message);
                }
            }
            catch (WMSException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // Only reached on success; it links the WMS number to the new ERP number on the upload
            // order.
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = erpBillNumber;
            return erpBillNumber;
        }

        /// <summary>
        /// Builds the sale bill request from the callback and the IDs already resolved in
        /// param.raldalinConfigErp, which must be set before this call. The employee fills both the
        /// salesperson and the maker, the warehouse becomes the outgoing stock, and the customer is
        /// both bill and deal party. All money and quantity totals start at zero and are summed per
        /// detail below.
        /// </summary>
        public virtual FxERPS3SaleIndex AddSaleBill(IDataBase db, int shopID, String erpNumber, ParamAddCallBack param)
        {
            List<ParamCallBackDetail> paraDetail = param.detail;

            FxERPS3SaleIndex saleIndex = new FxERPS3SaleIndex();
            saleIndex.BillCode = erpNumber;
            saleIndex.EID = param.raldalinConfigErp.EtypeInfo.Erec;
            saleIndex.EFullName = param.raldalinConfigErp.EtypeInfo.DFullName;
            saleIndex.IsIni = false;
            saleIndex.BillType = SaleBilltype;
            saleIndex.SID = param.raldalinConfigErp.KtypeInfo.SId;
            saleIndex.SFullName = param.raldalinConfigErp.KtypeInfo.StypeName;
            saleIndex.KOutID = param.raldalinConfigErp.KtypeInfo.Krec;
            saleIndex.KOutFullName = param.raldalinConfigErp.KtypeInfo.KFullName;

            saleIndex.BillDate = param.billDate;
            saleIndex.Maker = param.raldalinConfigErp.EtypeInfo.Erec;
            saleIndex.MakerName = param.raldalinConfigErp.EtypeInfo.DFullName;
            saleIndex.DID = param.raldalinConfigErp.EtypeInfo.Did;
            saleIndex.DFullName = param.raldalinConfigErp.EtypeInfo.DFullName;


            // The fixed back-remark prefix is joined to the callback remark. The config decides
            // how the text is split between the summary and comment entries.
            var remark = GetSummaryOrComment(param.RaldalinConfig.SummaryOrComment, strBackRemark + param.remark, "", "");
            saleIndex.Explain = remark["Comment"];
            saleIndex.Comment = remark["Summary"];
            saleIndex.CheckIndex = 1;


            saleIndex.BID = param.raldalinConfigErp.BtypeInfo.Brec;
            saleIndex.BFullName = param.raldalinConfigErp.BtypeInfo.BFullName;
            saleIndex.DealBID = param.raldalinConfigErp.BtypeInfo.Brec;
            saleIndex.DealBName = param.raldalinConfigErp.BtypeInfo.BFullName;
            saleIndex.AID = "0";
            saleIndex.CID = param.raldalinConfigErp.BtypeInfo.CID;
            saleIndex.CFullName = "";
            saleIndex.TotalInMoney = 0;
            saleIndex.NTotalInMoney = 0;
            saleIndex.IniCompleteTotal = 0;
            saleIndex.IniNCompleteTotal = 0;
            saleIndex.TotalMoney = 0;
            saleIndex.NTotalMoney = 0;
            saleIndex.PreferenceMoney = 0;
            saleIndex.NPreferenceMoney = 0;
            saleIndex.Tax = 0;
            saleIndex.Discount = 1;
            saleIndex.Rate = "1";
            saleIndex.TotalQty = 0;
            saleIndex.MultAType = "";
            saleIndex.IsStockAlarmCheckPass = false;
            saleIndex.VipId = "0";
            saleIndex.DiscountMoney = 0;
            saleIndex.NDiscountMoney = 0;
            saleIndex.ServiceDiscountMoney = 0;
            saleIndex.NServiceDiscountMoney = 0;
            saleIndex.TaxMoney = 0;
            saleIndex.NTaxMoney = 0;
            saleIndex.CostSale = false;
            // Needs BID and BillDate already set, because the alert days are derived from the
            // customer and the bill date.
            saleIndex.AlertDay = GetAlertday(db, saleIndex.BID, saleIndex.BillDate).ToString();
            saleIndex.Details = new List<FxERPS3SaleDetail>();
            saleIndex.SkipVirtualStock = false;
            saleIndex.SkipCostPrice = false;
            // Read once per bill; it decides whether non-batch products still carry production and
            // validity dates.
            var bIsSetDate = IsSetDate(param.RaldalinConfig.ExtInfo);
            var productService = SyncFactory.GetProduct(shopID.ToString());
            var rowIndex = 1; //作用： 因为表要求主键为一个整数而且不能重复
            foreach (var detail in paraDetail)
            {
                // Maps the warehouse SKU to its ERP product. A missing mapping aborts the whole
                // bill before anything is sent.
                RaldalinProductRelations productRelation =
                    productService.GetErpProductByEcNo(db, shopID, new List<string> { detail.skuNo })?.FirstOrDefault();
                if (productRelation == null)
                    throw new WMSException(-2, "ERP中找不到商品编号:" + detail.skuNo);

                //获取包装信息
                var dtTable = productService.GetProductUnitByPtypeId(db, "'" + productRelation.ERPType + "'");

                // Passes a one-item list, so GetUnit matches only this line's unit name and rate.
                DataRow unitInfo = GetUnit(productRelation.ERPType, dtTable, new List<ParamCallBackDetail> { detail });

                // 处理批次商品自动增加批次
                if (productRelation.IsJobNumber == 1)
                {
                    // Batch-managed products have their batch checked before the detail is built.
                    CheckBatch(db, param.raldalinConfigErp, detail,
                        productRelation.ERPType.ToInt32IfNull(0),
                        SaleBilltype.ToInt32IfNull(0));
                }

                // A fresh price helper per line, so one line's values never carry into the next.
                IxsaVanS3PriceHelper helper = new IxsaVanS3PriceHelper();

                setHelper(detail, helper);

                // After setHelper fills the helper, the unit taxed price, unit ID and unit rate
                // are overwritten from the callback price and the matched unit row. The rate falls
                // back to 1 when missing.
                helper.NMTaxPrice = helper.MTaxPrice = (detail.mTaxedPrice.ToDecimalIfNull(0));
                helper.MUID = unitInfo["UnitsId"].ToString();
                helper.MUnitRate = unitInfo["UnitRate"].ToDecimalIfNull(1);

                //非基本单位
                var floatUnitInfo = dtTable.Select("RateType=1").FirstOrDefault();
                if (floatUnitInfo != null)
                {
                    helper.nUnitRate = floatUnitInfo["UnitRate"].ToDecimalIfNull(0);
                    if (helper.nUnitRate > 0)
                    {
                        helper.nQty = helper.Qty / helper.nUnitRate;
                        helper.nUnitID = floatUnitInfo["UnitsId"].ToInt32IfNull(0);
                    }
                }

                var jsonDetail = new FxERPS3SaleDetail();
                jsonDetail.__RowIndex = rowIndex.ToString();
                rowIndex++;
                jsonDetail.KID = param.raldalinConfigErp.KtypeInfo.Krec;
                jsonDetail.KFullName = param.raldalinConfigErp.KtypeInfo.KFullName;
                // A warehouse with no cargo position sends "0".
                jsonDetail.CargoID = param.raldalinConfigErp.KtypeInfo.CargoId ?? "0";
                jsonDetail.CargoFullName = "";
                jsonDetail.PID = productRelation.ERPType;
                jsonDetail.CostingMethod = "0";
                jsonDetail.UserCode = productRelation.ErpProductNo;

                jsonDetail.FullName = productRelation.ErpProductName;
                jsonDetail.IsService = productRelation.IsService;
                jsonDetail.Qty = helper.Qty;
                jsonDetail.MQty = helper.MQty;
                jsonDetail.Tax = helper.Tax;

                jsonDetail.Discount = helper.Discount.ToString();
                jsonDetail.DiscountTotal = helper.DiscountTotal;
                jsonDetail.NDiscountTotal = helper.NDiscountTotal;

                jsonDetail.TaxTotal = helper.TaxTotal;
                jsonDetail.NTaxTotal = helper.NTaxTotal;

                jsonDetail.Total = helper.Total;
                jsonDetail.NTotal = helper.NTotal;

                jsonDetail.TaxMoney = helper.TaxMoney;
                jsonDetail.NTaxMoney = helper.NTaxMoney;

                jsonDetail.Price = helper.Price;
                jsonDetail.NPrice = helper.NPrice;

                jsonDetail.MPrice = helper.MPrice;
                jsonDetail.NMPrice = helper.NMPrice;

                jsonDetail.DiscountPrice = helper.DiscountPrice;
                jsonDetail.MDiscountPrice = helper.MDiscountPrice;
                jsonDetail.NDiscountPrice = helper.NDiscountPrice;
                jsonDetail.NMDiscountPrice = helper.NMDiscountPrice;

                jsonDetail.TaxPrice = helper.TaxPrice;
                jsonDetail.MTaxPrice = helper.MTaxPrice;
                jsonDetail.NTaxPrice = helper.NTaxPrice;
                jsonDetail.NMTaxPrice = helper.NMTaxPrice;

                jsonDetail.MUID = helper.MUID;
                jsonDetail.MUnitRate = helper.MUnitRate;
                jsonDetail.MUnitMsg = "";
                jsonDetail.ItemId = "0";
                // Batch products always carry batch number and dates. Other products get no batch
                // number, and dates only when the config enables them.
                if (productRelation.IsJobNumber == 1)
                {
                    jsonDetail.GoodsNumber = detail.batchNumber;
                    jsonDetail.ProduceDate = detail.manufactureDate;
                    jsonDetail.ValidDate = detail.validityDate;
                }
                else
                {
                    jsonDetail.GoodsNumber = "";
                    jsonDetail.ProduceDate = bIsSetDate ? detail.manufactureDate : "";
                    jsonDetail.ValidDate = bIsSetDate ? detail.validityDate : "";
                }
                // The line remark is passed through SubOrderCommentLength with a limit of 255.
                jsonDetail.Remarks = OrderImportUtil.SubOrderCommentLength(detail.remark, 255);
                jsonDetail.UID = productRelation.unitId.ToString();
                jsonDetail.FloatUID = helper.nUnitID.ToString();
                jsonDetail.FloatUnitMsg = "";
                jsonDetail.FloatUnit = "";
                jsonDetail.FloatQty = helper.nQty.ToString();
                jsonDetail.FloatUnitRate = helper.nUnitRate.ToString();
                jsonDetail.IsInputCostPrice = true;
                jsonDetail.InputCostPrice = "0";
                jsonDetail.GoodsCostPrice = "0";
                // The gift flag comes from the callback goods status through GoodsIsGift.
                jsonDetail.IsGift = GoodsIsGift(detail.goodsStatus);
                jsonDetail.PriceSource = "";
                jsonDetail.EntryCode = productRelation.barCode;
                jsonDetail.PromotionIDs = "";
                jsonDetail.IfPromotion = false;
                jsonDetail.ReferCostPrice = 0;
                jsonDetail.PriceRuleID = 0;
                jsonDetail.PriceDetailID = "0";
                jsonDetail.IfSerial = 0;

                // Header totals are the sum of the detail lines. For example, two lines with Total
                // 100 and 50 give TotalMoney 150; tax, discount and quantity add up the same way.
                saleIndex.Details.Add(jsonDetail);
                saleIndex.TotalMoney += jsonDetail.Total;
                saleIndex.NTotalMoney += jsonDetail.NTotal;
                saleIndex.DiscountMoney += jsonDetail.DiscountTotal;
                saleIndex.NDiscountMoney += jsonDetail.NDiscountTotal;
                saleIndex.TaxMoney += jsonDetail.TaxMoney;
                saleIndex.NTaxMoney += jsonDetail.NTaxMoney;
                saleIndex.TotalQty += jsonDetail.Qty;
            }
            return saleIndex;
        }

        #endregion

        #region 销售退单 S3版本

        /// <summary>
        /// S3版本销售退单
        /// </summary>
        /// <returns></returns>
        public override string AddSalesReturnCallBack(IDataBase db, int shopId, ParamAddCallBack param,
            RaldalinUpOrderBase raldalinUpOrder)
        {
            // Always generates a new number from the WMS bill number. Here ERPBillNo names the
            // source sale bill, not the new return.
            string erpNumber = GetBillNumber(db, shopId, param.WMSBillNo);
            // As with sale bills, an existing return with this number stops the callback with
            // StopCallBack.
            var tempResult = GetBillIndex(db, erpNumber, SaleOrderReturnBilltype);
            if (tempResult != null && tempResult.Tables.Count > 0 && tempResult.Tables[0].Rows.Count > 0)
            {
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + erpNumber, erpNumber);
            }
            FxERPS3SaleBackIndex index = null;
            ParamConfig tempParamConfig = new ParamConfig();
            tempParamConfig.shopId = shopId;
            tempParamConfig.storageNo = param.storageNo;
            tempParamConfig.empNo = param.empNo;
            tempParamConfig.userNo = param.userNo;
            tempParamConfig.userName = param.userName;

            param.raldalinConfigErp = GetErpConfig(db, tempParamConfig, param.RaldalinConfig); //通过公共方法读取基础资料的ID 信息
            try
            {
                //主要看 回写单据传递ERPBillNo 属性是否为空 为空走原有方式 否则 按照找到的源单新增
                //单据新增方式 1:按照找到的源单新增 2 按照原有方式 
                if (!param.ERPBillNo.IsNullOrEmpty())
                {
                    // The source sale bill query must return header rows in table 0 and detail
                    // rows in table 1. Either one empty throws -1 before any return is built.
                    var queryBillNumber = GetBillIndex(db, param.ERPBillNo, SaleBilltype);
                    System.Data.DataTable queryDataTable = queryBillNumber.Tables[0];
                    if (queryDataTable == null || queryDataTable.Rows.Count == 0)
                    {
                        throw new WMSException(-1, "ERP单据编号不正确!");
                    }
                    System.Data.DataTable queryBillDetail = queryBillNumber.Tables[1];
                    if (queryBillDetail == null || queryBillDetail.Rows.Count == 0)
                    {
                        throw new WMSException(-1, "ERP单据明细不存在!");
                    }
                    // This overload builds the return from the source bill's data; the other
                    // builds it from the callback alone.
                    index = AddSaleBackBill(db, shopId, erpNumber, queryBillNumber, param);
                }
                else
                {
                    index = AddSaleBackBill(db, shopId, erpNumber, param);
                }
                var isDraft = param.isDraft == "2";
                // Unlike the sale bill path, the draft flag is also cleared on every detail line.
                if (isDraft)
                {
                    index.Draft = false;
                    index.Details.ForEach(p => p.Draft = false);
                }
                // Uses the shop ID stored on the upload order rather than the shopId argument.
                var callRes = ToS3APISaleBackBill(db, raldalinUpOrder.ShopId, index, isDraft);
               
                // Same failure handling as the sale bill: first error message stored, IsSync set
                // to 3, then a WMSException with the API's code.
                if (callRes.Errors != null && callRes.Errors.Count > 0)
                {
                    raldalinUpOrder.Message = callRes.Errors[0].ErrorMessage;
                    raldalinUpOrder.IsSync = 3;
                    throw new WMSException(callRes.Code, "单据回调失败。" + callRes.Errors[0].ErrorMessage);
                }

                if (callRes.Result.BillNumberid == 0)
                {
                    raldalinUpOrder.Message = callRes.Result.Message;
                    raldalinUpOrder.IsSync = 3;
                    throw new WMSException(callRes.Code, "单据回调失败。" + callRes.Result.Message);
                }
            }
            catch (WMSException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Only reached when the API returned a non-zero bill ID; it records both numbers on
            // the upload order.
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = erpNumber;
            return erpNumber;
        }

        #endregion
    }
}
