/*
 * Prepares the basic sync settings page for the logged-in shop. bindInfo works out which optional
 * type and price fields the user's tier allows and copies those flags into hidden inputs as "1" or
 * "0". It then fills the name boxes, hidden id fields and price dropdowns from raldalinConfig. If
 * the shop's authority text no longer matches the one stored in the config, most sync switches are
 * turned off and the config is saved first, so everything shown afterwards, including the
 * csyncitem control, reflects the reset values. csyncitem receives the config, the parsed
 * authority and IsUpgrade here, during the page's Load, which ASP.NET raises before the control's
 * own Load.
 */
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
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
    public partial class BasicSettingJalveVan : Utils.BasePage
    {
        /// <summary>
        /// Replaced in bindInfo by the object parsed from the shop's authority JSON, so its initial
        /// empty value only lasts until Page_Load runs.
        /// </summary>
        public Model.APIResult.Authority authority = new Model.APIResult.Authority();
        /// <summary>
        /// True when the user is on any one of the six tiers checked in bindInfo; IsStype, by
        /// contrast, is true for A8 alone.
        /// </summary>
        public bool IsDtype;
        protected bool IsStype;
        protected bool IsPrice;
        protected bool IsMktPrice;
        protected bool IsCostPrice;

        /// <summary>
        /// There is no postback check, so every request, postbacks included, re-reads the config
        /// and resets the control values from it.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            bindInfo();
        }


        private void bindInfo()
        {
            this.IsDtype = Utils.LoginUser.IsV1() || Utils.LoginUser.IsV3() || Utils.LoginUser.IsA8() || Utils.LoginUser.IsYY() || Utils.LoginUser.IsQF() || Utils.LoginUser.IsFZ();
            this.IsStype = Utils.LoginUser.IsA8();
            // The three price flags come from checks on this page and are passed to the client
            // through the hidden inputs set just below.
            this.IsPrice = getIsPrice();
            this.IsMktPrice = getIsMktPrice();
            this.IsCostPrice = getIsCostPrice();
            this.IsDtypeHidden.Value = this.IsDtype ? "1" : "0";
            this.IsStypeHidden.Value = this.IsStype ? "1" : "0";
            this.IsPriceHidden.Value = this.IsPrice ? "1" : "0";
            this.IsMktPriceHidden.Value = this.IsMktPrice ? "1" : "0";
            this.IsCostPriceHidden.Value = this.IsCostPrice ? "1" : "0";
            var userShop = Utils.LoginUser.GetLoginShop;
            // Parsed from the same text that is compared with the stored config a few lines later.
            authority = userShop.EcshopAuthorityText.ParseFormJson<Authority>();
            var idb = Business.Sync.MyDBHelper.DataBaseHelper.GetDB(Utils.LoginUser.getLoginShopId.ToString());
            var qctdal = new RaldalinDal();
            // syndal turns the stored record keys into display names, reading from the shop
            // database idb.
            var syndal = Business.Sync.ERP.Version.SyncFactory.GetConfig(Utils.LoginUser.getLoginShopId.ToString());
            // Plain string comparison: any difference triggers the reset, including a config that
            // has never stored an authority (null) when the shop has one.
            if (userShop.EcshopAuthorityText != raldalinConfig.Authority)
            {
                raldalinConfig.Authority = userShop.EcshopAuthorityText;
                // isSyncProduct and isSyncCustomer are numeric and cleared to 0; the other
                // switches are booleans set to false. Price types, record keys, isSyncBuy and the
                // product price flags are left as they are.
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
                // A missing extCfg gets a fresh default instance. An existing one has only its
                // four order and price-trace fields cleared, so dlyFeePrec and its other values
                // survive.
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
                // Saved before anything is displayed, so the reset is stored and the next load
                // finds a matching authority and skips this block.
                qctdal.UpdateConfig(idb, raldalinConfig);
            }
            
            // These must be set here, before the control's Load runs bindData, which reads
            // raldalinConfig without a null check.
            csyncitem.raldalinConfig = raldalinConfig;
            csyncitem.authority = authority;
            csyncitem.IsUpgrade = raldalinConfig.IsUpgrade;
            // The hidden ids start as the raw stored keys. Each lookup below rewrites them, and an
            // empty key keeps this raw value.
            this.hidetypeid.Value = raldalinConfig.Erec;
            this.hidbtypeid.Value = raldalinConfig.Brec;
            this.hidktypeid.Value = raldalinConfig.Krec;
            this.hiddtypeid.Value = raldalinConfig.Drec;
            this.hidstypeid.Value = raldalinConfig.Srec;
            if (!string.IsNullOrEmpty(raldalinConfig.Erec))
            {
                // If the key no longer resolves, both the name box and the hidden id are blanked,
                // so a dangling key is not carried back in the form.
                var e = syndal.GetEmployeeInfoByErec(idb, raldalinConfig.Erec);
                this.etypeid.Value = e != null ? e.EFullName.ToString() : "";
                this.hidetypeid.Value = e != null ? raldalinConfig.Erec.ToString() : "";
            }            
            if (!string.IsNullOrEmpty(raldalinConfig.Brec))
            {
                var b = syndal.GetBtypeInfoByBrec(idb, raldalinConfig.Brec);
                this.btypeid.Value = b != null ? b.BFullName.ToString() : "";
                this.hidbtypeid.Value = b != null ? raldalinConfig.Brec.ToString() : "";
            }
            if (!string.IsNullOrEmpty(raldalinConfig.Krec))
            {
                var k = syndal.GetKtypeInfoByKrec(idb, raldalinConfig.Krec);
                this.ktypeid.Value = k != null ? k.KFullName.ToString() : "";
                this.hidktypeid.Value = k != null ? raldalinConfig.Krec.ToString() : "";
            }
            if (!string.IsNullOrEmpty(raldalinConfig.Drec))
            {
                var d = syndal.GetDtypeInfoByDrec(idb, raldalinConfig.Drec);
                this.dtypeid.Value = d != null ? d.DFullName.ToString() : "";
                this.hiddtypeid.Value = d != null ? raldalinConfig.Drec.ToString() : "";
            }
            // The S-type lookup runs for A8, V1 and V3 users, a wider set than IsStype (A8 only).
            // For other tiers hidstypeid keeps the raw Srec set above and the name box is not
            // filled.
            if (!string.IsNullOrEmpty(raldalinConfig.Srec) && (Utils.LoginUser.IsA8() || Utils.LoginUser.IsV1() || Utils.LoginUser.IsV3()))
            {
                var s = syndal.GetStypeInfoBySrec(idb, raldalinConfig.Srec);
                this.stypeid.Value = s != null ? s.SFullName.ToString() : "";
                // hidstype receives the record's StypeID, a different value from the Srec key kept
                // in hidstypeid.
                this.hidstype.Value = s != null ? s.StypeID.ToString() : "";
                this.hidstypeid.Value = s != null ? raldalinConfig.Srec : "";
            }

            var pdal = Business.Sync.ERP.Version.SyncFactory.GetProduct(Utils.LoginUser.getLoginShopId.ToString());
            // Each list is filled only while it is empty, so an existing list is not doubled. Each
            // list gets its own GetPriceTest call.
            if (this.PriceType.Items.Count <= 0)
            {
                this.PriceType.Items.AddRange(this.GetPriceTest(pdal));
            }
            if (this.MktPriceType.Items.Count <= 0)
            {
                this.MktPriceType.Items.AddRange(this.GetPriceTest(pdal));
            }
            if (this.CostPriceType.Items.Count <= 0)
            {
                this.CostPriceType.Items.AddRange(this.GetPriceTest(pdal));
            }
            // The stored numeric price types are selected by their string form; for example,
            // PriceType 3 selects the item whose value is "3".
            this.PriceType.Value = raldalinConfig.PriceType.ToString();
            this.MktPriceType.Value = raldalinConfig.MktPriceType.ToString();
            this.CostPriceType.Value = raldalinConfig.CostPriceType.ToString();

            // When extCfg is null nothing here changes. A non-empty dlyFeePrec checks isSyncDly
            // and shows the product name. Unlike the type lookups above, hidptypeid keeps the key
            // even when no product is found.
            if (raldalinConfig.extCfg != null)
            {
                if (string.IsNullOrEmpty(raldalinConfig.extCfg.dlyFeePrec))
                {
                    this.isSyncDly.Checked = false;
                }
                else
                {
                    this.isSyncDly.Checked = true;
                    var p = syndal.GetPtypeInfoByPrec(idb, raldalinConfig.extCfg.dlyFeePrec);
                    this.ptypeid.Value = p!=null?p.PFullName.ToString():"";
                    this.hidptypeid.Value = raldalinConfig.extCfg.dlyFeePrec;
                }
            }
        }
    }
}
