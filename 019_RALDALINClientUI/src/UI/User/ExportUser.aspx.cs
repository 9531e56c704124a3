/*
 * Code-behind for a page that derives directly from System.Web.UI.Page rather than BasePage, with
 * an empty load handler.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.UI.UI.User
{
    public partial class ExportUser : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
