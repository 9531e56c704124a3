/*
 * Records the outcome of order upload attempts per shop in the RALDALINBuyLog table and reads them
 * back. Add first calls Exist; when a row with a status other than '3' already exists for the same
 * order and shop, it reuses that row through UpdateSyncCount, otherwise it inserts a new row with
 * syncCount 1. Later calls change a row by its Id through UpdateState, UpdateDesc or the id-only
 * UpdateSyncCount, and deleteLog removes an order's status 2 and 3 rows. GetSuccessList pages
 * through status 1 rows and GetFailList through all other rows. Every method passes its values to
 * the SQL as parameters added on the given db.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP;
using RALDALIN.Client.Business.Sync.ERP.Version;

namespace RALDALIN.Client.Business.Sync.RALDALIN.Independent
{
    /// <summary>
    /// 订单log
    /// </summary>
    public class RALDALINBuyLogDal:InterFace.RALDALINBuyLogDal
    {

        /// <summary>
        /// Returns the Id of the log row for this order and shop. This is the existing row's Id,
        /// the new identity after an insert, or 0 when the insert hands back no value.
        /// </summary>
        public override int Add(Infrastructure.DataBase.IDataBase db, Model.RALDALINBuyLog model)
        {
            
            // Rows with status 3 are not seen by Exist. For example, an order whose only log row
            // has status 3 gets a second row here rather than a higher retry count.
            int id = Exist(db,model);
            if (id > 0)
            {
                // A repeated attempt keeps a single row: its syncCount goes up by one, and status
                // and desc are overwritten with this attempt's values.
                UpdateSyncCount(db,id,model);
                return  id;
            }

            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into raldalin_sys_data..RALDALINBuyLog(");
            strSql.Append("OrderId,ErpOrderId,status,content,[desc],createTime,JobbatchId,shopID,syncCount,updateTime)");
            strSql.Append(" values (");
            // syncCount starts at 1 and updateTime uses the database clock, while createTime below
            // comes from the client clock.
            strSql.Append("@OrderId,@ErpOrderId,@status,@content,@desc,@createTime,@JobbatchId,@shopID,1,GETDATE())");            
            // The appended select returns the new row's identity in the same round trip, so the
            // caller gets its Id without a second query.
            strSql.Append(";select @@IDENTITY");
            db.AddInParam("OrderId", model.OrderId);
            db.AddInParam("ErpOrderId",model.ErpOrderId );            
            db.AddInParam("status", model.status);
            db.AddInParam("content", model.content);
            db.AddInParam("desc", model.desc);
            db.AddInParam("createTime", DateTime.Now);            
            db.AddInParam("JobbatchId", model.JobbatchId);
            db.AddInParam("shopID", model.shopID);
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
        /// 该订单日志是否存在
        /// </summary>
        public override int Exist(Infrastructure.DataBase.IDataBase db, Model.RALDALINBuyLog model)
        {
            // Returns the Id found for this shop and order, ignoring rows with status '3', or 0
            // when nothing matches.
            StringBuilder strSql = new StringBuilder();
            db.AddInParam("orderID", model.OrderId);
            db.AddInParam("shopID", model.shopID);
            strSql.Append(" select Id from  raldalin_sys_data..RALDALINBuyLog where shopID=@shopID and orderID=@orderID and status not in('3') ");            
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
        /// 获取上传日志,正确列表
        /// </summary>
        public override List<RALDALINBuyLog> GetSuccessList(IDataBase db, int shopId, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            // The join starts from RaldalinNewBuy, so only orders in that table are listed. The
            // erpOrderNo, issync and message columns come from that table, not from the log.
            db.AddSelect(@"
               raldalin_sys_data..RaldalinNewBuy a 
               left join raldalin_sys_data..RALDALINBuyLog p on  a.orderID=p.orderID and a.shopId=p.shopId ", "p.ID");
            db.ColumnNames = @" p.Id,p.OrderId,a.erpOrderNo as ErpOrderId,p.status,p.content,p.[desc],p.createTime,p.JobbatchId,
                           a.issync as syncStatus,a.[message]
                           ";
            // Only status 1 log rows are listed. A non-empty orderno entry in param narrows the
            // list to that order.
            db.AddInWhere("p.status", "1");
            if (param.ContainsKey("orderno"))
            {
                if (!string.IsNullOrEmpty(param["orderno"]))
                {
                    db.AddInWhere("p.OrderId", param["orderno"]);
                }
            }
            db.AddInWhere("a.shopId", shopId.ToString());
            // Orders flagged as cancelled (isCancel 1) in RaldalinNewBuy are left out.
            db.AddFilter("a.isCancel!=1");
            db.PageSize = pageSize;
            // The newest RaldalinNewBuy rows come first.
            db.SortColumnNames = "a.Id desc";
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RALDALINBuyLog>();
        }

        /// <summary>
        /// 获取上传日志,失败列表
        /// </summary>
        public override List<RALDALINBuyLog> GetFailList(IDataBase db, int shopId, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            // Reads the log table alone, with no join, so failed rows are listed even for orders
            // that have no RaldalinNewBuy row.
            db.AddSelect("raldalin_sys_data..RALDALINBuyLog p ", "p.ID");
            db.ColumnNames = @"  p.Id,p.OrderId,p.ErpOrderId,p.status,p.content,p.[desc],p.createTime,p.JobbatchId,p.syncCount,p.updateTime ";
            // Any status other than 1 counts as a failure here, including 2 and 3.
            db.AddFilter("p.status!=1");
            if (param.ContainsKey("orderno"))
            {
                if (!string.IsNullOrEmpty(param["orderno"]))
                {
                    db.AddInWhere("p.OrderId", param["orderno"]);
                }
            }
            db.AddInWhere("p.shopId", shopId.ToString());
            
            db.PageSize = pageSize;
            // Sorting on updateTime puts the most recently added or retried rows first. UpdateDesc
            // leaves updateTime unchanged, so it does not move a row in this order.
            db.SortColumnNames = "p.updateTime desc";
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RALDALINBuyLog>();
        }


        public override RALDALINBuyLog GetModel(IDataBase db,int logId)
        {
            // Returns the row whose Id is logId, with all its columns mapped onto RALDALINBuyLog.
            string sql = "select * from raldalin_sys_data..RALDALINBuyLog p where p.Id=@logId";            
            db.AddInParam("logId", logId);
            return db.GetEntity<RALDALINBuyLog>(sql);
        }

        public override RALDALINBuyLog GetModel(IDataBase db, string orderId,int shopId)
        {
            // Unlike Exist, no status filter applies here, so a status 3 row for the order can be
            // returned.
            string sql = "select * from raldalin_sys_data..RALDALINBuyLog p where p.orderId=@orderId and shopId=@shopId";
            db.AddInParam("orderId", orderId);
            db.AddInParam("shopId", shopId);  
            return db.GetEntity<RALDALINBuyLog>(sql);
        }


        /// <param name="logId">logId</param>
        /// <param name="status">状态</param>
        /// <param name="orderId">订单号</param>
        /// <param name="shopId">店铺id</param>
        public override bool UpdateState(IDataBase db,int logId, int status,string orderId,string shopId)
        {
            string strSql = "update raldalin_sys_data..RALDALINBuyLog set [status]=@status,ErpOrderId=@ErpOrderId where Id=@logId";

            // The stored ErpOrderId is recomputed from the order id and shop instead of being
            // taken from the caller. shopId is converted with ToInt32IfNull(0) before the call.
            string erporderid = OrderImportUtil.getBuyNumber(orderId, shopId.ToInt32IfNull(0));
            db.AddInParam("logId",logId);                       
            db.AddInParam("status", status);
            db.AddInParam("ErpOrderId", erporderid);
            return db.ExecSQL(strSql);
        }

        /// <summary>
        /// Records a repeated attempt on row id. It sets updateTime to the database time, raises
        /// syncCount by one, and copies status and desc from the model; Add relies on it for
        /// existing rows.
        /// </summary>
        public override void UpdateSyncCount(IDataBase db,int id,RALDALINBuyLog model)
        {
            db.AddInParam("ID", id);
            db.AddInParam("status", model.status);
            db.AddInParam("desc", model.desc);
            string strSql = "update raldalin_sys_data..RALDALINBuyLog set updateTime=GETDATE(),syncCount=syncCount+1,status=@status,[desc]=@desc where ID=@ID";
            db.ExecSQL(strSql);
        }

        /// <summary>
        /// Does the same count and time update as the overload above, but leaves status and desc as
        /// they were.
        /// </summary>
        public override void UpdateSyncCount(IDataBase db, int id)
        {
            db.AddInParam("ID", id);
            string strSql = "update raldalin_sys_data..RALDALINBuyLog set updateTime=GETDATE(),syncCount=syncCount+1 where ID=@ID";
            db.ExecSQL(strSql);
        }


        /// <summary>
        /// Changes only desc; status, syncCount and updateTime keep their values.
        /// </summary>
        public override void UpdateDesc(IDataBase db, int id, string desc)
        {
            db.AddInParam("ID", id);
            db.AddInParam("desc",desc);            
            string strSql = "update raldalin_sys_data..RALDALINBuyLog set [desc]=@desc where ID=@ID";
            db.ExecSQL(strSql);
        }


        public override void deleteLog(IDataBase db, RALDALINBuyLog model)
        {
            // Only the order's status 2 and 3 rows in this shop are removed, so any status 1 row
            // stays. The value returned by the call is not used.
            string strSql = "delete from raldalin_sys_data..RALDALINBuyLog where OrderId=@OrderId and status in(2,3) and shopID=@shopID ";
            db.AddInParam("OrderId", model.OrderId);
            db.AddInParam("shopID", model.shopID);
            db.ExecSQLReturnObj(strSql);
        }
    }
}
