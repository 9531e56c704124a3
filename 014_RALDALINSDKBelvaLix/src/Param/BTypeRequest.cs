using Newtonsoft.Json;

namespace RALDALIN.SDK.BelvaLix.Param
{
    /// <summary>
    /// 易BaseERP：“网上销售”的客商信息增量参数定义
    /// </summary>
    public class BTypeRequest
    {
        /// <summary>
        /// 开始时间
        /// </summary>
        [JsonProperty(PropertyName = "开始时间")]
        public string startTime { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        [JsonProperty(PropertyName = "结束时间")]
        public string endTime { get; set; }
        /// <summary>
        /// 页码
        /// </summary>
        [JsonProperty(PropertyName = "页码")]
        public int pageIndex { get; set; }
        /// <summary>
        /// 单页数据量
        /// </summary>
        [JsonProperty(PropertyName = "单页数据量")]
        public int pageSize { get; set; }
    }
}
