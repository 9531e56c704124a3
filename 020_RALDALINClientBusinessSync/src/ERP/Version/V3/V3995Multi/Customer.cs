/*
 * Runs mall-store customer-relation maintenance for one shop against the ledger database in
 * db.MultiDb.DB: listing store ids, resetting delete marks and logically deleting relations by
 * store. Each operation throws BusinessException when no ledger is attached, so none of them ever
 * runs on the connection passed in.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V3.V3995Multi
{
    /// <summary>
    /// 第三方开放平台客户相关操作
    /// (Hopson、J6、OpenPlant、奕阳通)多账套版本
    /// </summary>
    [global::RALDALIN.Client.Infrastructure.Version("3.9.9.4")]
    public class Customer : A8.V993.Customer
    {
        #region 根据商城所有正常店铺ID
        /// <summary>
        /// Store ids are read from the ledger database for shopId. There is no fallback to db.
        /// </summary>
        public override List<int> GetAllEcShopStoreId(IDataBase db, int shopId)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            return base.GetAllEcShopStoreId(db.MultiDb.DB, shopId);
        }
        #endregion

        #region 重置所有不在商城客户关系时的删除标记
        /// <summary>
        /// Reset of delete marks happens only in the ledger. The base result is returned as is.
        /// </summary>
        public override bool ResetAllIsEcDeleteRaldalinCustomerRelation(IDataBase db, int shopId)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            return base.ResetAllIsEcDeleteRaldalinCustomerRelation(db.MultiDb.DB, shopId);
        }
        #endregion

        #region 按商城店铺逻辑删除客户关系
        /// <summary>
        /// storeIdList is passed through unchanged to the base, which applies it inside the ledger
        /// database.
        /// </summary>
        public override bool LogicDeleteRaldalinCustomerRelationByEcShopStoreId(IDataBase db, int shopId, List<int> storeIdList)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            return base.LogicDeleteRaldalinCustomerRelationByEcShopStoreId(db.MultiDb.DB, shopId, storeIdList);
        }
        #endregion
    }
}
