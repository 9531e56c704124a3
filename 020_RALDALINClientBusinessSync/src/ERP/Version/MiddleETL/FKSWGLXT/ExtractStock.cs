/*
 * Overrides Base.ExtractStock members for one ERP source: the per-shop database name, the database
 * prefix, and a warehouse query built from the LBCODE and LBNAME values in KW.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;
using RALDALIN.Client.Infrastructure;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.FKSWGLXT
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
                // DISTINCT reduces KW rows to unique LBCODE/LBNAME pairs, so one LBCODE with two
                // names yields two warehouses. Codes 0 and --- are left out.
                return @"      
             SELECT DISTINCT LBCODE warehouseId,LBCODE warehouseCode,LBNAME warehouseName  FROM dbo.KW (NOLOCK) where LBCODE<>'0' and LBCODE!='---'
           ";
            }
        }
    }
}
