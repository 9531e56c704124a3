using System.Collections.Generic;

namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 往来单位活跃度 返回
    /// </summary>
    public class ReportGetBTypeActiveInfoResult
    {
        /// <summary>
        /// 活跃客户数
        /// </summary>
        public int activeCusCount { get; set; }

        /// <summary>
        /// 客户总数
        /// </summary>
        public int cusCount { get; set; }

        /// <summary>
        /// 统计集合
        /// </summary>
        public List<ReportGetBTypeActiveInfoDetail> statistics { get; set; }
    }

    /// <summary>
    /// 往来单位活跃度 按统计方式
    /// </summary>
    public class ReportGetBTypeActiveInfoDetail
    {
        /// <summary>
        /// 时间轴
        /// </summary>
        public string date { get; set; }

        /// <summary>
        /// 指定统计方式内平均活跃度
        /// </summary>
        public decimal avgActiveDays { get; set; }
    }
}
