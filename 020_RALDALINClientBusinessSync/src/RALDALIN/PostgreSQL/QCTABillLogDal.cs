/*
 * Stores and queries per-shop bill sync log rows in the PostgreSQL table QCTABillLog. Add asks
 * Exist for an open row with the same shop and payNo and, on a hit, refreshes it with
 * UpdateSyncCount instead of inserting. GetSuccessList and GetFailList split rows on status 1 and
 * page them through the IDataBase paging state, while the remaining methods change one row by id.
 */
namespace RALDALIN.Client.Business.Sync.RALDALIN.PostgreSQL
{
    using global::RALDALIN.Client.Infrastructure;
    using global::RALDALIN.Client.Infrastructure.DataBase;
    using global::RALDALIN.Client.Model;
    using System.Collections.Generic;
    using System;
    using global::RALDALIN.Client.Business.Sync.RALDALIN.InterFace;

    using System.Text;
    using global::RALDALIN.Client.Infrastructure.Extension;
    using System.Data.Common;
    using global::RALDALIN.Client.Business.Sync.ERP.Version;


    public class QCTABillLogDal : RALDALIN.InterFace.QCTABillLogDal
    {
        /// <summary>
        /// Returns the existing or new row id, or 0 when the insert yields nothing. A repeat call
        /// for a payNo whose row has status 1 bumps that row's syncCount from 1 to 2, copies the
        /// new status and desc, and returns its id.
        /// </summary>
        public override int Add(IDataBase db, QCTABillLog model)
        {
            var existId = Exist(db, model);
            if (existId > 0)
            {
                this.UpdateSyncCount(db, existId, model);
                return existId;
            }
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into QCTABillLog(");
            // desc is quoted because DESC is an SQL keyword.
            strSql.Append("payNo,ErpPayNO,status,content,\"desc\",createTime,JobbatchId,shopID,syncCount,updateTime)");
            strSql.Append(" values (");
            // syncCount starts at 1 and updateTime uses the database clock, while createTime comes
            // from the client's DateTime.Now; RETURNING id yields the new key.
            strSql.Append("@payNo,@ErpPayNO,@status,@content,@desc,@createTime,@JobbatchId,@shopID,1,NOW())");
            strSql.Append("RETURNING id;");

            db.AddInParam("payNo", model.payNo);
            db.AddInParam("ErpPayNO", model.ErpPayNO);
            db.AddInParam("status", model.status);
            db.AddInParam("content", model.content);
            db.AddInParam("desc", model.desc);
            db.AddInParam("createTime", DateTime.Now);
            db.AddInParam("JobbatchId", model.JobbatchId);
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
        /// Returns the id of a row for this shop and payNo whose status is not 3, or 0; a payNo
        /// with only status-3 rows therefore gets a fresh row from Add.
        /// </summary>
        public override int Exist(IDataBase db, QCTABillLog model)
        {
            StringBuilder strSql = new StringBuilder();
            db.AddInParam("payNo", model.payNo);
            db.AddInParam("shopID", model.shopID);
            strSql.Append(" select Id from  QCTABillLog where shopID=@shopID and payNo=@payNo and status not in(3) ");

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
        /// Pages status-1 log rows with their RaldalinNewABill bill's ErpPayNO and message, newest
        /// id first; the optional payNo filter is a substring match on either number.
        /// </summary>
        public override List<QCTABillLog> GetSuccessList(IDataBase db, int shopId, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            string payNoStr = string.Empty;
            if (param.ContainsKey("payNo") && !string.IsNullOrEmpty(param["payNo"]))
            {
                payNoStr += " and (p.payNo like @payNo or a.ErpPayNO like @payNo)";
                db.AddInParam("payNo", "%" + param["payNo"] + "%");
            }
            // Testing p.status in the where clause drops bills without a log row despite the left
            // join.
            var sql = @"(select  p.Id,p.payNo,a.ErpPayNO,p.status,p.content,p.""desc"",p.createTime,p.JobbatchId,a.""message""
                              from RaldalinNewABill a 
                              left join QCTABillLog p on  a.payNo=p.payNo and a.shopId=p.shopId 
                              where p.status=@status and a.shopId=@shopId " + payNoStr + ") y";
            db.AddInParam("status", 1);
            db.AddInParam("shopId", shopId);
            db.PageSize = pageSize;
            db.AddSelect(sql, "y.ID desc");
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);

            return dt.ToEntitiyList<QCTABillLog>();
        }

        /// <summary>
        /// Pages the shop's rows with any status but 1, latest updateTime first; here payNo must
        /// match exactly and no bill join is made.
        /// </summary>
        public override List<QCTABillLog> GetFailList(IDataBase db, int shopId, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {

            var sql = $@"select p.shopId,p.Id,p.payNo,p.ErpPayNO,p.status,p.content,p.""desc"",p.createTime,p.JobbatchId,p.syncCount,p.updateTime
                            from QCTABillLog p
                            where p.shopId={shopId} and p.status!=1";
            if (param.ContainsKey("payNo") && !string.IsNullOrEmpty(param["payNo"]))
            {
                sql += " and p.payNo=@payNo";
                db.AddInParam("payNo", param["payNo"]);
            }
            db.AddSelect($"({sql}) y", "y.Id");
            db.PageSize = pageSize;
            db.SortColumnNames = "y.updateTime desc";
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<QCTABillLog>();
        }

        /// <summary>
        /// Sets status and the ERP number OrderImportUtil.getErpNumber builds from orderId and the
        /// shop id converted by ToInt32IfNull(0); returns ExecSQL's result.
        /// </summary>
        public override bool UpdateState(IDataBase db, int logId, int status, string orderId, string shopId)
        {
            var sql = $@"update QCTABillLog set status=@status,ErpPayNO=@ErpOrderId where Id=@logId";
            string erpOrderNo = OrderImportUtil.getErpNumber(orderId, shopId.ToInt32IfNull(0));
            db.AddInParam("logId", logId);
            db.AddInParam("status", status);
            db.AddInParam("ErpOrderId", erpOrderNo);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Counts another attempt: bumps syncCount, stamps updateTime with NOW() and overwrites
        /// status and desc from the model.
        /// </summary>
        public override void UpdateSyncCount(IDataBase db, int id, QCTABillLog model)
        {
            db.AddInParam("ID", id);
            db.AddInParam("status", model.status);
            db.AddInParam("desc", model.desc);
            string sql = $@"update QCTABillLog set updateTime=NOW(),syncCount=syncCount+1,status=@status,""desc""=@desc where ID=@ID";
            db.ExecSQL(sql);
        }
        /// <summary>
        /// Same bump, leaving status and desc as they were.
        /// </summary>
        public override void UpdateSyncCount(IDataBase db, int id)
        {
            db.AddInParam("ID", id);
            string sql = $@"update QCTABillLog set updateTime=NOW(),syncCount=syncCount+1 where ID=@ID";
            db.ExecSQL(sql);
        }
        /// <summary>
        /// Replaces only desc; syncCount and updateTime stay unchanged.
        /// </summary>
        public override void UpdateDesc(IDataBase db, int id, string desc)
        {
            db.AddInParam("ID", id);
            db.AddInParam("desc", desc);
            string sql = $@"update QCTABillLog set ""desc""=@desc where ID=@ID";
            db.ExecSQL(sql);
        }
    }

}
