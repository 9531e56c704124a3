/*
 * Records, updates, queries and deletes per-order sync log rows in the RALDALINOrderLog table,
 * scoped by shop. Each method works through the supplied IDataBase: it registers named parameters
 * or query pieces on db and then runs a statement, so parameters and query settings must be set on
 * the same db before the execute call. addLog builds a log row from an OrderIndexResult and passes
 * it to Add. Add calls Exist to choose between refreshing a matching row and inserting a new one.
 * The paged list methods build their query on db and then run GetResultToTable with the requested
 * page.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Linq;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    /// <summary>
    /// 数据访问类:Order
    /// </summary>
    public abstract class RALDALINOrderLogDal
    {
        public RALDALINOrderLogDal()
        { }
        #region  添加日志
        #region 增加一条日志数据
        /// <summary>
        /// 增加一条数据
        /// </summary>
        public virtual int Add(IDataBase db, RALDALINOrderLog model)
        {
            // Exist matches on shop, order, ERP order id and status together, so a positive Id
            // means that exact combination is already logged. In that case the row is refreshed
            // through UpdateSyncCount and its Id is returned instead of inserting. For example, a
            // second failure log for the same order, ERP id and status raises syncCount from 1 to
            // 2 rather than adding a row.
            int Id = Exist(db, model);
            if (Id > 0)
            {
                UpdateSyncCount(db, Id, model);
                return Id;
            }
            // New rows start with syncCount 1 and a server-side updateTime, while createTime takes
            // the client clock from DateTime.Now. The trailing select @@IDENTITY makes
            // ExecSQLReturnObj return the new Id, and 0 is returned when nothing comes back.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into RALDALINOrderLog(");
            strSql.Append("OrderId,ErpOrderId,parentOrderId,status,content,[desc],createTime,JobbatchId,shopID,syncCount,updateTime)");
            strSql.Append(" values (");
            strSql.Append("@OrderId,@ErpOrderId,@parentOrderId,@status,@content,@desc,@createTime,@JobbatchId,@shopID,1,GETDATE())");
            strSql.Append(";select @@IDENTITY");
            db.AddInParam("OrderId", model.OrderId);
            db.AddInParam("ErpOrderId", model.ErpOrderId);
            db.AddInParam("status", model.status);
            db.AddInParam("content", model.content);
            db.AddInParam("desc", model.desc);
            db.AddInParam("createTime", DateTime.Now);
            db.AddInParam("JobbatchId", model.JobbatchId);
            db.AddInParam("shopID", model.shopID);
            db.AddInParam("parentOrderId", model.ParentOrderId);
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
        /// 新增或更新前查询
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public virtual int Exist(IDataBase db, RALDALINOrderLog model)
        {
            // Returns the Id of the row whose shop, order, ERP order id and status all equal the
            // model's, or 0 when none matches; Add relies on this result to decide between update
            // and insert.
            StringBuilder strSql = new StringBuilder();
            db.AddInParam("orderID", model.OrderId);
            db.AddInParam("ErpOrderId", model.ErpOrderId);
            db.AddInParam("shopID", model.shopID);
            db.AddInParam("status", model.status);
            strSql.Append(" select Id from  RALDALINOrderLog where shopID=@shopID and orderID=@orderID and ErpOrderId=@ErpOrderId and status=@status ");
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
        #endregion
        /// <summary>
        /// 获取下载成功列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="param"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public virtual List<RALDALINOrderLog> GetSuccessList(IDataBase db, int shopId, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            // Lists status 1 log rows inner-joined to RaldalinNewOrder on order id, ERP order
            // number and shop, so a log row without a matching order row is not listed. The sync,
            // message and parent fields come from the order table, and orders with isCancel equal
            // to 1 are excluded.
            db.AddSelect(@"
               RaldalinNewOrder a 
               inner join RALDALINOrderLog p on  a.orderID=p.orderID and a.erpOrderNo=p.ErpOrderId and a.shopId=p.shopId ", "p.ID");
            db.ColumnNames = @" p.Id,p.OrderId,a.erpOrderNo as ErpOrderId,p.status,p.content,p.[desc],p.createTime,p.updateTime,p.JobbatchId,
                           a.issync as syncStatus,a.[message],a.parentOrderId AS ParentOrderId,a.IsAddBuyBill,SyncPayState,a.SyncOrderStopOutStorage
                           ";
            db.AddInWhere("p.status", "1");


            // orderno is a substring match, so "123" matches OrderId "A12345"; a missing or empty
            // key adds no filter.
            if (param.ContainsKey("orderno") && !string.IsNullOrEmpty(param["orderno"]))
            {
                db.AddInParam("orderno", param["orderno"]);
                db.AddFilter("p.OrderId like '%'+@orderno+'%'");
            }

            if (param.ContainsKey("syncStatus") && !string.IsNullOrWhiteSpace(param["syncStatus"]))
            {
                // The syncStatus text is converted with ToInt32IfNullOrEmpty(0) before it is
                // compared with a.issync; a missing or whitespace-only value adds no filter.
                db.AddInParam("syncStatus", param["syncStatus"].ToInt32IfNullOrEmpty(0));
                db.AddFilter("a.issync=@syncStatus");
            }
            db.AddInWhere("a.shopId", shopId.ToString());
            db.AddFilter("a.isCancel!=1");

            db.PageSize = pageSize;
            db.SortColumnNames = "a.Id desc";
            var result = db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RALDALINOrderLog>();
            // A null or empty page is returned as it is, which also avoids a buy log query with no
            // ids.
            if (result == null || result.Count < 1)
            {
                return result;
            }
            // Buy logs are fetched once for every order id on the page and then attached to each
            // item by equal OrderId, so an item with no buy logs gets an empty list.
            var orderIds = result.Select(s => s.OrderId).ToList();
            var buylog = GetRALDALINBuyLog(db, shopId, orderIds);
            foreach (var item in result)
            {
                item.RALDALINBuyLog = buylog.FindAll(x => x.OrderId == item.OrderId);
            }
            return result;
        }

        /// <summary>
        /// Returns the shop's RALDALINBuyLog rows whose order id is in orderIds, or an empty list
        /// without touching db when the input is null or empty. The ids go through
        /// addRaldalinParamTable and the IN clause text comes from getDefaultInSql, while shopId is
        /// written into the SQL text.
        /// </summary>
        public virtual List<RALDALINBuyLog> GetRALDALINBuyLog(IDataBase db, int shopId, List<string> orderIds)
        {
            List<RALDALINBuyLog> result = new List<RALDALINBuyLog>();
            if (orderIds == null || orderIds.Count < 1)
            {
                return result;
            }
            string sqlIds = RaldalinTableParamHelper.getDefaultInSql();
            string sql = string.Format(@"SELECT q.orderID,q.ErpOrderId,q.[status],q.[desc]
                                FROM RALDALINBuyLog q
                                WHERE q.orderID in({0})
                                AND q.shopID ='{1}';
                                ", sqlIds, shopId);
            RaldalinTableParamHelper.addRaldalinParamTable(db, orderIds);
            result = db.GetDataTable(sql).ToEntitiyList<RALDALINBuyLog>();
            return result;
        }

        /// <summary>
        /// 获取下载失败
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="param"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public virtual List<RALDALINOrderLog> GetFailList(IDataBase db, int shopId, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            // Lists every log row of the shop whose status is not 1, most recently updated first,
            // and includes syncCount. orderno filters by substring as in GetSuccessList, but there
            // is no join, so rows appear whether or not an order row exists.
            db.AddSelect("RALDALINOrderLog p ", "p.ID");
            db.ColumnNames = "  p.Id,p.OrderId,p.ErpOrderId,p.status,p.content,p.[desc],p.createTime,p.JobbatchId,p.syncCount,p.updateTime ";
            db.AddFilter("p.status!=1");
            if (param.ContainsKey("orderno") && !string.IsNullOrEmpty(param["orderno"]))
            {
                db.AddInParam("orderno", param["orderno"]);
                db.AddFilter("p.OrderId like '%'+@orderno+'%'");
            }

            db.AddInWhere("p.shopId", shopId.ToString());
            db.PageSize = pageSize;
            db.SortColumnNames = "p.updateTime desc";
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RALDALINOrderLog>();
        }
        /// <summary>
        /// 通过OrderId删除
        /// </summary>
        public virtual bool DeleteFailLog(IDataBase db, int shopId, string orderId)
        {
            // Removes only the shop's rows for the order whose status is not 1, so a status 1 row
            // survives. DeleteLog below removes every row for the order regardless of status or
            // ERP order id.
            string strSql = "delete from RALDALINOrderLog where shopid=@sid and OrderId=@OrderId  and status!=1";
            db.AddInParam("sid", shopId);
            db.AddInParam("orderId", orderId);
            return db.ExecSQL(strSql);
        }

        /// <summary>
        /// 通过OrderId删除(明细缺失)
        /// </summary>
        public virtual bool DeleteLog(IDataBase db, int shopId, string orderId)
        {
            string strSql = "delete from RALDALINOrderLog where shopid=@sid and OrderId=@OrderId";
            db.AddInParam("sid", shopId);
            db.AddInParam("orderId", orderId);
            return db.ExecSQL(strSql);
        }
        /// <summary>
        /// 取得对象
        /// </summary>
        /// <param name="logId"></param>
        /// <returns></returns>
        public virtual RALDALINOrderLog GetModel(IDataBase db, int logId)
        {
            // Looks up a single row by Id alone; unlike the other lookups it is not scoped to a
            // shop.
            string strSql = "select * from RALDALINOrderLog p where p.Id=@logId";
            db.AddInParam("logId", logId);
            return db.GetEntity<RALDALINOrderLog>(strSql);
        }
        /// <summary>
        /// 取得对象
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public virtual RALDALINOrderLog GetModel(IDataBase db, string orderId, int shopId)
        {
            // Matches on order and shop only, while Add keeps separate rows per ERP order id and
            // status, so more than one row can satisfy this condition.
            string strSql = "select * from RALDALINOrderLog p where p.orderId=@orderId and shopId=@shopId";
            db.AddInParam("orderId", orderId);
            db.AddInParam("shopId", shopId);
            return db.GetEntity<RALDALINOrderLog>(strSql);
        }

        /// <summary>
        /// Sets one row's status by Id and overwrites its ErpOrderId with the number getErpNumber
        /// derives from orderId and the shop. The shop id arrives as text and is converted with
        /// ToInt32IfNull(0) before that call.
        /// </summary>
        public virtual bool UpdateState(IDataBase db, int logId, int status, string orderId, string shopId)
        {
            string strSql = "update RALDALINOrderLog set [status]=@status,ErpOrderId=@ErpOrderId where Id=@logId";
            string erpOrderId = OrderImportUtil.getErpNumber(orderId, shopId.ToInt32IfNull(0));
            db.AddInParam("logId", logId);
            db.AddInParam("status", status);
            db.AddInParam("ErpOrderId", erpOrderId);
            return db.ExecSQL(strSql);
        }

        /// <summary>
        /// 更新SyncCount
        /// </summary>
        public virtual void UpdateSyncCount(IDataBase db, int id, RALDALINOrderLog model)
        {
            // When reached from Add this handles a repeat log: it bumps syncCount and updateTime
            // and overwrites desc and content with the newest values. status is rewritten with the
            // value Exist already matched on.
            db.AddInParam("ID", id);
            db.AddInParam("status", model.status);
            db.AddInParam("desc", model.desc);
            db.AddInParam("content", model.content);
            string strSql = "update RALDALINOrderLog set updateTime=GETDATE(),syncCount=syncCount+1,status=@status,[desc]=@desc,[content]=@content where ID=@ID";
            db.ExecSQL(strSql);
        }
        /// <summary>
        /// 更新日志内容，重新下载时用
        /// </summary>
        public virtual void UpdateConcent(IDataBase db, int shopId, string orderId, string content)
        {
            // Replaces content and refreshes updateTime on every row of the order in the shop, not
            // on a single Id, and leaves syncCount unchanged.
            db.AddInParam("content", content);
            db.AddInParam("orderId", orderId);
            db.AddInParam("shopId", shopId);
            string strSql = "update RALDALINOrderLog set updateTime=GETDATE(),[content]=@content where shopId=@shopId and orderId=@orderId";
            db.ExecSQL(strSql);
        }
        /// <summary>
        /// 更新SyncCount
        /// </summary>
        public virtual void UpdateSyncCount(IDataBase db, int id)
        {
            // Only adds one to syncCount and refreshes updateTime, leaving status, desc and
            // content as they are.
            db.AddInParam("ID", id);
            string strSql = "update RALDALINOrderLog set updateTime=GETDATE(),syncCount=syncCount+1 where ID=@ID";
            db.ExecSQL(strSql);
        }
        /// <summary>
        /// 更新Desc
        /// </summary>
        public virtual void UpdateDesc(IDataBase db, int id, string desc)
        {
            // Replaces desc alone; updateTime and syncCount are left unchanged.
            db.AddInParam("ID", id);
            db.AddInParam("desc", desc);
            string strSql = "update RALDALINOrderLog set [desc]=@desc where ID=@ID";
            db.ExecSQL(strSql);
        }
        #region 取得方法

        /// <summary>
        /// 添加本地订单日志
        /// </summary>
        /// <param name="shopId"></param>
        /// <param name="JobbatchId"></param>
        /// <param name="index"></param>
        /// <param name="desc"></param>
        /// <param name="status"></param>
        /// <param name="erpOrderId"></param>
        /// <param name="db"></param>
        public virtual void addLog(int shopId, int JobbatchId, OrderIndexResult index, string desc, int status, string erpOrderId, IDataBase db = null)
        {
            // Without a db argument, a database is obtained from DataBaseHelper.GetDB using the
            // shop id as text.
            if (db == null)
            {
                db = DataBaseHelper.GetDB(shopId.ToString());
            }


            RALDALINOrderLog log = new RALDALINOrderLog();
            log.shopID = shopId;
            log.OrderId = index.orderID;
            log.status = status;
            // content keeps the whole OrderIndexResult as text produced by GetJsonByObj.
            log.content = index.GetJsonByObj();
            log.desc = desc;
            log.ParentOrderId = index.ParentOrderId;
            // A null or empty erpOrderId falls back to the number getErpNumber derives from the
            // order id and shop, the same derivation UpdateState uses.
            if (string.IsNullOrEmpty(erpOrderId))
            {
                log.ErpOrderId = OrderImportUtil.getErpNumber(index.orderID, shopId);
            }
            else
            {
                log.ErpOrderId = erpOrderId;
            }
            log.JobbatchId = JobbatchId;
            // Before a status 1 entry is added, deleteLog clears the order's status 2 and 3 rows
            // for the shop, so the order no longer appears in GetFailList under those statuses.
            // Add then inserts the status 1 row or refreshes an existing one.
            if (log.status == 1)
            {
                deleteLog(db, log);
            }
            Add(db, log);

        }
        /// <summary>
        /// 取消删除日志-成功转失败之类-failStatus-成功以外状态
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        public virtual void deleteLog(IDataBase db, RALDALINOrderLog model)
        {
            // Deletes by order and shop for status 2 or 3 only, ignoring the ERP order id, so rows
            // with any other status remain.
            string strSql = "delete from RALDALINOrderLog where OrderId=@OrderId and status in(2,3) and shopID=@shopID ";
            db.AddInParam("OrderId", model.OrderId);
            db.AddInParam("shopID", model.shopID);
            db.ExecSQLReturnObj(strSql);
        }
        /// <summary>
        /// Returns all log rows of the shop for the listed order ids, highest ID first, passing the
        /// ids the same way as GetRALDALINBuyLog.
        /// </summary>
        public virtual List<RALDALINOrderLog> GetList(IDataBase db, int shopId, List<string> orderIds)
        {
            string sql = @"select * from RALDALINOrderLog where shopId=@shopId 
                    and orderID in (" + RaldalinTableParamHelper.getDefaultInSql() + @")
                    order by ID desc";
            db.AddInParam("shopId", shopId);
            RaldalinTableParamHelper.addRaldalinParamTable(db, orderIds);
            return db.GetEntityList<RALDALINOrderLog>(sql);
        }
        #endregion
        #endregion
    }
}
