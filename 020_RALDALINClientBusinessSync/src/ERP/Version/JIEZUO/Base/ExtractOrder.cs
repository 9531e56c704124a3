/*
 * Pages a shop's ERP bills through stored procedures and turns them into extraction orders.
 * GetSalesWarehousingReceiptList takes the order number and time range from dicWhere and the
 * database name from the shop's "dbname" setting, then calls the list procedure or its _redo
 * variant. The first returned table holds the bill rows and the second the total row count.
 * getDetail then loads the items for every bill on the page in one call. It keeps only bills whose
 * type code is mapped and that have items, and copies those into RaldalinExtractOrder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JIEZUO.Base
{
    public class ExtractOrder : IExtractOrder
    {
        /// <summary>
        /// Erp单据类型
        /// </summary>
        public static readonly Dictionary<string, EnumUpOrderType> _erpBillTypeMapper = new Dictionary<string, EnumUpOrderType>
        {
            {"38",EnumUpOrderType.销售出库单},
            {"57",EnumUpOrderType.销售入仓单},
            {"52",EnumUpOrderType.银企销售退货单},
            {"34",EnumUpOrderType.银企销售订货单}
        };
        /// <summary>
        /// GODBASE 获取销售单或退货单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            var result = new PageResult<List<RaldalinExtractOrder>>
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,
                rowCount = 0
            };

            string orderNo;
            string BeginTime;
            string EndTime;
            string dbName = WebConfigHelper.GetappSettings(pageParam.shopId.ToString(), "dbname");

            // TryGetValue leaves the variable null when a key is absent, and that null is still
            // added as a procedure parameter.
            pageParam.dicWhere.TryGetValue("orderNo", out orderNo);
            pageParam.dicWhere.TryGetValue("BeginTime", out BeginTime);
            pageParam.dicWhere.TryGetValue("EndTime", out EndTime);

            // The parameters are added to db first; the procedure call at the end of this sequence
            // consumes them.
            db.AddInParam("dbName", dbName);
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("beginTime", BeginTime);
            db.AddInParam("endTime", EndTime);
            db.AddInParam("orderNo", orderNo);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);
            var ds = db.GetDataSetByProc(pageParam.isRedo ? "raldalin_sys_data..RALDALIN_Extract_OrderIndexList_redo" : "raldalin_sys_data..RALDALIN_Extract_OrderIndexList");
            // When the first table has no rows, the result keeps zero counts and a null data list.
            if (ds == null || ds.Tables == null || ds.Tables[0].Rows.Count == 0)
            {
                return result;
            }
            List<RaldalinUploadExtractOrder> list = ds.Tables[0].ToEntitiyList<RaldalinUploadExtractOrder>();
            //获取详情，并进行关联转换成订单提取对象
            result.data = getDetail(db, dbName, pageParam, list);
            // The second table's first cell is the total row count, read as 0 when null.
            result.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            // pageHelper derives the page count from the total rows and the page size.
            result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize);

            return result;
        }
        /// <summary>
        /// 获取单据详情
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dbName"></param>
        /// <param name="pageParam"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        protected virtual List<RaldalinExtractOrder> getDetail(IDataBase db, string dbName, ExtractQueryPageParam pageParam, List<RaldalinUploadExtractOrder> list)
        {
            // Distinct bill ids are joined by ToJoinSqlString into one orderNos parameter, so the
            // detail procedure runs once per page rather than once per bill.
            var arrayOrder = list.Select(p => p.ErpOrderId).Distinct();
            db.AddInParam("dbName", dbName);
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("orderNos", arrayOrder.ToJoinSqlString());
            DataTable dtDetail = db.GetDataTableByProc("raldalin_sys_data..RALDALIN_Extract_OrderDetailList");
            if (dtDetail == null || dtDetail.Rows.Count == 0)
            {
                // No detail rows gives null instead of an empty list, which the caller stores as
                // data.
                return null;
            }
            List<RaldalinUploadExtractOrderItem> itemLst = dtDetail.ToEntitiyList<RaldalinUploadExtractOrderItem>();
            var rlist = new List<RaldalinExtractOrder>();
            foreach (var item in list)
            {
                if (!_erpBillTypeMapper.ContainsKey(item.OrderTypeCode))
                {
                    continue;
                }
                // Each bill takes its items from the whole detail list by ErpOrderId, so every
                // bill scans all items.
                var itemList = itemLst.Where(p => p.ErpOrderId == item.ErpOrderId).ToList();
                if (itemList == null || !itemList.Any())
                {
                    continue;
                }
                item.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                item.OrderDetail.AddRange(itemList);
                // SetBillTypeInfo changes item before Copy, so the copy is taken after the bill
                // type is applied.
                BillExtractHelper.SetBillTypeInfo(item, _erpBillTypeMapper);
                var orderExt = item.Copy<RaldalinExtractOrder>();
                orderExt.ShopId = pageParam.shopId;
                // OrderState comes from the bill's RedWord value.
                orderExt.OrderState = item.RedWord;
                // OriginalInfo is the JSON of the bill including the OrderDetail just attached,
                // and UploadExtractOrder keeps the bill object itself.
                orderExt.OriginalInfo = item.GetJsonByObj();
                orderExt.UploadExtractOrder = item;
                rlist.Add(orderExt);
            }
            return rlist;
        }
    }
}
