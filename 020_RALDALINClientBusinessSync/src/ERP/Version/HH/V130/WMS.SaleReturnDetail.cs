/*
 * Builds the detail lines of an ERP sale-return bill and handles the callback for an other-in
 * order. AddSaleBackBillDetail matches each returned item to a row of the ERP source order and
 * resolves its unit, warehouse, tax figures and batch data. It appends one piece per item to a set
 * of parallel column strings, passes them all to the Z_InsertBakdly procedure in one call, and
 * then attaches any serial numbers to the detail ids that the procedure returns.
 * OtherInOrderCallBack creates the other-in order inside a transaction and turns each kind of
 * failure into a WMSException. After commit it may post the bill automatically.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Business.Sync.ERP.Interface;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V130
{
    public partial class WMS : IWMS
    {
        /// <summary>
        /// Returns an empty string on success and a message on any failure. Each item in
        /// param.detail adds exactly one piece to every column string, and each piece is prefixed
        /// by a separator, so the nth piece of every column describes the nth item. Any change must
        /// keep all columns in step: a column that skips or doubles a piece shifts every later item
        /// in that column.
        /// </summary>
        public virtual string AddSaleBackBillDetail(IDataBase db, int indexId, int shopId, ParamAddCallBack param, DataTable detailOrder)
        {
            var detailList = param.detail;
            // An empty or missing detail list is rejected before any lookup or database parameter
            // is touched.
            if (detailList == null || detailList.Count < 1)
            {
                return "销售退货单无明细信息！";
            }

            // Column accumulators. Each starts empty and grows by one piece per item inside the
            // loop below.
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

            // Gathers the distinct product ids from source rows with this atypeid value, so the
            // unit lookup below runs as one query. The Contains check keeps duplicates out of the
            // id list.
            var rows = detailOrder.Select(" atypeid='0000100001'");
            List<string> ptypeIdList = new List<string>();

            foreach (DataRow detailrow in rows)
            {
                if (!ptypeIdList.Contains(detailrow["ptypeid"].ToString()))
                {
                    ptypeIdList.Add(detailrow["ptypeid"].ToString());
                }
            }
            // If no unit rows come back, the whole bill is rejected, because every item needs a
            // unit row for conversion.
            DataTable unitTable = SyncFactory.GetProduct(shopId.ToString()).GetProductUnitByPtypeId(db, ptypeIdList.ToJoinSqlString());
            if (unitTable == null || unitTable.Rows.Count == 0)
            {
                return "未找到商品的单位信息";
            }
            // One ParamConfig is reused for every item, and its fields are overwritten whenever a
            // warehouse lookup is needed.
            ParamConfig paramSql = new ParamConfig();
            paramSql.shopId = shopId;
            var stock = SyncFactory.GetStock(shopId.ToString());
            DataRow erpRow = null;
            // Zero-based item position. It numbers szRowId and ColRowNo and is the key in
            // serialDic, which is later used as a row index into the procedure's result table.
            int sortIndex = 0;
            Dictionary<int, GoodsSerialNoQuery> serialDic = new Dictionary<int, GoodsSerialNoQuery>();
            foreach (var p in detailList)
            {
                rows = null;
                // Matching is tried first on the ERP detail id together with the SKU. For example,
                // if erpdetailId "12" with sku "A1" finds nothing, or erpdetailId is blank, every
                // row with pusercode "A1" is used instead.
                if (!string.IsNullOrWhiteSpace(p.erpdetailId))
                {
                    rows = detailOrder.Select("DlyOrder='" + p.erpdetailId + "' and pusercode='" + p.skuNo + "'");
                }

                if (rows == null || rows.Count() <= 0)
                {
                    rows = detailOrder.Select("pusercode='" + p.skuNo + "'");
                }

                // An item with no source row aborts the bill with its SKU in the message. No
                // column has been sent to the database at this point.
                if (rows == null || rows.Count() <= 0)
                {
                    return "明细中找不到商品编号:" + p.skuNo;
                }
                //多单位转换
                var unitRow = GetUnit(rows[0]["ptypeid"].ToString(), unitTable, new List<ParamCallBackDetail> { p });
                // Among the matched rows, the one whose sale unit name equals the resolved unit's
                // Unit1 is preferred. Otherwise the first matched row is used.
                erpRow = rows.Where(px => px["SaleUnitName"].ToString() == unitRow["Unit1"].ToString()).FirstOrDefault();
                if (erpRow == null)
                {
                    erpRow = rows[0];
                }
                //多子仓库设置
                if (param.raldalinConfigErp.KTypeId != erpRow["ktypeid"].ToString())
                {
                    // When the source row's warehouse differs from the configured one, the config
                    // is reloaded for that warehouse. KTypeId is written back onto the shared
                    // param, so this item's ktypeid piece, its serial-number record and any later
                    // items all use the new warehouse.
                    paramSql.shopId = shopId;
                    paramSql.storageNo = p.storageNo;
                    paramSql.erpBillKtypeId = erpRow["ktypeid"].ToString();
                    var erpConfig = GetErpConfig(db, paramSql, param.RaldalinConfig);
                    param.raldalinConfigErp.KTypeId = erpConfig.KTypeId;
                }

                // The helper supplies every quantity, price, discount, tax and unit value that
                // this item appends below.
                var taxHelper = HHOrderTaxHelper.GetBackTaxHelper(db, shopId, p, erpRow, unitRow, 0);
                // When the source row's PJobManCode is 1, batch data comes from the stored batch
                // record. Otherwise it comes straight from the request item. Either branch appends
                // exactly one piece to each of the five batch columns.
                if (erpRow["PJobManCode"].ToInt32IfNull(0) == 1)
                {
                    var goodsBatch = GetGoodsBatchInfo(db, stock, erpRow, param.orderTypeCode, SaleReturnVchtype, p);
                    if (!goodsBatch.GoodsOrderID.IsNullOrEmpty())//当前明细对应批次档案里面的单据号
                    {
                        goodsorderID = goodsorderID + detailSplitCode + goodsBatch.GoodsOrderID;
                    }
                    else
                    {
                        // When no order id is on record, a fixed literal is appended rather than
                        // an empty piece.
                        goodsorderID += "ǒǜ-9999";
                    }

                    if (!goodsBatch.JobNumber.IsNullOrEmpty())
                    {
                        Blockno = Blockno + detailSplitCode + goodsBatch.JobNumber;
                    }
                    else
                    {
                        Blockno += detailSplitCode;
                    }

                    if (!goodsBatch.OutFactoryDate.IsNullOrEmpty())
                    {
                        Prodate = Prodate + detailSplitCode + goodsBatch.OutFactoryDate;
                    }
                    else
                    {
                        Prodate += detailSplitCode;
                    }
                    if (!goodsBatch.UsefulEndDate.IsNullOrEmpty())
                    {
                        UsefulEndDate = UsefulEndDate + detailSplitCode + goodsBatch.UsefulEndDate;
                    }
                    else
                    {
                        UsefulEndDate += detailSplitCode;
                    }
                    if (!goodsBatch.GoodsBatchID.IsNullOrEmpty())
                    {
                        GoodsBatchID = GoodsBatchID + detailSplitCode + goodsBatch.GoodsBatchID;
                    }
                    else
                    {
                        GoodsBatchID += detailSplitCode;
                    }

                }
                else
                {
                    // Outside batch management the order id and batch id pieces stay empty, and
                    // batch number and dates are copied from the request as given.
                    goodsorderID += detailSplitCode;
                    Blockno = Blockno + detailSplitCode + p.batchNumber;
                    Prodate = Prodate + detailSplitCode + p.manufactureDate;
                    UsefulEndDate = UsefulEndDate + detailSplitCode + p.validityDate;
                    GoodsBatchID += detailSplitCode;
                }

                // The row id and column row number both carry the same zero-based position.
                szRowId = szRowId + detailSplitCode + sortIndex;
                ColRowNo = ColRowNo + detailSplitCode + sortIndex;
                atypeid += "ǒǜ0000100001";//销售票
                btypeid = btypeid + detailSplitCode + param.raldalinConfigErp.BTypeId;
                // A null ETypeId becomes an empty piece, so the column keeps its alignment.
                etypeid = etypeid + detailSplitCode + (string.IsNullOrEmpty(param.raldalinConfigErp.ETypeId) ? "" : param.raldalinConfigErp.ETypeId);
                ktypeid = ktypeid + detailSplitCode + param.raldalinConfigErp.KTypeId;
                ktypeid2 += detailSplitCode;
                kwtypeid += detailSplitCode;
                PtypeId = PtypeId + detailSplitCode + erpRow["PtypeID"].ToString();
                Qty = Qty + detailSplitCode + taxHelper.qty;
                discount = discount + detailSplitCode + taxHelper.disCount;
                DiscountPrice = DiscountPrice + detailSplitCode + taxHelper.disPrice;
                CostTotal += "ǒǜ0";
                CostPrice += "ǒǜ0";
                Price = Price + detailSplitCode + taxHelper.Price;
                total = total + detailSplitCode + taxHelper.Money;
                TaxPrice = TaxPrice + detailSplitCode + taxHelper.TaxedPrice;
                Comment = Comment + detailSplitCode + OrderImportUtil.SubOrderCommentLength(p.remark, 255);
                // Each line is stamped with today's local date, not with param.billDate.
                date = date + detailSplitCode + System.DateTime.Now.ToString("yyyy-MM-dd");
                usedtype = usedtype + detailSplitCode + 1;
                period = period + detailSplitCode + 0;
                TaxTotal = TaxTotal + detailSplitCode + taxHelper.TaxMoney;
                Tax_total = Tax_total + detailSplitCode + taxHelper.TaxedMoney;
                tax = tax + detailSplitCode + taxHelper.tax;
                discounttotal = discounttotal + detailSplitCode + taxHelper.disMoney;
                dAssQty = dAssQty + detailSplitCode + taxHelper.MQty;
                dAssPrice = dAssPrice + detailSplitCode + taxHelper.MPrice;
                dAssDiscountPrice = dAssDiscountPrice + detailSplitCode + taxHelper.MdisPrice;
                dAssTaxPrice = dAssTaxPrice + detailSplitCode + taxHelper.MTaxedPrice;
                dUnitRate = dUnitRate + detailSplitCode + taxHelper.unitRate;
                nCostMode = nCostMode + detailSplitCode + erpRow["CostMode"].ToString();
                unit = unit + detailSplitCode + taxHelper.unitId;
                nOrderDlyCode = nOrderDlyCode + detailSplitCode + erpRow["DlyOrder"].ToString();
                nOrderCode = nOrderCode + detailSplitCode + erpRow["vchcode"].ToString();
                nOrderVchtype = nOrderVchtype + detailSplitCode + erpRow["VchType"].ToString();
                dInvoceTotal += "ǒǜ0";
                szProjectid = szProjectid + detailSplitCode + param.raldalinConfigErp.DTypeId;
                RetailPrice += "ǒǜ0";
                nHandInputZero += "ǒǜ0";
                nPstatus = nPstatus + detailSplitCode + ((GoodsIsGift(p.goodsStatus)) ? "1" : "0"); //是否赠品，1是，0否
                nVipCardID += "ǒǜ0";
                nPromoVchCode = nPromoVchCode + detailSplitCode + 0;
                dFeeTotal = dFeeTotal + detailSplitCode + 0;
                dstuffTotal = dstuffTotal + detailSplitCode + 0;
                dMenTotal = dMenTotal + detailSplitCode + 0;
                dProdureTotal = dProdureTotal + detailSplitCode + 0;
                dInPrice = dInPrice + detailSplitCode + 0;
                dInTotal = dInTotal + detailSplitCode + 0;
                SideQty = SideQty + detailSplitCode + 0;
                pgManCode = pgManCode + detailSplitCode + 0;
                SnManCode = SnManCode + detailSplitCode + 0;
                KwManCode = KwManCode + detailSplitCode + 0;
                // Batch management is passed on only for cost modes 0 and 4. For example, CostMode
                // 2 sends 0, while CostMode 4 with PJobManCode 1 sends 1.
                PjobManCode = PjobManCode + detailSplitCode + ((erpRow["CostMode"].ToInt32IfNull(0) != 0 && erpRow["CostMode"].ToInt32IfNull(0) != 4) ? 0 : erpRow["PJobManCode"]);
                pgholqty = pgholqty + detailSplitCode + 0;
                dpgholInqty = dpgholInqty + detailSplitCode + 0;
                ndlyorder += "ǒǜ0";
                OrderuniqueID += detailSplitCode;
                upNumber += detailSplitCode;
                szUbarcode += detailSplitCode;
                AcceptQty += "ǒǜ0";
                AcceptPgHolQty += "ǒǜ0";
                AcceptPhHolInQty += "ǒǜ0";
                AcceptSideQty += "ǒǜ0";
                uniqueID += detailSplitCode;
                AssAcceptQty += "ǒǜ0";
                sltypeid += detailSplitCode;
                sltypeid2 += detailSplitCode;
                prodPrice = prodPrice + detailSplitCode + 0;
                otherTotal = otherTotal + detailSplitCode + 0;
                backqty += "ǒǜ0";
                fctypeid += "ǒǜ00001";
                fcrate = fcrate + detailSplitCode + 1;
                // The foreign-currency total repeats the same Money value as total, which matches
                // the rate of 1 appended above.
                fctotal = fctotal + detailSplitCode + taxHelper.Money;
                ProTaxRate = ProTaxRate + detailSplitCode + 0;
                ProTaxAmount = ProTaxAmount + detailSplitCode + 0;
                ProInTaxPrice = ProInTaxPrice + detailSplitCode + 0;
                ProInTaxTotal = ProInTaxTotal + detailSplitCode + 0;
                // Serial numbers are prepared per item but inserted only after the procedure
                // returns detail ids. They are stored under this item's position, and that
                // position cannot repeat, so Add never meets a duplicate key.
                if (p.serialNo != null && p.serialNo.Count > 0)
                {
                    // 写入序列号表
                    var serialObj = SetSnBakdly(erpRow["PtypeID"].ToString(), param.raldalinConfigErp.KTypeId, param.raldalinConfigErp.BTypeId, indexId, SaleReturnVchtype, 0, param.billDate, p.serialNo);
                    serialDic.Add(sortIndex, serialObj);
                }
                sortIndex++;
            }

            // All columns are sent as input parameters only after every item has been processed.
            db.AddInParam("szRowId", szRowId);
            db.AddInParam("vchcode", indexId);
            db.AddInParam("ColRowNo", ColRowNo);
            db.AddInParam("atypeid", atypeid);
            db.AddInParam("btypeid", btypeid);
            db.AddInParam("etypeid", etypeid);
            db.AddInParam("ktypeid", ktypeid);
            db.AddInParam("ktypeid2", ktypeid2);
            db.AddInParam("kwtypeid", kwtypeid);
            // The limit applies to the whole joined PtypeId string, separators included. For
            // example, a 7,501-character string is rejected.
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
            // The voucher type is a single value for the whole bill, not a per-item column.
            db.AddInParam("vchtype", SaleReturnVchtype);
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
            // The return parameter must be registered before the procedure runs so its value can
            // be read afterwards.
            db.AddReturnParam();
            var dt = db.GetDataTableByProc("Z_InsertBakdly");
            var v = db.GetReturnValue<int>();
            // This depends on the procedure returning one row per item in item order, with the new
            // detail id in the first column. An item at position 3 takes its id from result row 3.
            if (dt != null && dt.Rows.Count > 0 && serialDic != null && serialDic.Count > 0)
            {
                // 写入序列号表
                List<GoodsSerialNoQuery> serialList = new List<GoodsSerialNoQuery>();
                foreach (var item in serialDic)
                {
                    // This sets a property on the stored object, not the dictionary entry itself,
                    // so it does not disturb the enumeration.
                    serialDic[item.Key].BillDetialId = dt.Rows[item.Key][0].ToString();
                    serialList.Add(serialDic[item.Key]);
                }
                AddSnBakdly(db, serialList);
            }
            // Success is judged only by the procedure's return value. Serial numbers have already
            // been written by this point, even when the value turns out negative.
            if (v >= 0)
            {
                return "";
            }
            else
            {
                return "退货单明细保存失败";
            }
        }

        /// <summary>
        /// Returns the ERP bill number on success. Every failure surfaces as a WMSException, and
        /// the caller separates a stop-callback case from an ordinary error by its code.
        /// </summary>
        public override string OtherInOrderCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            try
            {
                db.BeginTransaction();
                // A false result becomes error -2 and is rolled back by the branch below.
                if (AddErpOtherInOrder(db, param, raldalinUpOrder, shopID) == false) throw new WMSException(-2, "生成其他入库单错误");
                db.CommitTransaction();
            }
            catch (WMSException ex)
            {
                // Code -999 commits whatever was done and fills in the callback fields. It then
                // rethrows with the StopCallBack code and the ERP bill number, so the caller stops
                // instead of retrying.
                if (ex.ErrorCode == -999)
                {
                    db.CommitTransaction();
                    raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                    raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
                    raldalinUpOrder.Message = ex.Message;
                    raldalinUpOrder.IsSync = 1;//跳过回告
                    throw new WMSException(StopCallBack, raldalinUpOrder.Message, param.ERPBillNo);
                }
                else
                {
                    // Any other WMSException is rolled back and rethrown with the same code and
                    // message.
                    db.RollbackTransaction();
                    throw new WMSException(ex.ErrorCode, ex.Message);
                }
            }
            catch (Exception ex)
            {
                // Any non-WMS exception is rolled back and reported as -2 with its message.
                db.RollbackTransaction();
                throw new WMSException(-2, ex.Message);
            }
            // The callback fields are set here only after a successful commit.
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
            //是否自动审核
            try
            {
                // Posting runs after the commit, so a posting failure leaves the new order saved.
                // A WMSException from posting is reported with StopCallBack and a prefixed
                // message, while other exception types pass through unwrapped.
                if (IsBackToPass(db, param.isDraft, shopID, OtherInOrderVchtype, 1))
                {
                    new Order().BackToPass(db, param.ERPBillNo, OtherInOrderVchtype, param.RaldalinConfig.NotVerifyCode);
                }
            }
            catch (WMSException ex)
            {
                throw new WMSException(StopCallBack, "已处理单据,但过账失败。" + ex.Message, param.ERPBillNo);
            }
            return param.ERPBillNo;
        }


    }
}
