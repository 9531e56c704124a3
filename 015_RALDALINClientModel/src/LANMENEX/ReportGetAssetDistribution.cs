namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 资产分布查询条件
    /// </summary>
    public class ReportGetAssetDistribution
    {
        /// <summary>
        /// 开始日期
        /// </summary>
        public string startTime { get; set; }

        /// <summary>
        /// 结束日期
        /// </summary>
        public string endTime { get; set; }
    }
}
