/*
 * Keeps the order header table in step with ERP sync: inserting orders, counting failures with a
 * growing retry delay, tracking pay-sync and stop-out-storage states, adding received ERP
 * quantities to order lines, and putting failed states back for retry. Each method binds named
 * parameters on the given IDataBase with AddInParam, then runs one SQL text. Several methods pack
 * more than one statement into that text so they run in a single ExecSQL call. Messages are mostly
 * prepended, keeping earlier text after a space.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System.Text;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Model.Enum;
using RALDALIN.SDK.SymeVia;

namespace RALDALIN.Client.Business.Sync.RALDALIN.PostgreSQL
{
    /// <summary>
    /// Reads and writes RaldalinNewOrder rows and their sync, pay, stock-release, cancel and buy-bill
    /// state, always scoped by shopID when a shop is given.
    /// </summary>
    public class RaldalinOrderDal : InterFace.RaldalinOrderDal
    {
        /// <summary>
        /// 表插入数据
        /// </summary>
        public override int Add(IDataBase db,RaldalinNewOrder model, int isSync = 0)
        {
            // When exists reports the order as already stored, nothing is inserted and -1000 is
            // returned, a value callers can tell apart from an id or 0.
            if (exists(db,model))
                return -1000;
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into RaldalinNewOrder(");
            strSql.Append("orderID,erpOrderNo,userCode,userName,itemsQty,finalFee,dlyFee,issync,parentID,createTime,\r\n                updateTime,storageID,shopID,parentOrderId,AssignId,SyncPayState,IsAddBuyBill,message,billType,billTypeName,dataVersion)");
            strSql.Append(" values (");
            strSql.Append("@orderID,@erpOrderNo,@userCode,@userName,@itemsQty,@finalFee,@dlyFee,@issync,@parentID,@createTime,\r\n                    @updateTime,@storageID,@shopID,@parentOrderId,@AssignId,@SyncPayState,@IsAddBuyBill,@message,@billType,@billTypeName,@dataVersion)");
            strSql.Append("RETURNING id;");
            db.AddInParam("orderID", model.orderID);
            db.AddInParam("userCode", model.userCode);
            db.AddInParam("erpOrderNo", model.ErpOrderNo);
            db.AddInParam("userName", model.userName);
            db.AddInParam("itemsQty", model.itemsQty);
            db.AddInParam("finalFee", model.finalFee);
            db.AddInParam("dlyFee", model.dlyFee);
            // issync comes from the isSync argument, 0 by default, not from the model.
            db.AddInParam("issync", isSync);
            db.AddInParam("parentID", model.parentID);
            db.AddInParam("createTime", model.createTime);
            db.AddInParam("updateTime", model.updateTime);
            db.AddInParam("storageID", model.storageID);
            db.AddInParam("shopID", model.shopID);
            db.AddInParam("parentOrderId", model.parentOrderId);
            db.AddInParam("AssignId", model.AssignId);
            db.AddInParam("SyncPayState", model.SyncPayState);
            db.AddInParam("IsAddBuyBill", model.IsAddBuyBill);
            db.AddInParam("message", model.message);
            db.AddInParam("billType", model.BillType);
            db.AddInParam("billTypeName", model.BillTypeName);
            db.AddInParam("dataVersion", model.dataVersion);
            object ret = db.ExecSQLReturnObj(strSql.ToString());
            // Returns the id from RETURNING, or 0 when no value comes back.
            if (ret == null)
            {
                return 0;
            }
            return Convert.ToInt32(ret);
        }
        public override bool UpdateSyncMessage(IDataBase db, string message, string orderId, string erpOrderNo, int shopID, int isCancel = -1)
        {
            db.AddInParam("orderID", orderId);
            db.AddInParam("shopID", shopID);
            // The stored failure count chooses the delay before the next attempt; it is read
            // before being incremented, so a first failure waits 30 minutes.
            var faileCount = db.GetInt32(
                "select faileCount from RaldalinNewOrder where orderID=@orderID and shopID=@shopID");
            var nextSyncTime = DateTime.Now;
            // Counts 0 to 4 give delays of 30 minutes, 2, 5, 10 and 24 hours; a count of 5 or more
            // matches no case, so NextSyncTime stays at now. Example: faileCount 2 gives now plus
            // 5 hours and stores 3.
            switch (faileCount)
            {
                case 0:
                    nextSyncTime = nextSyncTime.AddMinutes(30);
                    break;
                case 1:
                    nextSyncTime = nextSyncTime.AddHours(2);
                    break;
                case 2:
                    nextSyncTime = nextSyncTime.AddHours(5);
                    break;
                case 3:
                    nextSyncTime = nextSyncTime.AddHours(10);
                    break;
                case 4:
                    nextSyncTime = nextSyncTime.AddHours(24);
                    break;

            }
            faileCount++;
            // The new message goes in front of the old one with a space between, and a null old
            // message counts as empty; the row must also match erpOrderNo, so a different ERP
            // number updates nothing.
            string strSql =
                "update RaldalinNewOrder set \"message\" = @message || ' ' || COALESCE(\"message\",''),isCancel=@isCancel,faileCount=@faileCount,NextSyncTime=@NextSyncTime where orderID=@orderID and shopID=@shopID and erpOrderNo=@erpOrderNo";
            db.AddInParam("orderID", orderId);
            db.AddInParam("shopID", shopID);
            db.AddInParam("message", message);
            db.AddInParam("erpOrderNo", erpOrderNo);
            // isCancel is written as given, -1 when the caller omits it.
            db.AddInParam("isCancel", isCancel);
            db.AddInParam("faileCount", faileCount);
            db.AddInParam("NextSyncTime", nextSyncTime);
            return db.ExecSQL(strSql);
        }

        public override bool UpdateMessage(IDataBase db, string message, string orderId, string erpOrderNo, int shopID)
        {
            db.AddInParam("orderID", orderId);
            db.AddInParam("shopID", shopID);
            string strSql =
                "update RaldalinNewOrder set \"message\" = @message || ' ' || COALESCE(\"message\",'') where orderID=@orderID and shopID=@shopID and erpOrderNo=@erpOrderNo";
            db.AddInParam("orderID", orderId);
            db.AddInParam("shopID", shopID);
            db.AddInParam("message", message);
            db.AddInParam("erpOrderNo", erpOrderNo);
            return db.ExecSQL(strSql);
        }
        
        public override bool UpdateSyncPaySate(IDataBase db, string message, string orderId, int shopID, EnumOrderSyncPayState orderSyncPayState)
        {
            // Prepends the message and stores the pay-sync state as its integer value, matching on
            // order and shop only.
            string strSql = @"update RaldalinNewOrder set ""message"" = @message || ' ' || COALESCE(""message"",''),
                       SyncPayState=@SyncPayState
                where orderID=@orderID and shopID=@shopID";
            db.AddInParam("orderID", orderId);
            db.AddInParam("shopID", shopID);
            db.AddInParam("message", message);
            db.AddInParam("SyncPayState", (int)orderSyncPayState);
            return db.ExecSQL(strSql);
        }

        public override bool UpdateSyncOrderStopOutStorage(IDataBase db, int shopID, string orderId,
            EnumSyncOrderStopOutStorage syncOrderStopOutStorage, string message)
        {
            string strSql = null;
            // Normal replaces the message outright and also marks the order synced with issync=1
            // and isCancel=-1; any other state prepends the message and changes only the state
            // column.
            if (syncOrderStopOutStorage == EnumSyncOrderStopOutStorage.Normal)
            {
                strSql = @"update RaldalinNewOrder set 
                        ""message""=@message,
                        SyncOrderStopOutStorage=@SyncOrderStopOutStorage
                        ,issync=1,isCancel=-1
                where orderID=@orderID and shopID=@shopID";
                db.AddInParam("orderID", orderId);
                db.AddInParam("shopID", shopID);
                db.AddInParam("message", message);
                db.AddInParam("SyncOrderStopOutStorage", (int)syncOrderStopOutStorage);

            }
            else
            {

                strSql = @"update RaldalinNewOrder set 
                        ""message"" = @message || ' ' || COALESCE(""message"",''),
                        SyncOrderStopOutStorage=@SyncOrderStopOutStorage
                where orderID=@orderID and shopID=@shopID";
                db.AddInParam("orderID", orderId);
                db.AddInParam("shopID", shopID);
                db.AddInParam("message", message);
                db.AddInParam("SyncOrderStopOutStorage", (int)syncOrderStopOutStorage);

            }

            return db.ExecSQL(strSql);
        }

        public override bool ResetOrderReback(IDataBase db,int shopID)
        {
            // Only unsynced rows of the shop with isCancel -1 are touched: their message is
            // emptied and isCancel set to 0.
            string strSql = "update RaldalinNewOrder set \"message\"='',isCancel=0 where shopID=@shopID and issync=0 and isCancel=-1";
            db.AddInParam("shopID", shopID);
            return db.ExecSQL(strSql);
        }

        public override bool UpdateSyncQty(IDataBase db,string orderId, int shopId, Dictionary<string, string> items)
        {
            // A null or empty item set counts as success and runs no SQL.
            if (items == null || items.Count == 0)
            {
                return true;
            }
            // {0} is the item index, giving each item its own parameter names; {1} is shopId
            // written into the SQL as a number. qty is cast to numeric because each value arrives
            // as a string.
            string sql = @"update RaldalinNewOrderItems set  erpqty=erpqty+CAST(@qty{0} AS numeric) where itemID=@itemID{0} and orderID=@orderID and shopID={1};";
            StringBuilder sb = new StringBuilder();
            int index = 0;
            foreach (KeyValuePair<string, string> keyValuePair in items)
            {
                // Example: items {"A":"2","B":"1.5"} produce two statements bound to qty0/itemID0
                // and qty1/itemID1, raising erpqty on line A by 2 and on B by 1.5.
                sb.AppendFormat(sql, index, shopId);
                db.AddInParam("qty" + index, keyValuePair.Value);
                db.AddInParam("itemID" + index, keyValuePair.Key);
                index++;
            }
            // After the additions, the header is marked synced (issync=1, isCancel=-1) only if no
            // line of the order still has erpqty below qty; one short line leaves the header as it
            // was.
            sb.Append(String.Format(@"
                update RaldalinNewOrder set issync=1,isCancel=-1 where orderID=@orderID and shopID={0}
                and NOT EXISTS(select Id from  RaldalinNewOrderItems where  erpqty<qty and OrderId=@orderID and ShopId={1});", shopId, shopId));
            // orderID is shared by every statement in the batch; null becomes an empty string.
            db.AddInParam("orderID", orderId ?? string.Empty);
            return db.ExecSQL(sb.ToString());
        }

        public override bool UpdateCancel(IDataBase db, RaldalinNewOrder model)
        {
            // Marks the order cancelled and takes updateTime from the database clock, not the
            // client.
            string strSql = @"update RaldalinNewOrder set isCancel=1,updateTime=now()  where shopId=@shopid and orderId=@orderId";
            db.AddInParam("shopid", model.shopID);
            db.AddInParam("orderId", model.orderID);
            return db.ExecSQL(strSql);
        }

        public override bool AddOrderM2CallBack(IDataBase db, int shopId, string orderId, DataTable dt)
        {
            // Without a connection, one is fetched from DataBaseHelper keyed by the shop id as
            // text.
            if (db == null)
            {
                db = DataBaseHelper.GetDB(shopId.ToString());
            }
            // An empty table, or one lacking an ErpOrderId column, counts as success with nothing
            // written.
            if (dt == null || dt.Rows == null || dt.Rows.Count == 0)
            {
                return true;
            }

            if (!dt.Columns.Contains("ErpOrderId"))
            {
                return true;
            }
            //去重
            var erpOrderIds = dt.AsEnumerable().GroupBy(t => new { t1 = t.Field<string>("ErpOrderId") }).Select(m => new { erporderId = m.Key.t1 }).ToList();
            erpOrderIds.ForEach(q =>
            {
                var erpOrderId = q.erporderId;
                // The select inserts only when no row with this ErpOrderNo and shopId exists, so
                // repeated callbacks add nothing new; each ExecSQL result is ignored and the
                // method returns true.
                string strSql = string.Format(@"insert into RaldalinOrderM2CallBack(OrderId,ErpOrderNo,shopId) 
                    select * from (select @OrderId as OrderId, @ErpOrderNo as ErpOrderNo, {0} as shopId)a
                    where not EXISTS(select Id from RaldalinOrderM2CallBack where ErpOrderNo = @ErpOrderNo and shopId ={1})", shopId, shopId);
                db.AddInParam("OrderId", orderId ?? string.Empty);
                db.AddInParam("ErpOrderNo", erpOrderId ?? string.Empty);

                db.ExecSQL(strSql);
            });
            return true;
        }

        public override bool ResetReBackFail(IDataBase db, int shopId)
        {

            // Formatted with 0, -1, 0, -1. The first statement returns unsynced rows with isCancel
            // -1 to isCancel 0 and faileCount 0. The second turns SyncPayState -1 into 0, and the
            // third does the same for SyncOrderStopOutStorage. Every statement sets NextSyncTime
            // to now(), so the retry is due at once.
            string strSql = string.Format(@"update RaldalinNewOrder set issync=0,isCancel=0,faileCount=0,NextSyncTime=now() where isCancel=-1 AND issync=0 AND  shopID=@shopID;
                            update RaldalinNewOrder set SyncPayState={0},NextSyncTime=now() where SyncPayState={1} AND  shopID=@shopID;
                            update RaldalinNewOrder set SyncOrderStopOutStorage={2},NextSyncTime=now() where SyncOrderStopOutStorage={3} AND  shopID=@shopID;
            ", 0, -1, 0, -1);
            db.AddInParam("shopID", shopId);
            return db.ExecSQL(strSql);

        }

        public override bool UpdateImportBuyBillRelationByOrderId(IDataBase db, int shopId, string orderId,string erpBuyBillNo,bool succese=false)
        {
            try
            {
                // An empty or null orderId returns false without querying.
                if (string.IsNullOrEmpty(orderId))
                {
                    return false;
                }
                // This lookup and the update match on orderId and shopID.
                string str = "SELECT * FROM RaldalinNewOrder q where q.orderId=@orderId and q.shopID=@shopID";
                db.AddInParam("orderId", orderId);
                db.AddInParam("shopID", shopId);
                // When no order matches this id and shop, false is returned and no update runs.
                var dr = db.GetDataRow(str);
                if (dr == null)
                {
                    return false;
                }
                // IsAddBuyBill takes succese converted by ToIntByBoolean, and ErpBuyBillNo is
                // overwritten with the given number.
                str = "update RaldalinNewOrder set IsAddBuyBill=@succese,ErpBuyBillNo=@ErpBuyBillNo where orderId=@orderId and shopID=@shopID";
                db.AddInParam("orderId", orderId);
                db.AddInParam("shopID", shopId);
                db.AddInParam("succese", succese.ToIntByBoolean());
                db.AddInParam("ErpBuyBillNo", erpBuyBillNo);
                return db.ExecSQL(str);
            }
            catch (Exception)
            {
                // Any exception from the lookup or the update is swallowed and reported as false.
                return false;
            }

        }
    }
}
