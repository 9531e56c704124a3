/*
 * Builds a draft bill with Vchtype 184 from a callback payload and submits it through a stored
 * procedure. It does this by overriding two steps of T9V210.WMS. AddWWWGYSD reads a source header
 * row and a detail table from the supplied DataSet. It then calls GetDetialXml, which turns each
 * callback line into a detail Record, adds linked component Records, and sums the taxed line
 * amounts. The header XML is built afterwards because its totals need that sum. Both XML strings
 * go to P_Bill_Draft_ConsignCheckaccept, and its return value is passed back to the caller.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using System;
using System.Linq;
using System.Xml;
using RALDALIN.SDK.SymeVia;
using RALDALIN.SDK.AlneRix;
using RALDALIN.Client.Infrastructure.Extension;
using System.Data;
using System.Collections.Concurrent;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV210;
using RALDALIN.Client.Business.Sync.CustomEx;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V240
{
    public class WMS : T9V210.WMS
    {
        /// <summary>
        /// The dataSet must hold the source header in table 0 and its detail lines in table 1.
        /// billNumber becomes the header Number. param supplies the bill date, the remark, the
        /// stock KTypeId and the callback lines. Every record in both XML documents is written with
        /// Vchcode 0 and Vchtype 184.
        /// </summary>
        protected override int AddWWWGYSD(IDataBase db, int shopId, ParamCallBack param, string billNumber, DataSet dataSet)
        {
            string sbilldate = param.billDate;
            DateTime billdate = new DateTime();
            // billDate is converted with new DateTime() as the fallback value and then formatted
            // as yyyy-MM-dd. That one string is stamped on the header and on every detail record.
            billdate = sbilldate.ToDateTimeIfNull(billdate);
            String Date = billdate.ToString("yyyy-MM-dd");
            // Only the first row of table 0 is read, so table 0 must have at least one row or
            // Rows[0] throws. Table 1 is searched by GetDetialXml using Dlyorder, skuNo, Usedtype
            // and UniqueCode.
            var rowIndex = dataSet.Tables[0].Rows[0];
            var detialTable = dataSet.Tables[1];
            // Period is computed once and reused for the header and for every detail record, so
            // all of them share the same accounting period string.
            String Period = new Order().getPeriod();
            decimal total;

            XmlDocument DlyXML = new XmlDocument();
            // Detail building runs first because it fills DlyXML and produces total through the
            // out parameter, which the header attributes below need. If any callback line has no
            // matching source row, it throws here and nothing is submitted.
            GetDetialXml(db, param, Date, rowIndex, detialTable, Period, DlyXML, out total);
            XmlDocument NdxXML = new XmlDocument();
            XmlElement Root_NdxXML = NdxXML.CreateElement("Root");
            XmlElement Record_NdxXML = NdxXML.CreateElement("Record");
            Record_NdxXML.SetAttribute("Vchcode", "0");
            Record_NdxXML.SetAttribute("Vchtype", 184.ToString());
            Record_NdxXML.SetAttribute("Date", Date);
            Record_NdxXML.SetAttribute("Number", billNumber);
            // The inherited strBackAddRemark is put in front of the callback remark, and the
            // combined text is passed to SubOrderCommentLength with a 255 limit.
            Record_NdxXML.SetAttribute("Summary", OrderImportUtil.SubOrderCommentLength(strBackAddRemark + param.remark, 255));
            Record_NdxXML.SetAttribute("PTypeID", "");
            Record_NdxXML.SetAttribute("BTypeID", rowIndex["BTypeId"].ToString());
            Record_NdxXML.SetAttribute("ETypeID", rowIndex["ETypeId"].ToString());
            Record_NdxXML.SetAttribute("KTypeID", param.raldalinConfigErp.KTypeId);
            Record_NdxXML.SetAttribute("KTypeID2", "");
            Record_NdxXML.SetAttribute("SettleBtypeId", "");
            Record_NdxXML.SetAttribute("MTypeID", "");
            Record_NdxXML.SetAttribute("IfCheck", "000010040800001");
            Record_NdxXML.SetAttribute("DifAtype", "14");
            Record_NdxXML.SetAttribute("Period", Period);
            Record_NdxXML.SetAttribute("RedWord", "F");
            Record_NdxXML.SetAttribute("RedOld", "F");
            Record_NdxXML.SetAttribute("InputNo", rowIndex["InputNo"].ToString());
            Record_NdxXML.SetAttribute("Draft", "1");
            // Total, BillTotal, OriTotal and OriBillTotal all carry the same value. It is the sum
            // of the parent lines' taxed amounts, and component rows add nothing to it.
            Record_NdxXML.SetAttribute("Total", total.ToString());
            Record_NdxXML.SetAttribute("GatheringDate", "");
            Record_NdxXML.SetAttribute("ToDate", "");
            Record_NdxXML.SetAttribute("ProjectID", "");
            Record_NdxXML.SetAttribute("ProjectID2", "");
            Record_NdxXML.SetAttribute("ETypeID2", "");
            // SourceVchcode and SourceVchtype come from the header row and tie the draft to its
            // source bill. Each detail record makes the same link per line through SourceDlyorder.
            Record_NdxXML.SetAttribute("SourceVchcode", rowIndex["Vchcode"].ToString());
            Record_NdxXML.SetAttribute("SourceVchtype", rowIndex["Vchtype"].ToString());
            Record_NdxXML.SetAttribute("SourceDlyorder", "0");
            Record_NdxXML.SetAttribute("SourceTimeStamp", "0");
            Record_NdxXML.SetAttribute("BillTotal", total.ToString());
            Record_NdxXML.SetAttribute("WTypeID", "");
            Record_NdxXML.SetAttribute("Compact", "");
            Record_NdxXML.SetAttribute("UserDefined01", "");
            Record_NdxXML.SetAttribute("UserDefined02", "");
            Record_NdxXML.SetAttribute("UserDefined03", "");
            Record_NdxXML.SetAttribute("UserDefined04", "");
            Record_NdxXML.SetAttribute("UserDefined05", "");
            Record_NdxXML.SetAttribute("UserDefined06", "");
            Record_NdxXML.SetAttribute("UserDefined07", "");
            Record_NdxXML.SetAttribute("UserDefined08", "");
            Record_NdxXML.SetAttribute("UserDefined09", "");
            Record_NdxXML.SetAttribute("UserDefined10", "");
            Record_NdxXML.SetAttribute("UserDefined11", "");
            Record_NdxXML.SetAttribute("UserDefined12", "");
            Record_NdxXML.SetAttribute("UserDefined13", "");
            Record_NdxXML.SetAttribute("UserDefined14", "0");
            Record_NdxXML.SetAttribute("UserDefined15", "0");
            Record_NdxXML.SetAttribute("UserDefined16", "0");
            Record_NdxXML.SetAttribute("MatchQty", "0");
            Record_NdxXML.SetAttribute("AuditLeveal", "0");
            Record_NdxXML.SetAttribute("BTypeID2", "");
            Record_NdxXML.SetAttribute("Appoint", "0");
            Record_NdxXML.SetAttribute("NoteCode", "");
            Record_NdxXML.SetAttribute("isPreARAP", "0");
            Record_NdxXML.SetAttribute("SettleType", "0");
            Record_NdxXML.SetAttribute("CancelType", "0");
            Record_NdxXML.SetAttribute("Acc", "1");
            Record_NdxXML.SetAttribute("BillType", "0");
            Record_NdxXML.SetAttribute("InvoiceNumber", "");
            Record_NdxXML.SetAttribute("SourceVchname", "");
            Record_NdxXML.SetAttribute("SourceNumber", "");
            Record_NdxXML.SetAttribute("PlanVchType", "");
            Record_NdxXML.SetAttribute("DateBegin", "");
            Record_NdxXML.SetAttribute("DateEnd", "");
            Record_NdxXML.SetAttribute("ManHour", "0");
            Record_NdxXML.SetAttribute("Leveal", "0");
            Record_NdxXML.SetAttribute("NormCost", "0");
            Record_NdxXML.SetAttribute("NormCost", "0");
            Record_NdxXML.SetAttribute("ProcessTypeID", "");
            Record_NdxXML.SetAttribute("NextProcessTypeID", "");
            Record_NdxXML.SetAttribute("CloseDate", "");
            Record_NdxXML.SetAttribute("ModifyPerson", rowIndex["InputNo"].ToString());
            Record_NdxXML.SetAttribute("ModifyPersonID", rowIndex["EtypeId"].ToString());
            // LogOnDate uses the machine's current date, not the bill date parsed above.
            Record_NdxXML.SetAttribute("LogOnDate", DateTime.Now.ToString("yyyy-MM-dd"));
            Record_NdxXML.SetAttribute("ProduceType", "0");
            Record_NdxXML.SetAttribute("ATypeID", "000010040800001");
            Record_NdxXML.SetAttribute("DepositTotal", "0");
            Record_NdxXML.SetAttribute("BillFrom", "0");
            Record_NdxXML.SetAttribute("ApplyType", "0");
            Record_NdxXML.SetAttribute("SourceVchcode2", "0");
            Record_NdxXML.SetAttribute("SourceVchtype2", "0");
            Record_NdxXML.SetAttribute("UsedPeople", "");
            Record_NdxXML.SetAttribute("ForeignId", rowIndex["ForeignId"].ToString());
            Record_NdxXML.SetAttribute("ForeignRate", rowIndex["ForeignRate"].ToString());
            Record_NdxXML.SetAttribute("OriTotal", total.ToString());
            Record_NdxXML.SetAttribute("OriBillTotal", total.ToString());
            Record_NdxXML.SetAttribute("RebateSummary", "");
            Record_NdxXML.SetAttribute("RebateTotal", "0");
            Root_NdxXML.AppendChild(Record_NdxXML);

            NdxXML.AppendChild(Root_NdxXML);

            // All parameters must be registered on db before ExecProc. nVchcode 0 matches the
            // Vchcode "0" written on every record, and SNXml is sent as an empty string.
            db.AddInParam("nVchtype", 184);
            db.AddInParam("nVchcode", 0);
            db.AddInParam("NdxXML", NdxXML.InnerXml);
            db.AddInParam("DlyXML", DlyXML.InnerXml);
            db.AddInParam("SNXml", "");
            db.AddOutParam("ErrorMessage", DbType.String, 50);
            db.AddReturnParam();
            db.ExecProc("P_Bill_Draft_ConsignCheckaccept");
            string ErrorMessage = db.GetOutParamValue<string>("ErrorMessage");
            // The method's result is the procedure's integer return value, so callers see whatever
            // status code the procedure returns.
            return db.GetReturnValue<int>();
        }
        /// <summary>
        /// Appends to DlyXML one Record per callback line in param.detail, each matched to a source
        /// row in detialTable. After each of these it appends one Record per component row linked
        /// to that source row. total receives the sum of the parent lines' taxed amounts. Lines are
        /// processed in param.detail order. A line with no match throws WMSException(-2) and
        /// abandons the whole build.
        /// </summary>
        protected override void GetDetialXml(IDataBase db, ParamCallBack param, string date, DataRow rowIndex, DataTable detialTable, string Period, XmlDocument DlyXML, out decimal total)
        {
            XmlElement Root_DlyXML = DlyXML.CreateElement("Root");
            total = 0;
            // nDetail numbers parent rows 1, 2, 3 across the whole bill. nComponentDetail restarts
            // at 1 under each parent, so a component's RowNo is unique only within its parent.
            int nDetail = 1;
            int nComponentDetail = 1;
            DataRow[] detailRows = null;
            DataRow detailRow = null;
            GMOrderTaxHelper taxHelper = new GMOrderTaxHelper();
            foreach (var item in param.detail)
            {
                XmlElement Record_DlyXML = DlyXML.CreateElement("Record");
                // detailRows is reused for the component lookup at the end of each iteration.
                // Without this reset, the previous line's component rows would pass the empty
                // check below and be taken as this line's match.
                detailRows = null;
                // Single quotes are doubled because skuNo is embedded in a DataTable.Select filter
                // string. A null skuNo is treated as an empty string.
                string skuNoFilter = (item.skuNo ?? "").Replace("'", "''");
                if (!item.erpdetailId.IsNullOrWhiteSpace())
                {
                    // The first lookup targets the exact source line: Dlyorder equal to
                    // erpdetailId, the same skuNo, and Usedtype=1 only.
                    detailRows = detialTable.Select("Dlyorder='" + item.erpdetailId.Replace("'", "''") + "' and skuNo='" + skuNoFilter + "' and Usedtype=1");

                }
                if (detailRows == null || detailRows.Count() <= 0)
                {
                    // This fallback runs when erpdetailId is blank or matched nothing. It accepts
                    // any Usedtype=1 row with the same skuNo.
                    detailRows = detialTable.Select("skuNo='" + skuNoFilter + "' and Usedtype=1");
                }
                if (detailRows == null || detailRows.Count() <= 0)
                {
                    throw new WMSException(-2, "单据中找不到商品编号:" + item.skuNo);
                }
                // When several rows match, only the first is used. Two callback lines with the
                // same skuNo and no erpdetailId therefore resolve to the same source row.
                detailRow = detailRows[0];
                Record_DlyXML.SetAttribute("RowNo", nDetail.ToString());
                nDetail++;
                Record_DlyXML.SetAttribute("Vchcode", "0");
                Record_DlyXML.SetAttribute("Vchtype", 184.ToString());
                Record_DlyXML.SetAttribute("Date", date);
                Record_DlyXML.SetAttribute("Period", Period);
                Record_DlyXML.SetAttribute("ATypeID", "");
                Record_DlyXML.SetAttribute("BTypeID", detailRow["BTypeID"].ToString());
                Record_DlyXML.SetAttribute("ETypeID", "");
                // Parent rows take both KTypeID and KTypeID2 from the configured KTypeId.
                // Component rows leave KTypeID empty and take KTypeID2 from their own row.
                Record_DlyXML.SetAttribute("KTypeID", param.raldalinConfigErp.KTypeId);
                Record_DlyXML.SetAttribute("KTypeID2", param.raldalinConfigErp.KTypeId);
                Record_DlyXML.SetAttribute("PTypeID", detailRow["PTypeID"].ToString());
                Record_DlyXML.SetAttribute("ProjectID", "");
                Record_DlyXML.SetAttribute("MTypeID", "");
                Record_DlyXML.SetAttribute("ETypeID2", "");
                Record_DlyXML.SetAttribute("Position", "");
                Record_DlyXML.SetAttribute("Position2", "");
                Record_DlyXML.SetAttribute("DifAtype", "0");
                // For parent rows, batch number and validity date come straight from the callback
                // line; no batch lookup is done here.
                Record_DlyXML.SetAttribute("BlockNo", item.batchNumber);
                Record_DlyXML.SetAttribute("ProDate", item.validityDate);
                Record_DlyXML.SetAttribute("ShelfLife", "");
                Record_DlyXML.SetAttribute("SourceVchcode", detailRow["Vchcode"].ToString());
                Record_DlyXML.SetAttribute("SourceVchtype", detailRow["Vchtype"].ToString());
                Record_DlyXML.SetAttribute("SourceDlyorder", detailRow["Dlyorder"].ToString());
                Record_DlyXML.SetAttribute("Unit", "1");
                Record_DlyXML.SetAttribute("Qty", item.qty.ToString());
                Record_DlyXML.SetAttribute("Price", "0");
                Record_DlyXML.SetAttribute("Total", "0");
                Record_DlyXML.SetAttribute("Discount", "1");
                //GM 增加价税分离的逻辑
                taxHelper = new GMOrderTaxHelper();
                taxHelper.qty = item.qty.ToDecimalIfNull(decimal.Zero);
                taxHelper.disPrice = detailRow["DiscountPrice"].ToDecimalIfNull(decimal.Zero);
                taxHelper.disMoney = detailRow["DiscountTotal"].ToDecimalIfNull(decimal.Zero);
                taxHelper.tax = detailRow["tax"].ToDecimalIfNull(decimal.Zero);
                taxHelper.TaxedPrice = detailRow["TaxPrice"].ToDecimalIfNull(decimal.Zero);
                taxHelper.TaxMoney = detailRow["TaxTotal"].ToDecimalIfNull(decimal.Zero);
                taxHelper.TaxedMoney = detailRow["Tax_Total"].ToDecimalIfNull(decimal.Zero);
                Record_DlyXML.SetAttribute("DiscountPrice", taxHelper.disPrice.ToString());
                Record_DlyXML.SetAttribute("Tax", taxHelper.tax.ToString());
                Record_DlyXML.SetAttribute("TaxPrice", taxHelper.TaxedPrice.ToString());
                //价税分离的数量是单据的数量，并且此数量是开单时候客户自己的数量，如果修改数量那金额就要重新计算
                if (detailRow["Qty"].ToDecimalIfNull(decimal.Zero) != taxHelper.qty)
                {
                    taxHelper.disMoney = taxHelper.qty * taxHelper.disPrice;
                    taxHelper.TaxedMoney = taxHelper.disMoney * (decimal.One + (taxHelper.tax / 100));
                    taxHelper.TaxMoney = taxHelper.TaxedMoney - taxHelper.disMoney;
                }
                // Only parent rows add to total. Each adds its taxed amount after any
                // recalculation, so the header totals follow the callback quantities rather than
                // the source quantities.
                total += taxHelper.TaxedMoney;
                Record_DlyXML.SetAttribute("DiscountTotal", taxHelper.disMoney.ToString());
                Record_DlyXML.SetAttribute("TaxTotal", taxHelper.TaxMoney.ToString());
                Record_DlyXML.SetAttribute("Tax_Total", taxHelper.TaxedMoney.ToString());
                Record_DlyXML.SetAttribute("Qty2", "0");
                Record_DlyXML.SetAttribute("InvoceTotal", "0");
                Record_DlyXML.SetAttribute("Comment", OrderImportUtil.SubOrderCommentLength(item.remark, 255));
                Record_DlyXML.SetAttribute("UsedType", "1");
                Record_DlyXML.SetAttribute("Pdetail", "0");
                Record_DlyXML.SetAttribute("UserDefined01", "");
                Record_DlyXML.SetAttribute("UserDefined02", "");
                Record_DlyXML.SetAttribute("UserDefined03", "");
                Record_DlyXML.SetAttribute("UserDefined04", "");
                Record_DlyXML.SetAttribute("QtyOther", "0");
                Record_DlyXML.SetAttribute("WTypeID", "");
                Record_DlyXML.SetAttribute("Dlyorder", "0");
                Record_DlyXML.SetAttribute("Freedom01", "");
                Record_DlyXML.SetAttribute("Freedom02", "");
                Record_DlyXML.SetAttribute("Freedom03", "");
                Record_DlyXML.SetAttribute("Freedom04", "");
                Record_DlyXML.SetAttribute("Freedom05", "");
                Record_DlyXML.SetAttribute("Freedom06", "");
                Record_DlyXML.SetAttribute("Freedom07", "");
                Record_DlyXML.SetAttribute("Freedom08", "");
                Record_DlyXML.SetAttribute("Freedom09", "");
                Record_DlyXML.SetAttribute("Freedom10", "");
                Record_DlyXML.SetAttribute("Freedom11", "");
                Record_DlyXML.SetAttribute("Freedom12", "");
                Record_DlyXML.SetAttribute("Freedom13", "");
                Record_DlyXML.SetAttribute("Freedom14", "0");
                Record_DlyXML.SetAttribute("Freedom15", "0");
                Record_DlyXML.SetAttribute("Freedom16", "0");
                Record_DlyXML.SetAttribute("FreeDomDateDif", "0");
                Record_DlyXML.SetAttribute("InNumber", "");
                Record_DlyXML.SetAttribute("InVchcode", "0");
                Record_DlyXML.SetAttribute("InVchtype", "0");
                Record_DlyXML.SetAttribute("InDlyorder", "0");
                Record_DlyXML.SetAttribute("OfferQty", "0");
                Record_DlyXML.SetAttribute("RequireDate", "");
                Record_DlyXML.SetAttribute("WorkHour", "0");
                Record_DlyXML.SetAttribute("SourceVchCode2", "0");
                Record_DlyXML.SetAttribute("SourceVchType2", "0");
                Record_DlyXML.SetAttribute("WorkGroupId", "");
                Record_DlyXML.SetAttribute("WorkPlanVchCode", "0");
                Record_DlyXML.SetAttribute("FinishDate", "");
                Record_DlyXML.SetAttribute("Leveal", "0");
                Record_DlyXML.SetAttribute("ProcessTypeID", "");
                Record_DlyXML.SetAttribute("NextProcessTypeID", "");
                Record_DlyXML.SetAttribute("ComPact", "");
                Record_DlyXML.SetAttribute("DateBegin", "");
                Record_DlyXML.SetAttribute("TimeStamp", "0");
                Record_DlyXML.SetAttribute("FixId", "0");
                Record_DlyXML.SetAttribute("BomType", "");
                Record_DlyXML.SetAttribute("ReFill", "0");
                Record_DlyXML.SetAttribute("RejectQty", "0");
                // The WeiWai and Ori* amount attributes repeat the discounted and taxed values.
                // Price, Total, OriPrice and OriTotal stay 0 on parent rows.
                Record_DlyXML.SetAttribute("WeiWaiPrice", taxHelper.disPrice.ToString());
                Record_DlyXML.SetAttribute("WeiWaiFeeTotal", taxHelper.disMoney.ToString());
                Record_DlyXML.SetAttribute("OtherFeeTotal", "0");
                Record_DlyXML.SetAttribute("StandardQty", "0");
                Record_DlyXML.SetAttribute("DetailSign", "0");
                Record_DlyXML.SetAttribute("SourceVchCode3", "0");
                Record_DlyXML.SetAttribute("SourceVchType3", "0");
                Record_DlyXML.SetAttribute("SourceDlyorder3", "0");
                Record_DlyXML.SetAttribute("ParSourceDlyorder", "0");
                Record_DlyXML.SetAttribute("OriWeiWaiPrice", taxHelper.disPrice.ToString());
                Record_DlyXML.SetAttribute("OriWeiWaiFeeTotal", taxHelper.disMoney.ToString());
                Record_DlyXML.SetAttribute("OriOtherFeeTotal", "0");
                Record_DlyXML.SetAttribute("OriPrice", "0");
                Record_DlyXML.SetAttribute("OriTotal", "0");
                Record_DlyXML.SetAttribute("OriDiscountPrice", taxHelper.disPrice.ToString());
                Record_DlyXML.SetAttribute("OriDiscountTotal", taxHelper.disMoney.ToString());
                Record_DlyXML.SetAttribute("OriTaxPrice", taxHelper.TaxedPrice.ToString());
                Record_DlyXML.SetAttribute("OriTaxTotal", taxHelper.TaxMoney.ToString());
                Record_DlyXML.SetAttribute("OriTax_Total", taxHelper.TaxedMoney.ToString());
                Root_DlyXML.AppendChild(Record_DlyXML);
                nComponentDetail = 1; //组合品明细序号从1开始
                // Components are the Usedtype=2 rows that share the matched row's UniqueCode; when
                // there are none, this loop adds nothing. Each component is appended right after
                // its parent, so the output order is a parent, then its components, then the next
                // parent.
                detailRows = detialTable.Select(String.Format("Usedtype=2 and UniqueCode='{0}'", detailRow["UniqueCode"]));
                foreach (var d in detailRows)
                {
                    Record_DlyXML = DlyXML.CreateElement("Record");
                    Record_DlyXML.SetAttribute("RowNo", nComponentDetail.ToString());
                    nComponentDetail++;
                    Record_DlyXML.SetAttribute("Vchcode", "0");
                    Record_DlyXML.SetAttribute("Vchtype", 184.ToString());
                    Record_DlyXML.SetAttribute("Date", date);
                    Record_DlyXML.SetAttribute("Period", Period);
                    Record_DlyXML.SetAttribute("ATypeID", "");
                    Record_DlyXML.SetAttribute("BTypeID", d["BTypeID"].ToString());
                    Record_DlyXML.SetAttribute("ETypeID", "");
                    Record_DlyXML.SetAttribute("KTypeID", "");
                    Record_DlyXML.SetAttribute("KTypeID2", d["KTypeID"].ToString());
                    Record_DlyXML.SetAttribute("PTypeID", d["PTypeID"].ToString());
                    Record_DlyXML.SetAttribute("ProjectID", "");
                    Record_DlyXML.SetAttribute("MTypeID", "");
                    Record_DlyXML.SetAttribute("ETypeID2", "");
                    Record_DlyXML.SetAttribute("Position", "");
                    Record_DlyXML.SetAttribute("Position2", "");
                    Record_DlyXML.SetAttribute("DifAtype", "0");
                    // Batch-tracked components (bBlockNo "1") get their batch from a lookup in
                    // mode "W". The lookup uses the component's PTypeID and KTypeID, with the
                    // header's BtypeID passed as WTypeID. BlockNo and ProDate come from the first
                    // batch returned, or are blank when nothing is found. All other components get
                    // blank batch fields.
                    if (d["bBlockNo"].ToString() == "1")
                    {
                        var oGoodsBatchInMsg = new QueryGoodsBatchParam();
                        oGoodsBatchInMsg.cMode = "W";
                        oGoodsBatchInMsg.ptypeId = d["PTypeID"].ToString();
                        oGoodsBatchInMsg.ktypeId = d["KTypeID"].ToString();
                        oGoodsBatchInMsg.WTypeID = rowIndex["BtypeID"].ToString();
                        var gblist = GetGoodsBatchInfoByPtype(db, oGoodsBatchInMsg, 184);
                        Record_DlyXML.SetAttribute("BlockNo", gblist == null || gblist.Count == 0 ? "" : gblist[0].JobNumber);
                        Record_DlyXML.SetAttribute("ProDate", gblist == null || gblist.Count == 0 ? "" : gblist[0].UsefulEndDate);
                        Record_DlyXML.SetAttribute("UserDefined04", gblist == null || gblist.Count == 0 ? "" : gblist[0].OutFactoryDate);
                    }
                    else
                    {
                        Record_DlyXML.SetAttribute("BlockNo", "");
                        Record_DlyXML.SetAttribute("ProDate", "");
                        Record_DlyXML.SetAttribute("UserDefined04", "");
                    }
                    Record_DlyXML.SetAttribute("ShelfLife", "");
                    Record_DlyXML.SetAttribute("SourceVchcode", d["Vchcode"].ToString());
                    Record_DlyXML.SetAttribute("SourceVchtype", d["Vchtype"].ToString());
                    Record_DlyXML.SetAttribute("SourceDlyorder", d["Dlyorder"].ToString());
                    Record_DlyXML.SetAttribute("Unit", "1");
                    // Component quantity scales with the parent's callback quantity: UnitQty ×
                    // qty. For example, UnitQty 2 and qty 3 give 6. A missing UnitQty counts as 0.
                    Record_DlyXML.SetAttribute("Qty", (d["UnitQty"].ToDecimalIfNull(decimal.Zero) * (taxHelper.qty)).ToString());
                    Record_DlyXML.SetAttribute("Price", "0");
                    Record_DlyXML.SetAttribute("Total", "0");
                    Record_DlyXML.SetAttribute("Discount", "1");
                    // Every price, tax and amount on a component is 0, so components carry
                    // quantity but no value in the bill.
                    Record_DlyXML.SetAttribute("DiscountPrice", "0");
                    Record_DlyXML.SetAttribute("DiscountTotal", "0");
                    Record_DlyXML.SetAttribute("Tax", "0");
                    Record_DlyXML.SetAttribute("TaxPrice", "0");
                    Record_DlyXML.SetAttribute("TaxTotal", "0");
                    Record_DlyXML.SetAttribute("Tax_Total", "0");
                    Record_DlyXML.SetAttribute("Qty2", "0");
                    Record_DlyXML.SetAttribute("InvoceTotal", "0");
                    Record_DlyXML.SetAttribute("Comment", d["Comment"].ToString());
                    // UsedType 2 with Pdetail 2 marks a component row. Parent rows use UsedType 1
                    // with Pdetail 0.
                    Record_DlyXML.SetAttribute("UsedType", "2");
                    Record_DlyXML.SetAttribute("Pdetail", "2");
                    Record_DlyXML.SetAttribute("UserDefined01", "");
                    Record_DlyXML.SetAttribute("UserDefined02", "");
                    Record_DlyXML.SetAttribute("UserDefined03", "");
                    Record_DlyXML.SetAttribute("UserDefined04", "");
                    Record_DlyXML.SetAttribute("QtyOther", "0");
                    Record_DlyXML.SetAttribute("WTypeID", "");
                    Record_DlyXML.SetAttribute("Dlyorder", "0");
                    Record_DlyXML.SetAttribute("Freedom01", "");
                    Record_DlyXML.SetAttribute("Freedom02", "");
                    Record_DlyXML.SetAttribute("Freedom03", "");
                    Record_DlyXML.SetAttribute("Freedom04", "");
                    Record_DlyXML.SetAttribute("Freedom05", "");
                    Record_DlyXML.SetAttribute("Freedom06", "");
                    Record_DlyXML.SetAttribute("Freedom07", "");
                    Record_DlyXML.SetAttribute("Freedom08", "");
                    Record_DlyXML.SetAttribute("Freedom09", "");
                    Record_DlyXML.SetAttribute("Freedom10", "");
                    Record_DlyXML.SetAttribute("Freedom11", "");
                    Record_DlyXML.SetAttribute("Freedom12", "");
                    Record_DlyXML.SetAttribute("Freedom13", "");
                    Record_DlyXML.SetAttribute("Freedom14", "0");
                    Record_DlyXML.SetAttribute("Freedom15", "0");
                    Record_DlyXML.SetAttribute("Freedom16", "0");
                    Record_DlyXML.SetAttribute("FreeDomDateDif", "0");
                    Record_DlyXML.SetAttribute("InNumber", "");
                    Record_DlyXML.SetAttribute("InVchcode", "0");
                    Record_DlyXML.SetAttribute("InVchtype", "0");
                    Record_DlyXML.SetAttribute("InDlyorder", "0");
                    Record_DlyXML.SetAttribute("OfferQty", "0");
                    Record_DlyXML.SetAttribute("RequireDate", "");
                    Record_DlyXML.SetAttribute("WorkHour", "0");
                    Record_DlyXML.SetAttribute("SourceVchCode2", "0");
                    Record_DlyXML.SetAttribute("SourceVchType2", "0");
                    Record_DlyXML.SetAttribute("WorkGroupId", "");
                    Record_DlyXML.SetAttribute("WorkPlanVchCode", "0");
                    Record_DlyXML.SetAttribute("FinishDate", "");
                    Record_DlyXML.SetAttribute("Leveal", "0");
                    Record_DlyXML.SetAttribute("ProcessTypeID", "");
                    Record_DlyXML.SetAttribute("NextProcessTypeID", "");
                    Record_DlyXML.SetAttribute("ComPact", "");
                    Record_DlyXML.SetAttribute("DateBegin", "");
                    Record_DlyXML.SetAttribute("TimeStamp", "0");
                    Record_DlyXML.SetAttribute("FixId", "0");
                    Record_DlyXML.SetAttribute("BomType", "");
                    Record_DlyXML.SetAttribute("ReFill", "0");
                    Record_DlyXML.SetAttribute("RejectQty", "0");
                    Record_DlyXML.SetAttribute("WeiWaiPrice", "0");
                    Record_DlyXML.SetAttribute("WeiWaiFeeTotal", "0");
                    Record_DlyXML.SetAttribute("OtherFeeTotal", "0");
                    Record_DlyXML.SetAttribute("StandardQty", "0");
                    Record_DlyXML.SetAttribute("DetailSign", "0");
                    Record_DlyXML.SetAttribute("SourceVchCode3", "0");
                    Record_DlyXML.SetAttribute("SourceVchType3", "0");
                    Record_DlyXML.SetAttribute("SourceDlyorder3", "0");
                    // ParSourceDlyorder links each component to its parent's source Dlyorder.
                    // Parent rows send 0 here.
                    Record_DlyXML.SetAttribute("ParSourceDlyorder", detailRow["Dlyorder"].ToString());
                    Record_DlyXML.SetAttribute("OriWeiWaiPrice", "0");
                    Record_DlyXML.SetAttribute("OriWeiWaiFeeTotal", "0");
                    Record_DlyXML.SetAttribute("OriOtherFeeTotal", "0");
                    Record_DlyXML.SetAttribute("OriPrice", "0");
                    Record_DlyXML.SetAttribute("OriTotal", "0");
                    Record_DlyXML.SetAttribute("OriDiscountPrice", "0");
                    Record_DlyXML.SetAttribute("OriDiscountTotal", "0");
                    Record_DlyXML.SetAttribute("OriTaxPrice", "0");
                    Record_DlyXML.SetAttribute("OriTaxTotal", "0");
                    Record_DlyXML.SetAttribute("OriTax_Total", "0");
                    Root_DlyXML.AppendChild(Record_DlyXML);
                }
            }


            // Root is attached to the document only after all records are built. If a WMSException
            // is thrown partway, DlyXML is left without a root element.
            DlyXML.AppendChild(Root_DlyXML);
        }

    }
}
