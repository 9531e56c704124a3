namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V210
{
    /// <summary>
    /// Accounting bills for T9V210 behave like T9V208; the class exists so the version lookup
    /// (and the editions built on T9V210) resolve.
    /// </summary>
    public class ABill : T9V208.ABill
    {
    }
}
