namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// Commission row per salesperson. All amounts are strings. The unsettled and settled amounts
    /// are separate fields, and nothing here checks that they add up to total.
    /// </summary>
    public class ReportGetEmpBrokerageResult
    {
        /// <summary>
        /// ERP 业务员ID
        /// </summary>
        public string empId { get; set; }

        /// <summary>
        /// ERP 业务员编号
        /// </summary>
        public string empNo { get; set; }

        /// <summary>
        /// ERP 业务员名称
        /// </summary>
        public string empName { get; set; }
        /// <summary>
        /// EC 员工Id（提成人）
        /// </summary>
        public string ecEmpId { get; set; }

        /// <summary>
        /// EC 员工编号（提成人）
        /// </summary>
        public string ecEmpNo { get; set; }
        /// <summary>
        /// EC 员工名称（提成人）
        /// </summary>
        public string ecEmpName { get; set; }
        /// <summary>
        /// 提成总额
        /// </summary>
        public string total { get; set; }
        /// <summary>
        /// 提成总额（未结算）
        /// </summary>
        public string unbrokerage { get; set; }
        /// <summary>
        /// 提成总额（已结算）
        /// </summary>
        public string brokerage { get; set; }
        /// <summary>
        /// 团队提成
        /// </summary>
        public string teamTotal { get; set; }

    }
}
