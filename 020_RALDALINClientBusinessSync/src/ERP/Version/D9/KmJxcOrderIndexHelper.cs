/*
 * Maps document type names, as exact strings, to EnumUpOrderType values as an integer string or a
 * member description, and passes unknown names through unchanged. "机构间调拨" and "店内调拨" resolve to
 * the same member.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Business.Sync.ERP.Version.D9
{
    /// <summary>
    /// 进销存订单枚举
    /// </summary>
    public class KmJxcOrderIndexHelper
    {
        //单据代码
        public static readonly Dictionary<string, string> _orderTypeCode = new Dictionary<string, string>() { 
            {"验收入库",((int)EnumUpOrderType.D9机构收货).ToString()},
            {"采购退货",((int)EnumUpOrderType.D9机构退货).ToString()},
            {"销售单",((int)EnumUpOrderType.销售单).ToString()},
            {"销售退货",((int)EnumUpOrderType.销售退货).ToString()},
            {"机构间调拨",((int)EnumUpOrderType.机构间调拨).ToString()},
            {"店内调拨",((int)EnumUpOrderType.机构间调拨).ToString()}
        };

        //单据名称
        public static readonly Dictionary<string, string> _orderTypeName = new Dictionary<string, string>() { 
            {"验收入库",EnumHelper.GetMemberDescription(EnumUpOrderType.D9机构收货)},
            {"采购退货",EnumHelper.GetMemberDescription(EnumUpOrderType.D9机构退货)},
            {"销售单",EnumHelper.GetMemberDescription(EnumUpOrderType.销售单)},
            {"销售退货",EnumHelper.GetMemberDescription(EnumUpOrderType.销售退货)},
            {"机构间调拨",EnumHelper.GetMemberDescription(EnumUpOrderType.机构间调拨)},
            {"店内调拨",EnumHelper.GetMemberDescription(EnumUpOrderType.机构间调拨)}
        };


        /// <summary>
        /// Returns the enum's integer as text for a known name, otherwise the input itself. Keys
        /// match by exact string, so extra spaces make a lookup miss.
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
        /// Returns the member description for a known name, otherwise the input itself.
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
