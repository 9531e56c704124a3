/*
 * Code-behind that derives straight from System.Web.UI.Page, not BasePage; its load handler is
 * empty and it only declares form1.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace RALDALIN.Client.UI.UI.Products
{
    public partial class ExportProducts : System.Web.UI.Page
    {
        protected HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {
            
        }
    }
}
