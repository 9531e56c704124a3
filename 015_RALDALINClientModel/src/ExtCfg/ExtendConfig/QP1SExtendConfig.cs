/*
 * Holds two string options, the product-name format and the unit price sync type, labelled by
 * Description and Name attributes.
 */
using Newtonsoft.Json;

namespace RALDALIN.Client.Model.ExtCfg.ExtendConfig
{
    /// <summary>
    /// The Description of PriceSyncType offers base-plus-auxiliary or base-only unit prices.
    /// </summary>
    public class QP1SExtendConfig : BaseExtendedConfig
    {
        /// <summary>
        /// 同步商品名称格式(商品名称-规格-题材-作者|商品名称-规格|商品名称|商品编号-商品名称-规格-题材-作者|商品编号-商品名称-规格|商品编号-商品名称)
        /// </summary>
        [System.ComponentModel.Description("同步商品名称格式")]
        [Name("同步商品名称格式")]
        public string productNameFormat { set; get; }

        /// <summary>
        /// 同步商品单位价格
        /// </summary>
        [System.ComponentModel.Description("基础和辅助单位价格||基础单位价格")]
        [Name("同步商品单位价格")]
        public string PriceSyncType { set; get; }
    }
}
