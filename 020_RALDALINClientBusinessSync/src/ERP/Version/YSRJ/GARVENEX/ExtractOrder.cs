/*
 * Reads one page of stock documents from the shop's ERP through stored procedures, attaches their
 * detail lines, and works out each document's type before returning them as RaldalinExtractOrder
 * entries. GetSalesWarehousingReceiptList hands straight to GetBillList, which fetches headers,
 * then details for those headers, and matches them per order. GetErpOrderType picks the type from
 * the order number prefix through _dicBillTypeMapper and GetGennerOrderType. When no prefix
 * matches, it uses the first detail line's transfer marker, warehouses and UsedType, writing
 * results back onto the header.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.YSRJ.Base;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YSRJ.GARVENEX
{
    /// <summary>
    /// 获取订单
    /// </summary>
    public class ExtractOrder : global::RALDALIN.Client.Business.Sync.ERP.Version.YSRJ.Base.ExtractOrder
    {
        /// <summary>
        /// 单据号前缀与单据类型的映射
        /// </summary>
        public Dictionary<string, EnumUpOrderType> _dicBillTypeMapper = new Dictionary<string, EnumUpOrderType>()
        {
            { "XT", EnumUpOrderType.SalesReturn },
            { "XF", EnumUpOrderType.SaleOrder },
            { "CD", EnumUpOrderType.PurchaseOrder },
            { "CT", EnumUpOrderType.PurchaseReturn },
            { "wj", EnumUpOrderType.SalesReturn },
            { "WJ", EnumUpOrderType.SalesReturn }
        };

        /// <summary>
        /// 获取萤石进销存的单据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            return GetBillList(db, pageParam);
        }

        /// <summary>
        /// 分页读取单据及其明细
        /// </summary>
        private PageResult<List<RaldalinExtractOrder>> GetBillList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            PageResult<List<RaldalinExtractOrder>> result = new PageResult<List<RaldalinExtractOrder>>() { pageSize = pageParam.pageSize, pageCount = 0, rowCount = 0 };

            string orderNo = null;
            string BeginTime = null;
            string EndTime = null;
            // The database name comes from the app settings entry keyed by the shop id and is
            // passed to both procedures.
            string dbName = WebConfigHelper.GetappSettings(pageParam.shopId.ToString(), "dbname");

            //获取查询参数
            pageParam.dicWhere.TryGetValue("orderNo", out orderNo);
            pageParam.dicWhere.TryGetValue("BeginTime", out BeginTime);
            pageParam.dicWhere.TryGetValue("EndTime", out EndTime);

            db.AddInParam("dbName", dbName);
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("beginTime", BeginTime);
            db.AddInParam("endTime", EndTime);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);

            // isRedo switches to the _redo variant of the index procedure. Its first table holds
            // the page of headers and its second the total row count read at the end.
            DataSet ds = db.GetDataSetByProc(pageParam.isRedo ? "raldalin_sys_data..RALDALIN_Extract_OrderIndexList_redo" : "raldalin_sys_data..RALDALIN_Extract_OrderIndexList");
            if (ds == null || ds.Tables == null || ds.Tables[0].Rows.Count == 0)
            {
                return result;
            }

            List<RaldalinUploadExtractOrder> orderList = ds.Tables[0].ToEntitiyList<RaldalinUploadExtractOrder>();

            // The distinct order ids are joined into one SQL list string, and dbName is added
            // again with them for the detail procedure.
            var orderNos = orderList.Select(p => p.ErpOrderId).Distinct();
            db.AddInParam("dbName", dbName);
            db.AddInParam("orderNos", orderNos.ToJoinSqlString());
            DataTable detailTable = db.GetDataTableByProc("raldalin_sys_data..RALDALIN_Extract_OrderDetailList");
            if (detailTable == null || detailTable.Rows.Count == 0)
            {
                return result;
            }

            List<RaldalinUploadExtractOrderItem> orderItems = detailTable.ToEntitiyList<RaldalinUploadExtractOrderItem>();

            List<RaldalinExtractOrder> responseEntiy = new List<RaldalinExtractOrder>();
            foreach (RaldalinUploadExtractOrder item in orderList)
            {
                // Detail lines must match on both order id and order number. A header with no
                // matching lines, or with an order number under three characters, is left out of
                // data, while rowCount still counts it.
                List<RaldalinUploadExtractOrderItem> temp = orderItems.Where(p => p.ErpOrderId == item.ErpOrderId && p.ErpOrderNo == item.ErpOrderNo).ToList();

                if (temp != null && temp.Count > 0 && item.ErpOrderNo.Length >= 3)
                {
                    GetErpOrderType(item, temp);

                    temp.ForEach(n =>
                    {
                        n.ErpOrderNo = item.ErpOrderNo;
                    });

                    item.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                    item.OrderDetail.AddRange(temp);
                    // OrderItems is the sum of line quantities, so lines of 2 and 3 give 5.
                    item.OrderItems = item.OrderDetail.Sum(p => p.Qty);

                    // When the header warehouse converts to 0, the first detail line's warehouse
                    // id, number and name are used instead.
                    if (item.WarehouseId.ToInt32IfNullOrEmpty() == 0)
                    {
                        var detailItem = item.OrderDetail.First();
                        item.WarehouseId = detailItem.WarehouseId;
                        item.WarehouseNo = detailItem.WarehouseNo;
                        item.WarehouseName = detailItem.WarehouseName;
                    }
                    // The copy is taken after the type, details and warehouse are set on the
                    // header. The header itself is kept as UploadExtractOrder and serialized into
                    // OriginalInfo.
                    var entity = item.Copy<RaldalinExtractOrder>();

                    entity.ShopId = pageParam.shopId;
                    entity.OrderState = item.RedWord;
                    entity.OriginalInfo = item.GetJsonByObj();
                    entity.UploadExtractOrder = item;
                    responseEntiy.Add(entity);
                }
            }

            result.data = responseEntiy;
            result.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            // Page count is derived from the procedure's total and the requested page size.
            result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize);
            return result;
        }

        private void GetErpOrderType(RaldalinUploadExtractOrder item, List<RaldalinUploadExtractOrderItem> temp)
        {
            // Only the first three characters are searched, so for "XFA0012" the prefix "XFA"
            // contains the key "XF", which gives SaleOrder before the ErpOrderId check. Matching
            // is case-sensitive, so "wj" and "WJ" are separate keys and "Wj" matches neither.
            string orderTypeCode = item.ErpOrderNo.Substring(0, 3);

            //根据单据号,查询对应单据类型
            var key = _dicBillTypeMapper.Keys.FirstOrDefault(n => orderTypeCode.Contains(n));

            EnumUpOrderType erpOrderType = EnumUpOrderType.SaleOrder;
            if (key != null)
            {
                erpOrderType = GetGennerOrderType(item, _dicBillTypeMapper[key]);
            }
            else
            {
                //特殊单据类型：调入/调出 至少一个商品
                var forecastOrder = temp.FirstOrDefault();
                // With no prefix match, the first detail line decides. A DR or DC marker in
                // ExtendedField02, with warehouses 0000000001 and 0000000013 in either order, goes
                // to SpeicalErpUserName. Otherwise UsedType 1 means DirectDelivery and any other
                // value means StockIn.
                var orderTypes = new List<string>() { "DR", "DC" };
                var warehouseIds = new List<string>() { "0000000001", "0000000013" };
                int usedType = forecastOrder.UsedType;

                if (orderTypes.Contains(forecastOrder.ExtendedField02) && forecastOrder.WarehouseId == warehouseIds[0] && forecastOrder.WarehouseId2 == warehouseIds[1])
                {
                    erpOrderType = SpeicalErpUserName(item, usedType);
                }
                else if (orderTypes.Contains(forecastOrder.ExtendedField02) && forecastOrder.WarehouseId == warehouseIds[1] && forecastOrder.WarehouseId2 == warehouseIds[0])
                {
                    erpOrderType = SpeicalErpUserName(item, usedType);
                }
                else if (usedType == 1)
                {
                    erpOrderType = EnumUpOrderType.DirectDelivery;
                }
                else
                {
                    erpOrderType = EnumUpOrderType.StockIn;
                }
            }
            //单据类型
            item.OrderTypeCode = ((int)erpOrderType).ToString();
            item.OrderType = erpOrderType.ToDescription();
        }

        /// <summary>
        /// 特殊ERP编码用户
        /// </summary>
        private static EnumUpOrderType SpeicalErpUserName(RaldalinUploadExtractOrder item, int usedType)
        {
            EnumUpOrderType erpOrderType;
            // UsedType 1 makes the transfer a SaleOrder, and every other value makes it a
            // SalesReturn.
            if (usedType == 1)
            {
                erpOrderType = EnumUpOrderType.SaleOrder;
            }
            else
            {
                erpOrderType = EnumUpOrderType.SalesReturn;
            }

            //特殊ERP编码用户
            if (string.IsNullOrEmpty(item.ErpUserName) && !string.IsNullOrEmpty(item.ExtendedField04))
            {
                // A header with no ErpUserName but a non-empty ExtendedField04 gets that value as
                // its user id, name and code.
                item.ErpUserId = item.ErpUserName = item.ErpUserCode = item.ExtendedField04;
            }

            return erpOrderType;
        }

        /// <summary>
        /// The first two characters of ErpOrderId, lowercased, give the stock direction. "rk" turns
        /// PurchaseReturn into PurchaseOrder and SaleOrder into SalesReturn. "ck" turns
        /// PurchaseOrder into PurchaseReturn and SalesReturn into SaleOrder. Any other prefix or
        /// type keeps the mapped type, so an XT order with ErpOrderId ck01000015 becomes SaleOrder.
        /// </summary>
        private static EnumUpOrderType GetGennerOrderType(RaldalinUploadExtractOrder item, EnumUpOrderType orderType)
        {
            //格式：订单类型-[erpid(rk01000015)/erpno（cgrk1）编码]

            switch (item.ErpOrderId.Substring(0, 2).ToLower())
            {
                //根据erpid(rk01000015)/erpno（cgrk1）编码  区分出来，入库方向的单据类型
                case "rk":
                    {
                        if (orderType == EnumUpOrderType.PurchaseReturn) //采购入库
                        {
                            orderType = EnumUpOrderType.PurchaseOrder;
                        }
                        else if (orderType == EnumUpOrderType.SaleOrder) //销售退货入库
                        {
                            orderType = EnumUpOrderType.SalesReturn;
                        }
                        break;
                    }
                // 根据erpid(ck01000015)/erpno（cgck1）编码   区分出来，出库方向的单据类型
                case "ck":
                    {
                        if (orderType == EnumUpOrderType.PurchaseOrder)  //采购退货出库
                        {
                            orderType = EnumUpOrderType.PurchaseReturn;
                        }
                        else if (orderType == EnumUpOrderType.SalesReturn) //销售出库
                        {
                            orderType = EnumUpOrderType.SaleOrder;
                        }
                        break;
                    }
            }
            return orderType;
        }
    }
}
