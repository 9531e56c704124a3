/*
 * User control whose Page_Load holds no code, adding nothing beyond the UserControl base class.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace RALDALIN.Client.UI.UI.master
{
    public partial class noneSync : System.Web.UI.UserControl
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }

    }
}
