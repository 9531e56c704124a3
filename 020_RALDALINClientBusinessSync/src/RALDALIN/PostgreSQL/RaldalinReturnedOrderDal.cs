/*
 * Stores and reads returned-order sync data in PostgreSQL: job batches, per-order sync log rows,
 * returned orders and their items, plus paged lists of successful and failed syncs. Every method
 * first loads its parameters onto the passed IDataBase with AddInParam and then runs the
 * statement, so the db object holds state between those calls. That state must belong to one
 * statement at a time. Inserts end with RETURNING id, so the execute call hands back the new key.
 * The paged readers wrap their query as a derived table y and set PageSize and SortColumnNames on
 * db before fetching the page.
 */
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.RALDALIN.PostgreSQL
{
    public class RaldalinReturnedOrderDal : global::RALDALIN.Client.Business.Sync.RALDALIN.InterFace.RaldalinReturnedOrderDal
    {
        /// <summary>
        /// Writes the batch times as text with "HH", which is the 24-hour clock, so a 2 PM start is
        /// stored as 14:00:00.
        /// </summary>
        public override int AddJobBatch(IDataBase db, int shopID, DateTime begin, DateTime End, int DataCount)
        {
            string sql = String.Format("insert into RaldalinReturnedOrderJobbatch(BeginTime, EndTime, DataCount,shopID) values('{0}', '{1}', {2}, {3}) RETURNING id;",
             begin.ToString("yyyy-MM-dd HH:mm:ss"),
             End.ToString("yyyy-MM-dd HH:mm:ss"),
             DataCount,
             shopID
         );
            // ToInt32IfNull(0) turns a missing result into 0, so a return of 0 means no new id
            // came back.
            return db.ExecSQLReturnObj(sql).ToInt32IfNull(0);
        }

        /// <summary>
        /// createTime and updateTime both come from the local clock here and not from the model,
        /// and the sync count of a new log row starts at 1.
        /// </summary>
        protected override int AddReturnedLog(IDataBase db, RALDALINReturnedOrderLog model)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into RaldalinReturnedOrderLog(");
            strSql.Append(@"ReturnedOrderId,ErpReturnedOrderId,status,content,""desc"",createTime,JobbatchId,shopID,updateTime,SyncCount)");
            strSql.Append(" values (");
            strSql.Append("@ReturnedOrderId,@ErpReturnedOrderId,@status,@content,@desc,@createTime,@JobbatchId,@shopID,@updateTime,@SyncCount)");
            // RETURNING id makes ExecSQLReturnObj yield the key of the inserted row.
            strSql.Append("RETURNING id;");
            db.AddInParam("ReturnedOrderId", model.ReturnedOrderId);
            db.AddInParam("ErpReturnedOrderId", model.ErpReturnedOrderId);
            db.AddInParam("status", model.status);
            db.AddInParam("content", model.content);
            db.AddInParam("desc", model.desc);
            db.AddInParam("createTime", DateTime.Now);
            db.AddInParam("updateTime", DateTime.Now);
            db.AddInParam("JobbatchId", model.JobbatchId);
            db.AddInParam("syncCount", 1);
            db.AddInParam("shopID", model.shopID);
            object result = db.ExecSQLReturnObj(strSql.ToString());

            // A null result is reported as 0 rather than thrown, so callers must treat 0 as "no
            // row id".
            if (result == null)
            {
                return 0;
            }
            else
            {
                return Convert.ToInt32(result);
            }
        }

        /// <summary>
        /// Looks up a log row by returned order, status and shop together, so the same order can
        /// have separate rows for different statuses; GetInt32 returns the ID of the match.
        /// </summary>
        protected override int GetReturnedLog(IDataBase db, RALDALINReturnedOrderLog logModel)
        {
            string sql = @"select ID from RaldalinReturnedOrderLog where ReturnedOrderId=@ReturnedOrderId and status=@status and shopID=@shopID";
            db.AddInParam("ReturnedOrderId", logModel.ReturnedOrderId);
            db.AddInParam("status", logModel.status);
            db.AddInParam("shopID", logModel.shopID);
            return db.GetInt32(sql);
        }

        /// <summary>
        /// syncCount is increased inside SQL from the stored value, so the model's count is
        /// ignored; only updateTime and desc change, while status and content stay as stored.
        /// </summary>
        protected override void UpdateReturnedLog(IDataBase db, RALDALINReturnedOrderLog logModel)
        {
            // desc is quoted because it is a reserved word in PostgreSQL (as in ORDER BY ...
            // DESC).
            string sql = @"update RaldalinReturnedOrderLog set updateTime=@updateTime,syncCount=syncCount+1,""desc""=@desc where ID=@ID";
            db.AddInParam("updateTime", DateTime.Now);
            db.AddInParam("ID", logModel.ID);
            db.AddInParam("desc", logModel.desc);
            db.ExecSQL(sql);
        }

        /// <summary>
        /// Unlike the log insert, this takes createTime and updateTime from the model, and a null
        /// returnedFee is stored as 0.
        /// </summary>
        public override int AddRaldalinReturnedOrder(IDataBase db, RaldalinReturnedOrder model)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into RaldalinNewReturnedOrder(");
            strSql.Append("returnedOrderID,erpReturnedOrderID,orderID,userCode,userName,returnedFee,issync,createTime,updateTime,description,shopID)");
            strSql.Append(" values (");
            strSql.Append("@returnedOrderID,@erpReturnedOrderID,@orderID,@userCode,@userName,@returnedFee,@issync,@createTime,@updateTime,@description,@shopID)");
            strSql.Append("RETURNING id;");
            db.AddInParam("returnedOrderID", model.returnedOrderID);
            db.AddInParam("erpReturnedOrderID", model.erpReturnedOrderID);
            db.AddInParam("orderID", model.orderID);
            db.AddInParam("userCode", model.userCode);
            db.AddInParam("userName", model.userName);
            db.AddInParam("returnedFee", model.returnedFee.ToDecimalIfNull(0));
            db.AddInParam("issync", model.issync);
            db.AddInParam("createTime", model.createTime);
            db.AddInParam("updateTime", model.updateTime);
            db.AddInParam("description", model.description);
            db.AddInParam("shopID", model.shopID);
            object result = db.ExecSQLReturnObj(strSql.ToString());
            if (result == null)
            {
                return 0;
            }
            else
            {
                return Convert.ToInt32(result);
            }
        }

        /// <summary>
        /// Each quantity and money field falls back to 0 when null, so a line with no returnedPrice
        /// is saved with price 0 instead of failing.
        /// </summary>
        public override int AddRaldalinRetrunedOrderItems(IDataBase db, RaldalinNewReturnedOrderItems model)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into RaldalinNewReturnedOrderItems(");
            strSql.Append("returnedOrderID,returnedItemID,skuID,skuNo,skuName,buyQty,alreadyReturnedQty,returnedQty,returnedPrice,returnedTotal,shopID)");
            strSql.Append(" values (");
            strSql.Append("@returnedOrderID,@returnedItemID,@skuID,@skuNo,@skuName,@buyQty,@alreadyReturnedQty,@returnedQty,@returnedPrice,@returnedTotal,@shopID)");
            strSql.Append("RETURNING id;");
            db.AddInParam("returnedOrderID", model.returnedOrderID);
            db.AddInParam("returnedItemID", model.returnedItemID);
            db.AddInParam("skuID", model.skuID);
            db.AddInParam("skuNo", model.skuNo);
            db.AddInParam("skuName", model.skuName);
            db.AddInParam("buyQty", model.buyQty.ToDecimalIfNull(0));
            db.AddInParam("alreadyReturnedQty", model.alreadyReturnedQty.ToDecimalIfNull(0));
            db.AddInParam("returnedQty", model.returnedQty.ToDecimalIfNull(0));
            db.AddInParam("returnedPrice", model.returnedPrice.ToDecimalIfNull(0));
            db.AddInParam("returnedTotal", model.returnedTotal.ToDecimalIfNull(0));
            db.AddInParam("shopID", model.shopID);
            object result = db.ExecSQLReturnObj(strSql.ToString());
            if (result == null)
            {
                return 0;
            }
            else
            {
                return Convert.ToInt32(result);
            }
        }

        /// <summary>
        /// Returns status 1 log rows. syncStatus is the issync of the first
        /// RaldalinNewReturnedOrder row with the same returnedOrderID, and it is null when no such
        /// row exists.
        /// </summary>
        public override List<RALDALINReturnedOrderLog> GetReturnedOrderSuccessList(IDataBase db, int shopId, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            string sql = String.Format(@"select p.Id,p.ReturnedOrderId,p.ErpReturnedOrderId,p.status,p.content,p.""desc"",p.createTime,p.JobbatchId,
                           (select issync from RaldalinNewReturnedOrder where returnedOrderID=p.ReturnedOrderId limit 1) as syncStatus
                        from RaldalinReturnedOrderLog p
                        where p.shopId={0} and p.status=1 ", shopId);

            // The orderno filter is a substring match: "123" becomes %123% and matches both
            // "A12345" and "1230".
            if (param.ContainsKey("orderno") && !String.IsNullOrEmpty(param["orderno"]))
            {
                sql += " and p.ReturnedOrderId like @ReturnedOrderId";
                db.AddInParam("ReturnedOrderId", "%" + param["orderno"] + "%");
            }

            // The query becomes derived table y so db can page it; with the sort "y.Id desc", page
            // 1 holds the highest log ids.
            db.AddSelect("(" + sql + ") y", "y.Id");
            db.PageSize = pageSize;
            db.SortColumnNames = "y.Id desc";
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RALDALINReturnedOrderLog>();
        }

        /// <summary>
        /// Lists all job batches of the shop with their success and fail counts, in pages and with
        /// the highest ID first.
        /// </summary>
        public override List<RaldalinReturnedOrderJobbatch> GetReturnedOrderJobList(IDataBase db, int shopID, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            string sql = String.Format(@"select p.ID,p.BeginTime,p.EndTime,p.DataCount,p.successCount,p.failCount from RaldalinReturnedOrderJobbatch p where p.shopID={0}", shopID);
            db.AddSelect("(" + sql + ") y", "y.ID");
            db.PageSize = pageSize;
            db.SortColumnNames = "y.ID desc";
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinReturnedOrderJobbatch>();
        }

        /// <summary>
        /// Returns non-success rows, but the subquery drops every order that also has a status 1
        /// row for the same shop. Once an order succeeds, its earlier failures leave this list;
        /// until then, each failed attempt is listed as its own row.
        /// </summary>
        public override List<RALDALINReturnedOrderLog> GetFailList(IDataBase db, int shopId, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            string sql = String.Format(@"select p.Id,p.ReturnedOrderId,p.ErpReturnedOrderId,p.status,p.content,p.""desc"",p.createTime,p.JobbatchId,p.updateTime,p.syncCount
                            from RaldalinReturnedOrderLog p
                            where p.shopId={0} and p.status !=1 
                            and p.ReturnedOrderId not in(select ReturnedOrderId from RaldalinReturnedOrderLog p1 where p1.ReturnedOrderId=p.ReturnedOrderId and p1.status=1 and p1.shopID={1})", shopId, shopId);
            if (param.ContainsKey("orderno") && !String.IsNullOrEmpty(param["orderno"]))
            {
                sql += " and p.ReturnedOrderId like @ReturnedOrderId";
                db.AddInParam("ReturnedOrderId", "%" + param["orderno"] + "%");
            }
            db.AddSelect("(" + sql + ") y", "y.Id");
            db.PageSize = pageSize;
            db.SortColumnNames = "y.Id desc"; return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RALDALINReturnedOrderLog>();
        }

        /// <summary>
        /// This list is not paged. A null or empty orderIds returns every log row of the shop.
        /// </summary>
        public override List<RALDALINReturnedOrderLog> GetReturnedOrderLogList(IDataBase db, int shopId, List<string> orderIds)
        {
            string sql = @"select p.Id,p.ReturnedOrderId,p.ErpReturnedOrderId,p.status,p.content,p.desc,p.createTime,p.JobbatchId,p.updateTime,p.syncCount  from 
                            RaldalinReturnedOrderLog p  where p.shopId=@shopId ";
            db.AddInParam("shopId", shopId.ToString());
            if (orderIds != null && orderIds.Any())
            {
                List<string> paramNames = new List<string>();
                // Each id gets its own numbered parameter: two ids give "p.ReturnedOrderId in
                // (@orderId0,@orderId1)".
                for (int i = 0; i < orderIds.Count; i++)
                {
                    paramNames.Add("@orderId" + i);
                    db.AddInParam("orderId" + i, orderIds[i]);
                }
                // The IN condition goes to db through AddFilter instead of into the sql string, so
                // db combines it with the base query when GetDataTable runs.
                db.AddFilter(" p.ReturnedOrderId in (" + String.Join(",", paramNames) + ") ");
            }
            return db.GetDataTable(sql).ToEntitiyList<RALDALINReturnedOrderLog>();
        }
    }
}
