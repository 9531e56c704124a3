namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 获取经营状况参数条件
    /// </summary>
    public class ReportGetBusinessStatus
    {
        /// <summary>
        /// 业务员客户Id
        /// </summary>
        public string ecCusIds { get; set; }

        /// <summary>
        /// 开始时间
        /// </summary>
        public string startTime { get; set; }

        /// <summary>
        /// 结束时间
        /// </summary>
        public string endTime { get; set; }
    }
}
