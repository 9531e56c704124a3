namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 查询参数
    /// </summary>
    public class OrderGetProductSalesHistoryParam:BasePageRequest
    {
        /// <summary>
        /// 货品ID
        /// </summary>
        public string ecSkuId { get; set; }

        /// <summary>
        /// 往来户ID
        /// </summary>
        public string ecCusId { get; set; }

        /// <summary>
        /// 销售开始时间
        /// </summary>
        public string startTime { get; set; }

        /// <summary>
        /// 销售结束时间
        /// </summary>
        public string endTime { get; set; }

        /// <summary>
        /// 排序 desc = 降序 asc = 升序
        /// Erp 销售时间(单据日期)、Erp 单据编号、Erp 销售价(单据用货品单位价格)，
        /// Erp 销售数量（单据用货品单位数量）
        /// </summary>
        public string sortType { get; set; }
        /// <summary>
        /// erpcode
        /// </summary>
        public string orderCode { get; set; }
    }
}
