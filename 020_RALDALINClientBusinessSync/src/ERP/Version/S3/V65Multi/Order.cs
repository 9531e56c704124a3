/*
 * Sends one EC sales bill to several ERP ledgers. addErpOrder splits the order into child bills
 * per ledger, runs the V53 import on each with that ledger's own configuration, and records a
 * split relation per child and an overall relation for the order. delErpOrder reads those split
 * records back and deletes each child bill in its ledger. GetRepairSaleOrderList goes through
 * GetRepairList.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V65Multi
{
    public class Order : global::RALDALIN.Client.Business.Sync.ERP.Version.S3.V53.Order
    {
        #region 直接下载方法(变更多账套支持)
        /// <summary>
        /// 订单下载
        /// </summary>
        /// <param name="cfg">配置参数</param>
        /// <param name="JobbatchId">JobbatchId</param>
        /// <param name="order">订单实体</param>
        /// <returns>订单号</returns>
        public override string addErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order, string ErpOrderNo)
        {            
            // Both relation tables are written to this shop database, while each child bill goes
            // to db.GetMultiDb(dbId).DB.
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RaldalinMultiNewOrderDal qMultiOrderDal = new RaldalinMultiNewOrderDal();
            string billSplitName = MultiHelper.GetBillSplitRuleName(cfg);
            try
            {
                EnumMultiBillSysncState state = EnumMultiBillSysncState.Fail;
                EnumMultiBillSysncState childState = EnumMultiBillSysncState.Success;
                // A child whose dbId is null maps to ledger id 0.
                List<MultiBillSplitResult> childList = MultiBillSplitHelper.getChildList(db, cfg, order);
                RaldalinMultiNewOrderSplitDal splitDal = new RaldalinMultiNewOrderSplitDal();
                int sucCount = 0;
                foreach (MultiBillSplitResult item in childList)
                {
                    string erpOrderId = "";
                    IDataBase multiDb = db.GetMultiDb(item.dbId.ToInt32IfNull(0)).DB;
                    // Each ledger's own configuration is loaded and bound to that ledger, so the
                    // base import sees only that database.
                    RaldalinConfig tmpCfg = new RaldalinDal().GetRaldalinConfig(multiDb, cfg.shopID.ToString());
                    tmpCfg.currentDB = multiDb;
                    string temp = base.addErpOrder(tmpCfg, JobbatchId, item.bill,ErpOrderNo);
                    switch (temp)
                    {                        
                        // An empty string or "1" from the base import both count as success. Any
                        // other text marks the child failed and leaves erpOrderId empty.
                        case "":
                        case "1":
                            sucCount++;
                            childState = EnumMultiBillSysncState.Success;
                            state = EnumMultiBillSysncState.PartSuccess;
                            erpOrderId = OrderImportUtil.getErpNumber(item.bill.orderID, cfg.shopID);
                            break;
                        default:
                            childState = EnumMultiBillSysncState.Fail;
                            break;
                    }
                   
                    // A relation row is written for every child, success or failure, tagged "11"
                    // and 销售单.
                    splitDal.addRelation(db, item.dbId.ToInt32IfNull(0), item.dbName, billSplitName, erpOrderId, cfg, childState, item.bill, "11", "销售单");
                }

                // State becomes Success only when every child succeeded, PartSuccess after at
                // least one success, and otherwise stays Fail. With two children and one success,
                // the result is PartSuccess and "0". With no children, 0 equals 0, so the result
                // is Success and "1".
                state = sucCount == childList.Count ? EnumMultiBillSysncState.Success : state;
                qMultiOrderDal.addRelation(db, billSplitName, cfg, state, order, "11", "销售单");
                return sucCount == childList.Count ? "1" : "0";
                
            }
            catch (BusinessException bex)
            {
                // Any exception, from the split or any child, records the whole order as Fail with
                // the message and returns "0".
                qMultiOrderDal.addRelation(db, billSplitName, cfg, EnumMultiBillSysncState.Fail, order, "11", "销售单",bex.Message);
                return "0";
            }
            catch (Exception ex)
            {
                qMultiOrderDal.addRelation(db, billSplitName, cfg, EnumMultiBillSysncState.Fail, order, "11", "销售单",ex.Message);
                return "0";
            }

        }
    
        /// <summary>
        /// 获取异常订单sql
        /// </summary>
        /// <param name="shopId">店铺ID</param>
        /// <returns>sql</returns>
        public override List<RaldalinNewOrder> GetRepairList(IDataBase db, int shopId)
        {
            return new RaldalinMultiNewOrderDal().GetRepairList(db,shopId);
        }

        public override List<RaldalinNewOrder> GetRepairSaleOrderList(IDataBase db, int shopId)
        {
            // Goes through the virtual GetRepairList, so an override of that also changes this
            // list.
            return GetRepairList(db,shopId);
            
        }

        /// <summary>
        /// 删除ERP订单
        /// </summary>
        /// <param name="cfg">配置参数</param>
        /// <param name="order">订单</param>
        /// <returns>请求结果</returns>
        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            List<string> list = new List<string>();
            list.Add(order.orderID);
            RaldalinMultiNewOrderSplitDal splitDal = new RaldalinMultiNewOrderSplitDal();
            // Only split records for this one order ID and shop are fetched. With none, the loop
            // is skipped and true is returned.
            List<RaldalinMultiNewOrderSplit> splitList = splitDal.GetList(db, cfg.shopID, list);
            bool flag = true;
            foreach (RaldalinMultiNewOrderSplit item in splitList)
            {
                IDataBase multiDb = db.GetMultiDb(item.dbInfoId).DB;
                // The caller's cfg is modified here, so after the loop its currentDB points to the
                // last ledger visited.
                cfg.currentDB = multiDb;
                OrderIndexResult subBill = item.OriginalInfo.ParseFormJson<OrderIndexResult>();
                // Any failing child clears flag, and the loop still continues with the other
                // ledgers.
                if (!base.delErpOrder(multiDb, cfg, subBill))
                {
                    flag = false;
                }
            }
            return flag;
        }
        #endregion
    }
}
