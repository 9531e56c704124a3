namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V210
{
    /// <summary>
    /// Account types for T9V210 reuse T9V208 unchanged; the class exists so the version lookup
    /// (and the editions built on T9V210) resolve.
    /// </summary>
    public class AType : T9V208.AType
    {
    }
}
