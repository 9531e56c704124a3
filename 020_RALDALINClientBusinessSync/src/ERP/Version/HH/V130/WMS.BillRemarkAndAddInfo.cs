/*
 * Writes third-party warehouse callback results back into ERP bills, looks up or builds stock rows
 * for products, and creates new bill headers. UpdateBillRemark builds one Comment update per
 * matched detail row and runs them as a single batch, then passes the header's summary and comment
 * on to UpdateBillSummaryOrComment. GetGoodsStocks falls back to a zero-quantity row and calls
 * p_hh_GetGoodsBatchID when a batch-tracked product has no stock match. AddInfo runs the
 * Z_Insertdlyndx procedure, using GetAtypeId to pick an account for other-in/other-out bill types.
 * All of these share one IDataBase parameter collection; only p_hh_GetGoodsBatchID clears it
 * before adding parameters.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.Enum;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V130
{
    public partial class WMS : ERP.Interface.IWMS
    {
        /// <summary>
        ///  进销存更新单据信息
        /// </summary>
        /// <param name="db">数据库操作</param>
        /// <param name="shopID">店ID</param>
        /// <param name="param">回调参数</param>
        /// <param name="dataSet">单据数据包</param>
        /// <param name="orderType">单据类型(1：入库单，2：出库单</param>
        /// <returns></returns>
        public override string UpdateBillRemark(IDataBase db, int shopID, ParamCallBack param, DataSet dataSet, int orderType, EnumUpOrderType upOderType)
        {
            // At least two tables are required: table 0 holds the bill header and table 1 holds
            // the detail rows; otherwise a -2 WMSException is thrown.
            if (dataSet == null || dataSet.Tables == null || dataSet.Tables.Count < 2)
            {
                throw new WMSException(-2, "未找到单据相关信息！");
            }
            var dtOrder = dataSet.Tables[0];
            // The header must have a row, because row 0 later supplies Vchcode, summary and
            // Comment for the header-level update.
            if (dtOrder == null || dtOrder.Rows.Count <= 0)
            {
                throw new WMSException(-2, "未找到单据明细相关信息！");
            }

            var dtOrderDetail = dataSet.Tables[1];
            List<ParamCallBackDetail> raldalinOrderDetails = new List<ParamCallBackDetail>();
            string strUpdateSql = "";
            int i = 0;
            var details = param.detail;
            // Only detail rows whose atypeid equals this value are handled; both the unit lookup
            // and the per-row updates use this same row set.
            var rows = dtOrderDetail.Select(" atypeid='0000100001'");
            List<string> ptypeids = new List<string>();
            // Collects distinct ptypeids; for example, rows with A, B, A give the list [A, B].
            foreach (var row in rows)
            {
                if (!ptypeids.Contains(row["ptypeid"].ToString()))
                {
                    ptypeids.Add(row["ptypeid"].ToString());
                }
            }
            // If no unit rows come back, the method returns this message string and nothing is
            // written. It does not throw.
            var dtUnit = SyncFactory.GetProduct(shopID.ToString()).GetProductUnitByPtypeId(db, ptypeids.ToJoinSqlString());
            if (dtUnit == null || dtUnit.Rows.Count == 0)
            {
                return "未找到商品的单位信息";
            }
            // The detail DataTable's TableName becomes the target table of every update statement.
            string tableName = dtOrderDetail.TableName;
            foreach (var row in rows)
            {
                // Callback lines are matched to a row by skuNo equal to the row's pusercode.
                // Several lines may match one row. Rows with no match are skipped and do not
                // advance i.
                raldalinOrderDetails = details.Where(p => p.skuNo == row["pusercode"].ToString()).ToList();
                if (raldalinOrderDetails != null && raldalinOrderDetails.Count != 0)
                {
                    string comment = "";
                    string strAssClass = "";//辅助类含有数量，如自动校验不成功可以使用辅助类
                    foreach (var raldalinOrderDetail in raldalinOrderDetails)
                    {
                        // Each matched line adds quantity, unit and a space, with a null quantity
                        // counted as 0; for example, (2, 箱) and (null, 个) give "2箱 0个 ".
                        strAssClass += raldalinOrderDetail.assQty.ToDecimalIfNull(0) + raldalinOrderDetail.assUnit + " ";
                    }
                    // The new comment is the existing row Comment, the write-back marker, 入库 when
                    // orderType is 1 or 出库 otherwise, then the assist-quantity text, cut to 255 by
                    // SubOrderCommentLength. The index i gives each statement its own parameter
                    // name.
                    db.AddInParam("Comment_" + i, OrderImportUtil.SubOrderCommentLength($"{row["Comment"]} 第三方回写:{(row["Comment"].ToString().Contains(comment) ? "" : comment + " ")}{(orderType == 1 ? "入库" : "出库")}{strAssClass}", 255));
                    // One update per matched row, keyed by vchcode, vchtype, PtypeId and DlyOrder;
                    // the statements are joined with semicolons so they run in one batch.
                    strUpdateSql += string.Format("update {0} set Comment=@Comment_{1}  where vchcode={2} and vchtype={3} and PtypeId='{4}' and DlyOrder='{5}';", tableName, i, row["vchcode"].ToString(), row["vchtype"].ToString(), row["ptypeid"], row["DlyOrder"].ToString());
                    i++;
                }
            }

            // No detail row matched any callback line, so there is nothing to write back.
            if (strUpdateSql.IsNullOrEmpty())
            {
                throw new WMSException(-2, "单据回写明细数据为空");
            }
            // All statements run in a single ExecSQL call; a false result raises a -2
            // WMSException.
            if (!db.ExecSQL(strUpdateSql))
            {
                throw new WMSException(-2, "回写单据明细失败");
            }
            // The header update gets strBackRemark plus the callback remark, the config's
            // SummaryOrComment setting, and the header's current summary and Comment.
            UpdateBillSummaryOrComment(db, dtOrder.Rows[0]["Vchcode"].ToInt32IfNull(0), param.RaldalinConfig.SummaryOrComment, strBackRemark + param.remark, dtOrder.Rows[0]["summary"].ToString(), dtOrder.Rows[0]["Comment"].ToString());
            // On success the ERP bill number from the callback is returned, so callers get either
            // this value or the missing-unit message.
            return param.ERPBillNo;
        }
        /// <summary>
        /// 获取当前商品的商品编号以及数量(在对应的集合中查不到，返回一个数量为0的DataRow)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ptypeStock"></param>
        /// <param name="raldalinProduct"></param>
        /// <param name="ktypeId"></param>
        /// <param name="detail"></param>
        /// <returns></returns>
        public virtual DataRow GetGoodsStocks(IDataBase db, DataTable ptypeStock, RaldalinProductRelations raldalinProduct, string ktypeId, ParamInventoryBillDetail detail)
        {
            // Single quotes in values are doubled so the DataTable.Select expression stays valid;
            // for example, O'Neil becomes O''Neil.
            string filter = "PTypeID='" + EscapeFilterValue(raldalinProduct.ERPType) + "'";
            if (raldalinProduct.IsJobNumber == 1)
            {
                // Batch-tracked products (IsJobNumber 1) must also match batch number, validity
                // date and manufacture date as exact strings.
                filter += " and JobNumber='" + EscapeFilterValue(detail.batchNumber) + "' and UsefulEndDate='" + EscapeFilterValue(detail.validityDate) + "' and OutFactoryDate='" + EscapeFilterValue(detail.manufactureDate) + "'";
            }
            DataRow curStock = ptypeStock.Select(filter).FirstOrDefault();
            // When nothing matches, a row with the table's schema is built from NewRow and filled
            // with zero and empty defaults. NewRow does not add the row to the table.
            if (curStock == null || curStock["PTypeID"].IsNull())
            {
                curStock = ptypeStock.NewRow();
                // Stock tables name their quantity column either Qty or StockQty; whichever one
                // exists is set to 0.
                if (ptypeStock.Columns.Contains("Qty"))
                {
                    curStock["Qty"] = 0;
                }
                else
                {
                    curStock["StockQty"] = 0;
                }
                curStock["total"] = 0;
                curStock["GOODSORDERID"] = 0;
                curStock["JobNumber"] = "";
                curStock["UsefulEndDate"] = "";
                curStock["OutFactoryDate"] = "";
                curStock["IsNew"] = "0";
                curStock["GoodsBatchID"] = "";
                // For batch products the synthesized row is flagged IsNew "1" and gets a batch ID
                // from the stored procedure, which throws if none is produced.
                if (raldalinProduct.IsJobNumber == 1)
                {
                    curStock["IsNew"] = "1";
                    curStock["GoodsBatchID"] = p_hh_GetGoodsBatchID(db, raldalinProduct.ERPType, ktypeId, detail);
                    curStock["JobNumber"] = detail.batchNumber;
                    curStock["UsefulEndDate"] = detail.validityDate;
                    curStock["OutFactoryDate"] = detail.manufactureDate;
                }
            }
            return curStock;
        }

        private static string EscapeFilterValue(object value)
        {
            // Convert.ToString turns null into an empty string before the quotes are doubled.
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// 通过p_hh_GetStockPtypecheckGoodsBatchID添加批次
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public virtual string p_hh_GetGoodsBatchID(IDataBase db, string ptypeId, string ktypeId, ParamInventoryBillDetail detail)
        {
            // Parameters are cleared first because the db object keeps its parameter set between
            // calls.
            db.ClearParam();
            db.AddInParam("Cmode", "good");
            db.AddInParam("Ptypeid", ptypeId);
            db.AddInParam("Ktypeid", ktypeId);
            db.AddInParam("kwtypeid", "");
            db.AddInParam("szBlockno", detail.batchNumber);
            db.AddInParam("szProdate", detail.manufactureDate);
            db.AddInParam("szUsefulEndDate", detail.validityDate);
            // goodsorderID and szGoodsBatchID are in/out parameters that the procedure fills in.
            db.AddInOutParam("goodsorderID", DbType.Int32, 50, 0);
            db.AddInOutParam("szGoodsBatchID", DbType.String, 50, "");
            db.AddReturnParam();
            db.ExecProc("p_hh_GetStockPtypecheckGoodsBatchID");

            // The goodsorderID output is read but its value is not used.
            db.GetOutParamValue<string>("goodsorderID");
            string szGoodsBatchId = db.GetOutParamValue<string>("szGoodsBatchID");
            // An empty batch ID is treated as failure and reported with the SKU and batch number.
            if (szGoodsBatchId.IsNullOrEmpty())
            {
                throw new WMSException(-2, "添加商品:[" + detail.skuNo + "]的批次信息[" + detail.batchNumber + "]错误");
            }
            return szGoodsBatchId;
        }

        /// <summary>
        /// 获取ERP类型
        /// </summary>
        /// <param name="upOrderType"></param>
        /// <returns></returns>
        public override string GetErpBillType(EnumUpOrderType upOrderType)
        {
            // The ERP voucher type string comes entirely from HHOrderIndexHelper for the given
            // upload type.
            return HHOrderIndexHelper.GetErpVchType(upOrderType);
        }
        /// <summary>
        /// 添加其它入库/出库暂估收入/费用单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="erpNumber"></param>
        /// <param name="vchType"></param>
        /// <returns></returns>
        public virtual int AddInfo(IDataBase db, ParamAddCallBack param, string erpNumber, int vchType, string gatheringDate)
        {
            // Only other-in and other-out bill types get an income/expense account looked up;
            // every other type passes an empty Atypeid.
            if (vchType == OtherInOrderVchtype || vchType == OtherOutOrderVchtype)
            {
                string atypeId = GetAtypeId(db, vchType);
                db.AddInParam("Atypeid", atypeId);//收入/费用科目编号
            }
            else
            {
                db.AddInParam("Atypeid", "");//收入/费用科目编号
            }
            db.AddInParam("chkPBomItem", 1);
            db.AddInParam("Period", 0);
            // billDate is parsed with the current time as fallback and sent as yyyy-MM-dd.
            db.AddInParam("Date", param.billDate.ToDateTimeStr(DateTime.Now).ToString("yyyy-MM-dd"));
            db.AddInParam("Number", erpNumber);
            db.AddInParam("VchType", vchType);
            string strSummary = "第三方添加 单号:" + param.WMSBillNo + " ";
            // GetSummaryOrComment returns a dictionary whose Summary and Comment entries feed the
            // two parameters below.
            Dictionary<string, string> replaceStrings = GetSummaryOrComment(param.RaldalinConfig.SummaryOrComment, strSummary + param.remark, "", "");
            db.AddInParam("summary", replaceStrings["Summary"]);//摘要
            db.AddInParam("Comment", replaceStrings["Comment"]);//备注
            db.AddInParam("btypeid", param.raldalinConfigErp.BTypeId ?? "");//往来单位
            db.AddInParam("gatherbtypeid", "");//收料单位
            db.AddInParam("zctypeid", "");//帐套编号
            db.AddInParam("etypeid", param.raldalinConfigErp.ETypeId.IsNullOrEmpty() ? "" : param.raldalinConfigErp.ETypeId);//业务员编号
            db.AddInParam("ktypeid", param.raldalinConfigErp.KTypeId);//仓库编号
            db.AddInParam("ktypeid2", "");//转入仓库编号
            db.AddInParam("ifcheck", "");//审核状态
            db.AddInParam("checke", "");//审核人编码
            string accounte = "";
            db.AddInParam("accounte", accounte);//记帐员编码
            db.AddInParam("inputno", param.raldalinConfigErp.ETypeId.IsNullOrEmpty() ? "" : param.raldalinConfigErp.ETypeId);//制单人编码
            db.AddInParam("inputno1", "");//制单人
            db.AddInParam("szPostNo", "00000");//操作员编码
            db.AddInParam("draft", 1);//草稿标志 
            db.AddInParam("redword", "F");//红蓝单标志
            db.AddInParam("nAttach", 0);//附件数
            db.AddInParam("nBillType", 0);//单据类型
            db.AddInParam("szGatheringDate", gatheringDate);//收付款时间
            db.AddInParam("szProjectid", param.raldalinConfigErp.DTypeId);//项目编号
            db.AddInParam("PRTypeid", "");//生产订单编号
            db.AddInParam("VchtypeState", 2);//表示该单据是由第三方系统传递过来
            db.AddInParam("VIPCardID", "0");//会员卡ID
            db.AddInParam("VIPDisCount", 0);//会员折扣
            db.AddInParam("DefDiscount", 0);//优惠折扣点
            db.AddInParam("nTotal", 0);//折扣金额
            db.AddInParam("nInvoceTag", 0);//发票打印标识 0：未打印 1：已打印
            db.AddInParam("nlsRetail", 0);//零售标志
            db.AddInParam("nlsfull", 0);//完成标志
            db.AddInParam("nFromOrderCode", 0);//来源订单ID
            db.AddInParam("FeeType", -1);//客单收款项目
            db.AddInParam("nFeeTotal", 0);//客单收款金额
            db.AddInParam("FeeBtypeid", "");//营销员收款会员
            db.AddInParam("SaveCardID", 0);
            // A fresh GUID is generated on every call, so each inserted header gets its own value.
            db.AddInParam("guid", Guid.NewGuid().ToString());//第三方掌市宝，单据GUID，所有单据共有
            db.AddInParam("IsPOS", 0);//全渠道CRM-POS标志，1 表示单据来源于POS; 0 表示单据来源于CRM
            db.AddInParam("savemenid", 0);//单据做出菜单ID
            db.AddInParam("mdtypeid", 0);//铺位编号
            db.AddInParam("isAccept", 0);//已接受标志
            db.AddInParam("DataSource", "");//单据来源0:Ipad；1:Pc；2:ERP 3经销商系统 4:UGOLD搜索引擎[UAPI](UAPI ID)5:UGOLD搜索引擎[支付宝](UAPI ID)6:UGOLD搜索引擎[站内](UAPI ID)7:UGOLD搜索引擎[PDA](UAPI ID)
            db.AddInParam("MenID", "0");//菜谱ID,0
            db.AddInParam("noinvoice", 0);//零售不开发票,0
            db.AddInParam("fctypeid", "00001");//币种,默认00001
            db.AddInParam("fcrate", 1);//币种汇率,1
            db.AddInParam("isFcAuto", 0);//币种预设汇率产生时否自动更新,0
            db.AddInParam("wtypeid", "");//所属部门
            db.AddInParam("wgtypeid", "");//员工组
            db.AddInParam("bomptypeid", "");//产成品编号
            db.AddReturnParam();
            db.ExecProc("Z_Insertdlyndx");

            // The procedure's return value is converted to int, with 0 as the fallback.
            return db.GetReturnValue<string>().ToInt32IfNull(0);
        }
        protected static string GetAtypeId(IDataBase db, int vchType)
        {
            // The parent account group depends on the bill type: one constant for other-in,
            // another for other-out.
            string strGroupId = "0000300002";
            if (vchType == OtherOutOrderVchtype)
            {
                strGroupId = "0000400002";
            }
            // Lists the non-deleted child accounts directly under the chosen parent group.
            DataTable dtSource = db.GetDataTable("select a.atypeid, arec,a.afullname,a.parid,a.ausercode,a.asonnum AS sonnum,WxMchID,payType  ,' ' ftypeid  from   fn_ATYPEall('N') a where a.parid = '" + strGroupId +
                  "' and deleted = 0 ");
            if (dtSource != null && dtSource.Rows.Count != 0)
            {
                string atypename = "其它入库收入";
                if (vchType == OtherOutOrderVchtype)
                {
                    atypename = "其它出库费用";
                }
                // The account whose full name equals the expected name is preferred; otherwise the
                // first child row is used.
                var dr = dtSource.Select("afullname='" + atypename + "'").FirstOrDefault();//其他入库收入科目
                if (dr == null)
                {
                    dr = dtSource.Rows[0];
                }
                return dr["atypeid"].ToString();
            }
            // If the group has no children, an empty account id is returned.
            return "";
        }
    }
}
