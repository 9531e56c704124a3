namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// 设置商品扩展属性返回结果
    /// </summary>
    public class SetExtAttrResult
    {
        /// <summary>
        /// 商品ID
        /// </summary>
        public string productId { get; set; }
        /// <summary>
        /// 状态码
        /// </summary>
        public int state { get; set; }
        /// <summary>
        /// 说明信息
        /// </summary>
        public string msg { get; set; }
    }
}
