/*
 * Works like the buy-item access, but on order lines: Add inserts a line and returns the key
 * PostgreSQL generates, and GetItemsByOrderId fetches one order's lines in one shop. The lookup
 * goes through GetDataTable and ToEntitiyList rather than a direct entity query. It also converts
 * shopID with ToInt32IfNullOrEmpty before binding it.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.RALDALIN.PostgreSQL
{
    /// <summary>
    /// Reads and writes order lines in RaldalinNewOrderItems, whose erpqty UpdateSyncQty compares
    /// with qty.
    /// </summary>
    public class RaldalinNewOrderItemsDal : InterFace.RaldalinNewOrderItemsDal
    {
        /// <summary>
        /// 表插入数据
        /// </summary>
        public override int Add(IDataBase db,RaldalinNewOrderItems model)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into RaldalinNewOrderItems(");
            strSql.Append("orderID,itemID,productNo,productName,qty,price,total,goodsID,goodsType,goodsOwnerID,shopID)");
            strSql.Append(" values (");
            strSql.Append("@orderID,@itemID,@productNo,@productName,@qty,@price,@total,@goodsID,@goodsType,@goodsOwnerID,@shopID)");
            // The generated id comes back through RETURNING; Add returns it, or 0 when
            // ExecSQLReturnObj gives null.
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
            if (ret == null)
            {
                return 0;
            }
            return Convert.ToInt32(ret);
        }

        public override List<RaldalinNewOrderItems> GetItemsByOrderId(IDataBase db,string orderId, string shopID)
        {
            string strSql = "select * from RaldalinNewOrderItems where orderID=@orderID and shopID=@shopID";
            db.AddInParam("orderID", orderId);
            // The shop filter is bound as the result of ToInt32IfNullOrEmpty on the string
            // argument, not as the raw string.
            db.AddInParam("shopID", shopID.ToInt32IfNullOrEmpty());
            // Each row whose orderID and shopID both match becomes one RaldalinNewOrderItems
            // through the table-to-entity extension.
            return db.GetDataTable(strSql).ToEntitiyList<RaldalinNewOrderItems>();
        }
    }
}
