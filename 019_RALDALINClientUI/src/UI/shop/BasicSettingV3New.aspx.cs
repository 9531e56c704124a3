/*
 * Fills the basic-settings form for the logged-in shop from its stored sync configuration.
 * bindInfo first decides which optional fields apply for the account type and copies those
 * decisions into hidden inputs for the page script. It then compares the shop's authority text
 * with the copy saved in the configuration. When the two differ, it saves the new text, switches
 * off the sync options it lists and writes the configuration back before anything is displayed.
 * Next it resolves each saved record key to a display name through the shop's config operation
 * object and fills the three price dropdowns. CusParent and CusParentId carry the customer parent
 * name and id to the markup.
 */
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.UI.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace RALDALIN.Client.UI.UI.shop
{
    public partial class BasicSettingV3New : BasePage
    {
        /// <summary>
        /// Set by bindInfo and mirrored into the matching hidden inputs as "1" or "0".
        /// </summary>
        public bool IsDtype;
        protected bool IsStype;
        protected bool IsPrice;
        protected bool IsMktPrice;
        protected bool IsCostPrice;
        /// <summary>
        /// Starts as an empty instance so it is never null; bindInfo replaces it with the parse of
        /// the shop's authority text.
        /// </summary>
        public Model.APIResult.Authority authority = new Model.APIResult.Authority();

        /// <summary>
        /// Runs bindInfo on every request, postbacks included, because there is no IsPostBack
        /// check.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            bindInfo();
        }

        private void bindInfo()
        {
            // IsDtype is true for any of six account kinds, while IsStype is true only for A8.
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

            var loginShop = LoginUser.GetLoginShop;
            authority= loginShop.EcshopAuthorityText.ParseFormJson<Model.APIResult.Authority>();
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinDal RaldalinDal = new RaldalinDal();
            RALDALIN.Client.Business.Sync.ERP.Interface.IConfig configurationOperdation = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString());
            // A changed authority text turns off every automatic sync switch listed below. The int
            // switches isSyncProduct and isSyncCustomer are set to 0 and the rest to false. The
            // configuration is then saved, so the form below shows the reset state.
            if (loginShop.EcshopAuthorityText != raldalinConfig.Authority) {
                raldalinConfig.Authority = loginShop.EcshopAuthorityText;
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
                // A missing extCfg is replaced with a fresh default object; an existing one keeps
                // its other fields and only has these four sync switches cleared.
                if (raldalinConfig.extCfg == null) {
                    raldalinConfig.extCfg = new Model.RaldalinConfigExtcfg();
                } else {
                    raldalinConfig.extCfg.isSyncPriceTrace = 0;
                    raldalinConfig.extCfg.isSyncCancel = 0;
                    raldalinConfig.extCfg.isSyncReturnedOrder = false;
                    raldalinConfig.extCfg.isSyncReturnedOrderCallBack = false;
                }
                RaldalinDal.UpdateConfig(db, raldalinConfig);
            }
            // The hidden ids first take the raw saved keys. Each block below overwrites its id
            // with "" when the lookup finds no record, so a key whose record is gone shows as
            // empty. When a key is empty its block is skipped and the raw value stays.
            hidetypeid.Value = raldalinConfig.Erec;
            hidbtypeid.Value = raldalinConfig.Brec;
            hidktypeid.Value = raldalinConfig.Krec;
            hiddtypeid.Value = raldalinConfig.Drec;
            hidstypeid.Value = raldalinConfig.Srec;
            lable_OrderTaxType.InnerText = EnumHelper.GetMemberDescription<OrderTaxType>(raldalinConfig.OrderTaxType);
            // RaldalinExtConfigList may be null; in that case, or when no entry has the ETypeId
            // keyword, ETypeName and hiddenETypeId are left untouched.
            var etypenode = RaldalinExtConfigList?.FirstOrDefault(x => x.KeyWord == ConstantSet.ETypeId);
            if (etypenode != null)
            {
                var employeeInfo = configurationOperdation.GetEmployeeInfoByErec(db, etypenode.KeyValue);
                ETypeName.Value = employeeInfo != null ? employeeInfo.EFullName : "";
                // Unlike hidetypeid below, this keeps the saved key even when no employee is found
                // for it.
                hiddenETypeId.Value = etypenode.KeyValue;
            }
           
            if (!string.IsNullOrEmpty(raldalinConfig.Erec))
            {
                var employeeInfo = configurationOperdation.GetEmployeeInfoByErec(db, raldalinConfig.Erec);
                etypeid.Value = employeeInfo != null ? employeeInfo.EFullName.ToString() : "";
                hidetypeid.Value = employeeInfo != null ? raldalinConfig.Erec.ToString() : "";
            }
            if (!string.IsNullOrEmpty(raldalinConfig.Brec))
            {
                var btypeInfo = configurationOperdation.GetBtypeInfoByBrec(db, raldalinConfig.Brec);
                btypeid.Value = btypeInfo != null ? btypeInfo.BFullName.ToString() : "";
                hidbtypeid.Value = btypeInfo != null ? raldalinConfig.Brec.ToString() : "";
            }
            if (!string.IsNullOrEmpty(raldalinConfig.Krec))
            {
                var ktypeInfo = configurationOperdation.GetKtypeInfoByKrec(db, raldalinConfig.Krec);
                ktypeid.Value = ktypeInfo != null ? ktypeInfo.KFullName.ToString() : "";
                hidktypeid.Value = ktypeInfo != null ? raldalinConfig.Krec.ToString() : "";
            }
            if (!string.IsNullOrEmpty(raldalinConfig.Drec))
            {
                var ktypeInfo = configurationOperdation.GetDtypeInfoByDrec(db, raldalinConfig.Drec);
                dtypeid.Value = ktypeInfo != null ? ktypeInfo.DFullName.ToString() : "";
                hiddtypeid.Value = ktypeInfo != null ? raldalinConfig.Drec.ToString() : "";
            }
            // The Srec lookup runs only for A8, V1 and V3, a narrower set than the six kinds that
            // enable IsDtype. hidstype receives the record's StypeID, while hidstypeid keeps the
            // saved key.
            if (!string.IsNullOrEmpty(raldalinConfig.Srec) && (LoginUser.IsA8() || LoginUser.IsV1() || LoginUser.IsV3()))
            {
                var stypeInfo = configurationOperdation.GetStypeInfoBySrec(db, raldalinConfig.Srec);
                stypeid.Value = stypeInfo != null ? stypeInfo.SFullName.ToString() : "";
                hidstype.Value = stypeInfo != null ? stypeInfo.StypeID.ToString() : "";
                hidstypeid.Value = stypeInfo != null ? raldalinConfig.Srec : "";
            }





            var product = SyncFactory.GetProduct(LoginUser.getLoginShopId.ToString());
            // Each dropdown is filled only while it is empty, so options are not added twice if
            // the control still holds items; each one gets its own GetPriceTest list.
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
            // The stored price type numbers are selected by their string form, so they must match
            // option values produced by GetPriceTest.
            PriceType.Value = raldalinConfig.PriceType.ToString();
            MktPriceType.Value = raldalinConfig.MktPriceType.ToString();
            CostPriceType.Value = raldalinConfig.CostPriceType.ToString();
            // A non-empty dlyFeePrec ticks the delivery-fee checkbox and shows that product's
            // name. When extCfg is null, the checkbox keeps its current state.
            if (raldalinConfig.extCfg != null) {
                if (string.IsNullOrEmpty(raldalinConfig.extCfg.dlyFeePrec)) {
                    isSyncDly.Checked = false;
                } else {
                    isSyncDly.Checked = true;
                    var dlyInfo = configurationOperdation.GetPtypeInfoByPrec(db, raldalinConfig.extCfg.dlyFeePrec);
                    ptypeid.Value = dlyInfo != null ? dlyInfo.PFullName.ToString() : "";
                    hidptypeid.Value = raldalinConfig.extCfg.dlyFeePrec;
                }
            }
            // The ParentID entry holds a BTypeID. When no record matches it, both CusParent and
            // CusParentId become "".
            var cusParentNode = RaldalinExtConfigList?.FirstOrDefault(x => x.KeyWord == EnumIdentification.ParentID.ToString());
            if (cusParentNode != null)
            {
                var info= configurationOperdation.GetBtypeInfoByBTypeID(db, cusParentNode.KeyValue);
                CusParent = info != null? info.BFullName:"";
                CusParentId = info != null? info.BtypeID:"";
            }
        }

        /// <summary>
        /// Default to empty, so the markup shows nothing when no ParentID entry exists.
        /// </summary>
        protected string CusParent = "";
        protected string CusParentId = "";
    }
}
