/*
 * Page code behind for the product list import page. The "b" query value picks the import mode: 0
 * whitelist, 1 blacklist, 2 share category. Any other value ends the response with an error. It
 * then loads the shop's stored share rules into a public field, so the page markup can show the
 * current settings.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.ErpProductShare;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.UI.API;
using System;

namespace RALDALIN.Client.UI.UI.ProductShare
{
    public partial class ProductShareSetting : BasePage
    {
        public string curShopName;
        /// <summary>
        /// Import mode from the "b" query value, always 0, 1 or 2 once the page goes on rendering.
        /// </summary>
        public int isIncludeReverse;
        public string importType;

        /// <summary>
        /// Never null after Page_Load. A missing config yields a new empty rules object.
        /// </summary>
        public ErpShareProductRulesNew erpShareProductRulesNew;
        protected void Page_Load(object sender, EventArgs e)
        {
            curShopName = LoginUser.GetLoginShop.EcshopName;
            // A missing "b" value falls back to 0, which is whitelist mode.
            isIncludeReverse = Request.QueryString["b"].ToInt32IfNull(0);
            if (isIncludeReverse != 0 && isIncludeReverse != 1 && isIncludeReverse != 2)
            {
                Response.Clear();
                Response.Write("参数非法");
                // Response.End stops the request, so the switch and rule loading below never run
                // for an invalid mode.
                Response.End();
            }

            switch (isIncludeReverse)
            {
                case 0:
                    importType = "白名单导入";
                    break;
                case 1:
                    importType = "黑名单导入";
                    break;
                case 2:
                    importType = "分享品类导入";
                    break;
                default:
                    break;
            }
            //加载规则
            var db = DataBaseHelper.GetDB(LoginUser.GetLoginShop.ID.ToString());
            RaldalinDal raldalinDal = new RaldalinDal();
            // The literal key matches the name of the enum member that Ajax uses to read and save
            // this config.
            var configInfo = raldalinDal.GetRaldalinExtConfig(db, LoginUser.GetLoginShop.ID, "ShareProductsConfig");
            if (configInfo == null)
            {
                erpShareProductRulesNew = new ErpShareProductRulesNew();
                return;
            }
            // A blank stored value is read as "{}", giving default rules instead of a failed
            // parse.
            erpShareProductRulesNew = (configInfo.KeyValue.IsNullOrWhiteSpace() ? "{}" : configInfo.KeyValue).ParseFormJson<ErpShareProductRulesNew>();

        }
    }
}
