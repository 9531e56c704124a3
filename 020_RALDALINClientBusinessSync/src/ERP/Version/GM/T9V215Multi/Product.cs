/*
 * Adapts the GM ERP product-relation operations to a multi-account-set setup by overriding the
 * inherited methods and redirecting them. Nearly every override first requires that the passed
 * database carries a selected account set (db.MultiDb with a non-null DB). If it does not, the
 * override throws a BusinessException; if it does, it hands db.MultiDb.DB to the base
 * implementation, so the inherited queries and updates run against that account set's database
 * instead of the outer one. GetProductCan is the exception: it skips the check and queries the
 * outer database through RaldalinMultiProductRelationsFactory. Callers must therefore set MultiDb
 * before calling any method here except GetProductCan.
 */
using System;
using System.Collections.Generic;

using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model.QueryParam;
using System.Transactions;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V215Multi
{
    /// <summary>
    /// 商品 GM ERP v9.2.15 多账套
    /// </summary>
    public class Product : GM.T9V215.Product
    {
        /// <summary>
        /// 根据查询条件获取已经对映的ERP商品信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query">查询条件</param>
        /// <returns>商品关联</returns>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, QueryPageParam query)
        {
            // Both levels are tested because a missing MultiDb or a MultiDb without a DB leaves
            // nothing to delegate to; the || short-circuits, so DB is read only when MultiDb is
            // non-null.
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                // The exception is raised before the base method is reached, so no query runs when
                // no account set has been chosen.
                throw new BusinessException("账套信息不能为空");
            }
            // The base paging query is reused unchanged; only the database it runs on is swapped
            // for the account set's DB.
            return base.GetRaldalinProductRelations(db.MultiDb.DB, query);
        }

        /// <summary>
        /// 获取电商所有skuid 
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId">店铺id</param>
        /// <returns></returns>
        public override List<int> GetAllEcShopSkuId(IDataBase db, int shopId)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            // The SKU ids returned for shopId are those held in the selected account set's
            // database.
            return base.GetAllEcShopSkuId(db.MultiDb.DB, shopId);
        }

        /// <summary>
        /// 重置所有是否在电商删除标识
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId">店铺id</param>
        /// <returns></returns>
        public override bool ResetAllIsEcDeleteRaldalinProductRelation(IDataBase db, int shopId)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            // Resetting the deletion flags goes to the same account-set database that
            // LogicDeleteRaldalinProductRelationByEcShopSkuId below writes to, so a reset followed
            // by logical deletes acts on one database.
            return base.ResetAllIsEcDeleteRaldalinProductRelation(db.MultiDb.DB, shopId);
        }

        /// <summary>
        /// 逻辑删除商品对应关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId">店铺id</param>
        /// <param name="skuIdList"></param>
        /// <returns></returns>
        public override bool LogicDeleteRaldalinProductRelationByEcShopSkuId(IDataBase db, int shopId, List<int> skuIdList)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            // skuIdList is passed on unchanged, with the account-set database in place of db.
            return base.LogicDeleteRaldalinProductRelationByEcShopSkuId(db.MultiDb.DB, shopId, skuIdList);
        }

        /// <summary>
        /// 获取ERP删除的对照关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId">店铺id</param>
        public override void GetErpDeleteRaldalinProductRelations(IDataBase db, int shopId)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            // Nothing is returned; whatever the base method does with ERP-deleted relations
            // happens against the account-set database.
            base.GetErpDeleteRaldalinProductRelations(db.MultiDb.DB, shopId);
        }

        /// <summary>
        /// 根据电商SKUID获取商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ecShopSkuNo">电商SKU编码</param>
        /// <param name="shopId">店铺id</param>
        /// <returns>商品关联列表</returns>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string ecShopSkuNo, int shopId)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            // This overload looks up by e-commerce SKU code and shop instead of a paging query,
            // but the account-set redirection is the same as in the paged overload above.
            return base.GetRaldalinProductRelations(db.MultiDb.DB, ecShopSkuNo, shopId);
        }

        /// <summary>
        /// 获取已经对映的ERP商品信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpProductNo">ERP商品编码 为空则不作为查询条件</param>
        /// <param name="ErpProductName">ERP商品名称 为空则不作为查询条件</param>
        /// <param name="pageCurrent">当前页面索引</param>
        /// <param name="pageSize">每页记录数量</param>
        /// <param name="rowCount">总行数</param>
        /// <returns>ERP商品信息列表</returns>
        public override List<RaldalinProductRelations> GetProductCan(IDataBase db, string ErpProductNo, string ErpProductName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // GetProductCan bypasses both the MultiDb check and the base class, and reads through
            // RaldalinMultiProductRelationsFactory with the outer db, so it does not throw when no
            // account set is selected.
            var query = new QueryPageParam();
            // The paging arguments are copied into a fresh QueryPageParam; for example,
            // pageCurrent 2 and pageSize 20 become pageIndex 2 and pageSize 20.
            query.pageIndex = pageCurrent;
            query.pageSize = pageSize;
            // Product code, product name and shop id go to the factory as separate arguments
            // rather than inside query, which carries only the paging.
            var result = new RaldalinMultiProductRelationsFactory().GetList(db, query, ErpProductNo, ErpProductName, shopID);
            // The out parameter is filled from the factory result's rowCount before the page of
            // data is returned.
            rowCount = result.rowCount;
            return result.data;
        }

        /// <summary>
        /// 获取未对映的Erp商品信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig">配置对象</param>
        /// <param name="ErpProductNo">ERP商品编码 为空则不作为查询条件</param>
        /// <param name="ErpProductName">ERP商品名称 为空则不作为查询条件</param>
        /// <param name="ReasonType">原因类别 为空则不作为查询条件</param>
        /// <param name="pageCurrent">当前页面索引</param>
        /// <param name="pageSize">每页记录数量</param>
        /// <param name="rowCount">总行数</param>
        /// <returns>ERP商品信息列表</returns>
        public override List<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            // Unlike GetProductCan, the unmapped list requires an account set; the filters,
            // shopID, paging and out rowCount all pass straight through to the base method with
            // the account-set database.
            return base.GetProductCanNot(db.MultiDb.DB, raldalinConfig, ErpProductNo, ErpProductName, ReasonType, shopID, pageCurrent, pageSize, out rowCount);
        }

        /// <summary>
        /// 获取商品新增关系列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig">配置对象</param>
        /// <param name="shopID">店铺ID</param>
        /// <param name="top">取数量</param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetAddProduct(IDataBase db,RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            // top defaults to 0 and is forwarded as given, so what 0 means is decided by the base
            // method.
            return base.GetAddProduct(db.MultiDb.DB, raldalinConfig, shopID, top);
        }

        /// <summary>
        /// 获取修改商品列表
        /// </summary>
        /// <param name="raldalinConfig">配置对象</param>
        /// <param name="shopID">店铺ID</param>
        /// <param name="top">取数量</param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetUpdateProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            // This uses the same redirection as GetAddProduct, so the add and update lists both
            // come from the account-set database.
            return base.GetUpdateProduct(db.MultiDb.DB, raldalinConfig, shopID, top);
        }

        /// <summary>
        /// 获取删除商品列表
        /// </summary>
        /// <param name="shopID">店铺ID</param>
        /// <param name="top">取数量</param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetDeleteProduct(IDataBase db,int shopID, int top = 0)
        {
            // Unlike the add and update lists, the delete list takes no config object, but it
            // keeps the same guard.
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            // Delete candidates are read from the account-set database, matching where
            // LogicDeleteRaldalinProductRelationByEcShopSkuId writes.
            return base.GetDeleteProduct(db.MultiDb.DB, shopID, top);
        }
    }
}
