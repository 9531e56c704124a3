/*
 * Translates D9 document type codes into EnumUpOrderType values, either as the enum's integer
 * written as a string or as the member's description. The two dictionaries share the same keys, so
 * both lookups recognise the same codes, and "301" and "309" map to the same member. A code
 * missing from a dictionary is returned unchanged.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Business.Sync.ERP.Version.D9
{
    /// <summary>
    /// D9订单枚举
    /// </summary>
    public class D9OrderIndexHelper
    {
        //单据代码
        public static readonly Dictionary<string, string> _orderTypeCode = new Dictionary<string, string>() { 
            {"101",((int)EnumUpOrderType.D9机构收货).ToString()},
            {"102",((int)EnumUpOrderType.D9机构退货).ToString()},
            {"201",((int)EnumUpOrderType.销售单).ToString()},
            {"202",((int)EnumUpOrderType.销售退货).ToString()},
            {"301",((int)EnumUpOrderType.机构间调拨).ToString()},
            {"309",((int)EnumUpOrderType.机构间调拨).ToString()},
            {"303",((int)EnumUpOrderType.盘点损溢差异单).ToString()},
            {"304",((int)EnumUpOrderType.盘点损溢确认单).ToString()},
            {"305",((int)EnumUpOrderType.商品报损出库).ToString()},
            {"306",((int)EnumUpOrderType.商品报溢入库).ToString()},
            {"310",((int)EnumUpOrderType.D9入库调整单).ToString()}
        };

        //单据名称
        public static readonly Dictionary<string, string> _orderTypeName = new Dictionary<string, string>() { 
            {"101",EnumHelper.GetMemberDescription(EnumUpOrderType.D9机构收货)},
            {"102",EnumHelper.GetMemberDescription(EnumUpOrderType.D9机构退货)},
            {"201",EnumHelper.GetMemberDescription(EnumUpOrderType.销售单)},
            {"202",EnumHelper.GetMemberDescription(EnumUpOrderType.销售退货)},
            {"301",EnumHelper.GetMemberDescription(EnumUpOrderType.机构间调拨)},
            {"309",EnumHelper.GetMemberDescription(EnumUpOrderType.机构间调拨)},
            {"303",EnumHelper.GetMemberDescription(EnumUpOrderType.盘点损溢差异单)},
            {"304",EnumHelper.GetMemberDescription(EnumUpOrderType.盘点损溢确认单)},
            {"305",EnumHelper.GetMemberDescription(EnumUpOrderType.商品报损出库)},
            {"306",EnumHelper.GetMemberDescription(EnumUpOrderType.商品报溢入库)},
            {"310",EnumHelper.GetMemberDescription(EnumUpOrderType.D9入库调整单)}
        };


        /// <summary>
        /// For example, "201" gives ((int)EnumUpOrderType.销售单).ToString() and "999" gives "999". A
        /// null code makes ContainsKey throw ArgumentNullException.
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
        /// For an unknown code this returns the code itself rather than a description, and a null
        /// code throws as it does in UpOrderCode.
        /// </summary>
        public static string UpOrderName(string orderCode)
        {
            if (_orderTypeName.ContainsKey(orderCode))
            {
                return _orderTypeName[orderCode];
            }
            return orderCode;
        }
    }
}
