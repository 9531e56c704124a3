/*
 * Writes a warehouse callback's detail lines back into an existing ERP bill, with one path for
 * purchase bills and one for other in/out bills. Each callback detail is matched to an existing
 * ERP detail row by detail id and product code, then by product code and unit name, then by
 * product code alone; unmatched details become new rows filled mostly with zeros. Matched rows get
 * quantities, prices and units from IxsaVanOrderTaxHelper and the rest from the matched row, in a
 * DataTable shaped like a SQL table type. The bill's old detail rows are then deleted, the table
 * is inserted through a stored procedure, and the BillIndex totals are rewritten. Both paths
 * return an empty string on success or a message on failure, and report through isCheckBatch
 * whether new rows or batch changes occurred.
 */
using System;
using System.Linq;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Data;
using System.Collections.Generic;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.ERP.Interface;

namespace  RALDALIN.Client.Business.Sync.ERP.Version.A8.Base
{
    public partial class WMS : IWMS
    {            

        #region 封装代码
        /// <summary>
        /// 修改销售订单明细
        /// </summary>
        /// <param name="shopID"></param>
        /// <param name="param"></param>
        /// <param name="billType"></param>
        /// <param name="dtDetail"></param>
        /// <returns></returns>
        public string UpdateBuyBillDetail(IDataBase db,int shopID, ParamCallBack param, string billType, DataTable dtDetail,out bool isCheckBatch)
        {
            // isCheckBatch starts true and is cleared only when a detail has no matching ERP row;
            // the early return below still hands back true.
            isCheckBatch = true;
            var details = param.detail;
            // Null or empty callback details end the call with a message before any database work.
            if (details == null || details.Count == 0)
            {
                return  "回写单据明细为空";
            }
            try
            {
                // Declaring a variable of table type TbType_Buy and selecting from it returns no
                // rows but the full column schema, so dtBuyBill has exactly the columns
                // GP_InsertBuyBillDT takes later.
                var sqlBuyBill = "declare @p1 dbo.TbType_Buy; select * from @p1";
                var dtBuyBill = db.GetDataTable(sqlBuyBill);

                // isSetDate decides below whether production and validity dates are kept for
                // products that do not use batch numbers.
                bool isSetDate = this.IsSetDate(param.RaldalinConfig.ExtInfo);
                List<string> productIds = new List<string>();
                // Collects the ptypeid of each existing detail row, skipping values already
                // listed, for the unit lookup.
                foreach (DataRow item in dtDetail.Rows)
                {
                    if (!productIds.Contains(item["ptypeid"]))
                    {
                        productIds.Add(item["ptypeid"].ToString());
                    }
                }
                DataTable dtProductUnit = new DataTable();
                // More than 30 ids are looked up in pages of 30 and merged; for 65 ids, take 1
                // covers ids 0–29, take 2 covers 30–59, take 3 covers 60–64, and the loop then
                // stops because 3*30=90 is not below 65.
                if (productIds.Count > 30)
                {
                    var take = 1;
                    var single = 30;
                    DataTable dtTable = new DataTable();
                    do
                    {
                        // An empty page means all ids are consumed, so the loop breaks before
                        // another query.
                        var productIdList = productIds.Skip((take - 1) * single).Take(single)?.ToList();
                        if (productIdList == null || !productIdList.Any())
                        {
                            break;
                        }
                        // Only non-empty page results are merged, so dtProductUnit keeps the
                        // schema of the first non-empty page.
                        dtTable = SyncFactory.GetProduct(shopID.ToString()).GetProductUnitByPtypeId(db, productIdList.ToJoinSqlString());
                        if (dtTable != null && dtTable.Rows.Count > 0)
                        {
                            dtProductUnit.Merge(dtTable);
                        }
                        take++;
                    } while ((take - 1) * single < productIds.Count);
                }
                else
                {
                    // Thirty or fewer ids, including none, go in a single query.
                    dtProductUnit = SyncFactory.GetProduct(shopID.ToString()).GetProductUnitByPtypeId(db, productIds.ToJoinSqlString());
                }
                // Without unit rows no detail can be priced, so the method stops with a message.
                if (dtProductUnit == null || dtProductUnit.Rows.Count == 0)
                {
                    return  "未找到商品的单位信息";
                }
                // param2 and KtypeInfo are reused for every detail; KtypeInfo is reset from each
                // matched row before any warehouse lookup.
                var param2 = new ParamConfig();
                KtypeInfo KtypeInfo = new KtypeInfo();
                // The totals only sum matched details; rows added by AddNewBuyDetail contribute
                // nothing to the BillIndex totals.
                decimal totalQty = 0;
                decimal totalMoney = 0;
           
                foreach (var item in details)
                {                    
                    // The three Select filters run in order, each only when the previous one found
                    // nothing, and the first row of the first hit is used.
                    var rows = dtDetail.Select(string.Format("Id={0} and PUserCode='{1}'", item.erpdetailId.ToInt32IfNull(0),item.skuNo));
                    if (rows == null || rows.Count() <= 0)//未匹配到，则用传过来的规格和商品编码去匹配
                    {
                        rows = dtDetail.Select("PUserCode='" + item.skuNo + "' and SaleUnitName='"+item.assUnit+"'");
                    }
                    if (rows == null || rows.Count() <= 0)//未匹配到，则再用商品编码去匹配
                    {
                        rows = dtDetail.Select("PUserCode='" + item.skuNo + "'");
                    }

                    // No match at all: a new row takes its date, STypeID and bill number from the
                    // first existing detail row, so dtDetail must have at least one row here.
                    if (rows == null || rows.Count() <= 0)
                    {
                        var buyBillDetailNew = dtBuyBill.NewRow();
                        buyBillDetailNew["MakeDate"] = dtDetail.Rows[0]["BillDate"];
                        buyBillDetailNew["STypeID"] = dtDetail.Rows[0]["Stypeid"];
                        buyBillDetailNew["BillNumberID"] = dtDetail.Rows[0]["BillNumberId"].ToString();
                        this.AddNewBuyDetail(db, shopID, item, buyBillDetailNew);
                        dtBuyBill.Rows.Add(buyBillDetailNew);
                        // Any added row clears isCheckBatch for the whole call.
                        isCheckBatch = false;
                        continue;
                    }

                    var row = rows[0];
                    var buyBill = dtBuyBill.NewRow();
                    buyBill["BillNumberID"] = row["BillNumberID"];
                    buyBill["PtypeID"] = row["PtypeID"];
                    // The unit row for this product, chosen with this callback detail, goes with
                    // the matched row into GetBackTaxHelper, whose fields supply the quantity,
                    // price, discount, tax and unit values below.
                    var unit = GetUnit(rows[0]["ptypeid"].ToString(),dtProductUnit, new List<ParamCallBackDetail> { item });
                    IxsaVanOrderTaxHelper t;
                    IxsaVanOrderTaxHelper backTax = new IxsaVanOrderTaxHelper(db, shopID).GetBackTaxHelper(item, row, unit);
                    t = backTax;
                    buyBill["Qty"] = t.qty;
                    buyBill["SalePrice"] = t.Price;
                    buyBill["Discount"] = t.disCount;
                    buyBill["DiscountPrice"] = t.disPrice;
                    buyBill["Jobno"] = row["jobnumber"];
                    buyBill["Total"] = t.disMoney;
                    buyBill["MakeDate"] = row["BillDate"];
                    buyBill["TaxPrice"] = t.TaxedPrice;
                    buyBill["TaxTotal"] = t.TaxedMoney;
                    var remark = item.remark;
                    // The callback remark is limited to 255 before it is stored as the comment.
                    buyBill["Comment"] = OrderImportUtil.SubOrderCommentLength(remark, 255);
                    buyBill["OrderID"] = row["OrderID"];
                    buyBill["intIsUnit2"] = 0;
                    // Serial numbers get the callback quantity only for serial-managed products;
                    // otherwise zero is passed.
                    if (row["IfSerial"].ToBoolean(false))
                    {
                        buyBill["Serial"] = GetSerial(item.qty.ToDecimalIfNull(decimal.Zero), item.serialNo);
                    }
                    else
                    {
                        buyBill["Serial"] = GetSerial(decimal.Zero, item.serialNo);
                    }

                    // For products without batch numbers the batch number is cleared and the dates
                    // survive only when isSetDate is true; this writes back into the callback
                    // detail itself.
                    if (!row["IfUseGoodsNum"].ToBoolean(false))
                    {
                        item.batchNumber = "";
                        item.manufactureDate = isSetDate ? item.manufactureDate : "";
                        item.validityDate = isSetDate ? item.validityDate : "";
                    }
                    buyBill["GoodsNumber"] = item.batchNumber;
                    buyBill["ProduceDate"] = item.manufactureDate;
                    buyBill["ValidDate"] = item.validityDate;
                    buyBill["GoodsBTypeID"] = row["GoodsBTypeID"];
                    buyBill["Tax"] = t.tax;
                    buyBill["SaleTotal"] = t.SaleTotal;
                    buyBill["STypeID"] = row["STypeID"];
                    buyBill["FromBillNumberID"] = row["FromBillNumberID"];
                    buyBill["FromBillID"] = row["FromBillID"];
                    buyBill["TaxMoney"] = t.TaxMoney;
                    buyBill["NSalePrice"] = t.NSalePrice;
                    buyBill["NSaleTotal"] = t.NSaleTotal;
                    buyBill["NDiscountPrice"] = t.NDiscountPrice;
                    buyBill["NTotal"] = t.NTotal;
                    buyBill["NTaxPrice"] = t.NTaxPrice;
                    buyBill["NTaxTotal"] = t.NTaxTotal;
                    buyBill["NTaxMoney"] = t.NTaxMoney;
                    // The warehouse and cargo start as the ERP row's own values.
                    KtypeInfo.KtypeID = row["KTypeID"].ToString();
                    KtypeInfo.CargoId = row["CargoId"].ToString();
                    // If the detail's storage number differs from the callback header's or from
                    // the row's warehouse code, warehouse and cargo are looked up again through
                    // GetErpConfig; e.g. header "A", detail "A", row "B" still triggers the
                    // lookup.
                    if (item.storageNo != param.storageNo || item.storageNo != rows[0]["kUserCode"].ToString())
                    {
                        param2.shopId = shopID;
                        param2.storageNo = item.storageNo;
                        param2.erpBillKtypeId = KtypeInfo.KtypeID;
                        KtypeInfo = GetErpConfig(db, param2, param.RaldalinConfig).KtypeInfo;
                    }
                    buyBill["KTypeID"] = KtypeInfo.KtypeID;
                    buyBill["CargoId"] = KtypeInfo.CargoId;
                    // Base, N-unit and M-unit ids and quantities come from the tax helper, while
                    // the unit message columns are copied from the ERP row.
                    buyBill["UnitId"] = t.baseUnitId;
                    buyBill["NUnitId"] = t.nUnitID;
                    buyBill["NQty"] = t.nQty;
                    buyBill["UnitRate"] = t.unitRate;
                    buyBill["NUnitMsg"] = row["NUnitMsg"];
                    buyBill["MUnitId"] = t.MUnitID;
                    buyBill["MQty"] = t.MQty;
                    buyBill["MUnitRate"] = t.MUnitRate;
                    buyBill["MUnitMsg"] = row["MUnitMsg"];
                    buyBill["MSalePrice"] = t.MPrice;
                    buyBill["MDiscountPrice"] = t.MdisPrice;
                    buyBill["MTaxPrice"] = t.MTaxedPrice;
                    buyBill["CurMSalePrice"] = t.CurMSalePrice;
                    buyBill["CurMDiscountPrice"] = t.CurMDiscountPrice;
                    buyBill["CurMTaxPrice"] = t.CurMTaxPrice;
                    buyBill["ItemId"] = row["ItemId"];
                    buyBill["IsCombined"] = row["IsCombined"];
                    buyBill["CompleteQty"] = row["CompleteQty"];
                    buyBill["entryCode"] = row["entryCode"];
                    buyBill["InvoiceQty"] = row["InvoiceQty"];
                    buyBill["InvoiceMoney"] = row["InvoiceMoney"];
                    buyBill["NInvoiceMoney"] = row["NInvoiceMoney"];
                    // The gift flag comes from the callback goods status, not from the ERP row.
                    buyBill["IsGift"] = IWMS.GoodsIsGift(item.goodsStatus);
                    buyBill["CompleteTotal"] = row["CompleteTotal"];
                    buyBill["NCompleteTotal"] = row["NCompleteTotal"];
                    buyBill["LendBillID"] = row["LendBillID"];
                    buyBill["LendBillNumberID"] = row["LendBillNumberID"];
                    // ID is zeroed and ShowOrder is renumbered by SetTabelShowOrder after the
                    // loop.
                    buyBill["ID"] = 0;
                    buyBill["ShowOrder"] = 0;
                    buyBill["AskBillID"] = row["AskBillID"];
                    buyBill["AskBillNumberID"] = row["AskBillNumberID"];
                    buyBill["PriceSource"] = row["PriceSource"];
                    dtBuyBill.Rows.Add(buyBill);
                    // Quantity and taxed money of each matched row feed the BillIndex update.
                    totalQty += t.qty;
                    totalMoney += t.TaxedMoney;

                }

                // The WMSException is caught by the handler below and returned as a message.
                if (dtBuyBill == null || dtBuyBill.Rows.Count == 0)
                {
                    throw new WMSException(-2, "组装明细错误");
                }
                // SetTabelShowOrder renumbers the ShowOrder column across all built rows.
                SetTabelShowOrder(dtBuyBill, "ShowOrder");
                #region 删除草稿单数量
                // Draft quantities for the bill are removed before its detail rows are deleted and
                // rewritten.
                this.DelDraftQTY(db, dtDetail.Rows[0]["BillNumberId"].ToInt32IfNull(0), billType.ToInt32IfNull(0));
                #endregion
                //进行回写
                db.ExecSQL(string.Format("delete BuyBill where BillNumberID = {0};", dtDetail.Rows[0]["BillNumberId"]));
                // The built table goes to GP_InsertBuyBillDT as structured parameter tb; this
                // method opens no transaction around the delete and insert.
                db.AddInParam("tb", SqlDbType.Structured, "TbType_Buy", dtBuyBill);
                db.ExecProc("GP_InsertBuyBillDT");
                // When isBillDate is false the update also sets BillDate from the callback bill
                // date, with single quotes doubled.
                bool isBillDate = IsBillDate(param.RaldalinConfig.ExtInfo);
                // totalmoney and NTotalMoney both get totalMoney with two decimals, e.g. 12.5
                // becomes "12.50", and the row is found by bill type and ERP bill number.
                db.ExecSQL(string.Format("update BillIndex set LastUpdateTime='{0}',totalqty = {1},totalmoney = {2},NTotalMoney= {3}{4} where billtype = {5} and Billcode = '{6}';", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), totalQty, totalMoney.ToString("0.00"), totalMoney.ToString("0.00"), isBillDate ? "" : ",BillDate='" + param.billDate.ToDateStr(DateTime.Now).Replace("'", "''") + "'", billType.ToInt32IfNull(0), (param.ERPBillNo ?? "").Replace("'", "''")));
            }
            catch (Exception ex)
            {
                // Any exception, including the one thrown above, becomes a message with this
                // prefix.
                return "修改单据明细出错：" + ex.Message;
            }
            // An empty string means the write-back succeeded.
            return  "";
        }

        #region 增加销售订单明细
        /// <summary>
        /// 增加销售订单明细
        /// </summary>
        /// <param name="shopID"></param>
        /// <param name="detail"></param>
        /// <param name="rowNew"></param>
        public virtual void AddNewBuyDetail(IDataBase db,int shopId, ParamCallBackDetail detail, DataRow rowNew)
        {
            // The returned row supplies the product id, warehouse, cargo and unit data for the new
            // line, looked up by product code, storage number and unit name.
            var paramSet = GetBillNewDetailParam(db, shopId, detail.skuNo, detail.storageNo, detail.assUnit);

            rowNew["PtypeID"] = paramSet["ptypeid"];
            // The callback quantity is kept while every price, discount and total is zero.
            rowNew["Qty"] = detail.qty;
            rowNew["SalePrice"] = 0;
            rowNew["Discount"] = 0;
            rowNew["DiscountPrice"] = 0;
            rowNew["Jobno"] = "";
            rowNew["Total"] = 0;
            rowNew["TaxPrice"] = 0;
            rowNew["TaxTotal"] = 0;
            // The comment records the assist quantity and unit, e.g. assQty "2" and assUnit "箱"
            // give " 回写新增：2箱".
            rowNew["Comment"] = OrderImportUtil.SubOrderCommentLength((" 回写新增：" + detail.assQty) + detail.assUnit, 255);
            // OrderID -1 sets these added rows apart from rows copied from the ERP bill.
            rowNew["OrderID"] = -1;
            rowNew["intIsUnit2"] = 0;
            // Serial numbers get the quantity only when the product is serial-managed.
            rowNew["Serial"] = GetSerial(paramSet["IfSerial"].ToBoolean(false) ? detail.qty.ToDecimalIfNull(decimal.Zero) : decimal.Zero, detail.serialNo);

            // Here batch number and both dates are cleared for every non-batch product, regardless
            // of the isSetDate setting used in the update path.
            if (!paramSet["IfUseGoodsNum"].ToBoolean(false))
            {
                detail.batchNumber = "";
                detail.manufactureDate = "";
                detail.validityDate = "";
            }
            rowNew["GoodsNumber"] = detail.batchNumber;
            rowNew["ProduceDate"] = detail.manufactureDate;
            rowNew["ValidDate"] = detail.validityDate;
            rowNew["GoodsBTypeID"] = "";
            rowNew["Tax"] = 0;
            rowNew["SaleTotal"] = 0;
            rowNew["KTypeID"] = paramSet["ktypeId"];
            rowNew["FromBillNumberID"] = "0";
            rowNew["FromBillID"] = "0";
            rowNew["TaxMoney"] = 0;
            rowNew["NSalePrice"] = 0;
            rowNew["NSaleTotal"] = 0;
            rowNew["NDiscountPrice"] = 0;
            rowNew["NTotal"] = 0;
            rowNew["NTaxPrice"] = 0;
            rowNew["NTaxTotal"] = 0;
            rowNew["NTaxMoney"] = 0;
            rowNew["CargoId"] = paramSet["cargoid"];
            rowNew["UnitId"] = paramSet["defaultUnit"];
            rowNew["NUnitId"] = paramSet["nUnitid"];
            // NQty is the quantity divided by nUnitrate when the rate is positive, else zero;
            // quantity 24 with rate 12 gives 2.
            rowNew["NQty"] = paramSet["nUnitrate"].ToDecimalIfNull(decimal.Zero) > 0 ? detail.qty.ToDecimalIfNull(decimal.Zero) / paramSet["nUnitrate"].ToDecimalIfNull(decimal.Zero) : decimal.Zero;
            rowNew["UnitRate"] = paramSet["nUnitrate"];
            rowNew["NUnitMsg"] = "";
            // The M unit uses the product's unitid and unitrate, with the callback assist quantity
            // as MQty.
            rowNew["MUnitId"] = paramSet["unitid"];
            rowNew["MQty"] = detail.assQty;
            rowNew["MUnitRate"] = paramSet["unitrate"];
            rowNew["MUnitMsg"] = "";
            rowNew["MSalePrice"] = 0;
            rowNew["MDiscountPrice"] = 0;
            rowNew["MTaxPrice"] = 0;
            rowNew["CurMSalePrice"] = 0;
            rowNew["CurMDiscountPrice"] = 0;
            rowNew["CurMTaxPrice"] = 0;
            rowNew["ItemId"] = 0;
            rowNew["IsCombined"] = 0;
            rowNew["CompleteQty"] = "0";
            rowNew["entryCode"] = "";
            rowNew["InvoiceQty"] = "0";
            rowNew["InvoiceMoney"] = "0";
            rowNew["NInvoiceMoney"] = "0";
            rowNew["IsGift"] = IWMS.GoodsIsGift(detail.goodsStatus);
            rowNew["CompleteTotal"] = "0";
            rowNew["NCompleteTotal"] = "0";
            rowNew["LendBillID"] = "0";
            rowNew["LendBillNumberID"] = "0";
            rowNew["ID"] = 0;
            rowNew["ShowOrder"] = 0;
            rowNew["AskBillID"] = 0;
            rowNew["AskBillNumberID"] = 0;
            rowNew["PriceSource"] = 0;
        }
        #endregion

        #endregion


        #region 其它单据修改结构
        /// <summary>
        /// 回写其他单据明细结构
        /// </summary>
        /// <param name="shopID"></param>
        /// <param name="param"></param>
        /// <param name="billType"></param>
        /// <param name="dtDetail"></param>
        /// <returns></returns>
        public virtual string UpdateOtherBillDetail(IDataBase db,int shopID, ParamCallBack param, string billType, DataTable dtDetail,out bool isCheckBatch)
        {
            // Like the purchase path, isCheckBatch stays true unless a new row is added or a batch
            // entry reports a product update.
            isCheckBatch = true;
            var details = param.detail;
            if (details == null || details.Count == 0)
            {
                return "回写单据明细为空";
            }
            // The transaction starts only after the empty check, is committed at the end, and is
            // rolled back on the unit failure and in the catch.
            db.BeginTransaction();
            try
            {
                // Zero-row select that gives dtOtherBill the schema of TBType_OtherInOutBill.
                var sqlOtherBillBill = "declare @p1 dbo.TBType_OtherInOutBill; select * from @p1";
                var dtOtherBill = db.GetDataTable(sqlOtherBillBill);

                decimal totalQty;
                totalQty = 0;
                decimal totalMoney;
                totalMoney = 0;

                List<string> productIds = new List<string>();
                foreach (DataRow item in dtDetail.Rows)
                {
                    if (!productIds.Contains(item["ptypeid"]))
                    {
                        productIds.Add(item["ptypeid"].ToString());
                    }
                }
                // Unlike the purchase path, all product ids go in a single query with no paging.
                var dtProductUnit = SyncFactory.GetProduct(shopID.ToString()).GetProductUnitByPtypeId(db, productIds.ToJoinSqlString());
                if (dtProductUnit == null || dtProductUnit.Rows.Count == 0)
                {
                    // The transaction is rolled back before this early return.
                    db.RollbackTransaction();
                    return "未找到商品的单位信息";
                }
                string remark = "";
                bool isSetDate;
                isSetDate = IsSetDate(param.RaldalinConfig.ExtInfo);
                foreach (var detail in details)
                {
                    // The remark of this detail is used for every row it produces, including each
                    // batch split.
                    remark = detail.remark;
                    var rows = dtDetail.Select(string.Format("Id={0} and PUserCode='{1}'", detail.erpdetailId.ToInt32IfNull(0), detail.skuNo));
                    if (rows == null || rows.Count() <= 0)//未匹配到，则用传过来的规格和商品编码去匹配
                    {
                        rows = dtDetail.Select("PUserCode='" + detail.skuNo + "' and SaleUnitName='" + detail.assUnit + "'");
                    }
                    if (rows == null || rows.Count() <= 0)//未匹配到，则再用商品编码去匹配
                    {
                        rows = dtDetail.Select("PUserCode='" + detail.skuNo + "'");
                    }
                    // Unmatched details take bill number, type, STypeId and BTypeID from the first
                    // existing detail row, and only their quantity counts toward totalQty.
                    if (rows == null || rows.Count() <= 0)
                    {
                        // BTypeID is added only to hold the bill's BTypeID and is removed again
                        // before the table is sent to the procedure.
                        if (!dtOtherBill.Columns.Contains("BTypeID"))
                        {
                            dtOtherBill.Columns.Add("BTypeID");//单据上传了BTypeID传，没有传新增时不会自动增加BTypeID列
                        }
                        var detailNew = dtOtherBill.NewRow();
                        detailNew["BillNumberID"] = dtDetail.Rows[0]["BillNumberID"];
                        detailNew["BillType"] = dtDetail.Rows[0]["BillType"];
                        detailNew["STypeId"] = dtDetail.Rows[0]["STypeId"];
                        detailNew["BTypeID"] = dtDetail.Rows[0]["BTypeID"].ToString();
                        decimal newDetailQty = detail.qty.ToDecimalIfNull(decimal.Zero);
                        this.AddNewOtherDetail(db, shopID, detail, detailNew);
                        isCheckBatch = false;
                        totalQty += newDetailQty;
                        continue;
                    }
                    var row = rows[0];
                    // The unit row may be replaced below when the batch quantity differs from the
                    // requested quantity.
                    var unit = GetUnit(row["ptypeid"].ToString(),dtProductUnit, new List<ParamCallBackDetail> { detail });
                    var goodsBatchQuerys = new List<GoodsBatchQuery>();

                    // Batch-managed products get their batch list from stock for out bills and
                    // from the callback for other types.
                    if (row["IfUseGoodsNum"].ToBoolean(false))//启用批次
                    {                      
                        // For OtherOutOrderVchtype bills the batches come from
                        // GetGoodsBatchInfoList; if the first batch quantity differs from the
                        // requested one, the unit switches to the product's default unit row
                        // (IsDefaultUnit=1).
                        if (billType == OtherOutOrderVchtype)//销售出库时处理
                        {
                            goodsBatchQuerys = GetGoodsBatchInfoList(db, shopID, row, "", billType.ToInt32IfNull(0), detail);
                            if (goodsBatchQuerys != null&&goodsBatchQuerys.Count>0&&goodsBatchQuerys[0].qty!= detail.qty.ToDecimalIfNull(decimal.Zero))
                            {
                                unit = dtProductUnit != null ? dtProductUnit.Select("ptypeid = '"+ row["ptypeid"].ToString() + "' and IsDefaultUnit=1").FirstOrDefault() : null;
                            }
                        }
                        else
                        {
                            // Other bill types get a single batch built from the callback batch
                            // number and dates, costed at the row's GoodsCostPrice.
                            goodsBatchQuerys.Add(new GoodsBatchQuery
                            {
                                JobNumber = detail.batchNumber,
                                OutFactoryDate = detail.manufactureDate,
                                UsefulEndDate = detail.validityDate,
                                ptypeId = row["PtypeId"].ToString(),
                                ktypeId = row["ktypeId"].ToString(),
                                qty = detail.qty.ToDecimalIfNull(decimal.Zero),
                                price = rows[0]["GoodsCostPrice"].ToDecimalIfNull(decimal.Zero)
                            });
                        }
                    }
                    else
                    {
                        // Non-batch products get one entry whose dates come from the callback when
                        // isSetDate is true, otherwise from the existing row.
                        goodsBatchQuerys.Add(new GoodsBatchQuery
                        {
                            JobNumber = "",//清空批次号,因为商品没有启用批次，BillIndex的列也没有启用批次也，但是InOutBill存储过程会判断批次号，只要有批次号写了数据，它就写入，忽略启用批次的设置
                            OutFactoryDate = isSetDate ? detail.manufactureDate : row["ProduceDate"].ToString(),
                            UsefulEndDate = isSetDate ? detail.validityDate : row["ValidDate"].ToString(),
                            ptypeId = row["PtypeId"].ToString(),
                            ktypeId = row["ktypeId"].ToString(),
                            qty = detail.qty.ToDecimalIfNull(decimal.Zero),
                            price = rows[0]["GoodsCostPrice"].ToDecimalIfNull(decimal.Zero)
                        });
                    }
                    // Each batch entry becomes its own detail row, so one callback detail can
                    // split into several rows.
                    foreach (var goodsBatchQuery in goodsBatchQuerys)
                    {
                        if (row["IfUseGoodsNum"].ToBoolean(false))
                        {
                            // A differing batch quantity overwrites the detail's quantity and
                            // assist quantity, sets the base unit at rate 1 and recomputes the
                            // unit; for qty 10 split into batches 6 and 4, the first sets qty 6
                            // and the second then sees 4≠6 and sets qty 4.
                            if (!goodsBatchQuery.qty.Equals(detail.qty.ToDecimalIfNull(decimal.Zero)))
                            {
                                detail.qty = goodsBatchQuery.qty.ToString();
                                detail.assQty = goodsBatchQuery.qty.ToString();
                                detail.assUnit = detail.unit;
                                detail.unitRate = "1";
                                unit = GetUnit(rows[0]["ptypeid"].ToString(), dtProductUnit, new List<ParamCallBackDetail> { detail });
                            }
                            // Once any batch entry has productIsUpdate set, isCheckBatch stays
                            // false for the rest of the call.
                            isCheckBatch = isCheckBatch && (goodsBatchQuery.productIsUpdate ? false : true);
                        }
                        IxsaVanOrderTaxHelper t;
                        IxsaVanOrderTaxHelper backTax = new IxsaVanOrderTaxHelper(db, shopID).GetBackTaxHelper(detail, row, unit);
                        t = backTax;

                        var otherBillDetail = dtOtherBill.NewRow();
                        otherBillDetail["BillNumberID"] = row["BillNumberID"];
                        otherBillDetail["BillType"] = row["BillType"];

                        // The warehouse, and CargoId further down, come from the ERP configuration
                        // rather than from the matched row.
                        otherBillDetail["KTypeId"] = param.raldalinConfigErp.KTypeId;

                        otherBillDetail["PTypeId"] = row["PTypeId"];
                        otherBillDetail["Qty"] = t.qty;

                        otherBillDetail["JobNumber"] = row["JobNumber"];
                        otherBillDetail["GoodsNo"] = row["GoodsNo"];
                        // OutFactoryDate gets the callback bill date, while the batch dates go to
                        // ProduceDate and ValidDate.
                        otherBillDetail["OutFactoryDate"] = param.billDate; 
                        otherBillDetail["Comment"] = OrderImportUtil.SubOrderCommentLength(remark, 255);
                        otherBillDetail["IsUnit2"] = row["IsUnit2"];
                        if (rows[0]["IfSerial"].ToBoolean(false))
                        {
                                // Serial-managed rows get serials from the overload that takes the
                                // database, count 1, the batch entry and the row's STypeId.
                                otherBillDetail["Serial"] = GetSerial(db, 1, detail.serialNo, goodsBatchQuery, row["STypeId"].ToString());
                                isCheckBatch = isCheckBatch && (goodsBatchQuery.productIsUpdate ? false : true);                           
                        }
                        else
                        {
                            otherBillDetail["Serial"] = "";
                        }
                        otherBillDetail["InputCostPrice"] = row["InputCostPrice"];
                        otherBillDetail["GoodsOrder"] = row["GoodsOrder"];
                        otherBillDetail["GoodsNumber"] = goodsBatchQuery.JobNumber;
                        otherBillDetail["ProduceDate"] = goodsBatchQuery.OutFactoryDate;
                        otherBillDetail["ValidDate"] = goodsBatchQuery.UsefulEndDate;
                        otherBillDetail["GoodsBTypeID"] = row["GoodsBTypeID"];
                        // Cost price comes from the batch entry, while GoodsCostTotal is copied
                        // unchanged from the ERP row.
                        otherBillDetail["GoodsCostPrice"] = goodsBatchQuery.price;
                        otherBillDetail["GoodsCostTotal"] = row["GoodsCostTotal"];
                        otherBillDetail["HandZeroCost"] = row["HandZeroCost"];
                        otherBillDetail["Price"] = t.Price;
                        otherBillDetail["Total"] = t.disMoney;
                        otherBillDetail["STypeId"] = row["STypeId"];
                        otherBillDetail["UnitId"] = t.baseUnitId;
                        otherBillDetail["NUnitId"] = t.nUnitID;
                        otherBillDetail["NQty"] = t.nQty;
                        otherBillDetail["UnitRate"] = t.unitRate;
                        otherBillDetail["NUnitMsg"] = row["NUnitMsg"];
                        otherBillDetail["MUnitId"] = t.MUnitID;
                        otherBillDetail["MQty"] = t.MQty;
                        otherBillDetail["MUnitRate"] = t.MUnitRate;
                        otherBillDetail["MUnitMsg"] = row["MUnitMsg"];
                        otherBillDetail["MPrice"] = row["MPrice"];
                        otherBillDetail["CargoId"] = param.raldalinConfigErp.KtypeInfo.CargoId;
                        otherBillDetail["ItemId"] = row["ItemId"];
                        otherBillDetail["IsCombined"] = row["IsCombined"];
                        otherBillDetail["ShowOrder"] = 0;
                        // contractid is copied only when the existing detail table has that
                        // column.
                        if (row.Table.Columns.Contains("contractid"))
                        {
                            otherBillDetail["contractid"] = row["contractid"];
                        }
                        dtOtherBill.Rows.Add(otherBillDetail);
                        totalQty += t.qty;
                        totalMoney += t.TaxedMoney;
                    }
                }
                // This exception reaches the handler below, which rolls back and returns the
                // message.
                if (dtOtherBill == null || dtOtherBill.Rows.Count == 0)
                {
                    throw new WMSException(-2, "组装明细错误");
                }
                SetTabelShowOrder(dtOtherBill, "ShowOrder");
                // Dropping BTypeID makes the table match TBType_OtherInOutBill again.
                if (dtOtherBill.Columns.Contains("BTypeID"))
                {
                    dtOtherBill.Columns.Remove("BTypeID");
                }
                #region 删除草稿单数量
                // Draft quantities are removed before the old detail rows are deleted.
                this.DelDraftQTY(db, dtDetail.Rows[0]["BillNumberId"].ToInt32IfNull(0), billType.ToInt32IfNull(0));
                #endregion
                //进行回写
                db.ExecSQL(string.Format("delete otherinoutbill where BillNumberID = {0};", dtDetail.Rows[0]["BillNumberId"]));
                // The table goes to Gp_InsertOtherInOutBillDT as structured parameter details.
                db.AddInParam("details", SqlDbType.Structured, "TBType_OtherInOutBill", dtOtherBill);
                db.ExecProc("Gp_InsertOtherInOutBillDT");
                bool isBillDate = IsBillDate(param.RaldalinConfig.ExtInfo);
                // Same BillIndex update as the purchase path; totalQty also includes quantities of
                // new rows, but totalMoney does not.
                db.ExecSQL(string.Format("update BillIndex set LastUpdateTime='{0}',totalqty = {1},totalmoney = {2},NTotalMoney= {3}{4} where billtype = {5} and Billcode = '{6}';", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), totalQty, totalMoney.ToString("0.00"), totalMoney.ToString("0.00"), isBillDate ? "" : ",BillDate='" + param.billDate.ToDateStr(DateTime.Now).Replace("'", "''") + "'", billType.ToInt32IfNull(0), (param.ERPBillNo ?? "").Replace("'", "''")));
                // The commit comes only after the delete, insert and index update have all run.
                db.CommitTransaction();
            }
            catch (Exception ex)
            {
                // Any failure after BeginTransaction rolls back the delete and inserts before the
                // message is returned.
                db.RollbackTransaction();
                return "修改单据明细出错：" + ex.Message;
            }
            // An empty string means the write-back succeeded.
            return  "";

        }
        #endregion
    }
}
