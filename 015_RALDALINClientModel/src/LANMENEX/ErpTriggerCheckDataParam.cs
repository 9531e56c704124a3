using Newtonsoft.Json;

namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 获取Erp校验结果列表实体入参
    /// </summary>
    public class ErpTriggerCheckDataParam
    {
        /// <summary>
        /// 店铺Id
        /// </summary>
        public int shopId { get; set; }


        /// <summary>
        /// 校验查询开始时间
        /// </summary>
        public string startTime { get; set; }

        /// <summary>
        /// 校验查询结束时间
        /// </summary>
        public string endTime { get; set; }

        /// <summary>
        /// 校验结果
        /// </summary>
        public int checkStatus { get; set; }
    }
}
