/*
 * Code-behind for a page built on BasePage; its empty load handler does nothing on request.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace RALDALIN.Client.UI.UI.Price
{
    public partial class SetPreSalePrice : RALDALIN.Client.UI.Utils.BasePage
    {

        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
