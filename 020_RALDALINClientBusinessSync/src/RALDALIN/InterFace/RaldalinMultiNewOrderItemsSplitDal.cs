/*
 * Records how an order's items are split across ERP databases in RaldalinMultiNewOrderItemsSplit.
 * Each row carries the target dbName, the dbInfoId and the ERP order number next to the item data.
 * Add inserts one split row and returns its identity id, or 0. delete clears one order's split
 * rows for one dbInfoId. GetItemList reads back split rows for chosen item ids through
 * RaldalinTableParamHelper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.Utils;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    /// <summary>
    /// RaldalinNewOrderItems数据访问类:RaldalinNewOrderItems
    /// </summary>
    public class RaldalinMultiNewOrderItemsSplitDal
    {
        /// <summary>
        /// 增加一条数据
        /// </summary>
        public virtual int Add(IDataBase db,RaldalinMultiNewOrderItemsSplit model)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into RaldalinMultiNewOrderItemsSplit(");
            strSql.Append(@"shopID,dbName,dbInfoId,
                    orderID,erpOrderNo,
                    itemID,productNo,productName,
                    qty,price,total,goodsID,goodsType)");
            strSql.Append(" values (");
            strSql.Append(@"@shopID,@dbName,@dbInfoId,
                    @orderID,@erpOrderNo,
                    @itemID,@productNo,@productName,
                    @qty,@price,@total,@goodsID,@goodsType)");
            strSql.Append(";select @@IDENTITY");
            db.AddInParam("shopID", model.shopID);
            db.AddInParam("dbName", model.dbName);
            db.AddInParam("dbInfoId", model.dbInfoId);
            db.AddInParam("orderID", model.orderID);
            db.AddInParam("erpOrderNo", model.erpOrderNo);
            db.AddInParam("itemID", model.itemID);
            db.AddInParam("productNo", model.productNo);
            db.AddInParam("productName", model.productName);
            db.AddInParam("qty", model.qty);
            db.AddInParam("price", model.price);
            db.AddInParam("total", model.total);
            db.AddInParam("goodsID", model.goodsID);
            db.AddInParam("goodsType", model.goodsType);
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

        /// <summary>
        /// The delete is scoped by dbInfoId, so clearing one database's split leaves the same
        /// order's rows for other databases in place.
        /// </summary>
        public virtual bool delete(IDataBase db, RaldalinMultiNewOrderItemsSplit model)
        {
            string strSql = "delete from RaldalinMultiNewOrderItemsSplit where dbInfoId=@dbInfoId and orderID=@orderID and shopID=@shopID";
            db.AddInParam("dbInfoId", model.dbInfoId);
            db.AddInParam("orderID", model.orderID);
            db.AddInParam("shopID", model.shopID);
            return db.ExecSQL(strSql);
        }


        #region 拆分相关方法
        public virtual List<RaldalinMultiNewOrderItemsSplit> GetItemList(IDataBase db, int shopId, string orderId, List<string> itemIdList)
        {
            // The IN list text comes from getDefaultInSql and the item ids are bound by
            // addRaldalinParamTable, so the SQL text and the bound list must come from this same
            // helper pair.
            string sql = @"select * from RaldalinMultiNewOrderItemsSplit 
                    where shopId=@shopId and orderID=@orderID and itemID in (" + RaldalinTableParamHelper.getDefaultInSql() + @")
                    ";
            db.AddInParam("shopId", shopId);
            db.AddInParam("orderID", orderId);
            // Item ids are bound after shopId and orderID; the query has no dbInfoId condition, so
            // matching rows for every database are returned.
            RaldalinTableParamHelper.addRaldalinParamTable(db, itemIdList);
            return db.GetEntityList<RaldalinMultiNewOrderItemsSplit>(sql);
        }
        #endregion
    }
}
