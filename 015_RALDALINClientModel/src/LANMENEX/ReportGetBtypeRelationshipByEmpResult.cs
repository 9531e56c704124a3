using System.Collections.Generic;

namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 往来单位业务相关 返回参数
    /// </summary>
    public class ReportGetBtypeRelationshipByEmpResult
    {
        /// <summary>
        /// 有下单往来单位数
        /// </summary>
        public int downOrderCusCount { get; set; }

        /// <summary>
        /// 客户总数
        /// </summary>
        public int cusTotalCount { get; set; }

        /// <summary>
        /// 待发货客户数
        /// </summary>
        public int waitSendGoodsCusCount { get; set; }

        /// <summary>
        /// 统计集合
        /// </summary>
        public List<ReportGetBtypeRelationshipByEmpStatistics> statistics { get; set; }
    }

    /// <summary>
    /// 往来单位业务相关 返回参数统计对象
    /// </summary>
    public class ReportGetBtypeRelationshipByEmpStatistics
    {
        /// <summary>
        /// 时间轴
        /// </summary>
        public string date { get; set; }

        /// <summary>
        /// 有下单往来单位数
        /// </summary>
        public int downOrderCusCount { get; set; }

        /// <summary>
        /// 客户总数
        /// </summary>
        public int cusTotalCount { get; set; }
    }
}
