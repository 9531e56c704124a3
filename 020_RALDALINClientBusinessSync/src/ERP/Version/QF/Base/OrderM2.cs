/*
 * Imports storefront orders into an ERP database as bills of one fixed bill type, and answers
 * later queries about those bills for syncing, cancelling and counting. ImportOrder walks a batch
 * and hands each order to AddErpOrder. AddErpOrder opens a per-shop connection and starts a
 * transaction, then resolves the ERP settings and the ordering store. It writes the bill header
 * through addOrderIndex, one detail row per item through AddOrderDetail, an optional delivery-fee
 * row through AddOrderDetailDlyFee, and a relation record, rolling back and logging at the first
 * failure. Every step shares one IDataBase, whose parameters are added with AddInParam just before
 * each query or procedure call that uses them.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.QF.Common;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.Base
{
    /// <summary>
    /// Most members are virtual or overrides, so a subclass can replace a single step, such as the
    /// header or detail insert, and keep the rest of the import flow.
    /// </summary>
    public class OrderM2 : Interface.IOrderM2
    {
        /// <summary>
        /// Written as the BillType of every header created here and used as the bill-type filter in
        /// most lookups below, so imported bills and the bills later queried stay the same kind.
        /// </summary>
        public const int BillType = 704;

        /// <summary>
        /// 导入订单到erp
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="orders"></param>
        /// <returns></returns>
        public override ImportOrderResult ImportOrder(RaldalinConfig cfg, int JobbatchId, List<OrderIndexResult> orders)
        {
            // Counts are accumulated per order from the status string that AddErpOrder returns.
            var result = new ImportOrderResult();
            result.successCount = 0;
            result.failCount = 0;
            // An empty or null batch returns zero counts and raises no events.
            if (orders == null || orders.Count == 0)
            {
                return result;
            }
            foreach (var order in orders)
            {
                var status = AddErpOrder(cfg, JobbatchId, order);
                // AddErpOrder returns "1" for an inserted bill, "" when a bill with the same code
                // already exists, and "0" for any failure. For example, statuses "1", "", "0" add
                // one to each of successCount, existCount and failCount.
                switch (status)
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
                // An order that already had a bill is reported to callEvent as a success, just
                // like a new import, so only real failures are reported as failed.
                bool isSuccess = status == "1" || status == "";
                this.callEvent(cfg, order, isSuccess);
            }
            return result;
        }

        /// <summary>
        /// 获取订货客户信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public virtual BtypeInfo GetErpPosByEcShopUserId(IDataBase db, int shopID, string userId)
        {
            // Takes the first ERP customer id mapped to this storefront store and shop in
            // RaldalinCustomerRelations, then returns the non-deleted PosInfo row whose
            // PosToBTypeRec equals it. The ids are converted to varchar to fit BtypeInfo's string
            // fields. When nothing matches, callers fall back to the configured default customer.
            var sql = $@"
               select convert(varchar,BRec) as btypeid,Brec,convert(varchar,PosId) as btypeid3,convert(varchar,KRec) as ktypeId
                from PosInfo b where deleted=0 and
                PosToBTypeRec in (select top(1) ErpBtypeID from  RaldalinCustomerRelations where EcShopStoreID =@userId and shopID=@shopID ); 
               ";
            db.AddInParam("userId", userId);
            db.AddInParam("shopID", shopID);
            var result = db.GetEntity<BtypeInfo>(sql);

            return result;
        }
        /// <summary>
        /// 同步订单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        public virtual string AddErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order)
        {
            // Failure messages are written through this log DAL so a failed order can later be
            // retried with ImportOrderByLog.
            var logDal = new RALDALINOrderLogDal();
            //因为系统参数和erp基础资料设置都是任意文件启动,导致如果不是一个文件启动设置不会立即生效
            //所以采用连接串的方式去获取实时的配置
            var db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                // All writes for one order share this transaction. Every early return below rolls
                // it back first, so a half-written bill is never committed.
                db.BeginTransaction();
                //1.获取erp基本信息
                var erpcfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                // A null config means the ERP base settings are missing, and nothing can be
                // imported for this shop.
                if (erpcfg == null)
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置");
                    return "0";
                }
                // A store-specific customer found through the relation table overrides the
                // configured defaults. BtypeID and BtypeID3 are replaced together, and only when
                // BtypeID is non-empty.
                var erpbtype = GetErpPosByEcShopUserId(db, cfg.shopID, order.userID);
                var btypeId = erpcfg.BTypeId;
                var btypeId3 = erpcfg.BTypeId3;
                if (erpbtype != null && !string.IsNullOrEmpty(erpbtype.BtypeID))
                {
                    btypeId = erpbtype.BtypeID;
                    btypeId3 = erpbtype.BtypeID3;
                }
                // The chosen ids are written back into erpcfg because every later step reads the
                // customer from erpcfg, not from these locals.
                erpcfg.BTypeId = btypeId;
                erpcfg.BTypeId3 = btypeId3;

                //下单客户必须是门店
                if ((erpcfg.BTypeId3.ToInt32IfNull(0) < 1))
                {
                    // BTypeId3 holds the store's PosId. A null or non-numeric value becomes 0
                    // through ToInt32IfNull and fails the check above, so orders from customers
                    // that are not stores are rejected.
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, order, $"下单客户【{order.userName}】不是门店,不能导入为【配送单】");
                    return "0";
                }
                //获取导入订单的配置信息
                erpcfg = OrderImportUtil.GetOrderErpCfg(db, erpcfg, erpbtype, cfg, order);
                // The order's own createTime is rewritten to a date-only string, and a missing or
                // unparsable value becomes today. The header's BillDate and MoneyDate and each
                // detail row's SendDate all derive from this value.
                order.createTime = order.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd"); //排除时分秒
                //2. 插入订单主表
                var indexId = addOrderIndex(db, cfg, erpcfg, order);
                var retValue = string.Empty;
                // -1 is addOrderIndex's signal that the bill code already exists. The order is
                // rolled back without a log entry and returned as "", which ImportOrder counts as
                // existing.
                if (indexId == -1)
                {
                    db.RollbackTransaction();
                    return "";
                }
                else if (indexId < 1)
                {
                    // Other values below 1 are error codes from the header procedure, which
                    // QFHelper turns into a log message.
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, order, QFHelper.GetAddOrderIndexErrorMeg(indexId));
                    return "0";
                }
                //3. 插入订单明细
                retValue = AddOrderDetail(db, cfg, erpcfg, indexId, order);
                if (!string.IsNullOrEmpty(retValue))
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, order, retValue);
                    return "0";
                }
                //6.  插入邮费订单明细
                retValue = AddOrderDetailDlyFee(db, cfg, erpcfg, indexId, order, order.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(retValue))
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, order, retValue);
                    return "0";
                }
                //7. 关联表
                var flag = new RaldalinOrderDal().addRelation(db, cfg, order, "", BillType, "配送单");
                if (!flag)
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败");
                    return "0";
                }
                // The success log is passed db so it is written inside the transaction and commits
                // with the bill. Failure logs are written after rollback and are not passed db.
                logDal.addLog(cfg.shopID, JobbatchId, order, "导入订单成功", 1, "", db);
                db.CommitTransaction();
                return "1";
            }
            catch (Exception ex)
            {
                // Any exception, including a parse error from a non-numeric price or id, rolls
                // back the whole order. It is logged with level 3 and a trace, and the method
                // returns "0".
                db.RollbackTransaction();
                logDal.addLog(cfg.shopID, JobbatchId, order, "导入订单引发异常:" + ex.Message, 3);
                this.writelog("导入订单引发异常", cfg, ex);
            }
            return "0";
        }
        /// <summary>
        /// Logs under a caption that carries the shop id. The exception trace is included only when
        /// ex is given, and the entry is written at Info level.
        /// </summary>
        protected void writelog(string msg, RaldalinConfig cfg, Exception ex = null)
        {
            var logger = LogHelper.GetLogger();
            logger.Caption = "Winform服务之QF出错 shop:" + cfg.shopID;
            logger.Content.AppendNewLine(msg);
            if (ex != null)
            {
                logger.WriteTraceLog(ex);
            }
            logger.WriteLog(LogType.Info);
        }

        /// <summary>
        /// 添加订单主表信息
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="index"></param>
        /// <param name="ErpOrderNo">如果有订单号，使用订单号</param>
        /// <returns></returns>
        public virtual int addOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, string ErpOrderNo = "")
        {
            // An explicit ERP order number wins. Otherwise the bill code is derived from the
            // storefront order id and the shop id, so re-importing the same order produces the
            // same code.
            var billCode = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                billCode = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID); ;
            }
            // The duplicate check runs before any insert, so a second import of the same order
            // returns -1 and writes nothing.
            var dt = ExistsBill(db, billCode, BillType.ToString());
            if (dt != null && dt.Rows.Count != 0)
            {
                return -1;
            }
            var sendway = "";
            var btypeId = erpcfg.BTypeId;
            // When a store PosId is known, the send way and the header's customer are read from
            // that PosInfo row, replacing the configured BTypeId. Without a PosId, the send way
            // stays empty.
            if (!string.IsNullOrWhiteSpace(erpcfg.BTypeId3))
            {
                db.AddInParam("PosId", erpcfg.BTypeId3);
                sendway = db.GetString("select top 1 sendway from PosInfo where PosId=@PosId");
                db.AddInParam("PosId", erpcfg.BTypeId3);
                btypeId = db.GetString("select top 1 PosToBTypeRec from PosInfo where PosId=@PosId");
            }

            // Each name matches a Gp_InsertBillIndex argument. The bill date and money date are
            // both the date-only createTime set by AddErpOrder.
            db.AddInParam("BillDate", index.createTime);
            db.AddInParam("BillCode", billCode);
            db.AddInParam("BillType", BillType);
            // Comment text is built from the order and capped at 255 characters.
            db.AddInParam("Comment", OrderImportUtil.GetCommentStr(index, cfg, 255));
            db.AddInParam("ARec", 0);
            db.AddInParam("BREc", btypeId);
            db.AddInParam("ERec", erpcfg.ETypeId);
            db.AddInParam("KRec", erpcfg.KTypeId);
            db.AddInParam("KRec2", 0);
            db.AddInParam("CheckE", erpcfg.ETypeId);
            db.AddInParam("ifchecked", 0);
            db.AddInParam("BillE", erpcfg.ETypeId);
            // The bill total is the paid amount plus the promotion amount. For example, finalFee
            // 90 and pmtFee 10 give TotalMoney 100.
            db.AddInParam("TotalMoney", index.finalFee.ToDecimalIfNull() + index.pmtFee.ToDecimalIfNull());
            db.AddInParam("TotalQty", index.itemsQty);
            db.AddInParam("TotalInMoney", 0);
            db.AddInParam("BenefitMoney", 0);
            db.AddInParam("jsyetotal", 0);
            db.AddInParam("Tax", 0);
            // Explain repeats the bill code.
            db.AddInParam("Explain", billCode);
            db.AddInParam("OrderId", 0);
            db.AddInParam("posid", erpcfg.BTypeId3);
            db.AddInParam("MoneyDate", index.createTime);
            db.AddInParam("QualityStatus", 0);
            db.AddInParam("GSPID", 0);
            // A fresh GUID is generated on every call, so each header gets a new unique id.
            db.AddInParam("UniqueBillid", Guid.NewGuid().ToString());
            db.AddInParam("BillStatus", 0);
            db.AddInParam("PrintTime", 0);
            db.AddInParam("nSysFlag", 0);
            db.AddInParam("NextBillId", null);
            db.AddInParam("OfficeId", 0);
            db.AddInParam("OutStockLaw", 0);
            db.AddInParam("SendWay", sendway);
            db.AddInParam("RedBillid", null);
            // The detail count is the item count only. A delivery-fee row added later is not
            // included.
            db.AddInParam("BillDetailCount", index.orderItems.Count);
            db.AddInParam("InvoiceID", null);
            db.AddInParam("HandOverTime", null);
            db.AddInParam("invoice", "");
            db.AddInParam("JsFlag", "");
            db.AddInParam("BillID", 0);
            db.AddInParam("KeepBillID", 0);
            db.AddInParam("flag", 0);
            db.AddInParam("DRec", erpcfg.DTypeId);
            db.AddInParam("VipCardID", 0);
            db.AddInParam("BTYPEAttorneyid", 0);
            db.AddInParam("YS_Weway", "");
            db.AddInParam("YS_ADDR", "");
            db.AddInParam("YS_DW", "");
            db.AddInParam("YS_Date", null);
            db.AddInParam("YS_WKFS", "");
            db.AddInParam("YS_WKZT", "");
            db.AddInParam("YS_DHWD", "");
            db.AddInParam("CGJLSinge", "");
            db.AddInParam("ZGJLSinge", "");
            db.AddInParam("TSChecker", 0);
            db.AddInParam("IPAddress", "");
            db.AddInParam("ComputerName", "");
            db.AddInParam("LoginUserID", erpcfg.ETypeId);
            db.AddInParam("Auditid", 0);
            db.AddInParam("WTPosid", 0);
            db.AddInParam("pricetype", 0);
            db.AddInParam("costrate", 0);
            // The settlement customer comes from BTypeId2, which is separate from the ordering
            // customer in BREc.
            db.AddInParam("JSBRec", erpcfg.BTypeId2);
            db.AddInParam("DealBlackJGM", 0);
            // The procedure's return value is the new BillID on success. AddErpOrder treats values
            // below 1 as failure and passes a positive value on to the detail inserts.
            db.AddReturnParam();
            db.ExecProc("Gp_InsertBillIndex");
            return db.GetReturnValue<int>();
        }

        /// <summary>
        /// 订单单据是否存在
        /// </summary>
        /// <param name="billCode"></param>
        /// <param name="billType"></param>
        /// <returns></returns>
        public virtual DataTable ExistsBill(IDataBase db, string billCode, string billType)
        {
            // Matches on both code and type. addOrderIndex treats any returned row as a duplicate.
            db.AddInParam("billcode", billCode);
            db.AddInParam("BillType", billType);
            return db.GetDataTable($"select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
        }

        /// <summary>
        /// 添加订单明细
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public virtual string AddOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult index)
        {
            // Parsed once and used for every row's SendDate.
            var BillDate = index.createTime.ToDateTimeIfNull();
            var details = index.orderItems;
            // Item-to-warehouse data is loaded once for the whole order, then resolved per item by
            // GetKType.
            var KTypeDt = OrderImportUtil.GetKTypeList(db, cfg, details); //获取商品关联的仓库
            var stockDal = SyncFactory.GetStock(cfg.shopID.ToString());
            var prodDal = SyncFactory.GetProduct(cfg.shopID.ToString());
            // ERP product mappings for all SKUs in the order are fetched in one call and searched
            // in memory inside the loop.
            var ptypeDt = prodDal.GetProductByEcshopSkuIds(db, cfg.shopID, details).ptype.ToEntitiyList<QFPtypeInfo>();
            var spName = "YI_ModifySendBill";
            //需要处理单位换算
            var adpterDal = new OrderM3();
            // The loop stops at the first problem item and returns its message. Rows already
            // inserted for this bill are undone by the caller's rollback.
            for (var i = 0; i < details.Count; i++)
            {
                //1.查找商品和erp的关系
                var prod = ptypeDt.Find(x => x.EcShopSkuID == details[i].skuId);
                if (prod == null)
                {
                    return $"商品：【{details[i].skuName}】未设置商品对应关系";
                }
                if (string.IsNullOrEmpty(prod.PtypeID))
                {
                    return $"商品：【{details[i].skuName}】未在erp中查询到，请重新设置商品对应关系";
                }
                //2.获取订单明细需要用到的值
                var ktypeId = OrderImportUtil.GetKType(cfg, erpcfg, KTypeDt, details[i].StorageId); //获取商品对应的仓库id
                var prec = prod.Prec.ToString();
                var tax = "0"; //商品的进项税
                decimal price;
                decimal total;
                var detailprice = details[i].price.ToDecimalIfNull(); //含税
                // With a tax rate of zero, price and total are the item's tax-inclusive values
                // parsed as they are.
                if (ValidationHelper.IsNullOrEmpty(tax) || decimal.Parse(tax) == decimal.Zero)
                {
                    price = decimal.Parse(details[i].price);
                    total = decimal.Parse(details[i].total);
                }
                else
                {
                    price = decimal.Parse(details[i].price) / (1 + decimal.Parse(tax) / 100);//不含税
                    total = decimal.Parse(details[i].total) / (1 + decimal.Parse(tax) / 100);
                }
                //获取库存批次号(库存批次号为GoodsBatchID，需要注意)
                var paramBatch = new QueryGoodsBatchParam() { cfg = cfg, ptypeId = prod.Prec.ToString(), ktypeId = ktypeId };
                var batchInfo = stockDal.GetGoodsBatchInfo(db, paramBatch);
                if (batchInfo == null)
                {
                    return $"商品：【{details[i].skuName}】未获取到库存批次信息请补足库存后在下载订单";
                }
                var qty = details[i].qty;
                // Without a conversion, the row uses unit 1, rate 1 and the storefront quantity
                // unchanged.
                var unitId = "1";
                decimal unitRate = 1;
                #region 根据erp和电商的商品关系进行换算
                //因为erp存算的是基本单位的数量但是单价是经过多个单位汇总的数量做了换算得到的结果
                //所以下单的数量和单价需要进行换算
                var detailPtypeUnit = adpterDal.GetPtypeUnit(db, cfg, prod, details[i]);
                if (detailPtypeUnit != null)
                {
                    // A zero rate is rejected before it can zero out the prices.
                    if (detailPtypeUnit.Rate == 0M)
                    {
                        return $"商品：【{details[i].skuName}】的单位换算关系为0";
                    }
                    qty = detailPtypeUnit.maxQty.ToString("0.00");
                    unitId = detailPtypeUnit.unitId;
                    unitRate = detailPtypeUnit.Rate;
                    price *= unitRate;
                    detailprice *= unitRate;
                }
                #endregion

                db.AddInParam("BillID", indexId);
                // Row numbers start at 1, and the fee row continues after the last item.
                db.AddInParam("ord", (i + 1)); //序号
                db.AddInParam("SourceBillID", null);
                db.AddInParam("SourceBillCode", "");
                db.AddInParam("prec", prec);
                db.AddInParam("KRec", ktypeId);
                db.AddInParam("SourceOutFactoryDate", null);
                // Blank batch dates are sent as null rather than as empty strings.
                db.AddInParam("OutFactoryDate", string.IsNullOrWhiteSpace(batchInfo.OutFactoryDate) ? null : batchInfo.OutFactoryDate);
                db.AddInParam("SourceValidityPeriod", null);
                db.AddInParam("ValidityPeriod", string.IsNullOrWhiteSpace(batchInfo.UsefulEndDate) ? null : batchInfo.UsefulEndDate);
                db.AddInParam("Sourcejobnumber", "");
                db.AddInParam("jobnumber", batchInfo.JobNumber);
                db.AddInParam("unit", unitId);
                db.AddInParam("Qty", qty);
                db.AddInParam("FactQty", 0);
                // SalePrice and TaxPrice carry the tax-inclusive, unit-scaled detail price, while
                // AssSalePrice and AssTaxPrice carry price. These are equal while the tax rate is
                // zero.
                db.AddInParam("SalePrice", detailprice);
                db.AddInParam("TaxPrice", detailprice);
                db.AddInParam("costprice", batchInfo.price);
                db.AddInParam("total", total);
                // TaxTotal passes the storefront total string unconverted, beside the parsed
                // total.
                db.AddInParam("TaxTotal", details[i].total);
                db.AddInParam("comment", "");
                db.AddInParam("Eligible", "合格");
                db.AddInParam("RetailPrice", 0);
                db.AddInParam("SourceCostPrice", 0);
                db.AddInParam("OrdStatus", 0);
                db.AddInParam("AuditQty", null);
                // An empty GoodsOrderID gives provider 0. A non-numeric one throws and is caught
                // by AddErpOrder.
                var ProviderId = string.IsNullOrEmpty(batchInfo.GoodsOrderID) ? 0 : Convert.ToInt32(batchInfo.GoodsOrderID);
                db.AddInParam("ProviderId", ProviderId);
                db.AddInParam("ptypeSource", 0);
                db.AddInParam("GRec", 0);
                //使用批次表的mainbatchid对应单据明细表.stockuniqueid不可重复，如果为空
                var stockuniqueid = string.IsNullOrEmpty(batchInfo.GoodsBatchID) ? System.Guid.NewGuid().ToString() : batchInfo.GoodsBatchID;
                db.AddInParam("StockUniqueId", stockuniqueid); //库存批次唯一id
                db.AddInParam("tax", tax);
                db.AddInParam("JobCode", "");
                db.AddInParam("GermJobnumber", string.IsNullOrWhiteSpace(batchInfo.GermJobNumber) ? "" : batchInfo.GermJobNumber);
                db.AddInParam("SourceGermJobnumber", "");
                db.AddInParam("ModiMode", 0);
                db.AddInParam("CheckReportNo", string.IsNullOrWhiteSpace(batchInfo.CheckReportNo) ? "" : batchInfo.CheckReportNo);
                db.AddInParam("SourceCheckReportNo", "");
                db.AddInParam("UnitRate", unitRate);
                db.AddInParam("AssQty", qty);
                db.AddInParam("AssSalePrice", price);
                db.AddInParam("AssTaxPrice", price);
                // The send date is midnight of the bill date.
                db.AddInParam("SendDate", BillDate.ToString("yyyy-MM-dd 00:00:00"));
                db.AddInParam("Info1", "");
                db.AddInParam("Info2", "");
                db.AddInParam("Info3", "");
                db.AddInParam("Info4", "");
                db.AddInParam("Info5", "");
                db.AddInParam("Info6", "");
                db.AddInParam("Info7", "");
                db.AddInParam("Info8", "");
                db.AddInParam("Info9", "");
                db.AddInParam("Info10", "");
                db.AddInParam("sourcejobcode", "");
                db.AddInParam("DHSJ", null);
                db.AddInParam("QYSJ", null);
                db.AddInParam("WKFS", "");
                db.AddInParam("WKZT", "");
                db.AddInParam("DHCTWD", "");
                db.AddInParam("SHR", "");
                db.AddInParam("JSYY", "");
                db.AddInParam("BGY", "");
                db.AddInParam("BHGCLCS", null);
                db.AddInParam("CYSL", null);
                db.AddInParam("JGMQty", 0);
                db.AddInParam("SendbillCode", "");
                db.AddInParam("stopuse", 0);
                db.AddInParam("SHSSSL", 0);
                db.AddInParam("SHJSSL", 0);
                db.AddInParam("YSSL", 0);
                db.AddInParam("YSHGSL", 0);
                db.AddInParam("YSJSSL", 0);
                db.AddInParam("YSJSYY", 0);
                // Items whose productType is "1" are sent with price type 1, and all others with
                // 0.
                db.AddInParam("PriceType", details[i].productType == "1" ? 1 : 0);
                db.AddInParam("PromotionID", 0);
                db.AddInParam("PromotionBillCode", "");
                db.AddInParam("PromotionComment", "");
                db.AddInParam("PromotionBillID", 0);
                db.AddReturnParam();
                db.ExecProc(spName);
                // A negative return from the procedure aborts the order with the SKU name in the
                // message.
                if (db.GetReturnValue<int>() < 0)
                {
                    return $"导入订单明细失败【{details[i].skuName}】";
                }
            }
            return "";
        }

        /// <summary>
        /// 把物流费作为订单的一个产品明细导入
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        protected virtual string AddOrderDetailDlyFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult index, DateTime BillDate)
        {
            // Delivery fee is imported as one extra detail row of a product configured for that
            // purpose.
            var dlyFee = index.dlyFee.ToDecimalIfNull();
            // 导入订单商品明细
            // 运费:作为产品导入订单明细
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec) || dlyFee <= 0)
            {
                // No extension config, no fee product, or a fee of zero or less means there is
                // nothing to add. An empty string reports success.
                return "";
            }

            // The batch is looked up with the configured fee product and default warehouse, while
            // the row's prec comes from extCfg.dlyFeePrec.
            var param = new QueryGoodsBatchParam() { cfg = cfg, ptypeId = erpcfg.DlyFeePTypeId, ktypeId = erpcfg.KTypeId, };
            var batchInfo = SyncFactory.GetStock(cfg.shopID.ToString()).GetGoodsBatchInfo(db, param);
            db.AddInParam("BillID", indexId);
            // Placed after the items. For example, three items make this row number 4.
            db.AddInParam("ord", (index.orderItems.Count + 1)); //序号
            db.AddInParam("SourceBillID", null);
            db.AddInParam("SourceBillCode", "");
            db.AddInParam("prec", cfg.extCfg.dlyFeePrec);
            db.AddInParam("KRec", erpcfg.KTypeId);
            db.AddInParam("SourceOutFactoryDate", null);
            db.AddInParam("OutFactoryDate", string.IsNullOrWhiteSpace(batchInfo.OutFactoryDate) ? null : batchInfo.OutFactoryDate);
            db.AddInParam("SourceValidityPeriod", null);
            db.AddInParam("ValidityPeriod", string.IsNullOrWhiteSpace(batchInfo.UsefulEndDate) ? null : batchInfo.UsefulEndDate);
            db.AddInParam("Sourcejobnumber", "");
            db.AddInParam("jobnumber", batchInfo.JobNumber);
            // One unit at the fee price, so quantity 1, unit price, total and tax total all equal
            // the fee.
            db.AddInParam("unit", 1);
            db.AddInParam("Qty", 1);
            db.AddInParam("FactQty", 0);
            db.AddInParam("SalePrice", dlyFee);
            db.AddInParam("TaxPrice", dlyFee);
            db.AddInParam("costprice", batchInfo.price);
            db.AddInParam("total", dlyFee);
            db.AddInParam("TaxTotal", dlyFee);
            db.AddInParam("comment", "");
            db.AddInParam("Eligible", "合格");
            db.AddInParam("RetailPrice", 0);
            db.AddInParam("SourceCostPrice", 0);
            db.AddInParam("OrdStatus", 0);
            db.AddInParam("AuditQty", null);
            var ProviderId = string.IsNullOrEmpty(batchInfo.GoodsOrderID) ? 0 : Convert.ToInt32(batchInfo.GoodsOrderID);
            db.AddInParam("ProviderId", ProviderId);
            db.AddInParam("ptypeSource", 0);
            db.AddInParam("GRec", 0);
            //使用批次表的mainbatchid对应单据明细表.stockuniqueid不可重复，如果为空
            var stockuniqueid = string.IsNullOrEmpty(batchInfo.GoodsBatchID) ? System.Guid.NewGuid().ToString() : batchInfo.GoodsBatchID;
            db.AddInParam("StockUniqueId", stockuniqueid); //库存批次唯一id
            db.AddInParam("tax", 0);
            db.AddInParam("JobCode", "");
            db.AddInParam("GermJobnumber", string.IsNullOrWhiteSpace(batchInfo.GermJobNumber) ? "" : batchInfo.GermJobNumber);
            db.AddInParam("SourceGermJobnumber", "");
            db.AddInParam("ModiMode", 0);
            db.AddInParam("CheckReportNo", string.IsNullOrWhiteSpace(batchInfo.CheckReportNo) ? "" : batchInfo.CheckReportNo);
            db.AddInParam("SourceCheckReportNo", "");
            db.AddInParam("UnitRate", 1);
            db.AddInParam("AssQty", 1);
            db.AddInParam("AssSalePrice", dlyFee);
            db.AddInParam("AssTaxPrice", dlyFee);
            db.AddInParam("SendDate", BillDate.ToString("yyyy-MM-dd 00:00:00"));
            db.AddInParam("Info1", "");
            db.AddInParam("Info2", "");
            db.AddInParam("Info3", "");
            db.AddInParam("Info4", "");
            db.AddInParam("Info5", "");
            db.AddInParam("Info6", "");
            db.AddInParam("Info7", "");
            db.AddInParam("Info8", "");
            db.AddInParam("Info9", "");
            db.AddInParam("Info10", "");
            db.AddInParam("sourcejobcode", "");
            db.AddInParam("DHSJ", null);
            db.AddInParam("QYSJ", null);
            db.AddInParam("WKFS", "");
            db.AddInParam("WKZT", "");
            db.AddInParam("DHCTWD", "");
            db.AddInParam("SHR", "");
            db.AddInParam("JSYY", "");
            db.AddInParam("BGY", "");
            db.AddInParam("BHGCLCS", null);
            db.AddInParam("CYSL", null);
            db.AddInParam("JGMQty", 0);
            db.AddInParam("SendbillCode", "");
            db.AddInParam("stopuse", 0);
            db.AddInParam("SHSSSL", 0);
            db.AddInParam("SHJSSL", 0);
            db.AddInParam("YSSL", 0);
            db.AddInParam("YSHGSL", 0);
            db.AddInParam("YSJSSL", 0);
            db.AddInParam("YSJSYY", 0);
            db.AddInParam("PriceType", 0);
            db.AddInParam("PromotionID", 0);
            db.AddInParam("PromotionBillCode", "");
            db.AddInParam("PromotionComment", "");
            db.AddInParam("PromotionBillID", 0);
            db.AddReturnParam();
            db.ExecProc("YI_ModifySendBill");

            // A negative return from the procedure is reported as an error, and AddErpOrder then
            // rolls back the whole order.
            if (db.GetReturnValue<int>() < 0)
            {
                return "将运费导为订单明细失败【" + 1 + "】";
            }
            return "";
        }

        /// <summary>
        /// 获取已导入未转单的qct订单数据(计算订单是否取消的信息)
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {
            //erp和商城都没有转单
            var sql = string.Format(@" select a.orderID,erpOrderNo,issync,cast(c.krec as VARCHAR) as storageID
                            from  RaldalinNewOrder a 
                            left join vBillIndex c on c.BillCode=a.erpOrderNo and a.shopId={0} and c.draft=0 and c.BillType={1}
                            where a.issync=0 and c.billtype={2} and c.draft=0  and c.ifchecked=1 and a.shopId={3} order by id desc", shopId, BillType, BillType, shopId);
            return db.GetEntityList<RaldalinNewOrder>(sql);
        }

        /// <summary>
        /// 作废或删除erp订单(作废 唯一编号订单存在且未审核和未转单)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            //判断是否作废
            var sql = @"select a.orderID,a.erpOrderNo,a.issync,b.draft,b.BillID
                            from RaldalinNewOrder a
                            left join BillIndex b on a.erpOrderNo = b.Billcode
                            where a.isCancel =0  and b.draft=1 and a.shopId = '" + cfg.shopID.ToString() + @"' and a.orderID=@orderID";
            db.AddInParam("orderID", order.orderID);
            db.AddInWhere("b.billtype" ,BillType.ToString());
            var dt = db.GetDataRow(sql);
            if (dt == null) return true;
            //单据判断单据是否未审核
            if (dt["draft"].ToBoolean(false))
            {
                sql = @"delete from SendBill where BillId in (select BillId from BillIndex where billId=@billNumberID and draft=1 and billtype=@billtype);
                        delete from BillIndex where BillId=@billNumberID and draft=1 and billtype=@billtype";
                db.AddInParam("billNumberID", dt["BillID"].ToString());
                db.AddInParam("billtype", BillType);
                //不存在审核单不可能出现审核生产单据的情况
                var flag = db.ExecSQL(sql);
                // A failed delete is reported as false. Every other path returns true.
                if (!flag)
                {
                    return flag;
                }
            }
            return true;
        }

        /// <summary>
        /// 获取订单明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg">参数</param>
        /// <param name="orderId">订单id</param>
        /// <param name="erpOrder">erp订单编号</param>
        /// <returns>ErpDt表示Erp订单明细，ecDt电商平台订单明细</returns>
        public override OrderCallBackParam GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            // Two result sets come from one batch. The first holds the ERP detail rows of the
            // non-draft bill joined to their storefront SKU mapping. The second holds the
            // storefront items whose ERP quantity is still below the ordered quantity.
            var sql = $@"
                        select 
                        a.prec,a.Qty,q.EcShopSkuID,0 as IsGift,q.OwnerID,0 as itemID,bill.billCode as ErpOrderId
                        from Sendbill a
                        left JOIN BillIndex  bill on a.billId=bill.billId and Bill.billtype='{BillType}'
                        left join ptype b ON  a.PRec=b.Rec 
                        left join RaldalinProductRelations q on a.Prec=q.ErpProductID  and q.shopID=@shopID
                        where  b.rec=q.ErpProductID and bill.draft=0  AND bill.billCode=@erpBillcode;";
            sql += $" select * from  RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID order BY itemID asc,goodsType asc;";
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            db.AddInParam("shopID", cfg.shopID);
            var dataset = db.GetDataSet(sql);
            // Table 0 is the ERP side and table 1 the storefront side.
            var result = new OrderCallBackParam() { ErpDt = dataset.Tables[0], ecdt = dataset.Tables[1] };
            // 存在子件,重新获取ECdt
            if (result.ErpDt != null && result.ErpDt.Rows != null && result.ErpDt.Rows.Count > 0)
            {
                var sqlStr = "select OriginalInfo from RaldalinOriginalOrder where OrderId=@OrderId;";
                db.AddInParam("OrderId", orderId);
                var orderStr = db.GetString(sqlStr);
                var originOrder = orderStr.ParseFormJson<OrderIndexResult>();
                if (originOrder != null && originOrder.orderItems != null && originOrder.orderItems.Any())
                {
                    foreach (System.Data.DataRow item in result.ErpDt.Rows)
                    {
                        var detail = originOrder.orderItems.FirstOrDefault(i => i.skuId == item["EcShopSkuID"].ToString() && i.skuOwnerID == item["OwnerID"].ToString());
                        if (detail != null)
                        {
                            item["Qty"] = detail.qty;
                        }
                    }
                }
            }
            // The copy is taken after the Qty overwrite and before GetOrderItems runs. ErpDt is
            // then replaced with this copy, so any change GetOrderItems makes to the table does
            // not reach the caller.
            var erpDtTmp = dataset.Tables[0].Copy();
            result.ecdt = OrderCallBackUtil.GetOrderItems(result);
            result.ErpDt = erpDtTmp;
            return result;
        }

        /// <summary>
        /// 获取订单全部同步作废的单据
        /// </summary>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public override DataTable GetSyncOrderCancelAllList(IDataBase db, RaldalinConfig cfg)
        {
            //订单已同步 单据未审核 or 订单未同步 单据存在
            var sql = @"select a.orderID,a.erpOrderNo,issync,b.checked as draft,b.billID as vchcode
                            from RaldalinNewOrder a
                            left join billindex b on a.erpOrderNo = b.billcode
                            where " +
                      @" a.isCancel = 0 and b.checke=0 and b.draft=1 " +
                      @" and a.shopId = '" + cfg.shopID.ToString() + "'";
            db.AddInWhere("b.BillType", BillType.ToString());
            return db.GetDataTable(sql);
        }

        /// <summary>
        /// Returns the orders among the given ids whose ERP order number has any BillIndex row. The
        /// ids are turned into an IN list by ToJoinSqlString.
        /// </summary>
        public override List<RaldalinNewOrder> GetExistsOrder(IDataBase db, int shopId, List<string> orderIds)
        {
            var sqlIn = orderIds.ToJoinSqlString();
            var sqlstr = string.Format(@"select a.orderID,a.erpOrderNo 
                            from RaldalinNewOrder a 
                            INNER JOIN  billindex b on a.erpOrderNo=b.BillCode
                            where a.orderID in ({0}) and a.shopID='{1}';", sqlIn, shopId);
            return db.GetDataTable(sqlstr).ToEntitiyList<RaldalinNewOrder>();
        }
        /// <summary>
        /// Retries one logged order by fetching it again from the storefront API by id and running
        /// the normal import with batch id 0. A newly imported or already existing bill marks the
        /// log state 1 and returns "0". Any other outcome returns a message string.
        /// </summary>
        public override string ImportOrderByLog(RaldalinConfig cfg, int logId)
        {
            var db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            var logDal = new RALDALINOrderLogDal();
            var model = logDal.GetModel(db, logId, cfg.shopID);
            if (model == null)
            {
                return "日志不存在";
            }
            //获取订单
            var raldalinAPI = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            Dictionary<string, string> p = new Dictionary<string, string>();
            p.Add("orderID", model.OrderId);
            var order = raldalinAPI.OrderGetAll(p);
            // Only the first order returned for the id is imported.
            if (order == null || order.result.orders.Count == 0)
            {
                return "商城订单已不存在";
            }
            var status = AddErpOrder(cfg, 0, order.result.orders[0]);
            if (status != "1" && status != "")
            {
                return "同步失败";
            }
            logDal.UpdateState(db, logId, 1, model.OrderId, cfg.shopID.ToString());
            return "0";
        }

        /// <summary>
        /// 获取 yyyy-MM 每月的订单总数
        /// </summary>
        /// <param name="start">yyyy-MM-dd</param>
        /// <param name="end">yyyy-MM-dd</param>
        /// <returns></returns>
        public override Dictionary<string, int> GetAllOrderCountByDateTime(IDataBase db, DateTime start, DateTime end)
        {
            //BillDate在SQLserver数据库的类型是smalldatetime，CONVERT(varchar(7), getdate(), 23)
            var sql = $@"select CONVERT(varchar(7),BillDate, 23) as [date],count(1) as [count] 
                            from OrderIndex a
                            where BillType={BillType} 
                            and BillDate >= '{start.ToString("yyyy-MM-dd")}' and BillDate <= '{end.ToString("yyyy-MM-dd")}'
                            and not exists (select 1 from RaldalinNewOrder where a.BillCode=erpOrderNo)
                            group by CONVERT(varchar(7),BillDate, 23);";
            // Months with no bills have no key. Counts that cannot be parsed become 0.
            return db.GetDataTable(sql).ToDictionary(k => k["date"].ToString(), v => v["count"].ToInt32IfNull(0));
        }

    }
}
