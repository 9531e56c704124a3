/*
 * Writes warehouse callback lines back onto an ERP sale bill by appending rows to a detail
 * DataTable. UpdateSaleBillDetail loads unit data for every product on the existing bill in pages.
 * It then matches each callback line to an existing bill line and, through a batch lookup and a
 * tax helper, appends one priced row per batch. Lines with no match go to AddNewSaleDetail, which
 * gets product, warehouse and unit ids from GetBillNewDetailParam and appends zero-priced rows to
 * the same table. Callback detail objects are changed along the way when a batch quantity differs,
 * and a temporary BTypeID column exists on the target table only while the lines are processed.
 * UpdateSaleBillDetail returns a message string for problems found up front and rethrows any
 * exception as WMSException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure;
using System.Data.SqlClient;
using System.Data;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.Base;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Business.Sync.ERP.Interface;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.Base
{
    /// <summary>
    /// wms相关的接口
    /// </summary>
    public partial class WMS : IWMS
    {
        #region 回调ERP公共方法
        /// <summary>
        /// Returns an empty string on success, or a short message when there is nothing to write
        /// back or no unit data is found. addDable receives the new rows and must already have the
        /// detail columns assigned below, while dtDetail holds the bill's current lines. qtyTotal
        /// sums the written quantities and moneyTotal sums taxed money of matched lines only.
        /// isCheckBatch turns false once any line is newly added or any batch reports
        /// productIsUpdate.
        /// </summary>
        public string UpdateSaleBillDetail(IDataBase db, int shopID, ParamCallBack param, string billType, DataTable dtDetail, DataTable addDable, out bool isCheckBatch, out decimal qtyTotal, out decimal moneyTotal)
        {

            // The out parameters are set first so they hold defined values even on the early
            // returns.
            isCheckBatch = true;
            qtyTotal = 0;
            moneyTotal = 0;
            List<ParamCallBackDetail> details = param.detail;
            if (details == null || details.Count == 0)
            {
                return "回写单据明细为空";
            }
            try
            {

                #region 查询ERP单位明细
                //生成明细记录集
                List<string> ptypeIDList = new List<string>();
                // Collects the product ids of the current bill lines so their units can be fetched
                // together instead of once per callback line.
                foreach (DataRow dr in dtDetail.Rows)
                {
                    if (!ptypeIDList.Contains(dr["ptypeid"]))
                    {
                        ptypeIDList.Add(dr["ptypeid"].ToString());
                    }
                }
                DataTable dtUnit = new DataTable();
                int pageIndex = 1, pageSize = 30;
                DataTable dtUnitResult = new DataTable();
                // Fetches units 30 ids per query. With 65 ids the pages cover 0-29, 30-59 and
                // 60-64; the fourth page is empty, which ends the loop. Each non-empty result is
                // merged into dtUnit.
                while (true)
                {
                    List<string> ptypeids = ptypeIDList.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
                    if (ptypeids == null || !ptypeids.Any())
                    {
                        break;
                    }
                    dtUnitResult = SyncFactory.GetProduct(shopID.ToString()).GetProductUnitByPtypeId(db, ptypeids.ToJoinSqlString());
                    if (dtUnitResult != null && dtUnitResult.Rows.Count > 0)
                    {
                        dtUnit.Merge(dtUnitResult);
                    }
                    ++pageIndex;
                }
                // An empty dtDetail also ends here, because it yields no ids and therefore no unit
                // rows; the later reads of dtDetail.Rows[0] rely on this.
                if (dtUnit == null || dtUnit.Rows.Count == 0)
                {
                    return "未找到商品的单位信息";
                }
                //处理日期
                bool isGetDate = IsSetDate(param.RaldalinConfig.ExtInfo);

                ParamConfig erpConfig = new ParamConfig();
                string remark = "";
                // ktypeInfo and erpConfig live across the whole loop. A line that keeps the bill's
                // warehouse reuses whatever object the last warehouse lookup returned, with its
                // KtypeID and CargoId overwritten from the matched row.
                KtypeInfo ktypeInfo = new KtypeInfo();
                bool IsGift = false;
                foreach (ParamCallBackDetail detail in details)
                {

                    #region 查找订单明细
                    //是否赠品
                    IsGift = GoodsIsGift(detail.goodsStatus);
                    remark = detail.remark;
                    // Matching falls back in three steps: bill line id plus SKU code, then SKU
                    // code with sales unit name and gift flag, then SKU code with gift flag alone.
                    // Only the first row of the first non-empty match is used.
                    DataRow[] rows = dtDetail.Select(string.Format("Id={0} and PUserCode='{1}'", detail.erpdetailId.ToInt32IfNull(), detail.skuNo));
                    if (rows == null || rows.Count() <= 0)
                        rows = dtDetail.Select(string.Format("PUserCode='{0}' and SaleUnitName='{1}' and IsGift={2}", detail.skuNo, detail.assUnit, IsGift ? 1 : 0));
                    if (rows == null || rows.Count() <= 0)
                        rows = dtDetail.Select(string.Format("PUserCode='{0}' and IsGift={1}", detail.skuNo, IsGift ? 1 : 0));
                    #endregion
                    if (rows == null || rows.Count() <= 0)
                    {
                        // No bill line matched, so the callback line is added as a new line.
                        // BTypeID is not a regular detail column, so it is added here for
                        // AddNewSaleDetail to read and removed again after the loop.
                        if (!addDable.Columns.Contains("BTypeID"))
                        {
                            addDable.Columns.Add("BTypeID");
                        }
                        // rowNew is only a header template copied from the first bill line and is
                        // never added itself. AddNewSaleDetail appends its own rows to
                        // rowNew.Table, which is addDable.
                        DataRow rowNew = addDable.NewRow();
                        rowNew["STypeID"] = dtDetail.Rows[0]["STypeID"];
                        rowNew["BillNumberId"] = dtDetail.Rows[0]["BillNumberId"].ToString();
                        rowNew["ETypeID"] = dtDetail.Rows[0]["ETypeID"].ToString();
                        rowNew["BTypeID"] = dtDetail.Rows[0]["BTypeID"].ToString();
                        decimal newDetailQty = detail.qty.ToDecimalIfNull(0);
                        AddNewSaleDetail(db, shopID, detail, rowNew);
                        // Only quantity is totalled for added lines, since their rows carry zero
                        // prices. The posted qty is read before AddNewSaleDetail can overwrite
                        // detail.qty.
                        qtyTotal += newDetailQty;
                        isCheckBatch = false;
                        continue;
                    }
                    else
                    {
                        DataRow row = rows[0];
                        ktypeInfo.KtypeID = row["KTypeID"].ToString();
                        ktypeInfo.CargoId = row["CargoId"].ToString();

                        // The warehouse is looked up again when the line's storage differs from
                        // the callback header's storage or from the matched bill line's warehouse
                        // code, with the bill line's warehouse id passed along.
                        if (detail.storageNo != param.storageNo || detail.storageNo != row["kUserCode"].ToString())
                        {
                            #region 根据明细上的仓库查询
                            erpConfig.shopId = shopID;
                            erpConfig.storageNo = detail.storageNo;
                            erpConfig.erpBillKtypeId = ktypeInfo.KtypeID;
                            ktypeInfo = GetErpConfig(db, erpConfig, param.RaldalinConfig).KtypeInfo;
                            #endregion
                        }

                        #region 查询单位
                        // Picks this product's unit row from the merged unit table, based on the
                        // callback line's unit fields.
                        DataRow rowUnit = GetUnit(row["ptypeid"].ToString(), dtUnit, new List<ParamCallBackDetail>() { detail });
                        #endregion

                        #region 商品批次
                        List<GoodsBatchQuery> batchList = new List<GoodsBatchQuery>();
                        // Batch lookup runs only for job-number products on the sale bill type.
                        // Otherwise a single pseudo-batch carries the full callback quantity, the
                        // bill line's cost price and, if enabled, the callback dates.
                        if ((row["IfUseGoodsNum"]).ToBoolean() && billType == SaleBilltype)
                        {
                            batchList = GetGoodsBatchInfoList(db, shopID, row, "",  billType.ToInt32IfNull(), detail);
                        }
                        else
                        {
                            batchList.Add(new GoodsBatchQuery()
                            {
                                JobNumber = "",
                                OutFactoryDate = isGetDate ? detail.manufactureDate : "",
                                UsefulEndDate = isGetDate ? detail.validityDate : "",
                                ptypeId = row["PtypeId"].ToString(),
                                ktypeId = ktypeInfo.KtypeID,
                                qty = detail.qty.ToDecimalIfNull(0),
                                price = row["GoodsCostPrice"].ToDecimalIfNull(0),
                            });
                        }
                        #endregion

                        #region 添加
                        foreach (var batchModel in batchList)
                        {
                            // When a batch quantity differs from the line's, the callback line
                            // itself is rewritten to the base unit with rate 1, and the unit row
                            // is fetched again. Because detail.qty is replaced, the next batch is
                            // compared with the previous batch's quantity: qty 10 split into
                            // batches 6 and 4 sets qty to 6, then to 4, so each row gets its own
                            // batch quantity.
                            if ((row["IfUseGoodsNum"]).ToBoolean())
                            {
                                if (!batchModel.qty.Equals(detail.qty.ToDecimalIfNull(0)))
                                {
                                    detail.qty = batchModel.qty.ToString();
                                    detail.assQty = batchModel.qty.ToString();
                                    detail.assUnit = detail.unit;
                                    detail.unitRate = "1";
                                    rowUnit = GetUnit(rows[0]["ptypeid"].ToString(), dtUnit, new List<ParamCallBackDetail>() { detail });
                                }

                                // Stays true only while no batch reports productIsUpdate; one such
                                // batch makes it false for the whole call.
                                isCheckBatch = isCheckBatch && !batchModel.productIsUpdate;
                            }

                            #region 税额计算公式
                            // The helper supplies every quantity, price, discount and tax figure
                            // written below, in the base, N and M units. It works from the
                            // callback line, the bill line and the chosen unit row.
                            IxsaVanOrderTaxHelper taxHelper = new IxsaVanOrderTaxHelper(db, shopID).GetBackTaxHelper(detail, row, rowUnit);
                            #endregion

                            #region 商品明细
                            DataRow dr = addDable.NewRow();
                            dr["BillNumberId"] = row["BillNumberId"];
                            dr["PtypeId"] = row["PtypeId"];
                            dr["Qty"] = taxHelper.qty;
                            dr["SalePrice"] = taxHelper.Price;
                            dr["Discount"] = taxHelper.disCount;
                            dr["DiscountPrice"] = taxHelper.disPrice;
                            dr["Jobnumber"] = row["jobnumber"];
                            dr["Total"] = taxHelper.disMoney;
                            // OutFactoryDate takes the callback bill date; the batch's production
                            // and validity dates go to ProduceDate and ValidDate.
                            dr["OutFactoryDate"] = param.billDate;
                            dr["TaxPrice"] = taxHelper.TaxedPrice;
                            dr["TaxTotal"] = taxHelper.TaxedMoney;
                            // The current callback line's remark is passed through
                            // SubOrderCommentLength with a limit of 255.
                            dr["Comment"] = OrderImportUtil.SubOrderCommentLength(remark, 255);
                            dr["OrderID"] = row["OrderID"];
                            dr["intisUnitTow"] = "0";//双单位
                            dr["GoodsNumber"] = batchModel.JobNumber;
                            dr["ProduceDate"] = batchModel.OutFactoryDate;
                            dr["ValidDate"] = batchModel.UsefulEndDate;
                            dr["GoodsCostPrice"] = batchModel.price;
                            dr["GoodsBTypeID"] = row["GoodsBTypeID"];
                            dr["HandZeroCost"] = row["HandZeroCost"];
                            dr["Tax"] = taxHelper.tax;
                            dr["SaleTotal"] = taxHelper.SaleTotal;
                            dr["KTypeID"] = ktypeInfo.KtypeID;
                            dr["CargoId"] = ktypeInfo.CargoId;
                            dr["STypeID"] = row["Stypeid"];

                            #region 税额
                            dr["TaxMoney"] = taxHelper.TaxMoney;
                            dr["NSalePrice"] = taxHelper.NSalePrice;
                            dr["NSaleTotal"] = taxHelper.NSaleTotal;
                            dr["NDiscountPrice"] = taxHelper.NDiscountPrice;
                            dr["NTotal"] = taxHelper.NTotal;
                            dr["NTaxPrice"] = taxHelper.NTaxPrice;
                            dr["NTaxTotal"] = taxHelper.NTaxTotal;
                            dr["NTaxMoney"] = taxHelper.NTaxMoney;
                            #endregion
                            //单位
                            dr["UnitId"] = row["UnitID"];
                            dr["NUnitId"] = row["NUnitID"];
                            dr["NQty"] = taxHelper.nQty;
                            dr["UnitRate"] = taxHelper.unitRate;
                            dr["NUnitMsg"] = row["NUnitMsg"];
                            dr["MUnitId"] = taxHelper.MUnitID;
                            dr["MQty"] = taxHelper.MQty;
                            dr["MUnitRate"] = taxHelper.MUnitRate;
                            dr["MUnitMsg"] = row["MUnitMsg"];
                            dr["MSalePrice"] = taxHelper.MPrice;
                            dr["MDiscountPrice"] = taxHelper.MdisPrice;
                            dr["MTaxPrice"] = taxHelper.MTaxedPrice;
                            dr["CurMSalePrice"] = taxHelper.CurMSalePrice;
                            dr["CurMDiscountPrice"] = taxHelper.CurMDiscountPrice;
                            dr["CurMTaxPrice"] = taxHelper.CurMTaxPrice;
                            //other
                            dr["ItemId"] = row["ItemId"];
                            dr["IsCombined"] = row["IsCombined"];
                            dr["entryCode"] = row["entryCode"];
                            dr["PriceSource"] = row["PriceSource"];
                            dr["IsGift"] = IsGift;
                            dr["BeforePromoID"] = row["BeforePromoID"];
                            dr["ReferPrice"] = row["ReferPrice"];
                            dr["PriceStyle"] = row["PriceStyle"];
                            dr["PromoType"] = row["PromoType"];
                            dr["OMBillID"] = row["OMBillID"];
                            dr["LendBillID"] = row["LendBillID"];
                            dr["LendBillNumberID"] = row["LendBillNumberID"];
                            // ID and ShowOrder are written as 0. The ShowOrder column is handed to
                            // SetTabelShowOrder once all rows exist.
                            dr["ID"] = 0;
                            dr["ShowOrder"] = 0;
                            dr["DiyID"] = row["DiyID"];
                            dr["combinationptypeid"] = "0";
                            dr["pindexid"] = "0";
                            dr["ETypeID"] = row["ETypeID"];
                            dr["IsPromotion"] = row["IsPromotion"];
                            dr["IsVipPoint"] = row["IsVipPoint"];
                            if ((row["IfSerial"]).ToBoolean())
                            {
                                // Serial numbers are looked up by the sales class type with the
                                // first bill line's STypeID. For serial products, the batch's
                                // productIsUpdate flag is folded into isCheckBatch again.
                                dr["Serial"] = GetSerial(db, (int)global::RALDALIN.Client.Model.Enum.EnumRALDALIN.erp_ClassType.SALES, detail.serialNo, batchModel, dtDetail.Rows[0]["STypeID"].ToString());//串号
                                isCheckBatch = isCheckBatch && !batchModel.productIsUpdate;
                            }
                            else dr["Serial"] = "";//串号;
                            addDable.Rows.Add(dr);

                            // Totals use the helper's quantity and taxed money per batch row, so a
                            // split line adds each batch separately.
                            qtyTotal += taxHelper.qty;
                            moneyTotal += taxHelper.TaxedMoney;
                        }
                        #endregion
                        #endregion
                    }
                }
                #endregion

                // Runs after every row, matched or new, has been appended.
                SetTabelShowOrder(addDable, "ShowOrder");

                // Dropping the temporary column restores addDable's schema before control returns
                // to the caller.
                if (addDable.Columns.Contains("BTypeID"))
                {
                    addDable.Columns.Remove("BTypeID");
                }
                return "";
            }
            catch (Exception ex)
            {
                // Any failure, including a WMSException from the new-line path, is rethrown as a
                // WMSException with code -1 and the inner message appended.
                throw new WMSException(-1, "修改单据明细出错：" + ex.Message);
            }

        }

        /// <summary>
        /// Resolves the ERP ids needed to add a line that is not on the bill: product, warehouse
        /// and cargo, the posted unit and its rate, the default unit, and the unit with RateType 1.
        /// Values are returned as strings keyed by name. A missing product, warehouse, posted unit
        /// or default unit throws WMSException.
        /// </summary>
        public Dictionary<string, string> GetBillNewDetailParam(IDataBase db, int shopId, string skuNo, string storageNo, string assUnit)
        {
            // Looks up the product by its shop SKU code; only the first hit is used.
            var productList = SyncFactory.GetProduct(shopId.ToString()).GetErpProductByEcNo(db, shopId, new List<string>() { skuNo });
            RaldalinProductRelations product = productList?.FirstOrDefault();
            if (product == null)
            {
                throw new WMSException(-2, "ERP中找不到商品编号:【" + skuNo + "】");
            }

            string typeId = "";
            string cargoId = "";
            // Quotes are doubled before the storage code goes into the SQL text. The batch runs
            // two queries: first the shop's storage mapping, then a direct match on
            // Stock.UserCode.
            string storageNoSql = (storageNo ?? "").Replace("'", "''");
            DataSet dataSet = db.GetDataSet(string.Format(@"select b.*,c.CargoID from RaldalinStorageRelations a inner join Stock b on a.ErpStorageID = b.Kid left join CargoType c on c.KtypeID = b.typeid  where a.shopID = '{0}' and a.EcShopStorageNo = '{1}';select a.*,c.CargoID from Stock a  left join CargoType c on c.KtypeID = a.typeid  where a.UserCode = '{2}'; ", shopId, storageNoSql, storageNoSql));
            // The mapping result wins; the direct stock match is used only when no mapping row
            // exists.
            if (dataSet.Tables[0].Rows.Count > 0)
            {
                typeId = dataSet.Tables[0].Rows[0]["typeId"].ToString();
                cargoId = dataSet.Tables[0].Rows[0]["CargoID"].ToString();
            }
            else
            {
                // When neither query returns a row, typeId stays empty and the check below throws.
                typeId = dataSet.Tables[1].Rows.Count > 0 ? dataSet.Tables[1].Rows[0]["typeId"].ToString() : "";
                cargoId = dataSet.Tables[1].Rows.Count > 0 ? dataSet.Tables[1].Rows[0]["cargoid"].ToString() : "0";
            }
            if (typeId == "")
            {
                throw new WMSException("回写的明细仓库【" + storageNo + "】不存在");
            }

            // Loads all unit rows of the product's ERP type, joined with their extension data.
            DataTable dtUnit = db.GetDataTable("select * from PType_Units_Ext a inner join PType_Units b on a.UnitsId = b.UnitsId  where a.PtypeID = '" + (product.ERPType ?? "").Replace("'", "''") + "'");
            if (dtUnit.Rows.Count == 0)
            {
                throw new WMSException("回写的商品【" + skuNo + "】单位信息错误");
            }
            // The posted unit is matched by its full name and supplies unitid and unitrate.
            DataRow row = dtUnit.Select("FullName = '" + assUnit + "'").FirstOrDefault();
            if (row == null)
            {
                throw new WMSException("回写的商品【" + skuNo + "】单位'" + assUnit + "'信息错误");
            }

            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("ptypeid", product.ERPType);
            dic.Add("ktypeId", typeId);
            dic.Add("cargoid", cargoId);
            dic.Add("IfUseGoodsNum", product.IsJobNumber.ToBoolean(false).ToString());
            dic.Add("IfSerial", product.IsEnableSerial);
            dic.Add("unitid", row["UnitsId"].ToString());
            dic.Add("unitrate", row["Rate"].ToString());

            // The default unit is mandatory and later becomes the new line's base unit id.
            row = dtUnit.Select("IsDefaultUnit=1").FirstOrDefault();
            if (row == null)
            {
                throw new WMSException("回写的商品【" + skuNo + "】单位信息错误");
            }
            dic.Add("defaultUnit", row["UnitsId"].ToString());

            // The RateType 1 unit is optional. Without it both its id and rate are 0, which makes
            // NQty 0 for the new line.
            row = dtUnit.Select("RateType=1").FirstOrDefault();
            if (row != null)
            {
                dic.Add("nUnitid", row["UnitsId"].ToString());
                dic.Add("nUnitrate", row["Rate"].ToString());
            }
            else
            {
                dic.Add("nUnitid", "0");
                dic.Add("nUnitrate", "0");
            }

            return dic;
        }

        /// <summary>
        /// Appends one zero-priced row per batch to rowNew.Table, copying STypeID, BillNumberId and
        /// ETypeID from rowNew. rowNew must contain BTypeID when the product uses job numbers. The
        /// callback detail may be rewritten to base units, as in UpdateSaleBillDetail.
        /// </summary>
        public virtual void AddNewSaleDetail(IDataBase db, int shopId, ParamCallBackDetail detail, DataRow rowNew)
        {
            Dictionary<string, string> dicResult = GetBillNewDetailParam(db, shopId, detail.skuNo, detail.storageNo, detail.assUnit);

            List<GoodsBatchQuery> batchList = new List<GoodsBatchQuery>();
            // For job-number products, a scratch row from the same table carries product,
            // warehouse, cargo, ETypeID and BTypeID into the batch query. That row is never added,
            // and the sale bill type is always used.
            if (dicResult["IfUseGoodsNum"].ToBoolean(false))
            {
                DataRow dataRow = rowNew.Table.NewRow();
                dataRow["PtypeId"] = dicResult["ptypeid"];
                dataRow["ktypeid"] = dicResult["ktypeId"];
                dataRow["cargoid"] = dicResult["cargoid"];
                dataRow["etypeid"] = rowNew["ETypeID"];
                dataRow["btypeid"] = rowNew["BTypeID"];
                batchList = GetGoodsBatchInfoList(db, shopId, dataRow, "",  SaleBilltype.ToInt32IfNull(), detail);
            }
            else
            {
                batchList.Add(new GoodsBatchQuery()
                {
                    JobNumber = "",
                    OutFactoryDate = "",
                    UsefulEndDate = "",
                    ptypeId = dicResult["ptypeid"].ToString(),
                    ktypeId = dicResult["ktypeId"].ToString(),
                    qty = detail.qty.ToDecimalIfNull(0),
                });
            }
            string remark = "";
            foreach (var batchModel in batchList)
            {
                remark = detail.remark;

                DataRow dr = rowNew.Table.NewRow();
                dr["STypeID"] = rowNew["STypeID"];
                dr["BillNumberId"] = rowNew["BillNumberId"];
                dr["ETypeID"] = rowNew["ETypeID"];

                // A differing batch quantity rewrites the detail to base units and switches the M
                // unit to the default unit with rate 1. dicResult keeps that change for the
                // remaining batches.
                if (dicResult["IfUseGoodsNum"].ToBoolean(false))
                {
                    if (!batchModel.qty.Equals(detail.qty.ToDecimalIfNull(0)))
                    {
                        detail.qty = batchModel.qty.ToString();
                        detail.assQty = batchModel.qty.ToString();
                        detail.assUnit = detail.unit;
                        detail.unitRate = "1";
                        dicResult["unitid"] = dicResult["defaultUnit"];
                        dicResult["unitrate"] = "1";
                    }
                }


                dr["PtypeId"] = dicResult["ptypeid"];
                dr["Qty"] = detail.qty;
                // New lines carry no prices, discounts or taxes; every money field is 0.
                dr["SalePrice"] = "0";
                dr["Discount"] = 0;
                dr["DiscountPrice"] = "0";
                dr["Jobnumber"] = "";
                dr["Total"] = 0;
                dr["TaxPrice"] = 0;
                dr["TaxTotal"] = 0;
                // The comment records the posted quantity and unit plus the callback remark,
                // limited to 255 through SubOrderCommentLength.
                dr["Comment"] = OrderImportUtil.SubOrderCommentLength(" 回写新增：" + detail.assQty + detail.assUnit + " " + remark, 255);
                dr["OrderID"] = "-1";
                dr["intisUnitTow"] = "0";//双单位
                dr["GoodsNumber"] = batchModel.JobNumber;
                dr["ProduceDate"] = batchModel.OutFactoryDate;
                dr["ValidDate"] = batchModel.UsefulEndDate;
                dr["GoodsBTypeID"] = "";
                dr["GoodsCostPrice"] = "0";
                dr["HandZeroCost"] = "0";
                dr["Tax"] = 0;
                dr["SaleTotal"] = 0;
                dr["KTypeID"] = dicResult["ktypeId"];
                dr["TaxMoney"] = 0;
                dr["NSalePrice"] = 0;
                dr["NSaleTotal"] = 0;
                dr["NDiscountPrice"] = 0;
                dr["NTotal"] = 0;
                dr["NTaxPrice"] = 0;
                dr["NTaxTotal"] = 0;
                dr["NTaxMoney"] = 0;
                dr["CargoId"] = dicResult["cargoid"];
                //单位
                dr["UnitId"] = dicResult["defaultUnit"];
                dr["NUnitId"] = dicResult["nUnitid"];
                // NQty divides the base quantity by the RateType 1 rate and is guarded against 0.
                // For example, qty 24 with rate 12 gives 2, and a missing N unit gives 0.
                dr["NQty"] = dicResult["nUnitrate"].ToDecimalIfNull(0) > 0 ? detail.qty.ToDecimalIfNull(0) / dicResult["nUnitrate"].ToDecimalIfNull(0) : 0;
                dr["UnitRate"] = dicResult["nUnitrate"];
                dr["NUnitMsg"] = "";
                dr["MUnitId"] = dicResult["unitid"];
                dr["MQty"] = detail.assQty;
                dr["MUnitRate"] = dicResult["unitrate"];
                dr["MUnitMsg"] = "";
                dr["MSalePrice"] = "0";
                dr["MDiscountPrice"] = "0";
                dr["MTaxPrice"] = "0";
                dr["CurMSalePrice"] = "0";
                dr["CurMDiscountPrice"] = "0";
                dr["CurMTaxPrice"] = "0";
                //other
                dr["ItemId"] = 0;
                dr["IsCombined"] = "0";
                dr["entryCode"] = "";
                dr["PriceSource"] = "";
                dr["IsGift"] = GoodsIsGift(detail.goodsStatus);
                dr["BeforePromoID"] = "0";
                dr["ReferPrice"] = "0";
                dr["PriceStyle"] = "0";
                dr["PromoType"] = "0";
                dr["OMBillID"] = "0";
                dr["LendBillID"] = "0";
                dr["LendBillNumberID"] = "0";
                dr["ID"] = "0";
                dr["ShowOrder"] = "0";
                dr["DiyID"] = "0";
                dr["combinationptypeid"] = "";
                dr["pindexid"] = "";
                dr["IsPromotion"] = "0";
                if (dicResult["IfSerial"].ToBoolean(false))
                {
                    // Serial numbers use the STypeId of rowNew.
                    dr["Serial"] = GetSerial(db, (int)global::RALDALIN.Client.Model.Enum.EnumRALDALIN.erp_ClassType.SALES, detail.serialNo, batchModel, rowNew["STypeId"].ToString());//串号
                }
                else
                {
                    dr["Serial"] = "";
                }//串号
                // Each row goes straight into the caller's table, so it is present when
                // SetTabelShowOrder runs.
                rowNew.Table.Rows.Add(dr);
            }
        }
        #endregion
    }
}
