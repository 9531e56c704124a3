namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 大数据查询基础参数
    /// </summary>
    public class ReportGetBigDataBase
    {
        /// <summary>
        /// 开始时间
        /// </summary>
        public string startTime { get; set; }

        /// <summary>
        /// 结束时间
        /// </summary>
        public string endTime { get; set; }
    }
}
