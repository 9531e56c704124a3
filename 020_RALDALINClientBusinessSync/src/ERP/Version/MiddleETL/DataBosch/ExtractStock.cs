/*
 * Overrides Base.ExtractStock members for one ERP source: the per-shop database name, the database
 * prefix and a warehouse query over DEIM_STM.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;
using RALDALIN.Client.Infrastructure;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.DataBosch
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
                // DISTINCT removes repeated IDX/STMCOD/STMNAM triples; the query has no filter and
                // no Ec columns.
                return @"      
                SELECT DISTINCT IDX warehouseId, STMCOD  warehouseCode, STMNAM warehouseName
                FROM dbo.DEIM_STM (NOLOCK)
           ";
            }
        }
    }
}
