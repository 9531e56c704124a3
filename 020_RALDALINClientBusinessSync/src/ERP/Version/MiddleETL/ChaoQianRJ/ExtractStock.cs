/*
 * Overrides Base.ExtractStock members for one ERP source: the per-shop database name taken from
 * settings, the database prefix, and the query that lists warehouses.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;
using RALDALIN.Client.Infrastructure;
using System;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.ChaoQianRJ
{
    /// <summary>
    /// 库存
    /// </summary>
    public class ExtractStock : Base.ExtractStock
    {
        protected override string GetErpDbName(int shopId)
        {
            // Uses the shop id as text for the dbname setting key, so shop 12 reads key "12".
            return WebConfigHelper.GetappSettings(shopId.ToString(), "dbname");
        }
        /// <summary>
        /// 数据库名称
        /// </summary>
        protected override string _dbFullName
        {
            get
            {
                return "raldalin_sys_data..";
            }
        }
        /// <summary>
        /// 查询ERP仓库
        /// </summary>
        protected override string _queryWarehouseSql
        {
            get
            {
                // Only Depts rows whose Grade is 是 count as warehouses. Code serves as both
                // warehouse id and code, and the Ec columns stay empty.
                return @"      
              SELECT 
                a.Code warehouseId,
                a.Code warehouseCode,
                a.Name warehouseName,
                '' ecWarehouseId,
                '' ecWarehouseCode,
                '' ecWarehouseName 
              from dbo.Depts a where Grade='是' 
           ";
            }
        }
    }
}
