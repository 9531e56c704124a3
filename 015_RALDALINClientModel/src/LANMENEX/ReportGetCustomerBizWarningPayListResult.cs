namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 应收账款及预付款超出预警回款7天或 15天列表返回参数对象
    /// </summary>
    public class ReportGetCustomerBizWarningPayListResult
    {
        /// <summary>
        /// 分销版客户id
        /// </summary>
        public string ecCusId { get; set; }

        /// <summary>
        /// 客户ID
        /// </summary>
        public string cusId { get; set; }

        /// <summary>
        /// 客户编号
        /// </summary>
        public string cusNo { get; set; }

        /// <summary>
        /// 客户名称
        /// </summary>
        public string cusName { get; set; }

        /// <summary>
        /// 预付款超出金额
        /// </summary>
        public decimal cusOweTotal { get; set; }
    }
}
