/*
 * Reads ERP stock and warehouse data in pages for the sync. GetExtractStockCan runs one of two
 * stored procedures, chosen by isRedo. It expects two result tables, the stock rows and then a
 * total count, and turns each row into a RaldalinExtractStock that keeps the source row as JSON.
 * GetWarehousePageList pages ERP warehouses together with any linked e-shop warehouse through the
 * database's own paging.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System.Collections.Generic;
using RALDALIN.Client.Model.LANMENEX;
using System;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.Base
{
    public class ExtractStock : IExtractStock
    {
        public override PageResult<List<RaldalinExtractStock>> GetExtractStockCan(IDataBase db, ExtractQueryPageParam param)
        {
            string ErpProductNo = null;
            // ErpProductNo stays null when the filter is absent, and is passed to the procedure
            // that way.
            param.dicWhere.TryGetValue("ErpProductNo", out ErpProductNo);
            db.AddInParam("ErpProductNo", ErpProductNo);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            db.AddInParam("shopId", param.shopId);

            DataSet ds = db.GetDataSetByProc(param.isRedo ? "RALDALIN_Extract_StockList_redo" : "RALDALIN_ExtractStockList");
            PageResult<List<RaldalinExtractStock>> rtn = new PageResult<List<RaldalinExtractStock>>() { pageSize = param.pageSize, pageCount = 0, rowCount = 0 };
            // Any other shape, or an empty first table, yields a result with zero counts and no
            // data list.
            if (ds == null || ds.Tables == null || ds.Tables.Count != 2 || ds.Tables[0].Rows.Count == 0)
            {
                return rtn;
            }
            List<RaldalinExtractStock> list = new List<RaldalinExtractStock>();
            foreach (var item in ds.Tables[0].ToEntitiyList<RaldalinUploadExtractStock>())
            {
                var extract = item.Copy<RaldalinExtractStock>();
                // The untouched upload row is serialised so the original procedure output travels
                // with the copied entity.
                extract.OriginalInfo = item.GetJsonByObj();
                extract.ShopId = param.shopId;
                list.Add(extract);
            }
            rtn.data = list;
            // The total sits in the first cell of the second table; an unreadable value becomes 0,
            // and the page count is derived from it and pageSize.
            rtn.rowCount = ds.Tables[1].Rows[0][0].ToString().ToInt32IfNull(0);
            rtn.pageCount = pageHelper.getPageCount(rtn.rowCount, rtn.pageSize);
            return rtn;
        }


        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {
            // Warehouses with a blank kusercode are always excluded; an optional exact code filter
            // is added as a bound parameter.
            string WhereSql = " A.kusercode<>'' ";
            string warehouseCode = query.dicWhere["warehouseCode"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(warehouseCode))
            {
                WhereSql += " and (A.kusercode = @warehouseCode)";
                db.AddInParam("warehouseCode", warehouseCode);
            }
            db.PageSize = query.pageSize;

            //修改查询
            var sbsql = string.Concat(@"
                        select 
                        krec warehouseId,
                        kusercode warehouseCode,
                        kfullname warehouseName,
                        ISNULL(B.EcShopStorageID,'') ecWarehouseId,
                        ISNULL(B.EcShopStorageNo,'') ecWarehouseCode,
                        ISNULL(B.EcShopStorageName,'') ecWarehouseName
                        from stock A
                        LEFT JOIN RaldalinStorageRelations B ON A.krec=B.ErpStorageID AND shopID='", query.shopId.ToString(), @"'
                        WHERE ", WhereSql, @"  
                    ");

            // The query is wrapped as derived table y for GetResultToTable, which pages it with
            // the PageSize set earlier.
            db.AddSelect("(" + sbsql + ")y", "y.warehouseId");
            int rowCount = 0;
            int pageCount = 0;
            var dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            return new PageResult<List<ErpWarehouseInfo>>()
            {
                data = dt.ToEntitiyList<ErpWarehouseInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize,
            };
        }
    }
}
