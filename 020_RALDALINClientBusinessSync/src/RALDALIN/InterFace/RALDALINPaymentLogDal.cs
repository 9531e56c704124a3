/*
 * Keeps a per-shop log of payment sync attempts in the RALDALINPaymentLog table. Rows are matched
 * by shop and payNo, and a matching row whose status is not 3 is reused rather than duplicated.
 * addLog is the usual entry point: it builds a log row from a pulled payment item, clears earlier
 * status 2 or 3 rows when the new status is 1, and hands the row to Add. Add then either bumps the
 * sync count of the matching row or inserts a new one. Success and failure lists page through the
 * same table, reading status 1 as success and any other status as failure.
 */
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN.Independent;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    /// <summary>
    /// Abstract base in which every member is virtual, so a derived data-access class can replace
    /// any single query.
    /// </summary>
    public abstract class RALDALINPaymentLogDal
    {
        public RALDALINPaymentLogDal() { }

        /// <summary>
        /// Returns the Id of the row that now holds this attempt: an existing match after
        /// UpdateSyncCount copies the new status and desc onto it, or a newly inserted row, or 0
        /// when the insert yields no identity.
        /// </summary>
        public virtual int Add(IDataBase db, RALDALINPaymentLog model){   
            int logId = Exist(db,model);
            if (logId > 0)
            {
                UpdateSyncCount(db, logId,model);
                return logId;
            }
            // A new row starts with syncCount 1 and a server-side updateTime, while createTime
            // comes from the local clock; the appended select @@IDENTITY makes the scalar call
            // return the new key.
            StringBuilder sql = new StringBuilder();
            sql.Append("insert into RALDALINPaymentLog(");
            sql.Append("payNo,ErpPayNO,status,content,[desc],createTime,JobbatchId,shopID,syncCount,updateTime)");
            sql.Append(" values (");
            sql.Append("@payNo,@ErpPayNO,@status,@content,@desc,@createTime,@JobbatchId,@shopID,1,GETDATE())");
            sql.Append(";select @@IDENTITY");
            db.AddInParam("payNo", model.payNo);
            db.AddInParam("ErpPayNO", model.ErpPayNO);
            db.AddInParam("status", model.status);
            db.AddInParam("content", model.content);
            db.AddInParam("desc", model.desc);
            db.AddInParam("createTime", DateTime.Now);
            db.AddInParam("JobbatchId", model.JobbatchId);
            db.AddInParam("shopID", model.shopID);
            object res = db.ExecSQLReturnObj(sql.ToString());
            if (res == null)
            {
                return 0;
            }
            return Convert.ToInt32(res);
        }

        /// <summary>
        /// Looks up a row by shop and payNo, ignoring rows with status 3, so a payment whose only
        /// rows have status 3 counts as absent and Add inserts a fresh row. Returns 0 when the
        /// query yields nothing.
        /// </summary>
        public virtual int Exist(IDataBase db,RALDALINPaymentLog model) {
            StringBuilder sql = new StringBuilder();
            db.AddInParam("payNo", model.payNo);
            db.AddInParam("shopID", model.shopID);
            sql.Append(" select Id from  RALDALINPaymentLog where shopID=@shopID and payNo=@payNo and status not in('3') ");
            object res = db.ExecSQLReturnObj(sql.ToString());
            if (res == null)
            {
                return 0;
            }
            return Convert.ToInt32(res);
        }

        

        /// <summary>
        /// Pages through payments that have a status-1 log row, taking ErpPayNO and message from
        /// RaldalinNewPayment and the rest from the log; because the where clause tests p.status,
        /// payments without a log row drop out despite the left join.
        /// </summary>
        public virtual List<RALDALINPaymentLog> GetSuccessList(IDataBase db ,int shopId, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            string filter = string.Empty;
            // The payNo search is a substring match against either the log's payNo or the
            // payment's ErpPayNO.
            if (param.ContainsKey("payNo") && !string.IsNullOrEmpty(param["payNo"]))
            {

                filter += " and (p.payNo like '%'+@payNo+'%' or a.ErpPayNO like '%'+@payNo+'%')";
                db.AddInParam("payNo", param["payNo"]);

            }
            // The query is wrapped as derived table y so the pager can sort on y.ID descending.
            string query = @"(select  p.Id,p.payNo,a.ErpPayNO,p.status,p.content,p.[desc],p.createTime,p.JobbatchId,a.[message] 
                              from RaldalinNewPayment a 
                              left join RALDALINPaymentLog p on  a.payNo=p.payNo and a.shopId=p.shopId 
                              where p.status=@status and a.shopId=@shopId " + filter + ") y";
            db.AddInParam("status", 1);
            db.AddInParam("shopId", shopId);
            db.PageSize = pageSize;
            db.AddSelect(query, "y.ID desc");
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RALDALINPaymentLog>();

        }

        /// <summary>
        /// Pages through one shop's log rows whose status is anything but 1, newest updateTime
        /// first, so the attempt most recently touched by UpdateSyncCount leads the list.
        /// </summary>
        public virtual List<RALDALINPaymentLog> GetFailList(IDataBase db, int shopId, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            db.AddSelect("RALDALINPaymentLog p ", "p.ID");
            db.ColumnNames = "  p.shopId,p.Id,p.payNo,p.ErpPayNO,p.status,p.content,p.[desc],p.createTime,p.JobbatchId,p.syncCount,p.updateTime ";
            db.AddFilter("p.status!=1");
            if (param.ContainsKey("payNo") && !string.IsNullOrEmpty(param["payNo"]))
            {
                // Unlike the success list, payNo here goes through AddInWhere instead of a LIKE
                // pattern.
                db.AddInWhere("p.payNo", param["payNo"]);
            }
            db.AddInWhere("p.shopId", shopId.ToString());
            db.PageSize = pageSize;
            db.SortColumnNames = "p.updateTime desc";
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RALDALINPaymentLog>();

        }


        public virtual RALDALINPaymentLog GetModel(IDataBase db, int logId)
        {

            string sql = "select * from RALDALINPaymentLog p where p.Id=@logId";
            db.AddInParam("logId", logId);
            return db.GetEntity<RALDALINPaymentLog>(sql);

        }


        /// <summary>
        /// Matches payNo and shopId regardless of status; orderId is bound as the payNo value.
        /// </summary>
        public virtual RALDALINPaymentLog GetModel(IDataBase db,string orderId, int shopId)
        {

            string sql = "select * from RALDALINPaymentLog p where p.payNo=@orderId and shopId=@shopId";
            db.AddInParam("orderId", orderId);
            db.AddInParam("shopId", shopId);
            return db.GetEntity<RALDALINPaymentLog>(sql);

        }

        /// <summary>
        /// Sets the status and recomputes ErpPayNO from orderId through
        /// OrderImportUtil.getErpNumber; shopId arrives as a string and is converted with
        /// ToInt32IfNull(0) first.
        /// </summary>
        public virtual bool UpdateState(IDataBase db, int logId, int status, string orderId, string shopId)
        {
            string sql = "update RALDALINPaymentLog set [status]=@status,ErpPayNO=@ErpOrderId where Id=@logId";
            string erpOrderId = OrderImportUtil.getErpNumber(orderId, shopId.ToInt32IfNull(0));
            db.AddInParam("logId", logId);
            db.AddInParam("status", status);
            db.AddInParam("ErpOrderId", erpOrderId);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Used by Add when a row already exists: stamps updateTime, adds one to syncCount and
        /// overwrites status and desc, leaving content, ErpPayNO and JobbatchId as first written.
        /// </summary>
        public virtual void UpdateSyncCount(IDataBase db,int id,RALDALINPaymentLog model)
        {
            db.AddInParam("ID", id);
            db.AddInParam("status", model.status);
            db.AddInParam("desc", model.desc);
            string sql = "update RALDALINPaymentLog set updateTime=GETDATE(),syncCount=syncCount+1,status=@status,[desc]=@desc where ID=@ID";
            db.ExecSQL(sql);
        }

        /// <summary>
        /// Bumps updateTime and syncCount only; status and desc stay as they are.
        /// </summary>
        public virtual void UpdateSyncCount(IDataBase db,int id)
        {
            db.AddInParam("ID", id);
            string sql = "update RALDALINPaymentLog set updateTime=GETDATE(),syncCount=syncCount+1 where ID=@ID";
            db.ExecSQL(sql);
        }

        /// <summary>
        /// Replaces desc alone; updateTime and syncCount are not touched.
        /// </summary>
        public virtual void UpdateDesc(IDataBase db, int id,string desc)
        {
            db.AddInParam("ID", id);
            db.AddInParam("desc", desc);
            string sql = "update RALDALINPaymentLog set [desc]=@desc where ID=@ID";
            db.ExecSQL(sql);
        }

        /// <summary>
        /// Records one sync attempt for a pulled payment item, serializing the item into content
        /// with GetJsonByObj. When no database is passed, it opens the shop's own through
        /// DataBaseHelper.GetDB, keyed by the shop id as text.
        /// </summary>
        public virtual void addLog(int shopId, int JobbatchId, PayListItemResult index, string desc, int status, string erpOrderId, IDataBase db = null)
        {
            if (db == null) db = DataBaseHelper.GetDB(shopId.ToString());
            // The insert goes through a new Independent.RALDALINPaymentLogDal instance, while
            // deleteLog below runs on this instance.
            Independent.RALDALINPaymentLogDal logDal = new Independent.RALDALINPaymentLogDal();


            RALDALINPaymentLog model = new RALDALINPaymentLog();
            model.shopID = shopId;
            model.payNo = index.payNo;
            model.status = status;
            model.content = index.GetJsonByObj();
            model.desc = desc;
            // Without an ERP number the payNo is stored as ErpPayNO; for example, payNo P1 with an
            // empty erpOrderId gives ErpPayNO P1.
            if (string.IsNullOrEmpty(erpOrderId))
            {
                model.ErpPayNO = index.payNo;

            }
            else
            {
                model.ErpPayNO = erpOrderId;
            }
            model.JobbatchId = JobbatchId;
            // On status 1, earlier status 2 and 3 rows for the same shop and payNo are removed
            // first, so the following Add either updates a remaining row of another status or
            // inserts the success row in their place.
            if (model.status == 1)
            {
                deleteLog(db, model);
            }
            logDal.Add(db, model);
        }

        /// <summary>
        /// Deletes the shop's status 2 and 3 rows for this payNo; rows with any other status stay.
        /// </summary>
        public virtual void deleteLog(IDataBase db, RALDALINPaymentLog model)
        {
            string sql = "delete from RALDALINPaymentLog where payNo=@payNo and status in(2,3) and shopID=@shopID ";
            db.AddInParam("payNo", model.payNo);
            db.AddInParam("shopID", model.shopID);
            db.ExecSQLReturnObj(sql);

        }
    }
}
