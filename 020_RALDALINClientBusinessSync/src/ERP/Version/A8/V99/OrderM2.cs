/*
 * Imports one downloaded online order into the A8 ERP database as a sales order. AddErpOrder
 * resolves the ERP settings and customer, picks a settlement account through SetStypeAtype, then
 * writes the header, header extras, detail lines, delivery-fee line, order relation and payment
 * inside one transaction. On the first failure it rolls back and logs. After commit it runs audit,
 * quantity, carriage-unit and message steps outside the transaction. The methods add named
 * parameters to the shared IDataBase and clear them with ClearParam between consecutive
 * statements.
 */
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data;
using System.Linq;
using System.Text;




namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V99
{
    #region 订单
    /// <summary>
    /// Extends the V989 order importer, overriding AddErpOrder and adding virtual helpers that it
    /// calls.
    /// </summary>
    public class OrderM2: global::RALDALIN.Client.Business.Sync.ERP.Version.A8.V989.OrderM2
    {
        /// <summary>
        /// Uses the connection already carried in the config when it is an IDataBase; otherwise
        /// opens the database registered for the shop, keyed by the shop ID as a string.
        /// </summary>
        protected virtual IDataBase getCurrentDB(RaldalinConfig cfg)
        {
            if (cfg.currentDB is IDataBase currentDB)
            {
                return currentDB;
            }
            return DataBaseHelper.GetDB(cfg.shopID.ToString());
        }

        /// <summary>
        /// Returns "1" when the order is imported or skipped for an excluded warehouse, and "0" on
        /// any logged failure or exception. It returns "" when AddOrderIndex gives -1, which rolls
        /// back without writing a log.
        /// </summary>
        public override string AddErpOrder(RaldalinConfig cfg, int jobbatchId, OrderIndexResult order)
        {
            RALDALINOrderLogDal raldalinOrderDal = new RALDALINOrderLogDal();
            RaldalinOrderDal raldalinOrderDal1 = new RaldalinOrderDal();
            IDataBase db = getCurrentDB(cfg);
            try
            {
                RaldalinConfigErp erpCfgModel = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                // Without ERP base settings nothing is written except a failure log.
                if (erpCfgModel == null)
                {
                    raldalinOrderDal.addLog(cfg.shopID, jobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0", db);
                    return "0";
                }
                // A found customer with a BtypeID overrides the configured customer type IDs
                // before OrderImportUtil refines the settings.
                BtypeInfo customer = SyncFactory.GetCustomer(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg, order);
                if (customer != null && !string.IsNullOrEmpty(customer.BtypeID))
                {
                    erpCfgModel.BTypeId = customer.BtypeID;
                    erpCfgModel.BTypeId2 = customer.BtypeID2;
                }
                erpCfgModel = OrderImportUtil.GetOrderErpCfg(db, erpCfgModel, customer, cfg, order);
                erpCfgModel.CargoID = GetCurrentCargoID(db, erpCfgModel.KTypeId);
                // The creation time is cut to midnight of its day, and a value ToDateTimeIfNull
                // cannot convert becomes DateTime's default. The detail and delivery-fee steps
                // read this normalized value.
                order.createTime = order.createTime.ToDateTimeIfNull(default(DateTime)).ToString("yyyy-MM-dd 00:00:00.000");
                // A missing customer or a null card ID both give -1.
                erpCfgModel.VipCardID = customer?.VipCardID.ToInt32IfNull(-1) ?? -1;
                //排除仓库
                if (OrderImportUtil.CheckExceptWarehouse(cfg, erpCfgModel, order.StorageId))
                {
                    // Excluded orders are still recorded through addRelation and UpdateSyncTag,
                    // outside any transaction, and report success.
                    raldalinOrderDal1.addRelation(db, cfg, order);
                    raldalinOrderDal1.UpdateSyncTag(db, order.orderID, cfg.shopID);
                    raldalinOrderDal.addLog(cfg.shopID, jobbatchId, order, "订单处于例外仓库中，已排除", 1, "", db);
                    return "1";
                }

                // Runs before the transaction so the chosen AtypeId is set on erpCfgModel before
                // any insert reads it.
                SetStypeAtype(db, cfg, order.payName, erpCfgModel);

                // From here on each failure rolls back everything written so far, and its failure
                // log at level 2 is written after the rollback.
                db.BeginTransaction();
                int orderindexID = this.AddOrderIndex(db, cfg, order, erpCfgModel, "");//订单主表
                // -1 is handled apart from other values below 1: it rolls back and returns an
                // empty string with no log.
                if (orderindexID == -1)
                {
                    db.RollbackTransaction();
                    return "";
                }
                if (orderindexID < 1)
                {
                    db.RollbackTransaction();
                    raldalinOrderDal.addLog(cfg.shopID, jobbatchId, order, "订单导入失败", 2, "0", db);
                    return "0";
                }
                if (!this.AddOrderIndexCustom(db, cfg, orderindexID, order))
                {
                    db.RollbackTransaction();
                    raldalinOrderDal.addLog(cfg.shopID, jobbatchId, order, "导入订单优惠金额失败", 2, "0", db);
                    return "0";
                }
                // The detail and delivery-fee steps report failure as a non-empty message, which
                // becomes the log text.
                string erroMsg = AddOrderDetail( db, cfg, erpCfgModel, orderindexID, order.orderItems, order.createTime.ToDateTimeIfNull(default(DateTime)));//订单从表
                if (!string.IsNullOrEmpty(erroMsg))
                {
                    db.RollbackTransaction();
                    raldalinOrderDal.addLog(cfg.shopID, jobbatchId, order, erroMsg, 2, "0", db);
                    return "0";
                }

                erroMsg = AddOrderDetailDlyFee(db, cfg, erpCfgModel, orderindexID, order, order.createTime.ToDateTimeIfNull(default(DateTime)));
                if (!string.IsNullOrEmpty(erroMsg))
                {
                    db.RollbackTransaction();
                    raldalinOrderDal.addLog(cfg.shopID, jobbatchId, order, erroMsg, 2, "0", db);
                    return "0";
                }

                bool rst = raldalinOrderDal1.addRelation(db, cfg, order);
                if (!rst)
                {
                    db.RollbackTransaction();
                    raldalinOrderDal.addLog(cfg.shopID, jobbatchId, order, "订单导入失败", 2, "0", db);
                    return "0";
                }

                erroMsg = addOrderPayInfo(db, cfg, erpCfgModel, orderindexID, order);
                if (!string.IsNullOrEmpty(erroMsg))
                {
                    db.RollbackTransaction();
                    raldalinOrderDal.addLog(cfg.shopID, jobbatchId, order, erroMsg, 2, "0", db);
                    return "0";
                }
                // The success log is written before commit, so it belongs to the same transaction.
                raldalinOrderDal.addLog(cfg.shopID, jobbatchId, order, "导入订单成功", 1, "", db);
                db.CommitTransaction();

                // These steps run after commit and their outcomes are not checked, although an
                // exception from one still reaches the catch block below.
                erroMsg = AddAuditProcess(db, orderindexID, erpCfgModel, cfg);
                QtyCalc(db, orderindexID, "+");
                MaintainCarriageUnit(db, order);
                OrderMessageRemind(db, order, cfg, orderindexID);
                return "1";
            }
            catch (Exception ex)
            {
                // Level 3 marks exceptions; writelog also records the exception trace.
                db.RollbackTransaction();
                raldalinOrderDal.addLog(cfg.shopID, jobbatchId, order, "导入订单引发异常:" + ex.Message, 3, "0", db);
                writelog("导入订单引发异常", cfg, ex);
                return "0";
            }
            finally {
                // Runs on every path, including the early returns taken before the transaction
                // began.
                db.DestroyTransaction();
            }
            
        }

        /// <summary>
        /// Writes one error-level entry whose caption carries the shop ID; the exception trace is
        /// added only when one is passed.
        /// </summary>
        protected void writelog(string msg, RaldalinConfig cfg, Exception ex = null)
        {
            ILog myLogger = LogHelper.GetLogger();
            myLogger.Caption = "下载单据出错 shop:" + cfg.shopID;
            myLogger.Content.AppendNewLine(msg);
            if (ex != null)
                myLogger.WriteTraceLog(ex);
            myLogger.WriteLog(LogType.Error);
        }

        /// <summary>
        /// 物流公司档案建立
        /// </summary>
        /// <param name="db"></param>
        public virtual void MaintainCarriageUnit(IDataBase db,OrderIndexResult order) {
            // Creates the carrier record through QP_DealCarriageUnit with optype "a" only when no
            // CarriageUnit row has the order's carrier code. Any exception is swallowed, so a
            // failure here leaves the import result unchanged.
            try
            {
                var strSqlInfo = $@"select count(0) from CarriageUnit c where c.usercode=@usercode";
                db.AddInParam("usercode", order.dlyCorpCode);
                var dataInfo = db.GetDataRow(strSqlInfo);
                // A null row or a count of 0 falls through to creation.
                if (dataInfo != null && dataInfo[0].ToInt32IfNull(0) > 0)
                {
                    return;
                }
                db.ClearParam();
                string execProcName = "QP_DealCarriageUnit";
                db.AddInParam("id", "");
                db.AddInParam("usercode", order.dlyCorpCode);
                db.AddInParam("fullname", order.dlyCorpName);
                db.AddInParam("optype", "a");
                db.ExecProc(execProcName);
            }
            catch (Exception) {
                
            }
        }

        /// <summary>
        /// Returns null when the business setting says no payment is downloaded for this order, or
        /// when both writes succeed. Otherwise it returns an error message for AddErpOrder to log.
        /// </summary>
        public virtual string addOrderPayInfo(IDataBase db, RaldalinConfig cfg,RaldalinConfigErp erpcfg, int indexId, OrderIndexResult order)
        {
            if (!ABillImportUtil.ValidateIsDownPayByBiz(cfg, order))
            {
                return null;
            }

            // Called with the order's pay name before erpcfg.AtypeId is read below.
            A8ABillHelper.InitAtypeIdByEcName(db, cfg, erpcfg, order.payName);

            // Sets the header's customer totals to the order's final fee and its account to
            // AtypeId.
            db.AddInParam("BillNumberId", indexId);
            db.AddInParam("CustomerTotal", order.finalFee);
            db.AddInParam("NCustomerTotal", order.finalFee);
            db.AddInParam("ATypeID", erpcfg.AtypeId);

            var orderSql = $@"update  OrderIndex set 
                                    CustomerTotal=@CustomerTotal, 
                                    NCustomerTotal=@NCustomerTotal, 
                                    ATypeID=@ATypeID 
                                    where BillNumberId=@BillNumberId";
            if (!db.ExecSQL(orderSql))
            {
                return "导入订单主表收款金额出错!";
            }

            // The header update's parameters are cleared so they are not sent to the procedure.
            db.ClearParam();
            // A null final fee becomes 0 here, an empty AtypeId becomes 1 and an empty Billtype
            // becomes 300.
            db.AddInParam("Total", order.finalFee.ToDecimalIfNull(decimal.Zero));
            db.AddInParam("NTotalMoney", order.finalFee.ToDecimalIfNull(decimal.Zero));
            db.AddInParam("BillNumberID", indexId);
            db.AddInParam("atypeid", erpcfg.AtypeId.ToInt32IfNullOrEmpty(1));
            db.AddInParam("comment", "");
            db.AddInParam("vipcardid", null);
            db.AddInParam("tradeno", "");
            db.AddInParam("paytype", 0);
            db.AddInParam("billtype", Billtype.ToInt32IfNullOrEmpty(300));
            db.AddInParam("yhtype", 0);
            db.AddInParam("couponcode", "");
            db.AddInParam("viptotal", 0);

            // A failure of the procedure, a negative return value, is reported to the caller.
            db.AddReturnParam();
            db.ExecProc("Gp_InsertMultAtype");
            if (db.GetReturnValue<int>() < 0)
            {
                return "导入订单支付方式出错!";
            }

            return null;
        }

        #region  从订单上的支付方式，抓取对应的ERP中的结算方式编码
        /// <summary>
        /// Chooses erpCfg.AtypeId in two stages. When the AutoSelectStypeByEType mode is Custom, it
        /// first tries a custom JSON mapping keyed by STypeId. It then looks up the pay name in
        /// RaldalinAtypeRelations for this shop. If neither yields a value, AtypeId is left as it
        /// was.
        /// </summary>
        public virtual void SetStypeAtype(IDataBase db, RaldalinConfig cfg, string payName,RaldalinConfigErp erpCfg) {
            RaldalinExtConfig extConfig = cfg.ExtInfo?.FirstOrDefault(x => x.KeyWord == EnumIdentification.AutoSelectStypeByEType.ToString());
            // With no such ext entry selectMode is null, so only the pay-name lookup runs.
            var selectMode = extConfig?.KeyValue?.ToEnum(AutoSelectStypeByEType.Custom);
            if (AutoSelectStypeByEType.Custom == selectMode)//若是选择的是自定义选择模式，则采用对应的客户自定义的数据
            {
                RaldalinExtConfig extConfig1 = cfg.ExtInfo.FirstOrDefault(c => c.KeyWord == EnumIdentification.AutoSelectAtypeByEType.ToString());
                List<StypeAtypeModel> stypeAtypeModellist = extConfig1?.KeyValue?.ParseFormJson<List<StypeAtypeModel>>();
                StypeAtypeModel sTypeAtypeModel = new StypeAtypeModel();
                if (stypeAtypeModellist != null && stypeAtypeModellist.Count() > 0) {
                    // Example: with STypeId "5" and a list entry {sTypeId "5", aTypeId "12"},
                    // AtypeId becomes "12" and the method returns. With no match, FirstOrDefault
                    // gives null and the pay-name lookup runs.
                    sTypeAtypeModel = stypeAtypeModellist.FirstOrDefault(d => d.sTypeId == erpCfg.STypeId);
                }
                if (sTypeAtypeModel != null&&!sTypeAtypeModel.aTypeId.IsNullOrWhiteSpace()) {
                    erpCfg.AtypeId = sTypeAtypeModel.aTypeId;
                    return;
                }
            }
            if (!string.IsNullOrWhiteSpace(payName))
            {
                db.AddInParam("EcShopAName", payName);
                db.AddInParam("ShopId", cfg.shopID);
                var ret = db.GetString(@"select ErpAID from RaldalinAtypeRelations where EcShopAName = @EcShopAName and ShopId=@ShopId");
                db.ClearParam();
                // An empty result keeps the current AtypeId.
                if (!string.IsNullOrWhiteSpace(ret))
                {
                    erpCfg.AtypeId = ret;
                }
            }
        }
        #endregion

        #region 消息推送
        /// <summary>
        /// Inserts one unread message whose sender and receiver are both the employee found for
        /// cfg.Erec. The bill number is erpOrderNo or, when that is empty, one derived from the
        /// order ID and shop ID. Exceptions are swallowed.
        /// </summary>
        public virtual void OrderMessageRemind(IDataBase db, OrderIndexResult order, RaldalinConfig cfg, int orderIndexId, string erpOrderNo = "")
        {
            try
            {
                var emp = new Config().GetEmployeeInfoByErec(db, cfg.Erec);
                var erpNum = erpOrderNo;
                if (string.IsNullOrEmpty(erpOrderNo))
                {
                    erpNum = OrderImportUtil.getErpNumber(order.orderID, cfg.shopID);
                }
                var sql = @"INSERT INTO IM_Message_NoSocket ([Title],[Content],[TypeID],[BillCode],[BillType],[SenderID],[SenderName],[ReceiverID],[ReceiverName],[MessageType],[CreateDate],[IsRead],[SenderIP],[ReceiverIP],[BillNumberId])
                              VALUES (@Title,@Content,@TypeID,@BillCode,@BillType,@SenderID,@SenderName,@ReceiverID,@ReceiverName,@MessageType,@CreateDate,@IsRead,@SenderIP,@ReceiverIP,@BillNumberId) ";

                // With no employee found, the name part of the text is empty and the sender and
                // receiver fields are null.
                var content = $@"系统提示：
                             {emp?.EFullName + " 开了一张单据编号为【" + erpNum + "】的销售订单"}";
                db.AddInParam("Title", "");
                db.AddInParam("Content", content);
                db.AddInParam("TypeID", "");
                db.AddInParam("BillCode", erpNum);
                db.AddInParam("BillType", Billtype);
                db.AddInParam("SenderID", emp?.EtypeID);
                db.AddInParam("SenderName", emp?.EFullName);
                db.AddInParam("ReceiverID", emp?.EtypeID);
                db.AddInParam("ReceiverName", emp?.EFullName);
                db.AddInParam("MessageType", 0);
                db.AddInParam("CreateDate", DateTime.Now);
                db.AddInParam("IsRead", 0);
                db.AddInParam("SenderIP", NetHelper.WANIP);
                db.AddInParam("ReceiverIP", "");
                db.AddInParam("BillNumberId", orderIndexId);
                db.ExecSQL(sql);
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region 订单导入增加部分支持

        /// <summary>
        /// Assigns the configured employee to the customer type only when its etypeid is an empty
        /// string, so an existing assignment is kept. Exceptions are swallowed.
        /// </summary>
        public virtual void SetBtypeEtypeId(IDataBase db, RaldalinConfigErp erpcfg)
        {
            try
            {
                string sql = $@" update btype set  etypeid = @etypeid where typeid = @typeid and etypeid = '' ";
                db.AddInParam("etypeid", erpcfg.ETypeId);
                db.AddInParam("typeid", erpcfg.BTypeId);
                db.ExecSQL(sql);
            }
            catch (Exception)
            {
            }
        }

        #endregion
    }
    #endregion
}
