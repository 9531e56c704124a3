/*
 * Writes a warehouse system's callback results back into draft ERP bills for sales, purchases and
 * transfers, on top of the V992 WMS base class. Each callback finds the bill header by its ERP
 * bill code and rejects bills that are already posted. It then rebuilds or updates the detail rows
 * from the callback lines, updates the header totals and remarks, and commits inside one database
 * transaction. Posting is decided in a separate step after the commit. Any failure in that step is
 * reported as a StopCallBack error that still says the bill was saved. AddBuyDetialParam builds
 * purchase detail rows into a table-valued parameter for a stored procedure, and
 * CheckCustomBillDetailsQty gates transfer posting on quantities held in custom detail fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIParam;
using System.Data.Common;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using System.Collections.Immutable;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    /// <summary>
    /// 8.0.9.9.3
    /// </summary>
    public partial class WMS : global::RALDALIN.Client.Business.Sync.ERP.Version.A8.V992.WMS
    {
        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            // Doubles every single quote so the value can sit inside a '...' SQL literal, e.g.
            // O'Neil becomes O''Neil; null is returned as null.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 转义DataTable筛选表达式字符串中的单引号
        /// </summary>
        private static string EscapeFilterText(string value)
        {
            // DataTable.Select filter strings also write a quote inside a quoted literal as two
            // quotes, so the same doubling applies here; null stays null and is formatted as an
            // empty string by the callers.
            return value == null ? null : value.Replace("'", "''");
        }

        //22-08-25   业务文档插入语句+CargoId
        public virtual string AddBuyDetialParam(IDataBase db, int billIndex, DataSet dsOrder, ParamCallBack param, int shopId, out bool isCheckBatch)
        {
            // dsOrder must hold at least two tables: table 0 is the bill header, whose first row
            // supplies BillDate and Stypeid, and table 1 is the order's detail rows with product
            // code, unit name and warehouse code columns.
            DataTable dtBuyBillBackParam = dsOrder.Tables[1];
            DataTable dtBillIndex = dsOrder.Tables[0];
            // Starts true and is set false only when a callback line matches no order row and is
            // added as a new detail line.
            isCheckBatch = true;
            // An empty order detail is reported through the returned message rather than an
            // exception; an empty return string means the rows were inserted.
            if (dtBuyBillBackParam == null || dtBuyBillBackParam.Rows.Count < 1)
            {
                return "采购订单无明细信息！";
            }
            try
            {
                // Collects distinct product ids in first-seen order for the unit lookup below.
                List<string> ptypeIds = new List<string>();
                foreach (DataRow dr in dtBuyBillBackParam.Rows)
                {
                    if (!ptypeIds.Contains(dr["ptypeid"].ToString()))
                        ptypeIds.Add(dr["ptypeid"].ToString());
                }
                DataTable dtProUnit = new DataTable();
                //分批次，防止因参数量过大而导致IN报错
                if (ptypeIds.Count > 30)
                {
                    int groupIndex = 1;
                    int pageSize = 30;
                    DataTable dt = new DataTable();
                    do
                    {
                        List<string> lsptId = ptypeIds.Skip((groupIndex - 1) * pageSize).Take(pageSize).ToList();
                        if (lsptId == null || !lsptId.Any())
                        {
                            break;
                        }
                        dt = SyncFactory.GetProduct(shopId.ToString()).GetProductUnitByPtypeId(db, lsptId.ToJoinSqlString());
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            dtProUnit.Merge(dt);
                        }
                        groupIndex++;
                    } while ((groupIndex - 1) * pageSize < ptypeIds.Count);
                }
                else
                {
                    dtProUnit = SyncFactory.GetProduct(shopId.ToString()).GetProductUnitByPtypeId(db, ptypeIds.ToJoinSqlString());
                }
                // Without unit rows no line can be converted, so the method stops with a message
                // before building anything.
                if (dtProUnit == null || dtProUnit.Rows.Count == 0)
                {
                    return "未找到商品的单位信息";
                }
                List<ParamCallBackDetail> lstdetail = param.detail;
                decimal sumQyt = 0, sumThisTaxtotal = 0;
                // Declaring a variable of the table type and selecting from it returns an empty
                // DataTable with exactly that type's columns, so rows built below match the
                // structured parameter sent to GP_InsertBuyBillDT.
                string sql = "declare @p1 dbo.TbType_Buy; select * from @p1";
                DataTable dt_buy_detail = db.GetDataTable(sql);
                // Both objects live across loop iterations; ktypeInfo's warehouse and cargo fields
                // are reset from each matched order row before they are used.
                ParamConfig paramConfig = new ParamConfig();
                KtypeInfo ktypeInfo = new KtypeInfo();
                // When this extension setting is on, batch number and date fields are kept even
                // for products that do not use batches.
                bool isProduceDate = IsSetDate(param.RaldalinConfig.ExtInfo);
                //参数配置（vtydd，vmvin）如果与传入的不一致，则更换相应红字（负数）单据的仓位
                for (int idx = 0, len = lstdetail.Count; idx < len; idx++)
                {
                    // Matching falls back in three steps: order detail id plus product code, then
                    // product code plus unit name, then product code alone. When several rows
                    // match, only the first is used.
                    DataRow[] drDetails = dtBuyBillBackParam.Select(string.Format("OrderId={0} and PUserCode='{1}'", lstdetail[idx].erpdetailId.ToInt32IfNull(0), EscapeFilterText(lstdetail[idx].skuNo)));
                    if (drDetails == null || drDetails.Count() <= 0)
                    {//cms的erpdetailId是挂单称重返回的任意值，并不对应实际任何单据明细，一旦匹配不到则根据商品和单位再匹配。
                        drDetails = dtBuyBillBackParam.Select("PUserCode='" + EscapeFilterText(lstdetail[idx].skuNo) + "' and SaleUnitName='" + EscapeFilterText(lstdetail[idx].assUnit) + "'");
                    }
                    //没有匹配到则匹配商品编码
                    if (drDetails == null || drDetails.Count() <= 0)
                    {
                        drDetails = dtBuyBillBackParam.Select("PUserCode='" + EscapeFilterText(lstdetail[idx].skuNo) + "'");
                    }
                    string ptypeid = "";
                    // Lines with no matching order row get only the header date, supplier and bill
                    // number here and are filled by AddNewBuyDetail; they are not added to sumQyt
                    // or sumThisTaxtotal, so the header totals written below cover matched lines
                    // only.
                    if (drDetails == null || drDetails.Count() <= 0)
                    {
                        DataRow dr = dt_buy_detail.NewRow();
                        dr["MakeDate"] = dtBillIndex.Rows[0]["BillDate"];
                        dr["STypeID"] = dtBillIndex.Rows[0]["Stypeid"];
                        dr["BillNumberID"] = billIndex.ToString();
                        AddNewBuyDetail(db, shopId, lstdetail[idx], dr);
                        dt_buy_detail.Rows.Add(dr);
                        isCheckBatch = false;
                        continue;
                    }
                    else
                    {
                        //如果不是批号商品，清空前台传入的批号对应字段的值
                        if (!drDetails[0]["IfUseGoodsNum"].ToBoolean(false))
                        {
                            lstdetail[idx].batchNumber = isProduceDate ? lstdetail[idx].batchNumber : "";
                            lstdetail[idx].manufactureDate = isProduceDate ? lstdetail[idx].manufactureDate : "";
                            lstdetail[idx].validityDate = isProduceDate ? lstdetail[idx].validityDate : "";
                        }
                        ptypeid = drDetails[0]["ptypeid"].ToString();
                        // GetUnit picks this product's unit row from the batched lookup result,
                        // using the callback line to choose among the product's units.
                        DataRow drProductUnit = GetUnit(drDetails[0]["ptypeid"].ToString(), dtProUnit, new List<ParamCallBackDetail>() { lstdetail[idx] });
                        DataRow dr = dt_buy_detail.NewRow();
                        // The helper computes quantity, prices, discount and tax amounts for the
                        // base, N and M units from the callback line, the order row and the unit
                        // row. The columns below copy its results, while identifiers such as
                        // OrderID, Jobno, Tax and ItemID come from the matched order row.
                        IxsaVanOrderTaxHelper fxHelper = new IxsaVanOrderTaxHelper(db, shopId).GetBackTaxHelper(lstdetail[idx], drDetails[0], drProductUnit);
                        dr["BillNumberID"] = billIndex;
                        dr["PtypeID"] = ptypeid;
                        dr["Qty"] = fxHelper.qty;
                        dr["SalePrice"] = fxHelper.Price;
                        dr["Discount"] = fxHelper.disCount;
                        dr["DiscountPrice"] = fxHelper.disPrice;
                        dr["Jobno"] = drDetails[0]["GoodsNumber"];
                        dr["Total"] = fxHelper.disMoney;
                        dr["MakeDate"] = dtBillIndex.Rows[0]["BillDate"];
                        dr["TaxPrice"] = fxHelper.TaxedPrice;
                        dr["TaxTotal"] = fxHelper.TaxedMoney;
                        // Remarks are cut to 255 characters before storage.
                        dr["Comment"] = OrderImportUtil.SubOrderCommentLength(lstdetail[idx].remark,255);
                        dr["OrderID"] = drDetails[0]["OrderID"];
                        dr["intIsUnit2"] = drDetails[0]["UnitID"];
                        // GetSerial derives the serial column from the computed quantity and the
                        // line's serial numbers.
                        dr["Serial"] = GetSerial(fxHelper.qty, lstdetail[idx].serialNo);
                        dr["GoodsNumber"] = lstdetail[idx].batchNumber;
                        dr["ProduceDate"] = lstdetail[idx].manufactureDate;
                        dr["ValidDate"] = lstdetail[idx].validityDate;
                        dr["GoodsBTypeID"] = "";
                        dr["Tax"] = drDetails[0]["Tax"];
                        dr["SaleTotal"] = fxHelper.SaleTotal;
                        
                        // The warehouse and cargo default to the order's; they are replaced when
                        // the line's storage number differs from the callback header's or from the
                        // order warehouse's user code.
                        ktypeInfo.KtypeID = drDetails[0]["KTypeID"].ToString();
                        ktypeInfo.CargoId = drDetails[0]["CargoId"].ToString();
                        if (lstdetail[idx].storageNo != param.storageNo || lstdetail[idx].storageNo != drDetails[0]["kUserCode"].ToString())
                        {
                            paramConfig.shopId = shopId;
                            paramConfig.storageNo = lstdetail[idx].storageNo;
                            paramConfig.erpBillKtypeId = ktypeInfo.KtypeID;
                            // GetErpConfig resolves the line's storage number to an ERP warehouse,
                            // and its KtypeInfo, including CargoId, replaces the default for this
                            // line and is written into the row.
                            ktypeInfo = GetErpConfig(db, paramConfig, param.RaldalinConfig).KtypeInfo;
                        }
                        dr["KTypeID"] = ktypeInfo.KtypeID;
                        dr["STypeID"] = drDetails[0]["Stypeid"];
                        // A new purchase line has no source bill, completions, invoices or loans,
                        // so these columns are written as zero.
                        dr["FromBillNumberID"] = "0";
                        dr["FromBillID"] = "0";
                        dr["TaxMoney"] = fxHelper.TaxMoney;
                        dr["NSalePrice"] = fxHelper.NSalePrice;
                        dr["NSaleTotal"] = fxHelper.NSaleTotal;
                        dr["NDiscountPrice"] = fxHelper.NDiscountPrice;
                        dr["NTotal"] = fxHelper.NTotal;
                        dr["NTaxPrice"] = fxHelper.NTaxPrice;
                        dr["NTaxTotal"] = fxHelper.NTaxTotal;
                        dr["NTaxMoney"] = fxHelper.NTaxMoney;
                        dr["CargoId"] = ktypeInfo.CargoId;
                        dr["UnitId"] = fxHelper.baseUnitId;
                        dr["NUnitId"] = fxHelper.nUnitID;
                        dr["NQty"] = fxHelper.nQty;
                        dr["UnitRate"] = fxHelper.unitRate;
                        dr["NUnitMsg"] = drDetails[0]["NUnitMsg"];
                        dr["MUnitId"] = fxHelper.MUnitID;
                        dr["MQty"] = fxHelper.MQty;
                        dr["MUnitRate"] = fxHelper.MUnitRate;
                        dr["MUnitMsg"] = drDetails[0]["MUnitMsg"];
                        dr["MSalePrice"] = fxHelper.MPrice;
                        dr["MDiscountPrice"] = fxHelper.MdisPrice;
                        dr["MTaxPrice"] = fxHelper.MTaxedPrice;
                        dr["CurMSalePrice"] = fxHelper.CurMSalePrice;
                        dr["CurMDiscountPrice"] = fxHelper.CurMDiscountPrice;
                        dr["CurMTaxPrice"] = fxHelper.CurMTaxPrice;
                        dr["ItemId"] = drDetails[0]["ItemID"];//22-10-23 新增
                        dr["IsCombined"] = drDetails[0]["IsCombined"];
                        dr["CompleteQty"] = "0";
                        dr["entryCode"] = drDetails[0]["entryCode"];
                        dr["InvoiceQty"] = "0";
                        dr["InvoiceMoney"] = "0";
                        dr["NInvoiceMoney"] = "0";
                        // The gift flag is derived from the callback line's goods status.
                        dr["IsGift"] = IWMS.GoodsIsGift(lstdetail[idx].goodsStatus);
                        dr["CompleteTotal"] = "0";
                        dr["NCompleteTotal"] = "0";
                        dr["LendBillID"] = "0";
                        dr["LendBillNumberID"] = "0";
                        // ID and ShowOrder are placeholders; ShowOrder is renumbered across the
                        // table by SetTabelShowOrder before the insert.
                        dr["ID"] = 0;
                        dr["ShowOrder"] = 0;
                        dr["AskBillID"] = drDetails[0]["AskBillID"];
                        dr["AskBillNumberID"] = drDetails[0]["AskBillNumberID"];
                        dr["PriceSource"] = drDetails[0]["PriceSource"];
                        dt_buy_detail.Rows.Add(dr);
                        // Running totals of quantity and taxed amount over matched lines feed the
                        // BillIndex update after the insert.
                        sumQyt = sumQyt + fxHelper.qty;
                        sumThisTaxtotal = sumThisTaxtotal + fxHelper.TaxedMoney;
                    }
                }
                // The table always exists at this point, so this catches the case where every
                // callback line was skipped and no rows were built.
                if (dt_buy_detail == null || dt_buy_detail.Rows.Count == 0)
                {
                    throw new WMSException(-2, "组装明细错误");
                }
                SetTabelShowOrder(dt_buy_detail, "ShowOrder");
                // The whole table is sent once as the structured parameter "tb" of type
                // TbType_Buy, and the procedure inserts all lines in one call.
                db.AddInParam("tb", SqlDbType.Structured, "TbType_Buy", dt_buy_detail);
                db.ExecProc("GP_InsertBuyBillDT");
                // Header totals are written after the detail insert: totalmoney as a two-decimal
                // string, e.g. 12.3 becomes 12.30, and NTotalMoney through ToKeepDecimalPlaces(2).
                // No transaction is opened here, so atomicity depends on the caller.
                db.ExecSQL(string.Format("update BillIndex set LastUpdateTime='{0}',totalqty = {1},totalmoney = {2},NTotalMoney= {3} where BillNumberId = {4};", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), sumQyt, sumThisTaxtotal.ToString("0.00"),sumThisTaxtotal.ToKeepDecimalPlaces(2), billIndex));
                return "";
            }
            catch (WMSException ex)
            {
                // Only WMSException is caught and rethrown unchanged; other exceptions propagate
                // as they are.
                throw ex;
            }
        }
        ///<summary>
        ///实际销售业务回调处理
        ///</summary>
        public override string SaleWarehouseCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            string erpNewOrderNo = param.ERPBillNo;
            // Looks up the draft sale bill header by ERP bill code; the row also supplies Comment
            // and explain for the remark merge below.
            DataRow drBill = GetDraftBillIndexId(db, erpNewOrderNo, SaleBilltype);
            if (drBill == null)
                throw new WMSException(-1, "未获取到ERP单据信息!");
            int ibillIndexId = drBill["BillNumberId"].ToInt32IfNull(0);
            // Posted bills return the StopCallBack code so the callback is not retried against a
            // closed bill.
            if (!drBill["draft"].ToBoolean(false))
                throw new WMSException(StopCallBack, "ERP单据已过账!");
            bool isCheckQty = true;
            try
            {
                // These account rows are read before the details are rewritten and reapplied by
                // AddMultAtype inside the transaction.
                DataTable dtIndex = GetMulAccount(db, param.ERPBillNo, SaleBilltype);
                //通过发货单编号查询发货信息(Cms的ERPBillNo是FxSaleBill表的id, 其他可能是编号)
                DataTable dtOldA = db.GetDataTable(@"select a.*,s.UserCode as kUserCode, p.UserCode as PUserCode,p.IfUseGoodsNum,p.IfSerial,b.etypeid,b.btypeid,b.Stypeid,b.explain,pu.FullName as SaleUnitName from SaleBill a inner join BillIndex b on a.BillNumberId = b.BillNumberId  inner join ptype p on a.PtypeId = p.typeId  inner join stock s on s.typeId=b.KTypeID left join PType_Units pu ON a.MUnitID = pu.UnitsId where b.BillType = 11 and b.BillCode = '" + EscapeSqlText(param.ERPBillNo) + "'");
                if (dtOldA == null || dtOldA.Rows.Count == 0)
                    throw new WMSException(-2, "未获取到ERP单据明细信息!");
                decimal qty = 0, total = 0;
                // Same empty table-type trick as the purchase path, here for TBType_Sale.
                string sql = "declare @p1 dbo.TBType_Sale; select * from @p1";
                DataTable dt_sale_detail = db.GetDataTable(sql);
                // UpdateSaleBillDetail fills dt_sale_detail and reports through out parameters
                // whether quantities check out and the new total quantity and amount; a non-empty
                // return is an error message.
                string rtn = UpdateSaleBillDetail(db, shopID, param, SaleBilltype, dtOldA, dt_sale_detail, out isCheckQty, out qty, out total);
                // The empty-table check runs before the message check, so an empty result reports
                // the assembly error even when rtn also has text.
                if (dt_sale_detail == null || dt_sale_detail.Rows.Count == 0)
                {
                    throw new WMSException(-2, "组装明细错误");
                }
                // IsSync 3 and the message are recorded on the upload record before throwing, so
                // the failure reason stays visible to the caller.
                if (!rtn.IsNullOrEmpty())
                {
                    raldalinUpOrder.IsSync = 3;
                    raldalinUpOrder.Message = rtn;
                    throw new WMSException(-1, rtn);
                }
                // The old lines are replaced in one transaction. DelDraftQTY runs while the old
                // rows still exist, and DraftQTY runs only after the new rows are inserted and the
                // header is updated.
                db.BeginTransaction();
                DelDraftQTY(db, dtOldA.Rows[0]["BillNumberId"].ToInt32IfNull(0), SaleBilltype.ToInt32IfNull(0));
                db.ExecSQL(string.Format("delete SaleBill where BillNumberID = {0};", dtOldA.Rows[0]["BillNumberId"]));
                db.AddInParam("details", SqlDbType.Structured, "TBType_Sale", dt_sale_detail);
                db.ExecProc("Gp_InsertSaleBillDT");
                // Clears the structured parameter so it is not sent again with the following
                // UPDATE.
                db.ClearParam();
                // The fixed callback prefix plus the callback remark is merged with the existing
                // Comment and explain by the configured mode; the "Summary" entry goes to Comment
                // and the "Comment" entry goes to Explain.
                Dictionary<string, string> summaryCommentDic = GetSummaryOrComment(param.RaldalinConfig.SummaryOrComment, strBackRemark+param.remark, drBill["Comment"].ToString(), drBill["explain"].ToString());
                db.AddInParam("Comment", summaryCommentDic["Summary"]);
                db.AddInParam("Explain", summaryCommentDic["Comment"]);
                // When this extension setting is on, the bill keeps its own date; otherwise
                // @BillDate is bound and the {4} slot below appends the BillDate assignment.
                bool isBillDate = IsBillDate(param.RaldalinConfig.ExtInfo);
                if (!isBillDate)
                {
                    db.AddInParam("BillDate", param.billDate.ToDateStr(DateTime.Now));
                }
                // totalmoney and NTotalMoney both receive total already formatted as a two-decimal
                // string; the row is chosen by sale bill type and bill code.
                db.ExecSQL(string.Format("update BillIndex set LastUpdateTime='{0}',Comment=@Comment,Explain=@Explain,totalqty = {1},totalmoney = {2},NTotalMoney= {3:###0.00}{4} where billtype = {5} and Billcode = '{6}';",
                       DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), qty, total.ToString("0.00"), total.ToString("0.00"), isBillDate ? "" : ",BillDate=@BillDate", SaleBilltype, EscapeSqlText(param.ERPBillNo)));
                DraftQTY(db, ibillIndexId.ToInt32IfNull(0), SaleBilltype.ToInt32IfNull(0));
                // The WMS and ERP bill numbers are recorded on the upload record only on the
                // success path, before commit.
                raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
                AddMultAtype(db, dtIndex);
                db.CommitTransaction();
            }
            catch (WMSException ex)
            {
                // WMSException keeps its error code; any other exception becomes code -2. Both are
                // prefixed with the callback-failed text after rollback.
                db.RollbackTransaction();
                throw new WMSException(ex.ErrorCode, "单据回调失败。" + ex.Message);
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                throw new WMSException(-2, "单据回调失败。" + ex.Message);
            }
            // Posting runs after the commit, so a failure here cannot undo the saved bill. Every
            // WMSException from this block is rethrown as StopCallBack with a "saved" prefix and
            // the bill number.
            try
            {
                bool isPass = IsBackToPass(db, param.isDraft, shopID, SaleBilltype.ToInt(0), 2);
                // Posting proceeds only when configuration allows it and UpdateSaleBillDetail
                // reported that quantities check out. When configuration says no, the bill stays a
                // draft without an error.
                if (isPass && !isCheckQty)
                {
                    throw new WMSException(StopCallBack, "未过账。商品有新增,修改或库存不足", param.ERPBillNo);
                }
                else if (isPass && isCheckQty)
                {
                    BackToPass(db, ibillIndexId, SaleBilltype, shopID);
                }
            }
            catch (WMSException ex)
            {
                throw new WMSException(StopCallBack, "单据保存成功，" + ex.Message, param.ERPBillNo);
            }
            // Success returns the ERP bill number, the same value the StopCallBack errors carry.
            return param.ERPBillNo;
        }
        ///<summary>
        ///实际采购业务回调处理
        ///</summary>
        public override string BuyWarehouseCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            string erpNewOrderNo = param.ERPBillNo;//ERP单据编号
            // Same lookup as the sale path, but by purchase bill type.
            DataRow drBill = GetDraftBillIndexId(db, erpNewOrderNo, BuyBilltype);
            if (drBill == null)
                throw new WMSException(-1, "ERP单据编号不正确!");
            if (!drBill["draft"].ToBoolean(false))
                throw new WMSException(StopCallBack, "ERP单据已过账!");
            bool isCheckQty = true;
            int ibillIndexId = drBill["BillNumberId"].ToInt32IfNull(0);
            try
            {
                DataTable dtIndex = GetMulAccount(db, param.ERPBillNo, SaleBilltype);
                //通过采购单编号查询采购明细
                DataTable dtMove = db.GetDataTable(@"select a.*,s.UserCode as kUserCode,p.UserCode as PUserCode,p.IfUseGoodsNum,p.IfSerial,b.etypeid,b.btypeid,b.Stypeid,b.BillDate,pu.FullName as SaleUnitName from BuyBill a inner join BillIndex b on a.BillNumberId = b.BillNumberId  inner join ptype p on a.PtypeId = p.typeId inner join stock s on s.typeId=b.KTypeID left join PType_Units pu ON a.MUnitID = pu.UnitsId where b.BillType = 34 and b.BillCode = '" + EscapeSqlText(param.ERPBillNo) + "'");
                // Unlike the sale path, the transaction starts before the detail update, so the
                // rewrite done by UpdateBuyBillDetail is rolled back together with everything else
                // on failure.
                db.BeginTransaction();
                // The detail rewrite happens inside UpdateBuyBillDetail, which reports the
                // quantity check through isCheckQty and returns an error message or an empty
                // string.
                string rtn = UpdateBuyBillDetail(db, shopID, param, BuyBilltype, dtMove, out isCheckQty);
                if (!rtn.IsNullOrEmpty())
                {
                    raldalinUpOrder.Message = rtn;
                    raldalinUpOrder.IsSync = 3;
                    throw new WMSException(-1, rtn);
                }
                // Remarks are written through UpdateBillSummaryOrComment instead of the inline
                // UPDATE used by the sale path.
                UpdateBillSummaryOrComment(db, ibillIndexId.ToInt32IfNull(0), param.RaldalinConfig.SummaryOrComment, strBackRemark + param.remark, drBill["Comment"].ToString(), drBill["explain"].ToString(), "BillIndex");
                DraftQTY(db, ibillIndexId.ToInt32IfNull(0), BuyBilltype.ToInt32IfNull(0));
                raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
                AddMultAtype(db, dtIndex);
                db.CommitTransaction();
            }
            catch (WMSException ex)
            {
                db.RollbackTransaction();
                throw new WMSException(ex.ErrorCode, "单据回调失败。" + ex.Message);
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                throw new WMSException(-2, "单据回调失败。" + ex.Message);
            }
            try
            {
                // Same posting gate as the sale path, called with 1 where the sale path passes 2.
                bool isPass = IsBackToPass(db, param.isDraft, shopID, BuyBilltype.ToInt(0), 1);
                if (isPass && !isCheckQty)
                {
                    throw new WMSException(StopCallBack, "未过账。商品有新增,修改或库存不足", param.ERPBillNo);
                }
                else if (isPass && isCheckQty)
                {
                    BackToPass(db, ibillIndexId, BuyBilltype, shopID);
                }
            }
            catch (WMSException ex)
            {
                throw new WMSException(StopCallBack, "单据保存成功，" + ex.Message, param.ERPBillNo);
            }
            return param.ERPBillNo;
        }
        /// <summary>
        /// 调拨单回调
        /// </summary>
        public override string TransferOrderCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param, int orderType)
        {
            // The header is found by bill code alone, without a bill type filter, and the first
            // row returned is used.
            DataTable dtDraft = db.GetDataTable("select * from BillIndex where BillCode = '" + EscapeSqlText(param.ERPBillNo) + "'");
            if (dtDraft == null || dtDraft.Rows.Count == 0)
            {
                throw new WMSException(-2, "WMS单号：" + param.WMSBillNo + ",未找到对应的调拨单：" + param.ERPBillNo);
            }
            if (!dtDraft.Rows[0]["draft"].ToBoolean(false))
                throw new WMSException(StopCallBack, "ERP单据已过账!");
            int indx = dtDraft.Rows[0]["BillNumberID"].ToInt32IfNull(0);
            // The bill type string selects the detail table: TransferOrderBilltype reads movebill,
            // TransferOrderBilltype2 reads MoveBjBill.
            string billType = dtDraft.Rows[0]["BillType"].ToString();
            bool isCheckQty = true;
            string res = "";
            //单据保存时存在自定义单号的明细，以自定义单号为主，以下方法内是先删除再新增（当模式为跟新时）
            Dictionary<string, string> cfdPairs = new Dictionary<string, string>();
            // Custom field detail rows and a map of logical field names to column names are read
            // before the transaction; when both are non-empty, the custom-field path replaces the
            // normal detail update.
            DataTable dtCfds = GetCustomFieldDetailsTable(db, param, indx, billType.ToInt32IfNull(0), out cfdPairs);
            //orderType == 1，删除之前的数据重新添加
            DataTable dtAllotDetail = null;
            if (billType == TransferOrderBilltype)
            {
                // OutCargoID is exposed as CargoID and IsGift as constant 0 so the rows share the
                // column names used by the detail update methods.
                dtAllotDetail = db.GetDataTable("select a.*,k.Kid,k.UserCode as KUserCode,p.UserCode as PUserCode,p.IfUseGoodsNum,p.IfSerial,b.etypeid,b.btypeid,b.Stypeid,b.BillDate,a.OutCargoID as CargoID,0 IsGift,pu.FullName as SaleUnitName from movebill a inner join BillIndex b on a.BillNumberId = b.BillNumberId  inner join ptype p on a.PtypeId = p.typeId left join Stock k on k.typeId=b.Ktypeid left join PType_Units pu ON a.MUnitID = pu.UnitsId where b.BillType = " + billType + " and b.BillCode = '" + EscapeSqlText(param.ERPBillNo) + "'");
                // The table name is kept so CheckCustomBillDetailsQty later queries the same
                // detail table.
                dtAllotDetail.TableName = "movebill";
            }
            else if (billType == TransferOrderBilltype2)
            {
                dtAllotDetail = db.GetDataTable("select a.*,k.Kid,k.UserCode as KUserCode,p.UserCode as PUserCode,p.IfUseGoodsNum,p.IfSerial,b.etypeid,b.btypeid,b.Stypeid,b.BillDate,a.OutCargoID as CargoID,0 IsGift,pu.FullName as SaleUnitName from MoveBjBill a inner join BillIndex b on a.BillNumberId = b.BillNumberId  inner join ptype p on a.PtypeId = p.typeId left join Stock k on k.typeId=b.Ktypeid  left join PType_Units pu ON a.MUnitID = pu.UnitsId where b.BillType = " + billType + " and b.BillCode = '" + EscapeSqlText(param.ERPBillNo) + "'");
                dtAllotDetail.TableName = "MoveBjBill";
            }
            List<string> ptypeIds = new List<string>();
            foreach (DataRow dr in dtAllotDetail.Rows)
            {
                if (!ptypeIds.Contains(dr["ptypeid"].ToString()))
                    ptypeIds.Add(dr["ptypeid"].ToString());
            }
            // Units for all products are fetched in one query, without the 30-id grouping used for
            // purchases; no unit rows at all stops the callback before any change.
            DataTable dt = SyncFactory.GetProduct(shopID.ToString()).GetProductUnitByPtypeId(db, ptypeIds.ToJoinSqlString());
            if (dt == null || dt.Rows.Count == 0)
            {
                throw new WMSException(-2, "未找到商品的单位信息");
            }
            try
            {
                db.BeginTransaction();
                // The custom-field branch does not call DraftQTY; only the normal branch
                // recomputes draft quantities after updating details.
                if (dtCfds != null && dtCfds.Rows.Count > 0 && cfdPairs != null && cfdPairs.Count > 0)
                {
                    //保存自定义单号
                    UpdateCustomFieldDetails(db, param, orderType, billType, cfdPairs, dtCfds, dtAllotDetail, dt);
                }
                else
                {
                    if (billType == TransferOrderBilltype)
                    {
                        // A non-empty return from the update method aborts the transaction with
                        // code -2; res carries the update method's note, later stored as the
                        // upload message.
                        if (!UpdateMoveBillDetail(db, shopID, param, TransferOrderBilltype, orderType, dtAllotDetail, dt, out isCheckQty, out res).IsNullOrEmpty())
                            throw new WMSException(-2, "修改单据失败");
                    }
                    else if (billType == TransferOrderBilltype2)
                        if (!UpdateMoveBjBillDetail(db, shopID, param, TransferOrderBilltype2, orderType, dtAllotDetail, dt, out isCheckQty, out res).IsNullOrEmpty())
                            throw new WMSException(-2, "修改单据失败");

                    DraftQTY(db, indx, billType.ToInt32IfNull(0));
                }
                // With orderType 1 the existing remark is preserved. pickingStr is a space when
                // Comment or explain already holds strBackRemark, so the prefix is not added
                // twice. The new remark is appended only if the current Comment does not already
                // contain it: Comment "A" with remark "B" gives "A B", while Comment "A B" with
                // remark "B" stays "A B".
                if (orderType == 1)//如果是数据覆盖，保持备注不变
                {
                    //判断单据是拣货或回传备注
                    string pickingStr = (dtDraft.Rows[0]["Comment"].ToString().Contains(strBackRemark) || dtDraft.Rows[0]["explain"].ToString().Contains(strBackRemark)) ? " " : strBackRemark;
                    param.remark = dtDraft.Rows[0]["Comment"].ToString().Contains(param.remark ?? "") ? dtDraft.Rows[0]["Comment"].ToString() :
                        dtDraft.Rows[0]["Comment"].ToString() + " " + param.remark;
                    UpdateBillSummaryOrComment(db, indx, param.RaldalinConfig.SummaryOrComment,
                        pickingStr + param.remark, dtDraft.Rows[0]["Comment"].ToString(), dtDraft.Rows[0]["explain"].ToString(), "BillIndex");
                }
                else
                {
                    // Other order types prefix strBackRemark to the callback remark and merge it
                    // according to the configured mode.
                    UpdateBillSummaryOrComment(db, indx, param.RaldalinConfig.SummaryOrComment,
                        strBackRemark + param.remark, dtDraft.Rows[0]["Comment"].ToString(), dtDraft.Rows[0]["explain"].ToString(), "BillIndex");
                }
                db.CommitTransaction();
            }
            catch (WMSException ex)
            {
                // On failure the upload record is marked IsSync 3 with the message. WMSException
                // keeps its code, while other exceptions are rethrown as plain Exception with the
                // same message.
                db.RollbackTransaction();
                raldalinUpOrder.IsSync = 3;
                raldalinUpOrder.Message = ex.Message;
                throw new WMSException(ex.ErrorCode, ex.Message);
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                raldalinUpOrder.IsSync = 3;
                raldalinUpOrder.Message = ex.Message;
                throw new Exception(ex.Message);
            }
            // The callback numbers and the update method's note are recorded only after a
            // successful commit.
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
            raldalinUpOrder.Message = res;
            try
            {
                // Posting is allowed per transfer configuration for this bill and order type;
                // isCheckQty false blocks it with the update method's note in the message.
                bool isPass = CheckTransferOrderToPass(db, shopID, param.ERPBillNo, billType, orderType);
                if (isPass && !isCheckQty)
                {
                    throw new WMSException(StopCallBack, "未过账。" + res, param.ERPBillNo);
                }
                else if (isPass && isCheckQty)
                {
                    // For bills with custom quantity fields, posting also requires those
                    // quantities to cover the detail quantity; otherwise the bill stays a saved
                    // draft.
                    if (CheckCustomBillDetailsQty(db, cfdPairs, dtAllotDetail.TableName, indx, billType))
                    {
                        BillCallBack(db, shopID, billType, param, indx.ToString());
                    }
                    else
                    {
                        throw new WMSException(StopCallBack, "单据保存成功，未过账", param.ERPBillNo);
                    }
                }
            }
            catch (WMSException ex)
            {
                throw new WMSException(StopCallBack, "单据保存成功，" + ex.Message, param.ERPBillNo);
            }
            return param.ERPBillNo;
        }
        /// <summary>
        /// 检查调拨单过账配置,以自定义单号判断
        /// </summary>
        public bool CheckCustomBillDetailsQty(IDataBase db,  Dictionary<string, string> cfdPairs, string tableName, int billNumberID, string billType)
        {
            // Defaults to true, so bills without a custom field map, or without joined custom
            // detail rows, pass.
            bool isPass = true;
            if (cfdPairs != null && cfdPairs.Count > 0)
            {
                // Joins each detail line with its custom detail record on bill id, line id and
                // bill type, giving MQty and the custom quantity columns side by side.
                DataTable dtDetails = db.GetDataTable("select a.MQty,b.* from "+ tableName + " a inner join Custom_BillDetails b on a.BillNumberId=b.BillId and a.ID=b.Detailid and b.BillType=" + billType + " where a.BillNumberId="+ billNumberID);
                if (dtDetails != null && dtDetails.Rows.Count > 0)
                {
                    // Total M-unit quantity across all joined lines, with missing values counted
                    // as 0.
                    decimal calMQty = dtDetails.AsEnumerable().Sum(p => p["MQty"].ToDecimalIfNull(0));//明细表 数量
                    decimal inQty = 0;
                    // cfdPairs maps the logical names InQty and OutQty to actual column names in
                    // Custom_BillDetails; a missing key leaves that total at 0.
                    if (cfdPairs.ContainsKey("InQty"))
                    {
                        inQty = dtDetails.AsEnumerable().Sum(p => p[cfdPairs["InQty"]].ToDecimalIfNull(0));
                    }
                    decimal outQty = 0;
                    if (cfdPairs.ContainsKey("OutQty"))
                    {
                        outQty = dtDetails.AsEnumerable().Sum(p => p[cfdPairs["OutQty"]].ToDecimalIfNull(0));
                    }
                    // Passes when either total reaches the line total. With MQty 10 and 5 (total
                    // 15), InQty total 15 passes; InQty 14 with OutQty 12 fails.
                    if (inQty >= calMQty || outQty >= calMQty)
                    {
                        isPass = true;
                    }
                    else
                    {
                        isPass = false;
                    }
                }
            }
            return isPass;
        }
    }
}
