namespace RALDALIN.Client.Business.Sync.ERP.Version.FZDRP.V58
{
    using Sync.ERP.Interface;

    public partial class WMS : IWMS
    {
    }
}
