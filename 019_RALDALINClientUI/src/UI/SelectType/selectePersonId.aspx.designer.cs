namespace RALDALIN.Client.UI.UI.SelectType
{
    public partial class selectePersonId
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.Repeater Repeater1;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden hidparentid;

        protected global::System.Web.UI.WebControls.Button selectok;

        protected global::System.Web.UI.WebControls.Button goback;
    }
}
