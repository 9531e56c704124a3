/*
 * Rewrites the detail lines of an ERP move bill from a confirmation callback, and can append rows
 * for goods that were not on the bill. Both update methods follow the same steps. They match each
 * confirmation line to an ERP detail row, expand it into one or more batch entries, and build rows
 * in an empty table shaped like the procedure's table type. Then they delete draft quantities and
 * the bill's stored rows, insert the new rows through a stored procedure, and update the bill
 * header totals in BillIndex. Along the way, batch or quantity differences clear isCheckBatch and
 * set checkBatcMessage for the caller. AddNewMoveBillDetail only adds rows to a caller-owned
 * DataTable and writes nothing to the database itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using System.Data.Sql;


namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.Base
{
    public partial class WMS : IWMS
    {
        /// <summary>
        /// 修改移库单
        /// </summary>
        public string UpdateMoveBillDetail(IDataBase db, int shopID, ParamCallBack param, string billType, int InOrOut, DataTable dtDetail, DataTable unitTable, out bool isCheckBatch, out string checkBatcMessage)
        {
            // isCheckBatch starts true and is only ever set to false below. A single mismatch on
            // any line therefore stays in effect for the whole bill.
            isCheckBatch = true;
            checkBatcMessage = "";
            List<ParamCallBackDetail> details = param.detail;
            if (details == null || details.Count == 0)
            {
                throw new WMSException(-2, "回写单据明细为空");
            }
            // Declaring a variable of the table type and selecting from it returns an empty
            // DataTable with that type's columns. Rows built from it then fit the structured
            // parameter passed to Gp_InsertMoveBillDT.
            string sqlsel = "declare @p1 dbo.TBType_MoveBill; select * from @p1";
            DataTable dt = db.GetDataTable(sqlsel);
            decimal billSumQty = 0;
            decimal billSumTotal = 0;
            DataRow erpDetailRow = null;
            string remark = "";
            // An empty list means the batch and quantity checks apply to every bill. A non-empty
            // list limits them to bills whose first ERP row has a Kid value in the list.
            List<string> checkBatchNotEqual = new List<string>();
            if (InOrOut == 1)
            {
                // The setting's value is a comma-separated list, and it is read only when InOrOut
                // is 1. For other directions the list stays empty.
                RaldalinExtConfig batchRaldalinExtConfig = param.RaldalinConfig.ExtInfo.Find(e => e.KeyWord == EnumIdentification.PTC入库单出库单批次不一致不推送.ToString());
                if (batchRaldalinExtConfig != null && !batchRaldalinExtConfig.KeyValue.IsNullOrWhiteSpace())
                {
                    checkBatchNotEqual = batchRaldalinExtConfig.KeyValue.Split(',').ToList();
                }
            }
            // The result only matters for goods without batch tracking. It chooses whether their
            // produce and valid dates come from the confirmation or from the ERP row.
            bool isDateFromEInterface = IsSetDate(param.RaldalinConfig.ExtInfo);
            foreach (ParamCallBackDetail paramDetail in details)
            {
                remark = paramDetail.remark;
                // The ERP row is found in three steps, each tried only if the previous one found
                // nothing: detail id plus item code, then item code plus unit name, then item code
                // alone. The first matching row is used. Values are escaped because they sit
                // inside quoted filter literals.
                DataRow[] erpDetailRows = dtDetail.Select(string.Format("Id={0} and PUserCode='{1}'", paramDetail.erpdetailId.ToInt32IfNull(0), EscapeMoveBillFilterValue(paramDetail.skuNo)));
                if (erpDetailRows == null || erpDetailRows.Count() <= 0)
                {
                    erpDetailRows = dtDetail.Select("PUserCode='" + EscapeMoveBillFilterValue(paramDetail.skuNo) + "' and SaleUnitName='" + EscapeMoveBillFilterValue(paramDetail.assUnit) + "'");
                }
                if (erpDetailRows == null || erpDetailRows.Count() <= 0)
                {
                    erpDetailRows = dtDetail.Select("PUserCode='" + EscapeMoveBillFilterValue(paramDetail.skuNo) + "'");
                }
                if (erpDetailRows == null || erpDetailRows.Count() <= 0)
                {
                    // A confirmation line that matches no ERP row stops the whole update before
                    // anything is deleted or written.
                    throw new WMSException(-2, "明细中找不到商品编号:" + paramDetail.skuNo);
                }
                erpDetailRow = erpDetailRows[0];
                // This is the unit row for the confirmation's unit. Its UnitsId and UnitRate fill
                // MUnitId, MUnitRate and MPrice for every batch row of this line.
                DataRow unitDatarow = GetUnit(erpDetailRow["ptypeid"].ToString(), unitTable, new List<ParamCallBackDetail>() { paramDetail });
                List<GoodsBatchQuery> goodsBatchInfoList = new List<GoodsBatchQuery>();
                // Goods with batch tracking get their batch list from GetGoodsBatchInfoList. Other
                // goods get one entry built from the confirmation quantity.
                if (erpDetailRow["IfUseGoodsNum"].ToBoolean(false))
                {
                    if (InOrOut == 1)
                    {
                       
                        // This is a plain text comparison. Two values for the same date written in
                        // different formats also count as a difference.
                        if (paramDetail.batchNumber != erpDetailRow["GoodsNumber"].ToString()
                            || paramDetail.manufactureDate != erpDetailRow["ProduceDate"].ToString()
                            || paramDetail.validityDate != erpDetailRow["ValidDate"].ToString())
                        {
                            // The batch check only runs when the inbound order setup's
                            // BillGoodsBatchType is 按商品默认批次生成. A missing setup or an empty value
                            // leaves the type at 0, so nothing is flagged.
                            BillGoodsBatchTypeEnum billGoodsBatchType = 0;
                            UpOrderSetup upOrderConfig = GetUpOrderConfig(db, shopID, billType.ToString(), (int)global::RALDALIN.Client.Model.Enum.EnumUpInOrOut.入库);
                            if (upOrderConfig != null && !upOrderConfig.BillGoodsBatchType.IsNullOrEmpty())
                            {
                                billGoodsBatchType = upOrderConfig.BillGoodsBatchType.ToEnum<BillGoodsBatchTypeEnum>(0);
                            }
                            if (billGoodsBatchType == BillGoodsBatchTypeEnum.按商品默认批次生成)
                            {
                                // The rule is the same for both branches: flag every bill when no
                                // list is configured, otherwise flag only bills whose first ERP
                                // row Kid is listed. The appended text later ends up in the row's
                                // Comment through remark.
                                if (checkBatchNotEqual == null || checkBatchNotEqual.Count == 0)
                                {
                                    isCheckBatch = false;
                                    checkBatcMessage = "商品入出库批次不一致，请确认";
                                    paramDetail.remark += "出入库批次不一致";
                                }
                                else if (checkBatchNotEqual.Any(p => p == dtDetail.Rows[0]["Kid"].ToString()))
                                {
                                    isCheckBatch = false;
                                    checkBatcMessage = "商品入出库批次不一致，请确认";
                                    paramDetail.remark += "出入库批次不一致";
                                }
                            }
                        }
                    }
                    // One new row is written for each batch this call returns. A single
                    // confirmation line can therefore become several bill rows.
                    goodsBatchInfoList = GetGoodsBatchInfoList(db, shopID, erpDetailRow, "", billType.ToInt32IfNull(0), paramDetail);
                }
                else
                {
                    // Dates come from the confirmation when IsSetDate is true and from the ERP row
                    // otherwise. Cost price comes from the matched ERP row.
                    goodsBatchInfoList.Add(
                        new GoodsBatchQuery()
                        {
                            JobNumber = "",
                            OutFactoryDate = isDateFromEInterface ? paramDetail.manufactureDate : erpDetailRow["ProduceDate"].ToString(),
                            UsefulEndDate = isDateFromEInterface ? paramDetail.validityDate : erpDetailRow["ValidDate"].ToString(),
                            ptypeId = erpDetailRow["PtypeId"].ToString(),
                            ktypeId = erpDetailRow["ktypeId"].ToString(),
                            qty = paramDetail.qty.ToDecimalIfNull(0),
                            price = erpDetailRows[0]["GoodsCostPrice"].ToDecimalIfNull(0),
                        }
                        );
                }
                foreach (var goodsBatch in goodsBatchInfoList)
                {
                    // Remark is read again for each batch, so text appended to paramDetail.remark
                    // during the batch check shows up in Comment.
                    remark = paramDetail.remark;
                    // When the InOrOut value equals EnumUpInOrOut.Out, a batch whose quantity
                    // differs from the confirmed quantity switches the confirmation line to the
                    // base unit. Quantity and assQty become the batch quantity, rate becomes 1,
                    // and the unit row is looked up again, so MQty and MUnitRate agree with Qty.
                    if (erpDetailRow["IfUseGoodsNum"].ToBoolean(false) && InOrOut == (int)global::RALDALIN.Client.Model.Enum.EnumUpInOrOut.Out)
                    {
                        if (!goodsBatch.qty.Equals(paramDetail.qty.ToDecimalIfNull(0)))
                        {
                            // This changes paramDetail itself, so later batches and the caller see
                            // the new values. With a confirmed 10 split into batches of 6 and 4,
                            // the first batch sets qty to 6, and the second compares 4 with 6 and
                            // sets qty to 4.
                            paramDetail.qty = goodsBatch.qty.ToString();
                            paramDetail.assQty = goodsBatch.qty.ToString();
                            paramDetail.assUnit = paramDetail.unit;
                            paramDetail.unitRate = "1";
                            unitDatarow = GetUnit(erpDetailRows[0]["ptypeid"].ToString(), unitTable, new List<ParamCallBackDetail>() { paramDetail });
                        }
                        // Any batch with productIsUpdate set clears isCheckBatch for the whole
                        // bill.
                        isCheckBatch = isCheckBatch && goodsBatch.productIsUpdate == false;
                    }
                    // Quantity comes from the batch, but price always comes from the matched ERP
                    // row. For example, price 2.5 and qty 3 give a Total of 7.50.
                    decimal qty = goodsBatch.qty;
                    decimal price = erpDetailRow["Price"].ToDecimalIfNull(0);
                    DataRow newRow = dt.NewRow();
                    newRow["BillNumberId"] = erpDetailRow["BillNumberId"];
                    newRow["PtypeId"] = erpDetailRow["PtypeId"];
                    newRow["Qty"] = qty;
                    newRow["Price"] = price;
                    newRow["Total"] = (price * qty).ToKeepDecimalPlaces(2);
                    // The remark is passed through SubOrderCommentLength before it is stored as
                    // the comment.
                    newRow["Comment"] = OrderImportUtil.SubOrderCommentLength(remark);
                    newRow["isUnit2"] = erpDetailRow["isUnit2"];
                    // Serial numbers are built only for goods whose ERP row has IfSerial set. A
                    // batch flagged productIsUpdate clears isCheckBatch here as well.
                    if (erpDetailRow["IfSerial"].ToBoolean(false))
                    {
                        newRow["Serial"] = GetSerial(db, 1, paramDetail.serialNo, goodsBatch, erpDetailRow["STypeID"].ToString());
                        isCheckBatch = isCheckBatch && goodsBatch.productIsUpdate == false;
                    }
                    else
                    {
                        newRow["Serial"] = "";
                    }
                    newRow["InputCostPrice"] = erpDetailRow["InputCostPrice"];
                    newRow["GoodsNumber"] = goodsBatch.JobNumber;
                    newRow["ProduceDate"] = goodsBatch.OutFactoryDate;
                    newRow["ValidDate"] = goodsBatch.UsefulEndDate;
                    newRow["GoodsBTypeID"] = erpDetailRow["GoodsBTypeID"];
                    // GoodsCostPrice is the batch price. For goods without batch tracking, that is
                    // the ERP row's GoodsCostPrice set above.
                    newRow["GoodsCostPrice"] = goodsBatch.price;
                    newRow["HandZeroCost"] = erpDetailRow["HandZeroCost"];
                    newRow["STypeID"] = erpDetailRow["STypeID"];
                    newRow["KTypeId"] = erpDetailRow["KTypeId"];
                    newRow["KTypeId2"] = erpDetailRow["KTypeId2"];
                    newRow["UnitId"] = erpDetailRow["UnitId"];
                    newRow["NUnitId"] = erpDetailRow["NUnitId"];
                    // NQty is qty divided by the ERP row's UnitRate, so qty 24 at rate 12 gives 2.
                    // A rate of 0 or one that cannot be read gives 0 instead of dividing by zero.
                    newRow["NQty"] = erpDetailRow["UnitRate"].ToDecimalIfNull(0) > 0 ? qty / erpDetailRow["UnitRate"].ToDecimalIfNull(0) : 0;
                    newRow["UnitRate"] = erpDetailRow["UnitRate"];
                    newRow["NUnitMsg"] = erpDetailRow["NUnitMsg"];
                    newRow["MUnitId"] = unitDatarow["UnitsId"].ToString();
                    // MQty is the confirmation's assQty text. On outbound batch-tracked lines it
                    // may already have been reset to the batch quantity.
                    newRow["MQty"] = paramDetail.assQty;
                    newRow["MUnitRate"] = unitDatarow["UnitRate"].ToDecimalIfNull(0);

                    newRow["MUnitMsg"] = erpDetailRow["MUnitMsg"];
                    // MPrice multiplies the base price by the matched unit's rate. With price 2
                    // and rate 12 this gives 24.
                    newRow["MPrice"] = (price * unitDatarow["UnitRate"].ToDecimalIfNull(0)).ToKeepDecimalPlaces(2);
                    newRow["Incargoid"] = erpDetailRow["Incargoid"];
                    newRow["Outcargoid"] = erpDetailRow["Outcargoid"];
                    newRow["ItemId"] = erpDetailRow["ItemId"];
                    newRow["IsCombined"] = erpDetailRow["IsCombined"];
                    newRow["AllotID"] = erpDetailRow["AllotID"];
                    newRow["Showorder"] = 0;
                    // The project columns are copied only when both the ERP detail table and the
                    // table type have ProjectId1. ProjectId2 is assumed to exist alongside it.
                    if (erpDetailRow.Table.Columns.Contains("ProjectId1") && newRow.Table.Columns.Contains("ProjectId1"))
                    {
                        newRow["ProjectId1"] = erpDetailRow["ProjectId1"];
                        newRow["ProjectId2"] = erpDetailRow["ProjectId2"];
                    }
                    // The quantity and the rounded Total of every row added are summed for the
                    // BillIndex update at the end.
                    dt.Rows.Add(newRow);
                    billSumQty += qty;
                    billSumTotal += newRow["Total"].ToDecimalIfNull(0);
                }
            }
            // dt comes from GetDataTable and is checked for rows, so a callback that produced no
            // rows fails before any delete runs.
            if (dt == null || dt.Rows.Count == 0)
            {
                throw new WMSException(-2, "组装明细错误");
            }
            // Only ERP rows with Qty greater than 0 are summed. If the ERP bill holds 10 and the
            // built rows hold 8, the inbound quantity check flags the bill, using the same Kid
            // list rule as the batch check.
            if (dtDetail.Compute("Sum(Qty)", "Qty>0").ToDecimalIfNull(0) != billSumQty && InOrOut == 1)
            {
                if (checkBatchNotEqual == null || checkBatchNotEqual.Count == 0)
                {
                    isCheckBatch = false;
                    checkBatcMessage = "商品入出库数量不一致，请确认";
                }
                else if (checkBatchNotEqual.Any(p => p == dtDetail.Rows[0]["Kid"].ToString()))
                {
                    isCheckBatch = false;
                    checkBatcMessage = "商品入出库数量不一致，请确认";
                }
            }
            // This runs once after all rows have been added, over the ShowOrder column of the
            // built table.
            SetTabelShowOrder(dt, "ShowOrder");

            // The bill id is taken from the first ERP row, so dtDetail is expected to hold the
            // rows of one bill. Draft quantities are removed before the stored rows are deleted
            // and new ones inserted.
            DelDraftQTY(db, dtDetail.Rows[0]["BillNumberId"].ToInt32IfNull(0), billType.ToInt32IfNull(0));

            // The bill's existing detail rows are deleted first. The procedure call below then
            // inserts the complete new set, not changes to the old rows.
            db.ExecSQL(string.Format("delete movebill where BillNumberID = {0};",
                   dtDetail.Rows[0]["BillNumberId"]));
            // The built rows go to the procedure as one structured parameter of type
            // TBType_MoveBill. The return parameter must be registered before ExecProc so that
            // GetReturnValue can read it.
            db.AddInParam("details", SqlDbType.Structured, "TBType_MoveBill", dt);
            db.AddReturnParam();
            db.ExecProc("Gp_InsertMoveBillDT");
            // A return value of -1 from the procedure means the insert failed and is raised as an
            // error.
            if (db.GetReturnValue<int>() == -1)
            {
                throw new WMSException(-2, "添加明细错误");
            }
            bool isBillDateFromEInterface1 = IsBillDate(param.RaldalinConfig.ExtInfo);
            // The header gets the summed quantity, and the summed total twice, once as totalmoney
            // and once as NTotalMoney. BillDate is also set from param.billDate unless IsBillDate
            // returns true. Quotes in ERPBillNo are doubled for the SQL literal.
            db.ExecSQL(string.Format("update BillIndex set LastUpdateTime='{0}',totalqty = {1},totalmoney = {2},NTotalMoney= {3}{4} where billtype = {5} and Billcode = '{6}';",
                                                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                                                        billSumQty,
                                                        billSumTotal.ToString("0.00"),
                                                        billSumTotal.ToString("0.00"),
                                                        isBillDateFromEInterface1 ? "" : ",BillDate='" + param.billDate.ToDateStr(System.DateTime.Now) + "'",
                billType,
                                                        (param.ERPBillNo ?? "").Replace("'", "''")
                                                            ));
            // Success always returns an empty string. Every failure is thrown as a WMSException
            // with code -2.
            return "";
        }
        /// <summary>
        /// 修改移库单
        /// </summary>
        public string UpdateMoveBjBillDetail(IDataBase db, int shopID, ParamCallBack param, string billType, int InOrOut, DataTable dtDetail, DataTable unitTable, out bool isCheckBatch, out string checkBatcMessage)
        {
            // Follows UpdateMoveBillDetail step for step. The only differences are the table type
            // TBType_MoveBjBill, the MoveBjBill table and the GP_InsertMoveBjBillDT procedure.
            isCheckBatch = true;
            checkBatcMessage = "";
            List<ParamCallBackDetail> details = param.detail;
            if (details == null || details.Count == 0)
            {
                throw new WMSException(-2, "回写单据明细为空");
            }
            // The empty table here has the columns of TBType_MoveBjBill, so rows built below fit
            // GP_InsertMoveBjBillDT.
            string sqlsel = "declare @p1 dbo.TBType_MoveBjBill; select * from @p1";
            DataTable dt = db.GetDataTable(sqlsel);
            decimal billSumQty = 0;
            decimal billSumTotal = 0;
            DataRow erpDetailRow = null;
            string remark = "";
            List<string> checkBatchNotEqual = new List<string>();
            if (InOrOut == 1)
            {
                RaldalinExtConfig batchRaldalinExtConfig = param.RaldalinConfig.ExtInfo.Find(e => e.KeyWord == EnumIdentification.PTC入库单出库单批次不一致不推送.ToString());
                if (batchRaldalinExtConfig != null && !batchRaldalinExtConfig.KeyValue.IsNullOrWhiteSpace())
                {
                    checkBatchNotEqual = batchRaldalinExtConfig.KeyValue.Split(',').ToList();
                }
            }
            bool isDateFromEInterface = IsSetDate(param.RaldalinConfig.ExtInfo);
            foreach (ParamCallBackDetail paramDetail in details)
            {
                remark = paramDetail.remark;
                // Same three-step match as the other method: detail id plus item code, then item
                // code plus unit name, then item code alone, with the first row used.
                DataRow[] erpDetailRows = dtDetail.Select(string.Format("Id={0} and PUserCode='{1}'", paramDetail.erpdetailId.ToInt32IfNull(0), EscapeMoveBillFilterValue(paramDetail.skuNo)));
                if (erpDetailRows == null || erpDetailRows.Count() <= 0)
                {
                    erpDetailRows = dtDetail.Select("PUserCode='" + EscapeMoveBillFilterValue(paramDetail.skuNo) + "' and SaleUnitName='" + EscapeMoveBillFilterValue(paramDetail.assUnit) + "'");
                }
                if (erpDetailRows == null || erpDetailRows.Count() <= 0)
                {
                    erpDetailRows = dtDetail.Select("PUserCode='" + EscapeMoveBillFilterValue(paramDetail.skuNo) + "'");
                }
                if (erpDetailRows == null || erpDetailRows.Count() <= 0)
                {
                    throw new WMSException(-2, "明细中找不到商品编号:" + paramDetail.skuNo);
                }
                erpDetailRow = erpDetailRows[0];
                DataRow unitDatarow = GetUnit(erpDetailRow["ptypeid"].ToString(), unitTable, new List<ParamCallBackDetail>() { paramDetail });
                List<GoodsBatchQuery> goodsBatchInfoList = new List<GoodsBatchQuery>();
                // Batch-tracked goods go through the same inbound batch check and
                // GetGoodsBatchInfoList call as in UpdateMoveBillDetail.
                if (erpDetailRow["IfUseGoodsNum"].ToBoolean(false))
                {
                    if (InOrOut == 1)
                    {
                        
                        if (paramDetail.batchNumber != erpDetailRow["GoodsNumber"].ToString()
                            || paramDetail.manufactureDate != erpDetailRow["ProduceDate"].ToString()
                            || paramDetail.validityDate != erpDetailRow["ValidDate"].ToString())
                        {
                            BillGoodsBatchTypeEnum billGoodsBatchType = 0;
                            UpOrderSetup upOrderConfig = GetUpOrderConfig(db, shopID, billType.ToString(), (int)global::RALDALIN.Client.Model.Enum.EnumUpInOrOut.入库);
                            if (upOrderConfig != null && !upOrderConfig.BillGoodsBatchType.IsNullOrEmpty())
                            {
                                billGoodsBatchType = upOrderConfig.BillGoodsBatchType.ToEnum<BillGoodsBatchTypeEnum>(0);
                            }
                            if (billGoodsBatchType == BillGoodsBatchTypeEnum.按商品默认批次生成)
                            {
                                if (checkBatchNotEqual == null || checkBatchNotEqual.Count == 0)
                                {
                                    isCheckBatch = false;
                                    checkBatcMessage = "商品入出库批次不一致，请确认";
                                    paramDetail.remark += "出入库批次不一致";
                                }
                                else if (checkBatchNotEqual.Any(p => p == dtDetail.Rows[0]["Kid"].ToString()))
                                {
                                    isCheckBatch = false;
                                    checkBatcMessage = "商品入出库批次不一致，请确认";
                                    paramDetail.remark += "出入库批次不一致";
                                }
                            }
                        }
                    }
                    goodsBatchInfoList = GetGoodsBatchInfoList(db, shopID, erpDetailRow, "", billType.ToInt32IfNull(0), paramDetail);
                }
                else
                {
                    goodsBatchInfoList.Add(
                        new GoodsBatchQuery()
                        {
                            JobNumber = "",
                            OutFactoryDate = isDateFromEInterface ? paramDetail.manufactureDate : erpDetailRow["ProduceDate"].ToString(),
                            UsefulEndDate = isDateFromEInterface ? paramDetail.validityDate : erpDetailRow["ValidDate"].ToString(),
                            ptypeId = erpDetailRow["PtypeId"].ToString(),
                            ktypeId = erpDetailRow["ktypeId"].ToString(),
                            qty = paramDetail.qty.ToDecimalIfNull(0),
                            price = erpDetailRows[0]["GoodsCostPrice"].ToDecimalIfNull(0),
                        }
                        );
                }
                foreach (var goodsBatch in goodsBatchInfoList)
                {
                    remark = paramDetail.remark;
                    if (erpDetailRow["IfUseGoodsNum"].ToBoolean(false) && InOrOut == (int)global::RALDALIN.Client.Model.Enum.EnumUpInOrOut.Out)
                    {
                        // As in the other method, on outbound lines the confirmation is switched
                        // to the base unit when a batch quantity differs, and the unit row is
                        // looked up again.
                        if (!goodsBatch.qty.Equals(paramDetail.qty.ToDecimalIfNull(0)))
                        {
                            paramDetail.qty = goodsBatch.qty.ToString();
                            paramDetail.assQty = goodsBatch.qty.ToString();
                            paramDetail.assUnit = paramDetail.unit;
                            paramDetail.unitRate = "1";
                            unitDatarow = GetUnit(erpDetailRows[0]["ptypeid"].ToString(), unitTable, new List<ParamCallBackDetail>() { paramDetail });
                        }
                        isCheckBatch = isCheckBatch && goodsBatch.productIsUpdate == false;
                    }
                    decimal qty = goodsBatch.qty;
                    decimal price = erpDetailRow["Price"].ToDecimalIfNull(0);
                    DataRow newRow = dt.NewRow();
                    newRow["BillNumberId"] = erpDetailRow["BillNumberId"];
                    newRow["PtypeId"] = erpDetailRow["PtypeId"];
                    newRow["Qty"] = qty;
                    newRow["Price"] = price;
                    newRow["Total"] = (price * qty).ToKeepDecimalPlaces(2);
                    newRow["Comment"] = OrderImportUtil.SubOrderCommentLength(remark);
                    newRow["isUnit2"] = erpDetailRow["isUnit2"];
                    if (erpDetailRow["IfSerial"].ToBoolean(false))
                    {
                        newRow["Serial"] = GetSerial(db, 1, paramDetail.serialNo, goodsBatch, erpDetailRow["STypeID"].ToString());
                        isCheckBatch = isCheckBatch && goodsBatch.productIsUpdate == false;
                    }
                    else
                    {
                        newRow["Serial"] = "";
                    }
                    newRow["InputCostPrice"] = erpDetailRow["InputCostPrice"];
                    newRow["GoodsNumber"] = goodsBatch.JobNumber;
                    newRow["ProduceDate"] = goodsBatch.OutFactoryDate;
                    newRow["ValidDate"] = goodsBatch.UsefulEndDate;
                    newRow["GoodsBTypeID"] = erpDetailRow["GoodsBTypeID"];
                    newRow["GoodsCostPrice"] = goodsBatch.price;
                    newRow["HandZeroCost"] = erpDetailRow["HandZeroCost"];
                    newRow["STypeID"] = erpDetailRow["STypeID"];
                    newRow["KTypeId"] = erpDetailRow["KTypeId"];
                    newRow["KTypeId2"] = erpDetailRow["KTypeId2"];
                    newRow["UnitId"] = erpDetailRow["UnitId"];
                    newRow["NUnitId"] = erpDetailRow["NUnitId"];
                    // With UnitRate 6 and qty 18, NQty is 3. A zero or missing rate gives 0.
                    newRow["NQty"] = erpDetailRow["UnitRate"].ToDecimalIfNull(0) > 0 ? qty / erpDetailRow["UnitRate"].ToDecimalIfNull(0) : 0;
                    newRow["UnitRate"] = erpDetailRow["UnitRate"];
                    newRow["NUnitMsg"] = erpDetailRow["NUnitMsg"];
                    newRow["MUnitId"] = unitDatarow["UnitsId"].ToString();
                    newRow["MQty"] = paramDetail.assQty;
                    newRow["MUnitRate"] = unitDatarow["UnitRate"].ToDecimalIfNull(0);

                    newRow["MUnitMsg"] = erpDetailRow["MUnitMsg"];
                    newRow["MPrice"] = (price * unitDatarow["UnitRate"].ToDecimalIfNull(0)).ToKeepDecimalPlaces(2);
                    newRow["Incargoid"] = erpDetailRow["Incargoid"];
                    newRow["Outcargoid"] = erpDetailRow["Outcargoid"];
                    newRow["ItemId"] = erpDetailRow["ItemId"];
                    newRow["IsCombined"] = erpDetailRow["IsCombined"];
                    newRow["AllotID"] = erpDetailRow["AllotID"];
                    newRow["Showorder"] = 0;
                    if (erpDetailRow.Table.Columns.Contains("ProjectId1") && newRow.Table.Columns.Contains("ProjectId1"))
                    {
                        newRow["ProjectId1"] = erpDetailRow["ProjectId1"];
                        newRow["ProjectId2"] = erpDetailRow["ProjectId2"];
                    }
                    dt.Rows.Add(newRow);
                    billSumQty += qty;
                    billSumTotal += newRow["Total"].ToDecimalIfNull(0);
                }
            }
            // Same rule as in the other method: no built rows stops the update before anything is
            // deleted.
            if (dt == null || dt.Rows.Count == 0)
            {
                throw new WMSException(-2, "组装明细错误");
            }
            // Positive ERP quantities are compared with the built rows' total only for inbound
            // calls. The Kid list decides which bills are flagged.
            if (dtDetail.Compute("Sum(Qty)", "Qty>0").ToDecimalIfNull(0) != billSumQty && InOrOut == 1)
            {
                if (checkBatchNotEqual == null || checkBatchNotEqual.Count == 0)
                {
                    isCheckBatch = false;
                    checkBatcMessage = "商品入出库数量不一致，请确认";
                }
                else if (checkBatchNotEqual.Any(p => p == dtDetail.Rows[0]["Kid"].ToString()))
                {
                    isCheckBatch = false;
                    checkBatcMessage = "商品入出库数量不一致，请确认";
                }
            }
            SetTabelShowOrder(dt, "ShowOrder");

            // Draft quantities are removed first, then the MoveBjBill rows for the bill id taken
            // from the first ERP row.
            DelDraftQTY(db, dtDetail.Rows[0]["BillNumberId"].ToInt32IfNull(0), billType.ToInt32IfNull(0));

            // The old rows are deleted, so the procedure inserts the full new set.
            db.ExecSQL(string.Format("delete MoveBjBill where BillNumberID = {0};",
                   dtDetail.Rows[0]["BillNumberId"]));
            db.AddInParam("details", SqlDbType.Structured, "TBType_MoveBjBill", dt);
            db.AddReturnParam();
            // A return value of -1 from GP_InsertMoveBjBillDT raises an error, as in the other
            // method.
            db.ExecProc("GP_InsertMoveBjBillDT");
            if (db.GetReturnValue<int>() == -1)
            {
                throw new WMSException(-2, "添加明细错误");
            }
            bool isBillDateFromEInterface1 = IsBillDate(param.RaldalinConfig.ExtInfo);
            // The header is updated the same way: quantity and two money totals, and BillDate only
            // when IsBillDate returns false.
            db.ExecSQL(string.Format("update BillIndex set LastUpdateTime='{0}',totalqty = {1},totalmoney = {2},NTotalMoney= {3}{4} where billtype = {5} and Billcode = '{6}';",
                                                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                                                        billSumQty,
                                                        billSumTotal.ToString("0.00"),
                                                        billSumTotal.ToString("0.00"),
                                                        isBillDateFromEInterface1 ? "" : ",BillDate='" + param.billDate.ToDateStr(System.DateTime.Now) + "'",
                billType,
                                                        (param.ERPBillNo ?? "").Replace("'", "''")
                                                            ));
            // An empty string means success. Failures are thrown.
            return "";
        }

        /// <summary>
        /// 回写新增商品
        /// </summary>
        public virtual void AddNewMoveBillDetail(IDataBase db, int shopId, ParamCallBackDetail detail, DataRow rowNew)
        {
            // The returned row supplies the ids, unit fields and tracking flags for the
            // confirmation's item, storage and unit. All row values below are taken from it or
            // from rowNew.
            var goodsCheckIsUsing = GetBillNewDetailParam(db, shopId, detail.skuNo, detail.storageNo, detail.assUnit);
            List<GoodsBatchQuery> goodsBatchInfoList = new List<GoodsBatchQuery>();
            if (goodsCheckIsUsing["IfUseGoodsNum"].ToBoolean(false))
            {
                // This scratch row is created from rowNew's table but never added to it. It only
                // carries ptypeid, ktypeid, cargoid and btypeid into GetGoodsBatchInfoList, which
                // is called with the OtherOutOrderVchtype bill type.
                var cur = rowNew.Table.NewRow();
                {
                    cur["PtypeId"] = goodsCheckIsUsing["ptypeid"];
                    cur["ktypeid"] = goodsCheckIsUsing["ktypeId"];
                    cur["cargoid"] = goodsCheckIsUsing["cargoid"];
                    cur["btypeid"] = rowNew["btypeid"];
                }
                goodsBatchInfoList = GetGoodsBatchInfoList(db, shopId, cur, "", OtherOutOrderVchtype.ToInt32IfNull(0), detail); 
            }
            else
            {
                // Goods without batch tracking get one entry with the confirmed quantity and empty
                // dates. The dates written to the row then come from the confirmation instead.
                goodsBatchInfoList.Add(
                      new GoodsBatchQuery()
                      {
                          JobNumber = "",
                          OutFactoryDate = "",
                          UsefulEndDate = "",
                          ptypeId = goodsCheckIsUsing["ptypeid"].ToString(),
                          ktypeId = goodsCheckIsUsing["ktypeId"].ToString(),
                          qty = detail.qty.ToDecimalIfNull(0),
                      }
                      );
            }
             

            // Each batch entry becomes one new row in rowNew's table.
            var remark = "";
           foreach (var goodsBatch in goodsBatchInfoList)
           {
               remark = detail.remark;
               var newRow = rowNew.Table.NewRow();
               newRow["STypeID"] = rowNew["STypeID"];
               newRow["BillNumberId"] = rowNew["BillNumberId"];
               if (goodsCheckIsUsing["IfUseGoodsNum"].ToBoolean(false))
               {
                   // When a batch quantity differs from the confirmed quantity, the confirmation
                   // switches to the base unit with rate 1, as in the update methods.
                   if (!goodsBatch.qty.Equals(detail.qty.ToDecimalIfNull(0)))
                   {
                       detail.qty = goodsBatch.qty.ToString();
                       detail.assQty = goodsBatch.qty.ToString();
                       detail.assUnit = detail.unit;
                       detail.unitRate = "1";
                       // The looked-up row is also changed to the default unit at rate 1. MUnitId
                       // and MUnitRate below then describe the base unit.
                       goodsCheckIsUsing["unitid"] = goodsCheckIsUsing["defaultUnit"];
                       goodsCheckIsUsing["unitrate"] = "1";
                   }
               }
               newRow["KTypeId"] = goodsCheckIsUsing["ktypeId"];
               newRow["PTypeId"] = goodsCheckIsUsing["ptypeid"];
               // Qty is taken from the confirmed base quantity, not the batch quantity. When the
               // batch quantity matched, both sides keep the confirmation's values; when it
               // differed, the reset above made the two equal.
               newRow["Qty"] = detail.qty;
               newRow["ProjectId1"] = "";
               newRow["ProjectId2"] = "";
               // The comment starts with a marker, then the confirmed quantity and unit text, then
               // the remark, and is shortened by SubOrderCommentLength.
               newRow["Comment"] = OrderImportUtil.SubOrderCommentLength(" 回写新增：" + detail.assQty + detail.assUnit + remark);
               newRow["IsUnit2"] = 0;
               // A serial is built only when the item's IfSerial flag is set. The bill's STypeId
               // is taken from rowNew.
               newRow["Serial"] = goodsCheckIsUsing["IfSerial"].ToBoolean(false) ? GetSerial(db, 1, detail.serialNo, goodsBatch, rowNew["STypeId"].ToString()) : "";
               newRow["InputCostPrice"] = 0;
               // Batch-tracked goods take batch number and dates from the batch picked; other
               // goods take them from the confirmation.
               newRow["GoodsNumber"] = goodsCheckIsUsing["IfUseGoodsNum"].ToBoolean(false) ? goodsBatch.JobNumber : detail.batchNumber;
               newRow["ProduceDate"] = goodsCheckIsUsing["IfUseGoodsNum"].ToBoolean(false) ? goodsBatch.OutFactoryDate : detail.manufactureDate;
               newRow["ValidDate"] = goodsCheckIsUsing["IfUseGoodsNum"].ToBoolean(false) ? goodsBatch.UsefulEndDate : detail.validityDate;
               newRow["GoodsBTypeID"] = "";
               newRow["GoodsCostPrice"] = 0;
               newRow["HandZeroCost"] = 0;
               newRow["Price"] = 0;
               newRow["Total"] = 0;
               // Price, totals and cost fields are all written as 0. Only quantities, units, batch
               // data and ids carry values.
               newRow["UnitId"] = goodsCheckIsUsing["defaultUnit"];
               newRow["NUnitId"] = goodsCheckIsUsing["nUnitid"];
               // NQty divides the confirmed quantity by nUnitrate, so 24 at rate 6 gives 4. A rate
               // of 0 gives 0.
               newRow["NQty"] = goodsCheckIsUsing["nUnitrate"].ToDecimalIfNull(0) > 0 ?
                   detail.qty.ToDecimalIfNull(0) / goodsCheckIsUsing["nUnitrate"].ToDecimalIfNull(0) : 0;
               newRow["UnitRate"] = goodsCheckIsUsing["nUnitrate"];
               newRow["NUnitMsg"] = "";
               newRow["MUnitId"] = goodsCheckIsUsing["unitid"];
               newRow["MQty"] = detail.assQty;
               // MQty and MUnitRate follow the confirmation's assQty and the looked-up unit rate.
               // After a base-unit reset they are the batch quantity and 1.
               newRow["MUnitRate"] = goodsCheckIsUsing["unitrate"];
               newRow["MUnitMsg"] = "";
               newRow["MPrice"] = 0;
               newRow["ItemId"] = 0;
               newRow["IsCombined"] = 0;
               newRow["ShowOrder"] = 0;
               // The row is added to the table that owns rowNew. Saving that table is left to the
               // caller.
               rowNew.Table.Rows.Add(newRow);
           }
        }

        private static string EscapeMoveBillFilterValue(string value)
        {
            // Single quotes are doubled so the value can sit inside a quoted DataTable.Select
            // literal. For example, AB'C becomes AB''C, and null becomes an empty string.
            return (value ?? "").Replace("'", "''");
        }
    }
}
