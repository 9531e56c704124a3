/*
 * Inserts and reads order lines for one order and shop, in the same way as the purchase-line
 * access but on the order-line table. Add binds the model's eleven fields as named parameters and
 * runs the insert and last_insert_Id() as one command. It returns the new key as an int, or 0 if
 * the scalar is null. GetItemsByOrderId selects every column for rows matching both orderID and
 * shopID and maps them through GetEntityList. Add never sets erpqty; that column is raised
 * elsewhere by UpdateSyncQty.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using System;
namespace RALDALIN.Client.Business.Sync.RALDALIN.IndependentMySql
{
    /// <summary>
    /// Order line access for raldalin_sys_data.RaldalinNewOrderItems, whose erpqty is raised by
    /// UpdateSyncQty.
    /// </summary>
    public class RaldalinNewOrderItemsDal : InterFace.RaldalinNewOrderItemsDal
    {
        public override int Add(IDataBase db, RaldalinNewOrderItems model)
        {
            var sb = new System.Text.StringBuilder();
            sb.Append("insert into raldalin_sys_data.RaldalinNewOrderItems(");
            sb.Append("orderID,itemID,productNo,productName,qty,price,total,goodsID,goodsType,goodsOwnerID,shopID)");
            sb.Append(" values (");
            sb.Append("@orderID,@itemID,@productNo,@productName,@qty,@price,@total,@goodsID,@goodsType,@goodsOwnerID,@shopID)");
            // last_insert_Id() is appended to the insert text, so the key is read in the same
            // command and on the same connection as the insert, and the scalar is this row's id.
            sb.Append(";select last_insert_Id();");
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

            var obj = db.ExecSQLReturnObj(sb.ToString());
            // 0 stands for "no key returned". Otherwise a scalar of 17 gives 17.
            if (obj == null)
                return 0;
            else
                return System.Convert.ToInt32(obj);
        }

        public override List<RaldalinNewOrderItems> GetItemsByOrderId(IDataBase db, string orderId, string shopID)
        {
            // Both filters must match, so the returned lines include erpqty as stored, which
            // UpdateSyncQty may have raised.
            string str = @"select * from raldalin_sys_data.RaldalinNewOrderItems where orderID=@orderID and shopID=@shopID";
            db.AddInParam("orderID", orderId);
            db.AddInParam("shopID", shopID);
            var dt = db.GetEntityList<RaldalinNewOrderItems>(str);
            return dt;
        }
    }
}
