/*
 * Keeps two local staging tables, RaldalinExtractOrderOriginal and
 * RaldalinExtractOrderItemsOriginal, in step with approved sales-outbound and sales-return bills
 * read through db.MultiDb.DB. These SQL Server queries use NOLOCK and GETDATE. The local side runs
 * SQLite-style statements such as strftime, DATETIME() and VACUUM. GetSalesWarehousingReceiptList
 * drives a run: it purges old share logs, then DoWhileOrder wipes staging and pages through
 * outbound bills and then return bills, writing headers and then details for each page. After
 * that, GetSaleOrderList pages through the staging rows that differ from RALDALINExtractOrder and
 * attaches their details through GetOrderList. clearBillChange and GetDeleteOrderInfo also compare
 * against staging, so their results depend on a rebuild having run first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Threading;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Interface;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base
{
    /// <summary>
    /// Sync strategy for sales-outbound and sales-return bills. Each run first rebuilds the local
    /// "Original" staging tables from the ERP database. It then compares them with
    /// RALDALINExtractOrder to decide what to upload and which synced bills have vanished at the
    /// source.
    /// </summary>
    public class ExtractOrder : IExtractOrder
    {
        /// <summary>
        /// Always true for this strategy, regardless of shop or configuration; callers read it as a
        /// fixed flag.
        /// </summary>
        public override bool isDescExecDeleteTask
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns Int32.MaxValue, so this strategy places no page-index limit of its own; the page
        /// counts carried by each PageResult are what end the loops shown here.
        /// </summary>
        public override int GetMaxPageIndex()
        {
            return Int32.MaxValue;
        }

        /// <summary>
        /// Prunes local records that no longer match freshly rebuilt staging, so that
        /// GetSaleOrderList offers them for upload again. It then drops staging headers that have
        /// no item rows. Only ErpOrderIds present in staging are compared, because of the INNER
        /// JOINs. Bills missing from staging entirely are left for GetDeleteOrderInfo.
        /// </summary>
        public virtual void clearBillChange(IDataBase db)
        {

            // The 90-day cutoff matches the DATEADD(DAY,-90,...) window used by the ERP header
            // queries, so only bills that staging can still hold are compared.
            DateTime billCreateTime = DateTime.Now.AddDays(-90);
            // Deletes a synced bill when its stored totals differ from the staging item rows. For
            // example, stored DetailQty 10 with DetailRowCount 2 survives if staging holds rows
            // with qty 4 and -6: ABS sums them to 10 and the count is 2. A third row, or a qty
            // changed to 5, deletes it. Both sides are rounded to 6 places so floating-point noise
            // alone does not trigger a delete.
            String delSql = @"delete from  RALDALINExtractOrder 
                            where ErpOrderId IN(
                                select a.ErpOrderId 
                                from RALDALINExtractOrder a
	                            INNER JOIN (		
		                            SELECT ErpOrderId,round(sum(ABS(qty)),6) as DetailQty,count(*) as DetailRowCount from  RaldalinExtractOrderItemsOriginal
		                            GROUP BY ErpOrderId
	                            ) b on a.ErpOrderId=b.ErpOrderId
	                            where   (round(a.DetailQty,6)!=b.DetailQty or a.DetailRowCount!=b.DetailRowCount) and DATETIME(A.BillCreateTime) >= DATETIME('" + billCreateTime.ToDateStr() + @"') );";

            //客户编码和名称与原始单据不同的
            delSql += @"delete from RALDALINExtractOrder where ErpOrderId in (select a.ErpOrderId from RALDALINExtractOrder a INNER join RaldalinExtractOrderOriginal b on a.ErpOrderId = b.ErpOrderId where a.ErpUserCode <> b.ErpUserCode and a.ErpUserName <> b.ErpUserName) and DATETIME(BillDate) >= DATETIME('" + billCreateTime.ToDateStr() + "');";

            // Both DELETE statements go in one batch. Removing the RALDALINExtractOrder row is
            // what makes GetSaleOrderList's "b.ID is null" test select the bill again on the next
            // read.
            db.ExecSQL(delSql);

            //把明细为空的单据删掉
            db.ExecSQL("delete from RaldalinExtractOrderOriginal where ErpOrderId in ( select ErpOrderId from ( select a.ErpOrderId,a.ErpOrderNo,count(b.ErpOrderId) count from RaldalinExtractOrderOriginal a  left join RaldalinExtractOrderItemsOriginal b on b.ErpOrderId=a.ErpOrderId and b.ErpOrderNo=a.ErpOrderNo  group by a.ErpOrderId,a.ErpOrderNo  ) t where t.count = 0)");
        }

        /// <summary>
        /// 获取单据删除信息 
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        public override List<RaldalinExtractDeleteOrderInfo> GetDeleteOrderInfo(IDataBase db, QueryPageParam pageParam)
        {

            // The 30-day window is narrower than the 90-day staging window. A synced bill is
            // therefore only reported as deleted while its source bill would still fall inside the
            // ERP query's date range.
            DateTime beginTime = DateTime.Now.AddDays(-30);
            DateTime endTime = DateTime.Now;
            // Finds synced bills for this shop with IsSync >= 0 that have no staging row with the
            // same id, number and order type. Because staging holds only approved (FDOCUMENTSTATUS
            // 'C') bills modified within 90 days, "missing" means the ERP no longer returns the
            // bill through those queries. The OrderType match relies on staging storing the enum
            // description written by getBillTypeCode.
            String sql = @" SELECT a.Id,a.OrderType AS ErpOrderType,a.ErpOrderId,a.ErpOrderNo
                     FROM RaldalinExtractOrder a
                     LEFT JOIN RaldalinExtractOrderOriginal b ON a.ErpOrderId=b.ErpOrderId and a.ErpOrderNo=b.ErpOrderNo and a.OrderType=b.OrderType
                     WHERE b.ErpOrderId IS NULL AND   A.shopid=" + pageParam.shopId.ToString() + String.Format(@" 
                    and  datetime(A.BillCreateTime)  BETWEEN '{0:yyyy-MM-dd HH:mm:ss}' and '{1:yyyy-MM-dd HH:mm:ss}' and A.IsSync>=0", beginTime, endTime);

            // Callers always get a list: a null table or zero rows both produce an empty list,
            // never null.
            DataTable dt = db.GetDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.ToEntitiyList<RaldalinExtractDeleteOrderInfo>();
            }
            else
            {
                return new List<RaldalinExtractDeleteOrderInfo>();
            }
        }

        //获取销售
        public string GetSaleIndexOriginalSql(ExtractQueryPageParam pageParam, string InitialWhere)
        {
            // Header query for outbound bills, run against the ERP connection. Only approved bills
            // ('C') whose modify date, or create date when the modify date is null, lies within
            // the last 90 days are returned. InitialWhere is appended verbatim after that
            // condition, so a configured fragment must begin with its own AND/OR. Totals come from
            // the FIN table through ABS, so they are never negative. Warehouse columns are blank
            // here, and GetOrderList fills them from the first detail row. Style 120 formats the
            // timestamps as "yyyy-mm-dd hh:mi:ss".
            return @"
                  SELECT a.* FROM (
	                        select 
		                        A.FID  ErpOrderId,
		                        A.FBILLNO  ErpOrderNo,
		                        '销售出库单'   OrderTypeCode,
		                        '销售出库单'   OrderType,
		                        a.FCUSTOMERID ErpUserId,
		                        b.fnumber ErpUserCode,
		                        B2.fname   ErpUserName,
		                        A.FDATE  BillDate,
	                            convert(varchar,a.FCREATEDATE,120)  BillCreateTime,
                                convert(varchar,ISNULL(A.FMODIFYDATE,A.FCREATEDATE),120)   BillUpdateTime,
		                        CAST('' AS VARCHAR(1)) EcOrderNo,
		                        CAST('' AS VARCHAR(1)) EcUserId,
		                        CAST('' AS VARCHAR(1)) EcUserCode,
		                        CAST('' AS VARCHAR(1)) EcUserName,
		                        'F' RedWord,
		                        ABS(fin.FBILLCOST) OrderTradeTotal,
		                        ABS(fin.FBILLAMOUNT) OrderTotal,
		                        0 OrderPreferentialTotal,
		                        0 OrderFreight,
		                        ABS(fin.FBILLALLAMOUNT) OrderTaxTotal,	
		                        CAST('' AS VARCHAR(1)) WarehouseId,
		                        CAST('' AS VARCHAR(1)) WarehouseNo,
		                        CAST('' AS VARCHAR(1)) WarehouseName
		                        FROM T_SAL_OUTSTOCK A  (nolock)		
		                        LEFT JOIN dbo.T_BD_CUSTOMER B (NOLOCK) ON A.FCUSTOMERID=B.fcustid 
		                        left join T_BD_CUSTOMER_L B2 (NOLOCK) ON B.fcustid=B2.fcustid 
		                        LEFT JOIN T_SAL_OUTSTOCKFIN FIN (NOLOCK) ON a.FID = FIN.FID 
		                        WHERE A.FDOCUMENTSTATUS='C'  AND  cast(ISNULL(A.FMODIFYDATE,A.FCREATEDATE) as datetime) >= DATEADD(DAY,-90,GETDATE()) " + InitialWhere + @"
                        ) A  ";
        }

        public string GetBuyIndexSql(ExtractQueryPageParam pageParam)
        {
            return @"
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
		                        '01' as WarehouseId,
		                        '01' as WarehouseNo,
		                        '正品仓' as WarehouseName
		                        FROM purs a 
		                        INNER JOIN companies b ON A.company_id=b.id
		                        where a.is_del = 0 and a.revise_at >= @beginTime and a.revise_at <= @endTime
                        ) A
                        LEFT JOIN RALDALINExtractOrder B ON A.ErpOrderId=b.ErpOrderId  and B.OrderType in ('采购单','采购退货单')  and b.ShopId=@shopId
                       " + (pageParam.isRedo ? "" : @" WHERE  (B.ID IS NULL OR  A.BillUpdateTime !=  strftime('%Y-%m-%d %H:%M:%S', B.BillUpdateTime) )") + @"   ";
        }

        //销售退回
        public string GetSaleBackIndexOriginalSql(ExtractQueryPageParam pageParam, string InitialWhere)
        {
            // Same shape as the outbound header query, but it reads T_SAL_RETURNSTOCK and takes
            // the customer from FRETCUSTID. The OrderTypeCode literal here makes getBillTypeCode
            // return BackSale for these rows. The 90-day, approval and InitialWhere rules are
            // identical.
            return @"
                  SELECT a.* FROM (
	                       SELECT	
		                    A.FID  ErpOrderId,
		                    A.FBILLNO  ErpOrderNo,
		                    '销售退货单'   OrderTypeCode,
		                    '销售退货单'   OrderType,
		                    a.FRETCUSTID ErpUserId,
		                    b.fnumber ErpUserCode,
		                    B2.fname   ErpUserName,
		                    A.FDATE  BillDate,
                            convert(varchar,a.FCREATEDATE,120)  BillCreateTime,
                            convert(varchar,ISNULL(A.FMODIFYDATE,A.FCREATEDATE),120)   BillUpdateTime,	                       
		                    CAST('' AS VARCHAR(1)) EcOrderNo,
		                    CAST('' AS VARCHAR(1)) EcUserId,
		                    CAST('' AS VARCHAR(1)) EcUserCode,
		                    CAST('' AS VARCHAR(1)) EcUserName,
		                     'F' RedWord,
		                    ABS(fin.FBILLCOST) OrderTradeTotal,
		                    ABS(fin.FBILLAMOUNT) OrderTotal,
		                    0 OrderPreferentialTotal,
		                    0 OrderFreight,
		                    ABS(fin.FBILLALLAMOUNT) OrderTaxTotal,	
		                    CAST('' AS VARCHAR(1)) WarehouseId,
		                    CAST('' AS VARCHAR(1)) WarehouseNo,
		                    CAST('' AS VARCHAR(1)) WarehouseName
		                    FROM T_SAL_RETURNSTOCK A  (nolock)		
		                    LEFT JOIN T_BD_CUSTOMER B (NOLOCK) ON A.FRETCUSTID=B.fcustid 
		                    left join T_BD_CUSTOMER_L B2 (NOLOCK) ON B.fcustid=B2.fcustid 
		                    LEFT JOIN T_SAL_RETURNSTOCKFIN FIN (NOLOCK) ON a.FID = FIN.FID 
		                        WHERE A.FDOCUMENTSTATUS='C'  AND  cast(ISNULL(A.FMODIFYDATE,A.FCREATEDATE) as datetime) >= DATEADD(DAY,-90,GETDATE()) " + InitialWhere + @" 
                        ) A   ";
        }


        /// <summary>
        /// Item query for one page of outbound bills. The ids are joined with commas and inlined,
        /// so they must be numeric FIDs and the list must not be empty, since "IN ()" is invalid
        /// SQL. The caller only builds it after a non-empty header page. The INNER JOINs on
        /// material tables drop entry rows with no matching material, name or base record. Such
        /// rows never reach staging, which also lowers the DetailRowCount that clearBillChange
        /// compares. Quantities are in the base unit, and UnitRate is fixed at 1 so sale unit and
        /// base unit coincide. DisMoney is FAMOUNT minus FDISCOUNT.
        /// </summary>
        public String GetSaleDetailOriginalSql(List<string> ids)
        {
            return @"
                        SELECT
                        a.FID ErpOrderId,
				        a.FBILLNO ErpOrderNo,
				        b.FMATERIALID   ErpProductId,
				        b.FNUMBER   ErpProductNo,
				        b2.FNAME   ErpProductName,
				        ''   ErpProductBrandName,
				        c.FBASEUNITID UnitId,
				        unit.FNAME UnitName,
				        bbase.FBARCODE UnitBarCode,
				        c.FBASEUNITID SaleUnitId,
				        unit.FNAME SaleUnitName,
				        bbase.FBARCODE  SaleUnitBarCode,
				        cf.FSALBASEQTY Qty,
				        cf.FSALBASEQTY SaleQty,
				        1 UnitRate,
				        CAST('' AS VARCHAR(1)) EcProductId,
				        CAST('' AS VARCHAR(1)) EcProductNo,
				        CAST('' AS VARCHAR(1)) EcProductName,
				        cf.FPRICE  Price,		 
				        cf.FAMOUNT  Money,
				        cf.FDISCOUNTRATE Discount,
				        cf.FPRICE  DisPrice,
				        (cf.FAMOUNT - cf.FDISCOUNT)  DisMoney,
				        cf.FTAXRATE  TaxRate,
				        cf.FTAXAMOUNT Tax,
				        cf.FTAXPRICE  TaxedPrice,
				        cf.FALLAMOUNT  TaxMoney,
				        c.FSTOCKID AS WarehouseId,
				        stock.FNUMBER AS WarehouseNo,
				        stock2.FNAME AS WarehouseName,
				        CAST('' AS VARCHAR(1))  ProductType,
				       'F' RedWord,
				        CAST('' AS VARCHAR(1))  Standard,
				        CAST('' AS VARCHAR(1))   Model,
				        c.FLOT_TEXT  JobNumber,
				        ISNULL(CONVERT(VARCHAR(11),c.FPRODUCEDATE,121),'')  OutFactoryDate,
				        ISNULL(CONVERT(VARCHAR(11),c.FEXPIRYDATE,121),'')  UsefulEndDate,
				        1 UsedType 
				        FROM T_SAL_OUTSTOCK a (NOLOCK) 
				        INNER JOIN T_SAL_OUTSTOCKENTRY c(NOLOCK) ON a.FID = c.FID	
				        inner join T_SAL_OUTSTOCKENTRY_F cf (NOLOCK) on c.FENTRYID = cf.FENTRYID 
				        INNER JOIN  T_BD_MATERIAL b (NOLOCK) ON c.FMATERIALID=b.FMATERIALID 
				        inner join  T_BD_MATERIAL_L b2 (NOLOCK) ON c.FMATERIALID=b2.FMATERIALID 
				        inner join t_bd_materialbase bbase (NOLOCK) on b.FMATERIALID = bbase.FMATERIALID 
				        left join T_BD_UNIT_L unit (NOLOCK) on c.FBASEUNITID = unit.FUNITID 
				        LEFT JOIN T_BD_STOCK stock (NOLOCK) on c.FSTOCKID = stock.FSTOCKID
				        LEFT JOIN T_BD_STOCK_L stock2 (NOLOCK) on c.FSTOCKID = stock2.FSTOCKID
                        where  A.FID IN (" + String.Join(",", ids) + ")";
        }

        /// <summary>
        /// Return-bill counterpart of GetSaleDetailOriginalSql, reading the RETURNSTOCK entry
        /// tables. Rows are tagged UsedType 2 instead of 1. Production and expiry dates are cut to
        /// their date part, and a null date becomes ''.
        /// </summary>
        public String GetSaleBackDetailOriginalSql(List<string> ids)
        {
            return @"
                    SELECT
                    a.FID ErpOrderId,
				    a.FBILLNO ErpOrderNo,
				    b.FMATERIALID   ErpProductId,
				    b.FNUMBER   ErpProductNo,
				    b2.FNAME   ErpProductName,
				    ''   ErpProductBrandName,
				    c.FBASEUNITID UnitId,
				    unit.FNAME UnitName,
				    bbase.FBARCODE UnitBarCode,
				    c.FBASEUNITID SaleUnitId,
				    unit.FNAME SaleUnitName,
				    bbase.FBARCODE  SaleUnitBarCode,
				    cf.FSALBASEQTY Qty,
				    cf.FSALBASEQTY SaleQty,
				    1 UnitRate,
				    CAST('' AS VARCHAR(1)) EcProductId,
				    CAST('' AS VARCHAR(1)) EcProductNo,
				    CAST('' AS VARCHAR(1)) EcProductName,
				    cf.FPRICE  Price,		 
				    cf.FAMOUNT  Money,
				    cf.FDISCOUNTRATE Discount,
				    cf.FPRICE  DisPrice,
				    (cf.FAMOUNT - cf.FDISCOUNT)  DisMoney,
				    cf.FTAXRATE  TaxRate,
				    cf.FTAXAMOUNT Tax,
				    cf.FTAXPRICE  TaxedPrice,
				    cf.FALLAMOUNT  TaxMoney,
				    c.FSTOCKID AS WarehouseId,
				    stock.FNUMBER AS WarehouseNo,
				    stock2.FNAME AS WarehouseName,
				    CAST('' AS VARCHAR(1))  ProductType,
				    'F' RedWord,
				    CAST('' AS VARCHAR(1))  Standard,
				    CAST('' AS VARCHAR(1))   Model,
				    c.FLOT_TEXT  JobNumber,
				    ISNULL(CONVERT(VARCHAR(11),c.FPRODUCEDATE,121),'')  OutFactoryDate,
				    ISNULL(CONVERT(VARCHAR(11),c.FEXPIRYDATE,121),'')  UsefulEndDate,
				    2 UsedType 
				    FROM T_SAL_RETURNSTOCK a (NOLOCK) 
				    INNER JOIN T_SAL_RETURNSTOCKENTRY c(NOLOCK) ON a.FID = c.FID	
				    inner join T_SAL_RETURNSTOCKENTRY_F cf (NOLOCK) on c.FENTRYID = cf.FENTRYID 
				    INNER JOIN  T_BD_MATERIAL b (NOLOCK) ON c.FMATERIALID=b.FMATERIALID 
				    inner join  T_BD_MATERIAL_L b2 (NOLOCK) ON c.FMATERIALID=b2.FMATERIALID 
				    inner join t_bd_materialbase bbase (NOLOCK) on b.FMATERIALID = bbase.FMATERIALID 
				    left join T_BD_UNIT_L unit (NOLOCK) on c.FBASEUNITID = unit.FUNITID 
				    LEFT JOIN T_BD_STOCK stock (NOLOCK) on c.FSTOCKID = stock.FSTOCKID
				    LEFT JOIN T_BD_STOCK_L stock2 (NOLOCK) on c.FSTOCKID = stock2.FSTOCKID
                    where A.FID IN  (" + String.Join(",", ids) + ")";
        }

        #region 提取销售单据

        /// <summary>
        ///  销售
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        public override PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // With both flags set, this call extracts nothing and returns an empty result without
            // touching staging.
            if (pageParam.isGetFull && pageParam.isAutoFullRedo)
            {
                return new PageResult<List<RaldalinExtractOrder>>();
            }

            // A full extraction that is not an automatic redo first clears the shop's extract redo
            // log for bills, then proceeds with the normal rebuild.
            if (pageParam.isGetFull && !pageParam.isAutoFullRedo)
            {
                ETLSyncTimesHelper.removeExtractRedoLogFile(pageParam.shopId.ToString(), EnumETLSyncTimesType.bill);
            }

            // DoWhileOrder only reads shopId and cfg from this clone and pages with its own
            // parameter object. The caller's pageParam therefore reaches GetSaleOrderList with its
            // pageIndex and dicWhere untouched.
            var oContactParam = pageParam.Clone() as ExtractQueryPageParam;

            // The share-log purge runs on every call, before the staging rebuild.
            DeleteShareLog(db);

            // Every call rebuilds staging, whatever pageIndex was requested. GetSaleOrderList then
            // reads the tables this step just refilled, so the two calls must stay in this order.
            DoWhileOrder(db, oContactParam);

            return GetSaleOrderList(db, pageParam);
        }

        /// <summary>
        /// Reads one page of staging headers that need uploading, loads all their item rows in a
        /// single query, and hands both to GetOrderList. rowCount and pageCount are filled as soon
        /// as the page has rows, even if no details are found and data is left unset.
        /// </summary>
        public virtual PageResult<List<RaldalinExtractOrder>> GetSaleOrderList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            PageResult<List<RaldalinExtractOrder>> resultInfo = new PageResult<List<RaldalinExtractOrder>>
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,
                rowCount = 0
            };
            int rowCount, pageCount;
            // A staging bill is selected when no synced record matches its id, number and type,
            // when its update time differs once both sides are cast to datetime, or when the
            // synced record has IsSync = -1.
            string sql = @"select a.* from RaldalinExtractOrderOriginal a left join RALDALINExtractOrder b on a.ErpOrderId = b.ErpOrderId AND A.ErpOrderNo=B.ErpOrderNo AND a.OrderType=b.OrderType  where b.ID is null or  CAST(a.BillUpdateTime as datetime) <> CAST(b.BillUpdateTime as datetime) or b.IsSync = -1 ";
            // In redo mode, change detection is skipped and every staging bill is returned. If
            // dicWhere carries a non-empty "orderNo", only bills with that ErpOrderNo are
            // returned.
            if (pageParam.isRedo)
            {
                String orderNo = null;
                // When the key is absent, TryGetValue leaves orderNo null and no filter is added.
                pageParam.dicWhere.TryGetValue("orderNo", out orderNo);
                sql = "select a.* from RaldalinExtractOrderOriginal a ";
                if (!orderNo.IsNullOrEmpty())
                {
                    sql += " where a.ErpOrderNo = @orderNo";
                    db.AddInParam("orderNo", orderNo);
                }
            }

            // The query is wrapped as derived table y so that the db paging helper can page it by
            // y.ErpOrderId using PageSize.
            db.AddSelect("(" + sql + ")y", "y.ErpOrderId");
            db.PageSize = pageParam.pageSize;
            var dt = db.GetResultToTable(pageParam.pageIndex, out rowCount, out pageCount);
            // A null or empty page returns the initial result: pageCount and rowCount stay 0 and
            // data stays unset.
            if (dt == null || dt.Rows.Count <= 0)
                return resultInfo;

            resultInfo.rowCount = rowCount;
            resultInfo.pageCount = pageCount;

            List<RaldalinUploadExtractOrder> list = dt.ToEntitiyList<RaldalinUploadExtractOrder>();
            // Ids are trimmed and de-duplicated before being inlined into the IN list for the item
            // lookup.
            var ids = list.Select(p => p.ErpOrderId.Trim()).Distinct().ToList();

            sql = "select * from RaldalinExtractOrderItemsOriginal where ErpOrderId in (" + ids.ToJoinSqlString() + ");";
            var dtDetails = db.GetDataTable(sql);
            // When none of the page's bills have items, the result keeps the page counts but
            // carries no data.
            if (dtDetails == null || dtDetails.Rows.Count == 0)
                return resultInfo;

            List<RaldalinUploadExtractOrderItem> detailsList = dtDetails.ToEntitiyList<RaldalinUploadExtractOrderItem>();

            //转换单据格式
            List<RaldalinExtractOrder> oldOrderlist = GetOrderList(db, pageParam.shopId, list, detailsList);

            resultInfo.data = oldOrderlist;
            return resultInfo;
        }

        /// <summary>
        /// Builds upload orders from header rows and their item rows. Items are matched on both
        /// ErpOrderId and ErpOrderNo. A header with no matching items is left out of the returned
        /// list, so the list can be shorter than the input.
        /// </summary>
        protected virtual List<RaldalinExtractOrder> GetOrderList(IDataBase db, int shopId, List<RaldalinUploadExtractOrder> list, List<RaldalinUploadExtractOrderItem> detailsList)
        {
            List<RaldalinExtractOrder> newOrderlist = new List<RaldalinExtractOrder>();

            foreach (var item in list)
            {
                List<RaldalinUploadExtractOrderItem> itemDetail = detailsList.Where(p => (p.ErpOrderId == item.ErpOrderId && p.ErpOrderNo == item.ErpOrderNo)).ToList();
                // At this point OrderItems holds the number of item rows. It is overwritten
                // further down with the quantity total.
                item.OrderItems = itemDetail.Count;//总行数

                if (itemDetail != null && itemDetail.Any())
                {
                    item.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                    item.OrderDetail.AddRange(itemDetail);
                    //暂时修正老的仓库为空的BUG
                    //修正机制
                    if (item.WarehouseId.ToInt32IfNullOrEmpty() == 0)
                    {
                        // The ERP header queries return blank warehouse columns, so when the
                        // header id converts to 0 the first item's warehouse is copied up. For
                        // example, a header WarehouseId of '' with a first item in stock 101 makes
                        // the header take 101 together with that item's number and name.
                        var one = item.OrderDetail.First();
                        item.WarehouseId = one.WarehouseId;
                        item.WarehouseNo = one.WarehouseNo;
                        item.WarehouseName = one.WarehouseName;
                    }

                    // tempOrder is created from the item while OrderItems still holds the row
                    // count, before the quantity total below is assigned.
                    RaldalinExtractOrder tempOrder = item.Copy<RaldalinExtractOrder>();
                    tempOrder.ShopId = shopId;
                    tempOrder.OrderState = item.RedWord; //单据状态
                    // This assignment happens after the copy. With three item rows of qty 2, 5 and
                    // 1, tempOrder.OrderItems is 3 while item.OrderItems becomes 8. The JSON in
                    // OriginalInfo and the attached UploadExtractOrder both carry the 8.
                    item.OrderItems = item.OrderDetail.Sum(p => p.Qty);//商品总数  
                    // OriginalInfo is serialized after the warehouse adjustment and the quantity
                    // total, so it reflects both.
                    tempOrder.OriginalInfo = item.GetJsonByObj();
                    tempOrder.UploadExtractOrder = item;
                    newOrderlist.Add(tempOrder);
                }
            }
            return newOrderlist;
        }

        /// <summary>
        /// 把获取原始单据信息并存入系统中
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinPageParam"></param>
        public virtual void DoWhileOrder(IDataBase db, ExtractQueryPageParam raldalinPageParam)
        {
            // When getSyncExtractState reports false for this shop, the method returns at once and
            // staging keeps whatever rows it already had.
            if (!ETLSyncTimesHelper.getSyncExtractState(raldalinPageParam.shopId, EnumETLSyncTimesType.bill))
                return;
            try
            {
                //创建日志
                ETLSyncTimesHelper.setInfo(raldalinPageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.start);

                //初始化
                db.ExecSQL("delete from RaldalinExtractOrderItemsOriginal;delete from RaldalinExtractOrderOriginal;");

                // ERP extraction always starts at page 1 with 50 headers per page, independent of
                // the caller's paging.
                ExtractQueryPageParam tempPageParam = new ExtractQueryPageParam { pageIndex = 1, pageSize = 50 };

                String configWhere = "";
                // The first ExtInfo entry with KeyWord "OrderWhere", if any, supplies an extra SQL
                // fragment that is appended to both ERP header queries. With no such entry, the
                // fragment is an empty string.
                var cfgs = raldalinPageParam.cfg.ExtInfo.Where(x => x.KeyWord == "OrderWhere").ToList();
                if (cfgs.Count() > 0)
                {
                    configWhere = cfgs[0].KeyValue;
                }

                //原始销售单据
                PageResult<object> tempPageResult = new PageResult<object>();
                // The page is fetched before the test, so page 1 is always read. With pageCount 3,
                // pages 1, 2 and 3 are read and the index ends at 4. With pageCount 0 (no rows),
                // only page 1 is read and the loop stops at index 2.
                do
                {
                    tempPageResult = GetOriginalSaleOrder(db, tempPageParam, configWhere);
                    tempPageParam.pageIndex++;//页码自动累加
                    // A 10 ms pause separates consecutive ERP page requests.
                    Thread.Sleep(10);
                }
                while (tempPageParam.pageIndex <= tempPageResult.pageCount);//是否继续提取下一页

                // The index is reset so that return bills also start from page 1. Without this,
                // they would start after the last outbound page.
                tempPageParam.pageIndex = 1;//页码重置
                //原始销售退回单据
                tempPageResult = new PageResult<object>();
                do
                {
                    tempPageResult = GetOriginalSaleBackOrder(db, tempPageParam, configWhere);
                    tempPageParam.pageIndex++;//页码自动累加
                    Thread.Sleep(10);
                }
                while (tempPageParam.pageIndex <= tempPageResult.pageCount);//是否继续提取下一页
                tempPageParam.pageIndex = 1;//页码重置

                //设置完成
                ETLSyncTimesHelper.setInfo(raldalinPageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.finshed);
            }
            catch (Exception ex)
            {
                // Any exception ends extraction at the failing page and is recorded through
                // setInfo with its message, not rethrown. Staging can therefore hold a partial set
                // of pages, and later steps compare against that partial set.
                ETLSyncTimesHelper.setInfo(raldalinPageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.error, ex.Message);
            }
        }
        /// <summary>
        /// 获取原始销售出库单据信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <param name="InitialWhere"></param>
        /// <returns></returns>
        public virtual PageResult<object> GetOriginalSaleOrder(IDataBase db, ExtractQueryPageParam pageParam, String InitialWhere)
        {
            // Reads one page of outbound headers from the ERP connection, fetches their items, and
            // inserts both into local staging through db. All headers of the page go in one batch.
            // Items are sent in batches of about twenty statements.
            PageResult<object> resultInfo = new PageResult<object>
            {
                pageSize = pageParam.pageSize,
                pageCount = 0
            };
            // pageIndex and pageSize are bound on the ERP connection so that its paging helper has
            // them alongside PageSize.
            db.MultiDb.DB.AddInParam("pageIndex", pageParam.pageIndex);
            db.MultiDb.DB.AddInParam("pageSize", pageParam.pageSize);
            db.MultiDb.DB.PageSize = pageParam.pageSize;

            db.MultiDb.DB.AddSelect("(" + GetSaleIndexOriginalSql(pageParam, InitialWhere) + ")y", "y.ErpOrderId");
            int rowCount, pageCount;

            // The ERP query is paged by y.ErpOrderId in the same way as the local staging reads.
            DataTable dtSale = db.MultiDb.DB.GetResultToTable(pageParam.pageIndex, out rowCount, out pageCount);
            // pageCount is recorded before the empty check, so DoWhileOrder's loop still sees the
            // page total when a page comes back empty.
            resultInfo.pageCount = pageCount;

            if (dtSale == null || dtSale.Rows.Count == 0)
            {
                return resultInfo;
            }
            List<RaldalinUploadExtractOrder> listSale = dtSale.ToEntitiyList<RaldalinUploadExtractOrder>();

            // These untrimmed ids feed the detail query. Only the values written to staging are
            // trimmed.
            List<string> ids = listSale.Select(p => p.ErpOrderId).Distinct().ToList();
            DataTable dtSaleDetail = db.MultiDb.DB.GetDataTable(GetSaleDetailOriginalSql(ids));

            string insertOrderSql = "";

            //对应插入另外两个原始表

            //循环插入单据
            EnumUpOrderType billTypeCode = EnumUpOrderType.saleOut;
            // The statement text for each header gets placeholders suffixed with its row index i,
            // for example @ErpOrderId_3. This keeps every row's parameters distinct within the one
            // concatenated batch.
            for (int i = 0; i < dtSale.Rows.Count; i++)
            {
                insertOrderSql += String.Format(@"INSERT INTO RaldalinExtractOrderOriginal (ErpOrderId, ErpOrderNo, OrderTypeCode, OrderType, ErpUserId, ErpUserCode, ErpUserName, BillDate, BillCreateTime, BillUpdateTime, RedWord, OrderTradeTotal, OrderTotal, OrderTaxTotal, WarehouseId, WarehouseNo, WarehouseName, AddTime) VALUES (@ErpOrderId_{0},@ErpOrderNo_{1},@OrderTypeCode_{2},@OrderType_{3},@ErpUserId_{4},@ErpUserCode_{5},@ErpUserName_{6},@BillDate_{7},@BillCreateTime_{8},@BillUpdateTime_{9},@RedWord_{10},@OrderTradeTotal_{11},@OrderTotal_{12},@OrderTaxTotal_{13},@WarehouseId_{14},@WarehouseNo_{15},@WarehouseName_{16},@AddTime_{17});"
                  , i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i);
                db.AddInParam("ErpOrderId_" + i, dtSale.Rows[i]["ErpOrderId"].ToString().Trim());
                // The ERP literal is mapped to an enum. Staging stores the enum's integer as
                // OrderTypeCode and its description as OrderType, not the ERP text.
                billTypeCode = getBillTypeCode(dtSale.Rows[i]["OrderTypeCode"].ToString());
                db.AddInParam("OrderTypeCode_" + i, (int)billTypeCode);
                db.AddInParam("OrderType_" + i, billTypeCode.ToDescription());
                db.AddInParam("ErpOrderNo_" + i, dtSale.Rows[i]["ErpOrderNo"].ToString().Trim());
                db.AddInParam("ErpUserId_" + i, dtSale.Rows[i]["ErpUserId"]);
                db.AddInParam("ErpUserCode_" + i, dtSale.Rows[i]["ErpUserCode"]);
                db.AddInParam("ErpUserName_" + i, dtSale.Rows[i]["ErpUserName"]);
                db.AddInParam("BillDate_" + i, dtSale.Rows[i]["BillDate"]);
                db.AddInParam("BillCreateTime_" + i, dtSale.Rows[i]["BillCreateTime"]);
                // The outbound BillUpdateTime is written with ToDateTimeStrMiniseconds, while
                // returns use ToDateTimeStr. GetSaleOrderList casts both sides to datetime before
                // comparing.
                db.AddInParam("BillUpdateTime_" + i, dtSale.Rows[i]["BillUpdateTime"].ToDateTimeStrMiniseconds());
                db.AddInParam("RedWord_" + i, dtSale.Rows[i]["RedWord"]);
                db.AddInParam("OrderTradeTotal_" + i, dtSale.Rows[i]["OrderTradeTotal"]);
                db.AddInParam("OrderTotal_" + i, dtSale.Rows[i]["OrderTotal"]);
                db.AddInParam("OrderTaxTotal_" + i, dtSale.Rows[i]["OrderTaxTotal"]);
                db.AddInParam("WarehouseId_" + i, dtSale.Rows[i]["WarehouseId"]);
                db.AddInParam("WarehouseNo_" + i, dtSale.Rows[i]["WarehouseNo"]);
                db.AddInParam("WarehouseName_" + i, dtSale.Rows[i]["WarehouseName"]);
                // AddTime records when the row entered staging, not any ERP time.
                db.AddInParam("AddTime_" + i, DateTime.Now.ToDateTimeStr());
            }

            // With zero header rows the batch is empty and nothing is executed.
            if (!insertOrderSql.IsNullOrEmpty())
            {
                db.ExecSQL(insertOrderSql);
            }

            string insertSql = "";
            // Item rows are added the same way, with placeholders suffixed by i, and flushed in
            // batches.
            for (int i = 0; i < dtSaleDetail.Rows.Count; i++)
            {
                insertSql += String.Format(@"INSERT INTO RaldalinExtractOrderItemsOriginal (ErpOrderId, ErpOrderNo, ErpProductId, ErpProductNo, ErpProductName, ErpProductBrandName, UnitId, UnitName, UnitBarCode, SaleUnitId, SaleUnitName, SaleUnitBarCode, Qty, SaleQty, UnitRate, Price, Money, Discount, DisPrice, DisMoney, TaxRate, Tax, TaxedPrice, TaxMoney, WarehouseId, WarehouseNo, WarehouseName, ProductType, RedWord, Standard, Model, JobNumber, OutFactoryDate, UsefulEndDate, UsedType, AddTime) 
                        VALUES (@ErpOrderId_{0},@ErpOrderNo_{1},@ErpProductId_{2},@ErpProductNo_{3},@ErpProductName_{4},@ErpProductBrandName_{5},@UnitId_{6},@UnitName_{7},@UnitBarCode_{8},@SaleUnitId_{9},@SaleUnitName_{10},@SaleUnitBarCode_{11},@Qty_{12},@SaleQty_{13},@UnitRate_{14},@Price_{15},@Money_{16},@Discount_{17},@DisPrice_{18},@DisMoney_{19},@TaxRate_{20},@Tax_{21},@TaxedPrice_{22},@TaxMoney_{23},@WarehouseId_{24},@WarehouseNo_{25},@WarehouseName_{26},@ProductType_{27},@RedWord_{28},@Standard_{29},@Model_{30},@JobNumber_{31},@OutFactoryDate_{32},@UsefulEndDate_{33},@UsedType_{34},@AddTime_{35});"
                  , i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i);
                db.AddInParam("ErpOrderId_" + i, dtSaleDetail.Rows[i]["ErpOrderId"].ToString().Trim());
                db.AddInParam("ErpOrderNo_" + i, dtSaleDetail.Rows[i]["ErpOrderNo"].ToString().Trim());
                db.AddInParam("ErpProductId_" + i, dtSaleDetail.Rows[i]["ErpProductId"]);
                db.AddInParam("ErpProductNo_" + i, dtSaleDetail.Rows[i]["ErpProductNo"]);
                db.AddInParam("ErpProductName_" + i, dtSaleDetail.Rows[i]["ErpProductName"]);
                db.AddInParam("ErpProductBrandName_" + i, dtSaleDetail.Rows[i]["ErpProductBrandName"]);
                db.AddInParam("UnitId_" + i, dtSaleDetail.Rows[i]["UnitId"]);
                db.AddInParam("UnitName_" + i, dtSaleDetail.Rows[i]["UnitName"]);
                db.AddInParam("UnitBarCode_" + i, dtSaleDetail.Rows[i]["UnitBarCode"]);
                db.AddInParam("SaleUnitId_" + i, dtSaleDetail.Rows[i]["SaleUnitId"]);
                db.AddInParam("SaleUnitName_" + i, dtSaleDetail.Rows[i]["SaleUnitName"]);
                db.AddInParam("SaleUnitBarCode_" + i, dtSaleDetail.Rows[i]["SaleUnitBarCode"]);
                db.AddInParam("Qty_" + i, dtSaleDetail.Rows[i]["Qty"]);
                db.AddInParam("SaleQty_" + i, dtSaleDetail.Rows[i]["SaleQty"]);
                db.AddInParam("UnitRate_" + i, dtSaleDetail.Rows[i]["UnitRate"]);
                db.AddInParam("Price_" + i, dtSaleDetail.Rows[i]["Price"]);
                db.AddInParam("Money_" + i, dtSaleDetail.Rows[i]["Money"]);
                db.AddInParam("Discount_" + i, dtSaleDetail.Rows[i]["Discount"]);
                db.AddInParam("DisPrice_" + i, dtSaleDetail.Rows[i]["DisPrice"]);
                db.AddInParam("DisMoney_" + i, dtSaleDetail.Rows[i]["DisMoney"]);
                db.AddInParam("TaxRate_" + i, dtSaleDetail.Rows[i]["TaxRate"]);
                db.AddInParam("Tax_" + i, dtSaleDetail.Rows[i]["Tax"]);
                db.AddInParam("TaxedPrice_" + i, dtSaleDetail.Rows[i]["TaxedPrice"]);
                db.AddInParam("TaxMoney_" + i, dtSaleDetail.Rows[i]["TaxMoney"]);
                db.AddInParam("WarehouseId_" + i, dtSaleDetail.Rows[i]["WarehouseId"]);
                db.AddInParam("WarehouseNo_" + i, dtSaleDetail.Rows[i]["WarehouseNo"]);
                db.AddInParam("WarehouseName_" + i, dtSaleDetail.Rows[i]["WarehouseName"]);
                db.AddInParam("ProductType_" + i, dtSaleDetail.Rows[i]["ProductType"]);
                db.AddInParam("RedWord_" + i, dtSaleDetail.Rows[i]["RedWord"]);
                db.AddInParam("Standard_" + i, dtSaleDetail.Rows[i]["Standard"]);
                db.AddInParam("Model_" + i, dtSaleDetail.Rows[i]["Model"]);
                db.AddInParam("JobNumber_" + i, dtSaleDetail.Rows[i]["JobNumber"]);
                db.AddInParam("OutFactoryDate_" + i, dtSaleDetail.Rows[i]["OutFactoryDate"]);
                db.AddInParam("UsefulEndDate_" + i, dtSaleDetail.Rows[i]["UsefulEndDate"]);
                db.AddInParam("UsedType_" + i, dtSaleDetail.Rows[i]["UsedType"]);
                db.AddInParam("AddTime_" + i, DateTime.Now.ToDateTimeStr());

                // The first flush happens at i = 20 with rows 0–20 (21 statements). After that, a
                // flush happens every 20 rows. For 45 item rows, batches of 21, 20 and 4 are
                // executed: 0–20, 21–40, and 41–44 via the final flush.
                if (i > 0 && i % 20 == 0)
                {
                    db.ExecSQL(insertSql);
                    insertSql = "";
                }
            }
            // Sends whatever remains after the last full batch. If there are no item rows, nothing
            // is executed.
            if (!insertSql.IsNullOrEmpty())
            {
                db.ExecSQL(insertSql);
            }
            return resultInfo;
        }


        /// <summary>
        /// 获取原始销售退货单据信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <param name="InitialWhere"></param>
        /// <returns></returns>
        public virtual PageResult<object> GetOriginalSaleBackOrder(IDataBase db, ExtractQueryPageParam pageParam, String InitialWhere)
        {
            // Return-bill counterpart of GetOriginalSaleOrder. It uses the same paging, batching
            // and staging tables, and fills them from the return header and detail queries. Unlike
            // the outbound path, ids and numbers are written without Trim, and both timestamps are
            // written with ToDateTimeStr.
            PageResult<object> resultInfo = new PageResult<object>
            {
                pageSize = pageParam.pageSize,
                pageCount = 0
            };
            db.MultiDb.DB.AddInParam("pageIndex", pageParam.pageIndex);
            db.MultiDb.DB.AddInParam("pageSize", pageParam.pageSize);

            db.MultiDb.DB.PageSize = pageParam.pageSize;

            db.MultiDb.DB.AddSelect("(" + GetSaleBackIndexOriginalSql(pageParam, InitialWhere) + ")y", "y.ErpOrderId");
            int rowCount, pageCount;
            DataTable dtSale = db.MultiDb.DB.GetResultToTable(pageParam.pageIndex, out rowCount, out pageCount);
            resultInfo.pageCount = pageCount;

            if (dtSale == null || dtSale.Rows.Count == 0)
            {
                return resultInfo;
            }
            List<RaldalinUploadExtractOrder> listSale = dtSale.ToEntitiyList<RaldalinUploadExtractOrder>();
            List<string> ids = listSale.Select(p => p.ErpOrderId).Distinct().ToList();
            DataTable dtSaleDetail = db.MultiDb.DB.GetDataTable(GetSaleBackDetailOriginalSql(ids));


            //循环插入单据
            string insertOrderSql = "";
            // Each row's OrderTypeCode literal is still passed through getBillTypeCode below. The
            // stored type comes from that mapping, not from this initial value.
            EnumUpOrderType billTypeCode = EnumUpOrderType.BackSale;
            for (int i = 0; i < dtSale.Rows.Count; i++)
            {
                insertOrderSql += String.Format(@"INSERT INTO RaldalinExtractOrderOriginal (ErpOrderId, ErpOrderNo, OrderTypeCode, OrderType, ErpUserId, ErpUserCode, ErpUserName, BillDate, BillCreateTime, BillUpdateTime, RedWord, OrderTradeTotal, OrderTotal, OrderTaxTotal, WarehouseId, WarehouseNo, WarehouseName, AddTime) VALUES (@ErpOrderId_{0},@ErpOrderNo_{1},@OrderTypeCode_{2},@OrderType_{3},@ErpUserId_{4},@ErpUserCode_{5},@ErpUserName_{6},@BillDate_{7},@BillCreateTime_{8},@BillUpdateTime_{9},@RedWord_{10},@OrderTradeTotal_{11},@OrderTotal_{12},@OrderTaxTotal_{13},@WarehouseId_{14},@WarehouseNo_{15},@WarehouseName_{16},@AddTime_{17});"
                   , i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i);
                db.AddInParam("ErpOrderId_" + i, dtSale.Rows[i]["ErpOrderId"]);
                db.AddInParam("ErpOrderNo_" + i, dtSale.Rows[i]["ErpOrderNo"]);
                billTypeCode = getBillTypeCode(dtSale.Rows[i]["OrderTypeCode"].ToString());
                db.AddInParam("OrderTypeCode_" + i, (int)billTypeCode);
                db.AddInParam("OrderType_" + i, billTypeCode.ToDescription());
                db.AddInParam("ErpUserId_" + i, dtSale.Rows[i]["ErpUserId"]);
                db.AddInParam("ErpUserCode_" + i, dtSale.Rows[i]["ErpUserCode"]);
                db.AddInParam("ErpUserName_" + i, dtSale.Rows[i]["ErpUserName"]);
                db.AddInParam("BillDate_" + i, dtSale.Rows[i]["BillDate"]);
                // BillCreateTime is reformatted here, whereas the outbound path stores the ERP
                // string as returned.
                db.AddInParam("BillCreateTime_" + i, dtSale.Rows[i]["BillCreateTime"].ToDateTimeStr());
                db.AddInParam("BillUpdateTime_" + i, dtSale.Rows[i]["BillUpdateTime"].ToDateTimeStr());
                db.AddInParam("RedWord_" + i, dtSale.Rows[i]["RedWord"]);
                db.AddInParam("OrderTradeTotal_" + i, dtSale.Rows[i]["OrderTradeTotal"]);
                db.AddInParam("OrderTotal_" + i, dtSale.Rows[i]["OrderTotal"]);
                db.AddInParam("OrderTaxTotal_" + i, dtSale.Rows[i]["OrderTaxTotal"]);
                db.AddInParam("WarehouseId_" + i, dtSale.Rows[i]["WarehouseId"]);
                db.AddInParam("WarehouseNo_" + i, dtSale.Rows[i]["WarehouseNo"]);
                db.AddInParam("WarehouseName_" + i, dtSale.Rows[i]["WarehouseName"]);
                db.AddInParam("AddTime_" + i, DateTime.Now.ToDateTimeStr());


            }
            if (!insertOrderSql.IsNullOrEmpty())
            {
                db.ExecSQL(insertOrderSql);
            }
            //循环插入明细
            string insertSql = "";
            for (int i = 0; i < dtSaleDetail.Rows.Count; i++)
            {
                insertSql += String.Format(@"INSERT INTO RaldalinExtractOrderItemsOriginal (ErpOrderId, ErpOrderNo, ErpProductId, ErpProductNo, ErpProductName, ErpProductBrandName, UnitId, UnitName, UnitBarCode, SaleUnitId, SaleUnitName, SaleUnitBarCode, Qty, SaleQty, UnitRate, Price, Money, Discount, DisPrice, DisMoney, TaxRate, Tax, TaxedPrice, TaxMoney, WarehouseId, WarehouseNo, WarehouseName, ProductType, RedWord, Standard, Model, JobNumber, OutFactoryDate, UsefulEndDate, UsedType, AddTime) 
                        VALUES (@ErpOrderId_{0},@ErpOrderNo_{1},@ErpProductId_{2},@ErpProductNo_{3},@ErpProductName_{4},@ErpProductBrandName_{5},@UnitId_{6},@UnitName_{7},@UnitBarCode_{8},@SaleUnitId_{9},@SaleUnitName_{10},@SaleUnitBarCode_{11},@Qty_{12},@SaleQty_{13},@UnitRate_{14},@Price_{15},@Money_{16},@Discount_{17},@DisPrice_{18},@DisMoney_{19},@TaxRate_{20},@Tax_{21},@TaxedPrice_{22},@TaxMoney_{23},@WarehouseId_{24},@WarehouseNo_{25},@WarehouseName_{26},@ProductType_{27},@RedWord_{28},@Standard_{29},@Model_{30},@JobNumber_{31},@OutFactoryDate_{32},@UsefulEndDate_{33},@UsedType_{34},@AddTime_{35});"
                  , i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i);
                db.AddInParam("ErpOrderId_" + i, dtSaleDetail.Rows[i]["ErpOrderId"]);
                db.AddInParam("ErpOrderNo_" + i, dtSaleDetail.Rows[i]["ErpOrderNo"]);
                db.AddInParam("ErpProductId_" + i, dtSaleDetail.Rows[i]["ErpProductId"]);
                db.AddInParam("ErpProductNo_" + i, dtSaleDetail.Rows[i]["ErpProductNo"]);
                db.AddInParam("ErpProductName_" + i, dtSaleDetail.Rows[i]["ErpProductName"]);
                db.AddInParam("ErpProductBrandName_" + i, dtSaleDetail.Rows[i]["ErpProductBrandName"]);
                db.AddInParam("UnitId_" + i, dtSaleDetail.Rows[i]["UnitId"]);
                db.AddInParam("UnitName_" + i, dtSaleDetail.Rows[i]["UnitName"]);
                db.AddInParam("UnitBarCode_" + i, dtSaleDetail.Rows[i]["UnitBarCode"]);
                db.AddInParam("SaleUnitId_" + i, dtSaleDetail.Rows[i]["SaleUnitId"]);
                db.AddInParam("SaleUnitName_" + i, dtSaleDetail.Rows[i]["SaleUnitName"]);
                db.AddInParam("SaleUnitBarCode_" + i, dtSaleDetail.Rows[i]["SaleUnitBarCode"]);
                db.AddInParam("Qty_" + i, dtSaleDetail.Rows[i]["Qty"]);
                db.AddInParam("SaleQty_" + i, dtSaleDetail.Rows[i]["SaleQty"]);
                db.AddInParam("UnitRate_" + i, dtSaleDetail.Rows[i]["UnitRate"]);
                db.AddInParam("Price_" + i, dtSaleDetail.Rows[i]["Price"]);
                db.AddInParam("Money_" + i, dtSaleDetail.Rows[i]["Money"]);
                db.AddInParam("Discount_" + i, dtSaleDetail.Rows[i]["Discount"]);
                db.AddInParam("DisPrice_" + i, dtSaleDetail.Rows[i]["DisPrice"]);
                db.AddInParam("DisMoney_" + i, dtSaleDetail.Rows[i]["DisMoney"]);
                db.AddInParam("TaxRate_" + i, dtSaleDetail.Rows[i]["TaxRate"]);
                db.AddInParam("Tax_" + i, dtSaleDetail.Rows[i]["Tax"]);
                db.AddInParam("TaxedPrice_" + i, dtSaleDetail.Rows[i]["TaxedPrice"]);
                db.AddInParam("TaxMoney_" + i, dtSaleDetail.Rows[i]["TaxMoney"]);
                db.AddInParam("WarehouseId_" + i, dtSaleDetail.Rows[i]["WarehouseId"]);
                db.AddInParam("WarehouseNo_" + i, dtSaleDetail.Rows[i]["WarehouseNo"]);
                db.AddInParam("WarehouseName_" + i, dtSaleDetail.Rows[i]["WarehouseName"]);
                db.AddInParam("ProductType_" + i, dtSaleDetail.Rows[i]["ProductType"]);
                db.AddInParam("RedWord_" + i, dtSaleDetail.Rows[i]["RedWord"]);
                db.AddInParam("Standard_" + i, dtSaleDetail.Rows[i]["Standard"]);
                db.AddInParam("Model_" + i, dtSaleDetail.Rows[i]["Model"]);
                db.AddInParam("JobNumber_" + i, dtSaleDetail.Rows[i]["JobNumber"]);
                db.AddInParam("OutFactoryDate_" + i, dtSaleDetail.Rows[i]["OutFactoryDate"]);
                db.AddInParam("UsefulEndDate_" + i, dtSaleDetail.Rows[i]["UsefulEndDate"]);
                db.AddInParam("UsedType_" + i, dtSaleDetail.Rows[i]["UsedType"]);
                db.AddInParam("AddTime_" + i, DateTime.Now.ToDateTimeStr());

                // Same batching threshold as the outbound details: 21 statements in the first
                // batch, then 20 per batch.
                if (i > 0 && i % 20 == 0)
                {
                    db.ExecSQL(insertSql);
                    insertSql = "";
                }
            }
            if (!insertSql.IsNullOrEmpty())
            {
                db.ExecSQL(insertSql);
            }
            return resultInfo;
        }

        /// <summary>
        /// Deletes rows older than 45 days from the three share-log tables, then runs VACUUM in the
        /// same batch. VACUUM rebuilds the database file so that the space freed by the deletes is
        /// returned.
        /// </summary>
        public void DeleteShareLog(IDataBase db)
        {
            DateTime clearTime = DateTime.Now.AddDays(-45);
            String sql = "";

            // The cutoff is a "yyyy-MM-dd" string compared with CREATETIME as text, so rows dated
            // earlier than midnight at the start of the cutoff day are removed. This works as a
            // date order only while CREATETIME uses the same leading year-month-day layout.
            sql += @"delete from RaldalinExtractOrderShareLog where CREATETIME < '" + clearTime.ToString("yyyy-MM-dd") + "';";
            sql += @"delete from RaldalinExtractOrderItemShareLog where CREATETIME < '" + clearTime.ToString("yyyy-MM-dd") + "';";
            sql += @"delete from QCTEXTRACTSTOCKShareLog where CREATETIME < '" + clearTime.ToString("yyyy-MM-dd") + "';";
            sql += @"VACUUM;";
            db.ExecSQL(sql);
        }

        /// <summary>
        /// Maps an ERP bill-type label, trimmed first, to an upload order type. Two labels map to
        /// saleOut and two to BackSale.
        /// </summary>
        private EnumUpOrderType getBillTypeCode(string erpBillType)
        {
            switch (erpBillType.Trim())
            {
                case "销售单":
                case "销售出库单":
                    return EnumUpOrderType.saleOut;
                case "销售退货单":
                case "退货单":
                    return EnumUpOrderType.BackSale;
            }
            // Any other label, including an empty one, falls through to saleOut, so an unknown
            // type is stored as an outbound sale rather than raising an error.
            return EnumUpOrderType.saleOut;
        }


        #endregion
    }
}
