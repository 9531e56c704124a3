/*
 * Rebuilds the detail rows of a sales exchange voucher in the bakdly table from callback data,
 * then rewrites the voucher's header total. updateSaleGoodsExchangeOrder first loads unit rows for
 * the product ids in the existing filtered detail rows and deletes those rows. For each callback
 * item it then finds a matching existing row, resolves the unit, warehouse and batches, and
 * inserts one row per batch with amounts from HHOrderTaxHelper, plus serial-number records. The
 * summed tax-inclusive money then goes to Dlyndx.Total. GetGoodsBatchInfo resolves one batch for a
 * row, and GetUnit picks a unit row. Failures come back as messages, and an empty string means
 * success.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V130;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V130
{
    /// <summary>
    /// 进销存仓储
    /// </summary>
    public partial class WMS : global::RALDALIN.Client.Business.Sync.ERP.Interface.IWMS
    {
        /// <summary>
        /// 换货单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dlyndxorder"></param>
        /// <param name="bakDlyOrder"></param>
        /// <param name="param"></param>
        /// <param name="vchcode"></param>
        /// <param name="usedtype"></param>
        /// <returns></returns>
        public virtual string updateSaleGoodsExchangeOrder(IDataBase db, DataTable dlyndxorder, DataTable bakDlyOrder, ParamCallBack param, int vchcode, int shopId, int usedtype)
        {
            #region 参数验证
            // param.detail is read without a null check, so the caller must set it. An empty list
            // is rejected before anything touches the database.
            if (param.detail.Count <= 0)
            {
                return "请传入单据明细";
            }
            // bakDlyOrder holds the voucher's existing detail rows. Every callback item is matched
            // against it, so the method cannot proceed without them.
            if (bakDlyOrder == null || bakDlyOrder.Rows.Count < 1)
            {
                return "未找到单据明细";
            }

            List<ParamCallBackDetail> detail = param.detail;
            // Only rows with this exact atypeid are collected here. Their product ids decide which
            // units are loaded and which rows the delete below removes. The later per-item
            // searches reuse this variable but search the whole of bakDlyOrder.
            DataRow[] allDetail = bakDlyOrder.Select(" atypeid='0000100001'");
            #endregion

            // Builds the distinct product ids in first-seen order. For example, rows with ptypeid
            // A, B, A give [A, B].
            List<string> priceTypeIds = new List<string>();
            foreach (DataRow tmpRow in allDetail)
            {
                if (!priceTypeIds.Contains(tmpRow["ptypeid"].ToString()))
                {
                    priceTypeIds.Add(tmpRow["ptypeid"].ToString());
                }
            }
            DataTable unitDt = SyncFactory.GetProduct(shopId.ToString()).GetProductUnitByPtypeId(db, priceTypeIds.ToJoinSqlString());
            // This check runs before the delete, so a missing unit table leaves the voucher's rows
            // untouched.
            if (unitDt == null || unitDt.Rows.Count == 0)
            {
                return "未找到商品的单位信息";
            }
            // Holds the sum of temp.TaxedMoney over every row inserted by this call. If no row
            // gets inserted, the header total is written as 0.
            decimal orderListTaxedMoney = 0;//每条明细金额总和
            // Deletes the rows for these product ids under the same voucher code, type, usedtype
            // and atypeid. The inserts below then replace those rows instead of adding beside
            // them. Candidate rows are still read from the in-memory bakDlyOrder table after the
            // delete.
            string sql = $"delete [bakdly] where vchcode={vchcode} and vchtype={SaleGoodsExchangeType} and usedtype={usedtype} and PtypeId in ({priceTypeIds.ToJoinSqlString()}) and atypeid='0000100001';";
            db.ExecSQL(sql);
            // redword is fixed to 'F'. The trailing select @@IDENTITY returns the new row's
            // identity, which is checked after each execution. Every placeholder here must be
            // bound with a matching AddInParam name before each execution.
            string insertBakDlyOrderSql = $@"INSERT INTO  [bakdly] 
	                                                                ([vchcode],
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
                                                                             OrderCode,orderVchType,OrderDlyCode,DeptID
                                                                        ) 
 
                                                                        VALUES 
	                                                                        ( @vchcode,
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
                                                                             @OrderCode,@orderVchType,@OrderDlyCode,@DeptID
                                                                        );select @@IDENTITY;";

            // Holds the existing row that the current callback item was matched to. It is
            // reassigned for each item.
            DataRow bakDlyOrderRow = null;
            // Starts as the warehouse id from the first header row, so dlyndxorder must have at
            // least one row. The object lives across all items, and a warehouse resolved for one
            // item carries into the next item's comparison.
            var raldalinStorage = new RaldalinStorageRelations
            {
                ERPType = dlyndxorder.Rows[0]["ktypeid"].ToString()
            };
            #region 仓储相关
            // Reused for every item. Its storage fields are overwritten just before each
            // GetErpConfig call.
            var tmpParamConfig = new ParamConfig() { shopId = shopId };

            var stock = SyncFactory.GetStock(shopId.ToString());
            // Stays 0 unless usedtype is 2, in which case each item sets it to 1 (gift) or 0. The
            // value is used both in the match filters and in the inserted PStutas column.
            int pStutas = 0;

            #endregion

            List<GoodsBatchQuery> goodsBatchList = new List<GoodsBatchQuery>();
            foreach (ParamCallBackDetail mparam in detail)
            {
                if (usedtype == 2)
                    pStutas = IWMS.GoodsIsGift(mparam.goodsStatus) ? 1 : 0;//相同商品是否为赠品
                allDetail = null;
                if (!mparam.erpdetailId.IsNullOrWhiteSpace())
                {
                    // The first and tightest match uses the ERP detail id (DlyOrder column), the
                    // SKU code (pusercode) and the gift flag.
                    allDetail = bakDlyOrder.Select(string.Format("DlyOrder='{0}' and pusercode='{1}' and PStutas={2}", mparam.erpdetailId, mparam.skuNo, pStutas));
                }
                // allDetail is cleared for each item. When erpdetailId is blank, it stays
                // null, so the SKU fallbacks run.
                if (allDetail == null || allDetail.Count() <= 0)
                {
                    // The second match uses the SKU and gift flag, plus the batch number when one
                    // is given. For example, SKU "S1" with batch "B7" and flag 0 gives
                    // "pusercode='S1' and Blockno='B7' and PStutas=0". With no batch it gives
                    // "pusercode='S1' and PStutas=0".
                    allDetail = bakDlyOrder.Select("pusercode='" + mparam.skuNo + "'" + string.Format("{0} and PStutas={1}", mparam.batchNumber.IsNullOrEmpty() ? "" : " and Blockno='" + mparam.batchNumber + "'", pStutas));

                }
                if (allDetail == null || allDetail.Count() <= 0)
                {
                    // The last match uses the SKU alone, ignoring the gift flag and batch number.
                    allDetail = bakDlyOrder.Select("pusercode='" + mparam.skuNo + "'");
                }
                if (allDetail == null || allDetail.Count() <= 0)
                {
                    // Returning here keeps the delete and any rows already inserted for earlier
                    // items, and the header total is not rewritten.
                    return "明细中找不到商品编号:" + mparam.skuNo;
                }
                // GetUnit throws a WMSException when no unit fits. It is not caught here, so it
                // leaves this method as an exception rather than a returned message.
                var unitRow = GetUnit(allDetail[0]["ptypeid"].ToString(), unitDt, new List<ParamCallBackDetail> { mparam });
                //ERP商品单位和库存单位不一致，导致ASSQty为负数显示库存不足问题
                //修改这段逻辑取一直的行
                bakDlyOrderRow = allDetail.Where(p => p["SaleUnitName"].ToString() == unitRow["Unit1"].ToString()).FirstOrDefault();
                // When no candidate's SaleUnitName equals the resolved Unit1, the first candidate
                // is used.
                if (bakDlyOrderRow == null)
                {
                    bakDlyOrderRow = allDetail[0];
                }
                // An item without its own warehouse code inherits the callback-level storageNo.
                mparam.storageNo = mparam.storageNo.IsNullOrEmpty() ? param.storageNo : mparam.storageNo;

                // The warehouse is re-resolved through the ERP config when the item's warehouse
                // differs from the callback's or from the row's kusercode, or when the carried id
                // differs from the row's ktypeid. When the branch is skipped, ERPType already
                // equals the row's own ktypeid.
                if (mparam.storageNo != param.storageNo || mparam.storageNo != bakDlyOrderRow["kusercode"].ToString() || raldalinStorage.ERPType != bakDlyOrderRow["ktypeid"].ToString())
                {
                    tmpParamConfig.shopId = shopId;
                    tmpParamConfig.storageNo = mparam.storageNo;
                    tmpParamConfig.erpBillKtypeId = bakDlyOrderRow["ktypeid"].ToString();
                    var erpConfig = GetErpConfig(db, tmpParamConfig, param.RaldalinConfig);
                    raldalinStorage.ERPType = erpConfig.KTypeId;
                }
                #region 批次
                goodsBatchList = new List<GoodsBatchQuery>();

                // For batch-managed products the batch split comes from GetGoodsBatchInfoList. Any
                // other product gets exactly one entry, copied from the matched row with the
                // callback quantity, so it produces exactly one insert.
                if (bakDlyOrderRow["PJobManCode"].ToInt32IfNull(0) == (int)EnumIsBatchManagement.Enable)
                {
                    goodsBatchList = GetGoodsBatchInfoList(db, shopId, bakDlyOrderRow, param.orderTypeCode, SaleGoodsExchangeType, mparam);
                }
                else
                {
                    goodsBatchList.Add(new GoodsBatchQuery
                    {
                        JobNumber = bakDlyOrderRow["Blockno"].ToString(),
                        OutFactoryDate = bakDlyOrderRow["ProDate"].ToString(),
                        UsefulEndDate = bakDlyOrderRow["UsefulEndDate"].ToString(),
                        GoodsOrderID = bakDlyOrderRow["goodsorderID"].ToStringIfNull(""),
                        GoodsBatchID = bakDlyOrderRow["GoodsBatchID"].ToStringIfNull(""),
                        ptypeId = bakDlyOrderRow["ptypeId"].ToStringIfNull(""),
                        ktypeId = bakDlyOrderRow["ktypeId"].ToStringIfNull(""),
                        qty = mparam.qty.ToDecimalIfNull()
                    });
                }
                #endregion
                // Counts how many of this item's serial numbers earlier batches have consumed. It
                // restarts at 0 for every item.
                int snOffset = 0;
                foreach (var tmp in goodsBatchList)
                {
                    if (bakDlyOrderRow["PJobManCode"].ToInt32IfNull(0) == (int)EnumIsBatchManagement.Enable)
                    {
                        // When a batch's quantity differs from the item's, the item is rewritten
                        // in base terms: qty and assQty become the batch qty, assUnit becomes
                        // unit, the rate becomes "1", and the unit is looked up again. mparam
                        // changes in place. For example, qty 10 split 6/4 becomes "6" for the
                        // first batch, then "4" for the second, because 4 differs from 6.
                        if (!tmp.qty.Equals(mparam.qty.ToDecimalIfNull()))
                        {
                            //相同规格,单位名称不连接  则保持原样,根据实际出库数量 替换单位信息
                            mparam.qty = tmp.qty.ToString();
                            mparam.assQty = tmp.qty.ToString();
                            mparam.assUnit = mparam.unit;
                            mparam.unitRate = "1";
                            unitRow = GetUnit(bakDlyOrderRow["ptypeid"].ToString(), unitDt, new List<ParamCallBackDetail> { mparam });
                        }
                    }
                    // The amounts are computed once per batch, so they follow any quantity rewrite
                    // just made to mparam.
                    var temp = HHOrderTaxHelper.GetBackTaxHelper(db, shopId, mparam, bakDlyOrderRow, unitRow, pStutas);

                    // Batch columns come from the batch entry. The others are copied from the
                    // matched row, taken from the computed amounts, or set to constants.
                    db.AddInParam("goodsorderID", tmp.GoodsOrderID);
                    db.AddInParam("Blockno", tmp.JobNumber);
                    db.AddInParam("ProDate", tmp.OutFactoryDate);
                    db.AddInParam("UsefulEndDate", tmp.UsefulEndDate);
                    db.AddInParam("GoodsBatchID", tmp.GoodsBatchID);
                    db.AddInParam("vchcode", vchcode);
                    db.AddInParam("atypeid", bakDlyOrderRow["atypeid"]);
                    db.AddInParam("btypeid", bakDlyOrderRow["btypeid"]);
                    db.AddInParam("etypeid", bakDlyOrderRow["etypeid"].ToString().IsNullOrEmpty() ? "" : bakDlyOrderRow["etypeid"].ToString());
                    // The warehouse comes from the resolved storage id rather than straight from
                    // the matched row.
                    db.AddInParam("ktypeid", raldalinStorage.ERPType);
                    db.AddInParam("ktypeid2", bakDlyOrderRow["ktypeid2"]);
                    db.AddInParam("PtypeId", bakDlyOrderRow["PtypeId"]);
                    db.AddInParam("UBarCode", bakDlyOrderRow["UBarCode"]);
                    db.AddInParam("Qty", temp.qty);
                    db.AddInParam("discount", temp.disCount);
                    db.AddInParam("DiscountPrice", temp.disPrice);
                    // Cost total and cost price are always inserted as 0 here.
                    db.AddInParam("CostTotal", 0); //成本金额:暂不计算
                    db.AddInParam("CostPrice", 0);//成本价格
                    db.AddInParam("Price", temp.Price);//订单单价
                    db.AddInParam("total", temp.Money);//订单金额
                    db.AddInParam("TaxPrice", temp.TaxedPrice);//订单含税单价
                    db.AddInParam("TaxTotal", temp.TaxMoney);//订单含税金额
                    db.AddInParam("Tax_total", temp.TaxedMoney);//价税合计
                    db.AddInParam("tax", temp.tax);//税额=BakDly.TaxPrice*BakDly.tax_total/(1+税率100)*税率100
                    db.AddInParam("Comment", OrderImportUtil.SubOrderCommentLength(mparam.remark, 255));
                    
                    // The date comes from the callback bill date as yyyy-MM-dd text, not from the
                    // matched row.
                    db.AddInParam("date", param.billDate.ToString("yyyy-MM-dd"));
                    db.AddInParam("usedtype", bakDlyOrderRow["usedtype"]);
                    db.AddInParam("period", bakDlyOrderRow["period"]);
                    db.AddInParam("discounttotal", temp.disMoney);
                    db.AddInParam("dAssQty", temp.MQty);//辅助单位数量
                    db.AddInParam("dAssPrice", temp.MPrice);//辅助不含税单价
                    db.AddInParam("dAssDiscountPrice", temp.MdisPrice);//辅助单位折扣单价
                    db.AddInParam("dAssTaxPrice", temp.MTaxedPrice);//辅助单位含税单价
                    db.AddInParam("dUnitRate", temp.unitRate);//单位换算;
                    db.AddInParam("vchtype", SaleGoodsExchangeType);
                    db.AddInParam("nCostMode", bakDlyOrderRow["CostMode"]);
                    db.AddInParam("unit", temp.unitId);
                    db.AddInParam("PStutas", pStutas);
                    db.AddInParam("YearPeriod", bakDlyOrderRow["YearPeriod"]);
                    db.AddInParam("SideQty", bakDlyOrderRow["SideQty"]);
                    db.AddInParam("pgholqty", bakDlyOrderRow["pgholqty"]);
                    db.AddInParam("pgholInqty", bakDlyOrderRow["pgholInqty"]);
                    db.AddInParam("RetailPrice", temp.RetailPrice);
                    // The three order-link columns are always 0.
                    db.AddInParam("OrderCode", 0);
                    db.AddInParam("orderVchType", 0);
                    db.AddInParam("OrderDlyCode", 0);
                    db.AddInParam("DeptID", bakDlyOrderRow["DeptID"]);
                    // The money is added before the insert result is checked. If the insert fails,
                    // the method returns before the total is used.
                    orderListTaxedMoney += temp.TaxedMoney;
                    // A non-positive identity from the insert counts as failure.
                    if (db.ExecSQLReturnObj(insertBakDlyOrderSql).ToInt32IfNull() <= 0)
                    {
                        return "导入订单明细失败【" + mparam.skuName + "】";
                    }
                    #region 序列号
                    // Serial numbers are split across batches in order. For batches of 6 and 4
                    // with 10 serials, the first gets serials 0–5 and the second gets 6–9. The
                    // (int) cast truncates a fractional quantity, so 2.5 takes 2. With a shorter
                    // list, Skip/Take just return fewer or no serials.
                    if (mparam.serialNo != null && mparam.serialNo.Count > 0)
                    {
                        //批次处理
                        var batchSn = mparam.serialNo.Skip(snOffset).Take((int)tmp.qty).ToList();
                        snOffset += (int)tmp.qty;
                        // The flag argument is 1 only when usedtype is 1, and 0 otherwise.
                        var modelSn = SetSnBakdly(db, bakDlyOrderRow["btypeid"].ToString(), vchcode, usedtype == 1 ? 1 : 0, 0, param.billDate, batchSn, tmp);
                        AddSnBakdly(db, new List<GoodsSerialNoQuery>() { modelSn });
                    }
                    #endregion
                }
            }

            // Total is set to this call's sum alone, overwriting the previous header value for
            // this voucher code and type.
            if (!db.ExecSQL($"update Dlyndx set Total={orderListTaxedMoney} where vchcode={vchcode} and vchtype={SaleGoodsExchangeType}"))
            {
                return "单据回写失败 【" + param.ERPBillNo + "】";
            }
            // An empty string tells the caller that all rows and the header were written.
            return string.Empty;
        }

        /// <summary>
        /// Returns null when the row's product is not batch-managed. Otherwise it returns a model
        /// built from the callback's batch fields, which may be replaced by a stored batch that
        /// matches them.
        /// </summary>
        public virtual GoodsBatchQuery GetGoodsBatchInfo(IDataBase db,
            IStock stock, DataRow row, string orderTypeCode,
            int vchtype, ParamCallBackDetail backDetail)
        {
            GoodsBatchQuery model = null;
            // A null or unconvertible PJobManCode counts as Disable, so the method returns null.
            if (row["PJobManCode"].ToInt32IfNull((int)EnumIsBatchManagement.Disable) == (int)EnumIsBatchManagement.Enable)
            {
                #region 必填项为空验证
                // Only the non-empty callback fields are copied. The rest keep their defaults.
                model = new GoodsBatchQuery();
                if (!backDetail.batchNumber.IsNullOrEmpty())
                {
                    model.JobNumber = backDetail.batchNumber;
                }
                if (!backDetail.manufactureDate.IsNullOrEmpty())
                {
                    model.OutFactoryDate = backDetail.manufactureDate;
                }
                if (!backDetail.validityDate.IsNullOrEmpty())
                {
                    model.UsefulEndDate = backDetail.validityDate;
                }
                #endregion

                GoodsBatchQuery gbQueryModel = null;
                // Only the listed voucher types look up stored batches. Any other type returns the
                // callback-built model unchanged.
                switch (vchtype)
                {
                    case 6:
                    case 9:
                    case 11:
                    case 16:
                    //出库单
                    case TransferVchtype2:
                    case 21:
                    case 139:
                    //换货单
                    case SaleGoodsExchangeType:
                    case 152:
                        {
                            // An unrecognised code becomes UnDefine, which passes this check and
                            // so triggers the lookup. The three WMS order types named here skip
                            // the lookup and keep the callback values.
                            var tmpOrderTypeCode = orderTypeCode.ToEnum(EnumUpOrderType.UnDefine);
                            if (EnumUpOrderType.WMSSaleOutOrder != tmpOrderTypeCode &&
                                EnumUpOrderType.WMSPurchaseInOrder != tmpOrderTypeCode &&
                                EnumUpOrderType.WMSCheckOrder != tmpOrderTypeCode)
                            {
                                var queryParam = new QueryGoodsBatchParam
                                {
                                    ptypeId = row["PtypeId"].ToString(),
                                    ktypeId = row["ktypeid"].ToString(),
                                    jobNumber = backDetail.batchNumber,
                                    usefulEndDate = backDetail.validityDate,
                                    outFactoryDate = backDetail.manufactureDate
                                };
                                // Transfer orders query batches by the row's ktypeid2 instead of
                                // ktypeid.
                                if(tmpOrderTypeCode == EnumUpOrderType.WMSWMSTransferOrder)
                                {
                                    queryParam.ktypeId= row["ktypeid2"].ToString();
                                }
                                var tmpG = GetGoodsBatchInfoByPtype(db, queryParam);

                                // When no stored batch exists, the callback-built model is
                                // returned.
                                if (tmpG == null || tmpG.Count == 0)
                                {
                                    return model;
                                }
                                // With a batch number, the match needs equal batch number,
                                // manufacture date and validity date. Without one, only the two
                                // dates must match. The comparisons are plain string equality, so
                                // differently formatted but equal dates do not match.
                                if (!queryParam.jobNumber.IsNullOrEmpty())
                                {
                                    gbQueryModel = tmpG.Where(p => p.JobNumber == queryParam.jobNumber &&
                                                                  p.OutFactoryDate == queryParam.outFactoryDate &&
                                                                  p.UsefulEndDate == queryParam.usefulEndDate)
                                                      .FirstOrDefault();

                                }
                                else
                                {
                                    gbQueryModel = tmpG.Where(p => p.UsefulEndDate == queryParam.usefulEndDate && p.OutFactoryDate == queryParam.outFactoryDate)
                                                     .FirstOrDefault();
                                }

                                // When nothing matches, the callback-built model is returned
                                // instead.
                                if (gbQueryModel == null)
                                {
                                    return model;
                                }
                                // The matched stored batch is returned as found, except that a
                                // given callback validity date overwrites its UsefulEndDate in
                                // place.
                                if (!backDetail.validityDate.IsNullOrEmpty())
                                {
                                    gbQueryModel.UsefulEndDate = backDetail.validityDate;
                                }
                                model = gbQueryModel;
                            }
                        }
                        break;
                    default:
                        break;
                }

            }
            return model;
        }

        /// <summary>
        /// Searches the unit rows of one product in three steps: unit name and rate, then rate
        /// alone with a non-empty name, then name alone. For rows ("box", 12) and ("pc", 1) and an
        /// item asking for "pcs" at rate 1, step one fails and step two picks "pc". Each loop pass
        /// either breaks or throws, so only the first list element is ever used.
        /// </summary>
        public override DataRow GetUnit(string ptypeid, DataTable unitTable, List<ParamCallBackDetail> listBackDetail)
        {
            // A null unit table gives null here and leads to the same exception as no matching
            // rows. If that happens with an empty list, reading listBackDetail[0] for the message
            // throws instead.
            DataRow[] temps = unitTable?.Select("ptypeid = '" + ptypeid + "'");

            if (temps == null || temps.Count() == 0)
            {
                throw new WMSException(-2, "未找到商品[" + listBackDetail[0].skuName + "]相关单位信息！");
            }
            DataRow unitDt = null;


            foreach (var item in listBackDetail)
            {
                // The rates are compared as decimals, so for example "1" and "1.0" are equal.
                unitDt = temps.Where(p => p["Unit1"].ToString() == item.assUnit && p["URate"].ToDecimalIfNull() == item.unitRate.ToDecimalIfNull()).FirstOrDefault();
                if (unitDt == null || unitDt["Unit1"].IsNull())
                {
                    unitDt = temps.Where(p => p["URate"].ToDecimalIfNull() == item.unitRate.ToDecimalIfNull() && p["Unit1"].ToStringIfNull("") != "").FirstOrDefault();
                }
                if (unitDt == null || unitDt["Unit1"].IsNull())
                {
                    unitDt = temps.Where(p => p["Unit1"].ToString() == item.assUnit).FirstOrDefault();
                }
                // With no step matching, the exception names the item and the unit it asked for.
                if (unitDt == null || unitDt["Unit1"].IsNull())
                {
                    throw new WMSException(-2, "未找到商品[" + item.skuName + "]相关单位[" + item.assUnit + "]！");
                }
                // A non-empty list whose first item resolves always exits here. An empty list
                // skips the loop and returns null.
                if (unitDt != null && unitDt["Unit1"].IsNotNull())
                {
                    break;
                }
            }
            return unitDt;
        }

        public override string IsErpVchType()
        {
            // Always answers "1".
            return "1";
        }
    }
}
