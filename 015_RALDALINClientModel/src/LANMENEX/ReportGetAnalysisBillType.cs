using System.ComponentModel;

namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 分析数据查询单据类型
    /// </summary>
    public enum ReportGetAnalysisBillType
    {
        /// <summary>
        /// 全部
        /// </summary>
        [Description("全部")]
        All = 0,
        /// <summary>
        /// 出库单
        /// </summary>
        [Description("出库单")]
        Order = 1,
        /// <summary>
        /// 销售订单
        /// </summary>
        [Description("销售订单")]
        OrderM2 = 2,
        销售出库 = 3,
        所有开单_进销存单据明细 = 4,
        审核单 = 5,
        Qctsale = 6,
        sale = 7,
        销售发货 = 8,
    }
}
