/*
 * Stores synced buy orders in RaldalinNewBuy and their lines in RaldalinNewBuyItems on PostgreSQL.
 * addRelation builds the header model from a BuyIndexResult and inserts it through Add, which
 * returns -1000 when exists reports the order. After a new header insert, addRelation adds each
 * line through RaldalinNewBuyItemsDal on the same db. UpdateSyncQty adds ERP quantities to stored
 * lines. UpdateSyncMessage records a message on the header.
 */
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;
using System.Collections.Generic;
using System.Text;

namespace RALDALIN.Client.Business.Sync.RALDALIN.PostgreSQL
{
    public class RaldalinBuyDal : InterFace.RaldalinBuyDal
    {
        /// <summary>
        /// Returns -1000 when exists is true and nothing is inserted, 0 when the insert yields no
        /// Id, and the new Id otherwise. addRelation depends on these three outcomes.
        /// </summary>
        public override int Add(IDataBase db, RaldalinNewBuy model)
        {
            if (exists(db, model))
            {
                return -1000;
            }
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into RaldalinNewBuy(");
            strSql.Append("orderID,erpOrderNo,userCode,userName,itemsQty,finalFee,dlyFee,issync,parentID,createTime,updateTime,storageID,shopID)");
            strSql.Append(" values (");
            strSql.Append("@orderID,@erpOrderNo,@userCode,@userName,@itemsQty,@finalFee,@dlyFee,@issync,@parentID,@createTime,@updateTime,@storageID,@shopID)");
            strSql.Append("RETURNING id;");
            db.AddInParam("orderID", model.orderID);
            db.AddInParam("userCode", model.userCode);
            db.AddInParam("erpOrderNo", model.ErpOrderNo);
            db.AddInParam("userName", model.userName);
            db.AddInParam("itemsQty", model.itemsQty);
            db.AddInParam("finalFee", model.finalFee);
            db.AddInParam("dlyFee", model.dlyFee);
            // New rows take the issync value the model carries.
            db.AddInParam("issync", model.issync);
            db.AddInParam("parentID", model.parentID);
            db.AddInParam("createTime", DateTime.Now);
            db.AddInParam("updateTime", DateTime.Now);
            db.AddInParam("storageID", model.storageID);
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

        public override bool UpdateSyncMessage(IDataBase db, string message, string orderId, string erpOrderNo, int shopID)
        {
            // isCancel is set to -1, not 1, so RALDALINBuyLogDal.GetSuccessList still lists the
            // order, because its filter only excludes isCancel 1. The row must match order, shop
            // and ERP number. Returns the result of ExecSQL.
            string strSql = @"update RaldalinNewBuy set ""message""=@message,isCancel=-1 where orderID=@orderID and shopID=@shopID and erpOrderNo=@erpOrderNo";
            db.AddInParam("orderID", orderId);
            db.AddInParam("shopID", shopID);
            db.AddInParam("message", message);
            db.AddInParam("erpOrderNo", erpOrderNo);
            return db.ExecSQL(strSql);
        }

        /// <summary>
        /// A null or empty dictionary returns true without touching the database. Keys are item IDs
        /// and values are quantity strings.
        /// </summary>
        public override bool UpdateSyncQty(IDataBase db, string orderId, int shopId, Dictionary<string, string> items)
        {
            if (items == null || items.Count == 0)
            {
                return true;
            }
            StringBuilder builder = new StringBuilder();
            db.AddInParam("orderID", orderId);
            db.AddInParam("shopID", shopId);
            int index = 0;
            // Each item gets its own UPDATE with index-suffixed parameter names. For example, two
            // items produce @qty0/@itemID0 and @qty1/@itemID1, while @orderID and @shopID are
            // shared. All the statements run in one ExecSQL call.
            foreach (var item in items)
            {
                builder.Append(string.Format("update RaldalinNewBuyItems set erpqty=erpqty+@qty{0} where itemID=@itemID{0} and orderID=@orderID and shopID=@shopID;",
                    index));
                // erpqty is incremented, not replaced. A value that is null converts to 0 through
                // ToDecimalIfNull(0M).
                db.AddInParam("qty" + index, item.Value.ToDecimalIfNull(0M));
                db.AddInParam("itemID" + index, item.Key);
                index++;
            }
            return db.ExecSQL(builder.ToString());
        }

        /// <summary>
        /// Returns true for a duplicate order (Add returned -1000) without inserting any lines.
        /// Returns false when the header or any line insert fails.
        /// </summary>
        public override bool addRelation(IDataBase db, int shopId, BuyIndexResult index, string ErpOrderNo = "")
        {
            RaldalinNewBuy model = new RaldalinNewBuy();
            model.createTime = DateTime.Now;
            model.issync = 1;
            model.orderID = index.buyID;
            model.itemsQty = index.qty.ToInt(0);
            model.storageID = "";
            model.parentID = "";
            model.updateTime = DateTime.Now;
            model.userCode = index.ownerCode;
            model.userName = index.ownerName;
            model.finalFee = index.taxedMoney.ToDecimalIfNull(0);
            model.dlyFee = index.dlyFee.ToDecimalIfNull(0);
            model.shopID = shopId;
            // An empty ErpOrderNo is generated from the buy Id and shop with getBuyNumber. This is
            // the same rule RALDALINBuyLogDal.UpdateState uses.
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                model.ErpOrderNo = OrderImportUtil.getBuyNumber(index.buyID, shopId);
            }
            else
            {
                model.ErpOrderNo = ErpOrderNo;
            }

            int id = this.Add(db, model);
            if (id == -1000)
            {
                return true;
            }
            if (id > 0)
            {
                RaldalinNewBuyItemsDal dal = new RaldalinNewBuyItemsDal();
                for (int i = 0, length = index.buyItems.Count; i < length; i++)
                {
                    RaldalinNewBuyItems item = new RaldalinNewBuyItems();
                    item.orderID = index.buyID;
                    item.itemID = index.buyItems[i].buyItemID;
                    item.total = index.buyItems[i].total.ToDecimal();
                    // Convert.ToInt32 on a decimal rounds half to even, so a quantity of 2.5
                    // becomes 2 and 3.5 becomes 4.
                    item.qty = Convert.ToInt32(index.buyItems[i].qty.ToDecimalIfNull(0M));
                    item.price = index.buyItems[i].price.ToDecimal();
                    item.productName = index.buyItems[i].productName;
                    item.productNo = index.buyItems[i].productNo;
                    item.goodsID = index.buyItems[i].skuId;
                    item.goodsType = index.buyItems[i].productType.ToInt(0);
                    item.goodsOwnerID = index.buyItems[i].skuOwnerID.ToInt(0);
                    item.shopID = model.shopID;
                    // Stops at the first line insert that returns an Id below 1. The remaining
                    // lines are not attempted, and rows already written are not removed here.
                    if (dal.Add(db, item) < 1)
                    {
                        return false;
                    }
                }
            }
            else
            {
                // The header insert returned 0, so no lines are written.
                return false;
            }
            return true;
        }

    }
}
