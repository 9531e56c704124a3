namespace RALDALIN.Client.Model.Enum
{
    /// <summary>
    /// 收款单业务类型（bizType）
    /// </summary>
    public enum EnumPayBillType
    {
        ORDER,
    }
}
