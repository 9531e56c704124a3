/*
 * Reads bills from the ERP database one page at a time and turns them into RaldalinExtractOrder
 * records for a shop. GetSalesWarehousingReceiptList runs a paged header query and a matching
 * count query. It then loads the detail lines for that page's bill IDs in one query and attaches
 * them to their headers. After that it maps the type codes and fills in totals and warehouse data.
 * The tracking table QCTEXTRACTORDER is left-joined so that bills already recorded for the shop
 * are skipped unless the request is a redo. Deleted-order lookup returns an empty list.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model;
using System.Linq;
using System.Collections.Generic;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QSZG.WLL
{

    public class ExtractOrder : IExtractOrder
    {
        #region ERP提取订单接口方法
        /// <summary>
        /// Builds the header query for one page. Rows are filtered by tracking state, billstatus 1
        /// or 2, an inclusive MD_ time window and, optionally, one bill code.
        /// </summary>
        private string GennerOrderIndexSql(ExtractQueryPageParam pageParam, string orderNo, string qcttxtractOrderTableName)
        {
            // FIRST/SKIP row limiting takes the page numbers directly, so pageIndex is 1-based;
            // e.g. pageIndex 3 and pageSize 20 give " FIRST 20 SKIP 40", which returns rows 41 to
            // 60.
            string limitSql = string.Format(" FIRST {0} SKIP {1}", pageParam.pageSize, (pageParam.pageIndex - 1) * pageParam.pageSize);
            string strSql = @"
	            SELECT  " + limitSql + @"
	            a.ID_  ErpOrderId,
	            a.BILLTYPE_ID AS OrderTypeCode,
	            CASE WHEN a.SPECIAL_ID IS NOT NULL THEN (SELECT FIRST 1 CODE_ FROM BILL N WHERE N.ID_= a.SPECIAL_ID) else  a.CODE_  end  ErpOrderNo,
	            B.ID_  ErpUserId,
	            b.CODE_  ErpUserCode,
	            B.NAME_  ErpUserName,
	            CASE WHEN coalesce(CAST(a.SPECIAL_ID AS VARCHAR(20)),'') <>'' THEN 'T' ELSE 'F' END  RedWord,
	            A.BILLDATE BillDate,
	            A.BILLDATE BillCreateTime,
                A.MD_ BillUpdateTime,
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
                where " + (pageParam.isRedo ? "" : "(q.Id is null or q.IsSync=-1)  and") + @"  A.MD_ >= @beginTime AND  A.MD_ <= @endTime 
                      and a.billstatus in (1,2) 
               ";
            // With no orderNo the whole time window is paged; with one, only bills whose CODE_
            // equals it are returned, and the value goes through the @orderNo parameter.
            if (!string.IsNullOrEmpty(orderNo))//当传进来的订单不为空，则只查出该订单
            {
                strSql += " and a.CODE_ =@orderNo";
            }
            // Ordering by the bill ID keeps FIRST/SKIP pages in a stable order from one call to
            // the next, so consecutive pages neither overlap nor skip rows.
            strSql += " ORDER BY A.ID_ ASC ";

            return strSql;
        }

        /// <summary>
        /// Count query with the same tracking, status, time and orderNo filters but no paging or
        /// ordering, so it yields the total used for rowCount and pageCount.
        /// </summary>
        private string GennerOrderIndexSqlCount(ExtractQueryPageParam pageParam, string orderNo, string qcttxtractOrderTableName)
        {
            string strSqlCount = @"
                SELECT
	            COUNT(1)	
                FROM BILL a 
                LEFT JOIN  " + qcttxtractOrderTableName + @" Q ON q.ShopId = @shopId AND  a.ID_=q.ErpOrderId 
                where " + (pageParam.isRedo ? "" : "(q.Id is null or q.IsSync=-1)  and") + @" a.billstatus in (1,2) and A.MD_ >= @beginTime AND A.MD_ <= @endTime 
               ";
            if (!string.IsNullOrEmpty(orderNo))//当传进来的订单不为空，则只查出该订单
            {
                strSqlCount += " and a.CODE_ = @orderNo";
            }
            return strSqlCount;
        }

        /// <summary>
        /// 根据Sql组合获取明细表
        /// </summary>
        /// <param name="shopId"></param>
        /// <param name="orderNumbers"></param>
        /// <param name="qcttxtractOrderTableName"></param>
        private string GennerOrderDetailSql(int shopId, string[] orderNumbers, string qcttxtractOrderTableName)
        {
            // Each detail row maps to an item. Qty comes from baseQty and SaleQty from Qty,
            // UnitRate is fixed at 1, and DisMoney and TaxMoney are per-unit price times Qty (e.g.
            // DISCPRICE 2.5 with Qty 4 gives 10). UsedType is 2 when INOUT = 1 and 1 otherwise,
            // and RedWord is 'T' whenever SPECIAL_ID is set.
            string sql = @"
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
            // The IDs are written into the SQL text rather than passed as parameters. A null ID
            // becomes an empty string and each single quote is doubled, e.g. O'1 becomes 'O''1'.
            // With no IDs the query is limited only by billstatus.
            if (orderNumbers != null && orderNumbers.Length > 0)
            {
                sql += " and B.ID_ IN ('" + string.Join("','", orderNumbers.Select(o => (o ?? "").Replace("'", "''")).ToArray()) + "')";
            }
            return sql;
        }

        /// <summary>
        /// Produces one page of orders. If either query finds nothing, the result keeps its zero
        /// rowCount and pageCount and no data is assigned.
        /// </summary>
        public override PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            PageResult<List<RaldalinExtractOrder>> pageResult = new PageResult<List<RaldalinExtractOrder>>()
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,
                rowCount = 0
            };
            string qcttxtractOrderTableName = "QCTEXTRACTORDER";
            string orderNo = null;
            string beginTime = null;
            string endTime = null;
            // TryGetValue leaves a value null when its key is missing. A null orderNo turns off
            // the single-bill filter, and null time bounds are still passed on as parameters.
            pageParam.dicWhere.TryGetValue("orderNo", out orderNo);
            pageParam.dicWhere.TryGetValue("BeginTime", out beginTime);
            pageParam.dicWhere.TryGetValue("EndTime", out endTime);
            //添加参数
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("beginTime", beginTime);
            db.AddInParam("endTime", endTime);
            db.AddInParam("orderNo", orderNo);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);
            string strSql = GennerOrderIndexSql(pageParam, orderNo, qcttxtractOrderTableName);
            string strSqlCount = GennerOrderIndexSqlCount(pageParam, orderNo, qcttxtractOrderTableName);
            var orderIndexSet = db.GetDataSet(strSql);
            //添加参数
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("beginTime", beginTime);
            db.AddInParam("endTime", endTime);
            db.AddInParam("orderNo", orderNo);
            var orderIndexCount = db.GetString(strSqlCount);
            if (orderIndexSet == null || orderIndexSet.Tables == null || orderIndexSet.Tables[0].Rows.Count == 0)
            {
                return pageResult;
            }
            // Null warehouse fields become empty strings, so the later warehouse check and the
            // JSON serialization see "" instead of null.
            List<RaldalinUploadExtractOrder> orderIndexModels = orderIndexSet.Tables[0].ToEntitiyList<RaldalinUploadExtractOrder>();
            orderIndexModels.ForEach(x =>
            {
                x.WarehouseId = x.WarehouseId ?? "";
                x.WarehouseNo = x.WarehouseNo ?? "";
                x.WarehouseName = x.WarehouseName ?? "";
            });
            // These are the bill IDs (ID_) of the headers on this page, so the detail query
            // fetches only lines for bills on this page.
            string[] erpOrderIds = orderIndexModels.Select(p => p.ErpOrderId).Distinct().ToArray();
            //获取订单明细
            string strOrderDetailSql = GennerOrderDetailSql(pageParam.shopId, erpOrderIds, qcttxtractOrderTableName);
            DataTable orderDetailDataTable = db.GetDataTable(strOrderDetailSql);
            if (orderDetailDataTable == null || orderDetailDataTable.Rows.Count == 0)
            {
                return pageResult;
            }
            List<RaldalinUploadExtractOrderItem> orderDetailModels = orderDetailDataTable.ToEntitiyList<RaldalinUploadExtractOrderItem>();
            orderDetailModels.ForEach(x =>
            {
                x.WarehouseId = x.WarehouseId ?? "";
                x.WarehouseNo = x.WarehouseNo ?? "";
                x.WarehouseName = x.WarehouseName ?? "";
            });
            List<RaldalinExtractOrder> returnOrderIndexModels = new List<RaldalinExtractOrder>();
            string deliveryType = string.Empty;
            foreach (var item in orderIndexModels)
            {
                //检索出该Erp订单编号的订单主表数据
                var details = orderDetailModels.Where(p => p.ErpOrderId == item.ErpOrderId).ToList();
                // A header with no matching detail rows is left out of data, even though the count
                // query still counts it in rowCount.
                if (details != null && details.Any())
                {
                    item.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                    item.OrderDetail.AddRange(details);
                    // The raw BILLTYPE_ID is saved first because OrderTypeCode is overwritten with
                    // the mapped code; the mapped name is also derived from that saved value.
                    deliveryType = item.OrderTypeCode;
                    item.OrderTypeCode = QSZGOrderIndexHelper.UpOrderCode(deliveryType);
                    item.OrderType = QSZGOrderIndexHelper.UpOrderName(deliveryType);

                    // The copy is taken before OrderItems and the warehouse fallback are set on
                    // item. Those later values reach the result through OriginalInfo and
                    // UploadExtractOrder, both built from item afterwards.
                    var returnOrderIndex = item.Copy<RaldalinExtractOrder>();
                    returnOrderIndex.ShopId = pageParam.shopId;
                    returnOrderIndex.OrderState = item.RedWord;
                    // OrderItems is the sum of base quantities, e.g. lines with Qty 3 and 5 give
                    // 8.
                    item.OrderItems = item.OrderDetail.Sum(p => p.Qty);
                    // An empty warehouse ID, left by the null-to-empty step above, reads as 0
                    // here, so the header takes the warehouse of its first detail line.
                    if (item.WarehouseId.ToInt32IfNullOrEmpty(0) == 0)//如果订单主表没有仓库ID，则取明细的第一条的仓库ID
                    {
                        var firstItem = item.OrderDetail.First();
                        item.WarehouseId = firstItem.WarehouseId ?? "";
                        item.WarehouseNo = firstItem.WarehouseNo ?? "";
                        item.WarehouseName = firstItem.WarehouseName ?? "";
                    }
                    returnOrderIndex.OriginalInfo = item.GetJsonByObj();
                    returnOrderIndex.UploadExtractOrder = item;
                    returnOrderIndexModels.Add(returnOrderIndex);
                }
            }

            pageResult.data = returnOrderIndexModels;
            // rowCount comes from the count query's string result, with 0 when it is null;
            // pageCount is derived from rowCount and pageSize.
            pageResult.rowCount = orderIndexCount.ToInt32IfNull(0);
            pageResult.pageCount = pageHelper.getPageCount(pageResult.rowCount, pageResult.pageSize);
            return pageResult;
        }
        #endregion

        #region 删除订单
        /// <summary>
        /// 获取ERP被删除的订单信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param> 
        public override List<RaldalinExtractDeleteOrderInfo> GetDeleteOrderInfo(IDataBase db, QueryPageParam pageParam)
        {
            // No deleted orders are reported for this ERP variant; callers always receive an empty
            // list.
            return new List<RaldalinExtractDeleteOrderInfo>();

        }

        #endregion
    }
}
