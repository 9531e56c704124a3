using System.ComponentModel;

namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 分析数据排序类型
    /// </summary>
    public enum ReportGetAnalysisSortType
    {
        /// <summary>
        /// 销售数量升序
        /// </summary>
        [Description("销售数量升序")]
        SaleNum = 13,
        /// <summary>
        /// 销售数量降序
        /// </summary>
        [Description("销售数量降序")]
        SaleNumDesc = 3,
        /// <summary>
        /// 单据数量升序
        /// </summary>
        [Description("单据数量升序")]
        BillNum = 12,
        /// <summary>
        /// 单据数量降序
        /// </summary>
        [Description("单据数量降序")]
        BillNumDesc = 2,
        /// <summary>
        /// 销售金额升序
        /// </summary>
        [Description("销售金额升序")]
        SaleTotal = 11,
        /// <summary>
        /// 销售金额降序
        /// </summary>
        [Description("销售金额降序")]
        SaleTotalDesc = 1,
        /// <summary>
        /// 毛利升序
        /// </summary>
        [Description("毛利升序")]
        GrossProfit = 14,
        /// <summary>
        /// 毛利降序
        /// </summary>
        [Description("毛利降序")]
        GrossProfitDesc = 4,
        销售数量 = 15,
    }
}
