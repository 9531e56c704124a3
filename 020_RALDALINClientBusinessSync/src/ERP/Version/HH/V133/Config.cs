/*
 * Lists customer relations for GetCustomerCanNot in one of two ways. A sync task gets one unpaged
 * batch of at most pageSize rows. Other callers get a page sorted by Reason through db's paging
 * helper. The base SQL comes from HHCustomerHelper with false as its third argument, and an empty
 * SQL returns a result carrying only the requested page index and size.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V133
{
    public class Config : V132.Config
    {
        /// <summary>
        /// 根据权限获取可修改客户
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public override QueryListResult<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, RaldalinConfig cfg, GetCustomerCanNotQuery query)
        {
            var res = new QueryListResult<RaldalinCustomerRelations>
            {
                pageindex = query.pageIndex,
                pagesize = query.pageSize
            };
            var sql = HHCustomerHelper.GetCustomerCanNotSql(db, query, false);
            if (string.IsNullOrWhiteSpace(sql))
            {
                return res;
            }

            if (query.isSyncTask)
            {
                var tolSql = string.Format("select top {0} * from ({1}) y", query.pageSize, sql);
                var custlsit = db.GetDataTable(tolSql).ToEntitiyList<RaldalinCustomerRelations>();
                res.list = custlsit;
                // count is set to pageSize, not to the number of rows returned: with pageSize 50
                // and 12 matching rows, list holds 12 but count says 50.
                res.count = query.pageSize;
                res.pagecount = 1;
                res.pageindex = 1;
            }
            else
            {
                db.PageSize = query.pageSize;
                // The SQL is wrapped as the derived table y so the helper can page it, and the
                // sort column must be qualified with the same alias y.
                db.AddSelect("(" + sql + ") y", "y.ErpBtypeID");
                db.SortColumnNames = "y.Reason asc";
                int pagecount, count;
                var dt = db.GetResultToTable(query.pageIndex, out count, out pagecount);
                res.list = dt.ToEntitiyList<RaldalinCustomerRelations>();
                res.count = count;
                res.pagecount = pagecount;
            }
            return res;

        }
    }
}
