using System.Collections.Generic;

namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 往来单位进销存
    /// </summary>
    public class ReportGetBtypeAnalysisResult
    {
        /// <summary>
        /// 累计销售笔数
        /// </summary>
        public string allOrderCount { get; set; }
        /// <summary>
        /// 累计销售金额
        /// </summary>
        public string allOrderTotal { get; set; }
        /// <summary>
        /// 销售笔数
        /// </summary>
        public string orderCount { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public string orderTotal { get; set; }

        /// <summary>
        /// 退货笔数
        /// </summary>
        public string returnCount { get; set; }

        /// <summary>
        /// 退货金额
        /// </summary>
        public string returnTotal { get; set; }

        /// <summary>
        /// 草稿笔数
        /// </summary>
        public string draftCount { get; set; }

        /// <summary>
        /// 草稿金额
        /// </summary>
        public string draftTotal { get; set; }

        /// <summary>
        /// 未结款笔数
        /// </summary>
        public string noPayCount { get; set; }

        /// <summary>
        /// 未结款金额
        /// </summary>
        public string noPayTotal { get; set; }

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
        /// Profit is taken as received, as a string. It is not derived from the other totals here.
        /// </summary>
        public string profitTotal { get; set; }

        /// <summary>
        /// Per-date statistics. These are expected only when showStatistics is requested, so the
        /// list may be null.
        /// </summary>
        public List<ReportGetBtypeAnalysisstatisticsResult> statistics { get; set; }
    }
    /// <summary>
    /// One statistics bucket. Unlike the summary above, its counts and amount are numeric.
    /// </summary>
    public class ReportGetBtypeAnalysisstatisticsResult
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
        /// 销售金额
        /// </summary>
        public decimal orderTotal { get; set; }

        /// <summary>
        /// 日期
        /// </summary>
        public string date { get; set; }
    }
}
