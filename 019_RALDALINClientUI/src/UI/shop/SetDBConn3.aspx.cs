/*
 * Checks that the shop named by sid belongs to the logged-in user, in the same way as
 * CreateDBUser. It then sends the user to Selectdb.aspx when that shop has no Web.config under
 * App_Data/User/<sid>/. The db fields and sltType start empty, and bind leaves them unchanged.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.UI.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace RALDALIN.Client.UI.UI.shop
{
    public partial class SetDBConn3 : BasePage
    {
        protected RaldalinUserEcshopResult shopModel;

        protected string dbServer ="";
        protected string dbUser = "";
        protected string dbPsw = "";
        protected string sltType = "";
        protected List<SupportErp> suppport;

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
            // The path is built from the resolved sid. For example, with sid 42 the file looked
            // for is ~/App_Data/User/42/Web.config, mapped to a disk path.
            if (!System.IO.File.Exists(System.Web.HttpContext.Current.Server.MapPath("~/App_Data/User/" + sid.ToString() + "/Web.config"))) {
                Response.Redirect("Selectdb.aspx"); return;
            }
        }
    }
}
