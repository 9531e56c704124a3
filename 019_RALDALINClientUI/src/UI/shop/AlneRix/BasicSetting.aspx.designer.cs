namespace RALDALIN.Client.UI.UI.shop.AlneRix
{
    public partial class BasicSetting
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden IsDtypeHidden;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden IsStypeHidden;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden IsPriceHidden;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden IsMktPriceHidden;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden IsCostPriceHidden;
        protected global::System.Web.UI.HtmlControls.HtmlInputText btypeid;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden hidbtypeid;
        protected global::System.Web.UI.HtmlControls.HtmlInputText etypeid;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden hidetypeid;
        protected global::System.Web.UI.HtmlControls.HtmlInputText stypeid;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden hidstypeid;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden hidstype;
        protected global::System.Web.UI.HtmlControls.HtmlInputText ktypeid;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden hidktypeid;
        protected global::System.Web.UI.HtmlControls.HtmlInputText dtypeid;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden hiddtypeid;
        protected global::System.Web.UI.WebControls.CheckBox isSyncDly;
        protected global::System.Web.UI.HtmlControls.HtmlInputText ptypeid;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden hidptypeid;
        protected global::System.Web.UI.HtmlControls.HtmlSelect PriceType;
        protected global::System.Web.UI.HtmlControls.HtmlSelect MktPriceType;
        protected global::System.Web.UI.HtmlControls.HtmlSelect CostPriceType;
        protected global::RALDALIN.Client.UI.UI.shop.AlneRix.syncitem csyncitem;
    }
}
