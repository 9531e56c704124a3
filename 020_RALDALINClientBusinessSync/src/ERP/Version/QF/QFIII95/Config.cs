/*
 * Overrides one QFIII92 Config query to page customer-to-salesman binding records for a single
 * shop. The SQL joins btype to the customer relations and to employee, then to the salesman
 * relations, with both relation joins filtered by the escaped shopId. It keeps only rows with
 * deleted=0 and sonnum=0. Paging is handed to the IDataBase object, which is configured first and
 * then run by GetResultToTable.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII92;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII95
{
    public class Config : QFIII92.Config
    {
        /// <summary>
        /// 获取Erp客户【往来单位】与导购员【职员】绑定记录
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinCustomerSalesManRelationUploadLog>> GetErpCustomerSalesManRelations(IDataBase db, QueryPageParam param)
        {
            var sql = string.Format(
                    $@"select 
                                qcr.EcShopStoreID,qcr.EcShopStoreNo,qcr.EcShopStoreName,
                                 b.rec as ErpBtypeId,b.usercode as ErpBtypeNo,b.FullName as ErpBtypeName,
                                qesr.EcShopSalesManID AS EcShopEmployeeID,qesr.EcShopSalesManNo AS EcShopEmployeeNo,qesr.EcShopSalesManName AS EcShopEmployeeName,
                                e.rec as ErpEtypeId,e.usercode as ErpEtypeNo,e.FullName AS ErpEtypeName 
                                FROM  btype b 
                                INNER JOIN RaldalinCustomerRelations qcr ON qcr.ErpBtypeID=b.rec AND qcr.shopId='{EscapeSql(param.shopId)}'
                                INNER JOIN employee e ON e.REC=b.ERec
                                INNER JOIN RaldalinEmployeeSalesManRelations qesr ON qesr.ErpEtypeID=e.rec AND qesr.shopId='{EscapeSql(param.shopId)}'
                                WHERE b.deleted=0 AND b.sonnum=0  
                                "
            );


            // GetResultToTable reads these settings, so they must be set before it runs. AddSelect
            // wraps the query as derived table a, with a.ErpEtypeId as its second argument.
            db.PageSize = param.pageSize;
            db.AddSelect($"( {sql}) a", "a.ErpEtypeId");
            db.ColumnNames = "*";
            int count = 0;
            int pageCount = 0;
            // The total row count and the page count come back through the out parameters and fill
            // rowCount and pageCount.
            DataTable dataTable = db.GetResultToTable(param.pageIndex, out count, out pageCount);

            return new PageResult<List<RaldalinCustomerSalesManRelationUploadLog>>()
            {
                data = dataTable.ToEntitiyList<RaldalinCustomerSalesManRelationUploadLog>(),
                pageCount = pageCount,
                pageSize = param.pageSize,
                rowCount = count,
            };
        }

        /// <summary>
        /// 转义字符串中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSql(object value)
        {
            // Doubles single quotes so shopId stays inside its quoted literal; a null value gives
            // null.
            return value?.ToString().Replace("'", "''");
        }
    }
}
