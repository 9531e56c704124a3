/*
 * Maps ERP order-type codes, held as strings, to this program's upload order type in two forms:
 * the enum's integer value as text, and the enum member's description. UpOrderCode reads the first
 * table and UpOrderName reads the second. Both tables hold the same thirteen keys, so any code one
 * method recognises the other does too. An unknown code comes back unchanged from UpOrderCode,
 * while UpOrderName returns a fixed fallback label.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QSZG
{
    public class QSZGOrderIndexHelper
    {
        /// <summary>
        /// Each value is the enum's integer turned into text by concatenation with an empty string,
        /// so a member whose value is 5 is stored as "5". Keys are matched exactly, so " 41" or
        /// "041" are not found.
        /// </summary>
        public static readonly Dictionary<string, string> _orderTypeCode = new Dictionary<string, string>
        {
            {"41", ""+(int)EnumUpOrderType.调整B2B出库订单},
            {"106", ""+(int)EnumUpOrderType.鞋城出库单},
            {"107", ""+(int)EnumUpOrderType.销售出库单},
            {"108", ""+(int)EnumUpOrderType.ERP配货单},
            {"109", ""+(int)EnumUpOrderType.调拨出库单},
            {"110", ""+(int)EnumUpOrderType.盘点单},
            {"122", ""+(int)EnumUpOrderType.调拨入库单},
            {"1681", ""+(int)EnumUpOrderType.配货预出库单},
            {"1682", ""+(int)EnumUpOrderType.配货预入库},
            {"112", ""+(int)EnumUpOrderType.销售退货单},
            {"111", ""+(int)EnumUpOrderType.采购入库单},
            {"1658", ""+(int)EnumUpOrderType.入库调整单},
            {"1655", ""+(int)EnumUpOrderType.出库调整单},
        };


        /// <summary>
        /// Returns the mapped enum value as text for a known code and the input itself otherwise,
        /// so callers cannot tell an unmapped code from a mapped one by format alone. A null
        /// orderCode makes ContainsKey throw ArgumentNullException.
        /// </summary>
        public static string UpOrderCode(string orderCode)
        {
            if (_orderTypeCode.ContainsKey(orderCode))
            {
                return _orderTypeCode[orderCode];
            }
            return orderCode;
        }

        /// <summary>
        /// Holds the same keys as _orderTypeCode, with each description read once when the static
        /// field is initialised.
        /// </summary>
        public static readonly Dictionary<string, string> _orderTypeName = new Dictionary<string, string>
        {
            {"41",  EnumHelper.GetMemberDescription<EnumUpOrderType>(EnumUpOrderType.调整B2B出库订单)},
            {"106", EnumHelper.GetMemberDescription<EnumUpOrderType>(EnumUpOrderType.鞋城出库单)},
            {"107", EnumHelper.GetMemberDescription<EnumUpOrderType>(EnumUpOrderType.销售出库单)},
            {"108", EnumHelper.GetMemberDescription<EnumUpOrderType>(EnumUpOrderType.ERP配货单)},
            {"109", EnumHelper.GetMemberDescription<EnumUpOrderType>(EnumUpOrderType.调拨出库单)},
            {"110", EnumHelper.GetMemberDescription<EnumUpOrderType>(EnumUpOrderType.盘点单)},
            {"122", EnumHelper.GetMemberDescription<EnumUpOrderType>(EnumUpOrderType.调拨入库单)},
            {"1681", EnumHelper.GetMemberDescription<EnumUpOrderType>(EnumUpOrderType.配货预出库单)},
            {"1682", EnumHelper.GetMemberDescription<EnumUpOrderType>(EnumUpOrderType.配货预入库)},
            {"112", EnumHelper.GetMemberDescription<EnumUpOrderType>(EnumUpOrderType.销售退货单)},
            {"111", EnumHelper.GetMemberDescription<EnumUpOrderType>(EnumUpOrderType.采购入库单)},
            {"1658", EnumHelper.GetMemberDescription<EnumUpOrderType>(EnumUpOrderType.入库调整单)},
            {"1655", EnumHelper.GetMemberDescription<EnumUpOrderType>(EnumUpOrderType.出库调整单)},
        };

        /// <summary>
        /// Any code missing from _orderTypeName, including an empty string, gets the fixed label
        /// below.
        /// </summary>
        public static string UpOrderName(string orderCode)
        {
            if (_orderTypeName.ContainsKey(orderCode))
            {
                return _orderTypeName[orderCode];
            }
            return "其他单据";
        }

    }
}
