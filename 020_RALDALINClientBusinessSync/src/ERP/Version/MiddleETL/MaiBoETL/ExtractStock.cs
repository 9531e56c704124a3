/*
 * Configures the shared stock extractor for MaiBoETL, reading the ERP database name per shop from
 * app settings.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.MaiBoETL
{
    public class ExtractStock : global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base.ExtractStock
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

        protected override string _queryWarehouseSql
        {
            get
            {
                // Warehouses are derived from the stock table, not from a warehouse list, so a
                // warehouse with no stock row is absent. DISTINCT collapses repeats of the same id
                // and name, but an id seen with two names still gives two rows.
                return @"      
                SELECT DISTINCT a.CangKu_ID warehouseId ,a.CangKu_ID warehouseCode,a.CangKu warehouseName,'' ecWarehouseId,'' ecWarehouseCode,'' ecWarehouseName 
         from dbo.mszg763898jptgKuCun_t a   
           ";
            }
        }
    }
}
