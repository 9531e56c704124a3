/*
 * Routes order item rows to the per-shop item backend from FactoryQCTDB, choosing it from the
 * model's shop id on insert and from a string shop id on lookup.
 */
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    /// <summary>
    /// 订单内商品订单(灵活清关扩展表)
    /// </summary>
    public class RaldalinNewOrderItemsDal
    {

        public int Add(IDataBase db, RaldalinNewOrderItems model)
        {
            return FactoryQCTDB.GetRaldalinNewOrderItemsDal(model.shopID).Add(db, model);
        }


        /// <summary>
        /// Null or empty shopID throws before any backend is resolved; otherwise the parsed number
        /// picks the backend while the string itself is forwarded.
        /// </summary>
        public List<RaldalinNewOrderItems> GetItemsByOrderId(IDataBase db, string orderId, string shopID)
        {
            if (!String.IsNullOrEmpty(shopID))
            {
                 return FactoryQCTDB.GetRaldalinNewOrderItemsDal(Convert.ToInt32(shopID)).GetItemsByOrderId(db, orderId, shopID);
            }
            else
            {
                throw new Exception("SHOPID IS NULL");
            }
        }
    }
}
