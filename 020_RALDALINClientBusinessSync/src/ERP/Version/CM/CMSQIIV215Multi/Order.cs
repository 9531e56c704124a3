/*
 * Splits a sales document across several account databases and records how each part fared.
 * addErpOrder asks MultiBillSplitHelper for the child bills and runs the inherited CMSQIIV215
 * import once per child, against that child's database and configuration. It writes one split
 * relation per child, then one relation for the whole order. delErpOrder walks the stored split
 * rows and calls the inherited delete on each child database with the bill saved in that row.
 */
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.DataBase.Param;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV215Multi
{
    public class Order : CMSQIIV215.Order
    {
        /// <summary>
        /// 多账套多票据增加订单单据
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="JobbatchId"></param>
        /// <param name="order"></param>
        /// <param name="ErpOrderNo"></param>
        /// <returns></returns>
        public override string addErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order, string ErpOrderNo)
        {
            // db is the shop's own connection, and both the split and the order relations are
            // written there, not to a child database.
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RaldalinMultiNewOrderDal orderDal = new RaldalinMultiNewOrderDal();
            var billSplitRuleName = MultiHelper.GetBillSplitRuleName(cfg);
            try
            {
                EnumMultiBillSysncState orderState = EnumMultiBillSysncState.None;//主柜体单据状态
                EnumMultiBillSysncState childState = EnumMultiBillSysncState.ErpSaveSale;//柜体单据状态

                List<MultiBillSplitResult> childList = MultiBillSplitHelper.getChildList(db, cfg, order);
                RaldalinMultiNewOrderSplitDal orderSplitDal = new RaldalinMultiNewOrderSplitDal();
                int success = 0;
                foreach (var item in childList)
                {
                    string childOrderNo = "";
                    // A null dbId becomes 0 before the account database is fetched.
                    var multiDB = db.GetMultiDb(item.dbId.ToInt32IfNull(0));
                    IDataBase childDB = multiDB.DB;
                    // Each child uses the configuration stored in its own database, not the parent
                    // cfg.
                    var childCfg = new RaldalinDal().GetRaldalinConfig(childDB, cfg.shopID.ToString());
                    // MultiDb is pointed at the child connection itself, so inherited code that
                    // requires db.MultiDb.DB stays on this child database.
                    childDB.MultiDb = new MultiDBInfo
                    {
                        shopId = cfg.shopID,
                        DB = childDB
                    };
                    childCfg.currentDB = childDB;
                    var msg = base.addErpOrder(childCfg, JobbatchId, item.bill, ErpOrderNo);
                    // The base import counts "1" or an empty string as success; any other text
                    // marks this child as failed.
                    switch (msg)
                    {
                        case "":
                        case "1":
                            success++;
                            childState = EnumMultiBillSysncState.ErpSaveSale;
                            orderState = EnumMultiBillSysncState.ErpPartSaveSale;
                            // The child's ERP number is derived from the child bill's orderID and
                            // the parent shop id.
                            childOrderNo = OrderImportUtil.getErpNumber(item.bill.orderID, cfg.shopID);
                            break;

                        default:
                            childState = EnumMultiBillSysncState.None;
                            break;
                    }
                    // One split row is written for every child, whether it succeeded or not, with
                    // an empty number on failure.
                    orderSplitDal.addRelation(db, item.dbId.ToInt32IfNull(0), item.dbName, billSplitRuleName, childOrderNo, cfg, childState, item.bill,
                        billtype, "销售单");
                }
                // All children succeeding gives ErpSaveSale, some gives ErpPartSaveSale, and none
                // leaves None. For example, 2 of 3 gives ErpPartSaveSale and the method returns
                // "0". An empty split list counts as full success and returns "1".
                orderState = success == childList.Count ? EnumMultiBillSysncState.ErpSaveSale : orderState;
                orderDal.addRelation(db, billSplitRuleName, cfg, orderState, order, billtype, "销售单");
                return success == childList.Count ? "1" : "0";
            }
            catch (BusinessException ex)
            {
                // Any exception before the final relation records the whole order as None, with
                // the exception message, and reports "0".
                orderDal.addRelation(db, billSplitRuleName, cfg, EnumMultiBillSysncState.None, order, billtype, "销售单", ex.Message);
                return "0";
            }
            catch (Exception ex)
            {
                orderDal.addRelation(db, billSplitRuleName, cfg, EnumMultiBillSysncState.None, order, billtype, "销售单", ex.Message);
                return "0";
            }
        }

        /// <summary>
        /// 获取当前门店下在ECS无记录的订单列表
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetRepairList(IDataBase db, int shopId)
        {
            // The repair list is read from the multi-account order records on the given
            // connection.
            return new RaldalinMultiNewOrderDal().GetRepairList(db, shopId);
        }

        /// <summary>
        /// 获取当前门店下在ECS无记录的订单列表
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        [Obsolete]
        public override List<RaldalinNewOrder> GetRepairSaleOrderList(IDataBase db, int shopId)
        {
            // This obsolete alias returns exactly what GetRepairList returns.
            return GetRepairList(db, shopId);
        }

        /// <summary>
        /// 多账套多票据删除erp订单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            List<string> orderNos = new List<string>();
            orderNos.Add(order.orderID);
            RaldalinMultiNewOrderSplitDal splitDal = new RaldalinMultiNewOrderSplitDal();
            // The split rows for this single orderID show which account databases hold a child
            // bill.
            List<RaldalinMultiNewOrderSplit> orders = splitDal.GetList(db, cfg.shopID, orderNos);
            bool flag = true;
            foreach (RaldalinMultiNewOrderSplit item in orders)
            {
                var multiDB = db.GetMultiDb(item.dbInfoId);
                IDataBase childDB = multiDB.DB;
                // The caller's cfg is changed in place, so after the loop its currentDB points at
                // the last child database handled.
                cfg.currentDB = childDB;
                // The child bill is rebuilt from the JSON kept in the split row, not taken from
                // the incoming order.
                OrderIndexResult bill = item.OriginalInfo.ParseFormJson<OrderIndexResult>();
                var result = base.delErpOrder(childDB, cfg, bill);
                // A failed child does not stop the loop: the remaining children are still deleted
                // and the result becomes false. With no split rows the method returns true.
                if (!result)
                    flag = false;
            }
            return flag;
        }
    }
}
