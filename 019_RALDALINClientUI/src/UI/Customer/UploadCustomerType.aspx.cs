/*
 * Customer-type upload page code-behind, inheriting BasePage, with an empty Page_Load handler.
 */
namespace RALDALIN.Client.UI.UI.Customer
{
    using RALDALIN.Client.UI.Utils;
    using System;

    public partial class UploadCustomerType : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
