/*
 * Holds four string options, for automatic branch selection, product-name format, unit price sync
 * type and price source, each labelled by Description and Name attributes.
 */
using Newtonsoft.Json;

namespace RALDALIN.Client.Model.ExtCfg.ExtendConfig
{
    /// <summary>
    /// According to its Description, AutoSelectStypeByEType switches on filling in the branch from
    /// the salesperson or from the staff member linked to the contact unit. PriceSourse names
    /// branch or price table as its sources, yet both properties accept any text.
    /// </summary>
    public class QPExtendConfig :BaseExtendedConfig
    {
        /// <summary>
        /// 根据业务员或往来单位关联职员自动带出分支机构
        /// AutoSelectStypeByEType
        /// </summary>
        [System.ComponentModel.Description("根据业务员或往来单位关联职员自动带出分支机构")]
        [Name("自动带出分支机构")]
        public string AutoSelectStypeByEType { set; get; }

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

        /// <summary>
        /// 价格来源(分支机构|物价)
        /// </summary>
        [System.ComponentModel.Description("价格来源(分支机构|物价)")]
        [Name("价格来源(分支机构|物价)")]
        public string PriceSourse { get; set; }
    }
}
