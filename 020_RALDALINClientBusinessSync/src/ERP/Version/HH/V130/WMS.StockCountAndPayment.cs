/*
 * Saves stock-count (盘点) results and creates receipt bills (收款单) in the ERP database for the WMS
 * interface. SaveCheckedCount runs in one transaction: it overwrites counted quantities, loads the
 * count rows into SaveTmptab, and calls p_hh_SaveCheckedCount. It then copies the count, pack and
 * serial-number rows into their *_old tables. IsInventory reports whether count rows already exist
 * for a tag and warehouse. AddPaymentBill rejects a WMS number that already has a type-4 bill and
 * resolves the employee and customer IDs. Inside one transaction it writes the header through
 * AddPayBillIndex, then the details, discount and posting, and only after commit fills the
 * callback order numbers.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIParam;
using System.Data;
using RALDALIN.Client.Model;
using Dapper;
using RALDALIN.Client.Business.Sync.CustomEx;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using RALDALIN.SDK.HH;
using RALDALIN;
using System.Transactions;
using RALDALIN.Msg.Push;
using RALDALIN.Client.Business.Sync.ERP.Interface;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V130
{
    /// <summary>
    /// WMS 接口
    /// </summary>
    public partial class WMS : IWMS
    {
        /// <summary>
        /// 保存盘点信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="strInv">盘点表数据</param>
        /// <param name="guid">SaveTmptab GUID</param>
        /// <param name="updatetag"></param>
        /// <param name="raldalinConfigErp"></param>
        /// <param name="billDate"></param>
        /// <param name="upDic">更新数据</param>
        protected virtual void SaveCheckedCount(IDataBase db, string strInv, string guid, int updatetag, RaldalinConfigErp raldalinConfigErp, string billDate, Dictionary<int, decimal> upDic)
        {
            // Any exception inside the try rolls back everything, including the quantity updates,
            // so a failure in the stored procedure or in the archive leaves checkedcount
            // unchanged.
            try
            {
                db.BeginTransaction();

                // upDic maps checkedcount row id to its new counted quantity; a null or empty map
                // skips the update and goes straight to the save step.
                if (upDic != null && upDic.Count > 0)
                {
                    db.ClearParam();
                    string sql = "";

                    // Each pair adds one semicolon-terminated UPDATE to a single batch, so n
                    // entries cost one round trip. For example {7: 3.5} yields "update
                    // checkedcount set CheckedNumber=3.5 where id=7 and UpdateTag=… and
                    // KTypeID='…';". The UpdateTag and KTypeID filters keep the update to rows of
                    // this count session and warehouse.
                    foreach (KeyValuePair<int, decimal> item in upDic)
                    {
                        sql += string.Format("update checkedcount set CheckedNumber={0} where id={1}", item.Value, item.Key) + string.Format(" and  UpdateTag={0} and KTypeID='{1}';", updatetag, raldalinConfigErp.KTypeId);
                    }

                    db.ExecSQL(sql);
                }

                // Cleared before the procedure parameters are added, so no parameter from the
                // update batch is sent with the procedure call.
                db.ClearParam();

                // With an empty strInv nothing is saved or archived, and only the quantity updates
                // (if any) are committed.
                if (!strInv.IsNullOrEmpty())
                {
                    // Old temp rows for this GUID are removed first so the procedure reads only
                    // this call's rows. strInv is appended straight after the column list, so it
                    // must be a SELECT or VALUES clause producing GUID, UName and UValues.
                    db.ExecSQL("DELETE FROM SaveTmptab WHERE  GUID =" + guid + ";insert into SaveTmptab(GUID,UName,UValues) " + strInv);
                    db.AddInParam("checkedmode", 1);
                    db.AddInParam("updatetag", updatetag);
                    db.AddInOutParam("checkedid", DbType.Int32, WMS.SalenVchtype, WMS.JCDBillType);
                    db.AddInParam("szguid", guid);
                    db.AddInParam("szktypeid", raldalinConfigErp.KTypeId);
                    db.AddInParam("szetypeid", raldalinConfigErp.ETypeId);
                    // An unparsable or empty billDate falls back to default(DateTime), which
                    // formats as 0001-01-01.
                    db.AddInParam("szdate", billDate.ToDateTimeIfNull(default(DateTime)).ToString("yyyy-MM-dd"));
                    db.AddReturnParam();
                    db.ExecProc("p_hh_SaveCheckedCount");

                    int checkedID = db.GetOutParamValue<int>("checkedid");
                    string returnValue = db.GetReturnValue<string>();
                    // The procedure signals failure by a negative checkedid; its return value then
                    // carries a numeric code that is turned into a readable reason.
                    if (checkedID < 0)
                    {
                        switch (returnValue)
                        {
                            case "-101":
                                returnValue = "商品被删除";
                                break;
                            case "-105":
                                returnValue = "请检查序列号";
                                break;
                            case "-106":
                                returnValue = "未盘转已盘，存在已盘点的商品";
                                break;
                            case "-107":
                                returnValue = "口味管理商品";
                                break;
                            case "-108":
                                returnValue = "商品对应口味信息不存在";
                                break;
                            // Unknown codes produce an empty reason, so the exception message is
                            // just the generic prefix.
                            default:
                                returnValue = "";
                                break;
                        }
                        throw new WMSException(-2, "添加盘单点错误" + (returnValue.IsNullOrEmpty() ? "" : " " + returnValue));
                    }

                    // Archives this session's rows with checkedmode 3 and checkorderid set to the
                    // source checkedcount id, skipping rows with an empty ptypeid. Archived rows
                    // get tag (-updatetag)+1000000; for updatetag -5 that is 1000005, the same
                    // value Math.Abs(updatetag)+1000000 clears first, so rerunning replaces rather
                    // than duplicates. Pack and serial rows are copied only where they join to a
                    // matching checkedcount row by product, warehouse, employee, tag and order id.
                    db.ExecSQL($"delete CheckedCount_old where UpdateTag= {Math.Abs(updatetag) + 1000000} and ETypeid='{raldalinConfigErp.ETypeId}' and ktypeid = '{raldalinConfigErp.KTypeId}'; " +
                        $"insert into checkedcount_old(ktypeid,ptypeid,kwtypeid,sltypeid,goodsorderid,costmode,checkednumber,updatetag,stockqty, " +
                        $"[date],jobnumber,outfactorydate,usefulenddate,goodsbatchid,total,etypeid,checkedmode,checkSideQty,pgholqty,pgholInqty,stockpgholinqty,checkorderid) " +
                        $" select ktypeid,ptypeid,kwtypeid,sltypeid,goodsorderid,costmode,checkednumber,(-updatetag) + 1000000,stockqty,[date],jobnumber,outfactorydate,usefulenddate,goodsbatchid,  total," +
                        $"etypeid,3,checkSideQty,pgholqty,pgholInqty,stockpgholinqty,id from checkedcount " +
                        $"where ptypeid<>'' and  updatetag= {updatetag} and ETypeid='{raldalinConfigErp.ETypeId}' and ktypeid = '{raldalinConfigErp.KTypeId}' order by [Id];" +
                        $"delete from pgcheckedcount_old  where updatetag= {Math.Abs(updatetag) + 1000000} and ETypeid='{raldalinConfigErp.ETypeId}' and ktypeid = '{raldalinConfigErp.KTypeId}';" +
                        $"Insert into pgcheckedcount_old(ptypeid, ktypeid,etypeid,date,UpdateTag, pgDetail, pgQty, checkpgqty, IsCut, checkedorderid) " +
                        $" select a.ptypeid, a.ktypeid,a.etypeid,a.date,(-a.updatetag) + 1000000,a.pgDetail,a.pgQty,a.checkpgqty,a.IsCut,a.checkedorderid from pgcheckedcount a,checkedcount b " +
                        $" where a.ptypeid =b.ptypeid and a.ktypeid = b.ktypeid and a.etypeid = b.etypeid and a.checkedorderid = b.id and a.updatetag = b.updatetag and b.updatetag={updatetag} and b.ETypeid='{raldalinConfigErp.ETypeId}' and b.ktypeid = '{raldalinConfigErp.KTypeId}';" +
                        $"delete from Sn_checkSerial_old  where updatetag= {Math.Abs(updatetag) + 1000000} and ETypeid='{raldalinConfigErp.ETypeId}' and ktypeid = '{raldalinConfigErp.KTypeId}' " +
                        $" Insert into Sn_checkSerial_old(Checkedorderid,ptypeid, ktypeid,sltypeid,etypeid,snNO,SnDemo,SnOrderID,updatetag,checkdate) " +
                        $" select a.Checkedorderid,a.ptypeid, a.ktypeid,a.sltypeid,a.etypeid,a.snNO,a.SnDemo,a.SnOrderID,(-a.updatetag) + 1000000,a.checkdate from " +
                        $" Sn_checkSerial a,checkedcount b " +
                        $" where a.ptypeid =b.ptypeid and a.ktypeid = b.ktypeid and a.sltypeid = b.sltypeid and a.etypeid = b.etypeid and a.updatetag = b.updatetag and a.Checkedorderid=b.ID and b.updatetag={updatetag} and b.ETypeid='{raldalinConfigErp.ETypeId}' and b.ktypeid = '{raldalinConfigErp.KTypeId}';");
                }

                db.CommitTransaction();
                db.ClearParam();
            }
            catch (Exception ex)
            {
                // Every error, including the WMSException raised above, is rewrapped with code -2
                // and only the original message, so the inner stack trace and code are not kept.
                db.RollbackTransaction();
                throw new WMSException(-2, ex.Message);
            }
        }

        /// <summary>
        /// 判断是否已盘点
        /// </summary>
        /// <param name="db"></param>
        /// <param name="updateTag"></param>
        /// <param name="ktypeId"></param>
        /// <returns></returns>
        protected virtual bool IsInventory(IDataBase db, int updateTag, string ktypeId)
        {
            // Parameters left from earlier calls on the shared db object are dropped because this
            // query is plain text.
            db.ClearParam();
            // Single quotes in the warehouse ID are doubled, and null becomes an empty string,
            // before it is embedded in the SQL text. Rows with an empty PTypeID are ignored, so
            // only real product lines count as an existing inventory.
            string sql = string.Format("select top 1 * from checkedcount where  UpdateTag={0} and KTypeID='{1}' and PTypeID<>''", updateTag, (ktypeId ?? "").Replace("'", "''"));
            DataTable dt = db.GetDataTable(sql);

            if (dt == null || dt.Rows.Count == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 新增收款单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="param"></param>
        /// <param name="raldalinUpOrder"></param>
        /// <returns></returns>
        public override string AddPaymentBill(IDataBase db, int shopId, ParamPayBill param, RaldalinUpOrderBase raldalinUpOrder)
        {
            // The ERP bill number is derived from the shop and WMS number and is used both for the
            // duplicate check and as the new bill's Number.
            string erpNumber = GetBillNumber(db, shopId, param.WMSBillNo);

            // BillType 4 matches the VchType 4 written by AddPayBillIndex, so this finds a receipt
            // already created for the same number.
            DataTable dt = db.GetDataTable(string.Format("select * from Dlyndx where Number = '{0}' and BillType={1}", (erpNumber ?? "").Replace("'", "''"), 4));

            if (dt != null && dt.Rows.Count > 0)
            {
                // The duplicate case throws StopCallBack with the existing ERP number attached,
                // unlike the -2 validation errors below.
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + erpNumber, erpNumber);
            }

            ParamConfig pc = new ParamConfig();
            pc.shopId = shopId;
            pc.empNo = param.empNo;
            pc.userNo = param.userNo;
            // Config lookup and both checks run before the transaction opens, so a missing
            // employee or customer mapping fails without touching the database.
            param.raldalinConfigErp = GetErpConfig(db, pc, param.RaldalinConfig);
            if (param.raldalinConfigErp.ETypeId.IsNullOrEmpty())
            {
                throw new WMSException(-2, "职员编号" + param.empNo + "在ERP中没有找到对应信息！");
            }
            if (param.raldalinConfigErp.BTypeId.IsNullOrEmpty())
            {
                throw new WMSException(-2, "用户编号" + param.userNo + "在ERP中没有找到对应信息！");
            }

            int id = 0;
            try
            {
                db.BeginTransaction();
                #region 操作单据
                //写入收款单主表
                id = AddPayBillIndex(db, param, erpNumber);
                // Only -1 is treated as a failed header insert; the id is then passed as the bill
                // id to every later step.
                if (id == -1)
                {
                    throw new WMSException(-2, "添加收款单信息失败！");
                }
                //写入结算方式
                AddPayBillDetail(db, id, shopId, param);

                //写入优惠  -- 兼容
                if (param.discountTotal.ToDecimalIfNull(0) > 0)
                {
                    AddPayBillDiscountTotal(db, id, shopId, param);
                }

                // Called with the new id as both bill ids and the customer ID, after all detail
                // rows exist, since it runs on the finished draft.
                BackToPassDraftDly(db, id, id, param.raldalinConfigErp.BTypeId);
                //上传收款单--平台
                //如果返回的收款单ID不为空表示地推生成下单成功的单据
                if (param.ERPBillNos != null && param.ERPBillNos.Count > 0)
                {
                    SaveToBakGathering(db, id, param);
                }
                #endregion
                db.CommitTransaction();
            }
            catch (WMSException ex)
            {
                db.RollbackTransaction();
                throw ex;
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                throw ex;
            }

            // The callback numbers are set only after a successful commit, so a thrown error
            // leaves raldalinUpOrder unchanged.
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = erpNumber;
            return erpNumber;
        }

        /// <summary>
        /// 添加收款单头
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="erpNumber"></param>
        /// <returns></returns>
        public virtual int AddPayBillIndex(IDataBase db, ParamPayBill param, string erpNumber)
        {
            // billDate falls back to the current time when absent, and the procedure receives it
            // as a yyyy-MM-dd date string.
            db.AddInParam("Date", param.billDate.ToDateTimeStr(DateTime.Now).ToString("yyyy-MM-dd", "", 0));
            db.AddInParam("Number", erpNumber);
            db.AddInParam("VchType", 4);

            // The summary/comment text always starts with the third-party marker and the WMS
            // number, followed by the caller's remark. GetSummaryOrComment then splits it into
            // summary and comment according to the configured setting.
            string summaryComment = "第三方添加 单号:" + param.WMSBillNo + " ";
            var sumcmt = GetSummaryOrComment(param.RaldalinConfig.SummaryOrComment, summaryComment + param.remark, "", "");
            db.AddInParam("summary", sumcmt["Summary"]);
            db.AddInParam("Comment", sumcmt["Comment"]);

            db.AddInParam("btypeid", param.raldalinConfigErp.BTypeId);
            db.AddInParam("gatherbtypeid", "");
            db.AddInParam("zctypeid", "");
            db.AddInParam("etypeid", param.raldalinConfigErp.ETypeId.IsNullOrEmpty() ? "" : param.raldalinConfigErp.ETypeId);
            db.AddInParam("ktypeid", "");
            db.AddInParam("ktypeid2", "");
            db.AddInParam("Atypeid", "");
            db.AddInParam("ifcheck", "");
            db.AddInParam("checke", "");
            db.AddInParam("Period", 0);
            string account = "";
            db.AddInParam("accounte", account);                      //账套
            db.AddInParam("inputno", "00000");
            db.AddInParam("inputno1", "");
            db.AddInParam("szPostNo", "00000");
            // draft 4 and VchType 4 together define the kind and state of the receipt bill the
            // procedure inserts; BackToPassDraftDly later acts on this bill.
            db.AddInParam("draft", 4);
            db.AddInParam("redword", "F");
            db.AddInParam("nAttach", 0);
            db.AddInParam("nBillType", 0);
            db.AddInParam("szGatheringDate", DateTime.Now.ToString("yyyy-MM-dd"));
            db.AddInParam("szProjectid", param.raldalinConfigErp.DTypeId);
            db.AddInParam("PRTypeid", "");
            db.AddInParam("VchtypeState", 2);
            db.AddInParam("VIPCardID", "0");
            db.AddInParam("VIPDisCount", 0);
            db.AddInParam("DefDiscount", 0);
            db.AddInParam("nTotal", param.total);
            db.AddInParam("nInvoceTag", 0);
            db.AddInParam("bomtype", 0);
            db.AddInParam("nlsRetail", 0);
            db.AddInParam("nlsfull", 0);
            db.AddInParam("nFromOrderCode", 0);
            db.AddInParam("FeeType", -1);
            db.AddInParam("nFeeTotal", 0);
            db.AddInParam("FeeBtypeid", "");

            db.AddInParam("SaveCardID", 0);
            // A fresh GUID is generated for each insert, so repeated calls never share one.
            db.AddInParam("guid", Guid.NewGuid().ToString());
            db.AddInParam("IsPOS", 0);
            db.AddInParam("savemenid", 0);
            db.AddInParam("mdtypeid", 0);
            db.AddInParam("isAccept", 0);
            db.AddInParam("DataSource", "");
            db.AddInParam("MenID", "0");
            db.AddInParam("noinvoice", 0);
            db.AddInParam("fctypeid", "00001");
            db.AddInParam("fcrate", 1);
            db.AddInParam("isFcAuto", 0);
            db.AddInParam("wtypeid", "");
            db.AddInParam("wgtypeid", "");
            db.AddInParam("chkPBomItem", 1);
            db.AddInParam("bomptypeid", "");
            db.AddInParam("bomvchcode", 0);
            db.AddInParam("scanbomcode", 0);
            // Z_Insertdlyndx reports the new bill id through its return value rather than an
            // output parameter.
            db.AddReturnParam();
            db.ExecProc("Z_Insertdlyndx");
            string newid = db.GetReturnValue<string>();
            // The return value is read as a string and converted with ToInt32IfNull; the caller
            // treats -1 as failure.
            return newid.ToInt32IfNull(0);
        }
    }
}
