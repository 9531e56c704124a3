/*
 * Loads the shop record for the sid request parameter, with the logged-in shop id passed to ToInt
 * as the fallback. If no record comes back, or the record belongs to a different user than the one
 * logged in, an empty response is written.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.UI.Utils;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace RALDALIN.Client.UI.UI.shop
{
    public partial class CreateDBUser : BasePage
    {
        protected RaldalinUserEcshopResult shopModel;

        protected void Page_Load(object sender, EventArgs e)
        {
            bind();
        }

        private void bind()
        {
            int sid = WebHelper.GetRequestParam("sid").ToInt(LoginUser.getLoginShopId);
            RALDALIN.SDK.CoreAPI API = new RALDALIN.SDK.CoreAPI();
            shopModel = API.GetUserEcshopByID(sid);
            if (shopModel == null || shopModel.UserID != LoginUser.getInfo.ID)
            {
                WebHelper.ResponseWrite("", true);
            }
        }
    }
}
