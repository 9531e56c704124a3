/*
 * Redirects product relation queries and updates from the CMSQIIV210 product logic to a selected
 * account set. Most overrides check that db.MultiDb and db.MultiDb.DB are both set, throw a
 * BusinessException with code -1 otherwise, and call the base method with db.MultiDb.DB. The base
 * SQL therefore runs against that account set's database. GetProductCan is the exception: it reads
 * through RaldalinMultiProductRelationsFactory with the outer db and converts the returned
 * PageResult into the list and row count shape that the base signature expects. Callers must
 * select an account set on db before calling any of the guarded methods.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.CustomEx;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV215Multi
{
    public class Product : CMSQIIV210.Product
    {
        /// <summary>
        /// This overload is paged by QueryPageParam; the overload further down looks relations up
        /// by ecShopSkuNo and shop instead.
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, QueryPageParam query)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            return base.GetRaldalinProductRelations(db.MultiDb.DB, query);
        }
        public override List<int> GetAllEcShopSkuId(IDataBase db, int shopId)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            return base.GetAllEcShopSkuId(db.MultiDb.DB, shopId);
        }
        /// <summary>
        /// Resetting and the logical delete below both change relation rows. They run on the
        /// selected account set's connection, and with no set selected they throw before any change
        /// is made.
        /// </summary>
        public override bool ResetAllIsEcDeleteRaldalinProductRelation(IDataBase db, int shopId)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            return base.ResetAllIsEcDeleteRaldalinProductRelation(db.MultiDb.DB, shopId);
        }
        public override bool LogicDeleteRaldalinProductRelationByEcShopSkuId(IDataBase db, int shopId, List<int> skuIdList)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            return base.LogicDeleteRaldalinProductRelationByEcShopSkuId(db.MultiDb.DB, shopId, skuIdList);
        }
        /// <summary>
        /// The method returns nothing and the base method receives only the account set connection
        /// and shopId, so its effect is visible only through later reads.
        /// </summary>
        public override void GetErpDeleteRaldalinProductRelations(IDataBase db, int shopId)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            base.GetErpDeleteRaldalinProductRelations(db.MultiDb.DB, shopId);
        }
        /// <summary>
        /// 获取商品对应关系 - 根据ecShopSkuNo
        /// </summary>
        /// <param name="ecShopSkuNo"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string ecShopSkuNo, int shopId)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            return base.GetRaldalinProductRelations(db.MultiDb.DB, ecShopSkuNo, shopId);
        }
        /// <summary>
        /// Gets the product can.
        /// </summary>
        /// <param name="ErpProductNo">The erp商品编码.</param>
        /// <param name="ErpProductName">Name of the erp product.</param>
        /// <param name="shopID">The shop identifier.</param>
        /// <param name="pageCurrent">The page current.</param>
        /// <param name="pageSize">Size of the page.</param>
        /// <param name="rowCount">The row count.</param>
        /// <returns>List&lt;RaldalinProductRelations&gt;.</returns>
        public override List<RaldalinProductRelations> GetProductCan(IDataBase db, string ErpProductNo, string ErpProductName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // No account set check here: this query goes through
            // RaldalinMultiProductRelationsFactory with the passed-in db, not db.MultiDb.DB, so it
            // can span account sets.
            PageResult<List<RaldalinProductRelations>> result = new RaldalinMultiProductRelationsFactory().GetList(db, new QueryPageParam { pageIndex = pageCurrent, pageSize = pageSize }, ErpProductNo, ErpProductName, shopID);
            // rowCount is copied from the factory's PageResult, and the method returns result.data
            // exactly as the factory produced it, so a null data list is returned as null.
            rowCount = result.rowCount;
            return result.data;
        }
        public override List<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            return base.GetProductCanNot(db.MultiDb.DB, raldalinConfig, ErpProductNo, ErpProductName, ReasonType, shopID, pageCurrent, pageSize, out rowCount);
        }
        /// <summary>
        /// The add, update and delete product queries share the same guard, and the optional top
        /// argument, 0 when omitted, is forwarded as given.
        /// </summary>
        public override List<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            return base.GetAddProduct(db.MultiDb.DB, raldalinConfig, shopID, top);
        }
        public override List<RaldalinProductRelations> GetUpdateProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            return base.GetUpdateProduct(db.MultiDb.DB, raldalinConfig, shopID, top);
        }

        /// <summary>
        /// Unlike the add and update queries, this one takes no RaldalinConfig, so only shopID and
        /// top reach the base method.
        /// </summary>
        public override List<RaldalinProductRelations> GetDeleteProduct(IDataBase db, int shopID, int top = 0)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            return base.GetDeleteProduct(db.MultiDb.DB, shopID, top);
        }
    }
}
