/*
 * Reads outbound ERP documents for a shop through stored procedures, turns them into upload
 * records, and later checks whether records already uploaded have changed. The paged index query
 * comes first; details are then fetched per ERP type for the ids in that index. GetUpOutOrder
 * joins each index entry to its lines, original numbers and custom fields, builds the upload
 * record and stores the entry as OriginalInfo JSON. Change detection reloads the index by order
 * number, compares headers, then fetches lines split by draft state and compares them by an MD5 of
 * a rebuilt OriginalInfo or field by field.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ.S_II_topPlus90
{
    /// <summary>
    /// 出库类单据处理
    /// </summary>
    public class UpOutOrder : IUpOutOrder
    {
        #region 获取单据处理

        #region 单据索引获取

        /// <summary>
        /// 单据索引获取
        /// </summary>
        /// <param name="db">数据库连接对象</param>
        /// <param name="pageParam">翻页参数</param>
        /// <param name="rowCount">总数据数</param>
        /// <returns></returns>
        public override List<UploadOutStock> GetBillIndex(IDataBase db, QueryPageParam pageParam, out int rowCount)
        {
            // Stays zero when the procedure returns no rows, so callers see an empty page with a
            // total of zero.
            rowCount = 0;
            var list = new List<UploadOutStock>();

            //获取业务单据数据
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("orderNo", pageParam.keyword);
            db.AddInParam("top", pageParam.top);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);
            // The procedure may return one or two tables; the second, when present, carries the
            // total row count used below.
            var orderDs = db.GetDataSetByProc("RALDALIN_Upload_OutOrderIndex");
            if (orderDs == null || orderDs.Tables == null || orderDs.Tables[0].Rows.Count == 0)
                return list;
            //获取业务单据数据
            list = orderDs.Tables[0].ToEntitiyList<UploadOutStock>();

            //1:获取总写入订单数量  2:前端自动翻页的土方法
            rowCount = orderDs.Tables.Count == 1 ? list.Count : orderDs.Tables[1].Rows[0][0].ToInt32IfNull();

            return list;
        }

        #endregion

        #region 单据明细获取

        /// <summary>
        /// 单据明细获取
        /// </summary>
        /// <param name="db">数据库连接对象</param>
        /// <param name="pageParam">翻页参数</param>
        /// <param name="listConfig">单据配置</param>
        /// <param name="billIndexList">单据索引列表</param>
        /// <param name="orderType">ERP单据类型</param>
        /// <returns></returns>
        public override List<RaldalinUploadStockOutDetail> GetBillDetail(IDataBase db, QueryPageParam pageParam, List<RaldalinUpOrderBillConfig> listConfig, List<UploadOutStock> billIndexList, string orderType)
        {
            var list = new List<RaldalinUploadStockOutDetail>();

            // Only the first config whose OrderCode matches the type is used; without one no
            // details are loaded for that type.
            var config = listConfig.Where(p => p.OrderCode == orderType).FirstOrDefault();
            if (config == null) return list;
            // Restricts the index to the requested ERP type and removes duplicate ids, so the
            // procedure receives each id once.
            var orderIds = billIndexList.Where(p => p.ErpOrderType == orderType).Select(p => p.ErpOrderId).Distinct();
            if (orderIds == null || orderIds.Count() == 0) return list;

            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("orderIds", orderIds.ToJoinSqlString());
            db.AddInParam("orderType", orderType);
            // A config OrderStatus of "1" sends draft 1; any other value, including null, sends 2.
            db.AddInParam("draft", config.OrderStatus == "1" ? 1 : 2);//写入订单类型：1为已审核，其它均为未审核
            var dt = db.GetDataTableByProc("RALDALIN_Upload_OutOrderDetail");
            if (dt == null || dt.Rows.Count == 0) return list;

            list = dt.ToEntitiyList<RaldalinUploadStockOutDetail>();
            return list;
        }

        #endregion

        #region 上传出库单据

        /// <summary>
        /// 上传出库单据 参数对应
        /// </summary>
        /// <param name="db">数据库连接对象</param>
        /// <param name="pageParam">翻页参数</param>
        /// <param name="listConfig">单据配置</param>
        /// <param name="billIndexList">single单据数据</param>
        /// <param name="orderType">ERP单据类型</param>
        /// <returns></returns>
        public override List<RaldalinUpOutOrder> GetUpOutOrder(IDataBase db, QueryPageParam pageParam, List<RaldalinUpOrderBillConfig> listConfig, List<UploadOutStock> billIndexList,
            List<RaldalinUploadStockOutDetail> detailsList, List<string> erpOrderType)
        {
            var list = new List<RaldalinUpOutOrder>();

            var erpOrderNos = new List<string>();
            var erpOrderIds = new List<string>();
            // Order numbers feed the original-number lookup and order ids feed the custom-field
            // lookup, both made once for the whole batch.
            erpOrderNos.AddRange(billIndexList.Select(p => p.RaldalinErpOrderNo).Distinct().ToList());
            erpOrderIds.AddRange(billIndexList.Select(p => p.ErpOrderId).Distinct().ToList());
            var config = pageParam.cfg;
            //获取原始编号
            var billService = SyncFactory.GetOrder(config.shopID.ToString());
            // Entries in this list are matched to index entries by ErpOrderNo equal to
            // RaldalinErpOrderNo.
            var newOryList = billService.GetShopOriginalOutOrder(db, erpOrderNos);
            // Returns one table for all ids and types; rows are later picked per document by
            // Vchcode and vchtype.
            var dr = billService.GetErpOrderCustomFields(db, erpOrderIds, erpOrderType);
            string orderType = string.Empty;
            foreach (UploadOutStock item in billIndexList)
            {
                // Lines are keyed on both id and type so that lines with the same id under another
                // ERP type are not attached here.
                var details = detailsList.Where(p => p.ErpOrderId == item.ErpOrderId && p.ErpOrderType == item.ErpOrderType).ToList();
                // An index entry with no lines is skipped and produces no upload record.
                if (details == null || details.Count == 0) continue;

                #region 出库单公共数据处理

                item.Detail = new List<RaldalinUploadStockOutDetail>();
                item.Detail.AddRange(details);
                if (string.IsNullOrEmpty(item.ErpOrderTypeName)) item.ErpOrderTypeName = "出库类单据";
                // Total quantity over all lines, e.g. lines of 3 and 2 give OrderItems 5.
                item.OrderItems = item.Detail.Sum(p => p.Qty);
                //单据仓库为空时，以第一个明细的仓库为单据仓库
                if (item.WarehouseNo.IsNullOrEmpty())
                {
                    // First() cannot fail here because entries without lines were skipped above.
                    var v1 = item.Detail.First();
                    item.WarehouseId = v1.WarehouseId;
                    item.WarehouseNo = v1.WarehouseNo;
                    item.WarehouseName = v1.WarehouseName;
                    item.Warehouse_Id = v1.Warehouse_Id;
                    item.Warehouse_No = v1.Warehouse_No;
                    item.Warehouse_Name = v1.Warehouse_Name;
                }

                #endregion

                #region   创建上传订单

                //创建公共上传上传结构
                RaldalinUpOutOrder upOrder = item.Copy<RaldalinUpOutOrder>();
                var oItem = newOryList.FirstOrDefault(p => p.ErpOrderNo == item.RaldalinErpOrderNo);

                // Only configs with OrderType 2 are considered, matched on the entry's ERP type;
                // null when none match.
                var sysConfiginfo = listConfig.Find(p => p.OrderType == 2 && p.OrderCode == item.ErpOrderType);
                DataRow customRow = null;
                if (dr != null && dr.Rows.Count > 0)
                {
                    customRow = dr?.Select("Vchcode='" + item.ErpOrderId + "' and vchtype='" + item.ErpOrderType + "'").FirstOrDefault();
                }
                //单据处理
                SetUplodOrder(config, item, oItem, sysConfiginfo, customRow);

                #region 单据属性处理

                // Serialized after SetUplodOrder has run, so OriginalInfo holds the entry as it
                // stands after that call; GetBllDetailIsUpdates hashes this string for change
                // detection.
                upOrder.OriginalInfo = item.GetJsonByObj();
                //写入订单类型代码和单据类型
                orderType = item.ErpOrderType;
                // The ERP type code and name are mapped through OrderFZHelper rather than copied
                // from the entry.
                upOrder.ErpOrderType = OrderFZHelper.UpOrderCode(orderType);
                upOrder.ErpOrderTypeName = OrderFZHelper.UpOrderName(orderType);

                //写入时间：日期取创建时间，时分秒取更新时间
                upOrder.BillCreateTime = DateTime.Parse(upOrder.BillCreateTime.ToString("yyyy-MM-dd") + " " + upOrder.BillUpdateTime.ToString("HH:mm:ss"));

                #endregion

                list.Add(upOrder);

                #endregion

            }
            return list;
        }

        #endregion

        #region 上传出库单据是否已经修改

        /// <summary>
        /// 上传出库单据是否已经修改 参数对应
        /// </summary>
        /// <param name="db">数据库连接对象</param>
        /// <param name="shopId">店铺ID</param>
        /// <param name="raldalinUpOutOrders">调整之后的数据</param>
        /// <param name="enumUpFilters">过滤规则</param>
        /// <returns></returns>
        public override List<ResultIsUpdate> GetIsUpdateErpBill(IDataBase db, int shopId, List<RaldalinUpOutOrder> raldalinUpOutOrders, List<EnumUpFilterCriteria> enumUpFilters)
        {
            var resultIsUpdates = new List<ResultIsUpdate>();
            if (raldalinUpOutOrders == null || raldalinUpOutOrders.Count == 0) return resultIsUpdates;
            // Reloads the current ERP index for the uploaded order numbers; if none are found,
            // nothing is reported as changed.
            var defaultList = GetErpBillIndex(db, shopId, raldalinUpOutOrders);
            if (defaultList == null || defaultList.Count == 0) return resultIsUpdates;

            #region 单据主表资料

            // Header comparison first; only the documents it returns go on to the line comparison.
            var result = GetBllIndexIsUpdates(resultIsUpdates, raldalinUpOutOrders, defaultList, enumUpFilters);
            if (result == null || result.Count == 0)
                return resultIsUpdates;

            #endregion

            #region 单据明细

            if (result != null && result.Count > 0)
            {
                var dDetailList = new List<RaldalinUploadStockOutDetail>();
                foreach (var orderType in result.Select(p => p.ErpOrderType).Distinct())
                {
                    // Documents with Draft "1" are read with draft "1"; those with "2" or "0" are
                    // read with "2", so one document's lines are fetched in the state matching its
                    // header.
                    var detailOrderIds =
                        result.Where(p => p.ErpOrderType == orderType && p.Draft == "1").Select(p => p.ErpOrderId)
                            .Distinct()
                            .ToList();

                    if (detailOrderIds != null && detailOrderIds.Count() > 0)
                    {
                        dDetailList.AddRange(GetErpBillDetail(db, shopId, detailOrderIds, orderType, "1"));
                    }
                    var detailOrderIds_n =
                        result.Where(p => p.ErpOrderType == orderType && (p.Draft == "2" || p.Draft == "0"))
                            .Select(p => p.ErpOrderId)
                            .Distinct()
                            .ToList();
                    if (detailOrderIds_n != null && detailOrderIds_n.Count() > 0)
                    {
                        dDetailList.AddRange(GetErpBillDetail(db, shopId, detailOrderIds_n, orderType, "2"));
                    }
                   
                }
                // Once header rows exist, finding no lines at all for any type is treated as an
                // error rather than as no change.
                if (dDetailList == null || dDetailList.Count == 0) throw new WMSException(-3, "获取单据明细出错");
                // The header rows from the comparison are passed as the list to walk, and their
                // change flags are set in resultIsUpdates.
                GetBllDetailIsUpdates(resultIsUpdates, raldalinUpOutOrders, result, dDetailList, enumUpFilters);
            }

            #endregion

            return resultIsUpdates;
        }

        /// <summary>
        /// 获取明细是否发生变动
        /// </summary>
        /// <param name="resultIsUpdates">更新结果集</param>
        /// <param name="RaldalinUpOutOrders">已上传的出库单据</param>
        /// <param name="defaultList"></param>
        /// <param name="detailsList"></param>
        /// <param name="enumUpFilters">过滤条件字段</param>
        public override void GetBllDetailIsUpdates(List<ResultIsUpdate> resultIsUpdates, List<RaldalinUpOutOrder> RaldalinUpOutOrders, List<UploadOutStock> defaultList, List<RaldalinUploadStockOutDetail> detailsList, List<EnumUpFilterCriteria> enumUpFilters)
        {
            // The shop id of the first entry chooses the connection and config for the whole list,
            // so every entry is expected to belong to that one shop.
            var shopId = defaultList[0].ShopId;
            var db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var msg = new RaldalinDal();
            var config = msg.GetRaldalinConfig(db, shopId.ToString());
            foreach (UploadOutStock item in defaultList)
            {
                #region 处理系统明细

                //筛选当前单据系统明细
                var detailList = detailsList.Where(p => p.ErpOrderId == item.ErpOrderId && p.ErpOrderType == item.ErpOrderType).ToList();
                // Every document that passed the header stage must have lines; an empty set stops
                // the whole check with an exception.
                if (detailList == null || !detailList.Any())
                    throw new WMSException(-3, "[" + item.ErpOrderNo + "]单据为找到明细数据");
                //赋值单据明细
                item.Detail = new List<RaldalinUploadStockOutDetail>();
                item.Detail.AddRange(detailList);

                #endregion

                // The stored upload record supplies both the earlier OriginalInfo snapshot and the
                // DataVersion to compare against.
                var orginal = RaldalinUpOutOrders.Where(p => p.ErpOrderNo == item.ErpOrderNo).FirstOrDefault();
                var originaInfo = orginal.OriginalInfo.ParseFormJson<UploadOutStock>();
                // The header result for this order number is the object whose flags are set by the
                // checks below.
                ResultIsUpdate isUpdate = resultIsUpdates.FirstOrDefault(p => p.erpBillNo == item.ErpOrderNo);//表头处理

                #region 明细综合计算


                //根据过滤规则决定是否对单据更新
                if (enumUpFilters == null || enumUpFilters.Count == 0)
                {
                    // GetUpOutOrder reads only cfg from this parameter object, so the paging
                    // values here do not limit the rebuild.
                    var param = new QueryPageParam() { shopId = originaInfo.ShopId, pageIndex = 1, pageSize = 10, cfg = config };
                    var result = GetUpOutOrder(db, param, config.UpOrderBillConfig, new List<UploadOutStock>() { item }, item.Detail, new List<string>() { item.ErpOrderType });
                    if (result == null || result.Count == 0) throw new WMSException(-3, "获取[" + item.ErpOrderNo + "]单据数据错误");
                    // Rebuilding through GetUpOutOrder produces OriginalInfo in the same way as at
                    // upload time, so an unchanged document yields the same MD5 as the stored
                    // DataVersion.
                    var md5Str = SignHelper.GetMD5(result[0].OriginalInfo); //由原始数据计算数据验证码
                    if (md5Str != orginal.DataVersion)
                    {
                        // The new hash is recorded with the flag so the stored version can be
                        // refreshed.
                        isUpdate.orderChanged = EnumErpOrderStatus.已经改变.ToString();
                        isUpdate.dataVersion = md5Str;
                    }
                }
                else if (enumUpFilters.Where(p => p == EnumUpFilterCriteria.数量).Any() && item.Detail.Count != originaInfo.Detail.Count)
                {
                    // With the quantity filter present, a different line count alone marks the
                    // document changed; equal counts fall through to the field comparison.
                    isUpdate.orderChanged = EnumErpOrderStatus.已经改变.ToString();
                }
                else
                {
                    //明细对比方式采用字段对比
                    foreach (RaldalinUploadStockOutDetail detail in item.Detail)
                    {
                        // A current line is paired with an original line only when detail id,
                        // product id and SKU id all match; no pair marks the document changed.
                        RaldalinUploadStockOutDetail dItem = originaInfo.Detail.Where(p => p.ErpDetailId == detail.ErpDetailId && p.ErpProductId == detail.ErpProductId && p.ProductSku_Id == detail.ProductSku_Id).FirstOrDefault();
                        if (dItem == null) isUpdate.orderChanged = EnumErpOrderStatus.已经改变.ToString();
                        else
                        {
                            // FilterDetail compares the paired lines on the fields named in
                            // enumUpFilters and sets the flag on isUpdate.
                            FilterDetail(isUpdate, detail, dItem, enumUpFilters);
                        }
                    }
                }

                #endregion
            }
        }

        /// <summary>
        /// 获取上传出库单据表
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="shopId">店铺ID</param>
        /// <param name="raldalinUpOutOrders">出库单据</param>
        /// <returns></returns>
        public override List<UploadOutStock> GetErpBillIndex(IDataBase db, int shopId, List<RaldalinUpOutOrder> raldalinUpOutOrders)
        {
            var list = new List<UploadOutStock>();

            db.AddInParam("shopId", shopId);
            // All distinct order numbers go into one parameter, so a single procedure call covers
            // the whole batch.
            db.AddInParam("orderNo", raldalinUpOutOrders.Select(p => p.ErpOrderNo).Distinct().ToJoinSqlString());
            var dt = db.GetDataTableByProc("RALDALIN_Upload_GetOutBillIndex");
            if (dt != null && dt.Rows.Count > 0)
            {
                list.AddRange(dt.ToEntitiyList<UploadOutStock>());
            }

            return list;
        }

        /// <summary>
        /// 通过ERP单据ID号批量找详细的上传明细资料
        /// </summary>
        /// <param name="db">数据库对象</param>
        /// <param name="shopId">店铺ID</param>
        /// <param name="orderIds">ERP ID集合 逗号分开 ID为字符类型 例子：1512297691651722,1512297691668886 </param>
        /// <param name="orderType">写入订单类型</param>
        /// <param name="draft">草稿状态 1已审核 2 未审核</param>
        /// <returns>订单详细列表</returns>
        public override List<RaldalinUploadStockOutDetail> GetErpBillDetail(IDataBase db, int shopId, List<string> orderIds, string orderType, string draft)
        {
            db.AddInParam("shopId", shopId);
            db.AddInParam("orderIds", orderIds.ToJoinSqlString());
            db.AddInParam("orderType", orderType);
            db.AddInParam("draft", draft); //1为已审核，其它均为未审核
            // Same procedure as GetBillDetail, but the draft value is passed as given instead of
            // being derived from a config.
            var ds = db.GetDataSetByProc("RALDALIN_Upload_OutOrderDetail");
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                return ds.Tables[0].ToEntitiyList<RaldalinUploadStockOutDetail>();
            }
            else
            {
                // An empty list, not null, lets callers add the result with AddRange without a
                // check.
                return new List<RaldalinUploadStockOutDetail>();
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// 获取erpBill
        /// </summary>
        /// <param name="db"></param>
        /// <param name="list">erp单号</param>
        /// <param name="orderType">单据类型</param>
        /// <returns></returns>
        public override DataTable GetErpBill(IDataBase db, List<string> list, int orderType)
        {
            // The connection may still hold parameters from earlier calls, which would clash with
            // the numbered parameters added here.
            db.ClearParam();

            var numberParams = new List<string>();
            // Each number gets its own parameter, e.g. two numbers produce "@number0,@number1"
            // inside the IN list.
            for (int i = 0; i < list.Count; i++)
            {
                db.AddInParam("number" + i, list[i]);
                numberParams.Add("@number" + i);
            }
            string numbers = string.Join(",", numberParams);

            string strSql = @"select * from DlyNdxOrder where Number in (" + numbers + ")";
            // Type 151 reads DlyNdxOrder; every other type reads DlyNdx and keeps only rows with
            // RedWord 'F'.
            if (orderType != 151)
            {
                strSql = @"select * from DlyNdx where Number in (" + numbers + ") and RedWord='F'";
            }
            return db.GetDataTable(strSql);
        }

        private void writelog(string msg, int shopid, Exception ex = null)
        {
            ILog log = LogHelper.GetLogger();
            log.Caption = "获取自定义字段出错 shop:" + shopid;
            log.Content.AppendNewLine(msg);
            if (ex != null)
            {
                log.WriteTraceLog(ex);
            }
            log.WriteLog(LogType.Error);
        }
    }
}
