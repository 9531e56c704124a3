/*
 * Imports shop orders into the ERP's sales order tables SO_SOMain and SO_SODetails, and answers
 * the sync, cancel, callback and reporting queries that run against those tables and OrderIndex.
 * ImportOrder runs AddErpOrder once per order through MutexHelper and counts the string code it
 * returns: "1" means imported, "" means already present, anything else means failed. AddErpOrder
 * resolves the ERP settings and the customer, salesperson and department overrides. It then opens
 * one transaction and calls AddOrderIndex for the header, AddOrderDetail for the lines and
 * addRelation for the link, and it rolls back on any failure. Most helpers first queue named
 * values on the shared IDataBase with AddInParam and then run SQL that names them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Data;
using System.Transactions;
using RALDALIN.SDK;

using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using static RALDALIN.Client.Business.Sync.ERP.Version.SyncFactory;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model.MethodResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YYU8.Base
{
   /// <summary>
   /// Order import and lookup for this ERP version. Nearly every member is virtual or an override,
   /// so a derived version can replace one step, such as number generation or the detail insert
   /// SQL, and keep the rest of the flow.
   /// </summary>
   public class OrderM2 : IOrderM2
    {
        /// <summary>
        /// Bill type used to filter OrderIndex in the stop list, the cancel list and QtyCalc.
        /// GetAllOrderCountByDateTime writes 300 as a literal, so changing this constant does not
        /// change that query.
        /// </summary>
        public const string Billtype = "300";

        /// <summary>
        /// Returns per-run counters; each order is processed on its own, so one failure does not
        /// stop the rest of the batch.
        /// </summary>
        public override ImportOrderResult ImportOrder(RaldalinConfig cfg, int JobbatchId, List<OrderIndexResult> orders)
        {
            ImportOrderResult result = new ImportOrderResult();
            result.successCount = 0;
            result.failCount = 0;
            // With a null or empty list no work is done, and the result comes back with both
            // counters at zero.
            if (orders == null || orders.Count == 0)
            {
                return result;
            }
            for (int i = 0, length = orders.Count; i < length; i++)
            {
                // Each order gets its own clone of the configuration, and that clone is what
                // AddErpOrder and callEvent receive for this order.
                var _config = (RaldalinConfig)cfg.Clone();

                // AddErpOrder is passed as a delegate so MutexHelper can run it keyed by the order
                // ID, with the cloned config, batch ID and order as its arguments.
                MutexHelperAction mutexHelperAction = new MutexHelperAction(AddErpOrder);
                string iscreate = MutexHelper.GetMutexExec(orders[i].orderID, mutexHelperAction, _config, JobbatchId, orders[i]);
                // Maps AddErpOrder's return codes: "1" → successCount, "" (the order already
                // exists in the ERP) → existCount, and "0" or any other string → failCount.
                switch (iscreate)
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
                // An already-existing order is reported to callEvent as a success. For example, ""
                // adds to existCount but still passes true, while "0" passes false.
                bool issuccess = (iscreate == "1" || iscreate == "");
                callEvent(_config, orders[i], issuccess);
            }
            return result;
        }

        /// <summary>
        /// 添加订单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="jobbatchId"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public virtual string AddErpOrder(RaldalinConfig cfg, int jobbatchId, OrderIndexResult order)
        {
            RALDALINOrderLogDal log = new RALDALINOrderLogDal();
            RaldalinOrderDal dal = new RaldalinOrderDal();
            // The database is chosen per shop, so each shop's orders go into that shop's ERP
            // database.
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                // GetConfig comes from the static SyncFactory import and returns the shop's
                // configuration provider, which is then used for the ERP type and the customer
                // lookups.
                var config = GetConfig(cfg.shopID.ToString());
                //获取配置
                RaldalinConfigErp erpcfg = config.GetErpType(db, cfg);
                // Without ERP settings nothing can be mapped, so the order is logged at level 2
                // and failed before any transaction is opened.
                if (erpcfg == null)
                {
                    log.addLog(cfg.shopID, jobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0");
                    return "0";
                }
                //获取配置经销商的业务员
                BtypeInfo btypeInfo = config.GetErpBtypeByEcShopUserId(db, cfg.shopID, order.userID);
                // A customer mapped to the shop user replaces the configured customer. Its
                // salesperson and department replace the defaults only when they are non-blank, so
                // a mapping that has only a customer keeps the default salesperson and department.
                if (btypeInfo != null && !string.IsNullOrEmpty(btypeInfo.BtypeID))
                {
                    erpcfg.BTypeId = btypeInfo.BtypeID;
                    if (!string.IsNullOrWhiteSpace(btypeInfo.EtypeID))
                    {
                        erpcfg.ETypeId = btypeInfo.EtypeID;
                        // The salesperson info is rebuilt from the mapping with only the ID and
                        // full name filled in.
                        erpcfg.EtypeInfo = new EtypeInfo() { EtypeID = btypeInfo.EtypeID, EFullName = btypeInfo.EFullName };
                    }
                    if (!string.IsNullOrWhiteSpace(btypeInfo.DtypeID))
                    {
                        erpcfg.DTypeId = btypeInfo.DtypeID;
                    }
                }
                //设置对应信息
                erpcfg = OrderImportUtil.GetOrderErpCfg(db, erpcfg, btypeInfo, cfg, order);
                //检查是否是例外仓库的订单
                if (OrderImportUtil.CheckExceptWarehouse(cfg, erpcfg, order.StorageId))
                {
                    dal.addRelation(db, cfg, order);
                    dal.UpdateSyncTag(db, order.orderID, cfg.shopID);
                    log.addLog(cfg.shopID, jobbatchId, order, "订单处于例外仓库中，已排除", 1);
                    return "1";
                }
                //处理订单时间
                order.createTime = order.createTime.ToDateTimeIfNull(new DateTime()).ToString("yyyy-MM-dd 00:00:00.000");
                //开启事务
                db.BeginTransaction();
                //添加订单
                int indexId = AddOrderIndex(db, cfg, order, erpcfg);
                // -1 from AddOrderIndex means a header with this number already exists. The
                // transaction is rolled back and "" is returned without a log entry.
                if (indexId == -1)
                {
                    db.RollbackTransaction();
                    return "";
                }
                // 0 (or any value below 1) means the header insert could not be confirmed.
                if (indexId < 1)
                {
                    db.RollbackTransaction();
                    log.addLog(cfg.shopID, jobbatchId, order, "订单导入失败", 2, "0");
                    return "0";
                }
                //添加订单明细
                string detailmsg =
                AddOrderDetail(db, cfg, erpcfg, indexId, order.orderItems, order.createTime.ToDateTimeIfNull(new DateTime()));

                if (!string.IsNullOrEmpty(detailmsg))
                {
                    db.RollbackTransaction();
                    log.addLog(cfg.shopID, jobbatchId, order, detailmsg, 2, "0");
                    return "0";
                }
                //添加订单关系
                if (!dal.addRelation(db, cfg, order))
                {
                    db.RollbackTransaction();
                    log.addLog(cfg.shopID, jobbatchId, order, "订单导入失败", 2, "0");
                    return "0";
                }
                //记录结果
                log.addLog(cfg.shopID, jobbatchId, order, "导入订单成功", 1, "", db);

                db.CommitTransaction();

                return "1";

            }
            catch (Exception ex)
            {
                // Any exception from the lookups or inserts rolls back and is logged at level 3
                // with its message. Execution then falls through to the final return "0".
                db.RollbackTransaction();
                log.addLog(cfg.shopID, jobbatchId, order, "导入订单引发异常:" + ex.Message, 3, "0");

            }
            finally
            {
                // Runs on every exit path, including the early returns inside try, so the
                // transaction object is always released.
                db.DestroyTransaction();
            }
            return "0";
        }

        protected virtual string IndexOrderBillSql
        {
            get
            {
                return @"  INSERT INTO [OrderIndex]  ([btypeid],
                                                          [etypeid],
                                                          [ktypeid],
                                                          [BillDate],
                                                          [Billcode],
                                                          [billtype],
                                                          [totalmoney],
                                                          [totalqty],
                                                          [period],
                                                          [checked],
                                                          [redWord],
                                                          [comment],
                                                          [explain],
                                                          [reachDate],
                                                          [Checke],
                                                          [Tax],
                                                          [BillStatus],
                                                          [etypeid2],
                                                          [WayMode],
                                                          [WayBillCode],
                                                          [GoodsNumber],
                                                          [PackWay],
                                                          [TEL],
                                                          [DtypeId],
                                                          STypeID,
                                                          CustomerTotal,CID,DealBTypeID,Ntotalmoney,Rate,IfAudit
                                                        ) 
                                                         
                                                         select * from (
                                                            select @btypeid as c1,
                                                          @etypeid  as c2,
                                                          @ktypeid  as c3,
                                                          @BillDate  as c4,
                                                          @Billcode  as c5,
                                                          @billtype  as c6,
                                                          @totalmoney  as c7,
                                                          @totalqty  as c8,
                                                          @period  as c9,
                                                          @checked  as c10,
                                                          @redWord   as c11,
                                                          @comment  as c12,
                                                          @explain  as c13,
                                                          @ReachDate  as c14,
                                                          @Checke  as c15,
                                                          @Tax  as c16,
                                                          @BillStatus   as c17,
                                                          @etypeid2  as c18,
                                                          @WayMode  as c19,
                                                          @WayBillCode  as c20,
                                                          @GoodsNumber  as c21,
                                                          @PackWay  as c22,
                                                          @TEL  as c23,
                                                          @DtypeId  as c24,
                                                          @STypeID  as c25,
                                                          @CustomerTotal as c26,
                                                          @CID   as c27,
                                                          @DealBTypeID as c28,
                                                          @Ntotalmoney as c29,
                                                          1 as   c30,
                                                          @IfAudit as c40
                                                        )a where  Not EXISTS(select billcode from OrderIndex where (BillCode=@billcode or explain=@billcode) and BillType=@BillType); 

                                                        select @@IDENTITY;";
            }
        }

        /// <summary>
        /// Picks the next free 10-digit document number. It reads the counter, adds increment and
        /// zero-pads the sum: a counter of 1234 with increment 1 gives "0000001235". If ExistsBill
        /// finds that code in cSOCode or cDefine10, it recurses with increment+1 and tries 1236.
        /// The counter is not written here; AddcDLCodeSeed does that after the insert.
        /// </summary>
        protected virtual string GetcDLCode(IDataBase db, out int seed, int increment = 1)
        {
            string sql = "select cNumber as Maxnumber From VoucherHistory  Where  CardNumber='17' and cContent is NULL";
            int _seed = db.GetInt32(sql);
            seed = _seed + increment;
            string seedstr = seed.ToString("D10");
            //检查是否重复
            DataTable dt = ExistsBill(db, seedstr, "");
            if (dt != null && dt.Rows.Count > 0)
            {
                return GetcDLCode(db, out seed, increment+1);
            }
            return seedstr;
        }

        protected virtual bool AddcDLCodeSeed(IDataBase db, int seed)
        {
            // The cNumber<seed condition makes the counter move only forward. A seed at or below
            // the stored value leaves it unchanged.
            string sql = $@"update VoucherHistory set cNumber={seed} where CardNumber='17' and cContent is NULL and cNumber<{seed}";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 添加订单信息
        /// </summary>
        /// <param name="index"></param>
        /// <param name="cfg"></param>
        /// <returns>-1 表示已存在,0失败</returns>
        protected virtual int AddOrderIndex(IDataBase db, RaldalinConfig cfg, OrderIndexResult index, RaldalinConfigErp erpcfg, string ErpOrderNo = "")
        {

            string _ErpOrderNo = ErpOrderNo;
            // A caller may pass an explicit ERP order number. Otherwise it is derived from the
            // shop order ID and the shop ID.
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                _ErpOrderNo = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);
            }

            // Lookup by the derived number, which is stored in cDefine10 below. Re-importing the
            // same shop order is therefore detected here.
            DataTable dt = ExistsBill(db, _ErpOrderNo, "");
            if (dt != null && dt.Rows.Count > 0)
            {
                //订单已存在
                return -1;
            }
            string sql = $@"
                        Insert Into SO_SOMain(csysbarcode,ivtid,cbustype,cstcode,ddate,csocode,ccuscode,cdepcode,cpersoncode,cexch_name,iexchrate,itaxrate,cmemo,cmaker,dpredatebt,
                                dpremodatebt,bdisflag,ccusname,breturnflag,iverifystate,iswfcontrolled,bcashsale,bmustbook,cinvoicecompany,bOrder,dcreatesystime,cDefine10,ID) 
                        VALUES  (@csysbarcode,@ivtid,@cbustype,@cstcode,@ddate,@csocode,@ccuscode,@cdepcode,@cpersoncode,@cexch_name,@iexchrate,@itaxrate,@cmemo,@cmaker,@dpredatebt,
                                @dpremodatebt,@bdisflag,@ccusname,@breturnflag,@iverifystate,@iswfcontrolled,@bcashsale,@bmustbook,@cinvoicecompany,@bOrder,@dcreatesystime,@cDefine10,@ID);";
            string comment = OrderImportUtil.GetCommentStr(index, cfg, 255);
            // A buyer memo containing the "积分换购" marker adds that tag to the header memo.
            if (index.buyerMemo != null && index.buyerMemo.Contains("积分换购"))
            {
                comment = comment + "【积分换购】";
            }
            var cstcode=GetCstCode(db);

            // The header ID is the current maximum plus one, and it is written explicitly into the
            // ID column.
            var id= GetSOMainId(db);
            int seed;
            // The out seed is kept so the counter can be advanced once the header exists.
            string csocode = GetcDLCode(db, out seed,1);
            // The system barcode is built from a fixed prefix and the ERP order number.
            db.AddInParam("csysbarcode", $@"||SA17|{_ErpOrderNo}");
            db.AddInParam("ID", id);
            db.AddInParam("ivtid", 95);
            db.AddInParam("cbustype", "普通销售");
            db.AddInParam("cstcode", cstcode);
            db.AddInParam("ddate", index.createTime);
            // cSOCode receives the generated document number, and cDefine10 receives the
            // shop-derived order number. This is why the lookups in this class match on either
            // column.
            db.AddInParam("csocode", csocode);
            db.AddInParam("ccuscode", erpcfg.BtypeInfo.BUserCode);
            // Uses the department code from the resolved department info when it is non-blank,
            // otherwise the configured default cfg.Drec.
            db.AddInParam("cdepcode", !string.IsNullOrWhiteSpace(erpcfg.DtypeInfo?.DUserCode)? erpcfg.DtypeInfo.DUserCode : cfg.Drec);
            // The salesperson code and the maker name both come from erpcfg.EtypeInfo, and the
            // customer code and name come from erpcfg.BtypeInfo.
            db.AddInParam("cpersoncode", erpcfg.EtypeInfo.EUserCode);
            db.AddInParam("cexch_name", "人民币");
            db.AddInParam("iexchrate", 1);
            db.AddInParam("itaxrate", 0);
            db.AddInParam("cmemo", comment);
            db.AddInParam("cmaker", erpcfg.EtypeInfo.EFullName);
            db.AddInParam("dpredatebt", index.createTime);
            db.AddInParam("dpremodatebt", index.createTime);
            db.AddInParam("bdisflag", 0);
            db.AddInParam("ccusname", erpcfg.BtypeInfo.BFullName);
            db.AddInParam("breturnflag", 0);
            db.AddInParam("iverifystate", 0);
            db.AddInParam("iswfcontrolled", 0);
            db.AddInParam("bcashsale", 0);
            db.AddInParam("bmustbook", 0);
            db.AddInParam("cinvoicecompany", erpcfg.BtypeInfo.BUserCode);
            db.AddInParam("bOrder", 0);
            db.AddInParam("dcreatesystime", index.createTime);
            db.AddInParam("cDefine10", _ErpOrderNo);
            // The ExecSQL result is not used. Success is judged by reading the row back by its
            // document number.
            db.ExecSQL(sql);
            string BillNumberId = db.GetString($"select top 1 cSOCode from SO_SOMain where cSOCode='{csocode}' ");
            // The counter is advanced only when the header row is actually there, so a failed
            // insert does not use up a number.
            if (!string.IsNullOrWhiteSpace(BillNumberId))
            {
                AddcDLCodeSeed(db,seed);
            }
            // The returned ID is the key AddOrderDetail uses to find the document number for its
            // lines.
            if (!string.IsNullOrEmpty(BillNumberId))
            {
                return id;
            }
            return 0;

        }

        /// <summary>
        /// Returns the first SO_SOMain row whose cSOCode or cDefine10 equals the code. Callers
        /// treat any returned row as "taken".
        /// </summary>
        public virtual DataTable ExistsBill(IDataBase db, string billCode, string billType)
        {
            db.AddInParam("billcode", billCode);
            string sql = $@"select top 1 * from SO_SOMain  where (cSOCode=@billcode or cDefine10=@billcode)";
            return db.GetDataTable(sql);
        }


        /// <summary>
        /// Reads the sale type flagged as default; AddOrderIndex writes the returned value as the
        /// header's cstcode.
        /// </summary>
        public virtual string GetCstCode(IDataBase db)
        {
            string sql = $@"select top 1 * from saleType  where  bDefault=1";
            return db.GetString(sql);
        }

        public virtual int GetSOMainId(IDataBase db)
        {
            // Next header ID as max+1; for example, an existing maximum of 57 gives 58.
            string sql = $@"select max(Id) from SO_SOMain";
            return db.GetInt32(sql)+1;
        }

        public virtual int GetSODetailsId(IDataBase db)
        {
            // Next detail-line ID as max+1. AddOrderDetail calls this once per line, after the
            // previous line's insert, so consecutive lines get consecutive IDs.
            string sql = $@"select max(isosid) from SO_SODetails";
            return db.GetInt32(sql) + 1;
        }

        /// <summary>
        /// Returns "" when every line was inserted, or a message naming the first failing SKU. On a
        /// message the caller rolls back, so partly inserted lines do not remain. An empty details
        /// list inserts nothing and returns "".
        /// </summary>
        protected virtual string AddOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<OrderDetailResult> details, DateTime BillDate)
        {
            // Loads the ERP product records mapped to the order's SKU IDs in one call. Each line
            // is then matched in memory by EcShopSkuID.
            List<PtypeInfo> products = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details).ptype.ToEntitiyList<PtypeInfo>();
            int iSOsID = 0;
            // The document number is read back from the header so every line carries the same
            // cSOCode.
            var cSOCode = db.GetString($"select top 1 cSOCode from SO_SOMain where ID={indexId}");
            for (int i = 0, length = details.Count; i < length; i++)
            {
                PtypeInfo ptype = products.Find(x => (x.EcShopSkuID == details[i].skuId));
                // A SKU without a product mapping stops the import with a message naming the item.
                if (ptype == null)
                {
                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";
                }
                string _good_id = ptype.PtypeID;
                // A mapping whose ERP product ID is empty is reported separately from a missing
                // mapping.
                if (string.IsNullOrEmpty(_good_id))
                {
                    return "商品：【" + details[i].skuName + "】未在erp中查询到";
                }
                iSOsID= GetSODetailsId(db);
                QueryGoodsBatchParam paramBatchParam = new QueryGoodsBatchParam();
                paramBatchParam.cfg = cfg;
                paramBatchParam.ptypeId = _good_id;
                paramBatchParam.stypeid = erpcfg.STypeId;
                // Id ties the line to the header row by the header's ID.
                db.AddInParam("Id", indexId);
                db.AddInParam("iSOsID", iSOsID);
                db.AddInParam("cSOCode", cSOCode);
                db.AddInParam("cInvCode", ptype.PUserCode);
                db.AddInParam("dPreDate", BillDate);
                db.AddInParam("dpremodate", BillDate);
                db.AddInParam("iQuantity", details[i].qty);
                db.AddInParam("iNum", details[i].qty);
                // The same unit price is written as the quoted, unit, tax-inclusive and native
                // price. The line total is written as money, sum and native amounts, with tax at 0
                // and both discount rates at 100.
                db.AddInParam("iQuotedPrice", details[i].price);
                db.AddInParam("iUnitPrice", details[i].price);
                db.AddInParam("iTaxUnitPrice", details[i].price);
                db.AddInParam("iMoney", details[i].total);
                db.AddInParam("iTax", 0);
                db.AddInParam("iSum", details[i].total);
                db.AddInParam("iDisCount", 0);
                db.AddInParam("iNatUnitPrice", details[i].price);
                db.AddInParam("iNatMoney", details[i].total);
                db.AddInParam("iNatTax", 0);
                db.AddInParam("iNatSum", details[i].total);
                db.AddInParam("KL", 100);
                db.AddInParam("KL2", 100);
                db.AddInParam("cInvName", ptype.PFullName);
                db.AddInParam("iTaxRate", 0);
                db.AddInParam("iInvExchRate", 1);
                db.AddInParam("cUnitID", ptype.Unit1);
                // The line barcode appends the 1-based line position to the document number; the
                // third line ends in "|3".
                db.AddInParam("cbSysBarCode", $@"||SA17|{cSOCode}|{i+1}");
                // The statement refers to exactly the parameters queued above, so a column added
                // to GetOrderDetailSql needs a matching AddInParam here.
                if (!db.ExecSQL(GetOrderDetailSql()))
                {
                    return "导入订单明细失败【" + details[i].skuName + "】";
                }
            }
            return "";

        }

        /// <summary>
        /// Returns "" when the fee is skipped or inserted, and a message when the insert fails. It
        /// is skipped when there is no extended config, no dlyFeePrec setting, or a shipping fee of
        /// 0 or less (a null fee counts as 0).
        /// </summary>
        protected virtual string AddOrderDetailDlyFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult index, DateTime BillDate)
        {
            var dlyfee = index.dlyFee.ToDecimalIfNull(0);
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec) || dlyfee <=0 )
            {
                return "";
            }
            string _unitid = GetCurrentPtypeUnitID(db, erpcfg.DlyFeePTypeId);
            DataTable mdt = GetCurrentPtypeMUnitID(db, erpcfg.DlyFeePTypeId);
            string _mUnitID = "0";
            string _mQty = "1";
            string _mUnitRate = "1";
            // Without a sales-unit row the fee uses the base unit with quantity 1 and rate 1.
            if (mdt == null || mdt.Rows.Count == 0)
            {
                _mUnitID = _unitid;
                _mQty = "1";
                _mUnitRate = "1";
            }
            else
            {
                _mUnitID = mdt.Rows[0]["unitsid"].ToString();
                // The sales-unit quantity is the inverse of its rate, formatted to two decimals. A
                // rate of 12 gives 0.0833… → "0.08". A rate of 0 throws DivideByZeroException, and
                // a non-numeric rate throws in decimal.Parse.
                decimal? mQty = "1".ToDecimal() / decimal.Parse(mdt.Rows[0]["rate"].ToString());
                _mQty = mQty.ToString("0.00");
                _mUnitRate = mdt.Rows[0]["rate"].ToString();
            }
            QueryGoodsBatchParam paramBatchParam = new QueryGoodsBatchParam();
            paramBatchParam.cfg = cfg;
            paramBatchParam.ptypeId = erpcfg.DlyFeePTypeId;
            paramBatchParam.ktypeId = erpcfg.KTypeId;
            paramBatchParam.stypeid = erpcfg.STypeId;
            // The stock service supplies the production date, expiry date and batch number for the
            // fee product in the configured warehouse.
            GoodsBatchQuery goodsquery = SyncFactory.GetStock(cfg.shopID.ToString()).GetGoodsBatchInfo(db, paramBatchParam);
            db.AddInParam("ProduceDate", goodsquery.OutFactoryDate);
            db.AddInParam("ValidDate", goodsquery.UsefulEndDate);
            db.AddInParam("GoodsNumber", goodsquery.JobNumber);
            db.AddInParam("MUnitID", _mUnitID);
            db.AddInParam("MQty", _mQty);
            db.AddInParam("MUnitRate", _mUnitRate);
            db.AddInParam("billNumberID", indexId);
            db.AddInParam("ptypeid", erpcfg.DlyFeePTypeId);
            db.AddInParam("qty", 1);
            string _tax = "0";
            db.AddInParam("price", dlyfee);
            db.AddInParam("ReachQty", 0);
            db.AddInParam("Comment", "");
            db.AddInParam("Checked", 0);
            db.AddInParam("TeamNO1", "");
            db.AddInParam("PassQty", 0);
            db.AddInParam("IsUnit2", 0);
            db.AddInParam("Discount", 1);
            // The fee is charged as one unit, so every price and total parameter is the fee
            // itself.
            db.AddInParam("TaxMoney", dlyfee);
            db.AddInParam("NTaxMoney", dlyfee);
            db.AddInParam("total", dlyfee);
            db.AddInParam("DiscountPrice", dlyfee);
            db.AddInParam("SalePrice", dlyfee);
            db.AddInParam("NSalePrice", dlyfee);
            db.AddInParam("NSaleTotal", dlyfee);
            db.AddInParam("NTotal", dlyfee);
            db.AddInParam("NDiscountPrice", dlyfee);
            db.AddInParam("NTaxPrice", dlyfee);
            db.AddInParam("NTaxTotal", dlyfee);
            db.AddInParam("MSalePrice", dlyfee);
            db.AddInParam("MDiscountPrice", dlyfee);
            db.AddInParam("MTaxPrice", dlyfee);
            db.AddInParam("CurMSalePrice", dlyfee);
            db.AddInParam("CurMDiscountPrice", dlyfee);
            db.AddInParam("CurMTaxPrice", dlyfee);
            db.AddInParam("TaxPrice", dlyfee);
            db.AddInParam("TaxTotal", dlyfee);
            db.AddInParam("SaleTotal", dlyfee);
            db.AddInParam("Tax", _tax);
            db.AddInParam("KTypeID", erpcfg.KTypeId);
            db.AddInParam("Stypeid", erpcfg.STypeId);
            db.AddInParam("FromBillNumberID", 0);
            db.AddInParam("FromBillID", 0);
            db.AddInParam("ReachTotal", 0);
            db.AddInParam("ReachTaxTotal", 0);
            db.AddInParam("RequestBillNumberID", 0);
            db.AddInParam("RequestBillID", 0);
            db.AddInParam("ItemID", 0);
            db.AddInParam("IsCombined", 0);
            db.AddInParam("CargoID", erpcfg.CargoID);
            db.AddInParam("UnitID", _mUnitID);
            db.AddInParam("NUnitID", 0);
            db.AddInParam("NQty", 0);
            db.AddInParam("UnitRate", 0);
            db.AddInParam("IsGift", 0);
            db.AddInParam("Id", index.orderItems.Count + 1);
            if (!db.ExecSQL(GetOrderDetailSql()))
            {
                return "导入订单明细运费失败";
            }
            return "";

        }


        /// <summary>
        /// Insert for one SO_SODetails row. Its 26 columns each map to a same-named parameter, and
        /// every one must be queued with AddInParam before it is executed.
        /// </summary>
        protected virtual string GetOrderDetailSql()
        {
            return $@"insert into SO_SODetails(cSOCode,
                                              cInvCode,
                                              dPreDate,
                                              iQuantity,
                                              iNum,
                                              iQuotedPrice,
                                              iUnitPrice,
                                              iTaxUnitPrice,
                                              iMoney,
                                              iTax,
                                              iSum,
                                              iDisCount,
                                              iNatUnitPrice,
                                              iNatMoney,
                                              iNatTax,
                                              iNatSum,
                                              KL,
                                              KL2,
                                              cInvName,
                                              iTaxRate,
                                              iInvExchRate,
                                              cUnitID,
                                              cbSysBarCode,
                                              iSOsID,dpremodate,Id
                                              )
                                              values(
                                              @cSOCode,
                                              @cInvCode,
                                              @dPreDate,
                                              @iQuantity,
                                              @iNum,
                                              @iQuotedPrice,
                                              @iUnitPrice,
                                              @iTaxUnitPrice,
                                              @iMoney,
                                              @iTax,
                                              @iSum,
                                              @iDisCount,
                                              @iNatUnitPrice,
                                              @iNatMoney,
                                              @iNatTax,
                                              @iNatSum,
                                              @KL,
                                              @KL2,
                                              @cInvName,
                                              @iTaxRate,
                                              @iInvExchRate,
                                              @cUnitID,
                                              @cbSysBarCode,@iSOsID,@dpremodate,@Id
                                              )";
        }

        /// <summary>
        /// Returns the product's base unit ID from the unit extension table, or "0" when the
        /// product has no row for its base unit.
        /// </summary>
        public virtual string GetCurrentPtypeUnitID(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);
            DataTable dt = db.GetDataTable("select  p1.UnitsId,p1.Rate,p2.baseUnitId from PType_Units_Ext p1, ptype p2 where  p1.ptypeid=p2.typeid and p1.ptypeid=@ptypeid and p2.baseUnitId=p1.UnitsId");
            if (dt == null || dt.Rows.Count == 0)
            {
                return "0";
            }
            return dt.Rows[0]["UnitsId"].ToString();
        }

        /// <summary>
        /// Returns the row for the product's sales unit (UnitsId and Rate), or null when none
        /// exists. An empty table is also turned into null.
        /// </summary>
        public virtual DataTable GetCurrentPtypeMUnitID(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);
            DataTable dt = db.GetDataTable("select  p1.UnitsId,p1.Rate,p2.saleunitid from PType_Units_Ext p1, ptype p2 where  p1.ptypeid=p2.typeid and p1.ptypeid=@ptypeid and p2.SaleUnitId=p1.UnitsId");
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            return dt;
        }

        /// <summary>
        /// Checks OrderIndex for a bill of the given type whose BillCode or explain matches the
        /// trimmed code. A null billCode throws on Trim.
        /// </summary>
        public virtual DataTable ExistsBillIndex(IDataBase db, string billCode, string billType)
        {
            db.AddInParam("billcode", billCode.Trim());
            db.AddInParam("BillType", billType);
            string sql = $@"select billcode from OrderIndex where (BillCode=@billcode or explain=@billcode) and BillType=@BillType";
            return db.GetDataTable(sql);
        }

        /// <summary>
        /// Same query as GetCurrentPtypeUnitID, kept as a separate protected member so it can be
        /// overridden independently.
        /// </summary>
        protected virtual string GetCurrentPtypeUnitId(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);
            DataTable dt = db.GetDataTable("select  p1.UnitsId,p1.Rate,p2.baseUnitId from PType_Units_Ext p1, ptype p2 where  p1.ptypeid=p2.typeid and p1.ptypeid=@ptypeid and p2.baseUnitId=p1.UnitsId");
            if (dt == null || dt.Rows.Count == 0)
            {
                return "0";
            }
            return dt.Rows[0]["UnitsId"].ToString();
        }

        /// <summary>
        /// Same query as GetCurrentPtypeMUnitID, kept as a separate protected member so it can be
        /// overridden independently.
        /// </summary>
        protected virtual DataTable GetCurrentPtypeMUnitId(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);
            DataTable dt = db.GetDataTable("select  p1.UnitsId,p1.Rate,p2.saleunitid from PType_Units_Ext p1, ptype p2 where  p1.ptypeid=p2.typeid and p1.ptypeid=@ptypeid and p2.SaleUnitId=p1.UnitsId");
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            return dt;
        }

        /// <summary>
        /// Looks up the account ID configured for a bill type and branch, and returns "" when none
        /// is configured.
        /// </summary>
        public virtual string GetAtypeid(IDataBase db, string _stypeid, string billtype)
        {
            db.AddInParam("_stypeid", _stypeid);
            db.AddInParam("billtype", billtype);
            DataTable dt = db.GetDataTable($@"select top 1 * from BillAtype where BillTypeId=@billtype and StypeId=@_stypeid ");
            if (dt == null || dt.Rows.Count == 0)
            {
                return "";
            }

            return dt.Rows[0]["AtypeId"].ToString();
        }


        /// <summary>
        /// Reads the 'period' value from sysdata. Both a missing row and any exception yield "0",
        /// and an exception is logged first.
        /// </summary>
        public virtual string GetPeriod(IDataBase db)
        {
            try
            {
                string sql = "select top 1 SubValue from sysdata where SubName='period'";
                DataTable dt = db.GetDataTable(sql);
                if (dt == null || dt.Rows.Count == 0)
                {
                    return "0";
                }
                return dt.Rows[0]["SubValue"].ToString();
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "返回Period值";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Exception);
                return "0";
            }
        }

        /// <summary>
        /// Returns the first cargo ID of the warehouse, or "1" when the warehouse has none.
        /// </summary>
        protected virtual string GetCurrentCargoID(IDataBase db, string ktypeid)
        {
            db.AddInParam("ktypeid", ktypeid);
            DataTable dt = db.GetDataTable("select top 1 CargoID from CargoType where KtypeID=@ktypeid");
            if (dt == null || dt.Rows.Count == 0)
            {
                return "1";
            }
            return dt.Rows[0]["CargoID"].ToString();
        }

        /// <summary>
        /// 获取当前平台所有没同步的订单（已同步到erp但没生成发车单）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {
            string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // The waybill, phone and storage columns are returned as constants so the entity list
            // still has those fields.
            string sql = $@" select a.orderID,a.erpOrderNo,a.issync,'' as erpWaybillcode,'' as erpTEL,0 as storageID,a.AssignId,a.parentOrderId
                            from  raldalin_sys_data..RaldalinNewOrder a 
                            left join SO_SOMain b on (a.erpOrderNo=b.cSOCode or a.erpOrderNo=b.cDefine10)
                            where (a.issync=0 or a.issync=2)  and b.istatus=1
                            and Not EXISTS(select id from raldalin_sys_data..RaldalinOrderM2CallBack where erpOrderNo=b.cSOCode)
                            AND a.shopId='{shopId}'
                                AND a.faileCount<6 AND a.NextSyncTime<='{time}' ";

            return db.GetEntityList<RaldalinNewOrder>(sql);
        }

        /// <summary>
        /// 获取当前平台还没同步到erp的列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinNewOrder>> GetUnSyncOrderStopList(IDataBase db, QueryOrderParam param)
        {
            // Selects shop orders whose OrderIndex bill of this type has BillOver=1 and that are
            // not synced, not cancelled and not already marked by the stop process.
            string sql = $@"select a.orderID
                            from RaldalinNewOrder a
                            inner join OrderIndex b on a.erpOrderNo=b.Billcode and b.billtype={Billtype}
                            where a.shopID={param.ShopId} and b.BillOver=1 and a.issync!=1 and a.isCancel=0 and a.SyncOrderStopOutStorage=0 ";
            // The query is wrapped as a derived table so the helper can page it. GetResultToList
            // returns the requested page and reports the total row and page counts.
            db.AddSelect("(" + sql + ") y", "y.orderID");
            db.PageSize = param.PageSize;
            var ds = db.GetResultToList<RaldalinNewOrder>(param.PageIndex, out int rowCount, out int Pagecount);
            return new PageResult<List<RaldalinNewOrder>>() { data = ds, pageCount = Pagecount, pageSize = param.PageSize, rowCount = rowCount };
        }

        /// <summary>
        /// 删除ERP中的订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            string sql = $@"select a.orderID,a.erpOrderNo,a.issync,b.istatus,b.cSOCode
                            from raldalin_sys_data..RaldalinNewOrder a
                            left join SO_SOMain b on (a.erpOrderNo = b.cSOCode or a.erpOrderNo=b.cDefine10)
                            where a.isCancel=0 and a.shopId = @shopId and a.orderID=@orderID";
            db.AddInParam("shopId", cfg.shopID.ToString());
            db.AddInParam("orderID", order.orderID);
            var dr = db.GetDataRow(sql);
            if (dr == null)
            {
                return true;
            }
            if (dr["istatus"].ToString() == "1")
            {
                return false;
            }
            // The header is matched by cSOCode or cDefine10, but the lines are matched by cSOCode
            // only, using the document number read above.
            sql = "delete from SO_SOMain where (cSOCode=@cSOCode or cDefine10=@cSOCode);delete from SO_SODetails where cSOCode=@cSOCode;";
            db.AddInParam("cSOCode", dr["cSOCode"].ToString());
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 取得订单回写数据源
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="orderId"></param>
        /// <param name="erpOrder"></param>
        /// <returns></returns>
        public override OrderCallBackParam GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            // The first result set holds the ERP lines of status-1 headers for this order whose
            // product is mapped to a SKU still short of its shop quantity (erpQty<qty) and that
            // have no callback row.
            string sql = $@"
                        select 
                        a.cInvCode as PtypeId,a.iQuantity as Qty,b.I_id as Pid,q.EcShopSkuID,q.OwnerID,0 as itemID,0 as isGift,
                        bill.cSOCode as ErpOrderId,
                        '' as Serial
                        from SO_SODetails a
                        left JOIN SO_SOMain  bill on a.cSOCode=bill.cSOCode
                        left join Inventory b on  a.cInvCode=b.cInvCode
                        left join raldalin_sys_data..RaldalinProductRelations q on b.I_id=q.ErpProductID  and q.shopID=@shopID
                        left join raldalin_sys_data..RaldalinNewOrder od on (od.erpOrderNo=bill.cSOCode or od.erpOrderNo=bill.cDefine10)
                        where  b.I_id=q.ErpProductID  and bill.istatus=1
                        and  q.EcShopSkuID  in(select  goodsID  from  raldalin_sys_data..RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID)  
                        and  od.orderID=@orderId 
                        and  NOT EXISTS(select Id from raldalin_sys_data..RaldalinOrderM2CallBack where (ErpOrderNo=bill.cSOCode or ErpOrderNo=bill.cDefine10));";
            // The second result set holds the shop items still short of their quantity, ordered by
            // itemID and then goodsType.
            sql += $@"select * from  raldalin_sys_data..RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID order BY itemID asc,goodsType asc;";
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            db.AddInParam("shopID", cfg.shopID);
            var ds = db.GetDataSet(sql);
            OrderCallBackParam param = new OrderCallBackParam { ErpDt = ds.Tables[0], ecdt = ds.Tables[1] };
            // The ERP table is copied before GetOrderItems and then put back, so the returned
            // ErpDt holds the rows as queried, whatever that call does to it.
            var bakdt = ds.Tables[0].Copy();
            param.ecdt = OrderCallBackUtil.GetOrderItems(param);
            param.ErpDt = bakdt;
            return param;
        }

        /// <summary>
        /// The billtype test in WHERE drops orders with no matching OrderIndex bill, so only active
        /// orders of this shop linked to a bill of this type are returned.
        /// </summary>
        public override DataTable GetSyncOrderCancelAllList(IDataBase db, RaldalinConfig cfg)
        {
            string sql = $@"select a.orderID,a.erpOrderNo,a.issync,b.BillNumberId
                            from RaldalinNewOrder a
                            left join OrderIndex b on a.erpOrderNo = b.Billcode
                            where  a.isCancel=0 and b.billtype='{Billtype}'  and a.shopId = '{cfg.shopID}'";
            return db.GetDataTable(sql);
        }

        /// <summary>
        /// 获取新增订单中已经存在的订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="orderIds"></param>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetExistsOrder(IDataBase db, int shopId, List<string> orderIds)
        {
            string orderIdstr = orderIds.ToJoinSqlString();
            string sql = $@"select a.orderID,a.erpOrderNo 
                            from raldalin_sys_data..RaldalinNewOrder a 
                            LEFT JOIN  SO_SOMain b on (a.erpOrderNo=b.cSOCode or a.erpOrderNo=b.cDefine10)
                            where (a.erpOrderNo=b.cSOCode or a.erpOrderNo=b.cDefine10)  
                            and a.orderID in ({orderIdstr}) and a.shopID='{shopId}';";
            return db.GetDataTable(sql).ToEntitiyList<RaldalinNewOrder>();
        }

        /// <summary>
        /// Runs the quantity procedure for a bill with direction "+" by default. Any exception is
        /// swallowed, so callers get no sign of failure.
        /// </summary>
        public virtual void QtyCalc(IDataBase db, int indexId, string way = "+")
        {
            try
            {
                string _sql = $@"exec GP_Deal_OrderQTY '{indexId}','{Billtype}','{way}';";
                db.ExecSQL(_sql);
            }
            catch
            {

            }
        }

        /// <summary>
        /// 根据记录记导入订单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="logId"></param>
        /// <returns></returns>
        public override string ImportOrderByLog(RaldalinConfig cfg, int logId)
        {
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RALDALINOrderLogDal dal = new RALDALINOrderLogDal();
            RALDALINOrderLog logmodel = dal.GetModel(db, logId, cfg.shopID);
            if (logmodel == null)
            {
                return "日志不存在";
            }
            RaldalinServiceAPI api = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            Dictionary<string, string> param = new Dictionary<string, string>();
            param["orderID"] = logmodel.OrderId;
            param["timeType"] = "2";
            var result = api.OrderGetAll(param);
            // When the API answers with a non-zero code but still returns orders, a failure event
            // is raised for the first one before returning.
            if (result == null || result.code != 0 || result.result.orders.Count == 0)
            {
                if (result != null && result.result != null && result.result.orders != null && result.result.orders.Count > 0)
                {
                    callEvent(cfg, result.result.orders[0], false);
                }
                return "商城订单已不存在";
            }
            var msg = AddErpOrder(cfg, 0, result.result.orders[0]);
            // As in ImportOrder, "" (already exists) counts as success. The log entry is then set
            // to state 1 and a success event is raised.
            if (msg != "1" && msg != "")
            {
                callEvent(cfg, result.result.orders[0], false);
                return "同步失败";
            }
            dal.UpdateState(db, logId, 1, logmodel.OrderId, cfg.shopID.ToString());
            callEvent(cfg, result.result.orders[0], true);
            return "0";
        }

        /// <summary>
        /// 获取一段时间各月出库单数量
        /// </summary>
        /// <param name="db"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public override Dictionary<string, int> GetAllOrderCountByDateTime(IDataBase db, DateTime start, DateTime end)
        {
            string sql = $@"select CONVERT(varchar(7),BillDate, 23) as [date],count(1) as [count] 
                            from OrderIndex a
                            where BillType=300 
                            and BillDate >= '{start.ToString("yyyy-MM-dd")}' and BillDate <= '{end.ToString("yyyy-MM-dd")}'
                            and not exists (select 1 from RaldalinNewOrder where a.BillCode=erpOrderNo)
                            group by CONVERT(varchar(7),BillDate, 23);";
            return db.GetDataTable(sql).ToDictionary(k => k["date"].ToString(), v => v["count"].ToInt32IfNull(0));
        }
    }
}
