/*
 * Static helpers for order import: one chooses the ERP warehouse for an order line, and one strips
 * special characters from text. The warehouse choice starts from the ERP config default and stays
 * there unless the OpenStorageRelation extension setting is true. When that setting is true, the
 * MatchWarehouse setting decides between the goods' own warehouse and a lookup of the order's
 * storage id in the storage relations.
 */
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM
{
    /// <summary>
    /// 国脉订单下载工具类
    /// </summary>
    public class GMOrderImportUtil
    {
        /// <summary>
        /// 获取匹配的仓库
        /// </summary>
        public static string GetMatchWarehouse(RaldalinConfig cfg, RaldalinConfigErp erpcfg, RaldalinProductRelations ptypeInfo, List<RaldalinStorageRelations> kTypeList, OrderDetailResult orderDetail)
        {
            // Only the warehouse id from the chosen info is returned.
            var matchWarehouseInfo = GetMatchWarehouseInfo(cfg, erpcfg, ptypeInfo, kTypeList, orderDetail);
            return matchWarehouseInfo.KtypeID;
        }

        public static KtypeInfo GetMatchWarehouseInfo(RaldalinConfig cfg, RaldalinConfigErp erpcfg, RaldalinProductRelations ptypeInfo, List<RaldalinStorageRelations> kTypeList, OrderDetailResult orderDetail)
        {
            // Passes on the order's StorageId. A null orderDetail throws here.
            return GetMatchWarehouseInfo(cfg, erpcfg, ptypeInfo, kTypeList, orderDetail.StorageId);
        }

        public static KtypeInfo GetMatchWarehouseInfo(RaldalinConfig cfg, RaldalinConfigErp erpcfg, RaldalinProductRelations ptypeInfo, List<RaldalinStorageRelations> kTypeList, string storageId)
        {
            string kTypeId = erpcfg.KTypeId;
            KtypeInfo kTypeInfo = new KtypeInfo()
            {
                KtypeID = kTypeId,
                KFullName = erpcfg.KtypeInfo?.KFullName,
                KUserCode = erpcfg.KtypeInfo?.KUserCode,
            };

            // A missing setting, a null ExtInfo, or a value that ToBool reads as false all return
            // the ERP config default.
            RaldalinExtConfig openStorageRelation = cfg.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.OpenStorageRelation.ToString());
            if (openStorageRelation == null || !openStorageRelation.KeyValue.ToBool()) return kTypeInfo; //是否开启仓库对照关系 {19_1_默认开启(默认仓库对照关系),19_2_不开启(关闭仓库对照关系)}

            // ExtInfo cannot be null here, because a null list would already have returned at the
            // check above.
            RaldalinExtConfig matchWarehouseConfig = cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.MatchWarehouse.ToString());
            // A missing or unparsable setting falls back to 店铺仓库.
            MatchWarehouseEnum matchWarehouse = matchWarehouseConfig == null ? MatchWarehouseEnum.店铺仓库 : matchWarehouseConfig.KeyValue.ToEnum<MatchWarehouseEnum>(MatchWarehouseEnum.店铺仓库);  //匹配仓库的类型 {20_1_商家货品资料(商家货品档案),20_2_店铺仓库(门店匹配仓库)}

            if (matchWarehouse == MatchWarehouseEnum.商家货品资料)  //商家货品资料
            {
                // A blank ktypeid on the goods falls back to the ERP config default warehouse.
                if (!string.IsNullOrWhiteSpace(ptypeInfo.ktypeid))
                {
                    kTypeInfo.KtypeID = ptypeInfo.ktypeid;
                    kTypeInfo.KUserCode = ptypeInfo.KUserCode;
                    kTypeInfo.KFullName = ptypeInfo.KFullName;
                }
                else
                {
                    kTypeInfo.KtypeID = erpcfg.KTypeId;
                    kTypeInfo.KUserCode = erpcfg.KtypeInfo?.KUserCode;
                    kTypeInfo.KFullName = erpcfg.KtypeInfo?.KFullName;
                }
            }
            else if (matchWarehouse == MatchWarehouseEnum.店铺仓库)  //门店匹配仓库
            {
                // The storage relation found for storageId supplies the warehouse, with its
                // ERPType used as the KtypeID.
                var storageRelations = OrderImportUtil.GetKTypeInfo(cfg, erpcfg, kTypeList, storageId);
                kTypeInfo.KtypeID = storageRelations.ERPType;
                kTypeInfo.KUserCode = storageRelations.ErpStorageNo;
                kTypeInfo.KFullName = storageRelations.ErpStorageName;
            }
            // Any other enum value keeps the default set at the start.
            return kTypeInfo;
        }

        /// <summary>
        /// 去除字符中的特殊字符
        /// </summary>
        public static string SpecialCharactersFilter(string str)
        {
            // Null, empty or whitespace-only input returns an empty string rather than the spaces.
            if (string.IsNullOrWhiteSpace(str)) return string.Empty;

            // Removes every ", \, >, <, &, #, [, ] and / character, so "a<b>/c" becomes "abc".
            return str.Replace("\"", "").Replace("\\", "").Replace(">", "").Replace("<", "").Replace("&", "").Replace("#", "").Replace("[", "").Replace("]", "").Replace("/", "");
        }
    }
}
