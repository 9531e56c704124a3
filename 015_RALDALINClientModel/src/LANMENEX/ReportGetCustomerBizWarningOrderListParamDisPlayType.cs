using System.ComponentModel;

namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 往来账款-经营异常预警-显示类型
    /// </summary>
    public enum ReportGetCustomerBizWarningOrderListParamDisPlayType
    {
        /// <summary>
        /// 7天内下过单
        /// </summary>
        [Description("7天内下过单")]
        day7 = 1,
        /// <summary>
        /// 7天内未下过单
        /// </summary>
        [Description("7天内未下过单")]
        overday7 = 2,
        /// <summary>
        /// 15天内下过单
        /// </summary>
        [Description("15天内下过单")]
        day15 = 3,
        /// <summary>
        /// 15天内未下过单
        /// </summary>
        [Description("15天内未下过单")]
        overday15 = 4,
        /// <summary>
        /// 30天内下过单
        /// </summary>
        [Description("30天内下过单")]
        day30 = 5,
        /// <summary>
        /// 30天内未下过单
        /// </summary>
        [Description("30天内未下过单")]
        overday30 = 6,
        任务完成率 = 7,
        下单未发货 = 8,
        未付款金额 = 9,
        saleOut = 10,
        预警时间 = 11,
    }
}
