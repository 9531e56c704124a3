/*
 * Reads the product-binding request parameters into public fields for the markup. Unlike the
 * Products version, ErpProductID always comes from the ErpProductID parameter, whatever the login
 * type.
 */
using RALDALIN.Client.Infrastructure;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SyncObject = RALDALIN.Client.Model;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.UI.UI.ProductsFz
{
    public class SetEcShopProduct : BasePage
    {
        public string ErpProductID;
        public string ErpProductNo;
        public string ErpProductName;
        public string Type;
        public string OldEcShopSkuID;
        protected void Page_Load(object sender, EventArgs e)
        {
            ErpProductID = WebHelper.GetRequestParam("ErpProductID");
            ErpProductNo = WebHelper.GetRequestParam("ErpProductNo");
            ErpProductName = WebHelper.GetRequestParam("ErpProductName");
            OldEcShopSkuID = WebHelper.GetRequestParam("OldEcShopSkuID");
            Type = WebHelper.GetRequestParam("Type");
        }
    }
}
