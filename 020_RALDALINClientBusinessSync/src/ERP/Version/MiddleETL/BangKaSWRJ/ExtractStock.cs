/*
 * Points the base stock extraction at the per-shop ERP database and the raldalin_sys_data sync
 * prefix, and derives this ERP's warehouses from stock rows.
 */
using System;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.BangKaSWRJ
{
    public class ExtractStock : Base.ExtractStock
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
        #region 需要重置的内容

        protected override string _queryWarehouseSql
        {
            get
            {
                // Warehouses are the distinct 仓位 values in 商品库存表: NULL and '' both become ''
                // before DISTINCT and then the name 正品仓, used as id, code and name. Example: NULL,
                // '' and A1 give two warehouses, 正品仓 and A1.
                return @"      
                select 
	                name warehouseId,
	                name warehouseCode,
	                name warehouseName,
	                '' ecWarehouseId,
	                '' ecWarehouseCode,
	                '' ecWarehouseName
                from (
	                select 
		                case
			                when 仓位='' then '正品仓'
			                else 仓位 
		                end as name
	                from(select distinct ISNULL(仓位,'') 仓位  from 商品库存表 ) stock
                ) a
           ";
            }
        } 
        #endregion
    }
}
