/*
 * Reads outbound ERP bills through stored procedures and builds upload orders from them, and
 * checks whether bills already uploaded have changed at the source. GetBillIndex pages the bill
 * headers, and GetBillDetail fetches their lines in batches of 50 for each order type.
 * GetUpOutOrder joins headers with their lines, fills in missing warehouses, cleans serial
 * numbers, and copies each header into a RaldalinUpOutOrder enriched with shop order and
 * custom-field data. GetIsUpdateErpBill re-reads headers and lines through GetErpBillIndex and
 * GetErpBillDetail and hands them to the comparison helpers. Every query goes through the caller's
 * IDataBase, and the in-parameters are added right before each procedure call.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using RALDALIN.Client.Infrastructure.Log;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    public class UpOutOrder : IUpOutOrder
    {
        public override List<UploadOutStock> GetBillIndex(IDataBase db, QueryPageParam pageParam, out int rowCount)
        {
            // rowCount starts at zero, so a caller sees 0 whenever the procedure returns no rows.
            rowCount = 0;
            List<UploadOutStock> listDB = new List<UploadOutStock>();
            db.AddInParam("shopId", pageParam.shopId);
            // The keyword is sent as a quoted SQL literal with its quotes doubled, so O'Neil
            // becomes 'O''Neil'. An empty keyword is sent as an empty string.
            db.AddInParam("orderNo", pageParam.keyword.IsNullOrEmpty() ? "" : $"'{pageParam.keyword.Replace("'", "''")}'");
            db.AddInParam("top", pageParam.top);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);

            var orderIdStr = "";
            var orderType = "";
            #region where 条件
            // The orderId and orderType parameters are added only when dicWhere has entries, so
            // the procedure gets no such filters otherwise.
            if (pageParam.dicWhere.IsNotNull() && pageParam.dicWhere.Any())
            {
                // TryGetValue leaves the string null when a key is missing, which is why each
                // value is checked with IsNullOrEmpty before use.
                pageParam.dicWhere.TryGetValue("erpBillCode", out orderIdStr);
                pageParam.dicWhere.TryGetValue("erpBillType", out orderType);
                // erpBillCode holds a comma-separated list of codes, which is split into single
                // codes before ToJoinSqlString rebuilds it for the procedure.
                if (!orderIdStr.IsNullOrEmpty()) { db.AddInParam("orderId", orderIdStr.Split(',').ToJoinSqlString()); }
                if (!orderType.IsNullOrEmpty()) { db.AddInParam("orderType", orderType); }
            }
            #endregion

            var dataSet = db.GetDataSetByProc("RALDALIN_Upload_OutOrderIndex");
            // When there is no data set or its first table has no rows, the result is an empty
            // list and rowCount stays 0.
            if (dataSet.IsNull() || dataSet.Tables.IsNull() || dataSet.Tables[0].Rows.Count == 0)
            {
                return listDB;
            }
            listDB = dataSet.Tables[0].ToEntitiyList<UploadOutStock>();
            // A single result table means no total was returned, so the page size stands in for
            // it. Otherwise the first cell of the second table is the total, so 20 rows here with
            // 135 in that cell give rowCount 135.
            rowCount = dataSet.Tables.Count == 1 ? listDB.Count : dataSet.Tables[1].Rows[0][0].ToInt32IfNull();
            return listDB;
        }

        public override List<RaldalinUploadStockOutDetail> GetBillDetail(IDataBase db, QueryPageParam pageParam, List<RaldalinUpOrderBillConfig> listConfig, List<UploadOutStock> billIndexList, string orderType)
        {
            List<RaldalinUploadStockOutDetail> listDB = new List<RaldalinUploadStockOutDetail>();
            //根据orderType 获取配置项
            var tempConfig = listConfig.Where(p => p.OrderCode == orderType).FirstOrDefault();
            // No configuration entry for this order type means no detail query is made and an
            // empty list is returned.
            if (tempConfig.IsNull())
            {
                return listDB;
            }
            // Only the distinct ERP order ids of headers with this order type are queried.
            var orderList = billIndexList.Where(p => p.ErpOrderType == orderType)?.Select(p => p.ErpOrderId).Distinct().ToList();
            var pageIndex = 1;
            // Ids are sent 50 per call. For 120 ids that means three calls of 50, 50 and 20, and a
            // fourth pass finds no ids and breaks.
            var pageSize = 50;
            do
            {
                var tempOrders = orderList.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
                if (tempOrders == null || tempOrders.Count() == 0)
                {
                    break;
                }
                pageIndex++;
                // The three parameters are added again before each call, for the current batch
                // only.
                db.AddInParam("shopId", pageParam.shopId);
                db.AddInParam("orderType", orderType);
                db.AddInParam("erpOrderIds", tempOrders.ToJoinSqlString());
                var dt = db.GetDataTableByProc("RALDALIN_Upload_OutOrderDetail");
                if (dt.IsNotNull() && dt.Rows.Count > 0)
                {
                    listDB.AddRange(dt.ToEntitiyList<RaldalinUploadStockOutDetail>());
                }
            } while (orderList != null && orderList.Count > 0);
            return listDB;
        }


        /// <summary>
        /// 得到上传单据集
        /// </summary>
        /// <param name="pageParam"></param>
        /// <param name="listConfig"></param>
        /// <param name="billIndexList"></param>
        /// <param name="detailsList"></param>
        /// <returns></returns>
        public override List<RaldalinUpOutOrder> GetUpOutOrder(IDataBase db, QueryPageParam pageParam, List<RaldalinUpOrderBillConfig> listConfig, List<UploadOutStock> billIndexList, List<RaldalinUploadStockOutDetail> detailsList, List<string> erpOrderType)
        {
            var ret = new List<RaldalinUpOutOrder>();
            var erpOrderNoList = new List<string>();
            var eroOrderIdList = new List<string>();
            // Headers are looked up by RaldalinErpOrderNo, while custom fields are looked up by
            // ErpOrderNo.
            var billNoList = billIndexList.Select(p => p.RaldalinErpOrderNo).Distinct();
            erpOrderNoList.AddRange(billNoList.ToList());
            billNoList = billIndexList.Select(p => p.ErpOrderNo).Distinct();
            eroOrderIdList.AddRange(billNoList.ToList());
            var cfg = pageParam.cfg;
            // The order business object is chosen by shop id and supplies both the original shop
            // orders and the custom-field table used to enrich each order below.
            var bl = SyncFactory.GetOrder(cfg.shopID.ToString());
            var orderIndexList = bl.GetShopOriginalOutOrder(db, erpOrderNoList);
            var dtOrderCustomFeilds = bl.GetErpOrderCustomFields(db, eroOrderIdList);
            var OrderType = string.Empty;
            foreach (var item in billIndexList)
            {
                // A line belongs to a header only when both its ErpOrderId and its ErpOrderType
                // match. A header with no matching lines is skipped and produces no upload order.
                var details = detailsList.Where(p => p.ErpOrderId == item.ErpOrderId && p.ErpOrderType == item.ErpOrderType).ToList();
                if (details != null && details.Count > 0)
                {
                    // An empty type is set to "0" so that the BillType filter built below, which
                    // leaves the type unquoted, still gets a number.
                    if (item.ErpOrderType.IsNullOrEmpty())
                    {
                        item.ErpOrderType = "0";
                        item.ErpOrderTypeName = "出库类单据";
                    }
                    // OrderItems is the total quantity over the lines, so lines with Qty 2 and 3
                    // give 5.
                    item.OrderItems = details.Sum(p => p.Qty);

                    //新增更新头部仓库字段
                    #region 当表头仓库字段为空时，把明细第一条的仓库值赋予表头
                    if (item.WarehouseNo.IsNullOrEmpty())
                    {
                        // Both sets of warehouse fields, WarehouseX and Warehouse_X, are copied
                        // from the first line when the header's WarehouseNo is empty.
                        var detailtemp = details.First();
                        item.WarehouseId = detailtemp.WarehouseId;
                        item.WarehouseNo = detailtemp.WarehouseNo;
                        item.WarehouseName = detailtemp.WarehouseName;
                        item.Warehouse_Id = detailtemp.Warehouse_Id;
                        item.Warehouse_No = detailtemp.Warehouse_No;
                        item.Warehouse_Name = detailtemp.Warehouse_Name;
                    }
                    #endregion
                    foreach (var temp in details)
                    {
                        //当明细仓库为空时，把明细仓库设置为单据仓库
                        if (temp.WarehouseNo.IsNullOrEmpty() || temp.Warehouse_No.IsNullOrEmpty())
                        {
                            temp.WarehouseId = item.WarehouseId;
                            temp.WarehouseNo = item.WarehouseNo;
                            temp.WarehouseName = item.WarehouseName;
                            temp.Warehouse_Id = item.Warehouse_Id;
                            temp.Warehouse_No = item.Warehouse_No;
                            temp.Warehouse_Name = item.Warehouse_Name;
                        }
                        #region 包装条码
                        if (!temp.SerialNo.IsNullOrEmpty())
                        {
                            temp.SerialNo = ProcessSerialNo(temp.SerialNo);
                        }
                        #endregion
                    }
                    // Detail is replaced with the matched lines, not appended to.
                    item.Detail = new List<RaldalinUploadStockOutDetail>();
                    item.Detail.AddRange(details);
                    #region 新增订单，避免单据改变导致同步出现问题
                    // The upload order is created from the header at this point, before
                    // SetUplodOrder runs on the header.
                    var order = item.Copy<RaldalinUpOutOrder>();
                    // newOrder and orderBillConfig are null when nothing matches, and both are
                    // passed on that way to SetUplodOrder.
                    var newOrder = orderIndexList.Find(p => p.ErpOrderNo == item.RaldalinErpOrderNo);
                    var orderBillConfig = listConfig.Find(p => p.OrderType == 2 && p.OrderCode == item.ErpOrderType);
                    DataRow dr = null;
                    if (dtOrderCustomFeilds.IsNotNull() && dtOrderCustomFeilds.Rows.Count > 0)
                    {
                        // The DataTable filter quotes BillCode but compares BillType as a number,
                        // and dr stays null when no custom-field row matches.
                        dr = dtOrderCustomFeilds.Select("BillCode='" + item.ErpOrderNo + "' and BillType = " + item.ErpOrderType).FirstOrDefault();
                    }

                    SetUplodOrder(cfg, item, newOrder, orderBillConfig, dr);

                    // Serials already processed have no marker left, so this pass changes only
                    // serials that still contain the marker at this point.
                    item.Detail.ForEach(p =>
                    {
                        if (!p.SerialNo.IsNullOrEmpty())
                        {
                            p.SerialNo = ProcessSerialNo(p.SerialNo);
                        }
                    });
                    // OriginalInfo keeps the fully enriched header, with its lines, as JSON.
                    order.OriginalInfo = item.GetJsonByObj();
                    OrderType = item.ErpOrderType;
                    // The ERP type is mapped to the upload type code and name, but only after
                    // OriginalInfo has captured the raw ERP type.
                    order.ErpOrderType = IxsaVanOrderIndexHelper.UpOrderCode(OrderType);
                    order.ErpOrderTypeName = IxsaVanOrderIndexHelper.UpOrderName(OrderType);
                    // The date part of BillCreateTime is joined with the time of day of
                    // BillUpdateTime, so an update at 14:05:09 sets the creation time to 14:05:09
                    // on the creation date.
                    order.BillCreateTime = DateTime.Parse($"{order.BillCreateTime.ToString("yyyy-MM-dd")} {order.BillUpdateTime.ToString("HH:mm:ss")}");
                    ret.Add(order);
                    #endregion
                }
            }
            return ret;
        }


        #region 不常用,为了出鉴权中按中查询pda产生的单据
        /// <summary>
        /// 获取DB1中的单据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="list"></param>
        /// <param name="orderType"></param>
        /// <returns></returns>
        public override DataTable GetErpBill(IDataBase db, List<string> list, int orderType)
        {
            // Parameters left on the shared db by earlier calls are cleared before running plain
            // SQL.
            db.ClearParam();
            var sql = $"select Billcode as Number,* from OrderIndex where Billcode in ({list.ToJoinSqlString()}) and RedWord=0";
            // Order type 151 is looked up in OrderIndex and every other type in BillIndex. Both
            // queries return only rows whose RedWord is 0.
            if (orderType != 151)
            { sql = $"select Billcode as Number,* from BillIndex where Billcode in ({list.ToJoinSqlString()}) and RedWord=0 "; }
            return db.GetDataTable(sql);
        }
        #endregion

        #region 获取源单据是否更新
        /// <summary>
        /// 获取源单据是否更新
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="raldalinUpOutOrders"></param>
        /// <param name="enumUpFilters"></param>
        public override List<ResultIsUpdate> GetIsUpdateErpBill(IDataBase db, int shopId, List<RaldalinUpOutOrder> raldalinUpOutOrders, List<EnumUpFilterCriteria> enumUpFilters)
        {
            var resultList = new List<ResultIsUpdate>();
            // With no orders, no headers or no changed headers, the method returns an empty list
            // without querying lines.
            if (raldalinUpOutOrders.IsNull() || raldalinUpOutOrders.Count == 0)
            {
                return resultList;
            }
            var billIndexList = GetErpBillIndex(db, shopId, raldalinUpOutOrders);
            if (billIndexList.IsNull() || billIndexList.Count == 0)
            {
                return resultList;
            }
            // resultList is passed in and is also the list returned, so the helpers' results are
            // collected in it.
            var listupdate = GetBllIndexIsUpdates(resultList, raldalinUpOutOrders, billIndexList, enumUpFilters);
            if (listupdate.IsNull() || listupdate.Count == 0)
            {
                return resultList;
            }
            if (listupdate != null && listupdate.Count > 0)
            {
                var billDetailList = new List<RaldalinUploadStockOutDetail>();
                // Lines are fetched once per distinct order type among the changed headers, always
                // with draft "2".
                foreach (var orderType in listupdate.Select(p => p.ErpOrderType).Distinct())
                {
                    var erpOrderIds = listupdate.Where(p => p.ErpOrderType == orderType)?.Select(p => p.ErpOrderId).Distinct().ToList();
                    if (erpOrderIds != null && erpOrderIds.Count() > 0)
                    {
                        billDetailList.AddRange(GetErpBillDetail(db, shopId, erpOrderIds, orderType, "2"));
                    }
                }
                // Changed headers with no lines at all are treated as an error, raising
                // WMSException code -3.
                if (billDetailList == null || billDetailList.Count == 0)
                { throw new CustomEx.WMSException(-3, "获取单据明细出错"); }
                //修改子表数据
                GetBllDetailIsUpdates(resultList, raldalinUpOutOrders, listupdate, billDetailList, enumUpFilters);
            }
            return resultList;
        }

        /// <summary>
        /// 得到原单主表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="raldalinUpOutOrders"></param>
        /// <returns></returns>
        public override List<UploadOutStock> GetErpBillIndex(IDataBase db, int shopId, List<RaldalinUpOutOrder> raldalinUpOutOrders)
        {
            var listDB = new List<UploadOutStock>();
            db.AddInParam("shopId", shopId);
            // orderNo is added only if some order has an ErpOrderNo, although the joined list
            // takes every order's value, empty ones included.
            if (raldalinUpOutOrders.Where(p => !p.ErpOrderNo.IsNullOrEmpty()).Any())
            {
                db.AddInParam("orderNo", raldalinUpOutOrders.Select(p => p.ErpOrderNo).Distinct().ToJoinSqlString() ?? "");
            }
            if (raldalinUpOutOrders.Where(p => !p.ErpOrderId.IsNullOrEmpty()).Any())
            {
                db.AddInParam("orderId", raldalinUpOutOrders.Select(p => p.ErpOrderId).Distinct().ToJoinSqlString() ?? "");
                // The type filter comes from the first order only, so all orders are queried under
                // that order's type.
                db.AddInParam("orderType", raldalinUpOutOrders[0].ErpOrderType ?? "");
            }
            // top is the number of orders passed in, so at most that many headers come back.
            db.AddInParam("top", raldalinUpOutOrders.Count);
            db.AddInParam("selectType", 2);
            DataSet dataSet = db.GetDataSetByProc("RALDALIN_Upload_OutOrderIndex");
            if (dataSet.IsNull() || dataSet.Tables.IsNull() || dataSet.Tables[0].Rows.Count == 0)
            {
                return listDB;
            }
            // Unlike GetBillIndex, no total count is read here, and only the first table is used.
            listDB = dataSet.Tables[0].ToEntitiyList<UploadOutStock>();
            return listDB;
        }

        /// <summary>
        /// 获取单据明细
        /// </summary>
        /// <param name="db"></param> 
        /// <param name="shopId"></param> 
        /// <param name="orderIds"></param> 
        /// <param name="orderType"></param> 
        /// <param name="draft"></param> 
        /// <returns></returns>
        public override List<RaldalinUploadStockOutDetail> GetErpBillDetail(IDataBase db, int shopId, List<string> orderIds, string orderType, string draft)
        {
            db.AddInParam("shopId", shopId);
            db.AddInParam("orderType", orderType);
            db.AddInParam("erpOrderIds", orderIds.ToJoinSqlString());

            DataSet dataSet = db.GetDataSetByProc("RALDALIN_Upload_OutOrderDetail");
            if (dataSet.IsNotNull() && dataSet.Tables.Count >= 0 && dataSet.Tables[0].Rows.Count > 0)
            {
                // An empty list is returned when the procedure gives no rows.
                return dataSet.Tables[0].ToEntitiyList<RaldalinUploadStockOutDetail>();
            }
            return new List<RaldalinUploadStockOutDetail>();
        }
        #endregion

        /// <summary>
        /// Strips the marker character from both ends of the string and turns each inner marker
        /// into a comma, so "я001я002я" becomes "001,002". Null or empty input returns "".
        /// </summary>
        public virtual string ProcessSerialNo(string SerialNo)
        {
            if (SerialNo.IsNullOrEmpty())
            {
                return "";
            }
            SerialNo = SerialNo.Trim("я".ToCharArray()).Replace("я", ",");
            return SerialNo;
        }
    }
}
