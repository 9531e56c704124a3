/*
 * On every load, fetches the price-type dictionary for the logged-in shop and records whether both
 * price types named in the shop configuration are keys in it.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.ERP;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Infrastructure.Extension;
using System.Runtime.Remoting.Contexts;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.UI.UI.Products
{
    public partial class AnalysisSpecList : RALDALIN.Client.UI.Utils.BasePage
    {
        protected bool isCfg;
        protected void Page_Load(object sender, EventArgs e) 
        {
            Dictionary<int, string> dics = SyncFactory.GetProduct(LoginUser.getLoginShopId.ToString()).GetPriceTypeTest();
            // Both keys must be present: if either PriceType or MktPriceType is missing from the
            // dictionary, isCfg stays false.
            isCfg = dics.ContainsKey(this.raldalinConfig.PriceType) && dics.ContainsKey(this.raldalinConfig.MktPriceType);
        }
    }
}
