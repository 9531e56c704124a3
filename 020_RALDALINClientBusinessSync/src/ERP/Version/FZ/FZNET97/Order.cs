/*
 * Imports marketplace sales orders and return orders into an ERP database as draft bills, and
 * answers the sync, cancel, repair and count queries that run later against those bills.
 * ImportOrder walks a batch and runs addErpOrder for each order through MutexHelper, keyed by the
 * order ID. addErpOrder opens one transaction on the shop's database, resolves the ERP settings
 * and customer, then writes the header (addOrderIndex), the lines and their size and colour rows
 * (addOrderDetail, addOrderDetail2), the freight row (addOrderFee) and the order relation, rolling
 * back and logging at the first failure. Return orders follow the same shape through
 * addErpReturnedOrder and its helpers. Most steps call AddInParam on the shared IDataBase and then
 * run the statement that uses those values, so each parameter set stays paired with its statement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.SDK;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET97
{

    /// <summary>
    /// Implements IOrder for this ERP version. Almost every member is virtual or an override, so a
    /// derived version can replace one step, such as detailSql or addOrderIndex, and keep the rest
    /// of the import flow.
    /// </summary>
    public class Order : global::RALDALIN.Client.Business.Sync.ERP.Interface.IOrder
    {
        /// <summary>
        /// Bill type for sales orders. It is written into the SaleBill header and its salebilldata
        /// lines, and it is used when looking up existing bills in DlyNdx. GetEshopOrderDetailItem
        /// and GetAllOrderCountByDateTime write 11 directly into their SQL, so a change here must
        /// be made there too.
        /// </summary>
        public const string VchType = "11";//单据类型
        /// <summary>
        /// Bill type for return orders. It is written into the DlyNdx header and the bakdly lines,
        /// and it is used for the duplicate check in addReturnedOrderIndex.
        /// </summary>
        public const string returnedBilltype = "45";//退货vchtype

        /// <summary>
        /// 获取会计期间
        /// </summary>
        /// <returns></returns>
        protected virtual string GetPeriod(IDataBase db)
        {
            // The result is written into every salebilldata row of one order. Any failure yields
            // "0" instead of an exception, so a missing sysdata row never stops an import.
            try
            {
                // Takes the first row only. If several 'period' rows exist, whichever the server
                // returns first is used.
                string sql = "select top 1 SubValue from sysdata where SubName='period'";
                var dt = db.GetDataTable(sql);

                if (dt == null || dt.Rows.Count == 0)
                {
                    return "0";
                }

                return dt.Rows[0]["SubValue"].ToString();
            }
            catch (Exception ex)
            {
                // The exception is logged here and then swallowed. The caller cannot tell a failed
                // read from a real period of "0".
                var logger = LogHelper.GetLogger();
                logger.Caption = "返回Period值";
                logger.Content.AppendNewLine(ex.Message);
                logger.WriteLog(Infrastructure.LogType.ERROR);
                return "0";
            }
        }

        public override ImportOrderResult ImportOrder(RaldalinConfig cfg, int JobbatchId, List<OrderIndexResult> orders)
        {
            // All three counters start at zero and only the loop raises them. A null or empty
            // batch therefore returns an all-zero result.
            var result = new ImportOrderResult();
            result.successCount = 0;
            result.failCount = 0;
            if (orders == null) return result;
            if (orders.Count == 0) return result;
            for (int i = 0, count = orders.Count; i < count; i++)
            {
                // Each order gets its own clone of cfg, and only that clone is handed to the
                // mutexed job. The callback below still receives the original cfg.
                RaldalinConfig _cfg = (RaldalinConfig)cfg.Clone();
                var job = new MutexHelperAction(addErpOrder);
                // MutexHelper runs addErpOrder with the clone, the batch ID and the order, using
                // the order ID as the first argument. The string it returns is the code switched
                // on below.
                var code = MutexHelper.GetMutexExec(orders[i].orderID, job, _cfg, JobbatchId, orders[i]);
                // The codes come from addErpOrder. "1" means committed. "" means the ERP already
                // had a bill with the same number. Anything else, normally "0", counts as a
                // failure. For example, the codes "1", "", "0", "1" give successCount 2,
                // existCount 1 and failCount 1.
                switch (code)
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
                // A duplicate is reported to callEvent the same way as a fresh success. An order
                // that was already imported is therefore still treated as handled for the
                // callback.
                bool userCallback = code == "1" || code == "";
                callEvent(cfg, orders[i], userCallback);
            }
            
         
            return result;
        }

        /// <summary>
        /// Truncates by byte count in Encoding.Default, not by character count, so the result fits
        /// a byte-limited column. An empty string is returned as is. A null comment makes
        /// GetByteCount throw.
        /// </summary>
        public virtual string SubOrderCommentLength(string comment, int length)
        {
            // When the text is too long, only the first length bytes are decoded. A multi-byte
            // character cut in half at the boundary decodes to a single replacement character at
            // the end.
            var subComment = Encoding.Default.GetByteCount(comment) > length ? Encoding.Default.GetString(Encoding.Default.GetBytes(comment), 0, length) : comment;
            if (Encoding.Default.GetByteCount(comment) > length)
            {
                // Drops the last decoded character whenever truncation happened. This removes a
                // half-cut character. When the cut falls exactly on a character boundary, one
                // whole character is lost instead. Example: with length 250 and a 300-byte
                // comment, the first 250 bytes are decoded and the final character is removed.
                return subComment.Substring(0, subComment.Length - 1);
            }
            return subComment;
        }

        public virtual string addErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order)
        {
            // Passing an empty ERP number makes addOrderIndex derive the bill number from the
            // store order ID and shop ID.
            return addErpOrder(cfg, JobbatchId, order, "");
        }

        /// <summary>
        /// Returns "1" after a commit. Returns "" when a bill with the same number already exists;
        /// the transaction is rolled back and no log entry is made. Returns "0" on every other
        /// failure, after a rollback and a log entry. A non-empty ErpOrderNo fixes the bill number,
        /// which ImportWaveOrder uses to import the same store order more than once.
        /// </summary>
        public virtual string addErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order, string ErpOrderNo)
        {
            RALDALINOrderLogDal log = new RALDALINOrderLogDal();
            // The database connection is chosen per shop. All later steps, including the relation
            // write and the success log, receive this same db, so they share the transaction begun
            // next.
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID + "");
            try
            {
                // One transaction covers the header, lines, freight and relation. A failure at any
                // step rolls all of them back, so no partial bill remains.
                db.BeginTransaction();
                //获取商城配置
                RaldalinConfigErp erpcfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
               
                // A null configuration means the shop's ERP basics are not set up. The order is
                // logged as failed with a message pointing to the system settings.
                if(erpcfg==null)
                {
                    db.RollbackTransaction();
                    log.addLog(cfg.shopID, JobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", RALDALINOrderLogDal.OrderLogStatus.Failed, "0");
                    return "0";
                }
                //查询该订单是否设置为某个客户
                BtypeInfo btypeInfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg.shopID, order.userID);
                
                //设置该订单的客户，如果客户未设置，那么使用全局设置的客户
                var btypeId = btypeInfo == null || string.IsNullOrEmpty(btypeInfo.BtypeID) ? erpcfg.BTypeId : btypeInfo.BtypeID;
                // The chosen customer is written back into erpcfg before GetOrderErpCfg runs, so
                // that call and every insert after it see the per-user customer, not the global
                // one.
                erpcfg.BTypeId = btypeId;

                 // The returned configuration replaces erpcfg. Whatever GetOrderErpCfg changes,
                 // such as types, is what the header and lines are written with.
                 erpcfg = OrderImportUtil.GetOrderErpCfg(db, erpcfg, btypeInfo, cfg, order);


                long indexId = addOrderIndex(db, cfg, erpcfg, order, ErpOrderNo);
                // -1 comes only from the duplicate-number check in addOrderIndex. The method
                // returns "" without logging, which ImportOrder counts under existCount.
                if (indexId==-1)
                {
                    db.RollbackTransaction();
                    return "";//重复的商城订单
                }
                // 0 means the header insert itself failed.
                if (indexId < 1)
                {
                    db.RollbackTransaction();
                    log.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", RALDALINOrderLogDal.OrderLogStatus.Failed, "0");
                    return "0";
                }
                //订单明细
                var errMsg = addOrderDetail(db, cfg, erpcfg, indexId, order, order.createTime.ToDateTimeIfNull(default(DateTime)));

                if (!string.IsNullOrEmpty(errMsg))
                {
                    db.RollbackTransaction();
                    log.addLog(cfg.shopID, JobbatchId, order, errMsg, RALDALINOrderLogDal.OrderLogStatus.Failed, "0");
                    return "0";
                }
                //运费
                errMsg = addOrderFee(db, cfg, erpcfg, indexId, order);

                if (!string.IsNullOrEmpty(errMsg))
                {
                    db.RollbackTransaction();
                    log.addLog(cfg.shopID, JobbatchId, order, errMsg, RALDALINOrderLogDal.OrderLogStatus.Failed, "0");
                    return "0";
                }

                // Records the link between the store order and the ERP number. The sync, cancel
                // and existence queries later join on this link through erpOrderNo.
                var res = new RaldalinOrderDal().addRelation(db, cfg.shopID, order, ErpOrderNo);//订单关系
                if(!res)
                {
                    db.RollbackTransaction();
                    log.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", RALDALINOrderLogDal.OrderLogStatus.Failed, "0");
                    return "0";
                }
                // Only the success log is given db. The failure logs are written after the
                // rollback without it.
                log.addLog(cfg.shopID, JobbatchId, order, "导入订单成功", RALDALINOrderLogDal.OrderLogStatus.Sueccess, ErpOrderNo, db);
                db.CommitTransaction();
                return "1";

            }
            catch (Exception ex)
            {
                // Any exception from any step rolls back the whole bill. The log entry is written
                // with status Repeat and the exception text, and the method falls through to
                // return "0".
                db.RollbackTransaction();
                log.addLog(cfg.shopID, JobbatchId, order, "导入订单引发异常:" + ex.Message, RALDALINOrderLogDal.OrderLogStatus.Repeat, "0");
            }
            return "0";
        }

        public virtual DataTable ExistsBill(IDataBase db, string billCode, string billType)
        {
            // Both values are bound as parameters. The result is the matching number rows, and a
            // non-empty table means the bill already exists.
            db.AddInParam("billcode", billCode);
            db.AddInParam("BillType", billType);
            string strSql = "select number from DlyNdx where number=@billcode and VchType=@BillType";
            var existsDt = db.GetDataTable(strSql);
            return existsDt;
        }

        /// <summary>
        /// Returns -1 when a bill with the same number and VchType already exists in DlyNdx, 0 when
        /// the insert fails, and otherwise the generated vchcode that every line row refers to.
        /// </summary>
        public virtual long addOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, string ErpOrderNo = "")
        {
            var code = ErpOrderNo;
            if(string.IsNullOrEmpty(ErpOrderNo))
            {
                code = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);
            }
            // This lookup runs before anything is written. A repeat import of the same order
            // therefore stops here instead of inserting a second header.
            var existsDt = ExistsBill(db, code, VchType);
            if (existsDt != null && existsDt.Rows.Count != 0)
            {
                return -1;
            }
            // Several header values are fixed inside the SQL: period is always 1, billtype 2,
            // BarterType and CheckAndAccept 0, and DlyVchcode and Flag 0. Only the columns bound
            // below vary per order.
            string strSql = @"INSERT INTO [SaleBill] 
	                                                                     (	 
	                                                                     [vchcode],
                                                                         [Date],
	                                                                     number,
	                                                                     VchType,
	                                                                     summary,
	                                                                     Comment,
	                                                                     btypeid,
                                                                         dtypeid,
	                                                                     etypeid,
	                                                                     ktypeid,
	                                                                     ktypeid2,
	                                                                     ifcheck,
	                                                                     checke,
	                                                                     period,
	                                                                     account,
  	                                                                     inputno,	 
	                                                                     SiteId,
                                                                         billtype,
                                                                         BranchId,
                                                                         BranchId2,RedWord,Qty,Total,VipDiscount,BarterType,CheckAndAccept,LimitTime,DlyVchcode,Flag,SkipFlag,Draft,ZdDiscount,Preferential,
                                                                         LinkMan,LinkTel
                                                                    ) 
 
                                                                    VALUES 
	                                                                    (	 
	                                                                     @vchcode,@Date,
	                                                                     @number,
	                                                                     @VchType,
	                                                                     @summary,
	                                                                     @Comment,
	                                                                     @btypeid,@dtypeid,
	                                                                     @etypeid,
	                                                                     @ktypeid,
	                                                                     @ktypeid2,
	                                                                     @ifcheck,@checke,
	                                                                     1,
	                                                                     @account,	
	                                                                     @inputno,	 
	                                                                     @Siteid,
                                                                         2,
                                                                         @BranchId,
                                                                         @BranchId2,@RedWord,@Qty,@Total,@VipDiscount,0,0,
                                                                        @LimitTime,0,0,@SkipFlag,@Draft,
                                                                        @ZdDiscount,@Preferential,@LinkMan,@LinkManTel);";

            // The identity value is selected but not read. The method returns its own billNumberID
            // instead, because ExecSQL reports only success or failure.
            strSql += "select @@IDENTITY;";
            db.AddInParam("Date", index.createTime.ToDateTimeIfNull(default(DateTime)).ToString("yyyy-MM-dd"));
            // Builds the order comment from the order and shop configuration, with 255 as the
            // length passed in. The buyer memo goes into the separate summary column.
            var Comment = OrderImportUtil.GetCommentStr(index,cfg,255) ;
            db.AddInParam("Number",code);
            db.AddInParam("Date", index.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd"));
            db.AddInParam("VchType", VchType);
            // The buyer memo is cut to at most 250 bytes in the system default encoding before it
            // is stored as the summary.
            db.AddInParam("Summary", SubOrderCommentLength(index.buyerMemo, 250));
            db.AddInParam("Comment", Comment);
            // The customer, staff, department and warehouse IDs all come from erpcfg after
            // addErpOrder applied the per-user customer and GetOrderErpCfg.
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("Dtypeid", erpcfg.DTypeId);
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            db.AddInParam("ktypeid2", "");
            db.AddInParam("ifcheck", 0);
            db.AddInParam("checke", "");
            db.AddInParam("account", "");
            // The staff ID doubles as the input operator.
            db.AddInParam("inputno", erpcfg.ETypeId);
            db.AddInParam("SiteId", 0);
            db.AddInParam("BranchId", "0000100001");
            db.AddInParam("BranchId2", "");
            // New headers are always inserted with draft 1. GetUnSyncList and
            // SyncReturnedOrderStatus pick up only bills with draft 2, while delErpOrder and
            // GetSyncOrderCancelAllList work only on draft 1.
            db.AddInParam("Draft", 1);
            db.AddInParam("RedWord", "F");
            db.AddInParam("Qty", index.itemsQty);
            db.AddInParam("Total", index.finalFee);
            // Total discount equals the promotion amount plus the coupon face value, with missing
            // values as zero. For example, a promotion of 5 and a coupon of 10 store 15.
            db.AddInParam("Preferential", index.pmtFee.ToDecimalIfNull(decimal.Zero) + index.couponFaceValue.ToDecimalIfNull(decimal.Zero));
            db.AddInParam("VipDiscount", 100);
            db.AddInParam("IfOut", false);
            db.AddInParam("LimitTime", DateTime.Now.ToString("yyyy-MM-dd"));
            db.AddInParam("SkipFlag", false);
            db.AddInParam("ZdDiscount", 100);
            var date = DateTime.Now;
            // The vchcode is built from the local time as yyyyMMddHHmmssffff, an 18-digit number.
            // It fits in a long, whose maximum has 19 digits.
            long billNumberID = (date.ToString("yyyyMMddHHmmssffff")).ToLong();
            db.AddInParam("vchcode", billNumberID);
            db.AddInParam("LinkMan", index.addName);
            db.AddInParam("LinkManTel", index.addMobile);
            bool isSuccess = db.ExecSQL(strSql);
            // A failed insert returns 0, which addErpOrder treats as a general failure. On success
            // the time-based vchcode links the lines, freight and relation to this header.
            if (isSuccess == false)
                return 0;
            return billNumberID;
        }

        /// <summary>
        /// The line insert is exposed as a virtual property so a derived version can change the
        /// columns. The parameter names it uses must match those bound in addOrderDetail. BillType
        /// 2 and draft 1 are fixed in the SQL, and the trailing identity select returns the new
        /// line ID.
        /// </summary>
        public virtual string detailSql
        {
            get
            {
                return @"INSERT INTO  [salebilldata] 
	                                                                 ([vchcode],
	                                                                 [atypeId],
	                                                                 [btypeId],
	                                                                 [etypeId],
	                                                                 [ktypeId],
	                                                                 [PtypeId],
	                                                                 [Qty],
	                                                                 [discount],
	                                                                 [discountprice],
	                                                                 [costtotal],
	                                                                 [costPrice],
	                                                                 [price],
	                                                                 [total],
	                                                                 [TaxPrice],
	                                                                 [TaxTotal],
	                                                                 [comment],
	                                                                 [date],
	                                                                 [period],
	                                                                 [tax_total],
	                                                                 [tax],
	                                                                 [discounttotal],
	                                                                 [costmode],
	                                                                 [vchtype],
	                                                                 [unit],
                                                                     OpID,
                                                                     [colorid],
                                                                     ifsupply,
                                                                     bargainTotal,
                                                                     [convert],
                                                                      BillType,usedtype,draft,ptypestate
                                                                ) 
                                                                 VALUES 
	                                                                (@vchcode,
	                                                                 @atypeId,
	                                                                 @btypeId,
	                                                                 @etypeId,
	                                                                 @ktypeId,
	                                                                 @PtypeId,
	                                                                 @Qty,
	                                                                 @discount,
	                                                                 @discountprice,
	                                                                 @costtotal,
	                                                                 @costprice,
	                                                                 @price,
	                                                                 @total,
	                                                                 @TaxPrice,
	                                                                 @TaxTotal,
	                                                                 @Comment,
	                                                                 @date,
	                                                                 @period,
	                                                                 @tax_total,
	                                                                 @tax,
	                                                                 @discounttotal,
	                                                                 @nCostMode,
	                                                                 @vchtype,
	                                                                 @unit,
                                                                     @OpID,
                                                                     @colorid,
	                                                                 @ifsupply,
                                                                     @bargainTotal,
                                                                     @convert,
	                                                                 2,@usedtype,1,@ptypestate
                                                                );select @@IDENTITY;";
            }
        }

        /// <summary>
        /// 导入订单明细
        /// </summary>
        public virtual string addOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, long indexId, OrderIndexResult order, DateTime BillDate)
        {
            // Used as a sign multiplier, so the Qty and total written to salebilldata are
            // negative. For example, a line of 3 items totalling 150 is stored as -3 and -150.
            int BillType = -1;

            var details = order.orderItems;

            var raldalinProduct = new RaldalinDal();
            string strSql2 = this.detailSql;

            // The accounting period is read once per order and reused for every line.
            var period = GetPeriod(db);


            // The first line that fails returns a message. The caller rolls back, so no line of
            // this order is kept.
            for (int i = 0, count = details.Count; i < count; i++)
            {
                //获取商品的对应关系
                var pt = new Product().GetPtypeBySkuID(db, cfg.shopID, details[i].skuId, details[i].skuOwnerID);
                if (pt == null)
                {
                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";
                }
                var ptypeId = pt["typeId"].ToString();
                var colorId = pt["ErpColorId"].ToString();
                var sizeId = pt["ErpSizeId"].ToString();
                var cspz = pt["cspz"].ToString();
                // Every line repeats the header's vchcode and the customer, staff and warehouse
                // from erpcfg. The account type is a fixed value.
                db.AddInParam("vchcode", indexId);
                db.AddInParam("atypeid", "0000100001");
                db.AddInParam("btypeid", erpcfg.BTypeId);
                db.AddInParam("etypeid", erpcfg.ETypeId);
                db.AddInParam("ktypeid", erpcfg.KTypeId);
                db.AddInParam("ktypeid2", "");
                db.AddInParam("PtypeId", ptypeId);
                db.AddInParam("Qty", details[i].qty.ToDecimal() * BillType);
                db.AddInParam("discount", 100);
                db.AddInParam("DiscountPrice", details[i].price);
                db.AddInParam("CostTotal", "0");
                db.AddInParam("CostPrice", "0");
                db.AddInParam("Price", details[i].price);
                db.AddInParam("total", details[i].total.ToDecimal() * BillType);

                decimal _price = decimal.Zero;
                string Tax = "0";
                decimal _total = decimal.Zero;
                if (ValidationHelper.IsNullOrEmpty(Tax) || Tax == "0" || Tax == "0.00")
                {
                    _price = details[i].price.ToDecimalIfNull(decimal.Zero);
                    _total = details[i].total.ToDecimalIfNull(decimal.Zero);
                }
                else
                {
                    _price = details[i].price.ToDecimalIfNull(decimal.Zero) + details[i].price.ToDecimalIfNull(decimal.Zero) * decimal.Parse(Tax) / 100;
                    _total = details[i].total.ToDecimalIfNull(decimal.Zero) + details[i].total.ToDecimalIfNull(decimal.Zero) * decimal.Parse(Tax) / 100;
                }

                //格子商城获取的优惠金额需要进行折算
                decimal subPmtFee = decimal.Zero;
                _total = decimal.Zero;
                // The promotion and coupon amounts are treated as per-unit values and multiplied
                // by the quantity. For example, with qty 2, total 100, promotion 5 and coupon 3,
                // subPmtFee is (5 + 3) × 2 = 16.
                subPmtFee = (details[i].pmtFee.ToDecimalIfNull(decimal.Zero) + details[i].couponFaceValue.ToDecimalIfNull(decimal.Zero));
                subPmtFee = subPmtFee * details[i].qty.ToDecimalIfNull(decimal.Zero);
                // Continuing the example above, the discounted line total is 100 − 16 = 84.
                _total = details[i].total.ToDecimalIfNull(decimal.Zero) - subPmtFee;
                // With a discount, the stored price is the discounted total divided by the
                // quantity: 84 / 2 = 42. Without a discount the plain unit price is used. A zero
                // quantity with a positive discount makes the decimal division throw, and
                // addErpOrder then rolls back.
                var _tmpPrice = subPmtFee > 0 ? _total / details[i].qty.ToDecimalIfNull(decimal.Zero) :_price;
                db.AddInParam("TaxPrice", _tmpPrice);
                db.AddInParam("TaxTotal", "0");
                // The discounted total is stored negated, matching the negative quantity, and is
                // bound again as bargainTotal below.
                db.AddInParam("Tax_total", -(_total));
                // Lines with productType "1" are marked as gifts in the comment column.
                db.AddInParam("Comment", details[i].productType == "1" ? "赠品" : "");
                db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));
                db.AddInParam("usedtype", 1);
                db.AddInParam("period", period);
                db.AddInParam("tax", Tax);
                db.AddInParam("discounttotal", -details[i].total.ToDecimal());
                db.AddInParam("CostMode", 0);
                db.AddInParam("vchtype", VchType);
                db.AddInParam("unit", 0);
                db.AddInParam("colorid", colorId);
                db.AddInParam("ifsupply", 0);
                db.AddInParam("OpID", 7);
                db.AddInParam("PHRows", (i + 1).ToString());
                db.AddInParam("nOrderCode", 0);
                db.AddInParam("nOrderDlyCode", 0);
                db.AddInParam("iscomplement", 0);
                db.AddInParam("colorid", colorId);
                db.AddInParam("bargainTotal", -(_total));
                // The per-line discount amount (16 in the example) goes into the convert column.
                db.AddInParam("convert", subPmtFee);
                db.AddInParam("nCostMode", 0);
                // A line is flagged as a gift when productType is "1" or its price is zero.
                // GetEshopOrderDetailItem reads this flag back as IsGift.
                var ptypestate = details[i].productType == "1" ? 1 : (details[i].price.ToDecimal(decimal.Zero) == 0 ? 1 : 0);
                db.AddInParam("ptypestate", ptypestate);
                // The identity selected by detailSql is the new line ID. A null or missing value
                // becomes 0 and counts as a failure below.
                int dataid = db.ExecSQLReturnObj(strSql2).ToInt32IfNull(0);

                //子表
                if (dataid > 0)
                {
                    // The sub-row gets the header vchcode, the new line ID, the mapped size and
                    // colour, and the discounted total and discount computed above.
                    addOrderDetail2(db, indexId, dataid, details[i], sizeId, colorId, _total, _price, subPmtFee);
                }

                if (dataid < 1)
                {
                    return "导入订单明细失败【" + details[i].skuName + "】";
                }


            }
            // An empty string tells addErpOrder that every line was written.
            return "";

        }
        /// <summary>
        /// 导入订单明细（子表）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billIndexId"></param>
        /// <param name="billNumberId2"></param>
        /// <param name="details"></param>
        /// <param name="sizeid"></param>
        /// <param name="colorid"></param>
        /// <param name="_total"></param>
        /// <param name="_price"></param>
        /// <returns></returns>
        public virtual bool addOrderDetail2(IDataBase db, long billIndexId, int billNumberId2, OrderDetailResult details, string sizeid, string colorid, decimal tax_total, decimal _price,decimal convert)
        {
            db.AddInParam("VchCode", billIndexId);
            db.AddInParam("dlyorder", billNumberId2);
            db.AddInParam("sizeid", sizeid);
            db.AddInParam("colorid", colorid);
            db.AddInParam("qty", -details.qty.ToDecimalIfNull(decimal.Zero));
            db.AddInParam("costtotal", 0);
            db.AddInParam("discounttotal", -details.total.ToDecimalIfNull(decimal.Zero));
            db.AddInParam("convert", convert);
            db.AddInParam("bargaintotal", -tax_total);
            db.AddInParam("tax_total", -tax_total);
            db.AddInParam("taxtotal", "0");
            db.AddInParam("total", -details.total.ToDecimalIfNull(decimal.Zero));
            db.AddInParam("SaleMoney", -tax_total.ToDecimalIfNull(decimal.Zero));
            db.AddInParam("JoinCostTotal", 0);
            // Usedtype 1 and draft 1 are fixed in the SQL, matching the draft state of the header
            // and the line.
            string strSql = @"INSERT INTO [salebilldatadetail]
           ([DlyOrder]
           ,[SizeId]
           ,[ColorID]
           ,[Qty]
           ,[CostTotal]
           ,[Total]
           ,[TaxTotal]
           ,[Tax_Total]
           ,[BargainTotal]
           ,[Convert]
           ,[DiscountTotal]
           ,[SaleMoney]
           ,[JoinCostTotal],Usedtype,vchcode,draft)
values(
    @dlyorder,@sizeid,@colorid,@qty,@costtotal,@total,@taxtotal,@tax_total,@bargaintotal,@convert,@discounttotal,@SaleMoney,@JoinCostTotal
,1,@vchcode,1);";
            return db.ExecSQL(strSql);

        }
        /// <summary>
        /// Returns "" both when nothing needs writing and when the row was written, and a message
        /// only when the insert fails.
        /// </summary>
        public virtual string addOrderFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, long indexId, OrderIndexResult order)
        {
            // A missing, zero or negative freight fee adds no row and counts as success.
            if (order.dlyFee.ToDecimalIfNull(decimal.Zero) <= decimal.Zero)
            {
                return "";
            }
            //写入运费明细
            db.AddInParam("VchCode", indexId);
            db.AddInParam("Fee", order.dlyFee);

            // PayMode 2 and the empty customer, tracking and account values are fixed. Only the
            // header vchcode and the fee amount vary.
            string strSql = @" insert into [dbo].[CarriageBill] 
                            ([vchcode],[PayMode],[IsDSK],[CarriageTotal],[BtypeID],[TrackNumber],[Atypeid],[AtypeTotal] )
                             values(@vchcode, 2,0,@Fee,   '','','',0)";
            if (db.ExecSQL(strSql))
            {
                return "";
            }
            return "导入运费失败";
        }
        /// <summary>
        /// 订单重新导入
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="logId"></param>
        /// <returns></returns>
        public override string ImportOrderByLog(RaldalinConfig cfg, int logId)
        {
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RALDALINOrderLogDal logDal = new RALDALINOrderLogDal();
            var logInfo = logDal.GetModel(db, logId, cfg.shopID);
            if(logInfo==null)
            {
                return "日志不存在";
            }
            // The order is fetched again from the store API by its ID, so the re-import uses
            // current store data, not what was logged.
            var api = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            Dictionary<string, string> Param = new Dictionary<string, string>();
            Param["orderID"] = logInfo.OrderId;
            var result = api.OrderGetAll(Param);
            if(result==null)
            {
                return "商城订单已不存在";
            }
            if(result.result.orders.Count==0)
            {
                return "商城订单已不存在";
            }
            // Runs the normal import with batch ID 0, so the new log entries are not tied to a job
            // batch.
            var msg = addErpOrder(cfg, 0, result.result.orders[0]);
            // "" (the bill already exists) is accepted along with "1". In both cases the log entry
            // is marked successful below.
            if(msg != "1" && msg !="")
            {
                return "导入失败";
            }


            logDal.UpdateState(db, logId, RALDALINOrderLogDal.OrderLogStatus.Sueccess, logInfo.OrderId, cfg.shopID.ToString());


            return "0";
        }

        /// <summary>
        /// Imports an order that may already have an ERP bill. It gives each import a new ERP
        /// number so the duplicate check in addOrderIndex does not reject it.
        /// </summary>
        public override ImportOrderResult ImportWaveOrder(RaldalinConfig cfg, OrderIndexResult order)
        {
            var result = new ImportOrderResult();
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            var raldalinDal = new RaldalinOrderDal();
            var count = raldalinDal.Count(db, cfg.shopID, order.orderID);
            // The number of stored relations for this order becomes a suffix on the order ID. For
            // example, order A with 2 relations gets an ERP number built from "A_2".
            var orderNo = OrderImportUtil.getErpNumber(string.Format("{0}_{1}",order.orderID,count), cfg.shopID);
            var code = addErpOrder(cfg, 0, order, orderNo);
            var _result = new ImportOrderResult();
            // The result is mapped the same way as in ImportOrder, but for a single order, so
            // exactly one counter ends at 1.
            switch (code)
            {
                case "1":
                    _result.successCount++;
                    break;
                case "":
                    _result.existCount++;
                    break;
                default:
                    _result.failCount++;
                    break;
            }
            return _result;
        }

        /// <summary>
        /// Runs two queries in one batch. The first returns the detail rows of the posted ERP bill
        /// (draft 2), each with a key made of the product rec, size ID and colour ID, plus the
        /// matching store SKU. The second returns the store order items whose ERP quantity is still
        /// below the ordered quantity.
        /// </summary>
        public override System.Data.DataTable GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            string sql = @"
                        select 
                        a1.PtypeId,a.Qty,CAST(b.rec as varchar)+'_'+ CAST(a.sizeId as VARCHAR)+'_'+CAST( a.colorId as VARCHAR) as rec,q.EcShopSkuID,
                        a1.ptypestate as IsGift,0 as itemID,q.OwnerID
                        from SaleBillDataDetail a
                        left join SaleBillData a1 on a.DlyOrder=a1.DlyOrder
                        left join ptype b on  a1.PtypeId=b.typeid
                        left join RaldalinProductRelationsDetail q on b.Rec=q.ErpProductID and  a.SizeID=q.ErpSizeId and a.ColorID=q.ErpColorId and q.shopID=@shopID
                        where 
                        a.vchcode in(
                        select vchcode from dlyndx where number=@erpBillcode and draft=2 and VchType=11
                        );
                        ";

            // Ordering by itemID and then goodsType gives OrderCallBackUtil the store items in a
            // stable order for matching.
            sql += " select * from  RaldalinNewOrderItems where  orderID=@orderId and isnull(erpQty,0)<qty  and shopID=@shopID order BY itemID asc,goodsType asc;";

            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);

            DataSet ds = db.GetDataSet(sql);

            // Table 0 must be the ERP rows and table 1 the store rows. Swapping the two queries
            // would swap the inputs.
            return OrderCallBackUtil.GetOrderItems(new OrderCallBackParam()
            {
                ErpDt = ds.Tables[0],
                ecdt = ds.Tables[1],
            });
        }

        /// <summary>
        /// Lists store orders waiting for sync. A row qualifies when it is not yet synced, its ERP
        /// bill is posted (draft 2), it has fewer than 6 failures and its next sync time has
        /// passed. Newest rows come first.
        /// </summary>
        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {
            // The current local time is put into the SQL as text and compared with NextSyncTime.
            string NowTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string sql = string.Format (@" select orderID,erpOrderNo,issync,a.AssignId,a.parentOrderId,b.ktypeid as storageID
                            from  RaldalinNewOrder a 
                            left join dlyndx b on a.erpOrderNo=b.Number
                            where a.issync=0 and b.draft=2 and a.shopId={0} 
                            and a.faileCount<6 and a.NextSyncTime<='{1}' 
                            order by id desc",shopId,NowTime);
            
            var newOrderList = db.GetEntityList<RaldalinNewOrder>(sql);
            return newOrderList;
        }
        //导入退货订单
        public override string ImportReturnedOrder(RaldalinConfig raldalinConfig, int JobbatchId, List<returnedOrderListResult> returnedOrders)
        {
            if (returnedOrders == null || returnedOrders.Count == 0)
            {
                return "退货单列表为空信息为空";
            }
            int successCount = 0;
            for (int i = 0, count = returnedOrders.Count; i < count; i++)
            {
                if (addErpReturnedOrder(raldalinConfig, JobbatchId, returnedOrders[i]) == "1")
                {
                    successCount++;
                }
            }
            //更改批量任务状态
            IDataBase db = DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
            // For example, 5 returns with 3 successes record 3 successes and 2 failures.
            // Duplicates count as failures, because addErpReturnedOrder returns "0" for them.
            new RaldalinReturnedOrderDal().UpdateJobBatch(db, JobbatchId, successCount, returnedOrders.Count - successCount, raldalinConfig.shopID);

            return "1";
        }

        /// <summary>
        /// Follows the same transaction flow as addErpOrder, with return-specific steps. Unlike
        /// sales orders, a duplicate return is logged as Repeat and returns "0". The numeric log
        /// statuses 4 to 7 tell which step failed.
        /// </summary>
        public virtual string addErpReturnedOrder(RaldalinConfig raldalinConfig, int JobbatchId, returnedOrderListResult returnedOrder)
        {
            IDataBase db = DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
            try
            {
                db.BeginTransaction();
                //获取商城配置
                RaldalinConfigErp erpcfg = SyncFactory.GetConfig(raldalinConfig.shopID.ToString()).GetErpType(db, raldalinConfig);
                if (erpcfg == null)
                {
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", RALDALINOrderLogDal.OrderLogStatus.Failed, "");
                    return "0";
                }
                //查询该订单是否设置为某个客户
                BtypeInfo btypeInfo = SyncFactory.GetConfig(raldalinConfig.shopID.ToString()).GetErpBtypeByEcShopUserId(db, raldalinConfig.shopID, returnedOrder.userID);
                //设置该订单的客户（如果客户未设置，那么使用全局设置的客户）
                var btypeId = btypeInfo == null || string.IsNullOrEmpty(btypeInfo.BtypeID) ? erpcfg.BTypeId : btypeInfo.BtypeID;
                // The per-user customer overrides the global one, as in addErpOrder. This path
                // makes no GetOrderErpCfg call.
                erpcfg.BTypeId = btypeId;
                // -1 means a return bill with the same number and type exists, 0 means the insert
                // failed, and anything else is the new DlyNdx identity.
                int indexId = addReturnedOrderIndex(db, raldalinConfig, erpcfg, returnedOrder);
                if (indexId == -1)
                {
                    db.RollbackTransaction();
                    //有erp订单导入记录
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "erp中已存在相同的退货单号的退货单", RALDALINOrderLogDal.OrderLogStatus.Repeat, "");
                    return "0";
                }
                if (indexId < 1)
                {
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "退货单导入失败,主表操作错误", 4, "");
                    return "0";
                }
                //订单明细
                var errMsg = addReturnedOrderDetail(db, raldalinConfig, erpcfg, indexId, returnedOrder.returnedItems, returnedOrder.createTime.ToDateTimeIfNull(default(DateTime)));

                if (!string.IsNullOrEmpty(errMsg))
                {
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "退货单导入失败,明细表操作错误," + errMsg, 5, "");
                    return "0";
                }

                // Records the store return in the local table. SyncReturnedOrderStatus later reads
                // it to report the ERP status back.
                var AddTemlate = new RaldalinReturnedOrderDal().AddReturned(db, raldalinConfig.shopID, returnedOrder, "");//退货新单关系
                if (!AddTemlate)
                {
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单记录临时表出错", 6, "");
                    return "0";
                }
                new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单成功", RALDALINOrderLogDal.OrderLogStatus.Sueccess, "");
                db.CommitTransaction();
                return "1";
            }
            catch (Exception ex)
            {
                // Any exception rolls back the header and the lines and logs status 7 with the
                // message.
                db.RollbackTransaction();
                new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单引发异常:" + ex.Message, 7, "");
            }
            return "0";
        }
        public virtual int addReturnedOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, returnedOrderListResult index)
        {
            // The return number is derived from the store return ID and shop ID. The same return
            // always maps to the same number, which makes the duplicate check work.
            var code = OrderImportUtil.getTH_ErpNumber(index.returnedOrderID, cfg.shopID);
            var existsDt = ExistsBill(db, code, returnedBilltype);
            if (existsDt != null && existsDt.Rows.Count != 0)
            {
                return -1;
            }
            // The return header goes straight into DlyNdx. Sales orders go into SaleBill instead,
            // but both are checked for duplicates against DlyNdx.
            string sql = @"INSERT INTO [DlyNdx] ([Date],[Number],[VchType],[summary],[Comment],[btypeid],[btypeid2],[Dtypeid],[etypeid],[ktypeid],
	                                                             [ifcheck],[checke],[period],[inputno],[draft],[redword],
	                                                             [Total],VipDiscount,BarterType,CheckAndAccept,LimitTime,
                                                                 DlyVchcode,Flag,SkipFlag,ZdDiscount,billtype)
                                           VALUES(
	                                               @BillDate,@BillCode,@BillType,@Explain,@Comment,@BtypeId,@BtypeId2,@DtypeId,@EtypeId,@Ktypeid,
	                                               @ifcheck,@Checke,@Period,@inputno,@draft,@RedWord,
	                                               @totalmoney,@VipDiscount,0,0,@LimitTime,
                                                       0,0,@SkipFlag,@ZdDiscount,2
                                                 );";
            // The identity select lets ExecSQLReturnObj return the new vchcode, which becomes the
            // indexId of every return line.
            sql += "select @@IDENTITY;";
            db.AddInParam("BillCode", code);
            db.AddInParam("BillDate", index.createTime.ToDateTimeIfNull(default(DateTime)).ToString("yyyy-MM-dd"));
            db.AddInParam("BillType", returnedBilltype);
            // The generated return comment, built with 255 as its length, is stored in the summary
            // column after being cut to 250 bytes. The Comment column stays empty.
            var Comment = SaleReturnUtil.GetCommentStr(index, cfg, 255);
            db.AddInParam("Explain", this.SubOrderCommentLength(Comment, 250));
            db.AddInParam("Comment", "");
            db.AddInParam("BtypeId", erpcfg.BTypeId);
            db.AddInParam("BtypeId2", erpcfg.BTypeId);
            db.AddInParam("DtypeId", erpcfg.DTypeId);
            db.AddInParam("EtypeId", erpcfg.ETypeId);
            db.AddInParam("Ktypeid", erpcfg.KTypeId);
            // The staff ID is used as both the checker and the input operator.
            db.AddInParam("Checke", erpcfg.ETypeId);
            db.AddInParam("Period", "1");
            db.AddInParam("RedWord", "F");
            // Headers start as draft 1. SyncReturnedOrderStatus lists only returns whose bill has
            // draft 2.
            db.AddInParam("draft", "1");
            db.AddInParam("totalmoney", index.returnedFee);
            db.AddInParam("ifcheck", "0");
            db.AddInParam("checkTime", DateTime.Now.ToString("yyyy-MM-dd"));
            db.AddInParam("inputno", erpcfg.ETypeId);
            db.AddInParam("ZdDiscount", 100);
            db.AddInParam("SkipFlag", false);
            db.AddInParam("VipDiscount", 100);
            db.AddInParam("IfOut", false);
            db.AddInParam("LimitTime", DateTime.Now.ToString("yyyy-MM-dd"));
            object indexIdObj = db.ExecSQLReturnObj(sql);
            // A null or non-numeric identity becomes 0, which addErpReturnedOrder treats as a
            // header failure.
            return indexIdObj.ToInt32IfNull(0);
        }
        /// <summary>
        /// Writes one bakdly row per return item and, after each, its size and colour row. Unlike
        /// sales lines, quantities and amounts are stored as positive values. The first failure
        /// returns a message naming the SKU.
        /// </summary>
        public virtual string addReturnedOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<returnedItemsResult> details, DateTime BillDate)
        {
            // The account type, usedtype '1' and billtype 2 are fixed in the SQL.
            string sql2 = @"INSERT INTO bakdly ([date],[vchcode],[atypeid],[btypeid],[ptypeid],[ktypeid],[qty],[price],[total],[comment],
	                                               [TaxPrice],[TaxTotal],[Tax],[VchType],[usedtype],[tax_total],[discounttotal],
	                                               [UnitRate],[unit],billtype,EtypeId,colorID)
                                    VALUES
	                                      (
		                                   @DATE,@billNumberID,'0000100001',@btypeid,@ptypeid,@KTypeID,@qty,@SalePrice,@total,@comment,
		                                   @TaxPrice,@TaxTotal,@Tax,@VchType,'1',@tax_total,@discounttotal,
		                                   @UnitRate,@unit,2,@EtypeId,@colorID)";

            sql2 += "select @@IDENTITY;";
            for (int i = 0, count = details.Count; i < count; i++)
            {


                //获取商品的对应关系
                var pt = new Product().GetPtypeBySkuID(db, cfg.shopID, details[i].skuId, details[i].skuOwnerID);
                // A return item without a SKU mapping stops the whole return, like a sales line.
                if (pt == null)
                {
                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";
                }
                var ptypeId = pt["typeId"].ToString();
                var colorId = pt["ErpColorId"].ToString();
                var sizeId = pt["ErpSizeId"].ToString();


                db.AddInParam("billNumberID", indexId);
                db.AddInParam("ptypeid", ptypeId);
                // Return lines carry the return creation date, as the header does.
                db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));
                // Quantity, price and total are passed through from the store as they are, with no
                // discount split. The same total is written as tax_total and discounttotal.
                db.AddInParam("qty", details[i].returnedQty);
                db.AddInParam("SalePrice", details[i].returnedPrice);
                db.AddInParam("total", details[i].returnedTotal);
                db.AddInParam("Comment", "");
                db.AddInParam("TaxPrice", details[i].returnedPrice);
                db.AddInParam("TaxTotal", 0);
                db.AddInParam("tax_total", details[i].returnedTotal);
                db.AddInParam("Tax", 0);
                db.AddInParam("KTypeID", erpcfg.KTypeId);
                db.AddInParam("btypeid", erpcfg.BTypeId);
                db.AddInParam("VchType", returnedBilltype);
                db.AddInParam("discounttotal", details[i].returnedTotal);
                db.AddInParam("UnitRate", "1");
                db.AddInParam("unit", 0);
                db.AddInParam("EtypeId", erpcfg.ETypeId);
                db.AddInParam("colorID", colorId);
                // The identity of the new bakdly row becomes the DlyOrder key of the sub-row.
                int dataid = db.ExecSQLReturnObj(sql2).ToInt32IfNull(0);
                //子表
                if (dataid > 0)
                {
                    // The sub-row gets the return total and price as strings, exactly as received
                    // from the store.
                    addReturnedOrderDetail2(db, indexId, dataid, details[i], sizeId, colorId, details[i].returnedTotal, details[i].returnedPrice);
                }
                else
                {
                    // The loop stops at the first failed line, and the caller rolls back every
                    // line written so far.
                    return "导入退货单明细失败【" + details[i].skuName + "】";
                }
            }
            return "";

        }
        /// <summary>
        /// 导入退货单明细（子表）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billIndexId"></param>
        /// <param name="billNumberId2"></param>
        /// <param name="details"></param>
        /// <param name="sizeid"></param>
        /// <param name="colorid"></param>
        /// <param name="_total"></param>
        /// <param name="_price"></param>
        /// <returns></returns>
        public virtual bool addReturnedOrderDetail2(IDataBase db, int billIndexId, int billNumberId2, returnedItemsResult details, string sizeid, string colorid, string _total, string _price)
        {
            db.AddInParam("VchCode", billIndexId);
            db.AddInParam("dlyorder", billNumberId2);
            db.AddInParam("sizeid", sizeid);
            db.AddInParam("colorid", colorid);
            db.AddInParam("qty", details.returnedQty);
            db.AddInParam("costtotal", 0);
            db.AddInParam("discounttotal", details.returnedTotal);
            db.AddInParam("convert", 0);
            db.AddInParam("bargaintotal", details.returnedTotal);
            db.AddInParam("tax_total", _total);
            db.AddInParam("taxtotal", _price);
            db.AddInParam("total", details.returnedTotal);
            db.AddInParam("SaleMoney", details.returnedTotal);
            db.AddInParam("JoinCostTotal", 0);
            string strSql = @"INSERT INTO [BakDlyDetaiL]
           (VchCode,[DlyOrder]
           ,[SizeId]
           ,[ColorID]
           ,[Qty]
           ,[CostTotal]
           ,[Total]
           ,[TaxTotal]
           ,[Tax_Total]
           ,[BargainTotal]
           ,[Convert]
           ,[DiscountTotal]
           ,[SaleMoney]
           ,[JoinCostTotal])
           values(@VchCode,@dlyorder,@sizeid,@colorid,@qty,@costtotal,@total,@taxtotal,@tax_total,@bargaintotal,@convert,@discounttotal,@SaleMoney,@JoinCostTotal)";
            return db.ExecSQL(strSql);

        }

        /// <summary>
        /// Lists unsynced returns whose ERP bill is posted (draft 2). For each, the bill's
        /// warehouse is mapped through Stock.rec to the store warehouse ID, and 0 is returned when
        /// no mapping exists.
        /// </summary>
        public override List<RaldalinReturnedOrder> SyncReturnedOrderStatus(RaldalinConfig cfg)
        {
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            var erpList = new List<RaldalinReturnedOrder>();
            var sql = string.Format(@"select a.ID,returnedOrderID,erpReturnedOrderID,issync,
                           isnull((select cast(ecshopStorageID as VARCHAR(200)) from RaldalinStorageRelations where shopId=@shopId and ErpStorageID=
                            (select rec from Stock where typeid=b.ktypeid)),0) as returnStorageID     
                            from  RaldalinNewReturnedOrder a 
                            left join DlyNdx b on a.erpReturnedOrderID=b.Number
                            where a.issync=0 and b.draft=2 and a.shopId=@shopID ");
            db.AddInParam("shopID", cfg.shopID.ToString ());

           
            // The rows are mapped onto RaldalinReturnedOrder by column name, so the aliases in the
            // SQL must match its properties.
            return db.GetEntityList<RaldalinReturnedOrder>(sql);


        }

        /// <summary>
        /// Pages through cancelled store orders of the shop, newest update first. The draft state
        /// of each linked ERP bill is returned as Erpdraft. The out values start at 1 and are then
        /// overwritten by GetResultToTable.
        /// </summary>
        public override List<RaldalinNewOrder> GetCancelList(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            rowCount = 1;
            pageCount = 1;
            db.AddSelect(@"RaldalinNewOrder a 
                            left join Dlyndx b on a.erpOrderNo = b.Number", "");
            db.ColumnNames = "a.orderID,a.erpOrderNo,a.issync,a.finalFee,a.dlyfee,b.draft as Erpdraft ";
            db.AddInWhere("a.isCancel", "1");
            db.AddInWhere("a.shopId", cfg.shopID.ToString());
            db.PageSize = pageSize;
            db.SortColumnNames = "a.updateTime desc";
            var dt = db.GetResultToTable(pageCurrent,out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinNewOrder>();
        }
        /// <summary>
        /// 获取取消单据的列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinNewOrder>> GetCancelList(IDataBase db, QueryPageParam query)
        {
            if (query == null || query.shopId <= 0)
                throw new ArgumentNullException("query");
            db.AddSelect(@"RaldalinNewOrder a 
                            left join Dlyndx b on a.erpOrderNo = b.Number", "");
            db.ColumnNames = "a.orderID,a.erpOrderNo,a.issync,a.finalFee,a.dlyfee,b.draft as Erpdraft ";
            db.AddInWhere("a.isCancel", "1");
            db.AddInWhere("a.shopId", query.shopId.ToString());

            if(!string.IsNullOrWhiteSpace(query.keyword))
            {
                // A blank or whitespace keyword adds no filter, so every cancelled order of the
                // shop is listed.
                db.AddInWhere("a.orderID", query.keyword);
            }
            db.PageSize = query.pageSize;
            db.SortColumnNames = "a.updateTime desc";
            int rowCount;
            int pageCount;
            var dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);


            var newOrders = dt.ToEntitiyList<RaldalinNewOrder>();

            // Returns the page size from the query together with the row and page counts reported
            // by GetResultToTable.
            return new PageResult<List<RaldalinNewOrder>>()
            {
                data =newOrders,
                pageCount = pageCount,
                pageSize = query.pageSize,
                rowCount = rowCount
            };
        }

        /// <summary>
        /// Lists store orders that are not cancelled and whose ERP bill is still a draft (draft 1).
        /// The vchcode is included so a caller can act on the bill directly.
        /// </summary>
        public override DataTable GetSyncOrderCancelAllList(IDataBase db, RaldalinConfig cfg)
        {
            string sql = @"select a.orderID,a.erpOrderNo,issync,b.draft,b.vchcode
                            from RaldalinNewOrder a
                            left join dlyndx b on a.erpOrderNo = b.Number
                            where  a.isCancel = 0 and b.draft=1  and a.shopId = '" + cfg.shopID.ToString() + "'";
            db.AddInWhere("b.Vchtype", VchType );
            return db.GetDataTable(sql);
        }

        /// <summary>
        /// Deletes the ERP bill of a store order only while it is still a draft. A posted bill, or
        /// an order with no matching uncancelled row, is left alone. Every path that does not throw
        /// returns true.
        /// </summary>
        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            string sql = @"select a.orderID,a.erpOrderNo,issync,b.draft,b.vchcode
                            from RaldalinNewOrder a
                            left join dlyndx b on a.erpOrderNo = b.Number
                            where a.isCancel = 0  and b.draft=1 and a.shopId = '" + cfg.shopID.ToString() + @"' and a.orderID=@a_orderID";

            db.AddInParam("a_orderID", order.orderID);

            db.AddInWhere("b.Vchtype", VchType);

            var dr = db.GetDataRow(sql);
            if (dr ==null)
            {
                return true;
            }

            // Only draft bills are deleted, through the DeleteAllBill procedure on SaleBill with
            // operator "00000". The procedure's success is not checked.
            if (dr["draft"].ToInt32IfNull(0) == 1)
            {
                sql = string.Format("exec DeleteAllBill @TbName=N'{0}',@vchcode={1},@Operater=N'{2}'", "SaleBill", dr["Vchcode"].ToInt64IfNull(0), "00000");
                db.ExecSQL(sql);
            }

            return true;

        }


        /// <summary>
        /// Returns the store orders in the list whose ERP number matches a DlyNdx bill, so the
        /// caller can skip orders that are already imported.
        /// </summary>
        public override List<RaldalinNewOrder> GetExistsOrder(IDataBase db, int shopId, List<string> orderIds)
        {
            var paramNames = new List<string>();
            if (orderIds != null)
            {
                for (int i = 0; i < orderIds.Count; i++)
                {
                    // Each ID gets its own numbered parameter (@existsOrderId0, @existsOrderId1
                    // and so on), and the names are joined into the IN list. For example, two IDs
                    // give "in (@existsOrderId0,@existsOrderId1)".
                    db.AddInParam("existsOrderId" + i, orderIds[i]);
                    paramNames.Add("@existsOrderId" + i);
                }
            }
            var str = string.Join(",", paramNames);
            string sql = string.Format(@"select a.orderID,a.erpOrderNo 
                            from RaldalinNewOrder a 
                            LEFT JOIN  dlyndx b on a.erpOrderNo=b.Number
                            where (a.erpOrderNo=b.Number)  
                            and a.orderID in ({0}) and a.shopID='{1}';",str,shopId);
            return db.GetDataTable(sql).ToEntitiyList<RaldalinNewOrder>();
        }

        public override List<RaldalinNewOrder> GetRepairList(IDataBase db, int shopId)
        {
            // The import order state configured for the shop is passed to the procedure, which
            // selects the orders that need repair.
            var orderState = OrderImportUtil.GetImportOrderState(db, shopId);
            db.AddInParam("shopId", shopId);
            db.AddInParam("orderState", orderState);
            return db.GetDataTableByProc("Raldalin_GetExOrderRepairList").ToEntitiyList<RaldalinNewOrder>();
        }

        public override List<RaldalinNewOrder> GetRepairSaleOrderList(IDataBase db, int shopId)
        {
            // Same pattern as GetRepairList, but it calls the sale-order repair procedure.
            var orderState = OrderImportUtil.GetImportOrderState(db, shopId);
            db.AddInParam("shopId", shopId);
            db.AddInParam("orderState", orderState);
            return db.GetDataTableByProc("Raldalin_GetOrderRepairList").ToEntitiyList<RaldalinNewOrder>();
        }

        /// <summary>
        /// Counts the sales bills (vchtype 11) per month in the inclusive date range, leaving out
        /// bills linked to a store order. What remains are the bills not created by this import.
        /// </summary>
        public override Dictionary<string, int> GetAllOrderCountByDateTime(IDataBase db, DateTime start, DateTime end)
        {
            // CONVERT with style 23 gives yyyy-MM-dd, and varchar(7) keeps only yyyy-MM, so bills
            // are grouped by month.
            var sql = @"select CONVERT(varchar(7),[date], 23) as [date],count(vchcode) as [count] 
                            from DlyNdx a
                            where vchtype = 11
                            and CONVERT(date, [date]) >= '" + start.ToString("yyyy-MM-dd") + @"' and CONVERT(date, [date]) <= '" + end.ToString("yyyy-MM-dd") + @"'
                            and not exists(select 1 from RaldalinNewOrder where erpOrderNo = a.number )
                            group by CONVERT(varchar(7),[date], 23); ";
            // The keys are the month strings and the values are the bill counts. A month with no
            // bills has no key.
            return db.GetDataTable(sql).ToDictionary(k => k["date"].ToString(), v => v["count"].ToInt32IfNull(0));
        }
    }
}
