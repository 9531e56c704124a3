/*
 * Stores collection bills (收款单) in RaldalinNewABill, matched by shop, payment number and ERP
 * payment number. Add checks exists first and returns -1000 instead of inserting a duplicate;
 * otherwise it returns the new identity. Count matches on shop and payment number alone, so it
 * includes bills under any ERP number. GetList pages the bills newest first. The two delete
 * methods act on the QCTABillLog table, removing rows for one payment and shop.
 */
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
    /// 收款单
    /// </summary>
    public class RaldalinABillDal : InterFace.RaldalinABillDal
    {
        /// <summary>
        /// Returns -1000 when the same shop, payNO and erpPayNo already exist, 0 when the insert
        /// yields no identity, and the new Id otherwise. Callers have to tell -1000 apart from a
        /// real Id.
        /// </summary>
        public override int Add(IDataBase db, RaldalinNewABill model)
        {
            if (this.exists(db, model))
                return -1000;
            var sb = new StringBuilder();
            sb.Append("insert into raldalin_sys_data..RaldalinNewABill(");
            sb.Append("payID,payNO,erpPayNo,userCode,userName,[money] ,payMent,payCallbackNumber,bizTypeName,json,createTime,shopID)");
            sb.Append(" values (");
            sb.Append("@payID,@payNO,@erpPayNo,@userCode,@userName,@money,@payMent,@payCallbackNumber,@bizTypeName,@json,@createTime,@shopID)");
            sb.Append(";select @@IDENTITY");//量大用IDENT_CURRENT,量小用@@IDENTITY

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
            object obj = db.ExecSQLReturnObj(sb.ToString());
            if (obj == null)
            {
                return 0;
            }
            return Convert.ToInt32(obj);
        }
        #region 存在收款单否checkIsExist
        /// <summary>
        /// 存在收款单否checkIsExist
        /// </summary>
        /// <param name="model">收款单</param>
        /// <returns></returns>
        public override bool exists(IDataBase db, RaldalinNewABill model)
        {
            var sb = new StringBuilder();
            db.AddInParam("payNO", model.payNO);
            db.AddInParam("shopID", model.shopID);
            db.AddInParam("erpPayNo", model.erpPayNo);
            // All three values must match, so the same payNO with a different erpPayNo does not
            // count as a duplicate.
            sb.Append(" select count(0) from  raldalin_sys_data..RaldalinNewABill where shopID=@shopID and payNO=@payNO and erpPayNo=@erpPayNo");
            object obj = db.ExecSQLReturnObj(sb.ToString());
            if (obj == null)
            {
                return false;
            }
            return Convert.ToInt32(obj) > 0;
        }
        #endregion
        #region 收款单数量
        /// <summary>
        /// 收款单数量
        /// </summary>
        /// <param name="model">收款单</param>
        /// <returns></returns>
        public override int Count(IDataBase db, RaldalinNewABill model)
        {
            var sb = new StringBuilder();
            db.AddInParam("payNO", model.payNO);
            db.AddInParam("shopID", model.shopID);
            // Unlike exists, this leaves erpPayNo out of the match; a payment recorded under two
            // ERP numbers gives 2.
            sb.Append(" select count(0) from  raldalin_sys_data..RaldalinNewABill where shopID=@shopID and payNO=@payNO");
            object obj = db.ExecSQLReturnObj(sb.ToString());
            if (obj == null)
            {
                return 0;
            }
            return Convert.ToInt32(obj);
        }
        #endregion
        /// <summary>
        /// Pages through the bills ordered by Id descending; no condition is added here.
        /// </summary>
        public override List<RaldalinNewABill> GetList(IDataBase db, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            db.AddSelect("raldalin_sys_data..RaldalinNewABill p ", "p.ID");
            db.ColumnNames = " p.ID,p.payNO,p.userCode,p.erpPayNo,p.userName,p.bizTypeName,p.[money],p.payCallbackNumber,p.payMent,p.createTime";
            db.PageSize = pageSize;
            db.SortColumnNames = "p.Id desc";
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinNewABill>();
        }
        public override bool Delete(IDataBase db, int shopId, string payNO, int status = -1)
        {
            var w = status > -1 ? " and status=@status" : "";
            string sql = "delete from raldalin_sys_data..QCTABillLog where payNO=@payNO and  shopID=@shopID  " + w + ";";
            db.AddInParam("payNO", payNO);
            db.AddInParam("shopID", shopId);
            if (status > -1)
            {
                db.AddInParam("status", status);
            }
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// Removes only rows with status 2 or 3, the same statuses deleteLog clears for payment
        /// logs.
        /// </summary>
        public override bool DeleteError(IDataBase db, int shopId, string payNO)
        {
            string sql = "delete from raldalin_sys_data..QCTABillLog where payNO=@payNO and  shopID=@shopID and status in (2,3);";
            db.AddInParam("payNO", payNO);
            db.AddInParam("shopID", shopId);
            return db.ExecSQL(sql);
        }
    }
}
