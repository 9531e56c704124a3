/*
 * Handles warehouse callbacks for two kinds of draft ERP bills, assembly/disassembly bills and
 * sale goods exchange bills, overriding the V992 WMS behaviour. Each callback checks that the bill
 * exists and is still a draft, and loads its detail lines for one direction (in or out) with
 * product and unit data. Inside one transaction it either applies custom-field updates or rebuilds
 * the detail lines from the WMS detail, then rewrites the bill remark. After commit it may post
 * the bill when the warehouse reports it as approved; any failure there is reported as "saved, not
 * posted" with the StopCallBack code. UpdateDisAndAssOrderDetail performs the rebuild for the
 * assembly bill; the exchange callback uses UpdateSaleGoodsExchangeDetail for the same step.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.QueryResult;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    public partial class WMS : global::RALDALIN.Client.Business.Sync.ERP.Version.A8.V992.WMS
    {
        /// <summary>
        /// 组装拆卸单回调
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="raldalinUpOrder"></param>
        /// <param name="param">回调参数</param>
        /// <param name="orderType">单据类型 1入库 2出库</param>
        /// <returns></returns>
        public override string DisAndAssOrderCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param, int orderType)
        {
            // The bill must exist and its draft flag must be true; a posted bill stops the
            // callback before anything is read or written.
            var billTable = this.ExistsBill(db, param.ERPBillNo, DisAndAssVchtype);
            if (billTable == null || billTable.Rows.Count == 0) throw new WMSException(-2, string.Format("WMS单号：{0},未找到对应的生产拆装单：{1}", param.WMSBillNo, param.ERPBillNo));
            if (!billTable.Rows[0]["draft"].ToBoolean())
            {
                throw new WMSException(StopCallBack, "ERP单据已过账!");
            }
            var billNumberId = billTable.Rows[0]["BillNumberId"].ToInt32IfNull();

            bool isCheckBatch = true;

            Dictionary<string, string> dicUpdateFields;
            // dicUpdateFields comes back through the out parameter; together with customTable it
            // decides below whether custom-field values are written instead of rebuilding the
            // detail lines.
            var customTable = this.GetCustomFieldDetailsTable(db, param, billNumberId, DisAndAssVchtype.ToInt32IfNull(), out dicUpdateFields);

            // orderType 2 selects outbound lines ("O"); every other value selects inbound lines
            // ("I"). Only the lines of that direction are loaded, replaced and totalled.
            var orderInOut = orderType == 2 ? "O" : "I";
            string sql = "select a.*,p.UserCode as PUserCode,p.IfUseGoodsNum,p.IfSerial,b.etypeid,b.btypeid,b.Stypeid,b.BillDate,pu.FullName as SaleUnitName from disassemblebill a inner join BillIndex b on a.BillNumberId = b.BillNumberId "
                       + " inner join ptype p on a.PtypeId = p.typeId "
                       + " left join PType_Units pu ON a.MUnitID = pu.UnitsId "
                       + "where b.BillType = 16 and b.BillCode = '" + EscapeSqlValue(param.ERPBillNo) + "' and a.inorout='" + orderInOut + "' ";
            DataTable dtDetail = db.GetDataTable(sql);
            dtDetail.TableName = "disassemblebill";

            //获取商品单位的信息
            List<string> ptypeids = new List<string>();
            // Collects each distinct product id from the loaded lines so that unit data is fetched
            // once for all of them.
            foreach (DataRow dr in dtDetail.Rows)
            {
                if (!ptypeids.Contains(dr["ptypeid"]))
                {
                    ptypeids.Add(dr["ptypeid"].ToString());
                }
            }
            var unitTable = SyncFactory.GetProduct(shopID.ToString()).GetProductUnitByPtypeId(db, ptypeids.ToJoinSqlString());
            // An empty unit table aborts before the transaction starts. This also happens when the
            // bill has no lines in the chosen direction, since no product ids are then collected.
            if (unitTable == null || unitTable.Rows.Count == 0)
            {
                throw new WMSException(-2, "未找到商品的单位信息");
            }

            try
            {

                db.BeginTransaction();
                if (customTable != null && customTable.Rows.Count > 0 && dicUpdateFields != null && dicUpdateFields.Count > 0)
                {

                    // On the custom-field path the detail lines are not rebuilt and the remark is
                    // not changed, and isCheckBatch stays true.
                    this.UpdateCustomFieldDetails(db, param, orderType, DisAndAssVchtype, dicUpdateFields, customTable, dtDetail, unitTable);
                }
                else
                {
                    //修改明细
                    string result = this.UpdateDisAndAssOrderDetail(db, shopID, param, orderInOut, dtDetail, unitTable, out isCheckBatch);
                    // A non-empty string from the detail update means it already rolled back its
                    // own work. Marking the order BackFail before throwing keeps that state on
                    // raldalinUpOrder after the outer rollback.
                    if (!result.IsNullOrEmpty())
                    {
                        raldalinUpOrder.Message = result;
                        raldalinUpOrder.IsSync = (int)EnumUpOrderStatus.FailSync;//标识单据回调失败
                        throw new WMSException(-1, result);
                    }
                    // Runs after the detail rebuild, which calls DelDraftQTY before deleting the
                    // old lines, so the draft quantities are recalculated from the new lines.
                    DraftQTY(db, billNumberId, DisAndAssVchtype.ToInt32IfNull());
                    if (orderType == (int)EnumUpOderType.XSTHD)
                    {
                        // The back remark marker is added only when neither Comment nor explain
                        // already contains it; otherwise a single space is used, so repeated
                        // callbacks do not stack the marker.
                        var tmepComment = (billTable.Rows[0]["Comment"].ToString().Contains(strBackRemark) ||
                            billTable.Rows[0]["explain"].ToString().Contains(strBackRemark))
                            ? " " : strBackRemark;
                        // Merges the WMS remark into the existing comment. Example: Comment "A"
                        // with remark "B" gives "A B", while a remark already inside Comment (or a
                        // null remark) leaves Comment unchanged.
                        param.remark = billTable.Rows[0]["Comment"].ToString().Contains(param.remark ?? "") ?
                            billTable.Rows[0]["Comment"].ToString() : billTable.Rows[0]["Comment"].ToString() + " " + param.remark;
                        UpdateBillSummaryOrComment(db, billNumberId, param.RaldalinConfig.SummaryOrComment, tmepComment + param.remark,
                            billTable.Rows[0]["Comment"].ToString(),
                            billTable.Rows[0]["explain"].ToString());
                    }
                    else
                    {
                        UpdateBillSummaryOrComment(db, billNumberId, param.RaldalinConfig.SummaryOrComment,
                            strBackRemark + param.remark,
                            billTable.Rows[0]["Comment"].ToString(),
                            billTable.Rows[0]["explain"].ToString());
                    }
                }

                raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
                // Commits the detail rewrite and remark update together; posting happens only
                // after this, in a separate step.
                db.CommitTransaction();
            }
            catch (WMSException ex)
            {
                // WMSException keeps its own error code when rethrown; any other exception is
                // mapped to -2. Both get the "callback failed" prefix.
                db.RollbackTransaction();
                throw new WMSException(ex.ErrorCode, "单据回调失败。" + ex.Message);
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                throw new WMSException(-2, "单据回调失败。" + ex.Message);
            }

            //------------更新成功后--------------
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;

            //------------若仓库回传已审核，审核单据--------
            try
            {
                // Posting is attempted only if the config and the WMS draft flag allow it, and
                // CheckDisAndAssOrderToPass then decides whether this order type may pass.
                bool isCheckToPass = this.IsBackToPass(db, param.isDraft, shopID, DisAndAssVchtype, orderType);
                if (isCheckToPass)
                {
                    isCheckToPass = this.CheckDisAndAssOrderToPass(db, shopID, param.ERPBillNo, DisAndAssVchtype.ToInt32IfNull(), orderType);
                }

                // Here a product-information change found during the rebuild stops the callback
                // whether or not posting was requested. The exchange callback below checks this
                // only when posting is allowed.
                if (!isCheckBatch) throw new WMSException(StopCallBack, "未过账。单据存在商品的信息修改", param.ERPBillNo);

                if (isCheckToPass && isCheckBatch)
                {
                    // A final quantity check on the custom fields must pass before BackToPass; a
                    // failing check leaves the saved draft unposted.
                    isCheckToPass = CheckCustomBillDetailsQty(db, dicUpdateFields, dtDetail.TableName, billNumberId, DisAndAssVchtype);
                    if (isCheckToPass)
                    {
                        this.BackToPass(db, billNumberId, DisAndAssVchtype, shopID);
                    }
                    else
                    {
                        throw new WMSException(StopCallBack, "单据保存成功，未过账", param.ERPBillNo);
                    }
                }
            }
            catch (Exception ex)
            {
                // The edit has already been committed at this point, so every exception from the
                // posting step is reported as "saved successfully" plus the reason, under the
                // StopCallBack code.
                throw new WMSException(StopCallBack, "单据保存成功，" + ex.Message, param.ERPBillNo);
            }

            return param.ERPBillNo;
        }

        /// <summary>
        /// 修改组装拆卸单订单明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="param"></param>
        /// <param name="inorout"></param>
        /// <param name="dtDetail">erp单据原明细信息</param>
        /// <param name="unitTable"></param>
        /// <param name="isCheckBatch">结果：false：商品信息有修改</param>
        /// <returns></returns>
        public virtual string UpdateDisAndAssOrderDetail(IDataBase db, int shopID, ParamCallBack param, string inorout, DataTable dtDetail, DataTable unitTable, out bool isCheckBatch)
        {
            // Defaults to true, so the early returns and the error path report no
            // product-information change.
            isCheckBatch = true;
            #region 验证回调参数是否为空
            //更新明细信息
            var detail = param.detail;
            // An empty detail list is returned as a message rather than thrown, before any
            // transaction is opened; the caller turns any non-empty result into a failure.
            if (detail == null || detail.Count == 0) return "回写单据明细为空";
            #endregion
            // When isSetDate is false, products without batch tracking get empty production and
            // expiry dates.
            bool isSetDate = this.IsSetDate(param.RaldalinConfig.ExtInfo);
            db.BeginTransaction();
            try
            {
                // Declaring a variable of the table type and selecting from it yields an empty
                // DataTable whose columns match TBType_DissBill, ready to fill and pass to the
                // insert procedure.
                string sql = "declare @p1 dbo.TBType_DissBill; select * from @p1";
                DataTable dtInsert = db.GetDataTable(sql);
                decimal allQty = 0;
                // Caches the warehouse resolved for the previous row so GetErpConfig is called
                // only when the warehouse or cargo changes.
                KtypeInfo ktypeInfo = new KtypeInfo();
                foreach (var d in detail)
                {
                    //批次明细
                    //获取ERP原始单据对应行的明细
                    DataRow[] drs = dtDetail.Select(string.Format("Id={0} and PUserCode='{1}'", d.erpdetailId.ToInt32IfNull(0), d.skuNo));
                    if (drs == null || drs.Count() <= 0)
                    {
                        drs = dtDetail.Select(string.Format("PUserCode='{0}' and SaleUnitName='{1}'", d.skuNo, d.assUnit));
                    }
                    if (drs == null || drs.Count() <= 0)
                    {
                        drs = dtDetail.Select(string.Format("PUserCode='{0}'", d.skuNo));
                    }
                    if (drs == null || drs.Count() <= 0)
                    {
                        // Returning here leaves the transaction opened above uncommitted and not
                        // rolled back by this method; the caller treats the message as a failure.
                        return "明细中找不到商品编号:" + d.skuNo;
                    }
                    else
                    {
                        var row = drs[0];
                        List<GoodsBatchQuery> goodsBatchs = new List<GoodsBatchQuery>();
                        if (row["IfUseGoodsNum"].ToBoolean(false))
                        {
                            if (inorout == "O")
                            {
                                // Outbound batch-tracked products get their batches from
                                // GetGoodsBatchInfoList, which may return several batches. Each
                                // batch becomes its own inserted row.
                                goodsBatchs = this.GetGoodsBatchInfoList(db, shopID, row, "", DisAndAssVchtype.ToInt32IfNull(), d);
                            }
                            else
                            {
                                // Inbound batch-tracked products take batch number and dates
                                // straight from the WMS line, priced at the ERP line's
                                // GoodsCostPrice.
                                goodsBatchs.Add(new GoodsBatchQuery { JobNumber = d.batchNumber, OutFactoryDate = d.manufactureDate, UsefulEndDate = d.validityDate, ptypeId = row["PtypeId"].ToString(), ktypeId = row["ktypeId"].ToString(), qty = d.qty.ToDecimalIfNull(), price = drs[0]["GoodsCostPrice"].ToDecimalIfNull() });
                            }
                        }
                        else
                        {
                            goodsBatchs.Add(new GoodsBatchQuery { JobNumber = "", OutFactoryDate = isSetDate ? d.manufactureDate : "", UsefulEndDate = isSetDate ? d.validityDate : "", ptypeId = row["PtypeId"].ToString(), ktypeId = row["ktypeId"].ToString(), qty = d.qty.ToDecimalIfNull(), price = drs[0]["GoodsCostPrice"].ToDecimalIfNull() });
                        }
                        var remark = "";

                        foreach (var goods in goodsBatchs)
                        {
                            remark = d.remark;
                            // For outbound batch lines whose batch quantity differs from the WMS
                            // quantity, d is rewritten to that quantity in the base unit with rate
                            // 1. GetUnit and the tax helper then size this row from the batch; the
                            // change stays on d for any later batch.
                            if (row["IfUseGoodsNum"].ToBoolean(false) && inorout == "O")
                            {
                                if (!goods.qty.Equals(d.qty.ToDecimalIfNull()))
                                {
                                    d.qty = goods.qty.ToString();
                                    d.assQty = goods.qty.ToString();
                                    d.assUnit = d.unit;
                                    d.unitRate = "1";
                                }
                                // Latches to false once any batch reports productIsUpdate; a later
                                // batch cannot set it back to true.
                                isCheckBatch = !isCheckBatch ? false : goods.productIsUpdate ? false : true; //有商品信息修改 且只有批次未过账
                            }
                            DataRow unitRow = this.GetUnit(drs[0]["ptypeid"].ToString(), unitTable, new List<ParamCallBackDetail>() { d });
                            // The tax helper derives base quantity, price, amount and the unit
                            // fields (rate, multi-unit id, rate and quantity) from the WMS line,
                            // the ERP row and the unit row. The new row takes all of these values
                            // from it.
                            var taxHelper = new IxsaVanOrderTaxHelper(db, shopID).GetBackTaxHelper(d, row, unitRow);//含税
                                                                                                                 //为指定的表设置新行并给列赋值
                            DataRow newRow = dtInsert.NewRow();
                            newRow["BillNumberID"] = row["BillNumberID"];
                            newRow["PTypeId"] = row["PTypeId"];
                            newRow["Qty"] = taxHelper.qty;
                            newRow["CostPrice"] = taxHelper.Price;
                            newRow["Total"] = taxHelper.Money;
                            newRow["InOrOut"] = inorout;
                            newRow["MakeDate"] = row["BillDate"];
                            // The line remark is passed through SubOrderCommentLength before being
                            // stored.
                            newRow["Comment"] = OrderImportUtil.SubOrderCommentLength(remark);
                            newRow["intisUnitTow"] = row["IsUnit2"];
                            if (row["IfSerial"].ToBoolean(false))
                            {
                                // The serial lookup uses the STypeID of the first loaded detail
                                // line for every row.
                                newRow["Serial"] = GetSerial(db, 1, d.serialNo, goods, dtDetail.Rows[0]["STypeID"].ToString());
                                isCheckBatch = !isCheckBatch ? false : goods.productIsUpdate ? false : true; //有商品信息修改 且只有序列号未过账
                            }
                            else
                            {
                                newRow["Serial"] = "";
                            }
                            newRow["InputCostPrice"] = row["InputCostPrice"];
                            newRow["GoodsNumber"] = goods.JobNumber;
                            newRow["ProduceDate"] = goods.OutFactoryDate;
                            newRow["ValidDate"] = goods.UsefulEndDate;
                            newRow["GoodsBTypeID"] = row["GoodsBTypeID"];
                            // Outbound rows carry the batch price; inbound rows keep the ERP
                            // line's original GoodsCostPrice.
                            newRow["GoodsCostPrice"] = inorout == "O" ? goods.price : row["GoodsCostPrice"];
                            newRow["HandZeroCost"] = row["HandZeroCost"];
                            // The cache is compared with this ERP row's own KtypeId and CargoId,
                            // so a lookup happens on the first row and whenever the compared ids
                            // differ.
                            if (ktypeInfo.KtypeID != row["KtypeId"].ToString() || ktypeInfo.CargoId != row["CargoId"].ToString())
                            {
                                //回调参数
                                var paramConfig = new ParamConfig();
                                paramConfig.shopId = shopID;
                                paramConfig.storageNo = d.storageNo;
                                paramConfig.erpBillKtypeId = row["KtypeId"].ToString();
                                var configInfo = this.GetErpConfig(db, paramConfig, param.RaldalinConfig);
                                if (configInfo == null || configInfo.KTypeId.IsNullOrEmpty())
                                {
                                    // Thrown inside the try, so it is caught below, rolled back
                                    // and returned as a message rather than propagated.
                                    throw new WMSException(-2, "未找到编号为[" + d.storageNo + "]的仓库信息");
                                }
                                ktypeInfo = configInfo.KtypeInfo;
                            }
                            newRow["KTypeId"] = ktypeInfo.KtypeID;
                            newRow["STypeId"] = row["STypeId"];
                            newRow["CargoId"] = ktypeInfo.CargoId;
                            newRow["ItemId"] = row["ItemId"];
                            newRow["IsCombined"] = row["IsCombined"];
                            newRow["NQty"] = taxHelper.nQty;
                            newRow["UnitRate"] = taxHelper.unitRate;
                            newRow["MUnitId"] = taxHelper.MUnitID;
                            newRow["MUnitRate"] = taxHelper.MUnitRate;
                            newRow["MQty"] = taxHelper.MQty;
                            newRow["CurMSalePrice"] = taxHelper.MPrice;
                            newRow["ShowOrder"] = row["ShowOrder"];
                            dtInsert.Rows.Add(newRow);
                            // allQty sums the base quantities of every inserted row and becomes
                            // the bill's total quantity.
                            allQty += taxHelper.qty;
                        }
                    }
                }

                if (dtInsert == null || dtInsert.Rows.Count == 0) throw new WMSException(-2, "组装明细错误");
                // Renumbers ShowOrder over the new rows, because batch splitting can yield several
                // rows from one original line.
                SetTabelShowOrder(dtInsert, "ShowOrder");//重新计算顺序
                // Draft quantities are removed before the old lines are deleted. The delete
                // touches only the current direction, so the other side of the assembly bill is
                // kept.
                DelDraftQTY(db, dtDetail.Rows[0]["BillNumberId"].ToInt32IfNull(), DisAndAssVchtype.ToInt32IfNull());
                db.ExecSQL(string.Format("delete disassemblebill where BillNumberID = {0} and inorout='{1}';", dtDetail.Rows[0]["BillNumberId"], inorout));//清空现有明细
                //添加新的明细
                db.AddInParam("details", SqlDbType.Structured, "TBType_DissBill", dtInsert);
                // Inserts all new lines in one call by passing the filled table as the structured
                // parameter.
                db.ExecProc("Gp_InsertDissBillDT");
                //更新单据数量
                bool isBillDate = this.IsBillDate(param.RaldalinConfig.ExtInfo);
                // Sets total quantity and last-update time. BillDate is also overwritten with the
                // callback date unless the IsBillDate setting is on; ToDateStr is given
                // DateTime.Now.
                db.ExecSQL(string.Format("update BillIndex set  LastUpdateTime='{0}',totalqty={1}{2} where billtype = {3} and Billcode = '{4}';", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), allQty, isBillDate ? "" : ",BillDate='" + param.billDate.ToDateStr(DateTime.Now) + "'", DisAndAssVchtype, EscapeSqlValue(param.ERPBillNo)));

                db.CommitTransaction();
                return "";
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                // Errors are returned as text, not thrown, so the caller can record the message on
                // the order before failing.
                return "修改单据明细出错：" + ex.Message;
            }
        }

        public override string SaleGoodsExchangeCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param, int orderType)
        {
            // Same entry checks as the assembly callback, against the sale goods exchange bill
            // type.
            var billTable = this.ExistsBill(db, param.ERPBillNo, SaleGoodsExchangeType);//检查是否已存在
            if (billTable == null || billTable.Rows.Count == 0) throw new WMSException(-2, string.Format("WMS单号：{0},未找到对应的销售换货单：{1}", param.WMSBillNo, param.ERPBillNo));
            if (!billTable.Rows[0]["draft"].ToBoolean())
            {
                throw new WMSException(StopCallBack, "ERP单据已过账!");
            }

            bool isCheckBatch = true;
            var billNumberId = billTable.Rows[0]["BillNumberId"].ToInt32IfNull();
            Dictionary<string, string> dicUpdateFields;
            var customTable = this.GetCustomFieldDetailsTable(db, param, billNumberId, SaleGoodsExchangeType.ToInt32IfNull(), out dicUpdateFields);

            string orderInOut = orderType == 2 ? "O" : "I";
            string sql = "select a.*,p.UserCode as PUserCode,p.IfUseGoodsNum,p.IfSerial,b.etypeid,b.btypeid,b.Stypeid,b.BillDate,pu.FullName as SaleUnitName from SaleGoodsExchangeBill a inner join BillIndex b on a.BillNumberId = b.BillNumberId "
                       + " inner join ptype p on a.PtypeId = p.typeId "
                       + " left join PType_Units pu ON a.MUnitID = pu.UnitsId "
                       + "where b.BillType = 160 and b.BillCode = '" + EscapeSqlValue(param.ERPBillNo) + "' and a.inorout='" + orderInOut + "' ";
            DataTable dtDetail = db.GetDataTable(sql);
            dtDetail.TableName = "SaleGoodsExchangeBill";

            //获取商品单位的信息
            List<string> ptypeids = new List<string>();
            foreach (DataRow dr in dtDetail.Rows)
            {
                if (!ptypeids.Contains(dr["ptypeid"]))
                {
                    ptypeids.Add(dr["ptypeid"].ToString());
                }
            }
            var unitTable = SyncFactory.GetProduct(shopID.ToString()).GetProductUnitByPtypeId(db, ptypeids.ToJoinSqlString());
            if (unitTable == null || unitTable.Rows.Count == 0)
            {
                throw new WMSException(-2, "未找到商品的单位信息");
            }

            try
            {
                //若存在回调订单的关联出入库订单则加入备份表
                var mulAccount = GetMulAccount(db, param.ERPBillNo, SaleGoodsExchangeType);

                db.BeginTransaction();
                if (customTable != null && customTable.Rows.Count > 0 && dicUpdateFields != null && dicUpdateFields.Count > 0)
                {
                    this.UpdateCustomFieldDetails(db, param, orderType, SaleGoodsExchangeType, dicUpdateFields, customTable, dtDetail, unitTable);
                }
                else
                {
                    //修改明细
                    string result = this.UpdateSaleGoodsExchangeDetail(db, shopID, param, orderInOut, dtDetail, unitTable, out isCheckBatch);
                    // A non-empty result marks the order as failed on raldalinUpOrder before
                    // throwing, so that state survives the rollback below.
                    if (!result.IsNullOrEmpty())
                    {
                        raldalinUpOrder.Message = result;
                        raldalinUpOrder.IsSync = (int)EnumUpOrderStatus.FailSync;//标识单据回调失败
                        throw new WMSException(-1, result);
                    }

                    DraftQTY(db, billTable.Rows[0]["BillNumberId"].ToInt32IfNull(), SaleGoodsExchangeType.ToInt32IfNull());
                    //更新关联单据号
                    AddMultAtype(db, mulAccount);
                }
                // Unlike the assembly callback, the remark update here runs on both the
                // custom-field and the detail-rebuild paths.
                if (orderType == (int)EnumUpOderType.XSTHD)
                {
                    var tmepComment = (billTable.Rows[0]["Comment"].ToString().Contains(strBackRemark) ||
                        billTable.Rows[0]["explain"].ToString().Contains(strBackRemark))
                        ? " " : strBackRemark;
                    param.remark = billTable.Rows[0]["Comment"].ToString().Contains(param.remark ?? "") ?
                        billTable.Rows[0]["Comment"].ToString() : billTable.Rows[0]["Comment"].ToString() + " " + param.remark;
                    UpdateBillSummaryOrComment(db, billTable.Rows[0]["BillNumberID"].ToInt32IfNull(), param.RaldalinConfig.SummaryOrComment, tmepComment + param.remark,
                        billTable.Rows[0]["Comment"].ToString(),
                        billTable.Rows[0]["explain"].ToString());
                }
                else
                {
                    UpdateBillSummaryOrComment(db, billTable.Rows[0]["BillNumberID"].ToInt32IfNull(), param.RaldalinConfig.SummaryOrComment,
                        strBackRemark + param.remark,
                        billTable.Rows[0]["Comment"].ToString(),
                        billTable.Rows[0]["explain"].ToString());
                }

                raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
                // The detail rebuild, linked-account restore and remark update are committed as
                // one unit.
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
                bool isCheckToPass = this.IsBackToPass(db, param.isDraft, shopID, SaleGoodsExchangeType, orderType);
                if (isCheckToPass)
                {
                    isCheckToPass = this.CheckSaleGoodsExchangeToPass(db, shopID, param.ERPBillNo, SaleGoodsExchangeType.ToInt32IfNull(), orderType);
                }
                // A product-information change blocks posting only when posting would otherwise
                // happen; without posting the callback succeeds.
                if (isCheckToPass && !isCheckBatch) throw new WMSException(StopCallBack, "未过账。单据存在商品的信息修改", param.ERPBillNo);
                if (isCheckToPass && isCheckBatch)
                {
                    // The saved bill is posted only after CheckCustomBillDetailsQty passes;
                    // otherwise the saved draft is reported as not posted.
                    isCheckToPass = CheckCustomBillDetailsQty(db, dicUpdateFields, dtDetail.TableName, billNumberId, SaleGoodsExchangeType);
                    if (isCheckToPass)
                    {
                        this.BackToPass(db, billNumberId, SaleGoodsExchangeType, shopID);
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
            // On success both callbacks return the ERP bill number given in the callback
            // parameters.
            return param.ERPBillNo;
        }
    }
}
