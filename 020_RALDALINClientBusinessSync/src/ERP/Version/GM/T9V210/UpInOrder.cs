/*
 * Reads inbound orders from the ERP database through stored procedures and turns them into upload
 * records. GetBillIndex pages the bill headers, GetBillDetail loads their lines in batches per
 * order type, and GetUpInOrder joins each header to its lines, fills warehouse and serial-number
 * data and copies it into an upload record. GetIsUpdateErpBill re-reads headers and lines for
 * orders already uploaded, grouped by GetErpBillIndex and GetErpBillDetail, and hands them to
 * comparison helpers that write into one shared result list. All queries pass their values through
 * the shared db parameter collection before each procedure call.
 */
using System;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V210
{
    /// <summary>
    /// The public methods override base members; ProcessSerialNo is virtual so a subclass can
    /// change how serial numbers are attached to lines.
    /// </summary>
    public class UpInOrder : IUpInOrder {
        #region 公共方法
        /// <summary>
        /// Fills one page of headers and reports the total through rowCount. The total comes from
        /// the first cell of a second result table when the procedure returns one, otherwise from
        /// the number of rows on this page.
        /// </summary>
        public override List<UploadInStock> GetBillIndex(IDataBase db, QueryPageParam pageParam, out int rowCount)
        {
            rowCount = 0;
            List<UploadInStock> list = new List<UploadInStock>();
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("orderNo", pageParam.keyword);
            db.AddInParam("top", pageParam.top);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);
            DataSet ds = db.GetDataSetByProc("RALDALIN_Upload_InOrderIndex");
            // An empty first table returns an empty list with rowCount 0, even if a count table
            // was also returned.
            if (ds == null || ds.Tables == null || ds.Tables[0].Rows.Count == 0)
            {
                return list;
            }

            list = ds.Tables[0].ToEntitiyList<UploadInStock>();
            // Example: a page of 20 rows plus a second table holding 137 gives rowCount 137; with
            // only the first table, rowCount is 20.
            rowCount = ds.Tables.Count == 1 ? list.Count : ds.Tables[1].Rows[0][0].ToInt32IfNull(0);

            return list;
        }

        /// <summary>
        /// Loads lines only for headers whose ErpOrderType equals orderType, using the config whose
        /// OrderCode matches that type; with no such config the result is empty.
        /// </summary>
        public override List<RaldalinUploadStockInDetail> GetBillDetail(IDataBase db, QueryPageParam pageParam, List<RaldalinUpOrderBillConfig> listConfig, List<UploadInStock> billIndexList, string orderType)
        {
            List<RaldalinUploadStockInDetail> list = new List<RaldalinUploadStockInDetail>();
            RaldalinUpOrderBillConfig config = listConfig.Where(p => p.OrderCode == orderType).FirstOrDefault();
            if (config == null)
            {
                return list;
            }

            // Ids are made distinct so an order listed twice is fetched once.
            List<string> orderIds = billIndexList.Where(p => p.ErpOrderType == orderType)?.Select(p => p.ErpOrderId).Distinct().ToList();

            if (orderIds == null || orderIds.Count() == 0)
            {
                return list;
            }

            int uploadQtySet = 0;

            // Only for type "160001" is UploadQtySet read from the config's Condition JSON, and it
            // is passed on only when it equals 1; any other value leaves 0.
            if (orderType == "160001")
            {
                var setting = config.Condition.ParseFormJson<UpOrderSetup>();
                if (setting.UploadQtySet == 1)
                {
                    uploadQtySet = setting.UploadQtySet;
                }
            }

            // Ids are sent in pages of 50. Example with 120 ids: index 1 takes ids 0–49, index 2
            // takes 50–99, index 3 takes the last 20, and index 4 finds none and breaks.
            int index = 1;
            int take = 50;
            do
            {
                List<string> orderList = orderIds.Skip((index - 1) * take).Take(take)?.ToList();
                if (orderList == null || orderList.Count() == 0)
                {
                    break;
                }

                index++;

                // Parameters are added again for every batch, one set per procedure call.
                db.AddInParam("shopId", pageParam.shopId);
                db.AddInParam("orderIds", orderList.ToJoinSqlString());
                db.AddInParam("orderType", orderType);
                db.AddInParam("uploadQtySet", uploadQtySet);
                // Draft is 1 when the config's OrderStatus is "1", otherwise 2.
                db.AddInParam("draft", config.OrderStatus == "1" ? 1 : 2);
                DataTable dtResult = db.GetDataTableByProc("RALDALIN_Upload_InOrderDetail");
                if (dtResult != null && dtResult.Rows.Count != 0)
                {
                    list.AddRange(dtResult.ToEntitiyList<RaldalinUploadStockInDetail>());
                }
            }
            while (orderIds != null && orderIds.Count > 0);

            return list;
        }

        /// <summary>
        /// Builds one upload record per header that has lines. Original ERP orders and custom
        /// fields are loaded once for all headers, then looked up per header inside the loop.
        /// </summary>
        public override List<RaldalinUpInOrder> GetUpInOrder(IDataBase db, QueryPageParam pageParam, List<RaldalinUpOrderBillConfig> listConfig, List<UploadInStock> billIndexList, List<RaldalinUploadStockInDetail> detailsList, List<string> erpOrderType)
        {
            List<RaldalinUpInOrder> list = new List<RaldalinUpInOrder>();
            List<string> lstRaldalin = new List<string>();
            List<string> lstErp = new List<string>();

            // RaldalinErpOrderNo values feed the original-order lookup, while ErpOrderNo values
            // feed the custom-field lookup.
            var q = billIndexList.Select(p => p.RaldalinErpOrderNo).Distinct();
            lstRaldalin.AddRange(q.ToList());
            q = billIndexList.Select(p => p.ErpOrderNo).Distinct();
            lstErp.AddRange(q.ToList());

            RaldalinConfig cfg = pageParam.cfg;
            IOrder orderBLL = SyncFactory.GetOrder(cfg.shopID.ToString());
            List<RaldalinNewOrder> erpOrderList = orderBLL.GetShopOriginalOutOrder(db, lstRaldalin);
            DataTable erpOrderCustomFielddt = orderBLL.GetErpOrderCustomFields(db, lstErp);

            string originalOrderTypeNum = string.Empty;

            //工贸要区分
            UpOrderSetup orderRaldalinSetup = null;
            // The store-to-warehouse setup comes from the first config of that type with a
            // non-empty Condition; without one, the warehouse override below is skipped.
            RaldalinUpOrderBillConfig billConfig = listConfig.Where(p => p.OrderCode == EnumUpOrderType.门店送仓.ToString("d") && !p.Condition.IsNullOrEmpty()).FirstOrDefault();
            if (billConfig != null)
            {
                orderRaldalinSetup = billConfig.Condition.ParseFormJson<UpOrderSetup>();
            }
            foreach (var item in billIndexList)
            {
                // Lines are matched on both id and type, so lines of another type sharing the same
                // id are excluded.
                List<RaldalinUploadStockInDetail> detailList = detailsList.Where(p => p.ErpOrderId == item.ErpOrderId && p.ErpOrderType == item.ErpOrderType).ToList();
                // Headers without lines are skipped and produce no upload record.
                if (detailList == null || !detailList.Any())
                {
                    continue;
                }

                // A header with no type is treated as type "0".
                if (string.IsNullOrEmpty(item.ErpOrderType))
                {
                    item.ErpOrderType = "0";
                    item.ErpOrderTypeName = "入库类单据";
                }

                // A header without a warehouse takes all six warehouse fields from its first line.
                if (item.WarehouseNo.IsNullOrEmpty())
                {
                    var detail = detailList.First();
                    item.WarehouseId = detail.WarehouseId;
                    item.WarehouseNo = detail.WarehouseNo;
                    item.WarehouseName = detail.WarehouseName;
                    item.Warehouse_Id = detail.Warehouse_Id;
                    item.Warehouse_No = detail.Warehouse_No;
                    item.Warehouse_Name = detail.Warehouse_Name;
                }

                // When the setup says the customer matches the warehouse, the warehouse fields are
                // replaced by the customer code and name with id "0". This runs after the
                // line-based fill, so it takes precedence.
                if (item.ErpOrderType == EnumUpOrderType.门店送仓.ToString("d") && orderRaldalinSetup != null)
                {
                    //获取客户是否与仓库一致
                    if (orderRaldalinSetup.IsBtypeMatchWarehouse)
                    {
                        item.WarehouseId = "0";
                        item.WarehouseNo = item.ErpUserCode;
                        item.WarehouseName = item.ErpUserName;
                        item.Warehouse_Id = "0";
                        item.Warehouse_No = item.User_No;
                        item.Warehouse_Name = item.User_Name;
                    }
                }

                item.Detail = new List<RaldalinUploadStockInDetail>();
                item.Detail.AddRange(detailList);
                // OrderItems is the sum of line quantities, e.g. lines of 3 and 5 give 8.
                item.OrderItems = item.Detail.Sum(p => p.Qty);


                // The copy is taken before SetUplodOrder and ProcessSerialNo change item; their
                // changes reach the upload record through OriginalInfo, which is serialised after
                // them.
                RaldalinUpInOrder upOrder = item.Copy<RaldalinUpInOrder>();
                // The ERP order is matched by RaldalinErpOrderNo. The custom fields are matched by
                // ErpOrderNo.
                RaldalinNewOrder erpOrder = erpOrderList.Find(p => p.ErpOrderNo == item.RaldalinErpOrderNo);

                // The config may be null here; it is passed as is to the order setup and
                // serial-number steps.
                RaldalinUpOrderBillConfig config = listConfig.Where(p => p.OrderType == 1 && p.OrderCode == item.ErpOrderType).FirstOrDefault();

                DataRow customFieldDataRow = null;
                if (erpOrderCustomFielddt != null && erpOrderCustomFielddt.Rows.Count > 0)
                {
                    // Apostrophes are doubled so a quote in the order number cannot break the
                    // DataTable.Select filter; a null number matches against an empty string.
                    customFieldDataRow = erpOrderCustomFielddt.Select("number='" + (item.ErpOrderNo ?? string.Empty).Replace("'", "''") + "'").FirstOrDefault();
                }
                SetUplodOrder(cfg, item, erpOrder, config, customFieldDataRow);

                ProcessSerialNo(db, item, config);

                upOrder.OriginalInfo = item.GetJsonByObj();
                originalOrderTypeNum = item.ErpOrderType;
                // The type code and name sent upstream are mapped from the ERP's own type code,
                // which stays in OriginalInfo.
                upOrder.ErpOrderType = GMOrderIndexHelper.UpOrderCode(originalOrderTypeNum);
                upOrder.ErpOrderTypeName = GMOrderIndexHelper.UpOrderName(originalOrderTypeNum);
                // BillCreateTime keeps its date but takes the time of day from BillUpdateTime;
                // e.g. an update at 15:30:00 turns the create time into the create date at
                // 15:30:00.
                upOrder.BillCreateTime = DateTime.Parse(upOrder.BillCreateTime.ToString("yyyy-MM-dd") + " " + upOrder.BillUpdateTime.ToString("HH:mm:ss"));
                list.Add(upOrder);
            }

            return list;
        }
        #endregion

        #region 上传单据查询重构
        public override DataTable GetErpBill(IDataBase db, List<string> list, int orderType)
        {


            // Parameters left by earlier calls are cleared first so they are not sent with this
            // query.
            db.ClearParam();
            List<string> paramNames = new List<string>();
            for (int i = 0; i < list.Count; i++)
            {
                paramNames.Add("@number" + i);
                db.AddInParam("number" + i, list[i]);
            }

            string inList = string.Join(",", paramNames);
            string sql = "select * from DlyNdxOrder where Number in (" + inList + ")";
            if (orderType != 150)
            {
                sql = "select * from DlyNdx where Number in (" + inList + ") and RedWord='F'";
            }

            return db.GetDataTable(sql);
        }

        /// <summary>
        /// Compares uploaded orders with their current ERP state. The helpers write their findings
        /// into result, which is returned; empty input or no matching ERP headers gives an empty
        /// list.
        /// </summary>
        public override List<ResultIsUpdate> GetIsUpdateErpBill(IDataBase db, int shopId, List<RaldalinUpInOrder> raldalinUpInOrders, List<EnumUpFilterCriteria> enumUpFilters)
        {
            List<ResultIsUpdate> result = new List<ResultIsUpdate>();
            if (raldalinUpInOrders == null || raldalinUpInOrders.Count == 0)
            {
                return result;
            }

            List<UploadInStock> erpOrderIndexlist = GetErpBillIndex(db, shopId, raldalinUpInOrders);
            if (erpOrderIndexlist == null || erpOrderIndexlist.Count == 0)
            {
                return result;
            }
            var raldalinDal = new RaldalinDal();
            // Configs are reloaded here because this path, unlike GetUpInOrder, receives none from
            // its caller.
            List<RaldalinUpOrderBillConfig> configList = raldalinDal.GetRaldalinUpOrderBillConfig(db,shopId,-1,-1);
            UpOrderSetup orderRaldalinSetup = null;
            RaldalinUpOrderBillConfig billConfig = configList.Where(p => p.OrderCode == EnumUpOrderType.门店送仓.ToString("d") && !p.Condition.IsNullOrEmpty()).FirstOrDefault();
            if (billConfig != null)
            {
                orderRaldalinSetup = billConfig.Condition.ParseFormJson<UpOrderSetup>();
            }
            // The same warehouse override as in GetUpInOrder is applied, so the comparison sees
            // the warehouse values that were uploaded.
            foreach (var item in erpOrderIndexlist)
            {
                if (item.ErpOrderType == EnumUpOrderType.门店送仓.ToString("d") && orderRaldalinSetup != null)
                {
                    //获取客户是否与仓库一致
                    if (orderRaldalinSetup.IsBtypeMatchWarehouse)
                    {
                        item.WarehouseId = "0";
                        item.WarehouseNo = item.ErpUserCode;
                        item.WarehouseName = item.ErpUserName;
                        item.Warehouse_Id = "0";
                        item.Warehouse_No = item.User_No;
                        item.Warehouse_Name = item.User_Name;
                    }
                }
            }

            // The header-level helper adds its results to result and returns the headers passed on
            // to the line comparison; none returned ends the check there.
            List<UploadInStock> erpOrderFitlterBillIndexlist = GetBllIndexIsUpdates(result, raldalinUpInOrders, erpOrderIndexlist, enumUpFilters);
            if (erpOrderFitlterBillIndexlist == null || erpOrderFitlterBillIndexlist.Count == 0)
            {
                return result;
            }

            if (erpOrderFitlterBillIndexlist != null && erpOrderFitlterBillIndexlist.Count > 0)
            {
                List<RaldalinUploadStockInDetail> detaillist = new List<RaldalinUploadStockInDetail>();
                foreach (var orderType in erpOrderFitlterBillIndexlist.Select(p => p.ErpOrderType).Distinct())
                {
                    // Headers with Draft "1" are read with draft "1", and headers with Draft "2"
                    // or "0" with draft "2"; headers with any other Draft value get no lines.
                    var orderIdlist = erpOrderFitlterBillIndexlist.Where(p => p.ErpOrderType == orderType && p.Draft == "1")?.Select(p => p.ErpOrderId).Distinct().ToList();

                    if (orderIdlist != null && orderIdlist.Count() > 0)
                    {
                        detaillist.AddRange(GetErpBillDetail(db, shopId, orderIdlist, orderType, "1"));
                    }

                    orderIdlist = erpOrderFitlterBillIndexlist.Where(p => p.ErpOrderType == orderType && (p.Draft == "2" || p.Draft == "0"))?.Select(p => p.ErpOrderId).Distinct().ToList();
                    if (orderIdlist != null && orderIdlist.Count() > 0)
                    {
                        detaillist.AddRange(GetErpBillDetail(db, shopId, orderIdlist, orderType, "2"));
                    }
                }

                // Finding no lines at all for the remaining headers raises WMSException with code
                // -3.
                if (detaillist == null || detaillist.Count == 0)
                {
                    throw new WMSException(-3, "获取单据明细出错");
                }

                GetBllDetailIsUpdates(result, raldalinUpInOrders, erpOrderFitlterBillIndexlist, detaillist, enumUpFilters);
            }

            return result;
        }

        /// <summary>
        /// Splits the uploaded orders into four groups by type and calls the index procedure once
        /// per non-empty group with selectType 1 to 4. A type that does not parse falls back to the
        /// default category and therefore lands in group 3.
        /// </summary>
        public override List<UploadInStock> GetErpBillIndex(IDataBase db, int shopId, List<RaldalinUpInOrder> raldalinUpInOrders)
        {
            List<UploadInStock> erpOrderIndexlist = new List<UploadInStock>();

            var list = raldalinUpInOrders.Where(p => p.ErpOrderType.ToEnum(EnumUpOrderType.默认分类) == EnumUpOrderType.标准销售单).ToList();
            if (list != null && list.Count > 0)
            {
                db.AddInParam("shopId", shopId);
                db.AddInParam("orderNo", list.Select(p => p.ErpOrderNo).Distinct().ToJoinSqlString());
                db.AddInParam("selectType", 1);
                DataTable dtAfter = db.GetDataTableByProc("RALDALIN_Upload_GetInBillIndex");
                if (dtAfter != null && dtAfter.Rows.Count > 0)
                {
                    erpOrderIndexlist.AddRange(dtAfter.ToEntitiyList<UploadInStock>());
                }
            }

            // Both retail types share selectType 2, so one call covers them.
            list = raldalinUpInOrders.Where(p => p.ErpOrderType.ToEnum(EnumUpOrderType.默认分类) == EnumUpOrderType.标准零售单
            || p.ErpOrderType.ToEnum(EnumUpOrderType.默认分类) == EnumUpOrderType.门店零售单).ToList();
            if (list != null && list.Count > 0)
            {
                db.AddInParam("shopId", shopId);
                db.AddInParam("orderNo", list.Select(p => p.ErpOrderNo).Distinct().ToJoinSqlString());
                db.AddInParam("selectType", 2);
                DataTable dtAfter = db.GetDataTableByProc("RALDALIN_Upload_GetInBillIndex");
                if (dtAfter != null && dtAfter.Rows.Count > 0)
                {
                    erpOrderIndexlist.AddRange(dtAfter.ToEntitiyList<UploadInStock>());
                }
            }

            // Group 3 is everything not caught by the other three groups, so every order falls
            // into exactly one group.
            list = raldalinUpInOrders.Where(p => p.ErpOrderType.ToEnum(EnumUpOrderType.默认分类) != EnumUpOrderType.标准销售单
            && p.ErpOrderType.ToEnum(EnumUpOrderType.默认分类) != EnumUpOrderType.标准零售单
            && p.ErpOrderType.ToEnum(EnumUpOrderType.默认分类) != EnumUpOrderType.门店零售单
            && p.ErpOrderType.ToEnum(EnumUpOrderType.默认分类) != EnumUpOrderType.门店送仓).ToList();
            if (list != null && list.Count > 0)
            {
                db.AddInParam("shopId", shopId);
                db.AddInParam("orderNo", list.Select(p => p.ErpOrderNo).Distinct().ToJoinSqlString());
                db.AddInParam("selectType", 3);
                DataTable dtAfter = db.GetDataTableByProc("RALDALIN_Upload_GetInBillIndex");
                if (dtAfter != null && dtAfter.Rows.Count > 0)
                {
                    erpOrderIndexlist.AddRange(dtAfter.ToEntitiyList<UploadInStock>());
                }
            }

            list = raldalinUpInOrders.Where(p => p.ErpOrderType.ToEnum(EnumUpOrderType.默认分类) == EnumUpOrderType.门店送仓).ToList();
            if (list != null && list.Count > 0)
            {
                db.AddInParam("shopId", shopId);
                db.AddInParam("orderNo", list.Select(p => p.ErpOrderNo).Distinct().ToJoinSqlString());
                db.AddInParam("selectType", 4);
                DataTable dtAfter = db.GetDataTableByProc("RALDALIN_Upload_GetInBillIndex");
                if (dtAfter != null && dtAfter.Rows.Count > 0)
                {
                    erpOrderIndexlist.AddRange(dtAfter.ToEntitiyList<UploadInStock>());
                }
            }

            return erpOrderIndexlist;
        }

        /// <summary>
        /// Reads lines for the given ids and type with the draft value chosen by the caller.
        /// </summary>
        public override List<RaldalinUploadStockInDetail> GetErpBillDetail(IDataBase db, int shopId, List<string> orderIds, string orderType, string draft)
        {
            db.AddInParam("shopId", shopId);
            db.AddInParam("orderIds", orderIds.ToJoinSqlString());
            db.AddInParam("orderType", orderType);
            db.AddInParam("draft", draft);
            DataSet ds = db.GetDataSetByProc("RALDALIN_Upload_InOrderDetail");
            // Without rows the caller gets an empty list, never null.
            if (ds != null && ds.Tables.Count >= 0 && ds.Tables[0].Rows.Count > 0)
            {
                var detailTable = ds.Tables[0];
                var detaillist = detailTable?.ToEntitiyList<RaldalinUploadStockInDetail>();
                detaillist.ForEach(d =>
                {
                    // Date strings containing the literal 1900-01-01 become empty strings; other
                    // values are kept as read.
                    d.ManufactureDate = d.ManufactureDate.Contains("1900-01-01") ? "" : d.ManufactureDate;
                    d.ValidityDate = d.ValidityDate.Contains("1900-01-01") ? "" : d.ValidityDate;
                });
                return detaillist;
            }
            return new List<RaldalinUploadStockInDetail>();
        }
        #endregion

        #region 虚函数
        /// <summary>
        /// Attaches serial numbers from a dictionary keyed by ErpDetailId. It reads
        /// uploadOut.Detail, so the lines must already be set, as GetUpInOrder does before calling
        /// it.
        /// </summary>
        public virtual void ProcessSerialNo(IDataBase db, UploadInStock uploadOut, RaldalinUpOrderBillConfig billConfig)
        {
            WMS wMSDal = new WMS();
            var serailNoDic = wMSDal.GetSerialNoDic(db, uploadOut.ErpOrderId, uploadOut.ErpOrderType, billConfig);

            List<string> serialNoList = new List<string>();
            foreach (RaldalinUploadStockInDetail detail in uploadOut.Detail)
            {
                // Lines without a key or with an empty list keep whatever SerialNo they already
                // had.
                if (serailNoDic != null && serailNoDic.Count > 0 && serailNoDic.ContainsKey(detail.ErpDetailId))
                {
                    serialNoList = serailNoDic[detail.ErpDetailId];
                    if (serialNoList == null || serialNoList.Count == 0)
                    {
                        continue;
                    }
                    // Serial numbers are joined with commas, e.g. A1 and A2 become "A1,A2".
                    detail.SerialNo = string.Join(",", serialNoList);

                }
            }
        }
        #endregion
    }
}
