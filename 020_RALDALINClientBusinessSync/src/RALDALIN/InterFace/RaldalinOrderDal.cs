/*
 * An abstract data-access layer for downloaded orders, stored in the RaldalinNewOrder table with
 * their lines in RaldalinNewOrderItems and related log, callback and batch tables. Every method
 * first registers named parameters on the caller's IDataBase with AddInParam and then runs SQL
 * text through ExecSQL, ExecSQLReturnObj, GetInt32 or GetDataTable, so parameters must be added
 * before the statement that uses them runs. Rows are keyed by shopID plus orderID, often with
 * erpOrderNo as well. The update methods move the issync, isCancel, faileCount, NextSyncTime,
 * SyncPayState and SyncOrderStopOutStorage columns through their states, and the reset methods
 * move them back. The repair path rebuilds missing orders from stored original JSON by calling Add
 * and inserting item rows.
 */
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    /// <summary>
    /// 数据访问类:RaldalinOrderDal
    /// </summary>
    public  abstract class RaldalinOrderDal  //接口实现层像这类调用系统的方法 自己继承实现
    {
        /// <summary>
        /// Inserts one order row and returns its new identity. It returns -1000 when a row with the
        /// same shop, order and ERP number already exists, and 0 when the insert yields no value.
        /// </summary>
        public virtual int Add(IDataBase db, RaldalinNewOrder model, int isSync = 0)
        {
            // Runs a separate count query on the same db before the insert, so the duplicate check
            // and the insert are two round trips.
            if (exists(db, model))
            {
                return -1000;
            }
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into RaldalinNewOrder(");
            strSql.Append("orderID,erpOrderNo,userCode,userName,itemsQty,finalFee,dlyFee,issync,parentID,createTime,\r\n                updateTime,storageID,shopID,parentOrderId,AssignId,SyncPayState,IsAddBuyBill,message,billType,billTypeName,dataVersion)");
            strSql.Append(" values (");
            strSql.Append("@orderID,@erpOrderNo,@userCode,@userName,@itemsQty,@finalFee,@dlyFee,@issync,@parentID,@createTime,\r\n                    @updateTime,@storageID,@shopID,@parentOrderId,@AssignId,@SyncPayState,@IsAddBuyBill,@message,@billType,@billTypeName,@dataVersion)");
            // Appending select @@IDENTITY in the same batch makes ExecSQLReturnObj return the
            // identity value generated by this insert.
            strSql.Append(";select @@IDENTITY");
            db.AddInParam("orderID", model.orderID);
            db.AddInParam("userCode", model.userCode);
            db.AddInParam("erpOrderNo", model.ErpOrderNo);
            db.AddInParam("userName", model.userName);
            db.AddInParam("itemsQty", model.itemsQty);
            db.AddInParam("finalFee", model.finalFee);
            db.AddInParam("dlyFee", model.dlyFee);
            // The issync column is written from the isSync argument, not from model.issync, so
            // callers choose the sync flag here.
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
            db.AddInParam("billTypeName",model.BillTypeName);
            db.AddInParam("dataVersion", model.dataVersion);
            object obj = db.ExecSQLReturnObj(strSql.ToString());
            // A null scalar maps to 0, and any other value is converted with Convert.ToInt32, so a
            // row with identity 57 returns 57.
            if (obj == null)
            {
                return 0;
            }
            else
            {
                return Convert.ToInt32(obj);
            }
        }
        /// <summary>
        /// 是否存在该记录
        /// </summary>
        public virtual bool exists(IDataBase db, RaldalinNewOrder model)
        {
            // A row counts as existing only when all three values match: shopID, orderID and
            // ErpOrderNo. The same orderID with a different ERP number is treated as new.
            StringBuilder strSql = new StringBuilder();
            db.AddInParam("orderID", model.orderID);
            db.AddInParam("shopID", model.shopID);
            db.AddInParam("ErpOrderNo", model.ErpOrderNo);
            strSql.Append(" select count(0) from  RaldalinNewOrder where shopID=@shopID and orderID=@orderID and ErpOrderNo=@ErpOrderNo");
            object obj = db.ExecSQLReturnObj(strSql.ToString());
            if (obj == null)
            {
                return false;
            }
            else
            {
                // Any count above zero means the record exists, so a count of 2 from duplicate
                // rows still returns true.
                return Convert.ToInt32(obj) > 0;
            }
        }
        /// <summary>
        /// 获取已存在订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId">门店编号</param>
        /// <param name="orderIds">订单号清单</param>
        /// <returns></returns>
        public virtual List<RaldalinNewOrder> GetExistsRaldalinNewOrder(IDataBase db, int shopId, List<string> orderIds)
        {
            // The order ids go in as numbered parameters, while shopId is formatted straight into
            // the SQL text as a quoted literal.
            string ids = AddInListParams(db, "orderID", orderIds);
            var sql = string.Format(@"select a.orderID,a.erpOrderNo 
                            from RaldalinNewOrder a 
                            where  a.orderID in ({0}) and a.shopID='{1}';", ids, shopId);

            // Only orderID and erpOrderNo are selected, so the other fields of the returned
            // entities keep their defaults.
            return db.GetDataTable(sql).ToEntitiyList<RaldalinNewOrder>();
        }
        /// <summary>
        /// 获取已存在退货订单关系清单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId">门店编号</param>
        /// <param name="returnedOrderIds">退单清单</param>
        /// <returns></returns>
        public virtual List<RaldalinReturnedOrder> GetExistsRaldalinNewReturnedOrder(IDataBase db, int shopId, List<string> returnedOrderIds)
        {
            // Looks up return orders by their returnedOrderID within one shop and returns the
            // mapping to the order ID and the ERP return ID.
            string ids = AddInListParams(db, "returnedOrderID", returnedOrderIds);
            var sql = string.Format(@"select a.returnedOrderID,a.orderID,a.erpReturnedOrderID 
                            from RaldalinNewReturnedOrder a 
                            where  a.returnedOrderID in ({0}) and a.shopID='{1}';", ids, shopId);

            return db.GetDataTable(sql).ToEntitiyList<RaldalinReturnedOrder>();
        }
        /// <summary>
        /// 获取已存在订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId">门店编号</param>
        /// <param name="erpOrderNo">ERP单号清单</param>
        /// <returns></returns>
        public virtual List<RaldalinNewOrder> GetExistsRaldalinNewOrderByErpOrderNo(IDataBase db, int shopId, List<string> erpOrderNo)
        {
            // Uses the same lookup as GetExistsRaldalinNewOrder but filters on erpOrderNo, so
            // callers can find which ERP numbers are already recorded for a shop.
            string ids = AddInListParams(db, "erpOrderNo", erpOrderNo);
            var sql = string.Format(@"select a.orderID,a.erpOrderNo 
                            from RaldalinNewOrder a 
                            where  a.erpOrderNo in ({0}) and a.shopID='{1}';", ids, shopId);

            return db.GetDataTable(sql).ToEntitiyList<RaldalinNewOrder>();
        }
        /// <summary>
        /// 统计记录
        /// </summary>
        public virtual int Count(IDataBase db, RaldalinNewOrder model)
        {
            // Unlike exists, this count ignores the ERP number, so one orderID stored under two
            // ERP numbers gives 2.
            StringBuilder strSql = new StringBuilder();
            db.AddInParam("orderID", model.orderID);
            db.AddInParam("shopID", model.shopID);
            strSql.Append(" select count(0) from  RaldalinNewOrder where shopID=@shopID and orderID=@orderID");
            object obj = db.ExecSQLReturnObj(strSql.ToString());
            if (obj == null)
            {
                return 0;
            }
            else
            {
                return Convert.ToInt32(obj);
            }

        }
        /// <summary>
        /// 统计记录
        /// </summary>
        public virtual int Count(IDataBase db, int shopID, string orderId)
        {
            // Wraps the scalar arguments in a throwaway model so the model-based Count overload
            // does the query.
            RaldalinNewOrder where = new RaldalinNewOrder();
            where.shopID = shopID;
            where.orderID = orderId;
            return Count(db, where);

        }
        /// <summary>
        /// 修改为已经同步
        /// </summary>
        public virtual bool UpdateSyncTag(IDataBase db, string orderId, int shopID)
        {
            // Marks an order as synced and sets isCancel to -1. ResetOrderReback and
            // ResetReBackFail later look for the -1 value.
            var strSql = @"update RaldalinNewOrder set issync=1,isCancel=-1 where orderID=@orderID and shopID=@shopID";
            db.AddInParam("orderID", orderId);
            db.AddInParam("shopID", shopID);
            return db.ExecSQL(strSql);
        }
        public virtual bool UpdateSyncTag(IDataBase db, string orderId, int shopID, int issync)
        {
            // This overload sets issync to the given value and always resets isCancel to 0, for
            // example to put an order back in the queue with issync 0.
            var strSql = @"update RaldalinNewOrder set issync=@issync,isCancel=0 where orderID=@orderID and shopID=@shopID";
            db.AddInParam("orderID", orderId);
            db.AddInParam("shopID", shopID);
            db.AddInParam("issync", issync);
            return db.ExecSQL(strSql);
        }
        /// <summary>
        /// 修改错误信息
        /// </summary>
        public virtual bool UpdateSyncMessage(IDataBase db, string message, string orderId, string erpOrderNo, int shopID, int isCancel = -1)
        {

            // Reads the current failure count first, because it picks how far NextSyncTime is
            // pushed into the future.
            db.AddInParam("orderID", orderId);
            db.AddInParam("shopID", shopID);
            int faileCount = db.GetInt32("select faileCount from RaldalinNewOrder where orderID=@orderID and shopID=@shopID");
            DateTime nextSyncTime = DateTime.Now;
            // Back-off by previous failures: 0 gives +30 minutes, 1 gives +2 hours, 2 gives +5
            // hours, 3 gives +10 hours and 4 gives +24 hours. Any other count leaves nextSyncTime
            // at the current time.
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
            // The stored count is the old value plus one. For example, an order that had failed
            // twice is saved with faileCount 3 and retried after 5 hours.
            faileCount++;
            // The new message is put in front of the old one with a space between them, and the
            // result is cast to VARCHAR(500), so the oldest text is cut off once the total passes
            // 500 characters.
            var strSql = @"update RaldalinNewOrder set [message]=CAST(@message+' '+ISNULL([message],'') AS VARCHAR(500)),isCancel=@isCancel,faileCount=@faileCount,NextSyncTime=@NextSyncTime where orderID=@orderID and shopID=@shopID and erpOrderNo=@erpOrderNo";
            db.AddInParam("orderID", orderId);
            db.AddInParam("shopID", shopID);
            db.AddInParam("message", message);
            db.AddInParam("erpOrderNo", erpOrderNo);
            db.AddInParam("isCancel", isCancel);
            db.AddInParam("faileCount", faileCount);
            db.AddInParam("NextSyncTime", nextSyncTime);
            return db.ExecSQL(strSql);
        }

        /// <summary>
        /// 修改信息
        /// </summary>
        public virtual bool UpdateMessage(IDataBase db, string message, string orderId, string erpOrderNo, int shopID)
        {
            db.AddInParam("orderID", orderId);
            db.AddInParam("shopID", shopID);
            // Prepends to the message like UpdateSyncMessage, but leaves faileCount, isCancel and
            // NextSyncTime as they are.
            var strSql = @"update RaldalinNewOrder set [message]=CAST(@message+' '+ISNULL([message],'') AS VARCHAR(500)) where orderID=@orderID and shopID=@shopID and erpOrderNo=@erpOrderNo";
            db.AddInParam("orderID", orderId);
            db.AddInParam("shopID", shopID);
            db.AddInParam("message", message);
            db.AddInParam("erpOrderNo", erpOrderNo);
            return db.ExecSQL(strSql);
        }
        /// <summary>
        /// 修改同步支付状态，同时添加msg
        /// </summary>
        /// <param name="message"></param>
        /// <param name="orderId"></param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public virtual bool UpdateSyncPaySate(IDataBase db, string message, string orderId, int shopID, EnumOrderSyncPayState orderSyncPayState)
        {
            // Records the payment-sync state as its enum integer and prepends the message. The
            // update matches on shop and order only, not the ERP number.
            var strSql = @"update RaldalinNewOrder set [message]=CAST(@message+' '+ISNULL([message],'') AS VARCHAR(500)),
                       SyncPayState=@SyncPayState
                where orderID=@orderID and shopID=@shopID";
            db.AddInParam("orderID", orderId);
            db.AddInParam("shopID", shopID);
            db.AddInParam("message", message);
            db.AddInParam("SyncPayState", (int)orderSyncPayState);
            return db.ExecSQL(strSql);
        }
        public virtual bool UpdateSyncOrderStopOutStorage(IDataBase db, int shopID, string orderId, EnumSyncOrderStopOutStorage syncOrderStopOutStorage, string message)
        {
            string sql = null;
            // For the shipment-void state, the message is replaced rather than prepended, and the
            // order is also marked synced with isCancel set to -1.
            if (syncOrderStopOutStorage == EnumSyncOrderStopOutStorage.发货作废)
            {
                sql = @"update RaldalinNewOrder set 
                        [message]=@message,
                        SyncOrderStopOutStorage=@SyncOrderStopOutStorage
                        ,[issync]=1,[isCancel]=-1
                where orderID=@orderID and shopID=@shopID";
                db.AddInParam("orderID", orderId);
                db.AddInParam("shopID", shopID);
                db.AddInParam("message", message);
                db.AddInParam("SyncOrderStopOutStorage", (int)syncOrderStopOutStorage);//同步作废状态
            }
            else
            {
                // Every other state only records the new state and prepends the message, leaving
                // issync and isCancel unchanged.
                sql = @"update RaldalinNewOrder set 
                        [message]=CAST(@message+' '+ISNULL([message],'') AS VARCHAR(500)),
                        SyncOrderStopOutStorage=@SyncOrderStopOutStorage
                where orderID=@orderID and shopID=@shopID";
                db.AddInParam("orderID", orderId);
                db.AddInParam("shopID", shopID);
                db.AddInParam("message", message);
                db.AddInParam("SyncOrderStopOutStorage", (int)syncOrderStopOutStorage);
            }
            return db.ExecSQL(sql);
        }
        public virtual bool ResetOrderReback(IDataBase db, int shopID)
        {
            // For one shop, clears the message and sets isCancel back to 0 on orders still
            // unsynced but flagged -1, so they return to the normal queue.
            var sql = @"update RaldalinNewOrder set [message]='',isCancel=0 where shopID=@shopID and issync=0 and isCancel=-1";
            db.AddInParam("shopID", shopID);
            return db.ExecSQL(sql);
        }
        public virtual bool UpdateSyncQty(IDataBase db, string orderId, int shopId, Dictionary<string, string> items)
        {
            // An empty or null item map changes nothing and returns true without touching the
            // database.
            if (items == null || items.Count == 0)
            {
                return true;
            }
            // {0} is replaced by the item index, so each item gets its own parameter names. With
            // two items, the statements use @qty0/@itemID0 and @qty1/@itemID1.
            var sql = @"update RaldalinNewOrderItems set  erpqty=erpqty+@qty{0} where itemID=@itemID{0} and orderID=@orderID and shopID=@shopID;";
            StringBuilder strSql = new StringBuilder();
            var index = 0;
            foreach (var item in items)
            {
                // Each item appends one update statement that adds its quantity to erpqty. All the
                // statements run in a single batch.
                strSql.AppendFormat(sql, index);
                // A quantity string that ToDecimalIfNull cannot turn into a number is added as 0.
                db.AddInParam("qty" + index, item.Value.ToDecimalIfNull(0));
                db.AddInParam("itemID" + index, item.Key);
                index++;
            }
            // After the increments, the order is marked synced only when no line still has erpqty
            // below qty. A partly delivered order stays unsynced.
            strSql.Append(@"
                update RaldalinNewOrder set issync=1,isCancel=-1 where orderID=@orderID and shopID=@shopID
                and NOT EXISTS(select Id from  RaldalinNewOrderItems where  erpqty<qty and OrderId=@orderID and ShopId=@shopID);");
            db.AddInParam("orderID", orderId);
            db.AddInParam("shopID", shopId);
            return db.ExecSQL(strSql.ToString());
        }
        /// <summary>
        /// 获取已下载未同步订单列表
        /// </summary>
        public virtual List<RaldalinNewOrder> GetList(IDataBase db, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            // Builds a paged query through the db helper's select builder instead of raw SQL,
            // keyed on p.ID.
            db.AddSelect("RaldalinNewOrder p ", "p.ID");
            db.ColumnNames = " p.ID,p.orderID,p.userCode,p.erpOrderNo,p.userName,p.itemsQty,p.finalFee,p.dlyFee,p.issync,p.parentID,p.parentOrderId,p.createTime,p.updateTime,p.storageID";
            // Filters are applied only for keys present in param, so an empty dictionary returns
            // every order in pages.
            if (param.ContainsKey("sync"))
            {
                db.AddInWhere("p.issync", param["sync"]);
            }
            if (param.ContainsKey("parentOrderId"))
            {
                db.AddInWhere("p.parentOrderId", param["parentOrderId"]);
            }
            db.PageSize = pageSize;
            // Sorting by ID descending puts the most recently inserted rows first on page 1.
            db.SortColumnNames = "p.Id desc";
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinNewOrder>();
        }
        /// <summary>
        /// 取消订单
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public virtual bool UpdateCancel(IDataBase db, RaldalinNewOrder model)
        {
            // isCancel 1 marks a cancelled order, which is what IsCancel checks, and updateTime is
            // set by the database clock.
            var strSql = @"update RaldalinNewOrder set isCancel=1,updateTime=getdate()  where shopId=@shopid and orderId=@orderId";
            db.AddInParam("shopid", model.shopID);
            db.AddInParam("orderId", model.orderID);
            return db.ExecSQL(strSql);
        }

        /// <summary>
        /// 是否取消需要处理订单
        /// </summary>
        /// <param name="orderId"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public virtual bool IsCancel(IDataBase db, string orderId, int shopId)
        {
            StringBuilder strSql = new StringBuilder();
            db.AddInParam("orderID", orderId);
            db.AddInParam("shopID", shopId);
            // Only rows with isCancel exactly 1 count. The -1 and 0 states return false.
            strSql.Append(" select count(0) from  RaldalinNewOrder where shopID=@shopID and orderID=@orderID and isCancel=1");
            object obj = db.ExecSQLReturnObj(strSql.ToString());
            if (obj == null)
            {
                return false;
            }
            else
            {
                return Convert.ToInt32(obj) > 0;
            }
        }
        /// <summary>
        /// 删除已经取消订单
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public virtual bool DelCancel(IDataBase db, RaldalinNewOrder model)
        {
            // Removes the order, its lines and its log rows in one batch, all matched by shop and
            // order id.
            var strSql = @"delete from  RaldalinNewOrder  where shopId=@shopid and orderId=@orderId;
                           delete from  RaldalinNewOrderItems  where shopId=@shopid and orderId=@orderId;
                           delete from  RALDALINOrderLog  where shopId=@shopid and orderId=@orderId;
                        ";
            db.AddInParam("shopid", model.shopID);
            db.AddInParam("orderId", model.orderID);
            return db.ExecSQL(strSql);
        }


        /// <summary>
        /// 修改采购单是否新增成功
        /// </summary>
        /// <param name="orderId"></param>
        /// <param name="succese"></param>
        /// <returns></returns>
        public virtual bool UpdateImportBuyBillRelationByOrderId(IDataBase db, int shopId, string orderId, string erpBuyBillNo, bool succese = false)
        {
            try
            {
                // A null or empty orderId returns false before any query runs.
                if (string.IsNullOrEmpty(orderId))
                {
                    return false;
                }
                // This existence check and the update below match orderId and shopID.
                var sql = @"SELECT * FROM RaldalinNewOrder q where q.orderId=@orderId and q.shopID=@shopID";
                db.AddInParam("orderId", orderId);
                db.AddInParam("shopID", shopId);
                // When no matching order row exists, false is returned without running the update.
                if (db.GetDataRow(sql) == null)
                {
                    return false;
                }
                // Stores the boolean result of adding the purchase bill and the ERP purchase bill
                // number on the order.
                sql = @"update RaldalinNewOrder set IsAddBuyBill=@succese,ErpBuyBillNo=@ErpBuyBillNo where orderId=@orderId and shopID=@shopID";
                db.AddInParam("orderId", orderId);
                db.AddInParam("shopID", shopId);
                db.AddInParam("succese", succese);
                db.AddInParam("ErpBuyBillNo", erpBuyBillNo);
                return db.ExecSQL(sql);
            }
            catch (Exception)
            {
                // Any exception from the lookup or the update is swallowed and reported as false.
                return false;
            }
        }
        /// <summary>
        /// 获取同步回配失败数
        /// </summary>
        /// <returns></returns>
        public virtual int GetUnCallBackCount(IDataBase db, int shopId)
        {
            // A null db is replaced by the database for this shop, looked up by the shop id as a
            // string.
            if (db == null)
            {
                db = DataBaseHelper.GetDB(shopId.ToString());
            }
            // Counts orders with a log entry of status 1 for the same order and ERP number that
            // are still neither synced (issync not 1) nor cancelled (isCancel not 1).
            var sql = string.Format(@"select count(0) as num from RaldalinNewOrder a
                        inner join  RALDALINOrderLog p on  a.orderID=p.orderID and a.erpOrderNo=p.ErpOrderId
                        where p.status=1 and  a.issync<>1 and a.isCancel<>1 and a.shopId ={0}", shopId);
            return db.GetInt32(sql);
        }
        public virtual bool AddOrderM2CallBack(IDataBase db, int shopId, string orderId, DataTable dt)
        {
            if (db == null)
            {
                db = DataBaseHelper.GetDB(shopId.ToString());
            }
            // A missing or empty table counts as success, and nothing is inserted.
            if (dt == null || dt.Rows == null || dt.Rows.Count == 0)
            {
                return true;
            }
            // A table without an ErpOrderId column is also treated as success with nothing to
            // insert.
            if (!dt.Columns.Contains("ErpOrderId"))
            {
                return true;
            }
            // Grouping by ErpOrderId removes duplicates, so three rows sharing one ERP id lead to
            // a single insert attempt.
            dt.AsEnumerable().GroupBy(t => new { erporderId = t.Field<string>("ErpOrderId") }).Select(m => new { erporderId = m.Key.erporderId }).ToList().ForEach(q =>
            {
                var erporderId = q.erporderId;
                // The insert goes through only when no row with the same ERP number and shop
                // exists, so repeated callbacks do not create duplicates.
                var sql1 = @"insert into RaldalinOrderM2CallBack(OrderId,ErpOrderNo,shopId) 
                    select * from (select @OrderId as OrderId, @ErpOrderNo as ErpOrderNo, @shopId as shopId)a
                    where not EXISTS(select Id from RaldalinOrderM2CallBack where ErpOrderNo = @ErpOrderNo and shopId =@shopId)";
                db.AddInParam("OrderId", orderId);
                db.AddInParam("ErpOrderNo", erporderId);
                db.AddInParam("shopId", shopId.ToString());
                db.ExecSQL(sql1);
            });
            // Returns true no matter what the individual ExecSQL calls return.
            return true;
        }
        /// <summary>
        /// 重置失败的订单
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public virtual bool ResetReBackFail(IDataBase db, int shopId)
        {
            // Three resets for one shop: failed orders (isCancel -1, issync 0) get a cleared
            // failure count and are released, failed pay syncs go back to 否, and failed
            // shipment-void syncs go back to 否. NextSyncTime is set to now so each is eligible at
            // once.
            var sql = string.Format(@"update RaldalinNewOrder set issync=0,isCancel=0,faileCount=0,NextSyncTime=GETDATE() where isCancel=-1 AND issync=0 AND  shopID=@shopID;
                            update RaldalinNewOrder set SyncPayState={0},NextSyncTime=GETDATE() where SyncPayState={1} AND  shopID=@shopID;
                            update RaldalinNewOrder set SyncOrderStopOutStorage={2},NextSyncTime=GETDATE() where SyncOrderStopOutStorage={3} AND  shopID=@shopID;
", (int)EnumOrderSyncPayState.否, (int)EnumOrderSyncPayState.发生失败, (int)EnumSyncOrderStopOutStorage.否, (int)EnumSyncOrderStopOutStorage.发生失败);
            db.AddInParam("shopID", shopId);
            return db.ExecSQL(sql);
        }


        /// <summary>
        /// The log is kept here. A log entry with status 1 and an original order can later let
        /// RepairRaldalinNeworder rebuild this order.
        /// </summary>
        public virtual bool Delete(IDataBase db, int shopId, string orderID)
        {
            string sql = @"delete from RaldalinNewOrder where orderID=@orderID and  shopID=@shopID;
                 delete from RaldalinNewOrderItems where orderID=@orderID and  shopID=@shopID;
                ";
            db.AddInParam("orderID", orderID);
            db.AddInParam("shopID", shopId);
            return db.ExecSQL(sql);
        }

        public virtual bool DeleteRelations(IDataBase db, int shopId, string orderID)
        {
            // Same as Delete, but also removes the log rows, so RepairRaldalinNeworder can no
            // longer rebuild the order.
            string sql = @"delete from RaldalinNewOrder where orderID=@orderID and  shopID=@shopID;
                 delete from RaldalinNewOrderItems where orderID=@orderID and  shopID=@shopID;
                 delete from RALDALINOrderLog where orderID=@orderID and  shopID=@shopID;
                ";
            db.AddInParam("orderID", orderID);
            db.AddInParam("shopID", shopId);
            return db.ExecSQL(sql);
        }

        public virtual bool DeleteDeleteOldOrder(IDataBase db, int shopId, DateTime deadTime)
        {
            // Collects the ids of this shop's orders whose updateTime is before deadTime, with the
            // time formatted as text into the SQL.
            var sql = string.Format(@"select orderID from RaldalinNewOrder where shopID={0} and updateTime<'{1}'", shopId, deadTime.ToString("yyyy-MM-dd HH:mm:ss"));
            var list = db.GetDataTable(sql).ToStringList("orderID", false);
            if (list != null && list.Count > 0)
            {
                // More than 1000 ids are deleted in pages of 1000, so each statement carries at
                // most 1000 id parameters.
                if (list.Count > 1000)//分批处理
                {
                    var n = 1;
                    var pageSzie = 1000;
                    while (true)
                    {
                        // Page n takes ids from (n-1)*1000. For example, 2500 ids give pages of
                        // 1000, 1000 and 500, and the fourth page is empty and ends the loop.
                        var pageList = list.Skip((n - 1) * pageSzie).Take(pageSzie).ToList();
                        if (pageList == null || !pageList.Any())
                        {
                            break;
                        }
                        var pageIds = AddInListParams(db, "orderID", pageList);
                        // Item rows are deleted before their order rows in each batch, so no order
                        // row is left deleted while its items are still present.
                        var s = string.Format(@"
                            delete from RaldalinNewOrderItems where shopID={0} and orderID in ({1});
                            delete from RaldalinNewOrder where shopID={2} and orderID in ({3});
                        ", shopId, pageIds, shopId, pageIds);
                        db.ExecSQL(s);
                        n++;
                    }
                }
                else
                {

                    var listIds = AddInListParams(db, "orderID", list);
                    var s = string.Format(@"
                            delete from RaldalinNewOrderItems where shopID={0} and orderID in ({1});
                            delete from RaldalinNewOrder where shopID={2} and orderID in ({3});
                        ", shopId, listIds, shopId, listIds);
                    db.ExecSQL(s);
                }
            }
           
            // Also purges job batches, logs, full job batches and original orders older than
            // deadTime. Operation-log rows with the UpdateUpdateOriginalChange keyword are purged
            // on a fixed 15-day cutoff instead.
            sql = string.Format(@"
                delete from RaldalinOrderJobbatch where shopID={0} and BeginTime < '{1}';
                delete from RALDALINOrderLog where shopID={2} and updateTime < '{3}';
                delete from RaldalinOrderFullJobbatch where shopID={4} and BeginTime < '{5}';
                delete from RaldalinOriginalOrder where shopID={6} and BillupdateTime < '{7}';
                delete from RaldalinOperationlog where shopID={8} and createTime < '{9}' and keyword='UpdateUpdateOriginalChange';
            ", shopId, deadTime.ToString("yyyy-MM-dd HH:mm:ss"), shopId, deadTime.ToString("yyyy-MM-dd HH:mm:ss"),
            shopId, deadTime.ToString("yyyy-MM-dd HH:mm:ss"), shopId, deadTime.ToString("yyyy-MM-dd HH:mm:ss"), shopId, DateTime.Now.AddDays(-15).ToString("yyyy-MM-dd HH:mm:ss"));
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Registers each value as its own parameter and returns the comma-separated parameter
        /// names for use inside an IN (...) clause.
        /// </summary>
        private static string AddInListParams(IDataBase db, string prefix, List<string> values)
        {
            if (values == null || values.Count == 0)
            {
                // An empty or null list yields the literal NULL, and IN (NULL) matches no rows, so
                // the query returns nothing instead of failing to parse.
                return "NULL";
            }
            var names = new List<string>();
            for (int i = 0; i < values.Count; i++)
            {
                db.AddInParam(prefix + "_in" + i, values[i]);
                names.Add("@" + prefix + "_in" + i);
            }
            // For prefix orderID and values A and B, this returns "@orderID_in0,@orderID_in1"
            // after adding both parameters.
            return string.Join(",", names.ToArray());
        }

        public virtual List<RaldalinNewOrder> GetListByparentOrderId(IDataBase db, int shopId, string parentOrderId)
        {
            // Returns the child orders that share a parent order id, with only the listed columns
            // filled in.
            var sql = @"
               select 
                   orderID,erpOrderNo,userName,shopId,parentOrderId,ErpBuyBillNo,IsAddBuyBill
               from RaldalinNewOrder where parentOrderId=@parentOrderId;
               ";
            db.AddInParam("parentOrderId", parentOrderId);
            return db.GetEntityList<RaldalinNewOrder>(sql);
        }

        /// <summary>        /// 通过erpBillNo获取订单        /// </summary>
        public virtual RaldalinNewOrder GetRaldalinNewOrderByErpNo(IDataBase db, int shopId, string erpOrderNo)
        {
            // Tries to find the order through two ERP tables, DlyndxOrder and Dlyndx. The outbound
            // record must match on the ERP or third-party number, the ERP bill must have draft 2,
            // and IsSync must be above 0. The order's erpOrderNo can match either NUMBER or
            // UserDefined03. UNION ALL can return up to two rows, and ToEntity builds the single
            // result.
            string sql = @"select top 1 a.* from RaldalinNewOrder  a
inner join DlyndxOrder b on a.erpOrderNo=b.NUMBER or a.erpOrderNo=b.UserDefined03
inner join RaldalinUpOutOrder c on c.ErpOrderNo=b.NUMBER where (c.ErpOrderNo=@ErpOrderNo or c.ThirdOrderNo=@ErpOrderNo) and c.shopId=@ShopId and b.draft=2 and c.IsSync>0
union ALL
select top 1 a.* from RaldalinNewOrder  a
inner join Dlyndx b on a.erpOrderNo=b.NUMBER or a.erpOrderNo=b.UserDefined03 
inner join RaldalinUpOutOrder c on c.ErpOrderNo=b.NUMBER where (c.ErpOrderNo=@ErpOrderNo or c.ThirdOrderNo=@ErpOrderNo) and c.shopId=@ShopId and b.draft=2 and c.IsSync>0";
            db.AddInParam("ShopId", shopId);
            db.AddInParam("ErpOrderNo", erpOrderNo);
            return db.GetDataTable(sql).ToEntity<RaldalinNewOrder>();
        }
        /// <summary>
        /// 获取未同步的订单关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public virtual List<RALDALINOrderLog> GetUnSyncRaldalinNewOrder(IDataBase db, int shopID)
        {
            // Returns status-1 log entries for this shop's unsynced orders created in the last 15
            // days whose items all still have erpQty 0, which the HAVING max(erpQty)=0 clause
            // checks.
            var sql = string.Format(@" select * from RALDALINOrderLog WHERE orderid in (select oi.orderID From RaldalinNewOrder o
                join RaldalinNewOrderItems oi on o.orderid=oi.orderID and o.shopid=oi.shopid
                where o.shopid={0}  and  DateDiff(dd,o.createTime,getdate())<=15  and o.issync=0
                GROUP BY oi.orderID,ErpOrderNo
                having max(oi.erpQty)=0) and status=1 and shopid={1} ", shopID, shopID);
            return db.GetDataTable(sql).ToEntitiyList<RALDALINOrderLog>();
        }

        //订单数据修复
        public virtual bool RepairRaldalinNewOrderList(IDataBase db, RaldalinConfig cfg)

        {
            // Runs the repair with an empty table prefix, so it works on the current database's
            // tables.
            RepairRaldalinNeworder(db, cfg, "");//线上修复

            return true;
        }

        protected void RepairRaldalinNeworder(IDataBase db, RaldalinConfig cfg, string dbName)
        {
            // Finds log entries with status 1 from the last 60 days that have an original order
            // but no RaldalinNewOrder row with the same shop, order and ERP number. dbName is put in
            // front of every table name, and an empty dbName uses the current database.
            var sql = @"select l.ErpOrderId ErpOrderNo, ori.OriginalInfo from " + dbName + @"RALDALINOrderLog l with(nolock)
join " + dbName + @"RaldalinOriginalOrder ori  with(nolock) on l.shopID=ori.shopId and l.OrderId=ori.orderID
left join " + dbName + @"RaldalinNewOrder o  with(nolock) on o.shopID=l.shopID and l.OrderId=o.orderID and l.ErpOrderId=o.erpOrderNo
where l.shopID =@ShopId and  l.status=1 
and datediff(dd,l.createTime,GETDATE())<=60 
and o.ID is NULL  ";
            db.AddInParam("ShopId", cfg.shopID);

            // Each row carries only the log's ERP number and the original JSON. The JSON is parsed
            // below to rebuild the full order.
            var list = db.GetDataTable(sql).ToEntitiyList<RaldalinNewOrder>();
            if (list == null || list.Count == 0)
            {
                return;
            }
            foreach (var q in list)
            {
                // OriginalInfo is parsed as an OrderIndexResult. The order and its items are
                // rebuilt from the fields of that object.
                var temp = q.OriginalInfo.ParseFormJson<OrderIndexResult>();
                var order = new RaldalinNewOrder()
                {
                    createTime = DateTime.Now,
                    issync = 0,
                    orderID = temp.orderID,
                    itemsQty = temp.itemsQty.ToInt(),
                    storageID = "",
                    parentID = "",
                    parentOrderId = temp.ParentOrderId,
                    AssignId = temp.AssignId,//分配单号
                    BillType=0,
                    BillTypeName="-"       //业务类型
                    
                };
                // dataVersion is the 32-character MD5 of the parsed object serialized back to
                // JSON, so a later change to the source order gives a different hash.
                order.dataVersion = EncryptHelper.MD5By32(temp.GetJsonByObj());
                // An unknown trade status falls back to 未分配.
                var tradeStatus = temp.tradeStatus.ToEnum(OrderTradeStatusEnum.未分配);
                if (tradeStatus == OrderTradeStatusEnum.已发货 || tradeStatus == OrderTradeStatusEnum.已完成)
                {
                    order.issync = 1;
                }
                order.createTime = temp.createTime.ToDateTimeIfNull(DateTime.Now);
                order.updateTime = temp.modifyTime.ToDateTimeIfNull(DateTime.Now);
                order.userCode = temp.userCode;
                order.userName = temp.userName;
                order.finalFee = temp.finalFee.ToDecimalIfNull(0);
                order.dlyFee = temp.dlyFee.ToDecimalIfNull(0);
                order.shopID = cfg.shopID;
                // Only a payStatus of exactly "1" counts as paid. Any other value, including null,
                // maps to 否.
                order.SyncPayState = temp.payStatus == "1" ? (int)EnumOrderSyncPayState.是 : (int)EnumOrderSyncPayState.否;
                order.message = temp.IsSupplierIdDeliver == "1" ? "供应商自发订单" : "";
                var isAddBuill = EnumOrderIsAddBuyBill.表示此为不存在用不处理;
                //供应商自发订单
                var isStoreSendOrderAddBuyBill = false;
                // The extension flag is found by a case-insensitive match on its keyword and
                // counts only when its value converts to true.
                isStoreSendOrderAddBuyBill = cfg.ExtInfo != null
                    && cfg.ExtInfo.Find(x => x.KeyWord.ToLower() == EnumIdentification.暖贝实体店自发单生成采购单.ToString().ToLower()
                   && x.KeyValue.ToBoolean(false)) != null;
                // The purchase-bill flag is set to 否, meaning a bill is still to be added, only
                // when the order has a real supplier id (not empty and not "0") and the flag above
                // is on.
                if ((!string.IsNullOrEmpty(temp.SupplierId) && temp.SupplierId != "0") && isStoreSendOrderAddBuyBill)
                {
                    isAddBuill = EnumOrderIsAddBuyBill.否;

                }

                order.IsAddBuyBill = (int)isAddBuill;

                // The ERP number comes from the log row, not from the JSON, so the rebuilt row
                // matches the log on shop, order and ERP number.
                order.ErpOrderNo = q.ErpOrderNo;
                if (!string.IsNullOrEmpty(temp.ParentOrderId))
                {
                    order.parentOrderId = temp.ParentOrderId;
                }
                // Add does its own duplicate check on shop, order and ERP number. Its return value
                // is not checked, so the items below are processed even when Add returned -1000.
                this.Add(db, order, 0);
                for (int i = 0, flength = temp.orderItems.Count; i < flength; i++)
                {
                    var item = new RaldalinNewOrderItems();
                    item.orderID = temp.orderID;
                    item.itemID = temp.orderItems[i].orderItemID;
                    item.total = temp.orderItems[i].total.ToDecimalIfNull(0);
                    item.qty = temp.orderItems[i].qty.ToDecimalIfNull(0);
                    item.price = temp.orderItems[i].price.ToDecimalIfNull(0);
                    item.productName = temp.orderItems[i].productName;
                    item.productNo = temp.orderItems[i].productNo;
                    item.goodsID = temp.orderItems[i].skuId;
                    item.goodsType = temp.orderItems[i].productType.ToInt();
                    item.goodsOwnerID = temp.orderItems[i].skuOwnerID.ToInt();
                    item.shopID = order.shopID;
                    // Before each line is inserted, a lookup by shop, order and item id checks
                    // whether it already exists, so running the repair again does not duplicate
                    // lines.
                    db.AddInParam("shopID", cfg.shopID);
                    db.AddInParam("orderID", temp.orderID);
                    db.AddInParam("itemID", item.itemID);
                    if (!db.GetBoolean(string.Format("select 1 from {0}RaldalinNewOrderItems where shopid=@shopID and orderid=@orderID and itemid=@itemID;", dbName)))
                    {
                        StringBuilder strSql = new StringBuilder();
                        strSql.Append("insert into " + dbName + "RaldalinNewOrderItems(");
                        strSql.Append("orderID,itemID,productNo,productName,qty,price,total,goodsID,goodsType,goodsOwnerID,shopID)");
                        strSql.Append(" values (");
                        strSql.Append("@orderID,@itemID,@productNo,@productName,@qty,@price,@total,@goodsID,@goodsType,@goodsOwnerID,@shopID)");
                        // The identity select follows the same insert pattern as Add, but the
                        // returned value is not used here.
                        strSql.Append(";select @@IDENTITY");

                        db.AddInParam("orderID", item.orderID);
                        db.AddInParam("itemID", item.itemID);
                        db.AddInParam("productNo", item.productNo);
                        db.AddInParam("productName", item.productName);
                        db.AddInParam("qty", item.qty);
                        db.AddInParam("price", item.price);
                        db.AddInParam("total", item.total);
                        db.AddInParam("goodsID", item.goodsID);
                        db.AddInParam("goodsType", item.goodsType);
                        db.AddInParam("goodsOwnerID", item.goodsOwnerID);
                        db.AddInParam("shopID", item.shopID);

                        db.ExecSQLReturnObj(strSql.ToString());
                    }
                }
            }
        }
    }
}
