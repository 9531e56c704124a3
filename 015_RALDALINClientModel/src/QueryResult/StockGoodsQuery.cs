namespace RALDALIN.Client.Model.QueryResult
{
    /// <summary>
    /// 单号库存
    /// </summary>
    public class StockGoodsQuery
    {
        /// <summary>
        /// 商品编码
        /// </summary>
        public string skuCode { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string skuName { get; set; }

        /// <summary>
        /// 批次号
        /// </summary>
        public string JobNumber { get; set; }

        /// <summary>
        /// 生产日期
        /// </summary>
        public string Med_ProductionDate { get; set; }

        /// <summary>
        /// 保质日期
        /// </summary>
        public string Med_EffectivePeriod { get; set; }

        /// <summary>
        /// 进价
        /// </summary>
        public string price { get; set; }

        /// <summary>
        /// 商品库存数
        /// </summary>
        public string qty { get; set; }

        /// <summary>
        /// 批次库存数
        /// </summary>
        public string batchQty { get; set; }

        /// <summary>
        /// 检验报告
        /// </summary>
        public string CheckReportNo { get; set; }
    }
}
