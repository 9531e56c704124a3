/*
 * Turns the result of ProductHelper.GetAutoEcShopProduct for the current Raldalin configuration
 * into JSON on every page load. The result goes in the public json field for the markup, and that
 * field stays an empty string until Page_Load runs.
 */
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.UI.UI.master;
using RALDALIN.Client.UI.Utils;
using System;
using System.Web.UI;
using SyncObject = RALDALIN.Client.Model;
namespace RALDALIN.Client.UI.UI.Products
{
    public class SetAutoEcShopProduct : BasePage
    {
        public string json = "";
        protected void Page_Load(object sender, EventArgs e)
        {
            var res = ProductHelper.GetAutoEcShopProduct(this.GetRaldalinConfig());
            json = res.GetJsonByObj(); ;
        }
    }
}
