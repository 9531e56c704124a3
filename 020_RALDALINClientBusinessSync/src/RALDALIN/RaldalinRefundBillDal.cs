/*
 * Forwards refund bill storage to the shop's data-access object from FactoryQCTDB. Add takes the
 * shop from model.ShopId, Count counts records by shop and order id, and addRelation records a
 * refund order index with an ERP pay number that defaults to empty.
 */
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
  public class RaldalinRefundBillDal
    {
      public int Add(IDataBase db,RaldalinRefundBill model)
      {
          // model must be non-null, because its ShopId selects the data-access object.
          return FactoryQCTDB.GetRaldalinRefundBillDal(model.ShopId).Add(db, model);
      }

      public int Count(IDataBase db, int shopID, string orderId)
      {
          return FactoryQCTDB.GetRaldalinRefundBillDal(shopID).Count(db,shopID, orderId);
      }

    
      public bool addRelation(IDataBase db, int shopId, RefundOrderIndex index, string ErpPayNo = "")
      {
          return FactoryQCTDB.GetRaldalinRefundBillDal(shopId).addRelation(db, shopId, index, ErpPayNo);
      }
    }
}
