namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// One uploaded bill with its sync attempt count and message.
    /// </summary>
    public class UpBillList
    {
        /// <summary>
        /// 电商单据号
        /// </summary>
        public string WMSBillNo { get; set; }

        /// <summary>
        /// 销售操作单号
        /// </summary>
        public string ERPBillNo { get; set; }

        /// <summary>
        /// 当前状态
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// 订单类型编码
        /// </summary>
        public string OrderType { get; set; }

        /// <summary>
        /// 订单类型名称
        /// </summary>
        public string OrderTypeName { get; set; }

        /// <summary>
        /// 上传时间
        /// </summary>
        public string UploadTime { get; set; }

        /// <summary>
        /// 上传尝试次数
        /// </summary>
        public int SyncCount { get; set; }
        /// <summary>
        /// 上传描述
        /// </summary>
        public string Message { get; set; }
    }
}
