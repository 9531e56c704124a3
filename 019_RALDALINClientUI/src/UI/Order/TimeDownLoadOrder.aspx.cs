/*
 * Code-behind on BasePage for a time-range order download page. Page_Load and btnnext_ServerClick
 * hold no statements, so the page adds no server logic of its own.
 */
using System;
using System.Web;
using RALDALIN.SDK;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.UI.Utils;

namespace RALDALIN.Client.UI.UI.Order
{
    public partial class TimeDownLoadOrder : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }

        protected void btnnext_ServerClick(object sender, EventArgs e)
        {
            
        }
    }
}
