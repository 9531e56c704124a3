/*
 * Fills the basic-settings page for the logged-in shop from its stored sync configuration. On each
 * load, bindInfo works out which edition-dependent fields apply and copies those flags into hidden
 * inputs. It then compares the shop's current authority text with the one saved in the
 * configuration. On a mismatch it saves the new text with the sync options switched off. The
 * configuration is handed to the csyncitem control, stored reference codes are turned into display
 * names through the config sync object, and the price lists and delivery-fee option are set from
 * the same configuration.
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
    public partial class BasicSettingYY : BasePage
    {
        /// <summary>
        /// Replaced on every load by the parsed authority JSON of the logged-in shop, then passed
        /// on to csyncitem.
        /// </summary>
        public Authority authority = new Authority();
        /// <summary>
        /// True for V1, V3, A8, YY, QF and FZ logins, and written to IsDtypeHidden as "1" or "0".
        /// </summary>
        public bool IsDtype;   //外部编码

        /// <summary>
        /// True only for A8 logins, while the Srec name lookup further down uses a wider check that
        /// also admits V1 and V3.
        /// </summary>
        protected bool IsStype;   //商品分类

        protected bool IsPrice;     //零售价
        protected bool IsMktPrice;  //市场价
        protected bool IsCostPrice;  //成本价
        /// <summary>
        /// Calls bindInfo on every request, postbacks included, so the authority comparison and any
        /// reset it triggers run each time the page loads.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            bindInfo();
        }
        private void bindInfo()
        {
            // Example: a YY login gives IsDtype true and IsStype false, so the hidden inputs below
            // receive "1" and "0".
            IsDtype = LoginUser.IsV1() || LoginUser.IsV3() || LoginUser.IsA8() || LoginUser.IsYY() || LoginUser.IsQF() || LoginUser.IsFZ();
            IsStype = LoginUser.IsA8();
            IsPrice = getIsPrice();
            IsMktPrice = getIsMktPrice();
            IsCostPrice = getIsCostPrice();
            // Each flag reaches the client as "1" or "0" in a hidden input, so the markup-side
            // value always matches the server-side bool.
            IsDtypeHidden.Value= IsDtype?"1":"0";
            IsStypeHidden.Value = IsStype ? "1" : "0";
            IsPriceHidden.Value = IsPrice ? "1" : "0";
            IsMktPriceHidden.Value = IsMktPrice ? "1" : "0";
            IsCostPriceHidden.Value = IsCostPrice ? "1" : "0";

            #region 外部连接配置信息

            RaldalinUserEcshopResult shopResult = LoginUser.GetLoginShop;

            // ParseFormJson turns the shop's authority text into an Authority object, and the raw
            // text is still compared below against the copy kept in the configuration.
            authority = shopResult.EcshopAuthorityText.ParseFormJson<Authority>();

            // The database handle and the config sync object are both chosen by the logged-in shop
            // id, so the reads and writes below target that shop's data.
            var db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var raldalin = new RaldalinDal();
            var configSync = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString());


            // A plain string comparison, so any difference in the authority text counts as a
            // change. The new text is saved together with the reset, so later loads match again
            // and the reset does not repeat until the text changes once more.
            if (shopResult.EcshopAuthorityText != raldalinConfig.Authority)
            {
                raldalinConfig.Authority = shopResult.EcshopAuthorityText;
                // Product and customer flags are integers, so they go back to 0, while the other
                // options are booleans set to false.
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
                // A missing extension config is replaced by a fresh instance with its default
                // values. An existing one has its price-trace, cancel and returned-order options
                // cleared instead.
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

                // The controls below read this same in-memory object, so they already show the
                // reset values in this request. UpdateConfig stores them for later loads.
                raldalin.UpdateConfig(db, raldalinConfig);

            }
            // These must be assigned here, before the child control's Load runs, because its
            // bindData dereferences raldalinConfig.
            csyncitem.raldalinConfig = raldalinConfig;
            csyncitem.authority = authority;
            csyncitem.IsUpgrade = raldalinConfig.IsUpgrade;
            // Hidden ids start as the raw stored codes, and each lookup below replaces them,
            // clearing them when the code no longer resolves to a record.
            hidetypeid.Value = raldalinConfig.Erec;
            hidbtypeid.Value = raldalinConfig.Brec;
            hidktypeid.Value = raldalinConfig.Krec;
            hiddtypeid.Value = raldalinConfig.Drec;
            hidstypeid.Value = raldalinConfig.Srec;
            // Example: Erec holds a code but GetEmployeeInfoByErec returns null, so both etypeid
            // and hidetypeid end up empty. With a found record, the name goes to the visible box
            // and the code stays in the hidden one.
            if (!string.IsNullOrEmpty(raldalinConfig.Erec))
            {
                var emp = configSync.GetEmployeeInfoByErec(db, raldalinConfig.Erec);//营业员
                etypeid.Value = (emp != null) ? emp.EFullName.ToString() : "";
                hidetypeid.Value = (emp != null) ? raldalinConfig.Erec.ToString() : "";
            }
            if (!string.IsNullOrEmpty(raldalinConfig.Brec))
            {
                var btype = configSync.GetBtypeInfoByBrec(db, raldalinConfig.Brec);//客户
                btypeid.Value = (btype != null) ? btype.BFullName.ToString() : "";
                hidbtypeid.Value = (btype != null) ? raldalinConfig.Brec.ToString() : "";
            }
            if (!string.IsNullOrEmpty(raldalinConfig.Krec))
            {
                var kType = configSync.GetKtypeInfoByKrec(db, raldalinConfig.Krec);
                ktypeid.Value = (kType != null) ? kType.KFullName.ToString() : "";
                hidktypeid.Value = (kType != null) ? raldalinConfig.Krec.ToString() : "";
            }
            if (!string.IsNullOrEmpty(raldalinConfig.Drec))
            {
                var dType = configSync.GetDtypeInfoByDrec(db, raldalinConfig.Drec);
                dtypeid.Value = (dType != null) ? dType.DFullName.ToString() : "";
                hiddtypeid.Value = (dType != null) ? raldalinConfig.Drec.ToString() : "";
            }
            // Runs only for A8, V1 and V3 logins, and other editions keep the raw Srec in
            // hidstypeid with stypeid left unfilled. The record's own StypeID goes to hidstype,
            // separate from the Srec code.
            if (!string.IsNullOrEmpty(raldalinConfig.Srec) && (LoginUser.IsA8()|| LoginUser.IsV1() || LoginUser.IsV3()))
            {
                var sType = configSync.GetStypeInfoBySrec(db, raldalinConfig.Srec);
                stypeid.Value = (sType != null) ? sType.SFullName.ToString() : "";
                hidstype.Value=(sType != null) ? sType.StypeID.ToString() : "";
                hidstypeid.Value = (sType != null) ? raldalinConfig.Srec : "";
            }

            //价目表
            IProduct product = SyncFactory.GetProduct(LoginUser.getLoginShopId.ToString());
            // A list is filled only while it has no items, so existing options are not added
            // twice. All three lists get the same option set from GetPriceTest for this shop's
            // product interface.
            if (PriceType.Items.Count <= 0)
            {
                PriceType.Items.AddRange(GetPriceTest(product));
            }
            if (MktPriceType.Items.Count <= 0)
            {
                MktPriceType.Items.AddRange(GetPriceTest(product));
            }
            if (CostPriceType.Items.Count <= 0)
            {
                CostPriceType.Items.AddRange(GetPriceTest(product));
            }
            // The selected value is the stored price-type number as a string, set whether or not
            // the list was just filled.
            PriceType.Value = raldalinConfig.PriceType.ToString();
            MktPriceType.Value = raldalinConfig.MktPriceType.ToString();
            CostPriceType.Value = raldalinConfig.CostPriceType.ToString();
            // With no extension config, the delivery-fee checkbox and its fields are left as the
            // markup defines them.
            if (raldalinConfig.extCfg != null)
            {
                // An empty dlyFeePrec means delivery fees are not synced. Otherwise, it is a
                // product code whose name is looked up for display.
                if (string.IsNullOrEmpty(raldalinConfig.extCfg.dlyFeePrec))
                {
                    isSyncDly.Checked = false;
                }
                else
                {
                    isSyncDly.Checked = true;
                    var pType = configSync.GetPtypeInfoByPrec(db, raldalinConfig.extCfg.dlyFeePrec);
                    ptypeid.Value = (pType != null) ? pType.PFullName.ToString() : "";
                    // Unlike the lookups above, the hidden id keeps the stored code even when no
                    // product record is found.
                    hidptypeid.Value = raldalinConfig.extCfg.dlyFeePrec;
                }
            }
            #endregion


        }


    }
}
