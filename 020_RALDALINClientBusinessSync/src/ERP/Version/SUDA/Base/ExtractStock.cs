/*
 * Reads stock and warehouse data from the SUDA database. GetExtractStockCan lists every store,
 * then pages the stock procedure (or its redo variant) store by store. It maps each page through
 * GetRaldalinUploadExtractStock and merges all stores into one single-page result.
 * GetWarehousePageList pages stores joined to their storage mapping for one shop, with an optional
 * name filter.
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
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SUDA.Base
{
    public class ExtractStock : IExtractStock
    {
        /// <summary>
        /// Returns every store's stock rows at once: rowCount is the merged count and pageCount is
        /// 1. An empty or failed store query gives a result with no data.
        /// </summary>
        public override PageResult<List<RaldalinExtractStock>> GetExtractStockCan(IDataBase db, ExtractQueryPageParam param)
        {
            PageResult<List<RaldalinExtractStock>> result = new PageResult<List<RaldalinExtractStock>> { pageSize = param.pageSize, pageCount = 0, rowCount = 0 };
            string sql = "select * from store";
            DataTable storeDA = db.GetDataTable(sql);//全部仓库
            if (storeDA == null || storeDA.Rows.Count == 0)
            {
                return result;
            }
            string ErpProductNo = null;
            param.dicWhere.TryGetValue("ErpProductNo", out ErpProductNo);
            #region 循环取仓库库存并插入临时表
            List<RaldalinExtractStock> list_ = new List<RaldalinExtractStock>();
            int pageCount = 0;
            int pageSize = 0;
            DataSet data = new DataSet();
            foreach (DataRow row in storeDA.Select())
            {
                // pageCount holds the current page index and pageSize the total page count for
                // this store, and both reset for each store.
                pageCount = 1;
                pageSize = 0;
                do
                {
                    db.AddInParam("storeid", row["storeid"]);
                    db.AddInParam("RaldalinShopId", param.shopId);
                    db.AddInParam("ErpProductNo", ErpProductNo);
                    db.AddInParam("pageIndex", pageCount);
                    db.AddInParam("pageSize", param.pageSize);
                    data = db.GetDataSetByProc(param.isRedo ? "RALDALIN_Extract_StockList_redo" : "RALDALIN_Extract_StockList");
                    // A failed call, a result without exactly two tables, or an empty page ends
                    // paging for this store only, and the next store is still read.
                    if (data == null || data.Tables == null || data.Tables.Count != 2 || data.Tables[0].Rows.Count == 0)
                    {
                        break;
                    }
                    List<RaldalinExtractStock> list = GetRaldalinUploadExtractStock(row, data.Tables[0], param.shopId);
                    if (list == null || list.Count == 0)
                    {
                        break;
                    }
                    list_.AddRange(list);
                    if (pageSize == 0)
                    {
                        // The total page count is worked out once, from the first page's count
                        // cell, and is not re-read on later pages.
                        pageSize = Infrastructure.pageHelper.getPageCount(data.Tables[1].Rows[0][0].ToInt32IfNull(), result.pageSize);
                    }
                    pageCount++;
                } while (pageCount <= pageSize);
            }
            result.data = list_;
            result.rowCount = list_.Count;
            result.pageCount = 1;
            #endregion
            return result;
        }


        /// <summary>
        /// Maps each stock row to the store in rowStroe. storeid fills both warehouse id and
        /// number, and unit fills both unit id and name. Each entry carries its own JSON snapshot.
        /// Missing or empty input returns null, which the caller treats like an empty list.
        /// </summary>
        public List<RaldalinExtractStock> GetRaldalinUploadExtractStock(DataRow rowStroe, DataTable daStock, int shopId)
        {
            if (rowStroe == null || daStock == null || daStock.Rows.Count == 0)
            {
                return null;
            }
            List<RaldalinExtractStock> list = new List<RaldalinExtractStock>();
            foreach (var da_ in daStock.Select())
            {
                RaldalinUploadExtractStock RaldalinUploadExtractStock = new RaldalinUploadExtractStock();
                RaldalinUploadExtractStock.WarehouseId = rowStroe["storeid"].ToString();
                RaldalinUploadExtractStock.WarehouseNo = rowStroe["storeid"].ToString();
                RaldalinUploadExtractStock.WarehouseName = rowStroe["name"].ToString();
                RaldalinUploadExtractStock.ErpProductId = da_["goodsid"].ToString();
                RaldalinUploadExtractStock.ErpProductNo = da_["code"].ToString();
                RaldalinUploadExtractStock.ErpProductName = da_["name"].ToString();
                RaldalinUploadExtractStock.Qty = da_["endqty"].ToDecimalIfNull();
                RaldalinUploadExtractStock.UnitId = da_["unit"].ToString();
                RaldalinUploadExtractStock.UnitName = da_["unit"].ToString();
                RaldalinExtractStock erpStock = RaldalinUploadExtractStock.Copy();
                erpStock.OriginalInfo = RaldalinUploadExtractStock.GetJsonByObj();
                erpStock.ShopId = shopId;
                list.Add(erpStock);
            }
            return list;
        }

        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {
            string where = " 1=1 ";
            // The warehouseCode value is compared with the store's name column, not its id. An
            // empty value adds no filter.
            var Code = query.dicWhere["warehouseCode"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(Code))
            {
                where += " and (a.name = @warehouseCode)";
                db.AddInParam("warehouseCode", Code);
            }
            db.PageSize = query.pageSize;
            db.AddInParam("shopId", query.shopId);
            // The left join keeps warehouses with no storage mapping for this shop, and empty
            // strings replace the null mapped fields.
            string sql = @"                        
                        SELECT a.storeid warehouseId ,a.storeid warehouseCode,a.name warehouseName,isnull(b.EcShopStorageId,'') ecWarehouseId,isnull(b.EcShopStorageNo,'') ecWarehouseCode,isnull(b.EcShopStorageName,'') ecWarehouseName 
                        from store a left join RaldalinStorageRelations b on a.storeid = b.ErpStorageId and b.shopID=@shopId 
                        WHERE " + where;
            // The query is wrapped as subquery y and handed to the db paging helper along with
            // y.warehouseId.
            db.AddSelect("(" + sql + ")y", "y.warehouseId");
            int count = 0;
            int pageCount = 0;
            // GetResultToTable returns the rows for query.pageIndex and fills in the total row
            // count and page count.
            var dt = db.GetResultToTable(query.pageIndex, out count, out pageCount);
            return new PageResult<List<ErpWarehouseInfo>> { data = dt.ToEntitiyList<ErpWarehouseInfo>(), pageCount = pageCount, rowCount = count, pageSize = query.pageSize };
        }


    }
}
