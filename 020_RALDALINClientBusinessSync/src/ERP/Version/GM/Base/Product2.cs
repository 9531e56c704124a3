/*
 * Lists ERP products for sync selection, and reports products that are waiting to be added or
 * cannot be synced. GetPtypeList shows products not yet in RaldalinProductSelect, and
 * AddRaldalinSyncProduct inserts the chosen ids into that table. GetAddProduct and
 * GetProductCanNot delegate the work to stored procedures, passing filter values and price column
 * names resolved through Product.PriceTypeTest as parameters. Each method registers its parameters
 * on the given db before the call that executes, so the db instance carries them.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.Base
{
    using global::RALDALIN.Client.Business.Sync.ERP.Interface;
    using global::RALDALIN.Client.Infrastructure;
    using global::RALDALIN.Client.Infrastructure.DataBase;
    using global::RALDALIN.Client.Infrastructure.Extension;
    using global::RALDALIN.Client.Model;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Web;
    using global::RALDALIN.Client.Model.APIResult;

    /// <summary>
    /// Base product business.
    /// </summary>
    public class Product2 : IProduct2
    {
        #region Get Unsync Ptype

        /// <summary>
        /// gets the ptype of add.
        /// </summary>
        /// <param name="db">db of database</param>
        /// <param name="raldalinConfig">configuration of raldalinConfig</param>
        /// <param name="pageIndex">index of page</param>
        /// <param name="pageSize">size of page</param>
        /// <returns>the result RaldalinProductRelations</returns>
        public override QueryListResult<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int pageIndex, int pageSize)
        {
            Product dc = new Product() { CurrentShopId = raldalinConfig.shopID };

            // Confirm configuration.
            if (!dc.PriceTypeTest.ContainsKey(raldalinConfig.PriceType))
            {
                // Any price type not known to PriceTypeTest is reset to 0 on the caller's config
                // object, so the change is still visible after this call, and the lookups below
                // use type 0.
                raldalinConfig.PriceType = 0;
            }

            if (!dc.PriceTypeTest.ContainsKey(raldalinConfig.MktPriceType))
            {
                raldalinConfig.MktPriceType = 0;
            }

            if (!dc.PriceTypeTest.ContainsKey(raldalinConfig.CostPriceType))
            {
                raldalinConfig.CostPriceType = 0;
            }

            // Set value of inpuparameter.
            db.AddInParam("shopId", raldalinConfig.shopID.ToString());
            // Column names, not values, are passed so the procedure can choose which price columns
            // to read; uploadType is fixed to the child product value.
            db.AddInParam("PriceField", dc.PriceTypeTest[raldalinConfig.PriceType]);
            db.AddInParam("MktPriceField", dc.PriceTypeTest[raldalinConfig.MktPriceType]);
            db.AddInParam("costPriceField", dc.PriceTypeTest[raldalinConfig.CostPriceType]);
            db.AddInParam("uploadType", (int)UploadTypeEnmu.ChildProduct);

            // Set value of parameter.
            db.AddInParam("pageIndex", pageIndex);
            db.AddInParam("size", pageSize);

            // invoke the process of Raldalin_GetUnSyncProduct.
            DataTable dt = db.GetDataTableByProc("Raldalin_GetUnSyncProduct");

            // Get result of list and count.
            QueryListResult<RaldalinProductRelations> result = new QueryListResult<RaldalinProductRelations>()
            {
                list = dt.ToEntitiyList<RaldalinProductRelations>()
            };

            // count is the number of rows on this page and pagecount is fixed at 1, so callers get
            // no overall total from this method.
            result.count = result.list.Count;
            result.pagecount = 1;
            result.pageindex = pageIndex;
            result.pagesize = pageSize;
            return result;
        }

        #endregion

        #region Get Ptype list

        /// <summary>
        /// Get ptype list.
        /// </summary>
        /// <param name="db">db</param>
        /// <param name="shopId">shopId of shop</param>
        /// <param name="pageIndex">index of page</param>
        /// <param name="pageSize">size of list</param>
        /// <param name="pareId">pareId is parents id</param>
        /// <param name="keyword">keyword</param>
        /// <returns>result list</returns>
        public override QueryListResult<PtypeInfo> GetPtypeList(
            IDataBase db,
            int shopId,
            int pageIndex,
            int pageSize,
            string pareId,
            string keyword)
        {
            string where = "";
            if (pareId.IsNullOrEmpty())
            {
                // An empty parent id falls back to this fixed value before it is registered as
                // @pareId.
                pareId = "00000";
            }
            db.AddInParam("pareId", pareId);
            where = " and ParId = @pareId ";
            if (!keyword.IsNullOrEmpty())
            {
                db.AddInParam("keyword", keyword);
                where = " and fullname like '%'+@keyword+'%'";
            }
            // Returns products that are not deleted and not yet selected for this shop. shopId is
            // formatted into the text, and GetResultToTable pages the subquery keyed on y.PtypeID.
            string ptype = string.Format(@"select typeid as PtypeID,ParId as ParID,sonnum as Soncount,fullname as PFullName,usercode as PUserCode 
                                            from ptype a 
                                            where  a.deleted=0 and not exists(select erpproductid from RaldalinProductSelect where a.typeid = erpProductId and shopId = {0}) {1} ", shopId, where);
            int rowCount;
            int pageCount;
            db.PageSize = pageSize;
            db.AddSelect("(" + ptype + ")y", "y.PtypeID");
            DataTable dt = db.GetResultToTable(pageIndex, out rowCount, out pageCount);
            return new QueryListResult<PtypeInfo>()
            {
                list = dt.ToEntitiyList<PtypeInfo>(),
                count = rowCount,
                pagecount = pageCount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }

        #endregion

        #region Get Unsync Product List

        /// <summary>
        /// Get unsync product list.
        /// </summary>
        /// <param name="db">db of database</param>
        /// <param name="raldalinConfig">raldalinConfig of configuration</param>
        /// <param name="ErpProductNo">erpProductNo of erp item</param>
        /// <param name="ErpProductName">erpProductName of erp item</param>
        /// <param name="ReasonType">reasonType of error item</param>
        /// <param name="pageCurrent">current page</param>
        /// <param name="pageSize">size of page</param>
        /// <returns>result of product list.</returns>
        public override QueryListResult<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int pageCurrent, int pageSize)
        {

            // The procedure takes an empty Parid and isPart 1, with the code, name and reason as
            // filters. It returns rows in its first table and the total in its second.
            db.AddInParam("Parid", "");
            db.AddInParam("ReasonType", ReasonType);
            db.AddInParam("usercode", ErpProductNo);
            db.AddInParam("fullname", ErpProductName);
            db.AddInParam("page", pageCurrent);
            db.AddInParam("pageSize", pageSize);
            db.AddInParam("shopId", raldalinConfig.shopID);
            db.AddInParam("isPart", 1);
            DataSet ds = db.GetDataSetByProc("Raldalin_GetProductCanNot");
            DataTable dt = ds.Tables[0];
            // The total goes through ToInt32IfNull with default 0, and pageHelper.getPageCount
            // then derives the page count from it and pageSize.
            int count = ds.Tables[1].Rows[0][0].ToString().ToInt32IfNull(0);

            List<RaldalinProductRelations> list = dt.ToEntitiyList<RaldalinProductRelations>();
            return new QueryListResult<RaldalinProductRelations>
            {
                list = list,
                pagecount = pageHelper.getPageCount(count, pageSize),
                count = count,
                pageindex = pageCurrent,
                pagesize = pageSize
            };
        }

        /// <summary>
        /// Add synced RaldalinProductRelation.
        /// </summary>
        /// <param name="db">db of database</param>
        /// <param name="shopId">shopId of shop</param>
        /// <param name="pIds">pids arrary</param>
        public override bool AddRaldalinSyncProduct(IDataBase db, int shopId, string pIds)
        {
            // Uses the same comma-wrapped whole-id match as the customer insert: each typeid in
            // the comma-separated pIds is copied with its code, name and the shop id.
            string sqlText = @"insert into RaldalinProductSelect (erpProductId, erpProductNo, ErpProductName, shopId) 
            select typeid, usercode, fullname,{0} from ptype where CHARINDEX(',' + typeid + ',', ',' + '{1}' + ',') > 0";
            // Null becomes an empty list, and single quotes are doubled to keep the id list inside
            // one string literal.
            sqlText = string.Format(sqlText, shopId, (pIds ?? string.Empty).Replace("'", "''"));
            return db.ExecSQL(sqlText);
        }
        #endregion
    }
}
