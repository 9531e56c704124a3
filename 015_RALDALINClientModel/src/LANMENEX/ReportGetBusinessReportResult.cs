namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 经营统计表
    /// </summary>
    public class ReportGetBusinessReportResult
    {
        /// <summary>
        /// 经营概况
        /// </summary>
        public BusinessBoard BusinessBoard { get; set; }

        /// <summary>
        /// 采购统计
        /// </summary>
        public BuyStatistic BuyStatistic { get; set; }

        /// <summary>
        /// 销售统计
        /// </summary>
        public SaleStatistic SaleStatistic { get; set; }

        /// <summary>
        /// 库存统计
        /// </summary>
        public StockStatistic StockStatistic { get; set; }

        /// <summary>
        /// 资金统计
        /// </summary>
        public MoneyStatistic MoneyStatistic { get; set; }
    }

    /// <summary>
    /// 经营概况
    /// </summary>
    public class BusinessBoard
    {
        /// <summary>
        /// 销售收入
        /// </summary>
        public decimal SaleIncome { get; set; }

        /// <summary>
        /// 销售成本
        /// </summary>
        public decimal SaleCost { get; set; }

        /// <summary>
        /// 销售毛利
        /// </summary>
        public decimal GrossProfit { get; set; }

        /// <summary>
        /// 其它收入
        /// </summary>
        public decimal OtherIncome { get; set; }

        /// <summary>
        /// 其它支出
        /// </summary>
        public decimal OtherCost { get; set; }

        /// <summary>
        /// 经营净利润
        /// </summary>
        public decimal NetProfit { get; set; }

        /// <summary>
        /// 退单金额
        /// </summary>
        public decimal ReturneMoney { get; set; }

        /// <summary>
        /// 销售毛利率
        /// </summary>
        public decimal GrossProfitRate { get; set; }

        /// <summary>
        /// 资产负债率
        /// </summary>
        public decimal AssetLiabilityRatio { get; set; }
    }

    /// <summary>
    /// 次数和金额统计
    /// </summary>
    public class CountAndMoney
    {
        /// <summary>
        /// 次数
        /// </summary>
        public decimal Count { get; set; }

        /// <summary>
        /// 金额
        /// </summary>
        public decimal Total { get; set; }
    }

    /// <summary>
    /// 采购统计
    /// </summary>
    public class BuyStatistic
    {
        /// <summary>
        /// 采购订单
        /// </summary>
        public CountAndMoney BuyOrder { get; set; }

        /// <summary>
        /// 采购入库
        /// </summary>
        public CountAndMoney BuyInStorage { get; set; }

        /// <summary>
        /// 采购退货
        /// </summary>
        public CountAndMoney BuyReturn { get; set; }

        /// <summary>
        /// 采购换货
        /// </summary>
        public CountAndMoney BuySwap { get; set; }
    }

    /// <summary>
    /// 销售统计
    /// </summary>
    public class SaleStatistic
    {
        /// <summary>
        /// 销售订单
        /// </summary>
        public CountAndMoney SaleOrder { get; set; }

        /// <summary>
        /// 销售出库
        /// </summary>
        public CountAndMoney SaleOutStorage { get; set; }

        /// <summary>
        /// 销售退单
        /// </summary>
        public CountAndMoney SaleReturn { get; set; }

        /// <summary>
        /// 销售换单
        /// </summary>
        public CountAndMoney SaleSwap { get; set; }
    }

    /// <summary>
    /// 库存统计
    /// </summary>
    public class StockStatistic
    {
        /// <summary>
        /// 库存入库
        /// </summary>
        public CountAndMoney InStorage { get; set; }

        /// <summary>
        /// 库存出库
        /// </summary>
        public CountAndMoney OutStorage { get; set; }
    }

    /// <summary>
    /// 资金统计
    /// </summary>
    public class MoneyStatistic
    {
        /// <summary>
        /// 收款
        /// </summary>
        public decimal ReceiveTotal { get; set; }

        /// <summary>
        /// 付款
        /// </summary>
        public decimal PayTotal { get; set; }

        /// <summary>
        /// 其他收入
        /// </summary>
        public decimal OtherIncome { get; set; }

        /// <summary>
        /// 其他支出
        /// </summary>
        public decimal OtherExpend { get; set; }
    }
}
