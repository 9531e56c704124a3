/*
 * Prepares the database-selection page. It reads the shop id from the sid parameter and loads any
 * saved dbname, Version and erptype from that shop's Web.config. It then checks that the shop
 * belongs to the user and serialises the filtered list of supported ERPs to JSON for the markup.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.SDK;
using System.IO;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.UI.Utils;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.UI.UI.shop
{
    public partial class Selectdb : BasePage
    {
        protected RaldalinUserEcshopResult shopModel;
        protected List<SupportErp> suppport;
        protected string supportJson;

        protected void Page_Load(object sender, EventArgs e)
        {
            bind();
        }
        private void bind()
        {
            // 获取shopID
            int sid = WebHelper.GetRequestParam("sid").ToInt(LoginUser.getLoginShopId, int.MinValue, int.MaxValue);
            // Saved values are read before the ownership check and stay empty strings when the
            // shop has no Web.config yet.
            getSavecfg(sid);
            CoreAPI RALDALINServiceApi = new CoreAPI();
            shopModel = RALDALINServiceApi.GetUserEcshopByID(sid);
            if (shopModel == null || shopModel.UserID != LoginUser.getInfo.ID)
            {
                WebHelper.ResponseWrite("", true);
            }
            // A new SetShop instance is used only for its getSupportErp filtering.
            suppport = new SetShop().getSupportErp(shopModel.haveYYErp, LoginUser.haveExtrace);
            supportJson = suppport.GetJsonByObj();
        }
    
        protected string sltdb = "";
        protected string slttype = "";
        protected string sltVersion = "";
        private void getSavecfg(int sid)
        {
            string webConfigPath = HttpContext.Current.Server.MapPath("~/App_Data/User/" + sid.ToString() + "/Web.config");
            if (!File.Exists(webConfigPath))
                return;
            sltdb = WebConfigHelper.GetAppSetting(webConfigPath, "dbname");
            sltVersion = WebConfigHelper.GetAppSetting(webConfigPath, "Version");
            slttype = WebConfigHelper.GetAppSetting(webConfigPath, "erptype");
        }

        
    }
}
