/*
 * Prepares the QP basic-settings page whenever Page_Load runs by filling the DataInfo and PageInfo
 * models that the page reads. BindInfo computes the visibility flags from the user's type checks
 * and clears and saves the sync switches if the shop's authority text differs from the stored one.
 * It then passes the config and the authority to the csyncitem control. Finally it copies the
 * stored ids into DataInfo, replaces them with checked ids and ERP display names, and adds the tax
 * type, document maker, down-order flag, price options and delivery-fee item.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.UI.Models.BasicSettingQP;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.UI.Models;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.Utils;
using System.Linq.Expressions;
using RALDALIN.Client.Business.Sync;

namespace RALDALIN.Client.UI.UI.shop
{
    /// <summary>
    /// 基本设置(青苹果)
    /// </summary>
    public class BasicSettingQP : BasePage
    {
        public BasicInfo DataInfo;
        protected PageElementControl PageInfo;
        protected HtmlForm form1;
        protected syncitem csyncitem;
        public Authority authority = new Authority();
        /// <summary>
        /// Creates both models up front so BindInfo can assign their members without null checks.
        /// </summary>
        protected BasicSettingQP()
        {
            DataInfo = new BasicInfo();
            PageInfo = new PageElementControl();
        }
        protected void Page_Load(object sender, EventArgs e)
        {
            this.BindInfo();
        }
        private void BindInfo()
        {
            //是否展示部门
            this.PageInfo.DTypeValue = LoginUser.IsV1() || LoginUser.IsV3() || LoginUser.IsA8() || LoginUser.IsYY() || LoginUser.IsQF() || LoginUser.IsFZ()|| LoginUser.IsQP();

            //是否进销过
            this.PageInfo.STypeValue = LoginUser.IsA8() || LoginUser.IsQP();

            //是否启用成本价
            this.PageInfo.CostPriceValue = getIsCostPrice();
            this.PageInfo.PriceValue = getIsPrice();
            this.PageInfo.MktPriceValue = getIsMktPrice();

            var shop = LoginUser.GetLoginShop;
            authority = shop.EcshopAuthorityText.ParseFormJson<Authority>();

            var db = RALDALIN.Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinDal qctdal = new RaldalinDal();
            IConfig iconfig = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString());
            // A changed authority text is stored and each listed sync switch is turned off. The
            // extended options are then zeroed, or a new extCfg is attached, and the config is
            // saved; storing Authority first makes this run once per change.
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
            // The child control receives the same config object after any reset, with the parsed
            // authority and the IsUpgrade flag.
            this.csyncitem.raldalinConfig = raldalinConfig;
            this.csyncitem.authority = authority;
            this.csyncitem.IsUpgrade = raldalinConfig.IsUpgrade;
            // Raw stored codes; the lookups below overwrite each one that is non-empty.
            this.DataInfo.DTypeId = raldalinConfig.Drec;
            this.DataInfo.ETypeId = raldalinConfig.Erec;
            this.DataInfo.BTypeId = raldalinConfig.Brec;
            this.DataInfo.KTypeId = raldalinConfig.Krec;
            this.DataInfo.STypeId = raldalinConfig.Srec;

            // 设置订单税种展现
            DataInfo.TaxTypeName = EnumHelper.GetMemberDescription<OrderTaxType>(raldalinConfig.OrderTaxType);
            // The description and the enum value both derive from the one stored OrderTaxType.
            DataInfo.TaxType = EnumHelper.GetInstance<OrderTaxType>(raldalinConfig.OrderTaxType);

            //单据制单人
            var extInfo = RaldalinExtConfigList;
            // The maker's id is kept even when no employee matches; only its name is then empty.
            var documentMakerId = extInfo?.FirstOrDefault(x => x.KeyWord == ConstantSet.ETypeId);
            if (documentMakerId != null)
            {
                var erpEmployees = iconfig.GetEmployeeInfoByErec(db, documentMakerId.KeyValue);
                this.DataInfo.DocumentMakerId = documentMakerId.KeyValue;
                this.DataInfo.DocumentMakerName = erpEmployees != null ? erpEmployees.EFullName : "";
            }
            //是否下推订单
            var downOrder = RaldalinExtConfigList?.FirstOrDefault(x => x.KeyWord == ConstantSet.IsDownOrderZZHK);
            // True only for an existing entry whose KeyValue is exactly "1".
            DataInfo.DownOrderValue = downOrder != null && downOrder.KeyValue == "1";

            // Each lookup clears both id and name when no ERP record matches. For example, Brec
            // "B1" with no record gives BTypeId "" and BTypeName "".
            if (!string.IsNullOrEmpty(raldalinConfig.Erec))
            {
                var erpEmployees = iconfig.GetEmployeeInfoByErec(db, raldalinConfig.Erec);
                this.DataInfo.ETypeName = erpEmployees != null ? erpEmployees.EFullName : "";
                this.DataInfo.ETypeId = erpEmployees != null ? raldalinConfig.Erec : "";
            }
            if (!string.IsNullOrEmpty(raldalinConfig.Brec))
            {
                var erpBtype = iconfig.GetBtypeInfoByBrec(db, raldalinConfig.Brec);
                this.DataInfo.BTypeId = erpBtype != null ? raldalinConfig.Brec : "";
                this.DataInfo.BTypeName = erpBtype != null ? erpBtype.BFullName : "";
            }

            if (!string.IsNullOrEmpty(raldalinConfig.Krec))
            {
                var erpKtype = iconfig.GetKtypeInfoByKrec(db, raldalinConfig.Krec);
                this.DataInfo.KTypeId = erpKtype != null ? raldalinConfig.Krec : "";
                this.DataInfo.KTypeName = erpKtype != null ? erpKtype.KFullName : "";
            }

            if (!string.IsNullOrEmpty(raldalinConfig.Drec))
            {
                var erpDtype = iconfig.GetDtypeInfoByDrec(db, raldalinConfig.Drec);
                this.DataInfo.DTypeId = erpDtype != null ? raldalinConfig.Drec : "";
                this.DataInfo.DTypeName = erpDtype != null ? erpDtype.DFullName : "";
            }

            // Runs only for A8, V1, V3 or QP users. STypeId keeps the stored Srec even when the
            // lookup finds nothing.
            if (!string.IsNullOrEmpty(raldalinConfig.Srec) && (LoginUser.IsA8() || LoginUser.IsV1() || LoginUser.IsV3() || LoginUser.IsQP()))
            {
                var erpStype = iconfig.GetStypeInfoBySrec(db, raldalinConfig.Srec);
                this.DataInfo.STypeId = raldalinConfig.Srec;
                this.DataInfo.STypeName = erpStype != null ? erpStype.SFullName : "";
            }

            var iproduct = SyncFactory.GetProduct(LoginUser.getLoginShopId.ToString());

            // A single option list serves the price, market price and cost price selections that
            // follow.
            this.DataInfo.PriceItems = GetPriceTest(iproduct);

            this.DataInfo.PriceValue = raldalinConfig.PriceType;
            this.DataInfo.MktPriceValue = raldalinConfig.MktPriceType;
            this.DataInfo.CostPriceValue = raldalinConfig.CostPriceType;
            // With no extCfg the delivery-fee fields of DataInfo are left unset.
            if (raldalinConfig.extCfg == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(raldalinConfig.extCfg.dlyFeePrec))
            {
                this.DataInfo.SyncDly = false;
            }
            else
            {
                // Delivery-fee sync counts as on whenever dlyFeePrec is set. PTypeId keeps that
                // code, while PTypeName is empty when no ERP item matches.
                this.DataInfo.SyncDly = true;
                var erpPtype = iconfig.GetPtypeInfoByPrec(db, raldalinConfig.extCfg.dlyFeePrec);//同步快递
                this.DataInfo.PTypeId = raldalinConfig.extCfg.dlyFeePrec;
                this.DataInfo.PTypeName = erpPtype != null ? erpPtype.PFullName : "";
            }

        }




    }
}
