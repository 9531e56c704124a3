/*
 * Records warehouse (WMS) callbacks against ERP purchase and sale documents through the IDataBase
 * wrapper, reading and writing the Dlyndx, Dlyndxorder and BakDlyOrder tables. The warehouse
 * callbacks find an ERP bill by number and append the incoming WMS number to its comma-separated
 * UserDefined10 column. For sales, the TMS number is also appended to UserDefined09. The order
 * callbacks first check for an existing bill and load the order header and lines as a two-table
 * DataSet. They render each table as Root/Record XML and pass both strings to a draft-saving
 * stored procedure; a negative return value is reported as failure. Each callback returns an empty
 * string on success and a Chinese error message otherwise, and each query adds its named
 * parameters to db just before it runs.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.Enum;
using System;
using System.Data;
using System.Linq;
using System.Xml;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.Base
{
    /// <summary>
    /// ERP-side handler for WMS callbacks. Its public methods override members of IWMS, and the
    /// protected virtual query and XML builders let a subclass replace one step of an order
    /// callback without rewriting the rest of it.
    /// </summary>
    public class WMS : IWMS
    {
        protected const string BillType = "0";    //单据类型 0 为标准版 1为分销版

        /// <summary>
        /// Voucher-type codes. In this file BuyVchtype and SalenVchtype are the ones that drive the
        /// code: they are written as Vchtype in the generated XML, passed as nVchtype to the
        /// procedures, used as the duplicate-check filter, and used as the cases in GetBillNumber's
        /// switch.
        /// </summary>
        public const int BuyOrderVchtype = 150;

        /// <summary>
        /// 采购入库
        /// </summary>
        public const int BuyVchtype = 34;

        public const int EvaluateVchtype = 161;

        /// <summary>
        /// 采购退货
        /// </summary>
        public const int BuyReturnVchtype = 6;

        /// <summary>
        /// 销售出库单类型 2015-09-07
        /// </summary>
        public const int SalenVchtype = 11;

        /// <summary>
        /// Sale bills built by this class are typed with SalenVchtype (11), not with this value,
        /// both in their XML and in IsExitBySaleOrder.
        /// </summary>
        public const int SaleVchtype = 151;

        public const int SaleReturnVchtype = 45;

        /// <summary>
        /// 其他入库订单
        /// </summary>
        public const int OtherInOrderVchtype = 140;

        /// <summary>
        /// 其他出库订单
        /// </summary>
        public const int OtherOutOrderVchtype = 141;

        /// <summary>
        /// 调拨
        /// </summary>
        public const int TransferVchtype = 21;

        public const int TransferVchtype2 = 17;

        /// <summary>
        /// 报损
        /// </summary>
        public const int LossReportBillType = 9;

        /// <summary>
        /// 报益
        /// </summary>
        public const int OverflowBillType = 14;

        public const int DisAndAssVchtype = 16;

        public const int InventoryType = 300;

        public const int PaymentBillType = 4;

        #region 采购

        /// <summary>
        /// 采购入库的操作
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override string BuyWarehouseCallBack(IDataBase db, int shopID, ParamCallBack param)
        {
            // Both numbers are required. The ERP number locates the bill, and the WMS number is
            // the value that gets recorded on it.
            if (string.IsNullOrEmpty(param.ERPBillNo) || string.IsNullOrEmpty(param.WMSBillNo)) return "请传入单号信息";

            db.AddInParam("ERPBillNo", param.ERPBillNo);
            // The lookup filters only on NUMBER, with no voucher type, so the later update touches
            // every Dlyndx row that carries this number.
            string sql = "select * from dlyndx  where NUMBER=@ERPBillNo ";

            var drERP = db.GetDataRow(sql);
            if (drERP == null)
                return "ERP单据编号不正确";

            // UserDefined10 holds every WMS number received for this bill as a comma-separated
            // list: an empty cell plus W2 becomes W2, and W1 plus W2 becomes W1,W2. Nothing checks
            // for repeats, so a callback sent twice records its number twice.
            string wmsBillNo = drERP["UserDefined10"].ToString();
            if (!string.IsNullOrEmpty(wmsBillNo))
                wmsBillNo += ",";

            wmsBillNo += param.WMSBillNo;


            db.AddInParam("ERPBillNo", param.ERPBillNo);
            db.AddInParam("UserDefined10", wmsBillNo);

            // The full rebuilt list is written back, replacing the column's previous content; a
            // false result from ExecSQL becomes the failure message.
            sql = @"update dlyndx set UserDefined10=@UserDefined10 where NUMBER=@ERPBillNo  ";
            if (!db.ExecSQL(sql))
                return "入库失败";

            return "";
        }

        /// <summary>
        /// 生成一张商品采购单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override string BuyOrderCallBack(IDataBase db, int shopID, ParamCallBack param)
        {
            // The ERP number selects the purchase order to copy. The WMS number is the duplicate
            // key and is also stamped on the new bill.
            if (string.IsNullOrEmpty(param.ERPBillNo) || string.IsNullOrEmpty(param.WMSBillNo)) return "请传入单号信息";

            //查询该采购单是否已存在 
            var IsExitBuyOrder = IsExitByWMSNumber(db, param.WMSBillNo, shopID, 1);
            // IsExitByWMSNumber returns the number of a bill already made for this WMS number, or
            // blank. Any non-blank result stops the call, and the message names that earlier bill.
            if (!IsExitBuyOrder.IsNullOrWhiteSpace()) return "WMS单号：" + param.WMSBillNo + ",已生成相关采购单：" + IsExitBuyOrder;


            // Tables[0] holds the order header and Tables[1] its lines; both are selected by the
            // ERP order number.
            var dsBuyOrder = GetBuyOrderInfo(db, param.ERPBillNo);
            if (dsBuyOrder == null) return "未找到采购订单相关信息！";

            // A blank generated number aborts the call before anything is written to the database.
            string number = GetBillNumber(db, shopID, param.WMSBillNo);
            if (number.IsNullOrWhiteSpace()) return "生成单据编号错误";


            DataTable dlyndxorder = dsBuyOrder.Tables[0];
            if (dlyndxorder == null || dlyndxorder.Rows.Count <= 0) return "未找到采购订单相关信息！";
            // The header row is edited only in memory. Number becomes the generated bill number,
            // and Date becomes the caller's billDate or today as yyyy-MM-dd, so GetXmlBuyOrder
            // emits these instead of the order's own values.
            dlyndxorder.Rows[0]["Number"] = number;
            dlyndxorder.Rows[0]["Date"] = param.billDate.IsNullOrWhiteSpace() ? DateTime.Now.ToString("yyyy-MM-dd") : param.billDate;


            DataTable bakDlyOrder = dsBuyOrder.Tables[1];
            // The WMS number is written into UserDefined10 of the new header, the same column that
            // BuyWarehouseCallBack appends to.
            var NdxXML = GetXmlBuyOrder(dlyndxorder, bakDlyOrder, param.WMSBillNo);
            if (string.IsNullOrEmpty(NdxXML)) return "未找到采购订单相关信息！";


            // An order with no lines yields an empty string here, and the call fails without
            // saving anything.
            var DlyXML = GetXmlbakBuyOrder(bakDlyOrder);
            if (string.IsNullOrEmpty(DlyXML)) return "未找到采购订单相关明细信息！";

            // Parameters left on db from the earlier lookups are cleared before the procedure's
            // own set is added.
            db.ClearParam();
            db.AddInParam("nVchtype", SalenVchtype);
            db.AddInParam("nVchcode", 0);//注意参数类型
            db.AddInParam("NdxXML", NdxXML);
            db.AddInParam("DlyXML", DlyXML);
            db.AddInParam("SNXml", "");
            // ErrorMessage comes back as text of up to 10000 characters and is copied into the
            // failure message.
            db.AddOutParam("ErrorMessage", System.Data.DbType.String, 10000);
            db.AddReturnParam();

            db.ExecProc("P_Bill_Draft_Buy");
            string saleOrder = db.GetOutParamValue<string>("ErrorMessage");
            // Only a negative return value counts as failure. Zero or a positive value is treated
            // as success even if ErrorMessage holds text.
            if (db.GetReturnValue<int>() < 0)
                return "采购单写入失败！单据编号：" + param.ERPBillNo + "Message:" + saleOrder;


            return "";
        }

        /// <summary>
        /// 获取采购订单信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ERPBillNo"></param>
        /// <returns></returns>
        protected virtual DataSet GetBuyOrderInfo(IDataBase db, string ERPBillNo)
        {
            // Two statements in one batch give a two-table DataSet: first the header from
            // Dlyndxorder, then its lines from BakDlyOrder, both bound to @Number. The condition
            // a.PtypeId=p.typeId in the WHERE clause turns the ptype left join into an inner one,
            // so a line whose product has no ptype row is dropped.
            string sql = @"select  a.Vchcode,a.VchType,a.[Date],a.Number,a.summary,a.btypeid,a.etypeid,a.ktypeid,a.period,a.InputNo,a.Total,a.ToDate,
                                              a.ProjectID,a.AuditLeveal,a.IsQMCheck,a.ModifyPerson
                                      from Dlyndxorder a 
                                      where a.Number=@Number;

                                    SELECT a.Vchcode,a.Vchtype,a.Date,a.Period,a.BTypeID,a.ETypeID,a.KTypeID,a.PTypeID,a.ProjectID,a.MTypeID,a.BlockNo,a.ProDate,a.ProduceDate,a.SourceVchcode,a.SourceVchtype,a.SourceDlyorder,a.Unit,a.Qty,a.Price,a.Total,a.Discount,a.DiscountPrice,a.DiscountTotal,a.Tax,a.TaxPrice,
                                           a.TaxTotal,a.Tax_Total,a.Comment,a.UsedType,a.QtyOther,a.Dlyorder,a.FreeDomDateDif,a.BomType,a.BtypeOtherCode,a.DetailSign 
                                           ,p.UserCode AS skuNo,p.FullName AS SkuName 
                                    FROM BakDlyOrder a
	                                LEFT JOIN ptype p ON a.PtypeId= p.typeId
	                                left join CommonUnit pu on a.unit=pu.Rec
	                                left join Dlyndxorder b on a.Vchcode=b.Vchcode
	                                where a.PtypeId=p.typeId AND b.Number=@Number
	                                order by a.Vchcode asc ";

            // This single Number parameter serves both statements of the batch.
            db.AddInParam("Number", ERPBillNo);
            return db.GetDataSet(sql);


        }

        /// <summary>
        /// 获取商品采购单的xml
        /// </summary>
        /// <param name="dlyndxorder"></param>
        /// <param name="bakDlyOrder"></param>
        /// <returns></returns>
        protected virtual string GetXmlBuyOrder(DataTable dlyndxorder, DataTable bakDlyOrder, string WMSBillNo)
        {
            //创建xml
            XmlDocument xdoc = new XmlDocument();
            //创建节点Root
            XmlElement rootNode = xdoc.CreateElement("Root");

            // Exactly one Record is built, from the first header row. That row is read unchecked,
            // so the caller must already have confirmed the header table has a row.
            XmlElement node = xdoc.CreateElement("Record");
            DataRow row = dlyndxorder.Rows[0];
            double total = 0;
            if (bakDlyOrder != null && bakDlyOrder.Rows.Count > 0)
            {
                for (int i = 0; i < bakDlyOrder.Rows.Count; i++)
                {
                    // BillTotal is the sum over all lines of Total plus TaxTotal: lines of 100 +
                    // 13 and 50 + 6.5 give 169.5. double.Parse uses the current culture and throws
                    // on an empty cell, which is what a DBNull value becomes through ToString.
                    total = total + double.Parse(bakDlyOrder.Rows[i]["Total"].ToString()) + double.Parse(bakDlyOrder.Rows[i]["TaxTotal"].ToString());
                }
            }

            node.SetAttribute("Vchcode", "0");
            // Vchtype is the purchase type BuyVchtype. The order's own type survives only in
            // SourceVchtype.
            node.SetAttribute("Vchtype", BuyVchtype.ToString());
            node.SetAttribute("Date", row["Date"].ToString());
            // Number and Date were rewritten by BuyOrderCallBack, so they carry the generated
            // number and the chosen bill date.
            node.SetAttribute("Number", row["Number"].ToString());
            node.SetAttribute("Summary", row["summary"].ToString());
            node.SetAttribute("PTypeID", "");
            node.SetAttribute("BTypeID", row["btypeid"].ToString());
            node.SetAttribute("ETypeID", row["etypeid"].ToString());
            node.SetAttribute("KTypeID", row["ktypeid"].ToString());
            node.SetAttribute("KTypeID2", "");
            node.SetAttribute("SettleBtypeId", row["btypeid"].ToString());
            node.SetAttribute("MTypeID", "");
            node.SetAttribute("IfCheck", "");
            node.SetAttribute("DifAtype", "0");
            node.SetAttribute("Period", row["period"].ToString());
            node.SetAttribute("RedWord", "F");
            node.SetAttribute("RedOld", "F");
            node.SetAttribute("InputNo", row["InputNo"].ToString());
            node.SetAttribute("Draft", "1");
            node.SetAttribute("Total", row["Total"].ToString());
            node.SetAttribute("GatheringDate", "");
            node.SetAttribute("ToDate", row["ToDate"].ToString());
            node.SetAttribute("ProjectID", row["ProjectID"].ToString());
            node.SetAttribute("ProjectID2", "");
            node.SetAttribute("ETypeID2", "");
            // The source attributes tie the new bill to the order: SourceVchcode and
            // SourceDlyorder both take the order header's vchcode.
            node.SetAttribute("SourceVchcode", row["vchcode"].ToString());
            node.SetAttribute("SourceVchtype", row["Vchtype"].ToString());
            node.SetAttribute("SourceDlyorder", row["vchcode"].ToString());
            node.SetAttribute("SourceTimeStamp", "");
            // Total copies the order header's stored total, while BillTotal is the line sum
            // computed above, so the two attributes can differ.
            node.SetAttribute("BillTotal", total.ToString());
            node.SetAttribute("WTypeID", "");
            node.SetAttribute("Compact", "");
            node.SetAttribute("UserDefined01", "");
            node.SetAttribute("UserDefined02", "");
            node.SetAttribute("UserDefined03", "");
            node.SetAttribute("UserDefined04", "");
            node.SetAttribute("UserDefined05", "");
            node.SetAttribute("UserDefined06", "");
            node.SetAttribute("UserDefined07", "");
            node.SetAttribute("UserDefined08", "");
            node.SetAttribute("UserDefined09", "");
            // The WMS number is recorded on the new purchase header.
            node.SetAttribute("UserDefined10", WMSBillNo);
            node.SetAttribute("UserDefined11", "");
            node.SetAttribute("UserDefined12", "");
            node.SetAttribute("UserDefined13", "");
            node.SetAttribute("UserDefined14", "0.00000000");
            node.SetAttribute("UserDefined15", "0.00000000");
            node.SetAttribute("UserDefined16", "0.00000000");
            node.SetAttribute("MatchQty", "0.00000000");
            node.SetAttribute("AuditLeveal", row["AuditLeveal"].ToString());
            node.SetAttribute("BTypeID2", "");
            node.SetAttribute("Appoint", "1");
            node.SetAttribute("NoteCode", "");
            node.SetAttribute("isPreARAP", "0");
            node.SetAttribute("SettleType", "0");
            node.SetAttribute("CancelType", "0");
            node.SetAttribute("Acc", "1");
            node.SetAttribute("BillType", "0");
            node.SetAttribute("InvoiceNumber", "");
            node.SetAttribute("SourceVchname", "");
            node.SetAttribute("SourceNumber", row["Number"].ToString());
            node.SetAttribute("BillTimeStamp", "0");
            node.SetAttribute("PlanVchType", "");
            node.SetAttribute("DateBegin", "");
            node.SetAttribute("DateEnd", "");
            node.SetAttribute("ManHour", "0.00");
            node.SetAttribute("Leveal", "0");
            node.SetAttribute("NormCost", "0");
            node.SetAttribute("ProcessOrder", "0");
            node.SetAttribute("ProcessOrderStr", "");
            node.SetAttribute("ProcessTypeID", "");
            node.SetAttribute("NextProcessTypeID", "");
            node.SetAttribute("CloseDate", "");
            node.SetAttribute("IsQMCheck", row["IsQMCheck"].ToString());
            node.SetAttribute("ModifyPerson", row["ModifyPerson"].ToString());
            node.SetAttribute("ModifyPersonID", "");
            node.SetAttribute("LogOnDate", row["Date"].ToString());
            node.SetAttribute("ProduceType", "0");

            //将Record添加为Root根节点
            rootNode.AppendChild(node);
            xdoc.AppendChild(rootNode);

            // InnerXml returns the serialized Root element with no XML declaration, because none
            // was added to the document.
            return xdoc.InnerXml;
        }

        /// <summary>
        /// 获取商品采购单明细的xml
        /// </summary>
        /// <param name="bakDlyOrder"></param>
        /// <returns></returns>
        protected virtual string GetXmlbakBuyOrder(DataTable bakDlyOrder)
        {
            //创建xml
            XmlDocument xdoc = new XmlDocument();
            //创建节点Root
            XmlElement rootNode = xdoc.CreateElement("Root");
            // Zero lines yields an empty string rather than an empty Root, and BuyOrderCallBack
            // treats that as failure.
            if (bakDlyOrder == null || bakDlyOrder.Rows.Count < 1)
            {
                return "";
            }
            var rows = bakDlyOrder.Rows;
            for (int i = 0; i < rows.Count; i++)
            {
                XmlElement node = xdoc.CreateElement("Record");
                // RowNo counts from 1 in DataTable order, which follows the query's ORDER BY
                // Vchcode.
                node.SetAttribute("RowNo", (i + 1).ToString());
                node.SetAttribute("Vchcode", "0");
                // Each line is typed as a purchase and gets Vchcode 0 like the header.
                // SourceVchcode, SourceVchtype and SourceDlyorder point back at the originating
                // order line.
                node.SetAttribute("Vchtype", BuyVchtype.ToString());
                node.SetAttribute("Date", rows[i]["Date"].ToString());
                node.SetAttribute("Period", rows[i]["Period"].ToString());
                node.SetAttribute("ATypeID", "");
                node.SetAttribute("BTypeID", rows[i]["BTypeID"].ToString());
                node.SetAttribute("ETypeID", rows[i]["ETypeID"].ToString());
                node.SetAttribute("KTypeID", rows[i]["KTypeID"].ToString());
                node.SetAttribute("KTypeID2", "");
                node.SetAttribute("PTypeID", rows[i]["PTypeID"].ToString());
                node.SetAttribute("ProjectID", rows[i]["ProjectID"].ToString());
                node.SetAttribute("MTypeID", rows[i]["MTypeID"].ToString());
                node.SetAttribute("ETypeID2", "");
                node.SetAttribute("Position", "");
                node.SetAttribute("Position2", "");
                node.SetAttribute("DifAtype", "0");
                node.SetAttribute("BlockNo", rows[i]["BlockNo"].ToString());

                node.SetAttribute("ProDate", rows[i]["ProDate"].ToString());
                node.SetAttribute("ProduceDate", rows[i]["ProduceDate"].ToString());
                node.SetAttribute("CostMode", "");
                node.SetAttribute("SourceVchcode", rows[i]["VchCode"].ToString());
                node.SetAttribute("SourceVchtype", rows[i]["Vchtype"].ToString());
                node.SetAttribute("SourceDlyorder", rows[i]["Dlyorder"].ToString());
                node.SetAttribute("SourceVchCode2", "0");
                node.SetAttribute("SourceVchType2", "0");
                node.SetAttribute("SourceDlyorder2", "0");
                node.SetAttribute("Unit", rows[i]["Unit"].ToString());


                node.SetAttribute("Qty", rows[i]["Qty"].ToString());
                node.SetAttribute("Price", rows[i]["Price"].ToString());//单位售价

                node.SetAttribute("Total", rows[i]["Total"].ToString());
                node.SetAttribute("Discount", rows[i]["Discount"].ToString());
                node.SetAttribute("DiscountPrice", rows[i]["DiscountPrice"].ToString());
                node.SetAttribute("DiscountTotal", rows[i]["DiscountTotal"].ToString());
                node.SetAttribute("Tax", rows[i]["Tax"].ToString());
                node.SetAttribute("TaxPrice", rows[i]["TaxPrice"].ToString());
                node.SetAttribute("TaxTotal", rows[i]["TaxTotal"].ToString());
                node.SetAttribute("Tax_Total", rows[i]["Tax_Total"].ToString());
                node.SetAttribute("Qty2", "0.0000");
                node.SetAttribute("InvoceTotal", "0.00");
                node.SetAttribute("Comment", rows[i]["Comment"].ToString());
                node.SetAttribute("UsedType", rows[i]["UsedType"].ToString());
                node.SetAttribute("Pdetail", "0");
                node.SetAttribute("UserDefined01", "");
                node.SetAttribute("UserDefined02", "");
                node.SetAttribute("UserDefined03", "");
                node.SetAttribute("UserDefined04", "");
                node.SetAttribute("QtyOther", rows[i]["QtyOther"].ToString());
                node.SetAttribute("WTypeID", "");
                node.SetAttribute("Dlyorder", rows[i]["Dlyorder"].ToString());
                node.SetAttribute("Freedom01", "");
                node.SetAttribute("Freedom02", "");
                node.SetAttribute("Freedom03", "");
                node.SetAttribute("Freedom04", "");
                node.SetAttribute("Freedom05", "");
                node.SetAttribute("Freedom06", "");
                node.SetAttribute("Freedom07", "");
                node.SetAttribute("Freedom08", "");
                node.SetAttribute("Freedom09", "");
                node.SetAttribute("Freedom10", "");
                node.SetAttribute("Freedom11", "");
                node.SetAttribute("Freedom12", "");
                node.SetAttribute("Freedom13", "");
                node.SetAttribute("Freedom14", "0.00000000");
                node.SetAttribute("Freedom15", "0.00000000");
                node.SetAttribute("Freedom16", "0.00000000");
                node.SetAttribute("FreeDomDateDif", rows[i]["FreeDomDateDif"].ToString());
                node.SetAttribute("InNumber", "");
                node.SetAttribute("InVchcode", "0");
                node.SetAttribute("InVchtype", "0");
                node.SetAttribute("InDlyorder", "0");
                node.SetAttribute("OfferQty", "0.0000");
                node.SetAttribute("RequireDate", "");
                node.SetAttribute("WorkHour", "0.0000");
                node.SetAttribute("WorkGroupId", "");
                node.SetAttribute("WorkPlanVchCode", "0");
                node.SetAttribute("FinishDate", "");
                node.SetAttribute("Leveal", "0");
                node.SetAttribute("ProcessTypeID", "");
                node.SetAttribute("NextProcessTypeID", "");
                node.SetAttribute("ComPact", "");
                node.SetAttribute("CurrentStep", "0");
                node.SetAttribute("AllSteps", "0");
                node.SetAttribute("DateBegin", "");
                node.SetAttribute("TimeStamp", "0");
                node.SetAttribute("FixId", "0");
                node.SetAttribute("BomType", rows[i]["BomType"].ToString());
                node.SetAttribute("ReFill", "0");
                node.SetAttribute("BtypeOtherCode", rows[i]["BtypeOtherCode"].ToString());
                node.SetAttribute("DetailSign", "0");
                // The _Unit price attributes repeat Price, DiscountPrice and TaxPrice unchanged.
                node.SetAttribute("Price_Unit", rows[i]["Price"].ToString());
                node.SetAttribute("DiscountPrice_Unit", rows[i]["DiscountPrice"].ToString());
                node.SetAttribute("TaxPrice_Unit", rows[i]["TaxPrice"].ToString());

                //将Record添加为Root根节点
                rootNode.AppendChild(node);
            }
            xdoc.AppendChild(rootNode);

            return xdoc.InnerXml;
        }

        #endregion


        /// <summary>
        /// 获取单据编号
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="billDate"></param>
        /// <param name="billType"></param>
        /// <returns></returns>
        public override string GetBillNumber(IDataBase db, int shopID, string billDate, int billType)
        {
            // The number is built as EC, the shop id and an underscore, then a type prefix, the
            // bill date and a sequence part. Only SalenVchtype (XS-) and BuyVchtype (JH-) are
            // handled; any other type returns an empty string before the database is called.
            string number = $@"EC{shopID}_";
            switch (billType)
            {
                case SalenVchtype:
                    number += "XS-"; break;
                case BuyVchtype:
                    number += "JH-"; break;
                default:
                    return "";
            }
            // A blank billDate is replaced by today as yyyy-MM-dd. The same text is both embedded
            // in the number and sent to the procedure as szDate.
            billDate = billDate.IsNullOrWhiteSpace() ? DateTime.Now.ToString("yyyy-MM-dd") : billDate;
            number += billDate;
            // p_jxc_GetVchNumber is called with nWork 2 and an empty szNumberin, and its result
            // comes back in the szNumber output.
            db.AddInParam("nWork", 2);
            db.AddInParam("nVchtype", billType);
            db.AddInParam("szDate", billDate);
            db.AddInParam("szNumberin", "");
            db.AddOutParam("szNumber", System.Data.DbType.String, 1000);
            db.AddReturnParam();
            db.ExecProc("p_jxc_GetVchNumber");

            string row = db.GetOutParamValue<string>("szNumber");
            // A result shorter than five characters is read as an integer, incremented and
            // zero-padded to five. For example, shop 3 with BuyVchtype and an output of 7 gives
            // EC3_JH-, then billDate, then -00008. A result of five or more characters is used as
            // returned.
            if (5 > row.Length)
                row = (row.ToInt32IfNull(0) + 1).ToString().PadLeft(5, '0');
            return number + "-" + row;
        }

        #region 销售

        /// <summary>
        /// 销售出库
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override string SaleWarehouseCallBack(IDataBase db, int shopID, ParamCallBack param)
        {
            // Both numbers are required. The TMS number is not checked and is appended whatever it
            // holds.
            if (string.IsNullOrEmpty(param.ERPBillNo) || string.IsNullOrEmpty(param.WMSBillNo)) return "请传入单号信息";

            db.AddInParam("ERPBillNo", param.ERPBillNo);
            string sql = "select * from dlyndx  where NUMBER=@ERPBillNo ";

            var drERP = db.GetDataRow(sql);
            if (drERP == null)
                return "ERP单据编号不正确";

            // UserDefined10 collects WMS numbers and UserDefined09 collects TMS numbers, each as a
            // comma-separated list; for example, W1 and T1 become W1,W2 and T1,T2.
            string wmsBillNo = drERP["UserDefined10"].ToString();
            string tmsBillNo = drERP["UserDefined09"].ToString();

            if (!string.IsNullOrEmpty(wmsBillNo))
                wmsBillNo += ",";
            wmsBillNo += param.WMSBillNo;


            // The comma is added whenever the stored list is non-empty, so an empty TMSBillNo
            // turns T1 into T1 with a trailing comma. A repeated number is appended again.
            if (!string.IsNullOrEmpty(tmsBillNo))
                tmsBillNo += ",";
            tmsBillNo += param.TMSBillNo;
            db.AddInParam("ERPBillNo", param.ERPBillNo);
            db.AddInParam("UserDefined10", wmsBillNo);
            db.AddInParam("UserDefined09", tmsBillNo);

            // Both lists are written in one statement to every Dlyndx row that has this number.
            sql = @"update dlyndx set UserDefined10=@UserDefined10,UserDefined09=@UserDefined09 where NUMBER=@ERPBillNo  ";
            if (!db.ExecSQL(sql))
                return "入库失败";

            return "";
        }

        /// <summary>
        /// 出库订单写入ERP必传的有: param.ERPBillNo, param.WMSBillNo, param.TMSBillNo;
        ///
        /// 写入到erp的userDefine10
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override string SaleOrderCallBack(IDataBase db, int shopID, ParamCallBack param)
        {
            // Only the ERP and WMS numbers are checked here. TMSBillNo passes straight through to
            // UserDefined09 of the new sale bill.
            if (string.IsNullOrEmpty(param.ERPBillNo) || string.IsNullOrEmpty(param.WMSBillNo)) return "请传入单号信息";


            return SaleWarehouse(db, shopID, param);
        }

        /// <summary>
        /// 由销售订单生成销售单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        protected virtual string SaleWarehouse(IDataBase db, int shopID, ParamCallBack param)
        {
            //查询该销售单是否已存在 
            var IsExitSaleOrder = IsExitBySaleOrder(db, param.ERPBillNo);
            // The check looks for a Dlyndx row of type SalenVchtype with the order's own number.
            // GetXmlSaleOrder copies that same Number into the new bill, so a second callback for
            // the same order is refused once the first bill exists.
            if (IsExitSaleOrder) return "销售单据已存在";

            // Unlike the purchase path, no new bill number is generated here; the sale bill keeps
            // the order's number.
            var dsSaleOrder = GetSaleOrderInfo(db, param.ERPBillNo);
            if (dsSaleOrder == null) return "未找到销售订单相关信息！";


            // An empty header table is caught by GetXmlSaleOrder, and a table with no lines is
            // caught by GetXmlbakSaleOrder.
            DataTable dlyndxorder = dsSaleOrder.Tables[0];
            DataTable bakDlyOrder = dsSaleOrder.Tables[1];
            // The whole param object is passed so that its WMS and TMS numbers land in
            // UserDefined10 and UserDefined09 of the header.
            var NdxXML = GetXmlSaleOrder(dlyndxorder, bakDlyOrder, param);
            if (string.IsNullOrEmpty(NdxXML)) return "未找到销售订单相关信息！";


            var DlyXML = GetXmlbakSaleOrder(bakDlyOrder);
            if (string.IsNullOrEmpty(DlyXML)) return "未找到销售订单明细信息！";

            db.AddInParam("nVchtype", BuyVchtype);
            db.AddInParam("nVchcode", 0);//注意参数类型
            db.AddInParam("NdxXML", NdxXML);
            db.AddInParam("DlyXML", DlyXML);
            db.AddInParam("SNXml", "");
            db.AddOutParam("ErrorMessage", System.Data.DbType.String, 10000);
            db.AddReturnParam();

            // The procedure reports its error text through ErrorMessage. A negative return value
            // is the only failure signal that is checked.
            db.ExecProc("P_Bill_Draft_Sale");
            string saleOrder = db.GetOutParamValue<string>("ErrorMessage");
            if (db.GetReturnValue<int>() < 0)
                return "销售单写入失败！单据编号：" + param.ERPBillNo + "Message:" + saleOrder;


            return "";
        }

        /// <summary>
        /// 获取销售订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ERPBillNo"></param>
        /// <returns></returns>
        protected virtual DataSet GetSaleOrderInfo(IDataBase db, string ERPBillNo)
        {
            // The header statement returns every DlyNdxOrder column plus user codes and full names
            // from the joined Stock, Btype, Employee and Department rows, along with a constant
            // BillTotal of 0 and an empty difatypename. The line statement adds product, unit and
            // stock columns. As in the purchase query, the WHERE condition on PtypeId drops any
            // line with no ptype row.
            string sql = @"select  a.*,k.UserCode as KUserCode, k.FullName as KFullName,
							  b.UserCode as BUserCode,b.FullName as BFullName,e.UserCode as EUserCode,e.FullName as EFullName,
							  d.UserCode as DUserCode,d.FullName as DFullName,0 BillTotal,'' difatypename  
                                      from DlyNdxOrder a  LEFT JOIN Stock k ON a.KTypeID= k.typeId
								  left join Btype b on a.btypeid=b.typeId
								  left join Employee e on a.etypeid=e.typeId
								  left join Department d on a.ProjectID=d.typeid
                                      where a.Number=@ERPBillNo  ;

                                    SELECT a.RowNo,a.Vchcode,a.Vchtype,a.Date,a.Period,a.BTypeID,a.ETypeID,a.KTypeID,a.PTypeID,a.ProjectID,a.MTypeID,a.BlockNo,a.ProDate,
									a.ProduceDate,a.SourceVchcode,a.SourceVchtype,a.SourceDlyorder,a.Unit,a.Qty,a.Price,a.Total,a.Discount,a.DiscountPrice,
									a.DiscountTotal,a.Tax,a.TaxPrice, a.TaxTotal,a.Tax_Total,a.Comment,a.UsedType,a.QtyOther,a.Dlyorder,a.FreeDomDateDif,a.BomType,a.BtypeOtherCode,
                                    p.UserCode AS skuNo,p.FullName AS skuName,pu.nUnit as SaleUnitId,pu.UnitName as SaleUnitName,pu.UnitRate as SaleUnitRate,a.RowNo,k.UserCode as KUserCode,
									k.FullName as KFullName,p.unit1 as baseUnitName,p.unit2 as BigUnit1,p.UnitRate1 as UnitRate1, p.unit3 as BigUnit2,p.Unitrate2 as UnitRate2,a.detailsign,p.bBlockNo
                                    FROM BakDlyOrder a
	                                LEFT JOIN ptype p ON a.PtypeId= p.typeId
                                    LEFT JOIN Stock k ON a.KTypeID= k.typeId
	                                left join T_Jxc_PtypeUnit pu on a.unit=pu.nUnit and a.PtypeId=pu.PtypeId 
	                                left join Dlyndxorder b on a.Vchcode=b.Vchcode
	                                where a.PtypeId=p.typeId AND b.Number=@ERPBillNo  
	                                order by a.Vchcode asc ";
            // Parameters still set on db from earlier calls are dropped before ERPBillNo is bound
            // for both statements.
            db.ClearParam();
            db.AddInParam("ERPBillNo", ERPBillNo);
            return db.GetDataSet(sql);
        }

        /// <summary>
        /// 获取订单信息
        /// </summary>
        /// <param name="dlyndxorder"></param>
        /// <param name="bakDlyOrder"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        protected virtual string GetXmlSaleOrder(DataTable dlyndxorder, DataTable bakDlyOrder, ParamCallBack param)
        {
            // A missing or empty header table yields an empty string, which SaleWarehouse reports
            // as the order not being found.
            if (dlyndxorder == null || dlyndxorder.Rows.Count < 1)
            {
                return "";
            }
            //创建xml
            XmlDocument xdoc = new XmlDocument();
            //创建节点Root
            XmlElement rootNode = xdoc.CreateElement("Root");

            XmlElement node = xdoc.CreateElement("Record");
            DataRow row = dlyndxorder.Rows[0];
            double total = 0;
            // BillTotal is computed as in GetXmlBuyOrder: the sum over lines of Total plus
            // TaxTotal. An empty cell makes double.Parse throw.
            if (bakDlyOrder != null && bakDlyOrder.Rows.Count > 0)
            {
                for (int i = 0; i < bakDlyOrder.Rows.Count; i++)
                {
                    total = total + double.Parse(bakDlyOrder.Rows[i]["Total"].ToString()) + double.Parse(bakDlyOrder.Rows[i]["TaxTotal"].ToString());
                }
            }

            node.SetAttribute("Vchcode", "0");
            // The sale bill is typed with SalenVchtype and keeps the order's Number, which is
            // exactly the pair IsExitBySaleOrder matches on.
            node.SetAttribute("Vchtype", SalenVchtype.ToString());
            node.SetAttribute("Date", row["Date"].ToString());
            node.SetAttribute("Number", row["Number"].ToString());//订单编号
            node.SetAttribute("Summary", row["summary"].ToString());
            node.SetAttribute("PTypeID", "");
            node.SetAttribute("BTypeID", row["btypeid"].ToString());
            node.SetAttribute("ETypeID", row["etypeid"].ToString());
            node.SetAttribute("KTypeID", row["ktypeid"].ToString());//仓库
            node.SetAttribute("KTypeID2", "");
            node.SetAttribute("SettleBtypeId", row["btypeid"].ToString());
            node.SetAttribute("MTypeID", "");
            node.SetAttribute("IfCheck", "");
            node.SetAttribute("DifAtype", "0");
            node.SetAttribute("Period", row["period"].ToString());
            node.SetAttribute("RedWord", "F");//是否红单
            node.SetAttribute("RedOld", "F");
            node.SetAttribute("InputNo", row["InputNo"].ToString());
            node.SetAttribute("Draft", "1");
            node.SetAttribute("Total", row["Total"].ToString());
            node.SetAttribute("GatheringDate", "");
            node.SetAttribute("ToDate", row["ToDate"].ToString());
            node.SetAttribute("ProjectID", row["ProjectID"].ToString());
            node.SetAttribute("ProjectID2", "");
            node.SetAttribute("ETypeID2", "");
            node.SetAttribute("SourceVchcode", row["vchcode"].ToString());//来源单据编码，引用其他时用(一般写vchcode)
            node.SetAttribute("SourceVchtype", row["Vchtype"].ToString());
            node.SetAttribute("SourceDlyorder", row["vchcode"].ToString());
            node.SetAttribute("SourceTimeStamp", "0");
            node.SetAttribute("BillTotal", total.ToString());
            node.SetAttribute("WTypeID", "");
            node.SetAttribute("Compact", "");
            node.SetAttribute("UserDefined01", "");
            node.SetAttribute("UserDefined02", "");
            node.SetAttribute("UserDefined03", "");
            node.SetAttribute("UserDefined04", "");
            node.SetAttribute("UserDefined05", "");
            node.SetAttribute("UserDefined06", "");
            node.SetAttribute("UserDefined07", "");
            node.SetAttribute("UserDefined08", "");
            // The callback's TMS and WMS numbers are stamped on the new sale header.
            node.SetAttribute("UserDefined09", param.TMSBillNo);
            node.SetAttribute("UserDefined10", param.WMSBillNo);
            node.SetAttribute("UserDefined11", "");
            node.SetAttribute("UserDefined12", "");
            node.SetAttribute("UserDefined13", "");
            node.SetAttribute("UserDefined14", "0.00000000");
            node.SetAttribute("UserDefined15", "0.00000000");
            node.SetAttribute("UserDefined16", "0.00000000");
            node.SetAttribute("MatchQty", "0.00000000");
            node.SetAttribute("AuditLeveal", row["AuditLeveal"].ToString());
            node.SetAttribute("BTypeID2", "");
            // Appoint is 0 here, while the purchase header sends 1, and SourceNumber is left
            // empty.
            node.SetAttribute("Appoint", "0");
            node.SetAttribute("NoteCode", "");
            node.SetAttribute("isPreARAP", "0");
            node.SetAttribute("SettleType", "0");
            node.SetAttribute("CancelType", "0");
            node.SetAttribute("Acc", "1");
            node.SetAttribute("BillType", "0");
            node.SetAttribute("InvoiceNumber", "");
            node.SetAttribute("SourceVchname", "");
            node.SetAttribute("SourceNumber", "");
            node.SetAttribute("BillTimeStamp", "0");
            node.SetAttribute("PlanVchType", "");
            node.SetAttribute("DateBegin", "");
            node.SetAttribute("DateEnd", "");
            node.SetAttribute("ManHour", "0.00");
            node.SetAttribute("Leveal", "0");
            node.SetAttribute("NormCost", "0");
            node.SetAttribute("ProcessOrder", "0");
            node.SetAttribute("ProcessOrderStr", "");
            node.SetAttribute("ProcessTypeID", "");
            node.SetAttribute("NextProcessTypeID", "");
            node.SetAttribute("CloseDate", "");
            string isQmcheck = row["IsQMCheck"].ToString();
            // IsQMCheck is written as a digit. An empty value or True in any letter case becomes
            // 0, and anything else, such as False, becomes 1.
            int qMCheck = string.IsNullOrEmpty(isQmcheck) || isQmcheck.ToLower() == "true" ? 0 : 1;
            node.SetAttribute("IsQMCheck", qMCheck.ToString());
            node.SetAttribute("ModifyPerson", row["ModifyPerson"].ToString());
            node.SetAttribute("ModifyPersonID", "");
            node.SetAttribute("LogOnDate", row["Date"].ToString());
            node.SetAttribute("ProduceType", "0");


            //将Record添加为Root根节点
            rootNode.AppendChild(node);
            xdoc.AppendChild(rootNode);

            return xdoc.InnerXml;
        }

        /// <summary>
        /// 获取订单的xml
        /// </summary>
        /// <param name="bakDlyOrder"></param>
        /// <returns></returns>
        protected virtual string GetXmlbakSaleOrder(DataTable bakDlyOrder)
        {
            //创建xml
            XmlDocument xdoc = new XmlDocument();
            //创建节点Root
            XmlElement rootNode = xdoc.CreateElement("Root");
            // Zero lines gives an empty string, and SaleWarehouse then stops with the
            // missing-lines message.
            if (bakDlyOrder == null || bakDlyOrder.Rows.Count < 1)
            {
                return "";
            }
            var rows = bakDlyOrder.Rows;
            for (int i = 0; i < rows.Count; i++)
            {
                XmlElement node = xdoc.CreateElement("Record");
                node.SetAttribute("RowNo", (i + 1).ToString());//这个字段到了ERP之后可能进去之后自动重排，所以没有实际意义
                node.SetAttribute("Vchcode", "0");
                // Each line carries SalenVchtype and Vchcode 0. Its Source attributes reference
                // the order line's Vchcode, Vchtype and Dlyorder.
                node.SetAttribute("Vchtype", SalenVchtype.ToString());
                node.SetAttribute("Date", rows[i]["Date"].ToString());
                node.SetAttribute("Period", rows[i]["Period"].ToString());
                node.SetAttribute("ATypeID", "");
                node.SetAttribute("BTypeID", rows[i]["BTypeID"].ToString());
                node.SetAttribute("ETypeID", rows[i]["ETypeID"].ToString());
                node.SetAttribute("KTypeID", rows[i]["KTypeID"].ToString());
                node.SetAttribute("KTypeID2", "");
                node.SetAttribute("PTypeID", rows[i]["PTypeID"].ToString());//goodsCode
                node.SetAttribute("ProjectID", rows[i]["ProjectID"].ToString());
                node.SetAttribute("MTypeID", rows[i]["MTypeID"].ToString());
                node.SetAttribute("ETypeID2", "");
                node.SetAttribute("Position", "");
                node.SetAttribute("Position2", "");
                // DifAtype and Pdetail are sent as empty strings here, where the purchase lines
                // send 0.
                node.SetAttribute("DifAtype", "");
                node.SetAttribute("BlockNo", rows[i]["BlockNo"].ToString());
                node.SetAttribute("ProDate", rows[i]["ProDate"].ToString());
                node.SetAttribute("ProduceDate", rows[i]["ProduceDate"].ToString());
                node.SetAttribute("CostMode", "0");
                node.SetAttribute("SourceVchcode", rows[i]["Vchcode"].ToString());
                node.SetAttribute("SourceVchtype", rows[i]["Vchtype"].ToString());
                node.SetAttribute("SourceDlyorder", rows[i]["Dlyorder"].ToString());
                node.SetAttribute("Unit", rows[i]["Unit"].ToString());//unitCode 销售单位
                node.SetAttribute("Qty", rows[i]["Qty"].ToString());//Quantity
                node.SetAttribute("Price", rows[i]["Price"].ToString());//Price
                node.SetAttribute("Total", rows[i]["Total"].ToString());//Total
                node.SetAttribute("Discount", rows[i]["Discount"].ToString());
                node.SetAttribute("DiscountPrice", rows[i]["DiscountPrice"].ToString());
                node.SetAttribute("DiscountTotal", rows[i]["DiscountTotal"].ToString());
                node.SetAttribute("Tax", rows[i]["Tax"].ToString());
                node.SetAttribute("TaxPrice", rows[i]["TaxPrice"].ToString());
                node.SetAttribute("TaxTotal", rows[i]["TaxTotal"].ToString());
                node.SetAttribute("Tax_Total", rows[i]["Tax_Total"].ToString());
                node.SetAttribute("Qty2", "0.0000");
                node.SetAttribute("InvoceTotal", "0.00");
                node.SetAttribute("Comment", rows[i]["Comment"].ToString());
                node.SetAttribute("UsedType", rows[i]["UsedType"].ToString());
                node.SetAttribute("Pdetail", "");
                node.SetAttribute("UserDefined01", "");
                node.SetAttribute("UserDefined02", "");
                node.SetAttribute("UserDefined03", "");
                node.SetAttribute("UserDefined04", "");
                node.SetAttribute("QtyOther", rows[i]["QtyOther"].ToString());
                node.SetAttribute("WTypeID", "");
                node.SetAttribute("Dlyorder", rows[i]["Dlyorder"].ToString());
                node.SetAttribute("Freedom01", "");
                node.SetAttribute("Freedom02", "");
                node.SetAttribute("Freedom03", "");
                node.SetAttribute("Freedom04", "");
                node.SetAttribute("Freedom05", "");
                node.SetAttribute("Freedom06", "");
                node.SetAttribute("Freedom07", "");
                node.SetAttribute("Freedom08", "");
                node.SetAttribute("Freedom09", "");
                node.SetAttribute("Freedom10", "");
                node.SetAttribute("Freedom11", "");
                node.SetAttribute("Freedom12", "");
                node.SetAttribute("Freedom13", "");
                node.SetAttribute("Freedom14", "0.00000000");
                node.SetAttribute("Freedom15", "0.00000000");
                node.SetAttribute("Freedom16", "0.00000000");
                node.SetAttribute("FreeDomDateDif", rows[i]["FreeDomDateDif"].ToString());
                node.SetAttribute("InNumber", "");
                node.SetAttribute("InVchcode", "0");
                node.SetAttribute("InVchtype", "0");
                node.SetAttribute("InDlyorder", "0");
                node.SetAttribute("OfferQty", "0.0000");
                node.SetAttribute("RequireDate", "");
                node.SetAttribute("WorkHour", "0.0000");
                node.SetAttribute("SourceVchCode2", "0");
                node.SetAttribute("SourceVchType2", "0");
                node.SetAttribute("WorkGroupId", "");
                node.SetAttribute("WorkPlanVchCode", "0");
                node.SetAttribute("FinishDate", "");
                node.SetAttribute("Leveal", "0");
                node.SetAttribute("ProcessTypeID", "");
                node.SetAttribute("NextProcessTypeID", "");
                node.SetAttribute("ComPact", "");
                node.SetAttribute("CurrentStep", "0");
                node.SetAttribute("AllSteps", "0");
                node.SetAttribute("DateBegin", "");
                node.SetAttribute("TimeStamp", "0");
                node.SetAttribute("FixId", "0");
                node.SetAttribute("BomType", rows[i]["BomType"].ToString());
                node.SetAttribute("ReFill", "0");
                node.SetAttribute("BtypeOtherCode", rows[i]["BtypeOtherCode"].ToString());
                node.SetAttribute("DetailSign", "0");
                // The _Unit price attributes repeat the line's Price, DiscountPrice and TaxPrice.
                node.SetAttribute("Price_Unit", rows[i]["Price"].ToString());
                node.SetAttribute("DiscountPrice_Unit", rows[i]["DiscountPrice"].ToString());
                node.SetAttribute("TaxPrice_Unit", rows[i]["TaxPrice"].ToString());
                //将Record添加为Root根节点
                rootNode.AppendChild(node);

            }
            xdoc.AppendChild(rootNode);

            return xdoc.InnerXml;
        }

        /// <summary>
        /// 判断销售订单是否已经保存
        /// </summary>
        /// <param name="number">订单编号</param>
        /// <returns></returns>
        protected bool IsExitBySaleOrder(IDataBase db,string number)
        {
            // Any matching row means the sale bill already exists. UserDefined10 is selected only
            // so the query has a column to return; its value is not read.
            string sql = @"select UserDefined10 from Dlyndx a where a.Number=@Number and VchType=@VchType;";

            db.AddInParam("Number", number);
            // The type filter is SalenVchtype, the same Vchtype that GetXmlSaleOrder writes into
            // the sale header.
            db.AddInParam("VchType", SalenVchtype);
            DataTable dt = db.GetDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                return true;
            }
            return false;
        }

        #endregion

        public override string GetErpBillType(EnumUpOrderType upOrderType)
        {
            // The mapping from upOrderType to an ERP type string is done entirely by
            // CMOrderIndexHelper.GetErpVchType.
            return CMOrderIndexHelper.GetErpVchType(upOrderType);
        }

        /// <summary>
        /// 单据是否已生成: the bill header rows with this number and voucher type.
        /// </summary>
        public virtual DataTable GetOrderInfo(IDataBase db, string billNumber, int vchType)
        {
            // Each returned row holds every DlyNdx column. An empty table means no bill with this
            // number and type exists yet.
            db.AddInParam("Number", billNumber);
            db.AddInParam("VchType", vchType);
            return db.GetDataTable("select * from DlyNdx where Number=@Number and VchType=@VchType");
        }
    }
}
