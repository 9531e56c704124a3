/*
 * Prepares the shortcut import page for the logged-in shop. bindInfo loads the shop's sync config
 * straight from its database and, before showing anything, applies the same authority-change reset
 * as the basic settings page. It then sets the product, storage, customer, stock and price-trace
 * checkboxes and the three price dropdowns from that config. The price permission checks and the
 * dropdown items come from a BasicSetting instance. isImport is read from a per-shop Web.config
 * under App_Data.
 */
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.UI.UI.shop.YY;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace RALDALIN.Client.UI.UI.shop.JalveVan
{
    public partial class shortcutImportTPlus : Utils.BasePage
    {
        public Model.APIResult.Authority authority = new Model.APIResult.Authority();
        /// <summary>
        /// True only when the per-shop Web.config setting isimport is exactly "1"; it is set at the
        /// end of bindInfo.
        /// </summary>
        public bool isImport;
        protected bool IsPrice;
        protected bool IsMktPrice;
        protected bool IsCostPrice;

        /// <summary>
        /// Runs on every request with no postback check, so the checkboxes are reset from the
        /// stored config each time.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            bindInfo();
        }

        protected void bindInfo()
        {
            // A BasicSetting object is created only to reuse its price checks and its GetPriceTest
            // list builder for the dropdowns below.
            var ssql = new BasicSetting();
            this.IsPrice = ssql.getIsPrice();
            this.IsMktPrice = ssql.getIsMktPrice();
            this.IsCostPrice = ssql.getIsCostPrice();
            var userShop = Utils.LoginUser.GetLoginShop;
            authority = userShop.EcshopAuthorityText.ParseFormJson<Authority>();
            var idb = DataBaseHelper.GetDB(Utils.LoginUser.getLoginShopId.ToString());
            var qctdal = new RaldalinDal();
            var syndal = Business.Sync.ERP.Version.SyncFactory.GetConfig(Utils.LoginUser.getLoginShopId.ToString());
            // Read fresh on each request; every control value set below comes from this object.
            var qctcfg = qctdal.GetRaldalinConfig(idb, Utils.LoginUser.getLoginShopId.ToString());
            // Same reset as BasicSettingJalveVan when permissions change, but the supplier,
            // employee and wave-order flags are not cleared here.
            if (userShop.EcshopAuthorityText != qctcfg.Authority)
            {
                // isSyncProduct and isSyncCustomer are numeric and reset to 0; the remaining
                // switches here are booleans.
                qctcfg.Authority = userShop.EcshopAuthorityText;
                qctcfg.isSyncProduct = 0;
                qctcfg.isSyncUpdateProduct = false;
                qctcfg.isSyncDeleteProduct = false;
                qctcfg.isSyncStorage = false;
                qctcfg.isSyncUpdateStorage = false;
                qctcfg.isSyncDeleteStorage = false;
                qctcfg.isSyncOrder = false;
                qctcfg.isSyncOrderCallBack = false;
                qctcfg.isSyncStock = false;
                qctcfg.isSyncCustomer = 0;
                qctcfg.isSyncUpdateCustomer = false;
                qctcfg.isSyncDeleteCustomer = false;
                if (qctcfg.extCfg == null)
                {
                    qctcfg.extCfg = new RaldalinConfigExtcfg();
                }
                else
                {
                    qctcfg.extCfg.isSyncPriceTrace = 0;
                    qctcfg.extCfg.isSyncCancel = 0;
                    qctcfg.extCfg.isSyncReturnedOrder = false;
                    qctcfg.extCfg.isSyncReturnedOrderCallBack = false;
                }
                // Written back at once, so the next load finds a matching authority and skips the
                // reset.
                qctdal.UpdateConfig(idb, qctcfg);
            }

            // Any value above zero checks the box: 2 gives checked, while 0 or below gives
            // unchecked. isSyncCustomer follows the same rule.
            if (qctcfg.isSyncProduct > 0)
            {
                this.isSyncProduct.Checked = true;
            }
            else
            {
                this.isSyncProduct.Checked = false;
            }
            if (qctcfg.isSyncStorage)
            {
                this.isSyncStorage.Checked = true;
            }
            else
            {
                this.isSyncStorage.Checked = false;
            }
            if (qctcfg.isSyncCustomer > 0)
            {
                this.isSyncCustomer.Checked = true;
            }
            else
            {
                this.isSyncCustomer.Checked = false;
            }
            if (qctcfg.isSyncStock)
            {
                this.isSyncStock.Checked = true;
            }
            else
            {
                this.isSyncStock.Checked = false;
            }
            // Only exactly 1 counts as on, so 2 leaves the box unchecked. With no extCfg the
            // checkbox keeps its current state.
            if (qctcfg.extCfg != null)
            {
                this.isSyncPriceTrace.Checked = qctcfg.extCfg.isSyncPriceTrace == 1 ? true : false;
            }

            var pdal = Business.Sync.ERP.Version.SyncFactory.GetProduct(Utils.LoginUser.getLoginShopId.ToString());
            // The lists are filled only when empty, so entries are not added twice across loads.
            if (this.PriceType.Items.Count <= 0)
            {
                this.PriceType.Items.AddRange(ssql.GetPriceTest(pdal));
            }
            if (this.MktPriceType.Items.Count <= 0)
            {
                this.MktPriceType.Items.AddRange(ssql.GetPriceTest(pdal));
            }
            if (this.CostPriceType.Items.Count <= 0)
            {
                this.CostPriceType.Items.AddRange(ssql.GetPriceTest(pdal));
            }
            this.PriceType.Value = qctcfg.PriceType.ToString();
            this.MktPriceType.Value = qctcfg.MktPriceType.ToString();
            this.CostPriceType.Value = qctcfg.CostPriceType.ToString();

            // The path is per shop: shop id 1024 gives ~/App_Data/User/1024/Web.config, which is
            // then mapped to a physical path.
            var path = HttpContext.Current.Server.MapPath("~/App_Data/User/" + Utils.LoginUser.getLoginShopId.ToString() + "/Web.config");
            this.isImport = WebConfigHelper.GetAppSetting(path, "isimport") == "1";
        }
    }
}
