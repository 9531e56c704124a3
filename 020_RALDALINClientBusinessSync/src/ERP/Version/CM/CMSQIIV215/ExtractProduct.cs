namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV215
{
    /// <summary>
    /// Description: <see cref="global::RALDALIN.Client.Business.Sync.ERP.Interface.IExtractProduct"/>
    /// </summary>
    public class ExtractProduct : global::RALDALIN.Client.Business.Sync.ERP.Version.CM.Base.ExtractProduct
    {
    }
}
