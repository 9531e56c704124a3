/*
 * Rebuilds the goods detail lines of an existing ERP document from a WMS callback. Each callback
 * line is matched to a row of the stored detail table bakDlyOrder, or a row is built for a product
 * not yet on the document. Unit, warehouse and batch data are then resolved, and every batch
 * becomes one ErpBakdly. The old goods rows in [bakdly] are deleted first, and the new rows are
 * inserted one at a time; each insert returns the identity that serial numbers are then written
 * against. The summed taxed amount passes through RecalculateMoney and is written to Dlyndx Total
 * and fctotal. An empty string means success, while a non-empty string or a WMSException means
 * failure, and code -999 is thrown only after the rows and header have been written.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.QueryResult;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Infrastructure.Log;
using System.Transactions;
using System.Data.Common;
using System.Collections.Immutable;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V130;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Business.Sync.CustomEx;
namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V130
{
    /// <summary>
    /// erp数据加载
    /// </summary>
    public partial class WMS : IWMS
    {
        /// <summary>
        /// 修改单据明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dlyndxorder"></param>
        /// <param name="bakDlyOrder"></param>
        /// <param name="param"></param>
        /// <param name="vchcode"></param>
        /// <param name="vchtype"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public virtual string updateOrder(IDataBase db, DataTable dlyndxorder, DataTable bakDlyOrder, ParamCallBack param, int vchcode, int vchtype, int shopId)
        {
            // An empty detail list is rejected before anything is read from or deleted in the
            // database.
            if (param.detail.Count <= 0)
            {
                return "请传入单据明细";
            }
            // Without stored rows there is nothing to match callback lines against, and nothing to
            // take account, period, source-order and BOM fields from, so the method stops here.
            if (bakDlyOrder == null || bakDlyOrder.Rows.Count < 1)
            {
                return "未找到单据明细";
            }
            // costTotal sums FeeTotal over the stored rows whose atypeid is '0000100001', the same
            // filter the select and delete below use; later it is handed, with the new lines, to
            // GetFreightPrice.
            List<ParamCallBackDetail> detail = param.detail;
            //收取的费用
            decimal costTotal = bakDlyOrder.Compute("Sum(FeeTotal)", "atypeid='" + "0000100001" + "'").ToDecimalIfNull(0);
            // sKindREdwordSql is appended both to the in-memory Select and to the SQL delete, so
            // the rows counted here and the rows removed from [bakdly] follow one filter; for
            // WGRKDBillType documents both are limited to usedtype=1.
            string sKindREdwordSql = "";
            //b2c订单，外购入库单类型，只能修改为普通明细，如果修改为赠品则匹配不到订单明细
            if (vchtype == WMS.WGRKDBillType)
            {
                sKindREdwordSql = " and usedtype=1";
            }
            // These are the goods rows about to be replaced; their number is kept in count for the
            // final comparison, and the variable is reused for each callback line's matches below.
            DataRow[] atypeRows = bakDlyOrder.Select("atypeid='" + "0000100001" + "'" + sKindREdwordSql);
            // Distinct ptypeid values of those rows, used to prefetch unit rows in pages instead
            // of querying once per callback line.
            List<string> ptypeId = new List<string>();
            //商品单位信息
            DataTable ptypeUnit = new DataTable();

            #region 获取所有的商品在ERP对应的单位信息
            foreach (DataRow atypeRow in atypeRows)
            {
                // Skips a product already collected, so each unit query sees it only once.
                if (!ptypeId.Contains(atypeRow["ptypeid"]))
                {
                    ptypeId.Add(atypeRow["ptypeid"].ToString());
                }
            }

            //由于数据库in参数不能超过2100个，需要拆分
            int i = 1;
            // Ids are sent 40 per query; for example 95 ids give pages of 40, 40 and 15, and the
            // fourth pass finds an empty page and leaves the loop.
            int pageSize = 40;
            DataTable dtTemplist = new DataTable();
            while (true)
            {
                // Page i skips (i - 1) * 40 ids; i starts at 1, so the first page skips none.
                List<string> templist = ptypeId.Skip((i - 1) * pageSize).Take(pageSize)?.ToList();
                if (templist == null || !templist.Any()) break;
                // Each page is joined into a SQL list by ToJoinSqlString and passed to the shop's
                // product loader.
                dtTemplist = SyncFactory.GetProduct(shopId.ToString()).GetProductUnitByPtypeId(db, templist.ToJoinSqlString());
                if (dtTemplist != null && dtTemplist.Rows.Count > 0)
                {
                    // Merge appends each non-empty page into ptypeUnit; the first merge also
                    // brings the columns, since ptypeUnit starts with no schema.
                    ptypeUnit.Merge(dtTemplist);
                }
                i++;
            }
            #endregion
            // This check runs before the delete, so a document whose products have no unit rows is
            // left untouched.
            if (ptypeUnit == null || ptypeUnit.Rows.Count == 0)
            {
                return "未找到商品的单位信息";
            }

            #region 获取明细总金额

            decimal totolMoney = 0;
            // count is the number of goods rows before the rewrite; if it differs from iRow (rows
            // actually inserted) at the end, the document is treated as changed.
            int count = atypeRows.Count();
            int iRow = 0;

            #endregion

            #region 清空商品明细

            // The delete executes before any callback line is matched or built, so every later
            // error string or WMSException happens after the old goods rows of this vchcode and
            // vchtype have already been removed through db.
            string sDelSql = string.Format("delete [bakdly] where vchcode={0} and vchtype={1} and atypeid='" + "0000100001" + "'{2};", vchcode, vchtype, sKindREdwordSql);
            db.ExecSQL(sDelSql);

            #endregion

            #region 声明工作变量
            DataRow detialRow = null;
            RaldalinStorageRelations storage = new RaldalinStorageRelations();
            // storage starts with the header warehouse, but each callback line overwrites it from
            // its matched row before use.
            storage.ERPType = dlyndxorder.Rows[0]["ktypeid"].ToString();
            ParamConfig paraConfig = new ParamConfig();
            paraConfig.shopId = shopId;
            IStock stockload = SyncFactory.GetStock(shopId.ToString());


            int goodsStatus = 0;//0正常,1赠品,2返修,3换货

            ErpBakdly bakDly = new ErpBakdly();
            List<ErpBakdly> dlys = new List<ErpBakdly>();
            DataRow unitRow = null;
            // productload serves both the lookup of a product missing from the document and that
            // product's unit query.
            IProduct productload = SyncFactory.GetProduct(shopId.ToString());
            // Counts callback lines whose sku was not on the document; any non-zero value makes
            // the method throw -999 after lines and header are saved.
            int addproCount = 0;
            // isupdate gathers signs that goods data changed (new product, batch or tax-helper
            // flag, serial write-back, row count change); when set, documents that also have
            // non-goods rows are refused at the end.
            bool isupdate = false;
            #endregion
            // Rebuilt for each callback line; it holds one entry per batch, and each entry becomes
            // its own ErpBakdly.
            List<GoodsBatchQuery> goodsBatchinfos = null;
            string comment = "";
            foreach (var param1 in detail)
            {
                // The status chosen here is used in the first two lookups, so gift lines match
                // gift rows and normal lines match normal rows.
                goodsStatus = GoodsIsGift(param1.goodsStatus) ? (int)GoodsStatus.赠品 : (int)GoodsStatus.正常; //判断b2c订单商品明细行是否赠品

                #region 单据明细查找对应的详细信息
                atypeRows = null;
                // Matching runs in up to three steps, each tried only when the previous one found
                // nothing: erpdetailId with sku and status, then sku with status and batch, then
                // sku alone.
                if (!param1.erpdetailId.IsNullOrWhiteSpace())
                {
                    // DlyOrder holds the stored row id that the callback line points back to,
                    // making this the most exact match.
                    atypeRows = bakDlyOrder.Select(string.Format("DlyOrder='{0}' and pusercode='{1}' and PStutas={2}", param1.erpdetailId, param1.skuNo, goodsStatus));
                }
                if (atypeRows == null || atypeRows.Count() <= 0)
                {
                    // When batchNumber is empty the Blockno condition is left out, so sku 'A' with
                    // no batch selects every row of 'A' with the same status.
                    atypeRows = bakDlyOrder.Select("pusercode='" + param1.skuNo + "'" + string.Format("{0} and PStutas={1}", param1.batchNumber.IsNullOrEmpty() ? "" : " and Blockno='" + param1.batchNumber + "'", goodsStatus));
                }
                if (atypeRows == null || atypeRows.Count() <= 0)
                {
                    // This last lookup ignores status and batch, so a gift line can fall back to a
                    // normal row of the same sku for its account, warehouse and source fields.
                    atypeRows = bakDlyOrder.Select("pusercode='" + param1.skuNo + "'");
                }
                if (atypeRows == null || atypeRows.Count() <= 0)
                {
                    //配货单特殊处理
                    if (vchtype == TransferVchtype || vchtype == TransferVchtype2)
                    {
                        // On TransferVchtype and TransferVchtype2 documents, a sku absent from the
                        // stored rows is an error rather than a new line.
                        throw new WMSException(-2, "明细中找不到商品编号:" + param1.skuNo);
                    }
                    //表示明细中没有找到相关的商品，需要进行查找
                    List<RaldalinProductRelations> products = productload.GetErpProductByEcNo(db, shopId, new List<string>() { param1.skuNo });
                    // Only the first product relation returned for the sku is used.
                    var proRel = products?.FirstOrDefault();
                    if (proRel == null)
                    {
                        throw new WMSException(-2, "ERP中找不到商品编号:" + param1.skuNo);
                    }
                    //查询商品的单位信息
                    DataTable productUnitNew = productload.GetProductUnitByPtypeId(db, "'" + proRel.ERPType + "'");
                    // Units for the new product come from a separate query, because ptypeUnit only
                    // holds products that were already on the document.
                    unitRow = GetUnit(proRel.ERPType, productUnitNew, new List<ParamCallBackDetail> { param1 });
                    // From here on, the row returned by GetDetialRow is read with the same column
                    // names as a matched row (ktypeid, PJobManCode, atypeid and the rest).
                    detialRow = GetDetialRow(db, param, proRel, unitRow, dlyndxorder, bakDlyOrder, param1, vchtype, shopId);
                    //商品信息有修改
                    isupdate = true;
                    addproCount++;
                }
                else
                {
                    // GetUnit chooses this product's unit row from the prefetched ptypeUnit, using
                    // the callback line.
                    unitRow = GetUnit(atypeRows[0]["ptypeid"].ToString(), ptypeUnit, new List<ParamCallBackDetail> { param1 });
                    // When a sku matches several rows, the one whose SaleUnitName equals the
                    // chosen unit's Unit1 is preferred, so a product listed under two units keeps
                    // the row of the unit that was reported; otherwise the first match is used.
                    detialRow = atypeRows.Where(p => p["SaleUnitName"].ToString() == unitRow["Unit1"].ToString()).FirstOrDefault();
                    if (detialRow == null)
                        detialRow = atypeRows[0];
                }
                #endregion



                //重算字段，仅当批号和保质期有修改时，才进行修改
                param1.storageNo = param1.storageNo.IsNullOrEmpty() ? param.storageNo : param1.storageNo;

                //重算ERP仓库
                storage.ERPType = detialRow["ktypeid"].ToString();
                // A line without its own storageNo has just inherited the header's. This branch
                // runs when the line names a warehouse other than the header's or the matched
                // row's kusercode; GetErpConfig then maps that code and the row's ktypeid to the
                // ERP warehouse used for ktypeid. Otherwise the row's own ktypeid stays.
                if (param1.storageNo != param.storageNo || param1.storageNo != detialRow["kusercode"].ToString() || storage.ERPType != detialRow["ktypeid"].ToString())
                {
                    paraConfig.shopId = shopId;
                    paraConfig.storageNo = param1.storageNo;
                    paraConfig.erpBillKtypeId = detialRow["ktypeid"].ToString();
                    RaldalinConfigErp raldalinConfigErp = GetErpConfig(db, paraConfig, param.RaldalinConfig);
                    storage.ERPType = raldalinConfigErp.KTypeId;
                }

                goodsBatchinfos = new List<GoodsBatchQuery>();
                //查询商品的批次集合信息
                if (detialRow["PJobManCode"].ToInt32IfNull(0) == 1)
                {
                    // For batch-managed products (PJobManCode 1) on a 调拨入库单, the callback must
                    // return the stored auxiliary quantity and the stored batch number, expiry
                    // date and production date, or the whole update stops with -2.
                    if (param.orderTypeCode.ToEnum(default(EnumUpOrderType)) == EnumUpOrderType.调拨入库单) //出库时判断，入库商品批次价格是否都一样，不一样，就不能出库
                    {
                        if (param1.assQty.ToDecimalIfNull(0) != detialRow["AssQty"].ToDecimalIfNull(0))
                        {
                            throw new WMSException(-2, "商品[" + param1.skuName + "]入库批次和出库数量不一致");
                        }

                        // The dates are compared as the text the row holds, so the callback must
                        // send them in the identical format.
                        if (param1.batchNumber != detialRow["Blockno"].ToString()
                            || param1.validityDate != detialRow["UsefulEndDate"].ToString()
                            || param1.manufactureDate != detialRow["ProDate"].ToString())
                        {
                            throw new WMSException(-2, "商品[" + param1.skuName + "]入库批次和出库批次信息不一致");
                        }
                    }

                    // GetGoodsBatchInfoList supplies this line's batches; each one carries its own
                    // qty and may set productIsUpdate.
                    goodsBatchinfos = GetGoodsBatchInfoList(db, shopId, detialRow, param.orderTypeCode, vchtype, param1);
                }
                else
                {
                    // A product without batch management yields a single entry that keeps the
                    // stored row's batch, dates and ids, with the callback line's quantity.
                    goodsBatchinfos.Add(new GoodsBatchQuery
                    {
                        JobNumber = detialRow["Blockno"].ToString(),
                        OutFactoryDate = detialRow["ProDate"].ToString(),
                        UsefulEndDate = detialRow["UsefulEndDate"].ToString(),
                        GoodsOrderID = detialRow["goodsorderID"].ToStringIfNull(""),
                        GoodsBatchID = detialRow["GoodsBatchID"].ToStringIfNull(""),
                        ptypeId = detialRow["ptypeId"].ToStringIfNull(""),
                        ktypeId = detialRow["ktypeId"].ToStringIfNull(""),
                        qty = param1.qty.ToDecimalIfNull(0)
                    });
                }

                // Each batch becomes one detail row, so one callback line can expand into several
                // rows.
                foreach (var js in goodsBatchinfos)
                {
                    comment = param1.remark;
                    if (detialRow["PJobManCode"].ToInt32IfNull(0) == 1)
                    {
                        // param1 itself is rewritten to the batch quantity in base units (unitRate
                        // 1, assUnit taken from unit), and the unit is re-resolved, so the tax
                        // helper prices only this batch. Because the change stays on param1, the
                        // next batch is compared with the previous batch's qty: a line of 10 split
                        // into 6 and 4 is rewritten to 6, then to 4.
                        if (!js.qty.Equals(param1.qty.ToDecimalIfNull(0)))
                        {
                            param1.qty = js.qty.ToString();
                            param1.assQty = js.qty.ToString();
                            param1.assUnit = param1.unit;
                            param1.unitRate = "1";
                            unitRow = GetUnit(detialRow["ptypeid"].ToString(), ptypeUnit, new List<ParamCallBackDetail> { param1 });
                        }

                        // A product change reported by the batch lookup feeds the final posting
                        // check.
                        isupdate = isupdate || js.productIsUpdate;
                    }


                    #region 明细金额、税额、价格等属性计算
                    // A new ErpBakdly is built for each batch; document-side fields are copied
                    // from detialRow, and money fields come from the tax helper.
                    bakDly = new ErpBakdly();
                    bakDly.Blockno = js.JobNumber;
                    bakDly.ProDate = js.OutFactoryDate;
                    bakDly.UsefulEndDate = js.UsefulEndDate;
                    bakDly.goodsorderID = js.GoodsOrderID;
                    bakDly.GoodsBatchID = js.GoodsBatchID;
                    bakDly.costmode = detialRow["costmode"].ToInt32IfNull(0);

                    #region 税额、金额计算
                    // GetBackTaxHelper derives quantity, unit, prices, discount and tax amounts
                    // from param1, the row, the unit row and the status; its IsUpdate flag also
                    // feeds isupdate.
                    HHOrderTaxHelper taxHelper = HHOrderTaxHelper.GetBackTaxHelper(db, shopId, param1, detialRow, unitRow, goodsStatus);
                    //商品信息有修改
                    isupdate = isupdate || taxHelper.IsUpdate;
                    #endregion


                    bakDly.pName = param1.skuName;

                    bakDly.Vchcode = vchcode;
                    bakDly.atypeid = detialRow["atypeid"].ToString();
                    bakDly.btypeid = detialRow["btypeid"].ToString();
                    bakDly.etypeid = detialRow["etypeid"].ToString().IsNullOrEmpty() ? "" : detialRow["etypeid"].ToString();
                    // By default ktypeid takes the warehouse resolved above, and ktypeid2 keeps
                    // the row's own.
                    bakDly.ktypeid = storage.ERPType;
                    bakDly.ktypeid2 = detialRow["ktypeid2"].ToString();
                    // On a 普通出库单 the two are swapped: ktypeid keeps the row's warehouse and
                    // ktypeid2 gets the resolved one.
                    if (param.orderTypeCode == EnumUpOrderType.普通出库单.ToString())
                    {
                        bakDly.ktypeid = detialRow["ktypeid"].ToString(); //代仓出库默认业务区只能逆向
                        bakDly.ktypeid2 = storage.ERPType;
                    }
                    bakDly.PtypeId = detialRow["PtypeId"].ToString();
                    bakDly.UBarCode = detialRow["UBarCode"].ToString();
                    bakDly.Qty = taxHelper.qty;
                    bakDly.discount = taxHelper.disCount;
                    bakDly.DiscountPrice = taxHelper.disPrice;
                    bakDly.Price = taxHelper.Price;
                    bakDly.total = taxHelper.Money;
                    bakDly.TaxPrice = taxHelper.TaxedPrice;
                    bakDly.TaxTotal = taxHelper.TaxMoney;
                    bakDly.Tax_total = taxHelper.TaxedMoney;
                    bakDly.tax = taxHelper.tax;
                    // The remark is cut to 255 by SubOrderCommentLength before it reaches the
                    // comment column.
                    bakDly.Comment = OrderImportUtil.SubOrderCommentLength(comment, 255);
                    // billDate is stored as yyyy-MM-dd text.
                    bakDly.date = param.billDate.ToString("yyyy-MM-dd");
                    bakDly.usedtype = detialRow["usedtype"].ToString();
                    bakDly.period = detialRow["period"].ToString();
                    bakDly.discounttotal = taxHelper.disMoney;
                    bakDly.AssQty = taxHelper.MQty;
                    bakDly.AssPrice = taxHelper.MPrice;
                    bakDly.AssDiscountPrice = taxHelper.MdisPrice;
                    bakDly.AssTaxPrice = taxHelper.MTaxedPrice;
                    bakDly.UnitRate = taxHelper.unitRate; //明细单位转换率
                    bakDly.Vchtype = vchtype;
                    bakDly.unit = taxHelper.unitId;
                    bakDly.PStutas = goodsStatus;
                    bakDly.YearPeriod = detialRow["YearPeriod"].ToString();
                    bakDly.SideQty = detialRow["SideQty"].ToString();
                    bakDly.pgholqty = detialRow["pgholqty"].ToString();
                    bakDly.pgholInqty = detialRow["pgholInqty"].ToString();
                    bakDly.RetailPrice = taxHelper.RetailPrice;
                    bakDly.DeptID = detialRow["DeptID"].ToString();
                    bakDly.OrderCode = detialRow["OrderCode"].ToString();// 源单号
                    bakDly.orderVchType = detialRow["orderVchType"].ToString(); // 源单类别
                    bakDly.OrderDlyCode = detialRow["OrderDlyCode"].ToString(); // 源单明细号
                    bakDly.bomtype = detialRow["bomtype"].ToString(); //BOM类型
                    bakDly.upNumber = detialRow["upNumber"].ToString(); //BOM上级商品号
                    //单据头费用计入明细金额
                    bakDly.fctotal = taxHelper.Money;
                    // Extra columns depend on the document type. OtherInOrderVchtype stores the
                    // taxed amount and price as cost, BuyVchtype stores the discounted price and
                    // amount as InPrice and InTotal, and WGRKDBillType copies stuffTotal, MenTotal
                    // and ProdureTotal from the row. Other types insert whatever costtotal and
                    // costprice ErpBakdly holds by default.
                    if (vchtype == OtherInOrderVchtype)
                    {
                        //其他入库单明细成本价，成本金额必填
                        bakDly.costtotal = taxHelper.TaxedMoney;
                        bakDly.costprice = taxHelper.TaxedPrice;
                    }
                    if (vchtype == BuyVchtype)
                    {
                        // 采购入库单明细进价，进价金额必填
                        bakDly.InPrice = taxHelper.disPrice;
                        bakDly.InTotal = taxHelper.disMoney;
                    }
                    if (vchtype == WMS.WGRKDBillType)
                    {
                        //外购入库单不含税金额、制费、原料费
                        bakDly.stuffTotal = detialRow["stuffTotal"].ToString();
                        bakDly.MenTotal = detialRow["MenTotal"].ToString();
                        bakDly.ProdureTotal = detialRow["ProdureTotal"].ToString();
                    }
                    //商品启用串号管理
                    if (detialRow["SNManCode"].ToInt32IfNull(0) == 1 && param1.serialNo != null && param1.serialNo.Count > 0)
                    {
                        // Serials are handled only when the row has SNManCode 1 and the line sent
                        // any. The list is first cut to Qty entries, with the decimal truncated
                        // (Qty 2.5 keeps 2), and is then replaced by what SetSnBakdly returns.
                        bakDly.serialNo = param1.serialNo.Skip(0).Take((int)bakDly.Qty)?.ToList();
                        if (param.orderTypeCode.ToEnum(default(EnumUpOrderType)) == EnumUpOrderType.调拨入库单)
                        {
                            // For 調拨 transfers, that is a 调拨入库单, the serial lookup uses the row's
                            // ktypeid2, the same warehouse the write-back after the insert uses.
                            js.ktypeId = detialRow["ktypeid2"].ToString();
                        }
                        // This call passes vchtype 0 and row number 0 because the row does not
                        // exist yet; after the insert, SetSnBakdly is called again with the new
                        // identity.
                        GoodsSerialNoQuery serialNoInfo = SetSnBakdly(db, detialRow["btypeid"].ToString(), vchcode, vchtype, 0, param.billDate, param1.serialNo, js);
                        bakDly.serialNo = serialNoInfo.SerialNo;
                    }
                    // Lines are only collected here, and nothing is inserted until every callback
                    // line is processed, so a -2 exception on any line leaves no new rows.
                    dlys.Add(bakDly);
                    #endregion
                }
            }
            // bl and by extend the column list and the VALUES list in step, so both must gain the
            // same names in the same order; the insert loop binds the matching parameters under
            // the same type checks.
            string bl = "";
            string by = "";
            if (vchtype == BuyVchtype)
            {
                bl = ",InPrice,InTotal";
                by = ",@InPrice,@InTotal";
            }
            if (vchtype == WMS.WGRKDBillType)
            {
                bl = ",stuffTotal,MenTotal,ProdureTotal";
                by = ",@stuffTotal,@MenTotal,@ProdureTotal";
            }
            //插入明细
            string sql = $@"INSERT INTO  [bakdly] 
	                                                                (ColRowNo,[vchcode],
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
                                                                             Blockno,goodsorderID,ProDate,UsefulEndDate,GoodsBatchID,UBarCode,
                                                                             OrderCode,orderVchType,OrderDlyCode,DeptID,FeeTotal,bomtype,upNumber,fctotal{bl}
                                                                        ) 
 
                                                                        VALUES 
	                                                                        (@ColRowNo, @vchcode,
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
	                                                                         @PStutas,
	                                                                         @YearPeriod,
                                                                             @pgholqty,	
	                                                                         @pgholInqty,@RetailPrice,
	                                                                         @Blockno,@goodsorderID,@ProDate,@UsefulEndDate,@GoodsBatchID,@UBarCode,
                                                                             @OrderCode,@orderVchType,@OrderDlyCode,@DeptID,@FeeTotal,@bomtype,@upNumber,@fctotal{by}
                                                                        );select @@IDENTITY;";

            // GetFreightPrice receives the fee total of the old rows together with the new lines
            // before any insert; FeeTotal on the lines is set nowhere else in this method, so the
            // value bound for it comes from this call or the ErpBakdly default.
            HHOrderDetailHelper.GetFreightPrice(costTotal, param.RaldalinConfig.ExtInfo, dlys);
            // ColRowNo numbers the inserted rows 1, 2, 3 in dlys order; this numbering is separate
            // from the identity value the insert returns.
            int colRowNo = 1;
            foreach (var item in dlys)
            {
                // Each row's parameters are added right before its insert, under names matching
                // the placeholders in sql, including the optional bl/by ones.
                db.AddInParam("ColRowNo", colRowNo);
                colRowNo++;
                db.AddInParam("goodsorderID", item.goodsorderID);
                db.AddInParam("Blockno", item.Blockno);
                db.AddInParam("ProDate", item.ProDate);
                db.AddInParam("UsefulEndDate", item.UsefulEndDate);
                db.AddInParam("GoodsBatchID", item.GoodsBatchID);
                db.AddInParam("vchcode", item.Vchcode);
                db.AddInParam("atypeid", item.atypeid);
                db.AddInParam("btypeid", item.btypeid);
                db.AddInParam("etypeid", item.etypeid.IsNullOrEmpty() ? "" : item.etypeid);
                db.AddInParam("ktypeid", item.ktypeid);
                db.AddInParam("ktypeid2", item.ktypeid2);
                db.AddInParam("PtypeId", item.PtypeId);
                db.AddInParam("UBarCode", item.UBarCode); //BarCode
                db.AddInParam("Qty", item.Qty);
                db.AddInParam("discount", item.discount);
                db.AddInParam("DiscountPrice", item.DiscountPrice);
                db.AddInParam("CostTotal", item.costtotal); //CostTotal
                db.AddInParam("CostPrice", item.costprice); //CostPrice
                db.AddInParam("Price", item.Price);
                db.AddInParam("total", item.total);
                db.AddInParam("TaxPrice", item.TaxPrice);
                db.AddInParam("TaxTotal", item.TaxTotal);
                db.AddInParam("Tax_total", item.Tax_total);//Tax_total
                db.AddInParam("tax", item.tax);
                db.AddInParam("Comment", item.Comment);
                db.AddInParam("date", item.date);
                db.AddInParam("usedtype", item.usedtype);
                db.AddInParam("period", item.period);
                db.AddInParam("discounttotal", item.discounttotal);
                db.AddInParam("dAssQty", item.AssQty);
                db.AddInParam("dAssPrice", item.AssPrice);
                db.AddInParam("dAssDiscountPrice", item.AssDiscountPrice);//VipDiscount
                db.AddInParam("dAssTaxPrice", item.AssTaxPrice);//tax_price
                db.AddInParam("dUnitRate", item.UnitRate);
                db.AddInParam("vchtype", item.Vchtype);//vchtype
                db.AddInParam("nCostMode", item.costmode);//nCostMode
                db.AddInParam("unit", item.unit);
                db.AddInParam("PStutas", item.PStutas);
                db.AddInParam("YearPeriod", item.YearPeriod);
                db.AddInParam("SideQty", item.SideQty);//双准确性
                db.AddInParam("pgholqty", item.pgholqty);//库房
                db.AddInParam("pgholInqty", item.pgholInqty);//库区
                db.AddInParam("RetailPrice", item.RetailPrice);//零售价
                db.AddInParam("OrderCode", item.OrderCode);// 源单号
                db.AddInParam("orderVchType", item.orderVchType);// 源单类别
                db.AddInParam("OrderDlyCode", item.OrderDlyCode);// 源单明细号
                db.AddInParam("bomtype", item.bomtype);
                db.AddInParam("upNumber", item.upNumber);
                db.AddInParam("DeptID", detialRow["DeptID"]);
                db.AddInParam("FeeTotal", item.FeeTotal);
                db.AddInParam("fctotal", item.fctotal);
                if (item.Vchtype == WMS.BuyVchtype)
                {
                    db.AddInParam("InPrice", item.InPrice);
                    db.AddInParam("InTotal", item.InTotal);
                }
                if (vchtype == WMS.WGRKDBillType)
                {
                    //外购入库单不含税金额、制费、原料费
                    db.AddInParam("stuffTotal", item.stuffTotal);
                    db.AddInParam("MenTotal", item.MenTotal);
                    db.AddInParam("ProdureTotal", item.ProdureTotal);
                }

                // Taxed line totals are summed as rows are inserted, and this sum is the input to
                // RecalculateMoney.
                totolMoney += item.Tax_total;
                // The statement ends with select @@IDENTITY, so the returned object is the
                // identity of the row just inserted; a null or non-numeric result becomes 0.
                var colRowNoObj = db.ExecSQLReturnObj(sql);
                int colRowNo1 = colRowNoObj.ToInt32IfNull(0);



                // A failed insert returns at once; rows already inserted in this loop stay, and
                // the header total is not written.
                if (colRowNo1 <= 0)
                {
                    return "导入订单明细失败【" + item.pName + "】";
                }

                //串号待回写
                if (item.serialNo != null && item.serialNo.Count > 0)
                {
                    // The write-back key is the inserted row's product, warehouse (ktypeid2 on a
                    // 调拨入库单), batch and quantity.
                    GoodsBatchQuery keyValues = new GoodsBatchQuery();
                    keyValues.ptypeId = item.PtypeId;
                    keyValues.ktypeId = item.ktypeid;
                    if (param.orderTypeCode.ToEnum(default(EnumUpOrderType)) == EnumUpOrderType.调拨入库单)
                    {
                        keyValues.ktypeId = item.ktypeid2;
                    }
                    keyValues.GoodsBatchID = item.GoodsBatchID;
                    keyValues.qty = item.Qty;
                    // This time the identity colRowNo1 ties the serials to the new row, and
                    // AddSnBakdly then stores the result.
                    GoodsSerialNoQuery serialNoquery = SetSnBakdly(db, item.btypeid, vchcode, 0, colRowNo1.ToInt32IfNull(0), param.billDate, item.serialNo, keyValues);
                    isupdate = isupdate || keyValues.productIsUpdate;
                    AddSnBakdly(db, new List<GoodsSerialNoQuery> { serialNoquery });
                }
                // iRow counts only rows whose insert returned an identity.
                iRow++;
            }

            //明细数不一致，说明商品有新增
            if (count != iRow)
            {
                // For example, three old goods rows replaced by four new rows (one line split into
                // two batches) gives count 3 and iRow 4, so the document is marked changed.
                isupdate = true;
            }

            #region 回写表头信息
            /******统一回写表头总金额值******/
            totolMoney = RecalculateMoney(db, shopId, bakDlyOrder, vchcode, vchtype, totolMoney);


            //回写表头
            if (!db.ExecSQL($"update Dlyndx set Total={totolMoney},fctotal={totolMoney} where vchcode={vchcode} and vchtype={vchtype}"))
            {
                // Total and fctotal both receive the recalculated sum written into the SQL text;
                // if ExecSQL reports failure, an error naming ERPBillNo is returned.
                return "单据回写失败 【" + param.ERPBillNo + "】";
            }
            #endregion

            // This exception is raised after the new lines and header totals have already been
            // executed against db.
            if (addproCount > 0)
            {
                throw new WMSException(-999, "商品有新增或修改");
            }

            if (isupdate)
            {
                // When goods data changed, any stored row with an atypeid other than '0000100001'
                // makes the method throw -999 instead of returning success.
                atypeRows = bakDlyOrder.Select("atypeid<>'0000100001'");
                if (atypeRows != null && atypeRows.Count() > 0)
                {
                    throw new WMSException(-999, "单据有收/付款信息暂不过账");
                }
            }
            // An empty string tells the caller the update succeeded.
            return string.Empty;
        }
    }
}
