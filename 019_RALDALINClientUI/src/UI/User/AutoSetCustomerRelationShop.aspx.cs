/*
 * Code-behind for a Web Forms page derived from BasePage. It holds a protected json string,
 * initially empty, that the page markup can read. Its load handler does no work on either a GET or
 * a POST.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.UI.UI.User
{
    public partial class AutoSetCustomerRelationShop : BasePage
    {
        protected string json = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            if (WebHelper.IsPost)
            {
            }
        }
    }
}
