/*
 * Fills the basic sync settings form for the logged-in shop on every load. Unlike the A8 variant,
 * the IsDtypeHidden and IsStypeHidden flags are fixed at "0", and there is no storage or
 * separate-employee lookup. bindInfo resets every sync switch and saves the config when the shop's
 * authority JSON differs from the stored copy. It then binds the record ids, their resolved names,
 * the price selects, the delivery fee and the customer parent.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Infrastructure.Extension;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace RALDALIN.Client.UI.UI.shop
{
    public partial class BasicSettingCMNew : BasePage
    {
        public Authority authority = new Authority();

        /// <summary>
        /// Computed from the login edition but not sent to the client, because IsDtypeHidden is
        /// fixed at "0" below.
        /// </summary>
        public bool IsDtype;
        protected bool IsPrice = false;
        protected bool IsMktPrice = false;
        protected bool IsCostPrice = false;

        protected string CusParent="";
        protected string CusParentId = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            bindInfo();
        }

        private void bindInfo()
        {
            IsDtype = LoginUser.IsV1() || LoginUser.IsV3() || LoginUser.IsA8() || LoginUser.IsYY() || LoginUser.IsQF() || LoginUser.IsFZ();
            IsPrice = getIsPrice();
            IsMktPrice = getIsMktPrice();
            IsCostPrice = getIsCostPrice();
            
            // Both flags are sent as "0" whatever the login edition, so the client sees neither
            // option enabled.
            IsDtypeHidden.Value = "0";
            IsStypeHidden.Value = "0";
            IsPriceHidden.Value = IsPrice ? "1" : "0";
            IsMktPriceHidden.Value = IsMktPrice ? "1" : "0";
            IsCostPriceHidden.Value = IsCostPrice ? "1" : "0";
            RaldalinUserEcshopResult shop = LoginUser.GetLoginShop;
            // authority is rebuilt from the shop JSON on each load, replacing the empty instance.
            authority = shop.EcshopAuthorityText.ParseFormJson<Authority>();
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());

            RaldalinDal raldalinDal = new RaldalinDal();
            IConfig config = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString());
            //判断shopAuthority是否变化
            if (shop.EcshopAuthorityText != raldalinConfig.Authority)
            {
                // Storing the new authority first makes the comparison equal on the next load, so
                // the reset runs once per change and leaves all sync options off.
                raldalinConfig.Authority = shop.EcshopAuthorityText;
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
                // A missing extCfg is replaced by a new instance with its class defaults, while an
                // existing one has its four extended switches zeroed.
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
                // The config is saved before binding, so the form shows the reset state.
                raldalinDal.UpdateConfig(db, raldalinConfig);
            }

            hidetypeid.Value = raldalinConfig.Erec;
            hidbtypeid.Value = raldalinConfig.Brec;
            hidktypeid.Value = raldalinConfig.Krec;
            hiddtypeid.Value = raldalinConfig.Drec;
            // hidstypeid gets the raw Srec and keeps it, because this page does no storage lookup;
            // stypeid stays unfilled.
            hidstypeid.Value = raldalinConfig.Srec;
            lable_OrderTaxType.InnerText = EnumHelper.GetMemberDescription<OrderTaxType>(raldalinConfig.OrderTaxType);

            // Each non-empty rec is resolved to a name, and a null lookup empties both the text
            // input and the hidden id. For example, a Brec that no longer resolves leaves btypeid
            // and hidbtypeid as "".
            if (!string.IsNullOrEmpty(raldalinConfig.Erec))
            {
                var emType = config.GetEmployeeInfoByErec(db, raldalinConfig.Erec);
                etypeid.Value = emType != null ? emType.EFullName.ToString() : "";
                hidetypeid.Value = emType != null ? raldalinConfig.Erec.ToString() : "";
            }
            if (!string.IsNullOrEmpty(raldalinConfig.Brec))
            {
                var btpype = config.GetBtypeInfoByBrec(db, raldalinConfig.Brec);
                btypeid.Value = btpype != null ? btpype.BFullName.ToString() : "";
                hidbtypeid.Value = btpype != null ? raldalinConfig.Brec.ToString() : "";
            }
            if (!string.IsNullOrEmpty(raldalinConfig.Krec))
            {
                var KType = config.GetKtypeInfoByKrec(db, raldalinConfig.Krec);
                ktypeid.Value = KType != null ? KType.KFullName.ToString() : "";
                hidktypeid.Value = KType != null ? raldalinConfig.Krec.ToString() : "";
            }
            if (!string.IsNullOrEmpty(raldalinConfig.Drec))
            {
                var DType = config.GetDtypeInfoByDrec(db, raldalinConfig.Drec);
                dtypeid.Value = DType != null ? DType.DFullName.ToString() : "";
                hiddtypeid.Value = DType != null ? raldalinConfig.Drec.ToString() : "";
            }

            IProduct product = SyncFactory.GetProduct(LoginUser.getLoginShopId.ToString());
            // Only empty selects are filled, so a select that already holds options does not get
            // them a second time.
            if (PriceType.Items.Count <= 0)
                PriceType.Items.AddRange(GetPriceTest(product));
            if (MktPriceType.Items.Count <= 0)
                MktPriceType.Items.AddRange(GetPriceTest(product));
            if (CostPriceType.Items.Count <= 0)
                CostPriceType.Items.AddRange(GetPriceTest(product));

            // Selects by the string form of the stored numbers, which must match the option
            // values.
            PriceType.Value = raldalinConfig.PriceType.ToString();
            MktPriceType.Value = raldalinConfig.MktPriceType.ToString();
            CostPriceType.Value = raldalinConfig.CostPriceType.ToString();            

            // A null extCfg leaves isSyncDly untouched. After an authority reset extCfg is never
            // null.
            if (raldalinConfig.extCfg != null)
            {
                if (string.IsNullOrEmpty(raldalinConfig.extCfg.dlyFeePrec))
                {
                    isSyncDly.Checked = false;
                }
                else
                {
                    // The checkbox is checked exactly when a delivery fee prec is stored, and the
                    // hidden prec survives a failed product lookup.
                    isSyncDly.Checked = true;
                    PtypeInfo pt = config.GetPtypeInfoByPrec(db, raldalinConfig.extCfg.dlyFeePrec);
                    ptypeid.Value = pt != null ? pt.PFullName.ToString() : "";
                    hidptypeid.Value = raldalinConfig.extCfg.dlyFeePrec;
                }
            }

            // If RaldalinExtConfigList is null, ?. skips the customer parent and both strings stay
            // empty.
            var cusParent = RaldalinExtConfigList?.FirstOrDefault(x => x.KeyWord == EnumIdentification.ShopCusParent.ToString());
            if (cusParent != null)
            {
                var bt = config.GetBtypeInfoByBTypeID(db, cusParent.KeyValue);
                CusParent = bt != null ? bt.BFullName : "";
                CusParentId = bt != null ? bt.BtypeID : "";
            }
        }
    }
}
