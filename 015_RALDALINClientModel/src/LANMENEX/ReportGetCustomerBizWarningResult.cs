namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// EC 应收账款超出预警数据统计 返回对象
    /// </summary>
    public class ReportGetCustomerBizWarningResult
    {
        /// <summary>
        /// 下单数据统计
        /// </summary>
        public ReportGetCustomerBizWarningOrderResult order { get; set; }

        /// <summary>
        /// 预付款数据统计
        /// </summary>
        public ReportGetCustomerBizWarningPayResult pay { get; set; }
    }

    /// <summary>
    /// EC 应收账款超出预警下单数据统计 返回对象
    /// </summary>
    public class ReportGetCustomerBizWarningOrderResult
    {
        /// <summary>
        /// 7天客户数量
        /// </summary>
        public string day7 { get; set; }

        /// <summary>
        /// 大于7天客户数量
        /// </summary>
        public string overDay7 { get; set; }

        /// <summary>
        /// 15天客户数量
        /// </summary>
        public string day15 { get; set; }

        /// <summary>
        /// 大于15天客户数量
        /// </summary>
        public string overDay15 { get; set; }

        /// <summary>
        /// 30天客户数量
        /// </summary>
        public string day30 { get; set; }

        /// <summary>
        /// 大于30天客户数量
        /// </summary>
        public string overDay30 { get; set; }
    }

    /// <summary>
    /// EC 预付款7天超出预警数据统计 返回对象
    /// </summary>
    public class ReportGetCustomerBizWarningPayResult
    {
        /// <summary>
        /// 7天单据数
        /// </summary>
        public string day7 { get; set; }

        /// <summary>
        /// 7天账单数
        /// </summary>
        public string day7Bill { get; set; }

        /// <summary>
        /// 7天账单总额
        /// </summary>
        public string day7Money { get; set; }

        /// <summary>
        /// 15天单据数
        /// </summary>
        public string day15 { get; set; }

        /// <summary>
        /// 15天账单数
        /// </summary>
        public string day15Bill { get; set; }

        /// <summary>
        /// 15天账单总额
        /// </summary>
        public string day15Money { get; set; }
    }
}
