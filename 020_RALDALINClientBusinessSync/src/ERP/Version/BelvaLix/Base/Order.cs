/*
 * Pushes online-shop orders and returned orders into the ERP through BaseApi, and asks the ERP for
 * order and return status. The SKUs of each order are looked up in dbo.商品信息 and grouped by
 * OwnerNo, and each group becomes its own ERP document; when there is more than one group, the
 * documents are numbered orderID_1, orderID_2 and so on. ImportOrder runs AddErpOrder for each
 * order, and AddErpOrder calls addByErpAPI for each group; the per-group strings "1", "" and "0"
 * are joined and then folded into one outcome. After a successful push, the group's OwnerNo is
 * stored as stypeId on the local order row, and GetEshopOrderDetailItem later reads it to address
 * the status query. Query parameters are added to the IDataBase before the SQL that uses them is
 * run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.SDK.BelvaLix;
using RALDALIN.Client.Model.APIResult;
using System.Threading;
using RALDALIN.SDK.BelvaLix.Param;
using RALDALIN.SDK.BelvaLix.Enum;
using RALDALIN.Client.Infrastructure;
using RALDALIN.SDK.BelvaLix.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.SDK;

namespace RALDALIN.Client.Business.Sync.ERP.Version.BelvaLix.Base
{
    /// <summary>
    /// Implements Interface.IOrder. Order, return and cancel pushes are grouped by OwnerNo; the
    /// status reads are driven by rows already stored in the local tables.
    /// </summary>
    public class Order : Interface.IOrder
    {
        /// <summary>
        /// Holds the most recently built ERP client. Each push replaces it with a new BaseApi made
        /// for that group's organisation code, so it never carries one organisation's parameters
        /// into another call.
        /// </summary>
        protected IBaseApi _iBaseApi;

        /// <summary>
        /// 获取需要撤销的订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageCurrent"></param> 
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetCancelList(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> param, int pageSize, int pageCurrent, 
            out int rowCount, out int pageCount)
        {
            // The out values must be assigned before return; GetResultToTable overwrites both with
            // the real counts.
            rowCount = 1;
            pageCount=1;
            // Pages over RaldalinNewOrder rows flagged isCancel=1 for this shop, newest update
            // first. The message column is returned under the name Erpdraft.
            db.AddSelect(@" RaldalinNewOrder ", "");
            db.ColumnNames = "orderID,erpOrderNo,issync,finalFee,dlyfee,message as Erpdraft ";
            db.AddInWhere("isCancel", "1");
            db.AddInWhere("shopId", cfg.shopID.ToString());
            db.PageSize = pageSize;
            db.SortColumnNames = " updateTime desc";
            // pageCurrent picks the page and db.PageSize sets its size, so page 2 with size 20
            // covers rows 21 to 40 of the sorted set.
            return  db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinNewOrder>();
           
        }

        public override PageResult<List<RaldalinNewOrder>> GetCancelList(IDataBase db, QueryPageParam query)
        {
            // A missing query and a shopId of zero or less both raise ArgumentNullException, so an
            // unscoped cancel list is never returned.
            if (query == null||query.shopId<=0) { throw new ArgumentNullException("query"); }
            int rowCount;
            int pageCount;
            db.AddSelect(@" RaldalinNewOrder ", "");
            db.ColumnNames = "orderID,erpOrderNo,issync,finalFee,dlyfee,message as Erpdraft ";
            db.AddInWhere("a.isCancel", "1");
            db.AddInWhere("a.shopId", query.shopId.ToString());
            // A blank or whitespace keyword adds no orderID filter, so every cancelled order of
            // the shop is paged.
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                db.AddInWhere("a.orderID", query.keyword);
            }
            db.PageSize = query.pageSize;
            db.SortColumnNames = "a.updateTime desc";
            var list = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinNewOrder>();
            // Wraps the page together with the row and page counts that GetResultToTable reported.
            return new PageResult <List<RaldalinNewOrder>>() { 
                 data=list,
                  pageCount=pageCount,
                  pageSize=query.pageSize,
                   rowCount=rowCount
            };
        }


        /// <summary>
        /// 获取撤销单中订单的商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public override DataTable GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId,string erpOrder)
        {
            // The local order is found by its ERP order number, which carries the _n suffix when
            // the order was split by organisation.
            db.AddInParam("erpOrder", erpOrder);
            DataRow dr = db.GetDataRow("select top 1 * from RaldalinNewOrder where erpOrderNo=@erpOrder");
            // No local row for that ERP number gives null, and no ERP call is made.
            if (dr == null) return null;
            // stypeId was written by UpdateStypeId after the order was pushed, so it names the
            // organisation that holds this ERP document.
            var stypeId = dr["stypeId"].ToString();
            OrderStatesRequest sturt = new OrderStatesRequest();
            sturt.CorporateInstitutions = stypeId;
            sturt.OnlineSalesOrderNumber = erpOrder;
            // Asks the ERP for the state of this document, using the organisation parameters built
            // from cfg.ExtInfo and stypeId.
            OrderStatusResult statusResult = new BaseApi(new ParameterInformation(cfg?.ExtInfo, (stypeId))).BasePush<OrderStatesRequest, OrderStatusResult>(sturt, InterfaceType.网上销售订单状态.ToString(), cfg.shopID.ToString());
            // Items are returned only when the call succeeded, the code is Success, and the state
            // is 已审核 or 已出库. Any other state, or a failed call, gives null.
            bool issuccess = statusResult.Success && statusResult.Code == CodeEnum.Success && (statusResult.State == OrderState.已审核.ToString() || statusResult.State == OrderState.已出库.ToString());
            if (!issuccess)
            {
                return null;
            }
            else
            {
                // Returns qty and itemID of every line of the shop order. The lines are chosen by
                // orderId and shopID, not by organisation.
                string sql = @"
                        select  c.qty,c.itemID
                        from RaldalinNewOrderItems c 
                        where orderID=@orderId  and shopId=@shopID
                        ";
                db.AddInParam("shopID", cfg.shopID);
                db.AddInParam("orderId", orderId);
                return db.GetDataTable(sql);
            }
        }

        /// <summary>
        /// 获取未同步的订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {
            // The cutoff is local time as text, compared with NextSyncTime inside the SQL.
            string syncTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // Selects orders not yet synced and not cancelled whose failure count is below 6, so
            // an order is retried after at most five failures and only once NextSyncTime has
            // passed. storageID is fixed at 0, and rows come newest id first.
            string sql = string.Format(@" select orderID,erpOrderNo,issync,stypeId,
                            0 as storageID
                            from RaldalinNewOrder a  
                            where a.issync=0  and a.isCancel=0  and a.shopId={0}
                            and a.faileCount<6 and a.NextSyncTime<='{1}' 
                            order by a.id desc", shopId, syncTime);
            return db.GetEntityList<RaldalinNewOrder>(sql);
        }

        /// <summary>
        /// 导入订单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="orders"></param>
        /// <returns></returns>
        public override ImportOrderResult ImportOrder(RaldalinConfig cfg, int JobbatchId, List<OrderIndexResult> orders)
        {
            // Starts every counter at zero, so a null or empty list returns a result with no
            // counts.
            ImportOrderResult importOrderResult = new ImportOrderResult() { successCount = 0, failCount = 0 };
            if (orders == null || orders.Count == 0)
            {
                return importOrderResult;
            }
            // AddErpOrder is handed to MutexHelper, which runs it keyed on the order ID.
            MutexHelperAction callBall = AddErpOrder;
            for (int i = 0, length = orders.Count; i < length; i++)
            {
                // Each order gets its own config clone, so changes made while one order is pushed
                // do not reach the next.
                RaldalinConfig cfgClone = (RaldalinConfig)cfg.Clone();
                string result = MutexHelper.GetMutexExec(orders[i].orderID, callBall, cfgClone, JobbatchId, orders[i]);
                // Folds the joined per-group results. "11" becomes "1", while "10" and "0" stay
                // failures. An order whose groups all returned "" stays "", and "1" followed by ""
                // is "1". A null result stays null and counts as a failure.
                if (!string.IsNullOrEmpty(result) && result.Trim('1') == "") result = "1";
                switch (result)
                {
                    // An order counts as a success only when every unit's push returned "1". For a
                    // two-unit order that is "11", which is treated as "1" before this switch.
                    case "1":
                        importOrderResult.successCount++;
                        break;
                    // An empty result means every group was already in RALDALINOrderLog, or the
                    // order had no SKU found in dbo.商品信息, so nothing was pushed.
                    case "":
                        importOrderResult.existCount++;
                        break;
                    default:
                        importOrderResult.failCount++;
                        break;
                }
                // Already-existing orders are reported to callEvent as successes, the same as
                // newly pushed ones.
                bool isSuccess = result == "1" || result == "";
                callEvent(cfgClone, orders[i], isSuccess);
            }
            return importOrderResult;
        }
        public override string ImportOrderByLog(RaldalinConfig cfg, int logId)
        {
            // Re-imports one order named by a log entry: the log is loaded, the order is fetched
            // again from the shop API, and AddErpOrder is rerun.
            IDataBase idb = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RALDALINOrderLogDal bll = new RALDALINOrderLogDal();
            RALDALINOrderLog model = bll.GetModel(idb, logId, cfg.shopID);
            if (model == null)
            {
                // Returns a message string on failure and "0" on success.
                return "日志不存在";
            }

            RaldalinServiceAPI apiBig = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            Dictionary<string, string> param = new Dictionary<string, string>();
            param["orderID"] = model.OrderId;
            // The order is requested by orderID, with timeType set to "2".
            param["timeType"] = "2";
            CoreAPIResult<OrdersListResult> oListResult = apiBig.OrderGetAll(param);
            // This branch is taken when there is no response, the code is non-zero, or no orders
            // came back. callEvent is still raised with false when the code failed but orders were
            // returned.
            if (oListResult == null || oListResult.code != 0 || oListResult.result.orders.Count == 0)
            {
                if (oListResult != null && oListResult.result != null && oListResult.result.orders != null && oListResult.result.orders.Count > 0)
                {
                    callEvent(cfg, oListResult.result.orders[0], false);
                }
                return "商城订单已不存在";
            }

            //取出该订单时， 更新按该订单处理的次数
            string out_ = AddErpOrder(cfg, 0, oListResult.result.orders[0]);
            // Any character other than "1" in the joined result fails the retry. An empty result
            // passes the check.
            if (out_.Trim('1') != "")
            {
                callEvent(cfg, oListResult.result.orders[0], false);
                return "同步失败";
            }

            // The log is marked as handled only after every push returned "1" or empty. Other
            // results leave the log open so it can be retried again.
            bll.UpdateState(idb, logId, 1, model.OrderId, cfg.shopID.ToString());
            callEvent(cfg, oListResult.result.orders[0], true);
            return "0";

        }

        
        /// <summary>
        /// Pushes returned orders into the ERP, one ERP return per OwnerNo group, and records the
        /// batch totals.
        /// </summary>
        public override string ImportReturnedOrder(RaldalinConfig raldalinConfig, int JobbatchId, List<returnedOrderListResult> returnedOrders)
        {
            int inserted = 0;
            RaldalinReturnedOrderDal raldalinReturnedOrderDal = new RaldalinReturnedOrderDal();
            // Loads the customer relations for every userID in the batch in one query. A userID
            // that cannot be parsed is written as 0.
            string sql = "SELECT EcShopStoreID,EcShopStoreNo FROM RaldalinCustomerRelations WHERE shopId=" + raldalinConfig.shopID.ToString()
                                                  + " and EcShopStoreID IN(" + string.Join(",", returnedOrders.Select(x => x.userID.ToInt32IfNull(0))) + ")";
            IDataBase db = DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
            var customerList = db.GetDataTable(sql).ToList<RaldalinCustomerRelations>();
            foreach (returnedOrderListResult order in returnedOrders)
            {
                // A returned order whose user has no customer relation is skipped without a log
                // entry, and it is counted as failed in the batch totals.
                var customer = customerList.FirstOrDefault(x => x.EcShopStoreID == order.userID.ToInt32IfNull());
                if (customer != null)
                {
                    order.userCode = customer.EcShopStoreNo;
                    //订单明细查询接口
                    string skuno = AddInParams(db, "skuNo", (from x in order.returnedItems  select x.skuNo).ToList());
                    string selectProductCode = @"select 编号 as ErpProductNo,名称 as skuName ,
                                     公司机构编号 as OwnerNo,CONVERT(varchar(500), 公司机构) as OwnerName 
                                    from dbo.商品信息 
                                where 编号 in(" + skuno + ");";
                    List<RaldalinProductRelations> selectProductCodeList = db.GetEntityList<RaldalinProductRelations>(selectProductCode);
                    //接口订单分组事宜机构分组
                    IEnumerable<IGrouping<string, RaldalinProductRelations>> selectProductCodeListGroup = selectProductCodeList.GroupBy(x => x.OwnerNo);
                    int i = 1;
                    //组装企m订单对象
                    foreach (var group in selectProductCodeListGroup)
                    {
                        //开启事务
                        db.BeginTransaction();
                        var skus = selectProductCodeList.FindAll(x => x.OwnerNo == group.Key.ToString());
                        var details = GetJKReturnOrderDetailParam(db, order, skus, raldalinConfig.shopID);
                        

                        ParameterInformation parameterInformation = new ParameterInformation(raldalinConfig?.ExtInfo, group.Key);
                        var param = new ReturnOrderRequest
                        {
                            BusinessNumber = order.userCode,
                            CorporateInstitutions = parameterInformation.CorporateInstitutions,
                            OnlineSalesOrderNumber = selectProductCodeListGroup.Count() > 1 ? order.orderID + "_" + i.ToString() : order.orderID,
                            MerchantName = order.userName,
                            ReturnRemarks = (order.description),
                            Details = details,                     
                            ReceivingAddressNumber = "",
                            ReceivingAddressName =""
                        };
                        // The counter moves on for every group, whatever the push result, so the
                        // suffixes stay in step with the group order.
                        i++;

                        //执行推送方法
                        _iBaseApi = new BaseApi(parameterInformation);
                        var result = _iBaseApi.PushReturnOrder(param, raldalinConfig.shopID.ToString());

                        var logger = LogHelper.GetLogger();
                        logger.Caption = InterfaceType.网上销售退货.ToString();
                        logger.Content.AppendNewLine("推送基本参数:" + parameterInformation.GetJsonByObj() + "推送业务参数:" + param.GetJsonByObj() + "接收json数据：" + result.GetJsonByObj());
                        logger.WriteLog();

                        switch (result.Code)
                        {
                            case CodeEnum.Success:
                                //增加退货单日志表和数据
                                if (!raldalinReturnedOrderDal.AddReturned(db, raldalinConfig.shopID, order,""))
                                {
                                    db.RollbackTransaction();
                                    raldalinReturnedOrderDal.AddReturnedLog(raldalinConfig.shopID, JobbatchId, order, "导入退货单记录临时表出错", 6);
                                }
                                else
                                {
                                    // inserted counts successful groups, not returned orders.
                                    inserted++;
                                    raldalinReturnedOrderDal.AddReturnedLog(raldalinConfig.shopID, JobbatchId, order, "导入退货单成功", 1);
                                    db.CommitTransaction();
                                }
                                break;
                            // A duplicate record is rolled back and logged with state 6, the same
                            // as any other failure.
                            case CodeEnum.记录重复:
                                db.RollbackTransaction();
                                raldalinReturnedOrderDal.AddReturnedLog(raldalinConfig.shopID, JobbatchId, order, result.Message, 6);
                                break;
                            default:
                                db.RollbackTransaction();
                                raldalinReturnedOrderDal.AddReturnedLog(raldalinConfig.shopID, JobbatchId, order, result.Message, 6);
                                break;
                        }
                        // Runs after the transaction has been committed or rolled back, and for
                        // every result, storing the group's OwnerNo on the row matched by that ERP
                        // return number.
                        UpdateReturnedOrderStypeId(db, param.OnlineSalesOrderNumber, group.Key, raldalinConfig.shopID);
                    }


                }
            }
            // The failure count is the batch size minus the successful groups. For 3 returns with
            // 2 successful groups, this gives 2 inserted and 1 failed.
            raldalinReturnedOrderDal.UpdateJobBatch(db, JobbatchId, inserted, returnedOrders.Count - inserted, raldalinConfig.shopID);
            // Always returns "1"; per-return outcomes are only in the log and the batch totals.
            return "1";
        }

        /// <summary>
        /// 追加接口定义
        /// 通过退货单号查询退货单状态
        /// </summary>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public override List<RaldalinReturnedOrder> SyncReturnedOrderStatus(RaldalinConfig cfg)
        {
            List<RaldalinReturnedOrder> returnedOrderResult = new List<RaldalinReturnedOrder>();
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            // Picks the returned orders of this shop whose return log has status '1', which is the
            // state AddReturnedLog writes for a successful import.
            string sql = @" select * from RaldalinNewReturnedOrder a left join RaldalinReturnedOrderLog p on p.ReturnedOrderId=a.returnedOrderID and p.ErpReturnedOrderId=a.erpReturnedOrderID
				 and a.shopID=p.shopID where p.status='1' and a.shopID=@shopId and p.shopID=@shopId";
            db.AddInParam("shopId", cfg.shopID);
            List<RaldalinReturnedOrder> orderList = db.GetEntityList<RaldalinReturnedOrder>(sql);
            // Returns null, not an empty list, when there is nothing to check.
            if (orderList == null || orderList.Count == 0) return null;
            ParameterInformation parameterInformation = null;
            
            
            foreach (RaldalinReturnedOrder order in orderList)
            {
                // Each return is checked through the organisation stored in its stypeId, which
                // UpdateReturnedOrderStypeId set after the push.
                parameterInformation = new ParameterInformation(cfg?.ExtInfo, order.stypeId);
                _iBaseApi = new BaseApi(parameterInformation);
                var result = _iBaseApi.BasePush<ReturnOrderStateRequest, OrderStatusResult>(new ReturnOrderStateRequest { CorporateInstitutions = parameterInformation.CorporateInstitutions, OnlineSalesOrderNumber = order.orderID }, InterfaceType.网上销售订单退货状态.ToString(), cfg.shopID.ToString());
                if (result.Success && result.Code == CodeEnum.Success)
                {
                    // Only returns in state 已审核 are handed back to the caller.
                    if (result.State == ReturnOrderState.已审核.ToString()) returnedOrderResult.Add(order);
                }
                if (result.Success && result.Code == CodeEnum.Success)
                {
                    // A return in state 已取消 is not returned; instead ",已取消" is appended to its
                    // description.
                    if (result.State == ReturnOrderState.已取消.ToString()) db.ExecSQL("UPDATE RaldalinNewReturnedOrder SET description=CONVERT(varchar,description)+'," + ReturnOrderState.已取消.ToString() + "' WHERE  shopId=" + cfg.shopID.ToString() + " AND returnedOrderID='" + order.ID.ToString() + "'");
                }
            }
            return returnedOrderResult;
        }

         /// <summary>
        /// 根据日期查询订单每个组织的订单数
        /// </summary>
        /// <param name="db"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public override Dictionary<string, int> GetAllOrderCountByDateTime(IDataBase db, DateTime start, DateTime end)
        {
            // Returns an empty dictionary, whatever the dates.
            return new Dictionary<string, int>();
        }
        #region protected function

        /// <summary>
        /// 同步订单到ERP
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public virtual string AddErpOrder(RaldalinConfig cfg, int jobbatchId, OrderIndexResult order)
        {
            // Passes an empty ERP order number to the four-argument overload.
            return AddErpOrder(cfg, jobbatchId, order, "");
        }


        /// <summary>
        /// 添加erp 订单
        /// </summary>
        /// <param name="cfg">店铺配置信息</param>
        /// <param name="jobbatchId">批量处理id</param>
        /// <param name="order">订单实体</param>
        /// <param name="ErpOrderNo">erp订单单据编号可空</param>
        /// <returns></returns>
        public virtual string AddErpOrder(RaldalinConfig cfg, int jobbatchId, OrderIndexResult order, string ErpOrderNo)
        {
            RALDALINOrderLogDal logbll = new RALDALINOrderLogDal();
            IDataBase idb = DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                // The shop user is mapped to an ERP customer. Without one, the order is logged
                // with state 2 and returns "0" before any push.
                BtypeInfo raldalinCustomer = SyncFactory.GetCustomer(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(idb, cfg.shopID, order.userID);//通过shopUserId 获取 erp客商编号
                if (raldalinCustomer == null)
                {
                    logbll.addLog(cfg.shopID, jobbatchId, order, "未找到客商编号", 2);
                    return "0";
                }
                order.userCode = raldalinCustomer.BUserCode;

                //订单明细查询接口
                string skuno = AddInParams(idb, "skuNo", (from x in order.orderItems select x.skuNo).ToList());
                string selectProductCode = @"select 编号 as ErpProductNo,名称 as skuName ,
                                     公司机构编号 as OwnerNo,CONVERT(varchar(500), 公司机构) as OwnerName 
                                    from dbo.商品信息 
                                where 编号 in(" + skuno + ");";
                List<RaldalinProductRelations> selectProductCodeList = idb.GetEntityList<RaldalinProductRelations>(selectProductCode);
                //接口订单分组事宜机构分组
                IEnumerable<IGrouping<string, RaldalinProductRelations>> selectProductCodeListGroup = selectProductCodeList.GroupBy(x => x.OwnerNo);
                string outResult = "";
                int i = 1;
                //组装企mERP对象
                foreach (var group in selectProductCodeListGroup)
                {
                    var skus = selectProductCodeList.FindAll(x => x.OwnerNo == group.Key.ToString());
                    var details = GetJKOrderDetailParam(order, skus);
                    // The suffix is added only when there is more than one group, so an order with
                    // one owner keeps its plain orderID.
                    string OnlineSalesOrderNumber = selectProductCodeListGroup.Count() > 1 ? order.orderID + "_" + i.ToString() : order.orderID;
                    // Appends one character per group: "1" pushed, "" already logged, "0" failed.
                    // Two owners that both succeed give "11".
                    outResult = outResult + addByErpAPI(idb, OnlineSalesOrderNumber, group.Key.ToString(), cfg, jobbatchId, raldalinCustomer, order, details, i);
                    i = i + 1;
                }
                return outResult;

            }
            catch (Exception ex)
            {
                // Any exception is logged with state 2, and the whole order reports "0", even if
                // earlier groups were already pushed.
                logbll.addLog(cfg.shopID, jobbatchId, order, ex.Message, 2);
                return "0";
            }


        }

        /// <summary>
        /// 使用蚂蚁接口添加订单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public string addByErpAPI(IDataBase db, string OnlineSalesOrderNumber, string orgCode, RaldalinConfig cfg, int jobbatchId, BtypeInfo raldalinCustomer, OrderIndexResult order, List<OrderDetailRequest> details, int index)
        {
            RALDALINOrderLogDal qlbll = new RALDALINOrderLogDal();
            try
            {
                // Builds the ERP sale for one organisation group. The address fields are sent
                // empty.
                var  param = new OrderRequest
                {
                    BusinessNumber = order.userCode,
                    OnlineSalesOrderNumber = OnlineSalesOrderNumber,
                    MerchantName = order.userName,
                    Remarks = OrderImportUtil.GetCommentStr(order, cfg, 1000),
                    Details = details,
                    ReceivingAddressNumber = "",
                    ReceivingAddressName = "",
                    CorporateInstitutions = orgCode
                };


                // The ERP number of this group is checked in RALDALINOrderLog. A hit returns "" so
                // the same document is not pushed twice.
                string sql = "SELECT * FROM RALDALINOrderLog WHERE  ErpOrderId=@ErpOrderId";
                db.AddInParam("ErpOrderId", OnlineSalesOrderNumber);
                //检查线上订单号是否重复
                if (db.HasData(sql))
                {
                    return "";
                }
                ParameterInformation parameterInformation = new ParameterInformation(cfg?.ExtInfo, orgCode);
                _iBaseApi = new BaseApi(parameterInformation);
                // The client is rebuilt for this organisation just before the push.
                var result = _iBaseApi.PushOrder(param, cfg.shopID.ToString());

                // Each push is logged with the organisation parameters, the request and the raw
                // response.
                var logger = LogHelper.GetLogger();
                logger.Caption = InterfaceType.网上销售订单.ToString();
                logger.Content.AppendNewLine("推送基本参数:" + parameterInformation.GetJsonByObj() + "推送业务参数:" + param.GetJsonByObj() + "接收json数据：" + result.GetJsonByObj());
                logger.WriteLog();

                switch (result.Code)
                {
                    case CodeEnum.Success:
                        // isMore is true from the second group on, so only the first group's
                        // relation is written as the main one.
                        bool isMore = index > 1;
                        // When the relation row cannot be written, the group counts as failed
                        // ("0") and no stypeId is stored, even though the ERP accepted the push.
                        if (!new RaldalinOrderDal().addRelation(db, cfg, order, OnlineSalesOrderNumber, isMore, 0, "-", 0))
                        {
                            qlbll.addLog(cfg.shopID, jobbatchId, order, result.Message, 2, "0");
                            return "0";
                        }
                        // Stores the organisation code on the local row, so later status calls in
                        // GetEshopOrderDetailItem are addressed to this organisation.
                        UpdateStypeId(db, OnlineSalesOrderNumber, orgCode, cfg.shopID);
                        qlbll.addLog(cfg.shopID, jobbatchId, order, "导入订单成功", 1, OnlineSalesOrderNumber, db);
                        break;

                    // A duplicate reply is logged with state 3; other failures use state 2. Both
                    // return "0".
                    case CodeEnum.记录重复:
                        db.RollbackTransaction();
                        qlbll.addLog(cfg.shopID, jobbatchId, order, result.Message, 3, "0");
                        return "0";

                    default:
                        db.RollbackTransaction();
                        qlbll.addLog(cfg.shopID, jobbatchId, order, result.Message, 2, "0");
                        return "0";
                }
                return "1";
            }
            catch (Exception ex)
            {
                qlbll.addLog(cfg.shopID, jobbatchId, order, ex.Message, 2, "0");
                return "0";
            }
        }
        /// <summary>
        /// Matches on ErpOrderNo and shopId, so only the row of this group's suffixed number gets
        /// the organisation code.
        /// </summary>
        void UpdateStypeId(IDataBase db, string erpOrderNo, string orgId, int shopId)
        {
            db.AddInParam("orgId", orgId);
            db.AddInParam("ErpOrderNo", erpOrderNo);
            db.AddInParam("shopId", shopId);
            db.ExecSQL(@"update  RaldalinNewOrder set stypeId=@orgId where ErpOrderNo=@ErpOrderNo and shopId=@shopId ");
        }

        /// <summary>
        /// Same as UpdateStypeId, but for RaldalinNewReturnedOrder keyed by erpReturnedOrderID.
        /// </summary>
        void UpdateReturnedOrderStypeId(IDataBase db, string erpOrderNo, string orgId, int shopId)
        {
            db.AddInParam("orgId", orgId);
            db.AddInParam("erpReturnedOrderID", erpOrderNo);
            db.AddInParam("shopId", shopId);
            db.ExecSQL(@"update  RaldalinNewReturnedOrder set stypeId=@orgId where erpReturnedOrderID=@erpReturnedOrderID and shopId=@shopId ");
        }
        
        /// <summary>
        /// 将获取的订单信息转成ERP接口所需要的参数格式
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        protected List<OrderDetailRequest> GetJKOrderDetailParam(OrderIndexResult order, List<RaldalinProductRelations> skus)
        {
            // Maps the shop's order lines into ERP lines, but only for the SKUs in the given
            // group.
            List<OrderDetailRequest> res = new List<OrderDetailRequest>();
            foreach (OrderDetailResult orderItem in order.orderItems)
            {
                // Lines whose SKU belongs to another owner are skipped here, so each group's
                // request holds only its own lines.
                if (skus.Find(x => x.ErpProductNo == orderItem.skuNo) == null)
                {
                    continue;
                }
                res.Add(new OrderDetailRequest()
                {
                    OnlineSalesLineNumber = orderItem.orderItemID.ToInt32IfNull(0),
                    GoodNumber = orderItem.skuNo,
                    GoodsName = orderItem.skuName,
                    SalesPrice = orderItem.cost.ToDecimalIfNull(),
                    Number = orderItem.qty.ToDecimalIfNull(),
                    Price = orderItem.total.ToDecimalIfNull()
                });
            }
            return res;
        }


        /// <summary>
        /// 将获取的退货单信息转成ERP接口所需要的参数格式
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        protected List<ReturnOrderDetailRequest> GetJKReturnOrderDetailParam(IDataBase db, returnedOrderListResult order, List<RaldalinProductRelations> skus, int shopID)
        {
            // Maps returned lines into ERP return lines, using line numbers taken from the stored
            // sale.
            List<ReturnOrderDetailRequest> res = new List<ReturnOrderDetailRequest>();

            db.AddInParam("orderId", order.orderID);
            db.AddInParam("shopId", shopID);
            // Joins the stored order lines with the product relations to get each line's shop SKU,
            // matched by order and shop, so the returned SKU can be traced back to the original
            // line ID.
            List<RaldalinNewOrderItems> itemIDlist = db.GetEntityList<RaldalinNewOrderItems>("SELECT b.EcshopSkuno as productNo,a.productName,a.itemID FROM RaldalinNewOrderItems a inner join RaldalinProductRelations b on a.productNo=b.EcShopProductID and a.shopId=b.shopId "
                                                                                    +"  WHERE a.OrderId=@orderId and a.shopId=@shopId");//itemID是订单明细的id


            foreach (returnedItemsResult orderItem in order.returnedItems)
            {
                // Returned SKUs not in this owner group are left for the group they belong to.
                if (skus.Find(x => x.ErpProductNo == orderItem.skuNo) == null)
                {
                    continue;
                }
                // Find returns null when no order line matches this SKU, and the line number is
                // then sent as 0.
                var orderLine = itemIDlist.Find(p => p.productNo == orderItem.skuNo);
                int itemID = orderLine == null ? 0 : orderLine.itemID.ToInt32IfNull(0);
                res.Add(new ReturnOrderDetailRequest()
                {
                    OnlineSalesLineNumber = itemID,
                    GoodNumber = orderItem.skuNo,
                    GoodsName = orderItem.skuName,
                    ReturnPrice = orderItem.returnedPrice.ToDecimalIfNull(),
                    ReturnNumber = orderItem.returnedQty.ToDecimalIfNull(),
                    RefundAmount = orderItem.returnedTotal.ToDecimalIfNull()
                });
            }
            return res;
        }
        #endregion

        public override List<RaldalinNewOrder> GetRepairList(IDataBase db, int shopId)
        {
            // The import state is read from the shop's settings and bound as @orderState, not
            // written into the SQL text.
            string userStateValue = OrderImportUtil.GetImportOrderState(db, shopId);
            // The first half finds original orders in the import state that have no
            // RaldalinNewOrder row yet. The second half finds TRADE_CLOSED orders whose local row
            // is still unsynced and not cancelled.
            string sql = string.Format(@"
             select userCode,orderID,OriginalInfo from RaldalinOriginalOrder raldalin
             where
             raldalin.shopId={0}  and raldalin.OrderState=@orderState
             and NOT exists(
             select a.orderID
             from  RaldalinNewOrder a 
             where a.shopId={2}  and a.orderID=raldalin.orderID 
             )
             union all
             select userCode,orderID,OriginalInfo from RaldalinOriginalOrder raldalin
             where
             raldalin.shopId={3}  and raldalin.OrderState='TRADE_CLOSED'
             AND exists(
             select a.orderID
             from RaldalinNewOrder a 
             where a.shopId={4} and a.orderID=raldalin.orderID 
             and a.isCancel=0 and a.issync=0
             )", shopId, userStateValue, shopId, shopId, shopId);
            db.AddInParam("orderState", userStateValue);
            return db.GetEntityList<RaldalinNewOrder>(sql);
        }

        /// <summary>
        /// 删除erp订单【已经作废】
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            //查询该订单包含商品的公司机构
            List<string> selectSkuList = (from x in order.orderItems select x.skuNo).ToList();
            // Looks up the owners of the order's SKUs the same way the import does, so the cancel
            // numbers match the pushed numbers.
            string selectSkuCode = @"select 编号 as ErpProductNo,名称 as skuName ,公司机构编号 as OwnerNo,CONVERT(varchar(500), 公司机构) as OwnerID 
                                    from dbo.商品信息 
                                where 编号 in(" + AddInParams(db, "skuNo", selectSkuList) + ");";
            List<RaldalinProductRelations> selectSkucodeList = db.GetEntityList<RaldalinProductRelations>(selectSkuCode);
            RaldalinNewOrder orderModel = new RaldalinNewOrder();
            // With no products found, the order is marked cancelled with a message, and no ERP
            // call is made.
            if (selectSkucodeList.Count() > 0)
            {
                int i = 1;
                IEnumerable<IGrouping<string, RaldalinProductRelations>> selectSkuCodeListGroup = selectSkucodeList.GroupBy(x => x.OwnerNo);
                foreach (var group in selectSkuCodeListGroup)
                {
                    #region 调用作废订单的接口
                    OrderStatesRequest request = new OrderStatesRequest();
                    // The numbering follows the import, so order X with two owners cancels X_1 and
                    // then X_2.
                    string onlineSalesOrderNumber = selectSkuCodeListGroup.Count() > 1 ? order.orderID + "_" + i.ToString() : order.orderID;
                    request.OnlineSalesOrderNumber = onlineSalesOrderNumber;
                    request.CorporateInstitutions = group.Key;
                    ParameterInformation parameterInformation = new ParameterInformation(cfg?.ExtInfo, group.Key);
                    _iBaseApi = new BaseApi(parameterInformation);
                    var result = _iBaseApi.CancelOrder(request, cfg.shopID.ToString());
                    string type = InterfaceType.网上销售订单取消.ToString();
                    string message = type + "  ---- 推送基本参数: " + request.GetJsonByObj() + " ; 接收json数据：" + result.GetJsonByObj();
                    // The log is written on a pool thread, so this call returns before the log is
                    // saved.
                    writeLog(message);
                    switch (result.Code)
                    {
                        case CodeEnum.Success:
                            orderModel.orderID = order.orderID;
                            orderModel.shopID = cfg.shopID;
                            orderModel.message = result.Message;
                            // Each successful group writes the cancel record with the ERP reply
                            // message.
                            new RaldalinOrderDal().UpdateCancel(db, orderModel);
                            i = i + 1;
                            break;
                        default:

                            // The first failed group rolls back and stops, so later groups are not
                            // cancelled.
                            db.RollbackTransaction();
                            return false;
                    }
                    #endregion
                }
                // Returns false once every group has been cancelled, as do both other branches.
                return false;
            }
            else
            {
                orderModel.orderID = order.orderID;
                orderModel.shopID = cfg.shopID;
                orderModel.message = "没有查找到相关商品";
                new RaldalinOrderDal().UpdateCancel(db, orderModel);
                return false;
            }
        }

        public override List<RaldalinNewOrder> GetExistsOrder(IDataBase db, int shopId, List<string> orderIds)
        {
            // Binds each order ID as @orderId0, @orderId1 and so on, and selects the ones that
            // already have a local row.
            string orders = AddInParams(db, "orderId", orderIds);
            string sql = string.Format(@"select a.orderID,a.erpOrderNo 
                            from RaldalinNewOrder a 
                            where a.orderID in ({0}) and a.shopID='{1}';",
                                    orders, shopId);
            return db.GetDataTable(sql).ToEntitiyList<RaldalinNewOrder>();
        }
       
        private static string AddInParams(IDataBase db, string prefix, IEnumerable<string> values)
        {
            List<string> names = new List<string>();
            int n = 0;
            foreach (string value in values)
            {
                string name = prefix + n++;
                db.AddInParam(name, value);
                names.Add("@" + name);
            }
            return string.Join(",", names);
        }

        protected void writeLog(string str)
        {
            // Writing on a pool thread means messages may be saved out of order, after the caller
            // has moved on.
            ThreadPool.QueueUserWorkItem(delegate(object state)
            {
                var logger = LogHelper.GetLogger();
                logger.Caption = str;
                logger.WriteLog();
            });
        }

        /// <summary>
        /// 当审核订单如果detail节点为空是否报错 true 报错 false 不报错
        /// </summary>
        public override bool OrderDeliverCheckDetailIsNull { get { return false; } }
    }
}
