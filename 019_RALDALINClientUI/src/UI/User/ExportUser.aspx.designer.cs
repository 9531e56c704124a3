namespace RALDALIN.Client.UI.UI.User
{
    public partial class ExportUser
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
