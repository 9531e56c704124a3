/*
 * Code-behind for a page derived from BasePage; its Page_Load handler is empty, so loading adds
 * nothing beyond what the base class does.
 */
namespace RALDALIN.Client.UI.UI.ABill
{
    using RALDALIN.Client.Business.Sync;
    using RALDALIN.Client.Business.Sync.MyDBHelper;
    using System;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    public partial class FailList : RALDALIN.Client.UI.Utils.BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
          
        }
    }
}
