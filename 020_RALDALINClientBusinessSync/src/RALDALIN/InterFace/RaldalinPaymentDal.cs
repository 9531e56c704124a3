/*
 * Stores payments pulled for a shop in RaldalinNewPayment, each tied to an ERP number. addRelation
 * builds a row from a pulled item, using a supplied ERP number or one derived by
 * OrderImportUtil.getBuyReturnNumber, and passes it to Add. Add refuses a duplicate of the same
 * shop, payNO and erpPayNo by returning -1000. Count and GetList read the payment table, while
 * Delete and DeleteError remove rows from the payment log table, which addRelation calls after
 * each insert attempt.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    /// <summary>
    /// Abstract base whose members are all virtual, for a derived class to inherit or override.
    /// </summary>
    public abstract class RaldalinPaymentDal
    {
        /// <summary>
        /// Returns -1000 when exists finds the same shop, payNO and erpPayNo; otherwise inserts and
        /// returns the new identity, or 0 when none comes back. A payNO already stored with a
        /// different erpPayNo becomes a second row.
        /// </summary>
        public virtual int Add(IDataBase db, RaldalinNewPayment model)
        {
            if (exists(db, model))
            {
                return -1000;
            }
            StringBuilder sql = new StringBuilder();
            sql.Append("insert into RaldalinNewPayment(");
            sql.Append("payID,payNO,erpPayNo,userCode,userName,[money] ,payMent,payCallbackNumber,bizTypeName,json,createTime,shopID)");
            sql.Append(" values (");
            sql.Append("@payID,@payNO,@erpPayNo,@userCode,@userName,@money,@payMent,@payCallbackNumber,@bizTypeName,@json,@createTime,@shopID)");
            sql.Append(";select @@IDENTITY");
           
            db.AddInParam("payID", model.payID);
            db.AddInParam("payNO", model.payNO);
            db.AddInParam("erpPayNo", model.erpPayNo);
            db.AddInParam("userCode", model.userCode);
            db.AddInParam("userName", model.userName);
            db.AddInParam("money", model.money);
            db.AddInParam("payMent", model.payMent);
            db.AddInParam("payCallbackNumber", model.payCallbackNumber);
            db.AddInParam("bizTypeName", model.bizTypeName);
            db.AddInParam("createTime", DateTime.Now);
            db.AddInParam("updateTime", DateTime.Now);
            db.AddInParam("json", model.json);
            db.AddInParam("shopID", model.shopID);
            object res = db.ExecSQLReturnObj(sql.ToString());
            if (res == null)
            {
                return 0;
            }
            return Convert.ToInt32(res);
        }



        /// <summary>
        /// Counts rows matching all three of shopID, payNO and erpPayNo; a null result is treated
        /// as absent.
        /// </summary>
        public virtual bool exists(IDataBase db, RaldalinNewPayment model)
        {
            StringBuilder sql = new StringBuilder();
            db.AddInParam("payNO", model.payNO);
            db.AddInParam("shopID", model.shopID);
            db.AddInParam("erpPayNo", model.erpPayNo);
            sql.Append(" select count(0) from  RaldalinNewPayment where shopID=@shopID and payNO=@payNO and erpPayNo=@erpPayNo");
            object res = db.ExecSQLReturnObj(sql.ToString());
            if (res == null)
            {
                return false;
            }
            return Convert.ToInt32(res) > 0;
        }

        /// <summary>
        /// Unlike exists, ignores erpPayNo, so two rows sharing a payNO but differing in erpPayNo
        /// give 2.
        /// </summary>
        public virtual int Count(IDataBase db, RaldalinNewPayment model)
        {
            StringBuilder sql = new StringBuilder();
            db.AddInParam("payNO", model.payNO);
            db.AddInParam("shopID", model.shopID);
            sql.Append(" select count(0) from  RaldalinNewPayment where shopID=@shopID and payNO=@payNO");
            object res = db.ExecSQLReturnObj(sql.ToString());
            if (res == null)
            {
                return 0;
            }
            return Convert.ToInt32(res);
        }

        /// <summary>
        /// Wraps shopID and payNO in a model for the other Count overload.
        /// </summary>
        public virtual int Count(IDataBase db, int shopID, string payNO)
        {
            RaldalinNewPayment model = new RaldalinNewPayment();
            model.shopID = shopID;
            model.payNO = payNO;
            return Count(db, model);
        }

        /// <summary>
        /// Pages through stored payments, newest Id first, returning the listed columns without
        /// json.
        /// </summary>
        public virtual List<RaldalinNewPayment> GetList(IDataBase db,Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            db.AddSelect("RaldalinNewPayment p ", "p.ID");
            db.ColumnNames = " p.ID,p.payNO,p.userCode,p.erpPayNo,p.userName,p.bizTypeName,p.[money],p.payCallbackNumber,p.payMent,p.createTime";
            db.PageSize = pageSize;
            db.SortColumnNames = "p.Id desc";
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinNewPayment>();

        }

        /// <summary>
        /// Maps the pulled item onto a row, converting money with ToDecimalIfNull and keeping the
        /// whole item as json. Returns true on every path: duplicate, inserted, or insert yielding
        /// no identity.
        /// </summary>
        public virtual bool addRelation(IDataBase db, int shopId, PaymentsListItemResult index, string ErpPayNo = "")
        {
            RaldalinNewPayment model = new RaldalinNewPayment();
            model.createTime = DateTime.Now;
            model.payID = index.payId;
            model.payNO = index.payNo;
            model.userCode = index.userCode;
            model.userName = index.userName;
            model.money = index.money.ToDecimalIfNull();
            model.payMent = index.payMent;
            model.payCallbackNumber = index.payCallbackNumber;
            model.bizTypeName = index.bizTypeName;
            model.json = index.GetJsonByObj();
            model.payMent = index.payMent;
            model.shopID = shopId;
            // An empty or missing ErpPayNo argument means the number is derived from payNo and the
            // shop id by getBuyReturnNumber.
            if (string.IsNullOrEmpty(ErpPayNo))
            {
                model.erpPayNo = Business.Sync.ERP.Version.OrderImportUtil.getBuyReturnNumber(index.payNo, shopId);
            }
            else
            {
                model.erpPayNo = ErpPayNo;

            }
            int logId = Add(db, model);
            // A duplicate returns before DeleteError, so failure rows in the log are cleared only
            // when this call attempted an insert.
            if (logId == -1000)
            {
                return true;
            }
            DeleteError(db, shopId, index.payNo);
            if (logId > 0)
            {
                return true;
            }
            return true;
        }

        /// <summary>
        /// Deletes the payment's log rows, optionally only those of one status. The default -1 adds
        /// no filter, while status 2, for example, appends " and status=2".
        /// </summary>
        public virtual bool Delete(IDataBase db, int shopId, string payNO, int status = -1)
        {
            string addFilter = status > -1 ? " and status=" + status.ToString() : "";
            string sqlDel = "delete from RaldalinPaymentLog where payNO=@payNO and  shopID=@shopID  " + addFilter + ";";
            db.AddInParam("payNO", payNO);
            db.AddInParam("shopID", shopId);
            return db.ExecSQL(sqlDel);
        }

        /// <summary>
        /// Removes only status 2 and 3 log rows for the payment, the same set that
        /// RALDALINPaymentLogDal.deleteLog clears.
        /// </summary>
        public virtual bool DeleteError(IDataBase db, int shopId, string payNO)
        {
            string sqlDel = "delete from RaldalinPaymentLog where payNO=@payNO and  shopID=@shopID and status in (2,3);";
            db.AddInParam("payNO", payNO);
            db.AddInParam("shopID", shopId);
            return db.ExecSQL(sqlDel);
        }


    }
}
