/*
 * Code-behind on BasePage with an empty load handler; it only declares a noneSync control field.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using RALDALIN.Client.UI.Utils;

namespace RALDALIN.Client.UI.UI.Products
{
    public partial class ProductCan : BasePage
    {
        protected master.noneSync noneSync;
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
