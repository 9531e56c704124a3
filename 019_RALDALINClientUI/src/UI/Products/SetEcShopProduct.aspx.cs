/*
 * Reads the product-binding request parameters into public fields that the page markup uses. No
 * other work is done on load.
 */
using RALDALIN.Client.Infrastructure;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SyncObject = RALDALIN.Client.Model;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.UI.UI.Products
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
            // For a QP login this field is filled from the ERPType parameter instead of
            // ErpProductID. The same field therefore carries a different parameter depending on
            // the login type, so code reading ErpProductID must allow for both.
            ErpProductID = LoginUser.IsQP() ? WebHelper.GetRequestParam("ERPType"):WebHelper.GetRequestParam("ErpProductID");
            ErpProductNo = WebHelper.GetRequestParam("ErpProductNo");
            ErpProductName = WebHelper.GetRequestParam("ErpProductName");
            OldEcShopSkuID = WebHelper.GetRequestParam("OldEcShopSkuID");
            Type = WebHelper.GetRequestParam("Type");
        }
    }
}
