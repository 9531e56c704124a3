/*
 * Writes warehouse callback results back into ERP bills and builds transfer (move) bills to send
 * to the ERP through the S3 SDK. UpdateCustomFieldDetails matches each callback detail to an ERP
 * detail row and appends its remark. It adds the received or shipped quantity into a custom detail
 * table, saves that through a stored procedure, and posts the bill once the quantities reach the
 * bill total. AddMoveBill turns the same kind of callback into a move-bill payload that
 * ToS3APIMoveBill sends. OtherInOrderCallBack loads the ERP bill, builds and sends an other-in
 * bill, and records the outcome on the upload order. Parameters added to the shared db object are
 * consumed by the next ExecSQL or ExecProc call, so each add-then-execute sequence must stay
 * together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.SDK.FxS3;
using RALDALIN.SDK.FxS3.ModelParam;
using RALDALIN.SDK.FxS3.ModelResult;
using RALDALIN.Client.Business.Sync.ERP;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V65
{
    /// <summary>
    /// 仓储API接口 V6.5
    /// </summary>
    public partial class WMS : global::RALDALIN.Client.Business.Sync.ERP.Interface.IWMS
    {
        /// <summary>
        /// 回写自定义表body 明细表和销售订单及其他出入库订单参数
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="param"></param>
        /// <param name="orderType"></param>
        /// <param name="erpBillType"></param>
        /// <param name="cfdPairs"></param>
        /// <param name="customFieldDetailsTable"></param>
        /// <param name="unitTable"></param>
        public virtual void UpdateCustomFieldDetails(IDataBase db, int shopID, ParamCallBack param, int orderType, string erpBillType, Dictionary<string, string> cfdPairs, DataTable customFieldDetailsTable, DataTable dtDetail, DataTable unitTable)
        {
            // The bill number is read from the first detail row, so dtDetail must hold at least
            // one row or Rows[0] throws.
            int intBillNumberId = dtDetail.Rows[0]["BillNumberID"].ToInt32IfNull(0);
            DataRow drdetail = null;
            DataRow drCustom = null;
            string tempRemarks = "";
            List<ParamCallBackDetail> Details = param.detail;
            // Empty clones with the same schemas collect only the rows this callback touched, so
            // the later update and insert send just those rows.
            DataTable dtDetail2 = dtDetail.Clone();

            DataTable dtCustom2 = customFieldDetailsTable.Clone();
            foreach (ParamCallBackDetail d in Details)
            {
                // Matches by ERP detail id and SKU first. An id that does not parse becomes 0, and
                // the fallback below matches on SKU alone and takes the first hit. Quotes are
                // doubled so the Select filter stays a valid string literal.
                DataRow[] rows = dtDetail.Select(string.Format("Id={0} and UserCode='{1}'", d.erpdetailId.ToInt32IfNull(0), EscapeFilterLiteral(d.skuNo)));
                if (rows == null || rows.Count() <= 0)
                {
                    rows = dtDetail.Select("UserCode='" + EscapeFilterLiteral(d.skuNo) + "'");
                }
                if (rows == null || rows.Count() <= 0)
                {
                    // Code -2 ends the whole callback as soon as any SKU has no detail row.
                    throw new WMSException(-2, "明细中找不到商品编号:" + d.skuNo);
                }

                drdetail = rows[0];
                // The row from GetUnit is only used for its UnitRate in the unit conversion below.
                DataRow drBaseUnit = GetUnit(drdetail["PID"].ToString(), unitTable, new List<ParamCallBackDetail> { d });
                tempRemarks = d.remark;
                if (!tempRemarks.IsNullOrEmpty())
                {
                    // The remark is appended to whatever Remarks already holds and cut to 255
                    // characters. The changed row is copied, so a row matched by two callback
                    // details is queued twice, and the second copy carries both remarks.
                    drdetail["Remarks"] = OrderImportUtil.SubOrderCommentLength(drdetail["Remarks"]?.ToString() + tempRemarks, 255);
                    dtDetail2.Rows.Add(drdetail.ItemArray);
                }

                // The custom row is keyed by the detail's ShowOrder, not its Id. erpBillType is
                // placed unquoted, so it must be numeric text. When no row matches, drCustom is
                // null.
                drCustom = customFieldDetailsTable.Select(string.Format("BillNumberId={0} and BillType={1} and Id={2}", intBillNumberId, erpBillType, drdetail["ShowOrder"])).FirstOrDefault();


                #region 特殊情况：仓库传进的单位在ERP那边是多包装，到出单的时候就该乘多包装的转换系数



                // Converts the warehouse quantity to the bill unit. With MUnitRate 12 and base
                // UnitRate 1, an assQty of 24 becomes 2. With MUnitRate 1 and base UnitRate 6, an
                // assQty of 3 becomes 18. The result is written back into the callback detail
                // object itself.
                if (drdetail["MUnitRate"].ToDecimalIfNull(0) != 1 && drBaseUnit["UnitRate"].ToDecimalIfNull(0) == 1) //基本单位仓库是1
                {
                    d.assQty = (d.assQty.ToDecimalIfNull(0) / drdetail["MUnitRate"].ToDecimalIfNull(0)).ToString();
                }

                if (drdetail["MUnitRate"].ToDecimalIfNull(0) == 1 && drBaseUnit["UnitRate"].ToDecimalIfNull(0) != 1) //基本单位
                {
                    d.assQty = (d.assQty.ToDecimalIfNull(0) * drBaseUnit["UnitRate"].ToDecimalIfNull(0)).ToString();
                }
                #endregion
                #region 自定义Body赋值
                // cfdPairs maps the logical keys InQty and OutQty to real column names. Type 1
                // adds to the in column and type 2 to the out column. The quantity is added to the
                // stored value, so repeated callbacks accumulate. A missing row is created with
                // InOrOut 0.
                if (orderType == 1 && cfdPairs.ContainsKey("InQty"))
                {
                    if (drCustom == null)
                    {
                        drCustom = customFieldDetailsTable.NewRow();
                        drCustom["InOrOut"] = 0;
                    }

                    drCustom[cfdPairs["InQty"]] = drCustom[cfdPairs["InQty"]].ToDecimalIfNull(0) + d.assQty.ToDecimalIfNull(0);
                }
                else if (orderType == 2 && cfdPairs.ContainsKey("OutQty"))
                {
                    if (drCustom == null)
                    {
                        drCustom = customFieldDetailsTable.NewRow();
                        drCustom["InOrOut"] = 0;
                    }
                    drCustom[cfdPairs["OutQty"]] = drCustom[cfdPairs["OutQty"]].ToDecimalIfNull(0) + d.assQty.ToDecimalIfNull(0);
                }

                // An existing custom row is queued even when neither branch ran. Setting ID here
                // gives newly created rows their ShowOrder key.
                if (drCustom != null)
                {
                    drCustom["ID"] = drdetail["ShowOrder"];
                    dtCustom2.Rows.Add(drCustom.ItemArray);
                }
                #endregion
            }

            // One batch of updates is built with numbered parameters Remarks_0, Remarks_1 and so
            // on. Only the remark text is parameterized; the table name, bill number and row id
            // are formatted into the SQL.
            string sql = "";

            if (dtDetail2 != null && dtDetail2.Rows.Count > 0)
            {
                int i = 0;
                foreach (DataRow dr in dtDetail2.Select())
                {
                    sql += $"update {dtDetail.TableName} set Remarks=@Remarks_{i} where BillNumberId={intBillNumberId} and id={dr["id"]};";
                    db.AddInParam($"Remarks_{i}", dr["Remarks"]);
                    i++;
                }
            }

            // This remarks update runs before the transaction below begins, so a later rollback
            // does not undo it.
            if (!sql.IsNullOrEmpty())
            {
                db.ExecSQL(sql);
            }

            if (dtCustom2 != null && dtCustom2.Rows.Count > 0)
            {
                // Declaring a variable of the table type and selecting from it returns an empty
                // table with that type's columns, which shapes the structured parameter.
                string sqlCustom = $"declare @p1 dbo.TbType_CustomBillDetail; select * from @p1";
                DataTable dtP0 = db.GetDataTable(sqlCustom);
                string valueCustom = "";
                foreach (DataRow drCustom1 in dtCustom2.Select())
                {
                    DataRow dr = dtP0.NewRow();
                    foreach (DataColumn dc in dtP0.Columns)
                    {
                        Type type = dtP0.Columns[dc.ColumnName].DataType;

                        // A column name containing an underscore reads the source column named by
                        // its second segment. For example, a column "A_B_C" takes its value from
                        // column "B".
                        if (dc.ColumnName.Contains("_"))
                        {
                            valueCustom = drCustom1[dc.ColumnName.Split('_')[1]].ToString();
                        }
                        else
                        {
                            valueCustom = drCustom1[dc.ColumnName].ToString();
                        }

                        // Values are converted by the table type's column type. Int32 and Decimal
                        // fall back to 0 when text does not parse, which also covers DBNull, since
                        // that turns into empty text. All other types get the raw string.
                        switch (type.Name)
                        {
                            case "Int32":
                                dr[dc.ColumnName] = valueCustom.ToInt32IfNull(0);
                                break;
                            case "Decimal":
                                dr[dc.ColumnName] = valueCustom.ToDecimalIfNull(0);
                                break;
                            default:
                                dr[dc.ColumnName] = valueCustom;
                                break;
                        }

                    }
                    dtP0.Rows.Add(dr);
                }

                try
                {
                    // The detail insert, the quantity check and the posting run inside one
                    // transaction, and both catch blocks roll it back before rethrowing.
                    db.BeginTransaction();
                    db.AddInParam("BillnumberId", intBillNumberId);
                    db.AddInParam("BillType", erpBillType);
                    db.AddInParam("InorOut", 0);
                    // dtP0 goes to the procedure as a table-valued parameter of type
                    // TbType_CustomBillDetail, together with the bill number, bill type and
                    // InorOut 0.
                    db.AddInParam("tb", SqlDbType.Structured, "TbType_CustomBillDetail", dtP0);
                    db.ExecProc("GP_InsertCustom_BillDetail");

                    //当所有明细数量都回写完成了，则检测是否要回写到过账
                    if (!CheckCustomBillDetailsQty(db, dtDetail, cfdPairs, customFieldDetailsTable.TableName, intBillNumberId))
                    {
                        // Stopping here with StopCallBack and the ERP bill number signals that
                        // posting is not yet due because quantities are still short.
                        throw new WMSException(StopCallBack, "单据保存成功，未过账", param.ERPBillNo);
                    }

                    //检测单据模式是否开启
                    bool flag1 = IsBackToPass(db, param.isDraft, shopID, erpBillType.ToInt32IfNull(0), orderType);
                    //检测转单是否执行完毕
                    bool flag2 = CheckTransferOrderToPass(db, shopID, param.ERPBillNo, erpBillType, orderType);
                    // Posting needs both the bill-mode check and the transfer-completion check to
                    // pass. Both were already evaluated above.
                    if (flag1 & flag2)
                    {
                        BackToPass(db, intBillNumberId, erpBillType, shopID);
                    }

                    db.CommitTransaction();
                }
                catch (WMSException ce)
                {
                    db.RollbackTransaction();
                    throw ce;
                }
                catch (Exception ex)
                {
                    db.RollbackTransaction();
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Returns true when either the summed in quantity or the summed out quantity across all
        /// custom rows of the bill reaches the summed MQty of the ERP detail. For example, MQty
        /// values 10 and 5 give 15, and in quantities 8 and 7 also give 15, so the result is true.
        /// It returns false for null or empty cfdPairs, or when the custom table has no rows for
        /// the bill.
        /// </summary>
        public bool CheckCustomBillDetailsQty(IDataBase db, DataTable dtDetail, Dictionary<string, string> cfdPairs, string tableName, int billNumberID)
        {
            bool returnValue = false;
            if (cfdPairs != null && cfdPairs.Count > 0)
            {
                DataTable dt = db.GetDataTable($@"select * from " + tableName + " where BillNumberId=" + billNumberID);
                if (dt != null && dt.Rows.Count > 0)
                {
                    decimal forQty = dtDetail.AsEnumerable().Sum<DataRow>(p => p["MQty"].ToDecimalIfNull(0));
                    decimal sumInQty = 0;
                    if (cfdPairs.ContainsKey("InQty"))
                    {
                        sumInQty = dt.AsEnumerable().Sum<DataRow>(p => p[cfdPairs["InQty"]].ToDecimalIfNull(0));
                    }
                    decimal sumOutQty = 0;
                    if (cfdPairs.ContainsKey("OutQty"))
                    {
                        sumOutQty = dt.AsEnumerable().Sum<DataRow>(p => p[cfdPairs["OutQty"]].ToDecimalIfNull(0));
                    }
                    if (sumInQty >= forQty || sumOutQty >= forQty)
                    {
                        returnValue = true;
                    }
                    else
                    {
                        returnValue = false;
                    }
                }
            }
            return returnValue;
        }

        protected FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> ToS3APIMoveBill(IDataBase db, int shopID, FxERPS3MoveBillIndex fxs3Index, bool isPass, string billType)
        {
            // The SDK is configured per shop with the "2.0" setting. TransferOrderBilltype selects
            // SelfMoveBillSave and every other bill type selects SelfMoveBjBillSave. isPass is
            // passed straight through.
            IxsaVanS3SDKV2 sdk = new IxsaVanS3SDKV2(new IxsaVanS3Helper().GetFxSDKCfgInfo(db, shopID, "2.0"));
            FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> baseResult = new FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult>();
            if (billType == TransferOrderBilltype)
            {
                baseResult = sdk.SelfMoveBillSave(fxs3Index, isPass);
            }
            else
            {
                baseResult = sdk.SelfMoveBjBillSave(fxs3Index, isPass);
            }
            return baseResult;
        }

        /// <summary>
        /// 创建移库保存语句-添加
        /// </summary>
        /// <param name="dtDetail"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public FxERPS3MoveBillIndex AddMoveBill(IDataBase db, int shopID, DataTable dtIndex, DataTable dtDetail, ParamCallBack param, int orderType, DataTable unitTable)
        {
            // Builds the payload header from the first dtIndex row and one detail per callback
            // detail, in callback order. The BillDate resolved by GetBillDate is also written back
            // into dtIndex.
            List<ParamCallBackDetail> Details = param.detail;
            FxERPS3MoveBillIndex fxs3Index = new FxERPS3MoveBillIndex();
            #region FxERPS3MoveBillIndex的赋值
            fxs3Index.BillNumberId = dtIndex.Rows[0]["BillNumberId"].ToString();
            dtIndex.Rows[0]["BillDate"] = GetBillDate(param.RaldalinConfig.ExtInfo, param.billDate, dtIndex.Rows[0]["BillDate"].ToString(), "yyyy-MM-dd HH:mm:ss");
            fxs3Index.BillDate = dtIndex.Rows[0]["BillDate"].ToString();
            fxs3Index.BillCode = dtIndex.Rows[0]["BillCode"].ToString();
            fxs3Index.BillType = dtIndex.Rows[0]["BillType"].ToString();
            fxs3Index.EID = dtIndex.Rows[0]["EID"].ToString();
            fxs3Index.EFullName = dtIndex.Rows[0]["EFullName"].ToString();
            fxs3Index.KInID = dtIndex.Rows[0]["KInID"].ToString();
            fxs3Index.KInFullName = dtIndex.Rows[0]["KInFullName"].ToString();
            fxs3Index.KOutID = dtIndex.Rows[0]["KOutID"].ToString();
            fxs3Index.KOutFullName = dtIndex.Rows[0]["KOutFullName"].ToString();
            fxs3Index.DID = dtIndex.Rows[0]["DID"].ToString();
            fxs3Index.DFullName = dtIndex.Rows[0]["DFullName"].ToString();
            fxs3Index.SID = dtIndex.Rows[0]["SID"].ToString();
            fxs3Index.SFullName = dtIndex.Rows[0]["SFullName"].ToString();
            fxs3Index.Maker = dtIndex.Rows[0]["Maker"].ToString();
            fxs3Index.Maker = dtIndex.Rows[0]["Maker"].ToString();
            fxs3Index.TotalMoney = dtIndex.Rows[0]["TotalMoney"].ToDecimalIfNull(0);
            fxs3Index.TotalQty = dtIndex.Rows[0]["TotalQty"].ToDecimalIfNull(0);
            // The remark passed in is strBackRemark followed by the callback remark. The
            // dictionary's "Comment" entry fills Explain and its "Summary" entry fills Comment.
            Dictionary<string, string> dic = GetSummaryOrComment(param.RaldalinConfig.SummaryOrComment, strBackRemark + param.remark, dtIndex.Rows[0]["Comment"].ToString(), dtIndex.Rows[0]["Explain"].ToString());
            fxs3Index.Explain = dic["Comment"];
            fxs3Index.Comment = dic["Summary"];
            fxs3Index.Draft = dtIndex.Rows[0]["Draft"].ToBoolean(false);
            fxs3Index.PrePriceNum = dtIndex.Rows[0]["PrePriceNum"].ToString();
            fxs3Index.SkipVirtualStock = dtIndex.Rows[0]["SkipVirtualStock"].ToString();
            fxs3Index.SkipCostPrice = dtIndex.Rows[0]["SkipCostPrice"].ToString();
            fxs3Index.Details = new List<FxERPS3MoveBillDetail>();

            bool hasSetDate = IsSetDate(param.RaldalinConfig.ExtInfo);
            #endregion
            int moveBillDetailRowIndex = 0;
            List<string> ids = new List<string>();
            #region FxERPS3MoveBillDetail的赋值
            foreach (ParamCallBackDetail d in Details)
            {
                DataRow[] rows = dtDetail.Select("Id=" + d.erpdetailId.ToInt32IfNull(0) + " and UserCode='" + EscapeFilterLiteral(d.skuNo) + "'");
                if (rows == null || rows.Length == 0)
                {
                    rows = dtDetail.Select("UserCode='" + EscapeFilterLiteral(d.skuNo) + "'");
                }
                // Outbound bills (type 2) need only the SKU match above. Other types redo the
                // lookup, ignoring that match and the Id, and require SKU, batch, quantity,
                // production date and expiry date all to equal the callback. Otherwise they fail
                // with -5.
                if (orderType == 2)
                {
                    if (rows == null || rows.Length == 0)
                    {
                        throw new WMSException(-2, "明细中找不到商品编号:" + d.skuNo);
                    }
                }
                else //调拨单入库或其他入库单，则被调整数量、批次号、日期都需要和出库的保持一致
                {
                    rows = dtDetail.Select("UserCode='" + EscapeFilterLiteral(d.skuNo) + "' and GoodsNumber='" + EscapeFilterLiteral(d.batchNumber) + "' and Qty='" + EscapeFilterLiteral(Convert.ToString(d.qty)) + "' and ProduceDate='" + EscapeFilterLiteral(d.manufactureDate) + "' and ValidDate='" + EscapeFilterLiteral(d.validityDate) + "'");

                    if (rows == null || rows.Length == 0)
                    {
                        throw new WMSException(-5, "调拨单入库商品编号:" + d.skuNo + "，数量或批次跟调拨单出库单中不一致");
                    }
                }
                DataRow drDetail = rows[0];
                // When two callback details land on the same row, the second one sets that shared
                // row's Id to 0, so its payload ID is "0". For example, details A and B both
                // matching row 7 send IDs 7 and 0. The change stays in dtDetail.
                if (ids.Contains(drDetail["Id"].ToString()))
                {
                    drDetail["Id"] = 0;
                }
                else
                {
                    ids.Add(drDetail["Id"].ToString());
                }
                DataRow drBaseUnit = GetUnit(drDetail["PID"].ToString(), unitTable, new List<ParamCallBackDetail> { d });
                // Quantity, price, total and unit fields come from the price helper. Cost fields
                // come from the detail row.
                IxsaVanS3PriceHelper priceHelper = new IxsaVanS3PriceHelper(db, shopID).GetBuyBillPrice(d, drDetail, drBaseUnit);
                FxERPS3MoveBillDetail subBill = new FxERPS3MoveBillDetail();
                // __RowIndex numbers the payload details 0, 1, 2 and so on, in callback order.
                subBill.__RowIndex = moveBillDetailRowIndex.ToString();
                moveBillDetailRowIndex++;
                subBill.BillNumberId = drDetail["BillNumberId"].ToString();
                subBill.Remarks = drDetail["Remarks"].ToString();
                subBill.PID = drDetail["PID"].ToString();
                subBill.CostingMethod = drDetail["CostingMethod"].ToString();
                subBill.UserCode = drDetail["UserCode"].ToString();
                subBill.FullName = drDetail["FullName"].ToString();
                subBill.ID = drDetail["ID"].ToString();
                subBill.InputCostPrice = drDetail["InputCostPrice"].ToDecimalIfNull(0).ToString();
                // Batch-managed products take batch and dates from the callback. For other
                // products the batch is blank, and the dates are sent only when the ExtInfo date
                // setting is on.
                if (drDetail["IfUseGoodsNum"].ToBoolean(false))
                {
                    subBill.GoodsNumber = d.batchNumber;
                    subBill.ProduceDate = d.manufactureDate;
                    subBill.ValidDate = d.validityDate;
                }
                else
                {
                    subBill.GoodsNumber = "";
                    subBill.ProduceDate = hasSetDate ? d.manufactureDate : "";
                    subBill.ValidDate = hasSetDate ? d.validityDate : "";
                }

                subBill.GoodsCostPrice = drDetail["GoodsCostPrice"].ToDecimalIfNull(0).ToString();
                subBill.IsInputCostPrice = drDetail["IsInputCostPrice"].ToString();
                subBill.SID = drDetail["SID"].ToString();
                subBill.SFullName = drDetail["SFullName"].ToString();
                subBill.Qty = priceHelper.Qty;
                subBill.Price = priceHelper.Price;
                subBill.Total = priceHelper.Total;
                subBill.CostPrice = drDetail["CostPrice"].ToDecimalIfNull(0);
                // CostTotal uses the helper's quantity, so a CostPrice of 2.5 and a Qty of 4 give
                // 10.
                subBill.CostTotal = subBill.CostPrice * subBill.Qty;
                subBill.IsBaseUnitID = priceHelper.IsBaseUnitID.ToString();
                subBill.UID = priceHelper.UID;
                subBill.MUID = priceHelper.MUID;
                subBill.MQty = priceHelper.MQty;
                subBill.MUnitRate = priceHelper.MUnitRate;        //若为字符串，埋一个坑，注意取值
                subBill.MUnitMsg = drDetail["MUnitMsg"].ToString();
                subBill.MPrice = priceHelper.MPrice;

                subBill.FloatUID = drDetail["FloatUID"].ToString();
                subBill.FloatUnitRate = drDetail["FloatUnitRate"].ToString();
                subBill.FloatUnitMsg = drDetail["FloatUnitMsg"].ToString();
                subBill.FloatUnit = drDetail["FloatUnit"].ToString();
                // FloatQty takes the helper's nQty rather than a value from the detail row.
                subBill.FloatQty = priceHelper.nQty.ToString();

                subBill.InCargoID = drDetail["InCargoID"].ToString();
                subBill.InCargoFullName = drDetail["InCargoFullName"].ToString();
                subBill.OutCargoID = drDetail["OutCargoID"].ToString();
                subBill.OutCargoFullName = drDetail["OutCargoFullName"].ToString();
                subBill.ItemID = drDetail["ItemID"].ToString();
                subBill.ItemName = drDetail["ItemName"].ToString();
                subBill.Draft = drDetail["Draft"].ToBoolean(false);
                subBill.KInID = drDetail["KInID"].ToString();
                subBill.KInFullName = drDetail["KInFullName"].ToString();
                subBill.KOutID = drDetail["KOutID"].ToString();
                subBill.KOutFullName = drDetail["KOutFullName"].ToString();
                subBill.Serial = drDetail["Serial"].ToString();
                subBill.Remarks1 = drDetail["Remarks1"].ToString();
                subBill.Remarks2 = drDetail["Remarks2"].ToString();
                fxs3Index.Details.Add(subBill);
            }
            #endregion
            // The header totals read from dtIndex are replaced by sums over the built details.
            fxs3Index.TotalMoney = fxs3Index.Details.Sum(x => x.Total);
            fxs3Index.TotalQty = fxs3Index.Details.Sum(x => x.Qty);
            return fxs3Index;
        }

        private static string EscapeFilterLiteral(string value)
        {
            // Doubles single quotes for DataTable.Select string literals, so A'B becomes A''B.
            // Null stays null, and concatenation then treats it as empty.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 当有审核条件的时候，使用过账来对传进来的单据先暂存一下，等到让审核过账进促使单据生成对应的调拨在审核，
        /// 有审核条件的出入库过账，直接产生实际的出库单/入库单    
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billIndexId"></param>
        /// <param name="billType"></param>
        public virtual void BackToPass(IDataBase db, int billIndexId, string billType, int shopId)
        {
            // Calls GP_Post_Stock with Poster 2 and reads the intReturn and strMsg output
            // parameters. A return of 0 or less stops the callback with the ERP message. All
            // parameters must be added before ExecProc.
            db.AddInParam("intBillNumberID", billIndexId);
            db.AddInParam("Poster", 2);
            db.AddInParam("intBillType", billType);
            db.AddOutParam("intReturn", DbType.Int32, 20);
            db.AddOutParam("strMsg", DbType.String, 1000);
            db.AddReturnParam();
            db.ExecProc("GP_Post_Stock");
            int ret = db.GetOutParamValue<int>("intReturn");
            string erpMsg = db.GetOutParamValue<string>("strMsg");
            if (ret <= 0)
            {
                throw new WMSException(StopCallBack, "过账失败，错误：" + erpMsg);
            }
        }

        /// <summary>
        /// 其他入库单回调
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="raldalinUpOrder"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override string OtherInOrderCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            try
            {
                // An index row whose draft flag is "False" means the bill is already posted, so
                // the ERP number is returned without sending anything. Any other text, including
                // an empty value, continues.
                DataSet dsBill = GetBillDataSet(db, param, OtherInOrderVchtype);
                DataTable index = dsBill.Tables[0];
                if (index.Rows[0]["draft"].ToString() == "False")
                {
                    return param.ERPBillNo;
                }
                DataTable detail = dsBill.Tables[1];
                if (detail == null || detail.Rows.Count == 0)
                    throw new WMSException(-1, "ERP单据明细不存在!");
                ParamConfig filter = new ParamConfig();
                filter.shopId = shopID;
                filter.storageNo = param.storageNo;
                // The ERP config is looked up by shop, storage and the bill's inbound warehouse
                // KInID, and stored on param before the bill is built.
                filter.erpBillKtypeId = index.Rows[0]["KInID"].ToString();
                param.raldalinConfigErp = new WMS().GetErpConfig(db, filter, param.RaldalinConfig);
                FxERPS3OtherBillIndex fxs3Index = AddOtherInBill(db, shopID, index, detail, param);

                // When posting would apply but products were auto-added while building the bill,
                // the header and every detail are saved as draft instead. Posting is then turned
                // off and "未过账。" is appended to the message.
                bool flag1 = IsBackToPass(db, param.isDraft, shopID, OtherInOrderVchtype.ToInt32IfNull(0), 1);
                FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> rs;
                //单据模式为全程审核模式，并且发生了自动新增商品。则保存为草稿
                if (flag1)
                {
                    fxs3Index.Draft = fxs3Index.productIsUpdate;
                    for (int i = 0; i < fxs3Index.Details.Count; i++)
                        fxs3Index.Details[i].Draft = fxs3Index.Draft;
                    if (fxs3Index.Draft)
                    {
                        flag1 = false;
                        fxs3Index.productUpdateMessage += "未过账。";
                    }
                }

                rs = ToS3APIOtherInBill(db, raldalinUpOrder.ShopId, fxs3Index, flag1);
                // An API error list or a returned bill number of 0 counts as failure. Each marks
                // the upload order IsSync 3 with the message and throws with the API code.
                if (rs.Errors != null && rs.Errors.Count > 0)
                {
                    raldalinUpOrder.Message = rs.Errors[0].ErrorMessage;
                    raldalinUpOrder.IsSync = 3;
                    throw new WMSException(rs.Code, "单据回调失败。" + rs.Errors[0].ErrorMessage);
                }
                if (rs.Result.BillNumberid == 0)
                {
                    raldalinUpOrder.Message = rs.Result.Message;
                    raldalinUpOrder.IsSync = 3;
                    throw new WMSException(rs.Code, "单据回调失败。" + rs.Result.Message);
                }
                // On success, the WMS and ERP bill numbers are recorded, and the message joins any
                // product-update note with the API message.
                raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
                raldalinUpOrder.Message = fxs3Index.productUpdateMessage + rs.Result.Message;
                return param.ERPBillNo;
            }
            catch (WMSException ex)
            {
                // Known callback errors keep their code: the message and IsSync 3 are recorded,
                // and the same exception is rethrown unchanged.
                raldalinUpOrder.Message = ex.Message;
                raldalinUpOrder.IsSync = 3;
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure is rethrown with code -1, and the order is marked IsSync 3
                // with the message.
                raldalinUpOrder.Message = ex.Message;
                raldalinUpOrder.IsSync = 3;
                throw new WMSException(-1, "单据回调失败。" + ex.Message);
            }
        }
    }
}
