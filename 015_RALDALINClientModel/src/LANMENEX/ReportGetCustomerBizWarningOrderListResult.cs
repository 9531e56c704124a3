namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// EC 应收账款超出预警下单相关列表返回参数
    /// </summary>
    public class ReportGetCustomerBizWarningOrderListResult
    {
        /// <summary>
        /// EC 客户id
        /// </summary>
        public string cusId { get; set; }

        /// <summary>
        /// EC 客户no
        /// </summary>
        public string cusNo { get; set; }

        /// <summary>
        /// EC 客户name
        /// </summary>
        public string cusName { get; set; }

        /// <summary>
        /// EC 客户销售总额
        /// </summary>
        public string cusSalesNum { get; set; }

        /// <summary>
        /// EC 客户下单单据数
        /// </summary>
        public string cusBillNum { get; set; }

        /// <summary>
        /// EC 客户销售总额
        /// </summary>
        public string cusSalesTotal { get; set; }
    }
}
