/*
 * Reads and writes order rows for a shop in the RaldalinNewOrder table and its related tables
 * (items, order log, M2 callback, job batches) through an IDataBase passed in by the caller. Each
 * method binds its values as named parameters on the db object and then runs one SQL batch on that
 * same instance. Order state moves through the issync, isCancel, SyncPayState and
 * SyncOrderStopOutStorage columns. Add starts issync at the caller's value, the update methods
 * record success (issync=1, isCancel=-1), cancellation (isCancel=1) or failure states, and
 * ResetReBackFail moves failed rows back to a retryable state. The list lookups share
 * AddInListParams to build IN clauses from indexed parameters.
 */
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.Business.Sync.RALDALIN.Independent
{
    /// <summary>
    /// Queries name the raldalin_sys_data database explicitly with the .. default-schema shorthand.
    /// </summary>
    public class RaldalinOrderDal : RALDALIN.InterFace.RaldalinOrderDal
    {
        /// <summary>
        /// Inserts one order header and returns -1000 for a duplicate, the new identity on success,
        /// or 0 when the query returned nothing.
        /// </summary>
        public override int Add(IDataBase db, RaldalinNewOrder model, int isSync = 0)
        {
            //数据过滤，不允许重复保存订单
            if(exists(db, model))
            {
                // -1000 cannot be mistaken for a real identity or for the 0 result; an order whose
                // ErpOrderNo differs is not treated as a duplicate.
                return -1000;
            }
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into raldalin_sys_data..RaldalinNewOrder(");
            strSql.Append("orderID,erpOrderNo,userCode,userName,itemsQty,finalFee,dlyFee,issync,parentID,createTime,updateTime,storageID,shopID,parentOrderId,AssignId,SyncPayState,IsAddBuyBill,message)");
            strSql.Append(" values (");
            strSql.Append("@orderID,@erpOrderNo,@userCode,@userName,@itemsQty,@finalFee,@dlyFee,@issync,@parentID,@createTime,@updateTime,@storageID,@shopID,@parentOrderId,@AssignId,@SyncPayState,@IsAddBuyBill,@message)");
            strSql.Append(";select @@IDENTITY");
            db.AddInParam("orderID", model.orderID);
            db.AddInParam("userCode", model.userCode);
            db.AddInParam("erpOrderNo", model.ErpOrderNo);
            db.AddInParam("userName", model.userName);
            db.AddInParam("itemsQty", model.itemsQty);
            db.AddInParam("finalFee", model.finalFee);
            db.AddInParam("dlyFee", model.dlyFee);
            // issync comes from the optional argument (default 0), not from the model.
            db.AddInParam("issync", isSync);
            db.AddInParam("parentID", model.parentID);
            // Both timestamps use the application server's local clock, whereas UpdateCancel uses
            // the database's getdate().
            db.AddInParam("createTime", DateTime.Now);
            db.AddInParam("updateTime", DateTime.Now);
            db.AddInParam("storageID", model.storageID);
            db.AddInParam("shopID", model.shopID);
            db.AddInParam("parentOrderId", model.parentOrderId);
            db.AddInParam("AssignId", model.AssignId);
            db.AddInParam("SyncPayState", model.SyncPayState);
            db.AddInParam("IsAddBuyBill", model.IsAddBuyBill);
            db.AddInParam("message", model.message);
            object obj = db.ExecSQLReturnObj(strSql.ToString());
            // Same conversion as for the items table: null gives 0, otherwise the @@IDENTITY value
            // as int.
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
        /// 数据是否存在于RaldalinNewOrder
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public override bool exists(IDataBase db, RaldalinNewOrder model)
        {
            StringBuilder strSql = new StringBuilder();
            db.AddInParam("orderID", model.orderID);
            db.AddInParam("shopID", model.shopID);
            db.AddInParam("ErpOrderNo", model.ErpOrderNo);
            // All three keys must match, so a row with the same orderID and shop but a different
            // ERP number counts as absent.
            strSql.Append(" select count(0) from  raldalin_sys_data..RaldalinNewOrder where shopID=@shopID and orderID=@orderID and ErpOrderNo=@ErpOrderNo");

            object obj = db.ExecSQLReturnObj(strSql.ToString());
            if (obj == null)
            {
                return false;
            }
            else
            {
                // Any count above zero reports existence, including the case where several
                // matching rows already exist.
                return Convert.ToInt32(obj) > 0;
            }
        }
        /// <summary>
        /// 获取已存在的物流单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="orderIds"></param>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetExistsRaldalinNewOrder(IDataBase db, int shopId, List<string> orderIds)
        {
            // Only orderID and erpOrderNo are requested for the shop's orders whose ids are in the
            // list; an empty list yields IN (NULL), which selects no rows.
            string orderIdStr = AddInListParams(db, "orderID", orderIds);
            string strSql = $@"select a.orderID,a.erpOrderNo 
                            from raldalin_sys_data..RaldalinNewOrder a 
                            where  a.orderID in ({orderIdStr}) and a.shopID='{shopId}';";
            // Only the two selected columns come from the table, so callers should use no other
            // field of the returned entities.
            return db.GetDataTable(strSql).ToEntitiyList<RaldalinNewOrder>();
        }
        /// <summary>
        /// 查询已经存在的退单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="returnedOrderIds"></param>
        /// <returns></returns>
        public override List<RaldalinReturnedOrder> GetExistsRaldalinNewReturnedOrder(IDataBase db, int shopId, List<string> returnedOrderIds)
        {
            // Same IN-clause construction, keyed on returnedOrderID against the returned-order
            // table, reading returnedOrderID, orderID and erpReturnedOrderID.
            string orderIdStr = AddInListParams(db, "returnedOrderID", returnedOrderIds);
            string strSql = $@"select a.returnedOrderID,a.orderID,a.erpReturnedOrderID 
                            from raldalin_sys_data..RaldalinNewReturnedOrder a 
                            where  a.returnedOrderID in ({orderIdStr}) and a.shopID='{shopId}';";
            return db.GetDataTable(strSql).ToEntitiyList<RaldalinReturnedOrder>();
        }

        /// <summary>
        /// Looks up the shop's orders by ERP order number instead of platform order id and returns
        /// only orderID and erpOrderNo.
        /// </summary>
        public override List<RaldalinNewOrder> GetExistsRaldalinNewOrderByErpOrderNo(IDataBase db, int shopId, List<string> erpOrderNo)
        {
            string orderIdStr = AddInListParams(db, "erpOrderNo", erpOrderNo);
            string strSql = $@"select a.orderID,a.erpOrderNo 
                            from raldalin_sys_data..RaldalinNewOrder a 
                            where  a.erpOrderNo in ({orderIdStr}) and a.shopID='{shopId}';";
            return db.GetDataTable(strSql).ToEntitiyList<RaldalinNewOrder>();
        }

        /// <summary>
        /// 数据是否存在于RaldalinNewOrder
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public override int Count(IDataBase db, RaldalinNewOrder model)
        {
            StringBuilder strSql = new StringBuilder();
            db.AddInParam("orderID", model.orderID);
            db.AddInParam("shopID", model.shopID);
            // Unlike exists, this ignores ErpOrderNo and counts every row for the order in the
            // shop, so an order stored under two ERP numbers gives 2.
            strSql.Append(" select count(0) from  raldalin_sys_data..RaldalinNewOrder where shopID=@shopID and orderID=@orderID");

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
        /// Wraps the two keys in a model and delegates to the model-based Count.
        /// </summary>
        public override int Count(IDataBase db,int shopID, string orderId)
        {
            RaldalinNewOrder q = new RaldalinNewOrder
            {
                shopID = shopID,
                orderID = orderId
            };
            return this.Count(db, q);
        }
        /// <summary>
        /// 更新回仓通知状态
        /// </summary>
        public override bool UpdateSyncTag(IDataBase db, string orderId, int shopID)
        {
            // Marks the order as synced with issync=1 and isCancel=-1, the same pair that
            // UpdateSyncQty and the CancelSucceeded branch write.
            string strSql = @"update raldalin_sys_data..RaldalinNewOrder set issync=1,isCancel=-1 where orderID=@orderID and shopID=@shopID";
            db.AddInParam("orderID", orderId);
            db.AddInParam("shopID", shopID);
            return db.ExecSQL(strSql);
        }
        /// <summary>
        /// 更新通知状态和同步状态
        /// </summary>
        public override bool UpdateSyncTag(IDataBase db, string orderId, int shopID, int issync)
        {
            // Writes the caller's issync and sets isCancel to 0, whereas the overload above forces
            // issync=1 and isCancel=-1.
            string strSql = @"update raldalin_sys_data..RaldalinNewOrder set issync=@issync,isCancel=0 where orderID=@orderID and shopID=@shopID";
            db.AddInParam("orderID", orderId);
            db.AddInParam("shopID", shopID);
            db.AddInParam("issync", issync);
            return db.ExecSQL(strSql);
        }

        /// <summary>
        /// 更新同步信息
        /// </summary>
        public override bool UpdateSyncMessage(IDataBase db, string message, string orderId, string erpOrderNo, int shopID, int isCancel = -1)
        {
            // Overwrites message and sets isCancel (default -1). erpOrderNo must match too, so a
            // row of the same order with another ERP number is left untouched.
            string strSql = @"update raldalin_sys_data..RaldalinNewOrder set [message]=@message,isCancel=@isCancel where orderID=@orderID and shopID=@shopID and erpOrderNo=@erpOrderNo";
            db.AddInParam("orderID", orderId);
            db.AddInParam("shopID", shopID);
            db.AddInParam("message", message);
            db.AddInParam("erpOrderNo", erpOrderNo);
            db.AddInParam("isCancel", isCancel);
            return db.ExecSQL(strSql);
        }
        /// <summary>
        /// 更新同步信息（拼接message）
        /// </summary>
        public override bool UpdateSyncPaySate(IDataBase db, string message, string orderId, int shopID, EnumOrderSyncPayState orderSyncPayState)
        {
            // The new text is put in front of the old message with a space between, and the result
            // is cut to 500 characters. For example, 'paid' over 'sent' gives 'paid sent', and
            // 'paid' over NULL gives 'paid ' with a trailing space.
            string strSql = $@"update raldalin_sys_data..RaldalinNewOrder set [message]=CAST(@message+' '+ISNULL([message],'') AS VARCHAR(500)),
                       SyncPayState=@SyncPayState
                where orderID=@orderID and shopID=@shopID";
            db.AddInParam("orderID", orderId);
            db.AddInParam("shopID", shopID);
            db.AddInParam("message", message);
            db.AddInParam("SyncPayState", (int)orderSyncPayState);
            return db.ExecSQL(strSql);
        }
        /// <summary>
        /// 更新订单停止出仓同步状态
        /// </summary>
        public override bool UpdateSyncOrderStopOutStorage(IDataBase db, int shopID, string orderId, EnumSyncOrderStopOutStorage syncOrderStopOutStorage, string message)
        {
            string strSql = null;
            // CancelSucceeded replaces the message and marks the order synced (issync=1,
            // isCancel=-1), so it drops out of GetUnCallBackCount. Every other state only puts the
            // new text in front of the message history and records the state value.
            if (syncOrderStopOutStorage == EnumSyncOrderStopOutStorage.CancelSucceeded)
            {
                strSql = @"update raldalin_sys_data..RaldalinNewOrder set 
                        [message]=@message,
                        SyncOrderStopOutStorage=@SyncOrderStopOutStorage
                        ,[issync]=1,[isCancel]=-1
                where orderID=@orderID and shopID=@shopID";
                db.AddInParam("orderID", orderId);
                db.AddInParam("shopID", shopID);
                db.AddInParam("message", message);
                db.AddInParam("SyncOrderStopOutStorage", (int)syncOrderStopOutStorage);
            }
            else
            {
                strSql = $@"update raldalin_sys_data..RaldalinNewOrder set 
                        [message]=CAST(@message+' '+ISNULL([message],'') AS VARCHAR(500)),
                        SyncOrderStopOutStorage=@SyncOrderStopOutStorage
                where orderID=@orderID and shopID=@shopID";
                db.AddInParam("orderID", orderId);
                db.AddInParam("shopID", shopID);
                db.AddInParam("message", message);
                db.AddInParam("SyncOrderStopOutStorage", (int)syncOrderStopOutStorage);
            }
            return db.ExecSQL(strSql);
        }

        /// <summary>
        /// items maps an itemID to a quantity string to add to erpqty; a null or empty map returns
        /// true without touching the database.
        /// </summary>
        public override bool UpdateSyncQty(IDataBase db, string orderId, int shopId, Dictionary<string, string> items)
        {
            if (items == null || items.Count == 0)
            {
                return true;
            }
            // {0} is replaced by a running index so each item gets its own parameter pair. The
            // quantity string is cast to DECIMAL(18,4) in SQL, so a value that does not convert
            // makes the statement fail.
            string item = @"update raldalin_sys_data..RaldalinNewOrderItems set  erpqty=erpqty+CAST(@erpqty{0} AS DECIMAL(18,4)) where itemID=@itemID{0} and orderID=@orderID and shopID=@shopID;";
            StringBuilder str = new StringBuilder();
            int index = 0;
            foreach (var goods in items)
            {
                // For two entries this produces statements using @erpqty0/@itemID0 and
                // @erpqty1/@itemID1.
                str.AppendFormat(item, index);
                db.AddInParam("erpqty" + index, goods.Value);
                db.AddInParam("itemID" + index, goods.Key);
                index++;
            }
            // Appended after the item updates so it sees the new quantities. The header is marked
            // synced only when no item of the order still has erpqty below qty; for example, qty 5
            // with erpqty 3 plus an added 2 qualifies, but 3 alone does not.
            str.Append(@"
                update raldalin_sys_data..RaldalinNewOrder set issync=1,isCancel=-1 where orderID=@orderID and shopID=@shopID
                and NOT EXISTS(select Id from  raldalin_sys_data..RaldalinNewOrderItems where  erpqty<qty and OrderId=@orderID and ShopId=@shopID);");
            // orderID and shopID are bound once and shared by every statement in the batch.
            db.AddInParam("orderID", orderId);
            db.AddInParam("shopID", shopId);
            return db.ExecSQL(str.ToString());
        }
        /// <summary>
        /// 查询未同步出仓的订单
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetList(IDataBase db, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            // The p.issync filter works only when the caller's map has a "sync" key; otherwise every
            // row is paged.
            db.AddSelect($"raldalin_sys_data..RaldalinNewOrder p ", "p.ID");
            // Only these header columns are read. ColumnNames, PageSize and the sort must be set
            // on db before GetResultToTable runs the paged query, which returns the newest
            // identities first and fills rowCount and pageCount.
            db.ColumnNames = " p.ID,p.orderID,p.userCode,p.erpOrderNo,p.userName,p.itemsQty,p.finalFee,p.dlyFee,p.issync,p.parentID,p.createTime,p.updateTime,p.storageID";
            if (param.ContainsKey("sync"))
            {
                db.AddInWhere("p.issync", param["sync"]);
            }
            db.PageSize = pageSize;
            db.SortColumnNames = "p.Id desc";
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinNewOrder>();
        }

        public override bool UpdateCancel(IDataBase db, RaldalinNewOrder model)
        {
            // isCancel=1 marks the order cancelled, which GetUnCallBackCount excludes; updateTime
            // here takes the database clock.
            var sql = @"update raldalin_sys_data..RaldalinNewOrder set isCancel=1,updateTime=getdate()  where shopId=@shopid and orderId=@orderId";
            db.AddInParam("shopid", model.shopID);
            db.AddInParam("orderId", model.orderID);
            return db.ExecSQL(sql);
        }

        public override bool DelCancel(IDataBase db, RaldalinNewOrder model)
        {
            // Removes the header, its items and its log rows for the order in one batch; Delete
            // below removes only the header and the items.
            var sql = @"delete from  raldalin_sys_data..RaldalinNewOrder  where shopId=@shopid and orderId=@orderId;
                           delete from  raldalin_sys_data..RaldalinNewOrderItems  where shopId=@shopid and orderId=@orderId;
                           delete from  raldalin_sys_data..RALDALINOrderLog  where shopId=@shopid and orderId=@orderId;
                        ";
            db.AddInParam("shopid", model.shopID);
            db.AddInParam("orderId", model.orderID);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 新增采购单关联状态，状态表示是否关联采购单
        /// </summary>
        /// <returns></returns>
        public override bool UpdateImportBuyBillRelationByOrderId(IDataBase db, int shopId, string orderId, string ErpBuyBillNo, bool succese = false)
        {
            try
            {
                // An empty orderId, a missing order row and any exception all give false, so
                // callers cannot tell these cases apart.
                if (string.IsNullOrEmpty(orderId))
                {
                    return false;
                }
                // The check and the update match orderId within the given shop.
                string sql = @"SELECT * FROM raldalin_sys_data..RaldalinNewOrder q where q.orderId=@orderId and q.shopID=@shopID";
                db.AddInParam("orderId", orderId);
                db.AddInParam("shopID", shopId);
                if (db.GetDataRow(sql) == null)
                {
                    return false;
                }
                // Records in IsAddBuyBill whether the buy bill was linked, and stores the given
                // ERP buy-bill number.
                sql = @"update raldalin_sys_data..RaldalinNewOrder set IsAddBuyBill=@succese,ErpBuyBillNo=@ErpBuyBillNo where orderId=@orderId and shopID=@shopID";
                db.AddInParam("orderId", orderId);
                db.AddInParam("shopID", shopId);
                db.AddInParam("succese", succese);
                db.AddInParam("ErpBuyBillNo", ErpBuyBillNo);
                return db.ExecSQL(sql);
            }
            catch (Exception e)
            {
                return false;
            }
        }
        /// <summary>
        /// 查询回调订单数量
        /// </summary>
        public override int GetUnCallBackCount(IDataBase db, int shopId)
        {
            // A null db is replaced by the connection for this shop, looked up by the shop id as
            // text.
            if(db == null)db = DataBaseHelper.GetDB(shopId.ToString());
            // Counts orders whose log entry, matched on orderID and ERP number, has status 1 while
            // the order is neither synced (issync<>1) nor cancelled (isCancel<>1).
            string strSql = $@"select count(0) as num from raldalin_sys_data..RaldalinNewOrder a
                        inner join  raldalin_sys_data..RALDALINOrderLog p on  a.orderID=p.orderID and a.erpOrderNo=p.ErpOrderId
                        where p.status=1 and  a.issync<>1 and a.isCancel<>1 and a.shopId ={shopId}";
            return db.GetInt32(strSql);
        }
        /// <summary>
        /// 添加订单回调实体
        /// </summary>
        public override bool AddOrderM2CallBack(IDataBase db, int shopId, string orderId, DataTable dt)
        {
            if (db == null) db = DataBaseHelper.GetDB(shopId.ToString());
            // Having nothing to add counts as success: a null table, a table with no rows, or a
            // missing ErpOrderId column all return true.
            if(dt == null || (dt != null && (dt.Rows == null || dt.Rows.Count == 0))) return true;
            if (!dt.Columns.Contains("ErpOrderId")) return true;
            // Reduces the rows to distinct ErpOrderId values, so rows A, A, B give A and B, each
            // paired with the same platform orderId.
            dt.AsEnumerable()
                .Select(t => new { erporderId = t.Field<string>("ErpOrderId") })
                .GroupBy(t=>new { erporderId = t.erporderId })
                .Select(a=>new { erporderId = a.Key.erporderId })
                .ToList()
                .ForEach(q => {
                    var erpOrderNo = q.erporderId;
                    // Inserts only when no callback row exists for this ERP number in the shop, so
                    // repeated calls add no duplicates. The ExecSQL result is not checked, and a
                    // run that completes returns true.
                    var sql = @"insert into raldalin_sys_data..RaldalinOrderM2CallBack(OrderId,ErpOrderNo,shopId) 
                    select * from (select @OrderId as OrderId, @ErpOrderNo as ErpOrderNo, @shopId as shopId)a
                    where not EXISTS(select Id from raldalin_sys_data..RaldalinOrderM2CallBack where ErpOrderNo = @ErpOrderNo and shopId =@shopId)";
                    db.AddInParam("OrderId", orderId);
                    db.AddInParam("ErpOrderNo", erpOrderNo);
                    db.AddInParam("shopId", shopId);
                    db.ExecSQL(sql);
                }
            );
            return true;
        }

        public override bool ResetReBackFail(IDataBase db, int shopId)
        {
            // Runs three independent resets for the shop. Orders left at isCancel=-1 with issync=0
            // go back to isCancel=0 with faileCount=0. FailedSync pay and stop-out-storage states
            // become NoNeedSync. Each row touched gets NextSyncTime set to the database's current
            // time.
            string strSql = $@"update raldalin_sys_data..RaldalinNewOrder set issync=0,isCancel=0,faileCount=0,NextSyncTime=GETDATE() where isCancel=-1 AND issync=0 AND shopID=@shopID;
                            update raldalin_sys_data..RaldalinNewOrder set SyncPayState={(int)EnumOrderSyncPayState.NoNeedSync},NextSyncTime=GETDATE() where SyncPayState={(int)EnumOrderSyncPayState.FailedSync} AND  shopID=@shopID;
                            update raldalin_sys_data..RaldalinNewOrder set SyncOrderStopOutStorage={(int)EnumSyncOrderStopOutStorage.NoNeedSync},NextSyncTime=GETDATE() where SyncOrderStopOutStorage={(int)EnumSyncOrderStopOutStorage.FailedSync} AND  shopID=@shopID;
                            ";
            db.AddInParam("shopID", shopId);
            return db.ExecSQL(strSql);
        }

        public override bool Delete(IDataBase db, int shopId, string orderID)
        {
            // Deletes the header and its items but, unlike DelCancel, keeps the RALDALINOrderLog
            // rows.
            string strSql = $@"delete from raldalin_sys_data..RaldalinNewOrder where orderID=@orderID and  shopID=@shopID;
                 delete from raldalin_sys_data..RaldalinNewOrderItems where orderID=@orderID and  shopID=@shopID;
                ";
            db.AddInParam("orderID", orderID);
            db.AddInParam("shopID", shopId);
            return db.ExecSQL(strSql);
        }

        public override bool DeleteDeleteOldOrder(IDataBase db, int shopId, DateTime deadTime)
        {
            // Selects the shop's orders not updated since deadTime; the cutoff is written as a
            // yyyy-MM-dd HH:mm:ss literal, so fractional seconds are dropped.
            var getOrderSql = $@"select orderID from raldalin_sys_data..RaldalinNewOrder where shopID={shopId} and updateTime<'{deadTime.ToString("yyyy-MM-dd HH:mm:ss")}'";
            var orderIds = db.GetDataTable(getOrderSql).ToStringList("orderID", false);
            if(orderIds != null && orderIds.Count > 0)
            {
                //删除数据太多时会导致sql执行超时，需要分批次删除
                if(orderIds.Count > 1000)
                {
                    // i is the 1-based page number: 2500 ids give pages of 1000, 1000 and 500,
                    // then page 4 is empty and the loop stops.
                    int i = 1;
                    int size = 1000;
                    while(true)
                    {
                        var pageOrderIds = orderIds.Skip((i - 1) * size).Take(size).ToList();
                        if(pageOrderIds == null || !pageOrderIds.Any())
                            break;
                        // Items are deleted before headers in each batch, and the batch results
                        // are not checked.
                        string pageOrderIdStr = AddInListParams(db, "orderID", pageOrderIds);
                        string orderStr = $@"
                            delete from raldalin_sys_data..RaldalinNewOrderItems where shopID={shopId} and orderID in ({pageOrderIdStr});
                            delete from raldalin_sys_data..RaldalinNewOrder where shopID={shopId} and orderID in ({pageOrderIdStr});
                        ";
                        db.ExecSQL(orderStr);
                        i++;
                    }
                }
                else
                {
                    string orderIdStr = AddInListParams(db, "orderID", orderIds);
                    string orderStr = $@"
                            delete from raldalin_sys_data..RaldalinNewOrderItems where shopID={shopId} and orderID in ({orderIdStr});
                            delete from raldalin_sys_data..RaldalinNewOrder where shopID={shopId} and orderID in ({orderIdStr});
                        ";
                    db.ExecSQL(orderStr);
                }
            }     
            // After the orders, this removes job batches, order logs, full job batches and
            // original orders older than deadTime. Operation-log rows with keyword
            // UpdateUpdateOriginalChange instead use a fixed 15-day window counted from now,
            // whatever deadTime is. Only this last batch decides the return value.
            string strSql = $@"
                delete from raldalin_sys_data..RaldalinOrderJobbatch where shopID={shopId} and BeginTime < '{deadTime.ToString("yyyy-MM-dd HH:mm:ss")}';
                delete from raldalin_sys_data..RALDALINOrderLog where shopID={shopId} and updateTime < '{deadTime.ToString("yyyy-MM-dd HH:mm:ss")}';
                delete from raldalin_sys_data..RaldalinOrderFullJobbatch where shopID={shopId} and BeginTime < '{deadTime.ToString("yyyy-MM-dd HH:mm:ss")}';
                delete from raldalin_sys_data..RaldalinOriginalOrder where shopID={shopId} and BillupdateTime < '{deadTime.ToString("yyyy-MM-dd HH:mm:ss")}';
                delete from raldalin_sys_data..RaldalinOperationlog where shopID={shopId} and createTime < '{DateTime.Now.AddDays(-15).ToString("yyyy-MM-dd HH:mm:ss")}' and keyword='UpdateUpdateOriginalChange';
            ";
            return db.ExecSQL(strSql);
        }
        /// <summary>
        /// 修复订单出库数数量大于入库数数量的异常
        /// </summary>
        public override bool RepairRaldalinNewOrderList(IDataBase db, RaldalinConfig cfg)
        {
            // Delegates with the database prefix raldalin_sys_data.. and returns true whenever the
            // call completes, whatever the repair did.
            RepairRaldalinNeworder(db, cfg, "raldalin_sys_data..");
            return true;
        }

        private static string AddInListParams(IDataBase db, string prefix, IList<string> values)
        {
            if (values == null || values.Count == 0)
            {
                return "NULL";
            }
            List<string> names = new List<string>();
            for (int i = 0; i < values.Count; i++)
            {
                db.AddInParam(prefix + "_in" + i, values[i]);
                names.Add("@" + prefix + "_in" + i);
            }
            return string.Join(",", names);
        }
    }
}
