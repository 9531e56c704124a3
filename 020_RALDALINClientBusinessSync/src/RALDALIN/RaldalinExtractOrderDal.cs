/*
 * Writes and reads extracted orders for each shop. Every method first rejects a null order or a
 * shop id of 0 without touching the database, and only then routes the call through FactoryQCTDB
 * by shop id. All members are virtual, so a subclass can replace any single step.
 */
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    public class RaldalinExtractOrderDal
    {
        public virtual bool AddRaldalinExtractOrder(IDataBase db, RaldalinExtractOrder order,out RaldalinExtractOrder extractOrder)
        {
            // The out value is cleared first so that callers get null whenever the guard below
            // returns false.
            extractOrder = null;
            if (order == null || order.ShopId == 0)
            {
                return false;
            }

            return FactoryQCTDB.GetRaldalinExtractOrderDal(order.ShopId).AddRaldalinExtractOrder(db, order,out extractOrder);
        }

        public virtual bool AddRaldalinExtractOrder(IDataBase db, RaldalinExtractOrder order)
        {
            if (order == null || order.ShopId == 0)
            {
                return false;
            }

            return FactoryQCTDB.GetRaldalinExtractOrderDal(order.ShopId).AddRaldalinExtractOrder(db, order);
        }

        /// <summary>
        /// With shop id 0 the caller's defaultDateTime comes back unchanged. For example, passing a
        /// start date with shop 0 returns that same date and no query runs.
        /// </summary>
        public virtual DateTime GetLastUpdateTime(IDataBase db, int shopId, DateTime defaultDateTime)
        {
            if (shopId == 0)
            {
                return defaultDateTime;
            }

            return FactoryQCTDB.GetRaldalinExtractOrderDal(shopId).GetLastUpdateTime(db, shopId, defaultDateTime);
        }

        /// <summary>
        /// Only the shop id is checked here; deleInfos is passed on as given, null or empty
        /// included.
        /// </summary>
        public virtual bool DeleteRaldalinExtractOrderInfo(IDataBase db, int shopId, List<RaldalinExtractDeleteOrderInfo> deleInfos)
        {
            if (shopId == 0)
            {
                return false;
            }

            return FactoryQCTDB.GetRaldalinExtractOrderDal(shopId).DeleteRaldalinExtractOrderInfo(db, shopId, deleInfos);
        }
    }
}
