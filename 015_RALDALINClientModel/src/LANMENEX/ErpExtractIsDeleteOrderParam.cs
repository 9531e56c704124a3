namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// erp刷新单据状态参数
    /// </summary>
    public class ErpExtractIsDeleteOrderParam
    {
        /// <summary>
        /// 店铺Id
        /// </summary>
        public int shopId { get; set; }


        /// <summary>
        /// erp单据类型名称
        /// </summary>
        public string ErpOrderTypeName { get; set; }

        /// <summary>
        /// erp单据Id,如果有传Id 则是只刷新这个Id对应的记录
        /// </summary>
        public string ErpOrderId { get; set; }

        /// <summary>
        /// erp单据编码
        /// </summary>
        public string ErpOrderNo { get; set; }
    }
}
