/*
 * Handles the warehouse callback for a bundle (combination product) customer-return bill.
 * CombinationProductSaleReturnCallBack checks that the ERP bill exists and is still a draft. It
 * then asks UpdateCombinationProductSaleReturnBillDetail to rebuild the bill from the callback
 * lines: the bundle header rows, the component rows, quantity and money totals, and an
 * isCheckBatch flag. The caller replaces the stored rows and updates BillIndex inside one
 * transaction. After the commit, it posts the draft only when posting is requested and
 * isCheckBatch stayed true. EscapeRowFilterValue doubles single quotes for every DataTable.Select
 * filter built from callback text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    /// <summary>
    /// 仓库模块
    /// </summary>
    public partial class WMS : A8.V992.WMS
    {
        /// <summary>
        /// 组合品客退入库回调
        /// </summary>
        public override string CombinationProductSaleReturnCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            string erpBillNo = param.ERPBillNo;
            // GetDraftBillIndexId finds the BillIndex row by bill code and this bill type. A null
            // result means no bill of this type carries that code.
            DataRow billIndexBillRow = GetDraftBillIndexId(db, erpBillNo, CombinationProductSaleReturnType); //草稿单BillIndex中的id

            if (billIndexBillRow == null)
            {
                throw new WMSException(-1, "ERP单据编号不正确!");
            }
            // BillNumberId is the key shared by BillIndex and both detail tables, so every delete
            // and recount below goes through it.
            int billIndexBillNuber = billIndexBillRow["BillNumberId"].ToInt32IfNull();
            // Only a draft may be rewritten. An already posted bill is reported with the
            // StopCallBack code instead of -1.
            if (!billIndexBillRow["draft"].ToBoolean())
            {
                throw new WMSException(StopCallBack, "ERP单据已过账!");
            }

            //判断是否全部过账
            bool isCheckBatch = true;

            // Covers assembly and the transactional write. Any failure is rolled back and rethrown
            // with a "单据回调失败。" prefix. A WMSException keeps its own ErrorCode; any other exception
            // becomes -2.
            try
            {
                // Read before the deletes below and handed to AddMultAtype after the new rows are
                // inserted.
                DataTable sourceBillDetail = GetMulAccount(db, param.ERPBillNo, CombinationProductSaleReturnType);

                decimal qtyTotal;
                decimal moneyTotal;
                // Runs before BeginTransaction, so a bad callback fails while only reads have been
                // made. Table 0 holds the bundle rows and table 1 the component rows.
                DataSet dsByTables = UpdateCombinationProductSaleReturnBillDetail(db, shopID, param, CombinationProductSaleReturnType, out isCheckBatch, out qtyTotal, out moneyTotal);
                // Both tables must have rows, because the stored bill is about to be deleted and
                // replaced by them.
                if (dsByTables == null || dsByTables.Tables.Count == 0 || dsByTables.Tables[0].Rows.Count == 0 || dsByTables.Tables[1].Rows.Count == 0)
                {
                    throw new WMSException(-2, "组装明细错误");
                }

                // The transaction spans the deletes, both inserts, the recount and the header
                // update, so the bill is never left with its rows removed.
                db.BeginTransaction();

                //删除明细
                db.ClearParam();
                // DelDraftQTY runs while the old rows still exist. DraftCombinQTY runs only after
                // the new rows are inserted, so the two calls bracket the replacement.
                DelDraftQTY(db, billIndexBillNuber.ToInt32IfNull(), CombinationProductSaleReturnType.ToInt32IfNull());
                // BillNumberId is an int read from the database, so it is concatenated directly.
                // Both the bundle rows and the component rows are removed.
                db.ExecSQL(@"delete PT_Combin_SaleBackBill where BillNumberID=" + billIndexBillNuber + @";delete PT_Combin_SaleBackBillDetail where BillNumberID=" + billIndexBillNuber + ";");

                //主表明细插入
                db.AddInParam("details", SqlDbType.Structured, "TBType_CombinationSaleBack", dsByTables.Tables[0]);
                // The whole bundle table goes to the procedure as one table-valued parameter of
                // type TBType_CombinationSaleBack.
                db.ExecProc("Gp_InsertCombinationSaleBackBillDT");

                //组合品明细插入
                db.ClearParam();
                // ClearParam is needed first because the same parameter name "details" is reused
                // for the component table.
                db.AddInParam("details", SqlDbType.Structured, "TBType_CombinationSaleBack", dsByTables.Tables[1]);
                db.ExecProc("Gp_InsertCombinationSaleBackBillDetailDT");

                DraftCombinQTY(db, billIndexBillNuber.ToInt32IfNull(), CombinationProductSaleReturnType.ToInt32IfNull());
                //更新单据
                bool isExistsBillDate = IsBillDate(param.RaldalinConfig.ExtInfo);
                // The two money columns get the same value rounded to two places. BillDate is
                // overwritten only when IsBillDate returns false. The bill code has its quotes
                // doubled because it is spliced into SQL text.
                db.ExecSQL(string.Format(@"update BillIndex set  LastUpdateTime='{0}',totalqty = {1},totalmoney = {2},NTotalMoney= {3}{4} where billtype = {5} and Billcode = '{6}';",
                  DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), qtyTotal, moneyTotal.ToKeepDecimalPlaces(2), moneyTotal.ToKeepDecimalPlaces(2), (isExistsBillDate ? "" : ",BillDate='" + param.billDate.ToDateStr(DateTime.Now) + "'"), CombinationProductSaleReturnType, (param.ERPBillNo ?? "").Replace("'", "''")));
                // The callback remark is written with strBackRemark in front, alongside the bill's
                // current Comment and explain values.
                UpdateBillSummaryOrComment(db, billIndexBillNuber.ToInt32IfNull(), param.RaldalinConfig.SummaryOrComment, strBackRemark + param.remark, billIndexBillRow["Comment"].ToString(), billIndexBillRow["explain"].ToString(), "BillIndex");
                AddMultAtype(db, sourceBillDetail);

                // The WMS and ERP numbers are set on the order before the commit. A commit failure
                // still leaves them set on the object.
                raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;

                db.CommitTransaction();
            }
            catch (WMSException ex)
            {
                // This catch also runs for failures from assembly, which happen before
                // BeginTransaction.
                db.RollbackTransaction();
                throw new WMSException(ex.ErrorCode, "单据回调失败。" + ex.Message);
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                throw new WMSException(-2, "单据回调失败。" + ex.Message);
            }

            // Runs after the commit, so nothing here can undo the saved bill. Any WMSException is
            // rethrown with StopCallBack and a "单据保存成功，" prefix.
            try
            {
                // IsBackToPass decides from the isDraft flag and the shop's settings whether the
                // saved draft should be posted.
                bool isStopDraft = IsBackToPass(db, param.isDraft, shopID, CombinationProductSaleReturnType.ToInt(), 1);
                //回调失败，不过账
                if (isStopDraft && !isCheckBatch)
                {
                    // Posting was requested, but assembly found a new item, a changed batch or
                    // serial product, or a bundle count mismatch.
                    throw new WMSException(StopCallBack, "未过账。商品有新增,修改或库存不足", param.ERPBillNo);
                }

                if (isStopDraft && isCheckBatch)
                {
                    // Posts the draft only when every line matched cleanly.
                    BackToPass(db, billIndexBillNuber, CombinationProductSaleReturnType, shopID);
                }
            }
            catch (WMSException ex)
            {
                throw new WMSException(StopCallBack, "单据保存成功，" + ex.Message, param.ERPBillNo);
            }

            // The ERP bill number is returned on both the posted and the unposted path.
            return param.ERPBillNo;
        }

        /// <summary>
        /// 组装单据明细(新版)  组合品明细(不含条码)
        /// </summary>
        public DataSet UpdateCombinationProductSaleReturnBillDetail(IDataBase db, int shopID, ParamCallBack param, string billType, out bool isCheckBatch, out decimal qtyTotal, out decimal moneyTotal)
        {
            // The out values start at zero and true. They change only as lines are processed, so
            // an early throw leaves them at these defaults.
            qtyTotal = default(decimal);
            moneyTotal = default(decimal);
            DataSet detailds = new DataSet();
            isCheckBatch = true;

            #region 组装详细单据

            List<ParamCallBackDetail> detail = param.detail;
            // An empty callback is rejected before any database read.
            if (detail == null || detail.Count == 0)
            {
                throw new WMSException(-1, "获取明细错误");
            }

            try
            {
                #region  获取数据集
                // Quotes are doubled because the bill code is spliced into both SELECT statements.
                string erpBillNoSql = (param.ERPBillNo ?? "").Replace("'", "''");
                // Two result sets are returned. The first holds the bundle rows with the
                // iscombinationproduct flag. The second holds the component rows. Both are
                // filtered through BillIndex by bill type and code and joined to product and unit
                // names.
                DataSet nds = db.GetDataSet(@"select a.*,p.UserCode as PUserCode,p.FullName as PFullName,p.IfUseGoodsNum,p.iscombinationproduct,p.IfSerial,b.etypeid,b.btypeid,b.Stypeid,pu.FullName as SaleUnitName from PT_Combin_SaleBackBill a inner join BillIndex b on a.BillNumberId = b.BillNumberId inner join PType p on a.PtypeId = p.typeId left join PType_Units pu ON a.MUnitID = pu.UnitsId  where b.BillType = " + billType + " and b.BillCode = '" + erpBillNoSql + @"';select a.*,p.UserCode as PUserCode,p.FullName as PFullName,p.IfUseGoodsNum,p.IfSerial,b.etypeid,b.btypeid,b.Stypeid,pu.FullName as SaleUnitName from PT_Combin_SaleBackBillDetail a inner join BillIndex b on a.BillNumberId = b.BillNumberId inner join ptype p on a.PtypeId = p.typeId left join PType_Units pu ON a.MUnitID = pu.UnitsId  where b.BillType = " + billType + " and b.BillCode = '" + erpBillNoSql + "'");
                // Exactly two tables are required, and each must have rows.
                if (nds == null || nds.Tables.Count != 2 || nds.Tables[0].Rows.Count == 0 || nds.Tables[1].Rows.Count == 0)
                {
                    throw new WMSException(-1, "获取明细错误");
                }
                //单据主表
                DataTable sdm = nds.Tables[0];
                //单据细表
                DataTable sd = nds.Tables[1];


                // Declaring an empty variable of the table type returns an empty table with
                // exactly the procedure's column layout. The component table nd and its clone dt,
                // the bundle table, share that layout.
                string sql = @"declare @p1 dbo.TBType_CombinationSaleBack; select * from @p1";
                //组合品明细表
                DataTable nd = db.GetDataTable(sql);

                //主表明细
                DataTable dt = nd.Clone();

                // Only bundle rows flagged iscombinationproduct = "1" are collected. These IDs
                // drive the template lookup by GetCombinationProduct.
                List<string> combinationPtypeIdList = new List<string>();

                List<string> allPtypeIdList = new List<string>();
                // Gathers the product IDs of every component row so their units can be fetched
                // page by page.
                foreach (DataRow r in sd.Rows)
                {
                    if (!allPtypeIdList.Contains(r["ptypeid"]))
                    {
                        allPtypeIdList.Add(r["ptypeid"].ToString());
                    }
                }
                foreach (DataRow r in sdm.Rows)
                {
                    if (!combinationPtypeIdList.Contains(r["ptypeid"])
                        && r["iscombinationproduct"].ToString() == "1")
                    {
                        combinationPtypeIdList.Add(r["ptypeid"].ToString());
                    }
                }
                #region 获取单据明细商品的所有已启用的计量单位

                DataTable pUnitDt = new DataTable();

                // Unit lookups are paged 30 IDs at a time. With 65 IDs, pages 1 to 3 take 30, 30
                // and 5 IDs, and page 4 is empty and ends the loop.
                const int recordCount = 30;//每页30条

                var skipCount = 1;

                DataTable productUnitdt = new DataTable();

                while (true)
                {
                    // skipCount is 1-based, so page n skips (n-1)*30 IDs.
                    List<string> allPtypeIdTempList = allPtypeIdList.Skip((skipCount - 1) * recordCount).Take(recordCount).ToList();

                    if (allPtypeIdTempList == null || !allPtypeIdTempList.Any())
                    {
                        break;
                    }
                    productUnitdt = SyncFactory.GetProduct(shopID.ToString()).GetProductUnitByPtypeId(db, allPtypeIdTempList.ToJoinSqlString());

                    if (productUnitdt != null && productUnitdt.Rows.Count > 0)
                    {
                        // Merge accumulates every page into pUnitDt. Empty pages are ignored.
                        pUnitDt.Merge(productUnitdt);
                    }
                    skipCount++;
                }

                // Without any unit rows, GetUnit cannot resolve units, so assembly stops here.
                if (pUnitDt == null || pUnitDt.Rows.Count == 0)
                {
                    throw new WMSException(-1, "未找到商品的单位信息");
                }

                #endregion

                // The ERP configuration is resolved with the first component row's KtypeId. Its
                // result, stored on param, later supplies KTypeId and CargoId for every component
                // row.
                ParamConfig xmConfig = new ParamConfig();
                xmConfig.shopId = shopID;
                xmConfig.storageNo = param.storageNo;
                xmConfig.erpBillKtypeId = sd.Rows[0]["KtypeId"].ToString();
                param.raldalinConfigErp = new WMS().GetErpConfig(db, xmConfig, param.RaldalinConfig);


                #endregion

                //检查明细商品   并 添加配置比例  调用方法
                #region 明细商品

                //所有要判断的商品条码
                var skuNo = "";
                // Each stored bundle row is copied into dt column by column wherever names match.
                // Columns missing from the query keep their defaults.
                foreach (DataRow r in sdm.Select())
                {
                    DataRow newR = dt.NewRow();
                    foreach (DataColumn c in dt.Columns)
                    {

                        if (sdm.Columns.Contains(c.ColumnName))
                        {
                            newR[c.ColumnName] = r[c.ColumnName];
                        }
                    }
                    // These two columns have different names in the query, so they are copied
                    // explicitly.
                    newR["JobNo"] = r["jobnumber"];
                    newR["intisUnit2"] = r["isUnit2"];
                    dt.Rows.Add(newR);
                }

                //判断效期配置项
                bool ifsetDate = IsSetDate(param.RaldalinConfig.ExtInfo);

                //代表商品
                foreach (ParamCallBackDetail pcd in detail)
                {
                    // The callback line's remark is kept in skuNo and later written, truncated to
                    // 255, into each component row's Comment.
                    skuNo = pcd.remark;   //备用参数 用来存储异常批次过账的商品 有ERP商品编码（skuNo为自营商品编码）

                    #region 获取对应的主单据商品

                    // Matching narrows three ways: by detail Id and product code, then by product
                    // code and unit name, then by product code alone. The first hit is used. A
                    // line with a stale Id but the right code still matches in the later steps.
                    DataRow[] drs = sd.Select(string.Format("Id={0} and PUserCode='{1}'", pcd.erpdetailId.ToInt32IfNull(), EscapeRowFilterValue(pcd.skuNo)));
                    if (drs == null || drs.Count() <= 0)
                    {
                        drs = sd.Select("PUserCode='" + EscapeRowFilterValue(pcd.skuNo) + "' and SaleUnitName='" + EscapeRowFilterValue(pcd.assUnit) + "'");
                    }
                    if (drs == null || drs.Count() <= 0)
                    {
                        drs = sd.Select("PUserCode='" + EscapeRowFilterValue(pcd.skuNo) + "'");
                    }

                    #endregion

                    //无商品 要添加商品
                    if (drs == null || drs.Count() <= 0)
                    {
                        // The new row takes its header IDs from the first stored component row.
                        // Building the line is left to AddNewComSaleReturnDetail.
                        DataRow nr = nd.NewRow();
                        nr["STypeID"] = sd.Rows[0]["STypeID"];
                        nr["BillNumberId"] = sd.Rows[0]["BillNumberId"].ToString();
                        nr["ETypeID"] = sd.Rows[0]["ETypeID"].ToString();
                        nr["BTypeID"] = sd.Rows[0]["BTypeID"].ToString();
                        //添加明细
                        decimal newDetailQty = pcd.qty.ToDecimalIfNull();
                        AddNewComSaleReturnDetail(db, shopID, pcd, nr, dt);

                        // The quantity is added to the total directly. Setting isCheckBatch to
                        // false blocks posting later.
                        qtyTotal += newDetailQty;
                        isCheckBatch = false;
                    }
                    else
                    {
                        DataRow dr = drs[0];
                        // Resolves the unit row for this product from the merged unit table, using
                        // the callback line's unit data.
                        DataRow targetUnitRow = GetUnit(dr["ptypeid"].ToString(), pUnitDt, new List<ParamCallBackDetail> { pcd });
                        #region 批次信息

                        List<GoodsBatchQuery> goodslist = new List<GoodsBatchQuery>();
                        //获取批次
                        if (dr["IfUseGoodsNum"].ToBoolean())
                        {
                            // For batch-managed products, GetGoodsBatchInfoList may return several
                            // batches. Each batch becomes its own component row.
                            goodslist = GetGoodsBatchInfoList(db, shopID, dr, "", billType.ToInt32IfNull(), pcd);
                        }
                        else//普通商品  出入效期判断
                        {
                            // A non-batch product gets a single entry. Dates come from the
                            // callback only when IsSetDate is on. Otherwise the production date is
                            // blank and the valid date is the stored one.
                            goodslist.Add(new GoodsBatchQuery()
                            {
                                JobNumber = "",
                                OutFactoryDate = ifsetDate ? pcd.manufactureDate : "",
                                UsefulEndDate = ifsetDate ? pcd.validityDate : dr["ValidDate"].ToString(),

                                ptypeId = dr["PtypeId"].ToString(),

                                ktypeId = dr["ktypeId"].ToString(),

                                qty = pcd.qty.ToDecimalIfNull(),

                                price = drs[0]["GoodsCostPrice"].ToDecimalIfNull()
                            });
                        }

                        #endregion

                        //商品价格 以及选择批次
                        foreach (GoodsBatchQuery item in goodslist)
                        {

                            #region 商品数量不同 设置批次商品数据

                            if (dr["IfUseGoodsNum"].ToBoolean())
                            {
                                // When a batch quantity differs, the callback line is rewritten in
                                // base-unit terms (rate 1) and the unit row is re-resolved, so
                                // pricing uses that batch quantity. The line is changed in place,
                                // so each later batch compares against the last one. With a line
                                // of 10 and batches of 6 and 4, pcd.qty becomes 6 and then 4.
                                if (!item.qty.Equals(pcd.qty.ToDecimalIfNull()))
                                {
                                    pcd.qty = item.qty.ToString();
                                    pcd.assQty = item.qty.ToString();
                                    pcd.assUnit = pcd.unit;
                                    pcd.unitRate = "1";
                                    targetUnitRow = GetUnit(drs[0]["ptypeid"].ToString(), pUnitDt, new List<ParamCallBackDetail> { pcd });
                                }
                                // A batch flagged productIsUpdate clears isCheckBatch, and it
                                // stays false for the rest of the bill.
                                isCheckBatch = isCheckBatch && !item.productIsUpdate;
                            }

                            #endregion

                            #region 价格 并添加明细

                            //价格处理帮助类
                            IxsaVanOrderTaxHelper helper = new IxsaVanOrderTaxHelper(db, shopID);
                            // GetBackTaxHelper derives quantity, price, discount, tax and the
                            // amounts in each unit from the line, the matched row and the unit
                            // row.
                            helper = helper.GetBackTaxHelper(pcd, dr, targetUnitRow);

                            // Identifiers and price settings come from the matched stored row,
                            // amounts come from the helper, and batch dates and cost come from the
                            // batch entry.
                            DataRow ndr = nd.NewRow();
                            ndr["pindexid"] = dr["pindexid"];
                            ndr["combinationptypeid"] = dr["combinationptypeid"];
                            ndr["BillNumberId"] = dr["BillNumberId"];
                            ndr["PtypeId"] = dr["PtypeId"];
                            ndr["Qty"] = helper.qty;
                            ndr["SalePrice"] = helper.Price;
                            ndr["Discount"] = helper.disCount;
                            ndr["DiscountPrice"] = helper.disPrice;
                            ndr["JobNo"] = dr["jobnumber"];
                            ndr["Total"] = helper.disMoney;
                            ndr["TaxPrice"] = helper.TaxedPrice;
                            ndr["TaxTotal"] = helper.TaxedMoney;
                            ndr["Comment"] = OrderImportUtil.SubOrderCommentLength(skuNo, 255);
                            ndr["GoodsNumber"] = item.JobNumber;
                            ndr["ProduceDate"] = item.OutFactoryDate;
                            ndr["ValidDate"] = item.UsefulEndDate;
                            ndr["GoodsCostPrice"] = item.price;
                            ndr["GoodsBTypeID"] = dr["GoodsBTypeID"];
                            ndr["HandZeroCost"] = dr["HandZeroCost"];
                            ndr["Tax"] = helper.tax; ;
                            ndr["SaleTotal"] = helper.SaleTotal;
                            // Warehouse and cargo come from the resolved ERP configuration, not
                            // from the stored row.
                            ndr["KTypeID"] = param.raldalinConfigErp.KTypeId;
                            ndr["STypeID"] = dr["Stypeid"];
                            ndr["TaxMoney"] = helper.TaxMoney;
                            ndr["NSalePrice"] = helper.NSalePrice;
                            ndr["NSaleTotal"] = helper.NSaleTotal;
                            ndr["NDiscountPrice"] = helper.NDiscountPrice;
                            ndr["NTotal"] = helper.NTotal;
                            ndr["NTaxPrice"] = helper.NTaxPrice;
                            ndr["NTaxTotal"] = helper.NTaxTotal;
                            ndr["NTaxMoney"] = helper.NTaxMoney;
                            ndr["CargoId"] = param.raldalinConfigErp.KtypeInfo.CargoId;
                            ndr["UnitId"] = dr["UnitID"];
                            ndr["NUnitId"] = dr["NUnitID"];
                            ndr["NQty"] = helper.nQty;
                            ndr["UnitRate"] = helper.unitRate;
                            ndr["NUnitMsg"] = dr["NUnitMsg"];
                            ndr["MUnitId"] = helper.MUnitID;
                            ndr["MQty"] = helper.MQty;
                            ndr["MUnitRate"] = helper.MUnitRate;
                            ndr["MUnitMsg"] = dr["MUnitMsg"];
                            ndr["MSalePrice"] = helper.MPrice;
                            ndr["MDiscountPrice"] = helper.MdisPrice;
                            ndr["MTaxPrice"] = helper.MTaxedPrice;
                            ndr["CurMSalePrice"] = helper.CurMSalePrice;
                            ndr["CurMDiscountPrice"] = helper.CurMDiscountPrice;
                            ndr["CurMTaxPrice"] = helper.CurMTaxPrice;
                            ndr["ItemId"] = dr["ItemId"];
                            ndr["IsCombined"] = dr["IsCombined"];
                            ndr["PriceSource"] = dr["PriceSource"];

                            ndr["IsGift"] = IWMS.GoodsIsGift(pcd.goodsStatus);

                            ndr["ReferPrice"] = dr["ReferPrice"];
                            ndr["PriceStyle"] = dr["PriceStyle"];
                            ndr["PromoType"] = dr["PromoType"];
                            // ID and ShowOrder start at zero. ShowOrder is renumbered by
                            // SetTabelShowOrder after all lines are processed.
                            ndr["ID"] = 0;
                            ndr["ShowOrder"] = 0;
                            ndr["combinationptypeid"] = dr["combinationptypeid"];
                            ndr["intisUnit2"] = dr["isUnit2"];

                            if (dr["IfSerial"].ToBoolean())
                            {
                                // Serial numbers are resolved for serial-tracked products. A
                                // changed product here also blocks posting.
                                ndr["Serial"] = GetSerial(db, 1, pcd.serialNo, item, sd.Rows[0]["STypeID"].ToString());
                                isCheckBatch = isCheckBatch && !item.productIsUpdate;
                            }
                            else
                            {
                                ndr["Serial"] = "";
                            }

                            nd.Rows.Add(ndr);

                            #endregion
                        }
                    }
                }
                //整理排序
                SetTabelShowOrder(nd, "ShowOrder");

                #endregion

                #region 检查组合品明细

                //获取商品组合品详情
                DataTable ndGoods = GetCombinationProduct(db, combinationPtypeIdList);

                // Each bundle is reconciled against its returned components and its template.
                // Bundles with no component rows, or an empty template table, are skipped and add
                // nothing to the totals.
                foreach (DataRow r in dt.Select())
                {
                    DataRow[] ndr = nd.Select(string.Format("combinationptypeid='{0}'", r["Ptypeid"]));
                    if (ndr != null && ndr.Count() != 0
                        && ndGoods != null && ndGoods.Rows.Count != 0)
                    {
                        // A bundle with components must have a template row with a
                        // CombinationProductID, or the callback fails with -2.
                        DataRow combinGoods = ndGoods.Select(string.Format("CombinationProductPtypeId='{0}'", r["Ptypeid"])).FirstOrDefault();
                        if (combinGoods == null || combinGoods["CombinationProductID"].ToString().IsNullOrEmpty())
                        {
                            throw new WMSException(-2, string.Format("未找到商品[{0}]对应的组合品模版", r["PFullName"]));
                        }
                        // qty starts at the bundle count and can only shrink, to the smallest
                        // whole number of bundles the returned components cover.
                        decimal qty = r["Qty"].ToDecimalIfNull();
                        foreach (DataRow ndrItem in ndr)
                        {
                            combinGoods = ndGoods.Select(string.Format("CombinationProductPtypeId='{0}' and Ptypeid='{1}'", r["Ptypeid"], ndrItem["Ptypeid"])).FirstOrDefault();
                            if (combinGoods == null || combinGoods["CombinationProductID"].ToString().IsNullOrEmpty())
                            {
                                throw new WMSException(-2, string.Format("商品[{0}]的组合品模版信息错误", r["PFullName"]));
                            }
                            //数量不匹配
                            if (ndrItem["Qty"].ToDecimalIfNull() != combinGoods["Qty"].ToDecimalIfNull() * r["Qty"].ToDecimalIfNull())
                            {
                                // With a bundle count of 5, 2 of a component per bundle, and 7
                                // returned: 7 is not 10, 7/2 = 3.5 truncates to 3, and qty becomes
                                // 3. If 12 came back, the result would be 6, qty would stay 5, and
                                // posting would still be blocked.
                                var newQty = (int)((ndrItem["Qty"].ToDecimalIfNull() / combinGoods["Qty"].ToDecimalIfNull()));
                                //找出最小数量
                                qty = newQty < qty ? newQty : qty;
                                isCheckBatch = false;
                            }
                        }
                        // Only bundle rows whose count changed get repriced.
                        if (r["Qty"].ToInt32IfNull() != qty)
                        {
                            // A fresh helper reprices the bundle in its stored unit. For example,
                            // 3 bundles at an MTaxPrice of 20 give a TaxedMoney of 60. The
                            // auxiliary unit is cleared to zero.
                            IxsaVanOrderTaxHelper backHelper = new IxsaVanOrderTaxHelper(db, shopID);
                            backHelper.TaxedMoney = qty * r["MTaxPrice"].ToDecimalIfNull();
                            backHelper.MQty = qty;
                            backHelper.qty = qty;
                            backHelper.baseUnitId = r["UnitID"].ToString();   //回调基本单位一样
                            backHelper.MUnitID = r["MUnitID"].ToString();
                            backHelper.MUnitRate = 1;
                            backHelper.nUnitRate = 0;

                            backHelper.nUnitID = 0;
                            backHelper.nQty = 0;
                            // With a TaxedMoney of zero or less, the recalculation is skipped. The
                            // remaining fields are then written as the new helper holds them.
                            if (backHelper.TaxedMoney > 0)
                            {
                                // The bundle row's own tax rate and discount are reused for the
                                // recalculation.
                                RecalculateIxsaVanOrderTaxHelper(backHelper, r["tax"].ToDecimalIfNull(), r["disCount"].ToDecimalIfNull());//重计算
                            }
                            r["Qty"] = backHelper.qty;
                            r["SalePrice"] = backHelper.Price;
                            r["Discount"] = backHelper.disCount;
                            r["DiscountPrice"] = backHelper.disPrice;
                            r["Total"] = backHelper.disMoney;
                            r["TaxPrice"] = backHelper.TaxedPrice;
                            r["TaxTotal"] = backHelper.TaxedMoney;
                            r["Tax"] = backHelper.tax;
                            r["SaleTotal"] = backHelper.SaleTotal;
                            r["TaxMoney"] = backHelper.TaxMoney;
                            r["NSalePrice"] = backHelper.NSalePrice;
                            r["NSaleTotal"] = backHelper.NSaleTotal;
                            r["NDiscountPrice"] = backHelper.NDiscountPrice;
                            r["NTotal"] = backHelper.NTotal;
                            r["NTaxPrice"] = backHelper.NTaxPrice;
                            r["NTaxTotal"] = backHelper.NTaxTotal;
                            r["NTaxMoney"] = backHelper.NTaxMoney;
                            r["NQty"] = backHelper.nQty;
                            r["UnitRate"] = backHelper.unitRate;
                            r["MUnitId"] = backHelper.MUnitID;
                            r["MQty"] = backHelper.MQty;
                            r["MUnitRate"] = backHelper.MUnitRate;
                            r["MSalePrice"] = backHelper.MPrice;
                            r["MDiscountPrice"] = backHelper.MdisPrice;
                            r["MTaxPrice"] = backHelper.MTaxedPrice;
                            r["CurMSalePrice"] = backHelper.CurMSalePrice;
                            r["CurMDiscountPrice"] = backHelper.CurMDiscountPrice;
                            r["CurMTaxPrice"] = backHelper.CurMTaxPrice;
                        }
                        // Totals are taken from the bundle rows after any reduction. Money is the
                        // tax-inclusive total.
                        qtyTotal += r["Qty"].ToDecimalIfNull();
                        moneyTotal += r["TaxTotal"].ToDecimalIfNull();
                    }
                }

                #endregion
                //主表排序
                SetTabelShowOrder(dt, "ShowOrder");

                // Order matters: the caller reads table 0 for bundle rows and table 1 for
                // component rows. The component table is added as a copy.
                detailds.Tables.Add(dt);
                DataTable dtMx = new DataTable();
                dtMx = ObjectExtensions.Copy<DataTable>(nd);
                detailds.Tables.Add(dtMx);
            }
            catch (Exception ex)
            {
                // Every failure inside the try is rethrown with code -1. The -2 codes from the
                // template checks therefore reach the caller as -1.
                throw new WMSException(-1, ex.Message);
            }
            #endregion
            return detailds;

        }

        /// <summary>
        /// 转义DataTable筛选表达式中的字符串值
        /// </summary>
        private static string EscapeRowFilterValue(string value)
        {
            // Null becomes empty, and each quote is doubled as the DataTable expression syntax
            // needs, so O'Brien becomes O''Brien.
            return (value ?? "").Replace("'", "''");
        }
    }
}
