using System;
using System.ComponentModel;

namespace RALDALIN.Client.Model.Enum
{
    /// <summary>
    /// Member order does not follow value order, and a value of 0 has no member, so a default
    /// instance is not one of these kinds. The numbers are kept explicitly, so a change here
    /// changes what is stored or exchanged for that kind.
    /// </summary>
    public enum EnumUpOrderType
    {
        /// <summary>
        /// Unknown sits far above every real kind, so it cannot collide with a real kind's number.
        /// </summary>
        [Description("未知类型")]
        Unknown = 9999999,
        /// <summary>
        /// A split kind's value is its parent's number with a two-digit suffix, 01 for the inbound
        /// side and 02 for the outbound side: parent 16 gives 1601 and 1602.
        /// </summary>
        [Description("组织与拆装单入库单")]
        ZZYCZDRKD = 1601,
        [Description("组织与拆装单出库单")]
        ZZYCZDCKD = 1602,
        [Description("采购订单")]
        CGDD = 150,
        [Description("采购单")]
        CGD = 34,
        [Description("销售退货单")]
        XSTHD = 45,
        [Description("销售换货单")]
        XSHHD = 160,
        /// <summary>
        /// Same pattern: parent 160 gives 16001 inbound and 16002 outbound.
        /// </summary>
        [Description("销售换货入库单")]
        XSHHRKD = 16001,
        [Description("销售换货出库单")]
        XSHHCKD = 16002,
        /// <summary>
        /// Parent 21 gives 2101 inbound and 2102 outbound.
        /// </summary>
        [Description("调拨入库单")]
        DBRKD = 2101,
        [Description("其他入库单")]
        QTRKD = 140,
        [Description("报溢单")]
        BYD = 14,
        [Description("获赠单")]
        HZD = 126,
        [Description("分支机构调拨出库单")]
        FZJGDBCKD = 187,
        [Description("调拨单")]
        DBD = 21,//调拨单
        [Description("组装与拆装单")]
        ZZYCZD = 16,
        [Description("盘点单")]
        PDD  = 30,
        [Description("采购检验单")]
        CGJYD   = 147,
        [Description("销售订单")]
        XSDD    = 151,
        [Description("销售单")]
	    XSD     = 11,
        [Description("调拨出库单")]
        DBCKD   = 2102,
        [Description("采购退货单")]
        CGTHD   = 6,
        [Description("采购换货单")]
        CGHHD   = 161,
        [Description("采购换货入库单")]
        CGHHRKD   = 16101,
        [Description("采购换货出库单")]
        CGHHCKD   = 16102,
        [Description("其他出库单")]
        QTCKD   = 141,
        [Description("报损单")]
        BSD     = 9,
        [Description("采购送检单")]
        CGSJD   = 146,
        [Description("赠送单")]
        ZSD = 139,
        [Description("分支机构调拨入库单")]
        FZJGDBRKD = 188,
        [Description("委托结算单")]
        WTJSD = 26,
        [Description("收款单")]
        SKD       = 4,
        [Description("领料单")]
        LLD = 152,
        [Description("退料单")]
        TLD = 153,
        [Description("完工入库单")]
        WGRKD = 154,
        [Description("委托发货单")]
        WTFHD = 240,
        [Description("委托退货单")]
        WTTHD = 242,
        [Description("受托收货单")]
        STSHD = 244,
        [Description("受托退货单")]
        STTHD = 246,
        [Description("组合品销售订单")]
        ZHPXSDD = 313,
        [Description("组合品销售出库单")]
        ZHPXSCKD = 12,
        [Description("组合品销售退货单")]
        ZHPXSTHD = 46,


         [Description("借进单")]//KD_IN
        JJD = 71,
        [Description("借进还出单")]//KD_OUT
        JJHCD = 72,
         [Description("借出单")]//SD_OUT
        JCD = 87,
         [Description("借出还回单")]//SD_IN
        JCHHD = 88,


        //新零售
        [Description("批发销售通知单")]
        PFXSTZD = 200101,
        [Description("批发销售出库单")]
        PFXSCKD = 200102,
        [Description("批发退货通知单")]
        PFTHTZD = 200011,
        [Description("批发退货入库单")]
        PFTHRKD = 200012,


        [Description("商品进货通知单")]
        SPJHTZD = 100001,
        [Description("商品进货入库单")]
        SPJHRKD = 100002,
        [Description("商品退货通知单")]
        SPTHTZD = 100111,
        [Description("商品退货出库单")]
        SPTHCKD = 100112,

        [Description("渠道调拨通知单")]
        QDDBTZD = 300301,

        /// <summary>
        /// Parent 300301 gives 30030101 inbound and 30030102 outbound.
        /// </summary>
        [Description("渠道调拨通知入库单")]
        QDDBTZRKD = 30030101,

        [Description("渠道调拨通知出库单")]
        QDDBTZCKD = 30030102,

        [Description("库存盈亏单")]
        KCYKD = 300025,


        [Description("商品移仓通知单")]
        SPYCTZD = 300501,

        /// <summary>
        /// Parent 300501 gives 30050101 inbound and 30050102 outbound.
        /// </summary>
        [Description("商品移仓通知入库单")]
        SPYCTZRKD = 30050101,

        [Description("商品移仓通知出库单")]
        SPYCTZCKD = 30050102,
        // ERP子版本：“委加入库”  名称改为“委外加工单”
    [Description("委外加工单")]
        WWJGD = 181,
	
    /// <summary>
    /// The tab before 184 is only whitespace and does not change the value.
    /// </summary>
    [Description("委外完工验收单")]
        WWWGYSD =	184,
    }
}
