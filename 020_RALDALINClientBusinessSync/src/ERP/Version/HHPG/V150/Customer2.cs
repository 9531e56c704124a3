/*
 * Lets a shop pick ERP customers for syncing and lists customers through SQL built by
 * HHPGCustomerHelper. AddRaldalinSyncCustomer copies the chosen btype rows into
 * RaldalinCustomerSelect. GetCustomerCanNot returns either one capped batch for sync tasks or a
 * sorted page.
 */
using System.Data;

using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System.Linq;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Log;
using System;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.Extension;
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.Utils;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHPG.V150
{
    /// <summary>
    /// 客户
    /// </summary>
    public class Customer2 : Version.HH.V133.Customer2
    {
        /// <summary>
        /// Wrapping both sides in commas matches only whole ids. With bIds "A1,B2" the text
        /// searched is ",A1,B2,", so btypeid "A1" matches as ",A1," while "A" (",A,") does not. A
        /// null bIds is bound as an empty string.
        /// </summary>
        public override bool AddRaldalinSyncCustomer(IDataBase db, int shopId, string bIds)
        {
            string strSqlInsert = string.Format(@"insert into RaldalinCustomerSelect (erpCustomerId, erpCustomerNo, ErpCustomerName, shopId)  
                                select btypeid, busercode, bfullname,{0} 
                                from btype where POSITION(',' || btypeid || ',' in ',' || @bIds || ',') > 0", shopId, bIds);
            strSqlInsert = string.Format(strSqlInsert, shopId, bIds);
            db.AddInParam("bIds", bIds ?? "");
            return db.ExecSQL(strSqlInsert);
        }

        public override QueryListResult<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, RaldalinConfig cfg, GetCustomerCanNotQuery query)
        {
            var rtnResult =new QueryListResult<RaldalinCustomerRelations>() {
                pageindex = query.pageIndex, pagesize = query.pageSize
            };
            // A blank SQL string returns an empty result that still echoes pageIndex and pageSize.
            string strSql = HHPGCustomerHelper.GetCustomerCanNotSql(db, query, true);
            if (string.IsNullOrWhiteSpace(strSql))
            {
                return rtnResult;
            }
            // Sync tasks take the first pageSize rows without paging. count is set to pageSize
            // rather than the number of rows fetched: pageSize 50 with 20 rows still reports 50.
            if (query.isSyncTask)
            {
                string getSingleCustomerSql = $"select * from ({strSql}) y limit {query.pageSize}";
                List<RaldalinCustomerRelations> results = db.GetDataTable(getSingleCustomerSql).ToEntitiyList<RaldalinCustomerRelations>();
                rtnResult.list = results;
                rtnResult.count = query.pageSize;
                rtnResult.pagecount = 1;
                rtnResult.pageindex = 1;
            }
            else
            {
                db.PageSize = query.pageSize;
                db.AddSelect($"({ strSql }) y", "y.ErpBtypeID");
                // The paged path sorts by Reason ascending.
                db.SortColumnNames = "y.Reason asc";
                int pagecount, count;
                DataTable dt = db.GetResultToTable(query.pageIndex, out count, out pagecount);
                rtnResult.list = dt.ToEntitiyList<RaldalinCustomerRelations>();
                rtnResult.count = count;
                rtnResult.pagecount = pagecount;

            }
            return rtnResult;
        }
    }
}
