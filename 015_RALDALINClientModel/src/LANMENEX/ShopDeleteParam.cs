/*
 * Request body naming the single shop to delete by integer id.
 */
namespace RALDALIN.Client.Model.LANMENEX
{
    public class ShopDeleteParam
    {
        /// <summary>
        /// 店铺Id
        /// </summary>
        public int ShopId { set; get; }
    }
}
