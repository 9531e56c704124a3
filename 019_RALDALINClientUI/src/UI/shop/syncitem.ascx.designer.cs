namespace RALDALIN.Client.UI.UI.shop
{
    public partial class syncitem
    {
        protected global::System.Web.UI.WebControls.CheckBox isSyncProduct;

        protected global::System.Web.UI.WebControls.CheckBox isSyncUpdateProduct;

        protected global::System.Web.UI.WebControls.CheckBox isSyncDeleteProduct;

        protected global::System.Web.UI.WebControls.CheckBox isSyncProductBasePrice;

        protected global::System.Web.UI.WebControls.CheckBox isSyncProductPrice;

        protected global::System.Web.UI.WebControls.CheckBox isSyncPriceTrace;

        protected global::System.Web.UI.WebControls.CheckBox isSyncStorage;

        protected global::System.Web.UI.WebControls.CheckBox isSyncUpdateStorage;

        protected global::System.Web.UI.WebControls.CheckBox isSyncDeleteStorage;

        protected global::System.Web.UI.WebControls.CheckBox isSyncStock;

        protected global::System.Web.UI.WebControls.CheckBox isSyncCustomer;

        protected global::System.Web.UI.WebControls.CheckBox isSyncUpdateCustomer;

        protected global::System.Web.UI.WebControls.CheckBox isSyncDeleteCustomer;

        protected global::System.Web.UI.WebControls.CheckBox isSyncSupplier;

        protected global::System.Web.UI.WebControls.CheckBox isSyncUpdateSupplier;

        protected global::System.Web.UI.WebControls.CheckBox isSyncDeleteSupplier;

        protected global::System.Web.UI.WebControls.CheckBox isSyncEmployee;

        protected global::System.Web.UI.WebControls.CheckBox isSyncUpdateEmployee;

        protected global::System.Web.UI.WebControls.CheckBox isSyncDeleteEmployee;

        protected global::System.Web.UI.WebControls.CheckBox isSyncOrder;

        protected global::System.Web.UI.WebControls.CheckBox isSyncOrderCallBack;

        protected global::System.Web.UI.WebControls.CheckBox isSyncCancel;

        protected global::System.Web.UI.WebControls.CheckBox isSyncWaveOrder;

        protected global::System.Web.UI.WebControls.CheckBox isSyncReturnedOrder;

        protected global::System.Web.UI.WebControls.CheckBox isSyncReturnedOrderCallBack;

        protected global::System.Web.UI.WebControls.CheckBox isSyncBuy;
    }
}
