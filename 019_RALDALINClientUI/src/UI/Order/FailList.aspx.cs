/*
 * Order-list page code-behind on BasePage; its Page_Load holds no code.
 */
using RALDALIN.Client.UI.Utils;
using System;
using System.Web;

namespace RALDALIN.Client.UI.UI.Order
{
    public partial class FailList : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
