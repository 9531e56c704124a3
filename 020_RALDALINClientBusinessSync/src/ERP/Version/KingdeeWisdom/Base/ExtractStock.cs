/*
 * Reads stock levels for one shop from the Kingdee Wisdom products table, labels them with a
 * warehouse chosen from a fixed two-entry map, and turns them into RaldalinExtractStock records.
 * GetExtractStockCan must set the shared warehouseInfo through setWarehouseInfo before getStockSql
 * builds the query, because the SQL embeds that key and name as literals. GetWarehousePageList
 * returns a single hard-coded warehouse, and GetDeleteStockInfo finds extracted stock rows whose
 * product has gone.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model;
using System.Linq;
using System;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Infrastructure.Extends;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeWisdom.Base
{
    /// <summary>
    /// erp获取库存数据接口
    /// </summary> 
    public class ExtractStock : IExtractStock
    {
        /// <summary>
        /// 供应商默认多仓库 ：与金蝶智慧版仓库映射
        /// </summary>
        private Dictionary<string, string> warehousesMapper = new Dictionary<string, string>() {
            { "01","正品仓" },
            { "02","过期仓" }
        };

        /// <summary>
        /// Until setWarehouseInfo runs, this is a pair of nulls, which getStockSql would write as
        /// empty strings.
        /// </summary>
        private KeyValuePair<string, string> warehouseInfo;

        /// <summary>
        /// An exact name match picks that entry; any other name, including one that differs only in
        /// case, falls back to the first entry enumerated.
        /// </summary>
        private void setWarehouseInfo(string targetWarehouseName)
        {
            if (warehousesMapper.Values.Contains(targetWarehouseName))
            {
                warehouseInfo = warehousesMapper.FirstOrDefault(n => n.Value == targetWarehouseName);
            }
            else
                warehouseInfo = warehousesMapper.FirstOrDefault();
        }

        /// <summary>
        /// Selects every product that is neither stopped nor deleted, with cur_stock as qty and
        /// code doubling as the barcode. Unless isRedo is set, the left join against
        /// RaldalinExtractStock for the shop keeps only products that were never extracted or whose
        /// stored qty differs from the current stock.
        /// </summary>
        public string getStockSql(ExtractQueryPageParam param, string erpproductNo)
        {

            var sql =
                   @"	
                    select 
		            '" + warehouseInfo.Key + @"' as WarehouseId,
	            	'" + warehouseInfo.Key + @"' as WarehouseNo,
	            	'" + warehouseInfo.Value + @"' as WarehouseName,
	            	A.id as ErpProductId,
	                A.CODE as ErpProductNo,
	            	A.NAME as  ErpProductName,
	            	'' as ErpProductBrandName,
	            	a.cur_stock qty,
	            	A.sale_prc Price,
	            	'' as UnitId,
	            	A.unit UnitName,
	            	A.code as UnitBarCode,
	            	''  JobNumber,
	            	'' OutFactoryDate,
	            	'' UsefulEndDate,
	            	'' EcProductId,
	            	'' EcProductNo,
	            	'' EcProductName
	            	FROM products A
	            	LEFT JOIN RaldalinExtractStock gsk on A.id=gsk.ERPPRODUCTID and gsk.shopid=@shopId
	            	where A.is_stop=0 and A.is_del=0    "
                + (param.isRedo ? "" : " and (gsk.ID IS NULL OR gsk.qty<>a.cur_stock)") //重提过滤
                + @" ";
            // The @ErpProductNo parameter this refers to is registered by GetExtractStockCan.
            if (!string.IsNullOrEmpty(erpproductNo))
            {
                sql += " and a.CODE  =  @ErpProductNo";
            }
            return sql;
        }

        /// 方法：GetExtractStockCan
        /// <summary>
        /// 获取提取库存信息：记录数从提货优选的产品规格开始
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinExtractStock>> GetExtractStockCan(IDataBase db, ExtractQueryPageParam param)
        {
            // With no DistributorCode, an empty result is returned without touching the database.
            if (string.IsNullOrEmpty(param.DistributorCode))
                return new PageResult<List<RaldalinExtractStock>>();
            // DistributorCode is used as the warehouse name to look up.
            setWarehouseInfo(param.DistributorCode);

            // If the key is absent, erpproductNo stays null and no product filter is added, though
            // the parameter is still registered.
            param.dicWhere.TryGetValue("ErpProductNo", out string erpproductNo);

            db.AddInParam("shopId", param.shopId);
            db.AddInParam("ErpProductNo", erpproductNo);
            db.PageSize = param.pageSize;
            db.AddSelect("(" + getStockSql(param, erpproductNo) + ")y", "y.ErpProductId");
            var dt = db.GetResultToTable(param.pageIndex, out int rowCount, out int pageCount);
            var result = new PageResult<List<RaldalinExtractStock>> { pageSize = param.pageSize, pageCount = 0, rowCount = 0 };
            var data = new List<RaldalinExtractStock>();
            // Rows are read as RaldalinUploadExtractStock and copied into RaldalinExtractStock,
            // keeping the source row as JSON in OriginalInfo, with the shop id set.
            var list = dt.ToEntitiyList<RaldalinUploadExtractStock>();
            foreach (var item in list)
            {
                var stock = item.Copy<RaldalinExtractStock>();
                stock.OriginalInfo = item.GetJsonByObj();
                stock.ShopId = param.shopId;
                data.Add(stock);
            }
            result.data = data;
            result.rowCount = rowCount.ToInt32IfNull(0);
            result.pageCount = pageCount;
            return result;
        }

        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {
            db.PageSize = query.pageSize;
            // Returns one fixed row for warehouse 01, and no warehouse table is read.
            var sql = @"
                            SELECT 
                            '01' AS  warehouseId,
                            '01' AS warehouseCode,
                            '正品仓' AS warehouseName,
                            '' ecWarehouseId,
                            '' ecWarehouseCode,
                            '' ecWarehouseName
                            
                    ";
            db.AddSelect("(" + sql + ")y", "y.warehouseId");
            var dt = db.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount);
            return new PageResult<List<ErpWarehouseInfo>>
            {
                data = dt.ToEntitiyList<ErpWarehouseInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
        }

        public override List<RaldalinExtractDeleteStockInfo> GetDeleteStockInfo(IDataBase db, QueryPageParam pageParam)
        {
            db.AddInParam("shopId", pageParam.shopId);
            // Picks the shop's extracted stock rows with IsSync at least 0 whose product no longer
            // matches a row that is neither stopped nor deleted, and reports each with Qty set to
            // 0.
            var sql = @"SELECT 
                            A.Id,
		                    A.WarehouseId,
		                    A.WarehouseNo,
		                    A.WarehouseName,
		                    A.ErpProductId,
		                    A.ErpProductNo,
		                    A.ErpProductName,
		                    0 Qty,
		                    A.Price,
		                    A.UnitId,
		                    A.UnitName,		
		                    A.JobNumber,
		                    A.OutFactoryDate,
		                    A.UsefulEndDate	
	                    FROM RaldalinExtractStock A
	                    LEFT JOIN products B ON A.ERPPRODUCTID=b.id and b.is_stop=0 and b.is_del=0
	                    where A.SHOPID=@shopId and A.IsSync>=0 AND B.id IS NULL";
            return (db.GetDataTable(sql)).ToList<RaldalinExtractDeleteStockInfo>(false);
        }

    }
}
