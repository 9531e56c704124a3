using System.Collections.Generic;

namespace RALDALIN.Client.Model.LANMENEX.Report
{
    /// <summary>
    /// Sales performance result. distribution holds the online and offline totals, and
    /// distributionDetail holds the same measures per date.
    /// </summary>
    public class ReportGetEmpSalesPerformanceResult
    {
        /// <summary>
        /// May be null if the payload omits it, so check before reading saleNum or saleTotal.
        /// </summary>
        public Distribution distribution { get; set; }
        public DistributionDetail distributionDetail { get; set; }
    }
    /// <summary>
    /// Headline figures. Counts of sales and amounts are split online and offline, while refunds
    /// and customer counts are single numbers.
    /// </summary>
    public class Distribution
    {
        /// <summary>
        /// 点单总数量
        /// </summary>
        public NumModel saleNum { get; set; }
        /// <summary>
        /// 点单总金额
        /// </summary>
        public NumModel saleTotal { get; set; }
        /// <summary>
        /// 退单总金额
        /// </summary>
        public decimal returneMoney { get; set; }
        /// <summary>
        /// 新增客户数
        /// </summary>
        public int addCustomerCount { get; set; }
        /// <summary>
        /// 回购客户数
        /// </summary>
        public int buyCustomerCount { get; set; }  
    }

    /// <summary>
    /// Online and offline pair held as strings, so they need parsing before they are added
    /// together.
    /// </summary>
    public class NumModel
    {
        /// <summary>
        /// 点单总数量 线上
        /// </summary>
        public string online { get; set; }
        /// <summary>
        /// 点单总数量 线下
        /// </summary>
        public string offline { get; set; }
    }
    /// <summary>
    /// Per-date series of sale counts and amounts, each split online, offline and all.
    /// </summary>
    public class DistributionDetail
    {
        public SaleNum saleNum { get; set; }
        public SaleTotal saleTotal { get; set; }    
    }
    /// <summary>
    /// Each list holds one point per date. The three lists are separate, so nothing here ties all
    /// to online plus offline.
    /// </summary>
    public class SaleNum
    {
        /// <summary>
        /// 线上
        /// </summary>
        public List<DateNumModel> online { get; set; }
        /// <summary>
        /// 线下
        /// </summary>
        public List<DateNumModel> offline { get; set; }
        /// <summary>
        /// 全部
        /// </summary>
        public List<DateNumModel> all { get; set; }
    }
    /// <summary>
    /// Same shape as SaleNum, but with amounts instead of counts.
    /// </summary>
    public class SaleTotal
    {
        /// <summary>
        /// 线上
        /// </summary>
        public List<DateTotalModel> online { get; set; }
        /// <summary>
        /// 线下
        /// </summary>
        public List<DateTotalModel> offline { get; set; }
        /// <summary>
        /// 全部
        /// </summary>
        public List<DateTotalModel> all { get; set; }
    }
    /// <summary>
    /// One dated count point. Both the date and the count are strings.
    /// </summary>
    public class DateNumModel
    {
        /// <summary>
        /// 时间 
        /// </summary>
        public string date { get; set; }
        /// <summary>
        /// 件数
        /// </summary>
        public string num { get; set; }
    }
    /// <summary>
    /// One dated amount point. Both the date and the total are strings.
    /// </summary>
    public class DateTotalModel
    {
        /// <summary>
        /// 时间 
        /// </summary>
        public string date { get; set; }
        /// <summary>
        /// 总金额
        /// </summary>
        public string total { get; set; }
    }
}
