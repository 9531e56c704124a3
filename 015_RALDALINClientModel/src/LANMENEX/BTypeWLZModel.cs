namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    ///往来账
    /// </summary>
    public class BTypeWLZModel
    {
        /// <summary>
        /// 电商往来户
        /// </summary>
        public int ecShopUserId { get; set; }

        /// <summary>
        /// ERPId
        /// </summary>
        public string erpBTypeId { get; set; }

        /// <summary>
        /// ERP编码
        /// </summary>
        public string userCode { get; set; }

        /// <summary>
        /// ERP往来户名称
        /// </summary>
        public string userName { get; set; }

        /// <summary>
        /// 应收金额
        /// </summary>
        public decimal amountReceivable { get; set; }

        /// <summary>
        /// 应付金额
        /// </summary>
        public decimal amountsPayable { get; set; }

        /// <summary>
        /// 已收金额
        /// </summary>
        public decimal yReceivable { get; set; }

        /// <summary>
        /// 已付金额
        /// </summary>
        public decimal yPay { get; set; }

        /// <summary>
        /// 余额
        /// </summary>
        public decimal? balance { get; set; }

        /// <summary>
        /// 应收额度
        /// </summary>
        public decimal arlimit { get; set; }

    }
}
