/*
 * Translates an order-type label into the numeric code string used for upload. UpOrderCode checks
 * the fixed _orderTypeCode table first, then falls back to the descriptions of EnumUpOrderType,
 * and returns the input unchanged when neither matches.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.HH;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.Enum;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SOLMEVIO
{
    public class SOLMEVIOOrderIndexHelper
    {
        /// <summary>
        /// Keys are Chinese order-type names; values are numeric codes already turned into strings,
        /// so a hit is returned without any conversion.
        /// </summary>
        public readonly static Dictionary<string, string> _orderTypeCode = new Dictionary<string, string>() {
            {"销售单", 11.ToString() },
            {"销售换货单", 160.ToString() },
            {"销售退货单", 45.ToString()},
            {"采购单", 34.ToString() },
            {"采购换货单", 161.ToString() },
            {"采购退货单", 6.ToString() },
            {"其他出库单", 141.ToString() },
            {"其他入库单", 140.ToString() }
            };
        public static string UpOrderCode(string orderCode)
        {
            //先检查字典内是否有该单据类型，有则直接返回对应编码
            if (_orderTypeCode.ContainsKey(orderCode))
                return _orderTypeCode[orderCode];
            // Fallback: a label equal to an enum member's description resolves to that member's
            // integer value as a string; any other input passes through unchanged.
            var orderInfo = EnumHelper.GetNamesAndDes<EnumUpOrderType>();

            var orderCodeName = String.Empty;
            if (orderInfo.Values.Contains(orderCode))
            {
                foreach (var item in orderInfo)
                {
                    if (item.Value == orderCode)
                    {
                        orderCodeName = item.Key;
                        break;
                    }

                }
                return EnumHelper.GetMemberValue<EnumUpOrderType, int>(orderCodeName).ToString();
            }
            return orderCode;

        }
    }
}
