/*
 * Page code-behind with an empty load handler that adds only a noneSync field to what BasePage
 * provides.
 */
using System;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.UI.UI.master;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.UI.UI.User
{
    public partial class SupplierCan : BasePage
    {
        protected noneSync noneSync;
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
