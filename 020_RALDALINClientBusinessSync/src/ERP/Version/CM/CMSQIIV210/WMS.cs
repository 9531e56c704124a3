namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV210
{
    /// <summary>
    /// WMS模块接口 of 21.0: the 20.8 behaviour unchanged.
    /// </summary>
    public class WMS : CMSQIIV208.WMS { }
}
