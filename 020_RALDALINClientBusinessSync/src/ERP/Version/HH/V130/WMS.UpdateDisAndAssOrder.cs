/*
 * Replaces the placeholder detail rows of one voucher, identified by vchcode and DisAndAssVchtype,
 * with rows built from a callback's detail lines. First it collects the ptypeid values of the
 * placeholder rows and loads their units. Then it deletes those placeholder rows from bakdly,
 * inserts one bakdly row per callback line and batch, and finally recomputes the header Total in
 * Dlyndx. Each callback line is matched against the in-memory bakDlyOrder rows, which still hold
 * the deleted placeholders, so their columns supply values the callback lacks. The method returns
 * an empty string on success and a non-empty message at the first failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using RALDALIN.SDK.SELDAZO;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;

using RALDALIN.SDK.HH;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V130
{
    public partial class WMS : IWMS
    {

        /// <summary>
        /// 更新装配领用单
        /// </summary>
        public virtual string updateDisAndAssOrder(IDataBase db, DataTable dlyndxorder, DataTable bakDlyOrder, ParamCallBack param, int vchcode, int shopId, int usedtype)
        {
            // An empty detail list is rejected before any SQL runs, so nothing is deleted for a
            // callback with no lines.
            if (param.detail.Count <= 0)
            {
                return "请传入单据明细";

            }
            // bakDlyOrder holds the placeholder rows. Every later match, and every column not
            // taken from the callback, comes from it, so an empty table ends the call here.
            if (bakDlyOrder == null || bakDlyOrder.Rows.Count < 1)
            {
                return "未找到单据明细";
            }
            //获取订单明细
            List<ParamCallBackDetail> listDetail = param.detail;
            // Only rows with this fixed atypeid are treated as placeholders. Their ptypeids scope
            // both the unit lookup and the delete below.
            DataRow[] detailrows = bakDlyOrder.Select(" atypeid='0000100001'");
            var ptypelist = new List<string>();
            foreach (DataRow item in detailrows)
            {
                if (!ptypelist.Contains(item["ptypeid"]))
                {
                    ptypelist.Add(item["ptypeid"].ToString());
                }
            }
            //获取单位表
            DataTable dtUnit = SyncFactory.GetProduct(shopId.ToString()).GetProductUnitByPtypeId(db, ptypelist.ToJoinSqlString());
            if (dtUnit == null || dtUnit.Rows.Count == 0)
            {
                return "未找到商品的单位信息";
            }
            //变量声明

            string msg = "";
            //先删除物资转换的占位明细
            msg = string.Format(@"delete [bakdly] where vchcode={0} and vchtype={1} and usedtype={2} and PtypeId in ({3}) and atypeid='0000100001';", vchcode, DisAndAssVchtype, usedtype, ptypelist.ToJoinSqlString());
            // The placeholder rows are deleted before any insert. bakDlyOrder is a disconnected
            // DataTable, so its rows stay available in memory for the matching done afterwards.
            db.ExecSQL(msg);
            //生成表体

            msg = @"INSERT INTO  [bakdly] 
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
                                                                             OrderCode,orderVchType,OrderDlyCode,DeptID,fctotal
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
                                                                             @OrderCode,@orderVchType,@OrderDlyCode,@DeptID,@fctotal
                                                                        );select @@IDENTITY;";
            #region 更新订单明细
            // Dlyndxrow ends up holding the placeholder row chosen for the current callback line.
            // Most columns of the inserted row are copied from it.
            DataRow Dlyndxrow = null;
            //用于判断仓库
            RaldalinStorageRelations raldalinRals = new RaldalinStorageRelations();
            // This reads the first header row, so dlyndxorder must contain at least one row or
            // this line throws. Its ktypeid is the starting warehouse that later lines are
            // compared against.
            raldalinRals.ERPType = dlyndxorder.Rows[0]["ktypeid"].ToString();
            ParamConfig paramConfig = new ParamConfig();
            paramConfig.shopId = shopId;

            SyncFactory.GetStock(shopId.ToString());
            // Ps is written to PStutas and used in the matching filters. It is only reassigned
            // when usedtype is 2, so for other usedtype values it stays 0.
            int Ps = 0;
            List<GoodsBatchQuery> getbathList = new List<GoodsBatchQuery>();
            string bakdComment = "";
            foreach (var r in listDetail)
            {
                // When usedtype is 2, a line that GoodsIsGift flags as a gift gets PStutas 1. Such
                // rows are then left out of the header total at the end.
                if (usedtype == 2)
                {
                    Ps = GoodsIsGift(r.goodsStatus) ? 1 : 0;
                }
                // detailrows is reset for each line, so matches from the previous line never leak
                // into this one.
                detailrows = null;
                if (!r.erpdetailId.IsNullOrWhiteSpace())
                {
                    //HH 形态转换/拆分的出入库的bakdly先建的占位分录 对应的jxcdetailid为原始出库的物资的子订单据明细id， 现在要根据erpdetailId找到占位分录中对应的条目
                    detailrows = bakDlyOrder.Select(string.Format("DlyOrder='{0}' and pusercode='{1}' and PStutas={2}", EscapeFilterValue(r.erpdetailId), EscapeFilterValue(r.skuNo), Ps));
                }
                // detailrows is cleared for each line, so a line without erpdetailId falls back
                // to the SKU match.
                if (detailrows == null || detailrows.Count() <= 0)
                {
                    // This is the second match attempt, by SKU, optional batch and PStutas. For
                    // example, skuNo A1, batchNumber B7 and Ps 0 give "pusercode='A1' and
                    // Blockno='B7' and PStutas=0". With an empty batch the filter becomes
                    // "pusercode='A1' and PStutas=0".
                    detailrows = bakDlyOrder.Select("pusercode='" + EscapeFilterValue(r.skuNo) + "'" + string.Format("{0} and PStutas={1}", (r.batchNumber.IsNullOrEmpty() ? "" : " and Blockno='" + EscapeFilterValue(r.batchNumber) + "'"), Ps));
                }
                //先不校验商品
                if (detailrows == null || detailrows.Count() <= 0)
                {
                    // The last attempt matches on the SKU alone and ignores batch and PStutas. It
                    // can therefore pick a placeholder with a different status or batch.
                    detailrows = bakDlyOrder.Select("pusercode='" + EscapeFilterValue(r.skuNo) + "'");
                }
                if (detailrows == null || detailrows.Count() <= 0)
                {
                    // When no placeholder matches, the method returns at once. By this point the
                    // inserts for earlier lines have already been executed.
                    return ("明细中找不到商品编号:" + r.skuNo);
                }


                // The unit is resolved for this single line against the ptypeid of the first
                // matched row.
                var unitRow = GetUnit(detailrows[0]["ptypeid"].ToString(), dtUnit, new List<ParamCallBackDetail>() { r });

                // Among the matched placeholders, the one whose SaleUnitName equals the resolved
                // Unit1 is preferred. Otherwise the first match is used.
                Dlyndxrow = detailrows.Where(p => p["SaleUnitName"].ToString() == unitRow["Unit1"].ToString()).FirstOrDefault();

                if (Dlyndxrow == null)
                {
                    Dlyndxrow = detailrows[0];    //假如未在原单子中找到与订单明细单位同名的数量，以主单位传过去
                }
                #region 判断该明细行是否需要换库
                // A line without its own warehouse inherits the header's storageNo. This
                // assignment writes back into the callback object.
                r.storageNo = r.storageNo.IsNullOrEmpty() ? param.storageNo : r.storageNo;
                // A warehouse lookup is triggered by a line warehouse different from the header's,
                // from the placeholder row's kusercode, or from the warehouse currently mapped.
                // raldalinRals.ERPType carries over to later lines, so it only changes when this
                // condition fires.
                if (r.storageNo != param.storageNo || r.storageNo != Dlyndxrow["kusercode"].ToString() || raldalinRals.ERPType != Dlyndxrow["ktypeid"].ToString())
                {
                    // The lookup is given the line warehouse and the placeholder's ktypeid. The
                    // KTypeId it returns becomes the ktypeid for this insert and for later lines
                    // until the condition fires again.
                    paramConfig.shopId = shopId;
                    paramConfig.storageNo = r.storageNo;
                    paramConfig.erpBillKtypeId = Dlyndxrow["ktypeid"].ToString();
                    var erpconfig = GetErpConfig(db, paramConfig, param.RaldalinConfig);
                    raldalinRals.ERPType = erpconfig.KTypeId;

                }
                #endregion

                // The batch list is rebuilt for every line. Each entry produces one inserted row.
                getbathList.Clear();
                // When PJobManCode is 1, GetGoodsBatchInfoList supplies the batches and their
                // quantities. Otherwise a single entry copies the placeholder's batch fields and
                // takes the whole line quantity.
                if (Dlyndxrow["PJobManCode"].ToInt32IfNull() == 1)
                {
                    getbathList = GetGoodsBatchInfoList(db, shopId, Dlyndxrow, param.orderTypeCode, DisAndAssVchtype, r);
                }
                else
                {
                    getbathList.Add(new GoodsBatchQuery()
                    {
                        JobNumber = Dlyndxrow["Blockno"].ToString(),
                        OutFactoryDate = Dlyndxrow["ProDate"].ToString(),
                        UsefulEndDate = Dlyndxrow["UsefulEndDate"].ToString(),
                        GoodsOrderID = Dlyndxrow["goodsorderID"].ToStringIfNull(),
                        GoodsBatchID = Dlyndxrow["GoodsBatchID"].ToStringIfNull(),
                        ptypeId = Dlyndxrow["ptypeId"].ToStringIfNull(),
                        ktypeId = Dlyndxrow["ktypeId"].ToStringIfNull(),
                        qty = r.qty.ToDecimalIfNull()
                    });
                }
                // The serial-number cursor restarts at zero for each callback line and advances
                // across that line's batches.
                int snOffset = 0;
                foreach (var item in getbathList)
                {
                    
                    // Every row inserted for a line gets that line's remark as its comment.
                    bakdComment = r.remark;
                    //分单处理下用相同的批次+仓库生成多个订单行的情况
                    if (Dlyndxrow["PJobManCode"].ToInt32IfNull() == 1)
                    {
                        // When a batch quantity differs from the quantity currently on r, the line
                        // is rewritten to that quantity in its base unit, with assUnit set to unit
                        // and unitRate set to 1. The unit row is then re-resolved so the tax
                        // helper prices only this batch. Because r is mutated, the next batch is
                        // compared with the previous batch's quantity. For a line of 10 split into
                        // 5 and 5, the first batch rewrites r.qty to 5 and the second leaves it
                        // unchanged.
                        if (!item.qty.Equals(r.qty.ToDecimalIfNull()))
                        {
                            r.qty = item.qty.ToString();
                            r.assQty = item.qty.ToString();
                            r.assUnit = r.unit;
                            r.unitRate = "1";
                            unitRow = GetUnit(Dlyndxrow["ptypeid"].ToString(), dtUnit, new List<ParamCallBackDetail>() { r });
                        }
                    }
                    // The helper derives quantity, prices, discount, tax and the unit figures from
                    // the line, the placeholder row, the unit row and Ps. The parameters below are
                    // taken from it.
                    HHOrderTaxHelper ordertaxHelper = HHOrderTaxHelper.GetBackTaxHelper(db, shopId, r, Dlyndxrow, unitRow, Ps);
                    // These named parameters bind to the @-placeholders of the insert statement
                    // held in msg. The names must stay in step with that statement.
                    db.AddInParam("goodsorderID", item.GoodsOrderID);
                    db.AddInParam("Blockno", item.JobNumber);
                    db.AddInParam("ProDate", item.OutFactoryDate);
                    db.AddInParam("UsefulEndDate", item.UsefulEndDate);
                    db.AddInParam("GoodsBatchID", item.GoodsBatchID);
                    db.AddInParam("vchcode", vchcode);
                    db.AddInParam("atypeid", Dlyndxrow["atypeid"]);
                    db.AddInParam("btypeid", Dlyndxrow["btypeid"]);
                    db.AddInParam("etypeid", Dlyndxrow["etypeid"].ToString().IsNullOrEmpty() ? "" : Dlyndxrow["etypeid"].ToString());
                    // The warehouse comes from the mapped raldalinRals.ERPType rather than from
                    // the placeholder row.
                    db.AddInParam("ktypeid", raldalinRals.ERPType);
                    db.AddInParam("ktypeid2", Dlyndxrow["ktypeid2"]);
                    db.AddInParam("PtypeId", Dlyndxrow["PtypeId"]);
                    db.AddInParam("UBarCode", Dlyndxrow["UBarCode"]);
                    db.AddInParam("Qty", ordertaxHelper.qty);

                    db.AddInParam("discount", ordertaxHelper.disCount);
                    db.AddInParam("DiscountPrice", ordertaxHelper.disPrice);
                    // Cost total and cost price are written as zero on every inserted row.
                    db.AddInParam("CostTotal", 0);
                    db.AddInParam("CostPrice", 0);
                    db.AddInParam("Price", ordertaxHelper.Price);
                    db.AddInParam("total", ordertaxHelper.Money);
                    db.AddInParam("TaxPrice", ordertaxHelper.TaxedPrice);
                    db.AddInParam("TaxTotal", ordertaxHelper.TaxMoney);
                    db.AddInParam("Tax_total", ordertaxHelper.TaxedMoney);
                    db.AddInParam("tax", ordertaxHelper.tax);
                    // The remark is passed through SubOrderCommentLength with a limit of 255
                    // before it is stored.
                    db.AddInParam("Comment", OrderImportUtil.SubOrderCommentLength(bakdComment, 255));
                    // The row date is the callback's bill date in yyyy-MM-dd form, not a date from
                    // the placeholder.
                    db.AddInParam("date", param.billDate.ToString("yyyy-MM-dd"));
                    db.AddInParam("usedtype", Dlyndxrow["usedtype"]);
                    db.AddInParam("period", Dlyndxrow["period"]);
                    db.AddInParam("discounttotal", ordertaxHelper.disMoney);
                    db.AddInParam("dAssQty", ordertaxHelper.MQty);
                    db.AddInParam("dAssPrice", ordertaxHelper.MPrice);
                    db.AddInParam("dAssDiscountPrice", ordertaxHelper.MdisPrice);
                    db.AddInParam("dAssTaxPrice", ordertaxHelper.MTaxedPrice);
                    db.AddInParam("dUnitRate", ordertaxHelper.unitRate);
                    db.AddInParam("vchtype", DisAndAssVchtype);
                    db.AddInParam("nCostMode", Dlyndxrow["CostMode"]);
                    db.AddInParam("unit", ordertaxHelper.unitId);
                    // PStutas is written from Ps, not from the matched placeholder. A row matched
                    // by the SKU-only fallback can therefore carry a different status than its
                    // placeholder had.
                    db.AddInParam("PStutas", Ps);
                    db.AddInParam("YearPeriod", Dlyndxrow["YearPeriod"]);
                    db.AddInParam("SideQty", Dlyndxrow["SideQty"]);
                    db.AddInParam("pgholqty", Dlyndxrow["pgholqty"]);
                    db.AddInParam("pgholInqty", Dlyndxrow["pgholInqty"]);
                    db.AddInParam("RetailPrice", ordertaxHelper.RetailPrice);
                    // The order reference fields are always written as 0 here.
                    db.AddInParam("OrderCode", 0); //奇门查询单号用
                    db.AddInParam("orderVchType", 0);
                    db.AddInParam("OrderDlyCode", 0); //奇门备用
                    db.AddInParam("DeptID", Dlyndxrow["DeptID"]);
                    // fctotal receives the same amount as total.
                    db.AddInParam("fctotal", ordertaxHelper.Money);
                    
                    // The insert ends with select @@IDENTITY, so a missing or non-positive
                    // identity is treated as a failed insert and stops the method.
                    if (db.ExecSQLReturnObj(msg).ToInt32IfNull(0) <= 0)
                    {
                        return ("导入订单明细失败【" + r.skuName + "】");
                    }
                    if (r.serialNo != null && r.serialNo.Count > 0)
                    {

                        // Each batch takes the next serial numbers, as many as its quantity. The
                        // (int) cast drops any fraction of the quantity.
                        var batchSn = r.serialNo.Skip(snOffset).Take((int)item.qty).ToList();
                        snOffset += (int)item.qty;
                        // The serial record uses the placeholder's btypeid and a flag of 1 only
                        // when usedtype is 1. It is stored through AddSnBakdly as a one-item list.
                        var bdSN = SetSnBakdly(db, Dlyndxrow["btypeid"].ToString(), vchcode, usedtype == 1 ? 1 : 0, 0, param.billDate, batchSn, item);
                        AddSnBakdly(db, new List<GoodsSerialNoQuery>() { bdSN });
                    }
                }
                #endregion
            }
            // The header Total is recomputed from the bakdly rows of this voucher with the fixed
            // atypeid, a positive price and PStutas 0. Zero-priced rows and PStutas 1 rows do not
            // count toward it.
            if (!db.ExecSQL(string.Format("update Dlyndx set Total=(select SUM(Total) from  bakdly where Vchcode={0} and atypeid='0000100001' and price>0 and PStutas=0 )  where vchcode={1} and vchtype={2}", vchcode, vchcode, DisAndAssVchtype)))
            {
                return "单据回写失败 【" + param.ERPBillNo + "】";
            }
            // An empty string signals success. Every failure path above returns a non-empty
            // message instead.
            return string.Empty; ;
        }

        /// <summary>
        /// DataTable 筛选表达式中的字符串值转义
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            // Doubling single quotes keeps a value inside a quoted DataTable.Select literal, so a
            // SKU written A'B becomes A''B. A null value yields an empty string, which then
            // matches only empty column values.
            return value == null ? string.Empty : value.Replace("'", "''");
        }
    }
}
