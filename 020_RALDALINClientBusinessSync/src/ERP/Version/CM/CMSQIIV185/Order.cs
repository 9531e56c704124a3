/*
 * Imports an online-store order into the ERP as a DlyNdx bill inside one database transaction.
 * addErpOrder first resolves the shop's ERP settings and the matching customer. It then calls
 * addOrderIndex to insert the bill header, the inherited addOrderDetail and addOrderDetailDlyFee
 * to add item and fee rows, and finally records the order-to-bill relation; any failure rolls all
 * of it back. The result is a string: "1" means imported, "" means the bill already exists, and
 * "0" means failed with a log entry. ImportWaveOrder gives each import of one order a new suffixed
 * bill number and turns that string into a count.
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
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV185
{
    /// <summary>
    /// Only addErpOrder, ImportWaveOrder and addOrderIndex are overridden; ExistsBill, billtype,
    /// getPeriod and the detail and fee inserts come from the inherited class chain.
    /// </summary>
    public class Order : CMSQIIV180.Order
    {
        /// <summary>
        /// 导入ERP订单
        /// </summary>
        public override string addErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order, string ErpOrderNo)
        {
            // ErpOrderNo is the bill number chosen by the caller; it is passed on to the header
            // insert, the relation record and the success log.
            RALDALINOrderLogDal olDal = new RALDALINOrderLogDal();
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                var erpBase = SyncFactory.GetConfig(cfg.shopID.ToString());
                RaldalinConfigErp erpcfg = erpBase.GetErpType(db, cfg);
                // With no ERP settings, the order counts as existing ("") if a bill with the
                // default number already exists. That number is built from orderID and the shop,
                // not from ErpOrderNo. Otherwise a configuration error is logged and "0" is
                // returned.
                if (erpcfg == null)
                {
                    //已经存在此单
                    string erpNumber = OrderImportUtil.getErpNumber(order.orderID, cfg.shopID);
                    var exitsDt = ExistsBill(db, erpNumber, billtype);
                    if (exitsDt != null && exitsDt.Rows.Count > 0)
                    {
                        return "";
                    }

                    olDal.addLog(cfg.shopID, JobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0");
                    return "0";
                }
                var Customer = SyncFactory.GetCustomer(cfg.shopID.ToString());
                // A customer matched from the store user id overrides both unit ids in the
                // settings; with no match, the configured values stay.
                BtypeInfo Fx = Customer.GetErpBtypeByEcShopUserId(db, cfg, order);
                if (Fx != null)
                {
                    erpcfg.BTypeId = Fx.BtypeID;
                    erpcfg.BTypeId2 = Fx.BtypeID2;
                }
                // GetOrderErpCfg receives Fx and may return adjusted settings, and every insert
                // from here on uses the erpcfg it returns.
                erpcfg = OrderImportUtil.GetOrderErpCfg(db, erpcfg, Fx, cfg, order);
                // The transaction starts only after the lookups, so every insert below commits or
                // rolls back together.
                db.BeginTransaction();
                // Index is the new header id, -1 when the bill number already exists, or 0 when no
                // id came back.
                var Index = addOrderIndex(db, cfg, erpcfg, order, ErpOrderNo);
                if (Index == -1)
                {
                    db.RollbackTransaction();
                    //已经存在此单
                    return "";
                }
                // Any value below 1 other than -1 is treated as a failed header insert.
                if (Index < 1)
                {
                    db.RollbackTransaction();
                    olDal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", 2, "0");
                    return "0";
                }
                else
                {
                    //商品详情
                    string msgx = addOrderDetail(db, cfg, erpcfg, Index, order.orderItems,
                        order.createTime.ToDateTimeIfNull());
                    if (!string.IsNullOrEmpty(msgx))
                    {
                        db.RollbackTransaction();
                        olDal.addLog(cfg.shopID, JobbatchId, order, msgx, 2, "0");
                        return "0";
                    }
                    msgx = addOrderDetailDlyFee(db, cfg, erpcfg, Index, order, order.createTime.ToDateTimeIfNull());
                    if (!string.IsNullOrEmpty(msgx))
                    {
                        db.RollbackTransaction();
                        olDal.addLog(cfg.shopID, JobbatchId, order, msgx, 2, "0");
                        return "0";
                    }
                    else
                    {
                        // If the relation row is not written, the header and detail rows are
                        // rolled back too, so no bill is left without a relation.
                        if (!new RaldalinOrderDal().addRelation(db, cfg, order, ErpOrderNo))
                        {
                            db.RollbackTransaction();
                            olDal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", 2, "0");
                            return "0";
                        }
                        // The success log is passed db and written before the commit, unlike the
                        // failure logs, which are written after rollback without db.
                        olDal.addLog(cfg.shopID, JobbatchId, order, "导入订单成功，ERP单据编号：" + ErpOrderNo, 1, ErpOrderNo, db);
                        db.CommitTransaction();
                        return "1";
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception anywhere in the import rolls back, is logged with its message at
                // status 3, and falls through to return "0".
                db.RollbackTransaction();
                olDal.addLog(cfg.shopID, JobbatchId, order, "导入订单引发异常:" + ex.Message, 3, "0");
            }
            return "0";
        }

        /// <summary>
        /// 导入波次订单
        /// </summary>
        public override ImportOrderResult ImportWaveOrder(RaldalinConfig cfg, OrderIndexResult order)
        {
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());

            //按已存在的订单数生成单据编号后缀
            var erpOrderCount = new RaldalinOrderDal().Count(db, cfg.shopID, order.orderID);
            // Suffixing with the Count for this shop and order gives each import its own number.
            // For example, order A100 with a Count of 2 yields getErpNumber("A100_2", shopID), and
            // a first import with Count 0 uses A100_0.
            var erpNumber = OrderImportUtil.getErpNumber(string.Format("{0}_{1}", order.orderID, erpOrderCount), cfg.shopID);
            // The full import runs under batch id 0 with the suffixed number.
            var msgx = addErpOrder(cfg, 0, order, erpNumber);
            ImportOrderResult re2 = new ImportOrderResult();
            // Each call adds exactly one to one counter: "1" adds to success, "" to
            // already-existing, and anything else to failure.
            switch (msgx)
            {
                case "1":
                    re2.successCount++;
                    break;
                case "":
                    re2.existCount++;
                    break;
                default:
                    re2.failCount++;
                    break;
            }
            return re2;
        }


        /// <summary>
        /// 添加订单信息
        /// </summary>
        public override int addOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index,
            string ErpOrderNo = "")
        {
            string number = ErpOrderNo;
            // An empty ErpOrderNo falls back to the default number built from orderID and the
            // shop.
            if (string.IsNullOrEmpty(number))
                number = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);
            // A bill with the same number and billtype makes the method return -1 before anything
            // is inserted.
            var exitsDt = ExistsBill(db, number, billtype);
            if (exitsDt != null && exitsDt.Rows.Count > 0)
            {
                //已经存在此单
                return -1;
            }

            // Columns and VALUES pair up by position, and every @name needs a matching AddInParam
            // below.
            string sql =
                 @"INSERT INTO [DlyNdx] 
	                                                                 (	 
	                                                                 [Date],
	                                                                 [number],
	                                                                 [VchType],
	                                                                 [summary], 
	                                                                 [btypeid],
	                                                                 [etypeid],
	                                                                 [ktypeid],
	                                                                 [ktypeid2],
	                                                                 [ifcheck],
	                                                                 [period],
	                                                                 [inputno],
	                                                                 [draft],
	                                                                 [redword],
                                                                     [redold],
	                                                                 [GatheringDate],
	                                                                 [projectid],
	                                                                 [ETypeID2],
	                                                                 [sourcevchcode],
	                                                                 [sourcevchtype],
	                                                                 [BillTotal],
	                                                                 [Total],
	                                                                 [Acc],
	                                                                 [UserDefined01],
	                                                                 [UserDefined02],
	                                                                 [UserDefined03],
	                                                                 [AuditLeveal],
	                                                                 [BTypeID2],
                                                                     [DifAtype],
                                                                     [settlebtypeid],
                                                                     [ParVchtype],
                                                                     [UserDefined06],
                                                                     [UserDefined07]
                                                                ) 
 
                                                                VALUES 
	                                                                (	 
	                                                                 @Date,
	                                                                 @number,
	                                                                 @VchType,
	                                                                 @summary,
	                                                           
	                                                                 @btypeid,
	                                                                 @etypeid,
	                                                                 @ktypeid,
	                                                                 @ktypeid2,
	                                                                 @ifcheck,
	                                                                 
	                                                                 @Period,
	                                                                 
	                                                                 @inputno,
	                                                                 @draft,
	                                                                 @redword,@redold,
	                                                                  
	                                                                 @GatheringDate,
	                                                                 @projectid, @ETypeID2,
	                                                                 
	                                                                 
	                                                                 @SourceVchcode,
	                                                                 @SourceVchtype,
	                                                                 @BillTotal,
	                                                                 @Total,
	                                                                 @Acc,
	                                                                 @UserDefined01,
	                                                                 @UserDefined02,
	                                                                 @UserDefined03,
	                                                                 @AuditLeveal,
	                                                                 @BTypeID2,
                                                                     @DifAtype,
                                                                     @settlebtypeid,
                                                                     @ParVchtype,
                                                                     @UserDefined06,
                                                                     @UserDefined07
                                                                );";
            // Appending select @@IDENTITY makes the batch return the identity value generated by
            // the header insert.
            sql += "select @@IDENTITY;";

            string period = getPeriod();
            // The period written is the year and month of the import run in yyyyMM, not of the
            // order date.
            period = DateTime.Now.ToString("yyyyMM");

            // The comment text is built with a 255 limit and then cut to 250.
            string summary = OrderImportUtil.GetCommentStr(index, cfg, 255);
            //2017-05-08  转单的时候因为备注内容长度变更造成超出长度 有条件的去掉部分文字
            //长度 250 
            summary = OrderImportUtil.SubOrderCommentLength(summary, 250);

            // Date is the order's creation day, or today when createTime is missing, formatted
            // yyyy-MM-dd.
            db.AddInParam("Date", index.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd"));
            db.AddInParam("Number", number);
            db.AddInParam("VchType", billtype);
            db.AddInParam("Summary", summary);

            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            db.AddInParam("ktypeid2", "");
            db.AddInParam("Period", period);
            db.AddInParam("inputno", erpcfg.EtypeInfo?.EFullName);
            db.AddInParam("draft", 1);
            db.AddInParam("redword", "F");
            db.AddInParam("RedOld", "F");

            // CMOrderIndexHelper derives the amounts from the order and settings. fee decides how
            // the check and difference fields are filled, while total goes to Total and BillTotal
            // goes to BillTotal.
            CMOrderIndexHelper Chelper = new CMOrderIndexHelper(cfg, erpcfg, index);
            decimal ZF = Chelper.fee;
            decimal fee = Chelper.total;

            db.AddInParam("Total", fee);
            // With a positive fee, ifcheck and DifAtype come from the helper's difatype. The fixed
            // fallbacks apply when Atype is null or Rec is not positive. With no fee, both fields
            // are blanked.
            if (ZF > 0)
            {
                db.AddInParam("ifcheck", Chelper.difatype.Atype ?? "0000400006");
                db.AddInParam("DifAtype", Chelper.difatype.Rec > 0 ? Chelper.difatype.Rec : 25);
            }
            else
            {
                db.AddInParam("ifcheck", "");
                db.AddInParam("DifAtype", "0");
            }

            db.AddInParam("GatheringDate", "");
            db.AddInParam("Projectid", "");
            db.AddInParam("ETypeID2", "");
            db.AddInParam("SourceVchcode", 0);
            db.AddInParam("SourceVchtype", 0);
            db.AddInParam("BillTotal", Chelper.BillTotal);
            db.AddInParam("UserDefined01", index.dlyCorpName);
            db.AddInParam("UserDefined02", "");
            // UserDefined03 repeats the bill number.
            db.AddInParam("UserDefined03", number);
            db.AddInParam("AuditLeveal", 0);
            db.AddInParam("BTypeID2", "");
            db.AddInParam("Acc", 1);
            // settlebtypeid takes BTypeId2, which the customer match may have replaced.
            db.AddInParam("settlebtypeid", erpcfg.BTypeId2);
            db.AddInParam("ParVchtype", billtype);

            //2017-09-16 订单备注
            //UserDefined06 收货地址 UserDefined07 支付方式
            string addAddr = "收货地址：" + index.addAddr;
            string recvName = "支付方式：" + index.payName;

            //收货地址 长度50 支付方式长度50
            decimal z1 = 50;
            // The 50-character limit includes the 5-character label, so at most 45 characters of
            // the address remain; a 60-character address keeps only its first 45.
            addAddr = (addAddr.Length > z1) ? addAddr.Substring(0, (int)z1) : addAddr;
            db.AddInParam("UserDefined06", addAddr);//length 限制50
            db.AddInParam("UserDefined07", recvName);

            object DlyNdxKeyID = db.ExecSQLReturnObj(sql);

            // The returned object becomes an int with 0 as the fallback, and addErpOrder treats 0
            // as a failed insert.
            return DlyNdxKeyID.ToInt32IfNull(0);
        }
    }
}
