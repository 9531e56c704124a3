namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 往来单位进销存
    /// </summary>
    public class ReportGetBtypeAnalysisParam
    {
        /// <summary>
        /// 客户Id
        /// </summary>
        public string erpCustomerId { get; set; }

        /// <summary>
        /// 客户编码
        /// </summary>
        public string erpCustomerNo { get; set; }

        /// <summary>
        /// 分销版客户Id
        /// </summary>
        public string ecCustomerId { get; set; }

        /// <summary>
        /// 开始时间
        /// </summary>
        public string startTime { get; set; }

        /// <summary>
        /// 结束时间
        /// </summary>
        public string endTime { get; set; }
        /// <summary>
        /// 是否显示统计数据
        /// 0.不显示，1.显示
        /// </summary>
        public string showStatistics { get; set; }
        /// <summary>
        /// 统计类型
        /// 1.按天统计，2.按周统计，3，按月统计
        /// </summary>
        public string statisticsType { get; set; }
    }
}
