/*
 * Moves shop orders into the AlneRix ERP and answers order-status queries against the
 * raldalin_sys_data order tables and the ERP's t_storage_saleout table. ImportOrder runs
 * AddErpOrder for each order under a lock keyed by the order ID and tallies the returned codes.
 * AddErpOrder skips orders that already have a row. Otherwise it resolves the ERP customer, builds
 * a bill, sends it through the SDK, stores the order-to-bill relation and writes a log entry.
 * ImportOrderByLog re-fetches one logged order from the shop API and sends it through the same
 * AddErpOrder path. Several overrides return fixed empty or true results without querying
 * anything.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.AlneRix.Base;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model;
using RALDALIN.SDK.AlneRix.Model;
using RALDALIN.SDK.AlneRix.Param;
using RALDALIN.SDK.AlneRix;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;

namespace RALDALIN.Client.Business.Sync.ERP.Version.AlneRix.Base
{
    public class Order : global::RALDALIN.Client.Business.Sync.ERP.Interface.IOrder
    {
        /// <summary>
        /// Reports success without touching the database or the ERP.
        /// </summary>
        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            return true;
        }

        /// <summary>
        /// Returns an empty list and sets both out counters to zero, so this ERP supplies no
        /// cancellation candidates.
        /// </summary>
        public override List<RaldalinNewOrder> GetCancelList(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            rowCount = 0;
            pageCount = 0;
            return new List<RaldalinNewOrder>();
        }

        /// <summary>
        /// Returns the qty and itemID of every line row matching orderId and the configured shopID.
        /// </summary>
        public override DataTable GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            var sql = $@"
                        select  c.qty,c.itemID
                        from raldalin_sys_data.RaldalinNewOrderItems c 
                        where orderID=@orderId  and shopId=@shopID
                        ";
            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            return db.GetDataTable(sql);
        }

        /// <summary>
        /// Returns an empty page with zero rows and pages and echoes the requested pageSize.
        /// </summary>
        public override PageResult<List<RaldalinNewOrder>> GetCancelList(IDataBase db, QueryPageParam query)
        {
            return new PageResult<List<RaldalinNewOrder>>()
            {
                data = new List<RaldalinNewOrder>(),
                pageCount = 0,
                pageSize = query.pageSize,
                rowCount = 0
            };
        }

        /// <summary>
        /// Finds which of the given order IDs, for this shop, have an erpOrderNo that matches a
        /// saleorderid in t_storage_saleout.
        /// </summary>
        public override List<RaldalinNewOrder> GetExistsOrder(IDataBase db, int shopId, List<string> orderIds)
        {
            // Each ID gets its own numbered parameter, so three IDs produce
            // "@orderId0,@orderId1,@orderId2" for the IN list.
            var paramNames = new List<string>();
            for (int i = 0; orderIds != null && i < orderIds.Count; i++)
            {
                db.AddInParam("orderId" + i, orderIds[i]);
                paramNames.Add("@orderId" + i);
            }
            // With a null or empty list the clause becomes in (''), so the query stays valid and
            // matches no ordinary order ID.
            string orderIdStr = paramNames.Count > 0 ? string.Join(",", paramNames) : "''";
            // The where equality on the joined column drops rows with no saleout match, so the
            // LEFT JOIN behaves like an inner join.
            var sql = string.Format(@"select a.orderID,a.erpOrderNo 
                            from {0}RaldalinNewOrder a 
                            LEFT JOIN t_storage_saleout b on a.erpOrderNo=b.saleorderid 
                            where a.erpOrderNo=b.saleorderid  
                            and a.orderID in ({1}) and a.shopID='{2}';", "raldalin_sys_data.", orderIdStr, shopId);
            return (db.GetDataTable(sql)).ToEntitiyList<RaldalinNewOrder>();
        }

        /// <summary>
        /// Looks up the order row by billCode as orderID for the shop; AddErpOrder treats any
        /// returned row as meaning the order was already imported.
        /// </summary>
        public virtual DataTable ExistsBill(IDataBase db, int shopId, string billCode)
        {
            db.AddInParam("orderID", billCode);
            return db.GetDataTable(string.Format(@"
                     select a.orderID,a.erpOrderNo  from 
                    {0}RaldalinNewOrder a  
                    where a.orderID=@orderID  and a.shopId={1} ", "raldalin_sys_data.", shopId));
        }

        /// <summary>
        /// Lists orders with issync=0 whose linked saleout has status 3 or 4, newest id first, and
        /// takes storageID from the saleout row.
        /// </summary>
        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {
            var sql = string.Format(@" select orderID,erpOrderNo,issync,b.storageid as storageID
                            from  {0}RaldalinNewOrder a 
                            inner join t_storage_saleout b on a.erpOrderNo=b.saleorderid
                            where a.issync=0 and a.shopId={1} and b.`status` IN (3,4)  order by a.id desc", "raldalin_sys_data.", shopId);
            return db.GetEntityList<RaldalinNewOrder>(sql);
        }

        /// <summary>
        /// 导入订单到ERP
        /// </summary>
        public override ImportOrderResult ImportOrder(RaldalinConfig cfg, int JobbatchId, List<OrderIndexResult> orders)
        {
            ImportOrderResult resultMsg = new ImportOrderResult();
            resultMsg.successCount = 0;
            resultMsg.failCount = 0;
            // A null or empty batch returns with zero success and fail counts.
            if (orders == null || orders.Count == 0)
            {
                return resultMsg;
            }
            for (int i = 0, count = orders.Count; i < count; i++)
            {
                var mutexAction = new MutexHelperAction(AddErpOrder);
                // The lock is keyed by the order's orderID, and cfg, JobbatchId and the order are
                // passed on as AddErpOrder's arguments.
                var exec = MutexHelper.GetMutexExec(orders[i].orderID, mutexAction, cfg, JobbatchId, orders[i]);//异步订单锁
                // AddErpOrder itself returns only "1" or "0", so the empty-string case can only
                // come from MutexHelper and is counted as an existing order.
                switch (exec)
                {
                    case "1":
                        resultMsg.successCount++;
                        break;
                    case "":
                        resultMsg.existCount++;
                        break;
                    default:
                        resultMsg.failCount++;
                        break;
                }
                // The event gets true only for "1"; existing and failed orders both pass false.
                this.callEvent(cfg, orders[i], exec == "1");
            }
            return resultMsg;
        }
        public virtual string AddErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order)
        {
            RALDALINOrderLogDal log = new RALDALINOrderLogDal();
            // Opens the database chosen by the shop ID as a string.
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                // This duplicate check must run before the API call. An order that already has a
                // row in RaldalinNewOrder returns "1" and is counted as a success, so the ERP never
                // gets a second bill.
                DataTable dt = this.ExistsBill(db, cfg.shopID, order.orderID);
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    return "1";
                }

                // A null ERP base configuration stops the import with a level-2 log and "0".
                var erpConfig = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                if (erpConfig == null)
                {
                    log.addLog(cfg.shopID, JobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0");
                    return "0";
                }

                var userBtype = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg.shopID, order.userID);
                //从网店用户关联插件获取客户编码，若无，取基础设置的客户
                string btypeID = userBtype == null || string.IsNullOrEmpty(userBtype.BtypeID) ? erpConfig.BTypeId : userBtype.BtypeID;
                erpConfig.BTypeId = btypeID;

                // Reduces the creation time to a yyyy-MM-dd string, which becomes the bill's
                // businessdate.
                order.createTime = order.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd");

                #region 创建订单
                // ExtInfo keys are matched case-insensitively against the enum names; a null
                // ExtInfo or a missing key yields a null value.
                var api = cfg.ExtInfo?.Find(i => i.KeyWord.ToLower() == EnumAlneRixConfig.AlneRixAPIUrl.ToString().ToLower())?.KeyValue;
                var username = cfg.ExtInfo?.Find(i => i.KeyWord.ToLower() == EnumAlneRixConfig.AlneRixAPPId.ToString().ToLower())?.KeyValue;
                var token = cfg.ExtInfo?.Find(i => i.KeyWord.ToLower() == EnumAlneRixConfig.AlneRixAPPToken.ToString().ToLower())?.KeyValue;
                AlneRixSDK sdk = new AlneRixSDK(api, username, token);
                ParamAddOrder param = new ParamAddOrder();
                // The same token and username go into both the SDK constructor and the request
                // parameters.
                param.token = token;
                param.username = username;
                // Storage is fixed to "01" and sales dept and user are empty; sourceid carries the
                // shop order ID, and the remark comes from GetCommentStr with 255 passed.
                param.bill = new BillInfo
                {
                    businessdate = order.createTime,
                    customerid = btypeID,
                    salesdept = "",
                    salesuser = "",
                    storageid = "01",
                    sourceid = order.orderID,
                    remark = OrderImportUtil.GetCommentStr(order, cfg, 255),
                };
                // Each order item becomes one goods line: skuNo as goodsid, qty, price as
                // taxprice, and productType as deliverytype. An exception here, as from a null
                // item list, is handled by the catch below.
                param.goodsjson = order.orderItems.Select(i => new GoodsItem
                {
                    goodsid = i.skuNo,
                    unitnum = i.qty,
                    taxprice = i.price,
                    deliverytype = i.productType,
                    remark = ""
                }).ToList();
                var res = sdk.AddOrder(param);
                // A false flag or a blank billid counts as failure, and the log falls back to a
                // fixed message when res.msg is null.
                if (!res.flag || string.IsNullOrWhiteSpace(res.billid))
                {
                    log.addLog(cfg.shopID, JobbatchId, order, res.msg ?? "返回单据编号为空", 2, "0");
                    return "0";
                }
                // The ERP bill already exists at this point, so a failed relation write leaves the
                // bill in the ERP while the order is logged and reported as "0".
                if (!new RaldalinOrderDal().addRelation(db, cfg, order, res.billid, false))
                {
                    log.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", 2, "0");
                    return "0";
                }
                #endregion
                // Only the success log passes the open db to addLog.
                log.addLog(cfg.shopID, JobbatchId, order, "导入订单成功", 1, "", db);
                return "1";
            }
            catch (Exception ex)
            {
                // Any exception is logged at level 3, and control falls through to return "0".
                log.addLog(cfg.shopID, JobbatchId, order, "导入订单引发异常:" + ex.Message, 3, "0");
            }
            return "0";
        }
        /// <summary>
        /// 手工导入日志单
        /// </summary>
        public override string ImportOrderByLog(RaldalinConfig cfg,int logId)
        {
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            RALDALINOrderLogDal logDal = new RALDALINOrderLogDal();
            var log = logDal.GetModel(db, logId, cfg.shopID);
            if (log == null)
            {
                return "日志不存在";
            }
            var api = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            var dic = new Dictionary<string, string>();
            dic["orderID"] = log.OrderId;

            var result = api.OrderGetAll(dic);
            // Having no result or no orders means the shop no longer has the order, and the log is
            // left unchanged.
            if (result == null || result.result.orders.Count == 0)
            {
                return "商城订单已不存在";
            }
            string state = AddErpOrder(cfg, 0, result.result.orders[0]);
            // Only "1" or "" counts as success; any other code returns a failure message without
            // updating the log.
            if (state != "1" && state != "")
            {
                return "同步失败";
            }
            // The log is set to state 1 only after the order was imported or already existed.
            logDal.UpdateState(db, logId, 1, log.OrderId, cfg.shopID.ToString());
            return "0";
        }

        /// <summary>
        /// Builds the repair set from two unioned queries. The first takes original orders in the
        /// configured import state that have no RaldalinNewOrder row. The second takes TRADE_CLOSED
        /// originals whose row exists with isCancel=0 and issync=0.
        /// </summary>
        public override List<RaldalinNewOrder> GetRepairList(IDataBase db, int shopId)
        {
            var importState = OrderImportUtil.GetImportOrderState(db, shopId);
            // Placeholders {0}, {3}, {5} and {7} are the schema prefix, {1}, {4}, {6} and {8} are
            // shopId, and {2} is the import state.
            var sql = string.Format(@"
             select userCode,orderID,OriginalInfo from {0}RaldalinOriginalOrder raldalin
             where
             raldalin.shopId={1}  and raldalin.OrderState='{2}'
             and NOT exists(
             select a.orderID
             from  {3}RaldalinNewOrder a where a.shopId={4} and a.OrderId=raldalin.orderId
             )
             union all
             select userCode,orderID,OriginalInfo from {5}RaldalinOriginalOrder raldalin
             where
             raldalin.shopId={6}  and raldalin.OrderState='TRADE_CLOSED'
             AND exists(
             select a.orderID
             from  {7}RaldalinNewOrder a 
             where a.shopId={8} and a.isCancel=0 and a.issync=0 and a.OrderId=raldalin.orderId
             )", "raldalin_sys_data.", shopId, importState, "raldalin_sys_data.", shopId, "raldalin_sys_data.", shopId, "raldalin_sys_data.", shopId);
            return db.GetEntityList<RaldalinNewOrder>(sql);
        }

        /// <summary>
        /// Returns an empty list, so this ERP supplies no sale orders to repair.
        /// </summary>
        public override List<RaldalinNewOrder> GetRepairSaleOrderList(IDataBase db, int shopId)
        {
            return new List<RaldalinNewOrder>();
        }
    }
}
