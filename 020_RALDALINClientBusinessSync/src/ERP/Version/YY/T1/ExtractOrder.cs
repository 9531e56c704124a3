/*
 * Fetches one page of ERP orders for extraction. A stored procedure returns order headers plus a
 * total count, and a second procedure returns the detail lines for those orders. Lines are grouped
 * under their headers, and orders without lines are dropped. Each kept header is normalised: the
 * ERP type code is mapped to an EnumUpOrderType value and name, a usage direction is derived for
 * its lines, and a missing warehouse is filled in from the first line. Each result carries both a
 * copied RaldalinExtractOrder and the header serialised as OriginalInfo.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YY.T1
{
    /// <summary>
    /// 11.ERP提取打包单
    /// </summary>
    public class ExtractOrder : IExtractOrder
    {
        #region 天平ERP特殊写法，因为表特别多，用一个方法实现不了 始

        /// <summary>
        /// ERP order type codes mapped to upload order types. A code that is not listed makes
        /// ChangeOrderType throw KeyNotFoundException.
        /// </summary>
        private static Dictionary<string, EnumUpOrderType> _dicOrderType = new Dictionary<string, EnumUpOrderType>
        {
            {"0",EnumUpOrderType.Purchase},
            {"3",EnumUpOrderType.SaleReturn},
            {"61",EnumUpOrderType.PurchaseReturn},
            {"1",EnumUpOrderType.Sale},
            {"4",EnumUpOrderType.Scrap},
            {"14",EnumUpOrderType.SaleRetail},
        };

        /// <summary>
        /// Display names are read once from each enum value's description.
        /// </summary>
        private static Dictionary<EnumUpOrderType, string> _dicRaldalinOrderType = new Dictionary<EnumUpOrderType, string>
        {
            {EnumUpOrderType.Purchase, EnumUpOrderType.Purchase.ToDescription()},
            {EnumUpOrderType.SaleReturn, EnumUpOrderType.SaleReturn.ToDescription()},
            {EnumUpOrderType.PurchaseReturn, EnumUpOrderType.PurchaseReturn.ToDescription()},
            {EnumUpOrderType.Sale, EnumUpOrderType.Sale.ToDescription()},
            {EnumUpOrderType.Scrap, EnumUpOrderType.Scrap.ToDescription()},
            {EnumUpOrderType.SaleRetail, EnumUpOrderType.SaleRetail.ToDescription()}
        };

        public override PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // The ERP database name comes from the app setting keyed by the shop id, and is passed
            // to both procedures.
            var dbName = WebConfigHelper.GetappSettings(pageParam.shopId.ToString(), "dbname");

            PageResult<List<RaldalinExtractOrder>> reObj = new PageResult<List<RaldalinExtractOrder>>()
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,
                rowCount = 0
            };

            // Missing filter keys leave the value null, and it is passed to the procedure as a
            // null parameter.
            pageParam.dicWhere.TryGetValue("orderNo", out string orderNo);
            pageParam.dicWhere.TryGetValue("BeginTime", out string beginTime);
            pageParam.dicWhere.TryGetValue("EndTime", out string endTime);

            db.AddInParam("dbName", dbName);
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("beginTime", beginTime);
            db.AddInParam("endTime", endTime);
            db.AddInParam("orderNo", orderNo);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);
            //参数
            DataSet ds = db.GetDataSetByProc(pageParam.isRedo ? "raldalin_sys_data..RALDALIN_Extract_OrderIndexList_redo" : "raldalin_sys_data..RALDALIN_Extract_OrderIndexList");
            // Table 0 holds this page's headers. Table 1, read below, holds the total row count in
            // its first cell. With no headers, the preset empty result is returned.
            if (ds == null || ds.Tables == null || ds.Tables[0].Rows.Count == 0)
                return reObj;

            var orderList = ds.Tables[0].ToEntitiyList<RaldalinUploadExtractOrder>();
            var orderNos = orderList.Select(p => p.ErpOrderId).Distinct();
            // The detail procedure gets its own parameters. The distinct header ids are passed as
            // one comma-joined string.
            db.AddInParam("dbName", dbName);
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("orderNos", orderNos.ToJoinString(','));
            var orderSonSql = db.GetDataTableByProc("raldalin_sys_data..RALDALIN_Extract_OrderDetailList");
            if (orderSonSql == null || orderSonSql.Rows.Count == 0)
                return reObj;

            var orderSonList = orderSonSql.ToEntitiyList<RaldalinUploadExtractOrderItem>();
            List<RaldalinExtractOrder> list = new List<RaldalinExtractOrder>();
            foreach (var item in orderList)
            {
                // Lines are matched to headers by ErpOrderId. A header with no lines is skipped,
                // so a page can hold fewer orders than pageSize.
                var orderSons = orderSonList.Where(p => p.ErpOrderId == item.ErpOrderId).ToList();
                if (orderSons != null && orderSons.Any())
                {
                    item.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                    item.OrderDetail.AddRange(orderSons);

                    // The copy is taken at this point. The type, quantity and warehouse changes
                    // below are made on item, which is attached as UploadExtractOrder and
                    // serialised into OriginalInfo.
                    var order = item.Copy<RaldalinExtractOrder>();
                    order.ShopId = pageParam.shopId;
                    order.OrderState = item.RedWord;
                    item.OrderItems = item.OrderDetail.Sum(p => p.Qty);
                    //转换
                    ChangeOrderType(item.OrderTypeCode, item.RedWord, out int usedType, out string orderTypeName, out string orderTypeCode);
                    item.OrderType = orderTypeName;
                    item.OrderTypeCode = orderTypeCode;
                    item.OrderDetail.ForEach(n =>
                    {
                        // A line that already has a nonzero UsedType keeps it. Only zero is
                        // replaced with the direction derived from the header.
                        if (n.UsedType == 0)
                        {
                            n.UsedType = usedType;
                        }
                    });

                    // An empty or zero header warehouse id is replaced with the first line's
                    // warehouse id, number and name. At least one line always exists here.
                    if (item.WarehouseId.ToInt32IfNullOrEmpty(0) == 0)
                    {
                        var firstSon = item.OrderDetail.First();
                        item.WarehouseId = firstSon.WarehouseId;
                        item.WarehouseNo = firstSon.WarehouseNo;
                        item.WarehouseName = firstSon.WarehouseName;
                    }

                    order.OriginalInfo = item.GetJsonByObj();
                    order.UploadExtractOrder = item;
                    list.Add(order);
                }
            }

            reObj.data = list;
            // rowCount is the procedure's total for the whole query, not the number of orders kept
            // on this page.
            reObj.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            reObj.pageCount = pageHelper.getPageCount(reObj.rowCount, reObj.pageSize);
            return reObj;
        }

        private void ChangeOrderType(string erpOrderTypeCode, string redword, out int usedType, out string orderTypeName, out string orderTypeCode)
        {
            // orderTypeCode becomes the enum's integer value as text, not the ERP code that was
            // passed in.
            var orderType = _dicOrderType[erpOrderTypeCode];
            orderTypeCode = ((int)orderType).ToString();
            orderTypeName = _dicRaldalinOrderType[orderType];
            // Purchase, purchase return and scrap give usedType 2. Sale, sale return, retail sale
            // and any other type give 1.
            switch (orderType)
            {
                case EnumUpOrderType.Purchase:
                case EnumUpOrderType.PurchaseReturn:
                    usedType = 2;
                    break;
                case EnumUpOrderType.SaleReturn:
                    usedType = 1;
                    break;
                case EnumUpOrderType.Sale:
                case EnumUpOrderType.SaleRetail:
                    usedType = 1;
                    break;
                case EnumUpOrderType.Scrap:
                    usedType = 2;
                    break;
                default:
                    usedType = 1;
                    break;
            }

            // Red-word "T" orders reverse the direction. ERP code "1" maps to Sale with usedType
            // 1, so with redword "T" the result is 2. Any other redword leaves it unchanged.
            if (redword == "T")
            {
                usedType = usedType == 1 ? 2 : 1;
            }
        }
        #endregion
    }
}
