/*
 * Imports e-commerce shop orders and returned orders into one shop's ERP database. It also reads
 * ERP state back for shipment and return syncing, and answers cancel, repair, statistics and
 * stop-bill requests. ImportOrder sends each order through a mutex keyed by order ID into
 * addErpOrder. That method resolves the ERP settings and the customer, opens a transaction, and
 * writes the OrderIndex header through addOrderIndex. It then writes OrderBill rows through
 * addOrderDetail and addOrderDetailDlyFee, records the relation, and commits or rolls back.
 * Returned orders follow the same pattern into BillIndex and SaleBill. Parameters are added to the
 * shared IDataBase object just before the statement that reads them, so that order of calls must
 * be kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;

using RALDALIN.Client.Business.Sync.ERP.Version.QF.Common;
using RALDALIN.SDK;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.Base
{
    ///<summary>
    /// 说明:全时QF对应基类实现
    ///</summary>
    public class Order : IOrder
    {
        /// <summary>
        /// Bill type written to OrderIndex for imported sales orders. The same value 300 is the
        /// BillType filter in GetAllOrderCountByDateTime and the sale_order mapping in StopBill.
        /// </summary>
        public const string VchType = "300";
        /// <summary>
        /// Bill type written to BillIndex for imported returned orders. SyncReturnedOrderStatus
        /// filters on the same value 45.
        /// </summary>
        public const string returnedBilltype = "45";

        #region 表记录查询
        /// <summary>
        /// 获取当前仓位默认入库仓
        /// </summary>
        /// <param name="db"></param>
        /// <returns>CargoID</returns>
        public virtual string GetCurrentCargoID(IDataBase db,string ktypeid)
        {
            // The parameter is bound on the shared db object before the query below runs, so it
            // must be added right before GetDataTable.
            db.AddInParam("ktypeid", ktypeid);
            // top 1 takes a single cargo row for the warehouse. If several exist, which one comes
            // back depends on the database's row order.
            DataTable dt = db.GetDataTable("select top 1 CargoID from CargoType where KtypeID=@ktypeid");
            // Both a null result and an empty table lead to the default below.
            if (dt == null || dt.Rows.Count == 0)
            {
                return "1";       // 如果没有相关记录，则返回1，表示默认第一个仓位
            }
            // The CargoID of the first row is returned as text.
            return dt.Rows[0]["CargoID"].ToString();
        }
        /// <summary>
        /// 获取期次
        /// </summary>
        /// <returns></returns>
        public virtual string GetPeriod(IDataBase db)
        {
            try
            {
                // The period comes from the local clock only; the database is not queried.
                var now = DateTime.Now;
                var month = now.Month;

                // The month is returned without padding, so the result runs from "1" to "12". For
                // example, a call in March yields "3".
                return month.ToString();
            }
            catch (Exception ex)
            {
                // An exception is logged with its message only, and execution falls through to the
                // "0" below.
                var log = LogHelper.GetLogger();
                log.Caption = "返回Period值";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog();
            }

            // Reached only after a logged exception, so "0" marks a failed period lookup.
            return "0";
        }
        /// <summary>
        /// 获取商品的库存信息
        /// </summary>
        /// <param name="Prec"></param>
        /// <param name="Krec"></param>
        /// <returns></returns>
        public virtual DataTable GetGtyp(IDataBase db, string Prec, string Krec)
        {
            // The stock row is keyed by both the product record and the warehouse record.
            db.AddInParam("Prec", Prec);
            db.AddInParam("Krec", Krec);
            // All columns of GoodsStocks are returned, so callers read columns by name.
            var result = db.GetDataTable("select * from GoodsStocks where Prec=@Prec and Krec=@Krec");
            // An empty result is turned into null, so callers must check for null rather than for
            // zero rows.
            if (result == null || result.Rows.Count == 0)
            {
                // Null here means no stock row exists for this product and warehouse pair.
                return null;
            }
            return result;
        }
        /// <summary>
        /// 查询物料信息
        /// </summary>
        /// <param name="typeid"></param>
        /// <returns>物料信息表</returns>
        public virtual DataTable GetPtypeInfo(IDataBase db, string typeid)
        {
            // Looks up by typeid. GetPtypeInfoByRec looks up by the internal rec key instead.
            db.AddInParam("typeid", typeid);
            // deleted=0 leaves out removed materials. Unlike GetGtyp, the result is passed through
            // without null normalization.
            return db.GetDataTable("select * from ptype where typeid=@typeid and deleted=0");
        }

        /// <summary>
        /// 根据Rec查询物料信息
        /// </summary>
        /// <param name="rec"></param>
        /// <returns>物料信息表</returns>
        public virtual DataTable GetPtypeInfoByRec(IDataBase db, string rec)
        {
            // Looked up by rec. addOrderDetailDlyFee uses this with erpcfg.DlyFeePTypeId to read
            // the freight product's price and ChangeID.
            db.AddInParam("rec", rec);
            // Same deleted=0 filter as GetPtypeInfo. A missing product yields whatever
            // GetDataTable returns for no rows.
            return db.GetDataTable("select * from ptype where rec=@rec and deleted=0");
        }

        #endregion

        #region 导单逻辑
        /// <summary>
        ///  订单导入实现
        ///  如果在同一事务订单重复导入不影响付款
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="orders">导入的订单信息列表</param>
        public override ImportOrderResult ImportOrder(RaldalinConfig cfg, int JobbatchId, List<OrderIndexResult> orders)
        {
            // Success and fail counters start at zero. existCount is left at its default and is
            // raised only for duplicate orders.
            ImportOrderResult result = new ImportOrderResult()
            {
                successCount = 0,
                failCount = 0
            };

            // A null or empty list returns zero counts at once, and callEvent is never fired.
            if (orders == null || orders.Count == 0)
            {
                return result;
            }
            // The count is read once, so the list must not change while the loop runs.
            for (int i = 0, count = orders.Count; i < count; i++)
            {
                // The method group binds to whichever addErpOrder overload matches the
                // MutexHelperAction signature. Overriding that overload changes what every import
                // does.
                MutexHelperAction action = addErpOrder;
                // The order ID is the mutex key, so two imports of the same order cannot overlap.
                // The returned object is the import result code.
                var paramObj = MutexHelper.GetMutexExec(orders[i].orderID, action, cfg, JobbatchId, orders[i]);
                // The codes are "1" for a new import and "" for a bill that already exists in the
                // ERP (addOrderIndex returned -1). Anything else, such as "0", counts as a
                // failure.
                switch (paramObj)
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

                // A duplicate counts as success for the event. For example, re-running a batch
                // that was already imported reports success for every order.
                var isSuccess = paramObj == "1" || paramObj == ""; //导入成功或存在视为成功
                // The event fires for every order, whether it succeeded or failed.
                callEvent(cfg, orders[i], isSuccess);
            }

            return result;
        }
        /// <summary>
        /// 旺店通系统备注Erp只能保存250以下内容
        /// </summary>
        /// <param name="comment"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public virtual string SubOrderCommentLength(string comment, int length)
        {
            // Length is counted in Encoding.Default bytes, not characters. For example, with a
            // limit of 250 and a 260-byte comment, only the first 250 bytes are decoded back into
            // a string.
            var result = Encoding.Default.GetByteCount(comment) > length
                ? Encoding.Default.GetString(Encoding.Default.GetBytes(comment), 0, length)
                : comment;
            // After a cut, one more character is dropped. This removes a half-decoded multi-byte
            // character at the end, whether or not the cut actually split one.
            if (Encoding.Default.GetByteCount(comment) > length)
            {
                // The dropped last character keeps the result at or below the byte limit even when
                // decoding the partial bytes produced a replacement character.
                result = result.Substring(0, result.Length - 1);
            }
            // Comments within the limit come back unchanged. A null comment makes GetByteCount
            // throw before this point.
            return result;
        }

        /// <summary>
        /// 添加ERP单据，基础实现
        /// </summary>
        /// <returns></returns>
        public virtual string addErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order)
        {
            // An empty ERP number makes addOrderIndex generate one from the order ID and shop ID.
            return addErpOrder(cfg, JobbatchId, order, "");
        }

        /// <summary>
        /// 添加ERP单据，可指定ERP单号
        /// </summary>
        /// <returns></returns>
        public virtual string addErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order, string ErpOrderNo)
        {
            // The log DAL records every outcome, with EnumOrderLogState telling failure, exception
            // and success apart.
            var ordeLogDal = new RALDALINOrderLogDal();
            //获取ERP配置节，对当前电商店铺的对应的erp配置
            var erpdb = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            // Every step below sits inside this try, so any exception after BeginTransaction leads
            // to the rollback in the catch.
            try
            {
                //获好erp档案表，例如：仓位，部门
                var erpcfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(erpdb, cfg);
                // Missing ERP settings are logged and return "0" before any transaction is opened,
                // so no rollback is needed here.
                if (erpcfg == null)
                {
                    ordeLogDal.addLog(cfg.shopID, JobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", (int)EnumOrderLogState.ImportFail, "0");
                    return "0";
                }

                //获取指定购买人对应的往来单位信息
                var btypeInfo = SyncFactory.GetCustomer(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(erpdb, cfg, order);
                // The default customer record from the settings is used when no matching buyer is
                // found or the match has no BtypeID. Otherwise the buyer's Brec is used.
                var brec = btypeInfo == null || string.IsNullOrEmpty(btypeInfo.BtypeID) ? erpcfg.BTypeId : btypeInfo.Brec.ToString();

                //参照ERP计算实际的基础表的erp仓库等信息
                erpcfg = OrderImportUtil.GetOrderErpCfg(erpdb, erpcfg, btypeInfo, cfg, order);
                // The customer chosen above is applied after GetOrderErpCfg, so it wins over any
                // BTypeId that call sets.
                erpcfg.BTypeId = brec;

                // createTime is normalized in place to "yyyy-MM-dd", falling back to today.
                // addOrderIndex binds it as BillDate, and it is parsed again below for the detail
                // rows.
                order.createTime = order.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd");

                // The transaction starts only after the lookups, so the header, detail, freight
                // and relation writes commit or roll back together.
                erpdb.BeginTransaction();
                // The result is the new BillID. It can also be -1 for an existing bill, or below 1
                // when the insert gave no identity.
                var indexId = addOrderIndex(erpdb, cfg, erpcfg, order, ErpOrderNo);
                // An existing bill is not logged and returns "", which ImportOrder counts in
                // existCount.
                if (indexId == -1)
                {
                    erpdb.RollbackTransaction();
                    return "";
                }

                // Zero or any other non-positive identity means the header insert failed, so the
                // open transaction is undone.
                if (indexId < 1)
                {
                    erpdb.RollbackTransaction();
                    ordeLogDal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", (int)EnumOrderLogState.ImportFail, "0");
                    return "0";
                }


                //商品明细
                var msg = addOrderDetail(erpdb, cfg, erpcfg, indexId, order.orderItems,order.createTime.ToDateTimeIfNull(default(DateTime)));
                // A non-empty message names the first SKU that could not be mapped or inserted.
                // Earlier rows are undone by the rollback.
                if (!string.IsNullOrEmpty(msg))
                {
                    erpdb.RollbackTransaction();
                    ordeLogDal.addLog(cfg.shopID, JobbatchId, order, msg, (int)EnumOrderLogState.ImportFail, "0");
                    return "0";
                }

                //运费明细
                msg = addOrderDetailDlyFee(erpdb, cfg, erpcfg, indexId, order,order.createTime.ToDateTimeIfNull(default(DateTime)));
                // The freight step returns "" both when it is skipped and when it succeeds, so
                // only a real insert failure gets here.
                if (!string.IsNullOrEmpty(msg))
                {
                    erpdb.RollbackTransaction();
                    ordeLogDal.addLog(cfg.shopID, JobbatchId, order, msg, (int)EnumOrderLogState.ImportFail, "0");
                    return "0";
                }

                var raldalinDal = new RaldalinOrderDal();
                // The relation is stored inside the same transaction with bill type 300 and the
                // caption for a sales order. A false result undoes all inserts.
                if (!raldalinDal.addRelation(erpdb, cfg, order, ErpOrderNo, VchType.ToInt32IfNull(0), "销售订单"))
                {
                    erpdb.RollbackTransaction();
                    ordeLogDal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", (int)EnumOrderLogState.ImportFail, "0");
                    return "0";
                }

                // The success log is given erpdb, unlike the failure logs, so it runs on the
                // transaction's connection before the commit.
                ordeLogDal.addLog(cfg.shopID, JobbatchId, order, "导入订单成功", (int)EnumOrderLogState.ImportSuccess, ErpOrderNo, erpdb);
                // The commit happens only after all four writes and the log have succeeded.
                erpdb.CommitTransaction();
                return "1";
            }
            catch (Exception ex)
            {
                // Any exception rolls back the whole import. It is written both to the order log
                // with ImportException state and, with its trace, to the service log.
                erpdb.RollbackTransaction();
                ordeLogDal.addLog(cfg.shopID, JobbatchId, order, "导入订单引发异常:" + ex.Message, (int)EnumOrderLogState.ImportException, "0");
                writelog("导入订单引发异常", cfg, ex);
            }
            // Reached only after an exception, so "0" is counted as a failure by ImportOrder.
            return "0";
        }

        /// <summary>
        /// 错误处理
        /// </summary>
        /// <param name="msg">附加消息</param>
        /// <param name="cfg">配置节点信息</param>
        private void writelog(string msg, RaldalinConfig cfg, Exception ex = null)
        {
            // The caption carries the shop ID, so entries from different shops can be told apart.
            ILog log = LogHelper.GetLogger();
            log.Caption = "Winform服务之QF出错 shop:" + cfg.shopID;
            log.Content.AppendNewLine(msg);
            // The stack trace is written only when an exception is given; otherwise only the
            // message is logged.
            if (ex != null)
            {
                log.WriteTraceLog(ex);
            }
            log.WriteLog();
        }

        /// <summary>
        /// 检查是否存在单据
        /// </summary>
        public virtual DataTable ExistsBill(IDataBase db, string billCode, string billType)
        {
            // The check matches both the bill code and the bill type, so the same code under
            // another type does not count as a duplicate.
            db.AddInParam("billcode", billCode);
            db.AddInParam("BillType", billType);
            // Callers treat any returned row as "already exists".
            return db.GetDataTable("select billcode from OrderIndex where BillCode=@billcode and BillType=@BillType");   // 存在订单
        }

        /// <summary>
        /// 导入Erp订单信息
        /// </summary>
        /// <param name="db">数据库操作对象</param>
        /// <param name="cfg">配置信息，对应删除shop配置节</param>
        /// <param name="erpcfg">Erp配置对象，erpcfg</param>
        /// <param name="index"></param>
        /// <returns></returns>
        public virtual int addOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, string ErpOrderNo = "")
        {
            // A number supplied by the caller is used as is; otherwise one is built from the shop
            // order ID and the shop ID.
            string _ErpOrderNo = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                _ErpOrderNo = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);
            }
            // The duplicate check runs inside the caller's transaction, before the insert.
            DataTable existTable = this.ExistsBill(db, _ErpOrderNo, VchType);
            if (existTable != null && existTable.Rows.Count > 0)
            {
                //已存在单据
                return -1;
            }

            // This INSERT reads only the parameters it names. Its @BtypeId, @etypeid and @ktypeid
            // are bound further down under the names BtypeId, EtypeId and Ktypeid.
            string addOrderIndexSql = @"INSERT  INTO [OrderIndex] ( [brec], [erec], [krec], [BillDate], [Billcode], [billtype], [totalmoney], [totalqty],
                                                        [period], [checked], [comment], [explain], [reachDate], [CheckEId], [BillEId], [Tax],
                                                        [BillOver], [plan_id], [gspid],ChangeID )
                            VALUES  ( @BtypeId, @etypeid, @ktypeid, @BillDate, @Billcode, @billtype, @totalmoney, @totalqty, @period, @checked,
                                        @comment, @explain, @ReachDate, @CheckEId, @BillEId, @Tax, @BillOver, @plan_id, @gspid,@ChangeID );";


            var qctkehu = SyncFactory.GetConfig(cfg.shopID.ToString()).GetBtypeInfoByBrec(db, erpcfg.BTypeId);


            // Appending select @@IDENTITY in the same batch returns the new BillID, which becomes
            // billId on every detail row.
            addOrderIndexSql += "select @@IDENTITY;";
            db.AddInParam("billcode", _ErpOrderNo);
            db.AddInParam("BillType", VchType);//BillType
            db.AddInParam("BillDate", index.createTime);
            // The buyer memo goes into Explain, trimmed to 250 bytes by SubOrderCommentLength.
            db.AddInParam("Explain", SubOrderCommentLength(index.buyerMemo, 250));
            // The comment text comes from OrderImportUtil with a limit of 255.
            var comment = OrderImportUtil.GetCommentStr(index, cfg, 255);
            db.AddInParam("Comment", comment);
            // isPassBill decides whether the order is stored as already checked. That choice also
            // sets CheckEId below.
            var isPass = isPassBill(cfg);
            db.AddInParam("checked", isPass ? "1" : "0");
            db.AddInParam("ReachDate", DateTime.Now.ToString("yyyy-MM-dd"));
            // The checker is set only for passed bills. When EtypeInfo or its Erec is null,
            // ETypeId is used instead; otherwise "0".
            db.AddInParam("CheckEId", isPass ? erpcfg.EtypeInfo?.Erec ?? erpcfg.ETypeId : "0");
            // The same fallback chain as CheckEId names the clerk who entered the bill.
            db.AddInParam("BillEId", erpcfg.EtypeInfo?.Erec ?? erpcfg.ETypeId);//订单录入人默认

            db.AddInParam("BillOver", "0");
            db.AddInParam("plan_id", "0");
            db.AddInParam("gspid", "-1");
            // This is the customer record chosen in addErpOrder.
            db.AddInParam("BtypeId", erpcfg.BTypeId); //往来单位
            db.AddInParam("ChangeID", qctkehu.BtypeID4); //往來單位聯系人
            db.AddInParam("EtypeId", erpcfg.EtypeInfo?.Erec ?? erpcfg.ETypeId); //业务员
            db.AddInParam("Ktypeid", erpcfg.KTypeId); //仓位

            db.AddInParam("atypeid", "0000100003");
            db.AddInParam("Checke", "00000");
            // The period is the current month from GetPeriod, for example "3" in March.
            db.AddInParam("Period", GetPeriod(db));
            db.AddInParam("RedWord", "0");
            db.AddInParam("draft", true);
            db.AddInParam("BillE", "00000");
            db.AddInParam("Tax", "-10");
            db.AddInParam("OrderId", 0);
            db.AddInParam("posid", 0);
            db.AddInParam("area", 0);
            db.AddInParam("CanDelete", 1);
            db.AddInParam("MoneyDate", DateTime.Now.ToString());

            // The buyer's final paid amount becomes the order total.
            db.AddInParam("totalmoney", index.finalFee);
            db.AddInParam("totalinmoney", index.finalFee);
            db.AddInParam("JsYetotal", index.finalFee);

            // The item quantity from the shop order becomes the total quantity.
            db.AddInParam("totalqty", index.itemsQty);
            db.AddInParam("ifcheck", "f");
            db.AddInParam("ptypeid", "0");
            db.AddInParam("ktypeid2", "");
            db.AddInParam("SendWay", index.dlyCorpName);
            // The count of detail lines in the shop order.
            db.AddInParam("BillDetailCount", index.orderItems.Count); //订单明细数量

            // ToInt32IfNull(0) turns a null or unreadable identity into 0, which addErpOrder
            // treats as a failed header.
            return db.ExecSQLReturnObj(addOrderIndexSql).ToInt32IfNull(0);//返回标识
        }
        /// <summary>
        /// 明细表单保存Sql
        /// </summary>
        public virtual string detailSql
        {
            // Virtual so that a subclass can change the detail insert used for both item rows and
            // the freight row.
            get
            {
                // AssQty, AssPrice and AssTaxPrice are bound to the same @qty, @price and
                // @TaxPrice as the main columns. The discount columns are commented out inside the
                // SQL text.
                return @"insert into OrderBill(
                            billId,
                            prec,
                            qty,AssQty,
                            price,AssPrice,
                            total,
                            ReachQty,
                            Comment,
                            Unit,
                            UnitRate,
                            TaxPrice,AssTaxPrice,
                            TaxTotal,
                            Tax,
                            krec,
                            SourceOrd,
                            PriceType,
                            ChangeID
                           -- ,discount,
                          --  DiscountPrice
                            )
                            values(
                            @billId,
                            @prec,
                            @qty,@qty,
                            @price,@price,
                            @total,
                            @ReachQty,
                            @Comment,
                            @Unit,
                            @UnitRate,
                            @TaxPrice,@TaxPrice,
                            @TaxTotal,
                            @Tax,
                            @KTypeID,
                            @SourceOrd,
                            @PriceType,
                            @ChangeID 
                            --,@discount, 
                            --@DiscountPrice
                            );";
            }
        }
        /// <summary>
        /// 添加单据明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public virtual string addOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<OrderDetailResult> details, DateTime BillDate)
        {
            //批量查询所有的商品对应关系
            var wmsDal = new RaldalinDal();
            // The warehouse list for all detail lines is loaded once, then resolved per line by
            // GetKType.
            var krecs = OrderImportUtil.GetKTypeList(db, cfg, details);

            // All SKU mappings come from one batch query and are converted to QFPtypeInfo, so the
            // loop matches them in memory.
            var skusList = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details).ptype.ToEntitiyList<QFPtypeInfo>();
            // The SQL text is read once from the virtual property and reused for every row.
            string detailSqlStr = detailSql;

            // 如果同一商品设置成为几行，则循环导入
            for (int i = 0, count = details.Count; i < count; i++)
            {
                // The first mapping whose EcShopSkuID equals the line's skuId is used.
                QFPtypeInfo skuInfo = skusList.Find(new Predicate<QFPtypeInfo>(x => x.EcShopSkuID == (details[i].skuId)));

                // One unmapped SKU stops the whole order. addErpOrder rolls back any rows already
                // inserted.
                if (skuInfo == null)
                {
                    //没有找到相应的商品的卡日历
                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";
                }

                var erpSkuId = skuInfo.PtypeID;
                // A mapping that exists but has an empty PtypeID counts as a product missing in
                // the ERP.
                if (string.IsNullOrEmpty(erpSkuId))
                {
                    return "商品：【" + details[i].skuName + "】未在erp中查询到，请重新设置商品对应关系";
                }

                // The helper works out quantity, unit, tax rate, prices and amounts from the shop
                // line and the SKU's tax setting. Those values are then bound below.
                QFOrderTaxHelper h = new QFOrderTaxHelper(erpSkuId, details[i], skuInfo.tax, cfg, skuInfo);
                // Each line may go to its own warehouse, based on its StorageId and the list
                // loaded before the loop.
                string krec = OrderImportUtil.GetKType(cfg, erpcfg, krecs, details[i].StorageId);

                // Parameters are added again for every row, right before that row's insert.
                db.AddInParam("billId", indexId);
                // The internal ERP material key is written, not the PtypeID checked above.
                db.AddInParam("prec", skuInfo.Prec.ToString());              //ERP物料内码
                db.AddInParam("qty", h.qty);          //物料数量
                db.AddInParam("discount", h.disCount);   //折扣
                db.AddInParam("DiscountPrice", h.disPrice);
                db.AddInParam("costprice", skuInfo.CostPrice);
                db.AddInParam("goodsno", 1);         //第几件物流包裹
                db.AddInParam("Eligible", "合格");   //是否合格
                db.AddInParam("PtypeSource", "0"); //物料来源
                // Line numbers start at 1. The freight row later takes orderItems.Count + 1.
                db.AddInParam("ord", i + 1);
                db.AddInParam("ReachQty", 0);
                db.AddInParam("ChangeID", skuInfo.ChangeID); //往来单位联系人。
                db.AddInParam("Tax", h.tax);
                db.AddInParam("TaxPrice", h.TaxedPrice);
                db.AddInParam("TaxTotal", h.TaxedMoney);
                db.AddInParam("price", h.Price);
                db.AddInParam("total", h.Money);
                db.AddInParam("Comment", "");                           //备注
                db.AddInParam("Unit", h.unitId);
                db.AddInParam("UnitRate", h.unitRate);
                db.AddInParam("SourceOrd", 0);
                db.AddInParam("BackQty", 0);
                db.AddInParam("SaleEtypeid", 0);
                db.AddInParam("KTypeID", krec);
                // PriceType is 1 for a line whose productType is "1" or whose price is zero or
                // unreadable, and 0 otherwise. For example, price "0.00" gives 1, while "12.5"
                // with productType "0" gives 0.
                db.AddInParam("PriceType", (details[i].productType == "1") || details[i].price.ToDecimal(decimal.Zero) == decimal.Zero ? 1 : 0);

                // The first failed insert stops the loop and names the SKU.
                if (!db.ExecSQL(detailSqlStr))
                {
                    return "导入订单明细失败【" + details[i].skuName + "】";

                }
            }

            // An empty string means every line was inserted. An empty details list also ends here
            // with no rows written.
            return "";
        }

        /// <summary>
        /// Writes the shipping fee as one extra OrderBill row through the same detailSql as the
        /// items.
        /// </summary>
        public virtual string addOrderDetailDlyFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult index, DateTime BillDate)
        {
            // An unreadable or missing dlyFee counts as zero.
            var dlyfee = index.dlyFee.ToDecimalIfNull(decimal.Zero);
            // The row is skipped when there is no extended config, no freight product is
            // configured, or the fee is not positive. The "" return counts as success.
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec) || dlyfee <= decimal.Zero)
            {
                return "";
            }

            // The freight product is read by its rec key to get the cost price and ChangeID.
            var dtPtype = GetPtypeInfoByRec(db, erpcfg.DlyFeePTypeId);

            db.AddInParam("billId", indexId);
            db.AddInParam("prec", erpcfg.DlyFeePTypeId);
            // For a fee of 8.00, the row holds qty 1, price 8.00, total 8.00, TaxPrice 8.00 and
            // TaxTotal 8.00, with tax 0.
            db.AddInParam("qty", 1);
            db.AddInParam("price", dlyfee);
            db.AddInParam("discount", 1);   //折扣
            db.AddInParam("DiscountPrice", dlyfee);
            // Rows[0] requires the freight product to exist. An empty table throws, and
            // addErpOrder catches that and rolls back.
            db.AddInParam("costprice", dtPtype.Rows[0]["recPrice"].ToString());
            db.AddInParam("goodsno", 1);         //第几件物流包裹
            db.AddInParam("total", dlyfee);
            db.AddInParam("Eligible", "合格");   //是否合格
            db.AddInParam("PtypeSource", "0"); //物料来源
            // Numbered after the last item line, so a three-item order gives the freight row
            // number 4.
            db.AddInParam("ord", index.orderItems.Count + 1);
            db.AddInParam("ReachQty", 0);
            var changeId = dtPtype.Rows[0]["ChangeID"].ToString();
            db.AddInParam("ChangeID", changeId); //往来单位联系人。
            var tax = "0";
            db.AddInParam("Tax", tax);
            db.AddInParam("TaxPrice", dlyfee);
            db.AddInParam("TaxTotal", dlyfee);
            db.AddInParam("Comment", "");                           //备注
            db.AddInParam("Unit", 1);
            db.AddInParam("UnitRate", 1);
            db.AddInParam("BackQty", 0);
            db.AddInParam("SaleEtypeid", 0);


            // Freight always uses the order's main warehouse, not a per-line warehouse.
            db.AddInParam("KTypeID", erpcfg.KTypeId);
            db.AddInParam("SourceOrd", 0);
            db.AddInParam("PriceType", 0);
            // Uses the virtual property, so a subclass's detail SQL applies to freight too.
            if (!db.ExecSQL(detailSql))
            {
                return "导入订单明细运费失败";
            }


            return "";
        }

        /// <summary>
        /// 添加订单优惠费用
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public virtual string addOrderFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult order)
        {
            // Promotion discount and coupon value are added together, with unreadable values
            // counted as zero. For example, "5" and "10" write one row of 15, while a sum of zero
            // writes nothing.
            if (order.pmtFee.ToDecimal(decimal.Zero) + order.couponFaceValue.ToDecimal(decimal.Zero) > decimal.Zero)
            {
                // vchcode links the fee row to the OrderIndex BillID.
                db.AddInParam("vchcode", indexId);
                db.AddInParam("atypeid", "000040000390000");
                db.AddInParam("btypeid", erpcfg.BTypeId);
                db.AddInParam("etypeid", erpcfg.ETypeId);
                db.AddInParam("ktypeid", erpcfg.KTypeId);
                // The sum is computed again here with the same conversion as the condition above.
                db.AddInParam("total", order.pmtFee.ToDecimal(decimal.Zero) + order.couponFaceValue.ToDecimal(decimal.Zero)); //其他费用值
                db.AddInParam("date", order.createTime.ToDateTimeIfNull(default(DateTime)).ToString("yyyy-MM-dd"));
                db.AddInParam("usedtype", 2); //用款途径
                db.AddInParam("vchtype", VchType); //单据类型
                db.AddInParam("dUnitRate", 1);
                db.AddInParam("discount", 0);
                db.AddInParam("unit", 0);
                // All fee fields go into a single bakdly row tagged with VchType.
                var sql = @"INSERT INTO  [bakdly] 
	                                                                ([vchcode],
	                                                                         [atypeId],
	                                                                         [btypeId],
	                                                                         [etypeId],
	                                                                         [ktypeId],
	                                                                         [total],
	                                                                         [date],
	                                                                         [usedtype],
	                                                                         [vchtype],
                                                                             [UnitRate],discount,unit
                                                                        ) 
                                                                        VALUES(@vchcode,@atypeid,@btypeid,@etypeid,@ktypeid,@total,@date,@usedtype,@vchtype,@dUnitRate,@discount,@unit)";
                // A failed insert returns a message for the caller to act on.
                if (!db.ExecSQL(sql))
                {
                    return "导入订单优惠金额出错!";
                }
            }
            // Returns null, not "", when nothing failed or nothing was written. Callers that use
            // IsNullOrEmpty treat both alike.
            return null;
        }


        /// <summary>
        /// 导单日志导入订单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="logId"></param>
        public override string ImportOrderByLog(RaldalinConfig cfg, int logId)
        {
            // Rebuilds a shop order from a stored import log and imports it again outside any job
            // batch.
            var db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            var ordeLogDal = new RALDALINOrderLogDal();
            // The log entry supplies the shop order ID to fetch.
            var model = ordeLogDal.GetModel(db, logId, cfg.shopID);
            if (model == null)
            {
                return "日志不存在";
            }
            // The order is fetched fresh from the shop API rather than taken from the log.
            var api = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            var dict = new Dictionary<string, string>();
            dict["orderID"] = model.OrderId;
            var result = api.OrderGetAll(dict);
            // A null response or an empty order list means the order no longer exists in the shop.
            if (result == null || result.result.orders.Count == 0)
            {
                return "商城订单已不存在";
            }
            // Job batch 0 is passed, and only the first returned order is imported.
            var rsMsg = addErpOrder(cfg, 0, result.result.orders[0]);
            // An order that already exists ("") counts as imported, the same as "1".
            if (rsMsg != "1" && rsMsg != "")
            {
                return "导入失败";
            }
            // The log is marked with state 1 only after a successful or duplicate import.
            ordeLogDal.UpdateState(db, logId, 1, model.OrderId, cfg.shopID.ToString());
            // Here "0" means success; the failure paths return message text instead.
            return "0";
        }

        #endregion

        #region 波次

        /// <summary>
        /// Wave import is not supported in this implementation and returns null, so callers must
        /// allow for null.
        /// </summary>
        public override ImportOrderResult ImportWaveOrder(RaldalinConfig cfg, OrderIndexResult order)
        {
            return null;
        }

        #endregion


        #region 回传
        /// <summary>
        /// 同步订单状态发货，回传物流单号
        /// </summary>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public virtual string SyncOrderStatus(RaldalinConfig cfg)
        {
            // Finds ERP orders that have shipped quantity but are not yet synced, and pushes each
            // one's outbound state to the shop.
            var erpdb = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            var orderList = GetUnSyncList(erpdb, cfg.shopID);
            for (int i = 0, count = orderList.Count; i < count; i++)
            {
                // Each item catches its own exceptions, so one failing order does not stop the
                // rest.
                SyncOrderStatusItem(cfg, orderList[i]);
            }
            // Always returns "". Per-order outcomes show only through the sync tag and the error
            // log.
            return "";
        }
        public virtual void SyncOrderStatusItem(RaldalinConfig cfg, RaldalinNewOrder order)
        {
            try
            {
                // A new API client is built for each order from the shop's secret and token.
                var api = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
                order.shopID = cfg.shopID;
                var dict = new Dictionary<string, string>();
                dict["orderID"] = order.orderID;
                // The outbound call is sent with courier code "0" and an empty waybill, so no
                // tracking data is passed here.
                dict["dlycorpcode"] = "0";
                dict["waybill"] = "";
                var itemIDs = "";
                var quantitys = "";
                var erpdb = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
                // order.storageID is the ERP warehouse record cast to text by GetUnSyncList.
                var ktypeItem = SyncFactory.GetConfig(cfg.shopID.ToString()).GetKtypeInfoByKTypeID(erpdb, order.storageID);


                // Without a warehouse match, EcShopStorageID keeps whatever value the order
                // already had.
                if (ktypeItem != null)
                {
                    var EcShopStorageID = new RaldalinDal().GetEcShopStorageID(erpdb, ktypeItem.Krec.ToString(), cfg.shopID);
                    // A warehouse with no shop-side mapping is sent as storage "0".
                    order.EcShopStorageID = string.IsNullOrEmpty(EcShopStorageID) ? "0" : EcShopStorageID;
                }

                // Only lines with outstanding shipped quantity are returned. Without any, no API
                // call is made and the sync tag is not set.
                var table = GetEshopOrderDetailItem(erpdb, cfg, order.orderID, order.ErpOrderNo);
                if (table == null || table.Rows.Count == 0) return;
                for (int i = 0, count = table.Rows.Count; i < count; i++)
                {
                    // Rows with an empty itemID are skipped, because a join to the shop items may
                    // find no matching line.
                    if (!string.IsNullOrEmpty(table.Rows[i]["itemID"].ToString()))
                    {
                        // itemIDs and quantitys are built in step, so the nth quantity belongs to
                        // the nth item. For example, rows (A, 2) and (B, 1) give "A,B" and "2,1".
                        if (!string.IsNullOrEmpty(itemIDs))
                        {
                            itemIDs += ",";
                            quantitys += ",";
                        }
                        itemIDs += table.Rows[i]["itemID"].ToString();
                        // The quantity is rounded to a whole number, parsed, and made positive.
                        // For example, 2.6 becomes "3" and then 3.
                        quantitys += Math.Abs(table.Rows[i]["qty"].ToDecimalIfNull(decimal.Zero).ToString("f0").ToInt(0)); //明细退货数量采用负数
                    }
                }

                dict["itemIDs"] = itemIDs;
                dict["qty"] = quantitys;
                dict["storageID"] = order.EcShopStorageID;
                // When the shop syncs stock separately, the outbound call asks the shop not to
                // deduct stock.
                if (cfg.isSyncStock)
                {
                    dict["isDeductStock"] = "0";
                }

                var result = api.OrderOutStorage(dict);
                // Success needs code 0 and a result body before the trade status is checked.
                var flag = result.code == 0 && result.result != null;
                if (flag)
                {
                    // Together with the next line, the order counts as synced only when the status
                    // is WAIT_BUYER_CONFIRM_GOODS or TRADE_FINISHED.
                    flag = flag && result.result.tradeStatus == "WAIT_BUYER_CONFIRM_GOODS";
                    flag = flag || result.result.tradeStatus == "TRADE_FINISHED";
                }
                // Any other status leaves the order unsynced, so the next run picks it up again.
                if (flag)
                {
                    var dal = new RaldalinOrderDal();
                    dal.UpdateSyncTag(erpdb, order.orderID, order.shopID);
                }
            }
            catch (Exception ex)
            {
                // The order is serialized into the log to help trace which order failed.
                var log = LogHelper.GetLogger();
                log.Caption = "Winform服务之SyncOrderCallBack--SyncOrderStatusItem出错";
                log.Content.AppendNewLine(ex.Message + " " + order.GetJsonByObj());
                log.WriteLog();
            }
        }
        public override DataTable GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            // Works out the shipped quantity in the ERP minus the quantity already reported
            // (erpQty) for each line. Only lines where that difference is above zero are kept. For
            // example, ReachQty 5 with erpQty 3 gives 2.
            var sql = @"
                 select * from (
                  select b.typeId,(a.ReachQty-c.erpQty) as qty,b.rec,q.EcShopSkuID,c.itemID
                     from OrderBill a
                          left join ptype b on  a.prec=b.rec
                          left join RaldalinProductRelations q on b.rec=q.ErpProductID and q.shopID=@shopID
                          left join RaldalinNewOrderItems c on c.orderID=@orderId and c.shopID=@shopID and c.goodsID=q.EcShopSkuID and c.goodsOwnerID=q.OwnerID 
                          left join OrderIndex d on a.BillID=d.BillID
                      where d.Billcode=@erpBillcode
                ) y where qty>0";
            // The same shopID parameter scopes both the product mapping join and the shop item
            // join.
            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            // Detail rows are found through the ERP bill code, not the shop order ID.
            db.AddInParam("erpBillcode", erpOrder);
            return db.GetDataTable(sql);
        }
        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {
            // yesterDay holds the current time, so only orders whose NextSyncTime has already
            // passed are picked.
            var yesterDay = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // Selects unsynced orders of this shop whose ERP bill has a positive total shipped
            // quantity, fewer than 6 failures, and a due retry time, newest first. The warehouse
            // record is cast to text as storageID.
            var sql = string.Format(@" select a.orderID,erpOrderNo,issync,cast(b.krec as VARCHAR) as storageID
                            from  RaldalinNewOrder a 
                            inner join 
                            (
                             Select  Billcode,KRec,(Select SUM(reachqty) from OrderBill tp where tp.BillID=tpi.BillID) as reachqty from OrderIndex tpi 
                            )b on a.erpOrderNo=b.BillCode 
                            where a.issync=0 and b.reachqty>0 and a.shopId={0} 
                            and a.faileCount<6 and a.NextSyncTime<='{1}'
                            order by id desc", shopId, yesterDay);
            return db.GetEntityList<RaldalinNewOrder>(sql);
        }
        #endregion

        #region 售后图

        #region  入库单关联

        #region 检查重复
        /// <summary>
        /// 检查是否存在单据
        /// </summary>
        public virtual DataTable ExistsReturnBill(IDataBase db, string billCode, string billType)
        {
            // Same duplicate check as ExistsBill, but against BillIndex, where returned orders are
            // stored.
            db.AddInParam("billcode", billCode);
            db.AddInParam("BillType", billType);
            return db.GetDataTable("select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");   // 存在订单
        }
        #endregion


        public override string ImportReturnedOrder(RaldalinConfig raldalinConfig, int JobbatchId, List<returnedOrderListResult> returnedOrders)
        {
            // An empty list returns a message instead of "1", and the job batch is not updated.
            if (returnedOrders == null || returnedOrders.Count == 0)
            {
                return "退货单列表为空信息为空";
            }
            // Only "1" results are counted. Duplicates and failures both fall into the failure
            // count below.
            int count = 0;
            for (int i = 0, j = returnedOrders.Count; i < j; i++)
            {
                // Each returned order runs in its own transaction, so one failure does not undo
                // the others.
                if (addErpReturnedOrder(raldalinConfig, JobbatchId, returnedOrders[i]) == "1")
                {
                    count++;
                }
            }

            var erpdb = MyDBHelper.DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
            var raldalinReturnedOrderDal = new RaldalinReturnedOrderDal();
            // The failure count is the total minus the successes. For example, 5 orders with 3
            // imported record 3 and 2.
            raldalinReturnedOrderDal.UpdateJobBatch(erpdb, JobbatchId, count, returnedOrders.Count - count, raldalinConfig.shopID);
            // Always "1" once the batch has been processed, whatever the per-order results.
            return "1";
        }
        /// <summary>
        /// 添加ERP入库单，基础实现
        /// </summary>
        /// <returns></returns>
        public virtual string addErpReturnedOrder(RaldalinConfig raldalinConfig, int JobbatchId, returnedOrderListResult returnedOrder)
        {
            // The transaction is opened before the settings lookup, so even the missing-settings
            // branch must roll back.
            var erpdb = MyDBHelper.DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
            try
            {
                erpdb.BeginTransaction();

                var erpcfg = SyncFactory.GetConfig(raldalinConfig.shopID.ToString()).GetErpType(erpdb, raldalinConfig);

                // The rollback comes before the log write, and the log is given no connection
                // argument.
                if (erpcfg == null)
                {
                    erpdb.RollbackTransaction();
                    var ordeLogDal = new RaldalinReturnedOrderDal();
                    // Log state 2 marks missing ERP settings.
                    ordeLogDal.AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2);
                    return "0";
                }
                //根据买家订单号获取对应的对应ERP中的ID信息
                var btypeInfo = SyncFactory.GetCustomer(raldalinConfig.shopID.ToString()).GetErpBtypeByEcShopUserId(erpdb, raldalinConfig.shopID, returnedOrder.userID);

                // When the buyer maps to an ERP customer, both customer fields are overridden
                // before GetOrderErpCfg runs. This is the reverse of the order used for sales
                // orders.
                if (btypeInfo != null && !string.IsNullOrEmpty(btypeInfo.BtypeID))
                {
                    // The customer's Brec replaces BtypeID on the customer object that is handed
                    // to GetOrderErpCfg.
                    btypeInfo.BtypeID = btypeInfo.Brec.ToString();
                    erpcfg.BTypeId = btypeInfo.Brec.ToString();
                    erpcfg.BTypeId2 = btypeInfo.BtypeID2;
                }
                // The warehouse and other fields are adjusted for this returned order after the
                // customer is set.
                erpcfg = OrderImportUtil.GetOrderErpCfg(erpdb, erpcfg, btypeInfo, raldalinConfig, returnedOrder);
                //1，新建erp主订单表
                var indexId = addReturnedOrderIndex(erpdb, raldalinConfig, erpcfg, returnedOrder);
                // An existing returned bill counts as a failure here ("0", state 3), unlike sales
                // orders, where it returns "".
                if (indexId == -1)
                {
                    erpdb.RollbackTransaction();
                    var ordeLogDal = new RaldalinReturnedOrderDal();
                    ordeLogDal.AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "erp中已存在相同的退货单号的退货单", 3);
                    return "0";
                }

                //2，如果新建erp主入库单失败，则事务回滚，记录日志，
                if (indexId < 1)
                {
                    // Log state 4 marks a header insert that gave no usable identity.
                    erpdb.RollbackTransaction();
                    var ordeLogDal = new RaldalinReturnedOrderDal();
                    ordeLogDal.AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "退货单导入失败,主表操作错误", 4);
                    return "0";
                }
                //3，如果新建erp详情单失败,则事务回滚，记录日志，

                var msg = addReturnedOrderDetail(erpdb, raldalinConfig, erpcfg, indexId, returnedOrder, returnedOrder.createTime.ToDateTimeIfNull(new DateTime()));
                // Log state 5 marks a detail failure, and the message carries the SKU name.
                if (!string.IsNullOrEmpty(msg))
                {
                    erpdb.RollbackTransaction();
                    var ordeLogDal = new RaldalinReturnedOrderDal();
                    ordeLogDal.AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "退货单导入失败,明细表操作错误," + msg, 5);
                    return "0";
                }
                var raldalinLogs = new RaldalinReturnedOrderDal();
                // The returned order is recorded on the same transaction, so a failure here also
                // removes the ERP bill.
                if (!raldalinLogs.AddReturned(erpdb, raldalinConfig.shopID, returnedOrder))
                {
                    erpdb.RollbackTransaction();
                    var ordeLogDal = new RaldalinReturnedOrderDal();
                    ordeLogDal.AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单记录临时表出错", 6);
                    return "0";
                }
                var ordeLogDal1 = new RaldalinReturnedOrderDal();
                // Log state 1 is written before the commit.
                ordeLogDal1.AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单成功", 1);

                // The commit happens only after the header, details and record have all succeeded.
                erpdb.CommitTransaction();
                return "1";
            }
            catch (Exception ex)
            {
                // Exceptions roll back and are logged with state 7. Unlike sales orders, no trace
                // is written to the service log.
                erpdb.RollbackTransaction();
                var ordeLogDal = new RaldalinReturnedOrderDal();
                ordeLogDal.AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单引发异常:" + ex.Message, 7);
            }
            return "0";
        }

        /// <summary>
        /// 添加erp入库单，基础实现
        /// </summary>
        /// <returns></returns>
        public virtual int addReturnedOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, returnedOrderListResult index)
        {

            // The ERP number is derived from the returned order ID and the shop ID, so a re-import
            // gives the same code and hits the duplicate check.
            var _ErpOrderNo = OrderImportUtil.getTH_ErpNumber(index.returnedOrderID, cfg.shopID);
            // A duplicate is detected by bill code plus type 45 in BillIndex.
            DataTable existTable = this.ExistsReturnBill(db, _ErpOrderNo, returnedBilltype);
            if (existTable != null && existTable.Rows.Count > 0)
            {
                //已存在单据
                return -1;
            }

            // Inserts the returned-order header. The parameters are bound below under the names
            // this SQL text uses.
            string addOrderDetailSql = @"INSERT INTO [BillIndex] 
                                                                      ([BRec],
                                                                      [ERec],
                                                                      [KRec],
                                                                      [BillDate],
                                                                      [Billcode],
                                                                      [billtype],
                                                                      [totalmoney],
                                                                      [totalinmoney],
                                                                      [totalqty],
                                                                      [period],
                                                                      [Checke],
                                                                      [RedWord],
                                                                      [comment],
                                                                      [explain],
                                                                      [Tax],
                                                                      [OrderId],
                                                                      [draft],
                                                                      [IFChecked]
                                                                    ) 
                                                                    VALUES 
                                                                     (@btypeid,
                                                                      @etypeid,
                                                                      @ktypeid,
                                                                      @BillDate,
                                                                      @Billcode,
                                                                      @billtype,
                                                                      @totalmoney,
                                                                      @totalinmoney,
                                                                      @totalqty,
                                                                      @period,
                                                                      @Checke,
                                                                      @RedWord,
                                                                      @Comment,
                                                                      @explain,
                                                                      @Tax,
                                                                      @OrderId,
                                                                      @draft,
                                                                      @IFChecked
                                                                    )";

            // The identity returned in the same batch becomes the billId of the SaleBill rows.
            addOrderDetailSql += "select @@IDENTITY;";
            db.AddInParam("BillCode", _ErpOrderNo);
            // A missing or unreadable createTime falls back to default(DateTime), which formats as
            // "0001-01-01".
            db.AddInParam("BillDate", index.createTime.ToDateTimeIfNull(default(DateTime)).ToString("yyyy-MM-dd"));
            db.AddInParam("BillType", returnedBilltype);
            // The comment is built with a limit of 255, trimmed again to 250 bytes, and stored in
            // Explain, while Comment stays empty.
            var comment = SaleReturnUtil.GetCommentStr(index, cfg, 255);
            db.AddInParam("Explain", SubOrderCommentLength(comment, 250));
            db.AddInParam("Comment", "");
            db.AddInParam("BtypeId", erpcfg.BTypeId);
            db.AddInParam("EtypeId", erpcfg.ETypeId);
            db.AddInParam("Ktypeid", erpcfg.KTypeId);
            // The fixed values for Checke, Period, RedWord and draft are always written to the
            // header.
            db.AddInParam("Checke", "00001");
            db.AddInParam("Period", "0");
            db.AddInParam("RedWord", "0");
            db.AddInParam("draft", "1");

            // The refund amount becomes both total fields.
            db.AddInParam("totalmoney", index.returnedFee);
            db.AddInParam("totalinmoney", index.returnedFee);
            db.AddInParam("accounte", "");
            db.AddInParam("DefDiscount", 0);
            db.AddInParam("ifcheck", "f");
            db.AddInParam("checkTime", DateTime.Now.ToString("yyyy-MM-dd"));
            db.AddInParam("inputno", erpcfg.ETypeId);
            db.AddInParam("nYearPeriod", 1);
            db.AddInParam("Tax", "0");
            db.AddInParam("OrderId", 0);
            db.AddInParam("IFChecked", "1");
            // Quantities are summed after parsing each as an int, with unreadable ones counted as
            // 0. For example, "2", "1" and "x" give 3.
            db.AddInParam("totalqty", index.returnedItems.Sum(x => x.returnedQty.ToInt(0)));

            // An identity that is null or unreadable becomes 0, which the caller treats as
            // failure.
            return db.ExecSQLReturnObj(addOrderDetailSql).ToInt32IfNull(0);//返回标识
        }
        /// <summary>
        /// 添加单据明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public virtual string addReturnedOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, returnedOrderListResult returnedOrder, DateTime BillDate)
        {
            // This local SQL hides the detailSql property and writes to SaleBill with
            // @billNumberID as the bill key.
            var detailSql = @"insert into SaleBill(
                                                                            billId,
                                                                            PRec,
                                                                            qty,
                                                                            SalePrice,
                                                                            Discount,
                                                                            DiscountPrice,
                                                                            costprice,
                                                                            total,
                                                                            TaxPrice,
                                                                            TaxTotal,
                                                                            Comment,
                                                                            Tax,
                                                                            KRec,
                                                                            AssQty,
                                                                            AssSalePrice,
                                                                            AssDiscountPrice,
                                                                            AssTaxPrice
                                                                            )
                                                                            values(
                                                                            @billNumberID,
                                                                            @PRec,
                                                                            @qty,
                                                                            @SalePrice,
                                                                            @Discount,
                                                                            @DiscountPrice,
                                                                            @costprice,
                                                                            @total,
                                                                            @TaxPrice,
                                                                            @TaxTotal,
                                                                            @Comment,
                                                                            @Tax,
                                                                            @KTypeID,
                                                                            @AssQty,
                                                                            @AssSalePrice,
                                                                            @AssDiscountPrice,
                                                                            @AssTaxPrice
                                                                            )";

            // Rows come straight from the returned items, one insert per item.
            var skusList = returnedOrder.returnedItems;

            // 如果同一商品设置成为几行，则循环导入
            for (int i = 0, count = skusList.Count; i < count; i++)
            {
                // Each item is mapped by SKU ID and owner ID in its own query, unlike the batch
                // lookup for sales orders.
                var skuInfo = SyncFactory.GetProduct(cfg.shopID.ToString()).GetPtypeBySkuID(db, cfg.shopID, skusList[i].skuId, skusList[i].skuOwnerID);

                // The first unmapped item stops the import, and the caller rolls back any earlier
                // rows.
                if (skuInfo == null)
                {
                    //没有找到相应的商品的卡日历
                    return "商品：【" + skusList[i].skuName + "】未设置商品对应关系";
                }

                db.AddInParam("billNumberID", indexId);
                // The ERP product ID from the mapping goes into the PRec column.
                db.AddInParam("PRec", skuInfo.ErpProductID);              //ERP物料内码
                db.AddInParam("date", DateTime.Now.ToString("yyyy-MM-dd"));
                // The returned quantity is written as given, with no unit conversion.
                db.AddInParam("qty", skusList[i].returnedQty);          //物料数量
                // The returned price fills SalePrice and, below, TaxPrice and every Ass price
                // column.
                db.AddInParam("SalePrice", skusList[i].returnedPrice);
                db.AddInParam("total", skusList[i].returnedTotal);
                db.AddInParam("Comment", "");                           //备注
                db.AddInParam("TaxPrice", skusList[i].returnedPrice);
                // TaxTotal is written as 0 and Tax as 0, so the returned amount appears only in
                // total.
                db.AddInParam("TaxTotal", 0);
                db.AddInParam("tax_total", skusList[i].returnedTotal);
                db.AddInParam("Tax", 0);

                db.AddInParam("KTypeID", erpcfg.KTypeId);
                db.AddInParam("btypeid", erpcfg.BTypeId);
                db.AddInParam("VchType", returnedBilltype);

                db.AddInParam("discounttotal", skusList[i].returnedTotal);
                db.AddInParam("AssQty", skusList[i].returnedQty);
                db.AddInParam("AssPrice", skusList[i].returnedPrice);
                db.AddInParam("AssDiscountPrice", skusList[i].returnedPrice);
                db.AddInParam("AssTaxPrice", skusList[i].returnedPrice);
                db.AddInParam("UnitRate", "1");
                db.AddInParam("PStutas", skusList[i].returnedPrice.ToDecimal(decimal.Zero) == decimal.Zero ? 1 : 0); //赠品状态,金额为0则视为赠品
                db.AddInParam("unit", 0);
                db.AddInParam("discount", 1);   //折扣     
                db.AddInParam("DiscountPrice", skusList[i].returnedPrice);
                db.AddInParam("costprice", 0);

                db.AddInParam("AssSalePrice", skusList[i].returnedPrice);

                // An insert that reports failure stops the loop and names the item.
                if (!db.ExecSQL(detailSql))
                {
                    return "导入退货单明细失败【" + skusList[i].skuName + "】";
                }
            }
            // An empty string means every item row was written.
            return "";
        }

        public override List<RaldalinReturnedOrder> SyncReturnedOrderStatus(RaldalinConfig cfg)
        {
            var erpdb = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            // Selects this shop's unsynced returned orders whose ERP bill in vBillIndex is type 45
            // with draft=0. The conditions on b in the WHERE clause drop rows that have no bill,
            // so the left join acts like an inner join.
            var sql = @"select a.ID,returnedOrderID,erpReturnedOrderID,issync  
                            from  RaldalinNewReturnedOrder a 
                            left join vBillIndex b on a.erpReturnedOrderID=b.BillCode
                            where 
                                a.issync=0 and b.draft=0 and a.shopId=@shopID and BillType=45 
                                and a.erpReturnedOrderID=b.BillCode  ";
            // The shop ID is passed as text here, unlike the numeric parameter used in
            // GetEshopOrderDetailItem.
            erpdb.AddInParam("shopID", cfg.shopID.ToString());
            return erpdb.GetEntityList<RaldalinReturnedOrder>(sql);
        }
        #endregion
        #endregion




        #region 取消订单
        /// <summary>
        /// 获取当前店铺需要被取消的订单列表
        /// </summary>
        /// <param name="cf"></param>
        /// <param name="saleId"></param>
        /// <param name="buyId"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="topPageSize"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetCancelList(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            // The defaults are overwritten by GetResultToTable's out values once the query runs.
            rowCount = 1;
            pageCount = 1;
            // The paging query is built step by step on db: source, columns, filters, page size
            // and sort. All of these must be set before GetResultToTable.
            db.AddSelect(@"RaldalinNewOrder a 
                            left join OrderIndex b on a.erpOrderNo = b.Billcode", "");
            // Erpdraft carries OrderIndex.checked, which is null when no ERP order matches.
            db.ColumnNames = "a.orderID,a.erpOrderNo,a.issync,a.finalFee,a.dlyfee,b.checked as Erpdraft ";
            db.AddInWhere("a.isCancel", "1");
            db.AddInWhere("a.shopId", cfg.shopID.ToString());
            db.PageSize = pageSize;
            db.SortColumnNames = "a.updateTime desc";
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinNewOrder>();
        }

        public override PageResult<List<RaldalinNewOrder>> GetCancelList(IDataBase db, QueryPageParam query)
        {
            // A null query or a shop ID of zero or less is rejected before any SQL is built.
            if (query == null || query.shopId <= 0)
            {
                throw new ArgumentNullException("query");
            }

            db.AddSelect(@"RaldalinNewOrder a ", "");
            // Erpdraft becomes a status text. An ERP bill in BillIndex or OrderIndex gives the
            // first message, a bill in COtherBillindex gives the second, and anything else gives
            // ''.
            db.ColumnNames = @"a.orderID,a.erpOrderNo,a.issync,a.finalFee,a.dlyfee,
                case when exists(
                select billcode from BillIndex where BillCode=a.erpOrderNo
                union 
                select billcode from OrderIndex where BillCode=a.erpOrderNo
                ) then '已审核请自行到ERP删除'
               when exists(
                select billcode from COtherBillindex where BillCode=a.erpOrderNo
                ) then '门店要货计划单已审核不通过'
                else '' end as Erpdraft";

            db.AddInWhere("a.isCancel", "1");
            db.AddInWhere("a.shopId", query.shopId.ToString());

            // The keyword filters only on orderID and is applied only when it is not blank.
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                db.AddInWhere("a.orderID", query.keyword);
            }

            db.PageSize = query.pageSize;
            db.SortColumnNames = "a.updateTime desc";

            int totalRows, totalPages;
            // Paging totals come back through the out arguments and are copied into the result
            // with the page size.
            var data = db.GetResultToTable(query.pageIndex, out totalRows, out totalPages).ToEntitiyList<RaldalinNewOrder>();
            return new PageResult<List<RaldalinNewOrder>>
            {
                data = data,
                pageCount = totalPages,
                pageSize = query.pageSize,
                rowCount = totalRows
            };
        }
        /// <summary>
        ///  获取可以进行取消的单据信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public override DataTable GetSyncOrderCancelAllList(IDataBase db, RaldalinConfig cfg)
        {
            // Selects this shop's orders that are not cancelled and whose ERP order is checked=1,
            // with the BillID returned as vchcode.
            var sql = @"select a.orderID,a.erpOrderNo,issync,b.checked as draft,b.billID as vchcode
                            from RaldalinNewOrder a
                            left join OrderIndex b on a.erpOrderNo = b.billcode
                            where  a.isCancel = 0 and b.checked=1  and a.shopId = '" + cfg.shopID + "'";
            // This filter is added to db's where list, separately from the raw SQL above.
            db.AddInWhere("b.Vchtype", VchType);
            return db.GetDataTable(sql);
        }
        /// <summary>
        /// 删除ERP订单
        /// </summary>
        /// <returns></returns>
        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            // Same selection as GetSyncOrderCancelAllList, narrowed to one shop order ID.
            var sql = @"select a.orderID,a.erpOrderNo,issync,b.checked as draft,b.billID as vchcode
                            from RaldalinNewOrder a
                            left join OrderIndex b on a.erpOrderNo = b.billcode
                            where a.isCancel = 0  and b.checked=1 and a.shopId = '" + cfg.shopID + "' and a.orderID=@a_orderID";
            db.AddInParam("a_orderID", order.orderID);
            db.AddInWhere("b.Vchtype", VchType);
            var dr = db.GetDataRow(sql);
            // No matching checked ERP order means nothing has to be deleted, so the result is
            // still true.
            if (dr == null)
            {
                return true;
            }

            // Rows are deleted only when the matched ERP order is checked.
            if (dr["draft"].ToInt32IfNull(0) == 1)
            {
                // Detail rows are deleted before the header in one batch. Both deletes repeat the
                // checked=1 and bill type conditions.
                sql = @"delete from OrderBill where billid in (select billid from OrderIndex where billid=@Vchcode and checked=1 and billtype=@billtype);
                        delete from OrderIndex where billid=@Vchcode and checked=1 and billtype=@billtype";
                db.AddInParam("Vchcode", dr["vchcode"].ToString());
                db.AddInParam("billtype", VchType);
                db.ExecSQL(sql);
            }



            // The method returns true on every path that does not throw.
            return true;
        }

        /// <summary>
        /// 取出已经存在QctOrder的订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="orderIds"></param>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetExistsOrder(IDataBase db, int shopId, List<string> orderIds)
        {
            // The order IDs are joined into an SQL list for the IN clause below.
            var str = orderIds.ToJoinSqlString();

            StringBuilder sbr = new StringBuilder();
            sbr.Append("Select ");
            sbr.Append("a.orderID,a.erpOrderNo ");
            sbr.Append("FROM ");
            sbr.Append("RaldalinNewOrder AS a ");
            // The inner join keeps only shop orders whose ERP order number matches an existing
            // OrderIndex bill.
            sbr.Append("inner JOIN OrderIndex b on a.erpOrderNo=b.billcode ");
            sbr.Append("where   ");
            sbr.Append(string.Format(" a.orderID in ({0}) and a.shopID='{1}'  ", str, shopId));

            // Only orderID and erpOrderNo are filled on the returned entities.
            return db.GetDataTable(sbr.ToString()).ToEntitiyList<RaldalinNewOrder>();
        }
        #endregion
        #region 修复订单

        /// <summary>
        /// 获取买家取消和未响应超时的情况
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetRepairList(IDataBase db, int shopId)
        {
            // The two parts are joined with UNION ALL. The first finds waiting-to-ship shop orders
            // with no imported ERP order in OrderIndex. The second finds closed shop orders whose
            // ERP order is still unchecked, not cancelled and not synced. All six placeholders
            // take the same shop ID.
            var sql = string.Format(@"
             select userCode,orderID,OriginalInfo from RaldalinOriginalOrder raldalin
             where
             raldalin.shopId={0}  and raldalin.OrderState='WAIT_SELLER_SEND_GOODS'
             and NOT exists(
             select a.orderID
             from  RaldalinNewOrder a 
             left join OrderIndex b on a.erpOrderNo=b.BillCode and  a.shopId={1} 
             where a.shopId={2}  and a.orderID=raldalin.orderID and a.erpOrderNo=b.BillCode
             )
             union all
             select userCode,orderID,OriginalInfo from RaldalinOriginalOrder raldalin
             where
             raldalin.shopId={3}  and raldalin.OrderState='TRADE_CLOSED'
             AND exists(
             select a.orderID
             from  RaldalinNewOrder a 
             left join OrderIndex b on a.erpOrderNo=b.BillCode and a.shopId={4}
             where a.shopId={5} and b.checked='0'  and a.orderID=raldalin.orderID and a.erpOrderNo=b.BillCode
             and a.isCancel=0 and a.issync=0
             )", shopId, shopId, shopId, shopId, shopId, shopId);

            return db.GetEntityList<RaldalinNewOrder>(sql);
        }
        /// <summary>
        /// 获取销售出库单的修复数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetRepairSaleOrderList(IDataBase db, int shopId)
        {

            // Reads the ReadOnlyTradeMemo flag from the shop's extended config.
            var repairTradeMemo = db.GetString(string.Format("select  keyvalue from RaldalinExtConfig where shopid='{0}' and keyword='{1}'", shopId, EnumIdentification.ReadOnlyTradeMemo));
            // When the flag reads as true, no repair rows are returned. A missing or unreadable
            // value counts as false.
            if (repairTradeMemo?.ToBoolean(false) == true)
            {
                return new List<RaldalinNewOrder>();
            }
            // Same two-part search as GetRepairList, but against BillIndex, where a match on
            // either BillCode or explain counts as the ERP bill.
            var sql = string.Format(@"
             select userCode,orderID,OriginalInfo from RaldalinOriginalOrder raldalin
             where
             raldalin.shopId={0}  and raldalin.OrderState='WAIT_SELLER_SEND_GOODS'
             and NOT exists(
             select a.orderID
             from  RaldalinNewOrder a 
             left join BillIndex b on (a.erpOrderNo=b.BillCode or a.erpOrderNo=b.explain) and a.shopId={1}
             where a.shopId={2} and (a.erpOrderNo=b.BillCode or a.erpOrderNo=b.explain) and a.orderID=raldalin.orderID 
             )
             union all
             select userCode,orderID,OriginalInfo from RaldalinOriginalOrder raldalin
             where
             raldalin.shopId={3}  and raldalin.OrderState='TRADE_CLOSED'
             AND exists(
             select a.orderID
             from  RaldalinNewOrder a 
             left join BillIndex b on (a.erpOrderNo=b.BillCode or a.erpOrderNo=b.explain) and a.shopId={4}
             where a.shopId={5} and (a.erpOrderNo=b.BillCode or a.erpOrderNo=b.explain) and a.orderID=raldalin.orderID 
             and a.isCancel=0 and a.issync=0
             )", shopId, shopId, shopId, shopId, shopId, shopId);
            return db.GetEntityList<RaldalinNewOrder>(sql);
        }
        /// <summary>
        /// 获取销售出库单的修复数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetRepairSaleOrder2List(IDataBase db, int shopId)
        {

            // Same flag check as GetRepairSaleOrderList.
            var repairTradeMemo = db.GetString(string.Format("select  keyvalue from RaldalinExtConfig where shopid='{0}' and keyword='{1}'", shopId, EnumIdentification.ReadOnlyTradeMemo));
            if (repairTradeMemo?.ToBoolean(false) == true)
            {
                return new List<RaldalinNewOrder>();
            }
            // The query text is the same as GetRepairSaleOrderList's.
            var sql = string.Format(@"
             select userCode,orderID,OriginalInfo from RaldalinOriginalOrder raldalin
             where
             raldalin.shopId={0}  and raldalin.OrderState='WAIT_SELLER_SEND_GOODS'
             and NOT exists(
             select a.orderID
             from  RaldalinNewOrder a 
             left join BillIndex b on (a.erpOrderNo=b.BillCode or a.erpOrderNo=b.explain) and a.shopId={1}
             where a.shopId={2} and (a.erpOrderNo=b.BillCode or a.erpOrderNo=b.explain) and a.orderID=raldalin.orderID 
             )
             union all
             select userCode,orderID,OriginalInfo from RaldalinOriginalOrder raldalin
             where
             raldalin.shopId={3}  and raldalin.OrderState='TRADE_CLOSED'
             AND exists(
             select a.orderID
             from  RaldalinNewOrder a 
             left join BillIndex b on (a.erpOrderNo=b.BillCode or a.erpOrderNo=b.explain) and a.shopId={4}
             where a.shopId={5} and (a.erpOrderNo=b.BillCode or a.erpOrderNo=b.explain) and a.orderID=raldalin.orderID 
             and a.isCancel=0 and a.issync=0
             )", shopId, shopId, shopId, shopId, shopId, shopId);
            return db.GetEntityList<RaldalinNewOrder>(sql);
        }
        #endregion


        #region 其它
        /// <summary>
        /// 获取单位
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public virtual string GetCurrentPtypeUnitID(IDataBase db, string ptypeid)
        {
            // Only the unit row that equals the product's base unit is selected.
            db.AddInParam("ptypeid", ptypeid);
            DataTable UnitDt = db.GetDataTable("select  p1.UnitsId,p1.Rate,p2.baseUnitId from PType_Units_Ext p1, ptype p2 where  p1.ptypeid=p2.typeid and p1.ptypeid=@ptypeid and p2.baseUnitId=p1.UnitsId");
            // Delegates to the DataTable overload, which supplies the default when no row is
            // found.
            return GetCurrentPtypeUnitID(UnitDt);
        }

        /// <summary>
        /// 获取单位
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public virtual string GetCurrentPtypeUnitID(DataTable dt)
        {

            // No base unit row gives "0".
            if (dt == null || dt.Rows.Count == 0)
            {
                return "0";
            }
            // The UnitsId of the first row is returned.
            return dt.Rows[0]["UnitsId"].ToString();
        }

        /// <summary>
        /// 获取商品对应的箱规信息
        /// </summary>
        /// <param name="ptypeInfo"></param>
        /// <param name="orderDetail"></param>
        /// <returns></returns>
        public virtual PtypeUnitAdpterResult GetPtypeUnit(IDataBase db, RaldalinConfig cfg, QFPtypeInfo ptypeInfo, OrderDetailResult orderDetail)
        {
            // A missing product gives null, so callers must check before using the result.
            if (ptypeInfo == null)
            {
                return null;
            }
            //如果不进行单位匹配，则所有单位为基本单位
            var isMatchUnit = OrderImportUtil.isMatchUnit(cfg);
            // With unit matching off, the line is kept in the base unit with rate 1 and its
            // quantity unchanged.
            if (!isMatchUnit)
            {
                return new PtypeUnitAdpterResult
                {
                    unit = ptypeInfo.Unit1,
                    unitId = "1",
                    Rate = 1,
                    qty = orderDetail.qty.ToDecimalIfNull(0)
                };
            }

            // With unit matching on, the shop line's unit and rate must match one of the product's
            // three units.
            return GetPtypeUnit(db, ptypeInfo, orderDetail);
        }
        /// <summary>
        /// 获取商品对应的箱规信息
        /// </summary>
        /// <param name="ptypeInfo"></param>
        /// <param name="orderDetail"></param>
        /// <returns></returns>
        public virtual PtypeUnitAdpterResult GetPtypeUnit(IDataBase db, QFPtypeInfo ptypeInfo, OrderDetailResult orderDetail)
        {
            if (ptypeInfo == null)
            {
                return null;
            }

            // The shop line's largest unit and its rate drive the match. An unreadable rate
            // becomes 0 and will not match.
            var skuUnit = orderDetail.maxUnit;
            var skuUnitRate = orderDetail.maxUnitRate.ToDecimalIfNull(0);
            var skuQty = orderDetail.qty.ToDecimalIfNull(0);
            PtypeUnitAdpterResult result = null;

            // A match needs both the unit name and the rate to agree with the same unit level.
            if (skuUnit == ptypeInfo.Unit1 && skuUnitRate == 1)
            {
                result = new PtypeUnitAdpterResult
                {
                    unit = ptypeInfo.Unit1,
                    unitId = "1",
                    Rate = 1,
                    qty = skuQty
                };
            }
            else if (skuUnit == ptypeInfo.Unit2 && skuUnitRate == ptypeInfo.UnitRate1)
            {
                // The quantity is passed through unchanged, not multiplied by the rate.
                result = new PtypeUnitAdpterResult
                {
                    unit = ptypeInfo.Unit2,
                    unitId = "2",
                    Rate = ptypeInfo.UnitRate1,
                    qty = skuQty
                };
            }
            else if (skuUnit == ptypeInfo.Unit3 && skuUnitRate == ptypeInfo.UnitRate2)
            {
                result = new PtypeUnitAdpterResult
                {
                    unit = ptypeInfo.Unit3,
                    unitId = "3",
                    Rate = ptypeInfo.UnitRate2,
                    qty = skuQty
                };
            }

            // Null when no unit level matches.
            return result;
        }
        /// <summary>
        /// 获取订单统计信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public override Dictionary<string, int> GetAllOrderCountByDateTime(IDataBase db, DateTime start, DateTime end)
        {
            //用于统计每天进入Erp的全部订单信息，包含系统导入和手工录单等，如果存在重复的ERP订单会导致重复发货等问题
            var sql = "select CONVERT(varchar(7),BillDate, 23) as [date],count(1) as [count] " +
                            "from OrderIndex a " +
                            "where BillType=300 " +
                            "and BillDate >= '" + start.ToString("yyyy-MM-dd") + "' and BillDate <= '" + end.ToString("yyyy-MM-dd") + "' " +
                            "and not exists (select 1 from RaldalinNewOrder where a.BillCode=erpOrderNo) " +
                            "group by CONVERT(varchar(7),BillDate, 23);";

            // CONVERT style 23 cut to varchar(7) gives "yyyy-MM", so each key is a month. The
            // count covers bill type 300 orders in the date range that have no matching imported
            // shop order.
            return db.GetDataTable(sql).ToDictionary(k => k["date"].ToString(),
                v => v["count"].ToInt32IfNull(0));
        }


        /// <summary>
        /// Marks an ERP sales bill or sales order as finished (BillOver = 1) on request.
        /// </summary>
        public override bool StopBill(IDataBase db, int shopId, RaldalinConfig cfg, StopBillParam param)
        {
            // Only sale_bill (301) and sale_order (300) are mapped. Any other type leaves 0.
            var billType = 0;
            switch (param.billType.ToEnum(EnumUpOrderType.UNKNOWN))
            {
                case EnumUpOrderType.sale_bill:
                    billType = 301;
                    break;
                case EnumUpOrderType.sale_order:
                    billType = 300;
                    break;

            }
            try
            {
                // An unsupported type throws code -5 with the type's description.
                if (billType == 0)
                {
                    throw new WMSException(-5, "不支持[" + EnumHelper.GetMemberDescription<EnumUpOrderType>(param.billType.ToEnum(EnumUpOrderType.UNKNOWN)) + "]类型的单据进行终止。");
                }
                DataTable dt = new DataTable();
                // The bill is found by its number together with the mapped type.
                var sql = @"select top 1 * from orderindex where  Billcode=@Number and billtype=@billType";
                db.AddInParam("Number", param.billNo);
                db.AddInParam("billType", billType);
                dt = db.GetDataTable(sql);
                // An unknown bill throws code -2.
                if (dt == null || dt.Rows.Count == 0)
                {
                    throw new WMSException(-2, "未找到单据，请在全程通或ERP中确认单据信息。");
                }

                // A bill that is already finished throws code -5 and is not changed.
                if (dt.Rows[0]["billover"].ToInt32IfNull(0) == 1)
                {
                    throw new WMSException(-5, "单据已被终止或完成，请在ERP中确认单据信息。");
                }
                // Appends a marker to Explain and sets BillOver for the found BillID.
                db.ExecSQL(string.Format(@"update orderindex set Explain=Explain + '[WMS回写，强制完成]',BillOver = 1 where BillID={0}", dt.Rows[0]["BillID"]));
            }
            catch (WMSException e)
            {

                // WMSException is thrown again with the same code and message. Other exceptions
                // pass through unchanged.
                throw new WMSException(e.ErrorCode, e.Message);
            }
            // True is returned only when no exception was thrown.
            return true;
        }

        #endregion

    }
}
