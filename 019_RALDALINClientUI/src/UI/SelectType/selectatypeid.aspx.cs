/*
 * Backs the selectatypeid page with an empty Page_Load, so the class adds no server-side work
 * beyond what BasePage provides.
 */
using System;
using System.Web;
using System.Web.UI;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.UI.Utils;
using RALDALIN.SDK;

namespace RALDALIN.Client.UI.UI.SelectType
{
    public partial class selectatypeid : BasePage
    {
        /// <summary>
        /// Nothing runs here on first load or on postback.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
