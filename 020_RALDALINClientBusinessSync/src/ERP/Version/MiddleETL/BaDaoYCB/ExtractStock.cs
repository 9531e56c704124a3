/*
 * Points the base stock extraction at the per-shop ERP database and the raldalin_sys_data sync
 * prefix, and supplies this ERP's warehouse query.
 */
using System;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.BaDaoYCB
{
    public class ExtractStock : Base.ExtractStock
    {
        protected override string GetErpDbName(int shopId)
        {
            return WebConfigHelper.GetappSettings(shopId.ToString(), "dbname");
        }

        protected override string _dbFullName
        {
            get
            {
                return "raldalin_sys_data..";
            }
        }
        #region 需要重置的内容

        protected override string _queryWarehouseSql
        {
            get
            {
                // Every sm_cangk row is a warehouse; cangk_dm is both its id and code, and the ec
                // mapping fields stay empty.
                return @"      
             SELECT a.cangk_dm warehouseId ,a.cangk_dm warehouseCode,a.cangk_mc warehouseName,'' ecWarehouseId,'' ecWarehouseCode,'' ecWarehouseName 
              from dbo.sm_cangk a  
           ";
            }
        }
        #endregion
    }
}
