/*
 * Reads one page of ERP stock documents through stored procedures in raldalin_sys_data and turns
 * them into extract-order objects for upload. GetSalesWarehousingReceiptList fixes the page size
 * and resolves the database name once per instance. GetOrderIndexList then fetches the order
 * headers and total count, fetches the item rows for those orders in a second procedure call, and
 * hands both lists to GetSalesOrderList. That method keeps only orders whose ERP type code is
 * mapped, attaches their items, marks each untagged item as inbound or outbound, and wraps the
 * order in a copy that carries its JSON.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeK3.V141
{
    public class ExtractOrder : IExtractOrder
    {
        /// <summary>
        /// Full database name for the shop, filled on the first call and then reused by every later
        /// call on this instance, even when a later call passes a different shopId.
        /// </summary>
        private string _dbName;

        /// <summary>
        /// Maps ERP document type codes to upload types; GetSalesOrderList drops any code missing
        /// here. Codes 1 and 2 both become WarehouseOut.
        /// </summary>
        private Dictionary<string, EnumUpOrderType> _ordertypeDic = new Dictionary<string, EnumUpOrderType>()
        {
            { "2",EnumUpOrderType.WarehouseOut },//销售出库
            { "1",EnumUpOrderType.WarehouseOut },//销售出库
            { "29",EnumUpOrderType.OTHER_IN },//其它入库
            { "21",EnumUpOrderType.APPROPRIATION },//调拨出库
            { "10",EnumUpOrderType.OTHER_OUT }//其它出库
        };

        public override PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            if (string.IsNullOrEmpty(_dbName))
            {
                _dbName = DataBaseHelper.GetFullDbName(pageParam.shopId.ToString());
            }
            // The caller's page size is overwritten, so every request asks the procedure for 100
            // rows whatever pageSize arrived with it.
            pageParam.pageSize = 100;//出库单和其它出出库单要加起来100
            return GetOrderIndexList(db, pageParam);
        }

        /// <summary>
        /// 取订单索引
        /// </summary>
        /// <param name="db">db</param>
        /// <param name="pageParam">条件集合</param>
        /// <returns></returns>
        private PageResult<List<RaldalinExtractOrder>> GetOrderIndexList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            var pageResult = new PageResult<List<RaldalinExtractOrder>>
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,//一共多少页
                rowCount = 0//总条数
            };
            string orderNo, sTime, eTime;

            pageParam.dicWhere.TryGetValue("orderNo", out orderNo);
            // A missing BeginTime or EndTime leaves sTime or eTime null, and that null is handed
            // to AddInParam as is.
            pageParam.dicWhere.TryGetValue("BeginTime", out sTime);
            pageParam.dicWhere.TryGetValue("EndTime", out eTime);

            db.AddInParam("dbname", _dbName);
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("sTime", sTime);
            db.AddInParam("eTime", eTime);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);
           
            // isRedo switches to the _redo procedure, and both results are read the same way:
            // table 0 holds the order headers of this page, and the first cell of table 1 holds
            // the total row count.
            var ds = db.GetDataSetByProc(pageParam.isRedo ? "raldalin_sys_data..RALDALIN_Extract_OrderIndexList_redo" : "raldalin_sys_data..RALDALIN_Extract_OrderIndexList");

            if (ds == null || ds.Tables == null || ds.Tables[0].Rows.Count == 0)
            {
                return pageResult;
            }

            //取订单信息
            var orderList = ds.Tables[0].ToEntitiyList<RaldalinUploadExtractOrder>();

            // Items are fetched only for the distinct ERP order ids of this page, joined into one
            // string parameter by ToJoinSqlString.
            var erpOrderNos = orderList.Select(p => p.ErpOrderId).Distinct();

            db.AddInParam("dbname", _dbName);

            db.AddInParam("ErpOrderNo", erpOrderNos.ToJoinSqlString());

            var orderItemTable = db.GetDataTableByProc("raldalin_sys_data..RALDALIN_Extract_OrderItemList");

            if (orderItemTable == null || orderItemTable.Rows.Count == 0)
            {
                // If the item procedure returns no rows, the page of orders is thrown away but the
                // page count is kept, so paging goes on.
                pageResult.data = new List<RaldalinExtractOrder>();
                pageResult.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull();
                pageResult.pageCount = pageHelper.getPageCount(pageResult.rowCount, pageResult.pageSize);
                return pageResult;
            }
            var orderItemList = orderItemTable.ToEntitiyList<RaldalinUploadExtractOrderItem>();


            // Orders whose type code is not mapped, or that have no item rows, are left out. Data
            // can therefore hold fewer entries than pageSize, while rowCount still counts them.
            List<RaldalinExtractOrder> list = GetSalesOrderList(db, pageParam.shopId, orderList, orderItemList);//对象转换
            pageResult.data = list;
            pageResult.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull();
            pageResult.pageCount = pageHelper.getPageCount(pageResult.rowCount, pageResult.pageSize);

            return pageResult;
        }


        /// <summary>
        /// Items are matched to orders by ErpOrderId, and each order in list is changed in place.
        /// Its OrderType becomes the enum description and its OrderTypeCode the enum's numeric
        /// value as text.
        /// </summary>
        protected virtual List<RaldalinExtractOrder> GetSalesOrderList(IDataBase db, int shopId, List<RaldalinUploadExtractOrder> list, List<RaldalinUploadExtractOrderItem> detailsList)
        {
            List<RaldalinExtractOrder> analystList = new List<RaldalinExtractOrder>();
            foreach (var item in list)
            {
                if (_ordertypeDic.ContainsKey(item.OrderTypeCode))
                {
                    var orderType = _ordertypeDic[item.OrderTypeCode];
                    item.OrderType = orderType.ToDescription();
                    item.OrderTypeCode = ((int)orderType).ToString();
                    // An order with no matching item rows produces no entry in the result.
                    List<RaldalinUploadExtractOrderItem> curList = detailsList.Where(p => p.ErpOrderId == item.ErpOrderId).ToList();

                    if (curList != null && curList.Any())
                    {
                        // The order's warehouse fields come from its first item row only.
                        var firstModel = curList.FirstOrDefault();
                        if (firstModel != null)
                        {
                            item.WarehouseId = firstModel.WarehouseId;
                            item.WarehouseNo = firstModel.WarehouseNo;
                            item.WarehouseName = firstModel.WarehouseName;
                        }

                        foreach (var model in curList)
                        {
                            // Items that already carry a nonzero UsedType keep it; only 0 is
                            // replaced.
                            if (model.UsedType != 0)
                            {
                                continue;
                            }
                            // Example: code 21 maps to APPROPRIATION, so its items get UsedType 1;
                            // code 2 maps to WarehouseOut and code 10 to OTHER_OUT, so their items
                            // get 2.
                            switch (orderType)
                            {
                                case EnumUpOrderType.WarehouseIn:
                                case EnumUpOrderType.APPROPRIATION:
                                case EnumUpOrderType.OTHER_IN:
                                    {
                                        model.UsedType = 1;
                                        break;
                                    }
                                default:
                                    {
                                        model.UsedType = 2;
                                        break;
                                    }
                            }
                        }

                        item.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                        item.OrderDetail.AddRange(curList);

                        // The copy is made before OrderItems is set on the source order.
                        // OriginalInfo is serialized afterwards, so its JSON includes the summed
                        // quantity, and the source order itself is kept in UploadExtractOrder.
                        var analyst = item.Copy();
                        analyst.ShopId = shopId;
                        // The ERP RedWord value becomes the copy's OrderState.
                        analyst.OrderState = item.RedWord;
                        item.OrderItems = item.OrderDetail.Sum(p => p.Qty);
                        analyst.OriginalInfo = item.GetJsonByObj();
                        analyst.UploadExtractOrder = item;
                        analystList.Add(analyst);
                    }
                }
            }
            return analystList;
        }
    }
}
