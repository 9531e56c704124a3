/*
 * Sends one EC sales order to several ERP ledgers. AddErpOrder splits the order per ledger,
 * imports each child bill through the V53 OrderM2 code with that ledger's configuration, and
 * stores a child relation and an overall relation tagged "8" and 销售订单. delErpOrder reverses this
 * using the stored split records.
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
    public class OrderM2 : global::RALDALIN.Client.Business.Sync.ERP.Version.S3.V53.OrderM2
    {
        public override string AddErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order)
        {
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RaldalinMultiNewOrderDal qMultiOrderDal = new RaldalinMultiNewOrderDal();

            string billSplitName = MultiHelper.GetBillSplitRuleName(cfg);
            try
            {
                EnumMultiBillSysncState state = EnumMultiBillSysncState.Fail;
                EnumMultiBillSysncState childState = EnumMultiBillSysncState.Success;
                // Children with a null dbId map to ledger id 0.
                List<MultiBillSplitResult> childList = MultiBillSplitHelper.getChildList(db, cfg, order);
                RaldalinMultiNewOrderSplitDal splitDal = new RaldalinMultiNewOrderSplitDal();
                int sucCount = 0;
                foreach (MultiBillSplitResult item in childList)
                {
                    string erpOrderId = "";
                    IDataBase multiDb = db.GetMultiDb(item.dbId.ToInt32IfNull(0)).DB;
                    // A fresh configuration per ledger keeps the caller's cfg unchanged during
                    // import.
                    RaldalinConfig tmpCfg = new RaldalinDal().GetRaldalinConfig(multiDb, cfg.shopID.ToString());
                    tmpCfg.currentDB = multiDb;
                    string temp = base.AddErpOrder(tmpCfg, JobbatchId, item.bill);
                    switch (temp)
                    {                      
                        // An empty string or "1" means success. Any other result marks the child
                        // failed with no ERP number.
                        case "":
                        case "1":
                            sucCount++;
                            childState = EnumMultiBillSysncState.Success;
                            state = EnumMultiBillSysncState.PartSuccess;
                            erpOrderId = OrderImportUtil.getErpNumber(item.bill.orderID,cfg.shopID);
                            break;
                        default:
                            childState = EnumMultiBillSysncState.Fail;
                            break;
                    }

                    // Each child's outcome is written to the shop database before the next ledger
                    // is tried.
                    splitDal.addRelation(db, item.dbId.ToInt32IfNull(0), item.dbName, billSplitName, erpOrderId, cfg, childState, item.bill, "8", "销售订单");
                }

                // Success needs every child to succeed. One success out of three gives PartSuccess
                // and a return of "0".
                state = sucCount == childList.Count ? EnumMultiBillSysncState.Success : state;
                qMultiOrderDal.addRelation(db, billSplitName, cfg, state, order, "8", "销售订单");
                return sucCount == childList.Count ? "1" : "0";
            }
            catch (BusinessException bex)
            {
                // The split or any child import throwing ends the loop and logs the whole order as
                // Fail.
                qMultiOrderDal.addRelation(db, billSplitName, cfg, EnumMultiBillSysncState.Fail, order, "8", "销售订单",bex.Message);
                return "0";
            }
            catch (Exception ex)
            {
                qMultiOrderDal.addRelation(db, billSplitName, cfg, EnumMultiBillSysncState.Fail, order, "8", "销售订单",ex.Message);
                return "0";
            }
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
            // Only this order's split rows are read. No rows means true.
            List<RaldalinMultiNewOrderSplit> splitList = splitDal.GetList(db, cfg.shopID, list);
            bool flag = true;
            foreach (RaldalinMultiNewOrderSplit item in splitList)
            {
                IDataBase multiDb = db.GetMultiDb(item.dbInfoId).DB;
                // currentDB is switched on the caller's cfg itself, unlike the import path.
                cfg.currentDB = multiDb;
                OrderIndexResult subBill = item.OriginalInfo.ParseFormJson<OrderIndexResult>();
                // One failed deletion sets flag to false while the remaining ledgers are still
                // processed.
                if (!base.delErpOrder(multiDb, cfg, subBill))
                {
                    flag = false;
                }
            }
            return flag;
        }
    }
}
