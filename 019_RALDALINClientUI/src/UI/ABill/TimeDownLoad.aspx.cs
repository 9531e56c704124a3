/*
 * Code-behind for a page derived from BasePage; Page_Load is empty, so server-side work on load
 * comes only from the base class.
 */
namespace RALDALIN.Client.UI.UI.ABill
{
    using RALDALIN.Client.Infrastructure;
    using RALDALIN.Client.Infrastructure.Extension;
    using RALDALIN.Client.Model;
    using RALDALIN.Client.UI.Utils;
    using System;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    public partial class TimeDownLoad:BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
           
        }
    }
}
