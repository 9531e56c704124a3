namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV210
{
    /// <summary>
    /// Order import of 21.0: the 20.8 behaviour unchanged.
    /// </summary>
    public class Order : CMSQIIV208.Order { }
}
