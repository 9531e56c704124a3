namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV215
{
    /// <summary>
    /// Order import of 21.5: the 21.0 behaviour unchanged.
    /// </summary>
    public class Order : CMSQIIV210.Order { }
}
