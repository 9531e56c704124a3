/*
 * Points the YingTongA5 stock extractor at the shop's ERP database and lists its branches as
 * warehouses.
 */
using System;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.YingTongA5
{
    public class ExtractStock : global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base.ExtractStock
    {
        protected override string GetErpDbName(int shopId)
        {
            return WebConfigHelper.GetappSettings(shopId.ToString(), "dbname");
        }

        protected override string _dbFullName => "raldalin_sys_data..";
        /// <summary>
        /// Branch '0' is excluded, and DISTINCT removes repeated number and name pairs. branch_no
        /// serves as both id and code.
        /// </summary>
        protected override string _queryWarehouseSql => @"      
                  SELECT DISTINCT branch_no warehouseId,branch_no warehouseCode,branch_name warehouseName  FROM dbo.t_branch_info (NOLOCK) where branch_no<>'0'
           ";

    }
}
