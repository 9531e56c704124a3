/*
 * Gathers stock-bill headers and their detail lines from stored procedures and turns them into
 * extract orders for upload. GetSalesWarehousingReceiptList runs GetOrderListByType for each of
 * six business types in turn, and each run pages through GetOrderList until a page comes back
 * empty or the reported page count is passed. GetOrderList loads one page of headers, then the
 * detail lines for those headers, and hands both to GetSalesOrderList or GetBuyOrderList by type.
 * All calls share one ExtractQueryPageParam, so its pageIndex is advanced and reset between the
 * types.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V120
{
    public class ExtractOrder : IExtractOrder
    {

        #region 重写基类

        public override PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            PageResult<List<RaldalinExtractOrder>> resultPage = new PageResult<List<RaldalinExtractOrder>>();
            List<RaldalinExtractOrder> list = new List<RaldalinExtractOrder>();

            //一次查询便利
            List<RaldalinExtractOrder> listChange = new List<RaldalinExtractOrder>();

            // The caller's page size is overridden, so every procedure call below asks for 100
            // headers per page.
            pageParam.pageSize = 100;

            //调拨单
            GetOrderListByType(db, pageParam, 65, ref list);

            // GetOrderListByType leaves the shared pageIndex one past its last page, so it is set
            // back to 1 before each later type; the first type starts from whatever index the
            // caller passed in.
            pageParam.pageIndex = 1;
            GetOrderListByType(db, pageParam, 66, ref list);

            pageParam.pageIndex = 1;
            //采购单
            GetOrderListByType(db, pageParam, 1, ref list);

            pageParam.pageIndex = 1;
            //退货单
            GetOrderListByType(db, pageParam, 2, ref list);

            pageParam.pageIndex = 1;
            //销售单
            GetOrderListByType(db, pageParam, 30, ref list);

            pageParam.pageIndex = 1;
            //零售单
            GetOrderListByType(db, pageParam, 17, ref list);

            resultPage.data = list;
            // Everything gathered is returned as one page, so rowCount is the combined count of
            // all six types and pageCount is 1.
            resultPage.rowCount = list.Count();
            resultPage.pageCount = 1;
            // The caller's parameter object is left with pageIndex 251, not the index the last
            // loop stopped at.
            pageParam.pageIndex = 251;//修复成正常，下次不执行该功能
            return resultPage;
        }
        public void GetOrderListByType(IDataBase db, ExtractQueryPageParam pageParam, int type, ref List<RaldalinExtractOrder> list)
        {
            // Fetches pages of one type starting at pageParam.pageIndex and appends them to list,
            // pausing 10 ms between pages. If a page reports pageCount 3, pages 1, 2 and 3 are
            // read, then pageIndex 4 ends the loop; a null or empty page ends it at once.
            PageResult<List<RaldalinExtractOrder>> page = new PageResult<List<RaldalinExtractOrder>>();
            do
            {
                page = GetOrderList(db, pageParam, type);
                if (page != null && page.data != null && page.data.Count > 0)
                {
                    list.AddRange(page.data);
                    pageParam.pageIndex += 1;
                    Thread.Sleep(10);
                }
                else { break; }
            } while (pageParam.pageIndex <= page.pageCount);

        }

        public virtual PageResult<List<RaldalinExtractOrder>> GetOrderList(IDataBase db, ExtractQueryPageParam pageParam, int businesstype)
        {
            // An empty result carries pageCount 0, so callers looping on pageCount stop when
            // nothing matches.
            var result = new PageResult<List<RaldalinExtractOrder>> { pageSize = pageParam.pageSize, pageCount = 0, rowCount = 0 };

            string orderNo = null, minlastdate = null, maxlastdate = null;

            string dbName = WebConfigHelper.GetappSettings(pageParam.shopId.ToString(), "dbname");

            // Filters missing from dicWhere leave their variable null, and null is passed to the
            // procedure for that filter.
            pageParam.dicWhere.TryGetValue("orderNo", out orderNo);
            pageParam.dicWhere.TryGetValue("BeginTime", out minlastdate);
            pageParam.dicWhere.TryGetValue("EndTime", out maxlastdate);

            db.AddInParam("dbName", dbName);
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("businesstype", businesstype);
            db.AddInParam("beginTime", minlastdate);
            db.AddInParam("endTime", maxlastdate);
            db.AddInParam("orderNo", orderNo);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);

            //主表      
            string proc = "raldalin_sys_data..RALDALIN_Extract_OrderIndexList";
            // The redo flag switches to the _redo variant of the header procedure with the same
            // parameters.
            if (pageParam.isRedo)
                proc = "raldalin_sys_data..RALDALIN_Extract_OrderIndexList_redo";//修复
            DataSet ds = db.GetDataSetByProc(proc);
            // Table 0 holds the header rows and table 1 the total row count read below.
            if (ds == null || ds.Tables == null || ds.Tables[0].Rows.Count == 0)
            {
                return result;
            }

            //主表记录
            var orderbaseList = ds.Tables[0].ToEntitiyList<RaldalinUploadExtractOrder>();

            //查询明细
            db.AddInParam("businesstype", businesstype);
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("dbName", dbName);
            // Detail lines are requested for the distinct ERP order ids on this header page only.
            var orderNos = orderbaseList.Select(p => p.ErpOrderId).Distinct();
            db.AddInParam("orderNos", orderNos.ToJoinSqlString());

            //明细表
            DataTable detailDt = new DataTable();
            // For transfer types 65 and 66, when the first detail query returns fewer rows than
            // there are headers, the detail procedure is run again keyed by ErpOrderNo, and that
            // table replaces the first one. A null first table skips the retry.
            if (businesstype == 65 || businesstype == 66)
            {
                detailDt = db.GetDataTableByProc("raldalin_sys_data..RALDALIN_Extract_OrderDetailList");
                if (detailDt != null && detailDt.Rows.Count < orderbaseList.Count)
                {
                    //查库一
                    saleJugeQuery(db, pageParam, businesstype, dbName, orderbaseList, out orderNos, out detailDt);
                }
            }
            else
                detailDt = db.GetDataTableByProc("raldalin_sys_data..RALDALIN_Extract_OrderDetailList");

            // Headers without any detail table give an empty result, even though headers were
            // found.
            if (detailDt == null || detailDt.Rows.Count == 0) return result;

            var detailsList = detailDt.ToEntitiyList<RaldalinUploadExtractOrderItem>();


            List<RaldalinExtractOrder> resultList = new List<RaldalinExtractOrder>();

            switch (businesstype)
            {

                case 17://cjOrderType_lsd 零售单
                case 30://cjOrderType_xsd 销售单
                case 33://cjOrderType_xsthd 销售退货单
                case 65://cjOrderType_dbcrhd 调拨出入合订单	这里的合订单已经分开了
                case 66://cjOrderType_dbbg 直接调拨变更单-调拨入
                    // Retail, sales, sales-return and both transfer types share the sales mapping;
                    // purchase and purchase-return use the buy mapping, which also totals amounts.
                    // Any other type leaves data as an empty list while rowCount still comes from
                    // table 1.
                    resultList = GetSalesOrderList(db, pageParam.shopId, businesstype, orderbaseList, detailsList);
                    break;

                case 1://cjOrderType_cgd 采购单
                case 2://cjOrderType_cgthd 采购退货单
                    resultList = GetBuyOrderList(db, pageParam.shopId, businesstype, orderbaseList, detailsList);
                    break;
                default:
                    break;
            }

            result.data = resultList;
            // rowCount is the procedure's total across all pages, not the number of orders mapped
            // on this page.
            result.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull();
            result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize);

            return result;
        }
        /// <summary>
        /// 销售单（采购单 不会超过10条）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <param name="businesstype"></param>
        /// <param name="dbName"></param>
        /// <param name="list"></param>
        /// <param name="orderNos"></param>
        /// <param name="detailDt"></param>
        private static void saleJugeQuery(IDataBase db, ExtractQueryPageParam pageParam,
            int businesstype,
            string dbName, List<RaldalinUploadExtractOrder> list,
            out IEnumerable<string> orderNos, out DataTable detailDt)
        {
            // Same detail procedure and parameters as the first query, except that orderNos is
            // built from ErpOrderNo and returned through the out parameter.
            db.AddInParam("businesstype", businesstype);
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("dbName", dbName);
            orderNos = list.Select(p => p.ErpOrderNo).Distinct();
            db.AddInParam("orderNos", orderNos.ToJoinSqlString());
            detailDt = db.GetDataTableByProc("raldalin_sys_data..RALDALIN_Extract_OrderDetailList");
        }
        /// <summary>
        /// 获取销售订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="businesstype"></param>
        /// <param name="list"></param>
        /// <param name="detailsList"></param>
        /// <returns></returns>
        protected virtual List<RaldalinExtractOrder> GetSalesOrderList(IDataBase db, int shopId, int businesstype,
                    List<RaldalinUploadExtractOrder> list, List<RaldalinUploadExtractOrderItem> detailsList)
        {
            // Joins headers to details on ErpOrderId. Headers A and B with detail lines for A, A
            // and C give one order A with two lines; B is dropped and the C line is ignored.
            List<RaldalinExtractOrder> resultList = new List<RaldalinExtractOrder>();
            foreach (var item in list)
            {
                var swOrderDetail = detailsList.Where(p => p.ErpOrderId == item.ErpOrderId).ToList();
                if (swOrderDetail != null && swOrderDetail.Any())
                {

                    item.OrderDetail = new List<RaldalinUploadExtractOrderItem>();

                    // The helper maps the numeric business type, as a string, to the upload code
                    // and name.
                    item.OrderTypeCode = JalveVanOrderIndexHelper.UpOrderCode(businesstype.ToString());
                    item.OrderType = JalveVanOrderIndexHelper.UpOrderName(businesstype.ToString());

                    item.OrderDetail.AddRange(swOrderDetail);

                    var orderbase = item.Copy<RaldalinExtractOrder>();
                    orderbase.ShopId = shopId;
                    orderbase.OrderState = item.RedWord;
                    // OrderItems is summed after the copy is taken; OriginalInfo is serialized
                    // afterwards, so its JSON includes the quantity total.
                    item.OrderItems = item.OrderDetail.Sum(p => p.Qty);
                    orderbase.OriginalInfo = item.GetJsonByObj();
                    orderbase.UploadExtractOrder = item;

                    resultList.Add(orderbase);
                }
            }

            return resultList;
        }

        /// <summary>
        /// 获取购买订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="businesstype"></param>
        /// <param name="list"></param>
        /// <param name="detailsList"></param>
        /// <returns></returns>
        protected virtual List<RaldalinExtractOrder> GetBuyOrderList(IDataBase db, int shopId, int businesstype,
                    List<RaldalinUploadExtractOrder> list, List<RaldalinUploadExtractOrderItem> detailsList)
        {
            // Same join and mapping as GetSalesOrderList, plus purchase amount totals.
            List<RaldalinExtractOrder> resultList = new List<RaldalinExtractOrder>();
            foreach (var item in list)
            {
                var swOrderDetail = detailsList.Where(p => p.ErpOrderId == item.ErpOrderId).ToList();
                if (swOrderDetail != null && swOrderDetail.Any())
                {

                    item.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                    item.OrderTypeCode = JalveVanOrderIndexHelper.UpOrderCode(businesstype.ToString());
                    item.OrderType = JalveVanOrderIndexHelper.UpOrderName(businesstype.ToString());
                    item.OrderDetail.AddRange(swOrderDetail);

                    var orderbase = item.Copy<RaldalinExtractOrder>();
                    orderbase.ShopId = shopId;
                    orderbase.OrderState = item.RedWord;
                    item.OrderItems = item.OrderDetail.Sum(p => p.Qty);
                    // Header totals come from the lines: Money into OrderTradeTotal, DisMoney into
                    // OrderTotal, TaxMoney into OrderTaxTotal. Lines with Money 10 and 15 give an
                    // OrderTradeTotal of 25.
                    item.OrderTradeTotal = item.OrderDetail.Sum(p => p.Money);
                    item.OrderTotal = item.OrderDetail.Sum(p => p.DisMoney);
                    item.OrderTaxTotal = item.OrderDetail.Sum(p => p.TaxMoney);
                    orderbase.OriginalInfo = item.GetJsonByObj();
                    orderbase.UploadExtractOrder = item;

                    resultList.Add(orderbase);
                }
            }

            return resultList;
        }

        public override bool IsSupportByPtypeCategory() { return true; }
        #endregion
    }
}
