namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 团队分析参数
    /// </summary>
    public class ReportGetEmpSaleResultList : BasePageRequest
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
        /// EC 员工姓名
        /// </summary>
        public string ecEmpName { get; set; }

        /// <summary>
        /// EC 员工Id 多个，隔开
        /// </summary>
        public string ecEmpIds { get; set; }

        /// <summary>
        /// 开始时间
        /// </summary>
        public string startTime { get; set; }

        /// <summary>
        /// 结束时间
        /// </summary>
        public string endTime { get; set; }

        /// <summary>
        /// 审核状态 0未审核 1已审核
        /// </summary>
        public string checkoutState { get; set; }

        /// <summary>
        /// 排序方式
        /// 销售额  ym_sale
        /// 退单额 ym_return
        /// 已收账款 ym_ar
        /// </summary>
        public string orderBy { get; set; }
    }
}
