/*
 * Imports shop orders and returned orders into the ERP's draft bill tables as header rows and line
 * rows, and queries how shop orders are linked to ERP bills. ImportOrder sends each order through
 * a mutex keyed by orderID into AddErpOrder. AddErpOrder opens a transaction and writes the bill
 * header (AddOrderIndex), the item lines (AddOrderDetail), a freight line and a discount line,
 * then records the order-to-bill relation and commits; a failure at any step rolls back and writes
 * a log entry. Returned orders take the same header-then-lines path through AddErpReturnedOrder.
 * The IDataBase object collects parameters from AddInParam until a query or procedure runs, so
 * parameters must be added before the statement that uses them, and the stored-procedure paths
 * call ClearParam afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.QueryResult;
using MethodResult = RALDALIN.Client.Model.MethodResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.ZYJS.Base
{
    /// <summary>
    /// 订单管理
    /// </summary>
    public class Order : IOrder
    {
        /// <summary>
        /// 单据类型
        /// </summary>
        public const string Billtype = "10";

        /// <summary>
        /// 退货单单据类型
        /// </summary>
        public const string ReturnedBilltype = "11";

        /// <summary>
        /// 表标记
        /// </summary>
        public const int nTableTag = 1;

        /// <summary>
        /// 删除存在草稿箱中的单据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            // Selects the shop's non-cancelled order together with its draft index row, if one
            // exists. Only a draft in state 2, or an order with no draft at all, passes the
            // filter.
            string sql = @"select a.orderID,a.erpOrderNo,a.issync,b.billstates,b.billid
                            from RaldalinNewOrder a
                            left join billdraftidx b on a.erpOrderNo = b.billnumber
                            where a.isCancel = 0  and (b.billstates=2 or b.billstates is null) and a.shopId = '" + cfg.shopID.ToString() + "' and a.orderID=@orderID";
            // Adds a bill-type condition to the db object's where list alongside the orderID
            // parameter, before the raw SQL runs.
            db.AddInWhere("b.billtype", Billtype);
            db.AddInParam("orderID", order.orderID);

            DataRow dr = db.GetDataRow(sql);
            // When no row matches there is nothing to delete, and this counts as success.
            if (dr == null) return true;

            // The draft row is deleted only when the billstates value converts to true through
            // ToBoolean. Any other value leaves the draft alone and still returns true.
            if (dr["billstates"].ToBoolean())
            {
                // The delete repeats the state condition, so a draft whose state changed after the
                // select is not removed.
                sql = $"delete from billdraftidx where  billid=@billid and (billstates=2 or billstates is null)";
                db.AddInParam("billid",dr["billid"].ToString());
                var delres = db.ExecSQL(sql);
                // A failed delete returns false to the caller. A successful delete falls through
                // to true.
                if (!delres)
                    return delres;
            }
            return true;
        }
      
        /// <summary>
        /// 取消订单列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetCancelList(IDataBase db, RaldalinConfig cfg, Dictionary<string,string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            // Builds a paged query with the db builder. AddSelect sets the FROM clause with a left
            // join to the posted index, so Erpdraft carries that bill's billstates, or null when
            // no posted bill exists.
            db.AddSelect(@"RaldalinNewOrder a 
                            left join billidx b on a.erpOrderNo = b.billnumber", "");
            db.ColumnNames = @"a.orderID,a.erpOrderNo,a.issync,a.finalFee,a.dlyfee,b.billstates as Erpdraft ";
            // Only cancelled orders of the configured shop are listed.
            db.AddInWhere("a.isCancel", "1");
            db.AddInWhere("a.shopId", cfg.shopID.ToString());

            db.PageSize = pageSize;
            db.SortColumnNames = "a.updateTime desc";
            // The builder returns a single page as a table, fills rowCount and pageCount, and the
            // rows are mapped to RaldalinNewOrder entities.
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinNewOrder>();     
        }

        public override PageResult<List<RaldalinNewOrder>> GetCancelList(IDataBase db, QueryPageParam query)
        {

            // A shopId of zero or below is rejected with the same ArgumentNullException as a null
            // query.
            if (query == null || query.shopId <= 0)
                throw new System.ArgumentNullException(nameof(query));

            db.AddSelect(@"RaldalinNewOrder a 
                            left join billidx b on a.erpOrderNo = b.billnumber", "");
            db.ColumnNames = @"a.orderID,a.erpOrderNo,a.issync,a.finalFee,a.dlyfee,b.billstates as Erpdraft ";
            db.AddInWhere("a.isCancel", "1");
            db.AddInWhere("a.shopId", query.shopId.ToString());
            // A non-blank keyword is applied as an extra where condition on a.orderID. A blank
            // keyword lists all cancelled orders of the shop.
            if (!string.IsNullOrWhiteSpace(query.keyword))
                db.AddInWhere("a.orderID", query.keyword);
            db.PageSize = query.pageSize;
            db.SortColumnNames = "a.updateTime desc";
            int rowCount;
            int pageCount;
            // query.pageIndex selects the page. The counts come back through the out variables
            // declared just above.
            var ret= db.GetResultToTable(query.pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinNewOrder>();

            // The result echoes pageSize and the computed counts. pageIndex is not copied into it.
            return new PageResult<List<RaldalinNewOrder>> {
                data=ret,
                pageCount=pageCount,
                pageSize=query.pageSize,
                rowCount=rowCount
            };
        }

        /// <summary>
        /// 查询待修复订单
        /// </summary>
        /// <param name="shopId">账套Id</param>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetRepairList(IDataBase db, int shopId)
        {
            // The order state used to pick candidates comes from the shop's import settings.
            string orderState = OrderImportUtil.GetImportOrderState(db, shopId);
            // Unions two sets of original orders. The first holds orders in the import state that
            // have no new-order row linked to either a posted bill or a draft. The second holds
            // orders in TRADE_CLOSED state that still have a non-cancelled, unsynced new-order row
            // linked to a draft whose state is 2 or null.
            string sql = $@"
             select userCode,orderID,OriginalInfo from RaldalinOriginalOrder raldalin
             where
             raldalin.shopId={shopId}  and raldalin.OrderState='{orderState}'
             and NOT exists(
             select a.orderID
             from  RaldalinNewOrder a 
             left join billidx b on a.erpOrderNo=b.billnumber and  a.shopId={shopId} 
             left join BillDraftidx c1 on a.erpOrderNo=c1.billnumber and  a.shopId={shopId} 
             where a.shopId={shopId}  and a.orderID=raldalin.orderID and 
              (a.erpOrderNo=b.billnumber or a.erpOrderNo=c1.billnumber)
             )
             union all
             select userCode,orderID,OriginalInfo from RaldalinOriginalOrder raldalin
             where
             raldalin.shopId={shopId}  and raldalin.OrderState='TRADE_CLOSED'
             AND exists(
             select a.orderID
             from  RaldalinNewOrder a 
             left join BillDraftidx b on a.erpOrderNo=b.billnumber and a.shopId={shopId}
             where a.shopId={shopId} and (b.billstates=2 or b.billstates is null)  and a.orderID=raldalin.orderID and  a.erpOrderNo=b.billnumber
             and a.isCancel=0 and a.issync=0
             )";
            // Both union branches return only userCode, orderID and OriginalInfo, so only those
            // fields are filled on the returned entities.
            return db.GetEntityList<RaldalinNewOrder>(sql);
        }

        /// <summary>
        /// 查询待修复订单
        /// </summary>
        /// <param name="shopId">账套Id</param>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetRepairSaleOrderList(IDataBase db, int shopId)
        {
            // Uses the same two-branch shape as GetRepairList, but the link is checked against
            // orderidx instead of billidx and BillDraftidx. The closed branch requires an orderidx
            // match with no draft-state condition.
            string orderState = OrderImportUtil.GetImportOrderState(db, shopId);
            string sql = $@"
             select userCode,orderID,OriginalInfo from RaldalinOriginalOrder raldalin
             where
             raldalin.shopId={shopId}  and raldalin.OrderState='{orderState}'
             and NOT exists(
             select a.orderID
             from  RaldalinNewOrder a 
             left join orderidx b on (a.erpOrderNo=b.billnumber) and a.shopId={shopId}
             where a.shopId={shopId} and (a.erpOrderNo=b.billnumber) and a.orderID=raldalin.orderID 
             )
             union all
             select userCode,orderID,OriginalInfo from RaldalinOriginalOrder raldalin
             where
             raldalin.shopId={shopId}  and raldalin.OrderState='TRADE_CLOSED'
             AND exists(
             select a.orderID
             from  RaldalinNewOrder a 
             left join orderidx b on (a.erpOrderNo=b.billnumber) and a.shopId={shopId}
             where a.shopId={shopId} and (a.erpOrderNo=b.billnumber) and a.orderID=raldalin.orderID 
             and a.isCancel=0 and a.issync=0
             )";
            return db.GetEntityList<RaldalinNewOrder>(sql);
        }

        public override DataTable GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            // The first result set lists lines of the posted sale bill (billstates 0, type 10)
            // whose number is erpBillcode, joined to the shop's SKU relations. It is limited to
            // SKUs whose order items still have erpQty below qty. Gift flag and itemID are
            // returned as 0 constants.
            var sql = @"
                        select 
                        b.product_id AS PtypeId,a.quantity AS Qty,b.product_id AS Pid,0 as IsGift,q.EcShopSkuID,q.OwnerID,0 as itemID
                        from salemanagebill a
                        left join Products b ON  a.p_id=b.product_id 
                        left join RaldalinProductRelations q on b.product_id=q.ErpProductID  and q.shopID=@shopID
                        where  b.product_id=q.ErpProductID  and 
                        a.bill_id in(
                        select bi.billid from billidx bi WHERE bi.billnumber=@erpBillcode AND bi.billstates=0 and BillType='10' 
                        )
                        and  q.EcShopSkuID  in(select  goodsID  from  RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID);";
            // The second statement is appended to the same batch and returns the shop's
            // outstanding order items (erpQty < qty), sorted by itemID and then goodsType.
            sql = sql + $" select * from  RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID order BY itemID asc,goodsType asc;";

            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            db.AddInParam("shopID", cfg.shopID);
            // GetDataSet returns the two result sets in statement order: Tables[0] holds the ERP
            // lines and Tables[1] the shop items, which the callback util combines.
            var ds = db.GetDataSet(sql);
            //回调方法里只需获取 code SkuID qty price name 
            return OrderCallBackUtil.GetOrderItems(new OrderCallBackParam
            {
                ErpDt = ds.Tables[0],
                ecdt = ds.Tables[1]
            });
        }


        public override List<RaldalinNewOrder> GetExistsOrder(IDataBase db, int shopId, List<string> orderIds)
        {
            // Adds one parameter per id, named orderId0, orderId1 and so on. For example, two ids
            // give the placeholder list "@orderId0,@orderId1".
            var orderIdParamNames = new List<string>();
            for (int i = 0; i < orderIds.Count; i++)
            {
                string paramName = "orderId" + i;
                db.AddInParam(paramName, orderIds[i]);
                orderIdParamNames.Add("@" + paramName);
            }
            var orderIdListString = string.Join(",", orderIdParamNames);
            // The same placeholder list fills both union branches, one against drafts and one
            // against posted bills. An order linked in both tables therefore appears twice. shopId
            // is formatted straight into the text.
            string sql = string.Format(@"select a.orderID,a.erpOrderNo 
                            from RaldalinNewOrder a 
                            LEFT JOIN BillDraftidx b on a.erpOrderNo=b.billnumber
                            where (a.erpOrderNo=b.billnumber)  
                            and a.orderID in ({0}) and a.shopID='{1}'
                            union all
                            select a.orderID,a.erpOrderNo 
                            from RaldalinNewOrder a 
                            LEFT JOIN billidx b on a.erpOrderNo=b.billnumber
                            where (a.erpOrderNo=b.billnumber)  
                            and a.orderID in ({2}) and a.shopID='{3}'", orderIdListString, shopId, orderIdListString, shopId);
            return db.GetDataTable(sql).ToEntitiyList<RaldalinNewOrder>();
        }


        /// <summary>
        /// 获取未同步的订单列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {
            // Selects unsynced orders (issync 0 or 2) that are not cancelled and are linked to a
            // posted sale bill (billstates 0, type 10). The bill's inbound storage is mapped to
            // the shop storage through the relations table, with 0 when no mapping exists. Waybill
            // and phone are returned empty.
            string sql = @" select a.orderID,a.erpOrderNo,a.issync,'' as erpWaybillcode,'' as erpTEL,b.sin_id as storageID,a.shopId,
                            isnull((select top 1 EcShopStorageID from RaldalinStorageRelations where ErpStorageID=k.storage_id and shopID=a.shopID),0) as EcShopStorageID
                            from  RaldalinNewOrder a 
                            left join billidx b on a.erpOrderNo=b.billnumber
                            left join Storages  k  on k.storage_id=b.sin_id
                            where (a.issync=0 or a.issync=2) and a.isCancel=0 AND b.billstates=0 and b.BillType='10' and a.shopId='" + shopId.ToString() + "'";

            return db.GetEntityList<RaldalinNewOrder>(sql);
        }


        public override ImportOrderResult ImportOrder(RaldalinConfig cfg, int jobbatchId, List<OrderIndexResult> orders)
        {
            // existCount is left at its default and only incremented by the switch below.
            ImportOrderResult result = new ImportOrderResult
            {
                successCount = 0,
                failCount = 0,
            };

            // A null or empty list returns all-zero counts without touching the database.
            if (orders == null || orders.Count == 0) return result;

            int cnt = orders.Count;
            string importReslut;
            for (int i = 0; i < cnt; i++)
            {
                // Each order gets its own delegate and its own Clone of the config, and that clone
                // is passed both to AddErpOrder and to callEvent.
                var action = new MutexHelperAction(AddErpOrder);
                RaldalinConfig newcfg = (RaldalinConfig)cfg.Clone();
                // GetMutexExec runs AddErpOrder under a mutex named by the orderID and returns its
                // string: "1" for imported, "" for an existing bill number, or another value for
                // failure.
                importReslut = MutexHelper.GetMutexExec(orders[i].orderID, action, newcfg, jobbatchId, orders[i]);
                switch (importReslut)
                {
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

                // An order whose bill already exists counts as success for the event. Only genuine
                // failures report false.
                bool isSuccess = importReslut == "1" || importReslut == "" ? true : false;
                callEvent(newcfg, orders[i], isSuccess);

            }


            return result;
        }

        /// <summary>
        /// 添加订单
        /// </summary>
        /// <param name="cfg">配置对象</param>
        /// <param name="jobbatchId">工作批次号</param>
        /// <param name="order">订单信息</param>
        /// <returns>1 成功，0失败 ,空表示订单已存在</returns>
        public virtual string AddErpOrder(RaldalinConfig cfg, int jobbatchId, OrderIndexResult order)
        {
            // An empty ErpOrderNo makes the bill number come from
            // BillNumberHelper.GetErpNumber(orderID), and the relation is recorded as not
            // original.
            return AddErpOrder(cfg, jobbatchId, order, "");
        }

        /// <summary>
        /// 添加订单
        /// </summary>
        /// <param name="cfg">配置对象</param>
        /// <param name="jobbatchId">工作批次号</param>
        /// <param name="order">订单信息</param>
        /// <param name="ErpOrderNo">外部订单号</param>
        /// <returns>1 成功，0失败 ,空表示订单已存在</returns>
        public virtual string AddErpOrder(RaldalinConfig cfg, int jobbatchId, OrderIndexResult order, string ErpOrderNo)
        {
            // Runs the whole import for one order on the shop's database. Config and customer
            // lookups run before the transaction, and the header, lines, freight, discount and
            // relation are written inside it. Each failure path logs the reason with level 2, and
            // exceptions log with level 3.
            RALDALINOrderLogDal ql = new RALDALINOrderLogDal();

            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                // A null ERP config means the base settings are missing. The order is logged and
                // reported as "0" before any transaction starts.
                RaldalinConfigErp erpCfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);

                if (erpCfg == null)
                {
                    ql.addLog(cfg.shopID, jobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2);
                    return "0";
                }

                //getBtype
                BtypeInfo btypeInfo = SyncFactory.GetCustomer(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg, order);
                erpCfg = OrderImportUtil.GetOrderErpCfg(db, erpCfg, btypeInfo, cfg, order);

                //单据的日期保存为  年月日  时间去掉
                order.createTime = order.createTime.ToDateTimeIfNull(DateTime.MinValue).ToString("yyyy-MM-dd 00:00:00.000");

                db.BeginTransaction();
                // -1 from the index insert, a duplicate number, is reported as "" and so counted
                // as already existing; any other non-positive id is a failure.
                int BillID =AddOrderIndex(db, cfg, erpCfg, order,ErpOrderNo);
                if (BillID == -1) return "";
                if (BillID < 1)
                {
                    db.RollbackTransaction();
                    ql.addLog(cfg.shopID, jobbatchId, order, "订单导入失败", 2);
                    return "0";
                }
                //添加明细
                string isSuccess = AddOrderDetail(db, cfg, erpCfg, BillID, order.orderItems, order.createTime.ToDateTimeIfNull(DateTime.MinValue));
                // Each helper returns an empty string on success and a message on failure. That
                // message becomes the log text.
                if (!string.IsNullOrEmpty(isSuccess))
                {
                    db.RollbackTransaction();
                    ql.addLog(cfg.shopID, jobbatchId, order, isSuccess, 2);
                    return "0";
                }

                //添加运费
                isSuccess = AddOrderDetailDlyFee(db, cfg, erpCfg, BillID, order, order.createTime.ToDateTimeIfNull(DateTime.MinValue));
                if (!string.IsNullOrEmpty(isSuccess))
                {
                    db.RollbackTransaction();
                    ql.addLog(cfg.shopID, jobbatchId, order, isSuccess, 2);
                    return "0";
                }

                //添加优惠(订单优惠+优惠券优惠)
                isSuccess = AddPmtFee(db, BillID, order);
                if (!string.IsNullOrEmpty(isSuccess))
                {
                    db.RollbackTransaction();
                    ql.addLog(cfg.shopID, jobbatchId, order, isSuccess, 2);
                    return "0";
                }
                // 建立关系
                bool isOrign = false;
                // A caller-supplied bill number marks the relation as original. Otherwise the
                // number is regenerated from orderID with the same helper AddOrderIndex used, so
                // the relation points at the bill just written.
                if (!string.IsNullOrWhiteSpace(ErpOrderNo))
                {
                    isOrign = true;
                }
                else
                {
                    ErpOrderNo = BillNumberHelper.GetErpNumber(order.orderID);
                }

                // The relation row is written inside the same transaction, so a failure here also
                // undoes the bill rows.
                if (!new RaldalinOrderDal().addRelation(db, cfg, order, ErpOrderNo, isOrign))
                {
                    db.RollbackTransaction();
                    ql.addLog(cfg.shopID, jobbatchId, order, "订单导入失败", 2);
                    return "0";
                }

                // The success log receives the number and db, unlike the failure logs, and it is
                // written before the commit.
                ql.addLog(cfg.shopID, jobbatchId, order, "导入订单成功", 1, ErpOrderNo, db);
                db.CommitTransaction();

                return "1";
            }
            catch (Exception ex)
            {
                // Any exception, including the one GetPtypeMoney throws for an unmapped product,
                // rolls back and is logged with level 3.
                db.RollbackTransaction();
                ql.addLog(cfg.shopID, jobbatchId, order, "导入订单引发异常:" + ex.Message, 3);
                return "0";
            }
            finally
            {
                // DestroyTransaction runs on every exit path, including the early "" return and
                // the catch.
                db.DestroyTransaction();
            }
        }

        #region 重写方法

        /// <summary>
        /// 添加订单至草稿箱
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="index"></param>
        /// <returns>新增的订单建标识 -1 表示系统存在相同的单据号</returns>
        public virtual int AddOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, string ErpOrderNo = "")
        {
            // An empty ErpOrderNo falls back to the number derived from orderID, which is the same
            // derivation AddErpOrder uses for the relation.
            string billCode = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
                billCode = BillNumberHelper.GetErpNumber(index.orderID);

            //通过单据号判断是否存在
            var exists = ExistsBill(db, billCode, Billtype);
            if (exists != null && exists.Rows.Count > 0) return -1;
            var sp_name = "Ts_b_InsertBillIndexDraft"; //使用中途存在单据号相同的情况

            // The customer id is the rec of the resolved customer when one was attached to the
            // config, otherwise the configured default customer id.
            var btypeId = erpcfg.BtypeInfo?.Brec.ToString() ?? erpcfg.BTypeId;
            // The customer record supplies PriceMode and ApTotal for the header. When it is null,
            // PriceMode is 0 and ArApTotal is "0".
            var btypeinfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetBtypeInfoByBrec(db, btypeId);

            // The bill note is built by the import util with a limit of 100.
            var comment = OrderImportUtil.GetCommentStr(index, cfg, 100);

            // jsye starts as finalFee. When items exist it is replaced by GetPtypeMoney, which
            // returns item totals plus rounded tax plus freight. For example, total 100 at TaxRate
            // 13 gives 113, and with freight 10 gives 123.
            decimal ysaFee = index.finalFee.ToDecimalIfNull(0);
            if (index.orderItems != null && index.orderItems.Count > 0)
            {
                ysaFee = GetPtypeMoney(db, cfg.shopID, index);
            }

            // nRET is a string output parameter through which the procedure returns the new header
            // id.
            db.AddOutParam("nRET", DbType.String, 1000);
            db.AddInParam("nVchCode", 0);
            db.AddInParam("nTableTag", 1);
            db.AddInParam("billid", 0);
            db.AddInParam("billdate", index.createTime);
            db.AddInParam("billnumber", billCode);
            db.AddInParam("billtype", Billtype);
            db.AddInParam("a_id", 0);
            db.AddInParam("c_id", btypeId);
            db.AddInParam("e_id", erpcfg.ETypeId);
            db.AddInParam("sout_id", erpcfg.KTypeId);
            db.AddInParam("sin_id", erpcfg.KTypeId);
            db.AddInParam("auditman", 0);
            // The entry person is the second employee id when set, otherwise the main employee id.
            db.AddInParam("inputman", !string.IsNullOrEmpty(erpcfg.EtypeId2) ? erpcfg.EtypeId2 : erpcfg.ETypeId);
            // ysmoney stays the order's finalFee, while jsye carries the tax-inclusive sum
            // computed above.
            db.AddInParam("ysmoney", index.finalFee);
            db.AddInParam("ssmoney", 0);
            db.AddInParam("quantity", index.itemsQty);
            db.AddInParam("taxrate", 0);
            // The header is written with billstates 2, the draft state that delErpOrder and the
            // repair queries look for.
            db.AddInParam("billstates", 2);
            db.AddInParam("order_id", 0);
            db.AddInParam("department_id", erpcfg.DTypeId);
            db.AddInParam("posid", "");
            db.AddInParam("region_id", "");
            db.AddInParam("auditdate", "1899-12-30 00:00:00");
            db.AddInParam("skdate", "1899-12-30 00:00:00");
            db.AddInParam("jsye", ysaFee);
            db.AddInParam("jsflag", "");
            db.AddInParam("note", comment);
            db.AddInParam("summary", "");
            db.AddInParam("invoice", 0);
            db.AddInParam("invoiceNO", "");
            db.AddInParam("invoiceTotal", 0);
            db.AddInParam("businesstype", 0);
            db.AddInParam("m_id", 0);
            db.AddInParam("note1", billCode); //冗余字段，用于保存原单号
            db.AddInParam("note2", "");
            db.AddInParam("note3", "");

            db.AddInParam("OldHisBill_ID", 0);
            db.AddInParam("TranType", "");
            db.AddInParam("GetProductType", "");
            db.AddInParam("PayType", "");
            db.AddInParam("PriceMode", btypeinfo?.PriceMode ?? 0);
            db.AddInParam("ArApTotal", string.IsNullOrEmpty(btypeinfo?.ApTotal) ? "0" : ("-" + btypeinfo.ApTotal));

            db.AddInParam("VIPCardID", 0);
            db.AddInParam("hyc_id", 0);
            db.AddInParam("hya_id", 0);
            db.AddInParam("hytotal", 0);

            db.AddReturnParam();
            // The procedure runs, its nRET output is read, and ClearParam then empties the shared
            // parameter list so the line inserts that follow start clean.
            db.ExecScalarByProc(sp_name);

            string retMsg = db.GetOutParamValue<string>("nRET");
            db.ClearParam();
            //成功返回的是　orderindex的billid，失败返回的是0
            return retMsg.ToInt32IfNull(0);
        }

        /// <summary>
        /// 导入订单明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="details"></param>
        /// <param name="BillDate"></param>
        /// <returns></returns>
        public virtual string AddOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<OrderDetailResult> details, DateTime BillDate)
        {
            // Every item goes through the same draft-line procedure, one call per item. A failure
            // returns at once, leaving earlier lines for the caller's rollback to undo.
            var sp_name = "Ts_b_InsertBillDetailDraft";
            // Products and their units for all SKUs of the order are fetched in one call. Each
            // item then filters these tables in memory.
            PtypeQuery ptypeInfo = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details);

            for (int i = 0, count = details.Count; i < count; i++)
            {
                // The first product row whose EcShopSkuID equals the item's skuId supplies
                // ptypeid, prec and TaxRate.
                var ptypeInfoArr = ptypeInfo.ptype.FilterDataTable("EcShopSkuID='" + details[i].skuId + "'");
                var ptypeId = ptypeInfoArr == null || ptypeInfoArr.Rows.Count == 0 ? "" : ptypeInfoArr.Rows[0]["ptypeid"].ToString();
                var ptypeRec = ptypeInfoArr == null || ptypeInfoArr.Rows.Count == 0 ? "" : ptypeInfoArr.Rows[0]["prec"].ToString();

                // A missing id, or an id of -1 or -2, rejects the whole order with a message
                // naming the SKU.
                if (string.IsNullOrEmpty(ptypeId) || ptypeId == "-1" || ptypeId == "-2") return "商品：【" + details[i].skuName + "】未设置商品对应关系";
                //获取明细单位信息及单位数量
                var unitInfoArr = ptypeInfo.ptypeUnits.FilterDataTable("prec='" + ptypeRec + "'");
                // GetPtypeUnit decides the unit and its conversion rate. Its ext1 carries that
                // unit's retail price.
                MethodResult.PtypeUnitAdpterResult unitInfo = GetPtypeUnit(db, cfg, unitInfoArr, ptypeInfoArr, details[i]);

                var retailPrice = Convert.ToDecimal(unitInfo.ext1);//零售价默认取出转换率为1的商品零售价
                var unitId = unitInfo.unitId;

                // TaxRate is stored as a percentage. For example, 13 becomes 0.13.
                decimal taxRate = ptypeInfoArr.Rows[0]["TaxRate"].ToDecimalIfNull() / 100;
                decimal price = details[i].price.ToDecimal(0);
                decimal quantity = details[i].qty.ToDecimal(0);
                decimal total = details[i].total.ToDecimal(0);

                // When the matched unit is not the base unit, price and quantity switch to the
                // order's max-unit values; the quantity parameter and the retail total use the
                // converted quantity.
                if (unitInfo.Rate != 1)
                {
                    price = details[i].maxPrice.ToDecimal(0);
                    quantity = details[i].maxQty.ToDecimal(0);
                }


                decimal Qty = quantity;
                db.AddOutParam("nRET", DbType.Int32, 10000);
                db.AddInParam("nTableTAG", 1);
                db.AddInParam("nID", 0);
                db.AddInParam("bill_id", indexId);
                db.AddInParam("a_id", 0);
                db.AddInParam("p_id", ptypeRec);
                db.AddInParam("batchno", "");
                db.AddInParam("quantity", Qty);
                // Cost uses mktPrice, and costtotal multiplies it by the original qty even when
                // quantity switched to maxQty. For example, mktPrice 5 and qty 12 give 60.
                db.AddInParam("costprice", details[i].mktPrice.ToDecimalIfNull());
                db.AddInParam("costtotal", details[i].mktPrice.ToDecimalIfNull() * details[i].qty.ToDecimalIfNull());
                db.AddInParam("price", price);
                db.AddInParam("total", total);
                db.AddInParam("discount", 1);
                // Only the tax amount is rounded to two places, while taxprice is left unrounded.
                // For example, total 99.90 at 0.13 gives 12.987, rounded to 12.99, and a taxtotal
                // of 112.89.
                var taxtotal = Math.Round(total * taxRate, 2);
                var taxprice = price * taxRate + price;

                db.AddInParam("discountprice", price);//零售价
                db.AddInParam("totalmoney", total);//无税金额
                db.AddInParam("taxprice", taxprice);
                db.AddInParam("taxtotal", total + taxtotal);
                db.AddInParam("taxmoney", taxtotal);
                db.AddInParam("retailprice", retailPrice); //零售单价
                db.AddInParam("retailtotal", Qty * retailPrice); //零售额
                db.AddInParam("makedate", "1899-12-30 00:00:00");
                db.AddInParam("validdate", "");
                db.AddInParam("qualitystatus", "");
                db.AddInParam("price_id", "");
                // The storage id is the rec of the resolved storage when present, otherwise the
                // configured storage id.
                db.AddInParam("ss_id", erpcfg.KtypeInfo?.Krec ?? erpcfg.KTypeId);
                db.AddInParam("sd_id", 0);
                db.AddInParam("order_id", 0);
                db.AddInParam("location_id", 0);
                db.AddInParam("b_id", 0);
                db.AddInParam("commissionflag", 0);
                db.AddInParam("comment", "");
                db.AddInParam("unitid", unitId);
                db.AddInParam("taxrate", taxRate);
                db.AddInParam("location_id2", 0);
                db.AddInParam("iotag", 0);
                db.AddInParam("invoiceno", "");
                db.AddInParam("invoice", 0);
                db.AddInParam("invoiceTotal", 0);
                db.AddInParam("OrgBillID", 0);
                db.AddInParam("ColorID", 0);
                db.AddInParam("SizeID", 0);
                db.AddInParam("Status", 0);
                int aoid = 0;
                // Items with productType 1 are gifts: a positive price gives aoid 7 and a zero or
                // negative price gives 6. All other items keep aoid 0.
                if (details[i].productType.ToInt32IfNull(0) == 1)//赠品
                {
                    if (details[i].price.ToDecimalIfNull(0) > 0)//赠品促销
                    {
                        aoid = 7;
                    }
                    else//赠品
                    {
                        aoid = 6;
                    }
                }
                db.AddInParam("aoid", aoid); //活动类型 -1正常 1补货 2调货 3盘点 4初始化 6赠品 7赠品促销 8促销(买送)
                db.AddInParam("businessType", 0);
                db.AddInParam("jsPrice", 0);
                db.AddInParam("ComeQty", 0);

                db.AddInParam("RowTag", 0);
                db.AddInParam("history", "");
                db.AddInParam("pricetype", "");
                db.AddInParam("field1", "");
                db.AddInParam("field2", "");
                db.AddInParam("field3", "");
                db.AddInParam("field4", "");
                db.AddReturnParam();
                db.ExecScalarByProc(sp_name);
                // nRET is read as an int here. A value below 1 fails the item and returns its SKU
                // name in the message.
                int retMsg = db.GetOutParamValue<int>("nRET");
                db.ClearParam();

                //成功返回的是 bill_id,失败返回的是0
                if (retMsg < 1) return "导入订单明细失败【" + details[i].skuName + "】";

            }

            return "";
        }

        /// <summary>
        /// 导入运费关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="index"></param>
        /// <param name="BillDate"></param>
        /// <returns></returns>
        public virtual string AddOrderDetailDlyFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult index, DateTime BillDate)
        {
            // The freight line is skipped, returning "" as success, when there is no extra config,
            // no freight setting, or the freight is zero or less. The line itself uses
            // DlyFeePTypeId from the ERP config.
            var dlyFee = index.dlyFee.ToDecimalIfNull(0);
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec) || dlyFee <= 0)
                return "";
            var sp_name = "Ts_b_InsertBillDetailDraft";
            var ptypeId = erpcfg.DlyFeePTypeId;
            // The unit comes from GetCurrentPtypeUnitId with an empty unit name and rate 1, which
            // ends at the product's first unit when no named unit matches.
            var unitId = GetCurrentPtypeUnitId(db, cfg, ptypeId, "", 1);

            // Freight is booked as a single unit priced at the freight amount, so price, cost and
            // total are all equal.
            decimal price = dlyFee;
            decimal quantity = 1;
            decimal total = quantity * price;

            // When the product has a price row for the chosen unit, its retail price and
            // percentage tax rate are used. Otherwise the retail price is the freight amount and
            // the tax rate is 0.
            DataTable ptypePriceInfo = GetPtypePriceInfo(db, ptypeId);
            decimal zsPrice = dlyFee;
            decimal taxRate = 0;
            if (ptypePriceInfo != null)
            {
                var unitInfoArr = ptypePriceInfo.Select("u_id=" + unitId);
                var UnitInfo = unitInfoArr.FirstOrDefault();
                if (UnitInfo != null)
                {
                    zsPrice = UnitInfo["retailprice"].ToDecimalIfNull(0);
                    taxRate = UnitInfo["TaxRate"].ToDecimalIfNull(0) / 100;
                }
            }


            // For example, freight 10 at a 6 percent rate gives a taxmoney of 0.60 and a taxtotal
            // of 10.60.
            var taxtotal = Math.Round(total * taxRate, 2);
            var taxprice = price * taxRate + price;
            db.AddOutParam("nRET", DbType.Int32, 10000);
            db.AddInParam("nTableTAG", 1);
            db.AddInParam("nID", 0);
            db.AddInParam("bill_id", indexId);
            db.AddInParam("a_id", 0);
            db.AddInParam("p_id", ptypeId);
            db.AddInParam("batchno", "");
            db.AddInParam("quantity", 1);//默认运费为1
            db.AddInParam("costprice", price);
            db.AddInParam("costtotal", total);
            db.AddInParam("price", price);
            db.AddInParam("total", total);
            db.AddInParam("discount", 1);
            db.AddInParam("discountprice", price);//零售价
            db.AddInParam("totalmoney", total);//无税金额
            db.AddInParam("taxprice", taxprice);
            db.AddInParam("taxtotal", total + taxtotal);
            db.AddInParam("taxmoney", taxtotal);
            db.AddInParam("retailprice", zsPrice);//零售价
            // With a quantity of 1, the retail total equals the retail price.
            db.AddInParam("retailtotal", zsPrice);//零售额
            db.AddInParam("makedate", "1899-12-30 00:00:00");
            db.AddInParam("validdate", "1899-12-30 00:00:00");
            db.AddInParam("qualitystatus", "");
            db.AddInParam("price_id", "");
            db.AddInParam("ss_id", erpcfg.KTypeId);
            db.AddInParam("sd_id", 0);
            db.AddInParam("order_id", 0);
            db.AddInParam("location_id", 0);
            db.AddInParam("b_id", 0);
            db.AddInParam("commissionflag", 0);
            db.AddInParam("comment", "");
            db.AddInParam("unitid", unitId);
            db.AddInParam("taxrate", taxRate);
            db.AddInParam("location_id2", 0);
            db.AddInParam("iotag", 0);
            db.AddInParam("invoiceno", "");
            db.AddInParam("invoice", 0);
            db.AddInParam("invoiceTotal", 0);
            db.AddInParam("OrgBillID", 0);
            db.AddInParam("ColorID", 0);
            db.AddInParam("SizeID", 0);
            db.AddInParam("Status", 0);
            db.AddInParam("aoid", 0); //活动类型
            db.AddInParam("businessType", 0);
            db.AddInParam("jsPrice", 0);
            db.AddInParam("ComeQty", 0);
            db.AddInParam("RowTag", 0);
            db.AddInParam("history", "");
            db.AddInParam("pricetype", "");
            db.AddInParam("field1", "");
            db.AddInParam("field2", "");
            db.AddInParam("field3", "");
            db.AddInParam("field4", "");
            db.AddReturnParam();
            db.ExecScalarByProc(sp_name);
            int retMsg = db.GetOutParamValue<int>("nRET");
            db.ClearParam();

            //成功返回的是 bill_id,失败返回的是0
            if (retMsg < 1) return "导入订单明细运费失败";

            return "";
        }

        public decimal GetPtypeMoney(IDataBase db, int shopId, OrderIndexResult index)
        {
            // Sums each item's total plus its rounded tax, then adds freight untaxed. The sum
            // becomes the header's jsye in AddOrderIndex.
            decimal ysaFee = new decimal();
            foreach (var item in index.orderItems)
            {
                var ptypeId = SyncFactory.GetProduct(shopId.ToString()).GetPtypeTypeIDBySkuID(db, shopId, item.skuId, item.skuOwnerID);
                // Unlike the line insert, which returns a message, a missing mapping here throws.
                // AddErpOrder's catch then rolls back and logs the exception.
                if (string.IsNullOrEmpty(ptypeId) || ptypeId == "-1" || ptypeId == "-2") throw new Exception("商品" + item.skuName + "未设置对应关系");

                // A product without price info contributes nothing to the sum. The tax rate is
                // read from the first row, because TaxRate is a product column repeated on every
                // price row.
                DataTable ptypePriceInfo = GetPtypePriceInfo(db, ptypeId);
                if (ptypePriceInfo != null)
                {
                    decimal taxRate = ptypePriceInfo.Rows[0]["TaxRate"].ToDecimalIfNull(0) / 100;
                    decimal total = item.total.ToDecimal(0);
                    var taxtotal = Math.Round(total * taxRate, 2);
                    ysaFee += total + taxtotal;
                }
            }
            //是否加和dlyfee
            ysaFee += index.dlyFee.ToDecimalIfNull(0);
            return ysaFee;
        }

        /// <summary>
        /// 导入优惠金额
        /// </summary>
        /// <param name="db"></param>
        /// <param name="indexId"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public virtual string AddPmtFee(IDataBase db, int indexId, OrderIndexResult index)
        {
            // The discount is pmtFee plus couponFaceValue, with missing values counted as 0. For
            // example, 5 and 10 give a single discount line of 15.
            var pmtFee = index.pmtFee.ToDecimalIfNull(0) + index.couponFaceValue.ToDecimalIfNull(0);
            // A total of zero or below writes no row and reports success.
            if (pmtFee <= 0) return "";
            try
            {
                // One row is inserted directly into the draft line table for this header, with
                // quantity 0 and the discount as its total. The values are formatted into the SQL
                // text.
                string sql = $@"INSERT INTO salemanageBilldrf (bill_id,p_id,batchno,quantity,makedate,validdate,total)
                             VALUES({indexId},-59,'',0,0,0,{pmtFee})";
                db.ExecSQL(sql);
                return "";
            }
            catch (Exception ex)
            {
                // Only an exception is reported as failure, and its message becomes AddErpOrder's
                // log text.
                return ex.Message;
            }
        }

        /// <summary>
        /// 判断该订单号是否已经存在于系统中
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billCode"></param>
        /// <returns></returns>
        public virtual DataTable ExistsBill(IDataBase db, string billCode, string billType)
        {

            // The number is trimmed before matching. The bill type limits the check to sale orders
            // ("10") or returns ("11").
            db.AddInParam("billcode", billCode.Trim());
            db.AddInParam("BillType", billType);
            // Checks both the draft index and the posted index, on billnumber or on note1, where
            // AddOrderIndex and AddReturnedOrderIndex also store the number.
            string sql = @"select billnumber,billid,e_Id 
                                 from BillDraftidx where (billnumber=@billcode or note1=@billcode) and BillType=@BillType
                            union all 
                            select billnumber,billid,e_Id 
                                 from billidx where (billnumber=@billcode or note1=@billcode) and BillType=@BillType
                            ";
            return db.GetDataTable(sql);
        }

        /// <summary>
        /// 通过问题反馈订单模块 重新导入未同步订单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="logId"></param>
        /// <returns></returns>
        public override string ImportOrderByLog(RaldalinConfig cfg, int logId)
        {
            //查看当前账套信息有没有该订单
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            // The log entry is loaded by id and shop. A missing entry returns a message without
            // calling the shop API.
            RALDALINOrderLogDal ql = new RALDALINOrderLogDal();
            RALDALINOrderLog log = ql.GetModel(db, logId, cfg.shopID);
            if (log == null)
                return "日志不存在";

            #region 调用接口

            // The order is fetched again from the shop API by orderID, with timeType 2, so the
            // import uses the shop's current data.
            var server = new SDK.RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            Dictionary<string, string> param = new Dictionary<string, string> {
                {"orderID",log.OrderId },
                {"timeType","2" }
            };
            var orderRet = server.OrderGetAll(param);
            //判断是否存在
            if (orderRet == null || orderRet.code != 0 || orderRet.result.orders.Count == 0)
            {
                if (orderRet != null && orderRet.result != null && orderRet.result.orders != null && orderRet.result.orders.Count > 0)
                    this.callEvent(cfg, orderRet.result.orders[0], false);
                return "商城订单已不存在";
            }

            // Runs the normal single-order import with batch id 0. An existing bill ("") is
            // accepted as success, like "1".
            var ret = AddErpOrder(cfg, 0, orderRet.result.orders[0]);
            if (ret != "1" && ret != "")
            {
                this.callEvent(cfg, orderRet.result.orders[0], false);
                return "同步失败";
            }

            // On success the log entry is set to state 1, the event reports true, and "0" is
            // returned as the success text.
            ql.UpdateState(db, logId, 1, log.OrderId, cfg.shopID.ToString());
            this.callEvent(cfg, orderRet.result.orders[0], true);
            return "0";
            #endregion

        }

        #region 退货单
        /// <summary>
        /// 导入退货单
        /// </summary>
        /// <param name="raldalinConfig"></param>
        /// <param name="jobbatchId"></param>
        /// <param name="returnedOrders"></param>
        /// <returns></returns>
        public override string ImportReturnedOrder(RaldalinConfig raldalinConfig, int jobbatchId, List<returnedOrderListResult> returnedOrders)
        {
            // An empty or null list returns a message instead of "1".
            if (returnedOrders == null || returnedOrders.Count == 0) return "退货单列表为空信息为空";

            int successCount = 0;
            // Returns are imported one after another without the mutex used for orders. Only "1"
            // counts as success, so a duplicate ("") is counted among the failures below.
            for (int i = 0, count = returnedOrders.Count; i < count; i++)
            {
                var ret = AddErpReturnedOrder(raldalinConfig, jobbatchId, returnedOrders[i]);
                if (ret == "1")
                    successCount += 1;
                else
                    continue;
            }
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());

            RaldalinReturnedOrderDal rdal = new RaldalinReturnedOrderDal();
            // The job batch gets the success count and the remainder as failures. The method
            // returns "1" regardless of how many succeeded.
            rdal.UpdateJobBatch(db,jobbatchId, successCount, returnedOrders.Count - successCount, raldalinConfig.shopID);
            return "1";
        }

        private string AddErpReturnedOrder(RaldalinConfig raldalinConfig, int jobbatchId, returnedOrderListResult returnedOrder)
        {
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());

            // The return's bill number is computed once up front with the same helper
            // AddReturnedOrderIndex uses, so every log entry can carry it.
            string erpReturnedOrderID = BillNumberHelper.GetTH_ErpNumber(returnedOrder.returnedOrderID);
            try
            {
                // Unlike orders, the transaction starts before the config lookup, so even the
                // missing-config path rolls back.
                db.BeginTransaction();

                RaldalinConfigErp erpCfg = SyncFactory.GetConfig(raldalinConfig.shopID.ToString()).GetErpType(db, raldalinConfig);

                if (erpCfg == null)
                {
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, jobbatchId, returnedOrder, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2);
                    return "0";
                }

                //getBtype
                BtypeInfo btypeInfo = SyncFactory.GetConfig(raldalinConfig.shopID.ToString()).GetErpBtypeByEcShopUserId(db, raldalinConfig.shopID, returnedOrder.userID);
                string btypeId = btypeInfo != null && !string.IsNullOrEmpty(btypeInfo.BtypeID) ? btypeInfo.BtypeID : erpCfg.BTypeId;
                erpCfg.BTypeId = btypeId;

                //单据的日期保存为  年月日  时间去掉
                returnedOrder.createTime = returnedOrder.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd");

                int BillID = AddReturnedOrderIndex(db, raldalinConfig, erpCfg, returnedOrder);
                // An existing return number rolls back, logs with level 3 and returns "". The
                // other failure stages log levels 4 to 7 so each stage can be told apart.
                if (BillID == -1)
                {
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, jobbatchId, returnedOrder, "erp中已存在相同的退货单号的退货单", 3, erpReturnedOrderID);
                    return "";
                }
                if (BillID < 1)
                {
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, jobbatchId, returnedOrder, "退货单导入失败,主表操作错误", 4, erpReturnedOrderID);
                    return "0";
                }
                //添加明细
                string result = AddReturnedOrderDetail(db, raldalinConfig, erpCfg, BillID, returnedOrder.returnedItems, returnedOrder.createTime.ToDateTimeIfNull(DateTime.MinValue));
                if (!string.IsNullOrEmpty(result))
                {
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, jobbatchId, returnedOrder, "退货单导入失败,明细表操作错误," + result, 5, erpReturnedOrderID);
                    return "0";
                }

                // After the ERP rows, the return is recorded in the local returned-order table. A
                // failure there undoes the ERP rows as well.
                if (!new RaldalinReturnedOrderDal().AddReturned(db, raldalinConfig.shopID, returnedOrder, erpReturnedOrderID))
                {
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, jobbatchId, returnedOrder, "导入退货单记录临时表出错", 6, erpReturnedOrderID);
                    return "0";
                }

                new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, jobbatchId, returnedOrder, "导入退货单成功", 1, erpReturnedOrderID);
                db.CommitTransaction();

                return "1";
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, jobbatchId, returnedOrder, "导入退货单引发异常:" + ex.Message, 7, erpReturnedOrderID);
                return "0";
            }
        }

        /// <summary>
        /// 添加退货单至草稿箱
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        protected virtual int AddReturnedOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, returnedOrderListResult index)
        {
            // The number is always derived from returnedOrderID, and an existing number, checked
            // under type "11", returns -1.
            string billCode = BillNumberHelper.GetTH_ErpNumber(index.returnedOrderID);

            //通过单据号判断是否存在
            var exists = ExistsBill(db, billCode, ReturnedBilltype);
            if (exists != null && exists.Rows.Count != 0) return -1;
            var spName = "Ts_b_InsertBillIndexDraft"; //使用中途存在单据号相同的情况
            var btypeinfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetBtypeInfoByBrec(db, erpcfg.BTypeId);

            // The note is built with a 255 limit and then cut to 255 bytes by
            // SubOrderCommentLength.
            var comment = SaleReturnUtil.GetCommentStr(index, cfg, 255);
            var remark = SubOrderCommentLength(comment, 255);
            decimal ysaFee = 0;
            decimal Qty = 0;
            // With items present, the amount is the tax-inclusive sum from GetPtypeReturnMoney, or
            // -1 when an item has no mapping, and the quantity is the sum of returnedQty. Without
            // items, both stay 0.
            if (index.returnedItems != null && index.returnedItems.Count > 0)
            {
                var returnedItems = index.returnedItems;
                ysaFee = GetPtypeReturnMoney(db, cfg.shopID, returnedItems);
                Qty = returnedItems.Sum(s => s.returnedQty.ToDecimalIfNull(0));
            }

            db.AddOutParam("nRET", DbType.String, 1000);
            db.AddInParam("nVchCode", 0);
            db.AddInParam("nTableTag", 1);
            db.AddInParam("billid", 0);
            db.AddInParam("billdate",index.createTime);
            db.AddInParam("billnumber", billCode);
            db.AddInParam("billtype", ReturnedBilltype);
            db.AddInParam("a_id", 0);
            // The customer is the id chosen in AddErpReturnedOrder. The entry person is always the
            // main employee id.
            db.AddInParam("c_id", erpcfg.BTypeId);
            db.AddInParam("e_id", erpcfg.ETypeId);
            db.AddInParam("sout_id", erpcfg.KTypeId);
            db.AddInParam("sin_id", erpcfg.KTypeId);
            db.AddInParam("auditman", 0);
            db.AddInParam("inputman", erpcfg.ETypeId);
            // ysmoney and jsye both take the computed amount, unlike orders, where ysmoney is
            // finalFee.
            db.AddInParam("ysmoney", ysaFee);
            db.AddInParam("ssmoney", 0);
            db.AddInParam("quantity", Qty);
            db.AddInParam("taxrate", 0);
            db.AddInParam("billstates", 2);
            db.AddInParam("order_id", 0);
            db.AddInParam("department_id", erpcfg.DTypeId);
            db.AddInParam("posid", "");
            db.AddInParam("region_id", "");
            db.AddInParam("auditdate", "1899-12-30 00:00:00");
            db.AddInParam("skdate", "1899-12-30 00:00:00");
            db.AddInParam("jsye", ysaFee);
            db.AddInParam("jsflag", "");
            db.AddInParam("note", remark);
            db.AddInParam("summary", "");
            db.AddInParam("invoice", 0);
            db.AddInParam("invoiceNO", "");
            db.AddInParam("invoiceTotal", 0);
            db.AddInParam("businesstype", 0);
            db.AddInParam("m_id", 0);
            db.AddInParam("note1", billCode);
            db.AddInParam("note2", "");
            db.AddInParam("note3", "");

            db.AddInParam("OldHisBill_ID", 0);
            db.AddInParam("TranType", "");
            db.AddInParam("GetProductType", "");
            db.AddInParam("PayType", "");
            db.AddInParam("PriceMode", btypeinfo?.PriceMode ?? 0);
            db.AddInParam("ArApTotal", string.IsNullOrEmpty(btypeinfo?.ApTotal) ? "0" : ("-" + btypeinfo.ApTotal));

            db.AddInParam("VIPCardID", 0);
            db.AddInParam("hyc_id", 0);
            db.AddInParam("hya_id", 0);
            db.AddInParam("hytotal", 0);

            db.AddReturnParam();
            db.ExecScalarByProc(spName);

            var retMsg = db.GetOutParamValue<string>("nRET");
            db.ClearParam();
            // The new header id is returned from nRET, with 0 when it is not numeric, and the
            // caller treats 0 as a failure.
            return retMsg.ToInt32IfNull(0);
        }

        /// <summary>
        /// 推送退货单明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="details"></param>
        /// <returns></returns>
        protected virtual string AddReturnedOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<returnedItemsResult> details, DateTime BillDate)
        {
            var sp_name = "Ts_b_InsertBillDetailDraft";
            for (int i = 0, count = details.Count; i < count; i++)
            {
                // Products are looked up per item rather than in a batch. A missing, -1 or -2 id
                // rejects the whole return.
                string ptypeId = SyncFactory.GetProduct(cfg.shopID.ToString()).GetPtypeTypeIDBySkuID(db, cfg.shopID, details[i].skuId, details[i].skuOwnerID);

                if (string.IsNullOrEmpty(ptypeId) || ptypeId == "-1" || ptypeId == "-2")
                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";

                DataTable ptypePriceInfo = GetPtypePriceInfo(db, ptypeId);
                // The unit is the one GetCurrentPtypeUnitId returns for an empty unit name and
                // rate 1, ending at the product's first unit when no named unit matches.
                var unitId = GetCurrentPtypeUnitId(db, cfg, ptypeId, "", 1);

                decimal price = details[i].returnedPrice.ToDecimal(0);
                decimal total = details[i].returnedTotal.ToDecimal(0);

                db.AddOutParam("nRET", DbType.Int32, 10000);
                db.AddInParam("nTableTAG", 1);
                db.AddInParam("nID", 0);
                db.AddInParam("bill_id", indexId);
                db.AddInParam("a_id", 0);
                db.AddInParam("p_id", ptypeId);
                db.AddInParam("batchno", "");
                // The raw returnedQty is passed as the quantity. Cost price and cost total are set
                // to the return price and total.
                db.AddInParam("quantity", details[i].returnedQty);
                db.AddInParam("costprice", price);//成本价
                db.AddInParam("costtotal", total); //成本额
                db.AddInParam("price", price);
                db.AddInParam("total", total);
                db.AddInParam("discount", 1);
                decimal retailPrice = price;
                decimal taxRate = 0;
                // When the product has a price row for the chosen unit, the retail price and
                // percentage tax rate come from it; otherwise the return price is used with no
                // tax.
                if (ptypePriceInfo != null)
                {
                    var unitInfoArr = ptypePriceInfo.Select("u_id=" + unitId);
                    var UnitInfo = unitInfoArr.FirstOrDefault();
                    if (UnitInfo != null)
                    {
                        retailPrice = UnitInfo["retailprice"].ToDecimalIfNull(0);
                        taxRate = UnitInfo["TaxRate"].ToDecimalIfNull(0) / 100;
                    }
                }
                // For example, a return total of 50 at a 13 percent rate gives a taxmoney of 6.50
                // and a taxtotal of 56.50.
                var taxtotal = Math.Round(total * taxRate, 2);
                var taxprice = price * taxRate + price;

                db.AddInParam("discountprice", price);//零售价
                db.AddInParam("totalmoney", total);//无税金额
                db.AddInParam("taxprice", taxprice);
                db.AddInParam("taxtotal", total + taxtotal);
                db.AddInParam("taxmoney", taxtotal);
                db.AddInParam("retailprice", retailPrice);//零售价
                // The retail total is returnedQty times the chosen retail price, with a missing
                // quantity counted as 0.
                db.AddInParam("retailtotal", details[i].returnedQty.ToDecimalIfNull(0) * retailPrice);//零售额
                db.AddInParam("makedate", "1899-12-30 00:00:00");
                db.AddInParam("validdate", "1899-12-30 00:00:00");
                db.AddInParam("qualitystatus", "");
                db.AddInParam("price_id", "");
                db.AddInParam("ss_id", erpcfg.KTypeId);
                db.AddInParam("sd_id", 0);
                db.AddInParam("order_id", 0);
                db.AddInParam("location_id", 0);
                db.AddInParam("b_id", 0);
                db.AddInParam("commissionflag", 0);
                db.AddInParam("comment", "");
                db.AddInParam("unitid", unitId);
                db.AddInParam("taxrate", taxRate);
                db.AddInParam("location_id2", 0);
                db.AddInParam("iotag", 0);
                db.AddInParam("invoiceno", "");
                db.AddInParam("invoice", 0);
                db.AddInParam("invoiceTotal", 0);
                db.AddInParam("OrgBillID", 0);
                db.AddInParam("ColorID", 0);
                db.AddInParam("SizeID", 0);
                db.AddInParam("Status", 0);
                int aoid = 0;
                // A return price of zero gives aoid 6. A non-zero price leaves aoid at 0.
                if (details[i].returnedPrice.ToDecimalIfNull(0) == 0)
                {
                    if (details[i].returnedPrice.ToDecimalIfNull(0) > 0)//赠品促销
                    {
                        aoid = 7;
                    }
                    else//赠品
                    {
                        aoid = 6;
                    }
                }
                db.AddInParam("aoid", aoid); //活动类型
                db.AddInParam("businessType", 0);
                db.AddInParam("jsPrice", 0);
                db.AddInParam("ComeQty", 0);
                db.AddInParam("RowTag", 0);
                db.AddInParam("history", "");
                db.AddInParam("pricetype", "");
                db.AddInParam("field1", "");
                db.AddInParam("field2", "");
                db.AddInParam("field3", "");
                db.AddInParam("field4", "");
                db.AddReturnParam();
                db.ExecScalarByProc(sp_name);
                int retMsg = db.GetOutParamValue<int>("nRET");
                db.ClearParam();

                //成功返回的是 bill_id,失败返回的是0
                if (retMsg < 1) return "导入退货单明细失败【" + details[i].skuName + "】";

            }

            return "";
        }
        #endregion

        /// <summary>
        /// 订单及退货单状态同步
        /// </summary>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public override List<RaldalinReturnedOrder> SyncReturnedOrderStatus(RaldalinConfig cfg)
        {
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());

            // Selects unsynced returns whose bill number is found in the posted index with
            // billstates 0. The bill's inbound storage is mapped to the shop storage id, with 0
            // when no mapping exists.
            string sql = @"select a.ID,returnedOrderID,erpReturnedOrderID,a.issync,
                            isnull((select ecshopStorageID from RaldalinStorageRelations where shopId=@shopID and ErpStorageID=
                            (select storage_id from Storages s WHERE s.storage_id=b.sin_id)),0) as returnStorageID    
                            from  RaldalinNewReturnedOrder a 
                            left join Billidx b on a.erpReturnedOrderID=b.billnumber
                            where a.issync=0 AND b.billstates=0 and a.shopId=@shopID";
            // The shop id is passed as a string parameter and reused in both the subquery and the
            // outer filter.
            db.AddInParam("shopID", cfg.shopID.ToString());
            return db.GetDataTable(sql).ToEntitiyList<RaldalinReturnedOrder>();
        }
        #endregion
        public override ImportOrderResult ImportWaveOrder(RaldalinConfig cfg, OrderIndexResult order)
        {
            ImportOrderResult result = new ImportOrderResult();
            RaldalinOrderDal oDal = null;
            string retStr;
           IDataBase db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            oDal = new RaldalinOrderDal();
            // Counts existing rows for this order. The count joins orderID in the value passed to
            // GetErpNumber, so the number depends on how many rows already exist.
            var cnt= oDal.Count(db, cfg.shopID, order.orderID);
            var billCode = BillNumberHelper.GetErpNumber(order.orderID+cnt);
            // Passing a bill number makes AddErpOrder use it for the header and record the
            // relation as original. No event is raised here, unlike ImportOrder.
            retStr = AddErpOrder(cfg, 0, order, billCode);

            result = new ImportOrderResult();
            // The return string is mapped to counts the same way as in ImportOrder, with a single
            // order counted once.
            switch (retStr)
            {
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
            return result;
        }

        public override Dictionary<string, int> GetAllOrderCountByDateTime(IDataBase db, DateTime start, DateTime end)
        {

            #region 调用
            // Counts posted sale bills per month, using CONVERT style 23 cut to seven characters
            // to give a year-month key. Only bills within the start and end dates that are not
            // linked to any shop order are counted.
            string sql = $@"select CONVERT(varchar(7),BillDate, 23) as [date],count(1) as [count] 
                            from billidx a
                            where billtype={Billtype} 
                            and billdate >= '{start:yyyy-MM-dd}' and billdate <= '{end:yyyy-MM-dd}'
                            and not exists (select 1 from RaldalinNewOrder where a.billnumber=erpOrderNo)
                            group by CONVERT(varchar(7),BillDate, 23);";
            // Each month key maps to its count, with a non-numeric count read as 0.
            return db.GetDataTable(sql).ToDictionary(k => k["date"].ToString(), v => v["count"].ToInt32IfNull(0));
            #endregion

        }

        #region 私有方法
        /// <summary>
        /// 根据商品单位信息获取订单明细对应的单位及换算率
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="dtMunit"></param>
        /// <param name="dtPtype"></param>
        /// <param name="detailItemInfo"></param>
        /// <returns></returns>
        public virtual MethodResult.PtypeUnitAdpterResult GetPtypeUnit(IDataBase db, RaldalinConfig cfg, DataTable dtMunit, DataTable dtPtype, OrderDetailResult detailItemInfo)
        {
            // When unit matching is enabled for the shop, the order's maxUnit name decides the
            // unit. Otherwise the base unit (unittype=1) is used with rate 1.
            if (OrderImportUtil.isMatchUnit(cfg))
            {
                return GetPtypeUnit(db, dtMunit, dtPtype, detailItemInfo);
            }

            // The default result is unit id "0" with rate 1 and the order qty. It is returned
            // unchanged when no base-unit row exists.
            var retValue = new MethodResult.PtypeUnitAdpterResult
            {
                unit = "",
                unitId = "0",
                Rate = 1.0000m,
                qty = detailItemInfo.qty.ToDecimalIfNull(0),
                ext1 = 0,
                ext2 = ""
            };
            DataRow[] drArr = dtMunit.Select(" unittype=1 ");
            if (drArr != null && drArr.Length > 0)
            {
                retValue.unit = drArr[0]["unitName"].ToString();
                retValue.unitId = drArr[0]["unit_id"].ToString();
                // The base unit's retail price goes into ext1, which AddOrderDetail uses as the
                // line retail price.
                retValue.ext1 = drArr[0]["retailprice"].ToString().ToDecimalIfNull(0);
                retValue.ext2 = drArr[0]["barCode"].ToString();
            }

            return retValue;
        }

        public virtual MethodResult.PtypeUnitAdpterResult GetPtypeUnit(IDataBase db, DataTable dtMunit, DataTable dtPtype, OrderDetailResult detailItemInfo)
        {
            // Picks the unit named by the order's maxUnit and finds its conversion rate from the
            // product's four unit slots. With no units, the default of unit id "0" and rate 1 is
            // returned.
            DataTable dt = dtMunit;
            var retValue = new MethodResult.PtypeUnitAdpterResult
            {
                unit = "",
                unitId = "0",
                Rate = 1.0000m,
                qty = detailItemInfo.qty.ToDecimalIfNull(0),
                ext1 = 0
            };
            if (dt == null || dt.Rows.Count == 0)
            {
                return retValue;
            }
            string maxunitname = detailItemInfo.maxUnit;
            // The name is matched exactly against unitName. Only the first matching unit row is
            // used.
            DataRow[] drArr = dt.Select(" unitName='" + maxunitname + "' ");
            if (drArr != null && drArr.Length > 0)
            {
                string unitid = drArr[0]["unit_id"].ToString();
                decimal ptypeRate = -1;
                // The product row is searched for the slot holding this unit id. Slot 1 means rate
                // 1, and slots 2 to 4 take rate2 to rate4, checked in that order. For example, a
                // box in unit2 with rate2 of 12 gives Rate 12, and AddOrderDetail then uses
                // maxPrice and maxQty.
                var rate1Arr = dtPtype.Select("unit1_id=" + unitid);
                var rate2Arr = dtPtype.Select("unit2_id=" + unitid);
                var rate3Arr = dtPtype.Select("unit3_id=" + unitid);
                var rate4Arr = dtPtype.Select("unit4_id=" + unitid);


                if (rate1Arr != null && rate1Arr.Any())
                {
                    ptypeRate = 1;
                }
                if (ptypeRate == -1
                   && rate2Arr != null && rate2Arr.Any())
                {
                    // A null rate converts to 0, which AddOrderDetail also treats as a non-base
                    // unit because it is not 1.
                    ptypeRate = rate2Arr[0]["rate2"].ToDecimalIfNull(0);
                }
                if (ptypeRate == -1
                   && rate3Arr != null && rate3Arr.Any())
                {
                    ptypeRate = rate3Arr[0]["rate3"].ToDecimalIfNull(0);
                }
                if (ptypeRate == -1
                   && rate4Arr != null && rate4Arr.Any())
                {
                    ptypeRate = rate4Arr[0]["rate4"].ToDecimalIfNull(0);
                }
                // A named unit found in no slot returns the default of unit id "0" and rate 1,
                // without falling back to the base unit.
                if (ptypeRate == -1)
                {
                    return retValue;
                }
                retValue.unit = drArr[0]["unitName"].ToString();
                retValue.unitId = unitid;
                retValue.Rate = ptypeRate;
                retValue.ext1 = drArr[0]["RetailPrice"].ToString().ToDecimalIfNull(0);
                retValue.ext2 = drArr[0]["BarCode"].ToString();
                return retValue;
            }
            // When no unit has the order's name, the base unit is used with rate 1.
            drArr = dt.Select(" unittype=1 ");
            if (drArr != null && drArr.Length > 0)
            {
                retValue.unit = drArr[0]["unitName"].ToString();
                retValue.unitId = drArr[0]["unit_id"].ToString();
                retValue.Rate = 1;
                retValue.ext1 = drArr[0]["RetailPrice"].ToString().ToDecimalIfNull(0);
                retValue.ext2 = drArr[0]["BarCode"].ToString();
                return retValue;
            }
            return retValue;
        }

        /// <summary>
        /// 获取商品成本价
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pid"></param>
        /// <param name="kid"></param>
        /// <returns></returns>
        public virtual decimal getCostPrice(IDataBase db, string pid, string kid)
        {
            try
            {
                // The union lists the storage cost price first, then the base-unit reference
                // price. The value GetDecimal reads from this result is returned, and any
                // exception yields 0.
                string sql = "select costprice from storehouse where storehouse_id=@kid and p_id=@pid" + @"
                            union all
                            select  recprice from price where p_id=@pid and unittype=1";
                db.AddInParam("kid", kid);
                db.AddInParam("pid", pid);
                return db.GetDecimal(sql);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 获取商品的当前的库存计量单位ID
        /// </summary>
        /// <param name="ptypeid"></param>
        /// <returns></returns>
        public virtual string GetCurrentPtypeUnitId(IDataBase db, RaldalinConfig cfg, string ptypeid, string MaxUnitName, decimal rate)
        {
            // Starts from "0". When unit matching is on, a unit is looked up by name, and a
            // non-"0" result is returned at once.
            string currentUnitId = "0";
            if (OrderImportUtil.isMatchUnit(cfg))
            {
                currentUnitId = GetUnitID(db, ptypeid, MaxUnitName, rate);
            }
            if (currentUnitId != "0")
                return currentUnitId;

            db.AddInParam("ptypeid", ptypeid);
            // Otherwise the product's first unit, unit1_id, is returned, or "0" when the product
            // is not found.
            string sql = @"select p1.unit_id,Rate2 
                                from Unit p1, Products p2
                                where  p1.unit_id=p2.unit1_id 
                                 and p2.product_id=@productId";

            db.AddInParam("productId", ptypeid);
            DataTable dataList = db.GetDataTable(sql);
            if (dataList == null || dataList.Rows.Count == 0)
            {
                return currentUnitId;
            }
            return dataList.Rows[0]["unit_id"].ToString();
        }
        /// <summary>
        /// 获取该商品的的最大计量单位的ID
        /// </summary>
        /// <param name="ptypeid"></param>
        /// <returns></returns>
        public virtual string GetUnitID(IDataBase db, string ptypeid, string MaxUnitName, decimal rate)
        {
            // Looks for a unit with the given name among the product's four unit slots and returns
            // the first match's id, or "0". The callers in this class pass an empty name, which
            // matches only a unit whose name is empty.
            string sql = @"SELECT u.unit_id,u.name
                                FROM unit u
                                LEFT JOIN Products p ON (u.unit_id=p.unit1_id OR u.unit_id=p.unit2_id OR u.unit_id=p.unit3_id OR u.unit_id=p.unit4_id )
                                WHERE (u.unit_id=p.unit1_id OR u.unit_id=p.unit2_id OR u.unit_id=p.unit3_id OR u.unit_id=p.unit4_id) 
                               -- AND (p.rate2=@rate OR p.rate3=@rate OR p.rate4=@rate)
                                and p.product_id=@productId AND u.name=@name; ";

            db.AddInParam("productId", ptypeid);
            db.AddInParam("name", MaxUnitName);
            db.AddInParam("rate", rate);
            DataRow drReturn = db.GetDataRow(sql);
            if (drReturn != null)
            {
                return drReturn["unit_id"].ToString();
            }
            return "0";
        }

        /// <summary>
        /// 获取商品的价格信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="prec"></param>
        /// <returns></returns>
        public virtual DataTable GetPtypePriceInfo(IDataBase db, string prec)
        {
            // Returns one row per price entry, holding unit id and retail price, together with the
            // product name and TaxRate. Because the join is a left join, a product with no prices
            // still gives one row with a null u_id.
            db.AddInParam("ptypeid", prec);

            DataTable dt = db.GetDataTable(@"select e.u_id,e.retailprice,P.name,p.TaxRate 
                        from Products p
                        left join price e on e.p_id=p.product_id
                        where p.product_id=@ptypeid");
            // A product that is not found gives null. Callers then skip price and tax and keep
            // their fallbacks.
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            return dt;
        }

        /// <summary>
        /// 截取说明到指定长度
        /// </summary>
        /// <param name="comment"></param>
        /// <param name="length"></param>
        public virtual string SubOrderCommentLength(string comment, int length)
        {
            // The length is measured in bytes of Encoding.Default. A longer comment is decoded
            // from its first length bytes, and then its last character is dropped so that no
            // half-cut multibyte character remains. For example, a 300-byte note with a limit of
            // 255 decodes 255 bytes and then loses one more character.
            var retStr = Encoding.Default.GetByteCount(comment) > length ? Encoding.Default.GetString(Encoding.Default.GetBytes(comment), 0, length) : comment;
            if (Encoding.Default.GetByteCount(comment) > length) return retStr.Substring(0, retStr.Length - 1);
            else return retStr;
        }


        protected decimal GetPtypeReturnMoney(IDataBase db, int shopId, List<returnedItemsResult> orderItems)
        {
            // Returns the tax-inclusive sum for returned items, with no freight. A missing product
            // mapping makes it return -1 instead of throwing, and that -1 is written as the header
            // amount.
            decimal ysaFee = new decimal();
            foreach (var item in orderItems)
            {
                var ptypeId = SyncFactory.GetProduct(shopId.ToString()).GetPtypeTypeIDBySkuID(db, shopId, item.skuId, item.skuOwnerID);
                if (string.IsNullOrEmpty(ptypeId) || ptypeId == "-1" || ptypeId == "-2") return -1;

                DataTable ptypePriceInfo = GetPtypePriceInfo(db, ptypeId);
                // Items whose product has no price info add nothing. The tax rate comes from the
                // first price row.
                if (ptypePriceInfo != null)
                {
                    decimal taxRate = ptypePriceInfo.Rows[0]["TaxRate"].ToDecimalIfNull(0) / 100;
                    decimal total = item.returnedTotal.ToDecimal(0);
                    var taxtotal = Math.Round(total * taxRate, 2);
                    ysaFee += total + taxtotal;
                }
            }
            return ysaFee;
        }
        #endregion
    }
}
