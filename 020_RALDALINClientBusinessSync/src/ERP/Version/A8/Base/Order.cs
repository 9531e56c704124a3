/*
 * Imports e-shop sale orders and returned orders into the ERP bill tables, and serves the later
 * sync, cancel, stop, red-reversal and audit steps on those bills. A sale order runs ImportOrder,
 * then AddErpOrder in its own transaction under a per-order mutex. Inside it, addOrderIndex writes
 * the BillIndex header, AddOrderIndexCustom adds custom header fields, addOrderDetail and
 * addOrderDetailDlyFee add SaleBill rows, and the relation and log rows follow. Returned orders
 * follow ImportReturnedOrder, addErpReturnedOrder, addReturnedOrderIndex and
 * addReturnedOrderDetail in the same pattern. All database work for a shop goes through the
 * IDataBase from DataBaseHelper.GetDB, with named parameters added by AddInParam before each
 * statement or procedure runs.
 */
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.Base
{
    /// <summary>
    /// Implements IOrder for this ERP layout. Most members are virtual, so a derived type can
    /// replace single steps such as the detail SQL, the quantity hook or the header insert while
    /// keeping AddErpOrder's transaction flow.
    /// </summary>
    public class Order : IOrder
    {
        /// <summary>
        /// BillType codes written to and looked up in BillIndex. billtype ("11") marks the sale
        /// bills this class inserts and is also passed as an integer to Gp_InsertMultAtype.
        /// returnedBilltype ("45") is the value given to QtyCalc after a returned order is
        /// committed. The literals "11" and "45" also appear inline in several queries.
        /// </summary>
        public const string billtype = "11";
        public const string returnedBilltype = "45";
        public const string GiveBillType = "139";

        /// <summary>
        /// Reads the current accounting period from sysdata and returns it as text. It returns "0"
        /// when no row exists and also when the query throws; in the second case the exception
        /// message is logged and not rethrown, so callers always get a string.
        /// </summary>
        public virtual string GetPeriod(IDataBase db)
        {
            string str3;
            try
            {
                string sql = "select top 1 SubValue from sysdata where SubName='period'";
                DataTable itemsDataTable = db.GetDataTable(sql);
                if ((itemsDataTable == null) || (itemsDataTable.Rows.Count == 0))
                {
                    return "0";
                }
                str3 = itemsDataTable.Rows[0]["SubValue"].ToString();
            }
            catch (Exception exception)
            {
                ILog logger = LogHelper.GetLogger();
                logger.Caption = "返回Period值";
                logger.Content.AppendNewLine(exception.Message, new object[0]);
                logger.WriteLog(LogType.Error);
                return "0";
            }
            return str3;
        }

        /// <summary>
        /// Returns the CargoID of the first CargoType row for the given store id, or "1" when there
        /// is none. AddErpOrder stores the result in erpcfg.CargoID before any detail row is
        /// written, so every SaleBill row of the order gets the same cargo id.
        /// </summary>
        public virtual string GetCurrentCargoID(IDataBase db, string ktypeid)
        {
            db.AddInParam("ktypeid", ktypeid);
            DataTable itemsDataTable = db.GetDataTable("select top 1 CargoID from CargoType where KtypeID=@ktypeid");
            if ((itemsDataTable == null) || (itemsDataTable.Rows.Count == 0))
            {
                return "1";
            }
            return itemsDataTable.Rows[0]["CargoID"].ToString();
        }

        /// <summary>
        /// Looks up the product's base unit by joining PType_Units_Ext to ptype on baseUnitId. The
        /// (DataTable) overload then reads UnitsId from the first row, or returns "0" when the
        /// product has no such unit row.
        /// </summary>
        public virtual string GetCurrentPtypeUnitID(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);
            DataTable dt = db.GetDataTable("select  p1.UnitsId,p1.Rate,p2.baseUnitId from PType_Units_Ext p1, ptype p2 where  p1.ptypeid=p2.typeid and p1.ptypeid=@ptypeid and p2.baseUnitId=p1.UnitsId");
            return this.GetCurrentPtypeUnitID(dt);
        }

        public virtual string GetCurrentPtypeUnitID(DataTable dt)
        {
            if ((dt == null) || (dt.Rows.Count == 0))
            {
                return "0";
            }
            return dt.Rows[0]["UnitsId"].ToString();
        }

        /// <summary>
        /// Returns every unit row of the product that is in use (IsUse=1), with its Rate and
        /// display name, or null when there is none. Both detail writers read only Rows[0] of this
        /// table to pick the multi-unit id and rate, so the row the database returns first decides
        /// the unit used.
        /// </summary>
        public virtual DataTable GetCurrentPtypeMUnitID(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);
            DataTable itemsDataTable = db.GetDataTable(@"select  p1.UnitsId,p1.Rate,Pu.fullname as unit,p1.IsDefaultUnit,p1.IsUse
                        from PType_Units_Ext p1
                        left JOIN  PType_Units pu on p1.UnitsId=pu.UnitsId
                        where  p1.UnitsId=pu.UnitsId and IsUse=1 and p1.ptypeid=@ptypeid");
            if ((itemsDataTable == null) || (itemsDataTable.Rows.Count == 0))
            {
                return null;
            }
            return itemsDataTable;
        }

        /// <summary>
        /// Duplicate check by code. A bill matches when the trimmed code equals its BillCode,
        /// explain or UF5 and its BillType matches. addOrderIndex writes the bill code into explain
        /// as well, so a code matches through either column. A non-empty result means the bill
        /// already exists.
        /// </summary>
        public virtual DataTable ExistsBill(IDataBase db, string billCode, string _billType)
        {
            db.AddInParam("billcode", billCode.Trim());
            db.AddInParam("BillType", _billType);
            return db.GetDataTable("select billcode,BillNumberId,etypeId from BillIndex where (BillCode=@billcode or explain=@billcode or UF5=@billcode) and BillType=@BillType");
        }

        /// <summary>
        /// Same lookup keyed by BillNumberId instead of code. toPass uses it when it already has
        /// the bill id, and reads BillNumberId and etypeId from the first row.
        /// </summary>
        public virtual DataTable ExistsBill(IDataBase db, int billId, string _billType)
        {
            db.AddInParam("billId", billId);
            db.AddInParam("BillType", _billType);
            return db.GetDataTable("select billcode,BillNumberId,etypeId from BillIndex where BillNumberId=@billId and BillType=@BillType");
        }

        /// <summary>
        /// Reads AtypeId from the first BillAtype row for this bill type and the given STypeId. It
        /// returns an empty string when no row matches, and that empty value is then inserted as
        /// atypeid1 on the bill header.
        /// </summary>
        public virtual string GetAtypeid(IDataBase db, string _stypeid, string billtype)
        {
            db.AddInParam("_stypeid", _stypeid);
            db.AddInParam("billtype", billtype);
            DataTable itemsDataTable = db.GetDataTable("select top 1 * from BillAtype where BillTypeId=@billtype and StypeId=@_stypeid ");
            if ((itemsDataTable == null) || (itemsDataTable.Rows.Count == 0))
            {
                return "";
            }
            return itemsDataTable.Rows[0]["AtypeId"].ToString();
        }

        /// <summary>
        /// Computes a due-day count for a trading partner from its btype row, relative to the given
        /// date or to today at midnight. 9999 is both the cap and the fallback: it is returned when
        /// the row is missing, when the query or a date build throws, and when the computed count
        /// falls outside 1..9999.
        /// </summary>
        public virtual int GetAlertday(IDataBase db, string btypeid, string date = "")
        {
            int num = 0x270f;
            int num2 = 0x270f;
            try
            {
                int num3;
                db.AddInParam("btypeid", btypeid);
                string sql = @"select top 1 case LEFT(parid,5) when '00002' then 1 else 0 end as isSupplier,
                                    chkskmonthday,ckarlimittime,skmonthday,ARLimitTime,skcyjartime,skmonth,skday,skdzdayflag,dzdays,
                                    chkfkmonthday,ckpaymentltime,fkmonthday,PaymentLTime,fkcyjaptime,fkmonth,fkday,fkdzdayflag,fkdzdays
                                from btype where typeId=@btypeid";
                DataTable dt = db.GetDataTable(sql);
                if (((dt == null) || (dt.Rows == null)) || (dt.Rows.Count == 0))
                {
                    return num;
                }
                // The isSupplier flag from the query picks one of two column sets. Flagged rows
                // read the fk* payment columns and all other rows read the sk* receipt columns.
                // Both sets map onto the same nine locals, so the rules below apply to either
                // side.
                DataRow row = dt.Rows[0];
                int num4 = 0;
                int num5 = 0;
                int num6 = 0;
                int num7 = 0;
                int num8 = 0;
                int num9 = 0;
                int num10 = 0;
                int num11 = 0;
                int num12 = 0;
                if (row["isSupplier"].ToInt32IfNull(0) == 0)
                {
                    num4 = row["chkskmonthday"].ToInt32IfNull(0);
                    num5 = row["skmonthday"].ToInt32IfNull(0);
                    num6 = row["ckarlimittime"].ToInt32IfNull(0);
                    num7 = Convert.ToInt32(row["ARLimitTime"].ToDecimalIfNull(new decimal()));
                    num8 = row["skcyjartime"].ToInt32IfNull(0);
                    num9 = row["skmonth"].ToInt32IfNull(0);
                    num10 = row["skday"].ToInt32IfNull(0);
                    num11 = row["skdzdayflag"].ToInt32IfNull(0);
                    num12 = row["dzdays"].ToInt32IfNull(0);
                }
                else
                {
                    num4 = row["chkfkmonthday"].ToInt32IfNull(0);
                    num5 = row["fkmonthday"].ToInt32IfNull(0);
                    num6 = row["ckpaymentltime"].ToInt32IfNull(0);
                    num7 = Convert.ToInt32(row["PaymentLTime"].ToDecimalIfNull(new decimal()));
                    num8 = row["fkcyjaptime"].ToInt32IfNull(0);
                    num9 = row["fkmonth"].ToInt32IfNull(0);
                    num10 = row["fkday"].ToInt32IfNull(0);
                    num11 = row["fkdzdayflag"].ToInt32IfNull(0);
                    num12 = row["fkdzdays"].ToInt32IfNull(0);
                }
                // An unparseable date string falls back to the default DateTime rather than today.
                // The next line then drops the time part, so day differences below count whole
                // days.
                DateTime time = !date.IsNullOrEmpty() ? date.ToDateTimeIfNull(new DateTime()) : DateTime.Now;
                time = new DateTime(time.Year, time.Month, time.Day);
                // Credit-limit rule: the limit in days becomes the result. When the statement-day
                // flag is set, the days up to the next statement day are added. Example: a 30-day
                // limit on the 15th with statement day 20 gives 30 + 5 = 35. A statement day of 10
                // moves to the next month's 10th instead, adding the days from the 15th.
                if ((num6 == 1) && (num7 > 0))
                {
                    num2 = num7;
                    num3 = 0;
                    if (num11 == 1)
                    {
                        DateTime time2 = new DateTime(time.Year, time.Month, num12);
                        if (time > time2)
                        {
                            time2 = time2.AddMonths(1);
                        }
                        num3 = (time2 - time).Days;
                    }
                    num2 += num3;
                }
                // Month-offset rule, which replaces any result from the credit-limit rule. The due
                // date is day skday of the month skmonth months ahead. Example: skmonth 1 and
                // skday 5, counted from the 15th of a 30-day month, give 20 days. If the flag is
                // set, the days of that target month are added, so a 31-day target month gives 51.
                // A zero or negative gap falls back to 9999.
                if (num8 > 0)
                {
                    DateTime time3 = time.AddMonths(num9);
                    DateTime time4 = new DateTime(time3.Year, time3.Month, num10);
                    int num15 = (time4 - time).Days;
                    num2 = num15 > 0 ? num15 : num;
                    if (num11 == 1)
                    {
                        num2 += DateTime.DaysInMonth(time4.Year, time4.Month);
                    }
                }
                // Fixed monthly day rule, checked last so it overrides both earlier rules.
                // Example: day 10, counted from the 15th of a 31-day month, rolls to the next
                // month's 10th and gives 26 days.
                if ((num4 == 1) && (num5 > 0))
                {
                    DateTime time5 = new DateTime(time.Year, time.Month, num5);
                    if (time > time5)
                    {
                        time5 = time5.AddMonths(1);
                    }
                    num2 = (time5 - time).Days;
                }
                if ((num2 <= num) && (num2 > 0))
                {
                    return num2;
                }
                return num;
            }
            catch (Exception exception)
            {
                ILog logger = LogHelper.GetLogger();
                logger.Caption = "获取收款期限失败";
                logger.Content.AppendNewLine(exception.Message, new object[0]);
                logger.WriteLog(LogType.Error);
                return num;
            }
        }

        /// <summary>
        /// Imports each order in turn and counts the outcomes. AddErpOrder returns "1" for an
        /// imported order, "" for an order whose bill code already exists, and anything else for a
        /// failure. Exists and success both count as success for callEvent, so an already-imported
        /// order is reported back as synced.
        /// </summary>
        public override ImportOrderResult ImportOrder(RaldalinConfig cfg, int JobbatchId, List<OrderIndexResult> orders)
        {
            ImportOrderResult result = new ImportOrderResult {
                successCount = 0,
                failCount = 0
            };
            if ((orders != null) && (orders.Count != 0))
            {
                int num = 0;
                int count = orders.Count;
                while (num < count)
                {
                    // Each order runs through MutexHelper keyed by its orderID. A clone of the
                    // config is passed in, so changes that one order's import makes to its config
                    // do not reach the next order or the event call that follows.
                    MutexHelperAction action = new MutexHelperAction(this.AddErpOrder);
                    RaldalinConfig cfg2 = (RaldalinConfig) cfg.Clone();
                    string str = MutexHelper.GetMutexExec(orders[num].orderID, action, cfg2, JobbatchId, orders[num]);
                    switch (str)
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
                    bool isSuccess = ("1" == str) || ("" == str);
                    this.callEvent(cfg2, orders[num], isSuccess);
                    num++;
                }
            }
            return result;
        }

        /// <summary>
        /// Imports one order with a bill code generated from the order id. The overload with
        /// ErpOrderNo lets callers such as ImportWaveOrder supply their own code.
        /// </summary>
        public virtual string AddErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order)
        {
            return this.AddErpOrder(cfg, JobbatchId, order, "");
        }

        /// <summary>
        /// Writes one e-shop order as a draft ERP sale bill inside a single transaction. Each
        /// failing step rolls back, logs with status 2 (or 3 for an exception) and returns "0".
        /// Success writes the log inside the transaction by passing IDB, then commits and returns
        /// "1". The finally block always calls DestroyTransaction, on every return path.
        /// </summary>
        public virtual string AddErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order, string ErpOrderNo)
        {
            IDataBase IDB = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RALDALINOrderLogDal dal = new RALDALINOrderLogDal();
            try
            {
                IDB.BeginTransaction();
                RaldalinConfigErp erpcfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(IDB, cfg);
                if (erpcfg == null)
                {
                    IDB.RollbackTransaction();
                    dal.addLog(cfg.shopID, JobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0", null);
                    return "0";
                }
                // The customer mapped from the e-shop user id is handed to
                // OrderImportUtil.GetOrderErpCfg, which may replace erpcfg. CargoID is taken from
                // the store id of that final config, so this order must hold.
                BtypeInfo btype = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(IDB, cfg.shopID, order.userID);
                erpcfg = OrderImportUtil.GetOrderErpCfg(IDB, erpcfg, btype, cfg, order);
                erpcfg.CargoID = this.GetCurrentCargoID(IDB, erpcfg.KTypeId);
                // The order's creation time is rewritten to midnight in a fixed text format before
                // the header insert. The same string is parsed again for the detail rows'
                // OutFactoryDate, so header and detail dates agree.
                order.createTime = order.createTime.ToDateTimeIfNull(new DateTime()).ToString("yyyy-MM-dd 00:00:00.000");
                int indexId = this.addOrderIndex(IDB, cfg, erpcfg, order, ErpOrderNo);
                // -1 means the bill code already exists, and 0 means the insert returned no
                // identity. An existing bill returns "" with the transaction neither committed nor
                // rolled back here; only DestroyTransaction in finally runs. A missing identity
                // falls to the indexId < 1 branch below.
                if (indexId == -1)
                {
                    return "";
                }
                if (indexId < 1)
                {
                    IDB.RollbackTransaction();
                    dal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", 2, "0", null);
                    return "0";
                }
                // The custom header insert runs before the detail rows. A failure there rolls back
                // the already-inserted BillIndex row as well.
                if (!this.AddOrderIndexCustom(IDB, cfg, indexId, order))
                {
                    IDB.RollbackTransaction();
                    dal.addLog(cfg.shopID, JobbatchId, order, "导入自定义表头失败", 2, "0", null);
                    return "0";
                }
                string str = this.addOrderDetail(IDB, cfg, erpcfg, indexId, order.orderItems, order.createTime.ToDateTimeIfNull(new DateTime()));
                if (!string.IsNullOrEmpty(str))
                {
                    IDB.RollbackTransaction();
                    dal.addLog(cfg.shopID, JobbatchId, order, str, 2, "0", null);
                    return "0";
                }
                str = this.addOrderDetailDlyFee(IDB, cfg, erpcfg, indexId, order, order.createTime.ToDateTimeIfNull(new DateTime()));
                if (!string.IsNullOrEmpty(str))
                {
                    IDB.RollbackTransaction();
                    dal.addLog(cfg.shopID, JobbatchId, order, str, 2, "0", null);
                    return "0";
                }
                // QtyCalc is called with "+" and type "11" after all rows are written and before
                // the relation row is added. delErpOrder calls it with "-" before deleting, so an
                // override that adjusts quantities gets both directions.
                this.QtyCalc(IDB, indexId, "+", "11");
                if (!new RaldalinOrderDal().addRelation(IDB, cfg, order, ErpOrderNo))
                {
                    IDB.RollbackTransaction();
                    dal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", 2, "0", null);
                    return "0";
                }
                dal.addLog(cfg.shopID, JobbatchId, order, "导入订单成功", 1, ErpOrderNo, IDB);
                IDB.CommitTransaction();
                return "1";
            }
            catch (Exception exception)
            {
                IDB.RollbackTransaction();
                dal.addLog(cfg.shopID, JobbatchId, order, "导入订单引发异常:" + exception.Message, 3, "0", null);
                return "0";
            }
            finally
            {
                IDB.DestroyTransaction();
            }
        }

        /// <summary>
        /// Inserts the BillIndex header and returns its new identity, -1 when the bill code already
        /// exists, or 0 when the insert returns nothing convertible. The bill code is the given
        /// ErpOrderNo or, when that is empty, one generated from the order id and shop id.
        /// </summary>
        public virtual int addOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, string ErpOrderNo = "")
        {
            string str = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                str = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);
            }
            DataTable dt = this.ExistsBill(db, str, "11");
            if ((dt != null) && (dt.Rows.Count != 0))
            {
                return -1;
            }
            string sql = @"
                        INSERT  INTO [BillIndex] ( [btypeid], [etypeid], [ktypeid], [BillDate], [Billcode], [billtype], [totalmoney],
                                                   [totalinmoney], [totalqty], [period], [Checke], [RedWord], [comment], [explain], [Tax],
                                                   [OrderId], [waybillcode], [TEL], [DtypeId], STypeID, ifcheck, ptypeid, ktypeid2, vipCZMoney,
                                                   ktypeid3, checkTime, IfAudit, Assessor, Audit_explain, OtherInOutType, alertday, atypeid,
                                                   draft, CID, DealBTypeID, Ntotalmoney, ATypeID1, Rate,preferencemoney,NPreferenceMoney,ntotalinmoney )
                        VALUES  ( @btypeid, @etypeid, @ktypeid, @BillDate, @Billcode, @billtype, @totalmoney, @totalinmoney, @totalqty, @period,
                                  @Checke, @RedWord, @Comment, @explain, @Tax, @OrderId, @WayBillCode, @TEL, @DtypeId, @STypeID, @ifcheck,
                                  @ptypeid, @ktypeid2, @vipCZMoney, @ktypeid3, @checkTime, @IfAudit, @Assessor, @Audit_explain, @OtherInOutType,
                                  9999, @atypeid, @draft, @CID, @DealBTypeID, @Ntotalmoney, @atypeid1, 1,@preferencemoney,@NPreferenceMoney,@ntotalinmoney )";
            // Appending "select @@IDENTITY" makes the same batch return the new BillNumberId,
            // which ExecSQLReturnObj hands back as the scalar converted to an int.
            sql = sql + "select @@IDENTITY;";
            string period = this.GetPeriod(db);
            string str5 = OrderImportUtil.GetCommentStr(index, cfg, 0xff);
            string atypeid = this.GetAtypeid(db, erpcfg.STypeId, "11");
            string str4 = erpcfg.CargoID;
            db.AddInParam("totalinmoney", 0);
            db.AddInParam("ntotalinmoney", 0);
            // A receipt account is set on the header only when payStatus is "1". Any other status
            // leaves atypeid empty, while atypeid1 still gets the BillAtype lookup.
            db.AddInParam("atypeid", index.payStatus == "1" ? erpcfg.AtypeId : "");
            db.AddInParam("BillCode", str);
            db.AddInParam("BillDate", index.createTime);
            db.AddInParam("BillType", "11");
            // The bill code is also written into explain and Audit_explain. ExistsBill matches on
            // explain too, so the duplicate check still finds the bill if its code is later
            // changed.
            db.AddInParam("Explain", str);
            db.AddInParam("Comment", str5);
            db.AddInParam("BtypeId", erpcfg.BTypeId2);
            db.AddInParam("EtypeId", erpcfg.ETypeId);
            db.AddInParam("Ktypeid", erpcfg.KTypeId);
            db.AddInParam("STypeID", erpcfg.STypeId);
            db.AddInParam("Checke", erpcfg.ETypeId);
            db.AddInParam("Period", period);
            db.AddInParam("RedWord", "0");
            db.AddInParam("DtypeId", erpcfg.DTypeId);
            // New sale bills are written as drafts (draft true) and unchecked (ifcheck "f").
            // toPass audits them later, and delErpOrder deletes only bills that are still drafts.
            db.AddInParam("draft", true);
            db.AddInParam("TEL", index.dlyCorpName);
            db.AddInParam("PackWay", "");
            db.AddInParam("Tax", "0");
            db.AddInParam("OrderId", 0);
            db.AddInParam("waybillcode", index.waybill);
            db.AddInParam("totalmoney", index.itemsFee);
            // Preference money is the promotion fee plus the coupon face value, each read as 0
            // when it does not convert. Example: pmtFee 5 and couponFaceValue 10 give 15, written
            // to both preferencemoney and NPreferenceMoney.
            db.AddInParam("preferencemoney", index.pmtFee.ToDecimal(new decimal()) + index.couponFaceValue.ToDecimal(new decimal()));
            db.AddInParam("NPreferenceMoney", index.pmtFee.ToDecimal(new decimal()) + index.couponFaceValue.ToDecimal(new decimal()));
            db.AddInParam("totalqty", index.itemsQty);
            db.AddInParam("ifcheck", "f");
            db.AddInParam("ptypeid", "");
            db.AddInParam("ktypeid2", "");
            db.AddInParam("ktypeid3", "");
            db.AddInParam("vipCZMoney", 0);
            db.AddInParam("checkTime", DateTime.Now);
            db.AddInParam("IfAudit", "");
            db.AddInParam("Assessor", "");
            db.AddInParam("Audit_explain", str);
            db.AddInParam("OtherInOutType", "-1");
            db.AddInParam("CID", 1);
            db.AddInParam("DealBTypeID", erpcfg.BTypeId);
            db.AddInParam("atypeid1", atypeid);
            db.AddInParam("Ntotalmoney", index.itemsFee);
            return db.ExecSQLReturnObj(sql).ToInt32IfNull(0);
        }

        /// <summary>
        /// The one SaleBill insert statement shared by addOrderDetail and addOrderDetailDlyFee.
        /// Each caller must add every parameter named in it before ExecSQL; overriding this
        /// property changes the columns for both callers at once.
        /// </summary>
        public virtual string detailSql
        {
            get
            {
                return "INSERT  INTO SaleBill ( billNumberID, ptypeid, qty, SalePrice, Discount, DiscountPrice, costprice, total, TaxPrice,\r\n                                                                TaxTotal, Comment, OrderID, IsUnit2, InputCostPrice, GoodsOrder, BackQty, GoodsCostPrice,\r\n                                                                GoodsCostTotal, SaleTotal, Tax, KTypeID, Stypeid, ShareFee, OutFactoryDate, NSalePrice,\r\n                                                                NSaleTotal, NDiscountPrice, NTotal, NTaxPrice, NTaxTotal, MQty, MSalePrice, MDiscountPrice,\r\n                                                                MTaxPrice, CurMSalePrice, CurMDiscountPrice, CurMTaxPrice, ItemID, IsCombined, UnitID, MUnitID,\r\n                                                                CargoID, TaxMoney, NTaxMoney, MUnitRate,IsGift)\r\n                                        VALUES  ( @billNumberID, @ptypeid, @qty, @SalePrice, @Discount, @DiscountPrice, @costprice, @total, @TaxPrice, @TaxTotal,\r\n                                                  @Comment, @OrderID, @IsUnit2, @InputCostPrice, @GoodsOrder, @BackQty, @GoodsCostPrice, @GoodsCostTotal,\r\n                                                  @SaleTotal, @Tax, @KTypeID, @Stypeid, @ShareFee, @OutFactoryDate, @NSalePrice, @NSaleTotal, @NDiscountPrice,\r\n                                                  @NTotal, @NTaxPrice, @NTaxTotal, @MQty, @MSalePrice, @MDiscountPrice, @MTaxPrice, @CurMSalePrice,\r\n                                                  @CurMDiscountPrice, @CurMTaxPrice, @ItemID, @IsCombined, @UnitID, @MUnitID, @CargoID, @TaxMoney, @NTaxMoney,\r\n                                                  @MUnitRate,@IsGift)";
            }
        }

        /// <summary>
        /// Adds one SaleBill row per order item and returns "" when all succeed. Otherwise it
        /// returns the first error text, naming the item whose product mapping is missing or whose
        /// insert failed, and stops there. Rows already inserted stay in the transaction;
        /// AddErpOrder rolls them back when the returned text is not empty.
        /// </summary>
        public virtual string addOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<OrderDetailResult> details, DateTime BillDate)
        {
            int num = 0;
            int count = details.Count;
            while (num < count)
            {
                string sql = this.detailSql;
                string str2 = SyncFactory.GetProduct(cfg.shopID.ToString()).GetPtypeTypeIDBySkuID(db, cfg.shopID, details[num].skuId, details[num].skuOwnerID);
                // The SKU mapping lookup signals no mapping with null, empty, "-1" or "-2". Each
                // of these stops the import before any parameter of this row is added.
                if (string.IsNullOrEmpty(str2) || (((str2 == "-1") || (str2 == "-2")) || (str2 == "")))
                {
                    return ("商品：【" + details[num].skuName + "】未设置商品对应关系");
                }
                string str3 = this.GetCurrentPtypeUnitID(db, str2);
                DataTable dt = this.GetCurrentPtypeMUnitID(db, str2);
                string str4 = "0";
                string str5 = "1";
                decimal num3 = 1.0M;
                decimal? nullable2;
                // Without an active multi-unit row, the base unit stands in: MUnitID is the base
                // unit id, MQty is the raw quantity and the rate is 1. Otherwise MQty is the
                // quantity divided by the unit rate, kept as text with two decimals. Example: qty
                // "24" with rate 12 gives "2.00".
                if ((dt == null) || (dt.Rows.Count == 0))
                {
                    str4 = str3;
                    str5 = details[num].qty;
                    num3 = 1.0M;
                }
                else
                {
                    num3 = decimal.Parse(dt.Rows[0]["rate"].ToString());
                    str4 = dt.Rows[0]["unitsid"].ToString();
                    decimal? nullable = details[num].qty.ToDecimal();
                    decimal num4 = num3;
                    if (nullable.HasValue)
                    {
                        nullable2 = nullable.GetValueOrDefault() / num4;
                    }
                    else
                    {
                        nullable2 = null;
                    }
                    str5 = nullable2.ToString("0.00", "");
                }
                db.AddInParam("MUnitID", str4);
                db.AddInParam("MQty", str5);
                db.AddInParam("MUnitRate", num3);
                db.AddInParam("billNumberID", indexId);
                db.AddInParam("ptypeid", str2);
                db.AddInParam("qty", details[num].qty);
                db.AddInParam("discount", 1);
                db.AddInParam("costprice", 0);
                db.AddInParam("goodsno", 0);
                decimal num5 = 0M;
                decimal num6 = 0M;
                string str6 = "0";
                num5 = details[num].price.ToDecimal(new decimal());
                num6 = details[num].total.ToDecimal(new decimal());
                db.AddInParam("TaxMoney", 0);
                db.AddInParam("NTaxMoney", 0);
                db.AddInParam("total", details[num].total);
                db.AddInParam("DiscountPrice", details[num].price);
                db.AddInParam("SalePrice", details[num].price);
                db.AddInParam("NSalePrice", details[num].price);
                db.AddInParam("NSaleTotal", details[num].total);
                db.AddInParam("NDiscountPrice", details[num].price);
                db.AddInParam("NTotal", details[num].total);
                db.AddInParam("NTaxPrice", num5);
                db.AddInParam("NTaxTotal", num6);
                // Prices in the multi unit are the unit price times the rate. Example: price 5
                // with rate 12 gives 60 for MSalePrice, MDiscountPrice and MTaxPrice. The Cur*
                // prices repeat the same product using the nullable conversion, so a price that
                // does not convert gives null there but 0 in the M* prices.
                db.AddInParam("MSalePrice", num5 * num3);
                db.AddInParam("MDiscountPrice", num5 * num3);
                db.AddInParam("MTaxPrice", num5 * num3);
                IDataBase local1 = db;
                string name = "CurMSalePrice";
                nullable2 = details[num].price.ToDecimal();
                decimal num7 = num3;
                nullable2 = (nullable2.HasValue ? new decimal?(nullable2.GetValueOrDefault() * num7) : null);
                local1.AddInParam(name, nullable2);
                IDataBase local2 = db;
                string str9 = "CurMDiscountPrice";
                nullable2 = details[num].price.ToDecimal();
                num7 = num3;
                nullable2 = (nullable2.HasValue ? new decimal?(nullable2.GetValueOrDefault() * num7) : null);
                local2.AddInParam(str9, nullable2);
                IDataBase local3 = db;
                string str10 = "CurMTaxPrice";
                nullable2 = details[num].price.ToDecimal();
                num7 = num3;
                nullable2 = (nullable2.HasValue ? new decimal?(nullable2.GetValueOrDefault() * num7) : null);
                local3.AddInParam(str10, nullable2);
                db.AddInParam("TaxPrice", num5);
                db.AddInParam("TaxTotal", num6);
                db.AddInParam("SaleTotal", details[num].total);
                db.AddInParam("Comment", "");
                db.AddInParam("OrderID", -1);
                db.AddInParam("IsUnit2", 0);
                db.AddInParam("InputCostPrice", 0);
                db.AddInParam("GoodsOrder", -1);
                db.AddInParam("BackQty", 0);
                db.AddInParam("GoodsCostPrice", -1);
                db.AddInParam("GoodsCostTotal", 0);
                db.AddInParam("Tax", str6);
                db.AddInParam("KTypeID", erpcfg.KTypeId);
                db.AddInParam("Stypeid", erpcfg.STypeId);
                db.AddInParam("ShareFee", 0);
                db.AddInParam("OutFactoryDate", BillDate);
                db.AddInParam("ItemID", 0);
                db.AddInParam("IsCombined", 0);
                db.AddInParam("CargoID", erpcfg.CargoID);
                db.AddInParam("UnitID", str3);
                // An item is written as a gift (IsGift 1) only when its productType is "1"; every
                // other value writes 0.
                int num8 = (details[num].productType == "1") ? 1 : 0;
                db.AddInParam("IsGift", num8);
                db.AddInParam("PromoType", 0);
                if (!db.ExecSQL(sql))
                {
                    return ("导入订单明细失败【" + details[num].skuName + "】");
                }
                num++;
            }
            return "";
        }

        /// <summary>
        /// Adds the delivery fee as one extra SaleBill row for the configured fee product. It
        /// writes nothing and returns "" when there is no extended config, when dlyFeePrec is
        /// empty, or when the fee is zero, negative or unparseable. It returns an error text only
        /// when the insert fails.
        /// </summary>
        public virtual string addOrderDetailDlyFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult index, DateTime BillDate)
        {
            decimal dlyFee = index.dlyFee.ToDecimalIfNull(new decimal());
            if (((cfg.extCfg == null) || (string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec) || (dlyFee <= 0M))))
            {
                return "";
            }
            string str = this.GetCurrentPtypeUnitID(db, erpcfg.DlyFeePTypeId);
            DataTable dt = this.GetCurrentPtypeMUnitID(db, erpcfg.DlyFeePTypeId);
            string str2 = "0";
            string str3 = "1";
            string str4 = "1";
            // The fee row always has quantity 1. With a multi-unit row, MQty becomes 1 divided by
            // the rate, with two decimals. Example: rate 12 gives 0.0833…, stored as "0.08", and
            // MUnitRate is the rate as text. Without one, the base unit, MQty "1" and rate "1" are
            // used.
            if ((dt == null) || (dt.Rows.Count == 0))
            {
                str2 = str;
                str3 = "1";
                str4 = "1";
            }
            else
            {
                str2 = dt.Rows[0]["unitsid"].ToString();
                decimal? nullable = "1".ToDecimal();
                decimal num = decimal.Parse(dt.Rows[0]["rate"].ToString());
                decimal? nullable2 = nullable.HasValue ? new decimal?(nullable.GetValueOrDefault() / num) : null;
                str3 = nullable2.ToString("0.00", "");
                str4 = dt.Rows[0]["rate"].ToString();
            }
            db.AddInParam("MUnitID", str2);
            db.AddInParam("MQty", str3);
            db.AddInParam("MUnitRate", str4);
            db.AddInParam("billNumberID", indexId);
            db.AddInParam("ptypeid", erpcfg.DlyFeePTypeId);
            db.AddInParam("qty", 1);
            db.AddInParam("discount", 1);
            db.AddInParam("costprice", 0);
            db.AddInParam("goodsno", 0);
            decimal num2 = 0M;
            decimal num3 = 0M;
            string str5 = "0";
            num2 = dlyFee;
            num3 = dlyFee;
            db.AddInParam("TaxMoney", 0);
            db.AddInParam("NTaxMoney", 0);
            // Every price and total column takes the fee amount unchanged. Unlike item rows, the
            // multi-unit prices are not multiplied by the rate.
            db.AddInParam("total", dlyFee);
            db.AddInParam("DiscountPrice", dlyFee);
            db.AddInParam("SalePrice", dlyFee);
            db.AddInParam("NSalePrice", dlyFee);
            db.AddInParam("NSaleTotal", dlyFee);
            db.AddInParam("NDiscountPrice", dlyFee);
            db.AddInParam("NTotal", dlyFee);
            db.AddInParam("NTaxPrice", num2);
            db.AddInParam("NTaxTotal", num3);
            db.AddInParam("MSalePrice", dlyFee);
            db.AddInParam("MDiscountPrice", dlyFee);
            db.AddInParam("MTaxPrice", num2);
            db.AddInParam("CurMSalePrice", dlyFee);
            db.AddInParam("CurMDiscountPrice", dlyFee);
            db.AddInParam("CurMTaxPrice", dlyFee);
            db.AddInParam("TaxPrice", num2);
            db.AddInParam("TaxTotal", num3);
            db.AddInParam("SaleTotal", dlyFee);
            db.AddInParam("Comment", "");
            db.AddInParam("OrderID", -1);
            db.AddInParam("IsUnit2", 0);
            db.AddInParam("InputCostPrice", 0);
            db.AddInParam("GoodsOrder", -1);
            db.AddInParam("BackQty", 0);
            db.AddInParam("GoodsCostPrice", -1);
            db.AddInParam("GoodsCostTotal", 0);
            db.AddInParam("Tax", str5);
            db.AddInParam("KTypeID", erpcfg.KTypeId);
            db.AddInParam("Stypeid", erpcfg.STypeId);
            db.AddInParam("ShareFee", 0);
            db.AddInParam("OutFactoryDate", DateTime.Now);
            db.AddInParam("ItemID", 0);
            db.AddInParam("IsCombined", 0);
            db.AddInParam("CargoID", erpcfg.CargoID);
            db.AddInParam("UnitID", str);
            db.AddInParam("IsGift", "0");
            db.AddInParam("PromoType", 0);
            if (!db.ExecSQL(this.detailSql))
            {
                return "导入订单明细运费失败";
            }
            return "";
        }

        public virtual string SubOrderCommentLength(string comment, int length)
        {
            return OrderImportUtil.SubOrderCommentLength(comment, length);
        }

        public virtual void QtyCalc(IDataBase db, int indexId, string way = "+", string _billType = "11")
        {
        }

        /// <summary>
        /// Records the order's payment on an existing sale bill. It returns null both when no
        /// payment should be recorded and on success, and returns an error text otherwise. The
        /// header's received amounts are set to finalFee first; then the parameters are cleared and
        /// Gp_InsertMultAtype adds the receipt line. A negative return value from the procedure
        /// counts as failure.
        /// </summary>
        public virtual string addOrderPayInfo(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult order)
        {
            if (!ABillImportUtil.ValidateIsDownPayByBiz(cfg, order))
            {
                return null;
            }
            // InitAtypeIdByEcName receives erpcfg along with the e-shop payment name; its result
            // is not used here, and the receipt line below reads erpcfg.AtypeId.
            A8ABillHelper.InitAtypeIdByEcName(db, cfg, erpcfg, order.payName);
            db.AddInParam("BillNumberId", indexId);
            db.AddInParam("ntotalinmoney", order.finalFee);
            db.AddInParam("TotalInMoney", order.finalFee);
            string sql = @"update  BillIndex set TotalInMoney=@TotalInMoney,ntotalinmoney=@ntotalinmoney where BillNumberId=@BillNumberId";
            if (!db.ExecSQL(sql))
            {
                return "导入订单主表收款金额出错!";
            }
            db.ClearParam();
            db.AddInParam("BillNumberID", indexId);
            // An empty or non-numeric AtypeId falls back to account id 1. The bill type constant
            // "11" is converted to an integer for the procedure.
            db.AddInParam("atypeid", erpcfg.AtypeId.ToInt32IfNullOrEmpty(1));
            db.AddInParam("Total", order.finalFee.ToDecimalIfNull(new decimal()));
            db.AddInParam("comment", "");
            db.AddInParam("vipcardid", null);
            db.AddInParam("NTotalMoney", order.finalFee.ToDecimalIfNull(new decimal()));
            db.AddInParam("tradeno", "");
            db.AddInParam("paytype", 0);
            db.AddInParam("billtype", billtype.ToInt32IfNullOrEmpty(11));
            db.AddInParam("yhtype", 0);
            db.AddInParam("couponcode", "");
            db.AddInParam("viptotal", 0);
            db.AddReturnParam();
            db.ExecProc("Gp_InsertMultAtype");
            if (db.GetReturnValue<int>() < 0)
            {
                return "导入订单收款方式出错!";
            }
            return null;
        }

        public string AddGiveBill(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order)
        {
            List<OrderDetailResult> source = order.orderItems.Where<OrderDetailResult>(q => q.productType == "1").ToList<OrderDetailResult>();
            if (source != null)
            {
                source.Count<OrderDetailResult>();
            }
            return "";
        }

        /// <summary>
        /// Retries one logged order. It loads the log row, fetches the order again from the e-shop
        /// API by its orderID with timeType "2", and imports it with job batch 0. It returns "0" on
        /// success or on an already existing bill; in both cases the log state is set to 1 and a
        /// success event is raised. Any other outcome returns a message text, and a failure event
        /// is raised when the API did return the order.
        /// </summary>
        public override string ImportOrderByLog(RaldalinConfig cfg, int logId)
        {
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RALDALINOrderLogDal dal = new RALDALINOrderLogDal();
            RALDALINOrderLog model = dal.GetModel(db, logId, cfg.shopID);
            if (model == null)
            {
                return "日志不存在";
            }
            RaldalinServiceAPI api = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            dictionary["orderID"] = model.OrderId;
            dictionary["timeType"] = "2";
            CoreAPIResult<OrdersListResult> result = api.OrderGetAll(dictionary);
            // An API error code, a null result or an empty order list all end here. The failure
            // event is raised only when an order was actually returned, because callEvent needs
            // the order.
            if (((result == null) || (result.code != 0)) || (result.result.orders.Count == 0))
            {
                if ((result != null) && (result.result != null) && (result.result.orders != null) && (result.result.orders.Count > 0))
                {
                    callEvent(cfg, result.result.orders[0], false);
                }
                return "商城订单已不存在";
            }
            string str = this.AddErpOrder(cfg, 0, result.result.orders[0]);
            if (("1" != str) && ("" != str))
            {
                callEvent(cfg, result.result.orders[0], false);
                return "同步失败";
            }
            dal.UpdateState(db, logId, 1, model.OrderId, cfg.shopID.ToString());
            callEvent(cfg, result.result.orders[0], true);
            return "0";
        }

        /// <summary>
        /// Builds the list of items still to sync back to the e-shop for one order. The first
        /// result set holds the SaleBill rows of the posted, non-reversed, non-draft sale bill with
        /// this code or UF5, limited to products mapped for this shop whose SKU still has erpQty
        /// below qty. The second holds the e-shop items still short, ordered by itemID then
        /// goodsType. OrderCallBackUtil.GetOrderItems combines the two tables.
        /// </summary>
        public override DataTable GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            string sql = @"
                        select 
                            a.PtypeId,
                            a.Qty,
                            b.Pid,
                            q.EcShopSkuID,
                            a.IsGift,
                            q.OwnerID,
                            0 as itemID,
                            replace(a.Serial,'я',' ') as Serial,
                            MQty as maxQty,
                            SalePrice as price,
                            DiscountPrice as disPrice,
                            TaxPrice as taxedPrice,
                            (SELECT FullName FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=a.ptypeId and x.UnitsId=a.UnitID) as unit,
                            (SELECT FullName FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=a.ptypeId and x.UnitsId=a.MUnitID) as maxUnit,
                            MUnitRate as maxUnitRate
                        from salebill a
                        left join ptype b on  a.PtypeId=b.typeId
                        left join RaldalinProductRelations q on b.Pid=q.ErpProductID  and q.shopID=@shopID
                        where  b.Pid=q.ErpProductID  and 
                        a.BillNumberId in(
                        select BillNumberId from BillIndex where (BillCode=@erpBillcode or UF5=@erpBillcode) and ifcheck='t' and BillType=11 and redword=0 and draft=0
                        )
                        and  q.EcShopSkuID  in(select  goodsID  from  RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID);";
            sql = sql + " select * from  RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID order BY itemID asc,goodsType asc;";
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            db.AddInParam("shopID", cfg.shopID);
            DataSet ds = db.GetDataSet(sql);
            return OrderCallBackUtil.GetOrderItems(new OrderCallBackParam()
            {
                ErpDt = ds.Tables[0],
                ecdt = ds.Tables[1]
            });
        }

        /// <summary>
        /// Same pairing as GetEshopOrderDetailItem, with the mapping moved to the e-shop side. All
        /// SaleBill rows of the posted bill are returned, and the e-shop rows gain ErpProductID
        /// through an inner join on shop, owner and SKU. Items without a product mapping therefore
        /// drop out of the second table.
        /// </summary>
        public override DataTable GetEshopOrderDetailItemMulti(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            string sql = @"
                        select 
                            a.PtypeId,
                            a.Qty,
                            b.Pid,
                            a.IsGift,
                            0 as itemID,
                            replace(a.Serial,'я',' ') as Serial
                        from salebill a
                        left join ptype b on  a.PtypeId=b.typeId
                        where a.BillNumberId in(
                            select BillNumberId from BillIndex where (BillCode=@erpBillcode or UF5=@erpBillcode) and ifcheck='t' and BillType=11 and redword=0 and draft=0
                        );";
            sql = sql + @" select 
                            a.*,
                            b.ErpProductID
                        from RaldalinNewOrderItems a
                        inner join RaldalinProductRelations b on a.shopID=b.shopID and a.goodsOwnerID=b.OwnerID and a.goodsID=b.EcShopSkuID
                        where orderID=@orderId and erpQty<qty and a.shopID=@shopID 
                        order BY itemID asc,goodsType asc;";
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            db.AddInParam("shopID", cfg.shopID);
            DataSet ds = db.GetDataSet(sql);
            return OrderCallBackUtil.GetOrderItemsMulti(new OrderCallBackParam()
            {
                ErpDt = ds.Tables[0],
                ecdt = ds.Tables[1]
            });
        }

        /// <summary>
        /// Returns at most 500 orders, newest Id first, whose ERP sale bill is posted and not
        /// reversed and whose sync state is 0 or 2. Each must also have fewer than 6 failures and a
        /// next-sync time not later than now. A storage without a mapping to an e-shop storage
        /// yields EcShopStorageID 0. The shop id and current time are formatted into the SQL text.
        /// </summary>
        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {
            string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string sql = string.Format(@" select top 500 a.orderID,a.erpOrderNo,a.issync,a.AssignId,a.parentOrderId,b.waybillcode as erpWaybillcode,b.TEL as erpTEL,b.ktypeid as storageID,
                            isnull((select top 1 EcShopStorageID from RaldalinStorageRelations where ErpStorageID=k.Kid and shopID=a.shopID),0) as EcShopStorageID
                            from  RaldalinNewOrder a 
                            left join billindex b on ( a.erpOrderNo=b.billCode)
                            left join stock  k  on k.typeId=b.ktypeid
                            where (a.issync=0 or a.issync=2) 
                                -- and a.isCancel=0 
                                and b.ifcheck='t' and b.BillType=11 and b.redword=0 
                                and b.draft=0  and a.shopId='{0}' 
                                AND a.faileCount<6 AND a.NextSyncTime<='{1}' 
                            order by a.Id desc", shopId, now);
            return db.GetEntityList<RaldalinNewOrder>(sql);
        }

        /// <summary>
        /// Imports one more wave of an already known order under its own bill code. The code is
        /// generated from orderID, an underscore and the count of existing records for that order.
        /// Example: order "A" with 2 records gives getErpNumber("A_2"), so it does not collide with
        /// the earlier bills. The single outcome is returned in the same counters as ImportOrder.
        /// </summary>
        public override ImportOrderResult ImportWaveOrder(RaldalinConfig cfg, OrderIndexResult order)
        {
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RaldalinOrderDal dal = new RaldalinOrderDal();
            new ImportOrderResult();
            int num = dal.Count(db, cfg.shopID, order.orderID);
            string erpNumber = OrderImportUtil.getErpNumber(string.Format("{0}_{1}", order.orderID, num), cfg.shopID);
            string str2 = this.AddErpOrder(cfg, 0, order, erpNumber);
            ImportOrderResult result = new ImportOrderResult();
            switch (str2)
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
            return result;
        }

        /// <summary>
        /// Imports a batch of returned orders and records the batch totals. Returned orders whose
        /// bill (type "45") already exists count as successes and are skipped. The rest are
        /// imported one by one, and only "1" adds to the success count. Example: 5 orders, 2
        /// existing and 2 imported give 4 successes and 1 failure for UpdateJobBatch. The method
        /// returns "1" whenever the list is not empty.
        /// </summary>
        public override string ImportReturnedOrder(RaldalinConfig raldalinConfig, int JobbatchId, List<returnedOrderListResult> returnedOrders)
        {
            if ((returnedOrders == null) || (returnedOrders.Count == 0))
            {
                return "退货单列表为空信息为空";
            }
            int num = 0;
            int count = returnedOrders.Count;
            List<returnedOrderListResult> collection = new List<returnedOrderListResult>();
            IDataBase db = DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
            foreach (returnedOrderListResult resultref in returnedOrders)
            {
                string str = OrderImportUtil.getTH_ErpNumber(resultref.returnedOrderID, raldalinConfig.shopID);
                DataTable dt = this.ExistsBill(db, str, "45");
                if ((dt != null) && (dt.Rows.Count != 0))
                {
                    collection.Add(resultref);
                    num++;
                }
            }
            // Except removes the existing entries found above, matching them against the same list
            // by the items' equality, so only orders without a bill reach addErpReturnedOrder.
            returnedOrders = returnedOrders.Except<returnedOrderListResult>(collection).ToList<returnedOrderListResult>();
            int num3 = 0;
            int num4 = returnedOrders.Count;
            while (num3 < num4)
            {
                string str = this.addErpReturnedOrder(raldalinConfig, JobbatchId, returnedOrders[num3]);
                if ("1" == str)
                {
                    num++;
                }
                num3++;
            }
            new RaldalinReturnedOrderDal().UpdateJobBatch(db, JobbatchId, num, count - num, raldalinConfig.shopID);
            return "1";
        }

        /// <summary>
        /// Writes one returned order as a draft ERP sale-return bill in one transaction. Each
        /// failure rolls back and logs a distinct status from 2 to 7 before returning "0". A
        /// success logs status 1, commits and returns "1". The partner is the one mapped from the
        /// e-shop user when it has a BtypeID, otherwise the configured default.
        /// </summary>
        public virtual string addErpReturnedOrder(RaldalinConfig raldalinConfig, int JobbatchId, returnedOrderListResult returnedOrder)
        {
            IDataBase db = DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
            RaldalinReturnedOrderDal dal = new RaldalinReturnedOrderDal();
            try
            {
                db.BeginTransaction();
                RaldalinConfigErp erpcfg = SyncFactory.GetConfig(raldalinConfig.shopID.ToString()).GetErpType(db, raldalinConfig);
                if (erpcfg == null)
                {
                    db.RollbackTransaction();
                    dal.AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "", null);
                    return "0";
                }
                BtypeInfo info = SyncFactory.GetConfig(raldalinConfig.shopID.ToString()).GetErpBtypeByEcShopUserId(db, raldalinConfig.shopID, returnedOrder.userID);
                string str = ((info != null) && !string.IsNullOrEmpty(info.BtypeID)) ? info.BtypeID : erpcfg.BTypeId;
                erpcfg.BTypeId = str;
                // The creation time is cut to a date only, with now as the fallback. The detail
                // rows parse this string again for OutFactoryDate, falling back to the default
                // DateTime if it cannot be read.
                returnedOrder.createTime = returnedOrder.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd");
                int indexId = this.addReturnedOrderIndex(db, raldalinConfig, erpcfg, returnedOrder);
                if (indexId == -1)
                {
                    db.RollbackTransaction();
                    dal.AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "erp中已存在相同的退货单号的退货单", 3, "", null);
                    return "0";
                }
                if (indexId < 1)
                {
                    db.RollbackTransaction();
                    dal.AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "退货单导入失败,主表操作错误", 4, "", null);
                    return "0";
                }
                string str2 = this.addReturnedOrderDetail(db, raldalinConfig, erpcfg, indexId, returnedOrder.returnedItems, returnedOrder.createTime.ToDateTimeIfNull(new DateTime()));
                if (!string.IsNullOrEmpty(str2))
                {
                    db.RollbackTransaction();
                    dal.AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "退货单导入失败,明细表操作错误," + str2, 5, "", null);
                    return "0";
                }
                if (!dal.AddReturned(db, raldalinConfig.shopID, returnedOrder, ""))
                {
                    db.RollbackTransaction();
                    dal.AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单记录临时表出错", 6, "", null);
                    return "0";
                }
                dal.AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单成功", 1, "", null);
                db.CommitTransaction();
                // QtyCalc runs after CommitTransaction here, with the returned bill type "45", so
                // any quantity change an override makes falls outside the bill's transaction.
                this.QtyCalc(db, indexId, "+", returnedBilltype);
                return "1";
            }
            catch (Exception exception)
            {
                db.RollbackTransaction();
                dal.AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单引发异常:" + exception.Message, 7, "", null);
                return "0";
            }
        }

        private int addReturnedOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, returnedOrderListResult index)
        {
            string billcode = OrderImportUtil.getTH_ErpNumber(index.returnedOrderID, cfg.shopID);
            DataTable dt = this.ExistsBill(db, billcode, "45");
            if ((dt != null) && (dt.Rows.Count != 0))
            {
                return -1;
            }
            string sql = @"INSERT INTO [BillIndex] ([btypeid],[etypeid],[ktypeid],[BillDate],[Billcode],[billtype],[totalmoney],
	                                                   [totalinmoney],[totalqty],[period],[Checke],[RedWord],[comment],[explain],[Tax],[OrderId],
	                                                   [waybillcode],[TEL],[DtypeId],STypeID,ifcheck,ptypeid,ktypeid2,vipCZMoney,ktypeid3,
                                                       checkTime,IfAudit,Assessor,Audit_explain,OtherInOutType,alertday,draft,atypeid1,Dealbtypeid)
                                           VALUES(
		                                           @btypeid,@etypeid,@ktypeid,@BillDate,@Billcode,@billtype,@totalmoney,
                                                   @totalinmoney,@totalqty,@period,@Checke,@RedWord,@Comment,@explain,@Tax,@OrderId,
                                                   @WayBillCode,@TEL,@DtypeId,@STypeID,@ifcheck,@ptypeid,@ktypeid2,@vipCZMoney,@ktypeid3,
                                                   @checkTime,@IfAudit,@Assessor,@Audit_explain,@OtherInOutType,'9999',@draft,@atypeid1,@btypeid
                                                 );";
            sql = sql + "select @@IDENTITY;";
            string atypeid = this.GetAtypeid(db, erpcfg.STypeId, billtype);
            string period = this.GetPeriod(db);
            db.AddInParam("BillCode", billcode);
            db.AddInParam("BillDate", index.createTime);
            db.AddInParam("BillType", "45");
            // The return description is cut to 250 characters for explain, while the comment is
            // built by SaleReturnUtil with a limit of 255 (0xff).
            db.AddInParam("Explain", this.SubOrderCommentLength(index.description, 250));
            string str4 = SaleReturnUtil.GetCommentStr(index, cfg, 0xff);
            db.AddInParam("Comment", str4);
            db.AddInParam("BtypeId", erpcfg.BTypeId);
            db.AddInParam("EtypeId", erpcfg.ETypeId);
            db.AddInParam("Ktypeid", erpcfg.KTypeId);
            db.AddInParam("STypeID", erpcfg.STypeId);
            db.AddInParam("Checke", "00001");
            db.AddInParam("Period", period);
            db.AddInParam("RedWord", "0");
            db.AddInParam("DtypeId", erpcfg.DTypeId);
            db.AddInParam("draft", true);
            db.AddInParam("TEL", "");
            db.AddInParam("PackWay", "");
            db.AddInParam("Tax", "0");
            db.AddInParam("OrderId", 0);
            db.AddInParam("waybillcode", "");
            db.AddInParam("totalmoney", index.returnedFee);
            db.AddInParam("totalinmoney", 0);
            // The header quantity sums returnedQty over items whose returnedItemID is not "0".
            // Example: items with ids "7" (qty 2) and "0" (qty 1) give 2. The detail rows still
            // include every item.
            db.AddInParam("totalqty", index.returnedItems.Where<returnedItemsResult>(x => x.returnedItemID != "0").Sum<returnedItemsResult>(x => x.returnedQty.ToDecimal()));
            db.AddInParam("ifcheck", "f");
            db.AddInParam("ptypeid", "");
            db.AddInParam("ktypeid2", "");
            db.AddInParam("ktypeid3", "");
            db.AddInParam("vipCZMoney", 0);
            db.AddInParam("checkTime", DateTime.Now);
            db.AddInParam("IfAudit", "");
            db.AddInParam("Assessor", "");
            db.AddInParam("Audit_explain", "");
            db.AddInParam("OtherInOutType", "-1");
            db.AddInParam("atypeid1", atypeid);
            return db.ExecSQLReturnObj(sql).ToInt32IfNull(0);
        }

        private string addReturnedOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<returnedItemsResult> details, DateTime BillDate)
        {
            string sql = @"INSERT INTO saleBackBill (billNumberID,ptypeid,qty,SalePrice,Discount,DiscountPrice,costprice,total,TaxPrice,
	                                                     TaxTotal,Comment,IsUnit2,InputCostPrice,GoodsOrder,GoodsCostPrice,GoodsCostTotal,
                                                         SaleTotal,Tax,KTypeID,Stypeid,OutFactoryDate,NSalePrice,NSaleTotal,NDiscountPrice,
                                                         Ntotal,NTaxPrice,NTaxTotal,Mqty,MSalePrice,MDiscountPrice,MTaxPrice,CurMSalePrice,
                                                         CurMDiscountPrice,CurMTaxPrice,cargoID,unitid,Munitid,IsGift)
                               VALUES(
		                                  @billNumberID,@ptypeid,@qty,@SalePrice,@Discount,@DiscountPrice,@costprice,@total,@TaxPrice,
		                                  @TaxTotal,@Comment,@IsUnit2,@InputCostPrice,@GoodsOrder,@GoodsCostPrice,@GoodsCostTotal,
		                                  @SaleTotal,@Tax,@KTypeID,@Stypeid,@OutFactoryDate,@SalePrice,@SaleTotal,@DiscountPrice,
                                          @total,@TaxPrice,@TaxTotal,@qty,@SalePrice,@DiscountPrice,@TaxPrice,@SalePrice,
                                          @DiscountPrice,@TaxPrice,@cargoID,@unitid,@unitid,@IsGift
                                     )";
            for (int i = 0; i < details.Count; i++)
            {
                string str = SyncFactory.GetProduct(cfg.shopID.ToString()).GetPtypeTypeIDBySkuID(db, cfg.shopID, details[i].skuId, details[i].skuOwnerID);
                if (string.IsNullOrEmpty(str) || (((str == "-1") || (str == "-2")) || (str == "")))
                {
                    return ("商品：【" + details[i].skuName + "】未设置商品对应关系");
                }
                // The cargo id and unit id are looked up per item: the first cargoType row for the
                // store and the first PType_Units_Ext row for the product. These are fetched
                // before the row's other parameters are added.
                db.AddInParam("ktypeid", erpcfg.KTypeId);
                string str2 = db.GetString("select top 1 cargoID from cargoType where ktypeid=@ktypeid");
                db.AddInParam("ptypeid", str);
                string str3 = db.GetString("select top 1 unitsid from PType_Units_Ext where ptypeid=@ptypeid");
                db.AddInParam("billNumberID", indexId);
                db.AddInParam("ptypeid", str);
                db.AddInParam("qty", details[i].returnedQty);
                db.AddInParam("SalePrice", details[i].returnedPrice);
                db.AddInParam("discount", 1);
                db.AddInParam("DiscountPrice", details[i].returnedPrice);
                db.AddInParam("costprice", 0);
                db.AddInParam("goodsno", 0);
                db.AddInParam("total", details[i].returnedTotal);
                db.AddInParam("TaxPrice", details[i].returnedPrice);
                db.AddInParam("TaxTotal", details[i].returnedTotal);
                db.AddInParam("Comment", "");
                db.AddInParam("IsUnit2", 0);
                db.AddInParam("InputCostPrice", 0);
                db.AddInParam("GoodsOrder", -1);
                db.AddInParam("GoodsCostPrice", -1);
                db.AddInParam("GoodsCostTotal", 0);
                db.AddInParam("SaleTotal", details[i].returnedTotal);
                db.AddInParam("Tax", "0");
                db.AddInParam("KTypeID", erpcfg.KTypeId);
                db.AddInParam("Stypeid", erpcfg.STypeId);
                db.AddInParam("OutFactoryDate", BillDate);
                db.AddInParam("cargoID", str2);
                db.AddInParam("unitid", str3);
                // A returned item whose price is zero, or does not convert, is marked as a gift.
                db.AddInParam("IsGift", (details[i].returnedPrice.ToDecimal(new decimal()) == 0M) ? "1" : "0");
                if (!db.ExecSQL(sql))
                {
                    return ("导入退货单明细失败【" + details[i].skuName + "】");
                }
            }
            return "";
        }

        /// <summary>
        /// Lists returned orders not yet synced whose ERP bill is checked (ifcheck 't').
        /// returnStorageID is the e-shop storage mapped to the bill's store, or 0 when there is no
        /// mapping.
        /// </summary>
        public override List<RaldalinReturnedOrder> SyncReturnedOrderStatus(RaldalinConfig cfg)
        {
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            new List<RaldalinReturnedOrder>();
            string sql = @"select a.ID,returnedOrderID,erpReturnedOrderID,a.issync,
                            isnull((select ecshopStorageID from RaldalinStorageRelations where shopId=@shopID and ErpStorageID=
                            (select kid from Stock where typeid=b.ktypeid)),0) as returnStorageID    
                            from  RaldalinNewReturnedOrder a 
                            left join BillIndex b on a.erpReturnedOrderID=b.BillCode
                            where a.issync=0 and b.ifcheck='t' and a.shopId=@shopID";
            db.AddInParam("shopID", cfg.shopID.ToString());
            return db.GetDataTable(sql).ToEntitiyList<RaldalinReturnedOrder>();
        }

        /// <summary>
        /// Paged list of cancelled orders for the shop with their ERP draft flag, newest update
        /// first. It is built through the IDataBase query builder: AddSelect sets the joined
        /// source, ColumnNames the columns and AddInWhere each filter, and GetResultToTable runs
        /// the page and fills the counts.
        /// </summary>
        public override List<RaldalinNewOrder> GetCancelList(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            rowCount = 1;
            pageCount = 1;
            db.AddSelect("RaldalinNewOrder a \r\n                            left join BillIndex b on a.erpOrderNo = b.Billcode", "");
            db.ColumnNames = "a.orderID,a.erpOrderNo,a.issync,a.finalFee,a.dlyfee,b.draft as Erpdraft ";
            db.AddInWhere("a.isCancel", "1");
            db.AddInWhere("a.shopId", cfg.shopID.ToString());
            db.PageSize = pageSize;
            db.SortColumnNames = "a.updateTime desc";
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinNewOrder>();
        }

        /// <summary>
        /// Same cancelled-order page driven by a QueryPageParam. A null query or a shop id of zero
        /// or less throws ArgumentNullException, and a non-blank keyword is added as an orderID
        /// filter.
        /// </summary>
        public override PageResult<List<RaldalinNewOrder>> GetCancelList(IDataBase db, QueryPageParam query)
        {
            if ((query == null) || (query.shopId <= 0))
            {
                throw new ArgumentNullException("query");
            }
            db.AddSelect("RaldalinNewOrder a \r\n                            left join BillIndex b on a.erpOrderNo = b.Billcode", "");
            db.ColumnNames = "a.orderID,a.erpOrderNo,a.issync,a.finalFee,a.dlyfee,b.draft as Erpdraft ";
            db.AddInWhere("a.isCancel", "1");
            db.AddInWhere("a.shopId", query.shopId.ToString());
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                db.AddInWhere("a.orderID", query.keyword);
            }
            db.PageSize = query.pageSize;
            db.SortColumnNames = "a.updateTime desc";
            int rowCount = 0;
            int pageCount = 0;
            List<RaldalinNewOrder> list = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinNewOrder>();
            PageResult<List<RaldalinNewOrder>> result = new PageResult<List<RaldalinNewOrder>>
            {
                data = list,
                pageCount = pageCount,
                pageSize = query.pageSize,
                rowCount = rowCount
            };
            return result;
        }

        /// <summary>
        /// Deletes the draft ERP sale bill of a non-cancelled order in one transaction. It returns
        /// false when the bill is already posted, when the delete fails or when an exception is
        /// logged and rolled back.
        /// </summary>
        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            try
            {
                db.BeginTransaction();
                string sql = @"select a.orderID,a.erpOrderNo,a.issync,b.draft,b.billNumberID
                            from RaldalinNewOrder a
                            left join BillIndex b on a.erpOrderNo = b.Billcode
                            where a.isCancel =0  and b.billtype=@billtype and a.shopId = @shopId and a.orderID=@orderID";
                db.AddInParam("billtype", "11");
                db.AddInParam("shopId", cfg.shopID.ToString());
                db.AddInParam("orderID", order.orderID);
                db.AddInWhere("b.billtype", "11");
                DataRow dataRow = db.GetDataRow(sql);
                // No matching sale bill counts as nothing to delete, which is success; a posted one
                // gives false below.
                if (dataRow == null)
                {
                    db.RollbackTransaction();
                    return true;
                }
                if (!dataRow["draft"].ToBoolean(false))
                {
                    db.RollbackTransaction();
                    return false;
                }
                // QtyCalc with "-" runs before the rows are removed, so an override can still read
                // the bill. The delete statements repeat the draft=1 and bill type checks, so a
                // bill posted in the meantime is left untouched.
                this.QtyCalc(db, dataRow["billNumberID"].ToString().ToInt32IfNull(0), "-", "11");
                sql = @"delete from SaleBill where billNumberID in (select BillNumberId from BillIndex where billNumberID=@billNumberID and draft=1 and billtype=@billtype);
                        delete from BillIndex where billNumberID=@billNumberID and draft=1 and billtype=@billtype";
                db.AddInParam("billNumberID", dataRow["billNumberID"].ToString());
                db.AddInParam("billtype", "11");
                bool flag = db.ExecSQL(sql);
                // The commit happens even when ExecSQL reports failure; that result is what the
                // method returns.
                db.CommitTransaction();
                return flag;
            }
            catch (Exception exception)
            {
                this.writeLog("删除单据【" + order.orderID + "】失败", exception);
                db.RollbackTransaction();
                return false;
            }
        }

        /// <summary>
        /// Returns the non-cancelled orders of the shop whose linked sale bill is still a draft,
        /// with the bill id needed to delete it.
        /// </summary>
        public override DataTable GetSyncOrderCancelAllList(IDataBase db, RaldalinConfig cfg)
        {
            string sql = @"select a.orderID,a.erpOrderNo,a.issync,b.draft,b.BillNumberId
                            from RaldalinNewOrder a
                            left join BillIndex b on a.erpOrderNo = b.Billcode
                            where  a.isCancel = 0 and b.draft=1  and a.shopId = '" + cfg.shopID.ToString() + "'";
            db.AddInWhere("b.BillType", "11");
            return db.GetDataTable(sql);
        }

        /// <summary>
        /// Returns the orders among the given ids whose erpOrderNo matches a bill's code or UF5.
        /// The where clause repeats the join condition, so orders without a matching bill drop out
        /// as with an inner join.
        /// </summary>
        public override List<RaldalinNewOrder> GetExistsOrder(IDataBase db, int shopId, List<string> orderIds)
        {
            string str = orderIds.ToJoinSqlString<string>();
            string sql = string.Format(@"select a.orderID,a.erpOrderNo 
                            from RaldalinNewOrder a 
                            LEFT JOIN BillIndex b on a.erpOrderNo=b.billcode  or a.erpOrderNo=b.UF5
                            where (a.erpOrderNo=b.billcode  or a.erpOrderNo=b.UF5)  
                            and a.orderID in ({0}) and a.shopID='{1}';", str, shopId);
            return db.GetDataTable(sql).ToEntitiyList<RaldalinNewOrder>();
        }

        /// <summary>
        /// The same existence check for returned orders, matched through erpReturnedOrderID.
        /// </summary>
        public override List<RaldalinReturnedOrder> GetExistsReturnedOrder(IDataBase db, int shopId, List<string> returnedOrderIds)
        {
            string str = returnedOrderIds.ToJoinSqlString<string>();
            string sql = string.Format(@"select a.returnedOrderID,a.orderID,a.erpReturnedOrderID 
                            from RaldalinNewReturnedOrder a 
                            LEFT JOIN BillIndex b on a.erpReturnedOrderID=b.billcode  or a.erpReturnedOrderID=b.UF5
                            where (a.erpReturnedOrderID=b.billcode  or a.erpReturnedOrderID=b.UF5)  
                            and a.returnedOrderID in ({0}) and a.shopID='{1}';", str, shopId);
            return db.GetDataTable(sql).ToEntitiyList<RaldalinReturnedOrder>();
        }

        /// <summary>
        /// Both repair lists call a stored procedure with the shop id and the order state that
        /// OrderImportUtil reports as the import state for the shop. They differ only in the
        /// procedure called.
        /// </summary>
        public override List<RaldalinNewOrder> GetRepairList(IDataBase db, int shopId)
        {
            string orderState = OrderImportUtil.GetImportOrderState(db, shopId);
            db.AddInParam("shopId", shopId);
            db.AddInParam("orderState", orderState);
            return db.GetDataTableByProc("Raldalin_GetExOrderRepairList").ToEntitiyList<RaldalinNewOrder>();
        }

        public override List<RaldalinNewOrder> GetRepairSaleOrderList(IDataBase db, int shopId)
        {
            string orderState = OrderImportUtil.GetImportOrderState(db, shopId);
            db.AddInParam("shopId", shopId);
            db.AddInParam("orderState", orderState);
            return db.GetDataTableByProc("Raldalin_GetOrderRepairList").ToEntitiyList<RaldalinNewOrder>();
        }

        /// <summary>
        /// Checks the items against the ERP products before import, using one batch lookup by
        /// e-shop SKU id instead of one query per item. It returns the first item that has no
        /// mapping or whose mapped product has no PtypeID, or an empty string when every item
        /// passes.
        /// </summary>
        protected virtual string checkOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, List<OrderDetailResult> details)
        {
            List<PtypeInfo> source;
            int num = cfg.shopID;
            source = SyncFactory.GetProduct(num.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details).ptype.ToEntitiyList<PtypeInfo>();
            int index = 0;
            int count = details.Count;
            while (index < count)
            {
                string sql = this.detailSql;
                PtypeInfo info = source.Find(x => x.EcShopSkuID == details[index].skuId);
                if (info == null)
                {
                    return ("商品：【" + details[index].skuName + "】未设置商品对应关系");
                }
                if (string.IsNullOrEmpty(info.PtypeID))
                {
                    return ("商品：【" + details[index].skuName + "】未在erp中查询到");
                }
                num = index;
                index = num + 1;
            }
            return string.Empty;
        }

        /// <summary>
        /// Adds a Custom_BillIndex row only for the fields that are filled: payName, buyerMemo and
        /// source. Each column fragment starts with a comma so it follows BillType. Example:
        /// payName and source alone give columns BillId, BillType, SysDiy21_head, SysDiy23_head.
        /// With none of the three filled, nothing is inserted and the method returns true.
        /// </summary>
        protected virtual bool AddOrderIndexCustom(IDataBase db, RaldalinConfig cfg, int IndexId, OrderIndexResult order)
        {
            StringBuilder builder = new StringBuilder();
            StringBuilder builder2 = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(order.payName))
            {
                builder.Append(",SysDiy21_head");
                builder2.Append(",@SysDiy21_head");
                db.AddInParam("SysDiy21_head", order.payName);
            }
            if (!string.IsNullOrWhiteSpace(order.buyerMemo))
            {
                builder.Append(",SysDiy22_head");
                builder2.Append(",@SysDiy22_head");
                db.AddInParam("SysDiy22_head", order.buyerMemo);
            }
            if (!string.IsNullOrWhiteSpace(order.source))
            {
                builder.Append(",SysDiy23_head");
                builder2.Append(",@SysDiy23_head");
                db.AddInParam("SysDiy23_head", order.source);
            }
            if ((builder.Length == 0) || (builder2.Length == 0))
            {
                return true;
            }
            string str = $"insert Custom_BillIndex(BillId,BillType{builder}) values (@BillId,@BillType{builder2})";
            db.AddInParam("BillId", IndexId);
            db.AddInParam("BillType", "11");
            return db.ExecSQL(str);
        }

        /// <summary>
        /// Returns one page of a customer's purchase history for an e-shop SKU. The e-shop customer
        /// id is first mapped to an ERP partner, and a missing mapping throws
        /// CustomReportException. The procedure's first table is the page, its second holds the
        /// total row count, and an optional third carries unit and average, maximum and minimum
        /// price.
        /// </summary>
        public override OrderGetProductSalesHistoryPageResult GetProductSalesHistory(IDataBase db, RaldalinConfig cfg, OrderGetProductSalesHistoryParam param)
        {
            BtypeInfo btype = CustomerMemberRouter.GetErpBtypeByEcShopUserId(db, cfg, param.ecCusId);
            if (btype == null)
            {
                throw new CustomReportException("提供的客户信息有误，或者没有对应关系");
            }
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("ecSkuId", param.ecSkuId);
            db.AddInParam("erpBtypeId", btype.BtypeID);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            db.AddInParam("sortType", param.sortType);
            db.AddInParam("orderCode", param.orderCode);
            DataSet dataSetByProc = db.GetDataSetByProc("Raldalin_Order_GetProductSalesHistory");
            if (((dataSetByProc == null) || (dataSetByProc.Tables == null)) || (dataSetByProc.Tables.Count == 0))
            {
                return null;
            }
            OrderGetProductSalesHistoryPageResult result = new OrderGetProductSalesHistoryPageResult {
                list = dataSetByProc.Tables[0].ToEntitiyList<OrderGetProductSalesHistoryResult>(),
                total = dataSetByProc.Tables[1].Rows[0][0].ToString().ToInt32IfNull(0),
                pageIndex = param.pageIndex,
                pageSize = param.pageSize
            };
            // The page count is derived from the total and the page size by pageHelper. The
            // summary fields stay at their defaults when the third table is missing or empty.
            result.pageCount = pageHelper.getPageCount(result.total, result.pageSize);
            if ((dataSetByProc.Tables.Count > 2) && ((dataSetByProc.Tables[2] != null) && (dataSetByProc.Tables[2].Rows != null)) && (dataSetByProc.Tables[2].Rows.Count > 0))
            {
                result.unit = dataSetByProc.Tables[2].Rows[0]["unit"].ToString();
                result.averagePrice = dataSetByProc.Tables[2].Rows[0]["averagePrice"].ToDecimalIfNull(new decimal());
                result.maxPrice = dataSetByProc.Tables[2].Rows[0]["maxPrice"].ToDecimalIfNull(new decimal());
                result.minPrice = dataSetByProc.Tables[2].Rows[0]["minPrice"].ToDecimalIfNull(new decimal());
            }
            return result;
        }

        /// <summary>
        /// Pages orders whose payment state has not been synced (SyncPayState 0) and whose posted
        /// bill, matched through UF5, has jsState 2. The inner query is formatted with the page
        /// size as its top count and the shop id twice. It is then wrapped as the derived table "a"
        /// for the paging builder, with a.orderId given to AddSelect. Only the optional order id is
        /// bound as a parameter.
        /// </summary>
        public override PageResult<List<RaldalinNewOrder>> GetUnSyncOrderPaystate(IDataBase db, QueryOrderParam param)
        {
            string str = string.Format(@"
                    select top {0} a.orderID,a.erpOrderNo,a.parentOrderId,a.userCode,a.userName,a.shopID
                    from RaldalinNewOrder  a
                    inner join BillIndex b on a.erpOrderNo=b.UF5 and b.draft=0 and a.shopID={1} and b.jsState=2
                    where a.shopID={2} and a.SyncPayState={3}
                    ", param.PageSize, param.ShopId, param.ShopId, 0);
            if (!string.IsNullOrEmpty(param.OrderId))
            {
                str = str + "  and  a.OrderId=@a_orderID ";
                db.AddInParam("a_orderID", param.OrderId);
            }
            str = str + " order by a.ID desc";
            db.PageSize = param.PageSize;
            db.AddSelect("(" + str + ") a", "a.orderId");
            int rowCount = 0;
            int pageCount = 0;
            DataTable outTable = db.GetResultToTable(param.PageIndex, out rowCount, out pageCount);
            PageResult<List<RaldalinNewOrder>> result = new PageResult<List<RaldalinNewOrder>>();
            List<RaldalinNewOrder> list = outTable.ToEntitiyList<RaldalinNewOrder>();
            result.data = list;
            result.pageCount = pageCount;
            result.pageSize = param.PageSize;
            result.rowCount = rowCount;
            PageResult<List<RaldalinNewOrder>> result2 = result;
            return result2;
        }

        /// <summary>
        /// Returns the custom header fields of the given bill codes. The codes are looked up in
        /// both BillIndex and OrderIndex, and each union row is joined to Custom_BillIndex on id
        /// and bill type.
        /// </summary>
        public override DataTable GetErpOrderCustomFields(IDataBase db, List<string> erpOrders)
        {
            string str = "where BillCode in (" + erpOrders.ToJoinSqlString<string>() + ")";
            string sql = @"select * 
                            from Custom_BillIndex a
                            inner join (
                                select BillNumberId,BillCode,BillType
                                from BillIndex
                                " + str + @"
                                union all
                                select BillNumberId,BillCode,BillType
                                from OrderIndex
                                " + str + @"
                            ) b on a.BillId=b.BillNumberId and a.BillType=b.BillType";
            return db.GetDataTable(sql);
        }

        /// <summary>
        /// Stops an open order bill in OrderIndex, found by its ERP code or, for "EC", through the
        /// e-shop order's erpOrderNo. A missing bill throws WMSException -2; a bill already over
        /// (BillOver not 0) or with OrderState 1 throws -5. Only the stop procedure runs inside the
        /// transaction, and any WMSException is rolled back and rethrown with the same code and
        /// message.
        /// </summary>
        public override void StopBillOrder(IDataBase db, int shopId, IWMS wms ,RaldalinUpOrderBase raldalinUpOrder ,StopBillParam param,int inOrOut, EnumUpOrderType billType)
        {
            ParamCallBack param2 = new ParamCallBack();
            param2.ERPBillNo = param.billNo;
            int num = 0;
            string erpVchType = IxsaVanOrderIndexHelper.GetErpVchType(billType);
            try
            {
                DataTable dataTable = new DataTable();
                string sql = "";
                switch (param.billNoType)
                {
                    case "ERP":
                        sql = "select top 1 * from OrderIndex where  Billcode=@Number and billtype=@billType";
                        break;

                    case "EC":
                        sql = string.Format("select top 1 * from OrderIndex where Billcode=(SELECT top 1 erpOrderNo FROM RaldalinNewOrder where orderID=@Number and shopId={0}) and billType=@billType", shopId);
                        break;
                }
                db.AddInParam("Number", param.billNo);
                db.AddInParam("billtype", erpVchType);
                dataTable = db.GetDataTable(sql);
                if ((dataTable == null) || (dataTable.Rows.Count == 0))
                {
                    throw new WMSException(-2, "未找到" + param.billNo + "订单，请在全程通或ERP中确认单据信息。");
                }
                num = dataTable.Rows[0]["billNumberId"].ToInt32IfNull(0);
                if (num < 1)
                {
                    throw new WMSException(-2, "未找到单据。");
                }
                if ((dataTable.Rows[0]["BillOver"].ToInt32IfNull(0) != 0) || (dataTable.Rows[0]["OrderState"].ToInt32IfNull(0) == 1))
                {
                    throw new WMSException(-5, "单据已被终止或完成，请在ERP中确认单据信息。");
                }
                db.BeginTransaction();
                this.StopErpDlnNdxOrder(db, num, erpVchType.ToInt(0, -2147483648, 0x7fffffff), param);
                db.CommitTransaction();
            }
            catch (WMSException exception)
            {
                db.RollbackTransaction();
                throw new WMSException(exception.ErrorCode, exception.Message);
            }
        }

        /// <summary>
        /// Calls Gp_DelOrderBill with chvExcType "Stop". ordertype is 1 only when param.billType
        /// parses to EnumUpOrderType.销售单_入库, otherwise 0. Parameters are cleared first, so the
        /// lookup parameters added by the caller do not reach the procedure.
        /// </summary>
        protected virtual bool StopErpDlnNdxOrder(IDataBase db, int OrderBillNumberID, int erpBillType, StopBillParam param)
        {
            int num = 0;
            if (param.billType.ToEnum<EnumUpOrderType>(EnumUpOrderType.未知) == EnumUpOrderType.销售单_入库)
            {
                num = 1;
            }
            db.ClearParam();
            db.AddInParam("OrderBillNumberID", OrderBillNumberID);
            db.AddInParam("OrderBilltype", erpBillType);
            db.AddInParam("ordertype", num);
            db.AddInParam("chvExcType", "Stop");
            db.AddInParam("stopreason", param.remark);
            db.AddInParam("deldate", DateTime.Now.ToString());
            db.AddInParam("deletypeid", "00001");
            db.AddInParam("delip", "127.0.0.1");
            return db.ExecProc("Gp_DelOrderBill");
        }

        /// <summary>
        /// Red-reverses a bill found in BillIndex by ERP code or e-shop order. Any matching row
        /// that is already reversed, or whose comment carries the third-party reversal marker,
        /// throws -5. A posted bill goes through RedErpDlnNdx. A draft bill only gets
        /// strRedBackRemark, the remark and its old comment written back as a new comment, cut to
        /// 255 characters. The up-order record is then marked as voided, or as void-failed when a
        /// WMSException is caught and rethrown.
        /// </summary>
        public override void RedBill(IDataBase db, int shopId, IWMS wms, RaldalinConfig cfg, RaldalinUpOrderBase raldalinUpOrder, StopBillParam param,int inOrOut,EnumUpOrderType billType)
        {
            int num;
            string erpVchType = IxsaVanOrderIndexHelper.GetErpVchType(billType);
            try
            {
                DataTable dataTable = new DataTable();
                string sql = "";
                switch (param.billNoType)
                {
                    case "ERP":
                        sql = "select * from BillIndex where  Billcode=@Number  and billtype=@billType";
                        break;

                    case "EC":
                        sql = string.Format("select * from BillIndex where Billcode=(SELECT top 1 erpOrderNo FROM RaldalinNewOrder where orderID=@Number and shopId={0}) and billtype=@billType", shopId);
                        break;
                }
                db.AddInParam("Number", param.billNo);
                db.AddInParam("billType", erpVchType);
                dataTable = db.GetDataTable(sql);
                if ((dataTable == null) || (dataTable.Rows.Count == 0))
                {
                    throw new WMSException(-2, "未找到" + param.billNo + "单据，请在全程通或ERP中确认单据信息。");
                }
                num = dataTable.Rows[0]["billNumberId"].ToInt32IfNull(0);
                string etypeid = dataTable.Rows[0]["etypeid"].ToString();
                if (num < 1)
                {
                    throw new WMSException(-2, "未找到单据。");
                }
                if (dataTable.Select("RedWord<>0").Any<DataRow>() || dataTable.Select("Comment like '%第三方红冲 %'").Any<DataRow>())
                {
                    throw new WMSException(-5, param.billNo + "单据已红冲，请在ERP中确认单据信息。");
                }
                db.BeginTransaction();
                if ((dataTable.Rows[0]["RedWord"].ToInt32IfNull(0) == 0) && !dataTable.Rows[0]["draft"].ToBoolean(false))
                {
                    this.RedErpDlnNdx(db, num, etypeid, erpVchType, param);
                }
                else
                {
                    string str2 = OrderImportUtil.SubOrderCommentLength(strRedBackRemark + param.remark + dataTable.Rows[0]["Comment"].ToString(), 0xff);
                    db.AddInParam("Comment", str2);
                    db.ExecSQL($"Update BillIndex set Comment=@Comment Where billNumberId={num}  and billtype={erpVchType}");
                }
                db.CommitTransaction();
                this.SetRaldalinUpOrderSync(raldalinUpOrder, param, EnumUpOrderStatus.作废);
            }
            catch (WMSException exception)
            {
                db.RollbackTransaction();
                this.SetRaldalinUpOrderSync(raldalinUpOrder, param, EnumUpOrderStatus.作废异常);
                throw new WMSException(exception.ErrorCode, exception.Message);
            }
        }

        /// <summary>
        /// Runs the reversal validation procedure first and throws its message when one is
        /// returned. It then calls Gp_Zc_RedWord and treats any text in the strPTypeIDOutPut output
        /// as an error message to throw. Parameters are cleared before each procedure, so the two
        /// calls do not share inputs.
        /// </summary>
        protected virtual void RedErpDlnNdx(IDataBase db, int billNumberId, string etypeid, string billType, StopBillParam param)
        {
            db.ClearParam();
            db.AddInParam("nBillID", billNumberId);
            db.AddInParam("nBillType", billType);
            DataTable dataTable = db.GetDataTableByProc("Gp_RedWordValidateTip");
            if ((dataTable != null) && ((dataTable.Rows.Count > 0) && !dataTable.Rows[0]["msg"].ToStringIfNull("").IsNullOrEmpty()))
            {
                throw new WMSException(-1, dataTable.Rows[0]["msg"].ToStringIfNull(""));
            }
            db.ClearParam();
            db.AddInParam("nBillID", billNumberId);
            db.AddInParam("redreason", strRedBackRemark + param.remark);
            db.AddInParam("EtypeID", etypeid);
            db.AddInParam("billType", billType);
            db.AddInParam("IsRepairBill", 0);
            db.AddInOutParam("strPTypeIDOutPut", DbType.String, 500, "");
            db.AddReturnParam();
            db.ExecProc("Gp_Zc_RedWord");
            string outParamValue = db.GetOutParamValue<string>("strPTypeIDOutPut");
            if (!outParamValue.IsNullOrEmpty())
            {
                throw new WMSException(-1, outParamValue);
            }
        }

        public override Dictionary<string, int> GetAllOrderCountByDateTime(IDataBase db, DateTime start, DateTime end)
        {
            // Sale bills are counted per month ("yyyy-MM" from style 23 cut to 7 characters).
            // Bills linked to RaldalinNewOrder are left out. Both dates are inclusive by day.
            string sql = @"select CONVERT(varchar(7),BillDate, 23) as [date],count(1) as [count] 
                            from BillIndex a
                            where BillType=11 
                            and BillDate >= '" + start.ToString("yyyy-MM-dd") + "' and BillDate <= '" + end.ToString("yyyy-MM-dd") + "'\r\n                            and not exists (select 1 from RaldalinNewOrder where a.BillCode=erpOrderNo)\r\n                            group by CONVERT(varchar(7),BillDate, 23);";
            // The month text is the dictionary key. The query groups by that text, so every key is
            // unique for ToDictionary.
            return db.GetDataTable(sql).ToDictionary<string, int>(k => k["date"].ToString(), v => v["count"].ToInt32IfNull(0));
        }

        /// <summary>
        /// Audits a sale bill when the config allows automatic posting and either a bill id or a
        /// bill code is given; the id is used when it is positive. Gp_Auditing runs with the bill's
        /// own etypeId as checker and operator, and GP_BatchPassPT follows. The bill's draft flag
        /// is read again afterwards: a cleared flag records a success message on the order, a set
        /// flag records a failure message.
        /// </summary>
        public virtual void toPass(IDataBase db, RaldalinConfig cfg, string billCode, int billId)
        {
            if (!this.isPassBill(cfg))
            {
                return;
            }
            if (string.IsNullOrEmpty(billCode) && (billId <= 0))
            {
                return;
            }
            DataTable tableReturn = null;
            if (billId > 0)
            {
                tableReturn = this.ExistsBill(db, billId, "11");
            }
            else
            {
                tableReturn = this.ExistsBill(db, billCode, "11");
            }
            if ((tableReturn == null) || (tableReturn.Rows.Count == 0))
            {
                return;
            }
            DataRow row = tableReturn.Rows[0];
            string str = row["BillNumberId"].ToString();
            string str2 = row["etypeId"].ToString();
            int num = 1;
            db.AddInParam("nBillID", str);
            db.AddInParam("szCheckMan", str2);
            db.AddOutParam("szPID", DbType.String, 0x3e8);
            db.AddInParam("chvOpID", str2);
            db.AddOutParam("KTypeID", DbType.String, 0x3e8);
            db.AddInParam("billtype", "11");
            db.AddOutParam("voucherMsg", DbType.String, 0x3e8);
            db.AddOutParam("VipCentInfo", DbType.String, 0x3e8);
            db.AddOutParam("AssetMsg", DbType.String, 0x3e8);
            db.AddOutParam("VipCardCode", DbType.String, 0x3e8);
            db.AddInParam("CommissionConfirm", num);
            db.AddOutParam("strReturnBillCode", DbType.String, 0x3e8);
            db.AddReturnParam();
            db.ExecProc("Gp_Auditing");
            string outParamValue = db.GetOutParamValue<string>("szPID");
            db.GetOutParamValue<string>("KTypeID");
            db.GetOutParamValue<string>("voucherMsg");
            db.GetOutParamValue<string>("VipCentInfo");
            db.GetOutParamValue<string>("AssetMsg");
            db.GetOutParamValue<string>("VipCardCode");
            db.GetOutParamValue<string>("strReturnBillCode");
            // The failure text is built from the szPID output and, when the procedure returns
            // "818", a fixed note about data integrity. It is shown only if the bill is still a
            // draft after both procedures.
            string str4 = db.GetReturnValue<string>();
            string str5 = "";
            if (!string.IsNullOrEmpty(outParamValue))
            {
                str5 = str5 + outParamValue;
            }
            if (str4 == "818")
            {
                str5 = str5 + "检测数据完整性时出现问题";
            }
            db.AddInParam("billnumberid", str);
            db.AddInParam("billtype", "11");
            db.ExecProc("GP_BatchPassPT");
            string sql = "select a.draft,a.BillCode,b.orderID,b.erpOrderNo from BillIndex a\r\n                            left join RaldalinNewOrder b on a.BillCode = b.erpOrderNo \r\n                            where a.BillNumberId=" + str;
            row = db.GetDataRow(sql);
            if (!row["draft"].ToString().ToBoolean(false))
            {
                new RaldalinOrderDal().UpdateMessage(db, "【订单自动过账成功】", row["orderID"].ToString(), row["BillCode"].ToString(), cfg.shopID);
            }
            else
            {
                str5 = "【订单自动过账失败】" + str5;
                new RaldalinOrderDal().UpdateMessage(db, str5, row["orderID"].ToString(), row["BillCode"].ToString(), cfg.shopID);
            }
        }

        public virtual void toSendMsg(IDataBase db, RaldalinConfig cfg, int billId, OrderIndexResult order)
        {
        }
    }
}
