/*
 * Provides paged V50 product queries limited to products the shop has picked in qctproductSelect.
 * Both methods append the same exists condition to the ProductS3Helper V50 SQL and run the query
 * through the db object's paging. Each then wraps the page and its counts in a QueryListResult.
 */
using LitJson;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Msg.Push;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V50
{
    public class Product2 : V20.Product2
    {
        public override QueryListResult<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int pageIndex, int pageSize)
        {
            Product p = new Product();
            p.CurrentShopId = raldalinConfig.shopID;

            // A product qualifies when a qctproductSelect row for this shop names its typeId
            // exactly or is a prefix of its ParId. For example, a row 'A1' matches ParId 'A1B2'
            // because LEFT('A1B2', 2) = 'A1'.
            string sqlProductCon = string.Format(@"
                                 and exists(
                                 select ID from qctproductSelect where ( erpProductId=p.typeId or erpProductId=LEFT(p.ParId,len(erpProductId)) ) and shopId={0}
                                )", raldalinConfig.shopID);

            List<RaldalinProductRelations> returnRes = new List<RaldalinProductRelations>();
            string sql = ProductS3Helper.GetAddProductSql_V50(raldalinConfig, sqlProductCon, raldalinConfig.shopID);
            int rowCount = 0;
            int pageCount = 0;

            db.PageSize = pageSize;

            // The helper's SQL is wrapped as derived table y so that paging can key on
            // y.ErpProductID; PageSize has to be set before this.
            db.AddSelect("(" + sql + ")y", "y.ErpProductID");
            DataTable dt = db.GetResultToTable(pageIndex, out rowCount, out pageCount);

            // pageindex and pagesize echo the caller's arguments, while count and pagecount come
            // from GetResultToTable.
            return new QueryListResult<RaldalinProductRelations>()
            {
                list = dt.ToEntitiyList<RaldalinProductRelations>(),
                count = rowCount,
                pagecount = pageCount,
                pageindex = pageIndex,
                pagesize = pageSize,
            };
        }


        public override QueryListResult<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int pageCurrent, int pageSize)
        {
            string sqlProductCon = string.Format(@"and exists(
                                 select ID from qctproductSelect where (erpProductId = p.typeid or erpProductId = LEFT(p.ParId, len(erpProductId)) ) and shopId ={0}
                                )", raldalinConfig.shopID);
            // Unlike V50 Product, ReasonType is used only inside the helper's SQL here, alongside
            // the same shop selection condition.
            string sql = ProductS3Helper.GetProductCanNotSql_V50(raldalinConfig, ReasonType, sqlProductCon);
            List<RaldalinProductRelations> returnRes = new List<RaldalinProductRelations>();

            db.PageSize = pageSize;
            db.AddSelect(sql, "y.ErpProductID");
            // The text filters are added only when non-empty, so a null or empty number or name
            // leaves that column unfiltered.
            if (!string.IsNullOrEmpty(ErpProductNo))
            {
                db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo);
            }
            if (!string.IsNullOrEmpty(ErpProductName))
            {
                db.AddWhereByTextBox("y.ErpProductName", ErpProductName);
            }
            int pageCount;
            int rowCount = 0;
            returnRes = db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();

            return new QueryListResult<RaldalinProductRelations>()
            {
                list = returnRes,
                pagecount = pageCount,
                count = rowCount,
                pageindex = pageCurrent,
                pagesize = pageSize,


            };
        }

    }
}
