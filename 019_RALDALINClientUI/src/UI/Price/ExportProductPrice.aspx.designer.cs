namespace RALDALIN.Client.UI.UI.Price
{
    public partial class ExportProductPrice
    {
        /// <summary>
        /// form1 控件
        /// </summary>
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
