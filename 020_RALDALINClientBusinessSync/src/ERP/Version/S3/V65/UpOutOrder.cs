/*
 * Reads outbound stock bills from the ERP database through stored procedures and turns them into
 * records for upload. GetBillIndex gathers bill headers for every enabled stock-out bill
 * configuration. GetBillDetail loads the line items of one bill type. GetUpOutOrder joins the
 * headers with their details, the original orders and the custom-field rows into upload records.
 * GetCancelBill collects cancelled bills per configured type, and GetErpBill looks up bill number
 * ids by bill code; each query clears the parameters on the shared db object before adding its
 * own.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V65
{
    /// <summary>
    /// Implements the outbound-order upload steps for this ERP version; GetUpOutOrder works on
    /// header and detail lists shaped like those GetBillIndex and GetBillDetail return.
    /// </summary>
    public class UpOutOrder : IUpOutOrder
    {
        /// <summary>
        /// 获取出库类单据主表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        public override List<UploadOutStock> GetBillIndex(IDataBase db, QueryPageParam pageParam, out int rowCount)
        {
            // The out parameter must be set before the early returns below, so an empty result
            // reports zero rows.
            rowCount = 0;
            RaldalinConfig cfg = pageParam.cfg;
            //获取启用的上传出库类单据配置信息
            List<RaldalinUpOrderBillConfig> listConfig = cfg?.UpOrderBillConfig?.Where(p => p.OrderUsing && p.OrderType == (int)EnumUpOrderBillType.STOCK_OUT)?.ToList();
            // With no enabled stock-out configuration, no procedure is called and an empty list is
            // returned.
            if (listConfig == null || listConfig.Count == 0) return new List<UploadOutStock>();

            List<UploadOutStock> returnData = new List<UploadOutStock>();
            foreach (var item in listConfig)
            {
                // Cleared for every configuration so that parameters from the previous procedure
                // call do not carry over.
                db.ClearParam();
                db.AddInParam("shopId", pageParam.shopId);
                db.AddInParam("orderNo", pageParam.keyword);
                db.AddInParam("orderType", item.OrderCode);
                db.AddInParam("top", pageParam.top);
                db.AddInParam("pageIndex", pageParam.pageIndex);
                db.AddInParam("pageSize", pageParam.pageSize);
                // Called once per enabled bill type, with orderType set to that configuration's
                // OrderCode; rows from all types are appended to one list.
                DataSet ds = db.GetDataSetByProc("RALDALIN_Upload_OutOrderIndex");
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    returnData.AddRange(ds.Tables[0].ToList<UploadOutStock>(IxsaVanS3Helper.IsMgRedWord()));
                    // A second table's first cell is taken as that type's row total; otherwise the
                    // count of rows collected so far is added. For example, a first type returning
                    // 3 rows plus a total of 40, then a second type returning 2 rows and one
                    // table, gives 40 + 5 = 45.
                    rowCount = rowCount + ((ds.Tables.Count == 1) ? returnData.Count : ds.Tables[1].Rows[0][0].ToInt32IfNull());
                }
            }

            if (returnData == null || returnData.Count == 0) return new List<UploadOutStock>();
            // A page size of zero means no paging, so every collected header is returned.
            if (pageParam.pageSize == 0) return returnData;

            // Paging is applied in memory over the combined list with a 1-based page index:
            // pageIndex 2 and pageSize 20 skip 20 rows and take the next 20.
            return returnData.Skip((pageParam.pageIndex - 1) * pageParam.pageSize).Take(pageParam.pageSize).ToList();
        }

        /// <summary>
        /// 根据出库单id集合获取，出库单明细集合
        /// </summary>
        /// <param name="listConfig"></param>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <param name="orderType"></param>
        /// <returns></returns>
        public override List<RaldalinUploadStockOutDetail> GetBillDetail(IDataBase db, QueryPageParam pageParam, List<RaldalinUpOrderBillConfig> listConfig, List<UploadOutStock> billIndexList, string orderType)
        {
            //过滤当前单据类型
            var newBillIndexList = billIndexList.Where(p => p.ErpOrderType == orderType)?.Select(p => p.ErpOrderId)?.Distinct();
            // Only the distinct ids of headers with this bill type are sent; if none match, the
            // database is not queried.
            if (newBillIndexList == null || newBillIndexList.Count() == 0) return new List<RaldalinUploadStockOutDetail>();

            db.ClearParam();
            db.AddInParam("shopId", pageParam.shopId);
            // All ids travel as one string built by ToJoinSqlString.
            db.AddInParam("erpOrderIds", newBillIndexList.ToJoinSqlString());
            db.AddInParam("orderType", orderType);
            DataSet ds = db.GetDataSetByProc("RALDALIN_Upload_OutOrderDetail");

            // Only the first result table is mapped; a missing data set yields an empty list.
            if (ds == null || ds.Tables.Count == 0) return new List<RaldalinUploadStockOutDetail>();
            return ds.Tables[0].ToEntitiyList<RaldalinUploadStockOutDetail>();
        }

        /// <summary>
        /// 获取上传的出库类单据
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
            List<string> orderNos = new List<string>(), erpOrders = new List<string>();
            // Distinct original order numbers, used to fetch all original orders in one batch.
            var sql = billIndexList.Select(p => p.RaldalinErpOrderNo)?.Distinct();
            orderNos.AddRange(sql.ToList());

            // Keys join bill number and type with a pipe, so number A1 of type T becomes "A1|T".
            sql = billIndexList.Select(p => p.ErpOrderNo + "|" + p.ErpOrderType)?.Distinct();
            erpOrders.AddRange(sql.ToList());

            RaldalinConfig cfg = pageParam.cfg;

            // The order service is chosen by the shop id held in the configuration.
            IOrder orderServices = SyncFactory.GetOrder(cfg.shopID.ToString());
            //根据订单号查询原始订单信息
            List<RaldalinNewOrder> orderList = orderServices.GetShopOriginalOutOrder(db, orderNos);
            //下载原始订单自定义字段信息
            System.Data.DataTable dtCustom = orderServices.GetErpOrderCustomFields(db, erpOrders);

            string redWord = string.Empty;
            foreach (var item in billIndexList)
            {

                List<RaldalinUploadStockOutDetail> nowDetailList = detailsList.Where(p => p.ErpOrderId == item.ErpOrderId && p.ErpOrderType == item.ErpOrderType)?.ToList();
                // Headers without any matching detail line are skipped and produce no upload
                // record.
                if (nowDetailList == null || nowDetailList.Count == 0) continue;

                item.Detail = new List<RaldalinUploadStockOutDetail>();
                item.Detail.AddRange(nowDetailList);

                if (item.ErpOrderTypeName.IsNullOrEmpty()) item.ErpOrderTypeName = "出库类单据";

                // OrderItems is the total quantity over the header's detail lines.
                item.OrderItems = item.Detail.Sum(p => p.Qty);

                //判断是否空仓单据
                if (item.WarehouseNo.IsNullOrEmpty())
                {
                    // A header without a warehouse number takes all warehouse fields from its
                    // first detail line.
                    RaldalinUploadStockOutDetail detail = item.Detail.First();
                    item.WarehouseId = detail.WarehouseId;
                    item.WarehouseNo = detail.WarehouseNo;
                    item.WarehouseName = detail.WarehouseName;
                    item.Warehouse_Id = detail.Warehouse_Id;
                    item.Warehouse_No = detail.Warehouse_No;
                    item.Warehouse_Name = detail.Warehouse_Name;
                }

                // The upload record is created from the header here, after its details, item count
                // and warehouse have been filled in.
                RaldalinUpOutOrder order = item.Copy<RaldalinUpOutOrder>();
                // List.Find gives null when no original order matches, and that null is passed on
                // to SetUplodOrder.
                RaldalinNewOrder raldalinOrder = orderList.Find(p => p.ErpOrderNo == item.RaldalinErpOrderNo);//原始订单

                RaldalinUpOrderBillConfig cfg1 = listConfig.Find(p => p.OrderType == (int)EnumUpOrderBillType.STOCK_OUT && p.OrderCode == item.ErpOrderType);

                DataRow dr = null;

                if (dtCustom != null && dtCustom.Rows.Count > 0)
                {
                    // The custom-field row is matched on bill code and bill type; with no match,
                    // dr stays null.
                    dr = dtCustom.Select($"BillCode='{item.ErpOrderNo}' and BillType = {item.ErpOrderType}").FirstOrDefault();
                }
                SetUplodOrder(cfg, item, raldalinOrder, cfg1, dr);


                // OriginalInfo holds the header serialized after SetUplodOrder has processed it.
                order.OriginalInfo = item.GetJsonByObj();
                redWord = item.ErpOrderType;
                // The ERP bill type is mapped to the upload type code and name.
                order.ErpOrderType = IxsaVanS3Helper.UpOrderCode(redWord);
                order.ErpOrderTypeName = IxsaVanS3Helper.UpOrderName(redWord);
                // Keeps the date of BillCreateTime and the time of day of BillUpdateTime: a
                // creation at 09:15:00 and an update at 17:40:05 give the creation date at
                // 17:40:05.
                order.BillCreateTime = DateTime.Parse(order.BillCreateTime.ToString("yyyy-MM-dd") + " " + order.BillUpdateTime.ToString("HH:mm:ss"));
                list.Add(order);
            }

            return list;
        }

        /// <summary>
        /// 获取ERP已取消单据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId">店铺Id</param>
        /// <param name="bgeinTime">开始时间，格式：yyyy-MM-dd</param>
        /// <param name="erpBillCode">ERP单据编号</param>
        /// <param name="erpBillType">单据类型</param>
        /// <returns></returns>
        public override List<RaldalinUpOutOrder> GetCancelBill(IDataBase db, int shopId, DateTime bgeinTime, string erpBillCode = "", string erpBillType = "")
        {
            List<RaldalinUpOutOrder> list = new List<RaldalinUpOutOrder>();
            //获取启用的上传出库类单据配置信息
            List<RaldalinUpOrderBillConfig> listConfig = FactoryQCTDB.GetRaldalinDal(shopId).GetRaldalinUpOrderBillConfig(db, shopId, 2, (int)EnumConfigStockType.OUT);
            if (listConfig == null || listConfig.Count == 0) return list;

            //初始化实例
            IWMS wmsInterface = SyncFactory.GetWMS(shopId.ToString());

            foreach (var item in listConfig)
            {
                //获取表名
                ErpTableInfo erpTableInfo = wmsInterface.GetErpTableNameInfo(item.OrderCode);
                // Bill types without a table index name are skipped.
                if (erpTableInfo == null || erpTableInfo.TableIndexName.IsNullOrEmpty())
                    continue;

                string erpNumbers = erpTableInfo.TableIndexName;

                db.ClearParam();

                db.AddInParam("tableName", erpNumbers);
                db.AddInParam("shopId", shopId);
                // The begin time is cut to midnight of its date, so only its date part matters.
                db.AddInParam("bgeinTime", bgeinTime.ToString("yyyy-MM-dd") + " 00:00:00");
                db.AddInParam("orderType", (int)EnumUpOrderBillType.STOCK_OUT);
                // The configured order code is converted by UploadBillCode before it is passed as
                // the ERP order type.
                db.AddInParam("erpOrderType", IxsaVanS3Helper.UploadBillCode(item.OrderCode));
                DataTable dt = db.GetDataTableByProc("RALDALIN_Upload_CanceOrder");
                if (dt != null && dt.Rows.Count > 0)
                {
                    // Cancelled bills of all configured types are gathered into one list.
                    list.AddRange(dt.ToEntitiyList<RaldalinUpOutOrder>());
                }
            }

            return list;
        }

        /// <summary>
        /// 获取得ERP单据类型
        /// </summary>
        /// <param name="db"></param>
        /// <param name="list">2014-12-23全部改编长字符串</param>
        /// <returns></returns>
        public override DataTable GetErpBill(IDataBase db, List<string> list, int orderType)
        {
            db.ClearParam();
            // Each code gets its own named parameter, so the codes are never written into the SQL
            // text.
            List<string> paramNames = new List<string>();
            if (list != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    db.AddInParam("billCode" + i, list[i]);
                    paramNames.Add("@billCode" + i);
                }
            }
            // Two codes give "@billCode0,@billCode1"; a null or empty list gives IN (NULL), which
            // matches no row, so an empty table comes back.
            string inList = paramNames.Count > 0 ? string.Join(",", paramNames) : "NULL";
            // The same parameter list filters all four tables; the sale, buy and stock tables keep
            // only rows with RedWord = 0, while the order table has no such filter.
            var StrSql = $@"select BillNumberId,Billcode as Number from Bill_OrderIndex where Billcode in ({inList})
                            union all 
                            select BillNumberId,BillCode as Number  from Bill_SaleIndex where RedWord = 0 and BillCode in ({inList})
                            union all 
                            select BillNumberId,BillCode as Number  from Bill_BuyIndex where RedWord = 0 and BillCode in ({inList})
                            union all 
                            select BillNumberId,BillCode as Number  from Bill_StockIndex where RedWord = 0 and BillCode in ({inList})";
            // Returns one row per matching bill, with columns BillNumberId and Number.
            return db.GetDataTable(StrSql);
        }
    }
}
