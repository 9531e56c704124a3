/*
 * These helpers for the partial WMS class build batch, detail-line and account data when warehouse
 * callback results are written back into ERP document tables. GetGoodsBatchInfoList decides the
 * batches for one callback detail line. It asks GetGoodsBatchInfo for stock batches only for
 * batch-managed rows of order category 2; otherwise it falls back to one batch built from the
 * callback or from the document row. GetGoodsBatchInfoByPtype reads stock for one product and
 * warehouse through a stored procedure. GetDetialRow, AddAtypeBakdly and AddNdxVsf prepare a new
 * detail row, copy an account line into bakdly, and save custom fields. All of them share the
 * parameter list on db, so whether a method clears it first or afterwards matters to whatever runs
 * next.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIParam;
using System.Data;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Model.QueryResult;
using System.Linq;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V130
{
    /// <summary>
    /// 回写单据类
    /// </summary>
    public partial class WMS : Interface.IWMS
    {
        #region  回写获取信息
        /// <summary>
        /// Only non-empty batch number, manufacture date and validity date from backDetail are
        /// copied onto goodsBatch, and a null qty becomes 0. goodsBatch itself is returned only on
        /// the RK_ReceiveGoodsOrder fallback path.
        /// </summary>
        public override List<GoodsBatchQuery> GetGoodsBatchInfoList(IDataBase db,int shopId, DataRow row, string orderTypeCode, int vchtype, ParamCallBackDetail backDetail)
        {
            //批次信息
            List<GoodsBatchQuery> listGoodsBatch = new List<GoodsBatchQuery>();
            // orderTypeCode is parsed into EnumUpOrderType, and GetOrderType turns it into a
            // numeric category. Here, 2 enables the stock batch lookup, and 1 lets the fallback
            // carry the row's GoodsOrderID and GoodsBatchID.
            EnumUpOrderType type = orderTypeCode.ToEnum<EnumUpOrderType>();
            int orderType = GetOrderType(type, true);
            GoodsBatchQuery goodsBatch = new GoodsBatchQuery();
            if (!backDetail.batchNumber.IsNullOrEmpty())
            {
                goodsBatch.JobNumber = backDetail.batchNumber;
            }
            if (!backDetail.manufactureDate.IsNullOrEmpty())
            {
                goodsBatch.OutFactoryDate = backDetail.manufactureDate;
            }
            if (!backDetail.validityDate.IsNullOrEmpty())
            {
                goodsBatch.UsefulEndDate = backDetail.validityDate;
            }
            goodsBatch.qty = backDetail.qty.ToDecimalIfNull(0);

            // The stock lookup runs only when the category is 2 and the row's PJobManCode is 1. A
            // null PJobManCode counts as 0, so it skips the lookup.
            if (orderType == 2 && row["PJobManCode"].ToInt32IfNull(0) == 1)
            {
                QueryGoodsBatchParam param = new QueryGoodsBatchParam();
                param.ptypeId = row["PtypeId"].ToString();
                param.ktypeId = row["ktypeid"].ToString();
                // For RK_ReplacementOrder the lookup warehouse is taken from ktypeid2 instead of
                // ktypeid.
                if (type == EnumUpOrderType.RK_ReplacementOrder)
                {
                    param.ktypeId = row["ktypeid2"].ToString();
                }
                param.jobNumber = backDetail.batchNumber;
                param.usefulEndDate = backDetail.validityDate;
                param.outFactoryDate = backDetail.manufactureDate;
                param.Qty = backDetail.qty.ToDecimalIfNull(0);
                param.AssQty = backDetail.assQty.ToDecimalIfNull(0);

                // The voucher type is passed as a string. When vchtype equals SalenVchtype and the
                // order is XS_ReplacementOrder, "8" is sent instead. For example, any other type
                // combination with vchtype 11 sends "11".
                listGoodsBatch = GetGoodsBatchInfo(db, shopId, vchtype == SalenVchtype && type == EnumUpOrderType.XS_ReplacementOrder ? 8.ToString() : vchtype.ToString(), 2, param);

            }
            // The fallback runs when the lookup was skipped, returned null, or found no batch, so
            // the method always tries to return at least one batch.
            if (listGoodsBatch == null || listGoodsBatch.Count == 0)
            {
                // For RK_ReceiveGoodsOrder the batch number, dates and ids come from the row's own
                // Blockno, ProDate, UsefulEndDate, GoodsOrderID and GoodsBatchID columns. These
                // replace anything taken from backDetail, but the qty from backDetail is kept.
                if (type == EnumUpOrderType.RK_ReceiveGoodsOrder)
                {
                    goodsBatch.JobNumber = row["Blockno"].ToString();
                    goodsBatch.OutFactoryDate = row["ProDate"].ToString();
                    goodsBatch.UsefulEndDate = row["UsefulEndDate"].ToString();
                    goodsBatch.GoodsOrderID = row["GoodsOrderID"].ToString();
                    goodsBatch.GoodsBatchID = row["GoodsBatchID"].ToString();
                    goodsBatch.ptypeId = row["PtypeId"].ToString();
                    goodsBatch.ktypeId = row["ktypeid"].ToString();
                    listGoodsBatch.Add(goodsBatch);

                    return listGoodsBatch;
                }
                // Every other type gets one batch taken straight from backDetail, and empty values
                // are copied as they are, unlike in goodsBatch above. GoodsOrderID and
                // GoodsBatchID are filled only when the category is 1 and the row's table has
                // those columns. Otherwise they are empty strings.
                listGoodsBatch = new List<GoodsBatchQuery>()
                    {
                        new GoodsBatchQuery()
                        {
                            JobNumber=backDetail.batchNumber,
                            OutFactoryDate=backDetail.manufactureDate,
                            UsefulEndDate=backDetail.validityDate,
                            GoodsOrderID=(orderType==1? ( row.Table.Columns.Contains("GoodsOrderID") ? row["GoodsOrderID"].ToString() : ""):""),
                            GoodsBatchID=(orderType==1? ( row.Table.Columns.Contains("GoodsBatchID") ? row["GoodsBatchID"].ToString() : ""):""),
                            ptypeId=row["PtypeId"].ToString(),
                            ktypeId=row["ktypeid"].ToString(),
                            qty = backDetail.qty.ToDecimalIfNull(0)
                        }
                    };
            }
            return listGoodsBatch;
        }
        /// <summary>
        /// The result is one GoodsBatchQuery per stock row returned by p_hh_ROnePKGoodsStock for
        /// the product and warehouse in param.
        /// </summary>
        public override List<GoodsBatchQuery> GetGoodsBatchInfoByPtype(IDataBase db, QueryGoodsBatchParam param, int vchtype = 0)
        {

            // Parameters are appended to db in this order before the procedure call. Only
            // szptypeid and szktypeid come from param; the rest are fixed values. This method does
            // not clear the parameter list afterwards.
            db.AddInParam("tosltype", 0);
            db.AddInParam("cmode", "R");
            db.AddInParam("szdbname", "GoodsStocks");
            db.AddInParam("szptypeid", param.ptypeId);
            db.AddInParam("szbtypeid", "");
            db.AddInParam("szktypeid", param.ktypeId);
            db.AddInParam("szkwtypeid", "");
            db.AddInParam("custom1", "");
            db.AddInParam("operatorid", "00000");
            db.AddInParam("szsltypeid", "");
            DataTable dt = db.GetDataTableByProc("p_hh_ROnePKGoodsStock");
            // Both an empty result and an empty mapping give a new empty list, never null, so
            // callers can rely on Count.
            if (dt == null || dt.Rows.Count == 0)
            {
                return new List<GoodsBatchQuery>();
            }

            List<GoodsBatchQuery> listQuery = dt.ToEntitiyList<GoodsBatchQuery>();
            if (listQuery == null || listQuery.Count == 0)
            {
                return new List<GoodsBatchQuery>();
            }
            // Each mapped row gets the requested product and warehouse ids, overwriting whatever
            // the mapping placed in ptypeId and ktypeId.
            listQuery.ForEach(p =>
            {
                p.ptypeId = param.ptypeId;
                p.ktypeId = param.ktypeId;
            });
            return listQuery;
        }
        /// <summary>
        /// 添加往来
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dlyndxorder"></param>
        /// <param name="bakDlyOrder"></param>
        /// <param name="vchcode"></param>
        /// <param name="vchtype"></param>
        /// <param name="total"></param>
        /// <param name="isProductUpdate"></param>
        public virtual void AddAtypeBakdly(IDataBase db, DataTable dlyndxorder, DataTable bakDlyOrder, int vchcode, int vchtype, decimal total, bool isProductUpdate)
        {
            // Only lines whose atypeid is not '0000100001' are candidates. The INSERT below uses
            // the same filter, so with no such line nothing is written.
            DataRow[] arrRow = bakDlyOrder.Select("atypeid<>'0000100001'");
            if (arrRow == null || arrRow.Count() == 0)
            {
                return;
            }
            //录入
            string atypeid = "0000200005";
            //商品入库单
            if (dlyndxorder.Rows[0]["VchType"].ToInt32IfNull(0) == (int)EnumOldVchtype.SpRuKuD)
            {
                // When the first dlyndxorder row's VchType is SpRuKuD, the copied line uses
                // account 0000100009 instead of the default 0000200005.
                atypeid = "0000100009";
            }
            // Parameters left on db by earlier calls are cleared before the plain SQL statement. A
            // total of 0 returns after clearing but before any insert.
            db.ClearParam();
            if (total == 0)
            {
                return;
            }
            // The statement copies only the top 1 matching BakDlyOrder line of the source
            // document. It replaces vchcode, atypeId, total and vchtype with this method's
            // arguments, stores the source vchcode and VchType in OrderCode and orderVchType, and
            // stores DlyOrder in OrderDlyCode. For example, vchcode 120, account 0000200005 and
            // total 50.5 give a select of 120, '0000200005', 50.5.
            string sql = string.Format(@"INSERT INTO  [bakdly]  ([vchcode],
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
                                                                        select  top 1 
	                                                                        {0},
	                                                                         '{1}',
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
	                                                                         {2},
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
	                                                                         {3},
	                                                                         [redword],
	                                                                         [unit],
	                                                                         [Pstutas],
	                                                                         [YearPeriod],
                                                                              pgholqty,
	                                                                         pgholInqty,RetailPrice,
                                                                             Blockno,goodsorderID,ProDate,UsefulEndDate,GoodsBatchID,UBarCode,
                                                                             {4},{5},DlyOrder,DeptID from  BakDlyOrder a  where  a.Vchcode={6} and  a.atypeid<>'0000100001'"
            , vchcode,
                atypeid, total, vchtype, dlyndxorder.Rows[0]["vchcode"], dlyndxorder.Rows[0]["VchType"], dlyndxorder.Rows[0]["vchcode"]
            );
            db.ExecSQL(sql);
            // The exception with code -999 is raised only after ExecSQL, so the bakdly line has
            // already been inserted when the caller catches it.
            if (isProductUpdate)
            {
                //然着跳出去
                throw new WMSException(-999, "单据有收/付款信息");
            }
        }
        /// <summary>
        /// NewRow gives a row with bakDlyOrder's schema that is not yet in the table, so the caller
        /// decides whether to add it. The account, unit, period, tax and department values are
        /// copied from bakDlyOrder.Rows[0], so bakDlyOrder needs at least one row.
        /// </summary>
        public virtual DataRow GetDetialRow(IDataBase db, ParamCallBack param, RaldalinProductRelations raldalinProduct, DataRow unitRow, DataTable dlyndxorder, DataTable bakDlyOrder, ParamCallBackDetail item, int vchtype, int shopId)
        {

            DataRow tempDetail = bakDlyOrder.NewRow();
            tempDetail["atypeid"] = bakDlyOrder.Rows[0]["atypeid"];
            tempDetail["btypeid"] = bakDlyOrder.Rows[0]["btypeid"];
            // etypeid is stored as "" when the first row's value converts to an empty string;
            // DBNull converts to "" as well.
            tempDetail["etypeid"] = bakDlyOrder.Rows[0]["etypeid"].ToString().IsNullOrEmpty() ? "" : bakDlyOrder.Rows[0]["etypeid"].ToString();
            // The item's storageNo is resolved to an ERP warehouse through GetErpConfig for this
            // shop. When nothing is found, the ?. operator yields null for KTypeId.
            var erpConfig = new ParamConfig();
            erpConfig.shopId = shopId;
            erpConfig.storageNo = item.storageNo;
            var storage = this.GetErpConfig(db, erpConfig, param.RaldalinConfig);
            tempDetail["ktypeid"] = storage?.KTypeId;
            //调拨出库
            tempDetail["ktypeid2"] = dlyndxorder.Rows[0]["ktypeid2"];
            //补货入库
            if (param.orderTypeCode == EnumUpOrderType.RK_ReplacementOrder.ToString())
            {
                // For RK_ReplacementOrder the warehouse roles swap: the header's ktypeid becomes
                // the line's ktypeid, and the resolved storage goes into ktypeid2.
                tempDetail["ktypeid"] = dlyndxorder.Rows[0]["ktypeid"];
                tempDetail["ktypeid2"] = storage?.KTypeId;
            }

            // The product's ERP id and cost mode come from the product mapping, not from the
            // callback item.
            tempDetail["PtypeId"] = raldalinProduct.ERPType;
            tempDetail["costmode"] = raldalinProduct.CostMode;
            // PjobManCode is 0 unless CostMode is 0 or 4. For example, CostMode 1 gives 0, and
            // CostMode 4 gives IsJobNumber. GetGoodsBatchInfoList reads this column, matched
            // without regard to case, to decide on a stock batch lookup.
            tempDetail["PjobManCode"] = raldalinProduct.CostMode != 0 && raldalinProduct.CostMode != 4 ? 0 : raldalinProduct.IsJobNumber;
            //单位
            tempDetail["UBarCode"] = unitRow["BarCode"];

            // The quantities come from the callback item, while the unit id and barcode come from
            // unitRow's Ordid and BarCode.
            tempDetail["Qty"] = item.qty;
            tempDetail["AssQty"] = item.assQty;
            tempDetail["unit"] = unitRow["Ordid"];
            tempDetail["usedtype"] = bakDlyOrder.Rows[0]["usedtype"];
            tempDetail["period"] = bakDlyOrder.Rows[0]["period"];
            tempDetail["YearPeriod"] = bakDlyOrder.Rows[0]["YearPeriod"];

            //转换系数这个主单带过来并没有清空
            tempDetail["SideQty"] = bakDlyOrder.Rows[0]["SideQty"];

            // These two quantity columns are copied from the first existing line, not recalculated
            // for the new product.
            tempDetail["pgholqty"] = bakDlyOrder.Rows[0]["pgholqty"];
            tempDetail["pgholInqty"] = bakDlyOrder.Rows[0]["pgholInqty"];

            tempDetail["DeptID"] = bakDlyOrder.Rows[0]["DeptID"];
            // Discount is fixed at 1, and tax is copied from the first existing line.
            tempDetail["Discount"] = 1;
            tempDetail["tax"] = bakDlyOrder.Rows[0]["tax"];
            //订单编码(云之家订单对应的编码)

            tempDetail["OrderCode"] = 0;
            //订单类型(云之家订单对应的编码)

            tempDetail["orderVchType"] = 0;
            //订单子信息编码(云之家订单专用)

            tempDetail["OrderDlyCode"] = 0;
            // The prefix is written onto the item object that was passed in, so the caller sees
            // the changed remark. Calling this twice for one item adds the prefix twice.
            item.remark = "回写新增商品 " + item.remark;

            return tempDetail;
        }
        /// <summary>
        /// 添加穿插
        /// </summary>
        /// <param name="db"></param>
        /// <param name="Xw_ndxVsf"></param>
        public virtual bool AddNdxVsf(IDataBase db, DataTable Xw_ndxVsf)
        {
            // Only the first row of Xw_ndxVsf is read. nModi 0, the voucher code and type, and ten
            // value and name pairs are passed, with null values sent as "".
            string procName = "Xw_UpdateXwVsf";

            db.AddInParam("nModi", 0);
            db.AddInParam("nvchcode", Xw_ndxVsf.Rows[0]["Vchcode"]);
            db.AddInParam("nvchtype", Xw_ndxVsf.Rows[0]["vchtype"]);
            db.AddInParam("Xw_Vsf1", Xw_ndxVsf.Rows[0]["Xw_Vsf1"].ToStringIfNull(""));
            db.AddInParam("Xw_Vsf2", Xw_ndxVsf.Rows[0]["Xw_Vsf2"].ToStringIfNull(""));
            db.AddInParam("Xw_Vsf3", Xw_ndxVsf.Rows[0]["Xw_Vsf3"].ToStringIfNull(""));
            db.AddInParam("Xw_Vsf4", Xw_ndxVsf.Rows[0]["Xw_Vsf4"].ToStringIfNull(""));
            db.AddInParam("Xw_Vsf5", Xw_ndxVsf.Rows[0]["Xw_Vsf5"].ToStringIfNull(""));
            db.AddInParam("Xw_Vsf6", Xw_ndxVsf.Rows[0]["Xw_Vsf6"].ToStringIfNull(""));
            db.AddInParam("Xw_Vsf7", Xw_ndxVsf.Rows[0]["Xw_Vsf7"].ToStringIfNull(""));
            db.AddInParam("Xw_Vsf8", Xw_ndxVsf.Rows[0]["Xw_Vsf8"].ToStringIfNull(""));
            db.AddInParam("Xw_Vsf9", Xw_ndxVsf.Rows[0]["Xw_Vsf9"].ToStringIfNull(""));
            db.AddInParam("Xw_Vsf10", Xw_ndxVsf.Rows[0]["Xw_Vsf10"].ToStringIfNull(""));
            db.AddInParam("Xw_Vsf1_name", Xw_ndxVsf.Rows[0]["Xw_Vsf1_name"].ToStringIfNull(""));
            db.AddInParam("Xw_Vsf2_name", Xw_ndxVsf.Rows[0]["Xw_Vsf2_name"].ToStringIfNull(""));
            db.AddInParam("Xw_Vsf3_name", Xw_ndxVsf.Rows[0]["Xw_Vsf3_name"].ToStringIfNull(""));
            db.AddInParam("Xw_Vsf4_name", Xw_ndxVsf.Rows[0]["Xw_Vsf4_name"].ToStringIfNull(""));
            db.AddInParam("Xw_Vsf5_name", Xw_ndxVsf.Rows[0]["Xw_Vsf5_name"].ToStringIfNull(""));
            db.AddInParam("Xw_Vsf6_name", Xw_ndxVsf.Rows[0]["Xw_Vsf6_name"].ToStringIfNull(""));
            db.AddInParam("Xw_Vsf7_name", Xw_ndxVsf.Rows[0]["Xw_Vsf7_name"].ToStringIfNull(""));
            db.AddInParam("Xw_Vsf8_name", Xw_ndxVsf.Rows[0]["Xw_Vsf8_name"].ToStringIfNull(""));
            db.AddInParam("Xw_Vsf9_name", Xw_ndxVsf.Rows[0]["Xw_Vsf9_name"].ToStringIfNull(""));
            db.AddInParam("Xw_Vsf10_name", Xw_ndxVsf.Rows[0]["Xw_Vsf10_name"].ToStringIfNull(""));

            // The result of ExecProc is returned unchanged. The parameters are cleared only when
            // ExecProc returns, so a later call on the same db starts with an empty list.
            bool isSuccess = db.ExecProc(procName);
            db.ClearParam();
            return isSuccess;
        }
        #endregion
    }
}
