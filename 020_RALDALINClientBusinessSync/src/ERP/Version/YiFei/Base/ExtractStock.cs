/*
 * Reads stock rows and warehouse lists from the ERP for the sync. GetExtractStockCan pages a
 * stored procedure, the redo variant when isRedo is set, and resolves the database name once from
 * the shop id into _dbName. It turns each returned row into a RaldalinExtractStock that carries
 * its source row as JSON. GetWarehousePageList pages departments as warehouses through
 * db.AddSelect and GetResultToTable, optionally filtered by one code.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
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

namespace RALDALIN.Client.Business.Sync.ERP.Version.YiFei.Base
{
    public class ExtractStock : IExtractStock
    {
        private string _dbName;

        /// <summary>
        /// Unlike the order extraction, this returns only the requested page; the caller drives
        /// paging.
        /// </summary>
        public override PageResult<List<RaldalinExtractStock>> GetExtractStockCan(IDataBase db,ExtractQueryPageParam param)
        {
            if (string.IsNullOrEmpty(_dbName))
            {
                _dbName = DataBaseHelper.GetFullDbName(param.shopId.ToString());
            }
            var result = new PageResult<List<RaldalinExtractStock>> { pageSize = param.pageSize, pageCount = 0, rowCount = 0 };

            string ErpProductNo = null ;
            // A missing ErpProductNo key leaves the filter null, and null is passed to the
            // procedure.
            param.dicWhere.TryGetValue("ErpProductNo",out ErpProductNo);

            db.AddInParam("dbname", _dbName);
            db.AddInParam("shopId", param.shopId);
            db.AddInParam("ErpProductNo", ErpProductNo);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);

            var dataSet = db.GetDataSetByProc(param.isRedo? "raldalin_sys_data..RALDALIN_Extract_StockList_redo" : "raldalin_sys_data..RALDALIN_Extract_StockList");
            // The procedure must return exactly two tables: rows, then the total. Any other shape,
            // or no rows, gives an empty result with pageCount 0.
            if (dataSet == null || dataSet.Tables == null || dataSet.Tables.Count != 2 || dataSet.Tables[0].Rows.Count == 0)
            {
                return result;
            }
            List<RaldalinExtractStock> resultList = new List<RaldalinExtractStock>();

            var uploadStockList = dataSet.Tables[0].ToEntitiyList<RaldalinUploadExtractStock>();
            foreach (var uploadStock in uploadStockList)
            {
                var stock = uploadStock.Copy<RaldalinExtractStock>();
                // OriginalInfo keeps the uploaded row as JSON next to the copied fields.
                stock.OriginalInfo = uploadStock.GetJsonByObj();
                stock.ShopId = param.shopId;
                resultList.Add(stock);
            }
            result.data = resultList;
            // The total sits in the first cell of the second table, and null becomes 0.
            result.rowCount = dataSet.Tables[1].Rows[0][0].ToInt32IfNull(0);
            result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize); ;
            return result;
        }

        /// <summary>
        /// Departments serve as warehouses, with code and id both taken from deptcode. The ec*
        /// fields are always empty strings.
        /// </summary>
        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {
            string keyword = " A.deptcode<>'' ";

            string warehouseCode = query.dicWhere["warehouseCode"].ToStringIfNull("");

            // An empty code leaves only the non-empty deptcode filter, so every department is
            // listed.
            if (!string.IsNullOrEmpty(warehouseCode))
            {
                keyword += " and (a.deptcode = @warehouseCode)";
                db.AddInParam("warehouseCode", warehouseCode);
            }

            db.PageSize = query.pageSize;
            string sql = @"
              select deptcode warehouseId,deptcode warehouseCode,deptname warehouseName, 
             '' as ecWarehouseId,'' as ecWarehouseCode,'' as ecWarehouseName 
            from inf_department a  with(nolock)
                    WHERE " + keyword + @"  
                    ";

            // Paging is ordered by warehouseId.
            db.AddSelect("(" + sql + ")y", "y.warehouseId");
            DataTable pageTable = db.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount);
            return new PageResult<List<ErpWarehouseInfo>>
            {
                data = pageTable.ToEntitiyList<ErpWarehouseInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize,
            };
        }
    }
}
