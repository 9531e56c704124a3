namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 查询弘象商品分类分析
    /// </summary>
    public class ReportGetProductCategoryAnalysisParam
    {
        /// <summary>
        /// 弘象客户Id
        /// </summary>
        public  string erpCustomerId { get; set; }
        /// <summary>
        /// 中间库客户编码
        /// </summary>
        public string erpCustomerNo { set; get; }
        /// <summary>
        /// 弘象客户编码
        /// </summary>
        public string ecCustomerId { get; set; }

        /// <summary>
        /// 弘象分类类别Id
        /// </summary>
        public string erpParentCategoryId { get; set; }

        /// <summary>
        /// 查询开始时间
        /// </summary>
        public string startTime { get; set; }

        /// <summary>
        /// 查询结束时间
        /// </summary>
        public string endTime { get; set; }

    }
}
