/*
 * Stores how an order was split into a sub-account set. addRelation writes one split header row
 * from an order index result plus one row per order item, all inside a single transaction on db.
 * The header insert's return code picks the path: an existing record commits with nothing else
 * written, and any other code at or below zero rolls back. A new or re-split header gets its item
 * rows, with the old ones deleted first on a re-split. GetList and GetItemList are read
 * pass-throughs to the shop's data access.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    public class RaldalinMultiNewOrderSplitDal
    {
        /// <summary>
        /// 新加关联关系，及订单信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dbId"></param>
        /// <param name="dbName"></param>
        /// <param name="SplitRule"></param>
        /// <param name="ErpOrderNo"></param>
        /// <param name="cfg"></param>
        /// <param name="issync"></param>
        /// <param name="index"></param>
        /// <param name="billType"></param>
        /// <param name="billTypeName"></param>
        /// <returns></returns>
        public bool addRelation(IDataBase db, int dbId, string dbName, string SplitRule, string ErpOrderNo, RaldalinConfig cfg, EnumMultiBillSysncState issync, OrderIndexResult index, string billType, string billTypeName)
        {
            // Without the config there is no shop id to choose the data access, so the method
            // returns false before opening a transaction.
            if (cfg == null)
            {
                return false;
            }

            try
            {
                db.BeginTransaction();
                int shopId = cfg.shopID;
                InterFace.RaldalinMultiNewOrderSplitDal bdal = FactoryQCTDB.GetRaldalinMultiNewOrderSplitDal(shopId);
                // createTime and updateTime set here are overwritten below by the index's times
                // when those parse, falling back to now.
                RaldalinMultiNewOrderSplit split = new RaldalinMultiNewOrderSplit()
                {
                    dbInfoId = dbId,
                    dbName = dbName,
                    shopID = cfg.shopID,
                    createTime = DateTime.Now,
                    updateTime = DateTime.Now,
                    issync = (int)issync,
                    orderID = index.orderID,
                    ErpOrderNo = ErpOrderNo,
                    itemsQty = index.itemsQty.ToInt(),
                    AssignId = index.AssignId,
                    BillType = billType.ToInt32IfNull(0),
                    BillTypeName = billTypeName,
                };

                // dataVersion is the MD5 of the JSON of the whole index, so the version string
                // changes whenever that JSON changes.
                split.OriginalInfo = index.GetJsonByObj();
                split.dataVersion = EncryptHelper.MD5By32(split.OriginalInfo);
                split.SplitRule = SplitRule;
                split.createTime = index.createTime.ToDateTimeIfNull(DateTime.Now);
                split.updateTime = index.modifyTime.ToDateTimeIfNull(DateTime.Now);
                split.userCode = index.userCode;
                split.userName = index.userName;
                split.finalFee = index.finalFee.ToDecimalIfNull(0M);
                split.dlyFee = index.dlyFee.ToDecimalIfNull(0M);
                split.shopID = shopId;
                // Pay status "1" maps to SyncPayState 100 and any other value, null included, to
                // 0. Likewise only an IsSupplierIdDeliver of "1" sets the supplier-shipped
                // message.
                split.SyncPayState = index.payStatus == "1" ? 100 : 0;
                split.message = index.IsSupplierIdDeliver == "1" ? "供应商自发订单" : "";
                int rows = bdal.Add(db, split);

                if (rows == -1000) //记录 订单信息 已经存在
                {
                    //数据库成功提交
                    db.CommitTransaction();
                    return true;
                }
                else if (rows > 0 || rows == -2000)
                {
                    //订单产品插入
                    RaldalinMultiNewOrderItemsSplitDal addItemsDal = FactoryQCTDB.GetRaldalinMultiNewOrderItemsSplitDal(shopId);
                    RaldalinMultiNewOrderItemsSplit item;
                    //这里如果重新拆单的需要将订单明细重新插入
                    if (rows == -2000) //重新拆单
                    {
                        // A re-split (-2000) first deletes the existing item rows matched by
                        // order, shop and sub-set, so the loop below does not add them on top of
                        // the old ones.
                        item = new RaldalinMultiNewOrderItemsSplit()
                                {
                                    orderID = index.orderID,
                                    shopID = shopId,
                                    dbInfoId = split.dbInfoId,
                                    dbName = split.dbName,
                                };
                        addItemsDal.delete(db, item);
                    }
                    // Each order item becomes one row carrying the header's ERP order number and
                    // sub-set. Its total, qty and price fall back to 0 when they do not parse.
                    for (int i = 0, iMax = index.orderItems.Count; i < iMax; i++)
                    {
                        item = new RaldalinMultiNewOrderItemsSplit();
                        item.shopID = split.shopID;
                        item.erpOrderNo = split.ErpOrderNo;
                        item.orderID = index.orderID;
                        item.itemID = index.orderItems[i].orderItemID;
                        item.total = index.orderItems[i].total.ToDecimalIfNull(0M);
                        item.qty = index.orderItems[i].qty.ToDecimalIfNull(0M);
                        item.price = index.orderItems[i].price.ToDecimalIfNull(0M);
                        item.productName = index.orderItems[i].productName;
                        item.productNo = index.orderItems[i].productNo;
                        item.goodsID = index.orderItems[i].skuId;
                        item.goodsType = index.orderItems[i].productType.ToInt();
                        item.goodsOwnerID = index.orderItems[i].skuOwnerID.ToInt();
                        item.dbInfoId = split.dbInfoId;
                        item.dbName = split.dbName;
                        item.shopID = split.shopID;

                        //插入订单产品
                        if (addItemsDal.Add(db, item) < 1)
                        {
                            //设置产品关系失败
                            db.RollbackTransaction();
                            // A single failed item insert rolls back the whole transaction, header
                            // included, so no partial split is left.
                            return false;
                        }
                    }

                    //数据库成功提交
                    db.CommitTransaction();
                    return true;
                }
                else
                {
                    //更新订单和订单信息表失败
                    db.RollbackTransaction();
                    // Return codes of zero or below other than -1000 and -2000 are treated as
                    // failure.
                    return false;
                }
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();

                // Exceptions roll back first and are then rethrown, so the caller sees the error
                // rather than a false result.
                throw ex;
            }

        }

        public List<RaldalinMultiNewOrderSplit> GetList(IDataBase db, int shopId, List<string> orderIds)
        {
            return FactoryQCTDB.GetRaldalinMultiNewOrderSplitDal(shopId).GetList(db, shopId, orderIds);
        }

        public List<RaldalinMultiNewOrderItemsSplit> GetItemList(IDataBase db, int shopId, string orderId, List<string> itemIdList)
        {
            return FactoryQCTDB.GetRaldalinMultiNewOrderItemsSplitDal(shopId).GetItemList(db, shopId, orderId, itemIdList);
        }
    }
}
