/*
 * Gives the base stock extraction the Easily values it needs. These are the ERP database name per
 * shop from app settings, the sync database prefix and the warehouse query over TB_STORE.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Easily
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
                // FS_NO becomes the warehouse ID, FS_ID the code and FS_NAME the name. The EC
                // warehouse columns are returned empty.
                return @"
            SELECT a.FS_NO warehouseId ,a.FS_ID warehouseCode,a.FS_NAME warehouseName,'' ecWarehouseId,'' ecWarehouseCode,'' ecWarehouseName 
            from dbo.TB_STORE a  
           ";
            }
        }
    }
}
