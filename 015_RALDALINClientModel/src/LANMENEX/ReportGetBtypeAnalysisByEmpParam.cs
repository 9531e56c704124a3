namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 经营简报
    /// </summary>
    public class ReportGetBtypeAnalysisByEmpParam
    {
        /// <summary>
        /// 业务员Id
        /// </summary>
        public string erpEmpId { get; set; }

        /// <summary>
        /// 业务员编码
        /// </summary>
        public string erpEmpNo { get; set; }

        /// <summary>
        /// EC 员工ID
        /// </summary>
        public string ecEmpId { get; set; }

        /// <summary>
        /// 分销版客户Ids(逗号隔开)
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
