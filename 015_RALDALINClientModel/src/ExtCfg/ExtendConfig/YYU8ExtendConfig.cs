namespace RALDALIN.Client.Model.ExtCfg.ExtendConfig
{
    /// <summary>
    /// 用友U8+ERP对接设置扩展
    /// </summary>
    public class YYU8ExtendConfig : BaseExtendedConfig
    {
        /// <summary>
        /// 同步商品名称格式
        /// </summary>
        [System.ComponentModel.Description("同步商品名称格式")]
        [Name("同步商品名称格式")]
        public string productNameFormat { get; set; }

        /// <summary>
        /// 设置例外仓库不同步订单
        /// </summary>
        [System.ComponentModel.Description("设置例外仓库不同步订单")]
        [Name("设置例外仓库不同步订单")]
        public string ExceptWarehouse { get; set; }
    }
}
