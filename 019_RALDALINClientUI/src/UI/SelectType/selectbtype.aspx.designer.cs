namespace RALDALIN.Client.UI.UI.SelectType
{
    public partial class selectbtype
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.Repeater Repeater1;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden hidparentid;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden showElementId;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden valElementId;

        protected global::System.Web.UI.WebControls.Button selectok;

        protected global::System.Web.UI.WebControls.Button goback;

        protected global::System.Web.UI.WebControls.Button nextlayer;
    }
}
