namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// 是否可以添加返回对象
    /// </summary>
    public  class ProductGetObjectExistsResult
    {
        /// <summary>
        /// 对象ID
        /// </summary>
        public int ObjectId { get; set; }
        /// <summary>
        /// 是否存在
        /// </summary>
        public int IsExists { get; set; }
        /// <summary>
        /// 状态码
        /// </summary>
        public int State { get; set; }
    }

    /// <summary>
    /// 查询商品返回对象
    /// </summary>
    public class ProductGetGoodsExistsResult : ProductGetObjectExistsResult
    {
        /// <summary>
        /// 上架状态：0，下架；1，上架
        /// </summary>
        public int IsOnSale { get; set; }
    }

}
