/*
 * Adapts the A8 V993 product sync so that most calls run against the database object held in
 * db.MultiDb.DB rather than db itself. Every override except GetProductCan first checks that
 * db.MultiDb and its DB are present, throwing BusinessException with code -1 otherwise, then calls
 * the base method with that inner database in place of db. GetProductCan instead queries through
 * RaldalinMultiProductRelationsFactory on the db it was given, with no such check.
 */
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Collections.Generic;
using System;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V993;
namespace RALDALIN.Client.Business.Sync.ERP.Version.V3.V3995Multi
{
    public class Product : ERP.Version.A8.V993.Product
    {
        /// <summary>
        /// The guard runs before any database work, so a missing account-set context fails with
        /// code -1 instead of reaching the base query.
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db,QueryPageParam query)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            // Only the target database changes; query is passed through as received.
            return base.GetRaldalinProductRelations(db.MultiDb.DB, query);
        }

        /// <summary>
        /// Same guard-and-delegate pattern, with shopId forwarded untouched to the base lookup on
        /// the inner database.
        /// </summary>
        public override List<int> GetAllEcShopSkuId(IDataBase db, int shopId)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            return base.GetAllEcShopSkuId(db.MultiDb.DB, shopId);
        }

        /// <summary>
        /// The boolean result comes straight from the base method run on db.MultiDb.DB.
        /// </summary>
        public override bool ResetAllIsEcDeleteRaldalinProductRelation(IDataBase db, int shopId)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            return base.ResetAllIsEcDeleteRaldalinProductRelation(db.MultiDb.DB, shopId);
        }

        /// <summary>
        /// skuIdList is forwarded as given to the base method.
        /// </summary>
        public override bool LogicDeleteRaldalinProductRelationByEcShopSkuId(IDataBase db, int shopId, List<int> skuIdList)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            return base.LogicDeleteRaldalinProductRelationByEcShopSkuId(db.MultiDb.DB, shopId, skuIdList);
        }

        /// <summary>
        /// Nothing is returned, so a failure surfaces only through the guard exception or whatever
        /// the base call throws.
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
        /// The overload keyed by ecShopSkuNo uses the same guard before delegating.
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string ecShopSkuNo, int shopId)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            return base.GetRaldalinProductRelations(db.MultiDb.DB, ecShopSkuNo, shopId);
        }

        /// <summary>
        /// No MultiDb guard here: the factory receives the outer db plus a QueryPageParam built
        /// from pageCurrent and pageSize, along with the product number, name and shop filters.
        /// </summary>
        public override List<RaldalinProductRelations> GetProductCan(IDataBase db, string ErpProductNo, string ErpProductName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var factory = new RaldalinMultiProductRelationsFactory();
            var query = new QueryPageParam
            {
                pageIndex = pageCurrent,
                pageSize = pageSize,
            };
            var result = factory.GetList(db, query, ErpProductNo, ErpProductName, shopID);
            // Only rowCount is copied out of the page result; its page count is dropped.
            rowCount = result.rowCount;
            return result.data;
        }

        /// <summary>
        /// rowCount is filled by the base query run on the inner database.
        /// </summary>
        public override List<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            return base.GetProductCanNot(db.MultiDb.DB, raldalinConfig, ErpProductNo, ErpProductName, ReasonType, shopID, pageCurrent, pageSize, out rowCount);
        }

        /// <summary>
        /// top is forwarded unchanged, keeping the declared default of 0 when callers omit it.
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
