/*
 * Overrides Base.ExtractStock members for one ERP source: the per-shop database name, the database
 * prefix and a warehouse query over dm_ck.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;
using RALDALIN.Client.Infrastructure;
using System;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.XiaoCong
{
    /// <summary>
    /// 库存
    /// </summary>
    public class ExtractStock : Base.ExtractStock
    {
        protected override string GetErpDbName(int shopId)
        {
            // Uses the shop id as text for the dbname setting key.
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
                // dm serves as both warehouse id and code, and mc is the name. Every dm_ck row is
                // returned, and the Ec columns stay empty.
                return @"      
        SELECT a.dm warehouseId ,a.dm warehouseCode,a.mc warehouseName,'' ecWarehouseId,'' ecWarehouseCode,'' ecWarehouseName 
         from dm_ck a 
           ";
            }
        }
    }
}
