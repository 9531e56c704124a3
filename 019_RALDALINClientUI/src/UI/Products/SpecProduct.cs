/*
 * Sets isCfg for the page when the ERP price-type map from GetPriceTypeTest contains both the
 * configured price type and market price type as keys.
 */
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Business.Sync.ERP.Version;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace RALDALIN.Client.UI.UI.Products {
    public class SpecProduct : BasePage {
        protected bool isCfg = false;
        protected void Page_Load(object sender, EventArgs e) {
            var configArray = SyncFactory.GetProduct(LoginUser.getLoginShopId.ToString()).GetPriceTypeTest();
            isCfg = configArray.ContainsKey(raldalinConfig.PriceType) && configArray.ContainsKey(raldalinConfig.MktPriceType);
        }
    }
}
