namespace RALDALIN.Client.Model.Enum
{
    /// <summary>
    /// 回写单据配置（BillCode）中的参数名
    /// </summary>
    public enum EnumERPParm
    {
        /// <summary>
        /// Values are implicit (0, 1, 2), so reordering or inserting members shifts them.
        /// </summary>
        IsCheck,
        Type,
        Value,
    }
}
