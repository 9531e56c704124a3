namespace RALDALIN.Client.UI.UI.User
{
    public partial class AutoSetCustomerRelationShop
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
