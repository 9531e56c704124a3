/*
 * Serialises the logged-in user's shops from CoreAPI to JSON for the shop list page.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.UI.Utils;
using RALDALIN.SDK;
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace RALDALIN.Client.UI.UI.shop
{
    public partial class list : BasePage
    {
        protected string shoplist;

        protected void Page_Load(object sender, EventArgs e)
        {
            bindData();
        }
        private void bindData()
        {
            CoreAPI coreAPI = new CoreAPI();
            // Shops with EcshopType 5 are left out, and each remaining shop keeps only ShopID,
            // ShopName and ShopUrl.
            shoplist = coreAPI.GetShopListByUserId(LoginUser.getInfo.ID).Where(q => q.EcshopType != 5).Select(q => new { ShopID = q.ID, ShopName = q.EcshopName, ShopUrl = q.EcshopUrl }).GetJsonByObj();
        }
    }
}
