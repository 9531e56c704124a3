/*
 * Holds two string options, stock sync type and product-name format, labelled by Description and
 * Name attributes.
 */
using Newtonsoft.Json;

namespace RALDALIN.Client.Model.ExtCfg.ExtendConfig
{
    /// <summary>
    /// Stock sync offers actual or virtual stock according to its Description, and unset options
    /// are null.
    /// </summary>
    public class YYExtendConfig : BaseExtendedConfig
    {
        /// <summary>
        /// 同步库存类型
        /// </summary>
        [System.ComponentModel.Description("实际库存||虚拟库存")]
        [Name("同步库存类型")]
        public string StockSyncType { set; get; }

        /// <summary>
        /// 同步商品名称格式(商品名称-规格-题材-作者|商品名称-规格|商品名称|商品编号-商品名称-规格-题材-作者|商品编号-商品名称-规格|商品编号-商品名称)
        /// </summary>
        [System.ComponentModel.Description("同步商品名称格式")]
        [Name("同步商品名称格式")]
        public string productNameFormat { set; get; }
    }
}
