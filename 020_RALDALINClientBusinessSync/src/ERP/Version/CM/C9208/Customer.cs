/*
 * Overrides the paged query behind the customer price sync screen. It lists the shop's customers
 * mapped in RaldalinCustomerRelations, each with its ERP name and its mapped e-shop price ID.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C9208
{
    public class Customer : CM.CMSQIIV208.Customer
    {
        /// <summary>
        /// 获取客户价格同步界面的数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="keywrod"></param>
        /// <returns></returns>
        public override QueryListResult<RaldalinCustomerRelations> GetErpBtypePriceCfgInfo(IDataBase db, RaldalinConfig cfg, int pageIndex, int pageSize, string keywrod)
        {
            // The subquery picks the price column whose ColumnOrder is preprice+1 when preprice is
            // below 6 and preprice-1 otherwise. For example, preprice 2 gives column 3 and
            // preprice 6 gives column 5. It yields NULL when no relation matches. The WHERE clause
            // repeats the join condition, so unmapped btype rows are dropped despite the left
            // join.
            var commonSql = $@"
               select  a.EcShopStoreID,a.ErpBtypeID,b.fullname as BFullName,
                (select top 1 EcshopPriceID from RaldalinPriceRelations r,T_JXC_PtypePriceColumn xw
                 where r.ErpPriceCode=xw.DataField
                and xw.ColumnOrder=(b.preprice+(CASE WHEN b.preprice <6 THEN 1 ELSE -1 END))  and r.shopID={cfg.shopID} ) as EcshopPriceID
                 from btype b
                 left join  RaldalinCustomerRelations a on  b.rec=a.ErpBtypeID and a.shopID={cfg.shopID}
                 where  b.rec=a.ErpBtypeID  and b.preprice>0 and a.shopID={cfg.shopID}
                ";
            db.PageSize = pageSize;
            // The query is wrapped as derived table y so the paging helper can select from it.
            db.AddSelect($"({commonSql})y", "y.EcShopStoreID");

            int reccount, pagecount;
            // The page is chosen by pageIndex and PageSize. The record and page counts come back
            // through out parameters and are copied into the result.
            DataTable dt = db.GetResultToTable(pageIndex, out reccount, out pagecount);
            return new QueryListResult<RaldalinCustomerRelations>()
            {
                list = dt.ToEntitiyList<RaldalinCustomerRelations>(),
                count = reccount,
                pagecount = pagecount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }
    }
}
