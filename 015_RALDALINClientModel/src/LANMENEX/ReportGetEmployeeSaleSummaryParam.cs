namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 团队分析参数对象
    /// </summary>
    public class ReportGetEmployeeSaleSummaryParam : BasePageRequest
    {
        /// <summary>
        /// EC 员工ID
        /// </summary>
        public string ecEmpId { get; set; }

        /// <summary>
        /// EC 员工编号
        /// </summary>
        public string ecEmpNo { get; set; }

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
