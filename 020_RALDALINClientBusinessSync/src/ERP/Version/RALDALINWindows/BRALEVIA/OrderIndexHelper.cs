/*
 * Converts three ERP bill-type labels into the upload order type's numeric code or enum
 * description, and returns any other label unchanged.
 */
using System;
using System.Collections.Generic;

using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.BRALEVIA
{
    public class OrderIndexHelper
    {
        protected static Dictionary<string, EnumUpOrderType> _EnumUpOrderType
        {
            get
            {
                // A new dictionary is built on every access, and keys must match exactly,
                // including the bracketed prefix, with no trimming.
                return new Dictionary<string, EnumUpOrderType>()
                 {
                      {"12[厂商入库单]",EnumUpOrderType.厂商入库单},
                      {"27[客户销售单]",EnumUpOrderType.客户销售单},
                      {"28[其他出库单]",EnumUpOrderType.其他出库单},
                 };
            }
        }

        /// <summary>
        /// For a known label such as "27[客户销售单]", it returns the enum's integer value as a string;
        /// an unknown label like "99[x]" comes back as "99[x]".
        /// </summary>
        public static string UpOrderCode(string orderCode)
        {
            if (_EnumUpOrderType.ContainsKey(orderCode))
                return ((int)_EnumUpOrderType[orderCode]).ToString();
            else
                return orderCode;
        }
        /// <summary>
        /// For a known label it returns the enum member's description from EnumHelper; otherwise it
        /// returns the input label unchanged.
        /// </summary>
        public static string UpOrderName(string orderCode)
        {

            if (_EnumUpOrderType.ContainsKey(orderCode))
                return EnumHelper.GetMemberDescription<EnumUpOrderType>(_EnumUpOrderType[orderCode]);
            else
                return orderCode;
        }

    }
}
