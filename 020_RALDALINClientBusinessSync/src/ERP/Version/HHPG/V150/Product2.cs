/*
 * Builds the product queries for this ERP version on top of the inherited product class. It copies
 * chosen products into the selection table, pages the products that cannot be synced, and lists
 * the products to add. The paged query wraps SQL produced by Product in a derived table, and
 * IDataBase paging fills in the rows and counts. The add list is fetched in one call and reported
 * as a single page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHPG.V150
{
    public class Product2 : HH.V133.Product2
    {
        /// <summary>
        /// Copies the chosen products from ptype into RaldalinProductSelect for this shop, keeping
        /// the ERP id, code and full name.
        /// </summary>
        public override bool AddRaldalinSyncProduct(IDataBase db, int shopId, string pIds)
        {
            // pIds is a comma-separated id list. Wrapping both the list and each ptypeid in commas
            // makes POSITION match whole ids only, so ptypeid 12 matches ",5,12," but not ",112,".
            // Single quotes in the list are doubled before it is spliced into the SQL, and shopId
            // is written in as a literal column value.
            var sql = string.Format(@"insert into RaldalinProductSelect (erpProductId, erpProductNo, ErpProductName, shopId)  select ptypeid, pusercode, pfullname,{0} from ptype where POSITION(',' || ptypeid || ',' in ',' || '{1}' || ',') > 0 ", shopId, pIds?.Replace("'", "''"));

            return db.ExecSQL(sql);
        }

        public override QueryListResult<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType,
            int pageCurrent, int pageSize = 20)
        {
            int pagecount = 0, count = 0;
            var result = new QueryListResult<RaldalinProductRelations>()
            {
                list = new List<RaldalinProductRelations>(),
                pageindex = pageCurrent,
                pagesize = pageSize,
            };
            // The trailing true is passed on to Product. A blank SQL string means there is nothing
            // to page, and the empty result set up above is returned with count and pagecount left
            // at 0.
            var productSql = new Product().GetProductCanNotSQL(db, raldalinConfig.shopID, ErpProductNo, ErpProductName, ReasonType, true);
            if (string.IsNullOrWhiteSpace(productSql))
            {
                return result;
            }
            db.PageSize = pageSize;
            db.AddSelect(@"(" + productSql + ") y", "y.ErpProductID");
            var dt = db.GetResultToTable(pageCurrent, out count, out pagecount);
            result.list = dt.ToEntitiyList<RaldalinProductRelations>();
            result.pagecount = pagecount;
            result.count = count;
            return result;
        }

        public override QueryListResult<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int pageIndex, int pageSize)
        {
            //获取sql 
            var sql = new Product
                {
                    CurrentShopId = raldalinConfig.shopID
                }.GetUnSyncProductSQL(db, raldalinConfig, 2, pageSize);

            // The rows come back unpaged, so count is simply the number of rows returned and the
            // result always reports page 1 of 1.
            var list = db.GetDataTable(sql).ToEntitiyList<RaldalinProductRelations>();
            var result = new QueryListResult<RaldalinProductRelations>()
            {
                list = list
            };
            result.count = result.list.Count;
            result.pagecount = 1;
            result.pageindex = 1;
            result.pagesize = pageSize;

            return result;
        }
    }
}
