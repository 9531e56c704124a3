/*
 * Page code-behind whose load handler does nothing beyond what BasePage provides.
 */
using System;
using System.Web;
using RALDALIN.Client.UI.Utils;

namespace RALDALIN.Client.UI.UI.Employee
{
    public partial class SetSalesman : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }

      
    }
}
