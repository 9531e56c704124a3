/*
 * Code-behind for a page derived from BasePage. On each load it reads three comma-separated lists
 * of ERP unit IDs, numbers and names from the request and stores them in public fields that the
 * page markup can read.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.UI.UI.User
{
    public partial class SetAutoEcShopCustomer : RALDALIN.Client.UI.Utils.BasePage
    {
        public string ErpBtypeIDs;
        public string ErpBtypeNos;
        public string ErpBtypeNames;
        protected void Page_Load(object sender, EventArgs e)
        {
            // TrimEnd removes every trailing comma, so "1,2,3," becomes "1,2,3" and ",," becomes
            // empty; commas inside the list are kept.
            ErpBtypeIDs = WebHelper.GetRequestParam("ErpBtypeIDs").TrimEnd(',');
            ErpBtypeNos = WebHelper.GetRequestParam("ErpBtypeNos").TrimEnd(',');
            ErpBtypeNames = WebHelper.GetRequestParam("ErpBtypeNames").TrimEnd(',');
        }
    }
}
