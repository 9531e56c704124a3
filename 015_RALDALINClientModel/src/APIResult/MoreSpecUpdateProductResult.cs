/*
 * Holds the reply to a multi-spec product update: a product id, a state and message, and a list
 * pairing each outID with a numeric skuID.
 */
using System.Collections.Generic;

namespace RALDALIN.Client.Model.APIResult
{
    public class MoreSpecUpdateProductResult
    {
        public string productID { get; set; }

        public List<MoreSpecUpdateGoodsResult> goods { get; set; }

        public string state { get; set; }

        public string message { get; set; }
    }

    public class MoreSpecUpdateGoodsResult
    {
        public string outID { get; set; }

        public int skuID { get; set; }
    }
}
