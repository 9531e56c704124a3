/*
 * Builds a receipt bill (收款单) for one payment record and saves it to the ERP as a draft through a
 * stored procedure. addABillIndex works out the bill number, then fills a header record (NdxXML)
 * and one detail record (DlyXML). Each record is an XML document with a Root element holding a
 * single Record, whose attributes are the bill columns. Both XML strings are then passed to
 * P_Bill_Draft_Gathering. The date, period and amount are worked out once and written to both
 * records, so header and detail agree. The class overrides only this method and takes the rest
 * from the CMSQIIV208 ABill.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.DatabaseModel;
using System;
using System.Xml;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C9208
{
    /// <summary>
    /// 收付款单
    /// </summary>
    public class ABill : CM.CMSQIIV208.ABill
    {
        /// <summary>
        /// Returns the integer return value of P_Bill_Draft_Gathering unchanged, and the caller
        /// interprets it. A non-empty ErpOrderNo is used as the bill number as given.
        /// </summary>
        public override int addABillIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, PayListItemResult index, string ErpOrderNo = "")
        {
            var billNum = ErpOrderNo;
            // A null or empty ErpOrderNo falls back to a number built by OrderImportUtil from the
            // payment number and the shop ID.
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                billNum = OrderImportUtil.getErpABillNumber(index.payNo, cfg.shopID);
            }

            XmlDocument ndxXmlDoc = new XmlDocument();
            XmlElement ndxXmlRoot = ndxXmlDoc.CreateElement("Root");
            XmlElement ndxXmlRec = ndxXmlDoc.CreateElement("Record");

            ndxXmlRec.SetAttribute("Vchcode", "0");//单据内码
            ndxXmlRec.SetAttribute("Vchtype", ((int)VchType.MK_COL).ToString());//MK_COL    4      收款单
            // The time of day is dropped by the yyyy-MM-dd format, and the same string is reused
            // as the detail record's Date.
            var billDate = index.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd");
            ndxXmlRec.SetAttribute("Date", billDate);
            ndxXmlRec.SetAttribute("Number", billNum);
            // The header Summary and the detail Comment come from two different helpers on the
            // same payment record, each given 255.
            var memo = ABillImportUtil.GetCommentStr(index, 255);
            ndxXmlRec.SetAttribute("Summary", memo);
            // BTypeID and SettleBtypeId are filled from two separate config values, BTypeId and
            // BTypeId2. The detail record repeats only BTypeId.
            ndxXmlRec.SetAttribute("BTypeID", erpcfg.BTypeId);
            ndxXmlRec.SetAttribute("ETypeID", erpcfg.ETypeId);
            ndxXmlRec.SetAttribute("KTypeID", "");
            ndxXmlRec.SetAttribute("KTypeID2", "");
            ndxXmlRec.SetAttribute("SettleBtypeId", erpcfg.BTypeId2);
            ndxXmlRec.SetAttribute("MTypeID", "");
            ndxXmlRec.SetAttribute("IfCheck", "");
            ndxXmlRec.SetAttribute("DifAtype", "0");
            // The period is read once from Order.getPeriod and written to both records, so header
            // and detail always carry the same period.
            var billPeriod = new Order().getPeriod();
            ndxXmlRec.SetAttribute("Period", billPeriod);
            ndxXmlRec.SetAttribute("RedWord", "F");
            ndxXmlRec.SetAttribute("RedOld", "F");
            // EtypeInfo is read with ?., so a config without it does not throw here. The same name
            // is written again as ModifyPerson.
            ndxXmlRec.SetAttribute("InputNo", erpcfg.EtypeInfo?.EFullName);
            // Marks the header as a draft, matching the draft procedure called below.
            ndxXmlRec.SetAttribute("Draft", "1");
            // index.money is a string written as-is to Total, BillTotal and the detail Total, so
            // the single detail line always equals the header total.
            ndxXmlRec.SetAttribute("Total", index.money);
            ndxXmlRec.SetAttribute("GatheringDate", "");
            ndxXmlRec.SetAttribute("ToDate", "");
            ndxXmlRec.SetAttribute("ProjectID", "");
            ndxXmlRec.SetAttribute("ProjectID2", "");
            ndxXmlRec.SetAttribute("ETypeID2", "");
            ndxXmlRec.SetAttribute("SourceVchcode", "0");
            ndxXmlRec.SetAttribute("SourceVchtype", "0");
            ndxXmlRec.SetAttribute("SourceDlyorder", "0");
            ndxXmlRec.SetAttribute("SourceTimeStamp", "0");
            ndxXmlRec.SetAttribute("BillTotal", index.money);
            ndxXmlRec.SetAttribute("WTypeID", "");
            ndxXmlRec.SetAttribute("Compact", "");
            ndxXmlRec.SetAttribute("UserDefined01", "");
            ndxXmlRec.SetAttribute("UserDefined02", "");
            // The bill number is stored twice, in Number and in UserDefined03.
            ndxXmlRec.SetAttribute("UserDefined03", billNum);
            ndxXmlRec.SetAttribute("UserDefined04", "");
            ndxXmlRec.SetAttribute("UserDefined05", "");
            ndxXmlRec.SetAttribute("UserDefined06", "");
            ndxXmlRec.SetAttribute("UserDefined07", "");
            ndxXmlRec.SetAttribute("UserDefined08", "");
            // UserDefined09 holds the fixed currency name 人民币 (RMB).
            ndxXmlRec.SetAttribute("UserDefined09", "人民币");
            ndxXmlRec.SetAttribute("UserDefined10", "1");
            ndxXmlRec.SetAttribute("UserDefined11", "");
            ndxXmlRec.SetAttribute("UserDefined12", "");
            ndxXmlRec.SetAttribute("UserDefined13", "");
            ndxXmlRec.SetAttribute("UserDefined14", "0");
            ndxXmlRec.SetAttribute("UserDefined15", "0");
            ndxXmlRec.SetAttribute("UserDefined16", "0");
            ndxXmlRec.SetAttribute("MatchQty", "0");
            ndxXmlRec.SetAttribute("AuditLeveal", "0");
            ndxXmlRec.SetAttribute("BTypeID2", "");
            ndxXmlRec.SetAttribute("Appoint", "0");
            ndxXmlRec.SetAttribute("NoteCode", "");
            ndxXmlRec.SetAttribute("isPreARAP", "1");
            ndxXmlRec.SetAttribute("SettleType", "0");
            ndxXmlRec.SetAttribute("CancelType", "0");
            ndxXmlRec.SetAttribute("Acc", "1");
            ndxXmlRec.SetAttribute("BillType", "0");
            ndxXmlRec.SetAttribute("InvoiceNumber", "");
            ndxXmlRec.SetAttribute("SourceVchname", "");
            ndxXmlRec.SetAttribute("SourceNumber", "");
            ndxXmlRec.SetAttribute("PlanVchType", "");
            ndxXmlRec.SetAttribute("DateBegin", "");
            ndxXmlRec.SetAttribute("DateEnd", "");
            ndxXmlRec.SetAttribute("ManHour", "0");
            ndxXmlRec.SetAttribute("Leveal", "0");
            ndxXmlRec.SetAttribute("NormCost", "0");
            ndxXmlRec.SetAttribute("CloseDate", "");
            ndxXmlRec.SetAttribute("IsQMCheck", "0");
            ndxXmlRec.SetAttribute("ModifyPerson", erpcfg.EtypeInfo?.EFullName);
            ndxXmlRec.SetAttribute("ModifyPersonID", erpcfg.ETypeId);
            // LogOnDate comes from the local clock when the bill is built, not from the payment's
            // creation time, so it can differ from Date.
            ndxXmlRec.SetAttribute("LogOnDate", DateTime.Now.ToString("yyyy-MM-dd"));

            // Appending the record to Root and Root to the document gives <Root><Record
            // .../></Root>. InnerXml below serialises exactly this, without an XML declaration.
            ndxXmlRoot.AppendChild(ndxXmlRec);
            ndxXmlDoc.AppendChild(ndxXmlRoot);

            XmlDocument dlyXmlDoc = new XmlDocument();
            XmlElement dlyXmlRoot = dlyXmlDoc.CreateElement("Root");
            XmlElement dlyXmlRec = dlyXmlDoc.CreateElement("Record");

            // The detail document holds one Record at RowNo 0, which books the whole amount
            // against the configured account erpcfg.AtypeId.
            dlyXmlRec.SetAttribute("RowNo", "0");
            dlyXmlRec.SetAttribute("Vchcode", "0");
            dlyXmlRec.SetAttribute("Vchtype", ((int)VchType.MK_COL).ToString());
            dlyXmlRec.SetAttribute("Date", billDate);
            dlyXmlRec.SetAttribute("Period", billPeriod);
            dlyXmlRec.SetAttribute("ATypeID", erpcfg.AtypeId);
            dlyXmlRec.SetAttribute("BTypeID", erpcfg.BTypeId);
            dlyXmlRec.SetAttribute("ETypeID", erpcfg.ETypeId);
            dlyXmlRec.SetAttribute("KTypeID", "");
            dlyXmlRec.SetAttribute("KTypeID2", "");
            dlyXmlRec.SetAttribute("PTypeID", "");
            dlyXmlRec.SetAttribute("ProjectID", "");
            dlyXmlRec.SetAttribute("MTypeID", "");
            dlyXmlRec.SetAttribute("ETypeID2", "");
            dlyXmlRec.SetAttribute("Position", "");
            dlyXmlRec.SetAttribute("Position2", "");
            dlyXmlRec.SetAttribute("DifAtype", "0");
            dlyXmlRec.SetAttribute("BlockNo", "");
            dlyXmlRec.SetAttribute("ProDate", "");
            dlyXmlRec.SetAttribute("CostMode", "0");
            dlyXmlRec.SetAttribute("SourceVchcode", "0");
            dlyXmlRec.SetAttribute("SourceVchtype", "0");
            dlyXmlRec.SetAttribute("SourceDlyorder", "0");
            dlyXmlRec.SetAttribute("Unit", "1");
            dlyXmlRec.SetAttribute("Qty", "0");
            dlyXmlRec.SetAttribute("Price", "0");
            dlyXmlRec.SetAttribute("Total", index.money);
            dlyXmlRec.SetAttribute("Discount", "1");
            dlyXmlRec.SetAttribute("DiscountPrice", "0");
            dlyXmlRec.SetAttribute("DiscountTotal", "0");
            dlyXmlRec.SetAttribute("Tax", "0");
            dlyXmlRec.SetAttribute("TaxPrice", "0");
            dlyXmlRec.SetAttribute("TaxTotal", "0");
            dlyXmlRec.SetAttribute("Tax_Total", "0");
            dlyXmlRec.SetAttribute("Qty2", "0");
            dlyXmlRec.SetAttribute("InvoceTotal", "0");
            dlyXmlRec.SetAttribute("Comment", ABillImportUtil.GetDetailCommentStr(index, 255));
            dlyXmlRec.SetAttribute("UsedType", "1");
            dlyXmlRec.SetAttribute("Pdetail", "0");
            dlyXmlRec.SetAttribute("UserDefined01", "");
            dlyXmlRec.SetAttribute("UserDefined02", "");
            dlyXmlRec.SetAttribute("UserDefined03", "");
            dlyXmlRec.SetAttribute("UserDefined04", "");
            dlyXmlRec.SetAttribute("QtyOther", "0");
            dlyXmlRec.SetAttribute("WTypeID", "");
            dlyXmlRec.SetAttribute("Dlyorder", "0");
            dlyXmlRec.SetAttribute("Freedom01", "");
            dlyXmlRec.SetAttribute("Freedom02", "");
            dlyXmlRec.SetAttribute("Freedom03", "");
            dlyXmlRec.SetAttribute("Freedom04", "");
            dlyXmlRec.SetAttribute("Freedom05", "");
            dlyXmlRec.SetAttribute("Freedom06", "");
            dlyXmlRec.SetAttribute("Freedom07", "");
            dlyXmlRec.SetAttribute("Freedom08", "");
            dlyXmlRec.SetAttribute("Freedom09", "");
            dlyXmlRec.SetAttribute("Freedom10", "");
            dlyXmlRec.SetAttribute("Freedom11", "");
            dlyXmlRec.SetAttribute("Freedom12", "");
            dlyXmlRec.SetAttribute("Freedom13", "");
            dlyXmlRec.SetAttribute("Freedom14", "0");
            dlyXmlRec.SetAttribute("Freedom15", "0");
            dlyXmlRec.SetAttribute("Freedom16", "0");
            dlyXmlRec.SetAttribute("FreeDomDateDif", "0");
            dlyXmlRec.SetAttribute("InNumber", "");
            dlyXmlRec.SetAttribute("InVchcode", "0");
            dlyXmlRec.SetAttribute("InVchtype", "0");
            dlyXmlRec.SetAttribute("InDlyorder", "0");
            dlyXmlRec.SetAttribute("OfferQty", "0");
            dlyXmlRec.SetAttribute("RequireDate", "");
            dlyXmlRec.SetAttribute("WorkHour", "0");
            dlyXmlRec.SetAttribute("SourceVchCode2", "0");
            dlyXmlRec.SetAttribute("SourceVchType2", "0");
            dlyXmlRec.SetAttribute("WorkGroupId", "");
            dlyXmlRec.SetAttribute("WorkPlanVchCode", "0");
            dlyXmlRec.SetAttribute("FinishDate", "");
            dlyXmlRec.SetAttribute("Leveal", "0");
            dlyXmlRec.SetAttribute("ProcessTypeID", "");
            dlyXmlRec.SetAttribute("NextProcessTypeID", "");
            dlyXmlRec.SetAttribute("ComPact", "");
            dlyXmlRec.SetAttribute("CurrentStep", "0");
            dlyXmlRec.SetAttribute("AllSteps", "0");
            dlyXmlRec.SetAttribute("DateBegin", "");
            dlyXmlRec.SetAttribute("TimeStamp", "0");
            dlyXmlRec.SetAttribute("FixId", "0");
            dlyXmlRec.SetAttribute("BomType", "");
            dlyXmlRec.SetAttribute("ReFill", "0");
            dlyXmlRoot.AppendChild(dlyXmlRec);
            dlyXmlDoc.AppendChild(dlyXmlRoot);

            // nVchtype is the literal 4, while both records use (int)VchType.MK_COL, which the
            // header comment gives as 4. The two must change together.
            db.AddInParam("nVchtype", 4);
            db.AddInParam("nVchcode", 0);
            // All parameters are bound before ExecProc, and the output and return values are read
            // only after it.
            db.AddInParam("NdxXML", ndxXmlDoc.InnerXml);
            db.AddInParam("DlyXML", dlyXmlDoc.InnerXml);

            // ErrorMessage is declared as a string output parameter of size 50.
            db.AddOutParam("ErrorMessage", System.Data.DbType.String, 50);
            db.AddReturnParam();
            db.ExecProc("P_Bill_Draft_Gathering");

            var ErrorMessage = db.GetOutParamValue<string>("ErrorMessage");
            return db.GetReturnValue<int>();
        }
    }
}
