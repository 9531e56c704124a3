/*
 * Keeps a sync log in QCTABillLog: one row per shop and payment number, holding the status, the
 * serialized source item, a description, a retry count and timestamps. addLog is the entry point.
 * It builds a QCTABillLog from a PayListItemResult and first deletes earlier status 2 or 3 rows
 * when the new status is 1. It then passes the row to Add, which either updates a matching row
 * through UpdateSyncCount or inserts a new one. The two paged queries split the log by status:
 * GetSuccessList joins status 1 rows to RaldalinNewABill, and GetFailList lists every other
 * status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.ERP.Version;

namespace RALDALIN.Client.Business.Sync.RALDALIN.Independent
{
    /// <summary>
    /// 订单信息
    /// </summary>
    public class QCTABillLogDal : global::RALDALIN.Client.Business.Sync.RALDALIN.InterFace.QCTABillLogDal
    {
        /// <summary>
        /// 增加
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public override int Add(IDataBase db, QCTABillLog model)
        {
            // Exist returns the Id of a row for the same shop and payNo whose status is not 3.
            // When such a row is found, that row is updated instead of inserted, so repeated syncs
            // of one payment raise its syncCount rather than adding rows.
            var exist = Exist(db, model);
            if (exist > 0)
            {
                // The existing row takes the new status and desc, and the method returns that
                // row's Id, just as an insert would return the new one.
                UpdateSyncCount(db, exist, model);
                return exist;
            }
            StringBuilder builder = new StringBuilder("insert into raldalin_sys_data..QCTABillLog(");
            builder.Append("payNo,ErpPayNO,status,content,[desc],createTime,JobbatchId,shopID,syncCount,updateTime)");
            builder.Append(" values (");
            // A new row starts with syncCount 1. updateTime comes from the database clock
            // (GETDATE), while createTime comes from the client's DateTime.Now.
            builder.Append(@"@payNo,@ErpPayNO,@status,@content,@desc,@createTime,@JobbatchId,@shopID,1,GETDATE())");
            // The trailing select returns the identity generated in this session, which becomes
            // the returned Id; a null result gives 0.
            builder.Append(";select @@IDENTITY");


            db.AddInParam("payNo", model.payNo);
            db.AddInParam("ErpPayNO", model.ErpPayNO);
            db.AddInParam("status", model.status);
            db.AddInParam("content", model.content);
            db.AddInParam("desc", model.desc);
            db.AddInParam("createTime", DateTime.Now);
            db.AddInParam("JobbatchId", model.JobbatchId);
            db.AddInParam("shopID", model.shopID);
            var res = db.ExecSQLReturnObj(builder.ToString());
            if (res == null) return 0;
            return Convert.ToInt32(res);
        }

        /// <summary>
        /// 已存在
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public override int Exist(IDataBase db, QCTABillLog model)
        {
            StringBuilder builder = new StringBuilder();
            db.AddInParam("payNo", model.payNo);
            db.AddInParam("shopID", model.shopID);
            // Rows with status 3 are ignored here, so a payment whose only log rows are status 3
            // gets a fresh insert from Add.
            builder.Append(" select Id from  raldalin_sys_data..QCTABillLog where shopID=@shopID and payNo=@payNo and status not in('3') ");
            var res = db.ExecSQLReturnObj(builder.ToString());
            if (res == null) return 0;
            return Convert.ToInt32(res);
        }

        public override List<QCTABillLog> GetSuccessList(IDataBase db, int shopId, Dictionary<string, string> param,
          int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            string filter = string.Empty;
            if (param.ContainsKey("payNo") && !string.IsNullOrEmpty(param["payNo"]))
            {
                // The search text is matched as a substring of either the log's payNo or the
                // bill's ErpPayNO; for example, "123" matches "A1234".
                filter += " and (p.payNo like '%'+@payNo+'%' or a.ErpPayNO like '%'+@payNo+'%')";
                db.AddInParam("payNo", param["payNo"]);
            }
            // The join starts from RaldalinNewABill, but the filter on p.status makes unmatched log
            // rows drop out, so only bills with a status 1 log appear.
            var table = string.Format(@"(select  p.Id,p.payNo,a.ErpPayNO,p.status,p.content,p.[desc],p.createTime,p.JobbatchId,a.[message] 
                              from raldalin_sys_data..RaldalinNewABill a 
                              left join raldalin_sys_data..QCTABillLog p on  a.payNo=p.payNo and a.shopId=p.shopId 
                              where p.status=@status and a.shopId=@shopId {0}) y", filter);

            // The status is fixed to 1, so only successful logs are listed, whatever the caller
            // passes in param.
            db.AddInParam("status", 1);
            db.AddInParam("shopId", shopId);
            db.PageSize = pageSize;
            // Results are ordered by log Id, newest first, and paged through db.PageSize and
            // pageCurrent.
            db.AddSelect(table, "y.ID desc");
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<QCTABillLog>();
        }

        /// <summary>
        /// 同步失败的列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="param"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<QCTABillLog> GetFailList(IDataBase db, int shopId, Dictionary<string, string> param,
            int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            db.AddSelect(@"raldalin_sys_data..QCTABillLog p ", "p.ID");
            db.ColumnNames = @"  p.shopId,p.Id,p.payNo,p.ErpPayNO,p.status,p.content,p.[desc],p.createTime,p.JobbatchId,p.syncCount,p.updateTime ";
            // Every status other than 1 counts as a failure here, including status 3, which Exist
            // ignores.
            db.AddFilter("p.status!=1");
            if (param.ContainsKey("payNo") && !string.IsNullOrEmpty(param["payNo"]))
            {
                db.AddInWhere("p.payNo", param["payNo"]);
            }
            db.AddInWhere("p.shopId", shopId.ToString());
            db.PageSize = pageSize;
            // Sorting by updateTime puts the rows most recently retried through UpdateSyncCount
            // first.
            db.SortColumnNames = @"p.updateTime desc";
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<QCTABillLog>();
        }

        public override QCTABillLog GetModel(IDataBase db, int logId)
        {
            var sql = @"select * from raldalin_sys_data..QCTABillLog p where p.Id=@logId";
            db.AddInParam("logId", logId);
            var model = db.GetEntity<QCTABillLog>(sql);
            return model;
        }

        public override QCTABillLog GetModel(IDataBase db, string orderId, int shopId)
        {
            var sql = @"select * from raldalin_sys_data..QCTABillLog p where p.payNo=@orderId and shopId=@shopId";
            db.AddInParam("orderId", orderId);
            db.AddInParam("shopId", shopId);
            var model = db.GetEntity<QCTABillLog>(sql);
            return model;
        }

        /// <summary>
        /// 单个更新状态
        /// </summary>
        /// <param name="db"></param>
        /// <param name="logId"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public override bool UpdateState(IDataBase db, int logId, int status, string orderId, string shopId)
        {
            // This statement writes the status and the ERP number, built from the order number
            // and shop, to QCTABillLog.
            var sql = @"update raldalin_sys_data..QCTABillLog set [status]=@status,ErpPayNO=@ErpOrderId where Id=@logId";
            // The ERP number is recomputed from orderId and shopId, and it overwrites ErpPayNO
            // together with the status; shopId is converted with ToInt32IfNull(0) before the call.
            var erpOrderId = OrderImportUtil.getErpNumber(orderId, shopId.ToInt32IfNull(0));
            db.AddInParam("logId", logId);
            db.AddInParam("status", status);
            db.AddInParam("ErpOrderId", erpOrderId);
            return db.ExecSQL(sql);
        }

        public override void UpdateSyncCount(IDataBase db, int id, QCTABillLog model)
        {
            db.AddInParam("ID", id);
            db.AddInParam("status", model.status);
            db.AddInParam("desc", model.desc);
            // Each call adds one to syncCount and replaces status and desc. The overload below
            // only counts the retry and leaves status and desc unchanged.
            var sql = @"update raldalin_sys_data..QCTABillLog set updateTime=GETDATE(),syncCount=syncCount+1,status=@status,[desc]=@desc where ID=@ID";
            db.ExecSQL(sql);
        }
        public override void UpdateSyncCount(IDataBase db, int id)
        {
            db.AddInParam("ID", id);
            var sql = @"update raldalin_sys_data..QCTABillLog set updateTime=GETDATE(),syncCount=syncCount+1 where ID=@ID";
            db.ExecSQL(sql);
        }

        public override void UpdateDesc(IDataBase db, int id, string desc)
        {
            db.AddInParam("ID", id);
            db.AddInParam("desc", desc);
            var sql = @"update raldalin_sys_data..QCTABillLog set [desc]=@desc where ID=@ID";
            db.ExecSQL(sql);
        }

        public override void addLog(int shopId, int JobbatchId, PayListItemResult index, string desc, int status, string erpOrderId, IDataBase db = null)
        {
            // With no db given, a connection is taken from MyDBHelper, keyed by the shop Id as a
            // string.
            if (db == null) db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var QCTABillLogDal = new QCTABillLogDal();
            var qCTABillLog = new QCTABillLog();
            qCTABillLog.shopID = shopId;
            qCTABillLog.payNo = index.payNo;
            qCTABillLog.status = status;
            qCTABillLog.content = index.GetJsonByObj();
            qCTABillLog.desc = desc;
            // Without an explicit ERP number, one is derived by getErpABillNumber from payNo and
            // shop; UpdateState uses getErpNumber instead.
            if (string.IsNullOrEmpty(erpOrderId))
            {
                qCTABillLog.ErpPayNO = OrderImportUtil.getErpABillNumber(index.payNo, shopId);
            }
            else
            {
                qCTABillLog.ErpPayNO = erpOrderId;
            }
            qCTABillLog.JobbatchId = JobbatchId;
            // Trace for status 1: earlier status 2 and 3 rows for this payNo are deleted. Add then
            // finds any remaining row, for example an earlier status 1 row, and updates it; if
            // none remains, it inserts a new row.
            if (qCTABillLog.status == 1)
            {
                deleteLog(db, qCTABillLog);
            }
            QCTABillLogDal.Add(db, qCTABillLog);
        }

        /// <summary>
        /// 删除失败相同的日志
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        public override void deleteLog(IDataBase db, QCTABillLog model)
        {
            StringBuilder builder = new StringBuilder();
            // Only failure statuses 2 and 3 are removed. Rows with status 1 or other values for
            // the same payment and shop stay.
            builder.Append(@"delete from raldalin_sys_data..QCTABillLog where payNo=@payNo and status in(2,3) and shopID=@shopID ");
            db.AddInParam("payNo", model.payNo);
            db.AddInParam("shopID", model.shopID);
            db.ExecSQLReturnObj(builder.ToString());
        }
    }
}
