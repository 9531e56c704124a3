/*
 * Writes warehouse (WMS) callbacks back into ERP bills through the shared IDataBase connection.
 * The four Add methods for existing bills follow one path. They load the bill as a DataSet, with
 * the head in table 0 and the detail lines in table 1. They reject a bill that is missing or
 * already posted, and store the raw DataSet as JSON on raldalinUpOrder. They then pass the lines
 * to an update helper that returns an error text, and finally rewrite the summary or comment using
 * strBackRemark and the callback remark. AddReportInfo instead creates a new bill header through
 * the Z_Insertdlyndx stored procedure and returns the procedure's integer result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Business.Sync.CustomEx;
using System.Data;
using System.Collections.Immutable;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.SDK.HH;
using RALDALIN.Client.Business.Sync.ERP.Interface;
namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V130
{
    public partial class WMS : IWMS
    {
        /// <summary>
        /// Applies a callback to an existing other-outbound bill, looked up by param.ERPBillNo with
        /// the fixed OtherOutOrderVchtype. It returns true only on success; every failure is raised
        /// as a WMSException.
        /// </summary>
        public virtual bool AddErpOtherOutOrder(IDataBase db, ParamCallBack param, RaldalinUpOrderBase raldalinUpOrder, int shopId)
        {
            DataSet ds = GetOrderInfo(db, param.ERPBillNo, OtherOutOrderVchtype);

            // Both the head table and the detail table must be present, so a result with fewer
            // than two tables is treated as a bill not found.
            if (ds == null || ds.Tables == null || ds.Tables.Count < 2)
            {
                throw new WMSException(-2, "未找到其他出库单相关信息！");
            }

            DataTable head = ds.Tables[0];
            if (head== null || head.Rows.Count <= 0)
            {
                throw new WMSException(-2, "未找到其他出库单明细相关信息！");
            }
            // A draft value of "2" is the posted state. It raises StopCallBack together with the
            // bill number, not the generic -2, so the caller can tell a posted bill apart from a
            // lookup failure.
            if (head.Rows[0]["draft"].ToString() == "2")
            {//已过账
                throw new WMSException(StopCallBack, "该单据已过账！", param.ERPBillNo);
            }
            DataTable body = ds.Tables[1];

            // This is set before updateOrder runs, so it holds the bill as loaded. It is already
            // stored on the caller's object even if the update then throws.
            raldalinUpOrder.ErpBillOriginalInfo = ds.GetJsonByObj();

            // updateOrder returns an empty or null string on success; any other text is an error
            // message, which is rethrown with code -2.
            var upStr = updateOrder(db, head, body, param, head.Rows[0]["Vchcode"].ToInt32IfNull(), OtherOutOrderVchtype, shopId);

            if (!string.IsNullOrEmpty(upStr))
            {
                throw new WMSException(-2, upStr);
            }

            // The summary or comment is rewritten only after the lines were updated. The bill's
            // current summary and Comment are passed in alongside the new text.
            UpdateBillSummaryOrComment(db, head.Rows[0]["Vchcode"].ToInt32IfNull(), param.RaldalinConfig.SummaryOrComment, strBackRemark + param.remark, head.Rows[0]["summary"].ToString(), head.Rows[0]["Comment"].ToString());

            return true;
        }

        /// <summary>
        /// Passes type 0 to GetOrderInfo and takes the real voucher type from the head row, which
        /// is used for both updateOrder and the out parameter.
        /// </summary>
        public virtual bool AddTransferOrder(IDataBase db, ParamCallBack param, RaldalinUpOrderBase raldalinUpOrder, int shopId,int orderType,out int vchType)
        {
            DataSet ds = GetOrderInfo(db, param.ERPBillNo, 0);

            if (ds == null || ds.Tables == null || ds.Tables.Count < 2)
            {
                throw new WMSException(-2, "未找到调拨单相关信息！");
            }

            DataTable head = ds.Tables[0];
            if (head == null || head.Rows.Count <= 0)
            {
                throw new WMSException(-2, "未找到调拨单明细相关信息！");
            }
            if (head.Rows[0]["draft"].ToString() == "2")
            {//已过账
                throw new WMSException(StopCallBack, "该单据已过账！", param.ERPBillNo);
            }
            DataTable body = ds.Tables[1];

            raldalinUpOrder.ErpBillOriginalInfo = ds.GetJsonByObj();

            var upStr = updateOrder(db, head, body, param, head.Rows[0]["Vchcode"].ToInt32IfNull(), head.Rows[0]["VchType"].ToInt32IfNull(), shopId);

            if (!string.IsNullOrEmpty(upStr))
            {
                throw new WMSException(-2, upStr);
            }

            // Assigned only after the update succeeded; if any earlier step throws, the caller
            // receives no vchType.
            vchType = head.Rows[0]["VchType"].ToInt32IfNull();

            if (orderType == 1)
            {
                // When the summary already contains strBackRemark, a single space is used in its
                // place so the marker is not added twice.
                var sumStr = head.Rows[0]["summary"].ToString().Contains(strBackRemark) || head.Rows[0]["summary"].ToString().Contains(strBackRemark) ? " " : strBackRemark;
                // Mutates param.remark, which the caller sees. For summary "A" and remark "B", it
                // becomes "A B". If the summary already contains the remark, or the remark is null
                // (Contains("") is true), it becomes just "A".
                param.remark = head.Rows[0]["summary"].ToString().Contains(param.remark ?? "") ? head.Rows[0]["summary"].ToString() : head.Rows[0]["summary"].ToString() + " " + param.remark;
                UpdateBillSummaryOrComment(db, head.Rows[0]["Vchcode"].ToInt32IfNull(), param.RaldalinConfig.SummaryOrComment, sumStr + param.remark, head.Rows[0]["summary"].ToString(), head.Rows[0]["Comment"].ToString());
            }else
                UpdateBillSummaryOrComment(db, head.Rows[0]["Vchcode"].ToInt32IfNull(), param.RaldalinConfig.SummaryOrComment, strBackRemark + param.remark, head.Rows[0]["summary"].ToString(), head.Rows[0]["Comment"].ToString());

            return true;
        }

        /// <summary>
        /// Applies a callback to one side of a disassembly/assembly bill; orderType picks which
        /// group of detail lines is updated.
        /// </summary>
        public virtual bool AddDisAndAssOrder(IDataBase db, ParamCallBack param, RaldalinUpOrderBase raldalinUpOrder, int shopId, int orderType)
        {
            DataSet ds = GetOrderInfo(db, param.ERPBillNo, 0);

            if (ds == null || ds.Tables == null || ds.Tables.Count < 2)
            {
                throw new WMSException(-2, "未找到拆装单相关信息！");
            }

            DataTable head = ds.Tables[0];
            if (head == null || head.Rows.Count <= 0)
            {
                throw new WMSException(-2, "未找到拆装单明细相关信息！");
            }
            if (head.Rows[0]["draft"].ToString() == "2")
            {//已过账
                throw new WMSException(StopCallBack, "该单据已过账！", param.ERPBillNo);
            }
            // orderType 1 maps to usedtype 2; any other orderType maps to usedtype 1.
            int usedtype = orderType == 1 ? 2 : 1;

            // If no detail row has this usedtype, CopyToDataTable throws InvalidOperationException
            // instead of returning an empty table.
            DataTable body = ds.Tables[1].Select("usedtype=" + usedtype).CopyToDataTable();

            // The JSON covers the whole DataSet, including the detail rows that were filtered out
            // above.
            raldalinUpOrder.ErpBillOriginalInfo = ds.GetJsonByObj();

            var upStr = updateDisAndAssOrder(db, head, body, param, head.Rows[0]["Vchcode"].ToInt32IfNull(), shopId, usedtype);

            if (!string.IsNullOrEmpty(upStr))
            {
                throw new WMSException(-2, upStr);
            }

            if (orderType == 1)
            {
                var sumStr = head.Rows[0]["summary"].ToString().Contains(strBackRemark) || head.Rows[0]["summary"].ToString().Contains(strBackRemark) ? " " : strBackRemark;
                param.remark = head.Rows[0]["summary"].ToString().Contains(param.remark ?? "") ? head.Rows[0]["summary"].ToString() : head.Rows[0]["summary"].ToString() + " " + param.remark;
                UpdateBillSummaryOrComment(db, head.Rows[0]["Vchcode"].ToInt32IfNull(), param.RaldalinConfig.SummaryOrComment, sumStr + param.remark, head.Rows[0]["summary"].ToString(), head.Rows[0]["Comment"].ToString());
            }
            else
                UpdateBillSummaryOrComment(db, head.Rows[0]["Vchcode"].ToInt32IfNull(), param.RaldalinConfig.SummaryOrComment, strBackRemark + param.remark, head.Rows[0]["summary"].ToString(), head.Rows[0]["Comment"].ToString());

            return true;
        }

        public virtual bool AddSaleGoodsExchangeOrder(IDataBase db, ParamCallBack param, RaldalinUpOrderBase raldalinUpOrder, int shopId, int orderType)
        {
            DataSet ds = GetOrderInfo(db, param.ERPBillNo, 0);

            if (ds == null || ds.Tables == null || ds.Tables.Count < 2)
            {
                throw new WMSException(-2, "未找到销售换货单相关信息！");
            }

            DataTable head = ds.Tables[0];
            if (head == null || head.Rows.Count <= 0)
            {
                throw new WMSException(-2, "未找到销售换货单明细相关信息！");
            }
            if (head.Rows[0]["draft"].ToString() == "2")
            {//已过账
                throw new WMSException(StopCallBack, "该单据已过账！", param.ERPBillNo);
            }
            // Unlike the disassembly mapping, orderType is used directly as usedtype here, so it
            // must match the usedtype values stored on the detail rows.
            int usedtype = orderType;

            DataTable body = ds.Tables[1].Select("usedtype=" + usedtype).CopyToDataTable();

            raldalinUpOrder.ErpBillOriginalInfo = ds.GetJsonByObj();

            var upStr = updateSaleGoodsExchangeOrder(db, head, body, param, head.Rows[0]["Vchcode"].ToInt32IfNull(), shopId, usedtype);

            if (!string.IsNullOrEmpty(upStr))
            {
                throw new WMSException(-2, upStr);
            }

            if (orderType == 1)
            {
                var sumStr = head.Rows[0]["summary"].ToString().Contains(strBackRemark) || head.Rows[0]["summary"].ToString().Contains(strBackRemark) ? " " : strBackRemark;
                param.remark = head.Rows[0]["summary"].ToString().Contains(param.remark ?? "") ? head.Rows[0]["summary"].ToString() : head.Rows[0]["summary"].ToString() + " " + param.remark;
                UpdateBillSummaryOrComment(db, head.Rows[0]["Vchcode"].ToInt32IfNull(), param.RaldalinConfig.SummaryOrComment, sumStr + param.remark, head.Rows[0]["summary"].ToString(), head.Rows[0]["Comment"].ToString());
            }
            else
                UpdateBillSummaryOrComment(db, head.Rows[0]["Vchcode"].ToInt32IfNull(), param.RaldalinConfig.SummaryOrComment, strBackRemark + param.remark, head.Rows[0]["summary"].ToString(), head.Rows[0]["Comment"].ToString());

            return true;
        }

        /// <summary>
        /// Inserts a new bill header through the Z_Insertdlyndx stored procedure and returns the
        /// procedure's return value converted to int. Parameters are added to db in sequence before
        /// the procedure runs.
        /// </summary>
        public virtual int AddReportInfo(IDataBase db, ParamAddCallBack param, string erpNumber, int vchType)
        {
            db.AddInParam("Date", param.billDate.ToDateTimeStr(DateTime.Now).ToString("yyyy-MM-dd"));
            db.AddInParam("Number", erpNumber);
            db.AddInParam("VchType", vchType);
            // Fixed prefix followed by the WMS bill number; the callback remark is appended after
            // it before the text is split into summary or comment.
            string orderNo = "第三方添加 单号:" + param.WMSBillNo + " ";
            // The returned dictionary is indexed by "Summary" and "Comment" below, so both keys
            // must be present or the lookup throws KeyNotFoundException.
            Dictionary<string, string> data = GetSummaryOrComment(param.RaldalinConfig.SummaryOrComment, orderNo + param.remark, "", "");
            db.AddInParam("summary", data["Summary"]);
            db.AddInParam("Comment", data["Comment"]);
            db.AddInParam("btypeid", "");
            db.AddInParam("gatherbtypeid", "");
            db.AddInParam("zctypeid", "");
            db.AddInParam("etypeid", param.raldalinConfigErp.ETypeId.IsNullOrEmpty() ? "" : param.raldalinConfigErp.ETypeId);
            db.AddInParam("ktypeid", param.raldalinConfigErp.KTypeId);
            db.AddInParam("ktypeid2", "");

            // Voucher type 9 gets one fixed account id and every other type gets the other.
            string atypeid2 = vchType == 9 ? "000040000200001" : "000030000200001";
            db.AddInParam("Atypeid", atypeid2);
            db.AddInParam("ifcheck", "");
            db.AddInParam("checke", "");
            db.AddInParam("Period", 0);
            string accept = "";
            db.AddInParam("accounte", accept);
            db.AddInParam("inputno", param.raldalinConfigErp.ETypeId.IsNullOrEmpty() ? "" : param.raldalinConfigErp.ETypeId);
            db.AddInParam("inputno1", "");
            db.AddInParam("szPostNo", "00000");
            // A draft value of 1 differs from the posted value 2 checked by the Add methods, so
            // this new bill can later pass that check.
            db.AddInParam("draft", 1);
            db.AddInParam("redword", "F");
            db.AddInParam("nAttach", 0);
            db.AddInParam("nBillType", 0);
            db.AddInParam("szGatheringDate", DateTime.Now.ToString("yyyy-MM-dd"));
            db.AddInParam("szProjectid", param.raldalinConfigErp.DTypeId);
            db.AddInParam("PRTypeid", "");
            db.AddInParam("VchtypeState", 2);
            db.AddInParam("VIPCardID", "0");
            db.AddInParam("VIPDisCount", 0);
            db.AddInParam("DefDiscount", 0);
            db.AddInParam("nTotal", 0);
            db.AddInParam("nInvoceTag", 0);
            db.AddInParam("nlsRetail", 0);
            db.AddInParam("nlsfull", 0);
            db.AddInParam("nFromOrderCode", 0);
            db.AddInParam("FeeType", -1);
            db.AddInParam("nFeeTotal", 0);
            db.AddInParam("FeeBtypeid", "");
            db.AddInParam("SaveCardID", 0);
            // A fresh GUID is generated on every call, so repeated calls never send the same guid
            // value.
            db.AddInParam("guid", Guid.NewGuid().ToString());
            db.AddInParam("IsPOS", 0);
            db.AddInParam("savemenid", 0);
            db.AddInParam("mdtypeid", 0);
            db.AddInParam("isAccept", 0);
            db.AddInParam("DataSource", "");
            db.AddInParam("MenID", "0");
            db.AddInParam("noinvoice", 0);
            db.AddInParam("fctypeid", "00001");
            db.AddInParam("fcrate", 1);
            db.AddInParam("isFcAuto", 0);
            db.AddInParam("wtypeid", "");
            db.AddInParam("wgtypeid", "");
            db.AddInParam("chkPBomItem", 1);
            db.AddInParam("bomptypeid", "");
            // The return parameter must be registered before ExecProc so GetReturnValue can read
            // the procedure's result afterwards.
            db.AddReturnParam();
            db.ExecProc("Z_Insertdlyndx");
            return db.GetReturnValue<string>().ToInt32IfNull();

        }
    }
}
