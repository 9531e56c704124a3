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
        OrderM2 = 2
    }
}
