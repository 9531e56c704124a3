/*
 * Turns one e-shop payment record into an ERP sale receipt through the SDK client, with addErpPay
 * driving the flow and writing a log entry for each outcome. addErpPay checks the ERP
 * configuration, skips payments whose derived bill number already exists, resolves the receipt
 * account and the customer mapping, builds the receipt with its detail lines and posts it.
 * addSaleBillGathering may add one more detail line that ties the receipt to exactly one existing
 * ERP bill, which getSaleBillIndexId finds by that bill's Number or UserDefined03 field.
 * saleBillIsGathering runs one unioned query to tell whether any other document already references
 * a given bill.
 */
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.Extension;
using System.Data;
using System;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model.Enum;
using RALDALIN.SDK.RENMETRA.ModelParam;
using System.Web.Configuration;
using RALDALIN.SDK.RENMETRA.ModelResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV235
{
    /// <summary>
    /// Derives from the CMSQIIV215 ABill and overrides only addErpPay; the other members here are
    /// new for this version.
    /// </summary>
    public class ABill : global::RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV215.ABill
    {
        /// <summary>
        /// Returns "1" when the receipt is posted or counted as already settled, "0" on any logged
        /// failure or exception, and an empty string when a bill with the same derived number
        /// already exists, in which case nothing is logged.
        /// </summary>
        public override string addErpPay(RaldalinConfig cfg, int JobbatchId, PayListItemResult pay)
        {
            // The log DAL is created before the try block so that the catch block can still use it
            // to record exceptions.
            var abillDal = new QCTABillLogDal();
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());

            try
            {
                var erpCfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);

                if (erpCfg == null)
                {
                    abillDal.addLog(cfg.shopID, JobbatchId, pay, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", (int)OrderLogTypeEnum.fail);
                    return "0";
                }

                // 过滤重复数据
                string erpNumber = OrderImportUtil.getErpABillNumber(pay.payNo, cfg.shopID);
                // The derived erpNumber is both the receipt's number and its userdefined03 value.
                // This lookup on that number is what keeps a payment from being imported twice.
                DataTable exists = this.ExistsBill(db, erpNumber, ((int)EnumBillType.SaleGathering).ToString());
                if (exists != null && exists.Rows.Count > 0)
                {
                    return "";
                }

                //验证科目信息 获取对应科目
                AtypeModel atype = null;
                // The account is resolved only when an Atype entry with a non-empty value exists
                // in the shop's extra config. Without such an entry, atype stays null and the
                // check below fails with the missing-account log.
                var raldalinExtConfig = cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.Atype.ToString());
                if (raldalinExtConfig != null && !string.IsNullOrEmpty(raldalinExtConfig.KeyValue))
                {
                    var erpAtypeImplService = SyncFactory.GetAtype(cfg.shopID.ToString());
                    //不使用默认的收款科目
                    //先使用ecshopid匹配 再使用名称匹配 最好使用默认的匹配
                    if (!string.IsNullOrEmpty(pay.payMannerID))
                    {
                        atype = erpAtypeImplService.GetAtypeByEcshopPayId(db, cfg.shopID, pay.payMannerID);
                    }
                    else
                    {
                        // Name matching runs only when payMannerID is empty. A non-empty id that
                        // matches nothing goes straight to the configured default account, and the
                        // name lookup is skipped.
                        atype = erpAtypeImplService.GetAtypeByEcshopPayName(db, cfg.shopID, pay.payName);
                    }
                    if (atype == null)
                    {
                        //使用默认的匹配
                        atype = erpAtypeImplService.GetAtypeById(db, raldalinExtConfig.KeyValue);
                    }
                }

                // Both conditions must hold: the ERP config needs its own AtypeId set, and an
                // account must have been resolved above.
                if (string.IsNullOrEmpty(erpCfg.AtypeId) || atype == null)
                {
                    abillDal.addLog(cfg.shopID, JobbatchId, pay, $"未配置收款科目信息", (int)OrderLogTypeEnum.fail);
                    return "0";
                }

                var btype = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg.shopID, pay.userID);
                // The ERP config is refined with the customer mapping before that mapping is
                // checked, so this call can receive a null btype.
                erpCfg = ABillImportUtil.GetOrderErpCfg(db, erpCfg, btype, cfg, pay);
                if (btype == null || string.IsNullOrEmpty(btype.BtypeID))
                {
                    abillDal.addLog(cfg.shopID, JobbatchId, pay, $"客户[{pay.userName}]未设置客户对应关系", (int)OrderLogTypeEnum.fail);
                    return "0";
                }

                var erpApiHelper = new RENMETRAApiHelper();
                var api = erpApiHelper.GetCMSQSDK(db, cfg);
                // The comment is first cut to 255 by one helper and then to 250 by another, so the
                // summary is never longer than 250.
                string strComment = ABillImportUtil.GetCommentStr(pay, 255);
                strComment = OrderImportUtil.SubOrderCommentLength(strComment, 250);
                // A missing createTime falls back to the current time. The same yyyy-MM-dd string
                // fills both date and LogOnDate.
                var createdate = pay.createTime.ToDateTimeIfNull(DateTime.Now);
                string strAwsTime = createdate.ToString("yyyy-MM-dd");
                var jsonParam = new ParamSaleReceiptAdd()
                {
                    number = erpNumber,
                    userdefined03 = erpNumber,
                    date = strAwsTime,
                    isprearap = pay.payName.Trim() == "预存款支付" ? 1 : 0,
                    inputno = erpCfg.EtypeInfo?.EFullName,
                    eusercode = erpCfg.EtypeInfo?.EUserCode ?? "",
                    dusercode = erpCfg.EtypeInfo?.DUserCode ?? "",
                    busercode = btype.BUserCode,
                    kusercode = "",
                    musercode = "",
                    dfullname = erpCfg.EtypeInfo?.DFullName ?? "",
                    efullname = erpCfg.EtypeInfo?.EFullName ?? "",
                    bfullname = btype.BFullName,
                    kfullname = "",
                    mfullname = "",
                    summary = strComment,
                    billtype = 0,//0普通
                    LogOnDate = strAwsTime,
                    detail = new List<object>
                    {
                        new ParamSaleReceiptAddDetail1
                        {
                            ausercode = atype.aUserCode,
                            afullname = atype.aFullname,
                            tax_total = pay.money.ToDecimalIfNull(),
                            total =pay.money.ToDecimalIfNull(),
                            discounttotal=pay.money.ToDecimalIfNull(),
                            usedtype = 1,
                            comment = ABillImportUtil.GetDetailCommentStr(pay, 255),
                        },
                        new ParamSaleReceiptAddDetail3
                        {
                            total =pay.money.ToDecimalIfNull(),
                            usedtype = 2,
                        }
                    }
                };
                // Returns null unless the payment can be linked to exactly one existing ERP bill.
                // The date passed here has no DateTime.Now fallback and is used only when the
                // found bill has no usable DATE.
                var detail2 = addSaleBillGathering(db, cfg, erpCfg, pay, pay.createTime.ToDateTimeIfNull());

                if (detail2 != null)
                {
                    // When the linking line carries the source code "-9999", the payment is logged
                    // as a success and its relation is recorded, and the receipt API is never
                    // called.
                    if (detail2.sourcevchcode == "-9999")
                    {
                        abillDal.addLog(cfg.shopID, JobbatchId, pay, $"此单据关联业务单已经做了收款无需再次收款", (int)OrderLogTypeEnum.success, "", db);
                        new RaldalinABillDal().addRelation(db, cfg.shopID, pay);
                        return "1";
                    }

                    // The detail list starts as [usedtype 1 line, usedtype 2 line], so this line
                    // becomes index 2. The replacement below targets index 1, the usedtype 2 line,
                    // and sets its total to 0.
                    jsonParam.detail.Add(detail2); //收款

                    //因ecshop的已收款类型订单会同时生成：现金 + 预存款。
                    //当现金和预存款重进时会造成重复，因此强制预存款为0
                    jsonParam.detail[1] = new ParamSaleReceiptAddDetail3
                    {
                        total = 0,
                        usedtype = 2,
                    };
                }

                // A payment with isPass greater than 0 is posted with audit level 0; every other
                // payment gets level 6.
                var auditLevel = pay.isPass > 0 ? 0 : 6;

                var apiResult = api.SaleReceiptAdd(jsonParam,auditLevel);

                if (apiResult == null || apiResult.code <= 0)
                {
                    // The null-conditional operators let this message be built even when apiResult
                    // is null. In that case the message and error parts are simply empty.
                    abillDal.addLog(cfg.shopID, JobbatchId, pay, "收款单导入失败，单据过账消息:" + apiResult?.message + ",API返回信息：" + apiResult?.response?.Select(i=>i.errormessage).ToJoinString(','), (int)OrderLogTypeEnum.fail);
                    return "0";
                }

                //关联ID
                if (!(new RaldalinABillDal().addRelation(db, cfg.shopID, pay)))
                {
                    // This is reached after the API has already accepted the receipt, yet the
                    // method still returns "0" when the relation row cannot be written.
                    abillDal.addLog(cfg.shopID, JobbatchId, pay, $"收款单导入失败", (int)OrderLogTypeEnum.fail);
                    return "0";
                }
                abillDal.addLog(cfg.shopID, JobbatchId, pay, $"导入收款单成功", (int)OrderLogTypeEnum.success, "", db);
                return "1";
            }
            catch (Exception e)
            {
                // Any exception thrown in the steps above ends up here and is logged with the
                // exception type instead of the fail type.
                abillDal.addLog(cfg.shopID, JobbatchId, pay, $"导入收款单引发异常:" + e.Message, (int)OrderLogTypeEnum.exception);
                return "0";
            }
        }

        /// <summary>
        /// Builds the usedtype 3 line that points at an existing ERP bill. It returns null when
        /// SettlementModes is non-zero, when bizNo is null or empty, or when the lookup does not
        /// find exactly one bill.
        /// </summary>
        public ParamSaleReceiptAddDetail2 addSaleBillGathering(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, PayListItemResult details, DateTime BillDate)
        {
            var ret = new ParamSaleReceiptAddDetail2();

            var iscreateerp = erpcfg.SettlementModes;
            if (iscreateerp != 0)
            {
                return null;
            }

            if (details.bizNo == null || details.bizNo.Count == 0)
            {
                return null;
            }

            //使用erpNumber & 看是否已经存在收款信息
            for (var i = 0; i < details.bizNo.Count; i++)
            {
                // Each bizNo entry is overwritten in place with its ERP number. The caller's pay
                // object therefore holds ERP numbers afterwards, including in the later
                // addRelation calls that receive it.
                details.bizNo[i] = OrderImportUtil.getErpNumber(details.bizNo[i], cfg.shopID);
            }

            List<GatheringInfo> exists_datas = getSaleBillIndexId(db, details.bizNo);
            // Zero matches or several matches both return null. The receipt is then posted without
            // a linking line, and the usedtype 2 line keeps its full amount.
            if (exists_datas.Count != 1)
            {
                return null;
            }

            //当前订单的关联ID
            var vchCode = exists_datas[0].Vchcode.ToString();

            //货款
            ret.total = details.money.ToDecimalIfNull();
            ret.usedtype = 3;
            ret.sourcevchcode = vchCode;
            ret.sourcevchtype = "11";

            // The bill's DATE string is parsed and falls back to BillDate when empty. It is then
            // formatted as yyyyMMdd and read as an eight-digit integer.
            var sourcetimestamp = exists_datas[0].DATE.ToDateTimeIfNullOrEmpty(BillDate).ToString("yyyyMMdd").ToInt();

            ret.sourcetimestamp = sourcetimestamp;

            return ret;
        }

        /// <summary>
        /// 根据指定的业务单check收款单集合
        /// </summary>
        /// <param name="db"></param>
        /// <param name="number"></param>
        /// <returns></returns>
        public virtual List<GatheringInfo> getSaleBillIndexId(IDataBase db, List<string> number)
        {
            // Adds one named parameter per entry, so a two-entry list gives the IN list
            // "@number0,@number1". The only shown caller passes a non-empty list.
            var inParams = new List<string>();
            for (var i = 0; i < number.Count; i++)
            {
                db.AddInParam("number" + i, number[i]);
                inParams.Add("@number" + i);
            }
            var inList = string.Join(",", inParams);

            // The second branch matches on UserDefined03 only for rows where it differs from
            // Number, and UNION drops any row that both branches return. Both branches keep only
            // draft=2 rows with VchType 11.
            string sql = @"select Vchcode,[DATE] from dlyndx where draft=2 and VchType=11 and Number in(" + inList + @")
                            union 
                            select Vchcode,[DATE] from dlyndx where draft=2 and VchType=11 and UserDefined03 in (" + inList + ") and Number!=UserDefined03";

            // The selected columns Vchcode and DATE carry the same names as the GatheringInfo
            // properties.
            List<GatheringInfo> dt = db.GetDataTable(sql).ToEntitiyList<GatheringInfo>();

            return dt;
        }

        /// <summary>
        /// 销售单是否已经做下游单据(注意：复制单据不算)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="GatheringVchCode"></param>
        /// <returns>true：有下游订单；false：无下游单据</returns>
        public virtual bool saleBillIsGathering(IDataBase db, string GatheringVchCode)
        {
            // The same parameter is referenced in every branch of the query below.
            db.AddInParam("GatheringVchCode", GatheringVchCode);
            // Five unioned branches look for documents tied to the bill: DlySale and DlyStock rows
            // with it as source, invoice detail rows with it as source, ARSettles settlements of
            // it (excluding VchType 11 results), and GatheringDlySale rows linked to it.
            string sql = @"
                    Select Vchcode, Vchtype, Number, 0 as BillType
	                From DlyNdx 
	                Where exists(Select 1 From DlySale Where SourceVchcode = @GatheringVchCode and SourceVchtype = 11 and Vchcode = DlyNdx.Vchcode)     
	                Union      
	                Select n.Vchcode, n.Vchtype, n.Number, n.InvoiceType as BillType  
	                From T_Jxc_InvoiceDlyNdx n 
	                Inner Join T_Jxc_InvoiceDly d On n.Vchcode = d.Vchcode      
	                Where d.SourceVchcode = @GatheringVchCode and d.SourceVchtype = 11      
	                Union      
	                Select n.Vchcode, n.Vchtype, n.Number, n.CancelType as BillType      
	                From DlyNdx n Inner Join ARSettles ar On n.Vchcode = ar.SettleVchcode and n.Vchtype = ar.SettleVchtype      
	                Where ar.Vchcode = @GatheringVchCode and ar.Vchtype = 11 and n.Vchtype <> 11      
	                Union      
	                Select Vchcode, Vchtype, Number, 0 as BillType From DlyNdx      
	                Where exists(Select 1 From GatheringDlySale Where GatheringVchcode = DlyNdx.Vchcode and Vchcode = @GatheringVchCode)      
	                Union      
	                Select Vchcode, Vchtype, Number, 0 as BillType From DlyNdx      
	                Where exists(Select 1 From DlyStock Where SourceVchcode = @GatheringVchCode and SourceVchtype = 11 and Vchcode = DlyNdx.Vchcode)
            ";

            DataTable dt = db.GetDataTable(sql);

            // A null table or an empty table both count as no downstream document.
            return dt != null && dt.Rows.Count > 0;
        }
    }

    /// <summary>
    /// Holds one row from getSaleBillIndexId. DATE stays a string and is parsed by
    /// addSaleBillGathering, which falls back to the given bill date when it is empty.
    /// </summary>
    public class GatheringInfo
    {
        public int Vchcode { get; set; }

        public string DATE { get; set; }
    }
}
