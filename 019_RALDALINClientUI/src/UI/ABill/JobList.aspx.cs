/*
 * Code-behind for a BasePage-derived page whose Page_Load does nothing on load.
 */
namespace RALDALIN.Client.UI.UI.ABill
{
    using System;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    public partial class JobList : RALDALIN.Client.UI.Utils.BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
           
        }
    }
}
