/*
 * Page_Load is empty, so this page does no server-side work of its own on load.
 */
using RALDALIN.Client.UI.UI.master;
using RALDALIN.Client.UI.Utils;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace RALDALIN.Client.UI.UI.Products
{
    public class StockCan : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            
        }
    }
}
