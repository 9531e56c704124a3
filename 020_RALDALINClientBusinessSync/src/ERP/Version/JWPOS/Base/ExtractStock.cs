/*
 * Returns paged stock and warehouse data for a shop. GetExtractStockCan runs a stored procedure in
 * raldalin_sys_data, either the normal one or the redo one depending on isRedo. That procedure
 * must return two tables: the detail rows, then a total count. Each detail row is copied into a
 * RaldalinExtractStock that keeps the source row as JSON. GetWarehousePageList pages jmgtab rows
 * through the db's AddSelect/GetResultToTable path.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.LANMENEX;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JWPOS.Base
{
	/// <summary>
	/// 拉取库存
	/// </summary>
    public class ExtractStock : IExtractStock
    {

        /// <summary>
        /// Set on the first GetExtractStockCan call from that call's shopId, and reused by this
        /// instance on every later call.
        /// </summary>
        string _dbName;
        public override PageResult<List<RaldalinExtractStock>> GetExtractStockCan(IDataBase db, ExtractQueryPageParam param)
        {
            if (string.IsNullOrEmpty(_dbName))
                _dbName = DataBaseHelper.GetFullDbName(param.shopId.ToString());
            string skuCode = "";
            // When ErpProductNo is absent, TryGetValue sets skuCode to null, and that null is what
            // gets passed as the parameter.
            param.dicWhere.TryGetValue("ErpProductNo", out skuCode);
          
            db.AddInParam("dbname", _dbName);
            db.AddInParam("shopId", param.shopId);
            db.AddInParam("ErpProductNo", skuCode);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            // The procedure receives the database name, shop, product number and paging values,
            // and does its own paging.
            var ds = db.GetDataSetByProc(param.isRedo ? "raldalin_sys_data..RALDALIN_Extract_StockList_redo" : "raldalin_sys_data..RALDALIN_Extract_StockList");
            var rt = new PageResult<List<RaldalinExtractStock>>() { pageSize = param.pageSize, pageCount = 0, rowCount = 0 };
            // Unless exactly two tables come back and the first has rows, the result is an empty
            // page with rowCount and pageCount 0 and no data list.
            if (ds == null || ds.Tables == null || ds.Tables.Count != 2||ds.Tables[0].Rows.Count==0)
                return rt;
            var mingxiList = ds.Tables[0].ToEntitiyList<RaldalinUploadExtractStock>();
            var data = new List<RaldalinExtractStock>();
            foreach (var mingxi in mingxiList)
            {
                var item = mingxi.Copy<RaldalinExtractStock>();
                // OriginalInfo stores the untouched source row as JSON next to the copied fields.
                item.OriginalInfo = mingxi.GetJsonByObj();
                item.ShopId = param.shopId;
                data.Add(item);
            }
            rt.data = data;
            // The total comes from the first cell of the second table, and the page count is
            // derived from it and the page size.
            rt.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            rt.pageCount = pageHelper.getPageCount(rt.rowCount, rt.pageSize);
            return rt;
        }
        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {
            // Rows with an empty gz are excluded. The ec columns are returned as empty strings
            // because this query links no shop data.
            string whereSql = " A.gz<>'' ";
            string warehouseCode = query.dicWhere["warehouseCode"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(warehouseCode))
            {
                whereSql += " and (a.gz = @warehouseCode)";
                db.AddInParam("warehouseCode", warehouseCode);
            }
            db.PageSize = query.pageSize;
            var dataSql = @"
           select gz warehouseId,gz warehouseCode,ms warehouseName, 
             '' as ecWarehouseId,'' as ecWarehouseCode,'' as ecWarehouseName 
            from jmgtab a  with(nolock)
                    WHERE " + whereSql+@"  
                    ";
            db.AddSelect("(" + dataSql + ")y", "y.warehouseId");
            int rowCount = 0, pageCount=0;
            var data = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            return new PageResult<List<ErpWarehouseInfo>>() {
                 data = data.ToEntitiyList<ErpWarehouseInfo>(),
                 pageCount = pageCount,
                 rowCount = rowCount,
                 pageSize = query.pageSize
            };
        }
    }
}
