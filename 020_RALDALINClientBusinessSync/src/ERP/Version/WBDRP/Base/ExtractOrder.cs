/*
 * Reads one page of ERP inventory documents for a shop from stored procedures and turns them into
 * RaldalinExtractOrder objects. A first procedure returns a page of order headers plus a total row
 * count. A second returns the detail lines for those headers' ERP order numbers, and each header
 * then collects its lines by ErpOrderId. Each ERP bill type name maps to an EnumUpOrderType, which
 * also sets every line's UsedType. The prepared upload header is kept on the result both as a JSON
 * snapshot and as an object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System.Data;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.MethodResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.WBDRP.Base
{
    public class ExtractOrder : IExtractOrder
    {
        /// <summary>
        /// key ERP 单据类型
        /// value 富二代中间表枚举类型  
        /// </summary>
        protected Dictionary<String, Model.Enum.EnumUpOrderType> _dicBillTypeMapper
        {
            get
            {
                return new Dictionary<String, Model.Enum.EnumUpOrderType>()
                {
                    {"采购入库单",Model.Enum.EnumUpOrderType.PUR_STOCK},//正入库
                    {"采购退货单",Model.Enum.EnumUpOrderType.PUR_RETURN},//负入库
                    {"销售出库单",Model.Enum.EnumUpOrderType.SALE_STOCK},//正出库
                    {"销售退货单",Model.Enum.EnumUpOrderType.SALE_RETURN},
                    {"其它出库单",Model.Enum.EnumUpOrderType.OTHERSTOCKOUT},
                    {"其它入库单",Model.Enum.EnumUpOrderType.OTHERSTOCKIN}
                };
            }
        }

        public override PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            PageResult<List<RaldalinExtractOrder>> result = new PageResult<List<RaldalinExtractOrder>>()
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,
                rowCount = 0
            };
            string orderNo = null;
            string BeginTime = null;
            string EndTime = null;
            // The ERP database name comes from app settings keyed by the shop ID and is passed to
            // both procedures.
            string dbName = WebConfigHelper.GetappSettings(pageParam.shopId.ToString(), "dbname");
            // Missing orderNo, BeginTime or EndTime filters stay null and are passed as null
            // parameters.
            pageParam.dicWhere.TryGetValue("orderNo", out orderNo);
            pageParam.dicWhere.TryGetValue("BeginTime", out BeginTime);
            pageParam.dicWhere.TryGetValue("EndTime", out EndTime);
            #region 订单列表
            db.AddInParam("dbName", dbName);
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("beginTime", BeginTime);
            db.AddInParam("endTime", EndTime);
            db.AddInParam("orderNo", orderNo);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);
            // isRedo selects the _redo variant of the list procedure. The first table holds the
            // headers, and the second table's first cell holds the total row count.
            DataSet ds = db.GetDataSetByProc(pageParam.isRedo ? "raldalin_sys_data..RALDALIN_Extract_OrderIndexList_redo" : "raldalin_sys_data..RALDALIN_Extract_OrderIndexList");
            if (ds == null || ds.Tables == null || ds.Tables[0].Rows.Count == 0) return result;


            List<RaldalinUploadExtractOrder> upExortList = ds.Tables[0].ToEntitiyList<RaldalinUploadExtractOrder>();
            var erpOrderNos = upExortList.Select(p => p.ErpOrderNo).Distinct();
            #endregion

            #region 订单明细项
            // Parameters are added again for the detail procedure, with the distinct ERP order
            // numbers joined by ToJoinSqlString.
            db.AddInParam("dbName", dbName);
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("orderNos", erpOrderNos.ToJoinSqlString());
            DataTable itemTable = db.GetDataTableByProc("raldalin_sys_data..RALDALIN_Extract_OrderDetailList");
            // If no detail lines come back, the result keeps zero counts and no data, even though
            // headers were found.
            if (itemTable == null || itemTable.Rows.Count == 0) return result;
            List<RaldalinUploadExtractOrderItem> upExtractOrderItems = itemTable.ToEntitiyList<RaldalinUploadExtractOrderItem>();
            #endregion

            List<RaldalinExtractOrder> extractOrders = new List<RaldalinExtractOrder>();
            foreach (RaldalinUploadExtractOrder upExtractOrder in upExortList)
            {
                var currentUpExtractOrderItems = upExtractOrderItems.Where(p => p.ErpOrderId == upExtractOrder.ErpOrderId).ToList();
                // Headers without detail lines, or with an unmapped bill type, are skipped, but
                // the total taken from the second table still counts them.
                if (currentUpExtractOrderItems == null || !currentUpExtractOrderItems.Any() || !_dicBillTypeMapper.ContainsKey(upExtractOrder.OrderType)) continue;

                upExtractOrder.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                upExtractOrder.OrderDetail.AddRange(currentUpExtractOrderItems);

                RaldalinExtractOrder newExtractOrder = upExtractOrder.Copy();
                newExtractOrder.ShopId = pageParam.shopId;
                Model.Enum.EnumUpOrderType orderType = _dicBillTypeMapper[newExtractOrder.OrderType];
                // This runs after the lookup, which needs the original ERP name. OrderType on both
                // objects becomes the enum's description, and OrderTypeCode becomes its numeric
                // value as text.
                upExtractOrder.OrderType = newExtractOrder.OrderType = orderType.ToDescription();
                upExtractOrder.OrderTypeCode = newExtractOrder.OrderTypeCode = Convert.ToInt32(orderType).ToString();
                int usedType = getUsedType(orderType);
                currentUpExtractOrderItems.ForEach(N => N.UsedType = usedType);

                newExtractOrder.OrderState = upExtractOrder.RedWord;
                // OrderItems is the total quantity of the lines; quantities 3 and 5 give 8.
                upExtractOrder.OrderItems = upExtractOrder.OrderDetail.Sum(p => p.Qty);
                // When the header carries no warehouse ID, the first detail line supplies the
                // warehouse ID, number and name.
                if (upExtractOrder.WarehouseId.ToInt32IfNullOrEmpty() == 0)
                {
                    RaldalinUploadExtractOrderItem itemExtractOrderItem = upExtractOrder.OrderDetail.First();
                    upExtractOrder.WarehouseId = itemExtractOrderItem.WarehouseId;
                    upExtractOrder.WarehouseNo = itemExtractOrderItem.WarehouseNo;
                    upExtractOrder.WarehouseName = itemExtractOrderItem.WarehouseName;
                }

                // Serialized last so the JSON carries the mapped type, the lines' UsedType, the
                // quantity total and the warehouse fallback.
                newExtractOrder.OriginalInfo = upExtractOrder.GetJsonByObj();
                newExtractOrder.UploadExtractOrder = upExtractOrder;

                extractOrders.Add(newExtractOrder);
            }

            result.data = extractOrders;
            result.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull();
            result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize);
            return result;
        }
        /// <summary>
        /// Returns 1 for the outbound types PUR_RETURN, SALE_STOCK and OTHERSTOCKOUT, and 2 for all
        /// others; SALE_RETURN, for example, gives 2.
        /// </summary>
        private int getUsedType(Model.Enum.EnumUpOrderType enumUpOrderType)
        {
            //发货
            if (enumUpOrderType == Model.Enum.EnumUpOrderType.PUR_RETURN || enumUpOrderType == Model.Enum.EnumUpOrderType.SALE_STOCK || enumUpOrderType == Model.Enum.EnumUpOrderType.OTHERSTOCKOUT)
            {
                return 1;
            }
            else
            {
                return 2;
            }
        }
    }
}
