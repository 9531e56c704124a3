/*
 * Stock query input: a shop id, the sku ids to look up, a BtypeId for those skus, and a
 * configuration object.
 */
using System.Collections.Generic;

namespace RALDALIN.Client.Model.QueryParam
{
    public class QueryPtypeParam
    {

        /// <summary>
        /// An int that is 0 when unset. skuIds has no default and stays null unless assigned.
        /// </summary>
        public int shopID { get; set; }


        /// <summary>
        /// 库存查询sku
        /// </summary>
        public List<string> skuIds { get; set; }

        /// <summary>
        /// 库存查询sku往来户Id
        /// </summary>
        public string BtypeId { get; set; }

        /// <summary>
        /// Qct配置
        /// </summary>
        public RaldalinConfig cfg { get; set; }
    }
}
