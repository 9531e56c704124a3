/*
 * Pulls approved sales, purchase, sales return and purchase return documents from the ERP's Oracle
 * tables for one shop and time window, and turns them into RaldalinExtractOrder records.
 * GetSalesWarehousingReceiptList runs BeginQuery once per document type, passing that type's pair
 * of SQL builders. BeginQuery pages through the header query with GetOrderIndexList, which fetches
 * one page of headers and then one detail query covering every header ID on that page. Both result
 * sets go to GetOrderList, which attaches lines to their headers. All four passes share one
 * pageParam, whose pageIndex each pass resets, and append to one list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RALDALIN.Client.Infrastructure.Config;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CALDERIX.Base
{
    /// <summary>
    /// 提取订单
    /// </summary>
    public class ExtractOrder : global::RALDALIN.Client.Business.Sync.ERP.Interface.IExtractOrder
    {

        /// <summary>
        /// Reports true on every call, with no condition on the database or shop.
        /// </summary>
        public override bool IsSupportByPtypeBrand()
        {
            return true;
        }

        #region 销售单

        /// <summary>
        /// 销售单索引（销售单）
        /// </summary>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        private string GetSaleOrderIndexSql(ExtractQueryPageParam pageParam)
        {
            // Both bounds come from dicWhere. A missing key leaves the variable null, and nothing
            // is then put between the quotes of the matching TO_DATE below.
            string strBeginTime = null;
            string strEndTime = null;
            pageParam.dicWhere.TryGetValue("BeginTime", out strBeginTime);
            pageParam.dicWhere.TryGetValue("EndTime", out strEndTime);
            // Doubling each single quote keeps the value inside the quoted TO_DATE literal it is
            // spliced into, so a value a'b becomes a''b.
            strBeginTime = strBeginTime?.Replace("'", "''");
            strEndTime = strEndTime?.Replace("'", "''");
            // An approved header is picked up in three cases: it has no tracking row in
            // RaldalinExtractOrder for this shop and type, its tracking row has IsSync = -1, or its
            // stored update time differs from LAST_UPDATE_DATE. The times are compared as text to
            // the second, so a change within the same second as the stored time is not seen.
            var extractWhere = " AND (Q.ID IS NULL or q.IsSync=-1 or TO_CHAR(q.BillUpdateTime,'yyyy-mm-dd hh24:mi:ss') <>TO_CHAR(a.LAST_UPDATE_DATE,'yyyy-mm-dd hh24:mi:ss') )";
            // A redo run drops the tracking filter, so every approved header in the window comes
            // back again, including ones already synced with an unchanged update time.
            if (pageParam.isRedo)
            {
                extractWhere = "";
            }
            // The customer and warehouse inner joins leave out any header whose CUSTOMER_ID or
            // INVENTORY_ID has no matching row. The ORDERTYPE literal must equal the one in the
            // tracking join. ERPORDERID is the column GetOrderIndexList pages on and passes to the
            // detail query. ORDERTOTAL and ORDERTRADETOTAL both take TC_TE, while discount and
            // freight are fixed at 0. The shop id is spliced in as an unquoted number, and both
            // ends of the LAST_UPDATE_DATE window are included.
            var saleOrderIndexSql = $@"
                         SELECT
		                        A.SALE_HEADER_ID AS ERPORDERID,
		                        A.AUTO_XH_NUM AS ERPORDERNO,
		                        '销售单' ORDERTYPE,
                                '11' ORDERTYPECODE,
		                        A.CUSTOMER_ID AS ERPUSERID,
		                        B.CUSTOMER_NUM AS ERPUSERCODE,
		                        B.CUSTOMER_NAME AS ERPUSERNAME,
		                        'F' AS REDWORD,
		                        A.CREATION_DATE AS BILLCREATETIME,
		                        A.LAST_UPDATE_DATE AS BILLUPDATETIME,
                                A.SALE_DATE AS BILLDATE,
	                            '' AS ECORDERNO,
		                        '' AS ECUSERID,
		                        '' AS ECUSERCODE,
		                        '' AS ECUSERNAME,
		                        A.TC_TE AS ORDERTRADETOTAL,--总金额
		                        A.TC_TE AS ORDERTOTAL,--实付总金额
		                        0 AS ORDERPREFERENTIALTOTAL,--优惠金额
		                        0 AS ORDERFREIGHT,--运费
		                        A.TC_TI  AS ORDERTAXTOTAL,--含税金额
		                        A.BOX_QUANTITY AS ORDERITEMS,--订单明细数量
		                        A.INVENTORY_ID AS WAREHOUSEID,
		                        C.INVENTORY_NUM AS WAREHOUSENO,
		                        C.INVENTORY_NAME AS WAREHOUSENAME
                        FROM SO_SALE_HEADERS  A
                        INNER JOIN SO_CUSTOMERS B ON A.CUSTOMER_ID=B.CUSTOMER_ID
                        INNER JOIN  OR_INVENTORIES C ON A.INVENTORY_ID=C.INVENTORY_ID 
                        LEFT JOIN  RaldalinExtractOrder q on q.ShopId={pageParam.shopId.ToString()} and A.SALE_HEADER_ID=q.ErpOrderId AND  Q.ORDERTYPE='销售单'
                        WHERE  A.AUDIT_BY IS NOT NULL   
                       {extractWhere}
                       AND  a.LAST_UPDATE_DATE BETWEEN TO_DATE('{strBeginTime}', 'yyyy-mm-dd hh24:mi:ss') AND TO_DATE('{strEndTime}', 'yyyy-mm-dd hh24:mi:ss') ";
            // Only text is returned; GetOrderIndexList runs it as a subquery.
            return saleOrderIndexSql;
        }

        /// <summary>
        /// 销售单明细（销售单）
        /// </summary>
        /// <param name="orderIds"></param>
        /// <returns></returns>
        private string GetSaleOrderDetailSql(string orderIds)
        {
            // Reads the lines for the header IDs in orderIds, which GetOrderIndexList builds from
            // one page of headers and splices into IN (...). Lines with QUANTITY 0 are dropped, as
            // is any line whose item, brand or warehouse row is absent, because those joins are
            // inner. Unit prices are line amounts divided by MIN_UOM_QUANTITY and cast to four
            // places, so TC_TE 120 over MIN_UOM_QUANTITY 24 gives DISPRICE 5.0000. Discount and
            // tax rates are stored as percentages and divided by 100, so 13 becomes 0.1300.
            var saleOrderDetailSql = $@"
                    SELECT 
                    A.SALE_HEADER_ID ERPORDERID,
                    B.AUTO_XH_NUM ERPORDERNO,
                    A.ITEM_ID ERPPRODUCTID,
                    C.ITEM_NUM ERPPRODUCTNO,
                    C.ITEM_NAME ERPPRODUCTNAME,
                    D.COMMENTS ERPPRODUCTBRANDNAME,
                    '' UNITID,
                    A.MIN_UOM UNITNAME,
                    C.SINGLE_BAR_CODE  UNITBARCODE,
                    '' SALEUNITID,
                    A.UOM SALEUNITNAME,
                    NVL( C.OUTER_BAR_CODE,C.SINGLE_BAR_CODE)  SALEUNITBARCODE,
                    A.MIN_UOM_QUANTITY QTY,
                    A.QUANTITY SALEQTY,
                    A.CONVERSION_QUANTITY UNITRATE,
                    CAST(A.COST_TC_TE/A.MIN_UOM_QUANTITY AS DECIMAL(18,4))PRICE, 
                    A.COST_TC_TE MONEY,
                    CAST(A.FROM_DISCOUNT_RATE/100 AS DECIMAL(18,4)) DISCOUNT,
                    CAST(A.TC_TE/A.MIN_UOM_QUANTITY AS DECIMAL(18,4))  DISPRICE,
                    A.TC_TE   DISMONEY,
                    CAST(A.TAX_RATE/100 AS DECIMAL(18,4))TAXRATE,
                    A.TAX_AMOUNT TAX,
                    CAST(A.TC_TI/A.MIN_UOM_QUANTITY AS DECIMAL(18,4)) TAXEDPRICE,
                    A.TC_TI   TAXMONEY ,
                    B.INVENTORY_ID WAREHOUSEID,
                    E.INVENTORY_NUM WAREHOUSENO,
                    E.INVENTORY_NAME WAREHOUSENAME,
                    '' PRODUCTTYPE,
                    'F' REDWORD,
                    '' STANDARD,
                    '' MODEL,
                    '' JOBNUMBER,
                    '' OUTFACTORYDATE,
                    '' USEFULENDDATE,
                    1  USEDTYPE		      
                    FROM SO_SALE_LINES A
                    INNER JOIN SO_SALE_HEADERS B ON A.SALE_HEADER_ID=B.SALE_HEADER_ID
                    INNER JOIN GD_ITEMS C ON A.ITEM_ID=C.ITEM_ID
                    INNER JOIN CO_BRAND D ON C.BRAND_ID=D.BRAND_ID
                    INNER JOIN  OR_INVENTORIES E ON B.INVENTORY_ID=E.INVENTORY_ID  
                    WHERE  A.QUANTITY<>0 AND A.SALE_HEADER_ID in ({orderIds}) ";

            return saleOrderDetailSql;
        }

        #endregion

        #region 采购单

        /// <summary>
        /// 采购单索引（采购单）
        /// </summary>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        private string GetBuyOrderIndexSql(ExtractQueryPageParam pageParam)
        {
            // Reads and escapes the window bounds the same way as GetSaleOrderIndexSql.
            string strBeginTime = null;
            string strEndTime = null;
            pageParam.dicWhere.TryGetValue("BeginTime", out strBeginTime);
            pageParam.dicWhere.TryGetValue("EndTime", out strEndTime);
            strBeginTime = strBeginTime?.Replace("'", "''");
            strEndTime = strEndTime?.Replace("'", "''");
            var extractWhere = " AND (Q.ID IS NULL or q.IsSync=-1 or TO_CHAR(q.BillUpdateTime,'yyyy-mm-dd hh24:mi:ss') <>TO_CHAR(a.LAST_UPDATE_DATE,'yyyy-mm-dd hh24:mi:ss') )";
            // On redo the tracking filter is dropped, and every approved header in the window is
            // returned.
            if (pageParam.isRedo)
            {
                extractWhere = "";
            }
            // Purchase headers come from IV_IN_INVENTORY_HEADERS, with ORG_ID as the party, code
            // 34 and tracking type 采购单. ORDERITEMS is commented out of the select, so no header
            // count comes from SQL for this type. GetOrderList fills OrderItems from the line
            // quantities instead.
            var buyOrderIndexSql = $@"
                         SELECT
		                        A.IN_INVENTORY_HEADER_ID AS ERPORDERID,
		                        A.AUTO_CR_NUM AS ERPORDERNO,
		                        '采购单' ORDERTYPE,
                                '34' ORDERTYPECODE,
                                A.ORG_ID AS ERPUSERID,
                                B.ORG_NUM AS ERPUSERCODE,
                                B.ORG_NAME AS ERPUSERNAME,
		                        'F' AS REDWORD,
		                        A.CREATION_DATE AS BILLCREATETIME,
		                        A.LAST_UPDATE_DATE AS BILLUPDATETIME,
                                A.BILL_DATE AS BILLDATE,
	                            '' AS ECORDERNO,
		                        '' AS ECUSERID,
		                        '' AS ECUSERCODE,
		                        '' AS ECUSERNAME,
		                        A.TC_TE AS ORDERTRADETOTAL,--总金额
		                        A.TC_TE AS ORDERTOTAL,--实付总金额
		                        0 AS ORDERPREFERENTIALTOTAL,--优惠金额
		                        0 AS ORDERFREIGHT,--运费
		                        A.TC_TI  AS ORDERTAXTOTAL,--含税金额
		                        --A.BOX_QUANTITY AS ORDERITEMS,--订单明细数量
		                        A.INVENTORY_ID AS WAREHOUSEID,
		                        C.INVENTORY_NUM AS WAREHOUSENO,
		                        C.INVENTORY_NAME AS WAREHOUSENAME
                        FROM IV_IN_INVENTORY_HEADERS  A
                        INNER JOIN OR_ORGANIZATIONS B ON A.ORG_ID=B.ORG_ID
                        INNER JOIN OR_INVENTORIES C ON A.INVENTORY_ID=C.INVENTORY_ID 
                        LEFT  JOIN RaldalinExtractOrder q on q.ShopId={pageParam.shopId.ToString()} and A.IN_INVENTORY_HEADER_ID=q.ErpOrderId AND  Q.ORDERTYPE='采购单'
                        WHERE  A.AUDIT_BY IS NOT NULL  
                        {extractWhere}
                       AND  a.LAST_UPDATE_DATE BETWEEN TO_DATE('{strBeginTime}', 'yyyy-mm-dd hh24:mi:ss') AND TO_DATE('{strEndTime}', 'yyyy-mm-dd hh24:mi:ss') ";
            return buyOrderIndexSql;
        }

        /// <summary>
        /// 采购单明细（采购单）
        /// </summary>
        /// <param name="orderIds"></param>
        /// <returns></returns>
        private string GetBuyOrderDetailSql(string orderIds)
        {
            // Reads lines from PO_RETURN_LINES whose RETURN_HEADER_ID is in orderIds. PRICE is
            // UC_TE cast to four places, while DISPRICE and TAXEDPRICE divide TC_TE and TC_TI by
            // MIN_UOM_QUANTITY. The MIN_UOM_QUANTITY<>0 filter keeps those divisions off zero.
            // LOT_NUM fills JOBNUMBER, UNITRATE comes from CONTENTS, and USEDTYPE is 2.
            var buyOrderDetailSql = $@"
                      SELECT 
                      A.RETURN_HEADER_ID ERPORDERID,
                      B.AUTO_CT_NUM ERPORDERNO,
                      A.ITEM_ID ERPPRODUCTID,
                      C.ITEM_NUM ERPPRODUCTNO,
                      C.ITEM_NAME ERPPRODUCTNAME,
                      D.COMMENTS ERPPRODUCTBRANDNAME,
                      '' UNITID,
                      A.MIN_UOM UNITNAME,
                      C.SINGLE_BAR_CODE  UNITBARCODE,
                      '' SALEUNITID,
                      A.UOM SALEUNITNAME,
                      NVL( C.OUTER_BAR_CODE,C.SINGLE_BAR_CODE)  SALEUNITBARCODE,
                      A.MIN_UOM_QUANTITY QTY,
                      A.QUANTITY SALEQTY,
                      A.CONTENTS UNITRATE,
                      CAST(A.UC_TE AS DECIMAL(18,4))PRICE, 
                      A.TC_TE MONEY,
                      CAST(A.DISCOUNT_RATE/100 AS DECIMAL(18,4)) DISCOUNT,
                      CAST(A.TC_TE/A.MIN_UOM_QUANTITY AS DECIMAL(18,4))  DISPRICE,
                      A.TC_TE   DISMONEY,
                      CAST(A.TAX_RATE/100 AS DECIMAL(18,4))TAXRATE,
                      A.TAX_AMOUNT TAX,
                      CAST(A.TC_TI/A.MIN_UOM_QUANTITY AS DECIMAL(18,4)) TAXEDPRICE,
                      A.TC_TI   TAXMONEY ,
                      B.INVENTORY_ID WAREHOUSEID,
                      E.INVENTORY_NUM WAREHOUSENO,
                      E.INVENTORY_NAME WAREHOUSENAME,
                      '' PRODUCTTYPE,
                      'F' REDWORD,
                      '' STANDARD,
                      '' MODEL,
                      A.LOT_NUM JOBNUMBER,
                      '' OUTFACTORYDATE,
                      '' USEFULENDDATE,
                      2 USEDTYPE		      
                      FROM PO_RETURN_LINES A
                      INNER JOIN PO_RETURN_HEADERS B ON A.RETURN_HEADER_ID=B.RETURN_HEADER_ID
                      INNER JOIN GD_ITEMS C ON A.ITEM_ID=C.ITEM_ID
                      INNER JOIN CO_BRAND D ON C.BRAND_ID=D.BRAND_ID
                      INNER JOIN OR_INVENTORIES E ON B.INVENTORY_ID=E.INVENTORY_ID  
                    WHERE  A.MIN_UOM_QUANTITY<>0 AND A.RETURN_HEADER_ID in ({orderIds}) ";
            return buyOrderDetailSql;
        }

        #endregion

        #region 销售退货单

        /// <summary>
        /// 销售退货单索引（销售退货单）
        /// </summary>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        private string GetSaleReturnOrderIndexSql(ExtractQueryPageParam pageParam)
        {
            string strBeginTime = null;
            string strEndTime = null;
            pageParam.dicWhere.TryGetValue("BeginTime", out strBeginTime);
            pageParam.dicWhere.TryGetValue("EndTime", out strEndTime);
            strBeginTime = strBeginTime?.Replace("'", "''");
            strEndTime = strEndTime?.Replace("'", "''");
            var extractWhere = " AND (Q.ID IS NULL or q.IsSync=-1 or TO_CHAR(q.BillUpdateTime,'yyyy-mm-dd hh24:mi:ss') <>TO_CHAR(a.LAST_UPDATE_DATE,'yyyy-mm-dd hh24:mi:ss') )";
            if (pageParam.isRedo)
            {
                extractWhere = "";
            }
            // Sales return headers come from SO_RETURN_HEADERS, with code 45 and tracking type
            // 销售退货单. The two totals are cast to DECIMAL(18,4), and BILLDATE is RETURN_DATE.
            var saleOrderIndexSql = $@"
                         SELECT
	                            A.RETURN_HEADER_ID AS ERPORDERID,
	                            A.AUTO_XT_NUM AS ERPORDERNO,
	                            '销售退货单' ORDERTYPE,
	                            '45' ORDERTYPECODE,
	                            A.CUSTOMER_ID AS ERPUSERID,
	                            B.CUSTOMER_NUM AS ERPUSERCODE,
	                            B.CUSTOMER_NAME AS ERPUSERNAME,
	                            'F' AS REDWORD,
	                            A.CREATION_DATE AS BILLCREATETIME,
	                            A.LAST_UPDATE_DATE AS BILLUPDATETIME,
                               A.RETURN_DATE AS BILLDATE,
                               '' AS ECORDERNO,
	                            '' AS ECUSERID,
	                            '' AS ECUSERCODE,
	                            '' AS ECUSERNAME,
	                            CAST(A.TC_TE AS DECIMAL(18,4)) AS ORDERTRADETOTAL,--总金额
	                            CAST(A.TC_TE AS DECIMAL(18,4)) ORDERTOTAL,--实付总金额
	                            0 AS ORDERPREFERENTIALTOTAL,--优惠金额
	                            0 AS ORDERFREIGHT,--运费
	                            A.TC_TI  AS ORDERTAXTOTAL,--含税金额
	                            A.BOX_QUANTITY AS ORDERITEMS,--订单明细数量
	                            A.INVENTORY_ID AS WAREHOUSEID,
	                            C.INVENTORY_NUM AS WAREHOUSENO,
	                            C.INVENTORY_NAME AS WAREHOUSENAME
                        FROM SO_RETURN_HEADERS  A
                        INNER JOIN SO_CUSTOMERS B ON A.CUSTOMER_ID=B.CUSTOMER_ID
                        INNER JOIN  OR_INVENTORIES C ON A.INVENTORY_ID=C.INVENTORY_ID 
                        LEFT JOIN  RaldalinExtractOrder q on q.ShopId={pageParam.shopId.ToString()} and A.RETURN_HEADER_ID=q.ErpOrderId AND  Q.ORDERTYPE='销售退货单'
                        WHERE  A.AUDIT_BY IS NOT NULL   
                        {extractWhere}
                       AND  a.LAST_UPDATE_DATE BETWEEN TO_DATE('{strBeginTime}', 'yyyy-mm-dd hh24:mi:ss') AND TO_DATE('{strEndTime}', 'yyyy-mm-dd hh24:mi:ss') ";
            return saleOrderIndexSql;
        }

        /// <summary>
        /// 销售退货单明细（销售退货单）
        /// </summary>
        /// <param name="orderIds"></param>
        /// <returns></returns>
        private string GetSaleReturnOrderDetailSql(string orderIds)
        {
            // Follows the same shape as the sales line query, but a line is kept when
            // MIN_UOM_QUANTITY is nonzero, which is also the divisor for PRICE, DISPRICE and
            // TAXEDPRICE. USEDTYPE is 2. DISMONEY and TAX are cast to four decimal places, so a
            // TAX_AMOUNT of 1.23456 becomes 1.2346.
            var saleOrderDetailSql = $@"
                       SELECT 
                       A.RETURN_HEADER_ID ERPORDERID,
                       B.AUTO_XT_NUM ERPORDERNO,
                       A.ITEM_ID ERPPRODUCTID,
                       C.ITEM_NUM ERPPRODUCTNO,
                       C.ITEM_NAME ERPPRODUCTNAME,
                       D.COMMENTS ERPPRODUCTBRANDNAME,
                       '' UNITID,
                       A.MIN_UOM UNITNAME,
                       C.SINGLE_BAR_CODE  UNITBARCODE,
                       '' SALEUNITID,
                       A.UOM SALEUNITNAME,
                       NVL( C.OUTER_BAR_CODE,C.SINGLE_BAR_CODE)  SALEUNITBARCODE,
                       A.MIN_UOM_QUANTITY QTY,
                       A.QUANTITY SALEQTY,
                       A.CONVERSION_QUANTITY UNITRATE,
                       CAST(A.COST_TC_TE/A.MIN_UOM_QUANTITY AS DECIMAL(18,4))PRICE, 
                       A.COST_TC_TE MONEY,
                       CAST(A.DISCOUNT_RATE/100 AS DECIMAL(18,4)) DISCOUNT,
                       CAST(A.TC_TE/A.MIN_UOM_QUANTITY AS DECIMAL(18,4))  DISPRICE,
                       CAST(A.TC_TE AS  DECIMAL(18,4)) DISMONEY,
                       CAST(A.TAX_RATE/100 AS DECIMAL(18,4)) TAXRATE,
                       CAST(A.TAX_AMOUNT AS DECIMAL(18,4)) TAX,
                       CAST(A.TC_TI/A.MIN_UOM_QUANTITY AS DECIMAL(18,4)) TAXEDPRICE,
                       A.TC_TI   TAXMONEY ,
                       B.INVENTORY_ID WAREHOUSEID,
                       E.INVENTORY_NUM WAREHOUSENO,
                       E.INVENTORY_NAME WAREHOUSENAME,
                       '' PRODUCTTYPE,
                       'F' REDWORD,
                       '' STANDARD,
                       '' MODEL,
                       '' JOBNUMBER,
                       '' OUTFACTORYDATE,
                       '' USEFULENDDATE,
                       2  USEDTYPE		      
                       FROM SO_RETURN_LINES A
                       INNER JOIN SO_RETURN_HEADERS B ON A.RETURN_HEADER_ID=B.RETURN_HEADER_ID
                       INNER JOIN GD_ITEMS C ON A.ITEM_ID=C.ITEM_ID
                       INNER JOIN CO_BRAND D ON C.BRAND_ID=D.BRAND_ID
                       INNER JOIN  OR_INVENTORIES E ON B.INVENTORY_ID=E.INVENTORY_ID  
                    WHERE A.MIN_UOM_QUANTITY<>0 AND  A.RETURN_HEADER_ID in ({orderIds}) ";
            return saleOrderDetailSql;
        }

        #endregion

        #region 采购退货单

        /// <summary>
        /// 采购退货单索引（采购退货单）
        /// </summary>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        private string GetBuyReturnOrderIndexSql(ExtractQueryPageParam pageParam)
        {
            string strBeginTime = null;
            string strEndTime = null;
            pageParam.dicWhere.TryGetValue("BeginTime", out strBeginTime);
            pageParam.dicWhere.TryGetValue("EndTime", out strEndTime);
            strBeginTime = strBeginTime?.Replace("'", "''");
            strEndTime = strEndTime?.Replace("'", "''");
            var extractWhere = " AND (Q.ID IS NULL or q.IsSync=-1 or TO_CHAR(q.BillUpdateTime,'yyyy-mm-dd hh24:mi:ss') <>TO_CHAR(a.LAST_UPDATE_DATE,'yyyy-mm-dd hh24:mi:ss') )";
            if (pageParam.isRedo)
            {
                extractWhere = "";
            }
            // Purchase return headers come from PO_RETURN_HEADERS keyed by RETURN_HEADER_ID, with
            // ORG_ID as the party, code 6 and tracking type 采购退货单. ORDERITEMS is commented out
            // here as well.
            var saleOrderIndexSql = $@"
                         SELECT
                                A.RETURN_HEADER_ID AS ERPORDERID,
                                A.AUTO_CT_NUM AS ERPORDERNO,
                                '采购退货单' ORDERTYPE,
                                '6' ORDERTYPECODE,
                                A.ORG_ID AS ERPUSERID,
                                B.ORG_NUM AS ERPUSERCODE,
                                B.ORG_NAME AS ERPUSERNAME,
                                'F' AS REDWORD,
                                A.CREATION_DATE AS BILLCREATETIME,
                                A.LAST_UPDATE_DATE AS BILLUPDATETIME,
                               A.RETURN_DATE AS BILLDATE,
                               '' AS ECORDERNO,
                                '' AS ECUSERID,
                                '' AS ECUSERCODE,
                                '' AS ECUSERNAME,
                                CAST(A.TC_TE AS DECIMAL(18,4)) AS ORDERTRADETOTAL,--总金额
                                CAST(A.TC_TE AS DECIMAL(18,4)) ORDERTOTAL,--实付总金额
                                0 AS ORDERPREFERENTIALTOTAL,--优惠金额
                                0 AS ORDERFREIGHT,--运费
                                A.TC_TI  AS ORDERTAXTOTAL,--含税金额
                                --A.BOX_QUANTITY AS ORDERITEMS,--订单明细数量
                                A.INVENTORY_ID AS WAREHOUSEID,
                                C.INVENTORY_NUM AS WAREHOUSENO,
                                C.INVENTORY_NAME AS WAREHOUSENAME
                        FROM PO_RETURN_HEADERS  A
                        INNER JOIN OR_ORGANIZATIONS B ON A.ORG_ID=B.ORG_ID
                        INNER JOIN  OR_INVENTORIES C ON A.INVENTORY_ID=C.INVENTORY_ID 
                        LEFT JOIN  RaldalinExtractOrder q on q.ShopId={pageParam.shopId.ToString()} and A.RETURN_HEADER_ID=q.ErpOrderId AND  Q.ORDERTYPE='采购退货单'
                        WHERE  A.AUDIT_BY IS NOT NULL   
                        {extractWhere}
                       AND  a.LAST_UPDATE_DATE BETWEEN TO_DATE('{strBeginTime}', 'yyyy-mm-dd hh24:mi:ss') AND TO_DATE('{strEndTime}', 'yyyy-mm-dd hh24:mi:ss') ";
            return saleOrderIndexSql;
        }

        /// <summary>
        /// 采购退货单明细（采购退货单）
        /// </summary>
        /// <param name="orderIds"></param>
        /// <returns></returns>
        private string GetBuyReturnOrderDetailSql(string orderIds)
        {
            // Reads PO_RETURN_LINES for the listed RETURN_HEADER_IDs with the same filter as
            // GetBuyOrderDetailSql. The differences are that JOBNUMBER is blank, USEDTYPE is 1,
            // and DISMONEY and TAX are cast to four decimals.
            var saleOrderDetailSql = $@"
                       SELECT 
                       A.RETURN_HEADER_ID ERPORDERID,
                       B.AUTO_CT_NUM ERPORDERNO,
                       A.ITEM_ID ERPPRODUCTID,
                       C.ITEM_NUM ERPPRODUCTNO,
                       C.ITEM_NAME ERPPRODUCTNAME,
                       D.COMMENTS ERPPRODUCTBRANDNAME,
                       '' UNITID,
                       A.MIN_UOM UNITNAME,
                       C.SINGLE_BAR_CODE  UNITBARCODE,
                       '' SALEUNITID,
                       A.UOM SALEUNITNAME,
                       NVL( C.OUTER_BAR_CODE,C.SINGLE_BAR_CODE)  SALEUNITBARCODE,
                       A.MIN_UOM_QUANTITY QTY,
                       A.QUANTITY SALEQTY,
                       A.CONTENTS UNITRATE,
                       CAST(A.UC_TE AS DECIMAL(18,4))PRICE, 
                       A.TC_TE MONEY,
                       CAST(A.DISCOUNT_RATE/100 AS DECIMAL(18,4)) DISCOUNT,
                       CAST(A.TC_TE/A.MIN_UOM_QUANTITY AS DECIMAL(18,4))  DISPRICE,
                       CAST(A.TC_TE AS  DECIMAL(18,4)) DISMONEY,
                       CAST(A.TAX_RATE/100 AS DECIMAL(18,4)) TAXRATE,
                       CAST(A.TAX_AMOUNT AS DECIMAL(18,4)) TAX,
                       CAST(A.TC_TI/A.MIN_UOM_QUANTITY AS DECIMAL(18,4)) TAXEDPRICE,
                       A.TC_TI   TAXMONEY ,
                       B.INVENTORY_ID WAREHOUSEID,
                       E.INVENTORY_NUM WAREHOUSENO,
                       E.INVENTORY_NAME WAREHOUSENAME,
                       '' PRODUCTTYPE,
                       'F' REDWORD,
                       '' STANDARD,
                       '' MODEL,
                       '' JOBNUMBER,
                       '' OUTFACTORYDATE,
                       '' USEFULENDDATE,
                       1  USEDTYPE		      
                       FROM PO_RETURN_LINES A
                       INNER JOIN PO_RETURN_HEADERS B ON A.RETURN_HEADER_ID=B.RETURN_HEADER_ID
                       INNER JOIN GD_ITEMS C ON A.ITEM_ID=C.ITEM_ID
                       INNER JOIN CO_BRAND D ON C.BRAND_ID=D.BRAND_ID
                       INNER JOIN  OR_INVENTORIES E ON B.INVENTORY_ID=E.INVENTORY_ID  
                    WHERE A.MIN_UOM_QUANTITY<>0 AND A.RETURN_HEADER_ID in ({orderIds}) ";
            return saleOrderDetailSql;
        }

        #endregion

        #region 入库单


        /// <summary>
        /// 获取入库单列表[通过时间段获取销售单]
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db,
            ExtractQueryPageParam pageParam)
        {
            // Every order found by the four passes ends up in this one list, in the order the
            // passes run: sales, purchase, sales return, then purchase return.
            var finalyOrderList = new List<RaldalinExtractOrder>();
            // Pages hold 50 headers; GetOrderIndexList also sets db.PageSize to 50 on its own.
            pageParam.pageSize = 50;
            //销售单
            BeginQuery(db, pageParam, finalyOrderList,GetSaleOrderIndexSql, GetSaleOrderDetailSql);
            //采购单
            BeginQuery(db, pageParam, finalyOrderList, GetBuyOrderIndexSql, GetBuyOrderDetailSql);
            //销售退货单
            BeginQuery(db, pageParam, finalyOrderList, GetSaleReturnOrderIndexSql, GetSaleReturnOrderDetailSql);
            //采购退货单
            var result = BeginQuery(db, pageParam, finalyOrderList, GetBuyReturnOrderIndexSql, GetBuyReturnOrderDetailSql);
            

            // The last pass's result object is reused as the container. Its data, row count and
            // page count are replaced, so the caller sees one page holding all orders. With 30
            // sales orders, 12 purchase orders and nothing else, rowCount is 42 and pageCount is
            // 1.
            result.data = finalyOrderList;
            result.rowCount = finalyOrderList.Count();
            result.pageCount = 1;
            // pageParam.pageIndex is left at 251 when this returns; each BeginQuery pass had
            // already reset and advanced it.
            pageParam.pageIndex = 251;
            return result;
            
        }

        /// <summary>
        /// Walks one document type page by page and adds each page's orders to list. It stops on
        /// the first page that comes back null, or once pageIndex passes the page count
        /// the database reported. It returns the last page's result, which can be an empty one.
        /// </summary>
        private PageResult<List<RaldalinExtractOrder>> BeginQuery(IDataBase db,
            ExtractQueryPageParam pageParam, List<RaldalinExtractOrder> list, 
            Func<ExtractQueryPageParam, string> actionList,
            Func<string,string> actionDetail)
        {
            PageResult<List<RaldalinExtractOrder>> result = null;
            // Each pass restarts at page 1, because the previous pass left pageIndex past its own
            // last page.
            pageParam.pageIndex = 1;
            do
            {
                // Each call runs the header query for pageParam.pageIndex, then the detail query
                // for that page's headers.
                result = GetOrderIndexList(db, pageParam, actionList, actionDetail);
                // GetOrderIndexList returns an empty list with the page counts when a page's
                // headers have no qualifying lines, so paging goes on to later pages.
                if (result == null || result.data == null)
                    break;
                list.AddRange(result.data);
                // pageIndex is advanced before the loop test, so a pageCount of 3 gives pages 1, 2
                // and 3. An empty header page reports pageCount 0, so the loop ends either at the
                // null check or at the test.
                pageParam.pageIndex++;
                Thread.Sleep(10);
            } while (pageParam.pageIndex <= result.pageCount);

            // This is the last page's object, so its data holds only that page; the full set of
            // pages is in list.
            return result;

        }



        /// <summary>
        /// 分页查询入库单索引，并关联入库单明细记录
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <param name="actionList"></param>
        /// <param name="actionDetail"></param>
        /// <returns></returns>
        private PageResult<List<RaldalinExtractOrder>> GetOrderIndexList(IDataBase db, 
            ExtractQueryPageParam pageParam,
            Func<ExtractQueryPageParam,string> actionList,
            Func<string,string> actionDetail)
        {
            // Counts start at 0 and are set only once the header page has rows, so an empty page
            // comes back with zero counts.
            var result = new PageResult<List<RaldalinExtractOrder>>()
            {
                pageSize = pageParam.pageSize, //一页大小
                pageCount = 0, //总页数
                rowCount = 0, //总行数
            };

            string strBeginTime = null;
            string strEndTime = null;
            pageParam.dicWhere.TryGetValue("BeginTime", out strBeginTime);
            pageParam.dicWhere.TryGetValue("EndTime", out strEndTime);

            // The database helper's page size is fixed at 50 here, whatever pageParam.pageSize
            // holds.
            db.PageSize = 50;
            // The type's header SQL is wrapped as a subquery aliased y, with y.ERPORDERID as the
            // column given to the paged select.
            db.AddSelect($"({actionList.Invoke(pageParam)})y", "y.ERPORDERID");
            // Fetches page pageParam.pageIndex and hands back the total row and page counts
            // through the out arguments.
            var dt = db.GetResultToTable(pageParam.pageIndex, out int rowsCount, out int pageCount);
            
            // An empty page returns before data is set, so BeginQuery sees counts of 0.
            if (dt == null || dt.Rows.Count <= 0)
                return result;

            // The header rows become RaldalinUploadExtractOrder objects. Their ErpOrderId is what
            // the detail query and GetOrderList match on.
            var orderIndexList = dt.ToEntitiyList<RaldalinUploadExtractOrder>();

            //获取入库单明细
            var ids = orderIndexList.Select(p => p.ErpOrderId).Distinct().ToJoinSqlString();
            // Distinct keeps a header that appears twice on a page from entering the IN list
            // twice. One detail query covers the whole page, so at most one page of IDs goes into
            // it.
            var dtOrderDetail = db.GetDataTable(actionDetail.Invoke(ids));
            // When none of the page's headers have lines, the page yields no orders, but its row
            // and page counts are still reported.
            result.rowCount = rowsCount;
            result.pageCount = pageCount;
            if (dtOrderDetail == null || dtOrderDetail.Rows.Count == 0)
            {
                result.data = new List<RaldalinExtractOrder>();
                return result;
            }
            List<RaldalinUploadExtractOrderItem> detailsList = dtOrderDetail.ToEntitiyList<RaldalinUploadExtractOrderItem>();
            // GetOrderList drops headers with no lines, so data can hold fewer orders than the
            // page had headers, while rowCount still counts headers.
            var orderList = GetOrderList(db, pageParam.shopId, orderIndexList, detailsList);
            result.data = orderList;
            result.rowCount = rowsCount;
            result.pageCount = pageCount;
            
            return result;
        }

        /// <summary>
        /// 获取订单数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="list"></param>
        /// <param name="detailsList"></param>
        /// <returns></returns>
        protected virtual List<RaldalinExtractOrder> GetOrderList(IDataBase db, int shopId,List<RaldalinUploadExtractOrder> list,List<RaldalinUploadExtractOrderItem> detailsList)
        {
            // Each header is matched to its lines by scanning the whole detail list. A page of 50
            // headers and 400 lines therefore makes 50 scans of 400.
            var newList = new List<RaldalinExtractOrder>();
            foreach (var item in list)
            {
                var orderDetails =
                    detailsList.Where(p => p.ErpOrderId == item.ErpOrderId).ToList();
                // A header with no matching line is skipped and produces no order.
                if (orderDetails == null || !orderDetails.Any())
                    continue;
                // OrderDetail is replaced rather than appended to, so a header keeps only the
                // lines from this page's detail query.
                item.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                item.OrderDetail.AddRange(orderDetails);

                // ShopId and OrderState are set on the copy. OrderState takes RedWord, which every
                // query here fixes at 'F'.
                var orderModel = item.Copy<RaldalinExtractOrder>();
                orderModel.ShopId = shopId;
                orderModel.OrderState = item.RedWord;
                // OrderItems is summed from line Qty after Copy, so the sum is on item both when
                // it is serialized into OriginalInfo and when it is stored as UploadExtractOrder.
                // Lines with Qty 6 and 4 give 10.
                item.OrderItems = item.OrderDetail.Sum(p => p.Qty);

                orderModel.OriginalInfo = item.GetJsonByObj();
                orderModel.UploadExtractOrder = item;
                newList.Add(orderModel);
            }
            
            return newList;
        }

        #endregion

        /// <summary>
        /// Returns an empty list on every call, so no deleted orders are ever reported from here.
        /// </summary>
        public override List<RaldalinExtractDeleteOrderInfo> GetDeleteOrderInfo(IDataBase db, QueryPageParam pageParam)
        {
            return new List<RaldalinExtractDeleteOrderInfo>();
        }
    }
}
