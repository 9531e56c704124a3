/*
 * Prepares the ERP config for importing a purchase bill. GetErpConfig loads the shop's base ERP
 * settings and maps the bill's supplier, storage and employee to ERP IDs, using the base settings
 * as defaults. SetStockAndStype may then override the expense item and the warehouse from those
 * mappings. Finally, the cargo position is looked up for the resulting warehouse. The override
 * only happens when the shop's extension settings hold a non-empty IPurchaseStypeByEType entry.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System.Linq;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.Base;
using RALDALIN.Client.Business.Sync.CustomEx;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8
{
    /// <summary>
    /// ERP采购相关功能辅助类
    /// </summary>
    public class IxsaVanBuyImportUtil
    {
        /// <summary>
        /// 根据配置信息，值班buyIndex单据数据获取转换的默认信息与BUYINDEX相关的额外信息对应值
        /// </summary>
        /// <returns></returns>
        public static RaldalinConfigErp GetErpConfig(IDataBase db, RaldalinConfig cfg, BuyIndexResult buy)
        {
            var erpcfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
            if (erpcfg == null)
            {
                // Without base settings nothing can be defaulted, so the import stops with a
                // BusinessException.
                throw new BusinessException("基础信息未配置,请前往“系统设置”中进行设置", -1);
            }
            var btype = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopSupplierId(db, cfg.shopID, buy.ownerID);
            var bid = btype == null || string.IsNullOrEmpty(btype.BtypeID) ? erpcfg.BTypeId : btype.BtypeID;
            // A supplier with no mapping stops the import here, so past this point bid is the
            // supplier's mapped BtypeID.
            if (btype == null || string.IsNullOrEmpty(btype.BtypeID))
            {
                throw new BusinessException("往来单位【" + buy.ownerName + "】未找到对应关系", -1);
            }
            var ktype = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpKtypeByEcShopStorageId(db, cfg.shopID, buy.storageID);
            // The warehouse and employee fall back to the base KTypeId and ETypeId when their
            // mapping is missing or has an empty ID.
            var kid = ktype == null || string.IsNullOrEmpty(ktype.KtypeID) ? erpcfg.KTypeId : ktype.KtypeID;
            var etype = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpEtypeByEcShopSalesManId(db, cfg.shopID, buy.employeeID);
            var eid = etype == null || string.IsNullOrEmpty(etype.EtypeID) ? erpcfg.ETypeId : etype.EtypeID;
            erpcfg.BTypeId = bid;
            erpcfg.KTypeId = kid;
            erpcfg.ETypeId = eid;

            // Runs after the defaults are written, so its overrides of STypeId and KTypeId take
            // effect.
            SetStockAndStype(db, cfg, erpcfg, btype, etype, ktype, buy.employeeID);

            // Reads KTypeId after any override, so the cargo position belongs to the final
            // warehouse.
            erpcfg.CargoID = new Order().GetCurrentCargoID(db, erpcfg.KTypeId);
            return erpcfg;
        }

        /// <summary>
        /// 设置采购入库业务员，仓库，费用项目
        /// </summary>
        /// <param name="erpcfg"></param>
        /// <param name="btype"></param>
        /// <param name="etype"></param>
        /// <param name="ktype"></param>
        protected static void SetStockAndStype(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, BtypeInfo btype, EtypeInfo etype, KtypeInfo ktype, string salesmanID)
        {
            // Leaves the config unchanged unless the IPurchaseStypeByEType setting has a non-empty
            // value.
            if (!isPurchaseStypeByEType(cfg))
            {
                return;
            }
            if (cfg == null || cfg.ExtInfo == null || cfg.ExtInfo.Count == 0)
            {
                return;
            }

            // ToEnum is given BelongStock as its default for the setting's value.
            PurchaseStypeByEType belongType = cfg.ExtInfo.FirstOrDefault(x => x.KeyWord == EnumIdentification.IPurchaseStypeByEType.ToString()).KeyValue.ToEnum(PurchaseStypeByEType.BelongStock);
            // BelongStock takes the expense item, and the warehouse if present, from the warehouse
            // mapping. A warehouse mapping without StypeID changes nothing.
            if (belongType == PurchaseStypeByEType.BelongStock)
            {
                if (ktype != null && !string.IsNullOrEmpty(ktype.StypeID))
                {
                    erpcfg.STypeId = ktype.StypeID;
                    if (!string.IsNullOrEmpty(ktype.KtypeID))
                    {
                        erpcfg.KTypeId = ktype.KtypeID;
                    }
                    return;
                }
                return;
            }
            // Values other than BelongStock and BelongEmployee leave the config unchanged.
            if (belongType != PurchaseStypeByEType.BelongEmployee)
            {
                return;
            }
            // An employee ID that is empty or "0" skips the employee mapping.
            if (!string.IsNullOrEmpty(salesmanID) && salesmanID.Trim() != "0")
            {
                if (etype != null && !string.IsNullOrEmpty(etype.StypeId))
                {
                    erpcfg.STypeId = etype.StypeId;
                    if (!string.IsNullOrEmpty(etype.KtypeId))
                    {
                        erpcfg.KTypeId = etype.KtypeId;
                    }
                }
            }
            // The supplier's expense item applies only when there is no employee mapping with an
            // EtypeID, and the supplier has an EtypeID other than "0" and a non-empty STypeId.
            if (btype != null && (etype == null || string.IsNullOrEmpty(etype.EtypeID)) && (!string.IsNullOrEmpty(btype.EtypeID) && btype.EtypeID != "0" && !string.IsNullOrEmpty(btype.STypeId)))
            {
                erpcfg.STypeId = btype.STypeId;
                if (!string.IsNullOrEmpty(btype.KtypeId))
                {
                    erpcfg.KTypeId = btype.KtypeId;
                }
                return;
            }
        }

        /// <summary>
        /// 采购入库业务员费用项目设置方式是否优先匹配员工配置
        /// </summary>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public static bool isPurchaseStypeByEType(RaldalinConfig cfg)
        {
            // True only when cfg has an IPurchaseStypeByEType entry with a non-empty value. The
            // value itself is parsed later in SetStockAndStype.
            if (cfg == null)
            {
                return false;
            }
            if (cfg.ExtInfo == null || cfg.ExtInfo.Count == 0)
            {
                return false;
            }
            var val = cfg.ExtInfo.FirstOrDefault(x => x.KeyWord == EnumIdentification.IPurchaseStypeByEType.ToString());
            if (val == null || string.IsNullOrEmpty(val.KeyValue))
            {
                return false;
            }
            return true;
        }
    }
}
