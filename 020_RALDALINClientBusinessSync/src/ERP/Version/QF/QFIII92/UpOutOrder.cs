/*
 * Builds outbound-stock upload orders for a shop. A paged stored procedure returns bill index
 * rows, and a second procedure returns detail lines for the bills of one order type. GetUpOutOrder
 * attaches those details to each index row and fills a missing warehouse from the first detail. It
 * then merges in the shop's original order and custom-field row and copies each row into an upload
 * order with a mapped type code and name. GetErpBill reads bill headers by bill code with inline
 * SQL, picking the source by order type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII92
{
    public class UpOutOrder : IUpOutOrder
    {
        /// <summary>
        /// 获取单据索引-分页
        /// </summary>
        public override List<UploadOutStock> GetBillIndex(IDataBase db, QueryPageParam pageParam, out int rowCount)
        {
            rowCount = 0;
            var list = new List<UploadOutStock>();

            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("orderNo", pageParam.keyword);
            db.AddInParam("top", pageParam.top);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);

            var ds = db.GetDataSetByProc("RALDALIN_Upload_OutOrderIndex");
            // When the procedure returns no rows, the method returns an empty list and rowCount
            // stays 0.
            if (ds == null || ds.Tables == null || ds.Tables[0].Rows.Count == 0)
            {
                return list;
            }

            list = ds.Tables[0].ToEntitiyList<UploadOutStock>();
            // With a single result table, the total is just this page's count. Otherwise the first
            // cell of the second table holds the total. For example, a page of 20 rows with 137 in
            // that cell gives rowCount 137, and a null cell gives 0.
            rowCount = ds.Tables.Count == 1 ? list.Count : ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            return list;

        }

        /// <summary>
        /// 获取单据详情
        /// </summary>
        public override List<RaldalinUploadStockOutDetail> GetBillDetail(IDataBase db, QueryPageParam pageParam, List<RaldalinUpOrderBillConfig> listConfig,
              List<UploadOutStock> billIndexList, string orderType)
        {
            var listOrder = new List<RaldalinUploadStockOutDetail>();
            // Only the first config whose OrderCode equals orderType is used, and with no match no
            // details are fetched.
            var cf = listConfig.Where(p => p.OrderCode == orderType).FirstOrDefault();
            if (cf == null)
            {
                return listOrder;
            }

            // Only index rows of the requested type contribute ids, and duplicates are dropped
            // before being joined into the procedure's orderIds parameter.
            var orderIdList = billIndexList.Where(p => p.ErpOrderType == orderType).Select(p => p.ErpOrderId).Distinct();

            if (orderIdList == null || orderIdList.Count() == 0)
            {
                return listOrder;
            }

            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("orderType", orderType);
            db.AddInParam("orderIds", orderIdList.ToJoinSqlString());

            var ds = db.GetDataSetByProc("RALDALIN_Upload_OutOrderDetail");
            if (ds == null || ds.Tables.Count == 0)
            {
                return listOrder;
            }

            listOrder.AddRange(ds.Tables[0].ToEntitiyList<RaldalinUploadStockOutDetail>());
            return listOrder;
        }

        /// <summary>
        /// 获取上传出库单列表
        /// </summary>
        public override List<RaldalinUpOutOrder> GetUpOutOrder(IDataBase db, QueryPageParam pageParam, List<RaldalinUpOrderBillConfig> listConfig,
       List<UploadOutStock> billIndexList, List<RaldalinUploadStockOutDetail> detailsList, List<string> erpOrderType)
        {
            var result = new List<RaldalinUpOutOrder>();

            var erpOrderNos = new List<string>();
            var erpOrderIds = new List<string>();

            // Order numbers and ids are collected across all index rows so that original orders
            // and custom fields are loaded once for the whole batch.
            var nos = billIndexList.Select(p => p.RaldalinErpOrderNo).Distinct();
            erpOrderNos.AddRange(nos.ToList());

            nos = billIndexList.Select(p => p.ErpOrderId).Distinct();
            erpOrderIds.AddRange(nos.ToList());

            var cfg = pageParam.cfg;
            var currOrder = SyncFactory.GetOrder(cfg.shopID.ToString());
            var config = new Config();

            //查询原始单据
            var originalOrder = currOrder.GetShopOriginalOutOrder(db, erpOrderNos);

            //获取自定义信息
            var dt = currOrder.GetErpOrderCustomFields(db, erpOrderIds, erpOrderType);

            string billCode = string.Empty;
            foreach (var item in billIndexList)
            {
                // Details are matched on both id and type, so a detail with the same id but
                // another type is not attached.
                var detailList = detailsList.Where(p => p.ErpOrderId == item.ErpOrderId
                    && p.ErpOrderType == item.ErpOrderType).ToList();
                // Index rows with no detail lines are skipped and are absent from the result.
                if (detailList == null || detailList.Count == 0)
                {
                    continue;
                }

                item.Detail = new List<RaldalinUploadStockOutDetail>();
                item.Detail.AddRange(detailList);

                if (string.IsNullOrEmpty(item.ErpOrderTypeName))
                {
                    item.ErpOrderTypeName = "出库类单据";
                }

                //计算商品数量总和
                item.OrderItems = item.Detail.Sum(p => p.Qty);

                //主单仓库为空时根据明细商品仓库设置
                if (item.WarehouseNo.IsNullOrEmpty())
                {
                    // The detail list is non-empty here, so First always has an element to take
                    // the warehouse from.
                    var detail = item.Detail.First();
                    item.WarehouseId = detail.WarehouseId;
                    item.WarehouseNo = detail.WarehouseNo;
                    item.WarehouseName = detail.WarehouseName;
                    item.Warehouse_Id = detail.Warehouse_Id;
                    item.Warehouse_No = detail.Warehouse_No;
                    item.Warehouse_Name = detail.Warehouse_Name;
                }

                // The upload copy is taken before SetUplodOrder runs. The changes made there reach
                // the upload only through the OriginalInfo JSON.
                var upstock = item.Copy<RaldalinUpOutOrder>();

                //原始单据
                var originalInfo = originalOrder.FirstOrDefault(p => p.ErpOrderNo == item.RaldalinErpOrderNo);
                // Among configs, the one with OrderType 2 and this bill's type code supplies the
                // upload settings.
                var upDetail = listConfig.Find(p => p.OrderType == 2 && p.OrderCode == item.ErpOrderType);

                DataRow customRow = null;
                // The custom-field row is located by bill id and the group id for the bill's type.
                // It stays null when the table is empty or nothing matches.
                if (dt != null && dt.Rows.Count > 0)
                    customRow = dt?.Select($"BillID={item.ErpOrderId} and IDFlag={config.GetGroupID(item.ErpOrderType)}")?.FirstOrDefault();

                //格式化上传单据信息
                SetUplodOrder(cfg, item, originalInfo, upDetail, customRow);

                upstock.OriginalInfo = item.GetJsonByObj();

                // The returned type code and name are mapped from the ERP type, replacing the
                // copied values.
                billCode = item.ErpOrderType;

                //返回单据类型-上传的单据类型
                upstock.ErpOrderType = QFHelper.UpOrderCode(billCode);
                upstock.ErpOrderTypeName = QFHelper.UpOrderName(billCode);

                upstock.BillCreateTime = upstock.BillCreateTime;

                result.Add(upstock);
            }
            return result;
        }
        /// <summary>
        /// Writes an error log whose caption carries the shop id, and adds a trace only when an
        /// exception is passed.
        /// </summary>
        private void writelog(string msg, int shopid, Exception ex = null)
        {
            ILog log = LogHelper.GetLogger();
            log.Caption = "获取自定义字段出错 shop:" + shopid;
            log.Content.AppendNewLine(msg);
            if (ex != null)
                log.WriteTraceLog(ex);
            log.WriteLog(LogType.Error);
        }

        /// <summary>
        /// 获取Erp出库单
        /// </summary>
        public override DataTable GetErpBill(IDataBase db, List<string> list, int orderType)
        {
            // Parameters are cleared because this query uses inline SQL rather than procedure
            // parameters.
            db.ClearParam();

            // Single quotes are doubled so each code stays inside its SQL string literal, for
            // example O'Brien becomes O''Brien. A null list stays null.
            var codes = list == null ? null : list.Select(p => p == null ? null : p.Replace("'", "''")).ToList();

            var strSql = "select Billcode as Number,* from OrderIndex where Billcode in (" + codes.ToJoinSqlString() + ") and checked='1'";

            // Type 151 reads checked bills from OrderIndex. Any other type reads bills from
            // vBillIndex whose RedWord is 0. Both alias Billcode as Number.
            if (orderType != 151)
            {
                strSql = @"select Billcode as Number,* from vBillIndex where Billcode in (" + codes.ToJoinSqlString() + ") and RedWord='0'";
            }
         return   db.GetDataTable(strSql);
        }

    }
}
