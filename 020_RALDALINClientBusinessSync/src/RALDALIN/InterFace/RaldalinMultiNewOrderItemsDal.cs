/*
 * Writes the line items of a stored multi-sync order to RaldalinMultiNewOrderItems. delete removes
 * all items of one order in a shop, matching only orderID and shopID. Add inserts a single item
 * and returns its new identity id.
 */
using System;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    /// <summary>
    /// RaldalinNewOrderItems数据访问类:RaldalinNewOrderItems
    /// </summary>
    public class RaldalinMultiNewOrderItemsDal
    {
        /// <summary>
        /// Removes every item row of the order at once, so calling it before adding items again
        /// replaces the order's whole item set.
        /// </summary>
        public virtual bool delete(IDataBase db, RaldalinMultiNewOrderItems model)
        {
            string strSql = "delete from RaldalinMultiNewOrderItems where orderID=@orderID and shopID=@shopID";
            db.AddInParam("orderID", model.orderID);
            db.AddInParam("shopID", model.shopID);
            return db.ExecSQL(strSql);
        }
        /// <summary>
        /// 增加一条数据
        /// </summary>
        public virtual int Add(IDataBase db, RaldalinMultiNewOrderItems model)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into RaldalinMultiNewOrderItems(");
            strSql.Append("orderID,itemID,productNo,productName,qty,price,total,goodsID,goodsType,shopID)");
            strSql.Append(" values (");
            strSql.Append("@orderID,@itemID,@productNo,@productName,@qty,@price,@total,@goodsID,@goodsType,@shopID)");
            // Returns the new row id from @@IDENTITY, or 0 when the scalar comes back null.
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
            db.AddInParam("shopID", model.shopID);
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




    }
}
