/*
 * Customer page built on BaseCustomerPage; its load handler only copies the returnUrl request
 * parameter into a protected field the page markup can read.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.UI.Customer
{
    public partial class wlz : BaseCustomerPage
    {
        protected string returnUrl = "";
        protected void Page_Load(object sender, EventArgs e)
        {
            returnUrl = WebHelper.GetRequestParam("returnUrl");
        }
    }
}
