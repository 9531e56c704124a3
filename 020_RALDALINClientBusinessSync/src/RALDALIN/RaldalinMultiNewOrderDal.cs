/*
 * Stores multi-shop orders pulled from the platform as a master row plus line items, builds paged
 * order lists with their split sub-orders, and pushes sync results back onto splits and masters.
 * addRelation runs one transaction per order and returns false on any rejected row. GetList
 * attaches sub-orders and failure text, then recomputes each master's status from its children.
 * RefreshMultiOrder updates split rows and then promotes the master. MandatoryMarkup forces an
 * order to "written back" in the per-database tables and in this database. All data access goes
 * through implementations chosen per shop ID by FactoryQCTDB.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    /// <summary>
    /// QCT系统订单表QctNewOrder的数据库操作类
    /// </summary>	
	public class RaldalinMultiNewOrderDal
    {
        //订单拉取
        public bool addRelation(IDataBase db, string SplitRule, RaldalinConfig cfg, EnumMultiBillSysncState issync, OrderIndexResult index,string billType, string billTypeName)
        {
            // Same as the full overload with an empty remark.
            return addRelation(db,SplitRule,cfg,issync,index,billType,billTypeName,"");
        }

        public bool addRelation(IDataBase db,string SplitRule, RaldalinConfig cfg, EnumMultiBillSysncState issync, OrderIndexResult index, string billType, string billTypeName,string msg)
        {
            // Returns before a transaction is opened, so nothing needs rolling back.
            if (cfg == null) return false;
            try
            {
                db.BeginTransaction();

                int shopID = cfg.shopID;
                // The implementation is chosen by shop ID, and the same shop ID is used for the
                // items DAL below.
                InterFace.RaldalinMultiNewOrderDal raldalinOrderFactory = FactoryQCTDB.GetRaldalinMultiNewOrderDal(shopID);
                RaldalinMultiNewOrder model = new RaldalinMultiNewOrder
                {
                    createTime = DateTime.Now,
                    issync = (int)issync,
                    orderID = index.orderID,
                    itemsQty = index.itemsQty.ToInt(),
                    storageID = "", 
                    parentID = "",
                    parentOrderId = index.ParentOrderId,
                    AssignId = index.AssignId,
                    BillType = billType.ToInt32IfNull(),
                    BillTypeName = billTypeName,
                    remark = msg,
                    OriginalInfo = index.GetJsonByObj(),
                };
                model.SplitRule = SplitRule;
                // dataVersion is the MD5 of the serialized index, so it changes whenever any
                // serialized field of the pulled order changes.
                model.dataVersion = EncryptHelper.MD5By32(model.OriginalInfo);
                // Overrides the createTime set in the initializer with the platform's create time,
                // or now if that is missing.
                model.createTime = index.createTime.ToDateTimeIfNull(DateTime.Now);
                model.updateTime = index.modifyTime.ToDateTimeIfNull(DateTime.Now);
                model.userCode = index.userCode;
                model.userName = index.userName;
                model.finalFee = index.finalFee.ToDecimalIfNull();
                model.dlyFee = index.dlyFee.ToDecimalIfNull();
                model.shopID = shopID;
                model.SyncPayState = index.payStatus == "1" ? 100 : 0;// 如果已支付则按照支付处理
                // Supplier-delivered orders, where IsSupplierIdDeliver is "1", get a fixed note in
                // message; all others get an empty string.
                model.message = index.IsSupplierIdDeliver == "1" ? "供应商自发订单" : ""; 
                // Add's result picks the path: -1000 means the header already exists, so commit
                // and skip items; -2000 means the header was updated, so items are replaced; any
                // other value of 0 or below rolls back; a positive value means a new header, whose
                // items are then inserted.
                int flag = raldalinOrderFactory.Add(db, model);
                if (flag == -1000)//已经新增过了，无需处理明细
                {
                    db.CommitTransaction();
                    return true;
                }
                else if (flag <= 0 && flag != -2000)
                {
                    db.RollbackTransaction();
                    return false;
                }
                //处理明细
                InterFace.RaldalinMultiNewOrderItemsDal raldalinOrderItemsFactory = FactoryQCTDB.GetRaldalinMultiNewOrderItemsDal(shopID);

                if (flag == -2000)//更新时新增
                {
                    // Only orderID and shopID are set, so the delete matches this order's items
                    // for this shop.
                    var delmodel = new RaldalinMultiNewOrderItems()
                    {
                        orderID = index.orderID,
                        shopID = shopID                        
                    };
                    raldalinOrderItemsFactory.delete(db, delmodel);//删除明细订单
                }
                // With an empty orderItems list, the header alone is committed.
                for (int i = 0, length = index.orderItems.Count; i < length; i++)
                {

                    var modelitem = new RaldalinMultiNewOrderItems();
                    modelitem.orderID = index.orderID;
                    modelitem.itemID = index.orderItems[i].orderItemID;
                    modelitem.total = index.orderItems[i].total.ToDecimalIfNull();
                    modelitem.qty = index.orderItems[i].qty.ToDecimalIfNull();
                    modelitem.price = index.orderItems[i].price.ToDecimalIfNull();
                    modelitem.productName = index.orderItems[i].productName;
                    modelitem.productNo = index.orderItems[i].productNo;//放订单获取时的产品编号
                    modelitem.goodsID = index.orderItems[i].skuId;
                    modelitem.goodsType = index.orderItems[i].productType.ToInt();
                    modelitem.goodsOwnerID = index.orderItems[i].skuOwnerID.ToInt();
                    modelitem.shopID = model.shopID;                    

                    // Rolls back and returns false when a line can't be saved.
                    if (raldalinOrderItemsFactory.Add(db, modelitem) < 1)
                    {
                        db.RollbackTransaction();
                        return false;
                    }
                }
                db.CommitTransaction();
                return true;
            }
            catch (Exception exp)
            {
                // Rolls back before rethrowing, so a failed header or item insert leaves no
                // partial rows.
                db.RollbackTransaction();
                throw exp;
            }
        }


        #region 构建订单查询列表
        /// <summary>
        /// 获取平台列表信息(后台调用，补充子单信息)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public PageResult<List<RaldalinMultiNewOrder>> GetList(IDataBase db, QueryOrderParam param)
        {
            // Loads one page of master orders; children are then fetched in a single query for all
            // order IDs on the page.
            var list = FactoryQCTDB.GetRaldalinMultiNewOrderDal(param.ShopId).GetList(db, param);
            //获取本页的所有订单
            List<string> orderIds = list?.data?.Select(x => x.orderID).ToList();
            //获取子单
            if (orderIds != null && orderIds.Count > 0)
            {
                var childs = GetChildList(db, param.ShopId, orderIds);
                // Must run before children are attached, so each child already carries its remark
                // when it is shown.
                LoadChildFailMsg(db, param.ShopId, childs);
                foreach (var item in list.data)
                {
                    item.child = childs.FindAll(x => x.orderID == item.orderID);
                    // The stored issync is replaced, for display only, by the status derived from
                    // the children.
                    item.issync = GetIndexSyncStatus(item);
                }
            }
            return list;
        }
        //重新计算订单状态
        private int GetIndexSyncStatus(RaldalinMultiNewOrder index)
        {
            // The list is taken from index.child; with no sub-orders the stored issync stands.
            List<RaldalinMultiNewOrderSplit> childs = index.child?.ToList();
            if (childs == null || childs.Count == 0)
                return index.issync;
            // Example: 3 children, all master_erp_payed, gives payed. If 1 is payed and 2 are
            // awaiting, the result is part_fail. If none are payed or part_fail, the stored status
            // is kept.
            var finishCount = childs.Count(i => i.issync == (int)EnumMultiBillSysncState.master_erp_payed);
            var partFailCount = childs.Count(i => i.issync == (int)EnumMultiBillSysncState.master_erp_part_fail);//子订单中只有已回写、部分回写，都算做主单的部分回写
            if (finishCount== childs.Count)
            {
                return (int)EnumMultiBillSysncState.master_erp_payed;
            }
            else if (finishCount > 0 || partFailCount>0)
            {
                return (int)EnumMultiBillSysncState.master_erp_part_fail;
            }
            return index.issync;
        }

        //获取子单
        private List<RaldalinMultiNewOrderSplit> GetChildList(IDataBase db,int shopId, List<string> orderIds)
        {
            var splits = FactoryQCTDB.GetRaldalinMultiNewOrderSplitDal(shopId).GetList(db, shopId, orderIds);
            return splits;
        }

        /// <summary>
        /// 从业务日志里面加载子单的错误信息
        /// </summary>
        private void LoadChildFailMsg(IDataBase db, int shopId, List<RaldalinMultiNewOrderSplit> childs)
        {
            // Only children with issync 0 are treated as failures needing log text.
            var fails = childs.FindAll(x => x.issync == 0);
            var infoGroups = fails.GroupBy(p => p.dbInfoId);
            foreach (var group in infoGroups)
            {
                var orderIds = fails.Where(x => x.dbInfoId == group.Key).Select(x => x.orderID).ToList();
                // Each group's logs are read from the database identified by its dbInfoId, and
                // groups whose database can't be resolved are skipped.
                var dbInfo = db.GetMultiDb(group.Key);
                if (dbInfo == null || dbInfo.DB == null) continue;
                var logs = FactoryQCTDB.GetRALDALINOrderLogDal(shopId).GetList(dbInfo.DB, shopId, orderIds);
                var subsplits = childs.Where(i => i.dbInfoId == group.Key);
                if (subsplits != null && subsplits.Any())
                {
                    // Every child from that database gets a remark, including children that did
                    // not fail. A child with no matching log gets null.
                    foreach (var item in subsplits)
                        item.remark = logs.Find(x => x.OrderId == item.orderID)?.desc;
                }
            }
        }
        #endregion

        public List<RaldalinNewOrder> GetRepairList(IDataBase db, int shopId)
        {
            return FactoryQCTDB.GetRaldalinMultiNewOrderDal(shopId).GetRepairList(db, shopId);
        }

        #region 刷新多店订单
        public void RefreshMultiOrder(IDataBase db, RaldalinConfig raldalinConfig, int dbInfoId, List<RaldalinNewOrder> multiOrderList)
        {
            // A null or empty list does nothing. Otherwise each order is handled in its own
            // transaction, so one order's failure does not undo the others.
            if (multiOrderList == null || multiOrderList.Count == 0)
                return;
            for (int i = 0; i < multiOrderList.Count; i++)
            {
                UpdateMasterOrder(db, raldalinConfig, dbInfoId, multiOrderList[i]);
            }
        }

        //更新多店订单的主单及子单
        private void UpdateMasterOrder(IDataBase db,RaldalinConfig cfg,int dbInfoId,RaldalinNewOrder multiOrder)
        {
            try
            {
                db.BeginTransaction();
                // issync 1 maps to payed, 2 to part_fail, and anything else to await. A positive
                // isCancel overrides all of these with Cancel.
                EnumMultiBillSysncState state = EnumMultiBillSysncState.master_erp_await;
                if(multiOrder.issync== 1)
                {
                    state = EnumMultiBillSysncState.master_erp_payed;
                }
                if (multiOrder.issync == 2)
                {
                    state = EnumMultiBillSysncState.master_erp_part_fail;
                }
                if (multiOrder.isCancel > 0)
                {
                    state = EnumMultiBillSysncState.Cancel;//状态为已取消，或已退货
                }
                string sql = @"update RaldalinMultiNewOrderSplit set issync=@issync,remark=@remark where dbInfoId=@dbInfoId and ShopId=@ShopId and OrderId=@OrderId";

                db.AddInParam("issync", (int)state);
                db.AddInParam("remark", multiOrder.message);
                db.AddInParam("dbInfoId", dbInfoId);
                db.AddInParam("ShopId", cfg.shopID);                
                db.AddInParam("OrderID", multiOrder.orderID);
                db.ExecSQL(sql);
                //更新明细
                multiOrder.OrderItemList.ForEach(d =>
                {
                    string sqlItem = @"update RaldalinMultiNewOrderItemsSplit set erpQty=@erpQty where dbInfoId=@dbInfoId and ShopId=@ShopId and OrderId=@OrderId and itemID=@itemID";

                    db.AddInParam("erpQty", d.erpQty);
                    db.AddInParam("dbInfoId", dbInfoId);
                    db.AddInParam("ShopId", cfg.shopID);
                    db.AddInParam("OrderID", d.orderID);
                    db.AddInParam("itemID", d.itemID);
                    db.ExecSQL(sqlItem);
                });
                db.CommitTransaction();
            }
            catch
            {
                // A failure rolls back the split and item updates without rethrowing; the master
                // update below still runs.
                db.RollbackTransaction();
            }
            //更新主单，这步需要在事务外
            string sql2 = @"update RaldalinMultiNewOrder set issync=@masterIssync where orderID=@masterOrderID and shopID=@masterShopID
                and NOT EXISTS(select Id from RaldalinMultiNewOrderItemsSplit where erpqty < qty and OrderId = @masterOrderID and ShopId = @masterShopID); ";
            db.AddInParam("masterIssync", (int)EnumMultiBillSysncState.master_erp_payed);
            db.AddInParam("masterOrderID", multiOrder.orderID);
            db.AddInParam("masterShopID", cfg.shopID);
            db.ExecSQL(sql2);
        }
        #endregion

        #region 强制订单标记
        /// <summary>
        /// 强制设置为已回写
        /// </summary>
        public void MandatoryMarkup(IDataBase db, int shopId, string orderId, string ErpOrderNo)
        {
            string splitSql2 = "select * from RaldalinMultiNewOrderSplit where shopId=@shopId and orderID=@orderID";
            db.AddInParam("shopId", shopId);
            db.AddInParam("orderID", orderId);
            // If the order has no splits, nothing is changed in any database, including the master
            // row.
            var splits = db.GetEntityList<RaldalinMultiNewOrderSplit>(splitSql2);
            if (splits == null || splits.Count == 0)
                return;
            var RaldalinOrderDal = new RaldalinOrderDal();
            //注意，需要同时更改相应子单的主订单同步状态，订单同步日志
            for (int i = 0; i < splits.Count; i++)
            {
                var item = splits[i];
                // Each split's own database gets its sync tag set and a log message recorded
                // before the master is updated here.
                var child_db = db.GetMultiDb(item.dbInfoId).DB;
                RaldalinOrderDal.UpdateSyncTag(child_db, orderId, shopId);
                RaldalinOrderDal.UpdateSyncMessage(child_db, "订单被手动强制标记为已回写", orderId, ErpOrderNo, shopId, -1);
            }
            //更新主单
            string sql = @"update RaldalinMultiNewOrderSplit set issync=@issync,remark=@remark where ShopId=@ShopId and OrderId=@OrderId;
                                 update RaldalinMultiNewOrder set issync=@issync,remark=@remark where ShopId=@ShopId and OrderId=@OrderId;";

            db.AddInParam("issync", (int)EnumMultiBillSysncState.master_erp_payed);
            db.AddInParam("remark", "订单被手动强制标记为已回写");
            db.AddInParam("ShopId", shopId);
            db.AddInParam("OrderId", orderId);
            db.ExecSQL(sql);
        }
        #endregion
    }
}
