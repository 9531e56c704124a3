/*
 * Inserts one purchase line and reads back all lines of one order in one shop. Both work through
 * the IDataBase passed in, which carries the bound parameters into the statement run next. Add
 * binds each model field under its column name and gets the new key back from PostgreSQL.
 * GetItemsByOrderId binds the two filter values and maps every matching row to the model.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.RALDALIN.PostgreSQL
{
    /// <summary>
    /// Reads and writes purchase lines in RaldalinNewBuyItems, keyed by orderID and shopID.
    /// </summary>
    public class RaldalinNewBuyItemsDal : InterFace.RaldalinNewBuyItemsDal
    {
        /// <summary>
        /// 表插入数据
        /// </summary>
        public override int Add(IDataBase db, RaldalinNewBuyItems model)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into RaldalinNewBuyItems(");
            strSql.Append("orderID,itemID,productNo,productName,qty,price,total,goodsID,goodsType,goodsOwnerID,shopID)");
            strSql.Append(" values (");
            strSql.Append("@orderID,@itemID,@productNo,@productName,@qty,@price,@total,@goodsID,@goodsType,@goodsOwnerID,@shopID)");
            // RETURNING id makes the insert yield the generated key as a single value, which
            // ExecSQLReturnObj picks up.
            strSql.Append("RETURNING id;");
            db.AddInParam("orderID", model.orderID);
            db.AddInParam("itemID", model.itemID);
            db.AddInParam("productNo", model.productNo);
            db.AddInParam("productName", model.productName);
            db.AddInParam("qty", model.qty);
            db.AddInParam("price", model.price);
            db.AddInParam("total", model.total);
            db.AddInParam("goodsID", model.goodsID);
            db.AddInParam("goodsType", model.goodsType);
            db.AddInParam("goodsOwnerID", model.goodsOwnerID);
            db.AddInParam("shopID", model.shopID);
           
            object ret = db.ExecSQLReturnObj(strSql.ToString());
            // With no value back the method returns 0 instead of an id; otherwise the key, for
            // example 57, is converted and returned as 57.
            if (ret == null)
            {
                return 0;
            }
            return Convert.ToInt32(ret);
        }

        public override List<RaldalinNewBuyItems> GetItemsByOrderId(IDataBase db, string orderId, string shopID)
        {
            // Both filters must match, so an order number reused in another shop returns only this
            // shop's lines; shopID is bound as the string given.
            string strSql = "select * from RaldalinNewBuyItems where orderID=@orderID and shopID=@shopID";
            db.AddInParam("orderID", orderId);
            db.AddInParam("shopID", shopID);
            return db.GetEntityList<RaldalinNewBuyItems>(strSql);
        }
    }
}
