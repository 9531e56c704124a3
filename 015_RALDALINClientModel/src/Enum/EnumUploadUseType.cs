namespace RALDALIN.Client.Model.Enum
{
    /// <summary>
    /// 抽取单据明细的使用类型（UseType）：实际发货数量为1（门店入库），实际收货数量为2（退回/出库）
    /// </summary>
    public enum EnumUploadUseType
    {
        /// <summary>
        /// These numbers are stored as UseType, so keep them unchanged.
        /// </summary>
        Actual_delivery_quantity = 1,
        Actual_receiving_quantity = 2,
    }
}
