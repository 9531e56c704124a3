/*
 * Points the ZBW900 stock extractor at the shop's ERP database from the dbname setting and
 * supplies the warehouse query.
 */
using System;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.ZBW900
{
    public class ExtractStock : global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base.ExtractStock
    {
        protected override string GetErpDbName(int shopId)
        {
            return WebConfigHelper.GetappSettings(shopId.ToString(), "dbname");
        }

        protected override string _dbFullName => "raldalin_sys_data..";
        /// <summary>
        /// Each bi_t_branch_info row becomes a warehouse, with branch_no as both id and code and
        /// empty e-commerce fields.
        /// </summary>
        protected override string _queryWarehouseSql => @"      
             SELECT a.branch_no warehouseId ,a.branch_no warehouseCode,a.branch_name warehouseName,'' ecWarehouseId,'' ecWarehouseCode,'' ecWarehouseName 
              from dbo.bi_t_branch_info a  
           ";

    }
}
