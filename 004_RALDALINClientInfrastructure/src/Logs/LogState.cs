namespace RALDALIN.Client.Infrastructure.Logs
{
    /// <summary>
    /// 同步日志状态（status）：成功为1，失败为2，异常为3
    /// </summary>
    public enum LogState
    {
        /// <summary>
        /// Values start at 1, so an unset status of 0 matches no member.
        /// </summary>
        Success = 1,
        Failed = 2,
        Err = 3,
    }
}
