/*
 * Points the YouFangF7 stock extractor at the shop's ERP database from the dbname setting and
 * lists warehouses from kkInfo.
 */
using System;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.YouFangF7
{
    public class ExtractStock : global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base.ExtractStock
    {
        protected override string GetErpDbName(int shopId)
        {
            return WebConfigHelper.GetappSettings(shopId.ToString(), "dbname");
        }

        protected override string _dbFullName => "raldalin_sys_data..";
        /// <summary>
        /// kkbh fills both the id and the code, and kkMc fills the name. All kkInfo rows are
        /// returned, with e-commerce fields empty.
        /// </summary>
        protected override string _queryWarehouseSql => @"      
            	SELECT 
                a.kkbh warehouseId,
                a.kkbh warehouseCode,
                a.kkMc warehouseName,
                '' ecWarehouseId,
                '' ecWarehouseCode,
                '' ecWarehouseName 
              from dbo.kkInfo a  
           ";

    }
}
