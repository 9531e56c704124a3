namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 往来单位活跃度参数
    /// </summary>
    public class ReportGetBTypeActiveInfoParam
    {
        /// <summary>
        /// 开始日期
        /// </summary>
        public string startTime { get; set; }

        /// <summary>
        /// 结束日期
        /// </summary>
        public string endTime { get; set; }

        /// <summary>
        /// 统计方式(day月，month年)
        /// </summary>
        public string dateType { get; set; }
    }
}
