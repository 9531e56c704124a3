/*
 * Writes warehouse callback results back onto two kinds of draft ERP bills, received-gift and
 * given-gift, by replacing their detail lines and then optionally posting them. Each public
 * callback checks that the bill exists and is still a draft, and loads its current lines with
 * product and unit data. Inside one transaction it then calls its matching detail updater, which
 * maps each callback line onto a bill line, rebuilds the detail table through a table-valued
 * stored procedure and rewrites the header totals. After commit the callback refreshes draft
 * quantities and posts the bill when asked to; a failure at that stage is reported with the bill
 * already saved. The given-gift path also expands batch-tracked lines per batch and reports
 * whether product information changed, which blocks posting.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.QueryResult;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    /// <summary>
    /// 订单回调
    /// </summary>
    public partial class WMS : V992.WMS
    {
        /// <summary>
        /// 获赠单回调
        /// </summary>
        /// <param name="raldalinUpOrder"></param>
        /// <param name="param"></param>
        /// <returns>返回ERP单号</returns>
        public override string ReceiveOrderCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        { 
            // ExistsBill looks the bill up by ERP bill number and received-gift bill type; its
            // first row supplies the draft flag, BillNumberId, Comment and explain used further
            // down.
            DataTable dtBillIndex = ExistsBill(db, param.ERPBillNo, ReceiveOrderVchtype);
            if (dtBillIndex == null || dtBillIndex.Rows.Count == 0)
            {
                // Code -2 marks a missing bill; nothing has been written yet, so no rollback is
                // involved.
                throw new WMSException(-2, "WMS单号：" + param.WMSBillNo + ",未找到对应的获赠单：" + param.ERPBillNo);
            }
            //控制ERP单据已经过账的单据 不得回写
            if (dtBillIndex.Rows[0]["draft"].ToBoolean(false) == false)
            {
                // A bill whose draft flag is not true must not be overwritten, so the callback
                // stops with StopCallBack before any change is made.
                throw new WMSException(base.StopCallBack, "ERP单据已过账!");
            }
            try
            {
                // Loads the bill's current lines joined to their header, their product (code,
                // batch flag, serial flag) and the unit name of each line's MUnitID. PUserCode and
                // SaleUnitName are the columns the updater matches callback lines against. This
                // query runs before the transaction opens.
                DataTable dtDetail = db.GetDataTable("select a.*,p.UserCode as PUserCode,p.IfUseGoodsNum,p.IfSerial,b.etypeid,b.btypeid,b.Stypeid,b.BillDate,pu.FullName as SaleUnitName from givemebill a inner join BillIndex b on a.BillNumberId = b.BillNumberId " +
                    " inner join ptype p on a.PtypeId = p.typeId " +
                    " left join PType_Units pu ON a.MUnitID = pu.UnitsId" +
                    " where b.BillType = 126 and b.BillCode = '" + EscapeSqlValue(param.ERPBillNo) + "'");
                // The detail rebuild, header totals and summary update share this transaction, so
                // a failing line leaves the bill as it was.
                db.BeginTransaction();
                //更新单据明细
                string strResult = UpdateReceiveOrderDetail(db, shopID, param,ReceiveOrderVchtype, dtDetail);
                // The updater reports failure by returning a message rather than throwing,
                // including for exceptions it catches itself, so every detail-level failure
                // arrives here and is raised with code -1.
                if (!strResult.IsNullOrEmpty())
                {
                    raldalinUpOrder.Message = strResult;
                    // IsSync 3 together with Message records the failure on the upload record the
                    // caller passed in.
                    raldalinUpOrder.IsSync = 3;
                    throw new WMSException(-1, strResult);
                }
                //更新摘要
                UpdateBillSummaryOrComment(db, dtBillIndex.Rows[0]["BillNumberId"].ToInt32IfNull(0), param.RaldalinConfig.SummaryOrComment,
                                            strBackRemark + param.remark, dtBillIndex.Rows[0]["Comment"].ToString(),
                                            dtBillIndex.Rows[0]["explain"].ToString(), "BillIndex");
                // These two fields link the upload record to the WMS bill number and the ERP bill
                // number.
                raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
                db.CommitTransaction();
            }
            catch (WMSException ex)
            {
                // Rollback undoes the detail delete and insert; the original error code is kept
                // and only the message gets the failure prefix.
                db.RollbackTransaction();
                throw new WMSException(ex.ErrorCode, "单据回调失败。" + ex.Message);
            }
            catch (Exception ex)
            {
                // Any other exception, such as a database error, is reported with code -2.
                db.RollbackTransaction();
                throw new WMSException(-2, "单据回调失败。" + ex.Message);
            }
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
            //更改暂存量
            DraftQTY(db, dtBillIndex.Rows[0]["BillNumberId"].ToInt32IfNull(0), ReceiveOrderVchtype.ToInt32IfNull(0));
            #region 审核过账
            //自动审核过账 标记
            try
            {
                // IsBackToPass takes the callback's isDraft flag, the shop and the bill type to
                // decide on posting; the last argument is 1 here and 2 in the give path.
                if (IsBackToPass(db, param.isDraft, shopID, ReceiveOrderVchtype, 1))
                {
                    // Posting runs after commit and after DraftQTY refreshed the draft quantities,
                    // so the saved details stand even when posting fails.
                    BillCallBack(db, shopID, ReceiveOrderVchtype, param, dtBillIndex.Rows[0]["BillNumberID"].ToString());
                }
            }
            catch (Exception ex)
            {
                // The message starts with a note that the bill was saved, and the ERP bill number
                // travels with the exception so the caller still knows which bill holds the
                // callback data.
                throw new WMSException(StopCallBack, "单据保存成功，" + ex.Message, param.ERPBillNo);
            }
            #endregion
            // Success returns the ERP bill number the callback named; no new bill is created.
            return param.ERPBillNo;
        }
        /// <summary>
        /// 更新获赠单明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="dtDetail"></param>
        /// <returns>成功 返回空串 失败返回错误信息</returns>
        public virtual string UpdateReceiveOrderDetail(IDataBase db, int shopID, ParamCallBack param, string billType, DataTable dtDetail)
        {
            // A missing or empty detail list comes back as an error message; the caller then rolls
            // back before anything was deleted.
            List<ParamCallBackDetail> detail = param.detail;
            if (detail == null || detail.Count == 0)
            {
                return "回写单据明细为空";
            }
            try
            {
                // Declaring a variable of the TbType_GiveMe table type and selecting from it
                // yields an empty DataTable with exactly that type's columns, the shape passed to
                // the insert procedure below.
                string sqlSelect = "declare @p1 dbo.TbType_GiveMe; select * from @p1";
                DataTable dtTemp = db.GetDataTable(sqlSelect);
                // Both totals accumulate over the rows built below and later overwrite the
                // header's totalqty and totalmoney.
                decimal totalqty = 0;
                decimal totalMount = 0;
                List<string> lstPtypeIds = new List<string>();
                // Gathers the product ids of the bill's lines so units for all of them are fetched
                // in one query.
                foreach (DataRow dr in dtDetail.Rows)
                {
                    if (!lstPtypeIds.Contains(dr["ptypeid"]))
                    {
                        lstPtypeIds.Add(dr["ptypeid"].ToString());
                    }
                }
                //获取商品对应的单位
                DataTable dtProductUnit = SyncFactory.GetProduct(shopID.ToString()).GetProductUnitByPtypeId(db,
                    lstPtypeIds.ToJoinSqlString());
                // Without unit rows no line can be converted, so the whole callback fails.
                if (dtProductUnit == null || dtProductUnit.Rows.Count == 0)
                {
                    return "未找到商品的单位信息";
                }
                // Caches the last resolved warehouse and cargo location; it is reused while the
                // bill line's KtypeId and CargoId equal the cached values.
                KtypeInfo erpKtypeInfo = new KtypeInfo();
                // Read once per call: when off, batch number and dates sent for products without
                // batch tracking are discarded.
                bool isSetDate = IsSetDate(param.RaldalinConfig.ExtInfo);
                foreach (ParamCallBackDetail json in detail)
                {
                    //查找单据明细中对应的明细信息
                    DataRow[] drIds = dtDetail.Select(string.Format("Id={0} and PUserCode='{1}'", json.erpdetailId.ToInt32IfNull(0), json.skuNo));
                    if (drIds == null || drIds.Length <= 0)
                    {
                        drIds = dtDetail.Select("PUserCode='" + json.skuNo + "' and SaleUnitName='" + json.assUnit + "'");
                    }
                    if (drIds == null || drIds.Length <= 0)
                    {
                        drIds = dtDetail.Select("PUserCode='" + json.skuNo + "'");
                    }
                    if (drIds == null || drIds.Length <= 0)
                    {
                        // A product code absent from the bill aborts the whole callback.
                        return "明细中找不到商品编号:" + json.skuNo;
                    }
                    if (drIds.Length >= 1)
                    {
                        DataRow drDetail = drIds[0];
                        // 是否使用批次
                        if (drIds[0]["IfUseGoodsNum"].ToBoolean(false)
                            && json.batchNumber.IsNullOrEmpty())
                        {
                            // A batch-tracked product must come back with a batch number; the
                            // message names the bill line by its ShowOrder.
                            return string.Format("第{0}行商品回写批次为空", drIds[0]["ShowOrder"]);
                        }
                        // Resolves, from the units loaded above, the unit row of this product that
                        // the callback line refers to.
                        DataRow drUnit = GetUnit(drIds[0]["ptypeid"].ToString(), dtProductUnit, new List<ParamCallBackDetail>() { json });
                        //单位换算重算金额等
                        IxsaVanOrderTaxHelper fxHelper = new IxsaVanOrderTaxHelper(db, shopID).GetBackTaxHelper(json, drDetail, drUnit);
                        DataRow drTemp = dtTemp.NewRow();
                        // Tells the insert procedure which detail table this row belongs to.
                        drTemp["DbName"] = "GivemeBill";//指定Sql的Database
                        drTemp["BillNumberID"] = drDetail["BillNumberID"];
                        // The warehouse lookup runs only when this line's KtypeId or CargoId
                        // differs from the cache; if the configured warehouse differs from the
                        // bill's own, the comparison fails every time and the lookup repeats for
                        // each line.
                        if (erpKtypeInfo.KtypeID != drDetail["KtypeId"].ToString()
                            || erpKtypeInfo.CargoId != drDetail["CargoId"].ToString())
                        {
                            ParamConfig configHelper = new ParamConfig();
                            configHelper.shopId = shopID;
                            configHelper.storageNo = json.storageNo;
                            configHelper.erpBillKtypeId = drDetail["KtypeId"].ToString();
                            // GetErpConfig maps the WMS storage number and the bill line's
                            // warehouse to the ERP warehouse and cargo location written to the
                            // row.
                            RaldalinConfigErp tempconfig = GetErpConfig(db, configHelper, param.RaldalinConfig);
                            if (tempconfig == null || tempconfig.KTypeId.IsNullOrEmpty())
                            {
                                // Thrown here but caught by this method's own catch, so it reaches
                                // the caller as a returned message.
                                throw new WMSException(-2, "未找到编号为[" + json.storageNo + "]的仓库信息");
                            }
                            erpKtypeInfo = tempconfig.KtypeInfo;
                        }
                        drTemp["KTypeId"] = erpKtypeInfo.KtypeID;                 // 所属仓库内码
                        drTemp["PTypeId"] = drDetail["PTypeId"];                  // 所属商品内码
                        drTemp["Qty"] = fxHelper.qty;                             // 数量
                        // Keeps the line's original comment and appends the callback remark when
                        // one is given.
                        drTemp["Comment"] = drDetail["Comment"]?.ToString() + (json.remark.IsNullOrEmpty() ? "" : " 回写：" + json.remark);                             // 备注
                        drTemp["intIsUnit2"] = drDetail["IsUnit2"];               // 是否使用件数（0默认按单位、1按件数）
                        // Products without serial tracking pass quantity 0, so no serial numbers
                        // are taken for them.
                        drTemp["Serial"] = GetSerial(!drIds[0]["IfSerial"].ToBoolean(false) ? 0 : fxHelper.qty,
                                                    json.serialNo);                 // 序列号                            
                        drTemp["InputCostPrice"] = drDetail["InputCostPrice"];    // 批次成本供参考  录入时根据批次带出的成本

                        // For products without batch tracking the batch number and dates survive
                        // only when IsSetDate is on; the callback object itself is changed.
                        if (!drIds[0]["IfUseGoodsNum"].ToBoolean(false))
                        {
                            json.batchNumber = isSetDate ? json.batchNumber : "";
                            json.manufactureDate = isSetDate ? json.manufactureDate : "";
                            json.validityDate = isSetDate ? json.validityDate : "";
                        }
                        // Missing batch fields are written as empty strings.
                        drTemp["ProduceDate"] = json.manufactureDate ?? "";       // 生产日期
                        drTemp["ValidDate"] = json.validityDate ?? "";            // 有效期至
                        drTemp["GoodsNumber"] = json.batchNumber ?? "";           // 批次号
                        drTemp["GoodsBTypeID"] = drDetail["GoodsBTypeID"];        // 业务类型
                        drTemp["GoodsCostPrice"] = drDetail["GoodsCostPrice"];    //批次成本  录入时要与批次成本一致
                        drTemp["HandZeroCost"] = drDetail["HandZeroCost"];        // 是否手工修改过零成本金额
                        drTemp["STypeId"] = drDetail["STypeId"];                  // 业务员（从业务资料带过来的）
                        drTemp["UnitId"] = fxHelper.baseUnitId;                   // 单位编号
                        drTemp["NUnitId"] = fxHelper.nUnitID;                     // 辅单位编号
                        drTemp["NQty"] = fxHelper.nQty;                           // 辅数量
                        drTemp["UnitRate"] = fxHelper.unitRate;                   // 换算率
                        drTemp["NUnitMsg"] = drDetail["NUnitMsg"];                // 辅单位描述
                        drTemp["MUnitId"] = fxHelper.MUnitID;                     // 主单位编号
                        drTemp["MQty"] = fxHelper.MQty;                           // 主数量
                        drTemp["MUnitRate"] = fxHelper.MUnitRate;                 // 主换算率
                        drTemp["MUnitMsg"] = drDetail["MUnitMsg"];                // 主单位描述
                        drTemp["CargoId"] = erpKtypeInfo.CargoId;                 // 仓位编号
                        drTemp["ItemId"] = 0;                                     // 项目编号
                        drTemp["IsCombined"] = drDetail["IsCombined"];            // 是否组合行明细 组装单上，产品行=2，组件行=1 普通单据都=0
                        // Placeholder only; SetTabelShowOrder numbers the rows before the insert.
                        drTemp["ShowOrder"] = 0;                                  // 显示行号 单据保存后会自动重新设置
                        dtTemp.Rows.Add(drTemp);
                        // Example: lines of 2 and 3 units with taxed money 10.5 and 20 give
                        // totalqty 5 and totalMount 30.5.
                        totalqty = totalqty + fxHelper.qty;
                        totalMount = totalMount + fxHelper.TaxedMoney;
                    }
                }
                if (dtTemp == null || dtTemp.Rows.Count == 0)
                {
                    throw new WMSException(-2, "组装明细错误");
                }
                // Numbers the new rows in the order they were added, which follows the callback's
                // line order.
                SetTabelShowOrder(dtTemp, "ShowOrder");
                //删除暂存量
                DelDraftQTY(db, dtDetail.Rows[0]["BillNumberId"].ToInt32IfNull(0), billType.ToInt32IfNull(0));
                //删除单据明细
                db.ExecSQL(string.Format("delete GivemeBill where BillNumberID = {0};", dtDetail.Rows[0]["BillNumberId"]));
                //插入 单据明细
                db.AddInParam("tb", System.Data.SqlDbType.Structured, "TbType_GiveMe", dtTemp);
                // The stored procedure inserts every row of the table-valued parameter; the old
                // lines and draft quantities were removed just above in the same transaction, so a
                // failure here restores them on rollback.
                db.ExecProc("Gp_InsertGivemeBillDT");
                #region 更新总数量
                // When IsBillDate is on the BillDate clause is left empty and the bill keeps its
                // date; otherwise BillDate takes the callback date, with the current time passed
                // as the fallback.
                bool isBillDate = IsBillDate(param.RaldalinConfig.ExtInfo);
                // Header totals are replaced with the sums of the new rows; the money sum is
                // rounded to two places and written to both totalmoney and NTotalMoney.
                db.ExecSQL(string.Format("update BillIndex set  LastUpdateTime='{0}',totalqty = {1},totalmoney = {2},NTotalMoney= {3}{4} where billtype = {5} and Billcode = '{6}';",
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), totalqty, totalMount.ToKeepDecimalPlaces(2), totalMount.ToKeepDecimalPlaces(2),
                    isBillDate ? "" : ",BillDate='" + param.billDate.ToDateStr(DateTime.Now) + "'",
                    billType, EscapeSqlValue(param.ERPBillNo)));
                #endregion
                // An empty string tells the caller the update succeeded.
                return "";
            }
            catch (Exception ex)
            {
                // Every exception, including the WMSException thrown above, becomes a message, so
                // the caller raises it with code -1 rather than the original code.
                return "修改单据明细出错：" + ex.Message;
            }
        }
        /// <summary>
        /// 赠送单回调
        /// </summary>
        /// <param name="raldalinUpOrder"></param>
        /// <param name="param"></param>
        /// <returns>返回ERP单号</returns>
        public override string GiveOrderCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            // Same existence and draft checks as the receive path, against the given-gift bill
            // type.
            DataTable dtBillIndex = ExistsBill(db, param.ERPBillNo, GiveOrderVchtype);
            if (dtBillIndex == null || dtBillIndex.Rows.Count == 0)
            {
                throw new WMSException(-2, "WMS单号：" + param.WMSBillNo + ",未找到对应的赠送单：" + param.ERPBillNo);
            }
            //控制ERP单据已经过账的单据 不得回写
            if (dtBillIndex.Rows[0]["draft"].ToBoolean(false) == false)
            {
                throw new WMSException(base.StopCallBack, "ERP单据已过账!");
            }
            // Starts true and is then set through the updater's out parameter; false means a batch
            // or serial lookup reported a product change, which blocks automatic posting.
            bool blUpdateInfo = true;
            try
            {
                // Same shape of query as the receive path, over givebill lines.
                DataTable dtDetail = db.GetDataTable("select a.*,p.UserCode as PUserCode,p.IfUseGoodsNum,p.IfSerial,b.etypeid,b.btypeid,b.Stypeid,b.BillDate,pu.FullName as SaleUnitName from givebill a inner join BillIndex b on a.BillNumberId = b.BillNumberId " +
                    " inner join ptype p on a.PtypeId = p.typeId" +
                    " left join PType_Units pu ON a.MUnitID = pu.UnitsId" +
                    " where b.BillType = 139 and b.BillCode = '" + EscapeSqlValue(param.ERPBillNo) + "'");
                db.BeginTransaction();
                //更新单据明细
                string strResult = UpdateGiveOrderDetail(db, shopID, param, GiveOrderVchtype, dtDetail,out blUpdateInfo);
                // As in the receive path, a returned message is recorded on the upload record and
                // raised with code -1, which rolls back the transaction.
                if (!strResult.IsNullOrEmpty())
                {
                    raldalinUpOrder.Message = strResult;
                    raldalinUpOrder.IsSync = 3;
                    throw new WMSException(-1, strResult);
                }
                //更新摘要
                UpdateBillSummaryOrComment(db, dtBillIndex.Rows[0]["BillNumberId"].ToInt32IfNull(0), param.RaldalinConfig.SummaryOrComment,
                                            strBackRemark + param.remark, dtBillIndex.Rows[0]["Comment"].ToString(),
                                            dtBillIndex.Rows[0]["explain"].ToString(), "BillIndex");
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
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
            //更改暂存量
            DraftQTY(db, dtBillIndex.Rows[0]["BillNumberId"].ToInt32IfNull(0), GiveOrderVchtype.ToInt32IfNull(0));
            #region 审核过账
            //自动审核过账 标记
            try
            {
                // The last argument 2 sets this call apart from the receive path's 1.
                bool blUpdate = IsBackToPass(db, param.isDraft, shopID, GiveOrderVchtype, 2);
                if (blUpdate && !blUpdateInfo)
                {
                    // Posting is wanted but product data changed, so the bill stays unposted; this
                    // throw is caught just below and re-raised with the saved-successfully prefix.
                    throw new WMSException(base.StopCallBack, "未过账。单据存在商品的信息修改", param.ERPBillNo);
                }
                else if (blUpdate)
                {
                    // Posting only happens when every batch and serial lookup left product data
                    // unchanged.
                    BillCallBack(db, shopID, GiveOrderVchtype, param, dtBillIndex.Rows[0]["BillNumberID"].ToString());
                }
            }
            catch (Exception ex)
            {
                // Any posting failure, including the block above, is reported with the bill
                // already saved and its ERP number attached.
                throw new WMSException(StopCallBack, "单据保存成功，" + ex.Message, param.ERPBillNo);
            }
            #endregion
            return param.ERPBillNo;
        }
        /// <summary>
        /// 更新赠送单明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="dtDetail"></param>
        /// <returns>成功 返回空串 失败返回错误信息</returns>
        public virtual string UpdateGiveOrderDetail(IDataBase db, int shopID, ParamCallBack param,string billType, DataTable dtDetail, out bool isCheckBatch)
        {
            // Assigned before any return so the out value is defined on every path; only the batch
            // and serial lookups below can clear it.
            isCheckBatch = true;
            List<ParamCallBackDetail> detail = param.detail;
            if (detail == null || detail.Count == 0)
            {
                return "回写单据明细为空";
            }
            try
            {
                // Empty DataTable carrying the columns of the TBType_Give table type.
                string sqlSelect = "declare @p1 dbo.TBType_Give; select * from @p1";
                DataTable dtTemp = db.GetDataTable(sqlSelect);
                decimal totalqty = 0;
                decimal totalMount = 0;
                List<string> lstPtypeIds = new List<string>();
                foreach (DataRow dr in dtDetail.Rows)
                {
                    if (!lstPtypeIds.Contains(dr["ptypeid"]))
                    {
                        lstPtypeIds.Add(dr["ptypeid"].ToString());
                    }
                }
                //获取商品对应的单位
                DataTable dtProductUnit = SyncFactory.GetProduct(shopID.ToString()).GetProductUnitByPtypeId(db,
                    lstPtypeIds.ToJoinSqlString());
                if (dtProductUnit == null || dtProductUnit.Rows.Count == 0)
                {
                    return "未找到商品的单位信息";
                }
                KtypeInfo erpKtypeInfo = new KtypeInfo();
                // Holds the current callback line's remark, which becomes the row comment in place
                // of the bill line's own comment.
                string strRemark = "";
                bool isSetDate = IsSetDate(param.RaldalinConfig.ExtInfo);
                foreach (ParamCallBackDetail json in detail)
                {
                    strRemark = json.remark;
                    //查找单据明细中对应的明细信息
                    DataRow[] drIds = dtDetail.Select(string.Format("Id={0} and PUserCode='{1}'", json.erpdetailId.ToInt32IfNull(0),json.skuNo));
                    if (drIds == null || drIds.Length <= 0)
                    {
                        drIds = dtDetail.Select("PUserCode='" + json.skuNo + "' and SaleUnitName='" + json.assUnit + "'");
                    }
                    if (drIds == null || drIds.Length <= 0)
                    {
                        drIds = dtDetail.Select("PUserCode='" + json.skuNo + "'");
                    }
                    if (drIds == null || drIds.Length <= 0)
                    {
                        return "明细中找不到商品编号:" + json.skuNo;
                    }
                    if (drIds.Length >= 1)
                    {
                        DataRow drDetail = drIds[0];
                        DataRow drUnit = GetUnit(drIds[0]["ptypeid"].ToString(), dtProductUnit, new List<ParamCallBackDetail>() { json });
                        // Each entry becomes one detail row, so one callback line turns into
                        // several rows when its quantity spans several batches.
                        List<GoodsBatchQuery> lstbatch = new List<GoodsBatchQuery>();
                        // 是否使用批次
                        if (drIds[0]["IfUseGoodsNum"].ToBoolean(false))
                        {
                            // GetGoodsBatchInfoList returns the batches to draw from for this
                            // line, each with its own quantity, price, dates and productIsUpdate
                            // flag.
                            lstbatch = GetGoodsBatchInfoList(db, shopID, drDetail, ""
                                    , billType.ToInt32IfNull(0), json);

                        }
                        else
                        {
                            // Without batch tracking a single entry carries the whole callback
                            // quantity at the bill line's GoodsCostPrice, with dates kept only
                            // when IsSetDate is on.
                            lstbatch.Add(new GoodsBatchQuery()
                            {
                                JobNumber = "",
                                OutFactoryDate = isSetDate ? json.manufactureDate : "",
                                UsefulEndDate = isSetDate ? json.validityDate : "",
                                ptypeId = drDetail["PtypeId"].ToString(),
                                ktypeId = drDetail["ktypeId"].ToString(),
                                qty = json.qty.ToDecimalIfNull(0),
                                price = drIds[0]["GoodsCostPrice"].ToDecimalIfNull(0)
                            });
                        }
                        foreach (GoodsBatchQuery temp in lstbatch)
                        {
                            if (drIds[0]["IfUseGoodsNum"].ToBoolean(false))
                            {
                                // When a batch covers only part of the line, the callback line is
                                // rewritten to that batch's quantity in the base unit with rate 1
                                // and its unit is resolved again. Example: 10 split into batches
                                // of 6 and 4 sets qty to 6, then to 4, so each row is priced for
                                // its own batch; the change persists on the callback object.
                                if (!temp.qty.Equals(json.qty.ToDecimalIfNull(0)))
                                {
                                    json.qty = temp.qty.ToString();
                                    json.assQty = temp.qty.ToString();
                                    json.assUnit = json.unit;
                                    json.unitRate = "1";                                    
                                    drUnit = GetUnit(drIds[0]["ptypeid"].ToString(), dtProductUnit, new List<ParamCallBackDetail>() { json });
                                }
                                // Once any batch reports a product change, isCheckBatch stays
                                // false for the rest of the call.
                                isCheckBatch = isCheckBatch && !temp.productIsUpdate;
                            }
                            DataRow drTemp = dtTemp.NewRow();
                            //单位换算重算金额等
                            IxsaVanOrderTaxHelper fxHelper = new IxsaVanOrderTaxHelper(db, shopID).GetBackTaxHelper(json, drDetail, drUnit);
                            drTemp["DbName"] = "givebill";//指定Sql的Database
                            drTemp["BillNumberID"] = drDetail["BillNumberID"];
                            if (erpKtypeInfo.KtypeID != drDetail["KtypeId"].ToString()
                                || erpKtypeInfo.CargoId != drDetail["CargoId"].ToString())
                            {
                                ParamConfig configHelper = new ParamConfig();
                                configHelper.shopId = shopID;
                                configHelper.storageNo = json.storageNo;
                                configHelper.erpBillKtypeId = drDetail["KtypeId"].ToString();
                                RaldalinConfigErp tempconfig = GetErpConfig(db, configHelper, param.RaldalinConfig);
                                if (tempconfig == null || tempconfig.KTypeId.IsNullOrEmpty())
                                {
                                    throw new WMSException(-2, "未找到编号为[" + json.storageNo + "]的仓库信息");
                                }
                                erpKtypeInfo = tempconfig.KtypeInfo;
                            }
                            drTemp["KTypeId"] = erpKtypeInfo.KtypeID;                     // 所属仓库内码
                            drTemp["PTypeId"] = drDetail["PTypeId"];                  // 所属商品内码
                            drTemp["Qty"] = fxHelper.qty;                          // 数量
                            // The row comment is the callback remark cut to at most 255
                            // characters.
                            drTemp["Comment"] = OrderImportUtil.SubOrderCommentLength(strRemark, 255);                             // 备注
                            drTemp["intIsUnit2"] = drDetail["IsUnit2"];               // 是否使用件数（0默认按单位、1按件数）
                            //是否使用序列号
                            if (drIds[0]["IfSerial"].ToBoolean(false))
                            {
                                // Serial numbers are drawn per batch entry with count 1, and this
                                // lookup can also flag a product change.
                                drTemp["Serial"] = GetSerial(db, 1, json.serialNo, temp, drDetail["STypeId"].ToString());
                                isCheckBatch = isCheckBatch && !temp.productIsUpdate;
                            }
                            else
                            {
                                drTemp["Serial"] = "";
                            }
                            drTemp["InputCostPrice"] = drDetail["InputCostPrice"];                                                     // 批次成本供参考  录入时根据批次带出的成本


                            //需提供批次信息
                            drTemp["GoodsNumber"] = temp.JobNumber; // 批次号
                            drTemp["ProduceDate"] = temp.OutFactoryDate;// 生产日期
                            drTemp["ValidDate"] = temp.UsefulEndDate;//有效期至

                            drTemp["GoodsBTypeID"] = drDetail["GoodsBTypeID"];                                                    // 业务类型
                            // Cost comes from the batch entry rather than the bill line, so each
                            // batch row carries its own cost.
                            drTemp["GoodsCostPrice"] = temp.price;                    //批次成本  录入时要与批次成本一致
                            drTemp["HandZeroCost"] = drDetail["HandZeroCost"];                      // 是否手工修改过零成本金额
                            drTemp["STypeId"] = drDetail["STypeId"];                                 // 业务员（从业务资料带过来的）
                            drTemp["UnitId"] = fxHelper.baseUnitId;                             // 单位编号
                            drTemp["NUnitId"] = fxHelper.nUnitID;                               // 辅单位编号
                            drTemp["NQty"] = fxHelper.nQty;                                     // 辅数量
                            drTemp["UnitRate"] = fxHelper.unitRate;                             // 换算率
                            drTemp["NUnitMsg"] = drDetail["NUnitMsg"];                                    // 辅单位描述
                            drTemp["MUnitId"] = fxHelper.MUnitID;                                 // 主单位编号
                            drTemp["MQty"] = fxHelper.MQty;                                       // 主数量
                            drTemp["MUnitRate"] = fxHelper.MUnitRate;                            // 主换算率
                            drTemp["MUnitMsg"] = drDetail["MUnitMsg"];                                // 主单位描述
                            drTemp["CargoId"] = erpKtypeInfo.CargoId;                 // 仓位编号
                            // The project id is kept from the bill line, while the receive path
                            // writes 0.
                            drTemp["ItemId"] = drDetail["ItemId"];                                   // 项目编号
                            drTemp["IsCombined"] = drDetail["IsCombined"];                                // 是否组合行明细 组装单上，产品行=2，组件行=1 普通单据都=0
                            drTemp["ShowOrder"] = 0;                                         // 显示行号 单据保存后会自动重新设置
                            dtTemp.Rows.Add(drTemp);
                            // Totals add every batch row, so a split line contributes the sum of
                            // its parts to the header.
                            totalqty = totalqty + fxHelper.qty;
                            totalMount = totalMount + fxHelper.TaxedMoney;
                        }
                    }
                }
                if (dtTemp == null || dtTemp.Rows.Count == 0)
                {
                    throw new WMSException(-2, "组装明细错误");
                }
                SetTabelShowOrder(dtTemp, "ShowOrder");
                //删除暂存量
                DelDraftQTY(db, dtDetail.Rows[0]["BillNumberId"].ToInt32IfNull(0), billType.ToInt32IfNull(0));
                //删除单据明细
                db.ExecSQL(string.Format("delete givebill where BillNumberID = {0};", dtDetail.Rows[0]["BillNumberId"]));
                //插入 单据明细
                db.AddInParam("details", SqlDbType.Structured, "TbType_Give", dtTemp);
                // Inserts the rebuilt rows after the old givebill lines and draft quantities were
                // removed inside the caller's transaction.
                db.ExecProc("GP_InsertGiveBillDT");
                #region 更新总数量
                // Same BillDate rule as the receive path: the date is kept when IsBillDate is on,
                // otherwise replaced by the callback date.
                bool isBillDate = IsBillDate(param.RaldalinConfig.ExtInfo);
                db.ExecSQL(string.Format("update BillIndex set  LastUpdateTime='{0}',totalqty = {1},totalmoney = {2},NTotalMoney= {3}{4} where billtype = {5} and Billcode = '{6}';",
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), totalqty, totalMount.ToKeepDecimalPlaces(2), totalMount.ToKeepDecimalPlaces(2),
                    isBillDate ? "" : ",BillDate='" + param.billDate.ToDateStr(DateTime.Now) + "'",
                    billType, EscapeSqlValue(param.ERPBillNo)));
                #endregion
                return "";
            }
            catch (Exception ex)
            {
                // Any exception becomes a returned message, which the caller raises with code -1.
                return "修改单据明细出错：" + ex.Message;
            }
        }
        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSqlValue(string value)
        {
            // Null becomes an empty string so the formatted query still contains a literal.
            if (value == null)
            {
                return "";
            }
            // Doubles each single quote so the value stays inside its quoted literal; for example
            // A'B becomes A''B.
            return value.Replace("'", "''");
        }
    }
}
