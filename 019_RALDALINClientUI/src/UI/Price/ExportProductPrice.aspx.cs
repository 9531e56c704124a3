/*
 * A page holding a single server form whose load handler is empty, so loading it runs no
 * code-behind logic.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace RALDALIN.Client.UI.UI.Price
{
    public partial class ExportProductPrice : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
