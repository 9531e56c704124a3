/*
 * Applies warehouse callbacks to four kinds of ERP draft bills stored in the commissionbill table,
 * and then may post them. Each public callback loads the draft's BillIndex row and existing detail
 * lines, then opens a transaction. Inside it, UpdateCommissionbillDetail rebuilds every detail
 * line from the callback, and the bill's remark and draft quantities are refreshed before commit.
 * After commit, IsBackToPass decides whether BackToPass runs. The isCheckBatch out flag, cleared
 * by unmatched lines or by batch and serial checks that report a changed product, can veto posting
 * with a StopCallBack error even though the data is already saved.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V992;
using RALDALIN.Client.Infrastructure.DataBase;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
      public partial class WMS : global::RALDALIN.Client.Business.Sync.ERP.Version.A8.V992.WMS
    {
        #region 回调

        #region 回调委托代储入库
        /// <summary>
        ///委托代储
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public override string EntrustOutBill(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            // The returned row supplies BillNumberId, the draft flag, Comment and explain. A null
            // row means no draft of this bill type carries the callback's ERP number.
            DataRow dr = GetDraftBillIndexId(db, param.ERPBillNo, EntrustOutBillType);
            if (dr == null) throw new WMSException(-1, "ERP单据编号不正确!");

            int BillNumberId = dr["BillNumberId"].ToInt32IfNull();
            // A bill whose draft flag is false has already been posted, so it is refused with
            // StopCallBack rather than the generic -1 code.
            if (!dr["draft"].ToBoolean(false)) throw new WMSException(StopCallBack, "ERP单据已过账!");

            // This starts true and is only overwritten by UpdateCommissionbillDetail. If that call
            // throws before assigning it, control leaves through the catch blocks anyway.
            bool isCheckBatch = true;
            try
            {
                // Reads the current lines of this bill, restricted to BillType 140 and the ERP
                // number with single quotes doubled. This runs before the transaction starts.
                // PUserCode and SaleUnitName are the keys later used to match callback lines, and
                // IfUseGoodsNum/IfSerial pick the batch and serial handling.
                DataTable dtDetail = db.GetDataTable("select a.*,p.UserCode as PUserCode,p.IfUseGoodsNum,p.IfSerial,b.etypeid,b.btypeid,b.Stypeid,b.BillType,pu.FullName as SaleUnitName from commissionbill a inner join BillIndex b on a.BillNumberId = b.BillNumberId  inner join ptype p on a.PtypeId = p.typeId left join PType_Units pu ON a.MUnitID = pu.UnitsId  where b.BillType = 140 and b.BillCode = '" + (param.ERPBillNo ?? "").Replace("'", "''") + "'");
                db.BeginTransaction();
                // The delete and re-insert of the detail lines happen inside this transaction, so
                // any rollback below restores the old lines as well.
                var msg = UpdateCommissionbillDetail(db, shopID, param, EntrustOutBillType, dtDetail, out isCheckBatch);
                if (!msg.IsNullOrEmpty())
                {
                    // These fields live on the in-memory order object, so they keep the error text
                    // even though the database changes are rolled back.
                    raldalinUpOrder.IsSync = 3;
                    raldalinUpOrder.Message = msg;
                    throw new WMSException(-1, msg);
                }
                // Passes the configured SummaryOrComment choice, the callback remark prefixed with
                // strBackRemark, and the bill's current Comment and explain values.
                UpdateBillSummaryOrComment(db, BillNumberId.ToInt32IfNull(0), param.RaldalinConfig.SummaryOrComment, (strBackRemark + param.remark), dr["Comment"].ToString(), dr["explain"].ToString(), "BillIndex");
                // Runs after the lines are rewritten. UpdateCommissionbillDetail calls DelDraftQTY
                // with the same bill id and type before it deletes the old lines, so the two calls
                // bracket the rewrite.
                DraftQTY(db, BillNumberId.ToInt32IfNull(0), EntrustOutBillType.ToInt32IfNull(0));
                // The callback numbers are only recorded on the success path, just before commit.
                raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
                db.CommitTransaction();
            }
            catch (WMSException ex)
            {
                // A WMSException keeps its own error code. Only the message gains the
                // callback-failed prefix.
                db.RollbackTransaction();
                throw new WMSException(ex.ErrorCode, "单据回调失败。" + ex.Message);
            }
            catch (Exception ex)
            {
                // Any other exception is reported with code -2.
                db.RollbackTransaction();
                throw new WMSException(-2, "单据回调失败。" + ex.Message);
            }
            try
            {
                // This second stage runs after commit, with no transaction of its own. The last
                // argument is 2 here, 1 in EntrustOutBackBill and BeEntrustInBill, and 2 in
                // BeEntrustInBackBill.
                bool isPass = IsBackToPass(db, param.isDraft, shopID, EntrustOutBillType.ToInt(0, int.MinValue, int.MaxValue), 2);
                // Posting is requested but a line was added or a batch/serial check flagged a
                // change, so posting is refused instead of attempted.
                if (isPass && !isCheckBatch) throw new WMSException(StopCallBack, "未过账。商品有新增,修改或库存不足", param.ERPBillNo);
                if (isPass && isCheckBatch)
                    BackToPass(db, BillNumberId, EntrustOutBillType, shopID);
            }
            catch (WMSException ex)
            {
                // The detail rewrite is already committed, so the error is reported as "saved,
                // but" with StopCallBack. Exceptions other than WMSException propagate unwrapped.
                throw new WMSException(StopCallBack, "单据保存成功，" + ex.Message, param.ERPBillNo);
            }
            // On success the ERP bill number is echoed back as the result.
            return param.ERPBillNo;
        }
        #endregion

        #region 委托代储出库退回
        /// <summary>
        ///委托代储出库退回
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public override string EntrustOutBackBill(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            // Same flow as EntrustOutBill, applied to the EntrustOutBackBillType draft.
            DataRow dr = GetDraftBillIndexId(db, param.ERPBillNo, EntrustOutBackBillType);
            if (dr == null) throw new WMSException(-1, "ERP单据编号不正确!");

            int BillNumberId = dr["BillNumberId"].ToInt32IfNull();
            if (!dr["draft"].ToBoolean(false)) throw new WMSException(StopCallBack, "ERP单据已过账!");

            bool isCheckBatch = true;
            try
            {
                // Same detail query as the other callbacks, filtered to BillType 142.
                DataTable dtDetail = db.GetDataTable("select a.*,p.UserCode as PUserCode,p.IfUseGoodsNum,p.IfSerial,b.etypeid,b.btypeid,b.Stypeid,b.BillType,pu.FullName as SaleUnitName from commissionbill a inner join BillIndex b on a.BillNumberId = b.BillNumberId  inner join ptype p on a.PtypeId = p.typeId left join PType_Units pu ON a.MUnitID = pu.UnitsId  where b.BillType = 142 and b.BillCode = '" + (param.ERPBillNo ?? "").Replace("'", "''") + "'");
                db.BeginTransaction();
                var msg = UpdateCommissionbillDetail(db, shopID, param, EntrustOutBackBillType, dtDetail, out isCheckBatch);
                if (!msg.IsNullOrEmpty())
                {
                    raldalinUpOrder.IsSync = 3;
                    raldalinUpOrder.Message = msg;
                    throw new WMSException(-1, msg);
                }
                UpdateBillSummaryOrComment(db, BillNumberId.ToInt32IfNull(0), param.RaldalinConfig.SummaryOrComment, (strBackRemark + param.remark), dr["Comment"].ToString(), dr["explain"].ToString(), "BillIndex");
                DraftQTY(db, BillNumberId.ToInt32IfNull(0), EntrustOutBackBillType.ToInt32IfNull(0));
                raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
                db.CommitTransaction();
            }
            catch (WMSException ex)
            {
                // A WMSException raised inside the transaction keeps its code after rollback.
                // Other exceptions become -2.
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
                // Passes 1 as the last argument, unlike EntrustOutBill.
                bool isPass = IsBackToPass(db, param.isDraft, shopID, EntrustOutBackBillType.ToInt(0, int.MinValue, int.MaxValue), 1);
                if (isPass && !isCheckBatch) throw new WMSException(StopCallBack, "未过账。商品有新增,修改或库存不足", param.ERPBillNo);
                if (isPass && isCheckBatch)
                    BackToPass(db, BillNumberId, EntrustOutBackBillType, shopID);
            }
            catch (WMSException ex)
            {
                // Data is already committed at this point, hence the "saved" prefix and
                // StopCallBack.
                throw new WMSException(StopCallBack, "单据保存成功，" + ex.Message, param.ERPBillNo);
            }
            return param.ERPBillNo;
        }
        #endregion

        #region 受托代加工入库
        /// <summary>
        ///受托代加工入库
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public override string BeEntrustInBill(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            // Same flow as EntrustOutBill, applied to the BeEntrustInBillType draft.
            DataRow dr = GetDraftBillIndexId(db, param.ERPBillNo, BeEntrustInBillType);
            if (dr == null) throw new WMSException(-1, "ERP单据编号不正确!");

            int BillNumberId = dr["BillNumberId"].ToInt32IfNull();
            if (!dr["draft"].ToBoolean(false)) throw new WMSException(StopCallBack, "ERP单据已过账!");

            bool isCheckBatch = true;
            try
            {
                // Same detail query, filtered to BillType 144.
                DataTable dtDetail = db.GetDataTable("select a.*,p.UserCode as PUserCode,p.IfUseGoodsNum,p.IfSerial,b.etypeid,b.btypeid,b.Stypeid,b.BillType,pu.FullName as SaleUnitName from commissionbill a inner join BillIndex b on a.BillNumberId = b.BillNumberId  inner join ptype p on a.PtypeId = p.typeId left join PType_Units pu ON a.MUnitID = pu.UnitsId  where b.BillType = 144 and b.BillCode = '" + (param.ERPBillNo ?? "").Replace("'", "''") + "'");
                db.BeginTransaction();
                // For this bill type, batch-managed products take their batch from the callback
                // line rather than from GetGoodsBatchInfoList.
                var msg = UpdateCommissionbillDetail(db, shopID, param, BeEntrustInBillType, dtDetail, out isCheckBatch);
                if (!msg.IsNullOrEmpty())
                {
                    raldalinUpOrder.IsSync = 3;
                    raldalinUpOrder.Message = msg;
                    throw new WMSException(-1, msg);
                }
                UpdateBillSummaryOrComment(db, BillNumberId.ToInt32IfNull(0), param.RaldalinConfig.SummaryOrComment, (strBackRemark + param.remark), dr["Comment"].ToString(), dr["explain"].ToString(), "BillIndex");
                DraftQTY(db, BillNumberId.ToInt32IfNull(0), BeEntrustInBillType.ToInt32IfNull(0));
                raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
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
                // Passes 1 as the last argument.
                bool isPass = IsBackToPass(db, param.isDraft, shopID, BeEntrustInBillType.ToInt(0, int.MinValue, int.MaxValue), 1);
                if (isPass && !isCheckBatch) throw new WMSException(StopCallBack, "未过账。商品有新增,修改或库存不足", param.ERPBillNo);
                if (isPass && isCheckBatch)
                    BackToPass(db, BillNumberId, BeEntrustInBillType, shopID);
            }
            catch (WMSException ex)
            {
                // Post-commit failures are wrapped with StopCallBack so the caller knows the lines
                // were saved.
                throw new WMSException(StopCallBack, "单据保存成功，" + ex.Message, param.ERPBillNo);
            }
            return param.ERPBillNo;
        }
        #endregion

        #region 受托代加工退回
        /// <summary>
        ///受托代加工退回
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public override string BeEntrustInBackBill(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            // Same flow as EntrustOutBill, applied to the BeEntrustInBackBillType draft.
            DataRow dr = GetDraftBillIndexId(db, param.ERPBillNo, BeEntrustInBackBillType);
            if (dr == null) throw new WMSException(-1, "ERP单据编号不正确!");

            int BillNumberId = dr["BillNumberId"].ToInt32IfNull();
            if (!dr["draft"].ToBoolean(false)) throw new WMSException(StopCallBack, "ERP单据已过账!");

            bool isCheckBatch = true;
            try
            {
                // Same detail query, filtered to BillType 146.
                DataTable dtDetail = db.GetDataTable("select a.*,p.UserCode as PUserCode,p.IfUseGoodsNum,p.IfSerial,b.etypeid,b.btypeid,b.Stypeid,b.BillType,pu.FullName as SaleUnitName from commissionbill a inner join BillIndex b on a.BillNumberId = b.BillNumberId  inner join ptype p on a.PtypeId = p.typeId left join PType_Units pu ON a.MUnitID = pu.UnitsId  where b.BillType = 146 and b.BillCode = '" + (param.ERPBillNo ?? "").Replace("'", "''") + "'");
                db.BeginTransaction();
                // Like EntrustOutBill, this type looks up batch lines through
                // GetGoodsBatchInfoList for batch-managed products.
                var msg = UpdateCommissionbillDetail(db, shopID, param, BeEntrustInBackBillType, dtDetail, out isCheckBatch);
                if (!msg.IsNullOrEmpty())
                {
                    raldalinUpOrder.IsSync = 3;
                    raldalinUpOrder.Message = msg;
                    throw new WMSException(-1, msg);
                }
                UpdateBillSummaryOrComment(db, BillNumberId.ToInt32IfNull(0), param.RaldalinConfig.SummaryOrComment, (strBackRemark + param.remark), dr["Comment"].ToString(), dr["explain"].ToString(), "BillIndex");
                DraftQTY(db, BillNumberId.ToInt32IfNull(0), BeEntrustInBackBillType.ToInt32IfNull(0));
                raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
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
                // Passes 2 as the last argument, matching EntrustOutBill.
                bool isPass = IsBackToPass(db, param.isDraft, shopID, BeEntrustInBackBillType.ToInt(0, int.MinValue, int.MaxValue), 2);
                if (isPass && !isCheckBatch) throw new WMSException(StopCallBack, "未过账。商品有新增,修改或库存不足", param.ERPBillNo);
                if (isPass && isCheckBatch)
                    BackToPass(db, BillNumberId, BeEntrustInBackBillType, shopID);
            }
            catch (WMSException ex)
            {
                // Post-commit failures are reported as saved-but-not-posted.
                throw new WMSException(StopCallBack, "单据保存成功，" + ex.Message, param.ERPBillNo);
            }
            return param.ERPBillNo;
        }
        #endregion
      
        #region 更新入库单明细
        /// <summary>
        /// 更新入库单明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public virtual string UpdateCommissionbillDetail(IDataBase db, int shopID, ParamCallBack param, string billType, DataTable dtDetail, out bool isCheckBatch)
        {
            // The out flag must be assigned before the early return on empty details, and it
            // starts as "posting allowed".
            isCheckBatch = true;
            List<ParamCallBackDetail> lstDetail = param.detail;
            // Errors are returned as text rather than thrown. The callers treat any non-empty
            // result as failure and roll back.
            if (lstDetail == null || lstDetail.Count == 0)
                return "回写单据明细为空";

            try
            {
                // Declaring a variable of the table type and selecting from it yields an empty
                // DataTable with exactly the TbType_Commission columns. Rows built below are
                // passed to the stored procedure through that table.
                string sql = "declare @p1 dbo.TbType_Commission; select * from @p1";
                DataTable dt = db.GetDataTable(sql);

                decimal TotalQty = 0;
                decimal TotalMoney = 0;
                List<string> lstPtypeID = new List<string>();
                // Collects the product ids of the existing lines for the unit lookup.
                foreach (DataRow dr in dtDetail.Rows)
                {
                    if (!lstPtypeID.Contains<object>(dr["ptypeid"])) lstPtypeID.Add(dr["ptypeid"].ToString());
                }
                var dtUnit = new DataTable();
                // Unit rows are fetched 30 product ids at a time. For example, 65 ids give pages
                // of 30, 30 and 5, and page 4 is empty and ends the loop.
                int PageIndex = 1;
                int PageSize = 30;

                DataTable dtTemp = new System.Data.DataTable();
                while (true)
                {
                    List<string> in_L = lstPtypeID.Skip((PageIndex - 1) * PageSize).Take(PageSize).ToList();
                    if (in_L == null || !in_L.Any()) break;
                    dtTemp = SyncFactory.GetProduct(shopID.ToString()).GetProductUnitByPtypeId(db, in_L.ToJoinSqlString());
                    if (dtTemp != null && dtTemp.Rows.Count > 0) dtUnit.Merge(dtTemp);
                    PageIndex++;
                }

                // If dtDetail had no rows, no ids were collected and this message is returned
                // before any dtDetail.Rows[0] access below.
                if (dtUnit == null || dtUnit.Rows.Count == 0)
                {
                    return ("未找到商品的单位信息");
                }

                // The warehouse of the first existing line, plus the callback's storageNo, select
                // the ERP config. Its KTypeId and CargoId are written to every rebuilt line.
                ParamConfig pcfg = new ParamConfig
                {
                    shopId = shopID,
                    storageNo = param.storageNo,
                    erpBillKtypeId = dtDetail.Rows[0]["KtypeId"].ToString()
                };

                param.raldalinConfigErp = new WMS().GetErpConfig(db, pcfg, param.RaldalinConfig);

                string rmk = "";
                // When false, products without batch management get blank production and valid
                // dates.
                bool isSetDate = IsSetDate(param.RaldalinConfig.ExtInfo);
                foreach (var detail in lstDetail)
                {
                    #region 根据ERP明细Id查数据
                    // Matching tries three filters in turn: ERP detail id with product code, then
                    // product code with unit name, then product code alone. Only the first
                    // matching row is used.
                    DataRow[] Drs = dtDetail.Select(string.Format("Id={0} and PUserCode='{1}'", detail.erpdetailId.ToInt32IfNull(), EscapeFilterValue(detail.skuNo)));
                    #endregion

                    #region 根据商品编号 单位名称查找数据
                    if (Drs == null || Drs.Count() <= 0)
                    {
                        Drs = dtDetail.Select("PUserCode='" + EscapeFilterValue(detail.skuNo) + "' and SaleUnitName='" + EscapeFilterValue(detail.assUnit) + "'");
                    }
                    #endregion

                    #region 根据商品编号查数据
                    if (Drs == null || Drs.Count() <= 0)
                    {
                        Drs = dtDetail.Select("PUserCode='" + EscapeFilterValue(detail.skuNo) + "'");
                    }
                    #endregion

                    #region 仍然找不到 表明商品没有在单据中
                    // No existing line has this product code, so the callback line is handled as a
                    // new product and posting is later blocked.
                    if (Drs == null || Drs.Count() <= 0)
                    {
                        // BTypeID is not part of the table type. It is added so drNew can carry
                        // it, and it is removed before the table reaches the stored procedure.
                        if (!dt.Columns.Contains("BTypeID")) dt.Columns.Add("BTypeID");
                        DataRow drNew = dt.NewRow();
                        drNew["STypeID"] = dtDetail.Rows[0]["STypeID"];
                        drNew["BillNumberId"] = dtDetail.Rows[0]["BillNumberId"].ToString();
                        drNew["BillType"] = billType;
                        drNew["BTypeID"] = dtDetail.Rows[0]["btypeid"];
                        decimal newDetailQty = detail.qty.ToDecimalIfNull(0);
                        AddNewCommissionbillDetail(db, shopID, detail, drNew);
                        // New products add their raw callback quantity to the bill total, but
                        // nothing to TotalMoney.
                        TotalQty += newDetailQty;
                        isCheckBatch = false;
                    }
                    #endregion

                    #region 找到数据
                    else if (Drs.Length > 0)
                    {
                        DataRow Dr = Drs[0];

                        // Picks the unit row for this product according to the callback line's
                        // unit data.
                        DataRow Unit = GetUnit((Dr["ptypeid"].ToString()), dtUnit, new List<ParamCallBackDetail>() { detail });

                        #region 获取商品批次信息
                        List<GoodsBatchQuery> listgbQuery = new List<GoodsBatchQuery>();
                        if (Dr["IfUseGoodsNum"].ToBoolean(false))
                        {
                            // For these two bill types the batch split comes from
                            // GetGoodsBatchInfoList, which may return several entries. Each entry
                            // becomes its own detail row.
                            if (billType == EntrustOutBillType || billType == BeEntrustInBackBillType)
                                listgbQuery = GetGoodsBatchInfoList(db, shopID, Dr, "", billType.ToInt32IfNull(0), detail);
                            else
                                listgbQuery.Add(new GoodsBatchQuery { JobNumber = detail.batchNumber, OutFactoryDate = detail.manufactureDate, UsefulEndDate = detail.validityDate, ptypeId = Dr["PtypeId"].ToString(), ktypeId = Dr["ktypeId"].ToString(), qty = detail.qty.ToDecimalIfNull(0), price = Dr["GoodsCostPrice"].ToDecimalIfNull(0), });
                        }
                        else
                        {
                            // Non-batch products still get one query entry, so the loop below
                            // always runs once for them.
                            listgbQuery.Add(new GoodsBatchQuery { JobNumber = "", OutFactoryDate = isSetDate ? detail.manufactureDate : "", UsefulEndDate = isSetDate ? detail.validityDate : "", ptypeId = Dr["PtypeId"].ToString(), ktypeId = Dr["ktypeId"].ToString(), qty = detail.qty.ToDecimalIfNull(0), price = Dr["GoodsCostPrice"].ToDecimalIfNull(0), });
                        }
                        #endregion

                        foreach (var dr in listgbQuery)
                        {
                            rmk = detail.remark;
                            #region 数量 单价 总额 重新计算
                            if (Dr["IfUseGoodsNum"].ToBoolean(false))
                            {
                                // When a batch entry's quantity differs from the callback line,
                                // the shared detail is rewritten into the base unit and the unit
                                // row is reselected. For example, 10 boxes with a batch entry of 4
                                // becomes qty "4", assQty "4", unitRate "1". Later entries compare
                                // against this updated quantity.
                                if (!dr.qty.Equals(detail.qty.ToDecimalIfNull(0)))
                                {
                                    detail.qty = dr.qty.ToString();
                                    detail.assQty = (dr.qty).ToString();
                                    detail.assUnit = detail.unit;
                                    detail.unitRate = "1";
                                    Unit = GetUnit((Drs[0]["ptypeid"].ToString()), dtUnit, new List<ParamCallBackDetail>() { detail });
                                }
                                // Once false, isCheckBatch stays false for the rest of the call.
                                isCheckBatch = isCheckBatch && !dr.productIsUpdate;
                            }

                            // The helper derives quantities, unit conversions, prices, discounts
                            // and tax amounts from the callback line, the existing row and the
                            // chosen unit. The columns below copy its results.
                            IxsaVanOrderTaxHelper back = new IxsaVanOrderTaxHelper(db, shopID).GetBackTaxHelper(detail, Dr, Unit);

                            DataRow nextRow = dt.NewRow();
                            // Identity, order-link and pricing-source columns come from the
                            // matched existing line Dr. Batch number and dates come from the batch
                            // entry.
                            nextRow["BillNumberId"] = Dr["BillNumberId"];
                            nextRow["BillType"] = billType;
                            nextRow["PtypeId"] = Dr["PtypeId"];
                            nextRow["Qty"] = back.qty;
                            nextRow["SalePrice"] = back.Price;
                            nextRow["Discount"] = back.disCount;
                            nextRow["DiscountPrice"] = back.disPrice;
                            nextRow["Jobno"] = Dr["jobnumber"];
                            nextRow["Total"] = back.disMoney;
                            nextRow["TaxPrice"] = back.TaxedPrice;
                            nextRow["TaxTotal"] = back.TaxedMoney;
                            nextRow["Comment"] = OrderImportUtil.SubOrderCommentLength(rmk, 255);
                            nextRow["OrderID"] = Dr["OrderID"];
                            nextRow["GoodsNumber"] = dr.JobNumber;
                            nextRow["ProduceDate"] = dr.OutFactoryDate;
                            nextRow["ValidDate"] = dr.UsefulEndDate;
                            nextRow["GoodsBTypeID"] = Dr["GoodsBTypeID"];
                            // GoodsCostPrice is assigned again further down from the existing
                            // line, and that later value is the one kept.
                            nextRow["GoodsCostPrice"] = dr.price;
                            nextRow["HandZeroCost"] = Dr["HandZeroCost"];
                            nextRow["Tax"] = back.tax;
                            nextRow["SaleTotal"] = back.SaleTotal;
                            // The warehouse and cargo come from the ERP config chosen for the
                            // storageNo, not from the existing line.
                            nextRow["KTypeID"] = param.raldalinConfigErp.KTypeId;
                            nextRow["STypeID"] = Dr["Stypeid"];
                            nextRow["TaxMoney"] = back.TaxMoney;
                            nextRow["NSalePrice"] = back.NSalePrice;
                            nextRow["NSaleTotal"] = back.NSaleTotal;
                            nextRow["NDiscountPrice"] = back.NDiscountPrice;
                            nextRow["NTotal"] = back.NTotal;
                            nextRow["NTaxPrice"] = back.NTaxPrice;
                            nextRow["NTaxTotal"] = back.NTaxTotal;
                            nextRow["NTaxMoney"] = back.NTaxMoney;
                            nextRow["CargoId"] = param.raldalinConfigErp.KtypeInfo.CargoId;
                            nextRow["UnitId"] = Dr["UnitID"];
                            nextRow["NUnitId"] = Dr["NUnitID"];
                            nextRow["NQty"] = back.nQty;
                            nextRow["UnitRate"] = back.unitRate;
                            nextRow["NUnitMsg"] = Dr["NUnitMsg"];
                            nextRow["MUnitId"] = back.MUnitID;
                            nextRow["MQty"] = back.MQty;
                            nextRow["MUnitRate"] = back.MUnitRate;
                            nextRow["MUnitMsg"] = Dr["MUnitMsg"];
                            nextRow["MSalePrice"] = back.MPrice;
                            nextRow["MDiscountPrice"] = back.MdisPrice;
                            nextRow["MTaxPrice"] = back.MTaxedPrice;
                            nextRow["CurMSalePrice"] = back.CurMSalePrice;
                            nextRow["CurMDiscountPrice"] = back.CurMDiscountPrice;
                            nextRow["CurMTaxPrice"] = back.CurMTaxPrice;
                            nextRow["ItemId"] = Dr["ItemId"];
                            nextRow["IsCombined"] = Dr["IsCombined"];
                            nextRow["PriceSource"] = Dr["PriceSource"];
                            nextRow["ReferPrice"] = Dr["ReferPrice"];
                            nextRow["PriceStyle"] = Dr["PriceStyle"];
                            // This is a placeholder. SetTabelShowOrder renumbers every row after
                            // all lines are built.
                            nextRow["ShowOrder"] = 0;
                            nextRow["IsUnit2"] = 0;
                            nextRow["InputCostPrice"] = Dr["InputCostPrice"].ToDecimalIfNull(0);
                            nextRow["CompleteQTY"] = Dr["CompleteQTY"].ToDecimalIfNull(0);
                            nextRow["GoodsCostPrice"] = Dr["GoodsCostPrice"].ToDecimalIfNull(0);
                            nextRow["InvoiceQty"] = Dr["InvoiceQty"].ToDecimalIfNull(0);
                            nextRow["InvoiceMoney"] = Dr["InvoiceMoney"].ToDecimalIfNull(0);
                            nextRow["NInvoiceMoney"] = Dr["NInvoiceMoney"].ToDecimalIfNull(0);
                            nextRow["CompleteTotal"] = Dr["CompleteTotal"].ToDecimalIfNull(0);
                            nextRow["NCompleteTotal"] = Dr["NCompleteTotal"].ToDecimalIfNull(0);
                            nextRow["OldID"] = Dr["OldID"];
                            nextRow["OldBillNumberId"] = Dr["OldBillNumberId"];
                            if (Dr["IfSerial"].ToBoolean(false))
                            {
                                // Serial numbers are resolved against the first line's STypeID. A
                                // changed product reported by the batch entry also blocks posting.
                                nextRow["Serial"] = GetSerial(db,1, detail.serialNo, dr, dtDetail.Rows[0]["STypeID"].ToString());
                                isCheckBatch = isCheckBatch && !dr.productIsUpdate;
                            }
                            else
                                nextRow["Serial"] = "";
                            dt.Rows.Add(nextRow);
                            // Totals use the helper's converted quantity and taxed amount, so they
                            // match the rows actually inserted.
                            TotalQty += back.qty;
                            TotalMoney += back.TaxedMoney;
                        }
                        #endregion
                    }
                    #endregion
                }

                // Raised when no row was built. It is caught by this method's own catch and
                // returned as text.
                if (dt == null || dt.Rows.Count == 0)
                {
                    throw new WMSException(-2, "组装明细错误");
                }
                SetTabelShowOrder(dt, "ShowOrder");
                if (dt.Columns.Contains("BTypeID")) dt.Columns.Remove("BTypeID");
                // Order matters: DelDraftQTY runs while the old lines still exist, then all lines
                // of the bill are deleted, and then the rebuilt set is inserted in one procedure
                // call.
                DelDraftQTY(db, dtDetail.Rows[0]["BillNumberId"].ToInt32IfNull(0), billType.ToInt32IfNull(0));
                db.ExecSQL(string.Format("delete commissionbill where BillNumberID = {0};", dtDetail.Rows[0]["BillNumberId"]));
                // The structured parameter binds dt to the TbType_Commission table type read at
                // the top of the method.
                db.AddInParam("tb", SqlDbType.Structured, "TbType_Commission", dt);
                db.ExecProc("Gp_InsertCommissionBillDT");
                bool isUpdateBillDate = IsBillDate(param.RaldalinConfig.ExtInfo);
                // Header totals are overwritten with the sums from this call, and TotalMoney goes
                // through ToKeepDecimalPlaces(2). BillDate is written from the callback date,
                // falling back to now, only when IsBillDate returns false.
                db.ExecSQL(string.Format("update BillIndex set  LastUpdateTime='{0}',totalqty = {1},totalmoney = {2},NTotalMoney= {3}{4} where billtype = {5} and Billcode = '{6}';",
                    System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), TotalQty, TotalMoney.ToKeepDecimalPlaces(2), TotalMoney.ToKeepDecimalPlaces(2), isUpdateBillDate ? "" : ",BillDate='" + param.billDate.ToDateStr(DateTime.Now) + "'", billType, (param.ERPBillNo ?? "").Replace("'", "''")));

                return "";
            }
            catch (Exception ex)
            {
                // Every failure, including the WMSException for an empty result, is reported to
                // the caller as a prefixed message.
                return "修改单据明细出错：" + ex.Message;
            }
        }
        #endregion

        #endregion
    }
}
