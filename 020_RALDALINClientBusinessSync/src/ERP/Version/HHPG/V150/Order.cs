/*
 * Writes e-commerce orders and return orders into the ERP's voucher tables and reads them back for
 * syncing, callbacks and reports. A sale order is imported in steps that share one voucher code.
 * addOrderIndex checks for an existing voucher with ExistsBill, inserts the Dlyndx header as a
 * draft and gets back the new vchcode. addOrderDetail, addOrderDetailDlyFee, addOrderFee and
 * addOrderPayInfo then insert bakdly rows under that code, and addFcBakdly can copy the goods
 * lines into FcBakdly. Every statement's parameters are bound on the shared IDataBase with
 * AddInParam just before the statement runs. The other methods query or change existing vouchers:
 * they list orders to sync, list cancelled orders, delete drafts, count orders per month, and
 * write and sync return vouchers of type 45.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version.HH;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Msg.Push;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data;
using System.Linq;


namespace RALDALIN.Client.Business.Sync.ERP.Version.HHPG.V150

{
    /// <summary>
    /// Overrides the V133 order logic with SQL for this ERP version. That SQL uses PostgreSQL
    /// syntax such as RETURNING, the ::int cast, call and limit.
    /// </summary>
    public class Order : global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V133.Order
    {
        /// <summary>
        /// Voucher type given to imported sale orders, both in the Dlyndx header and in each bakdly
        /// row. Several callback queries below write the literal VchType=11 instead of this
        /// constant, so the two must be changed together.
        /// </summary>
        public const int VchType = 11;
        /// <summary>
        /// Voucher type used for the header and detail rows of return orders written by
        /// addReturnedOrderIndex and addReturnedOrderDetail.
        /// </summary>
        public const int returnedBilltype = 45;

        #region 查询订单是否已导入

        /// <summary>
        /// 查询订单是否已导入
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billCode"></param>
        /// <returns></returns>
        public override DataTable ExistsBill(IDataBase db, string billCode, string billType)
        {

            // A null or empty bill type is converted to 0 before binding, so the query looks for
            // vouchers of type 0.
            db.AddInParam("billcode", billCode);
            db.AddInParam("BillType", billType.ToInt32IfNullOrEmpty(0));

            //点击导出时，若已导出则提示：单据已存在
            string sql = @"select Vchcode,VchType,number,btypeid,ktypeid,ktypeid2,etypeid,fctypeid,Total,fctotal from Dlyndx where number=@billcode and VchType=@BillType and draft<>3";

            // Rows with draft 3 are left out. Callers such as addOrderIndex treat any returned row
            // as "already imported".
            return db.GetDataTable(sql);

        }

        /// <summary>
        /// 查询订单是否已导入
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billId"></param>
        /// <returns></returns>
        public override DataTable ExistsBill(IDataBase db, int billId, string billType)
        {

            // Unlike the number-based overload, this lookup by voucher code does not filter on
            // draft, and it selects no ktypeid2 column.
            db.AddInParam("Vchcode", billId);
            db.AddInParam("BillType", billType.ToInt32IfNullOrEmpty(0));

            string sql = "select  Vchcode,VchType,number,btypeid,ktypeid,etypeid,fctypeid,Total,fctotal from Dlyndx where Vchcode=@Vchcode and VchType=@BillType";
            return db.GetDataTable(sql);

        }

        #endregion

        /// <summary>
        /// Returns -1 when a voucher with the same number and type already exists. Otherwise it
        /// returns the vchcode of the new header, or 0 when the insert gives back nothing
        /// convertible to an int.
        /// </summary>
        public override int addOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, string ErpOrderNo = "")
        {
            // A non-empty ErpOrderNo is used as the voucher number unchanged; otherwise the number
            // is generated from the order id and the shop id.
            string billcode = ErpOrderNo;
            //判断单据是否已导入ERP
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                billcode = OrderImportUtil.getErpNumber(index.orderID,cfg.shopID);
            }
            
            // The duplicate check uses the same number and type that the insert below writes, so
            // running the import twice for one order returns -1 the second time.
            DataTable dt = ExistsBill(db, billcode, VchType.ToString());

            // A null table is treated the same as an empty one, so the insert goes ahead.
            if (dt != null && dt.Rows.Count > 0)
            {
                //单据已经存在   
                return -1;

            }



            // date, number and comment are quoted because they are SQL keywords. The header's
            // total comes from HHOrderIndexHelper and not from the detail rows inserted later.
            string sql = @"INSERT INTO Dlyndx 
	                                                     (	 
	                                                     ""date"",
	                                                     ""number"",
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
	                                                     GatheringDate,
	                                                     Total,
	                                                     YearPeriod,
	                                                     DeptId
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
	                                                     @Total,
	                                                     @YearPeriod,
	                                                     @DeptId
                                                    )";
            // The insert text ends with ")", so appending RETURNING without a space still gives
            // valid SQL. It makes ExecSQLReturnObj return the generated vchcode that all detail
            // inserts need.
            sql += "RETURNING vchcode;";
            //添副标题
            string subTitle = "366ec:";
            // The summary is built from the order and the config by GetCommentStr, with 255 passed
            // as its length limit.
            subTitle = OrderImportUtil.GetCommentStr(index,cfg,255);
            // A missing createTime falls back to the current time, and only the date part is
            // written. The same value is written as GatheringDate below.
            db.AddInParam("Date", index.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd"));
            db.AddInParam("Number", billcode);
            db.AddInParam("VchType", VchType);
            db.AddInParam("Summary", subTitle);
            // The buyer's memo goes into the comment column, shortened to 255 through
            // SubOrderCommentLength.
            db.AddInParam("Comment", OrderImportUtil.SubOrderCommentLength(index.buyerMemo, 255));

            // Customer, employee and warehouse all come from the ERP config, so every order of a
            // shop gets the same customer, employee and warehouse in its header.
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            // The department is written to the DeptId column, which the return-order header insert
            // does not fill.
            db.AddInParam("DeptId",erpcfg.DTypeId);      //部门id
            db.AddInParam("ktypeid2", "");
            // No reviewer is set at import time. ifcheck, checke and accounte are written as empty
            // strings.
            db.AddInParam("ifcheck", "");         //======审核人
            db.AddInParam("checke", "");
            db.AddInParam("Period", 0);
            db.AddInParam("accounte", "");
            // inputno gets the same employee id as etypeid.
            db.AddInParam("inputno", erpcfg.ETypeId);         //====业务员编码

            // Headers are created as drafts (draft 1). delErpOrder deletes only draft-1 vouchers,
            // while GetUnSyncList and the callback queries read only vouchers with draft 2.
            db.AddInParam("draft", 1);
            db.AddInParam("DefDiscount", 0);
            // Sale orders are written with redword F, and the callback queries below select only
            // vouchers with redword F.
            db.AddInParam("redword", "F");
            db.AddInParam("szGatheringDate", index.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd"));

            // The header total is calculated by HHOrderIndexHelper from the order and both
            // configs.
            HHOrderIndexHelper helper = new HHOrderIndexHelper(cfg, erpcfg, index);
            decimal fTotal = helper.total;
            db.AddInParam("Total", fTotal);

            // Period is 0 and YearPeriod is 1, the same values that the detail rows below bind as
            // period and nYearPeriod.
            db.AddInParam("YearPeriod", 1);
            // The scalar result is the vchcode from RETURNING. A null result becomes 0 through
            // ToInt32IfNull(0).
            object r = db.ExecSQLReturnObj(sql);
            return r.ToInt32IfNull(0);

        }

        #region 订单明细【sql】

        /// <summary>
        /// Detail-row insert shared by addOrderDetail and addOrderDetailDlyFee. Both must bind
        /// every placeholder in it, including the batch fields and the d and n prefixed unit
        /// fields. redword is fixed to F in the text.
        /// </summary>
        public override string detailSql
        {
            get
            {
                // Goods quantities, prices and tax go into the main columns, and the
                // secondary-unit values go into the Ass columns. The pghol columns, Blockno,
                // ProDate, UsefulEndDate and GoodsBatchID carry batch and lot data from
                // GetGoodsBatchInfo.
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
	                                                                         pgholInqty,RetailPrice,
                                                                             Blockno,goodsorderID,ProDate,UsefulEndDate,GoodsBatchID,UBarCode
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
	                                                                         @dpgholInqty,@RetailPrice,
	                                                                         @Blockno,@goodsorderID,@ProDate,@UsefulEndDate,@GoodsBatchID,@UBarCode
                                                                        )";
            }
        }

        #endregion

        #region 添加订单明细
        /// <summary>
        /// Inserts one bakdly row per order line under the header indexId. Returns the empty string
        /// on success, or a message for the first line that has no product mapping or fails to
        /// insert. Rows inserted before that line are not removed here.
        /// </summary>
        public override string addOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId,
            List<OrderDetailResult> details, DateTime BillDate, int lastTimeColRowNum = 0)
        {
            // raldalinBll is created but not used further in this method.
            RaldalinDal raldalinBll = new RaldalinDal();

            // The SQL text is read once and reused for every line; only the bound parameters
            // change.
            string sql = detailSql;

            //查询出仓库的关系
            var stList = OrderImportUtil.GetKTypeList(db, cfg, details);
            //查询出ptype
            var ptypeQuery = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details);

            // The stock service is resolved once per call and used for the batch lookup on every
            // line.
            IStock stock = SyncFactory.GetStock(cfg.shopID.ToString());

            // Lines are processed in list order, so an error message always names the first
            // problem line.
            for (int i = 0, c = details.Count; i < c; i++)
            {
                // The product mapping table loaded once for all SKUs is filtered in memory by the
                // line's SKU id.
                var dr = ptypeQuery.ptype.FilterDataTable("EcShopSkuID='" + details[i].skuId + "'");
                // A line whose SKU has no mapping row gets an empty product id, which the check
                // below rejects.
                var ptypeid = dr == null || dr.Rows.Count == 0 ? "" : dr.Rows[0]["ptypeid"].ToString();
                // An empty product id and the values -1 and -2 are all treated as "no mapping".
                // The whole import stops with a message naming the product.
                if (string.IsNullOrEmpty(ptypeid) || ptypeid == "-1" || ptypeid == "-2")
                {
                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";
                }

                // The warehouse is chosen per line from the line's StorageId and the storage
                // relations loaded above, so lines of one order can go to different warehouses.
                var ktypeid = OrderImportUtil.GetKType(cfg, erpcfg, stList, details[i].StorageId);

                //处理税率
                HHOrderTaxHelper taxHelper = new HHOrderTaxHelper(ptypeid, details[i], (decimal)0.00, cfg, ptypeQuery.ptypeUnits);
                // When the tax helper has no barcode, the barCode of the mapping row is used. That
                // row exists here because lines without one returned above.
                taxHelper.UBarCode = String.IsNullOrEmpty(taxHelper.UBarCode) ? dr.Rows[0]["barCode"].ToString() : taxHelper.UBarCode;

                //根据【商品ID】【仓库】  从生产日期表中取生产日期，默认取第一条
                QueryGoodsBatchParam goodsParam = new QueryGoodsBatchParam();
                // The batch lookup is keyed by the product and the warehouse chosen for this line.
                goodsParam.cfg = cfg;
                goodsParam.ptypeId = ptypeid;
                goodsParam.ktypeId = ktypeid;
                // The batch result feeds the goodsorderID, Blockno, ProDate, UsefulEndDate and
                // GoodsBatchID parameters below.
                GoodsBatchQuery bathQuery = stock.GetGoodsBatchInfo(db, goodsParam);

                //*** 执行sql
                db.AddInParam("goodsorderID", bathQuery.GoodsOrderID.ToInt32IfNullOrEmpty(0));
                // Batch fields are bound as returned, without defaults, except goodsorderID, which
                // becomes 0 when empty.
                db.AddInParam("Blockno", bathQuery.JobNumber);
                db.AddInParam("ProDate", bathQuery.OutFactoryDate);
                db.AddInParam("UsefulEndDate", bathQuery.UsefulEndDate);
                db.AddInParam("GoodsBatchID", bathQuery.GoodsBatchID);
                db.AddInParam("vchcode", indexId);
                // Fixed account code for goods lines. addFcBakdly copies only rows with this
                // account into FcBakdly, so goods and freight lines are copied and fee and payment
                // rows are not.
                db.AddInParam("atypeid", "0000100001");
                db.AddInParam("btypeid", erpcfg.BTypeId);
                db.AddInParam("etypeid", erpcfg.ETypeId);
                db.AddInParam("ktypeid", ktypeid);
                db.AddInParam("ktypeid2", "");
                db.AddInParam("PtypeId", ptypeid);
                db.AddInParam("UBarCode", taxHelper.UBarCode);
                // Quantity, discount, prices, totals and tax all come from HHOrderTaxHelper, which
                // works from the line, the product units and a tax rate of 0.00 passed in above.
                db.AddInParam("Qty", taxHelper.qty);
                db.AddInParam("discount", taxHelper.disCount);
                db.AddInParam("DiscountPrice", taxHelper.disPrice);
                db.AddInParam("CostTotal", 0);
                db.AddInParam("CostPrice", 0);
                db.AddInParam("Price", taxHelper.Price);
                db.AddInParam("total", taxHelper.Money);
                db.AddInParam("TaxPrice", taxHelper.TaxedPrice);
                db.AddInParam("TaxTotal", taxHelper.TaxMoney);
                db.AddInParam("Tax_total", taxHelper.TaxedMoney);
                db.AddInParam("tax", taxHelper.tax);
                db.AddInParam("Comment", taxHelper.comment);
                // Every line is dated with the BillDate parameter, not with the order's
                // createTime.
                db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));
                // usedtype 1 marks goods rows; the discount-fee and payment rows written by
                // addOrderFee and addOrderPayInfo use 2.
                db.AddInParam("usedtype", 1);
                db.AddInParam("period", 0);
                db.AddInParam("discounttotal", taxHelper.disMoney);
                db.AddInParam("dAssQty", taxHelper.MQty);
                db.AddInParam("dAssPrice", taxHelper.MPrice);
                db.AddInParam("dAssDiscountPrice", taxHelper.MdisPrice);
                db.AddInParam("dAssTaxPrice", taxHelper.MTaxedPrice);
                db.AddInParam("dUnitRate", taxHelper.unitRate);
                db.AddInParam("vchtype", VchType);
                db.AddInParam("nCostMode", 0);
                // The unit id from the tax helper becomes 0 when empty.
                db.AddInParam("unit", taxHelper.unitId.ToInt32IfNullOrEmpty(0));
                // Bound to the Pstutas column. The callback queries below read Pstutas=1 as a gift
                // line.
                db.AddInParam("nPstatus", taxHelper.nPstatus);
                db.AddInParam("nYearPeriod", 1);
                db.AddInParam("SideQty", 0);
                db.AddInParam("pgholqty", 0);       //先给0
                db.AddInParam("dpgholInqty", 0);     //先给0
                // The retail price comes from the tax helper; the freight row binds 0 here.
                db.AddInParam("RetailPrice", taxHelper.RetailPrice);
                // A failed insert stops the loop and returns a message with the SKU name.
                if (!db.ExecSQL(sql))
                {
                    return "导入订单明细失败【" + details[i].skuName + "】";
                }

            }
            // Empty string means every line was inserted.
            return "";
        }
        #endregion

        #region 添加订单明细运费
        /// <summary>
        /// Adds the delivery fee as one extra goods row using the configured freight product.
        /// Returns the empty string when there is nothing to add or on success, and a message when
        /// the insert fails.
        /// </summary>
        public override string addOrderDetailDlyFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult index,
            DateTime BillDate)
        {

            // A null delivery fee counts as 0.
            decimal dlyFee = index.dlyFee.ToDecimalIfNull(0);
            // The row is written only when extCfg exists, dlyFeePrec is set and the fee is above
            // 0. For example, a fee of 8.50 gives one row with quantity 1 and price, total and
            // taxed total all 8.50.
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec) || dlyFee <= 0)
            {
                return "";
            }
            //*** 执行sql

            QueryGoodsBatchParam goodsParam = new QueryGoodsBatchParam();
            goodsParam.cfg = cfg;
            // The batch lookup uses the freight product from the ERP config and the default
            // warehouse.
            goodsParam.ptypeId = erpcfg.DlyFeePTypeId;
            goodsParam.ktypeId = erpcfg.KTypeId;
            GoodsBatchQuery bathQuery = SyncFactory.GetStock(cfg.shopID.ToString()).GetGoodsBatchInfo(db, goodsParam);

            db.AddInParam("goodsorderID", bathQuery.GoodsOrderID.ToInt32IfNullOrEmpty(0));
            db.AddInParam("Blockno", bathQuery.JobNumber);
            db.AddInParam("ProDate", bathQuery.OutFactoryDate);
            db.AddInParam("UsefulEndDate", bathQuery.UsefulEndDate);
            db.AddInParam("GoodsBatchID", bathQuery.GoodsBatchID);
            db.AddInParam("vchcode", indexId);
            db.AddInParam("atypeid", "0000100001");
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            // The freight row always uses the default warehouse, not a per-line warehouse as goods
            // lines do.
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            db.AddInParam("ktypeid2", "");
            db.AddInParam("PtypeId", erpcfg.DlyFeePTypeId);
            string ubarCode = "";
            db.AddInParam("UBarCode", ubarCode);
            // One unit at full price: discount factor 1, unit rate 1 and no tax, so every price
            // and total parameter equals the fee.
            db.AddInParam("Qty", 1);
            db.AddInParam("discount", 1);
            db.AddInParam("DiscountPrice", dlyFee);
            db.AddInParam("CostTotal", 0);
            db.AddInParam("CostPrice", 0);
            db.AddInParam("Price", dlyFee);
            db.AddInParam("total", dlyFee);
            db.AddInParam("TaxPrice", dlyFee);
            db.AddInParam("TaxTotal", 0);
            db.AddInParam("Tax_total", dlyFee);
            db.AddInParam("tax", 0);
            db.AddInParam("Comment", "");
            db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));
            db.AddInParam("usedtype", 1);
            db.AddInParam("period", 0);
            db.AddInParam("discounttotal", dlyFee);
            db.AddInParam("dAssQty", 1);
            db.AddInParam("dAssPrice", dlyFee);
            db.AddInParam("dAssDiscountPrice", dlyFee);
            db.AddInParam("dAssTaxPrice", dlyFee);
            db.AddInParam("dUnitRate", 1);
            db.AddInParam("vchtype", VchType);
            db.AddInParam("nCostMode", 0);
            db.AddInParam("unit", 0);
            // The fee is above 0 at this point, so this always binds 0.
            db.AddInParam("nPstatus", dlyFee == 0 ? 1 : 0);
            db.AddInParam("nYearPeriod", 1);
            db.AddInParam("SideQty", 0);
            db.AddInParam("pgholqty", 0);       //先给0
            db.AddInParam("dpgholInqty", 0);     //先给0
            decimal retailPrice = 0;
            db.AddInParam("RetailPrice", retailPrice);
            // Reuses the same insert as goods lines, so this row also gets account 0000100001 and
            // redword F.
            if (!db.ExecSQL(detailSql))
            {
                return "导入订单明细运费失败";
            }


            return "";
        }
        #endregion

        #region 添加订单费用
        /// <summary>
        /// Writes the order's discounts as one bakdly fee row. Returns the empty string when the
        /// shop config turns this off, null when there is no discount or on success, and a message
        /// when the insert fails.
        /// </summary>
        public override string addOrderFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult order)
        {
            // An ExtInfo entry with keyword OrderDeductionFee and a true value skips the discount
            // row completely.
            var deductFee = cfg.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.OrderDeductionFee.ToString());
            if (deductFee != null && deductFee.KeyValue.ToBoolean())
            {
                return "";
            }
            // The discount is the promotion fee plus the coupon face value, each treated as 0 when
            // empty; for example 5 + 10 gives a row with total 15.
            decimal discountFee = order.pmtFee.ToDecimal(0) + order.couponFaceValue.ToDecimal(0);
            // A zero or negative sum writes no row. As on success, this path returns null, while
            // the skip branch above returns the empty string.
            if (discountFee <= 0)
            {
                return null;
            }
            db.AddInParam("vchcode", indexId);
            // The discount row uses its own fixed account code. Because it is not 0000100001,
            // addFcBakdly does not copy it.
            db.AddInParam("atypeid", "000040000390000");
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            db.AddInParam("total", discountFee);
            db.AddInParam("date", order.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd"));
            // usedtype 2 marks this as a non-goods row.
            db.AddInParam("usedtype", 2);
            db.AddInParam("vchtype", VchType);
            db.AddInParam("dUnitRate", 1);
            db.AddInParam("discount", 0);
            db.AddInParam("unit", 0);
            // Currency fields are filled directly: currency 00001, rate 1 and a foreign total
            // equal to the local total.
            db.AddInParam("fctypeid", "00001");
            db.AddInParam("fcrate", 1);
            db.AddInParam("fctotal", discountFee);
            // A smaller insert than detailSql: it has no product, quantity or price columns, only
            // the accounting fields.
            string sql1 = @"INSERT INTO  bakdly 
	                                                                (vchcode,
	                                                                         atypeId,
	                                                                         btypeId,
	                                                                         etypeId,
	                                                                         ktypeId,
	                                                                         total,
	                                                                         ""date"",
	                                                                         usedtype,
	                                                                         vchtype,
                                                                             UnitRate,
                                                                            discount,
                                                                            unit,
                                                                            fctypeid,
                                                                            fcrate,
                                                                            fctotal
                                                                        ) 
                                                                        VALUES(@vchcode,@atypeid,@btypeid,@etypeid,@ktypeid,@total,@date,@usedtype,@vchtype,@dUnitRate,@discount,@unit,@fctypeid,@fcrate,@fctotal)";
            // Returns a message when the insert fails; the header and the goods rows already
            // written stay in place.
            if (!db.ExecSQL(sql1))
            {
                return "导入订单优惠金额出错!";
            }
            return null;
        }
        #endregion

        #region 添加订单收款
        /// <summary>
        /// 添加订单收款
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public override string addOrderPayInfo(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult order)
        {
            //是否静默下载预定金的订单
            if (!ABillImportUtil.ValidateIsDownPayByBiz(cfg, order))
            {
                // Returns null with no row when ABillImportUtil.ValidateIsDownPayByBiz rejects the
                // order.
                return null;
            }
            // Runs with the order's payment name before erpcfg.AtypeId is bound below.
            HH.HHABillHelper.InitAtypeIdByEcName(db, cfg, erpcfg, order.payName);
            db.AddInParam("vchcode", indexId);
            // The account comes from erpcfg.AtypeId, read after the payment-name lookup above.
            db.AddInParam("atypeid", erpcfg.AtypeId);
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            // The payment row's total and foreign total both equal the order's finalFee, at rate
            // 1.
            db.AddInParam("total", order.finalFee.ToDecimalIfNull());
            db.AddInParam("fctotal", order.finalFee.ToDecimalIfNull());
            db.AddInParam("fcrate", 1);
            db.AddInParam("date", order.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd"));
            // usedtype 2, the same as the discount row, so payment and discount rows are told
            // apart only by account.
            db.AddInParam("usedtype", 2);
            db.AddInParam("vchtype", VchType);
            db.AddInParam("dUnitRate", 1);
            db.AddInParam("discount", 0);
            db.AddInParam("unit", 0);
            string sql1 = @"INSERT INTO  bakdly 
	                                                                (vchcode,
	                                                                         atypeId,
	                                                                         btypeId,
	                                                                         etypeId,
	                                                                         ktypeId,
	                                                                         total,
	                                                                         ""date"",
	                                                                         usedtype,
	                                                                         vchtype,
                                                                             UnitRate,discount,unit,
                                                            fctotal,fcrate
                                                                        ) 
                                                                        VALUES(@vchcode,@atypeid,@btypeid,@etypeid,
                    @ktypeid,@total,@date,@usedtype,@vchtype,@dUnitRate,@discount,@unit,@fctotal,@fcrate)";
            // Returns a message on failure and null on success, the same convention as
            // addOrderFee.
            if (!db.ExecSQL(sql1))
            {
                return "导入订单收款金额出错!";
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Gets a cost total from the procedure z_getonepcosttotal for a product, warehouse,
        /// quantity and cost mode. Returns 0 when the procedure reports a negative status.
        /// </summary>
        protected override decimal GetPtypeCostPrice(IDataBase db, string ptypeId, decimal qty, string ktypeId, int costModel)
        {
            //Z_getonepcosttotal

            int returnvalue = 0;
            // Output parameters are bound as ordinary inputs with value 0; their results are read
            // from the row the call returns.
            db.AddInParam("po_returnvalue", returnvalue);

            db.AddInParam("p_szptypeid", ptypeId);
            db.AddInParam("p_szktypeid", ktypeId);
            // Unit 0, empty job number and production date, and batch id 0 or empty, so no
            // particular batch is selected.
            db.AddInParam("p_nucode", 0);
            db.AddInParam("p_dqty", qty);
            db.AddInParam("p_jobnumber", string.Empty);
            db.AddInParam("p_prodate", string.Empty);
            db.AddInParam("p_costmode", costModel);
            db.AddInParam("p_goodsorderid", 0);
            db.AddInParam("p_szgoodsbatchid", string.Empty);

            decimal result = 0;
            db.AddInParam("p_dcosttotal", result);


            // Arguments are passed in the order of the procedure's parameter list, so this order
            // must not change.
            DataRow dr = db.GetDataRow(@"call z_getonepcosttotal(
                        @po_returnvalue,
                        @p_szptypeid,
                        @p_szktypeid,
                        @p_nucode,
                        @p_dqty,
                        @p_jobnumber,
                        @p_prodate,
                        @p_costmode,
                        @p_goodsorderid,
                        @p_szgoodsbatchid,
                        @p_dcosttotal
                        );");
            // The call hands the in/out parameters back as one row.
            returnvalue = dr["po_returnvalue"].ToInt32IfNull();
            // The cost total is read as a decimal; a null value is converted by ToDecimalIfNull().
            result = dr["p_dcosttotal"].ToDecimalIfNull();
            // A negative status means failure, and the cost total it returns is ignored.
            if (returnvalue < 0)
            {
                return 0M;
            }
            else
            {
                return result;
            }
        }

        #region 写入BakDly

        /// <summary>
        /// Copies the goods rows of one voucher into the foreign-currency table when
        /// foreign-currency accounting is on. Returns the empty string when it is off or after a
        /// successful copy, and a message when the copy fails.
        /// </summary>
        public override string addFcBakdly(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, string vchType)
        {
            // The feature counts as on only when a syscon row with this exact name has stats 1;
            // with no such row nothing is copied.
            string fcsql = "select * from syscon where NAME = '启用外币核算' and \"stats\" = 1";
            DataRow dr;
            dr = db.GetDataRow(fcsql);
            if (dr == null)
            {
                return "";
            }
            // Copies only rows with account 0000100001, which covers goods and freight rows, for
            // the given voucher code and type. indexId is an int, so it is put directly into the
            // SQL text.
            fcsql = $@"
                    insert into FcBakdly (
                    vchcode,atypeid,ptypeid,qty,price,total,discountprice,discounttotal,vchtype,""date"",usedtype,
                    taxprice,taxtotal,tax_total,tax,assprice,assdiscountprice,retailprice,
                    costprice,costtotal,feetotal,inprice,intotal,InvoceTotal,fctypeid,fcrate,dlyorder,asstaxprice
                    )
                    select 
                    vchcode,atypeid,ptypeid,qty,price,total,discountprice,discounttotal,vchtype,""date"",usedtype,
                    taxprice,taxtotal,tax_total,tax,assprice,assdiscountprice,retailprice,
                    costprice,costtotal,feetotal,inprice,intotal,InvoceTotal,fctypeid,fcrate,dlyorder,AssTaxPrice
                    from BakDly  where Vchcode={indexId} and Vchtype=@fcVchType  and atypeid='0000100001'";
            // The voucher type comes in as a string and becomes 0 when empty, which then matches
            // only rows with type 0.
            db.AddInParam("fcVchType", vchType.ToInt32IfNullOrEmpty(0));
            // A failed copy returns a message; the bakdly rows stay as they are.
            if (!db.ExecSQL(fcsql))
            {
                return "插入外币失败";
            }
            return "";
        }

        #endregion

        #region 查询订单报表
        /// <summary>
        /// Counts order vouchers per month between two dates, leaving out vouchers whose number
        /// appears in RaldalinNewOrder.
        /// </summary>
        public override Dictionary<string, int> GetAllOrderCountByDateTime(IDataBase db, DateTime start, DateTime end)
        {
            // Groups sale vouchers by month, with both dates inclusive. Vouchers whose number
            // appears as an erpOrderNo in RaldalinNewOrder are left out, so only vouchers not
            // imported by this sync are counted.
            string sql = $@"select to_date(""date"", 'YYYY-MM') as ""date"",COUNT(vchcode) as ""count""
                            from dlyndx a
                            where vchtype = {VchType}
                            and ""date"" >= '{start.ToString("yyyy-MM-dd")}' and ""date"" <= '{end.ToString("yyyy-MM-dd")}'
                            and not exists(select 1 from RaldalinNewOrder where erpOrderNo = a.number )
                            group by to_date(""date"", 'YYYY-MM'); ";
            // Each month appears once because of the GROUP BY, so ToDictionary gets no duplicate
            // keys. The key is the date value as text, and a null count becomes 0.
            return db.GetDataTable(sql).ToDictionary(k => k["date"].ToString(), v => v["count"].ToInt32IfNull(0));
        }
        #endregion

        #region 查询订单信息
        /// <summary>
        /// Runs two queries in one batch. The first returns the lines of the approved, non-red sale
        /// voucher with this number, together with product, unit rate and SKU mapping. The second
        /// returns all stored e-commerce items of the order. Both tables are returned unchanged.
        /// </summary>
        public override OrderCallBackParam GetErpOrderInfoAndEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            //erp订单信息
            string erp_sql = $@"select 
                            a.PtypeId,
                            a.Qty,
                            a.assqty,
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
                            isnull(unit.urate,1) as urate,
                            isnull(unit.unit1,'''') as uname
                        from dlysale a
                        left join ptype p on  a.PtypeId=p.ptypeid
		                left join xw_PtypeUnit unit on a.ptypeid = unit.ptypeid and a.unit = unit.ordid 
                        left join RaldalinProductRelations q on p.prec=q.ErpProductID::int and q.shopID=@shopID
                        where  p.prec=q.ErpProductID::int  and 
                        a.vchcode in(
                        select vchcode from dlyndx where number=@erpBillcode and draft=2 and VchType=11 and redword='F'
                        );";
            // The second statement is appended to the same command text, so the DataSet has two
            // tables, in the order the queries appear.
            erp_sql += $" select * from  RaldalinNewOrderItems where  orderID=@orderId and shopID=@shopID order BY itemID asc,goodsType asc;";

            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            // Table 0 holds the ERP lines and table 1 the e-commerce items; the indexes follow the
            // order of the two statements above.
            DataSet ds = db.GetDataSet(erp_sql);
            //全部订单明细
            return new OrderCallBackParam { ErpDt = ds.Tables[0], ecdt = ds.Tables[1] };
        }

        /// <summary>
        /// 获取订单详情
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="orderId"></param>
        /// <param name="erpOrder"></param>
        /// <returns></returns>
        public override DataTable GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            //erp订单信息
            string erp_sql = $@"select 
                            a.PtypeId,
                            a.Qty,
                            b.prec as Pid,
                            q.EcShopSkuID,
                            case 
                                when a.Pstutas=1 then 1 
                                else 0
                            end AS IsGift,
                            q.OwnerID,
                            0 as itemID
                        from dlysale a
                        left join ptype b on  a.PtypeId=b.ptypeid
                        left join RaldalinProductRelations q on b.prec=q.ErpProductID::int  and q.shopID=@shopID
                        where  b.prec=q.ErpProductID::int  and 
                        a.vchcode in(
                        select vchcode from dlyndx where number=@erpBillcode and draft=2 and VchType=11 and redword='F'
                        )
                        and  q.EcShopSkuID  in(select  goodsID  from  RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID);";

            // Only items with erpQty below qty are returned, and the first query is restricted to
            // SKUs of those items. So lines that are fully matched are dropped from both sides.
            erp_sql += $" select * from  RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID order BY itemID asc,goodsType asc;";

            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            DataSet ds = db.GetDataSet(erp_sql);
            // OrderCallBackUtil.GetOrderItems matches the ERP lines against the remaining items
            // and returns the result table.
            return OrderCallBackUtil.GetOrderItems(new OrderCallBackParam { ErpDt = ds.Tables[0], ecdt = ds.Tables[1] });

        }

        /// <summary>
        /// A variant that does not join the product mapping on the ERP side and returns every line
        /// of the voucher. The item side instead joins RaldalinProductRelations on shop, owner and
        /// SKU to get ErpProductID for matching.
        /// </summary>
        public override DataTable GetEshopOrderDetailItemMulti(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            //erp订单信息
            string erp_sql = $@"select
	                        a.PtypeId,
	                        a.Qty,
	                        b.prec as Pid,
	                        case 
                                when a.Pstutas=1 then 1 
                                else 0
                            end AS IsGift,
	                        0 as itemID
                        from dlysale a
                        left join ptype b on  a.PtypeId=b.ptypeid
                        where a.vchcode in(
	                        select vchcode from dlyndx where number=@erpBillcode and draft=2 and VchType=11 and redword='F'
                        );";
            // The inner join drops items without a product mapping for this shop and owner.
            erp_sql += @" select 
                            a.*,
                            b.ErpProductID 
                        from RaldalinNewOrderItems a
                        inner join RaldalinProductRelations b on a.shopID=b.shopID and a.goodsOwnerID=b.OwnerID and a.goodsID=b.EcShopSkuID
                        where orderID=@orderId and erpQty<qty and a.shopID=@shopID 
                        order BY itemID asc,goodsType asc;";

            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            DataSet ds = db.GetDataSet(erp_sql);
            // Matching is done by GetOrderItemsMulti, not by GetOrderItems.
            return OrderCallBackUtil.GetOrderItemsMulti(new OrderCallBackParam { ErpDt = ds.Tables[0], ecdt = ds.Tables[1] });

        }
        #endregion

        #region 获取需要还原的预付款订单

        /// <summary>
        /// Pages through orders whose payment state needs restoring, using the stored procedure
        /// raldalin_order_pay_state_callback.
        /// </summary>
        public override PageResult<List<RaldalinNewOrder>> GetUnSyncOrderPaystate (IDataBase db, QueryOrderParam param)
        {
            // All filtering and paging are done by the procedure; only the shop, the order number
            // and the page values are passed in.
            db.AddInParam("p_shopId", param.ShopId);
            db.AddInParam("p_orderNo", param.OrderId);
            db.AddInParam("p_pageIndex", param.PageIndex);
            db.AddInParam("p_pageSize", param.PageSize);

            int totalcount;
            // ToEntitiyListForPgSql maps the rows and returns the total row count through its out
            // parameter.
            var qctorders = db.GetDataTableByProc("raldalin_order_pay_state_callback").ToEntitiyListForPgSql<RaldalinNewOrder>(out totalcount);
            // The page count is derived from the total count and the page size by pageHelper.
            var mod = new PageResult<List<RaldalinNewOrder>>
            {
                data = qctorders,
                pageCount = pageHelper.getPageCount(totalcount, param.PageSize),
                pageSize = param.PageSize,
                rowCount = totalcount,
            };

            return mod;
        }

        #endregion


        #region 查询需要同步到的订单
        /// <summary>
        /// 查询需要同步的订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {
            // The shop config is loaded here so that extra columns can be added from its ExtInfo
            // settings.
            var cfg = new RaldalinDal().GetRaldalinConfig(db, shopId.ToString());
            string strField = "";
            
            // Without config or ExtInfo entries, no extra columns are selected.
            if (cfg != null && cfg.ExtInfo != null && cfg.ExtInfo.Count > 0)
            {
                strField= getFiled(cfg.ExtInfo);
            }
            //发生错误的次数操作六次则不再重试
            string time = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // Picks unsynced orders whose ERP voucher is approved (draft 2), with fewer than 6
            // failures and a next-sync time that has passed, newest first, at most 500. The
            // Xw_ndxVsf join adds no fixed columns; only the configured extra columns can use it.
            string sql = $@" select orderID,erpOrderNo,issync,b.ktypeid as storageID,a.AssignId,a.parentOrderId{strField}
                            from  RaldalinNewOrder a 
                            left join dlyndx b on a.erpOrderNo=b.Number and b.VchType={VchType}
                            LEFT JOIN Xw_ndxVsf x ON b.Vchcode=x.Vchcode AND b.VchType=x.vchtype
                            where a.issync=0 and b.draft=2 
                                   and a.shopId={shopId}
                                   and a.faileCount<6 and a.NextSyncTime<='{time}' 
                             order by a.id desc limit 500;";
            // Rows are mapped by column name, so the extra columns must be aliased as
            // ErpdlyCorpcode and ErpWaybillcode to reach the entity.
            return db.GetEntityList<RaldalinNewOrder>(sql);
        }

        //物流信息设置读取
        private string getFiled(List<RaldalinExtConfig> extConfig)
        {
            // Builds a SELECT fragment from two configured column expressions, each starting with
            // a comma. For example, setting only the carrier field to fieldA gives ",fieldA as
            // ErpdlyCorpcode ", and with neither set the result is empty.
            var s = "";

            var erpDlyCorpFlds = extConfig.Find(x => x.KeyWord == EnumIdentification.ErpLogisticsBodyNumbersFldName.ToString())?.KeyValue;
            if(!string.IsNullOrEmpty(erpDlyCorpFlds))
            {
                // The configured value is put into the SQL text as it is, so it must be a valid
                // column expression for the GetUnSyncList query.
                s += "," + erpDlyCorpFlds + " as ErpdlyCorpcode ";
            }
            var wayBillFlds = extConfig.Find(x => x.KeyWord == EnumIdentification.ErpLogisticsSingularNumbersFldName.ToString())?.KeyValue;

            if (!string.IsNullOrEmpty(wayBillFlds))
            {
                s += "," + wayBillFlds + " as ErpWaybillcode ";
            }
            return s;
        }

        /// <summary>
        /// Returns one page of cancelled orders of a shop with the draft state of their ERP
        /// voucher. It throws ArgumentNullException when the query is null and also when shopId is
        /// 0 or below.
        /// </summary>
        public override PageResult<List<RaldalinNewOrder>> GetCancelList(IDataBase db, QueryPageParam query)
        {
            if (query == null || query.shopId <= 0)
            {
                throw new ArgumentNullException("query");
            }
            // The join matches on voucher number alone, without a voucher-type filter. Erpdraft is
            // null when no voucher exists.
            string sql = $@"select a.orderID,a.erpOrderNo,a.issync,a.finalFee,a.dlyfee,b.draft as Erpdraft,a.updateTime
                            from RaldalinNewOrder a 
                            left join Dlyndx b on a.erpOrderNo = b.Number
                            where a.shopId={query.shopId} and a.isCancel=1";
            // A keyword narrows the list to one exact order id, bound as a parameter.
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                sql += " and a.orderID=@orderID";
                db.AddInParam("orderID", query.keyword);
            }
            // The query is wrapped as the derived table y so that the paging helper can select,
            // sort and count on it.
            db.AddSelect("("+sql+") y", "y.orderID");
            db.PageSize = query.pageSize;
            // Newest updates come first.
            db.SortColumnNames = "y.updateTime desc";
            int recordCount = 0, pageCount = 0;
            // The helper fills in the record count and page count used in the result.
            List<RaldalinNewOrder> orders = db.GetResultToTable(query.pageIndex,out recordCount, out pageCount).ToEntitiyList<RaldalinNewOrder>();
            return new PageResult<List<RaldalinNewOrder>>()
            {
                data = orders,
                pageCount = pageCount,
                pageSize = query.pageSize,
                rowCount = recordCount
            };
        }

        /// <summary>
        /// 删除订单【草稿状态的删除】 
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            // Deletes the draft voucher of a non-cancelled order inside one transaction; returns
            // true when nothing matches, false when the voucher is not a draft, and false after any
            // exception.
            try
            {
                // The lookup and the deletes share one transaction, so either both deletes are
                // committed or neither is.
                db.BeginTransaction();
                // Matches only non-cancelled orders of this shop that have a draft voucher of the
                // sale type. An order without a draft voucher therefore gets no row.
                string sql = $@"select a.orderID,a.erpOrderNo,issync,b.draft,b.vchcode
                            from RaldalinNewOrder a
                            left join dlyndx b on a.erpOrderNo = b.Number
                            where a.isCancel = 0  and b.draft=1  and b.Vchtype={VchType} and a.shopId = {cfg.shopID} and a.orderID=@a_orderID";
                db.AddInParam("a_orderID", order.orderID);
                DataRow row = db.GetDataRow(sql);
                // No matching draft is treated as success: the transaction is rolled back and true
                // is returned.
                if (row == null)
                {
                    //在订单表查询不到
                    db.RollbackTransaction();
                    return true;
                }

                //红盖蓝单不能删
                if (row["draft"].ToInt32IfNull(0) != 1)
                {
                    db.RollbackTransaction();
                    return false;
                }
                if (row["draft"].ToInt32IfNull(0) == 1)
                {
                    // Detail rows are deleted before the header, and both deletes require draft 1
                    // and the sale type.
                    sql = $@"delete from bakdly where vchcode in (select Vchcode from DlyNdx where Vchcode=@Vchcode and draft=1 and VchType={VchType});
                        delete from DlyNdx where Vchcode=@Vchcode and draft=1 and VchType={VchType}";
                    // The voucher code is read from the lookup row and bound as a 64-bit value.
                    db.AddInParam("Vchcode", row["Vchcode"].ToInt64IfNull(0));
                    // The result of ExecSQL is not checked; only an exception takes the rollback
                    // path.
                    db.ExecSQL(sql);    
                }
                
                // The commit happens only after the deletes, inside the try block.
                db.CommitTransaction();
            }
            catch (Exception ex)
            {
                // Errors are logged and rolled back, and the method returns false.
                writeLog("删除草稿失败", ex);
                // The transaction is rolled back after logging, and the method returns false.
                db.RollbackTransaction();
                return false;
            }
            // Reached only after a commit.
            return true;

        }

        /// <summary>
        /// Gets the order state used for import from OrderImportUtil, then passes it with the shop
        /// id to the procedure raldalin_get_ex_order_repair_list.
        /// </summary>
        public override List<RaldalinNewOrder> GetRepairList(IDataBase db, int shopId)
        {
            var orderState = OrderImportUtil.GetImportOrderState(db, shopId);

            db.AddInParam("shopId", shopId);
            db.AddInParam("orderState",orderState);
            return db.GetDataTableByProc("raldalin_get_ex_order_repair_list").ToEntitiyList<RaldalinNewOrder>();
        }

        /// <summary>
        /// Same inputs as GetRepairList, but uses the procedure raldalin_get_order_repair_list.
        /// </summary>
        public override List<RaldalinNewOrder> GetRepairSaleOrderList (IDataBase db, int shopId)
        {
            var orderState = OrderImportUtil.GetImportOrderState(db, shopId);

            db.AddInParam("shopId", shopId);
            db.AddInParam("orderState", orderState);
            return db.GetDataTableByProc("raldalin_get_order_repair_list").ToEntitiyList<RaldalinNewOrder>();
        }
        #endregion
        #region 退货单
        /// <summary>
        /// 封装单据到ERP
        /// </summary>
        /// <returns></returns>
        ///
        public override int addReturnedOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, returnedOrderListResult index)
        {

            // The return voucher number is generated from the return id and the shop id, so the
            // duplicate check below can find a voucher that was imported earlier.
            string billcode = OrderImportUtil.getTH_ErpNumber(index.returnedOrderID, cfg.shopID);

            //判断单据是否已导入ERP
            DataTable dt = ExistsBill(db, billcode, returnedBilltype.ToString());
            // Returns -1 when a voucher with this number and type 45 already exists, the same rule
            // as addOrderIndex.
            if (dt != null && dt.Rows.Count > 0)
            {
                //单据已经存在   
                return -1;
            }

            // Unlike the sale-order header, this insert has no ktypeid2 or DeptId column.
            // RETURNING is appended the same way to get the new vchcode.
            string sql = @"INSERT INTO DlyNdx (date,Number,VchType,summary,comment,btypeid,etypeid,ktypeid,
	                                                             ifcheck,checke,period,accounte,inputno,draft,DefDiscount,redword,
	                                                             GatheringDate,Total,YearPeriod)
                                           VALUES(
		                                               @BillDate,@BillCode,@BillType,@Explain,@comment,@BtypeId,@EtypeId,@Ktypeid,
		                                               @ifcheck,@Checke,@Period,@accounte,@inputno,@draft,@DefDiscount,@RedWord,
		                                               @checkTime,@totalmoney,@nYearPeriod
                                                 )";
            sql += "RETURNING vchcode;";
            db.AddInParam("BillCode", billcode);
            db.AddInParam("BillDate", index.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd"));
            db.AddInParam("BillType", returnedBilltype);

            // The return description becomes the summary, shortened to 250 through
            // SubOrderCommentLength, while the comment from SaleReturnUtil is capped at 255.
            db.AddInParam("Explain", SubOrderCommentLength(index.description, 250));

            var comment = SaleReturnUtil.GetCommentStr(index, cfg, 255);
            db.AddInParam("comment", comment);
            db.AddInParam("BtypeId", erpcfg.BTypeId);
            db.AddInParam("EtypeId", erpcfg.ETypeId);
            db.AddInParam("Ktypeid", erpcfg.KTypeId);

            // Return headers get checke 00001 and ifcheck f, while sale headers bind both as empty
            // strings.
            db.AddInParam("Checke", "00001");
            db.AddInParam("Period", 0);
            db.AddInParam("RedWord", "F");
            db.AddInParam("draft", 1);
            // The header total is the sum of the returned items' totals; for example, items of
            // 20.00 and 15.50 give 35.50.
            decimal? fTotal = index.returnedItems.Sum(e => e.returnedTotal.ToDecimal());
            db.AddInParam("totalmoney", fTotal == null ? 0 : fTotal);
            db.AddInParam("accounte", "");
            db.AddInParam("DefDiscount", 0);
            db.AddInParam("ifcheck", "f");
            // GatheringDate is the import date, not the return's createTime.
            db.AddInParam("checkTime", DateTime.Now.ToString("yyyy-MM-dd"));
            db.AddInParam("inputno", erpcfg.ETypeId);
            db.AddInParam("nYearPeriod", 1);
            // Returns the new vchcode, or 0 when the insert returns nothing convertible.
            return db.ExecSQLReturnObj(sql).ToInt32IfNull(0);

        }

        /// <summary>
        /// Inserts one bakdly row per returned item under the return header. Returns the empty
        /// string on success and a message for the first failed line; earlier rows stay in place.
        /// </summary>
        public override string addReturnedOrderDetail(
            IDataBase db,
            RaldalinConfig cfg,
            RaldalinConfigErp erpcfg,
            int indexId,
            List<returnedItemsResult> details,
            DateTime BillDate)
        {
            // Account 0000100001 and usedtype 1 are fixed in the SQL text, the same values goods
            // lines of sale orders use.
            string sql = @"INSERT INTO bakdly (date,vchcode,atypeid,btypeid,ptypeid,ktypeid,qty,price,total,comment,
	                                               TaxPrice,TaxTotal,Tax,VchType,usedtype,tax_total,discounttotal,AssQty,AssPrice,
	                                               AssDiscountPrice,AssTaxPrice,UnitRate,unit,PStutas)
                                    VALUES
	                                      (
		                                   @DATE,@billNumberID,'0000100001',@btypeid,@ptypeid,@KTypeID,@qty,@SalePrice,@total,@comment,
		                                   @TaxPrice,@TaxTotal,@Tax,@VchType,'1',@tax_total,@discounttotal,@AssQty,@AssPrice,
		                                   @AssDiscountPrice,@AssTaxPrice,@UnitRate,@unit,@PStutas)";

            // All SKU ids are collected first so that product mappings are loaded with a single
            // call.
            List<string> list = details.Select(x => { return x.skuId; }).ToList();

            PtypeQuery ptypeQuery = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, new QueryPtypeParam() { shopID = cfg.shopID, skuIds = list });
            for (int i = 0, c = details.Count; i < c; i++)
            {

                // HHSaleBackDetailHelper works out the product id, quantities, prices and units of
                // the line from the mappings loaded above.
                var salebackHelper = new HHSaleBackDetailHelper(cfg, erpcfg, details[i], ptypeQuery);
                db.AddInParam("billNumberID", indexId);
                db.AddInParam("ptypeid", salebackHelper.ptypeId);
                // Return lines are dated with the current date, not with the BillDate parameter.
                db.AddInParam("date", DateTime.Now.ToString("yyyy-MM-dd"));
                db.AddInParam("qty", salebackHelper.qty);
                db.AddInParam("SalePrice", salebackHelper.Price);

                db.AddInParam("total", salebackHelper.Money);

                db.AddInParam("comment", salebackHelper.comment);
                db.AddInParam("TaxPrice", salebackHelper.TaxedPrice);
                // TaxTotal and Tax are always 0 for return lines, while tax_total takes the
                // helper's taxed amount.
                db.AddInParam("TaxTotal", 0);
                db.AddInParam("tax_total", salebackHelper.TaxedMoney);

                db.AddInParam("Tax", 0);
                // Every return line uses the default warehouse and customer from the ERP config.
                db.AddInParam("KTypeID", erpcfg.KTypeId);
                db.AddInParam("btypeid", erpcfg.BTypeId);
                // Rows get the return voucher type 45, the same as their header.
                db.AddInParam("VchType", returnedBilltype);

                db.AddInParam("discounttotal", salebackHelper.disMoney);
                db.AddInParam("AssQty", salebackHelper.MQty);
                db.AddInParam("AssPrice", salebackHelper.MPrice);
                db.AddInParam("AssDiscountPrice", salebackHelper.MdisPrice);
                db.AddInParam("AssTaxPrice", salebackHelper.MTaxedPrice);

                db.AddInParam("UnitRate", salebackHelper.unitRate);
                db.AddInParam("PStutas", salebackHelper.nPstatus);
                db.AddInParam("unit", salebackHelper.unitId.ToInt32IfNullOrEmpty(0));

                // A failed insert stops the loop and returns a message with the SKU name.
                if (!db.ExecSQL(sql))
                {
                    return "导入退货单明细失败【" + details[i].skuName + "】";
                }

            }
            return "";
        }

        /// <summary>
        /// 同步退货单状态
        /// </summary>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public override List<RaldalinReturnedOrder> SyncReturnedOrderStatus(RaldalinConfig cfg)
        {
            // Opens its own connection for the shop instead of taking one from the caller.
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            // Lists unsynced returns whose ERP voucher is approved (draft 2). The voucher's
            // warehouse is mapped to the shop's storage id through Stock and
            // RaldalinStorageRelations, and the id is '0' when there is no mapping.
            string sql = $@"select a.ID,returnedOrderID,erpReturnedOrderID,issync,
                            COALESCE((select cast(ecshopStorageID as varchar(200)) from RaldalinStorageRelations where shopId={cfg.shopID} and ErpStorageID=
                            (select krec from Stock where ktypeid=b.ktypeid)),'0') as returnStorageID      
                            from  RaldalinNewReturnedOrder a 
                            left join DlyNdx b on a.erpReturnedOrderID=b.Number
                            where a.issync=0 and b.draft=2 and a.shopId={cfg.shopID} ";
            // Rows are mapped by column name into RaldalinReturnedOrder, including
            // returnStorageID.
            return db.GetEntityList<RaldalinReturnedOrder>(sql);
        }

        /// <summary>
        /// 审核订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="billCode"></param>
        /// <param name="billId"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public override void toPass(IDataBase db, RaldalinConfig cfg, string billCode, int billId, OrderIndexResult order)
        {
            //红冲已审核的单据前置	默认 默认（以系统设置为准）
            isPassBill(cfg);
        }

        #endregion

    }
}
