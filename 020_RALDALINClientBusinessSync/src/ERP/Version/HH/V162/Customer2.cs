/*
 * Returns one page of customers whose ERP data differs from the shop's recorded relations. It uses
 * the SQL that HHCustomerHelper builds with the customer-selection filter switched on. Sync tasks
 * take the first pageSize rows as a single page. Other callers page through the database helper,
 * sorted by Reason so that new, changed, deleted, duplicate and failed rows come in that order.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using System;
using System.Collections.Generic;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V152;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V162
{
    public class Customer2 : V133.Customer2
    {


        /// <summary>
        /// 查询跟ERP不一致的客户资料
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override QueryListResult<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, RaldalinConfig cfg, GetCustomerCanNotQuery query)
        {
            // The requested page index and size are echoed even when nothing is queried.
            QueryListResult<RaldalinCustomerRelations> result = new QueryListResult<RaldalinCustomerRelations>()
            {
                pageindex = query.pageIndex,
                pagesize = query.pageSize
            };
            //erp客户
            var erpSql = HHCustomerHelper.GetCustomerCanNotSql(db, query,true);
            // Blank SQL arises when ReasonType names no known reason; an empty page is then
            // returned without touching the database.
            if (string.IsNullOrWhiteSpace(erpSql))
            {
                return result;
            }
            if (query.isSyncTask)
            {
                // The union is wrapped as derived table y, so TOP limits the combined rows of
                // every branch.
                string sql = string.Format("select top {0} * from ({1}) y", query.pageSize, erpSql);
                var dt = db.GetDataTable(sql);
                List<RaldalinCustomerRelations> lst = dt.ToEntitiyList<RaldalinCustomerRelations>();
                result.list = lst;
                result.count = query.pageSize;
                result.pagecount =  1;
                result.pageindex = 1; ;
            }
            else
            {
                db.PageSize = query.pageSize;
                //联系数据库
                db.AddSelect("(" + erpSql + ") y", "y.ErpBtypeID");
                //排序 按类型从小弄到大，从新增，修改，删除,编号重复 
                db.SortColumnNames = "y.Reason asc";
                int pagecount; int count;
                // The pager returns the total row count and page count through the out parameters.
                var dt = db.GetResultToTable(query.pageIndex, out count, out pagecount);
                result.list = dt.ToEntitiyList<RaldalinCustomerRelations>();
                result.count = count;
                result.pagecount = pagecount;
            }
            return result;

        }

    }
}
