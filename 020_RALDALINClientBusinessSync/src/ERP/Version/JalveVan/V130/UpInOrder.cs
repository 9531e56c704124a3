/*
 * Reads inbound stock documents from the ERP database through stored procedures and shapes them
 * into upload records. GetBillIndex reads index rows for each configured bill type and pages them,
 * GetBillDetail reads the line items of one type's orders, and GetUpInOrder joins index rows with
 * their details, original orders and custom fields. Rows are matched across these steps by
 * ErpOrderId together with ErpOrderType. GetCancelBill separately gathers cancelled inbound
 * documents from the cancel-type configuration.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V130
{
    /// <summary>
    /// 入库单
    /// </summary>
    public class UpInOrder : IUpInOrder
    {
        /// <summary>
        /// 获取符合上传条件的单据索引数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<UploadInStock> GetBillIndex(IDataBase db, QueryPageParam pageParam, out int rowCount)
        {
            // The out parameter is set first because it must be assigned before the early return
            // taken when configuration is missing.
            rowCount = 0;
            //是否有上传单据配置，若有，按配置读取 
            List<UploadInStock> billIndexList = new List<UploadInStock>();

            List<RaldalinUpOrderBillConfig> listConfig = pageParam.cfg.UpOrderBillConfig;
            // Without any upload bill configuration no procedure runs, and an empty list with
            // rowCount 0 is returned.
            if (listConfig == null || listConfig.Count == 0)
            {
                return billIndexList;
            }
            foreach (var billConfig in listConfig)
            {
                // Each configured bill type gets its own procedure call with its own code, status
                // and begin time, so the parameter list is rebuilt from empty each time.
                db.ClearParam();
                db.AddInParam("dbName", pageParam.erpDbName);
                db.AddInParam("shopId", pageParam.shopId);
                db.AddInParam("orderNo", pageParam.keyword);
                db.AddInParam("orderCode", billConfig.OrderCode);
                db.AddInParam("draft", billConfig.OrderStatus);
                db.AddInParam("beginTime", billConfig.BeginTime);
                // Each config yields at most 50 index rows, so three configs can merge up to 150
                // rows before paging.
                db.AddInParam("top", 50);
                DataTable dt = db.GetDataTableByProc("raldalin_sys_data..RALDALIN_Upload_InOrderIndex");
                if (dt != null && dt.Rows.Count > 0)
                {
                    // Rows are appended in config order, and the paging below works over that
                    // combined order.
                    billIndexList.AddRange(dt.ToEntitiyList<UploadInStock>());
                }
            }
            //防止上次没读完，所以数据大于50，也只取50
            var pageSize = pageParam.pageSize == 0 ? 50 : pageParam.pageSize;
            // Paging runs in memory over the merged list: pageIndex 2 with pageSize 50 skips 50
            // rows and takes the next 50, and a pageSize of 0 falls back to 50.
            billIndexList = billIndexList.Skip((pageParam.pageIndex - 1) * pageSize).Take(pageSize).ToList();
            // rowCount is the size of the returned page, not of all rows read; for example, 120
            // merged rows with pageIndex 1 and pageSize 50 give 50.
            rowCount = billIndexList.Count;
            return billIndexList;
        }

        /// <summary>
        /// 获取单据明细数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <param name="listConfig"></param>
        /// <param name="billIndexList"></param>
        /// <returns></returns>
        public override List<RaldalinUploadStockInDetail> GetBillDetail(IDataBase db, QueryPageParam pageParam, List<RaldalinUpOrderBillConfig> listConfig, List<UploadInStock> billIndexList, string orderType)
        {
            List<RaldalinUploadStockInDetail> detailList = new List<RaldalinUploadStockInDetail>();
            // The config for the requested type supplies the order code and status sent to the
            // procedure; when none matches, null is returned rather than an empty list.
            var item = listConfig.Where(p => p.OrderCode == orderType).FirstOrDefault();
            if (item == null)
            {
                return null;
            }
            // Only index rows of this type contribute ids, each once; ids 7, 9 and 7 become "7,9"
            // in the orderIds parameter.
            var orderIds = billIndexList.Where(p => p.ErpOrderType == orderType)?.Select(p => p.ErpOrderId)?.Distinct();
            if (orderIds == null || orderIds.Count() == 0)
            {
                return null;
            }
            db.AddInParam("dbName", pageParam.erpDbName);
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("orderCode", item.OrderCode);
            db.AddInParam("draft", item.OrderStatus);
            db.AddInParam("orderIds", string.Join(",", orderIds));
            db.AddInParam("top", 1000);
            DataTable dt = db.GetDataTableByProc("raldalin_sys_data..RALDALIN_Upload_InOrderDetail");
            if (dt == null || dt.Rows.Count == 0)
            {
                // An empty result also gives null, so callers see null in all three no-data cases.
                return null;
            }
            return dt.ToEntitiyList<RaldalinUploadStockInDetail>();
        }

        /// <summary>
        /// 获取组装上传的数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <param name="detailsList"></param>
        /// <param name="billIndexList"></param>
        /// <param name="erpOrderType"></param>
        /// <returns></returns>
        public override List<RaldalinUpInOrder> GetUpInOrder(IDataBase db, QueryPageParam pageParam, List<RaldalinUpOrderBillConfig> listConfig, List<UploadInStock> billIndexList, List<RaldalinUploadStockInDetail> detailsList, List<string> erpOrderType)
        {
            List<RaldalinUpInOrder> listUpIn = new List<RaldalinUpInOrder>();
            List<string> erpIds = new List<string>();
            List<string> erpType = new List<string>();
            // Distinct ERP order numbers are used to load the original orders, which are matched
            // back to each index row by RaldalinErpOrderNo further down.
            var erpIndex = billIndexList.Select(p => p.RaldalinErpOrderNo).Distinct();
            erpIds.AddRange((erpIndex).ToList());
            RaldalinConfig cfg = pageParam.cfg;
            var orderClass = SyncFactory.GetOrder(cfg.shopID.ToString());
            List<RaldalinNewOrder> erpOrderList = orderClass.GetShopOriginalInOrder(db, erpIds);
            DataTable customeFields = new DataTable();
            Interface.ErpTableInfo info = null;
            // Custom fields are read per ERP order type because each type has its own index table;
            // types with no table info or an empty index table name are skipped.
            foreach (var item in erpOrderType)
            {
                info = new WMS().GetErpTableNameInfo(item);
                if (info == null || info.TableIndexName.IsNullOrEmpty())
                {
                    continue;
                }
                erpType = billIndexList.Where(p => p.ErpOrderType == item).Select(p => p.ErpOrderId).Distinct().ToList();
                DataTable temp = orderClass.GetErpOrderCustomFields(db, erpType, info.TableIndexName, item);
                if (temp != null && temp.Rows.Count > 0)
                {
                    // Merge gathers the rows of every type into one table, which is later filtered
                    // by its id and vchtype columns.
                    customeFields.Merge(temp);
                }
            }

            string orderCode = string.Empty;
            foreach (var item in billIndexList)
            {
                // Details are matched on both id and type, since one id may occur under different
                // types; an index row without details produces no upload record.
                List<RaldalinUploadStockInDetail> details = detailsList.Where(p => p.ErpOrderId == item.ErpOrderId && p.ErpOrderType == item.ErpOrderType).ToList();
                if (details == null || details.Count == 0)
                {
                    continue;
                }
                item.Detail = new List<RaldalinUploadStockInDetail>();
                item.Detail.AddRange(details);

                // A missing type name gets a fixed default before the row is copied and
                // serialized.
                if (string.IsNullOrEmpty(item.ErpOrderTypeName))
                {
                    item.ErpOrderTypeName = "出库类单据";
                }
                // OrderItems is the total quantity across detail lines; lines of 3 and 5 give 8.
                item.OrderItems = item.Detail.Sum(p => p.Qty);
                // When the header has no warehouse number, the first detail line fills both sets
                // of warehouse fields, which is safe here because details is known to be
                // non-empty.
                if (item.WarehouseNo.IsNullOrEmpty())
                {
                    var de = item.Detail.First();
                    item.WarehouseId = de.WarehouseId;
                    item.WarehouseNo = de.WarehouseNo;
                    item.WarehouseName = de.WarehouseName;
                    item.Warehouse_Id = de.Warehouse_Id;
                    item.Warehouse_No = de.Warehouse_No;
                    item.Warehouse_Name = de.Warehouse_Name;
                }

                // The upload record is taken from item at this point, after the details, total and
                // warehouse have been filled in.
                RaldalinUpInOrder ou = item.Copy<RaldalinUpInOrder>();

                // origin is null when no original order has this number, and billSet is null when
                // no inbound config has this order code.
                var origin = erpOrderList.FirstOrDefault(p => p.ErpOrderNo == item.RaldalinErpOrderNo);
                var billSet = listConfig.Find(p =>
                    p.OrderType == (int)RALDALINBillType.In && p.OrderCode == item.ErpOrderType);
                DataRow customeFieldsRow = null;
                if (customeFields != null && customeFields.Rows.Count > 0)
                {
                    // The filter picks this order's custom-field row by id and type;
                    // customeFieldsRow stays null when no row matches.
                    customeFieldsRow = customeFields?.Select("id='" + item.ErpOrderId +
                      "' and vchtype='" + item.ErpOrderType + "'").FirstOrDefault();
                }
                SetUplodOrder(cfg, item, origin, billSet, customeFieldsRow);
                // OriginalInfo serializes item after SetUplodOrder has been called with it, the
                // original order, the config and the custom-field row.
                ou.OriginalInfo = item.GetJsonByObj();
                orderCode = item.ErpOrderType;
                // orderCode keeps the raw ERP type, while the record's type code and name are
                // replaced with the upload values from the helper.
                ou.ErpOrderType = JalveVanOrderIndexHelper.UploadBillCode(orderCode);
                ou.ErpOrderTypeName = JalveVanOrderIndexHelper.UploadBillName(orderCode);
                listUpIn.Add(ou);
            }

            return listUpIn;
        }

        /// <summary>
        /// 获取组装上传的数据单据状态为删除
        /// </summary>
        /// <param name="db"></param>
        ///  <param name="shopId"></param>
        ///<param name="bgeinTime"></param>
        /// <param name="erpBillCode"></param>
        /// <param name="erpBillType"></param>
        /// <returns></returns>
        public override List<RaldalinUpInOrder> GetCancelBill(IDataBase db, int shopId, DateTime bgeinTime, string erpBillCode = "", string erpBillType = "")
        {
            List<RaldalinUpInOrder> listUpIn = new List<RaldalinUpInOrder>();

            var dal = FactoryQCTDB.GetRaldalinDal(shopId);
            // Only cancel-type configs for inbound bills are loaded, and with none an empty list
            // is returned.
            List<RaldalinUpOrderBillConfig> listConfig = dal.GetRaldalinUpOrderBillConfig(db, shopId, (int)QueryType.CancelEnum, (int)RALDALINBillType.In);
            if (listConfig == null || listConfig.Count == 0)
            {
                return listUpIn;
            }
            // The ERP database name is read from app settings by shop id rather than taken from a
            // page parameter.
            string dbName = WebConfigHelper.GetappSettings(shopId.ToString(), "dbname");
            var wmsClass = SyncFactory.GetWMS(shopId.ToString());
            foreach (RaldalinUpOrderBillConfig item in listConfig)
            {
                // Configs whose type has no index table name are skipped, because the procedure
                // needs a table to read.
                Interface.ErpTableInfo info = wmsClass.GetErpTableNameInfo(item.OrderCode);
                if (info == null || info.TableIndexName.IsNullOrEmpty())
                {
                    continue;
                }
                // Parameters are cleared per config so values from the previous iteration are not
                // sent again.
                db.ClearParam();
                db.AddInParam("dbName", dbName);
                db.AddInParam("tableName", info.TableIndexName);
                db.AddInParam("shopId", shopId);
                // Only the date part of the begin time is kept, so a value at 15:30 becomes
                // 00:00:00 of the same day.
                db.AddInParam("bgeinTime", bgeinTime.ToString("yyyy-MM-dd") + " 00:00:00");
                db.AddInParam("orderType", (int)RALDALINBillType.In);
                // The ERP order type is sent in its upload code form, matching the codes
                // GetUpInOrder writes into records.
                db.AddInParam("erpOrderType", JalveVanOrderIndexHelper.UploadBillCode(item.OrderCode));
                DataTable dtIndex = db.GetDataTableByProc("raldalin_sys_data..RALDALIN_Upload_CanceOrder");
                if (dtIndex == null || dtIndex.Rows.Count == 0)
                {
                    continue;
                }
                // Cancelled rows from every config are appended into the single returned list.
                listUpIn.AddRange(dtIndex.ToEntitiyList<RaldalinUpInOrder>());

            }
            return listUpIn;
        }
    }
}
