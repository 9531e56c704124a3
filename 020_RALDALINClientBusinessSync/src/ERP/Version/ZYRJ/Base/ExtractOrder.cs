/*
 * Pulls ERP bills for a shop through stored procedures in raldalin_sys_data and turns them into
 * platform extract orders. The public method pages through purchase orders, purchase returns,
 * sales orders and sales returns in that order. Each page call runs a header procedure, then an
 * item procedure for that page's ERP order numbers, then attaches items to their headers. The
 * resolved database name is cached on the instance. The caller's pageParam is changed in place:
 * its page size, and its page index, which is left at 251.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Msg.Push;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.ZYRJ.Base
{
    /// <summary>
    /// 提取原始入库订单
    /// </summary>
    public class ExtractOrder : IExtractOrder
    {
        /// <summary>
        /// Full database name resolved from the shopId of the first call, then reused by every
        /// later call on this instance, whatever shop that call names.
        /// </summary>
        private string _dbName;

        /// <summary>
        /// 获取入库单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            if (string.IsNullOrEmpty(_dbName))
            {
                _dbName = MyDBHelper.DataBaseHelper.GetFullDbName(pageParam.shopId.ToString());
            }

            PageResult<List<RaldalinExtractOrder>> result = new PageResult<List<RaldalinExtractOrder>>();
            List<RaldalinExtractOrder> data = new List<RaldalinExtractOrder>();
            List<RaldalinExtractOrder> odList = new List<RaldalinExtractOrder>();

            // The caller's page size is overridden, so every procedure call fetches 50 headers per
            // page.
            pageParam.pageSize = 50;

            // Each bill type is paged until a page with no headers comes back or the page index passes the
            // page count reported by the last call. Results from all four types are gathered into
            // one list.
            do
            {
                result = GetOrderIndexList(db, pageParam, "采购单");
                // An empty page whose reported page count is still positive does not stop the
                // loop; nothing is added and the next index is tried.
                if (result == null || result.data == null || (result.data.Count <= 0 && result.pageCount <= 0))
                {
                    break;
                }
                data.AddRange(result.data);
                pageParam.pageIndex++;
                System.Threading.Thread.Sleep(10);
            } while (pageParam.pageIndex <= result.pageCount);

            // Each following bill type restarts at page one; without this reset it would start at
            // the index where the previous type stopped.
            pageParam.pageIndex = 1;
            do
            {
                result = GetOrderIndexList(db, pageParam, "采购退货单");
                if (result == null || result.data == null || (result.data.Count <= 0 && result.pageCount <= 0))
                {
                    break;
                }
                data.AddRange(result.data);
                pageParam.pageIndex++;
                System.Threading.Thread.Sleep(10);
            } while (pageParam.pageIndex <= result.pageCount);

            pageParam.pageIndex = 1;
            do
            {
                result = GetOrderIndexList(db, pageParam, "销售单");
                if (result == null || result.data == null || (result.data.Count <= 0 && result.pageCount <= 0))
                {
                    break;
                }
                data.AddRange(result.data);
                pageParam.pageIndex++;
                System.Threading.Thread.Sleep(10);
            } while (pageParam.pageIndex <= result.pageCount);

            pageParam.pageIndex = 1;
            do
            {
                result = GetOrderIndexList(db, pageParam, "销售退货单");
                if (result == null || result.data == null || (result.data.Count <= 0 && result.pageCount <= 0))
                {
                    break;
                }
                data.AddRange(result.data);
                pageParam.pageIndex++;
                System.Threading.Thread.Sleep(10);
            } while (pageParam.pageIndex <= result.pageCount);


            // The page object from the last call is reused as the container, and rowCount becomes
            // the number of orders collected across all four types.
            result.data = data;
            result.rowCount = data.Count();

            // The combined list is reported as one page, and the shared pageParam is left with
            // index 251.
            result.pageCount = 1;
            pageParam.pageIndex = 251;
            return result;
        }

        /// <summary>
        /// 提取单据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <param name="bsType">单据类型</param>
        /// <returns></returns>
        private PageResult<List<RaldalinExtractOrder>> GetOrderIndexList(IDataBase db, ExtractQueryPageParam pageParam, string bsType)
        {

            // These defaults are returned when the header procedure finds nothing: zero rows and
            // zero pages.
            PageResult<List<RaldalinExtractOrder>> result = new PageResult<List<RaldalinExtractOrder>>() { pageSize = pageParam.pageSize, pageCount = 0, rowCount = 0 };

            string orderNo = null, beginTime = null, endTime = null;

            pageParam.dicWhere.TryGetValue("orderNo", out orderNo);
            // Keys missing from dicWhere leave the times null, and they are passed to the
            // procedure as null.
            pageParam.dicWhere.TryGetValue("BeginTime", out beginTime);
            pageParam.dicWhere.TryGetValue("EndTime", out endTime);

            db.AddInParam("dbname", _dbName);
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("bsType", bsType);
            db.AddInParam("sTime", beginTime);
            db.AddInParam("eTime", endTime);

            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);

            // The isRedo flag selects the _redo variant of the header procedure; the item
            // procedure has no such variant.
            DataSet ds = db.GetDataSetByProc(pageParam.isRedo ? "raldalin_sys_data..RALDALIN_Extract_OrderIndexList_redo" : "raldalin_sys_data..RALDALIN_Extract_OrderIndexList");
            // Table 0 holds the header rows, and the first cell of table 1 holds the total header
            // count used for paging.
            if (ds == null || ds.Tables == null || ds.Tables[0].Rows.Count == 0)
            {
                return result;
            }
            var orderIndexList = ds.Tables[0].ToEntitiyList<RaldalinUploadExtractOrder>();
            // The distinct ERP order numbers of the page are joined into one string, so a single
            // item call covers the whole page.
            var orderNos = orderIndexList.Select(p => p.ErpOrderNo).Distinct();

            // dbname and bsType are added again before the second procedure call.
            db.AddInParam("dbname", _dbName);
            db.AddInParam("bsType", bsType);
            db.AddInParam("ErpOrderNo", orderNos.ToJoinSqlString());
            DataTable dt = db.GetDataTableByProc("raldalin_sys_data..RALDALIN_Extract_OrderItemList");

            // When no items come back, the page carries no orders but keeps the header total, so
            // the caller's paging still advances.
            if (dt == null || dt.Rows.Count == 0)
            {
                result.data = new List<RaldalinExtractOrder>();
                result.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
                result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize);
                return result;
            }
            var detailsList = dt.ToEntitiyList<RaldalinUploadExtractOrderItem>();

            ///组装平台订单格式
            List<RaldalinExtractOrder> odList = GetSalesOrderList(db, pageParam.shopId, bsType, orderIndexList, detailsList);

            result.data = odList;
            result.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize);

            return result;
        }


        /// <summary>
        /// Only headers with at least one matching item become orders; headers without items are
        /// dropped. It is virtual so a subclass can assemble orders differently.
        /// </summary>
        protected virtual List<RaldalinExtractOrder> GetSalesOrderList(IDataBase db, int shopId, string bsType, List<RaldalinUploadExtractOrder> list, List<RaldalinUploadExtractOrderItem> detailsList)
        {
            List<RaldalinExtractOrder> orderList = new List<RaldalinExtractOrder>();
            foreach (var item in list)
            {
                // Items are matched to headers by ErpOrderId, although they were fetched by
                // ErpOrderNo.
                var details = detailsList.Where(p => p.ErpOrderId == item.ErpOrderId).ToList();
                if (details != null && details.Any())
                {
                    item.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                    item.OrderDetail.AddRange(details);


                    // OrderItems is set on item after od is copied from it but before OriginalInfo
                    // is serialized, so the stored JSON includes the summed item quantity.
                    var od = item.Copy<RaldalinExtractOrder>();
                    od.ShopId = shopId;
                    // The header's RedWord value becomes the order state.
                    od.OrderState = item.RedWord;
                    item.OrderItems = item.OrderDetail.Sum(p => p.Qty);
                    od.OriginalInfo = item.GetJsonByObj();
                    od.UploadExtractOrder = item;
                    orderList.Add(od);
                }
            }
            return orderList;
        }
    }
}
