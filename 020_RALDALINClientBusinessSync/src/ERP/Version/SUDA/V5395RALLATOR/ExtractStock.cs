/*
 * Provides the warehouse query from l_place for the base MiddleETL stock extraction, leaving the
 * e-commerce warehouse fields empty.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SUDA.V5395RALLATOR
{
    public class ExtractStock : MiddleETL.Base.ExtractStock
    {
        protected override string _queryWarehouseSql
        {
            get
            {
                return @"      
                SELECT a.storeid warehouseId ,a.code warehouseCode,a.name warehouseName,'' ecWarehouseId,'' ecWarehouseCode,'' ecWarehouseName 
                from dbo.l_place a   
           ";
            }
        }

    }
}
