/*
 * Overrides the V992 Customer2 query of unmatched customers. It passes true to
 * IxsaVanCustomerHelper.GetCustomerCanNotSql. Sync tasks read the first pageSize rows, and other
 * callers get a Reason-sorted paged result.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V992;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    public class Customer2 : V992.Customer2
    {
        #region 查询类

        public override QueryListResult<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, RaldalinConfig cfg, GetCustomerCanNotQuery query)
        {
            QueryListResult<RaldalinCustomerRelations> result = new QueryListResult<RaldalinCustomerRelations>();
            result.pageindex = query.pageIndex;
            result.pagesize = query.pageSize;

            string datasql = IxsaVanCustomerHelper.GetCustomerCanNotSql(db, query, true);
            if (string.IsNullOrWhiteSpace(datasql)) { return result; }

            // For sync tasks no sort is applied, and the totals are not counted.
            if (query.isSyncTask)
            {
                string sql = string.Format(@"select top {0} * from ({1}) y", query.pageSize, datasql);
                var resultList = db.GetDataTable(sql).ToEntitiyList<RaldalinCustomerRelations>();
                result.list = resultList;
                // count reports the page size rather than the number of rows actually returned,
                // and pagecount and pageindex are fixed at 1.
                result.count = query.pageSize;
                result.pagecount = 1;
                result.pageindex = 1;

            }
            else
            {
                #region 查询部分
                db.PageSize = query.pageSize;
                db.AddSelect("(" + datasql + ") y", "y.ErpBtypeID");
                db.SortColumnNames = "y.Reason asc";
                int pageCount, rowCount;
                DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
                result.list = dt.ToEntitiyList<RaldalinCustomerRelations>();
                result.count = rowCount;
                result.pagecount = pageCount;
            }
            #endregion

            return result;
        }
        #endregion
    }
}
