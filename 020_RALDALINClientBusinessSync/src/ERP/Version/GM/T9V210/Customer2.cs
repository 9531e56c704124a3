/*
 * Version 21.0 override of the second customer-file class that lists customers who could not be
 * linked to ERP records. It asks CMCustomerHelper for SQL with the flag true, then either takes an
 * unordered top-N slice for sync tasks or pages through the shared database object's paging
 * helper, sorted by Reason.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV210;
using RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V208;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V210
{
    /// <summary>
    /// 客户档案接口
    /// </summary>
    public class Customer2 : T9V208.Customer2
    {
        /// <summary>
        /// 获取无法关联列表
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override QueryListResult<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, RaldalinConfig cfg, GetCustomerCanNotQuery query)
        {
            QueryListResult<RaldalinCustomerRelations> result = new QueryListResult<RaldalinCustomerRelations>() { pageindex = query.pageIndex, pagesize = query.pageSize };

            // The true flag selects the helper's other query variant; a blank result returns the
            // page index and size unchanged.
            string strSql = CMCustomerHelper.GetCustomerCanNotSql(db, query, true);

            if (string.IsNullOrWhiteSpace(strSql))
            {
                return result;
            }

            if (query.isSyncTask)
            {
                // Sync tasks get an unordered first slice, e.g. pageSize 20 becomes select top 20
                // * from (...) y, reported as one page with count 20.
                string str2 = string.Format("select top {0} * from ({1}) y", query.pageSize, strSql);

                List<RaldalinCustomerRelations> customerList = db.GetDataTable(str2).ToEntitiyList<RaldalinCustomerRelations>();

                result.list = customerList;
                result.count = query.pageSize;
                result.pagecount = 1;
                result.pageindex = 1;
            }
            else
            {
                // Page size, the wrapped select and the sort order are set on db before
                // GetResultToTable returns this page along with the total row and page counts.
                db.PageSize = query.pageSize;
                db.AddSelect("(" + strSql + ") y", "y.ErpBtypeID");
                db.SortColumnNames = "y.Reason asc";
                int count,pagecount;
                var dt = db.GetResultToTable(query.pageIndex, out count, out pagecount);
                result.list = dt.ToEntitiyList<RaldalinCustomerRelations>();
                result.count = count;
                result.pagecount = pagecount;
            }

            return result;
        }

    }
}
