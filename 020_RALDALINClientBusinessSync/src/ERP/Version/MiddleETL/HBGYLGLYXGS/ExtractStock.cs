/*
 * Overrides Base.ExtractStock members for one ERP source: the per-shop database name, the database
 * prefix and a warehouse query drawn from im_stock_info.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;
using RALDALIN.Client.Infrastructure;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.HBGYLGLYXGS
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
                // branch_name serves as warehouse id, code and name, and DISTINCT keeps one row
                // per name. Empty and NULL names are excluded by <>.
                return @"      
                  SELECT DISTINCT branch_name warehouseId,branch_name warehouseCode,branch_name warehouseName  FROM dbo.im_stock_info where branch_name<>''
           ";
            }
        }
    }
}
