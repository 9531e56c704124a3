/*
 * A BasePage code-behind with an empty Page_Load that only declares form1, so any work for this
 * page happens outside this class.
 */
using System;
using System.Web.UI.HtmlControls;
using RALDALIN.Client.Business.Sync.ERP;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.UI.UI.Products
{
    public partial class SetProductRelation : BasePage
    {
        protected HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {
            
        }
    }
}
