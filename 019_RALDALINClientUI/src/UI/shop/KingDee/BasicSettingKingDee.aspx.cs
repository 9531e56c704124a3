/*
 * Builds the KingDee basic settings page on each request. Like the other shop settings pages, it
 * puts feature switches derived from the login user's type into hidden inputs and parses the
 * authority JSON. It also clears the sync flags and saves the config when the authority text has
 * changed, before the config reaches csyncitem. It then fills the employee, partner, warehouse,
 * department and sales type pickers from codes stored in raldalinConfig, resolving each code to a
 * display name through the shop's sync config object. Finally it fills the three price selects and
 * restores the delivery fee option.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.UI.Utils;

namespace RALDALIN.Client.UI.UI.shop.KingDee
{
    public partial class BasicSettingKingDee : BasePage
    {
        /// <summary>
        /// Replaced in bindInfo by the parsed authority JSON and passed to csyncitem.
        /// </summary>
        public RALDALIN.Client.Model.APIResult.Authority authority = new Model.APIResult.Authority();
        public bool IsDtype = false;
        protected bool IsStype = false;
        protected bool IsPrice = false;
        protected bool IsMktPrice = false;
        protected bool IsCostPrice = false;
        protected void Page_Load(object sender, EventArgs e)
        {
            bindInfo();
        }

        private void bindInfo()
        {
            // Same user type rules as the other settings page: six types enable department choice,
            // and only A8 enables sales type.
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

            var curres = LoginUser.GetLoginShop;

            authority = curres.EcshopAuthorityText.ParseFormJson<Model.APIResult.Authority>();

            var database = Business.Sync.MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RALDALIN.Client.Business.Sync.RALDALIN.RaldalinDal raldalinDal = new Business.Sync.RALDALIN.RaldalinDal();
            var baseConfig = Business.Sync.ERP.Version.SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString());
            // On a mismatch between the shop's authority text and the stored one, the new text is
            // stored, the listed sync flags are cleared and the config is saved, so later loads
            // skip this block.
            if (curres.EcshopAuthorityText != raldalinConfig.Authority)
            {
                raldalinConfig.Authority = curres.EcshopAuthorityText;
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
                if (raldalinConfig.extCfg == null) { raldalinConfig.extCfg = new Model.RaldalinConfigExtcfg(); }
                else
                {
                    raldalinConfig.extCfg.isSyncPriceTrace = 0;
                    raldalinConfig.extCfg.isSyncCancel = 0;
                    raldalinConfig.extCfg.isSyncReturnedOrder = false;
                    raldalinConfig.extCfg.isSyncReturnedOrderCallBack = false;
                }
                raldalinDal.UpdateConfig(database, raldalinConfig);
            }

            // Assigned before the child control's Load, which is when syncitem binds its
            // checkboxes from these values.
            csyncitem.raldalinConfig = raldalinConfig;
            csyncitem.authority = authority;
            csyncitem.IsUpgrade = raldalinConfig.IsUpgrade;

            //员工
            hidetypeid.Value = raldalinConfig.Erec;
            //往来
            hidbtypeid.Value = raldalinConfig.Brec;
            hidktypeid.Value = raldalinConfig.Krec;
            hiddtypeid.Value = raldalinConfig.Drec;
            hidstypeid.Value = raldalinConfig.Srec;
            // The hidden ids first hold the raw codes. Each non-empty code is then looked up, and
            // if the lookup returns null both the shown name and the hidden id become empty. For
            // example, an Erec of "0001" with no matching employee leaves both etypeid and
            // hidetypeid as "".
            if (!String.IsNullOrEmpty(raldalinConfig.Erec))
            {
                var etypeInfo = baseConfig.GetEmployeeInfoByErec(database, raldalinConfig.Erec);
                etypeid.Value = etypeInfo != null ? etypeInfo.EFullName.ToString() : "";
                hidetypeid.Value = etypeInfo != null ? raldalinConfig.Erec.ToString() : "";
            }

            if (!String.IsNullOrEmpty(raldalinConfig.Brec))
            {
                var btypeInfo = baseConfig.GetBtypeInfoByBrec(database, raldalinConfig.Brec);
                btypeid.Value = btypeInfo != null ? btypeInfo.BFullName.ToString() : "";
                hidbtypeid.Value = btypeInfo != null ? raldalinConfig.Brec.ToString() : ""; ;
            }

            //仓库
            if (!String.IsNullOrEmpty(raldalinConfig.Krec))
            {
                var ktypeInfo = baseConfig.GetKtypeInfoByKrec(database, raldalinConfig.Krec);
                ktypeid.Value = ktypeInfo != null ? ktypeInfo.KFullName.ToString() : "";
                hidktypeid.Value = ktypeInfo != null ? raldalinConfig.Krec.ToString() : ""; ;
            }

            //部门
            if (!String.IsNullOrEmpty(raldalinConfig.Drec))
            {
                var dtypeInfo = baseConfig.GetDtypeInfoByDrec(database, raldalinConfig.Drec);

                dtypeid.Value = dtypeInfo != null ? dtypeInfo.DFullName.ToString() : "";
                hiddtypeid.Value = dtypeInfo != null ? raldalinConfig.Drec.ToString() : ""; ;
            }

            //销售类型
            if (!string.IsNullOrEmpty(raldalinConfig.Srec) && (LoginUser.IsA8() || LoginUser.IsV1() || LoginUser.IsV3()))
            {
                // The sales type is resolved only for A8, V1 and V3 users. For other users
                // hidstypeid keeps the raw Srec set above, and stypeid is not set. hidstype
                // receives the looked-up StypeID, which is separate from the stored Srec code.
                var stypeInfo = baseConfig.GetStypeInfoBySrec(database, raldalinConfig.Srec);
                stypeid.Value = stypeInfo != null ? stypeInfo.SFullName.ToString() : "";
                hidstype.Value = stypeInfo != null ? stypeInfo.StypeID.ToString() : "";
                hidstypeid.Value = stypeInfo != null ? raldalinConfig.Srec : "";
            }

            // The shop's product sync object, used here only to build the price option lists.
            var proCtr = Business.Sync.ERP.Version.SyncFactory.GetProduct(LoginUser.getLoginShopId.ToString());

            // Options are added only while a list is empty, so a select that already holds items
            // is not filled a second time.
            if (PriceType.Items.Count <= 0)
            {
                PriceType.Items.AddRange(GetPriceTest(proCtr));//进销价
            }
            if (MktPriceType.Items.Count <= 0)
            {
                MktPriceType.Items.AddRange(GetPriceTest(proCtr));//零售价
            }
            if (CostPriceType.Items.Count <= 0)
            {
                CostPriceType.Items.AddRange(GetPriceTest(proCtr));//成本价
            }

            // Each stored price type number is selected as a string against the option values,
            // which requires the lists above to be filled first.
            PriceType.Value = raldalinConfig.PriceType.ToString();
            MktPriceType.Value = raldalinConfig.MktPriceType.ToString();
            CostPriceType.Value = raldalinConfig.CostPriceType.ToString();
            //是否同步运费
            if (raldalinConfig.extCfg != null)
            {
                // An empty dlyFeePrec means delivery fee sync is off. When it is set, the box is
                // checked and the product name is looked up. Unlike the other pickers, hidptypeid
                // keeps the code even if no product is found. With extCfg null, nothing here
                // changes isSyncDly.
                if (String.IsNullOrEmpty(raldalinConfig.extCfg.dlyFeePrec))
                {
                    isSyncDly.Checked = false;
                }
                else
                {
                    isSyncDly.Checked = true;
                    var ptypeInfo = baseConfig.GetPtypeInfoByPrec(database, raldalinConfig.extCfg.dlyFeePrec);
                    ptypeid.Value = ptypeInfo != null ? ptypeInfo.PFullName.ToString() : "";
                    hidptypeid.Value = raldalinConfig.extCfg.dlyFeePrec;
                }
            }

        }
    }
}
