namespace RALDALIN.Client.Business.Sync.ERP.Version
{
    /// <summary>
    /// 同步日志状态（写入日志表 status 列：1 成功，2 失败，3 异常）
    /// </summary>
    public enum LogLevel
    {
        /// <summary>导入成功</summary>
        MESSAGE = 1,
        Success = MESSAGE,
        /// <summary>导入失败（业务校验未通过）</summary>
        NOLOG = 2,
        Failure = NOLOG,
        /// <summary>导入异常</summary>
        ERROR = 3,
        Exception = ERROR,
    }
}
