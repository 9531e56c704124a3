namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 发货单明细实体
    /// </summary>
    public class StockDeliveryDetail
    {
        /// <summary>
        /// 货品Id
        /// </summary>
        public string skuId { get; set; }

        /// <summary>
        /// 货品名称
        /// </summary>
        public string skuName { get; set; }

        /// <summary>
        /// 仓库id
        /// </summary>
        public string storageId { get; set; }

        /// <summary>
        /// 货品单位
        /// </summary>
        public string unit { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public string qty { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string comment { get; set; }
    }
}
