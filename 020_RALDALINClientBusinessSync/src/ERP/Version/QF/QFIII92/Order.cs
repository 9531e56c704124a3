/*
 * Writes a returned shop order into the ERP as a bill. Gp_InsertBillIndex creates the bill header
 * and hands back a value, and addReturnedOrderDetail then inserts one SaleBill row per returned
 * item under the indexId it is given. When the return is linked to an original order, batch, cost
 * and expiry data are reused from that sale. Separately, GetErpOrderCustomFields reads the ten
 * custom field columns of given bills after translating each bill type through Config.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Version.QF.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII92
{
    public class Order : global::RALDALIN.Client.Business.Sync.ERP.Version.QF.Base.Order
    {
        /// <summary>
        /// Builds the bill number from the returned order ID and shop ID, then inserts a bill
        /// header of type returnedBilltype through Gp_InsertBillIndex. It returns the procedure's
        /// return value, the kind of ID that addReturnedOrderDetail takes as indexId. It returns -1
        /// without writing when a bill with that number and type already exists, so syncing the
        /// same return again adds no second header.
        /// </summary>
        public override int addReturnedOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, returnedOrderListResult index)
        {
            var returnBillCode = OrderImportUtil.getTH_ErpNumber(index.returnedOrderID, cfg.shopID);
            // ExistsReturnBill looks the bill up by both code and type; a null table or a table
            // with zero rows counts as not yet imported.
            var dt = ExistsReturnBill(db, returnBillCode, returnedBilltype);
            if (dt != null && dt.Rows.Count > 0)
            {
                // -1 is a duplicate marker, not a failure: nothing has been added to db and no
                // procedure has run at this point.
                return -1;
            }
            // BillDate keeps only the yyyy-MM-dd part of createTime, while MoneyDate below gets
            // the full value.
            db.AddInParam("BillDate", index.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd"));
            db.AddInParam("BillCode", returnBillCode);

            db.AddInParam("BillType", returnedBilltype);
            var comment = SaleReturnUtil.GetCommentStr(index, cfg, 255);
            db.AddInParam("Comment", comment);
            db.AddInParam("ARec", 0);
            // The IDs from erpcfg fill these columns; ETypeId is reused below for CheckE, BillE
            // and LoginUserID.
            db.AddInParam("BREc", erpcfg.BTypeId);
            db.AddInParam("ERec", erpcfg.ETypeId);
            db.AddInParam("KRec", erpcfg.KTypeId);
            db.AddInParam("KRec2", 0);
            db.AddInParam("CheckE", erpcfg.ETypeId);
            db.AddInParam("ifchecked", 0);
            db.AddInParam("BillE", erpcfg.ETypeId);
            // TotalMoney and jsyetotal both come from the order's returnedFee, not from summing
            // item totals. TotalQty is summed from the items: quantities "2" and "3" give 5.
            db.AddInParam("TotalMoney", index.returnedFee);
            db.AddInParam("TotalQty", index.returnedItems.Sum(x => x.returnedQty.ToDecimal()));
            db.AddInParam("TotalInMoney", 0);
            db.AddInParam("BenefitMoney", 0);
            db.AddInParam("jsyetotal", index.returnedFee);
            db.AddInParam("Tax", 0);
            db.AddInParam("Explain", returnBillCode);
            db.AddInParam("OrderId", 0);
            db.AddInParam("posid", 0);
            db.AddInParam("MoneyDate", index.createTime);
            db.AddInParam("QualityStatus", 0);
            db.AddInParam("GSPID", 0);
            // A new GUID on every call gives each inserted header its own UniqueBillid.
            db.AddInParam("UniqueBillid", Guid.NewGuid().ToString());
            db.AddInParam("BillStatus", 0);
            db.AddInParam("PrintTime", 0);
            db.AddInParam("nSysFlag", 0);
            db.AddInParam("NextBillId", null);
            db.AddInParam("OfficeId", 0);
            db.AddInParam("OutStockLaw", 0);
            db.AddInParam("SendWay", "");
            db.AddInParam("RedBillid", null);
            // Equals the item count, which matches the number of rows the detail method inserts
            // when every item succeeds.
            db.AddInParam("BillDetailCount", index.returnedItems.Count);
            db.AddInParam("InvoiceID", null);
            db.AddInParam("HandOverTime", null);
            db.AddInParam("invoice", "");
            db.AddInParam("JsFlag", "");
            // BillID goes in as 0; the method's result is read from the return parameter instead.
            db.AddInParam("BillID", 0);
            db.AddInParam("KeepBillID", 0);
            db.AddInParam("flag", 0);
            db.AddInParam("DRec", erpcfg.DTypeId);
            db.AddInParam("VipCardID", 0);
            db.AddInParam("BTYPEAttorneyid", 0);
            db.AddInParam("YS_Weway", "");
            db.AddInParam("YS_ADDR", "");
            db.AddInParam("YS_DW", "");
            db.AddInParam("YS_Date", null);
            db.AddInParam("YS_WKFS", "");
            db.AddInParam("YS_WKZT", "");
            db.AddInParam("YS_DHWD", "");
            db.AddInParam("CGJLSinge", "");
            db.AddInParam("ZGJLSinge", "");
            db.AddInParam("TSChecker", 0);
            db.AddInParam("IPAddress", "");
            db.AddInParam("ComputerName", "");
            db.AddInParam("LoginUserID", erpcfg.ETypeId);
            db.AddInParam("Auditid", 0);
            db.AddInParam("WTPosid", 0);
            db.AddInParam("pricetype", 0);
            db.AddInParam("costrate", 0);
            db.AddInParam("JSBRec", 0);
            db.AddInParam("DealBlackJGM", 0);
            // The return parameter has to be registered before ExecProc so that GetReturnValue can
            // read it after the call.
            db.AddReturnParam();
            db.ExecProc("Gp_InsertBillIndex");
            return db.GetReturnValue<int>();
        }
        /// <summary>
        /// Inserts one SaleBill row per returned item under bill indexId. It returns "" when all
        /// rows are written, or a message naming the first item that had no product mapping or
        /// whose insert failed. Rows written before that item are not removed by this method.
        /// </summary>
        public override string addReturnedOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, returnedOrderListResult returnedOrder, System.DateTime BillDate)
        {
            var details = returnedOrder.returnedItems;

            // Stays empty when the return has no orderID, so every item then falls back to an
            // empty batch below.
            var ygLoses = new List<GoodsBatchQuery>();

            #region 根据原销售单查询效期、进价、生产批号等信息
            // Batch data can only be found for a return tied to an original order. The query goes
            // from that order's items, through the product mapping and the imported sale bill
            // matched on erpOrderNo, to the SaleBill line for the same ERP product.
            if (!returnedOrder.orderID.IsNullOrWhiteSpace())
            {
                db.AddInParam("orderID", returnedOrder.orderID);
                // orderID is passed as a parameter while shopID is formatted into the text; the
                // shop goods ID is aliased as Custom3 so items can be matched to it later.
                ygLoses = db.GetDataTable(
                        string.Format(@"select i.goodsID as Custom3,GRec,sb.CostPrice,jobnumber,OutFactoryDate,ValidityPeriod  UsefulEndDate,JobCode,GermJobNumber,CheckReportNo,ProviderId,StockUniqueId 
                From qctneworderitems  i
                join RaldalinProductRelations qr on i.shopid=qr.shopid and i.goodsid=qr.EcShopSkuID
                join RaldalinNewOrder n on i.shopID=n.shopID and i.orderID=n.orderID
                join BillIndex bi  on bi.BillCode=n.erpOrderNo
                join SaleBill sb on sb.BillID=bi.BillID and sb.PRec= qr.ErpProductID
                where i.orderid=@orderID and i.shopid={0}", cfg.shopID))
                    .ToEntitiyList<GoodsBatchQuery>();
            }
            #endregion

            // The column list and the value list must stay in the same order. KRec takes @KTypeID,
            // billId takes @billNumberID, and ord is the line number.
            var sql = @"insert into SaleBill(
                                                                            billId,
                                                                            PRec,
                                                                            qty,
                                                                            SalePrice,
                                                                            Discount,
                                                                            DiscountPrice,
                                                                            costprice,
                                                                            total,
                                                                            TaxPrice,
                                                                            TaxTotal,
                                                                            Comment,
                                                                            Tax,
                                                                            KRec,
                                                                            AssQty,
                                                                            AssSalePrice,
                                                                            AssDiscountPrice,
                                                                            AssTaxPrice,
                                                                            ord,
                                                                            PriceType,
                                                                            GRec,
	                                                                        jobnumber,
	                                                                        OutFactoryDate,
	                                                                        ValidityPeriod,
	                                                                        JobCode,
	                                                                        GermJobNumber,
	                                                                        CheckReportNo,
	                                                                        ProviderId,
                                                                            StockUniqueid
                                                                            )
                                                                            values(
                                                                            @billNumberID,
                                                                            @PRec,
                                                                            @qty,
                                                                            @SalePrice,
                                                                            @Discount,
                                                                            @DiscountPrice,
                                                                            @costprice,
                                                                            @total,
                                                                            @TaxPrice,
                                                                            @TaxTotal,
                                                                            @Comment,
                                                                            @Tax,
                                                                            @KTypeID,
                                                                            @AssQty,
                                                                            @AssSalePrice,
                                                                            @AssDiscountPrice,
                                                                            @AssTaxPrice,
                                                                            @ord,
                                                                            @PriceType,
                                                                            @GRec,
	                                                                        @jobnumber,
	                                                                        @OutFactoryDate,
	                                                                        @ValidityPeriod,
	                                                                        @JobCode,
	                                                                        @GermJobNumber,
	                                                                        @CheckReportNo,
	                                                                        @ProviderId,
                                                                            @StockUniqueid
                                                                            )";
            var error = string.Empty;
            int detailsCount = details.Count;
            for (var i = 0; i < detailsCount; i++)
            {
                // Maps the SKU and its owner to an ERP product through the shop's product sync. An
                // unmapped item stops the whole detail import at that point and returns a message.
                var product = SyncFactory.GetProduct(cfg.shopID.ToString()).GetPtypeBySkuID(db, cfg.shopID, details[i].skuId, details[i].skuOwnerID);
                if (product == null)
                {
                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";
                }

                // Items are matched on SKU against Custom3, and the first matching sale line wins.
                // With no match, an empty GoodsBatchQuery is used, so the defaults below apply.
                var batch = ygLoses.FirstOrDefault(g => g.Custom3 == details[i].skuId);
                if (batch == null)
                {
                    batch = new GoodsBatchQuery();
                }
                // Empty batch values get defaults: GRec falls back to 0, blank dates are sent as
                // null and blank text fields as "".
                db.AddInParam("GRec", batch.CargoId.ToInt32IfNullOrEmpty(0));
                db.AddInParam("CostPrice", batch.price);
                db.AddInParam("jobnumber", batch.JobNumber);
                db.AddInParam("OutFactoryDate", string.IsNullOrWhiteSpace(batch.OutFactoryDate) ? null : batch.OutFactoryDate);
                db.AddInParam("ValidityPeriod", string.IsNullOrWhiteSpace(batch.UsefulEndDate) ? null : batch.UsefulEndDate);
                db.AddInParam("JobCode", string.IsNullOrWhiteSpace(batch.JobCode) ? "" : batch.JobCode);
                db.AddInParam("GermJobNumber", string.IsNullOrWhiteSpace(batch.GermJobNumber) ? "" : batch.GermJobNumber);
                db.AddInParam("CheckReportNo", string.IsNullOrWhiteSpace(batch.CheckReportNo) ? "" : batch.CheckReportNo);
                // A missing value gives 0; any other value must be an integer string, because
                // Convert.ToInt32 throws otherwise.
                var ProviderId = string.IsNullOrEmpty(batch.GoodsOrderID) ? 0 : Convert.ToInt32(batch.GoodsOrderID);
                db.AddInParam("ProviderId", ProviderId);
                // Without a known batch ID, each row gets a new GUID as its stock identifier.
                var stockUniqueId = string.IsNullOrEmpty(batch.GoodsBatchID) ? Guid.NewGuid().ToString() : batch.GoodsBatchID;
                db.AddInParam("StockUniqueId", stockUniqueId);

                db.AddInParam("billNumberID", indexId);
                db.AddInParam("PRec", product.ErpProductID);
                db.AddInParam("date", DateTime.Now.ToString("yyyy-MM-dd"));
                db.AddInParam("qty", details[i].returnedQty);
                db.AddInParam("SalePrice", details[i].returnedPrice);
                db.AddInParam("total", details[i].returnedTotal);
                db.AddInParam("Comment", "");
                db.AddInParam("TaxPrice", details[i].returnedPrice);
                db.AddInParam("TaxTotal", details[i].returnedTotal);
                db.AddInParam("tax_total", 0);
                db.AddInParam("Tax", 0);
                db.AddInParam("KTypeID", erpcfg.KTypeId);
                db.AddInParam("btypeid", erpcfg.BTypeId);
                db.AddInParam("VchType", returnedBilltype);
                db.AddInParam("discounttotal", details[i].returnedTotal);
                db.AddInParam("AssQty", details[i].returnedQty);
                db.AddInParam("AssPrice", details[i].returnedPrice);
                db.AddInParam("AssDiscountPrice", details[i].returnedPrice);
                db.AddInParam("AssTaxPrice", details[i].returnedPrice);
                db.AddInParam("UnitRate", "1");
                // PriceType is 1 when returnedPrice.ToDecimal(0) yields 0 and 0 otherwise: "0.00"
                // gives 1, while "12.5" gives 0.
                db.AddInParam("PriceType", details[i].returnedPrice.ToDecimal(0) == 0 ? 1 : 0);
                db.AddInParam("unit", 0);
                // Discount is fixed at 100 and DiscountPrice is set to the same price as
                // SalePrice.
                db.AddInParam("discount", 100);
                db.AddInParam("DiscountPrice", details[i].returnedPrice);
                db.AddInParam("AssSalePrice", details[i].returnedPrice);
                // Lines are numbered from 1 in the order the items arrive.
                db.AddInParam("ord", i + 1);
                var rs = db.ExecSQL(sql);
                // A false result stops the loop at this item and reports its name.
                if (!rs)
                {
                    return "导入退货单明细失败【" + details[i].skuName + "】";
                }
            }
            return "";
        }


        /// <summary>
        /// Returns IDFlag, BillID and columns C0 to C9, renamed Xw_Vsf1 to Xw_Vsf10, for the rows
        /// whose BillID is in erpVchcode and whose IDFlag is in the translated erpVchType.
        /// </summary>
        public override DataTable GetErpOrderCustomFields(IDataBase db, List<string> erpVchcode, List<string> erpVchType)
        {
            var config = new Config();
            for (int i = 0; i < erpVchType.Count; i++)
            {
                // Writes back into the caller's list, so after the call erpVchType holds group
                // IDs, not the original types.
                erpVchType[i] = config.GetGroupID(erpVchType[i]);
            }

            // The IDs are joined straight into the SQL text, so every entry has to be a valid SQL
            // value.
            var sql = "select IDFlag,BillID,"
                    + "C0 as Xw_Vsf1,"
                 + "C1 as Xw_Vsf2,"
                 + "C2 Xw_Vsf3,"
                 + "C3 Xw_Vsf4,"
                +  "c4 Xw_Vsf5,"
                 + "c5 Xw_Vsf6,"
                 + "c6 Xw_Vsf7,"
                 + "c7 Xw_Vsf8,"
                 + "c8 Xw_Vsf9,"
                 + "c9 Xw_Vsf10"
                    + " from BillCustomFields where BillID in (" + erpVchcode.ToJoinSqlString() + ") and IDFlag in (" + erpVchType.ToJoinSqlString() + ")";
            return db.GetDataTable(sql);
        }
    }
}
