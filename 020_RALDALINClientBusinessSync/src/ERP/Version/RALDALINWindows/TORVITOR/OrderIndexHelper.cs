/*
 * Translates ERP bill-type strings into the upload order-type enum, returning either its numeric
 * code or its description. Any bill type not in the table is returned unchanged by both methods.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.Enum;
using System;
using System.Collections.Generic;
namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.TORVITOR
{
    public   class OrderIndexHelper
    {
        /// <summary>
        /// A new dictionary is built on every access. Lookups need an exact match that includes the
        /// numeric prefix, so a bill type without its "3-" style prefix passes through unmapped.
        /// </summary>
        protected static Dictionary<string, EnumUpOrderType> _EnumUpOrderType
        {
            get
            {
                return new Dictionary<string, EnumUpOrderType>() {
                  {"3-采购入库",EnumUpOrderType.采购入库},
                  {"4-采购退货",EnumUpOrderType.采购退货},
                  {"1-销售出库",EnumUpOrderType.销售出货},
                  {"2-销售退货",EnumUpOrderType.销售退货},
                  {"5-报损",EnumUpOrderType.自定义出库}
                };
            }
        }

        public static string UpOrderCode(string orderCode)
        {
            if (_EnumUpOrderType.ContainsKey(orderCode))
            {
                // A known key returns the enum member's integer value as a string, not the key.
                return ((int)_EnumUpOrderType[orderCode]).ToString();
            }
            return orderCode;

        }
        public static string UpOrderName(string orderCode)
        {
            if (_EnumUpOrderType.ContainsKey(orderCode))
            {
                // A known key returns the enum member's description. An unknown one returns the
                // raw bill type.
                return EnumHelper.GetMemberDescription<EnumUpOrderType>(_EnumUpOrderType[orderCode]);
            }

            return orderCode;
        }
    }
}
