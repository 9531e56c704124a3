namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// 设置店铺类型
    /// </summary>
    public class StoreSetTypeResult
    {
        /// <summary>
        /// 店铺ID
        /// </summary>
        public string storeId { get; set; }
        /// <summary>
        /// 操作状态
        /// </summary>
        public string state { get; set; }
    }
}
