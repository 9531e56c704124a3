namespace RALDALIN.Client.UI.UI.shop.JalveVan
{
    public partial class shortcutImportTPlus
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.CheckBox isSyncProduct;
        protected global::System.Web.UI.WebControls.CheckBox isSyncStorage;
        protected global::System.Web.UI.WebControls.CheckBox isSyncStock;
        protected global::System.Web.UI.WebControls.CheckBox isSyncCustomer;
        protected global::System.Web.UI.WebControls.CheckBox isSyncSupplier;
        protected global::System.Web.UI.WebControls.CheckBox isSyncEmployee;
        protected global::System.Web.UI.WebControls.CheckBox isSyncPriceTrace;
        protected global::System.Web.UI.HtmlControls.HtmlSelect PriceType;
        protected global::System.Web.UI.HtmlControls.HtmlSelect MktPriceType;
        protected global::System.Web.UI.HtmlControls.HtmlSelect CostPriceType;
    }
}
