using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Business.Sync.Utils
{
    /// <summary>
    /// 判断ERP类型
    /// </summary>
    public class ErpVersion
    {
        /// <summary>
        /// 是否是A8版本
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public static bool IsA8(string shopId)
        {
            // Each check reads the store's configured "erpType" again; nothing is cached between
            // calls.
            EnumErpType erptype = GetErpType(shopId);
            return erptype == EnumErpType.A8;
        }

        /// <summary>
        /// 是否是V3版本（致远）
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public static bool IsV3(string shopId)
        {

            EnumErpType erptype = GetErpType(shopId);
            return EnumErpType.Zhiyuan == erptype;
        }

        /// <summary>
        /// 是否为S3版本
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public static bool IsS3(string shopId)
        {
            EnumErpType erptype = GetErpType(shopId);
            return EnumErpType.S3 == erptype;
        }

        /// <summary>
        /// 是否是中创软件
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public static bool IsV1(string shopId)
        {
            EnumErpType erptype = GetErpType(shopId);
            return EnumErpType.CTM == erptype;
        }

        /// <summary>
        /// 是否是辰帆（慧远）
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public static bool IsCM(string shopId)
        {
            EnumErpType erptype = GetErpType(shopId);
            return erptype == EnumErpType.BTB_CM;
        }

        /// <summary>
        /// 是否是galaxy(金蝶)
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public static bool IsGM(string shopId)
        {
            EnumErpType erptype = GetErpType(shopId);
            return erptype == EnumErpType.Galaxy;
        }


        /// <summary>
        /// 是否是D9（畅捷通 T+）
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public static bool IsD9(string shopId)
        {
            EnumErpType erptype = GetErpType(shopId);
            return EnumErpType.D9 == erptype;
        }

        /// <summary>
        /// 是否是汉辰
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public static bool IsHH(string shopId)
        {
            EnumErpType erptype = GetErpType(shopId);
            // Both the BTB_HH and HH types count as this ERP.
            return EnumErpType.BTB_HH == erptype || EnumErpType.HH == erptype;
        }

        /// <summary>
        /// 金蝶
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public static bool IsKingdee(string shopId)
        {
            EnumErpType erptype = GetErpType(shopId);
            // Covers both the KIS and K3 editions; use the edition-specific checks below to tell
            // them apart.
            return EnumErpType.Kingdee_KIS == erptype || EnumErpType.Kingdee_K3 == erptype;
        }

        /// <summary>
        /// KIS专业版
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public static bool IsKingdeeKIS(string shopId)
        {
            EnumErpType erptype = GetErpType(shopId);
            return EnumErpType.Kingdee_KIS == erptype;
        }

        /// <summary>
        /// K3旗舰版
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public static bool IsKingdeeK3(string shopId)
        {
            EnumErpType erptype = GetErpType(shopId);
            return EnumErpType.Kingdee_K3 == erptype;
        }


        /// <summary>
        /// 是否是复兹Heguang_FZ
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public static bool IsFZ(string shopId)
        {
            EnumErpType erptype = GetErpType(shopId);
            // True for any of the three Heguang FZ types, while IsFZDRP matches only the DRP one.
            return erptype == EnumErpType.Heguang_FZDRP || erptype == EnumErpType.Heguang_FZ || erptype == EnumErpType.Heguang_FZSale;
        }
        /// <summary>
        /// 是否是复兹（DRP版）
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public static bool IsFZDRP(string shopId)
        {
            EnumErpType erptype = GetErpType(shopId);
            return erptype == EnumErpType.Heguang_FZDRP;
        }

        /// <summary>
        /// 是否是森鹏（曙光行）
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public static bool IsSP(string shopId)
        {
            EnumErpType erptype = GetErpType(shopId);
            return erptype == EnumErpType.Senpon;
        }

        /// <summary>
        /// 是否是云徍（易云通）
        /// </summary>
        /// <returns></returns>
        public static bool IsYY(string shopId)
        {
            EnumErpType erptype = GetErpType(shopId);
            return erptype == EnumErpType.YunYong;
        }

        /// <summary>
        /// 是否是易云通plus
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public static bool IsJalveVan(string shopId)
        {
            EnumErpType erptype = GetErpType(shopId);
            return erptype == EnumErpType.YunYongPlus;
        }

        /// <summary>
        /// 是否是泉服
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public static bool IsQF(string shopId)
        {
            EnumErpType erptype = GetErpType(shopId);
            return erptype == EnumErpType.QF;
        }



        /// <summary>
        /// 是否是泉蹊(启蹊)
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public static bool IsQP(string shopId)
        {
            EnumErpType erptype = GetErpType(shopId);
            // This check compares against the TranSync type, not a QP-named value.
            return erptype == EnumErpType.TranSync;
        }



        /// <summary>
        /// 获取Erp类型
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public static EnumErpType GetErpType(string shopId)
        {
            // Reads the "erpType" app setting scoped to this shop id, so each store can be
            // configured with a different ERP.
            string type = WebConfigHelper.GetappSettings(shopId.ToString(), "erpType");
            // Whatever EnumHelper returns for a missing or unknown setting is what every Is check
            // above compares against.
            EnumErpType erptype = EnumHelper.GetInstance<EnumErpType>(type);
            return erptype;
        }
        /// <summary>
        /// 是否为汉辰无今进仓
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public static bool IsSYREREX(string shopId)
        {
            EnumErpType erptype = GetErpType(shopId);
            // SYREREX is a separate type, so IsHH returns false for it.
            return erptype == EnumErpType.SYREREX;
        }


    }
}
