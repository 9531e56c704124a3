/*
 * Reads the ERP employee ID, number, name and setting type from the request into public fields
 * when the page loads.
 */
using System;
using System.Web;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.UI.UI.Employee
{
    public partial class SetEcShopSalesMan : BasePage
    {
        public string ErpEtypeID;
        public string ErpEtypeNo;
        public string ErpEtypeName; 
        public string setType;
        protected void Page_Load(object sender, EventArgs e)
        {
            // For IsQP logins, the employee ID is read from the ERPType parameter instead of
            // ErpEtypeID.
            ErpEtypeID = RALDALIN.Client.UI.Utils.LoginUser.IsQP()? WebHelper.GetRequestParam("ERPType"): WebHelper.GetRequestParam("ErpEtypeID");
            ErpEtypeNo = WebHelper.GetRequestParam("ErpEtypeNo");
            ErpEtypeName = WebHelper.GetRequestParam("ErpEtypeName");
            setType = WebHelper.GetRequestParam("Type");
        }
    }
}
