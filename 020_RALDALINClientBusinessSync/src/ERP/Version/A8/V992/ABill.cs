/*
 * Imports one online-shop payment bill into the ERP database as a draft bill of type "66" and
 * then, if configured, posts it. ImportPaymentBill first rejects a bill number that already exists
 * and a customer with no mapping. It then opens one transaction for three writes: the BillIndex
 * header (addPaymentBillIndex), the detail rows (addPaymentBillDetail) and the relation record. It
 * commits only when all three succeed. Each failure after the duplicate check writes a relation
 * record with status 2, or 3 for an exception, outside the rolled-back work. The AtypeId that
 * addPaymentBillIndex stores on the shared ERP config is the starting account for the detail rows.
 */
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V992
{
    public class ABill : A8.V991.ABill
    {
        #region 付款单--生成付款单
        /// <summary>
        /// Bill type code written as BillType in BillIndex and used by the duplicate check in
        /// ImportPaymentBill.
        /// </summary>
        public const string PaymentBillType = "66";
        /// <summary>
        /// 导入付款单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="pay">付款单明细</param>
        public override ImportPaymentBillIResult ImportPaymentBill(RaldalinConfig cfg, PaymentBillListItemResult pay)
        {
            ImportPaymentBillIResult result = new ImportPaymentBillIResult();
            RaldalinOtherBillDal _raldalinOtherBillDal = new RaldalinOtherBillDal();
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString()); //系统数据库
            try
            {
                RaldalinConfigErp raldalinConfigErp = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                // The same derived number serves as the duplicate key, the BillCode in BillIndex,
                // the message of the success relation record and the returned erpBillNo.
                string billNumberPay = OrderImportUtil.getPaymentNumber(pay.payNo, cfg.shopID);
                //本单是否已经生成其他单据
                DataTable billDT = this.ExistsBill(db, billNumberPay, PaymentBillType);
                // An existing bill returns success false before any transaction is opened and
                // before any relation record is written, so a repeated import leaves nothing
                // behind.
                if (billDT != null && billDT.Rows.Count > 0)
                {
                    result.message = "付款单[" + pay.payNo + "]已生成相关单据";
                    return result;
                }
                BtypeInfo btypeInfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg.shopID, pay.userID);
                raldalinConfigErp = OrderImportUtil.GetOrderErpCfg(db, raldalinConfigErp, btypeInfo, cfg, "", "");
                if (btypeInfo == null || string.IsNullOrEmpty(btypeInfo.BtypeID))
                {
                    result.message = "客户[" + pay.userName + "]未设置客户对应关系";
                    // Written before BeginTransaction, so this status-2 record is committed on its
                    // own.
                    _raldalinOtherBillDal.AddPaymentBillRelation(db, cfg.shopID, pay, 2, result.message, "0");
                    return result;
                }

                // From here the index row, the detail rows and the success relation record are
                // committed or rolled back together.
                db.BeginTransaction();

                //写入付款单索引表 BillIndex
                var indexResult = this.addPaymentBillIndex(db, cfg, raldalinConfigErp, pay, billNumberPay);
                int orderIndexId = indexResult.Key;
                // Gp_InsertBillIndex returns the new bill index id on success, so any value of
                // zero or below counts as failure; addPaymentBillIndex supplies the message.
                if (orderIndexId <= 0)
                {
                    db.RollbackTransaction();
                    result.message = indexResult.Value;
                    // The failure record is written after the rollback, so it is not undone with
                    // the bill.
                    _raldalinOtherBillDal.AddPaymentBillRelation(db, cfg.shopID, pay, 2, result.message, "0");
                    return result;
                }

                //写入付款单详情表
                string resultStr = this.addPaymentBillDetail(db, cfg, raldalinConfigErp, orderIndexId, pay, pay.createTime.ToDateTimeIfNull());
                // A non-empty string means failure, but addPaymentBillDetail as shown always
                // returns "", so its errors reach the catch block as exceptions instead.
                if (!string.IsNullOrEmpty(resultStr))
                {
                    db.RollbackTransaction();
                    result.message = resultStr;
                    _raldalinOtherBillDal.AddPaymentBillRelation(db, cfg.shopID, pay, 2, result.message, "0");
                    return result;
                }


                //入对应表  RaldalinOtherBill,成功后提交数据
                var resultInt = _raldalinOtherBillDal.AddPaymentBillRelation(db, cfg.shopID, pay, 1, billNumberPay, "");
                if (!resultInt)
                {
                    db.RollbackTransaction();
                    result.message = "付款单导入失败";
                    _raldalinOtherBillDal.AddPaymentBillRelation(db, cfg.shopID, pay, 2, result.message, "0");
                    return result;
                }
                db.CommitTransaction();
                result.success = true;
                result.message = "导入订单成功";
                // erpBillId is the BillIndex id returned by the procedure, as text.
                result.erpBillId = indexResult.Key.ToString();
                result.erpBillNo = billNumberPay;

                //订单自动过账
                toPaymentBillPass(db, cfg, orderIndexId, pay);


            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                result.message = "导入付款单引发异常:" + ex.Message;
                // Status 3 records exceptions, apart from the status-2 records for rejected input.
                _raldalinOtherBillDal.AddPaymentBillRelation(db, cfg.shopID, pay, 3, result.message, "0");
            }
            return result;
        }

        /// <summary>
        /// 插入单据索引BillIndex
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig"></param>
        /// <param name="raldalinConfigErp"></param>
        /// <param name="param"></param>
        /// <param name="erpNumber"></param>
        /// <returns></returns>
        public virtual KeyValuePair<int, string> addPaymentBillIndex(IDataBase db, RaldalinConfig raldalinConfig, RaldalinConfigErp raldalinConfigErp, PaymentBillListItemResult param, string erpNumber)
        {
            A8.Base.Order order = new A8.Base.Order();
            // The current accounting period is read from the database and passed as szPeriod.
            string szPeriod = order.GetPeriod(db);
            // The account chosen here is also stored on raldalinConfigErp, and
            // addPaymentBillDetail uses it as its starting AtypeId.
            string aTypeId = GetAtypeid(db, raldalinConfigErp.STypeId, PaymentBillType);
            // A null or empty createTime falls back to today; only the date part is sent.
            db.AddInParam("BillDate", param.createTime.ToDateTimeIfNullOrEmpty(DateTime.Now).ToString("yyyy-MM-dd"));
            db.AddInParam("BillCode", erpNumber);
            db.AddInParam("BillType", PaymentBillType);
            raldalinConfigErp.AtypeId = aTypeId;
            string baseRemark = "单号:" + param.payNo + " ";
            // The prefix goes in as remark and the shop remark as summary. With mode 1, payNo P1
            // and remark "r", Comment becomes "单号:P1 r" and Explain "". With mode 2, Comment
            // becomes "r" and Explain becomes "单号:P1 ".
            Dictionary<string, string> summaryOrComment = GetSummaryOrComment(raldalinConfig.SummaryOrComment, baseRemark, param.remark, "");
            db.AddInParam("Comment", summaryOrComment["Summary"]);
            db.AddInParam("Explain", summaryOrComment["Comment"]);
            db.AddInParam("ATypeID", "");
            db.AddInParam("PTypeID", "");
            db.AddInParam("BtypeId", raldalinConfigErp.BTypeId2);
            db.AddInParam("DEALBTYPEID", raldalinConfigErp.BTypeId);
            db.AddInParam("ETypeID", raldalinConfigErp.ETypeId);
            db.AddInParam("KTypeID", raldalinConfigErp.KTypeId);
            db.AddInParam("KTypeID2", "");
            db.AddInParam("IfCheck", "f");
            db.AddInParam("CheckE", raldalinConfigErp.ETypeId);
            // The header total is the sum of the detail amounts, for example 30 and 70 give 100.
            // That total goes into TotalMoney, TotalInMoney, ntotalmoney and ntotalinmoney. An
            // empty detail list gives 0.
            decimal totalMoney = param.details.Sum(p => p.money.ToDecimalIfNull());
            db.AddInParam("TotalMoney", totalMoney);
            db.AddInParam("TotalQty", 0);
            db.AddInParam("TotalInMoney", totalMoney);
            db.AddInParam("preferencemoney", 0);//原币优惠金额
            db.AddInParam("AlertDay", 9999);
            db.AddInParam("Tax", 0);
            db.AddInParam("szPeriod", szPeriod);
            // The bill is created as a draft; toPaymentBillPass later reads this draft flag to
            // judge whether posting worked.
            db.AddInParam("Draft", 1);
            db.AddInParam("RedWord", 0);
            db.AddInParam("OrderID", -1);
            db.AddInParam("DtypeId", raldalinConfigErp.DTypeId);
            db.AddInParam("VipCardID", -1);
            db.AddInParam("JieJianBillNumberID", -1);
            db.AddInParam("JieJianID", -1);
            db.AddInParam("BaoXiuBillNumberID", -1);
            db.AddInParam("BaoXiuID", -1);
            db.AddInParam("STypeID", raldalinConfigErp.STypeId);
            db.AddInParam("completedate", "9999-12-31 23:59:59");
            db.AddInParam("billstate", 1);
            db.AddInParam("ifmulaccount", 0);

            db.AddInParam("vipczmoney", 0);//原币制卡金额
            db.AddInParam("otherinouttype", -1);//其他出入库类型
            db.AddInParam("czbeforetimes", 0);
            db.AddInParam("PosBillType", 0);//POS终端类型
            db.AddInParam("sharemode", 0);
            db.AddInParam("TransportId", "");//物流公司
            db.AddInParam("IsFreightMoney", 0);//是否运费
            db.AddInParam("FreightAddr", null);
            db.AddInParam("freightperson", null);
            db.AddInParam("freighttel", null);
            // Currency 1 at rate 1 keeps the original-currency and local-currency amounts equal.
            db.AddInParam("cid", 1);//币种
            db.AddInParam("rate", 1);//汇率

            db.AddInParam("ntotalmoney", totalMoney);
            db.AddInParam("ntotalinmoney", totalMoney);

            db.AddInParam("npreferencemoney", 0);//本币优惠金额
            db.AddInParam("nvipczmoney", 0);//本币制卡金额
            db.AddInParam("atypeid1", aTypeId);
            db.AddInParam("billproperty", -1);//单据性质
            db.AddInParam("ncompletetotal", 0);//未结款金额
            db.AddInParam("isini", 0);
            db.AddInParam("ATID", 0);
            db.AddInParam("completetotal", 0);//未结款原币金额

            db.AddInParam("IfCargo", 0);//是否货到付款
            db.AddInParam("IfInvoice", 0);
            db.AddInParam("invoicemoney", 0);//原币开票款
            db.AddInParam("ninvoicemoney", 0);//本币开票款
            db.AddInParam("importtype", 0);//EDI导入标志
            db.AddInParam("AssetBusinessTypeId", 0);//资产管理业务类型
            db.AddInParam("promoruleid", 0);//最适优惠方式名称
            db.AddInParam("beforepromobillnumberid", 0);//最适预约订单号
            db.AddInParam("WarehouseOutDay", 9999);//保管期
            db.AddInParam("StockInDeadline", 9999);
            db.AddInParam("TransferType", 1);
            db.AddInParam("FeeDeductType", 0);
            // Captures the procedure's return value, which is read back as the new index id or an
            // error code.
            db.AddReturnParam();
            db.ExecProc("Gp_InsertBillIndex");
            int result = db.GetReturnValue<int>();
            string message = "添加成功";
            // Known negative codes map to their own messages, and any other negative value gets
            // the generic text. Zero and positive values keep the success text.
            switch (result)
            {
                case -1:
                    message = "版本号为空或试用版已录入超过200条单据";
                    break;
                case -2:
                    message = "录单日期小于本期开始日期";
                    break;
                case -3:
                    message = "检查程序版本错误";
                    break;
                case -4:
                    message = "录单日期必须与当前日期一致";
                    break;
                case -5:
                    message = "更新单据发生错误";
                    break;
                case -8:
                    message = "开单时间大于开账期初时间";
                    break;
                default:
                    if (result < 0)
                    {
                        message = "存储过程未知错误";
                    }
                    break;
            }
            return new KeyValuePair<int, string>(result, message);
        }
        /// <summary>
        /// 插入付款单明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="orderIndexId"></param>
        /// <param name="pay"></param>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        private string addPaymentBillDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int orderIndexId, PaymentBillListItemResult pay, DateTime dateTime)
        {
            // The TBType_Pay table type receives these columns in this order.
            DataTable dt = new DataTable();
            dt.Columns.Add("BillNumberId");
            dt.Columns.Add("AtypeId");
            dt.Columns.Add("total");
            dt.Columns.Add("Comment");
            dt.Columns.Add("STypeID");
            dt.Columns.Add("VipCardID");
            dt.Columns.Add("NTotal");
            dt.Columns.Add("RelevanceBillId");
            dt.Columns.Add("ShowOrder");
            dt.Columns.Add("ContractId");
            dt.Columns.Add("preferencemoney");
            dt.Columns.Add("nPreferenceMoney");
            DataRow row;
            // ShowOrder numbers the rows 1, 2, 3 in the order of pay.details.
            int showordeer = 1;

            // A non-blank aRec of the configured default_Atype account replaces the AtypeId that
            // addPaymentBillIndex set.
            RaldalinExtConfig raldalin = cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.default_Atype.ToString());
            if (raldalin != null && !string.IsNullOrEmpty(raldalin.KeyValue))
            {
                AtypeModel model = SyncFactory.GetAtype(cfg.shopID.ToString()).GetAtypeById(db, raldalin.KeyValue);
                if (model != null)
                {
                    if (!model.aRec.IsNullOrWhiteSpace())
                    {
                        erpcfg.AtypeId = model.aRec;
                    }
                }
            }
            foreach (PaymentBilltemResult d in pay.details)
            {

                // The row takes whatever erpcfg.AtypeId holds after this call. A value set here
                // for one detail stays on the shared config and carries into later rows.
                A8ABillHelper.InitAtypeId(db, cfg, erpcfg, d.payMannerID, d.payName);

                row = dt.NewRow();
                row["BillNumberId"] = orderIndexId;
                row["AtypeId"] = erpcfg.AtypeId;
                // The same amount fills both total and NTotal, which matches the rate of 1 set on
                // the header.
                row["total"] = d.money;
                row["Comment"] = d.remark;
                row["STypeID"] = erpcfg.STypeId;
                row["VipCardID"] = "";
                row["NTotal"] = d.money;
                row["RelevanceBillId"] = 0;
                row["ShowOrder"] = showordeer;
                row["ContractId"] = 0;
                row["preferencemoney"] = 0;
                row["nPreferenceMoney"] = 0;
                dt.Rows.Add(row);
                showordeer++;
            }
            // All rows go to the procedure in one table-valued parameter; an empty detail list
            // sends an empty table.
            db.AddInParam("details", SqlDbType.Structured, "TBType_Pay", dt);
            db.ExecProc("Gp_InsertPayBillDT");
            // Always returns an empty string; database errors propagate as exceptions to
            // ImportPaymentBill.
            return "";
        }
        /// <summary>
        /// 单据过账
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="billId"></param>
        /// <param name="pay"></param>
        public virtual void toPaymentBillPass(IDataBase db, RaldalinConfig cfg, int billId, PaymentBillListItemResult pay)
        {
            // Posting happens only when the shop configuration turns it on.
            if (!this.isPassABill(cfg))
            {
                return;
            }
            if (billId <= 0)
            {
                return;
            }
            // The bill is looked up again by its index id with type "4"; if no row comes back, the
            // method returns without writing a log entry.
            DataTable dt = this.ExistsBill(db, billId, "4");
            if (dt == null || dt.Rows.Count == 0)
            {
                return;
            }
            DataRow dr = dt.Rows[0];
            string billNumberId = dr["BillNumberId"].ToString();
            // The employee stored on the bill is passed as both the checker and the operator.
            string etypeId = dr["etypeId"].ToString();
            /// 
            /// BillData表
            /// int num = Gp_Auditing(
            /// @nBillID int,//单据索引号
            /// @szCheckMan varchar(5), //审核人的工号
            /// @Err varchar(1000) output,//返回的错误商品信息
            /// @chvOpID varchar(5),//当前登陆人ID
            /// @KTypeID varchar(5) output,
            /// @billtype int,//单据类型(为0表示普通过账的时候，为1表示计价开票过账的时候, 为2表示物料清单过账的时候)
            /// @voucherMsg varchar(1000) output,
            /// @VipCentInfo varchar(1000) output,
            /// @AssetMsg varchar(1000) output,
            /// @VipCardCode varchar(1000) output,
            /// @CommissionConfirm int = 0
            /// @strReturnBillCode varchar(1000) output
            /// )
            db.AddInParam("nBillID", billNumberId);//单据索引号
            db.AddInParam("szCheckMan", etypeId); //审核人的工号
            db.AddOutParam("szPID", System.Data.DbType.String, 1000); //返回的错误商品信息
            db.AddInParam("chvOpID", etypeId);//当前登陆人ID
            db.AddOutParam("KTypeID", System.Data.DbType.String, 1000);
            // Passed as "4" for billtype.
            db.AddInParam("billtype", "4"); //单据类型
            db.AddOutParam("voucherMsg", System.Data.DbType.String, 1000);
            db.AddOutParam("VipCentInfo", System.Data.DbType.String, 1000);
            db.AddOutParam("AssetMsg", System.Data.DbType.String, 1000);
            db.AddOutParam("VipCardCode", System.Data.DbType.String, 1000);
            db.AddInParam("CommissionConfirm", 1);
            db.AddOutParam("strReturnBillCode", System.Data.DbType.String, 1000);
            db.AddReturnParam();

            db.ExecProc("Gp_Auditing");
            string szPID = db.GetOutParamValue<string>("szPID");
            string KTypeID = db.GetOutParamValue<string>("KTypeID");
            string voucherMsg = db.GetOutParamValue<string>("voucherMsg");
            string VipCentInfo = db.GetOutParamValue<string>("VipCentInfo");
            string AssetMsg = db.GetOutParamValue<string>("AssetMsg");
            string VipCardCode = db.GetOutParamValue<string>("VipCardCode");
            string strReturnBillCode = db.GetOutParamValue<string>("strReturnBillCode");
            // The return value is read as text, and any non-blank value is added to the failure
            // details below.
            string Return = db.GetReturnValue<string>();

            string desc = "";
            // desc is built here but written only when the bill is still a draft.
            if (!string.IsNullOrEmpty(szPID))
            {
                desc += "【出错商品ID值：" + szPID + "】";
            }
            if (!string.IsNullOrWhiteSpace(Return))
            {
                desc += "【返回错误码：" + Return + "】";
            }

            // Success is judged by the draft flag now stored in BillIndex, not by the procedure's
            // outputs.
            string sql = $@"select a.draft,a.BillCode,b.orderID,b.erpOrderNo from BillIndex a
                            left join RaldalinNewOrder b on a.BillCode = b.erpOrderNo 
                            where a.BillNumberId={billNumberId}";
            DataRow row = db.GetDataRow(sql);
            var draft = row["draft"].ToString().ToBoolean();
            // A cleared draft flag means posting went through, and the success text replaces the
            // log description.
            if (!draft)
            {
                new QCTABillLogDal().UpdateDesc(db, cfg.shopID, pay.payNo, "【订单自动过账成功】");
                return;
            }
            desc = "【订单自动过账失败】" + desc;

            // The log entry is found by shop ID and payNo.
            new QCTABillLogDal().UpdateDesc(db, cfg.shopID, pay.payNo, desc);
        }
        #endregion

        /// <summary>
        /// 获摘要和备注
        /// </summary>
        /// <param name="summaryOrComment"></param>
        /// <param name="remark"></param>
        /// <param name="summary"></param>
        /// <param name="comment"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetSummaryOrComment(int summaryOrComment, string remark, string summary, string comment = "")
        {
            // In mode 2, summary becomes Summary, and remark goes into Comment. Remark becomes the
            // whole Comment when comment is empty, and a prefix to it when comment does not
            // already contain remark. In any other mode, remark plus summary becomes Summary and
            // comment is kept as given. Both values are cut with a limit of 255.
            var dic = new Dictionary<string, string>();
            if (summaryOrComment == 2)
            {
                dic.Add("Summary", OrderImportUtil.SubOrderCommentLength(summary, 255));
                // Example: remark "单号:P1 " with comment "x" gives "单号:P1 x"; with comment "单号:P1
                // x" the comment stays as it is.
                comment = comment.IsNullOrEmpty() ? remark : comment.Contains(remark) ? comment : remark + comment;
                dic.Add("Comment", OrderImportUtil.SubOrderCommentLength(comment, 255));
            }
            else
            {
                dic.Add("Summary", OrderImportUtil.SubOrderCommentLength(remark + summary, 255));
                dic.Add("Comment", OrderImportUtil.SubOrderCommentLength(comment, 255));
            }
            return dic;
        }
    }

}
