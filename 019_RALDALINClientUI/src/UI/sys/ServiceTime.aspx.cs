/*
 * Shows the shop's sync-settings page. Page_Load calls bindInfo and then LoadInfo. bindInfo parses
 * the shop's authority JSON into the Authority object for the page. When that authority text
 * differs from the stored sync config, it saves the new text, turns every sync switch off, and
 * writes the config back to the shop's database. LoadInfo then reads the shop's per-shop
 * Web.config for the sync switches and serializes them into SetJson for the page script.
 */
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.WinServiceWork;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Common;
using System;
using RALDALIN.SDK;

namespace RALDALIN.Client.UI.UI.sys
{
    public partial class ServiceTime : BasePage
    {
        /// <summary>
        /// Filled from the shop's EcshopAuthorityText JSON on each load. The initial instance is
        /// replaced before the page renders.
        /// </summary>
        public  Authority authority = new Authority();
        /// <summary>
        /// Always overwritten by LoadInfo. "{}" is only the value before Page_Load runs.
        /// </summary>
        public string SetJson = "{}";
        protected void Page_Load(object sender, EventArgs e)
        {
            bindInfo();
            LoadInfo();
        }
        private void bindInfo()
        {
            //初始化
            RaldalinUserEcshopResult shop = LoginUser.GetLoginShop;
            authority = shop.EcshopAuthorityText.ParseFormJson<Authority>();
            var db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinDal raldalinDal = new RaldalinDal();
            var ver = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString());
            // Only a change in the authority text triggers a reset. When the text matches, nothing
            // is written, so the user's sync choices stay as they are.
            if (shop.EcshopAuthorityText != raldalinConfig.Authority)//参数不一致，再进行更新
            {
                raldalinConfig.Authority = shop.EcshopAuthorityText;
                // The product and customer switches are set to integer 0, while the others are
                // booleans. All of them are switched off, so no sync type stays enabled after the
                // authority changes until the user turns it on again.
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

                // A missing extCfg is replaced by a fresh instance, so its flags keep that class's
                // defaults. An existing extCfg has its four flags reset here instead.
                if (raldalinConfig.extCfg == null)
                {
                    raldalinConfig.extCfg = new RaldalinConfigExtcfg();
                }
                else
                {
                    raldalinConfig.extCfg.isSyncPriceTrace = 0;
                    raldalinConfig.extCfg.isSyncCancel = 0;
                    raldalinConfig.extCfg.isSyncReturnedOrder = false;
                    raldalinConfig.extCfg.isSyncReturnedOrderCallBack = false;
                }

                // Persists the new authority text together with all the reset switches to the
                // shop's database in one update.
                raldalinDal.UpdateConfig(db, raldalinConfig);
            }

        }

        //初始化-读取配置
        private void LoadInfo()
        {
            var path = System.Web.HttpContext.Current.Server.MapPath("~/App_Data/User/");
            // Builds the same per-shop settings file path that the service page uses. For example,
            // shop id 12 gives "{mapped App_Data/User folder}12/Web.config".
            var xmlPath = string.Format("{0}{1}/Web.config", path, LoginUser.getLoginShopId);
            // There are 21 keys read, in three groups: product and price (6), storage and stock
            // (4), and customer, supplier, employee and callbacks (11). Each value is passed on
            // exactly as GetAppSetting returns it.
            var isSyncProduct = WebConfigHelper.GetAppSetting(xmlPath, "isSyncProduct");
            var isSyncUpdateProduct = WebConfigHelper.GetAppSetting(xmlPath, "isSyncUpdateProduct");
            var isSyncDeleteProduct = WebConfigHelper.GetAppSetting(xmlPath, "isSyncDeleteProduct");
            var isSyncProductBasePrice = WebConfigHelper.GetAppSetting(xmlPath, "isSyncProductBasePrice");
            var isSyncProductPrice = WebConfigHelper.GetAppSetting(xmlPath, "isSyncProductPrice");
            var isSyncPriceTrace = WebConfigHelper.GetAppSetting(xmlPath, "isSyncPriceTrace");

            var isSyncStorage = WebConfigHelper.GetAppSetting(xmlPath, "isSyncStorage");
            var isSyncUpdateStorage = WebConfigHelper.GetAppSetting(xmlPath, "isSyncUpdateStorage");
            var isSyncDeleteStorage = WebConfigHelper.GetAppSetting(xmlPath, "isSyncDeleteStorage");
            var isSyncStock = WebConfigHelper.GetAppSetting(xmlPath, "isSyncStock");

            var isSyncCustomer = WebConfigHelper.GetAppSetting(xmlPath, "isSyncCustomer");
            var isSyncUpdateCustomer = WebConfigHelper.GetAppSetting(xmlPath, "isSyncUpdateCustomer");
            var isSyncDeleteCustomer = WebConfigHelper.GetAppSetting(xmlPath, "isSyncDeleteCustomer");
            var isSyncSupplier = WebConfigHelper.GetAppSetting(xmlPath, "isSyncSupplier");
            var isSyncUpdateSupplier = WebConfigHelper.GetAppSetting(xmlPath, "isSyncUpdateSupplier");
            var isSyncDeleteSupplier = WebConfigHelper.GetAppSetting(xmlPath, "isSyncDeleteSupplier");
            var isSyncEmployee = WebConfigHelper.GetAppSetting(xmlPath, "isSyncEmployee");
            var isSyncUpdateEmployee = WebConfigHelper.GetAppSetting(xmlPath, "isSyncUpdateEmployee");
            var isSyncDeleteEmployee = WebConfigHelper.GetAppSetting(xmlPath, "isSyncDeleteEmployee");
            var isSyncOrderCallBack = WebConfigHelper.GetAppSetting(xmlPath, "isSyncOrderCallBack");
            var isSyncReturnedOrderCallBack = WebConfigHelper.GetAppSetting(xmlPath, "isSyncReturnedOrderCallBack");
            
            //商品同步
            var obj = new
            {
                isSyncProduct,
                isSyncUpdateProduct,
                isSyncDeleteProduct,
                isSyncProductBasePrice,
                isSyncProductPrice,
                isSyncPriceTrace,
                isSyncStorage,
                isSyncUpdateStorage,
                isSyncDeleteStorage,
                isSyncStock,
                isSyncCustomer,
                isSyncUpdateCustomer,
                isSyncDeleteCustomer,
                isSyncSupplier,
                isSyncUpdateSupplier,
                isSyncDeleteSupplier,
                isSyncEmployee,
                isSyncUpdateEmployee,
                isSyncDeleteEmployee,
                isSyncOrderCallBack,
                isSyncReturnedOrderCallBack
            };

            SetJson = obj.GetJsonByObj();
        }
    }
}
