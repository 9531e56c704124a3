/*
 * Reads stock-in bills from the ERP database through stored procedures and turns them into upload
 * records. GetBillIndex pages the bill headers, GetBillDetail loads their lines in batches per
 * bill type, and GetUpInOrder joins headers to lines, fills in missing warehouses and copies each
 * bill into a RaldalinUpInOrder. GetIsUpdateErpBill reads published bills again through
 * GetErpBillIndex and GetErpBillDetail, so it can compare them with orders that were already
 * uploaded. Each procedure call reads the parameters that were added to the shared db object just
 * before it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Model.Enum;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    public class UpInOrder : Interface.IUpInOrder
    {
        public override List<UploadInStock> GetBillIndex(IDataBase db, QueryPageParam pageParam, out int rowCount)
        {
            rowCount = 0;
            List<UploadInStock> results = new List<UploadInStock>();
            db.AddInParam("shopId", pageParam.shopId);
            // The keyword is wrapped in single quotes and its embedded quotes are doubled, so the
            // procedure receives a quoted literal such as 'AB''1'. An empty keyword is passed as
            // "".
            db.AddInParam("orderNo", pageParam.keyword.IsNullOrEmpty() ? "" : "'" + pageParam.keyword.Replace("'", "''") + "'");
            db.AddInParam("top", pageParam.top);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);
            string searchOrderId = "", searchOrderType = "";
            if (pageParam.dicWhere != null && pageParam.dicWhere.Any())
            {
                pageParam.dicWhere.TryGetValue("erpBillCode", out searchOrderId);
                pageParam.dicWhere.TryGetValue("erpBillType", out searchOrderType);
                // erpBillCode may hold several comma-separated codes. They are split and passed on
                // through ToJoinSqlString.
                if (!searchOrderId.IsNullOrEmpty())
                {
                    db.AddInParam("orderId", searchOrderId.Split(',').ToJoinSqlString());
                }
                if (!searchOrderType.IsNullOrEmpty())
                {
                    db.AddInParam("orderType", searchOrderType);
                }
            }

            var ds = db.GetDataSetByProc("RALDALIN_Upload_InOrderIndex");//获取单据列表

            if (ds == null || ds.Tables == null || ds.Tables[0].Rows.Count == 0)
            {
                return results;
            }

            results = ds.Tables[0].ToEntitiyList<UploadInStock>();
            // If the procedure returns a second table, its first cell gives the total row count
            // for paging. With only one table, the returned row count is used, so 20 rows give
            // rowCount 20.
            rowCount = ds.Tables.Count == 1 ? results.Count : ds.Tables[1].Rows[0][0].ToInt32IfNull();
            return results;
        }
        /// <summary>
        /// 获取需要上传的明细数据
        /// </summary>
        public override List<RaldalinUploadStockInDetail> GetBillDetail(IDataBase db, QueryPageParam pageParam, List<RaldalinUpOrderBillConfig> listConfig, List<UploadInStock> billIndexList, string orderType)
        {
            List<RaldalinUploadStockInDetail> orderItems = new List<RaldalinUploadStockInDetail>();
            // A bill type with no matching OrderCode in listConfig yields an empty list.
            var config = listConfig.Where(p => p.OrderCode == orderType).FirstOrDefault();
            //单据配置不存在则不处理
            if (config == null)
            {
                return orderItems;
            }

            //erpOrderId集合
            List<string> list = billIndexList.Where(p => p.ErpOrderType == orderType)?.Select(p => p.ErpOrderId).Distinct().ToList();

            if (list == null || list.Count() == 0)
            {
                return orderItems;
            }
            // Batches hold 50 ids. With 120 ids, the batches are ids 0–49, 50–99 and 100–119. The
            // fourth Skip is empty and the break ends the loop, because the while condition stays
            // true for any non-empty list.
            int i = 1, length = 50;
            do//查询单据明细，并且根据需要进行分批查询操作
            {
                //分批并处理
                List<string> ids = list.Skip((i - 1) * length).Take(length)?.ToList();

                if (ids == null || ids.Count() == 0)
                {
                    break;
                }
                // i is advanced before the query so that the continue on an empty result still
                // moves on to the next batch instead of repeating the same one forever.
                i++;

                db.AddInParam("shopId", pageParam.shopId);
                db.AddInParam("orderType", orderType);
                db.AddInParam("erpOrderIds", ids.ToJoinSqlString());

                var dt = db.GetDataTableByProc("RALDALIN_Upload_InOrderDetail");

                if (dt == null || dt.Rows.Count == 0)
                {
                    continue;
                }
                orderItems.AddRange(dt.ToEntitiyList<RaldalinUploadStockInDetail>());

            } while (list != null && list.Count > 0);

            return orderItems;
        }
        /// <summary>
        /// 获取需要上传的数据
        /// </summary>
        public override List<RaldalinUpInOrder> GetUpInOrder(IDataBase db, QueryPageParam pageParam, List<RaldalinUpOrderBillConfig> listConfig, List<UploadInStock> billIndexList, List<RaldalinUploadStockInDetail> detailsList, List<string> erpOrderType)
        {
            List<RaldalinUpInOrder> results = new List<RaldalinUpInOrder>();
            List<string> orderIds = new List<string>();
            List<string> erpOrderIds = new List<string>();

            // Raldalin order numbers are used to look up already created orders, and ERP order
            // numbers are used to look up custom fields; both lists are built once for all bills.
            var billIds = billIndexList.Select(p => p.RaldalinErpOrderNo).Distinct();
            orderIds.AddRange(billIds.ToList());

            billIds = billIndexList.Select(p => p.ErpOrderNo).Distinct();

            erpOrderIds.AddRange(billIds.ToList());

            RaldalinConfig raldalinCfg = pageParam.cfg;
            // The order component is chosen by the shop ID in the config. Existing orders and
            // custom fields are each loaded once, for all bills, before the loop.
            IOrder orderBLL = SyncFactory.GetOrder(raldalinCfg.shopID.ToString());
            List<RaldalinNewOrder> list = orderBLL.GetShopOriginalOutOrder(db, orderIds);
            DataTable dtProps = orderBLL.GetErpOrderCustomFields(db, erpOrderIds);
            string curErpOrderType = string.Empty;
            foreach (var item in billIndexList)
            {
                // Lines are matched on both ErpOrderId and ErpOrderType. A header with no lines is
                // left out of the result.
                List<RaldalinUploadStockInDetail> details = detailsList.Where(p => p.ErpOrderId == item.ErpOrderId && p.ErpOrderType == item.ErpOrderType).ToList();

                if (details == null || details.Count == 0)
                {
                    continue;
                }

                if (string.IsNullOrEmpty(item.ErpOrderType))
                {
                    item.ErpOrderType = "0";
                    item.ErpOrderTypeName = "入库类单据";
                }
                // OrderItems is the total line quantity, so lines with Qty 2 and 3 give 5.
                item.OrderItems = details.Sum(p => p.Qty);

                //检查入库仓库
                if (item.WarehouseNo.IsNullOrEmpty())
                {
                    // A header without a warehouse takes both warehouse field sets from its first
                    // line. details is known to be non-empty at this point.
                    var c = details.First();//取第一个装载仓库
                    item.WarehouseId = c.WarehouseId;
                    item.WarehouseNo = c.WarehouseNo;
                    item.WarehouseName = c.WarehouseName;

                    item.Warehouse_Id = c.Warehouse_Id;
                    item.Warehouse_No = c.Warehouse_No;
                    item.Warehouse_Name = c.Warehouse_Name;
                }
                //检查明细的仓库属性，若没有则赋值为上层属性值
                foreach (var c in details)
                {
                    // A line missing either warehouse number gets all six warehouse fields from
                    // the header. After this, every line carries a warehouse.
                    if (c.WarehouseNo.IsNullOrEmpty() || c.Warehouse_No.IsNullOrEmpty())
                    {
                        c.WarehouseId = item.WarehouseId;
                        c.WarehouseNo = item.WarehouseNo;
                        c.WarehouseName = item.WarehouseName;

                        c.Warehouse_Id = item.Warehouse_Id;
                        c.Warehouse_No = item.Warehouse_No;
                        c.Warehouse_Name = item.Warehouse_Name;
                    }

                    if (!c.SerialNo.IsNullOrEmpty())
                    {
                        c.SerialNo = ProcessSerialNo(c.SerialNo);
                    }
                }
                item.Detail = new List<RaldalinUploadStockInDetail>();
                item.Detail.AddRange(details);

                // temp is copied before SetUplodOrder runs. The item, as SetUplodOrder leaves it,
                // is then serialized into temp.OriginalInfo.
                var temp = item.Copy<RaldalinUpInOrder>();
                // orderInfo and upConfig may be null when no existing order or type-1 config
                // matches.
                var orderInfo = list.Find(p => p.ErpOrderNo == item.RaldalinErpOrderNo);
                var upConfig = listConfig.Find(p => p.OrderType == 1 && p.OrderCode == item.ErpOrderType);
                DataRow row = null;
                if (dtProps != null && dtProps.Rows.Count > 0)
                {
                    // The id and type are inserted unquoted into the DataTable filter expression.
                    // row stays null when no custom-field row matches.
                    row = dtProps?.Select($"BillNumberId={item.ErpOrderId} and BillType = {item.ErpOrderType}")?.FirstOrDefault();
                }
                SetUplodOrder(raldalinCfg, item, orderInfo, upConfig, row);
                //原始数据存储
                temp.OriginalInfo = item.GetJsonByObj();
                curErpOrderType = item.ErpOrderType;
                // The upload type code and name are mapped from the bill's ERP type, which may be
                // the defaulted "0".
                temp.ErpOrderType = IxsaVanOrderIndexHelper.UpOrderCode(curErpOrderType);
                temp.ErpOrderTypeName = IxsaVanOrderIndexHelper.UpOrderName(curErpOrderType);
                // The creation date is kept, but its time of day is taken from BillUpdateTime. A
                // creation time of 08:00 and an update time of 14:30:05 give the creation date at
                // 14:30:05.
                temp.BillCreateTime = DateTime.Parse(temp.BillCreateTime.ToString("yyyy-MM-dd") + " " + temp.BillUpdateTime.ToString("HH:mm:ss"));
                results.Add(temp);
            }
            return results;
        }

        public override DataTable GetErpBill(IDataBase db, List<string> list, int orderType)
        {
            db.ClearParam();
            List<string> codeParams = new List<string>();
            if (list != null)
            {
                for (int index = 0; index < list.Count; index++)
                {
                    db.AddInParam("billCode" + index, list[index]);
                    codeParams.Add("@billCode" + index);
                }
            }
            string inCodes = string.Join(",", codeParams);
            string sql = "select Billcode as Number,BillNumberId,billtype from OrderIndex where Billcode in (" + inCodes + ") and RedWord=0";
            sql += " union all ";
            sql += "select Billcode as Number,BillNumberId,billtype from BillIndex where Billcode in (" + inCodes + ") and RedWord=0 ";
            return db.GetDataTable(sql);
        }
        /// <summary>
        /// Returns early with an empty list when there are no orders, no published ERP bills, or no
        /// header-level candidates. The same result list is passed to GetBllIndexIsUpdates and
        /// GetBllDetailIsUpdates, so any entries they add are what is returned.
        /// </summary>
        public override List<ResultIsUpdate> GetIsUpdateErpBill(IDataBase db, int shopId, List<RaldalinUpInOrder> raldalinUpInOrders, List<EnumUpFilterCriteria> enumUpFilters)
        {
            List<ResultIsUpdate> tenantErpBillIsUpdates = new List<ResultIsUpdate>();


            if (raldalinUpInOrders == null || raldalinUpInOrders.Count == 0)
            {
                return tenantErpBillIsUpdates;
            }

            //获取erp端单据
            List<UploadInStock> erpBillIndexdList = GetErpBillIndex(db, shopId, raldalinUpInOrders);
            if (erpBillIndexdList == null || erpBillIndexdList.Count == 0)
            {
                return tenantErpBillIsUpdates;
            }

            //过滤端情况
            List<UploadInStock> bllIndexIsUpdates = GetBllIndexIsUpdates(tenantErpBillIsUpdates, raldalinUpInOrders, erpBillIndexdList, enumUpFilters);
            if (bllIndexIsUpdates == null || bllIndexIsUpdates.Count == 0)
            {
                return tenantErpBillIsUpdates;
            }

            //检测出需要修改的数据,进行明细对比
            if (bllIndexIsUpdates != null && bllIndexIsUpdates.Count > 0)
            {
                var erpBillDetail = new List<RaldalinUploadStockInDetail>();
                // Lines are fetched once per distinct bill type, because GetErpBillDetail takes a
                // single type.
                foreach (var orderType in bllIndexIsUpdates.Select(p => p.ErpOrderType).Distinct())
                {
                    var bllIds = bllIndexIsUpdates.Where(p => p.ErpOrderType == orderType)?.Select(p => p.ErpOrderId).Distinct().ToList();
                    if (bllIds != null && bllIds.Count() > 0)
                        erpBillDetail.AddRange(GetErpBillDetail(db, shopId, bllIds, orderType, "1"));//"1"-处理已发布单据的最新修改情况
                }
                if (erpBillDetail == null || erpBillDetail.Count == 0)
                {
                    // If candidate headers exist but no lines come back for any of them, a
                    // WMSException with code -3 is thrown.
                    throw new WMSException(-3, "获取单据明细出错");
                }

                GetBllDetailIsUpdates(tenantErpBillIsUpdates, raldalinUpInOrders, bllIndexIsUpdates, erpBillDetail, enumUpFilters);
            }
            return tenantErpBillIsUpdates;
        }
        /// <summary>
        /// 获取ERP中单据主档
        /// </summary>
        public override List<UploadInStock> GetErpBillIndex(IDataBase db, int shopId, List<RaldalinUpInOrder> raldalinUpInOrders)
        {
            List<UploadInStock> results = new List<UploadInStock>();

            db.AddInParam("shopId", shopId);
            // orderNo is bound only when some order has an ERP number. orderId is bound only when
            // some order has an ERP id, and the type for it comes from the first order alone.
            if (raldalinUpInOrders.Where(p => !p.ErpOrderNo.IsNullOrEmpty()).Any())
            {
                //根据erp单据编号查询
                db.AddInParam("orderNo", raldalinUpInOrders.Select(p => p.ErpOrderNo).Distinct().ToJoinSqlString() ?? "");
            }
            if (raldalinUpInOrders.Where(p => !p.ErpOrderId.IsNullOrEmpty()).Any())
            {
                db.AddInParam("orderId", raldalinUpInOrders.Select(p => p.ErpOrderId).Distinct().ToJoinSqlString() ?? "");
                db.AddInParam("orderType", raldalinUpInOrders[0].ErpOrderType ?? "");
            }
            // top is set to the number of orders passed in.
            db.AddInParam("top", raldalinUpInOrders.Count);
            db.AddInParam("selectType", 2);//查询发布的单据

            var ds = db.GetDataSetByProc("RALDALIN_Upload_InOrderIndex");
            if (ds == null || ds.Tables == null || ds.Tables[0].Rows.Count == 0)
            {
                return results;
            }
            results = ds.Tables[0].ToEntitiyList<UploadInStock>();
            return results;
        }


        /// <summary>
        /// 获取ERP单据明细
        /// </summary>
        public override List<RaldalinUploadStockInDetail> GetErpBillDetail(IDataBase db, int shopId, List<string> orderIds, string orderType, string draft)
        {
            db.AddInParam("shopId", shopId);
            db.AddInParam("orderType", orderType);
            db.AddInParam("erpOrderIds", orderIds.ToJoinSqlString());
            var ds = db.GetDataSetByProc("RALDALIN_Upload_InOrderDetail");
            // An empty list is returned, never null, when the procedure yields no rows.
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                var dt = (ds.Tables[0]);
                return dt?.ToEntitiyList<RaldalinUploadStockInDetail>();
            }
            return new List<RaldalinUploadStockInDetail>();
        }

        /// <summary>
        /// Virtual so that later versions can replace it. The separator character is trimmed from
        /// both ends and inner separators become commas, so "яA1яB2я" gives "A1,B2". Null or empty
        /// input gives "".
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
