/*
 * Code-behind for the page that lists returned orders which synced successfully. It derives
 * directly from Page, and its empty Page_Load does no work on load.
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
    /// <summary>
    /// 退货单同步成功单号
    /// @date 2015-08-11
    /// </summary>
    public partial class ReturnedOrderSuccessList : System.Web.UI.Page
    {

        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
