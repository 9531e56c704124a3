namespace RALDALIN.Client.Model.MethodResult
{
    /// <summary>
    /// Status of an order log entry: 1 is success, every other status is a failure (2) or an exception (3).
    /// </summary>
    public enum Log_State
    {
        成功 = 1,
        失败 = 2,
        异常 = 3,
    }
}
