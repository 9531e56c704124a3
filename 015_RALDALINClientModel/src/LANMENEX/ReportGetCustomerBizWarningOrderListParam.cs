namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// EC 应收账款超出预警下单相关列表参数
    /// </summary>
    public class ReportGetCustomerBizWarningOrderListParam : BasePageRequest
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

        /// <summary>
        /// 展示类型day7,overDay7,day15,overDay15,day30,overDay30
        /// </summary>
        public string disPlayType { get; set; }
    }
}
