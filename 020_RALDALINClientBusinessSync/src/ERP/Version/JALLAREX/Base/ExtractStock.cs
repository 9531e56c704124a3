/*
 * Reads stock and warehouse data from the ERP's Oracle-style tables for upload. GetExtractStockCan
 * runs the SQL from GetExtractStockCanSql as one unpaged read. It turns each row into a
 * RaldalinExtractStock that keeps the raw row as JSON and tags it with the shop.
 * GetWarehousePageList pages warehouses through the shared IDataBase state: bound parameter, page
 * size, AddSelect, then GetResultToTable. GetDeleteStockInfo yields no records.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JALLAREX.Base
{
    /// <summary>
    /// 提取库存基类
    /// 财务仓和备货仓都属于 库存
    /// </summary>
    public class ExtractStock : IExtractStock
    {

 
        /// <summary>
        /// 提取库存数据
        /// </summary>
        /// <param name="param">提取参数</param>
        /// <returns>提取库存数据</returns>
        private String GetExtractStockCanSql(ExtractQueryPageParam param)
        {
            // Stock is summed per warehouse, product, brand name and unit, and the (+) outer join
            // keeps products with no matching KINDINFO row, giving them a null brand. Each total
            // is compared with the stored RaldalinExtractStock row for this shop, warehouse and
            // product. Unless isRedo is set, a row is returned only when none is stored, the
            // stored QTY differs, or ISSYNC is -1. Example: stored 10 and now 12 returns the row;
            // stored 12 with ISSYNC 1 and now 12 skips it. With isRedo set, every row is returned.
            return String.Format(@"
                SELECT A.* FROM (
	                select 
                        a.STOREHOUSEID as WarehouseId,
                        a.STORECODE as WarehouseNo,
                        a.STORENAME as WarehouseName,
                        a.WAREID as ErpProductId,
                        a.WARECODE as ErpProductNo,
                        a.WARENAME as ErpProductName,
                        k.Name as ErpProductBrandName,
                        nvl(SUM(a.STOCK_NUM),0) as qty,
                        nvl(SUM(a.STOCK_MONEY),0) as Price,
                        '' as UnitBarCode,
                        '' as UnitId,
                        a.WAREUNIT as UnitName,
                        '' as JobNumber,
                        '' as OutFactoryDate,
                        '' as UsefulEndDate
                    from BATCHTIME_STOCK a,KINDINFO k
                    where a.KINDCODE=k.CODE(+)
                    group by a.STOREHOUSEID,a.STORECODE,a.STORENAME,a.WAREID,a.WARECODE,a.WARENAME,k.Name,a.WAREUNIT
                ) A
                LEFT JOIN RaldalinExtractStock B ON A.WarehouseId=B.WarehouseId AND  A.ErpProductId=B.ErpProductId AND B.SHOPID={0}
                WHERE {1}", param.shopId, param.isRedo ? " 1=1 " : "(B.QTY IS NULL OR B.QTY <>  NVL(A.QTY,0) OR B.ISSYNC=-1)");
        }

        /// <summary>
        /// 获取云平台 和ERP对应的商品
        /// </summary>
        /// <param name="db">DB</param>
        /// <param name="param">参数</param>
        /// <returns>获取可同步库存</returns>
        public override PageResult<List<RaldalinExtractStock>> GetExtractStockCan(IDataBase db, ExtractQueryPageParam param)
        {
           // The whole result is read in one query and is not paged, so it is reported as one page
           // holding every row.
           var dt= db.GetDataTable(GetExtractStockCanSql(param));
           var result = new PageResult<List<RaldalinExtractStock>>
            {
                pageSize = param.pageSize,
                pageCount = 1,
                rowCount = dt.Rows.Count
            };
            var  list = new List<RaldalinExtractStock>();
           // Rows are mapped to the upload model first and then copied, so the upload form can be
           // kept as OriginalInfo alongside the stored form.
           foreach (var item in dt.ToEntitiyList<RaldalinUploadExtractStock>())
           {
               var ext = item.Copy<RaldalinExtractStock>();
               // A null UnitId is replaced by an empty string before serialization, so the JSON in
               // OriginalInfo carries a string there rather than null.
               item.UnitId = ext.UnitId ?? "";
               ext.OriginalInfo = item.GetJsonByObj();
               // The SQL has no shop column, so ShopId comes from the request.
               ext.ShopId = param.shopId;

               list.Add(ext);
           }
           result.data = list;
           return result;
          
        }
        #region 获取 基本信息


        /// <summary>
        /// 获取仓库数据
        /// </summary>
        /// <param name="db">DBhelper</param>
        /// <param name="query">查询参数</param>
        /// <returns>返回仓库数据</returns>
        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {
            // The warehouseCode filter is an exact match bound as a ":" parameter.
            var whereStr = "";
            var warehouseCode = query.dicWhere["warehouseCode"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(warehouseCode))
            {
                whereStr += " and CODE=:warehouseCode";
                db.AddInParam("warehouseCode", warehouseCode);
            }

            db.PageSize = query.pageSize;

            // Rows whose USESTATE is '02' or whose CODE is 'X' are left out, and the three ec
            // fields are returned as empty strings.
            var sqlFormat = @"
                              SELECT
                                ID as warehouseId,
                                CODE as warehouseCode ,
                                NAME as warehouseName,
                                '' ecWarehouseId,
                                '' ecWarehouseCode,
                                '' ecWarehouseName
                                FROM STOREHOUSEINFO
                             WHERE USESTATE<>'02' AND CODE<>'X' " + whereStr + @"  
                    ";

            int listCount, pageCount;
            // Pages are ordered by warehouseId.
            db.AddSelect("(" + sqlFormat + ")y", "y.warehouseId");
            var table = db.GetResultToTable(query.pageIndex, out listCount, out pageCount);

            return new PageResult<List<ErpWarehouseInfo>>
            {
                data = table.ToEntitiyList<ErpWarehouseInfo >(),
                pageCount = pageCount,
                rowCount = listCount,
                pageSize = query.pageSize
            };

        }
        #endregion

        /// <summary>
        /// 获取库存变化记录信息
        /// </summary>
        /// <param name="db">供应商数据库连接</param>
        /// <param name="pageParam">分页参数对象</param>
        /// <returns>库存调整信息</returns>
        public override List<RaldalinExtractDeleteStockInfo>GetDeleteStockInfo(IDataBase db, QueryPageParam pageParam)
        {
            // A new empty list is returned on each call, so nothing is reported as deleted.
            return new List<RaldalinExtractDeleteStockInfo>();
        }
    }
}
