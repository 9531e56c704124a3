namespace RALDALIN.Client.UI.UI.Customer
{
    public partial class UploadCustomerType
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
