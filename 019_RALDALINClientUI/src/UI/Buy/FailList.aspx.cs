/*
 * Code-behind of the buy fail-list page: a BasePage subclass whose Page_Load is empty.
 */
namespace RALDALIN.Client.UI.UI.Buy
{
    using RALDALIN.Client.UI.Utils;
    using System;

    public partial class FailList : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
