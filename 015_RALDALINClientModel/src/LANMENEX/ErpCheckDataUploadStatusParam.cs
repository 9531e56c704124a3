using Newtonsoft.Json;

namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 商转详
    /// </summary>
    public class ErpCheckDataUploadStatusParam
    {
        /// <summary>
        /// 店铺Id
        /// </summary>
        public int ecShopId { get; set; }


        /// <summary>
        /// 校验完成时间
        /// </summary>
        public string finishTime { get; set; }

        /// <summary>
        /// 单据数
        /// </summary>
        public int billCount { get; set; }

        /// <summary>
        /// 货品数
        /// </summary>
        public int stockCount { get; set; }

        /// <summary>
        /// 校验结果
        /// </summary>
        public int checkStatus { get; set; }

        /// <summary>
        /// 异常原因etc
        /// </summary>
        public string errorMsg { get; set; }

        /// <summary>
        /// JSON
        /// </summary>
        public string uploadInfo { get; set; }

        /// <summary>
        /// 单据金额数
        /// </summary>
        public decimal billQty { get; set; }

        /// <summary>
        /// 库存金额数
        /// </summary>
        public decimal stockQty { get; set; }
    }
}
