/*
 * An ASP.NET page whose load handler is empty, so any behaviour it has comes from BasePage or its
 * markup.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using RALDALIN.Client.UI.Utils;
using System.ServiceProcess;

namespace RALDALIN.Client.UI.UI.ReturnedOrder
{
    public class TimeDownLoad : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
