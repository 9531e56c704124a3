/*
 * Gives the base stock extraction the JIARISOFT values it needs. These are the ERP database name
 * per shop, the sync database prefix and the warehouse query over table ck.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.JIARISOFT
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
                // ck_bh fills both the warehouse ID and the code, and ck_mc the name. The EC
                // warehouse columns are empty.
                return @"
                            SELECT               
                            ck_bh AS warehouseId,
                            ck_bh AS warehouseCode,
                            ck_mc AS warehouseName,
                            '' ecWarehouseId,
                            '' ecWarehouseCode,
                            '' ecWarehouseName
                            FROM dbo.ck
           ";
            }
        }
    }
}
