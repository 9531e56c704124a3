/*
 * Fills the quick-import page with the logged-in shop's sync choices. On each load, bindInfo reads
 * the shop's sync configuration and compares its saved authority text with the shop's current one.
 * On a mismatch, it stores the new text and switches off product, storage, order, stock, customer
 * and extension options before display. The checkboxes and three price lists are then filled from
 * that configuration with helpers from a BasicSetting instance, and isImport comes from the shop's
 * own Web.config.
 */
using System;

using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using System.Web.Script.Serialization;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.ERP.Interface;

namespace RALDALIN.Client.UI.UI.shop
{
    public partial class shortcutImport : BasePage
    {
        /// <summary>
        /// Overwritten on every load with the Authority parsed from the logged-in shop's authority
        /// text.
        /// </summary>
        public Authority authority = new Authority();
        /// <summary>
        /// Set from the per-shop isimport key, where only the exact string "1" makes it true.
        /// </summary>
        public bool isImport = false;
        protected bool IsPrice;     //零售价
        protected bool IsMktPrice;  //市场价
        protected bool IsCostPrice;  //成本价
        protected void Page_Load(object sender, EventArgs e)
        {
            bindInfo();
        }

        protected void bindInfo()
        {
            // Used solely for its price flags and its GetPriceTest option builder.
            BasicSetting basicSetting = new BasicSetting();
            //获取价目表


            #region 外部连接配置信息

            IsPrice = basicSetting.getIsPrice();
            IsMktPrice = basicSetting.getIsMktPrice();
            IsCostPrice = basicSetting.getIsCostPrice();
            RaldalinUserEcshopResult shopResult = LoginUser.GetLoginShop;

            authority = shopResult.EcshopAuthorityText.ParseFormJson<Authority>();
            var db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var raldalin = new RaldalinDal();
            var configSync = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString());
            // Loaded fresh for the logged-in shop each time the page runs.
            var raldalinConfig = raldalin.GetRaldalinConfig(db, LoginUser.getLoginShopId.ToString());

            // Supplier, employee and wave-order options are not reset on an authority change here,
            // unlike in BasicSettingYY.
            if (shopResult.EcshopAuthorityText != raldalinConfig.Authority)
            {
                raldalinConfig.Authority = shopResult.EcshopAuthorityText;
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

                // When extCfg is null a default instance takes its place. Otherwise its
                // price-trace, cancel and returned-order options are cleared before UpdateConfig
                // saves everything.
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

                raldalin.UpdateConfig(db, raldalinConfig);

            }


            // An integer flag, so any value greater than 0 ticks the box and 0 or below clears it.
            if (raldalinConfig.isSyncProduct > 0)//同步商品
            {
                isSyncProduct.Checked = true;

            }
            else
            {
                isSyncProduct.Checked = false;
            }

            // Boolean storage and stock flags are copied to their boxes in both directions.
            if (raldalinConfig.isSyncStorage)//同步仓库
            {
                isSyncStorage.Checked = true;
            }
            else
            {
                isSyncStorage.Checked = false;
            }
            if (raldalinConfig.isSyncCustomer > 0)//往来单位
            {
                isSyncCustomer.Checked = true;

            }
            else
            {
                isSyncCustomer.Checked = false;
            }
            if (raldalinConfig.isSyncStock)//期初库
            {
                isSyncStock.Checked = true;
            }
            else
            {
                isSyncStock.Checked = false;
            }
            // Only the value 1 ticks the price-trace box. A null extCfg leaves the box as the
            // markup defines it.
            if (raldalinConfig.extCfg != null)
            {
                isSyncPriceTrace.Checked = (raldalinConfig.extCfg.isSyncPriceTrace == 1);
            }
            //价目表
            IProduct product = SyncFactory.GetProduct(LoginUser.getLoginShopId.ToString());
            // Options are added only to an empty list, which prevents duplicates, and the same
            // option set goes into all three selects.
            if (PriceType.Items.Count <= 0)
            {
                PriceType.Items.AddRange(basicSetting.GetPriceTest(product));
            }
            if (MktPriceType.Items.Count <= 0)
            {
                MktPriceType.Items.AddRange(basicSetting.GetPriceTest(product));
            }
            if (CostPriceType.Items.Count <= 0)
            {
                CostPriceType.Items.AddRange(basicSetting.GetPriceTest(product));
            }
            PriceType.Value = raldalinConfig.PriceType.ToString();
            MktPriceType.Value = raldalinConfig.MktPriceType.ToString();
            CostPriceType.Value = raldalinConfig.CostPriceType.ToString();
            // Each shop has its own Web.config under App_Data/User/<shop id>, read here for the
            // import switch.
            string configPath = System.Web.HttpContext.Current.Server.MapPath("~/App_Data/User/" + LoginUser.getLoginShopId.ToString() + "/Web.config");
            isImport = (WebConfigHelper.GetAppSetting(configPath, "isimport") == "1");

            #endregion


        }


    }
}
