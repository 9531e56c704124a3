/*
 * Writes the line items of a bill into the ERP database, one stored-procedure call per line. Each
 * incoming callback line in param.detail is matched either to a row of an existing bill's detail
 * table or to a product relation. Its unit, warehouse, price and tax figures and batch data are
 * then worked out through base-class helpers (GetUnit, GetErpConfig, GetGoodsBatchInfo) and a tax
 * helper. Every Add method fills the shared db parameters, runs GP_InsertBuyBill,
 * GP_InsertSaleBill, GP_InsertStockBill or GP_InsertMoveBill, and stops at the first negative
 * return value. After all lines succeed, the summed quantity and money are written to BillIndex.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.ERP.Version.QF;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QFQX.QFQXII93
{
    /// <summary>
    /// Overrides the QFIII92 WMS behaviour for this version. Each Add method returns an empty
    /// string on success and a message on the first failure. Lines already inserted before a
    /// failure are not removed here, and BillIndex totals are then left unchanged because the
    /// update runs only after the loop.
    /// </summary>
    public class WMS : QF.QFIII92.WMS
    {
        /// <summary>
        /// 查询订单类型创建的单据还没有上传的
        /// </summary>
        /// <returns></returns>
        public override string IsErpVchType()
        {
            // Constant answer: this override returns "1" regardless of any state or input.
            return "1";
        }
        /// <summary>
        /// 出入库明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="detailTable"></param>
        /// <param name="param">接口参数</param>
        /// <param name="indexTable"></param> 
        /// <param name="indexId"></param>
        /// <param name="vchType"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override string AddOrderBuyDetail(IDataBase db, DataTable indexTable,
            DataTable detailTable, ParamCallBack param, int indexId, int vchType, int shopId)
        {
            // Fails fast before any database work when no callback lines were sent. A null detail
            // list would throw here instead of returning the message.
            if (param.detail.Count <= 0)
            {
                return "请传入单据明细";
            }
            // detailTable holds the rows of the source bill, and every callback line must be
            // matched against one of them. Without rows nothing could be matched, so the method
            // stops.
            if (detailTable == null || detailTable.Rows.Count < 1)
            {
                return "未找到单据明细";
            }

            List<ParamCallBackDetail> items = param.detail;
            DataRow row = null;
            // Collects the distinct PRec values of the source rows so that the units of all
            // products can be fetched with one query. For example, rows with PRec 5, 5 and 8 yield
            // the list [5, 8].
            List<string> pRecs = new List<string>();
            foreach (DataRow r in detailTable.Select())
            {
                if (!pRecs.Contains(r["PRec"]))
                {
                    pRecs.Add(r["PRec"].ToString());
                }
            }
            //获取产品单位数据 
            DataTable unitTable = SyncFactory.GetProduct(shopId.ToString()).
                GetProductUnitByPtypeId(db, pRecs.ToJoinSqlString());
            // GetUnit below looks up each line's unit in this table, so an empty result stops the
            // whole bill rather than failing on the first line.
            if (unitTable == null || unitTable.Rows.Count == 0)
            {
                return "未找到商品的单位信息";
            }

            // Reused for every line as a holder for that line's warehouse id (ERPType). It is
            // reassigned at the start of each iteration, so no value carries over from the
            // previous line.
            RaldalinStorageRelations raldalinStorageRelations = new RaldalinStorageRelations();
            // Shared across iterations: shopId is set once, while storageNo and erpBillKtypeId are
            // overwritten only for lines whose warehouse needs to be looked up again.
            ParamConfig paramConfig = new ParamConfig();
            paramConfig.shopId = shopId;  //在前面传输入的仓库
            var iStock = SyncFactory.GetStock(shopId.ToString());
            // Running totals for BillIndex: totalMoney sums each line's TaxedMoney and totalQty
            // sums each line's MQty.
            decimal totalMoney = 0;
            decimal totalQty = 0;
            DataRow[] onlyRows = null;

            // Header values come from the first row of indexTable, so the table must have at least
            // one row. billType decides the order linkage, BillID is the linked order id, and Brec
            // is the fallback provider.
            int billType = indexTable.Rows[0]["billType"].ToInt32IfNull(0);
            int BillID = indexTable.Rows[0]["BillID"].ToInt32IfNull(0);
            int Brec = indexTable.Rows[0]["Brec"].ToInt32IfNull(0);
            bool isOrderType = false;
            // Bills of type BuyOrderVchtype or SaleVchtype are treated as order bills. For these,
            // each new line is linked straight back to the source row's ord and the header BillID
            // instead of copying link columns from the row.
            if (billType == BuyOrderVchtype || billType == SaleVchtype)
            {
                isOrderType = true;
            }
            int i = 1;

            foreach (var product in items)
            {
                // Reset per line so a match from the previous product can never be reused when the
                // first lookup is skipped.
                onlyRows = null;
                // Matching priority: first by source line number and SKU together, then by SKU
                // alone. For example, erpdetailId "3" and skuNo "A01" first try "ord='3' and
                // PUserCode='A01'", and only if that finds nothing try "PUserCode='A01'".
                if (!product.erpdetailId.IsNullOrWhiteSpace())
                {
                    onlyRows = detailTable.Select("ord='" + product.erpdetailId + "' and PUserCode='" + product.skuNo + "'");
                }

                if (onlyRows == null || onlyRows.Count() <= 0)
                {
                    onlyRows = detailTable.Select("PUserCode='" + product.skuNo + "'");
                }
                
                // A SKU that matches no source row ends the method with an error naming the SKU.
                if (onlyRows == null || onlyRows.Count() <= 0)
                {
                    return "明细中找不到商品编号:" + product.skuNo;
                }

                // The unit is resolved from the first matched row's PRec. When several rows match
                // the same SKU, the row whose SaleUnitName equals that unit's UnitName is
                // preferred, else the first row. For example, two rows for A01 in "box" and
                // "piece", with unitRow UnitName "piece", select the second row.
                DataRow unitRow = GetUnit(onlyRows[0]["PRec"].ToString(), unitTable, new List<ParamCallBackDetail>() { product });
                //如果erp产品资料中有匹配到两条及以上产品的供应商编号一样的，则增加单位判断
                row = onlyRows.Where(p => p["SaleUnitName"].ToString() == unitRow["UnitName"].ToString()).FirstOrDefault();
                if (row == null)
                {
                    row = onlyRows[0];
                }
                // A blank line warehouse inherits the header storageNo. This writes back into the
                // callback object, so later readers of param.detail see the filled value.
                product.storageNo = product.storageNo.IsNullOrEmpty() ? param.storageNo : product.storageNo;
                // By default the line uses the source row's KRec. A new config lookup runs when
                // the line warehouse differs from the header warehouse or from the row's
                // KUserCode. For example, header "W1", blank line storage and row KUserCode "W1"
                // keep the row's KRec, while KUserCode "W2" triggers GetErpConfig.
                raldalinStorageRelations.ERPType = row["KRec"].ToString();
                //仓库不同重新获取配置信息
                if (product.storageNo != param.storageNo || product.storageNo != row["KUserCode"].ToString())
                {
                    paramConfig.shopId = shopId;   //在前面传输入的仓库
                    paramConfig.storageNo = product.storageNo;  //新的仓库
                    paramConfig.erpBillKtypeId = row["KRec"].ToString();  //将出入单重的KRec
                    // The lookup gets the line warehouse together with the row's KRec. If the
                    // result has no KtypeInfo, ERPType becomes null through the null-conditional
                    // access.
                    var raldalinConfigErp = GetErpConfig(db, paramConfig, param.RaldalinConfig);
                    raldalinStorageRelations.ERPType = raldalinConfigErp.KtypeInfo?.Krec;
                }
                // Derives the line's quantities, prices, discount and tax figures from the
                // callback line, the chosen source row and its unit. All later parameters and both
                // totals come from this helper.
                var setHelper = QF.QFOrderTaxHelper.GetBackTaxHelper(product, row, unitRow);
                //获取商品推荐产地
                GoodsBatchQuery goodsInfo = GetGoodsBatchInfo(db, iStock, row, param.orderTypeCode, vchType, product);

                // Parameters for one GP_InsertBuyBill call are added here, in full, right before
                // that call executes.
                db.AddInParam("BillID", indexId);
                db.AddInParam("KRec", raldalinStorageRelations.ERPType);
                // No storage location is set; every line is sent with GRec 0.
                db.AddInParam("GRec", 0);         //货位
                db.AddInParam("PRec", row["PRec"]);
                db.AddInParam("Qty", setHelper.qty);
                db.AddInParam("AssQty", setHelper.MQty);
                // The quantity total uses MQty, while the Qty parameter above is sent separately.
                totalQty += setHelper.MQty;
                db.AddInParam("SalePrice", setHelper.Price);
                db.AddInParam("AssSalePrice", setHelper.MPrice);
                db.AddInParam("discount", setHelper.disCount);
                db.AddInParam("DiscountPrice", setHelper.disPrice);
                db.AddInParam("AssDiscountPrice", setHelper.MdisPrice);
                db.AddInParam("total", setHelper.Money);
                db.AddInParam("tax", setHelper.tax);
                db.AddInParam("TaxPrice", setHelper.TaxedPrice);
                db.AddInParam("AssTaxPrice", setHelper.MTaxedPrice);
                db.AddInParam("TaxTotal", setHelper.TaxedMoney);
                // Money total uses the taxed amount, matching the TaxTotal parameter.
                totalMoney += setHelper.TaxedMoney;
                // A batch price of zero or below is replaced by the helper's Price. For example,
                // batch price 0 and Price 12.5 send CostPrice 12.5.
                db.AddInParam("CostPrice", goodsInfo.price <= 0 ? setHelper.Price : goodsInfo.price);
                db.AddInParam("jobnumber", goodsInfo.JobNumber);
                // Blank dates are sent as null, while the blank text fields below are sent as
                // empty strings.
                db.AddInParam("OutFactoryDate", string.IsNullOrWhiteSpace(goodsInfo.OutFactoryDate) ? null : goodsInfo.OutFactoryDate);
                db.AddInParam("ValidityPeriod", string.IsNullOrWhiteSpace(goodsInfo.UsefulEndDate) ? null : goodsInfo.UsefulEndDate);
                db.AddInParam("JobCode", string.IsNullOrWhiteSpace(goodsInfo.JobCode) ? "" : goodsInfo.JobCode);
                db.AddInParam("GermJobnumber", string.IsNullOrWhiteSpace(goodsInfo.GermJobNumber) ? "" : goodsInfo.GermJobNumber);
                db.AddInParam("CheckReportNo", string.IsNullOrWhiteSpace(goodsInfo.CheckReportNo) ? "" : goodsInfo.CheckReportNo);
                // When the batch carries no registration number, the unit row's PermitNo is used
                // instead.
                db.AddInParam("Registration", string.IsNullOrWhiteSpace(goodsInfo.Registration) ? unitRow["PermitNo"] : goodsInfo.Registration);
                //ProviderId//供应商ID
                var BrecV = row.Table.Columns.Contains("ProviderId") ? row["ProviderId"].ToInt32IfNull(0) : Brec;
                // The provider comes from the row's own ProviderId column when the detail table
                // has one, otherwise from the header's Brec.
                db.AddInParam("ProviderId", BrecV);
                db.AddInParam("ptypeSource", 0);
                // Concatenates the row comment, the callback remark and the header BillCode with
                // no separator. For example, "abc", "x" and "B001" give "abcxB001".
                db.AddInParam("comment", row["Comment"]?.ToString() + product.remark + indexTable.Rows[0]["BillCode"]?.ToString());
                db.AddInParam("Eligible", "合格");
                db.AddInParam("unit", unitRow["UnitId"]);
                db.AddInParam("UnitRate", unitRow["UnitRate"]);
                db.AddInParam("RetailPrice", setHelper.RetailPrice);
                // Sends the running line number, then advances it for the next line.
                db.AddInParam("ord", i);
                i++;
                // BackQty is copied from the source row only when that column exists, so detail
                // tables without it still work and send 0.
                if (row.Table.Columns.Contains("BackQty"))
                {
                    db.AddInParam("BackQty", row["BackQty"]);
                }
                else
                {
                    db.AddInParam("BackQty", 0);
                }
                // Uses the batch id as the stock key when present, otherwise a fresh GUID, so each
                // line without a batch gets its own key.
                string StockUniqueId = string.IsNullOrEmpty(goodsInfo.GoodsBatchID) ? System.Guid.NewGuid().ToString() : goodsInfo.GoodsBatchID;
                db.AddInParam("StockUniqueId", StockUniqueId);
                // Gift lines, as judged by GoodsIsGift on goodsStatus, are forced to PriceType 1;
                // other lines keep the source row's PriceType.
                db.AddInParam("PriceType", GoodsIsGift(product.goodsStatus) ? 1 : row["PriceType"]);
                db.AddInParam("InvoceTotal", 0);
                db.AddInParam("backreason", "");
                db.AddInParam("CheckResult", "合格");
                db.AddInParam("SNTEXT", "");
                db.AddInParam("JGMqty", 0);

                // Order bills link to the source row's ord, the header BillID and the ERP bill
                // number from the request. Other bills copy the order link already stored on the
                // source row.
                if (isOrderType)
                { 
                    db.AddInParam("OrderBillOrd", row["ord"]);
                    db.AddInParam("OrderBillBillId", BillID);
                    db.AddInParam("OrderBillCode", param.ERPBillNo);
                } 
                else
                { 
                    db.AddInParam("OrderBillOrd", row["OrderBillOrd"]); 
                    db.AddInParam("OrderBillBillId", row["OrderBillBillId"]); 
                    db.AddInParam("OrderBillCode", row["OrderBillCode"]);  
                }
               
                // The return parameter must be registered before ExecProc so its value can be read
                // right after. Any negative value stops the loop with the product name.
                db.AddReturnParam();
                db.ExecProc("GP_InsertBuyBill");
                var returnValue = db.GetReturnValue<int>();
                if (returnValue < 0)
                {
                    return "导入订单明细失败【" + product.skuName + "】";
                }
            }

            // Reached only when every line succeeded, and writes the accumulated totals onto the
            // BillIndex row identified by indexId and vchType.
            db.ExecSQL($"update BillIndex set TotalQty={totalQty},TotalMoney={totalMoney} where billID={indexId} and billtype={vchType};");

            // An empty string signals success to the caller.
            return "";
        }

        /// <summary>
        /// 出入库明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="detailTable"></param>
        /// <param name="param">接口参数</param>
        /// <param name="indexTable"></param> 
        /// <param name="indexId"></param>
        /// <param name="vchType"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override string AddOrderSaleDetail(IDataBase db, DataTable indexTable,
            DataTable detailTable, ParamCallBack param, int indexId, int vchType, int shopId)
        {
            // Same input checks as the buy variant; nothing is written when the callback sends no
            // lines.
            if (param.detail.Count <= 0)
            {
                return "请传入单据明细";
            }
            // The source bill's detail rows are needed to match each callback line.
            if (detailTable == null || detailTable.Rows.Count < 1)
            {
                return "未找到单据明细";
            }

            List<ParamCallBackDetail> items = param.detail;
            DataRow row = null;
            List<string> pRecs = new List<string>();
            // Builds the distinct PRec list for one unit query covering all products of the bill.
            foreach (DataRow r in detailTable.Select())
            {
                if (!pRecs.Contains(r["PRec"]))
                {
                    pRecs.Add(r["PRec"].ToString());
                }
            }
            //获取产品单位数据 
            DataTable unitTable = SyncFactory.GetProduct(shopId.ToString()).
                GetProductUnitByPtypeId(db, pRecs.ToJoinSqlString());
            // GetUnit depends on this table, so no unit rows means no line can be resolved.
            if (unitTable == null || unitTable.Rows.Count == 0)
            {
                return "未找到商品的单位信息";
            }

            // Per-line warehouse holder and reusable config, as in the buy variant.
            RaldalinStorageRelations raldalinStorageRelations = new RaldalinStorageRelations();
            ParamConfig paramConfig = new ParamConfig();
            paramConfig.shopId = shopId;  //在前面传输入的仓库
            var iStock = SyncFactory.GetStock(shopId.ToString());
            // totalQty sums MQty and totalMoney sums TaxedMoney over every inserted split line,
            // not once per callback line.
            decimal totalMoney = 0;
            decimal totalQty = 0;
            DataRow[] onlyRows = null;

            // Line numbers advance once per inserted stock entry, so one callback line split
            // across two batches takes two consecutive ord values.
            int i = 1;
            // Header bill type and BillID decide the order linkage used at each insert.
            int billType = indexTable.Rows[0]["billType"].ToInt32IfNull(0);
            int BillID = indexTable.Rows[0]["BillID"].ToInt32IfNull(0);
            bool isOrderType = false;
            // Only BuyOrderVchtype and SaleVchtype count as order bills here.
            if (billType == BuyOrderVchtype || billType == SaleVchtype)
            {
                isOrderType = true;
            }
            foreach (var product in items)
            {
                // Cleared so the optional ord-based lookup cannot leave a stale match from the
                // previous line.
                onlyRows = null;
                // Tries the exact source line first (ord plus SKU), then falls back to any row
                // with the SKU.
                if (!product.erpdetailId.IsNullOrWhiteSpace())
                {
                    onlyRows = detailTable.Select("ord='" + product.erpdetailId + "' and PUserCode='" + product.skuNo + "'");
                }
                if (onlyRows == null || onlyRows.Count() <= 0)
                {
                    onlyRows = detailTable.Select("PUserCode='" + product.skuNo + "'");
                }
                // Stops with the SKU in the message when the source bill has no such product.
                if (onlyRows == null || onlyRows.Count() <= 0)
                {
                    return "明细中找不到商品编号:" + product.skuNo;
                }
                // Prefers the matched row whose sale unit equals the resolved unit; otherwise uses
                // the first match.
                DataRow unitRow = GetUnit(onlyRows[0]["PRec"].ToString(), unitTable, new List<ParamCallBackDetail>() { product });
                //如果erp产品资料中有匹配到两条及以上产品的供应商编号一样的，则增加单位判断
                row = onlyRows.Where(p => p["SaleUnitName"].ToString() == unitRow["UnitName"].ToString()).FirstOrDefault();
                if (row == null)
                {
                    row = onlyRows[0];
                }

                // A blank line warehouse takes the header warehouse, and the callback object is
                // updated in place.
                product.storageNo = product.storageNo.IsNullOrEmpty() ? param.storageNo : product.storageNo;
                // Starts from the source row's warehouse and switches to a looked-up one when the
                // line's storage differs from the header or from the row's KUserCode.
                raldalinStorageRelations.ERPType = row["KRec"].ToString();
                //仓库不同重新获取配置信息
                if (product.storageNo != param.storageNo || product.storageNo != row["KUserCode"].ToString())
                {
                    paramConfig.shopId = shopId;   //在前面传输入的仓库
                    paramConfig.storageNo = product.storageNo;  //新的仓库
                    paramConfig.erpBillKtypeId = row["KRec"].ToString();  //将出入单重的KRec
                    var raldalinConfigErp = GetErpConfig(db, paramConfig, param.RaldalinConfig);
                    raldalinStorageRelations.ERPType = raldalinConfigErp.KtypeInfo?.Krec;
                }
                //获取商品推荐产地
                GoodsBatchQuery goodsInfo = GetGoodsBatchInfo(db, iStock, row, param.orderTypeCode, vchType, product);
                // A sale line needs batch data with a JobNumber, because its quantity is split
                // across goodsInfo.StockUniqueids below. A missing result or a blank batch number
                // ends the method.
                if (goodsInfo == null || goodsInfo.JobNumber.IsNullOrEmpty())
                {
                    return "商品编号:" + product.skuNo + " 批号信息错误";
                }
                //基础数据拆分成两个数据，两个后续订单计算

                foreach (var stock in goodsInfo.StockUniqueids)
                {
                    // Each stock entry overwrites the callback line's qty and assQty with that
                    // entry's share, and assQty is Qty divided by unitRate. For example, Qty 24
                    // with unitRate 12 gives assQty 2. If unitRate converts to 0, the decimal
                    // division throws.
                    product.qty = stock.Qty.ToString();
                    product.assQty = ((stock.Qty) / product.unitRate.ToDecimal()).ToString();
                    // The tax helper is called again for every stock entry, after qty and assQty
                    // are replaced, so prices and money reflect that entry's quantity. Moving this
                    // line above the assignments would reuse the previous quantities.
                    var setHelper = QF.QFOrderTaxHelper.GetBackTaxHelper(product, row, unitRow);
                    // Parameters for one GP_InsertSaleBill call, one call per stock entry.
                    db.AddInParam("BillID", indexId);
                    db.AddInParam("KRec", raldalinStorageRelations.ERPType);
                    db.AddInParam("GRec", 0);         //货位
                    db.AddInParam("PRec", row["PRec"]);
                    db.AddInParam("Qty", setHelper.qty);
                    db.AddInParam("AssQty", setHelper.MQty);
                    // Totals grow per stock entry. For example, two entries of 10 and 5 add both
                    // MQty values and both TaxedMoney values.
                    totalQty += setHelper.MQty;
                    db.AddInParam("SalePrice", setHelper.Price);
                    db.AddInParam("AssSalePrice", setHelper.MPrice);
                    db.AddInParam("discount", setHelper.disCount);
                    db.AddInParam("DiscountPrice", setHelper.disPrice);
                    db.AddInParam("AssDiscountPrice", setHelper.MdisPrice);
                    db.AddInParam("total", setHelper.Money);
                    db.AddInParam("tax", setHelper.tax);
                    db.AddInParam("TaxPrice", setHelper.TaxedPrice);
                    db.AddInParam("AssTaxPrice", setHelper.MTaxedPrice);
                    db.AddInParam("TaxTotal", setHelper.TaxedMoney);
                    totalMoney += setHelper.TaxedMoney;
                    // Cost price comes from the stock entry, falling back to the helper Price when
                    // it is zero or below.
                    db.AddInParam("CostPrice", stock.price <= 0 ? setHelper.Price : stock.price);
                    // Batch fields (number, dates, codes) are taken from the stock entry, not from
                    // goodsInfo itself.
                    db.AddInParam("jobnumber", stock.JobNumber);
                    db.AddInParam("OutFactoryDate", string.IsNullOrWhiteSpace(stock.OutFactoryDate) ? null : stock.OutFactoryDate);
                    db.AddInParam("ValidityPeriod", string.IsNullOrWhiteSpace(stock.UsefulEndDate) ? null : stock.UsefulEndDate);
                    db.AddInParam("JobCode", string.IsNullOrWhiteSpace(stock.JobCode) ? "" : stock.JobCode);
                    db.AddInParam("GermJobnumber", string.IsNullOrWhiteSpace(stock.GermJobNumber) ? "" : stock.GermJobNumber);
                    db.AddInParam("CheckReportNo", string.IsNullOrWhiteSpace(stock.CheckReportNo) ? "" : stock.CheckReportNo);
                    // Unlike the buy variant, a blank registration is sent as an empty string. The
                    // ProviderId that follows comes from the stock entry's GoodsOrderID rather
                    // than from the row or header.
                    db.AddInParam("Registration", string.IsNullOrWhiteSpace(stock.Registration) ? "" : stock.Registration);
                    //ProviderId//供应商ID


                    db.AddInParam("ProviderId", stock.GoodsOrderID.ToInt32IfNull(0));
                    db.AddInParam("ptypeSource", 0);
                    // Comment combines the row comment, the callback remark and the header
                    // BillCode, with no separator.
                    db.AddInParam("comment", row["Comment"]?.ToString() + product.remark + indexTable.Rows[0]["BillCode"]?.ToString());
                    db.AddInParam("Eligible", "合格");
                    db.AddInParam("unit", unitRow["UnitId"]);
                    db.AddInParam("UnitRate", unitRow["UnitRate"]);
                    db.AddInParam("RetailPrice", setHelper.RetailPrice);
                    // Numbered per inserted stock entry and incremented right after use.
                    db.AddInParam("ord", i);
                    i++;
                    // BackQty comes from the source row when the column exists, else 0.
                    if (row.Table.Columns.Contains("BackQty"))
                    {
                        db.AddInParam("BackQty", row["BackQty"]);
                    }
                    else
                    {
                        db.AddInParam("BackQty", 0);
                    }
                    // Each stock entry uses its own batch id as the key, or a new GUID when it has
                    // none.
                    string StockUniqueId = string.IsNullOrEmpty(stock.GoodsBatchID) ? System.Guid.NewGuid().ToString() : stock.GoodsBatchID;
                    db.AddInParam("StockUniqueId", StockUniqueId);
                    // Gift lines get PriceType 1; others keep the source row's PriceType.
                    db.AddInParam("PriceType", GoodsIsGift(product.goodsStatus) ? 1 : row["PriceType"]);
                    db.AddInParam("InvoceTotal", 0);
                    db.AddInParam("backreason", "");
                    // OLDBILLCODE is copied from the source row when that column exists, otherwise
                    // 0 is sent.
                    if (row.Table.Columns.Contains("OLDBILLCODE"))
                    {
                        db.AddInParam("OLDBILLCODE", row["OLDBILLCODE"]);
                    }
                    else
                    {
                        db.AddInParam("OLDBILLCODE", 0);
                    }
                    db.AddInParam("SNTEXT", "");
                    // JGMqty is sent as an empty string in this method.
                    db.AddInParam("JGMqty", "");

                    // Order bills link to the source row's ord, the header BillID and the
                    // request's ERP bill number; others copy the row's stored order link.
                    if (isOrderType)
                    {
                        db.AddInParam("OrderBillOrd", row["ord"]);
                        db.AddInParam("OrderBillBillId", BillID);
                        db.AddInParam("OrderBillCode", param.ERPBillNo);
                    }
                    else
                    {
                        db.AddInParam("OrderBillOrd", row["OrderBillOrd"]);
                        db.AddInParam("OrderBillBillId", row["OrderBillBillId"]);
                        db.AddInParam("OrderBillCode", row["OrderBillCode"]);
                    }

                    // Registers the return value before executing; a negative result stops at the
                    // current stock entry, keeping entries already inserted.
                    db.AddReturnParam();
                    db.ExecProc("GP_InsertSaleBill");
                    var returnValue = db.GetReturnValue<int>();
                    if (returnValue < 0)
                    {
                        return "导入订单明细失败【" + product.skuName + "】";
                    }
                }
            }
            // Writes the totals summed over all split entries once every insert has succeeded.
            db.ExecSQL($"update BillIndex set TotalQty={totalQty},TotalMoney={totalMoney} where billID={indexId} and billtype={vchType};");

            // An empty string means every line and split was inserted.
            return "";
        }
        /// <summary>
        /// 出入库明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="detailTable"></param>
        /// <param name="param">接口参数</param>
        /// <param name="indexTable"></param> 
        /// <param name="indexId"></param>
        /// <param name="vchType"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override string AddOtherOrderDetail(IDataBase db, DataTable indexTable, DataTable detailTable, ParamCallBack param, int indexId, int vchType, int shopId)
        {
            // No callback lines means nothing to insert.
            if (param.detail.Count <= 0)
            {
                return "请传入单据明细";
            }
            // Source detail rows are required for matching.
            if (detailTable == null || detailTable.Rows.Count < 1)
            {
                return "未找到单据明细";
            }

            List<ParamCallBackDetail> items = param.detail;
            DataRow row = null;
            List<string> pRecs = new List<string>();
            // Distinct PRec values feed a single unit query.
            foreach (DataRow r in detailTable.Select())
            {
                if (!pRecs.Contains(r["PRec"]))
                {
                    pRecs.Add(r["PRec"].ToString());
                }
            }
            //获取产品单位数据 
            DataTable unitTable = SyncFactory.GetProduct(shopId.ToString()).
                GetProductUnitByPtypeId(db, pRecs.ToJoinSqlString());
            // Each line's unit must come from this table.
            if (unitTable == null || unitTable.Rows.Count == 0)
            {
                return "未找到商品的单位信息";
            }

            // Warehouse holder and config object are shared across lines and updated per line as
            // needed.
            RaldalinStorageRelations raldalinStorageRelations = new RaldalinStorageRelations();
            ParamConfig paramConfig = new ParamConfig();
            paramConfig.shopId = shopId;  //在前面传输入的仓库
            var iStock = SyncFactory.GetStock(shopId.ToString());
            // totalMoney sums TaxedMoney even though the Total parameter below is Money, so
            // BillIndex.TotalMoney holds the taxed sum. totalQty sums MQty.
            decimal totalMoney = 0;
            decimal totalQty = 0;
            DataRow[] onlyRows = null;

            // Line numbers for the inserted stock-bill lines start at 1.
            int i = 1;
            foreach (var product in items)
            {
                // Cleared each pass so the optional first lookup cannot reuse an earlier match.
                onlyRows = null;
                // Exact match on source ord and SKU first, then any row with the SKU.
                if (!product.erpdetailId.IsNullOrWhiteSpace())
                {
                    onlyRows = detailTable.Select("ord='" + product.erpdetailId + "' and PUserCode='" + product.skuNo + "'");
                }
                if (onlyRows == null || onlyRows.Count() <= 0)
                {
                    onlyRows = detailTable.Select("PUserCode='" + product.skuNo + "'");
                }
                // An unmatched SKU ends the method with its code in the message.
                if (onlyRows == null || onlyRows.Count() <= 0)
                {
                    return "明细中找不到商品编号:" + product.skuNo;
                }
                // Resolves the unit from the first match and prefers the row whose sale unit
                // equals it.
                DataRow unitRow = GetUnit(onlyRows[0]["PRec"].ToString(), unitTable, new List<ParamCallBackDetail>() { product });
                //如果erp产品资料中有匹配到两条及以上产品的供应商编号一样的，则增加单位判断
                row = onlyRows.Where(p => p["SaleUnitName"].ToString() == unitRow["UnitName"].ToString()).FirstOrDefault();
                if (row == null)
                {
                    row = onlyRows[0];
                }
                // A blank line warehouse inherits the header warehouse, written back into the
                // callback line.
                product.storageNo = product.storageNo.IsNullOrEmpty() ? param.storageNo : product.storageNo;
                // The row's KRec is used unless the line warehouse differs from the header or from
                // the row's KUserCode, in which case the config lookup supplies the warehouse.
                raldalinStorageRelations.ERPType = row["KRec"].ToString();
                //仓库不同重新获取配置信息
                if (product.storageNo != param.storageNo || product.storageNo != row["KUserCode"].ToString())
                {
                    paramConfig.shopId = shopId;   //在前面传输入的仓库
                    paramConfig.storageNo = product.storageNo;  //新的仓库
                    paramConfig.erpBillKtypeId = row["KRec"].ToString();  //将出入单重的KRec
                    var raldalinConfigErp = GetErpConfig(db, paramConfig, param.RaldalinConfig);
                    raldalinStorageRelations.ERPType = raldalinConfigErp.KtypeInfo?.Krec;
                }
                // Computes quantities and money from the callback line, the chosen row and its
                // unit.
                var setHelper = QF.QFOrderTaxHelper.GetBackTaxHelper(product, row, unitRow);
                //获取商品推荐产地
                GoodsBatchQuery goodsInfo = GetGoodsBatchInfo(db, iStock, row, param.orderTypeCode, vchType, product);
                // Batch data with a JobNumber is required for these bills; otherwise the method
                // returns an error naming the SKU.
                if (goodsInfo == null || goodsInfo.JobNumber.IsNullOrEmpty())
                {
                    return "商品编号:" + product.skuNo + " 批号信息错误";
                }
                // Parameters for one GP_InsertStockBill call; this procedure takes price, AssPrice
                // and Total instead of the sale and tax fields used by the buy and sale
                // procedures.
                db.AddInParam("BillID", indexId);
                db.AddInParam("ord", i);
                i++;
                db.AddInParam("PRec", row["PRec"]);
                db.AddInParam("KRec", raldalinStorageRelations.ERPType);
                db.AddInParam("GRec", 0);         //货位
                // Qty and AssQty come from the tax helper; the quantity total grows by MQty.
                db.AddInParam("Qty", setHelper.qty);
                db.AddInParam("AssQty", setHelper.MQty);
                totalQty += setHelper.MQty;
                db.AddInParam("price", setHelper.Price);
                db.AddInParam("AssPrice", setHelper.MPrice);
                db.AddInParam("Total", setHelper.Money);
                totalMoney += setHelper.TaxedMoney;
                db.AddInParam("JobNumber", goodsInfo.JobNumber);
                // Blank manufacturing or expiry dates are sent as null.
                db.AddInParam("OutFactoryDate", string.IsNullOrWhiteSpace(goodsInfo.OutFactoryDate) ? null : goodsInfo.OutFactoryDate);
                db.AddInParam("ValidityPeriod", string.IsNullOrWhiteSpace(goodsInfo.UsefulEndDate) ? null : goodsInfo.UsefulEndDate);

                // Only the callback remark is sent as the comment, passed through
                // SubOrderCommentLength with 255.
                db.AddInParam("comment", product.remark.SubOrderCommentLength(255));
                // Batch price is used when positive, otherwise the helper Price.
                db.AddInParam("CostPrice", goodsInfo.price <= 0 ? setHelper.Price : goodsInfo.price);
                // Eligible is sent empty for these bills, unlike the buy and sale methods.
                db.AddInParam("Eligible", "");
                db.AddInParam("unit", unitRow["UnitId"]);
                db.AddInParam("UnitRate", unitRow["UnitRate"]);
                // Provider comes from the batch's GoodsOrderID; when that converts to 0, the
                // header's Brec is used.
                db.AddInParam("ProviderId", goodsInfo.GoodsOrderID.ToInt32IfNull(0) == 0 ? indexTable.Rows[0]["Brec"].ToInt32IfNull(0) : goodsInfo.GoodsOrderID.ToInt32IfNull(0));
                db.AddInParam("ptypeSource", 0);
                // The batch id keys the stock line, or a new GUID when the batch has none.
                string StockUniqueId = string.IsNullOrEmpty(goodsInfo.GoodsBatchID) ? System.Guid.NewGuid().ToString() : goodsInfo.GoodsBatchID;
                db.AddInParam("StockUniqueId", StockUniqueId);
                db.AddInParam("JobCode", string.IsNullOrWhiteSpace(goodsInfo.JobCode) ? "" : goodsInfo.JobCode);
                // StopUse receives the same RetailPrice value that is also sent as RetailPrice.
                db.AddInParam("StopUse", setHelper.RetailPrice);
                db.AddInParam("GermJobnumber", string.IsNullOrWhiteSpace(goodsInfo.GermJobNumber) ? "" : goodsInfo.GermJobNumber);
                db.AddInParam("CheckReportNo", string.IsNullOrWhiteSpace(goodsInfo.CheckReportNo) ? "" : goodsInfo.CheckReportNo);
                db.AddInParam("Registration", string.IsNullOrWhiteSpace(goodsInfo.Registration) ? "" : goodsInfo.Registration);
                db.AddInParam("RetailPrice", setHelper.RetailPrice);
                // Promotion fields are always sent as zero or empty.
                db.AddInParam("PromotionID", 0);
                db.AddInParam("PromotionBillCode", "");
                db.AddInParam("PromotionComment", "");
                db.AddInParam("PromotionBillID", 0);
                db.AddInParam("SNTEXT", "");
                // A negative return value stops the method with the product name; earlier lines
                // stay inserted.
                db.AddReturnParam();
                db.ExecProc("GP_InsertStockBill");
                var returnValue = db.GetReturnValue<int>();
                if (returnValue < 0)
                {
                    return "导入单据明细失败【" + product.skuName + "】";
                }
            }

            // Totals are written only after every line succeeded.
            db.ExecSQL($"update BillIndex set TotalQty={totalQty},TotalMoney={totalMoney} where billID={indexId} and billtype={vchType};");

            // Empty result means success.
            return "";
        }

        /// <summary>
        ///  调拨单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="detailTable"></param>
        /// <param name="param">接口参数</param>
        /// <param name="indexTable"></param> 
        /// <param name="indexId"></param>
        /// <param name="vchType"></param>
        /// <param name="shopId"></param>
        /// <param name="orderType"></param>
        /// <returns></returns>
        public override string AddTransferOrderDetail(IDataBase db, DataTable indexTable,
            DataTable detailTable, ParamCallBack param, int indexId, int vchType, int shopId, int orderType)
        {
            // A transfer with no callback lines is rejected before any query.
            if (param.detail.Count <= 0)
            {
                return "请传入单据明细";
            }
            // The source detail rows are needed to match each line.
            if (detailTable == null || detailTable.Rows.Count < 1)
            {
                return "未找到单据明细";
            }

            List<ParamCallBackDetail> items = param.detail;
            DataRow row = null;
            List<string> pRecs = new List<string>();
            // Distinct PRec values are gathered for one unit query.
            foreach (DataRow r in detailTable.Select())
            {
                if (!pRecs.Contains(r["PRec"]))
                {
                    pRecs.Add(r["PRec"].ToString());
                }
            }

            DataTable unitTable = SyncFactory.GetProduct(shopId.ToString()).GetProductUnitByPtypeId(db, pRecs.ToJoinSqlString());
            // Without unit rows no line can be resolved.
            if (unitTable == null || unitTable.Rows.Count == 0)
            {
                return "未找到商品的单位信息";
            }

            // Holds each line's looked-up warehouse, which becomes either KRec or KRec2 depending
            // on orderType.
            RaldalinStorageRelations raldalinStorageRelations = new RaldalinStorageRelations();
            ParamConfig paramConfig = new ParamConfig();
            paramConfig.shopId = shopId;  //在前面传输入的仓库
            var iStock = SyncFactory.GetStock(shopId.ToString());
            // totalMoney sums TaxedMoney although the Total parameter is Money; totalQty sums
            // MQty.
            decimal totalMoney = 0;
            decimal totalQty = 0;
            DataRow[] onlyRows = null;

            // Line numbers for the move bill start at 1.
            int i = 1;
            foreach (var product in items)
            {
                // Reset per line before the optional ord-based lookup.
                onlyRows = null;
                // Exact source line first (ord plus SKU), then any row with the SKU.
                if (!product.erpdetailId.IsNullOrWhiteSpace())
                {
                    onlyRows = detailTable.Select("ord='" + product.erpdetailId + "' and PUserCode='" + product.skuNo + "'");
                }
                if (onlyRows == null || onlyRows.Count() <= 0)
                {
                    onlyRows = detailTable.Select("PUserCode='" + product.skuNo + "'");
                }
                // Missing SKU ends the transfer with an error naming it.
                if (onlyRows == null || onlyRows.Count() <= 0)
                {
                    return "明细中找不到商品编号:" + product.skuNo;
                }

                // Unit from the first match, with preference for the row whose sale unit equals
                // it.
                DataRow unitRow = GetUnit(onlyRows[0]["PRec"].ToString(), unitTable, new List<ParamCallBackDetail>() { product });
                //如果erp产品资料中有匹配到两条及以上产品的供应商编号一样的，则增加单位判断
                row = onlyRows.Where(p => p["SaleUnitName"].ToString() == unitRow["UnitName"].ToString()).FirstOrDefault();
                if (row == null)
                {
                    row = onlyRows[0];
                }

                // A blank line warehouse inherits the header's, written back into the callback
                // line.
                product.storageNo = product.storageNo.IsNullOrEmpty() ? param.storageNo : product.storageNo;
                // Warehouse resolution is the same as in the other detail methods; the result
                // fills one side of the transfer.
                raldalinStorageRelations.ERPType = row["KRec"].ToString();
                //仓库不同重新获取配置信息
                if (product.storageNo != param.storageNo || product.storageNo != row["KUserCode"].ToString())
                {
                    paramConfig.shopId = shopId;   //在前面传输入的仓库
                    paramConfig.storageNo = product.storageNo;  //新的仓库
                    paramConfig.erpBillKtypeId = row["KRec"].ToString();  //将出入单重的KRec
                    var raldalinConfigErp = GetErpConfig(db, paramConfig, param.RaldalinConfig);
                    raldalinStorageRelations.ERPType = raldalinConfigErp.KtypeInfo?.Krec;
                }
                // Quantities and prices for the line come from the callback line, the row and its
                // unit.
                var setHelper = QF.QFOrderTaxHelper.GetBackTaxHelper(product, row, unitRow);
                //获取商品推荐产地
                GoodsBatchQuery goodsInfo = GetGoodsBatchInfo(db, iStock, row, param.orderTypeCode, vchType, product);
                // Transfers require batch data with a JobNumber.
                if (goodsInfo == null || goodsInfo.JobNumber.IsNullOrEmpty())
                {
                    return "商品编号:" + product.skuNo + " 批号信息错误";
                }
                // Parameters for one GP_InsertMoveBill call.
                db.AddInParam("BillID", indexId);
                db.AddInParam("ord", i);
                i++;
                db.AddInParam("PRec", row["PRec"]);
                // orderType chooses which side takes the resolved warehouse. With 1, KRec keeps
                // the source row's KRec and KRec2 gets the resolved one; otherwise KRec gets the
                // resolved one and KRec2 keeps the row's KRec2.
                if (orderType == 1)
                {
                    db.AddInParam("KRec", row["KRec"]);
                    db.AddInParam("KRec2", raldalinStorageRelations.ERPType);
                }
                else
                {
                    db.AddInParam("KRec", raldalinStorageRelations.ERPType);
                    db.AddInParam("KRec2", row["KRec2"]);
                }
                // Both storage locations are sent as 0.
                db.AddInParam("GRec", 0);         //货位
                db.AddInParam("GRec2", 0);         //货位
                db.AddInParam("unit", unitRow["UnitId"]);
                db.AddInParam("UnitRate", unitRow["UnitRate"]);
                // Quantity total grows by MQty.
                db.AddInParam("Qty", setHelper.qty);
                db.AddInParam("AssQty", setHelper.MQty);
                totalQty += setHelper.MQty;
                db.AddInParam("price", setHelper.Price);
                db.AddInParam("AssPrice", setHelper.MPrice);
                db.AddInParam("Total", setHelper.Money);
                totalMoney += setHelper.TaxedMoney;
                // Batch number and dates come from goodsInfo; blank dates become null.
                db.AddInParam("JobNumber", goodsInfo.JobNumber);
                db.AddInParam("OutFactoryDate", string.IsNullOrWhiteSpace(goodsInfo.OutFactoryDate) ? null : goodsInfo.OutFactoryDate);
                db.AddInParam("ValidityPeriod", string.IsNullOrWhiteSpace(goodsInfo.UsefulEndDate) ? null : goodsInfo.UsefulEndDate);
                db.AddInParam("JobCode", string.IsNullOrWhiteSpace(goodsInfo.JobCode) ? "" : goodsInfo.JobCode);
                db.AddInParam("GermJobnumber", string.IsNullOrWhiteSpace(goodsInfo.GermJobNumber) ? "" : goodsInfo.GermJobNumber);
                db.AddInParam("CheckReportNo", string.IsNullOrWhiteSpace(goodsInfo.CheckReportNo) ? "" : goodsInfo.CheckReportNo);
                db.AddInParam("Registration", string.IsNullOrWhiteSpace(goodsInfo.Registration) ? "" : goodsInfo.Registration);
                // Batch price when positive, otherwise helper Price.
                db.AddInParam("CostPrice", goodsInfo.price <= 0 ? setHelper.Price : goodsInfo.price);
                // Provider from the batch's GoodsOrderID, falling back to the configured Brec in
                // param.raldalinConfigErp when that converts to 0.
                db.AddInParam("ProviderId", goodsInfo.GoodsOrderID.ToInt32IfNull(0) == 0 ? param.raldalinConfigErp.BtypeInfo.Brec.ToInt32IfNull(0) : goodsInfo.GoodsOrderID.ToInt32IfNull(0));
                db.AddInParam("ptypeSource", 0);
                // The same stock key is sent for both sides of the transfer, taken from the batch
                // id or a new GUID.
                string StockUniqueId = string.IsNullOrEmpty(goodsInfo.GoodsBatchID) ? System.Guid.NewGuid().ToString() : goodsInfo.GoodsBatchID;
                db.AddInParam("StockUniqueId", StockUniqueId);
                db.AddInParam("StockUniqueId2", StockUniqueId);
                // StopUse and RetailPrice both receive the helper's RetailPrice.
                db.AddInParam("StopUse", setHelper.RetailPrice);
                db.AddInParam("RetailPrice", setHelper.RetailPrice);
                db.AddInParam("comment", product.remark.SubOrderCommentLength(255));
                db.AddInParam("SNTEXT", "");
                // Rate is copied from the source row, so the detail table must contain a Rate
                // column.
                db.AddInParam("Rate", row["Rate"]);
                // A negative return value stops the transfer at this product.
                db.AddReturnParam();
                db.ExecProc("GP_InsertMoveBill");
                var returnValue = db.GetReturnValue<int>();
                if (returnValue < 0)
                {
                    return "导入单据明细失败【" + product.skuName + "】";
                }
            }

            // Totals are written only after all lines are in.
            db.ExecSQL($"update BillIndex set TotalQty={totalQty},TotalMoney={totalMoney} where billID={indexId} and billtype={vchType};");

            // Empty string means the transfer lines were all inserted.
            return "";
        }
        /// <summary>
        /// 销售单明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param">接口参数</param>
        /// <param name="indexId"></param>
        /// <param name="vchType"></param>
        /// <param name="shopId"></param>
        /// <param name="productRelations"></param>
        /// <param name="unitTable"></param>
        /// <param name="oldbillcode"></param>
        /// <returns></returns>
        public override string AddSaleBillDetail(IDataBase db, ParamCallBack param, int indexId, int vchType,
            int shopId, List<RaldalinProductRelations> productRelations, DataTable unitTable, string oldbillcode = "")
        {
            // Unlike the four methods above, no source detail table is used; lines are matched
            // through productRelations and the unitTable passed in.
            if (param.detail.Count <= 0)
            {
                return "请传入单据明细";
            }

            List<ParamCallBackDetail> items = param.detail;
            // Line warehouse holder and reusable config for lookups when a line names another
            // warehouse.
            RaldalinStorageRelations raldalinStorageRelations = new RaldalinStorageRelations();
            ParamConfig paramConfig = new ParamConfig();
            paramConfig.shopId = shopId;  //在前面传输入的仓库
            var iStock = SyncFactory.GetStock(shopId.ToString());
            // totalMoney sums TaxedMoney and totalQty sums MQty for the final BillIndex update.
            decimal totalMoney = 0;
            decimal totalQty = 0;
            // Assigned once per line by GetGoodsBatchInfo.
            GoodsBatchQuery goodsInfo;
            //入库单主表记录
            DataTable indexTable = new DataTable();
            // A local table with PRec, KRec, BRec and ERec columns. It exists only to give
            // GetGoodsBatchInfo a row shaped like a source detail row; it is never added to a
            // database.
            indexTable.Columns.Add("PRec");
            indexTable.Columns.Add("KRec");
            indexTable.Columns.Add("BRec");
            indexTable.Columns.Add("ERec");
            // Line numbers start at 1.
            int i = 1;
            foreach (var product in items)
            {
                // The first relation whose ErpProductNo equals the SKU supplies the ERP product
                // id; duplicates after it are ignored.
                var product_relations = productRelations.Where(p => p.ErpProductNo == product.skuNo).FirstOrDefault(); //获取ERP厂商信息
                if (product_relations == null)
                {
                    // An SKU without a relation ends the method with that SKU.
                    return "ERP中找不到商品编号:" + product.skuNo;
                }
                // The unit is looked up by the related ERP product id.
                DataRow unitRow = GetUnit(product_relations.ErpProductID, unitTable, new List<ParamCallBackDetail>() { product });
                // A blank line warehouse inherits the header's, updated on the callback line.
                product.storageNo = product.storageNo.IsNullOrEmpty() ? param.storageNo : product.storageNo;
                // Defaults to the configured warehouse in param.raldalinConfigErp and looks up
                // another only when the line's storageNo differs from the header's. KtypeInfo must
                // be non-null here, since this access has no null-conditional.
                raldalinStorageRelations.ERPType = param.raldalinConfigErp.KtypeInfo.Krec;
                //仓库不同重新获取配置信息
                if (product.storageNo != param.storageNo)
                {
                    paramConfig.shopId = shopId;  //在前面传输入的仓库
                    paramConfig.storageNo = product.storageNo;  //新的仓库
                    var raldalinConfigErp = GetErpConfig(db, paramConfig, param.RaldalinConfig);
                    raldalinStorageRelations.ERPType = raldalinConfigErp.KtypeInfo?.Krec;
                }

                // The synthetic row always carries the configured KRec, BRec and ERec, even when
                // the line itself resolved a different warehouse above.
                DataRow indexrow = indexTable.NewRow();
                indexrow["PRec"] = product_relations.ErpProductID;
                indexrow["KRec"] = param.raldalinConfigErp.KtypeInfo.Krec;
                indexrow["BRec"] = param.raldalinConfigErp.BtypeInfo.Brec;
                indexrow["ERec"] = param.raldalinConfigErp.EtypeInfo.Erec;
                // The base-class setHelper computes the figures from the callback line alone,
                // since there is no source row or unit row here.
                var setHelper = QF.QFIII92.WMS.setHelper(product);
                goodsInfo = GetGoodsBatchInfo(db, iStock, indexrow, param.orderTypeCode, vchType, product);
                // Batch data with a JobNumber is required, otherwise the method returns an error
                // naming the SKU.
                if (goodsInfo == null || goodsInfo.JobNumber.IsNullOrEmpty())
                {
                    return "商品编号:" + product.skuNo + " 批号信息错误";
                }
                // Parameters for one GP_InsertSaleBill call.
                db.AddInParam("BillID", indexId);
                db.AddInParam("KRec", raldalinStorageRelations.ERPType);
                db.AddInParam("GRec", 0);         //货位
                db.AddInParam("PRec", product_relations.ErpProductID);
                db.AddInParam("Qty", setHelper.qty);
                db.AddInParam("AssQty", setHelper.MQty);
                // Quantity total grows by MQty and money total by TaxedMoney further down.
                totalQty += setHelper.MQty;
                db.AddInParam("SalePrice", setHelper.Price);
                db.AddInParam("AssSalePrice", setHelper.MPrice);
                db.AddInParam("discount", setHelper.disCount);
                db.AddInParam("DiscountPrice", setHelper.disPrice);
                db.AddInParam("AssDiscountPrice", setHelper.MdisPrice);
                db.AddInParam("total", setHelper.Money);
                db.AddInParam("tax", setHelper.tax);
                db.AddInParam("TaxPrice", setHelper.TaxedPrice);
                db.AddInParam("AssTaxPrice", setHelper.MTaxedPrice);
                db.AddInParam("TaxTotal", setHelper.TaxedMoney);
                totalMoney += setHelper.TaxedMoney;
                // Batch price when positive, otherwise helper Price.
                db.AddInParam("CostPrice", goodsInfo.price <= 0 ? setHelper.Price : goodsInfo.price);
                db.AddInParam("jobnumber", goodsInfo.JobNumber);
                // Blank dates are sent as null; blank text fields as empty strings.
                db.AddInParam("OutFactoryDate", string.IsNullOrWhiteSpace(goodsInfo.OutFactoryDate) ? null : goodsInfo.OutFactoryDate);
                db.AddInParam("ValidityPeriod", string.IsNullOrWhiteSpace(goodsInfo.UsefulEndDate) ? null : goodsInfo.UsefulEndDate);
                db.AddInParam("JobCode", string.IsNullOrWhiteSpace(goodsInfo.JobCode) ? "" : goodsInfo.JobCode);
                db.AddInParam("GermJobnumber", string.IsNullOrWhiteSpace(goodsInfo.GermJobNumber) ? "" : goodsInfo.GermJobNumber);
                db.AddInParam("CheckReportNo", string.IsNullOrWhiteSpace(goodsInfo.CheckReportNo) ? "" : goodsInfo.CheckReportNo);
                db.AddInParam("Registration", string.IsNullOrWhiteSpace(goodsInfo.Registration) ? "" : goodsInfo.Registration);
                //ProviderId//供应商ID
                db.AddInParam("ProviderId", goodsInfo.GoodsOrderID.ToInt32IfNull(0) == 0 ? param.raldalinConfigErp.BtypeInfo.Brec.ToInt32IfNull(0) : goodsInfo.GoodsOrderID.ToInt32IfNull(0));
                // The ProviderId just above uses the batch's GoodsOrderID, or the configured Brec
                // when that converts to 0.
                db.AddInParam("ptypeSource", 0);
                // The remark is passed through SubOrderCommentLength with 255.
                db.AddInParam("comment", product.remark.SubOrderCommentLength(255));
                db.AddInParam("Eligible", "合格");
                db.AddInParam("unit", unitRow["UnitId"]);
                db.AddInParam("UnitRate", unitRow["UnitRate"]);
                db.AddInParam("RetailPrice", setHelper.RetailPrice);
                db.AddInParam("ord", i);
                i++;
                // BackQty is always 0 for these lines.
                db.AddInParam("BackQty", 0);
                // Batch id keys the stock line, else a new GUID.
                string StockUniqueId = string.IsNullOrEmpty(goodsInfo.GoodsBatchID) ? System.Guid.NewGuid().ToString() : goodsInfo.GoodsBatchID;
                db.AddInParam("StockUniqueId", StockUniqueId);
                db.AddInParam("PriceType", GoodsIsGift(product.goodsStatus) ? 1 : 0);
                db.AddInParam("InvoceTotal", 0);
                db.AddInParam("backreason", "");
                // OLDBILLCODE takes the optional argument, which defaults to an empty string.
                db.AddInParam("OLDBILLCODE", oldbillcode);
                db.AddInParam("SNTEXT", "");
                // JGMqty is sent as the string "0".
                db.AddInParam("JGMqty", "0");
                // A negative return value stops the method; earlier lines remain.
                db.AddReturnParam();
                db.ExecProc("GP_InsertSaleBill");
                var returnValue = db.GetReturnValue<int>();
                if (returnValue < 0)
                {
                    return "导入订单明细失败【" + product.skuName + "】";
                }
            }
            // Totals are written only after every line succeeded.
            db.ExecSQL($"update BillIndex set TotalQty={totalQty},TotalMoney={totalMoney} where billID={indexId} and billtype={vchType};");
            // Empty string signals success.
            return "";
        }
        /// <summary>
        /// 采购单明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param">接口参数</param>
        /// <param name="indexId"></param>
        /// <param name="vchType"></param>
        /// <param name="shopId"></param>
        /// <param name="productRelations"></param>
        /// <param name="unitTable"></param>
        /// <returns></returns>
        public override string AddBuyBillDetail(IDataBase db, ParamCallBack param, int indexId, int vchType,
            int shopId, List<RaldalinProductRelations> productRelations, DataTable unitTable)
        {
            // Same relation-based flow as AddSaleBillDetail, but inserting through
            // GP_InsertBuyBill.
            if (param.detail.Count <= 0)
            {
                return "请传入单据明细";
            }

            // Callback lines are processed in their given order.
            List<ParamCallBackDetail> items = param.detail;
            //入库单表头
            RaldalinStorageRelations raldalinStorageRelations = new RaldalinStorageRelations();
            // Config reused for lookups when a line's storageNo differs from the header's.
            ParamConfig paramConfig = new ParamConfig();
            paramConfig.shopId = shopId;  //在前面传输入的仓库
            var iStock = SyncFactory.GetStock(shopId.ToString());
            // totalMoney sums TaxedMoney and totalQty sums MQty.
            decimal totalMoney = 0;
            decimal totalQty = 0;
            //入库单主表记录
            GoodsBatchQuery goodsInfo;
            // Synthetic row holder shaped for GetGoodsBatchInfo, filled with the configured PRec,
            // KRec, BRec and ERec for each line.
            DataTable indexTable = new DataTable();
            indexTable.Columns.Add("PRec");
            indexTable.Columns.Add("KRec");
            indexTable.Columns.Add("BRec");
            indexTable.Columns.Add("ERec");
            // Line numbers start at 1.
            int i = 1;
            foreach (var product in items)
            {
                // The first relation matching the SKU is used.
                var product_relations = productRelations.Where(p => p.ErpProductNo == product.skuNo).FirstOrDefault(); //获取ERP厂商信息
                if (product_relations == null)
                {
                    // Unmatched SKU ends the method.
                    return "ERP中找不到商品编号:" + product.skuNo;
                }
                // Unit resolved from the related ERP product id.
                DataRow unitRow = GetUnit(product_relations.ErpProductID, unitTable, new List<ParamCallBackDetail>() { product });
                // Blank line warehouse inherits the header's.
                product.storageNo = product.storageNo.IsNullOrEmpty() ? param.storageNo : product.storageNo;
                // Configured warehouse by default; another lookup only when the line's storageNo
                // differs from the header's.
                raldalinStorageRelations.ERPType = param.raldalinConfigErp.KtypeInfo.Krec;
                //仓库不同重新获取配置信息
                if (product.storageNo != param.storageNo)
                {
                    paramConfig.shopId = shopId;  //在前面传输入的仓库
                    paramConfig.storageNo = product.storageNo;  //新的仓库
                    var raldalinConfigErp = GetErpConfig(db, paramConfig, param.RaldalinConfig);
                    raldalinStorageRelations.ERPType = raldalinConfigErp.KtypeInfo?.Krec;
                }

                // Built per line as input to the batch lookup only.
                DataRow indexrow = indexTable.NewRow();
                indexrow["PRec"] = product_relations.ErpProductID;
                indexrow["KRec"] = param.raldalinConfigErp.KtypeInfo.Krec;
                indexrow["BRec"] = param.raldalinConfigErp.BtypeInfo.Brec;
                indexrow["ERec"] = param.raldalinConfigErp.EtypeInfo.Erec;
                // Figures come from the callback line alone via the base helper.
                var setHelper = QF.QFIII92.WMS.setHelper(product);
                goodsInfo = GetGoodsBatchInfo(db, iStock, indexrow, param.orderTypeCode, vchType, product);
                // Batch data with a JobNumber is required.
                if (goodsInfo == null || goodsInfo.JobNumber.IsNullOrEmpty())
                {
                    return "商品编号:" + product.skuNo + " 批号信息错误";
                }
                // Parameters for one GP_InsertBuyBill call.
                db.AddInParam("BillID", indexId);
                db.AddInParam("KRec", raldalinStorageRelations.ERPType);
                db.AddInParam("GRec", 0);         //货位
                db.AddInParam("PRec", product_relations.ErpProductID);
                db.AddInParam("Qty", setHelper.qty);
                db.AddInParam("AssQty", setHelper.MQty);
                totalQty += setHelper.MQty;
                db.AddInParam("SalePrice", setHelper.Price);
                db.AddInParam("AssSalePrice", setHelper.MPrice);
                db.AddInParam("discount", setHelper.disCount);
                db.AddInParam("DiscountPrice", setHelper.disPrice);
                db.AddInParam("AssDiscountPrice", setHelper.MdisPrice);
                db.AddInParam("total", setHelper.Money);
                db.AddInParam("tax", setHelper.tax);
                db.AddInParam("TaxPrice", setHelper.TaxedPrice);
                db.AddInParam("AssTaxPrice", setHelper.MTaxedPrice);
                db.AddInParam("TaxTotal", setHelper.TaxedMoney);
                totalMoney += setHelper.TaxedMoney;
                // Batch price when positive, otherwise helper Price.
                db.AddInParam("CostPrice", goodsInfo.price <= 0 ? setHelper.Price : goodsInfo.price);
                db.AddInParam("jobnumber", goodsInfo.JobNumber);
                db.AddInParam("OutFactoryDate", string.IsNullOrWhiteSpace(goodsInfo.OutFactoryDate) ? null : goodsInfo.OutFactoryDate);
                db.AddInParam("ValidityPeriod", string.IsNullOrWhiteSpace(goodsInfo.UsefulEndDate) ? null : goodsInfo.UsefulEndDate);
                db.AddInParam("JobCode", string.IsNullOrWhiteSpace(goodsInfo.JobCode) ? "" : goodsInfo.JobCode);
                db.AddInParam("GermJobnumber", string.IsNullOrWhiteSpace(goodsInfo.GermJobNumber) ? "" : goodsInfo.GermJobNumber);
                db.AddInParam("CheckReportNo", string.IsNullOrWhiteSpace(goodsInfo.CheckReportNo) ? "" : goodsInfo.CheckReportNo);
                // A blank batch registration falls back to the unit row's PermitNo.
                db.AddInParam("Registration", string.IsNullOrWhiteSpace(goodsInfo.Registration) ? unitRow["PermitNo"] : goodsInfo.Registration);
                //ProviderId//供应商ID
                db.AddInParam("ProviderId", goodsInfo.GoodsOrderID.ToInt32IfNull(0) == 0 ? param.raldalinConfigErp.BtypeInfo.Brec.ToInt32IfNull(0) : goodsInfo.GoodsOrderID.ToInt32IfNull(0));
                // The ProviderId just above uses the batch's GoodsOrderID or the configured Brec
                // when that converts to 0.
                db.AddInParam("ptypeSource", 0);
                db.AddInParam("comment", product.remark.SubOrderCommentLength(255));
                db.AddInParam("Eligible", "合格");
                db.AddInParam("unit", unitRow["UnitId"]);
                db.AddInParam("UnitRate", unitRow["UnitRate"]);
                db.AddInParam("RetailPrice", setHelper.RetailPrice);
                db.AddInParam("ord", i);
                i++;
                // BackQty is always 0 here.
                db.AddInParam("BackQty", 0);
                // Batch id or a new GUID keys the stock line.
                string StockUniqueId = string.IsNullOrEmpty(goodsInfo.GoodsBatchID) ? System.Guid.NewGuid().ToString() : goodsInfo.GoodsBatchID;
                db.AddInParam("StockUniqueId", StockUniqueId);
                // Gifts get PriceType 1, others 0.
                db.AddInParam("PriceType", GoodsIsGift(product.goodsStatus) ? 1 : 0);
                db.AddInParam("InvoceTotal", 0);
                db.AddInParam("backreason", "");
                db.AddInParam("SNTEXT", "");
                db.AddInParam("JGMqty", "0");
                // A negative return value stops the method at this product.
                db.AddReturnParam();
                db.ExecProc("GP_InsertBuyBill");
                var returnValue = db.GetReturnValue<int>();
                if (returnValue < 0)
                {
                    return "导入订单明细失败【" + product.skuName + "】";
                }
            }
            // Totals are written once all lines succeed.
            db.ExecSQL($"update BillIndex set TotalQty={totalQty},TotalMoney={totalMoney} where billID={indexId} and billtype={vchType};");
            // Empty string means success.
            return "";
        }


        /// <summary>
        /// 进仓单明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param">接口参数</param>
        /// <param name="indexId"></param>
        /// <param name="vchType"></param>
        /// <param name="shopId"></param>
        /// <param name="productRelations"></param>
        /// <param name="unitTable"></param>
        /// <returns></returns>
        public override string AddOtherBillDetail(IDataBase db, ParamCallBack param, int indexId, int vchType,
            int shopId, List<RaldalinProductRelations> productRelations, DataTable unitTable)
        {
            // Relation-based flow inserting through GP_InsertStockBill.
            if (param.detail.Count <= 0)
            {
                return "请传入单据明细";
            }
            // Callback lines are handled in order.
            List<ParamCallBackDetail> items = param.detail;
            //入库单表头
            RaldalinStorageRelations raldalinStorageRelations = new RaldalinStorageRelations();
            // Config reused when a line's storageNo differs from the header's.
            ParamConfig paramConfig = new ParamConfig();
            paramConfig.shopId = shopId;  //在前面传输入的仓库
            var iStock = SyncFactory.GetStock(shopId.ToString());
            // totalMoney sums TaxedMoney although the Total parameter is Money; totalQty sums
            // MQty.
            decimal totalMoney = 0;
            decimal totalQty = 0;
            GoodsBatchQuery goodsInfo;
            //入库单主表记录
            DataTable indexTable = new DataTable();
            // Synthetic row holder for the batch lookup.
            indexTable.Columns.Add("PRec");
            indexTable.Columns.Add("KRec");
            indexTable.Columns.Add("BRec");
            indexTable.Columns.Add("ERec");
            // Line numbers start at 1.
            int i = 1;
            foreach (var product in items)
            {
                // The first relation matching the SKU supplies the ERP product.
                var product_relations = productRelations.Where(p => p.ErpProductNo == product.skuNo).FirstOrDefault(); //获取ERP厂商信息
                if (product_relations == null)
                {
                    // Unmatched SKU ends the method.
                    return "ERP中找不到商品编号:" + product.skuNo;
                }
                // Unit from the related ERP product id.
                DataRow unitRow = GetUnit(product_relations.ErpProductID, unitTable, new List<ParamCallBackDetail>() { product });
                // Blank line warehouse inherits the header's.
                product.storageNo = product.storageNo.IsNullOrEmpty() ? param.storageNo : product.storageNo;
                // Configured warehouse unless the line names a different storageNo than the
                // header.
                raldalinStorageRelations.ERPType = param.raldalinConfigErp.KtypeInfo.Krec;
                //仓库不同重新获取配置信息
                if (product.storageNo != param.storageNo)
                {
                    paramConfig.shopId = shopId;  //在前面传输入的仓库
                    paramConfig.storageNo = product.storageNo;  //新的仓库
                    var raldalinConfigErp = GetErpConfig(db, paramConfig, param.RaldalinConfig);
                    raldalinStorageRelations.ERPType = raldalinConfigErp.KtypeInfo?.Krec;
                }

                // Per-line synthetic row with configured PRec, KRec, BRec and ERec, used only by
                // GetGoodsBatchInfo.
                DataRow indexrow = indexTable.NewRow();
                indexrow["PRec"] = product_relations.ErpProductID;
                indexrow["KRec"] = param.raldalinConfigErp.KtypeInfo.Krec;
                indexrow["BRec"] = param.raldalinConfigErp.BtypeInfo.Brec;
                indexrow["ERec"] = param.raldalinConfigErp.EtypeInfo.Erec;
                // Figures come from the callback line alone.
                var setHelper = QF.QFIII92.WMS.setHelper(product);
                goodsInfo = GetGoodsBatchInfo(db, iStock, indexrow, param.orderTypeCode, vchType, product);
                // Batch data with a JobNumber is required.
                if (goodsInfo == null || goodsInfo.JobNumber.IsNullOrEmpty())
                {
                    return "商品编号:" + product.skuNo + " 批号信息错误";
                }
                // Parameters for one GP_InsertStockBill call, with Price, AssPrice and total but
                // no tax fields.
                db.AddInParam("BillID", indexId);
                db.AddInParam("KRec", raldalinStorageRelations.ERPType);
                db.AddInParam("GRec", 0);         //货位
                db.AddInParam("PRec", product_relations.ErpProductID);
                db.AddInParam("Qty", setHelper.qty);
                db.AddInParam("AssQty", setHelper.MQty);
                totalQty += setHelper.MQty;
                db.AddInParam("Price", setHelper.Price);
                db.AddInParam("AssPrice", setHelper.MPrice);
                db.AddInParam("total", setHelper.Money);
                totalMoney += setHelper.TaxedMoney;
                // Batch price when positive, otherwise helper Price.
                db.AddInParam("CostPrice", goodsInfo.price <= 0 ? setHelper.Price : goodsInfo.price);
                db.AddInParam("jobnumber", goodsInfo.JobNumber);
                db.AddInParam("OutFactoryDate", string.IsNullOrWhiteSpace(goodsInfo.OutFactoryDate) ? null : goodsInfo.OutFactoryDate);
                db.AddInParam("ValidityPeriod", string.IsNullOrWhiteSpace(goodsInfo.UsefulEndDate) ? null : goodsInfo.UsefulEndDate);
                db.AddInParam("JobCode", string.IsNullOrWhiteSpace(goodsInfo.JobCode) ? "" : goodsInfo.JobCode);
                db.AddInParam("GermJobnumber", string.IsNullOrWhiteSpace(goodsInfo.GermJobNumber) ? "" : goodsInfo.GermJobNumber);
                db.AddInParam("CheckReportNo", string.IsNullOrWhiteSpace(goodsInfo.CheckReportNo) ? "" : goodsInfo.CheckReportNo);
                // A blank batch registration falls back to the unit row's PermitNo only when
                // vchType is 91; any other type sends an empty string.
                db.AddInParam("Registration", string.IsNullOrWhiteSpace(goodsInfo.Registration) ? (vchType == 91 ? unitRow["PermitNo"] : "") : goodsInfo.Registration);
                // Provider from the batch's GoodsOrderID, or the configured Brec when that
                // converts to 0.
                db.AddInParam("ProviderId", goodsInfo.GoodsOrderID.ToInt32IfNull(0) == 0 ? param.raldalinConfigErp.BtypeInfo.Brec.ToInt32IfNull(0) : goodsInfo.GoodsOrderID.ToInt32IfNull(0));
                db.AddInParam("ptypeSource", 0);
                db.AddInParam("comment", product.remark.SubOrderCommentLength(255));
                db.AddInParam("Eligible", "合格");
                db.AddInParam("unit", unitRow["UnitId"]);
                db.AddInParam("UnitRate", unitRow["UnitRate"]);
                db.AddInParam("RetailPrice", setHelper.RetailPrice);
                db.AddInParam("ord", i);
                i++;
                // Batch id or a new GUID keys the stock line.
                string StockUniqueId = string.IsNullOrEmpty(goodsInfo.GoodsBatchID) ? System.Guid.NewGuid().ToString() : goodsInfo.GoodsBatchID;
                db.AddInParam("StockUniqueId", StockUniqueId);
                db.AddInParam("SNTEXT", "");
                // A negative return value stops the method at this product.
                db.AddReturnParam();
                db.ExecProc("GP_InsertStockBill");
                var returnValue = db.GetReturnValue<int>();
                if (returnValue < 0)
                {
                    return "导入订单明细失败【" + product.skuName + "】";
                }
            }
            // Totals are written only after every line succeeded.
            db.ExecSQL($"update BillIndex set TotalQty={totalQty},TotalMoney={totalMoney} where billID={indexId} and billtype={vchType};");
            // Empty string signals success.
            return "";
        }
    }
}
