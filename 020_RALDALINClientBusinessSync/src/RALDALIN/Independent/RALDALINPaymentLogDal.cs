/*
 * Stores and reads sync log rows for payments, matched by payment number and shop, in the
 * RALDALINPaymentLog table. addLog builds a log from an API payment item and hands it to Add. Add
 * either bumps the sync count and status of an existing row or inserts a new one. A success
 * (status 1) first removes that payment's earlier status 2 and 3 rows. Two paged queries split the
 * logs into successful ones, joined to RaldalinNewPayment, and all the rest. Each method puts its
 * parameters on the IDataBase passed in and then executes, so the caller supplies that object and
 * its connection.
 */
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Text;

namespace RALDALIN.Client.Business.Sync.RALDALIN.Independent
{
    /// <summary>
    /// Data access for payment sync logs; every query names the raldalin_sys_data database
    /// explicitly, so the active connection's default database does not matter.
    /// </summary>
    public class RALDALINPaymentLogDal : InterFace.RALDALINPaymentLogDal
    {
        /// <summary>
        /// Upserts a log. If a row for the same shop and payNo has a status other than 3, it is
        /// updated in place and its Id is returned. Otherwise a row is inserted with syncCount 1,
        /// and its new identity is returned, or 0 if the insert yields nothing.
        /// </summary>
        public override int Add(IDataBase db, RALDALINPaymentLog model)
        {
            var Logid = Exist(db, model);
            if (Logid > 0)
            {
                //更新状态
                this.UpdateSyncCount(db, Logid, model);
                return Logid;
            }
            var sb = new StringBuilder();
            sb.Append("insert into raldalin_sys_data..RALDALINPaymentLog(");
            sb.Append("payNo,ErpPayNO,status,content,[desc],createTime,JobbatchId,shopID,syncCount,updateTime)");
            sb.Append(" values (");
            // syncCount starts at 1 and updateTime takes the server clock, while createTime comes
            // from the local clock through its parameter.
            sb.Append("@payNo,@ErpPayNO,@status,@content,@desc,@createTime,@JobbatchId,@shopID,1,GETDATE())");
            // Appending select @@IDENTITY makes the batch return the new row's Id as a scalar,
            // which comes back as obj.
            sb.Append(";select @@IDENTITY");
            db.AddInParam("payNo", model.payNo);
            db.AddInParam("ErpPayNO", model.ErpPayNO);
            db.AddInParam("status", model.status);
            db.AddInParam("content", model.content);
            db.AddInParam("desc", model.desc);
            db.AddInParam("createTime", DateTime.Now);
            db.AddInParam("JobbatchId", model.JobbatchId);
            db.AddInParam("shopID", model.shopID);
            object obj = db.ExecSQLReturnObj(sb.ToString());
            if (obj == null)
            {
                return 0;
            }
            return Convert.ToInt32(obj);
        }
        /// <summary>
        /// Returns the Id the lookup yields, or 0 when nothing matches. Rows with status 3 are
        /// ignored, so a payment whose only log has status 3 counts as new and Add inserts a fresh
        /// row.
        /// </summary>
        public override int Exist(IDataBase db, RALDALINPaymentLog model)
        {
            var sb = new StringBuilder();
            db.AddInParam("payNo", model.payNo);
            db.AddInParam("shopID", model.shopID);
            sb.Append(" select Id from  raldalin_sys_data..RALDALINPaymentLog where shopID=@shopID and payNo=@payNo and status not in('3') ");
            object obj = db.ExecSQLReturnObj(sb.ToString());
            if (obj == null)
            {
                return 0;
            }
            return Convert.ToInt32(obj);
        }

        /// <summary>
        /// Lists the shop's payments that have a status 1 log, highest log Id first. A non-empty
        /// "payNo" entry in param filters by substring on either the log's payNo or the payment's
        /// ErpPayNO; for example "123" matches "A1234".
        /// </summary>
        public override List<RALDALINPaymentLog> GetSuccessList(IDataBase db, int shopId, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            //查询条件
            string orderwhere = string.Empty;
            if (param.ContainsKey("payNo") && !string.IsNullOrEmpty(param["payNo"]))
            {
                orderwhere += " and (p.payNo like '%'+@payNo+'%' or a.ErpPayNO like '%'+@payNo+'%')";
                db.AddInParam("payNo", param["payNo"]);
            }
            // Rows are driven from RaldalinNewPayment, but because p.status is filtered in the where
            // clause the left join behaves as an inner join: only payments with a log of status 1
            // are listed.
            var odrderSql = @"(select  p.Id,p.payNo,a.ErpPayNO,p.status,p.content,p.[desc],p.createTime,p.JobbatchId,a.[message] 
                              from raldalin_sys_data..RaldalinNewPayment a 
                              left join raldalin_sys_data..RALDALINPaymentLog p on  a.payNo=p.payNo and a.shopId=p.shopId 
                              where p.status=@status and a.shopId=@shopId " + orderwhere + ") y";
            db.AddInParam("status", 1);
            db.AddInParam("shopId", shopId);
            db.PageSize = pageSize;
            db.AddSelect(odrderSql, "y.ID desc");
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RALDALINPaymentLog>();
        }
        /// <summary>
        /// Lists the shop's logs whose status is anything but 1, most recently updated first,
        /// including syncCount and updateTime. An optional non-empty "payNo" entry in param adds a
        /// condition on p.payNo through AddInWhere.
        /// </summary>
        public override List<RALDALINPaymentLog> GetFailList(IDataBase db, int shopId, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            db.AddSelect("raldalin_sys_data..RALDALINPaymentLog p ", "p.ID");
            db.ColumnNames = "  p.shopId,p.Id,p.payNo,p.ErpPayNO,p.status,p.content,p.[desc],p.createTime,p.JobbatchId,p.syncCount,p.updateTime ";
            db.AddFilter("p.status!=1");
            //查询条件
            if (param.ContainsKey("payNo") && !string.IsNullOrEmpty(param["payNo"]))
            {
                db.AddInWhere("p.payNo", param["payNo"]);
            }
            db.AddInWhere("p.shopId", shopId.ToString());
            db.PageSize = pageSize;
            db.SortColumnNames = "p.updateTime desc";

            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RALDALINPaymentLog>();
        }
        public override RALDALINPaymentLog GetModel(IDataBase db, int logId)
        {
            string sql = "select * from raldalin_sys_data..RALDALINPaymentLog p where p.Id=@logId";
            db.AddInParam("logId", logId);
            return db.GetEntity<RALDALINPaymentLog>(sql);
        }
        /// <summary>
        /// Fetches a log by payment number and shop, whatever its status.
        /// </summary>
        public override RALDALINPaymentLog GetModel(IDataBase db, string orderId, int shopId)
        {
            string sql = "select * from raldalin_sys_data..RALDALINPaymentLog p where p.payNo=@orderId and shopId=@shopId";
            db.AddInParam("orderId", orderId);
            db.AddInParam("shopId", shopId);
            return db.GetEntity<RALDALINPaymentLog>(sql);
        }
        /// <summary>
        /// Sets the status and overwrites ErpPayNO of one row by Id. shopId arrives as a string and
        /// is converted with ToInt32IfNull(0) before getErpNumber is called. Returns what ExecSQL
        /// returns.
        /// </summary>
        public override bool UpdateState(IDataBase db, int logId, int status, string orderId, string shopId)
        {
            // This writes to RALDALINPaymentLog and stores the ERP number derived from the order id and shop.
            string sqlString = "update raldalin_sys_data..RALDALINPaymentLog set [status]=@status,ErpPayNO=@ErpOrderId where Id=@logId";
            string erpOrderId = OrderImportUtil.getErpNumber(orderId, shopId.ToInt32IfNull(0));
            db.AddInParam("logId", logId);
            db.AddInParam("status", status);
            db.AddInParam("ErpOrderId", erpOrderId);
            return db.ExecSQL(sqlString);
        }
        /// <summary>
        /// 更新次数
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        public override void UpdateSyncCount(IDataBase db, int id, RALDALINPaymentLog model)
        {
            db.AddInParam("ID", id);
            db.AddInParam("status", model.status);
            db.AddInParam("desc", model.desc);
            string strSql = "update raldalin_sys_data..RALDALINPaymentLog set updateTime=GETDATE(),syncCount=syncCount+1,status=@status,[desc]=@desc where ID=@ID";
            db.ExecSQL(strSql);
        }
        /// <summary>
        /// Only increments syncCount and refreshes updateTime; status and desc keep their values.
        /// </summary>
        public override void UpdateSyncCount(IDataBase db, int id)
        {
            db.AddInParam("ID", id);
            string strSql = "update raldalin_sys_data..RALDALINPaymentLog set updateTime=GETDATE(),syncCount=syncCount+1 where ID=@ID";
            db.ExecSQL(strSql);
        }
        /// <summary>
        /// 更新描述
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        /// <param name="desc">描述</param>
        public override void UpdateDesc(IDataBase db, int id, string desc)
        {
            db.AddInParam("ID", id);
            db.AddInParam("desc", desc);
            string strSql = "update raldalin_sys_data..RALDALINPaymentLog set [desc]=@desc where ID=@ID";
            db.ExecSQL(strSql);
        }
        /// <summary>
        /// Builds a log from an API payment item and saves it through Add. When db is null, one is
        /// obtained for the shop from DataBaseHelper; passing a db keeps the delete and the upsert
        /// on the caller's object.
        /// </summary>
        public override void addLog(int shopId, int JobbatchId, Model.APIResult.PayListItemResult index, string desc, int status, string erpOrderId, IDataBase db = null)
        {
            if (db == null)
            {
                db = Business.Sync.MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            }
            var payLogDal = new RALDALINPaymentLogDal();
            var model = new RALDALINPaymentLog();
            model.shopID = shopId;
            model.payNo = index.payNo;
            model.status = status;
            // content keeps the whole item serialized as JSON.
            model.content = index.GetJsonByObj();
            model.desc = desc;
            // Without an ERP number, the payment's own payNo is stored as ErpPayNO.
            if (string.IsNullOrEmpty(erpOrderId))
            {
                model.ErpPayNO = index.payNo;
            }
            else
            {
                model.ErpPayNO = erpOrderId;
            }
            model.JobbatchId = JobbatchId;
            // A success clears earlier failure rows first. Suppose a payment has a status 2 log
            // with Id 7 and now succeeds: row 7 is deleted, Exist finds nothing, and a new row
            // with syncCount 1 is inserted. A second failure with status 2 would instead find row
            // 7 and raise its syncCount.
            if (model.status == 1)
            {
                this.deleteLog(db, model);
            }

            payLogDal.Add(db, model);
        }

        /// <summary>
        /// Deletes every log of the payment and shop with status 2 or 3, keeping status 1 rows.
        /// </summary>
        public override void deleteLog(IDataBase db, RALDALINPaymentLog model)
        {
            string sqlString = "delete from raldalin_sys_data..RALDALINPaymentLog where payNo=@payNo and status in(2,3) and shopID=@shopID ";
            db.AddInParam("payNo", model.payNo);
            db.AddInParam("shopID", model.shopID);
            db.ExecSQLReturnObj(sqlString);
        }
    }
}
