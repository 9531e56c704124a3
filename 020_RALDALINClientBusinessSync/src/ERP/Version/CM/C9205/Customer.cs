/*
 * Lists one shop's customer relations page by page, together with each customer's full name and a
 * mapped price id. It builds one SQL query, wraps it in the database helper's paging call and maps
 * the resulting rows onto the returned list.
 */
using RALDALIN.Client.Infrastructure.Extension;
using System;
using System.Data;
using System.Linq;
using CMSQIIV205 = RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV205;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C9205
{
    public class Customer : CMSQIIV205.Customer
    {
        public override Model.QueryListResult<Model.RaldalinCustomerRelations> GetErpBtypePriceCfgInfo(Infrastructure.DataBase.IDataBase db, Model.RaldalinConfig cfg, int pageIndex, int pageSize, string keywrod)
        {
            // The subquery picks the price column whose ColumnOrder is preprice+1 when preprice is
            // below 6, and preprice-1 otherwise. For example, preprice 2 gives column 3 and
            // preprice 6 gives column 5. Because the WHERE also requires b.rec=a.ErpBtypeID, only
            // matched customers with preprice above 0 are kept.
            string sql = string.Format(@"
               select  a.EcShopStoreID,a.ErpBtypeID,b.fullname as BFullName,
                (select top 1 EcshopPriceID from RaldalinPriceRelations r,T_JXC_PtypePriceColumn xw
                 where r.ErpPriceCode=xw.DataField
                and xw.ColumnOrder=(b.preprice+(CASE WHEN b.preprice <6 THEN 1 ELSE -1 END))  and r.shopID={0} ) as EcshopPriceID
                 from btype b
                 left join  RaldalinCustomerRelations a on  b.rec=a.ErpBtypeID and a.shopID={1}
                 where  b.rec=a.ErpBtypeID  and b.preprice>0 and a.shopID={2}
                ", cfg.shopID, cfg.shopID, cfg.shopID);
            db.PageSize = pageSize;
            // The query becomes the derived table y, and paging is ordered by y.EcShopStoreID.
            db.AddSelect("(" + sql + ")y", "y.EcShopStoreID");
            int records;
            int pagecount;
            // The helper fills records and pagecount, which are copied into the result along with
            // the requested page index and size.
            DataTable dt = db.GetResultToTable(pageIndex, out records, out pagecount);
            return new Model.QueryListResult<Model.RaldalinCustomerRelations>()
            {
                list = dt.ToEntitiyList<Model.RaldalinCustomerRelations>(),
                count = records,
                pagecount = pagecount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }
    }
}
