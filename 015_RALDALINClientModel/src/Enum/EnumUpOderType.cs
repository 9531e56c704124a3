/*
 * Maps document types to fixed integer codes, each labelled by a Chinese Description attribute.
 * The codes are explicit and out of sequence, so casting a stored number only gives a named member
 * when it equals one of these values exactly.
 */
using System;

namespace RALDALIN.Client.Model.Enum
{
    /// <summary>
    /// 单据类型
    /// </summary>
    public enum EnumUpOderType
    {
        /// <summary>
        /// Enum.GetValues returns members by numeric value, so that order differs from the
        /// declaration order here.
        /// </summary>
        [System.ComponentModel.Description("采购订单")]
        CGDD = 150,
        [System.ComponentModel.Description("采购单")]
        CGD = 34,
        [System.ComponentModel.Description("销售退货")]
        XSTHD = 45,
        [System.ComponentModel.Description("销售换货单")]
        XSHHD = 160,
        /// <summary>
        /// DBRKD (2101) and DBCKD (2102) are separate from the plain transfer code DBD (21), so a
        /// check against 21 matches neither.
        /// </summary>
        [System.ComponentModel.Description("调拨入库单")]
        DBRKD = 2101,
        [System.ComponentModel.Description("其他入库单")]
        QTRKD = 140,
        [System.ComponentModel.Description("报溢单")]
        BYD = 14,
        [System.ComponentModel.Description("获赠单")]
        HZD = 126,
        [System.ComponentModel.Description("分支机构调拨出库单")]
        FZJGDBCKD = 187,
        [System.ComponentModel.Description("调拨单")]
        DBD = 21,
        [System.ComponentModel.Description("组装与拆装单")]
        ZZYCZD = 16,
        [System.ComponentModel.Description("采购检验单")]
        CGJYD = 147,
        [System.ComponentModel.Description("销售订单")]
        XSDD = 151,
        [System.ComponentModel.Description("销售单")]
        XSD = 11,
        [System.ComponentModel.Description("调拨出库单")]
        DBCKD = 2102,
        [System.ComponentModel.Description("采购退货单")]
        CGTHD = 6,
        [System.ComponentModel.Description("采购换货单")]
        CGHHD = 161,
        [System.ComponentModel.Description("其他出库单")]
        QTCKD = 141,
        [System.ComponentModel.Description("报损单")]
        BSD = 9,
        [System.ComponentModel.Description("采购送检单")]
        CGSJD = 146,
        [System.ComponentModel.Description("赠送单")]
        ZSD = 139,
        [System.ComponentModel.Description("分支机构调拨入库单")]
        FZJGDBRKD = 188
    }
}
