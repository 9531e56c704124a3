/*
 * Creates sales orders in the AlneRix ERP from shop orders, and runs the SQL lookups the sync jobs
 * use to find existing, unsynced and repairable orders. ImportOrder runs AddErpOrder once per
 * order through MutexHelper, keyed by order ID, and counts its string result ("1", "" or anything
 * else). AddErpOrder first checks ExistsBill. It then resolves the ERP config and the customer,
 * reads the AlneRix credentials from cfg.ExtInfo, sends one ParamAddOrder through the SDK, stores
 * the ERP bill mapping with addRelation and writes an order log. ImportOrderByLog reloads a logged
 * order from the shop API and sends it through AddErpOrder again. The query methods bind values
 * with db.AddInParam before running SQL that refers to them as @name.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.SDK;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.Extension;
using System.Data;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.SDK.AlneRix;
using System.Linq;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK.AlneRix.Param;

namespace RALDALIN.Client.Business.Sync.ERP.Version.AlneRix.HBase
{
    /// <summary>
    /// AlneRix order import for the HBase variant, driven through the IOrder overrides.
    /// </summary>
    public class Order : IOrder
    {
        /// <summary>
        /// Reports success without touching the database or the ERP, so callers always see the
        /// delete as done.
        /// </summary>
        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            return true;
        }

        /// <summary>
        /// Returns the quantity and item ID of each stored line for one shop order in this shop.
        /// </summary>
        public override DataTable GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            string cmdText = @"
                        select  c.qty,c.itemID
                        from raldalin_sys_data.RaldalinNewOrderItems c 
                        where orderID=@orderId  and shopId=@shopID
                        ";
            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            return db.GetDataTable(cmdText);
        }

        /// <summary>
        /// Returns an empty page with no database access: no rows, pageCount and rowCount 0, and
        /// pageSize copied from the query.
        /// </summary>
        public override PageResult<List<RaldalinNewOrder>> GetCancelList(IDataBase db, QueryPageParam query)
        {
            return new PageResult<List<RaldalinNewOrder>>() { data = new List<RaldalinNewOrder>(), pageCount = 0, pageSize = query.pageSize, rowCount = 0 };
        }

        /// <summary>
        /// Returns the shop orders among orderIds that already have an ERP outbound record.
        /// </summary>
        public override List<RaldalinNewOrder> GetExistsOrder(IDataBase db, int shopId, List<string> orderIds)
        {
            List<string> paramNames = new List<string>();
            if (orderIds != null)
            {
                // Each ID gets its own parameter, so two IDs give "in (@orderId0,@orderId1)" and
                // no ID text is spliced into the SQL.
                for (int i = 0; i < orderIds.Count; i++)
                {
                    db.AddInParam("orderId" + i, orderIds[i]);
                    paramNames.Add("@orderId" + i);
                }
            }
            // With a null or empty list the IN clause becomes in (''), which keeps the SQL valid.
            string strField = paramNames.Count > 0 ? string.Join(",", paramNames) : "''";
            // The WHERE repeats the join condition, so the LEFT JOIN acts as an inner join: only
            // orders whose erpOrderNo matches a t_storage_saleout.saleorderid come back. shopId is
            // an int formatted into the text.
            string sql = string.Format(@"select a.orderID,a.erpOrderNo 
                            from {0}RaldalinNewOrder a 
                            LEFT JOIN t_storage_saleout b on a.erpOrderNo=b.saleorderid 
                            where a.erpOrderNo=b.saleorderid  
                            and a.orderID in ({1}) and a.shopID='{2}';", "raldalin_sys_data.", strField, shopId);
            return db.GetDataTable(sql).ToEntitiyList<RaldalinNewOrder>();
        }
        /// <summary>
        /// Looks up the stored ERP mapping of one shop order in this shop; AddErpOrder treats any
        /// returned row as already imported.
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
        /// Lists orders still marked issync=0 whose ERP order has a t_storage_saleout row in status
        /// 3 or 4, newest id first, with that row's storageid mapped to storageID.
        /// </summary>
        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {
            string strSql = string.Format(@" select orderID,erpOrderNo,issync,b.storageid as storageID
                            from  {0}RaldalinNewOrder a 
                            inner join t_storage_saleout b on a.erpOrderNo=b.saleorderid
                            where a.issync=0 and a.shopId={1} and b.`status` IN (3,4)  order by a.id desc", "raldalin_sys_data.", shopId);
            return db.GetEntityList<RaldalinNewOrder>(strSql);
        }

        public override ImportOrderResult ImportOrder(RaldalinConfig cfg, int JobbatchId, List<OrderIndexResult> orders)
        {
            ImportOrderResult result = new ImportOrderResult();
            result.successCount = 0;
            result.failCount = 0;
            // A null or empty list returns zero counts without opening a database.
            if (orders == null || orders.Count == 0)
            {
                return result;
            }
            for (int i = 0, len = orders.Count; i < len; i++)
            {
                MutexHelperAction ad = AddErpOrder;
                // The order ID is the mutex key; cfg, the batch id and the order are passed
                // through to AddErpOrder, and its string result picks the counter below.
                var rst = MutexHelper.GetMutexExec(orders[i].orderID, ad, cfg, JobbatchId, orders[i]);
                switch (rst)
                {
                    // AddErpOrder here also returns "1" for an order that is already mapped, so
                    // those count as successes.
                    case "1":
                        result.successCount++;
                        break;
                    case "":
                        result.existCount++;
                        break;
                    default:
                        result.failCount++;
                        break;
                }
                // Only "1" reports success to callEvent; an empty or failed result both pass
                // false.
                callEvent(cfg, orders[i], rst == "1" ? true : false);
            }
            return result;
        }

        /// <summary>
        /// Returns "1" when the ERP order is created or already mapped, and "0" after logging a
        /// failure. Exceptions from the body are caught, logged at level 3 and turned into "0".
        /// </summary>
        public virtual string AddErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order)
        {
            RALDALINOrderLogDal orderLogDal = new RALDALINOrderLogDal();
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                // An existing mapping returns early, so a repeated import does not create a second
                // ERP order through this method.
                var dt = ExistsBill(db, cfg.shopID, order.orderID);
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    return "1";
                }
                // With no ERP config the order is logged at level 2 with a prompt to set up basic
                // information in system settings.
                var erp = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);

                if (erp == null)
                {
                    orderLogDal.addLog(cfg.shopID, JobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0");
                    return "0";
                }
                // The customer mapped from the shop user ID wins; without a mapped BtypeID the ERP
                // config's default BTypeId is used.
                var
                 btypeinfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg.shopID, order.userID);

                string _btypeID;
                if (btypeinfo != null && !string.IsNullOrEmpty(btypeinfo.BtypeID))
                {
                    _btypeID = btypeinfo.BtypeID;
                }
                else
                {
                    _btypeID = erp.BTypeId;
                }
                erp.BTypeId = _btypeID;

                // Keeps only the date part of the creation time, since it is sent as the bill's
                // business date.
                order.createTime = order.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd");
                //传的是系统给的token
                string hbnuser = cfg.ExtInfo?.Find(x => x.KeyWord.ToLower() == EnumAlneRixConfig.AlneRixAPIUrl.ToString().ToLower())?.KeyValue;
                // Each credential is found in ExtInfo by matching the enum name
                // case-insensitively; a missing key or null ExtInfo gives null.
                string hbnpwd = cfg.ExtInfo?.Find(x => x.KeyWord.ToLower() == EnumAlneRixConfig.AlneRixAPPId.ToString().ToLower())?.KeyValue;
                string hbntoken = cfg.ExtInfo?.Find(x => x.KeyWord.ToLower() == EnumAlneRixConfig.AlneRixAPPToken.ToString().ToLower())?.KeyValue;
                // The SDK gets the AlneRixAPIUrl value first, then the AlneRixAPPId value, which
                // is also sent as the request's username next to the token.
                var sdk = new AlneRixSDK(hbnuser, hbnpwd, hbntoken);
                var paramOrder = new ParamAddOrder
                {
                    token = hbntoken,
                    username = hbnpwd
                };
                // Header fields: the chosen customer, a fixed warehouse "01", the shop order ID as
                // source number, and the remark built from the order and config.
                paramOrder.bill = new BillInfo()
                {
                    businessdate = order.createTime, //(业务日期）
                    customerid = _btypeID,//  [客户ID]  非必填
                    salesdept = "", //     [销售部门]  非必填
                    salesuser = "", // 【销售人员】 非必填 
                    storageid = "01",//仓库选项勾选时候必填，不勾选可不填
                    sourceid = order.orderID,//[来源编号]  非必填 
                    remark = OrderImportUtil.GetCommentStr(order, cfg)
                };
                // Each shop line is sent with its skuNo used directly as the ERP goods id; no
                // product mapping is looked up here.
                paramOrder.goodsjson = order.orderItems.Select(i =>
                new GoodsItem
                {
                    goodsid=i.skuNo,//系统标码
                    unitnum = i.qty,//[数量] 必填
                    taxprice = i.price,//[单价]  非必填
                    deliverytype = i.productType,//[交货类型]  非必填 
                    remark = ""//备注
                }).ToList();

                var rst = sdk.AddOrder(paramOrder);
                // A false flag or a blank bill id counts as failure; the SDK message is logged, or
                // a fallback message when it is null.
                if (!rst.flag || string.IsNullOrWhiteSpace(rst.billid))
                {
                    orderLogDal.addLog(cfg.shopID, JobbatchId, order, rst.msg ?? "返回单据编号为空", 2, "0");
                    return "0";
                }

                // The ERP bill was already created at this point; this stores the link between the
                // shop order and rst.billid that ExistsBill later finds.
                if (!new RaldalinOrderDal().addRelation(db, cfg, order, rst.billid))
                {
                    orderLogDal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", 2, "0");
                    return "0";
                }

                // Success is logged at level 1 on the same db connection.
                orderLogDal.addLog(cfg.shopID, JobbatchId, order, "导入订单成功", 1, "", db: db);
                return "1";
            }
            catch (Exception ex)
            {
                orderLogDal.addLog(cfg.shopID, JobbatchId, order, "导入订单引发异常:" + ex.Message, 3, "0");
                return "0";
            }
        }

        /// <summary>
        /// Returns "0" on success, otherwise a message saying the log is missing, the shop order no
        /// longer exists, or the sync failed.
        /// </summary>
        public override string ImportOrderByLog(RaldalinConfig cfg, int logId)
        {
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            var _log = new RALDALINOrderLogDal();
            var logModel = _log.GetModel(db, logId, cfg.shopID);
            if (logModel == null)
            {
                return "日志不存在";
            }
            RaldalinServiceAPI sdk = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            Dictionary<string, string> filters = new Dictionary<string, string>();
            filters["orderID"] = logModel.OrderId;
            // Fetches the order again from the shop API by the logged order ID and imports only
            // the first result.
            var result = sdk.OrderGetAll(filters);
            if (result == null || result.result.orders.Count == 0)
            {
                return "商城订单已不存在";
            }
            // Batch id 0 is used because this runs outside an import job.
            string rst = AddErpOrder(cfg, 0, result.result.orders[0]);
            // An empty result also counts as done, so the log is marked handled.
            if (rst != "1" && rst != "")
            {
                return "同步失败";
            }
            // Sets the log's state to 1 only after the import succeeded.
            _log.UpdateState(db, logId, 1, logModel.OrderId, cfg.shopID.ToString());
            return "0";
        }

        /// <summary>
        /// Returns orders to re-check, combined with UNION ALL.
        /// </summary>
        public override List<RaldalinNewOrder> GetRepairList(IDataBase db, int shopId)
        {
            // The first part takes original orders in the configured import state, updated within
            // the last 10 days, with no mapping to an existing t_sales_order row. The second part
            // takes TRADE_CLOSED orders whose mapped sales order has status 2 and isCancel=0,
            // issync=0.
            string orderState = OrderImportUtil.GetImportOrderState(db, shopId);
            db.AddInParam("shopId", shopId);
            db.AddInParam("orderState", orderState);
            string strSql = @"
            select userCode,orderID,OriginalInfo from raldalin_sys_data.RaldalinOriginalOrder raldalin
            where
            raldalin.shopId=@shopId  and raldalin.OrderState=@orderState and raldalin.BillupdateTime >= DATE_SUB(NOW(), INTERVAL 10 DAY)
            and NOT exists(
            select a.orderID
            from  raldalin_sys_data.RaldalinNewOrder a 
            left join t_sales_order b on a.erpOrderNo=b.id and  a.shopId=@shopId 
            where a.shopId=@shopId   and a.orderID=raldalin.orderID and a.erpOrderNo=b.id
            )
            union all
            select userCode,orderID,OriginalInfo from raldalin_sys_data.RaldalinOriginalOrder raldalin
            where
            raldalin.shopId=@shopId  and raldalin.OrderState='TRADE_CLOSED'
            AND exists(
            select a.orderID
            from  raldalin_sys_data.RaldalinNewOrder a 
            left join t_sales_order b on a.erpOrderNo=b.id and a.shopId=@shopId 
            where a.shopId=@shopId  and b.status=2  and a.orderID=raldalin.orderID and  a.erpOrderNo=b.id
            and a.isCancel=0 and a.issync=0
            )";

            return db.GetEntityList<RaldalinNewOrder>(strSql);
        }

        /// <summary>
        /// Uses the same two-part query as GetRepairList but also returns each row's OrderState.
        /// </summary>
        public override List<RaldalinNewOrder> GetRepairSaleOrderList(IDataBase db, int shopId)
        {
            string orderState = OrderImportUtil.GetImportOrderState(db, shopId);
            db.AddInParam("shopId", shopId);
            db.AddInParam("orderState", orderState);
            string strSql = @"
            select userCode,orderID,OriginalInfo,raldalin.OrderState from raldalin_sys_data.RaldalinOriginalOrder raldalin
            where
            raldalin.shopId=@shopId  and raldalin.OrderState=@orderState and raldalin.BillupdateTime >= DATE_SUB(NOW(), INTERVAL 10 DAY)
            and NOT exists(
            select a.orderID
            from  raldalin_sys_data.RaldalinNewOrder a 
            left join t_sales_order b on a.erpOrderNo=b.id and a.shopId=@shopId
            where a.shopId=@shopId and a.erpOrderNo=b.id and a.orderID=raldalin.orderID 
            )
            union all
            select userCode,orderID,OriginalInfo,raldalin.OrderState from raldalin_sys_data.RaldalinOriginalOrder raldalin
            where
            raldalin.shopId=@shopId  and raldalin.OrderState='TRADE_CLOSED'
            AND exists(
            select a.orderID
            from  raldalin_sys_data.RaldalinNewOrder a 
            left join t_sales_order b on a.erpOrderNo=b.id and a.shopId=@shopId
            where a.shopId=@shopId and b.`status`=2 and a.erpOrderNo=b.id and a.orderID=raldalin.orderID 
            and a.isCancel=0 and a.issync=0
            )";

            // The LEFT JOINs behave as inner joins because the WHERE also requires
            // a.erpOrderNo=b.id.
            return db.GetEntityList<RaldalinNewOrder>(strSql);
        }
    }
}
