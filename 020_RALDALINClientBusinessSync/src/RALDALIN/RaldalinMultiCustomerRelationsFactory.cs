/*
 * Resolves the shop's multi-customer relations data access through FactoryQCTDB and delegates
 * relation lookups and the already-synced check to it. In both calls shopId chooses the
 * implementation and is also passed on.
 */
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    public class RaldalinMultiCustomerRelationsFactory
    {
        public List<RaldalinMultiCustomerRelations> getRelations(IDataBase db, string ecCustomerId, int shopId)
        {
            // shopId is used twice: once to choose the implementation and again as a query
            // argument.
            return FactoryQCTDB.GetRaldalinMultiCustomerRelationsDal(shopId).getRelations(db, ecCustomerId, shopId);
        }

        /// <summary>
        /// 那去除当前子帐套中心其他已经同步成功的客户,客户默认数量都是单一记录
        /// 这里主要只针对新增客户操作
        /// </summary>
        /// <param name="shopId"></param>
        /// <param name="unSyncCustomer"></param>
        public RaldalinMultiCustomerRelations ExistsOtherMultiSyncedAddCustomer(IDataBase db, int shopId, RaldalinCustomerRelations unSyncCustomer)
        {
            return FactoryQCTDB.GetRaldalinMultiCustomerRelationsDal(shopId).ExistsOtherMultiSyncedAddCustomer(db, shopId, unSyncCustomer);
        }
    }
}
