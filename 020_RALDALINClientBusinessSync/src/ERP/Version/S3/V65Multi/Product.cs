/*
 * Adapts V50 product synchronisation to use several ledgers. Every override in Product and
 * Product2 except GetProductCan first requires db.MultiDb.DB, throwing BusinessException with code
 * -1 otherwise. It then calls the base implementation with that ledger database in place of db and
 * the other arguments unchanged. GetProductCan instead pages RaldalinMultiProductRelationsFactory
 * results over the outer db with no ledger check, so callers must select a ledger on db before
 * using any other member.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V65Multi
{
    public class Product : V50.Product
    {
        /// <summary>
        /// This is the paged overload; the overload further down takes an ecShopSkuNo and a shopId
        /// instead of a page query.
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, QueryPageParam query)
        {
            //检查是否切换账套
            if (db.MultiDb == null || db.MultiDb.DB == null)
                throw new BusinessException("账套信息不能为空", -1);
            return base.GetRaldalinProductRelations(db.MultiDb.DB, query);
        }

        public override List<int> GetAllEcShopSkuId(IDataBase db, int shopId)
        {
            //检查是否切换账套
            if (db.MultiDb == null || db.MultiDb.DB == null)
                throw new BusinessException("账套信息不能为空", -1);
            return base.GetAllEcShopSkuId(db.MultiDb.DB, shopId);
        }

        /// <summary>
        /// Returns whatever bool the base reports; a missing ledger surfaces as an exception, not
        /// as false.
        /// </summary>
        public override bool ResetAllIsEcDeleteRaldalinProductRelation(IDataBase db, int shopId)
        {
            //检查是否切换账套
            if (db.MultiDb == null || db.MultiDb.DB == null)
                throw new BusinessException("账套信息不能为空", -1);
            return base.ResetAllIsEcDeleteRaldalinProductRelation(db.MultiDb.DB, shopId);
        }

        /// <summary>
        /// skuIdList is forwarded untouched, with no null or empty check here.
        /// </summary>
        public override bool LogicDeleteRaldalinProductRelationByEcShopSkuId(IDataBase db, int shopId, List<int> skuIdList)
        {
            //检查是否切换账套
            if (db.MultiDb == null || db.MultiDb.DB == null)
                throw new BusinessException("账套信息不能为空", -1);
            return base.LogicDeleteRaldalinProductRelationByEcShopSkuId(db.MultiDb.DB, shopId, skuIdList);
        }

        /// <summary>
        /// Returns nothing; its effect is whatever the base performs against the ledger database.
        /// </summary>
        public override void GetErpDeleteRaldalinProductRelations(IDataBase db, int shopId)
        {
            //检查是否切换账套
            if (db.MultiDb == null || db.MultiDb.DB == null)
                throw new BusinessException("账套信息不能为空", -1);
            base.GetErpDeleteRaldalinProductRelations(db.MultiDb.DB, shopId);
        }

        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string ecShopSkuNo, int shopId)
        {
            //检查是否切换账套
            if (db.MultiDb == null || db.MultiDb.DB == null)
                throw new BusinessException("账套信息不能为空", -1);
            return base.GetRaldalinProductRelations(db.MultiDb.DB, ecShopSkuNo, shopId);
        }

        /// <summary>
        /// pageCurrent and pageSize are packed into a QueryPageParam. rowCount is copied from the
        /// factory result before that result's data list is returned.
        /// </summary>
        public override List<RaldalinProductRelations> GetProductCan(IDataBase db, string ErpProductNo, string ErpProductName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var result = new RaldalinMultiProductRelationsFactory().GetList(db, new QueryPageParam { pageIndex = pageCurrent, pageSize = pageSize }, ErpProductNo, ErpProductName, shopID);
            rowCount = result.rowCount;
            return result.data;
        }

        /// <summary>
        /// rowCount is filled by the base call through the forwarded out argument.
        /// </summary>
        public override List<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            //检查是否切换账套
            if (db.MultiDb == null || db.MultiDb.DB == null)
                throw new BusinessException("账套信息不能为空", -1);
            return base.GetProductCanNot(db.MultiDb.DB, raldalinConfig, ErpProductNo, ErpProductName, ReasonType, shopID, pageCurrent, pageSize, out rowCount);
        }

        /// <summary>
        /// top keeps its default of 0 when omitted and is passed through unchanged.
        /// </summary>
        public override List<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            //检查是否切换账套
            if (db.MultiDb == null || db.MultiDb.DB == null)
                throw new BusinessException("账套信息不能为空", -1);
            return base.GetAddProduct(db.MultiDb.DB, raldalinConfig, shopID, top);
        }

        /// <summary>
        /// Same redirection as GetAddProduct, with top forwarded as given.
        /// </summary>
        public override List<RaldalinProductRelations> GetUpdateProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            //检查是否切换账套
            if (db.MultiDb == null || db.MultiDb.DB == null)
                throw new BusinessException("账套信息不能为空", -1);
            return base.GetUpdateProduct(db.MultiDb.DB, raldalinConfig, shopID, top);
        }

        /// <summary>
        /// Takes no config, unlike the add and update queries; shopID and top go to the base
        /// unchanged.
        /// </summary>
        public override List<RaldalinProductRelations> GetDeleteProduct(IDataBase db, int shopID, int top = 0)
        {
            //检查是否切换账套
            if (db.MultiDb == null || db.MultiDb.DB == null)
                throw new BusinessException("账套信息不能为空", -1);
            return base.GetDeleteProduct(db.MultiDb.DB, shopID, top);
        }
    }
    /// <summary>
    /// Applies the same ledger redirection to the V50.Product2 overrides, which return
    /// QueryListResult pages instead of out row counts.
    /// </summary>
    public class Product2 : V50.Product2
    {
        public override QueryListResult<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int pageCurrent, int pageSize)
        {
            //检查是否切换账套
            if (db.MultiDb == null || db.MultiDb.DB == null)
                throw new BusinessException("账套信息不能为空", -1);
            return base.GetProductCanNot(db.MultiDb.DB, raldalinConfig, ErpProductNo, ErpProductName, ReasonType, pageCurrent, pageSize);
        }

        /// <summary>
        /// pareId and keyword go to the base unchanged, with no filtering or trimming here.
        /// </summary>
        public override QueryListResult<PtypeInfo> GetPtypeList(IDataBase db, int shopId, int pageIndex, int pageSize, string pareId, string keyword)
        {
            //检查是否切换账套
            if (db.MultiDb == null || db.MultiDb.DB == null)
                throw new BusinessException("账套信息不能为空", -1);
            return base.GetPtypeList(db.MultiDb.DB, shopId, pageIndex, pageSize, pareId, keyword);
        }

        /// <summary>
        /// pIds is forwarded as a single string without parsing here.
        /// </summary>
        public override bool AddRaldalinSyncProduct(IDataBase db, int shopId, string pIds)
        {
            //检查是否切换账套
            if (db.MultiDb == null || db.MultiDb.DB == null)
                throw new BusinessException("账套信息不能为空", -1);
            return base.AddRaldalinSyncProduct(db.MultiDb.DB, shopId, pIds);
        }

        /// <summary>
        /// pageIndex and pageSize pass straight through, so paging happens in the base query on the
        /// ledger database.
        /// </summary>
        public override QueryListResult<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int pageIndex, int pageSize)
        {
            //检查是否切换账套
            if (db.MultiDb == null || db.MultiDb.DB == null)
                throw new BusinessException("账套信息不能为空", -1);
            return base.GetAddProduct(db.MultiDb.DB, raldalinConfig, pageIndex, pageSize);
        }
    }
}
