namespace RALDALIN.Client.Model
{
    /// <summary>
    /// Current-account summary for one bill. The decimal amounts come from the ERP as they are, and
    /// nothing is computed here.
    /// </summary>
    public class QCTWLZModel
    {
        /// <summary>
        /// 系统单号
        /// </summary>
        public string BillNo { get; set; }

        /// <summary>
        /// 销售日期
        /// </summary>
        public string BillDate { get; set; }

        /// <summary>
        /// 总金额
        /// </summary>
        public decimal BillMoney { get; set; }

        /// <summary>
        /// 应付金额
        /// </summary>
        public decimal YYJE { get; set; }

        /// <summary>
        /// 已收金额
        /// </summary>
        public decimal SSJE { get; set; }

        /// <summary>
        /// 应收金额
        /// </summary>
        public decimal YSJE { get; set; }

        /// <summary>
        /// 往来余额
        /// </summary>
        public decimal WLYE { get; set; }
    }
}
