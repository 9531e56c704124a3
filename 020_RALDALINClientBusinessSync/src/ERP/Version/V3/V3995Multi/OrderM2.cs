/*
 * Creates and deletes per-ledger sales orders for one mall order. It follows the same split,
 * create-per-ledger and record-relations flow as the sales document path. Each part's outcome and
 * the parent outcome are recorded in the shop's main database under document type "8" and name
 * "销售订单", and deletion walks the stored split records ledger by ledger.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V3.V3995Multi
{
    /// <summary>
    /// 第三方平台销售订单相关操作
    /// (Hopson、J6、OpenPlant、奕阳通)多账套版本
    /// </summary>
    [global::RALDALIN.Client.Infrastructure.Version("3.9.9.5")]
    public class OrderM2:A8.V993.OrderM2
    {
        #region 添加ERP销售订单

        /// <summary>
        /// The base overload here takes no ERP order number. Everything else about how parts are
        /// created and recorded matches the sales document flow.
        /// </summary>
        public override string AddErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order)
        {
           // Relations are stored in the shop's main database, found by shop id, while documents
           // go into the ledgers.
           IDataBase db= DataBaseHelper.GetDB(cfg.shopID.ToString());
           RaldalinMultiNewOrderDal dal = new RaldalinMultiNewOrderDal();
           string SplitRuleName = MultiHelper.GetBillSplitRuleName(cfg);

           try
           {
               var state = EnumMultiBillSysncState.账套同步完成;
               var parState = EnumMultiBillSysncState.无;
               // Split the order into ledger parts. An empty result skips the loop and is reported
               // as complete.
               List<MultiBillSplitResult> list = MultiBillSplitHelper.getChildList(db, cfg, order);
               RaldalinMultiNewOrderSplitDal splitDal = new RaldalinMultiNewOrderSplitDal();
               int cusMsgResult = 0;
              
               foreach (MultiBillSplitResult bill in list)
               {
                   string erpNo = "";
                   IDataBase dbInfo = db.GetMultiDb(bill.dbId.ToInt32IfNull()).DB;
                   // Config is read from the part's ledger and pointed at it, so the base creates
                   // the order in that ledger.
                   RaldalinConfig cfg1 = new RaldalinDal().GetRaldalinConfig(dbInfo, cfg.shopID.ToString());
                   cfg1.currentDB = dbInfo;
                    switch (base.AddErpOrder(cfg1, JobbatchId, bill.bill))
                    {
                        // Both "" and "1" count as success, and the part's ERP number is then
                        // fetched by mall order id and shop.
                        case "":
                        // "" and "1" both count as success. Any other result leaves erpNo empty
                        // and marks the part 账套.
                        case "1":
                            cusMsgResult++;
                            state = EnumMultiBillSysncState.账套同步完成;
                            parState = EnumMultiBillSysncState.账套_销售单生成;

                            erpNo =OrderImportUtil.getErpNumber(bill.bill.orderID,cfg.shopID);
                            break;
                        default:
                            state = EnumMultiBillSysncState.账套;
                            break;
                    }
                   // Every part gets a relation row with type "8", whatever its outcome.
                   splitDal.addRelation(db, bill.dbId.ToInt32IfNull(), bill.dbName, SplitRuleName, erpNo, cfg, state, bill.bill, "8", "销售订单");
               }
               
               // Parent state: all parts succeed gives 账套同步完成, at least one gives 账套_销售单生成, none
               // stays 无. E.g. 1 of 2 succeeded gives 账套_销售单生成 and a return of "0".
               parState = cusMsgResult == list.Count ? EnumMultiBillSysncState.账套同步完成 : parState;
               dal.addRelation(db, SplitRuleName, cfg, parState, order,"8","销售订单"); 

               // Only a fully successful split returns "1".
               return cusMsgResult == list.Count ? "1" : "0";
            }
           catch (BusinessException ex)
           {
               // An exception at any step records the parent as 账套 with its message. Part rows
               // written before the exception are left as they are.
               dal.addRelation(db, SplitRuleName, cfg, EnumMultiBillSysncState.账套, order, "8","销售订单", ex.Message);
               return "0";
           }
           catch (Exception ex)
            {
                // Non-business exceptions take the same path and the method returns "0".
                dal.addRelation(db, SplitRuleName, cfg, EnumMultiBillSysncState.账套, order, "8", "销售订单", ex.Message);
                return "0";
            }
        }
        #endregion

        #region  删除已生成的订单

        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            List<string> shopOrderNos = new List<string>();
            shopOrderNos.Add(order.orderID);

            RaldalinMultiNewOrderSplitDal splitDal = new RaldalinMultiNewOrderSplitDal();
            // Split records for this one mall order are looked up in the main database by shop id.
            List<RaldalinMultiNewOrderSplit> list = splitDal.GetList(db, cfg.shopID, shopOrderNos);
            bool result = true;
            foreach (var splitmodel in list)
            {
                IDataBase myDb = db.GetMultiDb(splitmodel.dbInfoId).DB;
                // cfg.currentDB is reassigned for each part and is left on the last ledger when
                // the loop ends.
                cfg.currentDB = myDb;
                OrderIndexResult orderInfo = splitmodel.OriginalInfo.ParseFormJson<OrderIndexResult>();
                // The stored original part data is deleted in its own ledger. A failure sets the
                // result to false but later parts are still attempted.
                if (!base.delErpOrder(myDb, cfg, orderInfo))
                {
                    result = false;
                }
            }

            return result;
        }
        #endregion  
    }
}
