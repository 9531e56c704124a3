/*
 * Determines whether the page may retry by checking that the five connection settings exist in the
 * stored configuration. The lookups walk ExtInfo with Find, keyed by the KeyWord converted to
 * EnumIdentification. The null-conditional chain lets a missing config or entry simply yield null.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.UI.UI;
using RALDALIN.Client.UI.Utils;
using RALDALIN.SDK;
using System;

namespace RALDALIN.Client.UI.Upload.SELDAZO.Order
{
    public partial class ToBeSyncList : BasePage
    {
        /// <summary>
        /// 是否能重试
        /// </summary>
        protected bool Enabled;
        protected void Page_Load(object sender, EventArgs e)
        {
            var config = GetRaldalinConfig()?.ExtInfo;
            var ApiUrl = config?.Find(i => i.KeyWord.ToEnum<EnumIdentification>(default(EnumIdentification)) == EnumIdentification.API_URL)?.KeyValue;
            var AppId = config?.Find(i => i.KeyWord.ToEnum<EnumIdentification>(default(EnumIdentification)) == EnumIdentification.APP_ID)?.KeyValue;
            var AppSecret = config?.Find(i => i.KeyWord.ToEnum<EnumIdentification>(default(EnumIdentification)) == EnumIdentification.SECRET_ID)?.KeyValue;
            var Consignor_Id = config?.Find(i => i.KeyWord.ToEnum<EnumIdentification>(default(EnumIdentification)) == EnumIdentification.CONSIGNOR_ID)?.KeyValue;
            var Storage_Id = config?.Find(i => i.KeyWord.ToEnum<EnumIdentification>(default(EnumIdentification)) == EnumIdentification.STORAGE_ID)?.KeyValue;

            // Enabled stays false unless all five strings are non-blank. For instance, a SECRET_ID
            // of "" or of whitespace alone is enough to turn it off.
            Enabled = !string.IsNullOrWhiteSpace(ApiUrl) && !string.IsNullOrWhiteSpace(AppId) && !string.IsNullOrWhiteSpace(AppSecret) && !string.IsNullOrWhiteSpace(Consignor_Id) && !string.IsNullOrWhiteSpace(Storage_Id);
        }
    }
}
