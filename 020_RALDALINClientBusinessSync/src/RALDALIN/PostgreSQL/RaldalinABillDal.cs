/*
 * Writes and pages RaldalinNewABill bill rows in PostgreSQL. Add declines a bill that exists
 * reports as already present and otherwise inserts it, returning the new id; GetList pages the
 * stored bills newest first through the IDataBase paging state.
 */
namespace RALDALIN.Client.Business.Sync.RALDALIN.PostgreSQL
{
    using System.Collections.Generic;
    using System.Data.Common;
    using global::RALDALIN.Client.Infrastructure;
    using global::RALDALIN.Client.Infrastructure.DataBase;
    using global::RALDALIN.Client.Model;
    using System;
    using System.Text;
    using global::RALDALIN.Client.Infrastructure.Extension;

    public class RaldalinABillDal : RALDALIN.InterFace.RaldalinABillDal
    {
        /// <summary>
        /// Returns -1000 when exists finds the bill, 0 when the insert yields no value, and
        /// otherwise the new id from RETURNING id, so callers can tell a duplicate (-1000) from no
        /// id (0) and a stored bill (positive).
        /// </summary>
        public override int Add(IDataBase db, RaldalinNewABill model)
        {
            if (this.exists(db, model))
            {
                return -1000;
            }
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into RaldalinNewABill(");
            // money is quoted to keep it a plain identifier, since money is also a PostgreSQL type
            // name.
            strSql.Append("payID,payNO,erpPayNo,userCode,userName,\"money\" ,payMent,payCallbackNumber,bizTypeName,json,createTime,shopID)");
            strSql.Append(" values (");
            strSql.Append("@payID,@payNO,@erpPayNo,@userCode,@userName,@money,@payMent,@payCallbackNumber,@bizTypeName,@json,@createTime,@shopID)");
            strSql.Append("RETURNING id;");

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

        public override List<RaldalinNewABill> GetList(IDataBase db, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            // Pages stored bills newest id first, returning only the column list set below.
            db.AddSelect("RaldalinNewABill p ", "p.ID");
            db.ColumnNames = " p.ID,p.payNO,p.userCode,p.erpPayNo,p.userName,p.bizTypeName,p.\"money\",p.payCallbackNumber,p.payMent,p.createTime";
            db.PageSize = pageSize;
            db.SortColumnNames = "p.Id desc";
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinNewABill>();
        }
    }
}
