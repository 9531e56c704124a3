using System.ComponentModel;

namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 往来账款-客户活跃度-日期类型
    /// </summary>
    public enum ReportGetBTypeActiveInfoDateType
    {
        /// <summary>
        /// 每月
        /// </summary>
        [Description("月")]
        month = 1,
        /// <summary>
        /// 每年
        /// </summary>
        [Description("年")]
        year = 2,
        按日统计 = 3,
        按月统计 = month,
        月 = month,
    }
}
