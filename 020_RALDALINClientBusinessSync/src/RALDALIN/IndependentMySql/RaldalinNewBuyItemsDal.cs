/*
 * Inserts and reads purchase lines for one order and shop. Add binds each model field to a named
 * parameter and runs the insert and the identity select in one command. It then turns the returned
 * scalar into an int, or 0 when the scalar is null. GetItemsByOrderId filters on both order and
 * shop and maps the rows to entities through GetEntityList. Both methods register their parameters
 * on the caller's db and then run their SQL on it.
 */
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.Business.Sync.RALDALIN.IndependentMySql
{
    /// <summary>
    /// Data access for purchase lines in raldalin_sys_data.RaldalinNewBuyItems, written as
    /// parameterised SQL against the shared IDataBase.
    /// </summary>
    public class RaldalinNewBuyItemsDal : InterFace.RaldalinNewBuyItemsDal
    {
        public override int Add(IDataBase db, RaldalinNewBuyItems model)
        {
            var sb = new System.Text.StringBuilder();
            sb.Append("insert into raldalin_sys_data.RaldalinNewBuyItems(");
            sb.Append("orderID,itemID,productNo,productName,qty,price,total,goodsID,goodsType,goodsOwnerID,shopID)");
            sb.Append(" values (");
            sb.Append("@orderID,@itemID,@productNo,@productName,@qty,@price,@total,@goodsID,@goodsType,@goodsOwnerID,@shopID)");
            // The identity select is appended to the same command text, so the single
            // ExecSQLReturnObj call both inserts the row and returns its key. The AddInParam calls
            // that start on this line bind the eleven values named in the column list.
            sb.Append(";select @@IDENTITY"); db.AddInParam("orderID", model.orderID);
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
            // A null scalar maps to 0, so callers get 0 rather than an exception when no key comes
            // back. A non-null scalar such as 42 goes through Convert.ToInt32 and returns 42.
            if (obj == null)
                return 0;
            else
                return System.Convert.ToInt32(obj);
        }

        public override System.Collections.Generic.List<RaldalinNewBuyItems> GetItemsByOrderId(IDataBase db, string orderId, string shopID)
        {
            // select * lets GetEntityList fill every matching property. The same orderID under
            // another shopID is not returned.
            string str = @"select * from raldalin_sys_data.RaldalinNewBuyItems where orderID=@orderID and shopID=@shopID";
            db.AddInParam("orderID", orderId);
            db.AddInParam("shopID", shopID);
            var dt = db.GetEntityList<RaldalinNewBuyItems>(str);
            return dt;
        }
    }
}
