/*
 * Keeps CMSQIIV200 customer handling but replaces the paged price-definition query, which lists
 * this shop's customer relations with the btype name and a matching shop price id.
 */
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV170;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C9200
{
    public class Customer : CMSQIIV200.Customer
    {

        /// <summary>
        /// 得到类别价格定义的分页数据
        /// </summary>
        public override QueryListResult<RaldalinCustomerRelations> GetErpBtypePriceCfgInfo(IDataBase db, RaldalinConfig cfg, int pageIndex, int pageSize, string keywrod)
        {
            // The price column order is preprice plus one below 6 and minus one from 6 on:
            // preprice 3 gives column 4, preprice 6 gives 5; the where clause keeps only rows with
            // a relation for this shop and preprice above 0.
            var sql = string.Format(@"
               select  a.EcShopStoreID,a.ErpBtypeID,b.fullname as BFullName,
                (select top 1 EcshopPriceID from RaldalinPriceRelations r,T_JXC_PtypePriceColumn xw
                 where r.ErpPriceCode=xw.DataField
                and xw.ColumnOrder=(b.preprice+(CASE WHEN b.preprice <6 THEN 1 ELSE -1 END))  and r.shopID={0} ) as EcshopPriceID
                 from btype b
                 left join  RaldalinCustomerRelations a on  b.rec=a.ErpBtypeID and a.shopID={1}
                 where  b.rec=a.ErpBtypeID  and b.preprice>0 and a.shopID={2}
                ", cfg.shopID, cfg.shopID, cfg.shopID);

            // PageSize must be set before GetResultToTable, which fills the row and page counts
            // that are copied into the result.
            db.PageSize = pageSize;
            db.AddSelect("(" + sql + ")y", "y.EcShopStoreID");
            int rowCount, pageCount;
            var table = db.GetResultToTable(pageIndex, out rowCount, out pageCount);
            return new QueryListResult<RaldalinCustomerRelations>()
            {
                list = table.ToEntitiyList<RaldalinCustomerRelations>()
                ,
                count = rowCount
                ,
                pagecount = pageCount
                ,
                pageindex = pageIndex
                ,
                pagesize = pageSize
            };
        }

    }
}
