/*
 * Reads and writes RALDALINBuyLog rows, one per shop and order, that record each attempt to sync a
 * buy order, on PostgreSQL. Add calls Exist first: if a row with a status other than 3 exists for
 * the same shop and order, it raises that row's syncCount and overwrites its status and desc
 * instead of inserting. The success and failure lists page results through the same IDataBase
 * sequence: AddSelect, then PageSize, SortColumnNames and GetResultToTable. Every method adds its
 * parameters to the db object passed in before it runs its SQL.
 */
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Text;

namespace RALDALIN.Client.Business.Sync.RALDALIN.PostgreSQL
{
    public class RALDALINBuyLogDal : InterFace.RALDALINBuyLogDal
    {
        /// <summary>
        /// Returns the Id of the existing log row when Exist finds one. Otherwise it returns the Id
        /// that RETURNING yields for the new row, or 0 when nothing comes back. New rows start with
        /// syncCount 1.
        /// </summary>
        public override int Add(IDataBase db, RALDALINBuyLog model)
        {
            int id = Exist(db, model);
            if (id > 0)
            {
                UpdateSyncCount(db, id, model);
                return id;
            }
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into RALDALINBuyLog(");
            // desc is quoted because it is a reserved word in PostgreSQL.
            strSql.Append("OrderId,ErpOrderId,status,content,\"desc\",createTime,JobbatchId,shopID,syncCount,updateTime)");
            strSql.Append(" values (");
            strSql.Append("@OrderId,@ErpOrderId,@status,@content,@desc,@createTime,@JobbatchId,@shopID,1,NOW())");
            strSql.Append("RETURNING id;");
            db.AddInParam("OrderId", model.OrderId);
            db.AddInParam("ErpOrderId", model.ErpOrderId);
            db.AddInParam("status", model.status);
            db.AddInParam("content", model.content);
            db.AddInParam("desc", model.desc);
            // createTime comes from the client clock, while updateTime in the same insert comes
            // from the server's NOW().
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
        /// Rows with status 3 are ignored, so an order whose only log rows have status 3 counts as
        /// absent and gets a fresh row. Returns the returned Id, or 0 when there is none.
        /// </summary>
        public override int Exist(IDataBase db, RALDALINBuyLog model)
        {
            StringBuilder strSql = new StringBuilder();
            db.AddInParam("orderID", model.OrderId);
            db.AddInParam("shopID", model.shopID);
            strSql.Append(" select Id from  RALDALINBuyLog where shopID=@shopID and orderID=@orderID and status not in(3) ");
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
        /// Starts from RaldalinNewBuy, but the p.status=1 condition on the joined log discards buy
        /// rows without a matching log. ErpOrderId is taken from the buy row's erpOrderNo, and
        /// syncStatus and message are added from that row. Under SQL comparison rules, isCancel!=1
        /// also drops rows whose isCancel is NULL.
        /// </summary>
        public override List<RALDALINBuyLog> GetSuccessList(IDataBase db, int shopId, Dictionary<string, string> param,
            int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            string selectSql = string.Format(@"select p.Id,p.OrderId,a.erpOrderNo as ErpOrderId,p.status,p.content,p.""desc"",p.createTime,p.JobbatchId,
                           a.issync as syncStatus,a.""message""
                            from RaldalinNewBuy a 
                            left join RALDALINBuyLog p on  a.orderID=p.orderID and a.shopId=p.shopId
                        where a.shopId={0} and p.status=1 and a.isCancel!=1                          
            ", shopId);
            // The order number is bound as a parameter, while shopId is an int formatted into the
            // text.
            if (param.ContainsKey("orderno") && !string.IsNullOrEmpty(param["orderno"]))
            {
                selectSql += " and p.OrderId=@OrderId";
                db.AddInParam("OrderId", param["orderno"]);
            }
            // The query is wrapped as derived table y so that the paging helper can count and sort
            // on y.Id, newest Id first.
            db.AddSelect("(" + selectSql + ") y", "y.ID");
            db.PageSize = pageSize;
            db.SortColumnNames = "y.Id desc";
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RALDALINBuyLog>();
        }

        /// <summary>
        /// Lists every log row whose status is not 1 for the shop, so both status 2 and status 3
        /// rows appear. The most recently updated rows come first.
        /// </summary>
        public override List<RALDALINBuyLog> GetFailList(IDataBase db, int shopId, Dictionary<string, string> param,
            int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            string selectSql = string.Format(@"select p.Id,p.OrderId,p.ErpOrderId,p.status,p.content,p.""desc"",p.createTime,p.JobbatchId,p.syncCount,p.updateTime
                        from RALDALINBuyLog p
                        where p.status!=1 and p.shopId={0}
                        ", shopId);
            if (param.ContainsKey("orderno") && !string.IsNullOrEmpty(param["orderno"]))
            {
                selectSql += " and p.OrderId=@OrderId";
                db.AddInParam("OrderId", param["orderno"]);
            }
            db.AddSelect("(" + selectSql + ") y", "y.ID");
            db.PageSize = pageSize;
            db.SortColumnNames = "y.updateTime desc";
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RALDALINBuyLog>();
        }

        /// <summary>
        /// Sets a new status and recomputes ErpOrderId with OrderImportUtil.getBuyNumber, which is
        /// the same helper RaldalinBuyDal.addRelation uses when it has no ERP number. shopId is
        /// converted with ToInt32IfNull(0). Returns the result of ExecSQL.
        /// </summary>
        public override bool UpdateState(IDataBase db, int logId, int status, string orderId, string shopId)
        {
            string strSql = @"update RALDALINBuyLog set ""status""=@status,ErpOrderId=@ErpOrderId where Id=@logId";
            string erpOrderId = OrderImportUtil.getBuyNumber(orderId, shopId.ToInt32IfNull(0));
            db.AddInParam("logId", logId);
            db.AddInParam("status", status);
            db.AddInParam("ErpOrderId", erpOrderId);
            return db.ExecSQL(strSql);
        }

        /// <summary>
        /// Add calls this for a repeated attempt: the latest status and desc replace the stored
        /// ones, and the counter and timestamp advance.
        /// </summary>
        public override void UpdateSyncCount(IDataBase db, int id, RALDALINBuyLog model)
        {
            db.AddInParam("ID", id);
            db.AddInParam("status", model.status);
            db.AddInParam("desc", model.desc);
            string sql = "update RALDALINBuyLog set updateTime=NOW(),syncCount=syncCount+1,status=@status,\"desc\"=@desc where ID=@ID";
            db.ExecSQL(sql);
        }

        /// <summary>
        /// Advances only syncCount and updateTime and leaves status and desc as they were.
        /// </summary>
        public override void UpdateSyncCount(IDataBase db, int id)
        {
            db.AddInParam("ID", id);
            string sql = "update RALDALINBuyLog set updateTime=NOW(),syncCount=syncCount+1 where ID=@ID";
            db.ExecSQL(sql);
        }

        public override void UpdateDesc(IDataBase db, int id, string desc)
        {
            db.AddInParam("ID", id);
            db.AddInParam("desc", desc);
            string sql = "update RALDALINBuyLog set \"desc\"=@desc where ID=@ID";
            db.ExecSQL(sql);
        }

        /// <summary>
        /// Deletes only rows with status 2 or 3 for the order and shop, so status 1 rows survive.
        /// The value returned by ExecSQLReturnObj is discarded.
        /// </summary>
        public override void deleteLog(IDataBase db, RALDALINBuyLog model)
        {
            string strSql = @"delete from RALDALINBuyLog where OrderId=@OrderId and status in(2,3) and shopID=@shopID ";
            db.AddInParam("OrderId", model.OrderId);
            db.AddInParam("shopID", model.shopID);
            db.ExecSQLReturnObj(strSql);
        }
    }
}
