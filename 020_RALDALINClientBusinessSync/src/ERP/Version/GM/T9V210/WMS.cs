namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V210
{
    public class WMS : Base.WMS
    {
    }
}
