/*
 * Writes the detail lines of a WMS callback into an ERP bill, and updates existing material
 * requisition and material return bills. AddReportDetail walks the callback lines in order. For
 * each line it maps the SKU to an ERP product and resolves the unit, warehouse, batch and price,
 * then appends one segment to each of many parallel delimited strings. All those strings go to the
 * Z_InsertBakdly stored procedure in one call. Serial numbers are kept by line index and linked to
 * the returned detail rows afterwards. AddLLD and AddTLD load a bill, reject one already posted,
 * pass it to updateOrder and then update its summary or comment.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.QueryResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V130
{
    public partial class WMS
    {
        /// <summary>
        /// Returns an empty string on success and a message for no lines, an over-long product list
        /// or a negative procedure return value. It throws WMSException(-2) when a SKU has no ERP
        /// product. It also prefixes d.remark on batch lines without stock, and changes
        /// param.raldalinConfigErp.KTypeId while it runs.
        /// </summary>
        public virtual string AddReportDetail(IDataBase db, int indexId, int shopId, ParamAddCallBack param, int vchType, List<RaldalinProductRelations> raldalinProductList, Dictionary<string, decimal> priceDic)
        {
            var list = param.detail;
            // A null or empty detail list returns a message before any lookup or database call is
            // made.
            if (list == null || list.Count < 1)
                return "单据无明细信息！";

            // Each of these strings gains exactly one segment per detail line, in list order. So
            // the n-th segment of every string belongs to the same line, and each branch below
            // must append to every string, even when it only appends an empty segment.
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
            // Serves only as the schema for the per-line batch lookup row. Rows are made with
            // NewRow and passed to GetGoodsBatchInfo, but they are never added to the table.
            DataTable dtBakdlyExt = new DataTable();
            dtBakdlyExt.Columns.Add("PJobManCode");
            dtBakdlyExt.Columns.Add("PtypeId");
            dtBakdlyExt.Columns.Add("ktypeid");
            decimal DiscountPriceDec = 0;
            decimal DiscountTotalDec = 0;
            decimal GoodsPrice = 0;
            // Zero-based line index. It is used as the row number segment and as the dicSn key,
            // and it is later matched to the row index of the procedure's result table.
            int i = 0;
            var dicSn = new Dictionary<int, GoodsSerialNoQuery>();
            // One config object is reused for every per-storage lookup; only storageNo changes
            // between lines.
            ParamConfig pramJK = new ParamConfig();
            pramJK.shopId = shopId;
            var stockISDK = SyncFactory.GetStock(shopId.ToString());
            var productISDK = SyncFactory.GetProduct(shopId.ToString());
            // The header warehouse id is saved here, because the loop overwrites the shared config
            // value line by line.
            var headerKTypeId = param.raldalinConfigErp.KTypeId;

            foreach (var d in list)
            {
                #region 商品规则转换
                // The first product whose ErpProductNo equals the line's skuNo is used. A missing
                // product throws here, before any procedure parameter has been added.
                var q = raldalinProductList.Where(p => p.ErpProductNo == d.skuNo).FirstOrDefault();
                if (q == null)
                {
                    throw new WMSException( -2, "ERP中找不到商品编号:" + d.skuNo);
                }
                // Loads the product's unit rows. GetUnit picks the row for a copy of this line,
                // and that row's URate and Ordid later feed the price calculation and the
                // unit-rate and unit segments.
                DataTable dtProduct = productISDK.GetProductUnitByPtypeId(db, "'" + q.ERPType + "'");
                ParamCallBackDetail ParamCallBackDetailInfo = d.Copy<ParamCallBackDetail>();
                var dRow = GetUnit(q.ERPType, dtProduct, new List<ParamCallBackDetail>() { ParamCallBackDetailInfo });

                // A line stored in a different storage than the bill header swaps in that
                // storage's ERP warehouse id. The id is written back into the shared config, and
                // lines in the header storage use the header's warehouse id again.
                if (param.storageNo != d.storageNo)
                {
                    pramJK.shopId = shopId;
                    pramJK.storageNo = d.storageNo;
                    var qctconfigerp = GetErpConfig(db, pramJK, param.RaldalinConfig);
                    param.raldalinConfigErp.KTypeId = qctconfigerp.KTypeId;
                }
                else
                {
                    param.raldalinConfigErp.KTypeId = headerKTypeId;
                }
                #endregion              

                #region 是否启用批次 
                // Batch-managed products take batch number, dates, goods order id and batch id
                // from GetGoodsBatchInfo, looked up with this line's warehouse. Other products
                // copy batch number, manufacture date and validity date straight from the callback
                // line and leave goods order id and batch id empty.
                if (q.IsJobNumber == 1)//启用
                {
                    DataRow dr = dtBakdlyExt.NewRow();
                    dr["PJobManCode"] = 1;
                    dr["PtypeId"] = q.ERPType;
                    dr["ktypeid"] = param.raldalinConfigErp.KTypeId;
                    GoodsBatchQuery query = GetGoodsBatchInfo(db, stockISDK, dr, param.orderTypeCode, vchType, ParamCallBackDetailInfo);
                    // When no goods order id comes back, a fixed literal segment is appended
                    // instead. The line's remark is prefixed with the batch number and a no-stock
                    // note, and that remark ends up in Comment.
                    if (!query.GoodsOrderID.IsNullOrEmpty())
                    {
                        goodsorderID += detailSplitCode + query.GoodsOrderID;
                    }
                    else
                    {
                        goodsorderID += "ǒǜ-9999";
                        d.remark = query.JobNumber + "批次信息没有库存。" + d.remark;
                    }
                    if (!query.JobNumber.IsNullOrEmpty())
                    {
                        Blockno += detailSplitCode + query.JobNumber;
                    }
                    else
                    {
                        // An empty value still appends the separator, which keeps this string
                        // aligned with the others.
                        Blockno += detailSplitCode;
                    }
                    if (!query.OutFactoryDate.IsNullOrEmpty())
                    {
                        Prodate += detailSplitCode + query.OutFactoryDate;
                    }
                    else
                    {
                        Prodate += detailSplitCode;
                    }
                    if (!query.UsefulEndDate.IsNullOrEmpty())
                    {
                        UsefulEndDate += detailSplitCode + query.UsefulEndDate;
                    }
                    else
                    {
                        UsefulEndDate += detailSplitCode;
                    }
                    if (!query.GoodsBatchID.IsNullOrEmpty())
                    {
                        GoodsBatchID += detailSplitCode + query.GoodsBatchID;
                    }
                    else
                    {
                        GoodsBatchID += detailSplitCode;
                    }
                }
                else
                {
                    goodsorderID += detailSplitCode;
                    Blockno += detailSplitCode + d.batchNumber;//批次
                    Prodate += detailSplitCode + d.manufactureDate;
                    UsefulEndDate += detailSplitCode + d.validityDate;
                    GoodsBatchID += detailSplitCode;
                }
                #endregion  

                // Row number and delivery match number both use the same zero-based index, so the
                // first line is 0.
                szRowId += detailSplitCode + i.ToString();//明细编号
                ColRowNo += detailSplitCode + i.ToString();//交货对应号
                atypeid += "ǒǜ0000100001";//内部批次
                btypeid += detailSplitCode + param.raldalinConfigErp.BTypeId;//交货对应号
                etypeid += detailSplitCode + (param.raldalinConfigErp.ETypeId.IsNullOrEmpty() ? "" : param.raldalinConfigErp.ETypeId);//对应供货商
                ktypeid += detailSplitCode + param.raldalinConfigErp.KTypeId;//对应仓库
                ktypeid2 += detailSplitCode;
                kwtypeid += detailSplitCode;
                PtypeId += detailSplitCode + q.ERPType;//商品
                Qty += detailSplitCode + d.qty;//数量
                discount += detailSplitCode + 1;//折扣
                // Takes the product's IsJobNumber flag only for cost mode 0 or 4; any other cost
                // mode writes 0.
                PjobManCode += detailSplitCode + (q.CostMode == 0 || q.CostMode == 4 ? q.IsJobNumber : 0);
                //处理单价，金额
                DiscountPriceDec = d.price.ToDecimalIfNull();
                GoodsPrice = d.assPrice.ToDecimalIfNull();
                DiscountTotalDec = d.total.ToDecimalIfNull();
                // When any of the three is zero or negative, the auxiliary price comes from
                // priceDic, keyed by ERPType + assUnit + this line's warehouse id + CostMode. If
                // the key is absent, the callback's assPrice stays. The total is that price times
                // assQty when the unit rate is above 1, otherwise times qty, rounded to 2 places,
                // and the main price is the total divided by qty to 6 places. Example: price 12,
                // URate 6, assQty 2, qty 12 gives total 24.00 and main price 2.000000.
                if (DiscountPriceDec <= 0 || GoodsPrice <= 0 || DiscountTotalDec <= 0)
                {
                    var key = q.ERPType + d.assUnit + param.raldalinConfigErp.KTypeId + q.CostMode;
                    if (priceDic.ContainsKey(key))
                    {
                        GoodsPrice = priceDic[key];
                    }
                    DiscountTotalDec = (GoodsPrice * (dRow["URate"].ToInt32IfNull(1) > 1 ? d.assQty : d.qty).ToDecimalIfNull()).ToKeepDecimalPlaces(2);
                    // A main quantity of zero gives a unit price of zero.
                    DiscountPriceDec = d.qty.ToDecimalIfNull() == 0 ? 0 : (DiscountTotalDec / d.qty.ToDecimalIfNull()).ToKeepDecimalPlaces(6);

                }
                // Price, TaxPrice and DiscountPrice all carry the same main-unit price. total,
                // Tax_total, discounttotal and fctotal carry the same amount. The three auxiliary
                // prices all carry GoodsPrice, and the tax fields are written as 0.
                DiscountPrice += detailSplitCode + DiscountPriceDec;//折扣价
                CostPrice += "ǒǜ0";//成本单价
                CostTotal += "ǒǜ0";
                Price += detailSplitCode + DiscountPriceDec;
                total += detailSplitCode + DiscountTotalDec;
                TaxPrice += detailSplitCode + DiscountPriceDec;
                TaxTotal += detailSplitCode + 0;//含税金额
                dAssQty += detailSplitCode + d.assQty;//辅单位数量
                dAssPrice += detailSplitCode + GoodsPrice;//辅单位价格 取批发价
                dAssDiscountPrice += detailSplitCode + GoodsPrice;//辅单位折扣价
                dAssTaxPrice += detailSplitCode + GoodsPrice;//辅单位含税价
                dUnitRate += detailSplitCode + dRow["URate"]?.ToString();//单位换算几主单位
                unit += detailSplitCode + dRow["Ordid"]?.ToString();//单位
                // The remark, which may carry the no-stock prefix added above, is cut to 255
                // characters by SubOrderCommentLength.
                Comment += detailSplitCode + OrderImportUtil.SubOrderCommentLength(d.remark, 255);//备注
                // The line date is the local date when this method runs, not param.billDate.
                date += detailSplitCode + System.DateTime.Now.ToString("yyyy-MM-dd");//日期
                usedtype += detailSplitCode + 1;//存货状态
                period+= detailSplitCode + 0;//明细关账期别
                Tax_total += detailSplitCode + DiscountTotalDec;//不含税金额
                tax += detailSplitCode + 0;//区税率
                discounttotal += detailSplitCode + DiscountTotalDec;//折扣金额
                // Cost mode is copied per line from the product, so lines of different products
                // can carry different modes.
                nCostMode += detailSplitCode + q.CostMode;//成本核算模式 与主表成本核算模式一致 0货位 4先进先出
                nOrderCode += "ǒǜ0";//源单学号
                nOrderDlyCode += "ǒǜ0";// 源单明细号
                nOrderVchtype += detailSplitCode + vchType;//源自据类型
                dInvoceTotal += "ǒǜ0";//来往账
                // szProjectid is filled from the config's DTypeId.
                szProjectid += detailSplitCode + param.raldalinConfigErp.DTypeId;//部门
                RetailPrice += "ǒǜ0";//零售价
                nHandInputZero += "ǒǜ0";//手录零件
                // The line is marked 1 when IWMS.GoodsIsGift accepts its goodsStatus, otherwise 0.
                nPstatus += detailSplitCode + (IWMS.GoodsIsGift(d.goodsStatus) ? "1" : "0");//促销状态(赠品)
                nVipCardID += "ǒǜ0";//会员ID
                nPromoVchCode += "ǒǜ0";//关联单据号
                dFeeTotal += "ǒǜ0";//费用金额
                dstuffTotal += "ǒǜ0";//基材料金额
                dMenTotal += "ǒǜ0";//人工金额
                dProdureTotal += "ǒǜ0";//制造费用
                dInPrice += "ǒǜ0";//收货单价
                dInTotal += "ǒǜ0";//收货金额
                SideQty += "ǒǜ0";//副数量
                pgManCode += "ǒǜ0";
                SnManCode += "ǒǜ0";
                KwManCode += "ǒǜ0";
                pgholqty += "ǒǜ0";//盘错主数量
                dpgholInqty += "ǒǜ0";//盘盈单价
                ndlyorder += "ǒǜ0";//二维码明细ID
                OrderuniqueID += detailSplitCode;//来源于订单时订单明明细ID
                upNumber += detailSplitCode;
                szUbarcode += detailSplitCode;
                AcceptQty += "ǒǜ0";//验收数量
                AcceptPgHolQty += "ǒǜ0";//验收盘错数量
                AcceptPhHolInQty += "ǒǜ0";//验收盘盈数量
                AcceptSideQty += "ǒǜ0";//海关单ID
                uniqueID += detailSplitCode;//明细ID
                AssAcceptQty += "ǒǜ0";//辅单位验收数量
                sltypeid += detailSplitCode;//指定卡板
                sltypeid2 += detailSplitCode;//指定卡板2
                prodPrice += "ǒǜ0";//零售包装费
                otherTotal += "ǒǜ0";//其他费用
                backqty += "ǒǜ0";//退货数量
                fctypeid += "ǒǜ00001";//外币类型为综合本位币
                fcrate += detailSplitCode + "1";//汇率
                fctotal += detailSplitCode + DiscountTotalDec;//外币金额
                ProTaxRate += detailSplitCode + 0;//工序税率
                ProTaxAmount += detailSplitCode + 0;//工序金额
                ProInTaxPrice += detailSplitCode + 0;//含税价
                ProInTaxTotal += detailSplitCode + 0;//工序含税金额
                // Serial numbers are prepared only when the product has IsEnableSerial "1" and the
                // line carries at least one. They are built with the warehouse id of this line and
                // stored under index i, so they can be matched to the procedure's result rows.
                if (q.IsEnableSerial == "1" && d.serialNo != null && d.serialNo.Count > 0)
                {
                    var ss = SetSnBakdly(q.ERPType, param.raldalinConfigErp.KTypeId, param.raldalinConfigErp.BTypeId, indexId, vchType, 0, param.billDate, d.serialNo);
                    dicSn.Add(i, ss);
                }
                i++;
            }
            // Puts the header warehouse id back, so that the caller's config again holds the
            // header value after the loop.
            param.raldalinConfigErp.KTypeId = headerKTypeId;
            // Parameter names here must match the parameters of Z_InsertBakdly, because every
            // detail column travels as one delimited string.
            db.AddInParam("szRowId", szRowId);//明细编号
            db.AddInParam("vchcode", indexId);
            db.AddInParam("ColRowNo", ColRowNo);//交货对应号
            db.AddInParam("atypeid", atypeid);//内部批次
            db.AddInParam("btypeid", btypeid);//对应货位
            db.AddInParam("etypeid", etypeid);//对应供货商
            db.AddInParam("ktypeid", ktypeid);
            db.AddInParam("ktypeid2", ktypeid2);
            db.AddInParam("kwtypeid", kwtypeid);
            // The concatenated product id list is capped at 7500 characters. Over the limit, a
            // message is returned without calling the procedure, though the parameters above have
            // already been added to db.
            if (PtypeId.Length > 7500)
            {
                return string.Format("商品ptypeid长度{0}超出ERP明细保存最大长度", PtypeId.Length);
            }
            db.AddInParam("PtypeId", PtypeId);//商品
            db.AddInParam("Qty", Qty);//数量
            db.AddInParam("discount", discount);//折扣
            db.AddInParam("DiscountPrice", DiscountPrice);//折扣价
            db.AddInParam("CostTotal", CostTotal);//成本金额
            db.AddInParam("CostPrice", CostPrice);//成本单价
            db.AddInParam("Blockno", Blockno);//批次
            db.AddInParam("goodsorderID", goodsorderID);//
            db.AddInParam("Price", Price);//单价
            db.AddInParam("total", total);//金额
            db.AddInParam("Prodate", Prodate);//生产日期
            db.AddInParam("TaxPrice", TaxPrice);//折扣含税价
            db.AddInParam("TaxTotal", TaxTotal);//含税金额
            db.AddInParam("Comment", Comment);//备注
            db.AddInParam("date", date);//日期
            db.AddInParam("usedtype", usedtype);//存货状态
            db.AddInParam("period", period);//明细关账期别
            db.AddInParam("Tax_total", Tax_total);//不含税金额
            db.AddInParam("tax", tax);//区税率
            db.AddInParam("discounttotal", discounttotal);//折扣金额

            db.AddInParam("dAssQty", dAssQty);//辅单位数量
            db.AddInParam("dAssPrice", dAssPrice);//辅单位价格
            db.AddInParam("dAssDiscountPrice", dAssDiscountPrice);//辅单位折扣价
            db.AddInParam("dAssTaxPrice", dAssTaxPrice);//辅单位含税价
            db.AddInParam("dUnitRate", dUnitRate);//单位换算几主单位
            db.AddInParam("vchtype", vchType);//单据类型
            db.AddInParam("nCostMode", nCostMode);//成本核算模式 与主表成本核算模式一致 0货位 4先进先出
            db.AddInParam("unit", unit);//
            db.AddInParam("nOrderCode", nOrderCode);//源单内码
            db.AddInParam("nOrderDlyCode", nOrderDlyCode);// 源单明细内码
            db.AddInParam("nOrderVchtype", nOrderVchtype);//源单单据类型
            db.AddInParam("dInvoceTotal", dInvoceTotal);//
            db.AddInParam("szProjectid", szProjectid);//项目
            db.AddInParam("RetailPrice", RetailPrice);//
            db.AddInParam("nHandInputZero", nHandInputZero);//
            db.AddInParam("nPstatus", nPstatus);//
            db.AddInParam("nVipCardID", nVipCardID);//会员ID
            db.AddInParam("nPromoVchCode", nPromoVchCode);//关联单据号
            db.AddInParam("dFeeTotal", dFeeTotal);//费用金额
            db.AddInParam("dstuffTotal", dstuffTotal);//基材料金额
            db.AddInParam("dMenTotal", dMenTotal);//人工金额
            db.AddInParam("dProdureTotal", dProdureTotal);//制造费用
            db.AddInParam("dInPrice", dInPrice);//收货单价
            db.AddInParam("dInTotal", dInTotal);//收货金额
            db.AddInParam("SideQty", SideQty);//副数量
            db.AddInParam("pgManCode", pgManCode);//预约单二维码明细ID
            db.AddInParam("SnManCode", SnManCode);//是否管理序列号
            db.AddInParam("KwManCode", KwManCode);//是否管理货位
            db.AddInParam("PjobManCode", PjobManCode);//是否管理批次
            db.AddInParam("pgholqty", pgholqty);//盘错主数量
            db.AddInParam("dpgholInqty", dpgholInqty);//盘盈单价
            db.AddInParam("ndlyorder", ndlyorder);//二维码明细ID
            db.AddInParam("OrderuniqueID", OrderuniqueID);//
            db.AddInParam("UsefulEndDate", UsefulEndDate);//使用截至日期
            db.AddInParam("upNumber", upNumber);//商品批次号
            db.AddInParam("GoodsBatchID", GoodsBatchID);//商品批次

            db.AddInParam("szUbarcode", szUbarcode);//
            db.AddInParam("AcceptQty", AcceptQty);//验收数量
            db.AddInParam("AcceptPgHolQty", AcceptPgHolQty);//验收盘错数量
            db.AddInParam("AcceptPhHolInQty", AcceptPhHolInQty);//验收盘盈数量
            db.AddInParam("AcceptSideQty", AcceptSideQty);//海关单ID

            db.AddInParam("uniqueID", uniqueID);//明细内码ID
            db.AddInParam("AssAcceptQty", AssAcceptQty);//辅单位验收数量
            db.AddInParam("sltypeid", sltypeid);//指定卡板
            db.AddInParam("sltypeid2", sltypeid2);//指定卡板2
            db.AddInParam("prodPrice", prodPrice);//零售包装费
            db.AddInParam("otherTotal", otherTotal);//其他费用
            db.AddInParam("backqty", backqty);//退货数量
            db.AddInParam("fctypeid", fctypeid);//外币类型为综合本位币
            db.AddInParam("fcrate", fcrate);//汇率
            db.AddInParam("fctotal", fctotal);//外币金额
            db.AddInParam("ProTaxRate", ProTaxRate);//工序税率
            db.AddInParam("ProTaxAmount", ProTaxAmount);//工序金额
            db.AddInParam("ProInTaxPrice", ProInTaxPrice);//
            db.AddInParam("ProInTaxTotal", ProInTaxTotal);//工序含税金额
            // Registers the return parameter, which is read by GetReturnValue after the procedure
            // has run.
            db.AddReturnParam();

            // Row n of the result is taken as detail line n. Its first column becomes BillDetialId
            // for that line's serial number data, so the result must have a row for every index
            // stored in dicSn.
            var dt = db.GetDataTableByProc("Z_InsertBakdly");
            if (dt != null && dt.Rows.Count > 0)
            {
                if (dicSn != null && dicSn.Count > 0)
                {
                    var list5 = new List<GoodsSerialNoQuery>();
                    foreach (var snn in dicSn)
                    {
                        dicSn[snn.Key].BillDetialId = dt.Rows[snn.Key][0].ToString();
                        list5.Add(dicSn[snn.Key]);
                    }
                    // Serial numbers are saved before the procedure's return value is checked,
                    // whenever the result table has rows.
                    AddSnBakdly(db, list5);
                }
            }
            // A return value of zero or more counts as success.
            if (db.GetReturnValue<int>() >= 0)
            {
                return "";
            }

            return "单据明细保存失败";
        }
        #region 领料单相关 

        /// <summary>
        /// Updates an existing material requisition bill from the callback. It always returns true;
        /// every failure is raised as WMSException instead.
        /// </summary>
        public virtual bool AddLLD(IDataBase db, ParamCallBack param, RaldalinUpOrderBase raldalinUpOrder, int shopId)
        {
            var o = GetOrderInfo(db, param.ERPBillNo, WMS.LLDBillType);
            // GetOrderInfo must return at least two tables. Table 0 holds the bill rows with
            // draft, Vchcode, summary and Comment, and table 1 holds the goods rows passed to
            // updateOrder.
            if (o == null || o.Tables == null || o.Tables.Count < 2)
            {
                throw new WMSException( -2, "未找到领料单相关信息！");
            }
            var dt = o.Tables[0];

            if (dt == null || dt.Rows.Count <= 0)
            {
                throw new WMSException( -2, "未找到领料单明细相关信息！");
            }

            // Only the first row's draft is checked. The value "2" throws with the StopCallBack
            // code and the ERP bill number rather than -2.
            if (dt.Rows[0]["draft"].ToString() == "2")//已过账
            {
                throw new WMSException(StopCallBack, "该单据已过账！", param.ERPBillNo);
            }
            var dtGoods = o.Tables[1];
            // The bill is serialized into ErpBillOriginalInfo before updateOrder runs, so it keeps
            // the bill as it was before this callback.
            raldalinUpOrder.ErpBillOriginalInfo = o.GetJsonByObj();
            //数量为0时签收关闭	
            string retmsg = updateOrder(db, dt, dtGoods, param, dt.Rows[0]["Vchcode"].ToInt32IfNull(), WMS.LLDBillType, shopId);
            if (!string.IsNullOrEmpty(retmsg))
            {
                throw new WMSException( -2, retmsg);
            }
            // Passes strBackRemark followed by the callback remark, together with the bill's
            // current summary and comment, to UpdateBillSummaryOrComment under the configured
            // SummaryOrComment setting.
            UpdateBillSummaryOrComment(db, dt.Rows[0]["Vchcode"].ToInt32IfNull(), param.RaldalinConfig.SummaryOrComment, strBackRemark + param.remark, dt.Rows[0]["summary"].ToString(), dt.Rows[0]["Comment"].ToString());
            return true;

        }

        #endregion

        #region 退料单相关

        /// <summary>
        /// Follows the same steps as AddLLD, but for material return bills: it looks the bill up
        /// with TLDBillType, passes that type to updateOrder and raises return-bill messages.
        /// </summary>
        public virtual  bool AddTLD(IDataBase db, ParamCallBack param, RaldalinUpOrderBase raldalinUpOrder, int shopId)
        {
            var o = GetOrderInfo(db, param.ERPBillNo, WMS.TLDBillType);

            if (o == null || o.Tables == null || o.Tables.Count < 2)
            {
                throw new WMSException( -2, "未找到退料单相关信息！");
            }
            var dt = o.Tables[0];

            if (dt == null || dt.Rows.Count <= 0)
            {
                throw new WMSException( -2, "未找到退料单明细相关信息！");
            }

            // A posted return bill throws with StopCallBack, so that case is reported apart from
            // the -2 lookup and update failures.
            if (dt.Rows[0]["draft"].ToString() == "2")//已过账
            {
                throw new WMSException(StopCallBack, "该单据已过账！", param.ERPBillNo);
            }
            var dtGoods = o.Tables[1];
            // The return bill is saved before updateOrder runs, so the stored snapshot keeps its
            // pre-callback state.
            raldalinUpOrder.ErpBillOriginalInfo = o.GetJsonByObj();
            //数量为0时签收关闭	
            string retmsg = updateOrder(db, dt, dtGoods, param, dt.Rows[0]["Vchcode"].ToInt32IfNull(), WMS.TLDBillType, shopId);
            if (!string.IsNullOrEmpty(retmsg))
            {
                throw new WMSException( -2, retmsg);
            }
            UpdateBillSummaryOrComment(db, dt.Rows[0]["Vchcode"].ToInt32IfNull(), param.RaldalinConfig.SummaryOrComment, strBackRemark + param.remark, dt.Rows[0]["summary"].ToString(), dt.Rows[0]["Comment"].ToString());
            return true;
        }
        #endregion
    }
}
