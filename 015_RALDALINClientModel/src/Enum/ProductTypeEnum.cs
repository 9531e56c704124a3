namespace RALDALIN.Client.Model.Enum
{
    /// <summary>
    /// 商品同步方式（isSyncProduct）：0为不同步
    /// </summary>
    public enum ProductTypeEnum
    {
        /// <summary>
        /// Zero means products are not synced; it is the default value.
        /// </summary>
        不同步 = 0,
    }
}
