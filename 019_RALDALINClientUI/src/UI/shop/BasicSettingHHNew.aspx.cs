/*
 * Fills the basic-settings page for the logged-in shop whenever Page_Load runs, writing values
 * straight into server controls. bindInfo first works out which optional sections apply from the
 * login user's type checks and mirrors each flag into a hidden field. It then parses the shop's
 * authority JSON and, if that text differs from the one stored in raldalinConfig, switches off the
 * sync options and saves the config. Next it resolves the stored Erec, Brec, Krec, Drec, Srec and
 * delivery-fee codes into display names through the IConfig lookups. Finally it fills the three
 * price lists and finds the sales-party record named in the extended config list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.ERP;
using RALDALIN.Client.UI.Models;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.Utils;

namespace RALDALIN.Client.UI.UI.shop
{
    /// <summary>
    /// 基本设置
    /// </summary>
    public class BasicSettingHHNew : BasicSetting
    {
        /// <summary>
        /// Name and id of the sales-party record, set at the end of bindInfo; they stay empty when
        /// there is no matching extended entry or no matching record.
        /// </summary>
        protected string CusParent = "";
        protected string CusParentId = "";
        protected string slt_orderState = "";
        protected void Page_Load(object sender, EventArgs e)
        {
            this.bindInfo();
        }

        private void bindInfo()
        {
            // Each flag below is written to its hidden field as the string "1" for true and "0"
            // for false.
            IsDtype = LoginUser.IsV1()||LoginUser.IsV3()||LoginUser.IsA8()|| LoginUser.IsYY()||LoginUser.IsQF() || LoginUser.IsFZ();
            IsStype = LoginUser.IsA8();
            IsPrice = getIsPrice();
            IsMktPrice = getIsMktPrice();
            IsCostPrice = getIsCostPrice();

            IsDtypeHidden.Value = IsDtype ? "1" : "0";
            IsStypeHidden.Value = IsStype ? "1" : "0";
            IsPriceHidden.Value = IsPrice ? "1" : "0";
            IsMktPriceHidden.Value = IsMktPrice ? "1" : "0";
            IsCostPriceHidden.Value = IsCostPrice ? "1" : "0";

            var shop = LoginUser.GetLoginShop;
            authority = shop.EcshopAuthorityText.ParseFormJson<Authority>();

            var db = RALDALIN.Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinDal qctdal = new RaldalinDal();
            IConfig iconfig = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString());
            // When the shop's authority text no longer matches the saved one, the new text is
            // stored, each sync switch listed below is turned off, and the config is saved.
            // Because Authority is updated before UpdateConfig, later loads see equal text and
            // skip this block until the authority changes again.
            if (shop.EcshopAuthorityText != raldalinConfig.Authority)
            {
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
                // With no extended config, a new RaldalinConfigExtcfg is attached instead. The
                // four extended sync options are only zeroed on an existing one.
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
                qctdal.UpdateConfig(db, raldalinConfig);
            }
            // Hidden ids start as the raw stored codes. Each lookup below replaces its id, or
            // clears it to "" when no ERP record matches: for example, Krec "K01" with no record
            // gives both ktypeid and hidktypeid "". An empty code skips its lookup and keeps that
            // empty value.
            hidetypeid.Value = raldalinConfig.Erec;
            hidbtypeid.Value = raldalinConfig.Brec;
            hidktypeid.Value = raldalinConfig.Krec;
            hiddtypeid.Value = raldalinConfig.Drec;
            hidstypeid.Value = raldalinConfig.Srec;
            slt_orderState = raldalinConfig.orderState;

            // 设置订单税种展现
            this.lable_OrderTaxType.InnerText = EnumHelper.GetMemberDescription<OrderTaxType>(raldalinConfig.OrderTaxType);

            if (!string.IsNullOrEmpty(raldalinConfig.Erec))
            {
                var erpEmployees = iconfig.GetEmployeeInfoByErec(db, raldalinConfig.Erec);
                etypeid.Value = erpEmployees != null ? erpEmployees.EFullName.ToString() : "";
                hidetypeid.Value = erpEmployees != null ? raldalinConfig.Erec.ToString() : "";
            }
            if (!string.IsNullOrEmpty(raldalinConfig.Brec))
            {
                var erpBtype = iconfig.GetBtypeInfoByBrec(db, raldalinConfig.Brec);
                btypeid.Value = erpBtype != null ? erpBtype.BFullName.ToString() : "";
                hidbtypeid.Value = erpBtype != null ? raldalinConfig.Brec.ToString() : "";
            }

            if (!string.IsNullOrEmpty(raldalinConfig.Krec))
            {
                var erpKtype = iconfig.GetKtypeInfoByKrec(db, raldalinConfig.Krec);
                ktypeid.Value = erpKtype != null ? erpKtype.KFullName.ToString() : "";
                hidktypeid.Value = erpKtype != null ? raldalinConfig.Krec.ToString() : "";
            }

            if (!string.IsNullOrEmpty(raldalinConfig.Drec))
            {
                var erpDtype = iconfig.GetDtypeInfoByDrec(db, raldalinConfig.Drec);
                dtypeid.Value = erpDtype != null ? erpDtype.DFullName.ToString() : "";
                hiddtypeid.Value = erpDtype != null ? raldalinConfig.Drec.ToString() : "";
            }

            // The Srec lookup runs only for A8, V1 or V3 users; for anyone else, hidstypeid keeps
            // the raw Srec. Unlike the other lookups, hidstype receives the record's StypeID
            // rather than the stored code.
            if (!string.IsNullOrEmpty(raldalinConfig.Srec) && (LoginUser.IsA8() || LoginUser.IsV1() || LoginUser.IsV3()))
            {
                var erpStype = iconfig.GetStypeInfoBySrec(db, raldalinConfig.Srec);
                stypeid.Value = erpStype != null ? erpStype.SFullName.ToString() : "";
                hidstype.Value = erpStype != null ? erpStype.StypeID.ToString() : "";
                hidstypeid.Value = erpStype != null ? raldalinConfig.Srec : "";
            }

            var iproduct = SyncFactory.GetProduct(LoginUser.getLoginShopId.ToString());

            // Each list is filled from GetPriceTest only while it is empty, so a request on which
            // it already holds items does not add the options again. The selected values below are
            // still set from the config on every load.
            if (PriceType.Items.Count <= 0)
            {
                PriceType.Items.AddRange(GetPriceTest(iproduct));
            }
            if (MktPriceType.Items.Count <= 0)
            {
                MktPriceType.Items.AddRange(GetPriceTest(iproduct));
            }
            if (CostPriceType.Items.Count <= 0)
            {
                CostPriceType.Items.AddRange(GetPriceTest(iproduct));
            }
            PriceType.Value = raldalinConfig.PriceType.ToString();
            MktPriceType.Value = raldalinConfig.MktPriceType.ToString();
            CostPriceType.Value = raldalinConfig.CostPriceType.ToString();
            // The delivery checkbox is checked exactly when dlyFeePrec is non-empty, and it is
            // left untouched when extCfg is null. hidptypeid keeps the stored code even when the
            // lookup finds nothing, in which case ptypeid shows an empty name.
            if (raldalinConfig.extCfg != null)
            {
                if (string.IsNullOrEmpty(raldalinConfig.extCfg.dlyFeePrec))
                {
                    isSyncDly.Checked = false;
                }
                else
                {
                    isSyncDly.Checked = true;
                    var erpPtype = iconfig.GetPtypeInfoByPrec(db, raldalinConfig.extCfg.dlyFeePrec);//同步快递
                    ptypeid.Value = erpPtype != null ? erpPtype.PFullName.ToString() : "";
                    hidptypeid.Value = raldalinConfig.extCfg.dlyFeePrec;
                }
            }

            //售达方
            var ffm = RaldalinExtConfigList?.FirstOrDefault(x => x.KeyWord == EnumIdentification.CuszTypeID.ToString());
            // CusParentId is taken from the found record rather than from KeyValue, so both
            // sales-party fields stay empty when the stored BtypeID matches no record.
            if (ffm != null)
            {
                var erpBType = iconfig.GetBtypeInfoByBTypeID(db, ffm.KeyValue);
                CusParent = erpBType != null ? erpBType.BFullName : "";
                CusParentId = erpBType != null ? erpBType.BtypeID : "";
            }
        }
    }
}
