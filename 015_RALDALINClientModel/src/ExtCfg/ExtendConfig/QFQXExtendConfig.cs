/*
 * Carries three string options, for automatic new-customer download, product-name format and stock
 * sync type, each labelled by Description and Name attributes.
 */
using Newtonsoft.Json;

namespace RALDALIN.Client.Model.ExtCfg.ExtendConfig
{
    /// <summary>
    /// According to the Description, customers are matched by equal name, number or mobile; nothing
    /// here validates any value, so unset options stay null.
    /// </summary>
    public class QFQXExtendConfig :BaseExtendedConfig
    {
        /// <summary>
        ///  (客户名称相同、编号相同、手机号相同）自动设置对应关系
        /// </summary>
        [System.ComponentModel.Description("(客户名称相同、编号相同、手机号相同）自动设置对应关系")]
        [Name("自动下载新客户")]
        public string autoDownLoadCustomer { set; get; }

        /// <summary>
        /// 同步商品名称格式(商品名称-规格-题材-作者|商品名称-规格|商品名称|商品编号-商品名称-规格-题材-作者|商品编号-商品名称-规格|商品编号-商品名称)
        /// </summary>
        [System.ComponentModel.Description("同步商品名称格式")]
        [Name("同步商品名称格式")]
        public string productNameFormat { set; get; }

        /// <summary>
        /// 同步库存类型
        /// </summary>
        [System.ComponentModel.Description("实际库存||虚拟库存")]
        [Name("同步库存类型")]
        public string StockSyncType { set; get; }
    }
}
