/*
 * Reads four product-binding request parameters into public fields for the markup. Unlike the
 * Products version there is no OldEcShopSkuID field and no QP switch, so ErpProductID always comes
 * from its own parameter.
 */
using RALDALIN.Client.Infrastructure;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SyncObject = RALDALIN.Client.Model;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.UI.UI.ProductsSP
{
    public class SetEcShopProduct : BasePage
    {
        public string ErpProductID;
        public string ErpProductNo;
        public string ErpProductName;
        public string Type;
        protected void Page_Load(object sender, EventArgs e)
        {
            ErpProductID = WebHelper.GetRequestParam("ErpProductID");
            ErpProductNo = WebHelper.GetRequestParam("ErpProductNo");
            ErpProductName = WebHelper.GetRequestParam("ErpProductName");
            Type = WebHelper.GetRequestParam("Type");
      }
    }
}
