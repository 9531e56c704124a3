/*
 * Writes warehouse callback results back into ERP records: per-line quantities into configured
 * custom detail columns, line remarks, and the two stock-transfer bill callbacks.
 * GetCustomFieldDetailsTable maps the in/out quantity settings to column names and loads the
 * bill's existing custom rows. UpdateCustomFieldDetails takes that table and map, accumulates
 * quantities and emits one SQL batch. Each transfer callback checks that the bill is still a draft
 * and loads its detail rows. It then applies detail updates, remarks and draft quantities inside
 * one transaction, and only after commit tries to post the bill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.APIParam;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    public partial class WMS : Version.A8.V992.WMS
    {
        /// <summary>
        /// Queues the comment updates before the custom-field INSERT/UPDATE statements in the same
        /// batch, and runs nothing when the batch is empty. Expects customFieldDetailsTable to hold
        /// BillId, BillType and Detailid columns, as loaded by GetCustomFieldDetailsTable.
        /// orderType 1 writes the "InQty" column and 2 the "OutQty" column.
        /// </summary>
        private void UpdateCustomFieldDetails(IDataBase db, ParamCallBack param, int orderType, string erpBillType, Dictionary<string, string> cfdPairs, DataTable customFieldDetailsTable, DataTable dtDetail, DataTable unitTable)
        {
          
            // Every detail row is assumed to belong to one bill, so the first row's BillNumberID
            // is used for all custom rows.
            int billId = dtDetail.Rows[0]["BillNumberID"].ToInt32IfNull();
            DataRow dataorginal = null;  //产品原始数据行
            DataRow datarowDetail = null;  //自定义数据行
            string _Comment = "";
            List<ParamCallBackDetail> paramdetail = param.detail;
            // Clones copy only the schema; they collect the rows that need writing back, kept
            // apart from the source tables.
            DataTable dtCommnetDetail = dtDetail.Clone();
            DataTable dtDetailCustomfield = customFieldDetailsTable.Clone();
            // Added without a type, so IsAdd is a string column and is later compared with "0".
            dtDetailCustomfield.Columns.Add("IsAdd");
            int isAdd = 0;
            foreach (ParamCallBackDetail pDetail in paramdetail)
            {
                //优先使用erpdetailId回传
                var erpdetailId = pDetail.erpdetailId.ToInt32IfNull(0);
                var skuNo = pDetail.skuNo;
                // Matches on both line id and SKU first; if that finds nothing, any line with the
                // SKU is taken, and the first match wins.
                var rowCountByID = dtDetail.Select("Id=" + erpdetailId + " and PUserCode='" + skuNo + "'");
                if (rowCountByID == null || rowCountByID.Count() <= 0)
                {
                    rowCountByID = dtDetail.Select("PUserCode='" + skuNo + "'");
                }
                if (rowCountByID == null || rowCountByID.Count() <= 0)
                {
                    throw new WMSException(-2, "明细中找不到商品编号:" + pDetail.skuNo);
                }
                dataorginal = rowCountByID[0];
                // The WMS unit for this line; its UnitRate is compared below with the ERP line's
                // MUnitRate to rescale the quantity.
                var unitdatarow = GetUnit(dataorginal["ptypeid"].ToString(), unitTable, new List<ParamCallBackDetail>() { pDetail });
                _Comment = pDetail.remark;
                if (!_Comment.IsNullOrEmpty())
                {
                    // The remark is appended to the line's existing comment and cut to 255
                    // characters. The row is changed in place, so a second remark for the same
                    // line builds on the first.
                    dataorginal["Comment"] = OrderImportUtil.SubOrderCommentLength(dataorginal["Comment"]?.ToString() + _Comment, 255); //单据内存
                    dtCommnetDetail.Rows.Add(dataorginal.ItemArray);
                }
                //数量回拨          
                datarowDetail = customFieldDetailsTable.Select(String.Format("BillId={0} and BillType={1} and Detailid={2}", billId, erpBillType, dataorginal["id"])).FirstOrDefault();
                isAdd = 0;
                // Example: MUnitRate 12, WMS UnitRate 1, assQty 24 gives 2. The converted value is
                // written back into the callback detail itself.
                if (dataorginal["MUnitRate"].ToDecimalIfNull(decimal.Zero) != 1 && unitdatarow["UnitRate"].ToDecimalIfNull(decimal.Zero) == 1)  //wms大单位 转换成erp小单位    
                {
                    pDetail.assQty = (pDetail.assQty.ToDecimalIfNull(decimal.Zero) / dataorginal["MUnitRate"].ToDecimalIfNull(decimal.Zero)).ToString();
                }
                // Example: MUnitRate 1, WMS UnitRate 6, assQty 3 gives 18.
                if (dataorginal["MUnitRate"].ToDecimalIfNull(decimal.Zero) == 1 && unitdatarow["UnitRate"].ToDecimalIfNull(decimal.Zero) != 1)   //wms小单位 转换 erp大单位
                {
                    pDetail.assQty = (pDetail.assQty.ToDecimalIfNull(decimal.Zero) * unitdatarow["UnitRate"].ToDecimalIfNull(decimal.Zero)).ToString();
                }
                // The returned quantity is added to the stored value, not written over it. With 5
                // already stored and 3 returned, the column becomes 8.
                if (orderType == 1 && cfdPairs.ContainsKey("InQty"))
                {
                    if (datarowDetail == null)
                    {
                        isAdd = 1;
                        datarowDetail = customFieldDetailsTable.NewRow();
                        datarowDetail["BillId"] = billId;
                        datarowDetail["Detailid"] = dataorginal["id"];
                        datarowDetail["BillType"] = erpBillType;
                        customFieldDetailsTable.Rows.Add(datarowDetail);
                    }
                    datarowDetail[cfdPairs["InQty"]] = datarowDetail[cfdPairs["InQty"]].ToDecimalIfNull(decimal.Zero) + pDetail.assQty.ToDecimalIfNull(decimal.Zero);
                }
                else if (orderType == 2 && cfdPairs.ContainsKey("OutQty"))
                {
                    if (datarowDetail == null)
                    {
                        isAdd = 1;
                        datarowDetail = customFieldDetailsTable.NewRow();
                        datarowDetail["BillId"] = billId;
                        datarowDetail["Detailid"] = dataorginal["id"];
                        datarowDetail["BillType"] = erpBillType;
                        customFieldDetailsTable.Rows.Add(datarowDetail);
                    }
                    datarowDetail[cfdPairs["OutQty"]] = datarowDetail[cfdPairs["OutQty"]].ToDecimalIfNull(decimal.Zero) + pDetail.assQty.ToDecimalIfNull(decimal.Zero);
                }
                // A matched row is queued even when no quantity key is configured. It then
                // produces an UPDATE with an empty SET list, which is skipped below.
                if (datarowDetail != null)
                {
                    // ItemArray copies the values into the clone. IsAdd records whether an
                    // INSERT or an UPDATE will be generated.
                    dtDetailCustomfield.Rows.Add(datarowDetail.ItemArray);
                    // If a line appears twice, the first copy has IsAdd 1 and the second 0. An
                    // INSERT is followed by an UPDATE, which then sets the accumulated total.
                    dtDetailCustomfield.Rows[dtDetailCustomfield.Rows.Count - 1]["IsAdd"] = isAdd;
                }
            }
            // All statements are joined into one string and sent in a single ExecSQL call.
            string sqlExec = "";
            //回写备注
            if (dtCommnetDetail != null && dtCommnetDetail.Rows.Count > 0)
            {
                int index = 0;
                foreach (var itemDetail in dtCommnetDetail.Select())
                {
                    // Each comment goes in as a numbered parameter, so the parameter names must
                    // match the index used in the SQL text.
                    sqlExec += String.Format("update {0} set Comment=@Commetn_{1} where BillNumberId={2} and id={3};", dtDetail.TableName, index, itemDetail["BillNumberId"],  itemDetail["id"]);
                    db.AddInParam(string.Format("Commetn_{0}", index), itemDetail["Comment"]);
                    index++;
                }
            }
            //回写数量
            if (dtDetailCustomfield != null && dtDetailCustomfield.Rows.Count > 0)
            {
                string fieldData = "";
                foreach (var itemDetail in dtDetailCustomfield.Select())
                {
                    if (itemDetail["IsAdd"].ToString() == "0")
                    {
                        fieldData = "";
                        if (orderType == 1)
                        {
                            // Builds "column=value" from the in-quantity key; when the key is
                            // absent the string stays empty.
                            fieldData = cfdPairs.ContainsKey("InQty") ? cfdPairs["InQty"] + "=" + itemDetail[cfdPairs["InQty"]].ToDecimalIfNull(decimal.Zero).ToString() : "";
                        }
                        if (orderType == 2)
                        {
                            fieldData = fieldData + (cfdPairs.ContainsKey("OutQty") ? ("," + cfdPairs["OutQty"] + "=" + itemDetail[cfdPairs["OutQty"]].ToDecimalIfNull(decimal.Zero).ToString()) : "");
                        }
                        // For orderType 2 the OUT field is prefixed with a comma, which is
                        // stripped here. If neither key is configured, fieldData stays empty and
                        // no UPDATE is generated.
                        fieldData = fieldData.TrimStart(',');
                        if (!fieldData.IsNullOrEmpty())
                            sqlExec += String.Format(@"update Custom_BillDetails set {0} where BillId={1} and Detailid={2} and BillType={3};"
                              , fieldData, itemDetail["BillId"], itemDetail["Detailid"], erpBillType);
                    }
                    else
                    {
                        // The column list and the VALUES list are built with the same orderType
                        // checks, so each quantity column lines up with its value.
                        sqlExec += "INSERT INTO [dbo].[Custom_BillDetails] ([BillId],[Detailid],[BillType]";
                        if (orderType == 1)
                        {
                            sqlExec += cfdPairs.ContainsKey("InQty") ? ("," + cfdPairs["InQty"]) : "";
                        }
                        if (orderType == 2)
                        {
                            sqlExec += cfdPairs.ContainsKey("OutQty") ? ("," + cfdPairs["OutQty"]) : "";
                        }
                        sqlExec += String.Format(@") VALUES ({0},{1},{2}", itemDetail["BillId"], itemDetail["Detailid"], erpBillType);
                        if (orderType == 1)
                        {
                            sqlExec += cfdPairs.ContainsKey("InQty") ? ("," + itemDetail[cfdPairs["InQty"]].ToDecimalIfNull(decimal.Zero).ToString()) : "";
   
                        }
                        if (orderType == 2)
                        {
                            sqlExec += cfdPairs.ContainsKey("OutQty") ? ("," + itemDetail[cfdPairs["OutQty"]].ToDecimalIfNull(decimal.Zero).ToString()) : "";                       
                        }
                        sqlExec += ");";
                    }
                }
            }
            if (!sqlExec.IsNullOrEmpty())
            {
                db.ExecSQL(sqlExec);
            }
        }
        /// <summary>
        /// Builds the map from "InQty"/"OutQty" to custom column names. It reads these from the
        /// config entries whose OrderCode equals billtype, and does so only when more than one such
        /// entry exists. The in entry and the out entry each carry a JSON Condition parsed into
        /// UpOrderSetup. Existing Custom_BillDetails rows for the bill are loaded only if at least
        /// one column name was found. Otherwise an empty table with no columns is returned.
        /// </summary>
        public virtual DataTable GetCustomFieldDetailsTable(IDataBase db, ParamCallBack param, int billIndex, int billtype, out Dictionary<string, string> cfdPairs)
        {
            #region 获取 自定义明细表数据
            DataTable customFieldDetailsTable = new DataTable();
            cfdPairs = new Dictionary<string, string>();
            var configs = param.RaldalinConfig.UpOrderBillConfig.Where(p => p.OrderCode == billtype.ToString()).ToList();
            if (configs != null && configs.Count > 1)
            {
                var config = configs.Where(p => p.OrderType == (int)EnumUpInOrOut.入库).FirstOrDefault().Condition?.ParseFormJson<UpOrderSetup>();
                if (config != null && !config.InQtyCustomField.IsNullOrEmpty())
                {
                    cfdPairs.Add("InQty", config.InQtyCustomField);
                }
                var config2 = configs.Where(p => p.OrderType == (int)EnumUpInOrOut.出库).FirstOrDefault().Condition?.ParseFormJson<UpOrderSetup>();
                if (config2 != null && !config2.OutQtyCustomField.IsNullOrEmpty())
                {
                    cfdPairs.Add("OutQty", config2.OutQtyCustomField);
                }
                if (cfdPairs != null && cfdPairs.Count > 0)
                {
                    var strSql = string.Format("select * from Custom_BillDetails where BillId={0} and BillType={1}", billIndex, billtype);
                    customFieldDetailsTable = db.GetDataTable(strSql);
                }
            }
            #endregion
            return customFieldDetailsTable;
        }
        /// <summary>
        /// Confirms the out-transfer bill exists and is a draft. It then reads that bill's detail
        /// lines with SKU and unit names and applies the WMS result to them within a transaction.
        /// Posting is attempted only after commit.
        /// </summary>
        public override string StypeTransferOutCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            var erpBillno = param.ERPBillNo;
            DataRow unFillBillRow = GetDraftBillIndexId(db, erpBillno, StypeTransferOutBilltype);
            if (unFillBillRow == null)
            {
                // An unknown bill number fails with code -1, while an already posted bill fails
                // with StopCallBack.
                throw new WMSException(-1, "ERP单据编号不正确!");
            }
            var billId = unFillBillRow["BillNumberId"].ToInt32IfNull();
            if (!unFillBillRow["draft"].ToBoolean())
            {
                throw new WMSException(StopCallBack, "ERP单据已过账!");
            }
            // Filled by UpdateStypeTransferDetail; false means some line blocks automatic posting.
            bool isBack = true; //都为true 才回拨
            try
            {
                db.AddInParam("BillCode", param.ERPBillNo);
                // Runs before BeginTransaction, and the BillCode parameter must be added first
                // because the query uses it.
                var dtall = db.GetDataTable(@"select a.*,p.UserCode as PUserCode,p.IfUseGoodsNum,p.IfSerial,b.etypeid,b.btypeid,b.Stypeid,
                                               a.OutCargoID as CargoID,pu.FullName as SaleUnitName from STypeMoveBill a inner join BillIndex b on a.BillNumberId = b.BillNumberId 
                                               inner join ptype p on a.PtypeId = p.typeId  left join PType_Units pu  ON a.MUnitID = pu.UnitsId
                                              where b.BillType = 187 and b.BillCode = @BillCode");
                db.BeginTransaction();
                #region 回传明细表
                // A non-empty return is a failure message. The sync record is marked state 3 with
                // that message before the throw rolls the transaction back; that in-memory state
                // is not undone.
                var updateError = UpdateStypeTransferDetail(db, shopID, param, StypeTransferOutBilltype, dtall, out isBack);
                if (!updateError.IsNullOrEmpty())
                {
                    raldalinUpOrder.IsSync = 3;
                    raldalinUpOrder.Message = updateError;
                    throw new WMSException(-1, updateError);
                }
                #endregion

                #region 只更新状态
                // The remark is prefixed with strBackRemark, and SummaryOrComment decides which
                // bill field takes it.
                UpdateBillSummaryOrComment(db, billId.ToInt32IfNull(0), param.RaldalinConfig.SummaryOrComment, strBackRemark + param.remark, unFillBillRow["Comment"].ToString(), unFillBillRow["explain"].ToString());
                // Runs after the detail updates, inside the same transaction.
                DraftQTY(db, billId.ToInt32IfNull(0), StypeTransferOutBilltype.ToInt32IfNull(0));
                #endregion
                raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
                db.CommitTransaction();   //单据明细提交事务
            }
            catch (WMSException wex)
            {
                // WMS errors keep their code and other exceptions become -2, both with the
                // callback-failed prefix.
                db.RollbackTransaction();
                throw new WMSException(wex.ErrorCode,"单据回调失败。"+ wex.Message);
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                throw new WMSException(-2, "单据回调失败。"+ex.Message);
            }
            try
            {
                // The final argument is 2 here and 1 in the in-transfer callback. Posting is only
                // tried when this returns true.
                var _isback = IsBackToPass(db, param.isDraft, shopID, StypeTransferOutBilltype.ToInt(),2);
                if (_isback && !isBack)
                {
                    // Thrown inside the try, so the catch below rewraps it as "saved, but" with
                    // StopCallBack, because the detail changes are already committed.
                    throw new WMSException(StopCallBack, "未过账。商品有新增,修改或库存不足", param.ERPBillNo);
                }
                if (_isback && isBack)
                {
                    // Exceptions other than WMSException from posting are not caught here and
                    // reach the caller unwrapped.
                    BackToPass(db, billId, StypeTransferOutBilltype, shopID);
                }
            }
            catch (WMSException exx) { throw new WMSException(StopCallBack, "单据保存成功，" + exx.Message, param.ERPBillNo); }
            return param.ERPBillNo;
        }

        /// <summary>
        /// Same flow as the out-transfer callback, but for the in-transfer bill type. It reads bill
        /// type 188 lines and passes 1 to IsBackToPass.
        /// </summary>
        public override string StypeTransferInCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            var erpBillno = param.ERPBillNo;
            DataRow unFillBillRow = GetDraftBillIndexId(db, erpBillno, StypeTransferInBilltype);
            if (unFillBillRow == null)
            {
                throw new WMSException(-1, "ERP单据编号不正确!");
            }

            var billId = unFillBillRow["BillNumberId"].ToInt32IfNull();
            if (!unFillBillRow["draft"].ToBoolean())
            {
                throw new WMSException(StopCallBack, "ERP单据已过账!");
            }
            bool isBack = true; //都为true 才回拨
            #region 更新明细表
            try
            {
                db.AddInParam("BillCode", param.ERPBillNo);
                var dtall = db.GetDataTable(@"select a.*,p.UserCode as PUserCode,p.IfUseGoodsNum,p.IfSerial,b.etypeid,b.btypeid,b.Stypeid,
                                              a.OutCargoID as CargoID,pu.FullName as SaleUnitName from STypeMoveBill a inner join BillIndex b on a.BillNumberId = b.BillNumberId 
                                              inner join ptype p on a.PtypeId = p.typeId  left join PType_Units pu ON a.MUnitID = pu.UnitsId
                                              where b.BillType = 188 and b.BillCode = @BillCode");
                db.BeginTransaction();
                #region 回传明细表
               
                // Its error text and the isBack flag are handled exactly as in the out-transfer
                // callback.
                var updateError = UpdateStypeTransferDetail(db, shopID, param, StypeTransferInBilltype, dtall, out isBack);
             
                if (!updateError.IsNullOrEmpty())
                {
                    raldalinUpOrder.IsSync = 3;
                    raldalinUpOrder.Message = updateError;
                    throw new WMSException(-1, updateError);
                }
                #endregion
                #region 只更新状态
                // Writes the remark and then the draft quantities for the in-transfer bill, still
                // inside the transaction.
                UpdateBillSummaryOrComment(db, billId.ToInt32IfNull(0), param.RaldalinConfig.SummaryOrComment, strBackRemark + param.remark, unFillBillRow["Comment"].ToString(), unFillBillRow["explain"].ToString());
                DraftQTY(db, billId.ToInt32IfNull(0), StypeTransferInBilltype.ToInt32IfNull(0));
                #endregion
                raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
                db.CommitTransaction();   //单据明细提交事务
            }
            catch (WMSException wex)
            {
                // The rollback undoes every database write made since BeginTransaction in this
                // method.
                db.RollbackTransaction();
                throw new WMSException(wex.ErrorCode, "单据回调失败。"+wex.Message);
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                throw new WMSException(-2,"单据回调失败。" +ex.Message);
            }
            try
            {
                // Runs after commit, so a failure here cannot undo the saved detail changes.
                var _isback = IsBackToPass(db, param.isDraft, shopID, StypeTransferInBilltype.ToInt(),1);
                if (_isback && !isBack)
                {
                    throw new WMSException(StopCallBack, "未过账。商品有新增,修改或库存不足", param.ERPBillNo);
                }
                if (_isback && isBack)
                {
                    BackToPass(db, billId, StypeTransferInBilltype, shopID);
                }
            }
            catch (WMSException exx) { throw new WMSException(StopCallBack, "单据保存成功，" + exx.Message, param.ERPBillNo); }
            // On success the ERP bill number is returned, whether or not the bill was posted.
            return param.ERPBillNo;
        }

        #endregion
    }
}
