/*
 * Imports shop sales orders and return orders into the ERP bill tables and answers the list
 * queries that the sync, cancel, repair and statistics jobs run against those tables. A sales
 * order goes from ImportOrder through MutexHelper into addErpOrder, which opens a transaction and
 * then writes, in this order, the DlyNdx header (addOrderIndex), grouped BakDly lines with their
 * BakDlyDetaiL size and colour rows (addOrderDetail, addOrderDetail2), the freight row
 * (addOrderDetailDlyFee) and the relation record. It commits only after every step succeeds. The
 * result strings "1", "" and "0" mean imported, already present and failed. Return orders take a
 * similar transactional path through addErpReturnedOrder. Each statement's parameters are staged
 * on the shared IDataBase with AddInParam just before the call that runs it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.SDK;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.Extension;
using APIResult = RALDALIN.Client.Model.APIResult;
using MethodResult = RALDALIN.Client.Model.MethodResult;
using QueryParam = RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ.S_II_topPlus88
{

    /// <summary>
    /// ERP order adapter for this ERP version. It implements the import, cancel, repair and sync
    /// queries that Interface.IOrder declares, against the DlyNdx, BakDly, BakDlyDetaiL and
    /// CarriageBill tables.
    /// </summary>
    public class Order : Interface.IOrder
    {

        #region 常量定义
        /// <summary>
        /// 销售单
        /// </summary>
        public const string VchType = "11";
        /// <summary>
        /// 退货单
        /// </summary>
        public const string returnedBilltype = "45";

        #endregion

        #region 辅助信息


        /// <summary>
        /// 获得会计期
        /// </summary>
        /// <returns></returns>
        protected virtual string GetPeriod(IDataBase db)
        {
            // Reads the current accounting period from sysdata. It returns "0" when the query
            // yields no table or no row, and also when the query throws; in that case the
            // exception message is logged as an error first. The result is written into each
            // BakDly row's period column, so callers never receive null here.
            try
            {
                string sql = "select top 1 SubValue from sysdata where SubName='period'";
                var basedt = db.GetDataTable(sql);
                if (basedt == null || basedt.Rows.Count == 0)
                {
                    // No period row means the account set has no period yet, so "0" is returned
                    // instead of failing the import.
                    return "0";
                }
                else
                {
                    return basedt.Rows[0]["SubValue"].ToString();
                }
            }
            catch (Exception e)
            {
                var log = LogHelper.GetLogger();
                log.Caption = "返回Period值";
                log.Content.AppendNewLine(e.Message);
                log.WriteLog(LogType.Error);
                return "0";
            }

        }

        #endregion

        #region 订单导入
        /// <summary>
        /// 销售出库单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="JobbatchId"></param>
        /// <param name="orders"></param>
        /// <returns></returns>
        public override MethodResult.ImportOrderResult ImportOrder(RaldalinConfig cfg, int JobbatchId, List<APIResult.OrderIndexResult> orders)
        {
            // Counters start at zero. An empty or null order list returns them as they are,
            // without touching the database.
            var reuslt = new MethodResult.ImportOrderResult();
            reuslt.successCount = 0;
            reuslt.failCount = 0;
            if (orders == null || orders.Count == 0)
            {
                return reuslt;
            }
            // Each order is imported independently. A failure in one order is counted and the loop
            // moves on to the next.
            for (int i = 0, ii = orders.Count; i < ii; i++)
            {
                // addErpOrder is wrapped as a MutexHelperAction, and GetMutexExec runs it under a
                // mutex keyed by the shop order ID, passing cfg, the batch ID and the order
                // through. Its return string decides which counter moves.
                var exec = new MutexHelperAction(addErpOrder);
                var success = MutexHelper.GetMutexExec(orders[i].orderID, exec, cfg, JobbatchId, orders[i]);
                // "1" is a new ERP bill, "" means the bill number already existed (addErpOrder
                // returns "" for the -1 duplicate case) and anything else is a failure. For
                // example, results "1", "", "0" and "1" give successCount 2, existCount 1 and
                // failCount 1.
                switch (success)
                {
                    case "1":
                        reuslt.successCount++;
                        break;
                    case "":
                        reuslt.existCount++;
                        break;
                    default:
                        reuslt.failCount++;
                        break;
                }
                // The event is raised for every order, with success true only for "1". An order
                // that already existed is reported as not successful here even though it is
                // counted in existCount.
                callEvent(cfg, orders[i], success == "1");
            }
            return reuslt;
        }
        /// <summary>
        /// 截断商城订单留言
        /// </summary>
        /// <param name="comment">留言</param>
        /// <param name="length">最大字段长度</param>
        /// <returns></returns>
        public virtual string SubOrderCommentLength(string comment, int length)
        {
            string commentString = "";
            // Truncates by bytes in Encoding.Default, not by characters. When the comment fits, it
            // is returned unchanged. Otherwise the first length bytes are decoded back into a
            // string. A null comment throws from GetByteCount.
            commentString = Encoding.Default.GetByteCount(comment) > length ? Encoding.Default.GetString(Encoding.Default.GetBytes(comment), 0, length) : comment;
            // The byte count is measured again to pick the branch. Over-long comments lose their
            // last decoded character, so a character that the byte cut splits is dropped. For
            // example, with length 250 and a 300-byte comment, the first 250 bytes are decoded and
            // the final character of that text is removed.
            if (Encoding.Default.GetByteCount(comment) <= length)
            {
                return commentString;
            }
            else
            {
                return commentString.Substring(0, commentString.Length - 1);
            }
        }

        /// <summary>
        /// 添加订单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="JobbatchId"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public virtual string addErpOrder(RaldalinConfig cfg, int JobbatchId, APIResult.OrderIndexResult order)
        {
            // An empty ErpOrderNo makes addOrderIndex derive the bill number from the shop order
            // ID via OrderImportUtil.getErpNumber.
            return addErpOrder(cfg, JobbatchId, order, "");
        }

        /// <summary>
        /// 补单需要新单号
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="JobbatchId"></param>
        /// <param name="order"></param>
        /// <param name="ErpOrderNo"></param>
        /// <returns></returns>
        public virtual string addErpOrder(RaldalinConfig cfg, int JobbatchId, APIResult.OrderIndexResult order, string ErpOrderNo)
        {
            // Core of one sales-order import. It returns "1" on commit, "" when the ERP bill
            // number already exists and "0" on any failure. Failures are logged to the order log
            // with level 2, or level 3 for exceptions. ErpOrderNo overrides the generated bill
            // number, which is how wave and repair imports get a fresh number.
            var logdal = new RALDALINOrderLogDal();
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                var config = SyncFactory.GetConfig(cfg.shopID.ToString());
                // GetErpType supplies the default customer, employee, department and warehouse
                // IDs. null means they are not configured.
                var defaultErp = config.GetErpType(db, cfg);
                if (defaultErp == null)
                {
                    // Even without configuration, a bill that already exists under the generated
                    // number is treated as already imported. It returns "" without writing a log,
                    // so a rerun after the settings change does not report an old order as failed.
                    string number = OrderImportUtil.getErpNumber(order.orderID, cfg.shopID);

                    System.Data.DataTable Bill = ExistsBill(db, number, VchType);
                    if (Bill != null && Bill.Rows.Count > 0)
                    {
                        return "";
                    }
                    logdal.addLog(cfg.shopID, JobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2);
                    return "0";
                }
                // The shop buyer may map to a specific ERP customer. When the mapping has no
                // BtypeID, the configured default customer is kept.
                var sim = SyncFactory.GetCustomer(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg, order);
                string btype = string.IsNullOrEmpty(sim?.BtypeID) ? defaultErp.BTypeId : sim.BtypeID;
                defaultErp.BTypeId = btype;
                // GetOrderErpCfg may further adjust the ERP settings for this order, using the
                // database, the customer mapping and the order. All of this happens before the
                // transaction starts.
                defaultErp = OrderImportUtil.GetOrderErpCfg(db, defaultErp, sim, cfg, order);
                // Every write from the header insert through the relation record shares this
                // transaction. Each failure branch below rolls back before it logs and returns.
                db.BeginTransaction();
                int indexId = addOrderIndex(db, cfg, defaultErp, order, ErpOrderNo);
                // -1 means addOrderIndex found an existing bill with the same number. This rolls
                // back and returns "" so ImportOrder counts it as existing and writes no error
                // log.
                if (indexId == -1)
                {
                    db.RollbackTransaction();
                    return "";
                }
                // 0 or any other value below 1 means the header insert returned no identity. The
                // import fails with a generic message.
                if (indexId < 1)
                {
                    db.RollbackTransaction();
                    logdal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", 2);
                    return "0";
                }
                // Lines are dated with the order's createTime. A non-empty return is the error
                // text, and it is copied into the log.
                string detail = addOrderDetail(db, cfg, defaultErp, indexId, order,order.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(detail))
                {
                    db.RollbackTransaction();
                    logdal.addLog(cfg.shopID, JobbatchId, order, detail, 2);
                    return "0";
                }
                // addOrderFee returns null in this class, and string.IsNullOrEmpty treats that as
                // success.
                string OrderFee = addOrderFee(db, cfg, defaultErp, indexId, order);
                if (!string.IsNullOrEmpty(OrderFee))
                {
                    db.RollbackTransaction();
                    logdal.addLog(cfg.shopID, JobbatchId, order, OrderFee, 2);
                    return "0";
                }
                // Freight is written after the lines. An order with no positive dlyFee returns ""
                // and adds nothing.
                detail = addOrderDetailDlyFee(db, cfg, defaultErp, indexId, order,order.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(detail))
                {
                    db.RollbackTransaction();
                    logdal.addLog(cfg.shopID, JobbatchId, order, detail, 2);
                    return "0";
                }
                // Records the shop-order-to-ERP-bill relation inside the same transaction, using
                // ErpOrderNo (empty for a normal import). If it fails, the bill rows roll back
                // with it.
                bool success = new RaldalinOrderDal().addRelation(db, cfg.shopID, order, ErpOrderNo);
                if (success == false)
                {
                    db.RollbackTransaction();
                    logdal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", 2);
                    return "0";
                }
                // The success log receives ErpOrderNo and the open db and is written before the
                // commit, while the failure logs are written after the rollback.
                logdal.addLog(cfg.shopID, JobbatchId, order, "导入订单成功", 1, ErpOrderNo, db);
                db.CommitTransaction();
                return "1";
            }
            catch (Exception e)
            {
                // Any exception in the steps above rolls back the open transaction and is logged
                // with level 3. Control then falls through to return "0".
                db.RollbackTransaction();
                logdal.addLog(cfg.shopID, JobbatchId, order, "导入订单引发异常:" + e.Message, 3);
            }
            return "0";
        }

        #region 订单
        /// <summary>
        /// 检查单据是否存在
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billCode"></param>
        /// <param name="billType"></param>
        /// <returns></returns>
        public virtual DataTable ExistsBill(IDataBase db, string billCode, string billType)
        {
            // Looks up DlyNdx for a bill with this number and bill type. Callers treat a non-null
            // table with rows as "already exists". The same number under another VchType does not
            // match, so a sales bill and a return bill are checked separately.
            db.AddInParam("billcode", billCode);
            db.AddInParam("BillType", billType);
            string ExistSql = "select number from Dlyndx where number=@billcode and VchType=@BillType";
            return db.GetDataTable(ExistSql);


        }
        /// <summary>
        /// 订单整单相关数据
        /// </summary>
        public virtual int addOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, APIResult.OrderIndexResult index, string ErpOrderNo = "")
        {
            // An explicit ErpOrderNo wins. Otherwise the number is derived from the shop order ID
            // and shop ID.
            string number = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                number = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);
            }
            // Duplicate check against sales bills ("11") before inserting. The -1 return is the
            // signal addErpOrder maps to "".
            var exists = ExistsBill(db, number, VchType);
            if (exists != null && exists.Rows.Count > 0)
            {
                //ERP单号相同，且来自同一个商城标记为成功同不出错误日志
                return -1;
            }

            // The header insert fixes period to 1, billtype to 2, BarterType, CheckAndAccept,
            // DlyVchcode and Flag to 0. All other columns come from the parameters added below.
            string commandIndex = @"INSERT INTO [DlyNdx] 
	                                                                     (	 
	                                                                     [Date],
	                                                                     number,
	                                                                     VchType,
	                                                                     summary,
	                                                                     Comment,
	                                                                     btypeid,btypeid2,
	                                                                     etypeid,Dtypeid,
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
                                                                         BranchId2,RedWord,Qty,Total,VipDiscount,BarterType,
                                                                         CheckAndAccept,IfOut,LimitTime,DlyVchcode,Flag,SkipFlag,
                                                                         Draft,ZdDiscount,Preferential,LinkMan,LinkManTel
                                                                    ) 
 
                                                                    VALUES 
	                                                                    (	 
	                                                                     @Date,
	                                                                     @number,
	                                                                     @VchType,
	                                                                     @summary,
	                                                                     @Comment,
	                                                                     @btypeid,@btypeid2,
	                                                                     @etypeid,@Dtypeid,
	                                                                     @ktypeid,
	                                                                     @ktypeid2,
	                                                                     @ifcheck,
	                                                                     @checke,
	                                                                     1,
	                                                                     @account,	
	                                                                     @inputno,	 
	                                                                     @Siteid,
                                                                         2,
                                                                         @BranchId,
                                                                         @BranchId2,@RedWord,@Qty,@Total,@VipDiscount,0,0,@IfOut,
                                                                         @LimitTime,0,0,@SkipFlag,@Draft,@ZdDiscount,@Preferential,@LinkMan,@LinkManTel);";

            // Appending select @@IDENTITY makes ExecSQLReturnObj return the new header's identity.
            // That identity becomes the vchcode for every line, detail and freight row of this
            // bill.
            commandIndex += @"select @@IDENTITY;";
            db.AddInParam("Date", index.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd"));
            // The order comment is built by OrderImportUtil with a 255 limit and stored in
            // Comment. The buyer memo goes separately into summary.
            string comment = OrderImportUtil.GetCommentStr(index, cfg, 255);
            db.AddInParam("Number", number);
            // The bill date falls back to the current time when the order has no createTime, and
            // only the yyyy-MM-dd part is kept.
            db.AddInParam("Date", index.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd"));
            db.AddInParam("VchType", VchType);
            // The buyer memo is cut to 250 bytes by SubOrderCommentLength before it goes into
            // summary.
            db.AddInParam("Summary", SubOrderCommentLength(index.buyerMemo, 250));
            db.AddInParam("Comment", comment);
            // The customer chosen in addErpOrder (mapped buyer or default) fills both btypeid and
            // btypeid2.
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("btypeid2", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("Dtypeid", erpcfg.DTypeId);
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            db.AddInParam("ktypeid2", "");
            db.AddInParam("ifcheck", 0);
            // The configured employee ID is also used as the checker and the input operator of the
            // bill.
            db.AddInParam("checke", erpcfg.ETypeId);
            db.AddInParam("account", "");
            db.AddInParam("inputno", erpcfg.ETypeId);
            db.AddInParam("SiteId", 0);
            db.AddInParam("BranchId", "0000100001");   //--机构编号
            db.AddInParam("BranchId2", "");//---机构名称
            // Draft 1 puts the bill in draft state. delErpOrder and GetSyncOrderCancelAllList only
            // act on bills that still have draft=1, while the sync and callback queries wait for
            // draft=2.
            db.AddInParam("Draft", 1);//默认草稿
            db.AddInParam("RedWord", "F");
            // Header quantity and total come straight from the order's itemsQty and finalFee. They
            // are not summed from the lines.
            db.AddInParam("Qty", index.itemsQty);
            db.AddInParam("Total", index.finalFee);
            db.AddInParam("Preferential", 0);
            // VipDiscount and ZdDiscount of 100 leave amounts undiscounted. The same 100
            // convention is used for each line's discount.
            db.AddInParam("VipDiscount", 100);
            db.AddInParam("IfOut", false);

            db.AddInParam("LimitTime", DateTime.Now.ToString("yyyy-MM-dd"));
            db.AddInParam("SkipFlag", false);
            db.AddInParam("ZdDiscount", 100);
            db.AddInParam("LinkMan", index.addName);
            db.AddInParam("LinkManTel", index.addMobile);

            object indexId = db.ExecSQLReturnObj(commandIndex);
            // A null or non-numeric identity becomes 0, which addErpOrder treats as a failed
            // insert.
            return indexId.ToInt32IfNull(0);
        }

        public virtual string detailSql
        {
            get
            {
                return @"INSERT INTO  [BakDly] 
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
                                                                   
                                                                     [colorid],
                                                                     ifsupply,
                                                                     bargainTotal,
                                                                     [convert],
                                                                      BillType,usedtype,SaleMoney,RetailPrice,PHRows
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
                                                                   
                                                                     @colorid,
	                                                                 @ifsupply,
                                                                     @bargainTotal,
                                                                     @convert,
	                                                                 2,@usedtype,@SaleMoney,@RetailPrice,@PHRows
                                                                );select @@IDENTITY;";
            }
        }
        /// <summary>
        /// Per-line values resolved from a shop order detail plus its ERP product row. GetPtypeInfo
        /// fills them, using one total for total, Tax_total, bargainTotal, SaleMoney and
        /// discounttotal.
        /// </summary>
        protected class OrderDetailTempModel
        {
            public decimal price { get; set; }
            public decimal qty { get; set; }
            public int detailId { get; set; }
            public int indexId { get; set; }
            public int PHRow { get; set; }
            public decimal total { get; set; }
            public decimal RetailPrice { get; set; }
            public decimal Tax_total { get; set; }
            public decimal discounttotal { get; set; }
            public decimal bargainTotal { get; set; }
            public decimal convert { get; set; }
            public decimal SaleMoney { get; set; }
            public string ptypeid { get; set; }
            public string colorid { get; set; }
            public string sizeid { get; set; }
            public string cspz { get; set; }
            public string productType { get; set; }
            public string CostMode { get; set; }
        }

        /// <summary>
        /// Resolves each shop detail to its ERP product through Product.GetPtypeBySkuID, by SKU and
        /// SKU owner. The first detail without a mapping stops the loop, sets msg to a message
        /// naming that SKU and returns null, so callers must check for null rather than for an
        /// empty list.
        /// </summary>
        protected virtual List<OrderDetailTempModel> GetPtypeInfo(IDataBase db, RaldalinConfig cfg, List<APIResult.OrderDetailResult> details, out string msg)
        {
            List<OrderDetailTempModel> listptype = new List<OrderDetailTempModel>();
            msg = "";
            for (int i = 0, ii = details.Count; i < ii; i++)
            {
                System.Data.DataRow dr = new Product().GetPtypeBySkuID(db, cfg.shopID, details[i].skuId, details[i].skuOwnerID);
                if (dr == null)
                {
                    msg = "商品：【" + details[i].skuName + "】未设置商品对应关系";
                    return null;
                }
                decimal price = 0;
                decimal total = 0;
                string usedrate = "0";
                // usedrate is "0" here, so price and total are taken from the detail as they are.
                // With a non-zero rate, for example 13, a price of 100 would become 100 + 100 × 13
                // / 100 = 113.
                if (ValidationHelper.IsNullOrEmpty(usedrate) || usedrate == "0" || usedrate == "0.00")
                {
                    price = details[i].price.ToDecimalIfNull(0) ;
                    total = details[i].total.ToDecimalIfNull();
                }
                else
                {
                    //开启含税
                    price = details[i].price.ToDecimalIfNull(0) + details[i].price.ToDecimalIfNull(0) * decimal.Parse(usedrate) / 100;
                    total = details[i].total.ToDecimalIfNull(0) + details[i].total.ToDecimalIfNull() * decimal.Parse(usedrate) / 100;
                }
                // The ERP product row supplies product ID, colour, size, cspz, cost mode and
                // retail price. The shop detail supplies quantity, amounts and productType.
                listptype.Add(new OrderDetailTempModel
                {
                    qty = details[i].qty.ToDecimalIfNull(0),
                    price = price,
                    total = total,
                    Tax_total = total,
                    bargainTotal = total,
                    SaleMoney = total,
                    discounttotal = total,
                    RetailPrice = dr["RetailPrice"].ToString().ToDecimalIfNull(0),
                    ptypeid = dr["typeId"].ToString(),
                    colorid = dr["ErpColorId"].ToString(),
                    sizeid = dr["ErpSizeId"].ToString(),
                    cspz = dr["cspz"].ToString(),
                    CostMode = dr["CostMode"].ToString(),
                    productType = details[i].productType
                });
            }
            return listptype;
        }

        /// <summary>
        /// 订单明细
        /// </summary>
        public virtual string addOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, APIResult.OrderIndexResult order, DateTime BillDate)
        {

            // Writes the sales lines for one header. Shop items are grouped by OrderFZHelper so
            // that one BakDly row covers one product, colour, price and product type, and its
            // sizes go to BakDlyDetaiL. It returns "" on success or an error message, and
            // addErpOrder rolls back on any message.
            List<APIResult.OrderDetailResult> details = order.orderItems;
            var filter = new RaldalinDal();
            string commandDetail = detailSql;

            //判断是否新会计期明细插入Period的值
            string Period = GetPeriod(db);

            // An empty grouping result is reported as a product-lookup error before any line is
            // written.
            var temp = OrderFZHelper.GetDetailGouyp(db, cfg.shopID, details);
            if (temp == null || temp.Count == 0)
            {
                return "获取商品信息错误";
            };
            // The warehouse list is loaded once so that each group's StorageId can be mapped to an
            // ERP warehouse without another query per line.
            var ktypes = OrderImportUtil.GetKTypeList(db, cfg, details);
            OrderFZHelper.OrderDetailResultGouyp detailGroup = null;
            // PHRows numbers the groups 1, 2, 3… in the order of temp. The same number is written
            // on the BakDly row and on its BakDlyDetaiL rows, and addOrderDetail2 uses it to find
            // the line whose totals it recomputes.
            int PHRows = 1;
            foreach (var item in temp)
            {
                // detailGroup is the first group in temp that matches item on ERP product number,
                // colour, price and productType. Its first detail supplies the line-level fields
                // below, while item.Detail feeds the size rows.
                detailGroup = temp.Where(p => p.ErpProductNo == item.ErpProductNo && p.ErpColorId == item.ErpColorId && p.price == item.price && p.productType == item.productType).FirstOrDefault();
                var model = detailGroup.Detail.First();
                // A group whose product has no ERP ID stops the import with the SKU name, before
                // anything is written for that group.
                if (model.Ptypeid.IsNullOrWhiteSpace())
                {
                    return "商品：【" + model.skuName + "】未设置商品对应关系";
                }
                // Group amounts are summed across sizes. For example, two sizes with totals 60 and
                // 40 and coupon values 5 and 0 give total 100, couponFaceValue 5 and bargainTotal
                // 95. qty is the sum of the sizes' quantities.
                decimal total = detailGroup.Detail.Sum(x => x.total.ToDecimalIfNull());

                decimal couponFaceValue = detailGroup.Detail.Sum(x => x.couponFaceValue.ToDecimalIfNull());
                decimal bargainTotal = total - couponFaceValue;
                decimal qty = detailGroup.Detail.Sum(x => x.qty.ToDecimalIfNull());
                db.AddInParam("vchcode", indexId);
                db.AddInParam("atypeid", "0000100001");
                db.AddInParam("btypeid", erpcfg.BTypeId);
                db.AddInParam("etypeid", erpcfg.ETypeId);
                //商品详情转换实际仓库
                var realKtypeId = OrderImportUtil.GetKType(cfg, erpcfg, ktypes,model.StorageId);

                db.AddInParam("ktypeid", realKtypeId);
                db.AddInParam("ktypeid2", "");
                db.AddInParam("PtypeId", model.Ptypeid);
                db.AddInParam("Qty", qty);
                db.AddInParam("discount", 100);
                db.AddInParam("DiscountPrice", model.price);
                db.AddInParam("CostTotal", "0");
                db.AddInParam("CostPrice", "0");
                db.AddInParam("Price", model.price);
                db.AddInParam("total", total);
                db.AddInParam("TaxTotal", "0");
                db.AddInParam("TaxPrice", model.price);
                db.AddInParam("Tax_total", bargainTotal);
                // productType "1" marks a gift line, and the comment text says so.
                db.AddInParam("Comment", model.productType == "1" ? "赠品" : "");
                db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));
                db.AddInParam("period", Period);
                db.AddInParam("tax", 0);
                db.AddInParam("discounttotal", total);
                db.AddInParam("CostMode", model.CostMode);
                db.AddInParam("vchtype", VchType);
                db.AddInParam("unit", 0);
                db.AddInParam("colorid", model.ErpColorId);
                db.AddInParam("ifsupply", 0);
                db.AddInParam("PHRows", PHRows);
                db.AddInParam("nOrderCode", 0);
                db.AddInParam("nOrderDlyCode", 0);
                db.AddInParam("iscomplement", 0);
                db.AddInParam("colorid", model.ErpColorId);
                db.AddInParam("bargainTotal", bargainTotal);
                // The coupon amount is stored in convert, so that total minus convert equals the
                // bargainTotal and SaleMoney passed here.
                db.AddInParam("convert", couponFaceValue);
                db.AddInParam("nCostMode", 0);
                db.AddInParam("usedtype", "1");
                db.AddInParam("SaleMoney", bargainTotal);
                db.AddInParam("RetailPrice", model.RetailPrice);

                // The identity of the new BakDly row becomes DlyOrder for its size rows. Anything
                // below 1 aborts with the SKU name.
                int detailId = db.ExecSQLReturnObj(commandDetail).ToInt32IfNull(0);
                if (detailId < 1)
                {
                    return "导入订单明细失败【" + model.skuName + "】";
                }
                else
                {
                    if (detailId > 0)
                    {
                        //BakDlyDetail
                        bool Detail2 = addOrderDetail2(db, PHRows, indexId, detailId, item.Detail);
                    }
                }
                // PHRows moves on once per group, whether or not the group had several sizes.
                PHRows++;
            }

            return "";
        }
        /// <summary>
        /// 订单详细数据2
        /// </summary>
        public virtual bool addOrderDetail2(IDataBase db, int PHRows, int billIndexId, int detailId, List<OrderFZHelper.OrderDetailGroupTempModel> details)
        {
            // For each size row, the statement inserts a BakDlyDetaiL record and then overwrites
            // the parent BakDly qty, total, TaxTotal, Tax_Total, DiscountTotal, bargainTotal and
            // SaleMoney with the sums of all its detail rows. It matches them by VchCode, DlyOrder
            // and PHRows, so after the last size the line carries the size sums rather than the
            // values addOrderDetail inserted.
            foreach (var detail in details)
            {
                db.AddInParam("VchCode", billIndexId);
                db.AddInParam("dlyorder", detailId);
                db.AddInParam("sizeid", detail.ErpSizeId);
                db.AddInParam("colorid", detail.ErpColorId);
                db.AddInParam("qty", detail.qty);
                db.AddInParam("costtotal", 0);
                // Each size row uses its own total for discounttotal, bargaintotal, tax_total,
                // total and SaleMoney, and keeps its coupon only in convert. For example, sizes
                // with totals 60 and 40 and a coupon of 5 leave the line's bargainTotal at 100
                // after the update, not 95.
                db.AddInParam("discounttotal", detail.total);
                db.AddInParam("convert", detail.couponFaceValue);
                db.AddInParam("bargaintotal", detail.total);
                db.AddInParam("tax_total", detail.total);
                db.AddInParam("taxtotal", "0");
                db.AddInParam("total", detail.total);
                db.AddInParam("SaleMoney", detail.total);
                db.AddInParam("JoinCostTotal", 0);
                // PHRows is passed as text here and must equal the value the BakDly row was
                // inserted with, or the update's where clause finds no line.
                db.AddInParam("PHRows", PHRows.ToString());
                string commandDetail2 = @"INSERT INTO [BakDlyDetaiL]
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
               ,[JoinCostTotal],PHRows)
               values(@VchCode,@dlyorder,@sizeid,@colorid,@qty,@costtotal,@total,@taxtotal,@tax_total,@bargaintotal,@convert,@discounttotal,@SaleMoney,@JoinCostTotal,@PHRows);
               update BakDly 
                set qty=(select sum(Qty) from BakDlyDetaiL where VchCode=@VchCode and DlyOrder=@DlyOrder and PHRows=@PHRows),
                    total=(select sum(total) from BakDlyDetaiL where VchCode=@VchCode and DlyOrder=@DlyOrder and PHRows=@PHRows),
                    TaxTotal=(select sum(TaxTotal) from BakDlyDetaiL where VchCode=@VchCode and DlyOrder=@DlyOrder and PHRows=@PHRows),
                    Tax_Total=(select sum(Tax_Total) from BakDlyDetaiL where VchCode=@VchCode and DlyOrder=@DlyOrder and PHRows=@PHRows),
                    DiscountTotal=(select sum(DiscountTotal) from BakDlyDetaiL where VchCode=@VchCode and DlyOrder=@DlyOrder and PHRows=@PHRows),
                    bargainTotal=(select sum(bargainTotal) from BakDlyDetaiL where VchCode=@VchCode and DlyOrder=@DlyOrder and PHRows=@PHRows),
                    SaleMoney=(select sum(SaleMoney) from BakDlyDetaiL where VchCode=@VchCode and DlyOrder=@DlyOrder and PHRows=@PHRows)
                 where PHRows=@PHRows and VchCode=@VchCode and DlyOrder=@DlyOrder;
                ";
                db.ExecSQL(commandDetail2);
            }
            return true;
        }
        /// <summary>
        /// 订单详细数据,运费详情
        /// </summary>
        public virtual string addOrderDetailDlyFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, APIResult.OrderIndexResult index, DateTime BillDate)
        {

            // A missing, zero or negative dlyFee writes no freight row and counts as success.
            if (index.dlyFee.ToDecimalIfNull(0) <= 0)
            {
                return "";
            }
            db.AddInParam("VchCode", indexId);
            db.AddInParam("Fee", index.dlyFee);
            // The freight row is tied to the header by vchcode. PayMode is 2, IsDSK is 0, the
            // carriage total is the order's dlyFee, and the carrier, tracking number and account
            // fields are empty.
            string strDlyfeeSql = @" insert into [dbo].[CarriageBill] 
                            ([vchcode],[PayMode],[IsDSK],[CarriageTotal],[BtypeID],[TrackNumber],[Atypeid],[AtypeTotal] )
                             values(@vchcode, 2,0,@Fee,   '','','',0)";


            if (db.ExecSQL(strDlyfeeSql))
            {
                return "";
            }
            // A failed insert returns "1". Any non-empty string makes addErpOrder roll back and
            // log that text.
            return "1";
        }
        /// <summary>
        /// 订单优惠信息,现在没有
        /// </summary>
        public virtual string addOrderFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, APIResult.OrderIndexResult order)
        {
            // Returns null, which addErpOrder's IsNullOrEmpty check treats as success, so no fee
            // rows are written for this ERP.
            return null;
        }


        #endregion
        /// <summary>
        /// 订单日志导入
        /// </summary>
        ///<param name="logId">日志Id</param> 
        public override string ImportOrderByLog(RaldalinConfig cfg, int logId)
        {
            // Re-imports the order behind a log entry. It reloads the order from the shop API by
            // orderID, runs addErpOrder with batch ID 0 and marks the log entry as state 1. It
            // returns "0" on success and message text otherwise.
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            var dal = new RALDALINOrderLogDal();
            var loginfo = dal.GetModel(db, logId, cfg.shopID);
            if (loginfo == null)
            {
                return "日志不存在";
            }
            var apis = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);

            var param = new Dictionary<string,string>();
            param["orderID"] = loginfo.OrderId;
            var result = apis.OrderGetAll(param);
            // A null API result, or a result without orders, means the shop no longer returns this
            // order, and the log is left unchanged.
            if (result == null || result.result.orders.Count == 0)
            {
                return "商城订单已不存在";
            }
            string success = addErpOrder(cfg, 0, result.result.orders[0]);
            // "" means the ERP bill already exists, which counts as resolved just like "1", so the
            // log state is updated in both cases.
            if (success != "1" && success != "")
            {
                return "导入失败";
            }
            dal.UpdateState(db, logId, 1, loginfo.OrderId, cfg.shopID.ToString());
            return "0";
        }

        public override MethodResult.ImportOrderResult ImportWaveOrder(RaldalinConfig cfg, APIResult.OrderIndexResult order)
        {
            var reuslt = new MethodResult.ImportOrderResult();
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            // The number of relation records already stored for this order makes the new bill
            // number unique. For example, order A123 with two existing records gets
            // getErpNumber("A123_2", shopID).
            int count = new RaldalinOrderDal().Count(db, cfg.shopID, order.orderID);
            string erpNo = OrderImportUtil.getErpNumber(string.Format("{0}_{1}", order.orderID, count), cfg.shopID);
            // The explicit number bypasses the plain order-ID number, so addOrderIndex's duplicate
            // check is made against the suffixed number.
            string success = addErpOrder(cfg, 0, order, erpNo);
            reuslt = new MethodResult.ImportOrderResult();
            // Same classification as ImportOrder, but for a single order. No mutex and no event
            // are used on this path.
            switch (success)
            {
                case "1":
                    reuslt.successCount++;
                    break;
                case "":
                    reuslt.existCount++;
                    break;
                default:
                    reuslt.failCount++;
                    break;
            }
            return reuslt;
        }

        public override System.Data.DataTable GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            // The first result set lists the ERP detail rows (DlyDataDetail joined to DlyData) of
            // the bill numbered erpOrder, only when that bill has draft=2 and VchType 11. Each row
            // is keyed by ptype rec, size and colour joined with underscores and carries the shop
            // SKU mapped from RaldalinProductRelationsDetail for this shop.
            string sql = @"
                        select 
                        a1.PtypeId,a.Qty,CAST(b.rec as varchar)+'_'+ CAST(a.sizeId as VARCHAR)+'_'+CAST( a.colorId as VARCHAR) as rec,q.EcShopSkuID,
                        0 as IsGift,0 as itemID,q.OwnerID
                        from DlyDataDetail a
                        left join DlyData a1 on a.DlyOrder=a1.DlyOrder
                        left join ptype b on  a1.PtypeId=b.typeid
                        left join RaldalinProductRelationsDetail q on b.Rec=q.ErpProductID and  a.SizeID=q.ErpSizeId and a.ColorID=q.ErpColorId and q.shopID=@shopID
                        where 
                        a.vchcode in(
                        select vchcode from dlyndx where number=@erpBillcode and draft=2 and VchType=11
                        );
                        ";
            // The second result set holds this order's shop items whose erpQty is still below qty,
            // ordered by itemID and then goodsType. Both sets are handed to
            // OrderCallBackUtil.GetOrderItems, which builds the item table.
            sql += " select * from  RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID order BY itemID asc,goodsType asc;";
            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            var dataset = db.GetDataSet(sql);
            var param = new OrderCallBackParam()
            {
                ErpDt = dataset.Tables[0],
                ecdt = dataset.Tables[1]
            };
            var model = OrderCallBackUtil.GetOrderItems(param);
            return model;
        }
        public override List<Model.RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {
            // Selects orders not yet synced whose ERP bill has reached draft=2. It skips orders
            // with 6 or more failures and orders whose NextSyncTime is still in the future, and
            // lists the newest first. The bill's warehouse is returned as storageID.
            var currentTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            var sql = @" select orderID,erpOrderNo,issync,a.AssignId,a.parentOrderId,b.ktypeid as storageID
                            from  RaldalinNewOrder a 
                            left join dlyndx b on a.erpOrderNo=b.Number
                            where a.issync=0 and b.draft=2 and a.shopId=@shopId 
                            and a.faileCount<6 and a.NextSyncTime<=@currentTime 
                            order by id desc";
            db.AddInParam("shopId", shopId);
            db.AddInParam("currentTime", currentTime);
            return db.GetEntityList<Model.RaldalinNewOrder>(sql);
        }



        #endregion

        #region 退货单导入
        /// <summary>
        /// 退货单导入
        /// </summary>
        public override string ImportReturnedOrder(RaldalinConfig raldalinConfig, int JobbatchId, List<APIResult.returnedOrderListResult> returnedOrders)
        {
            // An empty or null list returns a message without opening the database. Otherwise each
            // return order is imported on its own, and the job batch receives the success count
            // and the remainder as failures, for example 5 orders with 3 imported give 3 and 2.
            // The method returns "1" whenever the list is non-empty.
            if (returnedOrders == null || returnedOrders.Count == 0)
            {
                return ("退货单列表为空信息为空");
            }
            int successcount = 0;
            for (int i = 0, ii = returnedOrders.Count; i < ii; i++)
            {
                string success = addErpReturnedOrder(raldalinConfig, JobbatchId, returnedOrders[i]);
                if (success == "1")
                {
                    successcount++;
                }
            }

            var db = DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
            new RaldalinReturnedOrderDal().UpdateJobBatch(db, JobbatchId, successcount, returnedOrders.Count - successcount, raldalinConfig.shopID);
            return ("1");
        }
        /// <summary>
        /// 添加退货订单
        /// </summary>
        /// <param name="raldalinConfig"></param>
        /// <param name="JobbatchId"></param>
        /// <param name="returnedOrder"></param>
        /// <returns></returns>
        public virtual string addErpReturnedOrder(RaldalinConfig raldalinConfig, int JobbatchId, APIResult.returnedOrderListResult returnedOrder)
        {
            // Imports one return order in a single transaction. It returns "1" on commit and "0"
            // otherwise. Each failure stage is logged with its own level: 2 for missing
            // configuration, 3 for a duplicate bill, 4 for the header, 5 for the lines, 6 for the
            // record table and 7 for exceptions.
            IDataBase db = DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
            try
            {
                // The transaction opens before the configuration lookup, so the
                // missing-configuration branch rolls back as well.
                db.BeginTransaction();
                var config = SyncFactory.GetConfig(raldalinConfig.shopID.ToString());
                var erpcfg = config.GetErpType(db, raldalinConfig);
                if (erpcfg == null)
                {
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "");
                    return "0";
                }
                //获取往来单位
                var _sim = SyncFactory.GetConfig(raldalinConfig.shopID.ToString()).GetErpBtypeByEcShopUserId(db, raldalinConfig.shopID, returnedOrder.userID);
                string btype = string.IsNullOrEmpty(_sim?.BtypeID) ? erpcfg.BTypeId : _sim.BtypeID;
                erpcfg.BTypeId = btype;
                int indexId = addReturnedOrderIndex(db, raldalinConfig, erpcfg, returnedOrder);
                // A return bill with the same number already in the ERP counts as a failure here
                // and is logged. For sales orders the same case is reported as already existing.
                if (indexId == -1)
                {
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "erp中已存在相同的退货单号的退货单", 3, "");
                    return "0";
                }
                if (indexId < 1)
                {
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "退货单导入失败,主表操作错误", 4, "");
                    return "0";
                }
                string detail = addReturnedOrderDetail(db, raldalinConfig, erpcfg, indexId, returnedOrder.returnedItems, returnedOrder.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(detail))
                {
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "退货单导入失败,明细表操作错误," + detail, 5, "");
                    return "0";
                }
                // The import is recorded in the return-order table inside the transaction. If that
                // fails, the ERP rows roll back too.
                bool success = new RaldalinReturnedOrderDal().AddReturned(db, raldalinConfig.shopID, returnedOrder, "");
                if (!success)
                {
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单记录临时表出错", 6, "");
                    return "0";
                }
                new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单成功", 1, "");
                db.CommitTransaction();
                return "1";
            }
            catch (Exception e)
            {
                db.RollbackTransaction();
                new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单引发异常:" + e.Message, 7, "");
            }
            return "0";
        }
        /// <summary>
        /// 退货单主表
        /// </summary>
        public virtual int addReturnedOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, APIResult.returnedOrderListResult index)
        {
            // The return bill number comes from getTH_ErpNumber and is checked against bills of
            // type "45". An existing bill gives -1.
            var number = OrderImportUtil.getTH_ErpNumber(index.returnedOrderID, cfg.shopID);
            var exists = ExistsBill(db, number, returnedBilltype);
            if (exists != null && exists.Rows.Count > 0)
            {
                //ERP单号相同，且来自同一个商城标记为成功同不出错误日志
                return -1;
            }

            // The header carries type "45", draft 1, RedWord "F" and billtype 2. The return fee is
            // stored as the total, and select @@IDENTITY returns the new vchcode.
            string commandIndex = @"INSERT INTO [DlyNdx] ([Date],[Number],[VchType],[summary],[Comment],[btypeid],[btypeid2],[Dtypeid],[etypeid],[ktypeid],
	                                                             [ifcheck],[checke],[period],[inputno],[draft],[redword],
	                                                             [Total],VipDiscount,BarterType,CheckAndAccept,IfOut,LimitTime,
                                                                 DlyVchcode,Flag,SkipFlag,ZdDiscount,billtype,Qty)
                                           VALUES(
	 	                                               @BillDate,@BillCode,@BillType,@Explain,@Comment,@BtypeId,@BtypeId2,@DtypeId,@EtypeId,@Ktypeid,
		                                               @ifcheck,@Checke,@Period,@inputno,@draft,@RedWord,
		                                               @totalmoney,@VipDiscount,0,0,@IfOut,@LimitTime,
                                                       0,0,@SkipFlag,@ZdDiscount,2,@Qty
                                                 );";


            commandIndex += @"select @@IDENTITY;";

            db.AddInParam("BillCode", number);
            db.AddInParam("BillDate", index.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd"));
            db.AddInParam("BillType", returnedBilltype);


            // The built return comment goes into summary, cut to 250 bytes, while the Comment
            // column is left empty.
            string comment = SaleReturnUtil.GetCommentStr(index, cfg, 255);
            db.AddInParam("Explain", SubOrderCommentLength(comment, 250));
            db.AddInParam("Comment", "");
            db.AddInParam("BtypeId", erpcfg.BTypeId);
            db.AddInParam("BtypeId2", erpcfg.BTypeId);
            db.AddInParam("DtypeId", erpcfg.DTypeId);
            db.AddInParam("EtypeId", erpcfg.ETypeId);
            db.AddInParam("Ktypeid", erpcfg.KTypeId);
            db.AddInParam("Checke", erpcfg.ETypeId);
            db.AddInParam("Period", "1");//value为1的时候,因为账套初始化没有会计期
            db.AddInParam("RedWord", "F");
            //传入草稿状态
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
            // Header quantity is the sum of the items' returnedQty, for example 2 and 3 give "5".
            // It is computed before any line is written.
            db.AddInParam("Qty", index.returnedItems.Sum(x => Convert.ToDecimal(x.returnedQty)).ToString());
            object indexId = db.ExecSQLReturnObj(commandIndex);
            return indexId.ToInt32IfNull(0);
        }
        /// <summary>
        /// 退货单详情
        /// </summary>
        public virtual string addReturnedOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<APIResult.returnedItemsResult> details, DateTime BillDate)
        {
            // Inserts one BakDly row per returned item, with no grouping. Each row gets the
            // configured warehouse, the customer, the employee, atypeid "0000100001", usedtype '1'
            // and billtype 2. The loop stops at the first item without a product mapping or with a
            // failed insert and returns the message, which makes the caller roll back.
            string sql = @"INSERT INTO bakdly ([date],[vchcode],[atypeid],[btypeid],[ptypeid],[ktypeid],[qty],[price],[total],[comment],
	                                               [TaxPrice],[TaxTotal],[Tax],[VchType],[usedtype],[tax_total],[discounttotal],
	                                               [UnitRate],[unit],billtype,EtypeId,colorID)
                                    VALUES
	                                      (
		                                   @DATE,@billNumberID,'0000100001',@btypeid,@ptypeid,@KTypeID,@qty,@SalePrice,@total,@comment,
		                                   @TaxPrice,@TaxTotal,@Tax,@VchType,'1',@tax_total,@discounttotal,
		                                   @UnitRate,@unit,2,@EtypeId,@colorID)";
            sql += @"select @@IDENTITY;";
            for (int i = 0, ii = details.Count; i < ii; i++)
            {
                // The ERP product, colour and size come from the SKU mapping. The size only
                // reaches the BakDlyDetaiL row, because the BakDly insert has no size column.
                System.Data.DataRow dr = new Product().GetPtypeBySkuID(db, cfg.shopID, details[i].skuId, details[i].skuOwnerID);
                if (dr == null)
                {
                    return ("商品：【" + details[i].skuName + "】未设置商品对应关系");
                }
                string ptypeid = dr["typeId"].ToString();
                string colorid = dr["ErpColorId"].ToString();
                string sizeid = dr["ErpSizeId"].ToString();

                db.AddInParam("billNumberID", indexId);
                db.AddInParam("ptypeid", ptypeid);
                db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));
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
                db.AddInParam("colorID", colorid);
                // The new line ID links the detail row. 0 or below ends the import with the SKU
                // name.
                int detailid = db.ExecSQLReturnObj(sql).ToInt32IfNull(0);
                if (detailid > 0)
                {
                    // The item's returnedTotal and returnedPrice are passed on as _total and
                    // _price for the detail row's tax fields.
                    addReturnedOrderDetail2(db, indexId, detailid, details[i], sizeid, colorid, details[i].returnedTotal, details[i].returnedPrice);
                }
                else
                {
                    return ("导入退货单明细失败【" + details[i].skuName + "】");
                }
            }
            return "";
        }
        /// <summary>
        /// 退货单明细备份
        /// </summary>
        public virtual bool addReturnedOrderDetail2(IDataBase db, int billIndexId, int billNumberId2, APIResult.returnedItemsResult details, string sizeid, string colorid, string _total, string _price)
        {
            // Writes the single BakDlyDetaiL row for one return line and returns ExecSQL's result.
            // It has no PHRows and no parent update, unlike addOrderDetail2. tax_total receives
            // _total and taxtotal receives _price as the caller passes them.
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
            string sqlstr = @"INSERT INTO [BakDlyDetaiL]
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

            return db.ExecSQL(sqlstr);
        }

        #endregion
        #region 处理退货单

        public override List<Model.RaldalinReturnedOrder> SyncReturnedOrderStatus(RaldalinConfig cfg)
        {
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            // Lists returns not yet synced whose ERP bill has reached draft=2. returnStorageID
            // maps the bill's warehouse through Stock.rec to the shop storage in
            // RaldalinStorageRelations, and becomes 0 when there is no mapping.
            var sql = @"select a.ID,returnedOrderID,erpReturnedOrderID,issync,
                           isnull((select cast(ecshopStorageID as VARCHAR(200)) from RaldalinStorageRelations where shopId=@shopId and ErpStorageID=
                            (select rec from Stock where typeid=b.ktypeid)),0) as returnStorageID     
                            from  RaldalinNewReturnedOrder a 
                            left join DlyNdx b on a.erpReturnedOrderID=b.Number
                            where a.issync=0 and b.draft=2 and a.shopId=@shopID ";
            db.AddInParam("shopID", cfg.shopID.ToString());

            return db.GetEntityList<Model.RaldalinReturnedOrder>(sql);
        }

        #endregion
        #region 订单取消
        /// <summary>
        /// 列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<Model.RaldalinNewOrder> GetCancelList(IDataBase db, RaldalinConfig cfg, Dictionary<string,string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            // The out values start at 1 and are then replaced by the paging call. The query
            // builder filters to cancelled orders of this shop, sorts by updateTime descending and
            // exposes the ERP bill's draft state as Erpdraft.
            rowCount = 1;
            pageCount = 1;

            db.AddSelect(@"RaldalinNewOrder a 
                            left join Dlyndx b on a.erpOrderNo = b.Number", "");
            db.ColumnNames = "a.orderID,a.erpOrderNo,a.issync,a.finalFee,a.dlyfee,b.draft as Erpdraft ";
            db.AddInWhere("a.isCancel", "1");
            db.AddInWhere("a.shopId", cfg.shopID.ToString());
            db.PageSize = pageSize;
            db.SortColumnNames = "a.updateTime desc";

            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinNewOrder>();
        }

        public override PageResult<List<Model.RaldalinNewOrder>> GetCancelList(IDataBase db, QueryParam.QueryPageParam query)
        {
            // A missing query or a shopId of zero or below is rejected before any filter is built,
            // and both cases throw ArgumentNullException.
            if (query == null || query.shopId <= 0)
            {
                throw new ArgumentNullException(nameof(query));
            }

            db.AddSelect(@"RaldalinNewOrder a 
                            left join Dlyndx b on a.erpOrderNo = b.Number", "");
            db.ColumnNames = "a.orderID,a.erpOrderNo,a.issync,a.finalFee,a.dlyfee,b.draft as Erpdraft ";
            db.AddInWhere("a.isCancel", "1");
            db.AddInWhere("a.shopId", query.shopId.ToString());
            // A non-blank keyword adds a condition on the shop order ID. Otherwise all cancelled
            // orders of the shop are paged.
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                db.AddInWhere("a.orderID", query.keyword);
            }
            db.PageSize = query.pageSize;
            db.SortColumnNames = "a.updateTime desc";

            var data = db.GetResultToTable(query.pageIndex, out var rowcount, out var pagecount).ToEntitiyList<RaldalinNewOrder>();
            return new PageResult<List<RaldalinNewOrder>>()
            {
                data = data,
                pageCount = pagecount,
                pageSize = query.pageSize,
                rowCount = rowcount
            };
        }


        /// <summary>
        /// 获取创建列表
        /// </summary>
        public override DataTable GetSyncOrderCancelAllList(IDataBase db, RaldalinConfig cfg)
        {
            // Orders not flagged as cancelled whose ERP bill is still a draft (draft=1). These are
            // the bills that can still be removed when the shop cancels them. A VchType condition
            // for sales bills is also registered on the db object.
            string sql = @"select a.orderID,a.erpOrderNo,issync,b.draft,b.vchcode
                            from RaldalinNewOrder a
                            left join dlyndx b on a.erpOrderNo = b.Number
                            where  a.isCancel = 0 and b.draft=1  and a.shopId = @shopId";
            db.AddInParam("shopId", cfg.shopID.ToString());
            db.AddInWhere("b.Vchtype", VchType);
            return db.GetDataTable(sql);
        }
        /// <summary>
        /// 订单取消删除单据
        /// </summary>
        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, APIResult.OrderIndexResult order)
        {
            // Same draft check as GetSyncOrderCancelAllList, narrowed to one order. A missing row
            // means there is no draft bill to remove, and the method returns true.
            string sql = @"select a.orderID,a.erpOrderNo,issync,b.draft,b.vchcode
                            from RaldalinNewOrder a
                            left join dlyndx b on a.erpOrderNo = b.Number
                            where a.isCancel = 0  and b.draft=1 and a.shopId = @shopId and a.orderID=@a_orderID";
            db.AddInParam("shopId", cfg.shopID.ToString());
            db.AddInParam("a_orderID", order.orderID);
            db.AddInWhere("b.Vchtype", VchType);
            var checkModel = db.GetDataRow(sql);
            if (checkModel == null)
            {
                return true;
            }
            // Deletes the size rows first, then the lines, then the header. Each delete is limited
            // to this vchcode, draft=1 and sales type, so a bill that was posted after the select
            // is left in place.
            if (checkModel["draft"].ToInt32IfNull(0) == 1)
            {
                sql = @"delete from BakDlyDetaiL where vchcode in (select Vchcode from DlyNdx where Vchcode=@Vchcode and draft=1 and VchType=@billtype);
                        delete from bakdly where vchcode in (select Vchcode from DlyNdx where Vchcode=@Vchcode and draft=1 and VchType=@billtype);
                        delete from DlyNdx where Vchcode=@Vchcode and draft=1 and VchType=@billtype";
                db.AddInParam("Vchcode", checkModel["Vchcode"].ToString());
                db.AddInParam("billtype", VchType);
                db.ExecSQL(sql);
            }
            return true;
        }



        #endregion

        /// <summary>
        /// 根据订单ID获取已存在的订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="orderIds"></param>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetExistsOrder(IDataBase db, int shopId, List<string> orderIds)
        {
            // A null list is treated as empty. Each ID gets its own parameter, for example three
            // IDs give "@orderId0,@orderId1,@orderId2" in the IN list.
            var idList = orderIds ?? new List<string>();
            var ids = string.Join(",", idList.Select((id, i) => "@orderId" + i).ToArray());
            for (int i = 0; i < idList.Count; i++)
            {
                db.AddInParam("orderId" + i, idList[i]);
            }
            db.AddInParam("shopID", shopId.ToString());
            // The where clause a.erpOrderNo=b.Number drops rows that the left join leaves
            // unmatched, so only orders whose ERP bill still exists are returned.
            var sql = $@"select a.orderID,a.erpOrderNo 
                            from RaldalinNewOrder a 
                            LEFT JOIN  dlyndx b on a.erpOrderNo=b.Number
                            where (a.erpOrderNo=b.Number)  
                            and a.orderID in ({ids}) and a.shopID=@shopID;";
            return db.GetDataTable(sql).ToEntitiyList<RaldalinNewOrder>();
        }

        public override List<Model.RaldalinNewOrder> GetRepairList(IDataBase db, int shopId)
        {
            // The import order state configured for the shop is passed, together with the shop ID,
            // to the stored procedure that returns orders needing repair.
            var orderState = OrderImportUtil.GetImportOrderState(db, shopId);
            db.AddInParam("shopId", shopId);

            db.AddInParam("orderState", orderState);
            return db.GetDataTableByProc("Raldalin_GetExOrderRepairList").ToEntitiyList<Model.RaldalinNewOrder>();
        }

        /// <summary>
        /// 补单-销售单列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override List<Model.RaldalinNewOrder> GetRepairSaleOrderList(IDataBase db, int shopId)
        {
            // This ERP version returns an empty list for repair sale orders.
            return new List<Model.RaldalinNewOrder>();
        }

        /// <summary>
        /// 获取月份已导入订单数量
        /// </summary>
        /// <param name="start">开始日期</param>
        /// <param name="end">结束日期</param>
        /// <returns></returns>
        public override Dictionary<string, int> GetAllOrderCountByDateTime(IDataBase db, DateTime start, DateTime end)
        {
            // Counts sales bills (VchType 11) per month within the inclusive date range, using the
            // yyyy-MM text of the bill date as the key. It skips bills referenced by
            // RaldalinNewOrder, so only bills not created by this import are counted. The group by
            // gives each month one row, and each row becomes one dictionary entry.
            var sql = @"select CONVERT(varchar(7),[date], 23) as [date],count(vchcode) as [count] 
                            from DlyNdx a
                            where vchtype = 11
                            and CONVERT(date, [date]) >= @startDate and CONVERT(date, [date]) <= @endDate
                            and not exists(select 1 from RaldalinNewOrder where erpOrderNo = a.number )
                            group by CONVERT(varchar(7),[date], 23); ";
            db.AddInParam("startDate", start.ToString("yyyy-MM-dd"));
            db.AddInParam("endDate", end.ToString("yyyy-MM-dd"));

            return db.GetDataTable(sql).ToDictionary(k => k["date"].ToString(), v => v["count"].ToInt32IfNull(0));
        }
    }
}
