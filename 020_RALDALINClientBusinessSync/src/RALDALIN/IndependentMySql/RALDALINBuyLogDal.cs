/*
 * Keeps one purchase-sync log row per shop order in raldalin_sys_data.RALDALINBuyLog and serves
 * paged views of those rows. Add first asks Exist for a matching row. If it finds one, it updates
 * that row through UpdateSyncCount instead of inserting, so repeated sync attempts for an order
 * accumulate on one row. GetSuccessList joins the order table RaldalinNewBuy to list status-1 logs
 * together with the order's ERP number, sync flag and message. GetFailList reads the log table
 * alone for every other status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.Business.Sync.RALDALIN.IndependentMySql
{
    public class RALDALINBuyLogDal : InterFace.RALDALINBuyLogDal
    {
        public override int Add(IDataBase db, RALDALINBuyLog model)
        {
            // Exist returns the Id of a matching row, or 0 when none is found, so any positive
            // value means "already logged".
            int id = Exist(db, model);
            if (id > 0)
            {
                // For an existing row, syncCount goes up by one and status and desc take the new
                // values. The existing Id is returned, so callers cannot tell an update from an
                // insert.
                UpdateSyncCount(db, id, model);
                return id;
            }

            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into raldalin_sys_data.RALDALINBuyLog(");
            strSql.Append("OrderId,ErpOrderId,status,content,[desc],createTime,JobbatchId,shopID,syncCount,updateTime)");
            strSql.Append(" values (");
            // A new row starts with syncCount 1, and updateTime comes from the database clock.
            // createTime is taken from the client clock below.
            strSql.Append("@OrderId,@ErpOrderId,@status,@content,@desc,@createTime,@JobbatchId,@shopID,1,GETDATE())");
            strSql.Append(";select @@IDENTITY");
            db.AddInParam("OrderId", model.OrderId);
            db.AddInParam("ErpOrderId", model.ErpOrderId);
            db.AddInParam("status", model.status);
            db.AddInParam("content", model.content);
            db.AddInParam("desc", model.desc);
            db.AddInParam("createTime", DateTime.Now);
            db.AddInParam("JobbatchId", model.JobbatchId);
            db.AddInParam("shopID", model.shopID);
            // The trailing select @@IDENTITY makes the new row's Id the scalar result. A null
            // result becomes 0, which callers see as a failed insert.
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

        public override int Exist(IDataBase db, RALDALINBuyLog model)
        {
            StringBuilder strSql = new StringBuilder();
            db.AddInParam("orderID", model.OrderId);
            db.AddInParam("shopID", model.shopID);
            // A row whose status is '3' does not count as existing, so an order whose only log has
            // status 3 gets a fresh row from Add.
            strSql.Append(" select Id from  raldalin_sys_data.RALDALINBuyLog where shopID=@shopID and orderID=@orderID and status not in('3') ");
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
        public override List<RALDALINBuyLog> GetSuccessList(IDataBase db, int shopId, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            // The source is RaldalinNewBuy left-joined to the log on order and shop. The status
            // filter below then keeps only rows that have a status-1 log.
            db.AddSelect(@"
               raldalin_sys_data.RaldalinNewBuy a 
               left join raldalin_sys_data.RALDALINBuyLog p on  a.orderID=p.orderID and a.shopId=p.shopId ", "p.ID");
            // ErpOrderId is filled from the order's erpOrderNo, not from the log's own column. The
            // order's issync is read into syncStatus.
            db.ColumnNames = @" p.Id,p.OrderId,a.erpOrderNo as ErpOrderId,p.status,p.content,p.[desc],p.createTime,p.JobbatchId,
                           a.issync as syncStatus,a.[message]
                           ";
            db.AddInWhere("p.status", "1");
            // The order-number filter is applied only when param holds a non-empty "orderno".
            if (param.ContainsKey("orderno") && !string.IsNullOrEmpty(param["orderno"]))
            {
                db.AddInWhere("p.OrderId", param["orderno"]);
            }
            db.AddInWhere("a.shopId", shopId.ToString());
            // Orders flagged isCancel=1, as RaldalinBuyDal.UpdateCancel does, are hidden. Rows set
            // to -1 by UpdateSyncTag or UpdateSyncMessage still show.
            db.AddFilter("a.isCancel!=1");
            db.PageSize = pageSize;
            db.SortColumnNames = "a.Id desc";
            // Results are sorted newest order first; rowCount and pageCount are filled by the
            // paged query.
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RALDALINBuyLog>();
        }


        public override List<RALDALINBuyLog> GetFailList(IDataBase db, int shopId, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            db.AddSelect("raldalin_sys_data.RALDALINBuyLog p ", "p.ID");
            db.ColumnNames = "  p.Id,p.OrderId,p.ErpOrderId,p.status,p.content,p.[desc],p.createTime,p.JobbatchId,p.syncCount,p.updateTime ";
            // Every log whose status is not 1 is treated as a failure here.
            db.AddFilter("p.status!=1");
            if (param.ContainsKey("orderno") && !string.IsNullOrEmpty(param["orderno"]))
            {
                db.AddInWhere("p.OrderId", param["orderno"]);
            }
            db.AddInWhere("p.shopId", shopId.ToString());
            db.PageSize = pageSize;
            // Sorting by updateTime puts the most recently retried logs first, since each
            // UpdateSyncCount call refreshes it.
            db.SortColumnNames = "p.updateTime desc";
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RALDALINBuyLog>();
        }

        public override RALDALINBuyLog GetModel(IDataBase db, int logId)
        {
            string sqlSel = "select * from raldalin_sys_data.RALDALINBuyLog p where p.Id=@logId";
            db.AddInParam("logId", logId);
            return db.GetEntity<RALDALINBuyLog>(sqlSel);
        }

        /// <summary>
        /// Unlike Exist, there is no status filter here, so a status-3 row can be returned.
        /// </summary>
        public override RALDALINBuyLog GetModel(IDataBase db, string orderId, int shopId)
        {
            string sqlSel = "select * from raldalin_sys_data.RALDALINBuyLog p where p.orderId=@orderId and shopId=@shopId";
            db.AddInParam("orderId", orderId);
            db.AddInParam("shopId", shopId);
            return db.GetEntity<RALDALINBuyLog>(sqlSel);
        }

        public override bool UpdateState(IDataBase db, int logId, int status, string orderId, string shopId)
        {
            string sqlSel = "update raldalin_sys_data.RALDALINBuyLog set [status]=@status,ErpOrderId=@ErpOrderId where Id=@logId";
            // The ERP id is recomputed from orderId and shopId through
            // OrderImportUtil.getBuyNumber. The row itself is matched by logId alone.
            string erpOrderNo = OrderImportUtil.getBuyNumber(orderId, shopId.ToInt32IfNull());
            db.AddInParam("logId", logId);
            db.AddInParam("status", status);
            db.AddInParam("ErpOrderId", erpOrderNo);
            return db.ExecSQL(sqlSel);
        }

        public override void UpdateSyncCount(IDataBase db, int id, RALDALINBuyLog model)
        {
            db.AddInParam("ID", id);
            db.AddInParam("status", model.status);
            db.AddInParam("desc", model.desc);
            string sql = @"update raldalin_sys_data.RALDALINBuyLog set updateTime=GETDATE(),syncCount=syncCount+1,status=@status,[desc]=@desc where ID=@ID";
            db.ExecSQL(sql);
        }

        /// <summary>
        /// This overload only bumps syncCount and updateTime and leaves status and desc as they
        /// are.
        /// </summary>
        public override void UpdateSyncCount(IDataBase db, int id)
        {
            db.AddInParam("ID", id);
            string sql = @"update raldalin_sys_data.RALDALINBuyLog set updateTime=GETDATE(),syncCount=syncCount+1 where ID=@ID";
            db.ExecSQL(sql);
        }

        public override void UpdateDesc(IDataBase db, int id, string desc)
        {
            db.AddInParam("ID", id);
            db.AddInParam("desc", desc);
            string sql = @"update raldalin_sys_data.RALDALINBuyLog set [desc]=@desc where ID=@ID";
            db.ExecSQL(sql);
        }
        public override void deleteLog(IDataBase db, RALDALINBuyLog model)
        {
            // Only logs with status 2 or 3 are removed for the order, so a status-1 log survives.
            string sql = @"delete from raldalin_sys_data.RALDALINBuyLog where OrderId=@OrderId and status in(2,3) and shopID=@shopID ";
            db.AddInParam("OrderId", model.OrderId);
            db.AddInParam("shopID", model.shopID);
            db.ExecSQLReturnObj(sql);
        }
    }
}
