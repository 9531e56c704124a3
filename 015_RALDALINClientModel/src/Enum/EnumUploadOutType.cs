namespace RALDALIN.Client.Model.Enum
{
    /// <summary>
    /// 上传单据配置类型 (RaldalinUpOrderBillConfig.OrderType) of the outbound bills: 1 is the inbound
    /// config, 2 the outbound one.
    /// </summary>
    public enum EnumUploadOutType
    {
        /// <summary>
        /// 出库单据
        /// </summary>
        Order = 2
    }
}
