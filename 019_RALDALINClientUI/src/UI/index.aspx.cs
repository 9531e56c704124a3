/*
 * Sends the logged-in shop to its role-specific or ERP-specific home page; when none applies, it
 * stays here and sets display flags and authority from the shop's configuration. Page_Load does
 * the routing and only then calls bindInfo, which may itself redirect to database setup when no
 * configuration exists. The subclasses override Page_Load to call bindInfo directly, so their
 * pages get the same flags and settings link without the role and ERP checks.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.UI.UI.shop.AlneRix;

namespace RALDALIN.Client.UI.UI
{
    public class index : BasePage
    {
        /// <summary>
        /// Stays false unless raldalinConfig and its extCfg exist and extCfg.isSyncCancel equals 1.
        /// </summary>
        protected bool isSyncCancel = false;//订单取消
        protected bool isSyncBuy = false;//采购单

        /// <summary>
        /// True when any of the add, update or delete supplier sync options is on; set in bindInfo.
        /// </summary>
        protected bool isSyncSupplier = false;
        /// <summary>
        /// True when any of the add, update or delete employee sync options is on; set in bindInfo.
        /// </summary>
        protected bool isSyncEmployee = false;

        /// <summary>
        /// Role checks run before the ERP-type checks, so a user passing IsFZ goes to indexFz.aspx
        /// even if their shop's ERP type is Kingdee7 or HBN.
        /// </summary>
        protected virtual void Page_Load(object sender, EventArgs e)
        {
            if (RALDALIN.Client.UI.Utils.LoginUser.IsFZ())
            {
                Response.Redirect("/UI/indexFz.aspx");
                // The return keeps bindInfo from running for a request that has already been
                // redirected.
                return;
            }
            if (RALDALIN.Client.UI.Utils.LoginUser.IsSP())
            {
                Response.Redirect("/UI/indexSP.aspx");
                return;
            }
            if (RALDALIN.Client.UI.Utils.LoginUser.IsYY() || RALDALIN.Client.UI.Utils.LoginUser.IsJalveVan())
            {
                Response.Redirect("/UI/indexYY.aspx");
                return;
            }
            // Only shops whose role checks all failed reach these ERP-type checks.
            if (ErpVersion.GetErpType(RALDALIN.Client.UI.Utils.LoginUser.getLoginShopId.ToString()) == EnumErpType.Kingdee7)
            {
                Response.Redirect("/UI/KingDee.aspx");
                return;
            }
            if (ErpVersion.GetErpType(RALDALIN.Client.UI.Utils.LoginUser.getLoginShopId.ToString()) == EnumErpType.HBN)
            {
                Response.Redirect("/UI/shop/AlneRix/index.aspx");
                return;
            }
            bindInfo();
        }

        protected void bindInfo()
        {
            // With no configuration the shop is sent to database setup, and nothing below runs, so
            // the later unguarded raldalinConfig reads cannot meet null.
            if (raldalinConfig == null)
            {
                Response.Redirect("/UI/shop/InitDB.aspx");
                return;
            }

            RaldalinUserEcshopResult result = RALDALIN.Client.UI.Utils.LoginUser.GetLoginShop;
            // Replaces the default Authority instance with one parsed from the shop's authority
            // JSON text.
            authority = result.EcshopAuthorityText.ParseFormJson<Authority>();
            isSyncCancel = raldalinConfig != null && raldalinConfig.extCfg != null;
            if (raldalinConfig!=null && raldalinConfig.extCfg!=null)
            {
                isSyncCancel = isSyncCancel && raldalinConfig.extCfg!=null;
                int _isSyncCancel = raldalinConfig.extCfg.isSyncCancel;
                isSyncCancel = isSyncCancel && 1 == _isSyncCancel;

                // isSyncBuy is copied only when extCfg exists; without extCfg it stays false even
                // if raldalinConfig.isSyncBuy is true.
                isSyncBuy = raldalinConfig.isSyncBuy;
            }

            // For example, with only the delete-employee option on, isSyncEmployee is still true.
            isSyncEmployee = raldalinConfig.isSyncEmployee || raldalinConfig.isSyncUpdateEmployee||raldalinConfig.isSyncDeleteEmployee;
            isSyncSupplier = raldalinConfig.isSyncSupplier || raldalinConfig.isSyncUpdateSupplier||raldalinConfig.isSyncDeleteSupplier;
        }

        /// <summary>
        /// 获取基础设置Url
        /// </summary>
        public string GetBaseSettingUrl
        {
            get
            {
                // Each ERP type maps to one settings page; FuZhuang and KebangMail share one page,
                // A81, A82 and HHERP share another, and any type not listed falls back to
                // BasicSetting.aspx.
                EnumErpType _enumErpType = ErpVersion.GetErpType(RALDALIN.Client.UI.Utils.LoginUser.getLoginShopId.ToString());
                switch (_enumErpType)
                {
                    case EnumErpType.A8:
                        return "/UI/shop/BasicSettingA8New.aspx";
                    case EnumErpType.V3:
                        return "/UI/shop/BasicSettingV3New.aspx";
                    case EnumErpType.V1:
                        return "/UI/shop/BasicSettingV1New.aspx";
                    case EnumErpType.S3:
                        return "/UI/shop/BasicSettingS3New.aspx";
                    case EnumErpType.Cangmei:
                        return "/UI/shop/BasicSettingCMNew.aspx";
                    case EnumErpType.GuanMai:
                        return "/UI/shop/BasicSettingGMNew.aspx";
                    case EnumErpType.FuZhuang:
                    case EnumErpType.KebangMail:
                        return "/UI/shop/BasicSettingFZNew.aspx";
                    case EnumErpType.YY:
                        return "/UI/shop/YY/BasicSettingYY.aspx";
                    case EnumErpType.YYT_JSS:
                        return "/UI/shop/JalveVan/BasicSettingJalveVan.aspx";
                    case EnumErpType.Qipai:
                        return "/UI/shop/BasicSettingQP.aspx";
                    case EnumErpType.QFang:
                        return "/UI/shop/BasicSettingQF.aspx";
                    case EnumErpType.Kingdee7:
                        return "/UI/shop/KingDee/BasicSettingKingDee.aspx";
                    case EnumErpType.SaiPan:
                        return "/UI/shop/BasicSettingSP.aspx";
                    case EnumErpType.D9:
                        return "/UI/shop/BasicSettingD9.aspx";
                    case EnumErpType.HBN:
                        return "/UI/shop/AlneRix/BasicSetting.aspx";
                    case EnumErpType.A81:
                    case EnumErpType.A82:
                    case EnumErpType.HHERP:
                        return "/UI/shop/BasicSettingHHNew.aspx";
                    default:
                        return "/UI/shop/BasicSetting.aspx";
                }
            }
        }

        /// <summary>
        /// Keeps the empty default when Page_Load redirects before bindInfo runs.
        /// </summary>
        public Authority authority = new Authority();
    }

    /// <summary>
    /// 赛盘首页
    /// </summary>
    public class indexSP : index
    {
        /// <summary>
        /// Skips the role and ERP redirects of the base Page_Load and only binds the flags.
        /// </summary>
        protected override void Page_Load(object sender, EventArgs e)
        {
            bindInfo();
        }
    }
    /// <summary>
    /// Page class that binds the same flags as index without running its redirects.
    /// </summary>
    public class KingDee : index
    {
        protected override void Page_Load(object sender, EventArgs e)
        {
            bindInfo();
        }
    }
    /// <summary>
    /// Page class that binds the same flags as index without running its redirects.
    /// </summary>
    public class indexYY : index
    {
        protected override void Page_Load(object sender, EventArgs e)
        {
            bindInfo();
        }
    }
    /// <summary>
    /// Page class that binds the same flags as index without running its redirects.
    /// </summary>
    public class indexFz : index
    {
        protected override void Page_Load(object sender, EventArgs e)
        {
            bindInfo();
        }
    }
}
