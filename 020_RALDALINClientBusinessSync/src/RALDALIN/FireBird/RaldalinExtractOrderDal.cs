/*
 * Records the extract and sync outcome of one ERP order per shop. It looks up an existing row by
 * ERP order id and shop, then either updates that row with a higher sync count or inserts a new
 * one. The lookup result is handed back through the out parameter, and the return value says
 * whether the write succeeded.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.RALDALIN.FireBird
{
    public class RaldalinExtractOrderDal : InterFace.RaldalinExtractOrderDal
    {
        public override bool AddRaldalinExtractOrder(IDataBase db, RaldalinExtractOrder order, out RaldalinExtractOrder extractOrder)
        {

            // ShopId is formatted into the SQL text, while ErpOrderId is bound as a parameter,
            // with a null id bound as "".
            string strSelectSql = string.Format(@"select FIRST 1 * from RaldalinExtractOrder where ErpOrderId=@ErpOrderId and ShopId={0}", order.ShopId);

            db.AddInParam("ErpOrderId", order.ErpOrderId ?? "");
            DataTable dtEntry = db.GetDataTable(strSelectSql);

            extractOrder = dtEntry.ToEntity<RaldalinExtractOrder>();

            // The write goes to QCTEXTRACTORDER when that table exists and to QCTEXTRACTORDER1
            // when it does not, while the lookup always reads RaldalinExtractOrder.
            string strTableName = db.GetString("SELECT FIRST 1 RDB$RELATION_NAME RDB$RELATION_NAME FROM RDB$RELATIONS WHERE RDB$RELATION_NAME='QCTEXTRACTORDER'");
            if (string.IsNullOrEmpty(strTableName))
            {
                strTableName = "QCTEXTRACTORDER1";
            }

            string sql = "";

            if (extractOrder != null)
            {
                // A repeat raises the stored count by one, so a row with SyncCount 3 is written
                // back as 4, and IsSync and the new count go into the SQL text.
                order.SyncCount = extractOrder.SyncCount + 1;
                sql = "UPDATE  " + strTableName + " SET OrderState =@OrderState,BillUpdateTime = @BillUpdateTime,UpdateTime = current_timestamp," +
                string.Format(@"OriginalInfo =@OriginalInfo,IsSync = {0},SyncCount ={1},""MESSAGE"" = @Message,ReqParam =@ReqParam,", order.IsSync, order.SyncCount) +
                string.Format(@"Response = @Response WHERE Id={0} and ShopId={1}", extractOrder.Id, extractOrder.ShopId);
            }
            else
            {
                // A new row starts at SyncCount 1, with both CreateTime and UpdateTime set by the
                // server's current_timestamp.
                sql = @"INSERT INTO " + strTableName + @"(ShopId,ErpOrderId,ErpOrderNo,ErpUserCode,ErpUserName,OrderType,OrderState,BillCreateTime,BillUpdateTime,UpdateTime,CreateTime,OriginalInfo,EcOrderNo,EcUserCode,EcUserName,IsSync,SyncCount,""MESSAGE"",ReqParam,Response) VALUES(" +
           string.Format(@"{0},@ErpOrderId,@ErpOrderNo,@ErpUserCode,@ErpUserName,@OrderType,@OrderState,@BillCreateTime,@BillUpdateTime,current_timestamp,current_timestamp,@OriginalInfo,@EcOrderNo,@EcUserCode,@EcUserName,{1},1,@Message,@ReqParam,@Response)", order.ShopId, order.IsSync);

            }
            // The parameters are bound after whichever statement was built and cover the INSERT's
            // placeholders; null strings become "", and OriginalInfo and ReqParam are always
            // written empty.
            db.AddInParam("ErpOrderId", order.ErpOrderId ?? "");
            db.AddInParam("OrderType", order.OrderType.ToStringIfNull(""));
            db.AddInParam("OrderState", order.OrderState.ToStringIfNull(""));
            db.AddInParam("ErpOrderNo", order.ErpOrderNo??"");
            db.AddInParam("ErpUserCode", order.ErpUserCode??"");
            db.AddInParam("ErpUserName", order.ErpUserName??"");
            db.AddInParam("EcOrderNo", order.EcOrderNo??"");
            db.AddInParam("EcUserCode", order.EcUserCode??"");
            db.AddInParam("EcUserName", order.EcUserName??"");
            db.AddInParam("BillCreateTime", order.BillCreateTime.ToStringIfNull(""));
            // BillCreateTime, or DateTime.MinValue when that is null, is passed as the fallback
            // argument to ToDateTimeStrMiniseconds for BillUpdateTime.
            db.AddInParam("BillUpdateTime", order.BillUpdateTime.ToDateTimeStrMiniseconds(order.BillCreateTime.ToDateTimeIfNull(DateTime.MinValue)));
            db.AddInParam("OriginalInfo", "");
            db.AddInParam("Message", order.Message ?? "");
            db.AddInParam("ReqParam", "");
            db.AddInParam("Response", order.Response);

            // extractOrder still holds the row read before the write, so after an insert the
            // caller gets whatever ToEntity produced for no rows.
            return db.ExecSQL(sql);



        }

    }


}
