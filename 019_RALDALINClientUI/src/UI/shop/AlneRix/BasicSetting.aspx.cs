/*
 * Builds the basic settings page for this shop type on every request. It derives feature switches
 * from the login user's type and from the price helpers, and writes them into hidden inputs. It
 * then parses the shop's authority JSON and compares the shop's authority text with the one stored
 * in raldalinConfig. On a mismatch it switches off the listed sync options and saves the config
 * before handing it to the syncitem control. The page's Page_Load runs before the child control's
 * Load, so the fields set on csyncitem are in place when that control binds its checkboxes.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.UI.Utils;

namespace RALDALIN.Client.UI.UI.shop.AlneRix
{
    public partial class BasicSetting : BasePage
    {
        /// <summary>
        /// Replaced in bindInfo by the parsed authority JSON and passed on to csyncitem, so the new
        /// instance created here does not survive a load.
        /// </summary>
        public Model.APIResult.Authority authority = new Model.APIResult.Authority();
        public bool IsDtype = false;
        protected bool IsStype = false;
        protected bool IsPrice = false;
        protected bool IsMktPrice = false;
        protected bool IsCostPrice = false;

        protected void Page_Load(object sender, EventArgs e)
        {
            bindInfo();
        }

        private void bindInfo()
        {
            // Department selection is enabled for six user types; sales type selection is enabled
            // only for A8.
            IsDtype = LoginUser.IsV1() || LoginUser.IsV3() || LoginUser.IsA8() || LoginUser.IsYY() || LoginUser.IsQF() || LoginUser.IsFZ();
            IsStype = LoginUser.IsA8();
            IsPrice = getIsPrice();
            IsMktPrice = getIsMktPrice();
            IsCostPrice = getIsCostPrice();

            // Written as "1" or "0" strings so the switches reach the browser as posted hidden
            // inputs.
            IsDtypeHidden.Value = IsDtype ? "1" : "0";
            IsStypeHidden.Value = IsStype ? "1" : "0";
            IsPriceHidden.Value = IsPrice ? "1" : "0";
            IsMktPriceHidden.Value = IsMktPrice ? "1" : "0";
            IsCostPriceHidden.Value = IsCostPrice ? "1" : "0";

            var curres = LoginUser.GetLoginShop;


            authority = curres.EcshopAuthorityText.ParseFormJson<Model.APIResult.Authority>();

            var database = Business.Sync.MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RALDALIN.Client.Business.Sync.RALDALIN.RaldalinDal raldalinDal = new Business.Sync.RALDALIN.RaldalinDal();
            var baseConfig = Business.Sync.ERP.Version.SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString());

            // When the authority text has changed, earlier sync choices are dropped: the new text
            // is stored, the listed flags cleared and the config written through UpdateConfig. The
            // next load then finds equal texts and skips this block. isSyncBuy and the two product
            // price flags are not among those cleared.
            if (curres.EcshopAuthorityText != raldalinConfig.Authority)
            {
                raldalinConfig.Authority = curres.EcshopAuthorityText;
                raldalinConfig.isSyncProduct = 0;
                raldalinConfig.isSyncUpdateProduct = false;
                raldalinConfig.isSyncDeleteProduct = false;
                raldalinConfig.isSyncStorage = false;
                raldalinConfig.isSyncUpdateStorage = false;
                raldalinConfig.isSyncDeleteStorage = false;
                raldalinConfig.isSyncOrder = false;
                raldalinConfig.isSyncOrderCallBack = false;
                raldalinConfig.isSyncStock = false;
                raldalinConfig.isSyncCustomer = 0;
                raldalinConfig.isSyncUpdateCustomer = false;
                raldalinConfig.isSyncDeleteCustomer = false;
                raldalinConfig.isSyncSupplier = false;
                raldalinConfig.isSyncDeleteSupplier = false;
                raldalinConfig.isSyncUpdateSupplier = false;
                raldalinConfig.isSyncEmployee = false;
                raldalinConfig.isSyncUpdateEmployee = false;
                raldalinConfig.isSyncDeleteEmployee = false;
                raldalinConfig.isSyncWaveOrder = false;
                // A missing extCfg gets a fresh instance with whatever values its constructor
                // sets, instead of having its four flags cleared one by one.
                if (raldalinConfig.extCfg == null) { raldalinConfig.extCfg = new Model.RaldalinConfigExtcfg(); }
                else
                {
                    raldalinConfig.extCfg.isSyncPriceTrace = 0;
                    raldalinConfig.extCfg.isSyncCancel = 0;
                    raldalinConfig.extCfg.isSyncReturnedOrder = false;
                    raldalinConfig.extCfg.isSyncReturnedOrderCallBack = false;
                }
                raldalinDal.UpdateConfig(database, raldalinConfig);
            }
            // Set here so that syncitem, whose Load runs after this page's, binds against the
            // config as it was possibly just saved.
            csyncitem.raldalinConfig = raldalinConfig;
            csyncitem.authority = authority;
            csyncitem.IsUpgrade = raldalinConfig.IsUpgrade;
            // 隐藏的字段.
            hidetypeid.Value = "0";
            // Like the line above, the remaining hidden id fields start at "0"; this page does not
            // load any stored type codes into them.
            hidbtypeid.Value = "0";
            hidktypeid.Value = "0";
            hiddtypeid.Value = "0";
            hidstypeid.Value = "0";
        }
    }
}
