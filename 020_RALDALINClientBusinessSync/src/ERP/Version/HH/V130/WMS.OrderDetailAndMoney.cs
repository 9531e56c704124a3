/*
 * Turns the detail lines of a warehouse callback into bakdly rows for one voucher, using the
 * voucher's existing detail rows in bakDlyOrder as templates. AddDetialParam loads units for the
 * template products, matches each callback line to a template row, resolves its storage location
 * and splits it by batch when batch tracking is on. It then prices each part with HHOrderTaxHelper
 * and inserts one row per part, plus any serial numbers. Next, RecalculateMoney folds rounding
 * differences between split rows of one product into the last of them, using
 * RecalculateHHOrderTaxHelper to re-derive the prices. The Dlyndx header total is then rewritten,
 * and all statements run through the one IDataBase passed in, whose in-parameters are added just
 * before each execution.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using System.Data;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.QueryResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V130
{
    public partial class WMS : IWMS
    {
        /// <summary>
        /// Returns an empty string on success or a message on the early failures checked below. It
        /// throws WMSException -2 when a sku has no product relation, and -999 at the very end if
        /// any line had to be built from a product lookup; that throw comes after the rows and
        /// header total have been written.
        /// </summary>
        public virtual string AddDetialParam(IDataBase db, DataTable dlyndxorder, DataTable bakDlyOrder, ParamCallBack param, int vchcode, int vchtype, int shopId, decimal total)
        {
            // Nothing to import without callback lines, so a message is returned before any
            // database work.
            if (param.detail.Count <= 0)
            {
                return "请传入单据明细";
            }
            // Existing detail rows are required because every inserted row copies accounts,
            // periods, cost mode and similar columns from a template row.
            if (bakDlyOrder == null || bakDlyOrder.Rows.Count < 1)
            {
                return "未找到单据明细";
            }

            List<ParamCallBackDetail> Detail = param.detail;
            DataRow row = null;
            // Only template rows with this fixed atypeid feed the product list, so productunits
            // covers just those products; other products get their units through the lookup branch
            // further down.
            DataRow[] bakDlyOrders = bakDlyOrder.Select(" atypeid='0000100001'");
            List<string> ptypeids = new List<string>();
            foreach (DataRow r in bakDlyOrders)
            {
                if (!ptypeids.Contains(r["ptypeid"]))
                {
                    ptypeids.Add(r["ptypeid"].ToString());
                }
            }

            DataTable productunits = new DataTable();

            #region 获取商品单位，包括多单位

            // Ids are fetched 40 per query; with 95 ids, pages 1 to 3 return 40, 40 and 15 ids and
            // page 4 is empty, which ends the loop.
            int p = 1;
            int pageSize = 40;
            DataTable temp = new DataTable();
            while (true)
            {
                List<string> ptypeidstemp = ptypeids.Skip((p - 1) * pageSize).Take(pageSize)?.ToList();
                if (ptypeidstemp == null || !ptypeidstemp.Any())
                {
                    break;
                }
                // Each page's unit rows are merged into productunits; a page that finds nothing is
                // skipped rather than treated as an error.
                temp = SyncFactory.GetProduct(shopId.ToString()).GetProductUnitByPtypeId(db, ptypeidstemp.ToJoinSqlString());
                if (temp != null && temp.Rows.Count > 0)
                {
                    productunits.Merge(temp);
                }

                p++;
            }
            #endregion

            // Fails when no template product has any unit row, even if every callback line would
            // later have taken the lookup branch.
            if (productunits == null || productunits.Rows.Count == 0)
            {
                return "未找到商品的单位信息";
            }

            //ERP存储地点ID关联关系
            RaldalinStorageRelations storageRelation = new RaldalinStorageRelations();
            // Seeded with the header's ktypeid, then replaced whenever a line resolves a different
            // location; the value carries over to later lines.
            storageRelation.ERPType = dlyndxorder.Rows[0]["ktypeid"].ToString();
            //使用订单商品的存储地点作为参考存储地点
            ParamConfig paramConfig = new ParamConfig();
            paramConfig.shopId = shopId;
            IStock stock = SyncFactory.GetStock(shopId.ToString());

            // Recomputed per callback line and used both to match template rows and as the
            // inserted PStutas.
            int Pstutas = 0;//0非赠品 1赠品
            DataRow unitRow = null;

            bool productIsUpdate = false;
            bool isAdd = false;
            IProduct iProduct = SyncFactory.GetProduct(shopId.ToString());
            string batchsql = "";
            string batchsql2 = "";
            // InPrice and InTotal are only inserted for BuyVchtype, and the matching parameters
            // are added only for that type in the loop, so the column and parameter lists stay in
            // step.
            if (vchtype == WMS.BuyVchtype)
            {
                batchsql = ",InPrice,InTotal";
                batchsql2 = ",@InPrice,@InTotal";
            }
            #region 明细sql
            // Every @name here must have a matching AddInParam in the loop; redword is fixed to
            // 'F', and the trailing select @@IDENTITY returns the new row id that is checked after
            // execution.
            string bakdlyInSql = @"INSERT INTO  [bakdly] 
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
                                                                             OrderCode,orderVchType,OrderDlyCode,DeptID,fctotal" + batchsql + @"
                                                                        ) 
 
                                                                        VALUES 
	                                                                        (@ColRowNo,
                                                                             @vchcode,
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
                                                                             @OrderCode,@orderVchType,@OrderDlyCode,@DeptID,@fctotal" + batchsql2 + @"
                                                                        );select @@IDENTITY;";
            #endregion

            List<GoodsBatchQuery> goodsBatchInfoList = null;
            // tax_money is the taxed total of the original detail rows; it is compared with the
            // newly built total when the adjustment row is added.
            decimal totalMoney = 0, tax_money = bakDlyOrder.Compute("Sum(Tax_total)", "").ToDecimalIfNull(0);
            // ColRowNo numbering runs across all callback lines and all their batch parts,
            // starting at 1.
            int rowNo = 1;
            string comment = "";
            foreach (ParamCallBackDetail erpOrderDetail in Detail)
            {
                Pstutas = IWMS.GoodsIsGift(erpOrderDetail.goodsStatus) ? 1 : 0;
                #region 根据erpid和商品编号查询单据明细
                bakDlyOrders = null;
                // First match: the callback's erpdetailId against DlyOrder, together with sku and
                // gift flag; skipped when the callback gives no detail id.
                if (!erpOrderDetail.erpdetailId.IsNullOrWhiteSpace())
                {
                    bakDlyOrders = bakDlyOrder.Select(@"DlyOrder='"
                                     + erpOrderDetail.erpdetailId + "' and pusercode='"
                                     + erpOrderDetail.skuNo + "' and PStutas=" + Pstutas);
                }
                // Second match: sku and gift flag, narrowed by Blockno only when a batch number is
                // given; the string.Format adds nothing but the gift filter.
                if (bakDlyOrders == null || bakDlyOrders.Count() <= 0)//第二种，根据商品编号、批次号查询
                {
                    bakDlyOrders = bakDlyOrder.Select("pusercode='" + erpOrderDetail.skuNo + "'"
                                 + (erpOrderDetail.batchNumber.IsNullOrEmpty() ? "" : " and Blockno='" + erpOrderDetail.batchNumber + "'")
                                 + string.Format(@"{0} and PStutas={1}", "", Pstutas));
                }
                // Third match: sku alone, so a gift line can fall back to a non-gift template row
                // and the reverse.
                if (bakDlyOrders == null || bakDlyOrders.Count() <= 0) //第三种机制，单据中根据商品编号查询中查询
                {
                    bakDlyOrders = bakDlyOrder.Select("pusercode='" + erpOrderDetail.skuNo + "'");
                }
                List<RaldalinProductRelations> PRList;
                // No template row for the sku: the product relation is looked up, units are read
                // for that product only, GetDetialRow builds a fresh row, and isAdd makes the
                // method throw -999 at the end.
                if (bakDlyOrders == null || bakDlyOrders.Count() <= 0)
                {
                    PRList = iProduct.GetErpProductByEcNo(db, shopId, new List<string> { erpOrderDetail.skuNo });

                    RaldalinProductRelations pr = PRList?.FirstOrDefault();

                    if (pr == null)
                    {
                        throw new WMSException(-2, "ERP中找不到商品编号:" + erpOrderDetail.skuNo);
                    }

                    DataTable dt = iProduct.GetProductUnitByPtypeId(db, "'" + pr.ERPType + "'");

                    unitRow = GetUnit(pr.ERPType, dt, new List<ParamCallBackDetail> { erpOrderDetail });
                    row = GetDetialRow(db, param, pr, unitRow, dlyndxorder, bakDlyOrder, erpOrderDetail, vchtype, shopId);
                    isAdd = true;
                }
                else//单据中存在该单位，直接取明细中存在该单位的一条记录作为模型
                {
                    // The unit comes from the preloaded productunits; a template row whose
                    // SaleUnitName equals that unit's Unit1 is preferred, otherwise the first
                    // match is used.
                    unitRow = GetUnit(bakDlyOrders[0]["ptypeid"].ToString(), productunits, new List<ParamCallBackDetail> { erpOrderDetail });
                    row = bakDlyOrders.Where(x => x["SaleUnitName"].ToString() == unitRow["Unit1"].ToString()).FirstOrDefault();
                    if (row == null)//取不到参考记录，那就拿单据商品第一个作为参考记录
                    {
                        row = bakDlyOrders[0];
                    }
                }

                #endregion

                #region 仓库ERPID换取问题，以单据明细为准，没有存储地点再以主单据为准
                // A line without its own storage number takes the header's, and the value is
                // written back into the callback line.
                erpOrderDetail.storageNo = erpOrderDetail.storageNo.IsNullOrEmpty() ? param.storageNo : erpOrderDetail.storageNo;
                // Config is re-resolved when the line's storage differs from the header's or from
                // the template row's kusercode, or when the current relation differs from the
                // row's ktypeid; otherwise the previous relation is kept.
                if (erpOrderDetail.storageNo != param.storageNo || erpOrderDetail.storageNo != row["kusercode"].ToString() || storageRelation.ERPType != row["ktypeid"].ToString())
                {
                    paramConfig.shopId = shopId;
                    paramConfig.storageNo = erpOrderDetail.storageNo;
                    paramConfig.erpBillKtypeId = row["ktypeid"].ToString();
                    RaldalinConfigErp erpConfig = GetErpConfig(db, paramConfig, param.RaldalinConfig);
                    storageRelation.ERPType = erpConfig.KTypeId;//存储地点关联关系，以第一条单据明细主仓库作为需要存储单据的仓库
                }
                // The template row is a live row of bakDlyOrder, so this write also changes what
                // later callback lines matching the same row will read.
                row["ktypeid"] = storageRelation.ERPType;
                #endregion

                goodsBatchInfoList = new List<GoodsBatchQuery>();
                #region 批次效期同步的时候，业务逻辑例判断
                // With PJobManCode 1, GetGoodsBatchInfoList may split the line across several
                // batches; otherwise one part is built from the callback's batch and dates, the
                // template's ids and the full line quantity.
                if (row["PJobManCode"].ToInt32IfNull(0) == 1)
                {
                    goodsBatchInfoList = GetGoodsBatchInfoList(db, shopId, row, param.orderTypeCode, vchtype, erpOrderDetail);
                }
                else
                {
                    goodsBatchInfoList.Add(new GoodsBatchQuery()
                    {
                        JobNumber = erpOrderDetail.batchNumber, //批次编号
                        OutFactoryDate = erpOrderDetail.manufactureDate, //商品出产日期
                        UsefulEndDate = erpOrderDetail.validityDate, //商品过效日期
                        GoodsOrderID = row["goodsorderID"].ToStringIfNull(""),
                        GoodsBatchID = row["GoodsBatchID"].ToStringIfNull(""),
                        ptypeId = row["ptypeId"].ToStringIfNull(""),
                        ktypeId = row["ktypeId"].ToStringIfNull(""),
                        qty = erpOrderDetail.qty.ToDecimalIfNull(0)
                    });
                }
                #endregion
                // One bakdly row is inserted per batch part.
                foreach (GoodsBatchQuery batchInfo in goodsBatchInfoList)
                {
                    comment = erpOrderDetail.remark;
                    if (row["PJobManCode"].ToInt32IfNull(0) == 1)
                    {
                        // When a batch part's quantity differs from the line's, the line is
                        // rewritten in place to that quantity at unit rate 1 and its unit is
                        // re-chosen. As a result the next part is compared with the previous
                        // part's quantity, not the original.
                        if (!batchInfo.qty.Equals(erpOrderDetail.qty.ToDecimalIfNull(0)))
                        {
                            erpOrderDetail.qty = batchInfo.qty.ToString();
                            erpOrderDetail.assQty = batchInfo.qty.ToString();
                            erpOrderDetail.assUnit = erpOrderDetail.unit;
                            erpOrderDetail.unitRate = "1";

                            unitRow = GetUnit(row["ptypeid"].ToString(), productunits, new List<ParamCallBackDetail> { erpOrderDetail });
                        }
                        productIsUpdate = productIsUpdate || batchInfo.productIsUpdate;
                    }

                    // The helper produces the quantities, prices, discount, tax and money for this
                    // part from the callback line, template row, unit row and gift flag.
                    HHOrderTaxHelper taxHelper = HHOrderTaxHelper.GetBackTaxHelper(db, shopId, erpOrderDetail, row, unitRow, Pstutas);
                    productIsUpdate = productIsUpdate || taxHelper.IsUpdate;

                    // rowNo is advanced right after use so the next part gets the next ColRowNo.
                    db.AddInParam("ColRowNo", rowNo);rowNo++;
                    db.AddInParam("goodsorderID", batchInfo.GoodsOrderID);
                    db.AddInParam("Blockno", batchInfo.JobNumber);
                    db.AddInParam("ProDate", batchInfo.OutFactoryDate);
                    db.AddInParam("UsefulEndDate", batchInfo.UsefulEndDate);
                    db.AddInParam("GoodsBatchID", batchInfo.GoodsBatchID);
                    db.AddInParam("vchcode", vchcode);
                    db.AddInParam("atypeid", row["atypeid"]);
                    db.AddInParam("btypeid", row["btypeid"]);
                    // A blank etypeid is stored as an empty string rather than copied as is.
                    db.AddInParam("etypeid", row["etypeid"].ToString().IsNullOrEmpty() ? "" : row["etypeid"].ToString());
                    db.AddInParam("ktypeid", row["ktypeid"]);
                    db.AddInParam("ktypeid2", row["ktypeid2"]);
                    db.AddInParam("PtypeId", row["PtypeId"]);
                    db.AddInParam("UBarCode", row["UBarCode"]);
                    db.AddInParam("Qty", taxHelper.qty);
                    db.AddInParam("discount",taxHelper.disCount);
                    db.AddInParam("DiscountPrice", taxHelper.disPrice);
                    // Cost fields are written as zero on every inserted row.
                    db.AddInParam("CostTotal", 0);
                    db.AddInParam("CostPrice", 0);
                    db.AddInParam("Price", taxHelper.Price);
                    db.AddInParam("total", taxHelper.Money);
                    db.AddInParam("TaxPrice", taxHelper.TaxedPrice);
                    db.AddInParam("TaxTotal", taxHelper.TaxMoney);
                    db.AddInParam("Tax_total", taxHelper.TaxedMoney);
                    db.AddInParam("tax", taxHelper.tax);
                    // The remark is cut to 255 characters before insertion.
                    db.AddInParam("Comment", OrderImportUtil.SubOrderCommentLength(comment, 255));
                    db.AddInParam("date", param.billDate.ToString("yyyy-MM-dd", "", 0));
                    db.AddInParam("usedtype", row["usedtype"]);
                    db.AddInParam("period", row["period"]);
                    db.AddInParam("discounttotal", taxHelper.disMoney);
                    db.AddInParam("dAssQty", taxHelper.MQty);
                    db.AddInParam("dAssPrice", taxHelper.MPrice);
                    db.AddInParam("dAssDiscountPrice", taxHelper.MdisPrice);
                    db.AddInParam("dAssTaxPrice", taxHelper.MTaxedPrice);
                    db.AddInParam("dUnitRate", taxHelper.unitRate);
                    db.AddInParam("vchtype", vchtype);
                    db.AddInParam("nCostMode", row["costmode"]);
                    db.AddInParam("unit", taxHelper.unitId);
                    db.AddInParam("PStutas", Pstutas);
                    db.AddInParam("YearPeriod", row["YearPeriod"]);
                    db.AddInParam("SideQty", row["SideQty"]);
                    db.AddInParam("pgholqty", row["pgholqty"]);
                    db.AddInParam("pgholInqty", row["pgholInqty"]);
                    db.AddInParam("RetailPrice", taxHelper.RetailPrice);
                    // OrderCode and orderVchType link each row to the header order; OrderDlyCode
                    // keeps the template's DlyOrder, or "0" when it is null.
                    db.AddInParam("OrderCode", dlyndxorder.Rows[0]["vchcode"]);
                    db.AddInParam("orderVchType", dlyndxorder.Rows[0]["VchType"]);
                    db.AddInParam("OrderDlyCode", row["DlyOrder"].ToStringIfNull("0"));
                    // fctotal receives the same untaxed money as total.
                    db.AddInParam("fctotal", taxHelper.Money);//财务金额
                    if (vchtype == WMS.BuyVchtype)
                    {
                        db.AddInParam("InPrice", taxHelper.disPrice);
                        db.AddInParam("InTotal", taxHelper.disMoney);
                    }
                    db.AddInParam("DeptID", row["DeptID"]);
                    // A missing or non-positive identity stops the import at once, before the
                    // serial numbers, the money recalculation and the header update.
                    int id = db.ExecSQLReturnObj(bakdlyInSql).ToInt32IfNull(0);
                    if (id <= 0)
                    {
                        return "导入订单明细失败【" + erpOrderDetail.skuName + "】";
                    }

                    #region 序列号

                    //序列号管理,且序列号行数大于0
                    if ((row["SNManCode"].ToInt32IfNull(0) == 1)
                        && erpOrderDetail.serialNo != null
                        && erpOrderDetail.serialNo.Count > 0)
                    {
                        GoodsSerialNoQuery paramSN = SetSnBakdly(db, row["btypeid"].ToString(), vchcode, vchtype, id, param.billDate, erpOrderDetail.serialNo, batchInfo);
                        productIsUpdate = productIsUpdate || batchInfo.productIsUpdate;
                        AddSnBakdly(db, new List<GoodsSerialNoQuery> { paramSN }); //序列号加入序列号表
                    }
                    #endregion
                    // totalMoney sums the taxed money of every inserted row; it becomes the header
                    // total after the recalculation step.
                    totalMoney = totalMoney + taxHelper.TaxedMoney;
                }
            }
            //如果存在相同ptypeid且不同数量的记录，需要按比例分摊金额
            totalMoney = RecalculateMoney(db, shopId, bakDlyOrder, vchcode, vchtype, totalMoney);

            #region 添加调整金额记录

            // First RecalculateMoney corrects split-row rounding and returns the adjusted total.
            // Then AddAtypeBakdly receives the requested total and a flag that is true when the
            // original taxed sum differs from the rebuilt one.
            AddAtypeBakdly(db, dlyndxorder, bakDlyOrder, vchcode, vchtype, total, !tax_money.Equals(totalMoney));
            #endregion
            // Total and fctotal of the header are both set to the rebuilt taxed total.
            db.ExecSQL(string.Format("update Dlyndx set Total={0},fctotal={1} where vchcode={2} and vchtype={3}", totalMoney, totalMoney, vchcode, vchtype));

            #region 有新增的时候返回告诉调用调用者，商品有新增或修改
            //有新增的时候返回告诉调用调用者，商品有新增或修改
            if (isAdd)
            {
                // Thrown after all inserts and the header update, so the caller sees the exception
                // while the written rows remain in db.
                throw new WMSException(-999, "商品有新增或修改");
            }
            #endregion
            return String.Empty;
        }

        /// <summary>
        /// 返回含税总金额
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="bakDlyOrder"></param>
        /// <param name="vchcode"></param>
        /// <param name="vchtype"></param>
        /// <param name="taxedMoney"></param>
        /// <returns></returns>
        public decimal RecalculateMoney(IDataBase db, int shopId, DataTable bakDlyOrder, int vchcode, int vchtype, decimal taxedMoney)
        {
            //如果存在相同ptypeid且不同数量的记录，需要按比例分摊金额
            DataTable sameOrders = db.GetDataTable(string.Format(@"select * from bakdly a inner join 
                                (select PtypeId,MAX(DlyOrder) as MAXDlyOrder,sum(Qty) as sumQty,SUM(Tax_total) as sumTaxtotal from  bakdly 
                                where Vchcode={0} and atypeid='0000100001' and price>0 and PStutas=0 group by PtypeId,OrderDlyCode having COUNT(PtypeId)>1
                                    ) b on a.PtypeId=b.PtypeId and a.DlyOrder=b.MAXDlyOrder
                                    where a.Vchcode={1}", vchcode, vchcode));
            // Without any product split into more than one row, the total is returned unchanged.
            if (sameOrders == null || sameOrders.Rows.Count == 0)
            {
                return taxedMoney;
            }

            // Each result row is the split row with the highest DlyOrder for one product and
            // OrderDlyCode, carrying that group's summed Qty and Tax_total.
            foreach (DataRow row in sameOrders.Select())
            {
                // Looks for an original detail row of the same product whose quantity equals the
                // split sum but whose taxed total does not, i.e. a line split with a rounding
                // loss.
                DataRow newRow = bakDlyOrder
                    .Select(string.Format(@"PtypeId='{0}' and Qty={1} and Tax_total<>{2} and price>0 and PStutas=0", 
                    row["PtypeId"], 
                    row["sumQty"], 
                    row["sumTaxtotal"]))
                    .FirstOrDefault();

                if (newRow != null)
                {
                    // Example: original Tax_total 100.00 split into 33.33 and 66.66 gives sum
                    // 99.99 and a diff of 0.01.
                    decimal diffTaxedMoney = newRow["Tax_total"].ToDecimalIfNull(0) - row["sumTaxtotal"].ToDecimalIfNull(0);
                    // The returned total moves by the same diff so the header matches the
                    // corrected rows.
                    taxedMoney = taxedMoney + diffTaxedMoney;

                    // A fresh helper is filled only with the fields the recalculation reads: taxed
                    // money, quantities, tax rate and discount.
                    HHOrderTaxHelper taxHelper = new HHOrderTaxHelper(db, shopId);

                    taxHelper.TaxedMoney = row["Tax_total"].ToDecimalIfNull(0);
                    taxHelper.qty = row["Qty"].ToDecimalIfNull(0);
                    taxHelper.MQty = row["AssQty"].ToDecimalIfNull(0);
                    taxHelper.tax = row["tax"].ToDecimalIfNull(0);
                    taxHelper.disCount = row["disCount"].ToDecimalIfNull(0);

                    // In the example the last row goes from 66.66 to 66.67, so the split rows
                    // again add up to 100.00.
                    taxHelper.TaxedMoney = taxHelper.TaxedMoney + diffTaxedMoney;

                    RecalculateHHOrderTaxHelper(taxHelper);

                    // All price and money columns are rewritten from the helper; fctotal again
                    // equals the untaxed money.
                    string sql = string.Format(@"update bakdly set DiscountPrice={0},Price={1},total={2},TaxPrice={3},TaxTotal={4},
									Tax_total={5},discounttotal={6},AssPrice={7},AssDiscountPrice={8},AssTaxPrice={9},fctotal={10}",
                        taxHelper.disPrice, taxHelper.Price, taxHelper.Money, taxHelper.TaxedPrice,
                        taxHelper.TaxMoney, taxHelper.TaxedMoney, taxHelper.disMoney, taxHelper.MPrice,
                        taxHelper.MdisPrice, taxHelper.MTaxedPrice, taxHelper.Money);
                    // As with the insert, InPrice and InTotal are only set for BuyVchtype.
                    if (vchtype == WMS.BuyVchtype)
                    {
                        sql = sql + ",InPrice" + "=" + taxHelper.disPrice.ToString();
                        sql = sql + ",InTotal" + "=" + taxHelper.disMoney.ToString();
                    }
                    // The update targets only the last split row, identified by voucher, product
                    // and its DlyOrder.
                    db.AddInParam("PtypeId", row["PtypeId"]);
                    db.ExecSQL(string.Format(@"{0} where Vchcode={1} and PtypeId=@PtypeId and DlyOrder={2}",
                        sql, vchcode, row["MAXDlyOrder"]));
                }
            }
            // Returns the input total plus every diff applied above.
            return taxedMoney;
        }
        /// <summary>
        /// 用于分摊相同商品不同数量的情况下使用
        /// </summary>
        /// <param name="taxHelper"></param>
        public void RecalculateHHOrderTaxHelper(HHOrderTaxHelper taxHelper)
        {
            // Decimal places for prices and totals come from the helper's format table and are
            // applied to every derived value below.
            int DitPrice = taxHelper.DitDefFomat["DitPrice"];
            int DitTotal = taxHelper.DitDefFomat["DitTotal"];

            // Example: TaxedMoney 66.67, qty 2, MQty 2, tax 13, disCount 1 gives TaxedPrice 33.335
            // kept to DitPrice places. When TaxedMoney is not positive this block is skipped and
            // the taxed-side values stay as the caller left them.
            if (taxHelper.TaxedMoney > 0)
            {
                taxHelper.TaxedMoney = taxHelper.TaxedMoney.ToKeepDecimalPlaces(DitTotal);
                taxHelper.TaxedPrice = (taxHelper.TaxedMoney / taxHelper.qty).ToKeepDecimalPlaces(DitPrice);
                taxHelper.MTaxedPrice = (taxHelper.TaxedMoney / taxHelper.MQty).ToKeepDecimalPlaces(DitPrice);
                // Rates of 1 or more are read as percentages, so 13 becomes 0.13 while 0.13 is
                // left as is.
                taxHelper.tax = taxHelper.tax >= 1 ? taxHelper.tax / 100 : taxHelper.tax;

                // In the example 66.67 / 1.13 gives 59 untaxed and 7.67 tax; both are taken before
                // disMoney is rounded.
                taxHelper.disMoney = taxHelper.TaxedMoney / (1 + taxHelper.tax);
                taxHelper.TaxMoney = taxHelper.TaxedMoney - taxHelper.disMoney;
            }
            // In the example the discounted prices become 29.5 each, and Money is 59 / 1 = 59,
            // undoing the discount ratio.
            if (taxHelper.disMoney > 0)
            {
                taxHelper.MdisPrice = (taxHelper.disMoney / taxHelper.MQty).ToKeepDecimalPlaces(DitPrice);
                taxHelper.disPrice = (taxHelper.disMoney / taxHelper.qty).ToKeepDecimalPlaces(DitPrice);
                taxHelper.Money = taxHelper.disMoney / taxHelper.disCount;
            }

            // Undiscounted prices come from Money: 59 / 2 = 29.5 in the example, kept to DitPrice
            // places.
            taxHelper.Price = (taxHelper.Money / taxHelper.qty).ToKeepDecimalPlaces(DitPrice); ;
            taxHelper.MPrice = (taxHelper.Money / taxHelper.MQty).ToKeepDecimalPlaces(DitPrice);
            // The money values are rounded last so the divisions above use unrounded amounts.
            taxHelper.disMoney = taxHelper.disMoney.ToKeepDecimalPlaces(DitTotal);
            taxHelper.Money = taxHelper.Money.ToKeepDecimalPlaces(DitTotal);
        }
    }
}
