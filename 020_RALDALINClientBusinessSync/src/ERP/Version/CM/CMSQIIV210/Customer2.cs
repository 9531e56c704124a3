/*
 * Paged query of customers that cannot be downloaded, identical to the Config override except that
 * it passes true to CMCustomerHelper.GetCustomerCanNotSql.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV208;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV210
{
    public class Customer2 : CMSQIIV208.Customer2
    {
        /// <summary>
        /// 获取往来单位资料：不可下载原因
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override QueryListResult<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, RaldalinConfig cfg, GetCustomerCanNotQuery query)
        {
            QueryListResult<RaldalinCustomerRelations> result = new QueryListResult<RaldalinCustomerRelations>() { pageindex = query.pageIndex, pagesize = query.pageSize };

            // Empty or whitespace SQL returns the prefilled result with the request's page index
            // and size and no list.
            string sql = CMCustomerHelper.GetCustomerCanNotSql(db, query, true);
            if (string.IsNullOrWhiteSpace(sql))
            {
                return result;
            }
            // A sync task gets at most pageSize rows in one query, reported as page 1 of 1 with
            // count equal to pageSize rather than the number of rows returned.
            if (query.isSyncTask)
            {
                string fullSql = string.Format("select top {0} * from ({1}) y", query.pageSize, sql);
                List<RaldalinCustomerRelations> erpCustomerRelations = db.GetDataTable(fullSql).ToEntitiyList<RaldalinCustomerRelations>();
                result.list = erpCustomerRelations;
                result.count = query.pageSize;
                result.pagecount = 1;
                result.pageindex = 1;
            }
            else
            {
                // PageSize, the derived-table select and the sort by Reason must be set on db
                // before GetResultToTable, which returns the total row count and page count as out
                // values.
                db.PageSize = query.pageSize;
                db.AddSelect("(" + sql + ") y", "y.ErpBtypeID");
                db.SortColumnNames = "y.Reason asc";
                int count;
                int pageCount;
                DataTable dt = db.GetResultToTable(query.pageIndex, out count, out pageCount);
                result.list = dt.ToEntitiyList<RaldalinCustomerRelations>();
                result.count = count;
                result.pagecount = pageCount;
            }

            return result;
        }
    }
}
