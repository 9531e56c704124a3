/*
 * Configures the shared stock extractor for KmYdPfw: the ERP database name is read per shop from
 * app settings, and warehouses come from bi_t_branch_info.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.KmYdPfw
{
    public class ExtractStock : global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base.ExtractStock
    {

        protected override string GetErpDbName(int shopId)
        {
            // Shop 7 asks the settings helper for "7" with the key "dbname", so the chosen
            // database depends only on the shop id.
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
                // Every branch row becomes a warehouse, with branch_no as both id and code; the EC
                // columns are empty placeholders.
                return @"
                SELECT a.branch_no warehouseId ,a.branch_no warehouseCode,a.branch_name warehouseName,'' ecWarehouseId,'' ecWarehouseCode,'' ecWarehouseName 
                from dbo.bi_t_branch_info a  
           ";
            }
        }
    }
}
