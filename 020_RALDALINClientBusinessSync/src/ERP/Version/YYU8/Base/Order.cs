/*
 * Turns shop orders into ERP dispatch-list documents (a DispatchList header plus DispatchLists
 * lines) and answers queries about how those documents stand. ImportOrder runs AddErpOrder once
 * per order through MutexHelper, and ImportOrderByLog fetches one order from the shop API for a
 * log entry and calls AddErpOrder directly. AddErpOrder loads the ERP settings, handles excepted
 * warehouses, then opens a transaction in which AddOrderIndex writes the header and AddOrderDetail
 * writes the lines, before it links the order and commits. The header gets a max+1 DLID and a code
 * taken from the VoucherHistory counter, and it also stores the shop-derived number in cDefine10.
 * Because of that, every lookup here matches on either cDLCode or cDefine10.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YYU8.Base
{
    /// <summary>
    /// Each public query and import method opens or receives its own IDataBase. Parameters added
    /// with AddInParam are added just before the statement that uses them, so the order of calls
    /// inside each method matters.
    /// </summary>
    public class Order : IOrder
    {
        /// <summary>
        /// The voucher type written into cVouchType of every header this class inserts. It is also
        /// the filter used by ExistsBill, GetcDLCode and GetUnSyncList, so all of these only see
        /// documents of this one type.
        /// </summary>
        public const string billtype = "05";

        #region 删除订单

        /// <summary>
        /// 删除ERP订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg ,OrderIndexResult order)
        {
            // Links the shop's order record to its dispatch list by either the generated code
            // (cDLCode) or the shop-derived number (cDefine10). Only orders of this shop that are
            // not marked cancelled are considered.
            string sql = @"select a.orderID,a.erpOrderNo,a.issync,ISNULL(b.cVerifier,'') as cVerifier,b.cDLCode
                            from raldalin_sys_data..RaldalinNewOrder a
                            inner join DispatchList b on (a.erpOrderNo = b.cDLCode or a.erpOrderNo = b.cDefine10) 
                            where a.isCancel=0 and a.shopId = @shopId and a.orderID=@orderID";
            db.AddInParam("shopId", cfg.shopID.ToString());
            db.AddInParam("orderID", order.orderID);
            DataRow row = db.GetDataRow(sql);

            // No matching document means there is nothing to remove, so the call counts as a
            // success.
            if (row == null)
                return true;

            // A document that already has a verifier is left untouched and the call reports
            // failure, so verified documents are never deleted here.
            if (row["cVerifier"].ToString() != "")
                return false;

            // The lines are deleted first because their DLID is looked up from the header by
            // cDLCode. If the header were removed first, the subquery would find no row and the
            // lines would be left behind.
            sql = @"delete from DispatchLists where DLID=(select top 1 DLID from DispatchList where cDLCode=@cDLCode);
                     delete from DispatchList where cDLCode=@cDLCode;";

            // The code comes from the matched row rather than from erpOrderNo, because the match
            // may have been made through cDefine10 and erpOrderNo would then not equal cDLCode.
            db.AddInParam("cDLCode", row["cDLCode"].ToString());
            // Both deletes run as one batch, and the boolean from ExecSQL is what the caller
            // receives.
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 获取取消单的列表
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinNewOrder>> GetCancelList(IDataBase db, QueryPageParam query)
        {
            // A missing query or a shop ID of zero or less is rejected before any database work
            // starts.
            if (query == null || query.shopId <= 0)
            {
                throw new ArgumentNullException("query");
            }

            // The shop configuration decides which ERP table is checked for a document that still
            // exists for each cancelled order.
            RaldalinDal raldalinDal = new RaldalinDal();
            RaldalinConfig raldalinConfig = raldalinDal.GetRaldalinConfig(db, query.shopId.ToString());

            //DispatchList已经生成了，判断是否已经作废

            string tableName = "";
            // Dispatch-list mode checks DispatchList and sales-order mode checks SO_SOMain. The
            // chosen table name then drives both the column and the match condition below.
            switch (raldalinConfig.DownLoadOrderType)
            {
                //发货单
                case DownLoadOrderTypeEnum.发货单:
                    tableName = "DispatchList";
                    break;
                //销售订单
                case DownLoadOrderTypeEnum.销售订单:
                    tableName = "SO_SOMain";
                    break;
            }

            // The paged query is built step by step on db: the source table here, then columns,
            // filters, page size and sort, before GetResultToTable runs it.
            db.AddSelect("raldalin_sys_data..RaldalinNewOrder a ", "");
            // Erpdraft holds the code of an ERP document that still exists for the order, or an
            // empty string when there is none. For example, if a cancelled order's erpOrderNo
            // equals the cDefine10 of a dispatch list whose cDLCode is 0000000058, Erpdraft is
            // 0000000058. Sales orders are matched on cSOCode only.
            db.ColumnNames = @"a.orderID,a.erpOrderNo,issync,
                 isnull((select top 1 " + (tableName == "DispatchList" ? "cDLCode" : "cSOCode") + " as erpDraft from " + tableName + "  where " + (tableName == "DispatchList" ? "(cDLCode=a.erpOrderNo or cDefine10=a.erpOrderNo)" : "cSOCode=a.erpOrderNo") + "),'') as Erpdraft";
            // Only cancelled orders are listed, which is the opposite filter to delErpOrder's
            // isCancel=0.
            db.AddInWhere("a.isCancel", "1");
            db.AddInWhere("a.shopId", query.shopId.ToString());
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                // A non-blank keyword is applied as a filter on the order ID.
                db.AddInWhere("a.orderID", query.keyword);
            }
            db.PageSize = query.pageSize;

            // The most recently updated orders come first, so page 1 shows the latest
            // cancellations.
            db.SortColumnNames = "a.updateTime desc";
            // rowCount and pageCount are returned through out parameters and copied into the
            // result beside the page of entities.
            List<RaldalinNewOrder> list = db.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount).ToEntitiyList<RaldalinNewOrder>();

            return new PageResult<List<RaldalinNewOrder>>
            {
                data = list,
                pageCount = pageCount,
                pageSize = query.pageSize,
                rowCount = rowCount
            };
        }

        #endregion 删除订单

        /// <summary>
        /// Collects the order lines that still need a callback. It compares the ERP lines of the
        /// order's verified dispatch list with the shop items whose erpQty is still below qty, and
        /// passes both tables to OrderCallBackUtil.GetOrderItems to pair them up.
        /// </summary>
        public override DataTable GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            // The repeated b.I_id=q.ErpProductID condition in the WHERE clause drops rows that
            // have no product mapping, so the two left joins behave like inner joins. Only lines
            // of a verified document of type '05' whose shop SKU still has erpQty<qty are kept.
            string sql = @"
                        select 
                        a.cInvCode as PtypeId,a.iQuantity as Qty,b.cInvCode,q.EcShopSkuID,a.bgift as IsGift,q.OwnerID,0 as itemID
                        from DispatchLists a
                        left join Inventory b on  a.cInvCode=b.cInvCode
                        left join raldalin_sys_data..RaldalinProductRelations q on b.I_id=q.ErpProductID  and q.shopID=@shopID
                        where  b.I_id=q.ErpProductID  and 
                        a.DLID in(
                        select DLID from DispatchList where (cDLCode=@erpBillcode or cDefine10=@erpBillcode) and cVouchType='05' and ISNULL(cVerifier,'')<>''
                        )
                        and  q.EcShopSkuID  in(select  goodsID  from  raldalin_sys_data..RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID);";
            // The second statement is appended to the same batch so that one round trip returns
            // both result sets. The shop items are ordered by itemID and then goodsType.
            sql += " select * from  raldalin_sys_data..RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID order BY itemID asc,goodsType asc;";
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            db.AddInParam("shopID", cfg.shopID);
            // ds.Tables[0] is the ERP line set and ds.Tables[1] is the shop item set, in the order
            // the two statements appear in sql.
            DataSet ds = db.GetDataSet(sql);

            OrderCallBackParam param = new OrderCallBackParam()
            {
                ErpDt = ds.Tables[0],
                ecdt = ds.Tables[1]
            };
            return OrderCallBackUtil.GetOrderItems(param);
        }

        /// <summary>
        /// Returns the orders from the given list that already have a dispatch list, matched by
        /// cDLCode or cDefine10.
        /// </summary>
        public override List<RaldalinNewOrder> GetExistsOrder(IDataBase db, int shopId, List<string> orderIds)
        {
            // An empty or null list returns an empty result without touching the database. This
            // also avoids building an empty IN () clause.
            if (orderIds == null || orderIds.Count == 0)
            {
                return new List<RaldalinNewOrder>();
            }

            // Each ID gets its own numbered parameter. For example, IDs ["A","B"] produce
            // "@orderId0,@orderId1", and those parameters are bound to "A" and "B".
            List<string> paramNames = new List<string>();
            for (int i = 0; i < orderIds.Count; i++)
            {
                paramNames.Add("@orderId" + i);
                db.AddInParam("orderId" + i, orderIds[i]);
            }
            string orderIdStr = string.Join(",", paramNames);

            // The {0} prefix points RaldalinNewOrder at the raldalin_sys_data database, while
            // DispatchList is read from the current database. The inner join drops orders that
            // have no ERP document.
            string sql = string.Format(@"select a.orderID,a.erpOrderNo 
                            from {0}RaldalinNewOrder a 
                            inner JOIN DispatchList b on (a.erpOrderNo=b.cDLCode or a.erpOrderNo=b.cDefine10)
                            where a.orderID in ({1}) and a.shopID='{2}';", "raldalin_sys_data..", orderIdStr, shopId);

            return db.GetDataTable(sql).ToEntitiyList<RaldalinNewOrder>();
        }

        /// <summary>
        /// Lists the orders whose ERP dispatch list has been verified and whose sync back to the
        /// shop is still pending.
        /// </summary>
        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {
            // The current local time as text is compared with NextSyncTime, so orders scheduled
            // for a later retry are held back until that time.
            string nowTimeString = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            // An order qualifies when issync is 0 or 2, its dispatch list of this voucher type has
            // a verifier, fewer than 6 attempts have failed, and its next sync time is due. The
            // ISNULL(b.cVerifier,'')<>'' test also drops orders that have no dispatch list at all,
            // despite the left join. At most 500 are returned, newest Id first.
            string sql = string.Format(@"select top 500 a.orderID,a.erpOrderNo,a.issync,a.AssignId,a.parentOrderId
                            from  {0}RaldalinNewOrder a 
                            left join DispatchList b on (a.erpOrderNo=b.cDLCode or a.erpOrderNo=b.cDefine10)
                            where (a.issync=0 or a.issync=2) 
                            and ISNULL(b.cVerifier,'')<>'' and b.cVouchType='{1}'
                            and a.shopId='{2}'
                            AND a.faileCount<6 AND a.NextSyncTime<='{3}' 
                            order by a.Id desc", "raldalin_sys_data..", billtype, shopId, nowTimeString);
            return db.GetEntityList<RaldalinNewOrder>(sql);
        }

        /// <summary>
        /// 导入正常订单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="orders"></param>
        /// <returns></returns>
        public override ImportOrderResult ImportOrder(RaldalinConfig cfg, int JobbatchId, List<OrderIndexResult> orders)
        {
            // Only successCount and failCount are set here; existCount is incremented below
            // without being set in this method.
            ImportOrderResult importOrderResult = new ImportOrderResult();
            importOrderResult.successCount = 0;
            importOrderResult.failCount = 0;

            // A null or empty batch returns zero counts and triggers no callbacks.
            if (orders == null || orders.Count == 0)
            {
                return importOrderResult;
            }

            for (int i = 0, j = orders.Count; i < j; i++)
            {
                // Each order gets its own clone of the configuration, so it is not shared between
                // the imports of one batch.
                RaldalinConfig newcfg = (RaldalinConfig)cfg.Clone();

                // AddErpOrder is passed as a delegate so that MutexHelper runs it keyed by the
                // order ID and hands back its string result.
                MutexHelperAction action = AddErpOrder;
                string exec = MutexHelper.GetMutexExec(orders[i].orderID, action, newcfg, JobbatchId, orders[i]);

                // The result codes map as follows: "1" means imported, "" means AddOrderIndex
                // found an existing document, and anything else (for example "0") counts as a
                // failure.
                switch (exec)
                {
                    case "1":
                        importOrderResult.successCount++;
                        break;
                    case "":
                        importOrderResult.existCount++;
                        break;
                    default:
                        importOrderResult.failCount++;
                        break;
                }
                // Both "1" and "" are reported to the shop as success, so an order that already
                // has an ERP document is not signalled as failed. For example, results "1", "",
                // "0" give callbacks true, true, false.
                bool result = exec == "1" || exec == "";
                //回调
                callEvent(newcfg, orders[i], result);
            }

            // The counts returned here add up to orders.Count, with one counter incremented per
            // order.
            return importOrderResult;
        }

        /// <summary>
        /// 根据log表同步数据
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="logId"></param>
        /// <returns></returns>
        public override string ImportOrderByLog(RaldalinConfig cfg, int logId)
        {
            // This path uses its own database handle, separate from the one AddErpOrder opens for
            // the import itself.
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());

            //查询log
            RALDALINOrderLogDal raldalinOrderLogDal = new RALDALINOrderLogDal();
            // The log entry supplies the order ID to fetch again from the shop.
            RALDALINOrderLog orderLog = raldalinOrderLogDal.GetModel(db, logId, cfg.shopID);

            // An unknown log ID ends the call with a message and makes no API request.
            if (orderLog == null)
            {
                return "日志不存在";
            }

            //请求商城订单
            RaldalinServiceAPI api = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            // The request is narrowed to the single order named in the log.
            Dictionary<string, string> order_getall_params = new Dictionary<string, string>();
            order_getall_params["orderID"] = orderLog.OrderId;
            order_getall_params["timeType"] = "2";

            var res = api.OrderGetAll(order_getall_params);
            // The call fails when there is no response, the code is non-zero, or no order comes
            // back.
            if (res == null || res.code != 0 || res.result.orders.Count == 0)
            {
                // The failure callback is only sent when an order was actually returned, since it
                // needs an order to report on.
                if (res != null && res.result != null && res.result.orders != null && res.result.orders.Count > 0)
                {
                    callEvent(cfg, res.result.orders[0], false);
                }
                return "商城订单已不存在";
            }

            //导入订单
            var result = AddErpOrder(cfg, 0, res.result.orders[0]);
            // As in ImportOrder, "" (document already exists) is treated as success, so the log
            // can still be marked done.
            if (result != "1" && result != "")
            {
                callEvent(cfg, res.result.orders[0], false);
                return "同步失败";
            }

            //刷新同步状态
            raldalinOrderLogDal.UpdateState(db, logId, 1, orderLog.OrderId, cfg.shopID.ToString());
            callEvent(cfg, res.result.orders[0], true);

            // "0" means success for this method, which is the reverse of AddErpOrder, where "0" is
            // a failure.
            return "0";
        }

        #region 新增订单(供导入订单、根据日志同步订单使用)

        /// <summary>
        /// 导入一笔ERP订单 返回值：0失败|1成功|空字符串跳过不处理
        /// </summary>
        /// <param name="cfg">平台信息</param>
        /// <param name="jobbatchId">任务ID</param>
        /// <param name="order">订单</param>
        /// <returns></returns>
        public virtual string AddErpOrder(RaldalinConfig cfg, int jobbatchId, OrderIndexResult order)
        {
            //操作数据库类
            RALDALINOrderLogDal raldalinOrderLogDal = new RALDALINOrderLogDal();
            // The database handle is chosen per shop, and the same handle carries the transaction,
            // the header and line inserts, and the relation.
            RaldalinOrderDal raldalinOrderDal = new RaldalinOrderDal();
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                //获得ERP类型的配置
                RaldalinConfigErp erpCfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                if (erpCfg == null)
                {
                    db.RollbackTransaction();
                    //添加日志
                    raldalinOrderLogDal.addLog(cfg.shopID, jobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0", null);

                    return "0";
                }

                //配置一下特殊客户档案
                BtypeInfo tb = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg.shopID, order.userID);
                if (tb != null && !string.IsNullOrEmpty(tb.BtypeID))
                {
                    erpCfg.BTypeId = tb.BtypeID;
                    erpCfg.BTypeId2 = tb.BtypeID2;
                }

                // The creation time is reset to midnight of the same day, so a time of 15:42
                // becomes 00:00:00.000. This value later becomes dDate and dmoddate of the header
                // and the BillDate passed to AddOrderDetail.
                order.createTime = order.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd 00:00:00.000");
                //获取配置
                erpCfg = OrderImportUtil.GetOrderErpCfg(db, erpCfg, tb, cfg, order);
                //导入指定仓库时，判断仓库是否在说指定的仓库中
                if (OrderImportUtil.CheckExceptWarehouse(cfg, erpCfg, order.StorageId))
                {
                    raldalinOrderDal.addRelation(db, cfg, order);
                    raldalinOrderDal.UpdateSyncTag(db, order.orderID, cfg.shopID);
                    //添加日志
                    raldalinOrderLogDal.addLog(cfg.shopID, jobbatchId, order, "订单处于例外仓库中，已排除", 1, "", null);

                    return "1";
                }

                // Everything from here to the commit runs in one transaction, so a failing header,
                // line or relation leaves no partial document behind.
                db.BeginTransaction();

                // AddOrderIndex returns -1 when a document with this code already exists. The
                // import is then skipped with "" and no log is written.
                int indexId = AddOrderIndex(db, cfg, order, erpCfg);
                if (indexId == -1)
                {
                    db.RollbackTransaction();
                    return "";
                }

                // 0 means the header insert failed. Any other value below 1 is also treated as a
                // failure.
                if (indexId < 1)
                {
                    db.RollbackTransaction();
                    //添加日志
                    raldalinOrderLogDal.addLog(cfg.shopID, jobbatchId, order, "订单导入失败", 2, "0", null);

                    return "0";
                }

                //新增订单明细
                string msg = AddOrderDetail(db, cfg, erpCfg, indexId, order.orderItems, order.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(msg))
                {
                    db.RollbackTransaction();
                    //添加日志
                    raldalinOrderLogDal.addLog(cfg.shopID, jobbatchId, order, msg, 2, "0", null);

                    return "0";
                }
                //关联
                if (!raldalinOrderDal.addRelation(db, cfg, order))
                {
                    db.RollbackTransaction();
                    //添加日志
                    raldalinOrderLogDal.addLog(cfg.shopID, jobbatchId, order, "订单导入失败", 2, "0", null);

                    return "0";
                }
                //添加日志
                raldalinOrderLogDal.addLog(cfg.shopID, jobbatchId, order, "导入订单成功", 1, "", db);

                // Commit comes after the success log, so that entry is part of the committed work.
                db.CommitTransaction();
                return "1";
            }
            catch (Exception ex)
            {
                // Any exception from the calls above undoes the open work, and the error is logged
                // with state 3 and the exception text.
                db.RollbackTransaction();

                //添加日志
                raldalinOrderLogDal.addLog(cfg.shopID, jobbatchId, order, "导入订单引发异常:" + ex.Message, 3, "0", null);
            }
            finally
            {
                // Runs on every path, including the early returns inside try, so the handle's
                // transaction state is always torn down.
                db.DestroyTransaction();
            }

            // Reached only after the catch block, so an exception is reported as "0".
            return "0";
        }

        /// <summary>
        /// 判断单据是否存在
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billCode"></param>
        /// <param name="billType"></param>
        /// <returns></returns>
        public virtual DataTable ExistsBill(IDataBase db, string billCode, string billType)
        {
            db.AddInParam("billcode", billCode);
            db.AddInParam("billType", billType);

            string sql = "select top 1 * from DispatchList where (cDLCode=@billcode or cDefine10=@billcode) and cVouchType=@billType";
            return db.GetDataTable(sql);
        }

        #endregion 新增订单(供导入订单、根据日志同步订单使用)

        #region 新增订单

        protected virtual string OrderIndexSql
        {
            get
            {
                return @"Insert Into DispatchList(
                        [DLID]
                        ,[cDLCode]
                        ,[cVouchType]
                        ,[cSTCode]
                        ,[dDate]
                        ,[cRdCode]
                        ,[cDepCode]
                        ,[cPersonCode]
                        ,[SBVID]
                        ,[cSBVCode]
                        ,[cSOCode]
                        ,[cCusCode]
                        ,[cPayCode]
                        ,[cSCCode]
                        ,[cShipAddress]
                        ,[cexch_name]
                        ,[iExchRate]
                        ,[iTaxRate]
                        ,[bFirst]
                        ,[bReturnFlag]
                        ,[bSettleAll]
                        ,[cMemo]
                        ,[cSaleOut]
                        ,[cDefine1]
                        ,[cDefine2]
                        ,[cDefine3]
                        ,[cDefine4]
                        ,[cDefine5]
                        ,[cDefine6]
                        ,[cDefine7]
                        ,[cDefine8]
                        ,[cDefine9]
                        ,[cDefine10]
                        ,[cVerifier]
                        ,[cMaker]
                        ,[iNetLock]
                        ,[iSale]
                        ,[cCusName]
                        ,[iVTid]
                        --,[ufts]
                        ,[cBusType]
                        ,[cCloser]
                        ,[cAccounter]
                        ,[cCreChpName]
                        ,[cDefine11]
                        ,[cDefine12]
                        ,[cDefine13]
                        ,[cDefine14]
                        ,[cDefine15]
                        ,[cDefine16]
                        ,[bIAFirst]
                        ,[ioutgolden]
                        ,[cgatheringplan]
                        ,[dCreditStart]
                        ,[dGatheringDate]
                        ,[icreditdays]
                        ,[bCredit]
                        ,[caddcode]
                        ,[iverifystate]
                        ,[ireturncount]
                        ,[iswfcontrolled]
                        ,[icreditstate]
                        ,[bARFirst]
                        ,[cmodifier]
                        ,[dmoddate]
                        ,[dverifydate]
                        ,[ccusperson]
                        ,[dcreatesystime]
                        ,[dverifysystime]
                        ,[dmodifysystime]
                        ,[csvouchtype]
                        ,[iflowid]
                        ,[bsigncreate]
                        ,[bcashsale]
                        ,[cgathingcode]
                        ,[cChanger]
                        ,[cChangeMemo]
                        ,[outid]
                        ,[bmustbook]
                        ,[cBookDepcode]
                        ,[cBookType]
                        ,[bSaUsed]
                        ,[bneedbill]
                        ,[baccswitchflag]
                        ,[iPrintCount]
                        ,[ccuspersoncode]
                        ,[cSourceCode]
                        ,[bsaleoutcreatebill]
                        ,[cSysBarCode]
                        ,[cCurrentAuditor]
                        ,[csscode]
                        ,[cinvoicecompany]
                        ,[fEBweight]
                        ,[cEBweightUnit]
                        ,[cEBExpressCode]
                        ,[iEBExpressCoID]
                        ,[SeparateID]
                        ,[bNotToGoldTax]
                        ,[cEBTrnumber]
                        ,[cEBBuyer]
                        ,[cEBBuyerNote]
                        ,[ccontactname]
                        ,[cEBprovince]
                        ,[cEBcity]
                        ,[cEBdistrict]
                        ,[cmobilephone]
                        ,[cInvoiceCusName]
                        ,[cweighter]
                        ,[dweighttime]
                        ,[cPickVouchCode]
                        ,[cGCRouteCode]
                 ) VALUES  (
                         @DLID
                        ,@cDLCode
                        ,@cVouchType
                        ,@cSTCode
                        ,@dDate
                        ,@cRdCode
                        ,@cDepCode
                        ,@cPersonCode
                        ,@SBVID
                        ,@cSBVCode
                        ,@cSOCode
                        ,@cCusCode
                        ,@cPayCode
                        ,@cSCCode
                        ,@cShipAddress
                        ,@cexch_name
                        ,@iExchRate
                        ,@iTaxRate
                        ,@bFirst
                        ,@bReturnFlag
                        ,@bSettleAll
                        ,@cMemo
                        ,@cSaleOut
                        ,@cDefine1
                        ,@cDefine2
                        ,@cDefine3
                        ,@cDefine4
                        ,@cDefine5
                        ,@cDefine6
                        ,@cDefine7
                        ,@cDefine8
                        ,@cDefine9
                        ,@cDefine10
                        ,@cVerifier
                        ,@cMaker
                        ,@iNetLock
                        ,@iSale
                        ,@cCusName
                        ,@iVTid
                        --,@ufts
                        ,@cBusType
                        ,@cCloser
                        ,@cAccounter
                        ,@cCreChpName
                        ,@cDefine11
                        ,@cDefine12
                        ,@cDefine13
                        ,@cDefine14
                        ,@cDefine15
                        ,@cDefine16
                        ,@bIAFirst
                        ,@ioutgolden
                        ,@cgatheringplan
                        ,@dCreditStart
                        ,@dGatheringDate
                        ,@icreditdays
                        ,@bCredit
                        ,@caddcode
                        ,@iverifystate
                        ,@ireturncount
                        ,@iswfcontrolled
                        ,@icreditstate
                        ,@bARFirst
                        ,@cmodifier
                        ,@dmoddate
                        ,@dverifydate
                        ,@ccusperson
                        ,@dcreatesystime
                        ,@dverifysystime
                        ,@dmodifysystime
                        ,@csvouchtype
                        ,@iflowid
                        ,@bsigncreate
                        ,@bcashsale
                        ,@cgathingcode
                        ,@cChanger
                        ,@cChangeMemo
                        ,@outid
                        ,@bmustbook
                        ,@cBookDepcode
                        ,@cBookType
                        ,@bSaUsed
                        ,@bneedbill
                        ,@baccswitchflag
                        ,@iPrintCount
                        ,@ccuspersoncode
                        ,@cSourceCode
                        ,@bsaleoutcreatebill
                        ,@cSysBarCode
                        ,@cCurrentAuditor
                        ,@csscode
                        ,@cinvoicecompany
                        ,@fEBweight
                        ,@cEBweightUnit
                        ,@cEBExpressCode
                        ,@iEBExpressCoID
                        ,@SeparateID
                        ,@bNotToGoldTax
                        ,@cEBTrnumber
                        ,@cEBBuyer
                        ,@cEBBuyerNote
                        ,@ccontactname
                        ,@cEBprovince
                        ,@cEBcity
                        ,@cEBdistrict
                        ,@cmobilephone
                        ,@cInvoiceCusName
                        ,@cweighter
                        ,@dweighttime
                        ,@cPickVouchCode
                        ,@cGCRouteCode
                        );";
            }
        }

        protected virtual string OrderDetailSql
        {
            get
            {
                return @"insert into DispatchLists(
                         [DLID]
                        ,[iCorID]
                        ,[cWhCode]
                        ,[cInvCode]
                        ,[iQuantity]
                        ,[iNum]
                        ,[iQuotedPrice]
                        ,[iUnitPrice]
                        ,[iTaxUnitPrice]
                        ,[iMoney]
                        ,[iTax]
                        ,[iSum]
                        ,[iDisCount]
                        ,[iNatUnitPrice]
                        ,[iNatMoney]
                        ,[iNatTax]
                        ,[iNatSum]
                        ,[iNatDisCount]
                        ,[iSettleNum]
                        ,[iSettleQuantity]
                        ,[iBatch]
                        ,[cBatch]
                        ,[bSettleAll]
                        ,[cMemo]
                        ,[cFree1]
                        ,[cFree2]
                        ,[iTB]
                        ,[dvDate]
                        ,[TBQuantity]
                        ,[TBNum]
                        ,[iSOsID]
                        ,[iDLsID]
                        ,[KL]
                        ,[KL2]
                        ,[cInvName]
                        ,[iTaxRate]
                        ,[cDefine22]
                        ,[cDefine23]
                        ,[cDefine24]
                        ,[cDefine25]
                        ,[cDefine26]
                        ,[cDefine27]
                        ,[fOutQuantity]
                        ,[fOutNum]
                        ,[cItemCode]
                        ,[cItem_class]
                        ,[fSaleCost]
                        ,[fSalePrice]
                        ,[cVenAbbName]
                        ,[cItemName]
                        ,[cItem_CName]
                        ,[cFree3]
                        ,[cFree4]
                        ,[cFree5]
                        ,[cFree6]
                        ,[cFree7]
                        ,[cFree8]
                        ,[cFree9]
                        ,[cFree10]
                        ,[bIsSTQc]
                        ,[iInvExchRate]
                        ,[cUnitID]
                        ,[cCode]
                        ,[iRetQuantity]
                        ,[fEnSettleQuan]
                        ,[fEnSettleSum]
                        ,[iSettlePrice]
                        ,[cDefine28]
                        ,[cDefine29]
                        ,[cDefine30]
                        ,[cDefine31]
                        ,[cDefine32]
                        ,[cDefine33]
                        ,[cDefine34]
                        ,[cDefine35]
                        ,[cDefine36]
                        ,[cDefine37]
                        ,[dMDate]
                        ,[bGsp]
                        ,[cGspState]
                        ,[cSoCode]
                        ,[cCorCode]
                        ,[iPPartSeqID]
                        ,[iPPartID]
                        ,[iPPartQty]
                        ,[cContractID]
                        ,[cContractTagCode]
                        ,[cContractRowGuid]
                        ,[iMassDate]
                        ,[cMassUnit]
                        ,[bQANeedCheck]
                        ,[bQAUrgency]
                        ,[bQAChecking]
                        ,[bQAChecked]
                        ,[iQAQuantity]
                        ,[iQANum]
                        ,[cCusInvCode]
                        ,[cCusInvName]
                        ,[fsumsignquantity]
                        ,[fsumsignnum]
                        ,[cbaccounter]
                        ,[bcosting]
                        ,[cordercode]
                        ,[iorderrowno]
                        ,[fcusminprice]
                        ,[icostquantity]
                        ,[icostsum]
                        ,[ispecialtype]
                        ,[cvmivencode]
                        ,[iexchsum]
                        ,[imoneysum]
                        ,[irowno]
                        ,[frettbquantity]
                        ,[fretsum]
                        ,[iExpiratDateCalcu]
                        ,[dExpirationdate]
                        ,[cExpirationdate]
                        ,[cbatchproperty1]
                        ,[cbatchproperty2]
                        ,[cbatchproperty3]
                        ,[cbatchproperty4]
                        ,[cbatchproperty5]
                        ,[cbatchproperty6]
                        ,[cbatchproperty7]
                        ,[cbatchproperty8]
                        ,[cbatchproperty9]
                        ,[cbatchproperty10]
                        ,[dblPreExchMomey]
                        ,[dblPreMomey]
                        ,[idemandtype]
                        ,[cdemandcode]
                        ,[cdemandmemo]
                        ,[cdemandid]
                        ,[idemandseq]
                        ,[cvencode]
                        ,[cReasonCode]
                        ,[cInvSN]
                        ,[iInvSNCount]
                        ,[bneedsign]
                        ,[bsignover]
                        ,[bneedloss]
                        ,[flossrate]
                        ,[frlossqty]
                        ,[fulossqty]
                        ,[isettletype]
                        ,[crelacuscode]
                        ,[cLossMaker]
                        ,[dLossDate]
                        ,[dLossTime]
                        ,[icoridlsid]
                        ,[fretoutqty]
                        ,[body_outid]
                        ,[fVeriBillQty]
                        ,[fVeriBillSum]
                        ,[fVeriRetQty]
                        ,[fVeriRetSum]
                        ,[fLastSettleQty]
                        ,[fLastSettleSum]
                        ,[cBookWhcode]
                        ,[cInVouchType]
                        ,[cPosition]
                        ,[fretqtywkp]
                        ,[fretqtyykp]
                        ,[frettbqtyykp]
                        ,[fretsumykp]
                        ,[dkeepdate]
                        ,[cSCloser]
                        ,[isaleoutid]
                        ,[bsaleprice]
                        ,[bgift]
                        ,[bmpforderclosed]
                        ,[cbSysBarCode]
                        ,[fxjquantity]
                        ,[fxjnum]
                        ,[bIAcreatebill]
                        ,[cParentCode]
                        ,[cChildCode]
                        ,[fchildqty]
                        ,[fchildrate]
                        ,[iCalcType]
                        ,[fappretwkpqty]
                        ,[fappretwkpsum]
                        ,[fappretykpqty]
                        ,[fappretykpsum]
                        ,[fappretwkptbqty]
                        ,[fappretykptbqty]
                        ,[irtnappid]
                        ,[crtnappcode]
                        ,[fretailrealamount]
                        ,[fretailsettleamount]
                        ,[cFactoryCode]
                        ,[GCSourceId]
                        ,[GCSourceIds]
                 ) VALUES  (
                         @DLID
                        ,@iCorID
                        ,@cWhCode
                        ,@cInvCode
                        ,@iQuantity
                        ,@iNum
                        ,@iQuotedPrice
                        ,@iUnitPrice
                        ,@iTaxUnitPrice
                        ,@iMoney
                        ,@iTax
                        ,@iSum
                        ,@iDisCount
                        ,@iNatUnitPrice
                        ,@iNatMoney
                        ,@iNatTax
                        ,@iNatSum
                        ,@iNatDisCount
                        ,@iSettleNum
                        ,@iSettleQuantity
                        ,@iBatch
                        ,@cBatch
                        ,@bSettleAll
                        ,@cMemo
                        ,@cFree1
                        ,@cFree2
                        ,@iTB
                        ,@dvDate
                        ,@TBQuantity
                        ,@TBNum
                        ,@iSOsID
                        ,@iDLsID
                        ,@KL
                        ,@KL2
                        ,@cInvName
                        ,@iTaxRate
                        ,@cDefine22
                        ,@cDefine23
                        ,@cDefine24
                        ,@cDefine25
                        ,@cDefine26
                        ,@cDefine27
                        ,@fOutQuantity
                        ,@fOutNum
                        ,@cItemCode
                        ,@cItem_class
                        ,@fSaleCost
                        ,@fSalePrice
                        ,@cVenAbbName
                        ,@cItemName
                        ,@cItem_CName
                        ,@cFree3
                        ,@cFree4
                        ,@cFree5
                        ,@cFree6
                        ,@cFree7
                        ,@cFree8
                        ,@cFree9
                        ,@cFree10
                        ,@bIsSTQc
                        ,@iInvExchRate
                        ,@cUnitID
                        ,@cCode
                        ,@iRetQuantity
                        ,@fEnSettleQuan
                        ,@fEnSettleSum
                        ,@iSettlePrice
                        ,@cDefine28
                        ,@cDefine29
                        ,@cDefine30
                        ,@cDefine31
                        ,@cDefine32
                        ,@cDefine33
                        ,@cDefine34
                        ,@cDefine35
                        ,@cDefine36
                        ,@cDefine37
                        ,@dMDate
                        ,@bGsp
                        ,@cGspState
                        ,@cSoCode
                        ,@cCorCode
                        ,@iPPartSeqID
                        ,@iPPartID
                        ,@iPPartQty
                        ,@cContractID
                        ,@cContractTagCode
                        ,@cContractRowGuid
                        ,@iMassDate
                        ,@cMassUnit
                        ,@bQANeedCheck
                        ,@bQAUrgency
                        ,@bQAChecking
                        ,@bQAChecked
                        ,@iQAQuantity
                        ,@iQANum
                        ,@cCusInvCode
                        ,@cCusInvName
                        ,@fsumsignquantity
                        ,@fsumsignnum
                        ,@cbaccounter
                        ,@bcosting
                        ,@cordercode
                        ,@iorderrowno
                        ,@fcusminprice
                        ,@icostquantity
                        ,@icostsum
                        ,@ispecialtype
                        ,@cvmivencode
                        ,@iexchsum
                        ,@imoneysum
                        ,@irowno
                        ,@frettbquantity
                        ,@fretsum
                        ,@iExpiratDateCalcu
                        ,@dExpirationdate
                        ,@cExpirationdate
                        ,@cbatchproperty1
                        ,@cbatchproperty2
                        ,@cbatchproperty3
                        ,@cbatchproperty4
                        ,@cbatchproperty5
                        ,@cbatchproperty6
                        ,@cbatchproperty7
                        ,@cbatchproperty8
                        ,@cbatchproperty9
                        ,@cbatchproperty10
                        ,@dblPreExchMomey
                        ,@dblPreMomey
                        ,@idemandtype
                        ,@cdemandcode
                        ,@cdemandmemo
                        ,@cdemandid
                        ,@idemandseq
                        ,@cvencode
                        ,@cReasonCode
                        ,@cInvSN
                        ,@iInvSNCount
                        ,@bneedsign
                        ,@bsignover
                        ,@bneedloss
                        ,@flossrate
                        ,@frlossqty
                        ,@fulossqty
                        ,@isettletype
                        ,@crelacuscode
                        ,@cLossMaker
                        ,@dLossDate
                        ,@dLossTime
                        ,@icoridlsid
                        ,@fretoutqty
                        ,@body_outid
                        ,@fVeriBillQty
                        ,@fVeriBillSum
                        ,@fVeriRetQty
                        ,@fVeriRetSum
                        ,@fLastSettleQty
                        ,@fLastSettleSum
                        ,@cBookWhcode
                        ,@cInVouchType
                        ,@cPosition
                        ,@fretqtywkp
                        ,@fretqtyykp
                        ,@frettbqtyykp
                        ,@fretsumykp
                        ,@dkeepdate
                        ,@cSCloser
                        ,@isaleoutid
                        ,@bsaleprice
                        ,@bgift
                        ,@bmpforderclosed
                        ,@cbSysBarCode
                        ,@fxjquantity
                        ,@fxjnum
                        ,@bIAcreatebill
                        ,@cParentCode
                        ,@cChildCode
                        ,@fchildqty
                        ,@fchildrate
                        ,@iCalcType
                        ,@fappretwkpqty
                        ,@fappretwkpsum
                        ,@fappretykpqty
                        ,@fappretykpsum
                        ,@fappretwkptbqty
                        ,@fappretykptbqty
                        ,@irtnappid
                        ,@crtnappcode
                        ,@fretailrealamount
                        ,@fretailsettleamount
                        ,@cFactoryCode
                        ,@GCSourceId
                        ,@GCSourceIds
                        );";
            }
        }

        /// <summary>
        /// 获取指定的索引
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        protected virtual int GetIndexId(IDataBase db)
        {
            // The next header ID is one more than the current maximum, so a table whose highest
            // DLID is 120 gives 121. The value is only read here; it becomes taken when the header
            // insert runs.
            string sql = "select max(DLID) from DispatchList";
            return (db.GetInt32(sql) + 1);
        }

        /// <summary>
        /// 获取指定的cDLCode
        /// </summary>
        /// <param name="db"></param>
        /// <param name="seed"></param>
        /// <param name="increment"></param>
        /// <returns></returns>
        protected virtual string GetcDLCode(IDataBase db, out int seed, int increment = 1)
        {
            // Reads the current counter from the VoucherHistory row with CardNumber '01' and an
            // empty cContent. The new code is built from this counter.
            string sql = "select cNumber as Maxnumber From VoucherHistory  Where  CardNumber='01' and cContent is NULL";

            int cdlcode = db.GetInt32(sql);

            // For example, counter 57 with increment 1 gives seed 58.
            seed = cdlcode + increment;

            // The seed is padded to ten digits, so 58 becomes "0000000058".
            string billNumber = seed.ToString("D10");

            // A code that is already in use as a cDLCode or cDefine10 of this voucher type is
            // skipped by trying the next number.
            DataTable ExistsBillDt = ExistsBill(db, billNumber, billtype);
            if (ExistsBillDt != null && ExistsBillDt.Rows.Count > 0)
            {
                // The counter is read again and the increment grows by one each time. With counter
                // 57 and "0000000058" taken, the next try is "0000000059", and seed is set to the
                // number finally returned.
                return GetcDLCode(db, out seed, ++increment);
            }

            return billNumber;
        }

        /// <summary>
        /// 保存cDLCode的播种号码
        /// </summary>
        /// <param name="db"></param>
        /// <param name="seed"></param>
        /// <returns></returns>
        protected virtual bool AddcDLCodeSeed(IDataBase db, int seed)
        {
            // The condition cNumber < seed means the counter only ever moves forward. For example,
            // if it already stands at 60, writing 59 changes nothing.
            string sql = string.Format("update VoucherHistory set cNumber={0} where CardNumber='01' and cContent is NULL and cNumber<{1}", seed, seed);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 获取明细表的主键
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        protected virtual int GetiDLsID(IDataBase db)
        {
            // Line IDs are taken as max+1 for each line. Because the previous line is inserted
            // before the next read, IDs run on within one order, for example 301, 302, 303.
            string sql = "select max(iDLsID) from DispatchLists";
            return (db.GetInt32(sql) + 1);
        }

        /// <summary>
        /// 获取默认cSTCode
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        protected virtual string GetcSTCode(IDataBase db)
        {
            // The sale type marked as default is used for every imported header.
            string sql = @"select top 1 cSTCode from saleType where bDefault=1";
            return db.GetString(sql);
        }

        /// <summary>
        /// 导入订单主表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        protected virtual int AddOrderIndex(IDataBase db, RaldalinConfig cfg, OrderIndexResult index, RaldalinConfigErp erpcfg, string ErpOrderNo = "")
        {
            //获取ERP订单编码
            string erpOrderCode = ErpOrderNo;
            // If no ERP number is passed in, it is derived from the shop order ID and the shop ID.
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                erpOrderCode = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);
            }
            //检测单据是否已经存在
            DataTable OutBoundDt = ExistsBill(db, erpOrderCode, billtype);
            if (OutBoundDt != null && OutBoundDt.Rows.Count > 0)
            {
                return -1;
            }

            // The memo is limited to 255 by the argument passed to GetCommentStr, to fit the cMemo
            // column.
            string memo = OrderImportUtil.GetCommentStr(index, cfg, 255);
            //获取销售类型
            string cSTCode = GetcSTCode(db);
            // The DLID and the cDLCode are fetched just before the insert. The counter is only
            // advanced after the insert succeeds.
            int indexId = GetIndexId(db);
            int seed;
            string cDLCode = GetcDLCode(db, out seed);

            // The names here must match the @ placeholders in OrderIndexSql. Unlisted placeholders
            // would leave the insert without a value.
            db.AddInParam("DLID", indexId);
            db.AddInParam("cDLCode", cDLCode);
            db.AddInParam("cVouchType", billtype);
            db.AddInParam("cSTCode", cSTCode);
            // dDate carries the creation time, which AddErpOrder has already reset to midnight.
            db.AddInParam("dDate", index.createTime);
            db.AddInParam("cRdCode", null);
            // The department code from the ERP settings is used when present; otherwise the shop
            // configuration's Drec is used.
            db.AddInParam("cDepCode", !string.IsNullOrWhiteSpace(erpcfg.DtypeInfo?.DUserCode) ? erpcfg.DtypeInfo.DUserCode : cfg.Drec);
            // The person code is chosen the same way, falling back to the shop configuration's
            // Erec.
            db.AddInParam("cPersonCode", !string.IsNullOrWhiteSpace(erpcfg.EtypeInfo?.EUserCode) ? erpcfg.EtypeInfo.EUserCode : cfg.Erec);
            db.AddInParam("SBVID", 0);
            db.AddInParam("cSBVCode", null);
            db.AddInParam("cSOCode", null);
            // When no customer record is set, an empty string is written instead of null.
            db.AddInParam("cCusCode", erpcfg.BtypeInfo?.BUserCode ?? "");
            db.AddInParam("cPayCode", null);
            db.AddInParam("cSCCode", null);
            db.AddInParam("cShipAddress", index.addAddr);
            db.AddInParam("cexch_name", "人民币");
            db.AddInParam("iExchRate", 1);
            db.AddInParam("iTaxRate", 0);
            db.AddInParam("bFirst", 0);
            db.AddInParam("bReturnFlag", 0);
            db.AddInParam("bSettleAll", 0);
            db.AddInParam("cMemo", memo);
            db.AddInParam("cSaleOut", null);
            db.AddInParam("cDefine1", null);
            db.AddInParam("cDefine2", null);
            db.AddInParam("cDefine3", null);
            db.AddInParam("cDefine4", null);
            db.AddInParam("cDefine5", null);
            db.AddInParam("cDefine6", null);
            db.AddInParam("cDefine7", null);
            db.AddInParam("cDefine8", null);
            db.AddInParam("cDefine9", null);
            // cDefine10 stores the shop-derived number, which is why ExistsBill and the other
            // queries match on cDefine10 as well as cDLCode.
            db.AddInParam("cDefine10", erpOrderCode);
            db.AddInParam("cVerifier", null);
            // The maker is the employee's full name when present, otherwise Erec from the shop
            // configuration.
            db.AddInParam("cMaker", !string.IsNullOrWhiteSpace(erpcfg.EtypeInfo?.EFullName) ? erpcfg.EtypeInfo.EFullName : cfg.Erec);
            db.AddInParam("iNetLock", null);
            db.AddInParam("iSale", 0);
            db.AddInParam("cCusName", erpcfg.BtypeInfo?.BFullName ?? "");
            db.AddInParam("iVTid", 71);
            db.AddInParam("cBusType", "普通销售");
            db.AddInParam("cCloser", null);
            db.AddInParam("cAccounter", null);
            db.AddInParam("cCreChpName", null);
            db.AddInParam("cDefine11", null);
            db.AddInParam("cDefine12", null);
            db.AddInParam("cDefine13", null);
            db.AddInParam("cDefine14", null);
            db.AddInParam("cDefine15", null);
            db.AddInParam("cDefine16", null);
            db.AddInParam("bIAFirst", 0);
            db.AddInParam("ioutgolden", 0);
            db.AddInParam("cgatheringplan", null);
            db.AddInParam("dCreditStart", null);
            db.AddInParam("dGatheringDate", null);
            db.AddInParam("icreditdays", null);
            db.AddInParam("bCredit", 0);
            db.AddInParam("caddcode", null);
            db.AddInParam("iverifystate", 0);
            db.AddInParam("ireturncount", null);
            db.AddInParam("iswfcontrolled", 0);
            db.AddInParam("icreditstate", null);
            db.AddInParam("bARFirst", 0);
            db.AddInParam("cmodifier", erpcfg.EtypeInfo?.EFullName ?? "");
            db.AddInParam("dmoddate", index.createTime);
            db.AddInParam("dverifydate", null);
            db.AddInParam("ccusperson", null);
            // The creation and modification system times are the local time of this insert, while
            // dDate and dmoddate come from the order.
            db.AddInParam("dcreatesystime", DateTime.Now);
            db.AddInParam("dverifysystime", null);
            db.AddInParam("dmodifysystime", DateTime.Now);
            db.AddInParam("csvouchtype", null);
            db.AddInParam("iflowid", 0);
            db.AddInParam("bsigncreate", 0);
            db.AddInParam("bcashsale", 0);
            db.AddInParam("cgathingcode", null);
            db.AddInParam("cChanger", null);
            db.AddInParam("cChangeMemo", null);
            db.AddInParam("outid", null);
            db.AddInParam("bmustbook", 0);
            db.AddInParam("cBookDepcode", null);
            db.AddInParam("cBookType", null);
            db.AddInParam("bSaUsed", null);
            db.AddInParam("bneedbill", 1);
            db.AddInParam("baccswitchflag", 0);
            db.AddInParam("iPrintCount", 0);
            db.AddInParam("ccuspersoncode", null);
            db.AddInParam("cSourceCode", null);
            db.AddInParam("bsaleoutcreatebill", 0);
            // The barcode is a fixed prefix followed by the shop-derived number. The lines extend
            // it with their row number.
            db.AddInParam("cSysBarCode", "||SA01|" + erpOrderCode);
            db.AddInParam("cCurrentAuditor", null);
            db.AddInParam("csscode", null);
            // The invoice company is set to the same customer code as cCusCode.
            db.AddInParam("cinvoicecompany", erpcfg.BtypeInfo?.BUserCode ?? "");
            db.AddInParam("fEBweight", null);
            db.AddInParam("cEBweightUnit", null);
            db.AddInParam("cEBExpressCode", null);
            db.AddInParam("iEBExpressCoID", null);
            db.AddInParam("SeparateID", null);
            db.AddInParam("bNotToGoldTax", 0);
            db.AddInParam("cEBTrnumber", null);
            db.AddInParam("cEBBuyer", null);
            db.AddInParam("cEBBuyerNote", null);
            db.AddInParam("ccontactname", null);
            db.AddInParam("cEBprovince", null);
            db.AddInParam("cEBcity", null);
            db.AddInParam("cEBdistrict", null);
            db.AddInParam("cmobilephone", null);
            db.AddInParam("cInvoiceCusName", null);
            db.AddInParam("cweighter", null);
            db.AddInParam("dweighttime", null);
            db.AddInParam("cPickVouchCode", null);
            db.AddInParam("cGCRouteCode", null);

            // The header is written with all the parameters added above in one statement.
            bool result = db.ExecSQL(OrderIndexSql);

            if (result)
            {
                // The voucher counter only moves up after the header is in place, so a failed
                // insert does not use up a number. The boolean result of that update is not
                // checked.
                AddcDLCodeSeed(db, seed);
            }

            // A failed insert returns 0, which AddErpOrder treats as an import failure.
            return result == false ? 0 : indexId;
        }

        /// <summary>
        /// 导入订单明细
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="details"></param>
        /// <returns>返回空字符串代表没有错误</returns>
        protected virtual string AddOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<OrderDetailResult> details, DateTime BillDate)
        {
            //查询出ERP和商城的商品对应关系
            List<PtypeInfo> skus = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details).ptype.ToEntitiyList<PtypeInfo>();

            //获取ERP订单编码
            string erpOrderCode = OrderImportUtil.getErpNumber(details[0].orderID, cfg.shopID);

            for (int p = 0, t = details.Count; p < t; p++)
            {
                // Each item is matched to its ERP product by shop SKU ID. If two products share a
                // SKU ID, the first one found is used.
                PtypeInfo ptype = skus.Find(x => x.EcShopSkuID == details[p].skuId);

                // An item with no mapping stops the import with a message naming the product.
                if (ptype == null)
                {
                    return "商品：【" + details[p].skuName + "】未设置商品对应关系";
                }
                // A mapping whose ERP product ID is empty is treated as a product that does not
                // exist in the ERP.
                if (string.IsNullOrEmpty(ptype.PtypeID))
                {
                    return "商品：【" + details[p].skuName + "】未在erp中查询到";
                }

                // A new line ID is read for every item, after the previous line has been inserted.
                int iDLsID = GetiDLsID(db);

                db.AddInParam("DLID", indexId);
                db.AddInParam("iCorID", null);
                // Every line uses the warehouse from the ERP settings, or an empty code when none
                // is set.
                db.AddInParam("cWhCode", erpcfg.KtypeInfo?.KUserCode ?? "");
                db.AddInParam("cInvCode", ptype.PUserCode);
                // The quantity fills both iQuantity and iNum. The item price fills the quoted,
                // unit and tax-inclusive prices, and the item total fills the money and sum
                // fields. Tax is fixed at 0, so money equals sum. For example, 2 units at 10 with
                // total 20 write iMoney 20 and iSum 20.
                db.AddInParam("iQuantity", details[p].qty);
                db.AddInParam("iNum", details[p].qty);
                db.AddInParam("iQuotedPrice", details[p].price);
                db.AddInParam("iUnitPrice", details[p].price);
                db.AddInParam("iTaxUnitPrice", details[p].price);
                db.AddInParam("iMoney", details[p].total);
                db.AddInParam("iTax", 0);
                db.AddInParam("iSum", details[p].total);
                db.AddInParam("iDisCount", 0);
                db.AddInParam("iNatUnitPrice", details[p].price);
                db.AddInParam("iNatMoney", details[p].total);
                db.AddInParam("iNatTax", 0);
                db.AddInParam("iNatSum", details[p].total);
                db.AddInParam("iNatDisCount", 0);
                db.AddInParam("iSettleNum", null);
                db.AddInParam("iSettleQuantity", null);
                db.AddInParam("iBatch", null);
                db.AddInParam("cBatch", null);
                db.AddInParam("bSettleAll", 0);
                db.AddInParam("cMemo", null);
                db.AddInParam("cFree1", null);
                db.AddInParam("cFree2", null);
                db.AddInParam("iTB", 0);
                db.AddInParam("dvDate", null);
                db.AddInParam("TBQuantity", 0);
                db.AddInParam("TBNum", null);
                db.AddInParam("iSOsID", null);
                db.AddInParam("iDLsID", iDLsID);
                db.AddInParam("KL", 100);
                db.AddInParam("KL2", 100);
                db.AddInParam("cInvName", ptype.PFullName);
                db.AddInParam("iTaxRate", 0);
                db.AddInParam("cDefine22", null);
                db.AddInParam("cDefine23", null);
                db.AddInParam("cDefine24", null);
                db.AddInParam("cDefine25", null);
                db.AddInParam("cDefine26", null);
                db.AddInParam("cDefine27", null);
                db.AddInParam("fOutQuantity", null);
                db.AddInParam("fOutNum", null);
                db.AddInParam("cItemCode", null);
                db.AddInParam("cItem_class", null);
                db.AddInParam("fSaleCost", 0);
                db.AddInParam("fSalePrice", 0);
                db.AddInParam("cVenAbbName", null);
                db.AddInParam("cItemName", null);
                db.AddInParam("cItem_CName", null);
                db.AddInParam("cFree3", null);
                db.AddInParam("cFree4", null);
                db.AddInParam("cFree5", null);
                db.AddInParam("cFree6", null);
                db.AddInParam("cFree7", null);
                db.AddInParam("cFree8", null);
                db.AddInParam("cFree9", null);
                db.AddInParam("cFree10", null);
                db.AddInParam("bIsSTQc", 0);
                db.AddInParam("iInvExchRate", 1);
                // The unit is taken from the product's Unit1 field.
                db.AddInParam("cUnitID", ptype.Unit1);
                db.AddInParam("cCode", null);
                db.AddInParam("iRetQuantity", null);
                db.AddInParam("fEnSettleQuan", null);
                db.AddInParam("fEnSettleSum", null);
                db.AddInParam("iSettlePrice", 0);
                db.AddInParam("cDefine28", null);
                db.AddInParam("cDefine29", null);
                db.AddInParam("cDefine30", null);
                db.AddInParam("cDefine31", null);
                db.AddInParam("cDefine32", null);
                db.AddInParam("cDefine33", null);
                db.AddInParam("cDefine34", null);
                db.AddInParam("cDefine35", null);
                db.AddInParam("cDefine36", null);
                db.AddInParam("cDefine37", null);
                db.AddInParam("dMDate", null);
                db.AddInParam("bGsp", 0);
                db.AddInParam("cGspState", null);
                db.AddInParam("cSoCode", null);
                db.AddInParam("cCorCode", null);
                db.AddInParam("iPPartSeqID", null);
                db.AddInParam("iPPartID", null);
                db.AddInParam("iPPartQty", null);
                db.AddInParam("cContractID", null);
                db.AddInParam("cContractTagCode", null);
                db.AddInParam("cContractRowGuid", null);
                db.AddInParam("iMassDate", null);
                db.AddInParam("cMassUnit", 0);
                db.AddInParam("bQANeedCheck", 0);
                db.AddInParam("bQAUrgency", 0);
                db.AddInParam("bQAChecking", 0);
                db.AddInParam("bQAChecked", 0);
                db.AddInParam("iQAQuantity", 0);
                db.AddInParam("iQANum", 0);
                db.AddInParam("cCusInvCode", null);
                db.AddInParam("cCusInvName", null);
                db.AddInParam("fsumsignquantity", null);
                db.AddInParam("fsumsignnum", null);
                db.AddInParam("cbaccounter", null);
                db.AddInParam("bcosting", 1);
                db.AddInParam("cordercode", null);
                db.AddInParam("iorderrowno", null);
                db.AddInParam("fcusminprice", 0);
                db.AddInParam("icostquantity", null);
                db.AddInParam("icostsum", null);
                db.AddInParam("ispecialtype", null);
                db.AddInParam("cvmivencode", null);
                db.AddInParam("iexchsum", null);
                db.AddInParam("imoneysum", null);
                // Row numbers start at 1, so the third item gets irowno 3.
                db.AddInParam("irowno", p + 1);
                db.AddInParam("frettbquantity", null);
                db.AddInParam("fretsum", null);
                db.AddInParam("iExpiratDateCalcu", 0);
                db.AddInParam("dExpirationdate", null);
                db.AddInParam("cExpirationdate", null);
                db.AddInParam("cbatchproperty1", null);
                db.AddInParam("cbatchproperty2", null);
                db.AddInParam("cbatchproperty3", null);
                db.AddInParam("cbatchproperty4", null);
                db.AddInParam("cbatchproperty5", null);
                db.AddInParam("cbatchproperty6", null);
                db.AddInParam("cbatchproperty7", null);
                db.AddInParam("cbatchproperty8", null);
                db.AddInParam("cbatchproperty9", null);
                db.AddInParam("cbatchproperty10", null);
                db.AddInParam("dblPreExchMomey", null);
                db.AddInParam("dblPreMomey", null);
                db.AddInParam("idemandtype", null);
                db.AddInParam("cdemandcode", null);
                db.AddInParam("cdemandmemo", null);
                db.AddInParam("cdemandid", null);
                db.AddInParam("idemandseq", null);
                db.AddInParam("cvencode", null);
                db.AddInParam("cReasonCode", null);
                db.AddInParam("cInvSN", null);
                db.AddInParam("iInvSNCount", null);
                db.AddInParam("bneedsign", 0);
                db.AddInParam("bsignover", 0);
                db.AddInParam("bneedloss", 0);
                db.AddInParam("flossrate", null);
                db.AddInParam("frlossqty", 0);
                db.AddInParam("fulossqty", null);
                db.AddInParam("isettletype", null);
                db.AddInParam("crelacuscode", null);
                db.AddInParam("cLossMaker", null);
                db.AddInParam("dLossDate", null);
                db.AddInParam("dLossTime", null);
                db.AddInParam("icoridlsid", null);
                db.AddInParam("fretoutqty", null);
                db.AddInParam("body_outid", null);
                db.AddInParam("fVeriBillQty", null);
                db.AddInParam("fVeriBillSum", null);
                db.AddInParam("fVeriRetQty", null);
                db.AddInParam("fVeriRetSum", null);
                db.AddInParam("fLastSettleQty", null);
                db.AddInParam("fLastSettleSum", null);
                db.AddInParam("cBookWhcode", null);
                db.AddInParam("cInVouchType", null);
                db.AddInParam("cPosition", null);
                db.AddInParam("fretqtywkp", null);
                db.AddInParam("fretqtyykp", null);
                db.AddInParam("frettbqtyykp", null);
                db.AddInParam("fretsumykp", null);
                db.AddInParam("dkeepdate", null);
                db.AddInParam("cSCloser", null);
                db.AddInParam("isaleoutid", null);
                db.AddInParam("bsaleprice", 1);
                // Every imported line is written as a non-gift line.
                db.AddInParam("bgift", 0);
                db.AddInParam("bmpforderclosed", 0);
                // The line barcode extends the header's barcode with the row number. For example,
                // ERP number X on the third line gives "||SA01|X|3".
                db.AddInParam("cbSysBarCode", string.Format("||SA01|{0}|{1}", erpOrderCode, p + 1));
                db.AddInParam("fxjquantity", null);
                db.AddInParam("fxjnum", null);
                db.AddInParam("bIAcreatebill", 0);
                db.AddInParam("cParentCode", null);
                db.AddInParam("cChildCode", null);
                db.AddInParam("fchildqty", null);
                db.AddInParam("fchildrate", null);
                db.AddInParam("iCalcType", null);
                db.AddInParam("fappretwkpqty", null);
                db.AddInParam("fappretwkpsum", null);
                db.AddInParam("fappretykpqty", null);
                db.AddInParam("fappretykpsum", null);
                db.AddInParam("fappretwkptbqty", null);
                db.AddInParam("fappretykptbqty", null);
                db.AddInParam("irtnappid", null);
                db.AddInParam("crtnappcode", null);
                db.AddInParam("fretailrealamount", null);
                db.AddInParam("fretailsettleamount", null);
                db.AddInParam("cFactoryCode", null);
                db.AddInParam("GCSourceId", null);
                db.AddInParam("GCSourceIds", null);

                // Each line is inserted with its own parameters, added just above.
                bool result = db.ExecSQL(OrderDetailSql);

                if (result == false)
                {
                    // A failed insert stops the loop, and the message names the product so it can
                    // appear in the log.
                    return "导入订单明细失败【" + details[p].skuName + "】";
                }
            }

            // An empty string tells AddErpOrder that every line was inserted.
            return "";
        }

        #endregion 新增订单
    }
}
