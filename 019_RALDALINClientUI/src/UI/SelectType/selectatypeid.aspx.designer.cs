namespace RALDALIN.Client.UI.UI.SelectType
{
    public partial class selectatypeid
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
