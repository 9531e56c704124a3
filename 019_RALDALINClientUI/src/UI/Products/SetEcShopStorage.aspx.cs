/*
 * Reads the storage-binding request parameters into public fields for the page markup, with no
 * other processing on load.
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
    public class SetEcShopStorage : BasePage
    {
        public string ErpStorageID;
        public string ErpStorageNo;
        public string ErpStorageName;
        public string Type;
        protected void Page_Load(object sender, EventArgs e)
        {
            // A QP login fills ErpStorageID from the ERPType parameter rather than ErpStorageID.
            // Consumers of this field see a different value depending on the login type.
            ErpStorageID = LoginUser.IsQP() ? WebHelper.GetRequestParam("ERPType"):WebHelper.GetRequestParam("ErpStorageID");
            ErpStorageNo = WebHelper.GetRequestParam("ErpStorageNo");
            ErpStorageName = WebHelper.GetRequestParam("ErpStorageName");
            Type = WebHelper.GetRequestParam("Type");
        }
    }
}
