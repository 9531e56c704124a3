/*
 * Routes product custom field log operations to the data-access object that FactoryQCTDB returns
 * for a shop, and passes the caller's db through unchanged. Save takes the shop from model.ShopId,
 * while delete and lookup take it as an argument, so ShopId must be set on the model before
 * saving.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    /// <summary>
    /// 记录自定义商品
    /// </summary>
    public class RaldalinProductCustomFieldLogDal
    {
        /// <summary>
        /// 添加自定义商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool SaveProductCustomFieldLog(IDataBase db, RaldalinProductCustomFieldLog model)
        {
            return FactoryQCTDB.GetRaldalinProductCustomFieldLogDal(model.ShopId).SaveProductCustomFieldLog(db, model);
        }
        /// <summary>
        /// 根据店铺删除自定义商品日志
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="syncState"></param>
        /// <returns></returns>
        public bool DeleteProductCustomFieldLog(IDataBase db, int shopId, int? syncState = null)
        {
            // A null syncState is passed on as is; the shop's DAL decides how the value narrows
            // the delete.
            return FactoryQCTDB.GetRaldalinProductCustomFieldLogDal(shopId).DeleteProductCustomFieldLog(db, shopId, syncState);
        }

        public RaldalinProductCustomFieldLog GetIdByErpProductId(IDataBase db, int shopId, string erpProductId)
        {
            return FactoryQCTDB.GetRaldalinProductCustomFieldLogDal(shopId).GetIdByErpProductId(db, shopId, erpProductId);
        }
    }
}
