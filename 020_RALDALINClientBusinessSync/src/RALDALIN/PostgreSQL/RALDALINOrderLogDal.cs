/*
 * Records and queries the per-order sync log in PostgreSQL. Add inserts a new log row, unless
 * Exist reports an id above zero; in that case it refreshes that row through UpdateSyncCount, so
 * repeated attempts for one order raise syncCount instead of adding rows. GetSuccessList and
 * GetFailList split the log by status (1 versus any other value) and page their results through
 * the paging settings on db. GetSuccessList then fills each row's buy logs with one extra query
 * through GetRALDALINBuyLog. Methods that bind values stage them on db with AddInParam before
 * running the statement that uses them.
 */
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using System;
using System.Text;
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.ERP.Version;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.RALDALIN.PostgreSQL
{
   public class RALDALINOrderLogDal : InterFace.RALDALINOrderLogDal
   {
        public override int Add(IDataBase db, RALDALINOrderLog model)
        {
            //插入之前先判断是否已存在
            var id = Exist(db, model);
            // A positive id means a row already exists. That row is updated in place and its id is
            // returned, so the insert below never runs for it.
            if (id > 0)
            {
                UpdateSyncCount(db, id, model);
                return id;
            } 

            StringBuilder sql = new StringBuilder();
            sql.Append("insert into RALDALINOrderLog(");
            // desc is quoted because it is a reserved word in PostgreSQL. A new row starts with
            // syncCount 1 and updateTime set by the server's NOW(), while createTime comes from
            // the client clock.
            sql.Append("OrderId,ErpOrderId,parentOrderId,status,content,\"desc\",createTime,JobbatchId,shopID,syncCount,updateTime)");
            sql.Append(" values (");
            sql.Append("@OrderId,@ErpOrderId,@parentOrderId,@status,@content,@desc,@createTime,@JobbatchId,@shopID,1,NOW())");
            // RETURNING id makes the insert yield the new row's id as a single value.
            sql.Append("RETURNING id;");

            db.AddInParam("OrderId", model.OrderId);
            db.AddInParam("ErpOrderId", model.ErpOrderId); 
            db.AddInParam("status", model.status);
            db.AddInParam("content",  model.content);
            db.AddInParam("desc", model.desc);
            db.AddInParam("createTime", DateTime.Now);
            db.AddInParam("JobbatchId", model.JobbatchId);
            db.AddInParam("shopID", model.shopID);
            db.AddInParam("parentOrderId", model.ParentOrderId);
            var ret = db.ExecSQLReturnObj(sql.ToString());
            // When no value comes back the method returns 0, which callers can tell apart from a
            // real id.
            if (ret == null)
            {
                return 0;
            } 
            return Convert.ToInt32(ret);
        }

        public override List<RALDALINOrderLog> GetSuccessList(IDataBase db,int shopId, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            // Lists only successful log rows (status 1) whose order is not cancelled and whose
            // order row matches on order id, ERP number and shop. ErpOrderId is read from the
            // order's erpOrderNo.
            string sql = string.Format(
                            @"select p.Id,p.OrderId,a.erpOrderNo as ErpOrderId,p.status,p.content,p.""desc"",p.createTime,p.updateTime,p.JobbatchId,
                        a.issync as syncStatus,a.message,a.parentOrderId AS ParentOrderId,a.IsAddBuyBill,SyncPayState,a.SyncOrderStopOutStorage
                        from RaldalinNewOrder a 
                        inner join RALDALINOrderLog p on  a.orderID=p.orderID and a.erpOrderNo=p.ErpOrderId and a.shopId=p.shopId
                        where a.shopId={0} and p.status=1 and a.isCancel!=1", shopId);

            if (param.ContainsKey("orderno") && !string.IsNullOrEmpty(param["orderno"]))
            {
                sql += " and p.OrderId like @orderno";
                // The order number is matched as a substring: "123" becomes the pattern "%123%".
                db.AddInParam("orderno", "%" + param["orderno"] + "%");
            } 

            if (param.ContainsKey("syncStatus") && !string.IsNullOrWhiteSpace(param["syncStatus"]))
            {
                sql += @" and a.issync=@syncStatus";
                db.AddInParam("syncStatus", param["syncStatus"].ToInt32IfNullOrEmpty());
            }
              
            // The filtered query is wrapped as derived table y so db can page it by y.Id, newest
            // first.
            db.AddSelect("(" + sql + ") y", "y.Id");
            db.PageSize = pageSize;
            db.SortColumnNames = "y.Id desc";
            List<RALDALINOrderLog> list = db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RALDALINOrderLog>();
            // With no rows the list is returned unchanged, and the buy-log query is skipped.
            if (list == null || list.Count < 1)
            {
                return list;
            }
            List<string> orderIds = list.Select(s => s.OrderId).ToList();
            // One query fetches buy logs for every order on the page. Each row then takes the logs
            // matching its OrderId, and FindAll gives an empty list when there are none.
            List<RALDALINBuyLog> raldalinBuyLogs = GetRALDALINBuyLog(db, shopId, orderIds);
            foreach (var item in list)
            {
                item.RALDALINBuyLog = raldalinBuyLogs.FindAll(x => x.OrderId == item.OrderId);
            } 

            return list; 
        }
        public override List<RALDALINBuyLog> GetRALDALINBuyLog(IDataBase db, int shopId, List<string> orderIds)
        {
            List<RALDALINBuyLog> list = new List<RALDALINBuyLog>();
            // A null or empty id list returns an empty list without querying.
            if (orderIds == null || orderIds.Count < 1)
            {
                return list;
            }
            // ToJoinSqlString turns the order ids into the text placed inside the in(...) clause.
            string join = orderIds.ToJoinSqlString();
            string sql = string.Format(
                                @"SELECT q.orderID,q.ErpOrderId,q.status,q.""desc""
                                FROM RALDALINBuyLog q
                                WHERE q.orderID in({0})
                                AND q.shopID ={1};
                                ", join, shopId);

            list = db.GetDataTable(sql).ToEntitiyList<RALDALINBuyLog>();
            return list;
        }

        public override List<RALDALINOrderLog> GetFailList(IDataBase db, int shopId, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            // Every status other than 1 counts as a failure here. ErpOrderId comes from the log
            // row itself, since no order table is joined.
            string sql = string.Format(
                            @"select p.Id,p.OrderId,p.ErpOrderId,p.status,p.content,p.""desc"",p.createTime,p.JobbatchId,p.syncCount,p.updateTime
                            from RALDALINOrderLog p 
                            where p.shopId={0} and p.status!=1",shopId);

            if (param.ContainsKey("orderno") && !string.IsNullOrEmpty(param["orderno"]))
            {
                sql += " and p.OrderId like @orderno";
                db.AddInParam("orderno", "%" + param["orderno"] + "%");
            }

            db.AddSelect("(" + sql + ") y", "y.Id");
            db.PageSize = pageSize;
            // Sorting by updateTime puts the most recently retried or changed rows first.
            db.SortColumnNames = "y.updateTime desc";
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RALDALINOrderLog>();
        }

        public override bool UpdateState(IDataBase db, int logId, int status,string orderId,string shopId)
        {
            string sql = @"update RALDALINOrderLog set status=@status,ErpOrderId=@ErpOrderId where Id=@logId";
            // The ERP number is rebuilt from the order id and the shop id. The shop id arrives as
            // a string and is converted before the call.
            string erpOrderId=OrderImportUtil.getErpNumber(orderId, shopId.ToInt32IfNull(0));
            db.AddInParam("logId", logId);
            db.AddInParam("status", status);
            db.AddInParam("ErpOrderId", erpOrderId);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Used by Add for an existing row. Besides raising syncCount and stamping updateTime, it
        /// overwrites status, desc and content with the latest attempt, so a row at syncCount 2
        /// reaches 3.
        /// </summary>
        public override void UpdateSyncCount(IDataBase db, int id, RALDALINOrderLog model)
        {
            db.AddInParam("ID", id);
            db.AddInParam("status", model.status);
            db.AddInParam("desc", model.desc);
            db.AddInParam("content", model.content);
            string sql = @"update RALDALINOrderLog set updateTime=NOW(),syncCount=syncCount+1,status=@status,""desc""=@desc,""content""=@content where ID=@ID";
            db.ExecSQL(sql);
        }
        /// <summary>
        /// Targets rows by shop and order id rather than by log id, so every matching row gets the
        /// new content. Status and syncCount stay as they are.
        /// </summary>
        public override void UpdateConcent(IDataBase db, int shopId ,string orderId, string content)
        {
            db.AddInParam("content", content);
            db.AddInParam("orderId", orderId);
            db.AddInParam("shopId", shopId);
            string sql = @"update RALDALINOrderLog set updateTime=NOW(),""content""=@content where shopId=@shopId and orderId=@orderId";
            db.ExecSQL(sql);
        }
        /// <summary>
        /// Increments syncCount and stamps updateTime only; status, desc and content are left
        /// alone.
        /// </summary>
        public override void UpdateSyncCount(IDataBase db, int id)
        {
            db.AddInParam("ID", id);
            string sql = @"update RALDALINOrderLog set updateTime=NOW(),syncCount=syncCount+1 where ID=@ID";
            db.ExecSQL(sql);
        }

        /// <summary>
        /// Changes desc alone. updateTime is not touched, so the row keeps its place in
        /// GetFailList's ordering.
        /// </summary>
        public override void UpdateDesc(IDataBase db, int id, string desc)
        {
            db.AddInParam("ID", id);
            db.AddInParam("desc", desc);
            string sql = @"update RALDALINOrderLog set ""desc""=@desc where ID=@ID";
            db.ExecSQL(sql);
        }
   }
}
