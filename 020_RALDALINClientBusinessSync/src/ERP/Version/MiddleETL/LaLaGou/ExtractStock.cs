/*
 * Gives the shared stock extractor a fixed list of warehouses for LaLaGou instead of reading a
 * warehouse table.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.LaLaGou
{
    public class ExtractStock : global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base.ExtractStock
    {
        protected override string _queryWarehouseSql
        {
            get
            {
                // The query reads no table and returns exactly three literal rows, each using the
                // same Chinese name as id, code and name, with empty EC columns. UNION would merge
                // identical rows, but the three names differ, so none is lost. To add a warehouse,
                // add another SELECT branch with all six columns in the same order. With no ORDER
                // BY, row order is up to the server.
                return @"

                                    SELECT               
                                        '正品仓' AS warehouseId,
                                        '正品仓' AS warehouseCode,
                                        '正品仓' AS warehouseName,
                                        '' ecWarehouseId,
                                        '' ecWarehouseCode,
                                        '' ecWarehouseName
                                    UNION
                                    SELECT               
                                        '过期仓' AS warehouseId,
                                        '过期仓' AS warehouseCode,
                                        '过期仓' AS warehouseName,
                                        '' ecWarehouseId,
                                        '' ecWarehouseCode,
                                        '' ecWarehouseName
                                    UNION
                                    SELECT               
                                        '临期仓' AS warehouseId,
                                        '临期仓' AS warehouseCode,
                                        '临期仓' AS warehouseName,
                                        '' ecWarehouseId,
                                        '' ecWarehouseCode,
                                        '' ecWarehouseName

            ";
            }
        }
    }
}
