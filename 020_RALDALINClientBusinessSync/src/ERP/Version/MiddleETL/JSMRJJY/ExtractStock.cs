/*
 * Overrides Base.ExtractStock members for one ERP source: the per-shop database name, the database
 * prefix and a warehouse query over tr_base.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;
using RALDALIN.Client.Infrastructure;
using System;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.JSMRJJY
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
                // c_id serves as warehouse id, code and name, so warehouses show codes rather than
                // descriptive names. Every tr_base row is returned.
                return @"      
           SELECT a.c_id warehouseId ,a.c_id warehouseCode,a.c_id warehouseName,'' ecWarehouseId,'' ecWarehouseCode,'' ecWarehouseName 
         from dbo.tr_base a ";
            }
        }
    }
}
