/*
 * Points the FXSMT stock extractor at the shop's ERP database from the dbname app setting and
 * lists warehouses from tStore.
 */
using System;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.FXSMT
{
    public class ExtractStock : global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base.ExtractStock
    {
        protected override string GetErpDbName(int shopId)
        {
            return WebConfigHelper.GetappSettings(shopId.ToString(), "dbname");
        }

        protected override string _dbFullName => "raldalin_sys_data..";

        /// <summary>
        /// StoreCode fills both the warehouse id and the code. Every tStore row is returned, with
        /// the e-commerce fields empty.
        /// </summary>
        protected override string _queryWarehouseSql => @"      
         SELECT a.StoreCode warehouseId ,a.StoreCode warehouseCode,a.StoreName warehouseName,'' ecWarehouseId,'' ecWarehouseCode,'' ecWarehouseName 
         from dbo.tStore a     
           ";
    }
}
