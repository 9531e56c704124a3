/*
 * Pulls ERP stock documents for one shop through stored procedures in raldalin_sys_data and turns
 * them into extract-order models. GetSalesWarehousingReceiptList pages through two document kinds,
 * inbound then outbound, calling GetOrderIndexList once per page. Each call reads a page of
 * headers plus the total row count, then fetches the lines for those headers. GetSalesOrderList
 * joins lines to headers and uses the two code dictionaries to replace each header's type code
 * with the enum value and its description. The database name is resolved from the shop ID on the
 * first call and kept in the instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.ERP.Version.EVSALOR.Base
{
    public class ExtractOrder : global::RALDALIN.Client.Business.Sync.ERP.Interface.IExtractOrder
    {
        /// <summary>
        /// Set by the first GetSalesWarehousingReceiptList call; later calls reuse it whatever
        /// shopId they carry.
        /// </summary>
        private string _dbName;

        public override PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db, ExtractQueryPageParam pageParam)
        {
                if (string.IsNullOrEmpty(this._dbName))
                {
                    this._dbName = DataBaseHelper.GetFullDbName(pageParam.shopId.ToString());
                }


            PageResult<List<RaldalinExtractOrder>> result = new PageResult<List<RaldalinExtractOrder>>();

            List<RaldalinExtractOrder> returnList = new List<RaldalinExtractOrder>(); /*最终返回参数*/

            /*入库单*/
            pageParam.pageSize = 50; /*先获取获取表头*/
            // Inbound documents are read 50 headers per page until a page comes back with no headers or the
            // page index passes the reported page count.
            do
            {
                // The inbound pass starts at the caller's pageIndex, since only the outbound pass
                // resets it to 1.
                result = this.GetOrderIndexList(db, pageParam, "入库单"); /*最终返回参数，获取最终返回参数*/
                if (result == null || result.data == null || (result.data.Count <= 0 && result.pageCount <= 0))
                {
                    break;
                }
                returnList.AddRange(result.data);
                pageParam.pageIndex++;

                System.Threading.Thread.Sleep(10);
            } while (pageParam.pageIndex <= result.pageCount); /*当前页数大于总页数结束*/


            //出库单
            pageParam.pageIndex = 1;
            // Outbound pages keep the 50-row page size and the same stop rule: with a reported
            // page count of 3, pages 1 to 3 are read and the index ends at 4.
            do
            {
                result = this.GetOrderIndexList(db, pageParam, "出库单"); /*最终返回参数，获取最终返回参数*/
                if (result == null || result.data == null || (result.data.Count <= 0 && result.pageCount <= 0))
                {
                    break;
                }
                returnList.AddRange(result.data);
                pageParam.pageIndex++; /*当前页数大于总页数结束*/

                System.Threading.Thread.Sleep(10);
            } while (pageParam.pageIndex <= result.pageCount);


            /*合并*/
            result.data = returnList;
            // The merged result is the last page call's object, reporting all collected orders as
            // one page, so rowCount counts orders kept rather than the procedures' totals.
            result.rowCount = returnList.Count();
            result.pageCount = 1;


            pageParam.pageIndex = 251;

            return result;
        }

        /// <summary>
        /// 单据提取
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        private PageResult<List<RaldalinExtractOrder>> GetOrderIndexList(IDataBase db, ExtractQueryPageParam pageParam, string bsType)
        {
            // pageCount and rowCount start at 0, so a read with no headers returns a result that
            // ends the caller's paging loop.
            PageResult<List<RaldalinExtractOrder>> result = new PageResult<List<RaldalinExtractOrder>>()
            {
                pageSize = pageParam.pageSize, /*几条*/
                pageCount = 0, /*pageSize=0是为了，错误时候返回对象和集合不一样*/
                rowCount = 0
            };

            string orderNo = null, BeginTime = null,
              EndTime = null;


            // dicWhere must not be null; a missing key leaves its value null, and those nulls are
            // passed on as the time parameters.
            pageParam.dicWhere.TryGetValue("orderNo", out orderNo);

            pageParam.dicWhere.TryGetValue("BeginTime", out BeginTime);

            pageParam.dicWhere.TryGetValue("EndTime", out EndTime);

            db.AddInParam("dbname", this._dbName);

            db.AddInParam("shopId", pageParam.shopId);

            db.AddInParam("bsType", bsType);

            db.AddInParam("sTime", BeginTime);

            db.AddInParam("eTime", EndTime);

            //分页查询
            db.AddInParam("pageIndex", pageParam.pageIndex);

            db.AddInParam("pageSize", pageParam.pageSize);

            // isRedo picks the redo variant of the header procedure; both get the same parameters,
            // and their output is read as table 0 of headers and table 1 whose first cell is the
            // total row count.
            DataSet DS = db.GetDataSetByProc(pageParam.isRedo ? "raldalin_sys_data..RALDALIN_Extract_OrderIndexList_redo" : "raldalin_sys_data..RALDALIN_Extract_OrderIndexList");


            #region 判断 存储过程记录是否为空值
            //判断 存储过程记录是否为空值
            if (DS == null || DS.Tables == null || DS.Tables[0].Rows.Count == 0)
            {
                return result;
            }
            #endregion

            /*获取表头Models*/
            List<RaldalinUploadExtractOrder> batchOrderList = DS.Tables[0].ToEntitiyList<RaldalinUploadExtractOrder>();
            /*拼接明细的查询条件*/
            IEnumerable<string> orderState = batchOrderList.Select(p => p.ErpOrderNo).Distinct();
            // The line procedure is given dbname and bsType again, plus the distinct header order
            // numbers joined by ToJoinSqlString.
            db.AddInParam("dbname", this._dbName);
            db.AddInParam("bsType", bsType);
            db.AddInParam("ErpOrderNo", orderState.ToJoinSqlString<string>());
            /*获取表体记录*/
            DataTable details = db.GetDataTableByProc("raldalin_sys_data..RALDALIN_Extract_OrderItemList");
            //判断 存储过程记录是否为空值
            if (details == null || details.Rows.Count == 0)
            {
                // A page whose headers have no lines returns no orders but keeps the page count, so
                // paging goes on.
                result.data = new List<RaldalinExtractOrder>();
                result.rowCount = DS.Tables[1].Rows[0][0].ToInt32IfNull(0);
                result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize);
                return result;
            }

            List<RaldalinUploadExtractOrderItem> batchSubOrderList = details.ToEntitiyList<RaldalinUploadExtractOrderItem>();

            /*返回记录最终返回参数*/
            List<RaldalinExtractOrder> returnList = GetSalesOrderList(db, pageParam.shopId, bsType, batchOrderList, batchSubOrderList);

            result.data = returnList;
            // The total comes from the first cell of table 1, with null counting as 0, and
            // pageHelper turns it into a page count using this request's page size.
            result.rowCount = DS.Tables[1].Rows[0][0].ToInt32IfNull(0);
            result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize);

            return result;
        }

        /// <summary>
        /// Maps each ERP document type code to an upload order type; GetSalesOrderList indexes it
        /// directly, so a header whose code is not listed here throws KeyNotFoundException.
        /// </summary>
        private Dictionary<string, EnumUpOrderType> orderTypeEnumDic = new Dictionary<string, EnumUpOrderType>(){
     //出库
      {  "POUT",     EnumUpOrderType.Sale },//销售出库
      {  "BRNO",     EnumUpOrderType.StockTransferOut },//调拨出库
      {  "QTCKD",     EnumUpOrderType.OutStock },//其它出库单
     //退货
      {  "WCKA",     EnumUpOrderType.SaleReturn },//销售退货
     //进货
      {  "PRNI",     EnumUpOrderType.Purchase },//采购入库
     //调拨
      {  "BWIN",     EnumUpOrderType.StockTransfer },//调拨入库
     //入库
      {  "QTRKD",     EnumUpOrderType.InStock },//其它入库单
     //配送
      {  "PLOS",     EnumUpOrderType.DeliveryNoteOut}   //配送出库
        
        };

        //获取订单通知状态列表       
        private Dictionary<string, string> orderTypeEnumDes = new Dictionary<string, string>(){
          //出库
      {  "POUT", EnumUpOrderType.Sale.ToDescription()},//销售出库
      {  "BRNO", EnumUpOrderType.StockTransferOut.ToDescription()},//调拨出库
      {  "QTCKD", EnumUpOrderType.OutStock.ToDescription()},//其它出库单
     //退货
      {  "WCKA", EnumUpOrderType.SaleReturn.ToDescription()},//销售退货
     //进货
      {  "PRNI", EnumUpOrderType.Purchase.ToDescription() },//采购入库
     //调拨
      {  "BWIN", EnumUpOrderType.StockTransfer.ToDescription()},//调拨入库
     //入库
      {  "QTRKD", EnumUpOrderType.InStock.ToDescription()},//其它入库单
     //配送
      {  "PLOS", EnumUpOrderType.DeliveryNoteOut.ToDescription()}   //配送出库
        
        };


        /// <summary>
        /// 获取销售单明细及子表记录
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="list"></param>
        /// <param name="detailsList"></param>
        /// <returns></returns>
        protected virtual List<RaldalinExtractOrder> GetSalesOrderList(IDataBase db, int shopId
            , string bsType
            , List<RaldalinUploadExtractOrder> list, List<RaldalinUploadExtractOrderItem> detailsList)
        {
            List<RaldalinExtractOrder> resultList = new List<RaldalinExtractOrder>();
            foreach (RaldalinUploadExtractOrder item in list)
            {
                // The header itself is changed: OrderTypeCode becomes the enum's integer as text
                // and OrderType its description, so the same header list must not be passed
                // through twice, as the new code is no longer a key.
                string noticeStatus = ((int)this.orderTypeEnumDic[item.OrderTypeCode]).ToString();
                string noticeStatusName = this.orderTypeEnumDes[item.OrderTypeCode];
                item.OrderTypeCode = noticeStatus;
                item.OrderType = noticeStatusName;
                // Lines are matched by ErpOrderId; a header with no matching lines is left out of
                // the result entirely.
                List<RaldalinUploadExtractOrderItem> subList = detailsList.Where(p => p.ErpOrderId == item.ErpOrderId).ToList();
                if (subList != null && subList.Any())
                {
                    item.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                    item.OrderDetail.AddRange(subList);
                    RaldalinExtractOrder searchOrder = item.Copy<RaldalinExtractOrder>();
                    searchOrder.ShopId = shopId;
                    searchOrder.OrderState = item.RedWord;
                    #region 填充销售单信息

                    // OrderItems is the total quantity of the header's lines, e.g. lines of 2 and
                    // 3 give 5; it is set on the header after the copy is taken, and the header is
                    // serialized into OriginalInfo afterwards.
                    item.OrderItems = item.OrderDetail.Sum(p => p.Qty);
                    #endregion
                    searchOrder.OriginalInfo = item.GetJsonByObj();
                    searchOrder.UploadExtractOrder = item;
                    resultList.Add(searchOrder);
                }

            }
            return resultList;
        }
    }
}
