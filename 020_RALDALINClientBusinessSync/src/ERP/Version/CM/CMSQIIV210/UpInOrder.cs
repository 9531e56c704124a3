/*
 * Reads inbound stock bills from the ERP through stored procedures, turns them into middle-table
 * upload records, and checks whether uploaded records may still be updated. GetBillIndex pages the
 * bill headers and GetBillDetail fetches their detail rows in batches of bill ids. GetUpInOrder
 * then joins each header to its details, fills warehouse, quantity and serial numbers, and copies
 * the header into a RaldalinUpInOrder. GetIsUpdateErpBill re-reads headers through GetErpBillIndex
 * and details through GetErpBillDetail, then hands both to the base-class checks. Every procedure
 * call is preceded by adding its full parameter set to the shared db object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using System.Data;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.Utils;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV210
{
    /// <summary>  
    /// 描述：CM中间库业务类
    /// </summary>
    public class UpInOrder : IUpInOrder
    {
        #region 获取入库单列表信息

        /// <summary> 获取入库单列表信息</summary>
        /// <param name="db">数据层</param>
        /// <param name="pageParam">分页参数</param>
        /// <returns>返回入库单列表集合信息</returns>
        public override List<UploadInStock> GetBillIndex(IDataBase db, QueryPageParam pageParam, out int rowCount)
        {
            // rowCount stays 0 when the procedure returns nothing.
            rowCount = 0;
            List<UploadInStock> billList = new List<UploadInStock>();

            // 补充查询参数
            db.AddInParam("shopId", pageParam.shopId);//店铺ID
            db.AddInParam("orderNo", pageParam.keyword);//订单编号
            db.AddInParam("top", pageParam.top);//数据量
            db.AddInParam("pageIndex", pageParam.pageIndex);//页码
            db.AddInParam("pageSize", pageParam.pageSize);//页数

            DataSet dset = db.GetDataSetByProc("RALDALIN_Upload_InOrderIndex");
            // An empty first table ends the call with an empty list and rowCount 0.
            if (dset == null || dset.Tables == null || dset.Tables[0].Rows.Count == 0)//没有查询到数据直接返回
            {
                return billList;
            }

            #region//集合赋值
            // The first table holds this page of headers. If a second table is returned, its first
            // cell is the total row count; otherwise the page size is used, so one table with 20
            // rows gives rowCount 20.
            billList = dset.Tables[0].ToEntitiyList<UploadInStock>();

            //分页支持
            rowCount = dset.Tables.Count == 1 ? billList.Count : dset.Tables[1].Rows[0][0].ToInt32IfNull(0);
            #endregion

            return billList;
        }
        #endregion

        #region 获取入库单详情
        /// <summary>
        /// 获取入库单详情
        /// </summary>
        public override List<RaldalinUploadStockInDetail> GetBillDetail(IDataBase db, QueryPageParam pageParam, List<RaldalinUpOrderBillConfig> listConfig, List<UploadInStock> billIndexList, string orderType)
        {
            // index is the 1-based batch number and pageSize the number of bill ids per batch.
            // With 120 ids the batches hold 50, 50 and 20 ids, and the fourth Skip returns nothing
            // and ends the loop.
            int index = 1;
            int pageSize = 50;

            List<RaldalinUploadStockInDetail> listDetail = new List<RaldalinUploadStockInDetail>();

            // The bill configuration is chosen by OrderCode equal to orderType; without one, no
            // details are read.
            RaldalinUpOrderBillConfig config = listConfig.Where(p => p.OrderCode == orderType).FirstOrDefault();

            if (config == null) { return listDetail; }

            // Only bills of the requested type are used, and duplicate ids are removed so a bill
            // is queried once.
            List<string> orderIds = billIndexList.Where(p => p.ErpOrderType == orderType).Select(p => p.ErpOrderId).Distinct().ToList();
            if (orderIds == null || orderIds.Count() == 0) { return listDetail; }

            //订单详情按照50个订单分批查询
            while (true)
            {
                List<string> batchOrderIds = orderIds.Skip((index - 1) * pageSize).Take(pageSize).ToList();
                if (batchOrderIds == null || batchOrderIds.Count() == 0) { break; }
                index++;
                int detailPageIndex = 1;
                while (true)
                {
                    db.AddInParam("shopId", pageParam.shopId);
                    // The whole batch of ids is passed as one joined SQL string.
                    db.AddInParam("orderIds", batchOrderIds.ToJoinSqlString());
                    db.AddInParam("orderType", orderType);
                    db.AddInParam("pageIndex", detailPageIndex);
                    // Each batch reads detail rows 1000 per page until a page comes back short.
                    db.AddInParam("pageSize", 1000);
                    // draft is 1 when the configuration's OrderStatus is "1", and 2 for any other
                    // status.
                    db.AddInParam("draft", config.OrderStatus == "1" ? 1 : 2);

                    DataTable dtDetail = db.GetDataTableByProc("RALDALIN_Upload_InOrderDetail");
                    // An empty page means the previous page held the last rows of this batch.
                    if (dtDetail == null || dtDetail.Rows.Count == 0) { break; }
                    listDetail.AddRange(dtDetail.ToEntitiyList<RaldalinUploadStockInDetail>());
                    // A page with fewer than 1000 rows is the last one, so no further query is
                    // made for this batch.
                    if (dtDetail.Rows.Count < 1000) { break; }
                    detailPageIndex++;
                }
            }

            return listDetail;
        }


        #endregion

        #region 获取入库中间表的单据列表
        /// <summary>
        /// 获取入库有效单据列表（非ERP单据）
        /// </summary>
        /// <param name="db">数据层</param>
        /// <param name="pageParam">获取参数</param>
        /// <param name="listConfig">单据配置信息</param>
        /// <param name="billIndexList">单据列表</param>
        /// <param name="detailsList">详情列表</param>
        public override List<RaldalinUpInOrder> GetUpInOrder(IDataBase db, QueryPageParam pageParam, List<RaldalinUpOrderBillConfig> listConfig, List<UploadInStock> billIndexList, List<RaldalinUploadStockInDetail> detailsList, List<string> erpOrderType)
        {
            // Distinct shop order numbers, ERP order numbers and ERP order ids are gathered from
            // the headers, so the lookups below run once for the whole list.
            List<RaldalinUpInOrder> listReturn = new List<RaldalinUpInOrder>();
            List<string> listOutOrderNos = new List<string>();
            List<string> listErpOrderNos = new List<string>();
            List<string> listErpOrderIds = new List<string>();
            //销售详情取网店订单编号 erp订单编号 erp订单Id
            listOutOrderNos.AddRange(billIndexList.Select(p => p.RaldalinErpOrderNo).Distinct().ToList());
            listErpOrderNos.AddRange(billIndexList.Select(p => p.ErpOrderNo).Distinct().ToList());
            listErpOrderIds.AddRange(billIndexList.Select(p => p.ErpOrderId).Distinct().ToList());
            RaldalinConfig cfg = pageParam.cfg;
            // The order implementation is obtained from SyncFactory by the configured shop id.
            IOrder IOrder = SyncFactory.GetOrder(cfg.shopID.ToString());

            //根据ERP订单编号查询到ECShopOrderCode ShopNick
            List<RaldalinNewOrder> newOrderIndexList = IOrder.GetShopOriginalOutOrder(db, listOutOrderNos);

            //获取订单自定义字段
            DataTable dtCustomFields = IOrder.GetErpOrderCustomFields(db, listErpOrderNos, listErpOrderIds);

            // Holds the current bill's type code for the two CMOrderIndexHelper lookups below.
            string erpOrderTypeForScan = string.Empty;

            //按店铺适配器规则组装客户中间库input数据
            foreach (UploadInStock erpBillIndex in billIndexList)
            {
                //订单ID关联的详情信息为空则跳过该订单数据 
                List<RaldalinUploadStockInDetail> listDetails = detailsList.Where(p => p.ErpOrderId == erpBillIndex.ErpOrderId && p.ErpOrderType == erpBillIndex.ErpOrderType).ToList();
                // Details are matched on both order id and order type. A header with no matching
                // details is left out of the result.
                if (listDetails == null || !listDetails.Any()) { continue; }

                // Detail is replaced with a new list holding only the matched rows.
                erpBillIndex.Detail = new List<RaldalinUploadStockInDetail>();//必须初始化，否则集合对象为空
                erpBillIndex.Detail.AddRange(listDetails);

                // A header without a type is treated as type "0" with the generic inbound name.
                if (string.IsNullOrEmpty(erpBillIndex.ErpOrderType))
                {
                    erpBillIndex.ErpOrderType = "0";
                    erpBillIndex.ErpOrderTypeName = "入库类单据";
                }

                // OrderItems is the total Qty over the matched details, so lines of 3 and 5 give
                // 8.
                erpBillIndex.OrderItems = erpBillIndex.Detail.Sum(p => p.Qty);

                // When the header has no warehouse, all six warehouse fields come from the first
                // detail. The list has at least one item here because empty ones were skipped
                // above.
                if (erpBillIndex.WarehouseNo.IsNullOrEmpty())
                {
                    RaldalinUploadStockInDetail detailTemp = erpBillIndex.Detail.First();
                    erpBillIndex.WarehouseId = detailTemp.WarehouseId;
                    erpBillIndex.WarehouseNo = detailTemp.WarehouseNo;
                    erpBillIndex.WarehouseName = detailTemp.WarehouseName;
                    erpBillIndex.Warehouse_Id = detailTemp.Warehouse_Id;
                    erpBillIndex.Warehouse_No = detailTemp.Warehouse_No;
                    erpBillIndex.Warehouse_Name = detailTemp.Warehouse_Name;
                }


                // The upload record is built from the header before SetUplodOrder and
                // ProcessSerialNo run. OriginalInfo below is serialized after those calls, so it
                // carries their changes.
                RaldalinUpInOrder uploadInMainOrder = erpBillIndex.Copy<RaldalinUpInOrder>();//入库中间表订单主信息赋值

                //根据出库主订单编号获取原始信息
                RaldalinNewOrder orderIndexTemp = newOrderIndexList.Find(p => p.ErpOrderNo == erpBillIndex.RaldalinErpOrderNo);
                //单据配置信息
                RaldalinUpOrderBillConfig config = listConfig.Find(p => p.OrderType == 1 && p.OrderCode == erpBillIndex.ErpOrderType);
                //获得订单自定义字段数据
                DataRow drCustomValue = null;
                if (dtCustomFields != null && dtCustomFields.Rows.Count > 0)
                {
                    // The custom-field row is matched on the number column. Single quotes are
                    // doubled so the DataTable filter stays valid, so A'1 is searched as 'A''1'. A
                    // null order number is searched as an empty string.
                    drCustomValue = dtCustomFields.Select("number='" + (erpBillIndex.ErpOrderNo ?? string.Empty).Replace("'", "''") + "'").FirstOrDefault();
                }

                SetUplodOrder(cfg, erpBillIndex, orderIndexTemp, config, drCustomValue);

                //处理序列号 ， 转换成序列号 要求是唯一的串
                ProcessSerialNo(db, erpBillIndex, config);

                //原始数据处理
                uploadInMainOrder.OriginalInfo = erpBillIndex.GetJsonByObj();
                // The type code is read after SetUplodOrder and ProcessSerialNo, so any change
                // they make to it is the one converted.
                erpOrderTypeForScan = erpBillIndex.ErpOrderType;
                //erp订单类型码转换
                uploadInMainOrder.ErpOrderType = CMOrderIndexHelper.UpOrderCode(erpOrderTypeForScan);
                //erp订单类型码转换的名称
                uploadInMainOrder.ErpOrderTypeName = CMOrderIndexHelper.UpOrderName(erpOrderTypeForScan);

                // The create time keeps its date part but takes the time of day from
                // BillUpdateTime. A create date D with an update time of 14:30:05 becomes D
                // 14:30:05.
                uploadInMainOrder.BillCreateTime = DateTime.Parse(uploadInMainOrder.BillCreateTime.ToString("yyyy-MM-dd") + " " + uploadInMainOrder.BillUpdateTime.ToString("HH:mm:ss"));

                listReturn.Add(uploadInMainOrder);
            }

            return listReturn;
        }
        #endregion

        #region 获取Erp单据
        /// <summary>
        /// 获取Erp单据
        /// </summary>
        /// <param name="orderType">150为仓库盘点单-错误单据</param>
        public override DataTable GetErpBill(IDataBase db, List<string> list, int orderType)
        {
            //清理无用参数
            db.ClearParam();

            // Type 150 reads DlyNdxOrder. Any other type reads DlyNdx, limited to rows with
            // RedWord 'F'.
            string sqlStr = "select * from DlyNdxOrder where Number in (" + list.ToJoinSqlString() + ")";
            if (orderType != 150)
            {
                sqlStr = "select * from DlyNdx where Number in (" + list.ToJoinSqlString() + ") and RedWord='F'";
            }
            //添加临时表参数
            RaldalinTableParamHelper.addRaldalinParamTable(db, list);

            DataTable dt = db.GetDataTable(sqlStr);
            return dt;
        }



        #endregion

        #region 检查ERP数据是否可以更新(接口上传QCT返回数据检查)
        /// <summary>
        /// 检查ERP数据是否可以更新(入库)
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="raldalinUpInOrders">更新条件(被更新的订单信息)</param>
        /// <param name="enumUpFilters">筛选条件</param>
        /// <returns></returns>
        public override List<ResultIsUpdate> GetIsUpdateErpBill(IDataBase db, int shopId, List<RaldalinUpInOrder> raldalinUpInOrders, List<EnumUpFilterCriteria> enumUpFilters)
        {
            List<ResultIsUpdate> resultIsUpdateL = new List<ResultIsUpdate>();
            // With nothing to check, the result is empty and no query is made.
            if (raldalinUpInOrders == null || raldalinUpInOrders.Count == 0)
            {
                return resultIsUpdateL;
            }
            //获取erp单据信息
            List<UploadInStock> erpOrderIndexL = GetErpBillIndex(db, shopId, raldalinUpInOrders);

            // If none of the orders are found in the ERP, an empty result is returned.
            if (erpOrderIndexL == null || erpOrderIndexL.Count == 0)
            {
                return resultIsUpdateL;
            }


            //校验订单索引信息
            List<UploadInStock> checkStatusErpOuts = GetBllIndexIsUpdates(resultIsUpdateL, raldalinUpInOrders, erpOrderIndexL, enumUpFilters);
            // If no header passes the index checks, the result is returned without reading any
            // details.
            if (checkStatusErpOuts == null || checkStatusErpOuts.Count == 0)
            {
                return resultIsUpdateL;
            }
            //筛选校验详情      
            if (checkStatusErpOuts != null && checkStatusErpOuts.Count > 0)
            {
                //批量待传审编辑状态的详情
                List<RaldalinUploadStockInDetail> stockInDetail = new List<RaldalinUploadStockInDetail>();
                // Details are read per order type, split by Draft. Draft "1" is queried with draft
                // "1", while "2" and "0" are queried with "2". Headers with any other Draft value
                // get no details.
                foreach (string erpOrderType in checkStatusErpOuts.Select(p => p.ErpOrderType).Distinct())
                {
                    //待传编辑中间库状态的信息
                    List<string> draftTrueIds = checkStatusErpOuts.Where(p => p.ErpOrderType == erpOrderType && p.Draft == "1")
                           .Select(p => p.ErpOrderId)
                           .Distinct().ToList();
                    //筛选出链接ERP单据编号的信息(PDA端匹配不影响)
                    if (draftTrueIds != null && draftTrueIds.Count() > 0)
                    {
                        stockInDetail.AddRange(GetErpBillDetail(db, shopId, draftTrueIds, erpOrderType, "1"));
                    }
                    //未完成单据详情 [待传完成、未知的]
                    List<string> draftFalseIds = checkStatusErpOuts.Where(p => p.ErpOrderType == erpOrderType && (p.Draft == "2" || p.Draft == "0"))
                       .Select(p => p.ErpOrderId)
                       .Distinct().ToList();
                    if (draftFalseIds != null && draftFalseIds.Count() > 0)
                    {
                        stockInDetail.AddRange(GetErpBillDetail(db, shopId, draftFalseIds, erpOrderType, "2"));
                    }
                }

                // Headers passed the checks but no details came back for any of them, which is
                // reported as error -3.
                if (stockInDetail == null || stockInDetail.Count == 0)
                {
                    throw new WMSException(-3, "获取单据明细出错");
                }
                // The same result list is passed to the detail checks together with the headers
                // and details read above.
                GetBllDetailIsUpdates(resultIsUpdateL, raldalinUpInOrders, checkStatusErpOuts, stockInDetail, enumUpFilters);
            }

            return resultIsUpdateL;
        }

        /// <summary>
        /// 检查ERP数据是否可以更新入库单据
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="shopId">店铺id</param>
        /// <param name="raldalinUpInOrders">更新条件(被更新的订单信息)</param>
        /// <returns></returns>
        public override List<UploadInStock> GetErpBillIndex(IDataBase db, int shopId, List<RaldalinUpInOrder> raldalinUpInOrders)
        {
            List<UploadInStock> erpBillIndexs = new List<UploadInStock>();
            //盘点单列表
            List<RaldalinUpInOrder> inventoryOrders = raldalinUpInOrders.Where(p => p.ErpOrderType.ToEnum(EnumUpOrderType.Sale) == EnumUpOrderType.BillInventoryError).ToList();

            if (inventoryOrders != null && inventoryOrders.Count > 0)
            {
                db.AddInParam("shopId", shopId);
                // Distinct ERP order numbers of the group are joined into one string.
                db.AddInParam("orderNo", inventoryOrders.Select(p => p.ErpOrderNo).Distinct().ToJoinSqlString());
                db.AddInParam("selectType", 1);
                DataTable dtList = db.GetDataTableByProc("RALDALIN_Upload_GetInBillIndex");
                if (dtList != null && dtList.Rows.Count > 0)
                {
                    erpBillIndexs.AddRange(dtList.ToEntitiyList<UploadInStock>());
                }
            }

            //收料通知列表
            inventoryOrders = raldalinUpInOrders.Where(p => p.ErpOrderType.ToEnum(EnumUpOrderType.Sale) == EnumUpOrderType.PurchaseInWarehouseNotic).ToList();

            if (inventoryOrders != null && inventoryOrders.Count > 0)
            {
                db.AddInParam("shopId", shopId);
                db.AddInParam("orderNo", inventoryOrders.Select(p => p.ErpOrderNo).Distinct().ToJoinSqlString());
                db.AddInParam("selectType", 2);
                DataTable dtList = db.GetDataTableByProc("RALDALIN_Upload_GetInBillIndex");
                if (dtList != null && dtList.Rows.Count > 0)
                {
                    erpBillIndexs.AddRange(dtList.ToEntitiyList<UploadInStock>());
                }
            }

            //其他入库单
            inventoryOrders = raldalinUpInOrders.Where(p => p.ErpOrderType.ToEnum(EnumUpOrderType.Sale) != EnumUpOrderType.BillInventoryError &&
            p.ErpOrderType.ToEnum(EnumUpOrderType.Sale) != EnumUpOrderType.PurchaseInWarehouseNotic
            ).ToList();

            if (inventoryOrders != null && inventoryOrders.Count > 0)
            {
                db.AddInParam("shopId", shopId);
                db.AddInParam("orderNo", inventoryOrders.Select(p => p.ErpOrderNo).Distinct().ToJoinSqlString());
                db.AddInParam("selectType", 3);
                DataTable dtList = db.GetDataTableByProc("RALDALIN_Upload_GetInBillIndex");
                if (dtList != null && dtList.Rows.Count > 0)
                {
                    erpBillIndexs.AddRange(dtList.ToEntitiyList<UploadInStock>());
                }
            }

            return erpBillIndexs;
        }

        /// <summary>
        /// 检查ERP数据是否可以更新单据详情
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="orderIds">erp订单id列表(检查状态的回写单据)</param>
        /// <param name="shopId">店铺id</param>
        /// <returns></returns>
        public override List<RaldalinUploadStockInDetail> GetErpBillDetail(IDataBase db, int shopId, List<string> orderIds, string orderType, string draft)
        {
            // Only the first page of up to 1000 detail rows is requested.
            db.AddInParam("shopId", shopId);
            db.AddInParam("orderIds", orderIds.ToJoinSqlString());
            db.AddInParam("orderType", orderType);
            db.AddInParam("pageIndex", 1);
            db.AddInParam("pageSize", 1000);
            db.AddInParam("draft", draft);

            DataSet dset = db.GetDataSetByProc("RALDALIN_Upload_InOrderDetail");

            if (dset != null && dset.Tables.Count >= 0 && dset.Tables[0].Rows.Count > 0)
            {
                List<RaldalinUploadStockInDetail> indexList = dset.Tables[0].ToEntitiyList<RaldalinUploadStockInDetail>();

                indexList.ForEach(d =>
                {
                    // Dates containing 1900-01-01 are turned into empty strings, and other dates
                    // are kept as returned.
                    d.ManufactureDate = d.ManufactureDate.Contains("1900-01-01") ? "" : d.ManufactureDate;
                    d.ValidityDate = d.ValidityDate.Contains("1900-01-01") ? "" : d.ValidityDate;
                });

                return indexList;
            }
            return new List<RaldalinUploadStockInDetail>();
        }
        #endregion

        #region 写入序列号
        /// <summary>处理CM模式序列号</summary>
        /// <param name="uploadOut">上传订单信息 一张</param>
        public virtual void ProcessSerialNo(IDataBase db, UploadInStock uploadOut, RaldalinUpOrderBillConfig billConfig)
        {
            //1.0获取序列号信息,key = ErpSrcOrderDetailId , 值是 序列号List 
            Dictionary<string, List<string>> serialNoDic = new WMS().GetSerialNoDic(db, uploadOut.ErpOrderId, uploadOut.ErpOrderType, billConfig);
            // The WMS dictionary maps each ERP detail id to its list of serial numbers.
            List<string> serialNos = new List<string>();

            //把序列号赋值到对应详情里面
            foreach (RaldalinUploadStockInDetail detail in uploadOut.Detail)
            {
                // A detail whose ErpDetailId is missing from the dictionary, or maps to an empty
                // list, keeps its SerialNo unchanged. Otherwise the numbers are joined with
                // commas, so S1 and S2 give "S1,S2".
                if (serialNoDic != null && serialNoDic.Count > 0 && serialNoDic.ContainsKey(detail.ErpDetailId))
                {
                    serialNos = serialNoDic[detail.ErpDetailId];
                    if (serialNos == null || serialNos.Count == 0)
                    {
                        continue;
                    }
                    detail.SerialNo = String.Join(",", serialNos);
                }
            }
        }
        #endregion 写入序列号
    }

}
