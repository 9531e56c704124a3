/*
 * Reads the sTypeId and sid request parameters on each load into public fields that the page can
 * use when it renders. It does no validation, so missing values pass through as whatever
 * WebHelper.GetRequestParam returns.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.UI.Utils;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace RALDALIN.Client.UI.UI.Stock
{
    public class SetSTypeDefaultStorage : BasePage
    {
        public string STypeId;
        public string sid;
        protected void Page_Load(object sender, EventArgs e)
        {
            STypeId =  WebHelper.GetRequestParam("sTypeId");
            sid =  WebHelper.GetRequestParam("sid");
        }
    }
}
