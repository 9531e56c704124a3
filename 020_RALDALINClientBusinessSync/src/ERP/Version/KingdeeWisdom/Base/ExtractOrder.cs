/*
 * Builds the SQL that pulls sales, purchase and stock-count bills with their lines from the ERP
 * tables, and turns each page of results into RaldalinExtractOrder objects for upload.
 * GetSalesWarehousingReceiptList is the entry point: it picks a warehouse from the distributor
 * code, then pages through GetSaleOrderList, GetBuyOrderList and GetPDOrderList in turn and merges
 * everything into one result. Each of those three runs its index query for bill headers, loads the
 * lines for that page's bill ids with the matching detail query, and hands both to GetOrderList,
 * which pairs lines with headers. The chosen warehouse lives in a field and is written into every
 * query as a literal, so it must be set before any SQL is built. GetDeleteOrderInfo separately
 * lists extracted bills whose ERP rows are gone or flagged deleted.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeWisdom.Base
{
    /// <summary>
    /// 销售订单
    /// </summary>
    public class ExtractOrder : IExtractOrder
    {
        /// <summary>
        /// 仓库字典
        /// </summary>
        private Dictionary<string, string> warehousesMapper = new Dictionary<string, string> { { "01", "正品仓" }, { "02", "过期仓" } };
        /// <summary>
        /// Key and value of the warehousesMapper pair chosen by setWarehouseInfo; every SQL builder
        /// embeds the key as WarehouseId and WarehouseNo and the value as WarehouseName. Until
        /// setWarehouseInfo runs it is the default pair with null key and value, which string
        /// interpolation writes as empty strings inside the quotes.
        /// </summary>
        private KeyValuePair<string, string> warehouseInfo;//仓库信息

        /// <summary>
        ///设置仓库信息
        /// </summary>
        /// <param name="targetWarehouseName">配送商</param>
        private void setWarehouseInfo(string targetWarehouseName)
        {
            // The distributor code is matched against the warehouse names (the dictionary values),
            // not the keys, using ordinary case-sensitive string equality.
            if (warehousesMapper.Values.Contains(targetWarehouseName))
            {
                // A match makes that name's key the warehouse id and number for all later queries.
                warehouseInfo = warehousesMapper.FirstOrDefault(n => n.Value == targetWarehouseName);
            }
            else
            {
                // A code that names no mapped warehouse falls back to the first pair the
                // dictionary enumerates, so extraction still proceeds under a default warehouse
                // instead of stopping.
                warehouseInfo = warehousesMapper.FirstOrDefault();
            }
        }
        #region  获取需要上传的Sql
        /// <summary>
        /// 获取销售单、销售退货单（发货库房销售出库）
        /// </summary>
        /// <returns></returns>
        public string GetSaleIndexSql(ExtractQueryPageParam pageParam)
        {
            // Sales headers: tye 1 becomes a sales order with type code 11, any other tye a sales
            // return with code 45. Amounts pass through ABS and RedWord is always 'F', so a return
            // is told apart only by OrderType and OrderTypeCode; a return with bill_amt -120
            // yields OrderTotal 120. The revise_at window includes both ends. Without isRedo, the
            // LEFT JOIN to the local record table (same shop, sales types only) keeps bills never
            // extracted, marked IsSync = -1, or whose revise_at differs from the stored
            // BillUpdateTime formatted by strftime as 'YYYY-MM-DD HH:MM:SS'.
            var sql = $@"
                  SELECT a.* FROM (
	                        select 
		                        CASE WHEN a.tye =1  then '销售单' else '销售退货单' end  OrderType,
		                        CASE WHEN a.tye =1  then '11' else '45' end   OrderTypeCode,
		                        a.id as ErpOrderId,
		                        a.code as ErpOrderNo,
		                        a.company_id as ErpUserId,
		                        a.company_id as ErpUserCode,
		                        b.name as ErpUserName,
		                        'F' RedWord,
		                        a.opt_on BillDate,
		                        a.create_at as BillCreateTime,
		                        a.revise_at as BillUpdateTime,
		                        '' as EcOrderNo,
		                        '' as EcUserId,
		                        '' as EcUserCode,
		                        '' as EcUserName,
		                        ABS(a.bill_amt) as OrderTradeTotal,
		                        ABS(a.bill_amt) as OrderTotal,
		                        0 as OrderPreferentialTotal,
		                        0 as OrderFreight,
		                        ABS(a.bill_amt) as OrderTaxTotal,
		                        0 as OrderItems,
                                '{warehouseInfo.Key}'  WarehouseId,
                                '{warehouseInfo.Key}'  WarehouseNo,
                                '{warehouseInfo.Value}' WarehouseName
		                        FROM sales a 
		                        INNER JOIN companies b ON A.company_id=b.id
		                        where a.is_del = 0 and a.revise_at >= @beginTime and a.revise_at <= @endTime
                        ) A
                        LEFT JOIN RALDALINExtractOrder B ON A.ErpOrderId=b.ErpOrderId  and B.OrderType in ('销售单','销售退货单')  and b.ShopId=@shopId
                       {(pageParam.isRedo ? "" : " WHERE  (B.ID IS NULL OR B.IsSync=-1  OR A.BillUpdateTime !=  strftime('%Y-%m-%d %H:%M:%S', B.BillUpdateTime) )")}   ";

            // The text still holds the @shopId, @beginTime and @endTime placeholders, so the
            // caller must add those parameters to db before running it.
            return sql;
        }
        /// <summary>
        /// 获取采购单、采购退货单（发货库房入库）
        /// </summary>
        /// <returns></returns>
        public string GetBuyIndexSql(ExtractQueryPageParam pageParam)
        {
            // Same shape as the sales index query over purs: tye 1 maps to a purchase order with
            // code 34, any other tye to a purchase return with code 6. The join is limited to
            // these two order types, so a sales record with the same ErpOrderId never counts as
            // this bill's local record.
            var sql = $@"
                  SELECT a.* FROM (
	                        select 
		           		        CASE WHEN a.tye =1  then '采购单' else '采购退货单' end  OrderType,
	                        	CASE WHEN a.tye =1  then '34' else '6' end   OrderTypeCode,
		                        a.id as ErpOrderId,
		                        a.code as ErpOrderNo,
		                        a.company_id as ErpUserId,
		                        a.company_id as ErpUserCode,
		                        b.name as ErpUserName,
		                        'F' RedWord,
		                        a.opt_on BillDate,
		                        a.create_at as BillCreateTime,
		                        a.revise_at as BillUpdateTime,
		                        '' as EcOrderNo,
		                        '' as EcUserId,
		                        '' as EcUserCode,
		                        '' as EcUserName,
		                        ABS(a.bill_amt) as OrderTradeTotal,
		                        ABS(a.bill_amt) as OrderTotal,
		                        0 as OrderPreferentialTotal,
		                        0 as OrderFreight,
		                        ABS(a.bill_amt) as OrderTaxTotal,
		                        0 as OrderItems,
                                '{warehouseInfo.Key}'  WarehouseId,
                                '{warehouseInfo.Key}'  WarehouseNo,
                                '{warehouseInfo.Value}' WarehouseName
		                        FROM purs a 
		                        INNER JOIN companies b ON A.company_id=b.id
		                        where a.is_del = 0 and a.revise_at >= @beginTime and a.revise_at <= @endTime
                        ) A
                        LEFT JOIN RALDALINExtractOrder B ON A.ErpOrderId=b.ErpOrderId  and B.OrderType in ('采购单','采购退货单')  and b.ShopId=@shopId
                       {(pageParam.isRedo ? "" : " WHERE  (B.ID IS NULL OR B.IsSync=-1 OR  A.BillUpdateTime !=  strftime('%Y-%m-%d %H:%M:%S', B.BillUpdateTime) )")}   ";

            return sql;
        }
        /// <summary>
        /// 获取盘点单
        /// </summary>
        /// <returns></returns>
        public string GetPDIndexSql(ExtractQueryPageParam pageParam)
        {
            // Stock-count bills have no trading partner, so the three ErpUser columns are empty
            // strings, and all totals are the absolute difference amount diff_amt. The join
            // matches only stock-count records, and the same three conditions as the other index
            // queries decide which bills return when isRedo is off.
            var sql = $@"
                  SELECT a.* FROM (
                            select  '盘点单'   OrderType,
                            '30'   OrderTypeCode,
                            a.id as ErpOrderId,
                            a.code as ErpOrderNo,
                            '' as ErpUserId,
                            '' as ErpUserCode,
                            '' as ErpUserName,
                            'F' RedWord,
                            a.opt_on BillDate,
                            a.create_at as BillCreateTime,
                            a.revise_at as BillUpdateTime,
                            '' as EcOrderNo,
                            '' as EcUserId,
                            '' as EcUserCode,
                            '' as EcUserName,
                            ABS(a.diff_amt) as OrderTradeTotal,
                            ABS(a.diff_amt) as OrderTotal,
                            0 as OrderPreferentialTotal,
                            0 as OrderFreight,
                            ABS(a.diff_amt) as OrderTaxTotal,
                            0 as OrderItems,
                            '{warehouseInfo.Key}'  WarehouseId,
                            '{warehouseInfo.Key}'  WarehouseNo,
                            '{warehouseInfo.Value}' WarehouseName
                            FROM inventories a 
                            where a.is_del = 0  and a.revise_at >= @beginTime and a.revise_at <= @endTime
                        ) A
                        LEFT JOIN RALDALINExtractOrder B ON A.ErpOrderId=b.ErpOrderId  and B.OrderType in ('盘点单')  and b.ShopId=@shopId
                       {(pageParam.isRedo ? "" : " WHERE  (B.ID IS NULL OR B.IsSync=-1 OR  A.BillUpdateTime !=  strftime('%Y-%m-%d %H:%M:%S', B.BillUpdateTime) )")}   ";

            return sql;
        }
        /// <summary>
        /// 获取采购单、采购退货单详情（发货库房入库）
        /// </summary>
        /// <returns></returns>
        public string GetBuyDetailSql(List<String> ids)
        {
            // Lines for the listed purchase bills; the ids are comma-joined straight into the IN
            // list, and callers pass ErpOrderId values taken from the index query page. Quantities
            // and amounts are made positive with ABS, prices pass through unchanged, and unit
            // rate, discount and tax rate are fixed at 1, 1 and 0. UsedType is 1 for tye 2 and 2
            // for any other tye, so a purchase-return line gets 1 and a purchase line gets 2.
            var sql = $@"SELECT
                    a.id ErpOrderId,
                    a.code  ErpOrderNo,
                    b.product_id ErpProductId,
                    c.code ErpProductNo,
                    c.name ErpProductName,
                    '' ErpProductBrandName,
                    '' UnitId,
                    c.unit UnitName,
                    '' UnitBarCode,
                    '' SaleUnitId,
                    c.unit SaleUnitName,
                    '' SaleUnitBarCode,
                    ABS(b.mqty) Qty,
                    ABS(b.mqty) SaleQty,
                    1 UnitRate,
                    '' EcProductId,
                    '' EcProductNo,
                    '' EcProductName,
                    b.prc Price,		 
                    ABS(b.amt)  Money,
                    1 Discount,
                    b.prc  DisPrice,
                    ABS(b.amt)   DisMoney,
                    0 TaxRate,
                    0 Tax,
                    b.prc  TaxedPrice,
                    ABS(b.amt)  TaxMoney,
                    '{warehouseInfo.Key}'  WarehouseId,
                    '{warehouseInfo.Key}'  WarehouseNo,
                    '{warehouseInfo.Value}' WarehouseName,
                    ''  ProductType,
                    'F' RedWord,
                    ''  Standard,
                    ''  Model,
                    ''  JobNumber,
                    ''  OutFactoryDate,
                    ''  UsefulEndDate,
                    case when a.tye = 2 then  1 else 2 end   UsedType
                    FROM puritems B
                    INNER JOIN purs A ON B.pur_id=a.id
                    INNER JOIN products c on b.product_id=c.id
                    where b.is_del=0 and b.pur_id in ({string.Join(",", ids)})";

            return sql;
        }
        /// <summary>
        /// 获取销售单、销售退货单详情（发货库房销售出库）
        /// </summary>
        /// <returns></returns>
        public string GetSaleDetailSql(List<String> ids)
        {
            // Same columns as the purchase detail query, read from saleitems joined to sales and
            // products. UsedType is the reverse mapping: 2 for tye 2 and 1 otherwise, so a sale
            // line shares UsedType 1 with a purchase-return line and a sales-return line shares 2
            // with a purchase line.
            var sql = $@"
                        SELECT
                        a.id    ErpOrderId,
                        a.code  ErpOrderNo,
                        b.product_id ErpProductId,
                        c.code ErpProductNo,
                        c.name ErpProductName,
                        '' ErpProductBrandName,
                        '' UnitId,
                        c.unit UnitName,
                        '' UnitBarCode,
                        '' SaleUnitId,
                        c.unit SaleUnitName,
                        '' SaleUnitBarCode,
                        ABS(b.mqty) Qty,
                        ABS(b.mqty) SaleQty,
                        1 UnitRate,
                        '' EcProductId,
                        '' EcProductNo,
                        '' EcProductName,
                        b.prc Price,		 
                        ABS(b.amt)  Money,
                        1 Discount,
                        b.prc  DisPrice,
                        ABS(b.amt)   DisMoney,
                        0 TaxRate,
                        0 Tax,
                        b.prc  TaxedPrice,
                        ABS(b.amt)  TaxMoney,
                       '{warehouseInfo.Key}'  WarehouseId,
                       '{warehouseInfo.Key}'  WarehouseNo,
                       '{warehouseInfo.Value}' WarehouseName,
                        ''  ProductType,
                        'F' RedWord,
                        ''  Standard,
                        ''  Model,
                        ''  JobNumber,
                        ''  OutFactoryDate,
                        ''  UsefulEndDate,
                        case when a.tye = 2 then  2 else 1 end   UsedType
                        FROM saleitems B
                        INNER JOIN sales A ON B.sale_id=a.id
                        INNER JOIN products c on b.product_id=c.id
                    where b.is_del=0 and b.sale_id in ({string.Join(",", ids)})";

            return sql;
        }
        /// <summary>
        /// 获取盘点单详情
        /// </summary>
        /// <returns></returns>
        public string GetPDDetailSql(List<String> ids)
        {
            // UsedType comes from each line's own difference, mdiff_qty.
            // A line with a negative difference gets 1, and all other
            // lines get 2.
            var sql = $@"
                    SELECT
                    a.id    ErpOrderId,
                    a.code  ErpOrderNo,
                    b.product_id ErpProductId,
                    c.code ErpProductNo,
                    c.name ErpProductName,
                    '' ErpProductBrandName,
                    '' UnitId,
                    c.unit UnitName,
                    '' UnitBarCode,
                    '' SaleUnitId,
                    c.unit SaleUnitName,
                    '' SaleUnitBarCode,
                    ABS(b.mdiff_qty) Qty,
                    ABS(b.mdiff_qty) SaleQty,
                    1 UnitRate,
                    '' EcProductId,
                    '' EcProductNo,
                    '' EcProductName,
                    b.prc Price,		 
                    ABS(b.diff_amt)  Money,
                    1 Discount,
                    b.prc  DisPrice,
                    ABS(b.diff_amt)   DisMoney,
                    0 TaxRate,
                    0 Tax,
                    b.prc  TaxedPrice,
                    ABS(b.diff_amt)  TaxMoney,
                    '{warehouseInfo.Key}'  WarehouseId,
                    '{warehouseInfo.Key}'  WarehouseNo,
                    '{warehouseInfo.Value}' WarehouseName,
                    ''  ProductType,
                    'F' RedWord,
                    ''  Standard,
                    ''  Model,
                    ''  JobNumber,
                    ''  OutFactoryDate,
                    ''  UsefulEndDate,
                    case when b.mdiff_qty < 0 then  1 else 2 end   UsedType
                    FROM inventoryitems B
                    INNER JOIN inventories A ON B.inventory_id=a.id
                    INNER JOIN products c on b.product_id=c.id
                    where b.is_del=0  and b.inventory_id in ({string.Join(",", ids)})";

            return sql;
        }
        #endregion

        #region 获取需要上传的订单

        /// <summary>
        /// 获取收单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // With no distributor code no warehouse can be chosen, so a new, empty PageResult
            // comes back and no query runs.
            if (string.IsNullOrEmpty(pageParam.DistributorCode))
            {
                return new PageResult<List<RaldalinExtractOrder>>();
            }
            // Must precede every SQL builder call below, since each of them reads warehouseInfo.
            setWarehouseInfo(pageParam.DistributorCode);//设置仓库

            var sPageList = new PageResult<List<RaldalinExtractOrder>>();
            var sList = new List<RaldalinExtractOrder>();
            // Sales pages are fetched starting from whatever pageIndex the caller passed in; each
            // pass adds one page, advances pageIndex and pauses 10 ms. The loop stops after the
            // last page the query reports, or at the first page without data, which also happens
            // when a page's bills have no line rows.
            do
            {
                sPageList = GetSaleOrderList(db, pageParam);
                if (sPageList == null || sPageList.data == null || sPageList.data.Count <= 0) { break; }
                sList.AddRange(sPageList.data);
                pageParam.pageIndex = pageParam.pageIndex + 1;
                System.Threading.Thread.Sleep(10);
            }
            while (pageParam.pageIndex <= sPageList.pageCount);
            // pageParam is shared by all three loops, so pageIndex goes back to 1 before purchase
            // bills are paged.
            pageParam.pageIndex = 1;
            do
            {
                sPageList = GetBuyOrderList(db, pageParam);
                if (sPageList == null || sPageList.data == null || sPageList.data.Count <= 0) { break; }
                sList.AddRange(sPageList.data);
                pageParam.pageIndex = pageParam.pageIndex + 1;
                System.Threading.Thread.Sleep(10);
            }
            while (pageParam.pageIndex <= sPageList.pageCount);
            // Same reset before stock-count bills are paged.
            pageParam.pageIndex = 1;
            do
            {
                sPageList = GetPDOrderList(db, pageParam);
                if (sPageList == null || sPageList.data == null || sPageList.data.Count <= 0) { break; }
                sList.AddRange(sPageList.data);
                pageParam.pageIndex = pageParam.pageIndex + 1;
                System.Threading.Thread.Sleep(10);
            }
            while (pageParam.pageIndex <= sPageList.pageCount);
            // sPageList here is the last object the stock-count loop received; it is reused as the
            // container, its data replaced by the merged bills of all three types and its counts
            // set so the set reads as one page. Two sales pages of 50 bills plus 30 purchase bills
            // and no stock counts give rowCount 130 and pageCount 1.
            sPageList.data = sList;
            sPageList.rowCount = sList.Count();
            sPageList.pageCount = 1;

            // pageIndex is left at this fixed value, not at the next page to fetch, and the caller
            // sees it on pageParam after the call.
            pageParam.pageIndex = 251;
            return sPageList;

        }
        /// <summary>
        /// 获取盘点单信息
        /// </summary>
        /// <param name="db">数据库对象</param>
        /// <param name="pageParam">查询参数</param>
        /// <returns></returns>
        public virtual PageResult<List<RaldalinExtractOrder>> GetPDOrderList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // Starts as an empty page carrying the requested page size and zero counts; that
            // object is returned as-is when the index page has no rows or its bills have no lines.
            var sPageList = new PageResult<List<RaldalinExtractOrder>>() { pageSize = pageParam.pageSize, pageCount = 0, rowCount = 0 };
            string strOrderNo = null;
            string strBeginTime = null;
            string strEndTime = null;
            pageParam.dicWhere.TryGetValue("orderNo", out strOrderNo);
            // The time window comes from the BeginTime and EndTime keys of dicWhere; a missing key
            // leaves the out variable null and the parameter is added as null.
            pageParam.dicWhere.TryGetValue("BeginTime", out strBeginTime);
            pageParam.dicWhere.TryGetValue("EndTime", out strEndTime);
            // Names match the @shopId, @beginTime and @endTime placeholders in the index SQL;
            // pageIndex and pageSize are added as well and PageSize is also set on db.
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("beginTime", strBeginTime);
            db.AddInParam("endTime", strEndTime);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);
            db.PageSize = pageParam.pageSize;
            // The index query is wrapped as a subquery aliased y and handed to db with
            // y.ErpOrderId; GetResultToTable then fetches the requested page, and its two out
            // values later become rowCount and pageCount of the result.
            db.AddSelect("(" + GetPDIndexSql(pageParam) + ")y", "y.ErpOrderId");
            int iCount, iPageCount;
            var dt = db.GetResultToTable(pageParam.pageIndex, out iCount, out iPageCount);
            if (dt == null || dt.Rows.Count <= 0) { return sPageList; }
            var list = dt.ToEntitiyList<RaldalinUploadExtractOrder>();
            // Distinct keeps a bill listed twice on the page, as when the LEFT JOIN finds more
            // than one local record for it, from putting its id into the IN list twice.
            var ids = list.Select(p => p.ErpOrderId).Distinct().ToList();

            // A single query loads the lines for exactly the bills on this page.
            DataTable dts = db.GetDataTable(GetPDDetailSql(ids));
            if (dts == null || dts.Rows.Count == 0)
            {
                return sPageList;
            }

            var detailsList = dts.ToEntitiyList<RaldalinUploadExtractOrderItem>();

            // Bills without lines are dropped inside GetOrderList, so data can hold fewer bills
            // than the page returned.
            var sList = GetOrderList(db, pageParam.shopId, list, detailsList); ;

            sPageList.data = sList;
            // rowCount and pageCount describe the index query, not the number of bills kept in
            // data.
            sPageList.rowCount = iCount;
            sPageList.pageCount = iPageCount;
            return sPageList;
        }

        /// <summary>
        /// 获取销售单、销售退货单信息
        /// </summary>
        /// <param name="db">数据库对象</param>
        /// <param name="pageParam">查询参数</param>
        /// <returns></returns>
        public virtual PageResult<List<RaldalinExtractOrder>> GetSaleOrderList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // Follows the same steps as GetPDOrderList, using the sales index and detail queries.
            var sPageList = new PageResult<List<RaldalinExtractOrder>>() { pageSize = pageParam.pageSize, pageCount = 0, rowCount = 0 };
            string strOrderNo = null;
            string strBeginTime = null;
            string strEndTime = null;
            pageParam.dicWhere.TryGetValue("orderNo", out strOrderNo);
            pageParam.dicWhere.TryGetValue("BeginTime", out strBeginTime);
            pageParam.dicWhere.TryGetValue("EndTime", out strEndTime);
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("beginTime", strBeginTime);
            db.AddInParam("endTime", strEndTime);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);
            db.PageSize = pageParam.pageSize;
            // The sales index query depends on warehouseInfo, which GetSalesWarehousingReceiptList
            // sets before calling here.
            db.AddSelect("(" + GetSaleIndexSql(pageParam) + ")y", "y.ErpOrderId");
            int iCount, iPageCount;
            var dt = db.GetResultToTable(pageParam.pageIndex, out iCount, out iPageCount);
            if (dt == null || dt.Rows.Count <= 0) { return sPageList; }
            var list = dt.ToEntitiyList<RaldalinUploadExtractOrder>();
            var ids = list.Select(p => p.ErpOrderId).Distinct().ToList();

            DataTable dts = db.GetDataTable(GetSaleDetailSql(ids));
            if (dts == null || dts.Rows.Count == 0)
            {
                return sPageList;
            }

            var detailsList = dts.ToEntitiyList<RaldalinUploadExtractOrderItem>();

            var sList = GetOrderList(db, pageParam.shopId, list, detailsList); ;

            sPageList.data = sList;
            sPageList.rowCount = iCount;
            sPageList.pageCount = iPageCount;
            return sPageList;
        }
        /// <summary>
        /// 获取采购订单信息
        /// </summary>
        /// <param name="db">数据库对象</param>
        /// <param name="pageParam">查询参数</param>
        /// <returns></returns>
        public virtual PageResult<List<RaldalinExtractOrder>> GetBuyOrderList(IDataBase db, ExtractQueryPageParam pageParam)
        {

            // Follows the same steps as GetPDOrderList, using the purchase index and detail
            // queries.
            var sPageList = new PageResult<List<RaldalinExtractOrder>>() { pageSize = pageParam.pageSize, pageCount = 0, rowCount = 0 };
            string strOrderNo = null;
            string strBeginTime = null;
            string strEndTime = null;
            pageParam.dicWhere.TryGetValue("orderNo", out strOrderNo);
            pageParam.dicWhere.TryGetValue("BeginTime", out strBeginTime);
            pageParam.dicWhere.TryGetValue("EndTime", out strEndTime);
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("beginTime", strBeginTime);
            db.AddInParam("endTime", strEndTime);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);
            db.PageSize = pageParam.pageSize;
            db.AddSelect("(" + GetBuyIndexSql(pageParam) + ")y", "y.ErpOrderId");
            int iCount, iPageCount;
            var dt = db.GetResultToTable(pageParam.pageIndex, out iCount, out iPageCount);
            if (dt == null || dt.Rows.Count <= 0) { return sPageList; }

            var list = dt.ToEntitiyList<RaldalinUploadExtractOrder>();
            var ids = list.Select(p => p.ErpOrderId).Distinct().ToList();
            // The purchase lines are fetched only after the index page returned rows, so ids holds
            // at least one bill id.
            DataTable dts = db.GetDataTable(GetBuyDetailSql(ids));
            if (dts == null || dts.Rows.Count == 0)
            {
                return sPageList;
            }
            var detailsList = dts.ToEntitiyList<RaldalinUploadExtractOrderItem>();
            var sList = GetOrderList(db, pageParam.shopId, list, detailsList);


            sPageList.data = sList;
            sPageList.rowCount = iCount;
            sPageList.pageCount = iPageCount;
            return sPageList;
        }

        /// <summary>
        /// Pairs each header with its lines by ErpOrderId and builds the RaldalinExtractOrder to
        /// upload; headers with no matching lines are left out of the result. OrderItems first
        /// holds the line count and, after Copy, is overwritten with the summed line Qty, so
        /// OriginalInfo and the attached UploadExtractOrder carry the quantity total: lines of 3
        /// and 5 give 2 before Copy and 8 after.
        /// </summary>
        protected virtual List<RaldalinExtractOrder> GetOrderList(IDataBase db, int shopId, List<RaldalinUploadExtractOrder> list, List<RaldalinUploadExtractOrderItem> detailsList)
        {
            var sList = new List<RaldalinExtractOrder>();

            foreach (var item in list)
            {
                //处理订单详情表
                var dt = detailsList.Where(p => p.ErpOrderId == item.ErpOrderId).ToList();
                item.OrderItems = dt.Count;
                if (dt != null && dt.Any())
                {
                    item.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                    item.OrderDetail.AddRange(dt);

                    var raldalinOrder = item.Copy<RaldalinExtractOrder>();
                    // ShopId comes from the caller's query parameter, and OrderState takes
                    // RedWord, which every index query sets to 'F'.
                    raldalinOrder.ShopId = shopId;
                    raldalinOrder.OrderState = item.RedWord;

                    item.OrderItems = item.OrderDetail.Sum(p => p.Qty);
                    // Serialised after OrderDetail is filled and OrderItems summed, so the stored
                    // JSON includes the lines and the quantity total.
                    raldalinOrder.OriginalInfo = item.GetJsonByObj();
                    raldalinOrder.UploadExtractOrder = item;
                    sList.Add(raldalinOrder);
                }
            }
            return sList;
        }
        #endregion


        #region 删除的订单

        /// <summary>
        /// Lists local records of this shop with IsSync &gt;= 0 and BillUpdateTime within
        /// [beginTime, endTime) whose ERP bill no longer exists or has is_del other than 0, one
        /// UNION ALL branch each for sales, purchase and stock-count types. Unlike the extract
        /// queries, the window excludes its end and is tested on the stored BillUpdateTime rather
        /// than the ERP revise_at.
        /// </summary>
        public override List<RaldalinExtractDeleteOrderInfo> GetDeleteOrderInfo(IDataBase db, QueryPageParam pageParam)
        {
            // Reads the lowercase beginTime and endTime keys, while the extract methods read
            // BeginTime and EndTime.
            pageParam.dicWhere.TryGetValue("beginTime", out string beginTime);
            pageParam.dicWhere.TryGetValue("endTime", out string endTime);
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("beginTime", beginTime);
            db.AddInParam("endTime", endTime);

            //说明：遍历出基础档案表有部分记录丢失的单据
            string sql = $@"	
                    SELECT a.OrderType AS ErpOrderType,a.ErpOrderId,a.ErpOrderNo
	                FROM RaldalinExtractOrder a
	                LEFT JOIN  sales b on a.ErpOrderId=b.id and b.is_del=0
	                where a.shopId=@shopId and a.OrderType in ('销售单','销售退货单') and A.IsSync>=0  and a.BillUpdateTime>=@beginTime and a.BillUpdateTime<@endTime and b.id is NULL
	
	                union all 
	
	                SELECT a.OrderType AS ErpOrderType,a.ErpOrderId,a.ErpOrderNo
	                FROM RaldalinExtractOrder a
	                LEFT JOIN  purs b on a.ErpOrderId=b.id and b.is_del=0
	                where  a.shopId=@shopId and a.OrderType in ('采购单','采购退货单')  and A.IsSync>=0   and a.BillUpdateTime>=@beginTime and a.BillUpdateTime<@endTime and b.id is NULL	
	
	                union all 
	
	                SELECT a.OrderType AS ErpOrderType,a.ErpOrderId,a.ErpOrderNo
	                FROM RaldalinExtractOrder a
	                LEFT JOIN  inventories b on a.ErpOrderId=b.id and b.is_del=0
	                where  a.shopId=@shopId and a.OrderType in ('盘点单')  and A.IsSync>=0   and a.BillUpdateTime>=@beginTime and a.BillUpdateTime<@endTime and b.id is NULL
	           ";

            // Each row carries the stored OrderType as ErpOrderType together with the bill id and
            // number.
            var res = db.GetDataTable(sql).ToList<RaldalinExtractDeleteOrderInfo>(false);
            return res;
        }

        #endregion
    }
}
