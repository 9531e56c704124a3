using RALDALIN.Client.Model;

namespace RALDALIN.Client.UI.Models.Product
{ /// <summary>
   /// 电商商品的视图模型
   /// </summary>
    public class RaldalinEcShopOriginalProductDetailViewModel : RaldalinEcShopOriginalProductDetail
    {
        /// <summary>
        /// 消息提示
        /// </summary>
        public string Message { set; get; }
    }
}
