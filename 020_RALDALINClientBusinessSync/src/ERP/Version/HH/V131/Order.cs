/*
 * Writes an e-commerce order into the ERP's bill tables. addOrderIndex inserts one header row into
 * Dlyndx and returns its identity value. That value comes back as indexId to addOrderDetail,
 * addOrderDetailDlyFee and addOrderPayInfo, which all insert rows into bakdly with it as vchcode,
 * so the header must be written first. Goods lines and the delivery-fee line share the detailSql
 * statement and bind the same parameter names. The payment line uses its own shorter insert. Each
 * step reports failure as a non-empty message and stops, leaving rows it has already written in
 * place.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V131
{
    /// <summary>
    /// Overrides the V130 behaviour for the header, goods lines, delivery-fee line and payment
    /// line. VchType and ExistsBill come from the base class.
    /// </summary>
    public class Order : V130.Order
    {
        /// <summary>
        /// 导入订单主表信息
        /// </summary>
        public override int addOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, string ErpOrderNo = "" )
        {
            // A bill number passed in by the caller wins; otherwise one is derived from the
            // platform order id and shop id.
            var erpNumber = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                erpNumber = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);;
            }
            //先查一下is有这个单
            var dtClient = this.ExistsBill(db, erpNumber, VchType);
            if (dtClient != null && dtClient.Rows.Count > 0)
            {
                // -1 means the bill already exists, and no row is written. Callers must not treat
                // it as a vchcode.
                return -1;
            }

            // Header insert. Column values come from the erpcfg defaults plus order dates and
            // totals; the statement does not bind item data.
            var detailCmdText = @"INSERT INTO [Dlyndx] 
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
	                                                     [GatheringDate],
	                                                     [Total],
	                                                     [YearPeriod],
	                                                     [DeptId]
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
                                                    );";

            // The appended select makes the batch return the identity value generated for the new
            // Dlyndx row. ExecSQLReturnObj reads it as its scalar result.
            detailCmdText += "select @@IDENTITY;";
            // Bill date is the order creation time formatted as yyyy-MM-dd.
            db.AddInParam("Date", index.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd"));
            db.AddInParam("Number", erpNumber);
            db.AddInParam("VchType", VchType);
            string summary = "366ec:";
            // The summary text is built from the order and config, with 255 passed as the length
            // limit.
            summary = OrderImportUtil.GetCommentStr(index, cfg, 255);
            db.AddInParam("Date", index.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd"));
            db.AddInParam("Number", erpNumber);
            db.AddInParam("VchType", VchType);
            db.AddInParam("Summary", summary);
            db.AddInParam("Comment", OrderImportUtil.SubOrderCommentLength(index.buyerMemo, 255));
            // Customer, employee, warehouse and department ids all come from the ERP config rather
            // than from the order.
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            db.AddInParam("DeptId", erpcfg.DTypeId);
            // Secondary warehouse, check and accounting fields are left empty. Period is "0" and
            // YearPeriod is 1, the same values the line inserts below use.
            db.AddInParam("ktypeid2", "");
            db.AddInParam("ifcheck", "");
            db.AddInParam("checke", "");
            db.AddInParam("Period", "0");
            db.AddInParam("accounte", "");
            // The input operator is set to the same employee id as etypeid.
            db.AddInParam("inputno", erpcfg.ETypeId);
            // draft is 1 and redword is "F", matching the literal 'F' written into every detailSql
            // line.
            db.AddInParam("draft", 1);
            db.AddInParam("DefDiscount", 0);
            db.AddInParam("redword", "F");
            // The gathering date is the order creation date, falling back to the current date when
            // createTime is empty.
            db.AddInParam("szGatheringDate", index.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd"));
            // The header total is computed by HHOrderIndexHelper from the order and both configs
            // rather than summed from the lines inserted later.
            HHOrderIndexHelper helper = new HHOrderIndexHelper(cfg, erpcfg, index);
            decimal total = helper.total;
            db.AddInParam("Total", total);
            db.AddInParam("YearPeriod", 1);
            // The generated header key is converted to int and returned; callers pass it on as
            // indexId.
            return db.ExecSQLReturnObj(detailCmdText).ToInt32IfNull();
        }

        /// <summary>
        /// Shared line insert used by addOrderDetail and addOrderDetailDlyFee. Both must bind every
        /// parameter named here, including the d/n-prefixed names such as dAssQty, nCostMode,
        /// nPstatus and dpgholInqty.
        /// </summary>
        public override string detailSql
        {
            get
            {
                // redword is written as the literal 'F' rather than bound. The batch columns
                // (Blockno, goodsorderID, ProDate, UsefulEndDate, GoodsBatchID) are filled from
                // stock batch lookups.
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

        /// <summary>
        /// 导入订单明细
        /// </summary>
        public override string addOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg,
           int indexId, List<OrderDetailResult> details, DateTime BillDate, int lastTimeColRowNum = 0)
        {
            // Returns "" when every line is inserted. Otherwise it returns a message naming the
            // first line that failed; later lines are not attempted.
            RaldalinDal dal = new RaldalinDal();
            var detailCmdText = this.detailSql;

            // Warehouse mappings for all lines are loaded once up front and reused by GetKType
            // inside the loop.
            List<RaldalinStorageRelations> listStorageRelations = OrderImportUtil.GetKTypeList(db, cfg, details);

            // ERP product ids and unit data for every line's SKU are fetched in one call. The loop
            // then filters this table per SKU.
            PtypeQuery ptypes = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details);
		
            // The stock interface is resolved once per call and queried for batch info on each
            // line.
            var stockInterface = SyncFactory.GetStock(cfg.shopID.ToString());
		
            for (int i = 0, j = details.Count; i < j; i++)
            {
                var _row1 = ptypes.ptype.FilterDataTable("EcShopSkuID='" + details[i].skuId + "'");
                // An empty string stands for "no mapping found" when the SKU has no row in the
                // product table.
                var ptypeid = (_row1 == null || _row1.Rows.Count == 0) ? "" : _row1.Rows[0]["ptypeid"].ToString();
                // Empty, "-1" and "-2" are all treated as unmapped. The import stops with a
                // message naming the SKU, and lines already inserted stay in place.
                if (string.IsNullOrEmpty(ptypeid) || ptypeid == "-1" || ptypeid == "-2")
                {
                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";
                }

                // Each line picks its warehouse from its own StorageId through the storage
                // relations, so lines of one order can land in different warehouses.
                var ktypeId = OrderImportUtil.GetKType(cfg, erpcfg, listStorageRelations, details[i].StorageId);
                // HHOrderTaxHelper derives quantity, unit, discount, taxed and untaxed prices and
                // amounts for the line; the values bound below are read from it.
                HHOrderTaxHelper detailHelper = new HHOrderTaxHelper(ptypeid, details[i], 0, cfg, ptypes.ptypeUnits);
                // When the helper has no barcode, the barcode column of the matched product row is
                // used. That row always exists here because unmapped SKUs returned earlier.
                detailHelper.UBarCode = string.IsNullOrEmpty(detailHelper.UBarCode)?_row1.Rows[0]["barCode"].ToString():detailHelper.UBarCode;

                
                // The batch is looked up by product and warehouse, so the line carries the batch
                // number, production and expiry dates of whatever batch the stock interface
                // reports.
                QueryGoodsBatchParam param = new QueryGoodsBatchParam();
                param.cfg = cfg;
                param.ptypeId = ptypeid;
                param.ktypeId = ktypeId;
                var goodsBatch = stockInterface.GetGoodsBatchInfo(db, param);
		
                // An empty goods order id is stored as "0", while the other batch fields are
                // passed through as returned.
                db.AddInParam("goodsorderID", string.IsNullOrEmpty(goodsBatch.GoodsOrderID) ? "0" : goodsBatch.GoodsOrderID);
                db.AddInParam("Blockno", goodsBatch.JobNumber);
                db.AddInParam("ProDate", goodsBatch.OutFactoryDate);
                db.AddInParam("UsefulEndDate", goodsBatch.UsefulEndDate);
                db.AddInParam("GoodsBatchID", goodsBatch.GoodsBatchID);
			
			
			
                // vchcode ties this line to the header row created by addOrderIndex.
                db.AddInParam("vchcode", indexId);
                db.AddInParam("atypeid", "0000100001");
                db.AddInParam("btypeid", erpcfg.BTypeId);
                db.AddInParam("etypeid", erpcfg.ETypeId);
                db.AddInParam("ktypeid", ktypeId);
                db.AddInParam("ktypeid2", "");
                db.AddInParam("PtypeId", ptypeid);//规格型号
                db.AddInParam("UBarCode", detailHelper.UBarCode);
                db.AddInParam("Qty", detailHelper.qty);
                db.AddInParam("discount", detailHelper.disCount);//折扣
                db.AddInParam("DiscountPrice", detailHelper.disPrice);
                db.AddInParam("CostTotal", 0);
                db.AddInParam("CostPrice", 0);
                db.AddInParam("Price", detailHelper.Price);//单价
                db.AddInParam("total", detailHelper.Money);//金额
                db.AddInParam("TaxPrice", detailHelper.TaxedPrice);//含税单价
                db.AddInParam("TaxTotal", detailHelper.TaxMoney);//含税金额
                db.AddInParam("Tax_total", detailHelper.TaxedMoney);
                db.AddInParam("tax", detailHelper.tax);
                db.AddInParam("Comment", detailHelper.comment);
                db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));

                // usedtype 1 marks goods lines; the payment line in addOrderPayInfo uses 2.
                db.AddInParam("usedtype", 1);
                db.AddInParam("period", "0");
                db.AddInParam("discounttotal", detailHelper.disMoney);
                db.AddInParam("dAssQty", detailHelper.MQty);
                db.AddInParam("dAssPrice", detailHelper.MPrice);
                db.AddInParam("dAssDiscountPrice", detailHelper.MdisPrice);
                db.AddInParam("dAssTaxPrice", detailHelper.MTaxedPrice);
                db.AddInParam("dUnitRate", detailHelper.unitRate);
                db.AddInParam("vchtype", VchType);
                db.AddInParam("nCostMode", 0);
                db.AddInParam("unit", detailHelper.unitId);
                // nPstatus is 1 when productType is "1" or the platform price converts to zero,
                // and 0 otherwise. For example, a line priced "0.00" gets 1 even with productType
                // "0".
                db.AddInParam("nPstatus", (details[i].productType == "1" ||  details[i].price.ToDecimal() == 0)  ? 1 : 0);
                db.AddInParam("nYearPeriod", 1);
                db.AddInParam("SideQty", 0);
                db.AddInParam("pgholqty", 0);
                db.AddInParam("dpgholInqty", 0);
                db.AddInParam("RetailPrice", detailHelper.RetailPrice);

                // On a failed insert the loop stops at this line, and the message names its SKU.
                if (!db.ExecSQL(detailCmdText))
                {
                    return "导入订单明细失败【" + details[i].skuName + "】";
                }
            }

            // An empty string signals success to the caller.
            return "";
        }

        /// <summary>
        /// Adds the delivery fee as one extra bakdly line on the same voucher, using the fee
        /// product and the default warehouse from erpcfg.
        /// </summary>
        public override string addOrderDetailDlyFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult index, DateTime BillDate)
        {
            decimal erpFee = index.dlyFee.ToDecimalIfNull();
            // No fee line is written when there is no extended config, when its dlyFeePrec setting
            // is empty, or when the fee is zero or negative. Each case returns "" as success.
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec) || erpFee <= 0)
            {
                return "";
            }

            //获取该商品的批次
            QueryGoodsBatchParam param = new QueryGoodsBatchParam();
            param.cfg = cfg;
            // The fee product id and the default warehouse decide which batch is looked up, just
            // as ptypeid and ktypeId do for goods lines.
            param.ptypeId = erpcfg.DlyFeePTypeId;
            param.ktypeId = erpcfg.KTypeId;
            var goodsBatch = SyncFactory.GetStock(cfg.shopID.ToString()).GetGoodsBatchInfo(db, param);

            // Batch fields are bound under the same names as in addOrderDetail, because both use
            // detailSql.
            db.AddInParam("goodsorderID", string.IsNullOrEmpty(goodsBatch.GoodsOrderID) ? "0" : goodsBatch.GoodsOrderID);
            db.AddInParam("Blockno", goodsBatch.JobNumber);
            db.AddInParam("ProDate", goodsBatch.OutFactoryDate);
            db.AddInParam("UsefulEndDate", goodsBatch.UsefulEndDate);
            db.AddInParam("GoodsBatchID", goodsBatch.GoodsBatchID);

            db.AddInParam("vchcode", indexId);
            db.AddInParam("atypeid", "0000100001");
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            db.AddInParam("ktypeid2", "");
            db.AddInParam("PtypeId", erpcfg.DlyFeePTypeId);//规格型号
            string PBarcode ="";
            db.AddInParam("UBarCode", PBarcode);
            // The fee is one unit at full price. For a fee of 12.50, Qty=1 and discount=1, and
            // DiscountPrice, Price, total, TaxPrice, TaxTotal, Tax_total, discounttotal and the
            // assist prices are all 12.50.
            db.AddInParam("Qty", 1);
            db.AddInParam("discount", 1);//折扣
            db.AddInParam("DiscountPrice", erpFee);
            db.AddInParam("CostTotal", 0);
            db.AddInParam("CostPrice", 0);
            db.AddInParam("Price", erpFee);//单价
            db.AddInParam("total", erpFee);//金额

            // Tax is fixed at zero, so the taxed price and amount equal the fee itself.
            decimal taxedPrice = 0.00M;
            decimal taxedMoney = 0.00M;
            string _tax = "0";
            taxedPrice = erpFee;
            taxedMoney = erpFee;
            db.AddInParam("TaxPrice", taxedPrice);//含税单价
            db.AddInParam("TaxTotal", taxedMoney);//含税金额
            db.AddInParam("Tax_total", taxedMoney);
            // The "0" tax percentage divided by 100 is formatted as "0.00".
            db.AddInParam("tax", (decimal.Parse(_tax) / 100).ToString("0.00"));
            db.AddInParam("Comment", "");
            db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));

            db.AddInParam("usedtype", 1);
            db.AddInParam("period", "0");
            // discounttotal is the full fee, since a discount of 1 leaves the amount unchanged.
            db.AddInParam("discounttotal", erpFee);
            db.AddInParam("dAssQty", 1);
            db.AddInParam("dAssPrice", erpFee);
            db.AddInParam("dAssDiscountPrice", erpFee);
            db.AddInParam("dAssTaxPrice", taxedPrice);
            db.AddInParam("dUnitRate", 1);
            db.AddInParam("vchtype", VchType);
            db.AddInParam("nCostMode", 0);
            db.AddInParam("unit", 0);
            // Because fees of zero or less returned earlier, erpFee is positive here and nPstatus
            // binds 0.
            db.AddInParam("nPstatus", erpFee == 0 ? 1 : 0);
            db.AddInParam("nYearPeriod", 1);
            db.AddInParam("SideQty", 0);
            db.AddInParam("pgholqty", 0);
            db.AddInParam("dpgholInqty", 0);
            decimal RetailPrice = 0;
            db.AddInParam("RetailPrice", RetailPrice);
            
            // Reuses detailSql, so every parameter bound above must match its placeholders.
            if (!db.ExecSQL(detailSql))
            {
                return "导入订单明细运费失败";
            }

            return "";
        }

        /// <summary>
        /// Records the buyer's payment as a financial line on the voucher. Success and a skipped
        /// payment both return null, and a failed insert returns a message.
        /// </summary>
        public override string addOrderPayInfo(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult order)
        {
            // Payment is only written when ABillImportUtil accepts this order and config.
            // Otherwise nothing is inserted and null is returned.
            if(!ABillImportUtil.ValidateIsDownPayByBiz(cfg, order)) {
                return null;
            }

            // Runs before erpcfg.AtypeId is read below and is given erpcfg together with the
            // order's payment name.
            HHABillHelper.InitAtypeIdByEcName(db, cfg, erpcfg, order.payName);
            //订单导到进销存会收款， 自动用这个语句收款
            db.AddInParam("vchcode", indexId);
            db.AddInParam("atypeid", erpcfg.AtypeId);
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            // Both the amount and the foreign-currency amount are the order's finalFee, with a
            // rate of 1, so the two columns always match.
            db.AddInParam("total", order.finalFee);
            db.AddInParam("fctotal", order.finalFee);
            db.AddInParam("fcrate", 1);
            db.AddInParam("date", order.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd"));
            // usedtype 2 separates this payment line from the goods and fee lines, which use 1.
            db.AddInParam("usedtype", 2);
            db.AddInParam("vchtype", VchType);
            db.AddInParam("dUnitRate", 1);
            db.AddInParam("discount", 0);
            db.AddInParam("unit", 0);

            //插入财务明细
            string yingfuDetailCmd = @"INSERT INTO  [bakdly] 
	                                                                ([vchcode],
	                                                                         [atypeId],
	                                                                         [btypeId],
	                                                                         [etypeId],
	                                                                         [ktypeId],
	                                                                         [total],
	                                                                         [date],
	                                                                         [usedtype],
	                                                                         [vchtype],
                                                                             [UnitRate],discount,unit,
                                                            fctotal,fcrate
                                                                        ) 
                                                                        VALUES(@vchcode,@atypeid,@btypeid,@etypeid,
                    @ktypeid,@total,@date,@usedtype,@vchtype,@dUnitRate,@discount,@unit,@fctotal,@fcrate)";
            // The short insert writes only the account, party, warehouse, amount, date and unit
            // columns, so the other bakdly columns get whatever the table supplies.
            if (!db.ExecSQL(yingfuDetailCmd))
            {
                return "导入订单收款金额出错!";
            }
            // null means success here, unlike the "" that the line methods return.
            return null;
        }
    }
}
