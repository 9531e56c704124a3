namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V65Multi
{
    /// <summary>
    /// Uses the base logic unchanged, with no ledger check.
    /// </summary>
    public class SType : V50.SType
    {
    }
}
