/*
 * Records purchase orders fetched for a shop in RaldalinNewBuy and their lines in
 * RaldalinNewBuyItems, and updates their sync, message, cancel and received-quantity fields.
 * addRelation maps a BuyIndexResult to a header and calls Add. Add uses exists to skip a
 * duplicate, signalling it with -1000, and otherwise inserts the header and returns its identity.
 * addRelation then inserts each line through RaldalinNewBuyItemsDal. The cancel methods work on
 * shop and orderID alone, and DelCancel also clears the matching lines and RALDALINBuyLog rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.RALDALIN.Independent
{
	public class RaldalinBuyDal:global::RALDALIN.Client.Business.Sync.RALDALIN.InterFace.RaldalinBuyDal
    {
        public override int Add(IDataBase db, RaldalinNewBuy model)
		{
            // -1000 marks a duplicate and cannot be confused with an identity. addRelation checks
            // for it before testing for a positive Id.
            if (exists(db,model)){
                return -1000;
            }
			StringBuilder builder=new StringBuilder();
			builder.Append("insert into raldalin_sys_data..RaldalinNewBuy(");
			builder.Append("orderID,erpOrderNo,userCode,userName,itemsQty,finalFee,dlyFee,issync,parentID,createTime,updateTime,storageID,shopID)");
			builder.Append(" values (");
            builder.Append("@orderID,@erpOrderNo,@userCode,@userName,@itemsQty,@finalFee,@dlyFee,@issync,@parentID,@createTime,@updateTime,@storageID,@shopID)");
            builder.Append(";select @@IDENTITY");
			db.AddInParam("orderID", model.orderID);
			db.AddInParam("userCode", model.userCode);
			db.AddInParam("erpOrderNo", model.ErpOrderNo);
			db.AddInParam("userName", model.userName);
			db.AddInParam("itemsQty", model.itemsQty);
            
			db.AddInParam("finalFee", model.finalFee);
			db.AddInParam("dlyFee", model.dlyFee);
			// Rows added here take the sync flag model.issync holds.
			db.AddInParam("issync", model.issync);
			db.AddInParam("parentID", model.parentID);
			db.AddInParam("createTime", DateTime.Now);
			db.AddInParam("updateTime", DateTime.Now);
			db.AddInParam("storageID", model.storageID);
			db.AddInParam("shopID", model.shopID);
            var res= db.ExecSQLReturnObj(builder.ToString());
            if (res == null) return 0;
            // A null result from the insert gives 0, which addRelation treats as a failure.
            return Convert.ToInt32(res);
		}

        public override bool exists(IDataBase db, RaldalinNewBuy model)
        {
            StringBuilder builder = new StringBuilder();
            db.AddInParam("orderID", model.orderID);
            db.AddInParam("shopID", model.shopID);
            db.AddInParam("ErpOrderNo", model.ErpOrderNo);
            // A duplicate needs shop, orderID and ErpOrderNo all to match, so the same order under
            // a different ERP number is inserted again.
            builder.Append(" select count(0) from  raldalin_sys_data..RaldalinNewBuy where shopID=@shopID and orderID=@orderID and ErpOrderNo=@ErpOrderNo");
            var res = db.ExecSQLReturnObj(builder.ToString());
            if (res == null) return false;
            return Convert.ToInt32(res)>0;
        }



        public override int Count(IDataBase db, RaldalinNewBuy model)
        {
            StringBuilder builder = new StringBuilder();
            db.AddInParam("orderID", model.orderID);
            db.AddInParam("shopID", model.shopID);
            // Unlike exists, this counts rows by shop and orderID only, across all ERP numbers.
            builder.Append(" select count(0) from  raldalin_sys_data..RaldalinNewBuy where shopID=@shopID and orderID=@orderID");
            var res = db.ExecSQLReturnObj(builder.ToString());
            if (res == null) return 0;
            return Convert.ToInt32(res);
        }

        /// <summary>
        /// 根据订单号获取条数
        /// </summary>
        /// <param name="db"></param>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public override int Count(IDataBase db, int shopID, string orderId)
        {
            RaldalinNewBuy model = new RaldalinNewBuy();
            model.shopID = shopID;
            model.orderID = orderId;
            return Count(db, model);
        }

        /// <summary>
        /// 反写同步状态
        /// </summary>
        /// <param name="db"></param>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public override bool UpdateSyncTag(IDataBase db, string orderId, int shopID)
        {
            // Besides marking the order synced, this sets isCancel to -1, the same value
            // UpdateSyncMessage writes, whereas UpdateCancel writes 1.
            var sql = @"update raldalin_sys_data..RaldalinNewBuy set issync=1,isCancel=-1 where orderID=@orderID and shopID=@shopID";
            db.AddInParam("orderID", orderId);
            db.AddInParam("shopID", shopID);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 更新消息提示
        /// </summary>
        /// <param name="db"></param>
        /// <param name="message"></param>
        /// <param name="orderId"></param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public override bool UpdateSyncMessage(IDataBase db, string message, string orderId, string erpOrderNo, int shopID)
        {
            // Only the header with this ERP number is updated, so other headers for the same order
            // keep their message.
            var sql = @"update raldalin_sys_data..RaldalinNewBuy set [message]=@message,isCancel=-1 where orderID=@orderID and shopID=@shopID and erpOrderNo=@erpOrderNo";
            db.AddInParam("orderID", orderId);
            db.AddInParam("shopID", shopID);
            db.AddInParam("message", message);
            db.AddInParam("erpOrderNo", erpOrderNo);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 收货更新SKU数量
        /// </summary>
        /// <param name="db"></param>
        /// <param name="orderId"></param>
        /// <param name="shopId"></param>
        /// <param name="items"></param>
        /// <returns></returns>
        public override bool UpdateSyncQty(IDataBase db, string orderId, int shopId, Dictionary<string, string> items)
        {
            // Empty or null input returns true without touching the database.
            if (items == null || items.Count == 0) return true;
            // {0} is replaced with the item's position, so each line gets its own parameter names.
            // For example, two items produce @qty0/@itemID0 and @qty1/@itemID1 in a single batch
            // sharing @orderID and @shopID.
            var sql = "update raldalin_sys_data..RaldalinNewBuyItems set  erpqty=erpqty+@qty{0} where itemID=@itemID{0} and orderID=@orderID and shopID=@shopID;";
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            db.AddInParam("orderID", orderId);
            db.AddInParam("shopID", shopId);
            var index = 0;
            foreach (var item in items)
            {
                builder.AppendFormat(sql, index);
                // The quantity string goes through ToDecimalIfNull(0) and is added to erpqty
                // rather than replacing it, so each receipt accumulates.
                db.AddInParam("qty" + index, item.Value.ToDecimalIfNull(0));
                db.AddInParam("itemID" + index, item.Key);
                index++;
            }
            return db.ExecSQL(builder.ToString());
        }

        public override List<RaldalinNewBuy> GetList(IDataBase db, Dictionary<string, string> param,
        int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            db.AddSelect(@"raldalin_sys_data..RaldalinNewBuy p ", "p.ID");
            db.ColumnNames = @" p.ID,p.orderID,p.userCode,p.erpOrderNo,p.userName,p.itemsQty,p.finalFee,p.dlyFee,p.issync,p.parentID,p.createTime,p.updateTime,p.storageID";
            if (param.ContainsKey("sync"))
            {
                // Filters on the issync column, the one the column list selects.
                db.AddInWhere("p.issync", param["sync"]);
            }
            db.PageSize = pageSize;
            db.SortColumnNames = @"p.Id desc";
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinNewBuy>();
        }

        /// <summary>
        /// 更新取消状态
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public override bool UpdateCancel(IDataBase db, RaldalinNewBuy model)
        {
            // All headers of the order in the shop are flagged, whatever their ERP number.
            var sql = @"update raldalin_sys_data..RaldalinNewBuy set isCancel=1,updateTime=getdate()  where shopId=@shopid and orderId=@orderId";
            db.AddInParam("shopid", model.shopID);
            db.AddInParam("orderId", model.orderID);
            return db.ExecSQL(sql);
        }

        public override bool DelCancel(IDataBase db, RaldalinNewBuy model)
        {
            // One batch removes the header, its lines and the RALDALINBuyLog rows for the order in
            // the shop.
            var sql = @"delete from  raldalin_sys_data..RaldalinNewBuy  where shopId=@shopid and orderId=@orderId;
                           delete from  raldalin_sys_data..RaldalinNewBuyItems  where shopId=@shopid and orderId=@orderId;
                           delete from  raldalin_sys_data..RALDALINBuyLog  where shopId=@shopid and orderId=@orderId;
                        ";
            db.AddInParam("shopid", model.shopID);
            db.AddInParam("orderId", model.orderID);
            return db.ExecSQL(sql);
        }

        public override bool addRelation(IDataBase db, int shopId, BuyIndexResult index, string ErpOrderNo = "")
        {
            var raldalinNewBuy = new RaldalinNewBuy();
            raldalinNewBuy.createTime = System.DateTime.Now;
            raldalinNewBuy.issync = 1;
            raldalinNewBuy.orderID = index.buyID;

            // The header is stored with issync 1 and empty storageID and parentID.
            raldalinNewBuy.itemsQty = index.qty.ToInt(0);
            raldalinNewBuy.storageID = "";
            raldalinNewBuy.parentID = "";
            raldalinNewBuy.updateTime = DateTime.Now;
            raldalinNewBuy.userCode = index.ownerCode;
            raldalinNewBuy.userName = index.ownerName;
            raldalinNewBuy.finalFee = index.taxedMoney.ToDecimalIfNull(0);
            raldalinNewBuy.dlyFee = index.dlyFee.ToDecimalIfNull(0);
            raldalinNewBuy.shopID = shopId;
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                // Without an explicit ERP number, one is derived from the order Id and shop by
                // getBuyNumber, and exists then compares against it.
                raldalinNewBuy.ErpOrderNo = OrderImportUtil.getBuyNumber(index.buyID, shopId);
            }
            else
            {
                raldalinNewBuy.ErpOrderNo = ErpOrderNo;
            }

            var id = Add(db, raldalinNewBuy);
            //重复的返回true 去插日志即可
            if (id == -1000)
            {
                // A duplicate header is reported as success without inserting lines, so the caller
                // can continue with logging.
                return true;
            }
            if (id > 0)
            {
                var raldalinNewBuyItemsDal = new RaldalinNewBuyItemsDal();

                // Lines are added one by one after the header. The loop stops at the first line
                // whose Add returns less than 1, and rows already written stay in place.
                for (int i = 0, count = index.buyItems.Count; i < count; i++)
                {
                    RaldalinNewBuyItems _raldalinNewBuyItems = new RaldalinNewBuyItems();
                    _raldalinNewBuyItems.orderID = index.buyID;
                    _raldalinNewBuyItems.itemID = index.buyItems[i].buyItemID;
                    _raldalinNewBuyItems.total = index.buyItems[i].total.ToDecimal();
                    // Convert.ToInt32 on a decimal rounds half to even: "2.5" becomes 2 and "3.5"
                    // becomes 4.
                    _raldalinNewBuyItems.qty = Convert.ToInt32(index.buyItems[i].qty.ToDecimalIfNull(0));
                    _raldalinNewBuyItems.price = index.buyItems[i].price.ToDecimal();
                    _raldalinNewBuyItems.productName = index.buyItems[i].productName;
                    _raldalinNewBuyItems.productNo = index.buyItems[i].productNo;
                    _raldalinNewBuyItems.goodsID = index.buyItems[i].skuId;
                    _raldalinNewBuyItems.goodsType = index.buyItems[i].productType.ToInt();
                    _raldalinNewBuyItems.goodsOwnerID = index.buyItems[i].skuOwnerID.ToInt();
                    _raldalinNewBuyItems.shopID = raldalinNewBuy.shopID;
                    if (raldalinNewBuyItemsDal.Add(db, _raldalinNewBuyItems) < 1)
                    {
                        return false;
                    }
                }
            }
            else
            {
                return false;
            }
            return true;
        }
	}
}
