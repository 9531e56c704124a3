/*
 * Reads stock records and warehouses from the ERP for one shop. GetExtractStockCan runs a stock
 * procedure (or its redo variant) and wraps each row with its raw JSON and the shop id.
 * GetWarehousePageList pages the stock table and joins any relation found in
 * RaldalinStorageRelations for the shop.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SP.V63
{
  public  class ExtractStock : IExtractStock
    {
        public override PageResult<List<RaldalinExtractStock>> GetExtractStockCan(IDataBase db, ExtractQueryPageParam param)
        {
            var _ErpProductNo = "";
            // The product number filter is optional, and its value is passed to the procedure even
            // when the key is absent.
            param.dicWhere.TryGetValue("ErpProductNo", out _ErpProductNo);
            db.AddInParam("ErpProductNo", _ErpProductNo);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            db.AddInParam("shopId", param.shopId);
            // As with order extraction, the result must have exactly two tables: the rows first,
            // then the total count in the first cell of the second table.
            var ds = db.GetDataSetByProc(param.isRedo ? "RALDALIN_Extract_StockList_redo" : "RALDALIN_Extract_StockList");
            var stock = new PageResult<List<RaldalinExtractStock>>()
            {
                pageSize = param.pageSize,
                pageCount = 0,
                rowCount = 0

            };

            if (ds == null || ds.Tables == null || ds.Tables.Count != 2 || ds.Tables[0].Rows.Count == 0) return stock;
            var goods = ds.Tables[0].ToEntitiyList<RaldalinUploadExtractStock>();
            var list = new List<RaldalinExtractStock>();
            foreach (var item in goods)
            {

                // Each output row carries its source row serialized as JSON in OriginalInfo and is
                // stamped with the requesting shop id.
                RaldalinExtractStock half = item.Copy<RaldalinExtractStock>();
                half.OriginalInfo = item.GetJsonByObj();
                half.ShopId = param.shopId;

                list.Add(half);

            }
            stock.data = list;
            // The count cell is turned into a string before conversion, and ToInt32IfNull(0)
            // supplies the fallback.
            stock.rowCount = ds.Tables[1].Rows[0][0].ToString().ToInt32IfNull(0);
            stock.pageCount = pageHelper.getPageCount(stock.rowCount, stock.pageSize);
            return stock;
        }



        /// <summary>
        /// 调用ERP仓库存储过程分页获取ERP仓库信息列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {

            // Warehouses without a user code are skipped; when warehouseCode is given, it is bound
            // as an exact-match parameter.
            var where = " A.kusercode<>'' ";
            var warehouseCode = query.dicWhere["warehouseCode"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(warehouseCode))
            {
                where += " and (A.kusercode = @warehouseCode)";
                db.AddInParam("warehouseCode", warehouseCode);
            }

            db.PageSize = query.pageSize;
            // The LEFT JOIN keeps warehouses that have no relation row for this shop, and ISNULL
            // turns their mapping fields into empty strings.
            var sql1 = $@"
                        select 
                        krec warehouseId,
                        kusercode warehouseCode,
                        kfullname warehouseName,
                        ISNULL(B.EcShopStorageID,'') ecWarehouseId,
                        ISNULL(B.EcShopStorageNo,'') ecWarehouseCode,
                        ISNULL(B.EcShopStorageName,'') ecWarehouseName
                        from stock A
                        LEFT JOIN RaldalinStorageRelations B ON A.krec=B.ErpStorageID AND shopID='{query.shopId.ToString()}'
                        WHERE {where}  
                    ";

            // Warehouse pages are ordered by warehouseId.
            db.AddSelect(
          "(" + sql1 + ")y",
             "y.warehouseId"
               );

            var dt = db.GetResultToTable(query.pageIndex, out int row, out int totalpageCount);

            return new PageResult<List<ErpWarehouseInfo>>() { data = dt.ToEntitiyList<ErpWarehouseInfo>(), pageCount = totalpageCount, rowCount = row, pageSize = query.pageSize };
        }
    }
}
