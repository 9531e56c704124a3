using Newtonsoft.Json;

namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 获取上传订单Call接口入参
    /// </summary>
    public class ErpGetUploadInfoOrderParam
    {
        /// <summary>
        /// 店铺Id
        /// </summary>
        public int shopId { get; set; }


        /// <summary>
        /// 上传Erp订单开始时间
        /// </summary>
        public string startTime { get; set; }

        /// <summary>
        /// 上传Erp订单结束时间
        /// </summary>
        public string endTime { get; set; }
    }
}
