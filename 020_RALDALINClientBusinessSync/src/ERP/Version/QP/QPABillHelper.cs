/*
 * Sets the ERP account type ID on an ERP config from a shop's payment method, looked up through
 * the shop's version-specific IAType handler. The five-argument InitAtypeId tries the payment ID
 * first, then the payment name. If neither gives a non-empty aTypeId, it leaves AtypeId untouched.
 */
using System;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Business.Sync.ERP.Interface;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QP
{
    public class QPABillHelper
    {
        public static void InitAtypeId(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, string payMannerID, string payName)
        {
            var atypeService = SyncFactory.GetAtype(cfg.shopID.ToString());
            AtypeModel atype = null;
            if (!string.IsNullOrWhiteSpace(payMannerID))
            {
                atype = atypeService.GetAtypeByEcshopPayId(db, cfg.shopID, payMannerID);
            }
            // The name is tried when the ID is blank, finds nothing, or finds an atype whose
            // aTypeId is empty.
            if (atype == null || string.IsNullOrEmpty(atype.aTypeId))
            {
                if (!string.IsNullOrWhiteSpace(payName))
                {
                    atype = atypeService.GetAtypeByEcshopPayName(db, cfg.shopID, payName);
                }
            }
            // Only a found atype with a non-empty aTypeId is assigned.
            if (atype != null && !string.IsNullOrEmpty(atype.aTypeId))
            {
                erpcfg.AtypeId = atype.aTypeId;
            }
        }

        public static void InitAtypeId(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, string ecshopPayId)
        {
            // Passing an empty name turns off the name fallback, so only the payment ID is tried.
            QPABillHelper.InitAtypeId(db, cfg, erpcfg, ecshopPayId, "");
        }
        public static void InitAtypeIdByEcName(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, string ecshopPayName)
        {
            var atype = SyncFactory.GetAtype(cfg.shopID.ToString()).GetAtypeByEcshopPayName(db, cfg.shopID, ecshopPayName);
            // Any atype that is found is assigned here, even one with an empty aTypeId; only a
            // null result keeps the old value.
            if (atype == null) { return; }
            erpcfg.AtypeId = atype.aTypeId;
        }
    }
}
