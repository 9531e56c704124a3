namespace RALDALIN.Client.Model.Enum
{
    /// <summary>
    /// 回写单据操作类型
    /// </summary>
    public enum EnumOPType
    {
        增加 = 1,
    }
}
