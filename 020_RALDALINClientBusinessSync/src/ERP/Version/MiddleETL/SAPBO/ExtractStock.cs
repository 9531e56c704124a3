/*
 * Configures the shared stock extractor for SAPBO, taking the ERP database name per shop from app
 * settings and the warehouses from OWHS.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.SAPBO
{
    public class ExtractStock : global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base.ExtractStock
    {

        protected override string GetErpDbName(int shopId)
        {
            // The shop id's string form is passed with the key "dbname", so the database chosen
            // depends only on the shop id.
            return WebConfigHelper.GetappSettings(shopId.ToString(), "dbname");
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
                // Every OWHS row becomes a warehouse, with WhsCode as both id and code and empty
                // EC columns.
                return @"      
             SELECT A.WhsCode warehouseId ,a.WhsCode warehouseCode,a.WhsName warehouseName,'' ecWarehouseId,'' ecWarehouseCode,'' ecWarehouseName 
              from dbo.OWHS a  
           ";
            }
        }
    }
}
