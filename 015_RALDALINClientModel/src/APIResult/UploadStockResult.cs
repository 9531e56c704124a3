namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// 上传库存返回
    /// </summary>
    public class UploadStockResult
    {
        /// <summary>
        /// 外部编号
        /// </summary>
        public string outNo { get; set; }
        /// <summary>
        /// 上传次数
        /// </summary>
        public string number { get; set; }
        /// <summary>
        /// 更新状态
        /// </summary>
        public string state { get; set; }
        /// <summary>
        /// 返回消息
        /// </summary>
        public string message { get; set; }
    }
}
