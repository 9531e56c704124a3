/*
 * Points the JRSPRJ stock extractor at the shop's ERP database and lists warehouses from jp_stock.
 */
using System;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.JRSPRJ
{
    public class ExtractStock : global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base.ExtractStock
    {
        protected override string GetErpDbName(int shopId)
        {
            return WebConfigHelper.GetappSettings(shopId.ToString(), "dbname");
        }

        protected override string _dbFullName => "raldalin_sys_data..";
        /// <summary>
        /// DISTINCT collapses repeated cWhCode and cWhName pairs to one warehouse row. No
        /// e-commerce columns are selected.
        /// </summary>
        protected override string _queryWarehouseSql => @"      
                  SELECT DISTINCT cWhCode warehouseId,cWhCode warehouseCode,cWhName warehouseName  FROM dbo.jp_stock (NOLOCK)
           ";

    }
}
