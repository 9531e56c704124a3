/*
 * Writes the detail lines of a stock in/out bill into the ERP database, then updates that bill's
 * header row. AddBakDly reads every row of the detail table in the supplied DataSet and builds one
 * string per column, with detailSplitCode before each row's value. It passes all of these strings
 * as parameters to the stored procedure Z_InsertBakdly. It then attaches any serial numbers to the
 * detail IDs the procedure returns, matched by row position. Last, it writes the total, summary
 * and comment into Dlyndx. A returned empty string means success, a returned message means a
 * rejected bill, and a failed procedure throws.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.QueryResult;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V130
{
    public partial class WMS : IWMS
    {
        /// <summary>
        /// 真正执行新增出入库
        /// </summary>
        public virtual string AddBakDly(IDataBase db, int indexId, AddDataParam addDataParam, DataSet addDataSet)
        {
            // Only the emptiness of param.detail is checked here; the rows actually written come
            // from the detail table of addDataSet, not from this list.
            var param = addDataParam.ParamCallBack;
            var list = param.detail;
            var shopId = addDataParam.ShopId;
            // A null or empty detail list returns a message instead of throwing, before any
            // parameter is added to db.
            if (list == null || list.Count < 1)
            {
                return "单据无明细信息！";
            }
            // The voucher type goes to the procedure as one integer for the whole bill, with 0
            // passed as the fallback. It also chooses between the two header updates at the end.
            var vchTypeInt = addDataParam.ErpVchType.ToInt(0);
            // The header table supplies only Summary and Comment from its first row. The detail
            // table supplies every line sent to the procedure.
            var indexTable = addDataSet.Tables[indexTableName];
            var bakDlyTable = addDataSet.Tables[detailTableName];
            // This one flag controls two things. When true, each detail line takes its own "date"
            // column and the header Date is left unchanged. When false, every line and the header
            // take the bill date.
            bool updateBillDate = IsBillDate(param.RaldalinConfig.ExtInfo);

            #region 明细拼接字段集合
            string szRowId = "";
            string ColRowNo = "";
            string atypeid = "";
            string btypeid = "";
            string etypeid = "";
            string ktypeid = "";
            string ktypeid2 = "";
            string kwtypeid = "";
            string ptypeId = "";
            string qty = "";
            string discount = "";
            string discountPrice = "";
            string costTotal = "";
            string costPrice = "";
            string Blockno = "";
            string goodsorderID = "";
            string price = "";
            string total = "";
            string Prodate = "";

            string taxPrice = "";
            string taxTotal = "";
            string comment = "";
            string dtlDate = "";
            string usedtype = "";
            string period = "";
            string taxTotal_total = "";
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
            string dInvoceTotal = ""; //发票金额 出入库时默认传 0
            string szProjectid = "";
            string RetailPrice = "";
            string nHandInputZero = "";
            string nPstatus = "";
            string nVipCardID = "";
            string nPromoVchCode = "";
            string dFeeTotal = ""; //运费金额
            string dstuffTotal = ""; //物料成本
            string dMenTotal = ""; //人工成本
            string dProdureTotal = ""; //制造费用
            string dInPrice = ""; //进价未税单价
            string dInTotal = ""; //进价未税金额
            string SideQty = ""; //辅助数量 出入库时默认传 0
            string pgManCode = ""; //批次管理标识 出入库时默认传 0
            string SnManCode = ""; //序列号管理标识 出入库时默认传 0
            string KwManCode = ""; //货位管理标识 出入库时默认传 0
            string pjobManCode = ""; //批次联动

            string pgholqty = ""; //批次持有量
            string dpgholInqty = ""; //批次持有量进
            string ndlyorder = ""; //出入库排序标识 出入库时默认传 0
            string OrderuniqueID = ""; //订单明细主表的唯一标识
            string UsefulEndDate = ""; //有效期止
            string upNumber = ""; //辅助单位
            string GoodsBatchID = ""; //批次ID
            string szUbarcode = "";
            string AcceptQty = ""; //调拨出库数量 出入库时默认传 0
            string AcceptPgHolQty = ""; //调拨出批次持有量 出入库时默认传 0
            string AcceptPhHolInQty = ""; //调拨入批次持有量 出入库时默认传 0
            string AcceptSideQty = ""; //调拨辅助数量 出入库时默认传 0
            string uniqueID = ""; //唯一标识
            string AssAcceptQty = ""; //调拨辅助数量 出入库时默认传 0
            string sltypeid = "";
            string sltypeid2 = "";
            string prodPrice = ""; //加工出入库单价
            string otherTotal = ""; //其他入库金额
            string backqty = ""; //退货数量
            string fctypeid = ""; //货币类型ID
            string fcrate = ""; //汇率
            string fctotal = ""; //原币金额
            string ProTaxRate = ""; //生产领退料税率
            string ProTaxAmount = ""; //生产领退料税额
            string ProInTaxPrice = ""; //生产退料未税单价
            string ProInTaxTotal = ""; //生产退料未税金额
            #endregion
            // Zero-based position of the current detail row. It is sent as the row number and used
            // as the key in serialNoDict, so a result row can later be matched back to its detail
            // row.
            int i = 0;

            // Holds serial number data by detail row index. Only rows with a non-empty SnNo get an
            // entry, so the keys can have gaps.
            var serialNoDict = new Dictionary<int, GoodsSerialNoQuery>();
            decimal priceTotal = 0;
            // Every string below starts empty and gains the separator before each value, so each
            // one begins with the separator. For example, two rows with Qty 3 and 5 give
            // separator, 3, separator, 5. The strings stay position-aligned only because every row
            // appends to every one of them.
            foreach (var row in bakDlyTable.Select())
            {
                Blockno = Blockno + detailSplitCode + row["Blockno"].ToString();
                Prodate = Prodate + detailSplitCode + row["Prodate"].ToString();
                UsefulEndDate = UsefulEndDate + detailSplitCode + row["UsefulEndDate"].ToString();
                GoodsBatchID = GoodsBatchID + detailSplitCode + row["GoodsBatchID"].ToString();
                // An empty goodsorderID is sent as "0" so the position for that row still holds a
                // number.
                goodsorderID = goodsorderID + detailSplitCode + (row["goodsorderID"].ToString().IsNullOrEmpty() ? "0" : row["goodsorderID"]);

                // szRowId and ColRowNo carry the same index value for each row.
                szRowId = szRowId + detailSplitCode + i.ToString();
                ColRowNo = ColRowNo + detailSplitCode + i.ToString();
                atypeid = atypeid + detailSplitCode + row["atypeid"].ToString();
                btypeid = btypeid + detailSplitCode + row["btypeid"].ToString();
                etypeid = etypeid + detailSplitCode + row["etypeid"].ToString();
                ktypeid = ktypeid + detailSplitCode + row["ktypeid"].ToString();
                ktypeid2 = ktypeid2 + detailSplitCode + row["ktypeid2"].ToString();
                kwtypeid = kwtypeid + detailSplitCode + row["kwtypeid"].ToString();
                ptypeId = ptypeId + detailSplitCode + row["PtypeId"].ToString();
                qty = qty + detailSplitCode + row["Qty"].ToString();
                discount = discount + detailSplitCode + row["discount"].ToString();
                // A database null in a DataRow reads as DBNull, not as null, so the
                // null-conditional does not trigger. DBNull converts to an empty string, which
                // leaves an empty slot between separators.
                discountPrice = discountPrice + detailSplitCode + row["DiscountPrice"]?.ToString();
                costTotal = costTotal + detailSplitCode + row["CostTotal"]?.ToString();
                costPrice = costPrice + detailSplitCode + row["CostPrice"]?.ToString();

                price = price + detailSplitCode + row["Price"]?.ToString();
                total = total + detailSplitCode + row["total"]?.ToString();
                comment = comment + detailSplitCode + row["Comment"]?.ToString();
                // With updateBillDate the row's own date is used. Otherwise the bill date is used,
                // formatted by ToDateStr with the current time passed as its fallback.
                dtlDate = dtlDate + detailSplitCode + ((updateBillDate ? row["date"] : param.billDate.ToDateStr(System.DateTime.Now))?.ToString());
                usedtype = usedtype + detailSplitCode + row["usedtype"]?.ToString();
                period = period + detailSplitCode + row["period"]?.ToString();
                taxPrice = taxPrice + detailSplitCode + row["TaxPrice"]?.ToString();
                taxTotal = taxTotal + detailSplitCode + row["TaxTotal"]?.ToString();
                taxTotal_total = taxTotal_total + detailSplitCode + row["Tax_total"]?.ToString();
                tax = tax + detailSplitCode + row["tax"]?.ToString();
                discounttotal = discounttotal + detailSplitCode + row["discounttotal"]?.ToString();
                dAssQty = dAssQty + detailSplitCode + row["AssQty"]?.ToString();
                dAssPrice = dAssPrice + detailSplitCode + row["AssPrice"]?.ToString();
                dAssDiscountPrice = dAssDiscountPrice + detailSplitCode + row["AssDiscountPrice"]?.ToString();

                dAssTaxPrice = dAssTaxPrice + detailSplitCode + row["AssTaxPrice"]?.ToString();
                dUnitRate = dUnitRate + detailSplitCode + row["UnitRate"]?.ToString();
                nCostMode = nCostMode + detailSplitCode + row["CostMode"]?.ToString();
                unit = unit + detailSplitCode + row["unit"]?.ToString();
                nOrderDlyCode = nOrderDlyCode + detailSplitCode + row["OrderDlyCode"]?.ToString();
                nOrderCode = nOrderCode + detailSplitCode + row["OrderCode"]?.ToString();
                nOrderVchtype = nOrderVchtype + detailSplitCode + row["OrderVchtype"]?.ToString();
                // Columns fed a literal "0" send zero for every row; the row data is not read for
                // them.
                dInvoceTotal = dInvoceTotal + detailSplitCode + "0";
                szProjectid = szProjectid + detailSplitCode + row["Projectid"]?.ToString();
                RetailPrice = RetailPrice + detailSplitCode + "0";
                nHandInputZero = nHandInputZero + detailSplitCode + "0";
                nPstatus = nPstatus + detailSplitCode + row["PStutas"]?.ToString();
                nVipCardID = nVipCardID + detailSplitCode + row["VipCardID"].ToString();
                nPromoVchCode = nPromoVchCode + detailSplitCode + row["PromoVchCode"].ToString();
                dFeeTotal = dFeeTotal + detailSplitCode + row["FeeTotal"].ToString();
                dstuffTotal = dstuffTotal + detailSplitCode + row["stuffTotal"].ToString();
                dMenTotal = dMenTotal + detailSplitCode + row["MenTotal"].ToString();
                dProdureTotal = dProdureTotal + detailSplitCode + row["ProdureTotal"].ToString();
                dInPrice = dInPrice + detailSplitCode + row["InPrice"].ToString();
                dInTotal = dInTotal + detailSplitCode + row["InTotal"].ToString();
                SideQty = SideQty + detailSplitCode + "0";
                pgManCode = pgManCode + detailSplitCode + "0";
                SnManCode = SnManCode + detailSplitCode + "0";
                KwManCode = KwManCode + detailSplitCode + "0";
                // The row's PJobManCode is sent only when CostMode is 0 or 4; any other cost mode
                // sends 0. For example, CostMode 2 gives 0, while CostMode 4 with PJobManCode 1
                // gives 1.
                pjobManCode += detailSplitCode + ((row["CostMode"].ToInt32IfNull(0) != 0 && row["CostMode"].ToInt32IfNull(0) != 4) ? 0 : row["PJobManCode"])?.ToString();
                pgholqty = pgholqty + detailSplitCode + row["pgholqty"].ToString();
                dpgholInqty = dpgholInqty + detailSplitCode + row["pgholInqty"].ToString();
                ndlyorder += detailSplitCode + "0";
                // Columns read through GetRowValue pass a default as the second argument. Direct
                // indexer reads such as row["fctypeid"] throw ArgumentException if the table has
                // no such column.
                OrderuniqueID = OrderuniqueID + detailSplitCode + WMS.GetRowValue(row, "OrderuniqueID", "00000000-0000-0000-0000-000000000000")?.ToString();
                upNumber = upNumber + detailSplitCode + WMS.GetRowValue(row, "upNumber", 0)?.ToString();
                // Only the separator is appended, so the procedure receives an empty barcode at
                // each row's position.
                szUbarcode = szUbarcode + detailSplitCode;
                AcceptQty = AcceptQty + detailSplitCode + "0";
                AcceptPgHolQty = AcceptPgHolQty + detailSplitCode + "0";
                AcceptPhHolInQty = AcceptPhHolInQty + detailSplitCode + "0";
                AcceptSideQty = AcceptSideQty + detailSplitCode + "0";
                uniqueID = uniqueID + detailSplitCode + WMS.GetRowValue(row, "uniqueID", "00000000-0000-0000-0000-000000000000")?.ToString();
                AssAcceptQty = AssAcceptQty + detailSplitCode + "0";
                sltypeid = sltypeid + detailSplitCode + row["sltypeid"].ToString();
                sltypeid2 = sltypeid2 + detailSplitCode + row["sltypeid2"].ToString();
                prodPrice = prodPrice + detailSplitCode + WMS.GetRowValue(row, "prodPrice", 0)?.ToString();
                otherTotal = otherTotal + detailSplitCode + WMS.GetRowValue(row, "otherTotal", 0)?.ToString();
                backqty = backqty + detailSplitCode + WMS.GetRowValue(row, "backqty", 0)?.ToString();
                fctypeid = fctypeid + detailSplitCode + row["fctypeid"].ToString();
                fcrate = fcrate + detailSplitCode + row["fcrate"].ToString();
                fctotal = fctotal + detailSplitCode + row["fctotal"]?.ToString();
                ProTaxRate = ProTaxRate + detailSplitCode + WMS.GetRowValue(row, "ProTaxRate", 0)?.ToString();
                ProTaxAmount = ProTaxAmount + detailSplitCode + "0";
                ProInTaxPrice = ProInTaxPrice + detailSplitCode + "0";
                ProInTaxTotal = ProInTaxTotal + detailSplitCode + "0";

                // Each row adds one amount to the header total. It uses Tax_total if that is
                // non-zero, otherwise discounttotal if that is non-zero, otherwise Total. For
                // example, Tax_total 0, discounttotal 90 and Total 100 add 90.
                priceTotal += (row["Tax_total"].ToDecimalIfNull(0) == 0 ? (row["discounttotal"].ToDecimalIfNull(0) == 0 ? row["Total"].ToDecimalIfNull(0) : row["discounttotal"].ToDecimalIfNull(0)) : row["Tax_total"].ToDecimalIfNull(0));
                // Serial numbers are handled only when the table has an SnNo column and this row's
                // value is non-empty. The comma-separated numbers become a list, keyed by this
                // row's index.
                if (row.Table.Columns.Contains("SnNo") && !row["SnNo"].ToString().IsNullOrEmpty())
                {
                    // BillDetialId is not known yet. It is filled in after the procedure returns
                    // the IDs of the inserted detail rows.
                    GoodsSerialNoQuery snModel = SetSnBakdly(row["PtypeId"].ToString(), row["KtypeId"].ToString(), row["Btypeid"].ToString(), indexId, 0, 0, param.billDate, row["SnNo"].ToString().Split(',').ToList());
                    serialNoDict.Add(i, snModel);
                }
                i++;
            }
            // vchcode ties every detail row to the header record identified by indexId.
            db.AddInParam("szRowId", szRowId);
            db.AddInParam("vchcode", indexId);
            db.AddInParam("ColRowNo", ColRowNo);
            db.AddInParam("atypeid", atypeid);
            db.AddInParam("btypeid", btypeid);
            db.AddInParam("etypeid", etypeid);
            db.AddInParam("ktypeid", ktypeid);
            db.AddInParam("ktypeid2", ktypeid2);
            db.AddInParam("kwtypeid", kwtypeid);
            // The limit applies to the whole joined string, separators included. When it is
            // exceeded, the method returns a message and the procedure is never called, so no
            // detail row is written.
            if (ptypeId.Length > 7500)
            {
                return string.Format("商品ptypeid长度{0}超出ERP明细保存最大长度", ptypeId.Length);
            }
            db.AddInParam("PtypeId", ptypeId);
            db.AddInParam("Qty", qty);
            db.AddInParam("discount", discount);
            db.AddInParam("DiscountPrice", discountPrice);
            db.AddInParam("CostTotal", costTotal);
            db.AddInParam("CostPrice", costPrice);
            db.AddInParam("Blockno", Blockno);
            db.AddInParam("goodsorderID", goodsorderID);
            db.AddInParam("Price", price);
            db.AddInParam("total", total);
            db.AddInParam("Prodate", Prodate);

            db.AddInParam("TaxPrice", taxPrice);
            db.AddInParam("TaxTotal", taxTotal);
            db.AddInParam("Comment", comment);
            db.AddInParam("date", dtlDate);
            db.AddInParam("usedtype", usedtype);
            db.AddInParam("period", period);
            db.AddInParam("Tax_total", taxTotal_total);
            db.AddInParam("tax", tax);
            db.AddInParam("discounttotal", discounttotal);
            db.AddInParam("dAssQty", dAssQty);
            db.AddInParam("dAssPrice", dAssPrice);
            db.AddInParam("dAssDiscountPrice", dAssDiscountPrice);
            db.AddInParam("dAssTaxPrice", dAssTaxPrice);
            db.AddInParam("dUnitRate", dUnitRate);
            // Unlike the joined strings, vchtype is a single value for the whole bill.
            db.AddInParam("vchtype", vchTypeInt);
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
            db.AddInParam("PjobManCode", pjobManCode);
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
            // The return parameter must be added before the procedure runs so that GetReturnValue
            // can read the procedure's status afterwards.
            db.AddReturnParam();
            DataTable dt = db.GetDataTableByProc("Z_InsertBakdly");
            // A negative status is treated as a failed save and thrown, not returned as a message,
            // so the caller cannot mistake it for a rejected bill.
            if (db.GetReturnValue<int>() < 0)
            {
                throw new WMSException(-2, "单据明细保存失败");
            }
            // Serial numbers are saved only when the procedure returned a result set with rows and
            // at least one detail row had SnNo.
            if (dt != null && dt.Rows.Count > 0 && serialNoDict != null && serialNoDict.Count > 0)
            {
                List<GoodsSerialNoQuery> modelList = new List<GoodsSerialNoQuery>();
                foreach (var item in serialNoDict)
                {
                    // The dictionary key is the detail row's position, used to index the result
                    // rows. This only works when the procedure returns one row per detail line, in
                    // input order. For example, key 2 takes the first column of the third result
                    // row as the detail ID.
                    serialNoDict[item.Key].BillDetialId = dt.Rows[item.Key][0].ToString();
                    modelList.Add(serialNoDict[item.Key]);
                }
                // The serial records are written through the same db object right after the detail
                // insert.
                AddSnBakdly(db, modelList);
            }
            #region 更新单据主表金额、摘要及备注

            // strdate stays empty when each line keeps its own date, so the header Date is not
            // touched. Otherwise it becomes a "Date='...'," fragment placed before Total in the
            // SET clause.
            string strdate = "";
            if (!updateBillDate)
            {
                strdate = "Date='" + param.billDate.ToDateStr(System.DateTime.Now)?.Replace("'", "''") + "',";
            }
            // Single quotes are doubled because the summary and comment are placed directly into
            // the SQL text. The header table must have at least one row, or Rows[0] throws.
            string summaryText = indexTable.Rows[0]["Summary"].ToString().Replace("'", "''");
            string commentText = indexTable.Rows[0]["Comment"].ToString().Replace("'", "''");
            // For this voucher type, the header total is taken from the rows just saved, summing
            // BakDly.total where usedtype is 2, instead of from priceTotal. If no such row exists,
            // the join matches nothing, and Date, Total, summary and Comment all stay unchanged.
            if (addDataParam.ErpVchType.ToInt(0) == DisAndAssVchtype)
            {
                db.ExecSQL($@"update Dlyndx  set {strdate}Total=b.total,fctotal=b.total,summary='{summaryText}',Comment='{commentText}' from Dlyndx a,(select vchcode, sum(total) as total from BakDly where vchcode={indexId} and usedtype=2 group by vchcode) b where a.Vchcode=b.Vchcode and a.Vchcode={indexId};");
            }
            else
            {
                // The same priceTotal goes into both Total and fctotal, and indexId limits the
                // update to this bill's header.
                db.ExecSQL($@"update Dlyndx set {strdate}Total={priceTotal},fctotal={priceTotal},summary='{summaryText}',Comment='{commentText}' where vchcode={indexId};");
            }
            #endregion
            // An empty string is the success result; any other returned text is a message
            // explaining why the bill was not saved.
            return string.Empty;
        }
    }
}
