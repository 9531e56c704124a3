/*
 * Turns one mall order into sales documents across several ledgers, and removes them again. The
 * order is split into per-ledger parts. Each part is created through the base implementation with
 * a config loaded from that part's ledger database. Every outcome is recorded as split and parent
 * relation rows in the shop's main database, along with the split rule name. Deletion reads those
 * split rows back and deletes each part in its own ledger.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Dynamic;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V3.V3995Multi
{
    /// <summary>
    /// 第三方开放平台抽取销售订单相关操作
    /// (Hopson、J6、OpenPlant、奕阳通)多账套版本
    /// </summary>
    [global::RALDALIN.Client.Infrastructure.Version("3.9.9.5")]
    public class  Order: A8.V993.Order
    {
        #region 添加ERP销售订单

        public override string AddErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order, string ErpOrderNo)
        {
           // The main database for the shop, looked up by shop id. Split and parent relations are
           // written here, not in the ledgers.
           IDataBase db= DataBaseHelper.GetDB(cfg.shopID.ToString());
           RaldalinMultiNewOrderDal dal = new RaldalinMultiNewOrderDal();
           // The split rule name is stored on every split and parent relation record written
           // below, including the error records.
           string SplitRuleName = MultiHelper.GetBillSplitRuleName(cfg);

           try
           {
               var state = EnumMultiBillSysncState.账套同步完成;
               var parState = EnumMultiBillSysncState.无;
               // Each result pairs a ledger id and name with the part of the order that belongs to
               // that ledger.
               List<MultiBillSplitResult> list = MultiBillSplitHelper.getChildList(db, cfg, order);
               RaldalinMultiNewOrderSplitDal splitDal = new RaldalinMultiNewOrderSplitDal();
               int cusMsgResult = 0;
              
               foreach (MultiBillSplitResult bill in list)
               {
                   string erpNo = "";
                   // dbId is converted with ToInt32IfNull before picking the ledger connection
                   // from the main database.
                   IDataBase dbInfo = db.GetMultiDb(bill.dbId.ToInt32IfNull()).DB;
                   // Each ledger has its own config, read from that ledger's database. Setting
                   // currentDB makes the base call write into that ledger.
                   RaldalinConfig cfg1 = new RaldalinDal().GetRaldalinConfig(dbInfo, cfg.shopID.ToString());
                   cfg1.currentDB = dbInfo;
                    // state is assigned in both branches, so its starting value never carries over
                    // between parts.
                    switch (base.AddErpOrder(cfg1, JobbatchId, bill.bill, ErpOrderNo))
                    {
                        // Both "" and "1" from the base call count as a successful part and fetch
                        // the ERP number just created.
                        case "":
                        case "1":
                            cusMsgResult++;
                            state = EnumMultiBillSysncState.账套同步完成;
                            parState = EnumMultiBillSysncState.账套_销售单生成;

                            // The ERP number is looked up by the mall order id and the shop id
                            // from the outer cfg, not the ledger config.
                            erpNo =OrderImportUtil.getErpNumber(bill.bill.orderID,cfg.shopID);
                            break;
                        default:
                            // Any other result marks this part with state 账套 and leaves erpNo
                            // empty.
                            state = EnumMultiBillSysncState.账套;
                            break;
                    }
                   // A relation row is written for every part, failed or not, so failed parts stay
                   // visible with an empty ERP number.
                   splitDal.addRelation(db, bill.dbId.ToInt32IfNull(), bill.dbName, SplitRuleName, erpNo, cfg, state, bill.bill, billtype, "销售单");
               }
               
               // parent state: all parts succeed gives 账套同步完成, some succeed gives 账套_销售单生成, none
               // gives 无. E.g. 2 of 3 gives 账套_销售单生成. An empty split list gives 0 == 0 and counts
               // as complete.
               parState = cusMsgResult == list.Count ? EnumMultiBillSysncState.账套同步完成 : parState;
               dal.addRelation(db, SplitRuleName, cfg, parState, order,billtype,"销售单"); 

               // "1" only when every part succeeded. With 2 of 3 the caller gets "0", though two
               // ledger documents exist.
               return cusMsgResult == list.Count ? "1" : "0";
            }
           catch (BusinessException ex)
           {
               // Any BusinessException from splitting, config loading or a base call records the
               // parent with state 账套 and the message, and returns "0".
               dal.addRelation(db, SplitRuleName, cfg, EnumMultiBillSysncState.账套, order, billtype,"销售单", ex.Message);
               return "0";
           }
           catch (Exception ex)
            {
                // Other exceptions are recorded the same way, so no exception leaves this method.
                dal.addRelation(db, SplitRuleName, cfg, EnumMultiBillSysncState.账套, order, billtype, "销售单", ex.Message);
                return "0";
            }
        }
        #endregion

        #region 获取修复ERP销售订单

        /// <summary>
        /// 获取修复ERP销售订单
        /// </summary>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetRepairList(IDataBase db, int shopId)
        {
            // Repair candidates come from the multi-ledger order records in db, not from any
            // single ledger.
            return new RaldalinMultiNewOrderDal().GetRepairList(db, shopId);            
        }
        public override List<RaldalinNewOrder> GetRepairSaleOrderList(IDataBase db, int shopId)
        {
            // Sales-order repair uses the same list as GetRepairList.
            return GetRepairList(db, shopId);
        }
        #endregion

        #region  删除已生成的订单

        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            List<string> shopOrderNos = new List<string>();
            shopOrderNos.Add(order.orderID);

            RaldalinMultiNewOrderSplitDal splitDal = new RaldalinMultiNewOrderSplitDal();
            // Split records are found by shop id and the single mall order id. No records means
            // the loop is skipped and true is returned.
            List<RaldalinMultiNewOrderSplit> list = splitDal.GetList(db,cfg.shopID, shopOrderNos);
            bool result = true;
            foreach (var splitmodel in list)
            {
                IDataBase myDb = db.GetMultiDb(splitmodel.dbInfoId).DB;
                    // cfg is shared across iterations. Each base call sees the current part's
                    // ledger, and after the loop cfg.currentDB holds the last ledger used.
                    cfg.currentDB = myDb;
                // Each part is deleted using the order data stored with its split record, not the
                // order passed in.
                OrderIndexResult orderInfo = splitmodel.OriginalInfo.ParseFormJson<OrderIndexResult>();
               // A failure does not stop the loop. Every part is attempted and the result is false
               // if any one fails.
               if(! base.delErpOrder(myDb, cfg, orderInfo))
               {
                   result = false;
               }
            }

            return result;
        }
        #endregion
    }
}
