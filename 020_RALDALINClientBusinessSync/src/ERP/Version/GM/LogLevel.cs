namespace RALDALIN.Client.Business.Sync.ERP.Version.GM
{
    /// <summary>
    /// Status written with an import log (the log DALs' status): 1 success, 2 a business
    /// rejection, 3 an exception.
    /// </summary>
    public enum LogLevel
    {
        Success = 1,
        Failure = 2,
        Exception = 3
    }
}
