namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// 获取积分变更记录返回
    /// </summary>
    public class IntegralDetailResult
    {
        /// <summary>
        /// 单据号
        /// </summary>
        public string billCode { get; set; }
        /// <summary>
        /// 单据日期
        /// </summary>
        public string billDate { get; set; }
        /// <summary>
        /// 1原始充值，2余额支付，3店内退款
        /// </summary>
        public string billType { get; set; }
        /// <summary>
        /// 积分
        /// </summary>
        public decimal integral { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }
    }
}
