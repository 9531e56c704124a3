/*
 * Pulls sales bills from the ERP's BILL and BILLDETAIL tables page by page and shapes them into
 * RaldalinExtractOrder records for one shop. GetSalesWarehousingReceiptList builds a header page
 * query and a count query from the same filters, then a detail query for the header ids it got
 * back, and attaches each header's lines to it. Unless isRedo is set, it picks up only bills that
 * are absent from QCTEXTRACTORDER for the shop or recorded there with IsSync -1.
 * GetDeleteOrderInfo works the other way and lists recorded orders whose bill no longer exists
 * with status 1 or 2.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QSZG.Base
{
    public class ExtractOrder : IExtractOrder
    {
        /// <summary>
        /// 返回销售订单 首页SQL
        /// </summary>
        /// <param name="pageParam"></param>
        /// <param name="orderNo"></param>
        /// <returns></returns>
        private string GennerOrderIndexSql(ExtractQueryPageParam pageParam, string orderNo, string qcttxtractOrderTableName)
        {
            // Builds the row-limit clause from the 1-based pageIndex: pageSize 50 and pageIndex 3
            // give FIRST 50 SKIP 100, which is rows 101 to 150 of the ordered result.
            string skipNum = string.Format(" FIRST {0} SKIP {1}", pageParam.pageSize, (pageParam.pageIndex - 1) * pageParam.pageSize);
            // Red-word bills (SPECIAL_ID set) report the code of the bill they point at as
            // ErpOrderNo and RedWord 'T'. Other bills report their own CODE_ and 'F'. The date
            // window is checked on POSTDATE, falling back to MD_, and the same expression becomes
            // BillUpdateTime. The tracking-table join is limited to @shopId, so a bill recorded
            // only for another shop still counts as unsynced here.
            string sql = @"
	            SELECT  " + skipNum + @"
	            a.ID_  ErpOrderId,
	            a.BILLTYPE_ID AS OrderTypeCode,
	             CASE WHEN a.SPECIAL_ID IS NOT NULL THEN (SELECT FIRST 1 CODE_ FROM BILL N WHERE N.ID_= a.SPECIAL_ID) else  a.CODE_  end  ErpOrderNo,
	            B.ID_  ErpUserId,
	            b.CODE_  ErpUserCode,
	            B.NAME_  ErpUserName,
	            CASE WHEN coalesce(CAST(a.SPECIAL_ID AS VARCHAR(20)),'') <>'' THEN 'T' ELSE 'F' END  RedWord,                
	            A.BILLDATE BillDate,
	            A.BILLDATE BillCreateTime,
	             coalesce(a.POSTDATE,A.MD_) BillUpdateTime,
	            '' EcUserId,
	            '' EcUserCode,
	            '' EcUserName,
	            A.TOTALMONEY OrderTradeTotal,
	            A.LEFTMONEY OrderTotal,
	            A.GIVEUPMONEY OrderPreferentialTotal,
	            0 OrderFreight,
	            A.LEFTMONEY OrderTaxTotal,
	            0 OrderItems,
	            coalesce(A.SRCSTOREHOUSE_ID,A.DESTSTOREHOUSE_ID) WarehouseId,
	            C.STOREHOUSECLASS_ID WarehouseNo,
	            C.NAME_ WarehouseName		
                FROM BILL a 
                LEFT JOIN PARTNER B ON A.PARTNER_ID=B.ID_    
                LEFT JOIN STOREHOUSE C ON coalesce(A.SRCSTOREHOUSE_ID,A.DESTSTOREHOUSE_ID)=C.ID_
                LEFT JOIN  " + qcttxtractOrderTableName + @" Q ON q.ShopId = @shopId AND  a.ID_=q.ErpOrderId 
                where " + (pageParam.isRedo ? "" : "(q.Id is null or q.IsSync=-1)  and") + @"  coalesce(a.POSTDATE,A.MD_) >= @beginTime AND  coalesce(a.POSTDATE,A.MD_) <= @endTime 
                      and a.billstatus in (1,2) 
               ";
            // An optional bill code narrows the page to that exact CODE_ through the @orderNo
            // parameter.
            if (!string.IsNullOrEmpty
                (orderNo))
            {
                sql += " and a.CODE_ =@orderNo";
            }
            // Ordering by bill id keeps FIRST/SKIP pages stable between calls, so consecutive
            // pages neither overlap nor skip bills while the data is unchanged.
            sql += " ORDER BY A.ID_ ASC ";
            return sql;
        }
        /// <summary>
        /// 返回销售订单 首页 数量统计SQL
        /// </summary>
        /// <param name="pageParam"></param>
        /// <param name="orderNo"></param>
        /// <returns></returns>
        private string GennerOrderIndexSqlCount(ExtractQueryPageParam pageParam, string orderNo, string qcttxtractOrderTableName)
        {
            // Keeps the page query's WHERE conditions but drops the partner and warehouse joins,
            // and its single value is used as rowCount for the page.
            var sql = @"
                SELECT
	            COUNT(1)	
                FROM BILL a 
                LEFT JOIN  " + qcttxtractOrderTableName + @" Q ON q.ShopId = @shopId AND  a.ID_=q.ErpOrderId 
                where " + (pageParam.isRedo ? "" : "(q.Id is null or q.IsSync=-1)  and") + @" a.billstatus in (1,2) and coalesce(a.POSTDATE,A.MD_) >= @beginTime AND coalesce(a.POSTDATE,A.MD_) <= @endTime 
               ";
            if (!string.IsNullOrEmpty(orderNo))
            {
                sql += " and a.CODE_ = @orderNo";
            }
            return sql;
        }
        /// <summary>
        ///返回销售订单 订单明细
        /// </summary>
        /// <param name="orderNumbers"></param>
        /// <returns></returns>
        private string GennerOrderDetailSql(int shopId, string[] orderNumbers, string qcttxtractOrderTableName)
        {
            // WarehouseId comes from the bill header, while WarehouseNo and WarehouseName come
            // from the store house on the detail line. UnitRate is fixed at 1. The discounted and
            // taxed totals are unit price times a.Qty, so DISCPRICE 2.5 with Qty 4 gives DisMoney
            // 10. UsedType is 2 when INOUT is 1 and 1 otherwise.
            var sql = @"
                        SELECT
                        a.BILL_ID  ErpOrderId,
                        CASE WHEN b.SPECIAL_ID IS NOT NULL THEN (SELECT FIRST 1 CODE_ FROM BILL N WHERE N.ID_= b.SPECIAL_ID) else  b.CODE_  end  ErpOrderNo,
                        a.GOODS_ID ErpProductId,
                        C.CODE_ ErpProductNo,
                        C.NAME_ ErpProductName,
                        '' ErpProductBrandName,
                        D.ID_ UnitId,
                        D.UNIT UnitName,
                        coalesce(A.BARCODE,'')  UnitBarCode,
                        C.ID_  SaleUnitId,
                        C.UNIT SaleUnitName,
                        1 UnitRate,
                        coalesce(A.BARCODE,'') SaleUnitBarCode,
                        a.baseQty Qty,
                        a.Qty SaleQty,
                        '' EcProductId,
                        '' EcProductNo,
                        '' EcProductName, 
                        coalesce(C.SPECIAL,'')  Standard,
                        a.PRICE Price,/*单价*/
                        a.TotalMoney Money,/*总价*/
                        a.DISCPRICE DisPrice, /*折后单价*/
                        a.DISCPRICE*a.Qty   DisMoney, /*折后总价*/
                        a.TAXPRICE TaxedPrice,/*税后单价*/
                        a.TAXPRICE*a.Qty  TaxMoney ,/*含税总金额*/
                        coalesce(B.SRCSTOREHOUSE_ID,B.DESTSTOREHOUSE_ID) WarehouseId,
                        E.STOREHOUSECLASS_ID WarehouseNo,
                        E.NAME_ WarehouseName,
                        0 as ProductType,
                        CASE WHEN coalesce(CAST(b.SPECIAL_ID AS VARCHAR(20)),'') <>'' THEN 'T' ELSE 'F' END  RedWord,
                        A.DISCRATE Discount,/*折扣率*/
                        a.TaxRate,/*税率*/
                        a.TAX Tax,  /*税额*/ 
                        CASE WHEN A.INOUT=1 THEN 2 ELSE 1 END  UsedType /*出入库类型*/                        
	        from  BILLDETAIL a 
	        INNER JOIN BILL b ON a.BILL_ID=b.ID_
	        LEFT JOIN  GOODS C ON a.GOODS_ID=c.ID_	
	        LEFT JOIN  GOODS D ON a.BASEGOODSID = D.ID_	
            LEFT JOIN STOREHOUSE E ON coalesce(A.SRCSTOREHOUSE_ID,A.DESTSTOREHOUSE_ID)=E.ID_
            where b.billstatus in (1,2)
               ";
            // Ids are embedded as quoted literals with each single quote doubled, so O'1 becomes
            // 'O''1'. A null or empty array adds no id filter, and then every bill with status 1
            // or 2 is returned.
            if (orderNumbers != null && orderNumbers.Length != 0)
            {
                sql += " and B.ID_ IN ('" + string.Join("','", orderNumbers.Select(n => n == null ? null : n.Replace("'", "''"))) + "')";
            }
            return sql;
        }


        /// <summary>
        /// 取销售订单列表
        /// </summary>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // The page starts with zero rows and pages and is returned unchanged when the header
            // or detail query finds nothing.
            PageResult<List<RaldalinExtractOrder>> page = new PageResult<List<RaldalinExtractOrder>>() { pageSize = pageParam.pageSize, pageCount = 0, rowCount = 0 };
            string qcttxtractOrderTableName = "QCTEXTRACTORDER";
            string orderNo = null;
            string beginTime = null;
            string endTime = null;
            // A missing key leaves its value null, and a null orderNo drops the bill-code filter
            // from both queries.
            pageParam.dicWhere.TryGetValue("orderNo", out orderNo);
            pageParam.dicWhere.TryGetValue("BeginTime", out beginTime);
            pageParam.dicWhere.TryGetValue("EndTime", out endTime);
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("beginTime", beginTime);
            db.AddInParam("endTime", endTime);
            db.AddInParam("orderNo", orderNo);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);
            string orderIndexSql = GennerOrderIndexSql(pageParam, orderNo, qcttxtractOrderTableName);
            string orderIndexCountSql = GennerOrderIndexSqlCount(pageParam, orderNo, qcttxtractOrderTableName);
            DataSet ds = db.GetDataSet(orderIndexSql);
            // The same parameters are added again before the count query, so each query gets its
            // own AddInParam calls. The detail query takes no parameters because its ids are
            // embedded in the text.
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("beginTime", beginTime);
            db.AddInParam("endTime", endTime);
            db.AddInParam("orderNo", orderNo);
            string countStr = db.GetString(orderIndexCountSql);
            // An empty header page returns a rowCount of 0, even when the count query found rows.
            if (ds == null || ds.Tables == null || ds.Tables[0].Rows.Count == 0)
            {
                return page;
            }
            List<RaldalinUploadExtractOrder> uploadOrderList = ds.Tables[0].ToEntitiyList<RaldalinUploadExtractOrder>();
            // Null warehouse fields become empty strings, so the fallback check and the JSON below
            // always work with strings.
            uploadOrderList.ForEach(x => { x.WarehouseId = x.WarehouseId ?? ""; x.WarehouseNo = x.WarehouseNo ?? ""; x.WarehouseName = x.WarehouseName ?? ""; });
            // Distinct header ids feed the detail query, so each bill appears only once in its IN
            // list.
            var orderNumbers = uploadOrderList.Select(p => p.ErpOrderId).Distinct().ToArray();
            string orderDetailSql = GennerOrderDetailSql(pageParam.shopId, orderNumbers, qcttxtractOrderTableName);
            DataTable dt = db.GetDataTable(orderDetailSql);
            if (dt == null || dt.Rows.Count == 0)
            {
                return page;
            }
            List<RaldalinUploadExtractOrderItem> orderDetaillist = dt.ToEntitiyList<RaldalinUploadExtractOrderItem>();
            orderDetaillist.ForEach(x => { x.WarehouseId = x.WarehouseId ?? ""; x.WarehouseNo = x.WarehouseNo ?? ""; x.WarehouseName = x.WarehouseName ?? ""; });
            List<RaldalinExtractOrder> orderList = new List<RaldalinExtractOrder>();
            string oldOrderTypeCode = string.Empty;
            foreach (var item in uploadOrderList)
            {
                // Headers without any detail line are left out. As a result, data can hold fewer
                // entries than the page size while rowCount still counts those headers.
                var orderDetail = orderDetaillist.Where(p => p.ErpOrderId == item.ErpOrderId).ToList();
                if (orderDetail != null && orderDetail.Any())
                {
                    item.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                    item.OrderDetail.AddRange(orderDetail);
                    // The raw BILLTYPE_ID is saved first, so both the mapped code and the order
                    // name are derived from the original value and not from the code just
                    // overwritten.
                    oldOrderTypeCode = item.OrderTypeCode;
                    item.OrderTypeCode = QSZGOrderIndexHelper.UpOrderCode(oldOrderTypeCode);
                    item.OrderType = QSZGOrderIndexHelper.UpOrderName(oldOrderTypeCode);
                    // modItem is taken from item at this point, before the OrderItems total and
                    // the warehouse fallback below are applied to item.
                    RaldalinExtractOrder modItem = item.Copy<RaldalinExtractOrder>();
                    modItem.ShopId = pageParam.shopId;
                    // OrderState carries the red-word flag: 'T' for bills that point at another
                    // bill through SPECIAL_ID and 'F' otherwise.
                    modItem.OrderState = item.RedWord;
                    // OrderItems sums the base-unit Qty of the lines, so lines of 2 and 3 give 5.
                    item.OrderItems = item.OrderDetail.Sum(p => p.Qty);
                    // When the header has an empty or zero warehouse id, the first detail line's
                    // warehouse is used instead. OrderDetail is known to be non-empty at this
                    // point.
                    if ((item.WarehouseId ?? "").ToInt32IfNullOrEmpty(0) == 0)
                    {
                        RaldalinUploadExtractOrderItem first = item.OrderDetail.First();
                        item.WarehouseId = first.WarehouseId ?? "";
                        item.WarehouseNo = first.WarehouseNo ?? "";
                        item.WarehouseName = first.WarehouseName ?? "";
                    }
                    // item, now carrying its totals and the warehouse fallback, is serialized into
                    // OriginalInfo and also kept as UploadExtractOrder.
                    modItem.OriginalInfo = item.GetJsonByObj();
                    modItem.UploadExtractOrder = item;
                    orderList.Add(modItem);
                }
            }
            page.data = orderList;
            // rowCount comes from the count query and falls back to 0. pageCount is then derived
            // from rowCount and pageSize.
            page.rowCount = countStr.ToInt32IfNull(0);
            page.pageCount = pageHelper.getPageCount(page.rowCount, page.pageSize);
            return page;
        }

        /// <summary>
        /// 获取需要删除的订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        public override List<RaldalinExtractDeleteOrderInfo> GetDeleteOrderInfo(IDataBase db, QueryPageParam pageParam)
        {


            // These lookups use the lower-case keys beginTime and endTime, unlike the BeginTime
            // and EndTime keys read by the list method.
            pageParam.dicWhere.TryGetValue("beginTime", out string beginTime);
            pageParam.dicWhere.TryGetValue("endTime", out string endTime);

            db.AddInParam("beginTime", beginTime);
            db.AddInParam("endTime", endTime);
            // Selects rows recorded for the shop with IsSync 0 or higher whose BillCreateTime
            // falls in the window and whose bill is missing or no longer has status 1 or 2.
            // Because the status filter sits inside the left join, b.ID_ is null in both of those
            // cases. The shop id is formatted into the text, while the times are passed as
            // parameters.
            string str = string.Format(@"
                        SELECT a.Id, A.OrderType ErpOrderType, A.ErpOrderId, A.ErpOrderNo
                        from qctextractorder a
                        left join BILL b on a.ERPORDERID=b.ID_ and b.billstatus in (1,2)
                        where  a.shopId={0} and a.IsSync>=0  and (A.BillCreateTime  BETWEEN @beginTime and @endTime) and b.ID_ is null
                        ", pageParam.shopId);
            DataTable dt = db.GetDataTable(str);
            return dt.ToEntitiyList<RaldalinExtractDeleteOrderInfo>();
        }
    }
}
