/*
 * Pulls in-and-out stock documents for five ERP order type codes through stored procedures and
 * turns them into RaldalinExtractOrder records. GetSalesWarehousingReceiptList walks each code
 * page by page by calling GetOrderIndexList. That method fetches one page of headers, then their
 * detail lines in a second call, and hands both to GetSalesOrderList to join and total them. The
 * database name is resolved once per instance and reused by both procedure calls. Everything
 * collected is returned to the caller as a single page.
 */
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YYU8.V101
{
    /// <summary>
    /// 抽取订单
    /// </summary>
    public class ExtractOrder : Interface.IExtractOrder
    {
        //订单类型
        protected Dictionary<string, EnumUpOrderType> NeedQueryDicOrderType = new Dictionary<string, EnumUpOrderType>
        {
                {"01",EnumUpOrderType.销售出库 },
                {"08", EnumUpOrderType.调整入库},
                {"09",EnumUpOrderType.调整出库 },
                {"32",EnumUpOrderType.采购入库 },
                {"18",EnumUpOrderType.送货单 },
        };

        /// <summary>
        /// Gives the description for each enum value, read after a code has been mapped through
        /// NeedQueryDicOrderType; both dictionaries must cover the same five types for the lookups
        /// in GetSalesOrderList to succeed.
        /// </summary>
        protected Dictionary<EnumUpOrderType, string> NeedQueryDicOrderTypeDes = new Dictionary<EnumUpOrderType, string>
        {
                {EnumUpOrderType.销售出库, EnumUpOrderType.销售出库.ToDescription()},
                {EnumUpOrderType.调整入库, EnumUpOrderType.调整入库.ToDescription()},
                {EnumUpOrderType.调整出库, EnumUpOrderType.调整出库.ToDescription()},
                {EnumUpOrderType.采购入库, EnumUpOrderType.采购入库.ToDescription()},
                {EnumUpOrderType.送货单, EnumUpOrderType.送货单.ToDescription()},
        };

        /// <summary>
        /// Full database name, filled on the first GetSalesWarehousingReceiptList call from that
        /// call's shopId and kept for later calls on the same instance.
        /// </summary>
        private string _dbName;


        /// <summary>
        /// 获取出入库单据列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db,
            Model.QueryParam.ExtractQueryPageParam pageParam)
        {
            if (string.IsNullOrEmpty(_dbName))
            {
                _dbName = DataBaseHelper.GetFullDbName(pageParam.shopId.ToString());
            }
            PageResult<List<RaldalinExtractOrder>> result = new PageResult<List<RaldalinExtractOrder>>();
            var orderList = new List<RaldalinExtractOrder>();

            // The page size is fixed at 50 whatever the caller passed, and pageParam is changed in
            // place, so the caller sees the new values.
            pageParam.pageSize = 50;//设置页面显示条数
            foreach (var type in this.NeedQueryDicOrderType)
            {
                // Each type starts again from page 1; if the first call reports pageCount 3, pages
                // 1 to 3 are read and the loop stops when pageIndex reaches 4.
                pageParam.pageIndex = 1;
                do
                {
                    result = this.GetOrderIndexList(db, pageParam, type.Key);
                    // A failed page or one with no headers ends this type's loop; a page whose orders
                    // all lack detail lines keeps the page count, so paging goes on.
                    if (result == null || result.data == null || (result.data.Count <= 0 && result.pageCount <= 0)) break;
                    orderList.AddRange(result.data);
                    pageParam.pageIndex++;
                    Thread.Sleep(10);
                } while (pageParam.pageIndex <= result.pageCount);
            }
            // The orders gathered from all types replace the last page's data, so the caller gets
            // one page holding every order.
            result.data = orderList;
            result.rowCount = orderList.Count();
            result.pageCount = 1;
            pageParam.pageIndex = 251;
            return result;
        }

        /// <summary>
        ///     获取出入库单据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <param name="bsType"></param>
        /// <returns></returns>
        private PageResult<List<RaldalinExtractOrder>> GetOrderIndexList(IDataBase db, Model.QueryParam.ExtractQueryPageParam pageParam, string bsType)
        {
            // Data starts out null and the counts at zero; returning this object unchanged makes
            // the caller end paging for this type.
            var result = new PageResult<List<RaldalinExtractOrder>>
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,
                rowCount = 0

            };

            string orderNo;
            string sTime;
            string eTime;
            // Missing keys leave the strings null.
            pageParam.dicWhere.TryGetValue("orderNo", out orderNo);
            pageParam.dicWhere.TryGetValue("BeginTime", out sTime);
            pageParam.dicWhere.TryGetValue("EndTime", out eTime);

            // Parameters are added right before each procedure call; the detail call below adds
            // its own set again.
            db.AddInParam("dbname", _dbName);
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("bsType", bsType);
            db.AddInParam("sTime", sTime);
            db.AddInParam("eTime", eTime);

            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);
            // isRedo switches to the _redo variant of the header procedure; either one must return
            // headers in table 0 and the total row count in table 1.
            var ds = db.GetDataSetByProc(pageParam.isRedo ? "raldalin_sys_data..RALDALIN_Extract_OrderIndexList_redo" : "raldalin_sys_data..RALDALIN_Extract_OrderIndexList");

            if (ds == null || ds.Tables == null || ds.Tables[0].Rows.Count == 0) return result;

            var list = ds.Tables[0].ToEntitiyList<RaldalinUploadExtractOrder>();

            // Distinct order ids are joined with commas, for example A1,A2, so every detail line
            // for the page comes back from one procedure call.
            var keys = list.Select(p => p.ErpOrderId).Distinct();

            db.AddInParam("dbname", _dbName);
            db.AddInParam("bsType", bsType);
            db.AddInParam("ErpOrderId", string.Join(",", keys));

            var dt = db.GetDataTableByProc("raldalin_sys_data..RALDALIN_Extract_OrderIndexDetailList");

            // Orders are dropped when no details come back, but the row count from table 1 still
            // gives the page count.
            if (dt == null || dt.Rows.Count == 0)
            {
                result.data = new List<RaldalinExtractOrder>();
                result.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
                result.pageCount = result.rowCount.getPageCount(result.pageSize);
                return result;
            }

            var detailsList = dt.ToEntitiyList<RaldalinUploadExtractOrderItem>();
            var orderList = this.GetSalesOrderList(db, pageParam.shopId, bsType, list, detailsList);

            result.data = orderList;
            // Table 1, first cell, holds the total header count for this type across all pages,
            // not only this page's count.
            result.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            result.pageCount = result.rowCount.getPageCount(result.pageSize);
            return result;
        }

        /// <summary>
        /// Joins each header with its detail lines and maps it to a RaldalinExtractOrder; headers
        /// with no matching lines are left out. It is virtual, so a derived class can change the
        /// mapping.
        /// </summary>
        protected virtual List<RaldalinExtractOrder> GetSalesOrderList(IDataBase db, int shopId, string bsType, List<RaldalinUploadExtractOrder> list, List<RaldalinUploadExtractOrderItem> detailsList)
        {
            var orderList = new List<RaldalinExtractOrder>();
            foreach (var item in list)
            {
                var itemlist = detailsList.Where(p => p.ErpOrderId == item.ErpOrderId).ToList();
                if (itemlist != null && itemlist.Any())
                {
                    item.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                    // The ERP code, such as 32, is swapped for the enum's number and description;
                    // a code missing from the map makes the indexer throw.
                    var tempType = this.NeedQueryDicOrderType[item.OrderTypeCode];
                    item.OrderTypeCode = ((int)tempType).ToString(); //更换CODE
                    item.OrderType = this.NeedQueryDicOrderTypeDes[tempType]; //更换订单类型说明
                    item.OrderDetail.AddRange(itemlist);
                    // Totals are summed from the lines: trade total and order total both take
                    // Money, preferential total takes DisMoney and tax total takes TaxMoney. Lines
                    // with Money 10 and 15 give 25 for both totals.
                    item.OrderTradeTotal = item.OrderTotal = item.OrderDetail.Sum(p => p.Money);
                    item.OrderPreferentialTotal = item.OrderDetail.Sum(p => p.DisMoney);
                    item.OrderTaxTotal = item.OrderDetail.Sum(p => p.TaxMoney);

                    var sale = item.Copy<RaldalinExtractOrder>();
                    sale.ShopId = shopId;
                    sale.OrderState = item.RedWord;
                    // OrderItems is set on item only after the copy is made, so it appears in the
                    // OriginalInfo JSON and on UploadExtractOrder.
                    item.OrderItems = item.OrderDetail.Sum(p => p.Qty);
                    sale.OriginalInfo = item.GetJsonByObj();
                    sale.UploadExtractOrder = item;
                    orderList.Add(sale);
                }
            }
            return orderList;
        }
    }
}
