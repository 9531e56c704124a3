/*
 * Copies four ERP price parameters from the request into public fields on every load, where the
 * page can read them; nothing is validated or saved.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Model;
using RALDALIN.SDK;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.UI.UI.Products
{
    public partial class SetEcShopPrice : BasePage
    {
        public string ErpPriceID;
        public string ErpPriceCode;
        public string ErpPriceOldName;
        public string ErpPriceNewName;
        protected void Page_Load(object sender, EventArgs e)
        {
            // Each field is overwritten on every request, including postbacks; a missing parameter
            // yields whatever GetRequestParam returns for it.
            ErpPriceID = WebHelper.GetRequestParam("ErpPriceID");
            ErpPriceCode = WebHelper.GetRequestParam("ErpPriceCode");
            ErpPriceOldName = WebHelper.GetRequestParam("ErpPriceOldName");
            ErpPriceNewName = WebHelper.GetRequestParam("ErpPriceNewName");
        }
    }
}
