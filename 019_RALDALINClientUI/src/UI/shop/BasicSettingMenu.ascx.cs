/*
 * User control code-behind whose load handler does nothing.
 */
using System;


namespace RALDALIN.Client.UI.UI.shop
{
    public partial class BasicSettingMenu : System.Web.UI.UserControl
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }

    }
}
