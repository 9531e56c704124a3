/*
 * Imports e-commerce orders into the ERP as wholesale bills. It writes a WslBill header and its
 * WslDetail rows with direct SQL, then recomputes the header totals from those rows, all inside
 * one transaction on the shop's database. Return orders take a different path: a header row and
 * two detail tables are built in memory, passed as table-valued parameters to the SaveAllBill
 * procedure, and committed together with a local return record. The rest of the file supplies the
 * queries used by cancellation, status repair, deletion of unapproved bills, paging of cancelled
 * orders and monthly counts. Every SQL call reads the parameters added on the same db object just
 * before it, so each AddInParam group must stay next to the call that runs it.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET10;
using RALDALIN.Client.Business.Sync.ERP.Version.FZDERP;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using System.Collections.Concurrent;
using System.Data;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.ERP.Version.FZDRP.Model;
using System.Data.SqlClient;
using System.Data.Common;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZDRP.V58
{
    /// <summary>
    /// Overrides the FZNET10 Order behaviour for this ERP version, so every bill written or read
    /// here lives in the WslBill/WslDetail tables, with bill type PF102.
    /// </summary>
    public class Order : ERP.Version.FZ.FZNET10.Order
    {
        #region 导入订单
        /// <summary>
        /// Result strings are "1" on success and "0" when the configuration, customer, warehouse or
        /// relation step fails or an exception is caught. An empty string comes back when the
        /// configuration is missing but the bill already exists, or when the header insert fails. A
        /// detail or totals failure returns the error text itself.
        /// </summary>
        public override string addErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order, string ErpOrderNo)
        {
            RALDALINOrderLogDal _logdal = new RALDALINOrderLogDal();
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());

            try
            {
                // A null ERP configuration is not treated as an error yet: the bill code is
                // checked first with the three-argument ExistsBill overload and VchType, unlike
                // addWslBill below, which calls the two-argument one.
                RaldalinConfigErp erpcfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                if (erpcfg == null)
                {
                    string bilNo = OrderImportUtil.getErpNumber(order.orderID, cfg.shopID);
                    var dtExists = this.ExistsBill(db, bilNo, VchType);
                    if (dtExists != null && dtExists.Rows.Count > 0)
                    {
                        // The bill was already imported, so an empty string is returned and no log
                        // entry is written for this order.
                        return "";
                    }
                    else
                    {
                        _logdal.addLog(cfg.shopID, JobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0");
                        return "0";
                    }
                }
                // The customer is resolved from the shop user id. Without it there is no in-side
                // channel, customer or warehouse for the bill header, so the import stops and logs
                // the user name.
                FZDRPBtypeInfo btype = new Customer().GetErpBtypeByEcShopUserId(db, cfg.shopID, order.userID); 
                if (btype == null)
                {
                    _logdal.addLog(cfg.shopID, JobbatchId, order, "未查询到【" + order.userName + "】代理商客户信息，请确认是否存在对应关系信息", 2, "0");
                    return "0";
                }
                // CusKtypeId must be nonzero. It becomes inwhsid and stlid on the header and is
                // also the warehouse used to look up the default bin for every detail row.
                if (btype.CusKtypeId.ToInt32IfNull(0) == 0)
                {
                    _logdal.addLog(cfg.shopID, JobbatchId, order, "往来单位【" + btype.BFullName + "】无仓库信息", 2, "0");
                    return "0";
                }
                // BTypeId is set before GetOrderErpCfg runs, so the helper already sees the
                // resolved customer.
                erpcfg.BTypeId = btype.BtypeID;
                erpcfg = OrderFZDRPHelper.GetOrderErpCfg(db, erpcfg, btype, cfg, order);
                // The timestamp down to ten-thousandths of a second gives an 18-digit number. It
                // fits in a long and serves as billno for the header, every detail row and the
                // totals update.
                long vchcode = DateTime.Now.ToString("yyyyMMddHHmmssffff").ToLong(0);
                // The transaction starts only after all lookups are done, so the early returns
                // above have nothing to roll back.
                db.BeginTransaction();


                // addWslBill returns 0 when the insert fails and -1 when the bill code already
                // exists. Both are treated as failure here.
                if (this.addWslBill(db, vchcode, btype, cfg, erpcfg, order, ErpOrderNo) <= 0)
                {
                    db.RollbackTransaction();
                    return "";
                }
                string errorMsg = "";
                // The order's createTime is passed as the bill date. If it cannot be read, new
                // DateTime() is passed instead.
                if (!this.addWslDetail(db, cfg, erpcfg, vchcode, btype, order, order.createTime.ToDateTimeIfNull(new DateTime()), out errorMsg))
                {
                    db.RollbackTransaction();
                    _logdal.addLog(cfg.shopID, JobbatchId, order, errorMsg, 2, "0");
                    return errorMsg;
                }
                // Totals are summed from the WslDetail rows just inserted, so this step must run
                // after addWslDetail and inside the same transaction.
                if (!this.UpdaterWslTotalInfo(db, vchcode))
                {
                    errorMsg = "更新合计信息失败";
                    db.RollbackTransaction();
                    _logdal.addLog(cfg.shopID, JobbatchId, order, errorMsg, 2, "0");
                    return errorMsg;
                }
                RaldalinOrderDal raldalinOrderTableDal = new RaldalinOrderDal();


                // The order-to-bill relation is written in the same transaction, so the ERP bill
                // and its mapping either commit together or not at all.
                if (!raldalinOrderTableDal.addRelation(db, cfg.shopID, order, ErpOrderNo))
                {

                    db.RollbackTransaction();
                    _logdal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", 2, "0");
                    return "0";
                }
                // The success log receives db so it is written inside the transaction. The failure
                // logs above omit it and are written after the rollback.
                _logdal.addLog(cfg.shopID, JobbatchId, order, "导入订单成功", 1, ErpOrderNo, db);
                db.CommitTransaction();
                return "1";
            }
            catch (Exception ex)
            {
                // Any exception rolls back, is logged at level 3 with its message, and falls
                // through to return "0".
                db.RollbackTransaction();
                _logdal.addLog(cfg.shopID, JobbatchId, order, "导入订单引发异常:" + ex.Message, 3, "0");
            }
            return "0";
        }

        /// <summary>
        /// Any row in the result means the bill code is taken. No bill type filter is applied, so a
        /// code used by any WslBill row counts as a duplicate.
        /// </summary>
        public virtual DataTable ExistsBill(IDataBase db, string billCode)
        {
            db.AddInParam("billcode", billCode);
            return
                db.GetDataTable("select billcode from WslBill a where billcode=@billcode ");
        }

        /// <summary>
        /// Returns vchcode when the insert succeeds, -1 when the bill code already exists, and 0
        /// when ExecSQL reports failure. The bill code is ErpOrderNo, or one generated from the
        /// order id and shop when ErpOrderNo is empty.
        /// </summary>
        protected virtual long addWslBill(IDataBase db, long vchcode, FZDRPBtypeInfo btype, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, string ErpOrderNo = "")
        {
            string BillCode = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                BillCode = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);
            }
            var dtExists = this.ExistsBill(db, BillCode);
            if (dtExists != null && dtExists.Rows.Count > 0)
            {
                return -1;
            }
            string sql = @"Insert Into WslBill
                (
                    billno,billcode,typeno,billdate,
                    ordbillno,ntfbillno,exebillno,
                    dlvdate,incnlid,inctmid,inwhsid,
                    outcnlid,outctmid,outwhsid,elyid,
                    discount,tradeid,ctrltypeid,stdprice,
                    referprice,limitdays,stltag,
                    ivctype,billsource,creator,createtime,
                    editor,edittime,auditor,audittime,checker,
                    checktime,tallyman,tallytime,executor,exectime,
                    stopman,stoptime,ifaudit,ifcheck,
                    iftally,ifstl,ifexec,ifstop,
                    ifblc,printnum,crrnum,crrtime,
                    imprest,impabate,impblc,imprate,
                    impdate,stlid,remark,viewtype,
                    paytotal,ogncode,billntfqty,duetotal,
                    firsttotal,firststlid,ordbillcode,ntfbillcode,
                    alterguid,deptid,ifpm,estarrtotal,
                    sendcompany,sendwayno,billrebatetotal,ifrebate,
                    linktypeno,linkbillno,billfulldis,billtaxtotal,
                    billtaxnototal,ctmlinkman,ctmphone,ctmaddr,
                    ifreverse,ifpay,ifrcp,rcptotal,
                    senddriver,sendremark
                )
                values
                (
                    @billno,@billcode,@typeno,@billdate,
                    @ordbillno,@ntfbillno,@exebillno,
                    @dlvdate,@incnlid,@inctmid,@inwhsid,
                    @outcnlid,@outctmid,@outwhsid,@elyid,
                    @discount,@tradeid,@ctrltypeid,@stdprice,
                    @referprice,@limitdays,@stltag,
                    @ivctype,@billsource,@creator,@createtime,
                    @editor,@edittime,@auditor,@audittime,@checker,
                    @checktime,@tallyman,@tallytime,@executor,@exectime,
                    @stopman,@stoptime,@ifaudit,@ifcheck,
                    @iftally,@ifstl,@ifexec,@ifstop,
                    @ifblc,@printnum,@crrnum,@crrtime,
                    @imprest,@impabate,@impblc,@imprate,
                    @impdate,@stlid,@remark,@viewtype,
                    @paytotal,@ogncode,@billntfqty,@duetotal,
                    @firsttotal,@firststlid,@ordbillcode,@ntfbillcode,
                    newid(),@deptid,@ifpm,@estarrtotal,
                    @sendcompany,@sendwayno,@billrebatetotal,@ifrebate,
                    @linktypeno,@linkbillno,@billfulldis,@billtaxtotal,
                    @billtaxnototal,@ctmlinkman,@ctmphone,@ctmaddr,
                    @ifreverse,@ifpay,@ifrcp,@rcptotal,
                    @senddriver,@sendremark
                );";
            // Example: itemsFee 100, pmtFee 5 and couponFaceValue 10 give otherFee 15, which is
            // written as billfulldis. shippingfee is then 85, which is written as estarrtotal.
            decimal otherFee = index.pmtFee.ToDecimalIfNull(0) + index.couponFaceValue.ToDecimalIfNull(0);
            decimal shippingfee = index.itemsFee.ToDecimalIfNull(0) - otherFee;

            db.AddInParam("billno", vchcode);
            db.AddInParam("billcode", BillCode);
            string dateteime = index.createTime;
            DateTime _bill = dateteime.ToDateTimeIfNull(new DateTime());
            // The bill date is cut to midnight and stored as a string. The same value is used for
            // dlvdate.
            string BillDate = _bill.ToString("yyyy-MM-dd 00:00:00");
            // PF102 is the bill type that delErpOrder and GetAllOrderCountByDateTime filter on, so
            // both only see bills written with this value.
            db.AddInParam("typeno", "PF102");
            db.AddInParam("billdate", BillDate);
            db.AddInParam("ordbillno", null);
            db.AddInParam("ntfbillno", null);
            db.AddInParam("exebillno", null);
            db.AddInParam("dlvdate", BillDate);
            // The in side (channel, customer, warehouse) comes from the customer record, and the
            // out side comes from its Out* fields.
            db.AddInParam("incnlid", btype.ChannelId);
            db.AddInParam("inctmid", btype.BtypeID);
            db.AddInParam("inwhsid", btype.CusKtypeId);
            db.AddInParam("outcnlid", btype.OutChannelId);
            db.AddInParam("outctmid", btype.OutCtmid);
            db.AddInParam("outwhsid", btype.OutKtypeId);
            // The ETypeId from the ERP configuration fills both elyid and creator.
            db.AddInParam("elyid", erpcfg.ETypeId);
            db.AddInParam("discount", 1);
            db.AddInParam("tradeid", 0);
            db.AddInParam("ctrltypeid", 0);
            db.AddInParam("stdprice", 4);
            decimal referprice = 4;
            db.AddInParam("referprice", referprice);
            db.AddInParam("limitdays", 6);
            db.AddInParam("stltag", 1);
            db.AddInParam("ivctype", 0);
            db.AddInParam("billsource", "自制");
            db.AddInParam("creator", erpcfg.ETypeId);
            db.AddInParam("createtime", DateTime.Now);
            db.AddInParam("editor", null);
            db.AddInParam("edittime", null);
            db.AddInParam("auditor", null);
            db.AddInParam("audittime", null);
            db.AddInParam("checker", null);
            db.AddInParam("checktime", null);

            db.AddInParam("tallyman", null);
            db.AddInParam("tallytime", null);
            db.AddInParam("executor", null);
            db.AddInParam("exectime", null);
            db.AddInParam("stopman", null);
            db.AddInParam("stoptime", null);
            // All status flags start at 0. delErpOrder deletes only bills whose ifTally, ifAudit
            // and ifCheck are all 0, while GetUnSyncList picks only bills with iftally 1, so a
            // bill must be tallied in the ERP before it is reported back.
            db.AddInParam("ifaudit", 0);


            db.AddInParam("ifcheck", 0);
            db.AddInParam("iftally", 0);
            db.AddInParam("ifstl", 0);
            db.AddInParam("ifexec", 0);
            db.AddInParam("ifstop", 0);
            db.AddInParam("ifblc", 0);
            db.AddInParam("printnum", 0);

            db.AddInParam("crrnum", 0);
            db.AddInParam("crrtime", null);
            db.AddInParam("imprest", 0);
            db.AddInParam("impabate", 0d);
            db.AddInParam("impblc", 0d);
            db.AddInParam("imprate", 1d);
            db.AddInParam("impdate", null);
            // stlid receives the same customer warehouse id as inwhsid.
            db.AddInParam("stlid", btype.CusKtypeId);
            // The remark text is built from the order according to the shop configuration.
            string remark = OrderImportUtil.GetCommentByConfig(index, cfg);


            db.AddInParam("remark", remark);
            db.AddInParam("viewtype", 12);
            db.AddInParam("paytotal", 0);
            db.AddInParam("ogncode", "");
            db.AddInParam("billntfqty", 0d);
            db.AddInParam("duetotal", 0);

            db.AddInParam("firsttotal", 0);
            db.AddInParam("firststlid", null);
            db.AddInParam("ordbillcode", "");
            db.AddInParam("ntfbillcode", "");
            db.AddInParam("alterguid", "");
            db.AddInParam("deptid", btype.DtypeID);
            db.AddInParam("ifpm", 0);
            db.AddInParam("estarrtotal", shippingfee);

            db.AddInParam("sendcompany", index.dlyCorpName);
            db.AddInParam("sendwayno", index.dlyCorpCode);
            db.AddInParam("billrebatetotal", 0);
            db.AddInParam("ifrebate", 0);
            db.AddInParam("linktypeno", null);
            db.AddInParam("linkbillno", null);
            db.AddInParam("billfulldis", otherFee);
            db.AddInParam("billtaxtotal", 0);
            db.AddInParam("billtaxnototal", 0);
            db.AddInParam("ctmlinkman", index.addName);
            db.AddInParam("ctmphone", index.addMobile);
            // The address parts are joined with no separator between them.
            db.AddInParam("ctmaddr", index.addProvince + index.addCity + index.addDistrict + index.addStreet + index.addAddr);
            db.AddInParam("ifreverse", "");
            db.AddInParam("ifpay", 0);

            db.AddInParam("ifrcp", 0);
            db.AddInParam("rcptotal", 0);
            db.AddInParam("senddriver", null);

            db.AddInParam("sendremark", null);
            // vchcode is returned only when ExecSQL reports success, which lets the caller tell a
            // failed insert (0) from a real billno.
            if (db.ExecSQL(sql))
            {
                return vchcode;
            }
            return 0;
        }

        /// <summary>
        /// 插入订单明细表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="btype"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        protected virtual bool addWslDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, long indexId,FZDRPBtypeInfo btype, OrderIndexResult order, DateTime BillDate, out string ErrorMsg)
        {
            // All items are mapped before anything is executed, and the first unmapped SKU stops
            // the method with its name in ErrorMsg. Because of this, either every row goes out in
            // one multi-row INSERT or no row is written at all.
            ErrorMsg = "";
            StringBuilder sbSql = new StringBuilder();
            sbSql.AppendLine(@"Insert Into WslDetail 
                        (
                            billno,goodsid,sku1id,sku2id,rowid,qty,
                            vldqty,stopqty,ntfqty,execqty,
                            tmpqty,tmpqty1,referprice,stdprice,discount,price,
                            total,stoptotal,vldtotal,stdtotal,costprice,remark,
                            adjbillno,inbinid,outbinid,pmbillno,
                            saletage,billstate,batchno,productdate,
                            expirydate,rfid,tax,taxtotal,taxnoprice,taxnototal
                        )
                        Values 
                       ");
            int rowid = 1;
            // All SKU ids are collected so the product mapping is loaded with a single lookup
            // rather than one per item.
            List<string> ptypeCodes = order.orderItems.Select(x => x.skuId).ToList();
            // 货品信息
            List<FZDRPPtypeInfo> ptypeInfo = new Product().GetFzDRPPtypeBySkuID(db, cfg.shopID, ptypeCodes);
            // 仓库对应的默认库位
            db.AddInParam("WhsID", btype.CusKtypeId);
            // The bin id comes from the customer warehouse and is used as inbinid on every row.
            // When the warehouse has no bin, the value becomes 0.
            object objBin = db.ExecSQLReturnObj("select top 1 BinID from Bin where WhsID=@WhsID");
            int binId = objBin.ToInt32IfNull(0);
            foreach (var item in order.orderItems)
            {
                // Items are matched on EcShopSkuID, and the first mapping found for the SKU is
                // used.
                FZDRPPtypeInfo _ptypeInfo = ptypeInfo.Find(x => x.EcShopSkuID == item.skuId);
                if (_ptypeInfo == null)
                {
                    ErrorMsg = "商品【" + item.skuName + "】未找到匹配关系";
                    return false;
                }
                sbSql.AppendLine(@"(");

                string GoodsId = _ptypeInfo.ErpProductID;
                string SKU1Id = _ptypeInfo.skuId1;
                string SKU2Id = _ptypeInfo.skuId2;
                decimal Qty = item.qty.ToDecimalIfNull(0);
                decimal vldQty = 0;
                decimal stopQty = 0;
                decimal ntfQty = 0;
                decimal execQty = 0;
                decimal tmpQty = 0;
                decimal tmpQty1 = 0;
                decimal ReferPrice = 0;
                // StdPrice, Price and TaxPrice all take the item price, while Total and TaxNoTotal
                // take the item total. Most other columns are fixed zeros or empty strings.
                decimal StdPrice = item.price.ToDecimalIfNull(0);
                decimal discount = 1;
                decimal Price = item.price.ToDecimalIfNull(0);
                decimal Total = item.total.ToDecimalIfNull(0);
                decimal StopTotal = 0;
                decimal VldTotal = 0;
                decimal StdTotal = 0;
                decimal CostPrice = 0;
                string Remark = "";
                decimal AdjbillNo = 0;
                int InBinId = binId;
                decimal OutBinId = 1;
                string PmBilNo = ""; string SaleAge = "p"; string BillState = "";
                string batchNo = ""; string ProductDate = ""; string ExpiryDate = null; string rfid = "";
                decimal Tax = 0;
                decimal TaxTotal = 0;
                decimal TaxPrice = item.price.ToDecimalIfNull(0);
                decimal TaxNoTotal = item.total.ToDecimalIfNull(0);
                // Only billno is a SQL parameter; every other value is formatted into the text.
                // Numeric slots are unquoted and text slots are quoted, and the null ExpiryDate
                // formats as an empty string, giving ''. The slots follow the column list, so {33}
                // fills taxnoprice and {34} fills taxnototal.
                sbSql.AppendLine(string.Format(@"
                            @billno,{0},{1},{2},{3},{4},
                            {5},{6},{7},{8},
                            {9},{10},{11},{12},{13},'{14}',
                            {15},{16},{17},{18},{19},'{20}',
                            {21},{22},'{23}','{24}',
                            '{25}','{26}','{27}','{28}',
                              '{29}','{30}','{31}', '{32}', '{33}', '{34}'

                        ", GoodsId, SKU1Id, SKU2Id, rowid, Qty, vldQty, stopQty, ntfQty, execQty, tmpQty, tmpQty1, ReferPrice, StdPrice, discount, Price, Total, StopTotal, VldTotal, StdTotal, CostPrice, Remark, AdjbillNo, InBinId, OutBinId, PmBilNo, SaleAge, BillState, batchNo, ProductDate, ExpiryDate, rfid, Tax, TaxTotal, TaxPrice, TaxNoTotal));
                // Each value row ends with "),". The TrimEnd below strips the final comma so the
                // statement ends on a closed row.
                sbSql.Append("),");
                // rowid starts at 1 and follows item order.
                rowid++;
            }
            // The billno parameter is added after the loop, just before the single ExecSQL that
            // reads it.
            db.AddInParam("billno", indexId);
            return db.ExecSQL(sbSql.ToString().TrimEnd(','));
        }

        /// <summary>
        /// 更新批发单合计字段
        /// </summary>
        /// <param name="db"></param>
        /// <param name="indexId"></param>
        /// <returns></returns>
        protected virtual bool UpdaterWslTotalInfo(IDataBase db, long indexId)
        {
            // The detail rows are summed into the header. IsNull turns the sums of a bill with no
            // rows into 0. Example: detail totals 30 and 20 set billtotal to 50. This also
            // replaces the billtaxtotal and billtaxnototal values of 0 that addWslBill wrote.
            string UpdateWslTotalSql = @"
                    Update 
                    WslBill Set billqty=qty,
                    billvldqty=vldqty,billstopqty=stopqty,billexecqty=execqty,
                    billtotal=total,billvldtotal=vldtotal,billstoptotal=stoptotal,
                    billstdtotal=stdtotal,billtaxtotal=taxtotal,
                    billtaxnototal=taxnototal 
                    from (
                    select IsNull(sum(qty),0) as qty,
                    IsNull(sum(vldqty),0) as vldqty,
                    IsNull(sum(stopqty),0) as stopqty,
                    IsNull(sum(execqty),0) as execqty,
                    IsNull(sum(total),0) as total,
                    IsNull(sum(vldtotal),0) as vldtotal,
                    IsNull(sum(stoptotal),0) as stoptotal,
                    IsNull(sum(stdtotal),0) as stdtotal,
                    IsNull(sum(taxtotal),0) as taxtotal,
                    IsNull(sum(taxnototal),0) as taxnototal 
                    from WslDetail where billno=@billno
                    ) a 
                    where billno=@billno";
            db.AddInParam("billno", indexId);
            return db.ExecSQL(UpdateWslTotalSql);
        }

        #endregion

        #region 导入退货单
        /// <summary>
        /// The transaction starts first, so every failure path rolls back. Each stage logs with its
        /// own code: 2 config, 3 duplicate, 5 detail, 4 procedure, 6 local record, 7 exception, 1
        /// success. Every failure returns "0".
        /// </summary>
        public override string addErpReturnedOrder(RaldalinConfig raldalinConfig, int JobbatchId, returnedOrderListResult returnedOrder)
        {
            IDataBase db = DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
            
            
            try
            {
                db.BeginTransaction();
                var cfgerpconfig =
                    SyncFactory.GetConfig(raldalinConfig.shopID.ToString()).GetErpType(db, raldalinConfig);
                if (cfgerpconfig == null)
                {
                    db.RollbackTransaction();

                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "");
                    return "0";
                }
                // The bill goes to the matched customer when it has a BtypeID, and otherwise to
                // the BTypeId from the configuration. VipCardID is 0 when no customer is found.
                var cus = CustomerMemberRouter.GetErpBtypeByEcShopUserId(db, raldalinConfig, returnedOrder.userID);
                string btypeId = (cus == null || string.IsNullOrEmpty(cus.BtypeID))
                   ? cfgerpconfig.BTypeId
                   : cus.BtypeID;
                cfgerpconfig.BTypeId = btypeId;
                cfgerpconfig.VipCardID = (cus != null) ? cus.VipCardID.ToInt32IfNull(0) : 0;
                // The same timestamp scheme as the order import, used as VchCode in the header and
                // in every detail row.
                long indexId = DateTime.Now.ToString("yyyyMMddHHmmssffff").ToLong(0);
                
                // A null table means the return bill code already exists for returnedBilltype.
                DataTable indextable = this.GetAddReturnedOrderIndex(db, indexId, raldalinConfig, cfgerpconfig, returnedOrder);
                
                if (indextable == null)
                {
                    db.RollbackTransaction();

                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "erp中已存在相同的退货单号的退货单", 3, "");
                    return "0";
                }
                string msg = "";
                
                
                // A null result means a returned item has no product mapping, and msg carries the
                // item name.
                List<DataTable> dttable = this.GetaddReturnedOrderDetail(db, raldalinConfig, cfgerpconfig, indexId,
                    returnedOrder.returnedItems, returnedOrder.createTime.ToDateTimeIfNull(new DateTime()), out msg);
                if (dttable == null)
                {
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "退货单导入失败,明细表操作错误," + msg, 5, "");
                    return "0";
                }
                
                
                // These tables are passed as they come back from their builders. The unique-code
                // table built in this class carries no rows.
                var dtTvpMoney = ERP.Version.FZ.OrderFZHelper.Instance.GetTvpMoneyBillATable();
                var dtTvpCarriageBill = ERP.Version.FZ.OrderFZHelper.Instance.GetTvpCarriageBillTable();
                var dtTvpPtypeUniqueCode = this.GetTvpPtypeUniqueCode();
                db.AddInParam("tvpBill", SqlDbType.Structured, "tvpBill", indextable);
                db.AddInParam("tvpBillData", SqlDbType.Structured, "tvpBillData", dttable[0]);
                db.AddInParam("tvpBillDataDetail", SqlDbType.Structured, "tvpBillDataDetail", dttable[1]);
                db.AddInParam("tvpMoneyBillA", SqlDbType.Structured, "tvpMoneyBillA", dtTvpMoney);
                db.AddInParam("tvpPtypeUniqueCode", SqlDbType.Structured, "tvpPtypeUniqueCode", dtTvpPtypeUniqueCode);
                db.AddInParam("tvpCarriageBill", SqlDbType.Structured, "tvpCarriageBill", dtTvpCarriageBill);


                // The fixed operator "00000" matches the InputNo written in the header row.
                db.AddInParam("Operator", "00000");
                db.AddInParam("TbName", "SaleBill");
                db.AddInParam("CheckNegative", "1");
                db.AddReturnParam();
                db.ExecProc("SaveAllBill");
                // Only a negative return value counts as failure; zero or a positive value goes on
                // to record the return.
                int retn = db.GetReturnValue<int>();
                
                if (retn < 0)
                {
                    
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "退货单导入失败", 4, "");
                    return "0";
                }
                // The local return record is written in the same transaction, so a failure here
                // also undoes the bill saved by SaveAllBill.
                if (!new RaldalinReturnedOrderDal().AddReturned(db, raldalinConfig.shopID, returnedOrder, ""))
                {
                    //失败记录
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单记录临时表出错", 6, "");
                    return "0";
                }
                new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单成功", 1, "");
                db.CommitTransaction();

                return "1";
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单引发异常:" + ex.Message, 7, "");
            }
            return "0";
        }

        /// <summary>
        /// Builds the one-row header table for SaveAllBill, or returns null when the return bill
        /// code already exists for returnedBilltype.
        /// </summary>
        public virtual DataTable GetAddReturnedOrderIndex(IDataBase db, long vchcode, RaldalinConfig cfg, RaldalinConfigErp erpcfg, returnedOrderListResult index)
        {
            string BillCode = OrderImportUtil.getTH_ErpNumber(index.returnedOrderID, cfg.shopID);
            var dtExists = this.ExistsBill(db, BillCode, returnedBilltype);
            if (dtExists != null && dtExists.Rows.Count > 0)
            {
                return null;
            }
            DataTable dt = ERP.Version.FZ.OrderFZHelper.Instance.GetTvpBill();
            DataRow dr = dt.NewRow();
            string _sql = this.IndexSql;
            dr["BillType"] = "0";
            dr["VchType"] = returnedBilltype;
            dr["VchCode"] = vchcode;
            dr["Draft"] = "1";
            dr["Redold"] = "F";
            // The bill date comes from the return's createTime and falls back to the current date.
            dr["Date"] = index.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd");
            dr["Number"] = BillCode;
            dr["BtypeId"] = erpcfg.BTypeId;
            // The branch is the fixed id "0000100001", not a configured value. The detail rows set
            // the same id.
            erpcfg.STypeId = "0000100001";
            dr["BranchId"] = erpcfg.STypeId;
            dr["BranchId2"] = "";

            dr["EtypeId"] = erpcfg.ETypeId;
            dr["KtypeId"] = erpcfg.KTypeId;
            dr["KtypeId2"] = "";
            dr["IfCheck"] = 0;
            dr["Checke"] = "";
            dr["Period"] = 0;
            dr["RedWord"] = "F";
            dr["Account"] = "";
            dr["InputNo"] = "00000";

            // Qty is the sum of the item quantities, while Total is returnedFee. The two are not
            // derived from each other.
            decimal Qty = 0;
            foreach (var f in index.returnedItems)
            {
                Qty += f.returnedQty.ToDecimalIfNull(0);
            }
            dr["Qty"] = Qty;
            dr["Total"] = index.returnedFee;
            dr["InvoiceTag"] = 0;
            dr["InvoiceTotal"] = 0;
            dr["DtypeId"] = erpcfg.DTypeId;
            dr["VipCardID"] = erpcfg.VipCardID;
            dr["VipDiscount"] = 100;
            dr["BarterType"] = 0;
            dr["InputNO1"] = "";
            dr["InputNO2"] = "";
            dr["InputNO3"] = "";
            dr["InputNO4"] = "";
            dr["InputNO5"] = "";
            dr["CheckAndAccept"] = 0;
            dr["IfTally"] = 0;
            dr["LimitTime"] = DateTime.Now.ToString("yyyy-MM-dd");
            dr["DlyVchcode"] = 0;
            dr["ZdDiscount"] = 0;
            dr["ZdDiscountprice"] = 0;
            dr["Preferential"] = 0;
            dr["AcceptState"] = "";
            dr["AtypeId"] = "";
            dr["AtypeTotal"] = 0;
            dr["ExpandId"] = "";
            dr["BackMoney"] = 0;
            dr["IsExported"] = 0;
            dr["Flag"] = 0;
            dr["YSYFTotal"] = 0;
            dr["ForeignVchcode"] = 0;
            dr["AccountTime"] = DateTime.Now.ToString("yyyy-MM-dd 00:00:00");
            dr["SiteId"] = 0;
            dr["RetailBackFlag"] = 0;
            dr["CurrUnDoIntegral"] = 0;
            dr["LastUnDoIntegral"] = 0;
            dr["VerifyFlow"] = 0;
            dr["LJYSYFTotal"] = 0;
            dr["ForeVIPBalance"] = 0;
            dr["OrderList"] = "";
            // The comment is built with a 255 limit and then cut to 250 by SubOrderCommentLength
            // before it is stored as Summary.
            string comment = SaleReturnUtil.GetCommentStr(index, cfg, 255);
            dr["Summary"] = SubOrderCommentLength(comment, 250);

            dr["SkipFlag"] = 0;
            dr["Comment"] = "";
            dr["Xw_Vsf1"] = "";
            dr["Xw_Vsf2"] = "";
            dr["Xw_Vsf3"] = "";
            dr["Xw_Vsf4"] = "";
            dr["Xw_Vsf5"] = "";
            dr["Btypeid2"] = "";
            dr["BranchId3"] = "";
            dr["PHID"] = 0;
            dr["PrintNum"] = 0;
            dr["checkdate"] = DateTime.Now.ToString("yyyy-MM-dd 00:00:00");
            dr["TypeItem"] = 0;
            dr["SourceVchType"] = 0;
            dr["BillSource"] = "";
            dr["OgnVchCode"] = "0";
            dr["NtfList"] = "";
            dr["Transit"] = "";
            dr["Address"] = "";
            dr["LinkMan"] = "";
            dr["LinkTel"] = "";
            dr["CreateDate"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            dr["Ems"] = "";
            dr["EmsAddTel"] = "";
            dt.Rows.Add(dr);
            return dt;
        }

        /// <summary>
        /// Returns two tables: bill data at index 0 and size/color detail at index 1, one row each
        /// per returned item. Rows are linked by PHRows, which is i + 1. The first unmapped product
        /// returns null with its name in msg.
        /// </summary>
        public virtual List<DataTable> GetaddReturnedOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, long indexId, List<returnedItemsResult> details, DateTime BillDate, out string msg)
        {
            msg = "";
            List<DataTable> dttable = new List<DataTable>();
            // The period is read once and written on every detail row.
            string Period = this.GetPeriod(db);
            DataTable dt = ERP.Version.FZ.OrderFZHelper.Instance.GetTvpBillDataTable(db);
            DataTable dt2 = ERP.Version.FZ.OrderFZHelper.Instance.GetTvpBillDataDetailTable();

            for (int i = 0, l = details.Count; i < l; i++)
            {
                // Unlike addWslDetail, products are looked up one item at a time, by SKU id
                // together with skuOwnerID.
                var _ptypeInfo = new Product().GetPtypeBySkuID(db, cfg.shopID, details[i].skuId, details[i].skuOwnerID);
                if (_ptypeInfo == null)
                {
                    msg = "商品：【" + details[i].skuName + "】未设置商品对应关系";
                    return null;
                }
                // The product id, color id, size id and retail price come from the mapping row.
                // Color and size are also passed on to the second table.
                string ptypeid = _ptypeInfo["typeId"].ToString();
                string colorid = _ptypeInfo["ErpColorId"].ToString();
                string sizeid = _ptypeInfo["ErpSizeId"].ToString();
                string Retailprice = _ptypeInfo["RetailPrice"].ToString();
                DataRow detailrow = dt.NewRow();
                detailrow["BillType"] = 0;
                detailrow["vchcode"] = indexId;
                detailrow["vchtype"] = returnedBilltype;
                detailrow["Draft"] = 1;
                detailrow["dlyorder"] = 0;
                detailrow["RedOld"] = "F";
                detailrow["RedWord"] = "F";
                detailrow["AtypeId"] = "0000100001";
                detailrow["BtypeId"] = erpcfg.BTypeId;
                erpcfg.STypeId = "0000100001";
                detailrow["BranchId"] = erpcfg.STypeId;
                detailrow["etypeid"] = erpcfg.ETypeId;
                detailrow["ktypeid"] = erpcfg.KTypeId;
                detailrow["PtypeId"] = ptypeid;
                detailrow["Qty"] = details[i].returnedQty.ToDecimalIfNull(0);
                detailrow["discount"] = 100;
                detailrow["DiscountPrice"] = details[i].returnedPrice;
                detailrow["CostPrice"] = "0";
                detailrow["CostTotal"] = "0";
                detailrow["Retailprice"] = Retailprice;
                detailrow["Price"] = details[i].returnedPrice;
                detailrow["total"] = details[i].returnedTotal;
                decimal priceDecimal = 0;
                // tax is the literal "0", so the first branch always runs and priceDecimal is the
                // returned price.
                string tax = "0";
                if (ValidationHelper.IsNullOrEmpty(tax) || tax == "0" || tax == "0.00")
                {
                    priceDecimal = details[i].returnedPrice.ToDecimalIfNull(0);
                }
                else
                {
                    priceDecimal = details[i].returnedPrice.ToDecimalIfNull(0) +
                                details[i].returnedPrice.ToDecimalIfNull(0) * decimal.Parse(tax) / 100;
                }
                // taxPrice is 0, so taxTotal equals returnedTotal and DBPrice equals priceDecimal;
                // the division is never reached. Example: price 25 and total 50 give TaxPrice 25,
                // Tax_total 50 and BargainTotal 50.
                decimal taxPrice = 0;
                decimal taxTotal = details[i].returnedTotal.ToDecimalIfNull(0) - taxPrice;
                var DBPrice = taxPrice > 0 ? taxTotal / details[i].returnedQty.ToDecimalIfNull(0) : priceDecimal;
                detailrow["TaxPrice"] = DBPrice;
                detailrow["TaxTotal"] = "0";
                detailrow["Date"] = BillDate.ToString("yyyy-MM-dd");
                detailrow["Usedtype"] = 1;
                detailrow["Period"] = Period;
                detailrow["Tax_total"] = taxTotal;
                detailrow["tax"] = tax;
                detailrow["discounttotal"] = (details[i].returnedTotal).ToDecimal();
                detailrow["CostMode"] = 0;
                detailrow["unit"] = 0;
                detailrow["WLDZGroup"] = 0;
                detailrow["PDetail"] = 0;
                detailrow["Dtypeid"] = erpcfg.DTypeId;
                detailrow["InvoiceTag"] = 0;
                detailrow["InvoiceTotal"] = 0;
                detailrow["ZdDiscount"] = 0;
                detailrow["ZdDiscountPrice"] = 0;
                detailrow["Colorid"] = colorid;

                detailrow["BargainTotal"] = taxTotal;
                detailrow["VipCardID"] = erpcfg.VipCardID;
                detailrow["VipDiscount"] = 100;
                detailrow["IfSupply"] = 0;
                detailrow["Convert"] = taxPrice;
                detailrow["JoinCostPrice"] = 0;
                detailrow["JoinCostTotal"] = 0;
                detailrow["MarketDiscount"] = 0;
                detailrow["MarketDiscount1"] = 0;
                detailrow["SaleMoney"] = details[i].returnedTotal;
                detailrow["PackCode"] = "";
                detailrow["PackRate"] = 0;
                detailrow["PackQty"] = 0;
                detailrow["ForeignDlyOrder"] = 0;
                detailrow["Comment"] = "";
                detailrow["SiteId"] = 0;
                detailrow["RowOrder"] = 0;
                detailrow["SaleMode"] = 0;
                detailrow["CustValue1"] = "";
                detailrow["CustValue2"] = "";
                detailrow["CustValue3"] = "";
                detailrow["CustValue4"] = "";
                detailrow["CustValue5"] = "";
                detailrow["CustValue6"] = "";
                detailrow["OpId"] = 7;
                detailrow["PHRows"] = (i + 1).ToString();
                detailrow["UnitRate"] = 1;
                detailrow["SingleUnit"] = 0;
                detailrow["Tax_price"] = DBPrice;
                detailrow["OrdDlyOrder"] = 0;
                detailrow["NtfDlyOrder"] = 0;
                detailrow["OrdVchcode"] = 0;
                detailrow["NtfVchcode"] = 0;
                detailrow["DUQTY"] = 0;
                detailrow["JCQTY"] = 0;
                // Ptypestate is 1 when the returned price is 0, and 0 otherwise.
                int Ptypestate = (details[i].returnedPrice.ToDecimal() == 0) ? 1 : 0;
                detailrow["Ptypestate"] = Ptypestate;
                // iniprice is set only when the table returned by GetTvpBillDataTable has that
                // column.
                if (dt.Columns.Contains("iniprice"))
                    detailrow["iniprice"] = 0;
                // The size/color row is added with the same row index as this data row, so both
                // carry the same PHRows value.
                this.GetaddReturnedOrderDetail2(db, dt2, i, indexId, details[i], sizeid, colorid, details[i].returnedTotal, details[i].returnedPrice);
                dt.Rows.Add(detailrow);
            }
            dttable.Add(dt);
            dttable.Add(dt2);
            return dttable;
        }

        /// <summary>
        /// Adds one size/color row for a returned item. _total fills both Tax_Total and
        /// bargaintotal, while Qty, Total and DiscountTotal take the item's own values.
        /// </summary>
        public virtual void GetaddReturnedOrderDetail2(IDataBase db, DataTable dt, int rowIndex, long billIndexId, returnedItemsResult details, string sizeid, string colorid, string _total, string _price)
        {
            DataRow row = dt.NewRow();
            row["DlyOrder"] = 0;
            row["Draft"] = 1;
            row["SizeId"] = sizeid;
            row["ColorID"] = colorid;
            row["Qty"] = details.returnedQty;
            row["Total"] = details.returnedTotal;
            row["TaxTotal"] = 0;
            row["Tax_Total"] = _total;
            row["bargaintotal"] = _total;
            row["Convert"] = 0;
            row["DiscountTotal"] = details.returnedTotal;
            row["CostTotal"] = 0;
            row["SaleMoney"] = 0;
            row["JoinCostTotal"] = 0;
            row["UsedType"] = 1;
            // PHRows uses the same i + 1 as the data row in GetaddReturnedOrderDetail, which is
            // how the two tables line up.
            row["PHRows"] = (rowIndex + 1).ToString();
            row["VchCode"] = billIndexId;
            row["OrdDlyorder"] = 0;
            row["NtfDlyOrder"] = 0;
            row["GoodsNumber"] = "";
            row["ProduceDate"] = "";
            row["ValidDate"] = "";
            row["NumberOrder"] = 0;
            row["VchType"] = returnedBilltype;
            row["DUQTY"] = 0;
            row["JCQTY"] = 0;
            dt.Rows.Add(row);
        }

        /// <summary>
        /// Returns only the schema of twelve columns and no rows.
        /// </summary>
        public virtual DataTable GetTvpPtypeUniqueCode()
        {
            DataTable model = new DataTable()
            {
                Columns = {
                    { "VchCode",typeof(string)},
                    {"PtypeID",typeof(string)},
                    {"ColorID",typeof(int)},
                    {"SizeID",typeof(string)},
                    {"UniqueCode",typeof(string)},
                    {"dlyorder",typeof(int)},
                    {"TracePrice",typeof(decimal)},
                    {"TraceDisCount",typeof(decimal)},
                    {"Tax",typeof(decimal)},
                    {"TaxPrice",typeof(int)},
                    {"comment",typeof(decimal)},
                    {"Usedtype",typeof(string)}
                }
            };
            return model;
        }
        #endregion

        #region 取消订单
        /// <summary>
        /// Selects orders not yet synced whose bill has been tallied, with fewer than 6 failures
        /// and a NextSyncTime that has been reached, newest id first. Because the WHERE tests
        /// b.iftally, orders with no matching bill are dropped even though the join is a left join.
        /// outwhsid is returned as storageID.
        /// </summary>
        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {
            string nowtime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // The shop id and current time are formatted into the SQL, and the time is compared in
            // yyyy-MM-dd HH:mm:ss form.
            string sql = string.Format(@" select orderID,erpOrderNo,issync,a.AssignId,a.parentOrderId,b.outwhsid as storageID
                            from  RaldalinNewOrder a 
                            left join WslBill b on a.erpOrderNo=b.BillCode
                            where a.issync=0 and b.iftally=1 and a.shopId={0} 
                            and a.faileCount<6 and a.NextSyncTime<='{1}' 
                            order by id desc", shopId, nowtime);
            return db.GetEntityList<RaldalinNewOrder>(sql);
        }


        /// <summary>
        /// Runs two result sets. The first holds the tallied bill's detail rows, each joined to its
        /// shop SKU mapping on goods, color and size, with rec as "GoodsId_SKU1Id_SKU2Id". The
        /// second holds the order items whose erpQty is still below qty. Both sets are handed to
        /// OrderCallBackUtil.GetOrderItems.
        /// </summary>
        public override DataTable GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            string sql = @"
                        select 
                        b.GoodsId as PtypeId,a.Qty,CAST(a.GoodsId as varchar)+'_'+ CAST(a.SKU1Id as VARCHAR)+'_'+CAST( a.SKU2Id as VARCHAR) as rec,q.EcShopSkuID,
                        0 as IsGift,0 as itemID,q.OwnerID
                        from WslDetail a
                        left join Goods b on  a.GoodsId=b.GoodsId
                        left join RaldalinProductRelationsDetail q on b.GoodsId=q.ErpProductID and  a.SKU2Id=q.ErpSizeId and a.SKU1Id=q.ErpColorId and q.shopID=@shopID
                        where 
                        a.BillNo in(
                        select BillNo from WslBill where BillCode=@erpBillcode and iftally=1 
                        );
                        ";

            // The second statement is appended to the same batch, so ds.Tables[1] holds the order
            // items.
            sql += " select * from  RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID order BY itemID asc,goodsType asc;";
            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            var ds = db.GetDataSet(sql);
            return OrderCallBackUtil.GetOrderItems(new OrderCallBackParam
            {
                ErpDt = ds.Tables[0],
                ecdt = ds.Tables[1]
            });
        }
        #endregion

        #region 订单状态补偿

        /// <summary>
        /// Delegates to the Raldalin_GetOrderRepairList procedure, passing the shop id and the
        /// import order state configured for the shop.
        /// </summary>
        public override List<RaldalinNewOrder> GetRepairList(IDataBase db, int shopId)
        {
            string orderState = OrderImportUtil.GetImportOrderState(db, shopId);
            db.AddInParam("shopId", shopId);
            db.AddInParam("orderState", orderState);
            var dt = db.GetDataTableByProc("Raldalin_GetOrderRepairList");
            return dt.ToEntitiyList<RaldalinNewOrder>();

        }

        #endregion

        #region 删除订单

        /// <summary>
        /// 从erp删除未审核的订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            // Returns true when no uncancelled order with an untallied, unaudited, unchecked bill
            // is found, since there is nothing to delete. Returns false when the delete fails or
            // throws.
            bool retn = false;
            try
            {
                db.BeginTransaction();
                string sql = string.Format(@"select b.billNo,b.ifAudit,b.ifCheck,b.ifTally,b.BillCode,a.erpOrderNo,a.isCancel
                            from RaldalinNewOrder a
                            left join WslBill b on a.erpOrderNo = b.BillCode
                            where a.isCancel = 0  and  b.ifTally=0 and b.ifAudit=0 and b.ifCheck=0 and a.shopId = '{0}' and a.orderID=@a_orderID", cfg.shopID);
                db.AddInParam("a_orderID", order.orderID);
                db.AddInWhere("b.typeno", "PF102");
                var dataTable = db.GetDataRow(sql);
                // With no matching bill the transaction begun above is rolled back before returning.
                if (dataTable == null)
                {
                    db.RollbackTransaction();
                    return true;
                }
                // Deletion runs only when ifTally is 0. Otherwise retn stays false and the
                // transaction is rolled back.
                if (dataTable["ifTally"].ToInt32IfNull(0) == 0)
                {
                    // Rows referencing the bill are deleted in one batch before the WslBill row
                    // itself.
                    sql = @"
                   Delete packlist Where BillNo=@billno
                   Delete WslDetail Where BillNo=@billno		
                   Delete WslStl Where BillNo=@billno	
                   Delete WslBill Where BillNo=@billno	
                   Delete UIDTrack Where BillNo =@billno";

                    var billNo = dataTable["billNo"].ToString();
                    db.AddInParam("billNo", billNo);
                    retn = db.ExecSQL(sql);
                }
                if (!retn)
                {
                    db.RollbackTransaction();
                    return false;
                }
                db.CommitTransaction();
                return retn;
            }
            catch (Exception)
            {
                db.RollbackTransaction();
                return false;
            }

        }

        #endregion

        /// <summary>
        /// A null query or a shopId of 0 or less throws ArgumentNullException. The page holds
        /// cancelled orders for the shop, newest update first, with the bill's ifTally exposed as
        /// Erpdraft.
        /// </summary>
        public override PageResult<List<RaldalinNewOrder>> GetCancelList(IDataBase db, QueryPageParam query)
        {
            if (query == null || query.shopId <= 0)
                throw new ArgumentNullException("query");
            db.AddSelect(@"RaldalinNewOrder a 
                            left join WslBill b on a.erpOrderNo = b.BillCode", "");
            db.ColumnNames = "a.orderID,a.erpOrderNo,a.issync,a.finalFee,a.dlyfee,b.ifTally as Erpdraft ";

            db.AddInWhere("a.isCancel", "1");
            db.AddInWhere("a.shopId", query.shopId.ToString());
            // Only a non-blank keyword adds the orderID filter.
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                db.AddInWhere("a.orderID", query.keyword);
            }
            db.PageSize = query.pageSize;
            db.SortColumnNames = "a.updateTime desc";
            int rowCount, pageCount;
            // GetResultToTable fills rowCount and pageCount, which are copied into the result
            // along with the page size.
            var list = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinNewOrder>();
            return new PageResult<List<RaldalinNewOrder>>
            {
                data = list,
                pageCount = pageCount,
                pageSize = query.pageSize,
                rowCount = rowCount
            };
        }

        /// <summary>
        /// Counts PF102 bills per month between start and end inclusive, compared by date only, and
        /// skips bills that appear in RaldalinNewOrder. Keys are "yyyy-MM", the first 7 characters of
        /// style 23.
        /// </summary>
        public override Dictionary<string, int> GetAllOrderCountByDateTime(IDataBase db, DateTime start, DateTime end)
        {
            // The bounds are formatted as yyyy-MM-dd strings into the SQL, and the NOT EXISTS
            // excludes bills whose code appears as erpOrderNo.
            string sql = @"select CONVERT(varchar(7),[billdate], 23) as [date],count(billno) as [count] 
                            from WslBill a
                            where typeno = 'PF102'
                            and CONVERT(date, [billdate]) >= '" + start.ToString("yyyy-MM-dd") + @"' and CONVERT(date, [billdate]) <= '" + end.ToString("yyyy-MM-dd") + @"'
                            and not exists(select 1 from RaldalinNewOrder where erpOrderNo = a.billcode )
                            group by CONVERT(varchar(7),[billdate], 23); ";
            // The GROUP BY yields one row per month, so the month keys are unique when the
            // dictionary is built.
            return db.GetDataTable(sql).ToDictionary(k => k["date"].ToString(), v => v["count"].ToInt32IfNull(0));
        }
    }
}
