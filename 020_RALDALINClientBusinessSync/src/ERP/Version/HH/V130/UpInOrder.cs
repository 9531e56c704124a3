/*
 * Uploads ERP inbound documents in pages and turns them into upload records, and also re-reads
 * already uploaded documents to check whether they changed in the ERP. GetBillIndex returns a page
 * of document headers from a stored procedure. GetBillDetail loads their lines in batches for one
 * document type. GetUpInOrder then joins each header with its lines, platform order, custom fields
 * and serial numbers to build the records. For the re-sync path, GetIsUpdateErpBill calls
 * GetErpBillIndex and then GetErpBillDetail for each enabled type, and collects the changed
 * documents in one result list.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Model;
using System.Web.Script.Serialization;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V130
{
    /// <summary>
    /// 16 单据上传功能 -入库类
    /// </summary>
    public class UpInOrder : IUpInOrder
    {
        #region 单据上传
        /// <summary>
        /// 获取单据信息
        /// </summary>
        /// <param name="db">数据库上下文</param>
        /// <param name="pageParam">分页条件</param>
        /// <param name="rowCount">总行数</param>
        /// <returns></returns>
        public override List<Model.UploadInStock> GetBillIndex(IDataBase db, QueryPageParam pageParam, out int rowCount)
        {
            rowCount = 0;
            List<Model.UploadInStock> retList = new List<Model.UploadInStock>();
            db.AddInParam("shopId", pageParam.shopId);
            // An empty keyword sends an empty string; otherwise the keyword is put in single
            // quotes with embedded quotes doubled, so O'B becomes 'O''B'.
            db.AddInParam("orderNo", pageParam.keyword.IsNullOrEmpty() ? "" : "'" + pageParam.keyword.Replace("'", "''") + "'");
            db.AddInParam("top", pageParam.top);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);
            string erpBillCode = "", erpBillType = "";
            if (pageParam.dicWhere != null && pageParam.dicWhere.Any())
            {
                // TryGetValue sets the variable to null when the key is absent, replacing the
                // empty initial value, so the checks below skip that filter.
                pageParam.dicWhere.TryGetValue("erpBillCode", out erpBillCode);
                pageParam.dicWhere.TryGetValue("erpBillType", out erpBillType);
                if (!erpBillCode.IsNullOrEmpty())
                    db.AddInParam("orderId", erpBillCode.Split(',').ToJoinSqlString());
                if (!erpBillType.IsNullOrEmpty())
                    db.AddInParam("orderType", erpBillType);
            }
            DataSet dataSetList = db.GetDataSetByProc("RALDALIN_Upload_InOrderIndex");
            // No rows in the first table means an empty list and rowCount stays 0.
            if (dataSetList == null || dataSetList.Tables == null || dataSetList.Tables[0].Rows.Count == 0)
            {
                return retList;
            }
            retList = dataSetList.Tables[0].ToEntitiyList<UploadInStock>();
            // A single result table means the total is just the rows returned. Otherwise the first
            // cell of the second table holds the full total, so a page of 20 rows with a stored
            // total of 135 gives 135.
            rowCount = dataSetList.Tables.Count == 1 ? retList.Count : dataSetList.Tables[1].Rows[0][0].ToInt32IfNull();
            return retList;
        }
        /// <summary>
        /// 获取单据明细
        /// </summary>
        /// <param name="db">数据库上下文</param>
        /// <param name="pageParam">分页条件</param>
        /// <param name="listConfig">单据配置信息</param>
        /// <param name="billIndexList">单据信息</param>
        /// <returns></returns>
        public override List<RaldalinUploadStockInDetail> GetBillDetail(IDataBase db, QueryPageParam pageParam, List<RaldalinUpOrderBillConfig> listConfig, List<UploadInStock> billIndexList, string orderType)
        {
            // Detail lookups go in batches of 50 order IDs, starting at batch 1.
            int bpageIndex = 1, bpageSize = 50;
            List<RaldalinUploadStockInDetail> retList = new List<RaldalinUploadStockInDetail>();
            //过滤配置未启用的单据数据
            RaldalinUpOrderBillConfig curBillConfig = listConfig.Where(p => p.OrderCode == orderType).FirstOrDefault();
            // Only the first config whose OrderCode matches orderType is used; with no match no
            // details are loaded.
            if (curBillConfig == null)
            {
                return retList;
            }

            // Only headers of the requested type count, and duplicate order IDs are removed so
            // each order is queried once.
            var erpOrderIdList = billIndexList.Where(p => p.ErpOrderType == orderType)?.Select(p => p.ErpOrderId).Distinct().ToList();
            do
            {
                // With 120 IDs the batches are 50, 50 and 20; the fourth Skip(150) is empty and
                // the break below ends the loop.
                List<string> _currentWhpList = erpOrderIdList.Skip((bpageIndex - 1) * bpageSize).Take(bpageSize)?.ToList();
                bpageIndex++;
                if (_currentWhpList == null || _currentWhpList.Count() == 0)
                {
                    break;
                }
                db.AddInParam("shopId", pageParam.shopId);
                db.AddInParam("orderIds", _currentWhpList.ToJoinSqlString());//订单ID
                db.AddInParam("orderType", orderType);
                // A config status of "1" sends draft 1; any other status sends 2.
                db.AddInParam("draft", curBillConfig.OrderStatus == "1" ? 1 : 2);
                DataTable dataList = db.GetDataTableByProc("RALDALIN_Upload_InOrderDetail");

                if (dataList == null || dataList.Rows.Count == 0)
                {
                    // In a do-while, continue jumps to the condition, which is still true, so an
                    // empty batch result moves on to the next batch.
                    continue;
                }
                retList.AddRange(dataList.ToEntitiyList<RaldalinUploadStockInDetail>());
            }
            while (erpOrderIdList != null && erpOrderIdList.Count > 0);
            return retList;
        }
        /// <summary>
        /// 创建上传的单据信息
        /// </summary>
        /// <param name="db">数据库上下文</param>
        /// <param name="pageParam">分页参数</param>
        /// <param name="listConfig">单据配置信息</param>
        /// <param name="billIndexList">单据列表</param>
        /// <param name="detailsList">明细列表</param>
        /// <returns></returns>
        public override List<RaldalinUpInOrder> GetUpInOrder(Infrastructure.DataBase.IDataBase db, QueryPageParam pageParam, List<RaldalinUpOrderBillConfig> listConfig, List<UploadInStock> billIndexList, List<RaldalinUploadStockInDetail> detailsList, List<string> erpOrderType)
        {
            List<RaldalinUpInOrder> retList = new List<RaldalinUpInOrder>();
            List<string> raldalinErpOrderNoList = new List<string>();
            List<string> erpOrderIdList = new List<string>();
            // Order numbers and order IDs are collected once for the whole page, so the platform
            // orders and custom fields below take one lookup each instead of one per bill.
            var _raldalinErpOrderNos = billIndexList.Select(p => p.RaldalinErpOrderNo).Distinct();
            raldalinErpOrderNoList.AddRange(_raldalinErpOrderNos.ToList());

            var _erpOrderIds = billIndexList.Select(p => p.ErpOrderId).Distinct();
            erpOrderIdList.AddRange(_erpOrderIds.ToList());
            RaldalinConfig cfg = pageParam.cfg;
            IOrder order = SyncFactory.GetOrder(cfg.shopID.ToString());
            List<RaldalinNewOrder> shopOriginalOutOrderlst = order.GetShopOriginalOutOrder(db, raldalinErpOrderNoList);

            DataTable orderLst = order.GetErpOrderCustomFields(db, erpOrderIdList, erpOrderType);//订单的自定义字段信息

            string erpOrderTypeStr = string.Empty;
            foreach (var item in billIndexList)
            {
                // Lines are matched to a header by both order ID and order type, because the same
                // ID can occur under different types.
                var retDetailList = detailsList.Where(p => p.ErpOrderId == item.ErpOrderId && p.ErpOrderType == item.ErpOrderType)?.ToList();
                if (retDetailList == null || !retDetailList.Any())//没有获取到订单明细就不上传这条信息
                {
                    continue;
                }
                item.Detail = new List<RaldalinUploadStockInDetail>();
                item.Detail.AddRange(retDetailList);
                // A header without a type is given type "0" with the generic inbound name before
                // its config and custom fields are looked up.
                if (string.IsNullOrEmpty(item.ErpOrderType))
                {
                    item.ErpOrderType = "0";
                    item.ErpOrderTypeName = "入库类单据";
                }
                // OrderItems is the total quantity over all lines, for example lines of 3 and 5
                // give 8.
                item.OrderItems = item.Detail.Sum(p => p.Qty);
                //如果不是按单据头配置的仓库则取第一个单据明细仓库信息
                if (item.WarehouseNo.IsNullOrEmpty())
                {
                    // First() cannot fail here, because bills with no lines were skipped above.
                    var detail = item.Detail.First();
                    item.WarehouseId = detail.WarehouseId;
                    item.WarehouseNo = detail.WarehouseNo;
                    item.WarehouseName = detail.WarehouseName;

                    item.Warehouse_Id = detail.Warehouse_Id;
                    item.Warehouse_No = detail.Warehouse_No;
                    item.Warehouse_Name = detail.Warehouse_Name;
                }
                // rowdata is taken from item before SetUplodOrder and ProcessSerialNo run, while
                // OriginalInfo below is serialized from item after them, so serial numbers set on
                // the lines appear in that JSON.
                RaldalinUpInOrder rowdata = item.Copy<RaldalinUpInOrder>();
                //查找平台订单编号
                var shopOriginalOrder = shopOriginalOutOrderlst.Find(p => p.ErpOrderNo == item.RaldalinErpOrderNo);
                // Only configs with OrderType 1 are matched here; billConfig may be null and is
                // passed on as is.
                var billConfig = listConfig.Find(p => p.OrderType == 1 && p.OrderCode == item.ErpOrderType);
                //自定义字段，客户自己添加的字段
                DataRow orderRow = null;
                if (orderLst != null && orderLst.Rows.Count > 0)
                    orderRow = orderLst?.Select($"Vchcode='{item.ErpOrderId}' and vchtype='{item.ErpOrderType}'").FirstOrDefault();
                //组合上传数据
                SetUplodOrder(cfg, item, shopOriginalOrder, billConfig, orderRow);
                //处理序列号
                ProcessSerialNo(db, item, billConfig);
                //设定原始对象
                rowdata.OriginalInfo = item.GetJsonByObj();
                erpOrderTypeStr = item.ErpOrderType;
                // The ERP type code and name are mapped by HHOrderIndexHelper from the type kept
                // on item, which may be the "0" default set above.
                rowdata.ErpOrderType = HHOrderIndexHelper.UpOrderCode(erpOrderTypeStr);
                rowdata.ErpOrderTypeName = HHOrderIndexHelper.UpOrderName(erpOrderTypeStr);
                // The date comes from BillCreateTime and the time of day from BillUpdateTime, so a
                // bill created at 08:00 and updated at 17:30 the same day ends up with a create
                // time of 17:30 on that day.
                rowdata.BillCreateTime = DateTime.Parse(rowdata.BillCreateTime.ToString("yyyy-MM-dd") + " " + rowdata.BillUpdateTime.ToString("HH:mm:ss"));
                retList.Add(rowdata);
            }
            return retList;
        }
        #endregion

        #region 补偿同步
        /// <summary>
        /// 通过编码获取ERP单据
        /// </summary>
        /// <param name="db">数据库上下文</param>
        /// <param name="list">单据编码</param>
        /// <param name="orderType">单据类型</param>
        /// <returns></returns>
        public override DataTable GetErpBill(IDataBase db, List<string> list, int orderType)
        {
            // Parameters are cleared because this method runs plain SQL, and parameters left over
            // from earlier stored-procedure calls would not apply.
            db.ClearParam();
            var bill_sql = "select * from DlyNdxOrder where Number in (" + list.ToJoinSqlString() + ") and RedWord='F' and draft=0";
            // Type 150 reads the DlyNdxOrder table and only non-draft rows; every other type reads
            // DlyNdx. Both keep only rows with RedWord 'F'.
            if (orderType != 150)
                bill_sql = "select * from DlyNdx where Number in (" + list.ToJoinSqlString() + ") and RedWord='F'";
            return db.GetDataTable(bill_sql);
        }
        /// <summary>
        /// 上传入库单接口获取ERP数据是否修改
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="raldalinUpInOrders"></param>
        /// <param name="enumUpFilters"></param>
        /// <returns></returns>
        public override List<ResultIsUpdate> GetIsUpdateErpBill(IDataBase db, int shopId, List<RaldalinUpInOrder> raldalinUpInOrders, List<EnumUpFilterCriteria> enumUpFilters)
        {
            List<ResultIsUpdate> isUpdateList = new List<ResultIsUpdate>();
            // An empty or null input returns an empty list without querying the database.
            if (raldalinUpInOrders == null || raldalinUpInOrders.Count == 0)
                return isUpdateList;
            List<UploadInStock> uploadIndex = GetErpBillIndex(db, shopId, raldalinUpInOrders);
            if (uploadIndex == null || uploadIndex.Count == 0)
            {
                return isUpdateList;
            }
            // The header comparison can add entries to isUpdateList and returns the headers that
            // go on to the line comparison.
            List<UploadInStock> isUpdateIndex = GetBllIndexIsUpdates(isUpdateList, raldalinUpInOrders, uploadIndex, enumUpFilters);
            if (isUpdateIndex == null || isUpdateIndex.Count == 0)
            {
                return isUpdateList;
            }
            RaldalinDal raldalin = new RaldalinDal();
            // The shop config is read fresh from the database to find which document types are
            // enabled for this shop.
            RaldalinConfig cflist = raldalin.GetRaldalinConfig(db, shopId.ToString());
            //查找明细
            if (isUpdateIndex != null && isUpdateIndex.Count > 0)
            {
                var details = new List<RaldalinUploadStockInDetail>();
                //根据订单类型获取不同类型的订单
                foreach (var orderType in isUpdateIndex.Select(p => p.ErpOrderType).Distinct())
                {
                    // A type is compared at line level only when its config is enabled, has
                    // OrderType 1 and matches the code; other types are skipped.
                    var curBillConfig = cflist.UpOrderBillConfig?.Where(p => p.OrderUsing && p.OrderType == 1 && p.OrderCode == orderType)?.FirstOrDefault();
                    if (curBillConfig == null)
                    {
                        continue;
                    }

                    var erpOrderIdList = isUpdateIndex?.Where(p => p.ErpOrderType == orderType)?.Select(p => p.ErpOrderId).Distinct().ToList();
                    if (erpOrderIdList?.Count() > 0)
                    {
                        // The draft flag follows the same rule as GetBillDetail, "1" for status
                        // "1" and "2" otherwise, but is sent as a string.
                        details.AddRange(GetErpBillDetail(db, shopId, erpOrderIdList, orderType, curBillConfig.OrderStatus == "1" ? "1" : "2"));
                    }
                }
                if (details == null || details.Count == 0)
                {
                    // If no lines came back for any checked type, a WMSException with code -3 is
                    // thrown instead of reporting no changes.
                    throw new WMSException(-3, "获取单据明细出错");
                }
                // The line comparison adds its results to the same isUpdateList that the header
                // comparison filled.
                GetBllDetailIsUpdates(isUpdateList, raldalinUpInOrders, isUpdateIndex, details, enumUpFilters);
            }
            return isUpdateList;
        }

        /// <summary>
        /// 获取ERP单据索引
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="raldalinUpInOrders"></param>
        /// <returns></returns>
        public override List<UploadInStock> GetErpBillIndex(IDataBase db, int shopId, List<RaldalinUpInOrder> raldalinUpInOrders)
        {
            List<UploadInStock> retList = new List<UploadInStock>();
            db.AddInParam("shopId", shopId);
            // The number filter is added only if at least one bill has an ERP number, but the
            // joined list then includes every bill's value.
            if (raldalinUpInOrders.Where(p => !p.ErpOrderNo.IsNullOrEmpty())?.Any() == true)
            {
                db.AddInParam("orderNo", raldalinUpInOrders.Select(p => p.ErpOrderNo)?.Distinct()?.ToJoinSqlString() ?? "");
            }
            if (raldalinUpInOrders.Where(p => !p.ErpOrderId.IsNullOrEmpty())?.Any() == true)
            {
                db.AddInParam("orderId", raldalinUpInOrders.Select(p => p.ErpOrderId)?.Distinct()?.ToJoinSqlString() ?? "");
                // The type of the first bill is used for the whole list, so the input is expected
                // to hold one document type.
                db.AddInParam("orderType", raldalinUpInOrders[0].ErpOrderType ?? "");
            }
            // top equals the number of bills asked for, and selectType 2 sets the procedure's
            // lookup mode for this path.
            db.AddInParam("top", raldalinUpInOrders.Count);
            db.AddInParam("selectType", 2);
            DataSet dataSetList = db.GetDataSetByProc("RALDALIN_Upload_InOrderIndex");
            if (dataSetList == null || dataSetList.Tables == null || dataSetList.Tables[0].Rows.Count == 0)
            {
                return retList;
            }
            // Only the first result table is read; no total count is needed here.
            retList = dataSetList.Tables[0].ToEntitiyList<UploadInStock>();
            return retList;
        }

        /// <summary>
        /// 获取ERP单据明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="orderIds"></param>
        /// <param name="orderType"></param>
        /// <returns></returns>
        public override List<RaldalinUploadStockInDetail> GetErpBillDetail(IDataBase db, int shopId, List<string> orderIds, string orderType, string draft)
        {
            db.AddInParam("shopId", shopId);
            // Unlike GetBillDetail, all IDs go in one call without batching.
            db.AddInParam("orderIds", orderIds.ToJoinSqlString());//订单ID
            db.AddInParam("orderType", orderType);
            db.AddInParam("draft", draft);
            DataSet dataSetList = db.GetDataSetByProc("RALDALIN_Upload_InOrderDetail");
            if (dataSetList != null && dataSetList.Tables.Count >= 0 && dataSetList.Tables[0].Rows.Count > 0)
            {
                return dataSetList.Tables[0]?.ToEntitiyList<RaldalinUploadStockInDetail>();
            }
            else
            {
                // No rows gives an empty list, so callers can add the result without a null check.
                return new List<RaldalinUploadStockInDetail>();
            }
        }
        #endregion

        #region 公用函数
        /// <summary>
        /// 处理序列号
        /// </summary>
        /// <param name="db"></param>
        /// <param name="uploadOut"></param>
        public virtual void ProcessSerialNo(IDataBase db, UploadInStock uploadOut, RaldalinUpOrderBillConfig billConfig)
        {
            // The serial numbers for the whole bill are fetched once, keyed by ERP detail ID.
            Dictionary<string, List<string>> serialNoDic = new WMS().GetSerialNoDic(db, uploadOut.ErpOrderId, uploadOut.ErpOrderType, billConfig);
            List<string> serialNoArr = new List<string>();

            foreach (var detail in uploadOut.Detail)
            {
                // Lines whose detail ID is not in the dictionary, or whose list is empty, keep
                // their current SerialNo.
                if (serialNoDic != null && serialNoDic.Count > 0 && serialNoDic.ContainsKey(detail.ErpDetailId))
                {
                    serialNoArr = serialNoDic[detail.ErpDetailId];
                    if (serialNoArr != null && serialNoArr.Count > 0)
                    {
                        // Serial numbers are joined with commas, so ["A1","A2"] becomes "A1,A2".
                        detail.SerialNo = string.Join(",", serialNoArr);
                    }
                }
            }
        }
        #endregion
    }
}
