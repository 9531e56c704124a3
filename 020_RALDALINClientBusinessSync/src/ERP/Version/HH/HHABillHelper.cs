/*
 * Resolves a shop's payment method to an account-type record through the shop-specific IAType that
 * SyncFactory returns, then copies its aTypeId into the given ERP config. When no record is found
 * the config is left unchanged, so any AtypeId already set is kept.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH
{
    public class HHABillHelper
    {
        /// <summary>
        /// Looks up by payMannerID when it is non-empty and falls back to payName otherwise, so an
        /// empty id with a usable name can still match.
        /// </summary>
        public static void InitAtypeId(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, PayListItemResult payInfo)
        {
            IAType iAType = SyncFactory.GetAtype(cfg.shopID.ToString());
            AtypeModel atype = null;
            if (!string.IsNullOrEmpty(payInfo.payMannerID))
            {
                atype = iAType.GetAtypeByEcshopPayId(db, cfg.shopID, payInfo.payMannerID);
            }
            else
            {
                atype = iAType.GetAtypeByEcshopPayName(db, cfg.shopID, payInfo.payName);
            }
            if (atype != null)
            {
                erpcfg.AtypeId = atype.aTypeId;
            }
        }
        /// <summary>
        /// Wraps the id in a PayListItemResult with no name, so an empty id falls through to a name
        /// lookup with a null name.
        /// </summary>
        public static void InitAtypeId(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, string ecshopPayId)
        {
            HHABillHelper.InitAtypeId(db, cfg, erpcfg, new PayListItemResult()
            {
                payMannerID = ecshopPayId
            });

           
        }
        /// <summary>
        /// Name-only lookup, without the id-first check of the PayListItemResult overload.
        /// </summary>
        public static void InitAtypeIdByEcName(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, string ecshopPayName)
        {
            IAType iAType = SyncFactory.GetAtype(cfg.shopID.ToString());
            AtypeModel atype = null;
            atype = iAType.GetAtypeByEcshopPayName(db, cfg.shopID, ecshopPayName);
            if (atype == null)
            {
                return;
            }
            erpcfg.AtypeId = atype.aTypeId;
        }
    }
}
