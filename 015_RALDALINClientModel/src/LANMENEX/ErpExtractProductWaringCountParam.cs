namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// Warning product count query for one shop within an update time range.
    /// </summary>
    public class ErpExtractProductWaringCountParam
    {

        /// <summary>
        /// 电商数据库ID
        /// </summary>
        public int shopId { get; set; }

        /// <summary>
        /// 修改开始时间
        /// </summary>
        public string updateStartTime { get; set; }

        /// <summary>
        /// 修改结束时间
        /// </summary>
        public string updateEndTime { get; set; }


    }
}
