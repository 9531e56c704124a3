/*
 * Stores and deletes extracted stock rows for each shop, routing through FactoryQCTDB and
 * returning false on unusable input.
 */
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    public class RaldalinExtractStockDal
    {
        public virtual bool AddRaldalinExtractStock(IDataBase db, List<RaldalinExtractStock> list,int isSync, string message)
        {
            // A null or empty list, or a first item with ShopId 0, returns false before any
            // database call.
            if (list == null || list.Count == 0 || list[0].ShopId == 0)
            {
                return false;
            }

            // The whole list is routed by the first item's ShopId, and the other items' shop ids
            // are not checked. For example, with items for shops 5 and 7, the whole batch goes to
            // shop 5's backend.
            return FactoryQCTDB.GetRaldalinExtractStockDal(list[0].ShopId).AddRaldalinExtractStock(db, list, isSync, message);
        }

        public virtual bool DeleteRaldalinExtractStockInfo(IDataBase db, int shopId, List<RaldalinExtractDeleteStockInfo> deleInfos)
        {
            if (shopId == 0)
            {
                return false;
            }

            return FactoryQCTDB.GetRaldalinExtractStockDal(shopId).DeleteRaldalinExtractStockInfo(db, shopId, deleInfos);
        }
    }
}
