/*
 * Imports an online-shop order into the ERP database as a draft order bill, with one header row in
 * DlyNdxOrder and several rows in bakdlyorder. The header is inserted first, and its identity
 * value comes back as the voucher code. The goods, freight and payment methods then pass that code
 * as indexId and write it into vchcode. Every row is written by binding named parameters on the
 * shared db object and then running one SQL text, so each method has to bind every placeholder
 * that text uses. The payment step also flags the header and runs a stored procedure that
 * completes the bill.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model.QueryParam;

using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Model.APIResult;
using System.Data.SqlClient;

using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V130;
using RALDALIN.Client.Business.Sync.ERP.Version.HH;
using RALDALIN.Client.Business.Sync.RALDALIN;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V131
{
    /// <summary>
    /// Overrides the header, detail SQL, goods, freight and payment steps of the V130 OrderM2
    /// class. Every row it writes uses voucher type "8", a currency rate of 1 and, except for the
    /// payment row, currency type "00001".
    /// </summary>
    public class OrderM2 : V130.OrderM2
    {
        /// <summary>
        /// Returns -1 when a type-8 bill with the same number already exists. Otherwise it returns
        /// the identity of the new header row, and 0 is used when the returned object cannot be
        /// converted.
        /// </summary>
        public override int addOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, string period, string ErpOrderNo = "")
        {
            string orderNo = ErpOrderNo;
            // An ERP order number passed in by the caller is used as it is; only an empty one is
            // built from the shop order ID and the shop ID.
            if (string.IsNullOrEmpty(ErpOrderNo)) orderNo = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);
            // Looks up bills of voucher type "8" that carry this number, so the same order cannot
            // be imported twice.
            DataTable dt = ExistsBill(db, orderNo, "8");
            //检测是否存在订单
            if (dt != null && dt.Rows.Count > 0) return -1;
            string inSql = @"INSERT INTO [DlyNdxOrder] 
	                                                     (	 
	                                                     [Date],
	                                                     [number],
	                                                     [VchType],
	                                                     [summary],
	                                                     [Comment],
	                                                     [btypeid],
	                                                     [etypeid],
	                                                     [ktypeid],
	                                                     [ktypeid2],
	                                                     [ifcheck],
	                                                     [checke],
	                                                     [period],
	                                                     [accounte],
	                                                     [inputno],
	                                                     [draft],
	                                                     [DefDiscount],
	                                                     [redword],
	                                                     [ToDate],
	                                                     [Total],
	                                                     [YearPeriod],
	                                                     [DeptID],
                                                         fcrate,fctotal,fctypeid
                                                    ) 
                                                    VALUES 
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
	                                                     @ifcheck,
	                                                     @checke,
	                                                     @Period,
	                                                     @accounte,	
	                                                     @inputno,
	                                                     @draft,
	                                                     @DefDiscount,
	                                                     @redword,
	                                                     @szGatheringDate,
	                                                     @nTotal,
	                                                     @nYearPeriod,
	                                                     @DeptID,
                                                         @fcrate,@fctotal,@fctypeid
                                                    );";
            // Appending the identity select to the same batch lets one ExecSQLReturnObj call both
            // insert the header and return its new key.
            inSql += "select @@IDENTITY;";
            // A missing createTime falls back to the current time, and only the date part is
            // stored, in yyyy-MM-dd form.
            db.AddInParam("Date", index.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd"));
            db.AddInParam("Number", orderNo);
            db.AddInParam("VchType", "8");
            string summary = "366ec:";
            // Replaces the literal assigned just above with a summary built from the order and
            // config, with 255 passed as the length limit.
            summary = OrderImportUtil.GetCommentStr(index, cfg, 255);
            db.AddInParam("Summary", summary);
            // The buyer memo goes into Comment, with 255 passed as the length limit.
            db.AddInParam("Comment", OrderImportUtil.SubOrderCommentLength(index.buyerMemo, 255));
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            db.AddInParam("ktypeid2", "");
            db.AddInParam("ifcheck", "");
            db.AddInParam("checke", "");
            db.AddInParam("Period", period);
            db.AddInParam("accounte", "");
            db.AddInParam("inputno", erpcfg.ETypeId);
            // The header is written as a draft, with redword "F"; addOrderPayInfo later changes
            // RedWord to 'T' for the same vchcode.
            db.AddInParam("draft", 1);
            db.AddInParam("DefDiscount", 0);
            db.AddInParam("redword", "F");
            db.AddInParam("szGatheringDate", OrderImportUtil.GetOrderDeTimeString(index));
            // The order total comes from HHOrderIndexHelper, and the same value is bound to both
            // Total and fctotal.
            var helper = new HHOrderIndexHelper(cfg, erpcfg, index);
            decimal total = helper.total;
            db.AddInParam("nTotal", total);
            db.AddInParam("nYearPeriod", 1);
            // A null DTypeId is turned into an empty string, so DeptID is always bound to a
            // string.
            string dtypeId = string.IsNullOrEmpty(erpcfg.DTypeId) ? "" : erpcfg.DTypeId;
            db.AddInParam("DeptID", dtypeId);
            db.AddInParam("fcrate", 1);
            // Because fcrate is 1, the currency total equals the local total.
            db.AddInParam("fctotal", total);
            db.AddInParam("fctypeid", "00001");
            return db.ExecSQLReturnObj(inSql).ToInt32IfNull(0);
        }
        public override string detailSql
        {
            get
            {
                return @"INSERT INTO  [bakdlyorder] 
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
	                                                                         [price],
	                                                                         [total],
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
	                                                                         DeptID,
                                                                            jhdate,
                                                                            Blockno,goodsorderID,ProDate,UsefulEndDate,GoodsBatchID,UBarCode,fcrate,fctotal,fctypeid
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
	                                                                         @price,
	                                                                         @total,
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
	                                                                         @DeptID,
                                                                            @jhdate,
                                                                            @Blockno,@goodsorderID,@ProDate,@UsefulEndDate,@GoodsBatchID,@UBarCode,
                                                                             @fcrate,@fctotal,@fctypeid
                                                                        );";
            }
        }
        /// <summary>
        /// Inserts one bakdlyorder row per order item under header indexId. It returns an empty
        /// string when every item is written. It stops at the first item that has no product
        /// mapping, or whose insert returns false, and returns a message naming that item; inserts
        /// already run for earlier items are not undone here.
        /// </summary>
        public override string addOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, string period, List<OrderDetailResult> details, DateTime BillDate, int lastTimeColRowNum = 0)
        {
            RaldalinDal qctdal = new RaldalinDal();
            string dSql = this.detailSql;
            // The store mappings are loaded once for all items, so each item can pick its store by
            // StorageId inside the loop.
            List<RaldalinStorageRelations> kTypeList = OrderImportUtil.GetKTypeList(db, cfg, details);
            string dtypeId = string.IsNullOrEmpty(erpcfg.DTypeId) ? "" : erpcfg.DTypeId;
            // The product rows for all item SKUs are fetched in one call, and each item then
            // filters that table by EcShopSkuID.
            var prd = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details);
            var stockSync = SyncFactory.GetStock(cfg.shopID.ToString());
            for (int i = 0, j = details.Count; i < j; i++)
            {
                // Filters the product table down to the row or rows for this item's SKU, and the
                // first matching row supplies ptypeid.
                DataTable dt = prd.ptype.FilterDataTable("EcShopSkuID='" + details[i].skuId + "'");
                string ptypeId = (dt == null || dt.Rows.Count == 0) ? "" : dt.Rows[0]["ptypeid"].ToString();
                // An empty ptypeid, or one of "-1" or "-2", is treated as unmapped, and the import
                // stops at that item.
                if (string.IsNullOrEmpty(ptypeId) || ptypeId == "-1" || ptypeId == "-2")
                {
                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";
                }
                // HHOrderTaxHelper works out the price, discount, tax and auxiliary-unit values
                // for this item from its product ID, the detail and the unit table. All later
                // amount parameters are read from it.
                var helper = new HHOrderTaxHelper(ptypeId, details[i], 0, cfg, prd.ptypeUnits);
                // The store is chosen per item from its StorageId, so items in one order can be
                // written against different stores.
                string kTypeId = OrderImportUtil.GetKType(cfg, erpcfg, kTypeList, details[i].StorageId);
                var goBatParam = new QueryGoodsBatchParam();
                goBatParam.cfg = cfg;
                goBatParam.ptypeId = ptypeId;
                goBatParam.ktypeId = kTypeId;
                // Batch data is looked up per product and store, and fills the batch columns:
                // order ID, block number, production date, expiry date and batch ID.
                var goodsBa = stockSync.GetGoodsBatchInfo(db, goBatParam);
                // An empty GoodsOrderID is stored as "0".
                db.AddInParam("goodsorderID", string.IsNullOrEmpty(goodsBa.GoodsOrderID) ? "0" : goodsBa.GoodsOrderID);
                db.AddInParam("Blockno", goodsBa.JobNumber);
                db.AddInParam("ProDate", goodsBa.OutFactoryDate);
                db.AddInParam("UsefulEndDate", goodsBa.UsefulEndDate);
                db.AddInParam("GoodsBatchID", goodsBa.GoodsBatchID);
                db.AddInParam("vchcode", indexId);
                db.AddInParam("atypeid", "0000100001");
                db.AddInParam("btypeid", erpcfg.BTypeId);
                db.AddInParam("etypeid", erpcfg.ETypeId);
                db.AddInParam("ktypeid", kTypeId);
                db.AddInParam("ktypeid2", "");
                db.AddInParam("PtypeId", ptypeId);
                // The check above guarantees that dt has at least one row here. The product's
                // barCode is used when the helper gives no barcode.
                helper.UBarCode = helper.UBarCode.ToStringIfNull(dt.Rows[0]["barCode"].ToString());
                db.AddInParam("UBarCode", helper.UBarCode);
                db.AddInParam("Qty", details[i].qty);
                db.AddInParam("discount", 1);
                db.AddInParam("DiscountPrice", helper.disPrice);
                db.AddInParam("CostTotal", 0);
                db.AddInParam("CostPrice", 0);
                db.AddInParam("Price", helper.Price);
                db.AddInParam("total", helper.Money);
                db.AddInParam("DeptID", dtypeId);
                db.AddInParam("tax", helper.tax);
                db.AddInParam("TaxPrice", helper.TaxedPrice);
                db.AddInParam("TaxTotal", helper.TaxMoney);
                db.AddInParam("Tax_total", helper.TaxedMoney);
                // The buyer memo is used when it is present; otherwise the helper's comment is
                // used. A discount description is then appended after " 活动：", so a memo "A" with
                // discount "B" becomes "A 活动：B".
                string liscomment = string.IsNullOrWhiteSpace(details[i].buyerMemo) ? helper.comment : details[i].buyerMemo;
                if (!string.IsNullOrWhiteSpace(details[i].discountDesc))
                {
                    liscomment = liscomment + " 活动：" + details[i].discountDesc;
                }
                db.AddInParam("Comment", liscomment);
                // Both date and jhdate take the bill date passed in, not the order's creation
                // time.
                db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));
                db.AddInParam("jhdate", BillDate.ToString("yyyy-MM-dd"));
                // Goods rows use usedtype 1; the payment row written by addOrderPayInfo uses 2.
                db.AddInParam("usedtype", 1);
                db.AddInParam("period", period);
                db.AddInParam("discounttotal", helper.disMoney);
                db.AddInParam("dAssQty", helper.MQty);
                db.AddInParam("dAssPrice", helper.MPrice);
                db.AddInParam("dAssDiscountPrice", helper.MdisPrice);
                db.AddInParam("dAssTaxPrice", helper.MTaxedPrice);
                db.AddInParam("dUnitRate", helper.unitRate);
                db.AddInParam("vchtype", "8");
                db.AddInParam("nCostMode", 0);
                db.AddInParam("unit", helper.unitId);
                // A row is flagged with 1 when productType is "1" or the price converts to zero.
                // For example, a price of "0.00" gives 1, and so does a price that cannot be
                // parsed, because 0 is the fallback.
                db.AddInParam("nPstatus", (details[i].productType == "1" || details[i].price.ToDecimal(0) == 0) ? 1 : 0);
                db.AddInParam("nYearPeriod", 1);
                db.AddInParam("SideQty", 0);
                db.AddInParam("pgholqty", 0);
                db.AddInParam("dpgholInqty", 0);
                db.AddInParam("fcrate", 1);
                // With fcrate 1, the currency total is the same as the local total from
                // helper.Money.
                db.AddInParam("fctotal", helper.Money);
                db.AddInParam("fctypeid", "00001");
                // A false result from ExecSQL ends the loop and returns a message naming the SKU.
                if (!db.ExecSQL(dSql))
                {
                    return "导入订单明细失败【" + details[i].skuName + "】";
                }
            }
            return "";
        }
        /// <summary>
        /// Adds the shipping fee as one extra bakdlyorder row, written against the configured
        /// freight product. It returns an empty string both when it writes the row and when it
        /// skips it.
        /// </summary>
        public override string addOrderDetailDlyFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, string period, OrderIndexResult index, DateTime BillDate)
        {
            // A missing delivery fee counts as 0, and the freight row is then skipped.
            decimal dlyFee = index.dlyFee.ToDecimalIfNull(0);
            // The row is written only when extCfg exists, dlyFeePrec is set and the fee is above
            // zero. For example, a fee of 8 with dlyFeePrec set goes on; a fee of 0 returns at
            // once.
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec) || dlyFee <= 0) return "";
            var goBatParam = new QueryGoodsBatchParam();
            goBatParam.cfg = cfg;
            // Batch data for the freight row uses the configured freight product and the header's
            // default store, not a store picked per item.
            goBatParam.ptypeId = erpcfg.DlyFeePTypeId;
            goBatParam.ktypeId = erpcfg.KTypeId;
            var goodsBa = SyncFactory.GetStock(cfg.shopID.ToString()).GetGoodsBatchInfo(db, goBatParam);
            db.AddInParam("goodsorderID", string.IsNullOrEmpty(goodsBa.GoodsOrderID) ? "0" : goodsBa.GoodsOrderID);
            db.AddInParam("Blockno", goodsBa.JobNumber);
            db.AddInParam("ProDate", goodsBa.OutFactoryDate);
            db.AddInParam("UsefulEndDate", goodsBa.UsefulEndDate);
            db.AddInParam("GoodsBatchID", goodsBa.GoodsBatchID);
            string dtypeId = string.IsNullOrEmpty(erpcfg.DTypeId) ? "" : erpcfg.DTypeId;
            db.AddInParam("vchcode", indexId);
            db.AddInParam("atypeid", "0000100001");
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            db.AddInParam("ktypeid2", "");
            db.AddInParam("PtypeId", erpcfg.DlyFeePTypeId);
            string UBarCode = "";
            db.AddInParam("UBarCode", UBarCode);
            // The fee is written as one unit, so every price and total column carries the fee
            // itself. For a fee of 8, Price, DiscountPrice, total, TaxPrice, TaxTotal,
            // discounttotal and fctotal are all 8.
            db.AddInParam("Qty", 1);
            db.AddInParam("discount", 1);
            db.AddInParam("DiscountPrice", dlyFee);
            db.AddInParam("CostTotal", 0);
            db.AddInParam("CostPrice", 0);
            db.AddInParam("Price", dlyFee);
            db.AddInParam("total", dlyFee);
            db.AddInParam("DeptID", dtypeId);
            decimal TaxPrice = default(decimal);
            decimal TaxTotal = default(decimal);
            string tax = "0";
            string comment = "";
            TaxPrice = dlyFee;
            TaxTotal = dlyFee;
            db.AddInParam("TaxPrice", TaxPrice);
            db.AddInParam("TaxTotal", TaxTotal);
            db.AddInParam("Tax_total", TaxTotal);
            // The tax rate string is divided by 100 and formatted to two places, so "0" is bound
            // as "0.00".
            db.AddInParam("tax", (decimal.Parse(tax) / 100).ToString("0.00"));
            db.AddInParam("Comment", comment);

            db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));
            db.AddInParam("jhdate", BillDate.ToString("yyyy-MM-dd"));
            db.AddInParam("usedtype", 1);
            db.AddInParam("period", period);
            db.AddInParam("discounttotal", dlyFee);
            db.AddInParam("dAssQty", 1);
            db.AddInParam("dAssPrice", dlyFee);
            db.AddInParam("dAssDiscountPrice", dlyFee);
            db.AddInParam("dAssTaxPrice", TaxPrice);
            db.AddInParam("dUnitRate", 1);
            db.AddInParam("vchtype", "8");
            db.AddInParam("nCostMode", 0);
            // Unit 0 and a unit rate of 1 are used because the freight row has no product unit
            // table to read from.
            db.AddInParam("unit", 0);
            db.AddInParam("nPstatus", dlyFee == 0 ? 1 : 0);
            db.AddInParam("nYearPeriod", 1);
            db.AddInParam("SideQty", 0);
            db.AddInParam("pgholqty", 0);
            db.AddInParam("dpgholInqty", 0);
            db.AddInParam("fcrate", 1);
            db.AddInParam("fctotal", dlyFee);
            db.AddInParam("fctypeid", "00001");
            // Uses the same detailSql as the goods rows, so this method binds every placeholder
            // that text needs, including the batch columns.
            if (!db.ExecSQL(this.detailSql))
            {
                return "导入订单明细运费失败";
            }
            return "";
        }
        /// <summary>
        /// Writes the received payment as a bakdlyorder row under header indexId, flags the header,
        /// and then runs Z_createOrderDly. It returns null when the payment check says to skip, a
        /// message when the insert or the procedure fails, and otherwise RetMsg or an empty string.
        /// </summary>
        public override string addOrderPayInfo(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult order)
        {
            // Returns null rather than an empty string when ABillImportUtil decides that this
            // order's payment should not be imported.
            if (!ABillImportUtil.ValidateIsDownPayByBiz(cfg, order)) return null;
            // This call comes before erpcfg.AtypeId is read on the lines below, so any change it
            // makes to erpcfg from order.payName shows up in the payment row.
            HHABillHelper.InitAtypeIdByEcName(db, cfg, erpcfg, order.payName);
            string dtypeId = string.IsNullOrEmpty(erpcfg.DTypeId) ? "" : erpcfg.DTypeId;
            db.AddInParam("vchcode", indexId);
            db.AddInParam("atypeid", erpcfg.AtypeId);
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            db.AddInParam("ktypeid2", "");
            db.AddInParam("PtypeId", "");
            db.AddInParam("Qty", 0);
            db.AddInParam("discount", 0);
            db.AddInParam("DiscountPrice", 0);
            db.AddInParam("CostTotal", 0);
            db.AddInParam("CostPrice", 0);
            db.AddInParam("Blockno", "");
            db.AddInParam("goodsno", 0);
            db.AddInParam("Price", 0);
            // The payment row has no product or quantity; only total and fctotal carry the order's
            // finalFee.
            db.AddInParam("total", order.finalFee);
            db.AddInParam("Prodate", "");
            db.AddInParam("DeptID", dtypeId);
            db.AddInParam("TaxPrice", 0);
            db.AddInParam("TaxTotal", 0);
            db.AddInParam("Tax_total", 0);
            db.AddInParam("tax", 0);
            db.AddInParam("Comment", "");
            // A missing createTime turns into default(DateTime), so the row date becomes
            // "0001-01-01".
            db.AddInParam("date", order.createTime.ToDateTimeIfNull(default(DateTime)).ToString("yyyy-MM-dd"));
            db.AddInParam("jhdate", "");
            // usedtype 2 marks this row apart from the goods and freight rows, which use 1. period
            // and nYearPeriod are 0 here, not the values the goods rows use.
            db.AddInParam("usedtype", 2);
            db.AddInParam("period", 0);
            db.AddInParam("discounttotal", 0);
            db.AddInParam("dAssQty", 0);
            db.AddInParam("dAssPrice", 0);
            db.AddInParam("dAssDiscountPrice", 0);
            db.AddInParam("dAssTaxPrice", 0);
            db.AddInParam("dUnitRate", 1);
            db.AddInParam("vchtype", "8");
            db.AddInParam("nCostMode", 0);
            db.AddInParam("unit", 0);
            db.AddInParam("nPstatus", 0);
            db.AddInParam("nYearPeriod", 0);
            db.AddInParam("SideQty", 0);
            db.AddInParam("pgholqty", 0);
            db.AddInParam("dpgholInqty", 0);
            db.AddInParam("fcrate", 1);
            db.AddInParam("fctotal", order.finalFee);
            db.AddInParam("fctypeid", "");
            db.AddInParam("goodsorderID", 0);
            db.AddInParam("UsefulEndDate", "");
            db.AddInParam("GoodsBatchID", "");
            db.AddInParam("UBarCode", "");
            if (!db.ExecSQL(this.detailSql))
            {
                return "导入订单收款金额出错";
            }
            // Once the payment row is in, the header's RedWord is changed to 'T'. addOrderIndex
            // inserted it as "F". The result of this statement is not checked.
            db.ExecSQL(" UPDATE dlyndxorder SET RedWord = 'T' WHERE vchcode =" + indexId);

            // The product is looked up only for the last order item, and its first matching
            // ptypeid, or an empty string, is passed to the procedure as SzPtypeid.
            var prd = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, new List<OrderDetailResult>() { order.orderItems.LastOrDefault() });
            string ptypeId = (prd.ptype == null || prd.ptype.Rows.Count == 0) ? "" : prd.ptype.Rows[0]["ptypeid"].ToString();
            var lastDetail = order.orderItems.LastOrDefault();
            db.AddInParam("oldVchcode", 0);
            // The procedure gets the header identity as newvchcode, with 0 as oldVchcode.
            db.AddInParam("newvchcode", indexId);
            db.AddInParam("nhightauditstatus", 0);

            // Only the customer, staff and product IDs are given values; the other in/out
            // parameters start empty.
            db.AddInOutParam("szBTypeID", DbType.String, 100, erpcfg.BTypeId);
            db.AddInOutParam("szKTypeID", DbType.String, 100, "");
            db.AddInOutParam("szETypeID", DbType.String, 100, erpcfg.ETypeId);
            db.AddInOutParam("SzPtypeid", DbType.String, 100, ptypeId);
            db.AddInOutParam("szATypeID", DbType.String, 100, "");
            db.AddInOutParam("SzKWtypeid", DbType.String, 100, "");
            db.AddInOutParam("SzSLtypeid", DbType.String, 100, "");
            db.AddInOutParam("RetMsg", DbType.String, 100, "");
            // Finishes the draft from the header identity in newvchcode. The in/out parameters are
            // sized to 100 characters; the return parameter keeps them after the call, so a
            // message the procedure leaves in RetMsg is returned as the failure.
            db.AddReturnParam();
            bool done = db.ExecProc("Z_createOrderDly");
            // RetMsg is read before ClearParam, because clearing the parameters first would lose
            // the output value.
            string retMsg = db.GetOutParamValue<string>("RetMsg");
            db.ClearParam();
            // A failed procedure call returns the same message as a failed payment insert.
            if (!done)
                return "导入订单收款金额出错";
            // A null RetMsg becomes an empty string. A non-empty RetMsg is returned as it is, even
            // when the call itself succeeded.
            return retMsg ?? "";
        }
    }
}
