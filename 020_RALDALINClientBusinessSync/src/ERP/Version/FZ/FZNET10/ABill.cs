/*
 * Imports payment records into the ERP database as money bills, using one database transaction per
 * payment. ImportPay hands each payment, with its payNo, to MutexHelper.GetPayMutexExec, which
 * runs addErpPay. It then sorts the string result into success ("1"), already existing ("") or
 * failure (anything else). addErpPay checks the shop's ERP config, receiving account and customer
 * mapping. GetaddOrderIndex then builds the header row and GetTvpMoneyBillATable the money row;
 * both share one vchcode and one erpcfg object. SaveAllBill takes these tables, then a relation
 * and a log entry are written and the transaction is committed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.RALDALIN;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET10
{
    /// <summary>
    /// 回款单
    /// </summary>
    public class ABill : IABill
    {
        /// <summary>
        /// Voucher type used in the existence check and the header row; the money row converts it
        /// to an int.
        /// </summary>
        public const string VchType = "4";

        public override ImportOrderResult ImportPay(RaldalinConfig cfg, int JobbatchId, List<PayListItemResult> pays)
        {
            ImportOrderResult importOrderResult = new ImportOrderResult();
            importOrderResult.successCount = 0;
            importOrderResult.failCount = 0;
            // A null or empty list returns all counters at zero without touching the database.
            if (pays == null || pays.Count == 0)
            {
                return importOrderResult;
            }
            for (int i = 0, Len = pays.Count; i < Len; i++)
            {
                MutexHelperPayAction orderAction = new MutexHelperPayAction(addErpPay);
                // The string returned here drives the tally below and the success flag given to
                // the callback.
                string res = MutexHelper.GetPayMutexExec(pays[i].payNo, orderAction, cfg, JobbatchId, pays[i]);
                switch (res)
                {
                    case "1":
                        importOrderResult.successCount++;
                        break;
                    case "":
                        importOrderResult.existCount++;
                        break;
                    // Every other value counts as a failure, including "0" and any error text from
                    // SaveAllBill.
                    default:
                        importOrderResult.failCount++;
                        break;
                }
                if (importABillDG != null)
                {
                    try
                    {
                        // Both a new import and an already existing bill count as processed.
                        // Exceptions from the callback are swallowed, so one payment cannot stop
                        // the loop.
                        bool isProcessSuccess = (res == "1" || res == "") ? true : false;
                        importABillDG(cfg, pays[i], isProcessSuccess);
                    }
                    catch { }
                }
            }
            return importOrderResult;
        }
        /// <summary>
        /// Passes an empty ErpOrderNo, so GetaddOrderIndex generates the bill number from payNo and
        /// the shop id.
        /// </summary>
        public virtual string addErpPay(RaldalinConfig cfg, int JobbatchId, PayListItemResult pay)
        {
            return addErpPay(cfg, JobbatchId, pay, "");
        }
        /// <summary>
        /// Callers treat any returned row as meaning the bill number already exists for this
        /// voucher type.
        /// </summary>
        public virtual DataTable ExistsBill(IDataBase db, string billCode, string billType)
        {
            db.AddInParam("billcode", billCode);
            db.AddInParam("BillType", billType);
            return db.GetDataTable("select number from Dlyndx where number=@billcode and VchType=@BillType");
        }
        /// <summary>
        /// Returns "1" when committed, "" when the bill already exists, "0" on a check failure or
        /// exception, and otherwise an error text. Every path except "1" rolls back. Failure logs
        /// are written after the rollback without this db handle.
        /// </summary>
        public virtual string addErpPay(RaldalinConfig cfg, int JobbatchId, PayListItemResult pay, string ErpOrderNo)
        {
            var payLogDal = new QCTABillLogDal();
            IDataBase db;
            int shopId = cfg.shopID;
            // db is obtained before the try block, so an exception from GetDB reaches the caller
            // instead of becoming "0".
            db = DataBaseHelper.GetDB(shopId.ToString());
            try
            {
                db.BeginTransaction();
                //获取配置

                shopId = cfg.shopID;
                RaldalinConfigErp erpcfg = SyncFactory.GetConfig(shopId.ToString()).GetErpType(db, cfg);

                // Without an ERP config the generated number is still checked. An existing bill
                // yields "", so ImportPay counts the payment as already imported rather than
                // failed.
                if (erpcfg == null)
                {
                    string errorerpCode = OrderImportUtil.getErpABillNumber(pay.payNo, cfg.shopID);
                    DataTable existsbilltable = ExistsBill(db, errorerpCode, VchType); //判断单号是否匹配
                    if (existsbilltable != null && existsbilltable.Rows.Count > 0)
                    {
                        db.RollbackTransaction();
                        return "";
                    }
                    else
                    {
                        db.RollbackTransaction();
                        payLogDal.addLog(cfg.shopID, JobbatchId, pay, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0");
                        return "0";
                    }
                }

                // Both the header and money rows take AtypeId, so a missing receiving account
                // stops the import before any row is built.
                if (string.IsNullOrEmpty(erpcfg.AtypeId))
                {
                    db.RollbackTransaction();
                    payLogDal.addLog(cfg.shopID, JobbatchId, pay, "未配置收款科目信息", 2, "0");
                    return "0";
                }

                // The customer is looked up by pay.userID. The config returned by GetOrderErpCfg
                // supplies the BTypeId, ETypeId and DTypeId written into both rows.
                BtypeInfo btypeInfo = CustomerMemberRouter.GetErpBtypeByEcShopUserId(db, cfg, pay.userID);
                erpcfg = ABillImportUtil.GetOrderErpCfg(db, erpcfg, btypeInfo, cfg, pay);
                if (btypeInfo == null || string.IsNullOrEmpty(btypeInfo.BtypeID))
                {
                    db.RollbackTransaction();
                    payLogDal.addLog(cfg.shopID, JobbatchId, pay, "客户[" + pay.userName + "]未设置客户对应关系", 2, "0");
                    return "0";
                }
                //新建收款单
                long vchcode = DateTime.Now.ToString("yyyyMMddHHmmssffff").ToLong();
                // vchcode is the current time as yyyyMMddHHmmssffff, an 18-digit number that fits
                // in a long, and it ties the header to the money row. A null header means the bill
                // number exists, so the result is "".
                DataTable aobj = GetaddOrderIndex(db, vchcode, cfg, erpcfg, pay, ErpOrderNo);
                if (aobj == null)
                {
                    db.RollbackTransaction();
                    return "";
                }
                // Only the header and money tables are filled in this file; the other three tables
                // come from OrderFZHelper as returned.
                DataTable TvpBillTable = OrderFZHelper.Instance.GetTvpBillDataTable(db);
                DataTable BillDetailTable = OrderFZHelper.Instance.GetTvpBillDataDetailTable();
                DataTable tvpMoneyBillA = GetTvpMoneyBillATable(vchcode, cfg, erpcfg, pay);
                DataTable tvpCarriageBill = OrderFZHelper.Instance.GetTvpCarriageBillTable();
                // Each table goes in as a structured parameter whose type name equals the
                // parameter name. The fixed Operator, TbName and CheckNegative values and a return
                // parameter complete the call.
                db.AddInParam("tvpBill", SqlDbType.Structured, "tvpBill", aobj);
                db.AddInParam("tvpBillData", SqlDbType.Structured, "tvpBillData", TvpBillTable);
                db.AddInParam("tvpBillDataDetail", SqlDbType.Structured, "tvpBillDataDetail", BillDetailTable);
                db.AddInParam("tvpMoneyBillA", SqlDbType.Structured, "tvpMoneyBillA", tvpMoneyBillA);
                db.AddInParam("tvpCarriageBill", SqlDbType.Structured, "tvpCarriageBill", tvpCarriageBill);
                db.AddInParam("Operator", "00000");
                db.AddInParam("TbName", "MoneyBill");
                db.AddInParam("CheckNegative", "1");
                db.AddReturnParam();
                DataTable dbTable = db.GetDataTableByProc("SaveAllBill");
                // Any returned row counts as an error: the first row's ErrorMessage is logged and
                // returned.
                if (dbTable != null && dbTable.Rows != null && dbTable.Rows.Count > 0)
                {
                    db.RollbackTransaction();
                    string message = dbTable.Rows[0]["ErrorMessage"].ToString();
                    payLogDal.addLog(cfg.shopID, JobbatchId, pay, message, 2, "0");
                    return message;
                }
                else
                {
                    int returnVal = db.GetReturnValue<int>();
                    // With no error rows, a negative return value still fails the import.
                    if (returnVal < 0)
                    {
                        db.RollbackTransaction();
                        payLogDal.addLog(cfg.shopID, JobbatchId, pay, "订单导入失败", 2, "0");
                        return "订单导入失败";
                    }

                    //增加关系
                    var payDal = new RaldalinABillDal();
                    // The relation and the success log both use db, so they are committed or
                    // rolled back together with the bill.
                    if (!payDal.addRelation(db, cfg.shopID, pay, ErpOrderNo))
                    {
                        db.RollbackTransaction();
                        payLogDal.addLog(cfg.shopID, JobbatchId, pay, "订单导入失败", 2, "0");
                        return "0";
                    }

                    payLogDal.addLog(cfg.shopID, JobbatchId, pay, "导入订单成功", 1, ErpOrderNo, db);
                    db.CommitTransaction();
                    return "1";
                }
            }
            catch (Exception ex)
            {
                // Any exception rolls back, is logged at level 3 and falls through to "0".
                db.RollbackTransaction();
                payLogDal.addLog(cfg.shopID, JobbatchId, pay, "导入订单引发异常:" + ex.Message, 3, "0");
            }
            return "0";
        }
        /// <summary>
        /// Builds the one-row header table, or returns null when the number already exists. The
        /// number is ErpOrderNo when one is given; otherwise it is generated from payNo and the
        /// shop id.
        /// </summary>
        public virtual DataTable GetaddOrderIndex(IDataBase db, long vchcode, RaldalinConfig cfg, RaldalinConfigErp erpcfg, PayListItemResult pay, string ErpOrderNo = "")
        {
            string erpCode = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                erpCode = OrderImportUtil.getErpABillNumber(pay.payNo, cfg.shopID);
            }
            OrderSqlResult resultTemp = new OrderSqlResult();
            resultTemp.IsSuccess = false;
            DataTable existsbilltable = ExistsBill(db, erpCode, VchType); //判断单号是否匹配
            if (existsbilltable != null && existsbilltable.Rows.Count > 0)
            {
                if (existsbilltable != null && existsbilltable.Rows.Count > 0)
                {
                    //如果订单存在
                    return null;
                }
            }
            // Every column set below must exist in the helper's table schema, or the DataRow
            // indexer throws.
            DataTable tvpTable = OrderFZHelper.Instance.GetTvpBill();
            DataRow dr = tvpTable.NewRow();
            dr["BillType"] = "0";
            dr["VchType"] = VchType;
            dr["VchCode"] = vchcode;
            dr["Draft"] = 1;
            dr["Redold"] = "F";
            dr["Date"] = pay.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd");
            dr["Number"] = erpCode;
            dr["BtypeId"] = erpcfg.BTypeId;
            // This overwrites STypeId on the shared erpcfg. GetTvpMoneyBillATable reads it later,
            // so this method must run first for both rows to carry the same BranchId.
            erpcfg.STypeId = "0000100001";
            dr["BranchId"] = erpcfg.STypeId;
            dr["BranchId2"] = "";
            dr["EtypeId"] = erpcfg.ETypeId;
            dr["KtypeId"] = "";
            dr["KtypeId2"] = "";
            dr["IfCheck"] = 0;
            dr["Checke"] = "";
            dr["Period"] = 0;
            dr["RedWord"] = "F";
            dr["Account"] = "";
            dr["InputNo"] = "00000";
            dr["Qty"] = "0";
            // pay.money goes in as is here, while the money row converts it with a zero fallback.
            dr["Total"] = pay.money;
            dr["InvoiceTag"] = 0;
            dr["InvoiceTotal"] = 0;
            dr["DtypeId"] = erpcfg.DTypeId;
            dr["VipCardID"] = 0;
            dr["VipDiscount"] = 0;
            dr["BarterType"] = 0;
            dr["InputNO1"] = "";
            dr["InputNO2"] = "";
            dr["InputNO3"] = "";
            dr["InputNO4"] = "";
            dr["InputNO5"] = "";
            dr["CheckAndAccept"] = 0;
            dr["IfTally"] = 0;
            dr["LimitTime"] = "";
            dr["DlyVchcode"] = 0;
            dr["ZdDiscount"] = 0;
            dr["ZdDiscountprice"] = 0;
            dr["Preferential"] = 0;
            dr["AcceptState"] = "";
            dr["AtypeId"] = erpcfg.AtypeId;
            dr["AtypeTotal"] = 0;
            dr["ExpandId"] = "";
            dr["BackMoney"] = 0;
            dr["IsExported"] = 0;
            dr["Flag"] = 0;
            dr["YSYFTotal"] = 0;
            dr["ForeignVchcode"] = 0;
            // AccountTime and checkdate are today at midnight; CreateDate keeps the full current
            // time.
            dr["AccountTime"] = DateTime.Now.ToString("yyyy-MM-dd 00:00:00");
            dr["SiteId"] = 0;
            dr["RetailBackFlag"] = 0;
            dr["CurrUnDoIntegral"] = 0;
            dr["LastUnDoIntegral"] = 0;
            dr["VerifyFlow"] = 0;
            dr["LJYSYFTotal"] = 0;
            dr["ForeVIPBalance"] = 0;
            dr["OrderList"] = "";
            // Summary comes from GetCommentStr with a limit of 255; Comment holds the raw payNo.
            dr["Summary"] = ABillImportUtil.GetCommentStr(pay, 255);
            dr["SkipFlag"] = 0;
            dr["Comment"] = pay.payNo;//备注
            dr["Xw_Vsf1"] = "";
            dr["Xw_Vsf2"] = "";
            dr["Xw_Vsf3"] = "";
            dr["Xw_Vsf4"] = "";
            dr["Xw_Vsf5"] = "";
            dr["Btypeid2"] = "";
            dr["BranchId3"] = "";
            dr["PHID"] = 4;
            dr["PrintNum"] = 0;
            dr["checkdate"] = DateTime.Now.ToString("yyyy-MM-dd 00:00:00");
            dr["TypeItem"] = 0;
            dr["SourceVchType"] = 0;
            dr["BillSource"] = "";
            dr["OgnVchCode"] = "0";
            dr["NtfList"] = "";
            dr["Transit"] = "";
            dr["Address"] = "";
            dr["LinkMan"] = "";
            dr["LinkTel"] = "";
            dr["CreateDate"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            dr["Ems"] = "";
            dr["EmsAddTel"] = "";
            tvpTable.Rows.Add(dr);
            return tvpTable;
        }

        /// <summary>
        /// Builds the one-row money table. Its vchcode and type ids match the header row, and its
        /// Total is pay.money, or 0 when null.
        /// </summary>
        public virtual DataTable GetTvpMoneyBillATable(long vchcode, RaldalinConfig cfg, RaldalinConfigErp erpcfg, PayListItemResult pay)
        {
            DataTable TvpMoneyBillATable = OrderFZHelper.Instance.GetTvpMoneyBillATable();
            DataRow dr = TvpMoneyBillATable.NewRow();
            dr["BillType"] = 0;
            dr["VchType"] = VchType.ToInt32IfNullOrEmpty(0);
            dr["VchCode"] = vchcode;
            dr["Draft"] = 1;
            dr["AtypeId"] = erpcfg.AtypeId;
            dr["BtypeId"] = erpcfg.BTypeId;
            dr["BranchId"] = erpcfg.STypeId;
            dr["EtypeId"] = erpcfg.ETypeId;
            dr["KtypeId"] = "";
            dr["Total"] = pay.money.ToDecimalIfNull(0);
            dr["Date"] = pay.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd");
            dr["Period"] = 0;
            //1：手工录入
            dr["UsedType"] = "1";
            dr["Comment"] = ABillImportUtil.GetDetailCommentStr(pay, 255);
            dr["WLDZGroup"] = 0;
            dr["DlyOrder"] = 0;//（订单时是否录过金额）
            dr["Dtypeid"] = erpcfg.DTypeId;
            dr["InvoiceTag"] = 0;
            dr["InvoiceTotal"] = 0.00M; //发票金额
            dr["RedOld"] = "F";
            dr["RedWord"] = "F";
            dr["VipCardID"] = 0;  //vip卡ID
            dr["xtypeid"] = "";  //收款类型
            dr["PayTypeId"] = 0;
            TvpMoneyBillATable.Rows.Add(dr);
            return TvpMoneyBillATable;
        }
        /// <summary>
        /// Cuts a comment to at most length bytes in Encoding.Default and returns "" for null. If
        /// the comment is too long, it decodes the first length bytes and then drops one more
        /// character. For example, "abcdef" with length 4 in a single-byte encoding gives "abcd"
        /// and then "abc".
        /// </summary>
        public virtual string SubOrderCommentLength(string comment, int length)
        {
            if (comment == null)
            {
                return "";
            }
            string val = System.Text.Encoding.Default.GetByteCount(comment) > length ? System.Text.Encoding.Default.GetString(System.Text.Encoding.Default.GetBytes(comment), 0, length) : comment;
            if (System.Text.Encoding.Default.GetByteCount(comment) > length)
            {
                val = val.Substring(0, val.Length - 1);
            }
            return val;
        }
    }
}
