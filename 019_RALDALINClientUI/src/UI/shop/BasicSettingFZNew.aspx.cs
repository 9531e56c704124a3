/*
 * Fills the shop's basic settings form on every request, postbacks included, because Page_Load
 * calls bindInfo with no postback check. bindInfo copies the per-user flags into hidden inputs. It
 * then compares the login shop's authority text with raldalinConfig.Authority and, when they
 * differ, resets every sync switch, resets or creates extCfg, and saves the config through
 * RaldalinDal. The resulting config, the parsed authority and IsUpgrade are passed to the
 * csyncitem control. Stored codes are then resolved to names through the shop's IConfig, the price
 * selects are filled from the product source, and the delivery-fee product is shown when extCfg
 * names one.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.UI.Utils;
using System;
using System.Linq;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace RALDALIN.Client.UI.UI.shop
{
    public partial class BasicSettingFZNew : BasePage
    {
        /// <summary>
        /// Each flag is set in bindInfo and copied as "1" or "0" into its matching hidden input.
        /// Here IsDtype covers V1, V3, A8, YY and QF users but not FZ.
        /// </summary>
        public bool IsDtype;
        protected bool IsStype;
        protected bool IsPrice;
        protected bool IsMktPrice;
        protected bool IsCostPrice;

        /// <summary>
        /// Holds a default Authority until bindInfo replaces it with the parsed shop authority,
        /// which csyncitem also receives.
        /// </summary>
        public Authority authority = new Authority();

        protected void Page_Load(object sender, EventArgs e)
        {
            bindInfo();
        }

        private void bindInfo()
        {
            IsDtype = LoginUser.IsV1() || LoginUser.IsV3() || LoginUser.IsA8() || LoginUser.IsYY() || LoginUser.IsQF();
            IsStype = LoginUser.IsA8();
            IsPrice = getIsPrice();
            IsMktPrice = getIsMktPrice();
            IsCostPrice = getIsCostPrice();
            IsDtypeHidden.Value = IsDtype ? "1" : "0";
            IsStypeHidden.Value = IsStype ? "1" : "0";
            IsPriceHidden.Value = IsPrice ? "1" : "0";
            IsMktPriceHidden.Value = IsMktPrice ? "1" : "0";
            IsCostPriceHidden.Value = IsCostPrice ? "1" : "0";

            var ecshop = LoginUser.GetLoginShop;
            // Parsed before the comparison, so csyncitem gets the current shop authority whether
            // or not a reset happens.
            authority = ecshop.EcshopAuthorityText.ParseFormJson<Authority>();
            var db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinDal raldalinDal = new RaldalinDal();
            // db and iconfig are keyed by the login shop id, and every lookup and the save below
            // share them.
            IConfig iconfig = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString());
            //权限转换存储
            if (ecshop.EcshopAuthorityText != raldalinConfig.Authority)
            {
                // The new text is stored before UpdateConfig, so later loads compare equal and the
                // switches are cleared once per authority change. isSyncProduct and isSyncCustomer
                // are numeric and set to 0; the rest are booleans.
                raldalinConfig.Authority = ecshop.EcshopAuthorityText;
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
                //扩展配置
                if (raldalinConfig.extCfg == null)
                {
                    // A new extension object skips the four explicit resets of the else branch.
                    // After this block extCfg is never null, so the delivery-fee section at the
                    // end runs.
                    raldalinConfig.extCfg = new RaldalinConfigExtcfg();
                }
                else
                {
                    raldalinConfig.extCfg.isSyncPriceTrace = 0;//调价通知
                    raldalinConfig.extCfg.isSyncCancel = 0;//取消订单通知
                    raldalinConfig.extCfg.isSyncReturnedOrder = false;//退货订单通知
                    raldalinConfig.extCfg.isSyncReturnedOrderCallBack = false;//退货订单确认
                }
                // Persists the whole config, including the new Authority text.
                raldalinDal.UpdateConfig(db, raldalinConfig);
            }

            // Assigned after the reset, so the control sees the cleared switches whenever the
            // authority changed.
            csyncitem.raldalinConfig = raldalinConfig;
            csyncitem.authority = authority;
            csyncitem.IsUpgrade = raldalinConfig.IsUpgrade;

            // The raw codes go into the hidden inputs first. A block below clears its input to ""
            // when its code no longer resolves, and an empty code leaves the raw value.
            hidetypeid.Value = raldalinConfig.Erec;
            hidbtypeid.Value = raldalinConfig.Brec;
            hidktypeid.Value = raldalinConfig.Krec;
            hiddtypeid.Value = raldalinConfig.Drec;
            hidstypeid.Value = raldalinConfig.Srec;

            //下单计税方式
            lable_OrderTaxType.InnerText = EnumHelper.GetMemberDescription<OrderTaxType>(raldalinConfig.OrderTaxType);

            if (!string.IsNullOrEmpty(raldalinConfig.Erec))
            { //员工Erec
                // Example: Erec "E01" with no matching record sets both etypeid and hidetypeid to
                // "".
                var eInfo = iconfig.GetEmployeeInfoByErec(db, raldalinConfig.Erec);
                etypeid.Value = eInfo?.EFullName.ToString() ?? "";
                hidetypeid.Value = eInfo != null ? raldalinConfig.Erec.ToString() : "";
            }

            if (!string.IsNullOrEmpty(raldalinConfig.Brec))
            { //客户Brec
                var bInfo = iconfig.GetBtypeInfoByBrec(db, raldalinConfig.Brec);
                btypeid.Value = bInfo?.BFullName.ToString() ?? "";
                hidbtypeid.Value = bInfo != null ? raldalinConfig.Brec.ToString() : "";
            }

            if (!string.IsNullOrEmpty(raldalinConfig.Krec))
            { //仓库Krec
                var kInfo = iconfig.GetKtypeInfoByKrec(db, raldalinConfig.Krec);
                ktypeid.Value = kInfo?.KFullName.ToString() ?? "";
                hidktypeid.Value = kInfo != null ? raldalinConfig.Krec.ToString() : "";
            }

            if (!string.IsNullOrEmpty(raldalinConfig.Drec))
            {
                //付款方式存付款方式编号Drec字符串
                var dInfo = iconfig.GetDtypeInfoByDrec(db, raldalinConfig.Drec);
                dtypeid.Value = dInfo?.DFullName.ToString() ?? "";
                hiddtypeid.Value = dInfo != null ? raldalinConfig.Drec.ToString() : "";
            }

            // Only A8, V1 and V3 users get the Srec lookup, and other users keep the raw Srec in
            // hidstypeid. hidstype gets the record's StypeID rather than the Srec code.
            if (!string.IsNullOrEmpty(raldalinConfig.Srec) && (LoginUser.IsA8() || LoginUser.IsV1() || LoginUser.IsV3()))
            { //物流Srec
                var sInfo = iconfig.GetStypeInfoBySrec(db, raldalinConfig.Srec);
                stypeid.Value = sInfo?.SFullName.ToString() ?? "";
                hidstype.Value = sInfo?.StypeID.ToString() ?? "";
                hidstypeid.Value = sInfo != null ? raldalinConfig.Srec : "";
            }

            var iProduct = SyncFactory.GetProduct(LoginUser.getLoginShopId.ToString());
            // Only empty selects are filled, so options are not appended twice on postbacks. No
            // check is made here that the product source returned any price types.
            if (PriceType.Items.Count <= 0)
                PriceType.Items.AddRange(GetPriceTest(iProduct));
            if (MktPriceType.Items.Count <= 0)
                MktPriceType.Items.AddRange(GetPriceTest(iProduct));
            if (CostPriceType.Items.Count <= 0)
                CostPriceType.Items.AddRange(GetPriceTest(iProduct));
            // The saved values are assigned as they are, without checking that they match an
            // option.
            PriceType.Value = raldalinConfig.PriceType.ToString();
            MktPriceType.Value = raldalinConfig.MktPriceType.ToString();
            CostPriceType.Value = raldalinConfig.CostPriceType.ToString();

            //同步配送费
            if (raldalinConfig.extCfg != null)
            {
                // extCfg is null here only when the authority was unchanged and the stored config
                // has no extension object; the checkbox is then left untouched.
                if (string.IsNullOrEmpty(raldalinConfig.extCfg.dlyFeePrec))
                {
                    isSyncDly.Checked = false;
                }
                else
                {
                    // hidptypeid keeps dlyFeePrec even when the product lookup returns null and
                    // ptypeid is set to "".
                    isSyncDly.Checked = true;
                    var ptypeinfo = iconfig.GetPtypeInfoByPrec(db, raldalinConfig.extCfg.dlyFeePrec);
                    ptypeid.Value = ptypeinfo?.PFullName.ToString() ?? "";
                    hidptypeid.Value = raldalinConfig.extCfg.dlyFeePrec;
                }
            }
        }
    }
}
