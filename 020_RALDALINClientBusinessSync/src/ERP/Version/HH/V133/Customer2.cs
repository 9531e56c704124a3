/*
 * Returns customer relations for GetCustomerCanNot, building the base SQL through HHCustomerHelper
 * with true as its third argument. A sync task gets one batch via TOP pageSize. Other callers get
 * a page ordered by y.Reason, with totals filled in by db's paging helper. If the helper returns
 * blank SQL, the result carries only the requested page index and size.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V133
{
    public class Customer2 : V132.Customer2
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

            var sql = HHCustomerHelper.GetCustomerCanNotSql(db, query, true);
            if (string.IsNullOrWhiteSpace(sql))
            {
                return res;
            }

            if (query.isSyncTask)
            {
                var tolSql = string.Format("select top {0} * from ({1}) y", query.pageSize, sql);
                var custlsit = db.GetDataTable(tolSql).ToEntitiyList<RaldalinCustomerRelations>();
                res.list = custlsit;
                // On the sync path, pagecount and pageindex are forced to 1 and count to pageSize.
                // count therefore does not tell how many rows came back; the length of list does.
                res.count = query.pageSize;
                res.pagecount = 1;
                res.pageindex = 1;
            }
            else
            {
                // PageSize must be set on db before GetResultToTable, which pages by
                // query.pageIndex and fills count and pagecount through its out parameters.
                db.PageSize = query.pageSize;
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
