/*
 * Thin pass-through for multi-shop product relation queries: each method resolves the relations
 * DAL for the given shop ID and returns its result unchanged.
 */
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    public class RaldalinMultiProductRelationsFactory
    {
        public bool CloseProductRelations(IDataBase db, int shopId, string ID)
        {
            // The second argument is the ID of db's current multi-database entry; shopId only
            // selects the implementation.
            return FactoryQCTDB.GetRaldalinMultiProductRelationsDal(shopId).CloseProductRelations(db, db.MultiDb.ID, ID);
        }

        public List<RaldalinMultiProductRelations> getList(IDataBase db, int shopId, List<string> ecSkuId)
        {
            return FactoryQCTDB.GetRaldalinMultiProductRelationsDal(shopId).getList(db, shopId, ecSkuId);
        }

        public virtual PageResult<List<RaldalinProductRelations>> GetList(IDataBase db, global::RALDALIN.Client.Model.QueryParam.QueryPageParam param, string ErpProductNo, string ErpProductName, int shopID)
        {
            return FactoryQCTDB.GetRaldalinMultiProductRelationsDal(shopID).GetList(db, param, ErpProductNo, ErpProductName, shopID);
        }

        //验证ECommerceSkuId是否已经和其他系统的skuID建立关联了，如果存在关联，并且其他系统的关联是已启用的，返回QctMultiProductRelations
        public RaldalinMultiProductRelations ExistsOtherMultiSyncedAddProduct(IDataBase db, int shopId, RaldalinProductRelations unSyncProduct)
        {
            return FactoryQCTDB.GetRaldalinMultiProductRelationsDal(shopId).ExistsOtherMultiSyncedAddProduct(db, shopId, unSyncProduct);
        }
    }
}
