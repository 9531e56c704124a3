using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace RALDALIN.Client.UI.UI.shop
{
    public partial class BasicSettingS3New
    {
        protected HtmlForm form1;
        protected HtmlInputHidden IsDtypeHidden;
        protected HtmlInputHidden IsStypeHidden;
        protected HtmlInputHidden IsPriceHidden;
        protected HtmlInputHidden IsMktPriceHidden;
        protected HtmlInputHidden IsCostPriceHidden;
        protected HtmlInputText btypeid;
        protected HtmlInputHidden hidbtypeid;
        protected HtmlInputText etypeid;
        protected HtmlInputHidden hidetypeid;
        protected HtmlInputText stypeid;
        protected HtmlInputHidden hidstypeid;
        protected HtmlInputHidden hidstype;
        protected HtmlInputText ktypeid;
        protected HtmlInputHidden hidktypeid;
        protected HtmlInputText dtypeid;
        protected HtmlInputHidden hiddtypeid;
        protected HtmlInputText ETypeName;
        protected HtmlInputHidden hiddenETypeId;
        protected CheckBox isSyncDly;
        protected HtmlInputText ptypeid;
        protected HtmlInputHidden hidptypeid;
        protected HtmlGenericControl lable_OrderTaxType;
        protected HtmlSelect PriceType;
        protected HtmlSelect MktPriceType;
        protected HtmlSelect CostPriceType;
    }
}
