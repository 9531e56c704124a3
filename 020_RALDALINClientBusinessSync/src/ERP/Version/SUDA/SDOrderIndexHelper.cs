/*
 * Translates SUDA business document types into the upload order types used by the sync. The enum
 * values are the SUDA type numbers, and the dictionary maps most of them to an EnumUpOrderType.
 * UpOrderCode and UpOrderName look a type up there and fall back to the SUDA value itself when it
 * has no mapping. XSKD and XKKD both map to 销售出库, and KCBDD has no entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SUDA
{
    /// <summary>
    /// 单据类型
    /// </summary>
    public class SDOrderIndexHelper
    {
        /// <summary>
        /// 苏打单据类型
        /// </summary>
        public enum SDBusinessType
        {
            /// <summary>
            /// 采购收货
            /// </summary>
            [Description("采购收货")]
            CGSHD = 4,
            /// <summary>
            /// 采购退货
            /// </summary>
            [Description("采购退货")]
            CGTHD = 92,
            /// <summary>
            /// 销售出库
            /// </summary>
            [Description("销售出库")]
            XSKD = 14,
            /// <summary>
            /// 销售退货
            /// </summary>
            [Description("销售退货")]
            XSTHD = 93,
            /// <summary>
            /// 调拨
            /// </summary>
            [Description("调拨")]
            DBD = 26,
            /// <summary>
            /// 盘点
            /// </summary>
            [Description("盘点")]
            PDD = 30,
            /// <summary>
            /// 配送出库单
            /// </summary>
            [Description("配送出库订单")]
            KCBDD=81,
            /// <summary>
            /// 其他入库
            /// </summary>
            [Description("其他入库")]
            QTRKD = 811,
            /// <summary>
            /// 其他出库
            /// </summary>
            [Description("其他出库")]
            QTCKD = 812,
            /// <summary>
            /// 销价出库
            /// </summary>
            [Description("销价出库")]
            XKKD = 813,
        }

        /// <summary>
        /// 英文ERP单据类型转换功能
        /// </summary>
        public static readonly Dictionary<SDBusinessType, EnumUpOrderType> _EnumUpOderType = new Dictionary<SDBusinessType, EnumUpOrderType>
        {
            { SDBusinessType.CGSHD,EnumUpOrderType.采购入库},
            { SDBusinessType.CGTHD,EnumUpOrderType.采购退货},

            { SDBusinessType.XSKD,EnumUpOrderType.销售出库},
            { SDBusinessType.XSTHD,EnumUpOrderType.销售退货},

            { SDBusinessType.XKKD,EnumUpOrderType.销售出库},

            { SDBusinessType.DBD,EnumUpOrderType.调拨单},

            { SDBusinessType.PDD,EnumUpOrderType.盘点单},

            { SDBusinessType.QTRKD,EnumUpOrderType.其它入库单},
            { SDBusinessType.QTCKD,EnumUpOrderType.其它出库单},
        };

        /// <summary>
        /// Returns the mapped upload type's integer as text, or the SUDA number when the type is
        /// unmapped; KCBDD gives "81".
        /// </summary>
        public static string UpOrderCode(SDBusinessType orderCode)
        {
            // ContainsKey is checked first so that an unmapped type reaches the fallback instead
            // of the dictionary indexer.
            if (_EnumUpOderType.ContainsKey(orderCode))
            {
                return ((int)_EnumUpOderType[orderCode]).ToString();
            }
            return ((int)orderCode).ToString();
        }

        /// <summary>
        /// Returns the description EnumHelper gives for the mapped upload type, or for the SUDA
        /// member when the type is unmapped. So KCBDD is named from its own Description attribute,
        /// and XKKD gets the same name as XSKD.
        /// </summary>
        public static string UpOrderName(SDBusinessType orderCode)
        {
            if (_EnumUpOderType.ContainsKey(orderCode))
            {
                return EnumHelper.GetMemberDescription<EnumUpOrderType>(_EnumUpOderType[orderCode]);
            }
            return EnumHelper.GetMemberDescription<SDBusinessType>(orderCode);
        }
    }
}
