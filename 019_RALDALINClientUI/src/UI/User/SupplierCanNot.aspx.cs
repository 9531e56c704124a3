/*
 * Page code-behind with an empty load handler that adds only a noneSync field to BasePage.
 */
using System;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.UI.UI.master;

namespace RALDALIN.Client.UI.UI.User
{
    public partial class SupplierCanNot : BasePage
    {
        protected noneSync noneSync;
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
