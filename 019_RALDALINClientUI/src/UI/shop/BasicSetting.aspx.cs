/*
 * Loads the shop's basic sync settings page. It derives feature flags from the logged-in user's
 * ERP type and parses the shop's authority JSON. When that JSON no longer matches the copy saved
 * in raldalinConfig, it switches every sync option off and saves the config before anything is
 * shown. It then resolves each stored record code (Erec, Brec, Krec, Drec, Srec and the
 * delivery-fee Prec) to a display name through the ERP object from SyncFactory, writing names to
 * text inputs and codes to hidden inputs, and fills the three price dropdowns. The whole sequence
 * runs on every load, postbacks included.
 */
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.UI.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.Utils;

namespace RALDALIN.Client.UI.UI.shop
{
    public partial class BasicSetting : BasePage
    {
        /// <summary>
        /// Capability flags recomputed on each load from the login user's ERP type; bindInfo also
        /// copies each into a hidden input.
        /// </summary>
        public bool IsDtype;
        protected bool IsStype;
        protected bool IsPrice;
        protected bool IsMktPrice;
        protected bool IsCostPrice;

        /// <summary>
        /// Replaced on each load by the shop's EcshopAuthorityText parsed as JSON, then handed to
        /// csyncitem.
        /// </summary>
        public Authority authority = new Authority();

        protected void Page_Load(object sender, EventArgs e)
        {
            bindInfo();
        }

        private void bindInfo()
        {
            // IsDtype is true for V1, V3, A8, YY and QF users, while IsStype is true only for A8.
            IsDtype = LoginUser.IsV1() || LoginUser.IsV3() || LoginUser.IsA8() || LoginUser.IsYY() || LoginUser.IsQF();
            IsStype = LoginUser.IsA8();
            IsPrice = getIsPrice();
            IsMktPrice = getIsMktPrice();
            IsCostPrice = getIsCostPrice();
            // Flags go out as "1" or "0" because hidden inputs carry only text to the rendered
            // page.
            IsDtypeHidden.Value = IsDtype ? "1" : "0";
            IsStypeHidden.Value = IsStype ? "1" : "0";
            IsPriceHidden.Value = IsPrice ? "1" : "0";
            IsMktPriceHidden.Value = IsMktPrice ? "1" : "0";
            IsCostPriceHidden.Value = IsCostPrice ? "1" : "0";

            RaldalinUserEcshopResult model = LoginUser.GetLoginShop;
            authority = model.EcshopAuthorityText.ParseFormJson<Authority>();



            IDataBase RaldalinDB = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinDal raldalinDal = new RaldalinDal();
            var erp = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString());

            // When the shop's authority text differs from the copy in raldalinConfig, the new text
            // is stored and every product, storage, order, customer, supplier, employee and
            // wave-order switch is turned off. The next load then finds the two equal and skips
            // this block.
            if (model.EcshopAuthorityText != raldalinConfig.Authority)
            {
                raldalinConfig.Authority = model.EcshopAuthorityText;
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

                // A missing extCfg gets a fresh instance instead of field-by-field resets; the
                // four extended switches are cleared only on an existing one.
                if (raldalinConfig.extCfg == null)
                {
                    raldalinConfig.extCfg =  new RaldalinConfigExtcfg();
                }
                else
                {
                    raldalinConfig.extCfg.isSyncPriceTrace = 0;
                    raldalinConfig.extCfg.isSyncCancel = 0;
                    raldalinConfig.extCfg.isSyncReturnedOrder = false;
                    raldalinConfig.extCfg.isSyncReturnedOrderCallBack = false;
                }
                
                // Writes the reset config back through RaldalinDal into the shop's own database
                // from DataBaseHelper.GetDB.
                raldalinDal.UpdateConfig(RaldalinDB, raldalinConfig);
            }

            csyncitem.raldalinConfig = raldalinConfig;
            csyncitem.authority = authority;
            csyncitem.IsUpgrade = raldalinConfig.IsUpgrade;

            // Hidden ids start as the raw stored codes, and the lookups below overwrite them. A
            // code whose record is not found ends up empty: for example, Brec "B01" with no
            // matching record clears both btypeid and hidbtypeid.
            hidetypeid.Value = raldalinConfig.Erec;
            hidbtypeid.Value = raldalinConfig.Brec;
            hidktypeid.Value = raldalinConfig.Krec;
            hiddtypeid.Value = raldalinConfig.Drec;
            hidstypeid.Value = raldalinConfig.Srec;
            // Shows the description attached to the OrderTaxType member stored in the config.
            lable_OrderTaxType.InnerText = EnumHelper.GetMemberDescription<OrderTaxType>(raldalinConfig.OrderTaxType);

            // The ETypeId extended setting is optional: a null list or no matching KeyWord leaves
            // ETypeName and hiddenETypeId untouched.
            var qextcfg = RaldalinExtConfigList?.FirstOrDefault(x => x.KeyWord == ConstantSet.ETypeId);
            if (qextcfg != null)
            {  
                var emp = erp.GetEmployeeInfoByErec(RaldalinDB, qextcfg.KeyValue);
                ETypeName.Value = emp != null ? emp.EFullName : "";
                hiddenETypeId.Value = qextcfg.KeyValue;
            }
            if (!string.IsNullOrEmpty(raldalinConfig.Erec))
            {
                var emp = erp.GetEmployeeInfoByErec(RaldalinDB, raldalinConfig.Erec);
                etypeid.Value = emp != null ? emp.EFullName.ToString() : "";
                hidetypeid.Value = emp != null ? raldalinConfig.Erec.ToString() : "";
            }
            if (!string.IsNullOrEmpty(raldalinConfig.Brec))
            {
                var btype = erp.GetBtypeInfoByBrec(RaldalinDB, raldalinConfig.Brec);
                btypeid.Value = btype != null ? btype.BFullName.ToString() : "";
                hidbtypeid.Value = btype != null ? raldalinConfig.Brec.ToString() : "";
            }
            if (!string.IsNullOrEmpty(raldalinConfig.Krec))
            {
                var ktype = erp.GetKtypeInfoByKrec(RaldalinDB, raldalinConfig.Krec);
                ktypeid.Value = ktype != null ? ktype.KFullName.ToString() : "";
                hidktypeid.Value = ktype != null ? raldalinConfig.Krec.ToString() : "";
            }
            if (!string.IsNullOrEmpty(raldalinConfig.Drec))
            {
                var dtype = erp.GetDtypeInfoByDrec(RaldalinDB, raldalinConfig.Drec);
                dtypeid.Value = dtype != null ? dtype.DFullName.ToString() : "";
                hiddtypeid.Value = dtype != null ? raldalinConfig.Drec.ToString() : "";
            }
            // Srec is resolved only for A8, V1 and V3 users; hidstype receives the record's
            // StypeID while hidstypeid keeps the Srec code.
            if (!string.IsNullOrEmpty(raldalinConfig.Srec) && (LoginUser.IsA8() || LoginUser.IsV1() || LoginUser.IsV3()))
            {
                var stype = erp.GetStypeInfoBySrec(RaldalinDB, raldalinConfig.Srec);
                stypeid.Value = stype != null ? stype.SFullName.ToString() : "";
                hidstype.Value = stype != null ? stype.StypeID.ToString() : "";
                hidstypeid.Value = stype != null ? raldalinConfig.Srec : "";

            }

            var erpProduct = SyncFactory.GetProduct(LoginUser.getLoginShopId.ToString());
            // Options are added only to an empty dropdown, so repeated loads don't append
            // duplicates; all three lists come from GetPriceTest on the same product object.
            if (PriceType.Items.Count <= 0)
            {
                PriceType.Items.AddRange(GetPriceTest(erpProduct));
            }
            if (MktPriceType.Items.Count <= 0)
            {
                MktPriceType.Items.AddRange(GetPriceTest(erpProduct));
            }
            if (CostPriceType.Items.Count <= 0)
            {
                CostPriceType.Items.AddRange(GetPriceTest(erpProduct));
            }
            PriceType.Value = raldalinConfig.PriceType.ToString();
            MktPriceType.Value = raldalinConfig.MktPriceType.ToString();
            CostPriceType.Value = raldalinConfig.CostPriceType.ToString();

            // 配送费用
            if (raldalinConfig.extCfg != null)
            {
                // An empty dlyFeePrec leaves delivery-fee sync unchecked. Otherwise the box is
                // ticked and, unlike the lookups above, hidptypeid keeps the code even when no
                // product record is found.
                if (string.IsNullOrEmpty(raldalinConfig.extCfg.dlyFeePrec))
                {
                    isSyncDly.Checked = false;
                }
                else
                {
                    isSyncDly.Checked = true;
                    var ptype = erp.GetPtypeInfoByPrec(RaldalinDB, raldalinConfig.extCfg.dlyFeePrec);
                    ptypeid.Value = ptype != null ? ptype.PFullName.ToString() : "";
                    hidptypeid.Value = raldalinConfig.extCfg.dlyFeePrec;
                }
            }
        }
    }
}
