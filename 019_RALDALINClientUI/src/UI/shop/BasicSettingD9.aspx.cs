/*
 * Fills the shop's basic settings form on every request, postbacks included, because Page_Load
 * calls bindInfo with no postback check. bindInfo first copies the per-user flags into hidden
 * inputs. It then compares the login shop's authority text with raldalinConfig.Authority and, when
 * they differ, resets the sync switches and saves the config through RaldalinDal. Next it resolves
 * each stored code (Erec, Brec, Krec, Drec, Srec and the ETypeId extension entry) to a display
 * name through the shop's IConfig. Last, it fills the three price selects from the shop's product
 * source and replaces any saved price type that matches no option.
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
    public partial class BasicSettingD9 : BasePage
    {
        /// <summary>
        /// Each flag below is set in bindInfo and copied as "1" or "0" into the hidden input whose
        /// name adds "Hidden". IsDtype is true for V1, V3, A8, YY, QF or FZ users.
        /// </summary>
        public bool IsDtype;
        protected bool IsStype;
        protected bool IsPrice;
        protected bool IsMktPrice;
        protected bool IsCostPrice;
        /// <summary>
        /// Holds a default Authority until bindInfo replaces it with the JSON-parsed authority text
        /// of the login shop.
        /// </summary>
        public Authority authority = new Authority();
        protected void Page_Load(object sender, EventArgs e)
        {
            bindInfo();
        }

        private void bindInfo()
        {
            // IsStype is true only for A8 users, but the Srec lookup further down also runs for V1
            // and V3 users.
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

            // The shop's authority text is compared below with the copy saved in raldalinConfig, and
            // a mismatch turns the sync options off.
            var ecshop = LoginUser.GetLoginShop;
            // Only the raw text takes part in the comparison below. The parsed object is exposed
            // only through the public field.
            authority = ecshop.EcshopAuthorityText.ParseFormJson<Authority>();
            // db and iconfig are both keyed by the login shop id string, and every lookup and the
            // save below reuse them.
            var db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinDal raldalinDal = new RaldalinDal();
            IConfig iconfig = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString());
            //权限转换存储
            if (ecshop.EcshopAuthorityText != raldalinConfig.Authority)
            {
                // Authority is stored before the save, so the next load compares equal and the
                // reset runs once per authority change, not on every request. isSyncProduct and
                // isSyncCustomer are numeric and go to 0; the rest are booleans set to false.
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
                    // A newly created extension object does not get the four explicit resets of
                    // the else branch; it keeps whatever RaldalinConfigExtcfg's constructor sets.
                    raldalinConfig.extCfg = new RaldalinConfigExtcfg();
                }
                else
                {
                    raldalinConfig.extCfg.isSyncPriceTrace = 0;//调价通知
                    raldalinConfig.extCfg.isSyncCancel = 0;//取消订单通知
                    raldalinConfig.extCfg.isSyncReturnedOrder = false;//退货订单通知
                    raldalinConfig.extCfg.isSyncReturnedOrderCallBack = false;//退货订单确认
                }
                // Writes the whole config, including the new Authority text, to the shop database.
                raldalinDal.UpdateConfig(db, raldalinConfig);
            }

            // The raw codes go into the hidden inputs first. Each block below clears its input to
            // "" when its code no longer resolves, and an empty code skips its block and leaves
            // the raw value in place.
            hidetypeid.Value = raldalinConfig.Erec;
            hidbtypeid.Value = raldalinConfig.Brec;
            hidktypeid.Value = raldalinConfig.Krec;
            hiddtypeid.Value = raldalinConfig.Drec;
            hidstypeid.Value = raldalinConfig.Srec;

            //下单计税方式
            lable_OrderTaxType.InnerText = EnumHelper.GetMemberDescription<OrderTaxType>(raldalinConfig.OrderTaxType);

            // RaldalinExtConfigList may be null; the ?. then gives null and this block is skipped.
            var extConfig_ETypeId = RaldalinExtConfigList?.FirstOrDefault(x => x.KeyWord == ConstantSet.ETypeId);
            if (extConfig_ETypeId != null)
            {
                // ETypeName gets the employee's full name, or "" when the lookup returns null.
                // Unlike the Erec block below, hiddenETypeId keeps the raw KeyValue either way.
                var einfo = iconfig.GetEmployeeInfoByErec(db, extConfig_ETypeId.KeyValue); //员工名称、归属员工转换为编号               
                ETypeName.Value = einfo != null ? einfo.EFullName : "";
                hiddenETypeId.Value = extConfig_ETypeId.KeyValue;
            }

            if (!string.IsNullOrEmpty(raldalinConfig.Erec))
            { //员工Erec
                // Example: Erec "E01" with no matching record sets both etypeid and hidetypeid to
                // "", so neither a name nor a stale code is shown.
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

            // The Srec lookup runs only for A8, V1 or V3 users. For other users, hidstypeid keeps
            // the raw Srec from above, and stypeid and hidstype are left as they were.
            if (!string.IsNullOrEmpty(raldalinConfig.Srec) && (LoginUser.IsA8() || LoginUser.IsV1() || LoginUser.IsV3()))
            { //物流Srec
                var sInfo = iconfig.GetStypeInfoBySrec(db, raldalinConfig.Srec);
                stypeid.Value = sInfo?.SFullName.ToString()??"";
                // hidstype receives the record's StypeID, while hidstypeid receives the configured
                // Srec code.
                hidstype.Value = sInfo?.StypeID.ToString() ?? "";
                hidstypeid.Value = sInfo != null ? raldalinConfig.Srec : "";
            }

            var iProduct = SyncFactory.GetProduct(LoginUser.getLoginShopId.ToString());
            // This list serves only the empty check and the fallback value. Each empty select
            // below calls GetPriceTest again.
            var dropDownList = GetPriceTest(iProduct);
            // Throws before any select is filled when the product source returns no price types.
            if (dropDownList == null || !dropDownList.Any())
                throw new Exception("商品价格类型不能为空");
            // Only empty selects are filled, so options are not appended twice when a select
            // already holds items; this method runs on postbacks too.
            if (PriceType.Items.Count <= 0)
                PriceType.Items.AddRange(GetPriceTest(iProduct));
            if (MktPriceType.Items.Count <= 0)
                MktPriceType.Items.AddRange(GetPriceTest(iProduct));
            if (CostPriceType.Items.Count <= 0)
                CostPriceType.Items.AddRange(GetPriceTest(iProduct));
            // Fallback for all three settings is the first option's Value, converted by
            // ToInt32IfNullOrEmpty. Example: with options "1", "2" and "3" and a saved PriceType
            // of 5, FindByValue("5") finds nothing, so PriceType becomes 1. This method does not
            // save the substitution.
            var defaultSelectedValue = dropDownList.FirstOrDefault().Value.ToInt32IfNullOrEmpty();
            //数据库读取默认包含 高亮，现默认选中第一项
            if (PriceType.Items.FindByValue(raldalinConfig.PriceType.ToString()) == null)
                raldalinConfig.PriceType = defaultSelectedValue;
            if (MktPriceType.Items.FindByValue(raldalinConfig.MktPriceType.ToString()) == null)
                raldalinConfig.MktPriceType = defaultSelectedValue;
            if (CostPriceType.Items.FindByValue(raldalinConfig.CostPriceType.ToString()) == null)
                raldalinConfig.CostPriceType = defaultSelectedValue;
            // Runs after the fallbacks, so each select's Value names one of that select's own
            // options.
            PriceType.Value = raldalinConfig.PriceType.ToString();
            MktPriceType.Value = raldalinConfig.MktPriceType.ToString();
            CostPriceType.Value = raldalinConfig.CostPriceType.ToString();
        }
    }
}
