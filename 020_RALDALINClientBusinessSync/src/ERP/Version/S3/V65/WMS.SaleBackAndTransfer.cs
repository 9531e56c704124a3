/*
 * Turns WMS callback data into ERP S3 bill models and submits transfer bills. AddSaleBackBill
 * builds a sale-back bill: header fields come from the first row of the stored bill, and there is
 * one detail per callback line. Each callback line is matched to a stored ERP detail row, or a new
 * row is built through GetAddRow, then priced by IxsaVanS3PriceHelper and added to the header
 * totals. TransferOrderCallBack finds a stock bill by its ERP number and returns at once if the
 * bill is no longer a draft. Otherwise it either writes configured custom quantity fields, when
 * GetCustomFieldDetailsTable returns field pairs, or rebuilds the bill with AddMoveBill and posts
 * it through ToS3APIMoveBill. Failures are recorded on raldalinUpOrder as FailSync before a
 * WMSException is thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SqlTypes;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.SDK.FxS3.ModelParam;
using RALDALIN.SDK.FxS3.ModelResult;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.SDK.FxS3;
using RALDALIN.SDK;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.Enum;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V65
{
    public partial class WMS : IWMS
    {
        #region 新增返回
        /// <summary>
        /// Header values are read only from dtIndex.Rows[0], so an empty dtIndex throws. The
        /// callback lines in param.detail decide which details appear, so ERP detail rows with no
        /// matching callback line are left out. The result is only a model and nothing is posted to
        /// the ERP here, but GetAddRow may query the database.
        /// </summary>
        public FxERPS3SaleBackIndex AddSaleBackBill(IDataBase db, int shopID, DataTable dtIndex, DataTable dtDetail, ParamCallBack param) 
        {
            // The foreach below walks this list directly, so param.detail must not be null.
            var retDetails = param.detail;

            var billIndex = new FxERPS3SaleBackIndex();
            billIndex.BillNumberId = dtIndex.Rows[0]["BillNumberId"].ToInt32IfNull();
            billIndex.BillCode = dtIndex.Rows[0]["BillCode"].ToString();
            billIndex.EID = dtIndex.Rows[0]["EID"].ToInt32IfNull();
            billIndex.EFullName = dtIndex.Rows[0]["EFullName"].ToString();
            billIndex.IsIni = dtIndex.Rows[0]["IsIni"].ToBoolean();
            billIndex.BillType = dtIndex.Rows[0]["BillType"].ToInt32IfNull();
            billIndex.SID = dtIndex.Rows[0]["SID"].ToInt32IfNull();
            billIndex.SFullName = dtIndex.Rows[0]["SFullName"].ToString();
            // The inbound warehouse comes from the resolved ERP configuration, not the stored bill
            // row, so param.raldalinConfigErp must be filled before this method runs.
            billIndex.KInID = param.raldalinConfigErp.KtypeInfo.Krec.ToInt32IfNull();
            billIndex.KInFullName = param.raldalinConfigErp.KtypeInfo.KFullName;
            // The chosen date is written back into dtIndex before it is copied, so the table and
            // the model hold the same date afterwards.
            dtIndex.Rows[0]["BillDate"] = GetBillDate(param.RaldalinConfig.ExtInfo, param.billDate, dtIndex.Rows[0]["BillDate"].ToString());
            billIndex.BillDate = dtIndex.Rows[0]["BillDate"].ToString();
            billIndex.Maker = dtIndex.Rows[0]["Maker"].ToInt32IfNull();
            billIndex.MakerName = dtIndex.Rows[0]["MakerName"].ToString();
            billIndex.DID = dtIndex.Rows[0]["DID"].ToInt32IfNull();
            billIndex.DFullName = dtIndex.Rows[0]["DFullName"].ToString();
            // The remark is strBackRemark followed by the callback remark. The dictionary's
            // "Comment" entry goes to Explain and its "Summary" entry goes to Comment, a crossed
            // mapping that must be kept if either field is changed.
            var summaryOrComment = GetSummaryOrComment(param.RaldalinConfig.SummaryOrComment, strBackRemark + param.remark, dtIndex.Rows[0]["Comment"].ToString(), dtIndex.Rows[0]["Explain"].ToString());
            billIndex.Explain = summaryOrComment["Comment"];
            billIndex.Comment = summaryOrComment["Summary"];
            billIndex.CheckIndex = dtIndex.Rows[0]["CheckIndex"].ToInt32IfNull();
            billIndex.Draft = dtIndex.Rows[0]["Draft"].ToBoolean();
            billIndex.BID = dtIndex.Rows[0]["BID"].ToInt32IfNull();
            billIndex.BFullName = dtIndex.Rows[0]["BFullName"].ToString();
            billIndex.DealBID = dtIndex.Rows[0]["DealBID"].ToInt32IfNull();
            billIndex.DealBName = dtIndex.Rows[0]["DealBName"].ToString();
            billIndex.AID = dtIndex.Rows[0]["AID"].ToInt32IfNull();
            billIndex.CID = dtIndex.Rows[0]["CID"].ToInt32IfNull();
            billIndex.CFullName = dtIndex.Rows[0]["CFullName"].ToString();
            billIndex.TotalInMoney = dtIndex.Rows[0]["TotalInMoney"].ToDecimalIfNull();
            billIndex.NTotalInMoney = dtIndex.Rows[0]["NTotalInMoney"].ToDecimalIfNull();
            billIndex.IniCompleteTotal = dtIndex.Rows[0]["IniCompleteTotal"].ToString();
            billIndex.IniNCompleteTotal = dtIndex.Rows[0]["IniNCompleteTotal"].ToString();
            // These money and quantity totals start at zero and are summed from the rebuilt
            // details in the loop, so the stored header values for them are not used.
            billIndex.TotalMoney = decimal.Zero;
            billIndex.NTotalMoney = decimal.Zero;
            billIndex.PreferenceMoney = dtIndex.Rows[0]["PreferenceMoney"].ToDecimalIfNull();
            billIndex.NPreferenceMoney = dtIndex.Rows[0]["NPreferenceMoney"].ToDecimalIfNull();
            billIndex.TotalQty = decimal.Zero;
            billIndex.DiscountMoney = decimal.Zero;
            billIndex.NDiscountMoney = decimal.Zero;
            billIndex.TaxMoney = decimal.Zero;
            billIndex.NTaxMoney = decimal.Zero;
            billIndex.Tax = dtIndex.Rows[0]["Tax"].ToInt32IfNull();
            billIndex.Discount = dtIndex.Rows[0]["Discount"].ToDecimalIfNull();
            billIndex.Rate = 1;
            billIndex.IfMulAccount = dtIndex.Rows[0]["IfMulAccount"].ToBoolean();
            billIndex.MultAType = new List<MultATypeItem>();
            billIndex.IsStockAlarmCheckPass = false;
            billIndex.VipId = dtIndex.Rows[0]["VipId"].ToInt32IfNull();
            billIndex.ServiceDiscountMoney = dtIndex.Rows[0]["ServiceDiscountMoney"].ToString();
            billIndex.NServiceDiscountMoney = dtIndex.Rows[0]["NServiceDiscountMoney"].ToString();
            billIndex.CostSale = dtIndex.Rows[0]["CostSale"].ToBoolean();
            billIndex.AlertDay = dtIndex.Rows[0]["AlertDay"].ToInt32IfNull();
            billIndex.PrePriceNum = dtIndex.Rows[0]["PrePriceNum"].ToInt32IfNull();
            billIndex.SkipCostPrice = false;
            billIndex.Details = new List<FxERPS3SaleBackDetailsItem>();


            // Distinct product ids, so that one query can fetch the unit rows for every product
            // already on the bill.
            var productList = new List<string>();
            foreach (DataRow dr in dtDetail.Select())
            {
                if (!productList.Contains(dr["PID"].ToString()))
                {
                    productList.Add(dr["PID"].ToString());
                }
            }
            var productService = SyncFactory.GetProduct(shopID.ToString());
            var supportUnitList = productService.GetProductUnitByPtypeId(db, productList.ToJoinSqlString());
            // With no unit rows, the method aborts with code -2 before any callback line is
            // processed.
            if (supportUnitList == null || supportUnitList.Rows.Count == 0)
            {
                throw new WMSException(-2, "未找到商品的单位信息");
            }

            // 子表为空取配置的子表默认单日期
            var ifSetDate = IsSetDate(param.RaldalinConfig.ExtInfo);

            // i numbers the details from 0 in callback order for __RowIndex. idlist records the
            // ERP detail Ids already taken, so that a reused row can be detected.
            int i = 0;
            List<string> idlist=new List<string>();
            foreach (var item in retDetails)
            {
                // The first match needs both the ERP detail id and the SKU code. erpdetailId goes
                // into the filter unquoted, so it is compared as a number against Id, while the
                // SKU is escaped as a string literal.
                var row = dtDetail.Select("Id=" + item.erpdetailId + " and UserCode='" + EscapeFilterLiteral(item.skuNo) + "'").FirstOrDefault();
                if (row == null)
                {
                    // The fallback takes the first row with the same UserCode. Two callback lines
                    // with the same SKU can therefore land on the same ERP row; the Id check below
                    // handles that case.
                    row = dtDetail.Select("UserCode='" + EscapeFilterLiteral(item.skuNo) + "'").FirstOrDefault();

                }

                // 单位信息取不到时查找单位信息
                DataRow unit;
                // No ERP row exists for this SKU, so a detached row is built from the product
                // mapping and the header is flagged as having a newly added product.
                if (row == null)
                {
                    GetAddRow(db, shopID, dtDetail, param, productService, supportUnitList, item, out row, out unit);
                    billIndex.productIsUpdate = true;
                    billIndex.productUpdateMessage = "有新增商品。";
                }
                else // 直接从配置中找商品对应单位
                {
                    // GetUnit is given only the current callback line, so the unit is chosen for
                    // this line alone.
                    unit = GetUnit(row["PID"].ToString(), supportUnitList, new List<ParamCallBackDetail>() { item }) ;  
                }


                // When a row is matched a second time, its Id is set to 0, so only the first
                // detail keeps the ERP id. For example, two lines matched to row 57 give details
                // with ID 57 and 0. Rows from GetAddRow all start at -1, so the first added line
                // keeps -1 and later added lines get 0.
                if (idlist.Contains(row["Id"].ToString()))
                {
                    row["Id"] = 0;
                }
                else
                {
                    idlist.Add(row["Id"].ToString());
                }
                
                // A helper is created for each line. GetBuyBillPrice works out quantities, unit
                // and tax prices, discounts and totals from the callback line, the ERP row and the
                // unit row, and every amount field below is copied from its result.
                var priceHelper = new IxsaVanS3PriceHelper(db, shopID);
                var model = priceHelper.GetBuyBillPrice(item, row, unit);

                var detail = new FxERPS3SaleBackDetailsItem();
                detail.__RowIndex = i;
                i++;
                detail.BillNumberID = billIndex.BillNumberId;
                detail.ID = row["Id"].ToInt32IfNull();
                // The detail warehouse also comes from the configuration, whatever KID the matched
                // row holds.
                detail.KID = param.raldalinConfigErp.KtypeInfo.Krec.ToInt32IfNull();
                detail.KFullName = param.raldalinConfigErp.KtypeInfo.KFullName;
                detail.CargoID = row["CargoID"].ToInt32IfNull();
                detail.CargofullName = row["CargoFullName"].ToString();
                detail.PID = row["PID"].ToInt32IfNull();
                detail.CostingMethod = 0;
                //详细-编号
                detail.UserCode = row["UserCode"].ToString();
                //详细-名称
                detail.FullName = row["FullName"].ToString();
                detail.IsService = row["IsService"].ToBoolean();
                detail.Qty = model.Qty;
                detail.MQty = model.MQty;
                detail.Tax = model.Tax;
                detail.Discount = model.Discount;
                detail.DiscountTotal = model.DiscountTotal;
                detail.NDiscountTotal = model.NDiscountTotal;
                detail.TaxTotal = model.TaxTotal;
                detail.NTaxTotal = model.NTaxTotal;
                detail.Total = model.Total;
                detail.NTotal = model.NTotal;
                detail.TaxMoney = model.TaxMoney;
                detail.NTaxMoney = model.NTaxMoney;
                detail.Price = model.Price;
                detail.NPrice = model.NPrice;
                detail.MPrice = model.MPrice;
                detail.NMPrice = model.NMPrice;
                detail.DiscountPrice = model.DiscountPrice;
                detail.MDiscountPrice = model.MDiscountPrice;
                detail.NDiscountPrice = model.NDiscountPrice;
                detail.NMDiscountPrice = model.NMDiscountPrice;
                detail.TaxPrice = model.TaxPrice;
                detail.MTaxPrice = model.MTaxPrice;
                detail.NTaxPrice = model.NTaxPrice;
                detail.NMTaxPrice = model.NMTaxPrice;
                detail.MUID = model.MUID.ToInt32IfNull();
                detail.MUnitRate = model.MUnitRate;
                detail.MUnitMsg = row["MUnitMsg"].ToString();
                detail.ItemID = row["ItemId"].ToInt32IfNull();
                // Batch-tracked products take their batch number and dates from the callback line.
                // Other products get an empty batch, and get the callback dates only when
                // ifSetDate is true.
                if (row["IfUseGoodsNum"].ToBoolean())
                {
                    detail.GoodsNumber = item.batchNumber;
                    detail.ProduceDate = item.manufactureDate;
                    detail.ValidDate = item.validityDate;
                }
                else
                {
                    detail.GoodsNumber = "";
                    detail.ProduceDate = ifSetDate ? item.manufactureDate : "";
                    detail.ValidDate = ifSetDate ? item.validityDate : "";
                }
                detail.Remarks = row["Remarks"].ToString();
                detail.UID = row["UID"].ToInt32IfNull();
                detail.FloatUID = row["FloatUID"].ToInt32IfNull();
                detail.FloatUnitMsg = row["FloatUnitMsg"].ToString();
                detail.FloatUnit = row["FloatUnit"].ToString();
                // FloatQty is taken from the price model, not from the FloatQty value GetAddRow
                // may have put on the row.
                detail.FloatQty = model.nQty;
                detail.FloatUnitRate = row["FloatUnitRate"].ToInt32IfNull();
                detail.IsInputCostPrice = row["IsInputCostPrice"].ToBoolean();
                detail.InputCostPrice = row["InputCostPrice"].ToDecimalIfNull().ToString();
                detail.GoodsCostPrice = row["GoodsCostPrice"].ToInt32IfNull();
                // The gift flag comes from the callback goods status, not from the stored row.
                detail.IsGift = GoodsIsGift(item.goodsStatus);
                detail.PriceSource = row["PriceSource"].ToString();
                // Promotion and price-rule links are reset, so the rebuilt line carries no
                // promotion or price-rule reference.
                detail.PromotionIDs = "";
                detail.IfPromotion = false;
                detail.ReferCostPrice = row["ReferCostPrice"].ToInt32IfNull();
                detail.PriceRuleID = 0;
                detail.PriceDetailID = "0";
                detail.CostPriceSource = row["CostPriceSource"].ToString();
                detail.OldBillID = row["OldBillID"].ToInt32IfNull();
                detail.OldBillNumberID = row["OldBillNumberID"].ToInt32IfNull();
                detail.OldBillType = row["OldBillType"].ToInt32IfNull();
                detail.PriceStyle = row["PriceStyle"].ToString();


                billIndex.Details.Add(detail);

                // Header totals add up line values as each detail is added. For example, lines
                // with TaxTotal 100 and 50 give TotalMoney 150, and lines with Qty 2 and 3 give
                // TotalQty 5.
                billIndex.TotalMoney += detail.TaxTotal;
                billIndex.NTotalMoney += detail.NTaxTotal;
                billIndex.DiscountMoney += detail.DiscountTotal;
                billIndex.NDiscountMoney += detail.NDiscountTotal;
                billIndex.TaxMoney += detail.TaxMoney;
                billIndex.NTaxMoney += detail.NTaxMoney;
                billIndex.TotalQty += detail.Qty;
            }

            return billIndex;
        }

        /// <summary>
        /// 新增行
        /// </summary>
        private void GetAddRow(IDataBase db, int shopID, DataTable dtDetail, ParamCallBack param, IProduct product, DataTable unitTable, ParamCallBackDetail item, out DataRow row, out DataRow unitRow)
        {
            var erpProductRelation = product.GetErpProductByEcNo(db, shopID, new List<string>() { item.skuNo });
            var myskuNo = erpProductRelation?.FirstOrDefault();
            // The SKU has no ERP product mapping, so the line cannot be built and the call aborts
            // with code -2.
            if (myskuNo == null)
            {
                throw new WMSException(-2, "ERP中未找到商品编号[" + item.skuNo + "]的信息");
            }
                

            row = dtDetail.NewRow();
            // -1 marks the row as new; AddSaleBackBill copies this into the detail ID.
            row["Id"] = -1;
            row["Pid"] = myskuNo.ErpProductID;
            row["KID"] = param.raldalinConfigErp.KtypeInfo.Krec;
            row["KFullName"] = param.raldalinConfigErp.KtypeInfo.KFullName;
            row["CargoID"] = param.raldalinConfigErp.KtypeInfo.CargoId.ToInt32IfNull();
            row["CargoFullName"] = "";
            row["UserCode"] = myskuNo.ErpProductNo;
            row["FullName"] = myskuNo.ErpProductName;
            if (row.Table.Columns.Contains("IsService"))
            {
                row["IsService"] = myskuNo.IsService.ToBoolean();
            }
            row["UID"] = myskuNo.unitId.ToInt32IfNull();
            // Units are fetched again for this one product, keyed by its ERPType, because the
            // product was not on the stored bill.
            var supportUnitList = product.GetProductUnitByPtypeId(db, new List<string>() { myskuNo.ERPType }.ToJoinSqlString());
            // The unit row with RateType 1 is taken as the float (auxiliary) unit of this product.
            var floatUnit = supportUnitList.Select("ptypeid = '" + myskuNo.ERPType + "' and  RateType=1").FirstOrDefault();
            if (floatUnit != null)
            {
                row["FloatUnitRate"] = floatUnit["UnitRate"].ToDecimalIfNull();
                // The quantity is divided only when the rate is positive. For example, qty 12 with
                // rate 6 gives FloatQty 2; a rate of 0 leaves the float fields unset.
                if (row["FloatUnitRate"].ToDecimalIfNull() > 0)
                {
                    row["FloatQty"] = (item.qty.ToDecimalIfNull()) / (row["FloatUnitRate"].ToDecimalIfNull());
                    row["FloatUID"] = floatUnit["UnitsId"].ToInt32IfNull();
                    row["FloatUnit"] = floatUnit["UnitName"].ToString();
                }
            }

            if (row.Table.Columns.Contains("PriceStyle"))
            {
                row["PriceStyle"] = 0;
            }
            row["Remarks"] = "新增商品";
            if (row.Table.Columns.Contains("Discount"))
            {
                row["Discount"] = 1;
            }
            row["BillNumberId"] = "-1";

            // Optional columns are set only when the stored bill's detail table has them, so the
            // same code works across detail tables with different columns.
            if (row.Table.Columns.Contains("PriceSource"))
            {
                row["PriceSource"] ="手工输入";
            }
            if (row.Table.Columns.Contains("OrderBillNumberID"))
            {
                row["OrderBillNumberID"] = -1;
            }
            if (row.Table.Columns.Contains("OrderBillID"))
            {
                row["OrderBillID"] = -1;
            }
            if (row.Table.Columns.Contains("OrderBillType"))
            {
                row["OrderBillType"] = -1;
            }
            if (row.Table.Columns.Contains("IsInputCostPrice"))
            {
                row["IsInputCostPrice"] = false;
            }
            if (row.Table.Columns.Contains("CostingMethod"))
            {
                row["CostingMethod"] = myskuNo.CostMode;
            }
            if (row.Table.Columns.Contains("SerialLength"))
            {
                row["SerialLength"] = 0;
            }
            row["SID"] = param.raldalinConfigErp.KtypeInfo.SId;

            // The unit row is chosen from the product-specific list fetched above, using the same
            // GetUnit rule as matched rows.
            unitRow = GetUnit(myskuNo.ERPType, supportUnitList, new List<ParamCallBackDetail>() { item });
        }
        #endregion

        /// <summary>
        /// Returns param.ERPBillNo on success and on the non-draft early exit. On any failure it
        /// sets FailSync and a message on raldalinUpOrder, then throws a WMSException.
        /// </summary>
        public override string TransferOrderCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param, int orderType)
        {
            try
            {
                var erpOrderNo = param.ERPBillNo; //单据编号
                var billtype = ""; //单据类型
                // The bill number is trimmed and its single quotes are doubled before it is put
                // into the SQL text. Only the first matching row's BillType and BillNumberId are
                // used.
                var indexData = db.GetDataTable("select billcode,BillNumberId,BillType from Bill_StockIndex where BillCode = '" + param.ERPBillNo.Trim().Replace("'", "''") + "'  ");
                if (indexData == null || indexData.Rows.Count == 0)
                {
                    throw new WMSException(-1, "ERP单据编号不正确!");
                }
                billtype = indexData.Rows[0]["BillType"].ToString();
                // Table 0 of the set is the bill header and table 1 holds its details.
                var dataSet = GetBillDataSet(db, param, billtype);
                var dtIndex = dataSet.Tables[0];
                // A bill that is no longer a draft is returned unchanged, and raldalinUpOrder is
                // not updated on this path.
                if (dtIndex.Rows[0]["draft"].ToString() == "False")
                {
                    return param.ERPBillNo;
                }
                var dtDetail = dataSet.Tables[1];

                if (dtDetail == null || dtDetail.Rows.Count == 0)
                {
                    throw new WMSException(-1, "ERP单据明细不存在!");
                }

                // Distinct product ids for a single unit query, the same step as in
                // AddSaleBackBill.
                var productList = new List<string>();
                foreach (DataRow dr in dtDetail.Select())
                {
                    if (!productList.Contains(dr["PID"].ToString()))
                    {
                        productList.Add(dr["PID"].ToString());
                    }
                }

                var product = SyncFactory.GetProduct(shopID.ToString());
                var supportUnitList = product.GetProductUnitByPtypeId(db, productList.ToJoinSqlString());
                if (supportUnitList == null || supportUnitList.Rows.Count == 0)
                {
                    throw new WMSException(-2, "未找到商品的单位信息");

                }

                #region  更新自定义字段
                var pairs = new Dictionary<string, string>();
                var customFieldDetails = GetCustomFieldDetailsTable(db, param, indexData.Rows[0]["BillNumberId"].ToInt32IfNull(), billtype, out pairs);
                // When custom quantity fields are configured, only those fields are written and
                // the method returns. The bill is then neither rebuilt nor posted, and the message
                // is cleared.
                if (pairs != null && pairs.Count > 0)
                {
                    UpdateCustomFieldDetails(db, shopID, param, orderType, billtype, pairs, customFieldDetails, dtDetail, supportUnitList);
                    raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                    raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
                    raldalinUpOrder.Message = "";
                    return param.ERPBillNo;
                }
                #endregion

                // The ERP configuration is resolved from the bill's inbound warehouse (KInID) and
                // the storage number. It is stored on param because AddMoveBill reads
                // param.raldalinConfigErp.
                var queryParam = new ParamConfig();
                queryParam.shopId = shopID;
                queryParam.storageNo = param.storageNo;
                queryParam.erpBillKtypeId = dtIndex.Rows[0]["KInID"].ToString();
                var raldalinConfigErp = new WMS().GetErpConfig(db, queryParam, param.RaldalinConfig);
                param.raldalinConfigErp = raldalinConfigErp;

                var billIndex = AddMoveBill(db, shopID, dtIndex, dtDetail, param, orderType, supportUnitList);


                // The bill is posted as final only when both checks pass; otherwise it stays a
                // draft.
                var isback = IsBackToPass(db, param.isDraft, shopID, billtype.ToInt32IfNull(), orderType);
                // 是否审核终止
                var ifPass = CheckTransferOrderToPass(db, shopID, param.ERPBillNo, billtype, orderType);

                // Draft is cleared on the header and on every detail, so no line is left as a
                // draft inside a final bill.
                if (isback & ifPass)
                {
                    billIndex.Draft = false;
                    for (int i = 0; i < billIndex.Details.Count; i++)
                    {
                        billIndex.Details[i].Draft = false;
                    }
                }

                var odr = ToS3APIMoveBill(db, raldalinUpOrder.ShopId, billIndex, isback & ifPass, billtype);

                // An API error list makes the call fail with the first error's message. A result
                // with BillNumberid 0 is also treated as failure, using the result message.
                if (odr.Errors != null && odr.Errors.Count > 0)
                {
                    raldalinUpOrder.Message = odr.Errors[0].ErrorMessage;
                    raldalinUpOrder.IsSync = (int)EnumUpOrderStatus.FailSync;
                    throw new WMSException(odr.Code, "单据回调失败。" + odr.Errors[0].ErrorMessage);
                }
                if (odr.Result.BillNumberid == 0)
                {
                    raldalinUpOrder.Message = odr.Result.Message;
                    raldalinUpOrder.IsSync = (int)EnumUpOrderStatus.FailSync;
                    throw new WMSException(odr.Code, "单据回调失败。" + odr.Result.Message);
                }
                raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
                raldalinUpOrder.Message = odr.Result.Message;

                return param.ERPBillNo;
            }
            catch (WMSException ex)
            {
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
        /// <summary>
        /// Returns an empty table and empty pairs unless more than one upload config matches
        /// billtype. Entries with OrderType 1 supply the in-quantity custom field, and entries with
        /// OrderType 2 supply the out-quantity field. Pairs map QyFieldType names to custom field
        /// names.
        /// </summary>
        public virtual DataTable GetCustomFieldDetailsTable(IDataBase db, ParamCallBack param, int billIndex, string billtype, out Dictionary<string, string> cfdPairs)
        {
            var table = new DataTable();
            cfdPairs = new Dictionary<string, string>();
            var billConfig = param.RaldalinConfig.UpOrderBillConfig.Where(p => p.OrderCode == billtype).ToList();
            if (billConfig != null && billConfig.Count > 1)
            {
                var inOrder = billConfig.Where(p => p.OrderType == 1).FirstOrDefault().Condition?.ParseFormJson<UpOrderSetup>();
                if (inOrder != null && !inOrder.InQtyCustomField.IsNullOrEmpty())
                {
                    cfdPairs.Add(QyFieldType.InQty.ToString(), inOrder.InQtyCustomField);
                }
                var outOrder = billConfig.Where(p => p.OrderType == 2).FirstOrDefault().Condition?.ParseFormJson<UpOrderSetup>();
                if (outOrder != null && !outOrder.OutQtyCustomField.IsNullOrEmpty())
                {
                    cfdPairs.Add(QyFieldType.OutQty.ToString(), outOrder.OutQtyCustomField);
                }


                if (cfdPairs != null && cfdPairs.Count > 0)
                {
                    var tablename = "";
                    // Only the two transfer bill type constants choose a user-defined table; any
                    // other type leaves tablename empty.
                    switch (billtype)
                    {
                        case TransferOrderBilltype:
                            tablename = "Bill_MoveBill_UserDefine";
                            break;
                        case TransferOrderBilltype2:
                            tablename = "Bill_MovebjBill_UserDefine";
                            break;
                    }

                    // billIndex is the bill number id, and billtype goes into the SQL unquoted, so
                    // it is compared as a number.
                    var sql = $"select * from {tablename} where BillNumberId={billIndex} and BillType={billtype}";
                    table = db.GetDataTable(sql);
                    // The table name is set on the result so that the caller knows which
                    // user-defined table the rows came from.
                    table.TableName = tablename;
                }
            }

            return table;
        }
    }
}
