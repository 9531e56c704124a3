/*
 * Records and queries per-shop order sync results in the RALDALINOrderLog table, with one row per
 * shop and order that is updated in place on retries. Each method first registers its named
 * parameters on the passed IDataBase and then runs SQL whose placeholders must match those names.
 * Add calls Exist and then either UpdateSyncCount or an insert. addLog builds the row from an
 * OrderIndexResult and, on success, calls deleteLog before Add. GetSuccessList pages joined order
 * and log rows and then attaches buy-log rows fetched in one batch by GetRALDALINBuyLog.
 */
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Msg.Push;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.RALDALIN.IndependentMySql
{
    public class RALDALINOrderLogDal : InterFace.RALDALINOrderLogDal
    {
        /// <summary>
        /// Upserts a log row and returns its Id: an existing row for the same shop and order is
        /// updated, otherwise a new row is inserted.
        /// </summary>
        public override int Add(IDataBase db, RALDALINOrderLog model)
        {
            // Exist ignores rows with status 3, so a shop and order whose only row has status 3
            // gets a second row inserted rather than an update.
            int id = Exist(db, model);
            if (id > 0)
            {
                // Retry path: bumps syncCount and overwrites status, desc and content with the new
                // attempt, keeping the original createTime.
                UpdateSyncCount(db, id, model);
                return id;//修复出现没有ID的情况
            }
            else
            {
                StringBuilder strSql = new StringBuilder();
                strSql.Append("insert into raldalin_sys_data.RALDALINOrderLog(");
                strSql.Append("OrderId,ErpOrderId,`status`,`content`,`desc`,createTime,JobbatchId,shopID,syncCount,updateTime)");
                strSql.Append(" values (");
                // New rows start with syncCount 1 and updateTime set by the database clock, while
                // createTime comes from the client clock.
                strSql.Append("@OrderId,@ErpOrderId,@status,@content,@desc,@createTime,@JobbatchId,@shopID,1,now())");
                // The trailing select returns the new auto-increment Id in the same batch, so
                // ExecSQLReturnObj yields the Id instead of an affected-row count.
                strSql.Append(";select last_insert_Id();");
                db.AddInParam("OrderId", model.OrderId);
                db.AddInParam("ErpOrderId", model.ErpOrderId);
                db.AddInParam("status", model.status);
                db.AddInParam("content", model.content);
                db.AddInParam("desc", model.desc);
                db.AddInParam("createTime", DateTime.Now);
                db.AddInParam("JobbatchId", model.JobbatchId);
                db.AddInParam("shopID", model.shopID);
                object obj = db.ExecSQLReturnObj(strSql.ToString());
                // A null result is reported as 0, which callers can tell apart from a real Id
                // because Exist also treats values above 0 as found.
                if (obj == null)
                {
                    return 0;
                }
                else
                {
                    return Convert.ToInt32(obj);
                }
            }
        }

        /// <summary>
        /// Returns the Id of the first row the query yields for this shop and order whose status is
        /// not 3, or 0 when there is none.
        /// </summary>
        public override int Exist(IDataBase db, RALDALINOrderLog model)
        {
            StringBuilder strSql = new StringBuilder();
            db.AddInParam("orderID", model.OrderId);
            db.AddInParam("shopID", model.shopID);
            strSql.Append(" select Id from  raldalin_sys_data.RALDALINOrderLog where shopID=@shopID and orderID=@orderID and `status` not in('3') ");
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
        /// Lists successful (status 1) logs for one shop page by page, joined to RaldalinNewOrder
        /// so the sync flags and messages of the order come back with each log.
        /// </summary>
        public override List<RALDALINOrderLog> GetSuccessList(IDataBase db, int shopId, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            // The join needs orderID, ERP order number and shop to all match, so a log whose
            // ErpOrderId differs from the erpOrderNo on the order is left out of this list.
            db.AddSelect(@"
               raldalin_sys_data.RaldalinNewOrder a 
               inner join raldalin_sys_data.RALDALINOrderLog p on  a.orderID=p.orderID and a.erpOrderNo=p.ErpOrderId and a.shopId=p.shopId ", "p.ID");
            db.ColumnNames = @" p.Id,p.OrderId,a.erpOrderNo as ErpOrderId,p.status,p.content,p.`desc`,p.createTime,p.updateTime,p.JobbatchId,
                           a.issync as syncStatus,a.`message`,a.parentOrderId AS ParentOrderId,a.IsAddBuyBill,SyncPayState,a.SyncOrderStopOutStorage
                           ";
            db.AddInWhere("p.status", "1");
            // The orderno filter is a substring match, so "123" finds order "A12345".
            if (param.ContainsKey("orderno") && !string.IsNullOrEmpty(param["orderno"]))
            {
                db.AddInParam("orderno", param["orderno"]);
                db.AddFilter("p.OrderId like concat('%',@orderno,'%')");
            }
            if (param.ContainsKey("syncStatus") && !string.IsNullOrWhiteSpace(param["syncStatus"]))
            {
                // The text filter is turned into an integer through ToInt32IfNullOrEmpty with 0 as
                // the fallback, and then compared to a.issync.
                db.AddInParam("syncStatus", param["syncStatus"].ToInt32IfNullOrEmpty(0));
                db.AddFilter("a.issync=@syncStatus");
            }
            db.AddInWhere("a.shopId", shopId.ToString());
            // Cancelled orders are hidden even when their log row has status 1.
            db.AddFilter("a.isCancel!=1");
            db.PageSize = pageSize;
            db.SortColumnNames = "a.Id desc";
            var list = db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RALDALINOrderLog>();
            // An empty or null page is returned as is, so no buy-log query runs.
            if (list == null || list.Count < 1)
            {
                return list;
            }
            // Only the OrderIds on the current page are collected, which keeps the buy-log query
            // to a single page of orders.
            List<string> orderIds = list.Select(s => s.OrderId).ToList();
            var logList = GetRALDALINBuyLog(db, shopId, orderIds);
            foreach (var item in list)
            {
                // Each order gets every buy-log row with the same OrderId, or an empty list when
                // none match.
                item.RALDALINBuyLog = logList.FindAll(x => x.OrderId == item.OrderId);
            }
            return list;
        }

        /// <summary>
        /// Loads buy-log rows for the given orders of one shop in a single IN query. An empty or
        /// null id list returns an empty list without touching the database.
        /// </summary>
        public override List<RALDALINBuyLog> GetRALDALINBuyLog(IDataBase db, int shopId, List<string> orderIds)
        {
            List<RALDALINBuyLog> list = new List<RALDALINBuyLog>();
            if (orderIds == null || orderIds.Count < 1)
            {
                return list;
            }
            // One named parameter is added per order id, so three ids give
            // "@buyOrderId0,@buyOrderId1,@buyOrderId2" inside the IN clause.
            List<string> paramNames = new List<string>();
            for (int i = 0; i < orderIds.Count; i++)
            {
                db.AddInParam("buyOrderId" + i, orderIds[i]);
                paramNames.Add("@buyOrderId" + i);
            }
            string strOrderId = string.Join(",", paramNames.ToArray());
            // The schema prefix and the integer shopId are formatted straight into the text, while
            // the order ids go in as parameters.
            var strSql = string.Format(@"SELECT q.orderID,q.ErpOrderId,q.`status`,q.`desc`
                                FROM {0}RALDALINBuyLog q
                                WHERE q.orderID in({1})
                                AND q.shopID ='{2}';
                                ", "raldalin_sys_data.", strOrderId, shopId);

            list = db.GetDataTable(strSql).ToEntitiyList<RALDALINBuyLog>();
            return list;
        }

        /// <summary>
        /// Lists every non-success log (status other than 1) for a shop, with the most recently
        /// retried first. Unlike GetSuccessList, it does not join orders and does not attach buy
        /// logs.
        /// </summary>
        public override List<RALDALINOrderLog> GetFailList(IDataBase db, int shopId, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            db.AddSelect("raldalin_sys_data.RALDALINOrderLog p ", "p.ID");
            db.ColumnNames = @"  p.Id,p.OrderId,p.ErpOrderId,p.`status`,p.`content`,p.`desc`,p.createTime,p.JobbatchId,p.syncCount,p.updateTime ";
            db.AddFilter("p.`status`!=1");
            if (param.ContainsKey("orderno") && !string.IsNullOrEmpty(param["orderno"]))
            {
                // Here orderno must equal the OrderId exactly, unlike the substring match in
                // GetSuccessList.
                db.AddInWhere("p.OrderId", param["orderno"]);
            }
            db.AddInWhere("p.shopId", shopId.ToString());
            db.PageSize = pageSize;
            db.SortColumnNames = "p.updateTime desc";
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RALDALINOrderLog>();
        }

        /// <summary>
        /// Removes all non-success rows for one shop and order and leaves a status 1 row in place.
        /// The result is whatever ExecSQL returns.
        /// </summary>
        public override bool DeleteFailLog(IDataBase db, int shopId, string orderId)//删除失败的日志
        {
            string strSql = "delete from raldalin_sys_data.RALDALINOrderLog where shopid=@sid and OrderId=@OrderId  and `status`!=1";
            db.AddInParam("sid", shopId);
            db.AddInParam("orderId", orderId);
            return db.ExecSQL(strSql);
        }

        public override RALDALINOrderLog GetModel(IDataBase db, int logId)
        {
            string strSql = "select * from raldalin_sys_data.RALDALINOrderLog p where p.Id=@logId";
            db.AddInParam("logId", logId);
            return db.GetEntity<RALDALINOrderLog>(strSql);
        }

        /// <summary>
        /// No status filter is applied, so when an order has both a success row and a failure row,
        /// which one comes back depends on GetEntity and the query order.
        /// </summary>
        public override RALDALINOrderLog GetModel(IDataBase db, string orderId, int shopId)
        {
            string strSql = "select * from raldalin_sys_data.RALDALINOrderLog p where p.orderId=@orderId and shopId=@shopId";
            db.AddInParam("orderId", orderId);
            db.AddInParam("shopId", shopId);
            return db.GetEntity<RALDALINOrderLog>(strSql);
        }

        /// <summary>
        /// Sets a new status on a row by Id and recomputes its ErpOrderId from the order id and
        /// shop rather than taking it from the caller.
        /// </summary>
        public override bool UpdateState(IDataBase db, int logId, int status, string orderId, string shopId)//更新状态
        {
            string strSql = "update raldalin_sys_data.RALDALINOrderLog set `status`=@status,ErpOrderId=@ErpOrderId where Id=@logId";
            // The shop id arrives as a string and is turned into an integer through ToInt32IfNull
            // with 0 as the fallback before it goes to getErpNumber.
            string erpOrderId = OrderImportUtil.getErpNumber(orderId, shopId.ToInt32IfNull(0));
            db.AddInParam("logId", logId);
            db.AddInParam("status", status);
            db.AddInParam("ErpOrderId", erpOrderId);
            return db.ExecSQL(strSql);
        }
        /// <summary>
        /// 更新错误次数
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        public override void UpdateSyncCount(IDataBase db, int id, RALDALINOrderLog model)
        {
            // Used by Add on retries: besides the counter and timestamp, it replaces the status,
            // desc and content of the row with the latest attempt.
            db.AddInParam("ID", id);
            db.AddInParam("status", model.status);
            db.AddInParam("desc", model.desc);
            db.AddInParam("content", model.content);
            string strSql = "update raldalin_sys_data.RALDALINOrderLog set updateTime=now(),syncCount=syncCount+1,`status`=@status,`desc`=@desc,`content`=@content where ID=@ID";
            db.ExecSQL(strSql);
        }
        /// <summary>
        /// 更新同步次数
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        public override void UpdateSyncCount(IDataBase db, int id)
        {
            // Touches only the counter and updateTime, leaving the status and text of the row as
            // they were.
            db.AddInParam("ID", id);
            string strSql = "update raldalin_sys_data.RALDALINOrderLog set updateTime=now(),syncCount=syncCount+1 where ID=@ID";
            db.ExecSQL(strSql);
        }
        /// <summary>
        /// 更新备注
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        public override void UpdateDesc(IDataBase db, int id, string desc)
        {
            // Changes only desc. syncCount and updateTime stay as they were.
            db.AddInParam("ID", id);
            db.AddInParam("desc", desc);
            string strSql = "update raldalin_sys_data.RALDALINOrderLog set `desc`=@desc where ID=@ID";
            db.ExecSQL(strSql);
        }
        /// <summary>
        /// 新增订单记录
        /// </summary>
        /// <param name="shopId"></param>
        /// <param name="JobbatchId"></param>
        /// <param name="index"></param>
        /// <param name="desc"></param>
        /// <param name="status"></param>
        /// <param name="erpOrderId"></param>
        /// <param name="db"></param>
        public override void addLog(int shopId, int JobbatchId, OrderIndexResult index, string desc, int status, string erpOrderId, IDataBase db = null)
        {
            // Without a supplied connection, one is resolved from the shop id through
            // DataBaseHelper.
            if (db == null)
            {
                db = DataBaseHelper.GetDB(shopId.ToString());
            }

            var logDal = new RALDALINOrderLogDal();
            var logModel = new RALDALINOrderLog();
            logModel.shopID = shopId;
            logModel.OrderId = index.orderID;
            logModel.status = status;
            // content stores the whole index object as JSON so the attempt can be inspected later.
            logModel.content = index.GetJsonByObj();
            logModel.desc = desc;
            logModel.ParentOrderId = index.ParentOrderId;
            // An empty or null erpOrderId is replaced by the number getErpNumber derives from the
            // order id and shop.
            if (string.IsNullOrEmpty(erpOrderId))
            {
                logModel.ErpOrderId = OrderImportUtil.getErpNumber(index.orderID, shopId);
            }
            else
            {
                logModel.ErpOrderId = erpOrderId;
            }
            logModel.JobbatchId = JobbatchId;
            // On success, earlier rows with status 2 or 3 are deleted first, so Exist only finds a
            // row still left after the delete, such as an earlier success row, which Add then
            // updates instead of inserting.
            if (logModel.status == 1)
            {
                deleteLog(db, logModel);
            }
            logDal.Add(db, logModel);
        }

        /// <summary>
        /// 成功情况下，删除掉 失败 的日志
        /// </summary>
        public override void deleteLog(IDataBase db, RALDALINOrderLog model)
        {
            // Deletes the failure rows (status 2 and 3) for the order and shop in the model, and
            // discards the value ExecSQLReturnObj returns.
            string strSql = "delete from raldalin_sys_data.RALDALINOrderLog where OrderId=@OrderId and status in(2,3) and shopID=@shopID ";
            db.AddInParam("OrderId", model.OrderId);
            db.AddInParam("shopID", model.shopID);
            db.ExecSQLReturnObj(strSql);
        }
    }
}
