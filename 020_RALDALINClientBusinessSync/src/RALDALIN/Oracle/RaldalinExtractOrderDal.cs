/*
 * Writes one extracted ERP order into the Oracle RaldalinExtractOrder table. It updates the
 * matching row when one exists and inserts a new row otherwise. A match needs the same ErpOrderId,
 * OrderType, ErpOrderNo and ShopId. The lookup parameters are bound first and stay bound for the
 * write that follows. Server-side timestamps come from getTimeFunction.
 */
using System;
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.RALDALIN.Oracle
{
    public class RaldalinExtractOrderDal : InterFace.RaldalinExtractOrderDal
    {
        /// <summary>
        /// SYSDATE takes the time from the database server's clock, so UpdateTime and CreateTime do
        /// not depend on the client's clock.
        /// </summary>
        protected override string getTimeFunction => "SYSDATE";

        /// <summary>
        /// 插入单据抽取表
        /// </summary>
        public override bool AddRaldalinExtractOrder(IDataBase db, RaldalinExtractOrder order, out RaldalinExtractOrder extractOrder)
        {
            // These three parameters serve the lookup below and stay bound for the INSERT, which
            // uses :ErpOrderId and :OrderType without adding them again.
            db.AddInParam("OrderType", order.OrderType);
            db.AddInParam("ErpOrderId", order.ErpOrderId);
            db.AddInParam("ErpOrderNo", order.ErpOrderNo);

            // A null result means no row matches, and the insert branch is taken.
            extractOrder = db.GetEntity<RaldalinExtractOrder>(string.Format("select * from {0}RaldalinExtractOrder where ErpOrderId=:ErpOrderId and OrderType=:OrderType and ErpOrderNo=:ErpOrderNo and ShopId={1}", dbName, order.ShopId));

            string sql = string.Empty;
            if (extractOrder != null)
            {
                // SyncCount counts writes: an existing row holding 3 is stored with 4, while a new
                // row starts at 1 in the INSERT.
                order.SyncCount = extractOrder.SyncCount + 1;
                // BillUpdateTime and BillDate both take the order's BillUpdateTime, with
                // BillCreateTime passed as the fallback. Counts and totals are formatted into the
                // text rather than bound.
                sql = @"UPDATE   " + dbName + "RaldalinExtractOrder SET OrderState =:OrderState,BillUpdateTime = TO_DATE('"
                    + order.BillUpdateTime.ToDateTimeStr(order.BillCreateTime.ToDateTimeIfNull(default(DateTime)))
                    + string.Format("', 'yyyy-mm-dd hh24:mi:ss'),UpdateTime = {0},OriginalInfo =:OriginalInfo,IsSync = {1},SyncCount ={2},Message = :Message,ReqParam =:ReqParam,Response = :Response,", getTimeFunction, order.IsSync, order.SyncCount)
                    + "BillDate =  TO_DATE('" + order.BillUpdateTime.ToDateTimeStr(order.BillCreateTime.ToDateTimeIfNull(default(DateTime)))
                    + (string.Format("', 'yyyy-mm-dd hh24:mi:ss'), "))
                    + string.Format("DetailQty = {0}, ", order.DetailQty)
                    + string.Format("DetailSkuCount = {0}, ", order.DetailSkuCount)
                    + string.Format("DetailRowCount = {0}, ", order.DetailRowCount)
                    + string.Format("DetailTotal = {0}, ", order.DetailTotal)
                    + string.Format("ShareStatus = {0}, ", order.ShareStatus)
                    + string.Format("SharedDetailQty = {0}, ", order.SharedDetailQty)
                    + string.Format("SharedDetailTotal = {0}, ", order.SharedDetailTotal)
                    + string.Format("SharedSkuCount = {0}, ", order.SharedSkuCount)
                    + string.Format("SharedDetailRowCount = {0}, ", order.SharedDetailRowCount)
                    + string.Format("UnShareBrandQty = {0}, ", order.UnShareBrandQty)
                    + string.Format("UnShareBrandTotal = {0}, ", order.UnShareBrandTotal)
                    + string.Format("UnShareBrandSkuCount = {0}, ", order.UnShareBrandSkuCount)
                    + string.Format("UnShareBrandRowCount = {0}, ", order.UnShareBrandRowCount)
                    + string.Format("SharedUnBrandQty = {0}, ", order.SharedUnBrandQty)
                    + string.Format("SharedUnBrandTotal = {0}, ", order.SharedUnBrandTotal)
                    + string.Format("SharedUnBrandSkuCount = {0}, ", order.SharedUnBrandSkuCount)
                    + string.Format("SharedUnBrandRowCount = {0} ", order.SharedUnBrandRowCount)
                    + string.Format("WHERE Id={0} and ShopId={1}", extractOrder.Id, extractOrder.ShopId);
            }
            else
            {
                // New rows take CreateTime and UpdateTime from SYSDATE, SyncCount 1, and BillDate
                // from the order's own BillDate. Decimal quantities and totals use the f4 format,
                // so 12.5 is written as 12.5000.
                sql = @"INSERT INTO  " + dbName + "RaldalinExtractOrder(ShopId,ErpOrderId,ErpOrderNo,ErpUserCode,ErpUserName,OrderType,OrderState,BillCreateTime,BillUpdateTime,UpdateTime,CreateTime,OriginalInfo,EcOrderNo,EcUserCode,EcUserName,IsSync,SyncCount,Message,ReqParam,Response,BillDate,DetailQty,DetailSkuCount,DetailRowCount,DetailTotal,ShareStatus,SharedDetailQty,SharedDetailTotal,SharedSkuCount,SharedDetailRowCount,UnShareBrandQty,UnShareBrandTotal,UnShareBrandSkuCount,UnShareBrandRowCount,SharedUnBrandQty,SharedUnBrandTotal,  SharedUnBrandSkuCount,SharedUnBrandRowCount) VALUES("
                      + string.Format("{0},:ErpOrderId,:ErpOrderNo,:ErpUserCode,:ErpUserName,:OrderType,:OrderState,TO_DATE('", order.ShopId)
                      + order.BillCreateTime.ToDateTimeStr()
                      + ("', 'yyyy-mm-dd hh24:mi:ss'),TO_DATE('")
                      + order.BillUpdateTime.ToDateTimeStr(order.BillCreateTime.ToDateTimeIfNull(default(DateTime)))
                      + (string.Format("', 'yyyy-mm-dd hh24:mi:ss'),{0},{1},:OriginalInfo,:EcOrderNo,:EcUserCode,:EcUserName,{2},1,:Message,:ReqParam,:Response", getTimeFunction, getTimeFunction, order.IsSync))
                      + string.Format(",TO_DATE('{0}','yyyy-mm-dd hh24:mi:ss'),{1:f4},{2}, {3},{4:f4},{5},{6:f4}", order.BillDate.ToDateTimeStr(), order.DetailQty, order.DetailSkuCount, order.DetailRowCount, order.DetailTotal, order.ShareStatus, order.SharedDetailQty)
                      + string.Format(",{0:f4},{1},{2},{3:f4},{4:f4},{5}", order.SharedDetailTotal, order.SharedSkuCount, order.SharedDetailRowCount, order.UnShareBrandQty, order.UnShareBrandTotal, order.UnShareBrandSkuCount)
                      + string.Format(",{0},{1:f4},{2:f4},{3},{4})", order.UnShareBrandRowCount, order.SharedUnBrandQty, order.SharedUnBrandTotal, order.SharedUnBrandSkuCount, order.SharedUnBrandRowCount);

            }

            if (order.ReqParam != null)
            {
                if (order.ReqParam.Length > 4000)
                {
                    order.ReqParam = ".......(字符串长度过长，无法存储)";
                }
            }
            // OrderState is bound as its string form, and the text fields fall back to an empty
            // string when null.
            db.AddInParam("OrderState", string.Format("{0}", order.OrderState));
            db.AddInParam("ErpOrderNo", order.ErpOrderNo ?? "");
            db.AddInParam("ErpUserCode", order.ErpUserCode ?? "");
            db.AddInParam("ErpUserName", order.ErpUserName ?? "");
            db.AddInParam("EcOrderNo", order.EcOrderNo ?? "");
            db.AddInParam("EcUserCode", order.EcUserCode ?? "");
            db.AddInParam("EcUserName", order.EcUserName ?? "");
            if (order.OriginalInfo != null)
            {
                // A value longer than 4000 characters is replaced by a fixed marker string instead
                // of being stored.
                if (order.OriginalInfo.Length > 4000)
                {
                    order.OriginalInfo = ".......(字符串长度过长，无法存储)";
                }
            }
            // Orders with NoShare status store '-' as OriginalInfo, whatever its length.
            if (order.ShareStatus == (int)Model.Enum.EnumShareStatus.NoShare)
            {
                order.OriginalInfo = "-";
            }
            // IfNullOrEmpty gets '-' as the fallback value for these text columns.
            db.AddInParam("OriginalInfo", order.OriginalInfo.IfNullOrEmpty("-"));
            db.AddInParam("Message", order.Message.IfNullOrEmpty("-"));
            // The ReqParam column is always stored as '-', whatever the order carries.
            db.AddInParam("ReqParam", "-");
            db.AddInParam("Response", order.Response.IfNullOrEmpty("-"));
            return db.ExecSQL(sql);
        }
    }
}
