using System.Collections.Generic;

namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 经营简报统计
    /// </summary>
    public class ReportGetBtypeAnalysisByEmpResult
    {
        /// <summary>
        /// 客户数
        /// </summary>
        public int cusCount { get; set; }

        /// <summary>
        /// 销售笔数
        /// </summary>
        public int orderCount { get; set; }

        /// <summary>
        /// 销售额
        /// </summary>
        public decimal orderTotal { get; set; }

        /// <summary>
        /// 销售额未税额
        /// </summary>
        public decimal orderUNTotal { get; set; }

        /// <summary>
        /// 销售额税额
        /// </summary>
        public decimal orderTaxedTotal { get; set; }

        /// <summary>
        /// 退货笔数
        /// </summary>
        public int returnCount { get; set; }

        /// <summary>
        /// 退货额
        /// </summary>
        public decimal returnTotal { get; set; }

        /// <summary>
        /// 退货额未税额
        /// </summary>
        public decimal returnUNTotal { get; set; }

        /// <summary>
        /// 退货额税额
        /// </summary>
        public decimal returnTaxedTotal { get; set; }

        /// <summary>
        /// 应收账款
        /// </summary>
        public string arTotal { get; set; }

        /// <summary>
        /// 应付账款
        /// </summary>
        public string apTotal { get; set; }

        /// <summary>
        /// 已收账款
        /// </summary>
        public string yrTotal { get; set; }

        /// <summary>
        /// 已付账款
        /// </summary>
        public string ypTotal { get; set; }

        /// <summary>
        /// 预收余额
        /// </summary>
        public string balanceTotal { get; set; }

        /// <summary>
        /// 毛利润
        /// </summary>
        public decimal grossProfitTotal { get; set; }

        /// <summary>
        /// Per-date breakdown for the period. It may be null when statistics are not returned.
        /// </summary>
        public List<ReportGetBtypeAnalysisItem> statistics { get; set; }
    }

    /// <summary>
    /// One date bucket with the same sales and return fields as the summary. This item has no
    /// derived profit.
    /// </summary>
    public class ReportGetBtypeAnalysisItem
    {
        /// <summary>
        /// Date label of the bucket, kept as a string as received.
        /// </summary>
        public string date { get; set; }

        /// <summary>
        /// 客户数
        /// </summary>
        public int cusCount { get; set; }

        /// <summary>
        /// 销售笔数
        /// </summary>
        public int orderCount { get; set; }

        /// <summary>
        /// 销售额
        /// </summary>
        public decimal orderTotal { get; set; }

        /// <summary>
        /// 销售额未税额
        /// </summary>
        public decimal orderUNTotal { get; set; }

        /// <summary>
        /// 销售额税额
        /// </summary>
        public decimal orderTaxedTotal { get; set; }

        /// <summary>
        /// 退货笔数
        /// </summary>
        public int returnCount { get; set; }

        /// <summary>
        /// 退货额
        /// </summary>
        public decimal returnTotal { get; set; }

        /// <summary>
        /// 退货额未税额
        /// </summary>
        public decimal returnUNTotal { get; set; }

        /// <summary>
        /// 退货额税额
        /// </summary>
        public decimal returnTaxedTotal { get; set; }
    }
}
