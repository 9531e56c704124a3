/*
 * Picks the warehouse (ID, user code and full name) that an imported order line should ship from,
 * and strips a fixed set of punctuation from strings. The string overload calls the KtypeInfo
 * overload, which passes the order's StorageId to the storage-ID overload. That overload starts
 * from the ERP config's default warehouse and changes it only when the EnableMatchWarehouse
 * extension setting is true. The MatchWarehouseType setting then chooses between the product's own
 * warehouse and a lookup of the order's source storage through OrderImportUtil.GetKTypeInfo.
 */
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.Extension;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM
{
    public class CMOrderImportUtil
    {
        /// <summary>
        /// Returns only the warehouse ID from the full match, so the same rules and fallbacks
        /// apply.
        /// </summary>
        public static string GetMatchWarehouse(RaldalinConfig cfg, RaldalinConfigErp erpcfg, RaldalinProductRelations ptypeInfo, List<RaldalinStorageRelations> kTypeList, OrderDetailResult orderDetail)
        {
            return GetMatchWarehouseInfo(cfg,erpcfg, ptypeInfo, kTypeList, orderDetail).KtypeID;
        }

        /// <summary>
        /// 匹配仓库。
        /// 未启用仓库匹配时取默认发货仓。
        /// 仓库匹配规则：
        ///1、按商品仓库匹配：商品设置了仓库取商品的，否则取默认发货仓；
        ///2、按订单仓库匹配：按订单来源的仓库进行匹配。
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="ptypeInfo"></param>
        /// <param name="kTypeList"></param>
        /// <param name="orderDetail"></param>
        /// <returns></returns>
        public static KtypeInfo GetMatchWarehouseInfo(RaldalinConfig cfg, RaldalinConfigErp erpcfg, RaldalinProductRelations ptypeInfo, List<RaldalinStorageRelations> kTypeList, OrderDetailResult orderDetail)
        {
            // orderDetail must not be null, because its StorageId is read before any matching rule
            // runs.
            return GetMatchWarehouseInfo(cfg, erpcfg, ptypeInfo, kTypeList, orderDetail.StorageId);
        }
        public static KtypeInfo GetMatchWarehouseInfo(RaldalinConfig cfg, RaldalinConfigErp erpcfg, RaldalinProductRelations ptypeInfo, List<RaldalinStorageRelations> kTypeList, string storageId)
        {


            string defaultKtypeID = erpcfg.KTypeId;
            // The default result is built first, so every early return and every fallback branch
            // yields the ERP config's default warehouse.
            KtypeInfo res = new KtypeInfo()
            {
                KtypeID = defaultKtypeID,
                KFullName = erpcfg.KtypeInfo?.KFullName,
                KUserCode = erpcfg.KtypeInfo?.KUserCode
            };
            var config = cfg.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.EnableMatchWarehouse.ToString());
            // Matching is off when the setting is absent or its value does not convert to true.
            if (null == config || !config.KeyValue.ToBool())
            {
                return res;
            }
            // cfg.ExtInfo is known to be non-null here, because the enable setting was found in it
            // above.
            var setting = cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.MatchWarehouseType.ToString());
            // A missing or unparsable match type falls back to matching by order warehouse.
            MatchWarehouseEnum type = setting == null ? MatchWarehouseEnum.引用订单仓库 : setting.KeyValue.ToEnum(MatchWarehouseEnum.引用订单仓库);
            switch (type)
            {
                case MatchWarehouseEnum.引用商品仓库:
                    // ptypeInfo must be non-null in this branch; a blank product warehouse ID
                    // falls back to the ERP default warehouse.
                    if (!string.IsNullOrWhiteSpace(ptypeInfo.ktypeid))
                    {
                        res.KtypeID = ptypeInfo.ktypeid;
                        res.KUserCode = ptypeInfo.KUserCode;
                        res.KFullName = ptypeInfo.KFullName;
                    }
                    else
                    {
                        res.KtypeID = erpcfg.KTypeId;
                        res.KUserCode = erpcfg.KtypeInfo?.KUserCode;
                        res.KFullName = erpcfg.KtypeInfo?.KFullName;
                    }
                    break;
                case MatchWarehouseEnum.引用订单仓库:
                    // The lookup result must be non-null, because its ERP ID, number and name
                    // replace all three result fields.
                    var bill = OrderImportUtil.GetKTypeInfo(cfg, erpcfg, kTypeList, storageId);
                    res.KtypeID = bill.ERPType;
                    res.KUserCode = bill.ErpStorageNo;
                    res.KFullName = bill.ErpStorageName;
                    break;
            }

            return res;
        }
        /// <summary>
        /// Null or whitespace input returns an empty string; otherwise all nine characters are
        /// removed wherever they occur, so "a&lt;b&gt;/c#" becomes "abc".
        /// </summary>
        public static string SpecialCharactersFilter(string str)
        {
            if (string.IsNullOrWhiteSpace(str))
            {
                return string.Empty;
            }
            return str.Replace("\"", "")
                 .Replace("\\", "")
                 .Replace(">", "")
                 .Replace("<", "")
                 .Replace("&", "")
                 .Replace("#", "")
                 .Replace("[", "")
                 .Replace("]", "")
                 .Replace("/", "");
        }
    }
}
