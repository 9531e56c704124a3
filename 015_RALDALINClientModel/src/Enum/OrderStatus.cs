namespace RALDALIN.Client.Model
{
    /// <summary>
    /// 单据同步日志状态（Status）：1为保存成功
    /// </summary>
    public enum OrderStatus
    {
        success = 1,
    }
}
