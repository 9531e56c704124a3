namespace RALDALIN.Client.Model.Enum
{
    /// <summary>
    /// 移库单同步状态
    /// </summary>
    public enum MoveBillStatus
    {
        TotalZero = 1,
    }
}
