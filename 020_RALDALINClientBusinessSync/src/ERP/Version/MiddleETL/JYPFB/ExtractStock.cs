/*
 * Gives the base stock extraction the JYPFB values it needs. These are the ERP database name per
 * shop, the sync database prefix and the warehouse query over t_bm_ck.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.JYPFB
{
    public class ExtractStock : Base.ExtractStock
    {
        protected override string GetErpDbName(int shopId)
        {
            return global::RALDALIN.Client.Infrastructure.WebConfigHelper.GetappSettings(shopId.ToString(), "dbname");
        }

        protected override string _dbFullName
        {
            get
            {
                return "raldalin_sys_data..";
            }
        }

        protected override string _queryWarehouseSql
        {
            get
            {
                // bm becomes the warehouse ID, bm_b the code and mc the name. The EC warehouse
                // columns are empty.
                return @"      
         SELECT a.bm warehouseId ,a.bm_b warehouseCode,a.mc warehouseName,'' ecWarehouseId,'' ecWarehouseCode,'' ecWarehouseName 
         from dbo.t_bm_ck a   
           ";
            }
        }
    }
}
