/*
 * Routes the V50 customer-relation maintenance calls into the ledger database selected on the
 * incoming connection. Each of the three overrides throws a BusinessException when db.MultiDb.DB
 * is missing, and otherwise hands its arguments unchanged to the base method on that database.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V65Multi
{
    public class Customer : global::RALDALIN.Client.Business.Sync.ERP.Version.S3.V50.Customer
    {
       
        /// <summary>
        /// 得到某店铺的所有经销商店铺ID(Scm_UserSupplieRelation表的F_DealersID)
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override List<int> GetAllEcShopStoreId(IDataBase db, int shopId)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                // Store IDs are read only from the selected ledger, not from db.
                throw new global::RALDALIN.Client.Business.Sync.CustomEx.BusinessException("账套信息不能为空");
            }
            return base.GetAllEcShopStoreId(db.MultiDb.DB,shopId);
            
        }

        /// <summary>
        /// 重置所有标识为 ErpCustomerFlag = 1 的客户信息
        /// </summary>
        /// <param name="shopId">数据来源店铺ID</param>
        /// <returns></returns>
        public override bool ResetAllIsEcDeleteRaldalinCustomerRelation(IDataBase db, int shopId)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new global::RALDALIN.Client.Business.Sync.CustomEx.BusinessException("账套信息不能为空");
            }
            // The reset result comes straight from the base method run in the ledger.
            return base.ResetAllIsEcDeleteRaldalinCustomerRelation(db.MultiDb.DB, shopId);
        }

        /// <summary>
        /// 此方法适用Scm_UserSupplieRelation表中的EC端已经删除的客户,即F_DelFlag=19910504，保存在QCTQCTCustomerRelations的客户数据
        /// </summary>
        /// <param name="shopId">数据来源店铺ID</param>
        /// <param name="storeIdList">Scm_UserSupplieRelation表的经销商店铺标识（F_DealersID)</param>
        public override bool LogicDeleteRaldalinCustomerRelationByEcShopStoreId(IDataBase db, int shopId, List<int> storeIdList)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new global::RALDALIN.Client.Business.Sync.CustomEx.BusinessException("账套信息不能为空");
            }
            // storeIdList is passed through as is. Whatever the base does with it happens in the
            // ledger database.
            return base.LogicDeleteRaldalinCustomerRelationByEcShopStoreId(db.MultiDb.DB,shopId, storeIdList);
        }
    }
}
