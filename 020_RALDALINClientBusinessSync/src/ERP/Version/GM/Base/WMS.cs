/*
 * Writes warehouse and transport feedback back into ERP tables through an IDataBase handle, and
 * turns ERP orders into draft bills. Some callbacks only look up a Dlyndx row by bill number and
 * append the incoming WMS number (and, for sales, the TMS number) to a comma-separated UserDefined
 * column. The others follow a fixed path: a duplicate check, then loading header and line tables
 * into a DataSet, then rendering each table into a Root/Record XML string, then passing both
 * strings to a draft stored procedure and reading its return value and ErrorMessage output. Every
 * query stages its parameters with AddInParam just before the call that uses them. Each public
 * callback returns an empty string on success, or a message saying where it stopped.
 */
using System;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.Enum;
using System.Data;
using System.Xml;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.Base
{
    /// <summary>
    /// Overrides the IWMS callbacks for this ERP variant. The data loaders and XML builders are
    /// protected virtual, so a derived class can replace one query or one XML layout and still
    /// reuse the callback flow that calls it.
    /// </summary>
    public class WMS : IWMS
    {

        #region 字段

        protected const string BillType = "0";

        /// <summary>
        /// Vchtype written on every header and detail record of the purchase draft. It is also the
        /// type IsExitByBuyWarehouse filters on when BuyOrderCallBack checks for an earlier draft.
        /// </summary>
        public const int BuyVchtype = 34;//进货单

        public const int BuyOrderVchtype = 150;//采购订单单据类型

        public const int EvaluateVchtype = 161;//验收评估

        /// <summary>
        /// Vchtype written on the sale draft's header and detail records, and the type
        /// IsExitBySaleOrder matches when checking for an existing sale bill.
        /// </summary>
        public const int SalenVchtype = 11;//销售内部单 

        /// <summary>
        /// Restricts both the lookup and the update in BuyOrderReturnCallBack, so UserDefined02
        /// changes only on a row that has this type and the given number.
        /// </summary>
        public const int BuyReturnVchtype = 6;//进货退货单据类型

        /// <summary>
        /// Restricts both the lookup and the update in SaleOrderReturnCallBack, so UserDefined02
        /// changes only on a row that has this type and the given number.
        /// </summary>
        protected const int SaleReturnVchtype = 45;//销退单据类型
        protected const int OtherInOrderVchtype = 140;//其他入库单
        protected const int OtherOutOrderVchtype = 141;//其他出库单
        protected const int TransferVchtype = 21;//调拨单
        /// <summary>
        /// Bill type GetBillTypeByNumber searches for in Dlyndx. A match sends SaleOrderCallBack to
        /// ProduceWarehouseCallBack, and GetProduceOrderInfo uses this type to find the bill and
        /// its DlyOther rows. Holds the same value as LLD.
        /// </summary>
        protected const int LLCKBillType = 172;//领料出库单
        /// <summary>
        /// Type used in the last step of GetProduceOrderInfo; that batch binds it to both the
        /// DlyndxSC header filter and the DlySC line filter.
        /// </summary>
        protected const int SCRWBillType = 171;//生产任务单
        /// <summary>
        /// Bill type GetBillTypeByNumber searches for in Dlyndxorder; a match sends
        /// SaleOrderCallBack to SaleWarehouse.
        /// </summary>
        protected const int SaleVchtype = 151;//销售订单类型

        /// <summary>
        /// Vchtype of the draft ProduceWarehouseCallBack builds. It is written on header and detail
        /// records, passed as nVchtype and used by IsExitProduceOrder. Holds the same value as
        /// WGYSD.
        /// </summary>
        public const int CompletAcceptVchtype = 174;//生产完工转入库单

        public const int TransferVchtype2 = 17;

        protected const int LossReportBillType = 9;

        protected const int OverflowBillType = 14;

        public const int DisAndAssVchtype = 16;

        protected const int InventoryType = 300;//盘点单据

        public const int PaymentBillType = 4;//付款单

        /// <summary>
        /// 领料单 172
        /// </summary>
        public const int LLD = 172;

        /// <summary>
        /// 退料单 173
        /// </summary>
        public const int TLD = 173;

        /// <summary>
        /// 委外验收单 174
        /// </summary>
        public const int WGYSD = 174;

        public const int ProLLD = 210000;//生产委外领料单

        public const int ProTLD = 210001;//生产委外退料单

        public const int ProWGYSD = 160001;//生产委外验收单

        public const int WWJGD = 181;//委外加工单

        public const int WWWGYSD = 184;//委外完工验收单

        #endregion

        #region 采购入库回告

        /// <summary>
        /// Appends the WMS number to UserDefined10 of the dlyndx row whose NUMBER equals the ERP
        /// number, with no filter on bill type. Example: a stored 'W001' and an incoming 'W002'
        /// give 'W001,W002'. The existing list is not searched, so repeating a call with the same
        /// WMS number appends it a second time.
        /// </summary>
        public override string BuyWarehouseCallBack(IDataBase db, int shopID, ParamCallBack param)
        {
            if (string.IsNullOrEmpty(param.ERPBillNo) || string.IsNullOrEmpty(param.WMSBillNo))
            {
                // Both numbers are required. A null or empty value returns this prompt before any
                // query runs.
                return "请传入单号信息";
            }

            db.AddInParam("ERPBillNo", param.ERPBillNo);
            // A missing row means the ERP number is unknown, and the call ends without any write.
            string sql = "select * from dlyndx  where NUMBER=@ERPBillNo ";
            var dataRow = db.GetDataRow(sql);
            if (dataRow == null)
            {
                return "ERP单据编号不正确";
            }

            // A DBNull column prints as an empty string, so the first WMS number is stored with no
            // leading comma.
            var warehouseNo = dataRow["UserDefined10"].ToString();
            if (!string.IsNullOrEmpty(warehouseNo))
            {
                warehouseNo += ",";
            }
            warehouseNo += param.WMSBillNo;
            // The ERP number is staged again for the update rather than relying on the parameter
            // added for the select.
            db.AddInParam("ERPBillNo", param.ERPBillNo);
            db.AddInParam("UserDefined10", warehouseNo);
            sql = "update dlyndx set UserDefined10=@UserDefined10 where NUMBER=@ERPBillNo  ";

            // A false result from ExecSQL is reported as a failure. The empty string returned
            // below is this method's success signal.
            if (!db.ExecSQL(sql))
            {
                return "入库失败";
            }

            return "";
        }

        #endregion

        #region 推送采购订单到窝牛ERP

        public override string BuyOrderCallBack(IDataBase db, int shopID, ParamCallBack param)
        {
            //对参数进行验证
            if (string.IsNullOrEmpty(param.ERPBillNo) || string.IsNullOrEmpty(param.WMSBillNo))
            {
                // Both numbers must be present; the WMS number is the duplicate key and the ERP
                // number selects the purchase order.
                return "请传入单号信息";
            }

            //验证单据是否已存在
            if (IsExitByBuyWarehouse(db, param.WMSBillNo, BuyVchtype.ToString()))
            {
                // Reached when a Dlyndx row of Vchtype 34 already holds exactly this WMS number in
                // UserDefined10. That is the same column GetXmlBuyOrder writes the WMS number
                // into.
                return "采购单据已存在";
            }

            //获取采购订单的相关信息
            var buyOrderInfo = this.GetBuyOrderInfo(db, param.ERPBillNo);
            // A null DataSet and an empty header table below both mean no purchase order carries
            // this number.
            if (buyOrderInfo == null)
            {
                return "未找到采购订单相关信息！";
            }
            // Table 0 holds the Dlyndxorder header rows and table 1 the BakDlyOrder lines, in the
            // order of the two statements in GetBuyOrderInfo.
            var dlyndxorder = buyOrderInfo.Tables[0];
            if (dlyndxorder == null || dlyndxorder.Rows.Count <= 0)
            {
                // The header must have at least one row because GetXmlBuyOrder reads Rows[0]
                // without its own check.
                return "未找到采购订单相关信息！";
            }
            // The line table is taken by index with no count check; an empty one is caught when
            // GetXmlbakBuyOrder returns an empty string.
            var bakDlyOrder = buyOrderInfo.Tables[1];
            // The header XML needs the lines as well, because its BillTotal is summed from them;
            // the WMS number goes into the header's UserDefined10.
            var NdxXML = this.GetXmlBuyOrder(dlyndxorder, bakDlyOrder, param.WMSBillNo);

            // GetXmlBuyOrder as written always returns markup, so this test only matters for an
            // override that returns an empty string.
            if (string.IsNullOrEmpty(NdxXML))
            {
                return "未找到采购订单相关信息！";
            }
            // An order with no lines yields an empty string here, which stops the call before the
            // procedure runs.
            var DlyXML = this.GetXmlbakBuyOrder(bakDlyOrder);
            if (string.IsNullOrEmpty(DlyXML))
            {
                return "未找到采购订单相关明细信息！";
            }
            //执行存储过程
            db.AddInParam("nVchtype", SalenVchtype);
            // Procedure inputs: nVchcode 0 matches the Vchcode '0' written on every XML record,
            // SNXml is sent empty, and ErrorMessage is an output of up to 10000 characters read
            // back after execution.
            db.AddInParam("nVchcode", 0);
            db.AddInParam("NdxXML", NdxXML);
            db.AddInParam("DlyXML", DlyXML);
            db.AddInParam("SNXml", "");
            db.AddOutParam("ErrorMessage", DbType.String, 10000);
            db.AddReturnParam();
            // The outcome of ExecProc itself is not checked; success is judged only from the
            // return value and output read next.
            db.ExecProc("P_Bill_Draft_Buy");

            string outErrorMessage = db.GetOutParamValue<string>("ErrorMessage");
            int reValue = db.GetReturnValue<int>();
            // Only a negative return value counts as failure, and its message joins the ERP number
            // with the procedure's ErrorMessage. Zero or a positive value falls through to the
            // empty success string.
            if (reValue < 0)
            {

                return "采购单写入失败！单据编号：" + param.ERPBillNo
                    + "Message:" + outErrorMessage;
            }
            return "";
        }

        /// <summary>
        /// 获取采购订单的相关信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ERPBillNo"></param>
        /// <returns></returns>
        protected virtual DataSet GetBuyOrderInfo(IDataBase db, string ERPBillNo)
        {
            // One batch with two statements sharing @Number. The first returns the Dlyndxorder
            // header of any type with that number. The second returns its BakDlyOrder lines joined
            // to ptype for the product code and name, ordered by Vchcode. Although ptype is a LEFT
            // JOIN, the WHERE clause repeats a.PtypeId=p.typeId, so a line whose product has no
            // ptype row is not returned.
            var sql = @"select  a.Vchcode,a.VchType,a.[Date],a.Number,a.summary,a.btypeid,a.etypeid,a.ktypeid,a.period,a.InputNo,a.Total,a.ToDate,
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
            // A single parameter serves both statements because they run in the same batch.
            db.AddInParam("Number", ERPBillNo);
            return db.GetDataSet(sql);
        }



        /// <summary>
        /// 获取采购订单src的Xml数据
        /// </summary>
        /// <param name="dlyndxorder"></param>
        /// <param name="bakDlyOrder"></param>
        /// <param name="WMSBillNo"></param>
        /// <returns></returns>
        protected virtual string GetXmlBuyOrder(DataTable dlyndxorder, DataTable bakDlyOrder, string WMSBillNo)
        {
            // Builds a one-record <Root><Record/></Root> document from header row 0. The caller
            // has already rejected an empty header table, so Rows[0] exists here.
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("Root");

            XmlElement record = doc.CreateElement("Record");

            var dlyndxorderInfo = dlyndxorder.Rows[0];
            // BillTotal is the sum of Total plus TaxTotal over every line. Example: lines (100,
            // 13) and (50, 6.5) give 169.5. Each value is parsed from its ToString text with the
            // current culture, so a DBNull cell, which prints as an empty string, throws a
            // FormatException.
            double Total = 0;
            if (bakDlyOrder != null && bakDlyOrder.Rows.Count > 0)
            {
                for (int i = 0; i < bakDlyOrder.Rows.Count; i++)
                {
                    Total += double.Parse(bakDlyOrder.Rows[i]["Total"].ToString()) + double.Parse(bakDlyOrder.Rows[i]["TaxTotal"].ToString());
                }
            }
            record.SetAttribute("Vchcode", "0");
            // The draft is stamped Vchtype 34 whatever type the source order had; the order's own
            // type survives only in SourceVchtype.
            record.SetAttribute("Vchtype", BuyVchtype.ToString());
            record.SetAttribute("Date", dlyndxorderInfo["Date"].ToString());
            record.SetAttribute("Number", dlyndxorderInfo["Number"].ToString());
            record.SetAttribute("Summary", dlyndxorderInfo["summary"].ToString());
            record.SetAttribute("PTypeID", "");
            record.SetAttribute("BTypeID", dlyndxorderInfo["btypeid"].ToString());
            record.SetAttribute("ETypeID", dlyndxorderInfo["etypeid"].ToString());
            record.SetAttribute("KTypeID", dlyndxorderInfo["ktypeid"].ToString());
            record.SetAttribute("KTypeID2", "");
            // SettleBtypeId repeats the header btypeid, so the settlement party is the order's
            // party.
            record.SetAttribute("SettleBtypeId", dlyndxorderInfo["btypeid"].ToString());
            record.SetAttribute("MTypeID", "");
            record.SetAttribute("IfCheck", "");
            record.SetAttribute("DifAtype", "0");
            record.SetAttribute("Period", dlyndxorderInfo["period"].ToString());
            record.SetAttribute("RedWord", "F");
            record.SetAttribute("RedOld", "F");
            record.SetAttribute("InputNo", dlyndxorderInfo["InputNo"].ToString());
            record.SetAttribute("Draft", "1");
            // Total copies the order header's stored Total, while BillTotal below is recomputed
            // from the lines, so the two can differ.
            record.SetAttribute("Total", dlyndxorderInfo["Total"].ToString());
            record.SetAttribute("GatheringDate", "");
            record.SetAttribute("ToDate", dlyndxorderInfo["ToDate"].ToString());
            record.SetAttribute("ProjectID", dlyndxorderInfo["ProjectID"].ToString());
            record.SetAttribute("ProjectID2", "");
            record.SetAttribute("ETypeID2", "");
            // The source links point back at the order: SourceVchcode and SourceDlyorder both take
            // its Vchcode. Lower-case names such as 'vchcode' still find the column because
            // DataRow lookups fall back to a case-insensitive match when there is no exact one.
            record.SetAttribute("SourceVchcode", dlyndxorderInfo["vchcode"].ToString());
            record.SetAttribute("SourceVchtype", dlyndxorderInfo["Vchtype"].ToString());
            record.SetAttribute("SourceDlyorder", dlyndxorderInfo["vchcode"].ToString());
            record.SetAttribute("SourceTimeStamp", "");
            record.SetAttribute("BillTotal", Total.ToString());
            record.SetAttribute("WTypeID", "");
            record.SetAttribute("Compact", "");
            record.SetAttribute("UserDefined01", "");
            record.SetAttribute("UserDefined02", "");
            record.SetAttribute("UserDefined03", "");
            record.SetAttribute("UserDefined04", "");
            record.SetAttribute("UserDefined05", "");
            record.SetAttribute("UserDefined06", "");
            record.SetAttribute("UserDefined07", "");
            record.SetAttribute("UserDefined08", "");
            record.SetAttribute("UserDefined09", "");
            // The WMS number stored here is what IsExitByBuyWarehouse later matches by
            // whole-column equality.
            record.SetAttribute("UserDefined10", WMSBillNo);
            record.SetAttribute("UserDefined11", "");
            record.SetAttribute("UserDefined12", "");
            record.SetAttribute("UserDefined13", "");
            record.SetAttribute("UserDefined14", "0.00000000");
            record.SetAttribute("UserDefined15", "0.00000000");
            record.SetAttribute("UserDefined16", "0.00000000");
            record.SetAttribute("MatchQty", "0.00000000");
            record.SetAttribute("AuditLeveal", dlyndxorderInfo["AuditLeveal"].ToString());
            record.SetAttribute("BTypeID2", "");
            record.SetAttribute("Appoint", "1");
            record.SetAttribute("NoteCode", "");
            record.SetAttribute("isPreARAP", "0");
            record.SetAttribute("SettleType", "0");
            record.SetAttribute("CancelType", "0");
            record.SetAttribute("Acc", "1");
            record.SetAttribute("BillType", "0");
            record.SetAttribute("InvoiceNumber", "");
            record.SetAttribute("SourceVchname", "");
            // Number above and SourceNumber here both carry the purchase order's number.
            record.SetAttribute("SourceNumber", dlyndxorderInfo["Number"].ToString());
            record.SetAttribute("BillTimeStamp", "0");
            record.SetAttribute("PlanVchType", "");
            record.SetAttribute("DateBegin", "");
            record.SetAttribute("DateEnd", "");
            record.SetAttribute("ManHour", "0.00");
            record.SetAttribute("Leveal", "0");
            record.SetAttribute("NormCost", "0");
            record.SetAttribute("ProcessOrder", "0");
            record.SetAttribute("ProcessOrderStr", "");
            record.SetAttribute("ProcessTypeID", "");
            record.SetAttribute("NextProcessTypeID", "");
            record.SetAttribute("CloseDate", "");
            // IsQMCheck and ModifyPerson are copied as their raw text here, whereas the sale and
            // production header builders turn IsQMCheck into 0 or 1.
            record.SetAttribute("IsQMCheck", dlyndxorderInfo["IsQMCheck"].ToString());
            record.SetAttribute("ModifyPerson", dlyndxorderInfo["ModifyPerson"].ToString());
            record.SetAttribute("ModifyPersonID", "");
            // LogOnDate reuses the order date rather than the current time.
            record.SetAttribute("LogOnDate", dlyndxorderInfo["Date"].ToString());
            record.SetAttribute("ProduceType", "0");
            root.AppendChild(record);
            doc.AppendChild(root);
            // InnerXml serializes the root with no XML declaration, since none was added to the
            // document.
            return doc.InnerXml;
        }



        /// <summary>
        /// 获取采购订单的明细表的Xml数据
        /// </summary>
        /// <param name="bakDlyOrder"></param>
        /// <returns></returns>
        protected virtual string GetXmlbakBuyOrder(DataTable bakDlyOrder)
        {
            // Emits one Record per BakDlyOrder row, in the query's Vchcode order. A null or empty
            // table returns an empty string, which BuyOrderCallBack reports as missing lines.
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("Root");
            if (bakDlyOrder == null || bakDlyOrder.Rows.Count < 1)
            {
                return "";
            }
            XmlElement record;
            DataRowCollection rows = bakDlyOrder.Rows;
            for (int i = 0; i < rows.Count; i++)
            {
                record = doc.CreateElement("Record");
                // RowNo runs 1..n in row order, independent of any line number stored in the
                // source.
                record.SetAttribute("RowNo", (i + 1).ToString());
                record.SetAttribute("Vchcode", "0");
                // Every line carries Vchtype 34 and Vchcode '0', matching the header record.
                record.SetAttribute("Vchtype", BuyVchtype.ToString());
                record.SetAttribute("Date", rows[i]["Date"].ToString());
                record.SetAttribute("Period", rows[i]["Period"].ToString());
                record.SetAttribute("ATypeID", "");
                record.SetAttribute("BTypeID", rows[i]["BTypeID"].ToString());
                record.SetAttribute("ETypeID", rows[i]["ETypeID"].ToString());
                record.SetAttribute("KTypeID", rows[i]["KTypeID"].ToString());
                record.SetAttribute("KTypeID2", "");
                record.SetAttribute("PTypeID", rows[i]["PTypeID"].ToString());
                record.SetAttribute("ProjectID", rows[i]["ProjectID"].ToString());
                record.SetAttribute("MTypeID", rows[i]["MTypeID"].ToString());
                record.SetAttribute("ETypeID2", "");
                record.SetAttribute("Position", "");
                record.SetAttribute("Position2", "");
                record.SetAttribute("DifAtype", "0");
                record.SetAttribute("BlockNo", rows[i]["BlockNo"].ToString());
                record.SetAttribute("ProDate", rows[i]["ProDate"].ToString());
                record.SetAttribute("ProduceDate", rows[i]["ProduceDate"].ToString());
                record.SetAttribute("CostMode", "");
                // Source fields point back at the order line through its Vchcode, Vchtype and
                // Dlyorder. 'VchCode' resolves to the 'Vchcode' column through the same
                // case-insensitive column lookup.
                record.SetAttribute("SourceVchcode", rows[i]["VchCode"].ToString());
                record.SetAttribute("SourceVchtype", rows[i]["Vchtype"].ToString());
                record.SetAttribute("SourceDlyorder", rows[i]["Dlyorder"].ToString());
                // The second set of source links is fixed at zero.
                record.SetAttribute("SourceVchCode2", "0");
                record.SetAttribute("SourceVchType2", "0");
                record.SetAttribute("SourceDlyorder2", "0");
                record.SetAttribute("Unit", rows[i]["Unit"].ToString());
                record.SetAttribute("Qty", rows[i]["Qty"].ToString());
                record.SetAttribute("Price", rows[i]["Price"].ToString());
                record.SetAttribute("Total", rows[i]["Total"].ToString());
                record.SetAttribute("Discount", rows[i]["Discount"].ToString());
                record.SetAttribute("DiscountPrice", rows[i]["DiscountPrice"].ToString());
                record.SetAttribute("DiscountTotal", rows[i]["DiscountTotal"].ToString());
                record.SetAttribute("Tax", rows[i]["Tax"].ToString());
                record.SetAttribute("TaxPrice", rows[i]["TaxPrice"].ToString());
                record.SetAttribute("TaxTotal", rows[i]["TaxTotal"].ToString());
                record.SetAttribute("Tax_Total", rows[i]["Tax_Total"].ToString());
                record.SetAttribute("Qty2", "0.0000");
                record.SetAttribute("InvoceTotal", "0.00");
                record.SetAttribute("Comment", rows[i]["Comment"].ToString());
                record.SetAttribute("UsedType", rows[i]["UsedType"].ToString());
                record.SetAttribute("Pdetail", "0");
                record.SetAttribute("UserDefined01", "");
                record.SetAttribute("UserDefined02", "");
                record.SetAttribute("UserDefined03", "");
                record.SetAttribute("UserDefined04", "");
                record.SetAttribute("QtyOther", rows[i]["QtyOther"].ToString());
                record.SetAttribute("WTypeID", "");
                record.SetAttribute("Dlyorder", rows[i]["Dlyorder"].ToString());
                record.SetAttribute("Freedom01", "");
                record.SetAttribute("Freedom02", "");
                record.SetAttribute("Freedom03", "");
                record.SetAttribute("Freedom04", "");
                record.SetAttribute("Freedom05", "");
                record.SetAttribute("Freedom06", "");
                record.SetAttribute("Freedom07", "");
                record.SetAttribute("Freedom08", "");
                record.SetAttribute("Freedom09", "");
                record.SetAttribute("Freedom10", "");
                record.SetAttribute("Freedom11", "");
                record.SetAttribute("Freedom12", "");
                record.SetAttribute("Freedom13", "");
                record.SetAttribute("Freedom14", "0.00000000");
                record.SetAttribute("Freedom15", "0.00000000");
                record.SetAttribute("Freedom16", "0.00000000");
                record.SetAttribute("FreeDomDateDif", rows[i]["FreeDomDateDif"].ToString());
                record.SetAttribute("InNumber", "");
                record.SetAttribute("InVchcode", "0");
                record.SetAttribute("InVchtype", "0");
                record.SetAttribute("InDlyorder", "0");
                record.SetAttribute("OfferQty", "0.0000");
                record.SetAttribute("RequireDate", "");
                record.SetAttribute("WorkHour", "0.0000");
                record.SetAttribute("WorkGroupId", "");
                record.SetAttribute("WorkPlanVchCode", "0");
                record.SetAttribute("FinishDate", "");
                record.SetAttribute("Leveal", "0");
                record.SetAttribute("ProcessTypeID", "");
                record.SetAttribute("NextProcessTypeID", "");
                record.SetAttribute("ComPact", "");
                record.SetAttribute("CurrentStep", "0");
                record.SetAttribute("AllSteps", "0");
                record.SetAttribute("DateBegin", "");
                record.SetAttribute("TimeStamp", "0");
                record.SetAttribute("FixId", "0");
                record.SetAttribute("BomType", rows[i]["BomType"].ToString());
                record.SetAttribute("ReFill", "0");
                record.SetAttribute("BtypeOtherCode", rows[i]["BtypeOtherCode"].ToString());
                record.SetAttribute("DetailSign", "0");
                // The three *_Unit attributes repeat the line's Price, DiscountPrice and TaxPrice
                // unchanged.
                record.SetAttribute("Price_Unit", rows[i]["Price"].ToString());
                record.SetAttribute("DiscountPrice_Unit", rows[i]["DiscountPrice"].ToString());
                record.SetAttribute("TaxPrice_Unit", rows[i]["TaxPrice"].ToString());
                root.AppendChild(record);
            }
            doc.AppendChild(root);
            return doc.InnerXml;
        }



        /// <summary>
        /// 验证订单是否已经存在
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        protected bool IsExitByBuyWarehouse(IDataBase db, string number, string buychtype)
        {
            // Returns true only when a Dlyndx row of the given type has a UserDefined10 exactly
            // equal to the number. Because this is whole-column equality, a row whose
            // UserDefined10 holds a comma-joined list such as 'W001,W002' is not found for 'W002'.
            var sql = "select UserDefined10 from Dlyndx a where  a.UserDefined10=@UserDefined10 and VchType=@vchCode";
            db.AddInParam("UserDefined10", number);
            db.AddInParam("vchCode", buychtype);
            var result = db.GetDataTable(sql);
            // The emptiness test on the returned value keeps a match on an empty UserDefined10
            // from counting as existing.
            if (result != null && result.Rows.Count > 0 && !string.IsNullOrEmpty(result.Rows[0]["UserDefined10"].ToString()))
            {
                return true;
            }
            return false;

        }


        #endregion

        #region 推送销售单到窝牛ERP & 生产任务到窝牛ERP

        /// <summary>
        /// Works like BuyWarehouseCallBack, and also appends the TMS number to UserDefined09,
        /// updating both columns in one statement. TMSBillNo is not validated. When it is null and
        /// UserDefined09 already holds 'T1', the column becomes 'T1,'. When both are empty, the
        /// column stays empty.
        /// </summary>
        public override string SaleWarehouseCallBack(IDataBase db, int shopID, ParamCallBack param)
        {
            if (string.IsNullOrEmpty(param.ERPBillNo)
            || string.IsNullOrEmpty(param.WMSBillNo))
            {
                return "请传入单号信息";
            }

            db.AddInParam("ERPBillNo", param.ERPBillNo);
            string sql = "select * from dlyndx  where NUMBER=@ERPBillNo ";
            var dataRow = db.GetDataRow(sql);
            if (dataRow == null)
            {
                return "ERP单据编号不正确";
            }

            // DBNull columns print as empty strings, so an unset column starts a fresh list with
            // no leading comma.
            var TMSNo = dataRow["UserDefined09"].ToString();
            var warehouseNo = dataRow["UserDefined10"].ToString();
            if (!string.IsNullOrEmpty(warehouseNo))
            {
                warehouseNo += ",";
            }
            warehouseNo += param.WMSBillNo;
            if (!string.IsNullOrEmpty(TMSNo))
            {
                TMSNo += ",";
            }
            TMSNo += param.TMSBillNo;
            // All three parameters are staged again for the update; the lookup's parameter is not
            // reused.
            db.AddInParam("ERPBillNo", param.ERPBillNo);
            db.AddInParam("UserDefined10", warehouseNo);
            db.AddInParam("UserDefined09", TMSNo);
            sql = "update dlyndx set UserDefined10=@UserDefined10,UserDefined09=@UserDefined09 where NUMBER=@ERPBillNo  ";

            if (!db.ExecSQL(sql))
            {
                return "入库失败";
            }

            return "";
        }
        /// <summary>
        /// Routes by the type of the bill that carries the ERP number. A sale order (151) goes to
        /// SaleWarehouse and a type-172 bill goes to ProduceWarehouseCallBack. Any other outcome,
        /// including an unknown number, returns the GM error text.
        /// </summary>
        public override string SaleOrderCallBack(IDataBase db, int shopID, ParamCallBack param)
        {
            if (string.IsNullOrEmpty(param.ERPBillNo) || string.IsNullOrEmpty(param.WMSBillNo))
            {
                return "请传入单号信息";
            }
            // GetBillTypeByNumber returns '' when nothing matches. TryParse then fails and leaves
            // intVchType at 0, which falls to the default branch.
            string vchType = GetBillTypeByNumber(db, param.ERPBillNo);
            int intVchType = 0;
            int.TryParse(vchType, out intVchType);
            // The case labels are the class constants, which is why they must remain const rather
            // than become static fields.
            switch (intVchType)
            {
                case SaleVchtype:
                    return SaleWarehouse(db, shopID, param);
                case LLCKBillType:
                    return ProduceWarehouseCallBack(db, shopID, param);
                default:
                    return "GM=>ERPBillNo单据编号有误！";
            }
        }

        /// <summary>
        /// 根据单据编号获取单据类型
        /// </summary>
        /// <param name="db"></param>
        /// <param name="number"></param>
        /// <returns></returns>
        protected virtual string GetBillTypeByNumber(IDataBase db, string number)
        {
            // Searches two tables at once: Dlyndxorder for type 151 and Dlyndx for type 172,
            // joined with UNION ALL. The two type values are compile-time integers formatted into
            // the text, while the number goes through the @Number parameter. With no ORDER BY, the
            // database decides which row comes first when the number exists in both tables, and
            // only that row's VchType is returned.
            var sql = string.Format(@"select a.VchType,a.Number from Dlyndxorder a WHERE a.Number=@Number and a.VchType ='{0}'
                            UNION ALL
                            select a.VchType,a.Number from Dlyndx a WHERE a.Number=@Number and a.VchType ='{1}'; ", SaleVchtype, LLCKBillType);
            db.AddInParam("Number", number);
            var result = db.GetDataTable(sql);
            // No matching row gives an empty string, never null.
            if (result == null || result.Rows.Count < 1)
            {
                return "";
            }
            return result.Rows[0]["VchType"].ToString();
        }

        /// <summary>
        /// 销售单入库回告
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        protected virtual string SaleWarehouse(IDataBase db, int shopID, ParamCallBack param)
        {
            //验证单据是否已存在
            if (IsExitBySaleOrder(db, param.ERPBillNo))
            {
                // IsExitBySaleOrder looks for a type-11 Dlyndx row with the ERP number. That is
                // the same Number GetXmlSaleOrder writes into the draft header.
                return "销售单据已存在";
            }

            //获取销售订单的相关信息
            var buyOrderInfo = this.GetSaleOrderInfo(db, param.ERPBillNo);
            // Only a null DataSet is caught here; an empty header table is caught later, when
            // GetXmlSaleOrder returns an empty string.
            if (buyOrderInfo == null)
            {
                return "未找到销售订单相关信息！";
            }

            // Both tables are taken by index, so the DataSet must hold the two result sets that
            // GetSaleOrderInfo's batch produces.
            var dlyndxorder = buyOrderInfo.Tables[0];
            var bakDlyOrder = buyOrderInfo.Tables[1];
            var NdxXML = this.GetXmlSaleOrder(dlyndxorder, bakDlyOrder, param);

            if (string.IsNullOrEmpty(NdxXML))
            {
                return "未找到销售订单相关信息！";
            }
            // A null or empty line table yields '' here and stops the call before the procedure
            // runs.
            var DlyXML = this.GetXmlbakSaleOrder(bakDlyOrder);
            if (string.IsNullOrEmpty(DlyXML))
            {
                return "未找到销售订单明细信息！";
            }
            //执行存储过程
            db.AddInParam("nVchtype", BuyVchtype);
            // Same parameter layout as BuyOrderCallBack: vchcode 0, the two XML strings, an empty
            // SNXml and an ErrorMessage output of up to 10000 characters.
            db.AddInParam("nVchcode", 0);
            db.AddInParam("NdxXML", NdxXML);
            db.AddInParam("DlyXML", DlyXML);
            db.AddInParam("SNXml", "");
            db.AddOutParam("ErrorMessage", DbType.String, 10000);
            db.AddReturnParam();
            db.ExecProc("P_Bill_Draft_Sale");

            string outErrorMessage = db.GetOutParamValue<string>("ErrorMessage");
            int reValue = db.GetReturnValue<int>();
            // A negative return value is failure, and the message pairs the ERP number with the
            // procedure's ErrorMessage.
            if (reValue < 0)
            {

                return "销售单写入失败！单据编号：" + param.ERPBillNo
                    + "Message:" + outErrorMessage;
            }
            return "";
        }
        /// <summary>
        /// 获取销售订单的相关信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ERPBillNo"></param>
        /// <returns></returns>
        protected virtual DataSet GetSaleOrderInfo(IDataBase db, string ERPBillNo)
        {
            // Same two-statement batch as GetBuyOrderInfo, kept as a separate virtual method so
            // the sale flow's query can be overridden on its own. The header statement does not
            // filter on VchType, so any Dlyndxorder row with the number is returned, and only row
            // 0 is used.
            var sql = @"select  a.Vchcode,a.VchType,a.[Date],a.Number,a.summary,a.btypeid,a.etypeid,a.ktypeid,a.period,a.InputNo,a.Total,a.ToDate,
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
            db.AddInParam("Number", ERPBillNo);
            return db.GetDataSet(sql);
        }

        /// <summary>
        /// 获取销售订单的src的Xml数据
        /// </summary>
        /// <param name="dlyndxorder"></param>
        /// <param name="bakDlyOrder"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        protected virtual string GetXmlSaleOrder(DataTable dlyndxorder, DataTable bakDlyOrder, ParamCallBack param)
        {
            // A missing or empty header table returns an empty string, which SaleWarehouse reports
            // as order not found.
            if (dlyndxorder == null || dlyndxorder.Rows.Count < 1)
            {
                return "";
            }

            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("Root");

            XmlElement record = doc.CreateElement("Record");

            var dlyndxorderInfo = dlyndxorder.Rows[0];
            // BillTotal is summed as in GetXmlBuyOrder: Total plus TaxTotal for each line, each
            // parsed from text.
            double Total = 0;
            if (bakDlyOrder != null && bakDlyOrder.Rows.Count > 0)
            {
                for (int i = 0; i < bakDlyOrder.Rows.Count; i++)
                {
                    Total += double.Parse(bakDlyOrder.Rows[i]["Total"].ToString()) + double.Parse(bakDlyOrder.Rows[i]["TaxTotal"].ToString());
                }
            }
            record.SetAttribute("Vchcode", "0");
            // The draft is stamped Vchtype 11; the source attributes below keep the order's own
            // Vchcode and Vchtype.
            record.SetAttribute("Vchtype", SalenVchtype.ToString());
            record.SetAttribute("Date", dlyndxorderInfo["Date"].ToString());
            record.SetAttribute("Number", dlyndxorderInfo["Number"].ToString());
            record.SetAttribute("Summary", dlyndxorderInfo["summary"].ToString());
            record.SetAttribute("PTypeID", "");
            record.SetAttribute("BTypeID", dlyndxorderInfo["btypeid"].ToString());
            record.SetAttribute("ETypeID", dlyndxorderInfo["etypeid"].ToString());
            record.SetAttribute("KTypeID", dlyndxorderInfo["ktypeid"].ToString());
            record.SetAttribute("KTypeID2", "");
            record.SetAttribute("SettleBtypeId", dlyndxorderInfo["btypeid"].ToString());
            record.SetAttribute("MTypeID", "");
            record.SetAttribute("IfCheck", "");
            record.SetAttribute("DifAtype", "0");
            record.SetAttribute("Period", dlyndxorderInfo["period"].ToString());
            record.SetAttribute("RedWord", "F");
            record.SetAttribute("RedOld", "F");
            record.SetAttribute("InputNo", dlyndxorderInfo["InputNo"].ToString());
            record.SetAttribute("Draft", "1");
            record.SetAttribute("Total", dlyndxorderInfo["Total"].ToString());
            record.SetAttribute("GatheringDate", "");
            record.SetAttribute("ToDate", dlyndxorderInfo["ToDate"].ToString());
            record.SetAttribute("ProjectID", dlyndxorderInfo["ProjectID"].ToString());
            record.SetAttribute("ProjectID2", "");
            record.SetAttribute("ETypeID2", "");
            record.SetAttribute("SourceVchcode", dlyndxorderInfo["vchcode"].ToString());
            record.SetAttribute("SourceVchtype", dlyndxorderInfo["Vchtype"].ToString());
            record.SetAttribute("SourceDlyorder", dlyndxorderInfo["vchcode"].ToString());
            record.SetAttribute("SourceTimeStamp", "0");
            record.SetAttribute("BillTotal", Total.ToString());
            record.SetAttribute("WTypeID", "");
            record.SetAttribute("Compact", "");
            record.SetAttribute("UserDefined01", "");
            record.SetAttribute("UserDefined02", "");
            record.SetAttribute("UserDefined03", "");
            record.SetAttribute("UserDefined04", "");
            record.SetAttribute("UserDefined05", "");
            record.SetAttribute("UserDefined06", "");
            record.SetAttribute("UserDefined07", "");
            record.SetAttribute("UserDefined08", "");
            // The callback's TMS and WMS numbers go into UserDefined09 and UserDefined10, the same
            // columns SaleWarehouseCallBack appends to.
            record.SetAttribute("UserDefined09", param.TMSBillNo);
            record.SetAttribute("UserDefined10", param.WMSBillNo);
            record.SetAttribute("UserDefined11", "");
            record.SetAttribute("UserDefined12", "");
            record.SetAttribute("UserDefined13", "");
            record.SetAttribute("UserDefined14", "0.00000000");
            record.SetAttribute("UserDefined15", "0.00000000");
            record.SetAttribute("UserDefined16", "0.00000000");
            record.SetAttribute("MatchQty", "0.00000000");
            record.SetAttribute("AuditLeveal", dlyndxorderInfo["AuditLeveal"].ToString());
            record.SetAttribute("BTypeID2", "");
            // Unlike the purchase header, Appoint is '0', SourceNumber is left empty and
            // SourceTimeStamp is '0'.
            record.SetAttribute("Appoint", "0");
            record.SetAttribute("NoteCode", "");
            record.SetAttribute("isPreARAP", "0");
            record.SetAttribute("SettleType", "0");
            record.SetAttribute("CancelType", "0");
            record.SetAttribute("Acc", "1");
            record.SetAttribute("BillType", "0");
            record.SetAttribute("InvoiceNumber", "");
            record.SetAttribute("SourceVchname", "");
            record.SetAttribute("SourceNumber", "");
            record.SetAttribute("BillTimeStamp", "0");
            record.SetAttribute("PlanVchType", "");
            record.SetAttribute("DateBegin", "");
            record.SetAttribute("DateEnd", "");
            record.SetAttribute("ManHour", "0.00");
            record.SetAttribute("Leveal", "0");
            record.SetAttribute("NormCost", "0");
            record.SetAttribute("ProcessOrder", "0");
            record.SetAttribute("ProcessOrderStr", "");
            record.SetAttribute("ProcessTypeID", "");
            record.SetAttribute("NextProcessTypeID", "");
            record.SetAttribute("CloseDate", "");
            var iaQMCheck = dlyndxorderInfo["IsQMCheck"].ToString();
            int intIsQMCheck = string.IsNullOrEmpty(iaQMCheck) ? 0 : iaQMCheck.ToLower() != "true" ? 1 : 0;
            record.SetAttribute("IsQMCheck", intIsQMCheck.ToString());
            record.SetAttribute("ModifyPerson", dlyndxorderInfo["ModifyPerson"].ToString());
            record.SetAttribute("ModifyPersonID", "");
            record.SetAttribute("LogOnDate", dlyndxorderInfo["Date"].ToString());
            record.SetAttribute("ProduceType", "0");
            root.AppendChild(record);
            doc.AppendChild(root);
            return doc.InnerXml;
        }



        /// <summary>
        /// 获取销售订单的明细表的Xml数据
        /// </summary>
        /// <param name="bakDlyOrder"></param>
        /// <returns></returns>
        protected virtual string GetXmlbakSaleOrder(DataTable bakDlyOrder)
        {
            // Emits one Record per order line with RowNo 1..n. It differs from the purchase line
            // builder in Vchtype 11, an empty DifAtype and Pdetail, a CostMode of '0', and no
            // SourceDlyorder2 attribute.
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("Root");
            // Null or empty input returns an empty string before any record is built.
            if (bakDlyOrder == null || bakDlyOrder.Rows.Count < 1)
            {
                return "";
            }
            XmlElement record;
            DataRowCollection rows = bakDlyOrder.Rows;
            for (int i = 0; i < rows.Count; i++)
            {
                record = doc.CreateElement("Record");
                record.SetAttribute("RowNo", (i + 1).ToString());
                record.SetAttribute("Vchcode", "0");
                record.SetAttribute("Vchtype", SalenVchtype.ToString());
                record.SetAttribute("Date", rows[i]["Date"].ToString());
                record.SetAttribute("Period", rows[i]["Period"].ToString());
                record.SetAttribute("ATypeID", "");
                record.SetAttribute("BTypeID", rows[i]["BTypeID"].ToString());
                record.SetAttribute("ETypeID", rows[i]["ETypeID"].ToString());
                record.SetAttribute("KTypeID", rows[i]["KTypeID"].ToString());
                record.SetAttribute("KTypeID2", "");
                record.SetAttribute("PTypeID", rows[i]["PTypeID"].ToString());
                record.SetAttribute("ProjectID", rows[i]["ProjectID"].ToString());
                record.SetAttribute("MTypeID", rows[i]["MTypeID"].ToString());
                record.SetAttribute("ETypeID2", "");
                record.SetAttribute("Position", "");
                record.SetAttribute("Position2", "");
                record.SetAttribute("DifAtype", "");
                record.SetAttribute("BlockNo", rows[i]["BlockNo"].ToString());
                record.SetAttribute("ProDate", rows[i]["ProDate"].ToString());
                record.SetAttribute("ProduceDate", rows[i]["ProduceDate"].ToString());
                record.SetAttribute("CostMode", "0");
                record.SetAttribute("SourceVchcode", rows[i]["Vchcode"].ToString());
                record.SetAttribute("SourceVchtype", rows[i]["Vchtype"].ToString());
                record.SetAttribute("SourceDlyorder", rows[i]["Dlyorder"].ToString());
                record.SetAttribute("Unit", rows[i]["Unit"].ToString());
                record.SetAttribute("Qty", rows[i]["Qty"].ToString());
                record.SetAttribute("Price", rows[i]["Price"].ToString());
                record.SetAttribute("Total", rows[i]["Total"].ToString());
                record.SetAttribute("Discount", rows[i]["Discount"].ToString());
                record.SetAttribute("DiscountPrice", rows[i]["DiscountPrice"].ToString());
                record.SetAttribute("DiscountTotal", rows[i]["DiscountTotal"].ToString());
                record.SetAttribute("Tax", rows[i]["Tax"].ToString());
                record.SetAttribute("TaxPrice", rows[i]["TaxPrice"].ToString());
                record.SetAttribute("TaxTotal", rows[i]["TaxTotal"].ToString());
                record.SetAttribute("Tax_Total", rows[i]["Tax_Total"].ToString());
                record.SetAttribute("Qty2", "0.0000");
                record.SetAttribute("InvoceTotal", "0.00");
                record.SetAttribute("Comment", rows[i]["Comment"].ToString());
                record.SetAttribute("UsedType", rows[i]["UsedType"].ToString());
                record.SetAttribute("Pdetail", "");
                record.SetAttribute("UserDefined01", "");
                record.SetAttribute("UserDefined02", "");
                record.SetAttribute("UserDefined03", "");
                record.SetAttribute("UserDefined04", "");
                record.SetAttribute("QtyOther", rows[i]["QtyOther"].ToString());
                record.SetAttribute("WTypeID", "");
                record.SetAttribute("Dlyorder", rows[i]["Dlyorder"].ToString());
                record.SetAttribute("Freedom01", "");
                record.SetAttribute("Freedom02", "");
                record.SetAttribute("Freedom03", "");
                record.SetAttribute("Freedom04", "");
                record.SetAttribute("Freedom05", "");
                record.SetAttribute("Freedom06", "");
                record.SetAttribute("Freedom07", "");
                record.SetAttribute("Freedom08", "");
                record.SetAttribute("Freedom09", "");
                record.SetAttribute("Freedom10", "");
                record.SetAttribute("Freedom11", "");
                record.SetAttribute("Freedom12", "");
                record.SetAttribute("Freedom13", "");
                record.SetAttribute("Freedom14", "0.00000000");
                record.SetAttribute("Freedom15", "0.00000000");
                record.SetAttribute("Freedom16", "0.00000000");
                record.SetAttribute("FreeDomDateDif", rows[i]["FreeDomDateDif"].ToString());
                record.SetAttribute("InNumber", "");
                record.SetAttribute("InVchcode", "0");
                record.SetAttribute("InVchtype", "0");
                record.SetAttribute("InDlyorder", "0");
                record.SetAttribute("OfferQty", "0.0000");
                record.SetAttribute("RequireDate", "");
                record.SetAttribute("WorkHour", "0.0000");
                record.SetAttribute("SourceVchCode2", "0");
                record.SetAttribute("SourceVchType2", "0");
                record.SetAttribute("WorkGroupId", "");
                record.SetAttribute("WorkPlanVchCode", "0");
                record.SetAttribute("FinishDate", "");
                record.SetAttribute("Leveal", "0");
                record.SetAttribute("ProcessTypeID", "");
                record.SetAttribute("NextProcessTypeID", "");
                record.SetAttribute("ComPact", "");
                record.SetAttribute("CurrentStep", "0");
                record.SetAttribute("AllSteps", "0");
                record.SetAttribute("DateBegin", "");
                record.SetAttribute("TimeStamp", "0");
                record.SetAttribute("FixId", "0");
                record.SetAttribute("BomType", rows[i]["BomType"].ToString());
                record.SetAttribute("ReFill", "0");
                record.SetAttribute("BtypeOtherCode", rows[i]["BtypeOtherCode"].ToString());
                record.SetAttribute("DetailSign", "0");
                // The *_Unit prices mirror the line's own Price, DiscountPrice and TaxPrice.
                record.SetAttribute("Price_Unit", rows[i]["Price"].ToString());
                record.SetAttribute("DiscountPrice_Unit", rows[i]["DiscountPrice"].ToString());
                record.SetAttribute("TaxPrice_Unit", rows[i]["TaxPrice"].ToString());
                root.AppendChild(record);
            }
            doc.AppendChild(root);
            return doc.InnerXml;
        }




        /// <summary>
        /// 验证订单是否已经存在
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        protected bool IsExitBySaleOrder(IDataBase db, string number)
        {
            // Any Dlyndx row with this Number and type 11 counts as existing. Unlike
            // IsExitByBuyWarehouse, the selected UserDefined10 value is not inspected.
            var sql = @"select UserDefined10 from Dlyndx a where a.Number=@Number and VchType=@VchType;";
            db.AddInParam("Number", number);
            db.AddInParam("VchType", SalenVchtype);
            var result = db.GetDataTable(sql);
            if (result != null && result.Rows.Count > 0)
            {
                return true;
            }
            return false;

        }


        /// <summary>
        /// 生产任务入库回告
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public virtual string ProduceWarehouseCallBack(IDataBase db, int shopID, ParamCallBack param)
        {
            // Builds a type-174 draft from the production task reached through a type-172 bill. It
            // checks the WMS number, loads the task through GetProduceOrderInfo, renders header
            // and line XML, and calls P_Bill_Draft_ProduceCheckaccept. It is public and validates
            // both numbers itself, so it can also be called directly rather than only through
            // SaleOrderCallBack.
            if (string.IsNullOrEmpty(param.ERPBillNo)
             || string.IsNullOrEmpty(param.WMSBillNo))
            {
                return "请传入单号信息";
            }

            //验证单据是否已存在
            if (IsExitProduceOrder(db, param.WMSBillNo))
            {
                // IsExitProduceOrder compares the WMS number with Dlyndx.Number on type-174 rows.
                return "生产任务单据已存在";
            }

            //获取生产任务单相关信息
            var buyOrderInfo = this.GetProduceOrderInfo(db, param.ERPBillNo);
            // GetProduceOrderInfo returns null when either the type-172 bill or its source task
            // cannot be found.
            if (buyOrderInfo == null)
            {
                return "未找到生产任务单信息！";
            }

            // Table 0 is the DlyndxSC task header and table 1 its DlySC lines.
            var dlyndxorder = buyOrderInfo.Tables[0];
            var bakDlyOrder = buyOrderInfo.Tables[1];
            var NdxXML = this.GetXmlProduceOrder(dlyndxorder, bakDlyOrder, param);

            if (string.IsNullOrEmpty(NdxXML))
            {
                return "未找到生产任务单相关信息！";
            }
            // An empty line table yields '' and stops the call before the procedure runs.
            var DlyXML = this.GetXmlbakProduceOrder(bakDlyOrder);
            if (string.IsNullOrEmpty(DlyXML))
            {
                return "未找到生产任务单明细信息！";
            }

            //执行存储过程
            db.AddInParam("nVchtype", CompletAcceptVchtype);
            // Parameter layout matches the other draft flows, with nVchtype 174 staged just above.
            db.AddInParam("nVchcode", 0);
            db.AddInParam("NdxXML", NdxXML);
            db.AddInParam("DlyXML", DlyXML);
            db.AddInParam("SNXml", "");
            db.AddOutParam("ErrorMessage", DbType.String, 10000);
            db.AddReturnParam();
            db.ExecProc("P_Bill_Draft_ProduceCheckaccept");

            string outErrorMessage = db.GetOutParamValue<string>("ErrorMessage");
            int reValue = db.GetReturnValue<int>();
            // A negative return value means failure, and the message carries the procedure's
            // ErrorMessage.
            if (reValue < 0)
            {

                return "销售单写入失败！单据编号：" + param.ERPBillNo + "Message:" + outErrorMessage;
            }
            return "";
        }

        ///<summary>获取生产任务单的相关信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ERPBillNo"></param>
        /// <returns></returns>
        protected virtual DataSet GetProduceOrderInfo(IDataBase db, string ERPBillNo)
        {
            // Resolves the task in three dependent queries. The first finds the Vchcode of the
            // type-172 Dlyndx bill with the ERP number.
            var sql = @"select a.Vchcode
                                      from Dlyndx a 
                                      where a.Number=@Number and a.VchType=@VchType; ";
            db.AddInParam("Number", ERPBillNo);
            db.AddInParam("VchType", LLCKBillType);
            var dataRow = db.GetDataRow(sql);
            // If no such bill exists, the lookup ends with null.
            if (dataRow == null)
            {
                return null;
            }
            // The second query finds the source bills named by DlyOther rows that belong to that
            // bill. It draws them from both DlyNdxSC and DlyNdx, removes duplicates with GROUP BY,
            // and orders them by Vchtype then Number. Only the single row GetDataRow returns is
            // used.
            sql = @"Select Vchcode, Vchtype, Number, 0 as BillType 
                             From (Select Vchcode, Vchtype, Number From DlyNdxSC sc  Where 
                             exists(Select 1 From DlyOther Where SourceVchcode = sc.Vchcode and SourceVchtype = sc.Vchtype and Vchcode = @Vchcode and Vchtype = @Vchtype)
                             Union All   Select Vchcode, Vchtype, Number From DlyNdx dx   Where exists(Select 1 From DlyOther Where SourceVchcode = dx.Vchcode and SourceVchtype = dx.Vchtype and Vchcode=@Vchcode and Vchtype = @Vchtype ) ) a
                             Group By Vchcode, Vchtype, Number Order By Vchtype, Number;";
            // The Vchcode is passed as text taken from the first query's row. The type is staged
            // again because each query needs its own parameters.
            db.AddInParam("Vchcode", dataRow["Vchcode"].ToString());
            db.AddInParam("Vchtype", LLCKBillType);
            var dataRow2 = db.GetDataRow(sql);
            if (dataRow2 == null)
            {
                return null;
            }
            // The third query loads the task header from DlyndxSC and its DlySC lines, both
            // filtered on the found Number and type 171. The header statement selects no ktypeid,
            // ProjectID, Total or ToDate, and GetXmlProduceOrder writes fixed values for those
            // attributes.
            sql = @"select  a.Vchcode,a.VchType,a.[Date],a.Number,a.summary,a.btypeid,a.etypeid,a.period,a.InputNo,
                                              a.AuditLeveal,a.IsQMCheck,a.ModifyPerson
                                      from DlyndxSC a 
                                      where a.Number=@Number and a.VchType=@VchType;

                                    SELECT a.Vchcode,a.Vchtype,a.Date,a.Period,a.BTypeID,a.ETypeID,a.KTypeID,a.PTypeID,a.MTypeID,a.BlockNo,a.ProduceDate,a.SourceVchcode,a.SourceVchtype,a.SourceDlyorder,a.Unit,a.Qty,a.ToQty,a.Price,a.Total,a.Discount,a.DiscountPrice,a.DiscountTotal,a.Tax,a.TaxPrice,
                                           a.TaxTotal,a.Tax_Total,a.Comment,a.UsedType,a.Dlyorder,a.FreeDomDateDif,a.DetailSign 
	                                FROM DlySC a
	                                left join DlyndxSC b on a.Vchcode=b.Vchcode
	                                where  b.Number=@Number and a.VchType=@VchType
	                                order by a.Vchcode asc ";
            // Number comes from the second query's row, and VchType is rebound to 171 for both
            // statements in this batch.
            db.AddInParam("Number", dataRow2["Number"].ToString());
            db.AddInParam("VchType", SCRWBillType);
            return db.GetDataSet(sql);
        }



        /// <summary>
        /// 获取生产任务单的src的Xml数据
        /// </summary>
        /// <param name="dlyndxorder"></param>
        /// <param name="bakDlyOrder"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        protected virtual string GetXmlProduceOrder(DataTable dlyndxorder, DataTable bakDlyOrder, ParamCallBack param)
        {
            // An empty header table returns an empty string, which the caller reports as missing
            // task information.
            if (dlyndxorder == null || dlyndxorder.Rows.Count < 1)
            {
                return "";
            }
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("Root");

            XmlElement record = doc.CreateElement("Record");

            var dlyndxorderInfo = dlyndxorder.Rows[0];
            // BillTotal sums Total plus TaxTotal over the DlySC lines, while the Total attribute
            // is fixed at '0.00'.
            double Total = 0;
            if (bakDlyOrder != null && bakDlyOrder.Rows.Count > 0)
            {
                for (int i = 0; i < bakDlyOrder.Rows.Count; i++)
                {
                    Total += double.Parse(bakDlyOrder.Rows[i]["Total"].ToString()) + double.Parse(bakDlyOrder.Rows[i]["TaxTotal"].ToString());
                }
            }
            record.SetAttribute("Vchcode", "0");
            // Stamped with type 174; the task's Vchcode and Vchtype become the source links below.
            record.SetAttribute("Vchtype", CompletAcceptVchtype.ToString());
            record.SetAttribute("Date", dlyndxorderInfo["Date"].ToString());
            record.SetAttribute("Number", dlyndxorderInfo["Number"].ToString());
            record.SetAttribute("Summary", dlyndxorderInfo["summary"].ToString());
            record.SetAttribute("PTypeID", "");
            record.SetAttribute("BTypeID", dlyndxorderInfo["btypeid"].ToString());
            record.SetAttribute("ETypeID", dlyndxorderInfo["etypeid"].ToString());
            record.SetAttribute("KTypeID", "");
            record.SetAttribute("KTypeID2", "");
            record.SetAttribute("SettleBtypeId", dlyndxorderInfo["btypeid"].ToString());
            record.SetAttribute("MTypeID", "");
            // IfCheck and DifAtype are fixed literals for this draft type, unlike the empty
            // IfCheck and '0' DifAtype on the purchase and sale headers.
            record.SetAttribute("IfCheck", "000050000100001");
            record.SetAttribute("DifAtype", "1");
            record.SetAttribute("Period", dlyndxorderInfo["period"].ToString());
            record.SetAttribute("RedWord", "F");
            record.SetAttribute("RedOld", "F");
            record.SetAttribute("InputNo", dlyndxorderInfo["InputNo"].ToString());
            record.SetAttribute("Draft", "1");
            record.SetAttribute("Total", "0.00");
            record.SetAttribute("GatheringDate", "");
            record.SetAttribute("ToDate", null);
            record.SetAttribute("ProjectID", "");
            record.SetAttribute("ProjectID2", "");
            record.SetAttribute("ETypeID2", "");
            record.SetAttribute("SourceVchcode", dlyndxorderInfo["vchcode"].ToString());
            record.SetAttribute("SourceVchtype", dlyndxorderInfo["Vchtype"].ToString());
            record.SetAttribute("SourceDlyorder", dlyndxorderInfo["vchcode"].ToString());
            record.SetAttribute("SourceTimeStamp", "0");
            record.SetAttribute("BillTotal", Total.ToString());
            record.SetAttribute("WTypeID", "");
            record.SetAttribute("Compact", "");
            record.SetAttribute("UserDefined01", "");
            record.SetAttribute("UserDefined02", "");
            record.SetAttribute("UserDefined03", "");
            record.SetAttribute("UserDefined04", "");
            record.SetAttribute("UserDefined05", "");
            record.SetAttribute("UserDefined06", "");
            record.SetAttribute("UserDefined07", "");
            record.SetAttribute("UserDefined08", "");
            // Neither the WMS nor the TMS number is written here; UserDefined09 and UserDefined10
            // stay empty on this header.
            record.SetAttribute("UserDefined09", "");
            record.SetAttribute("UserDefined10", "");
            record.SetAttribute("UserDefined11", "");
            record.SetAttribute("UserDefined12", "");
            record.SetAttribute("UserDefined13", "");
            record.SetAttribute("UserDefined14", "0.00000000");
            record.SetAttribute("UserDefined15", "0.00000000");
            record.SetAttribute("UserDefined16", "0.00000000");
            record.SetAttribute("MatchQty", "0.0000");
            record.SetAttribute("AuditLeveal", dlyndxorderInfo["AuditLeveal"].ToString());
            record.SetAttribute("BTypeID2", "");
            record.SetAttribute("Appoint", "0");
            record.SetAttribute("NoteCode", "");
            record.SetAttribute("isPreARAP", "0");
            record.SetAttribute("SettleType", "0");
            record.SetAttribute("CancelType", "0");
            record.SetAttribute("Acc", "1");
            record.SetAttribute("BillType", "0");
            record.SetAttribute("InvoiceNumber", "");
            record.SetAttribute("SourceVchname", "");
            record.SetAttribute("SourceNumber", "");
            record.SetAttribute("BillTimeStamp", "0");
            record.SetAttribute("PlanVchType", "");
            record.SetAttribute("DateBegin", "");
            record.SetAttribute("DateEnd", "");
            record.SetAttribute("ManHour", "0.00");
            record.SetAttribute("Leveal", "0");
            record.SetAttribute("NormCost", "0");
            record.SetAttribute("ProcessOrder", "0");
            record.SetAttribute("ProcessOrderStr", "");
            record.SetAttribute("ProcessTypeID", "");
            record.SetAttribute("NextProcessTypeID", "");
            record.SetAttribute("CloseDate", "");
            var iaQMCheck = dlyndxorderInfo["IsQMCheck"].ToString();
            int intIsQMCheck = string.IsNullOrEmpty(iaQMCheck) ? 0 : iaQMCheck.ToLower() != "true" ? 1 : 0;
            record.SetAttribute("IsQMCheck", intIsQMCheck.ToString());
            record.SetAttribute("ModifyPerson", dlyndxorderInfo["ModifyPerson"].ToString());
            record.SetAttribute("ModifyPersonID", "");
            record.SetAttribute("LogOnDate", dlyndxorderInfo["Date"].ToString());
            record.SetAttribute("ProduceType", "0");
            root.AppendChild(record);
            doc.AppendChild(root);
            return doc.InnerXml;
        }



        /// <summary>
        /// 获取生产任务单的明细表的Xml数据
        /// </summary>
        /// <param name="bakDlyOrder"></param>
        /// <returns></returns>
        protected virtual string GetXmlbakProduceOrder(DataTable bakDlyOrder)
        {
            // Emits one Record per DlySC line. Row numbering, Pdetail and the quantity fields
            // depend on UsedType.
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("Root");
            if (bakDlyOrder == null || bakDlyOrder.Rows.Count < 1)
            {
                return "";
            }
            XmlElement record;
            DataRowCollection rows = bakDlyOrder.Rows;
            // Two independent RowNo counters are kept. Lines with UsedType '1' are numbered on
            // their own, and all other lines on a second sequence. Example: UsedType values 1, 2,
            // 1, 2 get RowNo 1, 1, 2, 2.
            int count1 = 1, count2 = 1;
            for (int i = 0; i < rows.Count; i++)
            {
                record = doc.CreateElement("Record");
                if (rows[i]["UsedType"].ToString() == "1")
                {
                    record.SetAttribute("RowNo", count1.ToString());
                    count1++;
                }
                else
                {
                    record.SetAttribute("RowNo", count2.ToString());
                    count2++;
                }
                record.SetAttribute("Vchcode", "0");
                record.SetAttribute("Vchtype", CompletAcceptVchtype.ToString());
                record.SetAttribute("Date", rows[i]["Date"].ToString());
                record.SetAttribute("Period", rows[i]["Period"].ToString());
                record.SetAttribute("ATypeID", "");
                record.SetAttribute("BTypeID", rows[i]["BTypeID"].ToString());
                record.SetAttribute("ETypeID", rows[i]["ETypeID"].ToString());
                record.SetAttribute("KTypeID", rows[i]["KTypeID"].ToString());
                record.SetAttribute("KTypeID2", "");
                record.SetAttribute("PTypeID", rows[i]["PTypeID"].ToString());
                record.SetAttribute("ProjectID", "");
                record.SetAttribute("MTypeID", rows[i]["MTypeID"].ToString());
                record.SetAttribute("ETypeID2", "");
                record.SetAttribute("Position", "");
                record.SetAttribute("Position2", "");
                record.SetAttribute("DifAtype", "0");
                record.SetAttribute("BlockNo", rows[i]["BlockNo"].ToString());
                record.SetAttribute("ProDate", null);
                record.SetAttribute("ProduceDate", rows[i]["ProduceDate"].ToString());
                record.SetAttribute("CostMode", "0");
                record.SetAttribute("SourceVchcode", rows[i]["Vchcode"].ToString());
                record.SetAttribute("SourceVchtype", rows[i]["Vchtype"].ToString());
                record.SetAttribute("SourceDlyorder", rows[i]["Dlyorder"].ToString());
                record.SetAttribute("Unit", rows[i]["Unit"].ToString());
                record.SetAttribute("Qty", rows[i]["Qty"].ToString());
                record.SetAttribute("Price", rows[i]["Price"].ToString());
                // Line Total is fixed at '0.00', while the price, discount and tax columns are
                // copied from the task line.
                record.SetAttribute("Total", "0.00");
                record.SetAttribute("Discount", rows[i]["Discount"].ToString());
                record.SetAttribute("DiscountPrice", rows[i]["DiscountPrice"].ToString());
                record.SetAttribute("DiscountTotal", rows[i]["DiscountTotal"].ToString());
                record.SetAttribute("Tax", rows[i]["Tax"].ToString());
                record.SetAttribute("TaxPrice", rows[i]["TaxPrice"].ToString());
                record.SetAttribute("TaxTotal", rows[i]["TaxTotal"].ToString());
                record.SetAttribute("Tax_Total", rows[i]["Tax_Total"].ToString());
                record.SetAttribute("Qty2", "0.0000");
                record.SetAttribute("InvoceTotal", "0.00");
                record.SetAttribute("Comment", rows[i]["Comment"].ToString());
                record.SetAttribute("UsedType", rows[i]["UsedType"].ToString());
                // Pdetail uses the same UsedType split as RowNo: '2' for UsedType '1' lines, '0'
                // for the rest.
                string intPdetail = rows[i]["UsedType"].ToString() == "1" ? "2" : "0";
                record.SetAttribute("Pdetail", intPdetail);
                record.SetAttribute("UserDefined01", "");
                record.SetAttribute("UserDefined02", "");
                record.SetAttribute("UserDefined03", "");
                record.SetAttribute("UserDefined04", "");
                // QtyOther is a fixed value, because the DlySC query does not select that column.
                record.SetAttribute("QtyOther", "0.0000");
                record.SetAttribute("WTypeID", "");
                record.SetAttribute("Dlyorder", rows[i]["Dlyorder"].ToString());
                record.SetAttribute("Freedom01", "");
                record.SetAttribute("Freedom02", "");
                record.SetAttribute("Freedom03", "");
                record.SetAttribute("Freedom04", "");
                record.SetAttribute("Freedom05", "");
                record.SetAttribute("Freedom06", "");
                record.SetAttribute("Freedom07", "");
                record.SetAttribute("Freedom08", "");
                record.SetAttribute("Freedom09", "");
                record.SetAttribute("Freedom10", "");
                record.SetAttribute("Freedom11", "");
                record.SetAttribute("Freedom12", "");
                record.SetAttribute("Freedom13", "");
                record.SetAttribute("Freedom14", "0.00000000");
                record.SetAttribute("Freedom15", "0.00000000");
                record.SetAttribute("Freedom16", "0.00000000");
                record.SetAttribute("FreeDomDateDif", rows[i]["FreeDomDateDif"].ToString());
                record.SetAttribute("InNumber", "");
                record.SetAttribute("InVchcode", "0");
                record.SetAttribute("InVchtype", "0");
                record.SetAttribute("InDlyorder", "0");
                // OfferQty takes the line's ToQty, and StandardQty below takes its Qty, so Qty and
                // StandardQty carry the same value.
                record.SetAttribute("OfferQty", rows[i]["ToQty"].ToString());
                record.SetAttribute("RequireDate", "");
                record.SetAttribute("WorkHour", "0.0000");
                record.SetAttribute("SourceVchCode2", "0");
                record.SetAttribute("SourceVchType2", "0");
                record.SetAttribute("WorkGroupId", "");
                record.SetAttribute("WorkPlanVchCode", "0");
                record.SetAttribute("FinishDate", "");
                record.SetAttribute("Leveal", "0");
                record.SetAttribute("ProcessTypeID", "");
                record.SetAttribute("NextProcessTypeID", "");
                record.SetAttribute("ComPact", "");
                record.SetAttribute("CurrentStep", "0");
                record.SetAttribute("AllSteps", "0");
                record.SetAttribute("DateBegin", "");
                record.SetAttribute("TimeStamp", "0");
                record.SetAttribute("FixId", "0");
                record.SetAttribute("BomType", "");
                record.SetAttribute("ReFill", "0");
                // RejectQty and the third set of source links are fixed at zero. These attributes,
                // along with StandardQty, appear only in the production line XML.
                record.SetAttribute("RejectQty", "0.0000");
                record.SetAttribute("StandardQty", rows[i]["Qty"].ToString());
                record.SetAttribute("DetailSign", "0");
                record.SetAttribute("SourceVchcode3", "0");
                record.SetAttribute("SourceVchtype3", "0");
                record.SetAttribute("SourceDlyorder3", "0");

                root.AppendChild(record);
            }
            doc.AppendChild(root);
            return doc.InnerXml;
        }




        /// <summary>
        /// 验证订单是否已经存在
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        protected bool IsExitProduceOrder(IDataBase db, string number)
        {
            // Any Dlyndx row with this Number and type 174 counts as existing;
            // ProduceWarehouseCallBack passes the WMS number here.
            var sql = @"select UserDefined10 from Dlyndx a where a.Number=@Number and VchType=@VchType;";
            db.AddInParam("Number", number);
            db.AddInParam("VchType", CompletAcceptVchtype);
            var result = db.GetDataTable(sql);
            if (result != null && result.Rows.Count > 0)
            {
                return true;
            }
            return false;
        }

        #endregion

        #region 采购订单退货回告
        /// <summary>
        /// For a purchase return (type 6), appends the WMS number to UserDefined02 rather than
        /// UserDefined10. Example: a stored 'R1' and an incoming 'R2' become 'R1,R2'. A number that
        /// exists only under another type is rejected as incorrect.
        /// </summary>
        public override string BuyOrderReturnCallBack(IDataBase db, int shopID, ParamCallBack param)
        {

            if (string.IsNullOrEmpty(param.ERPBillNo)
            || string.IsNullOrEmpty(param.WMSBillNo))
            {
                return "请传入单号信息";
            }

            // Both the lookup and the update filter on type 6, so a bill of another type with the
            // same number is never changed.
            db.AddInParam("ERPBillNo", param.ERPBillNo);
            db.AddInParam("VchType", BuyReturnVchtype);
            string sql = "select * from dlyndx  where NUMBER=@ERPBillNo and VchType=@VchType";
            var dataRow = db.GetDataRow(sql);
            if (dataRow == null)
            {
                return "GM=>ERP单据编号不正确";
            }
            var warehouseNo = dataRow["UserDefined02"].ToString();
            if (!string.IsNullOrEmpty(warehouseNo))
            {
                warehouseNo += ",";
            }
            warehouseNo += param.WMSBillNo;
            // All three parameters are staged again for the update statement.
            db.AddInParam("ERPBillNo", param.ERPBillNo);
            db.AddInParam("UserDefined02", warehouseNo);
            db.AddInParam("VchType", BuyReturnVchtype);
            sql = "update dlyndx set UserDefined02=@UserDefined02 where NUMBER=@ERPBillNo and VchType=@VchType  ";

            if (!db.ExecSQL(sql))
            {
                return "入库失败";
            }

            return "";
        }

        #endregion

        #region 销售订单退货回告

        /// <summary>
        /// Same flow as BuyOrderReturnCallBack for a sale return (type 45): the WMS number is
        /// appended to UserDefined02 of that row only.
        /// </summary>
        public override string SaleOrderReturnCallBack(IDataBase db, int shopID, ParamCallBack param)
        {
            if (string.IsNullOrEmpty(param.ERPBillNo)
            || string.IsNullOrEmpty(param.WMSBillNo))
            {
                return "请传入单号信息";
            }

            db.AddInParam("ERPBillNo", param.ERPBillNo);
            db.AddInParam("VchType", SaleReturnVchtype);
            string sql = "select * from dlyndx  where NUMBER=@ERPBillNo and VchType=@VchType";
            var dataRow = db.GetDataRow(sql);
            if (dataRow == null)
            {
                return "GM=>ERP单据编号不正确";
            }
            // An unset UserDefined02 prints as an empty string, so the first WMS number is stored
            // with no leading comma.
            var warehouseNo = dataRow["UserDefined02"].ToString();
            if (!string.IsNullOrEmpty(warehouseNo))
            {
                warehouseNo += ",";
            }
            warehouseNo += param.WMSBillNo;
            db.AddInParam("ERPBillNo", param.ERPBillNo);
            db.AddInParam("UserDefined02", warehouseNo);
            db.AddInParam("VchType", SaleReturnVchtype);
            sql = "update dlyndx set UserDefined02=@UserDefined02 where NUMBER=@ERPBillNo and VchType=@VchType  ";

            // An update failure is reported; success returns the empty string.
            if (!db.ExecSQL(sql))
            {
                return "入库失败";
            }

            return "";
        }

        #endregion





        #region 获取单据类型

        /// <summary>
        /// 获取ERP的单据类型
        /// </summary>
        /// <param name="upOrderType"></param>
        /// <returns></returns>
        public override string GetErpBillType(EnumUpOrderType upOrderType)
        {
            // Maps an upload order type to an ERP bill type as text. Three enum members map to
            // this class's own constants. Every other member goes to
            // GMOrderIndexHelper.GetErpVchType, and its result is returned unchanged.
            string erpOrderType = "";
            switch (upOrderType)
            {
                case EnumUpOrderType.LLLCCK:
                    // LLD holds the same value as LLCKBillType, and WGYSD the same as
                    // CompletAcceptVchtype, so these mappings line up with the types the callbacks
                    // above look up and write.
                    erpOrderType = WMS.LLD.ToString();//172 
                    break;
                case EnumUpOrderType.TLLCRK:
                    erpOrderType = WMS.TLD.ToString();//173
                    break;
                case EnumUpOrderType.WWWGYSD:
                    erpOrderType = WMS.WGYSD.ToString();//174
                    break;
                default:
                    // The default branch covers every enum value not listed above.
                    erpOrderType = GMOrderIndexHelper.GetErpVchType(upOrderType);
                    break;
            }
            return erpOrderType;
        }
        #endregion
    }
}
