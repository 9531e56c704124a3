using RALDALIN.Client.Model.ShopProduct;

namespace RALDALIN.Client.UI.Models.ShopProduct
{
    /// <summary>
    /// 电商商品的视图模型
    /// </summary>
    public class ShopProductViewModel : ShopProductInfoDto
    {
        /// <summary>
        /// 消息提示
        /// </summary>
        public string Message { set; get; }
    }
}
