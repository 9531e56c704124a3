/*
 * Code-behind for the returned-order failure list page. Its Page_Load is empty, so the page runs
 * no server-side logic on load.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.RALDALIN;

namespace RALDALIN.Client.UI.UI.ReturnedOrder
{
    public partial class ReturnedOrderFailList : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
