namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 大数据查询商品相关
    /// </summary>
    public class ReportGetBigDataProductInfoParam
    {
        /// <summary>
        /// 开始时间
        /// </summary>
        public string startTime { get; set; }

        /// <summary>
        /// 结束时间
        /// </summary>
        public string endTime { get; set; }

        /// <summary>
        /// 滞销天数
        /// </summary>
        public int unsaleDays { get; set; }
    }
}
