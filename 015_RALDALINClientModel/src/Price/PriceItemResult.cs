using Newtonsoft.Json;

namespace RALDALIN.Client.Model.Price
{
    /// <summary>
    /// Price list entry: numeric id and a display name.
    /// </summary>
    public class PriceItemResult
    {
        /// <summary>
        /// 价格表ID
        /// </summary>
        public int PriceId { get; set; }

        /// <summary>
        /// 价格名称
        /// </summary>
        public string priceName { get; set; }
    }
}
