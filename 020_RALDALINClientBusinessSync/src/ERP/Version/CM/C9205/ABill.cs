/*
 * Turns one pay record into a draft advance-payable bill and submits it to the ERP database
 * through a stored procedure. The method first settles the bill number, then builds two separate
 * XML documents: a header with one Record element and a detail with one Record element. Both are
 * filled mostly with fixed defaults, plus values from the pay record and the ERP config. The two
 * XML strings then go as parameters to P_Bill_Draft_Gathering, and the procedure's return value
 * becomes the method's result. Parameters must be added before ExecProc, and output and return
 * values can only be read after it.
 */
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.Enum;
using CMSQIIV205 = RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV205;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C9205
{
    /// <summary>
    /// Overrides only the bill-adding method; every other member comes from the base ABill
    /// unchanged.
    /// </summary>
    public class ABill : CMSQIIV205.ABill
    {
        /// <summary>
        /// index supplies the pay number, creation time and amount, and erpcfg supplies the unit,
        /// employee, account and settlement ids. The returned int is whatever the stored procedure
        /// returns; this method gives it no meaning of its own.
        /// </summary>
        public override int addABillIndex(Infrastructure.DataBase.IDataBase db, Model.RaldalinConfig cfg, Model.RaldalinConfigErp erpcfg, Model.APIResult.PayListItemResult index, string ErpOrderNo = "")
        {
            // A non-empty ErpOrderNo is used as the bill number directly; only a null or empty one
            // is derived from the pay number and shop id.
            string number = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo)){
                number = OrderImportUtil.getErpABillNumber(index.payNo, cfg.shopID);
            }

            // The Order instance is needed only for getPeriod below, which gives the period shared
            // by the header and the detail row.
            var order = new Order();

            var ndxXmlDoc = new System.Xml.XmlDocument();
            var rootElement = ndxXmlDoc.CreateElement("Root");//插入单据
            var ndxElement = ndxXmlDoc.CreateElement("Record");//单据头
            ndxElement.SetAttribute("Vchcode", "0");
            // The same APlan value is written to the header, to the detail row and to the nVchtype
            // parameter, so all three must stay in step if the bill type changes.
            ndxElement.SetAttribute("Vchtype", ((int)EnumBillType.APlan).ToString());//预付-应付 = 4
            var createTime = index.createTime;
            // Only the date part is kept, as yyyy-MM-dd, for example 2021-03-05. The same string
            // is reused for the detail row's Date, so the header and the row always agree.
            var createTime1 = createTime.ToDateTimeIfNull(default(System.DateTime)).ToString("yyyy-MM-dd");
            ndxElement.SetAttribute("Date", createTime1); //单据日期
            ndxElement.SetAttribute("Number", number);//单据号码-》erp订单号
            // The 255 passed here limits the summary text, and the detail comment below uses the
            // same limit.
            var scStr = ABillImportUtil.GetCommentStr(index, 255);
            ndxElement.SetAttribute("Summary", scStr);//摘要
            ndxElement.SetAttribute("BTypeID", erpcfg.BTypeId);
            ndxElement.SetAttribute("ETypeID", erpcfg.ETypeId);
            ndxElement.SetAttribute("KTypeID", "");
            ndxElement.SetAttribute("KTypeID2", "");
            // Settlement uses the second unit id, BTypeId2, while BTypeID above uses BTypeId.
            ndxElement.SetAttribute("SettleBtypeId", erpcfg.BTypeId2);
            ndxElement.SetAttribute("MTypeID", "");
            ndxElement.SetAttribute("IfCheck", "");
            ndxElement.SetAttribute("DifAtype", "0");
            // The period is read once and written to both XML records, so they cannot end up in
            // different periods.
            var lastPeriod = order.getPeriod();
            ndxElement.SetAttribute("Period", lastPeriod);
            ndxElement.SetAttribute("RedWord", "F");
            ndxElement.SetAttribute("RedOld", "F");
            // The null-conditional stops a missing EtypeInfo from throwing here; ModifyPerson
            // below reads the same name the same way.
            ndxElement.SetAttribute("InputNo", erpcfg.EtypeInfo?.EFullName);
            // Draft is 1, which matches the draft procedure that is called at the end.
            ndxElement.SetAttribute("Draft", "1");
            // The amount is passed through as received, with no formatting. Total, BillTotal and
            // the single detail row's Total all carry the same value, so the header always equals
            // the sum of its rows.
            ndxElement.SetAttribute("Total", index.money);
            ndxElement.SetAttribute("GatheringDate", "");
            ndxElement.SetAttribute("ToDate", "");
            ndxElement.SetAttribute("ProjectID", "");
            ndxElement.SetAttribute("ProjectID2", "");
            ndxElement.SetAttribute("ETypeID2", "");
            ndxElement.SetAttribute("SourceVchcode", "0");
            ndxElement.SetAttribute("SourceVchtype", "0");
            ndxElement.SetAttribute("SourceDlyorder", "0");
            ndxElement.SetAttribute("SourceTimeStamp", "0");
            ndxElement.SetAttribute("BillTotal", index.money);
            ndxElement.SetAttribute("WTypeID", "");
            ndxElement.SetAttribute("Compact", "");
            ndxElement.SetAttribute("UserDefined01", "");
            ndxElement.SetAttribute("UserDefined02", "");
            // UserDefined03 repeats the bill number chosen at the start of the method.
            ndxElement.SetAttribute("UserDefined03", number);
            ndxElement.SetAttribute("UserDefined04", "");
            ndxElement.SetAttribute("UserDefined05", "");
            ndxElement.SetAttribute("UserDefined06", "");
            ndxElement.SetAttribute("UserDefined07", "");
            ndxElement.SetAttribute("UserDefined08", "");
            // UserDefined09 carries a fixed currency name written as a literal.
            ndxElement.SetAttribute("UserDefined09", "人民币");
            ndxElement.SetAttribute("UserDefined10", "1");
            ndxElement.SetAttribute("UserDefined11", "");
            ndxElement.SetAttribute("UserDefined12", "");
            ndxElement.SetAttribute("UserDefined13", "");
            ndxElement.SetAttribute("UserDefined14", "0");
            ndxElement.SetAttribute("UserDefined15", "0");
            ndxElement.SetAttribute("UserDefined16", "0");
            ndxElement.SetAttribute("MatchQty", "0");
            ndxElement.SetAttribute("AuditLeveal", "0");
            ndxElement.SetAttribute("BTypeID2", "");
            ndxElement.SetAttribute("Appoint", "0");
            ndxElement.SetAttribute("NoteCode", "");
            ndxElement.SetAttribute("isPreARAP", "1");
            ndxElement.SetAttribute("SettleType", "0");
            ndxElement.SetAttribute("CancelType", "0");
            ndxElement.SetAttribute("Acc", "1");
            ndxElement.SetAttribute("BillType", "0");
            ndxElement.SetAttribute("InvoiceNumber", "");
            ndxElement.SetAttribute("SourceVchname", "");
            ndxElement.SetAttribute("SourceNumber", "");
            ndxElement.SetAttribute("PlanVchType", "");
            ndxElement.SetAttribute("DateBegin", "");
            ndxElement.SetAttribute("DateEnd", "");
            ndxElement.SetAttribute("ManHour", "0");
            ndxElement.SetAttribute("Leveal", "0");
            ndxElement.SetAttribute("NormCost", "0");
            ndxElement.SetAttribute("CloseDate", "");
            ndxElement.SetAttribute("IsQMCheck", "0");
            ndxElement.SetAttribute("ModifyPerson", erpcfg.EtypeInfo?.EFullName);
            ndxElement.SetAttribute("ModifyPersonID", erpcfg.ETypeId);
            // LogOnDate is the local date at the time of the call, not the pay record's creation
            // date.
            ndxElement.SetAttribute("LogOnDate", System.DateTime.Now.ToString("yyyy-MM-dd"));

            // The record is attached before the root, so InnerXml read later gives a Root element
            // wrapping one Record.
            rootElement.AppendChild(ndxElement);
            ndxXmlDoc.AppendChild(rootElement);

            // The detail is a separate document because the procedure takes header and detail as
            // two distinct XML parameters.
            var dlyXmlDoc = new System.Xml.XmlDocument();
            var rootElement1 = dlyXmlDoc.CreateElement("Root");//往来单据
            var dlyElement = dlyXmlDoc.CreateElement("Record");

            // RowNo 0 marks the only detail row.
            dlyElement.SetAttribute("RowNo", "0");
            dlyElement.SetAttribute("Vchcode", "0");
            dlyElement.SetAttribute("Vchtype", ((int)EnumBillType.APlan).ToString());
            dlyElement.SetAttribute("Date", createTime1);
            dlyElement.SetAttribute("Period", lastPeriod);
            // The account id appears only on the detail row; the header has no ATypeID attribute.
            dlyElement.SetAttribute("ATypeID", erpcfg.AtypeId);
            dlyElement.SetAttribute("BTypeID", erpcfg.BTypeId);
            dlyElement.SetAttribute("ETypeID", erpcfg.ETypeId);
            dlyElement.SetAttribute("KTypeID", "");
            dlyElement.SetAttribute("KTypeID2", "");
            dlyElement.SetAttribute("PTypeID", "");
            dlyElement.SetAttribute("ProjectID", "");
            dlyElement.SetAttribute("MTypeID", "");
            dlyElement.SetAttribute("ETypeID2", "");
            dlyElement.SetAttribute("Position", "");
            dlyElement.SetAttribute("Position2", "");
            dlyElement.SetAttribute("DifAtype", "0");
            dlyElement.SetAttribute("BlockNo", "");
            dlyElement.SetAttribute("ProDate", "");
            dlyElement.SetAttribute("CostMode", "0");
            dlyElement.SetAttribute("SourceVchcode", "0");
            dlyElement.SetAttribute("SourceVchtype", "0");
            dlyElement.SetAttribute("SourceDlyorder", "0");
            dlyElement.SetAttribute("Unit", "1");
            // Qty and Price stay 0, so the amount lives only in Total and is not derived as
            // quantity times price.
            dlyElement.SetAttribute("Qty", "0");
            dlyElement.SetAttribute("Price", "0");
            dlyElement.SetAttribute("Total", index.money);
            dlyElement.SetAttribute("Discount", "1");
            dlyElement.SetAttribute("DiscountPrice", "0");
            dlyElement.SetAttribute("DiscountTotal", "0");
            dlyElement.SetAttribute("Tax", "0");
            dlyElement.SetAttribute("TaxPrice", "0");
            dlyElement.SetAttribute("TaxTotal", "0");
            dlyElement.SetAttribute("Tax_Total", "0");
            dlyElement.SetAttribute("Qty2", "0");
            dlyElement.SetAttribute("InvoceTotal", "0");
            // The detail comment is built by a different helper than the header summary, but it
            // uses the same 255 limit.
            var scStr2 = ABillImportUtil.GetDetailCommentStr(index, 255);
            dlyElement.SetAttribute("Comment", scStr2);
            dlyElement.SetAttribute("UsedType", "1");
            dlyElement.SetAttribute("Pdetail", "0");
            dlyElement.SetAttribute("UserDefined01", "");
            dlyElement.SetAttribute("UserDefined02", "");
            dlyElement.SetAttribute("UserDefined03", "");
            dlyElement.SetAttribute("UserDefined04", "");
            dlyElement.SetAttribute("QtyOther", "0");
            dlyElement.SetAttribute("WTypeID", "");
            dlyElement.SetAttribute("Dlyorder", "0");
            dlyElement.SetAttribute("Freedom01", "");
            dlyElement.SetAttribute("Freedom02", "");
            dlyElement.SetAttribute("Freedom03", "");
            dlyElement.SetAttribute("Freedom04", "");
            dlyElement.SetAttribute("Freedom05", "");
            dlyElement.SetAttribute("Freedom06", "");
            dlyElement.SetAttribute("Freedom07", "");
            dlyElement.SetAttribute("Freedom08", "");
            dlyElement.SetAttribute("Freedom09", "");
            dlyElement.SetAttribute("Freedom10", "");
            dlyElement.SetAttribute("Freedom11", "");
            dlyElement.SetAttribute("Freedom12", "");
            dlyElement.SetAttribute("Freedom13", "");
            dlyElement.SetAttribute("Freedom14", "0");
            dlyElement.SetAttribute("Freedom15", "0");
            dlyElement.SetAttribute("Freedom16", "0");
            dlyElement.SetAttribute("FreeDomDateDif", "0");
            dlyElement.SetAttribute("InNumber", "");
            dlyElement.SetAttribute("InVchcode", "0");
            dlyElement.SetAttribute("InVchtype", "0");
            dlyElement.SetAttribute("InDlyorder", "0");
            dlyElement.SetAttribute("OfferQty", "0");
            dlyElement.SetAttribute("RequireDate", "");
            dlyElement.SetAttribute("WorkHour", "0");
            dlyElement.SetAttribute("SourceVchCode2", "0");
            dlyElement.SetAttribute("SourceVchType2", "0");
            dlyElement.SetAttribute("WorkGroupId", "");
            dlyElement.SetAttribute("WorkPlanVchCode", "0");
            dlyElement.SetAttribute("FinishDate", "");
            dlyElement.SetAttribute("Leveal", "0");
            dlyElement.SetAttribute("ProcessTypeID", "");
            dlyElement.SetAttribute("NextProcessTypeID", "");
            dlyElement.SetAttribute("ComPact", "");
            dlyElement.SetAttribute("CurrentStep", "0");
            dlyElement.SetAttribute("AllSteps", "0");
            dlyElement.SetAttribute("DateBegin", "");
            dlyElement.SetAttribute("TimeStamp", "0");
            dlyElement.SetAttribute("FixId", "0");
            dlyElement.SetAttribute("BomType", "");
            dlyElement.SetAttribute("ReFill", "0");

            rootElement1.AppendChild(dlyElement);
            dlyXmlDoc.AppendChild(rootElement1);

            // Vchcode 0 here matches the "0" written into both XML records.
            db.AddInParam("nVchtype", (int)EnumBillType.APlan);
            db.AddInParam("nVchcode", 0);
            db.AddInParam("NdxXML", ndxXmlDoc.InnerXml);
            db.AddInParam("DlyXML", dlyXmlDoc.InnerXml);
            // ErrorMessage is declared as an output string of size 50, and its value is read back
            // after the call.
            db.AddOutParam("ErrorMessage", System.Data.DbType.String, 50);
            // The return parameter has to be registered before execution for GetReturnValue to
            // have anything to read.
            db.AddReturnParam();

            db.ExecProc("P_Bill_Draft_Gathering");
            var ret = db.GetOutParamValue<string>("ErrorMessage");
            // The procedure's integer return value is read only after ExecProc has run.
            var intRet = db.GetReturnValue<int>();

            return intRet;
        }
    }
}
