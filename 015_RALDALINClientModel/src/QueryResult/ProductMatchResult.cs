/*
 * Result of product matching: success and failure counts, plus the failed SKU rows, each with a
 * reason message.
 */
using System.Collections.Generic;

namespace RALDALIN.Client.Model.QueryResult
{
    public class ProductMatchResult
    {
        public int SuccessNum { get; set; }

        public int FailNum { get; set; }
        /// <summary>
        /// 映射失败
        /// </summary>
        public List<ShopProductViewModelResult> ErrorList { get; set; }
    }
}
