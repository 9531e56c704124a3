/*
 * Splits one shop order into per-account child bills and writes each into its own account's
 * database. addErpOrder hands every child bill to the T9V215 base with that account's
 * configuration, then stores one split relation per child and one for the whole order in the
 * master database. delErpOrder reads those split relations back to delete each child bill in its
 * account. Repair lists come from RaldalinMultiNewOrderDal.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Version.CM;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V215Multi
{
    public class Order : global::RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V215.Order
    {
        public override String addErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order, String ErpOrderNo)
        {
            var masterDb = DataBaseHelper.GetDB(cfg.shopID.ToString());
            var newOrderDal = new RaldalinMultiNewOrderDal();
            var billSplitRuleName = MultiHelper.GetBillSplitRuleName(cfg);
            try
            {
                var upStatus = EnumMultiBillSysncState.FaHuoUp;
                var netWorkStatus = EnumMultiBillSysncState.NoSync;
                var ErpOrderNoList = MultiBillSplitHelper.getChildList(masterDb, cfg, order);
                var newOrderSplitDal = new RaldalinMultiNewOrderSplitDal();
                int Snum = 0;
                foreach (var ErpOrderNoRsp in ErpOrderNoList)
                {
                    string erpnumber = "";
                    var childDb = masterDb.GetMultiDb((ErpOrderNoRsp.dbId).ToInt32IfNull(0)).DB;
                    // Each account keeps its own RaldalinConfig, so it is reloaded from the child
                    // database and pointed at it through currentDB before the base call.
                    var childCfg = new RaldalinDal().GetRaldalinConfig(childDb, cfg.shopID.ToString());
                    childCfg.currentDB = childDb;
                    switch (base.addErpOrder(childCfg, JobbatchId, ErpOrderNoRsp.bill, ErpOrderNo))
                    {
                        // An empty string or "1" from the base counts as success; any other value
                        // marks just this child as NoSync and leaves erpnumber empty.
                        case "":
                        case "1":
                            Snum++;
                            upStatus = EnumMultiBillSysncState.FaHuoUp;
                            netWorkStatus = EnumMultiBillSysncState.FaHuo;
                            erpnumber = OrderImportUtil.getErpNumber(ErpOrderNoRsp.bill.orderID, cfg.shopID);
                            break;
                        default:
                            upStatus = EnumMultiBillSysncState.NoSync;
                            break;
                    }
                    // The child's relation row is written whether it succeeded or not, using the
                    // inherited billtype and label.
                    newOrderSplitDal.addRelation(masterDb, (ErpOrderNoRsp.dbId).ToInt32IfNull(0), ErpOrderNoRsp.dbName, billSplitRuleName, erpnumber, cfg, upStatus, ErpOrderNoRsp.bill, billtype, "销售单");
                }
                // Example: three children with two successes give Snum 2, so the order stays FaHuo
                // and "0" is returned; three give FaHuoUp and "1"; none leave NoSync. An empty
                // child list counts as all succeeded.
                netWorkStatus = ((Snum == ErpOrderNoList.Count ? EnumMultiBillSysncState.FaHuoUp : netWorkStatus));
                newOrderDal.addRelation(masterDb, billSplitRuleName, cfg, netWorkStatus, order, billtype, "销售单");
                return Snum == ErpOrderNoList.Count ? "1" : "0";
            }
            catch (BusinessException busienssEx)
            {
                // Any exception, including one from a later child, records the whole order as
                // NoSync with the message; split rows already written are kept.
                newOrderDal.addRelation(masterDb, billSplitRuleName, cfg, EnumMultiBillSysncState.NoSync, order, billtype, "销售单", busienssEx.Message);
                return "0";
            }
            catch (Exception ex)
            {
                newOrderDal.addRelation(masterDb, billSplitRuleName, cfg, EnumMultiBillSysncState.NoSync, order, billtype, "销售单", ex.Message);
                return "0";
            }
        }
        #region 查询补传订单
        /// <summary>
        /// 查询补传订单
        /// </summary>
        /// <param name="db">数据库操作</param>
        /// <param name="shopId">店铺Id</param>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetRepairList(IDataBase db, int shopId)
        {
            return new RaldalinMultiNewOrderDal().GetRepairList(db, shopId);
        }
        #endregion

        #region 查询补传要货订单
        /// <summary>
        /// 查询补传要货订单
        /// </summary>
        /// <param name="db">数据库操作</param>
        /// <param name="shopId">店铺Id</param>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetRepairSaleOrderList(IDataBase db, int shopId)
        {
            return GetRepairList(db, shopId);
        }
        #endregion

        #region 删除
        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            List<string> orderIds = new List<string>();
            orderIds.Add(order.orderID);
            var newOrderSplitDal = new RaldalinMultiNewOrderSplitDal();
            // Split relations recorded by addErpOrder tell which accounts hold a child of this
            // order and what bill was sent to each.
            var oldNets = newOrderSplitDal.GetList(db, cfg.shopID, orderIds);
            bool updateStatue = true;
            //逐个账套删除单据
            foreach (var oldOrder in oldNets)
            {
                var childDb = db.GetMultiDb(oldOrder.dbInfoId).DB;
                // cfg is changed in place, so after the loop the caller's cfg points at the last
                // child database.
                cfg.currentDB = childDb;
                var childOrder = oldOrder.OriginalInfo.ParseFormJson<OrderIndexResult>();
                // A failed delete does not stop the loop; the remaining accounts are still tried
                // and false is returned at the end. No split rows gives true.
                if (!base.delErpOrder(childDb, cfg, childOrder))
                {
                    updateStatue = false;
                }
            }
            return updateStatue;

        }
        #endregion
    }
}
