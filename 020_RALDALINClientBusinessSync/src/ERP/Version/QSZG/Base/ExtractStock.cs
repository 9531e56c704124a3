/*
 * Reads stock levels and warehouses from the ERP for one shop. GetExtractStockCan pages STOCK rows
 * together with their warehouse and goods data. Unless isRedo is set, it keeps only rows whose
 * quantity differs from the shop's last snapshot in RaldalinExtractStock, rows with no snapshot,
 * or rows whose snapshot has IsSync -1. A snapshot matches on product, warehouse, unit name and
 * cost price. GetWarehousePageList pages STOREHOUSE rows, with GetWarehousePageListCount building
 * the matching count SQL, and GetDeleteStockInfo reports no deleted stock.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.ERP.Interface;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QSZG.Base
{
    public class ExtractStock : IExtractStock
    {
        /// <summary>
        /// 获取库存是需要同步的  
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override global::RALDALIN.Client.Model.PageResult<List<RaldalinExtractStock>> GetExtractStockCan(IDataBase db, ExtractQueryPageParam param)
        {
            db.AddInParam("shopId", param.shopId);
            // pageIndex is 1-based, so pageSize 100 with pageIndex 2 gives FIRST 100 SKIP 100.
            string skipNum = string.Format(" FIRST {0} SKIP {1}", param.pageSize, (param.pageIndex - 1) * param.pageSize);
            // Unit name and cost price are part of the snapshot match, so a change in either
            // leaves the row without a matching snapshot, and the row is then treated as unsynced.
            string sql = @"
                     SELECT " + skipNum + @"
                     A.STOREHOUSE_ID AS WarehouseId,
                     B.STOREHOUSECLASS_ID AS WarehouseNo,
                     B.NAME_ AS WarehouseName,
                     A.GOODSID AS ErpProductId,
                     C.CODE_ AS ErpProductNo,
                     C.NAME_ AS ErpProductName,
                     '' AS ErpProductBrandName,
                     A.qty as qty,
                     A.COSTPRICE AS Price,
                     '' JobNumber,
                     C.UNIT UnitName,
                     '' OutFactoryDate,
                     '' UsefulEndDate,
                     '' EcProductId,
                     '' EcProductNo,
                     '' EcProductName,
                     '' UnitId,
                     coalesce(C.BARCODE,'') UnitBarCode

                     FROM  STOCK A
                     LEFT JOIN STOREHOUSE B ON A.STOREHOUSE_ID=B.ID_
                     LEFT JOIN GOODS C ON A.GOODSID=C.ID_
                     LEFT JOIN RaldalinExtractStock gsk on gsk.ErpProductID=A.GOODSID and gsk.WarehouseId=a.STOREHOUSE_ID and coalesce(gsk.UnitName,'')=coalesce(C.UNIT,'') and coalesce(gsk.Price,0)=coalesce(A.COSTPRICE,0) and gsk.shopID=@shopId
                      " + (param.isRedo ? "" : " where (coalesce(gsk.Qty,0)!=coalesce(a.Qty,0) or gsk.Qty is null or gsk.IsSync=-1 ) ") + @"        
                   ";
            // Drops the STOREHOUSE join but keeps the snapshot join and filter, so the count
            // follows the page query's conditions.
            string countSql = @"SELECT
                     COUNT(1)
                     FROM  STOCK A
                     LEFT JOIN GOODS C ON A.GOODSID=C.ID_
                     LEFT JOIN RaldalinExtractStock gsk on gsk.ErpProductID=A.GOODSID and gsk.WarehouseId=a.STOREHOUSE_ID and coalesce(gsk.UnitName,'')=coalesce(C.UNIT,'') and coalesce(gsk.Price,0)=coalesce(A.COSTPRICE,0) and gsk.shopID=@shopId

                      " + (param.isRedo ? "" : " where (coalesce(gsk.Qty,0)!=coalesce(a.Qty,0) or gsk.Qty is null or gsk.IsSync=-1 ) ");
            DataTable stockInfo = db.GetDataTable(sql);
            //count
            db.AddInParam("shopId", param.shopId);
            // shopId is added again before the count query, just as it was before the page query.
            string countStr = db.GetString(countSql);

            var page = new global::RALDALIN.Client.Model.PageResult<List<RaldalinExtractStock>>()
            {
                pageSize = param.pageSize,
                pageCount = 0,
                rowCount = 0
            };
            // A null table or null count gives the empty page. A table with no rows still
            // continues and yields an empty list together with the count.
            if (stockInfo == null || countStr == null)
            {
                return page;
            }
            List<RaldalinExtractStock> raldalinStockList = new List<RaldalinExtractStock>();
            foreach (var stockItem in stockInfo.ToEntitiyList<RaldalinUploadExtractStock>())
            {
                // Each row is copied into the sync model, and the row as read is kept as JSON in
                // OriginalInfo.
                RaldalinExtractStock raldalinStockItem = stockItem.Copy<RaldalinExtractStock>();
                raldalinStockItem.OriginalInfo = stockItem.GetJsonByObj();
                raldalinStockItem.ShopId = param.shopId;
                raldalinStockList.Add(raldalinStockItem);
            }
            page.data = raldalinStockList;
            page.rowCount = countStr.ToInt32IfNull(0);
            page.pageCount = pageHelper.getPageCount(page.rowCount, page.pageSize);
            return page;
        }

        /// <summary>
        /// 取仓库列表
        /// </summary>
        /// <returns></returns>
        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {
            string warehouseCode = query.dicWhere["warehouseCode"].ToStringIfNull("");
            // Warehouses with an empty class id are always excluded, and a non-empty warehouseCode
            // adds an exact match on that id.
            string whereSql = " A.STOREHOUSECLASS_ID<>'' ";
            if (!string.IsNullOrEmpty(warehouseCode))
            {
                whereSql += " and (a.STOREHOUSECLASS_ID = @warehouseCode)";
                db.AddInParam("warehouseCode", warehouseCode);
            }
            string skipNum = string.Format(" FIRST {0} SKIP {1}", query.pageSize, (query.pageIndex - 1) * query.pageSize);
            string sql = string.Format(@"select " + skipNum + @" ID_ AS warehouseId,STOREHOUSECLASS_ID warehouseCode,
                                            NAME_  warehouseName, '' as ecWarehouseId,'' as ecWarehouseCode,'' as ecWarehouseName 
                                            from STOREHOUSE A where " + whereSql);
            DataTable result = db.GetDataTable(sql);
            // GetWarehousePageListCount registers @warehouseCode again when it is needed, because
            // it runs right before this second query.
            int rowCount = db.GetString(GetWarehousePageListCount(db, query)).ToInt32IfNull(0);
            return new PageResult<List<ErpWarehouseInfo>>()
            {
                data = result.ToEntitiyList<ErpWarehouseInfo>(),
                pageCount = Math.Ceiling(rowCount * 1M / query.pageSize).ToString().ToInt32IfNull(0),
                rowCount = rowCount,
                pageSize = query.pageSize
            };
        }

        public string GetWarehousePageListCount(IDataBase db, QueryPageParam query)
        {
            string warehouseCode = query.dicWhere["warehouseCode"].ToStringIfNull("");
            string whereSql = " A.STOREHOUSECLASS_ID<>'' ";
            if (!string.IsNullOrEmpty(warehouseCode))
            {
                whereSql += " and (a.STOREHOUSECLASS_ID = @warehouseCode)";
                db.AddInParam("warehouseCode", warehouseCode);
            }
            return string.Format(@"select count(1) from STOREHOUSE A where " + whereSql);
        }

        /// <summary>
        /// 获取已经删除的库存信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        public override List<RaldalinExtractDeleteStockInfo> GetDeleteStockInfo(IDataBase db, QueryPageParam pageParam)
        {
            // Always returns an empty list, so no stock is ever reported as deleted.
            return new List<RaldalinExtractDeleteStockInfo>();
        }
    }
}
