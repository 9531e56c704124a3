namespace RALDALIN.Client.Model.APIParam
{
    /// <summary>
    /// 确认收款
    /// </summary>
    public class ParamConfirmPayment
    {
        /// <summary>
        /// WMS单号（必传）
        /// <para>如果传新增时返回的单号,那么同一个相同WMSBillNo单号只能提交一次,多次提交视为无效</para>
        /// </summary>
        public string WMSBillNo { get; set; }
        /// <summary>
        /// ERP单据编码（没有必须传）
        /// </summary>
        public string ERPBillNo { get; set; }

        /// <summary>
        /// 是否确认已收款，1已收款，0未收款
        /// </summary>
        public string isPayment { get; set; }
        /// <summary>
        /// 支付方式
        /// </summary>
        public string paymentType { get; set; }

        /// <summary>
        /// 收款金额
        /// </summary>
        public string collectionAmount { get; set; }

        /// <summary>
        /// 图片URL
        /// </summary>
        public string orderpic { get; set; }
    }
}
