/*
 * Saves and deletes customer scope log rows through the implementation that FactoryQCTDB returns
 * for the shop.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    public class RaldalinCustomerScopeLogDal
    {
        /// <summary>
        /// Forwards to SaveCustomerScopeLog, with model.ShopId choosing the implementation.
        /// </summary>
        public bool SaveProductCustomFieldLog(IDataBase db, RaldalinCustomerScopeLog model)
        {
            return FactoryQCTDB.GetRaldalinCustomerScopeLogDal(model.ShopId).SaveCustomerScopeLog(db, model);
        }

        public bool DeleteCustomerScopeLog(IDataBase db, int shopId, int? syncState = null)
        {
            // A null syncState is forwarded as null.
            return FactoryQCTDB.GetRaldalinCustomerScopeLogDal(shopId).DeleteCustomerScopeLog(db, shopId, syncState);

        }
    }
}
