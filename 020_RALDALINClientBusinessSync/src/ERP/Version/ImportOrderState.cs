namespace RALDALIN.Client.Business.Sync.ERP.Version
{
    /// <summary>
    /// Order import log status (RALDALINOrderLogDal.addLog status): 1 success, 2 failed, 3 exception.
    /// </summary>
    public enum ImportOrderState
    {
        Success = 1,
        Error = 2,
        Exception = 3,
    }
}
