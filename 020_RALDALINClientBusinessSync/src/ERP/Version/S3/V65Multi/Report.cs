namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V65Multi
{
    /// <summary>
    /// Uses the base report logic unchanged, with no ledger check.
    /// </summary>
    public class Report : ERP.Version.S3.V50.Report
    {
    }
}
