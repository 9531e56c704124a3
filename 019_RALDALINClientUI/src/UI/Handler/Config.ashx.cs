/*
 * Answers two read-only configuration requests for the logged-in shop. GetConfig returns the whole
 * config from GetRaldalinConfig as it is. GetIsA8Config reduces that config, the login's ERP type
 * and the extended-config catalogue to three 0/1 flags for the guide page. The generic handler
 * entry point rejects every request, so output comes only from these named public methods through
 * write(..., true).
 */
using System.CodeDom;
using System.Linq;
using System.Web;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.UI.API;
using RALDALIN.Client.Model;
using RALDALIN.Client.UI.Models.Guide;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.ExtCfg;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.Price;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Infrastructure.DataBase;
namespace RALDALIN.Client.UI.UI.Handler
{
    /// <summary>
    /// Config 的摘要说明
    /// </summary>
    public class Config : BaseHandler
    {
        /// <summary>
        /// 是否是恺帝或金蝶kis版本
        /// </summary>
        /// <returns></returns>
        private bool IsErpType()
        {
            // True only for A8 or QP logins; GetIsA8Config returns it as isInquire and also
            // requires it before ordTypeStatus can be 1.
            return LoginUser.IsA8() || LoginUser.IsQP();
        }

        public override void handler(HttpContext context)
        {
            throw new ApiException("不支持的接口类型");
        }
        /// <summary>
        /// 获取二维码登录过来的配置界面
        /// </summary>
        public void GetConfig()
        {
            var sysConfig = GetRaldalinConfig();
            write(sysConfig, true);
        }

        public void GetIsA8Config()
        {
            bool ordTypeStatus = false;
            var sysConfig = GetRaldalinConfig();
            bool isInquire = IsErpType();
            // ExtInfo may be null; the null-conditional then gives null, so ordTypeStatus stays
            // false.
            var ordType = sysConfig.ExtInfo?.FirstOrDefault(x => x.KeyWord == EnumIdentification.AutoSelectStype.ToString());

            if (isInquire && ordType != null)
            {
                // Example: an A8 login with AutoSelectStype stored as "TagGroup" gives
                // ordTypeStatus 1, while a QP login with any other stored value gives 0.
                if (ordType.KeyValue == AutoSelectStypeByEType.TagGroup.ToString())
                {
                    ordTypeStatus = true;
                }
            }

            bool actGoodsSetType = false;
            // Any product sync option counts; isSyncProduct is numeric, so both 1 and 2 qualify.
            actGoodsSetType = sysConfig.isSyncProduct>0 || sysConfig.isSyncUpdateProduct || sysConfig.isSyncDeleteProduct || sysConfig.isSyncProductStatus;
            //添加商品设置操作人类型功能
            EnumErpType ErpTypes = ErpVersion.GetErpType(LoginUser.getLoginShopId.ToString());
            // The extended-config catalogue for this shop's ERP type must contain
            // AddActionLogtype, otherwise actGoodsSetType is forced to 0 even when product sync is
            // on.
            bool isset = ExtendedConfig.Get(ErpTypes.ToString()).Find(i => i.Identification == EnumIdentification.AddActionLogtype.ToString()) != null;
            actGoodsSetType = actGoodsSetType && isset;
            // Each flag is sent as 0 or 1 through ToIntByBoolean.
            var guideSettings = new
            {
                isInquire = isInquire.ToIntByBoolean(),
                ordTypeStatus = ordTypeStatus.ToIntByBoolean(),
                actGoodsSetType = actGoodsSetType.ToIntByBoolean()
            };
            write(guideSettings,true);
        }
    }
}
