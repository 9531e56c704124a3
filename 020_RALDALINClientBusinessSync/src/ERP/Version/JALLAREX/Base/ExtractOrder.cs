/*
 * Reads finished bills (USESTATE '06') of four kinds from the ERP tables and turns them into order
 * records with their line items: sales, purchases, sales returns and purchase returns. For each
 * kind, a header builder makes one Oracle-style SQL query. It limits bills to a time window and
 * filters them against rows already saved in RaldalinExtractOrder. A matching detail builder then
 * fetches the lines for one page of bill ids. GetSalesWarehousingReceiptList runs the four kinds
 * in turn through BeginQuery, which pages with GetOrderIndexList, which pairs headers and lines
 * through GetOrderList, all appending into one shared list. GetDeleteOrderInfo separately finds
 * stored sale and sale-return records whose bill is gone.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Data;
using RALDALIN.Client.Infrastructure.Extension;
using System.Linq;
using System.Threading;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JALLAREX.Base
{
    /// <summary>
    /// Overrides members of IExtractOrder. Each header SQL builder takes the shared page
    /// parameters, and each detail builder takes the comma-joined id list built from one page of
    /// headers.
    /// </summary>
    public class ExtractOrder : IExtractOrder
    {
        /// <summary>
        /// Doubles each single quote so a time value stays inside its quoted SQL literal; for
        /// example a'b becomes a''b. Null comes back as null, which string.Format then writes as an
        /// empty string.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Builds the header query for sale bills. The time bounds come from the dicWhere keys
        /// BeginTime and EndTime. They must be text in year-month-day 24-hour time form, because
        /// TO_DATE parses them with that mask, and BETWEEN makes both ends inclusive on CDATE.
        /// </summary>
        private string GetSaleOrderIndexSql(ExtractQueryPageParam pageParam)
        {
            string beginTime = null;
            string endTime = null;
            pageParam.dicWhere.TryGetValue("BeginTime", out beginTime);
            pageParam.dicWhere.TryGetValue("EndTime", out endTime);

            // Keeps a bill only if it has no saved extraction row for this shop, or its saved row
            // has IsSync -1, or its saved update time differs from the bill's CDATE when both are
            // printed to the second. A bill already saved with the same CDATE is therefore
            // skipped, so unchanged bills are not pulled again.
            string wherStr = " AND (Q.ID IS NULL or q.IsSync=-1 or TO_CHAR(q.BillUpdateTime,'yyyy-mm-dd hh24:mi:ss') <>TO_CHAR(a.CDATE,'yyyy-mm-dd hh24:mi:ss') )";
            // A redo drops the filter, so every finished bill in the window comes back, including
            // those already saved.
            if (pageParam.isRedo)
            {
                wherStr = "";
            }

            // {0} is the shop id and scopes the join to this shop's saved rows; the join also
            // needs id, bill number and the order-type label to match. Inner joins to the customer
            // and warehouse tables drop bills whose customer or warehouse row is missing. All
            // three totals take BILLMONEY, discount and freight are 0, and ORDERITEMS counts every
            // line row, including zero-quantity lines that the detail query leaves out.
            return string.Format(@"
                         SELECT
		                        A.ID AS ERPORDERID,
		                        A.BILLNO AS ERPORDERNO,
		                        '销售单' ORDERTYPE,
		                        '11' ORDERTYPECODE,
		                        A.CUSTOMERID AS ERPUSERID,
		                        B.CODE AS ERPUSERCODE,
		                        B.NAME AS ERPUSERNAME,
		                        'F' AS REDWORD,
		                        A.IDATE AS BILLCREATETIME,
		                        A.CDATE AS BILLUPDATETIME,
                                A.IDATE AS BILLDATE,
	                            '' AS ECORDERNO,
		                        '' AS ECUSERID,
		                        '' AS ECUSERCODE,
		                        '' AS ECUSERNAME,
		                        A.BILLMONEY AS ORDERTRADETOTAL,--总金额
		                        A.BILLMONEY AS ORDERTOTAL,--实付总金额
		                        0 AS ORDERPREFERENTIALTOTAL,--优惠金额
		                        0 AS ORDERFREIGHT,--运费
		                        A.BILLMONEY  AS ORDERTAXTOTAL,--含税金额
		                        (select COUNT(d.ID) from BILL_SALE_D d where d.ID=A.ID) AS ORDERITEMS,--订单明细数量
		                        A.STOREHOUSEID AS WAREHOUSEID,
		                        C.CODE AS WAREHOUSENO,
		                        C.NAME AS WAREHOUSENAME
                        FROM BILL_SALE_M  A
                        INNER JOIN VDR_CTM_INFO B ON A.CUSTOMERID=B.ID
                        INNER JOIN STOREHOUSEINFO C ON A.STOREHOUSEID=C.ID 
                        LEFT JOIN  RaldalinExtractOrder q on q.ShopId={0} and A.ID=q.ErpOrderId  and A.BILLNO=q.ERPORDERNO AND  Q.ORDERTYPE='销售单'
                        WHERE A.USESTATE='06'  
                       {1}
                       AND  a.CDATE BETWEEN TO_DATE('{2}', 'yyyy-mm-dd hh24:mi:ss') AND TO_DATE('{3}', 'yyyy-mm-dd hh24:mi:ss') "
                       , pageParam.shopId, wherStr, EscapeSqlLiteral(beginTime), EscapeSqlLiteral(endTime));
        }

        /// <summary>
        /// Builds the line query for sale bills. orderIds is spliced straight into the IN list, so
        /// it must already be a valid SQL list; GetOrderIndexList builds it from one header page.
        /// </summary>
        private string GetSaleOrderDetailSql(string orderIds)
        {
            // Zero-quantity lines are excluded. Unit ids are '-', UNITRATE and DISCOUNT are 1, and
            // MONEY, DISMONEY and TAXMONEY all take TOTALSALE. TAX is computed from an adjusted
            // amount: net = ROUND(TotalSale*AGIORATE - AGIOMONEY, 2), with nulls read as 0, 1 and
            // 0, then TAX = net - ROUND(net/(1+SALETAX), 4). For TotalSale 100, AGIORATE 0.9,
            // AGIOMONEY 5 and SALETAX 0.13, net is 85.00, 85/1.13 rounds to 75.2212, and TAX is
            // 9.7788. PRODUCTTYPE is '1' when WARETYPE is '2', else '0'.
            return @"
                    SELECT 
                    A.ID ERPORDERID,
                    B.BILLNO ERPORDERNO,
                    A.WAREID ERPPRODUCTID,
                    C.CODE ERPPRODUCTNO,
                    C.NAME ERPPRODUCTNAME,
                    D.NAME ERPPRODUCTBRANDNAME,
                    '-' UNITID,
                    C.SMALLUNIT UNITNAME,
                    C.IBARCODE  UNITBARCODE,
                    '-' SALEUNITID,
                    C.SMALLUNIT SALEUNITNAME,
                    C.IBARCODE SALEUNITBARCODE,
                    A.SMLNUMBER QTY,
                    A.SMLNUMBER SALEQTY,
                    1 UNITRATE,
                    A.SMLSALE PRICE, 
                    A.TOTALSALE MONEY,
                    1 DISCOUNT,
                    A.SMLSALE DISPRICE,
                    A.TOTALSALE DISMONEY,
                    A.SALETAX TAXRATE,
                    ROUND(NVL(A.TotalSale,0)*NVL(A.AGIORATE,1)-NVL(A.AGIOMONEY,0),2)-
                        ROUND(ROUND(NVL(A.TotalSale,0)*NVL(A.AGIORATE,1)-NVL(A.AGIOMONEY,0),2)/(1+NVL(A.SALETAX,0)),4) TAX,
                    A.SMLSALE TAXEDPRICE,
                    A.TOTALSALE TAXMONEY ,
                    A.STOREHOUSEID WAREHOUSEID,
                    E.CODE WAREHOUSENO,
                    E.NAME WAREHOUSENAME,
                    DECODE(A.WARETYPE,'2','1','0') PRODUCTTYPE,
                    'F' REDWORD,
                    C.BASICSPEC STANDARD,
                    '' MODEL,
                    '' JOBNUMBER,
                    '' OUTFACTORYDATE,
                    '' USEFULENDDATE,
                    1  USEDTYPE		      
                    FROM BILL_SALE_D A
                    INNER JOIN BILL_SALE_M B ON A.ID=B.ID
                    INNER JOIN WAREINFO C ON A.WAREID=C.ID
                    LEFT JOIN KINDINFO D ON C.KIND=D.ID
                    LEFT JOIN STOREHOUSEINFO E ON A.STOREHOUSEID=E.ID  
                    WHERE  A.SMLNUMBER<>0 AND A.ID in (" + orderIds + ") ";
        }

        /// <summary>
        /// Same shape as the sale header query, but it reads sales-return bills, counts their lines
        /// from the sales-return line table, and matches saved rows by the sales-return label.
        /// </summary>
        private string GetSaleReturnOrderIndexSql(ExtractQueryPageParam pageParam)
        {
            string beginTime = null;
            string endTime = null;
            pageParam.dicWhere.TryGetValue("BeginTime", out beginTime);
            pageParam.dicWhere.TryGetValue("EndTime", out endTime);

            string wherStr = " AND (Q.ID IS NULL or q.IsSync=-1 or TO_CHAR(q.BillUpdateTime,'yyyy-mm-dd hh24:mi:ss') <>TO_CHAR(a.CDATE,'yyyy-mm-dd hh24:mi:ss') )";
            if (pageParam.isRedo)
            {
                wherStr = "";
            }

            return string.Format(@"
                         SELECT
	                            A.ID AS ERPORDERID,
	                            A.BILLNO AS ERPORDERNO,
	                            '销售退货单' ORDERTYPE,
		                        '45' ORDERTYPECODE,
	                            A.CUSTOMERID AS ERPUSERID,
	                            B.CODE AS ERPUSERCODE,
	                            B.NAME AS ERPUSERNAME,
	                            'F' AS REDWORD,
	                            A.IDATE AS BILLCREATETIME,
	                            A.CDATE AS BILLUPDATETIME,
                                A.IDATE AS BILLDATE,
                                '' AS ECORDERNO,
	                            '' AS ECUSERID,
	                            '' AS ECUSERCODE,
	                            '' AS ECUSERNAME,
	                            A.BILLMONEY AS ORDERTRADETOTAL,--总金额
	                            A.BILLMONEY ORDERTOTAL,--实付总金额
	                            0 AS ORDERPREFERENTIALTOTAL,--优惠金额
	                            0 AS ORDERFREIGHT,--运费
	                            A.BILLMONEY  AS ORDERTAXTOTAL,--含税金额
	                            (select COUNT(d.ID) from BILL_SALERTN_D d where d.ID=A.ID)  AS ORDERITEMS,--订单明细数量
	                            A.STOREHOUSEID AS WAREHOUSEID,
	                            C.CODE AS WAREHOUSENO,
	                            C.NAME AS WAREHOUSENAME
                        FROM BILL_SALERTN_M  A
                        INNER JOIN VDR_CTM_INFO B ON A.CUSTOMERID=B.ID
                        INNER JOIN  STOREHOUSEINFO C ON A.STOREHOUSEID=C.ID 
                        LEFT JOIN  RaldalinExtractOrder q on q.ShopId={0} and A.ID=q.ErpOrderId   and A.BILLNO=q.ERPORDERNO AND  Q.ORDERTYPE='销售退货单'
                        WHERE  A.USESTATE='06'  
                        {1}
                        AND  a.CDATE BETWEEN TO_DATE('{2}', 'yyyy-mm-dd hh24:mi:ss') AND TO_DATE('{3}', 'yyyy-mm-dd hh24:mi:ss') "
                       , pageParam.shopId, wherStr, EscapeSqlLiteral(beginTime), EscapeSqlLiteral(endTime));
        }

        /// <summary>
        /// Line query for sales-return bills. It has the same columns as the sale line query, but
        /// TAXRATE and TAX are fixed at 0 and USEDTYPE is 2 instead of 1.
        /// </summary>
        private string GetSaleReturnOrderDetailSql(string orderIds)
        {
            return @"
                       SELECT 
                       A.ID ERPORDERID,
                       B.BILLNO ERPORDERNO,
                       A.WAREID ERPPRODUCTID,
                       C.CODE ERPPRODUCTNO,
                       C.NAME ERPPRODUCTNAME,
                       D.NAME ERPPRODUCTBRANDNAME,
                       '-' UNITID,
                       C.SMALLUNIT UNITNAME,
                       C.IBARCODE  UNITBARCODE,
                       '-' SALEUNITID,
                       C.SMALLUNIT SALEUNITNAME,
                       C.IBARCODE SALEUNITBARCODE,
                       A.SMLNUMBER QTY,
                       A.SMLNUMBER SALEQTY,
                       1 UNITRATE,
                       A.SMLSALE PRICE, 
                       A.TOTALSALE MONEY,
                       1 DISCOUNT,
                       A.SMLSALE DISPRICE,
                       A.TOTALSALE DISMONEY,
                       0 TAXRATE,
                       0 TAX,
                       A.SMLSALE TAXEDPRICE,
                       A.TOTALSALE TAXMONEY ,
                       A.STOREHOUSEID WAREHOUSEID,
                       E.CODE WAREHOUSENO,
                       E.NAME WAREHOUSENAME,
                       DECODE(A.WARETYPE,'2','1','0') PRODUCTTYPE,
                       'F' REDWORD,
                       C.BASICSPEC STANDARD,
                       '' MODEL,
                       '' JOBNUMBER,
                       '' OUTFACTORYDATE,
                       '' USEFULENDDATE,
                       2  USEDTYPE		      
                       FROM BILL_SALERTN_D A
                       INNER JOIN BILL_SALERTN_M B ON A.ID=B.ID
                       INNER JOIN WAREINFO C ON A.WAREID=C.ID
                       LEFT JOIN KINDINFO D ON C.KIND=D.ID
                       LEFT JOIN STOREHOUSEINFO E ON A.STOREHOUSEID=E.ID  
                    WHERE A.SMLNUMBER<>0 AND A.ID in (" + orderIds + ") ";
        }

        /// <summary>
        /// Header query for purchase bills. The party is the vendor (VENDORID) rather than the
        /// customer. The warehouse is a left join, so a bill with a missing warehouse row stays in
        /// with a null warehouse code and name.
        /// </summary>
        private string GetBuyOrderIndexSql(ExtractQueryPageParam pageParam)
        {
            string beginTime = null;
            string endTime = null;
            pageParam.dicWhere.TryGetValue("BeginTime", out beginTime);
            pageParam.dicWhere.TryGetValue("EndTime", out endTime);

            string wherStr = " AND  (Q.ID IS NULL or q.IsSync=-1 or TO_CHAR(q.BillUpdateTime,'yyyy-mm-dd hh24:mi:ss') <>TO_CHAR(a.CDATE,'yyyy-mm-dd hh24:mi:ss') )";
            if (pageParam.isRedo)
            {
                wherStr = "";
            }

            // The three totals are sums of line TOTALPURCHASE rather than a header amount. A bill
            // with no line rows gets null totals and an item count of 0, since SUM over no rows is
            // null while COUNT is 0.
            return string.Format(@"
                         SELECT
		                        A.ID AS ERPORDERID,
		                        A.BILLNO AS ERPORDERNO,
		                        '采购单' ORDERTYPE,
		                        '34' ORDERTYPECODE,
                                A.VENDORID AS ERPUSERID,
                                B.CODE AS ERPUSERCODE,
                                B.NAME AS ERPUSERNAME,
		                        'F' AS REDWORD,
		                        A.IDATE AS BILLCREATETIME,
		                        A.CDATE AS BILLUPDATETIME,
                                A.IDATE AS BILLDATE,
	                            '' AS ECORDERNO,
		                        '' AS ECUSERID,
		                        '' AS ECUSERCODE,
		                        '' AS ECUSERNAME,
		                        (select SUM(d.TOTALPURCHASE) from BILL_STOCK_D d where d.ID=A.ID) AS ORDERTRADETOTAL,--总金额
		                        (select SUM(d.TOTALPURCHASE) from BILL_STOCK_D d where d.ID=A.ID) AS ORDERTOTAL,--实付总金额
		                        0 AS ORDERPREFERENTIALTOTAL,--优惠金额
		                        0 AS ORDERFREIGHT,--运费
		                        (select SUM(d.TOTALPURCHASE) from BILL_STOCK_D d where d.ID=A.ID) AS ORDERTAXTOTAL,--含税金额
		                        (select COUNT(d.ID) from BILL_STOCK_D d where d.ID=A.ID) AS ORDERITEMS,--订单明细数量
		                        A.STOREHOUSEID AS WAREHOUSEID,
		                        C.CODE AS WAREHOUSENO,
		                        C.NAME AS WAREHOUSENAME
                        FROM BILL_STOCK_M  A
                        INNER JOIN VDR_CTM_INFO B ON A.VENDORID=B.ID
                        LEFT JOIN STOREHOUSEINFO C ON A.STOREHOUSEID=C.ID 
                        LEFT  JOIN RaldalinExtractOrder q on q.ShopId={0} and A.ID=q.ErpOrderId   and A.BILLNO=q.ERPORDERNO AND  Q.ORDERTYPE='采购单'
                        WHERE  A.USESTATE='06'   
                        {1}
                       AND  a.CDATE BETWEEN TO_DATE('{2}', 'yyyy-mm-dd hh24:mi:ss') AND TO_DATE('{3}', 'yyyy-mm-dd hh24:mi:ss') "
                       , pageParam.shopId, wherStr, EscapeSqlLiteral(beginTime), EscapeSqlLiteral(endTime));
        }

        /// <summary>
        /// Line query for purchase bills. Quantity and price come from the FACT_ columns. TAX =
        /// TOTALPURCHASE - ROUND(TOTALPURCHASE/(1+BUYTAX), 4), with a null BUYTAX read as 0: 226 at
        /// 0.13 gives 226 - 200.0000 = 26. There is no NVL on TOTALPURCHASE, so a null amount
        /// yields a null TAX. PRODUCTTYPE is blank and USEDTYPE is 2.
        /// </summary>
        private string GetBuyOrderDetailSql(string orderIds)
        {
            return @"
                      SELECT 
                      A.ID ERPORDERID,
                      B.BILLNO ERPORDERNO,
                      A.WAREID ERPPRODUCTID,
                      C.CODE ERPPRODUCTNO,
                      C.NAME ERPPRODUCTNAME,
                      D.NAME ERPPRODUCTBRANDNAME,
                      '-' UNITID,
                      C.SMALLUNIT UNITNAME,
                      C.IBARCODE  UNITBARCODE,
                      '-' SALEUNITID,
                      C.SMALLUNIT SALEUNITNAME,
                      C.IBARCODE SALEUNITBARCODE,
                      A.FACT_SMLNUMBER QTY,
                      A.FACT_SMLNUMBER SALEQTY,
                      1 UNITRATE,
                      A.FACT_SMLPURCHASE PRICE, 
                      A.TOTALPURCHASE MONEY,
                      1 DISCOUNT,
                      A.FACT_SMLPURCHASE  DISPRICE,
                      A.TOTALPURCHASE   DISMONEY,
                      A.BUYTAX TAXRATE,
                      A.TOTALPURCHASE-ROUND(A.TOTALPURCHASE/(1+NVL(A.BUYTAX,0)),4) TAX,
                      A.FACT_SMLPURCHASE TAXEDPRICE,
                      A.TOTALPURCHASE TAXMONEY ,
                      A.STOREHOUSEID WAREHOUSEID,
                      E.CODE WAREHOUSENO,
                      E.NAME WAREHOUSENAME,
                      '' PRODUCTTYPE,
                      'F' REDWORD,
                      C.BASICSPEC STANDARD,
                      '' MODEL,
                      '' JOBNUMBER,
                      '' OUTFACTORYDATE,
                      '' USEFULENDDATE,
                      2 USEDTYPE		      
                      FROM BILL_STOCK_D A
                      INNER JOIN BILL_STOCK_M B ON A.ID=B.ID
                      INNER JOIN WAREINFO C ON A.WAREID=C.ID
                      LEFT JOIN KINDINFO D ON C.KIND=D.ID
                      LEFT JOIN STOREHOUSEINFO E ON A.STOREHOUSEID=E.ID 
                    WHERE  A.FACT_SMLNUMBER<>0 AND A.ID in (" + orderIds + ") ";
        }

        /// <summary>
        /// Header query for purchase-return bills. It is built like the purchase header query, but
        /// over the return tables and matched by the purchase-return label.
        /// </summary>
        private string GetBuyReturnOrderIndexSql(ExtractQueryPageParam pageParam)
        {
            string beginTime = null;
            string endTime = null;
            pageParam.dicWhere.TryGetValue("BeginTime", out beginTime);
            pageParam.dicWhere.TryGetValue("EndTime", out endTime);

            string wherStr = " AND (Q.ID IS NULL or q.IsSync=-1 or TO_CHAR(q.BillUpdateTime,'yyyy-mm-dd hh24:mi:ss') <>TO_CHAR(a.CDATE,'yyyy-mm-dd hh24:mi:ss') )";
            if (pageParam.isRedo)
            {
                wherStr = "";
            }

            return string.Format(@"
                         SELECT
                                A.ID AS ERPORDERID,
                                A.BILLNO AS ERPORDERNO,
                                '采购退货单' ORDERTYPE,
		                        '6' ORDERTYPECODE,
                                A.VENDORID AS ERPUSERID,
                                B.CODE AS ERPUSERCODE,
                                B.NAME AS ERPUSERNAME,
                                'F' AS REDWORD,
                                A.IDATE AS BILLCREATETIME,
                                A.CDATE AS BILLUPDATETIME,
                                A.IDATE AS BILLDATE,
                                '' AS ECORDERNO,
                                '' AS ECUSERID,
                                '' AS ECUSERCODE,
                                '' AS ECUSERNAME,
                                (select SUM(d.TOTALPURCHASE) from BILL_RETURN_D d where d.ID=A.ID) AS ORDERTRADETOTAL,--总金额
                                (select SUM(d.TOTALPURCHASE) from BILL_RETURN_D d where d.ID=A.ID) ORDERTOTAL,--实付总金额
                                0 AS ORDERPREFERENTIALTOTAL,--优惠金额
                                0 AS ORDERFREIGHT,--运费
                                (select SUM(d.TOTALPURCHASE) from BILL_RETURN_D d where d.ID=A.ID) AS ORDERTAXTOTAL,--含税金额
                                (select COUNT(d.ID) from BILL_RETURN_D d where d.ID=A.ID) AS ORDERITEMS,--订单明细数量
                                A.STOREHOUSEID AS WAREHOUSEID,
                                C.CODE AS WAREHOUSENO,
                                C.NAME AS WAREHOUSENAME
                        FROM BILL_RETURN_M  A
                        INNER JOIN VDR_CTM_INFO B ON A.VENDORID=B.ID
                        LEFT JOIN STOREHOUSEINFO C ON A.STOREHOUSEID=C.ID 
                        LEFT JOIN  RaldalinExtractOrder q on q.ShopId={0} and A.ID=q.ErpOrderId   and A.BILLNO=q.ERPORDERNO AND  Q.ORDERTYPE='采购退货单'
                        WHERE  A.USESTATE='06'   
                        {1}
                       AND  a.CDATE BETWEEN TO_DATE('{2}', 'yyyy-mm-dd hh24:mi:ss') AND TO_DATE('{3}', 'yyyy-mm-dd hh24:mi:ss') "
                       , pageParam.shopId, wherStr, EscapeSqlLiteral(beginTime), EscapeSqlLiteral(endTime));
        }

        /// <summary>
        /// Line query for purchase-return bills. SMLNUMBER and SMLPURCHASE supply quantity and
        /// price, the tax columns are 0, PRODUCTTYPE is blank and USEDTYPE is 1.
        /// </summary>
        private string GetBuyReturnOrderDetailSql(string orderIds)
        {
            return @"
                       SELECT 
                       A.ID ERPORDERID,
                       B.BILLNO ERPORDERNO,
                       A.WAREID ERPPRODUCTID,
                       C.CODE ERPPRODUCTNO,
                       C.NAME ERPPRODUCTNAME,
                       D.NAME ERPPRODUCTBRANDNAME,
                       '-' UNITID,
                       C.SMALLUNIT UNITNAME,
                       C.IBARCODE  UNITBARCODE,
                       '-' SALEUNITID,
                       C.SMALLUNIT SALEUNITNAME,
                       C.IBARCODE SALEUNITBARCODE,
                       A.SMLNUMBER QTY,
                       A.SMLNUMBER SALEQTY,
                       1 UNITRATE,
                       A.SMLPURCHASE PRICE, 
                       A.TOTALPURCHASE MONEY,
                       1 DISCOUNT,
                       A.SMLPURCHASE  DISPRICE,
                       A.TOTALPURCHASE DISMONEY,
                       0 TAXRATE,
                       0 TAX,
                       A.SMLPURCHASE TAXEDPRICE,
                       A.TOTALPURCHASE   TAXMONEY ,
                       A.STOREHOUSEID WAREHOUSEID,
                       E.CODE WAREHOUSENO,
                       E.NAME WAREHOUSENAME,
                       '' PRODUCTTYPE,
                       'F' REDWORD,
                       C.BASICSPEC STANDARD,
                       '' MODEL,
                       '' JOBNUMBER,
                       '' OUTFACTORYDATE,
                       '' USEFULENDDATE,
                       1  USEDTYPE		      
                       FROM BILL_RETURN_D A
                       INNER JOIN BILL_RETURN_M B ON A.ID=B.ID
                       INNER JOIN WAREINFO C ON A.WAREID=C.ID
                       LEFT JOIN KINDINFO D ON C.KIND=D.ID
                       LEFT JOIN  STOREHOUSEINFO E ON A.STOREHOUSEID=E.ID  
                    WHERE A.SMLNUMBER<>0 AND A.ID in (" + orderIds + ") ";
        }

        /// <summary>
        /// Collects every kind into one list and returns it as a single page. The order of the four
        /// calls sets the order of the returned orders: sales, purchases, sales returns, then
        /// purchase returns.
        /// </summary>
        public override PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            List<RaldalinExtractOrder> orders = new List<RaldalinExtractOrder>();
            // The page size is forced to 50 on the caller's parameter object; GetOrderIndexList
            // separately sets the database page size to 50 itself.
            pageParam.pageSize = 50;
            BeginQuery(db, pageParam, orders, GetSaleOrderIndexSql, GetSaleOrderDetailSql);
            BeginQuery(db, pageParam, orders, GetBuyOrderIndexSql, GetBuyOrderDetailSql);
            BeginQuery(db, pageParam, orders, GetSaleReturnOrderIndexSql, GetSaleReturnOrderDetailSql);

            // The last call's result serves as the container, and it is never null because
            // GetOrderIndexList always returns an object. Its data, row count and page count are
            // then replaced with the combined list, its size, and 1.
            var result = BeginQuery(db, pageParam, orders, GetBuyReturnOrderIndexSql, GetBuyReturnOrderDetailSql);
            result.data = orders;
            result.rowCount = orders.Count();
            result.pageCount = 1;
            // The caller's parameter is left with page index 251 rather than the last page read by
            // BeginQuery.
            pageParam.pageIndex = 251;
            return result;
        }

        /// <summary>
        /// Reads every page for one bill kind and appends the orders into the shared list. It
        /// returns the last page's result, whose counts describe only that kind.
        /// </summary>
        private PageResult<List<RaldalinExtractOrder>> BeginQuery(IDataBase db, ExtractQueryPageParam pageParam, List<RaldalinExtractOrder> list, Func<ExtractQueryPageParam, string> actionList, Func<string, string> actionDetail)
        {
            // Starts from page 1 for each kind, since the previous kind left pageIndex past its
            // own last page.
            pageParam.pageIndex = 1;
            PageResult<List<RaldalinExtractOrder>> result;
            do
            {
                result = GetOrderIndexList(db, pageParam, actionList, actionDetail);

                // A page with no bills ends paging for this type. A page whose bills have no
                // non-zero lines comes back with no orders but with the page count, so paging goes on.
                if (result == null || result.data == null)
                {
                    break;
                }

                list.AddRange(result.data);

                // The loop runs while the next index is within the page count reported by the last
                // read. With a reported count of 3, pages 1, 2 and 3 are read, and the loop stops
                // when pageIndex reaches 4.
                pageParam.pageIndex++;
                // Pauses the calling thread for 10 milliseconds between page reads.
                Thread.Sleep(10);
            } while (pageParam.pageIndex <= result.pageCount);
            return result;

        }

        /// <summary>
        /// Reads one page of bill headers, fetches the lines for those bills in one query, and
        /// pairs them. When there are no headers, the result has pageCount 0 and no data; when
        /// there are no lines, it has no orders but keeps the page count.
        /// </summary>
        private PageResult<List<RaldalinExtractOrder>> GetOrderIndexList(IDataBase db, ExtractQueryPageParam pageParam, Func<ExtractQueryPageParam, string> actionList, Func<string, string> actionDetail)
        {
            // Starts with pageCount 0 and no data; returned as is, the null data tells BeginQuery
            // to stop this kind.
            PageResult<List<RaldalinExtractOrder>> result = new PageResult<List<RaldalinExtractOrder>> { pageSize = pageParam.pageSize, pageCount = 0, rowCount = 0 };

            string beginTime = null;
            string endTime = null;
            pageParam.dicWhere.TryGetValue("BeginTime", out beginTime);
            pageParam.dicWhere.TryGetValue("EndTime", out endTime);

            // The database page size is fixed at 50 here, regardless of pageParam.pageSize.
            db.PageSize = 50;
            // The header SQL is wrapped as subquery y, and y.ERPORDERID is passed with it.
            db.AddSelect("(" + actionList(pageParam) + ")y", "y.ERPORDERID");
            int allNum, maxPage;
            // Fetches the requested page and also reports the total row count and page count. Both
            // go back to BeginQuery to drive paging.
            DataTable table = db.GetResultToTable(pageParam.pageIndex, out allNum, out maxPage);
            if (table == null || table.Rows.Count <= 0)
            {
                return result;
            }
            List<RaldalinUploadExtractOrder> list = table.ToEntitiyList<RaldalinUploadExtractOrder>();


            // The distinct ids from this page become the IN list for the detail query, so one
            // query fetches the lines for up to 50 bills.
            string ids = list.Select(p => p.ErpOrderId).Distinct().ToJoinSqlString();
            DataTable detailsTable = db.GetDataTable(actionDetail(ids));
            if (detailsTable == null || detailsTable.Rows.Count == 0)
            {
                result.data = new List<RaldalinExtractOrder>();
                result.rowCount = allNum;
                result.pageCount = maxPage;
                return result;
            }

            List<RaldalinUploadExtractOrderItem> detailsList = detailsTable.ToEntitiyList<RaldalinUploadExtractOrderItem>();
            // The shop id from the parameters is stamped on each built order inside GetOrderList.
            List<RaldalinExtractOrder> databaseList = GetOrderList(db, pageParam.shopId, list, detailsList);

            result.data = databaseList;
            result.rowCount = allNum;
            result.pageCount = maxPage;
            return result;
        }

        /// <summary>
        /// Pairs each header with its lines and builds one order record for each header that has at
        /// least one line. Headers without lines, such as bills whose lines all have zero quantity,
        /// are left out. Subclasses can override this pairing.
        /// </summary>
        protected virtual List<RaldalinExtractOrder> GetOrderList(IDataBase db, int shopId, List<RaldalinUploadExtractOrder> list, List<RaldalinUploadExtractOrderItem> detailsList)
        {
            List<RaldalinExtractOrder> databaseList = new List<RaldalinExtractOrder>();
            foreach (var item in list)
            {
                // Scans all lines once per header. The detail query was limited to this page's
                // ids, so every line belongs to some header in the list.
                List<RaldalinUploadExtractOrderItem> itemItems = detailsList.Where(p => p.ErpOrderId == item.ErpOrderId).ToList();
                if (itemItems == null || !itemItems.Any())
                {
                    continue;
                }
                item.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                item.OrderDetail.AddRange(itemItems);

                // The copy is made before OrderItems is reassigned. The quantity sum below is
                // therefore set on the header object, which both the JSON in OriginalInfo and the
                // UploadExtractOrder reference carry.
                RaldalinExtractOrder model = item.Copy<RaldalinExtractOrder>();
                model.ShopId = shopId;
                // OrderState takes REDWORD, which every header query sets to 'F'.
                model.OrderState = item.RedWord;
                // Replaces the SQL line count with the sum of line quantities: two lines of 2 and
                // 3 give 5 where the count was 2.
                item.OrderItems = item.OrderDetail.Sum(p => p.Qty);
                model.OriginalInfo = item.GetJsonByObj();
                model.UploadExtractOrder = item;
                databaseList.Add(model);
            }

            return databaseList;
        }

        /// <summary>
        /// Lists stored extraction records for sales and sales-return bills that no longer have a
        /// matching finished bill, meaning no bill with the same id, the same bill number and
        /// USESTATE '06'. Only records with issync of 0 or more are considered, and the purchase
        /// kinds are not checked.
        /// </summary>
        public override List<RaldalinExtractDeleteOrderInfo> GetDeleteOrderInfo(IDataBase db, QueryPageParam pageParam)
        {
            string beginTime = null;
            string endTime = null;
            pageParam.dicWhere.TryGetValue("BeginTime", out beginTime);
            pageParam.dicWhere.TryGetValue("EndTime", out endTime);

            // The left join with b.id is null keeps a record when its bill was removed,
            // renumbered, or moved out of state '06'. The union all joins the sales and
            // sales-return parts without removing duplicates.
            string sql = @"
                            select a.Id,'销售单' AS ErpOrderType, a.erporderid ErpOrderId, a.erporderno,ErpOrderNo from  QCTEXTRACTORDER a 
                            left join BILL_SALE_M b on b.ID = a.ERPORDERID and b.BILLNO = a.ERPORDERNO and b.USESTATE='06'
                            where b.id is null and a.ORDERTYPE = '销售单'  and a.issync>=0
                            union all
                            select a.Id,'销售退货单' AS ErpOrderType, a.erporderid ErpOrderId, a.erporderno,ErpOrderNo from  QCTEXTRACTORDER a 
                                left join BILL_SALERTN_M b on b.ID = a.ERPORDERID and b.BILLNO = a.ERPORDERNO and b.USESTATE='06'
                            where b.id is null and a.ORDERTYPE = '销售退货单'   and a.issync>=0";

            // Each row is mapped to RaldalinExtractDeleteOrderInfo. Its Id is the stored record's
            // own id, not the ERP bill id.
            return db.GetDataTable(sql).ToEntitiyList<RaldalinExtractDeleteOrderInfo>();

        }
    }
}
