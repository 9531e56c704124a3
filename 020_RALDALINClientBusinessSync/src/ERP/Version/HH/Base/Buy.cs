/*
 * Imports purchase orders fetched from the online store into the ERP database as draft purchase
 * bills, and can delete such drafts again. ImportBuy walks a batch and hands each order to
 * addErpBuy. addErpBuy opens one transaction per order and resolves the supplier and warehouse
 * mappings. It then calls addBuyIndex for the header row in DlyNdx, addBuyDetail for item rows in
 * bakdly, addOrderFee for a discount row and addFcBakdly, and finally records the order-to-bill
 * relation. Any step that reports an error string rolls the order back and writes a failure log,
 * so the bill rows of an order are committed together or not at all. ImportBuyByLog re-fetches one
 * order named in a log entry and runs it through the same path, and DeleteBuyByErpBillNo removes a
 * bill only while it is still a draft.
 */
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.RALDALINClientResult;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using System.Data;


namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.Base
{
    /// <summary>
    /// Writes purchase bills step by step; every method is virtual or an override, so an ERP
    /// variant can replace a single step such as the detail SQL or the discount step while keeping
    /// the rest.
    /// </summary>
    public class Buy : ERP.Interface.IBuy
    {
        /// <summary>
        /// Voucher type written into VchType on the header and on every detail and fee row, and
        /// used by the duplicate check and by DeleteBuyByErpBillNo; changing it changes which
        /// DlyNdx rows those two see.
        /// </summary>
        public const string buyBillType="34";

        /// <summary>
        /// Imports each order on its own, so one failure does not stop the batch. The counters sort
        /// every addErpBuy outcome into success (code 1), already in the ERP (code 2) or failure
        /// (any other code). A null or empty list returns at once with zero success and fail counts
        /// and raises no events.
        /// </summary>
        public override ImportOrderResult ImportBuy(RaldalinConfig cfg, int JobbatchId, List<BuyIndexResult> buys)
        {
            ImportOrderResult result = new ImportOrderResult();
            result.successCount = 0;
            result.failCount = 0;
            if (buys == null || buys.Count == 0)
            {
                return result;
            }


            AddErpBuyBillResult erpResult;
            for (int i=0;i<buys.Count;i++)
            {
                erpResult = addErpBuy(cfg,JobbatchId,buys[i]);
                switch (erpResult.code)
                {
                    case 1:   
                        result.successCount++;
                        break;
                    case 2:
                        result.existCount++;
                        break;
                    default:
                        result.failCount++;
                        break;
                }   
                // callEvent runs for every order whatever the outcome, after that order's
                // transaction has been committed or rolled back, and receives the result so it can
                // tell the cases apart.
                callEvent(cfg, buys[i], erpResult);        
            }    
        
            return result;
        }

        /// <summary>
        /// Writes one order into the ERP inside a single transaction on the shop's database. On
        /// success it returns code 1 with the new bill id and number. If a bill with the same
        /// number exists it returns code 2. Otherwise it leaves code unset, with message holding
        /// the reason. Every early return rolls back first. Failure logs use state 2 and the
        /// exception log state 3; these are called without db, after the rollback.
        /// </summary>
        public virtual AddErpBuyBillResult addErpBuy(RaldalinConfig cfg,int JobbatchId,BuyIndexResult buy)
        {
            AddErpBuyBillResult result = new AddErpBuyBillResult();

            RALDALINBuyLogDal logDal = new RALDALINBuyLogDal();
            // The database is chosen by shop id, and this one db object carries the transaction
            // and the bound parameters through every helper called below.
            var db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                db.BeginTransaction();

                // Without the base ERP settings there are no default ids to fall back on, so the
                // order is rejected before any row is written.
                var erpcfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);

                if (erpcfg == null)
                {
                    db.RollbackTransaction();
                    result.message = "基础信息未配置,请前往“系统设置”中进行设置";
                    logDal.addLog(cfg.shopID, JobbatchId, buy, result.message, 2, "0");
                    return result;
                }

                // The supplier mapping is looked up from the order's ownerID for this shop.
                var btype = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopSupplierId(db, cfg.shopID, buy.ownerID);

                var btypeId = btype == null || string.IsNullOrEmpty(btype.BtypeID) ? erpcfg.BTypeId : btype.BtypeID;
                // An order whose supplier has no mapped BtypeID is rejected here, so past this
                // point btypeId always holds the mapped supplier id.
                if (btype == null || string.IsNullOrEmpty(btype.BtypeID))
                {
                    db.RollbackTransaction();
                    result.message = "往来单位【" + buy.ownerName + "】未找到对应关系";
                    logDal.addLog(cfg.shopID, JobbatchId, buy, result.message, 2, "0");
                    return result;
                }

                //查找仓库对应关系
                var ktype = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpKtypeByEcShopStorageId(db, cfg.shopID, buy.storageID);

                //仓库 
                var ktypeId = ktype != null && !string.IsNullOrEmpty(ktype.KtypeID) ? ktype.KtypeID : erpcfg.KTypeId;

                // The warehouse falls back to the configured default when the storage has no
                // mapping. Both chosen ids are written into erpcfg because addBuyIndex,
                // addBuyDetail and addOrderFee read them from there rather than taking them as
                // arguments.
                erpcfg.BTypeId = btypeId;
                erpcfg.KTypeId = ktypeId;

                // The order object passed in is modified: its time is cut to midnight of its day,
                // so 14:35 on a day becomes 00:00:00.000 of that day. addBuyIndex, addBuyDetail
                // and addOrderFee take their dates from this value.
                buy.createTime = buy.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd 00:00:00.000");

                //增加采单申
                var buyIndex = addBuyIndex(db, cfg, erpcfg, buy, "");
                // addBuyIndex reports -1 for an existing bill number and the inserted identity
                // otherwise, with a missing identity read as 0. So -1 maps to code 2 without a log
                // entry, while 0 or anything else below 1 counts as a failed import.
                var erpBillId = buyIndex.erpBillId.ToInt32IfNull(0);
                if (erpBillId == -1)
                {
                    db.RollbackTransaction();
                    result.message = "erp中已存在相同的订单号的订单";
                    result.code = 2;
                    return result;
                }
                else if (erpBillId < 1)
                {
                    db.RollbackTransaction();
                    result.message = "订单导入失败";
                    logDal.addLog(cfg.shopID, JobbatchId, buy, result.message, 2, "0");
                    return result;
                }


     
                // Item rows link to the header through erpBillId as vchcode, so they can only be
                // added after the header insert has produced its identity. A non-empty string is
                // an error message, and rows already inserted for earlier items are undone by the
                // rollback.
                var re = this.addBuyDetail(db, cfg, erpcfg, erpBillId, buy.buyItems, buy.createTime.ToDateTimeIfNull());
                if (string.IsNullOrEmpty(re) == false)
                {
                    db.RollbackTransaction();
                    result.message = re;
                    logDal.addLog(cfg.shopID, JobbatchId, buy, re, 2, "0");
                    return result;
                }

                //增加费用
                var re2 = addOrderFee(db, cfg, erpcfg, erpBillId, buy);
                // addOrderFee returns null when it succeeds or has nothing to add, which
                // IsNullOrEmpty treats as success.
                if (string.IsNullOrEmpty(re2) == false)
                {
                    db.RollbackTransaction();
                    result.message = re2;
                    logDal.addLog(cfg.shopID, JobbatchId, buy, re2, 2, "0");
                    return result;
                }
                //增加限时抢购产生的折扣
                var re3 = addFcBakdly(db,cfg,erpcfg,erpBillId);
                // addFcBakdly here always returns an empty string, so this branch only matters for
                // overrides.
                if (string.IsNullOrEmpty(re3) == false)
                {
                    db.RollbackTransaction();
                    result.message = re3;
                    logDal.addLog(cfg.shopID, JobbatchId, buy, re3, 2, "0");
                    return result;
                }

                //写关系
                bool blnr = new RaldalinBuyDal().addRelation(db, cfg.shopID, buy);

                // The relation is written inside the same transaction, so a failed relation write
                // also undoes the bill.
                if (!blnr)
                {
                    db.RollbackTransaction();
                    result.message = "订单导入失败";
                    logDal.addLog(cfg.shopID, JobbatchId, buy, "订单导入失败", 2, "0");
                    return result;
                }
                // This is the only log call in the method that receives db, so the success entry
                // is written through the transaction and committed together with the bill.
                logDal.addLog(cfg.shopID, JobbatchId, buy, "导入订单成功", 1, "", db);

                db.CommitTransaction();
                // Bill id and number are copied only after the commit, so a caller never sees them
                // for an order that was rolled back.
                result.erpBillId = buyIndex.erpBillId;
                result.erpBillNo = buyIndex.erpBillNo;
                result.code = 1;
            }
            catch (Exception ex)
            {
                // Any exception rolls back everything written for this order and is logged with
                // state 3. That includes one thrown by a lookup, an insert or a null item list.
                // The result then carries the exception text in message.
                db.RollbackTransaction();

                result.message = "导入订单引发异常:" + ex.Message;
                logDal.addLog(cfg.shopID, JobbatchId, buy, result.message, 3, "0");
            }

            return result;
            
        }

        /// <summary>
        /// Returns the DlyNdx rows that match both the bill number and the voucher type;
        /// addBuyIndex treats any returned row as a duplicate.
        /// </summary>
        public virtual DataTable ExistsBill(IDataBase db,string billCode,string billType)
        {
            //判断是否存在
            db.AddInParam("Number",billCode);
            db.AddInParam("VchType",billType);
            return db.GetDataTable("select number from Dlyndx where number=@Number and VchType=@VchType");
        }

        /// <summary>
        /// Inserts the bill header into DlyNdx and returns its identity as erpBillId together with
        /// the bill number. If the number already exists for this voucher type, it returns
        /// erpBillId "-1" and inserts nothing. The number is ErpOrderNo when one is given,
        /// otherwise it is built by OrderImportUtil.getBuyNumber from the order id and shop id.
        /// </summary>
        public virtual AddErpBuyBillResult addBuyIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, BuyIndexResult index,string ErpOrderNo="")
        {

            AddErpBuyBillResult result = new AddErpBuyBillResult();

            var number = ErpOrderNo;
            if (string.IsNullOrEmpty(number))
            {
                number = OrderImportUtil.getBuyNumber(index.buyID, cfg.shopID);
            }

            // The duplicate check runs before the insert and inside the caller's transaction, so
            // an existing header stops the import before any row is written.
            var dt = ExistsBill(db, number, buyBillType);
            if (dt != null && dt.Rows.Count > 0)
            {
                result.erpBillId = "-1";//-1表示订单已存在
                return result;
            }

            var sql = @"insert into [dbo].[DlyNdx] (	 
                                         [Date],
                                         [number],
                                         [VchType],
                                         [summary],
                                         [Comment],
                                         [btypeid],
                                         [etypeid],
                                         [ktypeid],
                                         [ktypeid2],
                                         [Atypeid],
                                         [ifcheck],
                                         [checke],
                                         [period],
                                         [accounte],
                                         [inputno],
                                         [PostNo],
                                         [draft],
                                         [redword],
                                         Attach,
                                         BillType,
                                         GatheringDate,
                                         DeptID,
                                         VIPCardID,	 
                                         VIPDisCount,
                                         DefDiscount, 
                                         Total,
                                         InvoceTag,
                                         lsRetail,
                                         lsfull,
                                         FromOrderCode,
                                         FeeBtypeid,
                                         SaveCardID,
                                         uniqueID
                                        ) 
                                 
                                        values 
	                                        (	 
                                         @Date,
                                         @number,
                                         @VchType,
                                         @summary,
                                         @Comment,
                                         @btypeid,
                                         @etypeid,
                                         @ktypeid,
                                         @ktypeid2,
                                         @Atypeid,
                                         @ifcheck,
                                         @checke,
                                         @Period,
                                         @accounte,	
                                         @inputno,
                                         @szPostNo,
                                         @draft,
                                         @redword,
                                         @nAttach,
                                         @nBillType,
                                         @szGatheringDate,
                                         @szProjectid,
                                         @VIPCardID,
                                         @VIPDisCount,
                                         @DefDiscount,
                                         @nTotal,
                                         @nInvoceTag,
                                         @nlsRetail,
                                         @nlsfull,
                                         @nFromOrderCode,
                                         @FeeBtypeid,
                                         @SaveCardID,
                                            NEWID());";

            // Appending SELECT @@IDENTITY makes the same batch return the last identity value
            // generated on the connection. That value becomes the vchcode that detail and fee rows
            // link to.
            sql += "select @@IDENTITY;";

            var dly = "0";
            string memo2 = "供应商信息：" + index.ownerName + "  备注：" + index.memo;
            var cargoID = erpcfg.CargoID;
            // Date is the order time, or DateTime.Now as the fallback given to ToDateTimeIfNull,
            // cut to the day; GatheringDate is always the day of the import.
            db.AddInParam("Date", index.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd"));
            db.AddInParam("Number", number);
            db.AddInParam("VchType", buyBillType);
            db.AddInParam("summary", memo2);
            db.AddInParam("Comment", "");
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            db.AddInParam("ktypeid2", "");
            // The same fixed Atypeid is written on the item rows by addBuyDetail.
            db.AddInParam("Atypeid", "0000100001");
            db.AddInParam("ifcheck", "");
            db.AddInParam("checke", "");
            db.AddInParam("Period", dly);
            db.AddInParam("inputno", erpcfg.ETypeId);
            db.AddInParam("szPostNo", "00000");
            // draft is set to 1, which DeleteBuyByErpBillNo requires before it removes a bill, so
            // headers written here stay deletable until that flag changes.
            db.AddInParam("draft", "1");
            db.AddInParam("redword", "F");
            db.AddInParam("nAttach", "0");
            db.AddInParam("nBillType", "0");
            db.AddInParam("szGatheringDate", DateTime.Now.ToString("yyyy-MM-dd"));
            db.AddInParam("szProjectid", erpcfg.DTypeId);
            db.AddInParam("VIPCardID", "0");
            db.AddInParam("VIPDisCount", "0");
            db.AddInParam("DefDiscount", "0");
            // The header total is the order's taxedMoney as received; it is not recalculated from
            // the item rows.
            db.AddInParam("nTotal",index.taxedMoney);
            db.AddInParam("nInvoceTag", "0");
            db.AddInParam("accounte", "");
            db.AddInParam("nlsRetail", "0");
            db.AddInParam("nlsfull", "0");
            db.AddInParam("nFromOrderCode", "0");
            db.AddInParam("FeeBtypeid", "");
            db.AddInParam("SaveCardID", "0");


            var a = db.ExecSQLReturnObj(sql);

            // ToInt32IfNull(0) turns a missing or unreadable identity into 0, which addErpBuy
            // treats as a failed insert.
            result.erpBillId = a.ToInt32IfNull(0).ToString();
            result.erpBillNo = number;

            return result;
        }

        /// <summary>
        /// 进销存明细
        /// </summary>
        public virtual string detailSql
        {
            // The statement text is returned on each read and bound by addBuyDetail, so an
            // override must keep the same parameter names. redword is fixed to 'F' in the VALUES
            // list instead of being bound.
            get { 
                return @"INSERT INTO  [bakdly] 
	                                                                ([vchcode],
	                                                                         [atypeId],
	                                                                         [btypeId],
	                                                                         [etypeId],
	                                                                         [ktypeId],
	                                                                         [ktypeId2],
	                                                                         [PtypeId],
	                                                                         [Qty],
	                                                                         SideQty,
	                                                                         [discount],
	                                                                         [discountprice],
	                                                                         [costtotal],
	                                                                         [costPrice],
	                                                                         [blockno],
	                                                                         [goodsno],
	                                                                         [price],
	                                                                         [total],
	                                                                         [Prodate],
	                                                                         [TaxPrice],
	                                                                         [TaxTotal],
	                                                                         [comment],
	                                                                         [date],
	                                                                         [usedtype],
	                                                                         [period],
	                                                                         [tax_total],
	                                                                         [tax],
	                                                                         [discounttotal],
	                                                                         AssQty,
	                                                                         AssPrice,
	                                                                         AssDiscountPrice,
	                                                                         AssTaxPrice,
	                                                                         UnitRate,
	                                                                         [costmode],
	                                                                         [vchtype],
	                                                                         [redword],
	                                                                         [unit],
	                                                                         [Pstutas],
	                                                                         [YearPeriod],
                                                                              pgholqty,
	                                                                         pgholInqty,
                                                                              InPrice,
	                                                                         InTotal
                                                                        ) 
 
                                                                        VALUES 
	                                                                        ( @vchcode,
	                                                                         @atypeId,
	                                                                         @btypeId,
	                                                                         @etypeId,
	                                                                         @ktypeId,
	                                                                         @ktypeId2,
	                                                                         @PtypeId,
	                                                                         @Qty,
	                                                                         @SideQty,
	                                                                         @discount,
	                                                                         @discountprice,
	                                                                         @costtotal,
	                                                                         @costprice,
	                                                                         @Blockno,
	                                                                         @goodsno,
	                                                                         @price,
	                                                                         @total,
	                                                                         @ProDate,
	                                                                         @TaxPrice,
	                                                                         @TaxTotal,
	                                                                         @Comment,
	                                                                         @date,
	                                                                         @usedtype,
	                                                                         @period,
	                                                                         @tax_total,
	                                                                         @tax,
	                                                                         @discounttotal,
	                                                                         @dAssQty,
	                                                                         @dAssPrice,
	                                                                         @dAssDiscountPrice,
	                                                                         @dAssTaxPrice,
	                                                                         @dUnitRate,
	                                                                         @nCostMode,
	                                                                         @vchtype,
	                                                                         'F',
	                                                                         @unit,
	                                                                         @nPstatus,
	                                                                         @nYearPeriod,
                                                                             @pgholqty,	
	                                                                         @dpgholInqty,
                                                                             @InPrice,
	                                                                         @InTotal
                                                                        )"; 
            }
        }

        /// <summary>
        /// Inserts one bakdly row per order item, each linked to the header through indexId as
        /// vchcode, and returns an empty string once every row is written. It stops at the first
        /// item that has no product mapping or whose insert fails, and returns a message naming
        /// that item; undoing earlier rows is left to the caller's rollback. An empty list inserts
        /// nothing and succeeds.
        /// </summary>
        public virtual string addBuyDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<buyItemResult> details, DateTime BillDate)
        {
            for (int i = 0, c = details.Count; i < c; i++)
            {
                var sql = this.detailSql;

                //查找商品的商品编码
                var PtypeId = SyncFactory.GetProduct(cfg.shopID.ToString()).GetPtypeTypeIDBySkuID(db, cfg.shopID, details[i].skuId, details[i].skuOwnerID);
                // The product lookup can report a missing mapping as an empty string, "-1" or
                // "-2", and all three are rejected the same way.
                if (string.IsNullOrEmpty(PtypeId) || PtypeId == "-1" || PtypeId == "-2")
                {
                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";
                }

                // Parameters are bound again for every item, and the same SQL text runs once per
                // item.
                db.AddInParam("vchcode", indexId);
                db.AddInParam("atypeid", "0000100001");
                db.AddInParam("btypeid", erpcfg.BTypeId);
                db.AddInParam("etypeid", erpcfg.ETypeId);
                db.AddInParam("ktypeid", erpcfg.KTypeId);
                db.AddInParam("ktypeid2", "");
                db.AddInParam("PtypeId", PtypeId);
                db.AddInParam("Qty", details[i].qty);
                db.AddInParam("discount", details[i].discount);
                db.AddInParam("DiscountPrice", details[i].discountPrice);
                db.AddInParam("CostTotal", 0);
                db.AddInParam("CostPrice", 0);
                db.AddInParam("Blockno", "");
                db.AddInParam("goodsno", 0);
                db.AddInParam("Price", details[i].price);
                db.AddInParam("total", details[i].total);
                db.AddInParam("Prodate", "");

                var tax = details[i].tax.ToDecimal(0);
                var price = details[i].price.ToDecimal(0);//商品单价 
                var total = details[i].total.ToDecimal(0);//商品总价，含税含折扣
                db.AddInParam("TaxPrice", details[i].taxedPrice);
                db.AddInParam("TaxTotal", details[i].taxMoney);
                db.AddInParam("Tax_total", details[i].taxedMoney);
                // tax arrives as a percentage and is stored as a fraction, so 13 becomes 0.13;
                // ToDecimal is given 0 as its default for a value it cannot read.
                db.AddInParam("tax", tax / 100);

                db.AddInParam("Comment", "");
                db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));

                db.AddInParam("usedtype", 1);
                db.AddInParam("period", "0");
                db.AddInParam("discounttotal", details[i].discountTotal);

                // The Ass columns repeat the quantity and prices already bound above, with
                // UnitRate 1.
                db.AddInParam("dAssQty", details[i].qty);
                db.AddInParam("dAssPrice", details[i].price);
                db.AddInParam("dAssDiscountPrice", details[i].discountPrice);
                db.AddInParam("dAssTaxPrice", details[i].taxedPrice);
                db.AddInParam("dUnitRate", 1);
                db.AddInParam("vchtype", buyBillType);
                db.AddInParam("nCostMode", 0);
                db.AddInParam("unit", 0);
                // nPstatus is 1 when productType is "1" or the price reads as zero, so a line
                // priced 0 gets 1; any other line gets 0.
                db.AddInParam("nPstatus", details[i].productType == "1" || details[i].price.ToDecimal(decimal.Zero) == 0 ? 1 : 0);
                db.AddInParam("nYearPeriod", 1);
                db.AddInParam("SideQty", 0);
                db.AddInParam("pgholqty", 0);
                db.AddInParam("dpgholInqty", 0);

                // InPrice and InTotal take the discounted price and discounted total, not the list
                // price and total bound above.
                db.AddInParam("InPrice", details[i].discountPrice);
                db.AddInParam("InTotal", details[i].discountTotal);

                // ExecSQL returning false ends the loop with a message naming the SKU whose row
                // failed.
                if (!db.ExecSQL(sql))
                {
                    return "导入采购单明细失败【" + details[i].skuName + "】";
                }
            }
            return "";
        }

        /// <summary>
        /// Adds at most one extra bakdly row holding the order's cutOffMoney, with usedtype 2 and
        /// its own account type id, linked to the header by indexId. Only a positive amount is
        /// written: "5.50" inserts a row with total 5.50, while 0, a negative amount or a value
        /// ToDecimal maps to 0 inserts nothing. null is returned both when the row is written and
        /// when it is skipped; a message comes back only when the insert fails.
        /// </summary>
        public virtual string addOrderFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, BuyIndexResult index)
        {
            //平台优惠
            if (index.cutOffMoney.ToDecimal(0) > 0)
            {

                db.AddInParam("vchcode", indexId);
                db.AddInParam("atypeid", "000040000390000");
                db.AddInParam("btypeid", erpcfg.BTypeId);
                db.AddInParam("etypeid", erpcfg.ETypeId);
                db.AddInParam("ktypeid", erpcfg.KTypeId);
                db.AddInParam("total",index.cutOffMoney.ToDecimal(0));
                // The row date comes from createTime, which addErpBuy has already reset to
                // midnight.
                db.AddInParam("date", index.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd"));
                db.AddInParam("usedtype", 2);
                db.AddInParam("vchtype", buyBillType);
                db.AddInParam("dUnitRate", 1);
                db.AddInParam("discount",0);
                db.AddInParam("unit", 0);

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
                if (!db.ExecSQL(sql))
                {
                    return "导入订单优惠金额出错!";
                }
            }
            return null;
        }

        /// <summary>
        /// Writes nothing and returns an empty string, which addErpBuy reads as success; an
        /// override can add rows here inside the same transaction.
        /// </summary>
        public virtual string addFcBakdly(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId)
        {
            //先不处理 因为导入订单时 实付金额是减掉店铺优惠 现在减掉折扣会导致对不平
            return "";
        }

        /// <summary>
        /// Retries one logged order. It reads the log entry, fetches the order with that id from
        /// the store API, and runs it through addErpBuy with batch id 0. On success it sets the log
        /// state to 1 and returns "0". Otherwise it returns a message: for a missing log, for an
        /// order the API no longer returns, or the text from addErpBuy.
        /// </summary>
        public override string ImportBuyByLog(RaldalinConfig cfg, int logId)
        {
            var db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            RALDALINBuyLogDal logDal = new RALDALINBuyLogDal();
            var model = logDal.GetModel(db, logId, cfg.shopID);

            if (model == null)
            {
                return "日志不存在";
            }

            var RaldalinServiceAPI = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            Dictionary<string, string> param = new Dictionary<string, string>();
            param["buyId"] = model.OrderId;
            var apiResult = RaldalinServiceAPI.BuyGetList(param);

            // A null result, a non-zero API code or an empty buys list are all reported as the
            // order no longer existing; when several orders come back only the first is imported.
            if (apiResult == null || apiResult.code != 0 || apiResult.result.buys.Count == 0)
            {
                return "商城采购单已不存在";
            }

            // addErpBuy commits or rolls back before the log state is updated below, so a failed
            // import leaves the log state unchanged.
            var result = addErpBuy(cfg, 0, apiResult.result.buys[0]);
            if (!result.success)
            {
                return result.message;
            }

            //更改日志状态
            logDal.UpdateState(db, logId, 1, model.OrderId, cfg.shopID.ToString());

            return "0";
        }

        /// <summary>
        /// Removes a purchase bill by number only while it is a draft. It returns true when no bill
        /// of this voucher type has that number, and false when the bill exists but its draft flag
        /// is not 1. Otherwise it issues the delete and returns true.
        /// </summary>
        public override bool DeleteBuyByErpBillNo(IDataBase db, string ErpBillNo)
        {
            string sql = @"select b.draft,b.vchcode
                            from  dlyndx b 
                            where b.Vchtype=@b_Vchtype and b.Number=@a_orderID";
            db.AddInParam("a_orderID", ErpBillNo);
            db.AddInParam("b_Vchtype", buyBillType);

            var row = db.GetDataRow(sql);
            if (row == null)
            {
                return true;
            }
            // A bill whose draft flag is anything but 1 is left in place and reported with false.
            if (row["draft"].ToInt32IfNull(0) != 1)
            {
                return false;
            }
            // Detail rows are deleted first because their subquery finds the header in DlyNdx.
            // Both statements repeat the draft and voucher-type conditions, so they remove nothing
            // for a bill that is no longer a draft.
            sql = @"delete from bakdly where vchcode in (select Vchcode from DlyNdx where Vchcode=@Vchcode and draft=1 and VchType=@billtype);
                        delete from DlyNdx where Vchcode=@Vchcode and draft=1 and VchType=@billtype";
            db.AddInParam("Vchcode", row["Vchcode"].ToString());
            db.AddInParam("billtype", buyBillType);
            db.ExecSQL(sql);  

            return true;
        }
    }
}
