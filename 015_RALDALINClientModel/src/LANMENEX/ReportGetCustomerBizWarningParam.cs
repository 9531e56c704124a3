namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 应收账款超出预警数据统计
    /// </summary>
    public class ReportGetCustomerBizWarningParam
    {
        /// <summary>
        /// erp业务员ID
        /// </summary>
        public string erpEmpId { get; set; }

        /// <summary>
        /// erp业务员编号
        /// </summary>
        public string erpEmpNo { get; set; }

        /// <summary>
        /// EC 员工ID
        /// </summary>
        public string ecEmpId { get; set; }

        /// <summary>
        /// EC 员工编号
        /// </summary>
        public string ecEmpNo { get; set; }
    }
}
