/*
 * Overrides three H7V150 customer-relation operations so they run on the account-set database in
 * db.MultiDb.DB, throwing BusinessException when no account set is attached instead of using db.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.CustomEx;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H7V150Multi
{
    public class Customer : ERP.Version.HHErp.H7V150.Customer
    {
        /// <summary>
        /// Each method checks db.MultiDb before dereferencing it, so a caller without an account
        /// set gets the account-set error message rather than a null reference failure.
        /// </summary>
        public override List<int> GetAllEcShopStoreId(IDataBase db, int shopId)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            return base.GetAllEcShopStoreId(db.MultiDb.DB, shopId);
        }

        public override bool ResetAllIsEcDeleteRaldalinCustomerRelation(IDataBase db, int shopId)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            return base.ResetAllIsEcDeleteRaldalinCustomerRelation(db.MultiDb.DB, shopId);
        }

        /// <summary>
        /// shopId and storeIdList are passed through unchanged; only the target database is
        /// swapped.
        /// </summary>
        public override bool LogicDeleteRaldalinCustomerRelationByEcShopStoreId(IDataBase db, int shopId, List<int> storeIdList)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            return base.LogicDeleteRaldalinCustomerRelationByEcShopStoreId(db.MultiDb.DB, shopId, storeIdList);
        }
    }
}
