/*
 * Posts one shop payment record to the ERP as a sales receipt through the RENMETRA SDK and logs
 * each outcome by shop and job batch. addErpPay checks the ERP settings, skips receipt numbers
 * that already exist, resolves the receiving account and the customer, and builds the receipt. It
 * may also link the receipt to one source sales bill, which addSaleBillGathering finds through
 * getSaleBillIndexId. It returns "1" on success, "0" on failure or exception, and an empty string
 * when the receipt already exists. saleBillIsGathering separately reports whether a sales bill has
 * downstream documents.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version.CM;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.SDK.RENMETRA;
using RALDALIN.SDK.RENMETRA.ModelParam;
using RALDALIN.SDK.RENMETRA.ModelResult;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V235
{
    public class ABill : global::RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V215.ABill
    {

        public override string addErpPay(RaldalinConfig cfg, int JobbatchId, global::RALDALIN.Client.Model.APIResult.PayListItemResult pay)
        {
            var raldalinLogDal = new QCTABillLogDal();
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                //获取erp配置
                var ErpATypeCfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                // A missing ERP configuration is logged at level 2 and ends the import with "0".
                // Later steps read this object's fields without further null checks.
                if (ErpATypeCfg == null)
                {
                    raldalinLogDal.addLog(cfg.shopID, JobbatchId, pay, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0");
                    return "0";
                }
                //拼接根据不同的订单性质单据头部分不同 最终拼接出ERP的单号
                var erpABillNumber = OrderImportUtil.getErpABillNumber(pay.payNo, cfg.shopID);
                // Any row for the derived receipt number means this payment was already imported.
                // The empty return differs from both "1" and "0" and writes no log.
                var table = ExistsBill(db, erpABillNumber, "4");
                if (table != null && table.Rows.Count > 0)
                {
                    return "";//已经存在的数据
                }
                AtypeModel Atype = null;
                //收款账号，先获取订单中的账户，没有获取对应账户id
                RaldalinExtConfig AtypeId = cfg.ExtInfo.Find((x) => { return x.KeyWord == EnumIdentification.AtypeId.ToString(); });
                // The receiving account is looked up only when the shop's extra settings carry an
                // AtypeId value. The payment's own method is tried first, by id when payMannerID
                // is set and otherwise by payName. The configured AtypeId is the fallback.
                if (AtypeId != null && !string.IsNullOrEmpty(AtypeId.KeyValue))
                {
                    var con = SyncFactory.GetAtype(cfg.shopID.ToString());

                    if (!string.IsNullOrEmpty(pay.payMannerID))
                    {
                        Atype = con.GetAtypeByEcshopPayId(db, cfg.shopID, pay.payMannerID);
                    }
                    else
                    {
                        Atype = con.GetAtypeByEcshopPayName(db, cfg.shopID, pay.payName);
                    }

                    if (Atype == null)
                        Atype = con.GetAtypeById(db, AtypeId.KeyValue);
                }

                // Both the configured account id and a resolved Atype are required, so Atype is
                // non-null from here on, including where it fills the first detail line.
                if (string.IsNullOrEmpty(ErpATypeCfg.AtypeId) || Atype == null)
                {
                    raldalinLogDal.addLog(cfg.shopID, JobbatchId, pay, "未配置收款科目信息", 2, "0");
                    return "0";
                }

                global::RALDALIN.Client.Model.BtypeInfo Customer = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg.shopID, pay.userID);
                // The ERP settings are recomputed from the customer and the payment before the
                // customer check. The employee, department and settlement-mode reads below all use
                // this result.
                ErpATypeCfg = ABillImportUtil.GetOrderErpCfg(db, ErpATypeCfg, Customer, cfg, pay);

                if (Customer == null || string.IsNullOrEmpty(Customer.BtypeID))
                {
                    raldalinLogDal.addLog(cfg.shopID, JobbatchId, pay, "客户[" + pay.userName + "]未设置客户对应关系", 2, "0");
                    return "0";
                }

                CMSQAPI sdk = new RENMETRAApiHelper().GetCMSQSDK(db, cfg);

                string comment = ABillImportUtil.GetCommentStr(pay);
                comment = OrderImportUtil.SubOrderCommentLength(comment, 250);
                // An empty payTime falls back to the current time. The same yyyy-MM-dd string
                // serves as both the bill date and LogOnDate.
                DateTime createDate = pay.payTime.ToDateTimeIfNull(DateTime.Now);
                string date = createDate.ToString("yyyy-MM-dd");

                // The receipt starts with two detail lines. Index 0 books the payment amount to
                // the resolved account (usedtype 1), and index 1 is a pre-deposit line for the
                // same amount (usedtype 2). isprearap is 1 only when the trimmed payName equals
                // the pre-deposit payment label.
                var para = new ParamSaleReceiptAdd()
                {
                    number = erpABillNumber,
                    userdefined03 = erpABillNumber,
                    date = date,
                    summary = comment,
                    busercode = Customer.BUserCode,
                    bfullname = Customer.BFullName,
                    inputno = ErpATypeCfg.EtypeInfo?.EFullName,
                    isprearap = pay.payName.Trim() == "预存款支付" ? 1 : 0,
                    billtype = 0,
                    LogOnDate = date,
                    eusercode = ErpATypeCfg.EtypeInfo?.EUserCode ?? "",
                    efullname = ErpATypeCfg.EtypeInfo?.EFullName ?? "",
                    dusercode = ErpATypeCfg.EtypeInfo?.DUserCode ?? "",
                    dfullname = ErpATypeCfg.EtypeInfo?.DFullName ?? "",
                    kusercode = "",
                    kfullname = "",
                    musercode = "",
                    mfullname = "",
                    detail = new System.Collections.Generic.List<object>(){
                        new ParamSaleReceiptAddDetail1(){
                            ausercode = Atype.aUserCode,
                            afullname = Atype.aFullname,
                            total = pay.money.ToDecimalIfNull(decimal.Zero),//本位币金额
                            discounttotal = pay.money.ToDecimalIfNull(decimal.Zero),//优惠本位币
                            tax_total = pay.money.ToDecimalIfNull(decimal.Zero),//本位币税额
                            comment = ABillImportUtil.GetDetailCommentStr(pay),
                            usedtype = 1
                        },
                        new ParamSaleReceiptAddDetail3(){
                                total=pay.money.ToDecimalIfNull(decimal.Zero),//预存款本位币金额，本无需要填，平台会自动判断
                                usedtype = 2
                        }
                    }
                };
                //获取收款金额
                ParamSaleReceiptAddDetail2 detailPar = addSaleBillGathering(db, cfg, ErpATypeCfg, pay, pay.createTime.ToDateTimeIfNull(new DateTime()));
                // The fallback date passed above is createTime, or DateTime's default when
                // createTime is empty, not payTime. A null result means no source bill is linked,
                // and the two original lines are posted.
                if (detailPar != null)
                {
                    //如果获取不到说明源单没有单独下推（1.没有同步 2.有单个同步但订单金额强制合并）这样应该是合并下推
                    if (detailPar.sourcevchcode == "-9999")
                    {
                        // No receipt is posted here. The relation is still recorded and "1"
                        // returned, so the payment counts as handled.
                        raldalinLogDal.addLog(cfg.shopID, JobbatchId, pay, "此单据关联业务单已经做了收款无需再次收款", 1, "", db);
                        global::RALDALIN.Client.Business.Sync.RALDALIN.RaldalinABillDal raldalinErp = new global::RALDALIN.Client.Business.Sync.RALDALIN.RaldalinABillDal();
                        raldalinErp.addRelation(db, cfg.shopID, pay);
                        return "1";
                    }

                    //转换明细
                    para.detail.Add(detailPar);
                    // Once the usedtype 3 source line is appended, the pre-deposit line at index 1
                    // is replaced with a zero total.
                    para.detail[1] = new ParamSaleReceiptAddDetail3()
                    {
                        total = 0,
                        usedtype = 2
                    };
                }
                RENMETRAResutBase<RENMETRAResultResponse> result = sdk.SaleReceiptAdd(para);
                // A null result or a code of zero or less counts as failure. The null-conditional
                // reads keep building the log message from throwing.
                if (result == null || result.code <= 0)
                {
                    raldalinLogDal.addLog(cfg.shopID, JobbatchId, pay, "收款单导入失败，单据过账消息:" + result?.message + ",API返回信息：" + result?.response?.Select(i => i.errormessage).ToJoinString(','), 2, "0");
                    return "0";
                }

                // The relation is written only after the ERP accepted the receipt. If writing it
                // fails, the method returns "0" although the receipt is already posted.
                bool add = new global::RALDALIN.Client.Business.Sync.RALDALIN.RaldalinABillDal().addRelation(db, cfg.shopID, pay);
                if (!add)
                {
                    raldalinLogDal.addLog(cfg.shopID, JobbatchId, pay, "收款单导入失败", 2, "0");
                    return "0";
                }
                raldalinLogDal.addLog(cfg.shopID, JobbatchId, pay, "导入收款单成功", 1, "", db);
                return "1";
            }
            catch (Exception ex)
            {
                raldalinLogDal.addLog(cfg.shopID, JobbatchId, pay, "导入收款单引发异常:" + ex.Message, 3, "0");
            }
            return "0";
        }
        /// <summary>
        /// Builds a usedtype 3 detail tying the receipt to exactly one ERP sales bill of type 11.
        /// It returns null when the settlement mode is not 0, when bizNo is empty, or when the
        /// lookup does not find exactly one bill.
        /// </summary>
        public ParamSaleReceiptAddDetail2 addSaleBillGathering(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, PayListItemResult details, DateTime BillDate)
        {
            ParamSaleReceiptAddDetail2 model = new ParamSaleReceiptAddDetail2();
            //如果销售单单独同步(0 单独同步 1 合并同步)
            if (erpcfg.SettlementModes != 0)
            {
                return null;
            }
            if (details.bizNo == null || details.bizNo.Count == 0)
            {
                return null;
            }

            // Each bizNo entry is overwritten in place with its ERP number, so the caller's
            // payment object, later passed to addRelation, carries the converted numbers.
            for (int i = 0, len = details.bizNo.Count; i < len; i++)
            {
                //订单号
                string order_no = OrderImportUtil.getErpNumber(details.bizNo[i], cfg.shopID);
                details.bizNo[i] = order_no;
            }
            //查询单据ID
            List<GatheringInfo> indexlist = getSaleBillIndexId(db, details.bizNo);
            //如果查询数量根配置数量不相等，就非合并同步或者说ERP内销售单单据数量不对
            if (indexlist.Count != 1)
            {
                return null;
            }
            var sourcevchcode = indexlist[0].Vchcode.ToString();//获取索引数组第一个索引ID（单据录入期间单据号是唯一的）
            model.total = details.money.ToDecimalIfNull(decimal.Zero);
            model.usedtype = 3;
            model.sourcevchcode = sourcevchcode;
            model.sourcevchtype = "11";
            // DATE is parsed with BillDate as the fallback and packed as year * 10000 + month *
            // 100 + day. A failed integer conversion gives 0.
            model.sourcetimestamp = indexlist[0].DATE.ToDateTimeIfNullOrEmpty(BillDate).ToString("yyyyMMdd").ToInt(0);
            return model;
        }

        public virtual List<GatheringInfo> getSaleBillIndexId(IDataBase db, List<string> number)
        {
            // Matches bills by Number or by UserDefined03. The second branch skips rows where the
            // two are equal, and UNION drops duplicates, so a bill is returned once. The caller
            // guarantees a non-empty list.
            string sql = @"select Vchcode,[DATE] from dlyndx where draft=2 and VchType=11 and Number in(" + number.ToJoinSqlString() + @")
                            union 
                            select Vchcode,[DATE] from dlyndx where draft=2 and VchType=11 and UserDefined03 in (" + number.ToJoinSqlString() + @") and Number!=UserDefined03";
            return db.GetDataTable(sql).ToEntitiyList<GatheringInfo>();
        }
        /// <summary>
        /// 销售收款单是否被下游单据(回款否)匹配
        /// </summary>
        /// <param name="db"></param>
        /// <param name="GatheringVchCode"></param>
        /// <returns></returns>
        public virtual bool saleBillIsGathering(IDataBase db, string GatheringVchCode)
        {
            // A code that is not an integer returns false without querying. Only the parsed
            // integer enters the SQL.
            int vchCode;
            if (!int.TryParse(GatheringVchCode, out vchCode))
            {
                return false;
            }
            // The five unioned lookups find documents that refer to this bill: DlySale and
            // DlyStock rows sourced from it, invoice details sourced from it, ARSettles rows
            // settling it through a non-type-11 document, and GatheringDlySale links.
            string sql = @"
                    Select Vchcode, Vchtype, Number, 0 as BillType
	                From DlyNdx 
	                Where exists(Select 1 From DlySale Where SourceVchcode = " + vchCode + @" and SourceVchtype = 11 and Vchcode = DlyNdx.Vchcode)     
	                Union      
	                Select n.Vchcode, n.Vchtype, n.Number, n.InvoiceType as BillType  
	                From T_Jxc_InvoiceDlyNdx n 
	                Inner Join T_Jxc_InvoiceDly d On n.Vchcode = d.Vchcode      
	                Where d.SourceVchcode = " + vchCode + @" and d.SourceVchtype = 11      
	                Union      
	                Select n.Vchcode, n.Vchtype, n.Number, n.CancelType as BillType      
	                From DlyNdx n Inner Join ARSettles ar On n.Vchcode = ar.SettleVchcode and n.Vchtype = ar.SettleVchtype      
	                Where ar.Vchcode = " + vchCode + @" and ar.Vchtype = 11 and n.Vchtype <> 11      
	                Union      
	                Select Vchcode, Vchtype, Number, 0 as BillType From DlyNdx      
	                Where exists(Select 1 From GatheringDlySale Where GatheringVchcode = DlyNdx.Vchcode and Vchcode = " + vchCode + @")      
	                Union      
	                Select Vchcode, Vchtype, Number, 0 as BillType From DlyNdx      
	                Where exists(Select 1 From DlyStock Where SourceVchcode = " + vchCode + @" and SourceVchtype = 11 and Vchcode = DlyNdx.Vchcode)
            ";
            DataTable dtBill = db.GetDataTable(sql);
            return dtBill != null && dtBill.Rows.Count > 0;
        }

    }

    /// <summary>
    /// Row shape filled by ToEntitiyList from the Vchcode and DATE columns. DATE stays a string and
    /// is parsed only when sourcetimestamp is built.
    /// </summary>
    public class GatheringInfo
    {
        /// <summary>
        /// 单据ID
        /// </summary>
        public int Vchcode { get; set; }
        /// <summary>
        /// 单据日期
        /// </summary>
        public string DATE { get; set; }
    }
}
