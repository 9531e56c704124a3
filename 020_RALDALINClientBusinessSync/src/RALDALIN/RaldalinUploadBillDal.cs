/*
 * Forwards upload bill saves, for one bill or a list, to the shop-specific DAL that FactoryQCTDB
 * returns.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    public class RaldalinUploadBillDal
    {
        /// <summary>
        /// 保存QCT上传单据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        public void SaveRaldalinUploadBill(IDataBase db, RaldalinUploadBillModel model)
        {
            // The single-bill overload reads the shop from model.ShopId. The list overload takes
            // shopId separately, so every model in the list goes to the DAL chosen by that one
            // shop id.
            FactoryQCTDB.GetRaldalinUploadBillDal(model.ShopId).SaveRaldalinUploadBill(db, model);
        }

        /// <summary>
        /// 保存QCT上传单据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="models"></param>
        public void SaveRaldalinUploadBill(IDataBase db, int shopId, List<RaldalinUploadBillModel> models)
        {
            FactoryQCTDB.GetRaldalinUploadBillDal(shopId).SaveRaldalinUploadBill(db, models);
        }
    }
}
