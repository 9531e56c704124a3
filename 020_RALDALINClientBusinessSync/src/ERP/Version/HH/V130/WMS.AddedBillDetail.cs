/*
 * Writes a bill's detail lines into the ERP through the Z_InsertBakdly procedure and handles the
 * serial numbers tied to those lines. AddDetail resolves each incoming line to an ERP product and
 * warehouse and expands it into one or more batch rows. It appends every field of every row to one
 * delimited string per column, and a single procedure call then inserts all rows at once. The row
 * ids the procedure returns are matched by position to serial-number records, which are saved
 * afterwards. SetHelper fills a tax helper from a line's string fields, and the other methods
 * update a bill's summary and comment, read serial numbers grouped by detail row, and build a
 * serial-number record.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.SDK.HH;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using RALDALIN.Client.Business.Sync.CustomEx;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V130
{
    public partial class WMS : IWMS
    {
        /// <summary>
        /// Returns an empty string on success. It returns an error message when there are no lines,
        /// when the PtypeId column is too long, or when the procedure's return value is negative. A
        /// line whose skuNo has no ERP product throws WMSException with code -2 instead. The method
        /// also changes caller-owned data: it may set param.orderTypeCode, temporarily rewrites
        /// param.raldalinConfigErp.KTypeId, and may rewrite qty, assQty, assUnit, unitRate and
        /// remark on the incoming detail objects.
        /// </summary>
        public virtual string AddDetail(IDataBase db, int indexId, int shopId, ParamAddCallBack param, int vchType)
        {
            var details = param.detail;
            // Both a null and an empty detail list end here with a message rather than an
            // exception.
            if (details == null || details.Count < 1)
            {
                return ("单据无明细信息！");
            }
            // Each of these strings accumulates one column of the whole bill. For every batch row
            // the loop appends exactly one segment, so segment k of every column describes the
            // same row. Example: two rows with product ids P1 and P2 give PtypeId =
            // detailSplitCode + "P1" + detailSplitCode + "P2".
            string szRowId = "";
            string ColRowNo = "";
            string atypeid = "";
            string btypeid = "";
            string etypeid = "";
            string ktypeid = "";
            string ktypeid2 = "";
            string kwtypeid = "";
            string PtypeId = "";
            string Qty = "";
            string discount = "";
            string DiscountPrice = "";
            string CostTotal = "";
            string CostPrice = "";
            string Blockno = "";
            string goodsorderID = "";
            string Price = "";
            string total = "";
            string Prodate = "";
            string TaxPrice = "";
            string TaxTotal = "";
            string Comment = "";
            string date = "";
            string usedtype = "";
            string period = "";
            string Tax_total = "";
            string tax = "";
            string discounttotal = "";
            string dAssQty = "";
            string dAssPrice = "";
            string dAssDiscountPrice = "";
            string dAssTaxPrice = "";
            string dUnitRate = "";
            string nCostMode = "";
            string unit = "";
            string nOrderCode = "";
            string nOrderDlyCode = "";
            string nOrderVchtype = "";
            string dInvoceTotal = "";
            string szProjectid = "";
            string RetailPrice = "";
            string nHandInputZero = "";
            string nPstatus = "";
            string nVipCardID = "";
            string nPromoVchCode = "";
            string dFeeTotal = "";
            string dstuffTotal = "";
            string dMenTotal = "";
            string dProdureTotal = "";
            string dInPrice = "";
            string dInTotal = "";
            string SideQty = "";
            string pgManCode = "";
            string SnManCode = "";
            string KwManCode = "";
            string PjobManCode = "";
            string pgholqty = "";
            string dpgholInqty = "";
            string ndlyorder = "";
            string OrderuniqueID = "";
            string UsefulEndDate = "";
            string upNumber = "";
            string GoodsBatchID = "";
            string szUbarcode = "";
            string AcceptQty = "";
            string AcceptPgHolQty = "";
            string AcceptPhHolInQty = "";
            string AcceptSideQty = "";
            string uniqueID = "";
            string AssAcceptQty = "";
            string sltypeid = "";
            string sltypeid2 = "";
            string prodPrice = "";
            string otherTotal = "";
            string backqty = "";
            string fctypeid = "";
            string fcrate = "";
            string fctotal = "";
            string ProTaxRate = "";
            string ProTaxAmount = "";
            string ProInTaxPrice = "";
            string ProInTaxTotal = "";

            RaldalinStorageRelations baseconfigType = new RaldalinStorageRelations();
            ParamConfig config = new ParamConfig();
            config.shopId = shopId;
            IStock stock = SyncFactory.GetStock(shopId.ToString());
            IProduct product = SyncFactory.GetProduct(shopId.ToString());

            var order = new Order();

            // The table only defines the three columns. The rows made from it with NewRow are
            // never added to it and serve only as arguments to GetGoodsBatchInfoList.
            System.Data.DataTable dtWipBatch = new System.Data.DataTable();
            dtWipBatch.Columns.Add("PJobManCode"); ;//写1
            dtWipBatch.Columns.Add("PtypeId");//商品仓库绑定的品号
            dtWipBatch.Columns.Add("ktypeid");//仓库ID
            // Running number of batch rows across the whole bill, starting at 0 and never reset
            // per line. It fills szRowId and ColRowNo, keys the sn dictionary, and later selects
            // the result row at the same position.
            int index = 0;
            // Serial-number records keyed by batch-row index. Their BillDetialId is filled only
            // after the insert returns row ids.
            var sn = new Dictionary<int, GoodsSerialNoQuery>();
            List<GoodsBatchQuery> wbList = null;
            string isgoodsGift = "";
            // The order-level warehouse id is saved so that per-line overrides can be undone, both
            // before each line and after the loop.
            string orderKTypeId = param.raldalinConfigErp.KTypeId;
            foreach (var dr in details)
            {
                // Each sku is looked up on its own, and only the first matching ERP product is
                // used.
                var raldalinResult = product.GetErpProductByEcNo(db, shopId, new System.Collections.Generic.List<string> { dr.skuNo });
                RaldalinProductRelations ptype = raldalinResult?.FirstOrDefault();
                if (ptype == null)
                {
                    throw new WMSException(-2, "ERP中找不到商品编号:" + dr.skuNo);
                }
                // The ERP product id is passed to the unit lookup wrapped in single quotes.
                var unitTable = product.GetProductUnitByPtypeId(db, string.Format("'{0}'", ptype.ERPType));
                // detail is the line converted by Copy. It drives the first unit lookup and the
                // non-batch quantity, while later rewrites go to dr.
                var detail = dr.Copy<ParamCallBackDetail>();
                // dq is the unit row for the line. Its URate and Ordid entries become the
                // dUnitRate and unit segments.
                var dq = GetUnit(ptype.ERPType, unitTable, new System.Collections.Generic.List<ParamCallBackDetail> { detail });

                // When a line's storage differs from the order's, the warehouse id held in the
                // shared param is overwritten. Each line first restores the order's warehouse id,
                // so later lines that match the order's storage use the order's value.
                param.raldalinConfigErp.KTypeId = orderKTypeId;
                // A config lookup runs only when the line's storageNo differs from the order's.
                // Because config is shared across lines, shopId and storageNo are both set before
                // each lookup.
                if (param.storageNo != dr.storageNo)
                {
                    config.shopId = shopId;
                    config.storageNo = dr.storageNo;
                    var raldalinConfigErp = GetErpConfig(db, config, param.RaldalinConfig);
                    param.raldalinConfigErp.KTypeId = raldalinConfigErp.KTypeId;
                }

                wbList = new System.Collections.Generic.List<GoodsBatchQuery>();

                // Batch-managed products (IsJobNumber 1) take their rows from existing batch data,
                // possibly several per line. Other products get exactly one row, built from the
                // line's own batch number and dates, with empty batch and order ids.
                if (ptype.IsJobNumber == 1)
                {
                    System.Data.DataRow dw = dtWipBatch.NewRow();
                    dw["PJobManCode"] = 1;
                    dw["PtypeId"] = ptype.ERPType;
                    dw["ktypeid"] = param.raldalinConfigErp.KTypeId;

                    #region QCT平台ORDER加上批次好，批次效期
                    // When the order type code is empty, it is derived once from vchType and
                    // stored on param, so later lines reuse it.
                    if (param.orderTypeCode.IsNullOrEmpty())
                    {
                        param.orderTypeCode = HHOrderIndexHelper.UpOrderCode(vchType.ToString());
                    }

                    wbList = GetGoodsBatchInfoList(db, shopId, dw, param.orderTypeCode, vchType, detail);
                    #endregion
                }
                else
                {
                    wbList = new List<GoodsBatchQuery> { 
                        new GoodsBatchQuery{ 
                             JobNumber = dr.batchNumber,
                             OutFactoryDate = dr.manufactureDate,
                             UsefulEndDate = dr.validityDate,
                             GoodsOrderID = "",
                             GoodsBatchID="",
                             ptypeId = ptype.ERPType,
                             ktypeId = param.raldalinConfigErp.KTypeId,
                             qty = detail.qty.ToDecimalIfNull(0)
                    }};
                }

                // Each batch row becomes one detail row in every column.
                foreach (var b in wbList)
                {
                    //检查数量是否一致
                    if (ptype.IsJobNumber == 1)//一般情况下按批次子表处理，盘点数量，有多个批次，会造成和上面的单据数量不一致
                    {
                        // When batch rows split a line, each row's quantity replaces the line's
                        // qty and assQty, the auxiliary unit is set to the base unit at rate 1,
                        // and the unit row is resolved again. Example: a line of 10 split into
                        // batches of 6 and 4 emits Qty segments 6 and 4.
                        if (b.qty != dr.qty.ToDecimalIfNull(0))
                        {
                            dr.qty = b.qty.ToString();
                            dr.assQty = b.qty.ToString();
                            dr.assUnit = dr.unit;
                            dr.unitRate = "1";
                            dq = GetUnit(ptype.ERPType, unitTable, new System.Collections.Generic.List<ParamCallBackDetail> { dr });
                        }
                    }

                    // A batch without an order id gets a -9999 segment. For sales vouchers the
                    // line's remark is also prefixed with a note that this batch number has no
                    // stock. Because dr is changed, the note reaches the Comment column and stacks
                    // for each such batch of the line.
                    if (!b.GoodsOrderID.IsNullOrEmpty())
                    {
                        goodsorderID += detailSplitCode + b.GoodsOrderID;
                    }
                    else
                    {
                        //出入库传-9999
                        goodsorderID += "ǒǜ-9999";
                        if (vchType == SalenVchtype)
                        {
                            dr.remark = ($"{b.JobNumber}批次信息没有库存。{dr.remark}");
                        }
                    }
                    Blockno += detailSplitCode + b.JobNumber;
                    Prodate += detailSplitCode + b.OutFactoryDate;
                    UsefulEndDate += detailSplitCode + b.UsefulEndDate;
                    // An empty batch id still adds an empty segment, so this column stays aligned
                    // with the others.
                    if (!b.GoodsBatchID.IsNullOrEmpty())
                    {
                        GoodsBatchID += detailSplitCode + b.GoodsBatchID;
                    }
                    else
                    {
                        GoodsBatchID += detailSplitCode;
                    }
                    szRowId += detailSplitCode + index.ToString();
                    ColRowNo += detailSplitCode + index.ToString();
                    // Some columns append one fixed literal per row rather than detailSplitCode
                    // plus a value.
                    atypeid += "ǒǜ0000100001";
                    btypeid += detailSplitCode + param.raldalinConfigErp.BTypeId;
                    etypeid += detailSplitCode + (param.raldalinConfigErp.ETypeId.IsNullOrEmpty() ? "" : param.raldalinConfigErp.ETypeId);
                    ktypeid += detailSplitCode + param.raldalinConfigErp.KTypeId;
                    // Columns with no data still get an empty segment for every row.
                    ktypeid2 += detailSplitCode;
                    kwtypeid += detailSplitCode;

                    PtypeId += detailSplitCode + ptype.ERPType;
                    Qty += detailSplitCode + dr.qty;

                    // nPstatus receives 1 when GoodsIsGift judges the line's goodsStatus to be a
                    // gift, and 0 otherwise.
                    isgoodsGift = ERP.Interface.IWMS.GoodsIsGift(dr.goodsStatus) ? "1" : "0";

                    CostTotal += "ǒǜ0";
                    CostPrice += "ǒǜ0";

                    // A new helper is created for every row and filled from dr after any quantity
                    // rewrite. Price, total and tax fields are not rewritten above, so each batch
                    // row of a split line carries the line's own values for them.
                    var taxHelper = new HHOrderTaxHelper(db, shopId);
                    SetHelper(dr, taxHelper);

                    // discount is taken from the raw string on dr, not from the helper, so an
                    // empty or null discount gives an empty segment.
                    discount += detailSplitCode + dr.discount;
                    DiscountPrice += detailSplitCode + taxHelper.disPrice.ToString();

                    Price += detailSplitCode + taxHelper.Price.ToString();
                    total += detailSplitCode + taxHelper.Money.ToString();
                    // The remark is shortened by SubOrderCommentLength with a limit of 255.
                    Comment += detailSplitCode + OrderImportUtil.SubOrderCommentLength(dr.remark, 255);
                    // Every row is dated with the current local date, not with param.billDate.
                    date += detailSplitCode + DateTime.Now.ToString("yyyy-MM-dd");
                    usedtype += detailSplitCode + 1.ToString();
                    period += detailSplitCode + 0.ToString();

                    TaxTotal += detailSplitCode + taxHelper.TaxMoney.ToString();
                    Tax_total += detailSplitCode + taxHelper.TaxedMoney.ToString();
                    tax += detailSplitCode + taxHelper.tax.ToString();
                    TaxPrice += detailSplitCode + taxHelper.TaxedPrice.ToString();
                    discounttotal += detailSplitCode + taxHelper.disMoney.ToString();
                    dAssQty += detailSplitCode + taxHelper.MQty.ToString();
                    dAssPrice += detailSplitCode + taxHelper.MPrice.ToString();
                    dAssDiscountPrice += detailSplitCode + taxHelper.MdisPrice.ToString();
                    dAssTaxPrice += detailSplitCode + taxHelper.MTaxedPrice.ToString();
                    // When a dq entry is null, the segment is empty.
                    dUnitRate += detailSplitCode + dq["URate"]?.ToString();
                    nCostMode += detailSplitCode + ptype.CostMode.ToString();
                    unit += detailSplitCode + dq["Ordid"]?.ToString();
                    nOrderCode += detailSplitCode + 0.ToString();
                    nOrderDlyCode += detailSplitCode + 0.ToString();
                    nOrderVchtype += detailSplitCode + 0.ToString();
                    dInvoceTotal += "ǒǜ0";
                    szProjectid += detailSplitCode + param.raldalinConfigErp.DTypeId;
                    RetailPrice += "ǒǜ0";
                    nHandInputZero += "ǒǜ0";
                    nPstatus += detailSplitCode + isgoodsGift;

                    nVipCardID += "ǒǜ0";
                    nPromoVchCode += detailSplitCode + 0.ToString();
                    dFeeTotal += detailSplitCode + 0.ToString();
                    dstuffTotal += detailSplitCode + 0.ToString();
                    dMenTotal += detailSplitCode + 0.ToString();
                    dProdureTotal += detailSplitCode + 0.ToString();

                    // Only purchase vouchers (BuyVchtype) copy the discounted price and money into
                    // dInPrice and dInTotal. Every other type writes 0.
                    if (vchType == BuyVchtype)
                    {
                        dInPrice += detailSplitCode + taxHelper.disPrice.ToString();
                        dInTotal += detailSplitCode + taxHelper.disMoney.ToString();
                    }
                    else
                    {
                        dInPrice += detailSplitCode + 0.ToString();
                        dInTotal += detailSplitCode + 0.ToString();
                    }

                    SideQty += detailSplitCode + 0.ToString();
                    pgManCode += detailSplitCode + 0.ToString();
                    SnManCode += detailSplitCode + 0.ToString();
                    KwManCode += detailSplitCode + 0.ToString();
                    // The batch flag is kept only for cost modes 0 and 4. Example: CostMode 4 with
                    // IsJobNumber 1 gives "1", while CostMode 2 gives "0".
                    PjobManCode += detailSplitCode + (ptype.CostMode != 0 && ptype.CostMode != 4 ? 0 : ptype.IsJobNumber).ToString();
                    pgholqty += detailSplitCode + 0.ToString();
                    dpgholInqty += detailSplitCode + 0.ToString();
                    ndlyorder += "ǒǜ0";
                    OrderuniqueID += detailSplitCode;
                    upNumber += detailSplitCode;
                    szUbarcode += detailSplitCode;
                    uniqueID += detailSplitCode;
                    AcceptQty += "ǒǜ0";
                    AcceptPgHolQty += "ǒǜ0";
                    AcceptPhHolInQty += "ǒǜ0";
                    AcceptSideQty += "ǒǜ0";
                    AssAcceptQty += "ǒǜ0";
                    sltypeid += detailSplitCode;
                    sltypeid2 += detailSplitCode;
                    prodPrice += detailSplitCode + 0.ToString();
                    ProTaxRate += detailSplitCode + 0.ToString();
                    otherTotal += "ǒǜ0";
                    backqty += detailSplitCode + 0.ToString();
                    fctypeid += "ǒǜ00001";
                    fcrate += detailSplitCode + 1.ToString();
                    // fctotal repeats the helper's Money, matching the fcrate of 1 written just
                    // above.
                    fctotal += detailSplitCode + taxHelper.Money.ToString();
                    ProTaxAmount += detailSplitCode + 0.ToString();
                    ProInTaxPrice += detailSplitCode + 0.ToString();
                    ProInTaxTotal += detailSplitCode + 0.ToString();

                    // The serial-number record is built from this batch row and stored under the
                    // current index, so its detail id can later be taken from the result row at
                    // the same position. Because index only grows, sn.Add never meets a duplicate
                    // key.
                    if (dr.serialNo != null && dr.serialNo.Count > 0)
                    {
                        var gt = SetSnBakdly(db, param.raldalinConfigErp.BTypeId, indexId, vchType, 0, param.billDate, dr.serialNo, b);
                        sn.Add(index, gt);
                    }
                    // The index advances once per batch row, after all columns and any serial
                    // record for that row.
                    index++;
                }
            }
            // Restores the order's warehouse id, since the last line may have overridden it.
            param.raldalinConfigErp.KTypeId = orderKTypeId;

            //循环完成后，批量写数据

            db.AddInParam("szRowId", szRowId);
            // vchcode receives indexId, which ties every inserted row to the bill.
            db.AddInParam("vchcode", indexId);
            db.AddInParam("ColRowNo", ColRowNo);
            db.AddInParam("atypeid", atypeid);
            db.AddInParam("btypeid", btypeid);
            db.AddInParam("etypeid", etypeid);
            db.AddInParam("ktypeid", ktypeid);
            db.AddInParam("ktypeid2", ktypeid2);
            db.AddInParam("kwtypeid", kwtypeid);
            // A PtypeId column longer than 7500 characters stops the method with a message giving
            // that length, before the procedure is called.
            if (PtypeId.Length > 7500)
                return string.Format("商品ptypeid长度{0}超出ERP明细保存最大长度", PtypeId.Length);
            db.AddInParam("PtypeId", PtypeId);
            db.AddInParam("Qty", Qty);
            db.AddInParam("discount", discount);
            db.AddInParam("DiscountPrice", DiscountPrice);

            db.AddInParam("CostTotal", CostTotal);
            db.AddInParam("CostPrice", CostPrice);
            db.AddInParam("Blockno", Blockno);
            db.AddInParam("goodsorderID", goodsorderID);
            db.AddInParam("Price", Price);
            db.AddInParam("total", total);
            db.AddInParam("Prodate", Prodate);
            db.AddInParam("TaxPrice", TaxPrice);
            db.AddInParam("TaxTotal", TaxTotal);
            db.AddInParam("Comment", Comment);
            db.AddInParam("date", date);
            db.AddInParam("usedtype", usedtype);
            db.AddInParam("period", period);
            db.AddInParam("Tax_total", Tax_total);
            db.AddInParam("tax", tax);
            db.AddInParam("discounttotal", discounttotal);
            db.AddInParam("dAssQty", dAssQty);
            db.AddInParam("dAssPrice", dAssPrice);
            db.AddInParam("dAssDiscountPrice", dAssDiscountPrice);
            db.AddInParam("dAssTaxPrice", dAssTaxPrice);
            db.AddInParam("dUnitRate", dUnitRate);
            db.AddInParam("vchtype", vchType);
            db.AddInParam("nCostMode", nCostMode);
            db.AddInParam("unit", unit);
            db.AddInParam("nOrderCode", nOrderCode);
            db.AddInParam("nOrderDlyCode", nOrderDlyCode);
            db.AddInParam("nOrderVchtype", nOrderVchtype);
            db.AddInParam("dInvoceTotal", dInvoceTotal);
            db.AddInParam("szProjectid", szProjectid);
            db.AddInParam("RetailPrice", RetailPrice);
            db.AddInParam("nHandInputZero", nHandInputZero);
            db.AddInParam("nPstatus", nPstatus);

            db.AddInParam("nVipCardID", nVipCardID);
            db.AddInParam("nPromoVchCode", nPromoVchCode);
            db.AddInParam("dFeeTotal", dFeeTotal);
            db.AddInParam("dstuffTotal", dstuffTotal);
            db.AddInParam("dMenTotal", dMenTotal);
            db.AddInParam("dProdureTotal", dProdureTotal);
            db.AddInParam("dInPrice", dInPrice);

            db.AddInParam("dInTotal", dInTotal);
            db.AddInParam("SideQty", SideQty);
            db.AddInParam("pgManCode", pgManCode);
            db.AddInParam("SnManCode", SnManCode);
            db.AddInParam("KwManCode", KwManCode);
            db.AddInParam("PjobManCode", PjobManCode);
            db.AddInParam("pgholqty", pgholqty);
            db.AddInParam("dpgholInqty", dpgholInqty);
            db.AddInParam("ndlyorder", ndlyorder);
            db.AddInParam("OrderuniqueID", OrderuniqueID);
            db.AddInParam("UsefulEndDate", UsefulEndDate);
            db.AddInParam("upNumber", upNumber);
            db.AddInParam("GoodsBatchID", GoodsBatchID);
            db.AddInParam("szUbarcode", szUbarcode);
            db.AddInParam("AcceptQty", AcceptQty);
            db.AddInParam("AcceptPgHolQty", AcceptPgHolQty);
            db.AddInParam("AcceptPhHolInQty", AcceptPhHolInQty);
            db.AddInParam("AcceptSideQty", AcceptSideQty);
            db.AddInParam("uniqueID", uniqueID);
            db.AddInParam("AssAcceptQty", AssAcceptQty);
            db.AddInParam("sltypeid", sltypeid);
            db.AddInParam("sltypeid2", sltypeid2);
            db.AddInParam("prodPrice", prodPrice);

            db.AddInParam("otherTotal", otherTotal);
            db.AddInParam("backqty", backqty);
            db.AddInParam("fctypeid", fctypeid);
            db.AddInParam("fcrate", fcrate);
            db.AddInParam("fctotal", fctotal);
            db.AddInParam("ProTaxRate", ProTaxRate);
            db.AddInParam("ProTaxAmount", ProTaxAmount);
            db.AddInParam("ProInTaxPrice", ProInTaxPrice);
            db.AddInParam("ProInTaxTotal", ProInTaxTotal);
            // The return parameter is read after the call, and any negative value counts as a
            // failed save.
            db.AddReturnParam();
            // Besides the return value, the procedure yields a table whose first column is read as
            // the detail id of the row at the same position.
            var dtBack = db.GetDataTableByProc("Z_InsertBakdly");
            if (db.GetReturnValue<int>() < 0)
            {
                return ("单据明细保存失败");
            }
            // Serial ids are assigned by position: serial numbers on batch row 2 take
            // dtBack.Rows[2][0]. dtBack must therefore have more rows than the largest key in sn,
            // or the indexing throws.
            if (dtBack != null && dtBack.Rows.Count > 0 && sn != null && sn.Count > 0)
            {
                var snquery = new List<GoodsSerialNoQuery>();
                foreach (var c in sn)
                {
                    sn[c.Key].BillDetialId = dtBack.Rows[c.Key][0].ToString();
                    snquery.Add(sn[c.Key]);
                }
                // The serial-number records are saved only after every one has its detail id.
                AddSnBakdly(db, snquery);
            }
            return string.Empty;
        }
        /// <summary>
        /// Copies a line's string amounts into the helper as decimals, and computes nothing here. A
        /// missing value becomes 0, except discount, which defaults to 1.
        /// </summary>
        protected static void SetHelper(ParamCallBackDetail item, HHOrderTaxHelper taxHelper)
        {
            taxHelper.qty = item.qty.ToDecimalIfNull(0);
            taxHelper.MQty = item.assQty.ToDecimalIfNull(0);
            taxHelper.Price = item.price.ToDecimalIfNull(0);
            taxHelper.MPrice = item.assPrice.ToDecimalIfNull(0);
            taxHelper.Money = item.total.ToDecimalIfNull(0);
            taxHelper.disPrice = item.disPrice.ToDecimalIfNull(0);
            taxHelper.MdisPrice = item.mDisPrice.ToDecimalIfNull(0);
            taxHelper.disMoney = item.disMoney.ToDecimalIfNull(0);
            taxHelper.disCount = item.discount.ToDecimalIfNull(1);
            taxHelper.tax = item.tax.ToDecimalIfNull(0);
            taxHelper.TaxedPrice = item.taxedPrice.ToDecimalIfNull(0);
            taxHelper.MTaxedPrice = item.mTaxedPrice.ToDecimalIfNull(0);
            taxHelper.TaxMoney = item.taxMoney.ToDecimalIfNull(0);
            taxHelper.TaxedMoney = item.taxedMoney.ToDecimalIfNull(0);
        }


        /// <summary>
        /// GetSummaryOrComment decides which texts go into the Summary and Comment keys. Both texts
        /// are passed as parameters, while vchcode, an int, is written directly into the update on
        /// Dlyndx.
        /// </summary>
        public virtual void UpdateBillSummaryOrComment(IDataBase db, int vchcode, int summaryOrComment, string remark, string summary, string explain)
        {
            var dic = GetSummaryOrComment(summaryOrComment, remark, summary, explain);
            db.AddInParam("summary", dic["Summary"]);
            db.AddInParam("Comment", dic["Comment"]);
            db.ExecSQL($"update Dlyndx set summary=@summary,Comment=@Comment where Vchcode={vchcode}");
        }

        /// <summary>
        /// Returns the serial numbers of one bill, grouped by the Dlyorder of their detail row. The
        /// result is empty when the bill has no serial rows.
        /// </summary>
        public virtual Dictionary<string, List<string>> GetSerialNoDic(IDataBase db, string vchcode, string vchtype, RaldalinUpOrderBillConfig billConfig = null)
        {
            string Sn_bakdly = "Sn_bakdly";
            // Sn_bakdly is read unless a config with OrderStatus "2" is given. In that case the
            // table is chosen by voucher type: for example, vchtype "45" reads Sn_dlySale and
            // "152" reads Sn_DlyProduce, while unlisted types keep Sn_bakdly.
            if (billConfig != null && billConfig.OrderStatus == "2")
            {
                int vc = vchtype.ToInt();
                switch (vc)
                {
                    case 11:
                    case 45:
                    case 142:
                        Sn_bakdly = "Sn_dlySale";
                        break;
                    case 6:
                    case 34:
                        Sn_bakdly = "Sn_dlybuy";
                        break;
                    case 152:
                    case 153:
                    case 154:
                        Sn_bakdly = "Sn_DlyProduce";
                        break;
                    case 16:
                    case 17:
                    case 21:
                    case 126:
                    case 139:
                        Sn_bakdly = "Sn_dlyother";
                        break;
                    default:
                        break;
                }
            }
            // Only vchcode is a parameter; the table name comes from the fixed choices above.
            db.AddInParam("vchcode", vchcode);
            var dt = db.GetDataTable($"select * from {Sn_bakdly} where Vchcode=@vchcode");
            var dic = new Dictionary<string, List<string>>();
            if (dt != null && dt.Rows.Count > 0)
            {
                // Duplicate serial numbers within a row are dropped. Example: rows (5, A), (5, A),
                // (5, B) give {"5": [A, B]}.
                foreach (DataRow dr1 in dt.Select())
                {
                    List<string> ls = new List<string>();
                    if (dic.ContainsKey(dr1["Dlyorder"].ToString()))
                        ls = dic[dr1["Dlyorder"].ToString()];
                    if (!ls.Contains(dr1["snNo"].ToString()))
                        ls.Add(dr1["snNo"].ToString());
                    dic[dr1["Dlyorder"].ToString()] = ls;
                }
            }
            return dic;
        }

        /// <summary>
        /// Builds a serial-number record for one detail row, converting the numeric ids to strings.
        /// It writes nothing to the database.
        /// </summary>
        public virtual GoodsSerialNoQuery SetSnBakdly(string ptypeId, string ktypeId, string btypeid, int vchcode, int vchtype, int dlyOrder, string date, List<string> serialNo)
        {
            // A null or empty serial list produces no record, and the method returns null.
            if (serialNo == null || serialNo.Count == 0)
                return null;

            return new GoodsSerialNoQuery
            {
                BillId = vchcode.ToString(),
                BillType = vchtype.ToString(),
                BillDetialId = dlyOrder.ToString(),
                PtypeId = ptypeId,
                KtypeId = ktypeId,
                DlyDate = date,
                SerialNo = serialNo,
                BtypeId = btypeid
            };
        }
    }
}
