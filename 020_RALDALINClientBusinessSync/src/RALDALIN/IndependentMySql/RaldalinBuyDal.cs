/*
 * Stores purchase orders and their line items in raldalin_sys_data and updates their sync and
 * cancel flags. addRelation is the main entry point. It maps a BuyIndexResult onto a
 * RaldalinNewBuy row and inserts it through Add, which skips rows already present for the same
 * shop, order and ERP number. It then inserts each line item through RaldalinNewBuyItemsDal on the
 * same db. There are two ways to cancel: UpdateCancel sets isCancel=1, which hides the order from
 * the log success list, while DelCancel removes the order, its items and its logs in one batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.ERP.Version;

namespace RALDALIN.Client.Business.Sync.RALDALIN.IndependentMySql
{
    /// <summary>
    /// Data access for shop purchase orders and their line items in raldalin_sys_data. Every method
    /// adds named parameters to the passed-in db before running SQL, so each call expects a db with
    /// no leftover parameters.
    /// </summary>
    public class RaldalinBuyDal : InterFace.RaldalinBuyDal
    {
        /// <summary>
        /// Returns -1000 when the row already exists, 0 when the insert yields no Id, and otherwise
        /// the new ID. addRelation relies on these three outcomes.
        /// </summary>
        public override int Add(IDataBase db, RaldalinNewBuy model)
        {
            // exists matches shop, order and ERP number together. The same order arriving with a
            // different ERP number is inserted as a second row, and Count for that order would
            // then return 2.
            if (exists(db, model))
            {
                return -1000;
            }
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into raldalin_sys_data.RaldalinNewBuy(");
            strSql.Append("orderID,erpOrderNo,userCode,userName,itemsQty,finalFee,dlyFee,issync,parentID,createTime,updateTime,storageID,shopID)");
            strSql.Append(" values (");
            strSql.Append("@orderID,@erpOrderNo,@userCode,@userName,@itemsQty,@finalFee,@dlyFee,@issync,@parentID,@createTime,@updateTime,@storageID,@shopID)");
            // select @@IDENTITY makes the new ID the scalar result of the batch.
            strSql.Append(";select @@IDENTITY");
            db.AddInParam("orderID", model.orderID);
            db.AddInParam("userCode", model.userCode);
            db.AddInParam("erpOrderNo", model.ErpOrderNo);
            db.AddInParam("userName", model.userName);
            db.AddInParam("itemsQty", model.itemsQty);
            db.AddInParam("finalFee", model.finalFee);
            db.AddInParam("dlyFee", model.dlyFee);
            // A new row takes its sync flag from model.issync, so addRelation's issync=1 is
            // stored here.
            db.AddInParam("issync", model.issync);
            db.AddInParam("parentID", model.parentID);
            // Both timestamps are taken from the client clock at insert time; model.createTime and
            // model.updateTime are not used.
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


        public override bool exists(IDataBase db, RaldalinNewBuy model)
        {
            StringBuilder strSql = new StringBuilder();
            db.AddInParam("orderID", model.orderID);
            db.AddInParam("shopID", model.shopID);
            db.AddInParam("ErpOrderNo", model.ErpOrderNo);
            strSql.Append(" select count(0) from  raldalin_sys_data.RaldalinNewBuy where shopID=@shopID and orderID=@orderID and ErpOrderNo=@ErpOrderNo");
            object obj = db.ExecSQLReturnObj(strSql.ToString());
            if (obj == null)
            {
                return false;
            }
            else
            {
                return Convert.ToInt32(obj) > 0;
            }
        }
        /// <summary>
        /// Unlike exists, this ignores the ERP number and counts every row for the shop and order.
        /// </summary>
        public override int Count(IDataBase db, RaldalinNewBuy model)
        {
            StringBuilder strSql = new StringBuilder();
            db.AddInParam("orderID", model.orderID);
            db.AddInParam("shopID", model.shopID);
            strSql.Append(" select count(0) from  raldalin_sys_data.RaldalinNewBuy where shopID=@shopID and orderID=@orderID");
            object obj = db.ExecSQLReturnObj(strSql.ToString());
            if (obj == null)
            {
                return 0;
            }
            else
            {
                return Convert.ToInt32(obj); ;
            }
        }
        /// <summary>
        /// Builds a temporary model so both overloads share one query.
        /// </summary>
        public override int Count(IDataBase db, int shopID, string orderId)
        {
            RaldalinNewBuy model = new RaldalinNewBuy();
            model.shopID = shopID;
            model.orderID = orderId;
            return Count(db, model);
        }
        public override bool UpdateSyncTag(IDataBase db, string orderId, int shopID)
        {
            // Every row of the order is marked synced and its isCancel is set to -1, which keeps
            // it visible under the a.isCancel!=1 filter of the log success list.
            string sqlUpdate = @"update raldalin_sys_data.RaldalinNewBuy set issync=1,isCancel=-1 where orderID=@orderID and shopID=@shopID";
            db.AddInParam("orderID", orderId);
            db.AddInParam("shopID", shopID);
            return db.ExecSQL(sqlUpdate);
        }

        public override bool UpdateSyncMessage(IDataBase db, string message, string orderId, string erpOrderNo, int shopID)
        {
            // Only the row with this ERP number is updated. Its isCancel is also reset to -1.
            string sqlUpdate = @"update raldalin_sys_data.RaldalinNewBuy set [message]=@message,isCancel=-1 where orderID=@orderID and shopID=@shopID and erpOrderNo=@erpOrderNo";
            db.AddInParam("orderID", orderId);
            db.AddInParam("shopID", shopID);
            db.AddInParam("message", message);
            db.AddInParam("erpOrderNo", erpOrderNo);
            return db.ExecSQL(sqlUpdate);
        }

        public override bool UpdateSyncQty(IDataBase db, string orderId, int shopId, Dictionary<string, string> items)
        {
            // A null or empty item map counts as success without running any SQL.
            if (items == null || items.Count == 0)
            {
                return true;
            }
            // {0} takes the schema prefix and {1} the loop index, which keeps parameter names
            // unique. With two items the batch holds one update using @qty0/@itemID0 and another
            // using @qty1/@itemID1, both sharing @orderID and @shopID, and it all runs in one
            // ExecSQL call.
            string sqlTemp = "update {0}RaldalinNewBuyItems set  erpqty=erpqty+@qty{1} where itemID=@itemID{1} and orderID=@orderID and shopID=@shopID;";
            string dataBase = "raldalin_sys_data.";
            StringBuilder sbSql = new StringBuilder();
            int index = 0;
            foreach (var item in items)
            {
                sbSql.AppendFormat(sqlTemp, dataBase, index);
                // Each map entry is itemID → quantity text. The quantity is parsed to decimal and
                // added to the item's current erpqty rather than replacing it.
                db.AddInParam("qty" + index, item.Value.ToDecimal());
                db.AddInParam("itemID" + index, item.Key);
                index++;
            }
            db.AddInParam("orderID", orderId);
            db.AddInParam("shopID", shopId);
            return db.ExecSQL(sbSql.ToString());
        }

        public override List<RaldalinNewBuy> GetList(IDataBase db, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            db.AddSelect("raldalin_sys_data.RaldalinNewBuy p ", "p.ID");
            db.ColumnNames = " p.ID,p.orderID,p.userCode,p.erpOrderNo,p.userName,p.itemsQty,p.finalFee,p.dlyFee,p.issync,p.parentID,p.createTime,p.updateTime,p.storageID";
            // The sync filter is applied only when the "sync" key is present. No shop filter is
            // applied, so rows of all shops are listed.
            if (param.ContainsKey("sync"))
            {
                db.AddInWhere("p.issync", param["sync"]);
            }
            db.PageSize = pageSize;
            db.SortColumnNames = "p.Id desc";
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinNewBuy>();
        }

        public override bool UpdateCancel(IDataBase db, RaldalinNewBuy model)
        {
            // Only the order row is flagged, with its update time refreshed; its items and logs
            // stay.
            string sqlupdate = @"update raldalin_sys_data.RaldalinNewBuy set isCancel=1,updateTime=getdate()  where shopId=@shopid and orderId=@orderId";
            db.AddInParam("shopid", model.shopID);
            db.AddInParam("orderId", model.orderID);
            return db.ExecSQL(sqlupdate);
        }
        public override bool DelCancel(IDataBase db, RaldalinNewBuy model)
        {
            // The three deletes share @shopid and @orderId. They remove every order row, item and
            // log for the order, whatever the ERP number or log status.
            string sqlupdate = @"delete from  raldalin_sys_data.RaldalinNewBuy  where shopId=@shopid and orderId=@orderId;
                           delete from  raldalin_sys_data.RaldalinNewBuyItems  where shopId=@shopid and orderId=@orderId;
                           delete from  raldalin_sys_data.RALDALINBuyLog  where shopId=@shopid and orderId=@orderId;
                        ";
            db.AddInParam("shopid", model.shopID);
            db.AddInParam("orderId", model.orderID);
            return db.ExecSQL(sqlupdate);
        }
        public override bool addRelation(IDataBase db, int shopId, BuyIndexResult index, string ErpOrderNo = "")
        {
            RaldalinNewBuy RaldalinNewBuyModel = new RaldalinNewBuy();
            RaldalinNewBuyModel.createTime = DateTime.Now;
            RaldalinNewBuyModel.issync = 1;//从ERP接口不需要同步
            RaldalinNewBuyModel.orderID = index.buyID;
            RaldalinNewBuyModel.itemsQty = index.qty.ToInt();
            RaldalinNewBuyModel.storageID = "";
            RaldalinNewBuyModel.parentID = "";
            RaldalinNewBuyModel.updateTime = DateTime.Now;
            RaldalinNewBuyModel.userCode = index.ownerCode;
            RaldalinNewBuyModel.userName = index.ownerName;
            RaldalinNewBuyModel.finalFee = index.taxedMoney.ToDecimalIfNull();
            RaldalinNewBuyModel.dlyFee = index.dlyFee.ToDecimalIfNull();
            RaldalinNewBuyModel.shopID = shopId;
            // When no ERP number is given, it is derived from buyID and shopId with
            // OrderImportUtil.getBuyNumber, the same call RALDALINBuyLogDal.UpdateState uses.
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                RaldalinNewBuyModel.ErpOrderNo = OrderImportUtil.getBuyNumber(index.buyID, shopId);
            }
            else
            {
                RaldalinNewBuyModel.ErpOrderNo = ErpOrderNo;
            }
            var newOrderId = Add(db, RaldalinNewBuyModel);
            // An order that already exists counts as success, and its items are not inserted
            // again.
            if (newOrderId == -1000)
            {
                return true;
            }
            if (newOrderId > 0)
            {
                // Items are added one at a time on the same db. The method returns false at the
                // first item whose Add result is below 1, without inserting the remaining items.
                RaldalinNewBuyItemsDal newBuyItemDal = new RaldalinNewBuyItemsDal();
                RaldalinNewBuyItems buyItemEntity;
                for (int i = 0, len = index.buyItems.Count; i < len; i++)
                {
                    buyItemEntity = new RaldalinNewBuyItems();

                    buyItemEntity.orderID = index.buyID;
                    buyItemEntity.itemID = index.buyItems[i].buyItemID;
                    buyItemEntity.total = index.buyItems[i].total.ToDecimal();
                    // Convert.ToInt32 on a decimal rounds to the nearest integer, with halves
                    // going to the even neighbour: 2.5 becomes 2 and 3.5 becomes 4.
                    buyItemEntity.qty = Convert.ToInt32(index.buyItems[i].qty.ToDecimalIfNull());//qty可能为decimal类型
                    buyItemEntity.price = index.buyItems[i].price.ToDecimal();
                    buyItemEntity.productName = index.buyItems[i].productName;
                    buyItemEntity.productNo = index.buyItems[i].productNo;
                    buyItemEntity.goodsID = index.buyItems[i].skuId;
                    buyItemEntity.goodsType = index.buyItems[i].productType.ToInt();
                    buyItemEntity.goodsOwnerID = index.buyItems[i].skuOwnerID.ToInt();
                    buyItemEntity.shopID = RaldalinNewBuyModel.shopID;

                    if (newBuyItemDal.Add(db, buyItemEntity) < 1)
                    {
                        return false;
                    }
                }
            }
            else
            {
                // Add returned 0 (no ID), so no items are written and the call reports failure.
                return false;
            }
            return true;
        }
    }
}
