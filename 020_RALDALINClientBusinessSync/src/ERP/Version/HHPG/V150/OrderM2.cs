/*
 * Imports e-commerce orders into the ERP's order tables and reads them back for later sync and
 * callback steps. addOrderIndex writes one header row into DlyNdxOrder and returns the generated
 * vchcode. addOrderDetail, addOrderDetailDlyFee and addOrderPayInfo then insert rows into
 * bakdlyorder through the shared detailSql, each keyed by that vchcode. Most methods stage values
 * in the db object's parameter collection before executing, so every name the SQL uses must be
 * added first. delErpOrder removes an open ERP header and flags the local order cancelled. The
 * query methods pick orders still awaiting sync and build the ERP and e-commerce item tables used
 * for callbacks.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Business.Sync.ERP;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version.HH;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;


namespace RALDALIN.Client.Business.Sync.ERP.Version.HHPG.V150
{
    /// <summary>
    /// Overrides the inherited database steps so that headers, lines and lookups all use
    /// DlyNdxOrder and bakdlyorder with the VchType below. Inserts get their key back through a
    /// RETURNING clause, which is PostgreSQL syntax.
    /// </summary>
    public class OrderM2 : global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V133.OrderM2
    {
        /// <summary>
        /// 电商零售单
        /// </summary>
        public const int DlyNdxOrder = 8;



        /// <summary>
        /// Returns true when there is nothing left to cancel, and also after a successful delete.
        /// It returns false only when the delete procedure reports a negative code.
        /// </summary>
        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            // shopID and the VchType constant are formatted into the text, while orderID goes in
            // as a parameter. The conditions on b in the WHERE clause discard rows with no
            // matching header, so the left join behaves like an inner join.
            string sql = string.Format(@"select a.orderID,a.erpOrderNo,issync,b.vchcode
                            from RaldalinNewOrder a
                            left join DlyNdxOrder b on a.erpOrderNo = b.Number
                            where  a.isCancel = 0  and b.UserOver=0 and b.OrderOver=0 and b.Vchtype={0} and a.shopId={1} and a.orderID=@a_orderID",DlyNdxOrder, cfg.shopID);
            db.AddInParam("a_orderID", order.orderID);
            var erpOrder = db.GetDataRow(sql);

            // No row means one of these: the order is already cancelled locally, it has no ERP
            // header, or its header has UserOver or OrderOver set. Each case is reported as done.
            if (erpOrder == null)
            {
                return true;
            }

            // The procedure reports its result through this output parameter (size 22). It is read
            // back after ExecProc.
            db.AddOutParam("po_returnvalue", DbType.Int32, 22);
            // A null vchcode becomes 0 before it is passed to the procedure.
            db.AddInParam("p_vchcode", erpOrder["vchcode"].ToInt32IfNull(0));
            db.AddInParam("p_vchtype", DlyNdxOrder);
            db.ExecProc("p_hh_deletedlyorderform");

            var resultcode = db.GetOutParamValue<int>("po_returnvalue");
            // Clears the procedure's parameters so that the update below starts with only
            // a_orderID in the collection.
            db.ClearParam();

            // Zero or any positive code counts as success. Only then is the local order marked
            // isCancel = 1 for this shop.
            if (resultcode >= 0)
            {
                sql = string.Format(@"update RaldalinNewOrder set isCancel = 1 where shopID = {0} and orderID = @a_orderID;", cfg.shopID);
                db.AddInParam("a_orderID", order.orderID);
                db.ExecSQL(sql);
            }
            
            // A failed procedure returns false, so the caller keeps the order for a later pass.
            return resultcode >= 0;
        }


        /// <summary>
        /// Returns the matching number rows; an empty table means the bill does not exist. A null,
        /// empty or non-numeric billType becomes 0, and 0 matches no VchType used in this class.
        /// </summary>
        public override DataTable ExistsBill(IDataBase db, string billCode, string billType)
        {
            db.AddInParam("billcode", billCode);
            db.AddInParam("BillType", billType.ToInt32IfNullOrEmpty(0));
            return db.GetDataTable("select number from DlyNdxOrder where number=@billcode and VchType=@BillType");
        }

        /// <summary>
        /// Reads the first 'period' entry from sysdata and returns it as a string. It returns "0"
        /// when the table yields no row, and callers convert the result with ToInt32IfNullOrEmpty.
        /// </summary>
        public override string GetPeriod(IDataBase db)
        {
            string sqlSelectOption = @"select SubValue from sysdata where SubName='period' limit 1";
            var dt = db.GetDataTable(sqlSelectOption);
            if (dt == null || dt.Rows.Count == 0) return "0";
            return dt.Rows[0]["SubValue"].ToString();
        }

        /// <summary>
        /// 导入订单主信息
        /// </summary>
        public override int addOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, string period, string ErpOrderNo = "")
        {
            // A supplied ErpOrderNo is used as it stands. Otherwise the number is derived from the
            // order ID and shop ID, so re-running an import produces the same number.
            string erpNumber = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                erpNumber = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);
            }

            // Duplicate guard: if a header with this number and VchType already exists, the method
            // returns -1 and inserts nothing. Callers can therefore tell -1 (already imported)
            // apart from 0 (insert returned no key) and a positive vchcode.
            DataTable dtIndex = ExistsBill(db, erpNumber, DlyNdxOrder.ToString());

            if (dtIndex != null && dtIndex.Rows.Count > 0)
            {
                return -1;
            }

            // The "date" and "comment" columns are quoted in the SQL. ToDate is filled from the
            // szGatheringDate parameter, and Total and fctotal both take the helper's total.
            string sqlInsertIndex = @"INSERT INTO DlyNdxOrder 
	                                                     (	 
	                                                     ""date"",
	                                                     number,
	                                                     VchType,
	                                                     summary,
	                                                     ""comment"",
	                                                     btypeid,
	                                                     etypeid,
	                                                     ktypeid,
	                                                     ktypeid2,
	                                                     ifcheck,
	                                                     checke,
	                                                     period,
	                                                     accounte,
	                                                     inputno,
	                                                     draft,
	                                                     DefDiscount,
	                                                     redword,
	                                                     ToDate,
	                                                     Total,
	                                                     YearPeriod,
	                                                     DeptID,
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
                                                    )";
            // The RETURNING clause makes the INSERT yield the new row's vchcode. ExecSQLReturnObj
            // then hands that value back, and it becomes the key for every detail row.
            sqlInsertIndex = sqlInsertIndex + "RETURNING vchcode;";
            // A missing createTime falls back to the current time. Only the yyyy-MM-dd part is
            // stored.
            db.AddInParam("Date", index.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd"));
            db.AddInParam("Number", erpNumber);
            db.AddInParam("VchType", DlyNdxOrder);
           
            // The summary is built by GetCommentStr and capped at 255. The buyer memo is cut to
            // 255 separately for the comment column.
            var comment = OrderImportUtil.GetCommentStr(index, cfg, 255);
            db.AddInParam("Summary", comment);
            db.AddInParam("Comment", OrderImportUtil.SubOrderCommentLength(index.buyerMemo, 255));
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            // ktypeid2, ifcheck, checke and accounte are passed as empty strings rather than left
            // unset. The SQL names them, so they must exist in the parameter collection.
            db.AddInParam("ktypeid2", "");
            db.AddInParam("ifcheck", "");
            db.AddInParam("checke", "");
            db.AddInParam("Period", period.ToInt32IfNullOrEmpty(0));
            db.AddInParam("accounte", "");
            // inputno takes the same ETypeId value as etypeid.
            db.AddInParam("inputno", erpcfg.ETypeId);
            db.AddInParam("draft", 1);
            db.AddInParam("DefDiscount", 0);
            db.AddInParam("redword", "F");
            //数据库存储格式为yyyy-mm-dd
            db.AddInParam("szGatheringDate", OrderImportUtil.GetOrderDeTimeString(index));
            // The helper derives the order total from the shop config, the ERP config and the
            // order. The same value fills Total and, with fcrate 1, fctotal, so the two columns
            // are always equal.
            var indexHelper = new HHOrderIndexHelper(cfg, erpcfg, index);
            var total = indexHelper.total;
            db.AddInParam("nTotal", total);
            
            db.AddInParam("nYearPeriod", 1);

            // A null DTypeId becomes "", so DeptID is never null. The same rule is repeated in
            // each detail method.
            string deptId = string.IsNullOrEmpty(erpcfg.DTypeId) ? "" : erpcfg.DTypeId;
            db.AddInParam("DeptID", deptId);

            db.AddInParam("fcrate", 1);
            db.AddInParam("fctotal", total);
            // The same fctypeid literal is written on the goods and freight lines; the payment
            // line uses "".
            db.AddInParam("fctypeid", "00001");

            object obj = db.ExecSQLReturnObj(sqlInsertIndex);
            // A null or non-numeric result becomes 0, which callers must treat as a failed insert.
            return obj.ToInt32IfNull(0);
        }


        public override string detailSql
        {
            get
            {
                return @"INSERT INTO  bakdlyorder 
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
	                                                                         price,
	                                                                         total,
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
	                                                                         vchtype,
	                                                                         redword,
	                                                                         unit,
	                                                                         Pstutas,
	                                                                         YearPeriod,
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
        /// 导入订单明细
        /// </summary>
        public override string addOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, string period, List<OrderDetailResult> details, DateTime BillDate, int lastTimeColRowNum = 0)
        {
            // Processes the lines in order and inserts one bakdlyorder row per line. It returns ""
            // when every line succeeds. At the first unmapped SKU or failed insert it returns a
            // message naming that line; lines before it have already been executed.
            string sqlInsertDetail = detailSql;

            // Warehouse mappings for all lines are fetched once here and resolved per line further
            // down.
            List<RaldalinStorageRelations> storages = OrderImportUtil.GetKTypeList(db, cfg, details);

            string deptId = string.IsNullOrEmpty(erpcfg.DTypeId) ? "" : erpcfg.DTypeId;

            // All lines' SKUs are looked up in one query. The loop then filters that single table
            // in memory instead of querying once per line.
            PtypeQuery query = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details);
            IStock stock = SyncFactory.GetStock(cfg.shopID.ToString());

	            for (int i = 0, count = details.Count; i < count; i++)
	            {
	                //商品映射处理
	                System.Data.DataTable ptype = query.ptype.FilterDataTable("EcShopSkuID='" + details[i].skuId + "'");
	                // The first row matching the line's skuId supplies the ptypeid. When there is
	                // no match, the id is "".
	                string id = (ptype == null || ptype.Rows.Count == 0) ? "" : ptype.Rows[0]["ptypeid"].ToString();
	
	                // An empty id, "-1" or "-2" are all treated as an unmapped product. The whole
	                // import stops with a message naming the SKU.
	                if (string.IsNullOrEmpty(id) || id == "-1" || id == "-2")
	                {
	                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";
	                }
	
	                // The helper computes every price, tax, unit and comment value for this line
	                // from the product ID and the product's units. The inserts below read those
	                // values from it.
	                HHOrderTaxHelper taxHelper = new HHOrderTaxHelper(id, details[i], 0, cfg, query.ptypeUnits);  
	
	                //仓库映射处理
	                string ktypeid = OrderImportUtil.GetKType(cfg, erpcfg, storages, details[i].StorageId);
	
	                // Batch data is looked up per product and warehouse pair. Its fields fill the
	                // goodsorderID, Blockno, ProDate, UsefulEndDate and GoodsBatchID columns.
	                var p = new QueryGoodsBatchParam();
	                p.cfg = cfg;
	                p.ptypeId = id;
	                p.ktypeId = ktypeid;
	                GoodsBatchQuery batch = stock.GetGoodsBatchInfo(db, p);
	
	                //零售，赋予销售主表的ID
	                db.AddInParam("goodsorderID", batch.GoodsOrderID.ToInt32IfNullOrEmpty(0));
	                db.AddInParam("Blockno", batch.JobNumber);
	                db.AddInParam("ProDate",batch.OutFactoryDate);
	                db.AddInParam("UsefulEndDate", batch.UsefulEndDate);
	                db.AddInParam("GoodsBatchID", batch.GoodsBatchID);
	
	                db.AddInParam("vchcode", indexId);
	                db.AddInParam("atypeid", "0000100001");
	                db.AddInParam("btypeid", erpcfg.BTypeId);
	                db.AddInParam("etypeid", erpcfg.ETypeId);
	                db.AddInParam("ktypeid", ktypeid);
	                db.AddInParam("ktypeid2", "");
	                db.AddInParam("PtypeId", id);
	                // ptype.Rows[0] exists here, because an empty result would have left id empty
	                // and returned above. The helper's barcode is kept unless it is null, in which
	                // case the product's barCode is used.
	                taxHelper.UBarCode = taxHelper.UBarCode.ToStringIfNull(ptype.Rows[0]["barCode"].ToString());
	                db.AddInParam("UBarCode", taxHelper.UBarCode);
	                // A null quantity becomes 0.
	                db.AddInParam("Qty", details[i].qty.ToDecimalIfNull(0));//数量
	                db.AddInParam("discount", 1);
	                // discount is fixed at 1, so any discount reaches the row only through the
	                // helper's discounted price and discount amount.
	                db.AddInParam("DiscountPrice", taxHelper.disPrice);//折后单价

	                db.AddInParam("CostTotal", 0);
	                db.AddInParam("CostPrice", 0);
	                // Price is the undiscounted unit price, and total is the helper's Money. The
	                // same Money value is written again as fctotal below.
	                decimal price = taxHelper.Price;
	                db.AddInParam("Price", price);//原价(不记折扣)
	                db.AddInParam("total", taxHelper.Money);//原价所有记折扣数量(优惠金额)
                    db.AddInParam("DeptID", deptId);
	
	                // The tax rate and the taxed price and amounts all come from the helper.
	                // TaxTotal and Tax_total receive two different helper values: TaxMoney and
	                // TaxedMoney.
	                db.AddInParam("tax", taxHelper.tax);
	                decimal taxPrice = taxHelper.TaxedPrice;
	                decimal taxTotal = taxHelper.TaxMoney;
	                db.AddInParam("TaxPrice", taxPrice);
	                db.AddInParam("TaxTotal", taxTotal);
	                db.AddInParam("Tax_total", taxHelper.TaxedMoney);
	
	                // The line's own buyer memo takes precedence; otherwise the helper's comment
	                // is used. A promotion description is appended after " 活动：". For example,
	                // comment "A" and discountDesc "B" give "A 活动：B".
	                string comment = string.IsNullOrWhiteSpace(details[i].buyerMemo) ? taxHelper.comment : details[i].buyerMemo;
	                if (!string.IsNullOrWhiteSpace(details[i].discountDesc))
	                {
	                    comment = comment + " 活动：" + details[i].discountDesc;
	                }
	                db.AddInParam("Comment", comment);
	                // The line date and jhdate both take the bill date passed in by the caller,
	                // not the order's own time.
	                db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));
	                db.AddInParam("jhdate", BillDate.ToString("yyyy-MM-dd"));
	                db.AddInParam("usedtype", 1);
	                // A period that is null, empty or not a number becomes 0.
	                db.AddInParam("period", period.ToInt32IfNullOrEmpty(0));
	                db.AddInParam("discounttotal", taxHelper.disMoney);
	                // The auxiliary-unit quantity, prices and unit rate come from the helper's
	                // unit conversion for this product.
	                decimal dAssQty = taxHelper.MQty;
	                decimal dAssPrice = taxHelper.MPrice;
	                decimal dAssDiscountPrice = taxHelper.MdisPrice;
	                decimal dAssTaxPrice = taxHelper.MTaxedPrice;
	                decimal dUnitRate = taxHelper.unitRate;
	                db.AddInParam("dAssQty", dAssQty);
	                db.AddInParam("dAssPrice", dAssPrice);
	                db.AddInParam("dAssDiscountPrice", dAssDiscountPrice);
	                db.AddInParam("dAssTaxPrice", dAssTaxPrice);
	                db.AddInParam("dUnitRate", dUnitRate);
	                db.AddInParam("vchtype", DlyNdxOrder);
	                db.AddInParam("nCostMode", 0);
	                // The helper's unit ID is converted to an int, and an empty value becomes 0.
	                int unitid = taxHelper.unitId.ToInt32IfNullOrEmpty(0);
	                db.AddInParam("unit", unitid);
	                // nPstatus is 1 when productType is "1" or the line price is zero or
	                // unparseable. The callback queries read Pstutas=1 back as IsGift.
	                db.AddInParam("nPstatus", (details[i].productType == "1" || details[i].price.ToDecimal(0) == 0) ? 1 : 0);
	                db.AddInParam("nYearPeriod", 1);
	                db.AddInParam("SideQty", 0);
                    db.AddInParam("pgholqty", 0);
                    db.AddInParam("dpgholInqty", 0);

	                db.AddInParam("fcrate", 1);
	                db.AddInParam("fctotal", taxHelper.Money);
	                db.AddInParam("fctypeid", "00001");
	                // ExecSQL returning false stops the loop with a message naming this line.
	                if (!db.ExecSQL(sqlInsertDetail))
	                {
	                    return "导入订单明细失败【"+ details[i].skuName +"】";
	                }
	            }
	            // An empty string signals that all lines were inserted.
	            return "";
        }

        /// <summary>
        /// 导入订单运费
        /// </summary>
        public override string addOrderDetailDlyFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, string period, OrderIndexResult index, DateTime BillDate)
        {
            // A freight line is added only when the shop has extCfg.dlyFeePrec set and the order's
            // dlyFee is above 0. Otherwise the method returns "" and inserts nothing.
            decimal dlyFee = index.dlyFee.ToDecimalIfNull(0);
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec) || dlyFee <= 0)
            {
                return "";
            }

            // The freight product is looked up in the default warehouse, KTypeId, for batch data,
            // just as a goods line would be.
            var p = new QueryGoodsBatchParam();
            p.cfg = cfg;
            p.ptypeId = erpcfg.DlyFeePTypeId;
            p.ktypeId = erpcfg.KTypeId;
            IStock stock = SyncFactory.GetStock(cfg.shopID.ToString());
            GoodsBatchQuery batch = stock.GetGoodsBatchInfo(db, p);

            //零售，赋予销售主表的ID
            db.AddInParam("goodsorderID", batch.GoodsOrderID.ToInt32IfNullOrEmpty(0));
            db.AddInParam("Blockno", batch.JobNumber);
            db.AddInParam("ProDate", batch.OutFactoryDate);
            db.AddInParam("UsefulEndDate", batch.UsefulEndDate);
            db.AddInParam("GoodsBatchID", batch.GoodsBatchID);

            string deptId = string.IsNullOrEmpty(erpcfg.DTypeId) ? "" : erpcfg.DTypeId;

            db.AddInParam("vchcode", indexId);
            db.AddInParam("atypeid", "0000100001");
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            db.AddInParam("ktypeid2", "");
            db.AddInParam("PtypeId", erpcfg.DlyFeePTypeId);
            string ubarCode = "";
            db.AddInParam("UBarCode", ubarCode);
            // Quantity is 1, so every price and amount column below equals the fee. For example, a
            // fee of 12.5 gives Price, DiscountPrice, total, TaxPrice, TaxTotal and Tax_total all
            // 12.5.
            db.AddInParam("Qty", 1);//数量
            db.AddInParam("discount", 1);
            db.AddInParam("DiscountPrice", dlyFee);//折后单价

            db.AddInParam("CostTotal", 0);
            db.AddInParam("CostPrice", 0);
            decimal price = dlyFee;
            db.AddInParam("Price", price);//原价(不记折扣)
            db.AddInParam("total", dlyFee);//原价所有记折扣数量(优惠金额)
            db.AddInParam("DeptID", deptId);
            decimal taxPrice = 0;
            string taxRate = "0";
            taxPrice = dlyFee;
            decimal taxTotal = dlyFee;
            db.AddInParam("TaxPrice", taxPrice);
            db.AddInParam("TaxTotal", taxTotal);
            db.AddInParam("Tax_total", taxTotal);

            // With the rate "0", this evaluates 0 / 100 = 0, formats it as "0.00" and parses it
            // back, so tax is 0.
            decimal tax = (((decimal.Parse(taxRate)) / 100)).ToString("0.00").ToDecimalIfNull(0);
            db.AddInParam("tax", tax);
            db.AddInParam("Comment", "");
            db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));
            db.AddInParam("jhdate", BillDate.ToString("yyyy-MM-dd"));
            db.AddInParam("usedtype", 1);
            db.AddInParam("period", period.ToInt32IfNullOrEmpty(0));
            // discounttotal is set to the full fee.
            db.AddInParam("discounttotal", dlyFee);
            db.AddInParam("dAssQty", 1);
            db.AddInParam("dAssPrice", dlyFee);
            db.AddInParam("dAssDiscountPrice", dlyFee);
            db.AddInParam("dAssTaxPrice", taxPrice);
            db.AddInParam("dUnitRate", 1);
            db.AddInParam("vchtype", DlyNdxOrder);
            db.AddInParam("nCostMode", 0);
            db.AddInParam("unit", 0);
            // The guard above lets only positive fees through, so this evaluates to 0 here. The
            // freight line is therefore never read back as a gift.
            db.AddInParam("nPstatus", dlyFee == 0 ? 1 : 0);
            db.AddInParam("nYearPeriod", 1);
            db.AddInParam("SideQty", 0);
            db.AddInParam("pgholqty", 0);
            db.AddInParam("dpgholInqty", 0);

            db.AddInParam("fcrate", 1);
            db.AddInParam("fctotal", dlyFee);
            db.AddInParam("fctypeid", "00001");
            if (!db.ExecSQL(detailSql))
            {
                return "导入订单明细运费失败";
            }

            return "";
        }

        /// <summary>
        /// 记录订单付款信息，为通过第三方收款方式支付时处理，支付方式不为cod时记录金额
        /// </summary>
        public override string addOrderPayInfo(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult order)
        {
            // When the validation fails, the method returns null rather than "", so callers must
            // treat both as "no error".
            if (!ABillImportUtil.ValidateIsDownPayByBiz(cfg, order)) return null;

            // Runs before erpcfg.AtypeId is read below, and receives the order's payment name.
            HHABillHelper.InitAtypeIdByEcName(db, cfg, erpcfg, order.payName);

            // This row reuses the goods insert but marks itself with usedtype 2. Goods and freight
            // lines use usedtype 1.
            string deptId = string.IsNullOrEmpty(erpcfg.DTypeId) ? "" : erpcfg.DTypeId;

            db.AddInParam("vchcode", indexId);
            db.AddInParam("atypeid", erpcfg.AtypeId);
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            db.AddInParam("ktypeid2", "");
            db.AddInParam("PtypeId", "");
            db.AddInParam("Qty", 0);//数量
            db.AddInParam("discount", 0);
            db.AddInParam("DiscountPrice", 0);//折后单价
            db.AddInParam("CostTotal", 0);
            db.AddInParam("CostPrice", 0);
            db.AddInParam("Blockno", "");
            db.AddInParam("goodsno", 0);
            db.AddInParam("Price", 0);//原价(不记折扣)
            // The only amount on this row is the order's finalFee, written to total and fctotal.
            // The quantity and price columns are all 0, and PtypeId is empty.
            db.AddInParam("total", order.finalFee.ToDecimalIfNull(0));//原价所有记折扣数量(优惠金额)
            db.AddInParam("Prodate", "");
            db.AddInParam("DeptID", deptId);
            db.AddInParam("TaxPrice", 0);
            db.AddInParam("TaxTotal", 0);
            db.AddInParam("Tax_total", 0);
            db.AddInParam("tax", 0);
            db.AddInParam("Comment", "");

            // A missing createTime falls back to the default DateTime, 0001-01-01, not to today as
            // in addOrderIndex.
            db.AddInParam("date", (order.createTime).ToDateTimeIfNull(new DateTime()).ToString("yyyy-MM-dd"));
            db.AddInParam("jhdate", "");
            db.AddInParam("usedtype", 2);
            db.AddInParam("period", 0);
            db.AddInParam("discounttotal", 0);
            db.AddInParam("dAssQty", 0);
            db.AddInParam("dAssPrice", 0);
            db.AddInParam("dAssDiscountPrice", 0);
            db.AddInParam("dAssTaxPrice", 0);
            db.AddInParam("dUnitRate", 1);
            db.AddInParam("vchtype", DlyNdxOrder);
            db.AddInParam("nCostMode", 0);
            db.AddInParam("unit", 0);
            db.AddInParam("nPstatus", 0);
            db.AddInParam("nYearPeriod", 0);
            db.AddInParam("SideQty", 0);
            db.AddInParam("pgholqty", 0);
            db.AddInParam("dpgholInqty", 0);

            db.AddInParam("fcrate", 1);
            db.AddInParam("fctotal", order.finalFee.ToDecimalIfNull(0));
            db.AddInParam("fctypeid", "");
            db.AddInParam("goodsorderID", 0);
            db.AddInParam("UsefulEndDate", "");
            db.AddInParam("GoodsBatchID", "");
            db.AddInParam("UBarCode", "");

            if (!db.ExecSQL(detailSql))
            {
                return "导入订单收款金额出错";
            }
            // After the payment row is written, the header's RedWord is changed to 'T'. indexId is
            // an int and is concatenated straight into the statement.
            db.ExecSQL(" UPDATE dlyndxorder SET RedWord = 'T' WHERE vchcode =" + indexId);
            // Only the order's last item is looked up, and its ptypeid feeds the procedure below.
            // The id is "" when no mapping is found.
            var query = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, new List<OrderDetailResult> { order.orderItems.LastOrDefault() });
            string id = (query.ptype == null || query.ptype.Rows.Count == 0) ? "" : query.ptype.Rows[0]["ptypeid"].ToString();
            // z_createorderdly takes 0 as the old vchcode and this header as the new one. Its
            // in/out values, p_retmsg included, are not read back, and the method returns "" once
            // the call is made.
            db.AddInParam("p_oldvchcode", 0);
            db.AddInParam("p_newvchcode", indexId);
            db.AddInParam("p_nhightauditstatus", 0);
            db.AddInOutParam("p_szbtypeid", System.Data.DbType.String, 100, erpcfg.BTypeId);
            db.AddInOutParam("p_szktypeid", System.Data.DbType.String, 100, "");
            db.AddInOutParam("p_szetypeid", System.Data.DbType.String, 100, erpcfg.ETypeId);
            db.AddInOutParam("p_szptypeid", System.Data.DbType.String, 100, id);
            db.AddInOutParam("p_szatypeid", System.Data.DbType.String, 100, "");
            db.AddInOutParam("p_szkwtypeid", System.Data.DbType.String, 100, "");
            db.AddInOutParam("p_szsltypeid", System.Data.DbType.String, 100, "");
            db.AddInOutParam("p_retmsg", System.Data.DbType.String, 100, "");
            db.ExecProc("z_createorderdly");
             
            return "";
        }

        /// <summary>
        /// Counts, per month, the VchType headers dated inside the inclusive range whose number is
        /// not stored as an erpOrderNo in RaldalinNewOrder. The dates are compared as yyyy-MM-dd
        /// text.
        /// </summary>
        public override Dictionary<string, int> GetAllOrderCountByDateTime(IDataBase db, DateTime start, DateTime end)
        {
            // to_date with 'YYYY-MM' drops the day, so a header dated on the 17th of a month is
            // grouped under the first of that month.
            string sql = string.Format(@"select to_date(""date"", 'YYYY-MM') as ""date"",COUNT(vchcode) as ""count""
                            from DlyNdxOrder a
                            where Vchtype = {0}
                            and ""date"" >= '{1}' and ""date"" <= '{2}'
                            and not exists(select 1 from RaldalinNewOrder where erpOrderNo = a.number )
                            group by to_date(""date"", 'YYYY-MM'); ", DlyNdxOrder,start.ToString("yyyy-MM-dd"), end.ToString("yyyy-MM-dd"));

            DataTable dt =  db.GetDataTable(sql);
            // Grouping gives one row per month, so the dictionary keys do not collide. A null
            // count becomes 0.
            return dt.ToDictionary(k => k["date"].ToString(), v => v["count"].ToInt32IfNull(0));
        }

        /// <summary>
        /// 获取待同步的订单
        /// </summary>
        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db,int shopId)
        {
            // The shop's configuration is loaded here only to learn which extra columns, if any,
            // to add to the query.
            var dal = new RaldalinDal();
            RaldalinConfig conf = dal.GetRaldalinConfig(db, shopId.ToString());

            Dictionary<EnumIdentification, string> filedName = getFiled(conf.ExtInfo);
            string extReturnCol = "";
            string joinReturn = "";

            // The extra columns and the join are added only when at least one extension field is
            // configured. Each configured value is placed verbatim into the SQL as the column name
            // x.<value>.
            if (filedName.Any())
            {
                var subQueryColumn = String.Empty;
                if (filedName.TryGetValue(EnumIdentification.ErpDlyCorpcode, out string erpdlyCropcode) && !string.IsNullOrWhiteSpace(erpdlyCropcode))
                {
                    extReturnCol += ",temp.ErpdlyCorpcode";
                    subQueryColumn += $",x.{erpdlyCropcode} as ErpdlyCorpcode";
                }
                if (filedName.TryGetValue(EnumIdentification.ErpWayBillCode, out string erpWaybillcode) && !string.IsNullOrWhiteSpace(erpWaybillcode))
                {
                    extReturnCol += ",temp.ErpWaybillcode";
                    subQueryColumn += $",x.{erpWaybillcode} as ErpWaybillcode";
                }

                //join
                joinReturn = @"left join (
                                select a1.OrderCode" + subQueryColumn + @"
                                from dlysale a1
                                LEFT JOIN Xw_ndxVsf x ON a1.Vchcode = x.Vchcode AND a1.VchType = x.vchtype
                                inner JOIN dlyndx b1 on  a1.vchcode=b1.vchcode and b1.vchtype=11
                                where a1.vchtype = 11
                                and Not EXISTS(select id from RaldalinOrderM2CallBack where erpOrderNo=b1.number)
                            ) temp on temp.OrderCode = b.Vchcode";
            }

            // Local time as text. Orders whose NextSyncTime is later than this are held back until
            // a later pass.
            var dateNow = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // Selects orders with issync 0 or 2 and fewer than 6 failures. The header's summed
            // toqty over its lines must also exceed the summed erpqty of the local items. Results
            // are newest first by id, limited to 500 rows.
            string sql = string.Format(@"select a.orderID,erpOrderNo,issync,b.ktypeid as storageID,a.AssignId,a.parentOrderId{0}
                            from  RaldalinNewOrder a 
                             inner join(
					    select 
								    Vchcode,Number,a.ktypeid,(
								    select SUM(toqty) as toqty from bakdlyorder where Vchcode=a.Vchcode
								    ) as toqty
								    from DlyNdxOrder a
				                where VchType='{1}'
			                ) b on b.Number=a.erpOrderNo
                           
						    inner join(
							select shopID,orderId,SUM(erpqty) as erpqty
						   from RaldalinNewOrderItems
						   where shopID={2}
						   group by shopID,orderID
						    ) raldalin on raldalin.orderID=a.orderID
                            {3}
                            where (a.issync=0 or a.issync=2)  
                            and b.toqty>erpqty
	                        and a.shopId={4} 
                            and a.faileCount<6 and a.NextSyncTime<='{5}' 
                            order by a.id desc limit 500", extReturnCol, DlyNdxOrder, shopId, joinReturn, shopId, dateNow);

            // Each row is mapped onto RaldalinNewOrder, including the optional ErpdlyCorpcode and
            // ErpWaybillcode columns when they were selected.
            var result = db.GetEntityList<RaldalinNewOrder>(sql);

            return result;
        }

        /// <summary>
        /// 序列化扩展字段
        /// </summary>
        private Dictionary<EnumIdentification, string> getFiled(List<RaldalinExtConfig> extConfig)
        {
            // Reads the ErpDlyCorpcode and ErpWayBillCode entries, matching each KeyWord against
            // the enum name. Only the first match per key is used, and only non-empty values enter
            // the result. A null or empty list yields an empty dictionary.
            Dictionary<EnumIdentification, string> result = new Dictionary<EnumIdentification, string>();
            if (extConfig == null || !extConfig.Any())
            {
                return result;
            }
            string erpDlyCorpcode = extConfig.Find(x => x.KeyWord == EnumIdentification.ErpDlyCorpcode.ToString())?.KeyValue;
            if (!string.IsNullOrEmpty(erpDlyCorpcode))
            {
                result.Add(EnumIdentification.ErpDlyCorpcode, erpDlyCorpcode);
            }

            string ErpWayBillCode = extConfig.Find(x => x.KeyWord == EnumIdentification.ErpWayBillCode.ToString())?.KeyValue;
            if (!string.IsNullOrEmpty(ErpWayBillCode))
            {
                result.Add(EnumIdentification.ErpWayBillCode, ErpWayBillCode);
            }

            return result;
        }

        /// <summary>
        /// 查询回传商品数据
        /// </summary>
        public override OrderCallBackParam GetErpOrderInfoAndEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {

            // Runs two statements in one batch. Tables[0] holds the lines of sale documents with
            // vchtype 11, draft 2 and redword 'F' that point to this order's header and have no
            // callback record yet, mapped to e-commerce SKUs. Tables[1] holds the order's local
            // items.
            string sql = string.Format(@"select 
                            a.PtypeId,
                            a.Qty,
                            p.prec as Pid,
                            p.pusercode,
                            p.pfullname,
                            q.EcShopSkuID,
                            case 
                                when a.Pstutas=1 then 1 
                                else 0
                            end AS IsGift,
                            q.OwnerID,
                            0 as itemID,
                            bill.Number as ErpOrderId
                        from dlysale a
                        left JOIN dlyndx bill on  a.vchcode=bill.vchcode and bill.vchtype=11
                        left join ptype p on  a.PtypeId=p.ptypeid
                        left join RaldalinProductRelations q on p.prec=q.ErpProductID::int  and q.shopID=@shopID
                        where  p.prec=q.ErpProductID::int
                        and  a.vchcode in(
                            select a1.vchcode
                            from dlysale  a1
                            inner JOIN dlyndx b1 on  a1.vchcode=b1.vchcode and b1.vchtype=11
                            inner join DlyNdxOrder o1 on a1.ordercode=o1.Vchcode and o1.vchtype={0}
                            where b1.vchtype=11 and b1.draft=2 and a1.redword='F'
                            and Not EXISTS(select id from RaldalinOrderM2CallBack where erpOrderNo=b1.number)
                            and o1.Number=@erpBillcode
                        );", DlyNdxOrder);

            // Items are sorted by itemID and then goodsType, so the item table comes back in a
            // stable order.
            sql += @" select * from  RaldalinNewOrderItems where  orderID=@orderId and shopID=@shopID order BY itemID asc,goodsType asc;";
            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);

            var Dt = db.GetDataSet(sql);
            return new OrderCallBackParam { ErpDt = Dt.Tables[0], ecdt = Dt.Tables[1] };
        }

        /// <summary>
        /// 多单处理
        /// </summary>
        public override OrderCallBackParam GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            // Computes each ERP line's remaining quantity as toqty minus the erpQty already
            // recorded on the local item with the same SKU, owner and gift type, and keeps only
            // positive remainders. A line with no matching item gives a null difference and is
            // dropped.
            string sql = string.Format(@"
                select * from (
                        select  distinct 
                         a.PtypeId,(a.toqty-c.erpQty)as Qty,b.prec as Pid,q.EcShopSkuID,
                        case 
                            when a.Pstutas=1 then 1 
                            else 0
                        end AS IsGift,
                        q.OwnerID,0 as itemID,bill.Number as ErpOrderId
                        from BakDlyOrder a
                        left JOIN DlyNdxOrder bill on  a.vchcode=bill.vchcode and bill.vchtype={0}
                        left join ptype b on  a.PtypeId=b.ptypeid
                        left join RaldalinProductRelations q on b.prec=q.ErpProductID::int  and q.shopID=@shopId
						left join RaldalinNewOrderItems c on c.orderID=@orderId and c.shopID=@shopID and c.goodsID=q.EcShopSkuID and c.goodsOwnerID=q.OwnerID and c.goodsType=(case when a.Pstutas=1 then 1 else 0 end)
                    where bill.Number=@erpBillcode
                ) y where qty>0;", DlyNdxOrder);

            // Only local items whose erpQty is still below qty are returned as the second table.
            sql += @" select * from  RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID order BY itemID asc,goodsType asc;";

            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);

            var set = db.GetDataSet(sql);
            var param = new OrderCallBackParam { ErpDt = set.Tables[0], ecdt = set.Tables[1] };
            // The copy is taken before GetOrderItems runs. The returned ErpDt is therefore
            // independent of any change that call makes to Tables[0].
            var copyEr = set.Tables[0].Copy();
            param.ecdt = OrderCallBackUtil.GetOrderItems(param);
            param.ErpDt = copyEr;
            return param;
        }

        public override OrderCallBackParam GetEshopOrderDetailItemMulti(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            // Unlike GetEshopOrderDetailItem, this takes each ERP line's full toqty without
            // subtracting erpQty, and matches no SKU on the ERP side. Lines with a quantity of 0
            // or below are still dropped.
            string sql = string.Format(@"
                select * from (
                    select 
                        bill.Number as ErpOrderId,
                        a.PtypeId,
                        a.toqty as Qty,
                        b.prec as Pid,
                        case when a.Pstutas=1 then 1 else 0 end AS IsGift,
                        0 as itemID
                    from BakDlyOrder a
                    left JOIN DlyNdxOrder bill on  a.vchcode=bill.vchcode and bill.vchtype='{0}'
                    left join ptype b on  a.PtypeId=b.ptypeid
                    where bill.Number=@erpBillcode
                ) y where qty>0;", DlyNdxOrder);

            // The inner join keeps only local items that have a product relation. Each kept item
            // carries its ErpProductID for matching.
            sql += @" select 
                            a.*,
                            b.ErpProductID 
                        from  RaldalinNewOrderItems a
                        inner join RaldalinProductRelations b on a.shopID=b.shopID and a.goodsOwnerID=b.OwnerID and a.goodsID=b.EcShopSkuID
                        where orderID=@orderId and a.shopID=@shopID
                        order BY itemID asc,goodsType asc;";


            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);

            var set = db.GetDataSet(sql);
            var param = new OrderCallBackParam { ErpDt = set.Tables[0], ecdt = set.Tables[1] };
            // As in the single-order variant, ErpDt is replaced by a copy taken before
            // GetOrderItemsMultiM2 builds the item table.
            var copyEr = set.Tables[0].Copy();
            param.ecdt = OrderCallBackUtil.GetOrderItemsMultiM2(param);
            param.ErpDt = copyEr;
            return param;
        }

    }
}
