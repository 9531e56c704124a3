/*
 * Stores a shop's orders and their lines in RaldalinNewBuy and RaldalinNewBuyItems and tracks
 * their sync and cancel flags. addRelation turns a BuyIndexResult into an order row through Add,
 * which refuses a duplicate by returning the sentinel -1000, and then writes each line through the
 * items DAL. Later steps mark the order as synced or attach a message (UpdateSyncTag,
 * UpdateSyncMessage, UpdateSyncQty), or mark it cancelled (UpdateCancel). The delete methods
 * remove an order together with its lines and RALDALINBuyLog rows, either by order id or by ERP
 * number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.RALDALIN.NormalERP;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    /// <summary>
    /// 数据访问类:RaldalinBuy
    /// </summary>
    public abstract class RaldalinBuyDal
	{

        /// <summary>
        /// 增加一条数据
        /// </summary>
        public virtual int Add(IDataBase db, RaldalinNewBuy model)
        {
            // A duplicate means the same shop, order id and ERP number. Returning -1000 lets
            // callers tell it apart from 0 (no id) and from a real id.
            if (exists(db, model))
            {
                return -1000;
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("insert into RaldalinNewBuy(");
            sb.Append("orderID,erpOrderNo,userCode,userName,itemsQty,finalFee,dlyFee,issync,parentID,createTime,updateTime,storageID,shopID)");
            sb.Append(" values (");
            // Both timestamps are taken from this machine's clock at insert time, not from the
            // model.
            sb.Append("@orderID,@erpOrderNo,@userCode,@userName,@itemsQty,@finalFee,@dlyFee,@issync,@parentID,@createTime,@updateTime,@storageID,@shopID)");
            // select @@IDENTITY returns the new row's id as the scalar result.
            sb.Append(";select @@IDENTITY");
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
        /// <summary>
        /// 是否存在相同订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public virtual Boolean exists(IDataBase db,RaldalinNewBuy model)
        {
            StringBuilder sb = new StringBuilder(); 
            db.AddInParam("orderID", model.orderID); 
            db.AddInParam("shopID", model.shopID);
            db.AddInParam("ErpOrderNo", model.ErpOrderNo);
            // All three keys must match, so the same order under a different ERP number does not
            // count as a duplicate.
            sb.Append(" select count(0) from  RaldalinNewBuy where shopID=@shopID and orderID=@orderID and ErpOrderNo=@ErpOrderNo");
            object obj = db.ExecSQLReturnObj(sb.ToString());
            if (obj == null)
            {
                return false;
            }
            else
            {
                return Convert.ToInt32(obj)>0;
            }
        }
        /// <summary>
        /// 统计门店订单数
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public virtual int Count(IDataBase db, RaldalinNewBuy model)
        {
            StringBuilder sb = new StringBuilder();
            db.AddInParam("orderID", model.orderID); 
            db.AddInParam("shopID", model.shopID); 
            // Unlike exists, this ignores the ERP number, so every row of the order in this shop
            // is counted.
            sb.Append(" select count(0) from  RaldalinNewBuy where shopID=@shopID and orderID=@orderID");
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

        /// <summary>
        /// 统计门店订单数
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public virtual int Count(IDataBase db,int shopID,String orderId)
        {
            // Builds a throwaway model so the counting query is written only once.
            RaldalinNewBuy model = new RaldalinNewBuy();
            model.shopID = shopID;
            model.orderID = orderId;
            return Count(db,model);
        }


        /// <summary>
        /// 设置出库状态
        /// </summary>
        public virtual Boolean UpdateSyncTag(IDataBase db, string orderId, int shopID)
        {
            // Sets issync to 1 and isCancel to -1 on every row of the order in this shop, whatever
            // its ERP number.
            String sql = "update RaldalinNewBuy set issync=1,isCancel=-1 where orderID=@orderID and shopID=@shopID";
            db.AddInParam("orderID", orderId);
            db.AddInParam("shopID", shopID);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 设置同步消息
        /// </summary>
        public virtual Boolean UpdateSyncMessage(IDataBase db, String message, string orderId,String erpOrderNo, int shopID)
        {
            // Also matches on the ERP number, so only that one row of the order gets the message
            // and the isCancel value of -1.
            String sql = "update RaldalinNewBuy set [message]=@message,isCancel=-1 where orderID=@orderID and shopID=@shopID and erpOrderNo=@erpOrderNo";
            db.AddInParam("orderID", orderId);
            db.AddInParam("shopID", shopID);
            db.AddInParam("message", message);
            db.AddInParam("erpOrderNo", erpOrderNo);
            return db.ExecSQL(sql);
        }



        /// <summary>
        /// 更新出库数量
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public virtual Boolean UpdateSyncQty(IDataBase db, string orderId, int shopId, Dictionary<string,string> items)
        {
            // An empty or null set counts as success and never touches the database.
            if(items==null || items.Count==0)
            {
                return true;
            }
            // {0} is replaced by the item's position, which gives each statement its own @qtyN and
            // @itemIDN, while all statements share @orderID and @shopID.
            String single = "update RaldalinNewBuyItems set  erpqty=erpqty+@qty{0} where itemID=@itemID{0} and orderID=@orderID and shopID=@shopID;";
            StringBuilder sb = new StringBuilder();
            db.AddInParam("orderID", orderId);
            db.AddInParam("shopID", shopId);
            int index = 0;
            // For example, items {"A":"2","B":"1.5"} produce two statements: one adds 2 to erpqty
            // of line A (qty0, itemID0) and one adds 1.5 to line B (qty1, itemID1). Both are sent
            // in a single ExecSQL call.
            foreach (KeyValuePair<string, string> item in items)
            {
                sb.AppendFormat(single, index);
                // The value is added to the stored erpqty, so sending the same items twice counts
                // them twice.
                db.AddInParam("qty" + index, item.Value.ToDecimal());
                db.AddInParam("itemID" + index, item.Key);
                index++;
            }
            return db.ExecSQL(sb.ToString());
        }

        /// <summary>
        /// 获取数据列表
        /// </summary>
        public virtual List<RaldalinNewBuy> GetList(IDataBase db, Dictionary<String, String> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            db.AddSelect("RaldalinNewBuy p ", "p.ID");
            db.ColumnNames = " p.ID,p.orderID,p.userCode,p.erpOrderNo,p.userName,p.itemsQty,p.finalFee,p.dlyFee,p.issync,p.parentID,p.createTime,p.updateTime,p.storageID";
            // Only the optional "sync" key filters rows; this list has no shop filter.
            if (param.ContainsKey("sync"))
            {
                db.AddInWhere("p.issync", param["sync"]);
            }
              
            db.PageSize = pageSize;
            db.SortColumnNames = "p.Id desc";
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinNewBuy>();
        }

        /// <summary>
        /// 标记订单已取消
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public virtual Boolean UpdateCancel(IDataBase db, RaldalinNewBuy model)
        {
            // isCancel 1 is the value that GetSuccessList in the log DAL filters out.
            String sql = "update RaldalinNewBuy set isCancel=1,updateTime=getdate()  where shopId=@shopid and orderId=@orderId";
            db.AddInParam("shopid", model.shopID);
            db.AddInParam("orderId", model.orderID);
            return db.ExecSQL(sql);
        }


        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public virtual Boolean DelCancel(IDataBase db, RaldalinNewBuy model)
        {
            // Removes the order rows, their lines and their log rows for this shop and order id in
            // one batch.
            String sql = @"delete from  RaldalinNewBuy  where shopId=@shopid and orderId=@orderId;
                           delete from  RaldalinNewBuyItems  where shopId=@shopid and orderId=@orderId;
                           delete from  RALDALINBuyLog  where shopId=@shopid and orderId=@orderId;
                        ";
            db.AddInParam("shopid", model.shopID);
            db.AddInParam("orderId", model.orderID);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="ErpBillNo"></param>
        /// <returns></returns>
        public virtual Boolean DelRelationsByErpBillNo(IDataBase db, int shopId, String ErpBillNo)
        {
            // Lines are deleted first because they are found through RaldalinNewBuy by ERP number;
            // deleting the orders first would leave the subquery empty and the lines behind.
            String sql = @" delete from  RaldalinNewBuyItems  where shopId=@shopid and orderId in (select orderId from RaldalinNewBuy  where shopId=@shopid and erpOrderNo=@ErpBillNo);
                            delete from  RaldalinNewBuy  where shopId=@shopid and erpOrderNo=@ErpBillNo;
                            delete from  RALDALINBuyLog  where shopId=@shopid and ErpOrderId=@ErpBillNo;
                        ";
            db.AddInParam("shopid", shopId);
            db.AddInParam("ErpBillNo", ErpBillNo);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// HH增加订单关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public virtual Boolean addRelation(IDataBase db, int shopId,BuyIndexResult index,String ErpOrderNo="")
        {
            // Stores the order as already synced (issync 1).
            RaldalinNewBuy buyModel = new RaldalinNewBuy();
            // Both timestamps use the local clock, and storageID and parentID are stored as empty
            // strings.
            buyModel.createTime = DateTime.Now;
            buyModel.issync = 1;
            buyModel.orderID = index.buyID;
            buyModel.itemsQty = index.qty.ToInt();
            buyModel.storageID = "";
            buyModel.parentID = "";
            buyModel.updateTime = DateTime.Now;
            buyModel.userCode = index.ownerCode;
            buyModel.userName = index.ownerName;
            buyModel.finalFee = index.taxedMoney.ToDecimalIfNull( 0);
            buyModel.dlyFee = index.dlyFee.ToDecimalIfNull(0);
            buyModel.shopID = shopId;
            // When no ERP number is passed, one is built from the order id and shop with
            // getBuyNumber, the same helper that UpdateState in the log DAL uses.
            if (String.IsNullOrEmpty(ErpOrderNo))
            {
                buyModel.ErpOrderNo = OrderImportUtil.getBuyNumber(index.buyID, shopId);
            }
            else
            {
                buyModel.ErpOrderNo = ErpOrderNo;
            }
            int re = Add(db, buyModel);
            // A duplicate counts as success and no lines are written, so calling this again for an
            // order already stored changes nothing.
            if (re == -1000)
            {
                return true;
            }

            if (re > 0)
            {
                // Lines are written through the concrete NormalERP items DAL, because the
                // InterFace class is abstract.
                RaldalinNewBuyItemsDal buyItemsDala = new NormalERP.RaldalinNewBuyItemsDal();
                RaldalinNewBuyItems buyItemModel;
                for (int k = 0; k < index.buyItems.Count; k++)
                {
                    buyItemModel = new RaldalinNewBuyItems();
                    buyItemModel.orderID = index.buyID;
                    buyItemModel.itemID = index.buyItems[k].buyItemID;
                    buyItemModel.total = index.buyItems[k].total.ToDecimal();
                    // The quantity is parsed as a decimal and then converted with Convert.ToInt32,
                    // which rounds to the nearest integer with ties going to the even number: 2.5
                    // becomes 2 and 3.5 becomes 4.
                    buyItemModel.qty = Convert.ToInt32(index.buyItems[k].qty.ToDecimalIfNull());
                    buyItemModel.price = index.buyItems[k].price.ToDecimal();
                    buyItemModel.productName = index.buyItems[k].productName;
                    buyItemModel.productNo = index.buyItems[k].productNo;
                    buyItemModel.goodsID = index.buyItems[k].skuId;
                    buyItemModel.goodsType = index.buyItems[k].productType.ToInt();
                    buyItemModel.goodsOwnerID = index.buyItems[k].skuOwnerID.ToInt();
                    buyItemModel.shopID = buyModel.shopID;
                    // The first line that fails to insert makes the method return false. This
                    // method does not remove the order row or the lines already inserted.
                    if (buyItemsDala.Add(db, buyItemModel) < 1)
                    {
                        return false;
                    }
                }
            }
            else
            {
                // Add returned 0, meaning no id came back, so no lines are written.
                return false;
            }
            return true;
        }
	}
}
