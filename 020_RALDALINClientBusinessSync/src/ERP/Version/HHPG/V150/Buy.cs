/*
 * Writes purchase bills into an ERP database and removes them again. addBuyIndex inserts the
 * header row into DlyNdx and returns its generated vchcode. addBuyDetail and addOrderFee write
 * their indexId argument into bakdly.vchcode, so their rows hang off a header that already exists.
 * Every statement takes its values from named parameters added to the shared db object just before
 * it runs, and every row carries the inherited buyBillType as its VchType. DeleteBuyByErpBillNo
 * finds a header by bill number and type and removes it, with its lines, only while it is still a
 * draft.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.RALDALINClientResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHPG.V150
{
    /// <summary>
    /// Overrides the header, line, fee and delete steps of the inherited purchase-bill sync for
    /// this ERP schema. It keeps the same method signatures, so callers of the base type get this
    /// table layout without changes.
    /// </summary>
    public class Buy: global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V133.Buy
    {
        /// <summary>
        /// Looks up a header by bill number and numeric voucher type, returning a table of matching
        /// numbers. addBuyIndex treats any returned row as "already imported".
        /// </summary>
        public override System.Data.DataTable ExistsBill(IDataBase db,string billCode,string billType)
        {
            // Parameters go onto the shared db object, which is the same object later inserts on
            // this connection use.
            db.AddInParam("Number", billCode);
            db.AddInParam("VchType", billType.ToInt32IfNullOrEmpty());
            return db.GetDataTable($@"select number from Dlyndx where number=@Number and VchType=@VchType");
        }

        /// <summary>
        /// Creates one purchase header and reports its outcome. erpBillId is the new vchcode as
        /// text, or "-1" when a header with the same number and type already exists. erpBillNo is
        /// set only when a row is inserted.
        /// </summary>
        public override AddErpBuyBillResult addBuyIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, BuyIndexResult index, string ErpOrderNo = "")
        {

            AddErpBuyBillResult addErpGetBillResult = new AddErpBuyBillResult();
            // A non-empty ErpOrderNo is used as the bill number as given. Otherwise the number is
            // built from the buy ID and the shop ID, so the same buy in the same shop always
            // checks against the same number.
            string number = ErpOrderNo;
            if (string.IsNullOrEmpty(number))
            {
                number = OrderImportUtil.getBuyNumber(index.buyID, cfg.shopID);
            }
            // Duplicate check runs before any insert, so calling this twice for one buy leaves a
            // single header.
            DataTable dt = this.ExistsBill(db, number, buyBillType);
            if (dt != null && dt.Rows.Count > 0)
            {
                // "-1" is the duplicate signal. erpBillNo stays unset on this path.
                addErpGetBillResult.erpBillId = "-1";
                return addErpGetBillResult;
            }
            // Identifiers such as "date", "number" and "comment" are double-quoted in the SQL.
            // uniqueID is filled by NEWID() on the server rather than by a parameter.
            string indexSql = @"insert into DlyNdx (	 
	                                         ""date"",
	                                         ""number"",
	                                         VchType,
	                                         summary,
	                                         ""comment"",
	                                         btypeid,
	                                         etypeid,
	                                         ktypeid,
	                                         ktypeid2,
	                                         Atypeid,
	                                         ifcheck,
	                                         checke,
	                                         period,
	                                         accounte,
	                                         inputno,
	                                         PostNo,
	                                         draft,
	                                         redword,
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
	                                         @attach,
	                                         @BillType,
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
                                            NEWID())";

            // RETURNING makes the insert yield the new header's vchcode, which ExecSQLReturnObj
            // hands back as the method's key. Without it there would be no id for the detail rows.
            indexSql += "RETURNING vchcode;";


            // Every header is written with period 0; the detail rows also use period 0.
            int period = 0;

            // The summary joins a supplier-name label and a remark label with the buy's ownerName
            // and memo. A null memo simply leaves the remark part empty.
            string summary = "供应商信息：" + index.ownerName + "  备注：" + index.memo;

            var cargoId = erpcfg.CargoID;
            // Bill date comes from the buy's createTime, falling back to the current time when
            // that is null. It is stored as a yyyy-MM-dd string, so the time of day is dropped.
            db.AddInParam("Date", index.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd"));
            db.AddInParam("Number", number);
            db.AddInParam("VchType", buyBillType.ToInt32IfNullOrEmpty());
            db.AddInParam("summary", summary);
            db.AddInParam("Comment", "");
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            db.AddInParam("ktypeid2", "");
            // Same fixed account id that addBuyDetail writes on each goods line.
            db.AddInParam("Atypeid", "0000100001");
            db.AddInParam("ifcheck", "");
            db.AddInParam("checke", "");
            db.AddInParam("Period", period);
            db.AddInParam("inputno", erpcfg.ETypeId);
            db.AddInParam("szPostNo", "00000");
            // Headers are always created as drafts (draft = 1). DeleteBuyByErpBillNo only removes
            // bills whose draft flag is still 1.
            db.AddInParam("draft", 1);
            db.AddInParam("redword", "F");
            db.AddInParam("attach", 0);
            db.AddInParam("BillType", 0);
            // Gathering date is today's date, not the bill date taken from createTime above.
            db.AddInParam("szGatheringDate", DateTime.Now.ToString("yyyy-MM-dd"));
            // The szProjectid parameter fills the DeptID column, with the department id taken from
            // the ERP config.
            db.AddInParam("szProjectid", erpcfg.DTypeId);
            db.AddInParam("VIPCardID", 0);
            db.AddInParam("VIPDisCount", 0);
            db.AddInParam("DefDiscount", 0);
            // Header total is the buy's taxed money, or 0 when that is null.
            db.AddInParam("nTotal", index.taxedMoney.ToDecimalIfNull(0));
            db.AddInParam("nInvoceTag", 0);
            db.AddInParam("accounte", "");
            db.AddInParam("nlsRetail", 0);
            db.AddInParam("nlsfull", 0);
            db.AddInParam("nFromOrderCode", 0);
            db.AddInParam("FeeBtypeid", "");
            db.AddInParam("SaveCardID", 0);
            // The returned vchcode is converted to int and then to text. The bill number is echoed
            // back so the caller knows which number was used, including a generated one.
            var returnObj = db.ExecSQLReturnObj(indexSql);
            addErpGetBillResult.erpBillId = returnObj.ToInt32IfNull().ToString();
            addErpGetBillResult.erpBillNo = number;
            return addErpGetBillResult;
        }


        

        public override string detailSql
        {
            get
            {
                return @"INSERT INTO  bakdly 
	                                                                (vchcode,
	                                                                         atypeId,
	                                                                         btypeId,
	                                                                         etypeId,
	                                                                         ktypeId,
	                                                                         ktypeId2,
	                                                                         PtypeId,
	                                                                         Qty,
	                                                                         SideQty,
	                                                                         discount,
	                                                                         discountprice,
	                                                                         costtotal,
	                                                                         costPrice,
	                                                                         blockno,
	                                                                         goodsorderid,
	                                                                         price,
	                                                                         total,
	                                                                         Prodate,
	                                                                         TaxPrice,
	                                                                         TaxTotal,
	                                                                         ""comment"",
	                                                                         ""date"",
	                                                                         usedtype,
	                                                                         period,
	                                                                         tax_total,
	                                                                         tax,
	                                                                         discounttotal,
	                                                                         AssQty,
	                                                                         AssPrice,
	                                                                         AssDiscountPrice,
	                                                                         AssTaxPrice,
	                                                                         UnitRate,
	                                                                         costmode,
	                                                                         VchType,
	                                                                         redword,
	                                                                         unit,
	                                                                         Pstutas,
	                                                                         YearPeriod,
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
	                                                                         @goodsorderid,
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
        /// Inserts each item as a bakdly row under the header indexId. Returns "" when every line
        /// is written, including when details is empty. On the first unmapped product or failed
        /// insert it returns an error message naming that SKU. Lines inserted before that point are
        /// not deleted by this method.
        /// </summary>
        public override string addBuyDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<buyItemResult> details, DateTime BillDate)
        {
            for (int j = 0, k = details.Count; j < k; j++)
            {
                var sql = this.detailSql;
                // 验证ERP里面的对收关系PtypeId
                string PtypeId = Sync.ERP.Version.SyncFactory.GetProduct(cfg.shopID.ToString()).GetPtypeTypeIDBySkuID(db, cfg.shopID, details[j].skuId, details[j].skuOwnerID);
                // Empty, "-1" and "-2" are all treated as "no mapping". The whole call stops at
                // that line rather than skipping it.
                if (string.IsNullOrEmpty(PtypeId) || PtypeId == "-1" || PtypeId == "-2")
                {
                    return "商品：【" + details[j].skuName + "】未设置商品对应关系";
                }

                db.AddInParam("vchcode", indexId);
                db.AddInParam("atypeid", "0000100001");
                db.AddInParam("btypeid", erpcfg.BTypeId);
                db.AddInParam("etypeid", erpcfg.ETypeId);
                db.AddInParam("ktypeid", erpcfg.KTypeId);
                db.AddInParam("ktypeid2", "");
                db.AddInParam("PtypeId", PtypeId);
                // Quantity, discount and discounted price default to 0 when null, so a sparse item
                // still inserts.
                db.AddInParam("Qty", details[j].qty.ToDecimalIfNull(0));
                db.AddInParam("discount", details[j].discount.ToDecimalIfNull(0));
                db.AddInParam("DiscountPrice", details[j].discountPrice.ToDecimalIfNull(0));
                db.AddInParam("CostTotal", 0);
                db.AddInParam("CostPrice", 0);
                db.AddInParam("Blockno", "");
                db.AddInParam("goodsorderid", 0);
                db.AddInParam("Price", details[j].price.ToDecimalIfNull(0));
                db.AddInParam("total", details[j].total.ToDecimalIfNull(0));
                // Production date and batch number are always written empty; cost fields above are
                // always 0.
                db.AddInParam("Prodate", "");

                // Tax rate arrives as a percentage and is divided by 100 for the tax column. For
                // example, 13 becomes 0.13.
                var taxRate = details[j].tax.ToDecimal(0);

                var price = details[j].price.ToDecimal(0);
                var total = details[j].total.ToDecimal(0);

                // TaxPrice takes the taxed unit price, and the TaxTotal column takes the item's
                // tax amount (taxMoney).
                db.AddInParam("TaxPrice", details[j].taxedPrice.ToDecimalIfNull(0));
                db.AddInParam("TaxTotal", details[j].taxMoney.ToDecimalIfNull(0));


                // Tax_total takes the taxed line amount (taxedMoney), which is a different figure
                // from TaxTotal above.
                db.AddInParam("Tax_total", details[j].taxedMoney.ToDecimalIfNull(0));
                db.AddInParam("tax", taxRate / 100);
                db.AddInParam("Comment", "");
                db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));
                // usedtype 1 marks a goods line. addOrderFee writes usedtype 2 for the discount
                // row.
                db.AddInParam("usedtype", 1);
                db.AddInParam("period", 0);
                db.AddInParam("discounttotal", details[j].discountTotal.ToDecimalIfNull(0));
                // The assisting-unit fields repeat the base quantity and prices, which matches the
                // unit rate of 1 written below.
                db.AddInParam("dAssQty", details[j].qty.ToDecimalIfNull(0));
                db.AddInParam("dAssPrice", details[j].price.ToDecimalIfNull(0));
                db.AddInParam("dAssDiscountPrice", details[j].discountPrice.ToDecimalIfNull(0));
                db.AddInParam("dAssTaxPrice", details[j].taxedPrice.ToDecimalIfNull(0));
                db.AddInParam("dUnitRate", 1);
                db.AddInParam("vchtype", buyBillType.ToInt32IfNullOrEmpty());
                db.AddInParam("nCostMode", 0);
                db.AddInParam("unit", 0);
                // Status is 1 when the item's productType is "1" or its price is 0, else 0. For
                // example, a line with price 0 and productType "0" still gets 1.
                db.AddInParam("nPstatus", (details[j].productType == "1" || details[j].price.ToDecimal(0) == 0) ? 1 : 0);
                db.AddInParam("nYearPeriod", 1);
                db.AddInParam("SideQty", 0);
                db.AddInParam("pgholqty", 0);
                db.AddInParam("dpgholInqty", 0);
                // InPrice and InTotal take the discounted unit price and discounted line total
                // rather than the list price and total.
                db.AddInParam("InPrice", details[j].discountPrice.ToDecimalIfNull(0));
                db.AddInParam("InTotal", details[j].discountTotal.ToDecimalIfNull(0));

                // ExecSQL returning false stops the loop. Later items are not attempted, and the
                // message names the failing SKU.
                if (!db.ExecSQL(sql))
                {
                    return "导入采购单明细失败【" + details[j].skuName + "】";
                }
            }
            return "";
        }

        /// <summary>
        /// Adds one bakdly row for the buy's cut-off (discount) amount, only when it is greater
        /// than 0. Returns null both when no row is needed and on success, and returns a message
        /// string if the insert fails. This differs from addBuyDetail, whose success value is "".
        /// </summary>
        public override string addOrderFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, BuyIndexResult index)
        {
            if (index.cutOffMoney.ToDecimal(0) > 0)
            {

                db.AddInParam("vchcode", indexId);
                // Fixed account id for the discount row, distinct from the one used on goods
                // lines.
                db.AddInParam("atypeid", "000040000390000");
                db.AddInParam("btypeid", erpcfg.BTypeId);
                db.AddInParam("etypeid", erpcfg.ETypeId);
                db.AddInParam("ktypeid", erpcfg.KTypeId);
                db.AddInParam("total", index.cutOffMoney.ToDecimal(0));
                // The date comes from createTime with no explicit fallback, unlike the header,
                // which falls back to the current time.
                db.AddInParam("date", index.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd"));
                // usedtype 2 separates this row from goods lines (usedtype 1) under the same
                // vchcode.
                db.AddInParam("usedtype", 2);
                db.AddInParam("vchtype", buyBillType.ToInt32IfNullOrEmpty());
                db.AddInParam("dUnitRate", 1);
                db.AddInParam("discount", 0);
                db.AddInParam("unit", 0);
               


                // Only the columns needed for an amount-only row are written; no product, quantity
                // or price is given.
                string feeSql = @"INSERT INTO  bakdly
	                                                                (vchcode,
	                                                                         atypeId,
	                                                                         btypeId,
	                                                                         etypeId,
	                                                                         ktypeId,
	                                                                         total,
	                                                                         ""date"",
	                                                                         usedtype,
	                                                                         VchType,
                                                                             UnitRate,discount,unit
                                                                        ) 
                                                                        VALUES(@vchcode,@atypeid,@btypeid,@etypeid,@ktypeid,@total,@date,@usedtype,@vchtype,@dUnitRate,@discount,@unit)";
                if (!db.ExecSQL(feeSql))
                {
                    return "导入订单优惠金额出错!";
                }
            }

            return null;
        }

        /// <summary>
        /// No extra rows are written for this step in this schema. "" is returned so callers see
        /// success.
        /// </summary>
        public override string addFcBakdly(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId)
        {
            return "";
        }

        /// <summary>
        /// Removes a purchase bill by its ERP number. Returns true when no header with that number
        /// and type exists, or after the delete statements have run. Returns false when the header
        /// exists but is no longer a draft, leaving it untouched.
        /// </summary>
        public override bool DeleteBuyByErpBillNo(IDataBase db, string ErpBillNo)
        {
            string sql = @"select b.draft,b.vchcode
                            from  dlyndx b 
                            where b.Vchtype=@b_Vchtype and b.Number=@a_orderID";
            db.AddInParam("a_orderID", ErpBillNo);
            db.AddInParam("b_Vchtype", buyBillType.ToInt32IfNullOrEmpty());
            // info is null when no header matches, which counts as already deleted.
            var info = db.GetDataRow(sql);
            if (info == null)
            {
                return true;
            }
            // A missing draft value converts to 0, so such a header is also treated as non-draft
            // and kept.
            if (info["draft"].ToInt32IfNull(0) != 1)
            {
                return false;
            }

            // Lines are deleted before the header because the bakdly delete finds its vchcode
            // through DlyNdx. Deleting the header first would leave the lines behind. Both
            // statements repeat the draft = 1 and VchType filters.
            sql = @"delete from bakdly where vchcode in (select Vchcode from DlyNdx where Vchcode=@Vchcode and draft=1 and VchType=@billtype);
                        delete from DlyNdx where Vchcode=@Vchcode and draft=1 and VchType=@billtype";
            // The row was selected as vchcode and is read here as "Vchcode"; DataRow column lookup
            // ignores case. The id is passed as a 64-bit value.
            db.AddInParam("Vchcode", info["Vchcode"].ToInt64IfNull(0));
            db.AddInParam("billtype", buyBillType.ToInt32IfNullOrEmpty());

            db.ExecSQL(sql);
            return true;
        }
    }       
}
