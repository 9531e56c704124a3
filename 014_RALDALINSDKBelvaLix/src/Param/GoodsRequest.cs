/*
 * Query for the incremental goods interface. The Description attributes do not affect Newtonsoft
 * serialization, so these fields are sent under their property names, unlike the
 * JsonProperty-named request classes.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace RALDALIN.SDK.BelvaLix.Param
{
    /// <summary>
    /// 易BaseERP：“网上销售”的单个商品信息参数定义
    /// </summary>
    public class GoodsRequest
    {
        [Description("商品编号")]
        public string GoodsCode { get; set; }
        [Description("商品模糊码")]
        public string FuzzyCode { get; set; }
        /// <summary>
        /// 页码
        /// </summary>
        [Description("页码")]
        public int PageIndex { get; set; }
        /// <summary>
        /// 单页数据量
        /// </summary>
        [Description("单页数据量")]
        public int PageSize { get; set; }
    }
}
