namespace RALDALIN.Client.Model.ExtCfg.ExtendConfig
{
    /// <summary>
    /// ERP对接扩展
    /// </summary>
    public class SYREREXErpExtendConfig : HHExtendConfig
    {
        /// <summary>
        /// 库存同步单位类型
        /// </summary>
        [System.ComponentModel.Description("库存同步单位类型")]
        [Name("库存同步单位类型")]
        public string StockSyncUnitType { get; set; }

        /// <summary>
        /// 仅同步商品副单位
        /// </summary>
        [System.ComponentModel.Description("仅同步商品副单位")]
        [Name("仅同步商品副单位")]
        public string ProductOnlySyncSideUnit { get; set; }
    }
}
