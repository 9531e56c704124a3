/*
 * Overrides Base.ExtractStock members for one ERP source: the per-shop database name from
 * settings, the database prefix and a warehouse query over the Storage table.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;
using RALDALIN.Client.Infrastructure;
using System;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.DaZeXiTong
{
    /// <summary>
    /// 库存
    /// </summary>
    public class ExtractStock : Base.ExtractStock
    {
        protected override string GetErpDbName(int shopId)
        {
            // Uses the shop id as text for the dbname setting key, so shop 5 reads "5".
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
                // Has no filter, so every Storage row is returned. Id serves as both warehouse id
                // and code.
                return @"      
              SELECT 
                a.Id warehouseId,
                a.Id warehouseCode,
                a.Name warehouseName,
                '' ecWarehouseId,
                '' ecWarehouseCode,
                '' ecWarehouseName 
              from dbo.Storage a 
           ";
            }
        }
    }
}
