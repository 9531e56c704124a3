namespace RALDALIN.Client.Business.Sync.ERP.Version.SP.V132
{
    /// <summary>
    /// 订单导入日志状态（status）：成功为1，失败为2，异常为3
    /// </summary>
    public enum LogLev
    {
        /// <summary>
        /// Values are stored as status, so their numbers must stay fixed.
        /// </summary>
        succeed = 1,
        error = 2,
        exception = 3,
    }
}
