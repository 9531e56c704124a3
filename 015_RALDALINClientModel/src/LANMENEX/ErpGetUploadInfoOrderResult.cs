namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 获取Erp上传订单接口返回结果集
    /// </summary>
    public class ErpGetUploadInfoOrderResult
    {
        /// <summary>
        /// Erp单据数
        /// </summary>
        public int erpbillCount { get; set; }

        /// <summary>
        /// Erp单据金额
        /// </summary>
        public decimal erpbillQty { get; set; }

        /// <summary>
        /// 日志应上传单据数
        /// </summary>
        public int logBillCount { get; set; }

        /// <summary>
        /// 日志应上传单据金额
        /// </summary>
        public decimal logBillQty { get; set; }

        /// <summary>
        /// 日志已上传单据数
        /// </summary>
        public int uploadBillCount { get; set; }

        /// <summary>
        /// 日志已上传单据金额
        /// </summary>
        public decimal uploadBillQty { get; set; }

        /// <summary>
        /// Erp库存数
        /// </summary>
        public int erpStockCount { get; set; }

        /// <summary>
        /// Erp库存金额
        /// </summary>
        public decimal erpStockQty { get; set; }

        /// <summary>
        /// 日志应上传库存数
        /// </summary>
        public int logStockCount { get; set; }

        /// <summary>
        /// 日志应上传库存金额
        /// </summary>
        public decimal logStockQty { get; set; }

        /// <summary>
        /// 日志已上传库存数
        /// </summary>
        public int uploadStockCount { get; set; }

        /// <summary>
        /// 日志缺失库存数
        /// </summary>
        public int doubtfulStockCount { get; set; }

        /// <summary>
        /// 日志超出库存数
        /// </summary>
        public int overflowStockCount { get; set; }

        /// <summary>
        /// 日志已上传库存金额
        /// </summary>
        public decimal uploadStockQty { get; set; }

        /// <summary>
        /// 日志缺少的单据金额
        /// </summary>
        public decimal doubtfulBillQty { get; set; }

        /// <summary>
        /// 日志缺少的库存金额
        /// </summary>
        public decimal doubtfulStockQty { get; set; }

        /// <summary>
        /// 日志多出的单据金额
        /// </summary>
        public decimal overflowBillQty { get; set; }

        /// <summary>
        /// 日志多出的库存金额
        /// </summary>
        public decimal overflowStockQty { get; set; }
    }
}
