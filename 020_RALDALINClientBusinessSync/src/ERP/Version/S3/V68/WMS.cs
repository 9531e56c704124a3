/*
 * Turns a warehouse system's callback about an ERP draft bill into a bill payload for the S3 SDK
 * and saves it, for three bill kinds: the requisition handled by LLDCallBack, the production
 * material return handled by TLDCallBack, and the bill handled by WGRKDCallBack. Each callback
 * loads the bill's header, detail and product tables through the inherited GetOrderInfo and stops
 * early if the header is no longer a draft. It then resolves the ERP config for the bill's
 * warehouse into param.raldalinConfigErp and calls its Add* builder, which merges the callback's
 * lines with the ERP rows. IsBackToPass decides whether draft flags are cleared, and a ToS3API*
 * helper sends the payload through IxsaVanS3SDKV2. Results are written onto raldalinUpOrder; on
 * failure IsSync is set to 3, a message is stored, and the error surfaces as a WMSException.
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
using RALDALIN.SDK.FxS3;
using RALDALIN.SDK.FxS3.ModelParam;
using RALDALIN.SDK.FxS3.ModelResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V68
{
    /// <summary>
    /// Overrides only the three callbacks below and adds the builders and helpers they use;
    /// everything else, including GetOrderInfo, IsBackToPass, GetBillDate and the bill-type values,
    /// comes from the V65 base.
    /// </summary>
    public class WMS : V65.WMS
    {
        /// <summary>
        /// Handles the requisition callback: check that the ERP bill exists and is still a draft,
        /// build an FxERPS3LLDIndex from the ERP rows plus the callback lines, optionally mark it
        /// approved, and save it. Returns param.ERPBillNo both when the save succeeds and when the
        /// bill was already out of draft; every failure leaves raldalinUpOrder.IsSync at 3 and
        /// throws WMSException.
        /// </summary>
        public  override string LLDCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            try
            {

                string erpBillNo = param.ERPBillNo;
                string prex;
                // The DataSet's table order is relied on throughout: index 0 is the bill header
                // (only its first row is read), index 1 the detail lines, index 2 the product
                // lines.
                DataSet ds = base.GetOrderInfo(db, param, out prex);
                var billTb = ds.Tables[0];
                // A missing header table or zero rows means the ERP bill number did not resolve;
                // the WMSException thrown here is caught by the first catch below, which records
                // the message and status before rethrowing.
                if (billTb == null || billTb.Rows.Count == 0)
                {
                    throw new WMSException(-1, "ERP单据编号不正确!");
                }
                string billNumberId = billTb.Rows[0]["BillNumberId"].ToString();
                // A boolean column value prints as "False", so a header that is already out of
                // draft ends the call here with success and the SDK is not called again. A second
                // callback for the same bill therefore changes nothing. A DBNull draft value
                // prints as an empty string and is treated as a draft.
                if (billTb.Rows[0]["draft"].ToString() == "False")
                {
                    return param.ERPBillNo;
                }
                var billDetailTb = ds.Tables[1];
                // Checked only after the draft test, so a bill that is already posted returns
                // success even when it has no detail rows.
                if (billDetailTb == null || billDetailTb.Rows.Count == 0)
                {
                    throw new WMSException(-1, "ERP单据明细不存在!");
                }
                #region MyRegion

                // The config lookup key is the shop, the callback's storage number and the
                // header's KOutID; TLDCallBack and WGRKDCallBack key it on KInID instead.
                ParamConfig paramConfig = new ParamConfig();
                paramConfig.shopId = shopID;
                paramConfig.storageNo = param.storageNo;
                paramConfig.erpBillKtypeId = billTb.Rows[0]["KOutID"].ToString();

                // Called on a new V68.WMS instance, so none of this object's own state takes part
                // in the lookup. The result is stored on param before the bill is built and saved.
                param.raldalinConfigErp = new V68.WMS().GetErpConfig(db, paramConfig, param.RaldalinConfig);//根据单据回传仓库获取毕传入库仓库并获取对应的基础资料配置
                #endregion

                // The builder reads the same DataSet and the callback lines in param; it also
                // writes the adjusted bill date back into the header row.
                var fxs3Index = AddMadeMaterialBill(db, shopID, ds, param);

                //通过是否回传审核&&审核节点&&当前单据是否已审批 来判断当前审核回传时是否审核单据
                bool isPass = IsBackToPass(db, param.isDraft, shopID, SelfMadeMaterial.ToInt(0), 2);
                // The builder copied the header's draft flag onto every product and detail, so
                // approval has to clear it at all three levels for the payload to agree with
                // itself.
                if (isPass)//当前单据通过
                {
                    fxs3Index.Draft = false;//将当前单据草稿状态变为通过状态
                    for (int i = 0; i < fxs3Index.Products.Count; i++)
                    {
                        fxs3Index.Products[i].Draft = false;
                    }
                    for (int i = 0; i < fxs3Index.Details.Count; i++)//同时循环单据明细与单据草稿状态变为通过状态
                    {
                        fxs3Index.Details[i].Draft = false;
                    }
                }

                // The SDK config is looked up by raldalinUpOrder.ShopId, while the ERP config
                // above used the shopID argument. isPass is also passed to the SDK call alongside
                // the already cleared flags.
                FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> s3Result = ToS3APISelfMadeMaterialBill(db, raldalinUpOrder.ShopId, fxs3Index, isPass);

                // Only the first error's message is recorded and reported, even when the SDK
                // returns several.
                if (s3Result.Errors != null && s3Result.Errors.Count > 0)
                {
                    raldalinUpOrder.Message = s3Result.Errors[0].ErrorMessage;
                    raldalinUpOrder.IsSync = 3;
                    throw new WMSException(s3Result.Code, "单据回调失败。" + s3Result.Errors[0].ErrorMessage);
                }
                // A result without errors but with BillNumberid 0 is still treated as a failed
                // save, and its Message becomes the failure text.
                if (s3Result.Result.BillNumberid == 0)
                {
                    raldalinUpOrder.Message = s3Result.Result.Message;
                    raldalinUpOrder.IsSync = 3;
                    throw new WMSException(s3Result.Code, "单据回调失败。" + s3Result.Result.Message);
                }

                // On success the WMS and ERP bill numbers and the SDK's message are recorded;
                // IsSync is not changed on this path.
                raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
                raldalinUpOrder.Message = s3Result.Result.Message;
                return param.ERPBillNo;
            }
            catch (WMSException e)
            {
                // Covers both the WMSExceptions thrown above and any raised deeper. The message
                // stored just before the throw is replaced here by e.Message, and the bare throw
                // keeps the original exception and its code.
                raldalinUpOrder.Message = e.Message;
                raldalinUpOrder.IsSync = 3;
                throw;
            }
            catch (Exception e)
            {
                // Any other exception, such as a missing column in a DataRow, is wrapped into a
                // WMSException with code -1 and the failure prefix, so the caller receives a
                // WMSException here as well.
                raldalinUpOrder.Message = e.Message;
                raldalinUpOrder.IsSync = 3;
                throw new WMSException(-1, "单据回调失败。" + e.Message);
            }
        }

        /// <summary>
        /// Builds the SDK client from the shop's stored config, requested with the "2.0" argument,
        /// and saves the requisition payload. Each call creates a fresh helper and client, and the
        /// SDK result is returned without being checked; LLDCallBack does the checking.
        /// </summary>
        protected FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> ToS3APISelfMadeMaterialBill(IDataBase db, int shopID, FxERPS3LLDIndex fxs3Index, bool isPass)
        {
            IxsaVanS3Helper ixsaVanS3Helper = new IxsaVanS3Helper();
            return new IxsaVanS3SDKV2(ixsaVanS3Helper.GetFxSDKCfgInfo(db, shopID, "2.0")).SelfMadeMaterialBillSave(fxs3Index, isPass);
        }

        /// <summary>
        ///  单据转换：ERP单据数据→FxERPS3LLDIndex,参照:领料单
        /// </summary>
        /// <param name="ds">ERP单据表头、明细、产品数据</param>
        /// <param name="param">回传参数</param>
        /// <returns></returns>
        public FxERPS3LLDIndex AddMadeMaterialBill(IDataBase db, int shopID, DataSet ds, ParamCallBack param)
        {
            // Rows are read by column name, so each of these tables must carry every column named
            // below or the DataRow indexer throws. LLDCallBack turns that into a WMSException with
            // code -1.
            DataTable billTb = ds.Tables[0];
            DataTable billDetailTb = ds.Tables[1];
            DataTable billProductTb = ds.Tables[2];
            FxERPS3LLDIndex fxs3OrderIndex = new FxERPS3LLDIndex();
            fxs3OrderIndex.BillNumberId = billTb.Rows[0]["BillNumberId"].ToInt32IfNull(0);
            // GetBillDate decides the date from the config's ExtInfo, the callback's billDate and
            // the ERP date, formatted as shown. The result is written back into the header row, so
            // the payload and the DataSet carry the same date.
            billTb.Rows[0]["BillDate"] = GetBillDate(param.RaldalinConfig.ExtInfo, param.billDate, billTb.Rows[0]["BillDate"].ToString(), "yyyy-MM-dd HH:mm:ss");
            fxs3OrderIndex.BillDate = billTb.Rows[0]["BillDate"].ToString();
            fxs3OrderIndex.BillCode = billTb.Rows[0]["BillCode"].ToString();
            // This flag is copied onto every product and detail built below; LLDCallBack later
            // clears all of them together when the bill is approved.
            fxs3OrderIndex.Draft = billTb.Rows[0]["Draft"].ToBoolean(false);
            fxs3OrderIndex.IfGetLastMatr = billTb.Rows[0]["IfGetLastMatr"].ToInt32IfNull(0);
            fxs3OrderIndex.BillType = billTb.Rows[0]["BillType"].ToInt32IfNull(0);
            fxs3OrderIndex.SID = billTb.Rows[0]["SID"].ToInt32IfNull(0);
            fxs3OrderIndex.SFullName = billTb.Rows[0]["SFullName"].ToString();
            fxs3OrderIndex.KOutID = billTb.Rows[0]["KOutID"].ToString();
            // The header's warehouse name arrives in column KFullName and the other party's name
            // in WFullName; only the ID columns carry the KOut/WIn prefixes.
            fxs3OrderIndex.KOutFullName = billTb.Rows[0]["KFullName"].ToString();
            fxs3OrderIndex.WInId = billTb.Rows[0]["WInId"].ToString();
            fxs3OrderIndex.WInFullName = billTb.Rows[0]["WFullName"].ToString();
            fxs3OrderIndex.EID = billTb.Rows[0]["EID"].ToString();
            fxs3OrderIndex.EFullName = billTb.Rows[0]["EFullName"].ToString();
            fxs3OrderIndex.DID = billTb.Rows[0]["DID"].ToString();
            fxs3OrderIndex.DFullName = billTb.Rows[0]["DFullName"].ToString();
            fxs3OrderIndex.Maker = billTb.Rows[0]["Maker"].ToInt32IfNull(0);
            fxs3OrderIndex.MakerName = billTb.Rows[0]["MakerName"].ToString();
            // Provisional values only: both totals are replaced at the end of the method by sums
            // over the details actually included.
            fxs3OrderIndex.TotalMoney = billTb.Rows[0]["TotalMoney"].ToString();
            fxs3OrderIndex.TotalQty = billTb.Rows[0]["TotalQty"].ToString();
            fxs3OrderIndex.Explain = billTb.Rows[0]["Explain"].ToString();
            fxs3OrderIndex.Comment = billTb.Rows[0]["Comment"].ToString();
            fxs3OrderIndex.Reviser = billTb.Rows[0]["Reviser"].ToString();
            fxs3OrderIndex.ReviserName = billTb.Rows[0]["ReviserName"].ToString();
            fxs3OrderIndex.IsIni = false;
            fxs3OrderIndex.OtherInOutType = billTb.Rows[0]["OtherInOutType"].ToString();
            fxs3OrderIndex.Products = new List<FxERPS3ProductsDetail>();
            fxs3OrderIndex.Details = new List<FxERPS3Detail>();

            // Product rows are copied as they are, one per ERP row; the callback does not filter
            // or change them. __RowIndex counts from 1 in table order.
            for (int j = 0; j < billProductTb.Rows.Count; j++)
            {
                DataRow tr_pro = billProductTb.Rows[j];
                FxERPS3ProductsDetail product = new FxERPS3ProductsDetail();
                product.__RowIndex = j + 1;
                product.BillType = tr_pro["BillType"].ToInt32IfNull(0);
                product.BillNumberId = tr_pro["BillNumberId"].ToString();
                product.Id = tr_pro["ID"].ToString();
                product.PID = tr_pro["PID"].ToString();
                product.SID = tr_pro["SID"].ToInt32IfNull(0);
                product.ItemId = tr_pro["ItemID"].ToInt32IfNull(0);
                product.ItemName = tr_pro["ItemName"].ToString();
                product.CostingMethod = tr_pro["CostingMethod"].ToInt32IfNull(0);
                product.UserCode = tr_pro["UserCode"].ToString();
                product.FullName = tr_pro["FullName"].ToString();
                product.Qty = tr_pro["Qty"].ToDecimalIfNull();
                product.UID = tr_pro["UID"].ToInt32IfNull(0);
                product.FloatUID = tr_pro["FloatUID"].ToInt32IfNull(0);
                product.FloatUnitRate = tr_pro["FloatUnitRate"].ToDecimalIfNull();
                product.FloatUnitMsg = tr_pro["FloatUnitMsg"].ToString();
                product.FloatQty = tr_pro["FloatQty"].ToDecimalIfNull();
                product.IsService = tr_pro["IsService"].ToBoolean(false);
                product.GoodsNumber = tr_pro["GoodsNumber"].ToString();
                product.ProduceDate = tr_pro["ProduceDate"].ToString();
                product.ValidDate = tr_pro["ValidDate"].ToString();
                product.GoodsCostPrice = tr_pro["GoodsCostPrice"].ToDecimalIfNull();
                product.TaskBillNumberID = tr_pro["TaskBillNumberID"].ToString();
                product.TaskBillType = tr_pro["TaskBillType"].ToString();
                product.TaskBillID = tr_pro["TaskBillID"].ToString();
                product.FloatUnit = tr_pro["FloatUnit"].ToString();
                product.Draft = fxs3OrderIndex.Draft;
                product.Remarks = tr_pro["Remarks"].ToString();
                product.RelativeProductRowID = tr_pro["RelativeProductRowID"].ToString();
                product.ProcedureType = tr_pro["ProcedureType"].ToString();
                product.SelfMadeType = tr_pro["SelfMadeType"].ToInt32IfNull(0);
                fxs3OrderIndex.Products.Add(product);
            }

            // Detail lines are driven by the callback, not by the ERP table, so an ERP detail row
            // that no callback line refers to is left out of the payload.
            for (int i = 0; i < param.detail.Count; i++)
            {
                // Matches the callback's erpdetailId against the detail table's Id column. Quotes
                // are doubled so the value stays one literal in the DataTable.Select filter, and a
                // null id becomes an empty literal; for example id 7 gives the filter Id='7'.
                DataRow[] tr = billDetailTb.Select("Id='" + (Convert.ToString(param.detail[i].erpdetailId) ?? "").Replace("'", "''") + "'");
                // A callback line with no matching ERP detail is dropped without an error. Only
                // the first match, tr[0], is used if several rows share the Id.
                if (tr.Length == 0)
                {
                    continue;
                }
                ParamCallBackDetail qOrderDetail = param.detail[i];
                FxERPS3Detail detailCfg = new FxERPS3Detail();
                // The row index follows the callback line's position, not the ERP row, so dropped
                // lines leave gaps: if the second of three lines is skipped, the payload holds
                // indexes 1 and 3.
                detailCfg.__RowIndex = i + 1;
                detailCfg.BillNumberId = tr[0]["BillNumberId"].ToString();
                detailCfg.PID = tr[0]["PID"].ToString();
                detailCfg.CostingMethod = tr[0]["CostingMethod"].ToInt32IfNull(0);
                detailCfg.UserCode = tr[0]["UserCode"].ToString();
                detailCfg.FullName = tr[0]["FullName"].ToString();
                detailCfg.IsService = tr[0]["IsService"].ToBoolean(false);
                detailCfg.Id = tr[0]["ID"].ToString();
                detailCfg.TaskBillNumberID = tr[0]["TaskBillNumberID"].ToString();
                detailCfg.TaskBillType = tr[0]["TaskBillType"].ToString();
                detailCfg.TaskBillID = tr[0]["TaskBillID"].ToString();
                detailCfg.SelfMadeType = tr[0]["SelfMadeType"].ToInt32IfNull(0);
                detailCfg.SID = tr[0]["SID"].ToInt32IfNull(0);
                detailCfg.ItemId = tr[0]["ItemID"].ToInt32IfNull(0);
                detailCfg.ItemTypeid = tr[0]["ItemTypeid"].ToString();
                detailCfg.ItemName = tr[0]["ItemName"].ToString();
                // Batch number, production date and validity date come from the warehouse callback
                // and override whatever the ERP row holds; the quantity, by contrast, starts from
                // the ERP row.
                detailCfg.GoodsNumber = qOrderDetail.batchNumber;
                detailCfg.ProduceDate = qOrderDetail.manufactureDate;
                detailCfg.ValidDate = qOrderDetail.validityDate;
                detailCfg.UID = tr[0]["UID"].ToInt32IfNull(0);
                detailCfg.Unit = tr[0]["Unit"].ToString();
                detailCfg.Qty = tr[0]["Qty"].ToDecimalIfNull();
                detailCfg.KID = tr[0]["KID"].ToString();
                detailCfg.KFullName = tr[0]["KFullName"].ToString();
                detailCfg.CargoFullname = tr[0]["CargoFullname"].ToString();
                detailCfg.CargoID = tr[0]["CargoId"].ToString();
                detailCfg.CostPrice = tr[0]["CostPrice"].ToDecimalIfNull();
                detailCfg.CostTotal = tr[0]["CostTotal"].ToDecimalIfNull();
                detailCfg.WFullName = tr[0]["WFullName"].ToString();
                detailCfg.WID = tr[0]["WID"].ToString();
                detailCfg.InputCostPrice = tr[0]["InputCostPrice"].ToDecimalIfNull();
                detailCfg.MUID = tr[0]["MUID"].ToInt32IfNull(0);
                detailCfg.MUnit = tr[0]["MUnit"].ToString();
                detailCfg.IsInputCostPrice = tr[0]["IsInputCostPrice"].ToDecimalIfNull();
                detailCfg.MunitCode = tr[0]["MunitCode"].ToString();
                detailCfg.IsBaseUnitID = tr[0]["IsBaseUnitID"].ToInt32IfNull(0);
                detailCfg.MUnitRate = tr[0]["MUnitRate"].ToDecimalIfNull();
                detailCfg.MUnitMsg = tr[0]["MUnitMsg"].ToString();
                detailCfg.MQty = tr[0]["MQty"].ToDecimalIfNull();
                detailCfg.TaskQty = tr[0]["TaskQty"].ToDecimalIfNull();
                detailCfg.TaskFloatQty = tr[0]["TaskFloatQty"].ToDecimalIfNull();
                detailCfg.AddFloatQty = tr[0]["AddFloatQty"].ToDecimalIfNull();
                detailCfg.AddQty = tr[0]["AddQty"].ToDecimalIfNull();
                detailCfg.FloatUID = tr[0]["FloatUID"].ToString();
                detailCfg.FloatUnitRate = tr[0]["FloatUnitRate"].ToString();
                detailCfg.FloatUnitMsg = tr[0]["FloatUnitMsg"].ToString();
                detailCfg.FloatUnit = tr[0]["FloatUnit"].ToString();
                detailCfg.FloatQty = tr[0]["FloatQty"].ToString();
                // Same header draft flag as the products; cleared together in LLDCallBack when
                // isPass is true.
                detailCfg.Draft = fxs3OrderIndex.Draft;
                detailCfg.Remarks = tr[0]["Remarks"].ToString();
                detailCfg.RelativeProductRowID = tr[0]["RelativeProductRowID"].ToString();
                detailCfg.MFullName = tr[0]["MFullName"].ToString();
                detailCfg.MUserCode = tr[0]["MUserCode"].ToString();
                detailCfg.BillType = tr[0]["BillType"].ToInt32IfNull(0);
                detailCfg.IfSerial = tr[0]["IfSerial"].ToInt32IfNull(0);
                detailCfg.SerialLength = tr[0]["SerialLength"].ToInt32IfNull(0);
                detailCfg.IfUseGoodsNum = tr[0]["IfUseGoodsNum"].ToString();
                detailCfg.Remarks1 = tr[0]["Remarks1"].ToString();
                detailCfg.Remarks2 = tr[0]["Remarks2"].ToString();
                // Set to the integer 0 here, while the header's IsIni is a boolean false.
                detailCfg.IsIni = 0;
                detailCfg.MaterialSource = tr[0]["MaterialSource"].ToString();
                detailCfg.Serial = tr[0]["Serial"].ToString();
                detailCfg.ProcedureUsercode = tr[0]["ProcedureUsercode"].ToString();
                detailCfg.ProcedureFullname = tr[0]["ProcedureFullname"].ToString();
                detailCfg.ProcedureID = tr[0]["ProcedureID"].ToString();
                
                //指定单位存在
                if (detailCfg.Unit != qOrderDetail.assUnit || detailCfg.Qty != (qOrderDetail.qty).ToDecimalIfNull())
                {
                    // Looks up the product's unit under the callback's unit name, together with
                    // the product's base unit.
                    DataTable dtpungit = GetPtypeUnitInfo(db, detailCfg.PID, qOrderDetail.assUnit);
                    if (dtpungit == null || dtpungit.Rows.Count == 0)
                    {
                        // If the product has no unit by that name, the whole line is dropped from
                        // the payload, even when only the quantity differed.
                        continue;
                    }
                    DataRow dr = dtpungit.Rows[0];
                    // Unit and UID are reset to the product's base unit, not to the callback's
                    // unit; the callback's unit goes into the M* fields below.
                    detailCfg.UID = dr["BaseUId"].ToInt32IfNull(0);
                    detailCfg.Unit = dr["BaseUnit"].ToString();
                    // The callback quantity becomes the line quantity and the cost total is
                    // recomputed from the ERP cost price: CostPrice 2.5 with qty 8 gives CostTotal
                    // 20.
                    detailCfg.Qty = (qOrderDetail.qty).ToDecimalIfNull();
                    detailCfg.CostTotal = detailCfg.CostPrice * detailCfg.Qty;

                    // The M* fields describe the matched unit under the callback's name, taking
                    // its ID, name, base-unit flag and conversion rate from the lookup row.
                    detailCfg.MUID = dr["UId"].ToInt32IfNull(0);
                    detailCfg.MUnit = dr["FullName"].ToString();
                    detailCfg.IsBaseUnitID = dr["IsBaseUnit"].ToInt32IfNull(0);
                    detailCfg.MUnitRate = dr["UnitRate"].ToDecimalIfNull();
                    // Plain concatenation of the callback's quantity and unit name, so assQty 2
                    // with assUnit box gives "2box".
                    detailCfg.MUnitMsg = qOrderDetail.assQty + qOrderDetail.assUnit;
                    detailCfg.MQty = (qOrderDetail.assQty).ToDecimalIfNull();

                    // When the line has a floating unit (FloatUID above 0), the callback qty is
                    // divided by the stored rate and kept as a string: qty 12 at rate 4 gives "3".
                    // Otherwise FloatQty is "0".
                    detailCfg.FloatQty = detailCfg.FloatUID.ToInt32IfNull(0) > 0 ? ((qOrderDetail.qty).ToDecimalIfNull() / detailCfg.FloatUnitRate.ToDecimalIfNull()).ToString() : "0";
                }

                fxs3OrderIndex.Details.Add(detailCfg);
            }
            // Header totals are the sums over the details actually added, so dropped lines count
            // for nothing. Two lines with CostTotal 20 and 15 and Qty 8 and 5 give TotalMoney 35
            // and TotalQty 13.
            fxs3OrderIndex.TotalMoney = fxs3OrderIndex.Details.Sum(x => x.CostTotal).ToString();
            fxs3OrderIndex.TotalQty = fxs3OrderIndex.Details.Sum(x => x.Qty).ToString();
            return fxs3OrderIndex;
        }

        /// <summary>
        /// Handles the production material return callback with the same steps and outcomes as
        /// LLDCallBack. It differs in keying the ERP config on KInID, using the
        /// SelfMadeMaterialBack bill type with node 1, and building an FxERPS3TLDIndex whose detail
        /// lines are matched by product code and name rather than by detail id.
        /// </summary>
        public  override string TLDCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            try
            {
                string erpBillNo = param.ERPBillNo;
                string prex;
                DataSet ds = base.GetOrderInfo(db, param, out prex);
                var billTb = ds.Tables[0];
                if (billTb == null || billTb.Rows.Count == 0)
                {
                    throw new WMSException(-1, "ERP单据编号不正确!");
                }
                string billNumberId = billTb.Rows[0]["BillNumberId"].ToString();
                // Same early exit as for the requisition: a header whose draft value prints
                // "False" returns the ERP bill number without saving again.
                if (billTb.Rows[0]["draft"].ToString() == "False")
                {
                    return param.ERPBillNo;
                }
                var billDetailTb = ds.Tables[1];
                if (billDetailTb == null || billDetailTb.Rows.Count == 0)
                {
                    throw new WMSException(-1, "ERP单据明细不存在!");
                }
                #region MyRegion

                ParamConfig paramConfig = new ParamConfig();
                paramConfig.shopId = shopID;
                paramConfig.storageNo = param.storageNo;
                // The return bill's config is keyed on the header's KInID, the warehouse this bill
                // records, instead of KOutID.
                paramConfig.erpBillKtypeId = billTb.Rows[0]["KInID"].ToString();
                param.raldalinConfigErp = new V68.WMS().GetErpConfig(db, paramConfig, param.RaldalinConfig);//根据单据回传仓库获取毕传入库仓库并获取对应的基础资料配置
                #endregion

                // Built from the same three tables; see AddMadeMaterialBackBill for how callback
                // lines are matched to ERP details.
                FxERPS3TLDIndex fxs3Index = AddMadeMaterialBackBill(db, shopID, ds, param);
                //通过是否回传审核&&审核节点&&当前单据是否已审批 来判断当前审核回传时是否审核单据
                bool isPass = IsBackToPass(db, param.isDraft, shopID, SelfMadeMaterialBack.ToInt(0), 1);
                // All three levels are cleared because the builder copied the header draft flag
                // onto every product and detail line.
                if (isPass)//当前单据通过
                {
                    fxs3Index.Draft = false;//将当前单据草稿状态变为通过状态
                    for (int i = 0; i < fxs3Index.Products.Count; i++)
                    {
                        fxs3Index.Products[i].Draft = false;
                    }
                    for (int i = 0; i < fxs3Index.Details.Count; i++)//同时循环单据明细与单据草稿状态变为通过状态
                    {
                        fxs3Index.Details[i].Draft = false;
                    }
                }

                // As in LLDCallBack, the SDK config comes from raldalinUpOrder.ShopId and the SDK
                // result is checked below.
                FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> s3Result = ToS3APISelfMadeMaterialBackBill(db, raldalinUpOrder.ShopId, fxs3Index, isPass);

                // Only the first SDK error is reported; a BillNumberid of 0 below also counts as a
                // failure.
                if (s3Result.Errors != null && s3Result.Errors.Count > 0)
                {
                    raldalinUpOrder.Message = s3Result.Errors[0].ErrorMessage;
                    raldalinUpOrder.IsSync = 3;
                    throw new WMSException(s3Result.Code, "单据回调失败。" + s3Result.Errors[0].ErrorMessage);
                }
                if (s3Result.Result.BillNumberid == 0)
                {
                    raldalinUpOrder.Message = s3Result.Result.Message;
                    raldalinUpOrder.IsSync = 3;
                    throw new WMSException(s3Result.Code, "单据回调失败。" + s3Result.Result.Message);
                }

                // Success records the WMS and ERP bill numbers and the SDK message and leaves
                // IsSync unchanged.
                raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
                raldalinUpOrder.Message = s3Result.Result.Message;
                return param.ERPBillNo;
            }
            catch (WMSException e)
            {
                // Replaces the message with the exception's own and rethrows, keeping the original
                // code.
                raldalinUpOrder.Message = e.Message;
                raldalinUpOrder.IsSync = 3;
                throw;
            }
            catch (Exception e)
            {
                // Unexpected exceptions are wrapped with code -1 and the failure prefix after the
                // status is set.
                raldalinUpOrder.Message = e.Message;
                raldalinUpOrder.IsSync = 3;
                throw new WMSException(-1, "单据回调失败。" + e.Message);
            }
        }

        /// <summary>
        /// Same client construction as for the requisition, calling the SDK's material-return save
        /// with the TLD payload.
        /// </summary>
        protected FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> ToS3APISelfMadeMaterialBackBill(IDataBase db, int shopID, FxERPS3TLDIndex fxs3Index, bool isPass)
        {
            IxsaVanS3Helper ixsaVanS3Helper = new IxsaVanS3Helper();
            return new IxsaVanS3SDKV2(ixsaVanS3Helper.GetFxSDKCfgInfo(db, shopID, "2.0")).SelfMadeMaterialBackBillSave(fxs3Index, isPass);
        }

        /// <summary>
        ///  单据转换：ERP单据数据→FxERPS3TLDIndex,参照:生产退料
        /// </summary>
        /// <param name="ds">ERP单据表头、明细、产品数据</param>
        /// <param name="param">回传参数</param>
        /// <returns></returns>
        public FxERPS3TLDIndex AddMadeMaterialBackBill(IDataBase db, int shopID, DataSet ds, ParamCallBack param)
        {
            // Same three-table layout and header mapping as AddMadeMaterialBill, with the
            // warehouse fields mirrored below.
            var billTb = ds.Tables[0];
            DataTable billDetailTb = ds.Tables[1];
            DataTable billProductTb = ds.Tables[2];
            FxERPS3TLDIndex fxs3OrderIndex = new FxERPS3TLDIndex();
            fxs3OrderIndex.BillNumberId = billTb.Rows[0]["BillNumberId"].ToInt32IfNull(0);
            // The adjusted bill date is written back into the header row before it is copied into
            // the payload.
            billTb.Rows[0]["BillDate"] = GetBillDate(param.RaldalinConfig.ExtInfo, param.billDate, billTb.Rows[0]["BillDate"].ToString(), "yyyy-MM-dd HH:mm:ss");
            fxs3OrderIndex.BillDate = billTb.Rows[0]["BillDate"].ToString();
            fxs3OrderIndex.BillCode = billTb.Rows[0]["BillCode"].ToString();
            fxs3OrderIndex.Draft = billTb.Rows[0]["Draft"].ToBoolean(false);
            fxs3OrderIndex.IfGetLastMatr = billTb.Rows[0]["IfGetLastMatr"].ToInt32IfNull(0);
            fxs3OrderIndex.BillType = billTb.Rows[0]["BillType"].ToInt32IfNull(0);
            fxs3OrderIndex.SID = billTb.Rows[0]["SID"].ToInt32IfNull(0);
            fxs3OrderIndex.SFullName = billTb.Rows[0]["SFullName"].ToString();
            // Mirrored against the requisition: the ID columns are KInID and WOutId, while the
            // names still come from KFullName and WFullName.
            fxs3OrderIndex.KInID = billTb.Rows[0]["KInID"].ToString();
            fxs3OrderIndex.KInFullName = billTb.Rows[0]["KFullName"].ToString();
            fxs3OrderIndex.WOutId = billTb.Rows[0]["WOutId"].ToString();
            fxs3OrderIndex.WOutFullName = billTb.Rows[0]["WFullName"].ToString();
            fxs3OrderIndex.EID = billTb.Rows[0]["EID"].ToString();
            fxs3OrderIndex.EFullName = billTb.Rows[0]["EFullName"].ToString();
            fxs3OrderIndex.DID = billTb.Rows[0]["DID"].ToString();
            fxs3OrderIndex.DFullName = billTb.Rows[0]["DFullName"].ToString();
            fxs3OrderIndex.Maker = billTb.Rows[0]["Maker"].ToInt32IfNull(0);
            fxs3OrderIndex.MakerName = billTb.Rows[0]["MakerName"].ToString();
            fxs3OrderIndex.TotalMoney = billTb.Rows[0]["TotalMoney"].ToString();
            fxs3OrderIndex.TotalQty = billTb.Rows[0]["TotalQty"].ToString();
            fxs3OrderIndex.Explain = billTb.Rows[0]["Explain"].ToString();
            fxs3OrderIndex.Comment = billTb.Rows[0]["Comment"].ToString();
            fxs3OrderIndex.Reviser = billTb.Rows[0]["Reviser"].ToString();
            fxs3OrderIndex.ReviserName = billTb.Rows[0]["ReviserName"].ToString();
            fxs3OrderIndex.IsIni = false;
            fxs3OrderIndex.OtherInOutType = billTb.Rows[0]["OtherInOutType"].ToString();
            fxs3OrderIndex.Products = new List<FxERPS3ProductsDetail>();
            fxs3OrderIndex.Details = new List<FxERPS3Detail>();

            // Every ERP product row is copied unchanged, with 1-based indexes in table order, and
            // inherits the header draft flag.
            for (int j = 0; j < billProductTb.Rows.Count; j++)
            {
                DataRow tr_pro = billProductTb.Rows[j];
                FxERPS3ProductsDetail product = new FxERPS3ProductsDetail();
                product.__RowIndex = j + 1;
                product.BillType = tr_pro["BillType"].ToInt32IfNull(0);
                product.BillNumberId = tr_pro["BillNumberId"].ToString();
                product.Id = tr_pro["ID"].ToString();
                product.PID = tr_pro["PID"].ToString();
                product.SID = tr_pro["SID"].ToInt32IfNull(0);
                product.ItemId = tr_pro["ItemID"].ToInt32IfNull(0);
                product.ItemName = tr_pro["ItemName"].ToString();
                product.CostingMethod = tr_pro["CostingMethod"].ToInt32IfNull(0);
                product.UserCode = tr_pro["UserCode"].ToString();
                product.FullName = tr_pro["FullName"].ToString();
                product.Qty = tr_pro["Qty"].ToDecimalIfNull();
                product.UID = tr_pro["UID"].ToInt32IfNull(0);
                product.FloatUID = tr_pro["FloatUID"].ToInt32IfNull(0);
                product.FloatUnitRate = tr_pro["FloatUnitRate"].ToDecimalIfNull();
                product.FloatUnitMsg = tr_pro["FloatUnitMsg"].ToString();
                product.FloatQty = tr_pro["FloatQty"].ToDecimalIfNull();
                product.IsService = tr_pro["IsService"].ToBoolean(false);
                product.GoodsNumber = tr_pro["GoodsNumber"].ToString();
                product.ProduceDate = tr_pro["ProduceDate"].ToString();
                product.ValidDate = tr_pro["ValidDate"].ToString();
                product.GoodsCostPrice = tr_pro["GoodsCostPrice"].ToDecimalIfNull();
                product.TaskBillNumberID = tr_pro["TaskBillNumberID"].ToString();
                product.TaskBillType = tr_pro["TaskBillType"].ToString();
                product.TaskBillID = tr_pro["TaskBillID"].ToString();
                product.FloatUnit = tr_pro["FloatUnit"].ToString();
                product.Draft = fxs3OrderIndex.Draft;
                product.Remarks = tr_pro["Remarks"].ToString();
                product.RelativeProductRowID = tr_pro["RelativeProductRowID"].ToString();
                product.ProcedureType = tr_pro["ProcedureType"].ToString();
                product.SelfMadeType = tr_pro["SelfMadeType"].ToInt32IfNull(0);
                fxs3OrderIndex.Products.Add(product);
            }

            // Detail lines again come only from callback lines that match an ERP row; unmatched
            // ERP details are left out.
            for (int i = 0; i < param.detail.Count; i++)
            {
                // Matches on product code (skuNo against UserCode) and name (skuName against
                // FullName) rather than on a detail id, with quotes doubled for the filter. Two
                // ERP lines for the same product both match, and every such callback line takes
                // the first one.
                DataRow[] tr = billDetailTb.Select("UserCode='" + (param.detail[i].skuNo ?? "").Replace("'", "''") + "' and FullName = '" + (param.detail[i].skuName ?? "").Replace("'", "''") + "'");
                if (tr.Length == 0)
                {
                    continue;
                }
                ParamCallBackDetail qOrderDetail = param.detail[i];
                FxERPS3Detail detailCfg = new FxERPS3Detail();
                // Indexes follow the callback position, so skipped callback lines leave gaps in
                // __RowIndex.
                detailCfg.__RowIndex = i + 1;
                detailCfg.BillNumberId = tr[0]["BillNumberId"].ToString();
                detailCfg.PID = tr[0]["PID"].ToString();
                detailCfg.CostingMethod = tr[0]["CostingMethod"].ToInt32IfNull(0);
                detailCfg.UserCode = tr[0]["UserCode"].ToString();
                detailCfg.FullName = tr[0]["FullName"].ToString();
                detailCfg.IsService = tr[0]["IsService"].ToBoolean(false);
                detailCfg.Id = tr[0]["ID"].ToString();
                detailCfg.TaskBillNumberID = tr[0]["TaskBillNumberID"].ToString();
                detailCfg.TaskBillType = tr[0]["TaskBillType"].ToString();
                detailCfg.TaskBillID = tr[0]["TaskBillID"].ToString();
                detailCfg.SelfMadeType = tr[0]["SelfMadeType"].ToInt32IfNull(0);
                detailCfg.SID = tr[0]["SID"].ToInt32IfNull(0);
                detailCfg.ItemId = tr[0]["ItemID"].ToInt32IfNull(0);
                detailCfg.ItemTypeid = tr[0]["ItemTypeid"].ToString();
                detailCfg.ItemName = tr[0]["ItemName"].ToString();
                // Batch and date fields come from the callback; the rest of the line is copied
                // from the matched ERP row.
                detailCfg.GoodsNumber = qOrderDetail.batchNumber;
                detailCfg.ProduceDate = qOrderDetail.manufactureDate;
                detailCfg.ValidDate = qOrderDetail.validityDate;
                detailCfg.UID = tr[0]["UID"].ToInt32IfNull(0);
                detailCfg.Unit = tr[0]["Unit"].ToString();
                detailCfg.Qty = tr[0]["Qty"].ToDecimalIfNull();
                detailCfg.KID = tr[0]["KID"].ToString();
                detailCfg.KFullName = tr[0]["KFullName"].ToString();
                detailCfg.CargoFullname = tr[0]["CargoFullname"].ToString();
                detailCfg.CargoID = tr[0]["CargoId"].ToString();
                detailCfg.CostPrice = tr[0]["CostPrice"].ToDecimalIfNull();
                detailCfg.CostTotal = tr[0]["CostTotal"].ToDecimalIfNull();
                detailCfg.WFullName = tr[0]["WFullName"].ToString();
                detailCfg.WID = tr[0]["WID"].ToString();
                detailCfg.InputCostPrice = tr[0]["InputCostPrice"].ToDecimalIfNull();
                detailCfg.MUID = tr[0]["MUID"].ToInt32IfNull(0);
                detailCfg.MUnit = tr[0]["MUnit"].ToString();
                detailCfg.IsInputCostPrice = tr[0]["IsInputCostPrice"].ToDecimalIfNull();
                detailCfg.MunitCode = tr[0]["MunitCode"].ToString();
                detailCfg.IsBaseUnitID = tr[0]["IsBaseUnitID"].ToInt32IfNull(0);
                detailCfg.MUnitRate = tr[0]["MUnitRate"].ToDecimalIfNull();
                detailCfg.MUnitMsg = tr[0]["MUnitMsg"].ToString();
                detailCfg.MQty = tr[0]["MQty"].ToDecimalIfNull();
                detailCfg.TaskQty = tr[0]["TaskQty"].ToDecimalIfNull();
                detailCfg.TaskFloatQty = tr[0]["TaskFloatQty"].ToDecimalIfNull();
                detailCfg.AddFloatQty = tr[0]["AddFloatQty"].ToDecimalIfNull();
                detailCfg.AddQty = tr[0]["AddQty"].ToDecimalIfNull();
                detailCfg.FloatUID = tr[0]["FloatUID"].ToString();
                detailCfg.FloatUnitRate = tr[0]["FloatUnitRate"].ToString();
                detailCfg.FloatUnitMsg = tr[0]["FloatUnitMsg"].ToString();
                detailCfg.FloatUnit = tr[0]["FloatUnit"].ToString();
                detailCfg.FloatQty = tr[0]["FloatQty"].ToString();
                detailCfg.Draft = fxs3OrderIndex.Draft;
                detailCfg.Remarks = tr[0]["Remarks"].ToString();
                detailCfg.RelativeProductRowID = tr[0]["RelativeProductRowID"].ToString();
                detailCfg.MFullName = tr[0]["MFullName"].ToString();
                detailCfg.MUserCode = tr[0]["MUserCode"].ToString();
                detailCfg.BillType = tr[0]["BillType"].ToInt32IfNull(0);
                detailCfg.IfSerial = tr[0]["IfSerial"].ToInt32IfNull(0);
                detailCfg.SerialLength = tr[0]["SerialLength"].ToInt32IfNull(0);
                detailCfg.IfUseGoodsNum = tr[0]["IfUseGoodsNum"].ToString();
                detailCfg.Remarks1 = tr[0]["Remarks1"].ToString();
                detailCfg.Remarks2 = tr[0]["Remarks2"].ToString();
                detailCfg.IsIni = 0;
                detailCfg.MaterialSource = tr[0]["MaterialSource"].ToString();
                detailCfg.Serial = tr[0]["Serial"].ToString();
                detailCfg.ProcedureUsercode = tr[0]["ProcedureUsercode"].ToString();
                detailCfg.ProcedureFullname = tr[0]["ProcedureFullname"].ToString();
                detailCfg.ProcedureID = tr[0]["ProcedureID"].ToString();

                //指定单位存在
                if (detailCfg.Unit != qOrderDetail.assUnit || detailCfg.Qty != (qOrderDetail.qty).ToDecimalIfNull())
                {
                    DataTable dtpungit = GetPtypeUnitInfo(db, detailCfg.PID, qOrderDetail.assUnit);
                    if (dtpungit == null || dtpungit.Rows.Count == 0)
                    {
                        // A callback unit the product does not have drops the line from the return
                        // bill entirely.
                        continue;
                    }
                    DataRow dr = dtpungit.Rows[0];
                    detailCfg.UID = dr["BaseUId"].ToInt32IfNull(0);
                    detailCfg.Unit = dr["BaseUnit"].ToString();
                    detailCfg.Qty = (qOrderDetail.qty).ToDecimalIfNull();
                    // Callback qty is taken as the base-unit quantity, and the cost total is the
                    // ERP cost price times that qty.
                    detailCfg.CostTotal = detailCfg.CostPrice * detailCfg.Qty;

                    detailCfg.MUID = dr["UId"].ToInt32IfNull(0);
                    detailCfg.MUnit = dr["FullName"].ToString();
                    detailCfg.IsBaseUnitID = dr["IsBaseUnit"].ToInt32IfNull(0);
                    detailCfg.MUnitRate = dr["UnitRate"].ToDecimalIfNull();
                    // The assist-unit message is the callback quantity followed directly by the
                    // unit name, such as "2box".
                    detailCfg.MUnitMsg = qOrderDetail.assQty + qOrderDetail.assUnit;
                    detailCfg.MQty = (qOrderDetail.assQty).ToDecimalIfNull();

                    // With a floating unit the callback qty is divided by the stored rate (12 at
                    // rate 4 gives "3"); without one FloatQty is "0".
                    detailCfg.FloatQty = detailCfg.FloatUID.ToInt32IfNull(0) > 0 ? ((qOrderDetail.qty).ToDecimalIfNull() / detailCfg.FloatUnitRate.ToDecimalIfNull()).ToString() : "0";
                }

                fxs3OrderIndex.Details.Add(detailCfg);
            }

            // Totals are recomputed from the included details only, replacing the ERP header's
            // TotalMoney and TotalQty.
            fxs3OrderIndex.TotalMoney = fxs3OrderIndex.Details.Sum(x => x.CostTotal).ToString();
            fxs3OrderIndex.TotalQty = fxs3OrderIndex.Details.Sum(x => x.Qty).ToString();
            return fxs3OrderIndex;
        }

        /// <summary>
        /// Handles the WGRKD callback with the same checks and outcome handling as the other two.
        /// Here the callback lines select and quantify the product rows, the detail rows are copied
        /// unchanged, and approval clears only the header draft flag.
        /// </summary>
        public override string WGRKDCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            try
            {

                string erpBillNo = param.ERPBillNo;
                string prex;
                DataSet ds = base.GetOrderInfo(db, param, out prex);
                var billTb = ds.Tables[0];
                if (billTb == null || billTb.Rows.Count == 0)
                {
                    throw new WMSException(-1, "ERP单据编号不正确!");
                }
                string billNumberId = billTb.Rows[0]["BillNumberId"].ToString();
                // As in the other callbacks, a bill already out of draft ends the call with
                // success and no SDK save.
                if (billTb.Rows[0]["draft"].ToString() == "False")
                {
                    return param.ERPBillNo;
                }
                var billDetailTb = ds.Tables[1];
                if (billDetailTb == null || billDetailTb.Rows.Count == 0)
                {
                    throw new WMSException(-1, "ERP单据明细不存在!");
                }
                #region MyRegion

                ParamConfig paramConfig = new ParamConfig();
                paramConfig.shopId = shopID;
                paramConfig.storageNo = param.storageNo;
                // Config is keyed on the header's KInID, like the material return.
                paramConfig.erpBillKtypeId = billTb.Rows[0]["KInID"].ToString();

                param.raldalinConfigErp = new V68.WMS().GetErpConfig(db, paramConfig, param.RaldalinConfig);//根据单据回传仓库获取毕传入库仓库并获取对应的基础资料配置
                #endregion

                // Unlike the other builders, this one recomputes no header totals; see
                // AddSelfMadeReceiveBill.
                var fxs3Index = AddSelfMadeReceiveBill(db, shopID, ds, param);

                //通过是否回传审核&&审核节点&&当前单据是否已审批 来判断当前审核回传时是否审核单据
                bool isPass = IsBackToPass(db, param.isDraft, shopID, SelfMadeReceive.ToInt(0), 1);
                // Only the header flag changes here. AddSelfMadeReceiveBill sets no Draft on its
                // products or details, so there is nothing to clear at those levels.
                if (isPass)//当前单据通过
                {
                    fxs3Index.Draft = false;//将当前单据草稿状态变为通过状态
                }

                // The SDK config again comes from raldalinUpOrder.ShopId; the result is checked
                // exactly as in the other callbacks.
                FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> s3Result = ToS3APISelfMadeReceiveBill(db, raldalinUpOrder.ShopId, fxs3Index, isPass);

                if (s3Result.Errors != null && s3Result.Errors.Count > 0)
                {
                    raldalinUpOrder.Message = s3Result.Errors[0].ErrorMessage;
                    raldalinUpOrder.IsSync = 3;
                    throw new WMSException(s3Result.Code, "单据回调失败。" + s3Result.Errors[0].ErrorMessage);
                }
                if (s3Result.Result.BillNumberid == 0)
                {
                    raldalinUpOrder.Message = s3Result.Result.Message;
                    raldalinUpOrder.IsSync = 3;
                    throw new WMSException(s3Result.Code, "单据回调失败。" + s3Result.Result.Message);
                }

                raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
                raldalinUpOrder.Message = s3Result.Result.Message;
                return param.ERPBillNo;
            }
            catch (WMSException e)
            {
                // Message replaced by the exception's own and status set to 3 before the rethrow.
                raldalinUpOrder.Message = e.Message;
                raldalinUpOrder.IsSync = 3;
                throw;
            }
            catch (Exception e)
            {
                // Unexpected exceptions are wrapped with code -1, as in the other callbacks.
                raldalinUpOrder.Message = e.Message;
                raldalinUpOrder.IsSync = 3;
                throw new WMSException(-1, "单据回调失败。" + e.Message);
            }
        }
        /// <summary>
        /// Builds the SDK client from the shop's stored config, requested with "2.0", and calls the
        /// save method for the FxERPS3WGYSDIndex payload; the result is returned unchecked.
        /// </summary>
        protected FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> ToS3APISelfMadeReceiveBill(IDataBase db, int shopID, FxERPS3WGYSDIndex fxs3Index, bool isPass)
        {
            IxsaVanS3Helper ixsaVanS3Helper = new IxsaVanS3Helper();
            return new IxsaVanS3SDKV2(ixsaVanS3Helper.GetFxSDKCfgInfo(db, shopID, "2.0")).SelfMadeReceiveBillSave(fxs3Index, isPass);
        }
        /// <summary>
        /// Builds the FxERPS3WGYSDIndex payload. Header fields come from the first header row.
        /// Products come from the product table, limited to rows the callback names and carrying
        /// the callback's quantities and batch data. Details are every row of the detail table as
        /// stored in the ERP.
        /// </summary>
        public FxERPS3WGYSDIndex AddSelfMadeReceiveBill(IDataBase db, int shopID, DataSet ds, ParamCallBack param)
        {
            DataTable billTb = ds.Tables[0];
            DataTable billDetailTb = ds.Tables[1];
            DataTable billProductTb = ds.Tables[2];
            FxERPS3WGYSDIndex fxs3OrderIndex = new FxERPS3WGYSDIndex();
            fxs3OrderIndex.BillNumberId = billTb.Rows[0]["BillNumberId"].ToInt32IfNull(0);
            // The adjusted bill date is written back into the header row first, so the payload and
            // the DataSet carry the same date.
            billTb.Rows[0]["BillDate"] = GetBillDate(param.RaldalinConfig.ExtInfo, param.billDate, billTb.Rows[0]["BillDate"].ToString(), "yyyy-MM-dd HH:mm:ss");
            fxs3OrderIndex.BillDate = billTb.Rows[0]["BillDate"].ToString();
            fxs3OrderIndex.BillCode = billTb.Rows[0]["BillCode"].ToString();
            fxs3OrderIndex.BillType = billTb.Rows[0]["BillType"].ToInt32IfNull(0);
            fxs3OrderIndex.SID = billTb.Rows[0]["SID"].ToInt32IfNull(0);
            fxs3OrderIndex.SFullName = billTb.Rows[0]["SFullName"].ToString();
            fxs3OrderIndex.KInID = billTb.Rows[0]["KInID"].ToString();
            // Unlike the other two builders, this header has its own KInFullName and KOutFullName
            // columns as well as cargo fields.
            fxs3OrderIndex.KInFullName = billTb.Rows[0]["KInFullName"].ToString();
            fxs3OrderIndex.KOutID = billTb.Rows[0]["KOutID"].ToString();
            fxs3OrderIndex.KOutFullName = billTb.Rows[0]["KOutFullName"].ToString();
            fxs3OrderIndex.CargoID = billTb.Rows[0]["CargoID"].ToString();
            fxs3OrderIndex.CargoFullName = billTb.Rows[0]["CargoFullName"].ToString();
            fxs3OrderIndex.EID = billTb.Rows[0]["EID"].ToString();
            fxs3OrderIndex.EFullName = billTb.Rows[0]["EFullName"].ToString();
            fxs3OrderIndex.DID = billTb.Rows[0]["DID"].ToString();
            fxs3OrderIndex.DFullName = billTb.Rows[0]["DFullName"].ToString();
            fxs3OrderIndex.Maker = billTb.Rows[0]["Maker"].ToInt32IfNull(0);
            fxs3OrderIndex.MakerName = billTb.Rows[0]["MakerName"].ToString();
            fxs3OrderIndex.Explain = billTb.Rows[0]["Explain"].ToString();
            fxs3OrderIndex.Comment = billTb.Rows[0]["Comment"].ToString();
            // Taken from the ERP header and never recomputed, so they do not follow the callback
            // quantities used for the products below.
            fxs3OrderIndex.TotalMoney = billTb.Rows[0]["TotalMoney"].ToString();
            fxs3OrderIndex.TotalQty = billTb.Rows[0]["TotalQty"].ToString();
            fxs3OrderIndex.Draft = billTb.Rows[0]["Draft"].ToBoolean(false);
            fxs3OrderIndex.ImportType = billTb.Rows[0]["ImportType"].ToString();
            fxs3OrderIndex.IfGetLastMatr = billTb.Rows[0]["IfGetLastMatr"].ToInt32IfNull(0);
            fxs3OrderIndex.Reviser = billTb.Rows[0]["Reviser"].ToString();
            fxs3OrderIndex.ReviserName = billTb.Rows[0]["ReviserName"].ToString();
            fxs3OrderIndex.IsAutoGenerateMaterBill = billTb.Rows[0]["IsAutoGenerateMaterBill"].ToString();
            fxs3OrderIndex.IfAudit = billTb.Rows[0]["IfAudit"].ToString();
            fxs3OrderIndex.OtherInOutType = billTb.Rows[0]["OtherInOutType"].ToString();
            fxs3OrderIndex.Products = new List<FxERPS3WGYSDProduct>();
            fxs3OrderIndex.Details = new List<FxERPS3WGYSDDetail>();
            fxs3OrderIndex.IsNormalCost = billTb.Rows[0]["IsNormalCost"].ToInt32IfNull(0);
            fxs3OrderIndex.SelfMadeType = billTb.Rows[0]["SelfMadeType"].ToString();

            // Products are driven by the callback lines. Each callback erpdetailId is matched
            // against the product table's ID column (table 2, not the detail table), with quotes
            // doubled for the Select filter.
            for (int i = 0; i < param.detail.Count; i++)
            {
                DataRow[] tr = billProductTb.Select("ID='" + (Convert.ToString(param.detail[i].erpdetailId) ?? "").Replace("'", "''") + "'");
                // Callback lines with no matching product row are skipped without an error;
                // product rows the callback never names are not sent.
                if (tr.Length == 0)
                {
                    continue;
                }

                DataRow tr_pro = tr[0];
                FxERPS3WGYSDProduct product = new FxERPS3WGYSDProduct();
                // Indexed by callback position, so a skipped callback line leaves a gap in
                // __RowIndex.
                product.__RowIndex = i + 1;
                product.BillType = tr_pro["BillType"].ToInt32IfNull(0);
                product.BillNumberId = tr_pro["BillNumberId"].ToString();
                product.ID = tr_pro["ID"].ToString();
                product.PID = tr_pro["PID"].ToString();
                product.SID = tr_pro["SID"].ToInt32IfNull(0);
                product.WFullName = tr_pro["WFullName"].ToString();
                product.WID = tr_pro["WID"].ToString();
                product.KID = tr_pro["KID"].ToString();
                product.KFullName = tr_pro["KFullName"].ToString();
                product.CargoID = tr_pro["CargoID"].ToString();
                product.CargoFullName = tr_pro["CargoFullName"].ToString();
                product.ItemID = tr_pro["ItemID"].ToString();
                product.Itemname = tr_pro["Itemname"].ToString();
                // The quantity comes from the callback, not the ERP row, while TaskQty and
                // ReachQty keep their ERP values.
                product.Qty = (param.detail[i].qty).ToDecimalIfNull();
                product.TaskQty = tr_pro["TaskQty"].ToDecimalIfNull();
                product.ReachQty = tr_pro["ReachQty"].ToDecimalIfNull();
                product.UID = tr_pro["UID"].ToInt32IfNull(0);
                product.Price = tr_pro["Price"].ToDecimalIfNull();
                // The line total is recomputed from the ERP price and the callback quantity: Price
                // 3.5 with Qty 4 gives Total 14.
                product.Total = product.Price * product.Qty;
                product.Remarks = tr_pro["Remarks"].ToString();
                product.TaskBillNumberID = tr_pro["TaskBillNumberID"].ToString();
                product.TaskBillCode = tr_pro["TaskBillCode"].ToString();
                product.TaskBillType = tr_pro["TaskBillType"].ToString();
                product.TaskBillID = tr_pro["TaskBillID"].ToString();
                product.IsBaseUnitID = tr_pro["IsBaseUnitID"].ToString();
                product.FloatUID = tr_pro["FloatUID"].ToInt32IfNull(0);
                product.FloatUnitRate = tr_pro["FloatUnitRate"].ToDecimalIfNull();
                product.FloatUnitMsg = tr_pro["FloatUnitMsg"].ToString();
                // FloatQty is derived from the callback quantity, with a zero rate giving 0
                // instead of a division: Qty 10 at rate 2.5 gives 4, and at rate 0 gives 0.
                product.FloatQty = product.FloatUnitRate == 0 ? 0 : (product.Qty / product.FloatUnitRate);
                product.RelativeProductRowID = tr_pro["RelativeProductRowID"].ToString();
                product.CostingMethod = tr_pro["CostingMethod"].ToInt32IfNull(0);
                product.UserCode = tr_pro["UserCode"].ToString();
                product.FullName = tr_pro["FullName"].ToString();
                // Batch number and production and validity dates come from the callback line.
                product.GoodsNumber = param.detail[i].batchNumber;
                product.ProduceDate = param.detail[i].manufactureDate;
                product.ValidDate = param.detail[i].validityDate;
                product.FinishType = tr_pro["FinishType"].ToString();
                product.ActualTime = tr_pro["ActualTime"].ToString();
                product.SelfMadeType = tr_pro["SelfMadeType"].ToInt32IfNull(0);
                product.Serial = tr_pro["Serial"].ToString();
                product.IfSerial = tr_pro["IfSerial"].ToInt32IfNull(0);
                product.SerialLength = tr_pro["SerialLength"].ToInt32IfNull(0);
                product.Remarks1 = tr_pro["Remarks1"].ToString();
                product.Remarks2 = tr_pro["Remarks2"].ToString();
                product.OtherFee = tr_pro["OtherFee"].ToDecimalIfNull();
                product.ProcedureType = tr_pro["ProcedureType"].ToString();
                product.ProductType = tr_pro["ProductType"].ToString();
                product.ShareRate = tr_pro["ShareRate"].ToDecimalIfNull();
                fxs3OrderIndex.Products.Add(product);
            }

            // Every detail row is copied unchanged, with 1-based indexes in table order; the
            // callback does not select or adjust these lines.
            for (int i = 0; i < billDetailTb.Rows.Count; i++)
            {
                DataRow tr_pro = billDetailTb.Rows[i];
                FxERPS3WGYSDDetail detail = new FxERPS3WGYSDDetail();
                detail.__RowIndex = i + 1;
                detail.BillNumberId = tr_pro["BillNumberId"].ToString();
                detail.BillType = tr_pro["BillType"].ToInt32IfNull(0);
                detail.ID = tr_pro["ID"].ToString();
                detail.SID = tr_pro["SID"].ToInt32IfNull(0);
                detail.WID = tr_pro["WID"].ToString();
                detail.PID = tr_pro["PID"].ToString();
                detail.ItemID = tr_pro["ItemID"].ToInt32IfNull(0);
                detail.Qty = tr_pro["Qty"].ToDecimalIfNull();
                detail.MQty = tr_pro["MQty"].ToDecimalIfNull();
                detail.MUnitRate = tr_pro["MUnitRate"].ToDecimalIfNull();
                detail.MUnitMsg = tr_pro["MUnitMsg"].ToString();
                detail.MUID = tr_pro["MUID"].ToInt32IfNull(0);
                detail.UID = tr_pro["UID"].ToInt32IfNull(0);
                detail.Remarks = tr_pro["Remarks"].ToString();
                detail.IsBaseUnitID = tr_pro["IsBaseUnitID"].ToInt32IfNull(0);
                detail.FloatUID = tr_pro["FloatUID"].ToString();
                detail.FloatUnitRate = tr_pro["FloatUnitRate"].ToString();
                detail.FloatQty = tr_pro["FloatQty"].ToString();
                detail.FloatUnitMsg = tr_pro["FloatUnitMsg"].ToString();
                detail.RelativeProductRowID = tr_pro["RelativeProductRowID"].ToString();
                detail.CostingMethod = tr_pro["CostingMethod"].ToInt32IfNull(0);
                detail.UserCode = tr_pro["UserCode"].ToString();
                detail.FullName = tr_pro["FullName"].ToString();
                detail.TaskBillNumberID = tr_pro["TaskBillNumberID"].ToString();
                detail.TaskBillCode = tr_pro["TaskBillCode"].ToString();
                detail.TaskBillType = tr_pro["TaskBillType"].ToString();
                detail.TaskBillID = tr_pro["TaskBillID"].ToString();
                detail.CostPrice = tr_pro["CostPrice"].ToDecimalIfNull();
                detail.CostTotal = tr_pro["CostTotal"].ToDecimalIfNull();
                detail.GoodsNumber = tr_pro["GoodsNumber"].ToString();
                detail.ProduceDate = tr_pro["ProduceDate"].ToString();
                detail.ValidDate = tr_pro["ValidDate"].ToString();
                detail.Serial = tr_pro["Serial"].ToString();
                detail.IfSerial = tr_pro["IfSerial"].ToInt32IfNull(0);
                detail.SerialLength = tr_pro["SerialLength"].ToInt32IfNull(0);
                detail.Remarks1 = tr_pro["Remarks1"].ToString();
                detail.Remarks2 = tr_pro["Remarks2"].ToString();
                detail.ProcedureID = tr_pro["ProcedureID"].ToString();
                detail.ProcedureUsercode = tr_pro["ProcedureUsercode"].ToString();
                detail.ProcedureFullname = tr_pro["ProcedureFullname"].ToString();
                // Details carry no Draft value here, which is why WGRKDCallBack clears only the
                // header flag on approval.
                fxs3OrderIndex.Details.Add(detail);
            }
            // Header totals stay as read from the ERP header, unlike the other two builders, which
            // sum their details.
            return fxs3OrderIndex;
        }


        /// <summary>
        /// Finds a product's unit by product id and unit full name. It joins the product, its
        /// assist-unit links and the unit table, and adds the product's base unit id and name
        /// through two subqueries on BaseUnitId. Because of the inner joins, a unit name the
        /// product has no assist link for returns an empty table, which makes the callers drop the
        /// line. Quotes in both values are doubled, and nulls become empty literals; several
        /// matching rows are possible, and the callers use only the first.
        /// </summary>
        public DataTable GetPtypeUnitInfo(IDataBase db, string pId, string unit)
        {
            string sql = @"select a.PID,a.UserCode,pu.UId,pu.FullName,pua.IsBaseUnit,pua.UnitRate,
                                                (select UId from Bas_PType_Unit where UId = a.BaseUnitId) BaseUId,(select FullName from Bas_PType_Unit where UId = a.BaseUnitId) BaseUnit 
                                                from Bas_PType a inner join Bas_PType_Unit_Assist pua on a.PID = pua.PID 
                                                inner join Bas_PType_Unit pu on pua.UId = pu.UId 
                                                where a.PID = '" + (pId ?? "").Replace("'", "''") + "' and pu.FullName = '" + (unit ?? "").Replace("'", "''") + "'";
            // The query is run as a single statement through the shared IDataBase, and the
            // resulting table is returned without further checks.
            return db.GetDataTable(sql);
        }
    }
}
