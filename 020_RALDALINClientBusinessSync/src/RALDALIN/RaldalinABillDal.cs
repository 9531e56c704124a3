/*
 * Routes bill operations to the shop's bill data-access object from FactoryQCTDB. Most shop ids
 * are given directly, but Add takes the shop id from the model it stores.
 */
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    public class RaldalinABillDal
    {
        public int Add(IDataBase db, RaldalinNewABill model)
        {
            return FactoryQCTDB.GetRaldalinABillDal(model.shopID).Add(db, model);
        }

        public int Count(IDataBase db, int shopID, string orderId)
        {
            return FactoryQCTDB.GetRaldalinABillDal(shopID).Count(db, shopID, orderId);
        }

        public bool existsByBizBillNo(IDataBase db, int shopId, string bizBillNo)
        {
            // Builds a probe model that carries only the shop id and business bill number, because
            // the backend existence check takes a model instead of separate keys.
            RaldalinNewABill model = new RaldalinNewABill
            {
                shopID = shopId,
                bizBillNo = bizBillNo
            };
            return FactoryQCTDB.GetRaldalinABillDal(shopId).existsByBizBillNo(db, model);
        }

        /// <summary>
        /// ErpPayNo defaults to an empty string, so callers that lack an ERP pay number can omit
        /// it.
        /// </summary>
        public bool addRelation(IDataBase db, int shopId,PayListItemResult index,string ErpPayNo="")
        {
            return FactoryQCTDB.GetRaldalinABillDal(shopId).addRelation(db, shopId, index, ErpPayNo);
        }
    }
}
