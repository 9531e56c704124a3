/*
 * Overrides four steps of the HH V133 sale-order sync for shops whose config sets
 * IsProductOnlySyncSideUnit, and hands each call to the base class unchanged when that flag is
 * off. Three read methods pair rows of one ERP sale bill with the platform items of the same
 * order. The ERP rows are dlysale lines whose vchcode comes from the dlyndx header found by bill
 * number with draft=2, VchType=11 and redword='F'. The platform items come from
 * RaldalinNewOrderItems. The two save methods build one delimited string per ERP detail column,
 * adding one segment per item, and pass every string to the Z_InsertBakdly procedure with the
 * bill's indexId as vchcode. All queries share the caller's db object: the named parameters are
 * added to it first, then the batch or procedure runs and reads them.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version.HH;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V133;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.SDK.HH;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SYREREX.V150
{
    /// <summary>
    /// Inherits all other order-sync behaviour from HH.V133.Order; only the members below differ,
    /// and only while IsProductOnlySyncSideUnit is true.
    /// </summary>
    public class Order : HH.V133.Order
    {
        /// <summary>
        /// 获取需要反写信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="orderId"></param>
        /// <param name="erpOrder"></param>
        /// <returns></returns>
        public override OrderCallBackParam GetErpOrderInfoAndEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            // With the flag off, the base V133 query runs instead, so reading quantities from
            // SideQty applies only to shops set up to sync the secondary unit.
            if (!cfg.IsProductOnlySyncSideUnit)
            {
                // Delegation passes every argument through unchanged, so callers get the base
                // result shape whichever branch runs.
                return base.GetErpOrderInfoAndEshopOrderDetailItem(db, cfg, orderId, erpOrder);
            }

            // Quantity is taken from SideQty, the secondary-unit quantity. Rows are kept only when
            // the product has a relation for this shop, because the where clause undoes the left
            // join on RaldalinProductRelations. A missing unit falls back to rate 1.
            var sql = @"select 
                            a.PtypeId,
                            a.SideQty Qty,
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
                        left join RaldalinProductRelations q on p.prec=q.ErpProductID and q.shopID=@shopID
                        where  p.prec=q.ErpProductID  and 
                        a.vchcode in(
                        select vchcode from dlyndx where number=@erpBillcode and draft=2 and VchType=11 and redword='F'
                        );";
            // Second statement of the same batch: every platform item of this order and shop,
            // ordered by itemID and then goodsType. Because both statements run in one GetDataSet
            // call, ds.Tables[0] holds the ERP rows and ds.Tables[1] the platform rows.
            sql += " select * from  RaldalinNewOrderItems where  orderID=@orderId and shopID=@shopID order BY itemID asc,goodsType asc;";

            // The same three named parameters serve both statements. They must be added to db
            // before GetDataSet runs the batch.
            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);

            // GetDataSet runs the batch once and returns one table per select, in statement order.
            var ds = db.GetDataSet(sql);
            // The two tables are returned as they are. Unlike the two methods below, no
            // OrderCallBackUtil matching is applied, so pairing ERP rows with items is left to the
            // caller.
            return new OrderCallBackParam
                       {
                           ErpDt = ds.Tables[0],
                           ecdt = ds.Tables[1],
                       };
        }

        /// <summary>
        /// 获取平台未填商品并对应ERP商品的明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="orderId"></param>
        /// <param name="erpOrder"></param>
        /// <returns></returns>
        public override DataTable GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            // Same flag rule as above: with IsProductOnlySyncSideUnit false, the V133 version
            // answers.
            if (!cfg.IsProductOnlySyncSideUnit)
            {
                return base.GetEshopOrderDetailItem(db, cfg, orderId, erpOrder);
            }

            // A narrower form of the first query. It keeps only ERP lines whose mapped EcShopSkuID
            // is among this order's items that still have erpQty=0. It also drops the unit and
            // assqty columns, so Qty here is the raw SideQty with no unit rate applied.
            var sql = @"select 
                            a.PtypeId,
                            a.SideQty Qty,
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
                        left join RaldalinProductRelations q on b.prec=q.ErpProductID  and q.shopID=@shopID
                        where  b.prec=q.ErpProductID  and 
                        a.vchcode in(
                        select vchcode from dlyndx where number=@erpBillcode and draft=2 and VchType=11 and redword='F'
                        )
                        and  q.EcShopSkuID  in(select  goodsID  from  RaldalinNewOrderItems where  orderID=@orderId and erpQty=0  and shopID=@shopID);";

            // The platform side is filtered by the same erpQty=0 condition, so both tables cover
            // the same not-yet-filled items. It keeps the itemID, goodsType ordering.
            sql += " select * from  RaldalinNewOrderItems where  orderID=@orderId and erpQty=0  and shopID=@shopID order BY itemID asc,goodsType asc;";

            // The parameters are shared by both statements, as in the method above.
            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);

            var ds = db.GetDataSet(sql);
            // GetOrderItems combines ErpDt and ecdt into the single DataTable this method returns.
            // How rows are paired is decided there, not here.
            return OrderCallBackUtil.GetOrderItems(new OrderCallBackParam
            {
                ErpDt = ds.Tables[0],
                ecdt = ds.Tables[1],
            });
        }

        public override DataTable GetEshopOrderDetailItemMulti(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            // Flag off: the V133 multi-relation variant runs unchanged.
            if (!cfg.IsProductOnlySyncSideUnit)
            {
                return base.GetEshopOrderDetailItemMulti(db, cfg, orderId, erpOrder);
            }

            // No relation join and no shop filter on the ERP side. Every dlysale line of the bill
            // is returned with its ERP product id as Pid, and quantity again taken from SideQty.
            var sql = @"select
	                        a.PtypeId,
	                        a.SideQty Qty,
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

            // The inner join keeps only platform items that have a relation row for the same shop,
            // owner and SKU, and adds that row's ErpProductID. An item matched by two relation
            // rows comes back twice, once per ErpProductID.
            sql += @" select 
                            a.*,
                            b.ErpProductID 
                        from RaldalinNewOrderItems a
                        inner join RaldalinProductRelations b on a.shopID=b.shopID and a.goodsOwnerID=b.OwnerID and a.goodsID=b.EcShopSkuID
                        where orderID=@orderId and erpQty=0 and a.shopID=@shopID 
                        order BY itemID asc,goodsType asc;";

            // The parameters are added before the batch runs; shopID is used only by the second
            // statement here.
            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);

            var ds = db.GetDataSet(sql);
            // GetOrderItemsMulti receives the bill lines, which carry Pid, and the items, which
            // carry ErpProductID. It builds the returned table from them.
            return OrderCallBackUtil.GetOrderItemsMulti(new OrderCallBackParam
            {
                ErpDt = ds.Tables[0],
                ecdt = ds.Tables[1],
            });
        }

        /// <summary>
        /// 批量插入明细
        /// </summary>
        public override string addOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<OrderDetailResult> details, System.DateTime BillDate, int lastTimeColRowNum = 0)
        {
            // Flag off: the V133 detail insert runs and all of the column building below is
            // skipped.
            if (!cfg.IsProductOnlySyncSideUnit)
            {
                return base.addOrderDetail(db, cfg, erpcfg, indexId, details, BillDate, lastTimeColRowNum);
            }

            // Read once per call. When false, every line's cost price and cost total are 0 and
            // GetPtypeCostPrice is never called.
            var isPassBill = this.isPassBill(cfg);

            // Each column string gains one segment per detail in loop order, so the i-th segment
            // of every column belongs to details[i]. For example, two details give szRowId =
            // detailSplitCode+"0"+detailSplitCode+"1". nOrderDlyCode is never appended and goes to
            // the procedure empty.
            string szRowId = "";
            string ColRowNo = ""; //商品序号
            string atypeid = "";//表头客户ID，表体settypeid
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
            string dpgholInqty = ""; ;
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

            //获取商品匹配的ERP仓库ID
            var storages = OrderImportUtil.GetKTypeList(db, cfg, details);

            //获取商品匹配的ERP商品ID
            var products = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details);
            // The stock sync object is fetched once and reused for the per-line batch lookup.
            var stock = SyncFactory.GetStock(cfg.shopID.ToString());

            // Collects user-defined field values per key across all details. It is written with
            // XW_BS_UpdateXwDsf after the procedure call.
            Dictionary<string, string> erpDSFDict = new Dictionary<string, string>();

            // Any detail without a usable product relation ends the whole call, before any
            // parameter is added or the procedure runs.
            for (int i = 0; i < details.Count; i++)
            {
                string ptypeId = null;
                // The relation row is found with a DataTable filter on the exact skuId text. When
                // several rows share the SKU, only the first is used for ptypeid, costMode, tax,
                // pgManCode, PjobManCode and barCode.
                var ptypes = products.ptype.FilterDataTable("EcShopSkuID='" + details[i].skuId + "'");
                ptypeId = ptypes == null || ptypes.Rows.Count == 0 ? "" : ptypes.Rows[0]["ptypeid"].ToString();

                // An empty id, meaning no relation row, and the values "-1" and "-2" are all
                // rejected. The returned message names the item by skuName.
                if (string.IsNullOrEmpty(ptypeId) || ptypeId == "-1" || ptypeId == "-2")
                {
                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";
                }


                // costMode and tax come from the matched product row, with 0 passed as the
                // conversion fallback. costMode feeds GetPtypeCostPrice, and tax feeds the helper.
                var nOrCostMode = ptypes.Rows[0]["costMode"].ToString().ToInt32IfNull(0);
                var costPgManRat = ptypes.Rows[0]["tax"].ToString().ToDecimalIfNull(0m);

                // The helper derives the line's qty, discount, money, taxed money, tax, unit, unit
                // rate, barcode and comment. It works from the detail, the product tax value, the
                // config and the product units loaded above.
                var orderDetailHelper = new HHOrderTaxHelper(ptypeId, details[i], costPgManRat, cfg, products.ptypeUnits);

                // szRowId restarts at 0 on every call. ColRowNo adds lastTimeColRowNum so that row
                // numbers continue across calls: with lastTimeColRowNum 20, the fourth detail
                // (i=3) gets 23.
                szRowId += detailSplitCode + i;
                ColRowNo += detailSplitCode + (lastTimeColRowNum + i);
                // The customer id column receives a fixed literal per line, not a value taken from
                // the detail.
                atypeid += "ǒǜ0000100001";
                btypeid += detailSplitCode + erpcfg.BTypeId;
                etypeid += detailSplitCode + erpcfg.ETypeId;
                // The warehouse is chosen per detail from its StorageId against the matched
                // storage list. The same kTypeId is reused for the cost and batch lookups below.
                var kTypeId = OrderImportUtil.GetKType(cfg, erpcfg, storages, details[i].StorageId);
                ktypeid += detailSplitCode + kTypeId;
                ktypeid2 += detailSplitCode;
                kwtypeid += detailSplitCode;
                PtypeId += detailSplitCode + ptypeId;
                // In this branch every line is written with Qty 1 and dAssQty 1. The item's
                // quantity travels in SideQty and AcceptSideQty as maxQty.
                Qty += detailSplitCode + 1;
                discount += detailSplitCode + orderDetailHelper.disCount;
                DiscountPrice += detailSplitCode + orderDetailHelper.disMoney;
                // The helper's qty is parsed to decimal. It is the quantity used for both the cost
                // lookup and the cost total.
                var Qtyt = orderDetailHelper.qty.ToDecimalIfNull();
                var costPrice = isPassBill ? this.GetPtypeCostPrice(db, ptypeId, Qtyt, kTypeId, nOrCostMode) : 0;

                // The cost total is cost price times quantity, kept to two decimal places. For
                // example, 12.5 × 3 gives 37.50, and with isPassBill false it is 0.
                decimal CostTotal2 = (costPrice * Qtyt).ToKeepDecimalPlaces(2);
                CostTotal += detailSplitCode + CostTotal2;
                CostPrice += detailSplitCode + costPrice;
                // One batch lookup is made per detail, keyed by product and warehouse. Its
                // JobNumber, GoodsOrderID, OutFactoryDate, UsefulEndDate and GoodsBatchID fill
                // five columns.
                var batchParams = new QueryGoodsBatchParam();
                batchParams.cfg = cfg;
                batchParams.ptypeId = ptypeId;
                batchParams.ktypeId = kTypeId;
                var batch = stock.GetGoodsBatchInfo(db, batchParams);
                Blockno += detailSplitCode + batch.JobNumber;
                // An empty GoodsOrderID is sent as "0" rather than as an empty segment.
                goodsorderID += detailSplitCode + (string.IsNullOrEmpty(batch.GoodsOrderID) ? "0" : batch.GoodsOrderID);
                // Price and total both carry the helper's Money. Since Qty is 1, the line total
                // equals the unit price.
                Price += detailSplitCode + orderDetailHelper.Money;
                total += detailSplitCode + orderDetailHelper.Money;
                Prodate += detailSplitCode + batch.OutFactoryDate;
                // TaxPrice, TaxTotal, Tax_total and dAssTaxPrice all take the same TaxedMoney
                // value.
                TaxPrice += detailSplitCode + orderDetailHelper.TaxedMoney;
                TaxTotal += detailSplitCode + orderDetailHelper.TaxedMoney;
                //tax
                tax += detailSplitCode + orderDetailHelper.tax;


                // Every line is dated with the bill date in yyyy-MM-dd form, whatever date the
                // detail itself carries.
                date += detailSplitCode + BillDate.ToString("yyyy-MM-dd");
                usedtype += detailSplitCode + 1;
                period += detailSplitCode + 0;
                Tax_total += detailSplitCode + orderDetailHelper.TaxedMoney;
                discounttotal += detailSplitCode + orderDetailHelper.disMoney;
                dAssQty += detailSplitCode + 1;
                dAssPrice += detailSplitCode + orderDetailHelper.Money;
                dAssDiscountPrice += detailSplitCode + orderDetailHelper.disMoney;
                dAssTaxPrice += detailSplitCode + orderDetailHelper.TaxedMoney;
                dUnitRate += detailSplitCode + orderDetailHelper.unitRate;
                // Columns filled with a fixed literal, like this one, ignore the detail entirely.
                // Each still gets exactly one segment per line.
                nCostMode += "ǒǜ0";
                unit += detailSplitCode + orderDetailHelper.unitId;
                nOrderCode += detailSplitCode;
                nOrderVchtype += "ǒǜ0";
                dInvoceTotal += "ǒǜ0";
                szProjectid += "ǒǜ00001";
                RetailPrice += detailSplitCode + orderDetailHelper.RetailPrice;
                nHandInputZero += "ǒǜ0";
                nPstatus += detailSplitCode + orderDetailHelper.nPstatus;
                nVipCardID += "ǒǜ0";
                nPromoVchCode += detailSplitCode + 0;
                dFeeTotal += detailSplitCode + 0;
                dstuffTotal += detailSplitCode + 0;
                dMenTotal += detailSplitCode + 0;
                dProdureTotal += detailSplitCode + 0;
                dInPrice += detailSplitCode + 0;
                dInTotal += detailSplitCode + 0;
                // maxQty from the detail goes here and into AcceptSideQty. This is where the
                // secondary-unit quantity reaches the ERP line.
                SideQty += detailSplitCode + details[i].maxQty;
                // pgManCode and PjobManCode are copied as text from the first matched product row.
                pgManCode += detailSplitCode + ptypes.Rows[0]["pgManCode"].ToString();
                SnManCode += detailSplitCode + 0;
                KwManCode += "ǒǜ0";
                PjobManCode += detailSplitCode + ptypes.Rows[0]["PjobManCode"].ToString();
                pgholqty += detailSplitCode + 0;
                dpgholInqty += detailSplitCode + 0;
                // ndlyorder repeats the local index i without the lastTimeColRowNum offset that
                // ColRowNo uses.
                ndlyorder += detailSplitCode + i;
                OrderuniqueID += detailSplitCode;
                UsefulEndDate += detailSplitCode + batch.UsefulEndDate;
                upNumber += detailSplitCode;
                GoodsBatchID += detailSplitCode + batch.GoodsBatchID;
                // The helper's UBarCode is used, with the product row's barCode passed as the
                // fallback to ToStringIfNull.
                var barCode = orderDetailHelper.UBarCode.ToStringIfNull(ptypes.Rows[0]["barCode"].ToString());
                szUbarcode += detailSplitCode + barCode;
                AcceptQty += "ǒǜ0";
                AcceptPgHolQty += "ǒǜ0";
                AcceptPhHolInQty += "ǒǜ0";
                AcceptSideQty += detailSplitCode + details[i].maxQty;
                uniqueID += detailSplitCode;
                AssAcceptQty += "ǒǜ0";
                sltypeid += detailSplitCode;
                sltypeid2 += detailSplitCode;
                prodPrice += detailSplitCode + 0;
                otherTotal += detailSplitCode + 0;
                backqty += "ǒǜ0";

                // Currency columns: fctypeid is a fixed literal, fcrate is 1, and fctotal is the
                // untaxed Money, whereas the return save uses TaxedMoney.
                fctypeid += "ǒǜ00001";
                fcrate += detailSplitCode + 1;
                fctotal += detailSplitCode + orderDetailHelper.Money;
                ProTaxRate += detailSplitCode + 0;
                ProTaxAmount += detailSplitCode + 0;
                ProInTaxPrice += detailSplitCode + 0;
                ProInTaxTotal += detailSplitCode + 0;

                // The comment is cut to at most 255 characters by SubOrderCommentLength before it
                // is appended.
                Comment += detailSplitCode + OrderImportUtil.SubOrderCommentLength(orderDetailHelper.comment, 255);

                // User-defined field values for this detail are built with the sale VchType. Each
                // key's values are then folded into erpDSFDict.
                var order_details_userdefined = new HHOrderDetailsUserdefinedHelper(db, details[i], cfg, VchType);
                //累加
                foreach (var key in order_details_userdefined.DicData.Keys)
                {
                    // A key already present gets a separator and the new value appended; a new key
                    // starts with a separator. For example, a key set in both of two details ends
                    // as detailSplitCode+v0+detailSplitCode+v1.
                    if (erpDSFDict.ContainsKey(key))
                    {
                        erpDSFDict[key] += detailSplitCode + order_details_userdefined.DicData[key];
                    }
                    else
                    {
                        erpDSFDict[key] = detailSplitCode + order_details_userdefined.DicData[key];
                    }
                }
            }

            // Parameters go to db by name. vchcode is the bill's indexId and is shared by every
            // line.
            db.AddInParam("szRowId", szRowId);
            db.AddInParam("vchcode", indexId);
            db.AddInParam("ColRowNo", ColRowNo);
            db.AddInParam("atypeid", atypeid);
            db.AddInParam("btypeid", btypeid);
            db.AddInParam("etypeid", etypeid);
            db.AddInParam("ktypeid", ktypeid);
            db.AddInParam("ktypeid2", ktypeid2);
            db.AddInParam("kwtypeid", kwtypeid);
            // The 7500-character limit is checked on the joined PtypeId string after the earlier
            // parameters are added. It returns a message without running the procedure.
            if (PtypeId.Length > 7500)
            {
                return string.Format("商品ptypeid长度{0}超出ERP明细保存最大长度", PtypeId.Length);
            }
            db.AddInParam("PtypeId", PtypeId);
            db.AddInParam("Qty", Qty);
            db.AddInParam("discount", discount);
            db.AddInParam("DiscountPrice", DiscountPrice);


            // Cost columns hold 0 for every line unless isPassBill was true.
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
            // The sale save passes the inherited VchType; the return save passes returnedBilltype
            // in this position.
            db.AddInParam("vchtype", VchType);
            db.AddInParam("nCostMode", nCostMode);
            db.AddInParam("unit", unit);
            db.AddInParam("nOrderCode", nOrderCode);
            // nOrderDlyCode was never filled, so the procedure receives an empty string here.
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
            // The return parameter must be registered before the procedure runs; GetReturnValue
            // reads it afterwards.
            db.AddReturnParam();
            db.GetDataTableByProc("Z_InsertBakdly");
            int? nRet = db.GetReturnValue<int?>();

            // User-defined fields are written before nRet is checked, so they are sent whether or
            // not the detail insert succeeded.
            XW_BS_UpdateXwDsf(db, indexId, erpDSFDict, cfg, erpcfg);
            // A non-negative return code counts as success and yields an empty string. A null or
            // negative code yields the failure message.
            if (nRet.HasValue && nRet >= 0)
            {
                return "";
            }

            return "明细保存失败";
        }

        /// <summary>
        /// 销售退单明细保存
        /// </summary>
        public override string addReturnedOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<returnedItemsResult> details, System.DateTime BillDate)
        {
            // Flag off: the V133 return-detail save runs instead.
            if (!cfg.IsProductOnlySyncSideUnit)
            {
                return base.addReturnedOrderDetail(db, cfg, erpcfg, indexId, details, BillDate);
            }

            // Same column layout and procedure as the sale save. Here the product data comes from
            // HHSaleBackDetailHelper, and the user-defined field step is left out.
            string szRowId = "";
            string ColRowNo = ""; //商品序号
            string atypeid = "";//表头客户ID，表体settypeid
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
            string dpgholInqty = ""; ;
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


            // All return SKUs are looked up in one call through QueryPtypeParam, and the result is
            // passed whole to each line's helper.
            var stock = SyncFactory.GetStock(cfg.shopID.ToString());
            var products = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, new QueryPtypeParam
            {
                shopID = cfg.shopID,
                skuIds = details.Select(i => i.skuId).ToList(),
            });

            // Unlike the sale save, no relation check stops the loop. Whatever ptypeId the helper
            // yields is appended.
            for (int i = 0; i < details.Count; i++)
            {
                // The helper supplies ptypeId, discount, amounts, tax, unit, unit rate, nPstatus,
                // PjobManCode and comment for one returned item.
                HHSaleBackDetailHelper saleBackHelper = new HHSaleBackDetailHelper(cfg, erpcfg, details[i], products);

                szRowId += detailSplitCode + i;
                // ColRowNo equals i here, with no offset from earlier calls.
                ColRowNo += detailSplitCode + i;
                atypeid += "ǒǜ0000100001";
                btypeid += detailSplitCode + erpcfg.BTypeId;
                etypeid += detailSplitCode + erpcfg.ETypeId;
                // Every return line uses the configured erpcfg.KTypeId for both the column and the
                // batch lookup, not a per-item warehouse.
                var kTypeId = erpcfg.KTypeId;
                ktypeid += detailSplitCode + erpcfg.KTypeId;
                ktypeid2 += detailSplitCode;
                kwtypeid += detailSplitCode;
                PtypeId += detailSplitCode + saleBackHelper.ptypeId;
                // Qty, SideQty and AcceptSideQty all take returnedMaxQty, while dAssQty stays 1.
                Qty += detailSplitCode + details[i].returnedMaxQty;
                discount += detailSplitCode + saleBackHelper.disCount;
                DiscountPrice += detailSplitCode + saleBackHelper.disAmount;
                // No cost lookup is made for returns; both cost columns get a fixed literal per
                // line.
                CostTotal += "ǒǜ0";
                CostPrice += "ǒǜ0";
                var batchParams = new QueryGoodsBatchParam();
                batchParams.cfg = cfg;
                batchParams.ptypeId = saleBackHelper.ptypeId;
                batchParams.ktypeId = kTypeId;
                // One batch lookup is made per line, by product and the configured warehouse,
                // filling the same five batch-based columns as the sale save.
                var batch = stock.GetGoodsBatchInfo(db, batchParams);
                Blockno += detailSplitCode + batch.JobNumber;
                goodsorderID += detailSplitCode + (string.IsNullOrEmpty(batch.GoodsOrderID) ? "0" : batch.GoodsOrderID);
                Price += detailSplitCode + saleBackHelper.Money;
                total += detailSplitCode + saleBackHelper.Money;
                Prodate += detailSplitCode + batch.OutFactoryDate;
                TaxPrice += detailSplitCode + saleBackHelper.TaxedMoney;
                TaxTotal += detailSplitCode + saleBackHelper.TaxedMoney;
                Comment += detailSplitCode + saleBackHelper.comment;
                date += detailSplitCode + BillDate.ToString("yyyy-MM-dd"); ;
                usedtype += detailSplitCode + 1;
                period += detailSplitCode + 0;
                Tax_total += detailSplitCode + saleBackHelper.TaxedMoney;
                // Tax is sent divided by 100 with two decimals, so a helper tax of 13 becomes
                // "0.13". The sale save sends the helper's tax unchanged.
                tax += detailSplitCode + (saleBackHelper.tax / 100.00m).ToString("0.00");
                discounttotal += detailSplitCode + saleBackHelper.disMoney;
                dAssQty += detailSplitCode + 1;
                dAssPrice += detailSplitCode + saleBackHelper.Money;
                dAssDiscountPrice += detailSplitCode + saleBackHelper.disMoney;
                dAssTaxPrice += detailSplitCode + saleBackHelper.TaxedMoney;
                dUnitRate += detailSplitCode + saleBackHelper.unitRate;
                nCostMode += "ǒǜ0";
                unit += detailSplitCode + saleBackHelper.unitId;
                nOrderCode += detailSplitCode;
                nOrderVchtype += "ǒǜ0";
                dInvoceTotal += "ǒǜ0";
                szProjectid += "ǒǜ00001";
                // RetailPrice is a fixed literal for returns instead of a helper value.
                RetailPrice += "ǒǜ0";
                nHandInputZero += "ǒǜ0";
                nPstatus += detailSplitCode + saleBackHelper.nPstatus;
                nVipCardID += "ǒǜ0";
                nPromoVchCode += detailSplitCode + 0;
                dFeeTotal += detailSplitCode + 0;
                dstuffTotal += detailSplitCode + 0;
                dMenTotal += detailSplitCode + 0;
                dProdureTotal += detailSplitCode + 0;
                dInPrice += detailSplitCode + 0;
                dInTotal += detailSplitCode + 0;
                SideQty += detailSplitCode + details[i].returnedMaxQty;
                pgManCode += detailSplitCode + 0;
                SnManCode += detailSplitCode + 0;
                KwManCode += "ǒǜ0";
                PjobManCode += detailSplitCode + saleBackHelper.PjobManCode;
                pgholqty += detailSplitCode + 0;
                dpgholInqty += detailSplitCode + 0;
                // ndlyorder is a fixed literal here, whereas the sale save uses the line index.
                ndlyorder += "ǒǜ0";
                OrderuniqueID += detailSplitCode;
                UsefulEndDate += detailSplitCode + batch.UsefulEndDate;
                upNumber += detailSplitCode;
                GoodsBatchID += detailSplitCode + batch.GoodsBatchID;
                // The barcode column gets an empty segment for every return line.
                szUbarcode += detailSplitCode;
                AcceptQty += "ǒǜ0";
                AcceptPgHolQty += "ǒǜ0";
                AcceptPhHolInQty += "ǒǜ0";
                AcceptSideQty += detailSplitCode + details[i].returnedMaxQty;
                uniqueID += detailSplitCode;
                AssAcceptQty += "ǒǜ0";
                sltypeid += detailSplitCode;
                sltypeid2 += detailSplitCode;
                prodPrice += detailSplitCode + 0;
                otherTotal += detailSplitCode + 0;
                backqty += "ǒǜ0";
                fctypeid += "ǒǜ00001";
                fcrate += detailSplitCode + 1;
                // fctotal uses TaxedMoney for returns, while fcrate stays 1.
                fctotal += detailSplitCode + saleBackHelper.TaxedMoney;
                ProTaxRate += detailSplitCode + 0;
                ProTaxAmount += detailSplitCode + 0;
                ProInTaxPrice += detailSplitCode + 0;
                ProInTaxTotal += detailSplitCode + 0;
            }

            db.AddInParam("szRowId", szRowId);
            db.AddInParam("vchcode", indexId);
            db.AddInParam("ColRowNo", ColRowNo);
            db.AddInParam("atypeid", atypeid);
            db.AddInParam("btypeid", btypeid);
            db.AddInParam("etypeid", etypeid);
            db.AddInParam("ktypeid", ktypeid);
            db.AddInParam("ktypeid2", ktypeid2);
            db.AddInParam("kwtypeid", kwtypeid);
            // Same 7500-character limit on the joined PtypeId, checked after the earlier
            // parameters are added.
            if (PtypeId.Length > 7500)
            {
                return string.Format("商品ptypeid长度{0}超出ERP明细保存最大长度", PtypeId.Length);
            }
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
            // returnedBilltype marks this insert as a return bill, in place of VchType.
            db.AddInParam("vchtype", returnedBilltype);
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
            // The return code is registered, then Z_InsertBakdly runs with every column string
            // added above.
            db.AddReturnParam();
            db.GetDataTableByProc("Z_InsertBakdly");
            int? nRet = db.GetReturnValue<int?>();

            // The same success rule as the sale save applies: a non-negative code returns an empty
            // string, and null or negative returns the failure text.
            if (nRet.HasValue && nRet >= 0)
            {
                return "";
            }

            return "明细保存失败";
        }
    }
}
