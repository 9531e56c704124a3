/*
 * Code-behind for the initial-data page; its load handler is empty, so the class adds nothing
 * beyond what BasePage provides.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.Log;

namespace RALDALIN.Client.UI.UI.shop
{
    public partial class InitialData : BasePage
    {
        /// <summary>
        /// No server-side work runs on load for this page.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
