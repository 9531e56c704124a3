/*
 * Loads the saved connection and upload settings so the settings page can show them. Page_Load
 * reads the configuration once, finds each entry in ExtInfo by converting its KeyWord to
 * EnumIdentification, and copies the values into protected fields. Nothing is written back here.
 */
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.UI.UI;
using RALDALIN.Client.UI.Utils;
using RALDALIN.SDK;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace RALDALIN.Client.UI.Upload.SELDAZO
{
    public partial class SELDAZOBasicSetting : BasePage
    {
        /// <summary>
        /// The five connection values stay null when the configuration, its ExtInfo or the matching
        /// entry is missing.
        /// </summary>
        protected string ApiUrl;
        protected string AppId;
        protected string AppSecret;
        protected string Consignor_Id;
        protected string Storage_Id;
        /// <summary>
        /// Both upload flags start false and keep that value when their entry cannot be found.
        /// </summary>
        protected bool isUploadSaleBill = false;
        protected bool isUploadBuyBill = false;
        /// <summary>
        /// The bill type values are kept as raw strings, with no parsing.
        /// </summary>
        protected string UploadBuyBillType;
        protected string UploadSaleBillType;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected void Page_Load(object sender, EventArgs e)
        {
            var config = GetRaldalinConfig()?.ExtInfo;
            ApiUrl = config?.Find(i => i.KeyWord.ToEnum<EnumIdentification>(default(EnumIdentification)) == EnumIdentification.API_URL)?.KeyValue;
            AppId = config?.Find(i => i.KeyWord.ToEnum<EnumIdentification>(default(EnumIdentification)) == EnumIdentification.APP_ID)?.KeyValue;
            AppSecret = config?.Find(i => i.KeyWord.ToEnum<EnumIdentification>(default(EnumIdentification)) == EnumIdentification.SECRET_ID)?.KeyValue;
            Consignor_Id = config?.Find(i => i.KeyWord.ToEnum<EnumIdentification>(default(EnumIdentification)) == EnumIdentification.CONSIGNOR_ID)?.KeyValue;
            Storage_Id = config?.Find(i => i.KeyWord.ToEnum<EnumIdentification>(default(EnumIdentification)) == EnumIdentification.STORAGE_ID)?.KeyValue;
            // When the entry is missing, the ?. chain gives null and ?? false supplies the result.
            // A found entry has its KeyValue converted by ToBool.
            this.isUploadSaleBill = config?.Find(i => i.KeyWord.ToEnum<EnumIdentification>(default(EnumIdentification)) == EnumIdentification.IS_UPLOAD_SALE_BILL)?.KeyValue.ToBool() ?? false;
            this.isUploadBuyBill = config?.Find(i => i.KeyWord.ToEnum<EnumIdentification>(default(EnumIdentification)) == EnumIdentification.IS_UPLOAD_BUY_BILL)?.KeyValue.ToBool() ?? false;
            UploadBuyBillType = config?.Find(i => i.KeyWord.ToEnum<EnumIdentification>(default(EnumIdentification)) == EnumIdentification.UPLOAD_BUY_BILL_TYPE)?.KeyValue;
            UploadSaleBillType = config?.Find(i => i.KeyWord.ToEnum<EnumIdentification>(default(EnumIdentification)) == EnumIdentification.UPLOAD_SALE_BILL_TYPE)?.KeyValue;

        }
    }
}
