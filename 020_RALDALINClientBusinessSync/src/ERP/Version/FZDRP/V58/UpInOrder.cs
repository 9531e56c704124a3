/*
 * Reads inbound stock bills from the ERP database through stored procedures and turns them into
 * upload records. It also checks bills that were already uploaded for changes, and lists cancelled
 * bills. GetBillIndex gathers header rows for each configured bill type and pages them.
 * GetBillDetail fetches the lines of those headers in batches. GetUpInOrder joins headers with
 * their lines, fills in missing warehouse and tax values, and builds items whose OriginalInfo JSON
 * is hashed later. GetIsUpdateErpBill reloads headers and lines for uploaded bills and passes them
 * to GetBllDetailIsUpdates, which either rebuilds each bill through GetUpInOrder or compares it
 * line by line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version.FZDERP;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Business.Sync.CustomEx;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZDRP.V58
{
    public class UpInOrder : Interface.IUpInOrder
    {
        /// <summary>
        /// 通用入库上行单据列表
        /// </summary>
        /// <param name="pageParam">分页信息</param>
        /// <param name="rowCount">总记录条数</param>
        /// <returns>列表</returns>
        public override List<UploadInStock> GetBillIndex(IDataBase db, QueryPageParam pageParam, out int rowCount)
        {
            // rowCount ends as the number of rows on the returned page, because it is set after
            // paging, not as the count of every gathered row.
            rowCount = 0;
            List<UploadInStock> billIndexList = new List<UploadInStock>();
            List<RaldalinUpOrderBillConfig> configs = pageParam.cfg.UpOrderBillConfig;
            // When no bill types are configured, the method returns an empty list with rowCount 0
            // and never calls the database.
            if (configs == null || configs.Count == 0)
                return billIndexList;
            //每种业务类型都要单独去取索引表
            foreach (var cfg in configs)
            {
                // Parameters are cleared on each pass so the previous bill type's values do not
                // carry into the next call. The keyword and top limit are shared by every type,
                // while code, status and begin time come from the config.
                db.ClearParam();
                db.AddInParam("shopId", pageParam.shopId);
                db.AddInParam("orderNo", pageParam.keyword);
                db.AddInParam("orderCode", cfg.OrderCode);
                db.AddInParam("draft", cfg.OrderStatus);
                db.AddInParam("beginTime", cfg.BeginTime);
                db.AddInParam("top", pageParam.top);
                DataTable dt = db.GetDataTableByProc("RALDALIN_Upload_InOrderIndex");
                if (dt != null && dt.Rows.Count > 0)
                {
                    billIndexList.AddRange(dt.ToEntitiyList<UploadInStock>());
                }
            }

            // A page size of 0 falls back to 50. Example: pageIndex 3 with pageSize 0 skips 100
            // merged rows and takes up to 50. Rows of all types are joined in config order before
            // paging, so one page can span several types.
            int pageSize = pageParam.pageSize == 0 ? 50 : pageParam.pageSize;

            //作分页处理
            billIndexList = billIndexList.Skip((pageParam.pageIndex - 1) * pageSize).Take(pageSize).ToList();
            rowCount = billIndexList.Count;

            return billIndexList;
        }

        /// <summary>
        /// 通用入库上行单据明细
        /// </summary>
        /// <param name="pageParam"></param>
        /// <param name="billIndexList">单据列表</param>
        /// <param name="orderType">单据类型</param>
        /// <returns>明细</returns>
        public override List<RaldalinUploadStockInDetail> GetBillDetail(IDataBase db, QueryPageParam pageParam, List<RaldalinUpOrderBillConfig> listConfig, List<UploadInStock> billIndexList, string orderType)
        {
            //每张查询的都要去取明细表
            List<RaldalinUploadStockInDetail> detailList = new List<RaldalinUploadStockInDetail>();
            // Only the first config whose OrderCode equals orderType is used. No match returns
            // null, while a match with no bills of that type returns an empty list.
            var billInfo = listConfig.Where(p => p.OrderCode == orderType).FirstOrDefault();
            if (billInfo == null)
                return null;

            // Duplicate ids are removed so each bill's lines are requested once.
            List<string> listOrderIds = billIndexList.Where(p => p.ErpOrderType == orderType).Select(p => p.ErpOrderId).Distinct().ToList();
            if (listOrderIds == null || listOrderIds.Count() == 0)
                return new List<RaldalinUploadStockInDetail>();

            // skip is a 1-based batch number and countSkip is the batch size.
            int skip = 1;
            int countSkip = 15;
            // The loop ends through the break when a batch comes back empty. Example: 40 ids give
            // batches of 15, 15 and 10, and the fourth pass finds none and stops.
            do
            {
                List<string> dataIds = listOrderIds.Skip((skip - 1) * countSkip).Take(countSkip).ToList();
                if (dataIds == null || dataIds.Count() == 0)
                    break;

                skip = skip + 1;
                db.AddInParam("shopId", pageParam.shopId);
                db.AddInParam("orderCode", billInfo.OrderCode);
                // The batch ids are joined with commas and wrapped in one pair of single quotes,
                // so ids A and B are sent as the single value 'A,B'.
                db.AddInParam("orderIds", "'" + string.Join(",", dataIds) + "'");
                DataTable dt = db.GetDataTableByProc("RALDALIN_Upload_InOrderDetail");
                if (dt != null && dt.Rows.Count != 0)
                {
                    detailList.AddRange(dt.ToEntitiyList<RaldalinUploadStockInDetail>());
                }
            }
            while (listOrderIds != null && listOrderIds.Count > 0);

            return detailList;
        }

        /// <summary>
        /// 通用入库上行单据数据信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <param name="listConfig"></param>
        /// <param name="billIndexList"></param>
        /// <param name="detailsList"></param>
        /// <param name="erpOrderType"></param>
        /// <returns></returns>
        public override List<RaldalinUpInOrder> GetUpInOrder(IDataBase db, QueryPageParam pageParam, List<RaldalinUpOrderBillConfig> listConfig, List<UploadInStock> billIndexList, List<RaldalinUploadStockInDetail> detailsList, List<string> erpOrderType)
        {
            List<RaldalinUpInOrder> resultList = new List<RaldalinUpInOrder>();
            List<string> erpOrderNos = new List<string>();
            //单据单号
            var list = billIndexList.Select(p => p.RaldalinErpOrderNo).Distinct();
            erpOrderNos.AddRange(list.ToList());
            //单据ID
            list = billIndexList.Select(p => p.ErpOrderId).Distinct();
            List<string> erpOrderIds = new List<string>();
            erpOrderIds.AddRange(list.ToList());

            //本地平台的订单拿数据
            RaldalinConfig cfg = pageParam.cfg;
            // The order component is chosen by the shop id held in the config.
            IOrder orderBLL = SyncFactory.GetOrder(cfg.shopID.ToString());
            List<RaldalinNewOrder> newOrders = orderBLL.GetShopOriginalOutOrder(db, erpOrderNos);

            //如果有erpprimarykey字段，需要取特殊字段的值
            DataTable dataTable = orderBLL.GetErpOrderCustomFields(db, erpOrderIds, erpOrderType);

            string currOrderType = string.Empty;
            foreach (var billIndex in billIndexList)
            {
                //订单的数量与明细数量不同的单据,去掉不上传
                List<RaldalinUploadStockInDetail> ordersDetail = detailsList.Where(p => p.ErpOrderId == billIndex.ErpOrderId && p.ErpOrderType == billIndex.ErpOrderType).ToList();
                // Headers with no lines matching both id and type are left out of the result. In
                // the next check, an OrderItems of 10 against lines whose Qty sums to 9 also drops
                // the bill, while an OrderItems of 0 skips that check.
                if (ordersDetail == null || !ordersDetail.Any()) continue;
                //解决三级码分品条出的订单
                if (billIndex.OrderItems > 0 && billIndex.OrderItems != ordersDetail.Sum(p => p.Qty)) continue;
                //单据类型，单据类型名称
                if (string.IsNullOrEmpty(billIndex.ErpOrderType))
                {
                    // A blank type becomes "0" with a generic inbound name, and this value later
                    // feeds UpOrderCode and UpOrderName.
                    billIndex.ErpOrderType = "0";
                    billIndex.ErpOrderTypeName = "入库类单据";
                }

                //当仓店匹配时，如果入库单上的仓库没有匹配到，则直接赋值为明细上携带的仓库
                if (billIndex.WarehouseNo.IsNullOrEmpty())
                {
                    // ordersDetail holds at least one line here, because empty sets were skipped
                    // above. The header therefore takes all six warehouse fields from its first
                    // line.
                    RaldalinUploadStockInDetail tmpStockInDetail = ordersDetail.First();
                    billIndex.WarehouseId = tmpStockInDetail.WarehouseId;
                    billIndex.WarehouseNo = tmpStockInDetail.WarehouseNo;
                    billIndex.WarehouseName = tmpStockInDetail.WarehouseName;
                    billIndex.Warehouse_Id = tmpStockInDetail.Warehouse_Id;
                    billIndex.Warehouse_No = tmpStockInDetail.Warehouse_No;
                    billIndex.Warehouse_Name = tmpStockInDetail.Warehouse_Name;
                }
                foreach (var detail in ordersDetail)
                {
                    // A line missing either warehouse number takes all six warehouse fields from
                    // the header, which the step above may itself have filled from the first line.
                    if (detail.WarehouseNo.IsNullOrEmpty() || detail.Warehouse_No.IsNullOrEmpty())
                    {
                        detail.WarehouseId = billIndex.WarehouseId;
                        detail.WarehouseNo = billIndex.WarehouseNo;
                        detail.WarehouseName = billIndex.WarehouseName;
                        detail.Warehouse_Id = billIndex.Warehouse_Id;
                        detail.Warehouse_No = billIndex.Warehouse_No;
                        detail.Warehouse_Name = billIndex.Warehouse_Name;
                    }

                    // When either TaxTotal or Tax is zero, the taxed price and taxed money are set
                    // to the discounted price and discounted money.
                    if (detail.TaxTotal == 0 || detail.Tax == 0) //如果有一个是0默认赋值
                    {
                        detail.TaxedPrice = detail.DisPrice;
                        detail.TaxMoney = detail.DisMoney;
                    }
                }
                // A new list replaces any earlier Detail, so the header carries exactly the
                // matched lines when it is serialized.
                billIndex.Detail = new List<RaldalinUploadStockInDetail>();
                billIndex.Detail.AddRange(ordersDetail);

                // The result item is copied from billIndex before SetUplodOrder runs, while
                // OriginalInfo is serialized from billIndex afterwards. Changes made by
                // SetUplodOrder therefore show up in the JSON.
                RaldalinUpInOrder raldalinUpInOrder = billIndex.Copy<RaldalinUpInOrder>();
                var newOrder = newOrders.Find(p => p.ErpOrderNo == billIndex.RaldalinErpOrderNo);
                // Only configs with OrderType 1 are matched here.
                var config = listConfig.Find(p => p.OrderType == 1 && p.OrderCode == billIndex.ErpOrderType);


                DataRow orderCustomRow = null;
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    // The custom field row is matched on Vchcode equal to the bill id and vchtype
                    // equal to the bill type. When no table or row is found, null is passed on.
                    orderCustomRow = dataTable?.Select($"Vchcode='{billIndex.ErpOrderId}' and vchtype='{billIndex.ErpOrderType}'").FirstOrDefault();
                }

                SetUplodOrder(cfg, billIndex, newOrder, config, orderCustomRow);
                raldalinUpInOrder.OriginalInfo = billIndex.GetJsonByObj();

                currOrderType = billIndex.ErpOrderType;
                // The item's type code and type name are mapped from the raw ERP type through
                // OrderFZDRPHelper.
                raldalinUpInOrder.ErpOrderType = OrderFZDRPHelper.UpOrderCode(currOrderType);
                raldalinUpInOrder.ErpOrderTypeName = OrderFZDRPHelper.UpOrderName(currOrderType);
                // The creation time keeps its own date but takes its clock time from
                // BillUpdateTime, to the second.
                raldalinUpInOrder.BillCreateTime = DateTime.Parse(raldalinUpInOrder.BillCreateTime.ToString("yyyy-MM-dd") + " " + raldalinUpInOrder.BillUpdateTime.ToString("HH:mm:ss"));

                resultList.Add(raldalinUpInOrder);
            }

            return resultList;
        }

        /// <summary>
        /// 获取ERP单据
        /// </summary>
        /// <param name="list">单据编号</param>
        /// <param name="orderType">单据类型</param>
        /// <returns></returns>
        public override DataTable GetErpBill(IDataBase db, List<string> list, int orderType)
        {
            db.ClearParam();
            // When orderType is 150, the numbers are looked up in DlyNdxOrder. Any other value
            // searches DlyNdx, limited to rows with RedWord 'F'.
            string strSql = $"select * from DlyNdxOrder where Number in ({ToQuotedSqlList(list)})";
            if (orderType != 150)
            {
                strSql = $"select * from DlyNdx where Number in ({ToQuotedSqlList(list)}) and RedWord='F'";
            }
            return db.GetDataTable(strSql);
        }

        private static string ToQuotedSqlList(List<string> list)
        {
            // A null or empty list yields an empty string, so the IN list is empty.
            if (list == null || list.Count == 0)
                return string.Empty;
            // Each value is wrapped in single quotes, inner quotes are doubled, and null becomes
            // empty. Example: A, O'B and null become 'A','O''B',''.
            return string.Join(",", list.Select(p => "'" + (p ?? string.Empty).Replace("'", "''") + "'"));
        }

        public override List<ResultIsUpdate> GetIsUpdateErpBill(IDataBase db, int shopId, List<RaldalinUpInOrder> raldalinUpInOrders, List<EnumUpFilterCriteria> enumUpFilters)
        {
            // resultIsUpdates is filled by the helper calls. It is returned empty when there are
            // no orders, no ERP headers, or no headers that pass the index filter.
            List<ResultIsUpdate> resultIsUpdates = new List<ResultIsUpdate>();
            if (raldalinUpInOrders == null || raldalinUpInOrders.Count == 0)
                return resultIsUpdates;

            List<UploadInStock> defaultList = GetErpBillIndex(db, shopId, raldalinUpInOrders);
            if (defaultList == null || defaultList.Count == 0)
                return resultIsUpdates;

            List<UploadInStock> IndexIsUpdates = GetBllIndexIsUpdates(resultIsUpdates, raldalinUpInOrders, defaultList, enumUpFilters);
            if (IndexIsUpdates == null || IndexIsUpdates.Count == 0)
                return resultIsUpdates;

            if (IndexIsUpdates != null && IndexIsUpdates.Count > 0)
            {
                List<RaldalinUploadStockInDetail> skuList = new List<RaldalinUploadStockInDetail>();
                List<string> listOrderIds = null;

                //获取明细列表
                foreach (var orderType in IndexIsUpdates.Select(p => p.ErpOrderType).Distinct())
                {
                    #region 未提交待处理中单据

                    var indexList = IndexIsUpdates.Where(p => p.ErpOrderType == orderType && p.Draft == "1");
                    listOrderIds = indexList.Select(p => p.ErpOrderId).Distinct().ToList();
                    if (listOrderIds != null && listOrderIds.Count() > 0)
                    {
                        skuList.AddRange(GetErpBillDetail(db, shopId, listOrderIds, orderType, "1"));
                    }

                    #endregion

                    #region  正式订单 

                    indexList = IndexIsUpdates.Where(p => p.ErpOrderType == orderType && (p.Draft == "2" || p.Draft == "0"));
                    listOrderIds = indexList.Select(p => p.ErpOrderId).Distinct().ToList();
                    if (listOrderIds != null && listOrderIds.Count() > 0)
                    {
                        skuList.AddRange(GetErpBillDetail(db, shopId, listOrderIds, orderType, "2"));
                    }

                    #endregion
                }

                if (skuList == null || skuList.Count == 0)
                {
                    // Having filtered headers but no lines at all is treated as an error with code
                    // -3.
                    throw new WMSException(-3, "获取单据明细出错");
                }

                // The line comparison writes into the same resultIsUpdates entries that the index
                // filter received.
                GetBllDetailIsUpdates(resultIsUpdates, raldalinUpInOrders, IndexIsUpdates, skuList, enumUpFilters);
            }

            return resultIsUpdates;
        }

        public override void GetBllDetailIsUpdates(List<ResultIsUpdate> resultIsUpdates, List<RaldalinUpInOrder> raldalinUpInOrders, List<UploadInStock> defaultList, List<RaldalinUploadStockInDetail> detailsList, List<EnumUpFilterCriteria> enumUpFilters)
        {
            // The shop id of the first header selects the database and the config used for every
            // bill, so the list must not be empty.
            int shopId = defaultList[0].ShopId;
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            RaldalinDal raldalinDal = new RaldalinDal();
            RaldalinConfig cfg = raldalinDal.GetRaldalinConfig(db, shopId.ToString());

            foreach (var item in defaultList)
            {
                var detailsList2 = detailsList.Where(p => p.ErpOrderId == item.ErpOrderId && p.ErpOrderType == item.ErpOrderType).ToList();
                if (detailsList2 == null || !detailsList2.Any())
                {
                    // Every header must have at least one line, or the whole check throws.
                    throw new WMSException(-3, $"[{item.ErpOrderNo}]单据为找到明细数据");
                }
                item.Detail = new List<RaldalinUploadStockInDetail>();
                item.Detail.AddRange(detailsList2);

                var qUpItem = raldalinUpInOrders.Where(p => p.ErpOrderNo == item.ErpOrderNo).FirstOrDefault();
                // The uploaded version is rebuilt from the OriginalInfo JSON stored on the
                // uploaded order with the same bill number.
                UploadInStock upInfo = qUpItem.OriginalInfo.ParseFormJson<UploadInStock>();

                ResultIsUpdate resultIsUpdate = resultIsUpdates.Where(p => p.erpBillNo == item.ErpOrderNo).FirstOrDefault();
                // With no filters, the bill is rebuilt through GetUpInOrder from its own header
                // and lines. The MD5 of the new OriginalInfo is then compared with the stored
                // DataVersion, and a difference marks the bill changed and records the new hash.
                if (enumUpFilters == null || enumUpFilters.Count == 0)
                {
                    QueryPageParam queryParam = new QueryPageParam { shopId = upInfo.ShopId, pageIndex = 1, pageSize = 10, cfg = cfg };
                    List<RaldalinUpInOrder> newItems = GetUpInOrder(db, queryParam, cfg.UpOrderBillConfig, new List<UploadInStock> { item }, item.Detail, new List<string> { item.ErpOrderType });
                    if (newItems == null || newItems.Count == 0)
                    {
                        throw new WMSException(-3, "获取[" + item.ErpOrderNo + "]单据数据错误");
                    }

                    string md5Val = SignHelper.GetMD5(newItems[0].OriginalInfo);
                    //与服务器上的不一样，标记为已变更
                    if (md5Val != qUpItem.DataVersion)
                    {
                        resultIsUpdate.orderChanged = EnumErpOrderStatus.EnumErpOrderStatus1.ToString();
                        resultIsUpdate.dataVersion = md5Val;
                    }
                }
                //如果单据头信息有修改，则修改整个单据，匹配商品数量时，不允许用户改商品数量，如果不限制用户改商品数量，可能匹配不规范
                else if (enumUpFilters.Where(p => p == EnumUpFilterCriteria.SkuCount).Any() && item.Detail.Count != upInfo.Detail.Count)
                {
                    // When the SkuCount filter is set, a different line count marks the bill
                    // changed without comparing individual lines.
                    resultIsUpdate.orderChanged = EnumErpOrderStatus.EnumErpOrderStatus1.ToString();
                }
                else
                {
                    //逐笔匹配明细
                    foreach (var detail in item.Detail)
                    {
                        // A line is matched on detail id, product id and SKU id together. An
                        // unmatched line marks the bill changed, and each matched pair goes to
                        // FilterDetail along with the filters.
                        var skuModel = upInfo.Detail.Where(p => p.ErpDetailId == detail.ErpDetailId && p.ErpProductId == detail.ErpProductId && p.ProductSku_Id == detail.ProductSku_Id).FirstOrDefault();

                        if (skuModel == null)
                        {
                            resultIsUpdate.orderChanged = EnumErpOrderStatus.EnumErpOrderStatus1.ToString();
                        }
                        else
                        {
                            FilterDetail(resultIsUpdate, detail, skuModel, enumUpFilters);
                        }
                    }
                }
            }
        }

        public override List<UploadInStock> GetErpBillIndex(IDataBase db, int shopId, List<RaldalinUpInOrder> raldalinUpInOrders)
        {
            List<UploadInStock> erpResults = new List<UploadInStock>();
            db.AddInParam("shopId", shopId);
            // The numbers of all uploaded orders are deduplicated and joined by ToJoinSqlString
            // into one parameter.
            db.AddInParam("orderNo", raldalinUpInOrders.Select(p => p.ErpOrderNo).Distinct().ToJoinSqlString());
            DataTable dataTable = db.GetDataTableByProc("RALDALIN_Upload_GetInBillIndex");

            if (dataTable != null && dataTable.Rows.Count > 0)
            {
                erpResults.AddRange(dataTable.ToEntitiyList<UploadInStock>());
            }
            return erpResults;
        }

        public override List<RaldalinUploadStockInDetail> GetErpBillDetail(IDataBase db, int shopId, List<string> orderIds, string orderType, string draft)
        {

            db.AddInParam("shopId", shopId);
            db.AddInParam("orderCode", orderType);
            // Ids are sent the same way as in GetBillDetail, as one quoted comma-joined value, and
            // only the first table of the result is read.
            db.AddInParam("orderIds", "'" + string.Join(",", orderIds) + "'");
            DataSet dataSet = db.GetDataSetByProc("RALDALIN_Upload_InOrderDetail");
            if (dataSet != null && dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
            {
                return dataSet.Tables[0]?.ToEntitiyList<RaldalinUploadStockInDetail>();
            }
            else
            {
                return new List<RaldalinUploadStockInDetail>();
            }
        }

        /// <summary>
        /// 获取取消单据
        /// </summary>
        /// <param name="bgeinTime">取消时间</param>
        /// <returns></returns>
        public override List<RaldalinUpInOrder> GetCancelBill(IDataBase db, int shopId, DateTime bgeinTime, string erpBillCode = "", string erpBillType = "")
        {
            List<RaldalinUpInOrder> resultList = new List<RaldalinUpInOrder>();
            Business.Sync.RALDALIN.InterFace.RaldalinDal iqct = Business.Sync.RALDALIN.FactoryQCTDB.GetRaldalinDal(shopId);
            // Cancelled bills are searched only for the configs this call returns. If there are
            // none, the result is an empty list.
            List<RaldalinUpOrderBillConfig> billConfigs = iqct.GetRaldalinUpOrderBillConfig(db, shopId, 1, 1);
            if (billConfigs == null || billConfigs.Count == 0)
            {
                return resultList;
            }
            IWMS iWms = SyncFactory.GetWMS(shopId.ToString());


            foreach (var config in billConfigs)
            {
                //取出单号和表名信息
                ErpTableInfo erpTableInfo = iWms.GetErpTableNameInfo(config.OrderCode);
                // Configs without table info or without an index table name are skipped.
                if (erpTableInfo != null && !erpTableInfo.TableIndexName.IsNullOrEmpty())
                {
                    db.AddInParam("tableName", erpTableInfo.TableIndexName);
                    db.AddInParam("shopId", shopId);
                    // The begin time is cut to midnight of its day, so the whole of that day is
                    // included.
                    db.AddInParam("bgeinTime", bgeinTime.ToString("yyyy-MM-dd") + " 00:00:00");
                    db.AddInParam("orderType", 1);
                    // The config code is converted with UploadBillCode before it is passed as the
                    // ERP order type.
                    db.AddInParam("erpOrderType", OrderFZDRPHelper.UploadBillCode(config.OrderCode));

                    DataTable dataTable = db.GetDataTableByProc("RALDALIN_Upload_CanceOrder");
                    if (dataTable != null && dataTable.Rows.Count != 0)
                    {
                        resultList.AddRange(dataTable.ToEntitiyList<RaldalinUpInOrder>());
                    }
                }
            }
            return resultList;
        }
    }
}
