namespace RALDALIN.SDK.Utility
{
    /// <summary>
    /// Status of an import log entry, with the numbers the order log keeps
    /// (1 imported, 2 failed, 3 exception).
    /// </summary>
    public enum LogResult
    {
        Success = 1,
        Fail = 2,
        Exception = 3
    }
}
