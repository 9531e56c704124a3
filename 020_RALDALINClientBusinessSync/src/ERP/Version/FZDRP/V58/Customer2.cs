/*
 * Adds ERP customers to a shop's selection table and lists, page by page, the leaf customers not
 * yet selected for that shop. It also passes a selected-customers filter to
 * OrderFZDRPHelper.GetCustomerCanNot. Ids and keywords are filtered or escaped before they are
 * formatted into the SQL text. Paging is done by the db object over a wrapped subquery.
 */
using System;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET10;
using RALDALIN.Client.Business.Sync.ERP.Version.FZDERP;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZDRP.V58
{
    /// <summary>
    /// Manages which ERP customers are selected for syncing with a shop, kept in
    /// RaldalinCustomerSelect.
    /// </summary>
    public class Customer2 : FZ.FZNET10.Customer2
    {
        public override bool AddRaldalinSyncCustomer(IDataBase db, int shopId, string bIds)
        {
            // Splits the list on commas, trims each entry and drops any entry that does not parse
            // as a long, so "12, abc,7" becomes "12,7".
            var safeIds = string.Join(",", (bIds ?? string.Empty).Split(',').Select(s => s.Trim()).Where(IsNumericId).ToArray());
            // Copies the code and name from each matching customer row and tags the new row with
            // the shop id.
            var sql = string.Format(@"insert into RaldalinCustomerSelect (erpCustomerId, erpCustomerNo, ErpCustomerName, shopId)  
                                select CtmId, CtmCode, CtmName,{0} from customer where CtmId in ({1})", shopId, safeIds);

            return db.ExecSQL(sql);
        }

        private static bool IsNumericId(string value)
        {
            long id;
            return long.TryParse(value, out id);
        }

        public override QueryListResult<BtypeInfo> GetBtypeList(IDataBase db, int shopId, int pageIndex, int pageSize, string pareId, string keyword)
        {
            // Only rows with Stt=1, Ppt='D' and no children are listed; single quotes in the
            // keyword are doubled, so O'Neil is searched as O''Neil.
            string where = " and Ppt='D' and Stt=1 and SonNum=0 ";

            if (!keyword.IsNullOrEmpty())
            {
                where += string.Format(" and CtmName like '%{0}%'", keyword.Replace("'", "''"));
            }

            string fmtSql = @"select CtmId as BtypeID,parid as ParID,SonNum as Soncount,CtmCode as BUserCode,CtmName as BFullName 
                                    from customer a 
                                    where 1=1 {0}
                                    and not exists(select erpCustomerId from RaldalinCustomerSelect where a.CtmId = erpCustomerId and shopId = {1}) {2} ";

            var sql = string.Format(fmtSql, where, shopId, where);
            int totalItemCount = 0;
            int totalPageCount = 0;


            db.PageSize = pageSize;
            // The query is wrapped as derived table y and paged on y.BtypeID; PageSize must be set
            // before GetResultToTable, which also returns the total row and page counts.
            db.AddSelect("(" + sql + ")y", "y.BtypeID");
            DataTable dt = db.GetResultToTable(pageIndex, out totalItemCount, out totalPageCount);
            return new QueryListResult<BtypeInfo>()
            {
                list = dt.ToEntitiyList<BtypeInfo>(),
                count = totalItemCount,
                pagecount = totalPageCount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }
        public override QueryListResult<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, RaldalinConfig cfg, string ReasonType, string ErpCustomerNo, string ErpCustomerName, int pageCurrent,
            int pageSize)
        {
            // Limits the helper's query to customers present in RaldalinCustomerSelect for this
            // shop, correlated on b.CtmId.
            string where = string.Format(" and  EXISTS(  select ID from RaldalinCustomerSelect where erpCustomerId=b.CtmId and shopId={0})", cfg.shopID);

            return OrderFZDRPHelper.GetCustomerCanNot(db, cfg.shopID, ReasonType, ErpCustomerNo, ErpCustomerName, pageCurrent,
            pageSize, where);
        }
    }
}
