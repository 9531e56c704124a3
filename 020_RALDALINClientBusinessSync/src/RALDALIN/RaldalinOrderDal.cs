/*
 * Stores synced orders and their items in the per-shop order tables and forwards maintenance,
 * query and callback calls to the per-shop backend from FactoryQCTDB. Most members are one-line
 * pass-throughs keyed by shop id; the real work is the main addRelation overload, which turns an
 * OrderIndexResult into a RaldalinNewOrder header, optionally clears the old rows for that order,
 * inserts the header and then one RaldalinNewOrderItems row per order item. Every other
 * addRelation overload fills in defaults and ends in that one, and the ERP order number together
 * with the second-time flag decides whether old rows are deleted and whether items are written.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Data;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.SDK;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Business.Sync.ERP.Version;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    /// <summary>
    /// 内贸订单扩展表
    /// </summary>
    public class RaldalinOrderDal
    {
        /// <summary>
        /// Inserts with a fixed 0 as the third backend argument, the same value the main
        /// addRelation passes as isSync by default; the backend is chosen from model.shopID.
        /// </summary>
        public int Add(IDataBase db, RaldalinNewOrder model)
        {
            return FactoryQCTDB.GetRaldalinOrderDal(model.shopID).Add(db, model,0);
        }

        public int Count(IDataBase db, int shopID, string orderId)
        {
            return FactoryQCTDB.GetRaldalinOrderDal(shopID).Count(db, shopID, orderId);
        }

        public bool UpdateSyncTag(IDataBase db, string orderId, int shopID)
        {
            return FactoryQCTDB.GetRaldalinOrderDal(shopID).UpdateSyncTag(db, orderId, shopID);
        }

        /// <summary>
        /// Same as the overload above but passes an explicit issync value through to the backend.
        /// </summary>
        public bool UpdateSyncTag(IDataBase db, string orderId, int shopID, int issync)
        {
            return FactoryQCTDB.GetRaldalinOrderDal(shopID).UpdateSyncTag(db, orderId, shopID,issync);
        }

        public bool IsCancel(IDataBase db, string orderId, int shopId)
        {
            return FactoryQCTDB.GetRaldalinOrderDal(shopId).IsCancel(db, orderId, shopId);
        }
 
        /// <summary>
        /// isCancel defaults to -1 and is forwarded unchanged; this layer gives that value no
        /// meaning of its own.
        /// </summary>
        public bool UpdateSyncMessage(IDataBase db, string message, string orderId,string erpOrderNo,int shopID, int isCancel=-1)
        {
            return FactoryQCTDB.GetRaldalinOrderDal(shopID).UpdateSyncMessage(db, message, orderId, erpOrderNo, shopID, isCancel);
        }

        public bool UpdateMessage(IDataBase db, string message, string orderId, string erpOrderNo, int shopID)
        {
            return FactoryQCTDB.GetRaldalinOrderDal(shopID).UpdateMessage(db, message, orderId, erpOrderNo, shopID);
        }

        public bool UpdateSyncPaySate(IDataBase db, string message, string orderId, int shopID, EnumOrderSyncPayState orderSyncPayState)
        {
            return FactoryQCTDB.GetRaldalinOrderDal(shopID).UpdateSyncPaySate(db, message, orderId, shopID, orderSyncPayState);
        }

        public bool UpdateSyncOrderStopOutStorage(IDataBase db, int shopID, string orderId, EnumSyncOrderStopOutStorage syncOrderStop, string message = "")
        {
            return FactoryQCTDB.GetRaldalinOrderDal(shopID).UpdateSyncOrderStopOutStorage(db, shopID, orderId, syncOrderStop, message);
        }

        /// <summary>
        /// 更新客户订单的同步状态(更新数量)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="orderId"></param>
        /// <param name="shopId"></param>
        /// <param name="items"></param>
        /// <returns></returns>
        public bool UpdateSyncQty(IDataBase db, string orderId, int shopId, Dictionary<string, string> items)
        {
            return FactoryQCTDB.GetRaldalinOrderDal(shopId).UpdateSyncQty(db, orderId, shopId, items);
        }

        /// <summary>
        /// The backend is chosen from model.shopID, so the model must already carry its shop id.
        /// </summary>
        public bool UpdateCancel(IDataBase db,RaldalinNewOrder model)
        {
            return FactoryQCTDB.GetRaldalinOrderDal(model.shopID).UpdateCancel(db, model);
        }

        /// <summary>
        /// 添加订单关联表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public bool addRelation(IDataBase db, RaldalinConfig cfg, OrderIndexResult index)
        {
            // An empty ERP order number goes through the four-argument overload, then the
            // six-argument one, ending in the main overload with the second-time flag false, so
            // old rows are deleted and a new ERP number is generated.
            return addRelation(db, cfg, index, "");
        }

        /// <summary>
        /// 添加订单关联表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="index"></param>
        /// <param name="ErpOrderNo"></param>
        /// <returns></returns>
        public bool addRelation(IDataBase db, RaldalinConfig cfg, OrderIndexResult index, string ErpOrderNo,int billType,string billTypeName)
        {
            // The second-time flag is just whether an ERP order number was given: "" or null gives
            // false, while "X1" gives true, which in the main overload skips the delete and the
            // item inserts.
            bool IsSecondTimsAddRelations = !String.IsNullOrEmpty(ErpOrderNo);
            return addRelation(db, cfg, index, ErpOrderNo, IsSecondTimsAddRelations, billType, billTypeName, 0);
        }

        /// <summary>
        /// 添加订单关联表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="index"></param>
        /// <param name="ErpOrderNo"></param>
        /// <returns></returns>
        public bool addRelation(IDataBase db, RaldalinConfig cfg, OrderIndexResult index, string ErpOrderNo)
        {
            // Default bill type 0 and name "-" are filled in before the second-time flag is
            // derived in the six-argument overload.
            return addRelation(db, cfg, index, ErpOrderNo, 0, "-");
        }

        /// <summary>
        /// 添加订单关联表，False：储存到关联表，True：不储存在关联表，用于添加到临时表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="index"></param>
        /// <param name="ErpOrderNo"></param>
        /// <param name="IsSecondTimsAddRelations"></param>
        /// <returns></returns>
        public bool addRelation(IDataBase db, RaldalinConfig cfg, OrderIndexResult index, string ErpOrderNo, bool IsSecondTimsAddRelations, int billType = 0, string billTypeName = "-", int isSync = 0)
        {
            // A null config returns false before anything is written.
            if (cfg == null)
            {
                return false;
            }
            int shopId = cfg.shopID;
            // Both the order and the item backends are chosen from the config's shop id, which is
            // also stamped on every row written below.
            var orderInfo = FactoryQCTDB.GetRaldalinOrderDal(shopId);
            //订单状态 暂定是订购新单
            RaldalinNewOrder RaldalinNewOrder = new RaldalinNewOrder()
            {
                createTime = DateTime.Now,
                issync = 1,
                orderID = index.orderID,
                itemsQty = index.itemsQty.ToInt(),
                storageID = "",
                parentID = "",
                parentOrderId = index.ParentOrderId,
                AssignId = index.AssignId,
                BillType = billType,
                BillTypeName = billTypeName
                
            };
            // dataVersion fingerprints the whole index as serialised to JSON, so any change in the
            // synced data yields a different value.
            RaldalinNewOrder.dataVersion = EncryptHelper.MD5By32(index.GetJsonByObj());//同步的数据MD5加密后保存
            // The createTime set in the initializer is overwritten here; DateTime.Now is only the
            // fallback when the order's own time can't be used.
            RaldalinNewOrder.createTime = index.createTime.ToDateTimeIfNull(DateTime.Now);//创建时间使用订单的时间
            RaldalinNewOrder.updateTime = index.modifyTime.ToDateTimeIfNull(DateTime.Now);//更新时间
            RaldalinNewOrder.userCode = index.userCode;
            RaldalinNewOrder.userName = index.userName;
            RaldalinNewOrder.finalFee = index.finalFee.ToDecimalIfNull(0); //实际成交额
            RaldalinNewOrder.dlyFee = index.dlyFee.ToDecimalIfNull(0);  //运费
            RaldalinNewOrder.shopID = shopId;

            // A payStatus of exactly "1" maps to 100; any other value, including null, maps to 0.
            RaldalinNewOrder.SyncPayState = index.payStatus == "1" ? 100 : 0;
            // An IsSupplierIdDeliver of "1" stores a fixed marker message; otherwise message is
            // empty.
            RaldalinNewOrder.message = index.IsSupplierIdDeliver == "1" ? "供应商自发订单" : "";

            EnumOrderIsAddBuyBill isAddBuyBill = EnumOrderIsAddBuyBill.Disable;
            // The flag is on only if ExtInfo exists and holds an entry whose KeyWord matches the
            // enum name case-insensitively and whose KeyValue reads as true, with false as the
            // fallback.
            bool IsAutoCreateBuyBill = cfg.ExtInfo != null && cfg.ExtInfo.Find(x => x.KeyWord.ToLower() == EnumIdentification.IsAutoCreateBuyBill.ToString().ToLower() && x.KeyValue.ToBoolean(false)) != null;
            // Buy-bill creation is enabled only with a real supplier and the flag: SupplierId "S9"
            // with the flag on gives Enable, while "0", an empty id or the flag off leave Disable.
            if (!String.IsNullOrEmpty(index.SupplierId) && index.SupplierId != "0" && IsAutoCreateBuyBill)
            {
                isAddBuyBill = EnumOrderIsAddBuyBill.Enable;
            }
            RaldalinNewOrder.IsAddBuyBill = (int)isAddBuyBill;

            // With no ERP number given, one is generated from the order id and shop id by
            // OrderImportUtil.getErpNumber.
            if (String.IsNullOrEmpty(ErpOrderNo))//首先生成Erp单号
            {
                RaldalinNewOrder.ErpOrderNo = OrderImportUtil.getErpNumber(index.orderID, shopId);
            }
            else
            {
                RaldalinNewOrder.ErpOrderNo = ErpOrderNo;
            }
            if (!String.IsNullOrEmpty(index.ParentOrderId))
            {
                RaldalinNewOrder.parentOrderId = index.ParentOrderId;
            }
            // Old rows for this order are cleared unless an ERP number was given and the
            // second-time flag is set; through the six-argument overload this means clearing
            // happens exactly when the ERP number is empty, but a direct call with a number and
            // false also clears.
            if (String.IsNullOrEmpty(ErpOrderNo) || !IsSecondTimsAddRelations)//如果ErpOrderNo参数为空的话，说明必须得增加关系表，否则不需要添加
            {
                orderInfo.Delete(db, shopId, index.orderID); //删除原有订单信息(根据客户订单删除)
            }
            // isSync defaults to 0 and is passed through to the insert, while the header itself
            // carries issync 1.
            int oId = orderInfo.Add(db, RaldalinNewOrder, isSync);//新增订单行
            // A result of -1000 is reported as success with no item rows written.
            if (oId == -1000)
            {
                return true;
            }
            // For a second-time call a successful header insert is enough; items are not written.
            if (oId > 0)
            {
                if (IsSecondTimsAddRelations)//插入临时表的数据，直接返回
                {
                    return true;
                }
            }
            // Any other non-positive result fails the whole call before items are touched.
            if (oId <= 0)
            {
                return false;
            }
            var itemdal = FactoryQCTDB.GetRaldalinNewOrderItemsDal(shopId);
            // orderItems must not be null; an empty list writes no items and the call returns true
            // with only the header.
            for (int i = 0; i < index.orderItems.Count; i++)
            {
                RaldalinNewOrderItems RaldalinNewOrderItems = new RaldalinNewOrderItems();
                RaldalinNewOrderItems.orderID = index.orderID;
                RaldalinNewOrderItems.itemID = index.orderItems[i].orderItemID;
                RaldalinNewOrderItems.total = index.orderItems[i].total.ToDecimalIfNull(0);
                RaldalinNewOrderItems.qty = index.orderItems[i].qty.ToDecimalIfNull(0);
                RaldalinNewOrderItems.price = index.orderItems[i].price.ToDecimalIfNull(0);
                RaldalinNewOrderItems.productName = index.orderItems[i].productName;
                RaldalinNewOrderItems.productNo = index.orderItems[i].productNo;
                RaldalinNewOrderItems.goodsID = index.orderItems[i].skuId; //后台传回的SKUID 
                RaldalinNewOrderItems.goodsType = index.orderItems[i].productType.ToInt(); //后台传回的商品类型
                RaldalinNewOrderItems.goodsOwnerID = index.orderItems[i].skuOwnerID.ToInt(); //后台传回的商品拥有者(通路)，默认值为0
                RaldalinNewOrderItems.shopID = RaldalinNewOrder.shopID;
                // The first item insert returning less than 1 ends the call with false; the header
                // and any items already inserted in this call are not removed here.
                if (itemdal.Add(db, RaldalinNewOrderItems) < 1)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 添加订单关联表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public bool addRelation(IDataBase db, int shopId, OrderIndexResult index)
        {
            // The new config carries only the shop id, so any ExtInfo settings for that shop are
            // not consulted; the empty ERP number means old rows are deleted and a new ERP number
            // is generated.
            RaldalinConfig cfg = new RaldalinConfig();
            cfg.shopID = shopId;
            return addRelation(db, cfg,index, "",0, "-");
        }

        /// <summary>
        /// 添加订单关联表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="index"></param>
        /// <param name="ErpOrderNo"></param>
        /// <returns></returns>
        public bool addRelation(IDataBase db, int shopId, OrderIndexResult index, string ErpOrderNo)
        {
            // Same as above, but a non-empty ErpOrderNo sets the second-time flag, so old rows are
            // kept and only the header is inserted.
            RaldalinConfig cfg = new RaldalinConfig();
            cfg.shopID = shopId;
            return addRelation(db, cfg, index, ErpOrderNo,0, "-");
        }

        /// <summary>
        /// succese defaults to false and is forwarded unchanged.
        /// </summary>
        public bool UpdateImportBuyBillRelationByOrderId(IDataBase db, int shopId, string orderId, string ErpBuyBillNo,bool succese=false)
        {
            return FactoryQCTDB.GetRaldalinOrderDal(shopId).UpdateImportBuyBillRelationByOrderId(db, shopId, orderId, ErpBuyBillNo, succese);
        }

        public int GetUnCallBackCount(IDataBase db, int shopId)
        {
            return FactoryQCTDB.GetRaldalinOrderDal(shopId).GetUnCallBackCount(db, shopId);
        }

        /// <summary>
        /// The DataTable is handed to the backend as is; this layer does not inspect it.
        /// </summary>
        public bool AddOrderM2CallBack(IDataBase db, int shopId, string orderId, DataTable dt)
        {
            return FactoryQCTDB.GetRaldalinOrderDal(shopId).AddOrderM2CallBack(db, shopId, orderId, dt);
        }

        public bool ResetReBackFail(IDataBase db, int shopId)
        {
            return FactoryQCTDB.GetRaldalinOrderDal(shopId).ResetReBackFail(db, shopId);
        }

        public List<RaldalinNewOrder> GetListByparentOrderId(IDataBase db, int shopId, string parentOrderId)
        {
            return FactoryQCTDB.GetRaldalinOrderDal(shopId).GetListByparentOrderId(db, shopId, parentOrderId);
        }

        /// <summary>
        /// 删除关联表的订单信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public bool DeleteRelations(IDataBase db,int shopId, string orderId)
        {
            return FactoryQCTDB.GetRaldalinOrderDal(shopId).DeleteRelations(db, shopId,orderId);
        }
        /// <summary>
        /// 删除订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="deadTime"></param>
        /// <returns></returns>
        public bool DeleteDeleteOldOrder(IDataBase db, int shopId, DateTime deadTime)
        {
            return FactoryQCTDB.GetRaldalinOrderDal(shopId).DeleteDeleteOldOrder(db, shopId, deadTime);
        }

        /// <summary>
        /// 根据订单编号查询订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="orderIds"></param>
        /// <returns></returns>
        public List<RaldalinNewOrder> GetExistsRaldalinNewOrder(IDataBase db, int shopId, List<string> orderIds)
        {
            return FactoryQCTDB.GetRaldalinOrderDal(shopId).GetExistsRaldalinNewOrder(db, shopId, orderIds);
        }

        /// <summary>
        /// 根据退单列表，查询本地已存储的退单编号
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="returnedOrderIds">退单列表</param>
        /// <returns></returns>
        public List<RaldalinReturnedOrder> GetExistsRaldalinNewReturnedOrder(IDataBase db, int shopId, List<string> returnedOrderIds)
        {
            return FactoryQCTDB.GetRaldalinOrderDal(shopId).GetExistsRaldalinNewReturnedOrder(db, shopId, returnedOrderIds);
        }

        public List<RaldalinNewOrder> GetExistsRaldalinNewOrderByErpOrderNo(IDataBase db, int shopId, List<string> erpOrderNo)
        {
            return FactoryQCTDB.GetRaldalinOrderDal(shopId).GetExistsRaldalinNewOrderByErpOrderNo(db, shopId, erpOrderNo);
        }

        /// <summary>
        /// 获取对应的订单详情
        /// </summary>
        public RaldalinNewOrder GetRaldalinNewOrderByErpNo(IDataBase db, int shopId, string erpOrderNo)
        {
            return FactoryQCTDB.GetRaldalinOrderDal(shopId).GetRaldalinNewOrderByErpNo(db, shopId, erpOrderNo);
        }

        /// <summary>
        /// 订单修复数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public bool RepairRaldalinNewOrderList(IDataBase db, RaldalinConfig cfg)
        {
            // cfg is dereferenced for its shop id, so a null config throws here, unlike the main
            // addRelation, which returns false.
            var result = FactoryQCTDB.GetRaldalinOrderDal(cfg.shopID).RepairRaldalinNewOrderList(db, cfg);
            return result;
        }
    }
}
