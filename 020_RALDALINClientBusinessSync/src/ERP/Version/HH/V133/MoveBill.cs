/*
 * Imports a move bill from the shop into the ERP database as one DlyNdx header row plus one bakdly
 * row per item, all in a single transaction on that shop's database. AddErpMoveBill resolves the
 * ERP configuration and customer and normalizes the bill date. It then calls addMoveBillIndex
 * before addMoveBillDetail, because every detail row needs the header's identity value as its
 * vchcode. Every outcome except a duplicate number leads to an AddMoveBillRelation call.
 * Exceptions raised inside the main try block are caught and returned as messages in
 * AddErpMoveBillResult.
 */
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Infrastructure.DataBase;
namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V133
{
    using global::RALDALIN.Client.Infrastructure.Extension;
    using System;
    using System.Collections.Generic;
    using global::RALDALIN.Client.Model.APIResult;
    using global::RALDALIN.Client.Model;
    using global::RALDALIN.Client.Model.RALDALINClientResult;
    /// <summary>
    /// Version-specific move bill importer. The header and detail steps and the detail SQL are
    /// public virtual, so a derived version can replace one step while keeping the transaction flow
    /// of AddErpMoveBill.
    /// </summary>
    public class MoveBill : IMoveBill
    {
        #region AddErpMoveBill　添加移库单
        /// <summary>
        /// Voucher type written to VchType on the header and on every detail row. ExistsBill also
        /// filters on it, so duplicate detection only compares bills of this type.
        /// </summary>
        public const string billType = "17";
        /// <summary>
        /// Sets result.code only on the duplicate and success paths; the other failure paths set
        /// only message, so callers must read message to learn what went wrong.
        /// </summary>
        public override AddErpMoveBillResult AddErpMoveBill(RaldalinConfig cfg, int JobbatchId, MoveBillIndexResult bill)
        {
            AddErpMoveBillResult result = new AddErpMoveBillResult();
            // Writes the shop-side relation record that stores each import outcome, using the same
            // db object and so the same transaction state as the inserts.
            RaldalinOtherBillDal otherBillDal = new RaldalinOtherBillDal();
            // The connection is chosen by shop id. This one db object carries the transaction and
            // the accumulated parameters for every helper called below.
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                // Everything from the header insert through the success relation record runs in
                // this transaction, so any failure below can discard partially inserted header and
                // detail rows.
                db.BeginTransaction();
                var erpcfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                // A missing configuration throws instead of returning, so it goes through the
                // BusinessException handler, which rolls back and records the message.
                if (erpcfg == null)
                {
                    throw new global::RALDALIN.Client.Business.Sync.CustomEx.BusinessException("基础信息未配置,请前往“系统设置”中进行设置", -1);
                }

                // Maps the shop customerID to an ERP customer. GetOrderErpCfg then combines that
                // customer with the shop config and the bill into the config used by both inserts.
                var customer = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg.shopID, bill.customerID);
                // Truncates the creation time to midnight and writes the string back onto bill;
                // for example, 15:30 on a given day becomes 00:00:00.000 of that same day.
                bill.createTime=bill.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd 00:00:00.000");
                erpcfg = OrderImportUtil.GetOrderErpCfg(db, erpcfg, customer, cfg, bill);
                var indexResult = addMoveBillIndex(db, cfg, erpcfg, bill);

                // addMoveBillIndex reports a duplicate number as "-1" and otherwise returns the
                // identity from the insert. Any other value below 1, such as 0, means the header
                // insert failed.
                int indexResultOrderId = indexResult.erpBillId.ToInt32IfNull();
                if (indexResultOrderId == -1)
                {
                    // A duplicate only rolls back and returns; unlike the other failure paths, no
                    // relation record is written for it.
                    db.RollbackTransaction();
                    result.message = "erp中已存在相同的订单号的订单";
                    result.code = (int)RaldalinResult_Erro.Business;//2
                    return result;
                }
                else if (indexResultOrderId < 1)
                {
                    // The header insert failed, so the bill is rolled back and the failure is
                    // recorded with status Business.
                    db.RollbackTransaction();
                    result.message = "订单导入失败";
                    otherBillDal.AddMoveBillRelation(db, cfg.shopID, bill, (int)RaldalinResult_Erro.Business, result.message, "0");
                    return result;
                }

                // Details are inserted against the header id just created, using the same
                // normalized date. A non-empty return value is the message for the first item that
                // failed.
                var orderDetailResult = addMoveBillDetail(db, cfg, erpcfg, indexResultOrderId, bill.moveBillItems, bill.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(orderDetailResult))
                {
                    // Rolling back here also removes the header row and any detail rows already
                    // inserted for earlier items.
                    db.RollbackTransaction();
                    result.message = orderDetailResult;
                    otherBillDal.AddMoveBillRelation(db, cfg.shopID, bill, (int)RaldalinResult_Erro.Business, orderDetailResult, "0");
                    return result;
                }

                // The success relation is written inside the transaction before commit, so the
                // bill and its relation record are committed together or rolled back together.
                if (!otherBillDal.AddMoveBillRelation(db, cfg.shopID, bill, (int)RaldalinResult_Erro.Sucess, "", ""))
                {
                    db.RollbackTransaction();
                    result.message = "添加关联关系失败";
                    return result;
                }
                else
                {
                    db.CommitTransaction();
                    result.code = (int)RaldalinResult_Erro.Sucess;//1
                    result.message = "导入订单成功";
                    // erpBillId is the header identity as text, and erpBillNo is the bill number
                    // that addMoveBillIndex generated or was given.
                    result.erpBillId = indexResult.erpBillId;
                    result.erpBillNo = indexResult.erpBillNo;
                    return result;
                }
            }
            catch (global::RALDALIN.Client.Business.Sync.CustomEx.BusinessException bex)
            {
                // The failure record is written after the rollback, so it is not discarded along
                // with the bill's rows.
                db.RollbackTransaction();
                result.message = bex.Message;
                otherBillDal.AddMoveBillRelation(db, cfg.shopID, bill, (int)RaldalinResult_Erro.Business, bex.Message, "0");
            }
            catch (Exception ex)
            {
                // Any other exception is reported with status Sys_Erro and a prefixed message, and
                // is recorded the same way after the rollback.
                db.RollbackTransaction();
                result.message = "导入订单引发异常:" + ex.Message;
                otherBillDal.AddMoveBillRelation(db, cfg.shopID, bill, (int)RaldalinResult_Erro.Sys_Erro, result.message, "0");
            }

            return result;
        }
        #endregion

        #region 表sql语句
        /// <summary>
        /// Parameterized insert for one bakdly detail row. It is virtual so a derived version can
        /// change the columns while addMoveBillDetail keeps supplying the parameters. redword is
        /// fixed to 'F' in the SQL text rather than passed in as a parameter.
        /// </summary>
        public virtual string detailSql
        {
            get
            {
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
        #endregion

        #region 添加移库单明细

        /// <summary>
        /// Inserts one bakdly row per item and returns an empty string on success. Otherwise it
        /// stops at the first failing item and returns its message; earlier rows stay inserted
        /// until the caller rolls back. An empty list inserts nothing and returns an empty string.
        /// </summary>
        public virtual string addMoveBillDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<MoveBillDetailResult> details, DateTime BillDate)
        {

            // Warehouse matching must be on, because each item's source and target warehouses are
            // resolved below from the shop warehouse ids.
            if (!OrderImportUtil.isMatchWarehouse(cfg))
                return "移库单同步必须开启自动匹配仓库";
            // Warehouse and product lookups run once for the whole list before the loop; each item
            // is then matched against those lists in memory.
            var outWHIds = details.Select(s => s.outWareHouseID).ToList();
            var inWHIds = details.Select(s => s.inWareHouseID).ToList();
            var outKtype = OrderImportUtil.GetKTypeList(db, cfg, outWHIds);
            var inKtype = OrderImportUtil.GetKTypeList(db, cfg, inWHIds);
            // Products are fetched by the items' SKU ids. An item whose SKU has no entry in this
            // list is reported as having no product mapping.
            var ptypes = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details).ptype.ToEntitiyList<PtypeInfo>();
            for (int i = 0; i < details.Count; i++)
            {
                string sqlStr = detailSql;
                var ptypeResult = ptypes.Find(x => x.EcShopSkuID == details[i].skuID);
                if (ptypeResult == null)
                {
                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";
                }
                string PtypeId = ptypeResult.PtypeID;
                // A mapping that exists but has an empty PtypeID is reported as a product not
                // found in the ERP, and it stops the import.
                if (string.IsNullOrEmpty(PtypeId))
                {
                    return "商品：【" + details[i].skuName + "】未在erp中查询到";
                }
                // KTypeId is resolved from the outbound warehouse list and KTypeId2 from the
                // inbound list. Below, ktypeid receives the inbound value and ktypeid2 the
                // outbound one, the same arrangement the header uses with erpcfg.KTypeId2 and
                // erpcfg.KTypeId.
                string KTypeId = OrderImportUtil.GetKType(cfg, erpcfg, outKtype, details[i].outWareHouseID);
                string KTypeId2 = OrderImportUtil.GetKTypeIn(cfg, erpcfg, inKtype, details[i].inWareHouseID);
                // vchcode links the row to the header identity that was passed in as indexId.
                db.AddInParam("vchcode", indexId);
                db.AddInParam("atypeid", "0000100001");
                db.AddInParam("btypeid", "");
                db.AddInParam("etypeid", erpcfg.ETypeId);
                db.AddInParam("ktypeid", KTypeId2);
                db.AddInParam("ktypeid2", KTypeId);
                db.AddInParam("PtypeId", PtypeId);
                // Quantity, price and total are copied from the shop item as they are; discount is
                // 0, so DiscountPrice equals Price.
                db.AddInParam("Qty", details[i].qty);
                db.AddInParam("discount", 0);
                db.AddInParam("DiscountPrice", details[i].price);
                db.AddInParam("CostTotal", 0);
                db.AddInParam("CostPrice", 0);
                db.AddInParam("Blockno", "");
                db.AddInParam("goodsno", 0);
                db.AddInParam("Price", details[i].price);
                db.AddInParam("total", details[i].total);
                db.AddInParam("Prodate", "");
                // The tax-inclusive price and the tax total are taken directly from price and
                // total, and tax is zero. For example, price 12.5 and total 25 give TaxPrice 12.5,
                // Tax_total 25 and tax 0.
                var TaxPrice = details[i].price.ToDecimal(decimal.Zero);
                var Tax_total = details[i].total.ToDecimal(decimal.Zero);
                var tax = decimal.Zero;
                db.AddInParam("TaxPrice", TaxPrice);
                db.AddInParam("TaxTotal", 0);
                db.AddInParam("Tax_total", Tax_total);
                db.AddInParam("tax", tax / 100);
                db.AddInParam("Comment", "");
                // Each detail row carries the bill date passed in, formatted as yyyy-MM-dd like
                // the header's Date.
                db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));
                db.AddInParam("usedtype", 1);
                db.AddInParam("period", "0");
                // discounttotal equals total because no discount is applied.
                db.AddInParam("discounttotal", details[i].total);
                // With a unit rate of 1, the auxiliary-unit quantity and prices mirror the base
                // quantity and price.
                db.AddInParam("dAssQty", details[i].qty);
                db.AddInParam("dAssPrice", details[i].price);
                db.AddInParam("dAssDiscountPrice", details[i].price);
                db.AddInParam("dAssTaxPrice", details[i].price);
                db.AddInParam("dUnitRate", 1);
                db.AddInParam("vchtype", billType);
                db.AddInParam("nCostMode", 0);
                db.AddInParam("unit", 0);
                db.AddInParam("nPstatus", 0);
                db.AddInParam("nYearPeriod", 1);
                db.AddInParam("SideQty", 0);
                db.AddInParam("pgholqty", 0);
                db.AddInParam("dpgholInqty", 0);
                // InPrice and InTotal repeat the item's price and total.
                db.AddInParam("InPrice", details[i].price);
                db.AddInParam("InTotal", details[i].total);
                // A failed insert stops the loop and returns a message naming the item; rows
                // inserted before it remain until the caller rolls back.
                if (!db.ExecSQL(sqlStr))
                {
                    return "导入同价调拨明细失败【" + details[i].skuName + "】";
                }
            }
            return "";
        }

        #endregion

        #region 添加移库单

        /// <summary>
        /// Inserts the DlyNdx header and returns its identity as erpBillId together with the bill
        /// number. If that number already exists for this voucher type, it returns erpBillId "-1"
        /// and inserts nothing.
        /// </summary>
        public virtual AddErpMoveBillResult addMoveBillIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, MoveBillIndexResult index, string ErpOrderNo = "")
        {
            AddErpMoveBillResult result = new AddErpMoveBillResult();
            var orderNumber = ErpOrderNo;
            if (string.IsNullOrEmpty(orderNumber))
            {
                // When no ErpOrderNo is supplied, the number is generated from the shop's move
                // bill number and the shop id.
                orderNumber = OrderImportUtil.getErpMoveBillNumber(index.moveBillNo, cfg.shopID);
            }
            // The duplicate check runs on the final number, so a supplied ErpOrderNo is checked
            // the same way as a generated one.
            var dt = ExistsBill(db, orderNumber, billType);
            if (dt != null && dt.Rows.Count > 0)
            {
                result.erpBillId = "-1";
                return result;
            }
            // uniqueID is filled in SQL by NEWID() rather than passed as a parameter.
            string sqlStr = @"insert into [dbo].[DlyNdx] (	 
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
            //获取移库单的自增主键
            sqlStr += "select @@IDENTITY;";
            var Period = "0";
            // The remark is written to summary, cut to at most 255 characters by
            // SubOrderCommentLength.
            var remark = OrderImportUtil.SubOrderCommentLength(index.remark, 255);
            #region Sql参数添加
            // The bill date falls back to the current time when createTime is missing, and only
            // the date part is written.
            db.AddInParam("Date", index.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd"));
            db.AddInParam("Number", orderNumber);
            db.AddInParam("VchType", billType);
            db.AddInParam("summary", remark);
            db.AddInParam("Comment", "");
            db.AddInParam("btypeid", "");
            db.AddInParam("etypeid", erpcfg.ETypeId);
            // Header warehouses come from the ERP config, not from the items: ktypeid takes
            // KTypeId2 and ktypeid2 takes KTypeId.
            db.AddInParam("ktypeid", erpcfg.KTypeId2);
            db.AddInParam("ktypeid2", erpcfg.KTypeId);
            db.AddInParam("Atypeid", "0000100001");
            db.AddInParam("ifcheck", "");
            db.AddInParam("checke", "");
            db.AddInParam("Period", Period);
            // inputno reuses the employee id from the config.
            db.AddInParam("inputno", erpcfg.ETypeId);
            db.AddInParam("szPostNo", "00000");
            db.AddInParam("draft", "1");
            db.AddInParam("redword", "F");
            db.AddInParam("nAttach", "0");
            db.AddInParam("nBillType", "0");
            // The gathering date is always today, regardless of the bill date.
            db.AddInParam("szGatheringDate", DateTime.Now.ToString("yyyy-MM-dd"));
            db.AddInParam("szProjectid", erpcfg.DTypeId);
            db.AddInParam("VIPCardID", "0");
            db.AddInParam("VIPDisCount", "0");
            db.AddInParam("DefDiscount", "0");
            // The header total is the sum of the item totals; for example, items with totals 10
            // and 5.5 give 15.5.
            db.AddInParam("nTotal", index.moveBillItems.Sum(m => m.total.ToDecimalIfNull()));
            db.AddInParam("nInvoceTag", "0");
            db.AddInParam("accounte", "");
            db.AddInParam("nlsRetail", "0");
            db.AddInParam("nlsfull", "0");
            db.AddInParam("nFromOrderCode", "0");
            db.AddInParam("FeeBtypeid", "");
            db.AddInParam("SaveCardID", "0");
            #endregion
            // The appended select @@IDENTITY makes this call return the new header id. After
            // ToInt32IfNull, the caller treats any value below 1 as a failed insert.
            var Dlyndxid = db.ExecSQLReturnObj(sqlStr);
            result.erpBillId = Dlyndxid.ToInt32IfNull().ToString();
            result.erpBillNo = orderNumber;
            return result;
        }

        /// <summary>
        /// Looks up Dlyndx rows with the given number and voucher type; any returned row means the
        /// number is already taken. It adds Number and VchType to the shared db parameter list
        /// before running the query.
        /// </summary>
        private DataTable ExistsBill(IDataBase db, string source, string billType)
        {
            db.AddInParam("Number", source);
            db.AddInParam("VchType", billType);
            return db.GetDataTable("select number from Dlyndx where number=@Number and VchType=@VchType");
        }
        #endregion
    }
}
