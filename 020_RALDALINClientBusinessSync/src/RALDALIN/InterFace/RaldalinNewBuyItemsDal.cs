/*
 * Writes order lines to RaldalinNewBuyItems and reads back all lines of one order in a shop. Add
 * inserts a line and returns its identity. addRelation in the order DAL checks that value to
 * decide whether to go on to the next line.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
	/// <summary>
	/// 数据访问类:RaldalinNewBuyItems
	/// </summary>
	public abstract class RaldalinNewBuyItemsDal
	{
		public RaldalinNewBuyItemsDal()
		{}
        
		/// <summary>
		/// 增加一条数据
		/// </summary>
		public virtual int Add(IDataBase db,RaldalinNewBuyItems model)
		{
            StringBuilder sb = new StringBuilder();
            sb.Append("insert into RaldalinNewBuyItems(");
            sb.Append("orderID,itemID,productNo,productName,qty,price,total,goodsID,goodsType,goodsOwnerID,shopID)");
            sb.Append(" values (");
            sb.Append("@orderID,@itemID,@productNo,@productName,@qty,@price,@total,@goodsID,@goodsType,@goodsOwnerID,@shopID)");
            // The identity of the inserted line is returned as the scalar; 0 means nothing came
            // back.
            sb.Append(";select @@IDENTITY");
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
            object obj = db.ExecSQLReturnObj(sb.ToString());
            if (obj == null)
            {
                return 0;
            }
            else
            {
                return Convert.ToInt32(obj);
            }
		}

        public virtual List<RaldalinNewBuyItems> GetItemsByOrderId(IDataBase db,String orderId,String shopID)
        {
            // Takes the shop id as a string, unlike the int shopID on the model that Add writes.
            String sql = "select * from RaldalinNewBuyItems where orderID=@orderID and shopID=@shopID";
            db.AddInParam("orderID", orderId);
            db.AddInParam("shopID", shopID);
            return db.GetEntityList<RaldalinNewBuyItems>(sql);
        }
	}
}
