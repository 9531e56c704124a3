/*
 * Fills the quick-import page with the logged-in shop's current sync choices. bindInfo borrows the
 * price flags and price-list helper from a BasicSetting instance and reloads the shop's sync
 * configuration. When the shop's authority text no longer matches the stored one, it saves the new
 * text with product, storage, order, stock, customer and extension options switched off.
 * Checkboxes, price lists and the isImport flag are then set from that configuration and from the
 * shop's own Web.config.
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

namespace RALDALIN.Client.UI.UI.shop.YY
{
    public partial class shortcutImport : BasePage
    {
        /// <summary>
        /// Replaced on each load by the parsed authority JSON of the logged-in shop.
        /// </summary>
        public Authority authority = new Authority();
        /// <summary>
        /// True only when the shop's Web.config sets isimport to exactly "1", and false for any
        /// other value.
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
            // Created only to call its price-flag and price-list helpers.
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
            // Read from the shop's database on every load, so the boxes below reflect the stored
            // state.
            var raldalinConfig = raldalin.GetRaldalinConfig(db, LoginUser.getLoginShopId.ToString());

            // An authority change clears fewer options here than in BasicSettingYY: supplier,
            // employee and wave-order flags keep their stored values.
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

                // A missing extension config becomes a default instance, and an existing one has
                // price trace, cancel and returned-order options cleared. The whole configuration
                // is then saved.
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


            // isSyncProduct is an integer, so any value above 0 checks the box and 2 counts the
            // same as 1.
            if (raldalinConfig.isSyncProduct > 0)//同步商品
            {
                isSyncProduct.Checked = true;

            }
            else
            {
                isSyncProduct.Checked = false;
            }

            // Storage and stock are booleans and map straight onto their boxes.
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
            // Price trace is an integer flag that only checks the box at exactly 1. With no
            // extension config, the box keeps its markup state.
            if (raldalinConfig.extCfg != null)
            {
                isSyncPriceTrace.Checked = (raldalinConfig.extCfg.isSyncPriceTrace == 1);
            }
            //价目表
            IProduct product = SyncFactory.GetProduct(LoginUser.getLoginShopId.ToString());
            // Each list is filled only while empty, so existing items are not duplicated, and all
            // three receive the same options.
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
            // The path App_Data/User/<shop id>/Web.config gives every shop its own import switch.
            string configPath = System.Web.HttpContext.Current.Server.MapPath("~/App_Data/User/" + LoginUser.getLoginShopId.ToString() + "/Web.config");
            isImport = (WebConfigHelper.GetAppSetting(configPath, "isimport") == "1");

            #endregion


        }


    }
}
