/*
 * Fills one shop's basic sync settings form from its stored config on every page load. Page_Load
 * runs bindInfo, which fixes the section switches and copies them into hidden inputs. When the
 * shop's authority text no longer matches the one saved in raldalinConfig, it turns syncing off
 * and saves the config before anything is shown. It then copies the stored record ids into hidden
 * inputs and resolves each one to a display name through the shop's sync config and database.
 * Last, it fills the three price dropdowns once, selects the stored price types and shows the
 * delivery-fee setting.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.UI.Utils;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.UI.UI.shop
{
    public partial class BasicSettingS3New : BasePage
    {
        /// <summary>
        /// 启用配送方式参数 False 不启用，True 启用
        /// </summary>
        public bool IsDtype = false;
        /// <summary>
        /// 启用SType参数 False 不启用，True 启用
        /// </summary>
        protected bool IsStype = false;
        /// <summary>
        /// 显示启用价格类型参数 False 不启用，True 启用
        /// </summary>
        protected bool IsPrice = false;
        /// <summary>
        /// 显示市场价格类型数 False 不启用，True 启用
        /// </summary>
        protected bool IsMktPrice = false;
        /// <summary>
        /// 显示成本价格类型数 False 不启用，True 启用
        /// </summary>
        protected bool IsCostPrice = false;


        /// <summary>
        /// 授权用户
        /// </summary>
        public Authority authority = new Authority();
        /// <summary>
        /// There is no IsPostBack check, so this runs on every request, postbacks included. Every
        /// control that bindInfo sets is reset to the stored values before any event handler runs.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            bindInfo();
        }

        /// <summary>
        /// Order matters here. The authority check can rewrite and save raldalinConfig, so it runs
        /// before any field is read for display. The raw id copies run before the lookups so that
        /// each lookup can overwrite its own pair.
        /// </summary>
        private void bindInfo()
        {
            // This page fixes the switches instead of deriving them from the login version: the
            // delivery method and all three price types are enabled, and SType is disabled.
            IsDtype = true;
            IsStype = false;
            IsPrice = true;
            IsMktPrice = true;
            IsCostPrice = true;
            // Each switch reaches the client as "1" or "0". With the values above, IsStypeHidden
            // gets "0" and the other four get "1".
            IsDtypeHidden.Value = IsDtype ? "1" : "0";
            IsStypeHidden.Value = IsStype ? "1" : "0";
            IsPriceHidden.Value = IsPrice ? "1" : "0";
            IsMktPriceHidden.Value = IsMktPrice ? "1" : "0";
            IsCostPriceHidden.Value = IsCostPrice ? "1" : "0";

            var LoginShop = LoginUser.GetLoginShop;
            // The public authority field is replaced on every load by the parse of the shop's
            // authority JSON text.
            authority = LoginShop.EcshopAuthorityText.ParseFormJson<Authority>();
            // The database and the sync config are both chosen by the login shop id, so every
            // lookup below reads that shop's data.
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());

            RaldalinDal raldalinDal = new RaldalinDal();
            var config = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString());
            // This is a plain string comparison, so any change in the shop's authority text,
            // including a change from null to a value, triggers the reset.
            if (LoginShop.EcshopAuthorityText != raldalinConfig.Authority)
            {
                // The new text is stored first, so the reset runs once per change; the next load
                // finds the two texts equal and skips it.
                raldalinConfig.Authority = LoginShop.EcshopAuthorityText;
                // Turns off each product, storage, order, stock, customer, supplier, employee and
                // wave-order switch. The two mode fields take SyncResourceMode.OFF and the rest
                // take false.
                raldalinConfig.isSyncProduct = (int)SyncResourceMode.OFF;
                raldalinConfig.isSyncUpdateProduct = false;
                raldalinConfig.isSyncDeleteProduct = false;
                raldalinConfig.isSyncStorage = false;
                raldalinConfig.isSyncUpdateStorage = false;
                raldalinConfig.isSyncDeleteStorage = false;
                raldalinConfig.isSyncOrder = false;
                raldalinConfig.isSyncOrderCallBack = false;
                raldalinConfig.isSyncStock = false;
                raldalinConfig.isSyncCustomer = (int)SyncResourceMode.OFF;
                raldalinConfig.isSyncUpdateCustomer = false;
                raldalinConfig.isSyncDeleteCustomer = false;
                raldalinConfig.isSyncSupplier = false;
                raldalinConfig.isSyncDeleteSupplier = false;
                raldalinConfig.isSyncUpdateSupplier = false;
                raldalinConfig.isSyncEmployee = false;
                raldalinConfig.isSyncUpdateEmployee = false;
                raldalinConfig.isSyncDeleteEmployee = false;
                raldalinConfig.isSyncWaveOrder = false;

                // A missing extension block is replaced by a newly constructed one. An existing
                // block keeps its other values and only has price-trace, cancel and returned-order
                // syncing turned off.
                if (raldalinConfig.extCfg == null)
                    raldalinConfig.extCfg = new Model.RaldalinConfigExtcfg();
                else
                {
                    raldalinConfig.extCfg.isSyncPriceTrace = 0;
                    raldalinConfig.extCfg.isSyncCancel = (int)SyncResourceMode.OFF;
                    raldalinConfig.extCfg.isSyncReturnedOrder = false;
                    raldalinConfig.extCfg.isSyncReturnedOrderCallBack = false;
                }

                // The reset is saved at once, so syncing stays off even if the user never submits
                // this form.
                raldalinDal.UpdateConfig(db, raldalinConfig);
            }


            // Raw ids go in first, and each lookup below overwrites its pair. If a stored Brec has
            // no matching record, for example, both btypeid and hidbtypeid end up empty.
            hidetypeid.Value = raldalinConfig.Erec;
            hidbtypeid.Value = raldalinConfig.Brec;
            hidktypeid.Value = raldalinConfig.Krec;
            hiddtypeid.Value = raldalinConfig.Drec;
            hidstypeid.Value = raldalinConfig.Srec;

            // Shows the description attached to the stored OrderTaxType member instead of its
            // numeric value.
            lable_OrderTaxType.InnerText = EnumHelper.GetMemberDescription<OrderTaxType>(raldalinConfig.OrderTaxType);

            if (!string.IsNullOrEmpty(raldalinConfig.Erec))
            {
                var etypeInfo = config.GetEmployeeInfoByErec(db, raldalinConfig.Erec);
                etypeid.Value = etypeInfo != null ? etypeInfo.EFullName.ToString() : "";
                hidetypeid.Value = etypeInfo != null ? raldalinConfig.Erec.ToString() : "";
            }

            if (!string.IsNullOrEmpty(raldalinConfig.Brec))
            {
                var btypeInfo = config.GetBtypeInfoByBrec(db, raldalinConfig.Brec);
                btypeid.Value = btypeInfo != null ? btypeInfo.BFullName.ToString() : "";
                hidbtypeid.Value = btypeInfo != null ? raldalinConfig.Brec.ToString() : "";
            }

            if (!string.IsNullOrEmpty(raldalinConfig.Krec))
            {
                var ktypeInfo = config.GetKtypeInfoByKrec(db, raldalinConfig.Krec);
                ktypeid.Value = ktypeInfo != null ? ktypeInfo.KFullName.ToString() : "";
                hidktypeid.Value = ktypeInfo != null ? raldalinConfig.Krec.ToString() : "";
            }

            if (!string.IsNullOrEmpty(raldalinConfig.Drec))
            {
                var dtypeInfo = config.GetDtypeInfoByDrec(db, raldalinConfig.Drec);
                dtypeid.Value = dtypeInfo != null ? dtypeInfo.DFullName.ToString() : "";
                hiddtypeid.Value = dtypeInfo != null ? raldalinConfig.Drec.ToString() : "";
            }

            // The SType lookup runs only for A8, V1 and V3 logins. For any other login, hidstypeid
            // keeps the raw Srec copied above and stypeid is not set.
            if (!string.IsNullOrEmpty(raldalinConfig.Srec) && (LoginUser.IsA8() || LoginUser.IsV1() || LoginUser.IsV3()))
            {
                var stypeInfo = config.GetStypeInfoBySrec(db, raldalinConfig.Srec);
                stypeid.Value = stypeInfo != null ? stypeInfo.SFullName.ToString() : "";
                // hidstype receives the record's StypeID while hidstypeid keeps the Srec key, so
                // these two hidden inputs hold different ids.
                hidstype.Value = stypeInfo != null ? stypeInfo.StypeID.ToString() : "";
                hidstypeid.Value = stypeInfo != null ? raldalinConfig.Srec : "";
            }
            #region 价格
            IProduct product = SyncFactory.GetProduct(LoginUser.getLoginShopId.ToString());
            // Options are added only while the list is empty, so a dropdown that already holds
            // items does not get a second copy appended.
            if (PriceType.Items.Count <= 0)
            {
                // Each dropdown gets its own list from GetPriceTest, built from the same product
                // source.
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

            // The selection is applied on every load, after the options exist, using the stored
            // price type numbers as option values.
            PriceType.Value = raldalinConfig.PriceType.ToString();
            MktPriceType.Value = raldalinConfig.MktPriceType.ToString();
            CostPriceType.Value = raldalinConfig.CostPriceType.ToString();
            #endregion
            // Without an extension block, the checkbox and the product inputs are left untouched.
            if (raldalinConfig.extCfg != null)
            {
                // An empty delivery-fee product key shows the checkbox unchecked. ptypeid and
                // hidptypeid are not cleared in that case.
                if (string.IsNullOrEmpty(raldalinConfig.extCfg.dlyFeePrec))
                    isSyncDly.Checked = false;
                else
                {
                    isSyncDly.Checked = true;
                    var ptypeInfo = config.GetPtypeInfoByPrec(db, raldalinConfig.extCfg.dlyFeePrec);
                    ptypeid.Value = ptypeInfo != null ? ptypeInfo.PFullName.ToString() : "";
                    // Unlike the lookups above, the hidden input keeps the stored key even when no
                    // product matches, while the visible name is left empty.
                    hidptypeid.Value = raldalinConfig.extCfg.dlyFeePrec;
                }
            }
        }

    }
}
