/*
 * Imports shop payment receipts into the ERP as draft receipt vouchers, one voucher per payment.
 * ImportPay sends each payment through MutexHelper.GetPayMutexExec into addErpPay. It then tallies
 * the string outcome ("1" imported, "" already present, anything else failed) and reports each
 * payment to the importABillDG callback when one is set. addErpPay does all its work in one
 * database transaction: it checks the configuration, skips bills already found by ExistsBill, and
 * requires a receipt account and a customer mapping. It then calls addABillIndex, which builds
 * header and detail XML for a stored procedure, and finally writes the relation row; a failed step
 * rolls back everything done so far.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.SDK.SymeVia;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Xml;
namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.Base
{
    public class ABill : IABill
    {
        /// <summary>
        /// Voucher type written into both XML records of a receipt bill; addErpPay checks for
        /// existing bills with the same value passed as the string "4".
        /// </summary>
        public const int ABillVchtype = 4;
        /// <summary>
        /// Returns counts only; successCount and failCount start at zero, and a null or empty list
        /// returns them at once without opening a database.
        /// </summary>
        public override ImportOrderResult ImportPay(RaldalinConfig cfg, int JobbatchId, List<PayListItemResult> pays)
        {
            ImportOrderResult res = new ImportOrderResult();
            res.successCount = 0;
            res.failCount = 0;
            if (pays == null || pays.Count == 0)
            {
                return res;
            }
            for (int i = 0, count = pays.Count; i < count; i++)
            {
                MutexHelperPayAction express = new MutexHelperPayAction(this.addErpPay);
                // payNo is passed as the mutex key and addErpPay runs through the delegate with
                // the remaining arguments. Its string result drives the switch below.
                string result = MutexHelper.GetPayMutexExec(pays[i].payNo, express, cfg, JobbatchId, pays[i]);
                switch (result)
                {
                    // Example: results "1", "" and "0" for three payments give successCount 1,
                    // existCount 1 and failCount 1.
                    case "1":
                        res.successCount += 1;
                        break;
                    case "":
                        res.existCount++;
                        break;
                    default:
                        res.failCount += 1;
                        break;
                }
                if (this.importABillDG != null)
                {
                    // Exceptions from the callback are swallowed, so one failing notification does
                    // not stop the remaining payments.
                    try
                    {
                        // An already existing bill counts as success for the callback, so a
                        // payment imported in an earlier run is reported the same way as one
                        // imported now.
                        bool isSucc = (result == "1" || result == "") ? true : false;
                        this.importABillDG(cfg, pays[i], isSucc);
                    }
                    catch
                    { }
                }
            }
            return res;
        }
        /// <summary>
        /// 查看erp系统是否已存在改单据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billCode"></param>
        /// <param name="billType"></param>
        /// <returns></returns>
        public virtual DataTable ExistsBill(IDataBase db, string billCode, string billType)
        {
            db.AddInParam("Number", billCode);
            db.AddInParam("VchType", billType);
            // Matches on either Number or UserDefined03. addABillIndex writes the generated bill
            // number into both, so a bill created here is found by either column.
            return db.GetDataTable("select Number from DlyNdx where (Number=@Number or UserDefined03=@Number) and VchType=@VchType");
        }
        /// <summary>
        /// erp导入单据
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="JobbatchId"></param>
        /// <param name="pay"></param>
        /// <returns></returns>
        public virtual string addErpPay(RaldalinConfig cfg, int JobbatchId, PayListItemResult pay)
        {
            QCTABillLogDal logdal = new QCTABillLogDal();
            // The database is chosen by shop ID, and every step below runs on this connection
            // inside one transaction.
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                db.BeginTransaction();

                // Without ERP configuration nothing is written: the transaction is rolled back, a
                // failure is logged and "0" is returned.
                RaldalinConfigErp ec = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                if (ec == null)
                {
                    db.RollbackTransaction();
                    logdal.addLog(cfg.shopID, JobbatchId, pay, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", (int)LogEnumProcessStatus.订单导入失败);
                    return "0";
                }
                // The bill number is derived from payNo and the shop ID, in the same way
                // addABillIndex derives it when it gets no ErpOrderNo.
                string billCode = OrderImportUtil.getErpABillNumber(pay.payNo, cfg.shopID);
                var dt = ExistsBill(db, billCode, "4");

                // An existing bill is not an error: the transaction is rolled back and "" is
                // returned with no log entry, which ImportPay counts in existCount.
                if (dt != null && dt.Rows.Count > 0)
                {
                    db.RollbackTransaction();
                    return "";
                }

                // The account ID becomes ATypeID of the detail row, so an empty value is rejected
                // before anything is inserted.
                if (string.IsNullOrEmpty(ec.AtypeId))
                {
                    db.RollbackTransaction();
                    logdal.addLog(cfg.shopID, JobbatchId, pay, "未配置收款科目信息", (int)LogEnumProcessStatus.订单导入失败);
                    return "0";
                }

                // The customer is looked up by the shop user ID, and GetOrderErpCfg merges it into
                // the ERP config before the check below. A missing mapping or empty BtypeID fails
                // the import and logs the customer name.
                var btypeInfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg.shopID, pay.userID);
                ec = ABillImportUtil.GetOrderErpCfg(db, ec, btypeInfo, cfg, pay);
                if (btypeInfo == null || string.IsNullOrEmpty(btypeInfo.BtypeID))
                {
                    db.RollbackTransaction();
                    logdal.addLog(cfg.shopID, JobbatchId, pay, "客户[" + pay.userName + "]未设置客户对应关系", (int)LogEnumProcessStatus.订单导入失败);
                    return "0";
                }
                int addIndexFlag = addABillIndex(db, cfg, ec, pay);
                // A return of -1 from the stored procedure is treated like an existing bill and
                // gives "". Zero or any other value below 1 is logged as a failure, and 1 or more
                // goes on to the relation row.
                if (addIndexFlag == -1)
                {
                    db.RollbackTransaction();
                    return "";
                }
                else if (addIndexFlag < 1)
                {
                    db.RollbackTransaction();
                    logdal.addLog(cfg.shopID, JobbatchId, pay, "收款单导入失败", (int)LogEnumProcessStatus.订单导入失败);
                    return "0";
                }
                // The relation row is written in the same transaction, so if it fails the newly
                // inserted bill is rolled back as well.
                if (!new RaldalinABillDal().addRelation(db, cfg.shopID, pay))
                {
                    db.RollbackTransaction();
                    logdal.addLog(cfg.shopID, JobbatchId, pay, "收款单导入失败", (int)LogEnumProcessStatus.订单导入失败);
                    return "0";
                }

                // Unlike the failure logs, which are written after rollback, the success log is
                // passed db so it goes into the transaction just before commit.
                logdal.addLog(cfg.shopID, JobbatchId, pay, "导入收款单成功", (int)LogEnumProcessStatus.订单导入成功,"",db);
                db.CommitTransaction();
                
                return "1";
            }
            catch (Exception ex)
            {
                // Any exception rolls back and logs its message under a different status from the
                // business failures; control then falls through to return "0".
                db.RollbackTransaction();
                logdal.addLog(cfg.shopID, JobbatchId, pay, "导入收款单引发异常:" + ex.Message, (int)LogEnumProcessStatus.调用接口失败);
            }
            finally
            {
                // Runs on every path, including each early return above.
                db.DestroyTransaction();
            }
            return "0";
        }
        /// <summary>
        /// 插入DlyNdx和DlyNdx2
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="index"></param>
        /// <param name="ErpOrderNo"></param>
        /// <returns></returns>
        public virtual int addABillIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, PayListItemResult index, string ErpOrderNo = "")
        {
            // addErpPay calls this without ErpOrderNo, so the number is derived from payNo exactly
            // as for the existence check.
            int curvchtype = ABillVchtype;
            string payNo = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                payNo = OrderImportUtil.getErpABillNumber(index.payNo, cfg.shopID);
            }
            #region DlyNdx信息
            XmlDocument dlyXml = new XmlDocument();
            XmlElement root = dlyXml.CreateElement("Root");
            // A single Record element is built; most attributes are fixed empty or zero values,
            // and the payment data goes into Date, Number, Summary, the type IDs and the totals.
            XmlElement ele = dlyXml.CreateElement("Record");
            ele.SetAttribute("Vchcode", "0");
            ele.SetAttribute("Vchtype", curvchtype.ToString());
            // The fallback passed here is default(DateTime), which would format as 0001-01-01.
            DateTime dt = index.createTime.ToDateTimeIfNull(default(DateTime));
            string date = dt.ToString("yyyy-MM-dd");
            ele.SetAttribute("Date", date);
            ele.SetAttribute("Number", payNo);
            // The summary text is built from the payment by GetCommentStr, which is given 255 as
            // its limit.
            ele.SetAttribute("Summary", ABillImportUtil.GetCommentStr(index, 255));
            ele.SetAttribute("BTypeID", erpcfg.BTypeId);
            ele.SetAttribute("ETypeID", erpcfg.ETypeId);
            ele.SetAttribute("KTypeID", "");
            ele.SetAttribute("KTypeID2", "");

            ele.SetAttribute("SettleBtypeId", erpcfg.BTypeId2);
            ele.SetAttribute("MTypeID", "");
            ele.SetAttribute("IfCheck", "");
            ele.SetAttribute("DifAtype", "0");
            // The period is read once and reused for the detail record, so header and row carry
            // the same period.
            string period = new Order().getPeriod();
            ele.SetAttribute("Period", period);
            ele.SetAttribute("RedWord", "F");
            ele.SetAttribute("RedOld", "F");
            ele.SetAttribute("InputNo", erpcfg.EtypeInfo?.EFullName);
            ele.SetAttribute("Draft", "1");
            // Total, BillTotal and the detail Total all receive index.money as it is.
            ele.SetAttribute("Total", index.money);
            ele.SetAttribute("GatheringDate", "");
            ele.SetAttribute("ToDate", "");
            ele.SetAttribute("ProjectID", "");
            ele.SetAttribute("ProjectID2", "");
            ele.SetAttribute("ETypeID2", "");
            ele.SetAttribute("SourceVchcode", "0");
            ele.SetAttribute("SourceVchtype", "0");
            ele.SetAttribute("SourceDlyorder", "0");
            ele.SetAttribute("SourceTimeStamp", "0");
            ele.SetAttribute("BillTotal", index.money);
            ele.SetAttribute("WTypeID", "");
            ele.SetAttribute("Compact", "");
            ele.SetAttribute("UserDefined01", "");
            ele.SetAttribute("UserDefined02", "");
            // Holds the same number as Number, which ExistsBill also searches.
            ele.SetAttribute("UserDefined03",payNo);
            ele.SetAttribute("UserDefined04", "");
            ele.SetAttribute("UserDefined05", "");
            ele.SetAttribute("UserDefined06", "");
            ele.SetAttribute("UserDefined07", "");
            ele.SetAttribute("UserDefined08", "");
            ele.SetAttribute("UserDefined09", "");
            ele.SetAttribute("UserDefined10", "");
            ele.SetAttribute("UserDefined11", "");
            ele.SetAttribute("UserDefined12", "");
            ele.SetAttribute("UserDefined13", "");
            ele.SetAttribute("UserDefined14", "0");
            ele.SetAttribute("UserDefined15", "0");
            ele.SetAttribute("UserDefined16", "0");

            ele.SetAttribute("MatchQty", "0");
            ele.SetAttribute("AuditLeveal","0");
            ele.SetAttribute("BTypeID2","");
            ele.SetAttribute("Appoint","0");
            ele.SetAttribute("NoteCode", "");
            ele.SetAttribute("isPreARAP", "1");
            ele.SetAttribute("SettleType", "0");
            ele.SetAttribute("CancelType", "0");
            ele.SetAttribute("Acc", "1");
            ele.SetAttribute("BillType","0");
            ele.SetAttribute("InvoiceNumber","");
            ele.SetAttribute("SourceVchname","");

            ele.SetAttribute("SourceNumber","");
            ele.SetAttribute("PlanVchType","");
            ele.SetAttribute("DateBegin","");
            ele.SetAttribute("DateEnd","");
            ele.SetAttribute("ManHour","0");
            ele.SetAttribute("Leveal","0");
            ele.SetAttribute("NormCost","0");
            ele.SetAttribute("CloseDate","");
            ele.SetAttribute("IsQMCheck","0");
            // The EtypeInfo name is read with a null-conditional, and LogOnDate is the current
            // local date rather than the payment date.
            ele.SetAttribute("ModifyPerson", erpcfg.EtypeInfo?.EFullName);
            ele.SetAttribute("ModifyPersonID", erpcfg.ETypeId);
            ele.SetAttribute("LogOnDate", DateTime.Now.ToString("yyyy-MM-dd"));
            root.AppendChild(ele);
            dlyXml.AppendChild(root);

            #endregion

            #region DlyNdx2信息
            XmlDocument dlyXml2 = new XmlDocument();
            XmlElement root2 = dlyXml2.CreateElement("Root");
            XmlElement ele2 = dlyXml2.CreateElement("Record");
            ele2.SetAttribute("RowNo", "0");
            ele2.SetAttribute("Vchcode", "0");
            // The single detail row repeats the header's voucher type, date and period and carries
            // the receipt account in ATypeID.
            ele2.SetAttribute("Vchtype", curvchtype.ToString());
            ele2.SetAttribute("Date", date);

            ele2.SetAttribute("Period", period);
            ele2.SetAttribute("ATypeID", erpcfg.AtypeId);
            ele2.SetAttribute("BTypeID", erpcfg.BTypeId);
            ele2.SetAttribute("ETypeID", erpcfg.ETypeId);
            ele2.SetAttribute("KTypeID", "");
            ele2.SetAttribute("KTypeID2", "");
            ele2.SetAttribute("PTypeID", "");
            ele2.SetAttribute("ProjectID", "");
            ele2.SetAttribute("MTypeID", "");
            ele2.SetAttribute("ETypeID2", "");
            ele2.SetAttribute("Position", "");
            ele2.SetAttribute("Position2", "");
            ele2.SetAttribute("DifAtype", "0");
            ele2.SetAttribute("BlockNo", "");
            ele2.SetAttribute("ProDate", "");
            ele2.SetAttribute("CostMode", "0");
            ele2.SetAttribute("SourceVchcode", "0");
            ele2.SetAttribute("SourceVchtype", "0");
            ele2.SetAttribute("SourceDlyorder", "0");

            ele2.SetAttribute("Unit", "1");
            ele2.SetAttribute("Qty", "0");
            ele2.SetAttribute("Price", "0");
            ele2.SetAttribute("Total", index.money);
            ele2.SetAttribute("Discount","1");
            ele2.SetAttribute("DiscountPrice","0");
            ele2.SetAttribute("DiscountTotal", "0");
            ele2.SetAttribute("Tax", "0");
            ele2.SetAttribute("TaxPrice","0");
            ele2.SetAttribute("TaxTotal","0");
            ele2.SetAttribute("Tax_Total","0");
            ele2.SetAttribute("Qty2","0");
            ele2.SetAttribute("InvoceTotal","0");
            ele2.SetAttribute("Comment", ABillImportUtil.GetDetailCommentStr(index, 255));
            ele2.SetAttribute("UsedType","1");
            ele2.SetAttribute("Pdetail","0");
            ele2.SetAttribute("UserDefined01", "");
            ele2.SetAttribute("UserDefined02", "");
            ele2.SetAttribute("UserDefined03", "");
            ele2.SetAttribute("UserDefined04", "");
            ele2.SetAttribute("QtyOther","0");
            ele2.SetAttribute("WTypeID","");
            ele2.SetAttribute("Dlyorder","0");

            ele2.SetAttribute("Freedom01","");
            ele2.SetAttribute("Freedom02","");
            ele2.SetAttribute("Freedom03","");
            ele2.SetAttribute("Freedom04","");
            ele2.SetAttribute("Freedom05","");
            ele2.SetAttribute("Freedom06","");
            ele2.SetAttribute("Freedom07","");
            ele2.SetAttribute("Freedom08","");
            ele2.SetAttribute("Freedom09","");
            ele2.SetAttribute("Freedom10","");
            ele2.SetAttribute("Freedom11","");
            ele2.SetAttribute("Freedom12","");
            ele2.SetAttribute("Freedom13","");
            ele2.SetAttribute("Freedom14","0");
            ele2.SetAttribute("Freedom15","0");
            ele2.SetAttribute("Freedom16","0");
            ele2.SetAttribute("FreeDomDateDif","0");
            ele2.SetAttribute("InNumber","");
            ele2.SetAttribute("InVchcode","0");
            ele2.SetAttribute("InVchtype","0");
            ele2.SetAttribute("InDlyorder","0");
            ele2.SetAttribute("OfferQty","0");
            ele2.SetAttribute("RequireDate","");
            ele2.SetAttribute("WorkHour","0");
            ele2.SetAttribute("SourceVchCode2","0");

            ele2.SetAttribute("SourceVchType2","0");
            ele2.SetAttribute("WorkGroupId","");
            ele2.SetAttribute("WorkPlanVchCode","0");
            ele2.SetAttribute("FinishDate","");
            ele2.SetAttribute("Leveal","0");
            ele2.SetAttribute("ProcessTypeID","");
            ele2.SetAttribute("NextProcessTypeID","");
            ele2.SetAttribute("ComPact","");
            ele2.SetAttribute("CurrentStep","0");
            ele2.SetAttribute("AllSteps","0");
            ele2.SetAttribute("DateBegin","");
            ele2.SetAttribute("TimeStamp","0");
            ele2.SetAttribute("FixId","0");
            ele2.SetAttribute("BomType","");
            ele2.SetAttribute("ReFill","0");

            root2.AppendChild(ele2);
            dlyXml2.AppendChild(root2);
            #endregion

            // All parameters are added before ExecProc runs. ErrorMessage is read but its value is
            // dropped, so only the return value reaches addErpPay.
            db.AddInParam("nVchtype", curvchtype);
            db.AddInParam("nVchcode", 0);
            db.AddInParam("NdxXML", dlyXml.InnerXml);
            db.AddInParam("DlyXML", dlyXml2.InnerXml);
            db.AddOutParam("ErrorMessage", DbType.String, 50);
            db.AddReturnParam();
            db.ExecProc("P_Bill_Draft_Gathering");
            db.GetOutParamValue<string>("ErrorMessage");
            return db.GetReturnValue<int>();
        }
    }
}
