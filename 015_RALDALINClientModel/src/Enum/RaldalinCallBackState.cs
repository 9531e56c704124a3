namespace RALDALIN.Client.Model
{
    /// <summary>
    /// IsSync of an uploaded bill's callback record (0 未同步, 1 已同步, 2 同步异常).
    /// </summary>
    public enum RaldalinCallBackState
    {
        Success = 1,
        Fail = 2
    }
}
