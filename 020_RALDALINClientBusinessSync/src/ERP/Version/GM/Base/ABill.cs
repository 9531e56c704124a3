/*
 * Imports e-commerce payment records into the ERP as receipt bills. ImportPay walks the list and
 * calls addErpPay once per payment, then tallies the string code it returns: "1" counts as
 * success, "" as already present, and anything else as failure. addErpPay opens a transaction on
 * the shop's database. It checks the ERP configuration, bill-number uniqueness via ExistsBill, the
 * receipt account and the customer mapping, then calls addABillIndex and records the payment
 * relation, committing only when every step passes. addABillIndex serialises one header and one
 * detail row to XML and passes both to a stored procedure, whose return value decides the outcome.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.Base
{
    public class ABill: global::RALDALIN.Client.Business.Sync.ERP.Interface.IABill
    {
        /// <summary>
        /// 收款单
        /// </summary>
        public const int ABillVchtype = 4;
        /// <summary>
        /// 导入收款单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="JobbatchId"></param>
        /// <param name="pays"></param>
        /// <returns></returns>
        public override ImportOrderResult ImportPay(RaldalinConfig cfg, int JobbatchId, List<PayListItemResult> pays)
        {
            // Counters start at zero, so an empty or null list yields a result with no successes
            // and no failures.
            ImportOrderResult result = new ImportOrderResult();
            result.successCount = 0;
            result.failCount = 0;

            // Null and empty input return early, skipping both the loop and the callback.
            if (pays == null || pays.Count == 0)
            {
                return result;
            }
            for (int i = 0, count = pays.Count; i < count; i++)
            {
                // Each payment runs in its own transaction inside addErpPay, so a failure on one
                // item does not undo items already committed.
                var addResult = addErpPay(cfg, JobbatchId, pays[i]);
                // Example: codes "1", "" and "0" for three payments give successCount 1,
                // existCount 1 and failCount 1.
                switch (addResult)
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
                // The callback runs only when a delegate is assigned, once per payment, after the
                // counters for that payment are updated.
                if (importABillDG != null)
                {
                    // Any exception thrown by the callback is caught and dropped here, so the loop
                    // goes on with the next payment and the counts stay as tallied.
                    try
                    {
                        // A bill that already exists is reported to the callback as success, the
                        // same as a newly imported one.
                        bool isok = addResult == "1" || addResult == "";
                        importABillDG(cfg, pays[i], isok);
                    }
                    catch
                    {

                    }
                }
            }
            return result;
        }



        #region ERP数据查询


        /// <summary>
        /// 单据是否存在
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billCode"></param>
        /// <param name="billType"></param>
        /// <returns></returns>
        public virtual DataTable ExistsBill(IDataBase db, string billCode, string billType)
        {
            // Parameters are added before GetDataTable runs the query. The bill code is compared
            // against both Number and UserDefined03, which addABillIndex fills with the same
            // generated number, and only rows of the given voucher type count.
            db.AddInParam("Number", billCode);
            db.AddInParam("VchType", billType);
            return db.GetDataTable(@"select Number from DlyNdx where (Number=@Number or UserDefined03=@Number) and VchType=@VchType");
        }

        #endregion

        #region 同步


        #region 导入收款单
        /// <summary>
        /// 导入收款单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="JobbatchId"></param>
        /// <param name="pay"></param>
        /// <returns></returns>
        public virtual string addErpPay(RaldalinConfig cfg, int JobbatchId, PayListItemResult pay)
        {
            var logDal = new QCTABillLogDal();
            // The connection is obtained from the shop id. All checks, the procedure call and the
            // relation insert below share this one db and its transaction.
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());

            try
            {
                // Every early return below rolls back first, and the finally block destroys the
                // transaction on every path, including those returns.
                db.BeginTransaction();

                RaldalinConfigErp erpcfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                if (erpcfg == null)
                {
                    // Missing ERP configuration ends the import with code "0" and a level-2 log
                    // entry.
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, pay, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2);
                    return "0";
                }





                //单据编号处理
                string ErpBillNo;
                // addABillIndex makes the same getErpABillNumber call when it gets no number, so
                // the number checked here matches the one written to Number and UserDefined03.
                ErpBillNo = OrderImportUtil.getErpABillNumber(pay.payNo, cfg.shopID);

                var orderdt = ExistsBill(db, ErpBillNo, ABillVchtype.ToString());//判断单据是否已经存在
                // A match means the payment was imported before. Returning "" lets ImportPay count
                // it as existing rather than failed, and no log entry is written.
                if (orderdt != null && orderdt.Rows.Count > 0)
                {
                    db.RollbackTransaction();
                    return "";//单据已经存在
                }

                //检查科目设置
                if (string.IsNullOrEmpty(erpcfg.AtypeId))
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, pay, "未配置收款科目信息", 2);
                    return "0";
                }
                // Looks up the ERP customer mapped to the payment's e-commerce user id for this
                // shop.
                var ecUserInfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg.shopID, pay.userID);
                // erpcfg is replaced by the result here. The replacement supplies the BTypeId,
                // BTypeId2, ETypeId and EtypeInfo values that addABillIndex writes into the bill.
                erpcfg = ABillImportUtil.GetOrderErpCfg(db, erpcfg, ecUserInfo, cfg, pay);

                // A payment whose user has no mapped customer id is rejected, and the user name
                // goes into the log message.
                if (ecUserInfo == null || string.IsNullOrEmpty(ecUserInfo.BtypeID))
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, pay, "客户[" + pay.userName + "]未设置客户对应关系", 2);
                    return "0";
                }

                int succ = addABillIndex(db, cfg, erpcfg, pay);
                // A procedure return value of -1 is treated like a duplicate bill and reported as
                // "". Zero or any other value below 1 is a failure.
                if (succ == -1)
                {
                    db.RollbackTransaction();
                    return "";//单据已经存在
                }
                else if (succ < 1)
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, pay, "收款单导入失败", 2);
                    return "0";
                }


                //添加对应
                bool relationResult = new RaldalinABillDal().addRelation(db, cfg.shopID, pay, "");

                if (!relationResult)
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, pay, "收款单导入失败", 2);
                    return "0";
                }

                // Only the success log receives db, and it is written before CommitTransaction.
                // The failure logs above are written after the rollback, without it.
                logDal.addLog(cfg.shopID, JobbatchId, pay, "导入收款单成功", 1,"",db);
                db.CommitTransaction();
                return "1";
            }
            catch (Exception ex)
            {
                // An exception rolls back, is logged at level 3 with its message, and falls
                // through to the final return "0".
                db.RollbackTransaction();
                logDal.addLog(cfg.shopID, JobbatchId, pay, "导入收款单引发异常:" + ex.Message, 3);
            }
            finally
            {
                // Runs after a commit, after a rollback and after each return inside try, so the
                // transaction object is released however the method exits.
                db.DestroyTransaction();
            }
            return "0";
        }


        #region 添加收款单

        /// <summary>
        /// 添加收款单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg">系统配置和参数信息</param>
        /// <param name="erpcfg">ERP系统配置和参数信息</param>
        /// <param name="index">收款单实体</param>
        /// <param name="ErpOrderNo"></param>
        /// <returns></returns>
        public virtual int addABillIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, PayListItemResult index, string ErpOrderNo = "")
        {
            // When no number is supplied, it is generated from payNo and shopID exactly as
            // addErpPay does.
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                ErpOrderNo = OrderImportUtil.getErpABillNumber(index.payNo, cfg.shopID);
            }

            #region 表头
            // The header is a Root element holding one Record, whose attributes become the NdxXML
            // procedure argument.
            XmlDocument xmlNdx = new XmlDocument();
            XmlElement rootNdx = xmlNdx.CreateElement("Root");

            XmlElement nds = xmlNdx.CreateElement("Record");
            nds.SetAttribute("Vchcode", "0");
            nds.SetAttribute("Vchtype", ABillVchtype.ToString());

            //单据日期
            string dateTime = index.createTime;
            // _dateTime holds DateTime's default value, DateTime.MinValue, and is passed to
            // ToDateTimeIfNull as its argument. The bill date below comes from whatever that call
            // returns.
            var _dateTime = new DateTime();
            _dateTime = dateTime.ToDateTimeIfNull(_dateTime);

            // Only the day part is kept, in yyyy-MM-dd form. The same string is used for the
            // header and the detail row.
            string billDate = _dateTime.ToString("yyyy-MM-dd");

            nds.SetAttribute("Date", billDate);



            nds.SetAttribute("Number", ErpOrderNo); //订单号
            string summary = ABillImportUtil.GetCommentStr(index, 255);
            nds.SetAttribute("Summary", summary); //备注
            nds.SetAttribute("BTypeID", erpcfg.BTypeId); //客户代码
            nds.SetAttribute("ETypeID", erpcfg.ETypeId); //业务员
            nds.SetAttribute("KTypeID", "");
            nds.SetAttribute("KTypeID2", "");

            // The settlement unit comes from BTypeId2, while BTypeID above comes from BTypeId, so
            // the two attributes can name different units.
            nds.SetAttribute("SettleBtypeId", erpcfg.BTypeId2);  //往来单位

            nds.SetAttribute("MTypeID", "");
            nds.SetAttribute("IfCheck", "");
            nds.SetAttribute("DifAtype", "0");
            // The period is computed once and written to both the header and the row, so the two
            // agree.
            string _period = new Order().getPeriod();
            nds.SetAttribute("Period", _period);



            nds.SetAttribute("RedWord", "F");
            nds.SetAttribute("RedOld", "F");
            nds.SetAttribute("InputNo", erpcfg.EtypeInfo?.EFullName);
            nds.SetAttribute("Draft", "1");
            // The payment's money string is written unchanged to Total and BillTotal here and to
            // the row's Total, so all three amounts are equal.
            nds.SetAttribute("Total", index.money);
            nds.SetAttribute("GatheringDate", "");
            nds.SetAttribute("ToDate", "");
            nds.SetAttribute("ProjectID", "");
            nds.SetAttribute("ProjectID2", "");
            nds.SetAttribute("ETypeID2", "");
            nds.SetAttribute("SourceVchcode", "0");
            nds.SetAttribute("SourceVchtype", "0");
            nds.SetAttribute("SourceDlyorder", "0");
            nds.SetAttribute("SourceTimeStamp", "0");
            nds.SetAttribute("BillTotal", index.money);
            nds.SetAttribute("WTypeID", "");
            nds.SetAttribute("Compact", "");
            nds.SetAttribute("UserDefined01", "");
            nds.SetAttribute("UserDefined02", "");
            // Holds a copy of ErpOrderNo. ExistsBill checks Number or UserDefined03, so it finds
            // the bill by either column.
            nds.SetAttribute("UserDefined03", ErpOrderNo);
            nds.SetAttribute("UserDefined04", "");
            nds.SetAttribute("UserDefined05", "");
            nds.SetAttribute("UserDefined06", "");
            nds.SetAttribute("UserDefined07", "");
            nds.SetAttribute("UserDefined08", "");
            nds.SetAttribute("UserDefined09", "");
            nds.SetAttribute("UserDefined10", "");
            nds.SetAttribute("UserDefined11", "");
            nds.SetAttribute("UserDefined12", "");
            nds.SetAttribute("UserDefined13", "");
            nds.SetAttribute("UserDefined14", "0");
            nds.SetAttribute("UserDefined15", "0");
            nds.SetAttribute("UserDefined16", "0");
            nds.SetAttribute("MatchQty", "0");
            nds.SetAttribute("AuditLeveal", "0");
            nds.SetAttribute("BTypeID2", "");
            nds.SetAttribute("Appoint", "0");
            nds.SetAttribute("NoteCode", "");
            nds.SetAttribute("isPreARAP", "1");
            nds.SetAttribute("SettleType", "0");
            nds.SetAttribute("CancelType", "0");
            nds.SetAttribute("Acc", "1");
            nds.SetAttribute("BillType", "0");
            nds.SetAttribute("InvoiceNumber", "");
            nds.SetAttribute("SourceVchname", "");
            nds.SetAttribute("SourceNumber", "");
            nds.SetAttribute("PlanVchType", "");
            nds.SetAttribute("DateBegin", "");
            nds.SetAttribute("DateEnd", "");
            nds.SetAttribute("ManHour", "0");
            nds.SetAttribute("Leveal", "0");
            nds.SetAttribute("NormCost", "0");
            nds.SetAttribute("CloseDate", "");
            nds.SetAttribute("IsQMCheck", "0");
            // The maker name and id come from the same salesperson fields as InputNo and ETypeID.
            nds.SetAttribute("ModifyPerson", erpcfg.EtypeInfo?.EFullName); //制单人
            nds.SetAttribute("ModifyPersonID", erpcfg.ETypeId); //制单人代码
            // LogOnDate uses the current local date, while Date uses the payment's creation date.
            nds.SetAttribute("LogOnDate", DateTime.Now.ToString("yyyy-MM-dd")); //制单日期

            rootNdx.AppendChild(nds);
            xmlNdx.AppendChild(rootNdx);
            #endregion

            #region 表体
            // The body holds exactly one detail Record, with RowNo 0, carrying the whole payment
            // amount against one account.
            XmlDocument xmlDlyorder = new XmlDocument();
            XmlElement rootDlyorder = xmlDlyorder.CreateElement("Root");

            XmlElement nds1 = xmlDlyorder.CreateElement("Record");
            nds1.SetAttribute("RowNo", "0");
            nds1.SetAttribute("Vchcode", "0");
            nds1.SetAttribute("Vchtype", ABillVchtype.ToString());
            nds1.SetAttribute("Date", billDate);
            nds1.SetAttribute("Period", _period);
            nds1.SetAttribute("ATypeID", erpcfg.AtypeId);  //科目代码
            nds1.SetAttribute("BTypeID", erpcfg.BTypeId);  //客户代码
            nds1.SetAttribute("ETypeID", erpcfg.ETypeId);   //业务员代码
            nds1.SetAttribute("KTypeID", "");    //部门代码
            nds1.SetAttribute("KTypeID2", "");
            nds1.SetAttribute("PTypeID", "");
            nds1.SetAttribute("ProjectID", "");
            nds1.SetAttribute("MTypeID", "");
            nds1.SetAttribute("ETypeID2", "");
            nds1.SetAttribute("Position", "");
            nds1.SetAttribute("Position2", "");
            nds1.SetAttribute("DifAtype", "0");
            nds1.SetAttribute("BlockNo", "");
            nds1.SetAttribute("ProDate", "");
            nds1.SetAttribute("CostMode", "0");
            nds1.SetAttribute("SourceVchcode", "0");
            nds1.SetAttribute("SourceVchtype", "0");
            nds1.SetAttribute("SourceDlyorder", "0");
            nds1.SetAttribute("Unit", "1");
            nds1.SetAttribute("Qty", "0");//数量
            nds1.SetAttribute("Price", "0");//含税单价
            // The amount travels in Total alone; Qty, Price and the tax fields stay 0.
            nds1.SetAttribute("Total", index.money);//金额
            nds1.SetAttribute("Discount", "1");
            nds1.SetAttribute("DiscountPrice", "0");//折扣价
            nds1.SetAttribute("DiscountTotal", "0");//折扣额
            nds1.SetAttribute("Tax", "0");//税率
            nds1.SetAttribute("TaxPrice", "0");//无税单价
            nds1.SetAttribute("TaxTotal", "0");//价税合计
            nds1.SetAttribute("Tax_Total", "0");//税额
            nds1.SetAttribute("Qty2", "0");//数量2
            nds1.SetAttribute("InvoceTotal", "0");
            nds1.SetAttribute("Comment", ABillImportUtil.GetDetailCommentStr(index, 255));  //备注
            nds1.SetAttribute("UsedType", "1");
            nds1.SetAttribute("Pdetail", "0");
            nds1.SetAttribute("UserDefined01", "");
            nds1.SetAttribute("UserDefined02", "");
            nds1.SetAttribute("UserDefined03", "");
            nds1.SetAttribute("UserDefined04", "");
            nds1.SetAttribute("QtyOther", "0");
            nds1.SetAttribute("WTypeID", "");
            nds1.SetAttribute("Dlyorder", "0");
            nds1.SetAttribute("Freedom01", "");
            nds1.SetAttribute("Freedom02", "");
            nds1.SetAttribute("Freedom03", "");
            nds1.SetAttribute("Freedom04", "");
            nds1.SetAttribute("Freedom05", "");
            nds1.SetAttribute("Freedom06", "");
            nds1.SetAttribute("Freedom07", "");
            nds1.SetAttribute("Freedom08", "");
            nds1.SetAttribute("Freedom09", "");
            nds1.SetAttribute("Freedom10", "");
            nds1.SetAttribute("Freedom11", "");
            nds1.SetAttribute("Freedom12", "");
            nds1.SetAttribute("Freedom13", "");
            nds1.SetAttribute("Freedom14", "0");
            nds1.SetAttribute("Freedom15", "0");
            nds1.SetAttribute("Freedom16", "0");
            nds1.SetAttribute("FreeDomDateDif", "0");
            nds1.SetAttribute("InNumber", "");
            nds1.SetAttribute("InVchcode", "0");
            nds1.SetAttribute("InVchtype", "0");
            nds1.SetAttribute("InDlyorder", "0");
            nds1.SetAttribute("OfferQty", "0");
            nds1.SetAttribute("RequireDate", "");
            nds1.SetAttribute("WorkHour", "0");
            nds1.SetAttribute("SourceVchCode2", "0");
            nds1.SetAttribute("SourceVchType2", "0");
            nds1.SetAttribute("WorkGroupId", "");
            nds1.SetAttribute("WorkPlanVchCode", "0");
            nds1.SetAttribute("FinishDate", "");
            nds1.SetAttribute("Leveal", "0");
            nds1.SetAttribute("ProcessTypeID", "");
            nds1.SetAttribute("NextProcessTypeID", "");
            nds1.SetAttribute("ComPact", "");
            nds1.SetAttribute("CurrentStep", "0");
            nds1.SetAttribute("AllSteps", "0");
            nds1.SetAttribute("DateBegin", "");
            nds1.SetAttribute("TimeStamp", "0");
            nds1.SetAttribute("FixId", "0");
            nds1.SetAttribute("BomType", "");
            nds1.SetAttribute("ReFill", "0");


            rootDlyorder.AppendChild(nds1);
            xmlDlyorder.AppendChild(rootDlyorder);
            #endregion


            // All input, output and return parameters are added before ExecProc runs. Vchcode 0 is
            // passed both here and in both XML records.
            db.AddInParam("nVchtype", ABillVchtype);
            db.AddInParam("nVchcode", 0);
            db.AddInParam("NdxXML", xmlNdx.InnerXml);
            db.AddInParam("DlyXML", xmlDlyorder.InnerXml);
            // The output parameter holds at most 50 characters of message text.
            db.AddOutParam("ErrorMessage", DbType.String, 50);


            db.AddReturnParam();
            //存储过程
            db.ExecProc("P_Bill_Draft_Gathering");

            var ErrorMessage = db.GetOutParamValue<string>("ErrorMessage");

            // The return value goes back to addErpPay, which reads -1 as an existing bill, any
            // other value below 1 as failure, and 1 or more as success.
            return db.GetReturnValue<int>();

        }

        #endregion





        #endregion



        #endregion


    }
}
