/*
 * Imports shop payments as ERP receipt bills of type "15", using one database transaction per
 * payment. ImportPay loops over the payments and tallies the string code that AddErpPay returns
 * for each: "1" means imported, "" means already present, and anything else means failed.
 * AddErpPay checks the ERP and customer mappings first. It then writes, in order, a draft receipt
 * header (AddABillIndex), its account line (AddPayDetail), settlement links to posted bills of
 * type "10" (AddJsDetail) and a local relation record, and rolls back on the first failure. The
 * stored-procedure helpers share the db parameter collection: each one fills it, executes, and
 * clears it.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using System;
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Data;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using System.Globalization;

namespace RALDALIN.Client.Business.Sync.ERP.Version.ZYJS.Base
{
    public class ABill : IABill
    {
        #region 常量
        /// <summary>
        /// Bill type for the receipt header and for its duplicate check in the draft bills. In the
        /// type list on ExistsBill, 15 is the receipt bill.
        /// </summary>
        public const string ABillType = "15";
        /// <summary>
        /// Type of the business bills a receipt is settled against. AddJsDetail looks them up among
        /// posted bills, and the type list on ExistsBill names 10 as the wholesale bill.
        /// </summary>
        public const string Billtype = "10";
        public const string VipCardAType = "34";
        #endregion

        public override ImportOrderResult ImportPay(RaldalinConfig cfg, int jobbatchId, List<PayListItemResult> pays)
        {
            ImportOrderResult result = new ImportOrderResult()
            {
                successCount = 0,
                failCount = 0
            };
            // A null or empty list returns all-zero counts without touching the database.
            if (pays == null || pays.Count == 0)
            {
                return result;
            }
            int len = pays.Count;
            int i;
            for (i = 0; i < len; i++)
            {
                string addResult = AddErpPay(cfg, jobbatchId, pays[i]);
                // Each payment is imported on its own, so one failure does not stop the rest. For
                // example, codes "1", "" and "0" give successCount 1, existCount 1 and failCount
                // 1.
                switch (addResult)
                {
                    case "1":
                        {
                            result.successCount++;
                            break;
                        }
                    case "":
                        {
                            result.existCount++;
                            break;
                        }
                    default:
                        {
                            result.failCount++;
                            break;
                        }
                }
                // The importABillDG callback, when set, learns for each payment whether the bill
                // now exists in the ERP. It gets true both for a fresh import and for an existing
                // bill. Any exception it throws is swallowed, so it cannot change the counts or
                // stop the loop.
                if (importABillDG != null)
                {
                    try
                    {
                        bool flag = addResult == "1" || addResult == "";
                        importABillDG(cfg, pays[i], flag);
                    }
                    catch { }
                }
            }
            return result;
        }

        /// <summary>
        /// 增加收款单
        /// </summary>
        /// <returns></returns>
        public virtual string AddErpPay(RaldalinConfig cfg, int jobbatchId, PayListItemResult pay)
        {
            // Validation failures are logged at level 2 and exceptions at level 3. Only the
            // success log is passed db.
            var logDal = new QCTABillLogDal();
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                // The rest of the method runs in one transaction on the shop's database. Every
                // exit rolls back or commits, and the finally block destroys the transaction.
                db.BeginTransaction();

                var dbcfg = SyncFactory.GetConfig(cfg.shopID.ToString());

                //构建 sql 参数
                PayListItemResult page = pay;
                // The amount is written back as its absolute value in invariant culture, so
                // "-12.50" becomes "12.50". An amount that does not convert falls back to 0.
                page.money = Math.Abs(pay.money.ToDecimalIfNull(0)).ToString(CultureInfo.InvariantCulture);

                var erpcfg = dbcfg.GetErpType(db, cfg);
                // Without ERP configuration, a receipt that already exists under the shop-specific
                // number from OrderImportUtil is still reported as existing (""), not as a
                // failure.
                if (erpcfg == null)
                {
                    string orderNo = OrderImportUtil.getErpABillNumber(pay.payNo, cfg.shopID);
                    DataTable dt_orders = ExistsBill(db, orderNo, ABillType);
                    if (dt_orders != null && dt_orders.Rows.Count > 0)
                    {
                        //存在相同的单号(则返回空)
                        db.RollbackTransaction();
                        return "";
                    }
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, jobbatchId, pay, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2);
                    return "0";
                }

                //ATypeID
                if (string.IsNullOrEmpty(erpcfg.AtypeId))
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, jobbatchId, pay, "未配置收款科目信息", 2);
                    return "0";
                }

                var userCfg = dbcfg.GetErpBtypeByEcShopUserId(db, cfg.shopID, pay.userID);
                // GetOrderErpCfg runs before the customer check below, so it can receive a null
                // userCfg.
                erpcfg = ABillImportUtil.GetOrderErpCfg(db, erpcfg, userCfg, cfg, pay);
                // A customer without a mapped BtypeID cannot be imported.
                if (userCfg == null || string.IsNullOrEmpty(userCfg.BtypeID))
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, jobbatchId, pay, "客户[" + pay.userName + "]未设置客户对应关系", 2);
                    return "0";
                }

                //只允许正数
                int indexId = AddABillIndex(db, cfg, erpcfg, page);
                // A result of -1 means AddABillIndex found a draft with the same number, and it is
                // reported as already imported.
                if (indexId == -1)
                {
                    //存在相同的单号(则返回空)
                    db.RollbackTransaction();
                    return "";
                }
                // Any other result below 1 is a failed header insert, including an nRET that
                // parses to 0.
                if (indexId < 1)
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, jobbatchId, pay, "收款单导入失败", 2);
                    return "0";
                }
                //写入收款单明细
                string addDetailResult = AddPayDetail(db, cfg, erpcfg, indexId, page, pay.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(addDetailResult))
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, jobbatchId, pay, addDetailResult, 2);
                    return "0";
                }
                //写入收款单关联
                string addJsResult = AddJsDetail(db, cfg, erpcfg, pay, indexId);
                if (!string.IsNullOrEmpty(addJsResult))
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, jobbatchId, pay, addJsResult, 2);
                    return "0";
                }

                // This is the same BillNumberHelper number that AddABillIndex writes as the
                // header's billnumber and note1.
                var erpOrderNo = BillNumberHelper.GetErpABillNumber(pay.payNo);
                //写入关联关系
                var rel = new RaldalinABillDal().addRelation(db, cfg.shopID, pay, erpOrderNo);
                if (!rel)
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, jobbatchId, pay, "收款单导入失败", 2);
                    return "0";
                }

                // The success log is written through db before the commit, unlike the failure
                // logs, which are written after rollback without db.
                logDal.addLog(cfg.shopID, jobbatchId, pay, "导入收款单成功", 1, "", db);
                db.CommitTransaction();
                return "1";
            }
            catch (Exception e)
            {
                db.RollbackTransaction();
                // After logging, control falls through to the "0" return below.
                logDal.addLog(cfg.shopID, jobbatchId, pay, "导入收款单引发异常:" + e.Message, 3);
            }
            finally
            {
                db.DestroyTransaction();
            }
            return "0";
        }

        /// <summary>
        /// 增加收款单表头
        /// </summary>
        /// <returns>收款单ID</returns>
        public virtual int AddABillIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, PayListItemResult index, string erpOrderNo = "")
        {
            // A number passed by the caller is used as is; otherwise it is derived from payNo.
            string orderno = erpOrderNo;
            if (string.IsNullOrEmpty(erpOrderNo))
            {
                orderno = BillNumberHelper.GetErpABillNumber(index.payNo);
            }

            // The check runs before the insert, so importing the same payment again returns -1
            // instead of adding a second draft.
            DataTable dt_orders = ExistsBill(db, orderno, ABillType);
            if (dt_orders != null && dt_orders.Rows.Count > 0)
            {
                //存在相同的单号(则返回-1)
                return -1;
            }

            // The new header id comes back in the nRET output parameter, which is read as a string
            // and then parsed.
            string pk_name = "Ts_b_InsertBillIndexDraft";
            // The current period from sysdata, or "0" if it cannot be read.
            string period = GetPeriod(db);
            string Note = ABillImportUtil.GetCommentStr(index, 400);
            decimal money = index.money.ToDecimalIfNull(0);
            db.AddOutParam("nRET", DbType.String, 1000);
            db.AddInParam("nVchCode", 0);
            db.AddInParam("nTableTag", 3);
            db.AddInParam("billid", 0);
            db.AddInParam("billdate", index.createTime);
            db.AddInParam("billnumber", orderno);
            db.AddInParam("billtype", ABillType);
            db.AddInParam("a_id", 0);
            // The counterpart, employee and department come from erpcfg as adjusted by
            // GetOrderErpCfg in AddErpPay.
            db.AddInParam("c_id", erpcfg.BTypeId);
            db.AddInParam("e_id", erpcfg.ETypeId);
            db.AddInParam("sout_id", 0);
            db.AddInParam("sin_id", 0);
            db.AddInParam("auditman", 0);
            db.AddInParam("inputman", erpcfg.ETypeId); //不能为0 ,不知道怎么用
            // ysmoney and ssmoney both receive the full payment, which AddErpPay has already made
            // non-negative.
            db.AddInParam("ysmoney", money);
            db.AddInParam("ssmoney", money);
            db.AddInParam("quantity", 0);
            db.AddInParam("taxrate", 0);
            db.AddInParam("period", period);
            db.AddInParam("billstates", "2");
            db.AddInParam("order_id", 0);
            db.AddInParam("department_id", erpcfg.DTypeId);
            db.AddInParam("posid", 0);
            db.AddInParam("region_id", 0);
            db.AddInParam("auditdate", "1899-12-30 00:00:00");
            db.AddInParam("skdate", "1899-12-30 00:00:00");
            db.AddInParam("jsye", 0);
            db.AddInParam("jsflag", "B");
            db.AddInParam("note", Note);
            db.AddInParam("summary", "");
            db.AddInParam("invoice", 0);
            db.AddInParam("invoiceNO", "");
            db.AddInParam("invoiceTotal", 0);
            db.AddInParam("businesstype", 0);
            db.AddInParam("m_id", 0);
            // note1 repeats the bill number. ExistsBill matches on billnumber or Note1, so it
            // finds the bill through either column.
            db.AddInParam("note1", orderno);
            db.AddInParam("note2", "");
            db.AddInParam("note3", "");
            db.AddInParam("OldHisBill_ID", "0");
            //新增字段
            db.AddInParam("TranType", "0");
            db.AddInParam("GetProductType", "0");
            db.AddInParam("PayType", "0");
            db.AddInParam("PriceMode", 0);
            db.AddInParam("ArApTotal", 0);
            db.AddInParam("VIPCardID", 0);
            db.AddInParam("hyc_id", 0);
            db.AddInParam("hya_id", 0);
            db.AddInParam("hytotal", 0);
            db.AddReturnParam();
            db.ExecScalarByProc(pk_name);
            string rtn = db.GetOutParamValue<string>("nRET");
            // Clearing the shared parameter collection keeps these parameters out of the next
            // command run on db.
            db.ClearParam();
            // A missing or non-numeric nRET becomes 0, which AddErpPay treats as failure.
            return rtn.ToInt32IfNull(0);
        }

        /// <summary>
        /// 写入收款单明细
        /// </summary>
        /// <returns>成功返回空 失败返回原因</returns>
        public virtual string AddPayDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, PayListItemResult details, DateTime billDate)
        {
            // This repeats the AtypeId check from AddErpPay, so direct callers are guarded too.
            if (string.IsNullOrEmpty(erpcfg.AtypeId))
            {
                return "未配置收款科目信息";
            }

            // The detail is a single account line: product, quantity and price fields are zero,
            // and only a_id and total carry data.
            string pk_name = "Ts_b_InsertBillDetailDraft";
            decimal money = details.money.ToDecimalIfNull(0);

            db.AddOutParam("nRET", DbType.Int32, 10000);
            db.AddInParam("nTableTAG", 3);
            db.AddInParam("nID", 0);
            // bill_id ties this line to the header id returned by AddABillIndex.
            db.AddInParam("bill_id", indexId);

            db.AddInParam("a_id", erpcfg.AtypeId);  //科目编号
            db.AddInParam("p_id", 0);           //商品编号
            db.AddInParam("batchno", "");
            db.AddInParam("quantity", 0);      //数量
            db.AddInParam("costprice", 0);      //价格
            db.AddInParam("costtotal", 0);         //总金额
            db.AddInParam("price", 0);
            // total is the non-negative amount already stored in details.money.
            db.AddInParam("total", money);
            db.AddInParam("discount", 0);
            db.AddInParam("discountprice", 0);
            db.AddInParam("totalmoney", 0);
            db.AddInParam("taxprice", 0);         //税价
            db.AddInParam("taxtotal", 0);          //税额
            db.AddInParam("taxmoney", 0);
            db.AddInParam("retailprice", 0);         //零售价
            db.AddInParam("retailtotal", 0);

            db.AddInParam("makedate", "1899-12-30 00:00:00");    //生产日期
            db.AddInParam("validdate", "1899-12-30 00:00:00");    //有效期
            db.AddInParam("qualitystatus", "");
            db.AddInParam("price_id", 0);    //产品价格记录编号
            db.AddInParam("ss_id", 0);    //本次开单入库对应原入库编号
            db.AddInParam("sd_id", 0);
            db.AddInParam("order_id", 0);    //订单编号
            db.AddInParam("location_id", 0);    //原货位编号
            db.AddInParam("b_id", 2);    //明细标记
            db.AddInParam("commissionflag", 0);
            db.AddInParam("comment", "");
            db.AddInParam("unitid", 0);
            db.AddInParam("taxrate", 0);
            db.AddInParam("location_id2", 0);
            db.AddInParam("iotag", 0);
            db.AddInParam("invoiceno", "");
            db.AddInParam("invoice", 0);
            db.AddInParam("invoiceTotal", 0);

            /*********************************以下是V3新增*****************************************/
            db.AddInParam("OrgBillID", 0);
            db.AddInParam("ColorID", 0);
            db.AddInParam("SizeID", 0);
            db.AddInParam("Status", 0);
            db.AddInParam("aoid", 0);
            db.AddInParam("businessType", 0);
            db.AddInParam("jsPrice", 0);
            db.AddInParam("ComeQty", 0);
            db.AddInParam("RowTag", 0);
            db.AddInParam("history", "");
            db.AddInParam("pricetype", "");
            db.AddInParam("field1", "");
            db.AddInParam("field2", "");
            db.AddInParam("field3", "");
            db.AddInParam("field4", "");

            db.AddReturnParam();
            db.ExecScalarByProc(pk_name);
            int result = db.GetOutParamValue<int>("nRET");
            db.ClearParam();
            // A returned id below 1 means no line was inserted.
            if (result < 1)
            {
                return "收款单明细失败";
            }
            return "";
        }

        /// <summary>
        /// 插入关联表数据
        /// </summary>
        /// <returns></returns>
        public virtual string AddJsDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, PayListItemResult details, int orderIndexId)
        {
            string pkname = "ts_b_SaveBillCheck";
            // Each business number on the payment is linked in turn. The first missing bill or
            // failed link returns its message and stops, and the caller then rolls back any links
            // already written. An empty bizNo list links nothing and returns success.
            foreach (var item in details.bizNo)
            {
                // The shop-specific ERP number is searched for among posted bills of type "10".
                string bizNo = OrderImportUtil.getErpNumber(item, cfg.shopID);
                DataTable order = ExistsBillByCollection(db, bizNo, Billtype);
                if (order == null || order.Rows.Count < 1)
                {
                    return "当前业务单据号'" + item + "'不存在或未过账";
                }
                // Only the first matching row is used. Its billid, jsye, ysmoney and billtype are
                // passed to ts_b_SaveBillCheck.
                int orderid = order.Rows[0]["billid"].ToInt32IfNull(0);
                decimal jsye = order.Rows[0]["jsye"].ToDecimalIfNull(0);
                decimal ysTotal = order.Rows[0]["ysmoney"].ToDecimalIfNull(0);
                //清除以前的参数 添加参数
                int orderType = order.Rows[0]["billtype"].ToInt32IfNull(0);
                // nC_ID is the mapped customer, nBillID is the receipt header and nSaleID is the
                // business bill being settled.
                db.AddInParam("nC_ID", erpcfg.BTypeId);
                db.AddInParam("nBillID", orderIndexId);
                db.AddInParam("nSaleID", orderid);
                db.AddInParam("nBillType", orderType);
                db.AddInParam("dJS", jsye);
                db.AddInParam("dYe", ysTotal);
                db.AddOutParam("nRet", DbType.Int32, 1000);
                db.AddReturnParam();
                db.ExecScalarByProc(pkname);
                int result = db.GetOutParamValue<int>("nRet");
                db.ClearParam();
                // An nRet below 1 means the link was not saved.
                if (result < 1)
                {
                    return "收款单关联业务号为：" + item + "插入失败";
                }
            }


            return "";
        }

        /// <summary>
        /// 单据是否存在
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billType">
        ///   单据类型 1采购单 2采购退货单 3采购入库单 4采购退货出库单 5采购验收单 6采购退货验收单 
        ///   7零售单 8零售退货单 9批发退货单 10批发单 11配送单 12盘点单 13其他入库 14其他出库 15收款单 
        ///   16付款单 17报价单 18订货单 19批发出库 20零售出库 21批发退货入库 22零售退货入库 23采购验收入库 
        ///   24采购退货验收出库 25采购入库验收调整单 26采购退货验收调整单 27采购委托资金单 28采购申请单 
        ///   29采购申请验收单 30委托代销调配出库单 31委托代销调配入库单 32采购委托资金单-招赢 33盘点定位 
        ///   34申请采购付款 35批发退货方付款 36零批兼营退货方付款 37零售退货方付款 38申请采购退货收款 39批发退货方收款
        /// </param>
        public virtual DataTable ExistsBill(IDataBase db, string billCode, string billType)
        {
            // Trimming keeps surrounding spaces in a number from causing a missed match.
            billCode = billCode.Trim();
            db.AddInParam("billcode", billCode);
            db.AddInParam("BillType", billType);
            // Searches the draft index billdraftidx, where AddABillIndex inserts receipts. Every
            // row of the given type whose billnumber or Note1 equals the code is returned.
            string strSql = @"select billnumber,b.jsye,b.ysmoney,billid,billtype 
                               from billdraftidx b
                               where (billnumber=@billcode or Note1=@billcode) and BillType=@BillType";
            return db.GetDataTable(strSql);
        }

        /// <summary>
        /// Works like ExistsBill but searches BillIdx rows with billstates 0. AddJsDetail reports
        /// an empty result as a bill that does not exist or is not posted.
        /// </summary>
        public virtual DataTable ExistsBillByCollection(IDataBase db, string billCode, string billType)
        {
            billCode = billCode.Trim();
            db.AddInParam("billcode", billCode);
            db.AddInParam("BillType", billType);
            // Note is a substring match, so besides an exact billnumber match, any bill whose Note
            // contains the code also qualifies.
            string strSql = @"select billnumber,b.jsye,b.ysmoney,billid,billtype 
                               from BillIdx b
                               where b.billstates =0 and (billnumber=@billcode or Note like '%' + @billcode + '%') 
                                     and BillType=@BillType ";
            return db.GetDataTable(strSql);
        }

        /// <summary>
        /// 获取期间
        /// </summary>
        /// <returns></returns>
        public virtual string GetPeriod(IDataBase db)
        {
            // Returns "0" when sysdata has no period row or when the query throws. A throw is also
            // logged as an error, and AddABillIndex still inserts with period "0".
            try
            {
                string queryPeriod = "select top 1 SubValue from sysdata where SubName='period'";
                DataTable dtPeriod = db.GetDataTable(queryPeriod);
                if (dtPeriod == null || dtPeriod.Rows.Count == 0)
                {
                    return "0";
                }
                return dtPeriod.Rows[0]["SubValue"].ToString();
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "返回Period值";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Error);
                return "0";
            }
        }
    }
}
