/*
 * Stores and reads order line items in the RaldalinNewOrderItems table through an IDataBase passed
 * in by the caller. Add binds each field of the model as a named parameter and returns the new
 * identity. GetItemsByOrderId loads the items of one order within one shop.
 */
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Text;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.RALDALIN.Independent
{
    /// <summary>
    /// 数据访问类:RaldalinNewOrderItems
    /// </summary>
    public class RaldalinNewOrderItemsDal : RALDALIN.InterFace.RaldalinNewOrderItemsDal
    {
        /// <summary>
        /// 增加一条数据
        /// </summary>
        public override int Add(IDataBase db, RaldalinNewOrderItems model)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into raldalin_sys_data..RaldalinNewOrderItems(");
            strSql.Append("orderID,itemID,productNo,productName,qty,price,total,goodsID,goodsType,goodsOwnerID,shopID)");
            strSql.Append(" values (");
            strSql.Append("@orderID,@itemID,@productNo,@productName,@qty,@price,@total,@goodsID,@goodsType,@goodsOwnerID,@shopID)");
            // The trailing select @@IDENTITY makes the batch return the identity generated by the
            // insert, and ExecSQLReturnObj hands it back as a single object.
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
            // A null result gives 0; otherwise the numeric identity is converted to int, so a
            // returned 1523 becomes 1523.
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
        /// 根据订单编号获取实体
        /// </summary>
        /// <param name="orderId">订单编号</param>
        /// <param name="shopID">店铺编号</param>
        /// <returns></returns>
        public override List<RaldalinNewOrderItems> GetItemsByOrderId(IDataBase db, string orderId, string shopID)
        {
            // Both orderID and shopID must match, so the same order number under another shop is
            // not returned.
            string strSql = "select * from raldalin_sys_data..RaldalinNewOrderItems where orderID=@orderID and shopID=@shopID";
            db.AddInParam("orderID", orderId);
            db.AddInParam("shopID", shopID);
            return db.GetEntityList<RaldalinNewOrderItems>(strSql);
        }
    }
}
