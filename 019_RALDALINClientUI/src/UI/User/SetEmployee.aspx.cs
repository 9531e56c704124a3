/*
 * Page code-behind whose load handler is empty; it adds nothing to BasePage.
 */
using System;
using RALDALIN.Client.UI.Utils;

namespace RALDALIN.Client.UI.UI.User
{
    public partial class SetEmployee : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
