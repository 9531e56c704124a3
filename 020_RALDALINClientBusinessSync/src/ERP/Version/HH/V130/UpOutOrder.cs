/*
 * Reads outbound ERP bills that are due for upload and turns them into upload orders. GetBillIndex
 * pages bill headers through a stored procedure, GetBillDetail fetches detail rows for those
 * headers in batches per bill type, and GetUpOutOrder attaches the details to each header, fills
 * missing warehouse data, applies custom fields and serial numbers, and converts each header into
 * a RaldalinUpOutOrder. GetIsUpdateErpBill re-reads the headers and details of orders already
 * uploaded so they can be compared for changes. Every query takes its inputs from parameters added
 * to the shared IDataBase just before the call, so the AddInParam calls must come before the
 * procedure or SQL they feed.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;

using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V130
{
    public class UpOutOrder : IUpOutOrder
    {
        /// <summary>
        /// Pages bill headers through RALDALIN_Upload_OutOrderIndex and reports the total in
        /// rowCount. rowCount stays 0 when no rows come back.
        /// </summary>
        public override List<UploadOutStock> GetBillIndex(IDataBase db, QueryPageParam pageParam, out int rowCount)
        {
            rowCount = 0;
            List<UploadOutStock> list = new List<UploadOutStock>();
            db.AddInParam("shopId", pageParam.shopId);
            // The keyword is passed as a quoted SQL literal with its single quotes doubled, so A'1
            // becomes 'A''1'. An empty keyword is passed as an empty string.
            db.AddInParam("orderNo", (pageParam.keyword.IsNullOrEmpty() ? "" : "'" + pageParam.keyword.Replace("'", "''") + "'"));
            db.AddInParam("top", pageParam.top);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);
            string orderId = "";
            string orderType = "";
            if (pageParam.dicWhere != null && pageParam.dicWhere.Any())
            {
                pageParam.dicWhere.TryGetValue("erpBillCode", out orderId);
                pageParam.dicWhere.TryGetValue("erpBillType", out orderType);

                if (!orderId.IsNullOrEmpty())
                {
                    // A comma-separated list of bill ids is split, each id has its quotes doubled,
                    // and the parts are joined into one SQL list string.
                    db.AddInParam("orderId", orderId.Split(',').Select(p => p.Replace("'", "''")).ToJoinSqlString());
                }

                if (!orderType.IsNullOrEmpty())
                {
                    db.AddInParam("orderType", orderType);
                }
            }
            DataSet set = db.GetDataSetByProc("RALDALIN_Upload_OutOrderIndex");
            // Returns the empty list when there is no result set or the first table has no rows.
            if (set == null || set.Tables == null || set.Tables[0].Rows.Count == 0)
            {
                return list;
            }
            list = set.Tables[0].ToEntitiyList<UploadOutStock>();

            // A second table holds the total row count in its first cell. Without it, the count is
            // the number of rows on this page; for example, one table of 20 rows gives 20.
            rowCount = set.Tables.Count == 1 ? list.Count : set.Tables[1].Rows[0][0].ToInt32IfNull();

            return list;
        }

        /// <summary>
        /// 分页读取 需要上传的订单详情
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <param name="listConfig"></param>
        /// <param name="billIndexList"></param>
        /// <param name="orderType"></param>
        /// <returns></returns>

        public override List<RaldalinUploadStockOutDetail> GetBillDetail(IDataBase db, QueryPageParam pageParam, List<RaldalinUpOrderBillConfig> listConfig, List<UploadOutStock> billIndexList, string orderType)
        {
            // Detail queries go out in batches of 50 bill ids, starting at page 1.
            int pageIndex = 1;
            int pageSize = 50;
            List<RaldalinUploadStockOutDetail> list = new List<RaldalinUploadStockOutDetail>();
            // Bill types with no upload config yield an empty list, so their details are never
            // read.
            RaldalinUpOrderBillConfig config = listConfig.Where(p => p.OrderCode == orderType).FirstOrDefault();
            if (config == null)
            {
                return list;
            }

            // Only headers of the requested type are used, and duplicate bill ids are queried
            // once.
            var erpOrderIds = billIndexList.Where(p => p.ErpOrderType == orderType)?.Select(p => p.ErpOrderId)?.Distinct()?.ToList();

            while (true)
            {
                // With 120 ids the batches hold 50, 50 and 20 ids. The fourth batch is empty and
                // ends the loop.
                var orderIds = erpOrderIds.Skip((pageIndex - 1) * pageSize).Take(pageSize)?.ToList();
                pageIndex += 1;
                if (!(orderIds != null && orderIds.Count() > 0))
                {
                    break;
                }

                db.AddInParam("shopId", pageParam.shopId);
                db.AddInParam("orderIds", orderIds.ToJoinSqlString());
                db.AddInParam("orderType", orderType);
                // An OrderStatus of "1" maps to draft 1; any other value maps to draft 2.
                db.AddInParam("draft", (config.OrderStatus == "1" ? 1 : 2));

                DataTable dataTable = db.GetDataTableByProc("RALDALIN_Upload_OutOrderDetail");
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    list.AddRange(dataTable.ToEntitiyList<RaldalinUploadStockOutDetail>());
                }
            }
            return list;
        }

        /// <summary>
        /// 赋值处理
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <param name="listConfig"></param>
        /// <param name="billIndexList"></param>
        /// <param name="detailsList"></param>
        /// <param name="erpOrderType"></param>
        /// <returns></returns>
        public override List<RaldalinUpOutOrder> GetUpOutOrder(IDataBase db, QueryPageParam pageParam, List<RaldalinUpOrderBillConfig> listConfig, List<UploadOutStock> billIndexList, List<RaldalinUploadStockOutDetail> detailsList, List<string> erpOrderType)
        {

            List<RaldalinUpOutOrder> list = new List<RaldalinUpOutOrder>();
            List<string> raldalinNos = new List<string>();
            List<string> erpNos = new List<string>();

            // Platform order numbers and ERP bill ids are both collected without duplicates, for
            // the two lookups below.
            var erpNo = billIndexList.Select(p => p.RaldalinErpOrderNo).Distinct();
            raldalinNos.AddRange(erpNo.ToList());

            erpNo = billIndexList.Select(p => p.ErpOrderId).Distinct();
            erpNos.AddRange(erpNo.ToList());

            RaldalinConfig cfg = pageParam.cfg;
            // The order handler is chosen by shop id. It supplies the original platform orders and
            // the ERP custom-field rows that are matched to each header below.
            IOrder order = SyncFactory.GetOrder(cfg.shopID.ToString());
            List<RaldalinNewOrder> raldalinNewOrders = order.GetShopOriginalOutOrder(db, raldalinNos);

            var erpOrderCustom = order.GetErpOrderCustomFields(db, erpNos, erpOrderType);

            string firstType = string.Empty;

            foreach (var item in billIndexList)
            {
                // Details are matched on both bill id and bill type, because the same id can
                // appear under different types. Headers with no details are left out of the
                // result.
                var detailList = detailsList.Where(p => p.ErpOrderId == item.ErpOrderId && p.ErpOrderType == item.ErpOrderType)?.ToList();
                if (detailList == null || detailList.Count == 0)
                {
                    continue;
                }
                item.Detail = new List<RaldalinUploadStockOutDetail>();
                item.Detail.AddRange(detailList);
                if (string.IsNullOrEmpty(item.ErpOrderTypeName))
                {
                    // Headers without a type name get a generic outbound-bill name.
                    item.ErpOrderTypeName = "出库类单据";
                }
                // OrderItems is the total quantity of all detail lines.
                item.OrderItems = item.Detail.Sum(p => p.Qty);

                if (item.WarehouseNo.IsNullOrEmpty())
                {
                    // A header with no warehouse number takes its warehouse fields, in both naming
                    // forms, from its first detail line.
                    var first = item.Detail.First();
                    item.WarehouseId = first.WarehouseId;
                    item.WarehouseNo = first.WarehouseNo;
                    item.WarehouseName = first.WarehouseName;

                    item.Warehouse_Id = first.Warehouse_Id;
                    item.Warehouse_No = first.Warehouse_No;
                    item.Warehouse_Name = first.Warehouse_Name;
                }

                // The upload order is taken from the header before SetUplodOrder and
                // ProcessSerialNo run. Changes those steps make to the header reach the upload
                // order through OriginalInfo below.
                var outOrder = item.Copy<RaldalinUpOutOrder>();

                // Is null when no original platform order has this header's platform order number.
                var newOrder = raldalinNewOrders.FirstOrDefault(p => p.ErpOrderNo == item.RaldalinErpOrderNo);

                // Is null when no order-type config exists for this bill type. The null is passed
                // on to the next two calls.
                var billConfig = listConfig.Find(p => p.OrderType == (int)EnumUploadOutType.Order && p.OrderCode == item.ErpOrderType);

                DataRow erpCustomRow = null;
                if (erpOrderCustom != null && erpOrderCustom.Rows.Count > 0)
                {
                    // Looks up the custom-field row whose Vchcode and vchtype match this header.
                    // It stays null when the table is empty or nothing matches.
                    erpCustomRow = erpOrderCustom?.Select("Vchcode='" + item.ErpOrderId + "' and vchtype='" + item.ErpOrderType + "'").FirstOrDefault();
                }

                SetUplodOrder(cfg, item, newOrder, billConfig, erpCustomRow);

                ProcessSerialNo(db, item, billConfig);

                outOrder.OriginalInfo = item.GetJsonByObj();
                firstType = item.ErpOrderType;
                // The ERP type code and name are translated into the upload form by
                // HHOrderIndexHelper.
                outOrder.ErpOrderType = HHOrderIndexHelper.UpOrderCode(firstType);
                outOrder.ErpOrderTypeName = HHOrderIndexHelper.UpOrderName(firstType);
                // The creation time keeps its date but takes the time of day from the update time.
                // A bill created at 00:00:00 and updated at 14:05:00 is sent with a creation time
                // of 14:05:00 on its creation date.
                outOrder.BillCreateTime = DateTime.Parse(outOrder.BillCreateTime.ToString("yyyy-MM-dd") + " " + outOrder.BillUpdateTime.ToString("HH:mm:ss"));
                list.Add(outOrder);

            }
            return list;
        }

        private void writelog(string msg, int shopid, Exception ex = null)
        {
            ILog log = LogHelper.GetLogger();
            log.Caption = "获取自定义字段出错" + " shop:" + shopid.ToString();
            log.Content.AppendNewLine(msg);
            if (ex != null)
            {
                log.WriteTraceLog(ex);
            }
            log.WriteLog(LogType.Error);
        }

        /// <summary>
        /// 通过单号取单据
        /// </summary>
        /// <param name="list">单号集合</param>
        /// <param name="orderType">151:读取订单表，其余读取单据表</param>
        /// <returns></returns>
        public override DataTable GetErpBill(IDataBase db, List<string> list, int orderType)
        {
            // Parameters are cleared because this method runs plain SQL, not a stored procedure.
            db.ClearParam();
            // A null list is treated as empty. Each number has its quotes doubled before being
            // joined into the IN list.
            var numbers = (list ?? new List<string>()).Select(p => p == null ? null : p.Replace("'", "''")).ToJoinSqlString();
            var sql = "select * from DlyNdxOrder where Number in (" + numbers + ") and RedWord='F' and draft=0";
            // Type 151 reads non-draft rows from the order table; every other type reads the bill
            // table. Both queries keep only rows with RedWord 'F'.
            if (orderType != 151)
            {
                sql = "select * from DlyNdx where Number in (" + numbers + ") and RedWord='F'";
            }
            return db.GetDataTable(sql);
        }

        /// <summary>
        /// Returns an empty list when no orders are given, when their ERP headers are not found, or
        /// when no header qualifies for the detail comparison.
        /// </summary>
        public override List<ResultIsUpdate> GetIsUpdateErpBill(IDataBase db, int shopId, List<RaldalinUpOutOrder> raldalinUpOutOrders, List<EnumUpFilterCriteria> enumUpFilters)
        {
            List<ResultIsUpdate> resultIsUpdates = new List<ResultIsUpdate>();

            if (raldalinUpOutOrders == null || raldalinUpOutOrders.Count == 0)
            {
                return resultIsUpdates;
            }
            var billIndexList = GetErpBillIndex(db, shopId, raldalinUpOutOrders);
            if (billIndexList == null || billIndexList.Count == 0)
            {
                return resultIsUpdates;
            }

            //更改单头字段
            var billIndexIsUpdate = GetBllIndexIsUpdates(resultIsUpdates, raldalinUpOutOrders, billIndexList, enumUpFilters);
            if (billIndexIsUpdate == null || billIndexIsUpdate.Count == 0)
            {
                return resultIsUpdates;
            }

            RaldalinDal raldalinDal = new RaldalinDal();
            var raldalinConfig = raldalinDal.GetRaldalinConfig(db, shopId.ToString());
            if (billIndexIsUpdate != null && billIndexIsUpdate.Count > 0)
            {
                List<RaldalinUploadStockOutDetail> detailAll = new List<RaldalinUploadStockOutDetail>();

                foreach (var orderType in billIndexIsUpdate.Select(p => p.ErpOrderType).Distinct())
                {
                    // Details are read only for bill types that have an enabled order-type upload
                    // config. Other types are skipped.
                    var raldalinUpOrder = raldalinConfig.UpOrderBillConfig?.Where(p => p.OrderUsing && p.OrderType == (int)EnumUploadOutType.Order && p.OrderCode == orderType).FirstOrDefault();

                    if (raldalinUpOrder == null)
                    {
                        continue;
                    }
                    var orderIds = billIndexIsUpdate.Where(p => p.ErpOrderType == orderType)?.Select(p => p.ErpOrderId)?.Distinct()?.ToList();
                    if (orderIds != null && orderIds.Count() > 0)
                    {
                        //读取erp 明细
                        detailAll.AddRange(GetErpBillDetail(db, shopId, orderIds, orderType, raldalinUpOrder.OrderStatus == "1" ? "1" : "2"));
                    }
                }
                // A WMSException is thrown when no details were found for any type, even though
                // changed headers exist.
                if (detailAll == null || detailAll.Count == 0)
                {
                    throw new WMSException((int)ExceptionErrType.OrderQueryError, "获取单据明细出错");
                }


                //更改单身字段
                GetBllDetailIsUpdates(resultIsUpdates, raldalinUpOutOrders, billIndexIsUpdate, detailAll, enumUpFilters);

            }
            return resultIsUpdates;
        }

        /// <summary>
        /// 获取订单索引
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="raldalinUpOutOrders"></param>
        /// <returns></returns>
        public override List<UploadOutStock> GetErpBillIndex(IDataBase db, int shopId, List<RaldalinUpOutOrder> raldalinUpOutOrders)
        {
            List<UploadOutStock> list = new List<UploadOutStock>();
            db.AddInParam("shopId", shopId);

            // ERP numbers are used as a filter only if at least one order has one; the same holds
            // for the bill ids below.
            if (raldalinUpOutOrders.Where(p => !p.ErpOrderNo.IsNullOrEmpty()).Any())
            {
                db.AddInParam("orderNo", (raldalinUpOutOrders.Select(p => p.ErpOrderNo == null ? null : p.ErpOrderNo.Replace("'", "''"))?.Distinct()?.ToJoinSqlString() ?? ""));
            }
            if (raldalinUpOutOrders.Where(p => !p.ErpOrderId.IsNullOrEmpty()).Any())
            {
                db.AddInParam("orderId", (raldalinUpOutOrders.Select(p => p.ErpOrderId == null ? null : p.ErpOrderId.Replace("'", "''"))?.Distinct()?.ToJoinSqlString() ?? ""));
                // The bill type is taken from the first order only and applied to the whole id
                // list.
                db.AddInParam("orderType", (raldalinUpOutOrders[0].ErpOrderType ?? ""));
            }

            db.AddInParam("top", raldalinUpOutOrders.Count);
            db.AddInParam("selectType", 2);
            DataSet set = db.GetDataSetByProc("RALDALIN_Upload_OutOrderIndex");
            if (set == null || set.Tables == null || set.Tables[0].Rows.Count == 0)
            {
                return list;
            }
            list = set.Tables[0].ToEntitiyList<UploadOutStock>();
            return list;
        }

        /// <summary>
        /// Runs the detail procedure for one bill type and one list of ids. An empty list is
        /// returned when nothing comes back.
        /// </summary>
        public override List<RaldalinUploadStockOutDetail> GetErpBillDetail(IDataBase db, int shopId, List<string> orderIds, string orderType, string draft)
        {
            db.AddInParam("shopId", shopId);
            db.AddInParam("orderIds", orderIds.ToJoinSqlString());
            db.AddInParam("orderType", orderType);
            db.AddInParam("draft", draft);
            DataSet set = db.GetDataSetByProc("RALDALIN_Upload_OutOrderDetail");
            if (set != null && set.Tables.Count >= 0 && set.Tables[0].Rows.Count > 0)
            {
                return set.Tables[0]?.ToEntitiyList<RaldalinUploadStockOutDetail>();
            }
            return new List<RaldalinUploadStockOutDetail>();
        }

        #region 序列号处理

        public virtual void ProcessSerialNo(IDataBase db, UploadOutStock uploadOut, RaldalinUpOrderBillConfig billConfig)
        {
            //处理序列号
            WMS wms = new WMS();

            // 单据行ID+序列号 标识唯一
            Dictionary<string, List<string>> SerialNoDic = wms.GetSerialNoDic(db, uploadOut.ErpOrderId, uploadOut.ErpOrderType, billConfig);

            List<string> serialNos = new List<string>();
            foreach (var detail in uploadOut.Detail)
            {
                // Lines without an entry, or whose entry is empty, keep their existing SerialNo.
                if (SerialNoDic != null && SerialNoDic.Count > 0 && SerialNoDic.ContainsKey(detail.ErpDetailId))
                {
                    serialNos = SerialNoDic[detail.ErpDetailId];
                    if (serialNos == null || serialNos.Count == 0)
                    {
                        continue;
                    }
                    detail.SerialNo = string.Join(",", serialNos);
                }
            }
        }

        #endregion

    }
}
