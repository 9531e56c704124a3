/*
 * Supplies the SUDA 5395 warehouse query to the MiddleETL stock extractor, reading l_place with
 * storeid as warehouseId and empty ec fields.
 */
using System;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SUDA.V5395
{
    public class ExtractStock : Version.MiddleETL.Base.ExtractStock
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
