/*
 * Exposes one handler that parses the "data" parameter into a PtypePriceQueryParam, ties it to the
 * current shop, and returns that shop's price service result unchanged.
 */
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.UI.API
{
    /// <summary>
    /// 查询相关价格信息接口
    /// </summary>
    public class Price : APIBase
    {
        #region 价格类

        /// <summary>
        /// 查询商品价格信息
        /// </summary>
        /// <returns></returns>
        public object GetPtypePrice()
        {
            var data = WebHelper.GetRequestParam("data");
            var param = data.ParseFormJson<PtypePriceQueryParam>();
            if (param == null)
            {
                throw new ApiException(3000001, "请传入data参数信息");
            }
            var db = DataBaseHelper.GetDB(shop.ID.ToString());

            // Any shopId carried in the request is overwritten with the current shop's ID, so the
            // price query always runs against the same shop as the database opened above.
            param.shopId = shop.ID;
            var result = SyncFactory.GetPrice(shop.ID.ToString()).GetPtypePrice(db, param);
            return result;
        }
        #endregion
    }
}
