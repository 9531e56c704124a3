/*
 * Reads on-hand stock per warehouse and item and keeps the rows that still need sending for a
 * shop, pages through top-level warehouses, and reports no stock deletions. GetExtractStockCanSql
 * builds the stock query, which compares current quantities with those last recorded in
 * RaldalinExtractStock. GetExtractStockCan runs that query unpaged and turns each row into a
 * RaldalinExtractStock that carries its source row as JSON. GetWarehousePageList uses the same
 * AddInParam, PageSize, AddSelect and GetResultToTable sequence as the product queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Data;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.LANMENEX;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CALDERIX.Base
{
    public class ExtractStock : IExtractStock
    {
        /// <summary>
        /// Price comes from each item's newest IV_IN_INVENTORY_LINES row, where ROW_NUMBER is
        /// partitioned by ITEM_ID and ordered by CREATION_DATE descending with RN=1 kept, giving
        /// TC_TI/MIN_UOM_QUANTITY. It defaults to 0 when the item has no such row. The inner join
        /// to CO_BRAND drops items without a matching brand. shopId is written into the SQL text
        /// rather than bound as a parameter.
        /// </summary>
        private string GetExtractStockCanSql(ExtractQueryPageParam param)
        {
            // Without isRedo, a row is kept when it has no recorded entry, when its quantity
            // changed, or when ISSYNC is -1. For example, recorded 10 and current 12 is kept,
            // while recorded 10, current 10 and ISSYNC 0 is skipped. With isRedo, every row is
            // kept.
            return $@"
                SELECT A.* FROM (
	                select 			
	                A.INVENTORY_ID WarehouseId,
	                B.INVENTORY_NUM WarehouseNo,
	                B.INVENTORY_NAME WarehouseName,
	                A.ITEM_ID ErpProductId,
	                C.ITEM_NUM ErpProductNo,
	                C.ITEM_NAME ErpProductName,
	                D.COMMENTS ErpProductBrandName,
	                CAST( A.ON_HAND_QUANTITY  AS DECIMAL(18,4)) as Qty,
	                C.SINGLE_BAR_CODE UnitBarCode,
	                CAST(NVL(E.TaxPrice,0) AS  DECIMAL(18,4)) Price,
	                CAST('' AS VARCHAR(1)) UnitId,
	                C.SINGLE_UOM  UnitName,
	                CAST('' AS VARCHAR(1)) JobNumber,
	                CAST('' AS VARCHAR(1)) OutFactoryDate,
	                CAST('' AS VARCHAR(1)) UsefulEndDate,
	                CAST('' AS VARCHAR(1)) EcProductId,
	                CAST('' AS VARCHAR(1)) EcProductNo,
	                CAST('' AS VARCHAR(1)) EcProductName
	                from IV_STOREHOUSE_INVENTORY A
	                INNER JOIN OR_INVENTORIES B ON A.INVENTORY_ID=B.INVENTORY_ID
	                INNER JOIN GD_ITEMS C ON A.ITEM_ID=C.ITEM_ID
	                INNER JOIN CO_BRAND D ON C.BRAND_ID=D.BRAND_ID
	                LEFT JOIN (
			                SELECT A.* FROM (
			                SELECT TC_TI/MIN_UOM_QUANTITY TaxPrice,ITEM_ID, ROW_NUMBER() OVER (PARTITION  BY ITEM_ID ORDER BY CREATION_DATE DESC) RN
			                FROM IV_IN_INVENTORY_LINES  A  
			                ) A WHERE RN=1
	                )  E ON E.ITEM_ID = A.ITEM_ID
                ) A
                LEFT JOIN RaldalinExtractStock B ON A.WarehouseId=B.WarehouseId AND  A.ErpProductId=B.ErpProductId AND B.SHOPID={param.shopId.ToString()}
                WHERE  {(param.isRedo ? " 1=1 " : "(B.QTY IS NULL OR B.QTY <>  NVL(A.QTY,0) OR B.ISSYNC=-1)")}";
        }

        /// <summary>
        /// 获取传WMS库存列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinExtractStock>> GetExtractStockCan(IDataBase db, ExtractQueryPageParam param)
        {
            // The query runs through GetDataTable with no paging, so param.pageIndex has no effect
            // and all matching rows are loaded at once.
            var dt1 = db.GetDataTable(this.GetExtractStockCanSql(param));

            PageResult<List<RaldalinExtractStock>> result = new PageResult<List<RaldalinExtractStock>>();
            result.pageSize = param.pageSize;
            // The whole result is reported as one page holding every row.
            result.pageCount = 1;
            // rowCount is the number of rows the query returned.
            result.rowCount = dt1.Rows.Count;

            List<RaldalinExtractStock> lsResult = new List<RaldalinExtractStock>();
            var list = dt1.ToEntitiyList<RaldalinUploadExtractStock>();
            foreach (var item in list)
            {
                RaldalinExtractStock raldalinExtractStock = item.Copy<RaldalinExtractStock>();
                // Sets UnitId on the source row before it is serialized, so OriginalInfo holds the
                // copy's UnitId, or an empty string when that is null.
                item.UnitId = raldalinExtractStock.UnitId ?? "";
                raldalinExtractStock.OriginalInfo = item.GetJsonByObj();
                // ShopId is stamped from the request because the query does not return it.
                raldalinExtractStock.ShopId = param.shopId;
                lsResult.Add(raldalinExtractStock);
            }
            result.data = lsResult;
            return result;
        }

        /// <summary>
        /// Lists only warehouses whose PARENT_ID is null, with the ec* columns returned as empty
        /// strings, ordered by warehouseId for paging.
        /// </summary>
        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {
            string whereSql = " PARENT_ID IS NULL ";
            string warehouseCode = query.dicWhere["warehouseCode"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(warehouseCode))
            {
                // This filter uses the ":" parameter prefix, as the product queries in this
                // ERP do.
                whereSql += " and (A.INVENTORY_NUM = :warehouseCode)";
                db.AddInParam("warehouseCode", warehouseCode);
            }
            db.PageSize = query.pageSize;

            string sql = string.Format(@"
                              SELECT
                                INVENTORY_ID warehouseId,
                                INVENTORY_NUM  warehouseCode ,
                                INVENTORY_NAME  warehouseName,
                                '' ecWarehouseId,
                                '' ecWarehouseCode,
                                '' ecWarehouseName
                                FROM OR_INVENTORIES A
                             WHERE {0}  
                    ", whereSql);
            db.AddSelect("(" + sql + ")y", "y.warehouseId");

            int totalRecords;
            int totalPages;
            DataTable dt = db.GetResultToTable(query.pageIndex, out totalRecords, out totalPages);

            var result = new PageResult<List<ErpWarehouseInfo>>()
            {
                data = dt.ToEntitiyList<ErpWarehouseInfo>(),
                pageCount = totalPages,
                rowCount = totalRecords,
                pageSize = query.pageSize
            };
            return result;
        }


        /// <summary>
        /// Returns an empty list without querying, whatever the page parameters are.
        /// </summary>
        public override List<RaldalinExtractDeleteStockInfo> GetDeleteStockInfo(IDataBase db, QueryPageParam pageParam)
        {
            return new List<RaldalinExtractDeleteStockInfo>();
        }
    }
}
