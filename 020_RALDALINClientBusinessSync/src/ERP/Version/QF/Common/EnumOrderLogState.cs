namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.Common
{
    /// <summary>
    /// Status written to the order log by the QF adapters: 1 is success, every other status a failure.
    /// </summary>
    public enum EnumOrderLogState
    {
        ImportSuccess = 1,
        ImportFail = 2,
        ImportException = 3,
    }
}
