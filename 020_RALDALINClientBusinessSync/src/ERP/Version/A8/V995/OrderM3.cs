/*
 * Turns e-shop orders into draft ERP combination sales bills and supports the later sync steps for
 * those bills. ImportOrder hands each order to MutexHelper with AddErpOrder as the delegate.
 * AddErpOrder runs its checks first, then writes everything inside one transaction: the BillIndex
 * header, one PT_Combin_SaleBill line per item, PT_Combin_SaleBillDetail rows (either combo
 * components or a mirror of the line), optional freight rows, the order relation and the payment
 * info. The detail steps pass state through the item list: addOrderDetail stores a pindexid and a
 * tax helper on each item, and addOrderDetail2 reads them. The first freight step likewise hands
 * its pindexid to the second. The other public members find orders already imported, delete draft
 * bills, read shipped lines for delivery callbacks and list orders waiting to sync.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V995
{
    /// <summary>
    /// AddErpOrder reports its outcome as a status string. "1" means the order was imported or was
    /// deliberately excluded by warehouse. "" means it was cancelled or its bill already exists.
    /// "0" means failure. ImportOrder turns these values into its counters.
    /// </summary>
    public class OrderM3 : IOrderM3
    {
        /// <summary>
        /// This bill type is written into BillIndex and used by the duplicate check, the insert
        /// guard, the account lookup, the draft delete and the unsynced-order query. It is kept as
        /// a string, and addOrderPayInfo converts it to an int for the payment procedure.
        /// </summary>
        public const string billtype = "12";

        /// <summary>
        /// Null or empty input returns all counters at zero. Otherwise each order is handled
        /// independently, so a failing order does not stop the ones after it.
        /// </summary>
        public override ImportOrderResult ImportOrder(RaldalinConfig cfg, int JobbatchId, List<OrderIndexResult> orders)
        {
            ImportOrderResult result = new ImportOrderResult();
            result.successCount = 0;
            result.failCount = 0;
            if (orders == null || orders.Count == 0)
            {
                return result;
            }

            for (int i = 0, j = orders.Count; i < j; i++)
            {
                // The delegate goes to MutexHelper.GetMutexExec together with the order id. The
                // status that call returns is compared below against AddErpOrder's "1", "" and
                // "0".
                MutexHelperAction action = AddErpOrder;

                // Each order works on its own clone of the configuration, and the same clone is
                // later passed to callEvent for that order.
                RaldalinConfig sqlConfig = (RaldalinConfig)cfg.Clone();
                var status = MutexHelper.GetMutexExec(orders[i].orderID, action, sqlConfig, JobbatchId, orders[i]);

                switch (status)
                {
                    case "1":
                        result.successCount++;
                        break;
                    // An empty status comes from cancelled orders and from bills that already
                    // exist, so these are counted as existing, not failed.
                    case "":
                        result.existCount++;
                        break;
                    default:
                        result.failCount++;
                        break;
                }


                // Existing orders count as successful for the event, so only "0" or any other
                // unexpected status is reported as a failure.
                bool isSucc = (status == "1" || status == "");
                callEvent(sqlConfig, orders[i], isSucc);
            }

            return result;

        }

        /// <summary>
        /// 返回erp中已存在的ecshop单
        /// </summary>
        public override List<RaldalinNewOrder> GetExistsOrder(IDataBase db, int shopId, List<string> orderIds)
        {
            // ToJoinSqlString joins the order ids into the text of the IN list below.
            var txt_orderids = orderIds.ToJoinSqlString();
            // The WHERE clause repeats the join condition, so the LEFT JOIN behaves like an inner
            // join. Only orders whose ERP number equals a BillIndex BillCode or UF5 are returned,
            // and the bill type is not filtered here.
            string sql = $@"select a.orderID,a.erpOrderNo 
                            from RaldalinNewOrder a 
                            LEFT JOIN BillIndex b on a.erpOrderNo=b.billcode  or a.erpOrderNo=b.UF5
                            where (a.erpOrderNo=b.billcode  or a.erpOrderNo=b.UF5)  
                            and a.orderID in ({txt_orderids}) and a.shopID='{shopId}';";
            var dt = db.GetDataTable(sql);
            // Only orderID and erpOrderNo are selected, so these are the only fields filled on the
            // returned entities.
            return dt.ToEntitiyList<RaldalinNewOrder>();

        }


        /// <summary>
        /// 导入订单
        /// </summary>
        public string AddErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order)
        {
            // This overload matches the MutexHelperAction shape. It passes an empty ErpOrderNo, so
            // addOrderIndex generates the bill code from the order id and shop id.
            return AddErpOrder(cfg, JobbatchId, order, "");
        }

        /// <summary>
        /// The checks that write nothing run first, outside any transaction: cancellation, ERP
        /// settings, customer, exception warehouse and product mapping. Every write from the header
        /// to the payment info then happens in one transaction, which is rolled back at the first
        /// failing step. The method returns "1" after commit, "" for a cancelled order or an
        /// existing bill, and "0" otherwise. Exceptions are caught, rolled back and logged, and
        /// also give "0".
        /// </summary>
        public virtual string AddErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order, string ErpOrderNo)
        {
            RALDALINOrderLogDal JobLogLib = new RALDALINOrderLogDal();
            RaldalinOrderDal orderDal = new RaldalinOrderDal();

            #region 临时代码
            // One database object serves the reads, the transaction and the log writes. That
            // includes the failure logs written just after each rollback.
            IDataBase db = getCurrentDB(cfg);
            #endregion

            try
            {
                // A cancelled order returns "" without a log entry, so ImportOrder counts it as
                // existing.
                if (orderDal.IsCancel(db, order.orderID, cfg.shopID))
                {
                    return "";
                }

                //取ERP单据设置项
                RaldalinConfigErp erpCfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                if (erpCfg == null)
                {
                    // Missing settings are logged as a failure, and nothing is written for the
                    // order.
                    JobLogLib.addLog(cfg.shopID, JobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", (int)LogLevel.Failure, "0", db);
                    return "0";
                }

                var qcCustomer = SyncFactory.GetCustomer(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg, order);

                //参数赋值
                if (qcCustomer != null && !string.IsNullOrEmpty(qcCustomer.BtypeID))
                {
                    // Only a customer with a non-empty BtypeID replaces the configured units;
                    // otherwise the configured ones stay. In addOrderIndex, BTypeId2 becomes the
                    // bill's btypeid and BTypeId its DealBTypeID.
                    erpCfg.BTypeId = qcCustomer.BtypeID;
                    erpCfg.BTypeId2 = qcCustomer.BtypeID2;
                }

                DateTime tmp_DateTime = default(DateTime);
                // createTime is rewritten in place as a string at midnight: any time on a given
                // day becomes that day at 00:00:00.000. A null or unparsable value becomes
                // DateTime's default value. Later steps parse this string back, so BillDate and
                // every pindexid use the same day.
                order.createTime = order.createTime.ToDateTimeIfNull(tmp_DateTime).ToString("yyyy-MM-dd 00:00:00.000");
                // -1 stands for no card. It is used when no customer was found or its card id is
                // null, and addOrderIndex again maps any value not above 0 to -1.
                erpCfg.VipCardID = qcCustomer != null ? qcCustomer.VipCardID.ToInt32IfNull(-1) : -1;

                // GetOrderErpCfg may return a different object, so the cargo id is set on the
                // returned settings afterwards. It is derived from the default warehouse.
                erpCfg = OrderImportUtil.GetOrderErpCfg(db, erpCfg, qcCustomer, cfg, order);
                erpCfg.CargoID = GetCurrentCargoID(db, erpCfg.KTypeId);

                //仓库是否例外
                if (OrderImportUtil.CheckExceptWarehouse(cfg, erpCfg, order.StorageId))
                {
                    // An order from an excluded warehouse gets its relation, its sync tag and a
                    // success log, but no bill. It returns "1" and counts as imported, and these
                    // writes run before any transaction is opened.
                    orderDal.addRelation(db, cfg, order);
                    orderDal.UpdateSyncTag(db, order.orderID, cfg.shopID);
                    JobLogLib.addLog(cfg.shopID, JobbatchId, order, "订单处于例外仓库中，已排除", (int)LogLevel.Success, "", db);
                    return "1";
                }

                //商品基础校验
                string strError = checkOrderDetail(db, cfg, erpCfg, order.orderItems);
                if (!string.IsNullOrEmpty(strError))
                {
                    JobLogLib.addLog(cfg.shopID, JobbatchId, order, strError, (int)LogLevel.Failure, "0", db);
                    return "0";
                }

                //业务员|结算方式
                SetStypeAtype(db, cfg, order.payName, erpCfg);

                // Everything from here to CommitTransaction forms one unit. Each failure path
                // below rolls back before it logs and returns.
                db.BeginTransaction();

                //订单主表
                int indexid = addOrderIndex(db, cfg, erpCfg, order, ErpOrderNo);
                // -1 means ExistsBill found a bill with this code. The order is treated as already
                // imported and returns "" without a log.
                if (indexid == -1)
                {
                    db.RollbackTransaction();
                    return "";
                }
                else if (indexid < 1)
                {
                    // 0 or any other value below 1 means the guarded insert added no row, or no
                    // identity came back.
                    db.RollbackTransaction();
                    JobLogLib.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", (int)LogLevel.Failure, "0", db);
                    return "0";
                }

                //组合品订单明细表
                List<ComboOrderDetailResult> details = order.orderItems.Copy<List<ComboOrderDetailResult>>();
                // The date passed here is the midnight value written above. It is used only to
                // build each line's pindexid.
                string str_exe = addOrderDetail(db, cfg, erpCfg, indexid, details, order.createTime.ToDateTimeIfNull(tmp_DateTime));
                if (!string.IsNullOrEmpty(str_exe))
                {
                    db.RollbackTransaction();
                    JobLogLib.addLog(cfg.shopID, JobbatchId, order, str_exe, (int)LogLevel.Failure, "0", db);
                    return "0";
                }

                //组合品订单子表
                str_exe = addOrderDetail2(db, cfg, erpCfg, indexid, details);
                if (!string.IsNullOrEmpty(str_exe))
                {
                    db.RollbackTransaction();
                    JobLogLib.addLog(cfg.shopID, JobbatchId, order, str_exe, (int)LogLevel.Failure, "0", db);
                    return "0";
                }

                //运费商品
                string erpPIndexId;
                // erpPIndexId stays "" when no freight line is written. addOrderDetailDlyFee2 then
                // skips on the same test, so the empty value is never used.
                str_exe = addOrderDetailDlyFee(db, cfg, erpCfg, indexid, order, order.createTime.ToDateTimeIfNull(tmp_DateTime), out erpPIndexId);
                if (!string.IsNullOrEmpty(str_exe))
                {
                    db.RollbackTransaction();
                    JobLogLib.addLog(cfg.shopID, JobbatchId, order, str_exe, (int)LogLevel.Failure, "0", db);
                    return "0";
                }

                //运费订单明细表
                str_exe = addOrderDetailDlyFee2(db, cfg, erpCfg, indexid, order, order.createTime.ToDateTimeIfNull(tmp_DateTime), erpPIndexId);
                if (!string.IsNullOrEmpty(str_exe))
                {
                    db.RollbackTransaction();
                    JobLogLib.addLog(cfg.shopID, JobbatchId, order, str_exe, (int)LogLevel.Failure, "0", db);
                    return "0";
                }

                //订单映射
                if (!new RaldalinOrderDal().addRelation(db, cfg, order, ErpOrderNo))
                {
                    // If the relation insert reports false, every row written so far for this
                    // order is rolled back.
                    db.RollbackTransaction();
                    JobLogLib.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", (int)LogLevel.Failure, "0", db);
                    return "0";
                }

                // null and "" both count as success here. This matters because addOrderPayInfo
                // returns null when it succeeds.
                str_exe = addOrderPayInfo(db, cfg, erpCfg, indexid, order);
                if (!string.IsNullOrEmpty(str_exe))
                {
                    db.RollbackTransaction();
                    JobLogLib.addLog(cfg.shopID, JobbatchId, order, str_exe, (int)LogLevel.Failure, "0", db);
                    return "0";
                }

                // ErpOrderNo is logged exactly as it was passed in, so for a generated bill code
                // the logged number is empty.
                JobLogLib.addLog(cfg.shopID, JobbatchId, order, "导入订单成功", (int)LogLevel.Success, ErpOrderNo, db);
                db.CommitTransaction();

                // The draft quantity recalculation and carrier maintenance run after the commit
                // and catch their own exceptions. So they cannot change the "1" result or undo the
                // bill.
                QtyCalc(db, indexid);

                //维护承运单位
                MaintainCarriageUnit(db, order);
                return "1";
            }
            catch (Exception ex)
            {
                // Any exception reaches this rollback, including one thrown before
                // BeginTransaction. The order is logged as failed, and the full exception goes to
                // the error log.
                db.RollbackTransaction();
                JobLogLib.addLog(cfg.shopID, JobbatchId, order, "导入订单引发异常:" + ex.Message, (int)LogLevel.Failure, "0", db);
                writelog($"shopid={cfg.shopID}-下载组合品销售出库单出错", ex.Message, ex);
            }
            return "0";


        }

        /// <summary>
        /// Returns -1 when a bill with the code already exists, the new BillNumberId on success,
        /// and 0 when the insert is skipped or returns no id. Every value goes in as a parameter on
        /// db before the single batch runs.
        /// </summary>
        public virtual int addOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, string ErpOrderNo = "")
        {
            // A caller-supplied ERP number is used as the bill code unchanged; only an empty one
            // is replaced by getErpNumber.
            string BillCode = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                //生成单据编号
                BillCode = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);
            }
            //重复判断
            var dt1 = ExistsBill(db, BillCode, billtype);
            // ExistsBill also matches the explain column. A bill whose explain equals the code
            // therefore counts as a duplicate even when its BillCode and UF5 differ.
            if (dt1 != null && dt1.Rows.Count > 0)
            {
                return -1;
            }

            #region 构造语句
            // INSERT ... SELECT with WHERE NOT EXISTS makes the duplicate test part of the insert,
            // matching BillCode or UF5 within this bill type. If such a bill appeared after
            // ExistsBill ran, no row is inserted. The literal columns fix Rate at 1,
            // AssetBusinessTypeId at 0 and Transporterid at null.
            string strSQL = @"
                        INSERT  INTO [BillIndex] ( [btypeid], [etypeid], [ktypeid], [BillDate], [Billcode], [billtype], [totalmoney],
                                                   [totalinmoney], [totalqty], [period], [Checke], [RedWord], [comment], [explain], [Tax],
                                                   [OrderId], [waybillcode], [TEL], [DtypeId], STypeID, ifcheck, ptypeid, ktypeid2, vipCZMoney, VipCardID,
                                                   ktypeid3, checkTime, IfAudit, Assessor, Audit_explain, OtherInOutType, alertday, atypeid,
                                                   draft, CID, DealBTypeID, Ntotalmoney, ATypeID1, Rate,preferencemoney,NPreferenceMoney,ntotalinmoney,UF5,
                                                   AssetBusinessTypeId,BillTime,Transporterid,PosId,
                                                   FeeDeductType,IsNeedTransport,TransportId)
                        select * from ( select @btypeid as c1, @etypeid as c2, @ktypeid as c3, @BillDate as c4, @Billcode as c5, @billtype as c6, @totalmoney as c7, 
                                    @totalinmoney as c8, @totalqty as c9, @period as c10,
                                  @Checke as c11, @RedWord as c12, @Comment as c13, @explain as c14, @Tax as c15, @OrderId as c16, @WayBillCode as c17, @TEL as c18,
                                @DtypeId as c19, @STypeID as c20, @ifcheck as c21,
                                  @ptypeid as c22, @ktypeid2 as c23, @vipCZMoney  as c24, @VipCardID as c24_1, @ktypeid3  as c25, @checkTime  as c26, @IfAudit  as c27, @Assessor  as c28, @Audit_explain  as c29, @OtherInOutType  as c30,
                                  @alertday  as c31, @atypeid  as c32, @draft  as c33, @CID  as c34, @DealBTypeID  as c35, @Ntotalmoney  as c36, @atypeid1  as c37, 1  as c38,@preferencemoney  as c39,@NPreferenceMoney  as c40,@ntotalinmoney  as c41,@UF5 as c42,
                                  0 as AssetBusinessTypeId,@BillTime as c44,null as Transporterid,@PosId as c46,
                                  @FeeDeductType as c47,@IsNeedTransport as c48,@TransportId as c49)a
                        where Not EXISTS(select billcode from BillIndex where (BillCode=@Billcode or UF5=@UF5) and BillType=@billtype);";

            // SCOPE_IDENTITY returns the id created in this batch, or null when the guarded insert
            // added nothing. ToInt32IfNull below turns that null into 0.
            strSQL += "select SCOPE_IDENTITY();";

            #endregion

            #region 输入参数
            //正常期限
            string Period = GetPeriod(db);

            //组合仓代码
            string cargoid = erpcfg.CargoID;

            //备注,限制小于255
            string strComment = OrderImportUtil.GetCommentStr(index, cfg, 255);
            // This is the settlement account linked to the salesperson type and this bill type. It
            // is empty when BillAtype has no matching row.
            string _atypeid1 = GetAtypeid(db, erpcfg.STypeId, billtype);
            //计算超期天数
            int alertday = GetAlertday(db, erpcfg.BTypeId2);

            //构造
            db.AddInParam("totalinmoney", 0);
            db.AddInParam("ntotalinmoney", 0);
            // The account id is filled only for paid orders, where payStatus is "1"; unpaid orders
            // get an empty value.
            db.AddInParam("atypeid", index.payStatus == "1" ? erpcfg.AtypeId : "");

            // Explain, Audit_explain and UF5 below all repeat BillCode. Those are the columns that
            // ExistsBill, the insert guard and GetUnSyncList match against.
            db.AddInParam("BillCode", BillCode);
            // BillDate is the midnight string that AddErpOrder wrote into createTime.
            db.AddInParam("BillDate", index.createTime);
            db.AddInParam("BillType", billtype);
            db.AddInParam("Explain", BillCode);
            db.AddInParam("Comment", strComment);
            // btypeid takes BTypeId2 and DealBTypeID takes BTypeId. With a mapped customer these
            // are its BtypeID2 and BtypeID.
            db.AddInParam("BtypeId", erpcfg.BTypeId2);
            db.AddInParam("EtypeId", erpcfg.ETypeId);
            db.AddInParam("Ktypeid", erpcfg.KTypeId);
            db.AddInParam("STypeID", erpcfg.STypeId);
            db.AddInParam("Checke", erpcfg.EtypeId2);
            db.AddInParam("Period", Period);
            db.AddInParam("RedWord", "0");
            db.AddInParam("DtypeId", erpcfg.DTypeId);
            // Bills are created as drafts. delErpOrder deletes only drafts, while GetUnSyncList
            // and GetEshopOrderDetailItem read only bills with draft=0.
            db.AddInParam("draft", true);
            db.AddInParam("TEL", index.dlyCorpName);
            db.AddInParam("PackWay", "");
            db.AddInParam("Tax", "0");
            db.AddInParam("OrderId", 0);
            db.AddInParam("waybillcode", index.waybill);

            //根据设置取总额(包括运费)
            IxsaVanOrderIndexHelper fx = new IxsaVanOrderIndexHelper(cfg, erpcfg, index);
            // fee fills both discount-money columns, and totalmoney fills both total columns. Both
            // values are computed by IxsaVanOrderIndexHelper from cfg, erpcfg and the order.
            db.AddInParam("preferencemoney", fx.fee);
            db.AddInParam("NPreferenceMoney", fx.fee);

            db.AddInParam("totalmoney", fx.totalmoney);
            db.AddInParam("Ntotalmoney", fx.totalmoney);
            db.AddInParam("totalqty", fx.itemsQty);
            db.AddInParam("ifcheck", "f");
            db.AddInParam("ptypeid", "");
            db.AddInParam("ktypeid2", "");
            db.AddInParam("ktypeid3", "");
            db.AddInParam("vipCZMoney", 0);
            // Any card id that is not above 0 is stored as -1.
            var vipCardId = erpcfg.VipCardID > 0 ? erpcfg.VipCardID : -1;
            db.AddInParam("VipCardID", vipCardId);  //考拉的会员卡类型取不到
            // checkTime and BillTime record the moment of import, not the order time. BillTime
            // holds only the time of day, for example "14:05:09".
            db.AddInParam("checkTime", System.DateTime.Now);
            db.AddInParam("IfAudit", "");
            db.AddInParam("Assessor", "");
            db.AddInParam("Audit_explain", BillCode);
            db.AddInParam("OtherInOutType", "-1");
            db.AddInParam("alertday", alertday);
            db.AddInParam("CID", 1);
            db.AddInParam("DealBTypeID", erpcfg.BTypeId);
            db.AddInParam("atypeid1", _atypeid1);
            db.AddInParam("UF5", BillCode);
            db.AddInParam("BillTime", DateTime.Now.ToString("HH:mm:ss"));
            db.AddInParam("PosId", 0);
            db.AddInParam("FeeDeductType", 0);
            db.AddInParam("IsNeedTransport", 0);
            db.AddInParam("TransportId", "");
            #endregion
            // The batch returns the identity or null. A null becomes 0, which AddErpOrder treats
            // as a failed import.
            return db.ExecSQLReturnObj(strSQL).ToInt32IfNull(0);
        }

        #region 订单详情语句


        public virtual string detailSql1
        {
            get
            {
                return @"INSERT  INTO PT_Combin_SaleBill ( billNumberID, pindexid, ptypeid, qty, SalePrice, Discount, DiscountPrice, costprice, total, TaxPrice,
                                                                TaxTotal, Comment, OrderID, IsUnit2, InputCostPrice, GoodsOrder, BackQty, GoodsCostPrice,
                                                                GoodsCostTotal, SaleTotal, Tax, KTypeID, Stypeid, ShareFee, OutFactoryDate, NSalePrice,
                                                                NSaleTotal, NDiscountPrice, NTotal, NTaxPrice, NTaxTotal, MQty, MSalePrice, MDiscountPrice,
                                                                MTaxPrice, CurMSalePrice, CurMDiscountPrice, CurMTaxPrice, ItemID, IsCombined, UnitID, MUnitID,
                                                                CargoID, TaxMoney, NTaxMoney, MUnitRate,IsGift,entryCode,ShowOrder,
                                                                NUnitID,NQty,UnitRate,IsPromotion,IsVipPoint,PriceSource,PromoType)
                                        VALUES  ( @billNumberID, @pindexid, @ptypeid, @qty, @SalePrice, @Discount, @DiscountPrice, @costprice, @total, @TaxPrice, @TaxTotal,
                                                  @Comment, @OrderID, @IsUnit2, @InputCostPrice, @GoodsOrder, @BackQty, @GoodsCostPrice, @GoodsCostTotal,
                                                  @SaleTotal, @Tax, @KTypeID, @Stypeid, @ShareFee, @OutFactoryDate, @NSalePrice, @NSaleTotal, @NDiscountPrice,
                                                  @NTotal, @NTaxPrice, @NTaxTotal, @MQty, @MSalePrice, @MDiscountPrice, @MTaxPrice, @CurMSalePrice,
                                                  @CurMDiscountPrice, @CurMTaxPrice, @ItemID, @IsCombined, @UnitID, @MUnitID, @CargoID, @TaxMoney, @NTaxMoney,
                                                  @MUnitRate,@IsGift,@entryCode,@ShowOrder,
                                                  @NUnitID,@NQty,@UnitRate,@IsPromotion,@IsVipPoint,@PriceSource,@PromoType); select @@IDENTITY;";
            }
        }

        /// <summary>
        /// Inserts one PT_Combin_SaleBillDetail row with ClearQty fixed at 0, and pindexid and
        /// combinationptypeid tie the row to its parent line. Compared with detailSql1, it has no
        /// IsPromotion, IsVipPoint or PromoType columns and adds ProduceDate, ValidDate and
        /// GoodsNumber.
        /// </summary>
        public virtual string detailSql2
        {
            get
            {
                return @"INSERT  INTO PT_Combin_SaleBillDetail ( billNumberID, pindexid, combinationptypeid, ptypeid, qty, SalePrice, Discount, DiscountPrice, costprice, total, TaxPrice,
                                                                TaxTotal, Comment, OrderID, IsUnit2, InputCostPrice, GoodsOrder, BackQty, GoodsCostPrice,
                                                                GoodsCostTotal, SaleTotal, Tax, KTypeID, Stypeid, ShareFee, OutFactoryDate, NSalePrice,
                                                                NSaleTotal, NDiscountPrice, NTotal, NTaxPrice, NTaxTotal, MQty, MSalePrice, MDiscountPrice,
                                                                MTaxPrice, CurMSalePrice, CurMDiscountPrice, CurMTaxPrice, ItemID, IsCombined, UnitID, MUnitID,
                                                                CargoID, TaxMoney, NTaxMoney, MUnitRate,ClearQty,IsGift,ProduceDate,ValidDate,GoodsNumber,entryCode,ShowOrder,
                                                                NUnitID,NQty,UnitRate,PriceSource)
                                        VALUES  ( @billNumberID, @pindexid, @combinationptypeid, @ptypeid, @qty, @SalePrice, @Discount, @DiscountPrice, @costprice, @total, @TaxPrice, @TaxTotal,
                                                  @Comment, @OrderID, @IsUnit2, @InputCostPrice, @GoodsOrder, @BackQty, @GoodsCostPrice, @GoodsCostTotal,
                                                  @SaleTotal, @Tax, @KTypeID, @Stypeid, @ShareFee, @OutFactoryDate, @NSalePrice, @NSaleTotal, @NDiscountPrice,
                                                  @NTotal, @NTaxPrice, @NTaxTotal, @MQty, @MSalePrice, @MDiscountPrice, @MTaxPrice, @CurMSalePrice,
                                                  @CurMDiscountPrice, @CurMTaxPrice, @ItemID, @IsCombined, @UnitID, @MUnitID, @CargoID, @TaxMoney, @NTaxMoney,
                                                  @MUnitRate,0,@IsGift,@ProduceDate,@ValidDate,@GoodsNumber,@entryCode,@ShowOrder,
                                                  @NUnitID,@NQty,@UnitRate,@PriceSource); select @@IDENTITY;";
            }
        }





        #endregion

        #region 添加订单明细
        /// <summary>
        /// Writes one PT_Combin_SaleBill row per item and returns "" on success, or the first error
        /// message. Warehouses and product mappings are loaded once before the loop. Each row's
        /// warehouse, cargo, tax figures and pindexid come from its own item.
        /// </summary>
        public virtual string addOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<ComboOrderDetailResult> details, DateTime BillDate)
        {
            // Loads the warehouse list for all items at once. GetKType uses it to resolve each
            // item's storage id to an ERP warehouse.
            var KType = OrderImportUtil.GetKTypeList(db, cfg, details);
            // A single lookup covers all SKUs. ptype holds the mapped products and Ext1 holds
            // their unit rows, which are filtered per product below.
            var pRelations = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details);
            var products = pRelations.ptype.ToEntitiyList<PtypeInfo>();

            var stock = SyncFactory.GetStock(cfg.shopID.ToString());
            for (int k = 0, n = details.Count; k < n; k++)
            {
                string strSql = detailSql1;

                // Find takes the first product mapped to the SKU. An item without a mapping stops
                // the whole order with a message naming that SKU.
                var p = products.Find(x => x.EcShopSkuID == details[k].skuId);
                if (p == null)
                {
                    return $"商品：【{details[k].skuName}】未设置商品对应关系";
                }
                string strPtype = p.PtypeID;

                if (string.IsNullOrEmpty(strPtype))
                {
                    return $"商品：【{details[k].skuName}】未在erp中查询到";
                }

                var _rows = pRelations.Ext1.FilterDataTable($"ptypeid='{strPtype}'");
                // Takes the product's base unit id from its unit rows, or "0" when no row matches.
                string currentPtypeUnitID = GetCurrentPtypeUnitID(_rows);
                IxsaVanOrderTaxHelper taxInfo = new IxsaVanOrderTaxHelper(details[k], pRelations, p, cfg, currentPtypeUnitID);
                // A zero unit rate stops the import before any row for this item is written.
                if (taxInfo.unitRate == 0)
                {
                    return $"商品：【{details[k].skuName}】的单位换算关系为0";
                }
                #region 输入参数

                //检查传过来的仓库是否是对应设置的仓库
                string kTypeId = OrderImportUtil.GetKType(cfg, erpcfg, KType, details[k].StorageId);
                // Cargo is looked up for each item's warehouse. GetCurrentCargoID falls back to
                // "1" when the warehouse has none.
                var cargoId = GetCurrentCargoID(db, kTypeId);

                // The pindexid joins the product id, the item index and the bill day. For example,
                // product P01 as the third item gives "P01_2_" followed by the eight-digit date.
                // It ties this line to its PT_Combin_SaleBillDetail rows.
                var pindexid = $"{strPtype}_{k}_{BillDate.ToString("yyyyMMdd")}";

                db.AddInParam("pindexid", pindexid);

                //进价
                db.AddInParam("GoodsCostPrice", -1);

                db.AddInParam("CargoID", cargoId);
                db.AddInParam("entryCode", "");

                db.AddInParam("MUnitID", taxInfo.MUnitID);
                db.AddInParam("MQty", taxInfo.MQty);
                db.AddInParam("MUnitRate", taxInfo.unitRate);

                db.AddInParam("billNumberID", indexId);
                db.AddInParam("ptypeid", strPtype);
                db.AddInParam("costprice", 0);
                db.AddInParam("goodsno", 0);//进价desc序号
                db.AddInParam("qty", taxInfo.qty);
                db.AddInParam("discount", taxInfo.disCount);
                db.AddInParam("TaxMoney", taxInfo.TaxMoney);    //行税额
                db.AddInParam("NTaxMoney", taxInfo.TaxMoney);
                db.AddInParam("total", taxInfo.disMoney);   //折后金额
                db.AddInParam("DiscountPrice", taxInfo.disPrice);
                db.AddInParam("SalePrice", taxInfo.Price);
                db.AddInParam("NSalePrice", taxInfo.Price);
                db.AddInParam("NSaleTotal", taxInfo.Money);
                db.AddInParam("NDiscountPrice", taxInfo.disPrice);
                db.AddInParam("NTotal", taxInfo.disMoney);
                db.AddInParam("NTaxPrice", taxInfo.TaxedPrice);
                db.AddInParam("NTaxTotal", taxInfo.TaxedMoney);
                db.AddInParam("MSalePrice", taxInfo.MPrice);
                db.AddInParam("MDiscountPrice", taxInfo.MdisPrice);
                db.AddInParam("MTaxPrice", taxInfo.MTaxedPrice);
                db.AddInParam("CurMSalePrice", taxInfo.MPrice);
                db.AddInParam("CurMDiscountPrice", taxInfo.MdisPrice);
                db.AddInParam("CurMTaxPrice", taxInfo.MTaxedPrice);

                db.AddInParam("TaxPrice", taxInfo.TaxedPrice);
                db.AddInParam("TaxTotal", taxInfo.TaxedMoney);
                db.AddInParam("SaleTotal", taxInfo.Money);
                db.AddInParam("Comment", taxInfo.remark);
                db.AddInParam("OrderID", -1);
                db.AddInParam("IsUnit2", 0);
                db.AddInParam("InputCostPrice", 0);
                db.AddInParam("GoodsOrder", -1);
                db.AddInParam("BackQty", 0);
                db.AddInParam("GoodsCostTotal", 0);
                db.AddInParam("Tax", taxInfo.tax);
                db.AddInParam("KTypeID", kTypeId);
                db.AddInParam("Stypeid", erpcfg.STypeId);
                db.AddInParam("ShareFee", 0);
                db.AddInParam("OutFactoryDate", DateTime.Now);
                db.AddInParam("ItemID", 0);
                db.AddInParam("IsCombined", 0);
                db.AddInParam("UnitID", taxInfo.baseUnitId);


                //是否是赠品 1:是 0:否
                var gift = details[k].productType == "1" ? 1 : 0;
                // A productType of "1" marks a gift line. Every other value, null included, gives
                // 0.
                db.AddInParam("IsGift", gift);
                // ShowOrder is the item index, so the lines keep the order of the e-shop items.
                db.AddInParam("ShowOrder", k);
                db.AddInParam("NUnitID", taxInfo.nUnitID);
                db.AddInParam("NQty", taxInfo.nQty);
                db.AddInParam("UnitRate", taxInfo.nUnitRate);
                db.AddInParam("IsPromotion", 0);
                db.AddInParam("IsVipPoint", 0);
                db.AddInParam("PriceSource", "线上价格");
                db.AddInParam("PromoType", taxInfo.promoType);

                #endregion
                // A null, zero or negative identity counts as a failed line. A message is
                // returned, and the caller rolls back.
                if (db.ExecSQLReturnObj(strSql).ToInt32IfNull(0) <= 0)
                {
                    return $"导入订单明细失败【{details[k].skuName}】";
                }
                // addOrderDetail2 reads both values for the same items. It must therefore run
                // after this method, on the same list.
                details[k].erpPIndexId = pindexid;
                details[k].erpTaxInfo = taxInfo;
            }

            return "";
        }
        #endregion

        #region 添加订单子明细
        /// <summary>
        /// Writes PT_Combin_SaleBillDetail rows. A combo product gets one row per template
        /// component, with prices spread from its parent line. Any other product gets one row that
        /// mirrors its line. Batch data (production and expiry dates, batch number, cost price,
        /// cargo) is read per row from the stock service.
        /// </summary>
        public virtual string addOrderDetail2(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<ComboOrderDetailResult> details)
        {
            var KType = OrderImportUtil.GetKTypeList(db, cfg, details);
            var pRelations = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details);
            var products = pRelations.ptype.ToEntitiyList<PtypeInfo>();

            var stock = SyncFactory.GetStock(cfg.shopID.ToString());
            for (int k = 0, n = details.Count; k < n; k++)
            {

                string strSql = detailSql2;

                // These are the same mapping checks as in addOrderDetail, so with the same list
                // they pass here too.
                var p = products.Find(x => x.EcShopSkuID == details[k].skuId);
                if (p == null)
                {
                    return $"商品：【{details[k].skuName}】未设置商品对应关系";
                }
                string strPtype = p.PtypeID;

                if (string.IsNullOrEmpty(strPtype))
                {
                    return $"商品：【{details[k].skuName}】未在erp中查询到";
                }
                else
                {
                    // An IsComboProduct value above 0 selects the component branch.
                    if (p.IsComboProduct > 0)
                    {
                        var combos = SyncFactory.GetProduct(cfg.shopID.ToString()).GetComboProductByTypeId(db, strPtype);
                        // A combo with no template rows stops the import.
                        if (combos == null || combos.Count == 0)
                        {
                            return $"商品：【{details[k].skuName}】组合模版不存在";
                        }
                        // This is the tax helper stored by addOrderDetail. The combo branch builds
                        // none of its own, so it depends on addOrderDetail having run for this
                        // item.
                        var taxInfo = details[k].erpTaxInfo;
                        //折扣分配给组合子类
                        CalcComboPrice(db, taxInfo, combos);

                        //按组合模板循环
                        for (int n1 = 0; n1 < combos.Count; n1++)
                        {
                            var combo = combos[n1];
                            // The component figures come from the template row and the parent's
                            // tax helper, after CalcComboPrice has rescaled the template totals.
                            var comboTaxInfo = new IxsaVanComboOrderTaxHelper(combo, taxInfo);
                            #region 输入参数
                            //检查传过来的仓库是否是对应设置的仓库
                            string kTypeId = OrderImportUtil.GetKType(cfg, erpcfg, KType, details[k].StorageId);
                            var cargoId = GetCurrentCargoID(db, kTypeId);

                            var goodsBatch = new QueryGoodsBatchParam
                            {
                                cfg = cfg,
                                ptypeId = combo.PtypeID,
                                ktypeId = kTypeId,
                                stypeid = erpcfg.STypeId
                            };
                            // The batch is looked up by component product, warehouse and
                            // salesperson type. Its cargo id replaces the warehouse cargo when it
                            // is not empty.
                            var batch = stock.GetGoodsBatchInfo(db, goodsBatch);
                            db.AddInParam("ProduceDate", batch.OutFactoryDate);
                            db.AddInParam("ValidDate", batch.UsefulEndDate);
                            db.AddInParam("GoodsNumber", batch.JobNumber);

                            //进价
                            db.AddInParam("GoodsCostPrice", batch.GoodsCostPrice.ToDecimalIfNull(-1));

                            //batch.CargoId不能为""或者NULL
                            cargoId = string.IsNullOrEmpty(batch.CargoId) ? cargoId : batch.CargoId;
                            db.AddInParam("CargoID", cargoId);
                            // Every component row shares the parent's pindexid, which links it to
                            // the PT_Combin_SaleBill line.
                            db.AddInParam("pindexid", details[k].erpPIndexId);
                            //对应ptype的ptypeid
                            db.AddInParam("combinationptypeid", p.PtypeID);
                            db.AddInParam("entryCode", "");

                            // Components are written in their base unit with rate 1, so MQty
                            // equals qty.
                            db.AddInParam("MUnitID", comboTaxInfo.baseUnitId);
                            db.AddInParam("MQty", comboTaxInfo.qty);
                            db.AddInParam("MUnitRate", 1);

                            db.AddInParam("billNumberID", indexId);
                            db.AddInParam("ptypeid", combo.PtypeID);
                            db.AddInParam("costprice", 0);
                            db.AddInParam("goodsno", 0); //进价desc序号
                            db.AddInParam("qty", comboTaxInfo.qty);
                            db.AddInParam("discount", comboTaxInfo.disCount);
                            db.AddInParam("TaxMoney", comboTaxInfo.TaxMoney);    //行税额
                            db.AddInParam("NTaxMoney", comboTaxInfo.TaxMoney);
                            db.AddInParam("total", comboTaxInfo.disMoney);   //折后金额
                            db.AddInParam("DiscountPrice", comboTaxInfo.disPrice);
                            db.AddInParam("SalePrice", comboTaxInfo.Price);
                            db.AddInParam("NSalePrice", comboTaxInfo.Price);
                            db.AddInParam("NSaleTotal", comboTaxInfo.Money);
                            db.AddInParam("NDiscountPrice", comboTaxInfo.disPrice);
                            db.AddInParam("NTotal", comboTaxInfo.disMoney);
                            db.AddInParam("NTaxPrice", comboTaxInfo.TaxedPrice);
                            db.AddInParam("NTaxTotal", comboTaxInfo.TaxedMoney);
                            db.AddInParam("MSalePrice", comboTaxInfo.Price);
                            db.AddInParam("MDiscountPrice", comboTaxInfo.disPrice);
                            db.AddInParam("MTaxPrice", comboTaxInfo.TaxedPrice);
                            db.AddInParam("CurMSalePrice", comboTaxInfo.Price);
                            db.AddInParam("CurMDiscountPrice", comboTaxInfo.disPrice);
                            db.AddInParam("CurMTaxPrice", comboTaxInfo.TaxedPrice);

                            db.AddInParam("TaxPrice", comboTaxInfo.TaxedPrice);
                            db.AddInParam("TaxTotal", comboTaxInfo.TaxedMoney);
                            db.AddInParam("SaleTotal", comboTaxInfo.Money);
                            db.AddInParam("Comment", "");
                            db.AddInParam("OrderID", -1);
                            db.AddInParam("IsUnit2", 0);
                            db.AddInParam("InputCostPrice", 0);
                            db.AddInParam("GoodsOrder", -1);
                            db.AddInParam("BackQty", 0);
                            db.AddInParam("GoodsCostTotal", 0);
                            db.AddInParam("Tax", comboTaxInfo.tax);
                            db.AddInParam("KTypeID", kTypeId);
                            db.AddInParam("Stypeid", erpcfg.STypeId);
                            db.AddInParam("ShareFee", 0);
                            db.AddInParam("OutFactoryDate", DateTime.Now);
                            db.AddInParam("ItemID", 0);
                            db.AddInParam("IsCombined", 0);
                            // UnitID takes the template's unit for this component.
                            db.AddInParam("UnitID", combo.Unit);


                            //是否是赠品 1:是 0:否
                            var gift = details[k].productType == "1" ? 1 : 0;
                            db.AddInParam("IsGift", gift);
                            db.AddInParam("ShowOrder", k);
                            db.AddInParam("NUnitID", 0);
                            db.AddInParam("NQty", 0);
                            db.AddInParam("UnitRate", 0);
                            db.AddInParam("PriceSource", "线上价格");
                            #endregion
                            if (db.ExecSQLReturnObj(strSql).ToInt32IfNull(0) <= 0)
                            {
                                return $"导入组合品明细失败【{details[k].skuName}】";
                            }
                        }
                    }
                    else
                    {
                        // A non-combo product gets a fresh tax helper, computed as in
                        // addOrderDetail, so its single row carries the same figures as its parent
                        // line.
                        var _rows = pRelations.Ext1.FilterDataTable($"ptypeid='{strPtype}'");
                        string currentPtypeUnitID = GetCurrentPtypeUnitID(_rows);
                        IxsaVanOrderTaxHelper taxInfo = new IxsaVanOrderTaxHelper(details[k], pRelations, p, cfg, currentPtypeUnitID);
                        if (taxInfo.unitRate == 0)
                        {
                            return $"商品：【{details[k].skuName}】的单位换算关系为0";
                        }
                        #region 输入参数

                        //检查传过来的仓库是否是对应设置的仓库
                        string kTypeId = OrderImportUtil.GetKType(cfg, erpcfg, KType, details[k].StorageId);
                        var cargoId = GetCurrentCargoID(db, kTypeId);

                        var goodsBatch = new QueryGoodsBatchParam
                        {
                            cfg = cfg,
                            ptypeId = p.PtypeID,
                            ktypeId = kTypeId,
                            stypeid = erpcfg.STypeId
                        };
                        var batch = stock.GetGoodsBatchInfo(db, goodsBatch);
                        db.AddInParam("ProduceDate", batch.OutFactoryDate);
                        db.AddInParam("ValidDate", batch.UsefulEndDate);
                        db.AddInParam("GoodsNumber", batch.JobNumber);

                        //进价
                        db.AddInParam("GoodsCostPrice", batch.GoodsCostPrice.ToDecimalIfNull(-1));

                        //batch.CargoId不能为""或者NULL
                        cargoId = string.IsNullOrEmpty(batch.CargoId) ? cargoId : batch.CargoId;
                        db.AddInParam("CargoID", cargoId);
                        db.AddInParam("pindexid", details[k].erpPIndexId);
                        // An empty combinationptypeid marks a row that is not a combo component.
                        db.AddInParam("combinationptypeid", "");
                        db.AddInParam("entryCode", "");

                        db.AddInParam("MUnitID", taxInfo.MUnitID);
                        db.AddInParam("MQty", taxInfo.MQty);
                        db.AddInParam("MUnitRate", taxInfo.unitRate);

                        db.AddInParam("billNumberID", indexId);
                        db.AddInParam("ptypeid", p.PtypeID);
                        db.AddInParam("costprice", 0);
                        db.AddInParam("goodsno", 0); //进价desc序号
                        db.AddInParam("qty", taxInfo.qty);
                        db.AddInParam("discount", taxInfo.disCount);
                        db.AddInParam("TaxMoney", taxInfo.TaxMoney);    //行税额
                        db.AddInParam("NTaxMoney", taxInfo.TaxMoney);
                        db.AddInParam("total", taxInfo.disMoney);   //折后金额
                        db.AddInParam("DiscountPrice", taxInfo.disPrice);
                        db.AddInParam("SalePrice", taxInfo.Price);
                        db.AddInParam("NSalePrice", taxInfo.Price);
                        db.AddInParam("NSaleTotal", taxInfo.Money);
                        db.AddInParam("NDiscountPrice", taxInfo.disPrice);
                        db.AddInParam("NTotal", taxInfo.disMoney);
                        db.AddInParam("NTaxPrice", taxInfo.TaxedPrice);
                        db.AddInParam("NTaxTotal", taxInfo.TaxedMoney);
                        db.AddInParam("MSalePrice", taxInfo.MPrice);
                        db.AddInParam("MDiscountPrice", taxInfo.MdisPrice);
                        db.AddInParam("MTaxPrice", taxInfo.MTaxedPrice);
                        db.AddInParam("CurMSalePrice", taxInfo.MPrice);
                        db.AddInParam("CurMDiscountPrice", taxInfo.MdisPrice);
                        db.AddInParam("CurMTaxPrice", taxInfo.MTaxedPrice);

                        db.AddInParam("TaxPrice", taxInfo.TaxedPrice);
                        db.AddInParam("TaxTotal", taxInfo.TaxedMoney);
                        db.AddInParam("SaleTotal", taxInfo.Money);
                        db.AddInParam("Comment", taxInfo.remark);
                        db.AddInParam("OrderID", -1);
                        db.AddInParam("IsUnit2", 0);
                        db.AddInParam("InputCostPrice", 0);
                        db.AddInParam("GoodsOrder", -1);
                        db.AddInParam("BackQty", 0);
                        db.AddInParam("GoodsCostTotal", 0);
                        db.AddInParam("Tax", taxInfo.tax);
                        db.AddInParam("KTypeID", kTypeId);
                        db.AddInParam("Stypeid", erpcfg.STypeId);
                        db.AddInParam("ShareFee", 0);
                        db.AddInParam("OutFactoryDate", DateTime.Now);
                        db.AddInParam("ItemID", 0);
                        db.AddInParam("IsCombined", 0);
                        db.AddInParam("UnitID", taxInfo.baseUnitId);


                        //是否是赠品 1:是 0:否
                        var gift = details[k].productType == "1" ? 1 : 0;
                        db.AddInParam("IsGift", gift);
                        db.AddInParam("ShowOrder", k);
                        db.AddInParam("NUnitID", taxInfo.nUnitID);
                        db.AddInParam("NQty", taxInfo.nQty);
                        db.AddInParam("UnitRate", taxInfo.nUnitRate);
                        db.AddInParam("PriceSource", "线上价格");
                        #endregion
                        if (db.ExecSQLReturnObj(strSql).ToInt32IfNull(0) <= 0)
                        {
                            return $"导入组合品明细失败【{details[k].skuName}】";
                        }
                    }
                }

            }


            return "";
        }

        #endregion

        #region 添加运费明细1
        /// <summary>
        /// 添加订单运费明细
        /// </summary>
        public virtual string addOrderDetailDlyFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult index, DateTime BillDate, out string erpPIndexId)
        {
            // The out value is assigned first, so it is set on every return path.
            erpPIndexId = "";
            decimal dlyFee = index.dlyFee.ToDecimalIfNull(0);
            // Freight is skipped when there is no extended config, the dlyFeePrec setting is
            // empty, or the fee is missing, zero or negative.
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec) || dlyFee <= 0)
            {
                return "";
            }
            //单位
            var baseUnitId = GetCurrentPtypeUnitID(db, erpcfg.DlyFeePTypeId);
            // These are the freight product's unit rows in use. Without any, the base unit with
            // rate 1 is used.
            var MUnitUI = GetCurrentPtypeMUnitID(db, erpcfg.DlyFeePTypeId);
            string MUnitID = "0";
            string MQty = "1";
            decimal MUnitRate = 1;
            if (MUnitUI == null || MUnitUI.Rows.Count == 0)
            {
                MUnitID = baseUnitId;
                MQty = "1";
                MUnitRate = 1;
            }
            else
            {
                // Only the first in-use unit row is taken. MQty is the reciprocal of its rate to
                // two places: rate 4 gives "0.25" and rate 3 gives "0.33". A rate of 0 makes the
                // division throw, and AddErpOrder's catch turns that into a failure.
                MUnitID = MUnitUI.Rows[0]["unitsid"].ToString();
                MQty = (1 / decimal.Parse(MUnitUI.Rows[0]["rate"].ToString())).ToString("0.00");
                MUnitRate = MUnitUI.Rows[0]["rate"].ToString().ToDecimalIfNull();
            }

            //仓库
            string ktypeId = erpcfg.KTypeId;
            // Freight uses the default warehouse from the settings, not an item warehouse.
            var cargoId = GetCurrentCargoID(db, ktypeId);

            //进价
            var stock = SyncFactory.GetStock(cfg.shopID.ToString());
            var goodsBatch = new QueryGoodsBatchParam
            {
                cfg = cfg,
                ptypeId = erpcfg.DlyFeePTypeId,
                ktypeId = ktypeId,
                stypeid = erpcfg.STypeId
            };
            var batch = stock.GetGoodsBatchInfo(db, goodsBatch);
            db.AddInParam("ProduceDate", batch.OutFactoryDate);
            db.AddInParam("ValidDate", batch.UsefulEndDate);
            db.AddInParam("GoodsNumber", batch.JobNumber);

            // The freight pindexid uses the item count as its index, so it follows the item lines.
            // For example, three items (indexes 0 to 2) give index 3.
            var pindexid = $"{erpcfg.DlyFeePTypeId}_{index.orderItems.Count}_{BillDate.ToString("yyyyMMdd")}";
            db.AddInParam("pindexid", pindexid);

            //进价
            db.AddInParam("GoodsCostPrice", -1);

            db.AddInParam("CargoID", cargoId);
            db.AddInParam("entryCode", "");

            db.AddInParam("MUnitID", MUnitID);
            db.AddInParam("MQty", MQty);
            db.AddInParam("MUnitRate", MUnitRate);

            db.AddInParam("billNumberID", indexId);
            db.AddInParam("ptypeid", erpcfg.DlyFeePTypeId);
            db.AddInParam("costprice", 0);
            db.AddInParam("goodsno", 0);//进价desc序号
            // Freight is one unit at full price: quantity 1, discount 1, no tax, and every price
            // and total equal to the fee.
            db.AddInParam("qty", 1);
            db.AddInParam("discount", 1);

            //各种金额=运费

            decimal taxedPrice = dlyFee;

            db.AddInParam("TaxMoney", 0);           //行税额
            db.AddInParam("NTaxMoney", 0);
            db.AddInParam("total", dlyFee);               //折后金额
            db.AddInParam("DiscountPrice", dlyFee);
            db.AddInParam("SalePrice", dlyFee);
            db.AddInParam("NSalePrice", dlyFee);
            db.AddInParam("NSaleTotal", dlyFee);
            db.AddInParam("NDiscountPrice", dlyFee);
            db.AddInParam("NTotal", dlyFee);
            db.AddInParam("NTaxPrice", taxedPrice);
            db.AddInParam("NTaxTotal", dlyFee);

            //M系列参数错误更正
            db.AddInParam("MSalePrice", dlyFee * MUnitRate);
            // The M-series prices scale the fee by the unit rate; for example, a fee of 10 with
            // rate 4 gives 40.
            db.AddInParam("MDiscountPrice", dlyFee * MUnitRate);
            db.AddInParam("MTaxPrice", dlyFee * MUnitRate);
            db.AddInParam("CurMSalePrice", dlyFee * MUnitRate);
            db.AddInParam("CurMDiscountPrice", dlyFee * MUnitRate);
            db.AddInParam("CurMTaxPrice", dlyFee * MUnitRate);

            db.AddInParam("TaxPrice", taxedPrice);
            db.AddInParam("TaxTotal", dlyFee);
            db.AddInParam("SaleTotal", dlyFee);
            db.AddInParam("Comment", "");
            db.AddInParam("OrderID", -1);
            db.AddInParam("IsUnit2", 0);
            db.AddInParam("InputCostPrice", 0);
            db.AddInParam("GoodsOrder", -1);
            db.AddInParam("BackQty", 0);
            db.AddInParam("GoodsCostTotal", 0);
            db.AddInParam("Tax", "0");
            db.AddInParam("KTypeID", erpcfg.KTypeId);
            db.AddInParam("Stypeid", erpcfg.STypeId);
            db.AddInParam("ShareFee", 0);
            db.AddInParam("OutFactoryDate", DateTime.Now);
            db.AddInParam("ItemID", 0);
            db.AddInParam("IsCombined", 0);
            db.AddInParam("UnitID", baseUnitId);


            db.AddInParam("IsGift", "0");
            // ShowOrder is the item count plus one, which places freight after every item line.
            db.AddInParam("ShowOrder", index.orderItems.Count + 1);
            db.AddInParam("NUnitID", 0);
            db.AddInParam("NQty", 0);
            db.AddInParam("UnitRate", 0);
            db.AddInParam("IsPromotion", 0);
            db.AddInParam("IsVipPoint", 0);
            db.AddInParam("PriceSource", "线上价格");
            db.AddInParam("PromoType", 0);

            //开始执行保存
            if (!db.ExecSQL(detailSql1))
            {
                // Here the boolean result of ExecSQL decides success, not the identity the
                // statement selects.
                return "导入订单明细运费失败";
            }

            // The pindexid is handed out only after a successful insert, for addOrderDetailDlyFee2
            // to use.
            erpPIndexId = pindexid;

            return "";
        }
        #endregion

        #region 添加运费明细2
        /// <summary>
        /// 添加订单运费明细
        /// </summary>
        public virtual string addOrderDetailDlyFee2(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult index, DateTime BillDate, string erpPIndexId)
        {
            decimal dlyFee = index.dlyFee.ToDecimalIfNull(0);
            // This is the same skip test as in addOrderDetailDlyFee. AddErpOrder stops when that
            // step fails, so this runs only after the first freight row was written.
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec) || dlyFee <= 0)
            {
                return "";
            }
            //单位
            var baseUnitId = GetCurrentPtypeUnitID(db, erpcfg.DlyFeePTypeId);
            // The unit and warehouse are derived as in addOrderDetailDlyFee, so both freight rows
            // carry the same unit, rate and cargo.
            var MUnitUI = GetCurrentPtypeMUnitID(db, erpcfg.DlyFeePTypeId);
            string MUnitID = "0";
            string MQty = "1";
            decimal MUnitRate = 1;
            if (MUnitUI == null || MUnitUI.Rows.Count == 0)
            {
                MUnitID = baseUnitId;
                MQty = "1";
                MUnitRate = 1;
            }
            else
            {
                MUnitID = MUnitUI.Rows[0]["unitsid"].ToString();
                MQty = (1 / decimal.Parse(MUnitUI.Rows[0]["rate"].ToString())).ToString("0.00");
                MUnitRate = MUnitUI.Rows[0]["rate"].ToString().ToDecimalIfNull();
            }
            //仓库
            string ktypeId = erpcfg.KTypeId;
            var cargoId = GetCurrentCargoID(db, ktypeId);

            //进价
            var stock = SyncFactory.GetStock(cfg.shopID.ToString());
            var goodsBatch = new QueryGoodsBatchParam
            {
                cfg = cfg,
                ptypeId = erpcfg.DlyFeePTypeId,
                ktypeId = ktypeId,
                stypeid = erpcfg.STypeId
            };
            var batch = stock.GetGoodsBatchInfo(db, goodsBatch);
            db.AddInParam("ProduceDate", batch.OutFactoryDate);
            db.AddInParam("ValidDate", batch.UsefulEndDate);
            db.AddInParam("GoodsNumber", batch.JobNumber);

            // The pindexid from the first freight row links this detail row to it.
            db.AddInParam("pindexid", erpPIndexId);
            db.AddInParam("combinationptypeid", "");
            //进价
            db.AddInParam("GoodsCostPrice", -1);

            db.AddInParam("CargoID", cargoId);
            db.AddInParam("entryCode", "");

            db.AddInParam("MUnitID", MUnitID);
            db.AddInParam("MQty", MQty);
            db.AddInParam("MUnitRate", MUnitRate);

            db.AddInParam("billNumberID", indexId);
            db.AddInParam("ptypeid", erpcfg.DlyFeePTypeId);
            db.AddInParam("costprice", 0);
            db.AddInParam("goodsno", 0);//进价desc序号
            db.AddInParam("qty", 1);
            db.AddInParam("discount", 1);

            //各种金额=运费

            decimal taxedPrice = dlyFee;

            db.AddInParam("TaxMoney", 0);           //行税额
            db.AddInParam("NTaxMoney", 0);
            db.AddInParam("total", dlyFee);               //折后金额
            db.AddInParam("DiscountPrice", dlyFee);
            db.AddInParam("SalePrice", dlyFee);
            db.AddInParam("NSalePrice", dlyFee);
            db.AddInParam("NSaleTotal", dlyFee);
            db.AddInParam("NDiscountPrice", dlyFee);
            db.AddInParam("NTotal", dlyFee);
            db.AddInParam("NTaxPrice", taxedPrice);
            db.AddInParam("NTaxTotal", dlyFee);

            //M系列参数错误更正
            db.AddInParam("MSalePrice", dlyFee * MUnitRate);
            db.AddInParam("MDiscountPrice", dlyFee * MUnitRate);
            db.AddInParam("MTaxPrice", dlyFee * MUnitRate);
            db.AddInParam("CurMSalePrice", dlyFee * MUnitRate);
            db.AddInParam("CurMDiscountPrice", dlyFee * MUnitRate);
            db.AddInParam("CurMTaxPrice", dlyFee * MUnitRate);

            db.AddInParam("TaxPrice", taxedPrice);
            db.AddInParam("TaxTotal", dlyFee);
            db.AddInParam("SaleTotal", dlyFee);
            db.AddInParam("Comment", "");
            db.AddInParam("OrderID", -1);
            db.AddInParam("IsUnit2", 0);
            db.AddInParam("InputCostPrice", 0);
            db.AddInParam("GoodsOrder", -1);
            db.AddInParam("BackQty", 0);
            db.AddInParam("GoodsCostTotal", 0);
            db.AddInParam("Tax", "0");
            db.AddInParam("KTypeID", erpcfg.KTypeId);
            db.AddInParam("Stypeid", erpcfg.STypeId);
            db.AddInParam("ShareFee", 0);
            db.AddInParam("OutFactoryDate", DateTime.Now);
            db.AddInParam("ItemID", 0);
            db.AddInParam("IsCombined", 0);
            db.AddInParam("UnitID", baseUnitId);


            db.AddInParam("IsGift", "0");
            db.AddInParam("ShowOrder", index.orderItems.Count + 1);
            db.AddInParam("NUnitID", 0);
            db.AddInParam("NQty", 0);
            db.AddInParam("UnitRate", 0);
            db.AddInParam("PriceSource", "线上价格");
            db.AddInParam("PromoType", 0);
            //开始执行保存
            if (!db.ExecSQL(detailSql2))
            {
                return "导入订单明细运费失败";
            }


            return "";
        }
        #endregion

        #region 订单收款  
        /// <summary>
        /// Returns null both when payments are not downloaded and on success, and a message on
        /// failure. It first writes the received amount on the header, then records the settlement
        /// account through a stored procedure.
        /// </summary>
        public virtual string addOrderPayInfo(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult order)
        {
            //是否下载预付金额
            if (!ABillImportUtil.ValidateIsDownPayByBiz(cfg, order))
            {
                return null;
            }

            db.AddInParam("BillNumberId", indexId);

            //0507 预付款开启下载预付款金额时,同步付款状态,且不生成 "进项发票,应付款单,付款单"
            db.AddInParam("ntotalinmoney", order.finalFee);
            // finalFee goes into both received-amount columns unchanged; only the procedure
            // parameters below convert it, with a default of 0.
            db.AddInParam("TotalInMoney", order.finalFee);

            string sql = @"update  BillIndex set TotalInMoney=@TotalInMoney,ntotalinmoney=@ntotalinmoney where BillNumberId=@BillNumberId";
            if (!db.ExecSQL(sql))
            {
                return "导入订单主表收款金额出错!";
            }
            // Parameters are cleared before the procedure call so the update's values do not carry
            // over into it.
            db.ClearParam();

            db.AddInParam("Total", order.finalFee.ToDecimalIfNull(0));
            db.AddInParam("NTotalMoney", order.finalFee.ToDecimalIfNull(0));

            db.AddInParam("BillNumberID", indexId);
            // An empty or non-numeric account id falls back to 1.
            db.AddInParam("atypeid", erpcfg.AtypeId.ToInt32IfNullOrEmpty(1));
            db.AddInParam("comment", "");
            db.AddInParam("vipcardid", null);

            db.AddInParam("tradeno", "");
            db.AddInParam("paytype", 0);

            // "12" converts to 12; the fallback 11 applies only to an empty or non-numeric value.
            db.AddInParam("billtype", billtype.ToInt32IfNullOrEmpty(11));

            db.AddInParam("yhtype", 0);
            db.AddInParam("couponcode", "");
            db.AddInParam("viptotal", 0);

            db.AddInParam("atypecomment", "");

            // A failure of the procedure, a negative return value, is reported to the caller.
            db.AddReturnParam();
            db.ExecProc("Gp_InsertMultAtype");
            if (db.GetReturnValue<int>() < 0)
            {
                return "导入订单收款方式出错!";
            }

            return null;
        }


        #endregion

        #region 辅助方法
        /// <summary>
        /// A database object already set on the config is reused. Otherwise one is obtained for the
        /// shop id from DataBaseHelper.
        /// </summary>
        protected IDataBase getCurrentDB(RaldalinConfig cfg)
        {
            if (cfg.currentDB != null)
            {
                return (IDataBase)cfg.currentDB;
            }
            else
            {
                return DataBaseHelper.GetDB(cfg.shopID.ToString());
            }

        }

        /// <summary>
        /// 判断单据是否已经存在
        /// </summary>
        protected DataTable ExistsBill(IDataBase db, string billCode, string _billType)
        {
            // The code is trimmed, then matched against BillCode, explain or UF5 within the given
            // bill type.
            db.AddInParam("billcode", billCode.Trim());
            db.AddInParam("BillType", _billType);
            //兼容单据编码不是UF5
            return db.GetDataTable("select billcode,BillNumberId,etypeId from BillIndex where (BillCode=@billcode or explain=@billcode or UF5=@billcode)" +
                " and BillType=@BillType");
        }

        /// <summary>
        /// 得到当前商品对应的单位Unitsid
        /// </summary>
        protected string GetCurrentPtypeUnitID(IDataBase db, string ptypeid)
        {
            // Only the unit row whose UnitsId equals the product's baseUnitId matches, so the
            // result is the base unit, or "0".
            db.AddInParam("ptypeid", ptypeid);
            var dt = db.GetDataTable("select  p1.UnitsId,p1.Rate,p2.baseUnitId from PType_Units_Ext p1, ptype p2 where  p1.ptypeid=p2.typeid and p1.ptypeid=@ptypeid and p2.baseUnitId=p1.UnitsId");
            return GetCurrentPtypeUnitID(dt);
        }

        /// <summary>
        /// Reads UnitsId from the first row, or returns "0" when the table is null or empty.
        /// </summary>
        protected string GetCurrentPtypeUnitID(DataTable dt)
        {
            if (dt == null || dt.Rows.Count == 0)
            {
                return "0";
            }
            return dt.Rows[0]["UnitsId"].ToString();
        }

        /// <summary>
        /// Returns every in-use unit row of the product, or null when there are none. Callers take
        /// the first row.
        /// </summary>
        protected DataTable GetCurrentPtypeMUnitID(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);
            var dt = db.GetDataTable(@"select  p1.UnitsId,p1.Rate,Pu.fullname as unit,p1.IsDefaultUnit,p1.IsUse
                        from PType_Units_Ext p1
                        left JOIN  PType_Units pu on p1.UnitsId=pu.UnitsId
                        where  p1.UnitsId=pu.UnitsId and IsUse=1 and p1.ptypeid=@ptypeid");
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            return dt;
        }


        /// <summary>
        /// 获取关联ATypeId
        /// </summary>
        protected string GetAtypeid(IDataBase db, string _stypeid, string billtype)
        {
            //BillType=10"销售退货",BillType=12"销售出库"
            db.AddInParam("_stypeid", _stypeid);
            // Takes the first BillAtype row for this bill type and salesperson type.
            db.AddInParam("billtype", billtype);
            DataTable dt = db.GetDataTable("select top 1 * from BillAtype where BillTypeId=@billtype and StypeId=@_stypeid ");

            if (dt == null || dt.Rows.Count == 0)
            {
                return "";
            }
            return dt.Rows[0]["AtypeId"].ToString();
        }

        /// <summary>
        /// Computes the customer's payment term in days from its btype settings. The result is 9999
        /// when the customer is missing, when the settings give no positive term, or when an
        /// exception occurs.
        /// </summary>
        protected int GetAlertday(IDataBase db, string btypeid)
        {
            //默认天数
            int dft = 9999;
            //返回值
            int rValue = dft;
            try
            {
                db.AddInParam("btypeid", btypeid);
                string strSQL = @"select 
                                    skmonthday,
                                    ARLimitTime,
                                    skcyjartime,skmonth,skday,
                                    skdzdayflag,dzdays
                                from btype where typeId=@btypeid";
                DataTable dt = db.GetDataTable(strSQL);
                if (dt == null || dt.Rows == null || dt.Rows.Count == 0)
                {
                    return dft;
                }

                DataRow dr = dt.Rows[0];

                //首月月结、账期天数、创月月结、首月月结日期(日)/次月月结日、首月月结日期(月)、签收收款延期开关、账期顺延天数
                int skmonthday = dr["skmonthday"].ToInt32IfNull(0);
                // ARLimitTime is read as a decimal and passed through Convert.ToInt32, which
                // rounds to the nearest integer with ties to even.
                int arLimitTime = System.Convert.ToInt32(dr["ARLimitTime"].ToDecimalIfNull(0));
                int skcyjartime = dr["skcyjartime"].ToInt32IfNull(0);
                int skmonth = dr["skmonth"].ToInt32IfNull(0);
                int skday = dr["skday"].ToInt32IfNull(0);
                int skdzdayflag = dr["skdzdayflag"].ToInt32IfNull(0);
                int dzdays = dr["dzdays"].ToInt32IfNull(0);

                DateTime dtNow = DateTime.Now;

                // A fixed term from 1 to below 9999 wins; a total of 0 or less is turned into 9999
                // at the end.
                if (arLimitTime > 0 && arLimitTime < dft)
                {
                    // For example, an ARLimitTime of 30 gives 30 before extension days are added.
                    rValue = arLimitTime;
                }
                else if (skcyjartime > 0)
                {
                    // The target is day skday of the month skmonth months ahead, and the result is
                    // the whole days until then. For example, on the 10th with skmonth 1 and skday
                    // 5, the target is the 5th of next month. A day that does not exist in that
                    // month throws, giving 9999 through the catch.
                    DateTime dtNow2 = dtNow.AddMonths(skmonth);
                    int day222 = (new DateTime(dtNow2.Year, dtNow2.Month, skday) - dtNow).Days;

                    // A target that is not in the future gives 9999.
                    rValue = day222 > 0 ? day222 : dft;
                }
                else if (skmonthday > 0)
                {
                    // The target is the next occurrence of day skmonthday. Because now includes
                    // the time of day, the same day already counts as past: on the 10th at noon
                    // with skmonthday 10, the target is the 10th of next month.
                    DateTime dtFirst = new DateTime(dtNow.Year, dtNow.Month, skmonthday);
                    if (dtNow > dtFirst)
                    {
                        dtFirst = dtFirst.AddMonths(1);
                    }

                    rValue = (dtFirst - dtNow).Days;
                }

                // Extension days, computed from dzdays in the same way as skmonthday, are added to
                // whichever term was chosen. A dzdays value that does not exist in the month
                // throws, giving 9999.
                int exday = 0;
                if (skdzdayflag > 0)
                {
                    DateTime dtFirst = new DateTime(dtNow.Year, dtNow.Month, dzdays);
                    if (dtNow > dtFirst)
                    {
                        dtFirst = dtFirst.AddMonths(1);
                    }

                    exday = (dtFirst - dtNow).Days;
                }

                rValue = rValue + exday;

                // For example, 20 term days plus 5 extension days give 25.
                return rValue > dft || rValue <= 0 ? dft : rValue;
            }
            catch (Exception ex)
            {
                writelog("获取收款期限失败", ex.Message); //记录日志
            }
            return dft;
        }
        #region 记录导入日志
        /// <summary>
        /// Writes one error-level log entry with the title and message, adding a trace of the
        /// exception when one is given.
        /// </summary>
        protected void writelog(string title, string msg, Exception ex = null)
        {
            ILog Logger = LogHelper.GetLogger();
            Logger.Caption = title;
            Logger.Content.AppendNewLine(msg);
            if (ex != null)
            {
                Logger.WriteTraceLog(ex);
            }
            Logger.WriteLog(LogType.error);
        }
        #endregion


        /// <summary>
        /// 获取账套设置中的销售期初开始时间
        /// </summary>
        protected string GetPeriod(IDataBase db)
        {
            // Reads the period value from sysdata, returning "0" when the row is missing or the
            // query throws.
            try
            {
                string strSQL = "select top 1 SubValue from sysdata where SubName='period'";
                DataTable dt = db.GetDataTable(strSQL);
                if (dt == null || dt.Rows.Count == 0)
                {
                    return "0";
                }
                else
                {
                    return dt.Rows[0]["SubValue"].ToString();
                }
            }
            catch (Exception ex)
            {
                writelog("返回Period值", ex.Message);
            }
            return "0";
        }

        //取仓库对应的组合仓库
        protected string GetCurrentCargoID(IDataBase db, string ktypeid)
        {
            // Returns the first cargo row for the warehouse, or "1" when the warehouse has none.
            db.AddInParam("ktypeid", ktypeid);
            DataTable dt = db.GetDataTable("select top 1 CargoID from CargoType where KtypeID=@ktypeid");
            if (dt == null || dt.Rows.Count == 0)
            {
                return "1";
            }
            return dt.Rows[0]["CargoID"].ToString();
        }


        /// <summary>
        /// 基础数据检查
        /// </summary>
        protected string checkOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, List<OrderDetailResult> details)
        {
            // Returns the first mapping error in item order, or an empty string when every item
            // maps to a product with a PtypeID.
            var pRelations = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details);
            var products = pRelations.ptype.ToEntitiyList<PtypeInfo>();
            for (int k = 0, n = details.Count; k < n; k++)
            {
                var p = products.Find(x => x.EcShopSkuID == details[k].skuId);
                string strPtype = "";
                if (p != null)
                {
                    strPtype = p.PtypeID;
                }
                if (p == null)
                {
                    return $"商品：【{details[k].skuName}】未设置商品对应关系";
                }
                if (string.IsNullOrEmpty(strPtype))
                {
                    return $"商品：【{details[k].skuName}】未在erp中查询到";
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Sets erpCfg.AtypeId, the settlement account used by addOrderIndex for paid orders and by
        /// addOrderPayInfo. When AutoSelectStypeByEType is 关联结算方式, a per-salesperson mapping from
        /// ExtInfo takes precedence. Otherwise, or when that mapping has no account, the payment
        /// name is looked up in RaldalinAtypeRelations. When neither gives a value, the configured
        /// account stays.
        /// </summary>
        protected void SetStypeAtype(IDataBase db, RaldalinConfig cfg, string payName, RaldalinConfigErp erpCfg)
        {
            string stypeid = string.Empty;
            // A null ExtInfo or a missing key yields null, which never equals 关联结算方式, so only the
            // payment-name route runs.
            var cfgkvByAtype1 = cfg.ExtInfo?.FirstOrDefault(x => x.KeyWord == EnumIdentification.AutoSelectStypeByEType.ToString())?.KeyValue.ToEnum(AutoSelectStypeByEType.NULL);
            if(cfgkvByAtype1== AutoSelectStypeByEType.关联结算方式)
            {
                var extcfg = cfg.ExtInfo.FirstOrDefault(c => c.KeyWord == EnumIdentification.StypeAtypeModel.ToString())?.KeyValue?.ParseFormJson<List<StypeAtypeModel>>();
                StypeAtypeModel info = new StypeAtypeModel();
                // With a non-empty list, the entry for the current salesperson type replaces the
                // empty default. No match gives null, and the code falls through to the payment
                // name.
                if (extcfg != null && extcfg.Count() > 0)
                    info = extcfg.FirstOrDefault(d => d.sTypeId == erpCfg.STypeId);
                if (info != null && !info.aTypeId.IsNullOrWhiteSpace())
                {
                    erpCfg.AtypeId = info.aTypeId;
                    return;
                }
            }
            if (!string.IsNullOrWhiteSpace(payName))
            {
                // payName is passed as a parameter, while the shop id is written into the SQL
                // text.
                string sql = "select ErpAID from RaldalinAtypeRelations where EcShopAName = @payName and ShopId=" + cfg.shopID;
                db.AddInParam("payName", payName);
                stypeid = db.GetString(sql);
                if (!string.IsNullOrWhiteSpace(stypeid))
                {
                    erpCfg.AtypeId = stypeid;
                }
            }
        }

        /// <summary>
        /// Rescales the template rows in place so that their totals add up to the parent's taxed
        /// price per unit, TaxedMoney / qty. The difference is shared in proportion to each row's
        /// total. For example, a target of 90 with rows of 60 and 40 gives a difference of -10, so
        /// the rows become 54 and 36, and each Price becomes Total / Qty. A zero qty, template
        /// total or component Qty throws DivideByZeroException.
        /// </summary>
        protected void CalcComboPrice(IDataBase db, IxsaVanOrderTaxHelper taxInfo, List<ComboPtypeInfo> list)
        {
            //组合品订单抛组合品子类卖价对不上 按金额均匀分配卖价
            decimal pactTaxPice = taxInfo.TaxedMoney / taxInfo.qty;
            decimal comboTotal = list.Sum(i => i.Total);
            // Nothing changes when the totals already match exactly.
            if (pactTaxPice == comboTotal)
                return;
            decimal deff = pactTaxPice - comboTotal;
            list.ForEach(i => {
                i.Total = i.Total + (deff * (i.Total / comboTotal));
                i.Price = i.Total / i.Qty;
            });
        }
        //未编码商品计算虚拟库存
        protected void QtyCalc(IDataBase db, int indexId, string way = "+", string _billtype = "12")
        {
            // Calls the draft quantity procedure with the bill id, the bill type and a direction:
            // "+" after an import, "-" before delErpOrder removes a draft. Exceptions are only
            // logged.
            string sql = $"exec GP_Deal_DraftQTY '{indexId}','{_billtype}','{way}';";
            try
            {
                //执行计算
                db.ExecSQL(sql);
            }
            catch (Exception ex)
            {
                writelog("下载组合品销售出库单-计算虚拟库存引发异常", "sql:" + sql, ex); //记录日志
            }
        }
        //维护承运单位
        protected void MaintainCarriageUnit(IDataBase db, OrderIndexResult order)
        {
            // Adds the carrier through QP_DealCarriageUnit with optype "a", but only when
            // CarriageUnit has no row with that code. Errors are logged with the code and name and
            // are not rethrown.
            try
            {
                string sqlSelect = "select count(0) from CarriageUnit c where c.usercode=@usercode";
                db.AddInParam("usercode", order.dlyCorpCode);
                var existRow = db.GetDataRow(sqlSelect);
                if (existRow != null && existRow[0].ToInt32IfNull(0) > 0)
                {
                    //erp中存在
                    return;
                }

                string sqlProcedure = "QP_DealCarriageUnit";
                db.AddInParam("id", "");
                db.AddInParam("usercode", order.dlyCorpCode);
                db.AddInParam("fullname", order.dlyCorpName);
                db.AddInParam("optype", "a");
                db.ExecProc(sqlProcedure);
            }
            catch (Exception ex)
            {
                var param = new
                {
                    usercode = order.dlyCorpCode,
                    fullname = order.dlyCorpName
                };
                writelog("下载组合品销售出库单-维护承运单位引发异常", "obj:" + param.GetJsonByObj(), ex); //记录日志

            }

        }
        #endregion
        #region 删除订单
        /// <summary>
        /// Returns true when no live bill of this type is linked to the order, false when the
        /// linked bill is no longer a draft, and otherwise the result of the delete.
        /// </summary>
        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            // Only non-cancelled orders of this shop whose ERP number equals a BillCode of this
            // bill type produce a row. The bill type condition in the WHERE clause drops orders
            // without a matching bill, so for those the method returns true.
            string sql = $@"select a.orderID,a.erpOrderNo,a.issync,b.draft,b.billNumberID
                            from RaldalinNewOrder a
                            left join BillIndex b on a.erpOrderNo = b.Billcode 
                            where a.isCancel =0 and b.billtype={billtype} and a.shopId={cfg.shopID} and a.orderID=@orderID";
            db.AddInParam("orderID", order.orderID);
            var row = db.GetDataRow(sql);
            if (row == null)
            {
                return true;
            }
            // A missing or false draft value is treated as a final bill, which is kept.
            if (!row["draft"].ToBoolean(false))
            {
                return false;
            }

            // Draft quantities are reversed while the bill still exists, before its rows are
            // deleted.
            QtyCalc(db, row["billNumberID"].ToString().ToInt32IfNull(0), "-", billtype);

            // Both detail tables are cleared before the header. Each statement re-checks draft=1
            // and the bill type, so a bill that stopped being a draft in the meantime is left in
            // place.
            sql = $@"delete from PT_Combin_SaleBill where billNumberID in (select BillNumberId from BillIndex where billNumberID=@billNumberID and draft=1 and billtype=@billtype);
                     delete from PT_Combin_SaleBillDetail where billNumberID in (select BillNumberId from BillIndex where billNumberID=@billNumberID and draft=1 and billtype=@billtype);
                     delete from BillIndex where billNumberID=@billNumberID and draft=1 and billtype=@billtype;";
            db.AddInParam("billNumberID", row["billNumberID"].ToString());
            db.AddInParam("billtype", billtype);
            return db.ExecSQL(sql);
        }

        #endregion

        #region 同步订单处理发货
        /// <summary>
        /// In one batch, returns the ERP lines of the approved, non-draft, non-red bill whose
        /// BillCode or UF5 equals erpOrder, limited to SKUs with undelivered quantity. The e-shop
        /// items still short come back as a second set. OrderCallBackUtil.GetOrderItems combines
        /// the two tables.
        /// </summary>
        public override DataTable GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            // Parent lines are read from PT_Combin_SaleBill, not component rows. The unit names
            // come from subqueries on each line's UnitID and MUnitID.
            var query = $@"
                        select 
                            a.PtypeId,
                            a.Qty,
                            b.Pid,
                            q.EcShopSkuID,
                            a.IsGift,
                            q.OwnerID,
                            0 as itemID,
                            '' as Serial,
                            MQty as maxQty,
                            SalePrice as price,
                            DiscountPrice as disPrice,
                            TaxPrice as taxedPrice,
                            (SELECT FullName FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=a.ptypeId and x.UnitsId=a.UnitID) as unit,
                            (SELECT FullName FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=a.ptypeId and x.UnitsId=a.MUnitID) as maxUnit,
                            MUnitRate as maxUnitRate
                        from PT_Combin_SaleBill a
                        left join ptype b on  a.PtypeId=b.typeId
                        left join RaldalinProductRelations q on b.Pid=q.ErpProductID  and q.shopID=@shopID
                        where  b.Pid=q.ErpProductID  and 
                        a.BillNumberId in(
                        select BillNumberId from BillIndex where (BillCode=@erpBillcode or UF5=@erpBillcode) and ifcheck='t' and BillType=12 and redword=0 and draft=0
                        )
                        and  q.EcShopSkuID  in(select  goodsID  from  RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID);";
            // This set is ordered by itemID, then goodsType, and includes only items whose erpQty
            // is below qty.
            query += $" select * from  RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID order BY itemID asc,goodsType asc;";
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            db.AddInParam("shopID", cfg.shopID);
            var ds = db.GetDataSet(query);
            OrderCallBackParam orderItems = new OrderCallBackParam();
            // Tables[0] holds the ERP lines and Tables[1] the e-shop items, in the order of the
            // two SELECTs.
            orderItems.ErpDt = ds.Tables[0];

            orderItems.ecdt = ds.Tables[1];
            return OrderCallBackUtil.GetOrderItems(orderItems);
        }
        #endregion

        #region 获取需要同步的订单 +GetUnSyncList
        /// <summary>
        /// Lists orders waiting to sync back. An order qualifies with sync state 0 or 2, fewer than
        /// six failures, its next sync time reached, and an approved, non-draft, non-red bill of
        /// this type.
        /// </summary>
        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {
            // The current local time is formatted into the SQL text and compared with
            // NextSyncTime.
            string timenow = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // The two halves match the ERP number against UF5 and against BillCode, each taking
            // the newest 500 by Id. UNION removes rows found by both, so at most 1000 rows come
            // back. EcShopStorageID is 0 when the warehouse has no mapping. ErpdlyCorpcode is the
            // bill's TEL, which addOrderIndex filled with dlyCorpName, or "" when TEL is null.
            string spl = $@" select * from ( select  top 500  a.orderID,a.erpOrderNo,a.issync,a.AssignId,a.parentOrderId,b.TEL as erpTEL,b.ktypeid as storageID,
                            isnull((select top 1 EcShopStorageID from RaldalinStorageRelations where ErpStorageID=k.Kid and shopID=a.shopID),0) as EcShopStorageID,
                            b.waybillcode as ErpWaybillcode,
                            isnull(b.Tel,'') as ErpdlyCorpcode
                            from  RaldalinNewOrder a 
                            left join billindex b on ( a.erpOrderNo=b.UF5)
                            left join stock  k  on k.typeId=b.ktypeid
                            where (a.issync=0 or a.issync=2) 
                            and b.ifcheck='t' 
                            and b.BillType={billtype} and b.redword=0 and b.draft=0  and a.shopId='{shopId}'
                            AND a.faileCount<6 AND a.NextSyncTime<='{timenow}' 
                            order by a.Id desc) t1
                    union
                            select * from ( select  top 500  a.orderID,a.erpOrderNo,a.issync,a.AssignId,a.parentOrderId,b.TEL as erpTEL,b.ktypeid as storageID,
                            isnull((select top 1 EcShopStorageID from RaldalinStorageRelations where ErpStorageID=k.Kid and shopID=a.shopID),0) as EcShopStorageID,
                            b.waybillcode as ErpWaybillcode,
                            isnull(b.Tel,'') as ErpdlyCorpcode
                            from  RaldalinNewOrder a 
                            left join billindex b on ( a.erpOrderNo=b.BillCode)
                            left join stock  k  on k.typeId=b.ktypeid
                            where (a.issync=0 or a.issync=2) 
                            and b.ifcheck='t' 
                            and b.BillType={billtype} and b.redword=0 and b.draft=0  and a.shopId='{shopId}'
                            AND a.faileCount<6 AND a.NextSyncTime<='{timenow}'
                            order by a.Id desc) t2";
            return db.GetEntityList<RaldalinNewOrder>(spl);
        }
        #endregion
    }
}
