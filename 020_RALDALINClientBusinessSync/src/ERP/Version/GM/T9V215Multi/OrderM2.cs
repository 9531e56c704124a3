/*
 * Splits an order into per-account child bills for the OrderM2 flow. AddErpOrder sends each child
 * bill to its account through the T9V215 base and records per-child and whole-order relations in
 * the master database under bill type "8". delErpOrder deletes every recorded child bill in its
 * own account.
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
    public class OrderM2 : global::RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V215.OrderM2
    {
        /// <summary>
        /// 添加一个订单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="JobbatchId"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public override String AddErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order)
        {
            // Relation rows go to the shop's master connection, while the config and the order
            // write use each child database.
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
                    // The child's own config replaces cfg for the base call; cfg is still used for
                    // the shop id, rule name and relation rows.
                    var childCfg = new RaldalinDal().GetRaldalinConfig(childDb, cfg.shopID.ToString());
                    childCfg.currentDB = childDb;
                    switch (base.AddErpOrder(childCfg, JobbatchId, ErpOrderNoRsp.bill))
                    {
                        // "" and "1" are success results; erpnumber is looked up by the child
                        // bill's orderID and stays empty on failure.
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
                    // Bill type "8" and its label are fixed here and in every relation written
                    // below, including the failure rows.
                    newOrderSplitDal.addRelation(masterDb, (ErpOrderNoRsp.dbId).ToInt32IfNull(0), ErpOrderNoRsp.dbName, billSplitRuleName, erpnumber, cfg, upStatus, ErpOrderNoRsp.bill, "8", "销售订单");
                }
                // Whole-order status: FaHuoUp when every child succeeded (also when there were
                // none), FaHuo when some did, otherwise NoSync; e.g. 1 of 2 gives FaHuo and "0".
                netWorkStatus = ((Snum == ErpOrderNoList.Count ? EnumMultiBillSysncState.FaHuoUp : netWorkStatus));
                newOrderDal.addRelation(masterDb, billSplitRuleName, cfg, netWorkStatus, order, "8", "销售订单");
                return Snum == ErpOrderNoList.Count ? "1" : "0";
            }
            catch (BusinessException busienssEx)
            {
                // An exception stops the remaining children and records the order as NoSync with
                // the error text, returning "0".
                newOrderDal.addRelation(masterDb, billSplitRuleName, cfg, EnumMultiBillSysncState.NoSync, order, "8", "销售订单", busienssEx.Message);
                return "0";
            }
            catch (Exception ex)
            {
                newOrderDal.addRelation(masterDb, billSplitRuleName, cfg, EnumMultiBillSysncState.NoSync, order, "8", "销售订单", ex.Message);
                return "0";
            }
        }
        #region 删除
        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            List<string> orderIds = new List<string>();
            orderIds.Add(order.orderID);
            var newOrderSplitDal = new RaldalinMultiNewOrderSplitDal();
            var oldNets = newOrderSplitDal.GetList(db, cfg.shopID, orderIds);
            bool updateStatue = true;
            //逐个账套删除单据
            foreach (var oldOrder in oldNets)
            {
                var childDb = db.GetMultiDb(oldOrder.dbInfoId).DB;
                // cfg.currentDB is overwritten per account and is left on the last child database
                // afterwards.
                cfg.currentDB = childDb;
                var childOrder = oldOrder.OriginalInfo.ParseFormJson<OrderIndexResult>();
                // Each child order is rebuilt from its stored OriginalInfo JSON; a failed delete
                // makes the result false without stopping the loop.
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
