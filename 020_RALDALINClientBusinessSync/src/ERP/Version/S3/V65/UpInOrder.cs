/*
 * Reads inbound-type documents from an ERP database through stored procedures and turns them into
 * upload records for one shop. GetBillIndex gathers index rows for each enabled bill configuration
 * with OrderType 1. GetBillDetail loads the lines for one ERP order type. GetUpInOrder joins those
 * index rows and lines, adds original out-order data and custom fields, and builds
 * RaldalinUpInOrder models. GetCancelBill collects cancelled bills from the start of a given day,
 * and GetErpBill maps bill codes to BillNumberId across four index tables. Each database method
 * first clears the shared db parameter list and then adds its own parameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V65
{
    /// <summary>
    /// GetUpInOrder works on the index list from GetBillIndex and the line list from GetBillDetail,
    /// matching them by ErpOrderId and ErpOrderType.
    /// </summary>
    public class UpInOrder : IUpInOrder
    {

        /// <summary>
        /// 返回单据索引
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<UploadInStock> GetBillIndex(IDataBase db, QueryPageParam pageParam, out int rowCount)
        {
            rowCount = 0;
            List<UploadInStock> list = new List<UploadInStock>();
            //按索引查询采购入库单列表,销售退单列表，入库通知单列表，调拨入库通知单列表
            List<RaldalinUpOrderBillConfig> listConfig = pageParam.cfg?.UpOrderBillConfig?.Where(p => p.OrderUsing && p.OrderType == 1)?.ToList();
            // Only configurations with OrderUsing set and OrderType 1 pass the filter. A null cfg
            // or a null config list ends the chain as null and returns an empty list.
            if (listConfig == null || listConfig.Count == 0)
            {
                return list;
            }
            foreach (RaldalinUpOrderBillConfig itemBill in listConfig)
            {
                db.ClearParam();
                db.AddInParam("shopId", pageParam.shopId);
                db.AddInParam("orderNo", "");
                db.AddInParam("orderType", itemBill.OrderCode);
                db.AddInParam("top", pageParam.top);
                db.AddInParam("pageIndex", pageParam.pageIndex);
                db.AddInParam("pageSize", pageParam.pageSize);
                // The procedure runs once per configuration, and each call gets the same shop and
                // paging values, so results for all order types are appended into one list.
                DataSet ds = db.GetDataSetByProc("RALDALIN_Upload_InOrderIndex");
                if (ds != null && ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0)
                {
                    list.AddRange(ds.Tables[0].ToList<UploadInStock>(false));
                    // If the procedure returns a second table, its first cell is added as that
                    // type's total. Otherwise the running list count, which already includes
                    // earlier types, is added.
                    rowCount = rowCount + (ds.Tables.Count == 1 ? list.Count : ds.Tables[1].Rows[0][0].ToInt32IfNull(0));
                }
            }

            if (list == null || list.Count == 0)
            {
                return new List<UploadInStock>();
            }
            // A pageSize of 0 turns off the in-memory paging below and returns every collected
            // row.
            if (pageParam.pageSize == 0)
            {
                return list;
            }
            // Paging is applied again over the merged list, for example pageIndex 3 with pageSize
            // 20 skips 40 rows and takes the next 20.
            return list.Skip((pageParam.pageIndex - 1) * pageParam.pageSize).Take(pageParam.pageSize)?.ToList();
         }


        /// <summary>
        /// 返回单据明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <param name="listConfig"></param>
        /// <param name="billIndexList"></param>
        /// <param name="orderType"></param>
        /// <returns></returns>
        public override List<RaldalinUploadStockInDetail> GetBillDetail(IDataBase db, QueryPageParam pageParam, List<RaldalinUpOrderBillConfig> listConfig, List<UploadInStock> billIndexList, string orderType)
        {
            //发货单列表数据
            var selects = billIndexList.Where(p => p.ErpOrderType == orderType)?.Select(p => p.ErpOrderId)?.Distinct();
            // Only the distinct ErpOrderId values of index rows whose ErpOrderType equals
            // orderType are sent, so repeated index rows produce a single request id.
            if (selects == null || selects.Count() == 0)
            {
                return new List<RaldalinUploadStockInDetail>();
            }
            db.ClearParam();
            db.AddInParam("shopId", pageParam.shopId);
            // All ids travel as one string parameter built by ToJoinSqlString rather than one
            // parameter per id.
            db.AddInParam("erpOrderIds", selects.ToJoinSqlString());
            db.AddInParam("orderType", orderType);
            DataSet ds = db.GetDataSetByProc("RALDALIN_Upload_InOrderDetail");
            if (ds == null || ds.Tables.Count == 0)
            {
                return new List<RaldalinUploadStockInDetail>();
            }
            return ds.Tables[0].ToEntitiyList<RaldalinUploadStockInDetail>();
        }

        /// <summary>
        /// 上传单据返回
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
            List<RaldalinUpInOrder> list = new List<RaldalinUpInOrder>();
            List<string> listerpOrderNo = new List<string>();
            List<string> listerpOrderType = new List<string>();

            // Distinct Raldalin order numbers are the keys for loading the original out-orders.
            var selects = billIndexList.Select(p => p.RaldalinErpOrderNo)?.Distinct();
            listerpOrderNo.AddRange(selects.ToList());

            // Custom fields are keyed by "ErpOrderNo|ErpOrderType", so the same number under two
            // types gives two keys.
            selects = billIndexList.Select(p =>p.ErpOrderNo+"|"+ p.ErpOrderType)?.Distinct();
            listerpOrderType.AddRange(selects.ToList());

            RaldalinConfig cfg = pageParam.cfg;

            //出库单据的原始信息
            var _iorder = SyncFactory.GetOrder(cfg.shopID.ToString());
            // The order service is resolved from the shop id in cfg. Its results are looked up per
            // item inside the loop below.
            List<RaldalinNewOrder> ls = _iorder.GetShopOriginalOutOrder(db, listerpOrderNo);
            DataTable tableFields = _iorder.GetErpOrderCustomFields(db, listerpOrderType);

            string unionErpOrdderType = string.Empty;
            foreach (UploadInStock item in billIndexList)
            {
                // An index row without matching lines is skipped and produces no model.
                List<RaldalinUploadStockInDetail> detailItemList = detailsList.Where(p => p.ErpOrderId == item.ErpOrderId && p.ErpOrderType == item.ErpOrderType).ToList();
                if (detailItemList == null || detailItemList.Count == 0)
                {
                    continue;
                }
                item.Detail = new List<RaldalinUploadStockInDetail>();
                item.Detail.AddRange(detailItemList);
                if (string.IsNullOrEmpty(item.ErpOrderTypeName))
                {
                    item.ErpOrderTypeName = "出库类单据";
                }
                // OrderItems is the total Qty of the matched lines, for example lines of 2, 3 and
                // 5 give 10.
                item.OrderItems = item.Detail.Sum(p => p.Qty);
                // When the header has no warehouse number, every warehouse field is taken from the
                // first line, which exists because empty line lists were skipped above.
                if (item.WarehouseNo.IsNullOrEmpty())
                {
                    var _detailItem = item.Detail.First();
                    item.WarehouseId = _detailItem.WarehouseId;
                    item.WarehouseNo = _detailItem.WarehouseNo;
                    item.WarehouseName = _detailItem.WarehouseName;
                    item.Warehouse_Id = _detailItem.Warehouse_Id;
                    item.Warehouse_No = _detailItem.Warehouse_No;
                    item.Warehouse_Name = _detailItem.Warehouse_Name;
                }
                // The model is copied from item before SetUplodOrder runs. The item's later state
                // reaches the model only through the JSON in OriginalInfo.
                RaldalinUpInOrder model = item.Copy<RaldalinUpInOrder>();
                //取配货相关数据
                RaldalinNewOrder orderModel = ls.Find(p=>p.ErpOrderNo== item.RaldalinErpOrderNo);

                // Find returns null when no OrderType 1 configuration matches this ERP type, and
                // that null is passed on to SetUplodOrder.
                RaldalinUpOrderBillConfig config = listConfig.Find(p => p.OrderType == 1 && p.OrderCode == item.ErpOrderType);

                DataRow dr = null;
                if (tableFields!=null && tableFields.Rows.Count>0)
                {
                    // BillCode is quoted in the filter but BillType is not, so the filter expects
                    // ErpOrderType to be numeric text. Only the first matching custom-field row is
                    // used.
                    dr = tableFields.Select($"BillCode='{item.ErpOrderNo}' and BillType = {item.ErpOrderType}").FirstOrDefault();
                }

                //配货，上传参数的判断
                SetUplodOrder(cfg, item, orderModel, config,dr);
                // OriginalInfo is serialized after SetUplodOrder, so it includes whatever that
                // call set on item.
                model.OriginalInfo = item.GetJsonByObj();
                unionErpOrdderType = item.ErpOrderType;
                // The raw ERP order type is mapped to the upload code and name through
                // IxsaVanS3Helper.
                model.ErpOrderType = IxsaVanS3Helper.UpOrderCode(unionErpOrdderType);
                model.ErpOrderTypeName = IxsaVanS3Helper.UpOrderName(unionErpOrdderType);
                // The result keeps the creation date but takes its time of day from
                // BillUpdateTime, so an update time of 14:30:05 gives the creation day at
                // 14:30:05.
                model.BillCreateTime = DateTime.Parse(model.BillCreateTime.ToString("yyyy-MM-dd") + " " + model.BillUpdateTime.ToString("HH:mm:ss"));//备注：一般的业务中一天只会提供一次
                list.Add(model);
            }
            return list;
        }

        /// <summary>
        /// 取得已作废的采购入库单、销售退单、采购退货单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="bgeinTime"></param>
        /// <returns></returns>
        public override List<RaldalinUpInOrder> GetCancelBill(IDataBase db, int shopId, DateTime bgeinTime, string erpBillCode = "", string erpBillType = "")
        {
            List<RaldalinUpInOrder> list = new List<RaldalinUpInOrder>();
            //按索引查询采购入库单列表,销售退单列表，入库通知单列表，调拨入库通知单列表
            List<RaldalinUpOrderBillConfig> listConfig = FactoryQCTDB.GetRaldalinDal(shopId).GetRaldalinUpOrderBillConfig(db,shopId, 1, 1);
            // This configuration comes from the shop's data access layer, not from a pageParam,
            // and an empty result returns an empty list.
            if (listConfig == null || listConfig.Count == 0)
            {
                return list;
            }
            IWMS wmsRALDALIN = SyncFactory.GetWMS(shopId.ToString());

            foreach (RaldalinUpOrderBillConfig itemBill in listConfig)
            {
                // Configurations without an index table name are skipped, because the procedure
                // needs that table name as a parameter.
                ErpTableInfo tableNameInfo = wmsRALDALIN.GetErpTableNameInfo(itemBill.OrderCode);
                if (tableNameInfo == null || tableNameInfo.TableIndexName.IsNullOrEmpty())
                {
                    continue;
                }
                db.ClearParam();
                db.AddInParam("tableName", tableNameInfo.TableIndexName);
                db.AddInParam("shopId", shopId);
                // Only the date part of bgeinTime is kept, and it is sent as midnight of that day.
                db.AddInParam("bgeinTime", bgeinTime.ToString("yyyy-MM-dd")+ " 00:00:00");
                db.AddInParam("orderType", 1);
                // The configuration's order code is converted by UploadBillCode before it is
                // passed as erpOrderType.
                db.AddInParam("erpOrderType", IxsaVanS3Helper.UploadBillCode(itemBill.OrderCode));
                DataTable dt = db.GetDataTableByProc("RALDALIN_Upload_CanceOrder");
                if (dt == null || dt.Rows.Count == 0)
                {
                    continue;
                }
                list.AddRange(dt.ToEntitiyList<RaldalinUpInOrder>());
            }
            return list;
        }

        /// <summary>
        /// 查询单据编号对应的链接号
        /// </summary>
        /// <param name="db"></param>
        /// <param name="list"></param>
        /// <param name="orderType"></param>
        /// <returns></returns>
        public override DataTable GetErpBill(IDataBase db,List<string> list, int orderType)
        {
            db.ClearParam();

            List<string> paramNames = new List<string>();
            if (list != null)
            {
                // Each code gets its own numbered parameter (billCode0, billCode1, …), and only
                // these parameter names are written into the SQL text.
                for (int i = 0; i < list.Count; i++)
                {
                    db.AddInParam("billCode" + i, list[i]);
                    paramNames.Add("@billCode" + i);
                }
            }
            // An empty or null list uses NULL in the IN lists, so no rows match.
            string inText = paramNames.Count == 0 ? "NULL" : string.Join(",", paramNames);

            // The same IN list is used on four tables. Sale, buy and stock indexes are limited to
            // RedWord = 0, while order indexes are not, and union all keeps duplicate codes found
            // in several tables.
            var sqlText = @"select BillNumberId,Billcode as Number from Bill_OrderIndex where Billcode in ("+ inText+ @")
                            union all 
                            select BillNumberId,BillCode as Number  from Bill_SaleIndex where RedWord = 0 and BillCode in (" + inText + @")
                            union all 
                            select BillNumberId,BillCode as Number  from Bill_BuyIndex where RedWord = 0 and BillCode in (" + inText + @")
                            union all 
                            select BillNumberId,BillCode as Number  from Bill_StockIndex where RedWord = 0 and BillCode in (" + inText + ")";
            return db.GetDataTable(sqlText);
        }
    }
}
