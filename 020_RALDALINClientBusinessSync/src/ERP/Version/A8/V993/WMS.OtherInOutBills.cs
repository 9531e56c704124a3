/*
 * Writes "other in" and "other out" stock bills from a WMS callback into the ERP database, for the
 * A8 V993 layer that extends V992.WMS. AddOtherInBill and AddOtherOutBill work out the ERP bill
 * number and reject numbers already in BillIndex. They then load the ERP config and look up the
 * in/out type, and in one transaction insert the header through AddBillIndex and the lines through
 * AddBillDetail. Posting through BackToPass runs only after commit. AddBillDetail picks a table
 * type and stored procedure by bill type, fills a DataTable through per-type helpers, sends it as
 * a structured parameter and writes the totals back. Every call shares the parameter list on db,
 * so the order of ClearParam, AddInParam and Exec calls matters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using System.Transactions;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.Enum;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    public partial class WMS:V992.WMS
    {
        /// <summary>
        /// Calls Web_BalanceQuery for one bill, filtered by the config's BTypeId and sTypeId and
        /// the bill type list "11,45,93,160". It returns the first result row, or null when the
        /// procedure returns no table or no rows.
        /// </summary>
        public virtual DataRow GetBalanceQurey(IDataBase db, DataRow row, RaldalinConfigErp configErp)
        {
            // Parameters accumulate on db, so leftovers from earlier calls are removed before this
            // call's list is built.
            db.ClearParam();
            db.AddInParam("OperatorId", "00001");
            db.AddInParam("BillNumberId",-1);
            db.AddInParam("Rebalance","0");
            // StartDate and EndDate both take the row's BillDate, so the query covers that single
            // day.
            db.AddInParam("StartDate",row["BillDate"].ToDateStr());
            db.AddInParam("EndDate", row["BillDate"].ToDateStr());
            db.AddInParam("BTypeId",configErp.BTypeId);
            db.AddInParam("ETypeId","");
            db.AddInParam("KTypeId","");
            db.AddInParam("sTypeId",configErp.EtypeInfo.StypeId);
            db.AddInParam("BillTypeList","11,45,93,160");
            db.AddInParam("brandarList","");
            db.AddInParam("BillCode",row["BillCode"]);
            db.AddInParam("cid",1);
            db.AddInParam("flag",1);
            db.AddInParam("expensetoar",0);
            db.AddInParam("comment","");
            db.AddInParam("reconciliationbill",0);
            db.AddInParam("btypelist",configErp.BTypeId);
            db.AddInParam("isbrandarbalance",0);
            db.AddInParam("projectid", "");

            DataTable resultTable=db.GetDataTableByProc("Web_BalanceQuery");

            if (resultTable == null || resultTable.Rows.Count == 0)
            {
                return null;
            }

            db.ClearParam();

            // Only the first row is returned; any further rows are ignored.
            return resultTable.Rows[0];
        }

        //单据[收入]
        public override string AddOtherInBill(IDataBase db, int shopId, global::RALDALIN.Client.Model.APIParam.ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {
            // An ERP number supplied by the caller wins; otherwise GetBillNumber derives one from
            // the shop and the WMS bill number.
            string erpNumber = param.ERPBillNo;
            if (erpNumber.IsNullOrEmpty())
            {
                erpNumber = this.GetBillNumber(db, shopId, param.WMSBillNo);
            }
            // Duplicate guard for type 201: single quotes are doubled so the number can sit inside
            // the SQL literal, for example O'1 becomes 'O''1'. A hit throws with StopCallBack and
            // the existing number.
            DataTable dtOrder = db.GetDataTable("select * from BillIndex where BillCode = '" + (erpNumber ?? "").Replace("'", "''") + "' and BillType=201");
            if (dtOrder != null && dtOrder.Rows.Count > 0)
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + erpNumber, erpNumber);
            ParamConfig paramConfig = new ParamConfig();
            paramConfig.shopId = shopId;
            paramConfig.storageNo = param.storageNo;
            paramConfig.empNo = param.empNo;
            paramConfig.userNo = param.userNo;
            paramConfig.OwnerName = param.OwnerName;
            // The config is stored on param before the transaction because AddBillIndex and
            // AddBillDetail read it from there.
            param.raldalinConfigErp = GetErpConfig(db, paramConfig, param.RaldalinConfig);
            int indexId = 0;
            bool productIsUpdate=false;
            try
            {
                // Runs before BeginTransaction; 1 selects the INTYPE list, and 0 comes back when
                // no type is found.
                int otherInOutType = GetOtherInOuTtype(db, 1, param.raldalinConfigErp.KtypeInfo.StypeID,param.raldalinConfigErp.ETypeId);
                db.BeginTransaction();
                // AddBillIndex reports failure as -1, which is turned into an exception so the
                // transaction is rolled back.
                indexId = this.AddBillIndex(db, param, erpNumber, OtherInOrderVchtype.ToInt32IfNull(0), 9999, otherInOutType);
                if (indexId == -1)
                    throw new WMSException(-2, "添加其他入库单信息失败！");
                productIsUpdate = false;
                // AddBillDetail reports problems as a non-empty message rather than throwing, so
                // the message is converted into a WMSException here to reach the rollback.
                string resultMsg = this.AddBillDetail(db, indexId, shopId, param, OtherInOrderVchtype, out productIsUpdate);
                if (!String.IsNullOrEmpty(resultMsg))
                {
                    throw new WMSException(-2, resultMsg);
                }
                //草稿需特殊处理
                this.DraftQTY(db, indexId, OtherInOrderVchtype.ToInt32IfNull(0));

                // Commit happens only after the header, the details and the draft quantity
                // handling have all succeeded.
                db.CommitTransaction();
            }
            catch (WMSException wms)
            {
                // Either exception type rolls back the header and detail inserts and is then
                // rethrown to the caller.
                db.RollbackTransaction();
                throw wms;
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                throw ex;
            }
            try
            {
                // Posting runs only when isDraft is "2", outside the committed transaction. A
                // WMSException here leaves the saved bill in place and is reported with
                // StopCallBack and the ERP number; other exceptions pass through unchanged.
                if (param.isDraft == "2")
                {
                    this.BackToPass(db, indexId, OtherInOrderVchtype, shopId);
                }
            }
            catch (WMSException wcf)
            {
                throw new WMSException(StopCallBack, "单据保存成功，但过账失败。" + wcf.Message, erpNumber);
            }
            // The callback numbers are filled in only when saving, and posting if requested,
            // succeed.
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = erpNumber;
            return erpNumber;
        }

        /// <summary>
        /// Same flow as AddOtherInBill, but it checks BillType 202, uses OtherOutOrderVchtype and
        /// asks for the OUTTYPE list.
        /// </summary>
        public override string AddOtherOutBill(IDataBase db, int shopId, global::RALDALIN.Client.Model.APIParam.ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {
            string erpNumber = param.ERPBillNo;
            if (erpNumber.IsNullOrEmpty())
            {
                erpNumber = this.GetBillNumber(db, shopId, param.WMSBillNo);
            }
            // Duplicate guard for type 202, with the same quote doubling as the in-bill check.
            DataTable dtOrder = db.GetDataTable("select * from BillIndex where BillCode = '" + (erpNumber ?? "").Replace("'", "''") + "' and BillType=202");
            if (dtOrder != null && dtOrder.Rows.Count > 0)
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + erpNumber, erpNumber);
            ParamConfig paramConfig = new ParamConfig();
            paramConfig.shopId = shopId;
            paramConfig.storageNo = param.storageNo;
            paramConfig.empNo = param.empNo;
            paramConfig.userNo = param.userNo;
            paramConfig.OwnerName = param.OwnerName;
            param.raldalinConfigErp = GetErpConfig(db, paramConfig, param.RaldalinConfig);
            int indexId = 0;
            bool productIsUpdate = false;
            try
            {
                // 2 selects the OUTTYPE list; any value other than 1 would do the same inside
                // GetOtherInOuTtype.
                int otherInOutType = GetOtherInOuTtype(db, 2, param.raldalinConfigErp.KtypeInfo.StypeID, param.raldalinConfigErp.ETypeId);
                db.BeginTransaction();
                indexId = this.AddBillIndex(db, param, erpNumber, OtherOutOrderVchtype.ToInt32IfNull(0), 9999, otherInOutType);
                if (indexId == -1)
                    throw new WMSException(-2, "添加其他出库单信息失败！");

                productIsUpdate = false;
                string resultMsg = this.AddBillDetail(db, indexId, shopId, param, OtherOutOrderVchtype, out productIsUpdate);
                if (!String.IsNullOrEmpty(resultMsg))
                {
                    throw new WMSException(-2, resultMsg);
                }
                //草稿需特殊处理
                this.DraftQTY(db, indexId, OtherOutOrderVchtype.ToInt32IfNull(0));

                db.CommitTransaction();
            }
            catch (WMSException wms)
            {
                db.RollbackTransaction();
                throw wms;
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                throw ex;
            }
            try
            {
                if (param.isDraft == "2")
                {
                    this.BackToPass(db, indexId, OtherOutOrderVchtype, shopId);
                }
            }
            catch (WMSException wcf)
            {
                throw new WMSException(StopCallBack, "单据保存成功，但过账失败。" + wcf.Message, erpNumber);
            }
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = erpNumber;
            return erpNumber;
        }


        /// <summary>
        /// Asks Qp_Web_OtherBillOperation for the in or out operation types and returns the id of
        /// the first row, or 0 when none come back. It does not clear parameters first, so the
        /// shared list must be empty when it is called.
        /// </summary>
        public virtual int GetOtherInOuTtype(IDataBase db,int inOrOut,string stypeid,string operatorId)
        {
            db.AddInParam("Serch", "");
            db.AddInParam("BillType", inOrOut == 1 ? "INTYPE" : "OUTTYPE");
            db.AddInParam("stypeid", stypeid);
            db.AddInParam("OperatorId", operatorId);
            DataTable resultTable = db.GetDataTableByProc("Qp_Web_OtherBillOperation");
            if (resultTable == null || resultTable.Rows.Count == 0)
                return 0;

            return resultTable.Rows[0]["id"].ToInt32IfNull(0);
        }

        /// <summary>
        /// Inserts an order header through Gp_InsertOrderIndex with zero totals and returns the new
        /// id taken from the procedure's return value.
        /// </summary>
        public virtual int AddOrderIndex(IDataBase db, ParamAddCallBack param, string erpNumber, int vchType)
        {

            db.AddInParam("BtypeId", param.raldalinConfigErp.BTypeId);//单位
            db.AddInParam("ETypeID", param.raldalinConfigErp.ETypeId);//预导出列
            db.AddInParam("KTypeID", param.raldalinConfigErp.KTypeId);//仓库

            // An empty billDate falls back to the current time; ReachDate uses the same fallback,
            // so both carry the same day.
            db.AddInParam("BillDate", param.billDate.ToDateTimeIfNullOrEmpty(DateTime.Now).ToString("yyyy-MM-dd"));
            db.AddInParam("BillCode", erpNumber);
            db.AddInParam("BillType", vchType);
            db.AddInParam("TotalMoney", 0);
            db.AddInParam("TotalQty", 0);
            // GetPeriod runs on the same db while this procedure's parameters are being added.
            string period = GetPeriod(db);
            db.AddInParam("Period", period);
            db.AddInParam("Checked", 0);
            db.AddInParam("RedWord", 0);
            db.AddInParam("ReachDate", param.billDate.ToDateTimeIfNullOrEmpty(DateTime.Now).ToString("yyyy-MM-dd"));
            // The remark is prefixed with the WMS bill number, and GetSummaryOrComment splits it
            // into a Summary and a Comment entry according to the config. Both keys must be
            // present, or the dictionary indexer throws.
            string strEmark = "第三方添加 单号:" + param.WMSBillNo + " ";

            Dictionary<string, string> dicComment = GetSummaryOrComment(param.RaldalinConfig.SummaryOrComment, strEmark + param.remark, "", "");

            db.AddInParam("Comment", dicComment["Summary"]);
            db.AddInParam("Explain", dicComment[EnumComment.Comment.ToString()]);
            db.AddInParam("Checke", param.raldalinConfigErp.ETypeId);
            db.AddInParam("Tax", 0);
            db.AddInParam("BillStatus", 0);
            db.AddInParam("ETypeID2", "");
            db.AddInParam("WayMode", "");
            db.AddInParam("WayBillCode", "");
            db.AddInParam("Goodsnumber", "");
            db.AddInParam("PackWay", "");
            db.AddInParam("Tel", "");

            db.AddInParam("DtypeId", param.raldalinConfigErp.EtypeInfo.DtypeID);//仓管员对应的部门，预导出列1
            db.AddInParam("STypeID", param.raldalinConfigErp.KtypeInfo.StypeID);//仓库对应部门，经办人对应部门
            db.AddInParam("CustomerTotal", 0);
            db.AddInParam("ncustomertotal", 0);
            db.AddInParam("NTotalMoney", 0);
            db.AddInParam("CId", 1);
            db.AddInParam("Rate", 1);
            db.AddInParam("BillProperty", -1);
            db.AddInParam("DEALBTYPEID", param.raldalinConfigErp.BTypeId2);//供应商

            db.AddInParam("isyapi", 0);
            db.AddInParam("yapiorderid", "");
            db.AddInParam("Discount", 1);
            db.AddInParam("ATypeID", "0");
            db.AddInParam("TotalInMoney", 0);
            db.AddInParam("NTotalInMoney", 0);
            db.AddInParam("VipCardID", -1);
            db.AddInParam("projectid", "");
            // The return parameter must be registered before ExecProc so GetReturnValue can read
            // the id the procedure returns.
            db.AddReturnParam();
            db.ExecProc("Gp_InsertOrderIndex");
            int indexId = db.GetReturnValue<int>();
            // A negative id throws a plain Exception, not a WMSException.
            if (indexId < 0)
                throw new Exception("添加主表错误");

            return indexId;
        }


        /// <summary>
        /// 绑定订单详细信息
        /// </summary>
        /// <param name="db"></param>
        public virtual string AddBillDetail(IDataBase db, int indexId, int shopId, global::RALDALIN.Client.Model.APIParam.ParamAddCallBack param, string vchType, out bool productIsUpdate)
        {
            // Set first because an out parameter must be assigned on every path, including the
            // early return for missing details.
            productIsUpdate = false;
            List<global::RALDALIN.Client.Model.APIParam.ParamCallBackDetail> lstdetail = param.detail;
            // Missing details come back as a message, which callers turn into an exception.
            if (lstdetail == null || lstdetail.Count < 1)
            {
                return "单据无明细信息！";
            }
            ParamConfig paramConfig = new ParamConfig();
            paramConfig.shopId = shopId;
            var normList = SyncFactory.GetProduct(shopId.ToString());
            decimal decTotalQty = 0; decimal decTotalMoney = 0;

            string orderIndex = "BillIndex";
            String tableDetailTypeName = "";
            String procDetailName = "";
            string detailParamName = "";
            DataTable dtOrderDetail = null;
            string sql = "";

            // Each case sets the header table, table type, procedure and parameter name. Declaring
            // an empty table variable of that type and selecting from it gives a DataTable with
            // the right columns and no rows, which the helper then fills while computing the
            // totals.
            switch (vchType)
            {
                case SaleBilltype:
                    tableDetailTypeName = "TBType_Sale";
                    procDetailName = "Gp_InsertSaleBillDT";
                    detailParamName = "details";
                    sql = "declare @p1 dbo.TBType_Sale; select * from @p1";
                    dtOrderDetail = db.GetDataTable(sql);

                    this.AddInsertSaleBill(db, indexId,shopId,  param, vchType, dtOrderDetail, out decTotalQty, out decTotalMoney,out productIsUpdate);
                    break;
                case SaleOrderReturnBilltype:
                    orderIndex = "BillIndex";
                    tableDetailTypeName = "TBType_SaleBack";
                    detailParamName = "details";
                    procDetailName = "Gp_InsertSaleBackBillDT";
                    sql = "declare @p1 dbo.TBType_SaleBack; select * from @p1";
                    dtOrderDetail = db.GetDataTable(sql);

                    this.AddInsertSaleReturnBill(db, indexId, shopId, param, vchType, dtOrderDetail, out decTotalQty, out decTotalMoney,out productIsUpdate);
                    break;
                case BuyBilltype:
                    orderIndex = "BillIndex";
                    tableDetailTypeName = "TbType_Buy";
                    detailParamName = "tb";
                    procDetailName = "GP_InsertBuyBillDT";
                    sql = "declare @p1 dbo.TbType_Buy; select * from @p1";
                    dtOrderDetail = db.GetDataTable(sql);
                    this.AddInsertBuyBill(db, indexId, shopId, param, vchType, dtOrderDetail, out decTotalQty, out decTotalMoney,out productIsUpdate);
                    break;
                // Bill type "6" reuses the buy helper but targets the TbType_BuyBack type and
                // GP_InsertBuyBackBillDT.
                case "6"://退货单
                    orderIndex = "BillIndex";
                    tableDetailTypeName = "TbType_BuyBack";
                    detailParamName = "tb";
                    procDetailName = "GP_InsertBuyBackBillDT";
                    sql = "declare @p1 dbo.TbType_BuyBack; select * from @p1";
                    dtOrderDetail = db.GetDataTable(sql);
                    this.AddInsertBuyBill(db, indexId, shopId, param, vchType, dtOrderDetail, out decTotalQty, out decTotalMoney,out productIsUpdate);
                    break;
                case SaleOrderBilltype://订单
                    // Sale orders keep their header in OrderIndex, so the totals update below
                    // targets that table instead of BillIndex.
                    orderIndex = "OrderIndex";
                    tableDetailTypeName = "TbType_Order";
                    detailParamName = "tb";
                    procDetailName = "Gp_UpdateOrderBillDT";
                    sql = "declare @p1 dbo.TbType_Order; select * from @p1";
                    dtOrderDetail = db.GetDataTable(sql);
                    this.AddInsertSaleOrderBill(db, indexId,shopId, param, vchType, dtOrderDetail, out decTotalQty, out decTotalMoney, out productIsUpdate);

                    // These parameters stay on the shared list and are sent together with the
                    // structured table to Gp_UpdateOrderBillDT.
                    db.AddInParam("intFlag", 0);
                    db.AddInParam("billNumberId", indexId);
                    db.AddInParam("billType", SaleOrderBilltype);
                    break;
                case OtherInOrderVchtype://其他入库单
                    orderIndex = "BillIndex";
                    tableDetailTypeName = "TBType_OtherInOutBill";
                    detailParamName = "details";
                    procDetailName = "Gp_InsertOtherInOutBillDT";
                    // Other-in and other-out share one table type and procedure; only the vchType
                    // passed to the helper tells them apart.
                    sql = "declare @p1 dbo."+tableDetailTypeName+"; select * from @p1";
                    dtOrderDetail = db.GetDataTable(sql);

                    this.AddOtherInOrOutBill(db, indexId, shopId, param, vchType, dtOrderDetail, out decTotalQty, out decTotalMoney, out productIsUpdate);

                    break;
                case OtherOutOrderVchtype://其他出库单
                    orderIndex = "BillIndex";
                    tableDetailTypeName = "TBType_OtherInOutBill";
                    detailParamName = "details";
                    procDetailName = "Gp_InsertOtherInOutBillDT";
                    sql = "declare @p1 dbo." + tableDetailTypeName + "; select * from @p1";
                    dtOrderDetail = db.GetDataTable(sql);
                    this.AddOtherInOrOutBill(db, indexId, shopId, param, vchType, dtOrderDetail, out decTotalQty, out decTotalMoney, out productIsUpdate);

                    break;
            }

            // A vchType that matches no case leaves dtOrderDetail null, so it ends here just like
            // a helper that added no rows.
            if (dtOrderDetail == null || dtOrderDetail.Rows.Count == 0)
            {
                throw new WMSException(-2, "组装明细错误");
            }
            // The filled DataTable is passed as a table-valued parameter whose type name matches
            // the declared type.
            db.AddInParam(detailParamName, SqlDbType.Structured, tableDetailTypeName, dtOrderDetail);
            db.ExecProc(procDetailName);

            // Writes the computed totals back into the header chosen above. Money is passed
            // through ToKeepDecimalPlaces(2, false) and stored in both totalmoney and NTotalMoney,
            // while quantity is written as computed.
            db.ExecSQL(string.Format("update {0} set totalqty = {1},totalmoney = {2},NTotalMoney= {3} where BillNumberId = {4};", orderIndex, decTotalQty, decTotalMoney.ToKeepDecimalPlaces(2, false), decTotalMoney.ToKeepDecimalPlaces(2, false), indexId));

            // An empty string tells callers the details were saved.
            return "";
        }
    }
}
