/*
 * A BasePage code-behind whose Page_Load has no statements, so any work done on load for this page
 * happens outside this class. It declares no fields or other members.
 */
using RALDALIN.Client.Business.Sync.ERP;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.ERP.Version.FZ.S_II_topPlus88;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.UI.Utils;
using System;

namespace RALDALIN.Client.UI.UI.Products
{
    public partial class SelectErpProduct : BasePage
    {

        protected void Page_Load(object sender, EventArgs e)
        {
           
        }

    }
}
