namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// One row of employee commission detail. Amounts and times are strings, so callers must parse
    /// them before doing arithmetic or comparing dates. Both the middle-store IDs and the 弘象ERP IDs
    /// are carried, so a row can be matched on either side.
    /// </summary>
    public class ReportGetEmpBrokerageDetailResult
    {
        /// <summary>
        /// 中间库员工ID
        /// </summary>
        public string empId { set; get; }
        /// <summary>
        /// 中间库员工编码
        /// </summary>
        public string empNo { set; get; }
        /// <summary>
        /// 中间库员工名称
        /// </summary>
        public string empName { set; get; }
        /// <summary>
        /// 弘象ERP员工ID
        /// </summary>
        public string ecEmpId { set; get; }
        /// <summary>
        /// 弘象ERP员工编码
        /// </summary>
        public string ecEmpNo { set; get; }
        /// <summary>
        /// 弘象ERP员工名称
        /// </summary>
        public string ecEmpName { set; get; }
        /// <summary>
        /// 业务单号
        /// </summary>
        public string businessNo { set; get; }
        /// <summary>
        /// 金额总和
        /// </summary>
        public string salesAmount { set; get; }
        /// <summary>
        /// 用户提成总和
        /// </summary>
        public string brokerage { set; get; }
        /// <summary>
        /// 开始时间
        /// </summary>
        public string startTime { set; get; }
        /// <summary>
        /// 结束时间
        /// </summary>
        public string endTime { set; get; }
        /// <summary>
        /// 更新时间
        /// </summary>
        public string settleTime { set; get; }
    }
}
