/*
 * Lets a user pick ERP customers to sync for a shop and review those that cannot sync.
 * GetBtypeList pages through non-deleted customers that are not yet in RaldalinCustomerSelect for
 * the shop, and AddRaldalinSyncCustomer copies the chosen customers into that table.
 * GetCustomerCanNot pages through a reason query built by Config, limited to customers that were
 * selected directly or fall under a selected parent. Paging always follows the same order on the
 * IDataBase: set PageSize, register the derived table y with AddSelect, add any filters and sort,
 * then call GetResultToTable.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V20
{
    public class Customer2 : Interface.ICustomer2
    {
        public override QueryListResult<BtypeInfo> GetBtypeList(IDataBase db, int shopId, int pageIndex, int pageSize, string pareId, string keyword)
        {
            string filter = "";
            // An empty parent id lists the children of "00001".
            if (pareId.IsNullOrEmpty()) { pareId = "00001"; }
            filter = $@" and ParId = '{pareId.Replace("'", "''")}' ";
            if (!keyword.IsNullOrEmpty())
            {
                // A keyword replaces the parent filter instead of adding to it, so a search covers
                // every level; in both cases single quotes are doubled before the text is
                // embedded.
                filter = $@" and fullname like '%{keyword.Replace("'", "''")}%'";
            }

            // NOT EXISTS hides customers already selected for this shop, along with deleted rows.
            var sql = $@"select typeid BtypeID,parid ParID,soncount Soncount,usercode BUserCode,fullname BFullName 
                from Bas_btype a where
                not exists(select erpCustomerId from RaldalinCustomerSelect where a.typeid = erpCustomerId and shopId = {shopId})  and a.deleted=0 {filter} ";


            int count = 0;
            int pagecount = 0;
            db.PageSize = pageSize;
            db.AddSelect("(" + sql + ")y", "y.BtypeID");
            var data = db.GetResultToTable(pageIndex, out count, out pagecount);

            return new QueryListResult<BtypeInfo>
            {
                list = data.ToEntitiyList<BtypeInfo>(),
                count = count,
                pagecount = pagecount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }

        public override bool AddRaldalinSyncCustomer(IDataBase db, int shopId, string bIds)
        {
            // Wrapping both sides in commas matches whole ids only. For bIds "12,3", a typeid of 3
            // is found as ",3," in ",12,3,", but a typeid of 1 gives ",1," and is not found.
            var sql = "insert into RaldalinCustomerSelect (erpCustomerId, erpCustomerNo, ErpCustomerName, shopId) " +
                " select typeid, usercode, fullname,{0} " +
                "from bas_btype where CHARINDEX(',' + typeid + ',', ',' + '{1}' + ',') > 0";

            // A null bIds becomes an empty string, which matches no row; the method returns the
            // result of ExecSQL.
            sql = string.Format(sql, shopId, (bIds ?? "").Replace("'", "''"));

            return db.ExecSQL(sql);

        }

        /// <summary>
        /// 获取不能同步客户
        /// </summary>
        /// <param name="ReasonType"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public override QueryListResult<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, RaldalinConfig cfg, string ReasonType, string ErpCustomerNo, string ErpCustomerName, int pageCurrent, int pageSize)
        {
            QueryListResult<RaldalinCustomerRelations> rtn = new QueryListResult<RaldalinCustomerRelations>();
            // A customer counts as selected when its own typeid is selected or when its ParId
            // begins with a selected id. For example, a selected "00002" covers a ParId of
            // "0000200001", because LEFT takes as many characters as the selected id has.
            var sqlSelect = $@" and  EXISTS(  select ID from RaldalinCustomerSelect where ( erpCustomerId=b.typeid or erpCustomerId=LEFT(b.ParId,len(erpCustomerId)) ) and shopId={cfg.shopID})";

            string sqlFilter = new Config().GetCustomerCanNotSql(ReasonType, cfg.shopID, sqlSelect);

            // If Config produces no query, an empty result with default paging fields is returned.
            if (string.IsNullOrEmpty(sqlFilter.ToString()))
            {
                return rtn;
            }
            List<RaldalinCustomerRelations> result = new List<RaldalinCustomerRelations>();
            db.PageSize = pageSize;
            db.AddSelect($"({sqlFilter.ToString()}) y", "y.ErpBtypeID");

            // "0" or an empty value means all reasons; otherwise the comma-separated reason ids
            // become an IN filter.
            if (ReasonType != "0" && !string.IsNullOrEmpty(ReasonType))
            {
                var reasonIds = ReasonType.ToIntList(',', true);
                if (reasonIds != null && reasonIds.Count > 0)
                {
                    db.AddFilter("y.Reason in (" + reasonIds.ToJoinString(',') + ")");
                }
            }
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName, QueryOperator.Like);
            }
            // Rows are ordered by reason ascending within each page.
            db.SortColumnNames = "y.Reason asc";
            int pagecount;
            int count = 0;
            result = db.GetResultToTable(pageCurrent, out count, out pagecount).ToEntitiyList<RaldalinCustomerRelations>();
            rtn.list = result;
            rtn.count = count;
            rtn.pagecount = pagecount;
            rtn.pageindex = pageCurrent;
            rtn.pagesize = pageSize;
            return rtn;
        }
    }
}
