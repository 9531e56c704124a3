namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// One salesperson row. Every count and amount is a string, so parse it before summing or
    /// sorting numerically, since string order puts "100" before "20".
    /// </summary>
    public class ReportGetEmpSaleResultListResult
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
        /// 新增客户数
        /// </summary>
        public string addCustomerCount { get; set; }

        /// <summary>
        /// 购买客户数
        /// </summary>
        public string buyCustomerCount { get; set; }

        /// <summary>
        /// 单据数
        /// </summary>
        public string billCount { get; set; }

        /// <summary>
        /// 单据金额
        /// </summary>
        public string billTotal { get; set; }

        /// <summary>
        /// 单据未税金额
        /// </summary>
        public string billUNTotal { get; set; }

        /// <summary>
        /// 单据税额
        /// </summary>
        public string billTaxedTotal { get; set; }

        /// <summary>
        /// 已到账金额
        /// </summary>
        public string ABillTotal { get; set; }
    }
}
