/*
 * Writes marketplace orders into the ERP database as stock bills and reads their state back for
 * the sync jobs. ImportOrder passes each order through MutexHelper to addErpOrder. Inside one
 * transaction, addErpOrder resolves the ERP settings and customer, writes the ICStockBill header
 * through addOrderIndex, writes the ICStockBillEntry lines through addOrderDetail and
 * addOrderDetailDlyFee, and records the relation between mall order and bill. It rolls back at the
 * first failed step. Stock in ICInventory is lowered once the entries exist, and delErpOrder
 * raises it again before deleting a draft bill. The query methods join the raldalin_sys_data
 * tables to ICStockBill to list cancelled, unsynced, existing or repairable orders, staging
 * parameters on the shared IDataBase before each statement.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.SDK;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeK3.V141
{
    /// <summary>
    /// 销售出库(构建单据)
    /// </summary>
    public class Order : IOrder
    {
        /// <summary>
        /// 单据类型
        /// </summary>
        public const string FTranType = "21";

        /// <summary>
        /// 单据状态
        /// </summary>
        public const int FStatus = 0;

        /// <summary>
        /// 销售方式,默认有一个内销
        /// </summary>
        public const int FSaleStyle = 101;

        /// <summary>
        /// 营销方式
        /// </summary>
        public const int FMarketingStyle = 12530;

        /// <summary>
        /// 计划模式，按订单
        /// </summary>
        public const int FPlanMode = 14036;

        /// <summary>
        /// 启用检验
        /// </summary>
        public const int FChkPassItemY = 1058;

        #region 获取取消订单列表
        /// <summary>
        /// 获取已取消订单列表
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="query">查询过滤条件</param>
        /// <returns>返回取消订单的行</returns>
        public override PageResult<List<RaldalinNewOrder>> GetCancelList(IDataBase db, QueryPageParam query)
        {
            // A null query or a shop id of zero or below is rejected before any filter is staged
            // on db.
            if (query == null || query.shopId <= 0)
                throw new ArgumentNullException("query");
            // The left join keeps cancelled orders whose ERP bill is gone. For those rows
            // b.FStatus is null, so Erpdraft comes back null rather than 0 or 1.
            db.AddSelect(@"raldalin_sys_data..RaldalinNewOrder a 
                            left join ICStockBill b on a.erpOrderNo = b.FBillNo", "");
            // Erpdraft is 1 for a bill at status 0 (abs(0-1)=1) and 0 for a bill at status 1
            // (abs(1-1)=0).
            db.ColumnNames = "a.orderID,a.erpOrderNo,a.issync,a.finalFee,a.dlyfee,abs(b.FStatus-1) as Erpdraft ";
            db.AddInWhere("a.isCancel", "1");
            db.AddInWhere("a.shopId", query.shopId.ToString());
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                db.AddInWhere("a.orderID", query.keyword);
            }
            db.PageSize = query.pageSize;
            db.SortColumnNames = "a.updateTime desc";
            int total = 0, pagecount = 0;
            // The page index comes from the query. The total row count and page count come back
            // through the out parameters and are copied into the result together with the page
            // size.
            DataTable dt = db.GetResultToTable(query.pageIndex, out total, out pagecount);
            List<RaldalinNewOrder> list = dt.ToEntitiyList<RaldalinNewOrder>();
            return new PageResult<List<RaldalinNewOrder>>() { data = list, pageCount = pagecount, pageSize = query.pageSize, rowCount = total };
        }
        #endregion

        #region 获取同步取消订单数据
        /// <summary>
        /// 获取同步取消订单数据
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="cfg">系统设置</param>
        public override DataTable GetSyncOrderCancelAllList(IDataBase db, RaldalinConfig cfg)
        {
            // Lists open (isCancel=0) orders of this shop whose bill is still at FStatus 0.
            // Because the where clause requires b.FStatus=0, draft is 1 on every row, and only
            // orders that have a bill are returned. FInterId identifies the bill's rows in
            // ICStockBill and ICStockBillEntry.
            string sql = @"select a.orderID,a.erpOrderNo,issync,abs(b.FStatus-1) as draft,b.FInterId
                            from raldalin_sys_data..RaldalinNewOrder a
                            left join ICStockBill b on a.erpOrderNo = b.FBillNo
                            where  a.isCancel = 0 and b.FStatus=0  and a.shopId = '" + cfg.shopID + "'";
            db.AddInWhere("b.FTranType", FTranType);
            return db.GetDataTable(sql);
        }
        #endregion

        #region 删除ERP单据
        /// <summary>
        /// 删除ERP单据
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="cfg">系统设置</param>
        /// <param name="order">订单</param>
        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            // Returns one row per distinct warehouse found on the bill's entries, so a bill
            // drawing from two warehouses gives two rows with the same FInterId. Only an open
            // order of this shop with a bill of this type at status 0 matches.
            string sql = $@"select distinct a.orderID,a.erpOrderNo,a.issync,abs(b.FStatus-1) as draft,b.FInterId,c.FDCStockID
                            from raldalin_sys_data..RaldalinNewOrder a
                            inner join ICStockBill b on a.erpOrderNo = b.FBillNo
                            inner join ICStockBillEntry c on b.FInterID=c.FInterID
                            where a.shopId={cfg.shopID} and b.FTranType={FTranType} and a.isCancel=0 and b.FStatus=0 and a.orderID=@a_orderID";
            db.AddInParam("a_orderID", order.orderID);
            DataTable dtStock = db.GetDataTable(sql);
            // No row means there is no draft bill of this type for the order. The method returns
            // true in that case without touching the ERP tables.
            DataRow dr = dtStock == null || dtStock.Rows.Count == 0 ? null : dtStock.Rows[0];
            if (dr == null)
                return true;  //没有找到该订单
            var draft = dr["draft"].ToInt32IfNull(0);
            // Because the query requires FStatus=0, every row it returns has draft 1; the check
            // keeps the delete limited to draft bills.
            if (draft == 1)
            {
                int FInterId = dr["FInterId"].ToInt32IfNull(0);
                // Every warehouse that appears on the bill's entries is restored.
                foreach (DataRow stockRow in dtStock.Rows)
                {
                    int FDCStockID = stockRow["FDCStockID"].ToInt32IfNull(0);
                    // Stock is restored before the entries are deleted because UpdateStockQty
                    // reads the quantities by joining ICStockBillEntry. If the rows were deleted
                    // first, the join would find nothing and no stock would come back.
                    UpdateStockQty(db, FInterId, FDCStockID, true);
                }
                //代表是草稿
                sql = $@"delete from ICStockBillEntry where FInterId={FInterId};
                        delete from ICStockBill where FInterId={FInterId};";
                // Entries are deleted before their header in a single batch; both statements use
                // the FInterId read above.
                db.ExecSQL(sql);
            }
            return true;
        }
        #endregion

        #region 获取ERP订单详细表原始数据
        /// <summary>
        /// 获取ERP订单详细表原始数据
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="cfg">系统设置</param>
        /// <param name="orderId">商城订单编号</param>
        /// <param name="erpOrder">Erp订单编号</param>
        public override DataTable GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            // Builds two result sets. The first holds the ERP entries of bills with this number
            // and type past status 0 (FStatus>0), limited to products mapped to a mall SKU of this
            // shop whose mall order line still has erpQty below qty. The where condition
            // b.FItemID=q.ErpProductID drops rows that have no mapping, so both left joins behave
            // as inner joins.
            string sql = string.Format(@"select 
                            a.FItemID as PtypeId,
                            a.FQty as Qty,
                            0 AS IsGift,
                            b.FItemID as Pid,
                            q.EcShopSkuID,
                            q.OwnerID,
                            0 as itemID
                        from ICStockBillEntry a
                        left join t_ICItem b on a.FItemID=b.FItemID
                        left join {0}RaldalinProductRelations q on b.FItemID=q.ErpProductID  and q.shopID=@shopID
                        where  b.FItemID=q.ErpProductID  and 
                        a.FInterId in(
                        select FInterId from ICStockBIll where FBillNo=@erpBillcode and FStatus>{1} and FTranType={2}
                        )
                        and  q.EcShopSkuID  in(select  goodsID  from  {3}RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID);",
                "raldalin_sys_data..", 0, FTranType, "raldalin_sys_data..");
            // The second result set is the matching mall order lines themselves, returned in a
            // fixed order by itemID and then goodsType.
            sql += @" select * from  raldalin_sys_data..RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID order BY itemID asc,goodsType asc;";
            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            DataSet ds = db.GetDataSet(sql);
            // Tables[0] and Tables[1] follow the order of the two statements above.
            // OrderCallBackUtil receives both and builds the returned item table.
            return OrderCallBackUtil.GetOrderItems(new OrderCallBackParam() { ErpDt = ds.Tables[0], ecdt = ds.Tables[1] });
        }
        #endregion

        #region 获取已存在的商城订单
        /// <summary>
        /// 获取已存在的商城订单
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="shopId">平台</param>
        /// <param name="orderIds">订单编号</param>
        public override List<RaldalinNewOrder> GetExistsOrder(IDataBase db, int shopId, List<string> orderIds)
        {
            // ToJoinSqlString turns the id list into the text that goes inside the IN clause
            // below.
            string sql = orderIds.ToJoinSqlString();
            // Because of the inner join, an order counts as existing only while a bill with its
            // erpOrderNo is present in ICStockBill, whatever that bill's type or status.
            sql = string.Format(@"select a.orderID,a.erpOrderNo 
                            from {0}RaldalinNewOrder a 
                            INNER JOIN ICStockBIll b on a.erpOrderNo=b.FBillNo
                            where a.orderID in ({1}) and a.shopID={2};", "raldalin_sys_data..", sql, shopId);
            return db.GetDataTable(sql).ToEntitiyList<RaldalinNewOrder>();
        }
        #endregion

        #region 获取未同步的ERPBillcode列表
        /// <summary>
        /// 获取未同步的ERPBillcode列表
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="shopId">平台id</param>
        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {
            // Returns one row per distinct order and warehouse for orders that are unsynced and
            // not cancelled and whose bill has reached FStatus 1. Entries with FDCStockID 0 are
            // left out, and the newest id comes first. The warehouse is returned as storageID.
            string sql = string.Format(@"select distinct id,orderID,erpOrderNo,issync,c.FDCStockID as storageID
                        from {0}RaldalinNewOrder a 
                        inner join ICStockBIll b on a.erpOrderNo=b.FBillNo
                        inner join ICStockBillEntry c on b.FInterID=c.FInterID
                        where a.shopId={1} and a.issync=0 and a.isCancel=0 and b.FStatus=1 and c.FDCStockID<>0
                        order by id desc", "raldalin_sys_data..", shopId);
            return db.GetEntityList<RaldalinNewOrder>(sql);
        }
        #endregion

        #region 导入订单
        /// <summary>
        /// 导入订单
        /// </summary>
        /// <param name="cfg">系统设置</param>
        /// <param name="orders">订单列表</param>
        public override ImportOrderResult ImportOrder(RaldalinConfig cfg, int JobbatchId, List<OrderIndexResult> orders)
        {
            // The counters start at zero, so an empty or null order list returns a result with all
            // counts at zero.
            ImportOrderResult result = new ImportOrderResult();
            result.successCount = 0;
            result.failCount = 0;
            if (orders == null || orders.Count == 0)
                return result;
            int len = orders.Count;
            for (int i = 0; i < len; i++)
            {
                // Each order works on its own clone of cfg. The same clone is later passed to
                // callEvent for that order.
                RaldalinConfig cfgClone = (RaldalinConfig)cfg.Clone();
                MutexHelperAction mutex = addErpOrder;
                // MutexHelper receives the order id as its key together with addErpOrder and its
                // arguments, and returns a status string. Following addErpOrder's codes, "1"
                // counts as success, "" as a bill that already exists, and any other value as a
                // failure.
                string importState = MutexHelper.GetMutexExec(orders[i].orderID, mutex, cfgClone, JobbatchId, orders[i]);
                switch (importState)
                {
                    case "1":
                        {
                            result.successCount++;
                            break;
                        }
                    case "":
                        {
                            result.existCount++;
                            break;
                        }
                    default:
                        {
                            result.failCount++;
                            break;
                        }
                }
                // callEvent only receives a success flag, so an order that already existed is
                // reported the same way as one that failed.
                callEvent(cfgClone, orders[i], importState == "1");
            }
            return result;
        }
        #endregion

        #region 处理订单备注长度
        /// <summary>
        /// 处理订单备注长度
        /// </summary>
        /// <param name="comment">备注</param>
        /// <param name="length">长度，k3需要255</param>
        public virtual string SubOrderCommentLength(string comment, int length)
        {
            // Trims by byte count in the system default encoding, not by characters. If the
            // comment is longer than length bytes, the first length bytes are decoded and the last
            // character is dropped, because the cut can split a multi-byte character. For example,
            // a 300-byte comment with length 255 is decoded from 255 bytes and then shortened by
            // one character. A null comment makes GetByteCount throw.
            string resstr = System.Text.Encoding.Default.GetByteCount(comment) > length ? System.Text.Encoding.Default.GetString(System.Text.Encoding.Default.GetBytes(comment), 0, length) : comment;
            if (System.Text.Encoding.Default.GetByteCount(comment) <= length)
            {
                return resstr;
            }
            else
            {
                return resstr.Substring(0, resstr.Length - 1);
            }
        }
        #endregion

        #region 添加erp订单
        /// <summary>
        /// 添加erp订单
        /// </summary>
        /// <param name="cfg">系统设置</param>
        /// <param name="order">订单详情</param>
        public virtual string addErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order)
        {
            // Passes an empty bill number, so addOrderIndex derives the number from the order id
            // and shop.
            return addErpOrder(cfg, JobbatchId, order, "");
        }

        /// <summary>
        /// 根据日志导入订单
        /// </summary>
        /// <param name="cfg">系统设置</param>
        /// <param name="logId">日志Id</param>
        public override string ImportOrderByLog(RaldalinConfig cfg, int logId)
        {
            // Re-imports the single order named by a log entry. The order is fetched again from
            // the mall API by its id and passed to addErpOrder with job batch 0. Unlike
            // addErpOrder, this method returns "0" on success; every other return value is message
            // text.
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RALDALINOrderLogDal qctlogdal = new RALDALINOrderLogDal();
            RALDALINOrderLog model = qctlogdal.GetModel(db, logId, cfg.shopID);
            if (model == null)
            {
                return "日志不存在";
            }

            RaldalinServiceAPI api = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            Dictionary<string, string> param = new Dictionary<string, string>();
            param["orderID"] = model.OrderId;
            CoreAPIResult<OrdersListResult> response = api.OrderGetAll(param);
            // An empty order list in the API response means the mall no longer has this order.
            if (response == null || response.result.orders.Count == 0)
            {
                return "商城订单已不存在";
            }
            string importState = addErpOrder(cfg, 0, response.result.orders[0]);
            // An order already present in the ERP ("") counts as handled, just like a fresh
            // import.
            if (importState != "1" && importState != "")
            {
                return "导入失败";
            }
            // The log is set to state 1 only after the import succeeded or found the bill already
            // there.
            qctlogdal.UpdateState(db, logId, 1, model.OrderId, cfg.shopID.ToString());
            return "0";
        }

        /// <summary>
        /// 导入波次订单
        /// </summary>
        /// <param name="cfg">系统设置</param>
        /// <param name="order">订单</param>
        public override ImportOrderResult ImportWaveOrder(RaldalinConfig cfg, OrderIndexResult order)
        {
            ImportOrderResult result = new ImportOrderResult();
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RaldalinOrderDal raldalinOrderDal = new RaldalinOrderDal();
            // The current relation count for this order id becomes a suffix, so repeated wave
            // imports of the same order get different bill numbers. For example, order A with 2
            // existing relations is numbered from getErpNumber("A_2", shop).
            int cnt = raldalinOrderDal.Count(db, cfg.shopID, order.orderID);
            string erpOrderNo = OrderImportUtil.getErpNumber(string.Concat(order.orderID, "_", cnt), cfg.shopID);
            // The explicit number replaces the default derived number in addOrderIndex and is also
            // the number addRelation records.
            string importState = addErpOrder(cfg, 0, order, erpOrderNo);
            result = new ImportOrderResult();
            switch (importState)
            {
                case "1":
                    {
                        result.successCount++;
                        break;
                    }
                case "":
                    {
                        result.existCount++;
                        break;
                    }
                default:
                    {
                        result.failCount++;
                        break;
                    }
            }
            return result;
        }

        /// <summary>
        /// 添加erp订单
        /// </summary>
        /// <param name="cfg">系统设置</param>
        /// <param name="order">订单详情</param>
        /// <param name="JobbatchId">批次</param>
        /// <param name="ErpOrderNo">指定单号</param>
        public virtual string addErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order, string ErpOrderNo)
        {
            // Every step from the settings lookup to addRelation runs in one transaction on db.
            // Each failure path rolls back first and then writes its log without db. The success
            // log is written through db before the commit, so it is part of the transaction.
            // Return codes are "1" for imported, "" for a bill that already exists, and "0" for
            // failure.
            RALDALINOrderLogDal qctlogdal = new RALDALINOrderLogDal();
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            //事务
            try
            {
                db.BeginTransaction();
                // cfgApi supplies this shop's ERP settings and the mapping from buyer to customer.
                IConfig cfgApi = SyncFactory.GetConfig(cfg.shopID.ToString());
                //获取基础配置
                RaldalinConfigErp erpcfg = cfgApi.GetErpType(db, cfg);
                // When the ERP settings are missing, an existing bill still returns "" without a
                // log entry; otherwise the settings error is logged and the import fails. This
                // check uses the number derived from the order id, not ErpOrderNo.
                if (erpcfg == null)
                {
                    //判断单据是否存在，如不存在才写日志
                    string erpOredeNumer = OrderImportUtil.getErpNumber(order.orderID, cfg.shopID);
                    DataTable dt = ExistsBill(db, erpOredeNumer, FTranType);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        db.RollbackTransaction();
                        return "";
                    }
                    db.RollbackTransaction();
                    qctlogdal.addLog(cfg.shopID, JobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0");
                    return "0";
                }
                //根据买家昵称获取往来单位
                BtypeInfo bTypeInfo = cfgApi.GetErpBtypeByEcShopUserId(db, cfg.shopID, order.userID);
                // If the buyer's userID maps to a customer with a non-empty BtypeID, that
                // customer's Brec becomes the customer. Otherwise the configured default BTypeId
                // is kept.
                string btypeid = bTypeInfo == null || string.IsNullOrEmpty(bTypeInfo.BtypeID) ? erpcfg.BTypeId : bTypeInfo.Brec.ToString();
                erpcfg.BTypeId = btypeid;
                // The employee is resolved after the customer has been set on erpcfg. Both values
                // then feed the header that addOrderIndex writes.
                erpcfg.ETypeId = OrderImportUtil.GetEtypeID(db, erpcfg, bTypeInfo, cfg, order);
                //添加订单
                int indexId = addOrderIndex(db, cfg, erpcfg, order, ErpOrderNo);
                // -1 from addOrderIndex means a bill with this number and type already exists. It
                // is returned as "" with no log entry.
                if (indexId == -1)
                {
                    db.RollbackTransaction();
                    return "";
                }
                // Any other value below 1 is treated as a failed header insert.
                if (indexId < 1)
                {
                    db.RollbackTransaction();
                    qctlogdal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", 2, "0");
                    return "0";
                }
                //添加订单明细
                string checkinOrder = addOrderDetail(db, cfg, erpcfg, indexId, order.orderItems, order.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(checkinOrder))
                {
                    db.RollbackTransaction();
                    qctlogdal.addLog(cfg.shopID, JobbatchId, order, checkinOrder, 2, "0");
                    return "0";
                }
                checkinOrder = addOrderDetailDlyFee(db, cfg, erpcfg, indexId, order, order.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(checkinOrder))
                {
                    db.RollbackTransaction();
                    qctlogdal.addLog(cfg.shopID, JobbatchId, order, checkinOrder, 2, "0");
                    return "0";
                }
                // The link between the mall order and the bill is recorded inside the transaction,
                // so a failure here also removes the bill.
                if (!new RaldalinOrderDal().addRelation(db, cfg.shopID, order, ErpOrderNo))
                {
                    db.RollbackTransaction();
                    qctlogdal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", 2, "0");
                    return "0";
                }
                qctlogdal.addLog(cfg.shopID, JobbatchId, order, "导入订单成功", 1, ErpOrderNo, db);
                db.CommitTransaction();
                return "1";
            }
            catch (Exception ex)
            {
                // An exception rolls back and is logged with the value 3, which only this path
                // uses. Execution then falls through to return "0".
                db.RollbackTransaction();
                qctlogdal.addLog(cfg.shopID, JobbatchId, order, "导入订单引发异常:" + ex.Message, 3, "0");
            }
            finally
            {
                // DestroyTransaction runs on every path, whether the transaction was committed or
                // rolled back.
                db.DestroyTransaction();
            }
            return "0";
        }
        #endregion

        #region 验证数据是否已导入
        /// <summary>
        /// 验证数据是否已导入
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="billCode">订单编号</param>
        /// <param name="billType">单据类型</param>
        public virtual DataTable ExistsBill(IDataBase db, string billCode, string billType)
        {
            // Bill number and type are passed as parameters. Bills with an FCancellation value
            // other than 0 are not counted as existing.
            db.AddInParam("billcode", billCode);
            db.AddInParam("BillType", billType);
            return db.GetDataTable("select FInterID,FTranType,FBillNo from ICStockBIll where FBillNo=@billcode and FTranType=@BillType and FCancellation=0");
        }
        #endregion

        #region 添加订单主表记录
        /// <summary>
        /// 添加订单主表记录
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="cfg">系统设置</param>
        /// <param name="index">订单</param>
        /// <param name="ErpOrderNo">指定单号</param>
        /// <returns>订单主表Id</returns>
        public virtual int addOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, string ErpOrderNo = "")
        {
            // An explicitly given number takes priority; otherwise the number is derived from the
            // order id and shop.
            string erpOredeNumer = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                erpOredeNumer = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);
            }
            // The duplicate check runs before a key is taken, so a repeated import uses no
            // FInterID and returns -1.
            DataTable dt = ExistsBill(db, erpOredeNumer, FTranType);
            if (dt != null && dt.Rows.Count > 0)
            {
                return -1;
            }
            // FInterID comes from the GetICMaxNum procedure. GetPKeyNoByProc clears db's
            // parameters afterwards, so the insert below starts with an empty parameter list.
            int FInterID = GetPKeyNoByProc(db);
            string sql = @"INSERT INTO [ICStockBill]
                                                       (
                                                        [FBrNo]
                                                       ,[FInterID]
                                                       ,[FTranType]
                                                       ,[FDate]
                                                       ,[FBillNo]
                                                       ,[FDeptID]
                                                       ,[FEmpID]
                                                       ,[FSupplyID]
                                                       ,[FFManagerID]
                                                       ,[FSManagerID]
                                                       ,[FBillerID]
                                                       ,[FSaleStyle]
                                                       ,[FROB]
                                                       ,[FStatus]
                                                       ,[FUpStockWhenSave]
                                                       ,[FMarketingStyle]
                                                       ,[FExplanation]
                                                       ,[FSettleDate]
                                                       ,[FsourceType]
                                                       ,[FCod]
                                                       ,[FReceiveMan]
                                                       ,[FConsigneeAdd]
                                                       ,[FISUpLoad]
                                                       ,[FReceiverMobile]
                                                ) VALUES  (	 
                                                        @FBrNo
                                                       ,@FInterID
                                                       ,@FTranType
                                                       ,@FDate
                                                       ,@FBillNo
                                                       ,@FDeptID
                                                       ,@FEmpID
                                                       ,@FSupplyID
                                                       ,@FFManagerID
                                                       ,@FSManagerID
                                                       ,@FBillerID
                                                       ,@FSaleStyle
                                                       ,@FROB
                                                       ,@FStatus
                                                       ,@FUpStockWhenSave
                                                       ,@FMarketingStyle
                                                       ,@FExplanation
                                                       ,@FSettleDate
                                                       ,@FsourceType
                                                       ,@FCod
                                                       ,@FReceiveMan
                                                       ,@FConsigneeAdd
                                                       ,@FISUpLoad
                                                       ,@FReceiverMobile
                                                    );";
            db.AddInParam("FBrNo", "0");
            db.AddInParam("FInterID", FInterID);
            db.AddInParam("FTranType", FTranType);
            // FDate and FSettleDate both take the order's creation date as a date only.
            db.AddInParam("FDate", index.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd"));
            db.AddInParam("FBillNo", erpOredeNumer);
            // Department, employee and customer come from erpcfg as adjusted in addErpOrder. The
            // employee id fills FEmpID and both manager columns.
            db.AddInParam("FDeptID", erpcfg.DTypeId);
            db.AddInParam("FEmpID", erpcfg.ETypeId);
            db.AddInParam("FSupplyID", erpcfg.BTypeId);
            db.AddInParam("FFManagerID", erpcfg.ETypeId);
            db.AddInParam("FSManagerID", erpcfg.ETypeId);
            db.AddInParam("FBillerID", 16394);
            db.AddInParam("FSaleStyle", FSaleStyle);
            db.AddInParam("FROB", 1);
            db.AddInParam("FStatus", FStatus);
            db.AddInParam("FUpStockWhenSave", 1);
            db.AddInParam("FMarketingStyle", FMarketingStyle);
            // OrderImportUtil builds the header text from the order and config, with 255 as the
            // length limit.
            string txtComment = OrderImportUtil.GetCommentStr(index, cfg, 255);
            db.AddInParam("FExplanation", txtComment);
            db.AddInParam("FSettleDate", index.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd"));
            db.AddInParam("FsourceType", 37521);
            db.AddInParam("FCod", "否");
            // Recipient name, address and mobile are copied from the order.
            db.AddInParam("FReceiveMan", index.addName);
            db.AddInParam("FConsigneeAdd", index.addAddr);
            db.AddInParam("FISUpLoad", 1059);
            db.AddInParam("FReceiverMobile", index.addMobile);
            db.ExecSQL(sql);
            return FInterID;
        }
        #endregion

        #region 利用更新订单接口获取订单表主键id
        /// <summary>
        /// 利用更新订单接口获取订单表主键id
        /// </summary>
        /// <param name="db">数据库连接</param>
        public virtual int GetPKeyNoByProc(IDataBase db)
        {
            // FInterID is an in/out string parameter of size 1000 that the procedure fills. It is
            // read back as int, and the parameter list is then cleared so the next statement on db
            // does not inherit TableName or FInterID.
            db.AddInParam("TableName", "ICStockBill");
            db.AddInOutParam("FInterID", DbType.String, 1000, "");
            db.AddReturnParam();
            db.ExecProc("GetICMaxNum");
            int iRet = db.GetOutParamValue<int>("FInterID");
            db.ClearParam();
            return iRet;
        }
        #endregion

        /// <summary>
        /// addOrderDetail and addOrderDetailDlyFee both use this statement, so each must stage
        /// every one of these parameters before each execution.
        /// </summary>
        protected virtual string GetOrderDetailSql()
        {
            return @"INSERT INTO  [ICStockBillEntry] (
                                                     [FBrNo]
                                                    ,[FInterID]
                                                    ,[FEntryID]
                                                    ,[FItemID]
                                                    ,[FQty]
                                                    ,[FPrice]
                                                    ,[FBatchNo]
                                                    ,[FAmount]
                                                    ,[FNote]
                                                    ,[FUnitID]
                                                    ,[FAuxPrice]
                                                    ,[FAuxQty]
                                                    ,[FPlanPrice]
                                                    ,[FAuxPlanPrice]
                                                    ,[FConsignPrice]
                                                    ,[FConsignAmount]
                                                    ,[FPlanAmount]
                                                    ,[FDCStockID]
                                                    ,[FPlanMode]
                                                    ,[FChkPassItem]
                                            ) VALUES ( 
                                                     @FBrNo
                                                    ,@FInterID
                                                    ,@FEntryID
                                                    ,@FItemID
                                                    ,@FQty
                                                    ,@FPrice
                                                    ,@FBatchNo
                                                    ,@FAmount
                                                    ,@FNote
                                                    ,@FUnitID
                                                    ,@FAuxPrice
                                                    ,@FAuxQty
                                                    ,@FPlanPrice
                                                    ,@FAuxPlanPrice
                                                    ,@FConsignPrice
                                                    ,@FConsignAmount
                                                    ,@FPlanAmount
                                                    ,@FDCStockID
                                                    ,@FPlanMode
                                                    ,@FChkPassItem
                                            )";
        }

        #region 添加订单明细
        /// <summary>
        /// 添加订单明细
        /// </summary>
        /// <param name="cfg">系统设置</param>
        /// <param name="indexId">订单主表id</param>
        /// <param name="details">订单明细</param>
        public virtual string addOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<OrderDetailResult> details, DateTime BillDate)
        {
            // Loads the warehouse and product mappings for all lines first, then writes one entry
            // per line with FEntryID i+1. It stops at the first unmapped product or failed insert.
            // Stock is reduced only after every line has been inserted, once for each distinct
            // warehouse.
            RaldalinDal raldalinDal = new RaldalinDal();
            string sql = GetOrderDetailSql();
            List<RaldalinStorageRelations> list = OrderImportUtil.GetKTypeList(db, cfg, details);
            PtypeQuery pq = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details);
            List<int> stockIds = new List<int>();
            int length = details.Count;
            for (int i = 0; i < length; i++)
            {
                OrderDetailResult detail = details[i];
                // Quotes in the SKU are escaped so the value stays one literal inside the
                // DataTable filter expression.
                DataTable tpt = pq.ptype.FilterDataTable("EcShopSkuID='" + EscapeFilterValue(detail.skuId) + "'");
                string pid = tpt == null || tpt.Rows.Count == 0 ? "" : tpt.Rows[0]["prec"].ToString();
                // An empty prec, "-1" and "-2" all count as unmapped. The returned message makes
                // addErpOrder roll back the lines already written.
                if (string.IsNullOrEmpty(pid) || pid == "-1" || pid == "-2")
                    return "商品：【" + detail.skuName + "】未设置商品对应关系";
                // The unit is looked up by prec in the product units table. If the filter returns
                // no table, drUnit is null and FUnitID is staged as null.
                DataRow drUnit = pq.ptypeUnits.FilterDataTable("prec='" + EscapeFilterValue(pid) + "'")?.Rows[0];
                db.AddInParam("FBrNo", "0");
                db.AddInParam("FInterID", indexId);
                db.AddInParam("FEntryID", i + 1);
                db.AddInParam("FItemID", pid);
                // The sale price and line total go into the consign columns. FPrice, FAmount and
                // the plan price columns are written as 0.
                db.AddInParam("FConsignPrice", detail.price);
                db.AddInParam("FConsignAmount", detail.total);
                db.AddInParam("FQty", detail.qty);
                db.AddInParam("FPrice", 0);
                db.AddInParam("FAmount", 0);
                db.AddInParam("FBatchNo", "");
                db.AddInParam("FNote", "");
                db.AddInParam("FUnitID", drUnit?["UnitID"]);
                db.AddInParam("FAuxPrice", 0);
                db.AddInParam("FAuxQty", detail.qty);
                db.AddInParam("FPlanPrice", 0);
                db.AddInParam("FPlanAmount", 0);
                db.AddInParam("FAuxPlanPrice", 0);
                // Each line's warehouse is resolved from its StorageId through the loaded mappings
                // and the ERP settings.
                string storage = OrderImportUtil.GetKType(cfg, erpcfg, list, details[i].StorageId);
                db.AddInParam("FDCStockID", storage);
                db.AddInParam("FPlanMode", FPlanMode);
                db.AddInParam("FChkPassItem", FChkPassItemY);
                if (!db.ExecSQL(sql))
                    return "导入订单明细失败【" + detail.skuName + "】";
                // Warehouse ids are collected without repeats; for example, lines in stock 5, 5
                // and 7 give [5, 7]. One UpdateStockQty call per warehouse covers all of that
                // warehouse's entries in a single statement.
                int stockId = storage.ToInt32IfNullOrEmpty(0);
                if (!stockIds.Contains(stockId))
                    stockIds.Add(stockId);
            }
            foreach (int updateStockId in stockIds)
                UpdateStockQty(db, indexId, updateStockId, false);
            return "";
        }

        /// <summary>
        /// 转义DataTable筛选表达式中的字符串值
        /// </summary>
        private static string EscapeFilterValue(object value)
        {
            // Doubling single quotes is how DataTable filter expressions escape them.
            // Convert.ToString turns a null object into an empty string.
            return Convert.ToString(value).Replace("'", "''");
        }
        #endregion

        #region 添加订单明细运费
        /// <summary>
        /// 添加订单明细运费
        /// </summary>
        /// <param name="cfg">系统设置</param>
        /// <param name="indexId">主表Id</param>
        public virtual string addOrderDetailDlyFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult index, DateTime BillDate)
        {
            // Freight is added only when a freight product is configured and the fee is above 0.
            // In every other case "" means success with no extra line.
            decimal dlyFee = index.dlyFee.ToDecimalIfNull(0);
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec) || dlyFee <= 0)
            {
                return "";
            }
            string sql = GetOrderDetailSql();
            string itemid = cfg.extCfg.dlyFeePrec;
            string unit = GetCurrentPtypeUnitID(db, itemid);
            db.AddInParam("FBrNo", "0");
            db.AddInParam("FInterID", indexId);
            // The freight entry id follows the product lines; for example, 3 items give the
            // freight line entry 4.
            db.AddInParam("FEntryID", index.orderItems.Count + 1);
            db.AddInParam("FItemID", itemid);
            db.AddInParam("FConsignPrice", dlyFee);
            db.AddInParam("FConsignAmount", dlyFee);
            db.AddInParam("FQty", 1);
            db.AddInParam("FPrice", 0);
            db.AddInParam("FAmount", 0);
            db.AddInParam("FBatchNo", "");
            db.AddInParam("FNote", "");
            db.AddInParam("FUnitID", unit);
            db.AddInParam("FAuxPrice", 0);
            db.AddInParam("FAuxQty", 1);
            db.AddInParam("FPlanPrice", 0);
            db.AddInParam("FPlanAmount", 0);
            db.AddInParam("FAuxPlanPrice", 0);
            // Freight uses the default warehouse from erpcfg and is not part of the stock update,
            // which addOrderDetail has already run.
            db.AddInParam("FDCStockID", erpcfg.KTypeId);

            db.AddInParam("FPlanMode", FPlanMode);
            db.AddInParam("FChkPassItem", FChkPassItemY);
            if (!db.ExecSQL(sql))
                return "导入订单明细运费失败";
            return "";
        }
        #endregion

        #region 获取最近的商品ID对应的单位
        /// <summary>
        /// 获取最近的商品ID对应的单位（商城必须要有）
        /// </summary>
        /// <param name="db">数据库</param>
        public virtual string GetCurrentPtypeUnitID(IDataBase db, string ptypeid)
        {
            // Reads the item's FUnitID from t_ICItem by FItemID and returns it through GetString.
            db.AddInParam("ptypeid", ptypeid);
            string sql = @"select 
                                p.FUnitID
                            from t_ICItem p
                            where p.FItemID=@ptypeid";
            return db.GetString(sql);
        }
        #endregion

        #region 修改库存
        /// <summary>
        /// 修改库存
        /// </summary>
        /// <param name="isAdd">是否是增加,如果是删除订单传入true</param>
        public virtual void UpdateStockQty(IDataBase db, int indexId, int stockID, bool isAdd)
        {
            // Changes ICInventory for each item on the bill's entries in the given warehouse. The
            // entry quantity is subtracted on import and added back on delete; for example, entry
            // qty 3 turns inventory 10 into 7, and a later delete brings it back to 10. Only
            // inventory rows in that same warehouse change, and the entries must still exist when
            // this runs.
            string sql = string.Format(@"update ICInventory
                        set FQty=a.FQty{0}b.FQty
                        from ICInventory a
                        inner join ICStockBillEntry b on a.FItemID=b.FItemID
                        where a.FStockID={1} and b.FDCStockID={1} and b.FInterID={2}", isAdd ? "+" : "-", stockID, indexId);
            db.ExecSQL(sql);
        }
        #endregion

        #region 查询已缓存中的订单
        /// <summary>
        /// 查询已缓存中的订单
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="shopId">平台id</param>
        public override List<RaldalinNewOrder> GetRepairList(IDataBase db, int shopId)
        {
            // The first part returns cached original orders in the shop's import state that have
            // no relation to an existing ICStockBill number, which means they are not imported
            // yet. The second part returns TRADE_CLOSED orders that still have an open, unsynced
            // relation to a bill at FStatus 0.
            string OrderState = OrderImportUtil.GetImportOrderState(db, shopId);
            string sql = string.Format(@"
             select userCode,orderID,OriginalInfo from {0}RaldalinOriginalOrder raldalin
             where
             raldalin.shopId={1}  and raldalin.OrderState='{2}'
             and NOT exists(
             select a.orderID
             from {3}RaldalinNewOrder a 
             left join ICStockBill b on a.erpOrderNo=b.FBillno and  a.shopId={4} 
             where a.shopId={5}  and a.orderID=raldalin.orderID and a.erpOrderNo=b.FBillno
             )
             union all
             select userCode,orderID,OriginalInfo from {0}RaldalinOriginalOrder raldalin
             where
             raldalin.shopId={1}  and raldalin.OrderState='TRADE_CLOSED'
             AND exists(
             select a.orderID
             from {3}RaldalinNewOrder a 
             left join ICStockBill b on a.erpOrderNo=b.FBillno and a.shopId={4}
             where a.shopId={5} and b.FStatus={6}  and a.orderID=raldalin.orderID and a.erpOrderNo=b.FBillno
             and a.isCancel=0 and a.issync=0
             )
", "raldalin_sys_data..", shopId, OrderState, "raldalin_sys_data..", shopId, shopId, 0);
            return db.GetEntityList<RaldalinNewOrder>(sql);
        }

        /// <summary>
        /// 查询已缓存中的销售订单
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="shopId">平台id</param>
        public override List<RaldalinNewOrder> GetRepairSaleOrderList(IDataBase db, int shopId)
        {
            // Same two-part selection as GetRepairList, but checked against SEOrder bill numbers,
            // and the closed-order part has no bill status condition.
            string OrderState = OrderImportUtil.GetImportOrderState(db, shopId);
            string sql = string.Format(@"
             select userCode,orderID,OriginalInfo from {0}RaldalinOriginalOrder raldalin
             where
             raldalin.shopId={1}  and raldalin.OrderState='{2}'
             and NOT exists(
             select a.orderID
             from  {3}RaldalinNewOrder a 
             left join SEOrder b on (a.erpOrderNo=b.FBillNo) and a.shopId={4}
             where a.shopId={5} and a.erpOrderNo=b.FBillNo and a.orderID=raldalin.orderID 
             )
             union all
             select userCode,orderID,OriginalInfo from {0}RaldalinOriginalOrder raldalin
             where
             raldalin.shopId={1}  and raldalin.OrderState='TRADE_CLOSED'
             AND exists(
             select a.orderID
             from  {3}RaldalinNewOrder a 
             left join SEOrder b on (a.erpOrderNo=b.FBillNo) and a.shopId={4}
             where a.shopId={5} and a.erpOrderNo=b.FBillNo and a.orderID=raldalin.orderID 
             and a.isCancel=0 and a.issync=0
             )
", "raldalin_sys_data..", shopId, OrderState, "raldalin_sys_data..", shopId, shopId);
            return db.GetEntityList<RaldalinNewOrder>(sql);
        }
        #endregion

        /// <summary>
        /// 获取时间内单据总数
        /// </summary>
        /// <param name="start">开始时间</param>
        /// <param name="end">结束时间</param>
        public override Dictionary<string, int> GetAllOrderCountByDateTime(IDataBase db,DateTime start, DateTime end)
        {
            // Counts ICStockBill rows per month within the date range, skipping bills linked to a
            // mall order. CONVERT style 23 gives yyyy-mm-dd text, and varchar(7) keeps only the
            // year and month, so all days of one month share a key.
            string sql = "select CONVERT(varchar(7),FDate, 23) as [date],count(1) as [count] " +
                            "from ICStockBill a" +
                            " where FDate >= '" + start.ToString("yyyy-MM-dd") + "' and FDate <= '" + end.ToString("yyyy-MM-dd") + "'" +
                            " and not exists (select 1 from raldalin_sys_data..RaldalinNewOrder where a.FBillNo=erpOrderNo)" +
                            " group by CONVERT(varchar(7),FDate, 23);";

            // Each row becomes an entry keyed by its month text, and the grouping ensures each
            // month appears only once.
            return  db.GetDataTable(sql).ToDictionary(k => k["date"].ToString(),
                                                        v => v["count"].ToInt32IfNull(0));
        }
    }
}
