namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 资产负债表 
    /// </summary> 
    public class ReportGetBalanceSheet
    {
        /// <summary>
        /// 查询级别
        /// </summary>
        public int level { get; set; }

        /// <summary>
        /// 是否显示余额为零的信息：0-不显示，1-显示
        /// </summary>
        public int showZero { get; set; }
    }
}
