/*
 * Page code-behind whose load handler is empty, adding nothing to what BasePage provides.
 */
using System;
using RALDALIN.Client.UI.Utils;

namespace RALDALIN.Client.UI.UI.User
{
    /// <summary>
    /// 价格通知商品跟踪
    /// </summary>
    public partial class unPriceTrace : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
