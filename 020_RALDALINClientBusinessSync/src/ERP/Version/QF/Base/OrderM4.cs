/*
 * Imports online-store orders into the ERP and answers follow-up queries about them. Each order is
 * routed to one of two handlers from SyncFactory: OrderM2 for distribution orders (bill type 704)
 * and OrderM3 otherwise. Delete and detail requests choose the handler by the BillType stored with
 * the RaldalinNewOrder row. Imports choose it by the POS record linked to the order's customer.
 * Every import path ends in the four-argument AddErpOrder, which returns "1" when imported, ""
 * when the order already exists and anything else on failure; callers tally these into
 * ImportOrderResult counts.
 */
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.Base
{
    public class OrderM4 : IOrderM4
    {
        /// <summary>
        /// XSBilltype is a string and PSBilltype an int. Both are placed into the SQL text by
        /// concatenation or string.Format, so each appears as a bare number in the IN lists.
        /// </summary>
        public const string XSBilltype = "11"; //销售，订单
        public const int PSBilltype = 704;     //配送订单

        /// <summary>
        /// 删除ERP单据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            // The join requires a draft bill (b.draft=1) of either bill type, so no row comes back
            // for an order without such a bill.
            string sql = @"select a.orderID,a.erpOrderNo,a.issync,a.billType,b.draft,b.BillID
                            from RaldalinNewOrder a
                            left join BillIndex b on a.erpOrderNo = b.Billcode
                            where a.isCancel =0  and b.draft=1 and b.billtype in (" + XSBilltype + "," + PSBilltype + ") and a.shopId = '" + cfg.shopID.ToString() + "' and a.orderID=@orderID";
            db.AddInParam("orderID", order.orderID);
            var srcEntity = db.GetEntity<RaldalinNewOrder>(sql);
            // Only a found row with BillType 704 goes to OrderM2. A missing row or a sales bill
            // falls to OrderM3.
            if (srcEntity != null && srcEntity.BillType == PSBilltype)
            {
                return SyncFactory.GetOrderM2(cfg.shopID.ToString()).delErpOrder(db, cfg, order);
            }
            else
            {
                return SyncFactory.GetOrderM3(cfg.shopID.ToString()).delErpOrder(db, cfg, order);
            }
        }

        public override OrderCallBackParam GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            string sql = @"select * from RaldalinNewOrder where shopID=@shopID and erpOrderNo=@erpOrderNo and orderID=@orderID";
            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("erpOrderNo", erpOrder);
            db.AddInParam("orderID", orderId);
            var srcEntity = db.GetEntity<RaldalinNewOrder>(sql);
            // Distribution orders return the OrderM2 result as is. Other orders wrap the OrderM3
            // detail result in the ecdt field of a new OrderCallBackParam.
            if (srcEntity.BillType == PSBilltype)
            {
                return SyncFactory.GetOrderM2(cfg.shopID.ToString()).GetEshopOrderDetailItem(db, cfg, orderId, erpOrder);
            }
            else
            {
                return new OrderCallBackParam()
                {
                    ecdt = SyncFactory.GetOrderM3(cfg.shopID.ToString()).GetEshopOrderDetailItem(db, cfg, orderId, erpOrder)
                };
            }
        }

        public override DataTable GetSyncOrderCancelAllList(IDataBase db, RaldalinConfig cfg)
        {
            // Lists active orders (isCancel=0) whose ERP bill is still a draft. b.checked is
            // returned under the alias draft and billID as vchcode.
            string sql = @"select a.orderID,a.erpOrderNo,issync,b.checked as draft,b.billID as vchcode
                            from RaldalinNewOrder a
                            left join billindex b on a.erpOrderNo = b.billcode
                            where  a.isCancel = 0 and b.checke=0 and b.draft=1  and a.shopId = '" + cfg.shopID.ToString() + "'";
            // Only the sales bill type is passed here, with no distribution type.
            db.AddInWhere("b.BillType", XSBilltype);
            return db.GetDataTable(sql);
        }

        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {
            // NextSyncTime is compared with this formatted current time, so only orders whose
            // retry time has passed are picked up.
            string currentTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // Selects unsynced orders whose ERP bill is saved (draft=0) and checked, with fewer
            // than 6 failures, newest first. krec is cast to text and returned as storageID.
            string sql = string.Format(@" select a.orderID,erpOrderNo,issync,cast(c.krec as VARCHAR) as storageID
                            from  RaldalinNewOrder a 
                            left join vBillIndex c on c.BillCode=a.erpOrderNo and a.shopId={0} and c.draft=0 and c.BillType in ({1},{2})
                            where a.issync=0 and c.billtype in ({3},{4}) and c.draft=0  and c.ifchecked=1 and a.shopId={5} 
                            and a.faileCount<6 and a.NextSyncTime<='{6}'
                            order by id desc", shopId, XSBilltype, PSBilltype, XSBilltype, PSBilltype, shopId, currentTime);//单据反审核不再同步ERP状态
            return db.GetEntityList<RaldalinNewOrder>(sql);
        }

        public override ImportOrderResult ImportOrder(RaldalinConfig cfg, int JobbatchId, List<OrderIndexResult> orders)
        {
            var result = new ImportOrderResult() { successCount = 0, failCount = 0 };//导入成功订单数
            if (orders == null || orders.Count == 0)
                return result;

            // Orders are imported one at a time, and each result string adds to exactly one of the
            // three counts.
            for (int number = 0, maxNumber = orders.Count; number < maxNumber; number++)
            {
                string errorState = AddErpOrder(cfg, JobbatchId, orders[number]);

                switch (errorState)
                {
                    case "1":
                        result.successCount++;
                        break;
                    // An empty string means the order already exists in the ERP.
                    case ""://重复订单
                        result.existCount++;
                        break;
                    default:
                        result.failCount++;
                        break;
                }

                // An existing order counts as success for the callback: "1" and "" give true,
                // while "0" gives false.
                bool isSuccess = errorState == "1" || errorState == "";

                // callEvent runs for every order, whether the import succeeded or not.
                callEvent(cfg, orders[number], isSuccess);
            }

            return result;
        }

        public override ImportOrderResult ImportWaveOrder(RaldalinConfig cfg, OrderIndexResult order)
        {
            ImportOrderResult result = new ImportOrderResult();

            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            // index is the number of rows already stored for this order. The ERP number is built
            // from "orderID_index", so order "A100" with 2 rows gives the key "A100_2" to
            // getErpNumber.
            int index = new RaldalinOrderDal().Count(db, cfg.shopID, order.orderID);
            var CocdeNumber = OrderImportUtil.getErpNumber(string.Format("{0}_{1}", order.orderID, index), cfg.shopID); ;
            // The job batch id is 0 because a wave import has no batch.
            string errorState = AddErpOrder(cfg, 0, order, CocdeNumber);

            // The returned result has exactly one of its counts set to 1.
            var dresult = new ImportOrderResult();//导入成功订单数

            switch (errorState)
            {
                case "1":
                    dresult.successCount++;
                    break;
                case ""://重复订单
                    dresult.existCount++;
                    break;
                default:
                    dresult.failCount++;
                    break;
            }
            return dresult;
        }

        public override string ImportOrderByLog(RaldalinConfig cfg, int logId)
        {
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());

            var dal = new RALDALINOrderLogDal();

            var model = dal.GetModel(db, logId, cfg.shopID);

            // The return value is "0" on success and a message text otherwise.
            if (model == null) return "日志不存在";

            var raldalinSdk = new global::RALDALIN.SDK.RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);

            var p = new Dictionary<string, string> { { "orderID", model.OrderId } };

            var Response = raldalinSdk.OrderGetAll(p);

            // Only the first order in the API response is imported.
            if (Response == null || Response.result.orders.Count == 0) return "商城订单已不存在";

            string errorState = AddErpOrder(cfg, 0, Response.result.orders[0]);

            // An order that already exists is treated as success, so the log entry is still marked
            // with state 1.
            if (errorState != "1" && errorState != "") return "同步失败";

            dal.UpdateState(db, logId, 1, model.OrderId.ToString(), cfg.shopID.ToString());

            return "0";
        }

        public virtual string AddErpOrder(RaldalinConfig cfg, int jobbatchId, OrderIndexResult order)
        {
            // An empty ErpOrderNo is passed when no preset ERP number is given.
            return AddErpOrder(cfg, jobbatchId, order, "");
        }

        /// <summary>
        /// 根据C店铺ID获得ERP对应的门店信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public virtual BtypeInfo GetErpPosByEcShopUserId(IDataBase db, int shopID, string userId)
        {
            // Finds an undeleted POS whose PosToBTypeRec equals the ERP customer mapped to this
            // store user. top(1) takes one mapping when several exist.
            var sql = @"
               select convert(varchar,BRec) as btypeid,Brec,
                convert(varchar,PosId) as btypeid3,
                convert(varchar,PosType) as BtypeType,
                convert(varchar,KRec) as ktypeId
                from PosInfo b where deleted=0 and
                PosToBTypeRec in (select top(1) ErpBtypeID from  RaldalinCustomerRelations where EcShopStoreID =@userId and shopID=@shopID ); 
               ";
            db.AddInParam("userId", userId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<BtypeInfo>(sql);
        }


        public virtual string AddErpOrder(RaldalinConfig cfg, int jobbatchId, OrderIndexResult order, string ErpOrderNo)
        {
            RALDALINOrderLogDal dal = new RALDALINOrderLogDal();

            var odb = DataBaseHelper.GetDB(cfg.shopID.ToString());

            try
            {
                var Btypeinfo = GetErpPosByEcShopUserId(odb, cfg.shopID, order.userID);
                // Without a customer mapping or linked POS, the order is logged with level 2 and
                // returns "0", so it counts as a failure.
                if (Btypeinfo == null || string.IsNullOrEmpty(Btypeinfo.BtypeID))
                {
                    dal.addLog(cfg.shopID, jobbatchId, order, "【" + order.userName + "】客户未设置对应关系或者未关联门店信息", 2, "0", null);
                    return "0";
                }

                List<OrderIndexResult> orders = new List<OrderIndexResult>();
                orders.Add(order);
                var result = new ImportOrderResult();
                // A POS with a PosId and PosType "1" marks a distribution order. It is sent
                // through OrderM2's batch import as a one-item list, and ErpOrderNo is not passed
                // on.
                if (!string.IsNullOrEmpty(Btypeinfo.BtypeID3) && Btypeinfo.BtypeType == "1") //配送订单的同步
                {
                    result = SyncFactory.GetOrderM2(cfg.shopID.ToString()).ImportOrder(cfg, jobbatchId, orders);
                }
                else
                {
                    // The factory result is cast to OrderM3 to reach the overload that takes
                    // ErpOrderNo, and its string result is returned unchanged.
                    return ((OrderM3)SyncFactory.GetOrderM3(cfg.shopID.ToString())).AddErpOrder(cfg, jobbatchId, order, ErpOrderNo);
                }
                // "1" means the single-order import counted at least one success, "" that the order
                // already exists. A null result or neither count gives "0".
                return result != null && result.successCount > 0 ? "1" : (result != null && result.existCount > 0 ? "" : "0");

            }
            catch (Exception ex)
            {
                // Exceptions are logged with level 3 and the message, then control falls through
                // to return "0".
                dal.addLog(cfg.shopID, jobbatchId, order, "导入订单引发异常:" + ex.Message, 3, "0", null);
            }

            return "0";
        }

        public override List<RaldalinNewOrder> GetExistsOrder(IDataBase db, int shopId, List<string> orderIds)
        {
            // The order ids are joined into text used as the IN list below.
            string orderArr = orderIds.ToJoinSqlString();
            // The inner join returns only orders that already have a bill in vBillIndex.
            string sql = string.Format(@"select a.orderID,a.erpOrderNo 
                            from RaldalinNewOrder a 
                            inner JOIN  vBillIndex b on a.erpOrderNo=b.BillCode
                            where
                             a.orderID in ({0}) and a.shopID='{1}';


                          ", orderArr, shopId);
            return db.GetDataTable(sql).ToEntitiyList<RaldalinNewOrder>();
        }
    }
}
