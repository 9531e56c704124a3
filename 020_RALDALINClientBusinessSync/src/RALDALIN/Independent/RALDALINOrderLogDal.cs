/*
 * Records the outcome of each order sync for a shop in a log table and reads those records back as
 * pages of success and failure entries. addLog builds a log entry from an order index result. When
 * the new status is 1 it first clears earlier rows with status 2 or 3, then passes the entry to
 * Add. Add calls Exist to look for a row with the same shop, order, ERP number and status, and
 * updates that row through UpdateSyncCount instead of inserting a duplicate. The listing methods
 * set the select, columns, filters, sort and page size on the supplied IDataBase before asking it
 * for one page. Every method passes its values through AddInParam on that same object before
 * running the statement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.ERP.Version;

namespace RALDALIN.Client.Business.Sync.RALDALIN.Independent
{
    public class RALDALINOrderLogDal : Business.Sync.RALDALIN.InterFace.RALDALINOrderLogDal
    {
        /// <summary>
        /// Returns the id of the existing row when Exist finds a match, after that row's syncCount
        /// is raised and its status, desc and content are overwritten. Otherwise it inserts a new
        /// row and returns its identity, or 0 when the insert batch yields null.
        /// </summary>
        public override int Add(IDataBase db, RALDALINOrderLog model)
        {
            // Exist returns 0 for no match, so any positive value means the log row already
            // exists.
            int haveId = Exist(db, model);
            if (haveId > 0)
            {
                //已存在 syncCount=syncCount+1,
                UpdateSyncCount(db, haveId, model);
                return haveId;
            }
            var sql = new StringBuilder();
            sql.Append("insert into raldalin_sys_data..RALDALINOrderLog(");
            sql.Append("OrderId,ErpOrderId,parentOrderId,status,content,[desc],createTime,JobbatchId,shopID,syncCount,updateTime)");
            sql.Append(" values (");
            // syncCount starts at 1 and updateTime takes the database server's clock, while
            // createTime is bound from DateTime.Now on the client.
            sql.Append("@OrderId,@ErpOrderId,@parentOrderId,@status,@content,@desc,@createTime,@JobbatchId,@shopID,1,GETDATE())");
            // Appending select @@IDENTITY to the same batch lets ExecSQLReturnObj return the new
            // row's id as the scalar result.
            sql.Append(";select @@IDENTITY");
          
            db.AddInParam("OrderId", model.OrderId);
            db.AddInParam("ErpOrderId", model.ErpOrderId);
            db.AddInParam("status", model.status);
            db.AddInParam("content", model.content);
            db.AddInParam("desc", model.desc);
            db.AddInParam("createTime", DateTime.Now);
            db.AddInParam("JobbatchId", model.JobbatchId);
            db.AddInParam("shopID", model.shopID);
            db.AddInParam("parentOrderId", model.ParentOrderId);
            var obj = db.ExecSQLReturnObj(sql.ToString());
            if (obj == null)
            {
                return 0;
            }
            // @@IDENTITY is numeric in SQL Server, so the scalar is converted rather than cast to
            // int.
            return Convert.ToInt32(obj);
        }

        /// <summary>
        /// Status is part of the match, so the same order and ERP number logged with status 1 and
        /// with status 2 are two separate rows. Returns the Id the query yields, or 0 when it
        /// yields null.
        /// </summary>
        public override int Exist(IDataBase db, RALDALINOrderLog model)
        {
            var sql = new StringBuilder();
            db.AddInParam("orderID", model.OrderId);
            db.AddInParam("ErpOrderId", model.ErpOrderId);
            db.AddInParam("shopID", model.shopID);
            db.AddInParam("status", model.status);
            sql.Append(" select Id from  raldalin_sys_data..RALDALINOrderLog where shopID=@shopID and orderID=@orderID and ErpOrderId=@ErpOrderId and status=@status ");
            var obj = db.ExecSQLReturnObj(sql.ToString());
            if (obj == null)
                return 0;
            else
                return Convert.ToInt32(obj);
        }

        /// <summary>
        /// 获取下载成功来列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="rowCount"></param>        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<RALDALINOrderLog> GetSuccessList(IDataBase db, int shopId, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            // The inner join keeps only log rows whose order, ERP number and shop also appear in
            // RaldalinNewOrder. The ERP number, update time, sync flag, message and parent order
            // come from that order table, not from the log.
            db.AddSelect(@"
               raldalin_sys_data..RaldalinNewOrder a 
               inner join raldalin_sys_data..RALDALINOrderLog p on  a.orderID=p.orderID and a.erpOrderNo=p.ErpOrderId and a.shopId=p.shopId ", "p.ID");
            db.ColumnNames = @" p.Id,p.OrderId,a.erpOrderNo as ErpOrderId,p.status,p.content,p.[desc],p.createTime,a.updateTime,p.JobbatchId,
                           a.issync as syncStatus,a.[message],a.IsAddBuyBill,a.parentOrderId AS ParentOrderId,SyncPayState 
                           ";
            // Status 1 marks a successful download, and GetFailList takes every other status.
            db.AddInWhere("p.status", "1");

            if (param.ContainsKey("orderno") && !string.IsNullOrEmpty(param["orderno"]))
            {
                db.AddInWhere("p.OrderId", param["orderno"]);
            }
            if (param.ContainsKey("syncStatus") && !string.IsNullOrWhiteSpace(param["syncStatus"]))
            {
                // The filter value is converted to an int and bound as @syncStatus, so it compares
                // numerically with a.issync.
                int syncStatus = param["syncStatus"].ToInt32IfNullOrEmpty(0);
                db.AddInParam("syncStatus", syncStatus);
                db.AddFilter("a.issync=@syncStatus");
            }
            db.AddInWhere("a.shopId", shopId.ToString());
            // Cancelled orders are hidden even when their log row has status 1.
            db.AddFilter("a.isCancel!=1");

            db.PageSize = pageSize;
            // Sorting uses the order table's Id, so the most recently added orders come first, not
            // the most recently logged ones.
            db.SortColumnNames = "a.Id desc";
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RALDALINOrderLog>();
        }

        public override List<RALDALINBuyLog> GetRALDALINBuyLog(IDataBase db, int shopId, List<string> orderIds)
        {
            var list = new List<RALDALINBuyLog>();
            if (orderIds == null || orderIds.Count < 1)
            {
                return list;
            }
            var paramNames = new List<string>();
            for (int i = 0; i < orderIds.Count; i++)
            {
                string paramName = "orderId" + i;
                db.AddInParam(paramName, orderIds[i]);
                paramNames.Add("@" + paramName);
            }
            string orderIdJoin = string.Join(",", paramNames);
            string sql = string.Format(@"SELECT q.orderID,q.ErpOrderId,q.[status],q.[desc]
                                FROM {0}RALDALINBuyLog q
                                WHERE q.orderID in({1})
                                AND q.shopID ='{2}';
                                ", "raldalin_sys_data..", orderIdJoin, shopId);
            list = db.GetDataTable(sql).ToEntitiyList<RALDALINBuyLog>();
            return list;
        }

        /// <summary>
        /// 获取下载失败列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="rowCount"></param>        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<RALDALINOrderLog> GetFailList(IDataBase db,int shopId, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            // Reads the log table alone, with no join to the order table, and takes every status
            // other than 1.
            db.AddSelect("raldalin_sys_data..RALDALINOrderLog p ", "p.ID");
            db.ColumnNames = "  p.Id,p.OrderId,p.ErpOrderId,p.status,p.content,p.[desc],p.createTime,p.JobbatchId,p.syncCount,p.updateTime ";
            db.AddFilter("p.status!=1");

            if (param.ContainsKey("orderno") && !string.IsNullOrEmpty(param["orderno"]))
            {
                db.AddInWhere("p.OrderId", param["orderno"]);
            }
            db.AddInWhere("p.shopId", shopId.ToString());
            db.PageSize = pageSize;
            // Newest updateTime first, so entries that Add or UpdateSyncCount just touched appear
            // at the top.
            db.SortColumnNames = "p.updateTime desc";
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RALDALINOrderLog>();
        }

        /// <summary>
        /// Removes every non-success row for that order in the shop and keeps status 1 rows;
        /// returns what ExecSQL reports.
        /// </summary>
        public override bool DeleteFailLog(IDataBase db,int shopId, string orderId)
        {
            string sql = "delete from raldalin_sys_data..RALDALINOrderLog where shopid=@sid and OrderId=@OrderId  and status!=1";
            db.AddInParam("sid", shopId);
            db.AddInParam("orderId", orderId);
            return db.ExecSQL(sql);
        }

        public override RALDALINOrderLog GetModel(IDataBase db, int logId)
        {
            string sql = "select * from raldalin_sys_data..RALDALINOrderLog p where p.Id=@logId";
            db.AddInParam("logId", logId);
            return db.GetEntity<RALDALINOrderLog>(sql);
        }

        /// <summary>
        /// An order can have several log rows here, one per status and ERP number, and GetEntity
        /// decides which one is returned.
        /// </summary>
        public override RALDALINOrderLog GetModel(IDataBase db, string orderId, int shopId)
        {
            string sql = "select * from raldalin_sys_data..RALDALINOrderLog p where p.orderId=@orderId and shopId=@shopId";
            db.AddInParam("orderId", orderId);
            db.AddInParam("shopId", shopId);
            return db.GetEntity<RALDALINOrderLog>(sql);
        }

        /// <summary>
        /// orderId and shopId are used only to recompute the ERP number through getErpNumber, with
        /// shopId converted by ToInt32IfNull(0). The row is chosen by logId alone.
        /// </summary>
        public override bool UpdateState(IDataBase db, int logId, int status, string orderId, string shopId)
        {
            string sql = "update raldalin_sys_data..RALDALINOrderLog set [status]=@status,ErpOrderId=@ErpOrderId where Id=@logId";
            string erpOrderId = OrderImportUtil.getErpNumber(orderId, shopId.ToInt32IfNull(0));
            db.AddInParam("logId", logId);
            db.AddInParam("status", status);
            db.AddInParam("ErpOrderId", erpOrderId);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 更新执行数量
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        public override void UpdateSyncCount(IDataBase db, int id, RALDALINOrderLog model)
        {
            db.AddInParam("ID", id);
            db.AddInParam("status", model.status);
            db.AddInParam("desc", model.desc);
            db.AddInParam("content", model.content);
            string sql = "update raldalin_sys_data..RALDALINOrderLog set updateTime=GETDATE(),syncCount=syncCount+1,status=@status,[desc]=@desc,[content]=@content where ID=@ID";
            db.ExecSQL(sql);
        }
        /// <summary>
        /// 更新执行数量
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        public override void UpdateSyncCount(IDataBase db, int id)
        {
            db.AddInParam("ID", id);
            string sql = "update raldalin_sys_data..RALDALINOrderLog set updateTime=GETDATE(),syncCount=syncCount+1 where ID=@ID";
            db.ExecSQL(sql);
        }

        /// <summary>
        /// Replaces desc only; updateTime and syncCount stay as they were.
        /// </summary>
        public override void UpdateDesc(IDataBase db, int id, string desc)
        {
            db.AddInParam("ID", id);
            db.AddInParam("desc", desc);
            string sql = "update raldalin_sys_data..RALDALINOrderLog set [desc]=@desc where ID=@ID";
            db.ExecSQL(sql);
        }

        /// <summary>
        /// When db is null, a connection is obtained from MyDBHelper using the shop id as a string.
        /// The whole index is stored as JSON in content. The ERP number is derived from the order
        /// id unless the caller passes one.
        /// </summary>
        public override void addLog(int shopId, int JobbatchId, OrderIndexResult index, string desc, int status, string erpOrderId, IDataBase db = null)
        {
            if (db == null)
            {
                db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            }
            var logDal = new RALDALINOrderLogDal();
            var log = new RALDALINOrderLog();
            log.shopID = shopId;
            log.OrderId = index.orderID;
            log.status = status;
            log.content = index.GetJsonByObj();
            log.desc = desc;
            log.ParentOrderId = index.ParentOrderId;
            if (string.IsNullOrEmpty(erpOrderId))
            {
                log.ErpOrderId = OrderImportUtil.getErpNumber(index.orderID, shopId);
            }
            else
            {
                log.ErpOrderId = erpOrderId;
            }
            log.JobbatchId = JobbatchId;
            if (log.status == 1)
            {
                // Runs before Add, so a success clears the order's earlier status 2 and 3 rows.
                // The success entry then gets its own row, because Exist matches on status as
                // well.
                this.deleteLog(db, log);
            }
            logDal.Add(db, log);
        }

        public override void deleteLog(IDataBase db, RALDALINOrderLog model)
        {
            // Deletes only status 2 and 3 rows, which is narrower than DeleteFailLog's status!=1.
            // The scalar result is discarded.
            string sql = "delete from raldalin_sys_data..RALDALINOrderLog where OrderId=@OrderId and status in(2,3) and shopID=@shopID ";
            db.AddInParam("OrderId", model.OrderId);
            db.AddInParam("shopID", model.shopID);
            db.ExecSQLReturnObj(sql);
        }

    }
}
