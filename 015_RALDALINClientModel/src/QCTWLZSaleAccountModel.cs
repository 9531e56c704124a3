namespace RALDALIN.Client.Model
{
    /// <summary>
    /// One row of a sales account ledger. Reduce and Increase are the movements on the row, and
    /// Balance is the running value after it.
    /// </summary>
    public class QCTWLZSaleAccountModel
    {
        /// <summary>
        /// 销售日期
        /// </summary>
        public string BillDate { get; set; }

        /// <summary>
        /// 单据类型
        /// </summary>
        public string billType { get; set; }
        /// <summary>
        /// 单据类型Id
        /// </summary>
        public string billTypeId { get; set; }

        /// <summary>
        /// 单据编号
        /// </summary>
        public string BillCode { get; set; }

        /// <summary>
        /// 前端单号
        /// </summary>
        public string ecBillCode { get; set; }

        /// <summary>
        /// 总金额
        /// </summary>
        public decimal TotalMoney { get; set; }

        /// <summary>
        /// 结算状态
        /// </summary>
        public string JSState { get; set; }

        /// <summary>
        /// 未结算金额
        /// </summary>
        public decimal NoCompleteTotal { get; set; }

        /// <summary>
        /// 减少
        /// </summary>
        public decimal Reduce { get; set; }

        /// <summary>
        /// 发生
        /// </summary>
        public decimal Increase { get; set; }

        /// <summary>
        /// 余额
        /// </summary>
        public decimal Balance { get; set; }
    }
}
