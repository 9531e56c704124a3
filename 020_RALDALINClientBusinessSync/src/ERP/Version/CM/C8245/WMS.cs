/*
 * Writes warehouse status callbacks for a single bill back into the ERP database. The outbound
 * entry point finds the bill header in Dlyndx by number and reads the WmsStatus entry. It then
 * hands the header row to a picking, recheck, shipping or delivery handler. Each handler first
 * runs a stored procedure that checks the bill and returns its rows, then resolves the operator
 * through GetErpEtypeInfo, then calls the saving procedures in a fixed order. The inbound entry
 * point does the same header lookup, builds a line XML from the receiving procedure's rows and
 * saves it under the configured default operator. Every step shares one IDataBase, whose parameter
 * list grows before each call and is reset with ClearParam in places.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Model.APIParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C8245
{
    /// <summary>
    /// Overrides the outbound and inbound status methods of the base WMS class. The stage handlers
    /// and employee lookups are virtual, so a subclass can replace one stage and keep the dispatch.
    /// </summary>
    public class WMS : CMSQIIV210.WMS
    {
        #region 出库单
        /// <summary>
        /// 更改ERP出库单状态
        /// </summary>
        /// <param name="shopId"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <param name="inOrOut"></param>
        /// <param name="erpOrderType"></param>
        /// <returns></returns>
        public override bool OutSetErpWarehouseManagementStatus(IDataBase db,int shopId, RaldalinConfig cfg, BillStatusParam param, int inOrOut, string erpOrderType)
        {
            // Only a header with draft=2 and RedWord='F' qualifies, and top 1 keeps the first
            // match. Its Vchcode, VchType and KtypeId columns are what every handler below reads
            // from Rows[0].
            db.AddInParam("ERPBillNo", param.BillNo);
            DataTable dt = db.GetDataTable("select top 1 * from Dlyndx where Number=@ERPBillNo and draft=2 and RedWord='F'");
            if (dt == null || dt.Rows.Count == 0)
            {
                // A missing bill is raised with StopCallBack, while errors reported by the
                // procedures further down use code -2.
                throw new WMSException(StopCallBack, "未找到对应的单据:" + param.BillNo);
            }
            // Only the first Status entry whose KeyWord is WmsStatus counts. An empty value is
            // rejected below, before any procedure runs.
            BillStatus statusinfo = param.Status.Where(p => p.KeyWord == "WmsStatus")?.FirstOrDefault();
            if (statusinfo == null || statusinfo.KeyValue.IsNullOrEmpty())
            {
                throw new WMSException("请传入单据出库状态");
            }
            bool reValue = false;
            // The status text picks the handler: picking, awaiting shipment (recheck), shipped or
            // partly shipped (both go to BillShipped), and in delivery. Any other text matches no
            // case, so nothing is written and false is returned.
            switch (statusinfo.KeyValue)
            {
                case "拣货中":
                    reValue = BillPicking(db, shopId, cfg, param, inOrOut, erpOrderType, dt);
                    break;
                case "待发货":
                    reValue = BillCheckIn(db, shopId, cfg, param, inOrOut, erpOrderType, dt);
                    break;
                case "发货完成":
                case "部分发货":
                    reValue = BillShipped(db, shopId, cfg, param, inOrOut, erpOrderType, dt);
                    break;
                case "配送中":
                    reValue = BillDelivery(db, shopId, cfg, param, inOrOut, erpOrderType, dt);
                    break;

            }
            // The handlers either return true or throw, so false here only means the status text
            // was not recognised.
            return reValue;
        }

        /// <summary>
        /// 拣货确认调用存储过程
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <param name="inOrOut"></param>
        /// <param name="erpOrderType"></param>
        /// <param name="dataTable"></param>
        /// <returns></returns>
        protected virtual bool BillPicking(IDataBase db,int shopId, RaldalinConfig cfg, BillStatusParam param, int inOrOut, string erpOrderType, DataTable dataTable)
        {
            // Stays true; every failure in this method leaves through a WMSException instead of a
            // false result.
            bool reValue = true;
            // Identifies the bill to the procedure by VchCode and VchType from the header row
            // found in the outbound entry method.
            db.AddInParam("VchXml", string.Format("<Root><Record VchCode=\"{0}\" VchType=\"{1}\" /></Root>"
                , dataTable.Rows[0]["Vchcode"]
                , dataTable.Rows[0]["VchType"]
                ));
            // IsRecheck 0 runs the picking pass of the procedure that BillCheckIn also calls with
            // IsRecheck 1.
            db.AddInParam("IsRecheck", 0);
            db.AddInParam("IsPrintTag", 0);
            // dataTable is replaced by the procedure's rows. An empty result means the bill can no
            // longer be picked, as the message below says.
            dataTable = db.GetDataTableByProc("P_JXC_StockRoomsStockSituation_PickingOrReCheck");
            if (dataTable == null || dataTable.Rows.Count == 0)
            {
                throw new WMSException(StopCallBack, "单据编号为[" + param.BillNo + "]已删除或已拣货，不能进行拣货。");
            }

            //获取对应的有效人员

            RaldalinConfigErp erpEmpInfo = new RaldalinConfigErp();
            string billMaker = "";
            // The Reviewer entry names the picker as well. When it is absent, billMaker stays
            // empty and GetErpEtypeInfo falls back to the configured default employee.
            BillStatus statusinfo = param.Status.Where(p => p.KeyWord == "Reviewer")?.FirstOrDefault();//复核人
            if (statusinfo != null && !statusinfo.KeyValue.IsNullOrEmpty())
            {
                billMaker = statusinfo.KeyValue;
            }
            erpEmpInfo = GetErpEtypeInfo(db,billMaker, cfg);
            StringBuilder sbXml = new StringBuilder();
            sbXml.Append("<Root>");
            // Only the first returned row is used, so RowNo is fixed at 1. TypeId carries the
            // resolved ERP employee, and Number comes from the procedure's row rather than from
            // param.
            sbXml.Append(String.Format("<Record VchCode=\"{0}\" VchType=\"{1}\" Date=\"{2}\" ReCheckPrintQty=\"0\" TypeId=\"{3}\" Number=\"{4}\" RowNo=\"1\" />"
                , dataTable.Rows[0]["Vchcode"], dataTable.Rows[0]["VchType"], DateTime.Now.ToDateStr(), erpEmpInfo.ETypeId, dataTable.Rows[0]["Number"]));
            sbXml.Append("</Root>");
            //更新拣货人员
            db.ClearParam();
            db.AddInParam("VchXml", sbXml.ToString());
            // IsPicking 1 makes the update procedure record the picker; BillCheckIn sends 0 to
            // record the rechecker instead.
            db.AddInParam("IsPicking", 1);
            db.AddOutParam("RetOut", DbType.Int32, 1000);
            db.AddReturnParam();
            DataTable returnDt = db.GetDataTableByProc("P_JXC_StockRoomsStockSituation_UpdatePickingOutStockUser");
            // Here the rule is reversed from the first call: any returned row is an error, and its
            // msg column becomes the exception text.
            if (returnDt != null && returnDt.Rows.Count > 0)
            {
                throw new WMSException(-2, "拣货确认错误:" + returnDt.Rows[0]["msg"]?.ToString());
            }
            return reValue;
        }


        /// <summary>
        /// 复核确认调用存储过程
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <param name="inOrOut"></param>
        /// <param name="erpOrderType"></param>
        /// <param name="dataTable"></param>
        /// <returns></returns>
        protected virtual bool BillCheckIn(IDataBase db,int shopId,RaldalinConfig cfg,BillStatusParam param, int inOrOut, string erpOrderType, DataTable dataTable)
        {
            // Follows the same two-call sequence as BillPicking, with the mode flags swapped.
            bool reValue = true;
            db.AddInParam("VchXml", string.Format("<Root><Record VchCode=\"{0}\" VchType=\"{1}\" /></Root>"
                , dataTable.Rows[0]["Vchcode"]
                , dataTable.Rows[0]["VchType"]
                ));
            // IsRecheck 1 runs the recheck pass of the shared procedure.
            db.AddInParam("IsRecheck", 1);
            db.AddInParam("IsPrintTag", 0);
            dataTable = db.GetDataTableByProc("P_JXC_StockRoomsStockSituation_PickingOrReCheck");
            if (dataTable == null || dataTable.Rows.Count == 0)
            {
                // An empty result means the bill was deleted or already rechecked.
                throw new WMSException(StopCallBack, "单据编号为[" + param.BillNo + "]已删除或已复核，不能进行复核。");
            }

            RaldalinConfigErp erpEmpInfo = new RaldalinConfigErp();
            string billMaker = "";
            BillStatus statusinfo = param.Status.Where(p => p.KeyWord == "Reviewer")?.FirstOrDefault();//复核人
            if (statusinfo != null && !statusinfo.KeyValue.IsNullOrEmpty())
            {
                billMaker = statusinfo.KeyValue;
            }
            // The rechecker comes from the Reviewer entry, with the configured default as
            // fallback.
            erpEmpInfo = GetErpEtypeInfo(db, billMaker, cfg);
            StringBuilder sbXml = new StringBuilder();
            sbXml.Append("<Root>");
            sbXml.Append(String.Format("<Record VchCode=\"{0}\" VchType=\"{1}\" Date=\"{2}\" ReCheckPrintQty=\"0\" TypeId=\"{3}\" Number=\"{4}\" RowNo=\"1\" />"
                , dataTable.Rows[0]["Vchcode"], dataTable.Rows[0]["VchType"], DateTime.Now.ToDateStr(), erpEmpInfo.ETypeId, dataTable.Rows[0]["Number"]));
            sbXml.Append("</Root>");
            //更新复核人员
            db.ClearParam();
            db.AddInParam("VchXml", sbXml.ToString());
            // IsPicking 0 makes the shared update procedure store the operator as the rechecker.
            db.AddInParam("IsPicking", 0);
            db.AddOutParam("RetOut", DbType.Int32, 1000);
            db.AddReturnParam();
            DataTable returnDt = db.GetDataTableByProc("P_JXC_StockRoomsStockSituation_UpdatePickingOutStockUser");
            // Any returned row is an error, and its msg column is reported.
            if (returnDt != null && returnDt.Rows.Count > 0)
            {
                throw new WMSException(-2,"复核确认错误:"+ returnDt.Rows[0]["msg"]?.ToString() );
            }
            return reValue;
        }
        /// <summary>
        /// 出库确认调用存储过程
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <param name="inOrOut"></param>
        /// <param name="erpOrderType"></param>
        /// <param name="dataTable"></param>
        /// <returns></returns>
        protected virtual bool BillShipped(IDataBase db, int shopId, RaldalinConfig cfg, BillStatusParam param, int inOrOut, string erpOrderType, DataTable dataTable)
        {
            bool reValue = true;
            // The warehouse KtypeId and the bill XML are sent to the procedure, which returns one
            // row per detail line to be shipped.
            db.AddInParam("KTypeId", dataTable.Rows[0]["KtypeId"]);
            db.AddInParam("VchXml", string.Format("<Root><Record VchCode=\"{0}\" VchType=\"{1}\" /></Root>"
                            , dataTable.Rows[0]["Vchcode"]
                            , dataTable.Rows[0]["VchType"]
                            ));
            dataTable = db.GetDataTableByProc("P_Position_PickingComfirmOutStock");
            if (dataTable == null || dataTable.Rows.Count == 0)
            {
                // An empty result means the bill was deleted or its shipment was already
                // confirmed.
                throw new WMSException(StopCallBack, "单据编号为[" + param.BillNo + "]已删除或已确认出库，不能进行出库确认。");
            }
            //发货XML
            StringBuilder sbDlyXml = new StringBuilder();
            //货品XML
            StringBuilder sbPtypeXml = new StringBuilder();
            //批次XML
            StringBuilder sbBatchXml = new StringBuilder();
            sbDlyXml.Append("<Root>");
            sbPtypeXml.Append("<Root>");
            sbBatchXml.Append("<Root>");
            // Numbers the records from 1 in row order. For example, three returned rows get RowNo
            // 1, 2 and 3.
            int RowNo = 1;
            foreach (DataRow dr in dataTable.Rows)
            {
                // Date, VchCode and VchType are taken from the first returned row for every
                // record, while the line fields come from the current row. Qty is made positive
                // with null read as 0, so -5 becomes 5, and InOut is fixed at -1 for an outbound
                // movement.
                sbDlyXml.Append(string.Format("<Record Date=\"{0}\" VchCode=\"{1}\" Vchtype=\"{2}\" DlyOrder=\"{3}\" PtypeId=\"{4}\" KtypeId=\"{5}\" Custom1=\"\" Custom2=\"\" Custom3=\"\" Custom4=\"{6}\" BlockNo=\"{7}\" ProDate=\"{8}\"  Position=\"\"  Qty=\"{9}\" InOut=\"-1\" RowNo=\"{10}\" SerialGuid=\"\" />"
                    , dataTable.Rows[0]["DATE"]
                    , dataTable.Rows[0]["Vchcode"]
                    , dataTable.Rows[0]["VchType"]
                    , dr["DlyOrder"]
                    , dr["PtypeId"]
                    , dr["KtypeId"]
                    , dr["c4typeid"]
                    , dr["Blockno"]
                    , dr["Prodate"]
                    , Math.Abs(dr["Qty"].ToDecimalIfNull(0))
                    , RowNo
                    ));
                RowNo = RowNo + 1;
                // One PTypeId record per row. A product that appears on two lines is listed twice.
                sbPtypeXml.Append(string.Format("<Record  PTypeId=\"{0}\"  />", dr["PtypeId"]));
                //XML批次
                sbBatchXml.Append(string.Format("<Record VchCode=\"{0}\" Vchtype=\"{1}\" DlyOrder=\"{2}\" RowNo=\"0\" Position=\"\" SouerceVchtype=\"{3}\" SourceVchCode=\"{4}\" SourceDlyorder=\"{5}\" />"
                   , dataTable.Rows[0]["Vchcode"]
                   , dataTable.Rows[0]["VchType"]
                   , dr["DlyOrder"]
                   , dr["SourceVchtype"].ToInt32IfNull(0)
                   , dr["SourceVchCode"].ToInt32IfNull(0)
                   , dr["SourceDlyorder"].ToInt32IfNull(0)
                   ));
            }

            sbDlyXml.Append("</Root>");
            sbPtypeXml.Append("</Root>");
            sbBatchXml.Append("</Root>");
            RaldalinConfigErp erpEmpInfo = new RaldalinConfigErp();
            string billMaker = "";
            // The shipping operator comes from the Consignor entry, with the configured default as
            // fallback.
            BillStatus statusinfo = param.Status.Where(p => p.KeyWord == "Consignor")?.FirstOrDefault();//发货人
            if (statusinfo != null && !statusinfo.KeyValue.IsNullOrEmpty())
            {
                billMaker = statusinfo.KeyValue;
            }
            erpEmpInfo = GetErpEtypeInfo(db, billMaker, cfg);
            // The confirm procedure receives today's date, the line XML, the operator id and an
            // empty serial-number XML.
            db.AddInParam("Date", DateTime.Now.ToDateStr());
            db.AddInParam("DlyXml", sbDlyXml.ToString());
            db.AddOutParam("MsgType", DbType.Int32, 1000, 2);
            db.AddInParam("OperatorId", erpEmpInfo.ETypeId);
            db.AddInParam("SNXml", "<Root></Root>");
            db.AddReturnParam();
            DataTable returnDt = db.GetDataTableByProc("P_Position_CheckComfirmOutStock");
            db.GetOutParamValue<string>("MsgType");
            // Any returned row carries an ErrMsg and stops the method before the position check
            // and the save.
            if (returnDt != null && returnDt.Rows.Count > 0)
            {
                throw new WMSException(-2,"出库确认错误:"+ returnDt.Rows[0]["ErrMsg"]?.ToString() );
            }
            //更新批次
            db.ClearParam();
            db.AddInParam("PTypeXml", sbPtypeXml.ToString());
            returnDt = db.GetDataTableByProc("P_Position_CheckPositionGoodsHasError");
            if (returnDt != null && returnDt.Rows.Count > 0)
            {
                throw new WMSException(-2,"出库确认错误:"+ returnDt.Rows[0]["ErrMsg"]?.ToString() );
            }
            db.ClearParam();
            db.AddInParam("EtypeId", erpEmpInfo.ETypeId);
            db.AddInParam("Date", DateTime.Now.ToDateStr());
            db.AddInParam("VchXML", sbBatchXml.ToString());
            // InputNo gets the operator's full name. GetErpEtypeInfo always sets EtypeInfo, so the
            // property access has an object to read from.
            db.AddInParam("InputNo", erpEmpInfo.EtypeInfo.EFullName);
            db.AddInParam("RowIndex", 0);
            db.AddInParam("OperatorId", erpEmpInfo.ETypeId);
            db.AddOutParam("Receiver", DbType.String, 4000, "");
            db.AddReturnParam();
            returnDt = db.GetDataTableByProc("P_Position_SaveComfirmOutStock");
            string msgType = db.GetOutParamValue<string>("Receiver");
            // Success is judged only by whether the save procedure returns rows.
            if (returnDt != null && returnDt.Rows.Count > 0)
            {
                throw new WMSException(-2, "出库确认错误:" + returnDt.Rows[0]["ErrMsg"]?.ToString());
            }
            return reValue;
        }

        /// <summary>
        /// CM-C8245配送中调用存储过程
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <param name="inOrOut"></param>
        /// <param name="erpOrderType"></param>
        /// <param name="dataTable"></param>
        /// <returns></returns>
        protected virtual bool BillDelivery(IDataBase db, int shopId, RaldalinConfig cfg, BillStatusParam param, int inOrOut, string erpOrderType, DataTable dataTable)
        {
            // Delivery first asks a listing procedure whether the bill is waiting for
            // distribution, then saves a scheduling record for it.
            bool reValue = true;
            // ParVchType is filled with the same VchType value as VchType.
            db.AddInParam("Xml", string.Format("<Root><Record VchCode=\"{0}\" VchType=\"{1}\" ParVchType=\"{2}\" /></Root>"
              , dataTable.Rows[0]["Vchcode"]
              , dataTable.Rows[0]["VchType"]
              , dataTable.Rows[0]["VchType"]
              ));
            db.AddOutParam("BtypeCount", DbType.Int32, 1000, 1);
            dataTable = db.GetDataTableByProc("P_Jxc_WaitDistributionOrSignList");
            if (dataTable == null || dataTable.Rows.Count == 0)
            {
                // No rows back means the bill is not eligible for delivery confirmation.
                throw new WMSException(StopCallBack, "单据编号为[" + param.BillNo + "]的单据，不能进行配送确认。");
            }
            //获取车辆
            string carNo = "";
            BillStatus statusinfo = param.Status.Where(p => p.KeyWord == "CarNo")?.FirstOrDefault();//车辆编号
            if (statusinfo != null && !statusinfo.KeyValue.IsNullOrEmpty())
            {
                carNo = statusinfo.KeyValue;
            }
            // A car number is required for delivery. Without one the method stops before any ERP
            // lookup of the car.
            if (carNo.IsNullOrEmpty())
            {
                throw new WMSException(StopCallBack, "请传入车辆编号");
            }

            db.AddInParam("UserCode", carNo);
            // The car must be a leaf entry (Sonnum=0) that is not deleted. Its TypeId is sent as
            // LiPlate and its ETypeId is kept as the driver.
            DataRow carRow = db.GetDataRow("select top 1 * from Cars WITH(NOLOCK) where  UserCode=@UserCode and Sonnum=0 and Deleted=0");
            if (carRow == null || !carRow["TypeId"].IsNotNull())
            {
                throw new WMSException(StopCallBack, "ERP中未找到车辆编号:" + carNo);
            }
            string liPlate = carRow["TypeId"].ToString();//载/证编号
            string driverId = carRow["ETypeId"].ToString();//司机
            //获取制单人
            RaldalinConfigErp erpEmpInfo = new RaldalinConfigErp();
            string billMaker = "";
            statusinfo = param.Status.Where(p => p.KeyWord == "Driver")?.FirstOrDefault();//司机
            if (statusinfo != null && !statusinfo.KeyValue.IsNullOrEmpty())
            {
                billMaker = statusinfo.KeyValue;
            }
            // The operator comes from the Driver entry, with the configured default as fallback.
            erpEmpInfo = GetErpEtypeInfo(db, billMaker, cfg);
            // EtypeId2 is set only when the configured default employee was resolved, so equal ids
            // mean no driver was matched. In that case the car's own driver takes over. For
            // example, with an empty Driver entry, a default resolving to 0001 and a car ETypeId
            // of 0023, EtypeId4 becomes 0023.
            if (erpEmpInfo.ETypeId == erpEmpInfo.EtypeId2 && !driverId.IsNullOrEmpty())
            {
                erpEmpInfo.ETypeId = driverId;
            }

            db.ClearParam();
            // Only LiPlate, EtypeId4, the date and the bill XML carry values; the other logistics
            // fields are sent empty.
            db.AddInParam("LogisticsType", 0);
            db.AddInParam("LiPlate", liPlate);
            db.AddInParam("EtypeId4", erpEmpInfo.ETypeId);
            db.AddInParam("EtypeId3", "");
            db.AddInParam("DeliveryDate", DateTime.Now.ToDateStr());
            db.AddInParam("LogisticsCompany", "");
            db.AddInParam("WaybillNumber", "");
            db.AddInParam("Consignee", "");
            db.AddInParam("ContactPhone", "");
            db.AddInParam("Provinc", "");
            db.AddInParam("City", "");
            db.AddInParam("District", "");
            db.AddInParam("Address", "");
            db.AddInParam("CodeXml", string.Format("<Root><Record RowIndex=\"1\" VchCode=\"{0}\" VchType=\"{1}\" ParVchType=\"{2}\" /></Root>"
                          , dataTable.Rows[0]["Vchcode"]
                          , dataTable.Rows[0]["VchType"]
                          , dataTable.Rows[0]["VchType"]
                          ));
            dataTable = db.GetDataTableByProc("P_Jxc_SaveSchedulingDistribution");
            // Any row returned by the save procedure is an error, and its Msg column is reported.
            if (dataTable != null && dataTable.Rows.Count > 0)
            {
                throw new WMSException(-2, "物流配送错误:" + dataTable.Rows[0]["Msg"]?.ToString());
            }
            return reValue;
        }

        /// <summary>
        /// 获取ERP对应员工信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="empName"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public virtual RaldalinConfigErp GetErpEtypeInfo(IDataBase db, string empName, RaldalinConfig cfg)
        {
            // Looks up the employee in up to three steps. First it uses the shop's name mapping,
            // then an employee whose UserCode equals the name, and last the configured default. It
            // throws when none yields an EtypeID.
            EtypeInfo EtypeInfo = null;

            RaldalinConfigErp reValue = new RaldalinConfigErp();
            if (!empName.IsNullOrEmpty())
            {
                EtypeInfo = GetErpEtypeByEcShopEmployeeName(db, cfg.shopID, empName);
                if (EtypeInfo == null || EtypeInfo.EtypeID.IsNullOrEmpty())
                {
                    // The UserCode lookup runs only when the mapping lookup returned nothing. A
                    // mapped row with an empty EtypeID goes straight to the default.
                    if (EtypeInfo == null)
                    {
                        EtypeInfo = GetEmployeeInfoByEUserName(db, empName);
                    }
                }
            }
            if (EtypeInfo == null || EtypeInfo.EtypeID.IsNullOrEmpty())
            {
                //读取系统默认制单人
                RaldalinExtConfig extConfig = cfg.ExtInfo.FirstOrDefault(p => p.KeyWord == EnumIdentification.OutboundDefaultEtypeID.ToString());
                if (extConfig != null && !extConfig.KeyValue.IsNullOrEmpty())
                {
                    EtypeInfo = extConfig.KeyValue.ParseFormJson<EtypeInfo>();
                    if (!EtypeInfo.EUserCode.IsNullOrEmpty())
                    {
                        EtypeInfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetEmployeeInfoByEUserCode(db, EtypeInfo.EUserCode);//转换成erp中的员工ETypeId
                        reValue.EtypeId2 = EtypeInfo.EtypeID;
                    }
                }
                if (EtypeInfo == null || EtypeInfo.EtypeID.IsNullOrEmpty())
                {
                    // With an empty name, as in the inbound path, this message shows empty
                    // brackets and means no default is configured.
                    throw new WMSException(-2, "在ERP中未获取到操作人员为[" + empName + "]的信息或者没有设置默认制单人。");
                }
            }
            // From here EtypeInfo and DTypeId are never null, which callers rely on when reading
            // EFullName.
            EtypeInfo = EtypeInfo == null ? new EtypeInfo() : EtypeInfo;
            EtypeInfo.DtypeID = EtypeInfo.DtypeID.IsNullOrEmpty() ? "" : EtypeInfo.DtypeID;
            reValue.ETypeId = EtypeInfo.EtypeID;
            reValue.DTypeId = EtypeInfo.DtypeID;
            reValue.EtypeInfo = EtypeInfo;
            return reValue;
        }

        /// <summary>
        /// 根据电商店铺中的员工姓名获取对应的EtypeID
        /// </summary>
        /// <param name="shopID"></param>
        /// <param name="ecEmpName"></param>
        /// <returns></returns>
        public virtual EtypeInfo GetErpEtypeByEcShopEmployeeName(IDataBase db, int shopID, string ecEmpName)
        {
            // The mapping table links a shop employee name and shopID to an ERP id, which is
            // matched against employee.rec. Only non-deleted leaf employees qualify. The left join
            // leaves the department columns null when the employee has no department.
            string sqlGetModel = @"select 
                                e.typeid as etypeid,
                                e.usercode as eusercode,
                                e.fullname as efullname,
                                e.sonnum as soncount,
                                e.parid,
                                e.rec as erec,
                                d.typeid as DtypeId,
	                            d.usercode as DUserCode,
	                            d.FullName as DFullName
                            from employee e
                            left join Department d on e.Department=d.typeid
                            where e.sonnum=0 and e.deleted=0 and e.rec in (select top(1) ErpEtypeID from  RaldalinEmployeeRelations where EcShopEmployeeName=@EcShopEmployeeName and shopID=@shopID )";
            //根据@EcShopName, @EmpName找出对应的ErpEmpCode,再去当前ERP系统EMPLOYEE中获取有效的etypeid
            db.AddInParam("EcShopEmployeeName", ecEmpName);
            db.AddInParam("shopID", shopID);

            // GetErpEtypeInfo treats a null result here as no match and moves on to the next
            // lookup.
            return db.GetEntity<EtypeInfo>(sqlGetModel);
        }
        /// <summary>
        /// 读取ERP中CM-C8245对应员工的信息
        /// </summary>
        /// <param name="eusercode"></param>
        /// <returns></returns>
        public virtual EtypeInfo GetEmployeeInfoByEUserName(IDataBase db, string eusercode)
        {
            // The value is matched against the UserCode column; GetErpEtypeInfo passes the
            // employee name from the callback.
            db.AddInParam("usercode", eusercode);
            string getEtypeidByUserNameSql = @"select 
                                e.typeid as etypeid,
                                e.usercode as eusercode,
                                e.fullname as efullname,
                                e.sonnum as soncount,
                                e.parid,
                                e.rec as erec,
                                d.typeid as DtypeId,
	                            d.usercode as DUserCode,
	                            d.FullName as DFullName
                            from employee e
                            left join Department d on e.Department=d.typeid
                            where e.sonnum=0 and e.deleted=0 and e.UserCode=@usercode";
            return db.GetEntity<EtypeInfo>(getEtypeidByUserNameSql);
        }
        #endregion

        #region 入库回传确认
        public override string InSetErpWarehouseManagementStatus(IDataBase db, int shopID, ParamCallBack param)
        {
            // Uses the same header lookup and the same StopCallBack failure as the outbound path.
            db.AddInParam("ERPBillNo", param.ERPBillNo);
            DataTable dt = db.GetDataTable("select top 1 * from Dlyndx where Number=@ERPBillNo and draft=2 and RedWord='F'");
            if (dt == null || dt.Rows.Count == 0)
            {
                throw new WMSException(StopCallBack, "未找到对应的单据:" + param.ERPBillNo);
            }
            // A single record with DlyOrder 0 and RowNo 1 identifies the whole bill to the
            // receiving procedure.
            db.AddInParam("BillDetailXML", string.Format("<Root><Record VchCode=\"{0}\" VchType=\"{1}\" DlyOrder=\"0\" RowNo=\"1\" /></Root>", dt.Rows[0]["Vchcode"], dt.Rows[0]["VchType"]));
            db.AddInParam("BillDate", param.billDate.ToDateStr());//格式：yyyy-MM-dd
            db.AddInParam("OperatorID", "00001");//定义变量操做员，在存储过程内，设置OperatorID=OperatorID
            db.AddInParam("KtypeId", dt.Rows[0]["KtypeId"]);
            // Returns the lines still to be received. An empty result means the bill cannot be
            // confirmed.
            dt = db.GetDataTableByProc("P_JXC_StockInStorageWorkbench_InStorageComfirmData");
            if (dt == null || dt.Rows.Count == 0)
            {
                throw new WMSException(StopCallBack, "单据编号为[" + param.ERPBillNo + "]的单据，不能进行入库确认。");
            }
            StringBuilder xmlQuantity = new StringBuilder();
            xmlQuantity.Append("<Root>");
            int RowNo = 1;
            foreach (DataRow dr in dt.Rows)
            {
                #region 表身
                // WaitQty and Qty both get the absolute line quantity, so every line is confirmed
                // in full. For example, a Qty of -12 becomes 12 in both. Number echoes the
                // incoming bill number, and RowNo counts from 1.
                xmlQuantity.Append(String.Format("<Record Number=\"{0}\" VchCode=\"{1}\" Vchtype=\"{2}\" DlyOrder=\"{3}\" PtypeId=\"{4}\" KtypeId=\"{5}\" Custom1=\"\" Custom2=\"\" Custom3=\"\" Custom4=\"{6}\" BlockNo=\"{7}\" ProDate=\"{8}\"  Position=\"\" InOut=\"1\" WaitQty=\"{9}\" Qty=\"{10}\" Pubufts=\"156723\" RowNo=\"{11}\" />"
                     , param.ERPBillNo//需要返回传进来的参数
                     , dt.Rows[0]["Vchcode"]
                     , dt.Rows[0]["VchType"]
                     , dr["DlyOrder"]
                     , dr["PtypeId"]
                     , dr["KtypeId"]
                     , dr["c4typeid"]
                     , dr["Blockno"]
                     , dr["Prodate"]
                     , Math.Abs(dr["Qty"].ToDecimalIfNull(0))//待到货量
                     , Math.Abs(dr["Qty"].ToDecimalIfNull(0))//配货量
                     , RowNo//行索引 新插入行为-1, 
                     ));
                #endregion
                RowNo = RowNo + 1;
            }
            xmlQuantity.Append("</Root>");
            #region 获取出库制单人
            RaldalinConfigErp computeId = new RaldalinConfigErp();
            // An empty name skips both employee lookups, so the inbound save always runs under the
            // configured default operator and throws if none is set.
            computeId = GetErpEtypeInfo(db, "", param.RaldalinConfig);
            #endregion
            db.AddOutParam("Recivers", DbType.String, 4000);
            db.AddInParam("EtypeId", computeId.ETypeId);
            db.AddInParam("Date", param.billDate.ToDateStr());
            db.AddInParam("DlyXml", xmlQuantity.ToString());
            db.AddInParam("SNXml", "");
            db.AddInParam("InputNo", computeId.EtypeInfo.EFullName);

            db.AddReturnParam();
            #region 执行存储过程
            // The procedure is executed without reading a result set. The outcome is judged only
            // by the Recivers output parameter.
            db.ExecProc("P_JXC_StockInStorageWorkbench_SaveData");
            string Recivers = db.GetOutParamValue<string>("Recivers");
            // Non-empty Recivers text is treated as an error message.
            if (!Recivers.IsNullOrEmpty())
            {
                throw new WMSException(-2, "入库确认错误:" + Recivers);
            }




            #endregion


            // On success the ERP bill number is returned to the caller.
            return param.ERPBillNo;

        }

        #endregion


    }
}
