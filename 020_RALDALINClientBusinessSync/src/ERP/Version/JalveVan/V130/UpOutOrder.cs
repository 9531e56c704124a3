/*
 * Reads outbound bills from the ERP through stored procedures in the raldalin_sys_data database
 * and turns them into upload records. GetBillIndex collects index rows for each configured bill
 * type and pages them in memory. GetBillDetail loads detail rows for one bill type. GetUpOutOrder
 * then joins index rows with those details, with original orders and with custom-field rows.
 * GetCancelBill separately reads cancelled bills per configured type. All calls share the db
 * parameter collection; GetBillDetail adds its parameters without calling ClearParam, so it sends
 * whatever db already holds along with them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V130
{
    public class UpOutOrder : IUpOutOrder
    {
        /// <summary>
        /// Runs the index procedure once per bill config and concatenates the rows, then pages the
        /// combined list in memory. rowCount is the size of the returned page, not the total.
        /// Example: two configs each return 50 rows, pageSize 0 and pageIndex 2; this skips 50 and
        /// takes 50, returning rows 51 to 100 with rowCount 50.
        /// </summary>
        public override List<UploadOutStock> GetBillIndex(IDataBase db, QueryPageParam pageParam, out int rowCount)
        {
            rowCount = 0;
            List<UploadOutStock> uploadOutInfoList = new List<UploadOutStock>();

            //获取配置中出库单据配置
            List<RaldalinUpOrderBillConfig> configs = pageParam.cfg.UpOrderBillConfig;
            // With no bill configs this returns an empty list and rowCount stays 0.
            if (configs == null || configs.Count == 0) return uploadOutInfoList;
            foreach (RaldalinUpOrderBillConfig config in configs)
            {
                //清空参数,
                db.ClearParam();
                //添加存储过程需要的参数
                db.AddInParam("dbName", pageParam.erpDbName);
                db.AddInParam("shopId", pageParam.shopId);
                db.AddInParam("orderNo", pageParam.keyword);
                //加载指定订单编号 单据
                db.AddInParam("orderCode", config.OrderCode);
                db.AddInParam("draft", config.OrderStatus);
                db.AddInParam("beginTime", config.BeginTime);
                // Each config's procedure call is passed a top of 50.
                db.AddInParam("top", 50);
                var dt = db.GetDataTableByProc("raldalin_sys_data..RALDALIN_Upload_OutOrderIndex");
                if (dt != null && dt.Rows.Count > 0)
                {
                    //转换实体集合
                    uploadOutInfoList.AddRange(dt.ToEntitiyList<UploadOutStock>());
                }
            }
            // A pageSize of 0 falls back to 50. A pageIndex of 0 or less gives a negative Skip
            // count, which LINQ treats as zero, so the first page is returned.
            var pageSize = pageParam.pageSize == 0 ? 50 : pageParam.pageSize;
            uploadOutInfoList = uploadOutInfoList.Skip((pageParam.pageIndex - 1) * pageSize).Take(pageSize)?.ToList();
            rowCount = uploadOutInfoList.Count;
            return uploadOutInfoList;
        }

        /// <summary>
        /// 根据单据类型，获取单据明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <param name="listConfig"></param>
        /// <param name="billIndexList"></param>
        /// <param name="orderType"></param>
        /// <returns></returns>
        public override List<RaldalinUploadStockOutDetail> GetBillDetail(IDataBase db, QueryPageParam pageParam, List<RaldalinUpOrderBillConfig> listConfig, List<UploadOutStock> billIndexList, string orderType)
        {
            //出库单明细
            List<RaldalinUploadStockOutDetail> uploadOutDetailsList = new List<RaldalinUploadStockOutDetail>();
            // Uses the first config whose OrderCode equals orderType. If none matches, this
            // returns null rather than an empty list, so callers must handle null.
            var billConfig = listConfig.Where(p => p.OrderCode == orderType).FirstOrDefault();
            if (billConfig == null) return null;

            //根据订单类型过滤索引单据
            var orderIdsList = billIndexList.Where(p => p.ErpOrderType == orderType)?.Select(p => p.ErpOrderId)?.Distinct();
            // Also returns null when no index bill has this type.
            if (orderIdsList == null || orderIdsList.Count() == 0) return null;

            //添加存储过程需要的参数
            db.AddInParam("dbName", pageParam.erpDbName);
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("orderCode", billConfig.OrderCode);
            db.AddInParam("draft", billConfig.OrderStatus);
            // Distinct ERP order ids go to the procedure as one comma-separated string, e.g. ids
            // 12 and 15 become "12,15".
            db.AddInParam("orderIds", string.Join(",", orderIdsList));
            db.AddInParam("top", 1000);

            DataTable dt = db.GetDataTableByProc("raldalin_sys_data..RALDALIN_Upload_OutOrderDetail");
            // An empty or missing result is reported as null, the same as the no-config case.
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            return dt?.ToEntitiyList<RaldalinUploadStockOutDetail>();
        }

        /// <summary>
        /// Builds one upload record per index bill that has at least one matching detail row. Index
        /// bills are matched to details on both ErpOrderId and ErpOrderType. The index items
        /// themselves are changed: their Detail, OrderItems, warehouse fields and type name are
        /// filled in.
        /// </summary>
        public override List<RaldalinUpOutOrder> GetUpOutOrder(IDataBase db, QueryPageParam pageParam, List<RaldalinUpOrderBillConfig> listConfig, List<UploadOutStock> billIndexList, List<RaldalinUploadStockOutDetail> detailsList, List<string> erpOrderType)
        {
            //出库单集合
            List<RaldalinUpOutOrder> uploadOutList = new List<RaldalinUpOutOrder>();

            //单据引用号集合
            List<string> orderNosList = new List<string>();

            //单据集合
            List<string> erpOrderIds = new List<string>();

            #region 组装索引中的单据引用号，取QCT原始订单信息
            //获取索引中的单据引用号
            var orderNos = billIndexList.Select(p => p.RaldalinErpOrderNo)?.Distinct();
            // Order numbers are taken from the index as they stand, so a null number is passed on
            // to the original-order lookup.
            orderNosList.AddRange(orderNos?.ToList());

            //传入店铺ID，获取调用对应的处理程序
            IOrder order = SyncFactory.GetOrder(pageParam.cfg.shopID.ToString());
            // The shop-specific IOrder handler returns the stored original orders. These are later
            // matched to index bills by ErpOrderNo.
            List<RaldalinNewOrder> originalOrders = order.GetShopOriginalOutOrder(db, orderNosList);
            #endregion

            #region 组装索引中的关键字表信息
            // Custom-field rows for all bill types are accumulated here. The first Merge into the
            // empty table also brings in the columns.
            DataTable tdtCustomFields = new DataTable();
            Interface.ErpTableInfo erpTableIndex = null;
            foreach (var item in erpOrderType)
            {
                erpTableIndex = new WMS().GetErpTableNameInfo(item);
                if (erpTableIndex != null && !string.IsNullOrEmpty(erpTableIndex.TableIndexName))
                {
                    // Only ids of the current type are sent, together with that type's index table
                    // name.
                    erpOrderIds = billIndexList.Where(p => p.ErpOrderType == item).Select(p => p.ErpOrderId).Distinct().ToList();
                    var tempCustomFields = order.GetErpOrderCustomFields(db, erpOrderIds, erpTableIndex.TableIndexName, item);
                    if (tempCustomFields != null && tempCustomFields.Rows.Count > 0)
                    {
                        tdtCustomFields.Merge(tempCustomFields);
                    }
                }
            }
            #endregion

            //组装其它信息，形成上传信息
            string orderType = string.Empty;
            // Index bills with no matching detail rows are skipped, so the result can be shorter
            // than billIndexList.
            foreach (var item in billIndexList)
            {
                //得到指定订单下明细信息,将明细信息直接挂到主体单据下
                List<RaldalinUploadStockOutDetail> detailList = detailsList.Where(p => p.ErpOrderId == item.ErpOrderId && p.ErpOrderType == item.ErpOrderType)?.ToList();
                if (detailList == null || detailList.Count == 0) continue;

                // Detail is replaced, not appended to, so any earlier contents of item.Detail are
                // dropped.
                item.Detail = new List<RaldalinUploadStockOutDetail>();
                item.Detail.AddRange(detailList);

                //根据类型这写下退货单、入库单类型名称
                if (string.IsNullOrEmpty(item.ErpOrderTypeName))
                {
                    item.ErpOrderTypeName = "出库类单据";
                }

                //总数量
                item.OrderItems = item.Detail.Sum(p => p.Qty);

                //避免索引中仓库为空，从明细里面获取
                if (string.IsNullOrEmpty(item.WarehouseNo))
                {
                    // First() cannot throw here because detailList was checked to be non-empty
                    // above.
                    RaldalinUploadStockOutDetail detail = item.Detail.First();
                    item.WarehouseId = detail.WarehouseId;
                    item.WarehouseNo = detail.WarehouseNo;
                    item.WarehouseName = detail.WarehouseName;

                    item.Warehouse_Id = detail.Warehouse_Id;
                    item.Warehouse_No = detail.Warehouse_No;
                    item.Warehouse_Name = detail.Warehouse_Name;
                }

                //复制数据
                var upOutOrder = item.Copy<RaldalinUpOutOrder>();
                //获取QCT中存储的原始单据ID
                var originalOrder = originalOrders.FirstOrDefault(p => p.ErpOrderNo == item.RaldalinErpOrderNo);

                //取得单据类型对应
                var orderModel = listConfig.Find(p => p.OrderType == 2 && p.OrderCode == item.ErpOrderType);
                //组装上传信息
                DataRow rowInfo = null;
                // When no custom fields were found, rowInfo stays null and SetUplodOrder gets
                // null.
                if (tdtCustomFields != null && tdtCustomFields.Rows.Count > 0)
                {
                    // Single quotes are doubled so an id containing a quote does not break the
                    // DataTable.Select filter, e.g. O'1 becomes O''1. The first row whose id and
                    // vchtype match is used.
                    rowInfo = tdtCustomFields?.Select("id='" + item.ErpOrderId?.Replace("'", "''") + "' and vchtype='" + item.ErpOrderType?.Replace("'", "''") + "'").FirstOrDefault();
                }
                // item was copied into upOutOrder before this call. The state SetUplodOrder leaves
                // on item is then serialized into OriginalInfo below.
                SetUplodOrder(pageParam.cfg, item, originalOrder, orderModel, rowInfo);

                upOutOrder.OriginalInfo = item.GetJsonByObj();
                orderType = item.ErpOrderType;
                // The raw ERP type is replaced by the upload bill code and name mapped by
                // JalveVanOrderIndexHelper.
                upOutOrder.ErpOrderType = JalveVanOrderIndexHelper.UploadBillCode(orderType);
                upOutOrder.ErpOrderTypeName = JalveVanOrderIndexHelper.UploadBillName(orderType);

                //最终单据
                uploadOutList.Add(upOutOrder);
            }
            return uploadOutList;
        }

        /// <summary>
        /// 获取被取消的单据信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="bgeinTime"></param>
        /// <param name="erpBillCode"></param>
        /// <param name="erpBillType"></param>
        /// <returns></returns>
        public override List<RaldalinUpOutOrder> GetCancelBill(IDataBase db, int shopId, DateTime bgeinTime, string erpBillCode = "", string erpBillType = "")
        {
            // Reads config and database settings itself from shopId instead of a QueryPageParam.
            // An empty list means no configs or no cancelled rows.
            List<RaldalinUpOutOrder> uploadOutCancelList = new List<RaldalinUpOutOrder>();
            //获取配置中出库单据配置
            List<RaldalinUpOrderBillConfig> configs = FactoryQCTDB.GetRaldalinDal(shopId).GetRaldalinUpOrderBillConfig(db, shopId, 2, 1);
            if (configs == null || configs.Count == 0) return uploadOutCancelList;

            //获取erp出库数据库名称
            string erpDbName = WebConfigHelper.GetappSettings(shopId.ToString(), "dbname");
            // The WMS instance is resolved per shop and used to find each bill type's index table.
            IWMS wms = SyncFactory.GetWMS(shopId.ToString());

            foreach (RaldalinUpOrderBillConfig config in configs)
            {
                //独取单据信息
                Interface.ErpTableInfo erpTableIndex = wms.GetErpTableNameInfo(config.OrderCode);
                // Bill types without an index table name are skipped.
                if (erpTableIndex == null || string.IsNullOrEmpty(erpTableIndex.TableIndexName))
                {
                    continue;
                }

                //清空参数,
                db.ClearParam();
                //添加存储过程需要的参数
                db.AddInParam("dbName", erpDbName);
                db.AddInParam("tableName", erpTableIndex.TableIndexName);
                db.AddInParam("shopId", shopId);
                // Only the date part of bgeinTime is used, e.g. a time of 15:30 on a day is sent
                // as that day's date with 00:00:00.
                db.AddInParam("bgeinTime", bgeinTime.ToString("yyyy-MM-dd") + " 00:00:00");
                db.AddInParam("orderType", 2);
                // The procedure gets the mapped upload bill code, not the raw ERP OrderCode.
                db.AddInParam("erpOrderType", JalveVanOrderIndexHelper.UploadBillCode(config.OrderCode));
                DataTable dt = db.GetDataTableByProc("raldalin_sys_data..RALDALIN_Upload_CanceOrder");
                if (dt == null || dt.Rows.Count == 0)
                {
                    continue;
                }
                // Rows from every bill type are appended to one list.
                uploadOutCancelList.AddRange(dt.ToEntitiyList<RaldalinUpOutOrder>());
            }
            return uploadOutCancelList;
        }
    }
}
