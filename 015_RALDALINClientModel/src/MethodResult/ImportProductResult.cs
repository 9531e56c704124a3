/*
 * Outcome of importing one product: a success flag, code, message and the related ids.
 */
namespace RALDALIN.Client.Model.MethodResult
{
    public class ImportProductResult
    {
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// code and message are set independently of IsSuccess.
        /// </summary>
        public int code { get; set; }
        public string message { get; set; }

        /// <summary>
        /// 商品ID
        /// </summary>
        public string ptypeId { get; set; }

        /// <summary>
        /// prec, ecshopId and ecshopSkuId have no defaults and stay null unless set.
        /// </summary>
        public string prec { get; set; }
        public string ecshopId { get; set; }
        public string ecshopSkuId { get; set; }
    }
}
