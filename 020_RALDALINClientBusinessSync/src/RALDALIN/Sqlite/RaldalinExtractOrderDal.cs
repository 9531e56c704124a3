/*
 * Saves one extracted order in SQLite as an upsert. It looks up an existing row by ErpOrderId,
 * OrderType, ErpOrderNo and ShopId, then builds either an UPDATE of that row, with SyncCount
 * raised by one, or an INSERT that starts SyncCount at 1. Numbers and dates are interpolated into
 * the SQL text, while strings go in as named parameters. Those parameters are registered after the
 * text is built and must match its placeholders.
 */
using System;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.RALDALIN.Sqlite
{
    public class RaldalinExtractOrderDal : InterFace.RaldalinExtractOrderDal
    {
        /// <summary>
        /// Overrides the base time-function name with SYSDATE; the method below formats its times
        /// in C# and does not read this value.
        /// </summary>
        protected override string getTimeFunction => "SYSDATE";


        public override bool AddRaldalinExtractOrder(IDataBase db, RaldalinExtractOrder order, out RaldalinExtractOrder extractOrder)
        {
            // The "s" format gives sortable local time, e.g. 2000-01-02T03:04:05, and is used for
            // the UpdateTime and CreateTime literals.
            string date = DateTime.Now.ToString("s");
            // These three parameters serve only the existence query right below.
            db.AddInParam("OrderType", order.OrderType);
            db.AddInParam("ErpOrderId", order.ErpOrderId);
            db.AddInParam("ErpOrderNo", order.ErpOrderNo);
            // The lookup parameters are used up by this query; the insert's ErpOrderId, OrderType
            // and ErpOrderNo are added again below.
            extractOrder = db.GetEntity<RaldalinExtractOrder>($@"select * from {dbName}RaldalinExtractOrder where ErpOrderId=@ErpOrderId and OrderType=@OrderType and ErpOrderNo=@ErpOrderNo and ShopId={order.ShopId} limit 1");
            string sql = string.Empty;
            if (extractOrder != null)
            {
                // A stored SyncCount of 3 is written back as 4. The new value is also set on the
                // caller's order object.
                order.SyncCount = extractOrder.SyncCount + 1;
                // The update is matched on the found row's Id and ShopId. It leaves ErpOrderId,
                // ErpUserCode, EcOrderNo, BillCreateTime and CreateTime as stored.
                sql = $@"UPDATE {dbName}RaldalinExtractOrder SET OrderState =@OrderState
                        ,BillUpdateTime = @BillUpdateTime,UpdateTime = '{date}',OriginalInfo =@OriginalInfo,
                         IsSync = {order.IsSync},
                         SyncCount ={order.SyncCount},
                        Message = @Message,ReqParam =@ReqParam,Response = @Response,BillDate = '{order.BillDate.ToDateTimeIfNull(DateTime.Now).ToString("s")}', 
                        DetailQty = {order.DetailQty}, 
                        DetailSkuCount = {order.DetailSkuCount}, 
                        DetailRowCount = {order.DetailRowCount}, 
                        DetailTotal = {order.DetailTotal}, 
                        ShareStatus = {order.ShareStatus}, 
                        SharedDetailQty = {order.SharedDetailQty}, 
                        SharedDetailTotal = {order.SharedDetailTotal}, 
                        SharedSkuCount = {order.SharedSkuCount}, 
                        SharedDetailRowCount = {order.SharedDetailRowCount}, 
                        UnShareBrandQty = {order.UnShareBrandQty}, 
                        UnShareBrandTotal = {order.UnShareBrandTotal}, 
                        UnShareBrandSkuCount = {order.UnShareBrandSkuCount}, 
                        UnShareBrandRowCount = {order.UnShareBrandRowCount}, 
                        SharedUnBrandQty = {order.SharedUnBrandQty}, 
                        SharedUnBrandTotal = {order.SharedUnBrandTotal}, 
                        SharedUnBrandSkuCount = {order.SharedUnBrandSkuCount}, 
                        SharedUnBrandRowCount = {order.SharedUnBrandRowCount}
                         WHERE Id={extractOrder.Id} and ShopId={extractOrder.ShopId}";
            }
            else
            {
                // A new row starts with SyncCount 1. When BillCreateTime and BillDate are null,
                // the ToDateTimeIfNull calls receive DateTime.Now as their fallback.
                sql = $@"INSERT INTO  {dbName}RaldalinExtractOrder(ShopId,ErpOrderId,ErpOrderNo,ErpUserCode,ErpUserName,OrderType,OrderState,BillCreateTime,BillUpdateTime,UpdateTime,CreateTime,OriginalInfo,EcOrderNo,EcUserCode,EcUserName,IsSync,SyncCount,Message,ReqParam,Response,BillDate,DetailQty,DetailSkuCount,DetailRowCount,DetailTotal,ShareStatus,SharedDetailQty,SharedDetailTotal,SharedSkuCount,SharedDetailRowCount,UnShareBrandQty,UnShareBrandTotal,UnShareBrandSkuCount,UnShareBrandRowCount,SharedUnBrandQty,SharedUnBrandTotal,SharedUnBrandSkuCount,SharedUnBrandRowCount)
                            VALUES({order.ShopId},@ErpOrderId,@ErpOrderNo,@ErpUserCode,@ErpUserName,@OrderType,@OrderState,'{order.BillCreateTime.ToDateTimeIfNull(DateTime.Now).ToString("s")}',@BillUpdateTime,'{date}','{date}',@OriginalInfo,@EcOrderNo,@EcUserCode,@EcUserName,{order.IsSync},1,@Message,@ReqParam,@Response
                             , '{order.BillDate.ToDateTimeIfNull(DateTime.Now).ToString("s")}',{order.DetailQty},{order.DetailSkuCount}, 
                        {order.DetailRowCount},{order.DetailTotal},{order.ShareStatus},{order.SharedDetailQty},{order.SharedDetailTotal},{order.SharedSkuCount}, 
                        {order.SharedDetailRowCount},{order.UnShareBrandQty},{order.UnShareBrandTotal},{order.UnShareBrandSkuCount}, 
                        {order.UnShareBrandRowCount},{order.SharedUnBrandQty},{order.SharedUnBrandTotal},{order.SharedUnBrandSkuCount}, 
                        {order.SharedUnBrandRowCount})";
            }
            // Texts longer than 4000 characters are replaced on the caller's order object with a
            // fixed placeholder.
            if (order.ReqParam != null && order.ReqParam.Length > 4000)
            {
                order.ReqParam = ".......(字符串长度过长，无法存储)";
            }
            // Null strings are bound as empty text. These parameters cover both SQL shapes, since
            // the INSERT needs all of them and the UPDATE only some.
            db.AddInParam("OrderState", order.OrderState ?? "");
            db.AddInParam("ErpOrderId", order.ErpOrderId ?? "");
            db.AddInParam("OrderType", order.OrderType ?? "");
            db.AddInParam("ErpOrderNo", order.ErpOrderNo ?? "");
            db.AddInParam("ErpUserCode", order.ErpUserCode ?? "");
            db.AddInParam("ErpUserName", order.ErpUserName ?? "");
            db.AddInParam("EcOrderNo", order.EcOrderNo ?? "");
            db.AddInParam("EcUserCode", order.EcUserCode ?? "");
            db.AddInParam("EcUserName", order.EcUserName ?? "");
            // This also changes OriginalInfo on the caller's object, not only the stored value.
            if (order.ShareStatus == 1)
            {
                order.OriginalInfo = "-";//分享成功不用存储原始数据
            }
            // BillUpdateTime falls back to BillCreateTime when it is null.
            db.AddInParam("BillUpdateTime", order.BillUpdateTime.ToDateTimeIfNull(order.BillCreateTime.ToDateTimeIfNull()).ToString("s"));
            db.AddInParam("OriginalInfo", order.OriginalInfo);
            db.AddInParam("Message", order.Message);
            // The ReqParam column is always stored as "-", whatever order.ReqParam holds.
            db.AddInParam("ReqParam", "-");
            db.AddInParam("Response", order.Response);
            // The boolean from ExecSQL is returned unchanged; extractOrder holds the row found
            // before the write, or null for an insert.
            return db.ExecSQL(sql);
           
        }
    }
}
