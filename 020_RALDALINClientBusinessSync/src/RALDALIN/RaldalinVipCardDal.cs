/*
 * Delegates VIP card saves and deletes to the shop's DAL from FactoryQCTDB, taking the shop either
 * from the model or from an argument.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    public class RaldalinVipCardDal
    {
        public void SaveVipCard(IDataBase db, RaldalinVipCardRelation model)
        {
            // ShopId is cast to int before the DAL lookup.
            FactoryQCTDB.GetRaldalinVipCardDal((int)model.ShopId).SaveVipCard(db, model);
        }

        public void SaveVipCard(IDataBase db, int shopId, List<RaldalinVipCardRelation> list)
        {
            FactoryQCTDB.GetRaldalinVipCardDal(shopId).SaveVipCard(db, list);
        }

        public void DeleteVipCard(IDataBase db, int shopId, List<long> ids)
        {
            FactoryQCTDB.GetRaldalinVipCardDal(shopId).DeleteVipCard(db, ids);
        }

        public void ResetAllFailedVipCard(IDataBase db, int shopId)
        {
            // A reset is done by deleting this shop's rows whose state is
            // VipCardSyncState.sameSyncFailed.
            FactoryQCTDB.GetRaldalinVipCardDal(shopId).DeleteVipCard(db, shopId, VipCardSyncState.sameSyncFailed);
        }
    }
}
