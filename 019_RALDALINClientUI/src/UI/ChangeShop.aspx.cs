/*
 * Serves the logged-in user's shop list, leaving out shops whose EcshopType is 4 or 5. A normal
 * GET stores the list in the shop field for the page to render. A POST whose mth parameter
 * lowercases to getshoplist gets the same list written back as JSON.
 */
using RALDALIN.SDK;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.UI.Utils;
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.UI.UI
{
    public partial class ChangeShop : BasePage
    {
        protected List<RaldalinUserEcshopResult> shop;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (WebHelper.IsPost)
            {
                if (WebHelper.GetRequestParam("mth").ToLower() == "getshoplist")
                    GetShopList();
            }
            else {
                SetShop();
            }
        }

        private void SetShop() {
            shop = _getEcShopList(LoginUser.getInfo.ID);
        }

        private void GetShopList() {
            WebHelper.ResponseWrite(_getEcShopList(LoginUser.getInfo.ID).GetJsonByObj(), true);
        }

        #region 获取店铺列表
        /// <summary>
        /// Both callers pass the logged-in user's ID here. FindAll then keeps every shop except
        /// types 4 and 5.
        /// </summary>
        private List<RaldalinUserEcshopResult> _getEcShopList(int shopId) {
            return new CoreAPI().GetShopListByUserId(shopId).FindAll(x=>x.EcshopType != 4 && x.EcshopType != 5);
        }
        #endregion
    }
}
