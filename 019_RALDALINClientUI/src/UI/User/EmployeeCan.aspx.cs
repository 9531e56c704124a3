/*
 * Code-behind for a page derived from BasePage whose load handler does no work.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace RALDALIN.Client.UI.UI.User
{
    public partial class EmployeeCan : RALDALIN.Client.UI.Utils.BasePage
    {

        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
