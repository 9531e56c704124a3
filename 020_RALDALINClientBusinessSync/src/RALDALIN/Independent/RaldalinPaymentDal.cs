/*
 * Writes payment records to RaldalinNewPayment and removes entries from RaldalinPaymentLog, all
 * through the IDataBase the caller passes in. Add calls exists first with shop, payNO and
 * erpPayNo; a match returns -1000 instead of inserting, so callers can tell a duplicate from an
 * insert that returned nothing (0) or a new ID. Count matches on shop and payNO only, so it also
 * counts rows that differ in erpPayNo. GetList pages through payments newest first using the
 * paging settings on the db object. Delete and DeleteError work on the log table, not the payment
 * table.
 */
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
namespace RALDALIN.Client.Business.Sync.RALDALIN.Independent
{
    public class RaldalinPaymentDal : Sync.RALDALIN.InterFace.RaldalinPaymentDal
    {
        public override int Add(IDataBase db,RaldalinNewPayment  model)
        {
            if (exists(db,model))
            {
                // -1000 is the duplicate marker; it cannot clash with an identity value or with
                // the 0 returned when the insert yields nothing.
                return -1000;
            }
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into " + ConstantSet.RaldalinSysDataTablePrefix + "RaldalinNewPayment(");
            strSql.Append("payID,payNO,erpPayNo,userCode,userName,[money] ,payMent,payCallbackNumber,bizTypeName,json,createTime,shopID)");
            strSql.Append(" values (");
            strSql.Append("@payID,@payNO,@erpPayNo,@userCode,@userName,@money,@payMent,@payCallbackNumber,@bizTypeName,@json,@createTime,@shopID)");
            // Appending select @@IDENTITY lets the same call return the new row's ID.
            strSql.Append(";select @@IDENTITY");
            db.AddInParam("payID", model.payID);
            db.AddInParam("payNO", model.payNO);
            db.AddInParam("erpPayNo", model.erpPayNo);
            db.AddInParam("userCode", model.userCode);
            db.AddInParam("userName", model.userName);
            db.AddInParam("money",model.money);
            db.AddInParam("payMent", model.payMent);
            db.AddInParam("payCallbackNumber", model.payCallbackNumber);
            db.AddInParam("bizTypeName", model.bizTypeName);
            // createTime comes from the local clock at insert time, not from the model.
            db.AddInParam("createTime", DateTime.Now);
            db.AddInParam("updateTime", DateTime.Now);
            db.AddInParam("json", model.json);
            db.AddInParam("shopID", model.shopID);
            object obj = db.ExecSQLReturnObj(strSql.ToString());
            // A null result becomes 0; otherwise the identity is converted with Convert.ToInt32.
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
        /// The duplicate key is the triple shopID, payNO and erpPayNo, so the same payNO with a
        /// different erpPayNo is not a duplicate.
        /// </summary>
        public override bool exists(IDataBase db, RaldalinNewPayment model)
        {
            StringBuilder strSql = new StringBuilder();
            db.AddInParam("payNO", model.payNO);
            db.AddInParam("shopID", model.shopID);
            db.AddInParam("erpPayNo", model.erpPayNo);
            strSql.Append(" select count(0) from  " + ConstantSet.RaldalinSysDataTablePrefix + "RaldalinNewPayment where shopID=@shopID and payNO=@payNO and erpPayNo=@erpPayNo");
            object obj = db.ExecSQLReturnObj(strSql.ToString());
            if (obj == null)
            {
                return false;
            }
            else
            {
                // Any count above zero means the triple is already stored.
                return Convert.ToInt32(obj) > 0;
            }
        }
        /// <summary>
        /// Counts rows for one payNO in one shop regardless of erpPayNo; a null result becomes 0.
        /// </summary>
        public override int Count(IDataBase db, RaldalinNewPayment model)
        {
            StringBuilder strSql = new StringBuilder();
            db.AddInParam("payNO", model.payNO);
            db.AddInParam("shopID", model.shopID);
            strSql.Append(" select count(0) from  " + ConstantSet.RaldalinSysDataTablePrefix + "RaldalinNewPayment where shopID=@shopID and payNO=@payNO");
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
        /// AddSelect sets the table with alias p and key p.ID, the listed columns are read, and
        /// rows are sorted by ID descending so the newest come first; GetResultToTable fetches page
        /// pageCurrent of pageSize rows and reports totals through rowCount and pageCount.
        /// </summary>
        public override List<RaldalinNewPayment> GetList(IDataBase db, Dictionary<string, string> param, int pageSize,
           int pageCurrent, out int rowCount, out int pageCount)
        {
            db.AddSelect(ConstantSet.RaldalinSysDataTablePrefix+"RaldalinNewPayment p ", "p.ID");
            db.ColumnNames = " p.ID,p.payNO,p.userCode,p.erpPayNo,p.userName,p.bizTypeName,p.[money],p.payCallbackNumber,p.payMent,p.createTime";
            db.PageSize = pageSize;
            db.SortColumnNames = "p.Id desc";
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinNewPayment>();
        }
        /// <summary>
        /// These deletes act on the RaldalinPaymentLog table, not RaldalinNewPayment. A status of -1 or
        /// any negative value deletes every status for the payNO; a status of 0 or above deletes
        /// only that status.
        /// </summary>
        public override bool Delete(IDataBase db,int shopId, string payNO, int status = -1)
        {
            string status_arr = status > -1 ? " and status=" + status.ToString() : "";
            string sql = "delete from " + ConstantSet.RaldalinSysDataTablePrefix + "RaldalinPaymentLog where payNO=@payNO and  shopID=@shopID  " + status_arr + ";";
            db.AddInParam("payNO", payNO);
            db.AddInParam("shopID", shopId);
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// Removes only log rows with status 2 or 3 for this payNO in this shop, leaving rows with
        /// any other status in place.
        /// </summary>
        public override bool DeleteError(IDataBase db, int shopId, string payNO)
        {
            string sql = "delete from " + ConstantSet.RaldalinSysDataTablePrefix + "RaldalinPaymentLog where payNO=@payNO and  shopID=@shopID and status in (2,3);";
            db.AddInParam("payNO", payNO);
            db.AddInParam("shopID", shopId);
            return db.ExecSQL(sql);
        }
    }
}
