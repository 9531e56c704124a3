/*
 * Returns the customer relation rows selected by the SQL that HHCustomerHelper builds. Sync tasks
 * get a single unordered batch of the first pageSize rows, and other callers get a real page
 * sorted by Reason.
 */
using System;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V133;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V162
{
    public class Config : V133.Config
    {
        public override QueryListResult<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, RaldalinConfig cfg, GetCustomerCanNotQuery query)
        {
            QueryListResult<RaldalinCustomerRelations> result = new QueryListResult<RaldalinCustomerRelations> { pageindex = query.pageIndex, pagesize = query.pageSize };
            string sql = HHCustomerHelper.GetCustomerCanNotSql(db, query, false);
            // An empty query returns an empty result that still echoes the requested page index
            // and size.
            if (string.IsNullOrWhiteSpace(sql))
                return result;

            if (query.isSyncTask)
            {
                // The sync branch takes the first pageSize rows with no ordering. count is set to
                // the requested page size, and the result is reported as page 1 of 1.
                var sqlPage = $"select top {query.pageSize} * from ({sql}) y";
                var list = db.GetDataTable(sqlPage).ToEntitiyList<RaldalinCustomerRelations>();
                result.list = list;
                result.count = query.pageSize;
                result.pagecount = 1;
                result.pageindex = 1;
            }
            else
            {
                // Paging is driven by state on db: the page size, the derived table keyed on
                // y.ErpBtypeID and the Reason sort are all set before GetResultToTable returns the
                // page and its totals.
                db.PageSize = query.pageSize;
                db.AddSelect("(" + sql + ") y", "y.ErpBtypeID");
                db.SortColumnNames = "y.Reason asc";
                var tbl = db.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount);
                result.list = tbl.ToEntitiyList<RaldalinCustomerRelations>();
                result.count = rowCount;
                result.pagecount = pageCount;
            }

            return result;
        }
    }
}
