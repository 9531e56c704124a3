/*
 * Index page for this shop type that reuses the general index page but replaces its load step.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.UI.Utils;
namespace RALDALIN.Client.UI.UI.shop.AlneRix
{
    public partial class index : RALDALIN.Client.UI.UI.index
    {
        protected override void Page_Load(object sender, EventArgs e)
        {
            // Only bindInfo runs; the base Page_Load is not called.
            bindInfo();
        }
    }
}
