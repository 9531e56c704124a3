/*
 * Fills the basic sync settings form for the logged-in shop on every load. bindInfo first turns
 * the login edition and price permissions into flags and copies each into a hidden input as "1" or
 * "0". It then compares the shop's current authority JSON with the copy stored in raldalinConfig.
 * If they differ, it switches every sync option off and saves the config through RaldalinDal.
 * After that it copies the stored record ids into hidden inputs, resolves each id to a display
 * name through the shop's IConfig, fills the three price selects and sets the delivery-fee and
 * customer-parent fields.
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
using RALDALIN.Client.Business.Sync.Utils;

namespace RALDALIN.Client.UI.UI.shop
{
    public partial class BasicSettingA8New : BasePage
    {
        /// <summary>
        /// bindInfo replaces this on each load with the parsed shop authority JSON, so the empty
        /// instance lasts only until then.
        /// </summary>
        public Authority authority = new Authority();

        /// <summary>
        /// True for V1, V3, A8, YY, QF and FZ logins, and sent to the client through IsDtypeHidden.
        /// </summary>
        public bool IsDtype;
        protected bool IsStype;
        protected bool IsPrice = false;
        protected bool IsMktPrice = false;
        protected bool IsCostPrice = false;

        /// <summary>
        /// These stay empty when there is no ShopCusParent extension entry or when its lookup
        /// returns null.
        /// </summary>
        protected string CusParent="";
        protected string CusParentId = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            bindInfo();
        }

        private void bindInfo()
        {
            IsDtype = LoginUser.IsV1() || LoginUser.IsV3() || LoginUser.IsA8() || LoginUser.IsYY() || LoginUser.IsQF() || LoginUser.IsFZ();
            IsStype = LoginUser.IsA8();
            IsPrice = getIsPrice();
            IsMktPrice = getIsMktPrice();
            IsCostPrice = getIsCostPrice();
            
            IsDtypeHidden.Value = IsDtype ? "1" : "0";
            IsStypeHidden.Value = IsStype ? "1" : "0";
            IsPriceHidden.Value = IsPrice ? "1" : "0";
            IsMktPriceHidden.Value = IsMktPrice ? "1" : "0";
            IsCostPriceHidden.Value = IsCostPrice ? "1" : "0";
            RaldalinUserEcshopResult shop = LoginUser.GetLoginShop;
            authority = shop.EcshopAuthorityText.ParseFormJson<Authority>();
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());

            RaldalinDal raldalinDal = new RaldalinDal();
            IConfig config = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString());
            //判断shopAuthority是否变化
            if (shop.EcshopAuthorityText != raldalinConfig.Authority)
            {
                // The new authority text is stored first, so the next load finds them equal and
                // the reset runs once per change. Every sync switch below is then set to 0 or
                // false, which leaves all syncing off after a permissions change.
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
                // A missing extCfg is replaced by a new object instead of being reset. Its flags
                // keep whatever defaults RaldalinConfigExtcfg gives them.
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
                // Saving happens before any field is bound, so the form below shows the reset
                // values.
                raldalinDal.UpdateConfig(db, raldalinConfig);
            }

            // Raw record ids go in first. Each lookup below overwrites its hidden id, with an
            // empty string when the record is not found, so an id that no longer resolves reaches
            // the client as empty.
            hidetypeid.Value = raldalinConfig.Erec;
            hidbtypeid.Value = raldalinConfig.Brec;
            hidktypeid.Value = raldalinConfig.Krec;
            hiddtypeid.Value = raldalinConfig.Drec;
            hidstypeid.Value = raldalinConfig.Srec;
            lable_OrderTaxType.InnerText = EnumHelper.GetMemberDescription<OrderTaxType>(raldalinConfig.OrderTaxType);

            // A separate employee comes from the ETypeId extension entry. If RaldalinExtConfigList
            // is null, ?. yields null and the block is skipped.
            var etype = RaldalinExtConfigList?.FirstOrDefault(x => x.KeyWord == ConstantSet.ETypeId);
            if (etype != null)
            {
                var emType = config.GetEmployeeInfoByErec(db, etype.KeyValue);
                ETypeName.Value = emType != null ? emType.EFullName : "";
                // The hidden id keeps the stored KeyValue even when the employee lookup returns
                // null and the name is blank.
                hiddenETypeId.Value = etype.KeyValue;
            }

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
            // The storage lookup runs only for A8, V1 and V3 logins. For other logins hidstypeid
            // keeps the raw Srec from above and stypeid is not filled.
            if (!string.IsNullOrEmpty(raldalinConfig.Srec) && (LoginUser.IsA8() || LoginUser.IsV1() || LoginUser.IsV3()))
            {
                var sType = config.GetStypeInfoBySrec(db, raldalinConfig.Srec);
                stypeid.Value = sType != null ? sType.SFullName.ToString() : "";
                // hidstype receives the storage's own StypeID, while hidstypeid keeps the Srec
                // record id.
                hidstype.Value = sType != null ? sType.StypeID.ToString() : "";
                hidstypeid.Value = sType != null ? raldalinConfig.Srec : "";
            }

            IProduct product = SyncFactory.GetProduct(LoginUser.getLoginShopId.ToString());
            // Options are added only to an empty select, so a select that already holds items is
            // not filled twice. Each select gets its own GetPriceTest list.
            if (PriceType.Items.Count <= 0)
                PriceType.Items.AddRange(GetPriceTest(product));
            if (MktPriceType.Items.Count <= 0)
                MktPriceType.Items.AddRange(GetPriceTest(product));
            if (CostPriceType.Items.Count <= 0)
                CostPriceType.Items.AddRange(GetPriceTest(product));

            // The stored price type numbers are selected by their string form, so they must match
            // the option values from GetPriceTest.
            PriceType.Value = raldalinConfig.PriceType.ToString();
            MktPriceType.Value = raldalinConfig.MktPriceType.ToString();
            CostPriceType.Value = raldalinConfig.CostPriceType.ToString();            

            // When extCfg is null the checkbox keeps its current state. After an authority change
            // extCfg is never null here.
            if (raldalinConfig.extCfg != null)
            {
                if (string.IsNullOrEmpty(raldalinConfig.extCfg.dlyFeePrec))
                {
                    isSyncDly.Checked = false;
                }
                else
                {
                    // A non-empty dlyFeePrec turns the checkbox on. hidptypeid keeps the prec even
                    // when the product lookup returns null and ptypeid is blank.
                    isSyncDly.Checked = true;
                    PtypeInfo pt = config.GetPtypeInfoByPrec(db, raldalinConfig.extCfg.dlyFeePrec);
                    ptypeid.Value = pt != null ? pt.PFullName.ToString() : "";
                    hidptypeid.Value = raldalinConfig.extCfg.dlyFeePrec;
                }
            }

            var cusParent = RaldalinExtConfigList?.FirstOrDefault(x => x.KeyWord == EnumIdentification.ShopCusParent.ToString());
            if (cusParent != null)
            {
                // This lookup is by BTypeID rather than by record id, and its result goes to the
                // protected strings instead of to form controls.
                var bt = config.GetBtypeInfoByBTypeID(db, cusParent.KeyValue);
                CusParent = bt != null ? bt.BFullName : "";
                CusParentId = bt != null ? bt.BtypeID : "";
            }
        }
    }
}
