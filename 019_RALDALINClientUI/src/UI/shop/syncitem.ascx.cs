/*
 * User control that shows a shop's sync options as checkboxes. It holds no data source of its own.
 * The host page assigns raldalinConfig, authority and IsUpgrade, and on Load bindData copies each
 * configuration flag into its checkbox. It also reads the erptype key from the shop's own
 * Web.config into a public field. Integer flags count as on above 0, the extension ones only at
 * exactly 1, and extension options are set only when extCfg exists.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.ERP.Interface;


using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Business.Sync.MyDBHelper;
namespace RALDALIN.Client.UI.UI.shop
{
    public partial class syncitem : System.Web.UI.UserControl
    {

        /// <summary>
        /// The host page must assign authority and raldalinConfig before this control loads. bindData
        /// reads raldalinConfig without a null check.
        /// </summary>
        public Authority authority;

        public RaldalinConfig raldalinConfig;

        /// <summary>
        /// Defaults to true. BasicSettingYY overwrites it with the stored IsUpgrade value before
        /// this control loads.
        /// </summary>
        public bool IsUpgrade = true;
        /// <summary>
        /// Empty until bindData runs. Afterwards it holds whatever the erptype key of the shop's
        /// Web.config returns.
        /// </summary>
        public string erptype = "";
        /// <summary>
        /// Runs on every request, so each load sets the boxes from the configuration again,
        /// replacing whatever state they held.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            bindData();
        }

        protected void bindData()
        {
            var shopid = LoginUser.getLoginShopId;
            // Same per-shop path the pages use: App_Data/User/<shop id>/Web.config.
            var configPath = HttpContext.Current.Server.MapPath("~/App_Data/User/" + shopid.ToString() + "/Web.config");
            erptype = WebConfigHelper.GetAppSetting(configPath, "erptype");

            #region 内部基础信息

            // Each if/else sets the box in both directions, so none of these boxes keeps its
            // markup state.
            if (raldalinConfig.isSyncOrder)
            {
                isSyncOrder.Checked = true;
            }
            else
            {
                isSyncOrder.Checked = false;
            }
            //同步商品
            if (raldalinConfig.isSyncProduct>0)
            {
                isSyncProduct.Checked = true;
            }
            else
            {
                isSyncProduct.Checked = false;
            }
            if (raldalinConfig.isSyncUpdateProduct)
            {
                isSyncUpdateProduct.Checked = true;
            }
            else
            {
                isSyncUpdateProduct.Checked = false;
            }
            if (raldalinConfig.isSyncDeleteProduct)
            {
                isSyncDeleteProduct.Checked = true;
            }
            else
            {
                isSyncDeleteProduct.Checked = false;
            }

            //同步仓库
            if (raldalinConfig.isSyncStorage)
            {
                isSyncStorage.Checked = true;
            }
            else
            {
                isSyncStorage.Checked = false;
            }
            if (raldalinConfig.isSyncUpdateStorage)
            {
                isSyncUpdateStorage.Checked = true;
            }
            else
            {
                isSyncUpdateStorage.Checked = false;
            }
            if (raldalinConfig.isSyncDeleteStorage)
            {
                isSyncDeleteStorage.Checked = true;
            }
            else
            {
                isSyncDeleteStorage.Checked = false;
            }
            //往来单位
            if (raldalinConfig.isSyncCustomer > 0)
            {
                isSyncCustomer.Checked = true;
            }
            else
            {
                isSyncCustomer.Checked = false;
            }
            if (raldalinConfig.isSyncUpdateCustomer)
            {
                isSyncUpdateCustomer.Checked = true;
            }
            else
            {
                isSyncUpdateCustomer.Checked = false;
            }
            if (raldalinConfig.isSyncDeleteCustomer)
            {
                isSyncDeleteCustomer.Checked = true;
            }
            else
            {
                isSyncDeleteCustomer.Checked = false;
            }

            // Wave order, supplier, employee, price and purchase options are booleans copied
            // directly into their boxes.
            isSyncWaveOrder.Checked = raldalinConfig.isSyncWaveOrder;
            if (raldalinConfig.isSyncOrderCallBack)
            {
                isSyncOrderCallBack.Checked = true;
            }
            else
            {
                isSyncOrderCallBack.Checked = false;
            }
            //期初库存
            if (raldalinConfig.isSyncStock)
            {
                isSyncStock.Checked = true;
            }
            else
            {
                isSyncStock.Checked = false;
            }

            isSyncSupplier.Checked = raldalinConfig.isSyncSupplier;
            isSyncUpdateSupplier.Checked = raldalinConfig.isSyncUpdateSupplier;
            isSyncDeleteSupplier.Checked = raldalinConfig.isSyncDeleteSupplier;
            isSyncEmployee.Checked = raldalinConfig.isSyncEmployee;
            isSyncDeleteEmployee.Checked = raldalinConfig.isSyncDeleteEmployee;
            isSyncUpdateEmployee.Checked = raldalinConfig.isSyncUpdateEmployee;


            // These two price options are only displayed here, and BasicSettingYY's authority
            // reset does not change them.
            isSyncProductPrice.Checked = raldalinConfig.isSyncProductPrice;

            isSyncProductBasePrice.Checked = raldalinConfig.isSyncProductBasePrice;


            // Without extCfg, the cancel, returned-order and price-trace boxes keep their markup
            // state. BasicSettingYY creates extCfg during an authority reset, so it is present
            // right after one.
            if (raldalinConfig.extCfg != null)
            {
                // Cancel is an integer flag: only 1 checks the box, and 0 or any other value
                // leaves it unchecked.
                isSyncCancel.Checked = (raldalinConfig.extCfg.isSyncCancel == 1);
                if (raldalinConfig.extCfg.isSyncReturnedOrder)
                {
                    isSyncReturnedOrder.Checked = true;
                }
                else
                {
                    isSyncReturnedOrder.Checked = false;
                }
                if (raldalinConfig.extCfg.isSyncReturnedOrderCallBack)
                {
                    isSyncReturnedOrderCallBack.Checked = true;
                }
                else
                {
                    isSyncReturnedOrderCallBack.Checked = false;
                }
                isSyncPriceTrace.Checked = (raldalinConfig.extCfg.isSyncPriceTrace == 1);
            }
            // Placed outside the extCfg check, so it is set whether or not extCfg exists.
            isSyncBuy.Checked = raldalinConfig.isSyncBuy;
            #endregion

        }
    }
}
