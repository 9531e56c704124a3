/*
 * Reads and writes order line rows in raldalin_sys_data..RaldalinNewBuyItems through an IDataBase
 * the caller supplies, passing every value as a named parameter instead of putting it into the SQL
 * text. Add inserts one row and returns its new identity, and GetItemsByOrderId returns the rows
 * of one order within one shop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.RALDALIN.Independent
{
    public class RaldalinNewBuyItemsDal : InterFace.RaldalinNewBuyItemsDal
    {
        public override int Add(IDataBase db, RaldalinNewBuyItems model)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into raldalin_sys_data..RaldalinNewBuyItems(");
            strSql.Append("orderID,itemID,productNo,productName,qty,price,total,goodsID,goodsType,goodsOwnerID,shopID)");
            strSql.Append(" values (");
            strSql.Append("@orderID,@itemID,@productNo,@productName,@qty,@price,@total,@goodsID,@goodsType,@goodsOwnerID,@shopID)");
            // Sending SELECT @@IDENTITY in the same batch as the insert lets the single
            // ExecSQLReturnObj call return the generated key.
            strSql.Append(";select @@IDENTITY");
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
            object obj = db.ExecSQLReturnObj(strSql.ToString());
            // A null result becomes 0, so a return of 0 means no key came back.
            if (obj == null)
            {
                return 0;
            }
            else
            {
                // @@IDENTITY comes back as a decimal, and Convert.ToInt32 throws OverflowException
                // if it is above Int32.MaxValue.
                return Convert.ToInt32(obj);
            }
        }

        public override List<RaldalinNewBuyItems> GetItemsByOrderId(IDataBase db, string orderId, string shopID)
        {
            // Both conditions must match, so rows with the same orderID under a different shopID
            // are not returned.
            string sql = "select * from raldalin_sys_data..RaldalinNewBuyItems where orderID=@orderID and shopID=@shopID";
            db.AddInParam("orderID", orderId);
            db.AddInParam("shopID", shopID);
            return db.GetEntityList<RaldalinNewBuyItems>(sql);
        }
    }
}
