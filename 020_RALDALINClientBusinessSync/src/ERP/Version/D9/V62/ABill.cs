/*
 * Imports a list of payment records into the ERP database as receipt bills, with one database
 * transaction per payment. ImportPay loops over the payments, calls addErpPay for each, tallies
 * the string it returns and hands each outcome to the importABillDG callback when one is set.
 * addErpPay checks the ERP configuration and customer mapping, then writes the bill header through
 * addABillIndex, one detail row through addPayDetail and a relation record. It commits only when
 * every step passes, and otherwise rolls back and logs a reason. ExistsBill and GetAtypeid are
 * lookups that the header step runs on the same db object before it adds its own insert
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using System.Data;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.Extension;  
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.Base;
namespace RALDALIN.Client.Business.Sync.ERP.Version.D9.V62
{
    /// <summary>
    /// Receipt bill importer for this ERP version. ABillType "4" is the BillType used both by the
    /// duplicate checks and by the inserted BillIndex row.
    /// </summary>
    public class ABill : IABill  
    {
        /// <summary>
        /// 单据类型
        /// </summary>
        public const string ABillType = "4";
        /// <summary>
        /// Counts results by addErpPay's return value. For example, three payments returning "1",
        /// "" and "0" give successCount 1, existCount 1 and failCount 1.
        /// </summary>
        public override ImportOrderResult ImportPay(RaldalinConfig cfg, int JobbatchId, List<PayListItemResult> pays)
        {
            ImportOrderResult result = new ImportOrderResult();
            result.successCount = 0;
            result.failCount = 0;
            // A null or empty list returns the zero counts without touching the database.
            if (pays == null || pays.Count == 0)
            {
                return result;
            }

            for (int i = 0, l = pays.Count; i < l; i++)
            {
                string flat = this.addErpPay(cfg, JobbatchId, pays[i]);
                switch (flat)
                {
                    case "1":
                        result.successCount++;
                        break;
                    case "":
                        result.existCount++;
                        break;
                    default:
                        result.failCount++;
                        break;
                }

                // The callback gets true for both new and already-existing bills, so a duplicate
                // counts as success here. Any exception it throws is caught, so the remaining
                // payments are still imported.
                if (importABillDG != null)
                {
                    try
                    {
                        bool bIsSucc = (flat == "1" || flat == "") ? true : false;
                        importABillDG(cfg, pays[i], bIsSucc);
                    }
                    catch { }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns "1" when the bill was committed, "" when it already exists and nothing was
        /// written, and "0" on any failure. Each failure path rolls back before it writes its log
        /// entry.
        /// </summary>
        public virtual string addErpPay(RaldalinConfig cfg, int JobbatchId, PayListItemResult pay)
        {
            RALDALIN.QCTABillLogDal raldalinBll = new RALDALIN.QCTABillLogDal();
            string shopID = cfg.shopID.ToString();
            IDataBase db = DataBaseHelper.GetDB(shopID);
            try
            {
                db.BeginTransaction();
                RaldalinConfigErp erpcfg = SyncFactory.GetConfig(shopID).GetErpType(db, cfg);
                // Even without configuration, the method checks for an existing bill. This way a
                // repeated import is reported as existing rather than as a configuration failure.
                if (erpcfg == null)
                {
                    // The bill number is derived from payNo and the shop id. addABillIndex uses
                    // the same derivation, so both checks look for the same code.
                    string ordernumber2 = OrderImportUtil.getErpABillNumber(pay.payNo,cfg.shopID);
                    DataTable dtIndex = ExistsBill(db, ordernumber2, ABillType);
                    if (dtIndex != null && dtIndex.Rows.Count > 0)
                    {
                        db.RollbackTransaction();
                        return "";
                    }
                    db.RollbackTransaction();
                    // Log level 2 marks business failures here, 1 marks success and 3 marks
                    // exceptions.
                    raldalinBll.addLog(cfg.shopID, JobbatchId, pay, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0");
                    return "0";
                }
                if (String.IsNullOrEmpty(erpcfg.AtypeId))
                {
                    db.RollbackTransaction();
                    raldalinBll.addLog(cfg.shopID, JobbatchId, pay, "未配置收款科目信息", 2, "0");
                    return "0";
                }

                // The customer is looked up from the payment's userID in the online shop.
                BtypeInfo btype = SyncFactory.GetConfig(shopID).GetErpBtypeByEcShopUserId(db, cfg.shopID, pay.userID); 

                // erpcfg is replaced by the adjusted configuration before the customer check
                // below. The header's btypeid, DealBTypeID and the other ids are read from this
                // returned object.
                erpcfg = ABillImportUtil.GetOrderErpCfg(db, erpcfg, btype, cfg, pay);

                if (btype == null || String.IsNullOrEmpty(btype.BtypeID))
                {
                    db.RollbackTransaction();
                    raldalinBll.addLog(cfg.shopID, JobbatchId, pay, "客户[" + (pay.userName) + "]未设置客户对应关系", 2, "0");
                    return "0";
                }

                // A result of -1 means ExistsBill found the bill. Any other value is the new
                // header id.
                int indexId = addABillIndex(db, cfg, erpcfg, pay);
                
                if (indexId == -1)
                {
                    db.RollbackTransaction();
                    return "";
                }



                // Any value below 1 other than -1 means the header insert produced no usable id.
                if (indexId < 1)
                {
                    db.RollbackTransaction();
                    raldalinBll.addLog(cfg.shopID, JobbatchId, pay, "收款单导入失败", 2, "0");
                    return "0";
                }

                // addPayDetail returns an empty string on success and an error message otherwise.
                // That message is logged as the failure reason.
                string strDetail = addPayDetail(db, cfg, erpcfg, indexId, pay, pay.createTime.ToDateTimeIfNull());
                if (!String.IsNullOrEmpty(strDetail))
                {
                    db.RollbackTransaction();
                    raldalinBll.addLog(cfg.shopID, JobbatchId, pay, strDetail, 2, "0");
                    return "0";
                }

                RaldalinABillDal qabDal = new RaldalinABillDal();
                // If the relation record fails, the rollback also discards the header and detail
                // already written in this transaction.
                if (!qabDal.addRelation(db, cfg.shopID, pay, ""))
                {
                    db.RollbackTransaction();
                    raldalinBll.addLog(cfg.shopID, JobbatchId, pay, "收款单导入失败", 2, "0");
                    return "0";
                }
                // Unlike the failure logs, which are written after rollback, the success log is
                // passed db and is written before the commit.
                raldalinBll.addLog(cfg.shopID, JobbatchId, pay, "导入收款单成功", 1, "", db);
                db.CommitTransaction();
                return "1";
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                raldalinBll.addLog(cfg.shopID, JobbatchId, pay, "导入收款单引发异常:" + ex.Message, 3, "0");
            }
            finally
            {
                // Runs on every path, including the early returns, after the commit or rollback.
                db.DestroyTransaction();
            }
            // Reached only after an exception has been caught and logged.
            return "0";
        }

        #region 数据库操作处理

        /// <summary>
        /// 检查单据是否存在
        /// </summary>
        /// <returns></returns>
        public virtual DataTable ExistsBill(IDataBase db, string billCode, string billType)
        {

            // The code is trimmed and matched against both BillCode and explain, because
            // addABillIndex writes the bill number into both columns.
            db.AddInParam("billcode", billCode.Trim());
            db.AddInParam("BillType", billType);
            return db.GetDataTable("select billcode from BillIndex where (BillCode=@billcode or explain=@billcode) and BillType=@BillType");

        }

        /// <summary>
        /// Returns the AtypeId of the first BillAtype row for the given bill type and StypeId. If
        /// no row matches, it returns "".
        /// </summary>
        public virtual string GetAtypeid(IDataBase db, string _stypeid, string billtype)
        {

            db.AddInParam("_stypeid", _stypeid);
            db.AddInParam("billtype", billtype);
            DataTable dt = db.GetDataTable("select top 1 * from BillAtype where BillTypeId=@billtype and StypeId=@_stypeid ");
            if (dt == null || dt.Rows.Count <= 0) return "";
            return dt.Rows[0]["AtypeId"].ToString();
        }

        /// <summary>
        /// ErpOrderNo, when given, replaces the derived bill number. The method returns -1 for an
        /// existing bill, otherwise the scalar from the insert converted to int.
        /// </summary>
        public virtual int addABillIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, PayListItemResult index, string ErpOrderNo = "")
        {

            string ordernumber = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                ordernumber = OrderImportUtil.getErpABillNumber(index.payNo, cfg.shopID);
            }
            DataTable dtIndex = ExistsBill(db, ordernumber, ABillType);
            if (dtIndex != null && dtIndex.Rows.Count > 0)
            {
                return -1;
            }

            // The INSERT … SELECT with NOT EXISTS repeats the duplicate check inside the
            // statement, this time matching BillCode or UF5, which both receive the bill number.
            // Several columns, such as alertday, Rate and discount, are filled with literals
            // rather than parameters.
            string sql = @"
                        INSERT  INTO [BillIndex] ( [btypeid], [etypeid], [ktypeid], [BillDate], [Billcode], [billtype], [totalmoney],
                                                   [totalinmoney], [totalqty], [period], [Checke], [RedWord], [comment], [explain], [Tax],
                                                   [OrderId], [waybillcode], [TEL], [DtypeId], STypeID, ifcheck, ptypeid, ktypeid2, vipCZMoney,
                                                   ktypeid3, checkTime, IfAudit, Assessor, Audit_explain, OtherInOutType, alertday, atypeid,
                                                   draft, CID, DealBTypeID, Ntotalmoney, ATypeID1, Rate,preferencemoney,NPreferenceMoney,ntotalinmoney,UF5,discount
                                                   )
                        select * from ( select @btypeid as c1, @etypeid as c2, @ktypeid as c3, @BillDate as c4, @Billcode as c5, @billtype as c6, @totalmoney as c7, 
                                    @totalinmoney as c8, @totalqty as c9, @period as c10,
                                  @Checke as c11, @RedWord as c12, @Comment as c13, @explain as c14, @Tax as c15, @OrderId as c16, @WayBillCode as c17, @TEL as c18,
                                @DtypeId as c19, @STypeID as c20, @ifcheck as c21,
                                  @ptypeid as c22, @ktypeid2 as c23, @vipCZMoney  as c24, @ktypeid3  as c25, @checkTime  as c26, @IfAudit  as c27, @Assessor  as c28, @Audit_explain  as c29, @OtherInOutType  as c30,
                                  9999  as c31, @atypeid  as c32, @draft  as c33, @CID  as c34, @DealBTypeID  as c35, @Ntotalmoney  as c36, @atypeid1  as c37, 1  as c38,@preferencemoney  as c39,@NPreferenceMoney  as c40,@ntotalinmoney  as c41,
                                @UF5 as c42,0 as c43)a
                        where Not EXISTS(select billcode from BillIndex where (BillCode=@Billcode or UF5=@UF5) and BillType=@billtype);";
            // The appended select returns the identity of the new BillIndex row as the statement's
            // scalar result.
            sql += "select @@IDENTITY;";

            Order _order = new Order();
            // Period, the comment and the account lookup all run before any insert parameter is
            // added, so their own queries on db come first.
            string Period = _order.GetPeriod(db);
            string Comment = ABillImportUtil.GetCommentStr(index, 255);
            // The "4" matches ABillType. The result is written to ATypeID1, while the atypeid
            // column gets an empty string.
            string _atypeid = GetAtypeid(db, erpcfg.STypeId, "4");//收款科目
            string CargoID = erpcfg.CargoID;


            // The payment amount fills totalinmoney, ntotalinmoney, totalmoney and Ntotalmoney
            // alike.
            db.AddInParam("totalinmoney", index.money);
            db.AddInParam("ntotalinmoney", index.money);
            db.AddInParam("atypeid", "");
            // BillDate is sent as a yyyy-MM-dd string, so any time of day is dropped.
            db.AddInParam("BillDate", index.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd"));
            db.AddInParam("BillType", ABillType);
            db.AddInParam("Comment", Comment);
            // btypeid takes BTypeId2 from the adjusted configuration, while DealBTypeID takes
            // BTypeId.
            db.AddInParam("btypeid", erpcfg.BTypeId2);
            db.AddInParam("BillCode", ordernumber);
            db.AddInParam("EtypeId", erpcfg.ETypeId);
            db.AddInParam("Ktypeid", "");
            db.AddInParam("STypeID", erpcfg.STypeId);
            db.AddInParam("explain", ordernumber);
            db.AddInParam("Checke", erpcfg.EtypeId2);
            db.AddInParam("Period", Period);
            db.AddInParam("RedWord", "0");//普单
            db.AddInParam("DtypeId", erpcfg.DTypeId);
            db.AddInParam("draft", true);// '是否保存为草稿，如使用，草稿对应[BillIndex] 套打状态printstate 为1（2.0对应NULL），非草稿对应 printstate为0 （2.0对应0）
            db.AddInParam("TEL", "");
            db.AddInParam("PackWay", "");
            db.AddInParam("Tax", "0");
            db.AddInParam("OrderId", 0);
            db.AddInParam("waybillcode", "");
            db.AddInParam("totalmoney", index.money);
            db.AddInParam("preferencemoney", 0);
            db.AddInParam("NPreferenceMoney", 0);
            db.AddInParam("totalqty", 0);
            db.AddInParam("ifcheck", "f");
            db.AddInParam("ptypeid", "");
            db.AddInParam("ktypeid2", "");
            db.AddInParam("ktypeid3", "");
            db.AddInParam("vipCZMoney", 0);
            db.AddInParam("checkTime", DateTime.Now);
            db.AddInParam("IfAudit", "");
            db.AddInParam("Assessor", "");
            db.AddInParam("Audit_explain", ordernumber);//审核意见
            db.AddInParam("OtherInOutType", "-1"); //其他收支
            db.AddInParam("CID", 1);//币种代号
            db.AddInParam("DealBTypeID", erpcfg.BTypeId);//往来客户ID
            db.AddInParam("atypeid1", _atypeid);//往来账号
            db.AddInParam("Ntotalmoney", index.money);
            // UF5 carries the bill number so the NOT EXISTS check can also match on it.
            db.AddInParam("UF5", ordernumber);

            // ToInt32IfNull converts the scalar to an int, which addErpPay then checks for -1 or a
            // value below 1.
            return db.ExecSQLReturnObj(sql).ToInt32IfNull();//返回BillIndex ID

        }


        /// <summary>
        /// 插入收款单明细
        /// </summary>
        public virtual string addPayDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, PayListItemResult details, DateTime BillDate)
        {
            // Returns "" on success or a message that addErpPay logs. The AtypeId check repeats
            // addErpPay's own check for callers that use this method directly.
            if (string.IsNullOrEmpty(erpcfg.AtypeId))
            {
                return "未配置收款科目信息";
            }
            // The columns feed a structured parameter, which is matched to the table type by
            // position. Their order must therefore follow TBType_Gathering.
            DataTable dtdetail = new DataTable();
            dtdetail.Columns.Add("BillNumberId", typeof(string));
            dtdetail.Columns.Add("AtypeId", typeof(string));
            dtdetail.Columns.Add("Total", typeof(string));
            dtdetail.Columns.Add("Comment", typeof(string));
            dtdetail.Columns.Add("STypeID", typeof(string));
            dtdetail.Columns.Add("vipcardid", typeof(string));
            dtdetail.Columns.Add("ntotal", typeof(string));
            dtdetail.Columns.Add("RelevanceBillId", typeof(string));
            dtdetail.Columns.Add("ShowOrder", typeof(string));
            dtdetail.Columns.Add("brandartypeid", typeof(string));
            dtdetail.Columns.Add("preferencemoney", typeof(string));
            dtdetail.Columns.Add("npreferencemoney", typeof(string));

            // A single row carries the whole payment amount against the configured receipt
            // account.
            DataRow dr = dtdetail.NewRow();
            dr["BillNumberId"] = indexId;
            dr["AtypeId"] = erpcfg.AtypeId;
            dr["Total"] = details.money;

            // bizNo entries are joined with '、' after a fixed label. When there are none, Comment
            // is an empty string.
            if (details.bizNo != null && details.bizNo.Count > 0)
            {
                dr["Comment"] = "业务单号：" + details.bizNo.ToJoinString('、');                
            }
            else
            {
                dr["Comment"] = "";
            }


            dr["STypeID"] = erpcfg.STypeId;
            dr["vipcardid"] = "-1";
            dr["ntotal"] = details.money;
            dr["RelevanceBillId"] = 0;
            dr["ShowOrder"] = 1;
            dr["brandartypeid"] = "";
            dr["preferencemoney"] = 0;
            dr["npreferencemoney"] = 0;
            dtdetail.Rows.Add(dr);
            // The one-row table is passed to the procedure as a table-valued parameter.
            db.AddInParam("details", SqlDbType.Structured, "TBType_Gathering", dtdetail);
            db.AddReturnParam();
            db.ExecProc("Gp_InsertGatheringBillDT");
            // The procedure's return value must be 0. Anything else is reported as a detail insert
            // failure.
            if (db.GetReturnValue<int>() != 0)
            {
                return "插入明细失败";
            }
            return "";
        }
        #endregion 操作类
    }
}
