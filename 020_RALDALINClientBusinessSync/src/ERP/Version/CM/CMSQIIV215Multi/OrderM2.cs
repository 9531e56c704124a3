/*
 * Splits a sales order across account databases with the same per-child flow as the sales-document
 * variant. Each child runs the inherited CMSQIIV215 OrderM2 import and gets a split relation row.
 * A final row then summarises the whole order. Relations are tagged with the fixed type code "8"
 * and the label "销售订单", and no ERP order number is passed on. Deletion walks the stored split rows
 * and removes each child bill from its own database.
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
    public class OrderM2 : CMSQIIV215.OrderM2
    {
        /// <summary>
        /// 多账套多票据增加单据
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="JobbatchId"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public override string AddErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order)
        {
            // The shop connection holds the relation tables; child databases only receive the
            // imported bills.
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
                    var multiDB = db.GetMultiDb(item.dbId.ToInt32IfNull(0));
                    IDataBase childDB = multiDB.DB;
                    var childCfg = new RaldalinDal().GetRaldalinConfig(childDB, cfg.shopID.ToString());
                    // The child connection refers to itself as MultiDb, so inherited checks on
                    // db.MultiDb.DB pass and stay on this database.
                    childDB.MultiDb = new MultiDBInfo
                    {
                        shopId = cfg.shopID,
                        DB = childDB
                    };
                    childCfg.currentDB = childDB;
                    var msg = base.AddErpOrder(childCfg, JobbatchId, item.bill);
                    // Only "1" or an empty reply counts as a saved child; anything else leaves it
                    // at None with no ERP number.
                    switch (msg)
                    {
                        case "":
                        case "1":
                            success++;
                            childState = EnumMultiBillSysncState.ErpSaveSale;
                            orderState = EnumMultiBillSysncState.ErpPartSaveSale;
                            childOrderNo = OrderImportUtil.getErpNumber(item.bill.orderID, cfg.shopID);
                            break;

                        default:
                            childState = EnumMultiBillSysncState.None;
                            break;
                    }
                    // A split row is recorded for every child, failed or not, under type code "8".
                    orderSplitDal.addRelation(db, item.dbId.ToInt32IfNull(0), item.dbName, billSplitRuleName, childOrderNo, cfg, childState, item.bill,
                       "8", "销售订单");
                }
                // For example, 3 of 3 saved gives ErpSaveSale and "1", while 1 of 3 gives
                // ErpPartSaveSale and "0".
                orderState = success == childList.Count ? EnumMultiBillSysncState.ErpSaveSale : orderState;
                orderDal.addRelation(db, billSplitRuleName, cfg, orderState, order, "8", "销售订单");
                return success == childList.Count ? "1" : "0";
            }
            catch (BusinessException ex)
            {
                // On an exception the order relation is written as None with the message, and the
                // caller sees "0".
                orderDal.addRelation(db, billSplitRuleName, cfg, EnumMultiBillSysncState.None, order, "8", "销售订单", ex.Message);
                return "0";
            }
            catch (Exception ex)
            {
                orderDal.addRelation(db, billSplitRuleName, cfg, EnumMultiBillSysncState.None, order, "8", "销售订单", ex.Message);
                return "0";
            }
        }

        /// <summary>
        /// 多票据删除订单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            List<string> orderNos = new List<string>();
            orderNos.Add(order.orderID);
            RaldalinMultiNewOrderSplitDal splitDal = new RaldalinMultiNewOrderSplitDal();
            // Only split rows for this order's id are loaded, and each names the account database
            // of one child.
            List<RaldalinMultiNewOrderSplit> orders = splitDal.GetList(db, cfg.shopID, orderNos);
            bool flag = true;
            foreach (RaldalinMultiNewOrderSplit item in orders)
            {
                var multiDB = db.GetMultiDb(item.dbInfoId);
                IDataBase childDB = multiDB.DB;
                // The shared cfg is re-pointed for each child and keeps the last child's database
                // afterwards.
                cfg.currentDB = childDB;
                OrderIndexResult bill = item.OriginalInfo.ParseFormJson<OrderIndexResult>();
                var result = base.delErpOrder(childDB, cfg, bill);
                // One failure flips the result to false, but every remaining child is still
                // attempted.
                if (!result)
                    flag = false;
            }
            return flag;
        }
    }
}
