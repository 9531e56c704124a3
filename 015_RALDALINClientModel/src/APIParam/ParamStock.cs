namespace RALDALIN.Client.Model.APIParam
{
    /// <summary>
    /// Stock query. Several SKUs go in one comma-separated string, and stockType picks between the
    /// split-order call (0) and the push-order call (1).
    /// </summary>
    public class ParamStock
    {
        /// <summary>
        /// sku编码集（多个,隔开）
        /// </summary>
        public string skus { get; set; }
        /// <summary>
        /// 满足库存量编号，根据ERP配置传
        /// </summary>
        public string stockNo { get; set; }

        /// <summary>
        /// 查询类型 0:付款单拆单接口 1:付款单推单接口
        /// </summary>
        public int stockType { get; set; }
        /// <summary>
        /// 排序方式 desc asc 
        /// </summary>
        public string sortType { get; set; }
        /// <summary>
        /// 排序字段 stockNum/skuID
        /// </summary>
        public string sortField { get; set; }
    }
}
