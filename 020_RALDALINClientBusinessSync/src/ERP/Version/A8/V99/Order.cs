/*
 * Imports one e-commerce order into the ERP as a draft sales bill. AddErpOrder first runs checks:
 * cancellation, ERP configuration, customer mapping, excepted warehouse and line validation. It
 * then writes the header, custom header, lines, delivery fee line, order relation and payment info
 * inside one transaction. After the commit it does follow-up work: stock quantities, carrier
 * registration, a notification message and toPass. All database calls share one IDataBase, and
 * parameters are added with AddInParam just before the statement that uses them. SetStypeAtype
 * must run before addOrderIndex, because the header's settlement account comes from the AtypeId it
 * sets.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.SDK.BelvaLix;
using RALDALIN.SDK.JalveVan;
using RALDALIN.Client.Business.Sync.RALDALIN;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V99
{
    public class Order : V989.Order
    {
        /// <summary>
        /// Uses the connection already held on the config when there is one; otherwise it opens one
        /// by the shop ID as a string.
        /// </summary>
        protected virtual IDataBase getCurrentDB(RaldalinConfig cfg)
        {
            if (cfg.currentDB != null)
                return (IDataBase)cfg.currentDB;
            else
                return DataBaseHelper.GetDB(cfg.shopID.ToString());
        }
        /// <summary>
        /// Returns "" when the order is cancelled or its bill code already exists, "1" when
        /// imported or excluded by warehouse, and "0" on any logged failure or exception.
        /// </summary>
        public override string AddErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order, string ErpOrderNo)
        {
            RALDALINOrderLogDal logDal = new RALDALINOrderLogDal();
            RaldalinOrderDal orderDal = new RaldalinOrderDal();
            var db = getCurrentDB(cfg);
            try
            {
                // A cancelled order is skipped silently, with no log entry and an empty result.
                if (orderDal.IsCancel(db, order.orderID, cfg.shopID))
                    return "";
                // Without an ERP configuration nothing can be mapped, so the order is logged at
                // level 2 and reported as "0".
                var erpOrderCfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                if (erpOrderCfg == null)
                {
                    logDal.addLog(cfg.shopID, JobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0", db);
                    return "0";
                }

                // The customer mapping overrides both business-unit IDs only when it carries a
                // non-empty BtypeID; otherwise the configured defaults stay.
                var btype = SyncFactory.GetCustomer(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg, order);
                if (btype != null)
                {
                    if (!string.IsNullOrEmpty(btype.BtypeID))
                    {
                        erpOrderCfg.BTypeId = btype.BtypeID;
                        erpOrderCfg.BTypeId2 = btype.BtypeID2;
                    }
                }
                var ret = "";

                // 由于ECShop的生成订单脚本会写最近2小时的订单，EC订单CreateTime为时间格式：2015-11-19 01:00:00
                order.createTime = order.createTime.ToDateTimeIfNull(new DateTime()).ToString("yyyy-MM-dd 00:00:00.000");         
                // With no mapped customer, or a card value that does not convert, VipCardID
                // becomes -1.
                erpOrderCfg.VipCardID = btype?.VipCardID.ToInt32IfNull(-1) ?? -1;
                // GetOrderErpCfg may return a different configuration object, so CargoID is
                // derived afterwards from its final KTypeId.
                erpOrderCfg = OrderImportUtil.GetOrderErpCfg(db, erpOrderCfg, btype, cfg, order);
                erpOrderCfg.CargoID = GetCurrentCargoID(db, erpOrderCfg.KTypeId);
                // Excluded orders still get a relation and a sync tag, so they are marked as
                // handled, but no bill is created; the result is "1" with an info-level log.
                if (OrderImportUtil.CheckExceptWarehouse(cfg, erpOrderCfg, order.StorageId))
                {
                    orderDal.addRelation(db, cfg, order);
                    orderDal.UpdateSyncTag(db, order.orderID, cfg.shopID);
                    logDal.addLog(cfg.shopID, JobbatchId, order, "订单处于例外仓库中，已排除", 1, "", db);
                    return "1";
                }
                // Line validation runs before the transaction starts, so a rejected order leaves
                // nothing to roll back.
                string errorStr = checkOrderDetail(db, cfg, erpOrderCfg, order.orderItems);
                if (!string.IsNullOrEmpty(errorStr))
                {
                    logDal.addLog(cfg.shopID, JobbatchId, order, errorStr, 2, "0", db);
                    return "0";
                }

                // Must precede addOrderIndex, which writes erpOrderCfg.AtypeId into the header
                // when the order counts as paid.
                SetStypeAtype(db,cfg,order.payName, erpOrderCfg);
                // Every write from here to CommitTransaction rolls back together if any step
                // reports an error.
                db.BeginTransaction();
                int orderIndexId = addOrderIndex(db, cfg, erpOrderCfg, order, ErpOrderNo);

                // -1 means ExistsBill already found this bill code, so the order is treated as
                // imported before: roll back and return "" without logging.
                if (orderIndexId == -1)
                {
                    db.RollbackTransaction();
                    return "";
                }
                // Covers 0, which is returned when the NOT EXISTS guard suppressed the insert and
                // SCOPE_IDENTITY gave null.
                if (orderIndexId < 1)
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", 2, "0", db);
                    return "0";
                }
                if (!AddOrderIndexCustom(db, cfg, orderIndexId, order))
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, order, "导入自定义表头失败", 2, "0", null);
                    return "0";
                }
                // Lines get the order date already truncated to midnight, parsed back to a
                // DateTime, with a default DateTime when parsing fails.
                ret = addOrderDetail(db, cfg, erpOrderCfg, orderIndexId, order.orderItems, order.createTime.ToDateTimeIfNull(new DateTime()));
                if (!string.IsNullOrEmpty(ret))
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, order, ret, 2, "0", db);
                    return "0";
                }
                // The delivery fee is written as its own line, after the product lines and under
                // the same header id.
                ret = addOrderDetailDlyFee(db, cfg, erpOrderCfg, orderIndexId, order, order.createTime.ToDateTimeIfNull(new DateTime()));
                if (!string.IsNullOrEmpty(ret))
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, order, ret, 2, "0", db);
                    return "0";
                }

                // Links the order to ErpOrderNo; a false result undoes the header and all lines.
                if (!new RaldalinOrderDal().addRelation(db, cfg, order, ErpOrderNo))
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", 2, "0", db);
                    return "0";
                }
                
                // Payment info is the last write inside the transaction; a non-empty result is an
                // error message that rolls back everything.
                ret = addOrderPayInfo(db, cfg, erpOrderCfg, orderIndexId, order);
                if (!string.IsNullOrEmpty(ret))
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, order, ret, 2, "0", db);
                    return "0";
                }
                // The success log is written before CommitTransaction is called.
                logDal.addLog(cfg.shopID, JobbatchId, order, "导入订单成功", 1, ErpOrderNo, db);
                db.CommitTransaction();
                //更新库存统计表

                QtyCalc(db, orderIndexId, "+", billtype);
                // These steps run after the commit. MaintainCarriageUnit and OrderMessageRemind
                // swallow their own exceptions; an exception from QtyCalc or toPass reaches the
                // catch below, which returns "0".
                MaintainCarriageUnit(db, order);
                OrderMessageRemind(db, order,cfg, orderIndexId);
                toPass(db,cfg, "", orderIndexId);
                return "1";
            }
            catch (Exception ex)
            {
                // Rolls back, logs the message at level 3 and writes an error trace, then falls
                // through to return "0".
                db.RollbackTransaction();
                logDal.addLog(cfg.shopID, JobbatchId, order, "导入订单引发异常:" + ex.Message, 3, "0", db);
                writelog("导入订单引发异常", cfg, ex);

            }
            finally
            {
                // Runs on every path, including the early returns inside the try.
                db.DestroyTransaction();
            }
            return "0";
        }

        /// <summary>
        /// Writes an error-level log captioned with the shop ID; the stack trace is added only when
        /// an exception is passed.
        /// </summary>
        protected void writelog(string msg, RaldalinConfig cfg, Exception ex = null)
        {
            var log = LogHelper.GetLogger();
            log.Caption = "下载单据出错 shop:" + cfg.shopID.ToString();
            log.Content.AppendNewLine(msg);
            if (ex != null)
            {
                log.WriteTraceLog(ex);
            }
            log.WriteLog(LogType.Error);
        }

        /// <summary>
        /// Returns -1 when the bill code already exists, the new BillIndex identity on insert, or 0
        /// when the guarded insert wrote nothing.
        /// </summary>
        public override int addOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, string ErpOrderNo = "")
        {
            string BillCode = ErpOrderNo;
            // With no ERP number supplied, the bill code is generated from the order ID and shop
            // ID.
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                BillCode = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);
            }
            // A pre-check against the bill type; the NOT EXISTS clause in the SQL repeats it for
            // rows inserted after this check.
            DataTable dt = ExistsBill(db, BillCode, billtype);
            if (dt != null && dt.Rows.Count > 0)
                return -1;
            string sql = @"
                        INSERT  INTO [BillIndex] ( [btypeid], [etypeid], [ktypeid], [BillDate], [Billcode], [billtype], [totalmoney],
                                                   [totalinmoney], [totalqty], [period], [Checke], [RedWord], [comment], [explain], [Tax],
                                                   [OrderId], [waybillcode], [TEL], [DtypeId], STypeID, ifcheck, ptypeid, ktypeid2, vipCZMoney, VipCardID,
                                                   ktypeid3, checkTime, IfAudit, Assessor, Audit_explain, OtherInOutType, alertday, atypeid,
                                                   draft, CID, DealBTypeID, Ntotalmoney, ATypeID1, Rate,preferencemoney,NPreferenceMoney,ntotalinmoney,UF5,
                                                   AssetBusinessTypeId,BillTime,Transporterid,PosId,
                                                   FeeDeductType,IsNeedTransport,TransportId,DeliveryAddress)
                        select * from ( select @btypeid as c1, @etypeid as c2, @ktypeid as c3, @BillDate as c4, @Billcode as c5, @billtype as c6, @totalmoney as c7, 
                                    @totalinmoney as c8, @totalqty as c9, @period as c10,
                                  @Checke as c11, @RedWord as c12, @Comment as c13, @explain as c14, @Tax as c15, @OrderId as c16, @WayBillCode as c17, @TEL as c18,
                                @DtypeId as c19, @STypeID as c20, @ifcheck as c21,
                                  @ptypeid as c22, @ktypeid2 as c23, @vipCZMoney  as c24, @VipCardID as c24_1, @ktypeid3  as c25, @checkTime  as c26, @IfAudit  as c27, @Assessor  as c28, @Audit_explain  as c29, @OtherInOutType  as c30,
                                  @alertday  as c31, @atypeid  as c32, @draft  as c33, @CID  as c34, @DealBTypeID  as c35, @Ntotalmoney  as c36, @atypeid1  as c37, 1  as c38,@preferencemoney  as c39,@NPreferenceMoney  as c40,@ntotalinmoney  as c41,@UF5 as c42,
                                  0 as AssetBusinessTypeId,@BillTime as c44,null as Transporterid,@PosId as c46,
                                  @FeeDeductType as c47,@IsNeedTransport as c48,@TransportId as c49,@DeliveryAddress as c50)a
                        where Not EXISTS(select billcode from BillIndex where (BillCode=@Billcode or UF5=@UF5) and BillType=@billtype);";
            // The INSERT is guarded by NOT EXISTS on BillCode or UF5, so a concurrent duplicate
            // inserts nothing; SCOPE_IDENTITY() then returns null, read as 0, and the
            // caller treats anything below 1 as a failed import.
            sql += @"select SCOPE_IDENTITY();";


            string period = GetPeriod(db);
            // The comment and the joined address are each cut to 255 characters to fit their
            // columns.
            string comment = OrderImportUtil.GetCommentStr(index, cfg, 255);
            // The address is province, city, district, street and detail joined with no
            // separators.
            string address = OrderImportUtil.SubOrderCommentLength(index.addProvince + index.addCity + index.addDistrict + index.addStreet + index.addAddr, 255);

            // The second account column is looked up from the organisation type and the bill type.
            string atypeid = GetAtypeid(db, erpcfg.STypeId, billtype);
            //增加仓位
            string cargoid = erpcfg.CargoID;
            // The alert-day value comes from BTypeId2, which is also written as the header's
            // btypeid.
            int alertday = GetAlertday(db, erpcfg.BTypeId2, "");

            db.AddInParam("totalinmoney", 0);
            db.AddInParam("ntotalinmoney", 0);
            // 零售单非同步支付的设置为未收取
            db.AddInParam("atypeid", ABillImportUtil.ValidateIsDownPayByBiz(cfg, index) ? erpcfg.AtypeId : "");
            db.AddInParam("BillCode", BillCode);
            db.AddInParam("BillDate", index.createTime);
            db.AddInParam("BillType", billtype);
            db.AddInParam("Explain", BillCode);
            db.AddInParam("Comment", comment);
            // The header's btypeid takes BTypeId2, while DealBTypeID further down takes BTypeId;
            // the customer mapping sets both.
            db.AddInParam("BtypeId", erpcfg.BTypeId2);
            db.AddInParam("EtypeId", erpcfg.ETypeId);
            db.AddInParam("Ktypeid", erpcfg.KTypeId);
            db.AddInParam("STypeID", erpcfg.STypeId);
            // The Checke column is filled from the second employee ID.
            db.AddInParam("Checke", erpcfg.EtypeId2);
            db.AddInParam("Period", period);
            db.AddInParam("RedWord", "0");
            db.AddInParam("DtypeId", erpcfg.DTypeId);
            db.AddInParam("draft", true);
            db.AddInParam("TEL", index.dlyCorpName);
            db.AddInParam("PackWay", "");
            db.AddInParam("Tax", "0");
            db.AddInParam("OrderId", 0);
            db.AddInParam("waybillcode", index.waybill);

            // The helper derives the fee, total money and total quantity from the order; each
            // amount goes to both the plain and the N-prefixed column.
            var ixsaVanOrderIndex = new IxsaVanOrderIndexHelper(cfg, erpcfg, index);
            db.AddInParam("preferencemoney", ixsaVanOrderIndex.fee);
            db.AddInParam("NPreferenceMoney", ixsaVanOrderIndex.fee);

            db.AddInParam("totalmoney", ixsaVanOrderIndex.totalmoney);
            db.AddInParam("Ntotalmoney", ixsaVanOrderIndex.totalmoney);
            db.AddInParam("totalqty", ixsaVanOrderIndex.itemsQty);
            db.AddInParam("ifcheck", "f");
            db.AddInParam("ptypeid", "");
            db.AddInParam("ktypeid2", "");
            db.AddInParam("ktypeid3", "");
            db.AddInParam("vipCZMoney", 0);
            // Any non-positive card ID is stored as -1; for example, 0 becomes -1 and 15 stays 15.
            int Vipcard = erpcfg.VipCardID > 0 ? erpcfg.VipCardID : -1;
            db.AddInParam("VipCardID", Vipcard);
            db.AddInParam("checkTime", DateTime.Now);
            db.AddInParam("IfAudit", "");
            db.AddInParam("Assessor", "");
            db.AddInParam("Audit_explain", BillCode);
            db.AddInParam("OtherInOutType", "-1");
            db.AddInParam("alertday", alertday);
            db.AddInParam("CID", 1);
            db.AddInParam("DealBTypeID", erpcfg.BTypeId);
            db.AddInParam("atypeid1", atypeid);
            // UF5 repeats the bill code, so the NOT EXISTS guard finds an earlier import by either
            // column.
            db.AddInParam("UF5", BillCode);
            // BillTime holds only the current time of day, because BillDate carries the order date
            // set to midnight.
            db.AddInParam("BillTime", DateTime.Now.ToString("HH:mm:ss"));
            db.AddInParam("PosId", 0);
            db.AddInParam("FeeDeductType", 0);
            db.AddInParam("IsNeedTransport", 0);
            db.AddInParam("TransportId", "");
            db.AddInParam("DeliveryAddress", address);
            // A null identity becomes 0, which the caller handles as a failed import.
            return (db.ExecSQLReturnObj(sql)).ToInt32IfNull(0);
        }

        /// <summary>
        /// Registers the order's delivery company in CarriageUnit through the QP_DealCarriageUnit
        /// procedure, unless a row with its code already exists. Any error is swallowed so the
        /// committed import is not affected.
        /// </summary>
        public virtual void MaintainCarriageUnit(IDataBase db, OrderIndexResult order)
        {
            try
            {
                string sqlExist = "select count(0) from CarriageUnit c where c.usercode=@usercode";
                db.AddInParam("usercode", order.dlyCorpCode);
                // A count above 0 means the carrier code is already known, so nothing is added.
                if (db.GetString(sqlExist).ToInt32IfNull(0) > 0)
                {
                    return;
                }
                string mSPName = "QP_DealCarriageUnit";
                db.AddInParam("id", "");
                db.AddInParam("usercode", order.dlyCorpCode);
                db.AddInParam("fullname", order.dlyCorpName);
                db.AddInParam("optype", "a");
                db.ExecProc(mSPName);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Inserts a notification into IM_Message_NoSocket naming the employee tied to cfg.Erec as
        /// both sender and receiver. A missing employee leaves those fields null, and errors are
        /// swallowed.
        /// </summary>
        public virtual void OrderMessageRemind(IDataBase db, OrderIndexResult order, RaldalinConfig cfg, int orderIndexId, string erpOrderNo = "")
        {
            try
            {
                var config = new Config();

                var eTypeInfo = config.GetEmployeeInfoByErec(db, cfg.Erec);
                string BillCode = erpOrderNo;
                // When erpOrderNo is empty, as in the call from AddErpOrder, the bill code is
                // built again from the order ID and shop ID.
                if (string.IsNullOrEmpty(erpOrderNo))
                {
                    BillCode = OrderImportUtil.getErpNumber(order.orderID, cfg.shopID);
                }
                string sql = @"INSERT INTO IM_Message_NoSocket ([Title],[Content],[TypeID],[BillCode],[BillType],[SenderID],[SenderName],[ReceiverID],[ReceiverName],[MessageType],[CreateDate],[IsRead],[SenderIP],[ReceiverIP],[BillNumberId])
                              VALUES (@Title,@Content,@TypeID,@BillCode,@BillType,@SenderID,@SenderName,@ReceiverID,@ReceiverName,@MessageType,@CreateDate,@IsRead,@SenderIP,@ReceiverIP,@BillNumberId) ";

                string message = "系统提示：\r\n";
                message += "                             " + eTypeInfo?.EFullName + " 开了一张单据编号为【" + BillCode + "】的销售出库单";

                db.AddInParam("Title", "");
                db.AddInParam("Content", message);
                db.AddInParam("TypeID", "");
                db.AddInParam("BillCode", BillCode);
                db.AddInParam("BillType", billtype);
                db.AddInParam("SenderID", eTypeInfo?.EtypeID);
                db.AddInParam("SenderName", eTypeInfo?.EFullName);
                db.AddInParam("ReceiverID", eTypeInfo?.EtypeID);
                db.AddInParam("ReceiverName", eTypeInfo?.EFullName);
                db.AddInParam("MessageType", 0);
                db.AddInParam("CreateDate", DateTime.Now);
                db.AddInParam("IsRead", 0);
                db.AddInParam("SenderIP", NetHelper.WANIP);
                db.AddInParam("ReceiverIP", "");
                // BillNumberId links the message to the BillIndex row created by addOrderIndex.
                db.AddInParam("BillNumberId", orderIndexId);
                db.ExecSQL(sql);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Chooses erpCfg.AtypeId. A salesperson-to-account mapping from ExtInfo is tried first,
        /// when that mode is selected. The payment-name mapping table comes next. If neither yields
        /// an ID, the existing value is kept.
        /// </summary>
        public virtual void SetStypeAtype(IDataBase db, RaldalinConfig cfg, string payName, RaldalinConfigErp erpCfg)
        {
            string aTypeId = string.Empty;
            string sql = string.Empty;
            // A missing ExtInfo, keyword or value yields null, which fails the check below and
            // falls through to the payment-name lookup.
            var extAutoSelectType = cfg.ExtInfo?.FirstOrDefault(x =>
                                            x.KeyWord == EnumIdentification.配置自动选择组织职员方式.ToString())?
                                            .KeyValue?.ToEnum(AutoSelectStypeByEType.根据以下配置匹配);
            //根据销售员匹配账户
            if(extAutoSelectType==AutoSelectStypeByEType.根据以下配置匹配)
            {
                // The mapping is a JSON list; the first entry whose sTypeId equals the configured
                // organisation type is used.
                var extSetStypeMapAtype = cfg.ExtInfo.FirstOrDefault(c =>
                                                    c.KeyWord == EnumIdentification.配置职员匹配账户TypeIDs.ToString())?
                                                    .KeyValue?.ParseFormJson<List<StypeAtypeModel>>();
                var matchData = new StypeAtypeModel();
                if (extSetStypeMapAtype != null && extSetStypeMapAtype.Count() > 0)
                {
                    matchData = extSetStypeMapAtype.FirstOrDefault(d => d.sTypeId == erpCfg.STypeId);
                }

                // A non-blank match wins and returns, so the payment-name mapping is not
                // consulted.
                if (matchData != null && !matchData.aTypeId.IsNullOrWhiteSpace())
                {
                    erpCfg.AtypeId = matchData.aTypeId;
                    return;
                }
            }                                               

            // A blank payment name leaves AtypeId unchanged.
            if (!string.IsNullOrWhiteSpace(payName))
            {
                db.AddInParam("payName", payName);
                // The payment name goes in as a parameter, and the shop ID is concatenated into
                // the SQL text.
                sql = "select ErpAID from RaldalinAtypeRelations where EcShopAName = @payName and ShopId=" + cfg.shopID;
                aTypeId = db.GetString(sql);
                // An empty lookup result leaves the earlier AtypeId in place.
                if (!string.IsNullOrWhiteSpace(aTypeId))
                {
                    erpCfg.AtypeId = aTypeId;
                }

            }
        }

    }
}
