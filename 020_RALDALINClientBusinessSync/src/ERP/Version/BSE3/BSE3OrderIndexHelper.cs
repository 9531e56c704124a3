/*
 * Turns an upload order type name into its numeric code or its display description, using
 * EnumUpOrderType as the source of both. UpOrderCode tries a fixed name table first. Failing that,
 * it treats the input as an enum member description and returns that member's integer value.
 * Anything unmatched comes back unchanged. UpOrderName uses only its fixed table, with the same
 * pass-through.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.Enum;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.BSE3
{
    public class BSE3OrderIndexHelper
    {
        /// <summary>
        ///     上传单据类型对应的Code
        /// </summary>
        public static readonly Dictionary<string, string> _orderTypeCode = new Dictionary<string, string>()
        {
            {"销售订单",((int)EnumUpOrderType.销售订单).ToString()},
            {"退货订单",((int)EnumUpOrderType.退货订单).ToString()},
            {"采购退货",((int)EnumUpOrderType.采购退货).ToString()},
            {"采购订单",((int)EnumUpOrderType.采购入库).ToString()},
            {"采购入库",((int)EnumUpOrderType.采购入库).ToString()},
        };

        /// <summary>
        /// 名称对应的描述
        /// </summary>
        public static readonly Dictionary<string, string> _orderTypeName = new Dictionary<string, string>()
        {
            {"销售订单", EnumHelper.GetMemberDescription<EnumUpOrderType>(EnumUpOrderType.销售订单)},
            {"退货订单", EnumHelper.GetMemberDescription<EnumUpOrderType>(EnumUpOrderType.退货订单)},
            {"采购退货",EnumHelper.GetMemberDescription<EnumUpOrderType>(EnumUpOrderType.采购退货)},
            {"采购订单",EnumHelper.GetMemberDescription<EnumUpOrderType>(EnumUpOrderType.采购入库)},
            {"采购入库",EnumHelper.GetMemberDescription<EnumUpOrderType>(EnumUpOrderType.采购入库)},
        };

        /// <summary>
        /// 根据订单上传单据类型获得返回枚举值
        /// </summary>
        /// <param name="orderCode"></param>
        /// <returns></returns>
        public static string UpOrderCode(string orderCode)
        {
            // A fixed-table hit wins, and both "采购订单" and "采购入库" yield the code of 采购入库. A null
            // orderCode makes ContainsKey throw ArgumentNullException.
            if (_orderTypeCode.ContainsKey(orderCode))
            {
                return _orderTypeCode[orderCode];
            }
            else
            {
                // Fallback: the keys of this map are passed to GetMemberValue as member names, and
                // its values are compared with the input as descriptions.
                var sorderstatus = EnumHelper.GetNamesAndDes<EnumUpOrderType>();
                string key = string.Empty;
                if (sorderstatus.Values.Contains(orderCode))
                {
                    foreach (var item in sorderstatus)
                    {
                        // If two members shared a description, the first one enumerated would
                        // decide the code.
                        if (item.Value == orderCode)
                        {
                            key = item.Key;
                            break;
                        }
                    }
                    return EnumHelper.GetMemberValue<EnumUpOrderType, int>(key).ToString(); ;
                }
                // Unknown input passes through, so a caller can get back a name rather than a
                // numeric code.
                return orderCode;
            }
        }

        /// <summary>
        /// There is no enum fallback here, so only the five table names are translated and every
        /// other value is returned as given.
        /// </summary>
        public static string UpOrderName(string orderCode)
        {
            if (_orderTypeName.ContainsKey(orderCode))
            {
                return _orderTypeName[orderCode];
            }
            else
            {
                return orderCode;
            }
        }
    }
}
