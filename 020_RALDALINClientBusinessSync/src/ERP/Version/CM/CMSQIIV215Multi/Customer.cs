/*
 * Redirects customer-relation maintenance to the account database in db.MultiDb.DB, reusing the
 * CMSQIIV210 logic. This covers listing store ids, resetting IsEcDelete flags and logically
 * deleting relations by store id. Each override throws a BusinessException when that database is
 * not attached, so none of this work reaches the outer connection.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.CustomEx;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV215Multi
{
    public class Customer : CMSQIIV210.Customer
    {
        /// <summary>
        /// 获取电商下所有门店Id
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override List<int> GetAllEcShopStoreId(IDataBase db, int shopId)
        {
            // A missing account database is a hard failure here, with no fallback to db.
            if (db.MultiDb == null || db.MultiDb.DB == null)
                throw new BusinessException("账套信息不能为空");
            return base.GetAllEcShopStoreId(db.MultiDb.DB, shopId);
        }

        /// <summary>
        /// 重置所有的标识为已经删除的平台客户关系的IsEcDelete标识
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override bool ResetAllIsEcDeleteRaldalinCustomerRelation(IDataBase db, int shopId)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
                throw new BusinessException("账套信息不能为空");
            return base.ResetAllIsEcDeleteRaldalinCustomerRelation(db.MultiDb.DB, shopId);
        }

        /// <summary>
        /// 逻辑删除本地和平台门店对应客户关系
        /// </summary>
        /// <param name="shopId"></param>
        /// <param name="storeIdList"></param>
        /// <returns></returns>
        public override bool LogicDeleteRaldalinCustomerRelationByEcShopStoreId(IDataBase db, int shopId, List<int> storeIdList)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
                throw new BusinessException("账套信息不能为空");
            // The store id list is forwarded unchanged to the base logical delete.
            return base.LogicDeleteRaldalinCustomerRelationByEcShopStoreId(db.MultiDb.DB, shopId, storeIdList);
        }
    }
}
